/*
 * Keeps one expense book in memory and answers tag, transaction, filter, budget, currency, rate
 * and report requests by invoking the caller's callback rather than returning values. The book
 * lives in the static m_mainFile, so every instance reads and changes the same data. Edit methods
 * hand out clones, and save methods find the stored object by ID, with ID 0 meaning new, and copy
 * the edited values into it. Queries walk the date-ordered transaction list through small visitor
 * classes that filter entries and feed sum or report calculators, then total the results in one
 * currency. Load sets the storage path that Save and the filter file depend on, so it must run
 * before either; static helpers at the end build a fresh book from defaults or from ObjectData
 * trees and write it out.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

using LanraNia.Expenses.Core;
using CompactSerialization;

namespace LanraNia.Expenses.Storage
{
   /// <summary>
   /// One class serves both storage interfaces over the shared static book. Most writes change only
   /// memory: the main file is written only by Save, while filter changes go to the filter file at
   /// once.
   /// </summary>
   public sealed class MainFileStorage : ITagStorage, ITransactionStorage
   {
      public static bool TagsLoaded = false;
      /// <summary>
      /// Set by Load after the main file has been read. It is static, so it reports on every
      /// instance.
      /// </summary>
      public static bool LoadCompleted = false;

      /// <summary>
      /// Appended straight onto m_storagePath, so the storage path is expected without a trailing
      /// separator.
      /// </summary>
      const string FILTER_FILE_NAME = @"\filter.stor";

      /// <summary>
      /// Static, so Dispose on any instance clears the data for all of them.
      /// </summary>
      internal static MainFile m_mainFile;
      /// <summary>
      /// Visitor that both feeds matching entries to Proc and collects them in Result, so one pass
      /// over the list yields the filtered list and its sums. Filter must be non-null.
      /// </summary>
      private class FilterProcessor : ITransactionVisitor
      {
         public ITransactionFilter Filter;
         public ITransactionVisitor Proc;
         public TransactionEntryCollection Result;

         public void ProcessTransaction(TransactionEntry _entry)
         {
            if (Filter.IsInFilter(_entry))
            {
               Proc.ProcessTransaction(_entry);
               Result.Add(_entry);
            }
         }
      }
      /// <summary>
      /// Budgets and Calculators are parallel lists: calculator i accumulates only the entries that
      /// match budget i.
      /// </summary>
      private class BudgetTransactionProcessor : ITransactionVisitor
      {
         public ArrayList Budgets;
         public ArrayList Calculators;
         public bool Break;

         public void ProcessTransaction(TransactionEntry _entry)
         {
            for (int i = 0; i < Budgets.Count; ++i)
               if (((Budget)Budgets[i]).IsInFilter(_entry))
               {
                  ((AccountSumCalculator)Calculators[i]).ProcessTransaction(_entry);
                  // With Break set, an entry counts toward the first matching budget only.
                  // GetBudgetReport relies on this because its budgets are consecutive periods of
                  // one budget; CalcBudgets clears it so an entry counts toward every budget it
                  // matches.
                  if (Break) return;
               }
         }
      }

      /// <summary>
      /// Passes only matching entries to the report calculator. Unlike ListProcessor it does not
      /// accept a null Filter.
      /// </summary>
      private class ReportProcessor : ITransactionVisitor
      {
         public ITransactionFilter Filter;
         public ReportCalculator Report;

         public void ProcessTransaction(TransactionEntry _entry)
         {
            if (Filter.IsInFilter(_entry)) Report.ProcessTransaction(_entry);
         }
      }

      /// <summary>
      /// A null Filter makes every entry match, which is how ExportToCSV exports the whole list.
      /// </summary>
      private class ListProcessor : ITransactionVisitor
      {
         public ITransactionFilter Filter;
         public TransactionEntryCollection Result;

         public void ProcessTransaction(TransactionEntry _entry)
         {
            if (Filter == null || Filter.IsInFilter(_entry))
               Result.Add(_entry);
         }
      }

      /// <summary>
      /// Set only by Load. It prefixes both the main file name and the filter file name.
      /// </summary>
      private string m_storagePath;

      /// <summary>
      /// Filled lazily by GetFilters and then cached. SaveFilter, GenerateFilterName and
      /// RemoveFilter use it directly, so GetFilters must have run first.
      /// </summary>
      private ArrayList m_filters;
      /// <summary>
      /// This field and the next two are remembered from the last saved transaction and become
      /// NewTransaction's defaults. They are kept per instance and are never written to disk.
      /// </summary>
      private TransactionDate m_lastTransDate = null;
      private ITag m_lastPayee = null;
      private ITag m_lastAccount = null;

      // constructor
      public MainFileStorage()
      {
         // Registers MainFile with the serializer under a fixed type code so files can be read and
         // written; Dispose unregisters it and SaveFile registers the same code.
         CompactFormatterServices.RegisterCompactTypeSpecific(typeof(MainFile), 10006);
      }

      // load from file
      public void Load(string _storageFilePath, string _mainFileName)
      {
         m_storagePath = _storageFilePath;
         // The path and the name are joined by plain concatenation, so the name must carry its own
         // separator.
         CompactFormatterServices.ReadObjectFile(m_storagePath + _mainFileName);
         LoadCompleted = true;
      }

      public void Save(string _mainFileName)
      {
         // Writes the whole book in one call; none of the tag, transaction, budget, currency or
         // rate methods below writes to disk.
         CompactFormatterServices.SaveObjectFile(m_storagePath + _mainFileName, m_mainFile);
      }

      public void Dispose()
      {
         m_mainFile = null;
         // Undoes the constructor's registration, so a later Load or Save needs a new instance.
         CompactFormatterServices.UnregisterCompactType(typeof(MainFile));
      }

      // ITagStorage implementation

      public void GetRootTags(GetTagsResult _callback)
      {
         _callback(m_mainFile.Tags);
      }

      public void GetRootTag(TagCategory _category, GetTagsResult _callback)
      {
         // The single root is wrapped in a new collection because the callback takes a collection.
         TagCollection col = TagCollection.CreateNew();
         col.Add(m_mainFile.FindRoot(_category));
         _callback(col);
      }

      public void GetTags(ITag _parent, GetTagsResult _callback)
      {
         // Gives only the direct children. The cast requires the tag to implement ITagInternal.
         _callback(((ITagInternal)_parent).Tags);
      }

      public void GetTags(TagCategory _category, GetTagsResult _callback)
      {
         _callback(m_mainFile.FindRoot(_category).Tags);
      }

      public void GetAllTags(TagCategory _category, GetTagsResult _callback)
      {
         // Unlike GetReallyAllTagsInternal, the category root itself is not added here; only what
         // Visit collects is returned.
         _callback(GetAllTagsInternal(_category));
      }

      public void GetAllTags(TagCategory[] _category, GetTagsResult _callback)
      {
         // Unlike the single-category overload, each root is added ahead of what Visit collects
         // from it, so roots are part of the result.
         TagCollection res = TagCollection.CreateNew();
         for (int i = 0; i < _category.Length; ++i)
         {
            ITagInternal tag = m_mainFile.FindRoot(_category[i]);
            res.Add(tag);
            tag.Visit(res);
         }
         _callback(res);
      }

      public void GetAccounts(GetAccountsResult _callback)
      {
         // Sums only entries dated up to now. The loop stops at the first future entry, which
         // works only because the list is kept in ascending date order by AddSortedByDate. For
         // example, with entries on days 1, 2 and 5 and now on day 3, only the first two are
         // counted.
         TransactionEntryCollection col = m_mainFile.TransactionEntries;
         TagCollection Accounts = GetAllTagsInternal(TagCategory.Account);
         AccountSumCalculator calculator = new AccountSumCalculator(Accounts, true);
         DateTime now = DateTime.Now;
         for (int i=0; i<col.Count; ++i)
         {
            TransactionEntry trans = col[i];
            if (trans.Date.Date > now) break;
            calculator.ProcessTransaction(trans);
         }
         // The computed balance is stored on every account tag, so later reads of the tags see
         // these figures.
         for (int i = 0; i < Accounts.Count; ++i)
         {
            ITag account = Accounts[i];
            ((ITagInternal)account).SetBalance(((CurrencySum)calculator.AccountBalance[account]).Sum);
         }
         // The total is taken as of now in the home currency. Null is passed where filtered
         // queries pass the filter's account IDs.
         calculator.CalculateTotal(DateTime.Now, m_mainFile.Rates, m_mainFile.Currencies.GetHomeCurrency(), null);
         _callback(Accounts, calculator.TotalBalance);
      }

      private TagCollection GetAllTagsInternal(TagCategory _category)
      {
         TagCollection res = TagCollection.CreateNew();
         m_mainFile.FindRoot(_category).Visit(res);
         return res;
      }

      /// <summary>
      /// Same as GetAllTagsInternal, but with the root placed first; CalculateReport needs the root
      /// present.
      /// </summary>
      private TagCollection GetReallyAllTagsInternal(TagCategory _category)
      {
         TagCollection res = TagCollection.CreateNew();
         ITagInternal tag = m_mainFile.FindRoot(_category);
         res.Add(tag);
         tag.Visit(res);
         return res;
      }


      public void CreateTag(GetTagsResult _callback)
      {
         TagCollection col = TagCollection.CreateNew();
         // No ID is generated here; SaveTag does that when it sees ID 0.
         col.Add(Tag.CreateNew());
         _callback(col);
      }

      public void EditTag(ITag _tag, GetTagsResult _callback)
      {
         // return a copy - application should not change the tag in place
         TagCollection col = TagCollection.CreateNew();
         // The clone must be a Tag, since the cast would fail for any other ITag implementation.
         col.Add(((Tag)_tag).Clone());
         _callback(col);
      }

      public void SaveTag(ITag _tag, ITag _parent, OperationResult _callback)
      {
         ITagInternal p = (ITagInternal)_parent;
         ITagInternal t = (ITagInternal)_tag;
         // Validation runs before any change, so a rejected tag leaves the book untouched and the
         // callback gets the message.
         string error = ValidateTag(t, p);
         if (error != null)
         {
            _callback(error, t);
            return;
         }

         // if new tag, generate ID, and insert to parent
         if (t.ID == 0)
         {
            ((Tag)t).GenerateID();
            // A new tag is attached in sorted position under its parent, and the caller receives
            // that same object.
            SetTagParent(t, p);
            _callback(null, t);
            return;
         }

         // find existing tag in collection and overwrite
         TagCollection col = GetAllTagsInternal(t.Category);
         // The search covers only the tag's own category, and the root is never among the
         // candidates.
         for (int i=0; i<col.Count; ++i)
         {
            ITagInternal e = (ITagInternal)col[i];
            if (e.ID == t.ID)
            {
               // clone properties from edited tag to tag in the collection
               ((Tag)e).CopyFrom((Tag)t);
               // if parent changed, remove tag from the collection and insert it to the new parent
               if (p.ID != t.ID)
               {
                  ((ITagInternal)e.Parent).Tags.Remove(e);
                  SetTagParent(e, p);
               }
               else
               {
                  // reinsert the tag in the parent collection to sort
                  ((ITagInternal)e.Parent).Tags.Remove(e);
                  ((ITagInternal)e.Parent).Tags.AddSorted(e);
               }
               // The callback receives the stored tag, not the edited copy, so the caller should
               // keep using the returned object.
               _callback(null, e);
               return;
            }
         }
         // Reached when an ID is set but no tag of that category carries it.
         _callback("can't find tag", t);
      }

      public void RemoveTag(ITag _tag, OperationResult _callback)
      {
         // The checks run in a fixed order, and the first that fails is reported with its message:
         // system tag, children, then use in a transaction.
         ITagInternal t = (ITagInternal)_tag;
         // check that tag is user defined
         if (t.Kind != TagKind.User)
         {
            _callback("system tag", t);
            return;
         }
         // check that tag has no children
         if (t.Tags != null && t.Tags.Count > 0)
         {
            _callback("has children", t);
            return;
         }
         // check that tag tag is not used in a transaction
         for (int i = 0; i < m_mainFile.TransactionEntries.Count; ++i)
         {
            TransactionEntry trans = m_mainFile.TransactionEntries[i];
            if (trans.Tags.Contains(t))
            {
               _callback("used in transaction", t);
               return;
            }
         }

         // ok to remove
         ((ITagInternal)t.Parent).Tags.Remove(t);
         // Clears the default account when it is the removed tag, so NewTransaction stops offering
         // it; the next SaveTransaction then sets a new default from its entry.
         if (m_mainFile.DefaultAccount != null && m_mainFile.DefaultAccount.Equals(t))
            m_mainFile.DefaultAccount = null;
         _callback(null, null);
      }

      /// <summary>
      /// Creates the parent's child list on demand, inserts the tag in sorted position and then
      /// sets the back link, so both directions stay consistent.
      /// </summary>
      private static void SetTagParent(ITagInternal _tag, ITagInternal _parent)
      {
         if (_parent.Tags == null) _parent.Tags = TagCollection.CreateNew();
         _parent.Tags.AddSorted(_tag);
         _tag.SetParent(_parent);
      }

      /// <summary>
      /// Returns the first error message found, or null when the tag may be saved.
      /// </summary>
      private string ValidateTag(ITagInternal _tag, ITagInternal _parent)
      {
         if (_tag.Name == null || _tag.Name.Length == 0) return "empty name";
         if (_parent == null || (_tag.ID == 0 && _parent.ID == _tag.ID)) return "parent not set";
         // Rejects a parent that HasChild reports among the tag's own children, which would turn
         // the tree into a cycle. The check is skipped when the tag has no child list.
         if (_tag.Tags != null && _tag.HasChild(_parent)) return "invalid parent";

         // Only the Account category adds a rule, that an account needs a currency; the other
         // categories pass unchanged.
         switch (_parent.Category)
         {
            case TagCategory.Account:
               if (_tag.Currency == null) return "currency not set";
               break;
            case TagCategory.Expense:
               break;
            case TagCategory.Income:
               break;
            case TagCategory.Counterparty:
               break;
            case TagCategory.Custom:
               break;
         }
         return null;
      }

      public void GetParentTag(ITag _tag, GetTagsResult _callback)
      {
         ITagInternal tag = (ITagInternal)_tag;
         TagCollection res = TagCollection.CreateNew();
         // For a root tag, whatever Parent holds is returned as is.
         res.Add(tag.Parent);
         _callback(res);
      }

      public void GetTransactions(ITransactionFilter _filter, GetTransactionsResult _callback)  // returns transactions for given filter
      {
         // A null filter gives the whole list with balances up to now; otherwise only matching
         // entries, with balances at the filter's end date.
         if (_filter != null)
            GetTransactionsFiltered(_filter, _callback);
         else
            GetTransactions(_callback);
      }

      private void GetTransactionsFiltered(ITransactionFilter _filter, GetTransactionsResult _callback)
      {
         TagCollection Accounts = GetAllTagsInternal(TagCategory.Account);
         AccountSumCalculator calculator = new AccountSumCalculator(Accounts, false);

         // Capacity is reserved for the whole list so adds never grow it, and Trim then releases
         // the unused space.
         TransactionEntryCollection res = TransactionEntryCollection.CreateNew(m_mainFile.TransactionEntries.Count);
         FilterProcessor proc = new FilterProcessor();
         proc.Filter = _filter;
         proc.Proc = calculator;
         proc.Result = res;
         m_mainFile.TransactionEntries.VisitAll(proc);
         res.Trim();

         // The total is taken at the filter's end date and limited to the filter's account IDs.
         calculator.CalculateTotal(_filter.EndDate, m_mainFile.Rates, m_mainFile.Currencies.GetHomeCurrency(), _filter.AccountIDs);
         _callback(res, calculator.TotalBalance);
      }

      private void GetTransactions(GetTransactionsResult _callback)
      {
         TagCollection Accounts = GetAllTagsInternal(TagCategory.Account);
         AccountSumCalculator calculator = new AccountSumCalculator(Accounts, true);
         // This is the stored list object itself, not a copy, so the caller sees later changes to
         // it.
         TransactionEntryCollection res = m_mainFile.TransactionEntries;
         DateTime now = DateTime.Now;
         for (int i = 0; i < m_mainFile.TransactionEntries.Count; ++i)
         {
            TransactionEntry trans = m_mainFile.TransactionEntries[i];
            // As in GetAccounts, the date order lets the loop stop at the first future entry.
            // Unlike GetAccounts, account tags are not updated.
            if (trans.Date.Date > now) break;
            calculator.ProcessTransaction(trans);
         }
         calculator.CalculateTotal(DateTime.Now, m_mainFile.Rates, m_mainFile.Currencies.GetHomeCurrency(), null);
         _callback(res, calculator.TotalBalance);
      }

      public void CreateTransaction(GetTransactionsResult _callback)  // creates new transaction, fills with defaults
      {
         TransactionEntryCollection col = TransactionEntryCollection.CreateNew();
         // The entry is not added to the book; SaveTransaction does that once it has passed
         // validation.
         TransactionEntry trans = NewTransaction();
         col.Add(trans);
         _callback(col, null);
      }

      private TransactionEntry NewTransaction()
      {
         TransactionEntry trans = TransactionEntry.CreateNew();
         // The three root tags fill every tag field first, so nothing is left null; the lines
         // below replace some of them with remembered values.
         trans.AccountTag = m_mainFile.FindRoot(TagCategory.Account);
         trans.CounterpartyTag = m_mainFile.FindRoot(TagCategory.Counterparty);
         trans.IncomeExpenseTag = m_mainFile.FindRoot(TagCategory.Expense);
         trans.Sum = decimal.Negate(0);
         if (m_lastTransDate != null)
            trans.Date = m_lastTransDate;
         else
            trans.Date = new TransactionDate(DateTime.Now);
         // The account comes from the last save, else the default account, else it stays the root,
         // which ValidateTransaction rejects with "account not set".
         if( m_lastAccount != null )
            trans.AccountTag = m_lastAccount;
         else if(m_mainFile.DefaultAccount != null)
            trans.AccountTag = m_mainFile.DefaultAccount;
         // A remembered payee replaces the Counterparty root; the Expense root is never replaced
         // here.
         if (m_lastPayee != null)
            trans.CounterpartyTag = m_lastPayee;   
         return trans;
      }

      public void CreateTransactionImmediately(GetTransactionsResult _callback)
      {
         CreateTransaction(_callback);
      }

      public void CreateSplit(TransactionEntry _parent, GetTransactionsResult _callback)
      {
         TransactionEntryCollection col = TransactionEntryCollection.CreateNew();
         // The parent entry creates the split; only the expense category and a zero sum are filled
         // in here.
         TransactionEntry trans = _parent.CreateSplit();
         trans.IncomeExpenseTag = m_mainFile.FindRoot(TagCategory.Expense);
         trans.Sum = decimal.Negate(0);
         col.Add(trans);
         _callback(col, null);
      }


      public void EditTransaction(TransactionEntry _entry, GetTransactionsResult _callback)
      {
         // return a copy - application should not change the transaction in place
         TransactionEntryCollection col = TransactionEntryCollection.CreateNew();
         // The clone lets the caller edit freely, and SaveTransaction copies the changes back into
         // the stored entry found by ID.
         col.Add(_entry.Clone());
         _callback(col, null);
      }

      public void ApplyCurrencyRatesToTransaction(TransactionEntry _entry,  TransactionApplyRatesResult _callback)
      {
         // Rates are applied only to an entry that passes the same checks as a save.
         string error = ValidateTransaction(_entry);
         if (error != null)
         {
            _callback(error, _entry, null);
            return;
         }
         TransactionRateProcessor trp = new TransactionRateProcessor(m_mainFile.Rates);
         ApplyRateResult result = trp.ProcessTransaction(_entry);
         _callback(null, _entry, result);
      }

      public void InsertScheduledTransactions(GetTransactionsResult _callback)  // returns transaction entries for scheduled ones
      {
         // Every occurrence dated before now becomes a real entry, and the template's date moves
         // forward each time. For example, a monthly template on the 10th, with now on the 20th
         // two months later, yields three entries and ends dated on the next month's 10th.
         TransactionEntryCollection res = TransactionEntryCollection.CreateNew();
         DateTime now = DateTime.Now;
         for (int i = 0; i < m_mainFile.ScheduledTransactions.Count; ++i)
         {
            // cycle all inserting transactions
            TransactionEntry instance = m_mainFile.ScheduledTransactions[i];
            // The loop ends only once GetNextOccurence moves the date past now.
            while (instance.Date.Date < now)
            {
               // add the sampled transaction
               TransactionEntry newEntry = instance.GetSheduledInstance(instance.Date.Date);

               // insert new transaction into transaction list
               m_mainFile.TransactionEntries.AddSortedByDate(newEntry);
               // The result holds only the entries created in this call.
               res.Add(newEntry);

               // try next instance
               instance.Date = new TransactionDate(instance.Schedule.GetNextOccurence(instance.Date.Date));
            }
         }

         // update scheduled list, to make future scheduled tranactions change with past ones
         for (int i = 0; i < m_mainFile.ScheduledTransactions.Count; ++i)
         {
            // Each template also lives in the main list, and its date has just moved, so it is
            // removed and reinserted to keep the list in date order.
            m_mainFile.TransactionEntries.Remove(m_mainFile.ScheduledTransactions[i]);
            m_mainFile.TransactionEntries.AddSortedByDate(m_mainFile.ScheduledTransactions[i]);
         }

         // SaveTransaction calls this with a null callback, so only a non-null one is invoked.
         if (_callback != null)
            _callback(res, null);
      }

      public void SaveTransaction(TransactionEntry _entry, OperationResult _callback)
      {

         // Nothing is changed or remembered when validation fails.
         string error = ValidateTransaction(_entry);
         if (error != null)
         {
            _callback(error, _entry);
            return;
         }

         m_lastTransDate = _entry.Date;
         m_lastAccount = _entry.AccountTag;
         // The payee is remembered only when the counterparty is a payee tag, not an account,
         // since transfers use an account there.
         if (_entry.CounterpartyTag.Category == TagCategory.Counterparty )
            m_lastPayee = _entry.CounterpartyTag;

         // if account is not yet set, set it to the first one used
         if (m_mainFile.DefaultAccount == null)
            m_mainFile.DefaultAccount = (ITagInternal)_entry.AccountTag;

         // if new transaction, generate ID, and insert to transaction list
         if (_entry.ID == 0)
         {
            // A new entry is inserted in date order. When it has a schedule, it becomes a template
            // and its due occurrences are generated at once.
            _entry.GenerateID();
            m_mainFile.TransactionEntries.AddSortedByDate(_entry);
            if (_entry.Schedule != null)
            {
               m_mainFile.ScheduledTransactions.Add(_entry);
               InsertScheduledTransactions(null);
            }
            _callback(null, _entry);
            return;
         }

         // find existing transaction in collection and overwrite
         for (int i = m_mainFile.TransactionEntries.Count - 1; i >= 0; --i)
         {
            TransactionEntry transentry = m_mainFile.TransactionEntries[i];
            if (transentry.ID == _entry.ID)
            {
               // clone properties from edited transaction to transaction in the collection
               transentry.CopyFrom(_entry);
               // reinsert the transaction in the parent collection to sort
               m_mainFile.TransactionEntries.Remove(transentry);
               // The date may have changed in CopyFrom, so the entry is reinserted to keep the
               // date order the balance loops depend on.
               m_mainFile.TransactionEntries.AddSortedByDate(transentry);
               if (transentry.Schedule != null)
               {
                  if (!m_mainFile.ScheduledTransactions.Contains(transentry))
                     m_mainFile.ScheduledTransactions.Add(transentry);
                  InsertScheduledTransactions(null);
               }
               // A schedule cleared in the edit turns the entry back into a plain transaction.
               if (transentry.Schedule == null && m_mainFile.ScheduledTransactions.Contains(transentry))
                  m_mainFile.ScheduledTransactions.Remove(transentry);
               _callback(null, transentry);
               return;
            }
         }
         _callback("can't find transaction", _entry);
      }

      public void RemoveTransaction(TransactionEntry _entry, OperationResult _callback)
      {
         // Entries already generated from a removed template stay in the list.
         m_mainFile.TransactionEntries.Remove(_entry);
         if (_entry.Schedule != null && m_mainFile.ScheduledTransactions.Contains(_entry))
            m_mainFile.ScheduledTransactions.Remove(_entry);
         _callback(null, null);
      }


      public void GetFilters(GetListResult _callback)
      {
         if (m_filters == null)
         {
            string path = m_storagePath + FILTER_FILE_NAME;
            // A missing filter file is not an error; it just starts an empty list.
            if (File.Exists(path))
               m_filters = (ArrayList)CompactFormatterServices.ReadObjectFile(path);
            else
               m_filters = new ArrayList();
         }
         _callback(m_filters);
      }

      public void SaveFilter(TransactionListFilter _entry, OperationResult _callback)
      {
         // generate ID
         if (_entry.ID == 0)
            _entry.ID = IDServer.GenerateID();
         else
         {
            // remove old copy
            for (int i = 0; i < m_filters.Count; ++i)
            {
               if (((TransactionListFilter)m_filters[i]).ID == _entry.ID)
               {
                  m_filters.RemoveAt(i);
                  break;
               }
            }
         }

         // generate name
         if (_entry.Name == null || _entry.Name == string.Empty)
            GenerateFilterName(_entry);

         // Inserted at the front, so the most recently saved filter comes first. The whole list is
         // written to the filter file at once.
         m_filters.Insert(0, _entry);
         CompactFormatterServices.SaveObjectFile(m_storagePath + FILTER_FILE_NAME, m_filters);
         _callback(null, _entry);
      }

      private void GenerateFilterName(TransactionListFilter _entry)
      {
         // A date range takes priority in the name. Otherwise the first expense, payee, account or
         // custom tag is used, then the sum bounds, where -1 means unset, then a number.
         if( _entry.StartDate != DateTime.MinValue || _entry.EndDate != DateTime.MaxValue)
            _entry.Name = _entry.StartDate.ToString("d", TransactionDate.s_format) + " - " + _entry.EndDate.ToString("d", TransactionDate.s_format);
         else
         {
            if (_entry.ExpenseIDs.Count > 0)
            {
               string name = FindTagName(TagCategory.Expense, (int)_entry.ExpenseIDs[0]);
               // An expense ID that is not a direct child of its root gives an empty name, so the
               // code falls through to the later choices.
               if (name != string.Empty)
               {
                  _entry.Name = name + "...";
                  return;
               }
            }
            if (_entry.CounterpartIDs.Count > 0)
               _entry.Name = FindTagName(TagCategory.Counterparty, (int)_entry.CounterpartIDs[0]) + "...";
            else if (_entry.AccountIDs.Count > 0)
               _entry.Name = FindTagName(TagCategory.Account, (int)_entry.AccountIDs[0]) + "...";
            else if (_entry.CustomIDs.Count > 0)
               _entry.Name = FindTagName(TagCategory.Custom, (int)_entry.CustomIDs[0]) + "...";
            else if (_entry.SumAbove != -1)
               _entry.Name = ">" + _entry.SumAbove.ToString();
            else if (_entry.SumBelow != -1)
               _entry.Name = "<" + _entry.SumBelow.ToString();
            else
               _entry.Name = m_filters.Count.ToString();
         }
      }
      /// <summary>
      /// Looks only at the direct children of the category root. An ID found deeper, or not at all,
      /// gives string.Empty, which callers test for.
      /// </summary>
      private string FindTagName(TagCategory _category, int _id)
      {
         TagCollection col = m_mainFile.FindRoot(_category).Tags;
         for (int i = 0; i < col.Count; ++i)
            if (col[i].ID == _id) return col[i].Name;
         return string.Empty;
      }

      public void RemoveFilter(TransactionListFilter _entry, OperationResult _callback)
      {
         // The list is written to the filter file straight after the removal.
         m_filters.Remove(_entry);
         CompactFormatterServices.SaveObjectFile(m_storagePath + FILTER_FILE_NAME, m_filters);
         _callback(null, null);
      }

      // budgets

      public void GetBudgets(GetListResult _callback)
      {
         // Actual balances are recalculated on every call, so the returned budgets reflect the
         // current transactions.
         CalcBudgets();
         _callback(m_mainFile.Budgets);
      }

      private void CalcBudgets()
      {
         ArrayList budgets = m_mainFile.Budgets;
         DateTime now = DateTime.Now;

         // initialize budgets

         TagCollection Accounts = GetAllTagsInternal(TagCategory.Account);
         ArrayList calculators = new ArrayList(budgets.Count);
         int i;
         // SetDates(now) places each budget on its current period before any sums are taken.
         for (i = 0; i < budgets.Count; ++i)
         {
            ((Budget)budgets[i]).SetDates(now);
            calculators.Add(new AccountSumCalculator(Accounts, false));
         }

         // process transactions

         BudgetTransactionProcessor proc = new BudgetTransactionProcessor();
         // Break stays false because the budgets are independent, and an entry must count toward
         // every budget it matches.
         proc.Break = false;
         proc.Budgets = budgets;
         proc.Calculators = calculators;

         m_mainFile.TransactionEntries.VisitAll(proc);

         // calculate total

         for (i = 0; i < budgets.Count; ++i)
         {
            AccountSumCalculator calculator = (AccountSumCalculator)calculators[i];
            Budget budget = (Budget)budgets[i];
            // Each total is taken as of now, in the budget's own currency, over only its accounts.
            calculator.CalculateTotal(now, m_mainFile.Rates, budget.LowestBalance.Currency, budget.AccountIDs);
            budget.ActualBalance = calculator.TotalBalance;
         }
      }

      public void SaveBudget(Budget _entry, OperationResult _callback)
      {
         // Stays null for a new budget. For an edit it holds "can't find budget" until a stored
         // budget with the same ID is found.
         string el = null;

         // generate name
         if (_entry.Name == null || _entry.Name == string.Empty)
            GenerateBudgetName(_entry);

         // if currency is not set, set it to the home currency
         if (_entry.LowestBalance.Currency == null)
            _entry.LowestBalance.Currency = m_mainFile.Currencies.GetHomeCurrency();

         // if new budget, generate ID
         if (_entry.ID == 0)
         {
            _entry.ID = IDServer.GenerateID();
            m_mainFile.Budgets.Add(_entry);
         }
         else
         {
            // find existing budget in the list and overwrite
            el = "can't find budget";
            // The loop does not stop at a match, so every stored budget with this ID is updated.
            for (int i = 0; i < m_mainFile.Budgets.Count; ++i)
            {
               Budget budget = (Budget)m_mainFile.Budgets[i];
               if (budget.ID == _entry.ID)
               {
                  // clone properties from edited budget to budget in the collection
                  budget.CopyFrom(_entry);
                  el = null;
               }
            }
         }
         // The callback gets the caller's object, not the stored budget, unlike SaveTag and
         // SaveTransaction.
         _callback(el, _entry);
      }

      /// <summary>
      /// Same order of choices as GenerateFilterName, without dates or sums, falling back to
      /// "budget".
      /// </summary>
      private void GenerateBudgetName(Budget _entry)
      {
         if (_entry.ExpenseIDs.Count > 0)
         {
            string name = FindTagName(TagCategory.Expense, (int)_entry.ExpenseIDs[0]);
            if (name != string.Empty)
            {
               _entry.Name = name + "...";
               return;
            }
         }
         if (_entry.CounterpartIDs.Count > 0)
            _entry.Name = FindTagName(TagCategory.Counterparty, (int)_entry.CounterpartIDs[0]) + "...";
         else if (_entry.AccountIDs.Count > 0)
            _entry.Name = FindTagName(TagCategory.Account, (int)_entry.AccountIDs[0]) + "...";
         else if (_entry.CustomIDs.Count > 0)
            _entry.Name = FindTagName(TagCategory.Custom, (int)_entry.CustomIDs[0]) + "...";
         else
            _entry.Name = "budget";
      }


      public void RemoveBudget(Budget _entry, OperationResult _callback)
      {
         m_mainFile.Budgets.Remove(_entry);
         _callback(null, null);
      }

      public void GetBudgetReport(Budget _entry, GetListResult _callback)
      {
         ArrayList budgets = new ArrayList();
         // Without a period or any transaction there is nothing to split into periods, so an empty
         // list is returned.
         if (_entry.Period == null || m_mainFile.TransactionEntries.Count == 0)
         {
            _callback(budgets);
            return;
         }

         // create current budget
         Budget budget = (Budget)_entry.Clone();
         budget.SetDates(DateTime.Now);
         // The walk back starts from the start of the current period.
         DateTime now = budget.StartDate;
         budgets.Add(budget);

         // create next budget
         Budget next = (Budget)_entry.Clone();
         // The following period is computed from the current start and put at the front, ahead of
         // the current one.
         next.SetDates(budget.Period.NextRefDate(now, Sign.Plus));
         budgets.Insert(0, next);

         // fill budgets
         DateTime first = m_mainFile.TransactionEntries[0].Date.Date;
         // Adds earlier periods until one starts on or before the first transaction, with at most
         // 98 earlier periods. For example, if the first entry lies 2.5 periods before the current
         // start, periods starting 1, 2 and 3 periods back are added, and the last contains it.
         while (now >= first && budgets.Count < 100)
         {
            budget = (Budget)_entry.Clone();
            now = budget.Period.NextRefDate(now, Sign.Minus);
            budget.SetDates(now);
            budgets.Add(budget);
         }
         // The list ran next, current, then older ones; reversing gives oldest first, with the
         // current and next periods at the end.
         budgets.Reverse();

         // initialize budgets

         TagCollection Accounts = GetAllTagsInternal(TagCategory.Account);
         ArrayList calculators = new ArrayList(budgets.Count);
         for (int i = 0; i < budgets.Count; ++i)
         {
            calculators.Add(new AccountSumCalculator(Accounts, false));
         }

         // process transactions
         BudgetTransactionProcessor proc = new BudgetTransactionProcessor();
	 // don't forget to set break to false for CalcBudgets, 
	 // or else Actual value will not be calculated right
         proc.Break = true;
         // Periods of one budget do not overlap, so stopping at the first match counts each entry
         // in exactly the period that holds it.
         proc.Budgets = budgets;
         proc.Calculators = calculators;

         m_mainFile.TransactionEntries.VisitAll(proc);

         // calculate total
         for (int i = 0; i < budgets.Count; ++i)
         {
            AccountSumCalculator calculator = (AccountSumCalculator)calculators[i];
            Budget bdg = (Budget)budgets[i];
            // Each period is totaled at its own end date rather than now.
            calculator.CalculateTotal(bdg.EndDate, m_mainFile.Rates, bdg.LowestBalance.Currency, bdg.AccountIDs);
            bdg.ActualBalance = calculator.TotalBalance;
         }

         _callback(budgets);
      }

      // validation

      private string ValidateTransaction(TransactionEntry _entry)
      {
         // A negative product means the two amounts have opposite signs; a zero on either side
         // passes. For example, -10 against 12 gives -120 and is rejected.
         if (_entry.Sum * _entry.SumAccountCurrency < 0)
            return "amount has wrong sign";

         // check account is not root account
         if (_entry.AccountTag.Kind == TagKind.Root)
            return "account not set";

         // if transfer, check that counterpart is an account
         if (_entry.IncomeExpenseTag.Category == TagCategory.Transfer)
            if (_entry.CounterpartyTag.Category != TagCategory.Account || _entry.CounterpartyTag.ParentCount == 0)
               return "account not set";

         // if split, check that split total equals to the transaction sum
         if (_entry.IncomeExpenseTag.Category == TagCategory.Split)
            if (_entry.RecalcSplitSum().Sum != _entry.Sum)
               return "invalid split total";
         return null;
      }

      // currency

      public void GetCurrencies(GetCurrenciesResult _callback)
      {
         _callback(m_mainFile.Currencies);
      }

      public void CreateCurrency(GetCurrenciesResult _callback)
      {
         CurrencyCollection col = CurrencyCollection.CreateNew();
         // The currency gets its ID later, in SaveCurrency's ID 0 branch.
         col.Add(Currency.CreateNew());
         _callback(col);
      }

      public void EditCurrency(Currency _currency, GetCurrenciesResult _callback)
      {
         // return a copy - application should not change the currency in place
         CurrencyCollection col = CurrencyCollection.CreateNew();
         col.Add(_currency.Clone());
         _callback(col);
      }

      public void SaveCurrency(Currency _currency, bool _home, OperationResult _callback)
      {
         // if new currency, generate ID and add to storage
         if (_currency.ID == 0)
         {
            _currency.GenerateID();
            m_mainFile.Currencies.Add(_currency);
            // Passing false does not unset an existing home currency; it only skips the change.
            if (_home)
               m_mainFile.Currencies.SetHomeCurrency(_currency);
            _callback(null, _currency);
            return;
         }

         // find existing currency in the list and overwrite
         for (int i = 0; i < m_mainFile.Currencies.Count; ++i)
         {
            Currency curr = m_mainFile.Currencies[i];
            if (curr.ID == _currency.ID)
            {
               // clone properties from edited currency to currency in the list
               curr.CopyFrom(_currency);
               if(_home)
                  m_mainFile.Currencies.SetHomeCurrency(curr);
               _callback(null, curr);
               return;
            }
         }
         _callback("can't find currency", _currency);
      }

      public void SetHomeCurrency(Currency _currency, OperationResult _callback)
      {
         // No check is made that the currency belongs to the book.
         m_mainFile.Currencies.SetHomeCurrency(_currency);
         _callback(null, _currency);
      }

      public void RemoveCurrency(Currency _currency, OperationResult _callback)
      {
         // check is head
         if (_currency.IsHome)
         {
            _callback("can't delete home currency", _currency);
            return;
         }

         // check not used in account
         TagCollection Accounts = GetAllTagsInternal(TagCategory.Account);
         for (int i = 0; i < Accounts.Count; ++i)
         {
            ITag account = Accounts[i];
            if (account.Currency.Equals(_currency))
            {
               _callback("used in account", _currency);
               return;
            }
         }

         // check not used in transaction
         for (int i=0; i<m_mainFile.TransactionEntries.Count; ++i)
         {
            TransactionEntry trans = m_mainFile.TransactionEntries[i];
            if (_currency.Equals(trans.TransactionCurrency))
            {
               _callback("used in transaction", _currency);
               return;
            }
         }

         // check not used in rate
         for (int i = 0; i < m_mainFile.Rates.Count; ++i)
         {
            CurrencyRate rate = m_mainFile.Rates[i];
            if (_currency.Equals(rate.CurrencyFrom) || _currency.Equals(rate.CurrencyTo))
            {
               _callback("used in rate", _currency);
               return;
            }
         }

         // ok to remove
         m_mainFile.Currencies.Remove(_currency);
         _callback(null, null);
      }

      // currency rate

      public void GetRates(GetRatesResult _callback)
      {
         _callback(m_mainFile.Rates);
      }

      public void CreateRate(GetRatesResult _callback)
      {
         CurrencyRateCollection col = CurrencyRateCollection.CreateNew();
         col.Add(CurrencyRate.CreateNew());
         _callback(col);
      }

      public void EditRate(CurrencyRate _rate, GetRatesResult _callback)
      {
         // return a copy - application should not change the rate in place
         CurrencyRateCollection col = CurrencyRateCollection.CreateNew();
         col.Add(_rate.Clone());
         _callback(col);
      }

      /// <summary>
      /// The stored object is changed only after ValidateRate passes.
      /// </summary>
      public void SaveRate(CurrencyRate _rate, OperationResult _callback)
      {
         string error = ValidateRate(_rate);
         if (error != null)
         {
            _callback(error, _rate);
            return;
         }

         // if new rate, generate ID
         if (_rate.ID == 0)
         {
            _rate.GenerateID();
            // New rates go to the end of the list, as edited ones do, so the list runs in the
            // order rates were last saved.
            m_mainFile.Rates.Add(_rate);
            _callback(null, _rate);
            return;
         }

         // find existing rate in the list and overwrite
         for (int i = 0; i < m_mainFile.Rates.Count; ++i)
         {
            CurrencyRate rate = m_mainFile.Rates[i];
            if (rate.ID == _rate.ID)
            {
               // clone properties from edited rate to rate in the collection
               rate.CopyFrom(_rate);
               // move rate to tail of the array
               m_mainFile.Rates.Remove(rate);
               // Moved to the end so the list order follows the most recent save.
               m_mainFile.Rates.Add(rate);
               _callback(null, rate);
               return;
            }
         }
         _callback("can't find rate", _rate);
      }


      private string ValidateRate(CurrencyRate _entry)
      {
         // The rate must be positive, both currencies must be set and they must differ; the first
         // failure is returned.
         if (_entry.RateValue <= 0)
            return "invalid rate";
         if (_entry.CurrencyFrom == null || _entry.CurrencyTo == null)
            return "currency not set";
         if (_entry.CurrencyFrom.Equals(_entry.CurrencyTo))
            return "same currency";
         return null;
      }

      public void RemoveRate(CurrencyRate _rate, OperationResult _callback)
      {
         m_mainFile.Rates.Remove(_rate);
         _callback(null, null);
      }


      public void SetBeginningBalance(ITag _account, decimal _sum, OperationResult _callback)
      {
         ((ITagInternal)_account).SetBeginningBalance(_sum);
         _callback(null, _account);
      }

      public void SetDefaultAccount(ITag _selected, OperationResult _result)
      {
         if (_selected.Category != TagCategory.Account)
         {
            _result("not an account", _selected);
            return;
         }
         // Only direct children of the Account root are accepted, so an account nested deeper is
         // reported as unknown.
         TagCollection Accounts = m_mainFile.FindRoot(TagCategory.Account).Tags;
         if (!Accounts.Contains(_selected))
         {
            _result("unknown account", _selected);
            return;
         }

         m_mainFile.DefaultAccount = (ITagInternal)_selected;

         // Every top-level account's default flag is rewritten, leaving exactly the selected one
         // marked.
         for (int i = 0; i < Accounts.Count; ++i)
            ((ITagInternal)Accounts[i]).SetDefault(Accounts[i].Equals(_selected));

         _result(null, _selected);
      }

      public void CalculateReport(Report _report, GetReportResult _callback)
      {
         // The report's tag set includes the category root, which is why GetReallyAllTagsInternal
         // is used.
         ReportCalculator calculator = new ReportCalculator(GetReallyAllTagsInternal(_report.Category), m_mainFile.Currencies);

         // filter transactions

         ReportProcessor proc = new ReportProcessor();
         proc.Filter = _report.Filter;
         proc.Report = calculator;

         m_mainFile.TransactionEntries.VisitAll(proc);

         // rationalize

         calculator.RecalcToOneCurrency(m_mainFile.Currencies.GetHomeCurrency(), m_mainFile.Rates, _report.Filter.EndDate);
                  
         // With no group chosen, the report covers the whole category from its root.
         if (_report.Group == null)
            _report.Group = m_mainFile.FindRoot(_report.Category);
         _report.ReportEntries = calculator.GetReport((ITagInternal)_report.Group);
         _callback(_report);
      }

      public void ExportToCSV(string _path, ITransactionFilter _filter, OperationResult _result)
      {
         // A null filter exports every transaction, since ListProcessor treats null as matching
         // everything.
         TransactionEntryCollection col = GetTransactionList(_filter);
         StreamWriter sw = new StreamWriter(_path, false);
         try
         {
	    // header
	    sw.WriteLine("Date" + "," + "Sum" + "," + "Currency" + "," + "Category" + "," + "Payee" + "," + "Account" + "," + "Tags");
	    // rows
	    for(int i = 0; i < col.Count; i++)
	    {
		TransactionEntry transaction = col[i];
		
		// Custom tags are appended one after another using each tag's ToString, with no separator
		// between them.
		StringBuilder tags = new StringBuilder("");

		int numTags = transaction.CustomTags.Count;

		if(numTags > 0)
		{
		    for(int j=0; j<numTags; j++)
		    {
		       tags.Append(transaction.CustomTags[j]);
		    }
		}

		sw.WriteLine(transaction.Date + "," +
			     transaction.Sum + "," +
			     transaction.TransactionCurrency + "," +
			     transaction.IncomeExpenseTag.Name + "," +
			     transaction.CounterpartyTag.Name + "," +
			     transaction.AccountTag.Name + "," +
			     tags.ToString());
	    }
         } catch (IOException)
         {
             // Only IOException is reported through the callback. The finally block closes the
             // writer before either callback runs.
             _result("disk error", null);
             return;
         } finally
         {
             sw.Close();
         }

         _result ("Exported OK", null);
      }

      private TransactionEntryCollection GetTransactionList(ITransactionFilter _filter)
      {
         // Same pass as GetTransactionsFiltered, but without any balance calculation.
         TransactionEntryCollection res = TransactionEntryCollection.CreateNew(m_mainFile.TransactionEntries.Count);
         ListProcessor proc = new ListProcessor();
         proc.Filter = _filter;
         proc.Result = res;
         m_mainFile.TransactionEntries.VisitAll(proc);
         res.Trim();
         return res;
      }




      /// <summary>
      /// Builds a default book: four currencies and seven root tags, added in a fixed order.
      /// SaveFile, FillTestData and FromData index the roots by that position.
      /// </summary>
      private static MainFile CreateNew(int testMagnitude)
      {
         MainFile main = new MainFile();
         main.Currencies = CurrencyCollection.CreateNew();

         Currency curr = Currency.CreateNew();
         curr.GenerateID();
         curr.Label = "$";
         main.Currencies.Add(curr);

         curr = Currency.CreateNew();
         curr.GenerateID();
         curr.Label = "€";
         main.Currencies.Add(curr);

         curr = Currency.CreateNew();
         curr.GenerateID();
         curr.Label = "£";
         main.Currencies.Add(curr);

         curr = Currency.CreateNew();
         curr.GenerateID();
         curr.Label = "¥";
         main.Currencies.Add(curr);

         // tags

         main.Tags = TagCollection.CreateNew();

         // account
         AccountRootTag root = new AccountRootTag();
         root.Tags = TagCollection.CreateNew();
         root.Name = "Account";

         // The default account tag gets no currency here; SaveFile assigns it.
         Tag tag = Tag.CreateNew();
         tag.GenerateID();
         tag.Name = "Cash";
         root.Tags.AddSorted(tag);
         tag.SetParent(root);

         main.Tags.Add(root);

         ExpenseRootTag root1 = new ExpenseRootTag();
         root1.Tags = TagCollection.CreateNew();
         root1.Name = "Expense";
         main.Tags.Add(root1);

         IncomeRootTag root2 = new IncomeRootTag();
         root2.Tags = TagCollection.CreateNew();
         root2.Name = "Income";

         tag = Tag.CreateNew();
         tag.GenerateID();
         tag.Name = "Beginning balance";
         root2.Tags.AddSorted(tag);
         tag.SetParent(root2);

         main.Tags.Add(root2);

         CounterpartyRootTag root3 = new CounterpartyRootTag();
         root3.Tags = TagCollection.CreateNew();
         root3.Name = "Payee";
         main.Tags.Add(root3);

         CustomRootTag root4 = new CustomRootTag();
         root4.Tags = TagCollection.CreateNew();
         root4.Name = "Tag";
         main.Tags.Add(root4);

         SplitTag root5 = new SplitTag();
         root5.Tags = TagCollection.CreateNew();
         root5.Name = "<Split>";
         main.Tags.Add(root5);

         AccountTransferTag root6 = new AccountTransferTag();
         root6.Tags = TagCollection.CreateNew();
         root6.Name = "<Account transfer>";
         main.Tags.Add(root6);

         // Test data is added only when the magnitude is positive; NewToData passes 0.
         if (testMagnitude > 0)
            FillTestData(main, testMagnitude);
         return main;
      }

      /// <summary>
      /// Expects at least seven ObjectData entries in the same root order as CreateNew. Accounts
      /// take one level of children; expense and income take any depth.
      /// </summary>
      private static MainFile FromData(ArrayList _currencies, ArrayList _tags)
      {
         MainFile main = new MainFile();
         main.Currencies = CurrencyCollection.CreateNew();
         for (int i = 0; i < _currencies.Count; ++i)
         {
            Currency curr = Currency.CreateNew();
            curr.GenerateID();
            curr.Label = ((ObjectData)_currencies[i]).Name;
            main.Currencies.Add(curr);
         }

         // tags

         main.Tags = TagCollection.CreateNew();

         // account
         AccountRootTag root = new AccountRootTag();
         root.Tags = TagCollection.CreateNew();
         ObjectData ob = (ObjectData)_tags[0];
         root.Name = ob.Name;
         
         // Account children are added flat with Add, so any deeper levels are ignored and the
         // input order is kept.
         for (int i = 0; i < ob.Children.Count; ++i)
         {
            Tag tag = Tag.CreateNew();
            tag.GenerateID();
            tag.Name = ((ObjectData)ob.Children[i]).Name;
            root.Tags.Add(tag);
            tag.SetParent(root);
         }

         main.Tags.Add(root);

         ExpenseRootTag root1 = new ExpenseRootTag();
         root1.Tags = TagCollection.CreateNew();
         ob = (ObjectData)_tags[1];
         root1.Name = ob.Name;
         AddChildTags(ob.Children, root1);
         main.Tags.Add(root1);

         IncomeRootTag root2 = new IncomeRootTag();
         root2.Tags = TagCollection.CreateNew();
         ob = (ObjectData)_tags[2];
         root2.Name = ob.Name;
         AddChildTags(ob.Children, root2);
         main.Tags.Add(root2);

         CounterpartyRootTag root3 = new CounterpartyRootTag();
         root3.Tags = TagCollection.CreateNew();
         // Payee, custom, split and transfer roots take only the name, and any children given are
         // dropped.
         ob = (ObjectData)_tags[3];
         root3.Name = ob.Name;
         main.Tags.Add(root3);

         CustomRootTag root4 = new CustomRootTag();
         root4.Tags = TagCollection.CreateNew();
         ob = (ObjectData)_tags[4];
         root4.Name = ob.Name;
         main.Tags.Add(root4);

         SplitTag root5 = new SplitTag();
         root5.Tags = TagCollection.CreateNew();
         ob = (ObjectData)_tags[5];
         root5.Name = ob.Name;
         main.Tags.Add(root5);

         AccountTransferTag root6 = new AccountTransferTag();
         root6.Tags = TagCollection.CreateNew();
         ob = (ObjectData)_tags[6];
         root6.Name = ob.Name;
         main.Tags.Add(root6);

         return main;
      }

      /// <summary>
      /// Recurses through the ObjectData tree. Each parent's child list is created on demand, and
      /// Add keeps the input order.
      /// </summary>
      private static void AddChildTags(ArrayList children, ITagInternal parent)
      {
         for (int i = 0; i < children.Count; ++i)
         {
            Tag tag = Tag.CreateNew();
            tag.GenerateID();
            tag.Name = ((ObjectData)children[i]).Name;
            if (parent.Tags == null) parent.Tags = TagCollection.CreateNew();
            parent.Tags.Add(tag);
            tag.SetParent(parent);
            if (((ObjectData)children[i]).Children != null)
               AddChildTags(((ObjectData)children[i]).Children, tag);
         }
      }

      /// <summary>
      /// Name-and-children tree used to pass the default currencies and tags out through NewToData
      /// and back in through SaveFromData.
      /// </summary>
      public class ObjectData
      {
         public string Name;
         public ArrayList Children = new ArrayList();
      }

      private static void SaveFile(MainFile main)
      {
         // These collections start empty, because the builders fill only currencies and tags.
         main.TransactionEntries = TransactionEntryCollection.CreateNew();
         main.Rates = CurrencyRateCollection.CreateNew();
         main.ScheduledTransactions = TransactionEntryCollection.CreateNew();
         main.Budgets = new ArrayList();

         // The first child of the first root, the Account root, becomes the default account, and
         // the first currency becomes its currency and the home currency.
         main.DefaultAccount = (ITagInternal)main.Tags[0].Tags[0];
         main.DefaultAccount.Currency = main.Currencies[0];

         // set first as home currency
         main.Currencies[0].SetIsHome(true);

         TagCollection income = main.Tags[2].Tags;
         // Only the first Income child whose name starts with "#" loses the mark and gets a
         // zero-sum seed transaction, with the payee root as counterparty; the loop then stops.
         for (int i = 0; i < income.Count; ++i)
            if (income[i].Name.StartsWith("#"))
            {
               income[i].Name = income[i].Name.Substring(1);
               TransactionEntry transaction = TransactionEntry.CreateNew();
               transaction.AccountTag = main.DefaultAccount;
               transaction.CounterpartyTag = main.Tags[3];
               transaction.IncomeExpenseTag = income[i];
               transaction.Sum = 0;
               transaction.Date = new TransactionDate(new DateTime(2009, 12, 31, 23, 59, 59, 000));
               transaction.GenerateID();
               main.TransactionEntries.Add(transaction);
               break;
            }

       // Registered again here because these static paths can run without the constructor.
       CompactFormatterServices.RegisterCompactTypeSpecific(typeof(MainFile), 10006);
       CompactFormatterServices.SaveObjectFile(@"C:\LanraNia\trunk\Expenses\Expenses\main.stor", main);
        
      }


      public static void SaveNew(int testMagnitude)
      {
         SaveFile(CreateNew(testMagnitude));
      }

      public static void SaveFromData(ArrayList _currencies, ArrayList _tags)
      {
         SaveFile(FromData(_currencies, _tags));
      }

      /// <summary>
      /// The inverse of FromData. It flattens the default book into ObjectData, keeping one level
      /// of children, which is all the defaults contain.
      /// </summary>
      public static void NewToData(out ArrayList _currencies, out ArrayList _tags)
      {
         _currencies = new ArrayList();
         _tags = new ArrayList();
         MainFile main = CreateNew(0);
         for (int i = 0; i < main.Currencies.Count; ++i)
         {
            ObjectData ob = new ObjectData();
            ob.Name = main.Currencies[i].Label;
            _currencies.Add(ob);
         }

         for (int i = 0; i < main.Tags.Count; ++i)
         {
            ObjectData ob = new ObjectData();
            ob.Name = main.Tags[i].Name;
            ITagInternal tag = (ITagInternal)main.Tags[i];
            if (tag.Tags != null)
            {
               for (int j = 0; j < tag.Tags.Count; ++j)
               {
                  ITag child = tag.Tags[j];
                  ObjectData ob1 = new ObjectData();
                  ob1.Name = child.Name;
                  ob.Children.Add(ob1);
               }
            }
            _tags.Add(ob);
         }
      }



      /// <summary>
      /// Adds three accounts, magnitude payees and expenses, and ten transactions per unit of
      /// magnitude, spaced five hours apart. Magnitude must be at least 10, since each split
      /// indexes expense tags 0 to 9.
      /// </summary>
      private static void FillTestData(MainFile main, int magnitude)
      {
         // accounts
         for (int i = 0; i < 3; ++i)
         {
            Tag tag = new Tag();
            tag.GenerateID();
            tag.Name = "account" + i.ToString();
            tag.Currency = main.Currencies[0];
            main.Tags[0].Tags.Add(tag);
            tag.SetParent(main.Tags[0]);
         }
         // counterparties
         for (int i = 0; i < magnitude; ++i)
         {
            Tag tag = new Tag();
            tag.GenerateID();
            tag.Name = "counter" + i.ToString();
            main.Tags[3].Tags.Add(tag);
            tag.SetParent(main.Tags[3]);
         }

         for (int i = 0; i < magnitude; ++i)
         {
            Tag tag = new Tag();
            tag.GenerateID();
            tag.Name = "expense" + i.ToString();
            main.Tags[1].Tags.Add(tag);
            tag.SetParent(main.Tags[1]);
         }

         int o = 0;
         int k = 0;
         DateTime d = new DateTime(2009, 1, 1, 11, 15, 0, 000);
         for (int i = 0; i < magnitude * 10; ++i)
         {
            TransactionEntry trans = TransactionEntry.CreateNew();
            trans.GenerateID();
            System.Diagnostics.Debug.WriteLine(trans.ID);
            d = d.AddHours(5);
            trans.Date = new TransactionDate(d);
	    // Every tenth entry uses the second account child and becomes a split with ten parts. The
	    // others use the first account and cycle through expenses and payees through k.
	    if (o % 10 == 0) trans.AccountTag = main.Tags[0].Tags[1];
	    else trans.AccountTag = main.Tags[0].Tags[0];
            trans.CounterpartyTag = main.Tags[3].Tags[k];
            // Sums rise by one per entry, for example 0.53, 1.53 and 2.53 for the first three.
            trans.Sum = i + 0.53M;
            if (o % 10 == 0)
            {
               trans.IncomeExpenseTag = main.Tags[5];
               for (int j = 0; j < 10; ++j)
               {
                  TransactionEntry split = trans.CreateSplit();
                  split.IncomeExpenseTag = main.Tags[1].Tags[j];
                  split.Sum = j + 0.53M;
                  trans.SaveSplit(split);
               }
            }
            else
               trans.IncomeExpenseTag = main.Tags[1].Tags[k];
            main.TransactionEntries.Add(trans);
            ++o;
            // k wraps to zero at magnitude, so payees and expenses are reused in turn.
            if (++k == magnitude)
               k = 0;
         }
      }
   }
}
