/*
 * List-item control that shows a currency's label and, for the home currency, a shared indicator
 * string at the right of the same row. Setting Object or CurrencyEntry stores the currency and
 * marks the layout stale with labelY = -1, and the next ControlOnPaint then measures the label
 * through RecalcProperties. The indicator's x position is static: the first instance to paint
 * computes it, and every instance reuses it. Selection is set from outside through Selected and
 * changes both the background and the text brush.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;

namespace LanraNia.Expenses.GUIScreens.BusinessControls
{
    public sealed class CurrencyControl: BaseControl, IBusinessControl
    {
        /// <summary>
        /// Shared by all instances; it is measured only while homeX is still 0, so changing it
        /// after that does not move the indicator.
        /// </summary>
        public static string HomeCurrencyInidcator = string.Empty;
        /// <summary>
        /// 0 means not yet computed; once set, nothing in this class resets it.
        /// </summary>
        private static float homeX = 0;

        private Currency m_currency;
        private float labelY;
        private float labelX;

        private bool m_selected = false;

        public CurrencyControl(string _id, IGraphicsProvider _provider):
            base(_id, _provider)
        {
        }

        #region IBusinessControl implementation
        public void Init()
        {
        }
        public object Object
        {
            get 
            {
                return m_currency;
            }
            set
            {
                // A value that is not a Currency becomes null, and the control then paints only
                // its background.
                CurrencyEntry = value as Currency;
            }
        }
        public bool Selected
        {
            get { return m_selected; }
            set { m_selected = value; }
        }
        #endregion


        public override void ControlOnPaintBackground(PaintEventArgs e)
        {
            // Selected rows get a rounded highlight; other rows get only a bottom separator line.
            if(m_selected)
            {
                m_provider.DrawRoundRectangle(ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());
            }
            else
            {
                e.Graphics.DrawLine(m_provider.GetDefaultPen(), ContentRectangle.X, ClientRectangle.Bottom,
                    ContentRectangle.X + ContentRectangle.Width, ClientRectangle.Bottom);
            }
        }

        public Currency CurrencyEntry
        {
            get
            {
                return m_currency;
            }
            set
            {
                m_currency = value;
                // -1 marks the layout as stale, so the next paint remeasures the label for the new
                // currency.
                labelY = -1;
            }
        }

        private void RecalcProperties(Graphics _graphics)
        {
            SizeF size = _graphics.MeasureString(m_currency.Label, m_provider.GetStandardFont());
            // Centres the label vertically at the left of the content rectangle.
            Rectangle rectangle = m_provider.GetAlignedContentRectangle(GUIEngine.ContentAlignment.MiddleLeft, size, ContentRectangle);
            labelY = rectangle.Top;
            labelX = rectangle.Left;

            if(homeX == 0)
            {
                size = _graphics.MeasureString(CurrencyControl.HomeCurrencyInidcator, m_provider.GetStandardFont());
                // Uses this instance's ContentRectangle, so the indicator lines up with the right
                // edge of whichever control painted first.
                homeX = ContentRectangle.Right - size.Width - BaseControl.HORIZONTAL_BORDER;
            }
        }

        public override void ControlOnPaint(PaintEventArgs e)
        {
            if(m_currency != null)
            {
                if(labelY == -1)
                {
                    RecalcProperties(e.Graphics);
                }

                Brush textBrush;
                if(m_selected)
                {
                    textBrush = m_provider.GetSelectedFontBrush();
                }
                else
                {
                    textBrush = m_provider.GetDefaultBrush();
                }

                e.Graphics.DrawString(m_currency.Label, m_provider.GetStandardFont(), textBrush, labelX, labelY);
                // The indicator shares the label's row and brush.
                if(m_currency.IsHome)
                    e.Graphics.DrawString(CurrencyControl.HomeCurrencyInidcator, m_provider.GetStandardFont(), textBrush, homeX, labelY);
            }
        }

        /// <summary>
        /// Mouse down and mouse enter both raise Pushed, and mouse up raises Click.
        /// </summary>
        public override void ControlOnMouseDown(MouseEventArgs e)
        {
            RaisePushed();
        }

        public override void ControlOnMouseUp(MouseEventArgs e)
        {
            RaiseClick();
        }

        public override void ControlOnMouseLeave(MouseEventArgs e)
        {
            RaiseLeave();
        }

        public override void ControlOnMouseEnter(MouseEventArgs e)
        {
            RaisePushed();
        }

        public override void ControlDispose()
        {
        }

        public override void ControlSetConfig(ControlConfig config)
        {
        }

        /// <summary>
        /// No capturing control is reported for any mouse event.
        /// </summary>
        protected override IControl GetCapturingControl(MouseEventArgs e)
        {
            return null;
        }
    }
}
