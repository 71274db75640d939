using System;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
    /// <summary>
    /// schedule which represents some day in every week
    /// </summary>
    public sealed class DayOfWeekSchedule :
        LanraNia.Expenses.Core.ISchedule,
        CompactSerialization.ICompactSerializable
    {
        /// <summary>
        /// some day in every week
        /// </summary>
        public DayOfWeekSchedule()
        {
        }

        /// <summary>
        /// schedule for some day in every week
        /// </summary>
        /// <param name="_label">label</param>
        /// <param name="_days">days of week</param>
        public DayOfWeekSchedule(string _label, DayOfWeek[] _days)
        {
            m_label = _label;
            // The array is kept by reference, not copied. GetNextOccurence reads element 0, so it
            // must hold at least one day.
            m_dayNr = _days;
        }

        /// <summary>
        /// calculates date of next payment
        /// </summary>
        public DateTime GetNextOccurence(DateTime _referenceDate)
        {
            // payment on specified day every N-th week
            // calculate date of next payment
            bool WeekHit = false;
            bool found = false;
            bool found1Hit = false;
            // The week is walked starting at FirstDayOfWeek, a static shared by all instances.
            // Changing it changes which days count as later in the same week.
            DayOfWeek week1Date = FirstDayOfWeek;
            DayOfWeek nextWeekDate = m_dayNr[0];
            byte i;
            int j;
            for (i = 0; i < 7; i++)
            {
                // Wrap-around: from Monday, i of 6 gives 1 + 6 - 7 = 0, which is Sunday.
                week1Date = (DayOfWeek)(((int)FirstDayOfWeek + i) < 7 ? (int)FirstDayOfWeek + i : (int)FirstDayOfWeek + i - 7);
                for (j = 0; j < m_dayNr.Length; j++)
                {
                    if (m_dayNr[j] == week1Date)
                    {
                        if (!found1Hit)
                        {
                            // This keeps the earliest scheduled day in walk order. It is used when
                            // no day remains after the reference in this week.
                            nextWeekDate = m_dayNr[j];
                            found1Hit = true;
                        }
                        // WeekHit is set only after the reference day itself is checked, so a
                        // schedule day equal to the reference day never counts as found.
                        if (WeekHit)
                        {
                            nextWeekDate = m_dayNr[j];
                            found = true;
                            break;
                        }
                    }
                }
                if (found)
                {
                    break;
                }
                // From here on, any matching day lies later in the same week than the reference.
                if (week1Date == _referenceDate.DayOfWeek)
                    WeekHit = true;
            }
            // Raw DayOfWeek values have Sunday as 0, and adding 7 when the difference is zero or
            // less gives a forward step from 1 to 7. Example: Saturday (6) to Sunday (0) gives -6
            // + 7 = 1.
            int nextWeek = (int)nextWeekDate - (int)_referenceDate.DayOfWeek;
            if (nextWeek <= 0)
                nextWeek = nextWeek + 7;

            // Only a wrap into a following week skips N - 1 extra weeks. Example: Monday start,
            // Days {Monday, Thursday}, N 2, reference Thursday: 1 - 4 + 7 = 4, plus 7 gives 11
            // days. From a Tuesday reference, Thursday is found and the result is 2 days.
            if (!found)
                nextWeek = nextWeek + 7 * (N - 1);

            // AddDays keeps the reference time of day.
            return _referenceDate.AddDays(nextWeek);
        }

        /// <summary>
        /// A copy of this object
        /// </summary>
        /// <returns>cloned object</returns>
        public ISchedule Clone()
        {
            DayOfWeekSchedule ret = new DayOfWeekSchedule();
            // The clone shares the same Days array, so changing an element affects both objects.
            // Label is not copied.
            ret.m_dayNr = m_dayNr;
            ret.m_N = m_N;
            return ret;
        }

        #region members
        /// <summary>
        /// day index
        /// </summary>
        public DayOfWeek[] Days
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
        private DayOfWeek[] m_dayNr = new DayOfWeek[] { DayOfWeek.Monday };
        /// <summary>
        /// the first week day
        /// </summary>
        public static System.DayOfWeek FirstDayOfWeek = System.DayOfWeek.Monday;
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

        /// <summary>
        /// number of weeks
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
        /// N of 1 means every week, and 7 * (N - 1) then adds nothing.
        /// </summary>
        private int m_N = 1;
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
            DayOfWeekSchedule other = obj as DayOfWeekSchedule;
            if (other == null)
                return false;
            // The comparison depends on order, so the same days listed in a different order are
            // not equal. Label is ignored.
            if (other.m_dayNr.Length != m_dayNr.Length)
                return false;
            for (int i = 0; i < other.m_dayNr.Length; i++)
            {
                if (other.m_dayNr[i] != m_dayNr[i])
                    return false;
            }
            if (other.m_N != m_N)
                return false;
            return true;
        }
        /// <summary>
        /// A hash code for the current schedule
        /// </summary>
        public override int GetHashCode()
        {
            return (m_dayNr.Length << 8) ^ m_N;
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
            byte[] days = new byte[m_dayNr.Length];
            for (int i = 0; i < days.Length; i++)
            {
                days[i] = (byte)m_dayNr[i];
            }
            // The layout is an Int32 count, the day bytes, then N as Int32. Deserialize reads in
            // exactly this order; Label is not stored.
            writer.Write(days.Length);
            writer.Write(days);
            writer.Write(m_N);
        }
        /// <summary>
        /// Deserializes this object from a stream
        /// </summary>
        /// <param name="reader">input stream</param>
        /// <param name="applicationVersion">version of this application</param>
        public void Deserialize(CompactBinaryReader reader, int applicationVersion)
        {
            int len = reader.ReadInt32();
            byte[] days = reader.ReadBytes(len);
            m_dayNr = new DayOfWeek[len];
            for (int i = 0; i < days.Length; i++)
            {
                // Each byte is cast back to DayOfWeek, whose values run from Sunday as 0 to
                // Saturday as 6.
                m_dayNr[i] = (DayOfWeek)days[i];
            }
            m_N = reader.ReadInt32();
        }
        #endregion
    }
}
