/*
 * Supplies an ILocalization that does no translating: each string lookup hands back its own id,
 * and the key groups come from a fixed built-in list. It answers the same two calls as the
 * table-backed Localization, so either one can be passed wherever an ILocalization is expected.
 */
namespace LanraNia.Expenses.Storage {
    /// <summary>
    /// Fallback localization that returns the ids themselves.
    /// </summary>
    public sealed class DefaultLocalization:ILocalization {
        #region ILocalization Members

        public DefaultLocalization() {
        }

        /// <summary>
        /// Returns the id unchanged, so any text shown through this class is the raw id itself; a
        /// null id gives null back, because no table lookup is made that could fail.
        /// </summary>
        public string GetString(string _id) {
            return _id;
        }

        public string[] GetKeysAbc() {
            // A new array is built on each call, so a caller may change the one it gets without
            // affecting later calls. The 80 groups come in fixed blocks: 20 lower-case groups, the
            // same 20 in upper case, the digits 1 to 9 then 0, 22 punctuation marks and 8
            // accented-letter groups. A single space fills the 16th slot of both letter blocks and
            // also appears once among the punctuation and once among the accented groups, so each
            // block has its own space entry.
            return new string[] {
                                    "ab",
                                    "cd",
                                    "e",
                                    "fg",
                                    "h",
                                    "i",
                                    "jk",
                                    "l",
                                    "m",
                                    "n",
                                    "o",
                                    "pq",
                                    "r",
                                    "s",
                                    "t",
                                    " ",
                                    "u",
                                    "v",
                                    "wx",
                                    "yz",
                                    "AB",
                                    "CD",
                                    "E",
                                    "FG",
                                    "H",
                                    "I",
                                    "JK",
                                    "L",
                                    "M",
                                    "N",
                                    "O",
                                    "PQ",
                                    "R",
                                    "S",
                                    "T",
                                    " ",
                                    "U",
                                    "V",
                                    "WX",
                                    "YZ",
                                    "1",
                                    "2",
                                    "3",
                                    "4",
                                    "5",
                                    "6",
                                    "7",
                                    "8",
                                    "9",
                                    "0",
                                    "(",
                                    ")",
                                    ",",
                                    ".",
                                    "&",
                                    " ",
                                    "@",
                                    "!",
                                    "?",
                                    "-",
                                    "\\",
                                    ":",
                                    ";",
                                    "#",
                                    "%",
                                    "/",
                                    "*",
                                    "+",
                                    "<",
                                    ">",
                                    "'",
                                    "=",
                                    "àáä",
                                    "èé",
                                    "ç",
                                    " ",
                                    "òó",
                                    "ùúü",
                                    "æ",
                                    "ø",
                                };
        }

        #endregion
    }
}
