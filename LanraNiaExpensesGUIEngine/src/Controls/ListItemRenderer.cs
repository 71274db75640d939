/*
 * Draws one list row: an underline at the bottom of the row and its label, aligned by the button's
 * ContentAlignment. When the row is selected, a round-rectangle highlight is painted in the
 * background pass. The label rectangle is cached and measured lazily during painting, and Recalc
 * clears it.
 */
namespace LanraNia.Expenses.GUIEngine.Controls
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	public sealed class ListItemRenderer : IRenderer
	{
        #region Fields

        IGraphicsProvider m_provider;
        LabelButton m_button;
        /// <summary>
        /// Rectangle.Empty marks the label as unmeasured. Only Recalc resets it, so a changed Label
        /// or ContentRectangle shows correctly only after Recalc.
        /// </summary>
        Rectangle m_labelRectangle = Rectangle.Empty;

        #endregion

        #region Constructors

        public ListItemRenderer(IGraphicsProvider _provider, LabelButton _button)
        {
            m_provider = _provider;
            m_button = _button;
        }

        #endregion

        #region IRenderer members

        public void Recalc()
        {
            m_labelRectangle = Rectangle.Empty;
        }

        private void RecalcLabelProperties(Graphics _graphics)
        {
            SizeF labelSize = _graphics.MeasureString(m_button.Label, m_provider.GetStandardFont());
            m_labelRectangle = m_provider.GetAlignedContentRectangle(m_button.ContentAlignment, labelSize, m_button.ContentRectangle);
        }

        public void PaintDefault(PaintEventArgs e)
        {
            e.Graphics.DrawLine(m_provider.GetDefaultPen(), m_button.ContentRectangle.X, m_button.ClientRectangle.Bottom, m_button.ContentRectangle.X + m_button.ContentRectangle.Width, m_button.ClientRectangle.Bottom);

            // Whether the label is drawn depends on Object being set, not on Label, so a row
            // without an object shows only its underline.
            if (m_button.Object != null)
            {
                if (m_labelRectangle == Rectangle.Empty)
                {
                    RecalcLabelProperties(e.Graphics);
                }

                // draw label
                e.Graphics.DrawString(m_button.Label, m_provider.GetStandardFont(), m_provider.GetDefaultBrush(), m_labelRectangle);
            }
        }

        public void PaintSelected(PaintEventArgs e)
        {
            // The selected row has no underline; its look comes from the highlight and the
            // selected font brush.
            if (m_button.Object != null)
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
            // The highlight covers the content rectangle only, not the whole client area.
            m_provider.DrawRoundRectangle(m_button.ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());
        }

        public void PaintBackgroundLongSelected(PaintEventArgs e)
        {
        }

        #endregion
    }
}
