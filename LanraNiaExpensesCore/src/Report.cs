/*
 * ReportEntry pairs a tag with a sum, and ReportSorter orders entries by amount, smallest first.
 * Report holds a filter and a period window and moves the filter's dates with that window.
 * ReportCalculator keeps per-tag, per-currency sums for one tag category and is used in a fixed
 * order. First it is constructed, then ProcessTransaction is fed each entry, then
 * RecalcToOneCurrency runs, and finally GetReport rolls the sums up under a group's children.
 * GetReport reads m_sums values as CurrencySum, which holds only after the recalculation.
 */
using System;
using System.Collections;

namespace LanraNia.Expenses.Core
{
	public class ReportEntry
	{
		public ITag Tag;
		public CurrencySum Sum;
		public ReportEntry(ITag _tag, CurrencySum _sum) { Tag = _tag; Sum = _sum; }

		public override string ToString() { return Tag.Name + ": " + Sum.ToString(); }
    }
	public class Report : IPeriodObject
	{
		public ITransactionFilter	Filter;

		private IDateWindow		m_period;

		public ArrayList ReportEntries;
		public TagCategory Category;
		public ITag Group;

		/// <summary>
		/// Without a period, Init leaves the filter's dates as they are.
		/// </summary>
		public void Init() 
		{ 
			if(m_period != null) 
			{ 
				SetDates(DateTime.Now); 
			} 
		}

		private void SetDates(DateTime _refDate)
        {
			DateTime start, end;
			m_period.GetDates(_refDate, out start, out end);
			Filter.StartDate = start;
			Filter.EndDate = end;
		}
		/// <summary>
		/// Gets the next reference date from the current start date and sign, then recomputes both
		/// bounds. Needs a non-null period.
		/// </summary>
		public void ShiftPeriod(Sign _sign)
		{
			SetDates(m_period.NextRefDate(Filter.StartDate, _sign));
		}

		public IDateWindow Period
		{
			get { return m_period; }
			set { m_period = value; }
		}

		/// <summary>
		/// StartDate and EndDate read and write Filter directly, so Filter must be set before they
		/// are used.
		/// </summary>
		public DateTime StartDate
		{
			get { return Filter.StartDate; }
			set { Filter.StartDate = value; }
		}

		public DateTime EndDate
		{
			get { return Filter.EndDate; }
			set { Filter.EndDate = value; }
		}
	}


	internal sealed class ReportCalculator
	{
		private Hashtable m_sums;
		public TagCategory Category;
		private Currency m_currency;
		
		/// <summary>
		/// Builds a zero sum for every tag and currency pair. The category comes from the first
		/// tag, so _tags must hold at least one tag.
		/// </summary>
		public ReportCalculator(TagCollection _tags, CurrencyCollection _currencies)
		{
			// create empty m_sums hashtable
			m_sums = new Hashtable(_tags.Count);
			for(int i=0; i<_tags.Count; i++)
			{
				Hashtable h = new Hashtable(_currencies.Count);
				for(int j=0; j<_currencies.Count; j++)
				{
					h.Add(_currencies[j], new CurrencySum(_currencies[j], 0));
				}
				m_sums.Add(_tags[i], h);
			}
			Category = _tags[0].Category;
		}

		public void ProcessTransaction(TransactionEntry _entry)
		{
            ITag t;
			for(int i=0; i<_entry.Tags.Count; i++)
			{
                t = _entry.Tags[i];
				// Only tags of this calculator's category count. The account-currency amount is
				// added under the account's currency.
				if(t.Category == Category) ((CurrencySum)((Hashtable)m_sums[t])[_entry.AccountTag.Currency]).Sum += _entry.SumAccountCurrency;
			}
		}
        
		/// <summary>
		/// Replaces the tag-to-currency tables with one CurrencySum per tag in _currency. It starts
		/// from the tag's existing sum in that currency, which is reused and changed in place. Each
		/// other nonzero sum is passed through the rate for _rateDate and added. For example, 100
		/// in the target plus 50 USD gives 100 + Apply(50). Amounts with no rate found are dropped.
		/// </summary>
		public void RecalcToOneCurrency(Currency _currency, CurrencyRateCollection _rates, DateTime _rateDate)
		{
			m_currency = _currency;
            Hashtable currHash;
            CurrencySum cs;
            CurrencyRate rate;
            Hashtable recalcSums = new Hashtable(m_sums.Count);
            foreach(DictionaryEntry etagsums in m_sums)
            {
                currHash = (Hashtable)etagsums.Value;
                recalcSums.Add(etagsums.Key, currHash[m_currency]);
                foreach(DictionaryEntry ecursum in currHash)
                {
                    cs = (CurrencySum)ecursum.Value;
                    if(!cs.Currency.Equals(m_currency) && cs.Sum != 0)
                    {
                        rate = _rates.GetRate(_rateDate, m_currency, cs.Currency);
                        if(rate != null) ((CurrencySum)recalcSums[etagsums.Key]).Sum += rate.Apply(cs.Sum);						
                    }
                }
            }
            m_sums = recalcSums;
        }

        /// <summary>
        /// For each direct child of the group, adds up every tag that equals the child or descends
        /// from it. If Groceries has 30 and Restaurants 20 under Food, Food gets 50. Children whose
        /// total is zero are left out.
        /// </summary>
        public ArrayList GetReport(ITagInternal _group)
		{
            TagCollection catTags = _group.Tags.Clone();
			ArrayList a = new ArrayList(catTags.Count);
			ITag t, t2;
			CurrencySum sum;
			for(int i=0; i<catTags.Count; i++)
			{
				t = catTags[i];
				sum = new CurrencySum(m_currency, 0);
				foreach(DictionaryEntry etagsums in m_sums)
				{
                    t2 = (ITag)etagsums.Key;
					if(t2.Equals(t) || t2.HasParent(t))
					{
						sum.Sum += ((CurrencySum)etagsums.Value).Sum;
					}
				}
				if(sum.Sum != 0) a.Add(new ReportEntry(t, sum));
			}

			// A root group also lists its own sum, for entries tagged with the root itself.
			if(_group.Kind == TagKind.Root)
			{
				CurrencySum rootsum = (CurrencySum)m_sums[_group];
				if(rootsum.Sum != 0)
				{
					a.Add(new ReportEntry(_group, rootsum));
				}
			}

			// Sorts ascending by decimal amount, so the smallest (most negative) sum comes first.
			a.Sort(new ReportSorter());
			return a;
		}
	}

	internal class ReportSorter : IComparer
	{
		public int Compare(object x, object y)
		{
			return decimal.Compare(((ReportEntry)x).Sum.Sum, ((ReportEntry)y).Sum.Sum);
		}
	}
}
