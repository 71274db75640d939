/*
 * Holds an exchange rate between two currencies that takes effect from a start date. Apply
 * multiplies an amount by the rate and GetSum divides by it. Both round to the
 * CurrencyDecimalDigits of the shared Currency.s_format rather than to a per-currency setting. The
 * rate serializes as ID, date, target currency, source currency and value, in that order, and
 * compares equal by ID alone.
 */
using System;

using CompactSerialization;

namespace   LanraNia.Expenses.Core
{
    public sealed class CurrencyRate: ICompactSerializable, IDObject
    {
        // STORAGE 
        private int m_ID;
        private Currency m_currencyTo;
        private Currency m_currencyFrom;
        private decimal m_value;
        /// <summary>
        /// With the MinValue default, a rate whose date was never set matches every date in
        /// CurrencyRateCollection.GetRate.
        /// </summary>
        private DateTime m_date = DateTime.MinValue;

        public DateTime StartDate
        {
            get { return m_date; }
            set { m_date = value; }
        }

        public Currency CurrencyTo
        {
            get { return m_currencyTo; }
            set { m_currencyTo = value; }
        }

        public Currency CurrencyFrom
        {
            get { return m_currencyFrom; }
            set { m_currencyFrom = value; }
        }

        public decimal RateValue
        {
            get { return m_value; }
            set { m_value = value; }
        }

        #region ICompactSerializable Members

        public void Deserialize(CompactSerialization.IO.CompactBinaryReader reader, int applicationVersion)
        {
            m_ID = reader.ReadInt32();
            m_date = reader.ReadDateTime();
            // The nested currencies are read as whole objects in the same order Serialize wrote
            // them: target first, then source.
            m_currencyTo = (Currency) reader.ReadObject();
            m_currencyFrom = (Currency) reader.ReadObject();
            m_value = reader.ReadDecimal();
        }

        public void Serialize(CompactSerialization.IO.CompactBinaryWriter writer)
        {
            writer.Write(m_ID);
            writer.Write(m_date);
            writer.WriteObject(m_currencyTo);
            writer.WriteObject(m_currencyFrom);
            writer.Write(m_value);
        }

        #endregion

        // VALUE
        public decimal Apply(decimal _sum)
        {
            // Example: with a rate of 1.2 and two decimal digits, Apply(10.555) gives
            // Round(12.666, 2) = 12.67. Decimal.Round without a mode rounds midpoints to even.
            return Decimal.Round(_sum * m_value, Currency.s_format.CurrencyDecimalDigits);
        }

        public decimal GetSum(decimal _sum)
        {
            // Inverse of Apply. With a rate of 1.2, GetSum(12.67) gives Round(10.558.., 2) =
            // 10.56, so a round trip through Apply and GetSum can drift by the rounding. A zero
            // rate throws DivideByZeroException.
            return Decimal.Round(_sum / m_value, Currency.s_format.CurrencyDecimalDigits);
        }

        public int ID
        {
            get { return m_ID; }
        }

        internal void GenerateID()
        {
            m_ID = IDServer.GenerateID();
        }

        public override bool Equals(object _obj)
        {
            CurrencyRate obj = _obj as CurrencyRate;

            return ((obj != null) &&
                (obj.m_ID == m_ID));
        }

        public override int GetHashCode()
        {
            return m_ID;
        }
        public override string ToString()
        {
            // Formats as source label, "/", target label, "=", value. It throws
            // NullReferenceException when either currency is unset.
            return m_currencyFrom.Label + "/" + m_currencyTo.Label + "=" + m_value.ToString();
        }

        public static CurrencyRate CreateNew()
        {
            return new CurrencyRate();
        }

        internal CurrencyRate Clone()
        {
            CurrencyRate result = CreateNew();

            // The ID is set first because CopyFrom does not copy it. The two currencies are shared
            // references, not cloned.
            result.m_ID = m_ID;
            result.CopyFrom(this);
            return result;
        }

        internal void CopyFrom(CurrencyRate _mold)
        {
            CurrencyFrom = _mold.CurrencyFrom;
            CurrencyTo = _mold.CurrencyTo;
            RateValue = _mold.RateValue;
            StartDate = _mold.StartDate;
        }
   }
}
