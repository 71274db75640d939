/*
 * Lets the user pick the income/expense tag and an optional project tag for the split transaction
 * stored in the context under CONTEXT_KEY_TRANSACTION_SPLIT. m_categoryList holds the chosen tags
 * and feeds the category scroll list. The tag scroll list shows the tags of the selected category,
 * which the business logic loads asynchronously into FillTags(TagCollection). Construct must run
 * before Init, because Init and UpdateCategorySelection use the scroll lists and buttons that
 * Construct creates. Before leaving to edit the sum, add a tag or save, ApplyChanges copies slot 0
 * back into the split. Saving either asks for currency conversion or stores the split in the
 * parent transaction and returns to SplitList.
 */
using System.Collections;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
    /// <summary>
    /// Screen for editing the tags of a split transaction.
    /// </summary>
    public sealed class EditSplitTagsScreen : BaseScreen, IScreen
    {
        public const string EDIT_SPLIT_TAGS_SCREEN_ID = "EditSplitTags";
        /// <summary>
        /// The split being edited, read once from the context in the constructor. TagChanged and
        /// ApplyChanges change it in place.
        /// </summary>
        private TransactionEntry m_transaction;
        /// <summary>
        /// Kept from Construct so that the item factories CreateCategoryListItem and
        /// CreateTagListItem can build list entries later.
        /// </summary>
        private ControlBuilder m_builder;

        /// <summary>
        /// Slot 0 holds the income/expense tag and slot 1 holds a project tag. The category scroll
        /// list shows this list directly.
        /// </summary>
        private ArrayList m_categoryList;
        /// <summary>
        /// The last tag set returned by the business logic. It is replaced whole on each load.
        /// </summary>
        private ArrayList m_tagList;
        private ScrollList m_tagScrollList;
        private ScrollList m_categoryScrollList;
        /// <summary>
        /// Its label follows the selected category's root through SetAddNewLabel.
        /// </summary>
        private LabelButton m_addNewBtn;
        private LabelButton m_sumBtn;

        public EditSplitTagsScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
        {
            // The cast throws if the context entry is not a TransactionEntry. A missing entry
            // fails on the IncomeExpenseTag read below.
            m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION_SPLIT];

            m_categoryList = new System.Collections.ArrayList();
            // Slot 0 always holds the income/expense category. UpdateCategorySelection also writes
            // slot 1 for a project tag, adding that slot when this list still has one element.
            m_categoryList.Add(m_transaction.IncomeExpenseTag);
        }

        private void ApplyChanges()
        {
            // Only slot 0 is written back. A project tag in slot 1 stays in m_categoryList.
            m_transaction.IncomeExpenseTag = (ITag)m_categoryList[0];
        }

        void FillTags(TagCollection _coll)
        {
            // Asynchronous callback, so it returns quietly if the screen was disposed before the
            // tags arrived.
            if (m_disposed)
                return;

            m_tagList = _coll.AsArray;
            // If Construct has not created the list yet, the tags are only kept in m_tagList.
            if (m_tagScrollList != null)
            {
                m_tagScrollList.List = m_tagList;
                m_tagScrollList.Init(0);
            }
        }

        /// <summary>
        /// For example, if the selected tag's root is named Food, the label becomes the localized
        /// "New" followed by " Food". A null tag leaves the label as it was.
        /// </summary>
        private void SetAddNewLabel(ITag _selected)
        {
            if (_selected != null)
                m_addNewBtn.Label = GetLocalizedString("New") + " " + _selected.Root.Name;
        }

        /// <summary>
        /// Income and Expense tags load both categories in one request, so the user can switch
        /// between them. Any other category, such as Project, loads only its own tags. A null tag
        /// starts no load, so the old list stays.
        /// </summary>
        private void FillTags(ITag _selected)
        {
            if (_selected != null)
            {
                SetAddNewLabel(_selected);
                if (_selected.Category == TagCategory.Income || _selected.Category == TagCategory.Expense)
                {
                    m_businessLogic.GetAllTags(new TagCategory[] { TagCategory.Income, TagCategory.Expense }, new GetTagsResult(FillTags));
                }
                else
                {
                    m_businessLogic.GetAllTags(_selected.Category, new GetTagsResult(FillTags));
                }
            }
		}
	
        #region IScreen Members
        public string ID
        {
            get { return EDIT_SPLIT_TAGS_SCREEN_ID; }
        }

        /// <summary>
        /// Category entries are sticky and always drawn selected, so each chosen tag stays
        /// highlighted as a chip.
        /// </summary>
        private IBusinessControl CreateCategoryListItem(ControlConfig _config) 
        {
            LabelButton btn = m_builder.CreateFuncButton(_config);
            btn.Sticky = true;
            btn.AlwaysSelected = true;
            return btn;
        }

        private IBusinessControl CreateTagListItem(ControlConfig _config)
        {
            return m_builder.CreateTagItemButton(_config);
        }

        /// <summary>
        /// Builds the save, cancel, add-new and sum buttons, then the category list and the tag
        /// list. The add-new and sum labels are set later, in Init and SetAddNewLabel.
        /// </summary>
        public void Construct(ScreenConfig _config, ControlBuilder _builder)
        {
            m_builder = _builder;
            // The save button's layout config is looked up under the key CONTEXT_KEY_TRANSACTION.
            LabelButton btn = _builder.CreateNavButton(_config.GetControlConfig(CONTEXT_KEY_TRANSACTION));
            btn.Label = GetLocalizedString("Save split");
            btn.OnClick += new OnControlEvent(this.SaveTransaction);
            this.ChildControls.Add(btn);

            btn = _builder.CreateNavButton(_config.GetControlConfig("X"));
            btn.Label = GetLocalizedString("X");
            btn.OnClick += new OnControlEvent(this.CancelBtn_OnClick);
            this.ChildControls.Add(btn);

            btn = m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
            btn.OnClick += new OnControlEvent(NavigateAddTag);
            this.ChildControls.Add(btn);

            btn = m_sumBtn = _builder.CreateNavButton(_config.GetControlConfig("transaction_sum"));
            btn.OnClick += new OnControlEvent(NavigateEditSum);
            this.ChildControls.Add(btn);

            ScrollList list = _builder.CreateScrollList( _config.GetControlConfig("category_list") );
            ControlConfig itemConfig = _config.GetControlConfig("category_entry");
            list.CreateControls(itemConfig, new ScrollList.CreateControl(CreateCategoryListItem));
            list.ScrollPositive = _builder.CreateScrollButton( _config.GetControlConfig("category_scroll_down") );
            list.ScrollNegative = _builder.CreateScrollButton( _config.GetControlConfig("category_scroll_up") );
            // A selection change reloads the tag list for that category. A click on the entry that
            // is already selected goes up to its parent through CategoryRemove.
            list.OnSelectionChanged += new OnControlEvent(this.CategoryChanged);
			list.OnSelectedClick += new OnControlEvent(this.CategoryRemove);

            this.ChildControls.Add(list);
            m_categoryScrollList = list;

            list = _builder.CreateScrollList( _config.GetControlConfig("tag_list") );
            itemConfig = _config.GetControlConfig(CONTEXT_KEY_SELECTED_TAG);
            list.CreateControls(itemConfig, new ScrollList.CreateControl(CreateTagListItem));
            list.ScrollPositive = _builder.CreateScrollButton( _config.GetControlConfig("tag_scroll_down") );
            list.ScrollNegative = _builder.CreateScrollButton( _config.GetControlConfig("tag_scroll_up") );
            list.OnSelectionChanged += new OnControlEvent(this.TagChanged);
            this.ChildControls.Add(list);
            m_tagScrollList = list;

            this.SetTitle(GetLocalizedString("edit split"));
		}

		/// <summary>
		/// Replaces the clicked category with its parent and selects the parent in the tag list as
		/// well. A root tag, which has no parent, is left as it is.
		/// </summary>
		private void CategoryRemove(IControl _sender)
		{
			ITag tag = ((ScrollList)_sender).SelectedObject as ITag;

			if(tag != null)
			{
				ITag parent = tag.Parent;
				if(parent != null)
				{
					UpdateCategorySelection(parent);
					m_tagScrollList.SelectedObject = parent;
				}
			}
		}

        /// <summary>
        /// The tag in CONTEXT_KEY_SELECTED_TAG may be null. In that case UpdateCategorySelection
        /// just shows the list with slot 0 selected, and the tags load for whatever is now
        /// selected.
        /// </summary>
        public void Init()
        {
            ITag tag = (ITag)this.Context[CONTEXT_KEY_SELECTED_TAG];
            UpdateCategorySelection(tag);

            FillTags((ITag)m_categoryScrollList.SelectedObject);

            m_sumBtn.Label = m_transaction.SumToString();
        }

		/// <summary>
		/// Project tags go to slot 1, and the slot is added when the list has only one entry.
		/// Income and Expense tags replace slot 0. For example, [Food] plus project Trip gives
		/// [Food, Trip], and a later project Work gives [Food, Work]. Other categories leave the
		/// list unchanged but are still selected.
		/// </summary>
		private void UpdateCategorySelection(ITag _selected)
		{
			if(_selected == null)
			{
				// The list is reassigned so that the scroll list shows the current contents of
				// m_categoryList.
				m_categoryScrollList.List = m_categoryList;
                m_categoryScrollList.SelectedObject = m_categoryList[0];
			}
			else
			{
				switch(_selected.Category)
				{
					case TagCategory.Project:
						if (m_categoryList.Count > 1)
							m_categoryList[1] = _selected;
						else
							m_categoryList.Add(_selected);
						break;
					case TagCategory.Income:
					case TagCategory.Expense:
						m_categoryList[0] = _selected;
						break;
				}

				m_categoryScrollList.List = m_categoryList;
				m_categoryScrollList.SelectedObject = _selected;

				SetAddNewLabel(_selected);
			}
		}

        private void CategoryChanged(IControl _sender)
        {
            // The sender is ignored. The selection is read from the category list field.
            ITag tag = m_categoryScrollList.SelectedObject as ITag;
            if (tag != null)
            {
                FillTags(tag);
			}
		}

        /// <summary>
        /// Changes are applied first so that the split in the context already carries the current
        /// category when EditTag returns.
        /// </summary>
        private void NavigateAddTag(IControl _sender)
        {
            ApplyChanges();

            m_businessLogic.CreateTag(new GetTagsResult(this.NavigateAddTagInternal));
        }

        /// <summary>
        /// CreateTag answers with a collection whose first element is passed to EditTag as the tag
        /// to edit. The current category goes along as the selected tag.
        /// </summary>
        private void NavigateAddTagInternal(TagCollection _result)
        {
            if (m_disposed)
                return;

            ITag selected = m_categoryScrollList.SelectedObject as ITag;
            if (selected != null)
            {
                Context[CONTEXT_KEY_TAG_TO_EDIT] = _result[0];
                Context[CONTEXT_KEY_SELECTED_TAG] = selected;

                Navigate("EditTag");
            }
        }

        private void NavigateEditSum(IControl _sender)
        {
            ApplyChanges();

            Navigate("EditSplitSum");
        }

        protected override void ScreenDispose()
        {
        }

        /// <summary>
        /// Income and Expense tags also set the split's sum sign from tag.Sign and refresh the sum
        /// label. Every tag then updates the category list.
        /// </summary>
        private void TagChanged(IControl _sender)
        {
            ITag tag = ((ScrollList)_sender).SelectedObject as ITag;
            if (tag != null)
            {
                if (tag.Category == TagCategory.Expense || tag.Category == TagCategory.Income)
                {
                	m_transaction.SetSumSign(tag.Sign);
                    m_sumBtn.Label = m_transaction.SumToString();
                }

                UpdateCategorySelection(tag);
            }
		}

        private void SaveTransaction(IControl _sender)
        {
            ApplyChanges();

            // The conversion branch does not navigate away. ApplyRatesResult only reports an
            // error.
            if(m_transaction.NeedsCurrencyConversion())
            {
                m_businessLogic.ApplyCurrencyRatesToTransaction(m_transaction, new TransactionApplyRatesResult(this.ApplyRatesResult));
            }
            else
            {
                // The parent transaction in CONTEXT_KEY_TRANSACTION stores this split before the
                // screen returns to the split list.
                TransactionEntry tran = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
                tran.SaveSplit(m_transaction);
                Navigate("SplitList");
            }
        }

        private void ApplyRatesResult(string _errorMessage, TransactionEntry _entry, ApplyRateResult _changedSum)
        {
            if (m_disposed)
                return;

            // A null or empty message counts as success, and nothing more is done here.
            if(_errorMessage != null && _errorMessage != string.Empty)
            {
                ShowError(GetLocalizedString(_errorMessage));
            }
        }

        /// <summary>
        /// Leaves without calling ApplyChanges, so the category in slot 0 is not copied to the
        /// split. A sign that TagChanged already set on the split stays set.
        /// </summary>
        private void CancelBtn_OnClick(IControl _sender)
        {
            Navigate("SplitList");
        }
    }
}
#endregion
