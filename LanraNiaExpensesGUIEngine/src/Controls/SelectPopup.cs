using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine.Controls
{
    /// <summary>
    /// This control is a popup window such as File, Edit and etc.
    /// That is that there is a group of menu commands on the screen.
    /// One command is separated with the another by empty space.
    /// The popup window serves to provide general selection support
    /// of few commands from the list.
    /// </summary>
    public sealed class SelectPopup : BaseControl
    {
        /// <summary>
        /// Query command result.
        /// </summary>
        /// <param name="_selected"></param>
        public delegate void SelectCallback(object _selected);

        /// <summary>
        /// Control which serves to provide listing functionality.
        /// </summary>
        private ScrollList m_listCtrl;

        /// <summary>
        /// The selection callback.
        /// </summary>
        private SelectCallback m_callback;

        /// <summary>
        /// The only constructor of the class
        /// </summary>
        public SelectPopup(string _id, IGraphicsProvider _provider) : base(_id, _provider)
        {
        }

        /// <summary>
        /// Property returns the internal list control or restricts its reassignment.
        /// </summary>
        public ScrollList ListCtrl
        {
            get
            {
                return m_listCtrl;
            }

            // Assign ListCtrl before Show. Every assignment adds another selection handler and
            // does not detach the previous list.
            set
            {
                this.m_listCtrl = value;
                m_listCtrl.OnSelectionChanged += new OnControlEvent(m_listCtrl_OnSelectionChanged);
                m_listCtrl.Parent = this;
                m_listCtrl.PropagateInvalidate = true;
            }
        }

        /// <summary>
        /// The list is set before Init(0) because Init returns early without a list. Init also
        /// clears the selection, so the first tap on any item always counts as a change and closes
        /// the popup.
        /// </summary>
        public void Show(System.Collections.IList _list, SelectCallback _callback)
        {
            this.m_listCtrl.List = _list;
            this.m_listCtrl.Init(0);
            this.m_callback = _callback;
            this.Show();
        }

        private void Show()
        {
            Visible = true;
            this.m_listCtrl.Visible = true;
        }

        /// <summary>
        /// If the control is visible it will be hidden.
        /// </summary>
        public void Hide()
        {
            Visible = false;
            this.m_listCtrl.Visible = false;
        }

        /// <summary>
        /// Draw the popup window.
        /// </summary>
        /// <param name="e"></param>
        public override void ControlOnPaint(PaintEventArgs e)
        {
            // The border is drawn after the list so that rows cannot cover it.
            this.m_listCtrl.OnPaint(e);
            e.Graphics.DrawRectangle(this.m_provider.GetDefaultPen(), this.ClientRectangle);
        }

        /// <summary>
        /// No action is performed
        /// </summary>
        /// <param name="e"></param>
        public override void ControlOnPaintBackground(PaintEventArgs e)
        {
        }

        public override void ControlOnMouseDown(MouseEventArgs e)
        {
        }

        public override void ControlOnMouseUp(MouseEventArgs e)
        {
        }

        public override void ControlOnMouseLeave(MouseEventArgs e)
        {
        }

        public override void ControlOnMouseEnter(MouseEventArgs e)
        {
        }

        public override void ControlDispose()
        {
            this.m_listCtrl.OnSelectionChanged -= new OnControlEvent(m_listCtrl_OnSelectionChanged);
        }

        public override void ControlSetConfig(ControlConfig config)
        {

        }

        protected override IControl GetCapturingControl(MouseEventArgs e)
        {
            return DefaultGetCapturingControl(e);
        }

        /// <summary>
        /// This function is invoked when the item from the popup window is selected.
        /// It is in responsibility of this function to notify about the selection state changing.
        /// </summary>
        /// <param name="_sender">Business control which detected selection change.</param>
        private void m_listCtrl_OnSelectionChanged(IControl _sender)
        {
            // Hiding happens before the callback so that the callback can show this or another
            // popup. A callback must have been passed to Show before any item is tapped. Only taps
            // reach here, because setting SelectedObject raises no event.
            Hide();
            m_callback.Invoke(this.m_listCtrl.SelectedObject);
        }
    }
}
