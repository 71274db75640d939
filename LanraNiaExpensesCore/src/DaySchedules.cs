/*
 * Four schedule types compute the next occurrence after a reference date. They cover a fixed day
 * of the month with a last-day option, a set of weekdays repeating every N weeks, the nth weekday
 * of a month with a last-week option, and a fixed step of N days. Each keeps a display Label that
 * Clone does not copy and Equals ignores. Each serializes only the fields that drive its rule. The
 * day-of-month and week-of-month results are at midnight; the weekday and N-day results keep the
 * reference time.
 */
using System;
using CompactSerialization;

namespace   LanraNia.Expenses.Core
{
    public sealed class DayOfMonthSchedule: ISchedule, ICompactSerializable
    {
        /// <summary>
        /// A DayNr equal to this value means the last day of the month; the constructor clamps
        /// larger values down to it.
        /// </summary>
        public const byte LAST_DAY = 29;

        byte m_dayNr = 1;
        public byte DayNr
        {
            get { return m_dayNr; }
            // Only the constructor clamps, so a value set here is used as given.
            set { m_dayNr = value; }
        }

        string m_label = string.Empty;
        public string Label
        {
            get { return m_label; }
            set { m_label = value; }
        }

        public DayOfMonthSchedule()
        {
        }

        public DayOfMonthSchedule(string _label, byte _day)
        {
            m_label = _label;
            m_dayNr = _day;
            if (m_dayNr > LAST_DAY)
            {
                m_dayNr = LAST_DAY;
            }
        }

        #region ISchedule Members

        public DateTime GetNextOccurence(DateTime _referenceDate)
        {
            int dayNr = DayNr;
            DateTime tempDate = _referenceDate;
            if (DayNr == LAST_DAY)
            {
                // Last-day mode resolves the target to the length of the reference month.
                dayNr = DateTime.DaysInMonth(tempDate.Year, tempDate.Month);
            }
            // A target day on or before the reference day belongs to the next month. Example:
            // DayNr 15 with a reference on the 20th gives next month's 15th, and with a reference
            // on the 10th gives this month's 15th.
            if (dayNr <= tempDate.Day)
            {
                tempDate = tempDate.AddMonths(1);
                // The month length is computed again for the new month. Example: in last-day mode,
                // a reference on the 30th of a 30-day month gives the 31st of the following 31-day
                // month.
                if (DayNr == LAST_DAY)
                {
                    dayNr = DateTime.DaysInMonth(tempDate.Year, tempDate.Month);
                }
            }
            // The time of day is dropped. A day number that the month lacks, such as 30 in
            // February, makes the DateTime constructor throw ArgumentOutOfRangeException.
            return new DateTime(tempDate.Year, tempDate.Month, dayNr, 0, 0, 0);
        }

        public ISchedule Clone()
        {
            DayOfMonthSchedule result = new DayOfMonthSchedule();
            result.m_dayNr = m_dayNr;
            return result;
        }

        public override string ToString()
        {
            return Label;
        }

        public override bool Equals(object obj)
        {
            return ((obj is DayOfMonthSchedule) &&
                    (((DayOfMonthSchedule)obj).m_dayNr == m_dayNr));
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region ICompactSerializable Members

        public void Serialize(CompactSerialization.IO.CompactBinaryWriter writer)
        {
            writer.Write(m_dayNr);
        }

        public void Deserialize(CompactSerialization.IO.CompactBinaryReader reader, int applicationVersion)
        {
            m_dayNr = reader.ReadByte();
        }

        #endregion
    }

    public sealed class DayOfWeekSchedule: ISchedule, ICompactSerializable
    {
        // THE FIRST DAY OF THE WEEK
        public static DayOfWeek FirstDayOfWeek = DayOfWeek.Monday;

        /// <summary>
        /// The selected weekdays; GetNextOccurence reads element 0 directly, so an empty array
        /// throws IndexOutOfRangeException.
        /// </summary>
        DayOfWeek[] m_dayNr = new DayOfWeek[] { DayOfWeek.Monday };
        public DayOfWeek[] Days
        {
            get { return m_dayNr; }
            set { m_dayNr = value; }
        }

        string m_label = string.Empty;
        public string Label
        {
            get { return m_label; }
            set { m_label = value; }
        }

        /// <summary>
        /// Interval in weeks, applied only when the next occurrence wraps past the end of the
        /// scanned week.
        /// </summary>
        int m_N = 1;
        public int N
        {
            get { return m_N; }
            set { m_N = value; }
        }

        // CONSTRUCTOR
        public DayOfWeekSchedule()
        {
        }

        public DayOfWeekSchedule(string _label, DayOfWeek[] _days)
        {
            m_label = _label;
            m_dayNr = _days;
        }

        #region ISchedule Members

        public DateTime GetNextOccurence(DateTime _referenceDate)
        {
            // The scan walks the week from FirstDayOfWeek. It remembers the first selected day as
            // a fallback and returns the first selected day found after the reference weekday. If
            // none follows in the same week, it falls back to the first one in the next cycle.
            bool belowReferenceDate = false;
            bool found = false;
            bool firstFound = false;

            DayOfWeek currentDay = FirstDayOfWeek;

            DayOfWeek resultDay = m_dayNr[0];

            for (byte i = 0; i < 7; ++i)
            {
                // Wraps the weekday index. Example: with Monday (1) first, i = 6 gives 7, which
                // wraps to 0, that is Sunday.
                currentDay = (DayOfWeek)((int)FirstDayOfWeek + i < 7 ? (int)FirstDayOfWeek + i : (int)FirstDayOfWeek + i - 7);
                for (int j = 0; j < m_dayNr.Length; ++j)
                {
                    if (m_dayNr[j] == currentDay)
                    {
                        // Keeps the earliest selected day in scan order, used when nothing later
                        // in the week qualifies.
                        if (!firstFound)
                        {
                            resultDay = m_dayNr[j];
                            firstFound = true;
                        }

                        // Only days scanned after the reference weekday count as the next
                        // occurrence in the current week.
                        if (belowReferenceDate)
                        {
                            resultDay = m_dayNr[j];
                            found = true;
                            break;
                        }
                    }
                }

                if (found)
                {
                    break;
                }

                // block to see if we found the reference day
                if (currentDay == _referenceDate.DayOfWeek)
                {
                    // Set after the inner check, so a selected day equal to the reference weekday
                    // is never taken as the next occurrence within the same week.
                    belowReferenceDate = true;
                }
            }

            // Example: the result is Sunday (0) and the reference is Friday (5); the difference is
            // -5 and becomes 2. When the selected day is the reference weekday itself, the
            // difference of 0 becomes 7.
            int difference = (int)resultDay - (int)_referenceDate.DayOfWeek;
            if (difference <= 0)
            {
                difference += 7;
            }
            if (!found)
            {
                // Only a wrap adds the extra weeks. Example: days {Monday}, N = 2, reference on a
                // Wednesday: 1 - 3 + 7 = 5, plus 7 gives 12 days, the Monday of the week after
                // next.
                difference += 7 * (N - 1);
            }
            return _referenceDate.AddDays(difference);
        }

        public ISchedule Clone()
        {
            DayOfWeekSchedule result = new DayOfWeekSchedule();
            // The array is shared, not copied, so changing an element in one instance changes it
            // in the other.
            result.m_dayNr = m_dayNr;
            result.m_N = m_N;
            return result;
        }

        public override string ToString()
        {
            return Label;
        }

        public override bool Equals(object obj)
        {
            DayOfWeekSchedule obj2 = obj as DayOfWeekSchedule;
            if (obj2 == null)
            {
                return false;
            }
            // Days are compared position by position, so the same days listed in a different order
            // are unequal.
            if (obj2.m_dayNr.Length != m_dayNr.Length)
            {
                return false;
            }
            for (int i = 0; i < obj2.m_dayNr.Length; ++i)
            {
                if (obj2.m_dayNr[i] != m_dayNr[i])
                {
                    return false;
                }
            }
            if (obj2.m_N != m_N)
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region ICompactSerializable Members

        public void Serialize(CompactSerialization.IO.CompactBinaryWriter writer)
        {
            // Each weekday is written as one byte after a count, then N follows; Deserialize reads
            // back in the same order.
            byte[] bBuffer = new byte[m_dayNr.Length];
            for (int i=0; i<bBuffer.Length; ++i)
            {
                bBuffer[i] = (byte) m_dayNr[i];
            }
            writer.Write(bBuffer.Length);
            writer.Write(bBuffer);
            writer.Write(m_N);
        }

        public void Deserialize(CompactSerialization.IO.CompactBinaryReader reader, int applicationVersion)
        {
            // The count is read first so that both the byte buffer and the weekday array can be
            // sized from it.
            int count = reader.ReadInt32();
            byte[] bBuffer = reader.ReadBytes(count);
            m_dayNr = new DayOfWeek[count];
            for (int i = 0; i < bBuffer.Length; ++i)
            {
                m_dayNr[i] = (DayOfWeek)bBuffer[i];
            }
            m_N = reader.ReadInt32();
        }

        #endregion
    }

    public sealed class WeekOfMonthSchedule: ISchedule, ICompactSerializable
    {
        /// <summary>
        /// A WeekNr equal to this value means the last occurrence of the weekday in the month.
        /// </summary>
        public const byte LAST_WEEK = 5;

        DayOfWeek m_dayNr = DayOfWeek.Monday;
        public DayOfWeek Day
        {
            get { return m_dayNr; }
            set { m_dayNr = value; }
        }

        string m_label = string.Empty;
        public string Label
        {
            get { return m_label; }
            set { m_label = value; }
        }

        byte m_weekNr = 1;

        public byte WeekNr
        {
            get { return m_weekNr; }
            set { m_weekNr = value; }
        }

        public WeekOfMonthSchedule()
        {
        }

        public WeekOfMonthSchedule(string _label, byte _weekNr, DayOfWeek _day)
        {
            m_label = _label;
            m_weekNr = _weekNr;
            m_dayNr = _day;
        }

        #region ISchedule Members

        public DateTime GetNextOccurence(DateTime _referenceDate)
        {
            // Starts one month back, so the first loop pass computes the occurrence in the
            // reference month itself.
            DateTime result = _referenceDate.AddMonths(-1);

            // Uses <= so an occurrence on or before the reference is skipped and the loop moves on
            // to the next month. Because the time is cleared, an occurrence on the reference day
            // falls at or before a reference that has a time of day.
            while (result <= _referenceDate)
            {
                result = result.AddMonths(1);

                int weekNr = WeekNr;
                // time is useless at this point
                result = new DateTime(result.Year, result.Month, 1, 0, 0, 0);
                // Offset from the 1st to the first matching weekday. Example: a month starting on
                // a Wednesday (3) with Day Monday (1) gives -2 + 7 = 5, so the first Monday is the
                // 6th.
                int day = (int)Day - (int)result.DayOfWeek;
                if (day < 0)
                {
                    day += 7;
                }
                result = result.AddDays(day);
                if (WeekNr == LAST_WEEK)
                {
                    // Counts the weekday's occurrences in the month. Example: in a 31-day month
                    // whose first Monday is the 6th, (31 - 6) / 7 floors to 3, plus 1 gives 4, so
                    // the result is the 27th.
                    weekNr = (int) Math.Floor((double)(DateTime.DaysInMonth(result.Year, result.Month) - result.Day) / 7) + 1;
                }
                // Moves ahead whole weeks from the first occurrence; a WeekNr of 2 adds seven
                // days.
                result = result.AddDays(7 * (weekNr - 1));
            }

            return result;
        }

        public ISchedule Clone()
        {
            WeekOfMonthSchedule result = new WeekOfMonthSchedule();
            result.m_dayNr = m_dayNr;
            result.m_weekNr = m_weekNr;
            return result;
        }

        public override string ToString()
        {
            return Label;
        }

        public override bool Equals(object obj)
        {
            WeekOfMonthSchedule obj2 = obj as WeekOfMonthSchedule;
            return (obj2 != null) && obj2.m_dayNr == m_dayNr && obj2.m_weekNr == m_weekNr;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region ICompactSerializable Members

        public void Serialize(CompactSerialization.IO.CompactBinaryWriter writer)
        {
            // The weekday is stored as a byte, followed by the week number.
            writer.Write((byte) m_dayNr);
            writer.Write(m_weekNr);
        }

        public void Deserialize(CompactSerialization.IO.CompactBinaryReader reader, int applicationVersion)
        {
            m_dayNr = (DayOfWeek) reader.ReadByte();
            m_weekNr = reader.ReadByte();
        }

        #endregion
    }

    public sealed class NDaysSchedule: ISchedule, ICompactSerializable
    {
        int m_N = 1;

        public int N
        {
            get { return m_N; }
            set { m_N = value; }
        }

        string m_label = string.Empty;
        public string Label
        {
            get { return m_label; }
            set { m_label = value; }
        }


        public NDaysSchedule()
        {
        }

        public NDaysSchedule(string _label)
        {
            Label = _label;
        }

        #region ISchedule Members

        public DateTime GetNextOccurence(DateTime _referenceDate)
        {
            // Keeps the time of day. An N of zero or less returns the reference date itself or an
            // earlier date.
            return _referenceDate.AddDays(m_N);
        }

        public ISchedule Clone()
        {
            NDaysSchedule result = new NDaysSchedule();
            result.m_N = m_N;
            return result;
        }

        public override string ToString()
        {
            return Label;
        }

        public override bool Equals(object obj)
        {
            return (obj is NDaysSchedule) && ((NDaysSchedule)obj).m_N == m_N;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region ICompactSerializable Members

        public void Serialize(CompactSerialization.IO.CompactBinaryWriter writer)
        {
            writer.Write(m_N);
        }

        public void Deserialize(CompactSerialization.IO.CompactBinaryReader reader, int applicationVersion)
        {
            m_N = reader.ReadInt32();
        }

        #endregion
    }
}
