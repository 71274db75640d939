/*
 * An ordered list of tags that serves both as a node's child list and as a visitor that collects
 * every tag a Visit walk hands it, in visit order. AddSorted inserts by name. Clone copies the
 * list shallowly, so the tag objects stay shared. The list exists only after CreateNew or
 * Deserialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using CompactSerialization;

namespace   LanraNia.Expenses.Core
{
    public sealed class TagCollection: ICompactSerializable, ITagVisitor
    {
        private ArrayList m_Tags;

        // CONSTRUCTOR
        public TagCollection()
        {
        }

        internal void SetParent(ITag _parent)
        {
            // Casts both each entry and the new parent to ITagInternal, so a parent of another
            // ITag type throws InvalidCastException.
            for (int i=0; i<m_Tags.Count; ++i)
            {
                ((ITagInternal) m_Tags[i]).SetParent((ITagInternal) _parent);
            }
        }

        internal void Add(ITag _tag)
        {
            m_Tags.Add(_tag);
        }

        public ITag this[int i]
        {
            get { return (ITag)m_Tags[i]; }
        }

        public int Count
        {
            get { return m_Tags.Count; }
        }
        internal void Set(int i, ITag _value)
        {
            m_Tags[i] = _value;
        }

        internal void AddRange(TagCollection _value)
        {
            // Appends the other collection's entries in their order; the tag objects themselves
            // are shared.
            m_Tags.AddRange(_value.m_Tags);
        }

        internal void Clear()
        {
            m_Tags.Clear();
        }

        #region ICompactSerializable Members

        public void Deserialize(CompactSerialization.IO.CompactBinaryReader reader, int applicationVersion)
        {
            m_Tags = (ArrayList) reader.ReadObject();
        }

        public void Serialize(CompactSerialization.IO.CompactBinaryWriter writer)
        {
            writer.WriteObject(m_Tags);
        }

        #endregion

        internal static TagCollection CreateNew()
        {
            TagCollection result = new TagCollection();

            result.m_Tags = new ArrayList();

            return result;
         }

       internal void Remove(ITag _tag)
        {
            m_Tags.Remove(_tag);
         }

        //*****************************************
        // ARRAY LIST ACCESS

        public System.Collections.ArrayList AsArray { get { return m_Tags; } }

        //*****************************************
        // ITagVisitor

        void ITagVisitor.Do(ITagInternal _tag)
        {
            // Passing an empty collection to a node's Visit therefore flattens that subtree into
            // this list, parents before children.
            Add(_tag);
        }

        internal void AddSorted(ITagInternal _tag)
        {
            if (m_Tags.Count == 0)
            {
                // add the only element in
                Add(_tag);
                return;
            }
            for (int i=0; i<m_Tags.Count; ++i)
            {
                // Inserts before the first larger name, and an equal name goes after existing
                // ones. Example: for [Food, Rent], adding "Gas" stops at Rent and gives [Food,
                // Gas, Rent]. The string comparison is culture-sensitive.
                if (_tag.Name.CompareTo(this[i].Name) < 0)
                {
                    m_Tags.Insert(i, _tag);
                    return;
                }
            }
            // nothing...just add
            Add(_tag);
        }

        internal TagCollection Clone()
        {
            TagCollection result = CreateNew();
            // ArrayList.Clone makes a new list holding the same tag objects.
            result.m_Tags = (ArrayList)m_Tags.Clone();
            return result;
        }

        public bool Contains(ITag _tag)
        {
            // ArrayList.Contains uses Equals, so Tags match by ID and any AccountRootTag matches
            // any other.
            return m_Tags.Contains(_tag);
        }

    }
}
