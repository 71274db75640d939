/*
 * Wraps a DateTime and renders dates as text using one format shared by every instance.
 */
using System;
using System.Globalization;

namespace LanraNia.Expenses.Core
{
	public sealed class TransactionDate
	{		
		public static void SetFormat(DateTimeFormatInfo _format)
		{
			s_format = _format;
		}

		public DateTime Date
		{
			get
			{
				return m_date;
			}
		}

		public TransactionDate(DateTime _date)
		{
			m_date = _date;
		}

		/// <summary>
		/// "g" is the general short date and short time pattern. Because s_format is static, a
		/// SetFormat call changes the output of every instance.
		/// </summary>
		public static string ToString(DateTime _date)
		{
			return _date.ToString("g", s_format);
		}
		
		public override string ToString()
		{
			return ToString(Date);
		}

		public static DateTimeFormatInfo s_format = new DateTimeFormatInfo();

		#region Private Members
		DateTime m_date;
		#endregion
	}
}
