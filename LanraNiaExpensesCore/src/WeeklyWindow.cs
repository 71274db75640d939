using System;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// date window of a week
	/// </summary>
	public sealed class WeeklyWindow : IDateWindow, CompactSerialization.ICompactSerializable
	{
		/// <summary>
		/// label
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
		/// initializes an instance of this object
		/// </summary>
		/// <param name="_label">user label for this object</param>
		public WeeklyWindow(string _label)
		{
			Label = _label;
		}

		/// <summary>
		/// label presented to the user
		/// </summary>
		/// <returns>label</returns>
		public override string ToString()
		{
			return Label;
		}

		/// <summary>
		/// initializes an instance of this object
		/// </summary>
		public WeeklyWindow()
		{}

		/// <summary>
		/// the week that holds the reference date, from the culture's first day of the week
		/// </summary>
		public void GetDates(DateTime _refDate, out DateTime _start, out DateTime _end)
		{
			int first = (int)System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
			_start = _refDate.Date.AddDays(-(((int)_refDate.DayOfWeek - first + 7) % 7));
			_end = _start.AddDays(6);
		}

		/// <summary>
		/// next date
		/// </summary>
		public DateTime NextRefDate(DateTime _refDate, Sign _direction)
		{
			// The numeric value of _direction times 7 gives the day count, so each step moves one
			// whole week in that direction.
			return _refDate.AddDays(7 * (sbyte)_direction);
		}

		/// <summary>
		/// A copy of this object
		/// </summary>
		/// <returns>cloned object</returns>
		public IDateWindow Clone()
		{
			// Label is not carried over, and the clone's label is empty.
			return new WeeklyWindow();
		}

		#region implementation of IEquatable
		/// <summary>
		/// Determines whether the specified Object is equal to the current Object.
		/// </summary>
		public override bool Equals(object obj)
		{
			// Every WeeklyWindow is equal regardless of label. Serialize and Deserialize both
			// touch no bytes, so Label is not persisted.
			return obj is WeeklyWindow;
		}
		/// <summary>
		/// Serves as a hash function for a particular type, suitable for use in
		/// hashing algorithms and data structures like a hash table.
		/// </summary>
		public override int GetHashCode()
		{
			return typeof(WeeklyWindow).GetHashCode ();
		}
		#endregion

		#region ICompactSerializable Members

		/// <summary>
		/// Serializes this object
		/// </summary>
		/// <param name="writer">writer to serialize this object to</param>
		public void Serialize(CompactBinaryWriter writer)
		{
		}

		/// <summary>
		/// Deserializes this object
		/// </summary>
		/// <param name="reader">reader to use for deserialization</param>
		/// <param name="applicationVersion">the version number of the previous app</param>
		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
		}

		#endregion
	}
}
