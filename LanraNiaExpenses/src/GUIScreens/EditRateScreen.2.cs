/*
 * Lets the user edit a currency rate taken from the shared Context: the source and target
 * currencies come from popup lists, and the start date and rate value are edited on separate
 * screens. Construct builds the controls and keeps the ones it needs in fields. Init must run
 * after it: Init first applies any result left in Context by the date or sum editor, then shows
 * the rate on the buttons, then asks the business logic for currencies. The currency popups open
 * only once that request has filled the list. Saving hands the rate to the business logic, and on
 * success the screen puts the saved object back into Context and navigates back.
 */
using System;
using System.Collections;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
	/// <summary>
	/// Screen for editing a currency rate.
	/// </summary>
	public sealed class EditRateScreen : BaseScreen, IScreen
	{
		public string ID { get { return EDIT_RATE_SCREEN_ID; } }
		public const string EDIT_RATE_SCREEN_ID = "EditRate";

		//<<members
		private CurrencyRate m_rate;
		private LabelButton m_currencyToBtn;
		private LabelButton m_currencyFromBtn;
      private LabelButton m_sumButton;
		private LabelButton m_dateButton;
		private SelectPopup m_currencyToSelect;
		private SelectPopup m_currencyFromSelect;
		private IList m_currencyList;
		//>>members

		public EditRateScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business) 
		{
         // The rate is read from Context when the screen is created, and every handler below reads
         // and writes this field.
         m_rate = (CurrencyRate) Context[CONTEXT_KEY_RATE];
		}

		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			//<<construct
         LabelButton saveRateBtn = _builder.CreateNavButton(_config.GetControlConfig("Save rate"));
			saveRateBtn.Label = GetLocalizedString("Save rate");
			saveRateBtn.OnClick += new OnControlEvent(SaveRate);
         ChildControls.Add(saveRateBtn);

			LabelButton xbutton = _builder.CreateNavButton(_config.GetControlConfig("X"));
			xbutton.Label = GetLocalizedString("X");
			xbutton.OnClick += new OnControlEvent(CancelBtn_OnClick);
			ChildControls.Add(xbutton);


			LabelButton currencyToBtn = _builder.CreateDropDownButton(_config.GetControlConfig("currency_to"));      
			currencyToBtn.OnClick += new OnControlEvent(CurrencyToSelect);
         // Sticky is paired with SetToCurrency, which resets Selected after the popup returns a
         // choice.
         currencyToBtn.Sticky = true;
			ChildControls.Add(currencyToBtn);

			SelectPopup currencyToSelect = _builder.CreateSelectPopup(
				_config.GetControlConfig("currency_to_control"),
				_config.GetControlConfig("currency_to_entry"),
				_config.GetControlConfig("currency_to_scroll_up"),
				_config.GetControlConfig("currency_to_scroll_down"));
			ChildControls.Add(currencyToSelect);


			LabelButton currencyFromBtn = _builder.CreateDropDownButton(_config.GetControlConfig("currency_from"));      
			currencyFromBtn.OnClick += new OnControlEvent(CurrencyFromSelect);
         currencyFromBtn.Sticky = true;
			ChildControls.Add(currencyFromBtn);

			SelectPopup currencyFromSelect = _builder.CreateSelectPopup(
				_config.GetControlConfig("currency_from_control"),
				_config.GetControlConfig("currency_from_entry"),
				_config.GetControlConfig("currency_from_scroll_up"),
				_config.GetControlConfig("currency_from_scroll_down"));
			ChildControls.Add(currencyFromSelect);

         m_sumButton = _builder.CreateNavButton(_config.GetControlConfig("sum"));
         m_sumButton.OnClick += new OnControlEvent(NavigateEditSum);
         ChildControls.Add(m_sumButton);

         m_dateButton = _builder.CreateNavButton(_config.GetControlConfig("date"));
         m_dateButton.OnClick += new OnControlEvent(NavigateEditDate);
         ChildControls.Add(m_dateButton);

         StaticLabel tolabel = _builder.CreateLabel(_config.GetControlConfig("to"));
         tolabel.Label = GetLocalizedString("to");
         ChildControls.Add(tolabel);

         StaticLabel ratevalueLabel = _builder.CreateLabel(_config.GetControlConfig("Rate value:"));
			ratevalueLabel.Label = GetLocalizedString("Rate value:");
			ChildControls.Add(ratevalueLabel);

			StaticLabel effectivelabel = _builder.CreateLabel(_config.GetControlConfig("Effective from:"));
			effectivelabel.Label = GetLocalizedString("Effective from:");
			ChildControls.Add(effectivelabel);

			//>>construct
         SetTitle(GetLocalizedString("new rate"));	

			// The popup and currency button fields are assigned only here, so BindRate and the
			// popup handlers work only after Construct has finished.
			m_currencyToSelect = currencyToSelect;
			m_currencyFromSelect = currencyFromSelect;
			m_currencyToBtn = currencyToBtn;
			m_currencyFromBtn = currencyFromBtn;
		}

		/// <summary>
		/// Copies the rate onto the buttons. A currency that is not set shows the generic currency
		/// sign as its label. The rate value uses the general "g" format, so 1.25 shows as "1.25".
		/// </summary>
		private void BindRate()
		{
			if (m_rate.CurrencyTo != null)
            m_currencyToBtn.Object = m_rate.CurrencyTo;
         else
            m_currencyToBtn.Label = "\u00A4";

			if (m_rate.CurrencyFrom != null)
            m_currencyFromBtn.Object = m_rate.CurrencyFrom;
         else
            m_currencyFromBtn.Label = "\u00A4";

			m_dateButton.Label = m_rate.StartDate.ToString(DatePicker.FORMAT, DatePicker.s_format);
			m_sumButton.Label = m_rate.RateValue.ToString("g", Calculator.s_format);
		}

		private void NavigateEditDate(IControl _sender)
		{
			// DateTime.MinValue is treated as "no date yet", so the date picker opens at the
			// current time instead.
			if (m_rate.StartDate == DateTime.MinValue)
				Context[CONTEXT_KEY_PARAMETER] = DateTime.Now;
			else
				Context[CONTEXT_KEY_PARAMETER] = m_rate.StartDate;

			// The callback tag tells ApplyPopupResult how to read the result when this screen is
			// initialised again.
			Context[CONTEXT_KEY_RESULT_CALLBACK] = "date";
			Navigate("EditDate", GetLocalizedString("Rate date"));
		}

		private void NavigateEditSum(IControl _sender)
		{
			// The rate value is wrapped in a CurrencySum with no currency so the sum editor can
			// edit it.
			Context[CONTEXT_KEY_PARAMETER] = new CurrencySum(null, m_rate.RateValue);
			Context[CONTEXT_KEY_RESULT_CALLBACK] = "sum";
			// The title is built from the current button labels, for example "¤ to ¤ rate value"
			// while no currencies are chosen.
			Navigate("EditSum", m_currencyFromBtn.Label + " " + GetLocalizedString("to") + " " + m_currencyToBtn.Label + " " + GetLocalizedString("rate value"));
		}

		private void CurrencyToSelect(IControl _sender)
		{
			// Toggles the popup. It opens only when it is hidden and the currency list has
			// arrived, so a click before the list is loaded just hides it.
			if (!m_currencyToSelect.Visible && m_currencyList != null)
				m_currencyToSelect.Show(m_currencyList, new SelectPopup.SelectCallback(SetToCurrency));
			else
				m_currencyToSelect.Hide();
		}

		private void SetToCurrency(object _selected)
		{
			// Any selection that is not a Currency, including null, leaves the rate unchanged, but
			// the button is deselected in every case.
			if (_selected is Currency)
			{
				m_rate.CurrencyTo = (Currency)_selected;
				BindRate();
			}

			m_currencyToBtn.Selected = false;
		}

		
		private void CurrencyFromSelect(IControl _sender)
		{
			// Mirrors CurrencyToSelect for the source currency, sharing the same currency list.
			if (!m_currencyFromSelect.Visible && m_currencyList != null)
				m_currencyFromSelect.Show(m_currencyList, new SelectPopup.SelectCallback(SetFromCurrency));
			else
				m_currencyFromSelect.Hide();
		}

		private void SetFromCurrency(object _selected)
		{
			if (_selected is Currency)
			{
				m_rate.CurrencyFrom = (Currency)_selected;
				BindRate();
			}

			m_currencyFromBtn.Selected = false;
		}


		private void FillCurrencies(CurrencyCollection _result)
		{
			// This callback can arrive after the screen has been disposed, and in that case the
			// result is dropped.
			if (m_disposed)
				return;

			m_currencyList = _result.AsArray;
		}

		public void Init()
		{
			// The returned result is applied before binding so that the buttons show the value
			// just edited. Currencies are fetched again on every Init.
			ApplyPopupResult();
			BindRate();

			m_businessLogic.GetCurrencies(new GetCurrenciesResult(FillCurrencies));
		}

		private void ApplyPopupResult()
		{
			// The result is consumed once: both keys are cleared afterwards, so a later Init does
			// not apply it again. An unknown callback tag still clears the keys without changing
			// the rate.
			if (Context[CONTEXT_KEY_RESULT] != null && Context[CONTEXT_KEY_RESULT_CALLBACK] != null)
			{
				switch (Context[CONTEXT_KEY_RESULT_CALLBACK].ToString())
				{
					case "sum": m_rate.RateValue = ((CurrencySum)Context[CONTEXT_KEY_RESULT]).Sum; break;
					case "date": m_rate.StartDate = (DateTime)Context[CONTEXT_KEY_RESULT]; break;
				}

				Context[CONTEXT_KEY_RESULT] = null;
				Context[CONTEXT_KEY_RESULT_CALLBACK] = null;
			}
		}
		private void SaveRate(IControl _sender)
		{
			m_businessLogic.SaveRate(m_rate, new OperationResult(SaveRateResult));
		}

      private void SaveRateResult(string _errorMessage, object _rate)
      {
         if (m_disposed)
            return;
			// A null or empty message means success. The saved object is then left in Context
			// under the rate key for the screen being returned to.
			if (_errorMessage == null || _errorMessage == string.Empty)
			{
				Context[CONTEXT_KEY_RATE] = _rate;
				NavigateBack();
			}
			else
				ShowError(GetLocalizedString(_errorMessage));
      }
		
      private void CancelBtn_OnClick(IControl _sender)
      {
         NavigateBack();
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
