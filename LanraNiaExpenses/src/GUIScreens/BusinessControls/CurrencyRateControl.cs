/*
 * Two-row list-item control for a CurrencyRate: the rate value and the currency pair go on the
 * first row, and the start date on the second. Setting Rate formats all three strings and fixes
 * the first row's y and the left x from the current ContentRectangle. The second row's y and the
 * pair's x need a Graphics, so they are computed on the first ControlOnPaint, and a row2Y of 0
 * marks them as not yet computed. Selection is set from outside and changes the background and the
 * text brush.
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
    /// Наследует <see cref="BaseControl"/>. Используется для вывода информации о курсах валют в виде элементов списка 
    /// курсов.
    /// </summary>
    public sealed class CurrencyRateControl: BaseControl, IBusinessControl
    {
        private CurrencyRate m_rate;
        private string sum;
        private string date;
        private string currency;
        private float sumX;
        /// <summary>
        /// row1Y, sumX and dateX are fixed when Rate is set; if the rectangle changes later, they
        /// keep their old values until Rate is set again.
        /// </summary>
        private float row1Y;
        private float dateX;
        /// <summary>
        /// Zero means row2Y and currencyX still need computing.
        /// </summary>
        private float row2Y;
        private float currencyX;

        private bool m_selected = false;

        public CurrencyRateControl(string _id, IGraphicsProvider _provider):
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
                return m_rate;
            }
            set
            {
                // A value that is not a CurrencyRate becomes null, and then only the background is
                // painted.
                Rate = value as CurrencyRate;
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

        public CurrencyRate Rate
        {
            get
            {
                return m_rate;
            }
            set
            {
                m_rate = value;

                if(m_rate != null)
                {
                    // The rate uses general format with the calculator's number format; the date
                    // uses the date picker's pattern and format provider.
                    sum = m_rate.RateValue.ToString("g", Calculator.s_format);
                    date = m_rate.StartDate.ToString(DatePicker.FORMAT, DatePicker.s_format);
                    currency = m_rate.CurrencyFrom.ToString() + " / " + m_rate.CurrencyTo.ToString();

                    row1Y = ContentRectangle.Y + BaseControl.VERTICAL_BORDER;
                    // The rate value and the date share one left edge, inset by HORIZONTAL_BORDER.
                    dateX = sumX = ContentRectangle.X + BaseControl.HORIZONTAL_BORDER;
                }
                // Reset even when the rate is null, so a later non-null rate is always remeasured.
                row2Y = 0;
            }
        }

        private void RecalcProperties(Graphics _graphics)
        {
            SizeF size = _graphics.MeasureString(date, m_provider.GetStandardFont());
            // Bottom-aligns the date: with a content bottom of 60 and a date height of 14, it sits
            // at 46 minus VERTICAL_BORDER.
            row2Y = ContentRectangle.Bottom - size.Height - BaseControl.VERTICAL_BORDER;
            // The pair's x depends on the date's width: with dateX at 5 and a date 70 wide,
            // currencyX is 5*4 + 70 = 90.
            currencyX = dateX*4 + size.Width;
        }

        public override void ControlOnPaint(PaintEventArgs e)
        {
            if(m_rate != null)
            {
                if(row2Y == 0)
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

                e.Graphics.DrawString(sum, m_provider.GetStandardFont(), textBrush, sumX, row1Y);
                e.Graphics.DrawString(date, m_provider.GetStandardFont(), textBrush, dateX, row2Y);
                // The pair is drawn on the first row, although its x comes from the width of the
                // second row's date.
                e.Graphics.DrawString(currency, m_provider.GetStandardFont(), textBrush, currencyX, row1Y);
            }
        }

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

        /// <summary>
        /// Unlike mouse down, entering does not raise Pushed.
        /// </summary>
        public override void ControlOnMouseEnter(MouseEventArgs e)
        {
            //do nothing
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
    }
}
