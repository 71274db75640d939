/*
 * Lets the user step a date and time with eight scroll buttons, showing its parts in four labels
 * and a formatted date button. Each scroll handler moves m_date by a fixed amount, calls
 * SetControls to rewrite every label from it, then invalidates. The child controls must be
 * assigned before Init, which parents them, swaps the day and month controls for month-first
 * patterns and subscribes the handlers. Formatting comes from a static DateTimeFormatInfo shared
 * by all pickers and also read by DayOfWeekPicker, so SetFormat should run before Init.
 */
using System;
using System.Drawing.Drawing2D ;
using System.Drawing.Imaging ;
using System.Globalization ;
using System.Windows.Forms ;

namespace LanraNia.Expenses.GUIEngine.Controls {
	/// <summary>
	/// Localized DatePicker.
	/// </summary>
    public sealed class DatePicker : BaseControl {

        #region scroll and number buttons

		// main controls to be set before init !

        /// <summary>
        /// Scrolls up one day.
        /// </summary>
		public ScrollButton DayUp ;

        /// <summary>
        /// Scrolls down one day.
        /// </summary>
		public ScrollButton DayDown ;

        /// <summary>
        /// Scrolls one month up.
        /// </summary>
		public ScrollButton MonthUp ;

        /// <summary>
        /// Scrolls one month down.
        /// </summary>
		public ScrollButton MonthDown ;

        /// <summary>
        /// Scrolls one hour up.
        /// </summary>
		public ScrollButton HourUp ;

        /// <summary>
        /// Scrolls one hour down.
        /// </summary>
		public ScrollButton HourDown ;

        /// <summary>
        /// Scrolls one minute up.
        /// </summary>
		public ScrollButton MinuteUp ;

        /// <summary>
        /// Scrolls one minute down.
        /// </summary>
		public ScrollButton MinuteDown ;

        /// <summary>
        /// Displays currently selected day.
        /// </summary>
		public StaticLabel DayLabel ;

        /// <summary>
        /// Displays currently selected month.
        /// </summary>
        public StaticLabel MonthLabel ;

        /// <summary>
        /// Displays currently selected hour.
        /// </summary>
        public StaticLabel HourLabel ;

        /// <summary>
        /// Displays currently selected minute.
        /// </summary>
        public StaticLabel MinuteLabel ;

        /// <summary>
        /// Displays localized date string.
        /// </summary>
		public LabelButton DateButton ;

		#endregion
		#region fields

        /// <summary>
        /// Set at construction. The labels show it only after Date is set or a scroll handler
        /// fires, because Init does not call SetControls.
        /// </summary>
        private DateTime m_date = DateTime.Now ;

		/// <summary>
		/// Shared by every instance. DayOfWeekPicker reads FirstDayOfWeek and AbbreviatedDayNames
		/// from it as well.
		/// </summary>
		public static DateTimeFormatInfo s_format = new DateTimeFormatInfo ( ) ;

		/// <summary>
		/// Date part of the DateButton text. SetControls appends ShortTimePattern, and the trailing
		/// space keeps date and time apart.
		/// </summary>
		private static string s_dateStringFormat = "ddd, dd MMM yyyy " ;

		public static string FORMAT = "g" ;

        #endregion
        #region option properties

        /// <summary>
        /// Setting the date rewrites every label but does not invalidate; the scroll handlers do
        /// both.
        /// </summary>
        public DateTime Date {

            get {

                return this.m_date ;
            }

            set {

                this.m_date = value ;

                this.SetControls ( ) ;
            }
        }

        #endregion
        #region constructors
  
        /// <summary>
        /// Creates the control.
        /// </summary>
        /// <param name="_id"></param>
        /// <param name="_provider"></param>
        public DatePicker ( string _id, IGraphicsProvider _provider ) : base ( _id, _provider ) {

		}

		#endregion

        #region Control handling

        /// <summary>
        /// Init called after asigning scroll buttons etc ..
        /// </summary>
		public void Init ( ) {

            // Setting Parent adds each control to ChildControls, which fixes both the paint order
            // in ControlOnPaint and the hit-test order for mouse events.
            this.DayUp.Parent = this ;
            this.DayDown.Parent = this ;
            this.MonthUp.Parent = this ;
            this.MonthDown.Parent = this ;

            this.HourUp.Parent = this ;
            this.HourDown.Parent = this ;
            this.MinuteUp.Parent = this ;
            this.MinuteDown.Parent = this ;

            this.DayLabel.Parent = this ;
            this.MonthLabel.Parent = this ;
            this.HourLabel.Parent = this ;
            this.MinuteLabel.Parent = this ;

            this.DateButton.Parent = this ;

            // order correctly
            if ( DatePicker.IsMonthBeforeDay ( ) ) {

                // switch
                ScrollButton temp ;

                // For month-first patterns the fields trade controls before any handler is
                // attached. The buttons and label first given for the month then step and show the
                // day, and the reverse. Their parents, set above, are unchanged.
                temp = this.DayUp ;
                this.DayUp = this.MonthUp ;
                this.MonthUp = temp ;

                temp = this.DayDown ;
                this.DayDown = this.MonthDown ;
                this.MonthDown = temp ;

                StaticLabel l = this.DayLabel ;
                this.DayLabel = this.MonthLabel ;
                this.MonthLabel = l ;
            }

            // Handlers attach to whatever the fields hold after the swap. Small steps are 1 day, 1
            // month, 1 minute and 1 hour; big steps are 3 days, 3 months, 10 minutes and 3 hours.
            this.DayUp.OnSmallChange += new OnControlEvent ( this.DayUp_OnSmallChange ) ;
            this.DayUp.OnBigChange += new OnControlEvent ( this.DayUp_OnBigChange ) ;
            this.DayDown.OnSmallChange += new OnControlEvent ( this.DayDown_OnSmallChange ) ;
            this.DayDown.OnBigChange += new OnControlEvent ( this.DayDown_OnBigChange ) ;

            this.MonthUp.OnSmallChange += new OnControlEvent ( this.MonthUp_OnSmallChange ) ;
            this.MonthDown.OnSmallChange += new OnControlEvent ( this.MonthDown_OnSmallChange ) ;
            this.MonthUp.OnBigChange += new OnControlEvent ( this.MonthUp_OnBigChange ) ;
            this.MonthDown.OnBigChange += new OnControlEvent ( this.MonthDown_OnBigChange ) ;

            this.MinuteUp.OnSmallChange += new OnControlEvent ( this.MinuteUp_OnSmallChange ) ;
            this.MinuteDown.OnSmallChange += new OnControlEvent ( this.MinuteDown_OnSmallChange ) ;
            this.MinuteUp.OnBigChange += new OnControlEvent ( this.MinuteUp_OnBigChange ) ;
            this.MinuteDown.OnBigChange += new OnControlEvent ( this.MinuteDown_OnBigChange ) ;
            this.HourUp.OnSmallChange += new OnControlEvent ( this.HourUp_OnSmallChange ) ;
            this.HourDown.OnSmallChange += new OnControlEvent ( this.HourDown_OnSmallChange ) ;
            this.HourUp.OnBigChange += new OnControlEvent ( this.HourUp_OnBigChange ) ;
            this.HourDown.OnBigChange += new OnControlEvent ( this.HourDown_OnBigChange ) ;

            // A null or empty label is given a placeholder, which SetControls later replaces with
            // the full date text.
            if ( this.DateButton.Label == null || this.DateButton.Label == string.Empty ) {

                this.DateButton.Label = "d" ;
            }

            this.DateButton.Sticky = true ;
            this.DateButton.Selected = true ;
            this.DateButton.AlwaysSelected = true ;

            // Leaving any scroll button calls Invalidate without changing the date.
            this.DayUp.OnLeave += new OnControlEvent ( this.Redraw ) ;
            this.DayDown.OnLeave += new OnControlEvent ( this.Redraw ) ;
            this.MonthUp.OnLeave += new OnControlEvent ( this.Redraw ) ;
            this.MonthDown.OnLeave += new OnControlEvent ( this.Redraw ) ;
            this.MinuteUp.OnLeave += new OnControlEvent ( this.Redraw ) ;
            this.MinuteDown.OnLeave += new OnControlEvent ( this.Redraw ) ;
            this.HourUp.OnLeave += new OnControlEvent ( this.Redraw ) ;
            this.HourDown.OnLeave += new OnControlEvent ( this.Redraw ) ;
		}


		#endregion

		#region public methods

		/// <summary>
		/// Switches the date text to month-first when the new pattern puts month before day.
		/// Nothing here switches it back, so a later day-first format keeps the month-first text.
		/// </summary>
		public static void SetFormat ( DateTimeFormatInfo _format ) {

			s_format = _format ;

			// bit of a hack, but easier this way
			if ( IsMonthBeforeDay ( ) ) {

				s_dateStringFormat = "ddd, MMM dd, yyyy " ;
			}
		}

		#endregion
		#region static helpers

		/// <summary>
		/// Lowercases ShortDatePattern and compares the first d with the first m. M/d/yyyy gives m
		/// at 0 and d at 2, so true; dd.MM.yyyy gives d at 0 and m at 3, so false. A pattern with
		/// no m yields -1 and counts as month-first.
		/// </summary>
		public static bool IsMonthBeforeDay ( ) {

			string dateFormat = s_format.ShortDatePattern.ToLower ( ) ;

			int d = dateFormat.IndexOf ( "d" ) ;
			int m = dateFormat.IndexOf ( "m" ) ;

			return m < d ;
		}

		#endregion
		#region helpers

        /// <summary>
        /// Sets controls according to current date.
        /// </summary>
        private void SetControls ( ) {

            // Rebuilds every label from m_date. MonthLabel joins month and year with the date
            // separator, so month 3 with separator / shows 3/ followed by the year.
            this.DayLabel.Label = this.m_date.Day.ToString ( ) ;
            this.MonthLabel.Label = this.m_date.Month + s_format.DateSeparator + this.m_date.Year ;

            this.HourLabel.Label = this.m_date.Hour.ToString ( ) ;
            this.MinuteLabel.Label = this.m_date.Minute.ToString ( ) ;

            // Joins s_dateStringFormat and ShortTimePattern into one custom pattern and formats
            // with the shared DateTimeFormatInfo, so day and month names follow that culture.
            this.DateButton.Label = this.m_date.ToString ( DatePicker.s_dateStringFormat + DatePicker.s_format.ShortTimePattern, DatePicker.s_format ) ;
        }

        #endregion
		#region BaseControl Implemented

        /// <summary>
        /// Drawing.
        /// </summary>
        /// <param name="e"></param>
        public override void ControlOnPaint(System.Windows.Forms.PaintEventArgs e) {

            // draw the buttons ...
            for ( int i = 0 ; i < this.ChildControls.Count ; i ++ ) {

                // Paints children in ChildControls order. Each child's OnPaint returns at once
                // when that child is invisible.
                this.ChildControls[i].OnPaint ( e ) ;
            }
        }

        public override void ControlOnPaintBackground(System.Windows.Forms.PaintEventArgs e) {
        }

        public override void ControlOnMouseDown(System.Windows.Forms.MouseEventArgs e) {
        }

        public override void ControlOnMouseUp(System.Windows.Forms.MouseEventArgs e) {
        }

        public override void ControlOnMouseLeave(System.Windows.Forms.MouseEventArgs e) {
        }

        public override void ControlOnMouseEnter(System.Windows.Forms.MouseEventArgs e) {
        }

        public override void ControlDispose ( ) {
        }

        public override void ControlSetConfig ( ControlConfig config ) {
        }

        /// <summary>
        /// Returns the first visible child whose ClientRectangle holds the pointer, in the order
        /// Init assigned parents.
        /// </summary>
        protected override IControl GetCapturingControl ( MouseEventArgs e ) {

            return this.DefaultGetCapturingControl ( e ) ;
        }
        #endregion
        #region Event handling

        /// <summary>
        /// AddDays, AddMonths, AddHours and AddMinutes throw ArgumentOutOfRangeException past
        /// DateTime's range. Invalidate reaches the screen only through this control's drawing
        /// control or, with PropagateInvalidate set, through the parent chain.
        /// </summary>
        private void DayUp_OnSmallChange ( IControl _sender ) {

            this.m_date = this.m_date.AddDays ( 1 ) ;

            this.SetControls ( ) ;
            this.Invalidate ( ) ;
        }

        private void DayDown_OnSmallChange ( IControl _sender ) {

            this.m_date = this.m_date.AddDays ( -1 ) ;

            this.SetControls ( ) ;
            this.Invalidate ( ) ;
        }

        private void DayUp_OnBigChange ( IControl _sender ) {

            this.m_date = this.m_date.AddDays ( 3 ) ;

            this.SetControls ( ) ;
            this.Invalidate ( ) ;
        }

        private void DayDown_OnBigChange ( IControl _sender ) {

            this.m_date = this.m_date.AddDays ( -3 ) ;

            this.SetControls ( ) ;
            this.Invalidate ( ) ;
        }

        /// <summary>
        /// AddMonths keeps the day where it can and otherwise takes the month's last day, so the
        /// 31st plus one month into a 30-day month lands on the 30th. The time of day is kept.
        /// </summary>
        private void MonthUp_OnSmallChange ( IControl _sender ) {

            this.m_date = this.m_date.AddMonths ( 1 ) ;

            this.SetControls ( ) ;
            this.Invalidate ( ) ;
        }

        private void MonthDown_OnSmallChange ( IControl _sender ) {

            this.m_date = this.m_date.AddMonths ( -1 ) ;

            this.SetControls ( ) ;
            this.Invalidate ( ) ;
        }

        /// <summary>
        /// Three-month steps also roll the year: month 11 plus 3 becomes month 2 of the next year,
        /// which MonthLabel shows together.
        /// </summary>
        private void MonthUp_OnBigChange ( IControl _sender ) {

            this.m_date = this.m_date.AddMonths ( 3 ) ;

            this.SetControls ( ) ;
            this.Invalidate ( ) ;
        }

        private void MonthDown_OnBigChange ( IControl _sender ) {

            this.m_date = this.m_date.AddMonths ( -3 ) ;

            this.SetControls ( ) ;
            this.Invalidate ( ) ;
        }
        private void MinuteUp_OnSmallChange( IControl _sender ) {
            this.m_date = this.m_date.AddMinutes ( 1 ) ;

            this.SetControls ( ) ;
            this.Invalidate ( ) ;
        }

        private void MinuteDown_OnSmallChange( IControl _sender ) {
            this.m_date = this.m_date.AddMinutes ( -1 ) ;

            this.SetControls ( ) ;
            this.Invalidate ( ) ;
        }

        /// <summary>
        /// Minute steps carry into the hour and day: 23:55 plus 10 minutes becomes 00:05 of the
        /// next day, so DayLabel changes too.
        /// </summary>
        private void MinuteUp_OnBigChange( IControl _sender ) {
            this.m_date = this.m_date.AddMinutes ( 10 ) ;

            this.SetControls ( ) ;
            this.Invalidate ( ) ;
        }

        private void MinuteDown_OnBigChange( IControl _sender ) {
            this.m_date = this.m_date.AddMinutes ( -10 ) ;

            this.SetControls ( ) ;
            this.Invalidate ( ) ;
        }
        private void HourUp_OnSmallChange(IControl _sender) {
            this.m_date = this.m_date.AddHours ( 1 ) ;

            this.SetControls ( ) ;
            this.Invalidate ( ) ;
        }

        private void HourDown_OnSmallChange(IControl _sender) {
            this.m_date = this.m_date.AddHours ( -1 ) ;

            this.SetControls ( ) ;
            this.Invalidate ( ) ;
        }

        /// <summary>
        /// Three-hour steps can cross midnight and so change DayLabel and MonthLabel as well as
        /// HourLabel.
        /// </summary>
        private void HourUp_OnBigChange(IControl _sender) {
            this.m_date = this.m_date.AddHours ( 3 ) ;

            this.SetControls ( ) ;
            this.Invalidate ( ) ;
        }

        private void HourDown_OnBigChange(IControl _sender) {
            this.m_date = this.m_date.AddHours ( -3 ) ;

            this.SetControls ( ) ;
            this.Invalidate ( ) ;
        }

        /// <summary>
        /// Repaints without touching m_date; bound to OnLeave of every scroll button.
        /// </summary>
        private void Redraw ( IControl _sender ) {

            this.Invalidate ( ) ;
        }

        #endregion
    }
}
