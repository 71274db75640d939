/*
 * Lets the user edit a currency's label and home flag, then saves it through the business logic.
 * The constructor reads the currency from the shared Context. Construct builds one of two inputs,
 * chosen by the configured keyboard layout: a WinCE text box with its own Save button, or an
 * on-screen keyboard whose text button also saves. Both inputs lead to OKBtn_OnClick, which copies
 * the text into the currency and starts an asynchronous save. AddCurrency receives the outcome: on
 * success it stores the saved currency back in Context and navigates back, and on failure it shows
 * the localized error.
 */
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class EditCurrencyScreen : BaseScreen, IScreen
	{
		public const string EDIT_CURRENCY_SCREEN_ID = "EditCurrency";

		private WinTextBox m_winKeyBoard;
		private IForm m_form;

		private Currency m_currency;

		private LabelButton m_isHomeBtn;
		private Keyboard m_keyboard;

		public EditCurrencyScreen(IForm _form, IBusinessLogicProvider _business) 
			: base(_form, _business) 
		{
			m_form = _form;
			// A Currency must be stored under CONTEXT_KEY_CURRENCY before this screen is built,
			// because Construct reads its IsHome and Label directly.
			m_currency = (Currency)Context[CONTEXT_KEY_CURRENCY];
		}

		#region IScreen Members

		public string ID
		{
			get { return EDIT_CURRENCY_SCREEN_ID; }
		}
		
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			LabelButton cancel = _builder.CreateNavButton(_config.GetControlConfig("X"));
			cancel.Label = GetLocalizedString("X");
			cancel.OnClick += new OnControlEvent(CancelBtn_OnClick);
			ChildControls.Add(cancel);

			LabelButton isHomeButton = _builder.CreateFuncButton(_config.GetControlConfig("is_home"));
			isHomeButton.Label = GetLocalizedString("is home");
			// The button's selection starts out mirroring IsHome, and OKBtn_OnClick later reads it
			// back as the home flag. A currency that is already home is also marked
			// AlwaysSelected.
			isHomeButton.Sticky = true;
			isHomeButton.Selected = m_currency.IsHome;
			if (m_currency.IsHome)
				isHomeButton.AlwaysSelected = true;
			ChildControls.Add(isHomeButton);
			m_isHomeBtn = isHomeButton;

			// Only one of m_winKeyBoard and m_keyboard is ever set. GetText and Init choose their
			// branch by whether m_winKeyBoard is non-null.
			if (m_businessLogic.Config.KeyboardLayout == LayoutType.WinCe)
			{
				LabelButton okBtn = _builder.CreateNavButton(_config.GetControlConfig("Save"));
				okBtn.OnClick += new OnControlEvent(OKBtn_OnClick);
				ChildControls.Add(okBtn);
				m_winKeyBoard = _builder.CreateWinTextBox(_config.GetControlConfig("win_textbox"));
				m_winKeyBoard.Text = m_currency.Label;
				// A label is capped at three characters, and the keyboard branch below applies the
				// same limit.
				m_winKeyBoard.MaxLength = 3;
				// Clicking the text box saves, just as the Save button does.
				m_winKeyBoard.OnClick += new OnControlEvent(OKBtn_OnClick);
				ChildControls.Add(m_winKeyBoard);
				okBtn.Label = GetLocalizedString("Save currency");
			}
			else
			{
				Keyboard keyboard = _builder.CreateKeyboard(_config, m_form.GetKeys(m_businessLogic.Config.KeyboardLayout));
				keyboard.TextButton.OnClick += new OnControlEvent(OKBtn_OnClick);
				// When a label already exists, it is prefilled and the save hint shows at once.
				// When the label is empty, a placeholder shows instead and the hint waits for the
				// first typed letter.
				if (m_currency.Label != null && m_currency.Label != string.Empty)
				{
					keyboard.TextButton.Label = m_currency.Label;
					ShowHint(GetLocalizedString("push name to save"));
				}
				else
				{
					keyboard.TextButton.OnFirstLetter += new OnControlEvent(FirstLetterPushed);
					keyboard.TextButton.SetPlaceHolder(GetLocalizedString("Save currency"));
				}
				keyboard.CapsLock = true;
				keyboard.MaxLength = 3;
				keyboard.Init();
				ChildControls.Add(keyboard);
				m_keyboard = keyboard;
			}
			SetTitle(GetLocalizedString("edit currency"));
		}

		private void FirstLetterPushed(IControl _sender)
		{
			ShowHint(GetLocalizedString("push name to save"));
		}

		public void Init()
		{
			// Only the WinCE branch needs the native menu shown and the text box initialized. The
			// keyboard was already initialized in Construct.
			if (m_winKeyBoard != null)
			{
				m_form.ShowWinMenu();
				m_winKeyBoard.Init();
			}
		}

		private string GetText()
		{
			if (m_winKeyBoard != null)
				return m_winKeyBoard.Text;

			return m_keyboard.TextButton.Label;
		}

		#endregion

		#region BaseScreen Members

		protected override void ScreenDispose()
		{
			// The WinCE menu is hidden on dispose whichever input branch was built.
			m_form.HideWinMenu();
		}

		#endregion

		private void OKBtn_OnClick(IControl _sender)
		{
			// The label is written into the currency before the save result is known, so the
			// object keeps the new text even if the save reports an error.
			m_currency.Label = GetText();
			m_businessLogic.SaveCurrency(m_currency, m_isHomeBtn.Selected,
				new OperationResult(AddCurrency));
		}

		private void AddCurrency(string _result, object _currency)
		{
			if (m_disposed)
				return;

			// A null or empty result means success. Any other value is treated as a message key
			// and passed through localization.
			if (_result == null || _result == string.Empty)
			{
				Context[CONTEXT_KEY_CURRENCY] = _currency;
				NavigateBack();
			}
			else
				ShowError(GetLocalizedString(_result));
		}

		private void CancelBtn_OnClick(IControl _sender)
		{
			NavigateBack();
		}
	}
}
