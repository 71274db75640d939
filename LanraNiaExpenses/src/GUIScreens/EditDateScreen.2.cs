/*
 * Edits a single date: the screen builds a date picker seeded from a DateTime found in the shared
 * Context, plus apply and cancel buttons. Either the apply button or the picker's own date button
 * stores the picked date in Context under the result key and then navigates back, while cancel
 * only navigates back.
 */
using System;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
    public sealed class EditDateScreen : BaseScreen, IScreen
    {
        #region data

        public const string EDIT_DATE_SCREEN_ID = "EditDate";

        private DatePicker m_dateControl = null;

        #endregion

        #region constructors

        public EditDateScreen(IForm _form, IBusinessLogicProvider _business)
            : base(_form, _business)
        {
        }

        #endregion

        #region IScreen Members

        public string ID
        {
            get { return EDIT_DATE_SCREEN_ID; }
        }

        public void Construct(ScreenConfig _config, ControlBuilder _builder)
        {
            m_dateControl = _builder.CreateDatePicker(_config);
            // The parameter must be a boxed DateTime, because an unboxing cast throws on null or
            // any other type.
            m_dateControl.Date = (DateTime)Context[CONTEXT_KEY_PARAMETER];
            m_dateControl.Init();
            m_dateControl.DateButton.OnClick += new OnControlEvent(DatePickerApply);
            ChildControls.Add(m_dateControl);

            LabelButton apply = _builder.CreateNavButton(_config.GetControlConfig("apply"));
            apply.Label = GetLocalizedString("apply");
            apply.OnClick += new OnControlEvent(DatePickerApply);
            ChildControls.Add(apply);

            LabelButton cancel = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
            cancel.Label = GetLocalizedString("cancel");
            cancel.OnClick += new OnControlEvent(DatePickerCancel);
            ChildControls.Add(cancel);
        }

        /// <summary>
        /// Writes nothing to Context, so no new date is stored.
        /// </summary>
        private void DatePickerCancel(IControl _sender)
        {
            NavigateBack();
        }

        private void DatePickerApply(IControl _sender)
        {
            // The date is read when the click happens, so the stored result is whatever the picker
            // holds at that moment.
            Context[CONTEXT_KEY_RESULT] = m_dateControl.Date;
            NavigateBack();
        }

        public void Init()
        {
            
        }

        #endregion

        protected override void ScreenDispose()
        {
            
        }
    }
}
