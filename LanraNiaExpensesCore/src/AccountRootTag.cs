using System;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// Represents the root account tag
	/// </summary>
	public sealed class AccountRootTag : ITagInternal, ITag, ICompactSerializable, IDObject
	{
		/// <summary>
		/// Constructs a new root account ITag instance
		/// </summary>
		public AccountRootTag()
		{}
		/// <summary>
		/// ID of the object
		/// </summary>
		public int ID
		{
			get
			{
				// The ID is fixed at 1, apart from EMPTY_ID 0 and the expense root's 2, and is
				// never serialized.
				return 1;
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
				// Every tag below this root inherits Sign Plus and Category Account through its
				// Parent chain.
				return Sign.Plus;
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
		/// Indicates if the tag has account or income or expense role
		/// </summary>
		public TagCategory Category
		{
			get
			{
				return TagCategory.Account;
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
			// This returns true for any argument without searching the tree.
			return true;
		}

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
		/// Gets balance
		/// </summary>
		/// <returns>always null</returns>
		public CurrencySum GetBalance()
		{
			// Callers must handle null, because a root holds no balance and no currency.
			return null;
		}

		/// <summary>
		/// Gets beginning balance
		/// </summary>
		/// <returns>always null</returns>
		public CurrencySum GetBeginningBalance()
		{
			return null;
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

		void ITagInternal.SetBalance(decimal _value)
		{}
		void ITagInternal.SetBeginningBalance(decimal _value)
		{}

		/// <summary>
		/// Only the descendants are visited, never the root itself, so a collecting visitor gets no
		/// root entry.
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
		/// Restores the ITag from a binary stream
		/// </summary>
		/// <param name="reader">binary stream</param>
		/// <param name="applicationVersion">version of application</param>
		public void Deserialize( CompactBinaryReader reader, int applicationVersion )
		{
			// The read order must mirror Serialize: name, then children. There is no ID, since it
			// is fixed.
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
			// Every AccountRootTag is equal, consistent with the fixed hash code 1; only one is
			// expected per tree.
			return obj is AccountRootTag;
		}

		/// <summary>
		/// Gets hash code
		/// </summary>
		/// <returns>hash code</returns>
		public override int GetHashCode()
		{
			return 1;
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
