/*
 * Draws a label button as a text row with a checkbox square at its right end, underlined along its
 * bottom. The label origin and the checkbox square are measured lazily on the first paint that has
 * a label, since measuring text needs a Graphics. They are kept until Recalc zeroes the checkbox X
 * to mark them stale. The button's Object must be an ICheckedObject, and its Checked flag chooses
 * between a crossed square and an empty one.
 */
namespace LanraNia.Expenses.GUIEngine.Controls
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	public sealed class CheckedButtonRenderer : IRenderer
	{
        #region Fields

        IGraphicsProvider m_provider;
        LabelButton m_button;

        /// <summary>
        /// Label top-left, found by left-aligning the measured text and centring it vertically in
        /// the content rectangle.
        /// </summary>
        private float m_labelY;
        private float m_labelX;

        /// <summary>
        /// Checkbox left, top and side length. An X of 0 doubles as the 'not computed' marker, so a
        /// computed X of exactly 0 is measured again on every paint.
        /// </summary>
        private int m_checkedX;
        private int m_checkedY;
        private int m_checkedD;

        #endregion

        #region Constructors

        public CheckedButtonRenderer(IGraphicsProvider _provider, LabelButton _button)
        {
            m_provider = _provider;
            m_button = _button;
        }

        #endregion

        #region IRenderer members

        public void Recalc()
        {
            m_checkedX = 0;
        }

        private void RecalcLabelProperties(Graphics _graphics)
        {
            SizeF labelSize = _graphics.MeasureString(m_button.Label, m_provider.GetStandardFont());
            // MiddleLeft is fixed here, so the button's own ContentAlignment is ignored for this
            // label.
            Rectangle labelRectangle = m_provider.GetAlignedContentRectangle(GUIEngine.ContentAlignment.MiddleLeft, labelSize, m_button.ContentRectangle);
            
            m_labelY = labelRectangle.Top;
            m_labelX = labelRectangle.Left;
            CalcCheckedMark(m_button.ClientRectangle, out m_checkedX, out m_checkedY, out m_checkedD);
        }

        public static void CalcCheckedMark(Rectangle _clientRect, out int _checkedX, out int _checkedY, out int _checkedD)
        {
            // For a 160 by 40 client rectangle at (0,0): d = 10, side = 20, Y = 20 - 10 = 10, and
            // X = 160 - (20 - HORIZONTAL_BORDER) - 10. The square is half the height tall and
            // vertically centred. It is placed from the client rectangle rather than from the
            // label.
            int d = _clientRect.Height / 4;
            int m = (_clientRect.Width / 8) - BaseControl.HORIZONTAL_BORDER;
            _checkedX = _clientRect.Right - m - d;
            _checkedD = d * 2;
            _checkedY = _clientRect.Y + (_clientRect.Height / 2) - d;
        }

        public void PaintDefault(PaintEventArgs e)
        {
            // The underline spans the content width but sits at the client rectangle's bottom.
            e.Graphics.DrawLine(m_provider.GetDefaultPen(), m_button.ContentRectangle.X, m_button.ClientRectangle.Bottom, m_button.ContentRectangle.X + m_button.ContentRectangle.Width, m_button.ClientRectangle.Bottom);

            // Without a label only the underline is drawn, with no checkbox at all.
            if (m_button.Label != null && m_button.Label != string.Empty)
            {
                if (m_checkedX == 0)
                {
                    RecalcLabelProperties(e.Graphics);
                }

                // draw label
                e.Graphics.DrawString(m_button.Label, m_provider.GetStandardFont(), m_provider.GetDefaultBrush(), m_labelX, m_labelY);

                // The cast throws if Object is not an ICheckedObject.
                if (((ICheckedObject)m_button.Object).Checked)
                {
                    // draw checked checkbox thick as it would be selected
                    e.Graphics.DrawRectangle(m_provider.GetDefaultPen(), m_checkedX - 1, m_checkedY - 1, m_checkedD + 2, m_checkedD + 2);
                    // With the rectangle above, which is one pixel larger all round, this doubles
                    // the outline. Each diagonal is also drawn twice one pixel apart, which gives
                    // a bold cross.
                    e.Graphics.DrawRectangle(m_provider.GetDefaultPen(), m_checkedX, m_checkedY, m_checkedD, m_checkedD);
                    e.Graphics.DrawLine(m_provider.GetDefaultPen(), m_checkedX, m_checkedY, m_checkedX + m_checkedD, m_checkedY + m_checkedD);
                    e.Graphics.DrawLine(m_provider.GetDefaultPen(), m_checkedX + 1, m_checkedY, m_checkedX + m_checkedD + 1, m_checkedY + m_checkedD);
                    e.Graphics.DrawLine(m_provider.GetDefaultPen(), m_checkedX, m_checkedY + m_checkedD, m_checkedX + m_checkedD, m_checkedY);
                    e.Graphics.DrawLine(m_provider.GetDefaultPen(), m_checkedX + 1, m_checkedY + m_checkedD, m_checkedX + m_checkedD + 1, m_checkedY);
                }
                else
                {
                    e.Graphics.DrawRectangle(m_provider.GetDefaultPen(), m_checkedX, m_checkedY, m_checkedD, m_checkedD);
                }
            }
        }

        public void PaintSelected(PaintEventArgs e)
        {
            if (m_button.Label != null && m_button.Label != string.Empty)
            {
                if (m_checkedX == 0)
                {
                    RecalcLabelProperties(e.Graphics);
                }

                // draw label
                e.Graphics.DrawString(m_button.Label, m_provider.GetStandardFont(), m_provider.GetSelectedFontBrush(), m_labelX, m_labelY);

                // In the selected state the outline and cross are drawn once, in the selected pen,
                // over the highlight from PaintBackgroundSelected.
                if (((ICheckedObject)m_button.Object).Checked)
                {
                    // draw checked checkbox
                    e.Graphics.DrawRectangle(m_provider.GetSelectedFontPen(), m_checkedX, m_checkedY, m_checkedD, m_checkedD);
                    e.Graphics.DrawLine(m_provider.GetSelectedFontPen(), m_checkedX, m_checkedY, m_checkedX + m_checkedD, m_checkedY + m_checkedD);
                    e.Graphics.DrawLine(m_provider.GetSelectedFontPen(), m_checkedX, m_checkedY + m_checkedD, m_checkedX + m_checkedD, m_checkedY);
                }
                else
                {
                    e.Graphics.DrawRectangle(m_provider.GetSelectedFontPen(), m_checkedX, m_checkedY, m_checkedD, m_checkedD);
                }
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
            m_provider.DrawRoundRectangle(m_button.ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());
        }

        public void PaintBackgroundLongSelected(PaintEventArgs e)
        {
        }

        #endregion
	}
}
