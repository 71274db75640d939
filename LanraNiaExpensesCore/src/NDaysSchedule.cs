using System;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{

	/// <summary>
	/// A schedule which occurs every N days
	/// </summary>
	public sealed class NDaysSchedule :
		LanraNia.Expenses.Core.ISchedule,
		CompactSerialization.ICompactSerializable
	{
		/// <summary>
		/// Initializes new instance of this object
		/// </summary>
		public NDaysSchedule()
		{
		}

		/// <summary>
		/// A schedule which occurs every N days
		/// </summary>
		/// <param name="_label">label</param>
		public NDaysSchedule(string _label)
		{
			// N keeps its default of 1, so a new schedule repeats daily until N is set.
			Label = _label;
		}

		/// <summary>
		/// gets the next occurance date
		/// </summary>
		public DateTime GetNextOccurence(DateTime _referenceDate)
		{
			// each N days - calculate next payment
			return _referenceDate.AddDays(m_N);
		}

		/// <summary>
		/// A copy of this object
		/// </summary>
		/// <returns>cloned object</returns>
		public ISchedule Clone()
		{
			NDaysSchedule ret = new NDaysSchedule();
			// Only N is copied, so the clone's Label is empty.
			ret.m_N = m_N;
			return ret;
		}

		#region members
		/// <summary>
		/// interval in days
		/// </summary>
		public int N
		{
			get
			{
				return m_N;
			}
			set
			{
				m_N = value;
			}
		}
		/// <summary>
		/// GetNextOccurence adds this many days and keeps the time of day. With 0 the reference
		/// date itself is returned.
		/// </summary>
		private int m_N = 1;
		/// <summary>
		/// Lable of this schedule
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
			// Equality uses N only; Label does not take part.
			return obj is NDaysSchedule && ((NDaysSchedule)obj).m_N == m_N;
		}
		/// <summary>
		/// A hash code for the current schedule
		/// </summary>
		public override int GetHashCode()
		{
			return m_N;
		}
		#endregion
		#endregion

		#region ICompactSerializable Members
		/// <summary>
		/// Serializes this object
		/// </summary>
		/// <param name="writer">binary stream where to serialize</param>
		public void Serialize(CompactBinaryWriter writer)
		{
			// Only N is stored, as an Int32, and Deserialize reads the same field. Label is not
			// persisted.
			writer.Write(m_N);
		}
		/// <summary>
		/// Deserializes this object
		/// </summary>
		/// <param name="reader">input binary stream</param>
		/// <param name="applicationVersion">version of this app</param>
		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			m_N = reader.ReadInt32();
		}
		#endregion
	}
}
