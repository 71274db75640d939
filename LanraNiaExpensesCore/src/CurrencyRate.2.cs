using System;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// Represents a currency rate object
	/// </summary>
	public sealed class CurrencyRate : ICompactSerializable, IDObject
	{
		/// <summary>
		/// Constructs a new currency rate instance
		/// </summary>
		public CurrencyRate()
		{}
		private int m_ID;
		/// <summary>
		/// date of application of the rate
		/// </summary>
		public DateTime StartDate
		{
			get
			{
				return m_date;
			}
			set
			{
				m_date = value;
			}
		}

		/// <summary>
		/// With MinValue, GetRate matches this rate for every date.
		/// </summary>
		private DateTime m_date = DateTime.MinValue;

		/// <summary>
		/// Destination currency
		/// </summary>
		public Currency CurrencyTo
		{
			get
			{
				return m_currency1;
			}
			set
			{
				m_currency1 = value;
			}
		}

		/// <summary>
		/// m_currency1 is the destination currency (CurrencyTo), and m_currency2 is the source
		/// (CurrencyFrom).
		/// </summary>
		private Currency m_currency1;

		/// <summary>
		/// Source currency - originaly existed currency
		/// </summary>
		public Currency CurrencyFrom
		{
			get
			{
				return m_currency2;
			}
			set
			{
				m_currency2 = value;
			}
		}

		private Currency m_currency2;

		/// <summary>
		/// value of the currency
		/// </summary>
		public decimal RateValue
		{
			get
			{
				return m_value;
			}
			set
			{
				m_value = value;
			}
		}

		private decimal m_value;

		/// <summary>
		/// Restores the currency rate from a binary stream
		/// </summary>
		/// <param name="reader">binary stream</param>
		/// <param name="applicationVersion">version of application</param>
		public void Deserialize( CompactBinaryReader reader, int applicationVersion )
		{
			// The read order must mirror Serialize: ID, date, destination, source, value.
			m_ID = reader.ReadInt32();
			m_date = reader.ReadDateTime();
			m_currency1 = (Currency)reader.ReadObject();
			m_currency2 = (Currency)reader.ReadObject();
			m_value = reader.ReadDecimal();
		}
		/// <summary>
		/// Stores this currency rate into a binary writer
		/// </summary>
		/// <param name="writer">binary stream</param>
		public void Serialize( CompactBinaryWriter writer )
		{
			writer.Write(m_ID);
			writer.Write(m_date);
			writer.WriteObject(m_currency1);
			writer.WriteObject(m_currency2);
			writer.Write(m_value);
		}

		/// <summary>
		/// calculates new sum applying this rate
		/// </summary>
		/// <param name="_sum">sum in source currency</param>
		/// <returns>sum in destination currency</returns>
		public decimal Apply(decimal _sum)
		{
			// RateValue is the number of destination units per source unit. With 2 decimal digits,
			// 10.00 * 1.2345 = 12.345, which rounds to even and gives 12.34.
			return decimal.Round(_sum * m_value, Currency.s_format.CurrencyDecimalDigits);
		}

		/// <summary>
		/// gets old sum using this rate
		/// </summary>
		/// <param name="_sum">sum in destination currency</param>
		/// <returns>sum in source currency</returns>
		public decimal GetSum(decimal _sum)
		{
			// A RateValue of 0 throws DivideByZeroException. Round trips need not be exact: 12.34
			// / 1.2345 is about 9.996, which gives 10.00.
			return decimal.Round(_sum / m_value, Currency.s_format.CurrencyDecimalDigits);
		}

		/// <summary>
		/// ID of this object
		/// </summary>
		public int ID
		{
			get
			{
				return m_ID;
			}
		}

		internal void GenerateID()
		{
			m_ID = IDServer.GenerateID();
		}

		/// <summary>
		/// Comparison with another object of the same type
		/// </summary>
		/// <param name="_obj">another object of the same type</param>
		/// <returns>result of comparison</returns>
		public override bool Equals(object _obj)
		{
			CurrencyRate another = _obj as CurrencyRate;
			// Identity is the ID alone, the same as for Currency.
			return another != null && another.m_ID == m_ID;
		}

		/// <summary>
		/// Gets hash code
		/// </summary>
		/// <returns>hash code</returns>
		public override int GetHashCode()
		{
			return m_ID;
		}

		/// <summary>
		/// gets a descriptive text
		/// </summary>
		/// <returns>text</returns>
		public override string ToString()
		{
			// This prints as "From/To=value" and needs both currencies to be set.
			return m_currency2.Label + "/" + m_currency1.Label + "=" + m_value.ToString();
		}

		/// <summary>
		/// Factory method
		/// </summary>
		/// <returns>new currency rate</returns>
		public static CurrencyRate CreateNew()
		{
			CurrencyRate ret = new CurrencyRate();
			return ret;
		}

		internal CurrencyRate Clone()
		{
			CurrencyRate ret = CreateNew();
			ret.m_ID = m_ID;
			// The currencies are shared, not cloned.
			ret.CopyFrom(this);

			return ret;
		}

		internal void CopyFrom(CurrencyRate _mold)
		{
			CurrencyFrom = _mold.CurrencyFrom;
			CurrencyTo= _mold.CurrencyTo;
			RateValue = _mold.RateValue;
			StartDate = _mold.StartDate;
		}
	}
}
