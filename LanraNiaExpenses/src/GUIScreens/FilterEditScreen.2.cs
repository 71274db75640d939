/*
 * Lets the user edit a transaction list filter through a list of action rows, each of which opens
 * an editor screen for one field and shows that field's current value. The filter is kept in the
 * context under the object-to-edit key, so it persists across the editors and is cleared only on
 * cancel or apply. Each row's DoAction stores the current value under "popup_parameter" and its
 * own class name under "popup_result_callback", then navigates to an editor; tag and currency rows
 * first fetch their collection from the business logic, and EditIDsList opens CheckListIDsScreen
 * with it. When the screen is shown again, Init writes the returned result into the filter by that
 * class name and rebuilds the rows. Apply saves the filter asynchronously and, once saved,
 * navigates on with it.
 */
using System;
using System.Collections;

using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class FilterEditScreen : BaseScreen, IScreen
	{
		#region Constants
		public const string FILTER_EDIT_SCREEN_ID = "FilterEdit";
		#endregion

		#region Members
		private TransactionListFilter m_filter;
		private ScrollList m_tagListCtrl;
		private ControlBuilder m_builder;
		#endregion

		#region Initialization
		public FilterEditScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
		{
			// Reusing the context's filter keeps edits made before an editor opened; when none is
			// there a new filter is created and stored so the editors and later returns share it.
			m_filter = Context[CONTEXT_KEY_OBJECT_TO_EDIT] as TransactionListFilter;
			if(m_filter == null)
			{
				m_filter = new TransactionListFilter();
				Context[CONTEXT_KEY_OBJECT_TO_EDIT] = m_filter;
			}
		}//constructor
		#endregion

		#region IScreen Members
		public string ID
		{
			get { return FILTER_EDIT_SCREEN_ID; }
		}//ID

		private IBusinessControl CreateListItem(ControlConfig _config)
		{
			LabelButton button = m_builder.CreateFuncButton(_config);
			// Rows show text aligned left; their text comes from each action object's ToString.
			button.ContentAlignment = ContentAlignment.MiddleLeft;
			return button;
		}//CreateListItem

		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;
			LabelButton applyButton = _builder.CreateNavButton(_config.GetControlConfig("Apply filter"));
			applyButton.Label = GetLocalizedString("Apply filter");
			applyButton.OnClick +=new OnControlEvent(applyButtonClick);
			ChildControls.Add(applyButton);
			LabelButton cancelButton = _builder.CreateNavButton(_config.GetControlConfig("X"));
			cancelButton.Label = GetLocalizedString("X");
			cancelButton.OnClick +=new OnControlEvent(cancelButtonClick);
			ChildControls.Add(cancelButton);
			ScrollList tagListCtrl = _builder.CreateScrollList(_config.GetControlConfig("filter_list"));
			tagListCtrl.CreateControls(_config.GetControlConfig("filter_entry"), 
				new ScrollList.CreateControl(CreateListItem));
			// Selection change and a click on the selected row both run the row's action.
			tagListCtrl.OnSelectionChanged  +=new OnControlEvent(tagListCtrl_ItemClicked);
			tagListCtrl.OnSelectedClick  +=new OnControlEvent(tagListCtrl_ItemClicked);
			ChildControls.Add(tagListCtrl);
			this.m_tagListCtrl = tagListCtrl;
			ScrollButton upButton = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			upButton.OnSmallChange +=new OnControlEvent(tagListCtrl.OnSmallNegative);
			upButton.OnBigChange +=new OnControlEvent(tagListCtrl.OnBigNegative);
			ChildControls.Add(upButton);
			ScrollButton downButton = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			downButton.OnSmallChange +=new OnControlEvent(tagListCtrl.OnSmallPositive);
			downButton.OnBigChange +=new OnControlEvent(tagListCtrl.OnBigPositive);
			ChildControls.Add(downButton);
			SetTitle(GetLocalizedString("edit filter"));
		}//Construct

		#endregion

		#region Actions

		private void tagListCtrl_ItemClicked(IControl _sender)
		{
			object selectedItem = m_tagListCtrl.SelectedObject;
			if(selectedItem is IActionObjet)
				(selectedItem as IActionObjet).DoAction();
		}//tagListCtrl_ItemClicked

		private void cancelButtonClick(IControl _sender)
		{
			// Removing the edited filter means the next time this screen opens, its constructor
			// starts from a new filter.
			ClearContext();
			NavigateBack();
		}//cancelButtonClick

		private void applyButtonClick(IControl _sender)
		{
			// ApplyFilter runs when saving finishes; it is passed the filter object that is then
			// stored in the context.
			m_businessLogic.SaveFilter(m_filter, new OperationResult(ApplyFilter));
		}//applyButtonClick

		private void ApplyFilter(string _errorMessage, object _filter)
		{
			// The save callback can arrive after the screen has been disposed, in which case it
			// must not touch the context or navigate.
			if(m_disposed)
				return;
			ClearContext();
			Context[CONTEXT_KEY_FILTER] = _filter;
			string navigateTo = Context[CONTEXT_KEY_NAVIGATE_TO] as string;
			// A target stored under the navigate-to key takes precedence; without one the screen
			// goes to "GeneralView".
			if(navigateTo != null)
				NavigateLocal(navigateTo);
			else
				Navigate("GeneralView");
		}//ApplyFilter

		public void Init()
		{
			// The result must be applied before the rows are rebuilt so they display the updated
			// filter values.
			ApplyPopupResult();
			BindFilter();
		}//Init

		private void ApplyPopupResult()
		{
			// A result is applied only when both the result and the callback name are present, and
			// both are cleared afterwards so the same result is not applied again on a later Init.
			if(Context[CONTEXT_KEY_RESULT] != null && Context[CONTEXT_KEY_RESULT_CALLBACK] != null)
			{
				string methodName = Context[CONTEXT_KEY_RESULT_CALLBACK].ToString();
				// Each case label must equal GetType().Name of the row class that opened the
				// editor, so renaming a row class breaks its result mapping; an unknown name is
				// cleared without changing the filter.
				switch(methodName)
				{
					case "FilterItemName":		// Name
						m_filter.Name = (string)Context[CONTEXT_KEY_RESULT];
						break;
					case "FilterItemStartDate":		// Start date
						m_filter.StartDate = (DateTime)Context[CONTEXT_KEY_RESULT];
						break;
					case "FilterItemEndDate":		// End date
						m_filter.EndDate = (DateTime)Context[CONTEXT_KEY_RESULT];
						break;
					case "FilterItemSumAbove":		// Sum above
						// Sum editors return a CurrencySum, and only its Sum amount is kept in the
						// filter.
						m_filter.SumAbove = ((CurrencySum)Context[CONTEXT_KEY_RESULT]).Sum;
						break;
					case "FilterItemSumBelow":		// Sum below
						m_filter.SumBelow = ((CurrencySum)Context[CONTEXT_KEY_RESULT]).Sum;
						break;
					case "FilterItemCounterpartyList":		// Counterparties
						m_filter.CounterpartIDs = (ArrayList)Context[CONTEXT_KEY_RESULT];
						break;
					case "FilterItemExpenseList":		// Expenses
						m_filter.ExpenseIDs = (ArrayList)Context[CONTEXT_KEY_RESULT];
						break;
					case "FilterItemAccountList":		// Accounts
						m_filter.AccountIDs = (ArrayList)Context[CONTEXT_KEY_RESULT];
						break;
					case "FilterItemCustomList":		// Customs
						m_filter.CustomIDs = (ArrayList)Context[CONTEXT_KEY_RESULT];
						break;
					case "FilterItemCurrencyList":		// Currencies
						m_filter.CurrencyIDs = (ArrayList)Context[CONTEXT_KEY_RESULT];
						break;
				}//switch
				Context[CONTEXT_KEY_RESULT] = null;
				Context[CONTEXT_KEY_RESULT_CALLBACK] = null;
			}//if
		}//ApplyPopupResult

		private void BindFilter()
		{
			ArrayList list = new ArrayList();
			list.Add(new FilterItemName());
			list.Add(new FilterItemStartDate());
			list.Add(new FilterItemEndDate());
			// One delegate serves every tag row; the TagCollection overload of EditIDsList is
			// chosen because it matches GetTagsResult.
			GetTagsResult callback = new GetTagsResult(EditIDsList);
			// Tag rows receive the filter's current ID lists at build time; since BindFilter runs
			// on each Init, they always wrap the lists present after the latest result.
			list.Add(new FilterItemCounterpartyList(m_filter.CounterpartIDs, this, callback));
			list.Add(new FilterItemExpenseList(m_filter.ExpenseIDs, this, callback));
			list.Add(new FilterItemAccountList(m_filter.AccountIDs, this, callback));
			list.Add(new FilterItemCustomList(m_filter.CustomIDs, this, callback));
			list.Add(new FilterItemCurrencyList());
			list.Add(new FilterItemSumAbove());
			list.Add(new FilterItemSumBelow());
			m_tagListCtrl.List=list;
			m_tagListCtrl.Init(0);
		}//BindFilter

		private void ClearContext()
		{
			Context[CONTEXT_KEY_OBJECT_TO_EDIT] = null;
		}//ClearContext
		#endregion

		protected override void ScreenDispose()
		{
			//Does nothing
		}//ScreenDispose

		#region Screen Results
		public void EditIDsList(TagCollection 	_result)
		{
			if(m_disposed)
				return;
			Context[CONTEXT_KEY_TAG_COLLECTION] = _result;
			Navigate(CheckListIDsScreen.CHECKLIST_EDIT_SCREEN_ID);
		}//EditIDsList

		public void EditIDsList(CurrencyCollection 	_result)
		{
			if(m_disposed)
				return;
			Context[CONTEXT_KEY_TAG_COLLECTION] = _result;
			Navigate(CheckListIDsScreen.CHECKLIST_EDIT_SCREEN_ID);
		}//EditIDsList
		#endregion

		#region Action objects
		private class FilterItemName : IActionObjet, ICheckedObject
		{
			public void DoAction()
			{
				// Row objects locate the screen through BaseScreen.ActiveScreen, so they assume
				// this screen is the active one when they are clicked or drawn.
				FilterEditScreen scr = BaseScreen.ActiveScreen as FilterEditScreen;
				BaseScreen.ActiveScreen.Context["popup_parameter"] = scr.m_filter.Name;
				BaseScreen.ActiveScreen.Context["popup_result_callback"] = GetType().Name;
				BaseScreen.ActiveScreen.Navigate("EditName", 
					BaseScreen.ActiveScreen.GetLocalizedString("filter name"));
			}//DoAction

			/// <summary>
			/// The setter is empty because the check mark is not stored on the row; here it always
			/// reads false.
			/// </summary>
			public bool Checked { get{return false;} set {} }

			public override string ToString ()
			{
				FilterEditScreen scr = BaseScreen.ActiveScreen as FilterEditScreen;
				if(scr.m_filter.Name == string.Empty)
					return BaseScreen.ActiveScreen.GetLocalizedString("set filter name");
				else
					return BaseScreen.ActiveScreen.GetLocalizedString("Filter name: ")  + scr.m_filter.Name;
			}//ToString
		}//FilterItemName

		private class FilterItemStartDate : IActionObjet, ICheckedObject
		{
			public void DoAction()
			{
				FilterEditScreen scr = BaseScreen.ActiveScreen as FilterEditScreen;
				// DateTime.MinValue means no start date; in that case the editor is offered today
				// at 00:00:00 instead.
				if(scr.m_filter.StartDate == DateTime.MinValue)
				{
					DateTime today = DateTime.Now;
					BaseScreen.ActiveScreen.Context["popup_parameter"] = 
						new DateTime(today.Year, today.Month, today.Day, 0, 0, 0);
				}
				else
					BaseScreen.ActiveScreen.Context["popup_parameter"] = scr.m_filter.StartDate;
				BaseScreen.ActiveScreen.Context["popup_result_callback"] = GetType().Name;
				BaseScreen.ActiveScreen.Navigate("EditDate", 
					BaseScreen.ActiveScreen.GetLocalizedString("start date"));
			}//DoAction

			/// <summary>
			/// Shown as checked exactly when a start date is set; assignments to Checked are
			/// ignored.
			/// </summary>
			public bool Checked { get{return ((BaseScreen.ActiveScreen as FilterEditScreen).m_filter.StartDate != DateTime.MinValue);} set {} }

			public override string ToString ()
			{
				FilterEditScreen scr = BaseScreen.ActiveScreen as FilterEditScreen;
				if(scr.m_filter.StartDate == DateTime.MinValue)
					return BaseScreen.ActiveScreen.GetLocalizedString("Start date: not set");
				else
					return BaseScreen.ActiveScreen.GetLocalizedString("Start date: ") + scr.m_filter.StartDate.ToString();
			}//ToString
		}//FilterItemStartDate

		private class FilterItemEndDate : IActionObjet, ICheckedObject
		{
			public void DoAction()
			{
				FilterEditScreen scr = BaseScreen.ActiveScreen as FilterEditScreen;
				// DateTime.MaxValue means no end date; in that case the editor is offered today at
				// 23:59:00, for example the 5th at 23:59 when opened on the 5th.
				if(scr.m_filter.EndDate == DateTime.MaxValue)
				{
					DateTime today = DateTime.Now;
					BaseScreen.ActiveScreen.Context["popup_parameter"] = 
						new DateTime(today.Year, today.Month, today.Day, 23, 59, 0);
				}
				else
					BaseScreen.ActiveScreen.Context["popup_parameter"] = scr.m_filter.EndDate;
				BaseScreen.ActiveScreen.Context["popup_result_callback"] = GetType().Name;
				BaseScreen.ActiveScreen.Navigate("EditDate", 
					BaseScreen.ActiveScreen.GetLocalizedString("end date"));
			}//DoAction

			public bool Checked { get{return ((BaseScreen.ActiveScreen as FilterEditScreen).m_filter.EndDate != DateTime.MaxValue);} set {} }

			public override string ToString ()
			{
				FilterEditScreen scr = BaseScreen.ActiveScreen as FilterEditScreen;
				if(scr.m_filter.EndDate == DateTime.MaxValue)
					return BaseScreen.ActiveScreen.GetLocalizedString("End date: not set");
				else
					return BaseScreen.ActiveScreen.GetLocalizedString("End date: ") + scr.m_filter.EndDate.ToString();
			}//ToString
		}//FilterItemEndDate

		private class FilterItemCurrencyList : IActionObjet, ICheckedObject
		{
			public void DoAction()
			{
				FilterEditScreen scr = BaseScreen.ActiveScreen as FilterEditScreen;
				scr.Context["popup_result_callback"] = GetType().Name;
				// Stores the filter's own currency ID list, which CheckListIDsScreen reads as the
				// IDs to pre-check.
				scr.Context["popup_parameter"] = scr.m_filter.CurrencyIDs;
				// Navigation happens only once the currencies arrive, through the
				// CurrencyCollection overload of EditIDsList.
				scr.m_businessLogic.GetCurrencies(new GetCurrenciesResult(scr.EditIDsList));
			}//DoAction

			/// <summary>
			/// An empty currency list means any currency is allowed and the row reads as unchecked.
			/// </summary>
			public bool Checked { get{return ((BaseScreen.ActiveScreen as FilterEditScreen).m_filter.CurrencyIDs.Count > 0);} set {} }

			public override string ToString ()
			{
				FilterEditScreen scr = BaseScreen.ActiveScreen as FilterEditScreen;
				if(scr.m_filter.CurrencyIDs.Count == 0)
					return BaseScreen.ActiveScreen.GetLocalizedString("Currencies: any");
				else
					return BaseScreen.ActiveScreen.GetLocalizedString("Currencies:" + scr.m_filter.CurrencyIDs.Count);
			}//ToString
		}//FilterItemCurrencyList

		private class FilterItemSumAbove : IActionObjet, ICheckedObject
		{
			public void DoAction()
			{
				FilterEditScreen scr = BaseScreen.ActiveScreen as FilterEditScreen;
				// -1 marks an unset lower amount; the editor then gets 0, otherwise a CurrencySum
				// with no currency and the stored amount.
				if(scr.m_filter.SumAbove == -1m)
					BaseScreen.ActiveScreen.Context["popup_parameter"] = 0m;
				else
					BaseScreen.ActiveScreen.Context["popup_parameter"] = 
						new CurrencySum(null, scr.m_filter.SumAbove);
				BaseScreen.ActiveScreen.Context["popup_result_callback"] = GetType().Name;
				BaseScreen.ActiveScreen.Navigate("EditSum", 
					BaseScreen.ActiveScreen.GetLocalizedString("amount above"));
			}//DoAction

			public bool Checked { get{return ((BaseScreen.ActiveScreen as FilterEditScreen).m_filter.SumAbove > -1m);} set {} }

			public override string ToString ()
			{
				FilterEditScreen scr = BaseScreen.ActiveScreen as FilterEditScreen;
				if(scr.m_filter.SumAbove == -1m)
					return BaseScreen.ActiveScreen.GetLocalizedString("Amount above: not set");
				else
					return BaseScreen.ActiveScreen.GetLocalizedString("Amount above: ") + scr.m_filter.SumAbove.ToString();
			}//ToString
		}//FilterItemSumAbove

		private class FilterItemSumBelow : IActionObjet, ICheckedObject
		{
			public void DoAction()
			{
				FilterEditScreen scr = BaseScreen.ActiveScreen as FilterEditScreen;
				// Same -1 convention as SumAbove: an unset upper amount starts the editor at 0.
				if(scr.m_filter.SumBelow == -1m)
					BaseScreen.ActiveScreen.Context["popup_parameter"] = 0m;
				else
					BaseScreen.ActiveScreen.Context["popup_parameter"] = 
						new CurrencySum(null, scr.m_filter.SumBelow);
				BaseScreen.ActiveScreen.Context["popup_result_callback"] = GetType().Name;
				BaseScreen.ActiveScreen.Navigate("EditSum", 
					BaseScreen.ActiveScreen.GetLocalizedString("amount below"));
			}//DoAction

			public bool Checked { get{return ((BaseScreen.ActiveScreen as FilterEditScreen).m_filter.SumBelow > -1m);} set {} }

			public override string ToString ()
			{
				FilterEditScreen scr = BaseScreen.ActiveScreen as FilterEditScreen;
				if(scr.m_filter.SumBelow == -1m)
					return BaseScreen.ActiveScreen.GetLocalizedString("Amount below: not set");
				else
					return BaseScreen.ActiveScreen.GetLocalizedString("Amount below: ") + scr.m_filter.SumBelow.ToString();
			}//ToString
		}//FilterItemSumBelow

		private class FilterItemExpenseList : IActionObjet, ICheckedObject
		{
			private ArrayList m_IDs;
			private BaseScreen m_scr;
			private GetTagsResult m_callback;

			public FilterItemExpenseList(ArrayList _ids, BaseScreen _scr, GetTagsResult _callb)
			{
				m_IDs = _ids;
				m_scr = _scr;
				m_callback = _callb;
			}//constructor

			public void DoAction()
			{
				// The class name is used as the callback name that ApplyPopupResult switches on.
				m_scr.Context["popup_result_callback"] = GetType().Name;
				m_scr.Context["popup_parameter"] = m_IDs;
				// Expense, income and transfer tags are fetched together, so one check list holds
				// all three categories; m_callback then navigates to the check list.
				m_scr.m_businessLogic.GetAllTags(
					new TagCategory[]{TagCategory.Expense, TagCategory.Income, TagCategory.Transfer}, 
					m_callback);
			}//DoAction

			public bool Checked { get{return (m_IDs.Count > 0);} set {} }

			public override string ToString ()
			{
				// An empty ID list means no restriction, so the row reads "any"; otherwise it
				// shows how many IDs are selected.
				if(m_IDs.Count == 0)
					return m_scr.GetLocalizedString("Incomes and Expenses: any");
				else
					return m_scr.GetLocalizedString("Income and Expenses:") + m_IDs.Count;
			}//ToString
		}//FilterItemExpenseList
		#endregion
	}//FilterEditScreen
}//LanraNia.Expenses.GUIScreens
