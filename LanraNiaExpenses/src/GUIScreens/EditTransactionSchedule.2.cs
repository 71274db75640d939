/*
 * Lets the user choose how the context transaction recurs: once, every N days, on some weekdays
 * every N weeks, on a day of the month, or on a weekday of a given week of the month. Construct
 * must run before Init, since Init fills the scroll list that Construct creates. Init builds one
 * candidate per kind, seeded from the transaction's date, and swaps in a clone of the
 * transaction's existing schedule. Each selection change runs BindSchedule, which shows the needed
 * controls and attaches a nested visualizer. The scroll and weekday events go to that visualizer,
 * which edits the selected candidate in place, and apply copies that candidate and a computed date
 * onto the transaction.
 */
using System;
using System.Collections;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class EditTransactionSchedule : BaseScreen, IScreen
	{
		public const String EDIT_SCHEDULE_SCREEN_ID = "EditTransactionSchedule";
		private TransactionEntry m_transaction;
		private ControlBuilder m_builder;
		/// <summary>
		/// Rows for the scroll list: a plain localized string for the one-off entry, followed by
		/// one schedule object per kind.
		/// </summary>
		private ArrayList m_scheduleList;
		LabelButton m_dateBtn;
		ScrollList m_scheduleListCtrl;
		StaticLabel m_valLabel;
		ScrollButton m_up,m_down;
		DayOfWeekPicker m_weekDayPicker;
		/// <summary>
		/// Strategy for the selected schedule kind; the screen's up and down buttons and weekday
		/// picker forward their events to it.
		/// </summary>
		interface IScheduleVisualizer
		{
			void OnDownSmall();
			void OnDownBig();
			void OnUpSmall();
			void OnUpBig();
			void OnWeekDayChange();
		}
		/// <summary>
		/// Replaced by each BindSchedule call that matches a known schedule type; the event
		/// handlers call whatever instance is held here.
		/// </summary>
		IScheduleVisualizer m_currentVisualizer;

		public EditTransactionSchedule(IForm _form,IBusinessLogicProvider _business) : base(_form, _business)
		{
			m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
		}

		#region IScreen Members

		public String ID { get { return EDIT_SCHEDULE_SCREEN_ID; } }

		/// <summary>
		/// Row factory for the scroll list: rows are sticky, always-selected function buttons, so
		/// the chosen row keeps its highlight.
		/// </summary>
		private IBusinessControl CreateCategoryListItem(ControlConfig _config)
		{
			LabelButton result = m_builder.CreateFuncButton(_config);
			result.Sticky = true;
			result.AlwaysSelected = true;
			return result;
		}

		public void Construct(ScreenConfig _config,ControlBuilder _builder)
		{
			m_builder = _builder;

			m_dateBtn = _builder.CreateNavButton(_config.GetControlConfig("Date"));
			m_dateBtn.OnClick += new OnControlEvent(this.DateBtn_OnClick);
			ChildControls.Add(m_dateBtn);

			LabelButton lblSchedule = _builder.CreateNavButton(_config.GetControlConfig("Schedule"));
			lblSchedule.Label = GetLocalizedString("Schedule");
			lblSchedule.Sticky = true;
			lblSchedule.Selected = true;
			lblSchedule.AlwaysSelected=true;
			ChildControls.Add(lblSchedule);
			
			ScrollList scList = _builder.CreateScrollList(_config.GetControlConfig("category_list"));
			ControlConfig entryConfig = _config.GetControlConfig("category_entry");
			scList.CreateControls(entryConfig,new ScrollList.CreateControl(CreateCategoryListItem));
			scList.ScrollPositive = _builder.CreateScrollButton(_config.GetControlConfig("category_scroll_down"));
			scList.ScrollNegative = _builder.CreateScrollButton(_config.GetControlConfig("category_scroll_up"));
			scList.OnSelectionChanged+=new OnControlEvent(CategoryChanged);
			ChildControls.Add(scList);
			m_scheduleListCtrl = scList;

			m_down = _builder.CreateScrollButton(_config.GetControlConfig("down"));
			m_down.OnSmallChange+=new OnControlEvent(down_OnSmallChange);
			m_down.OnBigChange+=new OnControlEvent(this.down_OnBigChange);
			ChildControls.Add(m_down);

			m_up = _builder.CreateScrollButton(_config.GetControlConfig("up"));
			m_up.OnSmallChange+=new OnControlEvent(up_OnSmallChange);
			m_up.OnBigChange+=new OnControlEvent(this.up_OnBigChange);
			ChildControls.Add(m_up);

			m_valLabel = _builder.CreateLabel(_config.GetControlConfig("value"));
			m_valLabel.DrawRectangle=true;
			ChildControls.Add(m_valLabel);

			m_weekDayPicker = _builder.CreateDayOfWeekPicker(
				_config.GetControlConfig("DayOfWeek"));
			// The picker gets seven day buttons from the configs d_0 to d_6, and they are filled
			// in before the picker's Init runs.
			for (int i=0;i<7;i++)
				m_weekDayPicker.DayButtons[i]=_builder.CreateFuncButton(
					_config.GetControlConfig("d_"+i));
			m_weekDayPicker.Init();
			m_weekDayPicker.OnClick+=new OnControlEvent(m_weekDayPicker_OnClick);
			ChildControls.Add(m_weekDayPicker);

			LabelButton btnApply = _builder.CreateNavButton(_config.GetControlConfig("apply"));
			btnApply.OnClick+=new OnControlEvent(this.applyButtonClick);
			btnApply.Label = GetLocalizedString("apply");
			ChildControls.Add(btnApply);

			LabelButton btnCancel = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			btnCancel.OnClick+=new OnControlEvent(this.cancelButtonClick);
			btnCancel.Label = GetLocalizedString("cancel");
			ChildControls.Add(btnCancel);

			SetTitle(GetLocalizedString("schedule"));
		}

		private void CategoryChanged(IControl _sender)
		{
			BindSchedule();
		}
		/// <summary>
		/// Binds the schedule.
		/// </summary>
		private void BindSchedule()
		{
			// Every value control starts hidden so that switching kinds never leaves the previous
			// kind's controls visible.
			m_up.Visible = m_down.Visible = m_valLabel.Visible = false;
			m_weekDayPicker.Visible = false;
			// The first list entry is a string, so the as-cast yields null for it and the one-off
			// branch runs.
			ISchedule schedule = m_scheduleListCtrl.SelectedObject as ISchedule;
			if (schedule==null)
			{
				m_dateBtn.Label = GetLocalizedString("Date");
			}
			else
			{
				// With a schedule chosen the date button loses its label; DateBtn_OnClick also
				// ignores clicks in that case.
				m_dateBtn.Label = String.Empty;
				// Types are compared exactly, so a subclass of one of these schedules would match
				// no branch.
				if (schedule.GetType().Equals(typeof(DayOfMonthSchedule)))
				{
					m_up.Visible = m_down.Visible = m_valLabel.Visible = true;
					m_currentVisualizer = new DayOfMonthVisualizer((DayOfMonthSchedule)schedule,this);
				}
				else if (schedule.GetType().Equals(typeof(DayOfWeekSchedule)))
				{
					m_up.Visible = m_down.Visible = m_valLabel.Visible = true;
					// The weekday kinds also show the weekday picker.
					m_weekDayPicker.Visible = true;
					m_currentVisualizer = new DayOfWeekVisualizer((DayOfWeekSchedule)schedule,this);
				}
				else if (schedule.GetType().Equals(typeof(WeekOfMonthSchedule)))
				{
					m_up.Visible = m_down.Visible = m_valLabel.Visible = true;
					m_weekDayPicker.Visible = true;
					m_currentVisualizer = new WeekOfMonthVisualizer((WeekOfMonthSchedule)schedule,this);
				}
				else if (schedule.GetType().Equals(typeof(NDaysSchedule)))
				{
					m_up.Visible = m_down.Visible = m_valLabel.Visible = true;
					m_currentVisualizer = new NDaysVisualizer((NDaysSchedule)schedule,this);
				}
				
			}
		}

		private void DateBtn_OnClick ( IControl _sender )
		{
			// The date button opens the date screen only in one-off mode; with a recurring
			// schedule selected it does nothing.
			if (m_scheduleListCtrl.SelectedObject == null || !(m_scheduleListCtrl.SelectedObject is ISchedule))
				NavigateLocal(EditTransactionDate.EDIT_TRANSACTION_DATE_SCREEN_ID);
		}

		private void cancelButtonClick(IControl _sender)
		{
			NavigateBack();
		}

		private void applyButtonClick(IControl _sender)
		{
			ApplyChanges();
			NavigateBack();
		}
		private void ApplyChanges()
		{
			// When the one-off row is selected this stores null, which clears the schedule and
			// leaves the date as it was.
			m_transaction.Schedule = m_scheduleListCtrl.SelectedObject as ISchedule;
			if (m_transaction.Schedule != null)
			{
				// The transaction date is derived from today. An N-days schedule simply starts
				// today at midnight.
				DateTime when = DateTime.Now;
				if (m_transaction.Schedule is NDaysSchedule)
				{
					m_transaction.Date = new TransactionDate(new DateTime(when.Year,when.Month,when.Day,0,0,0));
				}
				else
				{
					// Other kinds search for their next occurrence from midnight of the previous
					// day. For example, day 10 at 14:30 becomes day 9 at 00:00, and on the first
					// of a month AddDays rolls back into the prior month.
					when = when.AddDays(-1);
					when = new DateTime(when.Year,when.Month,when.Day,0,0,0);
					m_transaction.Date = new TransactionDate(m_transaction.Schedule.GetNextOccurence(when));
				}
			}
		}

		#endregion

		#region IScreen Implementation
		public void Init()
		{
			// The list is rebuilt on each Init, and its candidates are seeded from the
			// transaction's date, so a fresh schedule defaults to that date's weekday and day of
			// month.
			m_scheduleList = new ArrayList();
			m_scheduleList.Add(GetLocalizedString("once"));
			m_scheduleList.Add(new NDaysSchedule(GetLocalizedString("every N days")));
			m_scheduleList.Add(new DayOfWeekSchedule(GetLocalizedString("every N weeks"),new DayOfWeek[]{m_transaction.Date.Date.DayOfWeek}));
			m_scheduleList.Add(new DayOfMonthSchedule(GetLocalizedString("monthly: day"),(byte)m_transaction.Date.Date.Day));
			// The week number is the day of the month divided by seven and rounded up. Day 15
			// gives 2.14, so week 3, and days 29 to 31 give week 5, which WeekOfMonthVisualizer
			// shows as last.
			m_scheduleList.Add(new WeekOfMonthSchedule(GetLocalizedString("monthly: week"),(byte)Math.Ceiling(m_transaction.Date.Date.Day/7.0),m_transaction.Date.Date.DayOfWeek));
			
			
			// This runs before the list is handed to the control, so the clone takes the place of
			// the default candidate in the displayed list.
			object actualSchedule = AddActualTransactionSchedule();
			m_scheduleListCtrl.List = m_scheduleList;
			// Without an existing schedule the string entry is selected, which means one-off.
			if (actualSchedule != null)
				m_scheduleListCtrl.SelectedObject = actualSchedule;
			else
				m_scheduleListCtrl.SelectedObject = m_scheduleList[0];
			
			// Bind once so the controls match the initial selection.
			BindSchedule();
		}
		/// <summary>
		/// Replaces the first candidate whose exact type equals the transaction's schedule type
		/// with a clone of that schedule, keeps the candidate's localized label, and returns the
		/// clone. Because only the clone is edited, cancel leaves the transaction's schedule
		/// untouched. Returns null when the transaction has no schedule, and throws
		/// ArgumentException when no candidate has that type.
		/// </summary>
		private object AddActualTransactionSchedule()
		{
			if (m_transaction.Schedule != null)
			{
				Type t = m_transaction.Schedule.GetType();
				for (int i=0;i<m_scheduleList.Count;i++)
					if (m_scheduleList[i]!=null && t.Equals(m_scheduleList[i].GetType()))
					{
						String label = ((ISchedule)m_scheduleList[i]).Label;
						m_scheduleList[i] = m_transaction.Schedule.Clone();
						((ISchedule)m_scheduleList[i]).Label = label;
						return m_scheduleList[i];
					}
				throw new ArgumentException("can't find schedule");
			}
			return null;
		}
		#endregion

		#region IBusinessControl Members

		protected override void ScreenDispose()
		{
		}

		#endregion

		#region Schedule event handlers
		/// <summary>
		/// Each handler forwards to the current visualizer; in every visualizer a big step does the
		/// same as a small step.
		/// </summary>
		private void down_OnSmallChange(IControl _sender)
		{
			m_currentVisualizer.OnDownSmall();
		}

		private void down_OnBigChange(IControl _sender)
		{
			m_currentVisualizer.OnDownBig();
		}

		private void up_OnSmallChange(IControl _sender)
		{
			m_currentVisualizer.OnUpSmall();
		}

		private void up_OnBigChange(IControl _sender)
		{
			m_currentVisualizer.OnUpBig();
		}

		private void m_weekDayPicker_OnClick(IControl _sender)
		{
			m_currentVisualizer.OnWeekDayChange();
		}
		#endregion

		#region	Schedule visualizers classes
		/// <summary>
		/// Edits the day of the month, kept between 1 and 29; 29 is shown with the localized word
		/// last.
		/// </summary>
		class DayOfMonthVisualizer : IScheduleVisualizer
		{
			DayOfMonthSchedule m_schedule ;
			EditTransactionSchedule m_screen;
			public DayOfMonthVisualizer(DayOfMonthSchedule _instance,EditTransactionSchedule _screen)
			{
				m_schedule = _instance;
				m_screen = _screen;
				DisplayDayNr();
			}
			private void DisplayDayNr()
			{
				if (m_schedule.DayNr == 29)
					m_screen.m_valLabel.Label = m_screen.GetLocalizedString("last");
				else
					m_screen.m_valLabel.Label = m_schedule.DayNr.ToString();
			}
			#region IScheduleVisualizer Members

			public void OnDownSmall()
			{
				// The value is clamped after the step, so at 1 a step down gives 0, which is reset
				// to 1.
				m_schedule.DayNr-=1;
				if (m_schedule.DayNr<1)
					m_schedule.DayNr = 1;
				DisplayDayNr();
			}

			public void OnDownBig()
			{
				OnDownSmall();
			}

			public void OnUpSmall()
			{
				m_schedule.DayNr+=1;
				if (m_schedule.DayNr>29)
					m_schedule.DayNr = 29;
				DisplayDayNr();
			}

			public void OnUpBig()
			{
				OnUpSmall();
			}

			public void OnWeekDayChange()
			{
				
			}
			#endregion
		}
		/// <summary>
		/// Edits the week interval N, with 1 shown as weekly, and sets OneDay to false on the
		/// picker so that several weekdays can be chosen.
		/// </summary>
		class DayOfWeekVisualizer : IScheduleVisualizer
		{
			DayOfWeekSchedule m_schedule;
			EditTransactionSchedule m_screen;
			public DayOfWeekVisualizer(DayOfWeekSchedule _instance,EditTransactionSchedule _screen)
			{
				m_schedule = _instance;
				m_screen = _screen;
				// The picker starts from the schedule's own day array, and OnWeekDayChange copies
				// the picker's result back on every click.
				m_screen.m_weekDayPicker.Result = m_schedule.Days;
				m_screen.m_weekDayPicker.OneDay = false;
				DisplayN();
			}
			private void DisplayN()
			{
				if (m_schedule.N==1)
					m_screen.m_valLabel.Label = m_screen.GetLocalizedString("weekly") ;
				else
					m_screen.m_valLabel.Label = "N="+m_schedule.N.ToString() ;
			}
			#region IScheduleVisualizer Members

			public void OnDownSmall()
			{
				m_schedule.N-=1;
				if (m_schedule.N<1)
					m_schedule.N = 1;
				DisplayN();
			}

			public void OnDownBig()
			{
				OnDownSmall();
			}

			public void OnUpSmall()
			{
				m_schedule.N+=1;
				if (m_schedule.N>int.MaxValue)
					m_schedule.N = int.MaxValue;
				DisplayN();
			}

			public void OnUpBig()
			{
				OnUpSmall();
			}

			public void OnWeekDayChange()
			{
				m_schedule.Days = m_screen.m_weekDayPicker.Result;
			}
			#endregion
		}
		/// <summary>
		/// Edits the week of the month, from 1 to 5 with 5 shown as last, and one weekday, with
		/// OneDay set to true on the picker.
		/// </summary>
		class WeekOfMonthVisualizer : IScheduleVisualizer
		{
			WeekOfMonthSchedule m_schedule;
			EditTransactionSchedule m_screen;
			public WeekOfMonthVisualizer(WeekOfMonthSchedule _instance,EditTransactionSchedule _screen)
			{
				m_schedule = _instance;
				m_screen = _screen;
				m_screen.m_weekDayPicker.Result =new DayOfWeek[]{m_schedule.Day};
				m_screen.m_weekDayPicker.OneDay = true;
				m_screen.m_valLabel.Label = ToOrdinal(m_schedule.WeekNr);
			}
			#region IScheduleVisualizer Members

			public void OnDownSmall()
			{
				m_schedule.WeekNr-=1;
				if (m_schedule.WeekNr<1)
					m_schedule.WeekNr = 1;
				m_screen.m_valLabel.Label = ToOrdinal(m_schedule.WeekNr);
			}

			public void OnDownBig()
			{
				OnDownSmall();
			}

			public void OnUpSmall()
			{
				m_schedule.WeekNr+=1;
				if (m_schedule.WeekNr>5)
					m_schedule.WeekNr = 5;
				m_screen.m_valLabel.Label = ToOrdinal(m_schedule.WeekNr);
			}

			public void OnUpBig()
			{
				OnUpSmall();
			}

			public void OnWeekDayChange()
			{
				// Only the first entry of the picker's result is kept as the schedule's weekday.
				m_schedule.Day = m_screen.m_weekDayPicker.Result[0];
			}
			#endregion
			/// <summary>
			/// Maps week numbers 1 to 5 to localized ordinals; any other value falls back to its
			/// digits.
			/// </summary>
			private String ToOrdinal(byte _nr)
			{
				switch (_nr)
				{
					case 1:
						return m_screen.GetLocalizedString("1st");
					case 2:
						return m_screen.GetLocalizedString("2nd");
					case 3:
						return m_screen.GetLocalizedString("3rd");
					case 4:
						return m_screen.GetLocalizedString("4th");
					case 5:
						return m_screen.GetLocalizedString("last");
					default:
						return _nr.ToString();
				}
			}
		}
		/// <summary>
		/// Edits the day interval N with a lower bound of 1; this kind uses no weekday picker, so
		/// OnWeekDayChange does nothing.
		/// </summary>
		class NDaysVisualizer : IScheduleVisualizer
		{
			NDaysSchedule m_schedule;
			EditTransactionSchedule m_screen;
			public NDaysVisualizer(NDaysSchedule _instance,EditTransactionSchedule _screen)
			{
				m_schedule = _instance;
				m_screen = _screen;
				m_screen.m_valLabel.Label = m_schedule.N.ToString();
			}
			#region IScheduleVisualizer Members

			public void OnDownSmall()
			{
				m_schedule.N-=1;
				if (m_schedule.N<1)
					m_schedule.N = 1;
				m_screen.m_valLabel.Label = m_schedule.N.ToString();
			}

			public void OnDownBig()
			{
				OnDownSmall();
			}

			public void OnUpSmall()
			{
				m_schedule.N+=1;
				if (m_schedule.N>int.MaxValue)
					m_schedule.N = int.MaxValue;
				m_screen.m_valLabel.Label = m_schedule.N.ToString();
			}

			public void OnUpBig()
			{
				OnUpSmall();
			}

			public void OnWeekDayChange()
			{
				
			}
			#endregion
		}
		#endregion
	}
}
