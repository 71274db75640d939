/*
 * Defines the nodes of a tag tree. A Tag holds its own name, currency, balances and child
 * collection. It gets Sign, Category, Root and ParentCount by asking its parent, so these calls
 * walk upward until they reach an AccountRootTag, which answers with fixed values. Parent links
 * are not serialized; each node's Deserialize restores its children's links through
 * TagCollection.SetParent after the children have been read. Visit walks the tree depth first,
 * each node before its children. The beginning balance is serialized; the current balance is set
 * from outside and not stored.
 */
using System;

using CompactSerialization;

namespace   LanraNia.Expenses.Core
{
    #region Tag

    public sealed class Tag: ITagInternal, ITag, ICompactSerializable, IDObject
    {
        // STORAGE 
        private int m_ID;
        private string m_Name = string.Empty;
        /// <summary>
        /// Assigned only through ITagInternal.SetParent. While it is null, Sign, Category, Root,
        /// ParentCount and HasParent throw NullReferenceException.
        /// </summary>
        private ITagInternal m_parent;
        internal TagKind m_kind = TagKind.User;
        private Currency m_currency;
        /// <summary>
        /// Null when the tag has no children; ChildCount, HasChild and Visit check for that.
        /// </summary>
        private TagCollection m_Tags;
        private decimal m_beginningBalance;
        /// <summary>
        /// Not serialized; only ITagInternal.SetBalance writes it.
        /// </summary>
        private decimal m_balance;

        // PUBLIC
        public Tag()
        {
        }

        public int ID
        {
            get { return m_ID; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public Sign Sign
        {
            // Comes from the nearest ancestor; an AccountRootTag returns Plus.
            get { return Parent.Sign; }
        }

        TagCollection ITagInternal.Tags
        {
            get { return m_Tags; }
            set { m_Tags = value; }
        }

        public TagCategory Category
        {
            get { return Parent.Category; }
        }

        public TagKind Kind
        {
            get { return m_kind; }
        }

        internal void SetKind(TagKind _kind)
        {
            m_kind = _kind;
        }

        public ITag Parent
        {
            get { return m_parent; }
        }
        void ITagInternal.SetParent(ITagInternal _parent)
        {
            m_parent = _parent;
        }

        public ITag Root
        {
            get { return Parent.Root; }
        }

        public Currency Currency
        {
            get { return m_currency; }
            set { m_currency = value; }
        }

        public int ParentCount
        {
            // Example: a tag directly under the root gives 0 + 1 = 1, and its child gives 2.
            get { return Parent.ParentCount + 1; }
        }

        public bool HasParent(ITag _parent)
        {
            // Recurses up to the root, whose HasParent returns false. Equals compares Tags by ID
            // and roots by type alone.
            return (Parent.Equals(_parent) || Parent.HasParent(_parent));
        }

        public CurrencySum GetBeginningBalance()
        {
            // Pairs the tag's currency, which may be null, with the stored beginning balance.
            return new CurrencySum(m_currency, m_beginningBalance);
        }

        bool m_default = false;
        public bool Default
        {
            get { return m_default; }
        }

        public void SetDefault(bool _default)
        {
            m_default = _default;
        }

        /// <summary>
        /// Searches all descendants depth first; Contains uses Equals, so a Tag matches by ID.
        /// </summary>
        bool ITagInternal.HasChild(ITag _child)
        {
            if (m_Tags == null)
            {
                return false;
            }

            if (m_Tags.Contains(_child))
            {
                return true;
            }

            for (int i=0; i<m_Tags.Count; ++i)
            {
                if (((ITagInternal) m_Tags[i]).HasChild(_child))
                {
                    return true;
                }
            }

            return false;
        }

        public int ChildCount
        {
            get
            {
                if (m_Tags != null)
                {
                    return m_Tags.Count;
                }
                return 0;
            }
        }

        public CurrencySum GetBalance()
        {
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
       void ITagInternal.Visit(ITagVisitor _visitor)
        {
            // The visitor sees this node before any of its children.
            _visitor.Do(this);
           if (m_Tags != null)
           {
                for (int i = 0; i < m_Tags.Count; ++i)
                {
                    (m_Tags[i] as ITagInternal).Visit(_visitor);
                }
            }
        }

        #region ICompactSerializable Members

        public void Deserialize(CompactSerialization.IO.CompactBinaryReader reader, int applicationVersion)
        {
            m_ID = reader.ReadInt32();
            m_Name = reader.ReadString();
            // The "as" casts yield null for a missing or foreign object instead of throwing, which
            // the null check below relies on.
            m_Tags = reader.ReadObject() as TagCollection;
            m_currency = reader.ReadObject() as Currency;

            if (m_Tags != null)
            {
                // The nested read has already deserialized every child, so their parent links can
                // only be set now, pointing to this tag.
                m_Tags.SetParent(this);
            }
            // Kind and beginning balance come after the nested objects; this order must match
            // Serialize exactly.
            m_kind = (TagKind) reader.ReadByte();
            m_beginningBalance = reader.ReadDecimal();
        }

        /// <summary>
        /// Parent, current balance and default flag are not written; parent links are rebuilt on
        /// load.
        /// </summary>
        public void Serialize(CompactSerialization.IO.CompactBinaryWriter writer)
        {
            writer.Write(m_ID);
            writer.Write(m_Name);
            writer.WriteObject(m_Tags);
            writer.WriteObject(m_currency);
            writer.Write((byte) m_kind);
            writer.Write(m_beginningBalance);
        }

        #endregion

        internal void GenerateID()
        {
            m_ID = IDServer.GenerateID();
        }

        // Object members
        public override bool Equals(object _obj)
        {
            Tag obj = _obj as Tag;

            return ((obj != null) &&
                (obj.m_ID == m_ID));
        }

        public override int GetHashCode()
        {
            return m_ID;
        }

        internal static Tag CreateNew()
        {
            return new Tag();
        }

        public override string ToString()
        {
            return m_Name;
        }

        internal Tag Clone()
        {
            Tag result = CreateNew();

            // The ID is set first because CopyFrom does not copy it, which keeps the clone equal
            // to its source.
            result.m_ID = m_ID;
            result.CopyFrom(this);
            return result;
        }

        internal void CopyFrom(Tag _mold)
        {
            m_currency = _mold.m_currency;
            m_Name = _mold.m_Name;
            m_parent = _mold.m_parent;
            // The child collection is shared, not copied, so changes to it through either tag are
            // seen by both.
            m_Tags = _mold.m_Tags;
            m_beginningBalance = _mold.m_beginningBalance;
        }

   }

    #endregion

    #region AccountRootTag

    /// <summary>
    /// Fixed root of the account tree. It reports ID 1, sign Plus, category Account and kind Root,
    /// and has no parent, currency or balances. Its only stored state is a name and the top-level
    /// children.
    /// </summary>
    public sealed class AccountRootTag : ITagInternal, ITag, ICompactSerializable, IDObject
    {
        // STORAGE 
        string m_Name;
        TagCollection m_Tags;

        public AccountRootTag()
        {
        }


        #region ITag Members

        public int ID
        {
            // A constant, so every root instance has the same ID and hash.
            get { return 1; }
        }

        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public Sign Sign
        {
            get { return Sign.Plus; }
        }

        TagCollection ITagInternal.Tags
        {
            get { return m_Tags; }
            set { m_Tags = value; }
        }

        public TagCategory Category
        {
            get { return TagCategory.Account; }
        }

        public TagKind Kind
        {
            get { return TagKind.Root; }
        }

        public ITag Parent
        {
            get { return null; }
        }
        void ITagInternal.SetParent(ITagInternal _parent)
        {
            // root should not have parent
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

        bool ITagInternal.HasChild(ITag _child)
        {
            // Returns true for any argument without searching, so the root counts every tag as its
            // descendant.
            return true;
        }

        public int ChildCount
        {
            get
            {
                if (m_Tags != null)
                {
                    return m_Tags.Count;
                }
                return 0;
            }
        }
        public CurrencySum GetBalance()
        {
            // Returns null rather than a sum, so callers must check before use.
            return null;
        }
        public CurrencySum GetBeginningBalance()
        {
            return null;
        }
        public bool Default
        {
            get { return false; }
        }

        public void SetDefault(bool _default)
        {
        }

        void ITagInternal.SetBalance(decimal _value)
        {
            // does nothing
        }
        void ITagInternal.SetBeginningBalance(decimal _value)
        {
            //do nothing
        }
        void ITagInternal.Visit(ITagVisitor _visitor)
        {
            // Visits only the subtree; the root itself is never passed to the visitor.
            if (m_Tags != null)
            {
                for (int i = 0; i < m_Tags.Count; ++i)
                {
                    (m_Tags[i] as ITagInternal).Visit(_visitor);
                }
            }
        }

     public Currency Currency
        {
            get { return null; }
            // Assignments are discarded.
            set { }
        }

        #endregion

        #region ICompactSerializable Members

        public void Deserialize(CompactSerialization.IO.CompactBinaryReader reader, int applicationVersion)
        {
            m_Name = reader.ReadString();
            m_Tags = (TagCollection)reader.ReadObject();

            // Unlike Tag, this expects a child collection; a null one would make SetParent throw.
            m_Tags.SetParent(this);
        }

        public void Serialize(CompactSerialization.IO.CompactBinaryWriter writer)
        {
            writer.Write(m_Name);
            writer.WriteObject(m_Tags);
        }

        #endregion

        // Object members
        public override bool Equals(object obj)
        {
            // Any two AccountRootTag instances are equal, matching the constant ID.
            return (obj is AccountRootTag);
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

    #endregion
}
