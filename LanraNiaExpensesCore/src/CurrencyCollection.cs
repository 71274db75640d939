/*
 * Holds the currencies in a list whose first entry counts as the home currency. SetHomeCurrency
 * moves the chosen currency to index 0, sets its flag and clears the flag on every other entry;
 * GetHomeCurrency simply reads index 0. The list exists only after CreateNew or Deserialize,
 * because the public constructor leaves it null.
 */
using System.Collections;

using CompactSerialization;

namespace   LanraNia.Expenses.Core
{
    public sealed class CurrencyCollection: ICompactSerializable
    {
        /// <summary>
        /// Null until CreateNew or Deserialize assigns it; every member except the constructor
        /// dereferences it.
        /// </summary>
        private ArrayList m_Entries;

        // CONSTRUCTOR
        public CurrencyCollection()
        {
       }

        internal void Add(Currency _curr)
        {
            m_Entries.Add(_curr);
        }

        public Currency this[int i]
        {
            get { return (Currency) m_Entries[i]; }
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

        public static CurrencyCollection CreateNew()
        {
            CurrencyCollection result = new CurrencyCollection();

            result.m_Entries = new ArrayList();

            return result;
        }

        //*****************************************
        // ARRAY LIST ACCESS

        public System.Collections.ArrayList AsArray { get { return m_Entries; } }

        public void SetHomeCurrency(Currency _currency)
        {
            // Remove matches through Currency.Equals, that is by ID, and does nothing if the
            // currency is absent. Removing it before the insert below keeps the list from holding
            // it twice.
            m_Entries.Remove(_currency);

            _currency.SetIsHome(true);
            // Runs after the removal, so the flag set just above is never cleared again.
            for (int i=0; i<m_Entries.Count; ++i)
            {
                ((Currency)m_Entries[i]).SetIsHome(false);
            }

            m_Entries.Insert(0, _currency);
        }

        public Currency GetHomeCurrency()
        {
            // Relies on SetHomeCurrency having put the home currency first; on an empty list
            // ArrayList throws ArgumentOutOfRangeException.
            return (Currency)m_Entries[0];
        }

        // UPDATE API
        public void Remove(Currency _currency)
        {
            m_Entries.Remove(_currency);
        }

    }
}
