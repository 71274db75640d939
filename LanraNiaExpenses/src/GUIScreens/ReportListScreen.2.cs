/*
 * Shows a screen listing six report kinds and starts the chosen report. Construct wires the filter
 * button, the scroll list and its up/down buttons, and Init then fills the list with the nested
 * action objects from CreateReportList; Init uses the controls Construct stores, so Construct must
 * run first. Selecting an entry calls that object's DoAction, which casts ActiveScreen back to
 * this screen and calls NavigateToReport. The transaction filter kept in Context under
 * CONTEXT_KEY_FILTER is shared with the filter screen and read when the label is set and when each
 * report is built.
 */
using System;
using System.Collections;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.BusinessLogic;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class ReportListScreen: BaseScreen, IScreen
	{
		public const string REPORT_LIST_SCREEN_ID= "ReportList";
		private ScrollList m_menuCtrl;
		private LabelButton m_filterBtn;
		private ControlBuilder m_builder;

		public ReportListScreen(IForm _form, IBusinessLogicProvider _business): base(_form, _business) { }
		public string ID { get{ return REPORT_LIST_SCREEN_ID; } }
		private ArrayList m_mainMenu;

		private IBusinessControl CreateListItem(ControlConfig _config)
		{	
			LabelButton res = m_builder.CreateFuncButton(_config);
			// Each entry the scroll list creates through this factory gets Sticky and
			// AlwaysSelected set.
			res.Sticky = true;
			res.AlwaysSelected = true;
			return res;
		}
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;
			m_filterBtn = _builder.CreateNavButton(_config.GetControlConfig("Apply filter"));
			m_filterBtn.OnClick += new OnControlEvent(FilterApply);
			ChildControls.Add( m_filterBtn );

			ScrollList listView = _builder.CreateScrollList(_config.GetControlConfig("menu_list"));
			// The list builds its entry controls from the menu_entry config, calling
			// CreateListItem for each one.
			listView.CreateControls(_config.GetControlConfig("menu_entry"), new ScrollList.CreateControl(CreateListItem));
			listView.OnSelectionChanged += new OnControlEvent(menuItemClick);
			ChildControls.Add(listView);

			ScrollButton up = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			// The up button drives the list in the negative direction and the down button in the
			// positive, each with separate small and big steps.
			up.OnSmallChange += new OnControlEvent(listView.OnSmallNegative);
			up.OnBigChange += new OnControlEvent(listView.OnBigNegative);
			ChildControls.Add(up);

			ScrollButton down = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			down.OnSmallChange+= new OnControlEvent(listView.OnSmallPositive);
			down.OnBigChange+= new OnControlEvent(listView.OnBigPositive);
			ChildControls.Add(down);
			m_menuCtrl = listView;
			
			CreateMainToolBar(_config, _builder);
			this.ShowDefaultToolbar();
			this.SetTitle(GetLocalizedString("reports"));
		}

		private void FilterApply(IControl _sender)
		{
			// The button toggles: with a filter active it clears the Context entry and resets the
			// label; with none it records this screen's ID as the navigation target before opening
			// FilterList.
			ITransactionFilter filter = (ITransactionFilter)Context[CONTEXT_KEY_FILTER];
			if(filter != null)
			{
				Context[CONTEXT_KEY_FILTER] = null;
				m_filterBtn.Label = GetLocalizedString("Apply filter");
			}
			else
			{
				PutNavTarget(ID);
				Navigate("FilterList");
			}
		}

		private ArrayList CreateReportList()
		{			
			ArrayList res = new ArrayList();
			res.Add(new MenuActionExpensesReport());
			res.Add(new MenuActionIncomesReport());
			res.Add(new MenuActionExpensesPayeeReport());
			res.Add(new MenuActionIncomesPayeeReport());
			res.Add(new MenuActionExpensesCustomTagsReport());
			res.Add(new MenuActionIncomesCustomTagsReport());
			return res;
		}

		public void Init()
		{
			// With a filter named Food the label reads the localized "clear filter " followed by
			// "(Food)".
			ITransactionFilter filter = (ITransactionFilter)Context[CONTEXT_KEY_FILTER];
			if(filter == null)
				m_filterBtn.Label = GetLocalizedString("Apply filter");
			else
				m_filterBtn.Label = GetLocalizedString("clear filter ")+"("+filter.Name+")";
			// The report list is rebuilt on every Init and the list starts again at index 0.
			m_mainMenu = CreateReportList();
			m_menuCtrl.List = m_mainMenu;
			m_menuCtrl.Init(0);
		}
		protected override void ScreenDispose()
		{
			// The object-to-edit entry is cleared only while the navigate-to entry is null, so a
			// report handed to the next screen is not dropped.
			if(Context[CONTEXT_KEY_NAVIGATE_TO]==null)
				Context[CONTEXT_KEY_OBJECT_TO_EDIT] = null;
		}
		private void menuItemClick(IControl _sender)
		{
			ScrollList listView = (ScrollList)_sender;
			IActionObjet obj = listView.SelectedObject as IActionObjet;
			// A selection that is not an IActionObjet is ignored.
			if(obj == null)
				return;
			obj.DoAction();
		}
		private void NavigateToReport(TagCategory _groupCategory, Object _filterExpenses)
		{
			Report report = new Report();
			report.Category = _groupCategory;
			ITransactionFilter filter = (ITransactionFilter)Context[CONTEXT_KEY_FILTER];
			// The report takes filter.Clone() rather than the Context instance; with no filter it
			// starts from a new TransactionListFilter.
			if(filter != null)
				report.Filter = filter.Clone();
			else
				report.Filter = new TransactionListFilter();
			// The second category narrows the filter only when it lists no expense IDs; Expenses
			// by Payee passes Expense, so an empty filter gets ExpensesFilterShortcut(Expense).
			if(report.Filter.ExpenseIDs.Count == 0 && _filterExpenses != null)
				report.Filter.ExpensesFilterShortcut((TagCategory)_filterExpenses);
			Context[CONTEXT_KEY_OBJECT_TO_EDIT] = report;
			PutNavTarget("ReportScreen");
			// A filter with no date bounds (MinValue to MaxValue) gets a MonthlyWindow period and
			// goes through EditPeriod first; ReportScreen is set as the target in both cases.
			if(report.Filter.StartDate == DateTime.MinValue && report.Filter.EndDate == DateTime.MaxValue)
			{
				report.Period = new MonthlyWindow();
				Navigate("EditPeriod");
			}
			else
				Navigate("ReportScreen");
		}
		/// <summary>
		/// Each action pairs a grouping category with an optional narrowing category, and its
		/// ToString gives the localized text shown in the list.
		/// </summary>
		private class MenuActionExpensesReport: IActionObjet
		{
			public void DoAction()
			{
				((ReportListScreen)ActiveScreen).NavigateToReport(TagCategory.Expense, null);
			}
			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Expenses by Сategory");
			}
		}
		private class MenuActionIncomesReport: IActionObjet
		{
			public void DoAction()
			{
				((ReportListScreen)ActiveScreen).NavigateToReport(TagCategory.Income, null);
			}
			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Incomes by Сategory");
			}
		}
		private class MenuActionExpensesPayeeReport: IActionObjet
		{
			public void DoAction()
			{
				((ReportListScreen)ActiveScreen).NavigateToReport(TagCategory.Payee, TagCategory.Expense);
			}
			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Expenses by Payee");
			}
		}
		private class MenuActionIncomesPayeeReport: IActionObjet
		{
			public void DoAction()
			{
				((ReportListScreen)ActiveScreen).NavigateToReport(TagCategory.Payee, TagCategory.Income);
			}
			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Incomes by Payee");
			}
		}
		private class MenuActionExpensesCustomTagsReport: IActionObjet
		{
			public void DoAction()
			{
				((ReportListScreen)ActiveScreen).NavigateToReport(TagCategory.Item, TagCategory.Expense);
			}
			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Expenses by Tag");
			}
		}
		private class MenuActionIncomesCustomTagsReport: IActionObjet
		{
			public void DoAction()
			{
				((ReportListScreen)ActiveScreen).NavigateToReport(TagCategory.Item, TagCategory.Income);
			}
			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Incomes by Tag");
			}
		}		
	}
}
