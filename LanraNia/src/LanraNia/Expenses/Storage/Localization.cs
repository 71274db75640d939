/*
 * Looks up translated strings in a hashtable given at construction, returning the id itself when
 * no entry exists, and builds key groups from one table entry.
 */
using System;
using System.Collections;

namespace LanraNia.Expenses.Storage {
	/// <summary>
	/// Localization backed by a table of translated strings.
	/// </summary>
	public sealed class Localization:ILocalization {
		private System.Collections.Hashtable m_entries;

		public Localization(Hashtable _entries) {
			m_entries=_entries;
		}
        #region ILocalization Members

        public string GetString(string _id) {
            string s=(string)m_entries[_id];
            if (s==null) {
                return _id;
            }
            return s;
        }

        public string[] GetKeysAbc() {
            // Splitting on '~' gives one group per piece, so "ab~cd~e" gives three groups.
            return ((string)m_entries["_keyboard"]).Split('~');
        }

        #endregion
    }
}
