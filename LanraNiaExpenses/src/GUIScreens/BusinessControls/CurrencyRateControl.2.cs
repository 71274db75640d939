/*
 * Paints one exchange rate in two rows: the rate value and the "from / to" currency pair on the
 * top row, and the start date on the bottom row. Setting Rate formats the strings and fixes the
 * top row and the left column. It also zeroes row2Y, so the first paint measures the date and
 * fills in the bottom row and the currency column.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens.BusinessControls
{
	public sealed class CurrencyRateControl : BaseControl, IBusinessControl
	{
		private CurrencyRate m_rate;

		private string sum, date, currency;
		private float sumX, row1Y;
		private float dateX, row2Y;
		private float currencyX;


		private bool m_selected=false;

		public CurrencyRateControl(string _id, IGraphicsProvider _provider) : base(_id, _provider)
		{
		}

		public void Init()
		{
		}

        public object Object
        {
            get { return m_rate; }
            // Values that are not a CurrencyRate become null, and nothing is painted.
            set { Rate = value as CurrencyRate; }
        }		
		
        public bool Selected
        {
            get { return m_selected; }
            set { m_selected = value; }
        }

		public override void ControlOnPaintBackground(PaintEventArgs e)
		{
			if(m_selected) 
				m_provider.DrawRoundRectangle(this.ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());
			else
				e.Graphics.DrawLine(m_provider.GetDefaultPen(), this.ContentRectangle.X, this.ClientRectangle.Bottom,
					this.ContentRectangle.X+this.ContentRectangle.Width, this.ClientRectangle.Bottom);
		}
		

		public CurrencyRate Rate
		{
			get {return m_rate;}
			set 
			{
				m_rate = value;
				if (m_rate != null)
				{
					// The strings are formatted once here, with the calculator and date picker
					// formats, rather than on each paint.
					sum = m_rate.RateValue.ToString("g", Calculator.s_format);
					date = m_rate.StartDate.ToString(DatePicker.FORMAT, DatePicker.s_format);
			
					currency = m_rate.CurrencyFrom.ToString() + " / " + m_rate.CurrencyTo.ToString();

					row1Y=this.ContentRectangle.Y+VERTICAL_BORDER;

					sumX = dateX = this.ContentRectangle.X+HORIZONTAL_BORDER; 
				}

				// Reset even for null, so any later rate is re-measured on its first paint.
				row2Y = 0;
			}
		}

		private void RecalcProperties(Graphics _graphics)
		{
			SizeF measure = _graphics.MeasureString(date, m_provider.GetStandardFont());
			// Aligns the date to the bottom: the content bottom minus the date's height minus
			// VERTICAL_BORDER.
			this.row2Y = this.ContentRectangle.Bottom - measure.Height-VERTICAL_BORDER;

			// Takes four times the left offset plus the date width. With dateX at 5 and a date 60
			// wide, the currency pair starts at x = 80.
			this.currencyX = dateX*4  + measure.Width;
		}	

		public override void ControlOnPaint(PaintEventArgs e)
		{
			if (m_rate!=null)
			{
				if (row2Y == 0) RecalcProperties(e.Graphics);

				Brush brush;
				if (m_selected) 
					brush=m_provider.GetSelectedFontBrush();
				else 
					brush=m_provider.GetDefaultBrush();

				e.Graphics.DrawString(sum, m_provider.GetStandardFont(), brush, sumX, this.row1Y);
				e.Graphics.DrawString(date, m_provider.GetStandardFont(),brush, dateX, row2Y);
				e.Graphics.DrawString(currency, m_provider.GetStandardFont(), brush, currencyX, this.row1Y);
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
		/// Hovering has no effect here; only mouse down, up and leave raise events.
		/// </summary>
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
			//-- Item has no children
			return null;
		}
	}

}
