/*
 * Shows the transaction list screen: a scrollable list of transactions that match an optional
 * filter, a total label, navigation buttons and a context toolbar. Init asks the business logic
 * for the transactions. When the callback arrives, BindTransactions fills the list, picks the
 * starting row and paints the total. Selecting an entry moves m_state from Default to Selected and
 * puts edit, delete and cancel actions on the toolbar. The delete action moves the state to
 * Delete, where the add button shows a question and the apply and discard buttons act as yes and
 * no. The shared Context carries the filter and the transaction to scroll to or edit between
 * screens.
 */
using System;
using System.Collections.Generic;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;
using LanraNia.Expenses.GUIScreens.BusinessControls;

namespace LanraNia.Expenses.GUIScreens
{
    public sealed class GeneralViewScreen : BaseScreen, IScreen
    {
        public const string GENERAL_SCREEN_ID = "GeneralView";

        /// <summary>
        /// Last result and total from the business logic; both stay null until the first
        /// BindTransactions callback.
        /// </summary>
        private TransactionEntryCollection m_transactions = null;
        private CurrencySum m_balance = null;
        /// <summary>
        /// Decides the toolbar contents and what the add, apply and discard buttons do.
        /// </summary>
        private State m_state = State.Default;
        private StaticLabel  m_balanceButton;
        private ScrollList m_transactionListCtrl;
        private LabelButton m_addNewBtn;
        private LabelButton m_applyBtn;
        private LabelButton m_discardBtn;
        private ControlBuilder m_builder;
        /// <summary>
        /// Optional filter read from the shared context; null means all transactions. It is passed
        /// to every fetch, and while it is set the add button becomes a clear-filter button.
        /// </summary>
        private ITransactionFilter m_filter = null;
        /// <summary>
        /// Default means nothing is selected, Selected means the toolbar offers actions on the
        /// picked entry, and Delete means a yes or no on removing that entry is pending.
        /// </summary>
        private enum State
        {
            Default,
            Selected,
            Delete,
        }

#region ctor
        public GeneralViewScreen(IForm _form, IBusinessLogicProvider _business) :
            base(_form, _business) 
        {
            ClearNavigationHistory();
            // The as cast leaves m_filter null when the context holds no filter or holds a value
            // of another type.
            m_filter = Context[CONTEXT_KEY_FILTER] as ITransactionFilter;
        }
#endregion

        /// <summary>
        /// Callback for GetTransactions. It stores the result, hands the entries to the scroll list
        /// and works out start, the row value passed to Init. Without a stored transaction and
        /// without a date-descending order, start stays at the list count.
        /// </summary>
        private void BindTransactions(TransactionEntryCollection _result,
            CurrencySum _sum)
        {
            // The result arrives through a callback, so the screen may already be disposed by
            // then; binding is skipped in that case.
            if (m_disposed)
                return;
            m_balance = _sum;
            m_transactions = _result;
            m_transactionListCtrl.List = m_transactions.AsArray;
            int start = m_transactionListCtrl.List .Count;

            TransactionEntry prev = Context[CONTEXT_KEY_TRANSACTION] as
                TransactionEntry;

            // A transaction stored in the context, for example by RefreshList or before an add or
            // edit, is brought into view as the last visible row. Example: a match at index 20
            // with VisibleCount 5 gives start 16, so rows 16 to 20 show.
            if (prev != null)
            {
                for (int i = m_transactionListCtrl.List.Count - 1; i >= 0; --i)
                {
                    // Equals decides the match, and the scan runs from the end, so with duplicates
                    // the highest index wins.
                    if (m_transactionListCtrl.List[i].Equals(prev))
                    {
                        start = i - m_transactionListCtrl.VisibleCount + 1;
                        break;
                    }
                }
            }
            else if (_result.SortOrder == TransactionSortOrder.DateDesc)
            {
                DateTime current = DateTime.Now;

                for (int i = m_transactionListCtrl.List.Count - 1; i >= 0; --i)
                {
                    // .Date drops the time of day, so an entry dated today always compares as not
                    // later than DateTime.Now.
                    if (((TransactionEntry)m_transactionListCtrl.List[i]).Date.
                        Date.CompareTo(current) <= 0)
                    {
                        start = i - m_transactionListCtrl.VisibleCount + 1;
                        break;
                    }
                }
            }

            m_transactionListCtrl.Init(start);

            // A negative total is painted in the ListNameFocused color; zero or more uses
            // ListNameNormal.
            m_balanceButton.SetColor(m_balance.Sum < 0 ? SkinColor.ListNameFocused : 
                SkinColor.ListNameNormal);
            m_balanceButton.Label = GetLocalizedString("Total: ") +
                m_balance.ToString();
        }

        /// <summary>
        /// The current m_filter is read at call time and the result goes to BindTransactions, so
        /// the filter must be changed before this is called.
        /// </summary>
        private void GetTransactions()
        {
            m_businessLogic.GetTransactions(m_filter, BindTransactions);
        }

        public string ID
        {
            get
            {
                return GENERAL_SCREEN_ID;
            }
        }

        /// <summary>
        /// Factory handed to the scroll list; it builds one row control from the entry config.
        /// </summary>
        private IBusinessControl CreateListItem(ControlConfig _config)
        {
            TransactionControl ctrl =  m_builder.CreateTransactionControl(_config);
            return ctrl;
        }

        /// <summary>
        /// Builds every control from named entries of the screen config. m_builder and m_addNewBtn
        /// must be assigned before DefaultAddButton runs, because it reads both. The toolbar is
        /// created last, and slot 0 gets the budget action, which CancelEdit restores the same way.
        /// </summary>
        public void Construct(ScreenConfig _config, ControlBuilder _builder)
        {
            m_builder = _builder;
            m_balanceButton = _builder.CreateLabel(_config.GetControlConfig("balance"));
            ChildControls.Add(m_balanceButton);

            LabelButton summaryButton = _builder.CreateNavButton(_config.
                GetControlConfig("summary"));
            summaryButton.Label = GetLocalizedString("summary");
            summaryButton.OnClick += balance_OnClick;
            ChildControls.Add(summaryButton);

            LabelButton listButton = _builder.CreateNavButton(_config.
                GetControlConfig("list"));
            listButton.Label = GetLocalizedString("list");
            // The list button marks this view as the current one: it stays selected and has no
            // click handler.
            listButton.AlwaysSelected = listButton.Selected =
                listButton.Sticky = true;
            ChildControls.Add(listButton);

            ScrollList listCtrl = _builder.CreateScrollList(_config.
                GetControlConfig("transaction_list"));
            listCtrl.CreateControls(_config.
                GetControlConfig("transaction_entry"),
                CreateListItem);
            listCtrl.OnSelectionChanged += transactionListCtrl_OnSelectionChanged;
            listCtrl.OnSelectedClick += transactionListCtrl_OnSelectedClick;
            ChildControls.Add(listCtrl);
            m_transactionListCtrl = listCtrl;

            ScrollButton scrollUp = _builder.CreateScrollButton(_config.
                GetControlConfig("scroll_up"));
            scrollUp.OnSmallChange += listCtrl.OnSmallNegative;
            scrollUp.OnBigChange += listCtrl.OnBigNegative;
            ChildControls.Add(scrollUp);

            ScrollButton scrollDown = _builder.CreateScrollButton(_config.
                GetControlConfig("scroll_down"));
            scrollDown.OnSmallChange += listCtrl.OnSmallPositive;
            scrollDown.OnBigChange += listCtrl.OnBigPositive;
            ChildControls.Add(scrollDown);
            m_mainScrolls = new ScrollButton[] { scrollUp, scrollDown };

            m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig(
                "Add new"));
            DefaultAddButton();
            m_addNewBtn.OnClick += NavigateAddTransaction;
            ChildControls.Add(m_addNewBtn);

            m_applyBtn = _builder.CreateNavButton(_config.GetControlConfig(
                "apply"));
            // Apply and discard stay hidden until AskDelete shows them as yes and no.
            m_applyBtn.Visible = false;
            m_applyBtn.OnClick += m_applyBtn_OnClick;
            ChildControls.Add(m_applyBtn);

            m_discardBtn = _builder.CreateNavButton(_config.GetControlConfig(
                "cancel"));
            m_discardBtn.Visible = false;
            m_discardBtn.OnClick += m_discardBtn_OnClick;
            ChildControls.Add(m_discardBtn);

            CreateMainToolBar(_config, _builder);
            ShowDefaultToolbar();
            m_toolbarControls[0].Object = new ToolbarActionBudget();

            SetTitle(GetLocalizedString("transactions"));
        }

        /// <summary>
        /// The summary button fetches the root account tag, and NavigateAccountList then opens the
        /// account view.
        /// </summary>
        private void balance_OnClick(IControl _sender)
        {
            m_businessLogic.GetRootTag(TagCategory.Account,
                NavigateAccountList);
        }

        private void NavigateAccountList(TagCollection _root)
        {
            if (m_disposed)
                return;
            // Only the first root tag is passed on, and it is written through ActiveScreen rather
            // than this instance.
            ActiveScreen.Context[CONTEXT_KEY_ROOT_TAG] = _root[0];
            ActiveScreen.Navigate("AccountView");

        }

        /// <summary>
        /// Makes the add button match m_filter. Without a filter it is a normal navigation button
        /// for adding. With a filter it uses the critical style and is labelled with the filter
        /// name, and a click clears the filter.
        /// </summary>
        private void DefaultAddButton()
        {
            if (m_filter == null)
            {
                m_builder.SetNavRenderer(m_addNewBtn);
                m_addNewBtn.Label = GetLocalizedString(
                    "Add new transaction");
            }
            else
            {
                m_builder.SetCriticalRenderer(m_addNewBtn);
                m_addNewBtn.Label = GetLocalizedString("clear filter ") +
                    "(" + m_filter.Name + ")";
            }
        }

        public void Init()
        {
            GetTransactions();
        }

        /// <summary>
        /// The add button has two roles. With a filter set, a click clears the filter in both the
        /// field and the context, so a new instance of this screen does not read it again, then
        /// restores the label and fetches again. Without a filter it creates a transaction, except
        /// in Delete, where the button only carries the question text.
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
                m_businessLogic.CreateTransaction(NavigateAddInternal);
        }

        /// <summary>
        /// Callback of CreateTransaction; the new entry goes into the context for the edit screens.
        /// With fast entry the sum editor opens directly; otherwise EditTransactionSum is recorded
        /// with PutNavTarget before the full editor opens.
        /// </summary>
        private void NavigateAddInternal(TransactionEntryCollection _result,
            CurrencySum _sum)
        {
            if (m_disposed)
                return;
            Context[CONTEXT_KEY_TRANSACTION] = _result[0];

            if (m_businessLogic.Config.FastTransactionEntry)
                Navigate("EditTransactionSum");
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
        /// Leaves Selected or Delete and restores the default UI: no selection, hidden yes and no
        /// buttons, the default add button, and the default toolbar with the budget action in slot
        /// 0. In Default it does nothing.
        /// </summary>
        private void CancelEdit()
        {
            if (m_state == State.Default)
                return;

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
        /// Callback of RemoveTransaction. A null or empty message means success: the edit state is
        /// reset and _trans is stored, so BindTransactions positions the list on it after the
        /// fetch. Otherwise the localized error is shown and the state stays Delete.
        /// </summary>
        private void RefreshList(string _errorMessage, object _trans)
        {
            if (m_disposed)
                return;
            if (_errorMessage != null && _errorMessage != string.Empty)
                ShowError(GetLocalizedString(_errorMessage));
            else
            {
                CancelEdit();
                Context[CONTEXT_KEY_TRANSACTION] = _trans;
                GetTransactions();
            }
        }

        private void m_applyBtn_OnClick(IControl _sender)
        {
            // Apply does something only in Delete: the selected entry is removed through the
            // business logic, and RefreshList handles the outcome.
            switch (m_state)
            {
                case State.Delete:
                {
                    m_businessLogic.RemoveTransaction(m_transactionListCtrl.
                        SelectedObject as TransactionEntry,
                        RefreshList);
                    break;
                }
            }

        }

        private void m_discardBtn_OnClick(IControl _sender)
        {
            CancelEdit();
        }

        /// <summary>
        /// A null selection changes nothing. From Default or Selected the toolbar is rebuilt with
        /// edit in slot 0, delete in slot 2 only for entries without a Parent, and cancel in slot
        /// 3. A selection made during Delete cancels the pending delete instead.
        /// </summary>
        private void transactionListCtrl_OnSelectionChanged(IControl _sender)
        {
            TransactionEntry trans = m_transactionListCtrl.SelectedObject as
                TransactionEntry;

            if (trans == null)
                return;

            switch (m_state)
            {
                case State.Default:
                case State.Selected:
                    {
                        m_state = State.Selected;
                        ClearToolBar();
                        m_toolbarControls[0].Object = new ToolbarActionEdit();

                        if (trans.Parent == null)
                            m_toolbarControls[2].Object = new
                                ToolbarActionDelete();

                        m_toolbarControls[3].Object = new ToolbarActionCancel();
                        ShowToolBar();
                        break;
                    }
                default:
                    {
                        CancelEdit();
                        break;
                    }
            }
        }

        /// <summary>
        /// Clicking the entry that is already selected deselects it and returns to Default.
        /// </summary>
        private void transactionListCtrl_OnSelectedClick(IControl _sender)
        {
            CancelEdit();
        }

        /// <summary>
        /// Enters Delete and turns the add button into the question; the toolbar is hidden so that
        /// only yes and no remain.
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
        /// Callback of EditTransaction; the selected tag in the context is cleared before the tag
        /// editor or the full editor opens.
        /// </summary>
        public void NavigateEditInternal(TransactionEntryCollection _result,
            CurrencySum _balance)
        {
            if (m_disposed)
                return;

            Context[CONTEXT_KEY_TRANSACTION] = _result[0];
            Context[CONTEXT_KEY_SELECTED_TAG] = null;

            if (m_businessLogic.Config.FastTransactionEntry)
                Navigate("EditTransactionTags");
            else
                Navigate("EditTransaction");
        }

        /// <summary>
        /// Toolbar actions reach the screen by casting ActiveScreen, so they assume this screen is
        /// still active when they run.
        /// </summary>
        private sealed class ToolbarActionEdit: IActionObjet
        {
            public void DoAction()
            {
                GeneralViewScreen screen = (GeneralViewScreen)ActiveScreen;
                TransactionEntry tran = screen.m_transactionListCtrl.
                    SelectedObject as TransactionEntry;

                if (tran == null)
                    return;

                // An entry with a Parent is edited through that Parent, so the parent transaction
                // is what opens.
                if (tran.Parent == null)
                    screen.m_businessLogic.EditTransaction(tran,
                        screen.NavigateEditInternal);
                else
                    screen.m_businessLogic.EditTransaction(tran.Parent,
                        screen.NavigateEditInternal);
            }

            public override string ToString()
            {
                return ActiveScreen.GetLocalizedString("edit");
            }
        }

         private sealed class ToolbarActionDelete: IActionObjet
        {
            public void DoAction()
            {
                GeneralViewScreen screen = (GeneralViewScreen)
                    ActiveScreen;

                screen.AskDelete();
            }

            public override string ToString()
            {
                return ActiveScreen.GetLocalizedString("delete");
            }
        }

        private sealed class ToolbarActionCancel: IActionObjet
        {
            public void DoAction()
            {
                ((GeneralViewScreen)ActiveScreen).CancelEdit();
            }

            public override string ToString()
            {
                return ActiveScreen.GetLocalizedString("cancel");
            }
        }

        /// <summary>
        /// Action in toolbar slot 0 while nothing is selected; it opens the budget view.
        /// </summary>
        private sealed class ToolbarActionBudget: IActionObjet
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
