/*
 * Wraps an ArrayList as a list of IControl children. Add and Remove are internal, while Count and
 * the indexer are public.
 */
using System.Collections;

namespace LanraNia.Expenses.GUIEngine
{
	public sealed class IControlCollection
	{
		private ArrayList m_Entries = new ArrayList();
		public IControlCollection()
		{

		}
		internal void Add(IControl _curr)
		{
			m_Entries.Add(_curr);
		}
		internal void Remove(IControl _curr)
		{
			// ArrayList.Remove drops only the first matching entry and does nothing if the control
			// is absent.
			m_Entries.Remove(_curr);
		}
		public int Count
		{
			get { return m_Entries.Count; }
		}
		public IControl this[int index]
		{
			get { return (IControl)m_Entries[index]; }
			set { m_Entries[index] = value; }
		}
	}
}
