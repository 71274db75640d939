using System;
using System.Collections;

using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	/// <summary>
	/// Summary for EditTransactionSumScreen.
	/// 	
	/// </summary>
	public sealed class EditTransactionSumScreen : BaseScreen, IScreen
	{
		/// <summary>
		/// Description for EDIT_TRANSACTION_SUM_SCREEN_ID.
		/// </summary>
		public const string EDIT_TRANSACTION_SUM_SCREEN_ID="EditTransactionSum";

		/// <summary>
		/// Description for m_transaction.
		/// </summary>
		private TransactionEntry m_transaction;

		/// <summary>
		/// Description for m_calc.
		/// </summary>
		private Calculator m_calc;

		/// <summary>
		/// Description for m_currencyBtn.
		/// </summary>
		private LabelButton m_currencyBtn;

		/// <summary>
		/// Description for m_currencySelect.
		/// </summary>
		private SelectPopup m_currencySelect;

		/// <summary>
		/// Description for m_currencyList.
		/// </summary>
		private IList m_currencyList;

		/// <summary>
		/// Description for EditTransactionSumScreen.
		/// </summary>
		/// <param name="_form">Pram for _form.</param>
		/// <param name="_business">Pram for _business.</param>
		public EditTransactionSumScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
		{
			// Context must hold a TransactionEntry under CONTEXT_KEY_TRANSACTION. Construct
			// dereferences it without a null check.
			m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
		}

		/// <summary>
		/// Description for ID.
		/// </summary>
		public string ID
		{
			get {return EDIT_TRANSACTION_SUM_SCREEN_ID;}
		}

		/// <summary>
		/// Description for Construct.
		/// </summary>
		/// <param name="_config">Pram for _config.</param>
		/// <param name="_builder">Pram for _builder.</param>
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			LabelButton ctrl = _builder.CreateDropDownButton(_config.GetControlConfig(CONTEXT_KEY_CURRENCY));
			ctrl.OnClick +=new OnControlEvent(CurrencySelect);
			ctrl.Sticky = true;
			// Without a transaction currency, the button shows the generic currency sign.
			// ApplyChanges then leaves the currency untouched until one is picked.
			if(m_transaction.TransactionCurrency!=null)
			{
				ctrl.Object = m_transaction.TransactionCurrency;
			}
			else
			{
				ctrl.Label = "¤";
			}
			ChildControls.Add(ctrl);

			SelectPopup popup = _builder.CreateSelectPopup(_config.GetControlConfig("currency_control"),
				_config.GetControlConfig("currency_entry"),
				_config.GetControlConfig("currency_scroll_up"),
				_config.GetControlConfig("currency_scroll_down"));
			ChildControls.Add(popup);
			m_currencySelect = popup;
			m_currencyBtn = ctrl;

			Calculator calc = _builder.CreateCalculator(_config);
			calc.Result = m_transaction.Sum;
			calc.Init();
			m_calc = calc;
			ChildControls.Add(calc);

			SetTitle(GetLocalizedString("amount of transaction"));

			// Fast entry turns this screen into the whole transaction form. It gets save and
			// cancel, plus four buttons carrying the income/expense tag, counterparty tag, date
			// and account tag as their Object.
			if(m_businessLogic.Config.FastTransactionEntry)
			{
				LabelButton save = _builder.CreateNavButton(_config.GetControlConfig(CONTEXT_KEY_TRANSACTION));
				save.Label = GetLocalizedString(CONTEXT_KEY_TRANSACTION);
				save.OnClick +=new OnControlEvent(SaveTransaction);
				ChildControls.Add(save);

				LabelButton cancel = _builder.CreateNavButton(_config.GetControlConfig("X"));
				cancel.Label = "X";
				cancel.OnClick+=new OnControlEvent(CancelBtn_OnClick);
				ChildControls.Add(cancel);

				LabelButton tag1 = _builder.CreateNavButton(_config.GetControlConfig("tag_1"));
				tag1.Object = m_transaction.IncomeExpenseTag;
				tag1.OnClick +=new OnControlEvent(TagBtn_OnClick);
				ChildControls.Add(tag1);

				LabelButton tag2 = _builder.CreateNavButton(_config.GetControlConfig("tag_2"));
				tag2.Object = m_transaction.CounterpartyTag;
				tag2.OnClick +=new OnControlEvent(TagBtn_OnClick);
				ChildControls.Add(tag2);

				LabelButton tag3 = _builder.CreateNavButton(_config.GetControlConfig("tag_3"));
				tag3.Object = m_transaction.Date;
				tag3.OnClick +=new OnControlEvent(DateBtn_OnClick);
				ChildControls.Add(tag3);

				LabelButton tag4 = _builder.CreateNavButton(_config.GetControlConfig("tag_4"));
				tag4.Object = m_transaction.AccountTag;
				tag4.OnClick +=new OnControlEvent(TagBtn_OnClick);
				ChildControls.Add(tag4);
			} else
			{
				LabelButton saveSingle = _builder.CreateNavButton(_config.GetControlConfig("tag_1"));
				saveSingle.Label = GetLocalizedString("apply");
				saveSingle.OnClick+=new OnControlEvent(ApplyClick);
				// Both this button and the calculator's sum button commit the amount and go back.
				m_calc.SumButton.OnClick +=new OnControlEvent(ApplyClick);
				ChildControls.Add(saveSingle);

				LabelButton cancelSingle = _builder.CreateNavButton(_config.GetControlConfig("tag_2"));
				cancelSingle.Label = GetLocalizedString("cancel");
				cancelSingle.OnClick +=new OnControlEvent(CancelClick);
				ChildControls.Add(cancelSingle);

				StaticLabel header = _builder.CreateLabel(_config.GetControlConfig("header"));
				ChildControls.Add(header);
				header.Label = CurrentTitle+":";

			}
		}

		/// <summary>
		/// Description for CancelClick.
		/// </summary>
		/// <param name="_sender">Pram for _sender.</param>
		private void CancelClick(IControl _sender)
		{
			NavigateBack();
		}

		/// <summary>
		/// Description for ApplyClick.
		/// </summary>
		/// <param name="_sender">Pram for _sender.</param>
		private void ApplyClick(IControl _sender)
		{
			ApplyChanges();
			NavigateBack();
		}

		/// <summary>
		/// Description for DateBtn_OnClick.
		/// </summary>
		/// <param name="_sender">Pram for _sender.</param>
		private void DateBtn_OnClick(IControl _sender)
		{
			ApplyChanges();
			Context.Remove(CONTEXT_KEY_SELECTED_TAG);
			// A transaction with a schedule opens the schedule editor; otherwise the plain date
			// editor opens.
			if(m_transaction.Schedule!=null)
			{
				Navigate("EditTransactionSchedule");
			} else
			{
				Navigate("EditTransactionDate");
			}
		}

		/// <summary>
		/// Description for CurrencySelect.
		/// </summary>
		/// <param name="_sender">Pram for _sender.</param>
		private void CurrencySelect(IControl _sender)
		{
			// Until FillCurrencies has delivered the list, a click only hides the popup.
			if(!m_currencySelect.Visible && m_currencyList!=null)
			{
				m_currencySelect.Show(m_currencyList, new SelectPopup.SelectCallback(SetCurrency));
			} else
			{
				m_currencySelect.Hide();
			}
		}

		/// <summary>
		/// Description for SetCurrency.
		/// </summary>
		/// <param name="_selected">Pram for _selected.</param>
		private void SetCurrency(object _selected)
		{
			// A selection that is not a Currency leaves the button unchanged, but the button is
			// always deselected.
			if(_selected is Currency)
			{
				m_currencyBtn.Object = _selected;
			}
			m_currencyBtn.Selected = false;
		}

		/// <summary>
		/// Description for FillCurrencies.
		/// </summary>
		/// <param name="_result">Pram for _result.</param>
		private void FillCurrencies(CurrencyCollection _result)
		{
			// Currencies arrive through a callback that may come after the screen was disposed. In
			// that case the result is dropped.
			if(m_disposed)
			{
				return;
			}
			m_currencyList = _result.AsArray;
		}

		/// <summary>
		/// Description for Init.
		/// </summary>
		public void Init()
		{
			m_businessLogic.GetCurrencies(new GetCurrenciesResult(FillCurrencies));
		}

		/// <summary>
		/// Description for TagBtn_OnClick.
		/// </summary>
		/// <param name="_sender">Pram for _sender.</param>
		private void TagBtn_OnClick(IControl _sender)
		{
			// Sub-editors are opened only after ApplyChanges, so the typed amount and currency are
			// kept in the transaction.
			ApplyChanges();
			Context[CONTEXT_KEY_SELECTED_TAG] = ((IBusinessControl)_sender).Object as ITag;
			Navigate("EditTransactionTags");
		}

		/// <summary>
		/// Description for ScreenDispose.
		/// </summary>
		protected override void ScreenDispose()
		{
		}

		/// <summary>
		/// Description for ApplyChanges.
		/// </summary>
		private void ApplyChanges()
		{
			m_transaction.Sum = m_calc.Result;
			// The currency is only overwritten when one has been chosen. Otherwise the transaction
			// keeps its current currency.
			if(m_currencyBtn!=null && m_currencyBtn.Object!=null)
			{
				m_transaction.TransactionCurrency = m_currencyBtn.Object as Currency;
			}
		}

		/// <summary>
		/// Description for SaveTransaction.
		/// </summary>
		/// <param name="_sender">Pram for _sender.</param>
		private void SaveTransaction(IControl _sender)
		{
			ApplyChanges();
			// A transaction needing conversion is not saved here. Rates are applied first, and
			// EditTransactionConvertedSum receives the entry and the rate result through Context.
			if(m_transaction.NeedsCurrencyConversion())
			{
				m_businessLogic.ApplyCurrencyRatesToTransaction(m_transaction, new TransactionApplyRatesResult(ApplyRatesResult));
				return;
			}
			m_businessLogic.SaveTransaction(m_transaction, new OperationResult(SaveTransactionResult));
		}

		/// <summary>
		/// Description for ApplyRatesResult.
		/// </summary>
		/// <param name="_errorMessage">Pram for _errorMessage.</param>
		/// <param name="_entry">Pram for _entry.</param>
		/// <param name="_changedSum">Pram for _changedSum.</param>
		private void ApplyRatesResult(string _errorMessage, TransactionEntry _entry, ApplyRateResult _changedSum)
		{
			if(m_disposed)
			{
				return;
			}
			// A null or empty message means success. Otherwise a localized error is shown and the
			// screen stays.
			if(_errorMessage==null || _errorMessage==string.Empty)
			{
				Context[CONTEXT_KEY_TRANSACTION]=_entry;
				Context[CONTEXT_KEY_RATE]=_changedSum;
				Navigate("EditTransactionConvertedSum");
				return;
			}
			ShowError(GetLocalizedString(_errorMessage));
		}

		/// <summary>
		/// Description for SaveTransactionResult.
		/// </summary>
		/// <param name="_errorMessage">Pram for _errorMessage.</param>
		/// <param name="_transaction">Pram for _transaction.</param>
		private void SaveTransactionResult(string _errorMessage, object _transaction)
		{
			if(m_disposed)
			{
				return;
			}
			if(_errorMessage==null || _errorMessage==string.Empty)
			{
				// The selected tag is removed, and the saved transaction is handed to GeneralView
				// through Context.
				ClearContext();
				Context[CONTEXT_KEY_TRANSACTION] = _transaction;
				Navigate("GeneralView");
				return;
			}
			ShowError(GetLocalizedString(_errorMessage));
		}

		/// <summary>
		/// Description for CancelBtn_OnClick.
		/// </summary>
		/// <param name="_sender">Pram for _sender.</param>
		private void CancelBtn_OnClick(IControl _sender)
		{
			// Cancel in fast entry goes to GeneralView rather than back, and nothing is saved.
			ClearContext();
			Navigate("GeneralView");
		}

		/// <summary>
		/// Description for ClearContext.
		/// </summary>
		private void ClearContext()
		{
			Context.Remove(CONTEXT_KEY_SELECTED_TAG);
		}
	}
}
