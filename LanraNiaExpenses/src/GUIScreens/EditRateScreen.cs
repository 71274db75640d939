/*
 * Edits one currency rate held in the shared screen context: its two currencies, its value and the
 * date it takes effect. Construct builds the controls once, and Init runs on each visit. Init
 * first applies any value returned by the EditSum or EditDate screen, then refreshes the button
 * labels, then asks the business layer for the currency list. The two currency buttons are usable
 * only after that list has arrived. Saving runs asynchronously through the business layer. On
 * success the saved rate is written back to the context before the screen navigates back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;
using LanraNia.Expenses.GUIEngine.Controls;
namespace LanraNia.Expenses.GUIScreens {
    public sealed class EditRateScreen : BaseScreen, IScreen {
        #region Constants
        public const string EDIT_RATE_SCREEN_ID	= "EditRate";
        #endregion

        #region Private member fields
        /// <summary>
        /// The rate being edited, read from the context when the screen is created. Popup results
        /// and currency picks change this object directly, and SaveRate passes this same object to
        /// the business layer.
        /// </summary>
        private CurrencyRate m_rate;

        /// <summary>
        /// These buttons are kept in fields so BindRate can relabel them and the currency popups
        /// can re-enable them after each selection.
        /// </summary>
        private LabelButton m_currencyToBtn;
        private LabelButton m_currencyFromBtn;
        private LabelButton m_sumButton;
        private LabelButton m_dateButton;

        private SelectPopup m_currencyToSelect;
        private SelectPopup m_currencyFromSelect;

        // Helper array
        private IList m_currencyList;
        #endregion

        #region Construction
        public EditRateScreen( IForm _form, IBusinessLogicProvider _business ) : base( _form, _business ) {
            // The caller must place a CurrencyRate under CONTEXT_KEY_RATE before this screen is
            // created; any other type makes the cast throw.
            m_rate = (CurrencyRate)Context[ CONTEXT_KEY_RATE ];
        }
        #endregion

        #region IScreen Members

        public string ID	{ 
            get	{ 
                return EDIT_RATE_SCREEN_ID; 
            }
        }

        /// <summary>
        /// Each control is added to ChildControls as soon as it is built. Each popup is kept in a
        /// field together with the button that opens it, so the click handlers can find the right
        /// pair.
        /// </summary>
        public void Construct( ScreenConfig _config, ControlBuilder _builder ) {
            LabelButton button;
            StaticLabel label;
            SelectPopup popup;

            button						= _builder.CreateNavButton( _config.GetControlConfig( "Save rate" ) );
            button.Label				= GetLocalizedString( "Save rate" );
            button.OnClick				+= new OnControlEvent( SaveRate );
            ChildControls.Add( button ); // Save button
            button						= _builder.CreateNavButton( _config.GetControlConfig( "X" ) );
            button.Label				= "X";
            button.OnClick				+=new OnControlEvent(CancelBtn_OnClick);
            ChildControls.Add( button ); // Cancel button
            button						= _builder.CreateDropDownButton( _config.GetControlConfig( "currency_to" ) );
            button.OnClick				+= new OnControlEvent( CurrencyToSelect );
            button.Sticky				= true; // mark disabled until popup is closed
            ChildControls.Add( button ); // Button to open currency to popup
            popup						= _builder.CreateSelectPopup( 
                                              _config.GetControlConfig( "currency_to_control" ),
                                              _config.GetControlConfig( "currency_to_entry" ),
                                              _config.GetControlConfig( "currency_to_scroll_up" ),
                                              _config.GetControlConfig( "currency_to_scroll_down" )
                                          );
            ChildControls.Add( popup ); // popup for selecting currency_to
            m_currencyToSelect			= popup;
            m_currencyToBtn				= button;
            button						= _builder.CreateDropDownButton( _config.GetControlConfig( "currency_from" ) );
            button.OnClick				+= new OnControlEvent( CurrencyFromSelect );
            button.Sticky				= true; // mark disabled until popup is closed
            ChildControls.Add( button ); // Button to open currency from popup
            popup						= _builder.CreateSelectPopup( 
                                              _config.GetControlConfig( "currency_from_control" ),
                                              _config.GetControlConfig( "currency_from_entry" ),
                                              _config.GetControlConfig( "currency_from_scroll_up" ),
                                              _config.GetControlConfig( "currency_from_scroll_down" )
                                          );
            ChildControls.Add( popup ); // popup for selecting currency_from
            m_currencyFromSelect		= popup;
            m_currencyFromBtn			= button;
            m_sumButton					= _builder.CreateNavButton( _config.GetControlConfig( "sum" ) );
            m_sumButton.OnClick			+= new OnControlEvent( NavigateEditSum );
            ChildControls.Add( m_sumButton ); // Rate value button
            m_dateButton				= _builder.CreateNavButton( _config.GetControlConfig( "date" ) );
            m_dateButton.OnClick		+= new OnControlEvent( NavigateEditDate );
            ChildControls.Add( m_dateButton ); // Start date button
            label						= _builder.CreateLabel( _config.GetControlConfig( "to" ) );
            label.Label					= GetLocalizedString( "to" );
            ChildControls.Add( label ); // "to" Label
            label						= _builder.CreateLabel( _config.GetControlConfig( "Rate value:" ) );
            label.Label					= GetLocalizedString( "Rate value:" );
            ChildControls.Add( label ); // "Rate value" Label
            label						= _builder.CreateLabel( _config.GetControlConfig( "Effective from:" ) );
            label.Label					= GetLocalizedString( "Effective from:" );
            ChildControls.Add( label ); // "Effective from" Label
            SetTitle( GetLocalizedString( "new rate" ) );
        } // Construct
        /// <summary>
        /// Copies the current rate values onto the buttons. A currency that is still unset shows
        /// the generic sign ¤ instead of a currency. The date and value are formatted with the same
        /// format settings used by the date picker and the calculator.
        /// </summary>
        private void BindRate() {
            if ( m_rate.CurrencyTo != null ) {
                m_currencyToBtn.Object	= m_rate.CurrencyTo;
            } else {
                m_currencyToBtn.Label	= "¤";
            }
            if ( m_rate.CurrencyFrom != null ) {
                m_currencyFromBtn.Object= m_rate.CurrencyFrom;
            } else {
                m_currencyFromBtn.Label	= "¤";
            }
            m_dateButton.Label			= m_rate.StartDate.ToString( DatePicker.FORMAT, DatePicker.s_format );
            m_sumButton.Label			= m_rate.RateValue.ToString( "g", Calculator.s_format );
        } // BindRate
        private void NavigateEditDate( IControl _sender ) {
            // DateTime.MinValue means no start date has been set yet, so the date screen opens at
            // the current time.
            if ( m_rate.StartDate == DateTime.MinValue ) {
                // Open a popup with Now as the initial value
                Context[ CONTEXT_KEY_PARAMETER ]	= DateTime.Now;
            } else {
                Context[ CONTEXT_KEY_PARAMETER ]	= m_rate.StartDate;
            }
            // The callback key tells ApplyPopupResult which rate field the returned value belongs
            // to when this screen is shown again.
            Context[ CONTEXT_KEY_RESULT_CALLBACK ]	= "date";
            Navigate( "EditDate", GetLocalizedString( "Rate date" ) );
        }
        private void NavigateEditSum( IControl _sender ) {
            // The CurrencySum has no currency and only carries the number, so the sum editor
            // starts from the current rate value.
            Context[ CONTEXT_KEY_PARAMETER ]		= new CurrencySum( null, m_rate.RateValue );
            Context[ CONTEXT_KEY_RESULT_CALLBACK ]	= "sum";
            // The title is built from the button labels. For example, with labels USD and EUR it
            // reads "USD to EUR rate value", using the localized words for "to" and "rate value".
            Navigate( "EditSum", m_currencyFromBtn.Label + " " + GetLocalizedString( "to" ) + " "
                      + m_currencyToBtn.Label + " " + GetLocalizedString( "rate value" ) );
        }

        private void CurrencyToSelect( IControl _sender ) {
            // The currency list stays null until GetCurrencies answers. A click before then, or a
            // click while the popup is open, only hides the popup.
            if ( ! m_currencyToSelect.Visible && m_currencyList != null ) {
                m_currencyToSelect.Show( m_currencyList, new SelectPopup.SelectCallback( SetToCurrency ) );
            } else {
                m_currencyToSelect.Hide();
            }
        }
        private void SetToCurrency( object _selected ) {
            // Any selection that is not a Currency leaves the rate unchanged. The button is still
            // re-enabled below, so closing the popup without a choice also releases the sticky
            // button.
            if ( _selected is Currency ) {
                m_rate.CurrencyTo	= (Currency)_selected;
                BindRate();
            }
            m_currencyToBtn.Selected= false; // enable button again
        }
        private void CurrencyFromSelect( IControl _sender ) {
            if ( ! m_currencyFromSelect.Visible && m_currencyList != null ) {
                m_currencyFromSelect.Show( m_currencyList, new SelectPopup.SelectCallback( SetFromCurrency ) );
            } else {
                m_currencyFromSelect.Hide();
            }
        }
        private void SetFromCurrency( object _selected ) {
            if ( _selected is Currency ) {
                m_rate.CurrencyFrom	= (Currency)_selected;
                BindRate();
            }
            m_currencyFromBtn.Selected= false; // enable button again
        }
        private void FillCurrencies( CurrencyCollection _result ) {
            // The currency list can arrive after the screen has been disposed. In that case it is
            // ignored.
            if ( m_disposed ) {
                return;
            }
            // The list is stored as an array and reused for both the "to" and "from" popups.
            m_currencyList		= _result.AsArray;
        }
        #endregion

        #region IScreen Members

        /// <summary>
        /// The popup result must be applied before BindRate, so the labels already show a value
        /// just returned from EditSum or EditDate.
        /// </summary>
        public void Init() {
            ApplyPopupResult();
            BindRate();
            m_businessLogic.GetCurrencies( new GetCurrenciesResult( this.FillCurrencies ) );
        }

        #endregion

        private void ApplyPopupResult() {
            // A result is applied only when both the value and its callback key are present. A
            // callback other than "sum" or "date" is simply discarded.
            if ( Context[ CONTEXT_KEY_RESULT ] != null && Context[ CONTEXT_KEY_RESULT_CALLBACK ] != null ) {
                switch ( Context[ CONTEXT_KEY_RESULT_CALLBACK ].ToString() ) {
                case "sum":
                    m_rate.RateValue	= ((CurrencySum)Context[ CONTEXT_KEY_RESULT ]).Sum; break;
                case "date":
                    m_rate.StartDate	= (DateTime)Context[ CONTEXT_KEY_RESULT ]; break;
                }
                // Clearing both keys stops a later Init from applying the same result again.
                Context[ CONTEXT_KEY_RESULT ]			= null;
                Context[ CONTEXT_KEY_RESULT_CALLBACK ]	= null;
            }
        } // ApplyPopupResult
        private void SaveRate( IControl _sender ) {
            // The save finishes asynchronously, and SaveRateResult handles the outcome.
            m_businessLogic.SaveRate( m_rate, new OperationResult( this.SaveRateResult ) );
        } // SaveRate
        private void SaveRateResult( string _errorMessage, object _rate ) {
            if ( m_disposed ) {
                return;
            }
            // A null or empty message means success. Any other message is treated as a key for a
            // localized error text.
            if ( _errorMessage == null || _errorMessage == string.Empty ) {
                // The saved rate is stored back under the key the constructor read, so the
                // previous screen can pick it up after NavigateBack.
                Context[ CONTEXT_KEY_RATE ]	= _rate;
                NavigateBack();
            } else {
                ShowError( GetLocalizedString( _errorMessage ) );
            }
        } // SaveRateResult
        private void CancelBtn_OnClick( IControl _sender ) {
            NavigateBack();
        } // CancelBtn_OnClick

        protected override void ScreenDispose() {
        }
    } // EditRateScreen
} // LanraNia.Expenses.GUIScreens
