/*
 * Holds a named budget that selects transactions through the shared base-filter test and takes its
 * start and end dates from an optional date window. SetDates asks the window for the range around
 * a reference date and can clip the end to the present. Clone and CopyFrom build separate copies,
 * and Serialize and Deserialize handle the same fields in one fixed order.
 */
using System;
using System.Collections;

using CompactSerialization;
using CompactSerialization.IO;
using DBLookup;
using DBEngine;

namespace LanraNia.Expenses.Core {
	/// <summary>
	/// See see also FilterBase.cs
	/// </summary>
	public sealed class Budget : FilterBase, ITransactionFilter, IPeriodObject, ICompactSerializable {
		#region ICompactSerializable Members

		public string Name { get { return name; } set { name = value; } }
		public IDateWindow Period { get { return m_period; } set { m_period = value; } }

		/// <summary>
		/// With no window, the stored dates stay as they were. When scheduled transactions are
		/// excluded, an end date later than now is cut back to now: a month ending on the 31st,
		/// computed on the 12th, ends at the current moment on the 12th.
		/// </summary>
		public void SetDates(DateTime _refDate) {
			if (m_period != null)
				m_period.GetDates(_refDate,out m_startDate, out m_endDate);

			DateTime rightNow = DateTime.Now;
			if (!IncludesScheduledTrans && m_endDate > rightNow)
				m_endDate = rightNow;

		}
		public bool IsInFilter(TransactionEntry _entry) {
			return IsInFilterBase(_entry);
		}

		public override string ToString() {
			return name;
		}

		public ITransactionFilter Clone() {
			Budget ret = new Budget();
			ret.CopyFrom(this);
			return ret;
		}

		/// <summary>
		/// Each ID list is copied into a new ArrayList and the lowest balance and window are
		/// cloned, so adding or removing IDs on one budget does not change the other.
		/// </summary>
		public void CopyFrom(Budget _mold) {
			ID = _mold.ID;
			name = _mold.name;
			m_startDate = _mold.m_startDate;
			m_endDate = _mold.m_endDate;
			m_accountIDs = new ArrayList(_mold.m_accountIDs);
			ExpenseIDs = new ArrayList(_mold.ExpenseIDs);
			CounterpartIDs = new ArrayList(_mold.CounterpartIDs);
			CustomIDs = new ArrayList(_mold.CustomIDs);
			LowestBalance = _mold.LowestBalance.Clone();
			IncludesScheduledTrans = _mold.IncludesScheduledTrans;
			if (_mold.m_period != null)
				m_period = _mold.m_period.Clone();
			else
				m_period = null;

		}

		public void Serialize(CompactBinaryWriter writer) {
			writer.Write(ID);
			writer.Write(name);
			writer.Write(m_startDate);
			writer.Write(m_endDate);
			writer.WriteObject(m_accountIDs);
			writer.WriteObject(ExpenseIDs);
			writer.WriteObject(CounterpartIDs);
			writer.WriteObject(CustomIDs);
			writer.WriteObject(LowestBalance);
			writer.Write(IncludesScheduledTrans);
			writer.WriteObject(m_period);
		}

		/// <summary>
		/// Fields must be read in exactly the order Serialize writes them, or reading stored
		/// budgets breaks.
		/// </summary>
		public void Deserialize(CompactBinaryReader reader, int applicationVersion) {
			ID = reader.ReadInt32();
			name = reader.ReadString();
			m_startDate = reader.ReadDateTime();
			m_endDate = reader.ReadDateTime();
			m_accountIDs = (ArrayList)reader.ReadObject();
			ExpenseIDs = (ArrayList)reader.ReadObject();
			CounterpartIDs = (ArrayList)reader.ReadObject();
			CustomIDs = (ArrayList)reader.ReadObject();
			LowestBalance = (CurrencySum)reader.ReadObject();
			IncludesScheduledTrans = (bool)reader.ReadBoolean();
			m_period = (IDateWindow)reader.ReadObject();

		}

		#endregion ICompactSerializable Members

		#region Members
		internal int ID = 0;
		private string name = String.Empty;
		public CurrencySum LowestBalance = new CurrencySum();
		public bool IncludesScheduledTrans = true;
		private IDateWindow m_period = new MonthlyWindow();
		public CurrencySum ActualBalance = new CurrencySum();
		#endregion Members

	}
}
