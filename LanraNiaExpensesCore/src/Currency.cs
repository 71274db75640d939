/*
 * Represents a currency as an ID, a label and a home flag, and builds a number format whose
 * currency symbol is the label. Serialize and Deserialize write and read those three fields in a
 * fixed order, and the cached format is never stored. GetFormat clones the shared static template
 * the first time it is called and keeps the copy. Setting Label drops the cached copy, so the next
 * GetFormat rebuilds it with the new symbol. Equality and hashing use the ID alone, so two
 * instances with one ID are equal even when their labels differ.
 */
using System.Globalization;

using CompactSerialization;

namespace   LanraNia.Expenses.Core
{
    public sealed class Currency: ICompactSerializable, IDObject
    {
        /// <summary>
        /// Template for every currency's format, also read by CurrencyRate for rounding. GetFormat
        /// clones it, so a later SetFormat reaches only currencies whose cached format is still
        /// null, meaning new or relabelled ones.
        /// </summary>
        internal static NumberFormatInfo s_format = new NumberFormatInfo();

        // STORAGE 
        private int m_ID;
        private string m_Label = string.Empty;
        private bool m_isHome = false;
        /// <summary>
        /// Cache for GetFormat; null until first use and reset to null by the Label setter.
        /// </summary>
        private NumberFormatInfo m_format = null;

        // PUBLIC
        public string Label
        {
            get { return m_Label; }
            set { m_Label = value; m_format = null; }
        }

        public int ID
        {
            get { return m_ID; }
        }

        public bool IsHome
        {
            get { return m_isHome; }
        }

        internal void SetIsHome(bool _home)
        {
            m_isHome = _home;
        }

        #region ICompactSerializable Members

        /// <summary>
        /// Field order must match Serialize exactly, since the reader has no field names to go by.
        /// </summary>
        public void Deserialize(CompactSerialization.IO.CompactBinaryReader reader, int applicationVersion)
        {
            m_ID = reader.ReadInt32();
            m_Label = reader.ReadString();
            m_isHome = reader.ReadBoolean();
        }

        public void Serialize(CompactSerialization.IO.CompactBinaryWriter writer)
        {
            writer.Write(m_ID);
            writer.Write(m_Label);
            writer.Write(m_isHome);
        }

        #endregion

        internal void GenerateID()
        {
            m_ID = IDServer.GenerateID();
        }

        public static Currency CreateNew()
        {
            return new Currency();
        }

         public override bool Equals(object _obj)
        {
            Currency obj = _obj as Currency;

            return ((obj != null) &&
                (obj.m_ID == m_ID));
        }

        public override int GetHashCode()
        {
            return m_ID;
        }
        public override string ToString()
        {
            return m_Label;
        }

        internal Currency Clone()
        {
            Currency result = CreateNew();

            // The ID is copied here because CopyFrom copies only the home flag and the label; this
            // makes the clone equal to its source under Equals.
            result.m_ID = m_ID;
            result.CopyFrom(this);
            return result;
        }

        internal void CopyFrom(Currency _mold)
        {
            SetIsHome(_mold.m_isHome);
            // Goes through the property rather than the field so that the target's cached format
            // is cleared.
            Label = _mold.m_Label;
        }

        // NUMBER AND CURRENCY FORMATTING

        public static void SetFormat(NumberFormatInfo _format)
        {
            s_format = _format;
        }

        public NumberFormatInfo GetFormat()
        {
            // Example: with label "EUR", the first call clones s_format and sets CurrencySymbol to
            // "EUR". Later calls return that same object until Label is assigned again.
            if (m_format == null)
            {
                m_format = (NumberFormatInfo) s_format.Clone();
                m_format.CurrencySymbol = this.Label;
            }
            return m_format;
        }
   }
}
