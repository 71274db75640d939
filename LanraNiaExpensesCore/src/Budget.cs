/*
 * Budget is a named transaction filter tied to a repeating date window. SetDates asks the period
 * window for the start and end around a reference date. If scheduled transactions are excluded, it
 * then clips the end to the current time. IsInFilter applies the account, tag, counterparty and
 * custom-tag checks inherited from FilterBase. Clone builds a fresh Budget and fills it through
 * CopyFrom. Serialize and Deserialize handle the fields in one fixed order; the custom-tags flag
 * is read only from data of version 1 or higher.
 */
using System;
using System.Collections;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	public sealed class Budget : FilterBase, ITransactionFilter, IPeriodObject, ICompactSerializable
	{
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		internal int ID = 0;
		private string name = string.Empty;

		public CurrencySum LowestBalance = new CurrencySum();
		public bool IncludesScheduledTrans = true;

		/// <summary>
		/// Starts as a monthly window, but CopyFrom can set it to null; SetDates then keeps
		/// whatever dates were already set.
		/// </summary>
		private IDateWindow	m_period = new MonthlyWindow();
		public IDateWindow Period
		{
			get { return m_period; }
			set { m_period = value; }
		}

		public CurrencySum ActualBalance = new CurrencySum();

		public void SetDates(DateTime _refDate)
		{
			if(m_period != null)
			{
				m_period.GetDates(_refDate, out m_startDate, out m_endDate); 
			}
            DateTime now = DateTime.Now;
            // Clipping the end to now drops future-dated (scheduled) entries. For example, a
            // monthly window ending on the 31st, used on the 12th, ends on the 12th.
            // IsInFilterBase compares date parts only, so entries dated today still pass.
            if(!IncludesScheduledTrans && m_endDate > now) m_endDate = now;
		}

        public bool IsInFilter(TransactionEntry _entry)
		{
			return IsInFilterBase(_entry);
		}

		public override string ToString()
		{
			return name;
		}

        #region ITransactionFilter Members

		public ITransactionFilter Clone()
		{
			Budget newfilter = new Budget();
			newfilter.CopyFrom(this);
			return newfilter;
		}


		public void CopyFrom(Budget _mold)
		{
			this.ID = _mold.ID;
			this.name = _mold.name;
			m_startDate = _mold.m_startDate;
			m_endDate = _mold.m_endDate;
			// New lists are built, so adding or removing IDs on the clone leaves the mold's lists
			// unchanged.
			m_accountIDs = new ArrayList(_mold.m_accountIDs);
			ExpenseIDs = new ArrayList(_mold.ExpenseIDs);
			CounterpartIDs = new ArrayList(_mold.CounterpartIDs);
			CustomIDs = new ArrayList(_mold.CustomIDs);
			LowestBalance = _mold.LowestBalance.Clone();
			IncludesScheduledTrans = _mold.IncludesScheduledTrans;
			// The period is cloned too, so changing the clone's window does not move the mold's.
			if(_mold.m_period != null) m_period = _mold.m_period.Clone();
			else m_period = null;
			m_customTagsClause = _mold.m_customTagsClause;
		}

		#endregion


		#region ICompactSerializable Members

		/// <summary>
		/// The write order must match the read order in Deserialize field for field, or every later
		/// field is read wrongly.
		/// </summary>
		public void Serialize(CompactBinaryWriter writer)
		{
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
			LowestBalance = (CurrencySum)reader.ReadObject();
			IncludesScheduledTrans = reader.ReadBoolean();
			m_period = (IDateWindow)reader.ReadObject();
            // Data written with version 0 has no flag here, so the field keeps its current value:
            // true for a newly built instance.
            if(applicationVersion >= 1)
            {
				m_customTagsClause = reader.ReadBoolean();
            }
		}

		#endregion

	}
}
