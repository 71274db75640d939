/*
 * Lets the user pick a fixed date for the transaction held in the shared screen context. Construct
 * builds a selected Date button, a Schedule button, a date picker seeded with the transaction's
 * date, and apply and cancel buttons. Applying writes the picked date and drops any schedule. The
 * Schedule button switches to EditTransactionSchedule.
 */
using System;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class EditTransactionDate : BaseScreen, IScreen
	{
		public const String EDIT_TRANSACTION_DATE_SCREEN_ID = "EditTransactionDate";
		private TransactionEntry m_transaction;
		private DatePicker m_dateControl;

		public EditTransactionDate(IForm _form,IBusinessLogicProvider _business) : base(_form, _business)
		{
			// The transaction is fetched at construction, so Construct and ApplyChanges both work
			// on that same object; the cast throws if the context holds another type.
			m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
		}

		#region IScreen Members

		public String ID { get { return EDIT_TRANSACTION_DATE_SCREEN_ID; } }

		public void Construct(ScreenConfig _config,ControlBuilder _builder)
		{
			LabelButton btnSetDate = _builder.CreateNavButton(_config.GetControlConfig("set_date"));
			btnSetDate.Label = GetLocalizedString("Date");
			btnSetDate.Sticky = true;
			btnSetDate.Selected = true;
			btnSetDate.AlwaysSelected=true;

			ChildControls.Add(btnSetDate);

			LabelButton btnSchedule = _builder.CreateNavButton(_config.GetControlConfig("Schedule"));
			btnSchedule.Label = GetLocalizedString("Schedule");
			btnSchedule.OnClick += new OnControlEvent(this.ScheduleBtn_OnClick);
			ChildControls.Add(btnSchedule);
			
			DatePicker c_datePicker = _builder.CreateDatePicker(_config);
			// Only the calendar part of the date is shown; the time of day is dropped.
			c_datePicker.Date = m_transaction.Date.Date;
			c_datePicker.Init();
			// Clicking the picker's own date button applies the date and leaves, just like the
			// apply button.
			c_datePicker.DateButton.OnClick += new OnControlEvent(this.DatePickerApply);
			ChildControls.Add(c_datePicker);
			m_dateControl = c_datePicker;

			LabelButton btnApply = _builder.CreateNavButton(_config.GetControlConfig("apply"));
			btnApply.Label = GetLocalizedString("apply");
			btnApply.OnClick += new OnControlEvent(this.DatePickerApply);
			ChildControls.Add(btnApply);

			LabelButton btnCancel = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			btnCancel.Label = GetLocalizedString("cancel");
			btnCancel.OnClick += new OnControlEvent(this.DatePickerCancel);
			ChildControls.Add(btnCancel);

			SetTitle(GetLocalizedString("date of transaction"));
		}

		private void ScheduleBtn_OnClick ( IControl _sender )
		{
			NavigateLocal(EditTransactionSchedule.EDIT_SCHEDULE_SCREEN_ID);
		}

		private void DatePickerCancel(IControl _sender)
		{
			NavigateBack();
		}

		private void DatePickerApply(IControl _sender)
		{
			ApplyChanges();
			NavigateBack();
		}
		private void ApplyChanges()
		{
			m_transaction.Date = new TransactionDate(m_dateControl.Date);
			// A fixed date and a recurring schedule exclude each other here, so choosing a date
			// turns the transaction into a one-off.
			m_transaction.Schedule = null;
		}

		public void Init()
		{
		}

		#endregion

		#region IBusinessControl Members

		protected override void ScreenDispose()
		{
		}

		#endregion
	}
}
