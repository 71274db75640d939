using System;
using System.Collections;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// Collection of currency rates
	/// </summary>
	public sealed class CurrencyRateCollection : ICompactSerializable
	{
		private ArrayList m_Entries;

		/// <summary>
		/// Creates a new empty collection of currency rates
		/// </summary>
		public CurrencyRateCollection()
		{}

		/// <summary>
		/// The rule is that entries stay in ascending StartDate order, because GetRate depends on
		/// it. A rate with an equal date goes after existing ones.
		/// </summary>
		internal void Add(CurrencyRate _curr)
		{
			// currency rates are sorted by start dates in growing order.

			// is list empty?
			if (m_Entries.Count == 0 || _curr.StartDate.CompareTo(this[m_Entries.Count-1].StartDate) >= 0)
			{
				// list is empty or new date is the most late
				m_Entries.Add(_curr);
				return;
			}
			// scan backwards
			if (m_Entries.Count == 1)
				// before 1st and only entry
				m_Entries.Insert(0, _curr);
			else
			{
				// The last entry is already known to be later, so the scan starts one before it.
				// With a single entry, the new rate simply goes first.
				for (int i=m_Entries.Count-2; i>=0;i--)
					if (this[i].StartDate.CompareTo(_curr.StartDate) <= 0)
					{
						// found exact place
						m_Entries.Insert(i+1, _curr);
						return;
					}
				// must be the oldest one
				m_Entries.Insert(0, _curr);
			}
		}

		/// <summary>
		/// gets currency rate
		/// </summary>
		/// <param name="_date">date of the rate</param>
		/// <param name="_currTo">destination currency</param>
		/// <param name="_currFrom">source currency</param>
		/// <returns>the rate or null if not found</returns>
		public CurrencyRate GetRate(DateTime _date, Currency _currTo, Currency _currFrom)
		{
			// Scanning from newest to oldest returns the latest rate in effect on _date. Among
			// equal start dates, the one added last wins.
			for (int i=m_Entries.Count-1;i>=0;i--)
			{
				CurrencyRate rate = (CurrencyRate)m_Entries[i];
				// Direction matters: a rate from A to B is not found when asking for B to A.
				if (_date.CompareTo(rate.StartDate)>=0
					&& rate.CurrencyTo.Equals(_currTo)
					&& rate.CurrencyFrom.Equals(_currFrom))
					return rate;
			}
			return null; // not found
		}

		/// <summary>
		/// Gets the item by the specified index
		/// </summary>
		/// <param name="i">index of the item</param>
		/// <returns>the item</returns>
		public CurrencyRate this[int i]
		{
			get
			{
				return (CurrencyRate)m_Entries[i];
			}
		}



		/// <summary>
		/// Gets the number of items in this collection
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
		public static CurrencyRateCollection CreateNew()
		{
			CurrencyRateCollection ret = new CurrencyRateCollection();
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
				// This is the live list. Inserting through it can break the date order that
				// GetRate needs.
				return m_Entries;
			}
		}

		/// <summary>
		/// Removes the specified item
		/// </summary>
		/// <param name="_rate">rate to remove</param>
		public void Remove(CurrencyRate _rate)
		{
			// This removes the first entry with the same ID.
			m_Entries.Remove(_rate);
		}
	}
}
