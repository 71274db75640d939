using System;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// Some day of every month
	/// </summary>
	public sealed class DayOfMonthSchedule :
		LanraNia.Expenses.Core.ISchedule,
		CompactSerialization.ICompactSerializable
	{
		/// <summary>
		/// This leaves day 1 and an empty label. It is used by Clone and by deserialization.
		/// </summary>
		public DayOfMonthSchedule()
		{}
		/// <summary>
		/// schedule for some day of every month
		/// </summary>
		/// <param name="_label">label</param>
		/// <param name="_day">day of every month (LAST_DAY = last day of every month)</param>
		public DayOfMonthSchedule(string _label, byte _day)
		{
			m_label = _label;
			m_dayNr = _day;
			// Values above LAST_DAY are clamped, so 30 and 31 also mean the last day. LAST_DAY is
			// 29 because days 1 to 28 exist in every month.
			if (m_dayNr>LAST_DAY)
				m_dayNr=LAST_DAY;
		}

		/// <summary>
		/// calculates date of next payment
		/// </summary>
		public DateTime GetNextOccurence(DateTime _referenceDate)
		{
			// some day every month
			int nextDay = DayNr;
			DateTime nextDate = _referenceDate;
			// LAST_DAY becomes the length of the reference month, for example 28 in February of a
			// non-leap year.
			if (DayNr==LAST_DAY)
				nextDay = DateTime.DaysInMonth(nextDate.Year, nextDate.Month);
			// The next occurrence is strictly after the reference day. For DayNr 15 and a
			// reference on the 15th, the result is the 15th of the next month.
			if (nextDay <= nextDate.Day)
			{
				nextDate = nextDate.AddMonths(1);
				// The month length is recomputed because the following month can be shorter or
				// longer. For example, the last day after January 31 is February 28 or 29.
				if (DayNr==LAST_DAY)
					nextDay = DateTime.DaysInMonth(nextDate.Year, nextDate.Month);
			}
			// The time of day is dropped, so the result is always midnight.
			return new DateTime(nextDate.Year, nextDate.Month, nextDay, 0, 0, 0);
		}

		/// <summary>
		/// A copy of this object
		/// </summary>
		/// <returns>cloned object</returns>
		public ISchedule Clone()
		{
			// Only the day is copied, so the clone's Label is empty.
			DayOfMonthSchedule ret = new DayOfMonthSchedule();
			ret.m_dayNr = m_dayNr;
			return ret;
		}

		#region members
		/// <summary>
		/// day index
		/// </summary>
		public byte DayNr
		{
			get
			{
				return m_dayNr;
			}
			set
			{
				m_dayNr = value;
			}
		}
		private byte m_dayNr = 1;

		/// <summary>
		/// the last day of each month
		/// </summary>
		public const byte LAST_DAY = 29;

		/// <summary>
		/// label presented to the user
		/// </summary>
		public string Label
		{
			get
			{
				return m_label;
			}
			set
			{
				m_label = value;
			}
		}
		private string m_label = string.Empty;
		#endregion

		#region overrides
		/// <summary>
		/// label presented to the user
		/// </summary>
		public override string ToString()
		{
			return Label;
		}

		#region implementation of IEquatable
		/// <summary>
		/// Compares with other object
		/// </summary>
		/// <param name="obj">other object</param>
		/// <returns>if both objects are equal</returns>
		public override bool Equals(object obj)
		{
			// Equality uses the day number only; Label does not take part.
			return obj is DayOfMonthSchedule && ((DayOfMonthSchedule)obj).m_dayNr == m_dayNr;
		}
		/// <summary>
		/// A hash code for the current schedule
		/// </summary>
		public override int GetHashCode()
		{
			return m_dayNr;
		}
		#endregion
		#endregion

		#region ICompactSerializable Members
		/// <summary>
		/// Serializes this object into a binary stream
		/// </summary>
		/// <param name="writer">output stream</param>
		public void Serialize(CompactBinaryWriter writer)
		{
			// Only the day byte is stored, and Deserialize must read the same single byte. Label
			// is not persisted.
			writer.Write(m_dayNr);
		}
		/// <summary>
		/// Deserializes this object from a stream
		/// </summary>
		/// <param name="reader">input stream</param>
		/// <param name="applicationVersion">version of this application</param>
		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			m_dayNr = reader.ReadByte();
		}
		#endregion
	}
}
