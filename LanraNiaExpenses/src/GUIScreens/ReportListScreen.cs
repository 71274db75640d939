/*
 * Offers a menu of six report kinds and starts the chosen report. Selecting a row runs that item's
 * DoAction, which calls NavigateToReport on the active ReportListScreen with a grouping category
 * and an optional expense or income restriction. NavigateToReport builds a Report from the shared
 * filter in Context, stores it for ReportScreen and opens either the period editor or the report.
 * The filter button toggles: it clears the shared filter or opens the filter list with this screen
 * as the return target. Init relabels that button from the current filter and rebuilds the menu
 * each time the screen is initialized.
 */
using System;
using System.Collections;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;


namespace LanraNia.Expenses.GUIScreens
{
	/// <summary>
	/// Contain available reports list
	/// </summary>
	public sealed class ReportListScreen : BaseScreen, IScreen
	{
		#region Constructors and properties================================================================================

		/// <summary>
		/// Constructs ReportList screen
		/// </summary>
		public ReportListScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business) {}

		/// <summary>
		/// Report list screen's identification
		/// </summary>
		public string ID{get{return REPORT_LIST_SCREEN_ID;}}

		/// <summary>
		/// Screen's identification value
		/// </summary>
		public const string REPORT_LIST_SCREEN_ID = "ReportList";

		#endregion

		#region Construction, initialization and background work===========================================================

		/// <summary>
		/// Set in Construct and filled with the report menu in Init.
		/// </summary>
		ScrollList      m_menuCtrl;
		// Button for applying or unsetting filter
		LabelButton     m_filterBtn;
		/// <summary>
		/// Kept for CreateListItem, which the scroll list calls while creating its rows.
		/// </summary>
		ControlBuilder  m_builder;

		/// <summary>
		/// Every menu row is a function button with Sticky and AlwaysSelected set.
		/// </summary>
		private IBusinessControl CreateListItem(ControlConfig _config)
		{
			LabelButton label = m_builder.CreateFuncButton(_config);
			label.Sticky         = true;
			label.AlwaysSelected = true;
			return label;
		}


		/// <summary>
		/// Builds screen form elements
		/// </summary>
		/// <param name="_config"></param>
		/// <param name="_builder"></param>
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;

			// Filter
			m_filterBtn = _builder.CreateNavButton(_config.GetControlConfig("Apply filter"));
			// FilterApply decides what to do from the Context filter at click time, not from the
			// button label.
			m_filterBtn.OnClick+=new OnControlEvent(this.FilterApply);
			ChildControls.Add(m_filterBtn);

			// creating main menu
			ScrollList menuCtrl   = _builder.CreateScrollList(_config.GetControlConfig("menu_list"));
			menuCtrl.CreateControls(_config.GetControlConfig("menu_entry"),new ScrollList.CreateControl(CreateListItem));
			// Reports start on a selection change, handled by menuItemClick, and not on a separate
			// click event.
			menuCtrl.OnSelectionChanged+=new OnControlEvent(this.menuItemClick);
			ChildControls.Add(menuCtrl);

			// Create scroll up button.
			ScrollButton scrollUp = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			scrollUp.OnSmallChange+=new OnControlEvent(menuCtrl.OnSmallNegative);
			scrollUp.OnBigChange  +=new OnControlEvent(menuCtrl.OnBigNegative);
			ChildControls.Add(scrollUp);

			// Create scroll down button.
			ScrollButton scrollDwn = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			scrollDwn.OnSmallChange+=new OnControlEvent(menuCtrl.OnSmallPositive);
			scrollDwn.OnBigChange  +=new OnControlEvent(menuCtrl.OnBigPositive);
			ChildControls.Add(scrollDwn);

			m_menuCtrl = menuCtrl;

			// The toolbar is built from the same screen config and then shown in its default
			// state.
			CreateMainToolBar(_config, _builder);
			ShowDefaultToolbar();
				
			SetTitle(GetLocalizedString("reports"));
		}

		/// <summary>
		/// Button click event
		/// </summary>
		/// <param name="_sender"></param>
		private void FilterApply(IControl _sender)
		{
			// A non-null filter in Context means a filter is active, so the click removes it;
			// otherwise it opens the filter list.
			ITransactionFilter flt = (ITransactionFilter)Context[CONTEXT_KEY_FILTER];
			if (flt != null) // removing current filter
			{
				// With the shared filter gone, later reports from NavigateToReport start from an
				// empty TransactionListFilter.
				Context[CONTEXT_KEY_FILTER] = null;
				m_filterBtn.Label = GetLocalizedString("Apply filter");
			}
			else // opening filter screen
			{
				// This screen's ID is recorded as the navigation target before FilterList opens.
				PutNavTarget(ID);
				Navigate("FilterList");
			}
		}

		/// <summary>
		/// Create form menu
		/// </summary>
		private ArrayList CreateReportList()
		{
			// Items are added in the order they appear in the menu.
			ArrayList list = new ArrayList();
			// expenses by category
            list.Add(new MenuActionExpensesReport());
            // Each item only holds behaviour and text, and the screen is found again through
            // BaseScreen.ActiveScreen when the item is used.
            list.Add(new MenuActionIncomesReport());
			list.Add(new MenuActionExpensesPayeeReport());
			list.Add(new MenuActionIncomesPayeeReport());
			list.Add(new MenuActionExpensesCustomTagsReport());
			list.Add(new MenuActionIncomesCustomTagsReport());

			return list;
		}

		/// <summary>
		/// Screen initialization
		/// </summary>
		public void Init()
		{
			// The label follows the Context filter on every Init. For example, after returning
			// from FilterList with a filter named "Trip", the button reads the localized "clear
			// filter " followed by "(Trip)".
			ITransactionFilter flt = (ITransactionFilter)Context[CONTEXT_KEY_FILTER];
			if (flt == null)
			{
				m_filterBtn.Label = GetLocalizedString("Apply filter");
			}
			else
			{
				m_filterBtn.Label = GetLocalizedString("clear filter ") + "(" + flt.Name + ")";
			}
			
			// Initializing MainMenu
			m_mainMenu             = CreateReportList();
			m_menuCtrl.List        = m_mainMenu;

			m_menuCtrl.Init(0);
		}

		/// <summary>
		/// Screen dispose
		/// </summary>
		protected override void ScreenDispose()
		{
			// When the navigate-to slot is empty, the report stored by NavigateToReport is removed
			// from the context; when it is set, the stored object stays for the screen being
			// opened.
			if (Context[CONTEXT_KEY_NAVIGATE_TO] == null) // incoked from parent screen
			{
				Context[CONTEXT_KEY_OBJECT_TO_EDIT] = null;
			}
		}

		private ArrayList m_mainMenu;

		/// <summary>
		/// Menu item click event
		/// </summary>
		/// <param name="_sender">Scroll list</param>
		private void menuItemClick(IControl _sender)
		{
			// A direct cast is used because this handler is attached only to the menu scroll list.
			ScrollList l = (ScrollList)_sender;
			// `as` skips a selection that is null or not an action item.
			IActionObjet o = l.SelectedObject as IActionObjet;
			if (o != null)
			{
				// DoAction ends up in NavigateToReport, which navigates away from this screen.
				o.DoAction();
			}
		}
        
		/// <summary>
		/// _filterExpenses is either null or a boxed TagCategory, cast back before it is used as
		/// the expense restriction.
		/// </summary>
		private void NavigateToReport(TagCategory _groupCategory, object _filterExpenses)
		{
			// Filling report filter
			Report report = new Report();
			report.Category = _groupCategory;
			ITransactionFilter flt = (ITransactionFilter)Context[CONTEXT_KEY_FILTER];
			if (flt != null)
			{
				// The shared filter is cloned, so changes the report makes to its own filter do
				// not alter the filter in Context.
				report.Filter = flt.Clone();
			}
			else
			{
				report.Filter = new TransactionListFilter();
			}
			// The restriction is used only when the filter names no expense IDs. For example,
			// "Expenses by Payee" with an empty ExpenseIDs list is narrowed with
			// TagCategory.Expense, but a filter that already lists IDs is kept as it is.
			if (report.Filter.ExpenseIDs.Count == 0 && _filterExpenses != null) // restricting filter value
			{
				report.Filter.ExpensesFilterShortcut((TagCategory)_filterExpenses);
			}
			
			// ReportScreen's constructor reads the report from this slot, so it must be set before
			// navigating.
			Context[CONTEXT_KEY_OBJECT_TO_EDIT] = report;
			// ReportScreen is recorded as the target, so it opens after EditPeriod as well as on
			// the direct path.
			PutNavTarget(ReportScreen.REPORT_SCREEN_ID);

			// If there is no period filter specified, go to period.
			if (report.Filter.StartDate == DateTime.MinValue && report.Filter.EndDate == DateTime.MaxValue)
			{
				// The report gets a monthly period as the default before the period editor opens.
				report.Period = new MonthlyWindow();
				
				Navigate("EditPeriod");
			}
			else
			{
				Navigate(ReportScreen.REPORT_SCREEN_ID);
			}
		}

		#endregion

		#region Menu items=================================================================================================

		/// <summary>
		/// Each menu item casts BaseScreen.ActiveScreen to ReportListScreen. The cast throws
		/// InvalidCastException unless this screen is the active one when the action runs.
		/// </summary>
		private class MenuActionExpensesReport : IActionObjet
		{
			#region IActionObjet Members

			public void DoAction()
			{
				((ReportListScreen)BaseScreen.ActiveScreen).NavigateToReport(TagCategory.Expense, null);
			}

			#endregion

			/// <summary>
			/// The menu text comes from ToString, localized through the active screen.
			/// </summary>
			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("Expenses by Сategory");
			}
			
		}

		private class MenuActionIncomesReport : IActionObjet
		{
			#region IActionObjet Members

			public void DoAction()
			{
				((ReportListScreen)BaseScreen.ActiveScreen).NavigateToReport(TagCategory.Income, null);
			}

			#endregion

			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("Incomes by Сategory");
			}
			
		}

		/// <summary>
		/// Payee reports group by Counterparty and pass Expense or Income as the restriction that
		/// NavigateToReport applies.
		/// </summary>
		private class MenuActionExpensesPayeeReport : IActionObjet
		{
			#region IActionObjet Members

			public void DoAction()
			{
				((ReportListScreen)BaseScreen.ActiveScreen).NavigateToReport(TagCategory.Counterparty, TagCategory.Expense);
			}

			#endregion

			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("Expenses by Payee");
			}
		}

		private class MenuActionIncomesPayeeReport : IActionObjet
		{
			#region IActionObjet Members

			public void DoAction()
			{
				((ReportListScreen)BaseScreen.ActiveScreen).NavigateToReport(TagCategory.Counterparty, TagCategory.Income);
			}

			#endregion

			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("Incomes by Payee");
			}
		}

		/// <summary>
		/// Tag reports group by Custom tags, restricted to expenses here and to incomes in the next
		/// item.
		/// </summary>
		private class MenuActionExpensesCustomTagsReport : IActionObjet
		{
			#region IActionObjet Members

			public void DoAction()
			{
				((ReportListScreen)BaseScreen.ActiveScreen).NavigateToReport(TagCategory.Custom, TagCategory.Expense);
			}

			#endregion

			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("Expenses by Tag");
			}
		}

		private class MenuActionIncomesCustomTagsReport : IActionObjet
		{
			#region IActionObjet Members

			public void DoAction()
			{
				((ReportListScreen)BaseScreen.ActiveScreen).NavigateToReport(TagCategory.Custom, TagCategory.Income);
			}

			#endregion

			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("Incomes by Tag");
			}
		}
		#endregion
	}
}
