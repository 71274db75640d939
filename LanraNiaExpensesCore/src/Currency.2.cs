using System.Globalization;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// Represents a currency
	/// </summary>
	public sealed class Currency : ICompactSerializable, IDObject
	{
		/// <summary>
		/// Constructs a new currency instance
		/// </summary>
		public Currency()
		{}
		/// <summary>
		/// This stays 0, equal to IDServer.EMPTY_ID, until GenerateID, Clone or Deserialize sets
		/// it.
		/// </summary>
		private int m_ID;
		/// <summary>
		/// Label of the currency
		/// </summary>
		public string Label
		{
			get
			{
				return m_Label;
			}
			set
			{
				m_Label = value;
				// Clearing the cached format makes GetFormat rebuild it with the new label as the
				// currency symbol.
				m_format = null;
			}
		}

		private string m_Label = string.Empty;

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

		#region ICompactSerializable Members
		/// <summary>
		/// Restores the currency from a binary stream
		/// </summary>
		/// <param name="reader">binary stream</param>
		/// <param name="applicationVersion">version of application</param>
		public void Deserialize( CompactBinaryReader reader, int applicationVersion )
		{
			// The read order must mirror Serialize: ID, label, home flag.
			m_ID = reader.ReadInt32();
			m_Label = reader.ReadString();
			m_isHome = reader.ReadBoolean();
		}
		/// <summary>
		/// Stores this currency into a binary writer
		/// </summary>
		/// <param name="writer">binary stream</param>
		public void Serialize( CompactBinaryWriter writer )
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

		/// <summary>
		/// Factory method
		/// </summary>
		/// <returns>new currency</returns>
		public static Currency CreateNew()
		{
			Currency ret = new Currency();
			return ret;
		}
		/// <summary>
		/// comaprison with another object
		/// </summary>
		/// <param name="_obj">another object</param>
		/// <returns>result of comparison</returns>
		public override bool Equals(object _obj)
		{
			Currency another = _obj as Currency;
			// Identity is the ID alone. Two currencies with the same ID are equal even if their
			// labels differ, which also holds for two with ID 0.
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
		/// returns the label
		/// </summary>
		/// <returns>label</returns>
		public override string ToString()
		{
			return m_Label;
		}

		internal Currency Clone()
		{
			Currency ret = CreateNew();
			// The ID is set before CopyFrom, so the clone is equal to and hashes like the
			// original.
			ret.m_ID = m_ID;
			ret.CopyFrom(this);

			return ret;
		}

		internal void CopyFrom(Currency _mold)
		{
			SetIsHome(_mold.m_isHome);
			// This goes through the Label setter, so the clone's cached format is reset.
			Label = _mold.m_Label;
		}

		/// <summary>
		/// indicates if the currency is a home currency or not
		/// </summary>
		/// <param name="_home">flag</param>
		internal void SetIsHome(bool _home)
		{
			m_isHome = _home;
		}

		/// <summary>
		/// Indicates if this is a home currency
		/// </summary>
		public bool IsHome
		{
			get
			{
				return m_isHome;
			}
		}

		private bool m_isHome = false;

		/// <summary>
		/// Sets a number format configuring object for all currencies
		/// </summary>
		/// <param name="_format">number format</param>
		public static void SetFormat(NumberFormatInfo _format)
		{
			// The static format is shared by all currencies. Currencies that already built their
			// format keep their copy until their Label changes.
			s_format = _format;
		}

		private NumberFormatInfo m_format;

		/// <summary>
		/// Gets the localized number format description for this currency
		/// </summary>
		/// <returns>number format</returns>
		public NumberFormatInfo GetFormat()
		{
			// The format is built lazily: the shared format is cloned, then the currency symbol is
			// overridden with this currency's label.
			if (m_format==null)
			{
				// create new format from default
				m_format = (NumberFormatInfo)s_format.Clone();
				// update currency symbol for the currency
				m_format.CurrencySymbol = Label;
			}

			return m_format;
		}

		/// <summary>
		/// CurrencyRate rounds with this format's CurrencyDecimalDigits.
		/// </summary>
		internal static NumberFormatInfo s_format = new NumberFormatInfo();
	}
}
