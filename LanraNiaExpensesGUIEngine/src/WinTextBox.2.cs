/*
 * Wraps a native text box as a control of this engine. WinTextBox is the engine-side control, and
 * WinText, a TextBox that also implements IDrawingControl, is set as its drawing control and
 * handles text entry. The engine's paint and mouse hooks are left empty here. Init has to be
 * called to show the input panel, focus the box and turn the Enter key into a click.
 */
namespace LanraNia.Expenses.GUIEngine
{
	using System;
	using System.Windows.Forms;
	using Microsoft.WindowsCE.Forms;

	/// <summary>
	/// Summary description for WinTextBox.
	/// </summary>
	public sealed class WinTextBox : BaseControl
	{
		#region members

		private InputPanel m_input;
		private WinText m_textBox;

		#endregion


		#region initialization
		public WinTextBox(string _id, IGraphicsProvider _provider)
			: base(_id, _provider)
		{
			m_provider = _provider;

			m_textBox = new WinText(_provider);
			DrawingControl = m_textBox;
		}
		#endregion

		public override void ControlOnPaint(PaintEventArgs e)
		{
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
		/// <summary>
		/// m_input is created only in Init, so Init must have run before this is called.
		/// </summary>
		public override void ControlDispose()
		{
			m_input.Enabled = false;
			m_input.Dispose();
			m_textBox.Dispose();
		}

		/// <summary>
		/// Positions the native box from this control's own X, Y, Width and Height and left-aligns
		/// its text.
		/// </summary>
		public override void ControlSetConfig(ControlConfig config) 
		{
			m_textBox.Left = X;
			m_textBox.Top = Y;
			m_textBox.Width = Width;
			m_textBox.Height = Height;
			m_textBox.TextAlign = HorizontalAlignment.Left;
		}
		protected override IControl GetCapturingControl(MouseEventArgs e)
		{
			return null;
		}


		public int MaxLength
		{
			get {return m_textBox.MaxLength;}
			set {m_textBox.MaxLength = value;}
		}


		public void Init()
		{
			m_input = new InputPanel();
			m_input.Enabled = true;
			m_textBox.Focus();
			m_textBox.KeyUp += new KeyEventHandler(m_textBox_KeyUp);
		}

		/// <summary>
		/// Enter raises the engine's click event, so an entry can be confirmed from the keyboard.
		/// </summary>
		private void m_textBox_KeyUp(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
				RaiseClick();
		}

		public string Text
		{
			get {return m_textBox.Text;}
			set {m_textBox.Text = value;}
		}
	}



	internal sealed class WinText : TextBox, IDrawingControl
	{
		private IGraphicsProvider m_provider;
		private IControlCollection m_childControls = new IControlCollection();

		
		public WinText(IGraphicsProvider _provider)
		{
			m_provider = _provider;
		}

		#region IDrawingControl Members

		public Control WindowsControl
		{
			get { return this;}
		}

		public IControlCollection ChildControls
		{
			get {return m_childControls;}
		}

		#endregion

		/// <summary>
		/// Mouse presses are forwarded to the first child control, so an IControl has to be in
		/// ChildControls before the box is clicked.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			m_childControls[0].OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			m_childControls[0].OnMouseUp(e);
		}

		/// <summary>
		/// Mouse coordinates are relative to the box, so Left and Top are added before comparing
		/// them with the active control's rectangle. When the pointer is outside it, that control
		/// gets OnMouseLeave.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (BaseControl.ActiveControl != null)
				if (! BaseControl.ActiveControl.ControlRectangle.Contains(Left + e.X, Top + e.Y))
					BaseControl.ActiveControl.OnMouseLeave(e);
		}

		#region IDrawingControl Members

		void IDrawingControl.Invalidate()
		{
			this.Invalidate();
		}

		bool IDrawingControl.Visible
		{
			get {return this.Visible;}
			set {this.Visible = value;}
		}

		void IDrawingControl.Dispose()
		{
			this.Dispose();
		}
		#endregion
	}

}
