/*
 * Shows the list of accounts with a colored total balance and sends the user from it to other
 * screens. Construct builds the list, scroll buttons, navigation buttons and toolbar once. Init
 * then applies any value returned from the EditSum screen and asks the business logic for the
 * accounts, which its callback BindAccounts puts into the list. Selecting an account stores a
 * transaction filter for it in the active screen's Context and opens GeneralView. Values pass
 * between screens through shared Context keys, so the keys written before Navigate must match the
 * ones ApplyPopupResult reads back.
 */
using System;

using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class AccountListScreen : BaseScreen, IScreen
	{
		public const string ACCOUNT_LIST_SCREEN_ID = "AccountView";

		// data controls
		private ScrollList m_tagListCtrl;
		private LabelButton m_addNewBtn;

		private StaticLabel m_balanceLabel;

		private ControlBuilder m_builder;

		private enum State
		{
			Default,
			Selected,
		}

		/// <summary>
		/// Only CancelEdit changes this in the code here, resetting it to Default, and CancelEdit
		/// does nothing while it is Default.
		/// </summary>
		private State m_state = State.Default;

		public AccountListScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
		{
		}

		/// <summary>
		/// Callback of GetAccounts. It can arrive after the screen was disposed, and then it
		/// returns without touching any control. A negative total turns the label red: -12.50 shows
		/// in red, while 0 or more shows in the default color.
		/// </summary>
		private void BindAccounts(TagCollection _result, CurrencySum _balance)
		{
			if (m_disposed)
				return;

			m_tagListCtrl.List = _result.AsArray;
			m_tagListCtrl.Init(0);

			m_balanceLabel.SetColor( _balance.Sum < 0 ? SkinColor.Red : SkinColor.Default);
			m_balanceLabel.Label = GetLocalizedString("Total: ") + _balance.ToString();
		}
		
		#region IScreen Members

		public string ID { get { return ACCOUNT_LIST_SCREEN_ID; } }

		private IBusinessControl CreateListItem(ControlConfig _config)
		{
			return m_builder.CreateAccountButton(_config);
		}

		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;
			// основной список
			ScrollList tagList = _builder.CreateScrollList(_config.GetControlConfig("account_list"));

			// учитываем, что данные будем задавать позже
			tagList.CreateControls(_config.GetControlConfig(CONTEXT_KEY_SELECTED_TAG), new ScrollList.CreateControl(CreateListItem));

			tagList.OnSelectionChanged += new OnControlEvent(tagListCtrl_OnSelectionChanged);
			tagList.OnSelectedClick += new OnControlEvent(tagListCtrl_OnSelectedClick);

			ChildControls.Add(tagList);
			m_tagListCtrl = tagList;
			
			// кнопки скроллинга
			ScrollButton up = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			// Up is wired to the list's negative steps and down to its positive ones. Both buttons
			// are kept in m_mainScrolls for the base screen.
			up.OnSmallChange += new OnControlEvent(tagList.OnSmallNegative);
			up.OnBigChange += new OnControlEvent(tagList.OnBigNegative);
			ChildControls.Add(up);

			ScrollButton down = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			down.OnSmallChange += new OnControlEvent(tagList.OnSmallPositive);
			down.OnBigChange += new OnControlEvent(tagList.OnBigPositive);
			ChildControls.Add(down);

			m_mainScrolls = new ScrollButton[] {up, down};

			//////////////////////////////
			// balance total
			StaticLabel balanceLabel = _builder.CreateLabel(_config.GetControlConfig("balance"));
			ChildControls.Add(balanceLabel);
			m_balanceLabel = balanceLabel;

			LabelButton summaryButton = _builder.CreateNavButton(_config.GetControlConfig("summary"));
			summaryButton.Label = GetLocalizedString("summary");
			// The summary button marks this screen as the current view, so it stays selected and
			// gets no click handler.
			summaryButton.AlwaysSelected = summaryButton.Selected = summaryButton.Sticky = true;
			ChildControls.Add(summaryButton);

			LabelButton linkButton = _builder.CreateNavButton(_config.GetControlConfig("list"));
			linkButton.Label = GetLocalizedString("list");
			linkButton.OnClick += new OnControlEvent(balance_OnClick);
			ChildControls.Add(linkButton);

			//////////////////////////////
			// тулбар
			m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
			m_addNewBtn.Label = GetLocalizedString("Add new transaction");
			m_addNewBtn.OnClick += new OnControlEvent(NavigateAddTransaction);
			ChildControls.Add(m_addNewBtn);

			// The toolbar must be created and reset before slot 0 gets its action, which opens
			// BudgetView.
			CreateMainToolBar(_config, _builder);
			ShowDefaultToolbar();
			m_toolbarControls[0].Object = new ToolbarActionBudget();

			SetTitle(GetLocalizedString("accounts summary"));
		}

		/// <summary>
		/// Passes the account's current balance to EditSum as the starting value. The "adjust" tag
		/// tells ApplyPopupResult to treat the entered number as the wanted end balance.
		/// </summary>
		private void adjustClick()
		{
			ITag tag = m_tagListCtrl.SelectedObject as ITag;
			if (tag == null)
				return;

			Context[CONTEXT_KEY_OBJECT_TO_EDIT] = tag;
			Context[CONTEXT_KEY_PARAMETER] = tag.GetBalance();
			Context[CONTEXT_KEY_RESULT_CALLBACK] = "adjust";
			Navigate("EditSum", GetLocalizedString("end balance"));
		}

		/// <summary>
		/// Follows the same flow as adjustClick, but it passes the beginning balance and tags the
		/// result "beginning", so the entered number is stored as it is.
		/// </summary>
		private void editBeginningClick()
		{
			ITag tag = m_tagListCtrl.SelectedObject as ITag;
			if (tag == null)
				return;

			Context[CONTEXT_KEY_OBJECT_TO_EDIT] = tag;
			Context[CONTEXT_KEY_PARAMETER] = tag.GetBeginningBalance();
			Context[CONTEXT_KEY_RESULT_CALLBACK] = "beginning";
			Navigate("EditSum", GetLocalizedString("beginning balance"));
		}

		public void Init()
		{
			// Issues any pending balance change before the reload request below.
			ApplyPopupResult();
			// запрос на получение корневого тэга
			GetTagList();
		}

		/// <summary>
		/// Acts only when EditSum left both a result and a callback tag. For "adjust", the new
		/// beginning balance is chosen so that the entered end balance holds: with a beginning of
		/// 100, a balance of 250 and an entry of 300, it becomes 100 + (300 - 250) = 150. Result
		/// and tag are cleared after the save request, so a later Init does not apply them again.
		/// </summary>
		private void ApplyPopupResult()
		{
			if (Context[CONTEXT_KEY_RESULT] != null && Context[CONTEXT_KEY_RESULT_CALLBACK] != null)
			{
				if (Context[CONTEXT_KEY_OBJECT_TO_EDIT] == null)
					return;

				ITag tag = (ITag)Context[CONTEXT_KEY_OBJECT_TO_EDIT];
				decimal sum = ((CurrencySum)Context[CONTEXT_KEY_RESULT]).Sum;

				switch (Context[CONTEXT_KEY_RESULT_CALLBACK].ToString())
				{
					case "adjust":
						sum = tag.GetBeginningBalance().Sum + (sum - tag.GetBalance().Sum);
						break;
					case "beginning":
						break;
				}

				m_businessLogic.SetBeginningBalance(tag, sum, new OperationResult(AdjustResult));

				Context[CONTEXT_KEY_RESULT] = null;
				Context[CONTEXT_KEY_RESULT_CALLBACK] = null;
			}
			// Runs on every call that does not return early, so an old object to edit does not
			// carry over.
			Context[CONTEXT_KEY_OBJECT_TO_EDIT] = null;
		}

		/// <summary>
		/// Shows only non-empty error messages and does nothing on success.
		/// </summary>
		private void AdjustResult(string _errorMessage, object _operatedObject)
		{
			if (m_disposed)
				return;

			if (_errorMessage != null && _errorMessage.Length > 0)
				ShowError(GetLocalizedString(_errorMessage));
		}

		private void GetTagList()
		{
			m_businessLogic.GetAccounts( new GetAccountsResult(BindAccounts));
		}

		private void NavigateAddTransaction(IControl _sender)
		{
			m_businessLogic.CreateTransaction(new GetTransactionsResult(NavigateAddInternal));
		}

		/// <summary>
		/// Uses the first entry of the created collection. With FastTransactionEntry set, it goes
		/// straight to the sum editor. Otherwise the full editor opens first, with
		/// EditTransactionSum queued as the next target.
		/// </summary>
		private void NavigateAddInternal(TransactionEntryCollection _result, CurrencySum _sum)
		{
			if (m_disposed)
				return;

			this.Context[CONTEXT_KEY_TRANSACTION] = _result[0];
			if (m_businessLogic.Config.FastTransactionEntry)
			{
				this.Navigate("EditTransactionSum");
				return;
			}
			this.PutNavTarget("EditTransactionSum");
			this.Navigate("EditTransaction");
		}

		private void balance_OnClick(IControl _sender)
		{
			Navigate("GeneralView");
		}

		/// <summary>
		/// Builds a filter from the selected account's ID and name and hands it to GeneralView
		/// through the active screen's Context. Nothing happens when no account is selected.
		/// </summary>
		private void filterClick()
		{
			ITag tag = m_tagListCtrl.SelectedObject as ITag;
			if (tag == null)
				return;

			TransactionListFilter filter = new TransactionListFilter();

			filter.AccountIDs.Add(((IDObject)tag).ID);

			filter.Name = tag.Name;

			ActiveScreen.Context[CONTEXT_KEY_FILTER] = filter;
			Navigate("GeneralView");
		}

		protected override void ScreenDispose()
		{

		}

		private void CancelEdit()
		{
			if (m_state == State.Default)
				return;

			m_state = State.Default;

			this.ClearHints();
			m_tagListCtrl.SelectedObject = null;

			ShowDefaultToolbar();
			m_toolbarControls[0].Object = new ToolbarActionBudget();
		}

		#region Selection and editing

		/// <summary>
		/// Picking an account opens its transaction list at once.
		/// </summary>
		private void tagListCtrl_OnSelectionChanged(IControl _sender)
		{
			filterClick();
		}

		#endregion

		private void tagListCtrl_OnSelectedClick(IControl _sender)
		{
			CancelEdit();
		}

		#endregion

		#region Toolbar action classes

		/// <summary>
		/// Action for toolbar slot 0 in the default toolbar. Its label comes from ToString.
		/// </summary>
		private class ToolbarActionBudget : IActionObjet
		{
			public void DoAction()
			{
				ActiveScreen.Navigate("BudgetView");
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("budget");
			}
		}

		/// <summary>
		/// These actions reach the screen through ActiveScreen and cast it to AccountListScreen, so
		/// this screen must be the active one when they run.
		/// </summary>
		private class ToolbarActionEdit : IActionObjet
		{
			public void DoAction()
			{
				((AccountListScreen)ActiveScreen).editBeginningClick();
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("begin.");
			}
		}

		private class ToolbarActionAdjust : IActionObjet
		{
			public void DoAction()
			{
				((AccountListScreen)ActiveScreen).adjustClick();
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("adjust");
			}
		}
		
		private class ToolbarActionFilter : IActionObjet
		{
			public void DoAction()
			{
				((AccountListScreen)BaseScreen.ActiveScreen).filterClick();
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("filter");
			}
		}

		private class ToolbarActionCancel : IActionObjet
		{
			public void DoAction()
			{
				((AccountListScreen)ActiveScreen).CancelEdit();
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("cancel");
			}
		}

		#endregion
	}
}
