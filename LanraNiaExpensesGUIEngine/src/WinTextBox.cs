using System;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;

namespace LanraNia.Expenses.GUIEngine
{
    /// <summary>
    /// This control represents standard text box such as in
    /// Windows.
    /// </summary>
	public sealed class WinTextBox : BaseControl
	{
        /// <summary>
        /// The input panel to handle the software keyboard appearance.
        /// </summary>
        private InputPanel m_input;

        /// <summary>
        /// Text box. It is already a drawing control.
        /// </summary>
        private WinText m_textBox;

        /// <summary>
        /// The only constructor
        /// </summary>
        public WinTextBox(string _id, IGraphicsProvider _provider) : base(_id, _provider)
		{
			this.m_provider = _provider;
			// The native text box is created before it becomes this control's DrawingControl, so
			// the business control draws nothing itself.
			this.m_textBox = new WinText(_provider);

            //This is critical operation. The text box is Windows control
			//therefore must be registered as the child control of the
			//current drawing control.
            this.DrawingControl = m_textBox;
		}

        /// <summary>
        /// This function is pseudo-empty, since this control does not implement
        /// its own paint cycle.
        /// </summary>
        /// <param name="e"></param>
        public override void ControlOnPaint(PaintEventArgs e)
        {
        }

        /// <summary>
        /// This function is pseudo-empty, since this control does not implement
        /// its own paint cycle.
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
            // Init must have run first, because it creates the input panel. Disabling the panel
            // before disposing it hides the software keyboard.
            this.m_input.Enabled = false;
            this.m_input.Dispose();
            m_textBox.Dispose();
        }

        /// <summary>
        /// Apply the control configuration information.
        /// </summary>
        /// <param name="config">The configuration instance.</param>
        public override void ControlSetConfig(ControlConfig config)
        {
            //Since we use simple input box in this case there is
			//no need in extended configuration besides generic.
			//
			//Set position first.
			this.m_textBox.Left = X;
			// The text box takes this control's current X, Y, Width and Height. The config
			// argument itself is not read.
			this.m_textBox.Top = Y;
			this.m_textBox.Width = Width;
			this.m_textBox.Height = Height;
			
			//Set alignment to left, since Windows does not support vertical
			//alignment at all.
			m_textBox.TextAlign = HorizontalAlignment.Left;
        }

        /// <summary>
        /// This function is not supported by this control.
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        protected override IControl GetCapturingControl(MouseEventArgs e)
        {
            // Mouse input goes straight to the native text box, which forwards it to its first
            // child control.
            return null;
        }

        /// <summary>
        /// Maximum possible width of the input text.
        /// </summary>
        public int MaxLength
        {
			get { return m_textBox.MaxLength; }
			set { m_textBox.MaxLength = value; }
        }

        /// <summary>
        /// Set multilined mode on for multiline controls.
        /// </summary>
        public void SetMultilineMode()
        {
			// With AcceptsReturn off, Enter does not insert a new line, so KeyUp still turns Enter
			// into a Click in multiline mode.
			m_textBox.AcceptsReturn = false;
			m_textBox.Multiline = true;
			m_textBox.WordWrap = true;
        }

        /// <summary>
        /// View support initialization. Such initialization cannot be done
        /// inside of the constructor, since it depends on internal properties
        /// which can be changed after construction.
        /// </summary>
        public void Init()
        {
            //Show the software keyboard when needed.
			m_input = new InputPanel();
			// Enabling the panel shows the software keyboard at once. Call Init only once, because
			// each call creates another panel and adds another KeyUp handler, which doubles the
			// Click per Enter.
			m_input.Enabled = true;

			//Provide keyboard access also
			m_textBox.Focus();

			//Check whether the Enter key was pressed.
			m_textBox.KeyUp += new KeyEventHandler(m_textBox_KeyUp);
		}

        /// <summary>
        /// Handler of the KeyUp event. Generates the Click event if needed.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_textBox_KeyUp(object sender, KeyEventArgs e)
        {
			// Reacting on key release raises one Click per Enter press.
			if(e.KeyCode == Keys.Enter)
			{
				RaiseClick();
			}
        }

        /// <summary>
        /// Get or set the text.
        /// </summary>
        public string Text
        {
			get { return m_textBox.Text; }
			set { m_textBox.Text = value; }
        }
    }

    /// <summary>
    /// Implementation of the text box to fit drawing control requirements.
    /// </summary>
    internal sealed class WinText : TextBox, IDrawingControl
    {
        private IGraphicsProvider m_provider;
		private IControlCollection m_childControls = new IControlCollection();

        /// <summary>
        /// The only constructor
        /// </summary>
        public WinText(IGraphicsProvider _provider)
        {
         m_provider = _provider;
        }

        public Control WindowsControl
        {
            get { return this; }
        }

        public IControlCollection ChildControls
        {
            get { return m_childControls; }
        }

        /// <summary>
        /// Override MouseDown event handler and pass the
        /// event to the business control.
        /// </summary>
        /// <param name="_e"></param>
        protected override void OnMouseDown(MouseEventArgs _e)
        {
            // The base handler is not called, so the event goes only to child 0. ChildControls
            // must hold the owning business control before any mouse input arrives.
            m_childControls[0].OnMouseDown(_e);
        }

        /// <summary>
        /// Override MouseUp event handler and pass the
        /// event to the business control.
        /// </summary>
        /// <param name="_e"></param>
        protected override void OnMouseUp(MouseEventArgs _e)
        {
            m_childControls[0].OnMouseUp(_e);
        }

        /// <summary>
        /// Override MouseMove event handler and pass the
        /// event to the business control.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The point is offset by Left and Top so that it is in the same space as
            // ActiveControl.ControlRectangle before the test.
            if ((BaseControl.ActiveControl != null) &&
                !BaseControl.ActiveControl.ControlRectangle.Contains(Left + e.X, Top + e.Y))
            {
                BaseControl.ActiveControl.OnMouseLeave(e);
            }
        }

        void IDrawingControl.Invalidate()
        {
            Invalidate();
        }

        bool IDrawingControl.Visible
        {
            get
            {
                return Visible;
            }

            set
            {
                Visible = value;
            }
        }
        
        void IDrawingControl.Dispose()
        {
            Dispose();
        }
    }
}
