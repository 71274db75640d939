/*
 * Keeps a whole expense book in one static MainFile that Load reads and Save writes through
 * CompactFormatterServices. The book holds currencies, a tree of tags under category roots,
 * transaction entries, scheduled templates, rates, saved filters and budgets. The tag,
 * transaction, currency, rate, filter and budget operations answer through callbacks: queries pass
 * collections, and changes pass an error string (null on success) plus the affected object. Create
 * and Edit hand out new or cloned objects without storing them, and the matching Save validates
 * them and then inserts them or copies them onto the stored item with the same ID. Balances,
 * budgets, reports and lists come from visitors run over the transaction list, and static helpers
 * build and write a starter main.stor.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using LanraNia.Expenses.Core;
using CompactSerialization;

namespace LanraNia.Expenses.Storage {
	/// <summary>
	/// Serves both tag and transaction storage from the same book, so a change made through one
	/// side, such as removing an account, is seen at once by the other.
	/// </summary>
	public sealed class MainFileStorage : ITagStorage, ITransactionStorage {
		/// <summary>
		/// Static, so every instance reads and changes the same book; Dispose sets it to null, so
		/// it must be set again before any other call.
		/// </summary>
		internal static MainFile m_mainFile;

		public static bool TagsLoaded = false;
		/// <summary>
		/// Set to true at the end of Load and never reset in this class.
		/// </summary>
		public static bool LoadCompleted = false;

		/// <summary>
		/// Load checks this after reading the main file: while it is 0, filters are taken from a
		/// separate filter.stor file.
		/// </summary>
		internal static int MainFileVersion = 0;

		/// <summary>
		/// These three are remembered by each successful SaveTransaction so NewTransaction can
		/// prefill the next entry; unlike the book, they belong to each instance.
		/// </summary>
		private TransactionDate m_lastTransDate = null;
		private ITag m_lastPayee = null;
		private ITag m_lastAccount = null;

		public MainFileStorage() {
			// Registers MainFile with the compact serializer under type number 10006; Dispose
			// unregisters it and SaveFile registers it again before writing.
			CompactFormatterServices.RegisterCompactTypeSpecific(typeof(MainFile), 10006);
		}

		/// <summary>
		/// The main file path is plain concatenation, so _storageFilePath must end in a separator
		/// or _mainFileName must start with one, while filter.stor gets its own backslash.
		/// </summary>
		public void Load(string _storageFilePath, string _mainFileName) {
			CompactFormatterServices.ReadObjectFile(_storageFilePath + _mainFileName);
			// Only while the version is 0 are filters read from filter.stor; a missing file gives
			// an empty list, so Filters is not left unset in that case.
			if (MainFileVersion == 0) {
				string f = _storageFilePath + "\\filter.stor";
				if (File.Exists(f)) {
					m_mainFile.Filters = (ArrayList)CompactFormatterServices.ReadObjectFile(f);
				}
				else {
					m_mainFile.Filters = new ArrayList();
				}
			}
			LoadCompleted = true;
		}

		public void Save(string _storageFilePath, string _mainFileName) {
			// Writes the whole shared book as one object to the same concatenated path that Load
			// reads.
			CompactFormatterServices.SaveObjectFile(_storageFilePath + _mainFileName, m_mainFile);
		}

		public void Dispose() {
			// Clears the shared book for every instance, not only this one.
			m_mainFile = null;
			CompactFormatterServices.UnregisterCompactType(typeof(MainFile));
		}

		public void GetRootTags(GetTagsResult _callback) {
			_callback(m_mainFile.Tags);
		}

		/// <summary>
		/// Wraps the single root of the category in a new collection so the callback has the same
		/// shape as for other tag queries.
		/// </summary>
		public void GetRootTag(TagCategory _category, GetTagsResult _callback) {
			TagCollection result = TagCollection.CreateNew();
			result.Add(m_mainFile.FindRoot(_category));
			_callback(result);
		}

		/// <summary>
		/// Passes direct children only; a tag that never had a child can have null Tags, since
		/// SetTagParent only creates the collection on first use.
		/// </summary>
		public void GetTags(ITag _parent, GetTagsResult _callback) {
			_callback(((ITagInternal)_parent).Tags);
		}

		public void GetTags(TagCategory _category, GetTagsResult _callback) {
			_callback(m_mainFile.FindRoot(_category).Tags);
		}

		/// <summary>
		/// The root itself is left out; the array overload below puts each root in front of its own
		/// descendants.
		/// </summary>
		public void GetAllTags(TagCategory _category, GetTagsResult _callback) {
			_callback(GetAllTagsInternal(_category));
		}

		public void GetAllTags(TagCategory[] _category, GetTagsResult _callback) {
			TagCollection result = TagCollection.CreateNew();
			for (int ix = 0; ix < _category.Length; ++ix) {
				ITagInternal o = m_mainFile.FindRoot(_category[ix]);
				result.Add(o);
				o.Visit(result);
			}
			_callback(result);
		}

		/// <summary>
		/// Balances are as of now: entries are fed in list order until the first one dated after
		/// now, which relies on the list being kept in date order by AddSortedByDate.
		/// </summary>
		public void GetAccounts(GetAccountsResult _callback) {
			TransactionEntryCollection table = m_mainFile.TransactionEntries;
			TagCollection accounts = GetAllTagsInternal(TagCategory.Account);
			AccountSumCalculator visitor = new AccountSumCalculator(accounts, true);
			DateTime dt = DateTime.Now;
			for (int i = 0; i < table.Count; ++i) {
				TransactionEntry te = table[i];
				if (te.Date.Date > dt) {
					break;
				}
				visitor.ProcessTransaction(te);
			}

			// Each account's sum is looked up in AccountBalance by the tag object itself and
			// written back onto the tag, so the tags passed to the callback carry their current
			// balances.
			for (int i = 0; i < accounts.Count; ++i) {
				ITag current = accounts[i];
				((ITagInternal)current).SetBalance(((CurrencySum)visitor.AccountBalance[current]).Sum);
			}
			// The total is converted to the home currency with the stored rates, with no account
			// list given.
			visitor.CalculateTotal(DateTime.Now, m_mainFile.Rates, m_mainFile.Currencies.GetHomeCurrency(), null);
			_callback(accounts, visitor.TotalBalance);
		}

		/// <summary>
		/// Visit fills the collection with the root's descendants but not the root, so the list
		/// holds only real accounts, expenses and so on.
		/// </summary>
		private TagCollection GetAllTagsInternal(TagCategory _category) {
			TagCollection result = TagCollection.CreateNew();
			m_mainFile.FindRoot(_category).Visit(result);
			return result;
		}

		/// <summary>
		/// Unlike GetAllTagsInternal this puts the root first; CalculateReport uses it so the
		/// report can total at the root.
		/// </summary>
		private TagCollection GetReallyAllTagsInternal(TagCategory _category) {
			TagCollection result = TagCollection.CreateNew();
			ITagInternal o = m_mainFile.FindRoot(_category);
			result.Add(o);
			o.Visit(result);
			return result;
		}

		/// <summary>
		/// CreateTag and EditTag store nothing; the new tag or the clone only reaches the tree
		/// through SaveTag, so an edit that is never saved leaves the stored tag unchanged.
		/// </summary>
		public void CreateTag(GetTagsResult _callback) {
			TagCollection result = TagCollection.CreateNew();
			result.Add(Tag.CreateNew());
			_callback(result);
		}

		public void EditTag(ITag _tag, GetTagsResult _callback) {
			TagCollection result = TagCollection.CreateNew();
			result.Add(((Tag)_tag).Clone());
			_callback(result);
		}

		/// <summary>
		/// Three outcomes: a validation message comes back with the untouched tag, a tag with
		/// EMPTY_ID gets an ID and is attached under the parent, and otherwise the stored tag with
		/// the same ID is overwritten and repositioned.
		/// </summary>
		public void SaveTag(ITag _tag, ITag _parent, OperationResult _callback) {
			ITagInternal parent = (ITagInternal)_parent;
			ITagInternal tag = (ITagInternal)_tag;
			string s = ValidateTag(tag, parent);
			if (s != null) {
				_callback(s, tag);
				return;
			}

			if (tag.ID == IDServer.EMPTY_ID) {
				((Tag)tag).GenerateID();
				SetTagParent(tag, parent);
				_callback(null, tag);
				return;
			}

			// The search covers every descendant of the edited tag's category root, so a nested
			// tag is found too; if the ID is in no tree of that category, the caller gets "can't
			// find tag".
			TagCollection list = GetAllTagsInternal(tag.Category);
			for (int i = 0; i < list.Count; ++i) {
				ITagInternal item = (ITagInternal)list[i];
				if (item.ID == tag.ID) {
					((Tag)item).CopyFrom((Tag)tag);
					// Either way the item first leaves its current parent's list, because
					// AddSorted only inserts; the first branch then attaches it under the given
					// parent, the second puts it back under the same parent in sorted position.
					if (parent.ID != tag.ID) {
						((ITagInternal)item.Parent).Tags.Remove(item);
						SetTagParent(item, parent);
					}
					else {
						((ITagInternal)item.Parent).Tags.Remove(item);
						((ITagInternal)item.Parent).Tags.AddSorted(item);
					}
					// The callback gets the stored item, not the edited copy, so callers should go
					// on with the returned object.
					_callback(null, item);
					return;
				}
			}
			_callback("can't find tag", tag);
		}

		public void RemoveTag(ITag _tag, OperationResult _callback) {
			ITagInternal tag = (ITagInternal)_tag;
			// System tags (any kind but User) can't be removed; tags with children or used by a
			// transaction can't either.
			if (tag.Kind != TagKind.User) {
				_callback("system tag", tag);
				return;
			}
			if (tag.Tags != null && tag.Tags.Count > 0) {
				_callback("has children", tag);
				return;
			}

			// Every entry's tags are scanned; one match is enough to refuse, and nothing is
			// changed until all checks have passed.
			for (int i = 0; i < m_mainFile.TransactionEntries.Count; ++i) {
				TransactionEntry et = m_mainFile.TransactionEntries[i];
				if (et.Tags.Contains(tag)) {
					_callback("used in transaction", tag);
					return;
				}
			}
			((ITagInternal)tag.Parent).Tags.Remove(tag);
			// Clears the default account if it is the removed tag, so NewTransaction stops
			// offering a tag that is no longer in the tree.
			if (m_mainFile.DefaultAccount != null && m_mainFile.DefaultAccount.Equals(tag)) {
				m_mainFile.DefaultAccount = null;
			}
			_callback(null, null);
		}

		/// <summary>
		/// Both directions are set, the child in the parent's sorted list and the parent on the
		/// child, because SaveTag and RemoveTag later detach a tag through its Parent's Tags.
		/// </summary>
		private static void SetTagParent(ITagInternal _tag, ITagInternal _parent) {
			if (_parent.Tags == null) {
				_parent.Tags = TagCollection.CreateNew();
			}
			_parent.Tags.AddSorted(_tag);
			_tag.SetParent(_parent);
		}

		/// <summary>
		/// Returns the first failing rule as a message, or null when the tag may be saved.
		/// </summary>
		private string ValidateTag(ITagInternal _tag, ITagInternal _parent) {
			if (_tag.Name == null || _tag.Name.Length == 0) {
				return "empty name";
			}
			// A null parent is refused, and so is a new tag whose parent also still has EMPTY_ID,
			// since the second test only holds when both IDs are EMPTY_ID.
			if (_parent == null || (_tag.ID == IDServer.EMPTY_ID && _parent.ID == _tag.ID)) {
				return "parent not set";
			}
			// A tag that has children is refused when its HasChild reports the proposed parent.
			if (_tag.Tags != null && _tag.HasChild(_parent)) {
				return "invalid parent";
			}
			// The case is chosen by the parent's category, so any tag placed under the account
			// root or under an account must have a currency; other categories pass.
			switch (_parent.Category) {
				case TagCategory.Account:
					if (_tag.Currency == null) {
						return "currency not set";
					}
					return null;
				case TagCategory.Expense:
				case TagCategory.Counterparty:
				case TagCategory.Custom:
				default:
					return null;
			}
		}

		public void GetParentTag(ITag _tag, GetTagsResult _callback) {
			ITagInternal tag = (ITagInternal)_tag;
			TagCollection result = TagCollection.CreateNew();
			result.Add(tag.Parent);
			_callback(result);
		}

		/// <summary>
		/// A null filter gives all stored entries with the balance as of now; a filter gives only
		/// the matching entries and a balance over them.
		/// </summary>
		public void GetTransactions(ITransactionFilter _filter, GetTransactionsResult _callback) {
			if (_filter != null) {
				GetTransactionsFiltered(_filter, _callback);
				return;
			}
			GetTransactions(_callback);
		}

		/// <summary>
		/// One visit both sums and collects the matching entries; the result is sized for every
		/// entry and then trimmed, and the total is taken at the filter's EndDate over the filter's
		/// AccountIDs.
		/// </summary>
		private void GetTransactionsFiltered(ITransactionFilter _filter, GetTransactionsResult _callback) {
			TagCollection accounts = GetAllTagsInternal(TagCategory.Account);
			AccountSumCalculator visitor = new AccountSumCalculator(accounts, false);
			TransactionEntryCollection result = TransactionEntryCollection.CreateNew(m_mainFile.TransactionEntries.Count);
			FilterProcessor proc = new FilterProcessor();
			proc.Filter = _filter;
			proc.Proc = visitor;
			proc.Result = result;
			m_mainFile.TransactionEntries.VisitAll(proc);
			result.Trim();
			visitor.CalculateTotal(_filter.EndDate, m_mainFile.Rates, m_mainFile.Currencies.GetHomeCurrency(), _filter.AccountIDs);
			_callback(result, visitor.TotalBalance);
		}

		/// <summary>
		/// Hands over the stored list as it is, while the balance counts entries only up to the
		/// first one dated after now.
		/// </summary>
		private void GetTransactions(GetTransactionsResult _callback) {
			TagCollection accounts = GetAllTagsInternal(TagCategory.Account);
			AccountSumCalculator visitor = new AccountSumCalculator(accounts, true);
			TransactionEntryCollection result = m_mainFile.TransactionEntries;
			DateTime dt = DateTime.Now;
			for (int i = 0; i < m_mainFile.TransactionEntries.Count; ++i) {
				TransactionEntry te = m_mainFile.TransactionEntries[i];
				if (te.Date.Date > dt) {
					break;
				}
				visitor.ProcessTransaction(te);
			}
			visitor.CalculateTotal(DateTime.Now, m_mainFile.Rates, m_mainFile.Currencies.GetHomeCurrency(), null);
			_callback(result, visitor.TotalBalance);
		}

		public void CreateTransaction(GetTransactionsResult _callback) {
			TransactionEntryCollection result = TransactionEntryCollection.CreateNew();
			result.Add(NewTransaction());
			_callback(result, null);
		}

		/// <summary>
		/// Starts from the category roots as placeholders, then fills in the last saved date (or
		/// now), the last saved account (or the default account) and the last saved payee; when no
		/// account is known the entry keeps the account root, which ValidateTransaction refuses
		/// until one is chosen.
		/// </summary>
		private TransactionEntry NewTransaction() {
			TransactionEntry te = TransactionEntry.CreateNew();
			te.AccountTag = m_mainFile.FindRoot(TagCategory.Account);
			te.CounterpartyTag = m_mainFile.FindRoot(TagCategory.Counterparty);
			te.IncomeExpenseTag = m_mainFile.FindRoot(TagCategory.Expense);
			te.Sum = decimal.Negate(0);

			if (m_lastTransDate != null) {
				te.Date = m_lastTransDate;
			}
			else {
				te.Date = new TransactionDate(DateTime.Now);
			}
			if (m_lastAccount != null) {
				te.AccountTag = m_lastAccount;
			}
			else if (m_mainFile.DefaultAccount != null) {
				te.AccountTag = m_mainFile.DefaultAccount;
			}
			if (m_lastPayee != null) {
				te.CounterpartyTag = m_lastPayee;
			}
			return te;
		}

		/// <summary>
		/// Here this does the same as CreateTransaction and stores nothing.
		/// </summary>
		public void CreateTransactionImmediately(GetTransactionsResult _callback) {
			CreateTransaction(_callback);
		}

		/// <summary>
		/// The split comes from the parent entry with its category reset to the expense root and a
		/// zero sum; nothing is added to the book here.
		/// </summary>
		public void CreateSplit(TransactionEntry _parent, GetTransactionsResult _callback) {
			TransactionEntryCollection result = TransactionEntryCollection.CreateNew();
			TransactionEntry te = _parent.CreateSplit();
			te.IncomeExpenseTag = m_mainFile.FindRoot(TagCategory.Expense);
			te.Sum = decimal.Negate(0);

			result.Add(te);
			_callback(result, null);
		}

		public void EditTransaction(TransactionEntry _entry, GetTransactionsResult _callback) {
			TransactionEntryCollection result = TransactionEntryCollection.CreateNew();
			result.Add(_entry.Clone());
			_callback(result, null);
		}

		/// <summary>
		/// A validation message returns with a null third argument; otherwise the third argument is
		/// what TransactionRateProcessor computes from the stored rates.
		/// </summary>
		public void ApplyCurrencyRatesToTransaction(TransactionEntry _entry, TransactionApplyRatesResult _callback) {
			string res = ValidateTransaction(_entry);
			if (res != null) {
				_callback(res, _entry, null);
				return;
			}

			TransactionRateProcessor proc = new TransactionRateProcessor(m_mainFile.Rates);
			_callback(null, _entry, proc.ProcessTransaction(_entry));
		}

		/// <summary>
		/// For each scheduled template dated before now, adds one instance per missed occurrence
		/// and moves the template's date on through its schedule; for example, a template three
		/// periods behind yields three instances and ends dated after now. GetNextOccurence must
		/// return a later date, or the while loop does not end.
		/// </summary>
		public void InsertScheduledTransactions(GetTransactionsResult _callback) {
			TransactionEntryCollection result = TransactionEntryCollection.CreateNew();
			DateTime dt = DateTime.Now;
			for (int i = 0; i < m_mainFile.ScheduledTransactions.Count; ++i) {
				TransactionEntry scheduled = m_mainFile.ScheduledTransactions[i];
				while (scheduled.Date.Date < dt) {
					TransactionEntry instance = scheduled.GetSheduledInstance(scheduled.Date.Date);
					m_mainFile.TransactionEntries.AddSortedByDate(instance);
					result.Add(instance);
					scheduled.Date = new TransactionDate(scheduled.Schedule.GetNextOccurence(scheduled.Date.Date));
				}
			}

			// Each template is also an entry in TransactionEntries, so moving its date breaks date
			// order until it is removed and re-added; this runs for every template, moved or not.
			for (int i = 0; i < m_mainFile.ScheduledTransactions.Count; ++i) {
				// when date is changed by user we have to resort list of transactions
				m_mainFile.TransactionEntries.Remove(m_mainFile.ScheduledTransactions[i]);
				m_mainFile.TransactionEntries.AddSortedByDate(m_mainFile.ScheduledTransactions[i]);
			}

			// callback for moving scheduled transactions to list
			if (_callback != null) {
				// SaveTransaction passes null here, so only outside callers get the new instances.
				_callback(result, null);
			}
		}

		/// <summary>
		/// The order matters: validate, remember date, account and payee for NewTransaction, set a
		/// default account if there is none, then insert or update.
		/// </summary>
		public void SaveTransaction(TransactionEntry _entry, OperationResult _callback) {
			string res = ValidateTransaction(_entry);
			if (res != null) {
				_callback(res, _entry);
				return;
			}
			m_lastTransDate = _entry.Date;
			m_lastAccount = _entry.AccountTag;
			// Only a real payee is remembered; a transfer's counterparty is an account, and it
			// would otherwise be offered as the next payee.
			if (_entry.CounterpartyTag.Category == TagCategory.Counterparty) {
				m_lastPayee = _entry.CounterpartyTag;
			}
			if (m_mainFile.DefaultAccount == null) {
				m_mainFile.DefaultAccount = (ITagInternal)_entry.AccountTag;
			}

			// A new entry gets an ID and a date-sorted place; if it has a schedule it becomes a
			// template at once, and catching up can add instances dated before now.
			if (_entry.ID == IDServer.EMPTY_ID) {
				_entry.GenerateID();
				m_mainFile.TransactionEntries.AddSortedByDate(_entry);
				if (_entry.Schedule != null) {
					m_mainFile.ScheduledTransactions.Add(_entry);
					InsertScheduledTransactions(null);
				}

				_callback(null, _entry);
				return;
			}

			// An update copies onto the stored entry and re-inserts it by date, since the date may
			// have changed, and then adds it to or drops it from the templates to match whether it
			// now has a schedule.
			for (int x = m_mainFile.TransactionEntries.Count - 1; x >= 0; --x) {
				TransactionEntry item = m_mainFile.TransactionEntries[x];
				if (item.ID == _entry.ID) {
					item.CopyFrom(_entry);
					m_mainFile.TransactionEntries.Remove(item);
					m_mainFile.TransactionEntries.AddSortedByDate(item);
					if (item.Schedule != null) {
						if (!m_mainFile.ScheduledTransactions.Contains(item)) {
							m_mainFile.ScheduledTransactions.Add(item);
						}
						InsertScheduledTransactions(null);
					}
					if (item.Schedule == null && m_mainFile.ScheduledTransactions.Contains(item)) {
						m_mainFile.ScheduledTransactions.Remove(item);
					}

					_callback(null, item);
					return;
				}
			}
			_callback("can't find transaction", _entry);
		}

		/// <summary>
		/// Removes the entry from the list and from the templates; instances it already produced
		/// stay in the list.
		/// </summary>
		public void RemoveTransaction(TransactionEntry _entry, OperationResult _callback) {
			m_mainFile.TransactionEntries.Remove(_entry);
			if (_entry.Schedule != null && m_mainFile.ScheduledTransactions.Contains(_entry)) {
				m_mainFile.ScheduledTransactions.Remove(_entry);
			}
			_callback(null, null);
		}

		public void GetFilters(GetListResult _callback) {
			_callback(m_mainFile.Filters);
		}

		/// <summary>
		/// ID 0 means new and gets a generated ID; a known ID first removes the stored filter, and
		/// in both cases the entry goes to the front, so the most recently saved filter is listed
		/// first.
		/// </summary>
		public void SaveFilter(TransactionListFilter _entry, OperationResult _callback) {
			if (_entry.ID == 0) {
				_entry.ID = IDServer.GenerateID();
			}
			else {
				for (int i = 0; i < m_mainFile.Filters.Count; ++i) {
					if (((TransactionListFilter)m_mainFile.Filters[i]).ID == _entry.ID) {
						m_mainFile.Filters.RemoveAt(i);
						break;
					}
				}
			}

			if (_entry.Name == null || _entry.Name == string.Empty) {
				GenerateFilterName(_entry);
			}
			m_mainFile.Filters.Insert(0, _entry);
			_callback(null, _entry);
		}

		/// <summary>
		/// Name rules, first hit wins: the date range, the first expense (only if its name is
		/// found), then the first payee, account or custom tag, then SumAbove and SumBelow (-1
		/// means unset), and last the filter count. For example, a filter without dates whose first
		/// expense ID names "Food" becomes "Food...".
		/// </summary>
		private void GenerateFilterName(TransactionListFilter _entry) {
			if (_entry.StartDate != DateTime.MinValue || _entry.EndDate != DateTime.MaxValue) {
				_entry.Name = _entry.StartDate.ToString("d", TransactionDate.s_format) + " - " + _entry.EndDate.ToString("d", TransactionDate.s_format);
				return;
			}
			string s;
			if (_entry.ExpenseIDs.Count > 0) {
				s = FindTagName(TagCategory.Expense, (int)_entry.ExpenseIDs[0]);
				if (s != string.Empty) {
					_entry.Name = s + "...";
					return;
				}
			}
			if (_entry.CounterpartIDs.Count > 0) {
				_entry.Name = FindTagName(TagCategory.Counterparty, (int)_entry.CounterpartIDs[0]) + "...";
				return;
			}
			if (_entry.AccountIDs.Count > 0) {
				_entry.Name = FindTagName(TagCategory.Account, (int)_entry.AccountIDs[0]) + "...";
				return;
			}
			if (_entry.CustomIDs.Count > 0) {
				_entry.Name = FindTagName(TagCategory.Custom, (int)_entry.CustomIDs[0]) + "...";
				return;
			}
			if (_entry.SumAbove != -1) {
				_entry.Name = ">" + _entry.SumAbove.ToString();
				return;
			}
			if (_entry.SumBelow != -1) {
				_entry.Name = "<" + _entry.SumBelow.ToString();
				return;
			}

			// The count is taken before the entry is inserted: a new filter with nothing set,
			// saved while two filters exist, is named "2".
			_entry.Name = m_mainFile.Filters.Count.ToString();
		}

		/// <summary>
		/// Looks only at the direct children of the category root, so a nested tag gives an empty
		/// string; a payee, account or custom ID that is not found then yields a name of just
		/// "...".
		/// </summary>
		private string FindTagName(TagCategory _category, int _id) {
			TagCollection list = m_mainFile.FindRoot(_category).Tags;
			for (int i = 0; i < list.Count; ++i) {
				if (list[i].ID == _id) {
					return list[i].Name;
				}
			}
			return string.Empty;
		}

		public void RemoveFilter(TransactionListFilter _entry, OperationResult _callback) {
			m_mainFile.Filters.Remove(_entry);
			_callback(null, null);
		}

		public void GetBudgets(GetListResult _callback) {
			// Budgets are recalculated on every call, so their actual balances match the current
			// entries and the current time.
			CalcBudgets();
			_callback(m_mainFile.Budgets);
		}

		/// <summary>
		/// Each budget is set to the current time with SetDates and paired by index with its own
		/// calculator; with Break false, an entry is counted in every budget that accepts it, and
		/// each total is taken at now in the budget's own currency over its accounts.
		/// </summary>
		private void CalcBudgets() {
			ArrayList result = m_mainFile.Budgets;
			DateTime dt = DateTime.Now;
			TagCollection accounts = GetAllTagsInternal(TagCategory.Account);
			ArrayList visitors = new ArrayList(result.Count);
			int i;
			for (i = 0; i < result.Count; ++i) {
				((Budget)result[i]).SetDates(dt);
				visitors.Add(new AccountSumCalculator(accounts, false));
			}

			BudgetTransactionProcessor proc = new BudgetTransactionProcessor();
			proc.Break = false;
			proc.Budgets = result;
			proc.Calculators = visitors;
			m_mainFile.TransactionEntries.VisitAll(proc);
			for (i = 0; i < result.Count; ++i) {
				AccountSumCalculator visitor = (AccountSumCalculator)visitors[i];
				Budget b = (Budget)result[i];
				visitor.CalculateTotal(dt, m_mainFile.Rates, b.LowestBalance.Currency, b.AccountIDs);
				b.ActualBalance = visitor.TotalBalance;
			}
		}

		/// <summary>
		/// Fills in a missing name and currency first (the home currency by default); ID 0 appends
		/// a new budget, otherwise the data is copied onto every stored budget with that ID, and
		/// the error is reported only if none matched.
		/// </summary>
		public void SaveBudget(Budget _entry, OperationResult _callback) {
			string res = null;
			if (_entry.Name == null || _entry.Name == string.Empty) {
				GenerateBudgetName(_entry);
			}
			if (_entry.LowestBalance.Currency == null) {
				_entry.LowestBalance.Currency = m_mainFile.Currencies.GetHomeCurrency();
			}

			if (_entry.ID == 0) {
				_entry.ID = IDServer.GenerateID();
				m_mainFile.Budgets.Add(_entry);
			}
			else {
				res = "can't find budget";
				for (int i = 0; i < m_mainFile.Budgets.Count; ++i) {
					Budget budget = (Budget)m_mainFile.Budgets[i];
					if (budget.ID == _entry.ID) {
						budget.CopyFrom(_entry);
						res = null;
					}
				}
			}

			_callback(res, _entry);
		}

		/// <summary>
		/// Same order as GenerateFilterName without the date and sum steps; a budget with no tags
		/// at all is named "budget".
		/// </summary>
		private void GenerateBudgetName(Budget _entry) {
			string s;
			if (_entry.ExpenseIDs.Count > 0) {
				s = FindTagName(TagCategory.Expense, (int)_entry.ExpenseIDs[0]);
				if (s != string.Empty) {
					_entry.Name = s + "...";
					return;
				}
			}
			if (_entry.CounterpartIDs.Count > 0) {
				_entry.Name = FindTagName(TagCategory.Counterparty, (int)_entry.CounterpartIDs[0]) + "...";
				return;
			}
			if (_entry.AccountIDs.Count > 0) {
				_entry.Name = FindTagName(TagCategory.Account, (int)_entry.AccountIDs[0]) + "...";
				return;
			}
			if (_entry.CustomIDs.Count > 0) {
				_entry.Name = FindTagName(TagCategory.Custom, (int)_entry.CustomIDs[0]) + "...";
				return;
			}
			_entry.Name = "budget";
		}

		public void RemoveBudget(Budget _entry, OperationResult _callback) {
			m_mainFile.Budgets.Remove(_entry);
			_callback(null, null);
		}

		/// <summary>
		/// Builds one budget copy per period, from the period containing the first transaction up
		/// to the one after the current period, then sums them all in one visit.
		/// </summary>
		public void GetBudgetReport(Budget _entry, GetListResult _callback) {
			ArrayList result = new ArrayList();
			if (_entry.Period == null || m_mainFile.TransactionEntries.Count == 0) {
				_callback(result);
				return;
			}

			Budget current = (Budget)_entry.Clone();
			current.SetDates(DateTime.Now);
			DateTime dt = current.StartDate;
			result.Add(current);

			Budget next = (Budget)_entry.Clone();
			// The next period is put at the front so that, after the reversal below, it ends up
			// last.
			next.SetDates(current.Period.NextRefDate(dt, Sign.Plus));
			result.Insert(0, next);

			// The list is kept in date order, so element 0 carries the earliest date; copies for
			// earlier periods are added until one starts before that date or the list reaches 100
			// entries, which leaves room for at most 98 past periods.
			DateTime transdt = m_mainFile.TransactionEntries[0].Date.Date;
			while (dt >= transdt && result.Count < 100) {
				Budget bg = (Budget)_entry.Clone();
				dt = bg.Period.NextRefDate(dt, Sign.Minus);
				bg.SetDates(dt);
				result.Add(bg);
			}
			// Reversal puts the list oldest first: [next, current, prev1, prev2] becomes [prev2,
			// prev1, current, next].
			result.Reverse();

			TagCollection accounts = GetAllTagsInternal(TagCategory.Account);
			ArrayList visitors = new ArrayList(result.Count);
			int i;
			for (i = 0; i < result.Count; ++i) {
				visitors.Add(new AccountSumCalculator(accounts, false));
			}

			BudgetTransactionProcessor proc = new BudgetTransactionProcessor();
			// With Break true, each entry is counted only in the first budget in the list that
			// accepts it, going from the oldest period forward.
			proc.Break = true;
			proc.Budgets = result;
			proc.Calculators = visitors;
			m_mainFile.TransactionEntries.VisitAll(proc);
			for (i = 0; i < result.Count; ++i) {
				AccountSumCalculator visitor = (AccountSumCalculator)visitors[i];
				Budget bg = (Budget)result[i];
				// Each period is totalled at its own EndDate, so later entries are not converted
				// at that period's rates.
				visitor.CalculateTotal(bg.EndDate, m_mainFile.Rates, bg.LowestBalance.Currency, bg.AccountIDs);
				bg.ActualBalance = visitor.TotalBalance;
			}

			_callback(result);
		}

		/// <summary>
		/// Rules are checked in order and the first failure is returned. The sign test refuses only
		/// opposite signs: -10 with -8 passes, -10 with 5 gives -50 and fails, and a zero on either
		/// side passes.
		/// </summary>
		private string ValidateTransaction(TransactionEntry _entry) {
			if (_entry.Sum * _entry.SumAccountCurrency < 0) {
				return "amount has wrong sign";
			}
			if (_entry.AccountTag.Kind == TagKind.Root) {
				return "account not set";
			}
			if (_entry.IncomeExpenseTag.Category == TagCategory.Transfer) {
				// A transfer needs a real account as counterparty: the Account category alone is
				// not enough, because ParentCount 0 still refuses the account root itself.
				if (_entry.CounterpartyTag.Category != TagCategory.Account || _entry.CounterpartyTag.ParentCount == 0) {
					return "account not set";
				}
			}
			// A split must add up to the entry's own sum exactly.
			if (_entry.IncomeExpenseTag.Category == TagCategory.Split && _entry.RecalcSplitSum().Sum != _entry.Sum) {
				return "invalid split total";
			}
			return null;
		}

		public void GetCurrencies(GetCurrenciesResult _callback) {
			_callback(m_mainFile.Currencies);
		}

		public void CreateCurrency(GetCurrenciesResult _callback) {
			CurrencyCollection result = CurrencyCollection.CreateNew();
			result.Add(Currency.CreateNew());
			_callback(result);
		}

		public void EditCurrency(Currency _currency, GetCurrenciesResult _callback) {
			CurrencyCollection result = CurrencyCollection.CreateNew();
			result.Add(_currency.Clone());
			_callback(result);
		}

		/// <summary>
		/// A new currency is added and optionally made home; an existing one is overwritten in
		/// place, and the stored object goes back to the caller.
		/// </summary>
		public void SaveCurrency(Currency _currency, bool _home, OperationResult _callback) {
			if (_currency.ID == IDServer.EMPTY_ID) {
				_currency.GenerateID();
				m_mainFile.Currencies.Add(_currency);
				if (_home) {
					m_mainFile.Currencies.SetHomeCurrency(_currency);
				}
				_callback(null, _currency);
				return;
			}

			for (int i = 0; i < m_mainFile.Currencies.Count; ++i) {
				Currency current = m_mainFile.Currencies[i];
				if (current.ID == _currency.ID) {
					current.CopyFrom(_currency);
					if (_home) {
						m_mainFile.Currencies.SetHomeCurrency(current);
					}

					_callback(null, current);
					return;
				}
			}
			_callback("can't find currency", _currency);
		}

		public void SetHomeCurrency(Currency _currency, OperationResult _callback) {
			m_mainFile.Currencies.SetHomeCurrency(_currency);
			_callback(null, _currency);
		}

		/// <summary>
		/// Refuses the home currency, then any use by an account, a transaction or either side of a
		/// rate; the first hit is reported and nothing is removed.
		/// </summary>
		public void RemoveCurrency(Currency _currency, OperationResult _callback) {
			if (_currency.IsHome) {
				_callback("can't delete home currency", _currency);
				return;
			}

			TagCollection accounts = GetAllTagsInternal(TagCategory.Account);
			for (int i = 0; i < accounts.Count; ++i) {
				ITag current = accounts[i];
				if (_currency.Equals(current.Currency)) {
					_callback("used in account", _currency);
					return;
				}
			}

			for (int i = 0; i < m_mainFile.TransactionEntries.Count; ++i) {
				TransactionEntry current = m_mainFile.TransactionEntries[i];
				if (_currency.Equals(current.TransactionCurrency)) {
					_callback("used in transaction", _currency);
					return;
				}
			}

			for (int i = 0; i < m_mainFile.Rates.Count; ++i) {
				CurrencyRate current = m_mainFile.Rates[i];
				if (_currency.Equals(current.CurrencyFrom) || _currency.Equals(current.CurrencyTo)) {
					_callback("used in rate", _currency);
					return;
				}
			}

			m_mainFile.Currencies.Remove(_currency);
			_callback(null, null);
		}

		public void GetRates(GetRatesResult _callback) {
			_callback(m_mainFile.Rates);
		}

		public void CreateRate(GetRatesResult _callback) {
			CurrencyRateCollection result = CurrencyRateCollection.CreateNew();
			result.Add(CurrencyRate.CreateNew());
			_callback(result);
		}

		public void EditRate(CurrencyRate _rate, GetRatesResult _callback) {
			CurrencyRateCollection result = CurrencyRateCollection.CreateNew();
			result.Add(_rate.Clone());
			_callback(result);
		}

		/// <summary>
		/// After validation a new rate is appended; an updated one is copied and then removed and
		/// re-added, which moves it to the end of the list.
		/// </summary>
		public void SaveRate(CurrencyRate _rate, OperationResult _callback) {
			string res = ValidateRate(_rate);
			if (res != null) {
				_callback(res, _rate);
				return;
			}
			if (_rate.ID == IDServer.EMPTY_ID) {
				_rate.GenerateID();
				m_mainFile.Rates.Add(_rate);
				_callback(null, _rate);
				return;
			}

			for (int i = 0; i < m_mainFile.Rates.Count; ++i) {
				CurrencyRate current = m_mainFile.Rates[i];
				if (current.ID == _rate.ID) {
					current.CopyFrom(_rate);
					m_mainFile.Rates.Remove(current);
					m_mainFile.Rates.Add(current);
					_callback(null, current);
					return;
				}
			}
			_callback("can't find rate", _rate);
		}

		private string ValidateRate(CurrencyRate _entry) {
			// A rate must be positive, name two currencies and not convert a currency to itself.
			if (_entry.RateValue <= 0) {
				return "invalid rate";
			}
			if (_entry.CurrencyFrom == null || _entry.CurrencyTo == null) {
				return "currency not set";
			}
			if (_entry.CurrencyFrom.Equals(_entry.CurrencyTo)) {
				return "same currency";
			}
			return null;
		}

		public void RemoveRate(CurrencyRate _rate, OperationResult _callback) {
			m_mainFile.Rates.Remove(_rate);
			_callback(null, null);
		}

		public void SetBeginningBalance(ITag _account, decimal _sum, OperationResult _callback) {
			((ITagInternal)_account).SetBeginningBalance(_sum);
			_callback(null, _account);
		}

		/// <summary>
		/// Only direct children of the account root are accepted, so a nested account gets "unknown
		/// account"; afterwards every direct child's default flag is reset so only the selected one
		/// is marked.
		/// </summary>
		public void SetDefaultAccount(ITag _selected, OperationResult _result) {
			if (_selected.Category != TagCategory.Account) {
				_result("not an account", _selected);
				return;
			}

			TagCollection list = m_mainFile.FindRoot(TagCategory.Account).Tags;
			if (!list.Contains(_selected)) {
				_result("unknown account", _selected);
				return;
			}

			m_mainFile.DefaultAccount = (ITagInternal)_selected;
			for (int i = 0; i < list.Count; ++i) {
				((ITagInternal)list[i]).SetDefault(list[i].Equals(_selected));
			}
			_result(null, _selected);
		}

		/// <summary>
		/// Filtered entries are fed to the calculator, which then converts everything to the home
		/// currency at the filter's EndDate; a report without a group is grouped at the category
		/// root, and the same report object is passed back filled in.
		/// </summary>
		public void CalculateReport(Report _report, GetReportResult _callback) {
			ReportCalculator calc = new ReportCalculator(GetReallyAllTagsInternal(_report.Category), m_mainFile.Currencies);
			ReportProcessor proc = new ReportProcessor();
			proc.Filter = _report.Filter;
			proc.Report = calc;
			m_mainFile.TransactionEntries.VisitAll(proc);
			calc.RecalcToOneCurrency(m_mainFile.Currencies.GetHomeCurrency(), m_mainFile.Rates, _report.Filter.EndDate);
			if (_report.Group == null) {
				_report.Group = m_mainFile.FindRoot(_report.Category);
			}
			_report.ReportEntries = calc.GetReport((ITagInternal)_report.Group);
			_callback(_report);
		}

		/// <summary>
		/// Replaces every entry the filter accepts with one summary entry. The account for it is
		/// the default account, else the first account, else the call fails; a filter naming
		/// exactly one account uses that account instead.
		/// </summary>
		public void Purge(ITransactionFilter _filter, OperationResult _callback) {
			TagCollection accounts = GetAllTagsInternal(TagCategory.Account);
			ITag acctag = m_mainFile.DefaultAccount;
			if (acctag == null && accounts.Count > 0) {
				acctag = accounts[0];
			}
			if (acctag == null) {
				_callback("empty accounts", null);
				return;
			}

			int i;
			if (_filter.AccountIDs.Count == 1) {
				for (i = 0; i < accounts.Count; ++i) {
					if (accounts[i].ID == (int)_filter.AccountIDs[0]) {
						acctag = accounts[i];
						break;
					}
				}
			}

			AccountSumCalculator visitor = new AccountSumCalculator(accounts, false);
			// Iterates over a separate ArrayList copy, so removing entries from the stored list
			// does not shift the positions still to be visited.
			ArrayList entries = new ArrayList(m_mainFile.TransactionEntries.AsArray);
			for (i = 0; i < entries.Count; ++i) {
				TransactionEntry te = (TransactionEntry)entries[i];
				if (_filter.IsInFilter(te)) {
					visitor.ProcessTransaction(te);
					m_mainFile.TransactionEntries.Remove(te);
				}
			}
			// The removed entries are totalled at the filter's EndDate in the chosen account's
			// currency, over the filter's accounts.
			visitor.CalculateTotal(_filter.EndDate, m_mainFile.Rates, acctag.Currency, _filter.AccountIDs);

			DateTime dt = DateTime.Now;
			// The summary entry is dated at the filter's EndDate, or at now if that is earlier, so
			// it never lands in the future.
			if (_filter.EndDate < dt) {
				dt = _filter.EndDate;
			}
			// The category is the first income child marked BeginningBalance or named "Beginning
			// balance", checked in list order; without one, the income root itself is used.
			ITagInternal it = m_mainFile.FindRoot(TagCategory.Income);
			if (it.Tags != null) {
				for (i = 0; i < it.Tags.Count; ++i) {
					if (it.Tags[i].Kind == TagKind.BeginningBalance) {
						it = (ITagInternal)it.Tags[i];
						break;
					}
					if (it.Tags[i].Name == "Beginning balance") {
						it = (ITagInternal)it.Tags[i];
						break;
					}
				}
			}
			TransactionEntry xac = TransactionEntry.CreateNew();
			xac.AccountTag = acctag;
			xac.CounterpartyTag = m_mainFile.FindRoot(TagCategory.Counterparty);
			xac.IncomeExpenseTag = it;
			xac.Sum = visitor.TotalBalance.Sum;
			xac.Date = new TransactionDate(dt);
			xac.GenerateID();
			m_mainFile.TransactionEntries.AddSortedByDate(xac);
			// Reports success through the message parameter, with the date passed as the object.
			_callback("purged to date: ", dt);
		}

		/// <summary>
		/// Writes a header and then one row per entry the filter accepts; custom tags go into one
		/// field, each tag followed by ";".
		/// </summary>
		public void ExportToCSV(string _path, ITransactionFilter _filter, OperationResult _result) {
			TransactionEntryCollection list = GetTransactionList(_filter);
			StringBuilder sb = new StringBuilder();
			// The writer is opened before the try, so a failure to open the file goes to the
			// caller instead of being reported as "disk error".
			StreamWriter sw = new StreamWriter(_path, false);
			try {
				sw.WriteLine(string.Join(",", new string[]{"Date", "Sum", "Currency", "Category", "Payee", "Account", "Tags"}));
				for (int i = 0; i < list.Count; ++i) {
					TransactionEntry te = list[i];
					// The builder is reused for each row and cleared here, so tags don't carry
					// over from the previous entry.
					sb.Length = 0;
					TagCollection tags = te.CustomTags;
					for (int j = 0; j < tags.Count; ++j) {
						sb.Append(tags[j] + ";");
					}
					sw.WriteLine(string.Join(",", new string[] { CsvField(te.Date.ToString()), CsvField(te.Sum.ToString()), CsvField(te.TransactionCurrency.ToString()), CsvField(te.IncomeExpenseTag.Name), CsvField(te.CounterpartyTag.Name), CsvField(te.AccountTag.Name), CsvField(sb.ToString()) }));
				}
			}
			catch (IOException) {
				// Only IOException is turned into a message, and the finally block still closes
				// the file; other exceptions reach the caller.
				_result("disk error", null);
				return;
			}
			finally {
				sw.Close();
			}
			_result("Exported OK", null);
		}

		// A field holding a comma, a quote or a line break is quoted, its quotes doubled.
		private static string CsvField(string _field) {
			// For example a,b becomes "a,b", and say "hi" becomes "say ""hi""" with the inner
			// quotes doubled.
			if (_field.IndexOfAny(new char[] { ',', '"', '\r', '\n' }) < 0) return _field;
			return "\"" + _field.Replace("\"", "\"\"") + "\"";
		}

		/// <summary>
		/// With a null filter ListProcessor takes every entry; the result is sized for all entries
		/// and trimmed afterwards.
		/// </summary>
		private TransactionEntryCollection GetTransactionList(ITransactionFilter _filter) {
			TransactionEntryCollection result = TransactionEntryCollection.CreateNew(m_mainFile.TransactionEntries.Count);
			ListProcessor proc = new ListProcessor();
			proc.Filter = _filter;
			proc.Result = result;
			m_mainFile.TransactionEntries.VisitAll(proc);
			result.Trim();
			return result;
		}

		/// <summary>
		/// Sums and collects each accepted entry in the same pass, so the list and the balance
		/// always cover the same entries.
		/// </summary>
		private class FilterProcessor : ITransactionVisitor {
			public ITransactionFilter Filter;
			public ITransactionVisitor Proc;
			public TransactionEntryCollection Result;

			public void ProcessTransaction(TransactionEntry _entry) {
				if (Filter.IsInFilter(_entry)) {
					Proc.ProcessTransaction(_entry);
					Result.Add(_entry);
				}
			}
		}

		/// <summary>
		/// Budgets and Calculators are paired by index and must have the same length; Break decides
		/// whether an entry can count in more than one budget.
		/// </summary>
		private class BudgetTransactionProcessor : ITransactionVisitor {
			public ArrayList Budgets;
			public ArrayList Calculators;
			public bool Break;

			public void ProcessTransaction(TransactionEntry _entry) {
				for (int i = 0; i < Budgets.Count; ++i) {
					if (((Budget)Budgets[i]).IsInFilter(_entry)) {
						((AccountSumCalculator)Calculators[i]).ProcessTransaction(_entry);
						if (Break) {
							return;
						}
					}
				}
			}
		}

		private class ReportProcessor : ITransactionVisitor {
			public ITransactionFilter Filter;
			public ReportCalculator Report;

			public void ProcessTransaction(TransactionEntry _entry) {
				if (Filter.IsInFilter(_entry)) {
					Report.ProcessTransaction(_entry);
				}
			}
		}

		/// <summary>
		/// Null Filter means every entry is taken.
		/// </summary>
		private class ListProcessor : ITransactionVisitor {
			public ITransactionFilter Filter;
			public TransactionEntryCollection Result;

			public void ProcessTransaction(TransactionEntry _entry) {
				if (Filter == null || Filter.IsInFilter(_entry)) {
					Result.Add(_entry);
				}
			}
		}

		/// <summary>
		/// Builds a starter book with four currencies and seven roots in a fixed order: account
		/// (with Cash), expense, income (with Beginning balance), payee, custom, split and
		/// transfer. SaveFile and FillTestData find roots by position, so this order must not
		/// change.
		/// </summary>
		private static MainFile CreateNew(int testMagnitude) {
			MainFile main = new MainFile();

			main.Currencies = CurrencyCollection.CreateNew();
			Currency c = Currency.CreateNew();
			c.GenerateID();
			c.Label = "$";
			main.Currencies.Add(c);
			c = Currency.CreateNew();
			c.GenerateID();
			c.Label = "€";
			main.Currencies.Add(c);
			c = Currency.CreateNew();
			c.GenerateID();
			c.Label = "£";
			main.Currencies.Add(c);
			c = Currency.CreateNew();
			c.GenerateID();
			c.Label = "¥";
			main.Currencies.Add(c);

			main.Tags = TagCollection.CreateNew();

			AccountRootTag accountRoot = new AccountRootTag();
			((ITagInternal)accountRoot).Tags = TagCollection.CreateNew();
			accountRoot.Name = "Account";
			Tag acc = Tag.CreateNew();
			acc.GenerateID();
			acc.Name = "Cash"; 
			((ITagInternal)accountRoot).Tags.AddSorted(acc);
			((ITagInternal)acc).SetParent(accountRoot);
			main.Tags.Add(accountRoot);

			ExpenseRootTag expenseRoot = new ExpenseRootTag();
			((ITagInternal)expenseRoot).Tags = TagCollection.CreateNew();
			expenseRoot.Name = "Expense";
			main.Tags.Add(expenseRoot);

			IncomeRootTag incomeRoot = new IncomeRootTag();
			((ITagInternal)incomeRoot).Tags = TagCollection.CreateNew();
			incomeRoot.Name = "Income";
			Tag bbtag = Tag.CreateNew();
			bbtag.GenerateID();
			bbtag.Name = "Beginning balance";
			((ITagInternal)incomeRoot).Tags.AddSorted(bbtag);
			((ITagInternal)bbtag).SetParent(incomeRoot);
			main.Tags.Add(incomeRoot);

			CounterpartyRootTag counterpartyRoot = new CounterpartyRootTag();
			((ITagInternal)counterpartyRoot).Tags = TagCollection.CreateNew();
			counterpartyRoot.Name = "Payee";
			main.Tags.Add(counterpartyRoot);

			CustomRootTag customRoot = new CustomRootTag();
			((ITagInternal)customRoot).Tags = TagCollection.CreateNew();
			customRoot.Name = "Tag";
			main.Tags.Add(customRoot);

			SplitTag splitRoot = new SplitTag();
			((ITagInternal)splitRoot).Tags = TagCollection.CreateNew();
			splitRoot.Name = "<Split>";
			main.Tags.Add(splitRoot);

			AccountTransferTag transferRoot = new AccountTransferTag();
			((ITagInternal)transferRoot).Tags = TagCollection.CreateNew();
			transferRoot.Name = "<Account transfer>";
			main.Tags.Add(transferRoot);

			if (testMagnitude > 0) {
				FillTestData(main, testMagnitude);
			}
			return main;
		}

		/// <summary>
		/// A name with child nodes, used to hand starter currencies and tags out through NewToData
		/// and take them back in through SaveFromData.
		/// </summary>
		public class ObjectData {
			public string Name;
			public ArrayList Children = new ArrayList();
		}

		/// <summary>
		/// Expects at least seven tag nodes in the same root order as CreateNew; account children
		/// are read one level deep, expense and income children recursively, and children under the
		/// other roots are ignored. Add keeps the input order instead of sorting.
		/// </summary>
		private static MainFile FromData(ArrayList _currencies, ArrayList _tags) {
			MainFile main = new MainFile();

			main.Currencies = CurrencyCollection.CreateNew();
			int i;
			Currency c;
			for (i = 0; i < _currencies.Count; ++i) {
				c = Currency.CreateNew();
				c.GenerateID();
				c.Label = ((ObjectData)_currencies[i]).Name;
				main.Currencies.Add(c);
			}

			main.Tags = TagCollection.CreateNew();

			AccountRootTag accountRoot = new AccountRootTag();
			((ITagInternal)accountRoot).Tags = TagCollection.CreateNew();
			ObjectData data = (ObjectData)_tags[0];
			accountRoot.Name = data.Name;
			int j;
			Tag t;
			for (j = 0; j < data.Children.Count; ++j) {
				t = Tag.CreateNew();
				t.GenerateID();
				t.Name = ((ObjectData)data.Children[j]).Name;
				((ITagInternal)accountRoot).Tags.Add(t);
				((ITagInternal)t).SetParent(accountRoot);
			}
			main.Tags.Add(accountRoot);

			ExpenseRootTag expenseRoot = new ExpenseRootTag();
			((ITagInternal)expenseRoot).Tags = TagCollection.CreateNew();
			data = (ObjectData)_tags[1];
			expenseRoot.Name = data.Name;
			AddChildTags(data.Children, expenseRoot);
			main.Tags.Add(expenseRoot);

			IncomeRootTag incomeRoot = new IncomeRootTag();
			((ITagInternal)incomeRoot).Tags = TagCollection.CreateNew();
			data = (ObjectData)_tags[2];
			incomeRoot.Name = data.Name;
			AddChildTags(data.Children, incomeRoot);
			main.Tags.Add(incomeRoot);

			CounterpartyRootTag counterpartyRoot = new CounterpartyRootTag();
			((ITagInternal)counterpartyRoot).Tags = TagCollection.CreateNew();
			data = (ObjectData)_tags[3];
			counterpartyRoot.Name = data.Name;
			main.Tags.Add(counterpartyRoot);

			CustomRootTag customRoot = new CustomRootTag();
			((ITagInternal)customRoot).Tags = TagCollection.CreateNew();
			data = (ObjectData)_tags[4];
			customRoot.Name = data.Name;
			main.Tags.Add(customRoot);

			SplitTag splitRoot = new SplitTag();
			((ITagInternal)splitRoot).Tags = TagCollection.CreateNew();
			data = (ObjectData)_tags[5];
			splitRoot.Name = data.Name;
			main.Tags.Add(splitRoot);

			AccountTransferTag transferRoot = new AccountTransferTag();
			((ITagInternal)transferRoot).Tags = TagCollection.CreateNew();
			data = (ObjectData)_tags[6];
			transferRoot.Name = data.Name;
			main.Tags.Add(transferRoot);

			return main;
		}

		/// <summary>
		/// Builds the subtree depth-first, giving each node an ID and a parent link before its own
		/// children are added.
		/// </summary>
		private static void AddChildTags(ArrayList children, ITagInternal parent) {
			for (int i = 0; i < children.Count; ++i) {
				Tag t = Tag.CreateNew();
				t.GenerateID();
				t.Name = ((ObjectData)children[i]).Name;
				if (parent.Tags == null) {
					parent.Tags = TagCollection.CreateNew();
				}
				parent.Tags.Add(t);
				((ITagInternal)t).SetParent(parent);

				if (((ObjectData)children[i]).Children != null) {
					AddChildTags(((ObjectData)children[i]).Children, t);
				}
			}
		} 

		/// <summary>
		/// Completes the book with empty lists, makes the first account under the first root the
		/// default account and gives it the first currency, marked as home; at least one account is
		/// therefore required. The book is written to main.stor in the current directory.
		/// </summary>
		private static void SaveFile(MainFile main) {
			main.TransactionEntries = TransactionEntryCollection.CreateNew();
			main.Rates = CurrencyRateCollection.CreateNew();
			main.ScheduledTransactions = TransactionEntryCollection.CreateNew();
			main.Budgets = new ArrayList();
			main.DefaultAccount = (ITagInternal)((ITagInternal)main.Tags[0]).Tags[0];
			main.DefaultAccount.Currency = main.Currencies[0];
			main.Currencies[0].SetIsHome(true);
			main.Filters = new ArrayList();

			TagCollection income = ((ITagInternal)main.Tags[2]).Tags;
			for (int i = 0; i < income.Count; ++i) {
				// Only the first income child whose name starts with "#" is handled: "#Opening"
				// becomes "Opening", is marked BeginningBalance and gets a zero-sum entry at a
				// fixed timestamp.
				if (income[i].Name.StartsWith("#")) {
					income[i].Name = income[i].Name.Substring(1);
					((Tag)income[i]).m_kind = TagKind.BeginningBalance;
					TransactionEntry t = TransactionEntry.CreateNew();
					t.AccountTag = main.DefaultAccount;
					t.CounterpartyTag = main.Tags[3];
					t.IncomeExpenseTag = income[i];
					t.Sum = 0;
					t.Date = new TransactionDate(new DateTime(2009, 12, 31, 23, 59, 59));
					t.GenerateID();
					main.TransactionEntries.Add(t);
					break;
				}
			}

			CompactFormatterServices.RegisterCompactTypeSpecific(typeof(MainFile), 10006);
			CompactFormatterServices.SaveObjectFile("main.stor", main);
		}

		public static void SaveNew(int testMagnitude) {
			// Any magnitude above 0 adds generated test data before the file is written.
			SaveFile(CreateNew(testMagnitude));
		}

		public static void SaveFromData(ArrayList _currencies, ArrayList _tags) {
			SaveFile(FromData(_currencies, _tags));
		}

		/// <summary>
		/// Exports the CreateNew(0) layout one level deep, Cash and Beginning balance included, so
		/// a caller can edit names and pass them to SaveFromData.
		/// </summary>
		public static void NewToData(out ArrayList _currencies, out ArrayList _tags) {
			_currencies = new ArrayList();
			_tags = new ArrayList();
			MainFile main = CreateNew(0);
			for (int i = 0; i < main.Currencies.Count; ++i) {
				ObjectData data = new ObjectData();
				data.Name = main.Currencies[i].Label;
				_currencies.Add(data);
			}
			for (int i = 0; i < main.Tags.Count; ++i) {
				ObjectData data = new ObjectData();
				data.Name = main.Tags[i].Name;
				ITagInternal t = (ITagInternal)main.Tags[i];
				if (t.Tags != null) {
					for (int j = 0; j < t.Tags.Count; ++j) {
						ITag child = t.Tags[j];
						ObjectData chdata = new ObjectData();
						chdata.Name = child.Name;
						data.Children.Add(chdata);
					}
				}
				_tags.Add(data);
			}
		}

		/// <summary>
		/// Adds three accounts in the first currency, then magnitude payees and magnitude expenses,
		/// then magnitude*10 entries five hours apart. Every tenth entry is a ten-part split over
		/// expenses 0 to 9, so magnitude must be at least 10.
		/// </summary>
		private static void FillTestData(MainFile main, int magnitude) {
			int i;
			Tag t;
			for (i = 0; i < 3; ++i) {
				t = new Tag();
				t.GenerateID();
				t.Name = "account" + i;
				t.Currency = main.Currencies[0];
				((ITagInternal)main.Tags[0]).Tags.Add(t);
				((ITagInternal)t).SetParent((ITagInternal)main.Tags[0]);
			}

			for (i = 0; i < magnitude; ++i) {
				t = new Tag();
				t.GenerateID();
				t.Name = "counter" + i;
				((ITagInternal)main.Tags[3]).Tags.Add(t);
				((ITagInternal)t).SetParent((ITagInternal)main.Tags[3]);
			}
			for (i = 0; i < magnitude; ++i) {
				t = new Tag();
				t.GenerateID();
				t.Name = "expense" + i;
				((ITagInternal)main.Tags[1]).Tags.Add(t);
				((ITagInternal)t).SetParent((ITagInternal)main.Tags[1]);
			}

			int ac = 0, ce = 0;
			DateTime dt = new DateTime(2009, 1, 1, 11, 15, 0);
			for (int j = 0; j < magnitude * 10; ++j) {
				TransactionEntry et = TransactionEntry.CreateNew();
				et.GenerateID();
				dt = dt.AddHours(5);
				et.Date = new TransactionDate(dt);
				if (ac % 10 == 0) {
					et.AccountTag = ((ITagInternal)main.Tags[0]).Tags[1];
				}
				else {
					et.AccountTag = ((ITagInternal)main.Tags[0]).Tags[0];
				}
				et.CounterpartyTag = ((ITagInternal)main.Tags[3]).Tags[ce];
				// Entry j gets j + 0.53, for example 3.53 for j = 3; split part k gets k + 0.53,
				// from 0.53 up to 9.53.
				et.Sum = j + 0.53m;
				if (ac % 10 == 0) {
					et.IncomeExpenseTag = main.Tags[5];
					for (int k = 0; k < 10; ++k) {
						TransactionEntry te = et.CreateSplit();
						te.IncomeExpenseTag = ((ITagInternal)main.Tags[1]).Tags[k];
						te.Sum = k + 0.53m;
						et.SaveSplit(te);
					}
				}
				else {
					et.IncomeExpenseTag = ((ITagInternal)main.Tags[1]).Tags[ce];
				}

				main.TransactionEntries.Add(et);
				++ac;
				// Payee and expense indexes cycle from 0 to magnitude - 1 and then wrap to 0.
				if (++ce == magnitude) {
					ce = 0;
				}
			}
		}
	}
}
