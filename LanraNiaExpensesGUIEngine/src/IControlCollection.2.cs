/*
 * Ordered list of controls backed by an ArrayList. Only code in the same assembly can add or
 * remove entries, while the public indexer lets any caller read or replace one.
 */
namespace LanraNia.Expenses.GUIEngine
{
	using System.Collections;

	/// <summary>
	/// Summary description for IControlCollection.
	/// </summary>
	public sealed class IControlCollection
	{
		#region ctor IControlCollection
		public IControlCollection()
		{
		}
		#endregion

		#region internal Add
		internal void Add(IControl _curr)
		{
			m_Entries.Add(_curr);
		}
		#endregion

		#region internal Remove
		/// <summary>
		/// ArrayList.Remove drops the first equal entry and does nothing if there is none.
		/// </summary>
		internal void Remove(IControl _curr)
		{
			m_Entries.Remove(_curr);
		}
		#endregion

		#region Count
		public int Count
		{
			get {return m_Entries.Count;}
		}
		#endregion

		#region this
		public IControl this[int param]
		{
			get {return (IControl)m_Entries[param];}
			set {m_Entries[param] = value; }
		}
		#endregion

		#region members
		private ArrayList m_Entries = new ArrayList();
		#endregion

	}
}
