/*
 * Lists currency rates in a scrolling list with add, edit and delete. Init requests the rates
 * asynchronously. BindRates then fills the list and restores the selection to the rate recorded in
 * Context. A three-value State drives the controls. Default means nothing is chosen. Selected
 * shows edit, delete and cancel actions on the toolbar. Delete turns the add button into a prompt
 * and shows the apply and discard buttons. Adding and editing both go through the business logic,
 * which returns a rate collection; its first element is stored in Context before navigating to
 * "EditRate". The nested toolbar action classes reach the screen through ActiveScreen so they can
 * call its private members.
 */
using System;

using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.GUIScreens.BusinessControls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class RateListScreen : BaseScreen, IScreen
	{
		public const string RATE_LIST_SCREEN_ID = "RateList";

		/// <summary>
		/// Default has no active selection, Selected has a rate chosen with the toolbar actions
		/// showing, and Delete is waiting for a yes or no confirmation.
		/// </summary>
		private enum State
		{
			Default,
			Selected,
			Delete
		}

		private State m_state = State.Default;
		private CurrencyRateCollection m_rates;
		private ScrollList m_rateListCtrl;

		private LabelButton m_addNewBtn;
		private LabelButton m_applyBtn;
		private LabelButton m_discardBtn;
		
		private ControlBuilder m_builder;

		public RateListScreen(IForm _form, IBusinessLogicProvider _business)
			: base(_form, _business)
		{
		}

		private void BindRates(CurrencyRateCollection _result)
		{
			if (m_disposed)
				return;

			m_rates = _result;

			m_rateListCtrl.List = m_rates.AsArray;

			// The rate in Context, left there by editing, adding or deleting, sets the initial
			// list position. When no rate is stored, the list starts at index 0.
			CurrencyRate currentRate = Context[CONTEXT_KEY_RATE] as CurrencyRate;
			if (currentRate != null)
				m_rateListCtrl.Init(m_rateListCtrl.List.IndexOf(currentRate));
			else
				m_rateListCtrl.Init(0);
		}
		
		#region IScreen Members

		public string ID
		{
			get { return RATE_LIST_SCREEN_ID; }
		}

		/// <summary>
		/// This factory is passed to ScrollList.CreateControls and uses m_builder, which is why
		/// Construct assigns m_builder before creating the list.
		/// </summary>
		private IBusinessControl CreateListItem(ControlConfig _config)
		{
			BusinessControls.CurrencyRateControl control = m_builder.CreateCurrencyRateControl(_config);
			return control;
		}

		/// <summary>
		/// Screens construction.
		/// </summary>
		/// <param name="_config"></param>
		/// <param name="_builder"></param>
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;

			ScrollList list = _builder.CreateScrollList(_config.GetControlConfig("list"));

			list.CreateControls(_config.GetControlConfig("entry"), new ScrollList.CreateControl(CreateListItem));
			list.OnSelectionChanged += new OnControlEvent(currencyListCtrl_OnSelectionChanged);
			list.OnSelectedClick += new OnControlEvent(currencyListCtrl_OnSelectedClick);

			ChildControls.Add(list);
			m_rateListCtrl = list;

			ScrollButton up_scroll = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			up_scroll.OnSmallChange += new OnControlEvent(list.OnSmallNegative);
			up_scroll.OnBigChange += new OnControlEvent(list.OnBigNegative);

			ChildControls.Add(up_scroll);

			// Down scroll
			ScrollButton down_scroll = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			down_scroll.OnSmallChange += new OnControlEvent(list.OnSmallPositive);
			down_scroll.OnBigChange += new OnControlEvent(list.OnBigPositive);
			ChildControls.Add(down_scroll);
			m_mainScrolls = new ScrollButton[] {up_scroll, down_scroll};
			
			
			m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
			// The label goes through DefaultAddButton because AskDelete reuses this button as the
			// confirmation prompt and CancelEdit restores it.
			DefaultAddButton();
			m_addNewBtn.OnClick += new OnControlEvent(NavigateAddRate);
			ChildControls.Add(m_addNewBtn);

			m_applyBtn = _builder.CreateNavButton(_config.GetControlConfig("apply"));
			// The apply and discard buttons stay hidden until AskDelete shows them as yes and no.
			m_applyBtn.Visible = false;
			m_applyBtn.OnClick += new OnControlEvent(m_applyBtn_OnClick);
			ChildControls.Add(m_applyBtn);

			m_discardBtn = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			m_discardBtn.Visible = false;
			m_discardBtn.OnClick += new OnControlEvent(m_discardBtn_OnClick);
			ChildControls.Add(m_discardBtn);

			CreateMainToolBar(_config, _builder);
			ShowDefaultToolbar();

			SetTitle(GetLocalizedString("currency rates"));
		}

		private void DefaultAddButton()
		{
			m_addNewBtn.Label = GetLocalizedString("Add new rate");
		}

		/// <summary>
		/// Initializes the screen.
		/// </summary>
		public void Init()
		{
			// Rates are fetched here rather than in Construct. The list is filled later, when
			// BindRates runs.
			GetRateList();
		}

		private void GetRateList()
		{
			m_businessLogic.GetRates(new GetRatesResult(BindRates));
		}

		/// <summary>
		/// Each action object is stored in a toolbar control. It casts ActiveScreen to this class,
		/// so it must only run while this screen is active.
		/// </summary>
		private class ToolbarActionEdit : IActionObjet
		{
			public void DoAction()
			{
				RateListScreen screen = (RateListScreen)ActiveScreen;
				// The selected rate is passed to EditRate. The result goes to
				// NavigateEditInternal, the same callback the add path uses.
				screen.m_businessLogic.EditRate((CurrencyRate)screen.m_rateListCtrl.SelectedObject,
					new GetRatesResult(screen.NavigateEditInternal));
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("edit");
			}		
		}

		private class ToolbarActionDelete : IActionObjet
		{
			public void DoAction()
			{
				RateListScreen screen = (RateListScreen)ActiveScreen;
				screen.AskDelete();
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("delete");
			}		
		}

		private class ToolbarActionCancel : IActionObjet
		{
			public void DoAction()
			{
				RateListScreen screen = (RateListScreen)ActiveScreen;
				screen.CancelEdit();
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("cancel");
			}		
		}

		private void NavigateAddRate(IControl _sender)
		{
			// Adding is ignored while a delete confirmation is pending.
			if (m_state == State.Default || m_state == State.Selected)
				m_businessLogic.CreateRate(new GetRatesResult(NavigateEditInternal));
		}

		private void NavigateEditInternal(CurrencyRateCollection _result)
		{
			if (m_disposed)
				return;
	
			// Only the first rate of the returned collection is handed on to EditRate.
			Context[CONTEXT_KEY_RATE] = _result[0];
			Navigate("EditRate");
		}

		private void CancelEdit()
		{
			// In Default there is nothing to reset, so the hints and toolbar are left alone.
			if (m_state == State.Default)
				return;

			ClearHints();
			m_state = State.Default;
			m_rateListCtrl.SelectedObject = null;
			m_applyBtn.Visible = false;
			m_discardBtn.Visible = false;

			DefaultAddButton();
			ShowDefaultToolbar();
		}

		private void RefreshList(string _errorMessage, object _currency)
		{
			if (m_disposed)
				return;

			// After an error the screen stays in the Delete state, so the user can press yes again
			// or discard.
			if (_errorMessage != null && _errorMessage != string.Empty)
				ShowError(GetLocalizedString(_errorMessage));
			else
			{
				CancelEdit();
				// The rate is put in Context after CancelEdit and before the reload. BindRates
				// reads it to position the refreshed list.
				Context[CONTEXT_KEY_RATE] = _currency;
				GetRateList();
			}
		}

		private void m_applyBtn_OnClick(IControl _sender)
		{
			// Apply acts only in the Delete state, by removing the selected rate. Every other
			// state ignores the click.
			switch (m_state)
			{
				case State.Delete:
					m_businessLogic.RemoveRate((CurrencyRate)m_rateListCtrl.SelectedObject, new OperationResult(RefreshList));
					break;
				default:
					return;
			}
		}

		private void m_discardBtn_OnClick(IControl _sender)
		{
			CancelEdit();
		}

		private void currencyListCtrl_OnSelectionChanged(IControl _sender)
		{
			CurrencyRate currency = m_rateListCtrl.SelectedObject as CurrencyRate;
			// A null selection, such as after CancelEdit clears it, is ignored.
			if (currency == null)
				return;

			// In Default or Selected, the toolbar is rebuilt with edit, delete and cancel in slots
			// 0, 2 and 3; slot 1 is not assigned here. In Delete, changing the selection drops the
			// pending confirmation instead.
			switch (m_state)
			{
				case State.Default:
				case State.Selected:
					m_state = State.Selected;
					ClearToolBar();
					m_toolbarControls[0].Object = new ToolbarActionEdit();
					m_toolbarControls[2].Object = new ToolbarActionDelete();
					m_toolbarControls[3].Object = new ToolbarActionCancel();
					ShowToolBar();
					break;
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
			// The toolbar is hidden during confirmation, so only the yes and no buttons can act on
			// it.
			HideToolBar();
		}
		
		private void currencyListCtrl_OnSelectedClick(IControl _sender)
		{
			// Clicking the entry that is already selected leaves Selected mode.
			CancelEdit();
		}

		#endregion

		#region BaseScreen Members

		protected override void ScreenDispose()
		{
		}

		#endregion
	}
}
