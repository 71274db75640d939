using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
	/// <summary>
	/// Screen, welches sich um die Bearbeitung von fixen Betr鋑en kmmert.
	/// </summary>
	public sealed class EditSumScreen : BaseScreen, IScreen
	{
		/// <summary>
		/// Desktop ID.
		/// </summary>
		public const string EDIT_SUM_SCREEN_ID = "EditSum";
		/// <summary>
		/// Calculator-Instanz
		/// </summary>
		private Calculator m_calc;

		/// <summary>
		/// Das zu bearbeitende Objekt
		/// </summary>
		private CurrencySum m_sum;

		/// <summary>
		/// Screeninitialisierer.
		/// </summary>
		/// <param name="_form">IForm</param>
		/// <param name="_business">IBusinessLogicProvider</param>
		public EditSumScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
		{

			// Context must hold a CurrencySum under CONTEXT_KEY_PARAMETER. Construct reads its Sum
			// without a null check.
			m_sum = (CurrencySum)Context[CONTEXT_KEY_PARAMETER];
		}

		/// <summary>
		/// Ersetzt durch <see cref="EDIT_SUM_SCREEN_ID"/>
		/// </summary>
		public string ID
		{
			get {return EDIT_SUM_SCREEN_ID;}
		}

		/// <summary>
		/// Wird von der GUI-Engine automatisch aufgerufen, um den Screen zu erstellen
		/// </summary>
		/// <param name="_config">ScreenConfig</param>
		/// <param name="_builder">ControlBuilder</param>
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			Calculator calc = _builder.CreateCalculator(_config);
			calc.Result = m_sum.Sum;
			calc.Init();
			m_calc = calc;
			m_calc.SumButton.OnClick+=new OnControlEvent(applyButtonClick);
			ChildControls.Add(calc);

			LabelButton ctrl = _builder.CreateNavButton(_config.GetControlConfig("apply"));
			ctrl.OnClick +=new OnControlEvent(applyButtonClick);
			ctrl.Label = GetLocalizedString("apply");
			ChildControls.Add(ctrl);
			
			ctrl = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			ctrl.OnClick +=new OnControlEvent(cancelButtonClick);
			ctrl.Label = GetLocalizedString("cancel");
			ChildControls.Add(ctrl);

			StaticLabel header = _builder.CreateLabel(_config.GetControlConfig("header"));
			ChildControls.Add(header);

			StaticLabel curr = _builder.CreateLabel(_config.GetControlConfig(CONTEXT_KEY_CURRENCY));
			ChildControls.Add(curr);
			// Without a currency, the label keeps whatever its config provides.
			if(m_sum.Currency!=null)
			{
				curr.Label = m_sum.Currency.Label;
			}

			header.Label = CurrentTitle+":";
		}

		/// <summary>
		/// Behandelt den Abbrechen-Klick.
		/// </summary>
		/// <param name="_sender">IControl</param>
		private void cancelButtonClick(IControl _sender)
		{
			// Cancel writes no result to Context.
			NavigateBack();
			return;
		}

		/// <summary>
		/// Behandelt den Ausfhren-Klick.
		/// </summary>
		/// <param name="_sender">IControl</param>
		private void applyButtonClick(IControl _sender)
		{
			// m_sum is left unchanged. The caller receives, under CONTEXT_KEY_RESULT, a new
			// CurrencySum with the original currency and the calculator result.
			Context[CONTEXT_KEY_RESULT] = new CurrencySum(m_sum.Currency, m_calc.Result);
			NavigateBack();
		}

		/// <summary>
		/// Screen initialisieren
		/// </summary>
		public void Init()
		{
		}

		/// <summary>
		/// Screen freigeben
		/// </summary>
		protected override void ScreenDispose()
		{

		}
	}
}
