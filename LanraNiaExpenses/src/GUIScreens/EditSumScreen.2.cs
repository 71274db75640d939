/*
 * Lets the user change a CurrencySum passed in through the context, using a calculator seeded with
 * its amount. Apply, from either the Apply button or the calculator's sum button, puts a new
 * CurrencySum with the original currency and the calculator's result into the context as the
 * result, then navigates back. Cancel navigates back without setting a result.
 */
namespace LanraNia.Expenses.GUIScreens {
	using System.Windows.Forms;

	using LanraNia.Expenses.GUIEngine;
	using LanraNia.Expenses.GUIEngine.Controls;
	using LanraNia.Expenses.Core;
	using LanraNia.Expenses.Utils;


	/// <summary>
	/// Summary description for EditSumScreen.
	/// </summary>
	public sealed class EditSumScreen : BaseScreen, IScreen {
		private CurrencySum m_sum;
		private	Calculator m_calc;

		public const string EDIT_SUM_SCREEN_ID = "EditSum";
		
		public EditSumScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business) {
			m_sum = (CurrencySum)Context[CONTEXT_KEY_PARAMETER];
		}

		#region IScreen Members

		// This value is used by ScreneManager as screen id.
		public string ID { get { return EDIT_SUM_SCREEN_ID; } }

		/// <summary>
		/// The calculator's Result is set before calc.Init() is called. The currency label is
		/// filled only when the sum has a currency, and the header shows the current title followed
		/// by a colon.
		/// </summary>
		public void Construct(ScreenConfig _config, ControlBuilder _builder) {
			Calculator calc = _builder.CreateCalculator(_config);
			calc.Result = m_sum.Sum;
			calc.Init();
			m_calc = calc;
			m_calc.SumButton.OnClick += new OnControlEvent(applyButtonClick);
			ChildControls.Add(calc);

			LabelButton applyBtn =  _builder.CreateNavButton(_config.GetControlConfig("apply"));
			applyBtn.OnClick +=new OnControlEvent(applyButtonClick);
			applyBtn.Label = GetLocalizedString("apply");
			ChildControls.Add(applyBtn);

			LabelButton cancelBtn =  _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			cancelBtn.OnClick +=new OnControlEvent(cancelButtonClick);
			cancelBtn.Label = GetLocalizedString("cancel");
			ChildControls.Add(cancelBtn);

			StaticLabel header_label = _builder.CreateLabel(_config.GetControlConfig("header"));
			ChildControls.Add(header_label);

			StaticLabel currency_label = _builder.CreateLabel(_config.GetControlConfig(CONTEXT_KEY_CURRENCY));
			ChildControls.Add(currency_label);
			if(m_sum.Currency != null)
				currency_label.Label = m_sum.Currency.Label;

			header_label.Label = CurrentTitle + ":";
        }

        private void cancelButtonClick(IControl _sender) {
           	NavigateBack();
        }

        /// <summary>
        /// Builds a new CurrencySum rather than changing m_sum, so the passed object is not
        /// modified here and the change is visible only through CONTEXT_KEY_RESULT.
        /// </summary>
        private void applyButtonClick(IControl _sender) {
			Context[CONTEXT_KEY_RESULT] = new CurrencySum(m_sum.Currency, m_calc.Result);
			NavigateBack();
        }

		public void Init(){}

        protected override void ScreenDispose()
        {
           
        }
		#endregion
	}
}
