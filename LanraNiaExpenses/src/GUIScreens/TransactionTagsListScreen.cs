/*
 * A screen that lists tags of the categories named in Context and writes the chosen one into the
 * account, counterparty or income/expense tag of a transaction. The constructor reads the
 * transaction and the category array from Context, Construct builds the list, the scroll buttons
 * and the navigation buttons, and Init requests the tags. Storage answers through callbacks
 * (BindTags, SetCounterpart, NavigateAddInternal), and each of them returns early once the screen
 * is disposed. TagToEdit is the single place that maps the root's category to a transaction field,
 * both for reading and for writing.
 */
using System;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	/// <summary>
	/// Lets the user pick one tag for the transaction in Context. The pick is written back in
	/// tagListCtrl_ItemClicked, and the screen then navigates back.
	/// </summary>
	public sealed class TransactionTagsListScreen : BaseScreen, IScreen
	{
		public const string TRANSACTION_TAGLIST_SCREEN_ID = "TransactionTagsList";

		private TransactionEntry m_transaction;
		private ScrollList m_tagListCtrl;
		private ITag m_root;
		private ITag[] m_roots;
		private TagCategory[] m_tagCategories;
		private LabelButton m_addNewBtn;
		private ControlBuilder m_builder;
		public TransactionTagsListScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
		{
			// When both keys are present, the split entry wins over the plain transaction.
			if (Context.ContainsKey(CONTEXT_KEY_TRANSACTION_SPLIT)) {
				//Someone is trying to get a split carryover
				m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION_SPLIT];
			} else {
				m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
			}
			// The categories to list; Init and BindTags treat a one-element array differently from
			// a longer one.
			m_tagCategories = (TagCategory[])Context[CONTEXT_KEY_ROOT_TAG];
		}

		#region IScreen Members

		public string ID
		{
			get
			{
				return TRANSACTION_TAGLIST_SCREEN_ID;
			}
		}

		void BindTags(TagCollection _result)
		{
			// This callback may run after the screen has been disposed, and then nothing is bound.
			if (m_disposed) {
				return;
			}
			m_tagListCtrl.List = _result.AsArray;

			//Try to get overridden root
			if (m_tagCategories.Length == 1) {
				// With a single category, the root is taken from the Root of the first result.
				m_root = _result[0].Root;
			} else {
				// With several categories, the Expense and Income roots are found by scanning and
				// m_root becomes the Expense one. A non-null m_roots later tells
				// NavigateAddInternal that there are two roots.
				m_roots = new ITag[2];
				for (int j=0; j<_result.Count; j++) {
					ITag tag = _result[j];
					if (tag.Category == TagCategory.Expense && tag.Kind == TagKind.Root) {
						m_root = tag;
						m_roots[0] = tag;
					}
					if (tag.Category == TagCategory.Income && tag.Kind == TagKind.Root) {
						m_roots[1] = tag;
					}
				}
			}

			ITag selected = null;
			// A preselection left in Context wins; otherwise the current value is read from the
			// transaction field that matches the root.
			if (Context[CONTEXT_KEY_SELECTED_TAG] != null) {
				selected = Context[CONTEXT_KEY_SELECTED_TAG] as ITag;
			} else {
				//selected tag might be changed when transaction contains category split
				selected = TagToEdit(null);
			}
			
			m_tagListCtrl.SelectedObject = selected;

			if (selected != null) {
				// Example: an Expense tag sets the title to the localized string for the key
				// "expense".
				SetTitle(GetLocalizedString(selected.Category.ToString().ToLower()));
			}
		}

		/// <summary>
		/// Reads when given null and writes otherwise. With null it returns the transaction's tag
		/// for m_root's category; with a tag it stores that tag in the same field and returns it.
		/// Without a loaded root it returns the argument and writes nothing. Example: a root of
		/// category Income falls to the default case, so IncomeExpenseTag is read or replaced.
		/// </summary>
		private ITag TagToEdit(ITag selected)
		{
			if (m_root != null) {
				switch (m_root.Category) {
					case TagCategory.Account:
						// Mirrors the check in Init: for a transfer,
						// accounts are listed for the counterparty, so the pick goes into
						// CounterpartyTag.
						if (m_transaction.IncomeExpenseTag.Category == TagCategory.Transfer && m_tagCategories[0] == TagCategory.Counterparty) {
							if (selected == null) {
								selected = m_transaction.CounterpartyTag;
							} else {
								m_transaction.CounterpartyTag = selected;
							}
						} else {
							if (selected == null) {
								selected = m_transaction.AccountTag;
							} else {
								m_transaction.AccountTag = selected;
							}
						}
						break;
					case TagCategory.Counterparty:
						if (selected == null) {
							selected = m_transaction.CounterpartyTag;
						} else {
							m_transaction.CounterpartyTag = selected;
						}
						break;
					default:
						if (selected == null) {
							selected = m_transaction.IncomeExpenseTag;
						} else {
							m_transaction.IncomeExpenseTag = selected;
						}
						break;
				}
			}
			return selected;
		}

		private IBusinessControl CreateListItem(ControlConfig _config)
		{
			return m_builder.CreateTagItemButton(_config);
		}

		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;
			ScrollList tagListCtrl = _builder.CreateScrollList(_config.GetControlConfig("tag_list"));
			tagListCtrl.CreateControls(_config.GetControlConfig(CONTEXT_KEY_SELECTED_TAG), new ScrollList.CreateControl(CreateListItem));
			// A selection change and a click on the already selected row both commit the pick, so
			// choosing a row ends the screen.
			tagListCtrl.OnSelectionChanged	+= new OnControlEvent(tagListCtrl_ItemClicked);
			tagListCtrl.OnSelectedClick		+= new OnControlEvent(tagListCtrl_ItemClicked);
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
			
			m_addNewBtn				= _builder.CreateNavButton(_config.GetControlConfig("Add new"));
			m_addNewBtn.Label		= GetLocalizedString("New");
			m_addNewBtn.OnClick		+= new OnControlEvent(NavigateAddTag);
			ChildControls.Add(m_addNewBtn);

			LabelButton cancelBtn		= _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			cancelBtn.Label			= GetLocalizedString("cancel");
			cancelBtn.OnClick			+= new OnControlEvent(cancelBtn_OnClick);
			ChildControls.Add(cancelBtn);
		}

		private void cancelBtn_OnClick(IControl _sender)
		{
			Close();
		}

		void SetCounterpart(TagCollection _result)
		{
			if (m_disposed) {
				return;
			}
			// The first tag of the looked-up category becomes the counterparty, and then the
			// screen leaves.
			m_transaction.CounterpartyTag = _result[0];
			Close();
		}

		private void tagListCtrl_ItemClicked(IControl _sender)
		{
			ITag selected = m_tagListCtrl.SelectedObject as ITag;
			// The currently stored value; if either it or the selection is null, the screen closes
			// without changing anything.
			ITag current = TagToEdit(null);
			bool close = true;
			if (selected != null && current != null) {
				// A transfer needs an account as counterpart. The lookup answers through a
				// callback, so SetCounterpart closes the screen instead.
				if (selected.Category == TagCategory.Transfer && m_transaction.CounterpartyTag.Category != TagCategory.Account) {
					m_businessLogic.GetRootTag(TagCategory.Account, new GetTagsResult(SetCounterpart));
					close = false;
				} else if (m_root.Category == TagCategory.Expense && selected.Category != TagCategory.Transfer && m_transaction.CounterpartyTag.Category == TagCategory.Account) {
					m_businessLogic.GetRootTag(TagCategory.Counterparty, new GetTagsResult(SetCounterpart));
					close = false;
				}

				// The transaction sum takes the sign of the chosen tag, but only for these three
				// categories.
				if (selected.Category == TagCategory.Expense || selected.Category == TagCategory.Income || selected.Category == TagCategory.Transfer) {
					m_transaction.SetSumSign(selected.Sign);
				}
				// Writes the pick into the field chosen by m_root.
				TagToEdit(selected);
			}

			if (close) {
				Close();
			}
		}

		void Close()
		{
			// Removing the preselection makes a later BindTags read the current value from the
			// transaction instead of this old entry.
			Context.Remove(CONTEXT_KEY_SELECTED_TAG);
			NavigateBack();
		}

		public void Init()
		{
			//for a transfer accounts are listed instead of counterparties
			if (m_transaction.IncomeExpenseTag.Category == TagCategory.Transfer && m_tagCategories[0] == TagCategory.Counterparty) {
				// BindTags fills m_tagListCtrl, so Construct has to run before Init.
				m_businessLogic.GetAllTags(new TagCategory[] { TagCategory.Account }, new GetTagsResult(BindTags));
			} else {
				m_businessLogic.GetAllTags(m_tagCategories, new GetTagsResult(BindTags));
			}
		}

		private void NavigateAddTag(IControl _sender)
		{
			m_businessLogic.CreateTag(new GetTagsResult(NavigateAddInternal));
		}

		private void NavigateAddInternal(TagCollection _result)
		{
			if (m_disposed) {
				return;
			}

			// Without a loaded root there is nothing to attach the new tag to, so no navigation
			// happens. With several categories, both roots go under the same key as an array.
			if (m_root != null) 	{
				if (m_roots != null) {
					Context[CONTEXT_KEY_SELECTED_TAG] = m_roots;
				} else {
					Context[CONTEXT_KEY_SELECTED_TAG] = m_root;
				}
			} else {
				return;
			}
			// The edit screen gets the freshly created tag under its own key.
			Context[CONTEXT_KEY_TAG_TO_EDIT] = _result[0];
			Navigate("EditTag");
		}

		private void SetAddButton()
		{
			ITag tag = m_tagListCtrl.SelectedObject as ITag;
			// Accounts and transfers offer no sub-entry, so the label falls back to
			// the screen's root name, or to empty if no root is loaded.
			if (tag != null &&  tag.Category!=TagCategory.Account && tag.Category!=TagCategory.Transfer) {
				// Example: a selected root named Food gives the localized "New" followed by "
				// Food", while a child tag gives the plain "New sub of" text.
				if (tag.Kind == TagKind.Root) {
					m_addNewBtn.Label = GetLocalizedString("New")+" "+tag.Name;
				} else {
					m_addNewBtn.Label =GetLocalizedString("New sub of");
				}
			} else {
				if (m_root != null) {
					m_addNewBtn.Label = GetLocalizedString("New")+" "+m_root.Name;
				} else {
					m_addNewBtn.Label = string.Empty;
				}
			}
		}

		private void tagListCtrl_OnSelectionChanged(IControl _sender)
		{
			SetAddButton();
		}


		protected override void ScreenDispose()
		{
		}

		#endregion
	}
}
