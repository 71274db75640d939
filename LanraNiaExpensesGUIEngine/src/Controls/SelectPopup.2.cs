/*
 * A popup that shows a scroll list and hands the chosen item to a caller-supplied callback.
 * ListCtrl must be assigned before Show, painting or disposal, because its setter hooks the list's
 * selection event and makes this popup its parent. Show loads the list, stores the callback and
 * makes both controls visible. A selection change then hides them and invokes the stored callback.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine.Controls 
{
    public sealed class SelectPopup : BaseControl
    {
        public delegate void SelectCallback(object _selected);

        // Member Variables
        private ScrollList m_listCtrl = null;
        /// <summary>
        /// Holds the callback from the latest Show call; each Show replaces it.
        /// </summary>
        private SelectCallback m_callback;

        // Constructor
        public SelectPopup(  String _id, IGraphicsProvider _provider ) : base(_id, _provider)
        {
        }

        // Member Functions
        public ScrollList ListCtrl
        {
            get
            {
                return m_listCtrl;
            }
            set
            {
                m_listCtrl = value;
                m_listCtrl.OnSelectionChanged += new OnControlEvent(this.m_listCtrl_OnSelectionChanged);
                m_listCtrl.Parent = this;
                m_listCtrl.PropagateInvalidate = true;
            }
        }
        /// <summary>
        /// The list is loaded and initialised with 0 before the popup becomes visible.
        /// </summary>
        public void Show( IList _list, SelectCallback _callback )
        {
            m_listCtrl.List = _list;
            m_listCtrl.Init(0);
            m_callback = _callback;
            Show();
        }
        private void Show()
        {
            Visible = true;
            m_listCtrl.Visible = true;
        }
        public void Hide()
        {
            Visible = false;
            m_listCtrl.Visible = false;
        }
        /// <summary>
        /// The list paints first and the border is drawn afterwards, so the outline stays on top of
        /// the list's content.
        /// </summary>
        public override void ControlOnPaint(PaintEventArgs e)
        {
            m_listCtrl.OnPaint(e);
            e.Graphics.DrawRectangle( m_provider.GetDefaultPen(), ClientRectangle );
        }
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
            // Delegates compare by target and method, so this fresh delegate detaches the handler
            // added in the ListCtrl setter.
            m_listCtrl.OnSelectionChanged -= new OnControlEvent(this.m_listCtrl_OnSelectionChanged);
        }
        public override void ControlSetConfig(ControlConfig config)
        {
        }
        protected override IControl GetCapturingControl(MouseEventArgs e)
        {
            return DefaultGetCapturingControl(e);
        }
        /// <summary>
        /// Hiding happens before the callback runs, so a callback that calls Show again leaves the
        /// popup visible.
        /// </summary>
        private void m_listCtrl_OnSelectionChanged(IControl _sender)
        {
            // hide dialog
            Hide();

            // notify of the selected item
            m_callback(m_listCtrl.SelectedObject);
        }
    }
}
