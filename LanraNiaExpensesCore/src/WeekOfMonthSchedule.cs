using System;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// Schedule object for some week-of-month of every month
	/// </summary>
	public sealed class WeekOfMonthSchedule :
		LanraNia.Expenses.Core.ISchedule,
		CompactSerialization.ICompactSerializable
	{
		/// <summary>
		/// the last week of each month
		/// </summary>
		public const byte LAST_WEEK = 5;

		/// <summary>
		/// Initializes new instance of a week-of-month schedule
		/// </summary>
		public WeekOfMonthSchedule()
		{
		}

		/// <summary>
		/// Initializes new instance of a week-of-month schedule
		/// </summary>
		/// <param name="_label">schedule label</param>
		/// <param name="_weekNr">week number (5 = last week)</param>
		/// <param name="_day">day of the week</param>
		public WeekOfMonthSchedule(string _label, byte _weekNr, DayOfWeek _day)
		{
			m_label = _label;
			m_weekNr = _weekNr;
			// WeekNr 1 to 4 always falls inside the month, because the first weekday is on day 7
			// at most and 7 + 21 is 28. The value 5 means the last such weekday.
			m_dayNr = _day;
		}

		/// <summary>
		/// Gets the next scheduled occurance date
		/// </summary>
		public DateTime GetNextOccurence(DateTime _referenceDate)
		{
			// some week day every month
			// check where in the current month reference date is
			DateTime nextDate = _referenceDate.AddMonths(-1);
			// Starting a month back makes the first pass test the reference month. The loop moves
			// on until the result is strictly after the reference, so a reference at or after the
			// occurrence yields the following month.
			while (nextDate <= _referenceDate)
			{
				nextDate = nextDate.AddMonths(1);
				int week = WeekNr;
				// find first day of the month we search for
				nextDate = new DateTime(nextDate.Year,nextDate.Month,1,0,0,0);
				// find first aimed occurance of week day
				int advDays = (int)Day - (int)nextDate.DayOfWeek;
				// The difference is between -6 and 6; adding 7 to negatives gives the offset from
				// 0 to 6 to the first matching weekday.
				if (advDays<0)
					advDays+=7;
				// For the last week, the count is the occurrences left in the month. In a 31-day
				// month with the first Monday on the 3rd, (31 - 3) / 7 + 1 = 5, the 31st. With the
				// first Monday on the 4th, 27 / 7 + 1 = 4, the 25th.
				nextDate = nextDate.AddDays(advDays);
				// calculate number of weeks
				if (WeekNr==LAST_WEEK)
					week = (DateTime.DaysInMonth(nextDate.Year, nextDate.Month) - nextDate.Day)/7+1;
				nextDate = nextDate.AddDays(7 * (week-1));
			}
			// The result is always midnight, because it is built from day 1 at 00:00.
			return nextDate;
		}

		/// <summary>
		/// A copy of this object
		/// </summary>
		/// <returns>cloned object</returns>
		public ISchedule Clone()
		{
			// Day and week are copied; Label is not.
			WeekOfMonthSchedule ret = new WeekOfMonthSchedule();
			ret.m_dayNr = m_dayNr;
			ret.m_weekNr = m_weekNr;
			return ret;
		}

		#region members
		/// <summary>
		/// day of the week
		/// </summary>
		public DayOfWeek Day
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
		private DayOfWeek m_dayNr = DayOfWeek.Monday;
		/// <summary>
		/// Label to show to the user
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

		/// <summary>
		/// week of the month
		/// </summary>
		public byte WeekNr
		{
			get
			{
				return m_weekNr;
			}
			set
			{
				m_weekNr = value;
			}
		}
		private byte m_weekNr = 1;

		#endregion

		#region overrides
		/// <summary>
		/// Gets the user viwable string of this object
		/// </summary>
		/// <returns>ISchedule label</returns>
		public override string ToString()
		{
			return Label;
		}
		#region implementation of IEquatable
		/// <summary>
		/// Compares to another object
		/// </summary>
		/// <param name="obj">object to compare to</param>
		/// <returns>result of comparison</returns>
		public override bool Equals(object obj)
		{
			WeekOfMonthSchedule other = obj as WeekOfMonthSchedule;
			// Equality uses weekday and week number only.
			return other != null && other.m_dayNr == m_dayNr && other.m_weekNr == m_weekNr;
		}
		/// <summary>
		/// Hashcode of this object
		/// </summary>
		/// <returns>hashcode</returns>
		public override int GetHashCode()
		{
			return ((int)m_dayNr << 8) ^ m_weekNr;
		}
		#endregion
		#endregion

		#region ICompactSerializable Members
		/// <summary>
		/// Serializes this object
		/// </summary>
		/// <param name="writer">output binary stream</param>
		public void Serialize(CompactBinaryWriter writer)
		{
			// The weekday is stored as a byte first, then the week byte. Deserialize reads them in
			// the same order.
			writer.Write((byte)m_dayNr);
			writer.Write(m_weekNr);
		}
		/// <summary>
		/// Deserializes this object
		/// </summary>
		/// <param name="reader">input binary stream</param>
		/// <param name="applicationVersion">version of this app</param>
		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			m_dayNr = (DayOfWeek)reader.ReadByte();
			m_weekNr = reader.ReadByte();
		}
		#endregion
	}
}
