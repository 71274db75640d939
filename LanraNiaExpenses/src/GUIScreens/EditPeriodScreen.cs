using System;
using System.Collections;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
	/// <summary>
	/// Screen, welches sich um die Bearbeitung von Datumsangabe kmmert.
	/// Hier k鰊nen ein DateOnlyDate, Monatsansagen oder exakte Datumsangaben definiert 
	/// werden. Bei der Monatsangabe wird die Startzeit des Monats angegeben und beim 
	/// bearbeiten von exakten Werten, kann man diese ber das DateWindow wiederum setzen.
	/// </summary>
	public sealed class EditPeriodScreen : BaseScreen, IScreen
	{
		/// <summary>
		/// Desktop ID.
		/// </summary>
		public const string EDIT_DATE_WINDOW_SCREEN_ID = "EditPeriod";

		/// <summary>
		/// Das zu bearbeitende Objekt
		/// </summary>
		private IPeriodObject m_budget;

		/// <summary>
		/// Builder.
		/// </summary>
		private ControlBuilder m_builder;

		/// <summary>
		/// Liste, welche alle Schedules enth鋖t
		/// </summary>
		private IList m_scheduleList;

		/// <summary>
		/// Button fuer exaktes Period
		/// </summary>
		private LabelButton m_btn1;

		/// <summary>
		/// Button fuer exaktes Period
		/// </summary>
		private LabelButton m_btn2;

		/// <summary>
		/// Schedule-Liste
		/// </summary>
		private ScrollList m_scheduleListCtrl;

		/// <summary>
		/// Wert fuer Monatsbeginn
		/// </summary>
		private StaticLabel m_valLabel;
		
		/// <summary>
		/// Name fuer Monatsbeginn
		/// </summary>
		private StaticLabel m_label;

		/// <summary>
		/// Hoch-Button
		/// </summary>
		private ScrollButton m_up;

		/// <summary>
		/// Hinunter-Button
		/// </summary>
		private ScrollButton m_down;
		
		/// <summary>
		/// Der aktuelle Visualisierer
		/// </summary>
		private IDateWindowVisualizer m_currentVisualizer;

		/// <summary>
		/// Screeninitialisierer.
		/// </summary>
		/// <param name="_form">IForm</param>
		/// <param name="_business">IBusinessLogicProvider</param>
		public EditPeriodScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
		{
			// Context must hold an IPeriodObject under CONTEXT_KEY_OBJECT_TO_EDIT. Any other type
			// throws InvalidCastException here, and a null only fails later, when Init reads
			// Period.
			m_budget = (IPeriodObject)Context[CONTEXT_KEY_OBJECT_TO_EDIT];
		}

		/// <summary>
		/// Ersetzt durch <see cref="EDIT_DATE_WINDOW_SCREEN_ID"/>
		/// </summary>
		public string ID
		{
			get {return EDIT_DATE_WINDOW_SCREEN_ID;}
		}

		/// <summary>
		/// Erstellt ein ListItem
		/// </summary>
		/// <param name="_config">ControlConfig</param>
		/// <returns>IBusinessControl</returns>
		private IBusinessControl CreateCategoryListItem(ControlConfig _config)
		{
			// The scroll list calls this factory for each entry control it builds from the
			// "category_entry" config. It uses m_builder, which Construct assigns before handing
			// this method to the list.
			LabelButton ctrl = m_builder.CreateFuncButton(_config);
			ctrl.Sticky = true;
			ctrl.AlwaysSelected = true;
			return ctrl;
		}

		/// <summary>
		/// Wird von der GUI-Engine automatisch aufgerufen, um den Screen zu erstellen
		/// </summary>
		/// <param name="_config">ScreenConfig</param>
		/// <param name="_builder">ControlBuilder</param>
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;
			ScrollList list = _builder.CreateScrollList(_config.GetControlConfig("category_list"));
			ControlConfig listEntry = _config.GetControlConfig("category_entry");
			list.CreateControls(listEntry, new ScrollList.CreateControl(CreateCategoryListItem));
			list.ScrollPositive = _builder.CreateScrollButton(_config.GetControlConfig("category_scroll_down"));
			list.ScrollNegative = _builder.CreateScrollButton(_config.GetControlConfig("category_scroll_up"));
			list.OnSelectionChanged +=new OnControlEvent(CategoryChanged);
			list.ShowPosition = false;
			ChildControls.Add(list);
			m_scheduleListCtrl = list;

			m_down = _builder.CreateScrollButton(_config.GetControlConfig("down"));
			m_down.OnSmallChange+=new OnControlEvent(down_OnSmallChange);
			m_down.OnBigChange +=new OnControlEvent(down_OnBigChange);
			ChildControls.Add(m_down);

			m_up = _builder.CreateScrollButton(_config.GetControlConfig("up"));
			m_up.OnSmallChange+=new OnControlEvent(up_OnSmallChange);
			m_up.OnBigChange +=new OnControlEvent(up_OnBigChange);
			ChildControls.Add(m_up);

			m_valLabel = _builder.CreateLabel(_config.GetControlConfig("value"));
			m_valLabel.DrawRectangle = true;
			ChildControls.Add(m_valLabel);

			m_label = _builder.CreateLabel(_config.GetControlConfig("label"));
			ChildControls.Add(m_label);

			m_btn1 = _builder.CreateFuncButton(_config.GetControlConfig("b_1"));
			m_btn1.OnClick +=new OnControlEvent(btn1_click);
			ChildControls.Add(m_btn1);

			m_btn2 = _builder.CreateFuncButton(_config.GetControlConfig("b_2"));
			m_btn2.OnClick +=new OnControlEvent(btn2_click);
			ChildControls.Add(m_btn2);

			LabelButton ctrl = _builder.CreateNavButton(_config.GetControlConfig("apply"));
			ctrl.OnClick +=new OnControlEvent(applyButtonClick);
			ctrl.Label = GetLocalizedString("apply");
			ChildControls.Add(ctrl);
			
			ctrl = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			ctrl.OnClick +=new OnControlEvent(cancelButtonClick);
			ctrl.Label = GetLocalizedString("cancel");
			ChildControls.Add(ctrl);

			SetTitle(GetLocalizedString("period"));
		}

		/// <summary>
		/// Handhabt den Button 2 Klick
		/// </summary>
		/// <param name="_sender">IControl</param>
		private void btn2_click(IControl _sender)
		{
			m_currentVisualizer.OnBtn2();
		}

		/// <summary>
		/// Handhabt den Button 1 Klick
		/// </summary>
		/// <param name="_sender">IControl</param>
		private void btn1_click(IControl _sender)
		{
			m_currentVisualizer.OnBtn1();
		}

		/// <summary>
		/// Handhabt den Wechsel einer Kategorie.
		/// </summary>
		/// <param name="_sender">IControl</param>
		private void CategoryChanged(IControl _sender)
		{
			BindSchedule();
		}

		/// <summary>
		/// aktualisiert die Schedule-Ansicht.
		/// </summary>
		private void BindSchedule()
		{
			// Everything is hidden first, and each branch below reveals only the controls its
			// visualizer uses. Daily and weekly entries reveal nothing.
			m_up.Visible = m_down.Visible = m_valLabel.Visible = m_label.Visible = false;
			m_btn1.Visible = m_btn2.Visible = false;
			// The "exact dates" entry is a plain string, so this as-cast yields null, which
			// selects exact-date mode.
			IDateWindow picked = m_scheduleListCtrl.SelectedObject as IDateWindow;
			
			if(picked==null)
			{
				m_btn1.Visible = m_btn2.Visible = true;
				m_currentVisualizer = new ExactVisualizer(this);
				return;
			}

			// This is an exact type match, so a subclass of MonthlyWindow would not get the
			// monthly controls.
			if(picked.GetType().Equals( typeof(MonthlyWindow) ) )
			{
				m_up.Visible = m_down.Visible = m_valLabel.Visible = m_label.Visible = true;
				m_currentVisualizer = new MonthlyVisualizer((MonthlyWindow)picked, this);
			}
		}

		/// <summary>
		/// Behandelt den Abbrechen-Klick.
		/// </summary>
		/// <param name="_sender">IControl</param>
		private void cancelButtonClick(IControl _sender)
		{
			NavigateBack();
			return;
		}

		/// <summary>
		/// Behandelt den Ausfhren-Klick.
		/// </summary>
		/// <param name="_sender">IControl</param>
		private void applyButtonClick(IControl _sender)
		{
			ApplyChanges();
			// If a navigation target is set in Context, apply leads there instead of back.
			string target = Context[CONTEXT_KEY_NAVIGATE_TO] as string;
			if(target!=null)
			{
				NavigateLocal(target);
				return;
			}
			NavigateBack();
		}

		/// <summary>
		/// stt die eingegebenen Daten auf die Werte im TransferObject.
		/// </summary>
		private void ApplyChanges()
		{
			// Choosing "exact dates" stores null as Period, so a null Period means exact start and
			// end dates. For monthly, this stores the list entry whose StartDay the
			// MonthlyVisualizer edited.
			m_budget.Period = m_scheduleListCtrl.SelectedObject as IDateWindow;
		}

		/// <summary>
		/// Screen initialisieren
		/// </summary>
		public void Init()
		{
			// Entry 0 must stay the "exact dates" string, because AddActualSchedule and
			// ApplyPopupResult select index 0 for exact mode.
			m_scheduleList = new ArrayList();
			m_scheduleList.Add(GetLocalizedString("exact dates")); 
			m_scheduleList.Add(new DailyWindow(GetLocalizedString("daily")));
			m_scheduleList.Add(new WeeklyWindow(GetLocalizedString("weekly")));
			m_scheduleList.Add(new MonthlyWindow(GetLocalizedString("monthly")));
			// The order matters. The list is filled and selected first, ApplyPopupResult may then
			// switch to exact dates after the date popup, and BindSchedule runs last so the
			// controls match the final selection.
			AddActualSchedule();
			ApplyPopupResult();
			BindSchedule();
		}

		/// <summary>
		/// sucht die aktuellen Schedules und fgt sie _vorne_ der Liste ein
		/// </summary>
		private void AddActualSchedule()
		{
			// A null Period means exact dates, so entry 0 is selected.
			if(m_budget.Period!=null)
			{
				Type type = m_budget.Period.GetType();
				for(int i=0; i<m_scheduleList.Count; i++)
				{
					// This matches by exact runtime type. The "exact dates" entry never matches
					// because its type is string.
					if(m_scheduleList[i]!=null && type.Equals(m_scheduleList[i].GetType()))
					{
						string label = ((IDateWindow)m_scheduleList[i]).Label;
						// The list shows the Clone() result under the localized label of the entry
						// it replaces. m_budget.Period itself is only replaced in ApplyChanges.
						m_scheduleList[i] = m_budget.Period.Clone();
						((IDateWindow)m_scheduleList[i]).Label = label;
						m_scheduleListCtrl.List = m_scheduleList;
						m_scheduleListCtrl.SelectedObject = m_scheduleList[i];
						return;
					}
				}
				// Any Period type other than DailyWindow, WeeklyWindow or MonthlyWindow makes Init
				// fail here.
				throw new ArgumentException("can't find period");
			}
			else
			{
				m_scheduleListCtrl.List = m_scheduleList;
				m_scheduleListCtrl.SelectedObject = m_scheduleList[0];
			}
		}

		/// <summary>
		/// Screen freigeben
		/// </summary>
		protected override void ScreenDispose()
		{
		}

		/// <summary>
		/// down - small
		/// </summary>
		/// <param name="_sender">IControl</param>
		private void down_OnSmallChange(IControl _sender)
		{
			m_currentVisualizer.OnDownSmall();
		}

		/// <summary>
		/// down - big
		/// </summary>
		/// <param name="_sender">IControl</param>
		private void down_OnBigChange(IControl _sender)
		{
			m_currentVisualizer.OnDownBig();
		}

		/// <summary>
		/// up - small
		/// </summary>
		/// <param name="_sender">IControl</param>
		private void up_OnSmallChange(IControl _sender)
		{
			m_currentVisualizer.OnUpSmall();
		}

		/// <summary>
		/// up - big
		/// </summary>
		/// <param name="_sender">IControl</param>
		private void up_OnBigChange(IControl _sender)
		{
			m_currentVisualizer.OnUpBig();
		}

		/// <summary>
		/// Behandelt den popup-callback
		/// </summary>
		private void ApplyPopupResult()
		{
			// This runs only when returning with both a result and a callback tag. Both keys are
			// cleared afterwards, so one result is applied only once.
			if(Context[CONTEXT_KEY_RESULT]!=null && Context[CONTEXT_KEY_RESULT_CALLBACK]!=null)
			{
				// The case labels must equal the ExactVisualizer class name plus "_start" or
				// "_end", as built in OnBtn1 and OnBtn2. Renaming that class stops dates from
				// being applied. Other tags are ignored but still cleared.
				switch(Context[CONTEXT_KEY_RESULT_CALLBACK].ToString())
				{
						// start/end differenzierung durch menu
					case "ExactVisualizer_start":
						m_budget.StartDate = (DateTime)Context[CONTEXT_KEY_RESULT];
						// Returning from the date popup reselects exact dates, overriding the
						// selection AddActualSchedule made.
						m_scheduleListCtrl.SelectedObject = m_scheduleList[0];
						break;
					case "ExactVisualizer_end":
						m_budget.EndDate = (DateTime)Context[CONTEXT_KEY_RESULT];
						m_scheduleListCtrl.SelectedObject = m_scheduleList[0];
						break;
				}
				Context[CONTEXT_KEY_RESULT] = null;
				Context[CONTEXT_KEY_RESULT_CALLBACK] = null;
			}
		}
		/// <summary>
		/// Visualisierung fr Monatsliste
		/// </summary>
		private class MonthlyVisualizer : IDateWindowVisualizer
		{
			/// <summary>
			/// Referenz auf die Monatsanfang-Instanz.
			/// </summary>
			private MonthlyWindow m_schedule;

			/// <summary>
			/// Referenz auf den Screen.
			/// </summary>
			private EditPeriodScreen m_screen;

			/// <summary>
			/// Erstellt einen Visualisierer fr die Monatsliste.
			/// </summary>
			/// <param name="_instance">Die zu visualisierende Instanz aus der Liste</param>
			/// <param name="_screen">Referenz auf den Screen, in dem sichdie Liste befindet.</param>
			public MonthlyVisualizer(MonthlyWindow _instance, EditPeriodScreen _screen)
			{
				// m_schedule is the list entry itself. StartDay changes therefore survive
				// switching the selection away and back, and ApplyChanges stores them.
				m_schedule = _instance;
				m_screen = _screen;

				m_screen.m_label.Label = m_screen.GetLocalizedString("Month starts on: ");
				DisplayDayNr();
			}

			private void DisplayDayNr()
			{
				m_screen.m_valLabel.Label = m_schedule.StartDay.ToString();
			}

			public void OnDownSmall()
			{
				// StartDay is kept within 1..28, since 28 is the shortest month length, so the
				// chosen day exists in every month. For example, 1 minus one stays 1, and 28 plus
				// one stays 28.
				m_schedule.StartDay-=1;
				if(m_schedule.StartDay<1)
				{
					m_schedule.StartDay=1;
				}
				DisplayDayNr();
			}

			public void OnDownBig()
			{
				// A big step moves one day, the same as a small step.
				OnDownSmall();
			}

			public void OnUpSmall()
			{
				m_schedule.StartDay+=1;
				if(m_schedule.StartDay>28)
				{
					m_schedule.StartDay=28;
				}
				DisplayDayNr();
			}

			public void OnUpBig()
			{
				OnUpSmall();
			}

			public void OnBtn1()
			{
			}

			public void OnBtn2()
			{
			}
		}

		/// <summary>
		/// Visualisieren exakte Angaben.
		/// </summary>
		private class ExactVisualizer : IDateWindowVisualizer
		{
			/// <summary>
			/// Referenz auf das Bearbeitungsobjekt
			/// </summary>
			private IPeriodObject m_budget;

			/// <summary>
			/// Referenz auf den Screen.
			/// </summary>
			private EditPeriodScreen m_screen;

			/// <summary>
			/// Erstellt den Visualisierer fr die exakten Datumsangaben.
			/// </summary>
			/// <param name="_screen">Referenz auf den Screen, in dem sichdie Liste befindet.</param>
			public ExactVisualizer(EditPeriodScreen _screen)
			{
				m_screen = _screen;
				// Dates are read from and shown for the edited object itself.
				m_budget = m_screen.m_budget;
				DisplayDates();
			}

			/// <summary>
			/// Zeigt die Inhalte des Budgets.
			/// </summary>
			private void DisplayDates()
			{
				m_screen.m_btn1.Label = m_screen.GetLocalizedString("from: ") + m_budget.StartDate.ToString(DatePicker.FORMAT, DatePicker.s_format);
				m_screen.m_btn2.Label = m_screen.GetLocalizedString("to: ") + m_budget.EndDate.ToString(DatePicker.FORMAT, DatePicker.s_format);
			}

			/// <summary>
			/// Implementiert IDateWindowVisualizer
			/// </summary>
			public void OnDownSmall()
			{
			}

			/// <summary>
			/// Implementiert IDateWindowVisualizer
			/// </summary>
			public void OnDownBig()
			{
			}

			/// <summary>
			/// Implementiert IDateWindowVisualizer
			/// </summary>
			public void OnUpSmall()
			{
			}

			/// <summary>
			/// Implementiert IDateWindowVisualizer
			/// </summary>
			public void OnUpBig()
			{
			}

			/// <summary>
			/// Implementiert IDateWindowVisualizer
			/// </summary>
			public void OnBtn1()
			{
				// DateTime.MinValue marks an unset start date, in which case the popup opens at
				// today 00:00. The "_start" tag makes ApplyPopupResult write StartDate.
				DateTime initTime = DateTime.Now;
				// init time if neccessary
				if(m_screen.m_budget.StartDate == DateTime.MinValue)
				{ // init date
					BaseScreen.ActiveScreen.Context["popup_parameter"] = new DateTime(initTime.Year, initTime.Month, initTime.Day,0,0,0);
				} else
				{ // set date
					m_screen.Context["popup_parameter"] = m_screen.m_budget.StartDate;
				}
				// save our own handle for later
				m_screen.Context["popup_result_callback"] = GetType().Name + "_start";
				// save current navtarget if any
				string target = m_screen.Context["navtarget"] as string;
				if(target!=null)
				{
					m_screen.PutNavTarget(target);
				}
				// load popup
				m_screen.Navigate("EditDate", BaseScreen.ActiveScreen.GetLocalizedString("start date"));
			}

			/// <summary>
			/// Implementiert IDateWindowVisualizer
			/// </summary>
			public void OnBtn2()
			{
				DateTime initTime = DateTime.Now;
				// DateTime.MaxValue marks an unset end date, in which case the popup opens at
				// today 23:59. The "_end" tag makes ApplyPopupResult write EndDate.
				if(m_screen.m_budget.EndDate == DateTime.MaxValue)
				{ // init date
					BaseScreen.ActiveScreen.Context["popup_parameter"] = new DateTime(initTime.Year, initTime.Month, initTime.Day,23,59,0);
				} else
				{ // set date
					m_screen.Context["popup_parameter"] = m_screen.m_budget.EndDate;
				}
				m_screen.Context["popup_result_callback"] = GetType().Name + "_end";
				// save current navtarget if any
				string target = m_screen.Context["navtarget"] as string;
				if(target!=null)
				{
					m_screen.PutNavTarget(target);
				}
				// load popup
				m_screen.Navigate("EditDate", BaseScreen.ActiveScreen.GetLocalizedString("end date"));
			}
		}

		/// <summary>
		/// Interface fuer die Visualisierer der Zeitraeume.
		/// </summary>
		private interface IDateWindowVisualizer
		{
			/// <summary>
			/// Behandelt Down-Small.
			/// </summary>
			void OnDownSmall();
			/// <summary>
			/// Behandelt Down-Big.
			/// </summary>
			void OnDownBig();
			/// <summary>
			/// Behandelt Up-Small.
			/// </summary>
			void OnUpSmall();
			/// <summary>
			/// Behandelt Up-Big.
			/// </summary>
			void OnUpBig();
			/// <summary>
			/// Button 1 Klick.
			/// </summary>
			void OnBtn1();
			/// <summary>
			/// Button 2 Klick.
			/// </summary>
			void OnBtn2();
		}
	}
}
