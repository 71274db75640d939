/*
 * Edits the date of the transaction held in the context and offers a switch to the schedule
 * editor. The Date button stays selected to mark this view, while the Schedule button navigates
 * locally to the EditTransactionSchedule screen. Applying, from the picker's date button or the
 * Apply button, writes the new date onto the transaction and clears its schedule before going
 * back. Cancel returns with the transaction unchanged.
 */
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
    public sealed class EditTransactionDate : BaseScreen, IScreen
    {
        public const string EDIT_TRANSACTION_DATE_SCREEN_ID = "EditTransactionDate";

        TransactionEntry m_transaction;
        DatePicker       m_dateControl;

        public EditTransactionDate( IForm _form, IBusinessLogicProvider _business )
            : base( _form, _business )
        {
            // The caller must store the transaction under this key, because Construct reads its
            // date without a null check.
            m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
        }

        #region IScreen Members

        public string ID
        {
            get { return EDIT_TRANSACTION_DATE_SCREEN_ID; }
        }

        public void Construct( ScreenConfig _config, ControlBuilder _builder )
        {
             ////////////////////////////////////////////////////////////
             ////
             //// Transaction date
             ////////////////////////////////////////////////////////////
             // Transaction date/Scheduled transaction
            LabelButton setDateBtn = _builder.CreateNavButton( _config.GetControlConfig( "set_date" ) );
            setDateBtn.Label = GetLocalizedString( "Date" );
            setDateBtn.Sticky = true;
            // The Date button is shown selected and has no click handler; it only marks the
            // current view.
            setDateBtn.Selected = true;
            setDateBtn.AlwaysSelected = true;
            ChildControls.Add( setDateBtn );

            LabelButton setScheduleBtn = _builder.CreateNavButton( _config.GetControlConfig( "Schedule" ) );
            setScheduleBtn.Label = GetLocalizedString( "Schedule" );
            setScheduleBtn.OnClick += ScheduleBtn_OnClick;
            ChildControls.Add( setScheduleBtn );         
            
            DatePicker dateControl = _builder.CreateDatePicker( _config );
            dateControl.DateButton.OnClick += DatePickerApply;
            ChildControls.Add( dateControl );
            // The picker is seeded from the Date member of the transaction's current date value.
            dateControl.Date = m_transaction.Date.Date;
            m_dateControl    = dateControl;

            LabelButton applyBtn = _builder.CreateNavButton( _config.GetControlConfig( "apply" ) );
            applyBtn.Label = GetLocalizedString( "apply" );
            applyBtn.OnClick += DatePickerApply;
            ChildControls.Add( applyBtn );

            LabelButton cancelBtn = _builder.CreateNavButton( _config.GetControlConfig( "cancel" ) );
            cancelBtn.Label = GetLocalizedString( "cancel" );
            cancelBtn.OnClick += DatePickerCancel;
            ChildControls.Add( cancelBtn );

            SetTitle( GetLocalizedString( "date of transaction" ) );
        }

        private void ScheduleBtn_OnClick( IControl _sender )
        {
            // Leaves for the schedule editor without applying the date picked here.
            NavigateLocal( "EditTransactionSchedule" );
        }

        private void DatePickerCancel( IControl _sender )
        {
            NavigateBack();
        }

        private void DatePickerApply( IControl _sender )
        {
            // ApplyChanges runs before NavigateBack so the previous screen sees the updated
            // transaction.
            ApplyChanges();
            NavigateBack();
        }

        /// <summary>
        /// A fixed date and a schedule are alternatives here: applying a date always sets Schedule
        /// to null. Example: a scheduled transaction applied with a picked date loses its schedule
        /// and keeps only the new date.
        /// </summary>
        private void ApplyChanges( )
        {
            m_transaction.Date     = new TransactionDate( m_dateControl.Date );
            m_transaction.Schedule = null;
        }

        public void Init()
        {
        }

        protected override void ScreenDispose()
        {
        }

        #endregion
    }
}
