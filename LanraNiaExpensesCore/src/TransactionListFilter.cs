/*
 * TransactionListFilter is a named, stored filter for transaction lists. IsInFilter first applies
 * the FilterBase checks, then amount bounds, a currency list and a case-insensitive search in the
 * notes. Sum bounds use -1 to mean "not set". Clone builds a new filter through CopyFrom.
 * Serialize and Deserialize use one fixed field order, and the notes text and custom-tags flag are
 * read only from data of version 1 or higher.
 */
using System;
using System.Collections;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	public sealed class TransactionListFilter : FilterBase, ITransactionFilter, ICompactSerializable
	{
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		internal int ID = 0;
		private string name = string.Empty;
		/// <summary>
		/// -1 means no bound. Both bounds test the absolute amount, so sign is ignored. With
		/// SumBelow 100 and SumAbove 20, an entry of -50 passes and 150 fails.
		/// </summary>
		public decimal SumBelow = -1;
		public decimal SumAbove = -1;
		public ArrayList CurrencyIDs = new ArrayList();
		private string m_notesContains = string.Empty;

		public string NotesContains
		{
			get { return m_notesContains; }
			// Stored lowercase so IsInFilter can compare against lowercased notes; null becomes
			// empty.
			set { m_notesContains = (value != null) ? value.ToLower() : string.Empty; }
		}

		public TransactionListFilter() {}

		public bool IsInFilter(TransactionEntry _entry)
		{
			if(! IsInFilterBase(_entry)) return false;
			if(SumBelow != -1 && Math.Abs(_entry.Sum) > SumBelow) return false;
			if(SumAbove != -1 && Math.Abs(_entry.Sum) < SumAbove) return false;
			if(CurrencyIDs.Count > 0 && ! CurrencyIDs.Contains(_entry.TransactionCurrency.ID)) return false;
			// An entry with null Notes passes even when a search text is set.
			if(NotesContains != null && NotesContains.Length > 0 && 
                _entry.Notes != null && _entry.Notes.ToLower().IndexOf(NotesContains) < 0) return false;

			return true;
		}

		public override string ToString()
		{
			return Name;
		}

		#region ITransactionFilter Members

		public ITransactionFilter Clone()
		{
			TransactionListFilter newfilter = new TransactionListFilter();
			newfilter.CopyFrom(this);
			return newfilter;
		}

		public void CopyFrom(TransactionListFilter _mold)
		{
			this.ID = _mold.ID;
			this.name = _mold.Name;
			m_startDate = _mold.m_startDate;
			m_endDate = _mold.m_endDate;
			m_accountIDs = new ArrayList(_mold.m_accountIDs);
			ExpenseIDs = new ArrayList(_mold.ExpenseIDs);
			CounterpartIDs = new ArrayList(_mold.CounterpartIDs);
			CustomIDs = new ArrayList(_mold.CustomIDs);
			SumBelow = _mold.SumBelow;
			SumAbove = _mold.SumAbove;
			CurrencyIDs = new ArrayList(_mold.CurrencyIDs);
			// Assigning through the property lowercases the value again and maps null to empty.
			NotesContains = _mold.NotesContains;
			m_customTagsClause = _mold.m_customTagsClause;
			// m_expensesFilterShortcut is carried into clones but is not written by Serialize, so
			// it is not stored.
			m_expensesFilterShortcut = _mold.m_expensesFilterShortcut;
		}

        #endregion

		#region ICompactSerializable Members

		/// <summary>
		/// The order must match Deserialize. The notes text and flag are always written but read
		/// only for version 1 or higher.
		/// </summary>
		public void Serialize(CompactBinaryWriter writer)
		{
			writer.Write(ID);
			writer.Write(Name);
			writer.Write(m_startDate);
			writer.Write(m_endDate);
			writer.WriteObject(m_accountIDs);
			writer.WriteObject(ExpenseIDs);
			writer.WriteObject(CounterpartIDs);
			writer.WriteObject(CustomIDs);
			writer.Write(SumBelow);
			writer.Write(SumAbove);
			writer.WriteObject(CurrencyIDs);
			writer.Write(NotesContains);
			writer.Write(m_customTagsClause);
		}

		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			ID = reader.ReadInt32();
			name = reader.ReadString();
			m_startDate = reader.ReadDateTime();
			m_endDate = reader.ReadDateTime();
			m_accountIDs = (ArrayList)reader.ReadObject();
			ExpenseIDs = (ArrayList)reader.ReadObject();
			CounterpartIDs = (ArrayList)reader.ReadObject();
			CustomIDs = (ArrayList)reader.ReadObject();
			SumBelow = reader.ReadDecimal();
			SumAbove = reader.ReadDecimal();
			CurrencyIDs = (ArrayList)reader.ReadObject();
            // Version 0 data lacks these two fields, so both keep their current values.
            if(applicationVersion >= 1)
            {
                NotesContains= reader.ReadString();
				m_customTagsClause = reader.ReadBoolean();
			}
		}

		#endregion
	}
}
