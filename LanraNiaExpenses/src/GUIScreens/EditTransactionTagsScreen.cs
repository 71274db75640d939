using System;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine.Controls;

using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.Storage;
using System.Collections;

namespace LanraNia.Expenses.GUIScreens
{
	/// <summary>
	/// Transaction edit screen. Allows to edit incomeExpense, counterparty and account tags and also has a sum display.
	/// </summary>
	public sealed class EditTransactionTagsScreen : BaseScreen, IScreen
	{
		/// <summary>
		/// The transaction being edited, read from the shared Context in the constructor;
		/// ApplyChanges writes the chosen tags back into this same object before every navigation
		/// that keeps edits.
		/// </summary>
		private TransactionEntry m_transaction;
		private ControlBuilder m_builder;
		/// <summary>
		/// Four fixed slots shown in the category list: 0 is the income, expense, split or transfer
		/// tag, 1 the counterparty, 2 the account, and 3 the custom-tag root. Slot 3 stays null
		/// until SetCustomRoot receives its asynchronous result.
		/// </summary>
		private ArrayList m_categoryList;
		/// <summary>
		/// Tags currently offered in the lower list; replaced whenever a category is selected.
		/// </summary>
		private ArrayList m_tagList;
		private ScrollList m_tagScrollList;
		private ScrollList m_categoryScrollList;
		/// <summary>
		/// While true, slots 1 and 2 hold AccountTransferDecorator wrappers once the asynchronous
		/// conversion has run; ApplyChanges checks the slots themselves.
		/// </summary>
		private bool m_accountTransfer = false;
		public const string EDIT_TRANSACTION_TAGS_SCREEN_ID = "EditTransactionTags";
		/// <summary>
		/// Localized "to" and "from" words with a trailing space, kept so that every decorator
		/// created later uses the same prefixes.
		/// </summary>
		private string prefixTo;
		private string prefixFrom;
		private LabelButton m_addNewBtn;
		private LabelButton m_sumBtn;
		public EditTransactionTagsScreen(IForm _form, IBusinessLogicProvider _business)
			: base(_form,_business)
		{
			this.m_transaction = (TransactionEntry)this.Context[CONTEXT_KEY_TRANSACTION];
			this.m_categoryList = new ArrayList();
			this.m_categoryList.Add(this.m_transaction.IncomeExpenseTag);
			// A transfer moves money between two accounts, so slots 1 and 2 are later wrapped as
			// "from" and "to" accounts rather than shown as counterparty and account.
			m_accountTransfer = this.m_transaction.IncomeExpenseTag.Category == TagCategory.Transfer;
			this.m_categoryList.Add(this.m_transaction.CounterpartyTag);
			this.m_categoryList.Add(this.m_transaction.AccountTag);
			// Placeholder that keeps the list at four entries, so index 3 exists before
			// SetCustomRoot assigns it.
			this.m_categoryList.Add(null);
			prefixTo = GetLocalizedString("to")+" ";
			prefixFrom = GetLocalizedString("from")+" ";
			if (m_accountTransfer)
			{
				// Slot 1 always gets the "from" prefix and slot 2 the "to" prefix;
				// SetAccountByCurrentSelection relies on that index-to-prefix pairing.
				this.m_categoryList[1] = new AccountTransferDecorator((ITag)this.m_categoryList[1],prefixFrom);
				this.m_categoryList[2] = new AccountTransferDecorator((ITag)this.m_categoryList[2],prefixTo);
			}		
		}

		/// <summary>
		/// Copies the four slots back into the transaction, unwrapping decorators to their
		/// accounts. Only slot 1 is tested; when it holds a decorator, slot 2 is cast as one too,
		/// so both slots must be wrapped or unwrapped together.
		/// </summary>
		private void ApplyChanges()
		{
			this.m_transaction.IncomeExpenseTag = (ITag)this.m_categoryList[0];
			
			if (this.m_categoryList[1] is AccountTransferDecorator)
			{
				this.m_transaction.CounterpartyTag = ((AccountTransferDecorator)this.m_categoryList[1]).Account;
				this.m_transaction.AccountTag = ((AccountTransferDecorator)this.m_categoryList[2]).Account;
			}
			else
			{
				this.m_transaction.CounterpartyTag = (ITag)this.m_categoryList[1];
				this.m_transaction.AccountTag = (ITag)this.m_categoryList[2];
			}
		}
		/// <summary>
		/// Callback for asynchronous tag queries. It returns early once the screen is disposed,
		/// because a result may arrive after navigation. Init(0) rebinds the scroll list from its
		/// first item.
		/// </summary>
		private void FillTags(TagCollection _coll)
		{
			if (m_disposed)
				return;
			this.m_tagList = _coll.AsArray;
			if(this.m_tagScrollList != null)
			{
				this.m_tagScrollList.List = this.m_tagList;
				this.m_tagScrollList.Init(0);
			}
		}

		/// <summary>
		/// Chooses the caption of the "Add new" button from the selected category. A split shows
		/// the recalculated split total, a custom root shows "Edit tags", a transfer or null gives
		/// an empty caption, and any other tag shows "New" followed by its root's name.
		/// </summary>
		private void SetAddNewLabel(ITag _selected)
		{
			if (_selected == null)
			{
				m_addNewBtn.Label = string.Empty;
				return;
			}
			if (_selected.Category == TagCategory.Split)
			{	
				CurrencySum total = m_transaction.RecalcSplitSum();
				m_addNewBtn.Label = GetLocalizedString("Split: ")+total.ToString();
				return;
			}
			if (_selected.Category == TagCategory.Custom)
			{
				m_addNewBtn.Label = GetLocalizedString("Edit tags");
			}else
			if (_selected.Category != TagCategory.Split && _selected.Category != TagCategory.Transfer)
				m_addNewBtn.Label = GetLocalizedString("New")+" "+_selected.Root.Name;
			else
				m_addNewBtn.Label = string.Empty;
		}

		/// <summary>
		/// Loads the lower list for the selected category. Income, expense, split and transfer
		/// share one query over all four categories, so the user can switch the transaction type.
		/// Custom tags come from the transaction itself and load synchronously, while other
		/// categories are queried by their own category. A null selection does nothing.
		/// </summary>
		private void FillTags(ITag _selected)
		{
			if (_selected != null)
			{
				SetAddNewLabel(_selected);
				if (_selected.Category == TagCategory.Income ||
					_selected.Category == TagCategory.Expense ||
					_selected.Category == TagCategory.Split||
					_selected.Category == TagCategory.Transfer)
				{
					m_businessLogic.GetAllTags(new TagCategory[]{TagCategory.Income, TagCategory.Expense, TagCategory.Split, TagCategory.Transfer},new  GetTagsResult(FillTags));					
					return;
				}
				if (_selected.Category == TagCategory.Custom)
				{
					this.FillTags(m_transaction.CustomTags);					
					return;
				}
				m_businessLogic.GetAllTags(_selected.Category,new  GetTagsResult(FillTags));
			}			
		}
		#region IScreen Members

		public string ID
		{
			get
			{
				return EDIT_TRANSACTION_TAGS_SCREEN_ID;
			}
		}

		/// <summary>
		/// Category items stay selected, so clicking the current item raises OnSelectedClick, which
		/// CategoryRemove handles.
		/// </summary>
		private IBusinessControl CreateCategoryListItem(ControlConfig _config)
		{
			LabelButton lb = this.m_builder.CreateFuncButton(_config);
			lb.Sticky = true;
			lb.AlwaysSelected = true;
			return lb;
		}

		private IBusinessControl CreateTagListItem(ControlConfig _config)
		{
			return this.m_builder.CreateTagItemButton(_config);
		}

		/// <summary>
		/// Builds the buttons and both scroll lists. Init must run afterwards, because it fills
		/// these controls.
		/// </summary>
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			this.m_builder = _builder;
			LabelButton lb = _builder.CreateNavButton(_config.GetControlConfig(CONTEXT_KEY_TRANSACTION));
			lb.Label = GetLocalizedString(CONTEXT_KEY_TRANSACTION);
			lb.OnClick += new OnControlEvent(this.SaveTransaction);
			this.ChildControls.Add(lb);

			lb= _builder.CreateNavButton( _config.GetControlConfig("X"));
			lb.Label = "X";
			lb.OnClick += new OnControlEvent(this.CancelBtn_OnClick);
			this.ChildControls.Add(lb);

			m_addNewBtn = _builder.CreateNavButton( _config.GetControlConfig("Add new"));
			m_addNewBtn.OnClick += new OnControlEvent(this.NavigateAddTag);
			this.ChildControls.Add(m_addNewBtn);

			m_sumBtn = _builder.CreateNavButton( _config.GetControlConfig("transaction_sum"));
			m_sumBtn.OnClick += new OnControlEvent(this.NavigateEditSum);
			this.ChildControls.Add(m_sumBtn);

			lb = _builder.CreateNavButton( _config.GetControlConfig("date"));
			lb.OnClick += new OnControlEvent(this.DateBtn_OnClick);
			this.ChildControls.Add(lb);			

			ScrollList sl = _builder.CreateScrollList(_config.GetControlConfig("category_list"));
			ControlConfig ci = _config.GetControlConfig("category_entry");
			sl.CreateControls(ci,new ScrollList.CreateControl(this.CreateCategoryListItem));

			sl.OnSelectionChanged += new OnControlEvent(this.CategoryChanged);
			sl.OnSelectedClick += new OnControlEvent(this.CategoryRemove);
			this.ChildControls.Add(sl);
			this.m_categoryScrollList = sl;

			sl = _builder.CreateScrollList(_config.GetControlConfig("tag_list"));
			ci = _config.GetControlConfig(CONTEXT_KEY_SELECTED_TAG);
			sl.CreateControls(ci,new ScrollList.CreateControl(this.CreateTagListItem));
			
			sl.ScrollPositive = _builder.CreateScrollButton(_config.GetControlConfig("tag_scroll_down"));
			sl.ScrollNegative = _builder.CreateScrollButton(_config.GetControlConfig("tag_scroll_up"));

			sl.OnSelectionChanged +=new OnControlEvent(this.TagChanged);
			
			this.ChildControls.Add(sl);
			this.m_tagScrollList =  sl;			
			#region date
			// At this point lb still refers to the date button created above, so adding another lb
			// assignment before this line would attach the date to the wrong control.
			lb.Object = this.m_transaction.Date;
			#endregion
			this.SetTitle(GetLocalizedString("edit transaction"));		
		}
		
		/// <summary>
		/// ApplyChanges runs first so the date or schedule screen receives the current tag choices.
		/// A scheduled transaction opens the schedule editor instead of the plain date editor.
		/// </summary>
		private void DateBtn_OnClick(IControl _sender)
		{
			ApplyChanges();
			Context.Remove(CONTEXT_KEY_SELECTED_TAG);
			if(this.m_transaction.Schedule != null)
				Navigate("EditTransactionSchedule");
			else
				Navigate("EditTransactionDate");
		}

		/// <summary>
		/// The parameter is unused; the caption always comes from the transaction's own sum.
		/// </summary>
		private void SetSumLabel(ITag _incomeExpense)
		{
			this.m_sumBtn.Label = this.m_transaction.SumToString();
		}
		/// <summary>
		/// Clicking the selected category again moves both lists up to the tag's parent. Decorated
		/// transfer accounts are not ITag here, so the cast yields null and nothing happens for
		/// them.
		/// </summary>
		private void CategoryRemove(IControl _sender)
		{
			ITag t = ((ScrollList)_sender).SelectedObject as ITag;
			if (t != null && t.Parent != null)
			{
				this.UpdateCategorySelection(t.Parent);
				this.m_tagScrollList.SelectedObject = t.Parent;
			}
		}

		/// <summary>
		/// A tag left in Context by a screen returned from takes priority over the transaction's
		/// income or expense tag. The custom root request is asynchronous and may complete after
		/// the calls below.
		/// </summary>
		public void Init()
		{		
			this.m_businessLogic.GetRootTag(TagCategory.Custom,new GetTagsResult(SetCustomRoot));
			ITag selected = this.Context[CONTEXT_KEY_SELECTED_TAG] as ITag; 
			if(selected == null)
				selected = this.m_transaction.IncomeExpenseTag;
			this.UpdateCategorySelection(selected);
			this.FillTags(selected);
			SetAddNewLabel(selected);
			SetSumLabel(selected);
		}

		private void SetCustomRoot(TagCollection _result)
		{
			if (m_disposed)
				return;
			// Fills the placeholder in slot 3 with the first tag returned for the custom category.
			this.m_categoryList[3] = _result[0];
			m_categoryScrollList.List = m_categoryList;
			ITag selected = this.Context[CONTEXT_KEY_SELECTED_TAG] as ITag; 
			// Restores a custom selection made before leaving the screen; otherwise the list is
			// only redrawn with the new slot.
			if(selected != null && selected.Category == TagCategory.Custom)
			{
				this.m_categoryScrollList.SelectedObject = selected;
			}
			else
				this.m_categoryScrollList.RebindList();
				
		}
		/// <summary>
		/// Puts a chosen tag into its slot and selects it. Choosing a type tag also updates the
		/// transfer flag, which may start the asynchronous slot conversion, and refreshes both
		/// captions. A custom tag fills no slot and is only selected.
		/// </summary>
		private void UpdateCategorySelection(ITag _selected)
		{			
			if(_selected == null)
			{
				this.m_categoryScrollList.List = this.m_categoryList;
				this.m_categoryScrollList.Init(this.m_categoryList.Count);
				return;
			}
			if (_selected.Category == TagCategory.Income || _selected.Category == TagCategory.Expense ||
				_selected.Category == TagCategory.Split || _selected.Category == TagCategory.Transfer )
			{
				m_accountTransfer = (_selected.Category == TagCategory.Transfer);
				CheckAccountTransfer();
				SetSumLabel(_selected);
				SetAddNewLabel(_selected);
			}			
			
			switch(_selected.Category)
			{
				case TagCategory.Account:
					// In transfer mode the chosen account replaces whichever decorated slot is
					// selected. If none is selected, a decorated slot holding the same account is
					// found by ID. The early return skips the generic rebind below.
					if (m_accountTransfer)
					{
						AccountTransferDecorator ats = m_categoryScrollList.SelectedObject as AccountTransferDecorator;
						if (ats != null)
						{	
							SetAccountByCurrentSelection(ats, _selected);
						}
						else
							SetAccountFromNull(_selected);
						return;
					}
					else
						this.m_categoryList[2] = _selected;
					break;
				case TagCategory.Counterparty: 
					this.m_categoryList[1] = _selected;
					break;
				case TagCategory.Transfer:
				case TagCategory.Income:
				case TagCategory.Expense:
				case TagCategory.Split:
					this.m_categoryList[0] = _selected;
					break;
			}
			this.m_categoryScrollList.List = this.m_categoryList;
			this.m_categoryScrollList.SelectedObject = _selected;

		}

		/// <summary>
		/// Selects the decorated slot whose account ID matches. If none matches, the list is reset
		/// with Init at the item count.
		/// </summary>
		private void SetAccountFromNull(ITag _selected)
		{
			this.m_categoryScrollList.List = this.m_categoryList;
			for (int i=0;i<this.m_categoryList.Count;i++)
			{
				AccountTransferDecorator atl =  m_categoryList[i] as AccountTransferDecorator;
				if (atl !=null && atl.Account.ID == _selected.ID)
				{
					m_categoryScrollList.SelectedObject = m_categoryList[i];
					return;
				}
			}
			m_categoryScrollList.Init(this.m_categoryList.Count);
		}
		/// <summary>
		/// Rewraps the new account in the slot being replaced, keeping the slot's prefix. For
		/// example, with slot 2 selected and account B chosen, slot 2 becomes a "to" decorator
		/// around B.
		/// </summary>
		private void SetAccountByCurrentSelection(AccountTransferDecorator _currentSelected, ITag  _selected)
		{
			int i = m_categoryList.IndexOf(_currentSelected);
			m_categoryList[i] = new AccountTransferDecorator(_selected,(i == 1) ?prefixFrom:prefixTo);
			m_categoryScrollList.List = this.m_categoryList;
			m_categoryScrollList.SelectedObject = m_categoryList[i];			
		}
		/// <summary>
		/// Starts the conversion only when the transfer flag and the contents of slot 1 disagree.
		/// The root of the target category is fetched to become the new slot 1 value.
		/// </summary>
		private void CheckAccountTransfer()
		{
			if (m_accountTransfer && !(m_categoryList[1] is AccountTransferDecorator))
			{
				m_businessLogic.GetRootTag(TagCategory.Account,new GetTagsResult(SetCounterpart));
				return;
			}
			if (!m_accountTransfer && (m_categoryList[1] is AccountTransferDecorator))
			{
				m_businessLogic.GetRootTag(TagCategory.Counterparty,new GetTagsResult(SetCounterpart));
				return;
			}
		}

		/// <summary>
		/// The mismatch is checked again because the flag may have changed back before this result
		/// arrived, and converting twice would double-wrap or wrongly unwrap slot 2. Switching
		/// resets slot 1 to the fetched root, while slot 2 keeps its account, wrapped or unwrapped.
		/// </summary>
		private void SetCounterpart(TagCollection _result)
		{
			if (m_disposed)
				return;
			if (m_accountTransfer == (m_categoryList[1] is AccountTransferDecorator))
				return;
			ITag counterPart = _result[0];
			if (m_accountTransfer)
			{
				m_categoryList[1] = new AccountTransferDecorator(counterPart,prefixFrom);
				m_categoryList[2] = new AccountTransferDecorator((ITag)m_categoryList[2],prefixTo);	
			}
			else
			{
				m_categoryList[1] = counterPart;
				m_categoryList[2] = ((AccountTransferDecorator)m_categoryList[2]).Account;
			}
			m_categoryScrollList.List = this.m_categoryList;
			m_categoryScrollList.RebindList();
		}
		/// <summary>
		/// For a decorated slot, the wrapped account is used so that the lower list shows accounts.
		/// </summary>
		private void CategoryChanged(IControl _sender)
		{
			ITag t = m_categoryScrollList.SelectedObject as ITag;
			if (t != null)
			{
				this.FillTags(t);
				return;
			}
			if (m_categoryScrollList.SelectedObject is AccountTransferDecorator)
			{
				this.FillTags(((AccountTransferDecorator)m_categoryScrollList.SelectedObject).Account);
				return;
			}
		}

		/// <summary>
		/// A selected custom root opens the custom tag editor, and a split transaction opens the
		/// split list. Any other case asks the business logic for a new tag first and continues in
		/// NavigateAddTagInternal.
		/// </summary>
		private void NavigateAddTag(IControl _sender)
		{
			ApplyChanges();
			if ((m_categoryScrollList.SelectedObject is ITag) && ((ITag)m_categoryScrollList.SelectedObject).Category == TagCategory.Custom)
			{
				Navigate("EditTransactionCustomTags");
				return;
			}
			if (m_transaction.IncomeExpenseTag.Category == TagCategory.Split)
			{
				Navigate("SplitList");
				return;
			}
			m_businessLogic.CreateTag(new GetTagsResult(NavigateAddTagInternal));
		}
		private void NavigateAddTagInternal(TagCollection _result)
		{
			if (m_disposed)
				return;
			// The selected category item, unwrapped when it is a transfer decorator, becomes the
			// parent passed to the EditTag screen together with the new tag.
			ITag parent = m_categoryScrollList.SelectedObject as ITag;
			if (parent == null && m_categoryScrollList.SelectedObject is AccountTransferDecorator)
				parent = ((AccountTransferDecorator)m_categoryScrollList.SelectedObject).Account;
			if (parent != null)			
			{
				this.Context[CONTEXT_KEY_TAG_TO_EDIT] = _result[0];
				this.Context[CONTEXT_KEY_SELECTED_TAG] = parent;
				this.Navigate("EditTag");
			}
		}
		private void NavigateEditSum(IControl _sender)
		{
			ApplyChanges();
			this.Navigate("EditTransactionSum");
		}
		protected override void ScreenDispose()
		{			
		}
		/// <summary>
		/// Picking an income, expense or transfer tag flips the sum's sign to match that tag.
		/// Custom tags leave the category slots unchanged.
		/// </summary>
		private void TagChanged(IControl _sender)
		{
			ITag t = ((ScrollList)_sender).SelectedObject as ITag;
			if(t != null)
			{
				if(t.Category == TagCategory.Income ||
					t.Category == TagCategory.Expense ||
					t.Category == TagCategory.Transfer)
					m_transaction.SetSumSign(t.Sign);
				if (t.Category == TagCategory.Custom)
				{
					return;
				}
				this.UpdateCategorySelection(t);		
			}			
		}

		/// <summary>
		/// If the transaction needs currency conversion, it is sent through rate application and
		/// the converted-sum screen instead of being saved here.
		/// </summary>
		private void SaveTransaction(IControl _sender)
		{
			ApplyChanges();
			if(m_transaction.NeedsCurrencyConversion())
			{
				this.m_businessLogic.ApplyCurrencyRatesToTransaction(m_transaction, new TransactionApplyRatesResult(ApplyRatesResult));
				return;
			}
			this.m_businessLogic.SaveTransaction(this.m_transaction,new OperationResult(SaveTransactionResult));
		}
		private void ApplyRatesResult(string _errorMessage, TransactionEntry _entry, ApplyRateResult _changedSum)
		{
			if (m_disposed)
				return;
			// A null or empty message means success; the converted entry and its rate result are
			// handed on through Context.
			if (_errorMessage == null || _errorMessage == string.Empty)
			{
				this.Context[CONTEXT_KEY_SELECTED_TAG] = null;
				this.Context[CONTEXT_KEY_TRANSACTION] = _entry;
				this.Context[CONTEXT_KEY_RATE] = _changedSum;
				Navigate("EditTransactionConvertedSum");
				return;
			}
			this.ShowError(GetLocalizedString(_errorMessage));
		}
		private void SaveTransactionResult(string _errorMessage, object _transaction)
		{
			if (m_disposed)
				return;
		
			// On success the transaction returned by the save replaces the one in Context before
			// the general view opens.
			if (_errorMessage == null || _errorMessage == string.Empty)
			{
				ClearContext();
				this.Context[CONTEXT_KEY_TRANSACTION] = _transaction;
				Navigate("GeneralView");
				return;
			}
			this.ShowError(GetLocalizedString(_errorMessage));
		}

		
		/// <summary>
		/// ApplyChanges is not called, so choices made since the last navigation are not copied
		/// into the transaction.
		/// </summary>
		private void CancelBtn_OnClick(IControl _sender) 
		{ 
			ClearContext();
			this.Navigate("GeneralView");
		}
		private void ClearContext()
		{
			Context.Remove(CONTEXT_KEY_SELECTED_TAG);
		}
		#endregion

	}


  /// <summary>
  /// Display wrapper that marks an account as the source or destination of a transfer. Because it
  /// does not implement ITag, every caller checks for it separately and reads Account.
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
    /// <summary>
    /// The prefix already ends with a space, so "to " and an account named Wallet give "to Wallet".
    /// </summary>
    public override string ToString()
    {
      return m_prefix + m_account.Name;
    }
  }
}
