/*
 * Add/edit screen for the transaction in CONTEXT_KEY_TRANSACTION. Construct builds one button per
 * field, labelled with the current value. The IncomeExpenseTag category changes the layout:
 * Transfer uses the "sum_split" layout and adds a split-sum button, and Debit labels payee and
 * account as the from and to accounts. Each button navigates to an editor screen, and the tag
 * buttons first put the allowed categories into CONTEXT_KEY_ROOT_TAG. Saving goes through currency
 * conversion or a direct save. Both asynchronous callbacks ignore results that arrive after the
 * screen is disposed.
 */
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
    /// <summary>
    /// Class that implements add/edit transaction screen
    /// </summary>
    public sealed class EditTransactionScreen : BaseScreen, IScreen
    {
        public const string EDIT_TRANSACTION_SCREEN_ID = "EditTransaction";

        /// <summary>
        /// Read once in the constructor. SaveTransactionResult replaces the context entry with the
        /// saved object, not this field.
        /// </summary>
        private TransactionEntry m_transaction;

        public EditTransactionScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
        {
            m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
        }
	
        #region IScreen Members
        public string ID
        {
            get { return EDIT_TRANSACTION_SCREEN_ID; }
        }

        public void Construct(ScreenConfig _config, ControlBuilder _builder)
        {
            // When a navigation target is pending, no controls are built and Init goes straight on
            // to the sum editor.
            if(Context[CONTEXT_KEY_NAVIGATE_TO] != null)
            {
                //we are navigating
                return;
            }

            LabelButton btn = _builder.CreateNavButton(_config.GetControlConfig(CONTEXT_KEY_TRANSACTION));
            btn.Label = GetLocalizedString(CONTEXT_KEY_TRANSACTION);
            btn.OnClick += new OnControlEvent(this.SaveTransaction);
            this.ChildControls.Add(btn);

            btn = _builder.CreateNavButton(_config.GetControlConfig("X"));
            btn.Label = GetLocalizedString("X");
            btn.OnClick += new OnControlEvent(this.CancelBtn_OnClick);
            this.ChildControls.Add(btn);

            // Transfers use a different layout entry for the sum button, because a second
            // split-sum button is placed beside it.
            if(m_transaction.IncomeExpenseTag.Category == TagCategory.Transfer)
            {
                btn = _builder.CreateFuncButton( _config.GetControlConfig("sum_split"));
            }
            else
            {
                btn = _builder.CreateFuncButton( _config.GetControlConfig("sum"));
            }
            btn.Label = GetLocalizedString("Sum") + ": " + m_transaction.SumToString();
            btn.OnClick += new OnControlEvent(this.SumClick);
            this.ChildControls.Add(btn);

            CurrencySum sum;
            if(m_transaction.IncomeExpenseTag.Category == TagCategory.Transfer)
            {
                btn = _builder.CreateFuncButton(_config.GetControlConfig("split_sum"));
                // The split total is computed again here each time the screen is built. Clicking
                // the button opens the split list.
                sum = m_transaction.RecalcSplitSum();
                btn.Label = GetLocalizedString("Split: ") + sum.ToString();
                btn.OnClick += new OnControlEvent(this.SplitSumClick);
                this.ChildControls.Add(btn);
            }

            LabelButton expenceBtn = _builder.CreateFuncButton( _config.GetControlConfig("Expense"));
            expenceBtn.OnClick += new OnControlEvent(this.ExpenseClick);
            this.ChildControls.Add(expenceBtn);

            LabelButton payeeBtn = _builder.CreateFuncButton( _config.GetControlConfig("Payee"));
            payeeBtn.OnClick += new OnControlEvent(this.PayeeClick);
            this.ChildControls.Add(payeeBtn);

            LabelButton accountButton = _builder.CreateFuncButton( _config.GetControlConfig("Account"));
            accountButton.OnClick += new OnControlEvent(this.AccountClick);
            this.ChildControls.Add(accountButton);

            // A Debit tag reuses the payee and account buttons as the source and target accounts,
            // so both read "from/to Account".
            if(m_transaction.IncomeExpenseTag.Category == TagCategory.Debit)
            {
                expenceBtn.Label = m_transaction.IncomeExpenseTag.Name;
                payeeBtn.Label = GetLocalizedString("from") + " " + GetLocalizedString("Account") + ": " + TagName(m_transaction.CounterpartyTag);
                accountButton.Label = GetLocalizedString("to") + " " + GetLocalizedString("Account") + ": " + TagName(m_transaction.AccountTag);
            }
            else
            {
                expenceBtn.Label = GetLocalizedString("Expense/Income: ") + m_transaction.IncomeExpenseTag.Name;
                payeeBtn.Label = GetLocalizedString("Payee") + ": " + TagName(m_transaction.CounterpartyTag);
                accountButton.Label = GetLocalizedString("Account") + ": " + TagName(m_transaction.AccountTag);
            }

            btn = _builder.CreateFuncButton( _config.GetControlConfig("Custom tags"));
            btn.Label = GetLocalizedString("Tags") + ": " + m_transaction.CustomTags.Count;
            btn.OnClick += new OnControlEvent(this.CustomClick);
            this.ChildControls.Add(btn);

            btn = _builder.CreateFuncButton( _config.GetControlConfig("Date"));
            btn.Label = GetLocalizedString("Date") + ": " + m_transaction.Date;
            // A scheduled transaction gets a "(scheduled)" suffix, and DateClick then opens the
            // schedule editor instead of the date editor.
            if(m_transaction.Schedule != null) btn.Label += " (" + GetLocalizedString("scheduled")+ ")";
            btn.OnClick += new OnControlEvent(this.DateClick);
            this.ChildControls.Add(btn);

            SetTitle(GetLocalizedString("edit transaction"));
        }
        
        /// <summary>
        /// Tags of kind __UnknownAccount are shown as "-" instead of their name. A null tag throws
        /// on the Kind read.
        /// </summary>
        private string TagName(ITag _tag)
        {
            if(_tag.Kind == TagKind.__UnknownAccount)
            {
                return "-";
            }
            else
            {
                return _tag.Name;
            }
        }

        private void DateClick(IControl _sender)
        {
            if(m_transaction.Schedule != null) Navigate("EditTransactionSchedule");
            else Navigate("EditTransactionDate");
        }

        private void CustomClick(IControl _sender)
        {
            Navigate("EditTransactionCustomTags");
        }

        private void AccountClick(IControl _sender)
        {
            // The single-element array limits the picker to accounts. PayeeClick does the same for
            // payees.
            Context[CONTEXT_KEY_ROOT_TAG] = new TagCategory[1] { TagCategory.Account };
            Navigate("TransactionTagsList");
        }

        private void PayeeClick(IControl _sender)
        {
            Context[CONTEXT_KEY_ROOT_TAG] = new TagCategory[1] { TagCategory.Payee };
            Navigate("TransactionTagsList");
        }
        private void ExpenseClick(IControl _sender)
        {
            // The main tag may be any of four categories. Picking Transfer or Debit changes this
            // screen's layout the next time Construct runs.
            Context[CONTEXT_KEY_ROOT_TAG] = new TagCategory[] { TagCategory.Income, TagCategory.Expense, TagCategory.Transfer, TagCategory.Debit };
            Navigate("TransactionTagsList");
        }

        private void SplitSumClick(IControl _sender)
        {
            Navigate("SplitList");
        }

        private void SumClick(IControl _sender)
        {
            Navigate("EditTransactionSum");
        }

        private void SaveTransaction(IControl _sender)
        {
            // If the sums need currency conversion, the rates are applied first and the save
            // happens on a later screen. Otherwise the transaction is saved directly.
            if(m_transaction.NeedsCurrencyConversion()) 
            {
                m_businessLogic.ApplyCurrencyRatesToTransaction(m_transaction, new TransactionApplyRatesResult(this.ApplyRatesResult));
            }
            else
            {
                m_businessLogic.SaveTransaction(m_transaction, new OperationResult(this.SaveTransactionResult));
            }
        }

        private void ApplyRatesResult(string _errorMessage, TransactionEntry _entry, ApplyRateResult _changedSum)
        {
            if (m_disposed)
            {
                return;
            }

            // On success the converted entry and the rate result are passed through the context to
            // EditTransactionConvertedSum. The selected tag is cleared first.
            if(_errorMessage == null || _errorMessage == string.Empty)
            {
                Context[CONTEXT_KEY_SELECTED_TAG] = null;
                Context[CONTEXT_KEY_TRANSACTION] = _entry;
                Context[CONTEXT_KEY_RATE] = _changedSum;
                Navigate("EditTransactionConvertedSum");
            }
            else
            {
                ShowError(GetLocalizedString(_errorMessage));
            }
        }

        private void SaveTransactionResult(string _errorMessage, object _transaction)
        {
            if (m_disposed)
            {
                return;
            }

            // The saved object returned by the business logic replaces the context transaction
            // before the general view opens.
            if(_errorMessage == null || _errorMessage == string.Empty)
            {
                Context[CONTEXT_KEY_TRANSACTION] = _transaction;
                Navigate("GeneralView");
            }
            else
            {
                ShowError(GetLocalizedString(_errorMessage));
            }
        }

        /// <summary>
        /// Leaves without saving. Any edits already made on m_transaction by other screens are not
        /// undone here.
        /// </summary>
        private void CancelBtn_OnClick(IControl _sender)
        {
            Navigate("GeneralView");
        }
		
		public void Init()
		{
			// Pairs with the early return in Construct. With a navigation target set, the screen
			// goes straight on to the sum editor; the null sender is unused.
			if(Context[CONTEXT_KEY_NAVIGATE_TO] != null)
			{
				//if we navigate from title bar, then call SumClick
				SumClick(null);
			}
		}

        protected override void ScreenDispose()
        {
        }
        #endregion
    }
}
