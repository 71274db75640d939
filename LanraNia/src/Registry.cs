/*
 * Holds one process-wide, untyped key-value table shared through a static field.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using LanraNia.Expenses.Storage;

internal class Registry
{
    static internal Hashtable entries;
}
