/*
 * Shows a scrollable checklist of tags or currencies taken from the screen context and, on apply,
 * writes the IDs of the checked entries into a shared ID list before navigating back. The
 * constructor reads that ID list from the context parameter. Construct then builds the list, the
 * scroll buttons and the apply and cancel buttons. Init fills the list from whatever collection
 * sits under the tag-collection context key, and an entry starts checked when its ID is already in
 * the list. Subclasses can add controls through ConstructHook and change where the result goes by
 * overriding Apply.
 */
using System;
using System.Collections;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	public class CheckListIDsScreen : BaseScreen, IScreen
	{
		public const string CHECKLIST_EDIT_SCREEN_ID = "CheckedTagList";
	
		private ScrollList m_tagListCtrl;

		/// <summary>
		/// applyButtonClick clears and refills this same ArrayList object rather than creating a
		/// new one, so any holder of the reference sees the new IDs.
		/// </summary>
		protected ArrayList m_filterListIDs;

		private ControlBuilder m_builder;

		public CheckListIDsScreen(IForm _form, IBusinessLogicProvider _business): 
			base(_form, _business)
		{
			// The as cast leaves the field null when the parameter is missing or is not an
			// ArrayList. FilterCustomScreen replaces the value right after this constructor runs.
			m_filterListIDs = Context[CONTEXT_KEY_PARAMETER] as ArrayList;
		}

		#region IScreen Members

		/// <summary>
		/// Virtual so that subclasses such as FilterCustomScreen can report their own screen ID.
		/// </summary>
		public virtual string ID
		{
			get {return CHECKLIST_EDIT_SCREEN_ID;}
		}

		/// <summary>
		/// Row factory handed to ScrollList.CreateControls; every row control is a tag checked
		/// button made by the stored builder.
		/// </summary>
		private IBusinessControl CreateListItem(ControlConfig _config)
		{
			return m_builder.CreateTagCheckedButton(_config);
		}

		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			// CreateListItem reads m_builder, so the builder is stored before the list is asked to
			// create its row controls.
			this.m_builder=_builder;

			ScrollList scrollList = _builder.CreateScrollList(_config.GetControlConfig("filter_list"));
			scrollList.CreateControls(_config.GetControlConfig("filter_entry"), new ScrollList.CreateControl(CreateListItem));
			// Both a change of selection and a click on the already selected row go to the same
			// toggle handler, so either gesture flips the entry.
			scrollList.OnSelectionChanged += new OnControlEvent(this.tagListCtrl_ItemClicked);
			scrollList.OnSelectedClick += new OnControlEvent(this.tagListCtrl_ItemClicked);
			this.ChildControls.Add(scrollList);
			this.m_tagListCtrl = scrollList;

			ScrollButton btn = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			// The up button is wired to the negative scroll handlers and the down button to the
			// positive ones, each with a small and a big step.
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

			this.SetTitle(GetLocalizedString("select entries"));

			// Called last, so any controls a subclass adds come after the base controls in
			// ChildControls.
			ConstructHook(_config, _builder);
		}

		protected virtual void ConstructHook(ScreenConfig _config, ControlBuilder _builder)
		{
		}
		
		/// <summary>
		/// Flips the checked state of the selected entry. When that entry wraps a tag, the new
		/// state is copied to every entry whose tag reports the toggled tag as a parent.
		/// </summary>
		private void tagListCtrl_ItemClicked(IControl _sender)
		{
			object selObj = this.m_tagListCtrl.SelectedObject;
			
			if (selObj is ICheckedObject)
			{
				CheckedContainer obj = (CheckedContainer)selObj;
				obj.Checked = !obj.Checked;

				if (obj.Object is ITag)
				{
					ITag tag = (ITag)obj.Object;

					for(int i=0; i<m_tagListCtrl.List.Count; i++)
					{
						// Entries that do not wrap a tag, such as currencies, give null here and
						// are skipped.
						ITag child = ((CheckedContainer)m_tagListCtrl.List[i]).Object as ITag;
						if (child!=null && child.HasParent(tag))
						{
							((CheckedContainer)m_tagListCtrl.List[i]).Checked = obj.Checked;
						}
					}
				}

				// Redraws the list so the changed check marks show.
				this.m_tagListCtrl.Invalidate();
			}			
		}
		
		private void cancelButtonClick(IControl _sender)
		{
			NavigateBack();
		}

		private void applyButtonClick(IControl _sender)
		{
			this.m_filterListIDs.Clear();

			for(int i=0; i<m_tagListCtrl.List.Count; i++)
			{
				CheckedContainer obj=(CheckedContainer)this.m_tagListCtrl.List[i];
				if (obj.Checked)
				{
		
					// Only checked entries are added, in list order. With entries 3, 5 and 9 where
					// 3 and 9 are checked, the list becomes [3, 9].
					this.m_filterListIDs.Add(((IDObject)obj.Object).ID);
				}
			}

			Apply();
		}

		/// <summary>
		/// The base version publishes the list under the result key. FilterCustomScreen overrides
		/// this to write the IDs into its filter instead.
		/// </summary>
		protected virtual void Apply()
		{
			this.Context[CONTEXT_KEY_RESULT]=m_filterListIDs;
			NavigateBack();
		}

		private void FillEditList(ArrayList _idObjects)
		{
			ArrayList viewList = new ArrayList(_idObjects.Count + 1);
			
			for(int i=0; i<_idObjects.Count; i++)
			{
				// An entry starts checked exactly when its ID is already in m_filterListIDs. If
				// that list holds 4 and 7, only the entries with IDs 4 and 7 start checked.
				viewList.Add(new CheckedContainer(_idObjects[i],m_filterListIDs.Contains(((IDObject)_idObjects[i]).ID)));
			}
			
			this.m_tagListCtrl.List = viewList;			
			m_tagListCtrl.Init(0);			
		}
		
		private void BindTags(TagCollection _result)
		{			
			ArrayList viewList = _result.AsArray;

			// For counterparty tags, the root tag is put first in the list so it can be selected
			// too. FilterItemCounterpartyList shows "Payee: blank" when the root ID is the only
			// one chosen.
			if (_result.Count>0 && _result[0].Root.Category ==  TagCategory.Counterparty)
			{
				viewList.Insert(0,_result[0].Root);
			}

			FillEditList(viewList);
		}

		private void BindCurrencies(CurrencyCollection _result)
		{			
			FillEditList(_result.AsArray);
		}

		#endregion

		#region IScreen Members

        /// <summary>
        /// Picks the binding from the runtime type of the context value. If it is neither
        /// collection type, the list stays unfilled.
        /// </summary>
        public void Init()
		{			
			object obj=this.Context[CONTEXT_KEY_TAG_COLLECTION];
			
			if (obj is TagCollection)
			{
				BindTags((TagCollection)obj);
			}
			else if( obj is CurrencyCollection)
			{
				BindCurrencies((CurrencyCollection)obj);
			}
			
			// The key is cleared after binding, so the collection is used only once.
			Context[CONTEXT_KEY_TAG_COLLECTION]=null;
		}
		
		protected override void ScreenDispose()		
		{
			// Drops the ID list parameter from the context when the screen is disposed.
			Context[CONTEXT_KEY_PARAMETER] = null;			
		}
		#endregion
	}
}
