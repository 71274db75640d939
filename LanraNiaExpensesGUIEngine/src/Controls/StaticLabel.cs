/*
 * Shows one piece of text in the standard or the small font, in the default colour or a chosen
 * skin colour. The text is placed by ContentAlignment within the content area, and the client
 * rectangle can be outlined. The label's rectangle is measured lazily on paint and cached until
 * the Label setter clears it.
 */
namespace LanraNia.Expenses.GUIEngine.Controls
{
	using System.Drawing;
	using System.Windows.Forms;

	public sealed class StaticLabel : BaseControl
	{
        #region Public Fields

        public bool DrawRectangle = false;
        /// <summary>
        /// Read at paint time for both measuring and drawing. Changing it, or the alignment or
        /// content area, does not clear the cached rectangle; only setting Label does.
        /// </summary>
        public bool SmallFont = false;
        
        #endregion

        #region Private Fields

        Brush m_brush;
        string m_label = string.Empty;
        Rectangle m_labelRectangle = Rectangle.Empty;

        #endregion

        #region Constructors
        
        public StaticLabel(string _id, IGraphicsProvider _provider) : base(_id, _provider)
        {
            m_brush = _provider.GetDefaultBrush();
        }

        #endregion

        #region Public Properties

        public string Label
        {
            get
            {
                return m_label;
            }
            set
            {
                m_label = value;
                // Clearing the rectangle makes the next paint measure the new text, and Invalidate
                // requests that paint.
                m_labelRectangle = Rectangle.Empty;
                Invalidate();
            }
        }

        #endregion

        #region IControl members

        public void SetColor(SkinColor _color)
        {
            // There is no Invalidate here, so the new colour appears on the next repaint.
            m_brush = m_provider.GetBrush(_color);   
        }

        private void RecalcLabelProperties(Graphics _graphics)
        {
            SizeF labelSize;
            if (SmallFont)
            {
                labelSize = _graphics.MeasureString(Label, m_provider.GetSmallFont());
            }
            else
            {
                labelSize = _graphics.MeasureString(Label, m_provider.GetStandardFont());
            }

            // The provider places the measured size inside ContentRectangle according to
            // ContentAlignment.
            m_labelRectangle = m_provider.GetAlignedContentRectangle(ContentAlignment, labelSize, ContentRectangle);
        }

        public override void ControlOnPaint(PaintEventArgs e)
        {
            if (DrawRectangle)
            {
                e.Graphics.DrawRectangle(m_provider.GetDefaultPen(), ClientRectangle);
            }

            // Null or empty text draws nothing beyond the optional outline and leaves the cache
            // untouched.
            if (Label != null && Label != string.Empty)
            {
                if (m_labelRectangle == Rectangle.Empty)
                {
                    RecalcLabelProperties(e.Graphics);
                }

                // draw label
                e.Graphics.DrawString(Label, SmallFont ? m_provider.GetSmallFont() : m_provider.GetStandardFont(), m_brush, m_labelRectangle);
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

        #endregion
    }
}
