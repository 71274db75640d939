using System;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	/// <summary>
	/// Screen for editing the amount of a transaction split.
	/// </summary>
	public sealed class EditSplitSumScreen : BaseScreen, IScreen
	{
		public string ID { get { return EDIT_SPLIT_SUM_SCREEN_ID; } }
		public const string EDIT_SPLIT_SUM_SCREEN_ID = "EditSplitSum";

		//<<members
		private TransactionEntry m_transaction;
		private Calculator m_calc;
		//>>members

		public EditSplitSumScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business) 
		{
         m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION_SPLIT];
		}

		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			//<<construct
			LabelButton savetransactionbtn = _builder.CreateNavButton(_config.GetControlConfig(CONTEXT_KEY_TRANSACTION));
			savetransactionbtn.Label = GetLocalizedString("Save split");
			savetransactionbtn.OnClick += new OnControlEvent(SaveTransaction);
			ChildControls.Add(savetransactionbtn);

			LabelButton xbutton = _builder.CreateNavButton(_config.GetControlConfig("X"));
			xbutton.Label = GetLocalizedString("X");
			xbutton.OnClick += new OnControlEvent(CancelBtn_OnClick);
			ChildControls.Add(xbutton);

			StaticLabel currency_lbl = _builder.CreateLabel(_config.GetControlConfig (CONTEXT_KEY_CURRENCY));
			// A split with no currency shows the generic currency sign.
			if (m_transaction.TransactionCurrency != null)
				currency_lbl.Label = m_transaction.TransactionCurrency.Label;
			else
				currency_lbl.Label = "¤";

			ChildControls.Add(currency_lbl);

			Calculator calc = _builder.CreateCalculator (_config);
			// The calculator's Result is set before Init, so the calculator starts from the
			// split's current sum.
			calc.Result = m_transaction.Sum;
			calc.Init ();
			m_calc = calc;
			ChildControls.Add(calc);

			LabelButton tag = _builder.CreateNavButton(_config.GetControlConfig("tag_2"));
			tag.Object = m_transaction.IncomeExpenseTag;
			tag.OnClick += new OnControlEvent(TagBtn_OnClick);
			ChildControls.Add(tag);

			//>>construct
         SetTitle(GetLocalizedString("split amount"));
		}

		public void Init()
		{
		}

		private void TagBtn_OnClick(IControl _sender)
		{
			// The typed amount is written into the split before leaving, so it is not lost while
			// the tags are edited.
			ApplyChanges();

			// The clicked button's object is passed as the selected tag, and it becomes null if
			// that object is not an ITag.
			Context[CONTEXT_KEY_SELECTED_TAG] = ((IBusinessControl)_sender).Object as ITag;
			Navigate("EditSplitTags");
		}

		#region Screen members

		protected override void ScreenDispose()
		{
			//<<Dispose
			//>>Dispose
		}
		#endregion

		//<<methods

		private void ApplyChanges()
		{
			m_transaction.Sum = m_calc.Result;
		}

		private void SaveTransaction(IControl _sender)
		{
			ApplyChanges();
			// Both branches end the same way, with SaveSplit and then the split list. The
			// conversion branch waits for the business logic to call back before doing so.
			if (m_transaction.NeedsCurrencyConversion())
				m_businessLogic.ApplyCurrencyRatesToTransaction(m_transaction, new TransactionApplyRatesResult(ApplyRatesResult));
			else
			{
				TransactionEntry tr = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
				tr.SaveSplit(m_transaction);
				Navigate("SplitList");
			}
		}

		private void ApplyRatesResult(string _errorMessage, TransactionEntry _entry, ApplyRateResult _changedSum)
		{
			if (m_disposed)
				return;

			// On an error the screen stays open and the split is not stored into the parent
			// transaction.
			if (_errorMessage != null && _errorMessage != string.Empty)
			{
				ShowError(GetLocalizedString(_errorMessage));
				return;
			}

			TransactionEntry tr = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
			tr.SaveSplit(m_transaction);
			Navigate("SplitList");
		}


      /// <summary>
      /// Cancelling returns to the split list without writing the calculator value into the split.
      /// </summary>
      private void CancelBtn_OnClick(IControl _sender)
      {
         Navigate("SplitList");
      }
		//>>methods
	}
}
