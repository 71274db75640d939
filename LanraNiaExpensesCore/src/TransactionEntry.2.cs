using System;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// Base transaction entry object.
	/// </summary>
	public sealed class TransactionEntry : ICompactSerializable, IDObject
	{
		int m_ID;

		/// <summary>
		/// IsNew is used to identify whether transaction entry is new or it was loaded
		/// from database.  If transaction entry is new then the whole transaction entry is
		/// saved in database, otherwise only common fields are updated (balance, name, etc.).
		/// </summary>
		public bool IsNew = false;
		TransactionDate m_Date;
		decimal m_Sum;
		TagCollection m_Tags;

		/// <summary>
		/// When set, this holds the amount in a currency other than the account's, and m_Sum holds
		/// the account-currency amount. When null, m_Sum serves as both.
		/// </summary>
		CurrencySum m_transactionCurrencySum = null;

		ISchedule m_schedule = null;
		TransactionEntryCollection m_split = null;
		TransactionEntry m_parent = null;

		public TransactionEntry()
		{
		}

		/// <summary>
		/// ID for use by databases or custom objects.
		/// </summary>
		public int ID
		{
			get { return this.m_ID; }
		}

		public TransactionDate Date
		{
			get { return this.m_Date; }
			set
			{
				// Split entries are kept on the parent's date.
				this.m_Date = value;
				UpdateSplit();
			}
		}

		/// <summary>
		/// Value of transaction already converted in transaction currency.
		/// Sum may not be within specific range like for transaction entry for expense transaction 
		/// sum has to be below zero.  It illegal to save such transaction with sum above zero and
		/// vice versa.  Application (e.g. GUI) is responsible to comply with such business rules.
		/// </summary>
		public decimal Sum
		{
			get
			{
				// The sum is in transaction currency: the foreign amount when one is held,
				// otherwise the account amount.
				if (m_transactionCurrencySum == null)
					return this.m_Sum;
				return this.m_transactionCurrencySum.Sum;
			}
			set
			{
				if (m_transactionCurrencySum == null)
					this.m_Sum = value;
				else
					this.m_transactionCurrencySum.Sum = value;
			}
		}

		/// <summary>
		/// Sign can be Plus or Minus.  This call changes sum sign, so if pass SignEnum.Minus
		/// and current sum is -100 this call has no action.  However if current sum id 100,
		/// the sum is negated and becomes -100.
		/// </summary>
		public void SetSumSign(Sign _sign)
		{
			int i = 1;
			// Bit 31 of the flags word is the decimal sign bit. Shifted down by 24, it is the only
			// bit that can be set in this byte, so i is -1 for negative sums, including negative
			// zero.
			if ((byte) (System.Decimal.GetBits(this.Sum)[3] >> 24) > 0)
				i = -1;
			if ((i * (sbyte) _sign) < 0)
				this.Sum = decimal.Negate(this.Sum);
		}

		/// <summary>
		/// List of tags.  First one is always the account tag.
		/// Second tag is always the Income or Expense category. The rest of tags are custom or counterparty category.
		/// Recommended usage: don't use TagCollection.Add(ITag) or TagCollection.Remove(ITag) methods.  Rest of
		/// the methods is okay. In case of Add or Remove use AccountTag, ExpenseIncomeTag, CounterpartyTag and
		/// Custom tags respectively.
		/// </summary>
		public TagCollection Tags
		{
			get { return this.m_Tags; }
		}


		/// <summary>
		/// Account tag.
		/// </summary>
		public ITag AccountTag
		{
			get { return this.m_Tags[0]; }
			set
			{
				// The currency is read before the account changes so the setter below can check it
				// against the new account. For example, an entry in EUR moved to a EUR account
				// drops its foreign sum and keeps the amount as the account sum.
				Currency curr = TransactionCurrency;
				this.m_Tags.Set(0, value);
				TransactionCurrency = curr;
				UpdateSplit();
			}
		}

		/// <summary>
		/// Income or Expense tag.
		/// </summary>
		public ITag IncomeExpenseTag
		{
			get { return this.m_Tags[1]; }
			set
			{
				this.m_Tags.Set(1, value);
				// Any non-split category drops the splits; a null tag keeps them.
				if ((value != null) && (value.Category != TagCategory.Split))
					ClearSplit();
			}
		}

		/// <summary>
		/// Counterparty tag.
		/// </summary>
		public ITag CounterpartyTag
		{
			get { return this.m_Tags[2]; }
			set
			{
				this.m_Tags.Set(2, value);
				this.UpdateSplit();
			}
		}

		/// <summary>
		/// Create a new TagsCollection only with custom tags.
		/// </summary>
		public TagCollection CustomTags
		{
			// Custom tags start at slot 3. The result is a new collection, so adding to it leaves
			// the entry unchanged.
			get
			{
				TagCollection cols = TagCollection.CreateNew();
				for (int i = 3; i < m_Tags.Count; i++)
					cols.Add(m_Tags[i]);
				return cols;
			}
		}

		/// <summary>
		/// Add Custom tag.
		/// </summary>
		public void AddCustomTag(ITag _tag)
		{
			if (!m_Tags.Contains(_tag))
				m_Tags.Add(_tag);
			UpdateSplit();
		}

		/// <summary>
		/// Remove Custom tag
		/// </summary>
		public void RemoveCustomTag(ITag _tag)
		{
			if (m_Tags.Contains(_tag))
				m_Tags.Remove(_tag);
			UpdateSplit();
		}

		/// <summary>
		/// Remove all custom tags.
		/// </summary>
		public void ClearCustomTags()
		{
			while (m_Tags.Count > 3)
				m_Tags.Remove(m_Tags[3]);
			UpdateSplit();
		}

		/// <summary>
		/// Get currency transaction is recorded in.
		/// </summary>
		public Currency TransactionCurrency
		{
			get
			{
				if (m_transactionCurrencySum != null)
					return m_transactionCurrencySum.Currency;
				else if (AccountTag != null)
					return AccountTag.Currency;
				return null;
			}
			set
			{
				// Ignored while the entry has splits.
				if (m_split != null)
					return;
				// A non-null value requires an account tag. Switching to a foreign currency moves
				// the account sum into the foreign amount and zeroes the account sum until a rate
				// is applied. Setting the account currency or null moves the foreign amount back.
				if ((value != null) && (!value.Equals(AccountTag.Currency)))
				{
					if (m_transactionCurrencySum == null)
					{
						this.m_transactionCurrencySum = new CurrencySum();
						this.m_transactionCurrencySum.Sum = this.m_Sum;
					}
					this.m_transactionCurrencySum.Currency = value;
					this.m_Sum = 0;
				}
				else
				{
					if (this.m_transactionCurrencySum != null)
						this.m_Sum = this.m_transactionCurrencySum.Sum;
					this.m_transactionCurrencySum = null;
				}
			}
		}

		/// <summary>
		/// Transaction amount in converted to account currency. Even if account and transaction
		/// currencies are the same this property is used in most of transaction amount related
		/// calculations.
		/// </summary>
		public decimal SumAccountCurrency
		{
			get { return this.m_Sum; }
		}

		/// <summary>
		/// Schedule object that is using for sheduled transctaions.  This object holds all details
		/// about the schedule like ocurrence days, payment trigger days before, etc.
		/// </summary>
		public ISchedule Schedule
		{
			get { return this.m_schedule; }
			set { this.m_schedule = value; }
		}

		/// <summary>
		/// Collection of split transactions.
		/// </summary>
		public TransactionEntryCollection Split
		{
			get { return m_split; }
		}

		/// <summary>
		/// Transaction is of type SplitTag.Id.  The parent transaction holds this
		/// transaction as split transction in Split property.
		/// </summary>
		public TransactionEntry Parent
		{
			get { return this.m_parent; }
		}

		public void SetSumInAccountCurrency(decimal _sum)
		{
			this.m_Sum = _sum;
		}

		#region ICompactSerializable Members

		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			// Fields are read in the order Serialize writes them. Split parent links are not
			// stored and are restored here.
			m_ID = reader.ReadInt32();
			m_Date = new TransactionDate(reader.ReadDateTime());
			m_Sum = reader.ReadDecimal();
			m_Tags = (TagCollection) reader.ReadObject();
			m_transactionCurrencySum = (CurrencySum) reader.ReadObject();
			m_schedule = (ISchedule) reader.ReadObject();
			m_split = (TransactionEntryCollection) reader.ReadObject();
			if (m_split != null)
			{
				for (int i = 0; i < m_split.Count; i++)
					m_split[i].m_parent = this;
			}
		}

		public void Serialize(CompactBinaryWriter writer)
		{
			writer.Write(m_ID);
			writer.Write(m_Date.Date);
			writer.Write(m_Sum);
			writer.WriteObject(m_Tags);
			writer.WriteObject(m_transactionCurrencySum);
			writer.WriteObject(m_schedule);
			writer.WriteObject(m_split);
		}

		#endregion

		internal void GenerateID()
		{
			m_ID = IDServer.GenerateID();
			this.IsNew = true;
		}

		/// <summary>
		/// Equality and the hash use the ID alone, so a clone equals its source.
		/// </summary>
		public override bool Equals(object _obj)
		{
			TransactionEntry entry = _obj as TransactionEntry;
			return ((entry != null) && (entry.m_ID == this.m_ID));
		}

		public override int GetHashCode()
		{
			return m_ID;
		}

		internal static TransactionEntry CreateNew()
		{
			TransactionEntry entry = new TransactionEntry();
			// Three empty slots make indexes 0 to 2 (account, income or expense, counterparty)
			// valid for the tag setters.
			entry.m_Tags = TagCollection.CreateNew();
			entry.m_Tags.Add(null);
			entry.m_Tags.Add(null);
			entry.m_Tags.Add(null);
			entry.IsNew = true;
			return entry;
		}

		internal TransactionEntry Clone()
		{
			TransactionEntry newEntry = CreateNew();
			// The copy keeps the source ID, but CopyFrom still marks it as new.
			newEntry.m_ID = m_ID;
			newEntry.CopyFrom(this);
			return newEntry;
		}

		internal TransactionEntry GetSheduledInstance(DateTime _occurenceDate)
		{
			TransactionEntry entry = CreateNew();
			// The instance gets its own ID, the given date and no schedule, so it does not spawn
			// further occurrences.
			entry.GenerateID();
			entry.CopyFrom(this);
			entry.Date = new TransactionDate(_occurenceDate);
			entry.m_schedule = null;
			return entry;
		}

		internal void CopyFrom(TransactionEntry _mold)
		{
			this.m_Date = _mold.m_Date;
			this.m_Sum = _mold.m_Sum;
			this.m_Tags = _mold.m_Tags.Clone();
			if (_mold.m_transactionCurrencySum != null)
				this.m_transactionCurrencySum = _mold.m_transactionCurrencySum.Clone();
			else
				this.m_transactionCurrencySum = null;
			if (_mold.m_schedule != null)
				this.m_schedule = _mold.m_schedule.Clone();
			else
				this.m_schedule = null;
			// Each split entry is cloned, so the copy owns its own splits.
			if (_mold.m_split != null)
			{
				this.m_split = TransactionEntryCollection.CreateNew();
				for (int i = 0; i < _mold.m_split.Count; i++)
				{
					TransactionEntry split = _mold.m_split[i].Clone();
					split.m_parent = this;
					this.m_split.Add(split);
				}
			}
			else
				this.m_split = null;
			this.IsNew = true;
		}

		/// <summary>
		/// Returns string representation of transaction sum, not converted to account currency.
		/// </summary>
		public string SumToString()
		{
			return CurrencySum.ToString(TransactionCurrency, Sum);
		}

		/// <summary>
		/// Returns string representation of transaction sum converted to account currency.
		/// </summary>
		public string SumAccountCurrencyToString()
		{
			return CurrencySum.ToString(AccountTag.Currency, this.SumAccountCurrency);
		}

		/// <summary>
		/// Check whether transaction needs currency conversion.
		/// </summary>
		public bool NeedsCurrencyConversion()
		{
			if (AccountTag != null && TransactionCurrency != null && !TransactionCurrency.Equals(AccountTag.Currency))
				return true;
			// A transfer also needs conversion when the counterparty account uses another
			// currency.
			if (IncomeExpenseTag != null && IncomeExpenseTag.Category == TagCategory.Transfer && CounterpartyTag != null &&
			    !TransactionCurrency.Equals(CounterpartyTag.Currency))
				return true;
			return false;
		}

		internal TransactionEntry CreateSplit()
		{
			// The split is not added to Split and has no ID until it is passed to SaveSplit. It
			// takes the parent's tags with the income or expense slot cleared.
			TransactionEntry entry = new TransactionEntry();
			entry.m_Date = m_Date;
			entry.m_Tags = TagCollection.CreateNew();
			entry.m_Tags.AddRange(this.m_Tags);
			entry.m_Tags.Set(1, null);
			entry.IsNew = true;
			return entry;
		}

		public void SaveSplit(TransactionEntry _split)
		{
			if (m_split == null)
			{
				// This must run before m_split is created, since the currency setter is ignored
				// once splits exist. The parent therefore stays in account currency.
				TransactionCurrency = null;
				m_split = TransactionEntryCollection.CreateNew();
			}
			_split.m_parent = this;
			// ID 0 marks a split not yet saved; it gets an ID and is appended. Otherwise the split
			// with the same ID is replaced in place, and an unknown ID is not added.
			if (_split.ID == 0)
			{
				_split.GenerateID();
				m_split.Add(_split);
			}
			else
			{
				for (int i = 0; i < m_split.Count; i++)
				{
					if (m_split[i].ID == _split.ID)
					{
						m_split.Set(i, _split);
						break;
					}
				}
			}
		}

		public void RemoveSplit(TransactionEntry _split)
		{
			// Requires existing splits. Removing the last one drops the collection.
			m_split.Remove(_split);
			if (m_split.Count == 0)
				ClearSplit();
		}

		public CurrencySum RecalcSplitSum()
		{
			// Split sums are added and labeled in account currency; with no splits the result is
			// zero.
			CurrencySum sum = new CurrencySum(this.AccountTag.Currency, 0m);
			if (m_split == null)
				return sum;
			for (int i = 0; i < m_split.Count; i++)
				sum.Sum += m_split[i].SumAccountCurrency;
			return sum;
		}

		void UpdateSplit()
		{
			if (m_split != null)
			{
				for (int i = 0; i < m_split.Count; i++)
				{
					m_split[i].m_Date = m_Date;
					// Each split keeps its own income or expense tag and takes every other tag
					// from the parent.
					ITag incomeExpenseTag = m_split[i].m_Tags[1];
					m_split[i].m_Tags.Clear();
					m_split[i].m_Tags.AddRange(m_Tags);
					m_split[i].m_Tags.Set(1, incomeExpenseTag);
				}
			}
		}

		void ClearSplit()
		{
			m_split = null;
		}
	}
}
