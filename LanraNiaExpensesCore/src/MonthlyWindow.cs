using System;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{

	/// <summary>
	/// Window of one month
	/// </summary>
	public sealed class MonthlyWindow : IDateWindow, CompactSerialization.ICompactSerializable
	{
		/// <summary>
		/// user defined label for this window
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
		/// initializes an instance of this window
		/// </summary>
		/// <param name="_label">user defined name of this window</param>
		public MonthlyWindow(string _label)
		{
			Label = _label;
		}

		/// <summary>
		/// user defined label for this window
		/// </summary>
		/// <returns>label / name</returns>
		public override string ToString()
		{
			return Label;
		}

		/// <summary>
		/// This is stored, cloned and compared, but NextRefDate does not read it. LAST_DAY is 28
		/// because every month has at least 28 days.
		/// </summary>
		private byte m_startDay = 1;

		/// <summary>
		/// initializes an instance of this window
		/// </summary>
		public MonthlyWindow()
		{}

		/// <summary>
		/// the month that holds the reference date, from StartDay to the day before the next StartDay
		/// </summary>
		public void GetDates(DateTime _refDate, out DateTime _start, out DateTime _end)
		{
			_start = new DateTime(_refDate.Year, _refDate.Month, m_startDay);
			if(_refDate.Date < _start) _start = _start.AddMonths(-1);
			_end = _start.AddMonths(1).AddDays(-1);
		}

		/// <summary>
		/// next date
		/// </summary>
		public DateTime NextRefDate(DateTime _refDate, Sign _direction)
		{
			// AddMonths clamps to the target month's length. For example, January 31 plus one
			// month gives February 28 or 29.
			return _refDate.AddMonths((int)(sbyte)_direction);
		}

		/// <summary>
		/// A maximum day number in month
		/// </summary>
		public const byte LAST_DAY = 28;

		/// <summary>
		/// A copy of this object
		/// </summary>
		/// <returns>cloned object</returns>
		public IDateWindow Clone()
		{
			MonthlyWindow ret = new MonthlyWindow();
			// StartDay is copied, but Label is not.
			ret.m_startDay = m_startDay;
			return ret;
		}

		#region implementation of IEquatable
		/// <summary>
		/// Determines whether the specified Object is equal to the current Object.
		/// </summary>
		/// <param name="obj">object to compare to</param>
		/// <returns>comparison resault</returns>
		public override bool Equals(object obj)
		{
			// Equality uses StartDay only; Label is ignored.
			return obj is MonthlyWindow && ((MonthlyWindow)obj).m_startDay == m_startDay;
		}
		/// <summary>
		/// Serves as a hash function for a particular type, suitable for use in
		/// hashing algorithms and data structures like a hash table.
		/// </summary>
		/// <returns>Hash code of this object</returns>
		public override int GetHashCode()
		{
			return m_startDay;
		}
		#endregion

		#region ICompactSerializable Members

		/// <summary>
		/// Serializes this object
		/// </summary>
		/// <param name="writer">writer to serialize this object to</param>
		public void Serialize(CompactBinaryWriter writer)
		{
			// The single byte written here is exactly what Deserialize reads back.
			writer.Write(m_startDay);
		}

		/// <summary>
		/// Deserializes this object
		/// </summary>
		/// <param name="reader">reader to use for deserialization</param>
		/// <param name="applicationVersion">the version number of the previous app</param>
		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			m_startDay = reader.ReadByte();
		}

		#endregion

		/// <summary>
		/// Day number of this date window
		/// </summary>
		public byte StartDay
		{
			get
			{
				return m_startDay;
			}
			set
			{
				m_startDay = value;
			}
		}
	}
}
