/*
 * Defines a named transaction filter that adds amount bounds and a currency list to the shared
 * base-filter test. An entry must pass the base test first, and then optional limits on its
 * unsigned amount and an optional currency set can reject it. Copying and serialization handle the
 * same fields, and the lists are duplicated so copies do not share them.
 */
using System;
using System.Collections;

using CompactSerialization;
using CompactSerialization.IO;
using DBLookup;

namespace LanraNia.Expenses.Core {
	/// <summary>
	/// See see also FilterBase.cs
	/// </summary>
	public sealed class TransactionListFilter : FilterBase, ITransactionFilter, ICompactSerializable {
		#region ICompactSerializable members

		public string Name { get { return name; } set { name = value; } }

		public bool IsInFilter(TransactionEntry _entry) {
			if (!IsInFilterBase(_entry))
				return false;

			// A bound of -1 turns that check off. Amounts are compared without sign, so with
			// SumBelow at 40 an entry of -50 fails because 50 exceeds 40, while -30 passes.
			if (SumBelow != -1 && System.Math.Abs(_entry.Sum) > SumBelow)
				return false;

			if (SumAbove != -1 && System.Math.Abs(_entry.Sum) < SumAbove)
				return false;

			// An empty currency list accepts every currency.
			if (CurrencyIDs.Count > 0 && !CurrencyIDs.Contains(_entry.TransactionCurrency.ID))
				return false;

			return true;
		}

		public override string ToString() {
			return Name;
		}

		public ITransactionFilter Clone() {
			TransactionListFilter ret = new TransactionListFilter();
			ret.CopyFrom(this);
			return ret;
		}

		public void CopyFrom(TransactionListFilter _mold) {
			ID = _mold.ID;
			name = _mold.Name;

			m_startDate = _mold.m_startDate;
			m_endDate = _mold.m_endDate;
			m_accountIDs = new ArrayList(_mold.m_accountIDs);
			ExpenseIDs = new ArrayList(_mold.ExpenseIDs);
			CounterpartIDs = new ArrayList(_mold.CounterpartIDs);
			CustomIDs = new ArrayList(_mold.CustomIDs);
			SumBelow = _mold.SumBelow;
			SumAbove = _mold.SumAbove;
			CurrencyIDs = new ArrayList(_mold.CurrencyIDs);

		}

		public void Serialize(CompactBinaryWriter writer) {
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
		}

		/// <summary>
		/// Reads fields in the same order Serialize writes them, including the two decimal bounds
		/// between the ID lists and the currency list.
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
			SumBelow = reader.ReadDecimal();
			SumAbove = reader.ReadDecimal();
			CurrencyIDs = (ArrayList)reader.ReadObject();

		}

		#endregion ICompactSerializable members

		#region Members

		internal int ID = 0;
		private string name = String.Empty;
		/// <summary>
		/// Both bounds start at -1, which means no amount limit until one is set.
		/// </summary>
		public decimal SumBelow = -1;
		public decimal SumAbove = -1;
		public ArrayList CurrencyIDs = new ArrayList();

		#endregion Members

	}
}
