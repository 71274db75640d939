/*
 * Edits a notes string passed in through the context parameter and returns the edited text as the
 * context result. It uses the same layout switch as the name editor: a Windows text box with a
 * Save button, or an on-screen keyboard, chosen by the configured keyboard layout, with GetText
 * reading whichever exists. Unlike the name editor, it puts the text box into multiline mode and
 * sets no maximum length on either input. Cancel navigates back without writing a result.
 */
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
    public sealed class EditNotesScreen : BaseScreen, IScreen
    {
        public const string EDIT_NOTES_SCREEN_ID = "EditNotes";

        /// <summary>
        /// Non-null only in the Windows layout; Init and GetText branch on it, and in the other
        /// layout m_keyboard is the input.
        /// </summary>
        WinTextBox m_winKeyBoard;
        IForm m_form;
        string m_string;
        Keyboard m_keyboard;

        public EditNotesScreen( IForm _form, IBusinessLogicProvider _business )
            : base( _form, _business )
        {
            m_form = _form;

            // Null when the parameter is absent or not a string, which makes the keyboard show the
            // placeholder instead of prefilled text.
            m_string = Context[CONTEXT_KEY_PARAMETER] as string;
        }

        #region IScreen Members

        public string ID
        {
            get { return EDIT_NOTES_SCREEN_ID; }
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

            if ( m_businessLogic.Config.KeyboardLayout == KeyboardMode.Windows )
            {
                ///////////////////////////////////////////
                //
                // Label for value
                ///////////////////////////////////////////
                LabelButton okBtn = _builder.CreateNavButton( _config.GetControlConfig( "Save" ) );
                okBtn.OnClick += OKBtn_OnClick;
                ChildControls.Add( okBtn );

                m_winKeyBoard = _builder.CreateWinTextBox( _config.GetControlConfig( "win_textbox" ) );
                m_winKeyBoard.Text = m_string;
                // Multiline mode is the one text-box setting this screen adds over the name
                // editor.
                m_winKeyBoard.SetMultilineMode();
                // Clicking the text box saves, just as the Save button does.
                m_winKeyBoard.OnClick += OKBtn_OnClick;
                ChildControls.Add( m_winKeyBoard );
                okBtn.Label = GetLocalizedString( "save" );
            }
            else
            {
                Keyboard keyboard = _builder.CreateKeyboard( _config, m_form.GetKeys(m_businessLogic.Config.KeyboardLayout) );

                keyboard.TextButton.OnClick += OKBtn_OnClick;

                // Existing notes prefill the text button and show the save hint at once; empty or
                // null notes get a placeholder, and the hint waits until FirstLetterPushed fires
                // on the first typed letter.
                if ( m_string != null && m_string != string.Empty )
                {
                    keyboard.TextButton.Label = m_string;
                    ShowHint( GetLocalizedString( "push name to save" ) );
                }
                else
                {
                    keyboard.TextButton.OnFirstLetter += FirstLetterPushed;
                    keyboard.TextButton.SetPlaceHolder( GetLocalizedString( "Save" ) );
                }

                keyboard.Init();
                ChildControls.Add( keyboard );
                m_keyboard = keyboard;
            }
        }

        private void FirstLetterPushed( IControl _sender )
        {
            ShowHint( GetLocalizedString( "push name to save" ) );
        }

        public void Init()
        {
            // Only the Windows layout needs the form's menu shown and the text box initialized;
            // the keyboard's Init already ran in Construct.
            if ( m_winKeyBoard != null )
            {
                m_form.ShowWinMenu();
                m_winKeyBoard.Init();
            }
        }

        private string GetText()
        {
            if ( m_winKeyBoard != null )
            {
                return m_winKeyBoard.Text;            
            }
            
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
            // The current text, possibly empty, is stored as the result before the screen returns
            // to its caller.
            Context[CONTEXT_KEY_RESULT] = GetText();

            NavigateBack();
        }

        private void CancelBtn_OnClick( IControl _sender )
        {
            NavigateBack();
        }
    }
}
