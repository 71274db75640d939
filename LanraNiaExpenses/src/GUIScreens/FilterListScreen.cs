/*
 * Shows a scrollable list of saved transaction filters and lets the user apply, edit, delete or
 * add one. Construct builds and wires the controls, and Init asks the business logic for the
 * filters, which come back through the BindList callback. A three-value State drives what the
 * navigation button, the toolbar and the yes/no buttons do. The toolbar action objects reach this
 * screen through BaseScreen.ActiveScreen, so they assume it is the active screen when invoked.
 * After a delete, RefreshList resets the state and reloads the list.
 */
namespace LanraNia.Expenses.GUIScreens
{
	using System;
	using System.Collections;
	using System.Xml.Xsl;
	using LanraNia.Expenses.Core;
	using LanraNia.Expenses.Storage;
	using LanraNia.Expenses.GUIEngine;
	using LanraNia.Expenses.GUIEngine.Controls;

	public sealed class FilterListScreen : BaseScreen, IScreen {

		#region Constants

		public const string FILTER_LIST_SCREEN_ID = "FilterList";

		#endregion

		#region Data Members


		private ScrollList				m_tagListCtrl;
		private LabelButton				m_addNewBtn;
		private LabelButton				m_applyBtn;
		private LabelButton				m_discardBtn;
		/// <summary>
		/// Starts as Default. CancelEdit returns early in Default, so it only resets the UI after a
		/// selection or a delete prompt.
		/// </summary>
		private State					m_state = State.Default;
		private ControlBuilder			m_builder;

		#endregion

		#region Constructors

		public FilterListScreen(IForm _form, IBusinessLogicProvider _business)
			: base(_form, _business) {}

		#endregion

		#region Implementation of IScreen

		public string ID {
			get {
				return FILTER_LIST_SCREEN_ID;
			}
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Runs as the GetFilters callback. It skips binding once the screen is disposed, so the
		/// list control is not touched afterwards.
		/// </summary>
		private void BindList(ArrayList _result) {

			if (m_disposed) {
				return;
			}
			m_tagListCtrl.List = _result;
			m_tagListCtrl.Init(0);
		}

		/// <summary>
		/// Passed to CreateControls as the factory for every row. Each row button is made Sticky
		/// and AlwaysSelected.
		/// </summary>
		private IBusinessControl CreateListItem(ControlConfig _config) {
			LabelButton btn = m_builder.CreateListItemButton(_config);
			btn.Sticky = true;
			btn.AlwaysSelected = true;
			return btn;
		}
		#endregion

		#region Implementation of IScreen

		public void Construct(ScreenConfig _config, ControlBuilder _builder) {
			m_builder = _builder;
			ScrollList list = _builder.CreateScrollList(_config.GetControlConfig("filter_list"));
			list.CreateControls(_config.GetControlConfig("filter_entry"), 
				new ScrollList.CreateControl(CreateListItem));
			// A selection moves the screen into Selected, and a click on the already selected row
			// cancels it.
			list.OnSelectionChanged += new OnControlEvent(tagListCtrl_OnSelectionChanged);
			list.OnSelectedClick += new OnControlEvent(tagListCtrl_OnSelectedClick);
			ChildControls.Add(list);
			m_tagListCtrl = list;

			ScrollButton scrollUp = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			// Scroll up is wired to the list's negative steps and scroll down to its positive
			// ones, for both small and big changes.
			scrollUp.OnSmallChange += new OnControlEvent(list.OnSmallNegative);
			scrollUp.OnBigChange += new OnControlEvent(list.OnBigNegative);
			ChildControls.Add(scrollUp);

			ScrollButton scrollDown = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			scrollDown.OnSmallChange += new OnControlEvent(list.OnSmallPositive);
			scrollDown.OnBigChange += new OnControlEvent(list.OnBigPositive);
			ChildControls.Add(scrollDown);

			m_mainScrolls = new ScrollButton[] { scrollUp, scrollDown };

			// Its label and action depend on m_state, and NavigateAddTag decides what a click
			// does.
			m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
			this.DefaultAddButton();
			m_addNewBtn.OnClick += new OnControlEvent(this.NavigateAddTag);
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

			this.ShowDefaultToolbar();

			SetTitle(GetLocalizedString("filters"));
		}

		/// <summary>
		/// Only the Delete state acts here. When removal finishes, RefreshList is called back.
		/// </summary>
		private void m_applyBtn_OnClick(IControl _sender) {
			switch (m_state) {
				case State.Delete:
					m_businessLogic.RemoveFilter(
						(TransactionListFilter)m_tagListCtrl.SelectedObject, 
						new OperationResult(this.RefreshList));
					break;
			}
		}

		/// <summary>
		/// A non-empty error key shows the localized error and leaves the delete prompt in place.
		/// Otherwise the state is reset and the list is fetched again.
		/// </summary>
		private void RefreshList(string _errorMessage, object _filter) {
			
			if (m_disposed) {
				return;
			}
			if (_errorMessage != null && _errorMessage != string.Empty) {
				ShowError(GetLocalizedString(_errorMessage));
				return;
			}
			CancelEdit();
			GetFilterList();
		}

		public void Init() {
			this.GetFilterList();
		}

		private void GetFilterList() {
			m_businessLogic.GetFilters(new GetListResult(this.BindList));
		}

		/// <summary>
		/// In Selected, stores the chosen filter in the context and goes to the stored navigation
		/// target, or to "GeneralView" if none is stored. Default and Delete both clear the object
		/// to edit and open FilterEdit, passing on any navigation target.
		/// </summary>
		private void NavigateAddTag(IControl _sender) {
			switch (m_state) {
				case State.Selected: 
					Context[CONTEXT_KEY_FILTER] = m_tagListCtrl.SelectedObject as TransactionListFilter;
					string navID = Context[CONTEXT_KEY_NAVIGATE_TO] as string;
					if (navID != null) {
						this.NavigateLocal(navID);
					}
					else {
						this.Navigate("GeneralView");	// back to parent screen
					}
					break;
				default:
					Context[CONTEXT_KEY_OBJECT_TO_EDIT] = null;
					string navi = Context[CONTEXT_KEY_NAVIGATE_TO] as string;
					if (navi != null) {
						this.PutNavTarget(navi);
						this.NavigateLocal("FilterEdit");
					}
					else {
						this.Navigate("FilterEdit");
					}
					break;
			}
		}

		/// <summary>
		/// Returns the screen to Default by clearing hints and the selection, hiding yes/no,
		/// restoring the add label and showing the default toolbar.
		/// </summary>
		private void CancelEdit() {
			if (m_state == State.Default) {
				return;
			}
			m_state = State.Default;
			ClearHints();
			m_tagListCtrl.SelectedObject = null;
			m_applyBtn.Visible = false;
			m_discardBtn.Visible = false;
			this.DefaultAddButton();
			ShowDefaultToolbar();
		}

		private void DefaultAddButton() {
			m_addNewBtn.Label = GetLocalizedString("Add new filter");
		}

		#endregion

		#region Controls events

		/// <summary>
		/// Ignores selections that are not a TransactionListFilter. In Delete, a new selection
		/// abandons the prompt through CancelEdit.
		/// </summary>
		private void tagListCtrl_OnSelectionChanged(IControl _sender) {
			TransactionListFilter selectedFilter = m_tagListCtrl.SelectedObject as TransactionListFilter;
			if (selectedFilter == null) {
				return;
			}
			switch (m_state) {
				case State.Default:
					m_state = State.Selected;
					ClearToolBar();
					// Only toolbar slots 0, 2 and 3 get actions after ClearToolBar, so slot 1
					// stays cleared.
					m_toolbarControls[0].Object = new ToolbarActionEdit();
					m_toolbarControls[2].Object = new ToolbarActionDelete();
					m_toolbarControls[3].Object = new ToolbarActionCancel();
					m_addNewBtn.Label = GetLocalizedString("Apply selected filter");
					ShowToolBar();
					break;
				case State.Selected:
					break;
				default:
					CancelEdit();
					break;
			}
		}

		/// <summary>
		/// Hides the toolbar and reuses the add button's label as the question, so yes/no are the
		/// only choices until one is clicked.
		/// </summary>
		private void AskDelete() {
			m_state = State.Delete;
			m_addNewBtn.Label = GetLocalizedString("Delete selected?");
			m_applyBtn.Label = GetLocalizedString("yes");
			m_discardBtn.Label = GetLocalizedString("no");
			m_applyBtn.Visible = true;
			m_discardBtn.Visible = true;
			HideToolBar();
		}

		private void tagListCtrl_OnSelectedClick(IControl _sender) {
			CancelEdit();
		}

		#endregion

		#region IDisposable

		protected override void ScreenDispose() {
		}

		#endregion

		#region Events

		private void m_discardBtn_OnClick(IControl _sender) {
			CancelEdit();
		}

		#endregion

		#region Private Inner classes

		/// <summary>
		/// Puts a clone of the selected filter into the context, so FilterEdit works on a copy
		/// rather than on the listed instance. Uses the literal keys "filter_edit" and "navtarget",
		/// and does nothing when no filter is selected.
		/// </summary>
		class ToolbarActionEdit : IActionObjet {

			#region Implementation of IActionObjet

			public void DoAction() {
				FilterListScreen scr = (FilterListScreen)BaseScreen.ActiveScreen;
				TransactionListFilter selectedFilter = scr.m_tagListCtrl.SelectedObject as TransactionListFilter;
				if (selectedFilter != null) {
					BaseScreen.ActiveScreen.Context["filter_edit"] = selectedFilter.Clone(); 
					string navID = BaseScreen.ActiveScreen.Context["navtarget"] as string;
					if (navID != null) {
						BaseScreen.ActiveScreen.PutNavTarget(navID);
						BaseScreen.ActiveScreen.NavigateLocal("FilterEdit");
					}
					else {
						BaseScreen.ActiveScreen.Navigate("FilterEdit");
					}
				}
			}

			#endregion
		
			#region Object overrides
			/// <summary>
			/// Returns the localized "edit" text.
			/// </summary>
			public override string ToString() {
				return BaseScreen.ActiveScreen.GetLocalizedString("edit");
			}

			#endregion

		}

		class ToolbarActionDelete : IActionObjet {

			#region Implementation of IActionObjet
			
			/// <summary>
			/// Moves the active screen into the delete prompt.
			/// </summary>
			public void DoAction() {
				((FilterListScreen)BaseScreen.ActiveScreen).AskDelete();
			}

			#endregion

			#region Object overrides
			public override string ToString() {
				return BaseScreen.ActiveScreen.GetLocalizedString("delete");
			}
			#endregion

		}

		class ToolbarActionCancel : IActionObjet {
			#region Implementation of IActionObjet
			
			/// <summary>
			/// Resets the active screen to Default.
			/// </summary>
			public void DoAction() {
				((FilterListScreen)BaseScreen.ActiveScreen).CancelEdit();
			}

			#endregion

			#region Object overrides
			public override string ToString() {
				return BaseScreen.ActiveScreen.GetLocalizedString("cancel");
			}
			#endregion

		}
		
		#endregion


		#region Private definitions
		
		/// <summary>
		/// Default means nothing is selected, Selected means a filter is picked and its toolbar is
		/// shown, and Delete means the yes/no prompt is showing.
		/// </summary>
		private enum State {
			Default,
			Selected,
			Delete
		}

		#endregion

	}
}
