/*
 * Edits the sum and the income/expense tag of one split, which is held in Context under
 * CONTEXT_KEY_TRANSACTION_SPLIT. Sum editing goes through the shared EditSum screen, which
 * receives a parameter and a callback key through Context; Init reads back the result and clears
 * it. The category button opens the tag list limited to income and expense roots. Save copies the
 * split into the parent transaction; both save and cancel remove the split from Context and return
 * to SplitList.
 */
namespace LanraNia.Expenses.GUIScreens
{
    using GUIEngine;
    using GUIEngine.Controls;
    using LanraNia.Expenses.Core;
    using Storage;

    public sealed class EditSplitTransactionScreen : BaseScreen, IScreen
    {
        #region Public members

        public const string EDIT_SPLIT_TRANSACTION_SCREEN_ID = "EditSplitTransaction";

        #endregion // Public members

        #region Private members

        #region Variables

        private TransactionEntry m_transaction;
        private LabelButton m_sumBtn;

        #endregion // Variables

        #region Methods

        #endregion // Methods

        #region Events

        #endregion // Events

        #endregion // Private members

        #region Public properties  & Methods

        #region GUIEngine.IScreen methods

        public EditSplitTransactionScreen(IForm _form, IBusinessLogicProvider _business)
            : base(_form, _business)
        {
            // Context must already hold the split under this key.
            m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION_SPLIT];
        }

        public string ID
        {
            get
            {
                return EDIT_SPLIT_TRANSACTION_SCREEN_ID;
            }
        }
            
        public void Construct(ScreenConfig _config, ControlBuilder _builder)
        {
            LabelButton labelBtn = _builder.CreateNavButton(_config.GetControlConfig("Save split"));
            labelBtn.Label = GetLocalizedString("Save split");
            labelBtn.OnClick += new OnControlEvent(SaveTransaction);
            ChildControls.Add(labelBtn);

            LabelButton cancelBtn = _builder.CreateNavButton(_config.GetControlConfig("X"));
            cancelBtn.Label = "X";
            cancelBtn.OnClick += new OnControlEvent(CancelBtn_OnClick);
            ChildControls.Add(cancelBtn);

            labelBtn = _builder.CreateFuncButton(_config.GetControlConfig("sum"));
            labelBtn.OnClick += new OnControlEvent(this.SumClick);
            ChildControls.Add(labelBtn);
            // Kept so Init can refresh the sum label each time the screen is shown.
            m_sumBtn = labelBtn;

            labelBtn = _builder.CreateFuncButton(_config.GetControlConfig("Expense"));
            // Set only here in Construct; Init does not refresh it.
            labelBtn.Label = GetLocalizedString("Expense/Income: ") + m_transaction.IncomeExpenseTag.Name;
            labelBtn.OnClick += new OnControlEvent(this.ExpenseClick);
            this.ChildControls.Add(labelBtn);

            SetTitle(GetLocalizedString("edit split"));
        }

        #endregion // GUIEngine.IScreen methods


        // Navigate to category chooser
        private void ExpenseClick(IControl _sender)
        {
            // Only Income and Expense roots are offered for a split.
            Context[CONTEXT_KEY_ROOT_TAG] = new TagCategory[] { 
                TagCategory.Income,
                TagCategory.Expense
            };
            Navigate("TransactionTagsList");
        }

        // Navigate to split sum entry
        private void SumClick(IControl _sender)
        {
            // EditSum receives a new CurrencySum built from the split's currency and sum, with
            // "split_sum" as the callback key.
            Context[CONTEXT_KEY_PARAMETER] = new CurrencySum(m_transaction.TransactionCurrency, m_transaction.Sum);
            Context[CONTEXT_KEY_RESULT_CALLBACK] = "split_sum";
            Navigate("EditSum", GetLocalizedString("split amount"));
        }

        private void SaveTransaction(IControl _sender)
        {
            TransactionEntry trans = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
            trans.SaveSplit(m_transaction);
            Close();
        }

        private void CancelBtn_OnClick(IControl _sender)
        {
            Close();
        }

        private void Close()
        {
            // Removing the split from Context ends this editing session before returning to the
            // list.
            Context.Remove(CONTEXT_KEY_TRANSACTION_SPLIT);
            Navigate("SplitList");
        }

        public void Init()
        {
            // check result of editing sum
            if (Context[CONTEXT_KEY_RESULT] != null && Context[CONTEXT_KEY_RESULT_CALLBACK] != null) // if there's result
            {
                // Only the Sum part of the returned CurrencySum is taken; both keys are then
                // cleared so the same result is not applied on the next Init.
                m_transaction.Sum = ((CurrencySum)Context[CONTEXT_KEY_RESULT]).Sum;
                Context[CONTEXT_KEY_RESULT] = null;
                Context[CONTEXT_KEY_RESULT_CALLBACK] = null;
            }
            m_sumBtn.Label = GetLocalizedString("Sum") + ": " + m_transaction.SumToString();
        }


        #endregion // Public properties & methods


        #region Events

        #region Local event handlers

        #endregion // Local event handlers

        #region BaseScreen overrides

        override protected void ScreenDispose()
        {
        }

        #endregion // BaseScreen overrides

        #endregion // Events
    }
}
