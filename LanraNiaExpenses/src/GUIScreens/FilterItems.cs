/*
 * Three filter entries for account, payee and custom tag lists, each holding a list of chosen IDs,
 * the owning screen and a tag-result callback. DoAction stores the item's class name and ID list
 * in the screen's context under the popup keys. It then requests all tags of its own category,
 * handing the result to the callback. Checked is true while any ID is chosen, and ToString gives a
 * localized label that reads "any" for an empty list and shows the count otherwise.
 */
using System.Collections;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens {
	class FilterItemAccountList : IActionObjet, ICheckedObject {
        /// <summary>
        /// The caller's list itself is kept, not a copy, so changes the caller makes to it show up
        /// in Checked and ToString.
        /// </summary>
        ArrayList m_IDs;
        BaseScreen m_scr;
        GetTagsResult m_callback;
        
        public FilterItemAccountList(ArrayList _ids, BaseScreen _scr, GetTagsResult _callb)
        {
            m_IDs = _ids;
            m_scr = _scr;
            m_callback = _callb;
        }
        public void DoAction()
        {
            // Both context values are set before GetAllTags is called, so they are already in
            // place when the callback runs.
            m_scr.Context["popup_result_callback"] = GetType().Name;
            m_scr.Context["popup_parameter"] = m_IDs;
            m_scr.m_businessLogic.GetAllTags(TagCategory.Account, m_callback);
        }
        /// <summary>
        /// The setter ignores its value: the check state comes only from how many IDs are chosen.
        /// </summary>
        public bool Checked { get { return m_IDs.Count > 0; } set{} }

        public override string ToString()
        {
            // The count is appended before localization, so three IDs look up the key
            // "Accounts:3".
            if (m_IDs.Count == 0) return m_scr.GetLocalizedString("Accounts: any");
            else return m_scr.GetLocalizedString("Accounts:" + m_IDs.Count.ToString());
        }
    }
    class FilterItemCounterpartyList : IActionObjet, ICheckedObject
    {
        ArrayList m_IDs;
        BaseScreen m_scr;
        GetTagsResult m_callback;
        
        public FilterItemCounterpartyList(ArrayList _ids, BaseScreen _scr, GetTagsResult _callb)
        {
            m_IDs = _ids;
            m_scr = _scr;
            m_callback = _callb;
        }
        public void DoAction()
        {
            m_scr.Context["popup_result_callback"] = GetType().Name;
            m_scr.Context["popup_parameter"] = m_IDs;
            m_scr.m_businessLogic.GetAllTags(TagCategory.Counterparty, m_callback);
        }
        public bool Checked { get { return m_IDs.Count > 0; } set{} }

        /// <summary>
        /// A single ID equal to 4 gets its own "Payee: blank" label; the unboxing cast needs the
        /// IDs stored as boxed int.
        /// </summary>
        public override string ToString()
        {
            if (m_IDs.Count == 0) return m_scr.GetLocalizedString("Payees: any");
            else if (m_IDs.Count == 1 && (int)m_IDs[0] == 4) return m_scr.GetLocalizedString("Payee: blank");
            else return m_scr.GetLocalizedString("Payees:" + m_IDs.Count.ToString());
        }
    }
    class FilterItemCustomList : IActionObjet, ICheckedObject
    {
        ArrayList m_IDs;
        BaseScreen m_scr;
        GetTagsResult m_callback;

        public FilterItemCustomList(ArrayList _ids, BaseScreen _scr, GetTagsResult _callb)
        {
            m_IDs = _ids;
            m_scr = _scr;
            m_callback = _callb;
        }
        public void DoAction()
        {
            m_scr.Context["popup_result_callback"] = GetType().Name;
            m_scr.Context["popup_parameter"] = m_IDs;
            m_scr.m_businessLogic.GetAllTags(TagCategory.CustomTags, m_callback);
        }
        public bool Checked { get { return m_IDs.Count > 0; } set{} }

        /// <summary>
        /// A single ID equal to 5 gets "Tag: blank"; otherwise the count is appended to the key as
        /// in the other items.
        /// </summary>
        public override string ToString()
        {
            if (m_IDs.Count == 0) return m_scr.GetLocalizedString("Tags: any");
            else if (m_IDs.Count == 1 && (int)m_IDs[0] == 5) return m_scr.GetLocalizedString("Tag: blank");
            else return m_scr.GetLocalizedString("Tags:" + m_IDs.Count.ToString());
        }
    }
}
