/*
 * Adapts the checklist screen to a transaction filter's custom tags. The ID list is the filter's
 * CustomIDs. An extra clause button switches the filter between needing at least one selected tag
 * and excluding all of them. Apply writes the IDs into the filter instead of the context result.
 */
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
	public class FilterCustomScreen : CheckListIDsScreen
	{
		public const string FILTER_CUSTOM_SCREEN_ID = "CheckedCustomList";


        private ITransactionFilter m_filter;
		LabelButton m_clauseBtn;

		public FilterCustomScreen(IForm _form, IBusinessLogicProvider _business): 
			base(_form, _business)
		{
			m_filter = (ITransactionFilter)Context[CONTEXT_KEY_OBJECT_TO_EDIT];
			// Replaces the list set by the base constructor, so the base Clear and Add calls work
			// on the filter's own CustomIDs list.
			m_filterListIDs = m_filter.CustomIDs;

		}

		#region IScreen Members

		public override string ID
		{
			get {return FILTER_CUSTOM_SCREEN_ID;}
		}

		protected override void ConstructHook(ScreenConfig _config, ControlBuilder _builder)
		{
			m_clauseBtn = _builder.CreateNavButton(_config.GetControlConfig("clause"));
			m_clauseBtn.OnClick += new OnControlEvent(this.ChangeClause);
			ChildControls.Add(m_clauseBtn);

			// Sets the label at once so it matches the filter's current clause before any click.
			BindClauseBtn();
		}

		private void BindClauseBtn()
		{
			if (m_filter.CustomTagsClause)
			{
				m_clauseBtn.Label = GetLocalizedString("HAS at least ONE of selected:");
			}
			else
			{
				m_clauseBtn.Label = GetLocalizedString("does NOT have ANY of selected:");
			}
		}

		private void ChangeClause(IControl _sender)
		{
			// The clause is changed on the filter as soon as the button is clicked; cancel does
			// not restore it.
			m_filter.CustomTagsClause = !m_filter.CustomTagsClause;
			BindClauseBtn();
		}

		protected override void Apply()
		{
			// Assigns the refilled list back through the CustomIDs property and, unlike the base
			// Apply, does not set the context result.
			m_filter.CustomIDs=m_filterListIDs;
			NavigateBack();
		}

		#endregion
	}
}
