/*
 * Lists the tags of the categories passed in Context and lets the user add, edit, move or delete
 * them, or set a default account. Selection drives a small state machine. The first selection
 * turns Default into Selected and fills the toolbar. AskDelete and DoMove enter Delete and Move,
 * where the hidden apply and discard buttons appear and the add button shows a prompt. CancelEdit
 * returns to Default. Business calls reply asynchronously: RefreshList handles the results of
 * edits and reloads the list, with the affected tag reselected, through BindTags. Nested toolbar
 * actions reach the screen through the static ActiveScreen and read and write its private fields.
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
	public sealed class TagListScreen : BaseScreen, IScreen
	{
		private enum State
		{
			Default,
			Selected,
			Delete,
			Move
		}
		#region Constructors

		public TagListScreen(IForm _form, IBusinessLogicProvider _business)
			: base(_form, _business)
		{
			// The categories come from Context while the screen is constructed. Construct reads
			// element 0 for the title, so the array must not be empty.
			m_tagCategories = (TagCategory[])Context[CONTEXT_KEY_ROOT_TAG];
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// Callback for GetAllTags. m_root is set only when exactly one category was requested;
		/// otherwise it stays null. A null root disables moving and the default add label.
		/// </summary>
		private void BindTags(TagCollection _result)
		{
			if(m_disposed) return;

			// bind the list of tags to the scroller
			m_tagListCtrl.List = _result.AsArray;
			if(m_tagCategories.Length == 1)
				m_root = _result[0].Root;

			// select the initial tag if the caller passed us so
			ITag initial = Context[CONTEXT_KEY_SELECTED_TAG] as ITag;
			// The initial selection is the tag stored in Context by the caller or by RefreshList;
			// without one, index 0 is used.
			if(initial != null)
				m_tagListCtrl.Init(m_tagListCtrl.List.IndexOf(initial));
			else
				// select the first tag if there's any
				m_tagListCtrl.Init(0);

			DefaultAddButton();
		}

		#endregion

		#region IScreen implementation

		public string ID
		{
			get { return TAG_LIST_SCREEN_ID; }
		}

		#endregion

		#region Construction

		public const string TAG_LIST_SCREEN_ID = "TagList";

		/// <summary>
		/// m_builder is set first because CreateListItem, the factory given to CreateControls,
		/// reads it.
		/// </summary>
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;

			// create the tag list

			ScrollList taglist = _builder.CreateScrollList(_config.GetControlConfig("tag_list"));
			taglist.CreateControls(_config.GetControlConfig(CONTEXT_KEY_SELECTED_TAG), new ScrollList.CreateControl(CreateListItem));
			taglist.OnSelectionChanged += new OnControlEvent(tagListCtrl_OnSelectionChanged);
			taglist.OnSelectedClick += new OnControlEvent(tagListCtrl_OnSelectedClick);
			this.ChildControls.Add(taglist);
			m_tagListCtrl = taglist;

			// create the scroll bar buttons
			ScrollButton topscr = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			topscr.OnSmallChange += new OnControlEvent(taglist.OnSmallNegative);
			topscr.OnBigChange += new OnControlEvent(taglist.OnBigNegative);
			this.ChildControls.Add(topscr);

			ScrollButton bottomscr = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			bottomscr.OnSmallChange += new OnControlEvent(taglist.OnSmallPositive);
			bottomscr.OnBigChange += new OnControlEvent(taglist.OnBigPositive);
			this.ChildControls.Add(bottomscr);

			m_mainScrolls = new ScrollButton[] {topscr, bottomscr};

			// create skip buttons
			m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
			m_addNewBtn.OnClick += new OnControlEvent(NavigateAddTag);
			this.ChildControls.Add(m_addNewBtn);

			// create edit buttons
			m_applyBtn = _builder.CreateNavButton(_config.GetControlConfig("apply"));
			// Apply and discard stay hidden until AskDelete or DoMove shows them.
			m_applyBtn.Visible = false;
			m_applyBtn.OnClick += new OnControlEvent(m_applyBtn_OnClick);
			this.ChildControls.Add(m_applyBtn);

			m_discardBtn = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			m_discardBtn.Visible = false;
			m_discardBtn.OnClick += new OnControlEvent(m_discardBtn_OnClick);
			this.ChildControls.Add(m_discardBtn);

			// toolbar
			CreateMainToolBar(_config, _builder);
			ShowDefaultToolbar();

			// The title is the first category's name, lowercased, then localized.
			this.SetTitle(GetLocalizedString(m_tagCategories[0].ToString().ToLower()));
		}

		private IBusinessControl CreateListItem(ControlConfig _config)
		{
			return m_builder.CreateTagItemButton(_config);
		}

		#endregion

		#region Edit controls event handling

		/// <summary>
		/// Delete removes the selected tag. Move saves m_selected, recorded by the Move action,
		/// together with the tag now selected, which the Move prompt asked the user to pick as
		/// parent. In any other state, or with no selection, nothing happens.
		/// </summary>
		private void m_applyBtn_OnClick(IControl _sender)
		{
			if(m_tagListCtrl.SelectedObject == null)
				return;

			switch(m_state)
			{
				case State.Delete:
					m_businessLogic.RemoveTag((ITag)m_tagListCtrl.SelectedObject, new OperationResult(this.RefreshList));
					break;
				case State.Move:
					m_businessLogic.SaveTag(m_selected, (ITag)m_tagListCtrl.SelectedObject, new OperationResult(this.RefreshList));
					break;
			}
		}

		/// <summary>
		/// On error, the message is shown and the current mode is kept. On success, the screen
		/// returns to Default, stores the returned tag as the selection for BindTags and reloads.
		/// </summary>
		private void RefreshList(string _errorMessage, object _tag)
		{
			if(m_disposed) return;
			if (_errorMessage != null && _errorMessage != string.Empty)
				ShowError(GetLocalizedString(_errorMessage));
			else
			{
				CancelEdit();
				this.Context[CONTEXT_KEY_SELECTED_TAG] = _tag;
				GetTagList();
			}
		}
		#endregion

		#region Initialization handling

		public void Init()
		{
			GetTagList();
		}

		private void GetTagList()
		{
			// get list of tags from business logic
			m_businessLogic.GetAllTags(m_tagCategories, new GetTagsResult(this.BindTags));
		}

		#endregion

		#region Poor man's multi-level navigation

		/// <summary>
		/// Ignored during Delete or Move, when the add button shows a prompt instead.
		/// </summary>
		private void NavigateAddTag(IControl _sender)
		{
			// no edit is currently active
			if(m_state == State.Default || m_state == State.Selected)
				m_businessLogic.CreateTag(new GetTagsResult(NavigateAddInternal));
		}

		/// <summary>
		/// The parent passed to EditTag is the selected tag unless it is an Account tag; otherwise
		/// it is m_root. With neither, the method returns without navigating.
		/// </summary>
		private void NavigateAddInternal(TagCollection _result)
		{
			if(m_disposed) return;
			ITag selected = m_tagListCtrl.SelectedObject as ITag;
			if(selected != null && selected.Category != TagCategory.Account)
				this.Context[CONTEXT_KEY_SELECTED_TAG] = m_tagListCtrl.SelectedObject;
			else if(m_root != null)
				this.Context[CONTEXT_KEY_SELECTED_TAG] = m_root;
			else
				return;
			this.Context[CONTEXT_KEY_TAG_TO_EDIT] = _result[0];

			this.Navigate("EditTag");
		}

		#region Edit last selected tag

		/// <summary>
		/// Edits the tag recorded in m_selected by ToolbarActionEdit, using the copy the business
		/// logic returned.
		/// </summary>
		private void NavigateEditInternal(TagCollection _result)
		{
			if(m_disposed) return;
			this.Context[CONTEXT_KEY_SELECTED_TAG] = m_selected;
			this.Context[CONTEXT_KEY_TAG_TO_EDIT] = _result[0];

			this.Navigate("EditTag");
		}

		#endregion
		#endregion

		#region State handling

		/// <summary>
		/// Leaves any mode: it clears the selection and m_selected, hides apply and discard, and
		/// restores the add label and the default toolbar.
		/// </summary>
		private void CancelEdit()
		{
			if(m_state == State.Default) return;

			m_state = State.Default;
			ClearHints();

			m_tagListCtrl.SelectedObject = null;
			m_selected = null;

			m_applyBtn.Visible = false;
			m_discardBtn.Visible = false;
			DefaultAddButton();

			this.ShowDefaultToolbar();
		}

		/// <summary>
		/// Without a root the add button gets an empty label.
		/// </summary>
		private void DefaultAddButton()
		{
			// default is to add a new root-level tag
			if(m_root != null)
				m_addNewBtn.Label = GetLocalizedString("New") + " " + m_root.Name;
			else
				m_addNewBtn.Label = string.Empty;
		}

		#endregion

		#region Main list side event handling

		/// <summary>
		/// In Selected, slots 0 to 2 are refreshed so that their texts re-check whether the new
		/// selection is immutable. The first selection in Default builds the toolbar; slot 1 is
		/// Move only for a non-Account root, and SetDefaultAccount otherwise, including when m_root
		/// is null. Move ignores changes so the user can pick a parent. Delete falls to default, so
		/// changing the selection aborts the confirmation.
		/// </summary>
		void tagListCtrl_OnSelectionChanged(IControl _sender)
		{
			// check if there is next level to the selected item
			ITag selected = m_tagListCtrl.SelectedObject as ITag;
			if(selected == null)
				return;

			switch(m_state)
			{
				case State.Selected:
					if(m_root != null && m_root.Category != TagCategory.Account)
						m_addNewBtn.Label = GetLocalizedString("New sub of ") + selected.Name;

					m_toolbarControls[0].Refresh();
					m_toolbarControls[1].Refresh();
					m_toolbarControls[2].Refresh();
					break;
				case State.Default:
					m_state = State.Selected;
					this.ClearToolBar();

					this.m_toolbarControls[0].Object = new ToolbarActionEdit();

					if(m_root != null && m_root.Category != TagCategory.Account)
					{
						m_addNewBtn.Label = GetLocalizedString("New sub of ") + selected.Name;
						this.m_toolbarControls[1].Object = new ToolbarActionMove();
					}
					else
						this.m_toolbarControls[1].Object = new ToolbarActionSetDefaultAccount();

					this.m_toolbarControls[2].Object = new ToolbarActionDelete();
					this.m_toolbarControls[3].Object = new ToolbarActionCancel();
					this.ShowToolBar();
					break;
				case State.Move:
					break;
				default:
					CancelEdit();
					break;
			}
		}

		#region Toolbars behavior

		/// <summary>
		/// Records the selection in m_selected and asks for an editable copy; immutable tags are
		/// skipped. ToString returns empty text for an immutable selection.
		/// </summary>
		private class ToolbarActionEdit : IActionObjet
		{
			#region IActionObjet members

			public void DoAction()
			{
				TagListScreen screen = (TagListScreen)TagListScreen.ActiveScreen;
				screen.m_selected = (ITag)screen.m_tagListCtrl.SelectedObject;
				if(screen.m_selected == null || screen.m_selected.Kind == TagKind.Immutable)
					return;
				screen.m_businessLogic.EditTag(screen.m_selected, new GetTagsResult(screen.NavigateEditInternal));
			}

			#endregion

			public override string ToString()
			{
				TagListScreen screen = (TagListScreen)TagListScreen.ActiveScreen;
				if(screen.m_tagListCtrl.SelectedObject != null && ((ITag)screen.m_tagListCtrl.SelectedObject).Kind == TagKind.Immutable)
					return string.Empty;
				return TagListScreen.ActiveScreen.GetLocalizedString("edit");
			}
		}

		/// <summary>
		/// Records the selection in m_selected, then enters Move mode through DoMove, unless the
		/// tag is immutable.
		/// </summary>
		private class ToolbarActionMove : IActionObjet
		{
			#region IActionObjet members

			public void DoAction()
			{
				TagListScreen screen = (TagListScreen)TagListScreen.ActiveScreen;
				screen.m_selected = (ITag)screen.m_tagListCtrl.SelectedObject;
				if(screen.m_selected == null || screen.m_selected.Kind == TagKind.Immutable)
					return;
				screen.DoMove();
			}

			#endregion

			public override string ToString()
			{
				TagListScreen screen = (TagListScreen)TagListScreen.ActiveScreen;
				if(screen.m_tagListCtrl.SelectedObject != null && ((ITag)screen.m_tagListCtrl.SelectedObject).Kind == TagKind.Immutable)
					return string.Empty;
				return TagListScreen.ActiveScreen.GetLocalizedString("move");
			}
		}

		/// <summary>
		/// Acts only on a mutable Account tag, and reports through RefreshList.
		/// </summary>
		private class ToolbarActionSetDefaultAccount : IActionObjet
		{
			#region IActionObjet members

			public void DoAction()
			{
				TagListScreen screen = (TagListScreen)TagListScreen.ActiveScreen;
				screen.m_selected = (ITag)screen.m_tagListCtrl.SelectedObject;
				if(screen.m_selected != null && screen.m_selected.Kind != TagKind.Immutable && screen.m_selected.Category == TagCategory.Account)
					screen.m_businessLogic.SetDefaultAccount(screen.m_selected, new OperationResult(screen.RefreshList));
			}

			#endregion

			public override string ToString()
			{
				TagListScreen screen = (TagListScreen)TagListScreen.ActiveScreen;
				if(screen.m_tagListCtrl.SelectedObject != null && ((ITag)screen.m_tagListCtrl.SelectedObject).Kind == TagKind.Immutable)
					return string.Empty;
				return TagListScreen.ActiveScreen.GetLocalizedString("default");
			}
		}

		/// <summary>
		/// The text is empty unless the selection is Regular, which matches the check in AskDelete.
		/// </summary>
		private class ToolbarActionDelete : IActionObjet
		{
			#region IActionObjet members

			public void DoAction()
			{
				((TagListScreen)TagListScreen.ActiveScreen).AskDelete();
			}

			#endregion

			public override string ToString()
			{
				TagListScreen screen = (TagListScreen)TagListScreen.ActiveScreen;
				if(screen.m_tagListCtrl.SelectedObject != null && ((ITag)screen.m_tagListCtrl.SelectedObject).Kind != TagKind.Regular)
					return string.Empty;
				return TagListScreen.ActiveScreen.GetLocalizedString("delete");
			}
		}

		/// <summary>
		/// Leaves the current mode through CancelEdit.
		/// </summary>
		private class ToolbarActionCancel : IActionObjet
		{
			#region IActionObjet members

			public void DoAction()
			{
				((TagListScreen)TagListScreen.ActiveScreen).CancelEdit();
			}

			#endregion

			public override string ToString()
			{
				return TagListScreen.ActiveScreen.GetLocalizedString("cancel");
			}
		}

		#endregion
		#endregion

		#region Delete

		/// <summary>
		/// Enters Delete for a Regular tag. The add button becomes the question, apply and discard
		/// become yes and no, and the toolbar is hidden until the user answers.
		/// </summary>
		private void AskDelete()
		{
			if(m_tagListCtrl.SelectedObject == null)
				return;

			if(((ITag)m_tagListCtrl.SelectedObject).Kind != TagKind.Regular)
				return;

			m_state = State.Delete;
			m_addNewBtn.Label = GetLocalizedString("Delete selected?");
			m_applyBtn.Label = GetLocalizedString("yes");
			m_discardBtn.Label = GetLocalizedString("no");

			m_applyBtn.Visible = true;
			m_discardBtn.Visible = true;
			this.HideToolBar();
		}

		/// <summary>
		/// Clicking the selected item again cancels any mode, including a pending delete or move.
		/// </summary>
		private void tagListCtrl_OnSelectedClick(LanraNia.Expenses.GUIEngine.IControl _sender)
		{
			CancelEdit();
		}
		#endregion

		protected override void ScreenDispose()
		{
		}

		#region Assertion

		/// <summary>
		/// Discard answers "no" to the delete question or cancels a move.
		/// </summary>
		private void m_discardBtn_OnClick(IControl _sender)
		{
			CancelEdit();
		}
		#endregion

		#region Move
		/// <summary>
		/// Requires m_root for the prompt text. The main scrolls are shown so the user can scroll
		/// to the new parent.
		/// </summary>
		public void DoMove()
		{
			if(m_root == null) return;
			m_state = State.Move;
			m_addNewBtn.Label = GetLocalizedString("Select parent ") + m_root.Name;
			m_applyBtn.Label = GetLocalizedString("apply");
			m_discardBtn.Label = GetLocalizedString("cancel");

			m_applyBtn.Visible = true;
			m_discardBtn.Visible = true;
			this.HideToolBar();
			ShowMainScrolls();
		}
		#endregion

		#region fields
		/// <summary>
		/// Root of the single shown category; null when several categories are listed.
		/// </summary>
		private ITag m_root;
		/// <summary>
		/// Tag being edited or moved, set by the toolbar actions.
		/// </summary>
		private ITag m_selected;
		private TagCategory[] m_tagCategories;
		/// <summary>
		/// Mode that the selection, apply and add handlers act on.
		/// </summary>
		private State m_state = State.Default;

		#region Controls

		// main functionality controls
		private ScrollList m_tagListCtrl;
		private LabelButton m_addNewBtn;

		// edit active controls
		private LabelButton m_applyBtn;
		/// <summary>
		/// Visible only in Delete and Move.
		/// </summary>
		private LabelButton m_discardBtn;

		#endregion

		/// <summary>
		/// Kept from Construct for the list-item factory.
		/// </summary>
		private ControlBuilder m_builder;
		#endregion
	}
}
