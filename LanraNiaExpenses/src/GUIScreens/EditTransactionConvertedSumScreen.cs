/*
 * Lets the user correct the converted amount of a transaction, either in account currency or in
 * transaction currency. ApplyRateResult decides which one. Editing the rate button opens EditSum.
 * On return, Init starts a chain of callbacks: create a rate, fill it and save it, re-apply rates
 * to the transaction, then rebind the shown sums. The apply button and the calculator's sum button
 * both write the calculator value into the transaction and save it. On success, the screen goes to
 * GeneralView. Every asynchronous callback returns early once the screen has been disposed.
 */
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;
namespace LanraNia.Expenses.GUIScreens {
    /// <summary>
    /// Summary description for EditTransactionConvertedSumScreen.
    /// </summary>
    public sealed class EditTransactionConvertedSumScreen : BaseScreen, IScreen {

        #region Constants
        /// <summary>
        /// Adjusts the converted amount of a transaction. Account edits the account-currency sum;
        /// Counterparty edits the transaction sum. For any other tag, Bind and ApplyChanges leave
        /// the values untouched.
        /// </summary>
        public const string EDIT_CONVERTED_SUM_SCREEN_ID	= "EditTransactionConvertedSum";
        #endregion

        private TransactionEntry	m_transaction;
        private Calculator			m_calc;
        private StaticLabel			m_header;
        private StaticLabel			m_currency;
        private LabelButton			m_rateBtn;
        /// <summary>
        /// Holds which side was converted and the rate used. It is replaced after rates are
        /// re-applied, so Bind shows the new figures.
        /// </summary>
        private ApplyRateResult		m_conversionData;
        /// <summary>
        /// The rate typed in EditSum is held here between ApplyPopupResult and the asynchronous
        /// AddRate callback.
        /// </summary>
        private decimal				m_newRate;

        public EditTransactionConvertedSumScreen( IForm _form, IBusinessLogicProvider _business ) : 
            base( _form, _business ) {
            this.m_transaction	= (TransactionEntry)Context[ CONTEXT_KEY_TRANSACTION ];
            // Both the transaction and the conversion data must be in the context before this
            // screen is created.
            this.m_conversionData	= (ApplyRateResult)Context[ CONTEXT_KEY_RATE ];
        }

        public string ID {
            get { 
                return EDIT_CONVERTED_SUM_SCREEN_ID; 
            }
        }

        public void Construct( ScreenConfig _config, ControlBuilder _builder ) {
            m_header				= _builder.CreateLabel( _config.GetControlConfig( "header" ) );
            ChildControls.Add( m_header ); // header label
            m_currency				= _builder.CreateLabel( _config.GetControlConfig( CONTEXT_KEY_CURRENCY ) );
            ChildControls.Add( m_currency ); // currency label
            Calculator calc			= _builder.CreateCalculator( _config );
            ChildControls.Add( calc );
            m_calc					= calc;
            // The calculator's own sum button is wired to the same handler as the apply button, so
            // either one saves the transaction.
            m_calc.SumButton.OnClick+= new OnControlEvent( applyButtonClick );
            LabelButton button		= _builder.CreateNavButton( _config.GetControlConfig( "apply" ) );
            button.OnClick			+= new OnControlEvent( applyButtonClick );
            button.Label			= GetLocalizedString( "apply" );
            ChildControls.Add( button ); // apply button
            button					= _builder.CreateNavButton( _config.GetControlConfig( "cancel" ) );
            button.OnClick			+= new OnControlEvent( cancelButtonClick );
            button.Label			= GetLocalizedString( "cancel" );
            ChildControls.Add( button ); // cancel button
            m_rateBtn				= _builder.CreateNavButton( _config.GetControlConfig( "rate" ) );
            m_rateBtn.OnClick		+= new OnControlEvent( rateButtonClick );
            ChildControls.Add( m_rateBtn ); // currency rate button
            // Bind sets the calculator Result before Init, so the calculator opens showing the
            // converted sum.
            Bind();
            calc.Init();
            SetTitle( GetLocalizedString( "adjust amount" ) );
        } // Construct
        private void Bind() {
            // For Account, the account-currency sum is edited and shown with the account's
            // currency. For Counterparty, the transaction sum is edited with the transaction
            // currency.
            switch ( m_conversionData.ConvertedTag ) {
            case TagCategory.Account:
                m_calc.Result		= m_transaction.SumAccountCurrency;
                m_header.Label		= m_transaction.AccountTag.Name + " " + GetLocalizedString( "amount: " );
                m_currency.Label	= m_transaction.AccountTag.Currency.Label;
                break;
            case TagCategory.Counterparty:
                m_calc.Result		= m_transaction.Sum;
                m_header.Label		= m_transaction.CounterpartyTag.Name + " " + GetLocalizedString( "amount: " );
                m_currency.Label	= m_transaction.TransactionCurrency.Label;
                break;
            }
            // The rate button shows the applied rate's own ToString, whatever tag was converted.
            m_rateBtn.Label		= m_conversionData.AppliedRate.ToString();
        } // Bind
        private void rateButtonClick( IControl _sender ) {
            // The sum editor starts from the applied rate's value. Its currency is null, so only
            // the number is edited.
            Context[ CONTEXT_KEY_PARAMETER ]		= new CurrencySum( null, m_conversionData.AppliedRate.RateValue );
            Context[ CONTEXT_KEY_RESULT_CALLBACK ]	= "sum";
            Navigate( "EditSum", GetLocalizedString( "Rate value" ) );
        }

        #region IScreen Members

        public void Init() {
            ApplyPopupResult();
        }

        #endregion

        private void ApplyPopupResult() {
            // Any callback key triggers the rate chain here, and the result is always read as a
            // CurrencySum.
            if ( Context[ CONTEXT_KEY_RESULT ] != null && Context[ CONTEXT_KEY_RESULT_CALLBACK ] != null ) {
                m_newRate				= ((CurrencySum)Context[ CONTEXT_KEY_RESULT ]).Sum;
                Context[ CONTEXT_KEY_RESULT ]			= null;
                Context[ CONTEXT_KEY_RESULT_CALLBACK ]	= null;
                m_businessLogic.CreateRate( new GetRatesResult( this.AddRate ) );
            }
            // The object-to-edit entry is cleared on every Init, whether or not a result was
            // applied.
            Context[ CONTEXT_KEY_OBJECT_TO_EDIT ]	= null;
        }
        private void AddRate( CurrencyRateCollection _result ) {
            if ( m_disposed ) {
                return;
            }
            // CreateRate answers with a collection, and its first element is taken as the fresh
            // rate to fill in.
            CurrencyRate rate		= _result[0];
            rate.CurrencyFrom		= m_conversionData.AppliedRate.CurrencyFrom;
            rate.CurrencyTo			= m_conversionData.AppliedRate.CurrencyTo;
            rate.RateValue			= m_newRate;
            // The new rate starts one minute before midnight at the start of the transaction's
            // day. For example, a transaction at 14:30 gets a rate starting at 23:59 the day
            // before.
            rate.StartDate			= m_transaction.Date.Date.AddMinutes( -1 );
            m_businessLogic.SaveRate( rate, new OperationResult( this.SaveRate ) );
        }
        private void SaveRate( string _errorMessage, object _operatedObject ) {
            if ( m_disposed ) {
                return;
            }
            if ( _errorMessage != null && _errorMessage != string.Empty ) {
                ShowError( GetLocalizedString( _errorMessage ) );
            } else {
                // After the new rate is saved, rates are applied to the transaction again.
                // ApplyRatesResult then rebinds with the recomputed amounts.
                m_businessLogic.ApplyCurrencyRatesToTransaction( m_transaction, new TransactionApplyRatesResult( this.ApplyRatesResult ) );
            }
        }
        private void ApplyRatesResult( string _errorMessage, TransactionEntry _entry, ApplyRateResult _conversionData) {
            if ( m_disposed ) {
                return;
            }
            if ( _errorMessage != null && _errorMessage != string.Empty ) {
                ShowError( GetLocalizedString( _errorMessage ) );
            } else {
                m_conversionData	= _conversionData;
                Bind();
            }
        }
        private void cancelButtonClick( IControl _sender ) {
            NavigateBack(); // go to previous screen
        }
        private void applyButtonClick( IControl _sender ) {
            ApplyChanges();
            // The transaction is saved with the calculator value applied. SaveTransactionResult
            // stores the saved object back in the context before moving to GeneralView.
            m_businessLogic.SaveTransaction( m_transaction, new OperationResult( this.SaveTransactionResult ) );
        }
        private void ApplyChanges() {
            // For any tag other than Account or Counterparty, the calculator value is not copied,
            // and the transaction is saved unchanged.
            switch ( m_conversionData.ConvertedTag ) {
            case TagCategory.Account:
                this.m_transaction.SetSumInAccountCurrency( this.m_calc.Result ); break;
            case TagCategory.Counterparty:
                this.m_transaction.Sum   = this.m_calc.Result; break;
            }
        }

        private void SaveTransactionResult( string _errorMessage, object _transaction ) {
            if ( m_disposed ) {
                return;
            }
            if ( _errorMessage == null || _errorMessage == string.Empty ) {
                Context[ CONTEXT_KEY_TRANSACTION ]	= _transaction;
                Navigate( "GeneralView" );
            } else {
                ShowError( GetLocalizedString( _errorMessage ) );
            }
        } // SaveTransactionResult
        protected override void ScreenDispose() {
        } // Dispose
    } // EditTransactionConvertedSumScreen
} // Namespace
