/*
 * Lists the tags of the categories passed in through the shared context, lets the user pick one
 * and writes it onto the transaction being edited. The constructor reads the transaction and
 * categories from the context. Init requests tags asynchronously, and BindTags fills the list,
 * finds the root tags and preselects the current tag. Picking an item runs the apply handler,
 * which may first fetch a root tag to reset the counterparty; Close then clears the selected-tag
 * context entry and navigates back.
 */
using System;
using System.ComponentModel;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;
using Controls = LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
	/// <summary>
	/// Transaction tags list screen
	/// </summary>
	public sealed class TransactionTagsListScreen : BaseScreen, IScreen
	{
		/// <summary>
		/// Screen ID
		/// </summary>
		public const string TRANSACTION_TAGLIST_SCREEN_ID = "TransactionTagsList";


		TransactionEntry m_transaction;
		Controls.ScrollList m_tagListCtrl;
		Controls.LabelButton m_addNewBtn;
		ControlBuilder m_builder;
        /// <summary>
        /// Root tag whose category decides which transaction field TagToEdit reads or writes; stays
        /// null until BindTags has run.
        /// </summary>
        ITag m_root;
		/// <summary>
		/// Set only when more than one category is listed: index 0 holds the IncomeExpense root and
		/// index 1 the Project root.
		/// </summary>
		ITag[] m_roots = null;
		TagCategory[] m_tagCategories;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="_form"></param>
		/// <param name="_business"></param>
		public TransactionTagsListScreen(IForm _form, IBusinessLogicProvider _business)
			: base(_form, _business)
		{
			// A split entry in the context wins over the whole transaction, so picking a tag for a
			// split edits only that split.
			if (this.Context.ContainsKey(CONTEXT_KEY_TRANSACTION_SPLIT))
				this.m_transaction = (TransactionEntry)this.Context[CONTEXT_KEY_TRANSACTION_SPLIT];
			else
				this.m_transaction = (TransactionEntry)this.Context[CONTEXT_KEY_TRANSACTION];

			// Init and TagToEdit read element 0 of this array, so it must hold at least one
			// category.
			m_tagCategories = (TagCategory[])this.Context[CONTEXT_KEY_ROOT_TAG];
		}

		/// <summary>
		/// ID
		/// </summary>
		public string ID
		{
			get
			{
				return TRANSACTION_TAGLIST_SCREEN_ID;
			}
		}

		private void BindTags(TagCollection _result)
		{
			// Tags arrive through a callback, so a screen disposed in the meantime ignores them.
			if (this.m_disposed)
                return;
			this.m_tagListCtrl.List = _result.AsArray;
			// With one category the root is taken from the first result, so the result must not be
			// empty. For categories {IncomeExpense, Project}, the scan below sets m_root to the
			// IncomeExpense root and m_roots to [IncomeExpense root, Project root].
			if (m_tagCategories.Length == 1)
				this.m_root = _result[0].Root;
			else
			{
				m_roots = new ITag[2];
				for (int i = 0; i < _result.Count; i++)
				{
					ITag tg = _result[i];
					if (tg.Category == TagCategory.IncomeExpense && tg.Kind == TagKind.Root)
					{
						m_root = tg;
						m_roots[0] = tg;
					}
					if (tg.Category == TagCategory.Project && tg.Kind == TagKind.Root)
						m_roots[1] = tg;
				}
			}
			// A tag left in the context, for example on return from the edit screen, wins over the
			// transaction's current tag.
			ITag selectedTag = null;
			if (this.Context[CONTEXT_KEY_SELECTED_TAG] != null)
				selectedTag = this.Context[CONTEXT_KEY_SELECTED_TAG] as ITag;
			else
				selectedTag = this.TagToEdit(null);

			this.m_tagListCtrl.SelectedObject = selectedTag;

			if (selectedTag != null)
			{
				// The title is the localized lower-case category name, such as "counterparty".
				this.SetTitle(this.GetLocalizedString(selectedTag.Category.ToString().ToLower()));
			}
		}

		/// <summary>
		/// Acts as a getter when selected is null and as a setter otherwise, choosing the
		/// transaction field by m_root's category. It returns selected, so with a null m_root it
		/// returns its argument untouched.
		/// </summary>
		private ITag TagToEdit(ITag selected)
		{
            if (m_root != null)
			    switch (m_root.Category)
			    {
				    case TagCategory.Account:
					    // A transfer opened for counterparties lists account tags (see Init), so
					    // the chosen account goes to CounterpartyTag, not AccountTag.
					    if (this.m_transaction.IncomeExpenseTag.Category == TagCategory.Transfer && m_tagCategories[0] == TagCategory.Counterparty)
					    {
						    if (selected == null)
							    selected = m_transaction.CounterpartyTag;
						    else
							    m_transaction.CounterpartyTag = selected;
					    }
					    else
					    {
						    if (selected == null)
							    selected = m_transaction.AccountTag;
						    else
							    m_transaction.AccountTag = selected;
					    }
					    break;
				    case TagCategory.Counterparty:
					    if (selected == null)
						    selected = m_transaction.CounterpartyTag;
					    else
						    m_transaction.CounterpartyTag = selected;
					    break;
				    case TagCategory.IncomeExpense:
				    case TagCategory.Project:
				    case TagCategory.Transfer:
				    // Any other category also reads or writes IncomeExpenseTag.
				    default:
					    if (selected == null)
						    selected = m_transaction.IncomeExpenseTag;
					    else
						    m_transaction.IncomeExpenseTag = selected;
					    break;

			    }
			return selected;
		}

		private IBusinessControl CreateListItem(ControlConfig _config)
		{
			return this.m_builder.CreateTagItemButton(_config);
		}


		/// <summary>
		/// Construct screen and screen controls
		/// </summary>
		/// <param name="_config"></param>
		/// <param name="_builder"></param>
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;
			Controls.ScrollList tagsScroll = _builder.CreateScrollList(_config.GetControlConfig("tag_list"));
			// Each row is a tag item button made by CreateListItem.
			tagsScroll.CreateControls(_config.GetControlConfig(CONTEXT_KEY_SELECTED_TAG), new Controls.ScrollList.CreateControl(CreateListItem));
			// Both a selection change and a click on the already selected row apply at once.
			tagsScroll.OnSelectionChanged += new OnControlEvent(m_applyBtn_OnClick);
			tagsScroll.OnSelectedClick += new OnControlEvent(m_applyBtn_OnClick);
			this.ChildControls.Add(tagsScroll);
			this.m_tagListCtrl = tagsScroll;

			Controls.ScrollButton scrollUp = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			// The up button scrolls the list backwards in small or big steps.
			scrollUp.OnSmallChange += new OnControlEvent(tagsScroll.OnSmallNegative);
			scrollUp.OnBigChange += new OnControlEvent(tagsScroll.OnBigNegative);
			this.ChildControls.Add(scrollUp);

			Controls.ScrollButton scrollDwn = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			scrollDwn.OnSmallChange += new OnControlEvent(tagsScroll.OnSmallPositive);
			scrollDwn.OnBigChange += new OnControlEvent(tagsScroll.OnBigPositive);
			this.ChildControls.Add(scrollDwn);

			m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
			m_addNewBtn.Label = GetLocalizedString("New");
			m_addNewBtn.OnClick += new OnControlEvent(this.NavigateAddTag);
			this.ChildControls.Add(m_addNewBtn);

			Controls.LabelButton cancelBtn = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			cancelBtn.Label = GetLocalizedString("cancel");
			cancelBtn.OnClick += new OnControlEvent(m_discardBtn_OnClick);
			this.ChildControls.Add(cancelBtn);
		}

		private void m_discardBtn_OnClick(IControl _sender)
		{
			this.Close();
		}

		/// <summary>
		/// Callback from GetRootTag that sets the counterparty to the returned root and only then
		/// closes the screen.
		/// </summary>
		private void SetCounterpart(TagCollection _result)
		{
			if (m_disposed)
				return;
			m_transaction.CounterpartyTag = _result[0];
			this.Close();
		}

		private void m_applyBtn_OnClick(IControl _sender)
		{
			ITag tg = m_tagListCtrl.SelectedObject as ITag;
			ITag tagToEdit = TagToEdit(null);
			bool close = true;

			if (tg != null && tagToEdit != null)
			{
				// Choosing a transfer while the counterparty is not an account replaces it with
				// the Account root, and closing waits for SetCounterpart.
				if (tg.Category == TagCategory.Transfer && (byte)m_transaction.CounterpartyTag.Category != (byte)TagCategory.Account)
				{
					m_businessLogic.GetRootTag(TagCategory.Account, new GetTagsResult(SetCounterpart));
					close = false;
				}
				else
				{
					// Leaving a transfer for a plain income or expense while the counterparty is
					// still an account switches it back to the Counterparty root.
					if (m_root.Category == TagCategory.IncomeExpense && tg.Category != TagCategory.Transfer && (byte)m_transaction.CounterpartyTag.Category == (byte)TagCategory.Account)
					{
						m_businessLogic.GetRootTag(TagCategory.Counterparty, new GetTagsResult(SetCounterpart));
						close = false;
					}
				}

				// The sum's sign follows the chosen tag's sign.
				if (tg.Category == TagCategory.IncomeExpense || tg.Category == TagCategory.Project || tg.Category == TagCategory.Transfer)
				{
					m_transaction.SetSumSign(tg.Sign);
				}

				this.TagToEdit(tg);
			}

			if (close)
				this.Close();
		}

		private void Close()
		{
			// Removing the entry keeps a later opening of this screen from preselecting a stale
			// tag.
			this.Context.Remove(CONTEXT_KEY_SELECTED_TAG);
			this.NavigateBack();
		}

		/// <summary>
		/// Init the screen
		/// </summary>
		public void Init()
		{
			// A transfer opened for counterparties lists only account tags.
			if ((m_transaction.IncomeExpenseTag.Category == TagCategory.Transfer) && (m_tagCategories[0] == TagCategory.Counterparty))
			{
				m_businessLogic.GetAllTags(new TagCategory[] { TagCategory.Account }, new GetTagsResult(this.BindTags));
			}
			else
				this.m_businessLogic.GetAllTags(m_tagCategories, new GetTagsResult(this.BindTags));
		}

		private void NavigateAddTag(IControl _sender)
		{
			// The new tag comes back through NavigateAddInternal.
			this.m_businessLogic.CreateTag(new GetTagsResult(this.NavigateAddInternal));
		}

		private void NavigateAddInternal(TagCollection _result)
		{
			if (m_disposed)
				return;
            // A null root means no tags were bound, so no default parent exists.
            if (m_root == null)
                return;
			// With several categories both roots are offered as parents; otherwise only the single
			// root is.
			if (this.m_roots != null)
				this.Context[CONTEXT_KEY_SELECTED_TAG] = m_roots;
			else
				this.Context[CONTEXT_KEY_SELECTED_TAG] = m_root; //set "default" parent tag
			// The edit screen reads the new tag and its default parent from these context entries.
			this.Context[CONTEXT_KEY_TAG_TO_EDIT] = _result[0];
			this.Navigate("EditTag");
		}

		private void SetAddButton()
		{
			ITag tg = m_tagListCtrl.SelectedObject as ITag;
			// Account, currency and transfer tags give no "New ..." label of their own; the label
			// falls back to the root's name or to empty.
			if (tg != null && tg.Category != TagCategory.Account && tg.Category != TagCategory.Currency && tg.Category != TagCategory.Transfer)
				if (tg.Kind == TagKind.Root)
					m_addNewBtn.Label = GetLocalizedString("New") + " " + tg.Name;
				else
					m_addNewBtn.Label = GetLocalizedString("New sub of");
            else if (m_root != null)
				m_addNewBtn.Label = GetLocalizedString("New") + " " + m_root.Name;
			else
				m_addNewBtn.Label = string.Empty;
		}

		private void tagListCtrl_OnSelectionChanged(IControl _sender)
		{
			SetAddButton();
		}

        #region IDisposable Members

        /// <summary>
        /// The screen holds nothing extra to release.
        /// </summary>
        protected override void ScreenDispose()
        {
        }

        #endregion


    }
}
