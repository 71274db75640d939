using System;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// a window of one day
	/// </summary>
	public sealed class DailyWindow :
		LanraNia.Expenses.Core.IDateWindow,
		CompactSerialization.ICompactSerializable
	{
		/// <summary>
		/// the label shown to the user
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
		/// constructs new instance of a given label
		/// </summary>
		/// <param name="_label">label</param>
		public DailyWindow(string _label)
		{
			Label = _label;
		}

		/// <summary>
		/// label
		/// </summary>
		/// <returns>label</returns>
		public override string ToString()
		{
			return Label;
		}

		/// <summary>
		/// constructs new instance
		/// </summary>
		public DailyWindow()
		{}

		/// <summary>
		/// the day of the reference date
		/// </summary>
		public void GetDates(DateTime _refDate, out DateTime _start, out DateTime _end)
		{
			_start = _refDate.Date;
			_end = _start;
		}

		/// <summary>
		/// gets the next reference date
		/// </summary>
		public DateTime NextRefDate(DateTime _refDate, Sign _direction)
		{
			// The numeric value of _direction is used as the day count, so its sign picks forward
			// or backward.
			return _refDate.AddDays((sbyte)_direction);
		}

		/// <summary>
		/// A copy of this object
		/// </summary>
		/// <returns>cloned object</returns>
		public IDateWindow Clone()
		{
			// The window has no state besides Label, and the clone gets an empty label.
			return new DailyWindow();
		}

		#region implementation of IEquatable
		/// <summary>
		/// Determines whether the specified Object is equal to the current Object.
		/// </summary>
		public override bool Equals(object obj)
		{
			// Every DailyWindow is equal regardless of label. Serialize and Deserialize write and
			// read nothing, so Label is not persisted and the stream position stays put.
			return obj is DailyWindow;
		}
		/// <summary>
		/// Gets the hash code for the current object
		/// </summary>
		/// <returns>the hash code</returns>
		public override int GetHashCode()
		{
			return typeof(DailyWindow).GetHashCode ();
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
