/*
 * Edits a whole transaction held in Context under CONTEXT_KEY_TRANSACTION. The constructor picks
 * up the transaction and applies any pending popup result, such as edited notes. Construct then
 * builds buttons whose layout and labels depend on the income/expense tag: Split adds a button for
 * the recalculated split total, and Transfer relabels payee and account as from/to accounts. The
 * buttons lead to tag pickers, which receive their allowed root categories through
 * CONTEXT_KEY_ROOT_TAG, and to the sum, date or schedule, notes and custom tag editors. Save
 * either converts currency and continues on the converted-sum screen, or saves through the
 * business logic and returns to GeneralView. When CONTEXT_KEY_NAVIGATE_TO is set, Construct builds
 * nothing and Init goes straight to the sum editor.
 */
namespace LanraNia.Expenses.GUIScreens
{
    using LanraNia.Expenses.Core;
    using LanraNia.Expenses.GUIEngine;
    using LanraNia.Expenses.GUIEngine.Controls;
    using LanraNia.Expenses.Storage;

    public sealed class EditTransactionScreen : BaseScreen, GUIEngine.IScreen
    {
        #region Public members

        public const string EDIT_TRANSACTION_SCREEN_ID = "EditTransaction";

        #endregion // Public members

        #region Private members

        #region Variables

        private TransactionEntry m_transaction;

        #endregion // Variables

        #region Methods

        #endregion // Methods

        #region Events

        #endregion // Events

        #endregion // Private members

        #region Public properties  & Methods

        public EditTransactionScreen(IForm _form, IBusinessLogicProvider _business)
            : base(_form, _business)
        {
            m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];

            // Applied in the constructor, before Construct, so the button labels already show the
            // returned value.
            ApplyPopupResult();
        }

        #region GUIEngine.IScreen methods

        public string ID
        {
            get
            {
                return EDIT_TRANSACTION_SCREEN_ID;
            }
        }
            
        public void Construct(ScreenConfig _config, ControlBuilder _builder)
        {

            // Leaving the screen without controls is enough here, because Init navigates on to the
            // sum editor.
            if (Context[CONTEXT_KEY_NAVIGATE_TO] != null)
            {
                // already switching screens
                return;
            }

            LabelButton saveBtn = _builder.CreateNavButton(_config.GetControlConfig(CONTEXT_KEY_TRANSACTION));
            saveBtn.Label = GetLocalizedString(CONTEXT_KEY_TRANSACTION);
            saveBtn.OnClick += new OnControlEvent(this.SaveTransaction);
            this.ChildControls.Add(saveBtn);

            LabelButton cancelBtn = _builder.CreateNavButton(_config.GetControlConfig("X"));
            cancelBtn.Label = "X";
            cancelBtn.OnClick += new OnControlEvent(this.CancelBtn_OnClick);
            this.ChildControls.Add(cancelBtn);

            LabelButton labelBtn;
            // Split transactions use a different layout entry for the sum and get an extra button with
            // the recalculated split total.
            if (m_transaction.IncomeExpenseTag.Category == TagCategory.Split)
            {
                labelBtn = _builder.CreateFuncButton(_config.GetControlConfig("sum_split"));
            }
            else
            {
                labelBtn = _builder.CreateFuncButton(_config.GetControlConfig("sum"));
            }

            labelBtn.Label = GetLocalizedString("Sum") + ": " + m_transaction.SumToString();
            labelBtn.OnClick += new OnControlEvent(this.SumClick);
            this.ChildControls.Add(labelBtn);

            // The split total is recalculated on every Construct, so the button reflects splits
            // edited on other screens.
            CurrencySum sum;
            if (m_transaction.IncomeExpenseTag.Category == TagCategory.Split)
            {
                labelBtn = _builder.CreateFuncButton(_config.GetControlConfig("split_sum"));
                sum = m_transaction.RecalcSplitSum();
                labelBtn.Label = GetLocalizedString("Split: ") + sum.ToString();
                labelBtn.OnClick += new OnControlEvent(this.SplitSumClick);
                this.ChildControls.Add(labelBtn);
            }

            LabelButton expenseBtn = _builder.CreateFuncButton(_config.GetControlConfig("Expense"));
            expenseBtn.OnClick += new OnControlEvent(this.ExpenseClick);
            this.ChildControls.Add(expenseBtn);

            LabelButton payeeBtn = _builder.CreateFuncButton(_config.GetControlConfig("Payee"));
            payeeBtn.OnClick += new OnControlEvent(this.PayeeClick);
            this.ChildControls.Add(payeeBtn);

            LabelButton accountBtn = _builder.CreateFuncButton(_config.GetControlConfig("Account"));
            accountBtn.OnClick += new OnControlEvent(this.AccountClick);
            this.ChildControls.Add(accountBtn);

            if (m_transaction.IncomeExpenseTag.Category == TagCategory.Transfer)
            {
                // label fields differently
                // Naming is funny - for banking transactions the income/expense tag would be
                // the payoff account, the counterparty tag would be the payer name
                // for investment transactions the same tag (which is called income/expense) is
                // the investment name (payoff account), and the counterparty tag is the 
                // clearing account - from which the money was moved

                expenseBtn.Label = m_transaction.IncomeExpenseTag.Name;
                payeeBtn.Label = GetLocalizedString("from") + " "+GetLocalizedString("Account")+": "+ TagName(m_transaction.CounterpartyTag);
                accountBtn.Label = GetLocalizedString("to") + " " + GetLocalizedString("Account") + ": " + TagName(m_transaction.AccountTag);
            }
            else
            {
                expenseBtn.Label = GetLocalizedString("Expense/Income: ") + m_transaction.IncomeExpenseTag.Name;
                payeeBtn.Label = GetLocalizedString("Payee") + ": " + TagName(m_transaction.CounterpartyTag);
                accountBtn.Label = GetLocalizedString("Account") + ": " + TagName(m_transaction.AccountTag);
            }

            // Each tag name is followed by ", ", so tags A and B give "A, B, " and no tags give an
            // empty list.
            labelBtn = _builder.CreateTagsButton(_config.GetControlConfig("Custom tags"));
            string keys = string.Empty;
            for (int i = 0; i < m_transaction.CustomTags.Count; i++)
                keys += m_transaction.CustomTags[i].Name + ", ";
            labelBtn.Label = GetLocalizedString(CONTEXT_KEY_TAG_COLLECTION) + ": " + keys;
            labelBtn.OnClick += new OnControlEvent(this.CustomClick);
            this.ChildControls.Add(labelBtn);

            labelBtn = _builder.CreateTagsButton(_config.GetControlConfig("Notes"));
            labelBtn.Label = GetLocalizedString("Notes") + ": " + m_transaction.Notes;
            labelBtn.OnClick += new OnControlEvent(this.NotesClick);
            this.ChildControls.Add(labelBtn);

            // A scheduled transaction gets the "(scheduled)" suffix, and DateClick opens the
            // schedule editor instead of the date editor.
            labelBtn = _builder.CreateFuncButton(_config.GetControlConfig("Date"));
            labelBtn.Label = GetLocalizedString("Date") + ": " + m_transaction.Date.ToString();
            if (m_transaction.Schedule != null)
            {
                labelBtn.Label += " (" + GetLocalizedString("scheduled") + ")";
            }
            labelBtn.OnClick += new OnControlEvent(this.DateClick);
            this.ChildControls.Add(labelBtn);

            SetTitle(GetLocalizedString("edit transaction"));
            
        }

        #endregion // GUIEngine.IScreen methods

        #endregion // Public properties & methods


        #region Events

        #region Local event handlers

        /// <summary>
        /// Both the result and the callback keys must be set. Only "transaction_notes" changes the
        /// transaction, but both keys are cleared for any callback.
        /// </summary>
        private void ApplyPopupResult()
        {
            if (Context[CONTEXT_KEY_RESULT]!=null && Context[CONTEXT_KEY_RESULT_CALLBACK] != null) // if there's result
            {
                switch(Context[CONTEXT_KEY_RESULT_CALLBACK].ToString()) 
                {
                    case "transaction_notes":
                        m_transaction.Notes = (string)Context[CONTEXT_KEY_RESULT];
                        break;
                }

                // clear result so it isn't applied again on every screen redraw
                Context[CONTEXT_KEY_RESULT] = null;
                Context[CONTEXT_KEY_RESULT_CALLBACK] = null;
            }
        }

        /// <summary>
        /// The notes and the callback key go to EditNotes through Context; the edited text comes
        /// back through ApplyPopupResult when this screen is built again.
        /// </summary>
        private void NotesClick(IControl _sender)
        {
            this.Context[CONTEXT_KEY_PARAMETER] = m_transaction.Notes;
            this.Context[CONTEXT_KEY_RESULT_CALLBACK] = "transaction_notes";
            this.Navigate("EditNotes", GetLocalizedString("edit notes"));
        }

        private string TagName(ITag _tag)
        {
            // Root tags show "-" instead of their name.
            return _tag.Kind == TagKind.Root ? "-" : _tag.Name;
        }

        private void DateClick(IControl _sender)
        {
            if (m_transaction.Schedule != null)
            {
                Navigate("EditTransactionSchedule");
                return;
            }
            Navigate("EditTransactionDate");
        }

        private void CustomClick(IControl _sender)
        {
            Navigate("EditTransactionCustomTags");
        }

        private void AccountClick(IControl _sender)
        {
            Context[CONTEXT_KEY_ROOT_TAG] = new TagCategory[] { TagCategory.Account };
            Navigate("TransactionTagsList");
        }

        private void PayeeClick(IControl _sender)
        {
            Context[CONTEXT_KEY_ROOT_TAG] = new TagCategory[] { TagCategory.Counterparty };
            Navigate("TransactionTagsList");
        }

        /// <summary>
        /// Unlike the split screen, Transfer and Split roots are offered here as well.
        /// </summary>
        private void ExpenseClick(IControl _sender)
        {
            Context[CONTEXT_KEY_ROOT_TAG] = new TagCategory[] { 
                TagCategory.Income,
                TagCategory.Expense,
                TagCategory.Transfer,
                TagCategory.Split
            };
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

        /// <summary>
        /// Without conversion the transaction is saved directly; with it, saving moves on to the
        /// converted-sum screen through ApplyRatesResult.
        /// </summary>
        private void SaveTransaction(IControl _sender)
        {
            if (m_transaction.NeedsCurrencyConversion())
            {
                m_businessLogic.ApplyCurrencyRatesToTransaction(m_transaction, new TransactionApplyRatesResult(this.ApplyRatesResult));
            }
            else
            {
                m_businessLogic.SaveTransaction(m_transaction, new OperationResult(this.SaveTransactionResult));
            }
        }

        /// <summary>
        /// Null and empty messages both count as success here. The converted entry and the changed
        /// sum go into Context, and the selected tag is cleared before navigating.
        /// </summary>
        private void ApplyRatesResult(string _errorMessage, TransactionEntry _entry, ApplyRateResult _changedSum)
        {
            if (m_disposed)
                return;

            if (_errorMessage == null || _errorMessage == string.Empty)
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

        /// <summary>
        /// The object returned by the save replaces the transaction in Context before returning to
        /// GeneralView.
        /// </summary>
        private void SaveTransactionResult(string _errorMessage, object _transaction)
        {
            if (m_disposed)
                return;

            if (_errorMessage == null || _errorMessage == string.Empty)
            {
                Context[CONTEXT_KEY_TRANSACTION] = _transaction;
                Navigate("GeneralView");
            }
            else
            {
                ShowError(GetLocalizedString(_errorMessage));
            }
        }

        private void CancelBtn_OnClick(IControl _sender)
        {
            Navigate("GeneralView");
        }

        /// <summary>
        /// Pairs with the early return in Construct: the screen forwards straight to sum editing.
        /// </summary>
        public void Init()
        {
            if (Context[CONTEXT_KEY_NAVIGATE_TO] != null)
            {
                SumClick(null); // Sum is selected => faster editing
            }
        }

        #endregion // Local event handlers

        #region BaseScreen overrides

        override protected void ScreenDispose()
        {
        }

        #endregion // BaseScreen overrides

        #endregion // Events
    }
}
