/*
 * Draws one row of an account list onto a LabelButton whose Object holds an ITag. The row shows
 * the tag's indented label on the left and its balance right-aligned on the same row, in red when
 * negative unless the row is selected. Layout is worked out lazily, on the first paint that has a
 * Graphics, by RecalcLabelProperties and cached in the position fields. An m_balanceX of 0 marks
 * the cache as empty, and Recalc sets that marker so the next PaintDefault or PaintSelected
 * remeasures and rereads the balance.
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
    /// Реализует интерфейс <see cref="IRenderer"/>. Используется для вывода информации о дереве счетов.
    /// </summary>
    public sealed class AccountListItemRenderer: IRenderer
    {
        private IGraphicsProvider m_provider;
        private LabelButton m_button;

        float m_labelY;
        float m_labelX;
        /// <summary>
        /// Zero means the layout has not been computed yet; both paint methods test this field
        /// before drawing.
        /// </summary>
        float m_balanceX;

        string m_label = string.Empty;
        string m_balance;
        bool m_isGroup;
        bool m_balanceNegative;

        public AccountListItemRenderer(IGraphicsProvider _provider, LabelButton _button)
        {
            m_provider = _provider;
            m_button = _button;
        }

        /// <summary>
        /// Only the marker is cleared; the label, balance text and positions are rebuilt on the
        /// next paint, which picks up a changed balance or button rectangle.
        /// </summary>
        public void Recalc()
        {
            m_balanceX = 0;
        }

        private void RecalcLabelProperties(Graphics _graphics)
        {
            // The paint methods call this only when Object is not null; an Object that is not an
            // ITag throws InvalidCastException here.
            ITag tag = (ITag)m_button.Object;

            // This must run before GetFont and the measuring below, because it sets m_isGroup,
            // which picks the font.
            TagListItemRenderer.TagFormat(tag, m_button.Label, out m_label, out m_isGroup);

            m_balance = tag.GetBalance().ToString();
            // Only the sign is kept, for GetSumBrush; the shown text comes from the balance's own
            // ToString.
            m_balanceNegative = tag.GetBalance().Sum < 0;

            SizeF size = _graphics.MeasureString(m_label, GetFont());
            // The label's top is reused as the balance's Y, so both strings sit on one row.
            Rectangle rectangle = m_provider.GetAlignedContentRectangle(GUIEngine.ContentAlignment.MiddleLeft, size, m_button.ContentRectangle);
            m_labelY = rectangle.Top;
            m_labelX = rectangle.Left;

            size = _graphics.MeasureString(m_balance, m_provider.GetStandardFont());
            // Right-aligns the balance: with a content right edge of 240 and a measured width of
            // 50, it starts at 190 minus HORIZONTAL_BORDER.
            m_balanceX = m_button.ContentRectangle.Right - size.Width - BaseControl.HORIZONTAL_BORDER;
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
            // The bottom separator is drawn even when the button holds no object.
            e.Graphics.DrawLine(m_provider.GetDefaultPen(), m_button.ContentRectangle.X, m_button.ClientRectangle.Bottom,
                m_button.ContentRectangle.X + m_button.ContentRectangle.Width, m_button.ClientRectangle.Bottom);

            if(m_button.Object != null)
            {
                if(m_balanceX == 0)
                {
                    RecalcLabelProperties(e.Graphics);
                }

                e.Graphics.DrawString(m_label, GetFont(), m_provider.GetDefaultBrush(), m_labelX, m_labelY);
                // The balance always uses the standard font, even on group rows.
                e.Graphics.DrawString(m_balance, m_provider.GetStandardFont(), GetSumBrush(false), m_balanceX, m_labelY);
            }
        }

        /// <summary>
        /// No separator is drawn here; the selected background comes from PaintBackgroundSelected.
        /// </summary>
        public void PaintSelected(PaintEventArgs e)
        {
            if(m_button.Object != null)
            {
                if(m_balanceX == 0)
                {
                    RecalcLabelProperties(e.Graphics);
                }

                e.Graphics.DrawString(m_label, GetFont(), m_provider.GetSelectedFontBrush(), m_labelX, m_labelY);
                e.Graphics.DrawString(m_balance, m_provider.GetStandardFont(), GetSumBrush(true), m_balanceX, m_labelY);
            }
        }

        /// <summary>
        /// Selection overrides the sign, so a negative balance on a selected row uses the selected
        /// font brush, not red.
        /// </summary>
        private Brush GetSumBrush(bool _selected)
        {
            if(_selected)
            {
                return m_provider.GetSelectedFontBrush();
            }
            else if(m_balanceNegative)
            {
                return m_provider.GetRedBrush();
            }
            else
            {
                return m_provider.GetBlackBrush();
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
    }
}
