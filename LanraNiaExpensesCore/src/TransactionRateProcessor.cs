/*
 * Converts a transaction's amounts between its transaction, account and counterparty currencies,
 * using rates looked up for the entry's date. It writes the results back into the entry. The
 * ApplyRateResult it returns tells which side was converted and with which rate. When a lookup
 * fails, a zero-valued placeholder rate is reported and that amount is left as it was.
 */
using System;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// Returned by ProcessTransaction; both fields stay at their defaults when no conversion was
	/// needed.
	/// </summary>
	public class ApplyRateResult
	{
		/// <summary>
		/// Account or Counterparty tag.
		/// </summary>
		public TagCategory ConvertedTag;

		public CurrencyRate AppliedRate;
	}

	internal sealed class TransactionRateProcessor
	{
		private CurrencyRateCollection m_rates;

		public TransactionRateProcessor(CurrencyRateCollection _rates)
		{
			m_rates = _rates;
		}

		/// <summary>
		/// Mutates the entry in place. When both the counterparty and the account sides need
		/// conversion in a transfer, the later account step overwrites ConvertedTag and
		/// AppliedRate.
		/// </summary>
		public ApplyRateResult ProcessTransaction(TransactionEntry _entry)
		{
			ApplyRateResult result = new ApplyRateResult();
			Currency accountCurr = _entry.AccountTag.Currency;
			Currency transactionCurr = _entry.TransactionCurrency;
			if (_entry.IncomeExpenseTag.Category == TagCategory.Transfer)
			{
				Currency counterpartyCurr = _entry.CounterpartyTag.Currency;
				// Captured before any change, so both conversions start from the same original
				// amount.
				decimal origSum = _entry.Sum;
				if (!counterpartyCurr.Equals(transactionCurr))
				{
					result.ConvertedTag = TagCategory.Counterparty;
					// Switches the entry's currency before the converted Sum is stored.
					_entry.TransactionCurrency = counterpartyCurr;
					CurrencyRate rate = m_rates.GetRate(_entry.Date.Date, counterpartyCurr, transactionCurr);
					if (rate != null)
					{
						_entry.Sum = rate.Apply(origSum);
						result.AppliedRate = rate;
					}
					else
						result.AppliedRate = CreateEmptyRate(counterpartyCurr, transactionCurr);
				}
				// Compares against the currency read at the start, not the one just assigned. With
				// matching currencies, the account-currency amount is set straight to the original
				// sum.
				if (!accountCurr.Equals(transactionCurr))
				{
					result.ConvertedTag = TagCategory.Account;
					CurrencyRate rate = m_rates.GetRate(_entry.Date.Date, accountCurr, transactionCurr);
					if (rate != null)
					{
						_entry.SetSumInAccountCurrency(rate.Apply(origSum));
						result.AppliedRate = rate;
					}
					else
						result.AppliedRate = CreateEmptyRate(accountCurr, transactionCurr);
				}
				else
					_entry.SetSumInAccountCurrency(origSum);
			}
			else
			{
				if (!accountCurr.Equals(transactionCurr))
				{
					result.ConvertedTag = TagCategory.Account;
					// Positive sums are converted with the account-from-transaction rate and
					// Apply. Zero or negative sums use the reverse pair and GetSum.
					if (_entry.Sum > 0)
					{
						CurrencyRate rate = m_rates.GetRate(_entry.Date.Date, accountCurr, transactionCurr);
						if (rate != null)
						{
							_entry.SetSumInAccountCurrency(rate.Apply(_entry.Sum));
							result.AppliedRate = rate;
						}
						else
							result.AppliedRate = CreateEmptyRate(accountCurr, transactionCurr);
					}
					else
					{
						CurrencyRate rate = m_rates.GetRate(_entry.Date.Date, transactionCurr, accountCurr);
						if (rate != null)
						{
							_entry.SetSumInAccountCurrency(rate.GetSum(_entry.Sum));
							result.AppliedRate = rate;
						}
						else
							result.AppliedRate = CreateEmptyRate(transactionCurr, accountCurr);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Placeholder with RateValue 0 that names the currency pair whose lookup failed.
		/// </summary>
		CurrencyRate CreateEmptyRate(Currency _to, Currency _from)
		{
			CurrencyRate rate = CurrencyRate.CreateNew();
			rate.CurrencyFrom = _from;
			rate.CurrencyTo = _to;
			rate.RateValue = 0m;
			return rate;
		}
	}
}
