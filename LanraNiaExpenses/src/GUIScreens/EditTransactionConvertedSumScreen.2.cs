/*
 * Lets the user adjust the converted side of a transaction amount and, if needed, its rate. The
 * conversion data in Context decides whether the account-currency sum or the counterparty sum is
 * edited. The rate button opens the sum editor. When the screen is initialised again with its
 * result, a chain of callbacks runs: it creates a new rate with the same currencies, saves it,
 * reapplies rates to the transaction and rebinds the screen. Each callback in that chain does
 * nothing after disposal. Applying writes the calculator value into the transaction and saves it.
 */
using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
	/// <summary>
	/// Screen for adjusting the converted amount of a transaction.
	/// </summary>
	public sealed class EditTransactionConvertedSumScreen : BaseScreen, IScreen
	{
		public string ID { get { return EDIT_CONVERTED_SUM_SCREEN_ID; } }
		public const string EDIT_CONVERTED_SUM_SCREEN_ID = "EditTransactionConvertedSum";

		//<<members
		private TransactionEntry m_transaction;
		private Calculator m_calc;
		private StaticLabel m_header;
		private StaticLabel m_currency;
		private LabelButton m_rateBtn;
		/// <summary>
		/// The conversion data's ConvertedTag selects which sum is edited. It is replaced after
		/// rates are reapplied.
		/// </summary>
		private ApplyRateResult m_conversionData;
		/// <summary>
		/// Holds the rate entered in the sum editor between ApplyPopupResult and the AddRate
		/// callback.
		/// </summary>
		private decimal m_newRate;
		//>>members

		public EditTransactionConvertedSumScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business) 
		{
			m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
			m_conversionData = (ApplyRateResult)Context[CONTEXT_KEY_RATE];
		}

		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			//<<construct
		    m_header = _builder.CreateLabel(_config.GetControlConfig("header"));      
		    ChildControls.Add(m_header);

         m_currency = _builder.CreateLabel(_config.GetControlConfig(CONTEXT_KEY_CURRENCY));      
         ChildControls.Add(m_currency);

         Calculator calc = _builder.CreateCalculator(_config);
		   ChildControls.Add(calc);
		   m_calc = calc;

		   // The calculator's own sum button and the apply button both commit the value and save
		   // the transaction.
		   m_calc.SumButton.OnClick += new OnControlEvent(applyButtonClick);

         LabelButton okButton = _builder.CreateNavButton(_config.GetControlConfig("apply"));
         okButton.OnClick += new OnControlEvent(applyButtonClick);
         okButton.Label = GetLocalizedString("apply");
         ChildControls.Add(okButton);

         LabelButton cancelButton = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
         cancelButton.OnClick += new OnControlEvent(cancelButtonClick);
         cancelButton.Label = GetLocalizedString("cancel");
         ChildControls.Add(cancelButton);

         m_rateBtn = _builder.CreateNavButton(_config.GetControlConfig("rate"));
         m_rateBtn.OnClick += new OnControlEvent(rateButtonClick);
         ChildControls.Add(m_rateBtn);

			//>>construct
			Bind();
			// Bind runs before calc.Init, so the calculator starts from the bound sum.
			calc.Init();
         SetTitle(GetLocalizedString("adjust amount"));	
		}

		private void Bind()
		{
			// An Account conversion edits the sum in the account's currency. A Counterparty
			// conversion edits the transaction sum in the transaction currency. Any other category
			// leaves the calculator and labels as they are, though the rate label is always
			// refreshed.
			switch (m_conversionData.ConvertedTag)
			{
				case TagCategory.Account:
					m_calc.Result = m_transaction.SumAccountCurrency;
					m_header.Label = m_transaction.AccountTag.Name + " " + GetLocalizedString ("amount: ");
					m_currency.Label = m_transaction.AccountTag.Currency.Label;
					break;

				case TagCategory.Counterparty:
					m_calc.Result = m_transaction.Sum;
					m_header.Label = m_transaction.CounterpartyTag.Name + " " + GetLocalizedString("amount: ");
					m_currency.Label = m_transaction.TransactionCurrency.Label;
					break;
			}

			m_rateBtn.Label = m_conversionData.AppliedRate.ToString();
		}

		private void rateButtonClick(IControl _sender)
		{
			// The applied rate's value is wrapped as a sum with no currency for the sum editor.
			Context[CONTEXT_KEY_PARAMETER] = new CurrencySum(null, m_conversionData.AppliedRate.RateValue);
			Context[CONTEXT_KEY_RESULT_CALLBACK] = "sum";
			Navigate("EditSum", GetLocalizedString ("Rate value"));
		}

		public void Init()
		{
			ApplyPopupResult();
		}


		private void ApplyPopupResult()
		{
			// Any pending result is taken as the new rate value; the callback tag is only checked
			// for being set. The object-to-edit key is cleared on every Init.
			if (Context[CONTEXT_KEY_RESULT] != null && Context[CONTEXT_KEY_RESULT_CALLBACK] != null)
			{
				m_newRate = ((CurrencySum)Context[CONTEXT_KEY_RESULT]).Sum;
				Context[CONTEXT_KEY_RESULT] = null;
				Context[CONTEXT_KEY_RESULT_CALLBACK] = null;

				m_businessLogic.CreateRate(new GetRatesResult(AddRate));
			}

			Context[CONTEXT_KEY_OBJECT_TO_EDIT] = null;
		}

		private void AddRate(CurrencyRateCollection _result)
		{
			if (m_disposed)
				return;

			// Only the first rate in the collection returned by CreateRate is used.
			CurrencyRate rate = _result[0];
			rate.CurrencyFrom = m_conversionData.AppliedRate.CurrencyFrom;
			rate.CurrencyTo = m_conversionData.AppliedRate.CurrencyTo;
			rate.RateValue = m_newRate;
			// The start is one minute before midnight at the start of the transaction's day: a
			// transaction at 15:30 gives 23:59 on the previous day, so the rate covers the whole
			// transaction day.
			rate.StartDate = m_transaction.Date.Date.AddMinutes(-1);

			m_businessLogic.SaveRate(rate, new OperationResult(SaveRate));
		}

		private void SaveRate(string _errorMessage, object _operatedObject)
		{
			if (m_disposed)
				return;

			if (_errorMessage != null && _errorMessage != string.Empty)
				ShowError(GetLocalizedString(_errorMessage));
			else
				m_businessLogic.ApplyCurrencyRatesToTransaction(m_transaction, new TransactionApplyRatesResult(ApplyRatesResult));
		}

		private void ApplyRatesResult(string _errorMessage, TransactionEntry _entry, ApplyRateResult _conversionData)
		{
			if (m_disposed)
				return;

			if (_errorMessage != null && _errorMessage != string.Empty)
				ShowError(GetLocalizedString(_errorMessage));
			else
			{
				// The new conversion data replaces the old, and Bind refreshes the calculator,
				// labels and rate button.
				m_conversionData = _conversionData;
				Bind();
			}
		}

		private void cancelButtonClick(IControl _sender)
		{
			NavigateBack();
		}

		private void applyButtonClick(IControl _sender)
		{
			ApplyChanges();
			m_businessLogic.SaveTransaction(m_transaction, new OperationResult(SaveTransactionResult));
		}

		private void ApplyChanges()
		{
			switch (m_conversionData.ConvertedTag)
			{
				case TagCategory.Account:
					// An Account conversion goes through SetSumInAccountCurrency. For other
					// categories nothing is written, and the transaction is saved unchanged.
					m_transaction.SetSumInAccountCurrency(m_calc.Result);
					break;

				case TagCategory.Counterparty:
					m_transaction.Sum = m_calc.Result;
					break;
			}
		}

		private void SaveTransactionResult(string _errorMessage, object _transaction)
		{
			if (m_disposed)
				return;

			// On success the saved transaction is stored in Context and the screen goes to
			// GeneralView rather than back.
			if (_errorMessage == null || _errorMessage == string.Empty)
			{
				Context[CONTEXT_KEY_TRANSACTION] = _transaction;
				Navigate("GeneralView");
			}
			else
				ShowError(GetLocalizedString(_errorMessage));
		}

		#region Screen members

		protected override void ScreenDispose()
		{
			//<<Dispose
			//>>Dispose
		}
		#endregion

		//<<methods
		//>>methods

		#region data events handling
		//<<event handlers
		//>>event handlers
		#endregion

	}
}
