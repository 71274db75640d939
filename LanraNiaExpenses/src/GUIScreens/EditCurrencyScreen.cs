/*
 * Lets the user rename a currency and mark it as the home currency, then saves it through the
 * business logic and returns to the previous screen. The currency is read from the shared screen
 * context in the constructor. Construct builds either a Windows text box with a Save button or an
 * on-screen keyboard, chosen by the configured keyboard layout, and GetText reads from whichever
 * was built, so the OK handler works for both layouts. Saving is asynchronous: AddCurrency
 * receives the outcome, stores the saved currency in the context on success, and otherwise shows
 * the localized error.
 */
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.Storage;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
    public sealed class EditCurrencyScreen : BaseScreen, IScreen
    {
        public const string EDIT_CURRENCY_SCREEN_ID = "EditCurrency";

        /// <summary>
        /// Kept so the OK handler can read the toggle's Selected state and pass it to the save as
        /// the home flag.
        /// </summary>
        LabelButton m_isHomeBtn;
        /// <summary>
        /// Only one of m_winKeyBoard and m_keyboard is created by Construct and the other stays
        /// null; Init and GetText test m_winKeyBoard to tell which layout is in use.
        /// </summary>
        WinTextBox m_winKeyBoard;
        IForm m_form;
        Keyboard m_keyboard;

        Currency m_currency;

        public EditCurrencyScreen( IForm _form, IBusinessLogicProvider _business )
            : base( _form, _business )
        {
            m_form = _form;

            // The caller must store the currency under this key before this screen is created,
            // because Construct reads its IsHome and Label without a null check.
            m_currency = (Currency)Context[CONTEXT_KEY_CURRENCY];
        }

        #region IScreen Members

        public string ID
        {
            get { return EDIT_CURRENCY_SCREEN_ID; }
        }

        public void Construct( ScreenConfig _config, ControlBuilder _builder )
        {
            ///////////////////////////////////////////
            //
            // Cancel button
            ///////////////////////////////////////////
            LabelButton cancelBtn = _builder.CreateNavButton( _config.GetControlConfig( "X" ) );
            cancelBtn.Label = "X";
            cancelBtn.OnClick += CancelBtn_OnClick;
            ChildControls.Add( cancelBtn );

            LabelButton isHomeBtn = _builder.CreateFuncButton( _config.GetControlConfig( "is_home" ) );
            isHomeBtn.Label = GetLocalizedString( "is home" );
            // Sticky makes the button toggle, and it starts in the currency's current home state;
            // AlwaysSelected is added only when the currency is already home.
            isHomeBtn.Sticky = true;
            isHomeBtn.Selected = m_currency.IsHome;
            if ( m_currency.IsHome )
                isHomeBtn.AlwaysSelected = true;
            ChildControls.Add( isHomeBtn );
            m_isHomeBtn = isHomeBtn;

            if ( m_businessLogic.Config.KeyboardLayout == KeyboardMode.Windows )
            {
                ///////////////////////////////////////////
                //
                // Label for currency
                ///////////////////////////////////////////
                LabelButton okBtn = _builder.CreateNavButton( _config.GetControlConfig( "Save" ) );
                okBtn.OnClick += OKBtn_OnClick;
                ChildControls.Add( okBtn );

                m_winKeyBoard = _builder.CreateWinTextBox( _config.GetControlConfig( "win_textbox" ) );
                m_winKeyBoard.Text = m_currency.Label;
                // Caps the label at three characters, the same cap the keyboard branch sets.
                m_winKeyBoard.MaxLength = 3;
                // Clicking the text box saves, just as the Save button does.
                m_winKeyBoard.OnClick += OKBtn_OnClick;
                ChildControls.Add( m_winKeyBoard );

                okBtn.Label = GetLocalizedString( "Save currency" );
            }
            else
            {
                Keyboard keyboard = _builder.CreateKeyboard( _config, m_form.GetKeys( m_businessLogic.Config.KeyboardLayout ) );

                keyboard.TextButton.OnClick += OKBtn_OnClick;

                // An existing label prefills the text button and shows the save hint at once; for
                // an empty or null label a placeholder is shown and the hint waits until
                // FirstLetterPushed fires on the first typed letter.
                if ( m_currency.Label != null && m_currency.Label != string.Empty )
                {
                    keyboard.TextButton.Label = m_currency.Label;
                    ShowHint( GetLocalizedString( "push name to save" ) );
                }
                else
                {
                    keyboard.TextButton.OnFirstLetter += FirstLetterPushed;
                    keyboard.TextButton.SetPlaceHolder( GetLocalizedString( "Save currency" ) );
                }

                // Caps lock and the three-character cap are set before Init, matching the limit
                // used in the Windows branch.
                keyboard.CapsLock = true;
                keyboard.MaxLength = 3;
                keyboard.Init();
                ChildControls.Add( keyboard );
                m_keyboard = keyboard;
            }

            SetTitle( GetLocalizedString( "edit currency" ) );
        }

        private void FirstLetterPushed( IControl _sender )
        {
            ShowHint( GetLocalizedString( "push name to save" ) );
        }

        public void Init()
        {            
            // Only the Windows layout needs the form's Windows menu shown and the text box
            // initialized here; the keyboard's Init already ran in Construct.
            if ( m_winKeyBoard != null )
            {
                m_form.ShowWinMenu();
                m_winKeyBoard.Init();
            }
        }

        private string GetText()
        {
            if ( m_winKeyBoard != null )
                return m_winKeyBoard.Text;
            else
                return m_keyboard.TextButton.Label;
        }

        protected override void ScreenDispose()
        {
            // Runs on dispose in either layout, hiding the menu that Init shows for the Windows
            // layout.
            m_form.HideWinMenu();
        }

        #endregion

        private void OKBtn_OnClick( IControl _sender )
        {
            // The typed label is assigned to m_currency before the save call, so it stays assigned
            // even when the save reports an error.
            m_currency.Label = GetText();

            // The home flag is passed beside the currency instead of being set on it; AddCurrency
            // is the callback that receives the outcome.
            m_businessLogic.SaveCurrency( m_currency, m_isHomeBtn.Selected, AddCurrency );
        }

        private void AddCurrency( string _result, object _currency )
        {
            // The save callback can arrive after the screen is disposed; it then returns so no
            // navigation or error is shown on a closed screen.
            if ( m_disposed )
                return;

            // A null or empty result means success; any other string is used as a localization key
            // for the error message.
            if ( _result == null || _result == string.Empty )
            {
                // Replaces the context entry with the currency object handed back by the save, so
                // the previous screen reads the saved one.
                Context[CONTEXT_KEY_CURRENCY] = _currency;
                NavigateBack();
            }
            else
            {
                ShowError( GetLocalizedString( _result ) );
            }
        }

        private void CancelBtn_OnClick( IControl _sender )
        {
            NavigateBack();
        }
    }
}
