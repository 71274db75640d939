/*
 * Lists the stored currency rates in a scrolling list and lets the user add, edit or delete one.
 * Construct builds and wires the controls, Init requests the rates, and BindRates fills the list
 * and repositions it on the rate kept in Context. A selection moves m_state from Default to
 * Selected, and the delete action moves it to Delete pending a yes/no answer. "Yes" removes the
 * rate and RefreshList reloads, while CancelEdit returns the screen to Default.
 */
using System;

using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

using LanraNia.Expenses.GUIScreens.BusinessControls;

using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class RateListScreen : BaseScreen, IScreen
	{
		#region properties

		public const string RATE_LIST_SCREEN_ID = "RateList";

		#endregion

		#region fields

		private CurrencyRateCollection m_rates;

		ScrollList m_rateListCtrl;

		private LabelButton m_addNewBtn;
		private LabelButton m_applyBtn;
		private LabelButton m_discardBtn;

		private ControlBuilder m_builder;

		/// <summary>
		/// Gates the buttons: add responds in Default and Selected, apply only in Delete.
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

		public RateListScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
		{
		}

		#endregion

		#region methods

		/// <summary>
		/// Callback for GetRates. It returns early if the screen was disposed before the result
		/// arrived.
		/// </summary>
		void BindRates(CurrencyRateCollection _result)
		{
			if(m_disposed) return;
			m_rates = _result;

			m_rateListCtrl.List = m_rates.AsArray;
			
				// The rate last created, edited or removed is kept in Context so the reloaded list
				// can be positioned on it; with none, the list starts at index 0.
				CurrencyRate currentRate = Context[CONTEXT_KEY_RATE] as CurrencyRate;
			if(null != currentRate)
			{
				m_rateListCtrl.Init(m_rateListCtrl.List.IndexOf(currentRate));
			}
			else
			{
				m_rateListCtrl.Init(0);
			}
		}

		#region IScreen Members

		public string ID
		{
			get
			{
				return RATE_LIST_SCREEN_ID;
			}
		}

		/// <summary>
		/// Row factory for the scroll list, building a rate control from the entry config.
		/// </summary>
		IBusinessControl CreateListItem(ControlConfig _config)
		{
			return m_builder.CreateCurrencyRateControl(_config);
		}

		/// <summary>
		/// The list must exist before the scroll buttons, whose events bind to its paging handlers.
		/// Apply and discard stay hidden until a delete is confirmed.
		/// </summary>
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;
			
			ScrollList rate_list = _builder.CreateScrollList(_config.GetControlConfig("list"));
			rate_list.CreateControls(_config.GetControlConfig("entry"), new ScrollList.CreateControl(this.CreateListItem));
			rate_list.OnSelectionChanged += new OnControlEvent(rateListCtrl_OnSelectionChanged);
			rate_list.OnSelectedClick += new OnControlEvent(rateListCtrl_OnSelectedClick);
			ChildControls.Add(rate_list);
			m_rateListCtrl = rate_list;

			ScrollButton scroll_up = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			scroll_up.OnSmallChange += new OnControlEvent(rate_list.OnSmallNegative);
			scroll_up.OnBigChange += new OnControlEvent(rate_list.OnBigNegative);
			ChildControls.Add(scroll_up);

			ScrollButton scroll_down = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			scroll_down.OnSmallChange += new OnControlEvent(rate_list.OnSmallPositive);
			scroll_down.OnBigChange += new OnControlEvent(rate_list.OnBigPositive);
			ChildControls.Add(scroll_down);

			m_mainScrolls = new ScrollButton[]{scroll_up, scroll_down};

			m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
			DefaultAddButton();
			m_addNewBtn.OnClick += new OnControlEvent(NavigateAddRate);
			ChildControls.Add(m_addNewBtn);

			m_applyBtn = _builder.CreateNavButton(_config.GetControlConfig("apply"));
			m_applyBtn.Visible = false;
			m_applyBtn.OnClick += new OnControlEvent(m_applyBtn_OnClick);
			ChildControls.Add(m_applyBtn);

			m_discardBtn = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			m_discardBtn.Visible = false;
			m_discardBtn.OnClick+=new OnControlEvent(m_discardBtn_OnClick);
			ChildControls.Add(m_discardBtn);

			CreateMainToolBar(_config, _builder);
			ShowDefaultToolbar();
			SetTitle(GetLocalizedString("currency rates"));
		}

		private void DefaultAddButton()
		{
			m_addNewBtn.Label = GetLocalizedString("Add new rate");
		}

		public void Init()
		{
			GetRateList();
		}

		void GetRateList()
		{
			m_businessLogic.GetRates(new GetRatesResult(this.BindRates));
		}

		#region operations
		#region add
		/// <summary>
		/// Ignored while a delete confirmation is open. The created rate arrives in a collection
		/// and follows the edit path.
		/// </summary>
		void NavigateAddRate(IControl _sender)
		{
			if(m_state == State.Default ||
				m_state == State.Selected)
			{
				m_businessLogic.CreateRate(new GetRatesResult(this.NavigateEditInternal));
			}
		}
		#endregion
		#region edit
		/// <summary>
		/// Used for both add and edit: element 0 of the result becomes the Context rate for the
		/// EditRate screen.
		/// </summary>
		void NavigateEditInternal(CurrencyRateCollection _result)
		{
			if(m_disposed)return;

			Context[CONTEXT_KEY_RATE] = _result[0];
			Navigate("EditRate");
		}
		#endregion


		#region cancel edit

		/// <summary>
		/// Ends Selected or Delete mode by clearing the selection, hiding yes/no, and restoring the
		/// add label and default toolbar. It is a no-op in Default.
		/// </summary>
		void CancelEdit()
		{
			if(m_state == State.Default)return;

			ClearHints();

			m_state = State.Default;

			m_rateListCtrl.SelectedObject = null;

			m_applyBtn.Visible = false;
			m_discardBtn.Visible = false;

			DefaultAddButton();
			ShowDefaultToolbar();
		}
		/// <summary>
		/// Result of RemoveRate. A non-empty message is shown as a localized error and leaves the
		/// confirmation open in Delete. Otherwise it resets and reloads, positioned on _rate.
		/// </summary>
		void RefreshList(string _errorMessage, object _rate)
		{
			if(m_disposed)return;

			if(null != _errorMessage && _errorMessage != string.Empty)
			{
				ShowError(GetLocalizedString(_errorMessage));
			}
			else
			{
				CancelEdit();
				Context[CONTEXT_KEY_RATE] = _rate;
				GetRateList();
			}
		}
		#endregion

		#region remove

		/// <summary>
		/// Apply only acts in Delete; other states fall through.
		/// </summary>
		void m_applyBtn_OnClick(IControl _sender)
		{
			switch(m_state)
			{
				case State.Delete:
					m_businessLogic.RemoveRate((CurrencyRate)m_rateListCtrl.SelectedObject, new OperationResult(RefreshList));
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
		/// Ignores null or non-rate selections. Toolbar slots 0, 2 and 3 get edit, delete and
		/// cancel, while slot 1 stays cleared since rates have no set-home action. A selection
		/// during a pending delete cancels it.
		/// </summary>
		void rateListCtrl_OnSelectionChanged(IControl _sender)
		{
			CurrencyRate rate = m_rateListCtrl.SelectedObject as CurrencyRate;
			if(null == rate)return;

			switch(m_state)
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

		#region delete

		/// <summary>
		/// Shows the delete question on the add button, with apply and discard as yes and no, and
		/// hides the toolbar until answered.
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
		/// Clicking the selected item again leaves selection mode.
		/// </summary>
		void rateListCtrl_OnSelectedClick(IControl _sender)
		{
			CancelEdit();
		}
		#endregion

		/// <summary>
		/// The actions cast the static ActiveScreen to this screen, so they must run only while the
		/// rate list is active. ToString gives the localized toolbar label.
		/// </summary>
		class ToolbarActionEdit : IActionObjet
		{
			#region IActionObjet Members

			public void DoAction()
			{
				RateListScreen list_screen = (RateListScreen)ActiveScreen;
				list_screen.m_businessLogic.EditRate( (CurrencyRate)list_screen.m_rateListCtrl.SelectedObject,
					new GetRatesResult(list_screen.NavigateEditInternal));
			}

			#endregion
			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("edit");
			}
		}

		class ToolbarActionDelete : IActionObjet
		{
			#region IActionObjet Members

			public void DoAction()
			{
				((RateListScreen)ActiveScreen).AskDelete();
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
				((RateListScreen)ActiveScreen).CancelEdit();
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
		/// No extra resources; the callbacks check the inherited m_disposed flag.
		/// </summary>
		protected override void ScreenDispose()
		{
		}

		#endregion

	}
}
