/*
 * Lists the split entries of the transaction held in Context and compares their total with the
 * transaction's own sum. The transaction is read once in the constructor; Init binds its Split
 * collection and the balance label. Adding and editing pass a split entry through a separate
 * Context key to the split editors, while deletion and the adjust button change the transaction in
 * memory without a business-logic call. A Default, Selected and Delete state drives the toolbar
 * and the yes/no buttons as on the general transaction list. Back returns to the transaction
 * editor chosen by the fast entry setting.
 */
#region

using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.GUIScreens.BusinessControls;
using LanraNia.Expenses.Storage;
using Controls = LanraNia.Expenses.GUIEngine.Controls;

#endregion

namespace LanraNia.Expenses.GUIScreens
{
    public sealed class SplitListScreen : BaseScreen, IScreen
    {
        public const string SPLIT_LIST_SCREEN_ID = "SplitList";
        private enum State
        {
            Default,
            Selected,
            Delete
        }

        private State m_state = State.Default;

        /// <summary>
        /// The parent transaction whose Split collection this screen shows and changes.
        /// </summary>
        private TransactionEntry m_transaction;

        private Controls.ScrollList m_transactionListCtrl;

        private LabelButton m_addNewBtn;
        private LabelButton m_applyBtn;
        private LabelButton m_discardBtn;
        private Controls.Static2Label m_balanceLabel;

        private ControlBuilder m_builder;


        public SplitListScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
        {
            // Requires the editing flow to have stored the transaction in Context before this
            // screen is built.
            m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
        }

        /// <summary>
        /// A null collection leaves the list unbound; otherwise the row count is passed as the
        /// start row.
        /// </summary>
        private void BindTransactions(TransactionEntryCollection _result)
        {
			if(_result == null) 
				return;
            m_transactionListCtrl.List = _result.AsArray;
            m_transactionListCtrl.Init(m_transactionListCtrl.List.Count);
        }

        /// <summary>
        /// The split total is recalculated on each call; the transaction label turns red when the
        /// totals differ, for example splits of 30 against a transaction sum of 50.
        /// </summary>
        private void BindBalance()
        {
            CurrencySum split = m_transaction.RecalcSplitSum();
            SkinColor equalsColor = split.Sum - m_transaction.Sum == 0 ? SkinColor.Default : SkinColor.Red;
            m_balanceLabel.SetLabels(GetLocalizedString("Split: ") + split, GetLocalizedString("Trans.: ") + m_transaction.SumToString(), SkinColor.Default, equalsColor);
        }

        public string ID
        {
            get { return SPLIT_LIST_SCREEN_ID; }
        }

        private IBusinessControl CreateListItem(ControlConfig _config)
        {
            return m_builder.CreateTransactionControl(_config);
        }

        /// <summary>
        /// Builds the list, scroll buttons, add, yes/no, adjust and balance controls from named
        /// config entries. Yes and no stay hidden until a delete is confirmed.
        /// </summary>
        public void Construct(ScreenConfig _config, ControlBuilder _builder)
        {
            m_builder = _builder;
            ScrollList transactionListCtrl = _builder.CreateScrollList(_config.GetControlConfig("transaction_list"));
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

            m_mainScrolls = new Controls.ScrollButton[2] { scrollUpBtn, scrollDownBtn };

            m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
            m_addNewBtn.OnClick += NavigateAddTransaction;
            ChildControls.Add(m_addNewBtn);

            m_applyBtn = _builder.CreateNavButton(_config.GetControlConfig("apply"));
            m_applyBtn.OnClick += m_applyBtn_OnClick;
            ChildControls.Add(m_applyBtn);

            m_discardBtn = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
            m_discardBtn.OnClick += m_discardBtn_OnClick;
            ChildControls.Add(m_discardBtn);

            LabelButton adjust = _builder.CreateNavButton(_config.GetControlConfig("Adjust"));
            ChildControls.Add(adjust);
            adjust.OnClick += adjust_OnClick;
            adjust.Label = GetLocalizedString("Adjust"); ;

            m_balanceLabel = _builder.CreateLabel2(_config.GetControlConfig("balance"));
            ChildControls.Add(m_balanceLabel);
            m_applyBtn.Visible = false;
            m_discardBtn.Visible = false;
            // tool bar
            CreateMainToolBar(_config, _builder);
            ShowDefaultToolbar();
            // One Back instance fills slots 0 and 3 of the default toolbar; CancelEdit restores
            // the same pair.
            m_toolbarControls[0].Object = m_toolbarControls[3].Object = new ToolbarActionBack();
            SetTitle(GetLocalizedString("split entries"));
        }

        /// <summary>
        /// Sets the transaction sum to the split total, so the two labels match and the red marker
        /// clears.
        /// </summary>
        private void adjust_OnClick(IControl _sender)
        {
            m_transaction.Sum = m_transaction.RecalcSplitSum().Sum;
            BindBalance();
        }

        private void DefaultButtons()
        {
            // The split Context key constant also serves as the localization key for the add
            // button's label.
            m_addNewBtn.Label = GetLocalizedString(CONTEXT_KEY_TRANSACTION_SPLIT);
        }

        /// <summary>
        /// DefaultButtons, the list and the balance are all rebuilt from m_transaction, so changes
        /// made by the split editors appear when this runs again.
        /// </summary>
        public void Init()
        {
            DefaultButtons();
            BindTransactions(m_transaction.Split);
            BindBalance();
        }

        private void NavigateAddTransaction(IControl _sender)
        {
            m_businessLogic.CreateSplit(m_transaction, NavigateAddTransactionInternal);
        }

        /// <summary>
        /// The new split entry arrives as the first element and is stored under the split key for
        /// the editors; the sum argument is not used.
        /// </summary>
        private void NavigateAddTransactionInternal(TransactionEntryCollection _split, CurrencySum _zero)
        {
            if (m_disposed) return;
            Context[CONTEXT_KEY_TRANSACTION_SPLIT] = _split[0];
            if (m_businessLogic.Config.FastTransactionEntry)
            {
                Navigate("EditSplitSum");
            }
            else
            {
                Navigate("EditSplitTransaction");
            }
        }

        protected override void ScreenDispose()
        {
        }

        /// <summary>
        /// Does nothing in Default; otherwise clears the selection, hides yes/no and restores the
        /// add label and the Back toolbar.
        /// </summary>
        private void CancelEdit()
        {
            if (m_state == State.Default) return;
            ClearHints();
            m_state = State.Default;
            m_transactionListCtrl.SelectedObject = null;
            m_applyBtn.Visible = false;
            m_discardBtn.Visible = false;
            DefaultButtons();
            ShowDefaultToolbar();
            m_toolbarControls[0].Object = m_toolbarControls[3].Object = new ToolbarActionBack();
        }

        /// <summary>
        /// In Delete state the selected split is removed from the transaction directly, then the
        /// balance is recomputed before the state resets.
        /// </summary>
        private void m_applyBtn_OnClick(IControl _sender)
        {
            switch (m_state)
            {
                case State.Delete:
                    m_transaction.RemoveSplit((TransactionEntry) m_transactionListCtrl.SelectedObject);
                    BindBalance();
                    CancelEdit();
                    break;
            }
        }

        /// <summary>
        /// No only acts during the delete question.
        /// </summary>
        private void m_discardBtn_OnClick(IControl _sender)
        {
            switch (m_state)
            {
                case State.Delete:
                    CancelEdit();
                    break;
            }
        }

        /// <summary>
        /// The first selection switches to Selected and shows edit, delete and cancel; later
        /// selections in Selected keep that toolbar, and a selection during the delete question
        /// cancels it.
        /// </summary>
        private void transactionListCtrl_OnSelectionChanged(IControl _sender)
        {
            TransactionEntry transEntry = m_transactionListCtrl.SelectedObject as TransactionEntry;
            if (transEntry == null) return;
            switch (m_state)
            {
                case State.Default:
                    m_state = State.Selected;
                    ClearToolBar();
                    m_toolbarControls[0].Object = new ToolbarActionEdit();
                    m_toolbarControls[2].Object = new ToolbarActionDelete();
                    m_toolbarControls[3].Object = new ToolbarActionCancel();
                    ShowToolBar();
                    break;
                case State.Selected:
                    break;
                default:
                    CancelEdit();
                    break;
            }
        }

        private void transactionListCtrl_OnSelectedClick(IControl _sender)
        {
            CancelEdit();
        }

        /// <summary>
        /// The add button's label is reused as the delete question until yes or no resets it.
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
        /// Stores the selected split under the split key and opens the quick sum editor or the full
        /// split editor depending on fast entry.
        /// </summary>
        private void Edit()
        {
            Context[CONTEXT_KEY_TRANSACTION_SPLIT] = (TransactionEntry) m_transactionListCtrl.SelectedObject;
            if (m_businessLogic.Config.FastTransactionEntry)
            {
                Navigate("EditSplitSum");
            }
            else
            {
                Navigate("EditSplitTransaction");
            }
        }

        /// <summary>
        /// Takes no sender use; the Back action calls it with null. It clears the selected tag
        /// before returning to the transaction editor.
        /// </summary>
        private void m_backButton_OnClick(IControl _sender)
        {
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

        private class ToolbarActionEdit : IActionObjet
        {
            public void DoAction()
            {
                SplitListScreen screen = (SplitListScreen) ActiveScreen;
                screen.Edit();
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
                SplitListScreen screen = (SplitListScreen) ActiveScreen;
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
                SplitListScreen screen = (SplitListScreen) ActiveScreen;
                screen.CancelEdit();
            }

            public override string ToString()
            {
                return ActiveScreen.GetLocalizedString("cancel");
            }
        }

        private class ToolbarActionBack : IActionObjet
        {
            public void DoAction()
            {
                SplitListScreen screen = (SplitListScreen) ActiveScreen;
                screen.m_backButton_OnClick(null);
            }

            public override string ToString()
            {
                return ActiveScreen.GetLocalizedString("back");
            }
        }

    }
}
