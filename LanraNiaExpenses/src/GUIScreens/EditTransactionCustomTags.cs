/*
 * Lets the user choose which custom tags are attached to the transaction taken from the context.
 * Init requests all Custom tags from the business logic with BindTags as the callback. The first
 * result is kept as the root, and the rest become checkable rows that start checked when the
 * transaction already carries them. Apply replaces the transaction's custom tags with the checked
 * ones. Both apply and cancel put the root back under the selected-tag key before navigating back.
 * A New Tag button asks the business logic to create a tag and then opens the EditTag screen for
 * it.
 */
using System;
using System.Collections;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class EditTransactionCustomTags : BaseScreen, IScreen
	{
		public const string CUSTOM_TAGS_EDIT_SCREEN_ID = "EditTransactionCustomTags";
	
		private ScrollList m_tagListCtrl;
		private TransactionEntry m_transaction;
		private ControlBuilder m_builder;
		/// <summary>
		/// Stays null until BindTags has run. Until then, NavigateAddTagInternal does nothing.
		/// </summary>
		private ITag m_root=null;

		public EditTransactionCustomTags(IForm _form, IBusinessLogicProvider _business): 
			base(_form, _business)
		{
			// A direct cast, so a context value of another type throws here instead of leaving the
			// field null.
			m_transaction=(TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
		}

		#region IScreen Members

		public string ID
		{
			get {return CUSTOM_TAGS_EDIT_SCREEN_ID;}
		}

		private IBusinessControl CreateListItem(ControlConfig _config)
		{
            return m_builder.CreateTagCheckedButton(_config); 
		}

		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			this.m_builder=_builder;

			ScrollList scrollList = _builder.CreateScrollList(_config.GetControlConfig("filter_list"));
			scrollList.CreateControls(_config.GetControlConfig("filter_entry"), new ScrollList.CreateControl(CreateListItem));
			scrollList.OnSelectionChanged += new OnControlEvent(this.tagListCtrl_ItemClicked);
			scrollList.OnSelectedClick += new OnControlEvent(this.tagListCtrl_ItemClicked);
			this.ChildControls.Add(scrollList);
			this.m_tagListCtrl = scrollList;

			ScrollButton btn = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			btn.OnSmallChange += new OnControlEvent(scrollList.OnSmallNegative);
			btn.OnBigChange += new OnControlEvent(scrollList.OnBigNegative);
			this.ChildControls.Add(btn);
						
			ScrollButton btn1 = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			btn1.OnSmallChange += new OnControlEvent(scrollList.OnSmallPositive);
			btn1.OnBigChange += new OnControlEvent(scrollList.OnBigPositive);
			this.ChildControls.Add(btn1);	
			
			LabelButton applyButton = _builder.CreateNavButton(_config.GetControlConfig("apply"));
			applyButton.OnClick += new OnControlEvent(this.applyButtonClick);
			applyButton.Label = GetLocalizedString("apply");	
			ChildControls.Add(applyButton);

			LabelButton cancelButton = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			cancelButton.OnClick += new OnControlEvent(this.cancelButtonClick);
			cancelButton.Label = GetLocalizedString("cancel");	
			ChildControls.Add(cancelButton);

			// Looked up under the config key "Add new", with the localized label "New Tag".
			LabelButton newTagButton = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
			newTagButton.Label = GetLocalizedString("New Tag");
			newTagButton.OnClick+=new OnControlEvent(NavigateAddTag);
			ChildControls.Add(newTagButton);

			this.SetTitle(GetLocalizedString("select entries"));
		}

		private void NavigateAddTag(IControl _sender)
		{
			// Tag creation reports back through a callback. The navigation itself happens in
			// NavigateAddTagInternal.
			m_businessLogic.CreateTag(new GetTagsResult(NavigateAddTagInternal));
		}

		private void NavigateAddTagInternal(TagCollection _result)
		{
			// The callback may arrive after the screen has been disposed, and in that case it is
			// ignored. It is also ignored before the root is known, because the root must be
			// passed as the selected tag.
			if (m_disposed) return;

			if (m_root==null) return;
			
			// The first tag in the creation result becomes the tag to edit on the EditTag screen.
			Context[CONTEXT_KEY_TAG_TO_EDIT]=_result[0];
			Context[CONTEXT_KEY_SELECTED_TAG]=m_root;
			Navigate("EditTag");
		}

		private void tagListCtrl_ItemClicked(IControl _sender)
		{
			object selObj = this.m_tagListCtrl.SelectedObject;
			
			if (selObj is ICheckedObject)
			{
				CheckedContainer obj = (CheckedContainer)selObj;
				// Unlike CheckListIDsScreen, toggling here changes only the clicked entry, with no
				// cascade to child tags.
				obj.Checked = !obj.Checked;

				this.m_tagListCtrl.Invalidate();
			}			
		}
		
		private void cancelButtonClick(IControl _sender)
		{
			Context[CONTEXT_KEY_SELECTED_TAG]=m_root;
			NavigateBack();
		}

		private void applyButtonClick(IControl _sender)
		{	
			// The transaction's custom tags are cleared first and rebuilt from the checked rows in
			// list order, so unchecked tags are removed.
			m_transaction.ClearCustomTags();

			for(int i=0; i<m_tagListCtrl.List.Count; i++)
			{
				CheckedContainer obj=(CheckedContainer)this.m_tagListCtrl.List[i];
				if (obj.Checked)
				{
					m_transaction.AddCustomTag((ITag)obj.Object);
				}
			}	

			Context[CONTEXT_KEY_SELECTED_TAG]=m_root;
			NavigateBack();
		}
		
		/// <summary>
		/// Index 0 of the result is taken as the root and is not listed. The loop starts at 1, so a
		/// result of [root, A, B] gives two rows, A and B.
		/// </summary>
		private void BindTags(TagCollection _result)
		{
			if (m_disposed) return;

			m_root=_result[0];
			ArrayList viewList = new ArrayList(_result.Count);
			
			for(int i=1; i<_result.Count; i++)
			{				
				// A row starts checked when the transaction's CustomTags already contain that tag
				// object.
				viewList.Add(new CheckedContainer(_result[i],m_transaction.CustomTags.Contains(_result[i])));
			}

			this.m_tagListCtrl.List = viewList;			
			m_tagListCtrl.Init(0);			
		}

		public void Init()
		{
			// Only the Custom category is requested. Rows appear once BindTags is called back.
			m_businessLogic.GetAllTags(new TagCategory[]{TagCategory.Custom}, new GetTagsResult(BindTags));
		}
		#endregion

		/// <summary>
		/// No context keys are cleared; the root is written back by the apply and cancel handlers
		/// instead.
		/// </summary>
		protected override void ScreenDispose()		
		{
		}
	}
}
