/*
 * Shows the transactions that match a filter another screen left in the shared Context under
 * CONTEXT_KEY_SELECTED_TAG. The constructor takes the filter and clears the key. Construct builds
 * the list with its scroll and navigation buttons. Init then asks for the transactions
 * asynchronously, and BindTransactions fills the list when the result arrives.
 */
using System.Windows.Forms;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.GUIScreens.BusinessControls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class DrilledTransactionsScreen : BaseScreen , IScreen
	{
		/// <summary>
		/// ReportScreen navigates here with the same literal "DrilledTransactionList", so the two
		/// must change together.
		/// </summary>
		public const string DRILLED_TRANSACTIONS_SCREEN_ID = "DrilledTransactionList";
		private ScrollList m_transactionListCtrl;
		ControlBuilder m_builder;
		/// <summary>
		/// Read once in the constructor and passed unchanged to GetTransactions; it is null if the
		/// Context entry was missing or was not an ITransactionFilter.
		/// </summary>
		private ITransactionFilter m_filter = null;

		public DrilledTransactionsScreen(IForm _form, IBusinessLogicProvider _business)
			: base(_form , _business)
		{
			m_filter = this.Context[CONTEXT_KEY_SELECTED_TAG] as ITransactionFilter;
			// Clearing the entry means the filter is used by this screen only, and no later screen
			// finds it left over.
			Context[CONTEXT_KEY_SELECTED_TAG] = null;
		}

		public string ID
		{
			get
			{
				return DRILLED_TRANSACTIONS_SCREEN_ID;
			}
		}

		/// <summary>
		/// The scroll list calls this to build each row control from the filter_entry config.
		/// </summary>
		private IBusinessControl CreateListItem(
			ControlConfig _config)
		{
			return m_builder.CreateTransactionControl(_config);
		}

		public void Construct(ScreenConfig _config , ControlBuilder _builder)
		{
			m_builder = _builder;

			ScrollList filterList = _builder.CreateScrollList(
				_config.GetControlConfig("filter_list"));
			filterList.CreateControls(
				_config.GetControlConfig("filter_entry"),
				new ScrollList.CreateControl(CreateListItem));
			ChildControls.Add(filterList);
			m_transactionListCtrl = filterList;
			
			ScrollButton upScroll = _builder.CreateScrollButton(
				_config.GetControlConfig("scroll_up"));
			upScroll.OnSmallChange += new OnControlEvent(filterList.OnSmallNegative);
			upScroll.OnBigChange += new OnControlEvent(filterList.OnBigNegative);
			ChildControls.Add(upScroll);

			ScrollButton downScroll = _builder.CreateScrollButton(
				_config.GetControlConfig("scroll_down"));
			downScroll.OnSmallChange += new OnControlEvent(filterList.OnSmallPositive);
			downScroll.OnBigChange += new OnControlEvent(filterList.OnBigPositive);
			ChildControls.Add(downScroll);

			LabelButton applyButton = _builder.CreateNavButton(
				_config.GetControlConfig("apply"));
			applyButton.OnClick += new OnControlEvent(applyButtonClick);
			// Both buttons carry the "back" label and both only navigate back, so nothing is
			// applied from this screen.
			applyButton.Label = GetLocalizedString("back");
			ChildControls.Add(applyButton);

			LabelButton cancelButton = _builder.CreateNavButton(
				_config.GetControlConfig("cancel"));
			cancelButton.OnClick += new OnControlEvent(cancelButtonClick);
			cancelButton.Label = GetLocalizedString("back");
			ChildControls.Add(cancelButton);

			this.SetTitle(GetLocalizedString("report drill"));
		}

		private void cancelButtonClick(IControl _sender)
		{
			this.NavigateBack();
		}

		private void applyButtonClick(IControl _sender)
		{
			this.NavigateBack();
		}

		public void Init()
		{
			// Init must follow Construct, because the callback writes into m_transactionListCtrl.
			m_businessLogic.GetTransactions(m_filter, new GetTransactionsResult(BindTransactions));
		}

		private void BindTransactions(TransactionEntryCollection _result, CurrencySum _sum)
		{
			// The result can arrive after the screen is disposed, and binding is then skipped.
			if (this.m_disposed)
				return;
			m_transactionListCtrl.List = _result.AsArray;
			m_transactionListCtrl.Init(0);
		}

		protected override void ScreenDispose()
		{
		}
	}
}
