/*
 * Shows a scrollable check list of tags or currencies and hands back the IDs of the checked
 * entries. The constructor takes the already selected IDs from the context parameter entry, and
 * Construct builds the list, scroll buttons and apply/cancel buttons. Init then reads the
 * collection left under the tag-collection context key and wraps each object in a
 * CheckedContainer, pre-checked when its ID is already in that list. Apply rewrites that same list
 * object from the checked rows, stores it as the context result and navigates back; cancel
 * navigates back and leaves it unchanged.
 */
using System;
using System.Collections;

using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class CheckListIDsScreen : BaseScreen, IScreen
	{
		public const string CHECKLIST_EDIT_SCREEN_ID = "CheckedTagList";
		private ScrollList m_tagListCtrl;
		/// <summary>
		/// The list object found in the context parameter entry; it is read on entry and later
		/// cleared and refilled in place by apply.
		/// </summary>
		private ArrayList m_filterListIDs;
		private ControlBuilder m_builder;

		public CheckListIDsScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
		{
			m_filterListIDs = (ArrayList)Context[CONTEXT_KEY_PARAMETER];
		}//constructor

		public string ID
		{
			get { return CHECKLIST_EDIT_SCREEN_ID; }
		}//ID

		private IBusinessControl CreateListItem(ControlConfig _config)
		{
			return  m_builder.CreateTagCheckedButton(_config);
		}//CreateListItem

		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;
			// CreateControls calls CreateListItem, which uses m_builder, so m_builder must be
			// assigned before this point.
			ScrollList tagListCtrl = _builder.CreateScrollList(_config.GetControlConfig("filter_list"));
			tagListCtrl.CreateControls(_config.GetControlConfig("filter_entry"), 
				new ScrollList.CreateControl(CreateListItem));
			// Both events toggle, so tapping the already selected row again flips its check state
			// each time.
			tagListCtrl.OnSelectionChanged  +=new OnControlEvent(tagListCtrl_ItemClicked);
			tagListCtrl.OnSelectedClick  +=new OnControlEvent(tagListCtrl_ItemClicked);
			ChildControls.Add(tagListCtrl);
			this.m_tagListCtrl = tagListCtrl;
			ScrollButton upButton = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			upButton.OnSmallChange +=new OnControlEvent(tagListCtrl.OnSmallNegative);
			upButton.OnBigChange +=new OnControlEvent(tagListCtrl.OnBigNegative);
			ChildControls.Add(upButton);
			ScrollButton downButton = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			downButton.OnSmallChange +=new OnControlEvent(tagListCtrl.OnSmallPositive);
			downButton.OnBigChange +=new OnControlEvent(tagListCtrl.OnBigPositive);
			ChildControls.Add(downButton);

			LabelButton applyButton = _builder.CreateNavButton(_config.GetControlConfig("apply"));
			applyButton.OnClick +=new OnControlEvent(applyButtonClick);
			applyButton.Label = GetLocalizedString("apply");
			ChildControls.Add(applyButton);
			LabelButton cancelButton = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			cancelButton.OnClick +=new OnControlEvent(cancelButtonClick);
			cancelButton.Label = GetLocalizedString("cancel");
			ChildControls.Add(cancelButton);
			SetTitle(GetLocalizedString("select entries"));
		}//Construct

		#region Actions
		private void tagListCtrl_ItemClicked(IControl _sender)
		{

			object selectedItem = m_tagListCtrl.SelectedObject;
			if(selectedItem is ICheckedObject)
			{
				CheckedContainer checkedObject = selectedItem as CheckedContainer;
				// Checking or unchecking a tag cascades to every listed tag for which HasParent
				// returns true; e.g. unchecking a root that has two descendants in the list
				// unchecks all three, and a descendant can then be toggled on its own.
				checkedObject.Checked = !checkedObject.Checked;
				ITag selectedTag = checkedObject.Object as ITag;
				if(selectedTag != null)
				{
					for(int i = 0; i < m_tagListCtrl.List.Count; i++)
					{
						ITag tag = (m_tagListCtrl.List[i] as CheckedContainer).Object as ITag;
						if(tag != null && tag.HasParent(selectedTag))
							(m_tagListCtrl.List[i] as CheckedContainer).Checked = checkedObject.Checked;
					}//for
				}//if
				m_tagListCtrl.Invalidate();
			}//if
		}//tagListCtrl_ItemClicked

		private void cancelButtonClick(IControl _sender)
		{
			NavigateBack();
		}//cancelButtonClick

		private void applyButtonClick(IControl _sender)
		{
			// Rebuilt from scratch in list order, so unchecking everything yields an empty list
			// rather than the old selection.
			m_filterListIDs.Clear();
			for(int i = 0; i < m_tagListCtrl.List.Count; i++)
			{
				CheckedContainer checkedObject = ((CheckedContainer)m_tagListCtrl.List[i]);
				if(checkedObject.Checked)
				{
					// Each row's wrapped object must be an IDObject for its ID to be read.
					m_filterListIDs.Add(((IDObject)checkedObject.Object).ID);
				}//if
			}//for
			Context[CONTEXT_KEY_RESULT] = m_filterListIDs;
			NavigateBack();
		}//applyButtonClick

		private void FillEditList(ArrayList _idObjects)
		{
			ArrayList values = new ArrayList(_idObjects.Count + 1);
			for(int i = 0; i < _idObjects.Count; i++)
				values.Add(new CheckedContainer(_idObjects[i], m_filterListIDs.Contains(((IDObject)_idObjects[i]).ID)));
			m_tagListCtrl.List = values;
			m_tagListCtrl.Init(0);
		}//FillEditList

		private void BindTags(TagCollection _result)
		{
			ArrayList tags = _result.AsArray;
			//Insert root as first object, if needed
			if(_result.Count > 0 
				&& (_result[0].Root.Category == TagCategory.Counterparty 
				|| _result[0].Root.Category == TagCategory.Account))
				tags.Insert(0, _result[0].Root);
			FillEditList(tags);
		}//BindTags

		private void BindCurrencies(CurrencyCollection _result)
		{
			FillEditList(_result.AsArray);
		}//BindCurrencies

		public void Init()
		{
			// Any other value, including null, leaves the list unbound; the key is cleared
			// afterwards so a later Init does not rebind the same collection.
			object result = Context[CONTEXT_KEY_TAG_COLLECTION];
			if(result is TagCollection)
				BindTags((TagCollection) result);
			else if(result is CurrencyCollection)
				BindCurrencies((CurrencyCollection) result);
			Context[CONTEXT_KEY_TAG_COLLECTION] = null;
		}//Init
		#endregion

		protected override void ScreenDispose()
		{
			// Drops the incoming ID list so the next screen does not read it as its parameter.
			Context[CONTEXT_KEY_PARAMETER] = null;
		}//ScreenDispose
	}//CheckListIDsScreen

	
}//LanraNia.Expenses.GUIScreens
