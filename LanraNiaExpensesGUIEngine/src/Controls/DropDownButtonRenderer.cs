/*
 * Draws a drop-down button as a round-rectangle fill, a single line along the client-rectangle
 * edge that faces the button's Direction, and the label aligned by the button's ContentAlignment.
 * Recalc fixes that edge line and clears the cached label rectangle. The paint methods measure the
 * label again when the cache is empty, since measuring needs a Graphics. Recalc has to run before
 * the first default paint, or the line coordinates are still zero.
 */
namespace LanraNia.Expenses.GUIEngine.Controls
{
	using System.Drawing;
	using System.Windows.Forms;
    

    public sealed class DropDownButtonRenderer : IRenderer
	{
        #region Fields

        IGraphicsProvider m_provider;
        LabelButton m_button;
        /// <summary>
        /// Rectangle.Empty means the label has not been measured since the last Recalc.
        /// </summary>
        Rectangle m_labelRectangle = Rectangle.Empty;

        /// <summary>
        /// Endpoints of the edge line, which only Recalc sets.
        /// </summary>
        int lineX1, lineY1;
        int lineX2, lineY2;

        #endregion

        #region Constructors

        public DropDownButtonRenderer(IGraphicsProvider _provider, LabelButton _button)
        {
            m_provider = _provider;
            m_button = _button;
        }

        #endregion

        #region IRenderer members

        public void Recalc()
        {
            m_labelRectangle = Rectangle.Empty;

            Rectangle clientRectangle = m_button.ClientRectangle;
            // Down and Up give a horizontal line on the bottom or top edge, and Left and Right
            // give a vertical line on that side. Any other Direction value leaves the previous
            // endpoints in place.
            switch (m_button.Direction)
            {
                case Direction.Down:
                    {
                        lineX1 = clientRectangle.Left;
                        lineY1 = lineY2 = clientRectangle.Bottom;
                        lineX2 = clientRectangle.Right;
                    }
                    break;
                case Direction.Left:
                    {
                        lineX1 = lineX2 = clientRectangle.Left;
                        lineY1 = clientRectangle.Top;
                        lineY2 = clientRectangle.Bottom;
                    }
                    break;
                case Direction.Right:
                    {
                        lineX1 = lineX2 = clientRectangle.Right;
                        lineY1 = clientRectangle.Top;
                        lineY2 = clientRectangle.Bottom;
                    }
                    break;
                case Direction.Up:
                    {
                        lineX1 = clientRectangle.Left;
                        lineY1 = lineY2 = clientRectangle.Top;
                        lineX2 = clientRectangle.Right;
                    }
                    break;
            }
        }

        private void RecalcLabelProperties(Graphics _graphics)
        {
            SizeF labelSize = _graphics.MeasureString(m_button.Label, m_provider.GetStandardFont());
            // Alignment comes from the button. Because only Recalc clears this cache, a changed
            // ContentAlignment or Label shows only after Recalc.
            m_labelRectangle = m_provider.GetAlignedContentRectangle(m_button.ContentAlignment, labelSize, m_button.ContentRectangle);
        }

        public void PaintDefault(PaintEventArgs e)
        {
            m_provider.DrawRoundRectangle(m_button.ContentRectangle, e.Graphics, m_provider.GetAlternativeBrush());

            // The edge line is drawn only in the default state; the selected state shows just the
            // fill and the label.
            e.Graphics.DrawLine(m_provider.GetDefaultPen(), lineX1, lineY1, lineX2, lineY2);

            if (m_button.Label != null && m_button.Label != string.Empty)
            {
                if (m_labelRectangle == Rectangle.Empty)
                {
                    RecalcLabelProperties(e.Graphics);
                }

                // draw label
                e.Graphics.DrawString(m_button.Label, m_provider.GetStandardFont(), m_provider.GetFontBrush(), m_labelRectangle);
            }
        }

        public void PaintSelected(PaintEventArgs e)
        {
            // Selection is filled here in the foreground pass, so PaintBackgroundSelected stays
            // empty.
            m_provider.DrawRoundRectangle(m_button.ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());

            if (m_button.Label != null && m_button.Label != string.Empty)
            {
                if (m_labelRectangle == Rectangle.Empty)
                {
                    RecalcLabelProperties(e.Graphics);
                }

                // draw label
                e.Graphics.DrawString(m_button.Label, m_provider.GetStandardFont(), m_provider.GetSelectedFontBrush(), m_labelRectangle);
            }
        }

        public void PaintLongSelected(PaintEventArgs e)
        {
        }

        public void PaintBackgroundDefault(PaintEventArgs e)
        {
        }

        public void PaintBackgroundSelected(PaintEventArgs e)
        {
        }

        public void PaintBackgroundLongSelected(PaintEventArgs e)
        {            
        }

        #endregion
	}
}
