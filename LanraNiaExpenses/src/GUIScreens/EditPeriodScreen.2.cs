/*
 * Lets the user choose how a period object taken from the screen context repeats: exact start and
 * end dates, or a daily, weekly or monthly window. Construct builds the controls once. Init then
 * fills the choice list, preselects the entry matching the object's current period, takes in any
 * date returned by the EditDate screen, and binds a visualizer for the selected entry. The
 * visualizer is one of two nested classes behind a private interface, and it decides what the
 * shared up/down buttons, labels and two function buttons show and do. Apply writes the selected
 * window back to the object as its Period, while cancel only navigates back.
 */
namespace LanraNia.Expenses.GUIScreens {
	using System;
	using System.Collections;
	using System.Windows.Forms;

	using LanraNia.Expenses.Utils;
	using LanraNia.Expenses.GUIEngine;
	using LanraNia.Expenses.GUIEngine.Controls;
	using LanraNia.Expenses.Core;


	/// <summary>
	/// Screen to edit a period
	/// </summary>
	public sealed class EditPeriodScreen : BaseScreen, IScreen {
		#region privates 
		/// <summary>
		/// Strategy for the selected list entry. The screen's scroll-button and function-button
		/// handlers forward to whichever implementation BindSchedule last stored in
		/// m_currentVisualizer, and each implementation reacts only to the controls it made
		/// visible.
		/// </summary>
		private interface IDateWindowVisualizer {
			void OnDownSmall();
			void OnDownBig();
			void OnUpSmall();
			void OnUpBig();
			void OnBtn1();
			void OnBtn2();
		}

		/// <summary>
		/// Drives a MonthlyWindow's StartDay through the up/down buttons and shows the value in
		/// m_valLabel; both function buttons do nothing here.
		/// </summary>
		private class MonthlyVisualizer : IDateWindowVisualizer{
			private MonthlyWindow m_schedule;
			private EditPeriodScreen m_screen;
			#region IDateWindowVisualizer Members

			/// <summary>
			/// Sets the caption and the current day at creation, so the labels are already filled
			/// when BindSchedule makes them visible.
			/// </summary>
			public MonthlyVisualizer(MonthlyWindow _instance, EditPeriodScreen _screen) {
				this.m_schedule = _instance;
				this.m_screen = _screen;
				m_screen.m_label.Label = m_screen.GetLocalizedString("Month starts on: ");
				DisplayDayNr();
			}

			private void DisplayDayNr() {
				m_screen.m_valLabel.Label = m_schedule.StartDay.ToString();
			}

			/// <summary>
			/// Decrements StartDay and clamps it at 1, so 1 - 1 = 0 is set back to 1, then
			/// refreshes the label. OnDownBig reuses this, so a big step also moves by one.
			/// </summary>
			public void OnDownSmall() {
				m_schedule.StartDay --;
				if(m_schedule.StartDay < 1)
					m_schedule.StartDay = 1;
				DisplayDayNr();
			}

			public void OnDownBig() {
				OnDownSmall();
			}

			/// <summary>
			/// Increments StartDay with an upper clamp of 28, so 28 + 1 = 29 is set back to 28. The
			/// window changed here is the entry in the screen's list, and it reaches the period
			/// object only when Apply assigns it.
			/// </summary>
			public void OnUpSmall() {
				m_schedule.StartDay ++;
				if(m_schedule.StartDay > 28)
					m_schedule.StartDay = 28;
				DisplayDayNr();
			}

			public void OnUpBig() {
				OnUpSmall();
			}

			public void OnBtn1() {
				// nothing to do
			}

			public void OnBtn2() {
				// nothing to do
			}
			#endregion
		}

		/// <summary>
		/// Handles the exact-dates entry: shows the period object's start and end dates on the two
		/// function buttons and opens the EditDate screen to change either one. The scroll buttons
		/// do nothing here.
		/// </summary>
		private class ExactVisualizer : IDateWindowVisualizer{
			private IPeriodObject m_budget;
			private EditPeriodScreen m_screen;

			public ExactVisualizer(EditPeriodScreen _screen) {
				this.m_screen = _screen;
				this.m_budget = m_screen.m_budget;
				DisplayDates();
			}
			private void DisplayDates() {
				m_screen.m_btn1.Label = m_screen.GetLocalizedString("from: ") + m_budget.StartDate.ToString(DatePicker.FORMAT, DatePicker.s_format);
				m_screen.m_btn2.Label = m_screen.GetLocalizedString("to: ") + m_budget.EndDate.ToString(DatePicker.FORMAT, DatePicker.s_format);
			}
			#region IDateWindowVisualizer Members

			public void OnDownSmall() {
				// nothing to do
			}

			public void OnDownBig() {
				// nothing to do
			}

			public void OnUpSmall() {
				// nothing to do
			}

			public void OnUpBig() {
				// nothing to do
			}

			/// <summary>
			/// An unset start (DateTime.MinValue) opens the picker on today at 00:00, otherwise on
			/// the stored start. The callback key is the class name plus "_start", i.e.
			/// "ExactVisualizer_start", which ApplyPopupResult matches against the returned
			/// context.
			/// </summary>
			public void OnBtn1() {
				if(m_screen.m_budget.StartDate == DateTime.MinValue) {
					DateTime now = DateTime.Now;
					ActiveScreen.Context["popup_parameter"] = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
				} else
					m_screen.Context["popup_parameter"] = m_screen.m_budget.StartDate;
				m_screen.Context["popup_result_callback"] = this.GetType().Name + "_start";
				m_screen.Navigate("EditDate", ActiveScreen.GetLocalizedString("start date"));
			}

			/// <summary>
			/// Mirrors OnBtn1 for the end date: an open end (DateTime.MaxValue) starts the picker
			/// at today 23:59, and the key becomes "ExactVisualizer_end".
			/// </summary>
			public void OnBtn2() {
				if(m_screen.m_budget.EndDate == DateTime.MaxValue){
					DateTime now = DateTime.Now;
					ActiveScreen.Context["popup_parameter"] = new DateTime(now.Year, now.Month, now.Day, 23, 59, 0);
				} else
					m_screen.Context["popup_parameter"] = m_screen.m_budget.EndDate;
				m_screen.Context["popup_result_callback"] = this.GetType().Name + "_end";
				m_screen.Navigate("EditDate", ActiveScreen.GetLocalizedString("end date"));
			}


			#endregion
		}
		#endregion
		
		/// <summary>
		/// The object being edited, read from the context in the constructor; ApplyChanges sets its
		/// Period, and ApplyPopupResult sets its start and end dates directly.
		/// </summary>
		private IPeriodObject m_budget;
		private ControlBuilder m_builder;
		/// <summary>
		/// Built by Init: index 0 is a localized string for exact dates, followed by the daily,
		/// weekly and monthly windows. BindSchedule and ApplyChanges treat a selected entry that is
		/// not an IDateWindow as exact dates.
		/// </summary>
		private ArrayList m_scheduleList;
		private LabelButton m_btn1;
		private LabelButton m_btn2;
		private ScrollList m_scheduleListCtrl;
		private StaticLabel m_valLabel;
		private StaticLabel m_label;
		private ScrollButton m_up;
		private ScrollButton m_down;
		
		/// <summary>
		/// Null until the first BindSchedule call, so the forwarding handlers assume Init has run.
		/// </summary>
		private IDateWindowVisualizer m_currentVisualizer;
		public const string EDIT_DATE_WINDOW_SCREEN_ID = "EditPeriod";

        public EditPeriodScreen(IForm _form, IBusinessLogicProvider _business)
			: base(_form, _business) {
            m_budget = (IPeriodObject)Context[CONTEXT_KEY_OBJECT_TO_EDIT];
        }

        #region IScreen Members
		public string ID { get { return EDIT_DATE_WINDOW_SCREEN_ID;} }

		/// <summary>
		/// Factory passed to the scroll list to create each entry's control, a function button set
		/// Sticky and AlwaysSelected.
		/// </summary>
		private IBusinessControl CreateCategoryListItem(ControlConfig _config) {
			LabelButton listBtn = m_builder.CreateFuncButton(_config);
			listBtn.Sticky = true;
			listBtn.AlwaysSelected = true;
			return listBtn;
		}

        /// <summary>
        /// Creates, registers and wires every control. BindSchedule later sets the visibility of
        /// the selection-specific ones, and Init uses m_scheduleListCtrl and the labels, so
        /// Construct must run before Init.
        /// </summary>
        public void Construct(ScreenConfig _config, ControlBuilder _builder) {
			m_builder = _builder;
			ScrollList itemList = _builder.CreateScrollList(_config.GetControlConfig("category_list"));
			ControlConfig viewItem = _config.GetControlConfig("category_entry");
			itemList.CreateControls(viewItem, new ScrollList.CreateControl(CreateCategoryListItem));

			itemList.ScrollPositive = _builder.CreateScrollButton(_config.GetControlConfig("category_scroll_down"));
			itemList.ScrollNegative = _builder.CreateScrollButton(_config.GetControlConfig("category_scroll_up"));

			itemList.OnSelectionChanged += new OnControlEvent(CategoryChanged);
			itemList.ShowPosition = false;
			ChildControls.Add(itemList);
			m_scheduleListCtrl = itemList;

			m_down = _builder.CreateScrollButton(_config.GetControlConfig("down"));
			m_down.OnSmallChange += new OnControlEvent(down_OnSmallChange);
			m_down.OnBigChange += new OnControlEvent(down_OnBigChange);
			ChildControls.Add(m_down);

			m_up = _builder.CreateScrollButton(_config.GetControlConfig("up"));
			m_up.OnSmallChange += new OnControlEvent(up_OnSmallChange);
			m_up.OnBigChange += new OnControlEvent(up_OnBigChange);

			ChildControls.Add(m_up);

			m_valLabel = _builder.CreateLabel(_config.GetControlConfig("value"));
			m_valLabel.DrawRectangle = true;
			ChildControls.Add(m_valLabel);
			
			m_label = _builder.CreateLabel(_config.GetControlConfig("label"));
			ChildControls.Add(m_label);

			m_btn1 = _builder.CreateFuncButton(_config.GetControlConfig("b_1"));
			m_btn1.OnClick += new OnControlEvent(btn1_click);
			ChildControls.Add(m_btn1);

			m_btn2 = _builder.CreateFuncButton(_config.GetControlConfig("b_2"));
			m_btn2.OnClick += new OnControlEvent(btn2_click);
			ChildControls.Add(m_btn2);

			LabelButton apply = _builder.CreateNavButton(_config.GetControlConfig("apply"));
			apply.OnClick += new OnControlEvent(applyButtonClick);
			apply.Label = GetLocalizedString("apply");
			ChildControls.Add(apply);

			LabelButton cancel = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			cancel.OnClick += new OnControlEvent(cancelButtonClick);
			cancel.Label = GetLocalizedString("cancel");
			ChildControls.Add(cancel);

			SetTitle(GetLocalizedString("period"));
			
        }

		private void btn2_click(IControl _sender) {
			m_currentVisualizer.OnBtn2();
		}

		private void btn1_click(IControl _sender) {
			m_currentVisualizer.OnBtn1();
		}

		private void CategoryChanged(IControl _sender) {
			BindSchedule();
		}

		/// <summary>
		/// Hides all selection-specific controls, then shows those for the selected entry. A
		/// selection that is not an IDateWindow (the exact-dates string) gets the two date buttons
		/// and an ExactVisualizer. A MonthlyWindow gets the up/down buttons and labels and a
		/// MonthlyVisualizer. Daily and weekly windows leave everything hidden and install no new
		/// visualizer.
		/// </summary>
		private void BindSchedule() {
			m_up.Visible = m_down.Visible = m_valLabel.Visible = m_label.Visible = false;
			m_btn1.Visible = m_btn2.Visible = false;
			IDateWindow instance = m_scheduleListCtrl.SelectedObject as IDateWindow;
			if(instance == null) {
				m_btn1.Visible = m_btn2.Visible = true;
				m_currentVisualizer = new ExactVisualizer(this);
				return;
			}
			// Exact type comparison, so only MonthlyWindow itself matches, not a subclass.
			if(instance.GetType().Equals(typeof(MonthlyWindow))) {
				m_up.Visible = m_down.Visible = m_valLabel.Visible = m_label.Visible = true;
				m_currentVisualizer = new MonthlyVisualizer((MonthlyWindow)instance, this);
				return;
			}
		}

		private void cancelButtonClick(IControl _sender) {
           	NavigateBack();
        }

        /// <summary>
        /// Writes the choice back, then goes to the screen named by CONTEXT_KEY_NAVIGATE_TO when
        /// the context holds a string there, and back otherwise.
        /// </summary>
        private void applyButtonClick(IControl _sender) {
			ApplyChanges();
			string callBack = Context[CONTEXT_KEY_NAVIGATE_TO] as string;
			if(callBack != null)
				NavigateLocal(callBack);
			else
				NavigateBack();
        }

        /// <summary>
        /// The exact-dates entry is a string, so the as-cast yields null and the period is cleared;
        /// the dates themselves were already set by ApplyPopupResult.
        /// </summary>
        private void ApplyChanges() {
			m_budget.Period = m_scheduleListCtrl.SelectedObject as IDateWindow;
		}

		/// <summary>
		/// The order matters: AddActualSchedule gives the list control its items and selection,
		/// ApplyPopupResult may reselect index 0 after a date edit, and BindSchedule reads that
		/// final selection.
		/// </summary>
		public void Init() {
			m_scheduleList = new ArrayList();
			m_scheduleList.Add(GetLocalizedString("exact dates"));
			m_scheduleList.Add(new DailyWindow(GetLocalizedString("daily")));
			m_scheduleList.Add(new WeeklyWindow(GetLocalizedString("weekly")));
			m_scheduleList.Add(new MonthlyWindow(GetLocalizedString("monthly")));
			AddActualSchedule();
			ApplyPopupResult();

			BindSchedule();
		}

        /// <summary>
        /// Finds the list entry with the same runtime type as the object's current period, puts the
        /// period's Clone() in that slot with the list's localized label, and selects it. With no
        /// period, exact dates at index 0 is selected instead.
        /// </summary>
        private void AddActualSchedule() {
			if(m_budget.Period != null) {
				Type budgetType = m_budget.Period.GetType();
				for(int i = 0; i < m_scheduleList.Count; i++)
					if(m_scheduleList[i] != null && budgetType.Equals(m_scheduleList[i].GetType())) {
						string oldlabel = ((IDateWindow)m_scheduleList[i]).Label;
						m_scheduleList[i] = m_budget.Period.Clone();
						((IDateWindow)m_scheduleList[i]).Label = oldlabel;
						m_scheduleListCtrl.List = m_scheduleList;
						m_scheduleListCtrl.SelectedObject = m_scheduleList[i];
						return;
					}
				// Reached only when no list entry has the period's runtime type.
				throw new ArgumentException("can't find period");
			} else {
				m_scheduleListCtrl.List = m_scheduleList;
				m_scheduleListCtrl.SelectedObject = m_scheduleList[0];
			}
		}

        protected override void ScreenDispose()
        {
           
        }
		private void down_OnSmallChange(IControl _sender) {
			m_currentVisualizer.OnDownSmall();
		}

		private void down_OnBigChange(IControl _sender) {
			m_currentVisualizer.OnDownBig();
		}
		private void up_OnSmallChange(IControl _sender) {
			m_currentVisualizer.OnUpSmall();
		}

		private void up_OnBigChange(IControl _sender) {
			m_currentVisualizer.OnUpBig();
		}

		/// <summary>
		/// Consumes a date returned from EditDate: the callback key set by ExactVisualizer decides
		/// whether it becomes the start or the end date. Exact dates is then reselected, overriding
		/// the entry AddActualSchedule chose, so BindSchedule shows the date buttons. Both keys are
		/// cleared afterwards, even for an unrecognized callback, so a result is applied once.
		/// </summary>
		private void ApplyPopupResult() {
			if(Context[CONTEXT_KEY_RESULT] != null && Context[CONTEXT_KEY_RESULT_CALLBACK] != null) {
				switch(Context[CONTEXT_KEY_RESULT_CALLBACK].ToString()) {
					case "ExactVisualizer_start" :
						m_budget.StartDate = (DateTime)Context[CONTEXT_KEY_RESULT];
						m_scheduleListCtrl.SelectedObject = m_scheduleList[0];
						break;
					case "ExactVisualizer_end" :
						m_budget.EndDate = (DateTime)Context[CONTEXT_KEY_RESULT];
						m_scheduleListCtrl.SelectedObject = m_scheduleList[0];
						break;
				}
				Context[CONTEXT_KEY_RESULT] = null;
				Context[CONTEXT_KEY_RESULT_CALLBACK] = null;
			}
		}
		#endregion

    }
}
