/*
 * TransactionEntryCollection wraps an ArrayList of TransactionEntry. The parameterless constructor
 * leaves the list null, so CreateNew or Deserialize must supply it before use. AddSortedByDate
 * keeps date order if the list is already in date order, and SortOrder always reports ascending
 * date. VisitAll hands each entry to a visitor, passing the parts of a split entry instead of the
 * entry itself.
 */
using System;
using System.Collections;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	public sealed class TransactionEntryCollection : ICompactSerializable
	{
		
		public TransactionEntryCollection() {}

		internal void Add(TransactionEntry _trans)
		{
			m_Entries.Add(_trans);
		}

		public TransactionEntry this[int i]
		{
			get
			{
				return (TransactionEntry)m_Entries[i];
			}
		}

		internal void Set(int i, TransactionEntry _value)
		{
			m_Entries[i] = _value;
		}

		#region ICompactSerializable Members

		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			m_Entries = (ArrayList)reader.ReadObject();
		}

		public void Serialize(CompactBinaryWriter writer)
		{
			writer.WriteObject(m_Entries);
		}

		#endregion

		/// <summary>
		/// Starts with room for one entry; the list grows as needed.
		/// </summary>
		public static TransactionEntryCollection CreateNew()
		{
			return CreateNew(1);
        }

		public static TransactionEntryCollection CreateNew(int _count)
		{
			TransactionEntryCollection result = new TransactionEntryCollection();
			result.m_Entries = new ArrayList(_count);

			return result;
		}

		public void Trim() { m_Entries.TrimToSize(); }

		/// <summary>
		/// Returns the internal list itself, so changes made through it change this collection.
		/// </summary>
		public ArrayList AsArray { get { return m_Entries; } }

		public int Count { get { return m_Entries.Count; } }

		/// <summary>
		/// Scans from the end and removes only the last entry that Equals _entry; it does nothing
		/// if none matches.
		/// </summary>
		public void Remove(TransactionEntry _entry)
		{
			for(int i=m_Entries.Count-1; i>=0; i--) 
			{
				if(m_Entries[i].Equals(_entry))
				{
					m_Entries.RemoveAt(i);
					return;
				}
			}
		}

		public bool Contains(TransactionEntry _entry) { return m_Entries.Contains(_entry); }
		
		/// <summary>
		/// Compares date parts only, and places the new entry after every entry with the same or an
		/// earlier date. Example with dates [1,3,3,5], inserting 3: 3 is earlier than 5, so the
		/// loop starts at index 2, finds 3 &lt;= 3, and inserts at 3, giving [1,3,3,3,5].
		/// </summary>
		internal void AddSortedByDate(TransactionEntry _entry)
		{
			if(m_Entries.Count == 0)
			{
				Add(_entry);
			}
			else if(_entry.Date.Date.CompareTo(this[m_Entries.Count-1].Date.Date) >= 0)
			{
				Add(_entry);
			}
			else
			{
				if(m_Entries.Count == 1)
				{
					m_Entries.Insert(0, _entry);
				}
				else
				{
					int i;
					// Starts one before the end because the last entry is already known to be
					// later.
					for(i=m_Entries.Count-2; i>=0; i--)
					{
						if(this[i].Date.Date.CompareTo(_entry.Date.Date) <= 0) 
						{ 
							m_Entries.Insert(i+1, _entry);
							return;
						}
					}
					// No entry is on or before the new date, so it goes first.
					m_Entries.Insert(0, _entry);
				}
			}
		}
        /// <summary>
        /// Always DateASC; the contents are not checked.
        /// </summary>
        public TransactionSortOrder SortOrder
        {
            get { return TransactionSortOrder.DateASC; }
        }

        /// <summary>
        /// A shallow copy: the list is new, but both collections share the same entry objects.
        /// </summary>
        internal TransactionEntryCollection Clone()
        {
			TransactionEntryCollection result = TransactionEntryCollection.CreateNew();
			result.m_Entries = (ArrayList)m_Entries.Clone();

			return result;
        }

		public void VisitAll(ITransactionVisitor _visitor)
		{
			TransactionEntry t;
			for(int i=0; i<m_Entries.Count; i++)
			{
				t = this[i];
                // A split entry whose Split list is null is passed to the visitor itself.
                if(t.IncomeExpenseTag.Category == TagCategory.Split
                    && t.Split != null)
                {
                    for(int j=0; j<t.Split.Count; j++) _visitor.ProcessTransaction(t.Split[j]);
                }
                else
                {
				    _visitor.ProcessTransaction(t);
                }
			}
		}

		
        private ArrayList m_Entries;

	}
}
