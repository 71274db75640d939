/*
 * Shows a date picker seeded from the context parameter and, on apply, passes the chosen date back
 * through the context before returning. Both the picker's date button and the Apply button run
 * DatePickerApply, while Cancel returns without writing a result.
 */
using System;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
    /// <summary>
    /// Edits date
    /// </summary>
    public sealed class EditDateScreen : BaseScreen, IScreen
    {
        public const string EDIT_DATE_SCREEN_ID = "EditDate";

        DatePicker          m_dateControl;

        public EditDateScreen( IForm _form, IBusinessLogicProvider _business )
                : base( _form, _business )
        {
        }

        #region IScreen Members

        public string ID
        {
            get { return EDIT_DATE_SCREEN_ID; }
        }

        public void Construct( ScreenConfig _config, ControlBuilder _builder )
        {
            DatePicker  dateControl;
            dateControl = _builder.CreateDatePicker( _config );
            dateControl.DateButton.OnClick += DatePickerApply;
            ChildControls.Add( dateControl );
            // The caller must store a DateTime under the parameter key; unboxing throws if the
            // entry is missing or holds another type.
            dateControl.Date = (DateTime)Context[CONTEXT_KEY_PARAMETER];
            m_dateControl = dateControl;           

            ////////////////////////////////////////////////////////////
            //
            // Apply button
            ////////////////////////////////////////////////////////////
            LabelButton    applyBtn;
            applyBtn = _builder.CreateNavButton( _config.GetControlConfig( "apply" ) );
            applyBtn.Label = GetLocalizedString( "apply" );
            applyBtn.OnClick += DatePickerApply;
            ChildControls.Add( applyBtn );

            ////////////////////////////////////////////////////////////
            //
            // Cancel Button
            ////////////////////////////////////////////////////////////
            LabelButton   cancelBtn;
            cancelBtn = _builder.CreateNavButton( _config.GetControlConfig( "cancel" ) );
            cancelBtn.Label = GetLocalizedString( "cancel" );
            cancelBtn.OnClick += DatePickerCancel;
            ChildControls.Add( cancelBtn );
        }      

        private void DatePickerCancel( IControl _sender )
        {
            NavigateBack( );
        }

        private void DatePickerApply( IControl _sender )
        {
            // The result is written before navigating back so the previous screen finds it in the
            // context.
            Context[CONTEXT_KEY_RESULT] = m_dateControl.Date;
            
            // An optional navigation target is forwarded to PutNavTarget before going back; when
            // the entry is absent or not a string, the as-cast yields null and this step is
            // skipped.
            string cTarget = Context[CONTEXT_KEY_NAVIGATE_TO] as string;
            if ( cTarget != null )
            {
                PutNavTarget( cTarget );
            }
        
            NavigateBack( );            
        }

        /// <summary>
        /// Nothing to prepare after construction, since the picker is fully set up in Construct.
        /// </summary>
        public void Init()
        {
        }

        protected override void ScreenDispose()
        {
        }

        #endregion
    }
}
