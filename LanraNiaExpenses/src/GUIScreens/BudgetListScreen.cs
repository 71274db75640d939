/*
 * Lists saved budgets and runs a small state machine over them. GetList requests budgets and
 * BindList puts them into the scroll list. Selecting a budget moves from Default to Selected and
 * fills the toolbar with edit, drill, delete and cancel actions, while the add button's label and
 * click meaning follow m_state. From Selected, that button loads a budget report into the same
 * list (Report); delete asks for confirmation with apply and discard buttons (Delete); CancelEdit
 * returns everything to Default.
 */
using System;
using System.Collections;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
	/// <summary>
	/// BudgetListScreen
	/// </summary>
	public sealed class BudgetListScreen : BaseScreen, IScreen
	{
		#region Constants
		/// <summary>
		/// BudgetEditScreen navigates to this ID after a successful save.
		/// </summary>
		public const string BUDGET_LIST_SCREEN_ID = "BudgetView";
		#endregion

		#region Members
		/// <summary>
		/// Default: nothing selected; Selected: toolbar shown; Delete: waiting for yes or no;
		/// Report: list shows a budget report.
		/// </summary>
		private enum State
		{
			Default = 0,
			Selected,
			Delete,
			Report
		};

		private ScrollList m_tagListCtrl;
		private LabelButton m_addNewBtn;
		private LabelButton m_applyBtn;
		private LabelButton m_discardBtn;
		private State m_state = State.Default;

		private ControlBuilder m_builder;
		#endregion

		#region Constructor
		public BudgetListScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
		{}
		#endregion

		#region IScreen Members
		/// <summary>
		/// ID of the screen
		/// </summary>
		public string ID { get { return BUDGET_LIST_SCREEN_ID; } }

		/// <summary>
		/// Bind transaction list to list control
		/// </summary>
		private void BindList(ArrayList _result)
		{
			// Results can arrive after disposal; the guard keeps them from touching the controls.
			if(m_disposed) return;
			m_tagListCtrl.List = _result;
			m_tagListCtrl.Init(0);
		}

		/// <summary>
		/// Action executed by list policy for each item
		/// </summary>
		/// <param name="_config">config file for individual item</param>
		/// <returns>item to bind</returns>
		private IBusinessControl CreateListItem(ControlConfig _config)
		{
			// Rows are budget controls built by the shared builder.
			return m_builder.CreateBudgetControl(_config);
		}

		/// <summary>
		/// Construct screen visually
		/// </summary>
		/// <param name="_config">construction information</param>
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;

			ScrollList tagListCtrl = _builder.CreateScrollList(_config.GetControlConfig("filter_list"));
			tagListCtrl.CreateControls(_config.GetControlConfig("filter_entry"), new ScrollList.CreateControl(CreateListItem));
			tagListCtrl.OnSelectionChanged += new OnControlEvent(tagListCtrl_OnSelectionChanged);
			tagListCtrl.OnSelectedClick += new OnControlEvent(tagListCtrl_OnSelectedClick);
			ChildControls.Add(tagListCtrl);
			m_tagListCtrl = tagListCtrl;

			ScrollButton scrollUp = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			scrollUp.OnSmallChange += new OnControlEvent(tagListCtrl.OnSmallNegative);
			scrollUp.OnBigChange += new OnControlEvent(tagListCtrl.OnBigNegative);
			ChildControls.Add(scrollUp);

			ScrollButton scrollDown = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			scrollDown.OnSmallChange += new OnControlEvent(tagListCtrl.OnSmallPositive);
			scrollDown.OnBigChange += new OnControlEvent(tagListCtrl.OnBigPositive);
			ChildControls.Add(scrollDown);
			m_mainScrolls = new ScrollButton[2] {scrollUp, scrollDown};

			m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
			DefaultAddButton();
			m_addNewBtn.OnClick += new OnControlEvent(NavigateAddTag);
			ChildControls.Add(m_addNewBtn);

			m_applyBtn = _builder.CreateNavButton(_config.GetControlConfig("apply"));
			// Apply and discard stay hidden until AskDelete shows them for the yes/no
			// confirmation.
			m_applyBtn.Visible = false;
			m_applyBtn.OnClick += new OnControlEvent(m_applyBtn_OnClick);
			ChildControls.Add(m_applyBtn);

			m_discardBtn = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			m_discardBtn.Visible = false;
			m_discardBtn.OnClick += new OnControlEvent(m_discardBtn_OnClick);
			ChildControls.Add(m_discardBtn);

			CreateMainToolBar(_config, _builder);
			ShowDefaultToolbar();
			SetTitle(GetLocalizedString("budgets"));
		}

		private void m_applyBtn_OnClick(IControl _sender)
		{
			// Only the Delete state gives apply a meaning; in any other state a click does
			// nothing.
			switch(m_state)
			{
				case State.Delete:
					// The selected budget is removed, and RefreshList receives the outcome.
					m_businessLogic.RemoveBudget((Budget)m_tagListCtrl.SelectedObject, new OperationResult(RefreshList));
					break;
			}
		}

		/// <summary>
		/// Get operational result and refresh?
		/// </summary>
		/// <param name="_errorMessage">error message</param>
		private void RefreshList(string _errorMessage, object _tag)
		{
			if(m_disposed) return;

			// On failure the error is shown and the confirmation state is kept; on success the
			// state resets and the list is fetched again.
			if(_errorMessage != null && _errorMessage != string.Empty)
			{
				ShowError(GetLocalizedString(_errorMessage));
			}
			else
			{
				CancelEdit();
				GetList();
			}
		}

		/// <summary>
		/// Init
		/// </summary>
		public void Init()
		{
			GetList();
		}

		private void GetList()
		{
			m_businessLogic.GetBudgets(new GetListResult(BindList));
		}
		#endregion

		#region Callbacks
		/// <summary>
		/// Add new tag
		/// </summary>
		/// <param name="_sender"></param>
		private void NavigateAddTag(IControl _sender)
		{
			// The same button has three meanings: show a report when Selected, go back from a
			// report, otherwise add a new budget.
			if(m_state == State.Selected)
			{
				// A selection that is not a Budget leaves the state unchanged.
				if(!(m_tagListCtrl.SelectedObject is Budget)) return;

				// Get report
				m_state = State.Report;
				m_addNewBtn.Label = GetLocalizedString("back");
				ShowDefaultToolbar();

				// The report result replaces the budget rows through the same BindList.
				m_businessLogic.GetBudgetReport((Budget)m_tagListCtrl.SelectedObject, new GetListResult(BindList));
			}
			else if(m_state == State.Report)
			{
				// Back from a report: reset the state and reload the budgets.
				CancelEdit();
				GetList();
			}
			else
			{
				// With null in Context, BudgetEditScreen creates a new budget dated now.
				Context[CONTEXT_KEY_OBJECT_TO_EDIT] = null;
				Navigate("BudgetEdit");
			}
		}

		/// <summary>
		/// Cancel current action
		/// </summary>
		private void CancelEdit()
		{
			// Already Default: nothing to undo.
			if(m_state == State.Default) return;
			m_state = State.Default;
			ClearHints();

			// If this raises OnSelectionChanged, the handler returns at once because null is not a
			// Budget.
			m_tagListCtrl.SelectedObject = null;

			m_applyBtn.Visible = false;
			m_discardBtn.Visible = false;
			DefaultAddButton();
			ShowDefaultToolbar();
		}

		/// <summary>
		/// Default configuration for this screen button
		/// </summary>
		private void DefaultAddButton()
		{
			m_addNewBtn.Label = GetLocalizedString("Add new budget");
		}

		/// <summary>
		/// Item from list was selected
		/// </summary>
		private void tagListCtrl_OnSelectionChanged(IControl _sender)
		{
			Budget budget = m_tagListCtrl.SelectedObject as Budget;
			// Selections that are not budgets, including a cleared selection, change nothing.
			if(budget == null) return;

			switch(m_state)
			{
				// Only Default moves to Selected; the toolbar needs at least four controls from
				// CreateMainToolBar for indexes 0 to 3.
				case State.Default:
					m_state = State.Selected;
					ClearToolBar();
					m_toolbarControls[0].Object = new ToolbarActionEdit();
					m_toolbarControls[1].Object = new ToolbarActionDrill();
					m_toolbarControls[2].Object = new ToolbarActionDelete();
					m_toolbarControls[3].Object = new ToolbarActionCancel();
					ShowToolBar();
					m_addNewBtn.Label = GetLocalizedString("Show budget report");
					break;
				case State.Selected:
					break;
				case State.Report:
					break;
				// A new selection while confirming a delete abandons the confirmation.
				default:
					CancelEdit();
					break;
			}
		}

		/// <summary>
		/// Click delete tool
		/// </summary>
		private void AskDelete()
		{
			m_state = State.Delete;
			m_addNewBtn.Label = GetLocalizedString("Delete selected?");
			m_applyBtn.Label = GetLocalizedString("yes");
			m_discardBtn.Label = GetLocalizedString("no");
			m_applyBtn.Visible = true;
			m_discardBtn.Visible = true;
			// The toolbar is hidden so only yes or no can act while confirming.
			HideToolBar();
		}

		/// <summary>
		/// List head was clicked
		/// </summary>
		private void tagListCtrl_OnSelectedClick(IControl _sender)
		{
			// In Report a click on the selected row is ignored; otherwise it deselects and returns
			// to Default.
			if(m_state == State.Report) return;
			CancelEdit();
		}
		#endregion

		#region Internal Classes
		private class ToolbarActionDrill : IActionObjet
		{
			#region IActionObjet Members
			public void DoAction()
			{
				BudgetListScreen scr = (BudgetListScreen) BaseScreen.ActiveScreen;
				Budget budget = scr.m_tagListCtrl.SelectedObject as Budget;
				if(budget != null)
				{
					// The selected budget is handed to GeneralView under the "filter" key.
					BaseScreen.ActiveScreen.Context["filter"] = budget;
					BaseScreen.ActiveScreen.Navigate("GeneralView");
				}
			}

			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("drill");
			}
			#endregion
		}

		private class ToolbarActionEdit : IActionObjet
		{
			#region IActionObjet Members
			public void DoAction()
			{
				BudgetListScreen scr = (BudgetListScreen) BaseScreen.ActiveScreen;
				Budget budget = scr.m_tagListCtrl.SelectedObject as Budget;
				if(budget != null)
				{
					// The Context entry under "filter_edit" holds a clone, not the listed
					// instance.
					BaseScreen.ActiveScreen.Context["filter_edit"] = budget.Clone();
					BaseScreen.ActiveScreen.Navigate("BudgetEdit");
				}
			}

			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("edit");
			}
			#endregion
		}

		private class ToolbarActionDelete : IActionObjet
		{
			#region IActionObjet Members
			public void DoAction()
			{
				((BudgetListScreen) BaseScreen.ActiveScreen).AskDelete();
			}

			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("delete");
			}
			#endregion
		}

		private class ToolbarActionCancel : IActionObjet
		{
			#region IActionObjet Members
			public void DoAction()
			{
				((BudgetListScreen) BaseScreen.ActiveScreen).CancelEdit();
			}

			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("cancel");
			}
			#endregion
		}
		#endregion

		#region Overridden
		protected override void ScreenDispose()
		{
			// no explicit cleanup implementation
		}
		#endregion

		/// <summary>
		/// "no" on the delete confirmation drops back to Default without removing anything.
		/// </summary>
		private void m_discardBtn_OnClick(LanraNia.Expenses.GUIEngine.IControl _sender)
		{
			CancelEdit();
		}
	}
}
