/*
 * Lists saved transaction filters and runs a three-state flow (Default, Selected, Delete) that
 * decides what the main button, the yes/no buttons and the toolbar show. Construct builds and
 * wires the controls, and Init asks storage for the filters, which arrive asynchronously in
 * BindList. Selecting an entry fills the toolbar with edit, delete and cancel actions. Confirming
 * a delete removes the filter, and RefreshList then resets the state and reloads. The nested
 * toolbar actions cast ActiveScreen back to this class, so they only work while this screen is
 * active.
 */
namespace LanraNia.Expenses.GUIScreens
{
	using System.Collections;
	using Core;
	using Storage;
	using GUIEngine;
	using GUIEngine.Controls;

	public sealed class FilterListScreen : BaseScreen, IScreen
	{
		public const string FILTER_LIST_SCREEN_ID = "FilterList";

		enum State
		{
			Default,
			Selected,
			Delete
		}

		/// <summary>
		/// CancelEdit is the only way back to Default; AskDelete and the selection handler move the
		/// state forward.
		/// </summary>
		private State m_state = State.Default;

		private ScrollList m_tagListCtrl;
		private LabelButton m_addNewBtn;
		private LabelButton m_applyBtn;
		private LabelButton m_discardBtn;
		private ControlBuilder m_builder;

		public FilterListScreen(IForm _form, IBusinessLogicProvider _business)
			: base(_form, _business)
		{
		}

		public string ID => FILTER_LIST_SCREEN_ID;

		/// <summary>
		/// Completion callback of GetFilters; the disposed check drops results that arrive after
		/// the screen has closed.
		/// </summary>
		private void BindList(ArrayList _result)
		{
			if (m_disposed) return;

			m_tagListCtrl.List = _result;
			m_tagListCtrl.Init(0);
		}

		/// <summary>
		/// Factory that CreateControls calls for each row; every row button is marked Sticky and
		/// AlwaysSelected.
		/// </summary>
		private IBusinessControl CreateListItem(ControlConfig _config)
		{
			var item = m_builder.CreateListItemButton(_config);
			item.Sticky = true;
			item.AlwaysSelected = true;

			return item;
		}

		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;

			var filterListCtrl  = _builder.CreateScrollList(_config.GetControlConfig("filter_list"));
			filterListCtrl.CreateControls(_config.GetControlConfig("filter_entry"), CreateListItem);
			filterListCtrl.OnSelectionChanged += tagListCtrl_OnSelectionChanged;
			filterListCtrl.OnSelectedClick += tagListCtrl_OnSelectedClick;
			ChildControls.Add(filterListCtrl);
			m_tagListCtrl = filterListCtrl;

			var scrollUpCtrl = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			// The up button drives the list's negative scroll handlers and the down button drives
			// the positive ones.
			scrollUpCtrl.OnSmallChange += filterListCtrl.OnSmallNegative;
			scrollUpCtrl.OnBigChange += filterListCtrl.OnBigNegative;
			ChildControls.Add(scrollUpCtrl);

			var scrollDownCtrl = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			scrollDownCtrl.OnSmallChange += filterListCtrl.OnSmallPositive;
			scrollDownCtrl.OnBigChange += filterListCtrl.OnBigPositive;
			ChildControls.Add(scrollDownCtrl);
			m_mainScrolls = new[] { scrollUpCtrl, scrollDownCtrl };

			// This button has two jobs: it adds a filter in Default and applies the selection in
			// Selected, with NavigateAddTag branching on m_state.
			m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
			DefaultAddButton();
			m_addNewBtn.OnClick += NavigateAddTag;
			ChildControls.Add(m_addNewBtn);

			m_applyBtn = _builder.CreateNavButton(_config.GetControlConfig("apply"));
			// The apply and discard buttons stay hidden until AskDelete shows them as yes and no.
			m_applyBtn.Visible = false;
			m_applyBtn.OnClick += m_applyBtn_OnClick;
			ChildControls.Add(m_applyBtn);

			m_discardBtn = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			m_discardBtn.Visible = false;
			m_discardBtn.OnClick += m_discardBtn_OnClick;
			ChildControls.Add(m_discardBtn);

			CreateMainToolBar(_config, _builder);
			ShowDefaultToolbar();
			SetTitle(GetLocalizedString("filters"));
		}

		private void m_applyBtn_OnClick(IControl _sender)
		{
			// Only the Delete state acts on a click. RemoveFilter gets RefreshList as its
			// completion callback.
			switch (m_state)
			{
				case State.Delete:
					((ITransactionStorage)m_businessLogic).RemoveFilter(m_tagListCtrl.SelectedObject as TransactionListFilter, RefreshList);
					break;
			}
		}

		private void RefreshList(string _errorMessage, object _tag)
		{
			if (m_disposed) return;

			// A null or empty message counts as success. CancelEdit runs before the reload so the
			// list comes back in the Default state.
			if (_errorMessage != null && _errorMessage != string.Empty)
				ShowError(GetLocalizedString(_errorMessage));
			else
			{
				CancelEdit();
				GetFilterList();
			}
		}

		public void Init() => GetFilterList();

		private void GetFilterList() => ((ITransactionStorage)m_businessLogic).GetFilters(BindList);

		private void NavigateAddTag(IControl _sender)
		{
			// In Selected, the chosen filter goes into the context and control moves to the stored
			// nav target, or to GeneralView if none is set. Otherwise FilterEdit opens with the
			// edit object set to null.
			switch (m_state)
			{
				case State.Selected:
					Context[CONTEXT_KEY_FILTER] = m_tagListCtrl.SelectedObject as TransactionListFilter;
					var navTarget = Context[CONTEXT_KEY_NAVIGATE_TO] as string;
					if (navTarget != null)
						NavigateLocal(navTarget);
					else
						Navigate("GeneralView");
					break;
				default:
					// Adding a new filter
					Context[CONTEXT_KEY_OBJECT_TO_EDIT] = null;                    
					var navigateTo = Context[CONTEXT_KEY_NAVIGATE_TO] as string;
					if (navigateTo != null)
					{ 
					  PutNavTarget(navigateTo);
					  NavigateLocal("FilterEdit");
					}
					else 
					  Navigate("FilterEdit");
					
					break;
			}
		}

		private void CancelEdit()
		{
			// The early return lets every caller run this without checking the state first.
			if (m_state == State.Default) return;

			m_state = State.Default;
			ClearHints();
			m_tagListCtrl.SelectedObject = null;

			m_applyBtn.Visible = false;
			m_discardBtn.Visible = false;

			DefaultAddButton();

			ShowDefaultToolbar();
		}

		private void DefaultAddButton() => m_addNewBtn.Label = GetLocalizedString("Add new filter");

		private void tagListCtrl_OnSelectionChanged(IControl _sender)
		{
			// A null selection is ignored. A new selection while the delete prompt is up cancels
			// the prompt.
			var selectedFilter = m_tagListCtrl.SelectedObject as TransactionListFilter;
			// No filter selected
			if (selectedFilter == null) return;

			switch (m_state)
			{
				case State.Default:
					m_state = State.Selected;
					ClearToolBar();
					// Only toolbar slots 0, 2 and 3 get actions; slot 1 keeps whatever
					// ClearToolBar left there.
					m_toolbarControls[0].Object = new ToolbarActionEdit();
					m_toolbarControls[2].Object = new ToolbarActionDelete();
					m_toolbarControls[3].Object = new ToolbarActionCancel();
					m_addNewBtn.Label = GetLocalizedString("Apply selected filter");
					ShowToolBar();
					
					break;
				case State.Selected: break;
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

			// The toolbar is hidden so that only the yes and no buttons can answer the prompt.
			HideToolBar();
		}

		/// <summary>
		/// Clicking the already selected entry drops back to Default.
		/// </summary>
		private void tagListCtrl_OnSelectedClick(IControl _sender) => CancelEdit();

		protected override void ScreenDispose()
		{
			
		}

		//
		// Toolbar actions
		//

		class ToolbarActionEdit : IActionObjet
		{
			public void DoAction()
			{
				// The filter is put in the context as a clone rather than the listed object. The
				// context keys here are string literals, not the constants that NavigateAddTag
				// uses.
				var screen = ((FilterListScreen)ActiveScreen);

				var selectedFilter = screen.m_tagListCtrl.SelectedObject as TransactionListFilter;
				if (selectedFilter != null)
				{
					ActiveScreen.Context["filter_edit"] = selectedFilter.Clone();
					var navTarget = ActiveScreen.Context["navtarget"] as string;
					if (navTarget != null)
					{ 
					  ActiveScreen.PutNavTarget(navTarget);
					  ActiveScreen.NavigateLocal("FilterEdit");
					}
					else 
					  ActiveScreen.Navigate("FilterEdit");
				}
			}

			public override string ToString() => ActiveScreen.GetLocalizedString("edit");
		}

		class ToolbarActionDelete : IActionObjet
		{
			/// <summary>
			/// Only opens the yes/no prompt; the removal itself waits for m_applyBtn_OnClick.
			/// </summary>
			public void DoAction() => ((FilterListScreen)ActiveScreen).AskDelete();
			public override string ToString() => ActiveScreen.GetLocalizedString("delete");
		}

		class ToolbarActionCancel : IActionObjet
		{
			/// <summary>
			/// Resets the state, the buttons and the toolbar through the same path as the discard
			/// button.
			/// </summary>
			public void DoAction() => ((FilterListScreen)ActiveScreen).CancelEdit();
			public override string ToString() => ActiveScreen.GetLocalizedString("cancel");
		}

		private void m_discardBtn_OnClick(IControl _sender) => CancelEdit();
	}
}
