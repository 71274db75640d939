using System.Windows.Forms;
using System.Drawing;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	/// <summary>
	/// Text field with a block cursor, or a placeholder while the text is empty.
	/// </summary>
	public sealed class TextButton : BaseControl
	{
		/// <summary>
		/// Pixel sizes: the cursor bar is 5 wide and reaches 5 above and below the text, so it is
		/// the label height plus 10.
		/// </summary>
		public static int CURSOR_WIDTH = 5;
		public static int CURSOR_ASCENT = 5;

		private string m_label = string.Empty;
		private string m_placeHolder = null;
		private int m_cursorPosition = 0;
		/// <summary>The rectangle in which the header is displayed</summary>
		private Rectangle m_labelRectangle = Rectangle.Empty;
		/// <summary>The horizontal cursor offset, -1 while it has to be recalculated</summary>
		private int m_cursorX = -1;

		public TextButton(string _id, IGraphicsProvider _provider) : base(_id, _provider)
		{
		}

		public string Label
		{
			get
			{
				return m_label;
			}
			set
			{
				// Any assignment, even empty, drops the placeholder. OnFirstLetter fires only on
				// the first assignment after SetPlaceHolder.
				m_label = value;
				m_labelRectangle = Rectangle.Empty;
				if (m_placeHolder != null)
				{
					RaiseFirstLetter();
				}
				m_placeHolder = null;
				Invalidate();
			}
		}

		public event OnControlEvent OnFirstLetter;

		private void RaiseFirstLetter()
		{
			if(OnFirstLetter != null)
			{
				OnFirstLetter(this);
			}
		}

		public int CursorPosition
		{
			get
			{
				return m_cursorPosition;
			}
			set
			{
				// Not clamped. The value must stay within 0..Label.Length, because painting takes
				// Substring(0, position).
				m_cursorPosition = value;
				m_cursorX = -1;
				Invalidate();
			}
		}
		
		/// <summary>
		/// A method to recalculate label rectangle
		/// This method is being called by Paint* methods 
		/// Don't have to be public
		/// </summary>
		private void RecalcLabelProperties(Graphics _graphics, string _label)
		{
			SizeF labelSize = _graphics.MeasureString(_label, m_provider.GetStandardFont());
			m_labelRectangle = m_provider.GetAlignedContentRectangle(
				ContentAlignment, labelSize, ContentRectangle);
		}

		/// <summary>
		/// A method to recalculate the horizontal cursor offset
		/// This method is being called by Paint* methods 
		/// Don't have to be public
		/// </summary>
		private void RecalcCursorPosition(Graphics _graphics)
		{
			// The cursor offset is the measured width of the text before the cursor, counted from
			// the label rectangle's left edge.
			SizeF labelSize = _graphics.MeasureString(Label.Substring(0, m_cursorPosition), m_provider.GetStandardFont());
			m_cursorX = (int) labelSize.Width;
		}

		/// <summary>
		/// Paints the text with the cursor, or the placeholder when the text is empty
		/// </summary>
		public override void ControlOnPaint(PaintEventArgs e)
		{
			if (Label != null && Label.Length > 0)
			{
				m_provider.DrawRoundRectangle(ContentRectangle, e.Graphics, m_provider.GetDefaultBrush());
				if (m_cursorX == -1)
				{
					RecalcCursorPosition(e.Graphics);
				}

				if (m_labelRectangle == Rectangle.Empty)
				{
					RecalcLabelProperties(e.Graphics, Label);
				}
				// The cursor is filled before the text, so the text draws over it.
				e.Graphics.FillRectangle(m_provider.GetSelectedBrush(), m_labelRectangle.Left + m_cursorX, m_labelRectangle.Top - CURSOR_ASCENT, CURSOR_WIDTH, m_labelRectangle.Height + CURSOR_ASCENT * 2);
				e.Graphics.DrawString(Label, m_provider.GetStandardFont(), m_provider.GetFontBrush(), m_labelRectangle);
			}
			else
			{
				m_provider.DrawRoundRectangle(ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());
				if (m_placeHolder != null)
				{
					if (m_labelRectangle == Rectangle.Empty)
					{
						RecalcLabelProperties(e.Graphics, m_placeHolder);
					}
					e.Graphics.DrawString(m_placeHolder, m_provider.GetStandardFont(), m_provider.GetFontBrush(), m_labelRectangle);
				}
			}
		}

		/// <summary>
		/// The background is properly filled with standard parent paint method
		/// </summary>
		public override void ControlOnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Mouse down handler
		/// </summary>
		public override void ControlOnMouseDown(MouseEventArgs e)
		{
		}

		/// <summary>
		/// Mouse up handler without respect to long tapping.
		/// OnClick notification is being proceeded 
		/// </summary>
		public override void ControlOnMouseUp(MouseEventArgs e)
		{
			// Click only when there is text.
			if (Label != null && Label.Length > 0)
			{
				RaiseClick();
			}
		}

		/// <summary>
		/// Handler for situation:   push down was done inside but the finger is moving out of the button
		/// </summary>
		public override void ControlOnMouseLeave(MouseEventArgs e)
		{
		}

		public override void ControlOnMouseEnter(MouseEventArgs e)
		{
			//nothing going on by entering the control with stylus/mouse 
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

		/// <summary>
		/// Shown only while Label is empty; the next Label assignment clears it.
		/// </summary>
		public void SetPlaceHolder(string _text)
		{
			m_placeHolder = _text;
			Invalidate();
		}
	}
}
