/*
 * FilterBase holds the criteria shared by Budget and TransactionListFilter: a date range plus
 * lists of account, income/expense, counterparty and custom-tag IDs. IsInFilterBase tests a
 * transaction against these in turn and returns false at the first check that fails. An empty ID
 * list switches its check off. Subclasses read and write the protected fields directly when
 * copying and serializing.
 */
using System;
using System.Collections;

namespace LanraNia.Expenses.Core
{
	
	public class FilterBase
	{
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

		protected DateTime	m_startDate = DateTime.MinValue;
		protected DateTime	m_endDate = DateTime.MaxValue;
		protected ArrayList	m_accountIDs = new ArrayList();
		protected ArrayList	m_expenseIDs = new ArrayList();
		protected ArrayList	m_counterpartIDs = new ArrayList();
		protected ArrayList	m_customIDs = new ArrayList();

        /// <summary>
        /// True keeps entries carrying any listed custom tag; false keeps only entries carrying
        /// none of them.
        /// </summary>
        protected bool m_customTagsClause = true;
        public bool CustomTagsClause
        {
            get { return m_customTagsClause; }
            set { m_customTagsClause = value; }
        }

        /// <summary>
        /// Account acts as the "off" value. Any other category limits entries to that
        /// income/expense category, but only while ExpenseIDs is empty.
        /// </summary>
        protected TagCategory m_expensesFilterShortcut = TagCategory.Account;
        public void ExpensesFilterShortcut(TagCategory _category)
        {
            m_expensesFilterShortcut = _category;
        }


		
		protected FilterBase() {}

		protected bool IsInFilterBase(TransactionEntry _entry)
		{
			// Only the date parts are compared. The defaults MinValue and MaxValue let
			// every date pass.
			if(_entry.Date.Date.Date < m_startDate.Date || _entry.Date.Date.Date > m_endDate.Date) return false;

			if(m_accountIDs.Count > 0) 
			{
				// For transfers a match on either side is enough. With AccountIDs {5}, a transfer
				// from account 3 to account 5 passes.
				if(_entry.IncomeExpenseTag.Category == TagCategory.Transfer)
				{
					if(!(m_accountIDs.Contains(_entry.AccountTag.ID) || m_accountIDs.Contains(_entry.CounterpartyTag.ID)))
					{
						return false;
					}
				}
				else
				{
					if(! m_accountIDs.Contains(_entry.AccountTag.ID)) 
					{
						return false;
					}
				}
			}

			// Explicit expense IDs take precedence over the category shortcut.
			if(m_expenseIDs.Count > 0) 
            {
                if(! m_expenseIDs.Contains(_entry.IncomeExpenseTag.ID))
				{
					return false;
				}
            }
            else if(m_expensesFilterShortcut != TagCategory.Account)
            {
                if(_entry.IncomeExpenseTag.Category != m_expensesFilterShortcut) return false;
            }



			if(m_counterpartIDs.Count > 0 && ! m_counterpartIDs.Contains(_entry.CounterpartyTag.ID)) return false;

			if(m_customIDs.Count > 0)
			{
				TagCollection tags = _entry.CustomTags;
				for(int i=0; i<tags.Count; i++)
				{
					// Returns at the first listed tag found. Example with CustomIDs {9} and clause
					// true: an entry tagged {7,9} passes and one tagged {7} fails. With clause
					// false the results swap. An entry with no custom tags skips the loop and gets
					// !m_customTagsClause.
					if(m_customIDs.Contains(tags[i].ID)) return m_customTagsClause;
				}
				return !m_customTagsClause;
			}
	
			return true;
		}


	}
}
