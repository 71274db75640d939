/*
 * Keeps rates ordered by ascending StartDate. GetRate scans from the newest entry backwards and
 * returns the first rate for the currency pair that had already started on the given date. Add
 * inserts in place to keep that order, and a rate whose date equals existing ones goes after them.
 * The list exists only after CreateNew or Deserialize, and the order holds only if every entry
 * arrives through Add.
 */
using System;
using System.Collections;

using CompactSerialization;

namespace   LanraNia.Expenses.Core
{
    public sealed class CurrencyRateCollection: ICompactSerializable
    {
        private ArrayList m_Entries;

        // CONSTRUCTOR
        public CurrencyRateCollection()
        {
       }

        internal void Add(CurrencyRate _rate)
        {
            // Fast path: an empty list, or a rate not earlier than the last entry, is appended, so
            // ties land at the end.
            if ((m_Entries.Count == 0) || (_rate.StartDate.CompareTo(this[m_Entries.Count-1].StartDate) >= 0))
            {
                m_Entries.Add(_rate);
                return;
            }
            // With one entry that is later than the new rate, the new rate goes in front.
            if (m_Entries.Count == 1)
            {
                m_Entries.Insert(0, _rate);
                return;
            }
            // Starts at the second-to-last entry, because the last is already known to be later.
            // Example: dates [1, 5, 9] and a new date 6 — at i=1, 5 <= 6, so the rate is inserted
            // at index 2, giving [1, 5, 6, 9].
            for (int i = m_Entries.Count - 2; i >= 0; --i)
            {
                if (this[i].StartDate.CompareTo(_rate.StartDate) <= 0)
                {
                    m_Entries.Insert(i + 1, _rate);
                    return;
                }

            }
            // The new rate is earlier than every entry.
            m_Entries.Insert(0, _rate);
        }

        public CurrencyRate GetRate(DateTime _date, Currency _currTo, Currency _currFrom)
        {
            // Example: rates for the pair start on day 1 and day 60. A query for day 40 skips the
            // day-60 rate and returns the day-1 rate; a query before day 1 gets null.
            for (int i = m_Entries.Count - 1; i >= 0; --i)
            {
                CurrencyRate cRate = (CurrencyRate)m_Entries[i];
                // Currencies are compared through Equals, that is by ID. A stored rate with a null
                // CurrencyTo or CurrencyFrom would throw here.
                if ((_date.CompareTo(cRate.StartDate) >= 0) && cRate.CurrencyTo.Equals(_currTo) && cRate.CurrencyFrom.Equals(_currFrom))
                {
                    return cRate;
                }
            }
            // No rate for this pair had started on or before the date.
            return null;
        }


        public CurrencyRate this[int i]
        {
            get { return (CurrencyRate) m_Entries[i]; }
        }

        public int Count
        {
            get { return m_Entries.Count; }
        }

        #region ICompactSerializable Members

        public void Deserialize(CompactSerialization.IO.CompactBinaryReader reader, int applicationVersion)
        {
            m_Entries = (ArrayList) reader.ReadObject();
        }

        public void Serialize(CompactSerialization.IO.CompactBinaryWriter writer)
        {
            writer.WriteObject(m_Entries);
        }

        #endregion

        public static CurrencyRateCollection CreateNew()
        {
            CurrencyRateCollection result = new CurrencyRateCollection();

            result.m_Entries = new ArrayList();

            return result;
        }

        //*****************************************
        // ARRAY LIST ACCESS

        public System.Collections.ArrayList AsArray { get { return m_Entries; } }

        // UPDATE API
        public void Remove(CurrencyRate _rate)
        {
            m_Entries.Remove(_rate);
        }

    }
}
