/*
 * Shows the list of transactions that match a filter handed over by the screen that opened it. The
 * constructor takes the filter from the shared Context slot for the selected tag and clears that
 * slot. Construct builds the scroll list, wires the scroll buttons to it and adds two buttons that
 * both navigate back. Init passes the filter to the business logic with BindTransactions as the
 * callback, and BindTransactions fills the list unless the screen has been disposed by then.
 */
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
    /// <summary>
    /// Representation of the drilled transactions
    /// </summary>
    public sealed class DrilledTransactionsScreen : BaseScreen, IScreen
    {
        #region Constructors and properties================================================================================

        /// <summary>
        /// Makes a drilled transactions screen
        /// </summary>
        public DrilledTransactionsScreen(IForm _form, IBusinessLogicProvider _business):base(_form,_business)
        {
            // ReportScreen.DrillToTransactions stores the filter in this slot just before
            // navigating here; `as` leaves m_filter null when the slot is empty or holds another
            // type.
            m_filter = Context[CONTEXT_KEY_SELECTED_TAG] as ITransactionFilter;
            // Clearing the slot makes the handover one-shot, so a screen built later does not pick
            // up the same filter again.
            Context[CONTEXT_KEY_SELECTED_TAG] = null;
        }

        /// <summary>
        /// Screen's identification
        /// </summary>
        public string ID{get{return DRILLED_TRANSACTIONS_SCREEN_ID;}}

        /// <summary>
        /// Screen's identification value
        /// </summary>
        public const string DRILLED_TRANSACTIONS_SCREEN_ID="DrilledTransactionList";

        #endregion

        #region Construction, initialization and background work===========================================================

        private ScrollList m_transactionListCtrl;
        private ControlBuilder m_builder;
        /// <summary>
        /// Read once in the constructor and passed unchanged to GetTransactions on each Init.
        /// </summary>
        private ITransactionFilter m_filter=null;

        /// <summary>
        /// Row factory the scroll list calls for each entry control; it relies on m_builder, which
        /// Construct sets before CreateControls runs.
        /// </summary>
        private IBusinessControl CreateListItem(ControlConfig _config)
        {
            return m_builder.CreateTransactionControl(_config);
        }

        /// <summary>
        /// Builds screen form elements
        /// </summary>
        /// <param name="_config"></param>
        /// <param name="_builder"></param>
        public void Construct(ScreenConfig _config,ControlBuilder _builder)
        {
            m_builder = _builder;

            // creating transaction list

            ScrollList transactionListCtrl=_builder.CreateScrollList(_config.GetControlConfig("filter_list"));
            // Rows are created here through CreateListItem, so m_builder must already be assigned
            // above.
            transactionListCtrl.CreateControls(_config.GetControlConfig("filter_entry"),new ScrollList.CreateControl(this.CreateListItem));
            ChildControls.Add(transactionListCtrl);

            // Create scroll up button.
            ScrollButton scrollUp=_builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
            // The up button moves the list in the negative direction by a small or a big step,
            // depending on which event it raises.
            scrollUp.OnSmallChange+=new OnControlEvent(transactionListCtrl.OnSmallNegative);
            scrollUp.OnBigChange  +=new OnControlEvent(transactionListCtrl.OnBigNegative);
            ChildControls.Add(scrollUp);

            // Create scroll down button.
            ScrollButton scrollDwn=_builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
            scrollDwn.OnSmallChange+=new OnControlEvent(transactionListCtrl.OnSmallPositive);
            scrollDwn.OnBigChange  +=new OnControlEvent(transactionListCtrl.OnBigPositive);
            ChildControls.Add(scrollDwn);

            // Create apply button.
            LabelButton applyButton=_builder.CreateNavButton(_config.GetControlConfig("apply"));
            applyButton.OnClick+=new OnControlEvent(this.applyButtonClick);
            applyButton.Label=GetLocalizedString("back");
            ChildControls.Add(applyButton);

            // Create Cancel button.
            LabelButton cancelButton=_builder.CreateNavButton(_config.GetControlConfig("cancel"));
            cancelButton.OnClick+=new OnControlEvent(this.cancelButtonClick);
            cancelButton.Label=GetLocalizedString("back");
            ChildControls.Add(cancelButton);

            // Kept so BindTransactions can fill the list later, so Construct has to run before
            // Init.
            m_transactionListCtrl = transactionListCtrl;
            SetTitle(GetLocalizedString("report drill"));
        }

        private void cancelButtonClick(IControl _sender)
        {
            NavigateBack();        
        }

        private void applyButtonClick(IControl _sender)
        {
            NavigateBack();
        }

        /// <summary>
        /// Screen initialization
        /// </summary>
        public void Init()
        {
            // The result arrives through BindTransactions; the currency sum it also receives is
            // not used on this screen.
            m_businessLogic.GetTransactions(m_filter, new GetTransactionsResult(BindTransactions));
        }

        private void BindTransactions(TransactionEntryCollection _result, CurrencySum _sum)
        {
            // The callback can come after the screen is closed, and this guard keeps it from
            // touching controls of a disposed screen.
            if (m_disposed)
                return;
            m_transactionListCtrl.List=_result.AsArray;
            // Init runs after List is assigned, with 0 as the starting position, so the new
            // entries are shown.
            m_transactionListCtrl.Init(0);
        }

        /// <summary>
        /// clean up
        /// </summary>
        protected override void ScreenDispose()
        {
        }

        #endregion
    }
}
