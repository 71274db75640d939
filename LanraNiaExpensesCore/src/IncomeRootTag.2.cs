using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// Root tag of Income tag tree.
	/// </summary>
	public sealed class IncomeRootTag : ITagInternal, ICompactSerializable, IDObject
	{
		/// <summary>
		/// Single root of the Income tree. It has no parent, currency or balance, and the setters
		/// for these ignore their input.
		/// </summary>
		private string m_Name;

		TagCollection m_Tags;

		public IncomeRootTag()
		{
		}

		#region IDObject Members

		/// <summary>
		/// ID
		/// </summary>
		public int ID
		{
			// Fixed ID shared by every instance; it is also the hash code.
			get { return 3; }
		}

		#endregion

		#region ITag Members

		/// <summary>
		/// Tag name.
		/// </summary>
		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		/// <summary>
		/// Align with his parents.
		/// </summary>
		public Sign Sign
		{
			get
			{
				return Sign.Plus;
			}
		}
		#endregion

		#region ITagInternal Members
		TagCollection ITagInternal.Tags
		{
			get { return m_Tags; }
			set { m_Tags = value; }
		}
		#endregion

		#region ITag Members

		public TagCategory Category
		{
			get { return TagCategory.Income; }
		}

		public TagKind Kind
		{
			get { return TagKind.Root; }
		}

		public ITag Parent
		{
			get { return null; }
		}

		/// <summary>
		/// A root never takes a parent, so the call is ignored.
		/// </summary>
		void ITagInternal.SetParent(ITagInternal _parent)
		{
		}

		public ITag Root
		{
			get { return this; }
		}

		public int ParentCount
		{
			get { return 0; }
		}

		public bool HasParent(ITag _parent)
		{
			return false;
		}

		/// <summary>
		/// Any tag counts as a child of the root.
		/// </summary>
		bool ITagInternal.HasChild(ITag _child)
		{
			return true;
		}

		public bool Default
		{
			get { return false; }
		}

		public void SetDefault(bool _default)
		{
		}

		public int ChildCount
		{
			get
			{
				if (m_Tags != null)
					return m_Tags.Count;
				return 0;
			}
		}

		/// <summary>
		/// Only the children are visited; the root itself is never passed to the visitor.
		/// </summary>
		void ITagInternal.Visit(ITagVisitor _visitor)
		{
			if (m_Tags != null)
			{
				for (int i = 0; i < m_Tags.Count; i++)
					((ITagInternal) m_Tags[i]).Visit(_visitor);
			}
		}

		public Currency Currency
		{
			get { return null; }
			set { }
		}

		public CurrencySum GetBalance()
		{
			return null;
		}

		public CurrencySum GetBeginningBalance()
		{
			return null;
		}

		void ITagInternal.SetBalance(decimal _value)
		{
		}

		void ITagInternal.SetBeginningBalance(decimal _value)
		{
		}
		#endregion

		#region ICompactSerializable Members

		/// <summary>
		/// Fields are read in the order Serialize writes them. Parent links are not stored, so the
		/// children are reattached to this root after reading.
		/// </summary>
		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			m_Name = reader.ReadString();
			m_Tags = (TagCollection) reader.ReadObject();
			m_Tags.SetParent(this);
		}

		public void Serialize(CompactBinaryWriter writer)
		{
			writer.Write(m_Name);
			writer.WriteObject(m_Tags);
		}

		#endregion

		/// <summary>
		/// Equality is by type alone, so any two instances are equal, which matches the shared hash
		/// code.
		/// </summary>
		public override bool Equals(object obj)
		{
			return (obj is IncomeRootTag);
		}

		public override int GetHashCode()
		{
			return ID;
		}

		public override string ToString()
		{
			return m_Name;
		}

	}
}
