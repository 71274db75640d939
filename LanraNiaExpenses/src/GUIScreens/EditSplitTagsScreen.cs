/*
 * Lets the user pick the income/expense tag and an optional custom tag for one split of a
 * transaction, using state shared through Context. The split is read from Context when the screen
 * is built. m_categoryList feeds the category scroll list: slot 0 holds the income/expense tag and
 * slot 1 holds a custom tag. Choosing a category asks the business logic for matching tags, and
 * its callback refills the tag list. Choosing a tag updates the category list and, for income or
 * expense tags, the sign of the sum. Saving copies slot 0 back into the split, converts currency
 * if needed, stores the split into the parent transaction from Context and returns to the split
 * list. Construct must run before Init, because Init uses the scroll lists and the sum button that
 * Construct creates.
 */
namespace LanraNia.Expenses.GUIScreens
{
    using System.Collections;
    using LanraNia.Expenses.Core;
    using LanraNia.Expenses.GUIEngine;
    using LanraNia.Expenses.GUIEngine.Controls;
    using LanraNia.Expenses.Storage;

    public sealed class EditSplitTagsScreen : BaseScreen, IScreen
    {
        #region Public members

        public const string EDIT_SPLIT_TAGS_SCREEN_ID = "EditSplitTags";

        #endregion // Public members

        #region Private members

        #region Variables

        /// <summary>
        /// The split being edited, taken from Context in the constructor; it reaches the parent
        /// transaction only through SaveSplit on save.
        /// </summary>
        private TransactionEntry m_transaction;
        private ControlBuilder m_builder;
        /// <summary>
        /// Slot 0 is seeded by the constructor and holds the income/expense tag; slot 1 appears
        /// once a custom tag is chosen. UpdateCategorySelection only overwrites slot 1 or appends
        /// it when it is missing, so the list holds at most two entries.
        /// </summary>
        private ArrayList m_categoryList;
        /// <summary>
        /// Replaced wholesale by each FillTags callback.
        /// </summary>
        private ArrayList m_tagList;

        private ScrollList m_tagScrollList;
        private ScrollList m_categoryScrollList;
        private LabelButton m_addNewBtn;
        private LabelButton m_sumBtn;

        #endregion // Variables

        #region Methods

        /// <summary>
        /// Only slot 0 is copied back onto the split. Every path that leaves the screen through the
        /// add, sum or save buttons calls this first.
        /// </summary>
        private void ApplyChanges()
        {
            m_transaction.IncomeExpenseTag = (ITag)m_categoryList[0];
        }

        /// <summary>
        /// Callback for GetAllTags, which can complete after the screen is gone, hence the
        /// m_disposed check. The tag scroll list is null if Construct has not run yet, and then
        /// only m_tagList is stored.
        /// </summary>
        private void FillTags(TagCollection _coll)
        {
            if (m_disposed)
                return;

            m_tagList = _coll.AsArray;

            if (m_tagScrollList != null)
            {
                m_tagScrollList.List = m_tagList;
                m_tagScrollList.Init(0);
            }
        }

        /// <summary>
        /// A null tag leaves the label unchanged; for a tag whose root is named Food the label
        /// reads the localized "New" followed by " Food".
        /// </summary>
        private void SetAddNewLabel(ITag _selected)
        {
            if (_selected != null)
                m_addNewBtn.Label = GetLocalizedString("New")+" "+_selected.Root.Name;
        }


        /// <summary>
        /// Income and Expense tags request both categories, so one list can switch a split between
        /// income and expense. Any other category requests only its own tags, and a null tag
        /// requests nothing.
        /// </summary>
        private void FillTags(ITag _selected)
        {
            if (_selected != null)
            {
                SetAddNewLabel(_selected);

                if (_selected.Category == TagCategory.Expense || _selected.Category == TagCategory.Income)
                    m_businessLogic.GetAllTags(new TagCategory[] { TagCategory.Income, TagCategory.Expense }, new GetTagsResult(this.FillTags));
                else
                    m_businessLogic.GetAllTags(_selected.Category, new GetTagsResult(this.FillTags));
            }
        }

        #endregion // Methods

        #region Events

        #endregion // Events

        #endregion // Private members

        #region Public properties  & Methods

        #region IScreen Methods

        public EditSplitTagsScreen(IForm _form, IBusinessLogicProvider _business)
            : base(_form, _business)
        {
            // Context must already hold the split under this key, put there by the screen that
            // navigated here.
            m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION_SPLIT];

            m_categoryList = new ArrayList();
            // Seeding slot 0 lets ApplyChanges and the null branch of UpdateCategorySelection
            // index [0] safely.
            m_categoryList.Add(m_transaction.IncomeExpenseTag);
        }

        public string ID
        {
            get
            {
                return EDIT_SPLIT_TAGS_SCREEN_ID;
            }
        }

        private IBusinessControl CreateCategoryListItem(ControlConfig _config)
        {
            // Category entries are sticky and always drawn selected, so the chosen tags stay
            // highlighted while the tag list changes.
            LabelButton btn = m_builder.CreateFuncButton(_config);
            btn.Sticky = true;
            btn.AlwaysSelected = true;
            return btn;
        }

        private IBusinessControl CreateTagListItem(ControlConfig _config)
        {
            return m_builder.CreateTagItemButton(_config);
        }

        public void Construct(ScreenConfig _config, ControlBuilder _builder)
        {
            m_builder = _builder;

            LabelButton labBtn = _builder.CreateNavButton(_config.GetControlConfig(CONTEXT_KEY_TRANSACTION));
            labBtn.Label = GetLocalizedString("Save split");
            labBtn.OnClick += new OnControlEvent(this.SaveTransaction);
            this.ChildControls.Add(labBtn);

            LabelButton cancelBtn = _builder.CreateNavButton(_config.GetControlConfig("X"));
            cancelBtn.Label = "X";
            cancelBtn.OnClick += new OnControlEvent(this.CancelBtn_OnClick);
            this.ChildControls.Add(cancelBtn);

            m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
            m_addNewBtn.OnClick += new OnControlEvent(this.NavigateAddTag);
            this.ChildControls.Add(m_addNewBtn);
            
            m_sumBtn = _builder.CreateNavButton(_config.GetControlConfig("transaction_sum"));
            m_sumBtn.OnClick += new OnControlEvent(this.NavigateEditSum);
            this.ChildControls.Add(m_sumBtn);

            // Changing the selected category reloads the tag list; clicking the entry that is
            // already selected runs CategoryRemove instead.
            ScrollList list = _builder.CreateScrollList(_config.GetControlConfig("category_list"));
            ControlConfig config = _config.GetControlConfig("category_entry");
            list.CreateControls(config, new ScrollList.CreateControl(this.CreateCategoryListItem));
            list.ScrollPositive = _builder.CreateScrollButton(_config.GetControlConfig("category_scroll_down"));
            list.ScrollNegative = _builder.CreateScrollButton(_config.GetControlConfig("category_scroll_up"));
            list.OnSelectionChanged += new OnControlEvent(this.CategoryChanged);
            list.OnSelectedClick += new OnControlEvent(this.CategoryRemove);
            this.ChildControls.Add(list);
            m_categoryScrollList = list;

            list = _builder.CreateScrollList(_config.GetControlConfig("tag_list"));
            config = _config.GetControlConfig(CONTEXT_KEY_SELECTED_TAG);
            list.CreateControls(config,new ScrollList.CreateControl( this.CreateTagListItem) );
            list.ScrollPositive = _builder.CreateScrollButton(_config.GetControlConfig("tag_scroll_down"));
            list.ScrollNegative = _builder.CreateScrollButton(_config.GetControlConfig("tag_scroll_up"));
            list.OnSelectionChanged += new OnControlEvent(this.TagChanged);
            this.ChildControls.Add(list);
            m_tagScrollList = list;

            SetTitle(GetLocalizedString("edit split"));
        }

        /// <summary>
        /// Clicking the selected category moves it up to its parent, which replaces the slot for
        /// the parent's category and is also selected in the tag list. A tag with no parent is left
        /// unchanged.
        /// </summary>
        private void CategoryRemove(IControl _sender)
        {
            ITag tag = ((ScrollList)_sender).SelectedObject as ITag;
            if (tag != null && tag.Parent != null)
            {
                UpdateCategorySelection(tag.Parent);
                m_tagScrollList.SelectedObject = tag.Parent;
            }
        }

        /// <summary>
        /// The selected tag in Context may be null, which falls back to slot 0. Tags are then
        /// loaded for whichever category ended up selected.
        /// </summary>
        public void Init()
        {
            ITag selectedTag = (ITag)Context[CONTEXT_KEY_SELECTED_TAG];
            this.UpdateCategorySelection(selectedTag);
            this.FillTags((ITag)m_categoryScrollList.SelectedObject);
            m_sumBtn.Label = m_transaction.SumToString();
        }

        /// <summary>
        /// Example: starting from [Food], a custom tag T gives [Food, T], a further custom tag U
        /// gives [Food, U], and an Income tag Salary gives [Salary, U]. Tags of other categories
        /// leave the list as it is, but they are still set as the selection and the add-new label.
        /// </summary>
        private void UpdateCategorySelection(ITag _selected)
        {
            if (_selected == null)
            {
                m_categoryScrollList.List = m_categoryList;
                m_categoryScrollList.SelectedObject = m_categoryList[0];
                return;
            }

            switch (_selected.Category)
            {
                case TagCategory.Custom:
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
            this.SetAddNewLabel(_selected);
        }

        private void CategoryChanged(IControl _sender)
        {
            ITag selected = m_categoryScrollList.SelectedObject as ITag;
            if (selected != null)
                this.FillTags(selected);
        }

        /// <summary>
        /// Tag creation is asynchronous, so navigation continues in NavigateAddTagInternal.
        /// </summary>
        private void NavigateAddTag(IControl _sender)
        {
            this.ApplyChanges();
            m_businessLogic.CreateTag(new GetTagsResult(this.NavigateAddTagInternal));
        }

        /// <summary>
        /// _result[0] is passed to EditTag as the tag to edit, and the selected category as its
        /// context. Without a selected category nothing happens.
        /// </summary>
        private void NavigateAddTagInternal(TagCollection _result)
        {
            if (m_disposed)
                return;

            ITag selectedRoot = m_categoryScrollList.SelectedObject as ITag;
            if(selectedRoot != null)
            {
                Context[CONTEXT_KEY_TAG_TO_EDIT] = _result[0];
                Context[CONTEXT_KEY_SELECTED_TAG] = selectedRoot;
                Navigate("EditTag");
            }
        }

        private void NavigateEditSum(IControl _sender)
        {
            this.ApplyChanges();
            Navigate("EditSplitSum");
        }

        #endregion // IScreen methods

        #region Events

        #region BaseScreen overrides

        protected override void ScreenDispose()
        {
        }

        #endregion // BaseScreen overrides

        /// <summary>
        /// Only Income and Expense tags carry a sign; its value is applied to the split's sum and
        /// the sum label is redrawn.
        /// </summary>
        private void TagChanged(IControl _sender)
        {
            ITag tag = ((ScrollList)_sender).SelectedObject as ITag;

            if (tag != null)
            {
                if (tag.Category == TagCategory.Income || tag.Category == TagCategory.Expense)
                {
                    m_transaction.SetSumSign(tag.Sign);
                    m_sumBtn.Label = m_transaction.SumToString();
                }

                this.UpdateCategorySelection(tag);
            }
        }

        /// <summary>
        /// When conversion is needed, saving waits for ApplyRatesResult; the return prevents saving
        /// twice.
        /// </summary>
        private void SaveTransaction(IControl _sender)
        {
            this.ApplyChanges();

            if (m_transaction.NeedsCurrencyConversion())
            {
                m_businessLogic.ApplyCurrencyRatesToTransaction(m_transaction, new TransactionApplyRatesResult(this.ApplyRatesResult));
                return;
            }

            TransactionEntry trans = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
            trans.SaveSplit(m_transaction);
            Navigate("SplitList");
        }

        private void ApplyRatesResult(string _errorMessage, TransactionEntry _entry, ApplyRateResult _changedSum)
        {
            if (m_disposed)
                return;

            // Null means no error and saves the split; an empty string ends silently; any other text
            // is a key localized before it is shown.
            if (_errorMessage != null)
            {
                if (_errorMessage == string.Empty)
                    return;
                else
                    ShowError(GetLocalizedString(_errorMessage));
            }
            else
            {
                // Same steps as the direct save in SaveTransaction, reached only after the rates
                // were applied without error.
                TransactionEntry trans = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
                trans.SaveSplit(m_transaction);
                Navigate("SplitList");
            }
        }

        private void CancelBtn_OnClick(IControl _sender)
        {
            Navigate("SplitList");
        }

        #endregion // Events

        #endregion // Public properties & methods
    }
}
