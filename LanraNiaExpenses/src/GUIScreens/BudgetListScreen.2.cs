/*
 * Shows a scrollable list of budgets and runs a small state machine (Default, Selected, Delete,
 * Report) that decides what the buttons and toolbar do. Construct builds the controls. Init then
 * asks the business logic for the budgets, and BindList binds the result through a callback.
 * Selecting a budget moves to Selected, fills the toolbar with edit, drill, delete and cancel
 * actions, and turns the add button into a report button. Pressing that button loads the budget's
 * report rows into the same list, and pressing it again reloads the budgets. Delete asks for a
 * yes/no answer through the apply and discard buttons, and a successful removal resets the state
 * and reloads the list.
 */
using System;
using System.Collections;
using LanraNia.Expenses.Storage;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens {
	
	public sealed class BudgetListScreen : BaseScreen, IScreen 
    {
        public const string BUDGET_LIST_SCREEN_ID = "BudgetView";

        ScrollList m_tagListCtrl;
        LabelButton m_addNewBtn;
        LabelButton m_applyBtn;
        LabelButton m_discardBtn;
        ControlBuilder m_builder;

        /// <summary>
        /// Default is the plain budget list; Selected means a budget is picked and the toolbar
        /// shows its actions; Delete waits for the yes/no answer; Report means the list holds
        /// report rows for one budget.
        /// </summary>
        enum State
        {
            Default,
            Selected,
            Delete,
            Report
        };

        State m_state = State.Default;

        public BudgetListScreen(IForm _form, IBusinessLogicProvider _business)
            : base(_form, _business){}

        public string ID { get { return BUDGET_LIST_SCREEN_ID; } }

        /// <summary>
        /// Callback for both GetBudgets and GetBudgetReport, so either result replaces the whole
        /// list content; the disposed check drops results that arrive after the screen has gone.
        /// </summary>
        void BindList(ArrayList _result)
        {
            if (m_disposed)
                return;

            m_tagListCtrl.List = _result;
            m_tagListCtrl.Init(0);
        }
        IBusinessControl CreateListItem(ControlConfig _config)
        {
            return m_builder.CreateBudgetControl(_config);
        }
        /// <summary>
        /// Must run before Init, because every callback that Init starts writes into m_tagListCtrl
        /// and the buttons created here.
        /// </summary>
        public void Construct(ScreenConfig _config, ControlBuilder _builder)
        {
            m_builder = _builder;

            // The list items are built through CreateListItem, so each row is a budget control
            // from the builder.
            ScrollList listCtrl = _builder.CreateScrollList
                                        (_config.GetControlConfig("filter_list"));
            listCtrl.CreateControls(_config.GetControlConfig("filter_entry")
                                                ,new ScrollList.CreateControl(CreateListItem));
            listCtrl.OnSelectionChanged += new OnControlEvent(tagListCtrl_OnSelectionChanged);
            listCtrl.OnSelectedClick += new OnControlEvent(tagListCtrl_OnSelectedClick);
            ChildControls.Add(listCtrl);
            m_tagListCtrl = listCtrl;

            ScrollButton btn = _builder.CreateScrollButton
                                            (_config.GetControlConfig("scroll_up"));
            btn.OnSmallChange += new OnControlEvent(listCtrl.OnSmallNegative);
            btn.OnBigChange += new OnControlEvent(listCtrl.OnBigNegative);
            ChildControls.Add(btn);

            ScrollButton btndown = _builder.CreateScrollButton
                                            (_config.GetControlConfig("scroll_down"));
            btndown.OnSmallChange += new OnControlEvent(listCtrl.OnSmallPositive);
            btndown.OnBigChange += new OnControlEvent(listCtrl.OnBigPositive);
            ChildControls.Add(btndown);

			// Both scroll buttons are kept in the base class's m_mainScrolls array, up first and
			// down second.
			m_mainScrolls = new ScrollButton[2]{btn, btndown};

            m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
            // DefaultAddButton sets the label on m_addNewBtn, so it has to come after the button
            // is created.
            DefaultAddButton();
            m_addNewBtn.OnClick += new OnControlEvent(NavigateAddTag);
            ChildControls.Add(m_addNewBtn);

            m_applyBtn = _builder.CreateNavButton(_config.GetControlConfig("apply"));
            // Apply and discard stay hidden until AskDelete shows them as the yes/no pair.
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

        /// <summary>
        /// Only the Delete state acts: it removes the selected budget, and RefreshList runs with
        /// the outcome; in any other state the click does nothing.
        /// </summary>
        void m_applyBtn_OnClick(IControl _sender)
        {
            switch (m_state)
            {
                case State.Delete:
                    {
                        m_businessLogic.RemoveBudget
                            ((Budget)m_tagListCtrl.SelectedObject, 
                            new OperationResult(RefreshList));
                    }break;
            }
        }
        /// <summary>
        /// A null or empty message counts as success, which resets the state through CancelEdit and
        /// reloads the budgets; on an error the state and the yes/no buttons stay as they were.
        /// </summary>
        void RefreshList(string _errorMessage, object _tag)
        {
            if (m_disposed)
                return;

            if (_errorMessage != null && _errorMessage != string.Empty)
            {
                ShowError(GetLocalizedString(_errorMessage));
            }
            else {
                CancelEdit();
                GetList();
            }
        }
        public void Init()
        {
            GetList();
        }
        void GetList()
        {
            m_businessLogic.GetBudgets(new GetListResult(BindList));
        }
        /// <summary>
        /// The add button has three roles: in Selected it opens the selected budget's report, in
        /// Report it returns to the budget list, and in every other state it opens BudgetEdit.
        /// </summary>
        void NavigateAddTag(IControl _sender)
        {
            if (m_state == State.Selected)
            {

                Budget b = m_tagListCtrl.SelectedObject as Budget;
                if (b == null)
                    return;

                // Replacing the selection toolbar with the default one removes the edit, drill and
                // delete actions while report rows are shown.
                m_state = State.Report;
                m_addNewBtn.Label = GetLocalizedString("back");
                ShowDefaultToolbar();

                // The report rows go through BindList into the same scroll list, replacing the
                // budgets until the user goes back.
                m_businessLogic.GetBudgetReport(b, new GetListResult(BindList));
                return;
            }
				
			if (m_state == State.Report)
			{
				// CancelEdit returns the state to Default before GetList reloads, so the next
				// click on this button opens BudgetEdit again.
				CancelEdit();
				GetList();
				return;
			}

			// Clears any object left in the shared context, so BudgetEdit receives none for this
			// navigation.
			Context[CONTEXT_KEY_OBJECT_TO_EDIT] = null;
			Navigate("BudgetEdit");
        }
        /// <summary>
        /// Shared reset path, reached from the cancel action, the discard button, clicks on the
        /// selected row, report exit and successful deletion; in Default there is nothing to undo.
        /// </summary>
        void CancelEdit()
        {
            if (m_state == State.Default)
                return;

            m_state = State.Default;
            
            ClearHints();

            m_tagListCtrl.SelectedObject = null;
            m_applyBtn.Visible = false;
            m_discardBtn.Visible = false;
            DefaultAddButton();
            ShowDefaultToolbar();
        }
        void DefaultAddButton()
        {
            m_addNewBtn.Label = GetLocalizedString("Add new budget");
        }

        /// <summary>
        /// A null selection is ignored. Only Default moves to Selected; Selected and Report ignore
        /// further selection changes, and Delete falls to the default case, which cancels.
        /// </summary>
        void tagListCtrl_OnSelectionChanged(IControl _sender)
        {
            Budget b = m_tagListCtrl.SelectedObject as Budget;
			if (b == null)
				return;

            switch (m_state)
            {
                case State.Selected:
                case State.Report:
                    return;
                case State.Default:
                    {
                        m_state = State.Selected;
                        ClearToolBar();
                        // The four action slots are filled by index, so the toolbar must have at
                        // least four controls.
                        m_toolbarControls[0].Object = new ToolbarActionEdit();
                        m_toolbarControls[1].Object = new ToolbarActionDrill();
                        m_toolbarControls[2].Object = new ToolbarActionDelete();
                        m_toolbarControls[3].Object = new ToolbarActionCancel();
						
                        ShowToolBar();
						
                        m_addNewBtn.Label = GetLocalizedString("Show budget report");
                    }break;
                default:
                    {
                        CancelEdit();
                        return;
                    }
            }
        }

        /// <summary>
        /// Hiding the toolbar leaves only the yes/no pair, and m_applyBtn_OnClick then removes the
        /// budget because the state is Delete.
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
        
        /// <summary>
        /// Clicking the selected row again clears the selection, except in Report, where the report
        /// rows stay in place.
        /// </summary>
        void tagListCtrl_OnSelectedClick(IControl _sender)
        {
            if (m_state == State.Report)
                return;
            CancelEdit();
        }
        /// <summary>
        /// Each nested action casts ActiveScreen to BudgetListScreen, so it only works while this
        /// screen is the active one; being nested lets it read the private list control.
        /// </summary>
        class ToolbarActionDrill : IActionObjet
        {
            public void DoAction()
            {
                BudgetListScreen scr = (BudgetListScreen)ActiveScreen;
				Budget b = scr.m_tagListCtrl.SelectedObject as Budget;
				if (b != null)
				{
                
					// The budget is passed to GeneralView under the "filter" context key.
					ActiveScreen.Context["filter"] = b;
                
					ActiveScreen.Navigate("GeneralView");
				}
            }
            public override string ToString()
            {
                return ActiveScreen.GetLocalizedString("drill");
            }
        };
        class ToolbarActionEdit : IActionObjet
        {
            public void DoAction()
            {
                BudgetListScreen scr = (BudgetListScreen)ActiveScreen;
                Budget b = scr.m_tagListCtrl.SelectedObject as Budget;
				if (b != null)
				{
				
					// BudgetEdit receives a clone, not the instance held in the list.
					ActiveScreen.Context["filter_edit"] = b.Clone();
				
					ActiveScreen.Navigate("BudgetEdit");
				}
            }
            public override string ToString()
            {
                return ActiveScreen.GetLocalizedString("edit");
            }
        };
        class ToolbarActionDelete : IActionObjet
        {
            public void DoAction()
            {
                ((BudgetListScreen)ActiveScreen).AskDelete();
            }
            public override string ToString()
            {
                return ActiveScreen.GetLocalizedString("delete");
            }
        };
        class ToolbarActionCancel : IActionObjet
        {
            public void DoAction()
            {
                ((BudgetListScreen)ActiveScreen).CancelEdit();
            }
            public override string ToString()
            {
                return ActiveScreen.GetLocalizedString("cancel");
            }
        };

        /// <summary>
        /// The screen holds nothing of its own that needs releasing.
        /// </summary>
        protected override void ScreenDispose()
        {
        }

        void m_discardBtn_OnClick(IControl _sender)
        {
            CancelEdit();
        }

	}
}
