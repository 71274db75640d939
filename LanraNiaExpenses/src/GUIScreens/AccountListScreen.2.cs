/*
 * Shows the user's accounts with a coloured total, and sends the user on to other screens.
 * Construct builds the account scroll list, its scroll buttons, the balance label, the navigation
 * buttons and the toolbar. Init first applies any balance edit that the "EditSum" screen left in
 * Context, then requests the accounts; the list and total arrive later in BindAccounts. Selecting
 * an account opens "GeneralView" filtered to that account. Business-logic replies come back
 * through callbacks that return early once m_disposed is set, and the nested toolbar actions find
 * the screen through the static ActiveScreen.
 */
using System;
using System.Collections.Generic;

using LanraNia.Expenses.Storage;
using LanraNia.Expenses.Config;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class AccountListScreen : BaseScreen, IScreen
	{
		private enum State
		{
			Default,
			Selected,
		}
		#region Constructors

		public AccountListScreen(IForm _form, IBusinessLogicProvider _business)
			: base(_form, _business)
		{
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// Callback for GetAccounts: binds the accounts to the list, selects index 0 and writes the
		/// total; it does nothing once the screen is disposed.
		/// </summary>
		private void BindAccounts(TagCollection _result, CurrencySum _balance)
		{
			if(m_disposed) return;

			// bind the list of tags to the scroller
			m_tagListCtrl.List = _result.AsArray;

			// select the first account if there's any
			m_tagListCtrl.Init(0);

			// Only a negative total uses the active colour; zero counts as normal. For example, a
			// sum of -12.50 is drawn in Control_Active, and 0 or 40 in Control_Normal. Both
			// branches build the same text.
			if(_balance.Sum < 0)
			{
				m_balanceLabel.SetColor(SkinColor.Control_Active);
				m_balanceLabel.Label = GetLocalizedString("Total: ") + _balance.ToString();
			}
			else
			{
				m_balanceLabel.SetColor(SkinColor.Control_Normal);
				m_balanceLabel.Label = GetLocalizedString("Total: ") + _balance.ToString();
			}
		}

		#endregion

		#region IScreen implementation

		public string ID
		{
			get { return ACCOUNT_LIST_SCREEN_ID; }
		}

		#endregion

		#region Construction

		/// <summary>
		/// Identifier returned by ID, the name other screens navigate to.
		/// </summary>
		public const string ACCOUNT_LIST_SCREEN_ID = "AccountView";

		/// <summary>
		/// m_builder must be assigned before CreateControls, because the item factory
		/// CreateListItem passed to it reads m_builder.
		/// </summary>
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;

			// create the account list

			ScrollList taglist = _builder.CreateScrollList(_config.GetControlConfig("account_list"));
			taglist.CreateControls(_config.GetControlConfig(CONTEXT_KEY_SELECTED_TAG), new ScrollList.CreateControl(CreateListItem));
			taglist.OnSelectionChanged += new OnControlEvent(tagListCtrl_OnSelectionChanged);
			taglist.OnSelectedClick += new OnControlEvent(tagListCtrl_OnSelectedClick);
			this.ChildControls.Add(taglist);
			m_tagListCtrl = taglist;

			// create the scroll bar buttons

			ScrollButton topscr = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			// The up button scrolls the list backwards (negative) and the down button scrolls it
			// forwards, in small and big steps.
			topscr.OnSmallChange += new OnControlEvent(taglist.OnSmallNegative);
			topscr.OnBigChange += new OnControlEvent(taglist.OnBigNegative);
			this.ChildControls.Add(topscr);
			ScrollButton bottomscr = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			bottomscr.OnSmallChange += new OnControlEvent(taglist.OnSmallPositive);
			bottomscr.OnBigChange += new OnControlEvent(taglist.OnBigPositive);
			this.ChildControls.Add(bottomscr);

			m_mainScrolls = new ScrollButton[] {topscr, bottomscr};

			StaticLabel balance = _builder.CreateLabel(_config.GetControlConfig("balance"));
			this.ChildControls.Add(balance);
			m_balanceLabel = balance;

			// create nav buttons
			LabelButton summary = _builder.CreateNavButton(_config.GetControlConfig("summary"));
			summary.Label = GetLocalizedString("summary");
			// The summary button stands for the current screen, so it is kept selected and sticky
			// and has no click handler.
			summary.AlwaysSelected = summary.Selected = summary.Sticky = true;
			this.ChildControls.Add(summary);

			LabelButton details = _builder.CreateNavButton(_config.GetControlConfig("list"));
			details.Label = GetLocalizedString("list");
			// The "list" button opens GeneralView without a filter, unlike a selection in the
			// list.
			details.OnClick += new OnControlEvent(balance_OnClick);
			this.ChildControls.Add(details);

			// add new transaction
			m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
			m_addNewBtn.Label = GetLocalizedString("Add new transaction");
			m_addNewBtn.OnClick += new OnControlEvent(NavigateAddTransaction);
			this.ChildControls.Add(m_addNewBtn);

			// toolbar
			CreateMainToolBar(_config, _builder);
			this.ShowDefaultToolbar();
			// Toolbar slot 0 is reassigned after ShowDefaultToolbar; CancelEdit repeats the same
			// pair of calls.
			this.m_toolbarControls[0].Object = new ToolbarActionBudget();

			this.SetTitle(GetLocalizedString("accounts summary"));
		}

		private IBusinessControl CreateListItem(ControlConfig _config)
		{
			return m_builder.CreateAccountButton(_config);
		}

		#endregion

		#region Edit controls event handling

		/// <summary>
		/// Stores the selected account, its current balance and the "adjust" marker in Context,
		/// then opens EditSum. The entered value is handled by ApplyPopupResult on the next Init.
		/// </summary>
		private void adjustClick()
		{
			ITag tag = m_tagListCtrl.SelectedObject as ITag;
			if(tag == null) return;

			this.Context[CONTEXT_KEY_OBJECT_TO_EDIT] = tag;
			this.Context[CONTEXT_KEY_PARAMETER] = tag.GetBalance();
			this.Context[CONTEXT_KEY_RESULT_CALLBACK] = "adjust";
			
			this.Navigate("EditSum", GetLocalizedString("end balance"));
		}

		/// <summary>
		/// Same as adjustClick, except that it passes the beginning balance and the "beginning"
		/// marker, so the entered value is stored as it is.
		/// </summary>
		private void editBeginningClick()
		{
			ITag tag = m_tagListCtrl.SelectedObject as ITag;
			if(tag == null) return;

			this.Context[CONTEXT_KEY_OBJECT_TO_EDIT] = tag;
			this.Context[CONTEXT_KEY_PARAMETER] = tag.GetBeginningBalance();
			this.Context[CONTEXT_KEY_RESULT_CALLBACK] = "beginning";
			
			this.Navigate("EditSum", GetLocalizedString("beginning balance"));
		}

		#endregion

		#region Initialization handling

		/// <summary>
		/// The pending edit is submitted before the accounts are requested.
		/// </summary>
		public void Init()
		{
			ApplyPopupResult();
			GetTagList();
		}

		/// <summary>
		/// Acts only when both a result and a callback marker are present. On every path
		/// CONTEXT_KEY_OBJECT_TO_EDIT ends up null.
		/// </summary>
		private void ApplyPopupResult()
		{
			if(this.Context[CONTEXT_KEY_RESULT] != null && this.Context[CONTEXT_KEY_RESULT_CALLBACK] != null)
			{
				if(this.Context[CONTEXT_KEY_OBJECT_TO_EDIT] == null)
					return;

				ITag tag = (ITag)this.Context[CONTEXT_KEY_OBJECT_TO_EDIT];
				decimal change = ((CurrencySum)this.Context[CONTEXT_KEY_RESULT]).Sum;
				switch(this.Context[CONTEXT_KEY_RESULT_CALLBACK].ToString())
				{
					case "adjust":
						// Turns a desired end balance into a beginning balance. With a beginning
						// balance of 100, a current balance of 250 and an entered 300, the new
						// beginning is 100 + (300 - 250) = 150, which moves the end balance by
						// +50. For "beginning" or any other marker, the entered value is used
						// unchanged.
						change = tag.GetBeginningBalance().Sum + (change - tag.GetBalance().Sum);
						break;
					case "beginning":
						break;
				}

				m_businessLogic.SetBeginningBalance(tag, change, new OperationResult(this.AdjustResult));
				// Clearing the result and the marker keeps a later Init from submitting the same
				// edit again.
				this.Context[CONTEXT_KEY_RESULT] = null;
				this.Context[CONTEXT_KEY_RESULT_CALLBACK] = null;
			}
			this.Context[CONTEXT_KEY_OBJECT_TO_EDIT] = null;
		}

		/// <summary>
		/// Reply to SetBeginningBalance: it only reports a non-empty error message and does not
		/// reload the list.
		/// </summary>
		private void AdjustResult(string _errorMessage, object _operatedObject)
		{
			if(m_disposed) return;
			if(_errorMessage != null && _errorMessage.Length > 0)
				ShowError(GetLocalizedString(_errorMessage));
		}

		private void GetTagList()
		{
			m_businessLogic.GetAccounts(new GetAccountsResult(BindAccounts));
		}
		#endregion

		#region Transition handling

		/// <summary>
		/// The new transaction is created asynchronously; navigation continues in
		/// NavigateAddInternal.
		/// </summary>
		private void NavigateAddTransaction(IControl _sender)
		{
			m_businessLogic.CreateTransaction(new GetTransactionsResult(NavigateAddInternal));
		}

		private void NavigateAddInternal(
			TransactionEntryCollection _result,
			CurrencySum _sum
			)
		{
			if(m_disposed) return;
			// Uses the first created entry. With FastTransactionEntry it goes straight to the sum
			// screen. Otherwise it records EditTransactionSum as the next target and opens
			// EditTransaction first.
			this.Context[CONTEXT_KEY_TRANSACTION] = _result[0];
			if(m_businessLogic.Config.FastTransactionEntry)
				Navigate("EditTransactionSum");
			else
			{
				PutNavTarget("EditTransactionSum");
				Navigate("EditTransaction");
			}
		}

		private void balance_OnClick(IControl _sender)
		{
			Navigate("GeneralView");
		}

		/// <summary>
		/// Builds a filter holding only the selected account's ID and name, and stores it in
		/// ActiveScreen's Context for GeneralView. It returns when nothing is selected.
		/// </summary>
		private void filterClick()
		{
			ITag tag = m_tagListCtrl.SelectedObject as ITag;
			if(tag == null) return;

			TransactionListFilter filter = new TransactionListFilter();
			filter.AccountIDs.Add(tag.ID);
			filter.Name = tag.Name;
			ActiveScreen.Context[CONTEXT_KEY_FILTER] = filter;
			Navigate("GeneralView");
		}

		#endregion

		protected override void ScreenDispose()
		{
		}

		#region State handling

		/// <summary>
		/// Returns the screen to Default: it clears hints and the selection and restores the
		/// default toolbar with the budget action.
		/// </summary>
		private void CancelEdit()
		{
			if(m_state == State.Default) return;

			m_state = State.Default;
			ClearHints();

			m_tagListCtrl.SelectedObject = null;

			this.ShowDefaultToolbar();
			this.m_toolbarControls[0].Object = new ToolbarActionBudget();
		}

		#endregion

		#region Main list side event handling

		/// <summary>
		/// Any selection change opens the filtered transaction list at once. Because filterClick
		/// returns on a null selection, clearing the selection does not navigate.
		/// </summary>
		void tagListCtrl_OnSelectionChanged(IControl _sender)
		{
			filterClick();
		}

		#region Toolbars behavior

		/// <summary>
		/// Toolbar action that opens BudgetView; ToString returns its localized text.
		/// </summary>
		private class ToolbarActionBudget : IActionObjet
		{
			#region IActionObjet members

			public void DoAction()
			{
				ActiveScreen.Navigate("BudgetView");
			}

			#endregion

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("budget");
			}
		}

		/// <summary>
		/// These actions cast the static ActiveScreen to AccountListScreen, so the cast throws if
		/// another screen type is active when they run.
		/// </summary>
		private class ToolbarActionEdit : IActionObjet
		{
			#region IActionObjet members

			public void DoAction()
			{
				((AccountListScreen)TagListScreen.ActiveScreen).editBeginningClick();
			}

			#endregion

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("begin.");
			}
		}

		private class ToolbarActionAdjust : IActionObjet
		{
			#region IActionObjet members

			public void DoAction()
			{
				((AccountListScreen)TagListScreen.ActiveScreen).adjustClick();
			}

			#endregion

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("adjust");
			}
		}

		private class ToolbarActionFilter : IActionObjet
		{
			#region IActionObjet members

			public void DoAction()
			{
				((AccountListScreen)TagListScreen.ActiveScreen).filterClick();
			}

			#endregion

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("filter");
			}
		}

		private class ToolbarActionCancel : IActionObjet
		{
			#region IActionObjet members

			public void DoAction()
			{
				((AccountListScreen)TagListScreen.ActiveScreen).CancelEdit();
			}

			#endregion

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("cancel");
			}
		}

		#endregion
		#endregion

		#region Delete

		/// <summary>
		/// Clicking the already selected item cancels the current mode.
		/// </summary>
		private void tagListCtrl_OnSelectedClick(LanraNia.Expenses.GUIEngine.IControl _sender)
		{
			CancelEdit();
		}
		#endregion

		#region fields

		#region Controls

		// main functionality controls
		private ScrollList m_tagListCtrl;
		private StaticLabel m_balanceLabel;
		private LabelButton m_addNewBtn;

		#endregion

		/// <summary>
		/// Current toolbar mode; CancelEdit does nothing while it is Default.
		/// </summary>
		private State m_state = State.Default;
		/// <summary>
		/// Kept from Construct for the list-item factory.
		/// </summary>
		private ControlBuilder m_builder;
		#endregion
	}
}
