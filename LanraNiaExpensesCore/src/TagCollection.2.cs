using System;
using System.Collections;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// Collection of ITags
	/// </summary>
	public sealed class TagCollection : ICompactSerializable, ITagVisitor
	{
		/// <summary>
		/// This stays null after the default constructor. Only CreateNew, Clone or Deserialize
		/// assign it, so build instances through those.
		/// </summary>
		private ArrayList m_Tags;

		/// <summary>
		/// default constructor
		/// </summary>
		public TagCollection()
		{}

		/// <summary>
		/// The children are stored without a parent link, so a parent calls this after
		/// deserializing to point each direct child back at itself. Every child must implement
		/// ITagInternal.
		/// </summary>
		internal void SetParent(ITag _parent)
		{
			for (int i = 0; i < m_Tags.Count; ++i)
			{
				((ITagInternal)m_Tags[i]).SetParent((ITagInternal)_parent);
			}
		}

		internal void Add(ITag _tag)
		{
			m_Tags.Add(_tag);
		}

		/// <summary>
		/// gets the child tag at specfied c_index
		/// </summary>
		/// <param name="i">c_index of child tag</param>
		/// <returns>child object at c_index i</returns>
		public ITag this[int i]
		{
			get
			{
				return (ITag)m_Tags[i];
			}
		}

		/// <summary>
		/// Gets the number of chile tags
		/// </summary>
		public int Count
		{
			get
			{
				return m_Tags.Count;
			}
		}

		internal void Set(int i, ITag _value)
		{
			m_Tags[i] = _value;
		}

		/// <summary>
		/// adds a range of tags
		/// </summary>
		internal void AddRange(TagCollection _value)
		{
			// This copies references, not tags, so both collections then hold the same tag
			// objects.
			m_Tags.AddRange(_value.m_Tags);
		}

		internal void Clear()
		{
			m_Tags.Clear();
		}

		#region ICompactSerializable Members

		/// <summary>
		/// Deserializes from a stream of bytes
		/// </summary>
		/// <param name="reader">stream where to read the Tag from</param>
		/// <param name="applicationVersion">version of the serializing
		/// entity</param>
		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			// This replaces the whole list with the stored one. No parent links are set here; the
			// owning tag does that afterwards.
			m_Tags = (ArrayList)reader.ReadObject();
		}
		/// <summary>
		/// Serializes into a stream of bytes
		/// </summary>
		/// <param name="writer">stream in which to serialize the object</param>
		public void Serialize(CompactBinaryWriter writer)
		{
			writer.WriteObject(m_Tags);
		}
		#endregion

		internal static TagCollection CreateNew()
		{
			TagCollection c = new TagCollection();
			c.m_Tags = new ArrayList();
			return c;
		}
		internal void Remove(ITag _tag)
		{
			m_Tags.Remove(_tag);
		}

		/// <summary>
		/// converts the TagCollection to an ArrayList
		/// </summary>
		public ArrayList AsArray
		{
			get
			{
				// This is the live list, not a copy. Inserting through it bypasses the name order
				// that AddSorted keeps.
				return m_Tags;
			}
		}



		#region ITagVisitor Members

		/// <summary>
		/// As a visitor, this collection gathers every visited tag in visit order, flattening a
		/// subtree into one list.
		/// </summary>
		void ITagVisitor.Do(ITagInternal _tag)
		{
			Add(_tag);
		}

		#endregion

		/// <summary>
		/// The tag goes before the first entry whose Name sorts after it, so equal names land after
		/// existing ones. The result stays ordered only if the list already was.
		/// </summary>
		internal void AddSorted(ITagInternal _tag)
		{
			if (m_Tags.Count == 0)
			{
				Add(_tag);
			}
			else
			{
				for (int i = 0; i < m_Tags.Count; ++i)
				{
					// CompareTo on strings is culture-sensitive, so the order follows the current
					// culture, not ordinal codes.
					if (((ITag)_tag).Name.CompareTo(this[i].Name) < 0)
					{
						// found insert place
						m_Tags.Insert(i, _tag);
						return;
					}
				}
				Add(_tag);
			}
		}

		internal TagCollection Clone()
		{
			TagCollection ret = TagCollection.CreateNew();
			// This is a shallow copy: a new list that holds the same tag objects.
			ret.m_Tags = (ArrayList)m_Tags.Clone();

			return ret;
		}

		/// <summary>
		/// check if Tag object exists in the collection
		/// </summary>
		/// <param name="_tag">Tag object</param>
		/// <returns>true if Tag object has been found</returns>
		public bool Contains(ITag _tag)
		{
			// ArrayList.Contains uses Equals, which for Tag compares IDs, not references.
			return m_Tags.Contains(_tag);
		}
	}
}
