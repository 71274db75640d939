/*
 * Shows editable-looking text with a cursor bar, or a placeholder when the text is empty. Label
 * and CursorPosition each clear their own cached measurement and invalidate the control. The next
 * paint measures the text, and measures the cursor offset as the width of the text before the
 * cursor. SetPlaceHolder shows text on the empty box. The first Label assignment after that raises
 * OnFirstLetter and clears the placeholder. A click is raised only when the label has text.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	public sealed class TextButton : BaseControl
	{
		public static int CURSOR_WIDTH = 5;
		public static int CURSOR_ASCENT = 5;

		private string m_label = string.Empty;
		private string m_placeHolder = null;

		private int m_cursorPosition = 0;
		private Rectangle m_labelRectangle = Rectangle.Empty;
		/// <summary>
		/// A value of -1 means the cursor offset has not been measured. The Label setter does not
		/// reset it, so the old offset stays in use until CursorPosition is set.
		/// </summary>
		private int m_cursorX = -1;

		public TextButton(string _id, IGraphicsProvider _provider) : base(_id, _provider)
		{
		}

		public string Label
		{
			set
			{
				m_label = value;
				m_labelRectangle = Rectangle.Empty;

				// OnFirstLetter is raised on the first Label assignment while a placeholder is
				// set, whatever the new text is.
				if(m_placeHolder != null) RaiseFirstLetter();
				m_placeHolder = null;

				Invalidate();
			}
			get{ return m_label; }
		}

		// CONTROL EVENTS API
		// ---------------------------------------------
		private void RaiseFirstLetter()
		{
			if(OnFirstLetter != null) OnFirstLetter(this);
		}

		public event OnControlEvent OnFirstLetter;

		// THIS CONTROL EXTENSION API
		// ---------------------------------------------
		public int CursorPosition
		{
			set
			{
				m_cursorPosition = value;
				m_cursorX = -1;

				Invalidate();
			}
			get { return m_cursorPosition; }
		}

		// Helpers
		//--------------------------------------------
		private void RecalcLabelProperties(Graphics _graphics, string _label)
		{
			SizeF size = _graphics.MeasureString(_label, m_provider.GetStandardFont());
			m_labelRectangle = m_provider.GetAlignedContentRectangle(this.ContentAlignment, size, this.ContentRectangle);
		}
		private void RecalcCursorPosition(Graphics _graphics)
		{
			// The cursor position must be between 0 and Label.Length, or Substring throws.
			SizeF size = _graphics.MeasureString(Label.Substring(0, m_cursorPosition), m_provider.GetStandardFont());

			m_cursorX = (int)size.Width;
		}

		// Control Interface Implementation
		//--------------------------------------------
		public override void ControlOnPaint(PaintEventArgs e)
		{
			if(Label != null && Label.Length > 0)
			{
				m_provider.DrawRoundRectangle(this.ContentRectangle, e.Graphics, m_provider.GetDefaultBrush());

				if(m_cursorX == -1) RecalcCursorPosition(e.Graphics);
				if(m_labelRectangle == Rectangle.Empty) RecalcLabelProperties(e.Graphics, Label);

				// The bar extends CURSOR_ASCENT above and below the text. Example: a label
				// rectangle with top 20 and height 16 gives a bar from y 15 with height 26, at the
				// label's left edge plus the measured offset.
				e.Graphics.FillRectangle(m_provider.GetSelectedBrush(), m_labelRectangle.Left + m_cursorX, 
					m_labelRectangle.Top - CURSOR_ASCENT, CURSOR_WIDTH, m_labelRectangle.Height + CURSOR_ASCENT * 2);

				e.Graphics.DrawString(Label, m_provider.GetStandardFont(), m_provider.GetFontBrush(), m_labelRectangle);
			}else
			{
				// An empty label is shown as a box with the selected brush. The placeholder uses
				// the same label rectangle cache, which the Label setter clears.
				m_provider.DrawRoundRectangle(this.ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());

				if(m_placeHolder != null)
				{
					if(m_labelRectangle == Rectangle.Empty) RecalcLabelProperties(e.Graphics, m_placeHolder);
					e.Graphics.DrawString(m_placeHolder, m_provider.GetStandardFont(), m_provider.GetFontBrush(), m_labelRectangle);
				}
			}
		}

		public override void ControlOnPaintBackground(PaintEventArgs e)
		{
		}

		public override void ControlOnMouseDown(MouseEventArgs e)
		{
		}

		public override void ControlOnMouseUp(MouseEventArgs e)
		{
			// A click on an empty box raises no event.
			if(Label != null && Label.Length > 0) RaiseClick();
		}

		public override void ControlOnMouseLeave(MouseEventArgs e)
		{
		}

		public override void ControlOnMouseEnter(MouseEventArgs e)
		{
		}

		public override void ControlDispose()
		{
		}

		public override void ControlSetConfig(ControlConfig config)
		{
		}

		protected override IControl GetCapturingControl(MouseEventArgs e)
		{
			return null;
		}

		public void SetPlaceHolder(string _text)
		{
			// The layout cache is not cleared here, so the placeholder is only measured again
			// after the cache has been reset.
			m_placeHolder = _text;

			Invalidate();
		}
	}
}
