/*
 * Totals transaction amounts per tag of one category, converts those totals to a single currency
 * and builds a sorted report for one group's child tags. Calls must come in the order
 * ProcessTransaction, then RecalcToOneCurrency, then GetReport, because the recalculation replaces
 * each tag's per-currency table with a single sum, which is the shape GetReport reads.
 */
using System;
using System.Collections;

namespace LanraNia.Expenses.Core
{
	internal sealed class ReportCalculator
	{
		/// <summary>
		/// Before RecalcToOneCurrency this maps each tag to a table of currency to CurrencySum.
		/// After it, each tag maps straight to one CurrencySum.
		/// </summary>
		System.Collections.Hashtable m_sums;
		public TagCategory Category;
		Currency m_currency;

		public ReportCalculator( TagCollection _tags, CurrencyCollection _currencies ) 
		{
			m_sums = new Hashtable( _tags.Count );
			for ( int i = 0; i < _tags.Count; i ++ )
			{
				Hashtable m = new Hashtable( _currencies.Count );
				for ( int j = 0; j < _currencies.Count; j ++ )
					m.Add( _currencies[j], new CurrencySum( _currencies[j], 0 ) );
				m_sums.Add( _tags[i], m );
			}
			// The category of the first tag decides which tags of a transaction are counted.
			Category = _tags[0].Category;
		}

		/// <summary>
		/// Only tags in Category count, and the amount is added to the bucket of the account's
		/// currency.
		/// </summary>
		public void ProcessTransaction( TransactionEntry _entry )
		{
			for ( int i = 0; i < _entry.Tags.Count; i ++ )
			{
				ITag tag = _entry.Tags[i];
				if ( tag.Category == Category )
					((CurrencySum)((Hashtable)m_sums[tag])[_entry.AccountTag.Currency]).Sum += _entry.SumAccountCurrency;
			}
		}

		/// <summary>
		/// Keeps each tag's own target-currency sum object and adds the other currencies converted
		/// at _rateDate. For example, 10 in the target currency plus 5 in another currency becomes
		/// 10 plus rate.Apply(5). Zero sums are skipped, and a sum with no rate is left out of the
		/// total.
		/// </summary>
		public void RecalcToOneCurrency( Currency _currency, CurrencyRateCollection _rates, DateTime _rateDate )
		{
			m_currency = _currency;
			Hashtable accountSums;
			CurrencySum sum;
			CurrencyRate rate;
			Hashtable tempSum = new Hashtable(m_sums.Count);
			foreach ( System.Collections.DictionaryEntry entry in m_sums )
			{
				accountSums = (Hashtable)entry.Value;
				tempSum.Add( entry.Key, accountSums[m_currency] );
				foreach ( DictionaryEntry currencyEntry in accountSums )
				{
					sum = (CurrencySum)currencyEntry.Value;
					if ( !sum.Currency.Equals( m_currency ) && sum.Sum != 0 )
					{
						rate = _rates.GetRate( _rateDate, m_currency, sum.Currency );
						if ( rate != null )
							((CurrencySum)tempSum[entry.Key]).Sum += rate.Apply( sum.Sum );
					}
				}
			}
			m_sums = tempSum;
		}

		/// <summary>
		/// Each child of _group is given the total of every tag that equals it or for which
		/// HasParent(child) is true, and children with a zero total are left out. A root group also
		/// adds its own sum.
		/// </summary>
		public System.Collections.ArrayList GetReport( ITagInternal _group )
		{
			TagCollection tags = _group.Tags.Clone();
			ArrayList report = new ArrayList( tags.Count );
			ITag tag;
			ITag groupTag;
			CurrencySum sum;
			int i;
			for ( i = 0; i < tags.Count; i ++ )
			{
				tag = tags[i];
				sum = new CurrencySum(m_currency, 0);
				foreach ( DictionaryEntry entry in m_sums )
				{
					groupTag = (ITag)entry.Key;
					if ( groupTag.Equals( tag ) || groupTag.HasParent( tag ) )
						sum.Sum += ((CurrencySum)entry.Value).Sum;
				}
				if ( sum.Sum != 0 )
					report.Add( new ReportEntry( tag, sum ) );
			}
			if ( ((ITag)_group).Kind == TagKind.Root )
			{
				CurrencySum rootSum = (CurrencySum)m_sums[_group];
				if ( rootSum.Sum != 0 )
					report.Add( new ReportEntry( _group, rootSum ) );
			}
			report.Sort( new ReportSorter() );
			return report;
		}
	}

	/// <summary>
	/// Orders entries in ascending order of sum, so -50 comes before 20.
	/// </summary>
	internal class ReportSorter : IComparer
	{
		#region IComparer Members

		public int Compare(object x, object y)
		{
			return decimal.Compare( ((ReportEntry)x).Sum.Sum, ((ReportEntry)y).Sum.Sum );
		}

		#endregion
	}
}
