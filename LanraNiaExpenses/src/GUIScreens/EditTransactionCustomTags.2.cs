/*
 * Lets the user choose which custom tags are attached to one transaction. The transaction is read
 * from the shared context when the screen is created. Init requests all custom tags, and BindTags
 * treats the first result as a root tag. It wraps each of the other results in a checkbox item
 * that starts checked when the transaction already has that tag. Clicks toggle these items. Apply
 * rewrites the transaction's custom tags from the checked items, and both apply and cancel put the
 * root back into the context before navigating back.
 */
using System;
using System.Collections;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens {
	
	public sealed class EditTransactionCustomTags : BaseScreen, IScreen 
    {
        public const string CUSTOM_TAGS_EDIT_SCREEN_ID = "EditTransactionCustomTags";

        ScrollList m_tagListCtrl;
        ITag m_root;

        TransactionEntry m_transaction;

        ControlBuilder m_builder;

        public EditTransactionCustomTags(IForm _form, IBusinessLogicProvider _business)
            : base(_form, _business)
        {
            // The transaction is taken from the context in the constructor, so it must be stored
            // there before this screen is created.
            m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
        }

        public string ID { get { return CUSTOM_TAGS_EDIT_SCREEN_ID; } }

        IBusinessControl CreateListItem(ControlConfig _config)
        {
            return m_builder.CreateTagCheckedButton(_config);
        }

        public void Construct(ScreenConfig _config, ControlBuilder _builder)
        {
            m_builder = _builder;

            ScrollList listCtrl = _builder.CreateScrollList
                                        (_config.GetControlConfig("filter_list"));
            listCtrl.CreateControls(_config.GetControlConfig("filter_entry")
                                                ,new ScrollList.CreateControl(CreateListItem));
            // Both events toggle the item, so a click on the row that is already selected flips it
            // again.
            listCtrl.OnSelectionChanged += new OnControlEvent(tagListCtrl_ItemClicked);
            listCtrl.OnSelectedClick += new OnControlEvent(tagListCtrl_ItemClicked);
            ChildControls.Add(listCtrl);
            m_tagListCtrl = listCtrl;

            ScrollButton btn = _builder.CreateScrollButton
                                            (_config.GetControlConfig("scroll_up"));
            btn.OnSmallChange += new OnControlEvent(listCtrl.OnSmallNegative);
            btn.OnBigChange += new OnControlEvent(listCtrl.OnBigNegative);
            ChildControls.Add(btn);

            btn = _builder.CreateScrollButton
                                            (_config.GetControlConfig("scroll_down"));
            btn.OnSmallChange += new OnControlEvent(listCtrl.OnSmallPositive);
            btn.OnBigChange += new OnControlEvent(listCtrl.OnBigPositive);
            ChildControls.Add(btn);

            LabelButton label = _builder.CreateNavButton(
											_config.GetControlConfig("apply")); 
            label.OnClick += new OnControlEvent(applyButtonClick);
            label.Label = GetLocalizedString("apply");
            ChildControls.Add(label);

            label = _builder.CreateNavButton(
											_config.GetControlConfig("cancel")); 
            label.OnClick += new OnControlEvent(cancelButtonClick);
            label.Label = GetLocalizedString("cancel");
            ChildControls.Add(label);

            label = _builder.CreateNavButton(
									_config.GetControlConfig("Add new")); 
            label.Label = GetLocalizedString("New Tag");
            label.OnClick += new OnControlEvent(NavigateAddTag);
            ChildControls.Add(label);

            SetTitle(GetLocalizedString("select entries"));
        }
        void NavigateAddTag(IControl _sender)
        {
            // The tag created by the business logic arrives as element 0 of the callback's
            // collection.
            m_businessLogic.CreateTag(new GetTagsResult(NavigateAddTagInternal));
        }
        void NavigateAddTagInternal(TagCollection _result)
        {
            if (m_disposed)
                return;

            // m_root is only set by BindTags, so if the tag list has not arrived yet, no
            // navigation happens.
            if (m_root == null)
                return;

            // EditTag receives the new tag to edit and the root as the selected tag.
            Context[CONTEXT_KEY_TAG_TO_EDIT] = _result[0];
            Context[CONTEXT_KEY_SELECTED_TAG] = m_root;
            Navigate("EditTag");
        }

        void tagListCtrl_ItemClicked(IControl _sender)
        {
            object o = m_tagListCtrl.SelectedObject;
            // After the check state flips, Invalidate redraws the list so the new mark shows.
            if (o is ICheckedObject) {
                CheckedContainer cc = (CheckedContainer)o;
                cc.Checked = !cc.Checked;
                m_tagListCtrl.Invalidate();
            }
        }
        void cancelButtonClick(IControl _sender)
        {
            Context[CONTEXT_KEY_SELECTED_TAG] = m_root;
            NavigateBack();
        }
        /// <summary>
        /// Clearing first and then adding only checked items removes any tag the user unchecked;
        /// the list holds CheckedContainer items because BindTags builds it that way.
        /// </summary>
        void applyButtonClick(IControl _sender)
        {
            m_transaction.ClearCustomTags();

            for (int i = 0; i < m_tagListCtrl.List.Count; i++) {
                CheckedContainer cc = (CheckedContainer)m_tagListCtrl.List[i];
                if (cc.Checked) {
                    m_transaction.AddCustomTag((ITag)cc.Object);
                }
            }

            Context[CONTEXT_KEY_SELECTED_TAG] = m_root;
            NavigateBack();
        }
        void BindTags(TagCollection _result)
        {
            if (m_disposed)
                return;

            // Element 0 is kept as the root and is not listed, so the loop starts at 1; for
            // example, four results give the root plus three checkbox rows.
            m_root = _result[0];

            ArrayList list = new ArrayList(_result.Count);
            for (int i = 1; i < _result.Count; i++)
                list.Add(new CheckedContainer(_result[i]
                            , m_transaction.CustomTags.Contains(_result[i])));

            m_tagListCtrl.List = list;
            m_tagListCtrl.Init(0);
        }
        public void Init()
        {
			// Only the CustomTags category is requested, so only those tags appear as choices.
			m_businessLogic.GetAllTags(new TagCategory[] { TagCategory.CustomTags }
										,new GetTagsResult(BindTags));
        }

        /// <summary>
        /// The screen holds nothing of its own that needs releasing.
        /// </summary>
        protected override void ScreenDispose(){}
	}
}
