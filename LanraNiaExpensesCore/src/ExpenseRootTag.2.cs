using System;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// Represents the root expense tag
	/// </summary>
	public sealed class ExpenseRootTag : ITagInternal, ITag, ICompactSerializable, IDObject
	{
		/// <summary>
		/// Constructs a new root expense ITag instance
		/// </summary>
		public ExpenseRootTag()
		{}
		/// <summary>
		/// ID of the object
		/// </summary>
		public int ID
		{
			get
			{
				// The ID is fixed at 2, apart from EMPTY_ID 0 and the account root's 1, and is
				// never serialized.
				return 2;
			}
		}

		/// <summary>
		/// name of the tag
		/// </summary>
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

		private string m_Name;

		private TagCollection m_Tags;

		/// <summary>
		/// Indicates if the tag has income or expense role
		/// </summary>
		public Sign Sign
		{
			get
			{
				// Every tag below this root inherits Sign Minus and Category Expense through its
				// Parent chain.
				return Sign.Minus;
			}
		}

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

		/// <summary>
		/// Indicates if the tag has income or expense role
		/// </summary>
		public TagCategory Category
		{
			get
			{
				return TagCategory.Expense;
			}
		}

		/// <summary>
		/// Kind of tag
		/// </summary>
		public TagKind Kind
		{
			get
			{
				return TagKind.Root;
			}
		}

		/// <summary>
		/// Parent tag
		/// </summary>
		public ITag Parent
		{
			get
			{
				// The null parent, Root returning itself and ParentCount 0 end the upward
				// recursion in Tag's members.
				return null;
			}
		}

		/// <summary>
		/// A root never has a parent, so this is ignored.
		/// </summary>
		void ITagInternal.SetParent(ITagInternal _parent)
		{}

		/// <summary>
		/// Root tag
		/// </summary>
		public ITag Root
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Number of parents
		/// </summary>
		public int ParentCount
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// check if the group has the given group as a parent
		/// </summary>
		/// <param name="_parent">supposedly parent group</param>
		/// <returns>check result</returns>
		public bool HasParent(ITag _parent)
		{
			return false;
		}

		bool ITagInternal.HasChild(ITag _child)
		{
			// This returns true for any argument, whether or not that tag is under this root.
			return true;
		}

		/// <summary>
		/// Indicates if this is a default tag
		/// </summary>
		public bool Default
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Sets the default flag of the tag
		/// </summary>
		/// <param name="_default">flag</param>
		public void SetDefault(bool _default)
		{}

		/// <summary>
		/// number of child tags
		/// </summary>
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
		/// Only the descendants are visited, never the root itself.
		/// </summary>
		void ITagInternal.Visit(ITagVisitor _visitor)
		{
			if (m_Tags != null)
			{
				for (int i=0;i<m_Tags.Count;i++)
					(m_Tags[i] as ITagInternal).Visit(_visitor);
			}
		}

		/// <summary>
		/// Currency
		/// </summary>
		public Currency Currency
		{
			get
			{
				return null;
			}
			// Assignments are ignored, and Currency always reads null.
			set
			{}
		}

		/// <summary>
		/// Gets balance
		/// </summary>
		/// <returns>always null</returns>
		public CurrencySum GetBalance()
		{
			// Callers must handle null, because the root holds no balance.
			return null;
		}

		/// <summary>
		/// Gets the beginning balance
		/// </summary>
		/// <returns>always null</returns>
		public CurrencySum GetBeginningBalance()
		{
			return null;
		}

		void ITagInternal.SetBalance(decimal _value)
		{}
		void ITagInternal.SetBeginningBalance(decimal _value)
		{}

		/// <summary>
		/// Restores the ITag from a binary stream
		/// </summary>
		/// <param name="reader">binary stream</param>
		/// <param name="applicationVersion">version of application</param>
		public void Deserialize( CompactBinaryReader reader, int applicationVersion )
		{
			// The read order must mirror Serialize: name, then children, with no ID.
			m_Name = reader.ReadString();
			m_Tags = (TagCollection)reader.ReadObject();
			// There is no null check here, so the stream must hold a child collection, even an
			// empty one.
			m_Tags.SetParent(this);
		}
		/// <summary>
		/// Stores this ITag into a binary writer
		/// </summary>
		/// <param name="writer">binary stream</param>
		public void Serialize( CompactBinaryWriter writer )
		{
			writer.Write(m_Name);
			writer.WriteObject(m_Tags);
		}

		/// <summary>
		/// Comparison with another object of the same type
		/// </summary>
		/// <param name="obj">another object of the same type</param>
		/// <returns>result of comparison</returns>
		public override bool Equals(object obj)
		{
			// Every ExpenseRootTag is equal, consistent with the fixed hash code 2.
			return obj is ExpenseRootTag;
		}

		/// <summary>
		/// Gets hash code
		/// </summary>
		/// <returns>hash code</returns>
		public override int GetHashCode()
		{
			return 2;
		}

		/// <summary>
		/// returns the name
		/// </summary>
		/// <returns>name</returns>
		public override string ToString()
		{
			return m_Name;
		}
	}
}
