/*
 * Lets the user choose and adjust a repeat schedule for a transaction taken from the screen
 * context. Init builds a list of a localized "once" string plus four schedule objects seeded from
 * the transaction's date, and substitutes a clone of the transaction's current schedule where the
 * type matches. BindSchedule then shows the controls for the selected entry and creates a nested
 * visualizer for it. The up/down buttons and the weekday picker forward to that visualizer, which
 * edits the schedule object held in the list and refreshes the value label. Apply copies the
 * selection and a computed start date back to the transaction. Construct must run before Init,
 * because Init fills the list control that Construct creates.
 */
using System;
using System.Collections;

using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Core;

namespace LanraNia.Expenses.GUIScreens
{

	/// <summary>
	/// Screen registered under EDIT_SCHEDULE_SCREEN_ID; it edits the context transaction in place
	/// only when apply is pressed.
	/// </summary>
	public sealed class EditTransactionSchedule : BaseScreen, IScreen
	{
		#region Constants
		public const string EDIT_SCHEDULE_SCREEN_ID = "EditTransactionSchedule";
		#endregion

		#region Fields
		
		private TransactionEntry m_transaction;
		private ControlBuilder m_builder;
		/// <summary>
		/// Index 0 holds a plain localized string meaning "once"; every other entry is an
		/// ISchedule, so a selection that is not an ISchedule means no repetition.
		/// </summary>
		private ArrayList m_scheduleList;

		private LabelButton m_dateBtn;
		private ScrollList m_scheduleListCtrl;
		private StaticLabel m_valLabel;
		private ScrollButton m_up;
		private ScrollButton m_down;
		private DayOfWeekPicker m_weekDayPicker;

		/// <summary>
		/// Replaced only when BindSchedule finds one of the four schedule types; when "once" is
		/// selected it keeps the previous visualizer, while the controls that call it are hidden.
		/// </summary>
		private IScheduleVisualizer m_currentVisualizer;
		#endregion

		#region Constructors
		public EditTransactionSchedule(IForm _form,IBusinessLogicProvider _business) :
			base(_form,_business)
		{
			// The transaction comes from the shared context, so the screen must be opened after a
			// transaction has been stored under CONTEXT_KEY_TRANSACTION.
			m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];

		}
		#endregion

		#region Properties

		public string ID
		{
			get
			{
				return EDIT_SCHEDULE_SCREEN_ID;
			}
		}
		#endregion

		#region Methodes

		/// <summary>
		/// Passed to ScrollList.CreateControls as the factory for each visible row of the schedule
		/// list.
		/// </summary>
		private IBusinessControl CreateCategoryListItem(ControlConfig _config)
		{
			LabelButton i = m_builder.CreateFuncButton(_config);
			i.Sticky = true;
			i.AlwaysSelected = true;
			return i;
		}
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;
			
			// This button opens the date editor only while "once" is selected; for repeating
			// schedules BindSchedule clears its label.
			m_dateBtn = _builder.CreateNavButton(_config.GetControlConfig("Date"));
			m_dateBtn.OnClick += new OnControlEvent(DateBtn_OnClick);
			ChildControls.Add(m_dateBtn);

			//----CONTROLS-------
			LabelButton l = _builder.CreateNavButton(_config.GetControlConfig("Schedule"));
			l.Label = GetLocalizedString("Schedule");
			l.Sticky = true;
			l.Selected = true;
			l.AlwaysSelected = true;
			ChildControls.Add(l);

			//create category list
			ScrollList lc = _builder.CreateScrollList(_config.GetControlConfig("category_list"));
			ControlConfig childConfig = _config.GetControlConfig("category_entry");
			lc.CreateControls(childConfig, new ScrollList.CreateControl(CreateCategoryListItem));
			lc.ScrollPositive = _builder.CreateScrollButton(_config.GetControlConfig("category_scroll_down"));
			lc.ScrollNegative = _builder.CreateScrollButton(_config.GetControlConfig("category_scroll_up"));
			lc.OnSelectionChanged += new OnControlEvent(CategoryChanged);
			ChildControls.Add(lc);
			this.m_scheduleListCtrl = lc;

			m_down = _builder.CreateScrollButton(_config.GetControlConfig("down"));
			m_down.OnSmallChange += new OnControlEvent(down_OnSmallChange);
			m_down.OnBigChange+=new OnControlEvent(down_OnBigChange);
			ChildControls.Add(m_down);
			
			m_up = _builder.CreateScrollButton(_config.GetControlConfig("up"));
			m_up.OnSmallChange+=new OnControlEvent(up_OnSmallChange);
			m_up.OnBigChange+=new OnControlEvent(up_OnBigChange);
			ChildControls.Add(m_up);

			m_valLabel = _builder.CreateLabel(_config.GetControlConfig("value"));
			m_valLabel.DrawRectangle = true;
			ChildControls.Add(m_valLabel);
			
			m_weekDayPicker = _builder.CreateDayOfWeekPicker(_config.GetControlConfig("DayOfWeek"));
			// The picker gets seven day buttons whose configs are named "d_0" to "d_6"; Init runs
			// only after all of them are assigned.
			for(int i=0;i<7;i++)
			{
				m_weekDayPicker.DayButtons[i] = _builder.CreateFuncButton(_config.GetControlConfig("d_"+i));
			}
			m_weekDayPicker.Init();
			m_weekDayPicker.OnClick+=new OnControlEvent(m_weekDayPicker_OnClick);
			ChildControls.Add(m_weekDayPicker);

			//------buttons-----
			LabelButton b = _builder.CreateNavButton(_config.GetControlConfig("apply"));
			b.OnClick += new OnControlEvent(applyButtonClick);
			b.Label = GetLocalizedString("apply");
			ChildControls.Add(b);

			LabelButton cb = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			cb.OnClick += new OnControlEvent(cancelButtonClick);
			cb.Label = GetLocalizedString("cancel");
			ChildControls.Add(cb);
			
			SetTitle(GetLocalizedString("schedule"));


		}
		private void CategoryChanged(IControl sender)
		{
			BindSchedule();
		}
		private void BindSchedule()
		{
			// Everything is hidden first so each branch below turns on just the controls its
			// schedule uses; with "once" selected none of them stay visible.
			m_up.Visible = m_down.Visible = m_valLabel.Visible = false;
			m_weekDayPicker.Visible = false;
			ISchedule s = m_scheduleListCtrl.SelectedObject as ISchedule;
			if(s==null)
			{
				m_dateBtn.Label = GetLocalizedString("Date");
				return;
			}
			else
			{
				m_dateBtn.Label = string.Empty;
			}
			// Matching uses the exact runtime type, so a subclass of these schedules would match
			// no branch and leave the controls hidden.
			if(s.GetType().Equals(typeof(DayOfMonthSchedule)))
			{
				m_up.Visible = m_down.Visible = m_valLabel.Visible = true;
				m_currentVisualizer = new DayOfMonthVisualizer((DayOfMonthSchedule)s,this);
				return;
			}
			if(s.GetType().Equals(typeof(DayOfWeekSchedule)))
			{
				m_up.Visible = m_down.Visible = m_valLabel.Visible = true;
				m_weekDayPicker.Visible = true;
				m_currentVisualizer = new DayOfWeekVisualizer((DayOfWeekSchedule)s,this);
				return;
			}
			if(s.GetType().Equals(typeof(WeekOfMonthSchedule)))
			{
				m_up.Visible = m_down.Visible = m_valLabel.Visible = true;
				m_weekDayPicker.Visible = true;
				m_currentVisualizer = new WeekOfMonthVisualizer((WeekOfMonthSchedule)s,this);
				return;
			}
			if(s.GetType().Equals(typeof(NDaysSchedule)))
			{
				m_up.Visible = m_down.Visible = m_valLabel.Visible = true;
				m_currentVisualizer = new NDaysVisualizer((NDaysSchedule)s,this);
				return;
			}

		}
		private void DateBtn_OnClick(IControl sender)
		{
			// Recurring schedules get their date computed in ApplyChanges, so the manual date
			// editor is reachable only for the one-time entry.
			if(!(m_scheduleListCtrl.SelectedObject is ISchedule))	NavigateLocal("EditTransactionDate");
		}

		private void cancelButtonClick(IControl sender)
		{
			NavigateBack();
		}
		private void applyButtonClick(IControl sender)
		{
			ApplyChanges();
			NavigateBack();
		}
		private void ApplyChanges()
		{
			// For the "once" string the as-cast yields null, which clears any schedule on the
			// transaction.
			m_transaction.Schedule = m_scheduleListCtrl.SelectedObject as ISchedule;
			if(m_transaction.Schedule!=null)
			{
				DateTime now = DateTime.Now;
				if(m_transaction.Schedule is NDaysSchedule)					
				{
					// An every-N-days schedule starts today at midnight.
					m_transaction.Date = new TransactionDate(new DateTime(now.Year,now.Month,now.Day,0,0,0));
				}
				else
				{
					// Other schedules search from midnight of the previous day; at 15:30 on day D
					// the search starts at day D-1, 00:00, and the transaction date becomes
					// whatever GetNextOccurence returns from there.
					now = now.AddDays(-1);
					now = new DateTime(now.Year,now.Month,now.Day,0,0,0);
					m_transaction.Date = new TransactionDate(m_transaction.Schedule.GetNextOccurence(now));
				}
			}
		}
		public void Init()
		{
			//create onetime schedule
			m_scheduleList = new ArrayList();
			m_scheduleList.Add(GetLocalizedString("once"));
			m_scheduleList.Add(new NDaysSchedule(GetLocalizedString("every N days")));
			// The weekly entry starts with the transaction's own weekday as its only selected day.
			m_scheduleList.Add(new DayOfWeekSchedule(GetLocalizedString("every N weeks"),new DayOfWeek[1]{m_transaction.Date.Date.DayOfWeek}));
			// Seeded with the transaction's day of month, 1 to 31; the visualizer clamps to 29
			// only after a button press, so day 31 shows "31" and one press up gives 29, shown as
			// "last".
			m_scheduleList.Add(new DayOfMonthSchedule(GetLocalizedString("monthly: day"),(byte)m_transaction.Date.Date.Day));
			// Week of month is ceiling(day / 7): day 15 gives 15 / 7.0 = 2.14, so week 3; days 29
			// to 31 give week 5, which ToOrdinal shows as "last".
			m_scheduleList.Add(new WeekOfMonthSchedule(GetLocalizedString("monthly: week"),(byte)Math.Ceiling(m_transaction.Date.Date.Day/7.0),m_transaction.Date.Date.DayOfWeek));
			// Must run before the list is handed to the control so the control displays the cloned
			// schedule rather than the default one.
			object _selected = AddActualTransactionSchedule();
			m_scheduleListCtrl.List = m_scheduleList;
			if(_selected!=null)
			{
				m_scheduleListCtrl.SelectedObject = _selected;
			}
			else
			{
				// With no existing schedule the one-time entry is selected.
				m_scheduleListCtrl.SelectedObject = m_scheduleList[0];	
			}

			BindSchedule();
		}
		/// <summary>
		/// Replaces the first entry of the same runtime type with a clone of the transaction's
		/// schedule, keeping the entry's localized label; edits then touch only the clone until
		/// ApplyChanges. The "once" string never matches a schedule type. A schedule type outside
		/// the four listed throws ArgumentException.
		/// </summary>
		private object AddActualTransactionSchedule()
		{
			if(m_transaction.Schedule!=null)
			{
				Type t = m_transaction.Schedule.GetType();
				for(int i=0;i<m_scheduleList.Count;i++)
				{
					if(m_scheduleList[i]!=null && t.Equals(m_scheduleList[i].GetType()))
					{
						string label = ((ISchedule)m_scheduleList[i]).Label;
						m_scheduleList[i] = m_transaction.Schedule.Clone();
						((ISchedule)m_scheduleList[i]).Label = label;
						return m_scheduleList[i];
					}
				}
				throw new ArgumentException("can't find schedule");
			}
			return null;
		}
		protected override void ScreenDispose()
		{
			
		}
		#region IScheduleVisualizer Members
		/// <summary>
		/// One implementation per schedule type; each maps the shared buttons and picker onto the
		/// fields of its schedule.
		/// </summary>
		private interface IScheduleVisualizer
		{
			void OnDownSmall();
			void OnDownBig();
			void OnUpSmall();
			void OnUpBig();
			void OnWeekDayChange();
		}
		#endregion
		#region DayOfMonthVisualizer
		/// <summary>
		/// Edits the day number within 1 to 29, where 29 is displayed as "last".
		/// </summary>
		private class DayOfMonthVisualizer : IScheduleVisualizer
		{
			DayOfMonthSchedule m_schedule;
			EditTransactionSchedule m_screen;
			public DayOfMonthVisualizer(DayOfMonthSchedule _instance,EditTransactionSchedule _screen)
			{
				m_schedule = _instance;
				m_screen = _screen;
				DisplayDayNr();
			}
			private void DisplayDayNr()
			{
				if(m_schedule.DayNr==29)
				{
					m_screen.m_valLabel.Label = m_screen.GetLocalizedString("last");
				}
				else
				{
					m_screen.m_valLabel.Label = m_schedule.DayNr.ToString();
				}
			}
			#region IScheduleVisualizer Members

			public void OnDownSmall()
			{
				// Big and small steps both move by one; values are clamped back into 1 to 29.
				m_schedule.DayNr-=1;
				if(m_schedule.DayNr<1) m_schedule.DayNr = 1;
				DisplayDayNr();
			}

			public void OnDownBig()
			{
				OnDownSmall();
			}

			public void OnUpSmall()
			{
				m_schedule.DayNr+=1;
				if(m_schedule.DayNr>29) m_schedule.DayNr = 29;
				DisplayDayNr();
			}

			public void OnUpBig()
			{
				OnUpSmall();
			}

			public void OnWeekDayChange()
			{
				;
			}

			#endregion
		}
		#endregion
		#region DayOfWeekVisualizer
		/// <summary>
		/// Edits the week interval N, from 1 upward, and the set of weekdays; N of 1 is shown as
		/// "weekly".
		/// </summary>
		private class DayOfWeekVisualizer : IScheduleVisualizer
		{
			DayOfWeekSchedule m_schedule;
			EditTransactionSchedule m_screen;
			public DayOfWeekVisualizer(DayOfWeekSchedule _instance,EditTransactionSchedule _screen)
			{
				m_schedule = _instance;
				m_screen = _screen;
				// The picker starts from the schedule's days, and OneDay false lets several days
				// be selected at once.
				m_screen.m_weekDayPicker.Result = m_schedule.Days;
				m_screen.m_weekDayPicker.OneDay = false;
				DisplayN();
			}
			private void DisplayN()
			{
				if(m_schedule.N==1)
				{
					m_screen.m_valLabel.Label = m_screen.GetLocalizedString("weekly");
				}
				else
				{
					m_screen.m_valLabel.Label = "N="+m_schedule.N;
				}
			}
			#region IScheduleVisualizer Members

			public void OnDownSmall()
			{
				m_schedule.N-=1;
				if(m_schedule.N<1) m_schedule.N =1;
				DisplayN();
			}

			public void OnDownBig()
			{
				OnDownSmall();
			}

			public void OnUpSmall()
			{
				m_schedule.N+=1;
				if(m_schedule.N>int.MaxValue) m_schedule.N=int.MaxValue;
				DisplayN();
			}

			public void OnUpBig()
			{
				OnUpSmall();
			}

			public void OnWeekDayChange()
			{
				// The whole picker result replaces the schedule's day set on every click.
				m_schedule.Days = m_screen.m_weekDayPicker.Result;
			}

			#endregion
		}
		#endregion
		#region WeekOfMonthVisualizer
		/// <summary>
		/// Edits the week number within 1 to 5 and a single weekday; week 5 is shown as "last".
		/// </summary>
		private class WeekOfMonthVisualizer : IScheduleVisualizer
		{
			WeekOfMonthSchedule m_schedule;
			EditTransactionSchedule m_screen;
			
			public WeekOfMonthVisualizer(WeekOfMonthSchedule _instance,EditTransactionSchedule _screen)
			{
				m_schedule = _instance;
				m_screen = _screen;
				m_screen.m_weekDayPicker.Result = new DayOfWeek[1]{m_schedule.Day};
				// OneDay true keeps the picker to one day, matching the schedule's single Day
				// field.
				m_screen.m_weekDayPicker.OneDay = true;
				m_screen.m_valLabel.Label = ToOrdinal(m_schedule.WeekNr);
				
			}
			#region IScheduleVisualizer Members

			public void OnDownSmall()
			{
				m_schedule.WeekNr -=1;
				if(m_schedule.WeekNr<1) m_schedule.WeekNr = 1;
				m_screen.m_valLabel.Label = ToOrdinal(m_schedule.WeekNr);
			}

			public void OnDownBig()
			{
				OnDownSmall();
			}

			public void OnUpSmall()
			{
				m_schedule.WeekNr +=1;
				if(m_schedule.WeekNr >5) m_schedule.WeekNr = 5;
				m_screen.m_valLabel.Label = ToOrdinal(m_schedule.WeekNr);
			}

			public void OnUpBig()
			{
				OnUpSmall();
			}

			public void OnWeekDayChange()
			{
				// Only the first picked day is used.
				m_schedule.Day = m_screen.m_weekDayPicker.Result[0];
			}

			#endregion
			/// <summary>
			/// Maps 1 to 4 to localized ordinals and 5 to "last"; any other value falls back to its
			/// digits.
			/// </summary>
			private string ToOrdinal(byte _nr)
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
		#endregion
		#region NDaysVisualizer
		/// <summary>
		/// Edits the day interval N, from 1 upward, shown as a plain number; the weekday picker
		/// stays hidden and its change is ignored.
		/// </summary>
		private class NDaysVisualizer : IScheduleVisualizer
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
				m_schedule.N -=1;
				if(m_schedule.N<1) m_schedule.N = 1;
				m_screen.m_valLabel.Label = m_schedule.N.ToString();
			}

			public void OnDownBig()
			{
				OnDownSmall();
			}

			public void OnUpSmall()
			{
				m_schedule.N +=1;
				if(m_schedule.N >int.MaxValue) m_schedule.N = int.MaxValue;
				m_screen.m_valLabel.Label = m_schedule.N.ToString();
			}

			public void OnUpBig()
			{
				OnUpSmall();
			}

			public void OnWeekDayChange()
			{
				;
			}

			#endregion

		}
		#endregion

		/// <summary>
		/// These handlers forward button and picker events to whichever visualizer BindSchedule
		/// created last.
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

	}
}
