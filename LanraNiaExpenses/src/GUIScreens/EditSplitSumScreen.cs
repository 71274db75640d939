/*
 * Edits the amount and expense tag of one split of a transaction. The split comes from the
 * context, and its parent transaction is stored there too. The calculator starts from the split's
 * sum. Its value is copied back into the split before the tag screen opens and again when saving.
 * Saving puts the split into the parent transaction and returns to the split list. When the split
 * needs a currency conversion, rates are first applied through the business layer, and that step
 * finishes asynchronously.
 */
using System;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;
namespace LanraNia.Expenses.GUIScreens {
    /// <summary>
    /// Summary description for EditSplitSumScreen.
    /// </summary>
    public sealed class EditSplitSumScreen : BaseScreen, IScreen {

        #region Constants
        public const string EDIT_SPLIT_SUM_SCREEN_ID	= "EditSplitSum";
        #endregion
        private TransactionEntry		m_transaction;
        private Calculator				m_calc;

        public EditSplitSumScreen( IForm _form, IBusinessLogicProvider _business ) : 
            base( _form, _business ) {
            // The split must be in the context under CONTEXT_KEY_TRANSACTION_SPLIT before the
            // screen is created.
            this.m_transaction	= (TransactionEntry)Context[ CONTEXT_KEY_TRANSACTION_SPLIT ];
        }
        
        public string ID {
            get { 
                return EDIT_SPLIT_SUM_SCREEN_ID; 
            }
        }

        public void Construct( ScreenConfig _config, ControlBuilder _builder ) {
            LabelButton button;
            StaticLabel label;

            button					= _builder.CreateNavButton(_config.GetControlConfig(CONTEXT_KEY_TRANSACTION));
            button.Label			= GetLocalizedString( "Save split" );
            button.OnClick+=new OnControlEvent(SaveTransaction);
            ChildControls.Add( button ); // Save button
            button					= _builder.CreateNavButton( _config.GetControlConfig( "X" ) );
            button.Label			= "X";
            button.OnClick			+=new OnControlEvent(CancelBtn_OnClick);
            ChildControls.Add( button ); // Cancel button
            label					= _builder.CreateLabel( _config.GetControlConfig( CONTEXT_KEY_CURRENCY ) );
            // A split with no transaction currency shows the generic sign ¤.
            if ( m_transaction.TransactionCurrency != null ) {
                label.Label			= m_transaction.TransactionCurrency.Label;
            } else {
                label.Label			= "¤";
            }
            ChildControls.Add( label ); // currency label
            Calculator calc			= _builder.CreateCalculator( _config );
            // Result is set before Init, so the calculator opens showing the split's current sum.
            calc.Result				= m_transaction.Sum;
            calc.Init();
            m_calc					= calc;
            ChildControls.Add( calc );
            button					= _builder.CreateNavButton( _config.GetControlConfig( "tag_2" ) );
            button.Object			= m_transaction.IncomeExpenseTag;
            button.OnClick+=new OnControlEvent(TagBtn_OnClick);
            ChildControls.Add( button ); // Expense tag button
            SetTitle( GetLocalizedString( "split amount") );
        }  // Construct

        #region IScreen Members

        public void Init() {
        }

        #endregion

        private void TagBtn_OnClick( IControl _sender ) {
            // The calculator value is written into the split first, so the amount typed so far is
            // kept while the user picks a tag.
            ApplyChanges();
            // The button holds the split's current tag. If that object is not an ITag, the context
            // value becomes null.
            Context[CONTEXT_KEY_SELECTED_TAG]		= ((IBusinessControl)_sender).Object as ITag;
            Navigate( "EditSplitTags" );
        }
        protected override void ScreenDispose() {
        }

        private void ApplyChanges() {
            this.m_transaction.Sum			= this.m_calc.Result;
        }
        private void SaveTransaction( IControl _sender ) {
            ApplyChanges();
            // A split that needs conversion is saved only after the rate callback succeeds.
            // Otherwise it is saved into the parent transaction at once.
            if ( this.m_transaction.NeedsCurrencyConversion() ) {
                m_businessLogic.ApplyCurrencyRatesToTransaction( m_transaction, new TransactionApplyRatesResult( this.ApplyRatesResult ) );
            } else {
                // The parent transaction lives under CONTEXT_KEY_TRANSACTION, separate from the
                // split's own key.
                TransactionEntry tr		= (TransactionEntry)this.Context[CONTEXT_KEY_TRANSACTION];
                tr.SaveSplit( this.m_transaction );
                Navigate( "SplitList" );
            }
        }

        private void ApplyRatesResult( string _errorMessage, TransactionEntry _entry, ApplyRateResult _changedSum ) {
            if ( m_disposed ) {
                return;
            }
            if ( _errorMessage != null ) {
                if ( _errorMessage == string.Empty ) {
                    return;
                }
                ShowError( GetLocalizedString( _errorMessage ) );
            } else {
                TransactionEntry tr		= (TransactionEntry)this.Context[CONTEXT_KEY_TRANSACTION];
                tr.SaveSplit( this.m_transaction );
                Navigate( "SplitList" );
            }
        }

        private void CancelBtn_OnClick( IControl _sender ) {
            // Cancelling skips ApplyChanges, so calculator edits are not copied into the split. A
            // sum already copied by a tag visit stays in the split.
            Navigate( "SplitList" );
        } // CancelBtn_OnClick
    } // EditSplitSumScreen
} // Namespace
