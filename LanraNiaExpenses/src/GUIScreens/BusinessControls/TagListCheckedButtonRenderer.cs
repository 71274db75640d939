/*
 * Draws one row of a category list where each button's Object is a CheckedContainer holding an
 * ITag. The row shows the indented label, in the group font for tags with children, and a square
 * check box placed by CheckedButtonRenderer.CalcCheckedMark. Checked rows get a box with a cross
 * and unchecked rows an empty box. Layout is computed on the first paint that has a Graphics and
 * then cached; an m_checkedX of 0 marks it as not computed, and Recalc sets that marker so the
 * next paint recomputes. The default paint uses the default pen with doubled strokes, and the
 * selected paint uses the selected font pen with single strokes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens.BusinessControls
{
    /// <summary>
    /// Реализует интерфейс <see cref="IRenderer"/>. Предназначен для отображения категорий, должен использоваться в 
    /// контроле <see cref="ListDisplay"/>, в который помещены кнопки с категориями в объектах <see cref="CheckedContainer"/>
    /// </summary>
    public sealed class TagListCheckedButtonRenderer: IRenderer
    {
        private float m_labelY; //Координаты надписи на кнопке
        private float m_labelX;
        private int m_checkedX; //Координаты галочки на кнопке
        private int m_checkedY;
        /// <summary>
        /// Side length of the box; it serves as both width and height.
        /// </summary>
        private int m_checkedD;

        private IGraphicsProvider m_provider;
        private LabelButton m_button;

        /// <summary>
        /// Set by TagFormat and read by GetFont.
        /// </summary>
        private bool m_isGroup;
        private string m_label = string.Empty; //Метка с учетом вложенности

        public TagListCheckedButtonRenderer(IGraphicsProvider _provider, LabelButton _button)
        {
            m_provider = _provider;
            m_button = _button;
        }

        public void Recalc()
        {
            // Only the marker is cleared; the label and box position are rebuilt on the next
            // paint.
            m_checkedX = 0;
        }

        private void RecalcLabelProperties(Graphics _graphics)
        {
            // If Object is not a CheckedContainer, or its content is not an ITag, TagFormat
            // receives null and returns the button label unindented and not marked as a group.
            CheckedContainer container = m_button.Object as CheckedContainer;

            TagListItemRenderer.TagFormat(container != null ? container.Object as ITag : null, m_button.Label, out m_label, out m_isGroup);

            SizeF size = _graphics.MeasureString(m_label, GetFont());
            Rectangle rectangle = m_provider.GetAlignedContentRectangle(GUIEngine.ContentAlignment.MiddleLeft, size, m_button.ContentRectangle);
            m_labelY = rectangle.Top;
            m_labelX = rectangle.Left;

            // The box is placed from the client rectangle, while the label is aligned within the
            // content rectangle.
            CheckedButtonRenderer.CalcCheckedMark(m_button.ClientRectangle, out m_checkedX, out m_checkedY, out m_checkedD);
        }

        private Font GetFont()
        {
            if(m_isGroup)
            {
                return m_provider.GetStandardFontAlternative();
            }
            else
            {
                return m_provider.GetStandardFont();
            }
        }

        public void PaintDefault(PaintEventArgs e)
        {
            // The separator is drawn even when the button has no label.
            e.Graphics.DrawLine(m_provider.GetDefaultPen(), m_button.ContentRectangle.X, m_button.ClientRectangle.Bottom,
                m_button.ContentRectangle.X + m_button.ContentRectangle.Width, m_button.ClientRectangle.Bottom);

            // The test is on the label, not on Object; when the label is non-empty, Object must
            // implement ICheckedObject or the cast below throws.
            if(m_button.Label != null && m_button.Label != string.Empty)
            {
                if(m_checkedX == 0)
                {
                    RecalcLabelProperties(e.Graphics);
                }

                e.Graphics.DrawString(m_label, GetFont(), m_provider.GetDefaultBrush(), m_labelX, m_labelY);

                // With the box at (10, 8) and side 12, the outer frame is drawn at (9, 7) with
                // side 14. Each diagonal is drawn twice, the second copy one pixel to the right,
                // which thickens the cross.
                if(((ICheckedObject)m_button.Object).Checked)
                {
                    e.Graphics.DrawRectangle(m_provider.GetDefaultPen(), m_checkedX - 1, m_checkedY - 1, m_checkedD + 2, m_checkedD + 2);
                    e.Graphics.DrawRectangle(m_provider.GetDefaultPen(), m_checkedX, m_checkedY, m_checkedD, m_checkedD);

                    e.Graphics.DrawLine(m_provider.GetDefaultPen(), m_checkedX, m_checkedY, m_checkedX + m_checkedD, m_checkedY + m_checkedD);
                    e.Graphics.DrawLine(m_provider.GetDefaultPen(), m_checkedX + 1, m_checkedY, m_checkedX + m_checkedD + 1, m_checkedY + m_checkedD);

                    e.Graphics.DrawLine(m_provider.GetDefaultPen(), m_checkedX, m_checkedY + m_checkedD, m_checkedX + m_checkedD, m_checkedY);
                    e.Graphics.DrawLine(m_provider.GetDefaultPen(), m_checkedX + 1, m_checkedY + m_checkedD, m_checkedX + m_checkedD + 1, m_checkedY);
                }
                else
                {
                    // Unchecked rows get a single one-pixel frame with no outer frame.
                    e.Graphics.DrawRectangle(m_provider.GetDefaultPen(), m_checkedX, m_checkedY, m_checkedD, m_checkedD);
                }
            }
        }

        public void PaintSelected(PaintEventArgs e)
        {
            if(m_button.Label != null && m_button.Label != string.Empty)
            {
                if(m_checkedX == 0)
                {
                    RecalcLabelProperties(e.Graphics);
                }

                e.Graphics.DrawString(m_label, GetFont(), m_provider.GetSelectedFontBrush(), m_labelX, m_labelY);

                // The selected style draws a single frame and single-pixel diagonals in the
                // selected font pen, so it stays visible on the highlight.
                if(((ICheckedObject)m_button.Object).Checked)
                {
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
            // Fills the content rectangle with the rounded selection highlight that the selected
            // text is drawn over.
            m_provider.DrawRoundRectangle(m_button.ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());
        }

        public void PaintBackgroundLongSelected(PaintEventArgs e)
        {
        }
    }
}
