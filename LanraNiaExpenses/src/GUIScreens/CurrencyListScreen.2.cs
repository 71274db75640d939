/*
 * Lists currencies in a scroll list with up and down scroll buttons, an add button, hidden yes and
 * no buttons, and a toolbar. Init asks the business logic for the currencies, and BindCurrencies
 * fills the list and reselects the currency kept in Context. Selecting a currency moves m_state to
 * Selected and fills the toolbar. Delete moves it to Delete and shows the yes and no buttons, and
 * yes removes the currency through RefreshList. Each asynchronous result handler returns early
 * once the screen is disposed. The nested toolbar actions reach the screen through
 * BaseScreen.ActiveScreen.
 */
using System;
using System.Windows.Forms;

using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.GUIScreens.BusinessControls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class CurrencyListScreen : BaseScreen, IScreen
	{
		public const string	CURRENCY_LIST_SCREEN_ID = "CurrencyList";
		
		private CurrencyCollection	m_currencies = null;
		private ScrollList	m_currencyListCtrl = null;
		private LabelButton	m_addNewBtn, m_applyBtn, m_discardBtn;
		private ControlBuilder m_builder;
		/// <summary>
		/// Default: nothing selected and the default toolbar shown. Selected: action toolbar shown.
		/// Delete: waiting for yes or no, with the toolbar hidden.
		/// </summary>
		private enum State {Default, Selected, Delete};
		private State		m_state = State.Default;

		public CurrencyListScreen(IForm _form, IBusinessLogicProvider _business)
			: base(_form, _business)
		{

		}

		private void BindCurrencies(CurrencyCollection _result)
		{
            if (m_disposed)
                return;
			m_currencies = _result;
			m_currencyListCtrl.List = m_currencies.AsArray;
			// Set after add, edit, set home or remove, so the list reopens on that currency;
			// without one, the first row is selected.
			Currency	curr = Context[CONTEXT_KEY_CURRENCY] as Currency;
			if (curr != null)
				m_currencyListCtrl.Init(m_currencyListCtrl.List.IndexOf(curr));
			else
				m_currencyListCtrl.Init(0);
		}

        #region IScreen members
		public string ID
		{
			get {return CURRENCY_LIST_SCREEN_ID;}
		}

		private IBusinessControl CreateListItem(ControlConfig _config)
		{
			CurrencyControl result = m_builder.CreateCurrencyControl(_config);
			return result;
		}

		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;
			// The list is built before the scroll buttons because the buttons are wired to its
			// handlers.
			ScrollList	curriencyList = _builder.CreateScrollList(_config.GetControlConfig("currency_list"));
			curriencyList.CreateControls(_config.GetControlConfig("currency_entry"), new ScrollList.CreateControl(CreateListItem));
			curriencyList.OnSelectionChanged += new OnControlEvent(currencyListCtrl_OnSelectionChanged);
			curriencyList.OnSelectedClick +=new OnControlEvent(currencyListCtrl_OnSelectedClick);
			ChildControls.Add(curriencyList);
			m_currencyListCtrl = curriencyList;

			ScrollButton	smallUp = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			smallUp.OnSmallChange += new OnControlEvent(curriencyList.OnSmallNegative);
			smallUp.OnBigChange += new OnControlEvent(curriencyList.OnBigNegative);
			ChildControls.Add(smallUp);
			ScrollButton	smallDown= _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			smallDown.OnSmallChange += new OnControlEvent(curriencyList.OnSmallPositive);
			smallDown.OnBigChange += new OnControlEvent(curriencyList.OnBigPositive);
			ChildControls.Add(smallDown);
			m_mainScrolls = new ScrollButton[]{smallUp, smallDown};

			m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
			DefaultAddButton();
			m_addNewBtn.OnClick += new OnControlEvent(NavigateAddCurrency);
			ChildControls.Add(m_addNewBtn);
			m_applyBtn = _builder.CreateNavButton(_config.GetControlConfig("apply"));
			// Apply and discard stay hidden until AskDelete shows them as yes and no.
			m_applyBtn.Visible = false;
			m_applyBtn.OnClick += new OnControlEvent(m_applyBtn_OnClick);
			ChildControls.Add(m_applyBtn);
			m_discardBtn = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			m_discardBtn.Visible = false;
			m_discardBtn.OnClick += new OnControlEvent(m_discardBtn_OnClick);
			ChildControls.Add(m_discardBtn);
			CreateMainToolBar(_config, _builder);
			ShowDefaultToolbar();
			SetTitle(GetLocalizedString("currency list"));
		}
        #endregion

		private void DefaultAddButton()
		{
			m_addNewBtn.Label = GetLocalizedString("Add new currency");
		}

        #region BaseScreen members
		public void Init()
		{
			GetCurrencyList();
		}
        #endregion

		private void GetCurrencyList()
		{
			m_businessLogic.GetCurrencies(new GetCurrenciesResult(BindCurrencies));
		}

		private void NavigateAddCurrency(IControl _sender)
		{
			// Ignored in Delete state, while the add button's label reads the delete question.
			if (m_state == State.Default || m_state == State.Selected)
				m_businessLogic.CreateCurrency(new GetCurrenciesResult(NavigateEditInternal));
		}

		private void NavigateEditInternal(CurrencyCollection _result)
		{
            if (m_disposed)
                return;
			// The editor receives the first element of the returned collection through Context.
			Context[CONTEXT_KEY_CURRENCY] = _result[0];
			Navigate("EditCurrency");
		}

		private void SetHome(string _errorMessage, object _currency)
		{
            if (m_disposed)
                return;
			// On error the message is shown and the screen state is kept. On success the edit is
			// cancelled, the currency is remembered and the list is fetched again so that the
			// currency is reselected.
			if (_errorMessage != null && _errorMessage.Length > 0)
				ShowError(GetLocalizedString(_errorMessage));
			else
			{
				CancelEdit();
				Context[CONTEXT_KEY_CURRENCY] = _currency;
				GetCurrencyList();
			}
		}
		
		private void CancelEdit()
		{
			// Nothing to undo in Default state, so the hints and buttons are left as they are.
			if (m_state == State.Default)
				return;
			ClearHints();
			m_state = State.Default;
			// A null selection makes currencyListCtrl_OnSelectionChanged return at once if it
			// fires.
			m_currencyListCtrl.SelectedObject = null;
			m_applyBtn.Visible = false;
			m_discardBtn.Visible = false;
			DefaultAddButton();
			ShowDefaultToolbar();
		}

		private void RefreshList(string _errorMessage, object _currency)
		{
            if (m_disposed)
                return;
			// Same handling as SetHome; the null or empty test matches Length > 0.
			if (_errorMessage != null && _errorMessage != string.Empty)
				ShowError(GetLocalizedString(_errorMessage));
			else
			{
				CancelEdit();
				Context[CONTEXT_KEY_CURRENCY] = _currency;
				GetCurrencyList();
			}
		}

		private void m_applyBtn_OnClick(IControl _sender)
		{
			// Only Delete acts here, since apply is visible only in that state.
			switch(m_state)
			{
				case State.Delete:
				{
					m_businessLogic.RemoveCurrency((Currency)m_currencyListCtrl.SelectedObject,
						new OperationResult(RefreshList)); 
				}break;
				default:
					break;
			}
		}

		private void m_discardBtn_OnClick(IControl _sender)
		{
			CancelEdit();
		}

		private void currencyListCtrl_OnSelectionChanged(IControl _sender)
		{
			// A null or non-currency selection changes nothing.
			Currency cat = m_currencyListCtrl.SelectedObject as Currency;
			if (cat == null)
				return;
			switch(m_state)
			{
				case State.Default:
				case State.Selected:
				{
					m_state = State.Selected;
					ClearToolBar();
					m_toolbarControls[0].Object = new ToolbarActionEdit();
					// The home currency gets only edit and cancel, and slots 1 and 2 stay as
					// ClearToolBar left them.
					if (!cat.IsHome)
					{
						m_toolbarControls[1].Object = new ToolbarActionSetHome();
						m_toolbarControls[2].Object = new ToolbarActionDelete();
					}
					m_toolbarControls[3].Object = new ToolbarActionCancel();
					ShowToolBar();
				}break;
				// Changing the selection while the delete question is up cancels it.
				default:
					CancelEdit();
					break;
			}
		}

		private void AskDelete()
		{
			m_state = State.Delete;
			m_addNewBtn.Label = GetLocalizedString("Delete selected?");
			m_applyBtn.Label = GetLocalizedString("yes");
			m_discardBtn.Label = GetLocalizedString("no");
			m_applyBtn.Visible = true;
			m_discardBtn.Visible = true;
			// The toolbar is hidden so that only the yes and no choices remain.
			HideToolBar();
		}

		private void currencyListCtrl_OnSelectedClick(IControl _sender)
		{
			// Clicking the already selected item leaves editing.
			CancelEdit();
		}

		protected override void ScreenDispose()
		{
		}

		/// <summary>
		/// Each toolbar action casts BaseScreen.ActiveScreen to this screen, so it throws
		/// InvalidCastException if another screen is active when it runs.
		/// </summary>
		private class ToolbarActionEdit : IActionObjet
		{
			public void	DoAction()
			{
				CurrencyListScreen	scr = (CurrencyListScreen)BaseScreen.ActiveScreen;
				scr.m_businessLogic.EditCurrency((Currency)scr.m_currencyListCtrl.SelectedObject,
					new GetCurrenciesResult(scr.NavigateEditInternal));
			}

			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("edit");
			}
		}

		private class ToolbarActionSetHome : IActionObjet
		{
			public void	DoAction()
			{
				CurrencyListScreen	scr = (CurrencyListScreen)BaseScreen.ActiveScreen;
				scr.m_businessLogic.SetHomeCurrency((Currency)scr.m_currencyListCtrl.SelectedObject,
					new OperationResult(scr.SetHome));
			}

			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("set home");
			}
		}

		private class ToolbarActionDelete : IActionObjet
		{
			public void	DoAction()
			{
				CurrencyListScreen	scr = (CurrencyListScreen)BaseScreen.ActiveScreen;
				scr.AskDelete();
			}

			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("delete");
			}
		}

		private class ToolbarActionCancel : IActionObjet
		{
			public void	DoAction()
			{
				CurrencyListScreen	scr = (CurrencyListScreen)BaseScreen.ActiveScreen;
				scr.CancelEdit();
			}

			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("cancel");
			}
		}

	}
}
