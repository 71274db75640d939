/*
 * Edits one Budget. The constructor takes the budget from the shared Context, or creates one dated
 * now and stores it back. Construct builds the save and cancel buttons and a scrollable list whose
 * rows are action objects, and Init fills that list. Each row's DoAction puts parameters in
 * Context and navigates to an editor screen. When this screen is initialised again,
 * ApplyPopupResult copies the editor's result into the budget before BindBudget rebuilds the rows.
 * Saving goes through the business logic asynchronously and returns to the budget list on success.
 */
using System;
using System.Collections;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
	/// <summary>
	/// Screens for creating a budget
	/// </summary>
	public sealed class BudgetEditScreen : BaseScreen, IScreen
	{
		#region Constants
		/// <summary>
		/// Returned by ID; BudgetListScreen navigates here with the same literal "BudgetEdit".
		/// </summary>
		public const string BUDGET_EDIT_SCREEN_ID = "BudgetEdit";
		#endregion

		#region Members
		/// <summary>
		/// The budget being edited; the same instance stays in Context under
		/// CONTEXT_KEY_OBJECT_TO_EDIT, and the nested row classes reach it through the active
		/// screen.
		/// </summary>
		private Budget m_budget;
		private ScrollList m_tagListCtrl;
		private ControlBuilder m_builder;
		#endregion

		#region Constructor
		public BudgetEditScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
		{
			// A budget a caller placed in Context is edited in place; null or any non-Budget value
			// gives a new budget instead.
			m_budget = Context[CONTEXT_KEY_OBJECT_TO_EDIT] as Budget;
			if(m_budget == null)
			{
				m_budget = new Budget();
				m_budget.SetDates(DateTime.Now);
				// Stored back so a later construction of this screen finds this budget rather than
				// creating another one.
				Context[CONTEXT_KEY_OBJECT_TO_EDIT] = m_budget;
			}
		}
		#endregion

		#region IScreen Members
		/// <summary>
		/// ID of the screen
		/// </summary>
		public string ID { get { return BUDGET_EDIT_SCREEN_ID; } }

		/// <summary>
		/// Action executed by list policy for each item
		/// </summary>
		/// <param name="_config">config file for individual item</param>
		/// <returns>item to bind</returns>
		private IBusinessControl CreateListItem(ControlConfig _config)
		{
			// The list control calls this through its CreateControl delegate to make its row
			// controls; rows are function buttons with left-aligned text.
			LabelButton btn = m_builder.CreateFuncButton(_config);
			btn.ContentAlignment = ContentAlignment.MiddleLeft;
			return btn;
		}

		/// <summary>
		/// Construct screen visually
		/// </summary>
		/// <param name="_config">construction information</param>
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			// Kept because CreateListItem needs the builder later, when the list creates its rows.
			m_builder = _builder;
			LabelButton applyButton = _builder.CreateNavButton(_config.GetControlConfig("Save budget"));
			applyButton.Label = GetLocalizedString("Save budget");
			applyButton.OnClick += new OnControlEvent(applyButtonClick);
			ChildControls.Add(applyButton);

			LabelButton cancelButton = _builder.CreateNavButton(_config.GetControlConfig("X"));
			cancelButton.Label = "X";
			cancelButton.OnClick += new OnControlEvent(cancelButtonClick);
			ChildControls.Add(cancelButton);
			
			ScrollList tagListCtrl = _builder.CreateScrollList(_config.GetControlConfig("filter_list"));
			tagListCtrl.CreateControls(_config.GetControlConfig("filter_entry"), new ScrollList.CreateControl(CreateListItem));
			tagListCtrl.OnSelectionChanged += new OnControlEvent(tagListCtrl_ItemClicked);
			// Both a new selection and a click on the already selected row run the row's action,
			// so tapping the same row again reopens its editor.
			tagListCtrl.OnSelectedClick += new OnControlEvent(tagListCtrl_ItemClicked);
			ChildControls.Add(tagListCtrl);
			m_tagListCtrl = tagListCtrl;

			ScrollButton scrollUp = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			// The up button scrolls the list backwards in small or big steps; the down button
			// below does the same forwards.
			scrollUp.OnSmallChange += new OnControlEvent(tagListCtrl.OnSmallNegative);
			scrollUp.OnBigChange += new OnControlEvent(tagListCtrl.OnBigNegative);
			ChildControls.Add(scrollUp);
			
			ScrollButton scrollDown = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			scrollDown.OnSmallChange += new OnControlEvent(tagListCtrl.OnSmallPositive);
			scrollDown.OnBigChange += new OnControlEvent(tagListCtrl.OnBigPositive);
			ChildControls.Add(scrollDown);
			
			SetTitle(GetLocalizedString("edit budget"));
		}

		/// <summary>
		/// Filter item was clicked
		/// </summary>
		private void tagListCtrl_ItemClicked(IControl _sender)
		{
			// Only rows implementing IActionObjet react; any other selected object, or none, is
			// ignored.
			object obj = m_tagListCtrl.SelectedObject;
			if(obj is IActionObjet)
			{
				((IActionObjet)obj).DoAction();
			}
		}

		/// <summary>
		/// Cancel budget editing
		/// </summary>
		private void cancelButtonClick(IControl _sender)
		{
			// Removing the budget from Context means the next visit to this screen starts with a
			// new budget rather than the abandoned edits.
			ClearContext();
			NavigateBack();
		}

		/// <summary>
		/// Save budget
		/// </summary>
		private void applyButtonClick(IControl _sender)
		{
			// The outcome arrives later in SaveBudget; until then the screen stays as it is.
			m_businessLogic.SaveBudget(m_budget, new OperationResult(SaveBudget));
		}

		/// <summary>
		/// Budget was saved, return to the budget list
		/// </summary>
		private void SaveBudget(string _errorMessage, object _filter)
		{
			// The save result can arrive after the screen has been disposed; it then returns
			// without touching Context or navigating.
			if(m_disposed) return;
			// A failed save keeps the budget and the screen so the edits are not lost.
			if(_errorMessage != null && _errorMessage.Length > 0)
			{
				ShowError(GetLocalizedString(_errorMessage));
				return;
			}
			// Only a successful save clears the budget from Context before going back to the
			// budget list.
			ClearContext();
			Navigate(BudgetListScreen.BUDGET_LIST_SCREEN_ID);
		}

		/// <summary>
		/// Init
		/// </summary>
		public void Init()
		{
			// Order matters: popup results must reach the budget before BindBudget builds rows
			// whose text and ID lists are read from it.
			ApplyPopupResult();
			BindBudget();
		}

		/// <summary>
		/// Apply results from popup
		/// </summary>
		private void ApplyPopupResult()
		{
			// Both the value and the name of the row that asked for it must be set; the row
			// classes store their own type name, so the names in the cases below must match those
			// class names.
			if(Context[CONTEXT_KEY_RESULT] != null && Context[CONTEXT_KEY_RESULT_CALLBACK] != null)
			{
				// A name matching no case leaves the budget unchanged, but the result is still
				// cleared below.
				switch(Context[CONTEXT_KEY_RESULT_CALLBACK].ToString())
				{
					case "BudgetItemName":
						m_budget.Name = (string)Context[CONTEXT_KEY_RESULT];
						break;
					case "BudgetItemBalance":
						m_budget.LowestBalance = (CurrencySum)Context[CONTEXT_KEY_RESULT];
						break;
					case "FilterItemCounterpartyList":
						m_budget.CounterpartIDs = (ArrayList)Context[CONTEXT_KEY_RESULT];
						break;
					case "FilterItemExpenseList":
						m_budget.ExpenseIDs = (ArrayList)Context[CONTEXT_KEY_RESULT];
						break;
					case "FilterItemAccountList":
						m_budget.AccountIDs = (ArrayList)Context[CONTEXT_KEY_RESULT];
						break;
				}
				// Cleared so the same result is not applied again on the next Init.
				Context[CONTEXT_KEY_RESULT] = null;
				Context[CONTEXT_KEY_RESULT_CALLBACK] = null;
			}
		}

		/// <summary>
		/// Create dynamic binding
		/// </summary>
		private void BindBudget()
		{
			// Rebuilt on each Init so the ID-list rows hold the budget's current lists; the order
			// of adds is the display order.
			ArrayList list = new ArrayList();
			list.Add(new BudgetItemName());
			list.Add(new BudgetItemBalance());
			list.Add(new BudgetItemPeriod());
			// One delegate is shared by the three ID-list rows; whichever row fires it,
			// EditIDsList opens the same tag picker.
			GetTagsResult result = new GetTagsResult(EditIDsList);
			list.Add(new FilterItemCounterpartyList(m_budget.CounterpartIDs, this, result));
			list.Add(new FilterItemExpenseList(m_budget.ExpenseIDs, this, result));
			list.Add(new FilterItemAccountList(m_budget.AccountIDs, this, result));
			// The custom row gets the whole budget and its own callback, EditCustom, which opens a
			// different picker.
			list.Add(new FilterItemCustomList(m_budget, this, new GetTagsResult(EditCustom)));
			list.Add(new BudgetItemIncludeScheduled());
			m_tagListCtrl.List = list;
			m_tagListCtrl.Init(0);
		}

		/// <summary>
		/// Edit custom fields
		/// </summary>
		private void EditCustom(TagCollection _result)
		{
			if(m_disposed) return;
			// The tags delivered by the business logic reach the picker screen through Context.
			Context[CONTEXT_KEY_TAG_COLLECTION] = _result;
			Navigate("CheckedCustomList");
		}

		/// <summary>
		/// Clear anything I've done to Context parameters
		/// </summary>
		private void ClearContext()
		{
			// Only the edited-object entry is removed; popup keys are cleared separately by
			// ApplyPopupResult.
			Context[CONTEXT_KEY_OBJECT_TO_EDIT] = null;
		}
		#endregion

		#region Overridden
		protected override void ScreenDispose()
		{
			// no explicit cleanup implementation
		}
		#endregion

		#region Callbacks
		/// <summary>
		/// Receives the tags fetched by GetAllTags; the requesting row has already put its type
		/// name and current IDs in Context.
		/// </summary>
		public void EditIDsList(TagCollection _result)
		{
			if(m_disposed) return;
			Context[CONTEXT_KEY_TAG_COLLECTION] = _result;
			Navigate("CheckedTagList");
		}
		#endregion

		#region Internal Classes
		/// <summary>
		/// Name row; like the other nested rows, it reaches the budget by casting
		/// BaseScreen.ActiveScreen to this class, so it only works while this screen is active.
		/// </summary>
		private class BudgetItemName : IActionObjet
		{
			#region IActionObjet Members
			public void DoAction()
			{
				// The current name becomes the editor's parameter and the type name
				// "BudgetItemName" the callback key that ApplyPopupResult matches.
				BaseScreen.ActiveScreen.Context["popup_parameter"] = ((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.Name;
				BaseScreen.ActiveScreen.Context["popup_result_callback"] = GetType().Name;
				BaseScreen.ActiveScreen.Navigate("EditName", BaseScreen.ActiveScreen.GetLocalizedString("budget name"));
			}

			public override string ToString()
			{
				// An empty name shows a prompt instead of a label with nothing after it.
				if(((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.Name == string.Empty)
					return BaseScreen.ActiveScreen.GetLocalizedString("set budget name");
				return BaseScreen.ActiveScreen.GetLocalizedString("Budget name: ") +
					((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.Name;
			}
			#endregion
		}

		private class BudgetItemBalance : IActionObjet
		{
			#region IActionObjet Members
			public void DoAction()
			{
				// The current lowest balance goes to the sum editor; the result comes back as a
				// CurrencySum under "BudgetItemBalance".
				BaseScreen.ActiveScreen.Context["popup_parameter"] = ((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.LowestBalance;
				BaseScreen.ActiveScreen.Context["popup_result_callback"] = GetType().Name;
				BaseScreen.ActiveScreen.Navigate("EditSum", BaseScreen.ActiveScreen.GetLocalizedString("balance above"));
			}

			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("Balance must be above: ") +
					((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.LowestBalance.ToString();
			}
			#endregion
		}

		private class BudgetItemPeriod : IActionObjet
		{
			#region IActionObjet Members
			public void DoAction()
			{
				// The period editor gets no parameter or callback name here, and ApplyPopupResult
				// has no case for it.
				BaseScreen.ActiveScreen.Navigate("EditPeriod");
			}

			public override string ToString()
			{
				// Without a period, the fixed start and end dates are shown in short date form as
				// "start - end".
				if(((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.Period == null)
				{
					return BaseScreen.ActiveScreen.GetLocalizedString("Period: ") +
						((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.StartDate.ToString("d", DatePicker.s_format) +
						" - " +
						((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.EndDate.ToString("d", DatePicker.s_format);
				}
				else
				{	// describe period
					// Types are compared exactly, so a subclass of these windows falls through to
					// showing its type name.
					Type t = ((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.Period.GetType();
					if(t.Equals(typeof(DailyWindow)))
						return BaseScreen.ActiveScreen.GetLocalizedString("Period: ") +
							BaseScreen.ActiveScreen.GetLocalizedString("daily");
					if(t.Equals(typeof(WeeklyWindow)))
						return BaseScreen.ActiveScreen.GetLocalizedString("Period: ") +
							BaseScreen.ActiveScreen.GetLocalizedString("weekly");
					if(t.Equals(typeof(MonthlyWindow)))
						return BaseScreen.ActiveScreen.GetLocalizedString("Period: ") +
							BaseScreen.ActiveScreen.GetLocalizedString("monthly");
					return BaseScreen.ActiveScreen.GetLocalizedString("Period: ") +
						((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.Period.GetType().Name;
				}
			}
			#endregion
		}

		private class BudgetItemIncludeScheduled : IActionObjet
		{
			#region IActionObjet Members
			public void DoAction()
			{
				BudgetEditScreen scr = (BudgetEditScreen) BaseScreen.ActiveScreen;
				// Toggled directly on the budget, with no editor screen.
				scr.m_budget.IncludesScheduledTrans = !scr.m_budget.IncludesScheduledTrans;
				// The list is re-initialised so the row text, taken from ToString, shows the new
				// yes or no.
				scr.m_tagListCtrl.Init(scr.m_tagListCtrl.List.Count);
			}

			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("Include scheduled transactions: ") +
					BaseScreen.ActiveScreen.GetLocalizedString(((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.IncludesScheduledTrans ? "yes" : "no");
			}
			#endregion
		}

		/// <summary>
		/// Row for expense, income and transfer tags; it holds the budget's own ID list given when
		/// BindBudget runs.
		/// </summary>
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
			}
			#region IActionObjet Members
			public void DoAction()
			{
				m_scr.Context["popup_result_callback"] = GetType().Name;
				m_scr.Context["popup_parameter"] = m_IDs;
				// Asks for all tags of the three categories; m_callback then receives them and
				// opens the picker.
				m_scr.m_businessLogic.GetAllTags(new TagCategory[3] {TagCategory.Expense, TagCategory.Income, TagCategory.Transfer}, m_callback);
			}
			#endregion

			#region ICheckedObject Members
			public bool Checked
			{
				// Checked means at least one ID is chosen; the setter ignores its value, since the
				// list changes only through the picker result.
				get { return m_IDs.Count > 0; }
				set { }
			}
			#endregion

			public override string ToString()
			{
				// No IDs means no restriction and shows "any"; otherwise the count is appended,
				// e.g. three IDs give the label followed by 3.
				if(m_IDs.Count == 0)
					return m_scr.GetLocalizedString("Incomes and Expenses: any");
				return m_scr.GetLocalizedString("Income and Expenses:") + m_IDs.Count.ToString();
			}
		}
		#endregion
	}
}
