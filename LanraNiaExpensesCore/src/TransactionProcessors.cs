/*
 * Converts a transaction's amounts between currencies and totals account balances.
 * ProcessTransaction looks up rates for the entry's date, rewrites the entry's sums, and reports
 * which side was converted and with which rate. AccountSumCalculator is built from a list of
 * accounts and fed entries through ProcessTransaction. CalculateTotal must be called after that,
 * because TotalBalance stays null until it runs.
 */
using System;
using System.Collections;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// ConvertedTag keeps its default value and AppliedRate stays null when no conversion branch
	/// runs.
	/// </summary>
	public  class ApplyRateResult
	{
		public TagCategory		ConvertedTag;
		public CurrencyRate		AppliedRate;
	}

	internal sealed class TransactionRateProcessor 
	{
		public TransactionRateProcessor(CurrencyRateCollection _rates)
		{
			m_rates = _rates;
		}
		/// <summary>
		/// The entry must have account and income/expense tags, and a counterparty tag for
		/// transfers; their currencies are dereferenced without null checks.
		/// </summary>
		public ApplyRateResult ProcessTransaction(TransactionEntry _entry)
		{
			ApplyRateResult result = new ApplyRateResult();

			Currency acctCurr = _entry.AccountTag.Currency;
			Currency transCurr = _entry.TransactionCurrency;

			if (_entry.IncomeExpenseTag.Category == TagCategory.Transfer)
			{
				Currency counterpartyCurr = _entry.CounterpartyTag.Currency;
			
				// Captured before any rewrite, so the account conversion below uses the original
				// amount rather than the counterparty-converted Sum.
				decimal origSum = _entry.Sum;
				// look up applied rate
				if (!counterpartyCurr.Equals(transCurr))
				{
					// rate in transaction is counterparty currency is to be applied
					result.ConvertedTag = TagCategory.Counterparty;
                    // The local transCurr still holds the earlier transaction currency, so the
                    // lookups below use the pre-change value.
                    _entry.TransactionCurrency = counterpartyCurr;
					// Rate arguments go as (date, target, source); CreateEmptyRate below is given
					// the same pair order.
					CurrencyRate counterpartyRate = m_rates.GetRate(_entry.Date.Date, counterpartyCurr, transCurr);
					// Without a rate, Sum is left unchanged and a zero-valued rate is reported.
					if (counterpartyRate != null)
					{
						_entry.Sum = counterpartyRate.Apply(origSum);
						result.AppliedRate = counterpartyRate;
					}
					else
					{
						// if rate is not found use an empty rate
						result.AppliedRate = CreateEmptyRate(counterpartyCurr, transCurr);
					}
				}
				if (!acctCurr.Equals(transCurr))
				{
					// Overwrites the Counterparty value set above when both sides differ, so the
					// result names only the last conversion.
					result.ConvertedTag = TagCategory.Account;
					// find rate for account
					CurrencyRate acctRate = m_rates.GetRate(_entry.Date.Date, acctCurr, transCurr);
					if (acctRate != null)
					{
						_entry.SetSumInAccountCurrency(acctRate.Apply(origSum));
						result.AppliedRate = acctRate;
					}
					else 
					{
                        result.AppliedRate = CreateEmptyRate(acctCurr, transCurr);
					}
				}
				else
					// account and transaction currency are the same
					_entry.SetSumInAccountCurrency(origSum);
			}
			else
			{
				// For non-transfers with matching currencies nothing is written, and the result
				// keeps its default fields.
				if (!acctCurr.Equals(transCurr))
				{
					// rate in transaction is account currency is to be applied
					result.ConvertedTag = TagCategory.Account;
					// Positive sums use the (account, transaction) rate with Apply. Zero or
					// negative sums use the reverse pair with GetSum.
					if (_entry.Sum > 0)
					{
						// find account rate bearer
						CurrencyRate rate = m_rates.GetRate(_entry.Date.Date, acctCurr, transCurr);
						if (rate != null)
						{
							_entry.SetSumInAccountCurrency(rate.Apply(_entry.Sum));
							result.AppliedRate = rate;
						}
						else 
						{
							result.AppliedRate = CreateEmptyRate(acctCurr, transCurr);
						}
					}
					else
					{
						// find account rate bearer
						CurrencyRate rate = m_rates.GetRate(_entry.Date.Date, transCurr, acctCurr);
						if (rate != null)
						{
							_entry.SetSumInAccountCurrency(rate.GetSum(_entry.Sum));
							result.AppliedRate = rate;
						}
						else 
						{
                            result.AppliedRate = CreateEmptyRate(transCurr, acctCurr);
						}
					}
				}
			}

			return result;
		}

		/// <summary>
		/// RateValue 0 marks that no stored rate was found; CurrencyTo takes the first argument and
		/// CurrencyFrom the second.
		/// </summary>
		private CurrencyRate CreateEmptyRate(Currency _to, Currency _from)
		{
			CurrencyRate rate = CurrencyRate.CreateNew();
			rate.CurrencyFrom = _from;
			rate.CurrencyTo = _to;
			rate.RateValue = 0;
			return rate;
		}

		#region Private
		CurrencyRateCollection m_rates;
		#endregion
	}

	/// <summary>
	/// Adds each visited transaction into a per-account balance table keyed by tag.
	/// </summary>
	internal sealed class AccountSumCalculator : ITransactionVisitor
	{
		public AccountSumCalculator(TagCollection _accounts, bool _includeBeginning)
		{
			m_result = new Hashtable(_accounts.Count);

			for(int i = 0; i < _accounts.Count; ++i)
			{
				ITag tag = _accounts[i];

				CurrencySum sum;
				// Each account starts either from its beginning balance or from zero in its own
				// currency.
				if (_includeBeginning)
					sum = tag.GetBeginningBalance();
				else
					sum = new CurrencySum(tag.Currency, 0);

				m_result.Add(tag, sum);
			}
		}

		public Hashtable AccountBalance
		{
			get
			{
				return m_result;
			}
		}

		public CurrencySum TotalBalance
		{
			get
			{
				return m_total;
			}
		}
		#region ITransactionVisitor
		/// <summary>
		/// Every AccountTag and, for transfers, every CounterpartyTag must be among the
		/// constructor's accounts. Otherwise the Hashtable yields null and .Sum throws. The
		/// counterparty receives the negated Sum; for example, a Sum of 50 lowers it by 50.
		/// </summary>
		public void ProcessTransaction(TransactionEntry _entry)
		{
			((CurrencySum)m_result[_entry.AccountTag]).Sum += _entry.SumAccountCurrency;
			if (_entry.IncomeExpenseTag.Category == TagCategory.Transfer)
				((CurrencySum)m_result[_entry.CounterpartyTag]).Sum += -_entry.Sum;
		}
		#endregion

		public void CalculateTotal(DateTime _balanceDate, CurrencyRateCollection _rates, Currency _totalCurrency, ArrayList _accountIDFilter)
		{
			m_total = new CurrencySum();
			m_total.Currency = _totalCurrency;

			foreach(DictionaryEntry entry in m_result)
			{
				// A null or empty filter includes every account; otherwise only accounts whose ID
				// is listed are included.
				if (_accountIDFilter == null || _accountIDFilter.Count < 1 || _accountIDFilter.Contains(((ITag)entry.Key).ID))
				{
					CurrencySum sum = (CurrencySum)entry.Value;
					// Same-currency balances are added directly. For example, 100 and 40 in the
					// total currency give a total of 140.
					if (sum.Currency.Equals(m_total.Currency))
						m_total.Sum += sum.Sum;
					else
					{
						CurrencyRate rate = _rates.GetRate(_balanceDate, _totalCurrency, sum.Currency);
						// An account with no rate for _balanceDate is left out of the total
						// without an error.
						if (rate != null)
							m_total.Sum += rate.Apply(sum.Sum);
					}
				}
			}
		}

		#region Private Members
		Hashtable m_result;
		CurrencySum m_total;
		#endregion
	}

	
}
