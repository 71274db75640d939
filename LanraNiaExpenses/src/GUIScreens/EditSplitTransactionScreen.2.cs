/*
 * Shows a split's sum and income/expense tag, with buttons to save, cancel, edit the sum and
 * choose the tag. The sum is edited on the EditSum screen through the context. SumClick puts the
 * current CurrencySum and the callback key "split_sum" there, and when this screen comes back Init
 * reads CONTEXT_KEY_RESULT and clears both keys. Save and cancel both go through Close, which
 * removes the split from the context before returning to SplitList.
 */
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
    /// <summary>
    /// Summary description for EditSplitTransaction.
    /// </summary>
    public sealed class EditSplitTransactionScreen : BaseScreen, IScreen
    {
        public const string EDIT_SPLIT_TRANSACTION_SCREEN_ID = "EditSplitTransaction";

        /// <summary>
        /// The split taken from CONTEXT_KEY_TRANSACTION_SPLIT. Save hands it to the parent
        /// transaction.
        /// </summary>
        private TransactionEntry m_transaction;

        private LabelButton m_sumBtn;

        public EditSplitTransactionScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
        {
            m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION_SPLIT];
        }
	
        #region IScreen Members
        public string ID
        {
            get { return EDIT_SPLIT_TRANSACTION_SCREEN_ID; }
        }

        public void Construct(ScreenConfig _config, ControlBuilder _builder)
        {
            LabelButton btn = _builder.CreateNavButton(_config.GetControlConfig("Save split"));
            btn.Label = GetLocalizedString("Save split");
            btn.OnClick += new OnControlEvent(this.SaveTransaction);
            this.ChildControls.Add(btn);

            btn = _builder.CreateNavButton(_config.GetControlConfig("X"));
            btn.Label = GetLocalizedString("X");
            btn.OnClick += new OnControlEvent(this.CancelBtn_OnClick);
            this.ChildControls.Add(btn);

            btn = _builder.CreateFuncButton( _config.GetControlConfig("sum"));
            btn.OnClick += new OnControlEvent(this.SumClick);
            this.ChildControls.Add(btn);
            m_sumBtn = btn;

            LabelButton expenceBtn = _builder.CreateFuncButton( _config.GetControlConfig("Expense"));
            // The tag name is read only here, so this label keeps the name it had when Construct
            // ran.
            expenceBtn.Label = GetLocalizedString("Expense/Income: ") + m_transaction.IncomeExpenseTag.Name;
            expenceBtn.OnClick += new OnControlEvent(this.ExpenseClick);
            this.ChildControls.Add(expenceBtn);

            SetTitle(GetLocalizedString("edit split"));
        }

		private void ExpenseClick(IControl _sender)
		{
			// Restricts the tag picker to income and expense tags.
			Context[CONTEXT_KEY_ROOT_TAG] = new TagCategory[2] { TagCategory.Income, TagCategory.Expense };
			Navigate("TransactionTagsList");
		}

        private void SumClick(IControl _sender)
        {
            // Only the amount comes back from the editor. Init copies ((CurrencySum)result).Sum
            // into the split and keeps the split's currency.
            Context[CONTEXT_KEY_PARAMETER] = new CurrencySum(m_transaction.TransactionCurrency, m_transaction.Sum);
            Context[CONTEXT_KEY_RESULT_CALLBACK] = "split_sum";
            Navigate("EditSum", GetLocalizedString("split amount"));
        }

        private void SaveTransaction(IControl _sender)
        {
            TransactionEntry tran = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
            tran.SaveSplit(m_transaction);

            Close();
        }

        private void CancelBtn_OnClick(IControl _sender)
        {
            Close();
        }

        /// <summary>
        /// Removing the split key here means the split is no longer in the context when SplitList
        /// is shown.
        /// </summary>
        private void Close()
        {
            Context.Remove(CONTEXT_KEY_TRANSACTION_SPLIT);
            Navigate("SplitList");
        }
		
		public void Init()
		{
            
            // Both keys must be set, so a result left by another editor without this callback key
            // is ignored. Clearing them afterwards stops the same result from being applied again
            // on a later Init.
            if(Context[CONTEXT_KEY_RESULT] != null && Context[CONTEXT_KEY_RESULT_CALLBACK] != null)
            {
                m_transaction.Sum = ((CurrencySum)Context[CONTEXT_KEY_RESULT]).Sum;
                Context[CONTEXT_KEY_RESULT] = null;
                Context[CONTEXT_KEY_RESULT_CALLBACK] = null;
            }

            m_sumBtn.Label = GetLocalizedString("Sum") + ": " + m_transaction.SumToString();
		}

        protected override void ScreenDispose()
        {
        }
        #endregion
    }
}
