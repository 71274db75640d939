/*
 * Edits one budget kept in the shared screen context and shows its settings as rows in a scroll
 * list. Each row object builds its label from the active screen's budget on demand. Clicking a row
 * runs that row's own action: toggle a flag, navigate to an editor screen, or fetch tags first.
 * Name, balance and filter rows leave a parameter and their class name in the context before
 * leaving. When the screen returns, Init applies the editor's result by that class name and
 * rebuilds the rows. Save writes the budget through storage asynchronously and goes to the budget
 * view only on success.
 */
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;
using System;
using System.Collections;

namespace LanraNia.Expenses.GUIScreens
{
    public sealed class BudgetEditScreen : BaseScreen, IScreen
    {
        public const string BUDGET_EDIT_SCREEN_ID = "BudgetEdit";

        /// <summary>
        /// The same object is stored in the context, so edits made before navigating to an editor
        /// screen survive until this screen is built again.
        /// </summary>
        private Budget m_budget;
        private ScrollList m_tagListCtrl;
        private ControlBuilder m_builder;

        public BudgetEditScreen(IForm _form, IBusinessLogicProvider _business)
            : base(_form, _business)
        {
            // Reusing the context's budget keeps earlier edits when this screen is recreated after
            // an editor screen; otherwise a new budget with dates set from now is created and
            // stored back.
            m_budget = Context[CONTEXT_KEY_OBJECT_TO_EDIT] as Budget;
            if (m_budget == null)
            {
                m_budget = new Budget();
                m_budget.SetDates(DateTime.Now);
                Context[CONTEXT_KEY_OBJECT_TO_EDIT] = m_budget;
            }
        }

        public string ID { get { return BUDGET_EDIT_SCREEN_ID; } }

        #region Construct

        /// <summary>
        /// Reaches the budget by casting BaseScreen.ActiveScreen, so it works only while this
        /// screen is the active one.
        /// </summary>
        private class BudgetItemName : IActionObjet
        {
            public void DoAction()
            {
                BaseScreen.ActiveScreen.Context["popup_parameter"] = ((BudgetEditScreen)ActiveScreen).m_budget.Name;
                // The class name is the callback key that ApplyPopupResult switches on, so
                // renaming this class breaks the mapping.
                BaseScreen.ActiveScreen.Context["popup_result_callback"] = this.GetType().Name;
                BaseScreen.ActiveScreen.Navigate("EditName", BaseScreen.ActiveScreen.GetLocalizedString("budget name"));
            }

            public override string ToString()
            {
                // An empty name shows a prompt instead of the "Budget name: " prefix with nothing
                // after it.
                if (((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.Name == String.Empty)
                    return BaseScreen.ActiveScreen.GetLocalizedString("set budget name");
                else
                    return BaseScreen.ActiveScreen.GetLocalizedString("Budget name: ") + ((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.Name;
            }
        }

        private class BudgetItemBalance : IActionObjet
        {
            public void DoAction()
            {
                // The current balance is the editor's starting value; ApplyPopupResult casts the
                // result back to CurrencySum.
                BaseScreen.ActiveScreen.Context["popup_parameter"] = ((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.LowestBalance;
                BaseScreen.ActiveScreen.Context["popup_result_callback"] = this.GetType().Name;
                BaseScreen.ActiveScreen.Navigate("EditSum", BaseScreen.ActiveScreen.GetLocalizedString("balance above"));
            }

            public override string ToString()
            {
                return BaseScreen.ActiveScreen.GetLocalizedString("Balance must be above: ") + ((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.LowestBalance.ToString();
            }
        }

        private class BudgetItemPeriod : IActionObjet
        {
            public void DoAction()
            {
                // No parameter or callback key is set here, so ApplyPopupResult has no case for
                // this row.
                BaseScreen.ActiveScreen.Navigate("EditPeriod");
            }

            public override string ToString()
            {
                // A null Period shows the fixed start and end dates; a set Period shows its window
                // kind.
                if (((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.Period == null)
                    return BaseScreen.ActiveScreen.GetLocalizedString("Period: ") + ((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.StartDate.ToString("d", DatePicker.s_format) + " - " + ((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.EndDate.ToString("d", DatePicker.s_format);
                            
                Type type = ((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.Period.GetType();

                // Daily, weekly and monthly windows get localized words; any other window type
                // shows its raw type name.
                if (type.Equals(typeof(DailyWindow)))
                    return BaseScreen.ActiveScreen.GetLocalizedString("Period: ") + BaseScreen.ActiveScreen.GetLocalizedString("daily");
                else if (type.Equals(typeof(WeeklyWindow)))
                    return BaseScreen.ActiveScreen.GetLocalizedString("Period: ") + BaseScreen.ActiveScreen.GetLocalizedString("weekly");
                else if (type.Equals(typeof(MonthlyWindow)))
                    return BaseScreen.ActiveScreen.GetLocalizedString("Period: ") + BaseScreen.ActiveScreen.GetLocalizedString("monthly");
                else
                    return BaseScreen.ActiveScreen.GetLocalizedString("Period: ") + type.Name;
            }
        }


        private class BudgetItemIncludeScheduled : IActionObjet
        {
            public void DoAction()
            {
                BudgetEditScreen scr = (BudgetEditScreen)BaseScreen.ActiveScreen;
                
                // Toggled in place without an editor screen.
                scr.m_budget.IncludesScheduledTrans = !scr.m_budget.IncludesScheduledTrans;
                // Re-initialising the list makes the row's ToString text show the new value.
                scr.m_tagListCtrl.Init(scr.m_tagListCtrl.List.Count);
            }

            public override string ToString()
            {
                return BaseScreen.ActiveScreen.GetLocalizedString("Include scheduled transactions: ")
                    + BaseScreen.ActiveScreen.GetLocalizedString(((BudgetEditScreen)BaseScreen.ActiveScreen).m_budget.IncludesScheduledTrans? "yes" : "no");
            }
        }

        /// <summary>
        /// Called back by ScrollList.CreateControls for each entry control, which is why m_builder
        /// must be set before that call.
        /// </summary>
        private IBusinessControl CreateListItem(ControlConfig _config)
        {
            LabelButton lb = m_builder.CreateFuncButton(_config);
            lb.ContentAlignment = ContentAlignment.MiddleLeft;
            return lb;
        }

        public void Construct(ScreenConfig _config, ControlBuilder _builder)
        {
            // Stored first because CreateListItem, used in CreateControls below, reads it.
            m_builder = _builder;

            LabelButton lbSave = _builder.CreateNavButton(_config.GetControlConfig("Save budget"));
            lbSave.Label = GetLocalizedString("Save budget");
            lbSave.OnClick += new OnControlEvent(applyButtonClick);
            ChildControls.Add(lbSave);

            LabelButton lbApprox = _builder.CreateNavButton(_config.GetControlConfig("X"));
            lbApprox.Label = GetLocalizedString("X");
            lbApprox.OnClick += new OnControlEvent(cancelButtonClick);
            ChildControls.Add(lbApprox);

            ScrollList tagListCtrl = _builder.CreateScrollList(_config.GetControlConfig("filter_list"));
            // Entry controls come from the "filter_entry" config through CreateListItem, so every
            // row is a left-aligned function button.
            tagListCtrl.CreateControls(_config.GetControlConfig("filter_entry"), new ScrollList.CreateControl(CreateListItem));
            tagListCtrl.OnSelectionChanged += new OnControlEvent(tagListCtrl_ItemClicked);
            // Both events run the same handler, so a row acts when first selected and again when
            // its selected entry is clicked.
            tagListCtrl.OnSelectedClick += new OnControlEvent(tagListCtrl_ItemClicked);
            ChildControls.Add(tagListCtrl);
            m_tagListCtrl = tagListCtrl;

            ScrollButton btnUp = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
            // Up scrolls in the negative direction and down in the positive one, each with a small
            // and a big step.
            btnUp.OnSmallChange += new OnControlEvent(tagListCtrl.OnSmallNegative);
            btnUp.OnBigChange += new OnControlEvent(tagListCtrl.OnBigNegative);
            ChildControls.Add(btnUp);

            ScrollButton btnDown = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
            btnDown.OnSmallChange += new OnControlEvent(tagListCtrl.OnSmallPositive);
            btnDown.OnBigChange += new OnControlEvent(tagListCtrl.OnBigPositive);
            ChildControls.Add(btnDown);

            SetTitle(GetLocalizedString("edit budget"));
        }
        #endregion

        private void tagListCtrl_ItemClicked(IControl _sender)
        {
            object objClicked = m_tagListCtrl.SelectedObject;
            // Rows that are not IActionObjet are ignored.
            if (objClicked is IActionObjet)
                ((IActionObjet)objClicked).DoAction();
        }

        #region FilterItemExpenseList

        private class FilterItemExpenseList : IActionObjet, ICheckedObject
        {
            /// <summary>
            /// Holds the budget's ID list as passed in; Checked and ToString read its current
            /// count.
            /// </summary>
            ArrayList m_IDs;
            BaseScreen m_scr;
            GetTagsResult m_callback;

            public FilterItemExpenseList(ArrayList _ids, BaseScreen _scr, GetTagsResult _callb)
            {
                m_IDs = _ids;
                m_scr = _scr;
                m_callback = _callb;
            }

            public void DoAction()
            {
                // The class name and current IDs are left in the context for the checked list
                // editor; EditIDsList runs when the tags arrive.
                m_scr.Context["popup_result_callback"] = this.GetType().Name;
                m_scr.Context["popup_parameter"] = m_IDs;
                ((ITagStorage)m_scr.m_businessLogic).GetAllTags(new TagCategory[] { TagCategory.Expense, TagCategory.Incomes, TagCategory.Scheduled }, m_callback);
            }

            /// <summary>
            /// Checked is true when at least one ID is chosen; the empty setter ignores writes, so
            /// the state always follows the list.
            /// </summary>
            public bool Checked
            {
                get
                {
                    return m_IDs.Count > 0;
                }
                set { }
            }

            public override string ToString()
            {
                    // An empty list reads as "any"; otherwise the count is appended, for example
                    // three IDs give "Income and Expenses:3".
                    if (m_IDs.Count == 0)
                        return m_scr.GetLocalizedString("Incomes and Expenses: any");
                    else
                        return m_scr.GetLocalizedString("Income and Expenses:") + m_IDs.Count.ToString();
            }
        }

        #endregion

        private void cancelButtonClick(IControl _sender)
        {
            // Removing the budget from the context makes the next visit start a new budget,
            // discarding these edits.
            ClearContext();
            NavigateBack();
        }

        private void applyButtonClick(IControl _sender)
        {
            ((ITransactionStorage)m_businessLogic).SaveBudget(m_budget, new OperationResult(SaveBudget));
        }

        private void SaveBudget(string _errorMessage, object _filter)
        {
            // The save result can arrive after the screen is disposed, so it is dropped then.
            if (m_disposed)
                return;

            // On a storage error the screen stays open with the edits kept and shows the message.
            if (_errorMessage != null && _errorMessage.Length > 0)
            {
                ShowError(GetLocalizedString(_errorMessage));
                return;
            }

            // Cleared so the next edit screen does not reopen the saved budget.
            ClearContext();
            Navigate("BudgetView");
        }

        public void Init()
        {
            // The result must be applied first: the filter rows capture the budget's ID lists when
            // built, so binding first would show the old lists.
            ApplyPopupResult();
            BindBudget();
        }

        private void ApplyPopupResult()
        {
            // Both the result and the callback key must be present; otherwise nothing is applied
            // or cleared.
            if ((Context[CONTEXT_KEY_RESULT] != null) && (Context[CONTEXT_KEY_RESULT_CALLBACK] != null))
            {
                // A key with no matching case leaves the budget unchanged, but the result is still
                // cleared below.
                switch (Context[CONTEXT_KEY_RESULT_CALLBACK].ToString())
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
                    case "FilterItemCustomList":
                        m_budget.CustomIDs = (ArrayList)Context[CONTEXT_KEY_RESULT];
                        break;
                }

                // Clearing both keys stops the same result from being applied again on a later
                // Init.
                Context[CONTEXT_KEY_RESULT] = null;
                Context[CONTEXT_KEY_RESULT_CALLBACK] = null;
            }
        }

        private void BindBudget()
        {
            // A fresh list is built on every Init, so row labels and filter lists always reflect
            // the current budget.
            ArrayList items = new ArrayList();

            items.Add(new BudgetItemName());
            items.Add(new BudgetItemBalance());
            items.Add(new BudgetItemPeriod());

            // One delegate serves all four filter rows; each row tells its result apart by the
            // callback key it stores.
            GetTagsResult callb = new GetTagsResult(EditIDsList);

            items.Add(new FilterItemCounterpartyList(m_budget.CounterpartIDs, this, callb));
            items.Add(new FilterItemExpenseList(m_budget.ExpenseIDs, this, callb));
            items.Add(new FilterItemAccountList(m_budget.AccountIDs, this, callb));
            items.Add(new FilterItemCustomList(m_budget.CustomIDs, this, callb));
            items.Add(new BudgetItemIncludeScheduled());

            m_tagListCtrl.List = items;

            // Rows start from the first entry again after each rebuild.
            m_tagListCtrl.Init(0);
        }

        private void ClearContext()
        {
            Context[CONTEXT_KEY_OBJECT_TO_EDIT] = null;
        }

        protected override void ScreenDispose()
        {
        }

        /// <summary>
        /// Called when the tag lookup finishes; the filter row has already put its parameter and
        /// callback key into the context.
        /// </summary>
        public void EditIDsList(TagCollection _result)
        {
            // The tag lookup can finish after the screen is disposed, so the result is ignored
            // then.
            if (m_disposed)
                return;

            // Puts the fetched tags in the context and opens the checked tag list to edit the
            // chosen IDs.
            Context[CONTEXT_KEY_TAG_COLLECTION] = _result;
            Navigate("CheckedTagList");
        }
    }
}
