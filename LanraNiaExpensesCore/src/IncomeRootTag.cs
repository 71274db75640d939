/*
 * Root node of the income category, with a name, a child TagCollection and no parent. Visitors
 * pass through to its children, and serialization writes the name, then the children. Sign is
 * Plus, and currency, balance and default members return constants or drop their input, so only
 * child tags carry amounts.
 */
using CompactSerialization.IO;
using CompactSerialization;

namespace LanraNia.Expenses.Core
{
	public sealed class IncomeRootTag : ITagInternal
	{
		public IncomeRootTag()
		{
		}
		
		#region IDObject
		/// <summary>
		/// Fixed ID, matched by GetHashCode, so every instance has the same identity.
		/// </summary>
		public int ID 
		{
			get { return 3; }
		}
		#endregion
		#region ITag Members
		
		public string Name
		{
			get
			{
				return m_Name;
			}
			set
			{
				m_Name = value;
			}
		}

		public Sign Sign
		{
			get
			{
				return Sign.Plus;
			}
		}
		#endregion

		#region ITagInternal Members

		/// <summary>
		/// Assigning a collection here skips the SetParent call that Deserialize makes.
		/// </summary>
		TagCollection ITagInternal.Tags
		{
			get
			{
				return m_Tags;
			}
			set
			{
				m_Tags = value;
			}
		}

		#endregion

		#region ITag Members

		public Core.TagCategory Category
		{
			get
			{
				return TagCategory.Income;
			}
		}

		public Core.TagKind Kind
		{
			get
			{
				return TagKind.Root;
			}
		}

		public ITag Parent
		{
			get
			{
				return null;
			}
		}

		void ITagInternal.SetParent(ITagInternal _parent)
		{
		}

		public ITag Root
		{
			get
			{
				return this;
			}
		}

		public int ParentCount
		{
			get
			{
				return 0;
			}
		}

		public bool HasParent(ITag _parent)
		{
			return false;
		}

		/// <summary>
		/// True whatever tag is passed, including ones outside m_Tags.
		/// </summary>
		bool ITagInternal.HasChild(ITag _child)
		{
			return true;
		}
		#endregion

		#region ITag Members

		public bool Default
		{
			// assuming only 1 tag is in default state so we can't tell for sure
			// if this tag is the default one or not
			get	{ return false;	}
		}

		public void SetDefault(bool _default)
		{}
		#endregion

		#region ITag Members

		/// <summary>
		/// Counts 0 if no collection is present.
		/// </summary>
		public int ChildCount
		{
			get 
			{
				if (m_Tags != null)
					return m_Tags.Count;
				else 
					return 0;
			}
		}

		#endregion

		#region ITagInternal Members

		/// <summary>
		/// The children are visited; this root itself is not. Each child must implement
		/// ITagInternal, or InvalidCastException is thrown.
		/// </summary>
		void ITagInternal.Visit(ITagVisitor _visitor)
		{
			if (m_Tags != null)
				for(int i = 0; i < m_Tags.Count; ++i)
					((ITagInternal)m_Tags[i]).Visit(_visitor);
		}

		#endregion

		#region ITag Members

		public Currency Currency
		{
			// no currency for root tag
			get	{ return null; }
			set{}
		}

		#endregion

		#region ITag Members

		/// <summary>
		/// Null is returned in place of a sum; callers need a null check.
		/// </summary>
		public CurrencySum GetBalance()
		{
			return null;
		}

		public CurrencySum GetBeginningBalance()
		{
			return null;
		}

		#endregion

		#region ITagInternal Members

		void ITagInternal.SetBalance(decimal _value)
		{}
		
		void ITagInternal.SetBeginningBalance(decimal _value)
		{}
		#endregion

		#region ICompactSerializable Members

		/// <summary>
		/// The read order must match Serialize: the name, then the collection. The collection is
		/// then given this tag through SetParent.
		/// </summary>
		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			m_Name = reader.ReadString();
			m_Tags = (TagCollection)reader.ReadObject();
			m_Tags.SetParent(this);
		}

		public void Serialize(CompactBinaryWriter writer)
		{
			writer.Write( m_Name );
			writer.WriteObject( m_Tags );
		}
		#endregion
		#region Private
		private string m_Name;
		private TagCollection m_Tags;
		#endregion

		#region Overrided
		/// <summary>
		/// Any IncomeRootTag is equal to any other, as the constant hash code implies.
		/// </summary>
		public override bool Equals(object obj)
		{
			return (obj is IncomeRootTag);
		}

		public override int GetHashCode()
		{
			return 3;
		}

		public override string ToString()
		{
			return m_Name;
		}
		#endregion
	}
}
