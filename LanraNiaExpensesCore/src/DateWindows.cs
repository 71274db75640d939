/*
 * Three window types step a reference date by one day, one week or one calendar month in the
 * direction given by a Sign. The Sign, cast to sbyte, is used as the multiplier, so the size of
 * the step is whatever that underlying value is. The labels are display text only: they are not
 * serialized, not carried by Clone and not compared in Equals. MonthlyWindow alone holds state,
 * its StartDay, which it serializes, clones and compares.
 */
using System;
using CompactSerialization;

namespace   LanraNia.Expenses.Core
{
    public sealed class DailyWindow: IDateWindow, ICompactSerializable
    {
        string m_label = string.Empty;
        public string Label
        {
            get { return m_label; }
            set { m_label = value; }
        }


        public DailyWindow(string _label)
        {
            Label = _label;
        }

        public override string ToString()
        {
            return Label;
        }

        public DailyWindow()
        {
        }


        #region IDateWindow Members

        public DateTime NextRefDate(DateTime _refDate, Sign _direction)
        {
            // Example: if the cast yields -1, the date moves back one day; the time of day is
            // kept.
            return _refDate.AddDays((sbyte)_direction);
        }

        public IDateWindow Clone()
        {
            // Returns a new instance with no label; because Equals checks only the type, it still
            // equals the source.
            return new DailyWindow();
        }

        public override bool Equals(object obj)
        {
            // Any two DailyWindow instances are equal, whatever their labels.
            return (obj is DailyWindow);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region ICompactSerializable Members

        /// <summary>
        /// No state is written, so Deserialize reads nothing and the stream stays aligned.
        /// </summary>
        public void Serialize(CompactSerialization.IO.CompactBinaryWriter writer)
        {
        }

        public void Deserialize(CompactSerialization.IO.CompactBinaryReader reader, int applicationVersion)
        {
        }

        #endregion
    }

    public sealed class WeeklyWindow: IDateWindow, ICompactSerializable
    {
        string m_label = string.Empty;
        public string Label
        {
            get { return m_label; }
            set { m_label = value; }
        }


        public WeeklyWindow(string _label)
        {
            Label = _label;
        }

        public override string ToString()
        {
            return Label;
        }

        public WeeklyWindow()
        {
        }


        #region IDateWindow Members

        public DateTime NextRefDate(DateTime _refDate, Sign _direction)
        {
            // A cast value of 1 moves seven days forward and -1 moves seven days back.
            return _refDate.AddDays(7*(sbyte) _direction);
        }

        public IDateWindow Clone()
        {
            return new WeeklyWindow();
        }

        public override bool Equals(object obj)
        {
            // Type-only equality, as for DailyWindow.
            return (obj is WeeklyWindow);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        #endregion

        #region ICompactSerializable Members

        public void Serialize(CompactSerialization.IO.CompactBinaryWriter writer)
        {
        }

        public void Deserialize(CompactSerialization.IO.CompactBinaryReader reader, int applicationVersion)
        {
        }

        #endregion
    }

    public sealed class MonthlyWindow: IDateWindow, ICompactSerializable
    {
        public const byte LAST_DAY = 28;
        string m_label = string.Empty;
        public string Label
        {
            get { return m_label; }
            set { m_label = value; }
        }

        /// <summary>
        /// Defaults to 1. Clone copies it, Equals compares it and serialization writes it as one
        /// byte.
        /// </summary>
        byte m_startDay = 1;

        public byte StartDay
        {
            get { return m_startDay; }
            set { m_startDay = value; }
        }



        public MonthlyWindow(string _label)
        {
            Label = _label;
        }

        public override string ToString()
        {
            return Label;
        }

        public MonthlyWindow()
        {
        }

        #region IDateWindow Members

        public DateTime NextRefDate(DateTime _refDate, Sign _direction)
        {
            // AddMonths clamps to the month's length. Example: stepping forward from the 31st of
            // January gives the 28th or 29th of February, and a further step gives the same day in
            // March, not the 31st.
            return _refDate.AddMonths((sbyte)_direction);
        }

        public IDateWindow Clone()
        {
            MonthlyWindow obj = new MonthlyWindow();
            obj.m_startDay = m_startDay;
            return obj;
        }

        public override bool Equals(object obj)
        {
            // Two monthly windows are equal only when their start days match; the label is
            // ignored.
            return (obj is MonthlyWindow) &&
                    ((MonthlyWindow)obj).m_startDay == m_startDay;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        #region ICompactSerializable Members

        public void Serialize(CompactSerialization.IO.CompactBinaryWriter writer)
        {
            // Written as a single byte, which Deserialize must read back with ReadByte.
            writer.Write(m_startDay);
        }

        public void Deserialize(CompactSerialization.IO.CompactBinaryReader reader, int applicationVersion)
        {
            m_startDay = reader.ReadByte();
        }

        #endregion
    }
}
