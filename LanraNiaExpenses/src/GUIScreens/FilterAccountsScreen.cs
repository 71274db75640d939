/*
 * Defines three filter rows that perform an action when chosen and report a checked state. The
 * account and counterparty rows hold an ID list. Their DoAction records the row's class name and
 * that list under popup context keys, then requests all tags of their category and hands the
 * result to the stored callback. The custom row reads its IDs and clause from a transaction filter
 * and requests Custom tags without setting any context keys. In every row, Checked is true exactly
 * when something is selected, the setter ignores writes, and ToString gives a localized summary.
 */
using System;
using System.Collections;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	internal class FilterItemAccountList: IActionObjet, ICheckedObject
	{
		private ArrayList m_IDs;
        private BaseScreen m_scr;
		private GetTagsResult m_callback;
		
		public FilterItemAccountList(ArrayList _ids, BaseScreen _scr, GetTagsResult _callb)
		{
			m_IDs = _ids;
			m_scr = _scr;
			m_callback = _callb;
		}
	
		public void DoAction()
		{
			// Both context values are set before the tag request, so they are already in place
			// when the callback handles the result.
			m_scr.Context["popup_result_callback"]=this.GetType().Name;
            m_scr.Context["popup_parameter"]=m_IDs;
            m_scr.m_businessLogic.GetAllTags(TagCategory.Account, m_callback);			
		}

		#region ICheckedObject Members

		public bool Checked
		{
			// Derived from the ID list, so the row shows as checked whenever at least one account
			// is selected. Assignments are discarded.
			get{ return m_IDs.Count>0;}
			set{}
		}
		#endregion

		public override string ToString()
		{
			if (m_IDs.Count==0)
			{
				return m_scr.GetLocalizedString("Accounts: any");
			}
			else
			{
				// The count is part of the lookup key, so two IDs look up "Accounts: 2".
				return m_scr.GetLocalizedString("Accounts: " + m_IDs.Count.ToString());
			}
		}
	}

	internal class FilterItemCounterpartyList: IActionObjet, ICheckedObject
	{
		private ArrayList m_IDs;
        private BaseScreen m_scr;
		private GetTagsResult m_callback;
		
		public FilterItemCounterpartyList(ArrayList _ids, BaseScreen _scr, GetTagsResult _callb)
		{
			m_IDs = _ids;
			m_scr = _scr;
			m_callback = _callb;
		}
	
		public void DoAction()
		{
			m_scr.Context["popup_result_callback"]=this.GetType().Name;
            m_scr.Context["popup_parameter"]=m_IDs;
            m_scr.m_businessLogic.GetAllTags(TagCategory.Counterparty, m_callback);			
		}

		#region ICheckedObject Members

		public bool Checked
		{
			get{ return m_IDs.Count>0;}
			set{}
		}
		#endregion

		public override string ToString()
		{
			if (m_IDs.Count==0)
			{
				return m_scr.GetLocalizedString("Payees: any");
			}
			else
			{
				// A single ID equal to the counterparty root ID means only the blank payee is
				// selected. The unboxing cast requires the list to hold Int32 values.
				if (m_IDs.Count == 1 && (Int32)m_IDs[0] == CounterpartyRootTag.ROOT_ID)
				{
					return m_scr.GetLocalizedString("Payee: blank");
				}
				else
				{
					return m_scr.GetLocalizedString("Payees: " + m_IDs.Count.ToString());
				}
			}
		}
	}

	internal class FilterItemCustomList: IActionObjet, ICheckedObject
	{
        private BaseScreen m_scr;
		private GetTagsResult m_callback;
        private ITransactionFilter m_filter;

		public FilterItemCustomList(ITransactionFilter _filter
            , BaseScreen _scr
            , GetTagsResult _callb)
		{
            m_filter = _filter;
			m_scr = _scr;
			m_callback = _callb;
		}
	
		public void DoAction()
		{
            // Unlike the other two rows, no popup context keys are set before the request.
            m_scr.m_businessLogic.GetAllTags(TagCategory.Custom, m_callback);			
		}

		#region ICheckedObject Members

		public bool Checked
		{
            // Reads the filter's current ID list each time, so it reflects changes made by
            // FilterCustomScreen.Apply.
            get { return m_filter.CustomIDs.Count > 0; }
			set{}
		}
		#endregion

		public override string ToString()
		{
			if (m_filter.CustomIDs.Count==0)
			{
				return  m_scr.GetLocalizedString("Tags: any");
			}
			else
			{
                // The suffix shows the clause: three IDs with CustomTagsClause true look up "Tags:
                // 3(+)", and with it false "Tags: 3(-)".
                return m_scr.GetLocalizedString("Tags: " + m_filter.CustomIDs.Count.ToString() + (m_filter.CustomTagsClause ? "(+)" : "(-)"));
			}
		}
	}
}
