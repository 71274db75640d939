/*
 * Edits a tag's name, and for tags whose first parent is an account its currency, then saves it
 * under a chosen parent through the business logic. The tag and its parent or parents come from
 * the context; when two or more parents are given, a button toggles between the first two, and
 * SetLabels retitles the screen after the chosen parent's root. Currencies load asynchronously
 * into FillCurrencies, which preselects one and fills the list the drop-down popup shows. Saving
 * is asynchronous too: AddTag stores the saved tag as the selected tag and goes back, or shows the
 * localized error.
 */
using System;
using System.Collections.Generic;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
    public sealed class EditTagScreen : BaseScreen, IScreen
    {
        public const string EDIT_TAG_SCREEN_ID = "EditTag";

        WinTextBox m_winKeyBoard;
        IForm m_form;
        ITag m_tag;
        /// <summary>
        /// Holds at least one entry once the constructor has run; m_parentInd picks the entry the
        /// tag is saved under and whose root the labels name.
        /// </summary>
        ITag[] m_parents;
        LabelButton m_currencyBtn;
        LabelButton m_OKBtn;
        LabelButton m_parentBtn;
        /// <summary>
        /// Only ever 0 or 1, flipped by parentSelect.
        /// </summary>
        int m_parentInd = 0;

        /// <summary>
        /// Set only for the keyboard layout with an empty name, so SetLabels can put the
        /// placeholder on it; null otherwise.
        /// </summary>
        TextButton m_text;
        SelectPopup m_currencySelect;

        /// <summary>
        /// Stays null until FillCurrencies runs, and CurrencySelect will not open the popup before
        /// then.
        /// </summary>
        System.Collections.IList m_currencyList;
        Keyboard m_keyboard;

        public EditTagScreen( IForm _form, IBusinessLogicProvider _business )
            : base( _form, _business )
        {
            m_form = _form;

            // The caller supplies the tag to edit under this key; ScreenDispose removes the entry
            // again.
            m_tag = (ITag)Context[CONTEXT_KEY_TAG_TO_EDIT];

            // The selected-tag entry may hold an array of parents or a single tag; a single tag is
            // wrapped in a one-element array so the rest of the screen can index m_parents the
            // same way.
            m_parents = Context[CONTEXT_KEY_SELECTED_TAG] as ITag[];
            if ( m_parents == null )
            {
                m_parents = new ITag[] { (ITag)Context[CONTEXT_KEY_SELECTED_TAG] };
            }
        }

        private void FillCurrencies( CurrencyCollection _result )
        {
            // The currency callback can arrive after disposal, when the controls are no longer in
            // use, so it returns early.
            if ( m_disposed )
                return;

            // Preselects the tag's own currency, or for a new tag the first one returned, so Save
            // has a currency even if the user never opens the popup.
            m_currencyBtn.Object = m_tag.Currency != null ? m_tag.Currency : _result[0];
            // The full list is kept for the popup, while m_currencyBtn.Object carries the current
            // choice until Save.
            m_currencyList = _result.AsArray;
        }

        #region IScreen Members

        public string ID
        {
            get { return EDIT_TAG_SCREEN_ID; }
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

            ///////////////////////////////////////////
            //
            // Currency button
            ///////////////////////////////////////////
            if ( m_parents[0].Category == TagCategory.Account )
            {
                // Only an account parent gets the currency drop-down, its popup and the currency
                // fetch; for other tags m_currencyBtn stays null and Save leaves the tag's
                // currency unchanged.
                LabelButton currencyBtn = _builder.CreateDropDownButton( _config.GetControlConfig( CONTEXT_KEY_CURRENCY ) );
                ChildControls.Add( currencyBtn );
                currencyBtn.OnClick += CurrencySelect;
                currencyBtn.Sticky = true;

                SelectPopup currencySelect = _builder.CreateSelectPopup( _config.GetControlConfig( "currency_control" ),
                                                                        _config.GetControlConfig( "currency_entry" ),
                                                                        _config.GetControlConfig( "currency_scroll_up" ), _config.GetControlConfig( "currency_scroll_down" ) );
                ChildControls.Add( currencySelect );
                m_currencySelect = currencySelect;

                m_currencyBtn = currencyBtn;
                // Requested after m_currencyBtn is assigned, so FillCurrencies can set its Object
                // even if the callback runs at once.
                m_businessLogic.GetCurrencies( FillCurrencies );
            }

            // With several parents, a button shows the current parent's name and switches between
            // them on click.
            if ( m_parents.Length > 1 )
            {
                LabelButton btn = _builder.CreateNavButton( _config.GetControlConfig( CONTEXT_KEY_CURRENCY ) );
                btn.OnClick += parentSelect;
                btn.Sticky = true;
                ChildControls.Add( btn );
                m_parentBtn = btn;
            }

            ///////////////////////////////////////////
            //
            // Keyboard
            ///////////////////////////////////////////
            if ( m_businessLogic.Config.KeyboardLayout == KeyboardMode.Windows )
            {
                ///////////////////////////////////////////
                //
                // Apply
                ///////////////////////////////////////////
                m_OKBtn = _builder.CreateNavButton( _config.GetControlConfig( "Save" ) );
                m_OKBtn.OnClick += OKBtn_OnClick;
                ChildControls.Add( m_OKBtn );

                ///////////////////////////////////////////
                //
                // Keyboard text
                ///////////////////////////////////////////
                m_winKeyBoard = _builder.CreateWinTextBox( _config.GetControlConfig( "win_textbox" ) );
                m_winKeyBoard.Text = m_tag.Name;
                m_winKeyBoard.MaxLength = _builder.GetMaxTextLength();
                m_winKeyBoard.OnClick += OKBtn_OnClick;
                ChildControls.Add( m_winKeyBoard );
            }
            else
            {
                Keyboard keyboard = _builder.CreateKeyboard( _config, m_form.GetKeys(m_businessLogic.Config.KeyboardLayout ) );

                // An existing name prefills the text button and shows the save hint at once; an
                // empty or null name waits for the first letter and keeps the text button so
                // SetLabels can set its placeholder.
                if ( m_tag.Name != null && m_tag.Name != string.Empty )
                {
                    keyboard.TextButton.Label = m_tag.Name;
                    ShowHint( GetLocalizedString( "push name to save" ) );
                }
                else
                {
                    keyboard.TextButton.OnFirstLetter += FirstLetterPushed;
                    m_text = keyboard.TextButton;
                }

                // Registered after the branch so a click saves in both the prefilled and empty
                // cases.
                keyboard.TextButton.OnClick += OKBtn_OnClick;
                keyboard.MaxLength = _builder.GetMaxTextLength();
                keyboard.Init();
                ChildControls.Add( keyboard );
                m_keyboard = keyboard;
            }

            // Labels start from the first parent, matching m_parentInd's initial 0.
            SetLabels( m_parents[0] );
        }

        private void parentSelect( IControl _sender )
        {
            // Example: an index of 0 becomes 1 and 1 becomes 0, then the labels are rebuilt for
            // the newly chosen parent.
            m_parentInd = m_parentInd == 0 ? 1 : 0;

            SetLabels( m_parents[m_parentInd] );
        }

        /// <summary>
        /// Title, placeholder and Save label name the selected parent's root tag, while the parent
        /// button shows the parent's own name; each control is touched only if this layout created
        /// it.
        /// </summary>
        private void SetLabels( ITag selected )
        {
            SetTitle( GetLocalizedString( "edit" ) + " " + selected.Root.Name );

            if ( m_text != null )
            {
                m_text.SetPlaceHolder( GetLocalizedString( "Save" ) + " " + selected.Root.Name );
            }

            if ( m_OKBtn != null )
            {
                m_OKBtn.Label = GetLocalizedString( "Save" ) + " " + selected.Root.Name;
            }

            if ( m_parentBtn != null )
            {
                m_parentBtn.Label = m_parents[m_parentInd].Name;
            }
        }

        private void FirstLetterPushed( IControl _sender )
        {
            ShowHint( GetLocalizedString( "push name to save" ) );
        }

        private void CurrencySelect( IControl _sender )
        {
            // Opens the popup only when it is hidden and the currency list has arrived; any other
            // click hides it, so a click before loading leaves it hidden.
            if ( !m_currencySelect.Visible && m_currencyList != null )
                m_currencySelect.Show( m_currencyList, SetCurrency );
            else
                m_currencySelect.Hide();
        }

        private void SetCurrency( object _selected )
        {
            // A selection that is not a Currency keeps the current choice; either way the sticky
            // button is deselected once the popup reports back.
            if ( _selected is Currency )
                m_currencyBtn.Object = _selected;

            m_currencyBtn.Selected = false;
        }
       
        public void Init()
        {            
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
            // Removes the tag-to-edit entry when the screen is disposed; the selected-tag entry
            // stays in place.
            Context.Remove( CONTEXT_KEY_TAG_TO_EDIT );
            m_form.HideWinMenu();
        }

        #endregion

        private void OKBtn_OnClick( IControl _sender )
        {
            // Nothing is saved when no tag was found in the context.
            if ( m_tag == null )
                return;

            // Name and currency are written onto the tag before the save call, so they stay set
            // even if the save reports an error.
            m_tag.Name = GetText();

            // The currency is updated only when the drop-down exists and holds a choice; otherwise
            // the tag keeps its existing currency.
            if ( m_currencyBtn != null && m_currencyBtn.Object != null )
                m_tag.Currency = m_currencyBtn.Object as Currency;

            // The tag is saved under whichever parent is currently toggled.
            m_businessLogic.SaveTag( m_tag, m_parents[m_parentInd], AddTag );
        }

        private void AddTag( string _result, object _tag )
        {
            if ( m_disposed )
                return;

            // A null or empty result means success; any other string is used as a localization key
            // for the error message.
            if ( _result == null || _result == string.Empty )
            {
                // On success the saved tag from the callback replaces the selected-tag entry that
                // the constructor read as the parent or parents.
                Context[CONTEXT_KEY_SELECTED_TAG] = _tag;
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
