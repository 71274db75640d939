/*
 * Pairs tags with sums for display, and ties a report's date range to its filter, so moving the
 * period rewrites the filter's start and end dates.
 */
using System;
using System.Collections;
using DBEngine;

namespace LanraNia.Expenses.Core {

	public class ReportEntry {
		public ITag Tag;
		public CurrencySum Sum;

		public ReportEntry(ITag _tag, CurrencySum _sum) {
			Tag = _tag;
			Sum = _sum;
		}

		public override string ToString() {
			return Tag.Name + ": " + Sum.ToString();
		}

	}

	public class Report : IPeriodObject {
		public ITransactionFilter Filter;
		private IDateWindow m_period;
		public ArrayList ReportEntries;
		public TagCategory Category;
		public ITag Group;

		public void Init() {
			if (m_period != null)
				SetDates(DateTime.Now);
		}

		/// <summary>
		/// Needs both a window and a filter. The report keeps no dates of its own, so StartDate and
		/// EndDate read and write the filter.
		/// </summary>
		private void SetDates(DateTime _refDate) {
			DateTime begin, end;
			m_period.GetDates(_refDate, out begin, out end);
			Filter.StartDate = begin;
			Filter.EndDate = end;
		}

		/// <summary>
		/// Takes the next reference date from the filter's current start and recomputes both dates
		/// around it.
		/// </summary>
		public void ShiftPeriod(Sign _sign) {
			DateTime nextRef = m_period.NextRefDate(Filter.StartDate, _sign);
			SetDates(nextRef);
		}

		public IDateWindow Period { get { return m_period; } set { m_period = value; } }
		public DateTime StartDate { get { return Filter.StartDate; } set { Filter.StartDate = value; } }
		public DateTime EndDate { get { return Filter.EndDate; } set { Filter.EndDate = value; } }
	}
}
