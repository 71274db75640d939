/*
 * Ordered list of transaction entries over an ArrayList, with lookup, ID-based removal,
 * date-sorted insertion, shallow cloning and visitor traversal. Split parents are replaced by
 * their split children during traversal. Instances are usable only after CreateNew or Deserialize
 * has created the inner list.
 */
using System;
using System.Collections;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// TransactionEntryCollection.
	/// </summary>
	public sealed class TransactionEntryCollection : ICompactSerializable
	{
		/// <summary>
		/// Stays null after the public constructor, so Add, Count and the indexer work only after
		/// CreateNew or Deserialize.
		/// </summary>
		private ArrayList m_Entries = null;

		public TransactionEntryCollection()
		{
		}

		internal void Add(TransactionEntry _trans)
		{
			m_Entries.Add(_trans);
		}

		#region ICompactSerializable Members

		public TransactionEntry this[int i]
		{
			get { return (TransactionEntry) m_Entries[i]; }
		}

		internal void Set(int i, TransactionEntry _value)
		{
			m_Entries[i] = _value;
		}

		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			m_Entries = (ArrayList) reader.ReadObject();
		}

		public void Serialize(CompactBinaryWriter writer)
		{
			writer.WriteObject(m_Entries);
		}

		#endregion

		/// <summary>
		/// The default capacity of 1 is only an initial size, and the list grows as entries are
		/// added.
		/// </summary>
		public static TransactionEntryCollection CreateNew()
		{
			return CreateNew(1);
		}

		public static TransactionEntryCollection CreateNew(int _count)
		{
			TransactionEntryCollection col = new TransactionEntryCollection();
			col.m_Entries = new ArrayList(_count);
			return col;
		}

		public void Trim()
		{
			m_Entries.TrimToSize();
		}

		public ArrayList AsArray
		{
			get { return m_Entries; }
		}

		public int Count
		{
			get { return m_Entries.Count; }
		}

		/// <summary>
		/// Scans from the end and removes only the last entry equal to the argument;
		/// TransactionEntry equality compares IDs.
		/// </summary>
		public void Remove(TransactionEntry _entry)
		{
			for (int i = this.m_Entries.Count - 1; i >= 0; i--)
			{
				if (m_Entries[i].Equals(_entry))
				{
					m_Entries.RemoveAt(i);
					return;
				}
			}
		}

		public bool Contains(TransactionEntry _entry)
		{
			return m_Entries.Contains(_entry);
		}

		#region IComparer Members

		/// <summary>
		/// Keeps ascending date order, with equal dates going after existing ones. With dates 1, 3,
		/// 5, inserting 4 fails the tail test; the scan starts at 3, finds 3 &lt;= 4 and inserts at
		/// index 2, giving 1, 3, 4, 5. Inserting 0 finds no earlier date and goes first.
		/// </summary>
		internal void AddSortedByDate(TransactionEntry _entry)
		{
			if (m_Entries.Count == 0 || _entry.Date.Date.CompareTo(this[m_Entries.Count - 1].Date.Date) >= 0)
			{
				Add(_entry);
				return;
			}
			// With a single element, the tail test already showed the new date is earlier, so it
			// goes in front.
			if (m_Entries.Count == 1)
				m_Entries.Insert(0, _entry);
			else
			{
				for (int i = m_Entries.Count - 2; i >= 0; i--)
				{
					if (this[i].Date.Date.CompareTo(_entry.Date.Date) <= 0)
					{
						m_Entries.Insert(i + 1, _entry);
						return; //ok
					}
				}
				m_Entries.Insert(0, _entry); //first
			}
		}

		public TransactionSortOrder SortOrder
		{
			get { return TransactionSortOrder.DateASC; }
		}

		#endregion

		/// <summary>
		/// ArrayList.Clone is shallow, so the copy holds the same entry objects as this one.
		/// </summary>
		internal TransactionEntryCollection Clone()
		{
			TransactionEntryCollection col = CreateNew();
			col.m_Entries = (ArrayList) this.m_Entries.Clone();
			return col;
		}

		/// <summary>
		/// A split-category entry with a non-null Split is replaced by its children; with a null
		/// Split the entry itself is visited.
		/// </summary>
		public void VisitAll(ITransactionVisitor _visitor)
		{
			TransactionEntry entry;
			for (int i = 0; i < this.m_Entries.Count; i++)
			{
				entry = this[i];
				if (entry.IncomeExpenseTag.Category == TagCategory.Split && entry.Split != null)
				{
					for (int j = 0; j < entry.Split.Count; j++)
						_visitor.ProcessTransaction(entry.Split[j]);
				}
				else
					_visitor.ProcessTransaction(entry);
			}
		}
	}
}
