/*
 * Holds the criteria shared by transaction filters and applies them in IsInFilterBase: a date
 * range plus optional ID lists for accounts, expense tags, counterparties and custom tags. An
 * empty list means that criterion is off. ExpensesFilterShortcut narrows by income or expense
 * category only while ExpenseIDs is empty.
 */
using System;
using System.Collections;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// FilterBase.
	/// </summary>
	public class FilterBase
	{
		/// <summary>
		/// The default range, MinValue to MaxValue, admits every date.
		/// </summary>
		protected DateTime m_startDate = DateTime.MinValue;

		protected DateTime m_endDate = DateTime.MaxValue;

		protected ArrayList m_accountIDs = new ArrayList();

		protected ArrayList m_expenseIDs = new ArrayList();

		protected ArrayList m_counterpartIDs = new ArrayList();

		protected ArrayList m_customIDs = new ArrayList();

		/// <summary>
		/// Account is the value meaning the shortcut is off; IsInFilterBase skips the category
		/// check while it holds.
		/// </summary>
		private TagCategory m_expensesFilterShortcut = TagCategory.Account;

		protected FilterBase()
		{
		}

		public DateTime StartDate
		{
			get { return m_startDate; }
			set { m_startDate = value; }
		}

		public DateTime EndDate
		{
			get { return m_endDate; }
			set { m_endDate = value; }
		}

		public ArrayList AccountIDs
		{
			get { return m_accountIDs; }
			set { m_accountIDs = value; }
		}

		public ArrayList ExpenseIDs
		{
			get { return m_expenseIDs; }
			set { m_expenseIDs = value; }
		}

		public ArrayList CounterpartIDs
		{
			get { return m_counterpartIDs; }
			set { m_counterpartIDs = value; }
		}

		public ArrayList CustomIDs
		{
			get { return m_customIDs; }
			set { m_customIDs = value; }
		}

		/// <summary>
		/// If ExpenseIDs is empty this property is used to get transaction of a kind from
		/// one of two: Expense or Income.
		/// </summary>
		public void ExpensesFilterShortcut(TagCategory _category)
		{
			m_expensesFilterShortcut = _category;
		}

		/// <summary>
		/// Checks each criterion in turn and returns false at the first failure.
		/// </summary>
		protected bool IsInFilterBase(TransactionEntry _entry)
		{
			// Only the entry's time of day is dropped, the bounds keep theirs. An entry at 15:00
			// on day D passes an end bound of D 00:00, because D is not greater than D.
			if (_entry.Date.Date < m_startDate || _entry.Date.Date > m_endDate)
				return false;
			if (m_accountIDs.Count > 0)
			{
				// A transfer matches if either its account or its counterparty is in the list.
				if (_entry.IncomeExpenseTag.Category == TagCategory.Transfer)
				{
					if (!m_accountIDs.Contains(_entry.AccountTag.ID) && !m_accountIDs.Contains(_entry.CounterpartyTag.ID))
						return false;
				}
				else if (!m_accountIDs.Contains(_entry.AccountTag.ID))
					return false;
			}
			if (m_expenseIDs.Count > 0)
			{
				if (!m_expenseIDs.Contains(_entry.IncomeExpenseTag.ID))
					return false;
			}
			else if (m_expensesFilterShortcut != TagCategory.Account)
			{
				if (_entry.IncomeExpenseTag.Category != m_expensesFilterShortcut)
					return false;
			}
			if (m_counterpartIDs.Count > 0 && !m_counterpartIDs.Contains(_entry.CounterpartyTag.ID))
				return false;
			// Any single shared custom tag is enough; an entry with no custom tags fails once this
			// list is non-empty.
			if (m_customIDs.Count > 0)
			{
				for (int i = 0; i < _entry.CustomTags.Count; i++)
				{
					if (m_customIDs.Contains(_entry.CustomTags[i].ID))
						return true;
				}
				return false;//none of transaction custom tags is found in filter custom tags.
			}
			return true;
		}
	}
}
