using System;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// Represents a general Tag defined by user
	/// </summary>
	public sealed class Tag : ITagInternal, ITag, ICompactSerializable, IDObject
	{
		/// <summary>
		/// Constructs a new ITag instance
		/// </summary>
		public Tag()
		{}
		private int m_ID;
		/// <summary>
		/// ID of the object
		/// </summary>
		public int ID
		{
			get
			{
				return m_ID;
			}
		}

		/// <summary>
		/// Name of the Tag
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

		/// <summary>
		/// The parent is not serialized. The parent restores it after loading by calling SetParent
		/// on its children.
		/// </summary>
		private ITagInternal m_parent;
		private string m_Name = string.Empty;

		private Currency m_currency;

		/// <summary>
		/// children tags
		/// </summary>
		private TagCollection m_Tags;

		/// <summary>
		/// Indicates if the tag has income or expense role
		/// </summary>
		public Sign Sign
		{
			get
			{
				// Sign, Category, Root, ParentCount and HasParent all delegate upward, so a tag
				// needs a parent to answer them. The chain ends at a root tag.
				return Parent.Sign;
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
				return Parent.Category;
			}
		}

		/// <summary>
		/// Kind of tag
		/// </summary>
		public TagKind Kind
		{
			get
			{
				return m_kind;
			}
		}

		internal void SetKind(TagKind _kind)
		{
			m_kind = _kind;
		}

		TagKind m_kind = TagKind.User;

		/// <summary>
		/// Parent tag
		/// </summary>
		public ITag Parent
		{
			get
			{
				return m_parent;
			}
		}

		void ITagInternal.SetParent(ITagInternal _parent)
		{
			m_parent = _parent;
		}

		/// <summary>
		/// Root tag
		/// </summary>
		public ITag Root
		{
			get
			{
				return Parent.Root;
			}
		}

		/// <summary>
		/// Restores the ITag from a binary stream
		/// </summary>
		/// <param name="reader">binary stream</param>
		/// <param name="applicationVersion">version of application</param>
		public void Deserialize( CompactBinaryReader reader, int applicationVersion )
		{
			// The read order must mirror Serialize: ID, name, children (may be null), currency,
			// kind byte, beginning balance.
			m_ID = reader.ReadInt32();
			m_Name = reader.ReadString();
			m_Tags = reader.ReadObject() as TagCollection;
			m_currency = reader.ReadObject() as Currency;
			// The child links are set as soon as the children are read; the fields after them do
			// not affect the links.
			if (m_Tags != null)
				m_Tags.SetParent(this);
			// Kind is stored as a single byte, so TagKind values must stay within 0 to 255.
			m_kind = (TagKind)reader.ReadByte();
			m_beginningBalance = reader.ReadDecimal();
		}
		/// <summary>
		/// Stores this ITag into a binary writer
		/// </summary>
		/// <param name="writer">binary stream</param>
		public void Serialize( CompactBinaryWriter writer )
		{
			// The current balance and the Default flag are not written, so they start over after
			// loading.
			writer.Write(m_ID);
			writer.Write(m_Name);
			writer.WriteObject(m_Tags);
			writer.WriteObject(m_currency);
			writer.Write((byte)m_kind);
			writer.Write(m_beginningBalance);
		}

		/// <summary>
		/// Currency
		/// </summary>
		public Currency Currency
		{
			get
			{
				return m_currency;
			}
			set
			{
				m_currency = value;
			}
		}

		/// <summary>
		/// Number of parents
		/// </summary>
		public int ParentCount
		{
			get
			{
				// This is the depth below the root: a root returns 0, so a direct child of a root
				// returns 1.
				return Parent.ParentCount + 1;
			}
		}

		internal void GenerateID()
		{
			m_ID = IDServer.GenerateID();
		}
		/// <summary>
		/// check if the group has the given group as a parent
		/// </summary>
		/// <param name="_parent">supposedly parent group</param>
		/// <returns>check result</returns>
		public bool HasParent(ITag _parent)
		{
			// The recursion ends at a root, whose HasParent always returns false.
			return Parent.Equals(_parent) || Parent.HasParent(_parent);
		}

		/// <summary>
		/// Comparison with another object of the same type
		/// </summary>
		/// <param name="_obj">another object of the same type</param>
		/// <returns>result of comparison</returns>
		public override bool Equals(object _obj)
		{
			Tag another = _obj as Tag;
			// Identity is the ID alone, so a clone equals its original.
			return another != null && another.m_ID == m_ID;
		}

		/// <summary>
		/// Gets hash code
		/// </summary>
		/// <returns>hash code</returns>
		public override int GetHashCode()
		{
			return m_ID;
		}

		/// <summary>
		/// Gets beggining balance
		/// </summary>
		/// <returns>beginning balance</returns>
		public CurrencySum GetBeginningBalance()
		{
			return new CurrencySum(m_currency, m_beginningBalance);
		}

		/// <summary>
		/// factory method
		/// </summary>
		/// <returns>new tag</returns>
		internal static Tag CreateNew()
		{
			Tag ret = new Tag();
			return ret;
		}

		/// <summary>
		/// returns the name
		/// </summary>
		/// <returns>name</returns>
		public override string ToString()
		{
			return m_Name;
		}

		internal Tag Clone()
		{
			Tag ret = CreateNew();
			ret.m_ID = m_ID;
			ret.CopyFrom(this);

			return ret;
		}

		internal void CopyFrom(Tag _mold)
		{
			// References are shared, not deep-copied. The copy uses the same child collection and
			// parent as the mold, while Kind and Default are not copied.
			m_currency = _mold.m_currency;
			m_Name = _mold.m_Name;
			m_parent = _mold.m_parent;
			m_Tags = _mold.m_Tags;
			m_beginningBalance = _mold.m_beginningBalance;
		}

		/// <summary>
		/// Indicates if this is a default tag
		/// </summary>
		public bool Default
		{
			get
			{
				return m_default;
			}
		}

		/// <summary>
		/// Sets the default flag of the tag
		/// </summary>
		/// <param name="_default">flag</param>
		public void SetDefault(bool _default)
		{
			m_default = _default;
		}
		private bool m_default = false;

		bool ITagInternal.HasChild(ITag _child)
		{
			if (m_Tags == null)
				return false;
			// TagCollection.Contains compares by ID. When it misses, each child's subtree is
			// searched, so any descendant counts.
			if (m_Tags.Contains(_child))
				return true;
			for (int i=0;i<m_Tags.Count;i++)
				if (((ITagInternal)m_Tags[i]).HasChild(_child))
					return true;
			return false;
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
		/// <returns>balance</returns>
		public CurrencySum GetBalance()
		{
			// The currency may be null, and the sum wraps whatever is set.
			return new CurrencySum(m_currency, m_balance);
		}

		void ITagInternal.SetBalance(decimal _value)
		{
			m_balance = _value;
		}
		void ITagInternal.SetBeginningBalance(decimal _value)
		{
			m_beginningBalance = _value;
		}

		/// <summary>
		/// Beginning balance
		/// </summary>
		private decimal m_beginningBalance;
		/// <summary>
		/// Balance
		/// </summary>
		private decimal m_balance;

		void ITagInternal.Visit(ITagVisitor _visitor)
		{
			// This is a pre-order walk: the tag is visited before its descendants. Root tags skip
			// themselves.
			_visitor.Do(this);
			if (m_Tags != null)
			{
				for (int i=0;i<m_Tags.Count;i++)
					(m_Tags[i] as ITagInternal).Visit(_visitor);
			}
		}
	}
}
