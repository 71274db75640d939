using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine.Controls
{
    /// <summary>
    /// Button popup allows to create semi-windows controls.
    /// Those are controls which are displayed above the another window.
    /// This class represents simple command list control.
    /// </summary>
    public sealed class ButtonPopup : BaseControl
    {
        /// <summary>
        /// The delegate which allows to notify users about commands completed with the popup window.
        /// </summary>
        /// <param name="_selected"></param>
        public delegate void SelectCallback(object _selected);

        /// <summary>
        /// The external commands definitions.
        /// Each command is placed one-after-another and represented by the LabelButton.
        /// </summary>
        public LabelButton[] Buttons = new LabelButton[0];

        /// <summary>
        /// The callback to be notified after the command was selected.
        /// </summary>
        private SelectCallback m_callback;

        public ButtonPopup(string _id, IGraphicsProvider _provider) : base(_id, _provider)
        {
        }

        /// <summary>
        /// Perform internal initialization.
        /// </summary>
        public void Init()
        {
            // Fill Buttons before calling Init and call it only once. A second call adds every
            // handler again, so a tap would hide the popup and run the callback twice.
            for (int i = 0; i < this.Buttons.Length; i++)
            {
                LabelButton button = this.Buttons[i];
                button.OnClick += new OnControlEvent(button_OnClick);
                button.OnPushed += new OnControlEvent(button_OnPushed);
                button.OnLeave += new OnControlEvent(button_OnLeave);
                button.Parent = this;
            }
        }

        /// <summary>
        /// Pre-show initialization
        /// </summary>
        /// <param name="_callback"></param>
        public void Show(SelectCallback _callback)
        {
            this.m_callback = _callback;
            this.Show();
        }

        /// <summary>
        /// Show the popup window
        /// </summary>
        private void Show()
        {
            // Each button carries its own visibility flag, so it is switched together with the
            // popup.
            this.Visible = true;
            for (int i = 0; i < this.Buttons.Length; i++)
            {
                this.Buttons[i].Visible = true;
            }
        }

        /// <summary>
        /// Hide the popup window
        /// </summary>
        public void Hide()
        {
            this.Visible = false;
            for (int i = 0; i < this.Buttons.Length; i++)
            {
                this.Buttons[i].Visible = false;
            }
        }

        /// <summary>
        /// Paint the content and top commands respecting order.
        /// </summary>
        /// <param name="_e"></param>
        public override void ControlOnPaint(PaintEventArgs _e)
        {
            // The border is drawn last so that it stays on top of the button edges.
            for (int i = 0; i < this.Buttons.Length; i++)
            {
                Buttons[i].OnPaint(_e);
            }
            _e.Graphics.DrawRectangle(this.m_provider.GetDefaultPen(), base.ClientRectangle);
        }

        /// <summary>
        /// We do nothing here, since the refresh for such controls is very expensive.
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
            // Removes the three handlers that Init attached.
            for (int i = 0; i < this.Buttons.Length; i++)
            {
                LabelButton btn = this.Buttons[i];
                btn.OnClick -= new OnControlEvent(button_OnClick);
                btn.OnPushed -= new OnControlEvent(button_OnPushed);
                btn.OnLeave -= new OnControlEvent(button_OnLeave);
            }
        }

        public override void ControlSetConfig(ControlConfig config)
        {
        }

        protected override IControl GetCapturingControl(MouseEventArgs e)
        {
            return DefaultGetCapturingControl(e);
        }

        /// <summary>
        /// Process the command selection
        /// </summary>
        /// <param name="_sender"></param>
        private void button_OnClick(IControl _sender)
        {
            // Hides before calling back so that the callback can reopen a popup. The sender must
            // be an IBusinessControl, and Show(callback) must have run before any click. The
            // callback receives the button's Object as the command.
            Hide();
            m_callback((_sender as IBusinessControl).Object);
        }

        /// <summary>
        /// Process the command pushed action
        /// </summary>
        /// <param name="_sender"></param>
        private void button_OnPushed(IControl _sender)
        {
            // Repaints so that the pressed state of the button appears.
            Invalidate();
        }

        /// <summary>
        /// Process the command lost action
        /// </summary>
        /// <param name="_sender"></param>
        private void button_OnLeave(IControl _sender)
        {
            Invalidate();
        }
    }
}
