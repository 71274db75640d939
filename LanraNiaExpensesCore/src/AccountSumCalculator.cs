/*
 * Accumulates per-account balances by visiting transaction entries, then folds them into one total
 * in a chosen currency. The constructor seeds one CurrencySum per account and ProcessTransaction
 * adds to those sums. CalculateTotal must run after visiting, because TotalBalance stays null
 * until it does.
 */
using System;
using System.Collections;

namespace LanraNia.Expenses.Core
{
	internal sealed class AccountSumCalculator : ITransactionVisitor
	{
		Hashtable m_result;
		CurrencySum m_total;

		/// <summary>
		/// Starts each account at its beginning balance, or at zero in the account's currency;
		/// Hashtable.Add throws if a key is already present.
		/// </summary>
		public AccountSumCalculator(TagCollection _accounts, bool _includeBeginning)
		{
			m_result = new Hashtable(_accounts.Count);
			for (int i = 0; i < _accounts.Count; i++)
			{
				ITag obj = _accounts[i];
				CurrencySum sum;
				if (_includeBeginning)
					sum = obj.GetBeginningBalance();
				else
					sum = new CurrencySum(obj.Currency, 0);
				m_result.Add(obj, sum);
			}
		}

		/// <summary>
		/// Collection of Account tags as keys and currency sums as values.
		/// </summary>
		public Hashtable AccountBalance
		{
			get { return m_result; }
		}

		public CurrencySum TotalBalance
		{
			get { return m_total; }
		}

		#region ITransactionVisitor Members

		/// <summary>
		/// Account sums grow by the account-currency amount. An account or counterparty that was
		/// not seeded here has no entry, so the access to Sum fails.
		/// </summary>
		public void ProcessTransaction(TransactionEntry _entry)
		{
			((CurrencySum) m_result[_entry.AccountTag]).Sum += _entry.SumAccountCurrency;
			// A transfer also credits the counterparty with the negated transaction-currency Sum,
			// so -100 leaving the account adds 100 to the counterparty.
			if (_entry.IncomeExpenseTag.Category == TagCategory.Transfer)
				((CurrencySum) m_result[_entry.CounterpartyTag]).Sum += -_entry.Sum;
		}

		#endregion

		public void CalculateTotal(DateTime _balanceDate, CurrencyRateCollection _rates, Currency _totalCurrency,
		                           ArrayList _accountIDFilter)
		{
			m_total = new CurrencySum();
			m_total.Currency = _totalCurrency;
			foreach (DictionaryEntry kv in m_result)
			{
				// A null or empty ID filter keeps every account.
				if (_accountIDFilter != null && _accountIDFilter.Count > 0 &&
				    !_accountIDFilter.Contains(((ITag) kv.Key).ID))
					continue;
				CurrencySum sum = (CurrencySum) kv.Value;
				if (sum.Currency.Equals(m_total.Currency))
					m_total.Sum += sum.Sum;
				else
				{
					// When no rate exists for the balance date, that account is left out of the
					// total.
					CurrencyRate rate = _rates.GetRate(_balanceDate, _totalCurrency, sum.Currency);
					if (rate != null)
						m_total.Sum += rate.Apply(sum.Sum);
				}
			}
		}
	}
}
