/*
 * Shows the parts of one split transaction taken from the shared context, and lets the user add,
 * edit and delete them and match the transaction's sum to them. Init binds the transaction's Split
 * list and a two-part label that compares the recomputed split total with the transaction sum.
 * Selection, delete confirmation and cancel follow a Default, Selected, Delete cycle driven by the
 * toolbar, and apply and discard are visible only while a delete waits for an answer. Adding and
 * editing pass the part through the context to the split editors, and back returns to the
 * transaction editor.
 */
using System;
using System.Collections.Generic;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
    public sealed class SplitListScreen: BaseScreen, IScreen
    {
        public const string SPLIT_LIST_SCREEN_ID = "SplitList";

        /// <summary>
        /// Transaction whose parts are listed; it is read once in the constructor and changed in
        /// memory by adjust and delete.
        /// </summary>
        private TransactionEntry m_transaction;
        private State m_state = State.Default;
        private LabelButton m_addNewBtn;
        private LabelButton m_applyBtn;
        private LabelButton m_discardBtn;
        private Static2Label m_balanceLabel;
        private ScrollList m_transactionListCtrl;
        private ControlBuilder m_builder;
        /// <summary>
        /// Default means no part is selected, Selected means the toolbar offers edit, delete and
        /// cancel, and Delete means apply and discard act as yes and no.
        /// </summary>
        private enum State
        {
            Default,
            Selected,
            Delete,
        }

        public SplitListScreen(IForm _form, IBusinessLogicProvider _business) :
            base(_form, _business)
        {
            // A direct cast: a value of another type under this key throws here, while null passes
            // the cast and fails later when Init reads Split.
            m_transaction = (TransactionEntry)Context[
                CONTEXT_KEY_TRANSACTION];
        }

        /// <summary>
        /// A null collection leaves the list as it was; Init receives the list count as its start
        /// value.
        /// </summary>
        private void BindTransactions(TransactionEntryCollection _result)
        {
            if (_result == null)
                return;
            m_transactionListCtrl.List = _result.AsArray;
            m_transactionListCtrl.Init(m_transactionListCtrl.List.Count);
        }

        /// <summary>
        /// Paints the second label in ListDescToday when the recomputed parts add up to the
        /// transaction sum, and in ListDescPast otherwise. Example: parts of 30 and 15 against a
        /// sum of 50 give a difference of -5, so the past color shows until Adjust or an edit
        /// closes the gap.
        /// </summary>
        private void BindBalance()
        {
            CurrencySum split = m_transaction.RecalcSplitSum();

            SkinColor col = split.Sum - m_transaction.Sum == 0 ?
                SkinColor.ListDescToday :
                SkinColor.ListDescPast;

            m_balanceLabel.SetLabels(GetLocalizedString("Split: ") +
                split.ToString(), GetLocalizedString("Trans.: ") +
                m_transaction.SumToString(), SkinColor.ListNameNormal,
                col);
        }

        public string ID
        {
            get
            {
                return SPLIT_LIST_SCREEN_ID;
            }
        }

        private IBusinessControl CreateListItem(ControlConfig _config)
        {
            return m_builder.CreateTransactionControl(_config);
        }

        /// <summary>
        /// Builds the controls from named config entries. Apply and discard are hidden after
        /// creation, and toolbar slots 0 and 3 both get the back action.
        /// </summary>
        public void Construct(ScreenConfig _config, ControlBuilder _builder)
        {
            m_builder = _builder;

            ScrollList listCtrl = _builder.CreateScrollList(_config.
                GetControlConfig("transaction_list"));
            listCtrl.CreateControls(_config.
                GetControlConfig("transaction_entry"),
                CreateListItem);
            listCtrl.OnSelectionChanged +=
                transactionListCtrl_OnSelectionChanged;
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

            m_addNewBtn = _builder.CreateNavButton(_config.
                GetControlConfig("Add new"));
            m_addNewBtn.OnClick += NavigateAddTransaction;
            ChildControls.Add(m_addNewBtn);

            m_applyBtn = _builder.CreateNavButton(_config.
                GetControlConfig("apply"));
            m_applyBtn.OnClick += m_applyBtn_OnClick;
            ChildControls.Add(m_applyBtn);

            m_discardBtn = _builder.CreateNavButton(_config.
                GetControlConfig("cancel"));
            m_discardBtn.OnClick += m_discardBtn_OnClick;
            ChildControls.Add(m_discardBtn);

            LabelButton adjust = _builder.CreateNavButton(_config.
                GetControlConfig("Adjust"));
            ChildControls.Add(adjust);
            adjust.OnClick += adjust_OnClick;
            adjust.Label = GetLocalizedString("Adjust");

            m_balanceLabel = _builder.CreateLabel2(_config.
                GetControlConfig("balance"));
            ChildControls.Add(m_balanceLabel);

            m_applyBtn.Visible = false;
            m_discardBtn.Visible = false;
            CreateMainToolBar(_config, _builder);
            ShowDefaultToolbar();
            m_toolbarControls[0].Object = m_toolbarControls[3].Object =
                new ToolbarActionBack();
            SetTitle(GetLocalizedString("split entries"));
        }

        /// <summary>
        /// Sets the transaction sum to the parts total and repaints, so the label switches to the
        /// matched color. Example: a sum of 50 with parts totalling 45 becomes 45.
        /// </summary>
        private void adjust_OnClick(IControl _sender)
        {
            m_transaction.Sum = m_transaction.RecalcSplitSum().Sum;
            BindBalance();
        }

        /// <summary>
        /// Restores the add button label, which AskDelete replaces with the question.
        /// </summary>
        private void DefaultButtons()
        {
            m_addNewBtn.Label = GetLocalizedString(CONTEXT_KEY_TRANSACTION_SPLIT);
        }

        /// <summary>
        /// Construct must have run first, since all three steps use controls it creates.
        /// </summary>
        public void Init()
        {
            DefaultButtons();
            BindTransactions(m_transaction.Split);
            BindBalance();
        }

        /// <summary>
        /// The new part comes back through NavigateAddTransactionInternal.
        /// </summary>
        private void NavigateAddTransaction(IControl _sender)
        {
            m_businessLogic.CreateSplit(m_transaction,
                NavigateAddTransactionInternal);
        }

        /// <summary>
        /// Stores the new part under the split key and opens the sum editor under fast entry, or
        /// the full split editor otherwise.
        /// </summary>
        private void NavigateAddTransactionInternal(
            TransactionEntryCollection _split,
            CurrencySum _zero)
        {
            if (m_disposed)
                return;

            Context[CONTEXT_KEY_TRANSACTION_SPLIT] = _split[0];
            if (m_businessLogic.Config.FastTransactionEntry)
                Navigate("EditSplitSum");
            else
                Navigate("EditSplitTransaction");
        }

        protected override void ScreenDispose()
        {
        }

        /// <summary>
        /// Returns to Default: clears the hints and the selection, hides yes and no, restores the
        /// add label and puts the back action in slots 0 and 3. In Default it does nothing.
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
            DefaultButtons();
            ShowDefaultToolbar();
            m_toolbarControls[0].Object = m_toolbarControls[3].Object =
                new ToolbarActionBack();
        }

        private void m_applyBtn_OnClick(IControl _sender)
        {
            switch (m_state)
            {
                case State.Delete:
                {
                    // The part is removed from the in-memory transaction only, with no store call
                    // here. The list and balance are rebound afterwards.
                    m_transaction.RemoveSplit(m_transactionListCtrl.
                        SelectedObject as TransactionEntry);
                    // The edit state is reset before the list and the balance are redrawn from the
                    // changed Split.
                    CancelEdit();
                    BindTransactions(m_transaction.Split);
                    BindBalance();
                    break;
                }
            }
        }

        /// <summary>
        /// Discard acts only in Delete, the one state in which it is visible.
        /// </summary>
        private void m_discardBtn_OnClick(IControl _sender)
        {
            switch (m_state)
            {
                case State.Delete:
                {
                    CancelEdit();
                    break;
                }
            }
        }

        /// <summary>
        /// A null selection changes nothing. Another selection while in Selected leaves the toolbar
        /// as it is, and delete is offered for every part. A selection made during Delete cancels
        /// the pending delete.
        /// </summary>
        private void transactionListCtrl_OnSelectionChanged(IControl _sender)
        {
            TransactionEntry trans = m_transactionListCtrl.SelectedObject as
                TransactionEntry;

            if (trans == null)
                return;

            switch (m_state)
            {
                case State.Selected:
                    break;
                case State.Default:
                {
                    m_state = State.Selected;
                    ClearToolBar();
                    m_toolbarControls[0].Object = new ToolbarActionEdit();
                    m_toolbarControls[2].Object = new ToolbarActionDelete();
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
        /// Clicking the selected part again returns to Default.
        /// </summary>
        private void transactionListCtrl_OnSelectedClick(IControl _sender)
        {
            CancelEdit();
        }

        /// <summary>
        /// Enters Delete; the add button shows the question and the toolbar stays hidden until yes
        /// or no is chosen.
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
        /// Toolbar actions cast ActiveScreen to this screen and call its private members.
        /// </summary>
        private sealed class ToolbarActionEdit: IActionObjet
        {
            public void DoAction()
            {
                ((SplitListScreen)ActiveScreen).Edit();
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
                ((SplitListScreen)ActiveScreen).AskDelete();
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
                ((SplitListScreen)ActiveScreen).CancelEdit();
            }

            public override string ToString()
            {
                return ActiveScreen.GetLocalizedString("cancel");
            }
        }

        /// <summary>
        /// Action for slots 0 and 3 in the default toolbar; it calls the back handler with a null
        /// sender.
        /// </summary>
        private sealed class ToolbarActionBack: IActionObjet
        {
            public void DoAction()
            {
                ((SplitListScreen)ActiveScreen).m_backButton_OnClick(null);
            }

            public override string ToString()
            {
                return ActiveScreen.GetLocalizedString("back");
            }
        }

        /// <summary>
        /// Stores the selected part under the split key and opens the same split editor that a
        /// newly created part gets.
        /// </summary>
        private void Edit()
        {
            Context[CONTEXT_KEY_TRANSACTION_SPLIT] = m_transactionListCtrl.
                SelectedObject as TransactionEntry;

            if (m_businessLogic.Config.FastTransactionEntry)
                Navigate("EditSplitSum");
            else
                Navigate("EditSplitTransaction");
        }

        /// <summary>
        /// Clears the selected tag, then returns to the transaction editor chosen by the fast entry
        /// setting. These are the same targets GeneralViewScreen opens after EditTransaction.
        /// </summary>
        private void m_backButton_OnClick(IControl _sender)
        {
            Context[CONTEXT_KEY_SELECTED_TAG] = null;
            if (m_businessLogic.Config.FastTransactionEntry)
                Navigate("EditTransactionTags");
            else
                Navigate("EditTransaction");
        }
    }
}
