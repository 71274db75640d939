/*
 * Shows a row of LabelButtons as a popup and reports which one was clicked. Init subscribes the
 * popup to each button's events and makes itself their parent. Show(callback) stores the callback
 * and makes the popup and every button visible. A click hides them all, then passes the clicked
 * button's business object to the callback. Push and leave events repaint the whole popup, and
 * painting draws the buttons first and the frame last.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

using LanraNia.Expenses.GUIEngine;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	/// <summary>
	/// Displays a standard popup window.
	/// </summary>
	public sealed class ButtonPopup : BaseControl
	{
		#region Child controls
		/// <summary>A set of child controls</summary>
		public LabelButton[] Buttons = new LabelButton[0];
		#endregion

		#region Public instance constructors
		public ButtonPopup(string _id, IGraphicsProvider _provider) : base(_id, _provider)
		{
		}
		#endregion

		#region Public Instance Members

		/// <summary>
		/// Run once after Buttons is set. A second call adds a second subscription per event, so
		/// one click would hide and call back twice.
		/// </summary>
		public void Init()
		{
			for(int index = 0; index < this.Buttons.Length; index++)
			{
				LabelButton button = this.Buttons[index];
				button.OnClick += new OnControlEvent(button_OnClick);
				button.OnPushed += new OnControlEvent(button_OnPushed);
				button.OnLeave += new OnControlEvent(button_OnLeave);
				button.Parent = this;
			}
		}

		public delegate void SelectCallback(object _selected);

		/// <summary>Shows the popup window</summary>
		public void Show(SelectCallback _callback)
		{
			// The callback stays stored until the next Show and is what button_OnClick invokes, so
			// a click must follow a Show(callback) call.
			m_callback = _callback;
			Show();
		}

		private SelectCallback m_callback = null;

		/// <summary>Shows the popup window</summary>
		private void Show()
		{
			this.Visible = true;

			for(int index = 0; index < this.Buttons.Length; index++)
			{
				LabelButton button = this.Buttons[index];
				button.Visible = true;
			}
		}

		/// <summary>Hides the popup window</summary>
		public void Hide()
		{
			this.Visible = false;

			for(int index = 0; index < this.Buttons.Length; index++)
			{
				LabelButton button = this.Buttons[index];
				button.Visible = false;
			}
		}

		#endregion

		#region Interface IControl
		public override void ControlOnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			for(int index = 0; index < this.Buttons.Length; index++)
			{
				this.Buttons[index].OnPaint(e);
			}

			// Drawn after the buttons so the frame stays on top of their content.
			e.Graphics.DrawRectangle(m_provider.GetDefaultPen(), ClientRectangle);
		}

		public override void ControlOnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
		}

		public override void ControlOnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseLeave(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseEnter(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlDispose()
		{
			for(int index = 0; index < this.Buttons.Length; index++)
			{
				LabelButton button = this.Buttons[index];
				// Unsubscribing with a new delegate instance works because delegates with the same
				// target and method compare equal.
				button.OnClick -= new OnControlEvent(button_OnClick);
				button.OnPushed -= new OnControlEvent(button_OnPushed);
				button.OnLeave -= new OnControlEvent(button_OnLeave);
			}
		}

		public override void ControlSetConfig(ControlConfig config)
		{
		}
		
		protected override IControl GetCapturingControl(System.Windows.Forms.MouseEventArgs e)
		{
			return DefaultGetCapturingControl(e);
		}
		#endregion

		#region Private Instance Methods

		private void button_OnClick(IControl _sender)
		{
			// Hides first, so the popup is already invisible when the callback runs; the clicked
			// button's business object becomes the selection.
			Hide();
			m_callback(((IBusinessControl)_sender).Object);
		}

		private void button_OnPushed(IControl _sender)
		{
			this.Invalidate();
		}

		private void button_OnLeave(IControl _sender)
		{
			this.Invalidate();
		}
		#endregion
	}
}
