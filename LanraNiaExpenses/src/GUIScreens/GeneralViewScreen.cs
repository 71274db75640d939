/*
 * Shows the transaction list, optionally narrowed by a filter taken from the shared Context, with
 * a colored running total and buttons for switching views, adding, editing and deleting entries.
 * Data arrives asynchronously: Init and later refreshes call the business logic, whose callbacks
 * bind results unless the screen has been disposed. A three-value state (Default, Selected,
 * Delete) decides which toolbar actions appear and what the apply and discard buttons do.
 * Navigation to editors passes the chosen entry through Context keys. Toolbar actions are nested
 * classes that cast ActiveScreen back to this screen to reach its private members.
 */
#region

using System;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.GUIScreens.BusinessControls;
using LanraNia.Expenses.Storage;
using Controls = LanraNia.Expenses.GUIEngine.Controls;

#endregion

namespace LanraNia.Expenses.GUIScreens
{
    public sealed class GeneralViewScreen : BaseScreen, IScreen
    {
        public const string GENERAL_SCREEN_ID = "GeneralView";
        /// <summary>
        /// Default shows the add button and budget toolbar; Selected shows edit, delete and cancel
        /// actions for one entry; Delete shows the yes/no confirmation.
        /// </summary>
        private enum State
        {
            Default,
            Selected,
            Delete
        }

        private GeneralViewScreen.State m_state = GeneralViewScreen.State.Default;

        private TransactionEntryCollection m_transactions;
        private CurrencySum m_balance;
        private Controls.StaticLabel m_balanceButton;

        private Controls.ScrollList m_transactionListCtrl;

        private LabelButton m_addNewBtn;
        private LabelButton m_applyBtn;
        private LabelButton m_discardBtn;

        /// <summary>
        /// When non-null, the add button becomes a "clear filter" button instead of creating a
        /// transaction.
        /// </summary>
        private ITransactionFilter m_filter = null;

        private ControlBuilder m_builder;

        /// <summary>
        /// History is cleared so this screen acts as a navigation root; the filter is read once
        /// here and later cleared both in the field and in Context.
        /// </summary>
        public GeneralViewScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
        {
            ClearNavigationHistory();
            m_filter = Context[CONTEXT_KEY_FILTER] as ITransactionFilter;
        }

        /// <summary>
        /// Callback for GetTransactions; it is dropped after disposal because the result can arrive
        /// after the screen is gone. It picks a starting row so the relevant entry sits on the last
        /// visible line: for example a match at index 10 with 5 visible rows gives 10 - 5 + 1 = 6,
        /// so rows 6 to 10 show. A match near the top can give a negative value, which is passed to
        /// Init unchanged.
        /// </summary>
        private void BindTransactions(TransactionEntryCollection _result, CurrencySum _sum)
        {
            if (m_disposed) return;
            m_balance = _sum;
            m_transactions = _result;
            m_transactionListCtrl.List = m_transactions.AsArray;
            // With no match or no selected entry, the row count is used as the start row.
            int visibleRow = m_transactionListCtrl.List.Count;
            TransactionEntry selectedTransaction = Context[CONTEXT_KEY_TRANSACTION] as TransactionEntry;
            // An entry stored in Context, by an edit or a delete callback, takes priority over the
            // date-based choice; the search runs from the end, so the last equal entry wins.
            if (selectedTransaction != null)
            {
                for (int i = m_transactionListCtrl.List.Count - 1; i >= 0; i--)
                {
                    if (m_transactionListCtrl.List[i].Equals(selectedTransaction))
                    {
                        visibleRow = i - m_transactionListCtrl.VisibleCount + 1;
                        break;
                    }
                }
            }
            else if (_result.SortOrder == TransactionSortOrder.DateASC)
            {
                DateTime nowDate = DateTime.Now;
                for (int i = m_transactionListCtrl.List.Count - 1; i >= 0; i--)
                {
                    if (((TransactionEntry) m_transactionListCtrl.List[i]).Date.Date.CompareTo(nowDate) <= 0)
                    {
                        visibleRow = i - m_transactionListCtrl.VisibleCount + 1;
                        break;
                    }
                }
            }
            m_transactionListCtrl.Init(visibleRow);

            // A negative total is drawn in red, zero or positive in the default color.
            m_balanceButton.SetColor(m_balance.Sum >= 0 ? SkinColor.Default : SkinColor.Red);
            m_balanceButton.Label = GetLocalizedString("Total: ") + m_balance;
        }

        private void GetTransactions()
        {
            m_businessLogic.GetTransactions(m_filter, BindTransactions);
        }

        public string ID
        {
            get { return GENERAL_SCREEN_ID; }
        }

        private IBusinessControl CreateListItem(ControlConfig _config)
        {
            return m_builder.CreateTransactionControl(_config);
        }

        /// <summary>
        /// Builds and wires every child control from named config entries; the order matters
        /// because DefaultAddButton reads m_builder and m_filter, and the toolbar slots exist only
        /// after CreateMainToolBar.
        /// </summary>
        public void Construct(ScreenConfig _config, ControlBuilder _builder)
        {
            m_builder = _builder;
            Controls.StaticLabel balanceBtn = _builder.CreateLabel(_config.GetControlConfig("balance"));
            ChildControls.Add(balanceBtn);
            m_balanceButton = balanceBtn;

            LabelButton summaryBtn = _builder.CreateNavButton(_config.GetControlConfig("summary"));
            summaryBtn.Label = GetLocalizedString("summary");
            summaryBtn.OnClick += balance_OnClick;
            ChildControls.Add(summaryBtn);
            
            LabelButton listBtn = _builder.CreateNavButton(_config.GetControlConfig("list"));
            listBtn.Label = GetLocalizedString("list");
            // The list button marks the current view, so it stays selected and sticky.
            listBtn.AlwaysSelected = listBtn.Selected = listBtn.Sticky = true;
            ChildControls.Add(listBtn);

            Controls.ScrollList transactionListCtrl = _builder.CreateScrollList(_config.GetControlConfig("transaction_list"));
            transactionListCtrl.CreateControls(_config.GetControlConfig("transaction_entry"), CreateListItem);
            transactionListCtrl.OnSelectionChanged += transactionListCtrl_OnSelectionChanged;
            transactionListCtrl.OnSelectedClick += transactionListCtrl_OnSelectedClick;
            ChildControls.Add(transactionListCtrl);
            m_transactionListCtrl = transactionListCtrl;

            Controls.ScrollButton scrollUpBtn = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
            scrollUpBtn.OnSmallChange += transactionListCtrl.OnSmallNegative;
            scrollUpBtn.OnBigChange += transactionListCtrl.OnBigNegative;
            ChildControls.Add(scrollUpBtn);

            Controls.ScrollButton scrollDownBtn = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
            scrollDownBtn.OnSmallChange += transactionListCtrl.OnSmallPositive;
            scrollDownBtn.OnBigChange += transactionListCtrl.OnBigPositive;
            ChildControls.Add(scrollDownBtn);

            // Scroll buttons are registered with the base screen as its main scroll controls.
            m_mainScrolls = new Controls.ScrollButton[2] {scrollUpBtn, scrollDownBtn};

            m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
            DefaultAddButton();
            m_addNewBtn.OnClick += NavigateAddTransaction;
            ChildControls.Add(m_addNewBtn);

            m_applyBtn = _builder.CreateNavButton(_config.GetControlConfig("apply"));
            // Apply and discard are hidden until AskDelete shows them for the delete confirmation.
            m_applyBtn.Visible = false;
            m_applyBtn.OnClick += m_applyBtn_OnClick;
            ChildControls.Add(m_applyBtn);

            m_discardBtn = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
            m_discardBtn.Visible = false;
            m_discardBtn.OnClick += m_discardBtn_OnClick;
            ChildControls.Add(m_discardBtn);
            // tool bar
            CreateMainToolBar(_config, _builder);
            ShowDefaultToolbar();
            // Slot 0 of the default toolbar holds the budget action; CancelEdit restores the same
            // arrangement.
            m_toolbarControls[0].Object = new ToolbarActionBudget();
            SetTitle(GetLocalizedString("transactions"));
        }

        /// <summary>
        /// Wired to the summary button; the account root tag is fetched asynchronously before
        /// navigating.
        /// </summary>
        private void balance_OnClick(IControl _sender)
        {
            m_businessLogic.GetRootTag(TagCategory.Account, NavigateAccountList);
        }

        /// <summary>
        /// Expects at least one root tag, since the first element is stored for the account view.
        /// </summary>
        private void NavigateAccountList(TagCollection _root)
        {
            if (m_disposed) return;
            ActiveScreen.Context[CONTEXT_KEY_ROOT_TAG] = _root[0];
            ActiveScreen.Navigate("AccountView");

        }

        /// <summary>
        /// Restores the add button's look and label after the delete question overwrote it or after
        /// the filter changed.
        /// </summary>
        private void DefaultAddButton()
        {
            if (m_filter == null)
            {
                m_builder.SetNavRenderer(m_addNewBtn);
                m_addNewBtn.Label = GetLocalizedString("Add new transaction");
            }
            else
            {
                m_builder.SetCriticalRenderer(m_addNewBtn);
                m_addNewBtn.Label = GetLocalizedString("clear filter ") + "(" + m_filter.Name + ")";
            }
        }

        public void Init()
        {
            GetTransactions();
        }

        /// <summary>
        /// With a filter active the click only clears it and reloads the list; otherwise a new
        /// transaction is created unless a delete confirmation is pending.
        /// </summary>
        private void NavigateAddTransaction(IControl _sender)
        {
            if (m_filter != null)
            {
                m_filter = null;
                Context[CONTEXT_KEY_FILTER] = null;

                DefaultAddButton();
                GetTransactions();
            }
            else if (m_state == State.Default || m_state == State.Selected)
            {
                m_businessLogic.CreateTransaction(NavigateAddInternal);
            }
        }

        /// <summary>
        /// Receives the new transaction in the first collection element. Fast entry jumps straight
        /// to the sum editor; otherwise the sum editor is queued as the next target after the full
        /// editor.
        /// </summary>
        private void NavigateAddInternal(TransactionEntryCollection _result, CurrencySum _sum)
        {
            if (m_disposed) return;
            Context[CONTEXT_KEY_TRANSACTION] = _result[0];
            if (m_businessLogic.Config.FastTransactionEntry)
            {
                Navigate("EditTransactionSum");
            }
            else
            {
                PutNavTarget("EditTransactionSum");
                Navigate("EditTransaction");
            }
        }

        protected override void ScreenDispose()
        {
        }

        /// <summary>
        /// Returns the screen to Default: selection cleared, confirmation buttons hidden, add
        /// button and budget toolbar restored. Does nothing when already in Default.
        /// </summary>
        private void CancelEdit()
        {
            if (m_state == State.Default) return;
            ClearHints();
            m_state = State.Default;
            m_transactionListCtrl.SelectedObject = null;
            m_applyBtn.Visible = false;
            m_discardBtn.Visible = false;
            DefaultAddButton();
            ShowDefaultToolbar();
            m_toolbarControls[0].Object = new ToolbarActionBudget();
        }

        /// <summary>
        /// Callback for removal; on a non-empty error message the error is shown and the screen
        /// stays in Delete state. On success the returned object is stored in Context so
        /// BindTransactions scrolls to it after reloading.
        /// </summary>
        private void RefreshList(string _errorMessage, object _trans)
        {
            if (m_disposed) return;
            if (_errorMessage != null && _errorMessage != String.Empty)
            {
                ShowError(GetLocalizedString(_errorMessage));
                return;
            }
            CancelEdit();
            Context[CONTEXT_KEY_TRANSACTION] = _trans;
            GetTransactions();
        }

        /// <summary>
        /// Only the Delete state has an apply action, which removes the selected entry and
        /// refreshes through RefreshList.
        /// </summary>
        private void m_applyBtn_OnClick(IControl _sender)
        {
            switch (m_state)
            {
                case State.Delete:
                    m_businessLogic.RemoveTransaction((TransactionEntry) m_transactionListCtrl.SelectedObject,
                                                      RefreshList);
                    break;
            }
        }

        private void m_discardBtn_OnClick(IControl _sender)
        {
            CancelEdit();
        }

        /// <summary>
        /// Selecting an entry in Default or Selected rebuilds the toolbar: edit in slot 0, cancel
        /// in slot 3, and delete in slot 2 only for entries without a Parent. A selection change
        /// during the delete question cancels it.
        /// </summary>
        private void transactionListCtrl_OnSelectionChanged(IControl _sender)
        {
            TransactionEntry transEntry = m_transactionListCtrl.SelectedObject as TransactionEntry;
            if (transEntry == null) return;
            switch (m_state)
            {
                case State.Default:
                case State.Selected:
                    m_state = State.Selected;
                    ClearToolBar();
                    m_toolbarControls[0].Object = new ToolbarActionEdit();
                    if (transEntry.Parent == null)
                    {
                        m_toolbarControls[2].Object = new ToolbarActionDelete();
                    }
                    m_toolbarControls[3].Object = new ToolbarActionCancel();
                    ShowToolBar();
                    break;
                default:
                    CancelEdit();
                    break;
            }
        }

        /// <summary>
        /// Clicking the already selected entry leaves selection mode.
        /// </summary>
        private void transactionListCtrl_OnSelectedClick(IControl _sender)
        {
            CancelEdit();
        }

        /// <summary>
        /// The add button's label is reused as the confirmation question and the toolbar is hidden
        /// until yes or no is pressed.
        /// </summary>
        private void AskDelete()
        {
            m_state = State.Delete;
            m_addNewBtn.Label = GetLocalizedString("Delete selected?");
            m_applyBtn.Label = GetLocalizedString("yes");
            m_discardBtn.Label = GetLocalizedString("no");
            m_applyBtn.Visible = true;
            m_discardBtn.Visible = true;
            HideToolBar();
        }

        /// <summary>
        /// Public so the nested edit action can pass it as a callback. It clears the selected tag,
        /// then opens the tag editor in fast entry mode or the full editor otherwise.
        /// </summary>
        public void NavigateEditInternal(TransactionEntryCollection _result, CurrencySum _balance)
        {
            if (m_disposed) return;
            Context[CONTEXT_KEY_TRANSACTION] = _result[0];
            Context[CONTEXT_KEY_SELECTED_TAG] = null;
            if (m_businessLogic.Config.FastTransactionEntry)
            {
                Navigate("EditTransactionTags");
            }
            else
            {
                Navigate("EditTransaction");
            }
        }

        /// <summary>
        /// Entries with a Parent are edited through that parent, so the editor always receives the
        /// top-level transaction.
        /// </summary>
        private class ToolbarActionEdit : IActionObjet
        {
            public void DoAction()
            {
                GeneralViewScreen screen = (GeneralViewScreen) ActiveScreen;
                TransactionEntry selected = screen.m_transactionListCtrl.SelectedObject as TransactionEntry;
                if (selected == null) return;
                if (selected.Parent == null)
                    screen.m_businessLogic.EditTransaction(selected, screen.NavigateEditInternal);
                else
                    screen.m_businessLogic.EditTransaction(selected.Parent, screen.NavigateEditInternal);
                    
            }

            public override string ToString()
            {
                return ActiveScreen.GetLocalizedString("edit");
            }
        }

        private class ToolbarActionDelete : IActionObjet
        {
            public void DoAction()
            {
                GeneralViewScreen screen = (GeneralViewScreen) ActiveScreen;
                screen.AskDelete();
            }

            public override string ToString()
            {
                return ActiveScreen.GetLocalizedString("delete");
            }
        }

        private class ToolbarActionCancel : IActionObjet
        {
            public void DoAction()
            {
                GeneralViewScreen screen = (GeneralViewScreen) ActiveScreen;
                screen.CancelEdit();
            }

            public override string ToString()
            {
                return ActiveScreen.GetLocalizedString("cancel");
            }
        }

        /// <summary>
        /// Present in the default toolbar; opens the budget view without depending on selection
        /// state.
        /// </summary>
        private class ToolbarActionBudget : IActionObjet
        {
            public void DoAction()
            {
                ActiveScreen.Navigate("BudgetView");
            }

            public override string ToString()
            {
                return ActiveScreen.GetLocalizedString("budget");
            }
        }

    }
}
