/*
 * Edits the amount and currency of the transaction held in the context, using a calculator and a
 * currency drop-down whose list arrives asynchronously after Init. With FastTransactionEntry
 * configured, the screen also offers save, discard and shortcut buttons to the transaction's tags
 * and date. Each shortcut first copies the entered amount and currency into the transaction, then
 * navigates to the matching editor. Saving goes through currency conversion when the transaction
 * needs it and straight to storage otherwise, returning to the general view on success. Without
 * fast entry, only apply and cancel are shown, and both return to the previous screen.
 */
namespace LanraNia.Expenses.GUIScreens {
	using System;
	using System.Collections;

	using System.Windows.Forms;

	using LanraNia.Expenses.Core;
	using LanraNia.Expenses.Storage;
	using LanraNia.Expenses.GUIEngine;
	using LanraNia.Expenses.GUIEngine.Controls;
	using LanraNia.Expenses.Utils;


	/// <summary>
	/// Screen to edit the amount of a transaction.
	/// </summary>
	public sealed class EditTransactionSumScreen : BaseScreen, IScreen {
		private TransactionEntry m_transaction;
		private	Calculator m_calc;
		private LabelButton m_currencyBtn;
		private SelectPopup m_currencySelect;
		private IList m_currencyList;

		public const string EDIT_TRANSACTION_SUM_SCREEN_ID = "EditTransactionSum";
		
		public EditTransactionSumScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business) {
			m_transaction = (TransactionEntry) Context[CONTEXT_KEY_TRANSACTION];
        }

		#region IScreen Members

		// This value is used by ScreneManager as screen id.
		public string ID { get { return EDIT_TRANSACTION_SUM_SCREEN_ID; } }

		public void Construct(ScreenConfig _config, ControlBuilder _builder) {			
			// A transaction without a currency shows the generic currency sign "¤" in place of a
			// currency name.
			LabelButton currencyBtn = _builder.CreateDropDownButton(_config.GetControlConfig(CONTEXT_KEY_CURRENCY));
			currencyBtn.OnClick += new OnControlEvent(CurrencySelect);
			currencyBtn.Sticky = true;
			if(m_transaction.TransactionCurrency != null)
				currencyBtn.Object = m_transaction.TransactionCurrency;
			else
				currencyBtn.Label = "¤";
			ChildControls.Add(currencyBtn);
			
			SelectPopup	popup = _builder.CreateSelectPopup(_config.GetControlConfig("currency_control"), 
				_config.GetControlConfig("currency_entry"), _config.GetControlConfig("currency_scroll_up"),
				_config.GetControlConfig("currency_scroll_down"));
			ChildControls.Add(popup);

			m_currencySelect = popup;
			
			m_currencyBtn = currencyBtn;

			Calculator calc = _builder.CreateCalculator(_config);
			calc.Result = m_transaction.Sum;
			calc.Init();
			m_calc = calc;
			ChildControls.Add(calc);

			SetTitle(GetLocalizedString("amount of transaction"));

			// In fast mode the config slots tag_1 to tag_4 hold the tag and date shortcuts;
			// otherwise tag_1 and tag_2 are reused for apply and cancel.
			if(m_businessLogic.Config.FastTransactionEntry) {
				LabelButton saveBtn = _builder.CreateNavButton(_config.GetControlConfig(CONTEXT_KEY_TRANSACTION));
				saveBtn.Label = GetLocalizedString(CONTEXT_KEY_TRANSACTION);
				saveBtn.OnClick += new OnControlEvent(SaveTransaction);
				ChildControls.Add(saveBtn);

				LabelButton cancelBtn = _builder.CreateNavButton(_config.GetControlConfig("X"));
				cancelBtn.Label = GetLocalizedString("X");
				cancelBtn.OnClick += new OnControlEvent(CancelBtn_OnClick);
				ChildControls.Add(cancelBtn);

				LabelButton tagBtn_1 = _builder.CreateNavButton(_config.GetControlConfig("tag_1"));
				tagBtn_1.Object = m_transaction.IncomeExpenseTag;
				tagBtn_1.OnClick += new OnControlEvent(TagBtn_OnClick);
				ChildControls.Add(tagBtn_1);

				LabelButton tagBtn_2 = _builder.CreateNavButton(_config.GetControlConfig("tag_2"));
				tagBtn_2.Object = m_transaction.CounterpartyTag;
				tagBtn_2.OnClick += new OnControlEvent(TagBtn_OnClick);
				ChildControls.Add(tagBtn_2);

				LabelButton tagBtn_3 = _builder.CreateNavButton(_config.GetControlConfig("tag_3"));
				// The date button has its own handler because the date is not an ITag, and
				// TagBtn_OnClick stores the clicked object as a tag.
				tagBtn_3.Object = m_transaction.Date;
				tagBtn_3.OnClick += new OnControlEvent(DateBtn_OnClick);
				ChildControls.Add(tagBtn_3);

				LabelButton tagBtn_4 = _builder.CreateNavButton(_config.GetControlConfig("tag_4"));
				tagBtn_4.Object = m_transaction.AccountTag;
				tagBtn_4.OnClick += new OnControlEvent(TagBtn_OnClick);
				ChildControls.Add(tagBtn_4);

			} else {
				LabelButton applyBtn =  _builder.CreateNavButton(_config.GetControlConfig("tag_1"));
				applyBtn.Label = GetLocalizedString("apply");
				applyBtn.OnClick +=new OnControlEvent(ApplyClick);
				// Only in normal mode does the calculator's sum button also apply; in fast mode it
				// is not wired here.
				calc.SumButton.OnClick += new OnControlEvent(ApplyClick);
				ChildControls.Add(applyBtn);


				LabelButton cancelBtn =  _builder.CreateNavButton(_config.GetControlConfig("tag_2"));
				cancelBtn.Label = GetLocalizedString("cancel");
				cancelBtn.OnClick +=new OnControlEvent(CancelClick);
				ChildControls.Add(cancelBtn);

				StaticLabel header_label = _builder.CreateLabel(_config.GetControlConfig("header"));
				ChildControls.Add(header_label);
				header_label.Label = CurrentTitle + ":";

			}
        }

		private void CancelClick(IControl _sender) {
			NavigateBack();
		}

        private void ApplyClick(IControl _sender) {
			ApplyChanges();
			NavigateBack();
        }

		/// <summary>
		/// Removes any selected tag left in the context, then opens the schedule editor for
		/// scheduled transactions and the date editor otherwise.
		/// </summary>
		private void DateBtn_OnClick(IControl _sender) {
			ApplyChanges();
			Context.Remove(CONTEXT_KEY_SELECTED_TAG);
			if(m_transaction.Schedule != null)
				Navigate("EditTransactionSchedule");
			else
				Navigate("EditTransactionDate");
		}

		/// <summary>
		/// Opens the popup only after FillCurrencies has supplied a list; before that, or when the
		/// popup is already open, a click hides it.
		/// </summary>
		private void CurrencySelect(IControl _sender) {
						if(!m_currencySelect.Visible && m_currencyList != null)
				m_currencySelect.Show(m_currencyList, new SelectPopup.SelectCallback(SetCurrency));
			else
				m_currencySelect.Hide();
		}

		/// <summary>
		/// A selection that is not a Currency leaves the button's currency unchanged, and the
		/// button is deselected in every case.
		/// </summary>
		private void SetCurrency(object _selected) {
			if(_selected is Currency)
				m_currencyBtn.Object = _selected;
			m_currencyBtn.Selected = false;
		}	

		/// <summary>
		/// Callback for GetCurrencies, ignored once the screen is disposed.
		/// </summary>
		private void FillCurrencies(CurrencyCollection _result) {
			if(m_disposed)
				return;
			m_currencyList = _result.AsArray;
		}
		public void Init() {
			m_businessLogic.GetCurrencies(new GetCurrenciesResult(this.FillCurrencies));
		}

		/// <summary>
		/// Stores the clicked button's object as the selected tag for EditTransactionTags; an
		/// object that is not an ITag is stored as null.
		/// </summary>
		private void TagBtn_OnClick(IControl _sender) {
			ApplyChanges();
			Context[CONTEXT_KEY_SELECTED_TAG] = ((IBusinessControl)_sender).Object as ITag;
			Navigate("EditTransactionTags");
		}

		protected override void ScreenDispose() {
		}
		#endregion
		/// <summary>
		/// Copies the calculator result into the transaction, and the drop-down's currency only
		/// when the button holds an object.
		/// </summary>
		private void ApplyChanges() {
			m_transaction.Sum = m_calc.Result;
			if(m_currencyBtn != null && m_currencyBtn.Object != null)
				m_transaction.TransactionCurrency = m_currencyBtn.Object as Currency;
		}

		/// <summary>
		/// Transactions needing conversion go through ApplyCurrencyRatesToTransaction and on to the
		/// converted-sum screen; all others are saved directly.
		/// </summary>
		private void SaveTransaction(IControl _sender) {
			ApplyChanges();
			if(m_transaction.NeedsCurrencyConversion())
				m_businessLogic.ApplyCurrencyRatesToTransaction(m_transaction, new TransactionApplyRatesResult(this.ApplyRatesResult));
			else
				m_businessLogic.SaveTransaction(m_transaction, new OperationResult(this.SaveTransactionResult));
		}
		

		

		/// <summary>
		/// A null or empty message means success, and the returned entry and rate result are placed
		/// in the context for EditTransactionConvertedSum. Otherwise the message is localized and
		/// shown, and the screen stays open.
		/// </summary>
		private void ApplyRatesResult(string _errorMessage, TransactionEntry _entry, ApplyRateResult _changedSum) {
			if(m_disposed)
				return;
			if(_errorMessage == null || _errorMessage == string.Empty) {
				Context[CONTEXT_KEY_TRANSACTION] = _entry;
				Context[CONTEXT_KEY_RATE] = _changedSum;
				Navigate("EditTransactionConvertedSum");
			} else
				ShowError(GetLocalizedString(_errorMessage));
		}

		/// <summary>
		/// On success the selected tag is dropped and the saved transaction is stored in the
		/// context before going to GeneralView.
		/// </summary>
		private void SaveTransactionResult(string _errorMessage, object _transaction) {
			if(m_disposed)
				return;
			if(_errorMessage == null || _errorMessage == string.Empty) {
				ClearContext();
				Context[CONTEXT_KEY_TRANSACTION] = _transaction;
				Navigate("GeneralView");
			} else
				ShowError(GetLocalizedString(_errorMessage));
		}

		/// <summary>
		/// Leaves without saving: clears the selected tag and returns to GeneralView.
		/// </summary>
		private void CancelBtn_OnClick(IControl _sender) {
			ClearContext();
			Navigate("GeneralView");
		}
		private void ClearContext() {
			Context.Remove(CONTEXT_KEY_SELECTED_TAG);
		}
	}
}
