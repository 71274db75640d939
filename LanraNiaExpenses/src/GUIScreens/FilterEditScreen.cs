/*
 * Edits a TransactionListFilter as a scroll list of rows, one per criterion, where choosing a row
 * opens an editor screen for that value. A row's DoAction writes the current value and its own
 * class name into the shared Context and navigates away. When the screen is initialised again,
 * ApplyPopupResult matches that class name and copies the returned value into the filter, then
 * BindFilter rebuilds the rows from it. List criteria first fetch tags or currencies through the
 * business logic, and the reply continues in EditIDsList or EditCustomList. Apply saves the filter
 * asynchronously and navigates once the save completes, while X drops the edited filter from the
 * Context and goes back.
 */
using System;
using System.Collections;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
	/// <summary>
	/// Unset criteria are marked by sentinels rather than nulls: DateTime.MinValue for the start
	/// date, DateTime.MaxValue for the end date, -1 for either amount, and an empty ID list for
	/// "any".
	/// </summary>
	public sealed class FilterEditScreen : BaseScreen, IScreen
	{
        /// <summary>
        /// Row for the filter name; like most rows it reads the filter by casting ActiveScreen, so
        /// it only works while a FilterEditScreen is the active screen.
        /// </summary>
        private class FilterItemName : IActionObjet, ICheckedObject
        {
            public void DoAction()
            {
                // The current name becomes the editor's starting value.
                ActiveScreen.Context["popup_parameter"] = ((FilterEditScreen)ActiveScreen).m_filter.Name;
                // The class name is the routing key: it equals the "FilterItemName" case label in
                // ApplyPopupResult, so renaming the class breaks the return path.
                ActiveScreen.Context["popup_result_callback"] = this.GetType().Name;
                ActiveScreen.Navigate("EditName", ActiveScreen.GetLocalizedString("filter name"));
            }

            /// <summary>
            /// A name is never shown as checked, and assignments from the list are ignored.
            /// </summary>
            public bool Checked
            {
                get { return false; }
                set { }
            }

            public override string ToString()
            {
                // An empty name shows a prompt instead of the "Filter name: " label.
                if (((FilterEditScreen)ActiveScreen).m_filter.Name == string.Empty)
                {
                    return ActiveScreen.GetLocalizedString("set filter name");
                }
                else
                {
                    return ActiveScreen.GetLocalizedString("Filter name: ") + ((FilterEditScreen)ActiveScreen).m_filter.Name;
                }
            }
        }

        private class FilterItemNotes : IActionObjet, ICheckedObject
        {
            public void DoAction()
            {
                ActiveScreen.Context["popup_parameter"] = ((FilterEditScreen)ActiveScreen).m_filter.NotesContains;
                // Routed back through the "FilterItemNotes" case, which stores the edited text in
                // NotesContains.
                ActiveScreen.Context["popup_result_callback"] = this.GetType().Name;
                ActiveScreen.Navigate("EditName", ActiveScreen.GetLocalizedString("text in notes"));
            }

            public bool Checked
            {
                get { return false; }
                set { }
            }

            public override string ToString()
            {
                return ActiveScreen.GetLocalizedString("Text in notes: ") + ((FilterEditScreen)ActiveScreen).m_filter.NotesContains;
            }
        }

        private class FilterItemStartDate : IActionObjet, ICheckedObject
        {
            public void DoAction()
            {
                // With no start date set, the editor starts at midnight today; for example,
                // opening it at 14:30 on a given day offers that day at 00:00:00.
                if (((FilterEditScreen)ActiveScreen).m_filter.StartDate == DateTime.MinValue)
                {
                    DateTime now = DateTime.Now;
                    ActiveScreen.Context["popup_parameter"] = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                }
                else
                {
                    ActiveScreen.Context["popup_parameter"] = ((FilterEditScreen)ActiveScreen).m_filter.StartDate;
                }

                ActiveScreen.Context["popup_result_callback"] = this.GetType().Name;
                ActiveScreen.Navigate("EditDate", ActiveScreen.GetLocalizedString("start date"));
            }

            public bool Checked
            {
                // Checked exactly when a start date other than the MinValue sentinel is stored.
                get { return ((FilterEditScreen)ActiveScreen).m_filter.StartDate > DateTime.MinValue; }
                set { }
            }

            public override string ToString()
            {
                if (((FilterEditScreen)ActiveScreen).m_filter.StartDate == DateTime.MinValue)
                {
                    return ActiveScreen.GetLocalizedString("Start date: not set");
                }
                else
                {
                    return ActiveScreen.GetLocalizedString("Start date: ") + ((FilterEditScreen)ActiveScreen).m_filter.StartDate.ToString();
                }
            }
        }

        private class FilterItemEndDate : IActionObjet, ICheckedObject
        {
            public void DoAction()
            {

                // With no end date set, the editor starts at 23:59:00 today; seconds are zero, so
                // a transaction at 23:59:30 on that day lies after this default.
                if (((FilterEditScreen)ActiveScreen).m_filter.EndDate == DateTime.MaxValue)
                {
                    DateTime now = DateTime.Now;
                    ActiveScreen.Context["popup_parameter"] = new DateTime(now.Year, now.Month, now.Day, 23, 59, 0);
                }
                else
                {
                    ActiveScreen.Context["popup_parameter"] = ((FilterEditScreen)ActiveScreen).m_filter.EndDate;
                }
                ActiveScreen.Context["popup_result_callback"] = this.GetType().Name;
                ActiveScreen.Navigate("EditDate", ActiveScreen.GetLocalizedString("end date"));
            }

            public bool Checked
            {
                // Checked exactly when an end date below the MaxValue sentinel is stored.
                get { return ((FilterEditScreen)ActiveScreen).m_filter.EndDate < DateTime.MaxValue; }
                set { }
            }

            public override string ToString()
            {
                if (((FilterEditScreen)ActiveScreen).m_filter.EndDate == DateTime.MaxValue)
                {
                    return ActiveScreen.GetLocalizedString("End date: not set");
                }
                else
                {
                    return ActiveScreen.GetLocalizedString("End date: ") + ((FilterEditScreen)ActiveScreen).m_filter.EndDate.ToString();
                }
            }
        }

        private class FilterItemCurrencyList : IActionObjet, ICheckedObject
        {
            public void DoAction()
            {
                // The Context is filled before the request so the checked list screen opened by
                // EditIDsList(CurrencyCollection) finds the current selection and the callback
                // name.
                FilterEditScreen scr = ((FilterEditScreen)ActiveScreen);
                scr.Context["popup_result_callback"] = this.GetType().Name;
                scr.Context["popup_parameter"] = scr.m_filter.CurrencyIDs;
                scr.m_businessLogic.GetCurrencies(new GetCurrenciesResult(scr.EditIDsList));
            }

            public bool Checked
            {
                // An empty currency list means any currency and shows the row unchecked.
                get { return ((FilterEditScreen)ActiveScreen).m_filter.CurrencyIDs.Count > 0; }
                set { }
            }

            public override string ToString()
            {
                FilterEditScreen scr = ((FilterEditScreen)ActiveScreen);
                if (scr.m_filter.CurrencyIDs.Count == 0)
                {
                    return ActiveScreen.GetLocalizedString("Currencies: any");
                }
                else
                {
                    return ActiveScreen.GetLocalizedString("Currencies:" + scr.m_filter.CurrencyIDs.Count.ToString());
                }
            }
        }

        private class FilterItemSumAbove : IActionObjet, ICheckedObject
        {
            public void DoAction()
            {
                // -1 means no lower bound; the editor then starts at 0, and a stored bound such as
                // 250 is passed as CurrencySum(null, 250), with no currency attached.
                if (((FilterEditScreen)ActiveScreen).m_filter.SumAbove == -1)
                {
                    ActiveScreen.Context["popup_parameter"] = new CurrencySum(null, 0);
                }
                else
                {
                    ActiveScreen.Context["popup_parameter"] = new CurrencySum(null, ((FilterEditScreen)ActiveScreen).m_filter.SumAbove);
                }
                ActiveScreen.Context["popup_result_callback"] = this.GetType().Name;
                ActiveScreen.Navigate("EditSum", ActiveScreen.GetLocalizedString("amount above"));
            }

            public bool Checked
            {
                // Any value above -1 counts as set, so a bound of 0 is shown as checked.
                get { return ((FilterEditScreen)ActiveScreen).m_filter.SumAbove > -1; }
                set { }
            }

            public override string ToString()
            {
                if (((FilterEditScreen)ActiveScreen).m_filter.SumAbove == -1)
                {
                    return ActiveScreen.GetLocalizedString("Amount above: not set");
                }
                else
                {
                    return ActiveScreen.GetLocalizedString("Amount above: ") + ((FilterEditScreen)ActiveScreen).m_filter.SumAbove.ToString();
                }
            }
        }

        private class FilterItemSumBelow : IActionObjet, ICheckedObject
        {
            public void DoAction()
            {
                // Same scheme as the lower bound: -1 means no upper bound and the editor starts at
                // 0.
                if (((FilterEditScreen)ActiveScreen).m_filter.SumBelow == -1)
                {
                    ActiveScreen.Context["popup_parameter"] = new CurrencySum(null, 0);
                }
                else
                {
                    ActiveScreen.Context["popup_parameter"] = new CurrencySum(null, ((FilterEditScreen)ActiveScreen).m_filter.SumBelow);
                }

                ActiveScreen.Context["popup_result_callback"] = this.GetType().Name;
                ActiveScreen.Navigate("EditSum", ActiveScreen.GetLocalizedString("amount below"));
            }

            public bool Checked
            {
                // Checked for any stored upper bound of 0 or more.
                get { return ((FilterEditScreen)ActiveScreen).m_filter.SumBelow > -1; }
                set { }
            }

            public override string ToString()
            {
                if (((FilterEditScreen)ActiveScreen).m_filter.SumBelow == -1)
                {
                    return ActiveScreen.GetLocalizedString("Amount below: not set");
                }
                else
                {
                    return ActiveScreen.GetLocalizedString("Amount below: ") + ((FilterEditScreen)ActiveScreen).m_filter.SumBelow.ToString();
                }
            }
        }

        /// <summary>
        /// Unlike the rows above, this one holds the ID list it was built with instead of reading
        /// the active screen. ApplyPopupResult replaces m_filter.ExpenseIDs with a new list, so the
        /// row reflects a change only after BindFilter builds a new item.
        /// </summary>
        private class FilterItemExpenseList : IActionObjet, ICheckedObject
        {
            ArrayList m_IDs;
            BaseScreen m_scr;
            private GetTagsResult m_callback;
            public FilterItemExpenseList(ArrayList _ids, BaseScreen _scr, GetTagsResult _callb)
            {
                m_IDs = _ids;
                m_scr = _scr;
                m_callback = _callb;
            }

            public void DoAction()
            {
                m_scr.Context["popup_result_callback"] = this.GetType().Name;
                m_scr.Context["popup_parameter"] = m_IDs;
                // Tags of all three categories are fetched; the reply goes to the callback given
                // at construction, which BindFilter sets to EditIDsList.
                m_scr.m_businessLogic.GetAllTags(new TagCategory[] {TagCategory.Expense, TagCategory.Income, TagCategory.Transfer}, m_callback);
            }

            public bool Checked
            {
                // An empty list means all incomes and expenses match and shows the row unchecked.
                get { return m_IDs.Count > 0; }
                set { }
            }

            public override string ToString()
            {
                if (m_IDs.Count == 0)
                {
                    return m_scr.GetLocalizedString("Incomes and Expenses: any");
                }
                else
                {
                    return m_scr.GetLocalizedString("Income and Expenses:") + m_IDs.Count.ToString();
                }
            }
        }

        /// <summary>
        /// Identifier returned by the ID property.
        /// </summary>
        public const string FILTER_EDIT_SCREEN_ID = "FilterEdit";
		/// <summary>
		/// The filter being edited; the same object is stored in the Context under
		/// CONTEXT_KEY_OBJECT_TO_EDIT.
		/// </summary>
		private TransactionListFilter m_filter;
        /// <summary>
        /// Kept so the click handler can read the selected row and BindFilter can refill the list.
        /// </summary>
        private ScrollList m_tagListCtrl;
        /// <summary>
        /// Kept because CreateListItem runs through a delegate after Construct has stored the
        /// builder.
        /// </summary>
        private ControlBuilder m_builder;

		public FilterEditScreen(IForm _form, IBusinessLogicProvider _business): base(_form, _business)
		{
			// A filter already stored in the Context is edited in place, so values set before a
			// round trip to an editor screen survive. Otherwise a new filter is created and stored
			// there so later instances pick it up.
			m_filter = Context[CONTEXT_KEY_OBJECT_TO_EDIT] as TransactionListFilter;
			if (m_filter == null)
			{
				m_filter = new TransactionListFilter();
				Context[CONTEXT_KEY_OBJECT_TO_EDIT] = m_filter;
			}
		}

		public string ID
		{
			get
			{
				return FILTER_EDIT_SCREEN_ID;
			}
		}

        /// <summary>
        /// Builds one list entry as a function button with left-aligned text;
        /// ScrollList.CreateControls calls it for each visible entry.
        /// </summary>
        private IBusinessControl CreateListItem(ControlConfig _config)
        {
            LabelButton res = m_builder.CreateFuncButton(_config);
            res.ContentAlignment = ContentAlignment.MiddleLeft;
            return res;
        }
        /// <summary>
		/// Create form's controls.
		/// </summary>
        public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
            // Must be assigned before CreateControls below, which calls CreateListItem.
            m_builder = _builder;

            LabelButton btn;
            btn = _builder.CreateNavButton(_config.GetControlConfig("Apply filter"));
            btn.Label = GetLocalizedString("Apply filter");
            btn.OnClick += new OnControlEvent(applyButtonClick);
            ChildControls.Add(btn);

            btn = _builder.CreateNavButton(_config.GetControlConfig("X"));
            btn.Label = "X";
            btn.OnClick += new OnControlEvent(this.cancelButtonClick);
            ChildControls.Add(btn);

            ScrollList tagListCtrl = _builder.CreateScrollList(_config.GetControlConfig("filter_list"));
            // Entry controls share the "filter_entry" config and are created through
            // CreateListItem.
            tagListCtrl.CreateControls(_config.GetControlConfig("filter_entry"), new ScrollList.CreateControl(CreateListItem));
            // Both events go to one handler, so selecting a row and clicking the selected row each
            // open that row's editor.
            tagListCtrl.OnSelectionChanged += new OnControlEvent(this.tagListCtrl_ItemClicked);
            tagListCtrl.OnSelectedClick += new OnControlEvent(this.tagListCtrl_ItemClicked);
            ChildControls.Add(tagListCtrl);
            m_tagListCtrl = tagListCtrl;

            ScrollButton btnScrollUp = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
            // Up and down buttons move the list in the negative and positive direction, each with
            // a small and a big step.
            btnScrollUp.OnSmallChange += new OnControlEvent(tagListCtrl.OnSmallNegative);
            btnScrollUp.OnBigChange += new OnControlEvent(tagListCtrl.OnBigNegative);
            ChildControls.Add(btnScrollUp);

            ScrollButton btnScrollDown = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
            btnScrollDown.OnSmallChange += new OnControlEvent(tagListCtrl.OnSmallPositive);
            btnScrollDown.OnBigChange += new OnControlEvent(tagListCtrl.OnBigPositive);
            ChildControls.Add(btnScrollDown);

            this.SetTitle(this.GetLocalizedString("edit filter"));
		}

        private void tagListCtrl_ItemClicked(IControl _sender)
        {
            // Rows that are not IActionObjet are ignored.
            object obj = m_tagListCtrl.SelectedObject;
            if (obj is IActionObjet)
            {
                ((IActionObjet)obj).DoAction();
            }
        }
    
		/// <summary>
		/// Removes the edited filter from the Context so a later visit starts from a new filter,
		/// then returns without saving.
		/// </summary>
		private void cancelButtonClick(IControl _sender)
		{
			ClearContext();
			NavigateBack();
		}

		private void applyButtonClick(IControl _sender)
		{
			// The save is asynchronous; navigation happens in ApplyFilter when it reports back.
			m_businessLogic.SaveFilter(m_filter, new OperationResult(ApplyFilter));
		}

		private void ApplyFilter(string _errorMessage, object _filter)
		{
			// The save can complete after this screen has been disposed, in which case the result
			// is dropped.
			if (m_disposed)
			{
				return;
			}
			// Cleared first so the next edit does not reuse this filter object; the saved filter
			// is then handed on under CONTEXT_KEY_FILTER.
			ClearContext();
			Context[CONTEXT_KEY_FILTER] = _filter;
			// A screen named under CONTEXT_KEY_NAVIGATE_TO takes precedence; otherwise the general
			// view opens.
			string startScreen = Context[CONTEXT_KEY_NAVIGATE_TO] as string;
			if (startScreen != null)
			{
                NavigateLocal(startScreen);
                return;
			}
			Navigate("GeneralView");
		}
        
        /// <summary>
        /// Order matters: the returned value must reach m_filter before BindFilter builds rows from
        /// it, or list rows would keep the old ID lists.
        /// </summary>
        public void Init()
		{
            ApplyPopupResult();
            BindFilter();
		}

        private void ApplyPopupResult()
        {
            // Runs only when both a result and a callback name are present. Both are cleared
            // afterwards, so a later Init does not apply the same result twice.
            if (Context[CONTEXT_KEY_RESULT] != null && Context[CONTEXT_KEY_RESULT_CALLBACK] != null)
            {
               
                // An unknown callback name leaves the filter unchanged, but the keys are still
                // cleared. The casts assume each editor returns the matching type, such as
                // DateTime for dates and CurrencySum for amounts.
                switch (Context[CONTEXT_KEY_RESULT_CALLBACK] as string)
                {
                    case "FilterItemName":
                        m_filter.Name = (string)Context[CONTEXT_KEY_RESULT];
                        break;
                    case "FilterItemStartDate":
                        m_filter.StartDate = (DateTime)Context[CONTEXT_KEY_RESULT];
                        break;
                    case "FilterItemEndDate":
                        m_filter.EndDate = (DateTime)Context[CONTEXT_KEY_RESULT];
                        break;

                    case "FilterItemSumAbove":
                        m_filter.SumAbove = ((CurrencySum)Context[CONTEXT_KEY_RESULT]).Sum;
                        break;
                    case "FilterItemSumBelow":
                        m_filter.SumBelow = ((CurrencySum)Context[CONTEXT_KEY_RESULT]).Sum;
                        break;
                    case "FilterItemCounterpartyList":
                        m_filter.CounterpartIDs = (ArrayList)Context[CONTEXT_KEY_RESULT];
                        break;
                    case "FilterItemExpenseList":
                        m_filter.ExpenseIDs = (ArrayList)Context[CONTEXT_KEY_RESULT];
                        break;
                    case "FilterItemAccountList":
                        m_filter.AccountIDs = (ArrayList)Context[CONTEXT_KEY_RESULT];
                        break;
                    case "FilterItemCurrencyList":
                        m_filter.CurrencyIDs = (ArrayList)Context[CONTEXT_KEY_RESULT];
                        break;
                    case "FilterItemNotes":
                        m_filter.NotesContains = (string)Context[CONTEXT_KEY_RESULT];
                        break;
                }
                Context[CONTEXT_KEY_RESULT] = null;
                Context[CONTEXT_KEY_RESULT_CALLBACK] = null;
            }
        }

        /// <summary>
        /// Row order here is display order. The three ID-list rows share one EditIDsList callback,
        /// and each gets the filter's current list, so the rows must be rebuilt after any list is
        /// replaced.
        /// </summary>
        private void BindFilter()
        {
            ArrayList arr = new ArrayList();
            arr.Add(new FilterItemName());
            arr.Add(new FilterItemStartDate());
            arr.Add(new FilterItemEndDate());
            GetTagsResult callb = new GetTagsResult(EditIDsList);
            arr.Add(new FilterItemCounterpartyList(m_filter.CounterpartIDs, this, callb));
            arr.Add(new FilterItemExpenseList(m_filter.ExpenseIDs, this, callb));
            arr.Add(new FilterItemAccountList(m_filter.AccountIDs, this, callb));
            arr.Add(new FilterItemCustomList(m_filter, this, new GetTagsResult(EditCustomList)));
            arr.Add(new FilterItemCurrencyList());
            arr.Add(new FilterItemSumAbove());
            arr.Add(new FilterItemSumBelow());
            arr.Add(new FilterItemNotes());

            // The list is replaced wholesale on every Init.
            m_tagListCtrl.List = arr;
            m_tagListCtrl.Init(0);
        }

        /// <summary>
        /// Reply for the custom list row; it opens the custom checked list instead of the shared
        /// tag list.
        /// </summary>
        private void EditCustomList(TagCollection _result)
        {
            if (m_disposed)
            {
                return;
            }
            Context[CONTEXT_KEY_TAG_COLLECTION] = _result;
            Navigate("CheckedCustomList");
        } 

        private void ClearContext()
        {
            Context[CONTEXT_KEY_OBJECT_TO_EDIT] = null;
        }

		protected override void ScreenDispose()
		{
        }

        /// <summary>
        /// Shared reply for the tag-based list rows: stores the fetched tags where the checked list
        /// screen reads them and opens that screen, which finds the current IDs and callback name
        /// set by the row.
        /// </summary>
        public void EditIDsList(TagCollection _result)
        {
            if (m_disposed)
            {
                return;
            }
            Context[CONTEXT_KEY_TAG_COLLECTION] = _result;
            Navigate("CheckedTagList");
        }
        
        /// <summary>
        /// Currency reply; it uses the same Context key and checked list screen as tags, so that
        /// screen receives a CurrencyCollection here.
        /// </summary>
        public void EditIDsList(CurrencyCollection _result)
        {
            if (m_disposed)
            {
                return;
            }
            Context[CONTEXT_KEY_TAG_COLLECTION] = _result;
            Navigate("CheckedTagList");
        }
	}
}
