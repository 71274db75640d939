/*
 * Shows the stored currencies in a scrolling list and lets the user add, edit or delete one, or
 * make it the home currency. Construct builds the controls and wires their events. Init then asks
 * the business logic for the currencies, and its callback BindCurrencies fills the list and
 * reselects the currency kept in Context. Selecting an item moves m_state from Default to Selected
 * and fills the toolbar with action objects. The delete action moves to Delete and turns the add,
 * apply and discard buttons into a yes/no prompt, and each operation's callback stores the
 * affected currency in Context and reloads.
 */
using System;

using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

using LanraNia.Expenses.GUIScreens.BusinessControls;

using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class CurrencyListScreen : BaseScreen, IScreen
	{
		#region properties

		public const string CURRENCY_LIST_SCREEN_ID = "CurrencyList";

		#endregion

		#region fields

		private CurrencyCollection m_currencies;

		ScrollList m_currencyListCtrl;

		private LabelButton m_addNewBtn;
		private LabelButton m_applyBtn;
		private LabelButton m_discardBtn;

		private ControlBuilder m_builder;

		/// <summary>
		/// Gates which buttons respond: adding works in Default and Selected, apply acts only in
		/// Delete, and CancelEdit returns to Default.
		/// </summary>
		private State m_state = State.Default;

		private enum State
		{
			Default,
			Selected,
			Delete
		}
		#endregion

		#region constructor

		public CurrencyListScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
		{
		}

		#endregion

		#region methods

		/// <summary>
		/// Callback for GetCurrencies. It may run after the screen is disposed, so it returns
		/// before touching any control.
		/// </summary>
		void BindCurrencies(CurrencyCollection _result)
		{
			if(m_disposed)return;

			m_currencies = _result;

			m_currencyListCtrl.List = m_currencies.AsArray;

            // Context carries the last created, edited, re-homed or removed currency across
            // reloads and screens. The as-cast gives null when nothing suitable is stored, which
            // falls back to the first entry.
            Currency current = Context[CONTEXT_KEY_CURRENCY] as Currency;
			if(null != current)
			{
				m_currencyListCtrl.Init(m_currencyListCtrl.List.IndexOf(current));
			}
			else
			{
				m_currencyListCtrl.Init(0);
			}
		}

		#region IScreen Members

		public string ID
		{
			get
			{
				return CURRENCY_LIST_SCREEN_ID;
			}
		}

		/// <summary>
		/// Factory handed to the scroll list so that each row is built as a currency control from
		/// the entry config.
		/// </summary>
		IBusinessControl CreateListItem(ControlConfig _config)
		{
			return m_builder.CreateCurrencyControl(_config);
		}

		/// <summary>
		/// The list is created first because the scroll buttons bind straight to its paging
		/// handlers. Apply and discard start hidden because they appear only during a delete
		/// confirmation.
		/// </summary>
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;

			ScrollList currency_list = _builder.CreateScrollList(_config.GetControlConfig("currency_list"));
			currency_list.CreateControls(_config.GetControlConfig("currency_entry"), new ScrollList.CreateControl(this.CreateListItem));
			currency_list.OnSelectionChanged += new OnControlEvent(currencyListCtrl_OnSelectionChanged);
			currency_list.OnSelectedClick += new OnControlEvent(currencyListCtrl_OnSelectedClick);
			ChildControls.Add(currency_list);
			m_currencyListCtrl = currency_list;

			ScrollButton scroll_up = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			scroll_up.OnSmallChange += new OnControlEvent(currency_list.OnSmallNegative);
			scroll_up.OnBigChange += new OnControlEvent(currency_list.OnBigNegative);
			ChildControls.Add(scroll_up);

			ScrollButton scroll_down = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			scroll_down.OnSmallChange += new OnControlEvent(currency_list.OnSmallPositive);
			scroll_down.OnBigChange += new OnControlEvent(currency_list.OnBigPositive);
			ChildControls.Add(scroll_down);

			m_mainScrolls = new ScrollButton[]{scroll_up, scroll_down};

			m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
			DefaultAddButton();
			m_addNewBtn.OnClick += new OnControlEvent(NavigateAddCurrency);
			ChildControls.Add(m_addNewBtn);

			m_applyBtn = _builder.CreateNavButton(_config.GetControlConfig("apply"));
			m_applyBtn.Visible = false;
			m_applyBtn.OnClick += new OnControlEvent(m_applyBtn_OnClick);
			ChildControls.Add(m_applyBtn);

			m_discardBtn = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			m_discardBtn.Visible = false;
			m_discardBtn.OnClick+=new OnControlEvent(m_discardBtn_OnClick);
			ChildControls.Add(m_discardBtn);

			// The toolbar built here is refilled for each selection by
			// currencyListCtrl_OnSelectionChanged, and ShowDefaultToolbar restores its idle form.
			CreateMainToolBar(_config, _builder);
			ShowDefaultToolbar();
			SetTitle(GetLocalizedString("currency list"));
		}

		private void DefaultAddButton()
		{
			m_addNewBtn.Label = GetLocalizedString("Add new currency");
		}

		public void Init()
		{
			GetCurrencyList();
		}

		void GetCurrencyList()
		{
			m_businessLogic.GetCurrencies(new GetCurrenciesResult(this.BindCurrencies));
		}

		#region operations
		#region add
		/// <summary>
		/// Ignored while a delete confirmation is open. The new currency comes back in a collection
		/// and is then handled exactly like an edit.
		/// </summary>
		void NavigateAddCurrency(IControl _sender)
		{
			if(m_state == State.Default ||
				m_state == State.Selected)
			{
				m_businessLogic.CreateCurrency(new GetCurrenciesResult(this.NavigateEditInternal));
			}
		}
		#endregion
		#region edit
		/// <summary>
		/// Shared by add and edit: element 0 of the returned collection becomes the Context
		/// currency that the EditCurrency screen works on.
		/// </summary>
		void NavigateEditInternal(CurrencyCollection _result)
		{
			if(m_disposed)return;

			Context[CONTEXT_KEY_CURRENCY] = _result[0];
			Navigate("EditCurrency");
		}
		#endregion

		#region set as home
		/// <summary>
		/// Result of SetHomeCurrency. A non-empty message is used as a localization key for the
		/// error shown. Otherwise selection mode ends and the list reloads, positioned on
		/// _currency.
		/// </summary>
		void SetHome(string _errorMessage, object _currency)
		{
			if(m_disposed)return;

			if(null != _errorMessage && _errorMessage.Length > 0)
			{
				ShowError(GetLocalizedString(_errorMessage));
			}
			else
			{
				CancelEdit();
				Context[CONTEXT_KEY_CURRENCY] = _currency;
				GetCurrencyList();
			}
		}
		#endregion

		#region cancel edit

		/// <summary>
		/// Leaves Selected or Delete mode. It clears the selection, hides the yes/no buttons, and
		/// restores the add label and the default toolbar. In Default it does nothing.
		/// </summary>
		void CancelEdit()
		{
			if(m_state == State.Default)return;

			ClearHints();

			m_state = State.Default;

			m_currencyListCtrl.SelectedObject = null;

			m_applyBtn.Visible = false;
			m_discardBtn.Visible = false;

			DefaultAddButton();
			ShowDefaultToolbar();
		}
		/// <summary>
		/// Result of RemoveCurrency, handled like SetHome. On error m_state stays Delete, so the
		/// confirmation remains open for another try or a "no".
		/// </summary>
		void RefreshList(string _errorMessage, object _currency)
		{
			if(m_disposed)return;

			if(null != _errorMessage && _errorMessage != string.Empty)
			{
				ShowError(GetLocalizedString(_errorMessage));
			}
			else
			{
				CancelEdit();
				Context[CONTEXT_KEY_CURRENCY] = _currency;
				GetCurrencyList();
			}
		}
		#endregion

		#region remove

		/// <summary>
		/// Only Delete has an apply action; clicks in any other state fall through the switch.
		/// </summary>
		void m_applyBtn_OnClick(IControl _sender)
		{
			switch(m_state)
			{
				case State.Delete:
					m_businessLogic.RemoveCurrency((Currency)m_currencyListCtrl.SelectedObject, new OperationResult(RefreshList));
					break;
			}
		}
		void m_discardBtn_OnClick(IControl _sender)
		{
			CancelEdit();
		}
		#endregion
		#endregion

		#endregion

		#region interface event handlers

		/// <summary>
		/// Null or non-currency selections are ignored. In Default or Selected the toolbar slots
		/// are filled by index: 0 edit, 1 set home and 2 delete only when the currency is not
		/// already home, and 3 cancel. Any selection while a delete is pending cancels it instead.
		/// </summary>
		void currencyListCtrl_OnSelectionChanged(IControl _sender)
		{
			Currency curr = m_currencyListCtrl.SelectedObject as Currency;
			if(null == curr)return;

			switch(m_state)
			{
				case State.Default:
				case State.Selected:
					m_state = State.Selected;

					ClearToolBar();
					
					m_toolbarControls[0].Object = new ToolbarActionEdit();

					if(!curr.IsHome)
					{
						m_toolbarControls[1].Object = new ToolbarActionSetHome();
						m_toolbarControls[2].Object = new ToolbarActionDelete();
					}

					m_toolbarControls[3].Object = new ToolbarActionCancel();

					ShowToolBar();

					break;
				default:
					CancelEdit();
					break;
			}
		}

		#region delete

		/// <summary>
		/// Turns the add button's label into the question, shows apply and discard as yes and no,
		/// and hides the toolbar while the answer is pending.
		/// </summary>
		void AskDelete()
		{
			m_state = State.Delete;
			m_addNewBtn.Label = GetLocalizedString("Delete selected?");
			m_applyBtn.Label = GetLocalizedString("yes");
			m_discardBtn.Label = GetLocalizedString("no");

			m_applyBtn.Visible = true;
			m_discardBtn.Visible = true;
			HideToolBar();
		}
		#endregion

		/// <summary>
		/// Clicking the already selected item leaves selection mode.
		/// </summary>
		void currencyListCtrl_OnSelectedClick(IControl _sender)
		{
			CancelEdit();
		}
		#endregion

		/// <summary>
		/// The toolbar actions reach the screen through the static ActiveScreen cast, so they
		/// assume this list is the active screen when run. Being nested, they can use its private
		/// members, and ToString supplies the localized toolbar label.
		/// </summary>
		class ToolbarActionEdit : IActionObjet
		{
			#region IActionObjet Members

			public void DoAction()
			{
				CurrencyListScreen list_screen = (CurrencyListScreen)ActiveScreen;
				list_screen.m_businessLogic.EditCurrency( (Currency)list_screen.m_currencyListCtrl.SelectedObject,
					new GetCurrenciesResult(list_screen.NavigateEditInternal));
			}

			#endregion
			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("edit");
			}
		}

		class ToolbarActionSetHome : IActionObjet
		{
			#region IActionObjet Members

			public void DoAction()
			{
				CurrencyListScreen list_screen = (CurrencyListScreen)ActiveScreen;
				list_screen.m_businessLogic.SetHomeCurrency( (Currency)list_screen.m_currencyListCtrl.SelectedObject,
					new OperationResult(list_screen.SetHome));
			}

			#endregion
			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("set home");
			}
		}

		class ToolbarActionDelete : IActionObjet
		{
			#region IActionObjet Members

			public void DoAction()
			{
				((CurrencyListScreen)ActiveScreen).AskDelete();
			}

			#endregion
			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("delete");
			}
		}

		class ToolbarActionCancel : IActionObjet
		{
			#region IActionObjet Members

			public void DoAction()
			{
				((CurrencyListScreen)ActiveScreen).CancelEdit();
			}

			#endregion
			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("cancel");
			}
		}


		#endregion

		#region BaseScreen overrides

		/// <summary>
		/// Nothing extra to release; the callbacks check the inherited m_disposed flag themselves.
		/// </summary>
		protected override void ScreenDispose()
		{
		}

		#endregion

	}
}
