using System;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// One transaction. Tag slots are fixed: 0 account, 1 income/expense, 2 counterparty, 3 and up
	/// custom. A non-null split makes it a parent whose parts follow its date and tags.
	/// </summary>
	public sealed class TransactionEntry : ICompactSerializable
	{
		public TransactionEntry()
		{
		}

		internal void GenerateID()
		{
			m_ID = IDServer.GenerateID();
			IsNew = true;
		}
		#region IDObject
		public int ID 
		{
			get { return m_ID; }
		}
		#endregion

		public TransactionDate Date
		{
			get
			{
				return m_Date;
			}
			set
			{
				m_Date = value;
				UpdateSplit();
			}
		}

		public decimal Sum
		{
			get
			{
				if (m_transactionCurrencySum != null)
					return m_transactionCurrencySum.Sum;
				else
					return m_Sum;
			}
			set
			{
				if (m_transactionCurrencySum != null)
					m_transactionCurrencySum.Sum = value;
				else
					m_Sum = value;
			}
		}

		/// <summary>
		/// The sign is read from the decimal's flags word, where the sign bit makes the int
		/// negative, so negative zero counts as negative. Sum is negated only when that sign and
		/// _sign disagree.
		/// </summary>
		public void SetSumSign(Sign _sign)
		{
			// check if the sum is negative and change it as appropriate
			int sumSign = (decimal.GetBits(Sum)[3] < 0) ? -1 : 1;
			if (sumSign * (int)_sign < 0)
				Sum = -Sum;
		}

		public TagCollection Tags
		{
			get
			{
				return m_Tags;
			}
		}

		public ITag AccountTag
		{
			get
			{
				return m_Tags[0];
			}
			// Reassigning TransactionCurrency re-checks it against the new account. If it equals
			// the new account's currency, the converted sum moves back into the account sum.
			set
			{
				// store previous currency
				Currency oldCurr = this.TransactionCurrency;
				// set account
				m_Tags.Set(0, value);
				// restore transaction currency if it was set
                this.TransactionCurrency = oldCurr;
				// update split
				UpdateSplit();
			}
		}
		public ITag IncomeExpenseTag 
		{
			get
			{
				return m_Tags[1];
			}
			set
			{
				m_Tags.Set(1, value);
				if (value != null && value.Category != TagCategory.Split)
					// clear split if income/expense tag was set directly. Allow to be set to null
                    // that is the way to explicitly 'erase' it if set from split.
					ClearSplit();
			}
		}
		public ITag CounterpartyTag 
		{
			get
			{
				return m_Tags[2];
			}
			set
			{
				m_Tags.Set(2, value);
				UpdateSplit();
			}
		}
		/// <summary>
		/// Custom tags accessor.
		/// </summary>
		public TagCollection CustomTags 
		{
			get
			{
				// Returns a new collection, so adding to it does not change the entry.
				TagCollection tags = TagCollection.CreateNew();
                
				for(int i = 3; i < m_Tags.Count; ++i)
					tags.Add(m_Tags[i]);

				return tags;
			}
		}

		/// <summary>
		/// Add custom tag to the transaction.
		/// </summary>
		/// <param name="_tag">Tag to add.</param>
		public void AddCustomTag(ITag _tag)
		{
			// Contains checks every slot, so a tag already held as account, category or
			// counterparty is not added again.
			if (!m_Tags.Contains(_tag))
				m_Tags.Add(_tag);

			UpdateSplit();
		}

		/// <summary>
		/// Remove custom tag from the transaction.
		/// </summary>
		/// <param name="_tag">Tag to remove.</param>
		public void RemoveCustomTag(ITag _tag)
		{
			if (m_Tags.Contains(_tag))
				m_Tags.Remove(_tag);

			UpdateSplit();
		}

		/// <summary>
		/// Clear all custom tags in the transaction.
		/// </summary>
		public void ClearCustomTags()
		{
			// Removes everything past the three fixed slots.
			while(m_Tags.Count > 3)
				m_Tags.Remove(m_Tags[3]);

			UpdateSplit();
		}

		/// <summary>
		/// Transaction currency accessor. This property is used in-transaction conversion.
		/// If it is null - transactions go in the currency of the account. Otherwise
		/// the conversion is made according to corresponding rate in the set.
		/// </summary>
		public Currency TransactionCurrency
		{
			// Example: account in USD, sum 100, set EUR. The holder keeps 100 EUR and the account
			// sum becomes 0 until a rate is applied. Setting null or the account currency moves
			// the holder sum back.
			set
			{
				if (m_split != null)
					return; // transaction currency is calculated from split

				// if value is different from account currency - we need to set it properly
				if (value != null && !value.Equals(AccountTag.Currency))
				{
					// see if the transaction sum currency object is created
					if (m_transactionCurrencySum == null)
					{
						// if not - create it
						m_transactionCurrencySum = new CurrencySum();
						// move the value to new transaction sum holder
						m_transactionCurrencySum.Sum = m_Sum;
					}
					// set the currency
					m_transactionCurrencySum.Currency = value;
					// zero out the sum
					m_Sum = 0;
				}
				else // no currency conversion is used
				{
					// if sum currency object exists - we need to restore the sum from it
					if (m_transactionCurrencySum != null)
						m_Sum = m_transactionCurrencySum.Sum;
					// remove the object if it exists
					m_transactionCurrencySum = null; 
				}
			}
			get
			{
				// if currency object is set - return the currency
				if (m_transactionCurrencySum != null)
					return m_transactionCurrencySum.Currency;
				// if not - return the account currency if account tag exists
				else if (AccountTag != null)
					return AccountTag.Currency;
				// if account tag is not set - return null
				else
					return null;
			}
		}

		/// <summary>
		/// Zero while a foreign transaction currency is set and no rate has been applied yet.
		/// </summary>
		public decimal SumAccountCurrency
		{
			get { return m_Sum; }
		}

		public ISchedule Schedule
		{
			set
			{
				m_schedule = value;
			}

			get
			{
				return m_schedule;
			}
		}

		/// <summary>
		/// Split collection. If Split happened this would be completely separate collection. 
		/// Maybe even with the custom tags. Note that in case of split it is supposed that in 
		/// comparison function the specific categories that are supposed to be in single transaction
		/// will be removed.
		/// </summary>
		public TransactionEntryCollection Split
		{
			get
			{
				return m_split;
			}
		}

		/// <summary>
		/// Accessor to the parent transaction if the transation is in collection in split property of another transaction.
		/// </summary>
		public TransactionEntry Parent
		{
			get
			{
				return m_parent;
			}
		}

		public string Notes
		{
			get{ return m_notes;}
			set{m_notes = value;}
		}

		/// <summary>
		/// Writes the account-currency sum only and leaves the transaction-currency holder
		/// untouched.
		/// </summary>
		public void SetSumInAccountCurrency(decimal _sum)
		{
			m_Sum = _sum;
		}

		#region ICompactSerializable Members

		/// <summary>
		/// Must read in Serialize's order. Notes exist only from application version 1, so older
		/// data ends after the split.
		/// </summary>
		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			m_ID = reader.ReadInt32();
			m_Date = new TransactionDate(reader.ReadDateTime());
			m_Sum = reader.ReadDecimal();
			m_Tags  = (TagCollection)reader.ReadObject();
			m_transactionCurrencySum = (CurrencySum)reader.ReadObject();
			m_schedule = (ISchedule)reader.ReadObject();
			m_split = (TransactionEntryCollection)reader.ReadObject();
			// Parent links are not stored, so split parts are re-linked after reading.
			if (m_split != null)
				for(int i = 0; i < m_split.Count; ++i)
					m_split[i].m_parent = this;
			if (applicationVersion >= 1)
				m_notes = reader.ReadString();
		}

		public void Serialize(CompactBinaryWriter writer)
		{
			writer.Write(m_ID);
			writer.Write(Date.Date);
			writer.Write(m_Sum);
			writer.WriteObject(m_Tags);
			writer.WriteObject(m_transactionCurrencySum);
			writer.WriteObject(m_schedule);
			writer.WriteObject(m_split);
			writer.Write(m_notes);
		}
		#endregion

		#region Overrided
		/// <summary>
		/// Identity is the ID alone, so entries that share an ID, including 0 before GenerateID,
		/// are equal.
		/// </summary>
		public override bool Equals(object _obj)
		{
			TransactionEntry trans = _obj as TransactionEntry;
			
			return trans != null && trans.m_ID == m_ID; 
		}

		public override int GetHashCode()
		{
			return m_ID;
		}
		#endregion

		/// <summary>
		/// Three nulls reserve the account, income/expense and counterparty slots, so indexes 0 to
		/// 2 always exist.
		/// </summary>
		internal static TransactionEntry CreateNew()
		{
			TransactionEntry result = new TransactionEntry();
			result.m_Tags = TagCollection.CreateNew();
			result.m_Tags.Add(null);
			result.m_Tags.Add(null);
			result.m_Tags.Add(null);
			result.IsNew = true;
			return result;
		}

		/// <summary>
		/// Keeps the ID, so the clone equals its source.
		/// </summary>
		internal TransactionEntry Clone()
		{
			TransactionEntry clone = CreateNew();
			clone.m_ID = m_ID;
			clone.CopyFrom(this);
			return clone;
		}

		/// <summary>
		/// Date and schedule are set after CopyFrom because it overwrites both. With no schedule,
		/// the instance does not repeat itself.
		/// </summary>
		internal TransactionEntry GetSheduledInstance(DateTime _occurenceDate)
		{
			TransactionEntry instance = CreateNew();
			instance.GenerateID();
			instance.CopyFrom(this);
			instance.Date = new TransactionDate(_occurenceDate);
            instance.m_schedule = null;

			return instance;
		}

		/// <summary>
		/// Deep-copies tags, converted sum, schedule and split. ID and parent are not copied.
		/// </summary>
		internal void CopyFrom(TransactionEntry _mold)
		{
			m_Date = _mold.m_Date;
			m_Sum = _mold.m_Sum;
			m_Tags = _mold.m_Tags.Clone();
			if (_mold.m_transactionCurrencySum != null)
				m_transactionCurrencySum = _mold.m_transactionCurrencySum.Clone();
			else
				m_transactionCurrencySum = null;
			if (_mold.m_schedule != null)
				m_schedule = _mold.m_schedule.Clone();
			else
				m_schedule = null;
			if (_mold.m_split != null)
			{
				m_split = _mold.m_split.Clone();
				for(int i = 0; i < m_split.Count; ++i)
				{
					m_split.Set(i, m_split[i].Clone());
					m_split[i].m_parent = this;
				}
			}
			else
				m_split = null;
			m_notes = _mold.m_notes;
			IsNew = true;
		}

		public string SumToString()
		{
			return CurrencySum.ToString(this.TransactionCurrency, Sum);
		}
        
		public string SumAccountCurrencyToString()
		{
			return CurrencySum.ToString(this.AccountTag.Currency, SumAccountCurrency);
		}

		// returns true if:
		// 1. Account currency is different from transaction currency
		// 2. The transaction is transfer and the counterparty tag neesds currency conversion
		public bool NeedsCurrencyConversion()
		{
			return ((AccountTag != null && TransactionCurrency != null && !TransactionCurrency.Equals(AccountTag.Currency))
				|| (IncomeExpenseTag != null && IncomeExpenseTag.Category == TagCategory.Transfer
				&& CounterpartyTag != null && !TransactionCurrency.Equals(CounterpartyTag.Currency)));
		}

		/// <summary>
		/// The part starts with the parent's date and tags, an empty income/expense slot and ID 0.
		/// It joins the split only through SaveSplit.
		/// </summary>
		internal TransactionEntry CreateSplit()
		{
			TransactionEntry e = new TransactionEntry();
			e.m_Date = m_Date;
			e.m_Tags = TagCollection.CreateNew();
			e.m_Tags.AddRange(m_Tags);
			e.m_Tags.Set(1, null);
			e.IsNew = true;
			return e;
		}

		public void SaveSplit(TransactionEntry _split)
		{
			if (m_split == null)
			{
				// Must run before m_split exists, since the setter ignores values once a split is
				// present. This folds any converted sum back into the account sum.
				TransactionCurrency = null;
				m_split = TransactionEntryCollection.CreateNew();
			}
			_split.m_parent = this;
			// ID 0 marks a new part. Otherwise the part with the same ID is replaced in place.
			if (_split.ID == IDServer.EMPTY_ID)
			{
				_split.GenerateID();
				m_split.Add(_split);
			}
			else
			{
				// find the entry to replace
				for(int i = 0; i < m_split.Count; ++i)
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
			m_split.Remove(_split);
			// Removing the last part drops the split entirely.
			if (m_split.Count == 0)
				ClearSplit();
		}

		/// <summary>
		/// Adds the parts' Sum values under the account currency. Example: parts 30 and -10 give
		/// 20, and no split gives 0.
		/// </summary>
		public CurrencySum RecalcSplitSum()
		{
			CurrencySum sum = new CurrencySum(AccountTag.Currency, 0);
			if (m_split == null)
				return sum;

			for(int i = 0; i < m_split.Count; ++i)
				sum.Sum += m_split[i].Sum;

			return sum;
		}

		#region Private
		/// <summary>
		/// Keeps parts in step with the parent: date and tags are copied over, while each part
		/// keeps its own slot 1.
		/// </summary>
		void UpdateSplit()
		{
			if (m_split == null)
				return;

			for(int i = 0; i < m_split.Count; ++i)
			{
				m_split[i].m_Date = m_Date;
				// copy tags from main entry, keeping the split's own income/expense tag
                ITag incomeExpense = m_split[i].m_Tags[1];
				m_split[i].m_Tags.Clear();
				m_split[i].m_Tags.AddRange(m_Tags);
                m_split[i].m_Tags.Set(1, incomeExpense);
			}
		}

		void ClearSplit()
		{
			m_split = null;
		}
		#endregion
		#region Private Members

		int					m_ID;
		
		TransactionDate		m_Date;
		decimal				m_Sum;
		
		TagCollection		m_Tags;

		CurrencySum			m_transactionCurrencySum	= null;

		ISchedule			m_schedule					= null;

		TransactionEntryCollection m_split				= null;

		TransactionEntry	m_parent					= null;

		string				m_notes=string.Empty;

		public bool IsNew = false;
		#endregion
	}
}
