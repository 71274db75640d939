using System;
using System.Collections;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// Collection of currencies
	/// </summary>
	public sealed class CurrencyCollection : ICompactSerializable
	{
		/// <summary>
		/// This stays null until CreateNew or Deserialize assigns it. Index 0 holds the home
		/// currency once SetHomeCurrency has run.
		/// </summary>
		private ArrayList m_Entries;

		/// <summary>
		/// Creates a new empty currency collection
		/// </summary>
		public CurrencyCollection()
		{}

		internal void Add(Currency _curr)
		{
			// This appends without checking for duplicates and without touching the home flag.
			m_Entries.Add(_curr);
		}

		/// <summary>
		/// Gets one of the items from the collection
		/// </summary>
		/// <param name="i">Index of the item</param>
		/// <returns>Returns the item</returns>
		public Currency this[int i]
		{
			get
			{
				return (Currency)m_Entries[i];
			}
		}

		/// <summary>
		/// Returns the number of items in this collection
		/// </summary>
		public int Count
		{
			get
			{
				return m_Entries.Count;
			}
		}

		#region ICompactSerializable Members
		/// <summary>
		/// Restores this object from a binary stream
		/// </summary>
		/// <param name="reader">binary stream</param>
		/// <param name="applicationVersion">version of application</param>
		public void Deserialize( CompactBinaryReader reader, int applicationVersion )
		{
			m_Entries = (ArrayList)reader.ReadObject();
		}
		/// <summary>
		/// Stores this object into a binary writer
		/// </summary>
		/// <param name="writer">binary stream</param>
		public void Serialize( CompactBinaryWriter writer )
		{
			writer.WriteObject( m_Entries );
		}
		#endregion

		/// <summary>
		/// Factory method
		/// </summary>
		/// <returns>new empty collection</returns>
		public static CurrencyCollection CreateNew()
		{
			CurrencyCollection ret = new CurrencyCollection();
			ret.m_Entries = new ArrayList();
			return ret;
		}

		/// <summary>
		/// Converts the collection to the internally stored object
		/// </summary>
		public ArrayList AsArray
		{
			get
			{
				return m_Entries;
			}
		}

		/// <summary>
		/// Sets Home Currency
		/// </summary>
		/// <param name="_currency">new home currency</param>
		public void SetHomeCurrency(Currency _currency)
		{
			// ArrayList.Remove uses Equals, which for Currency compares IDs. Removing first avoids
			// a duplicate, and a currency not in the list gets added.
			m_Entries.Remove( _currency );
			_currency.SetIsHome(true);
			// The new home has already left the list, so this loop clears the flag on every other
			// entry only.
			for (int i = 0; i < m_Entries.Count; ++i)
			{
				((Currency)m_Entries[i]).SetIsHome(false);
			}
			// Keeping the home currency at index 0 is the rule that GetHomeCurrency relies on.
			m_Entries.Insert(0, _currency);
		}

		/// <summary>
		/// Returns the home currency
		/// </summary>
		/// <returns>home currency</returns>
		public Currency GetHomeCurrency()
		{
			// An empty list throws ArgumentOutOfRangeException here.
			return (Currency)m_Entries[0];
		}

		/// <summary>
		/// Removes specified currency
		/// </summary>
		/// <param name="_currency">currency to remove</param>
		public void Remove(Currency _currency)
		{
			// This removes the first entry with the same ID.
			m_Entries.Remove(_currency);
		}
	}
}
