/*
 * Lists the tags of the categories passed in through Context and lets the user add, edit, move or
 * delete them, or mark an account as the default. A small state machine drives the toolbar. The
 * first selection moves from Default to Selected and shows the edit actions; AskDelete and DoMove
 * move to Delete or Move and swap the toolbar for apply and discard buttons; CancelEdit returns to
 * Default. Each change goes through the business logic with RefreshList as its callback, which
 * resets the state, stores the returned tag for reselection and reloads the list through BindTags.
 * The toolbar action classes reach the screen through ActiveScreen, so they expect it to be this
 * screen.
 */
using System;
using System.Diagnostics;
using System.Resources;

using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class TagListScreen : BaseScreen, IScreen
	{
		public const string TAG_LIST_SCREEN_ID = "TagList";

		// data controls
		private ScrollList m_tagListCtrl;

		/// <summary>
		/// Set only when exactly one category is shown. Its Name labels the add button, and it is
		/// the fallback parent for new tags. While it is null, the add label is empty and DoMove
		/// does nothing.
		/// </summary>
		private ITag m_root;
		/// <summary>
		/// Tag picked by the Edit, Move or SetDefaultAccount action. In Move it is the tag being
		/// moved, while the list selection is the second argument to SaveTag.
		/// </summary>
		private ITag m_selected;
		/// <summary>
		/// Read from Context in the constructor, so the caller must put it there before creating
		/// the screen. Construct uses its first entry for the title.
		/// </summary>
		private TagCategory[] m_tagCategories;

		// tool buttons
		private LabelButton m_addNewBtn;
		private LabelButton m_applyBtn;
		private LabelButton m_discardBtn;

		private ControlBuilder m_builder;

		private enum State
		{
			Default,
			Selected,
			Delete,
			Move,
		}

		private State m_state = State.Default;

		public TagListScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
		{
			m_tagCategories = (TagCategory[])this.Context[CONTEXT_KEY_ROOT_TAG];
		}

		/// <summary>
		/// Callback of GetAllTags, ignored after disposal. With exactly one category, the first
		/// tag's Root becomes m_root, which needs a non-empty result. The tag stored under
		/// CONTEXT_KEY_SELECTED_TAG, such as one just returned to RefreshList, is selected again;
		/// otherwise the list starts at index 0.
		/// </summary>
		private void BindTags(TagCollection _result)
		{
			if (m_disposed)
				return;

			m_tagListCtrl.List = _result.AsArray;
			
			if (m_tagCategories.Length == 1)
				m_root = _result[0].Root;

			ITag selected = this.Context[CONTEXT_KEY_SELECTED_TAG] as ITag;
			if (selected != null)
				m_tagListCtrl.Init(m_tagListCtrl.List.IndexOf(selected));
			else
				m_tagListCtrl.Init(0);

			DefaultAddButton();
		}

		#region IScreen Members

		public string ID { get { return TAG_LIST_SCREEN_ID; } }

		private IBusinessControl CreateListItem(ControlConfig _config)
		{
			return m_builder.CreateTagItemButton(_config);
		}

		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;

			// основной список
			ScrollList tagList = _builder.CreateScrollList(_config.GetControlConfig("tag_list"));

			// учитываем, что данные будем задавать позже
			tagList.CreateControls(_config.GetControlConfig(CONTEXT_KEY_SELECTED_TAG), new ScrollList.CreateControl(CreateListItem));

			tagList.OnSelectionChanged += new OnControlEvent(tagListCtrl_OnSelectionChanged);
			tagList.OnSelectedClick += new OnControlEvent(tagListCtrl_OnSelectedClick);

			ChildControls.Add(tagList);
			m_tagListCtrl = tagList;

			// кнопки скроллинга
			ScrollButton up = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			up.OnSmallChange += new OnControlEvent(tagList.OnSmallNegative);
			up.OnBigChange += new OnControlEvent(tagList.OnBigNegative);
			ChildControls.Add(up);

			ScrollButton down = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			down.OnSmallChange += new OnControlEvent(tagList.OnSmallPositive);
			down.OnBigChange += new OnControlEvent(tagList.OnBigPositive);
			ChildControls.Add(down);

			m_mainScrolls = new ScrollButton[] { up, down };

			//////////////////////////////
			// тулбар
			m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
			m_addNewBtn.OnClick += new OnControlEvent(NavigateAddTag);
			ChildControls.Add(m_addNewBtn);

			// Apply and discard stay hidden until AskDelete shows them as yes/no or DoMove shows
			// them as apply/cancel.
			m_applyBtn = _builder.CreateNavButton(_config.GetControlConfig("apply"));
			m_applyBtn.Visible = false;
			m_applyBtn.OnClick += new OnControlEvent(m_applyBtn_OnClick);
			ChildControls.Add(m_applyBtn);

			m_discardBtn = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			m_discardBtn.Visible = false;
			m_discardBtn.OnClick += new OnControlEvent(m_discardBtn_OnClick);
			ChildControls.Add(m_discardBtn);

			CreateMainToolBar(_config, _builder);
			ShowDefaultToolbar();

			// The title is the first category's name in lower case, localized.
			SetTitle(GetLocalizedString(m_tagCategories[0].ToString().ToLower()));
		}

		/// <summary>
		/// Acts on the list's current selection. In Delete it removes that tag; in Move it saves
		/// m_selected with the selection as the second argument. In any other state it does
		/// nothing.
		/// </summary>
		private void m_applyBtn_OnClick(IControl _sender)
		{
			if (m_tagListCtrl.SelectedObject == null)
				return;

			switch (m_state)
			{
				case State.Delete:
					m_businessLogic.RemoveTag((ITag)m_tagListCtrl.SelectedObject, new OperationResult(RefreshList));
					break;
				case State.Move:
					m_businessLogic.SaveTag(m_selected, (ITag)m_tagListCtrl.SelectedObject, new OperationResult(RefreshList));
					break;
			}
		}

		/// <summary>
		/// On error, the message is shown and the state is kept, so the user can try again or
		/// cancel. On success, the edit is cancelled, the returned tag is stored for reselection
		/// and the list is reloaded.
		/// </summary>
		private void RefreshList(string _errorMessage, object _tag)
		{
			if (m_disposed)
				return;

			if (_errorMessage != null && _errorMessage != string.Empty)
			{
				ShowError(GetLocalizedString(_errorMessage));
				return;
			}

			CancelEdit();

			// set selected
			Context[CONTEXT_KEY_SELECTED_TAG] = _tag;

			GetTagList();
		}

		public void Init()
		{
			GetTagList();
		}

		/// <summary>
		/// Asks for every tag of the configured categories; the result arrives in BindTags.
		/// </summary>
		private void GetTagList()
		{
			m_businessLogic.GetAllTags(m_tagCategories, new GetTagsResult(this.BindTags));
		}

		/// <summary>
		/// Ignored while a delete prompt or a move is in progress.
		/// </summary>
		private void NavigateAddTag(IControl _sender)
		{
			if (m_state == State.Default || m_state == State.Selected)
				m_businessLogic.CreateTag(new GetTagsResult(this.NavigateAddInternal));
		}

		/// <summary>
		/// The parent of the new tag is passed as the selected tag. It is the selected tag if that
		/// is not an account, else m_root; with neither, the method stops without opening EditTag.
		/// The first created tag becomes the one to edit.
		/// </summary>
		private void NavigateAddInternal(TagCollection _result)
		{
			if (m_disposed)
				return;

			ITag selectedTag = m_tagListCtrl.SelectedObject as ITag;
			if (selectedTag != null && selectedTag.Category != TagCategory.Account)
				this.Context[CONTEXT_KEY_SELECTED_TAG] = m_tagListCtrl.SelectedObject;
			else if (m_root != null)
				this.Context[CONTEXT_KEY_SELECTED_TAG] = m_root;
			else
				return;

			this.Context[CONTEXT_KEY_TAG_TO_EDIT] = _result[0];
			this.Navigate("EditTag");
		}

		/// <summary>
		/// Uses the m_selected that ToolbarActionEdit set just before the EditTag request.
		/// </summary>
		private void NavigateEditInternal(TagCollection _result)
		{
			if (m_disposed)
				return;

			this.Context[CONTEXT_KEY_SELECTED_TAG] = m_selected;
			this.Context[CONTEXT_KEY_TAG_TO_EDIT] = _result[0];
			this.Navigate("EditTag");
		}

		/// <summary>
		/// Resets the state, the list selection and m_selected, hides apply and discard, and
		/// restores the add label and the default toolbar. It does nothing when the state is
		/// already Default.
		/// </summary>
		private void CancelEdit()
		{
			if (m_state == State.Default)
				return;

			m_state = State.Default;

			ClearHints();
			m_tagListCtrl.SelectedObject = null;
			m_selected = null;

			m_applyBtn.Visible = false;
			m_discardBtn.Visible = false;

			DefaultAddButton();

			ShowDefaultToolbar();
		}

		/// <summary>
		/// With several categories there is no root, so the label is empty.
		/// </summary>
		private void DefaultAddButton()
		{
			if (m_root != null)
				m_addNewBtn.Label = GetLocalizedString("New") + " " + m_root.Name;
			else
				m_addNewBtn.Label = string.Empty;
		}

		/// <summary>
		/// Reacts by state. Selected updates the add label and refreshes the labels of slots 0 to
		/// 2, whose text depends on the selected tag's kind. Move ignores changes so the user can
		/// pick the target. Delete falls to the default branch and cancels the prompt.
		/// </summary>
		private void tagListCtrl_OnSelectionChanged(IControl _sender)
		{
			ITag selectedTag = m_tagListCtrl.SelectedObject as ITag;
			if (selectedTag == null)
				return;

			switch (m_state)
			{
				case State.Selected:
					if (m_root != null && m_root.Category != TagCategory.Account)
						m_addNewBtn.Label = GetLocalizedString("New sub of ") + selectedTag.Name;
					// refresh tools
					this.m_toolbarControls[0].Refresh();
					this.m_toolbarControls[1].Refresh();
					this.m_toolbarControls[2].Refresh();
					break;
				// First selection switches to the edit toolbar. Slot 1 is Move for categorized
				// roots. When there is no root or its category is Account, slot 1 is
				// SetDefaultAccount instead.
				case State.Default:
					m_state = State.Selected;

					ClearToolBar();

					m_toolbarControls[0].Object = new ToolbarActionEdit();
					if (m_root != null && m_root.Category != TagCategory.Account)
					{
						m_addNewBtn.Label = GetLocalizedString("New sub of ") + selectedTag.Name;
						m_toolbarControls[1].Object = new ToolbarActionMove();
					}
					else
					{
						m_toolbarControls[1].Object = new ToolbarActionSetDefaultAccount();
					}
					m_toolbarControls[2].Object = new ToolbarActionDelete();
					m_toolbarControls[3].Object = new ToolbarActionCancel();

					ShowToolBar();
					break;
				case State.Move:
					break;
				default:
					CancelEdit();
					return;
			}
		}

		/// <summary>
		/// Only tags of Kind User can be deleted. The delete label is hidden for the others, and
		/// this check stops the prompt for them.
		/// </summary>
		private void AskDelete()
		{
			if (m_tagListCtrl.SelectedObject == null)
				return;

			if (((ITag)m_tagListCtrl.SelectedObject).Kind != TagKind.User)
				return;

			m_state = State.Delete;

			m_addNewBtn.Label = GetLocalizedString("Delete selected?");

			m_applyBtn.Label = GetLocalizedString("yes");
			m_discardBtn.Label = GetLocalizedString("no");

			m_applyBtn.Visible = true;
			m_discardBtn.Visible = true;
			HideToolBar();
		}

		private void tagListCtrl_OnSelectedClick(IControl _sender)
		{
			CancelEdit();
		}

		protected override void ScreenDispose()
		{

		}

		private void m_discardBtn_OnClick(IControl _sender)
		{
			CancelEdit();
		}

		#endregion

		/// <summary>
		/// Enters Move. The toolbar is hidden, apply and cancel are shown, and the main scroll
		/// buttons are shown so the user can scroll to the target tag. It needs m_root, whose name
		/// fills the prompt.
		/// </summary>
		public void DoMove()
		{
			if (m_root == null)
				return;

			m_state = State.Move;

			m_addNewBtn.Label = GetLocalizedString("Select parent ") + m_root.Name;
			m_applyBtn.Label = GetLocalizedString("apply");
			m_discardBtn.Label = GetLocalizedString("cancel");

			m_applyBtn.Visible = true;
			m_discardBtn.Visible = true;
			HideToolBar();

			ShowMainScrolls();
		}

		#region Toolbar action classes

		/// <summary>
		/// DoAction skips Root tags, and ToString returns an empty label for them.
		/// </summary>
		private class ToolbarActionEdit : IActionObjet
		{
			public void DoAction()
			{
				TagListScreen screen = (TagListScreen)ActiveScreen;
				screen.m_selected = (ITag)screen.m_tagListCtrl.SelectedObject;
				if (screen.m_selected != null && screen.m_selected.Kind != TagKind.Root)
					screen.m_businessLogic.EditTag(screen.m_selected, new GetTagsResult(screen.NavigateEditInternal));
			}

			public override string ToString()
			{
				if (((TagListScreen)ActiveScreen).m_tagListCtrl.SelectedObject != null &&
					((ITag)((TagListScreen)ActiveScreen).m_tagListCtrl.SelectedObject).Kind == TagKind.Root)
					return string.Empty;

				return ActiveScreen.GetLocalizedString("edit");
			}
		}

		/// <summary>
		/// Uses the same Root guard as the edit action. DoAction enters Move with m_selected as the
		/// tag to move.
		/// </summary>
		private class ToolbarActionMove : IActionObjet
		{
			public void DoAction()
			{
				TagListScreen screen = (TagListScreen)ActiveScreen;
				screen.m_selected = (ITag)screen.m_tagListCtrl.SelectedObject;
				if (screen.m_selected != null && screen.m_selected.Kind != TagKind.Root)
					screen.DoMove();
			}

			public override string ToString()
			{
				if (((TagListScreen)ActiveScreen).m_tagListCtrl.SelectedObject != null &&
					((ITag)((TagListScreen)ActiveScreen).m_tagListCtrl.SelectedObject).Kind == TagKind.Root)
					return string.Empty;

				return ActiveScreen.GetLocalizedString("move");
			}
		}

		/// <summary>
		/// Acts only on an account tag that is not a Root. RefreshList then resets the state and
		/// reloads the list.
		/// </summary>
		private class ToolbarActionSetDefaultAccount : IActionObjet
		{
			public void DoAction()
			{
				TagListScreen screen = (TagListScreen)ActiveScreen;
				screen.m_selected = (ITag)screen.m_tagListCtrl.SelectedObject;
				if (screen.m_selected != null && screen.m_selected.Kind != TagKind.Root && screen.m_selected.Category == TagCategory.Account )
					screen.m_businessLogic.SetDefaultAccount(screen.m_selected, new OperationResult(screen.RefreshList));
			}

			public override string ToString()
			{
				if (((TagListScreen)ActiveScreen).m_tagListCtrl.SelectedObject != null &&
					((ITag)((TagListScreen)ActiveScreen).m_tagListCtrl.SelectedObject).Kind == TagKind.Root)
					return string.Empty;

				return ActiveScreen.GetLocalizedString("default");
			}
		}

		/// <summary>
		/// The label is empty for tags whose kind is not User, matching the check in AskDelete.
		/// </summary>
		private class ToolbarActionDelete : IActionObjet
		{
			public void DoAction()
			{
				((TagListScreen)ActiveScreen).AskDelete();
			}

			public override string ToString()
			{
				if (((TagListScreen)ActiveScreen).m_tagListCtrl.SelectedObject != null && 
					((ITag)((TagListScreen)ActiveScreen).m_tagListCtrl.SelectedObject).Kind != TagKind.User)
					return string.Empty;

				return ActiveScreen.GetLocalizedString("delete");
			}
		}

		/// <summary>
		/// Returns to the Default state and toolbar from any other state.
		/// </summary>
		private class ToolbarActionCancel : IActionObjet
		{
			public void DoAction()
			{
				((TagListScreen)ActiveScreen).CancelEdit();
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("cancel");
			}
		}

		#endregion
	}
}
