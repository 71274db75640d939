/*
 * An editable date and time held in m_date and shown as separate day, month/year, hour and minute
 * labels, with a full summary on DateButton. Each scroll button steps one field by a small or big
 * amount, rewrites all labels through SetControls and invalidates the control. Date's setter
 * rewrites the labels too but does not repaint. Formatting uses the static s_format, which every
 * picker shares and DayOfWeekPicker also reads, so SetFormat affects all instances. Init only
 * parents the children and wires their events; it does not fill the labels.
 */
using System;
using System.Globalization;
using System.Windows.Forms;

using Menus;
using PocketNativeInterface;
using CoreLib;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	public sealed class DatePicker : Menus.BaseControl
	{
		/// <summary>
		/// Replaced as a whole by SetFormat; the default instance is culture-invariant.
		/// </summary>
		public static DateTimeFormatInfo s_format = new DateTimeFormatInfo();
		public static string             FORMAT   = "g";
		
		public ScrollButton      DayUp;
		public ScrollButton      DayDown;
		public ScrollButton      MonthUp;
		public ScrollButton      MonthDown;
		public ScrollButton      HourUp;
		public ScrollButton      HourDown;
		public ScrollButton      MinuteUp;
		public ScrollButton      MinuteDown;

		public StaticLabel       DayLabel;
		public StaticLabel       MonthLabel;
		public StaticLabel       HourLabel;
		public StaticLabel       MinuteLabel;

		public LabelButton       DateButton;

		/// <summary>
		/// Local time when the picker is built; the labels do not show it until SetControls runs.
		/// </summary>
		private DateTime         m_date = DateTime.Now;

		public DatePicker( 
			string _id,
			IGraphicsProvider _provider) : base(_id, _provider)
		{
		}

		public DateTime Date
		{
			get {return m_date;}
			set
			{
				m_date = value;
				// Only the labels change here; unlike the scroll handlers, no Invalidate follows.
				SetControls();
			}
		}

		public void Init()
		{
			DayUp.Parent    = this;
			DayDown.Parent  = this;
			MonthUp.Parent  = this;
			MonthDown.Parent= this;
			HourUp.Parent   = this;
			HourDown.Parent = this;
			MinuteUp.Parent = this;
			MinuteDown.Parent = this;

			DayLabel.Parent   = this;
			MonthLabel.Parent = this;
			HourLabel.Parent  = this;
			MinuteLabel.Parent= this;

			DateButton.Parent = this;

			// Small and big changes are wired separately: day, month and hour step by 1 or 3,
			// minute by 1 or 10.
			DayUp.OnSmallChange   += new OnControlEvent(DayUp_OnSmallChange);
			DayUp.OnBigChange	  += new OnControlEvent(DayUp_OnBigChange);
			DayDown.OnSmallChange += new OnControlEvent(DayDown_OnSmallChange);
			DayDown.OnBigChange   += new OnControlEvent(DayDown_OnBigChange);
			MonthUp.OnSmallChange += new OnControlEvent(MonthUp_OnSmallChange);
			MonthDown.OnSmallChange += new OnControlEvent(MonthDown_OnSmallChange);
			MonthUp.OnBigChange   += new OnControlEvent(MonthUp_OnBigChange);
			MonthDown.OnBigChange += new OnControlEvent(MonthDown_OnBigChange);
			MinuteUp.OnSmallChange += new OnControlEvent(MinuteUp_OnSmallChange);
			MinuteDown.OnSmallChange += new OnControlEvent(MinuteDown_OnSmallChange);
			MinuteUp.OnBigChange    += new OnControlEvent(MinuteUp_OnBigChange);
			MinuteDown.OnBigChange  += new OnControlEvent(MinuteDown_OnBigChange);
			HourUp.OnSmallChange  += new OnControlEvent(HourUp_OnSmallChange);
			HourDown.OnSmallChange+= new OnControlEvent(HourDown_OnSmallChange);
			HourUp.OnBigChange    += new OnControlEvent(HourUp_OnBigChange);
			HourDown.OnBigChange  += new OnControlEvent(HourDown_OnBigChange);

			DateButton.Sticky         = true;
			DateButton.Selected       = true;
			DateButton.AlwaysSelected = true;

			// Leaving a scroll button only repaints the picker; the date is not touched.
			DayUp.OnLeave		+= new Menus.OnControlEvent(Redraw);
			DayDown.OnLeave     += new Menus.OnControlEvent(Redraw);
			MonthUp.OnLeave     += new Menus.OnControlEvent(Redraw);
			MonthDown.OnLeave   += new Menus.OnControlEvent(Redraw);
			MinuteUp.OnLeave    += new Menus.OnControlEvent(Redraw);
			MinuteDown.OnLeave  += new Menus.OnControlEvent(Redraw);
			HourUp.OnLeave      += new Menus.OnControlEvent(Redraw);
			HourDown.OnLeave    += new Menus.OnControlEvent(Redraw);
		}

		public static void SetFormat(DateTimeFormatInfo _format)
		{
			// Labels already shown keep the old separator and pattern until SetControls next runs.
			s_format = _format;
		}

		private void SetControls()
		{
			DayLabel.Label    = m_date.Day.ToString();
			// Month and year share one label joined by the format's date separator, e.g. month 3
			// with "/" gives "3/" followed by the year.
			MonthLabel.Label  = m_date.Month + s_format.DateSeparator + m_date.Year;
			HourLabel.Label   = m_date.Hour.ToString();
			MinuteLabel.Label = m_date.Minute.ToString();

			// The short time pattern is spliced into a fixed date pattern, so the clock style
			// follows the format while the day and month names come from s_format.
			DateButton.Label  = m_date.ToString("ddd, dd MMM yyyy " + s_format.ShortTimePattern, s_format);
		}

		#region IControl Members

		public override void ControlOnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// Children paint in ChildControls order, so later ones draw over earlier ones where
			// they overlap.
			for(int i = 0 ; i < ChildControls.Count ; i ++)
				ChildControls[i].OnPaint(e);
		}

		public override void ControlOnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
		}

		public override void ControlOnMouseDown (System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseUp (System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseLeave(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseEnter(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlDispose()
		{
		}

		public override void ControlSetConfig(ControlConfig config)
		{
		}

		protected override IControl GetCapturingControl(System.Windows.Forms.MouseEventArgs e)
		{
			return DefaultGetCapturingControl(e);
		}

		#endregion

		private void DayUp_OnSmallChange(IControl _sender)
		{
			// AddDays keeps the time of day and rolls the month and year when needed.
			m_date = m_date.AddDays(1);
			SetControls();
			Invalidate();
		}

		private void DayDown_OnSmallChange(IControl _sender)
		{
			m_date = m_date.AddDays(-1);
			SetControls();
			Invalidate();
		}

		private void DayUp_OnBigChange(IControl _sender)
		{
			m_date = m_date.AddDays(3);
			SetControls();
			Invalidate();
		}
		
		private void DayDown_OnBigChange(IControl _sender)
		{
			m_date = m_date.AddDays(-3);
			SetControls();
			Invalidate();
		}

		private void MonthUp_OnSmallChange(IControl _sender)
		{
			// AddMonths clamps the day to the target month's length, e.g. day 31 moved into a
			// 30-day month becomes day 30, and stepping back does not restore 31.
			m_date = m_date.AddMonths(1);
			SetControls();
			Invalidate();
		}
		
		private void MonthDown_OnSmallChange(IControl _sender)
		{
			m_date = m_date.AddMonths(-1);
			SetControls();
			Invalidate();
		}
		
		private void MonthUp_OnBigChange(IControl _sender)
		{
			m_date = m_date.AddMonths(3);
			SetControls();
			Invalidate();
		}
		
		private void MonthDown_OnBigChange(IControl _sender)
		{
			m_date = m_date.AddMonths(-3);
			SetControls();
			Invalidate();
		}

		private void MinuteUp_OnSmallChange(IControl _sender)
		{
			// A minute step past 59 carries into the hour and, from hour 23, into the next day.
			m_date = m_date.AddMinutes(1);
			SetControls();
			Invalidate();
		}
		
		private void MinuteDown_OnSmallChange(IControl _sender)
		{
			m_date = m_date.AddMinutes(-1);
			SetControls();
			Invalidate();
		}
		
		private void MinuteUp_OnBigChange(IControl _sender)
		{
			m_date = m_date.AddMinutes(10);
			SetControls();
			Invalidate();
		}
		
		private void MinuteDown_OnBigChange(IControl _sender)
		{
			m_date = m_date.AddMinutes(-10);
			SetControls();
			Invalidate();
		}
		
		private void HourUp_OnSmallChange(IControl _sender)
		{
			m_date = m_date.AddHours(1);
			SetControls();
			Invalidate();
		}
		
		private void HourDown_OnSmallChange(IControl _sender)
		{
			m_date = m_date.AddHours(-1);
			SetControls();
			Invalidate();
		}
		
		private void HourUp_OnBigChange(IControl _sender)
		{
			// Hour steps roll the date as well, e.g. hour 23 plus 3 gives hour 2 of the next day.
			m_date = m_date.AddHours(3);
			SetControls();
			Invalidate();
		}
		
		private void HourDown_OnBigChange(IControl _sender)
		{
			m_date = m_date.AddHours(-3);
			SetControls();
			Invalidate();
		}

		private void Redraw(IControl _sender)
		{
			Invalidate();
		}
	}

}
