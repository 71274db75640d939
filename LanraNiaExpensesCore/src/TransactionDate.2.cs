/*
 * Wraps a DateTime for display. Every instance formats with the one static s_format through the
 * general "g" pattern, so SetFormat changes how all transaction dates print.
 */
using System;
using System.Globalization;

namespace LanraNia.Expenses.Core
{
	public sealed class TransactionDate
	{
		public static DateTimeFormatInfo s_format = new DateTimeFormatInfo();

		DateTime m_date;

		public static void SetFormat(DateTimeFormatInfo _format)
		{
			s_format = _format;
		}

		public DateTime Date
		{
			get { return m_date; }
		}

		public TransactionDate(DateTime _date)
		{
			m_date = _date;
		}

		public static string ToString(DateTime _date)
		{
			return _date.ToString("g", s_format);
		}

		public override string ToString()
		{
			return ToString(this.Date);
		}
	}
}
