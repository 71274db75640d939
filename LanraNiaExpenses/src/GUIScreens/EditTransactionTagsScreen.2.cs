/*
 * Lets the user edit a transaction's tags through two linked scroll lists. The first is a
 * four-slot category list: income/expense tag, counterparty, account and custom-tag root. The
 * second is a tag list showing the choices for whichever slot is selected. Picking a tag writes it
 * into its slot in m_categoryList, and ApplyChanges copies the slots back onto the transaction
 * before the screen navigates with the edits or saves them. In an account transfer, slots 1 and 2
 * hold AccountTransferDecorator wrappers with "from"/"to" prefixes, and switching in or out of
 * transfer mode swaps their contents through an asynchronous root-tag lookup. Construct must run
 * before Init, since Init and the business-logic callbacks use the controls it creates.
 */
using System;
using System.Collections;
using LanraNia.Expenses.Storage;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Core;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class EditTransactionTagsScreen : BaseScreen, IScreen
	{
		public const string EDIT_TRANSACTION_TAGS_SCREEN_ID = "EditTransactionTags";

		private TransactionEntry m_transaction;
		/// <summary>
		/// Whether slot 0 holds an AccountTransfer tag; set here and in UpdateCategorySelection,
		/// and compared with the kind of value in slot 1 by CheckAccountTransfer and
		/// SetCounterpart.
		/// </summary>
		private bool m_accountTransfer = false;
		private ControlBuilder m_builder;

		/// <summary>
		/// Fixed four slots indexed directly: 0 income/expense/split/transfer tag, 1 counterparty
		/// or decorated source account, 2 account or decorated target account, 3 custom-tag root.
		/// </summary>
		private ArrayList m_categoryList;
		/// <summary>
		/// Tags shown in the tag list for the selected slot, replaced wholesale by FillTags.
		/// </summary>
		private ArrayList m_tagList;

		private ScrollList m_tagScrollList;
		private ScrollList m_categoryScrollList;

		/// <summary>
		/// Localized "to "/"from " prefixes with a trailing space, reused whenever slots are
		/// wrapped.
		/// </summary>
		private string prefixTo = null;
		private string prefixFrom = null;

		private LabelButton m_addNewBtn;
		private LabelButton m_sumBtn;

		public EditTransactionTagsScreen(IForm _form, IBusinessLogicProvider _business) : 
			base(_form, _business)
		{
            // The transaction is read from the shared context, so the previous screen must have
            // stored one there; ApplyChanges sets its properties directly.
            m_transaction = (TransactionEntry)Context[CONTEXT_KEY_TRANSACTION];
			m_categoryList = new ArrayList();
			m_categoryList.Add(m_transaction.IncomeExpenseTag);
			m_accountTransfer = m_transaction.IncomeExpenseTag.Category == TagCategory.AccountTransfer;

			m_categoryList.Add(m_transaction.CounterpartyTag);
			m_categoryList.Add(m_transaction.AccountTag);

			// Placeholder for the custom-tag root, filled in later by SetCustomRoot.
			m_categoryList.Add(null);

			this.prefixTo = GetLocalizedString("to") + " ";
			this.prefixFrom = GetLocalizedString("from") + " ";

			if (m_accountTransfer)
			{
				// Slot 1 is labelled "from" and slot 2 "to", the same pairing SetCounterpart and
				// SetAccountByCurrentSelection use.
				m_categoryList[1] = new AccountTransferDecorator((ITag)m_categoryList[1], this.prefixFrom);
				m_categoryList[2] = new AccountTransferDecorator((ITag)m_categoryList[2], this.prefixTo);
			}
		}

		/// <summary>
		/// Unwraps decorators so the transaction receives only plain ITag values. Called before
		/// every navigation away except cancel.
		/// </summary>
		private void ApplyChanges()
		{
			m_transaction.IncomeExpenseTag = (ITag)m_categoryList[0];
			if (m_categoryList[1] is AccountTransferDecorator)
			{
				// The branch follows how slots 1 and 2 are wrapped rather than m_accountTransfer.
				// SetCounterpart restores the match between them asynchronously, so the flag and
				// the slots can differ until its result arrives.
				m_transaction.CounterpartyTag = ((AccountTransferDecorator)m_categoryList[1]).Account;
				m_transaction.AccountTag = ((AccountTransferDecorator)m_categoryList[2]).Account;
			}
			else
			{
				m_transaction.CounterpartyTag = (ITag)m_categoryList[1];
				m_transaction.AccountTag = (ITag)m_categoryList[2];
			}
		}

		/// <summary>
		/// Callback for tag lookups, also called directly with the transaction's custom tags;
		/// ignored once the screen is disposed, and only rebinds the list if Construct has created
		/// it.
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
		/// Caption by category: split shows the recalculated split sum, custom shows "Edit tags",
		/// account transfer and null leave it blank, and any other category offers "New " followed
		/// by the selected tag's root name.
		/// </summary>
		private void SetAddNewLabel(ITag _selected)
		{
			if (_selected == null)
				m_addNewBtn.Label = String.Empty;
			else if (_selected.Category == TagCategory.Split)
			{
				CurrencySum sum = m_transaction.RecalcSplitSum();
				m_addNewBtn.Label = GetLocalizedString("Split: ") + sum.ToString();
			}
			else if (_selected.Category == TagCategory.Custom)
				m_addNewBtn.Label = GetLocalizedString("Edit tags");
			else if (_selected.Category != TagCategory.Split && _selected.Category != TagCategory.AccountTransfer)
				m_addNewBtn.Label = GetLocalizedString("New") + " " + _selected.Root.Name;
			else
				m_addNewBtn.Label = String.Empty;
		}

		/// <summary>
		/// Slot-0 categories share one combined query so the user can switch between income,
		/// expense, split and transfer. Custom tags come from the transaction itself with no
		/// business call. Any other category queries only itself, and a null tag leaves the list
		/// unchanged.
		/// </summary>
		private void FillTags(ITag _selected)
		{
			if (_selected != null)
			{
				SetAddNewLabel(_selected);
				if (_selected.Category == TagCategory.Income
					|| _selected.Category == TagCategory.Expense
                    || _selected.Category == TagCategory.Split
					|| _selected.Category == TagCategory.AccountTransfer)
                    m_businessLogic.GetAllTags( new TagCategory[]{TagCategory.Income, TagCategory.Expense, TagCategory.Split, 
                                                TagCategory.AccountTransfer }, new GetTagsResult(this.FillTags));
				else if (_selected.Category == TagCategory.Custom)
					FillTags(m_transaction.CustomTags);
				else
					m_businessLogic.GetAllTags(_selected.Category, new GetTagsResult(this.FillTags));
			}
		}

		public string ID
		{
			get { return EDIT_TRANSACTION_TAGS_SCREEN_ID; }
		}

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
		/// Creates and wires every control. Init, SetAddNewLabel, SetSumLabel and the async
		/// callbacks rely on the fields set here.
		/// </summary>
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			m_builder = _builder;
			// The save button uses the transaction context key both as its config name and as its
			// label key.
			LabelButton btn = _builder.CreateNavButton(_config.GetControlConfig(CONTEXT_KEY_TRANSACTION));
			btn.Label = GetLocalizedString(CONTEXT_KEY_TRANSACTION);
			btn.OnClick += new OnControlEvent(SaveTransaction);
			this.ChildControls.Add(btn);

			btn = _builder.CreateNavButton(_config.GetControlConfig("X"));
			btn.Label = GetLocalizedString("X");
			btn.OnClick += new OnControlEvent(this.CancelBtn_OnClick);
			this.ChildControls.Add(btn);

			m_addNewBtn = _builder.CreateNavButton(_config.GetControlConfig("Add new"));
			m_addNewBtn.OnClick += new OnControlEvent(this.NavigateAddTag);
			this.ChildControls.Add(m_addNewBtn);

			m_sumBtn = _builder.CreateNavButton(_config.GetControlConfig("transaction_sum"));
			m_sumBtn.OnClick += new OnControlEvent(NavigateEditSum);
			this.ChildControls.Add(m_sumBtn);

			LabelButton dateBtn = _builder.CreateNavButton(_config.GetControlConfig("date"));
			dateBtn.OnClick += new OnControlEvent(DateBtn_OnClick);
			this.ChildControls.Add(dateBtn);

			ScrollList categoryScrollList = _builder.CreateScrollList(_config.GetControlConfig("category_list"));
			ControlConfig conf = _config.GetControlConfig("category_entry");
			categoryScrollList.CreateControls(conf, new ScrollList.CreateControl(this.CreateCategoryListItem));
			categoryScrollList.OnSelectionChanged += new OnControlEvent(this.CategoryChanged);
			// Selected clicks go to CategoryRemove, which moves the slot up to the parent tag.
			categoryScrollList.OnSelectedClick += new OnControlEvent(this.CategoryRemove);
			this.ChildControls.Add(categoryScrollList);
			m_categoryScrollList = categoryScrollList;
            
			ScrollList tagScrollList;
			tagScrollList = _builder.CreateScrollList(_config.GetControlConfig("tag_list"));
			conf = _config.GetControlConfig(CONTEXT_KEY_SELECTED_TAG);
			tagScrollList.CreateControls(conf, new ScrollList.CreateControl(this.CreateTagListItem));
			tagScrollList.ScrollPositive = _builder.CreateScrollButton(_config.GetControlConfig("tag_scroll_down"));
			tagScrollList.ScrollNegative = _builder.CreateScrollButton(_config.GetControlConfig("tag_scroll_up"));
			tagScrollList.OnSelectionChanged += new OnControlEvent(this.TagChanged);
			this.ChildControls.Add(tagScrollList);
			m_tagScrollList = tagScrollList;

            dateBtn.Object = m_transaction.Date;
            SetTitle(GetLocalizedString("edit transaction"));
		}

		/// <summary>
		/// Writes the slot edits first so the date or schedule screen sees them. It also drops the
		/// remembered tag so that, on return, Init starts from the income/expense tag.
		/// </summary>
		private void DateBtn_OnClick(IControl _sender)
		{
			ApplyChanges();
            this.Context.Remove(CONTEXT_KEY_SELECTED_TAG);
			if (m_transaction.Schedule != null)
				Navigate("EditTransactionSchedule");
			else
				Navigate("EditTransactionDate");
		}

		/// <summary>
		/// The label always comes from the transaction's own sum text, whatever tag is passed.
		/// </summary>
		private void SetSumLabel(ITag _incomeExpense)
		{
			m_sumBtn.Label = m_transaction.SumToString();
		}
		/// <summary>
		/// A selected tag with a parent is replaced by that parent in both lists. A root tag, or a
		/// decorated account, which is not an ITag and so casts to null, is ignored.
		/// </summary>
		private void CategoryRemove(IControl _sender)
		{
			ITag selected = ((ScrollList)_sender).SelectedObject as ITag;
			if (selected != null && selected.Parent != null)
			{
				UpdateCategorySelection(selected.Parent);
				m_tagScrollList.SelectedObject = selected.Parent;
			}
		}

		/// <summary>
		/// Starts the custom-root lookup, then restores the tag that NavigateAddTagInternal
		/// remembered before opening EditTag, or falls back to the income/expense tag, and
		/// refreshes lists and labels from it.
		/// </summary>
		public void Init()
		{
            m_businessLogic.GetRootTag(TagCategory.Custom, new GetTagsResult(this.SetCustomRoot));
            ITag lastSelected = this.Context[CONTEXT_KEY_SELECTED_TAG] as ITag;
            if (lastSelected == null)
			    lastSelected = m_transaction.IncomeExpenseTag;
			UpdateCategorySelection(lastSelected);
			FillTags(lastSelected);
			SetAddNewLabel(lastSelected);
			SetSumLabel(lastSelected);
		}

        /// <summary>
        /// Slot 3 takes the first tag of the result. A remembered custom tag is reselected;
        /// otherwise the list is only rebound.
        /// </summary>
        private void SetCustomRoot(TagCollection _result)
        {
            if (m_disposed)
                return;
            m_categoryList[3] = _result[0];
            m_categoryScrollList.List = m_categoryList;
            ITag lastSelected = this.Context[CONTEXT_KEY_SELECTED_TAG] as ITag;
            if (lastSelected != null && lastSelected.Category == TagCategory.Custom)
                this.m_categoryScrollList.SelectedObject = lastSelected;
            else
            m_categoryScrollList.RebindList();
        }

		/// <summary>
		/// Null binds the list and calls Init with the item count, leaving nothing selected. A
		/// slot-0 category first updates the transfer flag, requests any slot swap and refreshes
		/// labels. The tag is then written to its slot by category and selected; a custom tag
		/// changes no slot but is still set as the selection.
		/// </summary>
		private void UpdateCategorySelection(ITag _selected)
		{
			if (_selected == null)
			{
				m_categoryScrollList.List = m_categoryList;
				m_categoryScrollList.Init(m_categoryList.Count);
			}
			else
			{
				if (_selected.Category == TagCategory.Income
					|| _selected.Category == TagCategory.Expense
                    || _selected.Category == TagCategory.Split 
					|| _selected.Category == TagCategory.AccountTransfer)
				{
					// CheckAccountTransfer only starts a lookup; slots 1 and 2 keep their old kind
					// of value until SetCounterpart runs.
					m_accountTransfer = _selected.Category == TagCategory.AccountTransfer;
					CheckAccountTransfer();
					SetSumLabel(_selected);
					SetAddNewLabel(_selected);
				}
				
				switch (_selected.Category)
				{
					// In transfer mode both account slots are decorators, so the account goes into
					// whichever decorated slot is selected; if none is selected, the slot already
					// holding that account is selected instead.
					case TagCategory.Account:
						if (m_accountTransfer)
						{
							AccountTransferDecorator selected = m_categoryScrollList.SelectedObject as AccountTransferDecorator;
							if (selected != null)
								this.SetAccountByCurrentSelection(selected, _selected);
							else
								this.SetAccountFromNull(_selected);
							// Returns early because both helpers rebind and select the list
							// themselves.
							return;
						}
						m_categoryList[2] = _selected;
						break;
					case TagCategory.Counterparty:
						m_categoryList[1] = _selected;
						break;
					case TagCategory.Income:
					case TagCategory.Expense:
                    case TagCategory.Split:
					case TagCategory.AccountTransfer:
						m_categoryList[0] = _selected;
						break;
				}
				m_categoryScrollList.List = m_categoryList;
				m_categoryScrollList.SelectedObject = _selected;
			}			
		}

		/// <summary>
		/// Selects the first decorated slot whose account has the chosen tag's ID; without a match,
		/// Init with the count leaves nothing selected. m_categoryList is not changed here.
		/// </summary>
		private void SetAccountFromNull(ITag _selected)
		{
			m_categoryScrollList.List = m_categoryList;
			for (int i = 0; i < m_categoryList.Count; i++)
			{
				AccountTransferDecorator decorated = m_categoryList[i] as AccountTransferDecorator;
				if (decorated != null && decorated.Account.ID == _selected.ID)
				{
					m_categoryScrollList.SelectedObject = m_categoryList[i];
					return;
				}
			}
			// Don't select any item
			m_categoryScrollList.Init(m_categoryList.Count);
		}

		/// <summary>
		/// Keeps the slot's direction: index 1 gets "from", any other index "to". For example, if
		/// slot 2 shows "to " plus one account and another account is picked, slot 2 becomes "to "
		/// plus the new name.
		/// </summary>
		private void SetAccountByCurrentSelection(AccountTransferDecorator _currentSelected, ITag _selected)
		{
			int index = m_categoryList.IndexOf(_currentSelected);
			m_categoryList[index] = new AccountTransferDecorator(_selected, (index == 1) ? this.prefixFrom : this.prefixTo);
			m_categoryScrollList.List = m_categoryList;
			m_categoryScrollList.SelectedObject = m_categoryList[index];
		}

		/// <summary>
		/// Looks anything up only when the flag and slot 1 disagree: entering transfer mode asks
		/// for the Account root, leaving it asks for the Counterparty root.
		/// </summary>
		private void CheckAccountTransfer()
		{
			if (m_accountTransfer && !(m_categoryList[1] is AccountTransferDecorator))
				m_businessLogic.GetRootTag(TagCategory.Account, new GetTagsResult(this.SetCounterpart));
			else if (!m_accountTransfer && (m_categoryList[1] is AccountTransferDecorator))
				m_businessLogic.GetRootTag(TagCategory.Counterparty, new GetTagsResult(this.SetCounterpart));
		}

		/// <summary>
		/// Re-checks the mismatch because the flag may have flipped back before this callback
		/// arrived, so stale results are ignored. Entering transfer mode puts the decorated account
		/// root in slot 1 and wraps slot 2; leaving it puts the counterparty root in slot 1 and
		/// unwraps slot 2.
		/// </summary>
		private void SetCounterpart(TagCollection _result)
		{
            if (m_disposed)
                return;
			if (m_accountTransfer == (m_categoryList[1] is AccountTransferDecorator))
				return;
			ITag root = _result[0];
			if (m_accountTransfer)
			{
				m_categoryList[1] = new AccountTransferDecorator(root, this.prefixFrom);
				m_categoryList[2] = new AccountTransferDecorator((ITag)m_categoryList[2], this.prefixTo);
			}
			else
			{
				m_categoryList[1] = root;
				m_categoryList[2] = ((AccountTransferDecorator)m_categoryList[2]).Account;
			}
			m_categoryScrollList.List = m_categoryList;
			m_categoryScrollList.RebindList();
		}

		/// <summary>
		/// Decorators are not ITag, so a decorated slot is unwrapped to its account before loading
		/// tags.
		/// </summary>
		private void CategoryChanged(IControl _sender)
		{
			ITag sender = m_categoryScrollList.SelectedObject as ITag;
			if (sender != null)
				FillTags(sender);
			else if (m_categoryScrollList.SelectedObject is AccountTransferDecorator)
				FillTags(((AccountTransferDecorator)m_categoryScrollList.SelectedObject).Account);
		}

		/// <summary>
		/// Slots are written back before branching: a custom selection opens the custom-tags screen
		/// and a split slot 0 opens the split list. Otherwise a new tag is created asynchronously
		/// for EditTag.
		/// </summary>
		private void NavigateAddTag(IControl _sender)
		{
			ApplyChanges();
			if (m_categoryScrollList.SelectedObject is ITag && ((ITag)m_categoryScrollList.SelectedObject).Category == TagCategory.Custom)
				Navigate("EditTransactionCustomTags");
			else if (m_transaction.IncomeExpenseTag.Category == TagCategory.Split)
				Navigate("SplitList");
			else
				m_businessLogic.CreateTag(new GetTagsResult(NavigateAddTagInternal));
		}

		/// <summary>
		/// Stores the new tag and the category it belongs under, unwrapping a decorator; Init reads
		/// the selected tag back on return. With no selection nothing happens.
		/// </summary>
		private void NavigateAddTagInternal(TagCollection _result)
		{
            if (m_disposed)
                return;
			ITag selected = m_categoryScrollList.SelectedObject as ITag;
			if (selected == null && m_categoryScrollList.SelectedObject is AccountTransferDecorator)
				selected = ((AccountTransferDecorator)m_categoryScrollList.SelectedObject).Account;
			if (selected != null)
			{
				this.Context[CONTEXT_KEY_TAG_TO_EDIT] = _result[0];
				this.Context[CONTEXT_KEY_SELECTED_TAG] = selected;
				Navigate("EditTag");
			}
		}

		private void NavigateEditSum(IControl _sender)
		{
			ApplyChanges();
			Navigate("EditTransactionSum");
		}

		/// <summary>
		/// Nothing to release; each async callback checks m_disposed itself.
		/// </summary>
		protected override void ScreenDispose()
		{
		}

		/// <summary>
		/// Income, expense and transfer tags set the sum sign on the transaction at once, outside
		/// ApplyChanges. Custom tags stop here and never replace a slot.
		/// </summary>
		private void TagChanged(IControl _sender)
		{
			ITag selected = ((ScrollList)_sender).SelectedObject as ITag;
			if (selected != null)
			{
				if (selected.Category == TagCategory.Income || selected.Category == TagCategory.Expense
					|| selected.Category == TagCategory.AccountTransfer)
					m_transaction.SetSumSign(selected.Sign);
				if (selected.Category == TagCategory.Custom)
					return;
				UpdateCategorySelection(selected);
			}
		}

		/// <summary>
		/// Either converts currencies first, which leads to the converted-sum screen, or saves
		/// directly.
		/// </summary>
		private void SaveTransaction(IControl _sender)
		{
			ApplyChanges();
			if (m_transaction.NeedsCurrencyConversion())
				m_businessLogic.ApplyCurrencyRatesToTransaction(m_transaction, new TransactionApplyRatesResult(ApplyRatesResult));
			else
				m_businessLogic.SaveTransaction(m_transaction, new OperationResult(SaveTransactionResult));
		}

		/// <summary>
		/// A null or empty message means success: the converted entry replaces the context
		/// transaction and the rate result is passed on. Any other message is shown localized.
		/// </summary>
		private void ApplyRatesResult(string _errorMessage, TransactionEntry _entry, ApplyRateResult _changedSum)
		{
            if (m_disposed)
                return;
			if (_errorMessage == null || _errorMessage == String.Empty)
			{
				this.Context[CONTEXT_KEY_SELECTED_TAG] = null;
				this.Context[CONTEXT_KEY_TRANSACTION] = _entry;
				this.Context[CONTEXT_KEY_RATE] = _changedSum;
				Navigate("EditTransactionConvertedSum");
			}
			else
				ShowError(GetLocalizedString(_errorMessage));
		}

		/// <summary>
		/// After a save, the saved object becomes the context transaction for GeneralView.
		/// </summary>
		private void SaveTransactionResult(string _errorMessage, object _transaction)
		{
            if (m_disposed)
                return;
			if (_errorMessage == null || _errorMessage == String.Empty)
			{
				ClearContext();
				this.Context[CONTEXT_KEY_TRANSACTION] = _transaction;
				Navigate("GeneralView");
			}
			else
				ShowError(GetLocalizedString(_errorMessage));
		}
	
		/// <summary>
		/// Leaves without ApplyChanges, so slot edits never reach the transaction, though sign
		/// changes from TagChanged already have.
		/// </summary>
		private void CancelBtn_OnClick(IControl _sender)
		{
			ClearContext();
			Navigate("GeneralView");
		}

		private void ClearContext()
		{
			this.Context.Remove(CONTEXT_KEY_SELECTED_TAG);
		}
	}

	/// <summary>
	/// Display wrapper for a transfer account: ToString gives the prefix followed by the account
	/// name. It does not implement ITag, so code that casts list items to ITag handles it
	/// separately.
	/// </summary>
	public sealed class AccountTransferDecorator
	{
		private ITag m_account;
		private string m_prefix;
		
		public AccountTransferDecorator(ITag _account, string _prefix)
		{
			m_account = _account;
			m_prefix = _prefix;
		}

		public ITag Account
		{
			get { return m_account; }
		}
		
		public override string ToString()
		{
			return m_prefix + m_account.Name;
		}
	}
}
