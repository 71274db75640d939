// Stand-in for the outside CompactSerialization library, which can't be had here: written from
// its callers in this program only. See the README.
using System;
using System.Collections.Generic;
using System.IO;

namespace CompactSerialization.IO
{
	/// <summary>
	/// Reads back what CompactBinaryWriter wrote. Every object read is handed the application
	/// version that the file was saved with.
	/// </summary>
	public class CompactBinaryReader
	{
		private readonly BinaryReader m_reader;
		private readonly List<object> m_read = new List<object>();

		public CompactBinaryReader(Stream stream, int applicationVersion)
		{
			m_reader = new BinaryReader(stream);
			ApplicationVersion = applicationVersion;
		}

		public int ApplicationVersion { get; set; }

		public string ReadString()
		{
			return m_reader.ReadBoolean() ? m_reader.ReadString() : null;
		}

		public int ReadInt32() { return m_reader.ReadInt32(); }
		public short ReadInt16() { return m_reader.ReadInt16(); }
		public byte ReadByte() { return m_reader.ReadByte(); }
		public bool ReadBoolean() { return m_reader.ReadBoolean(); }
		public decimal ReadDecimal() { return m_reader.ReadDecimal(); }
		public DateTime ReadDateTime() { return DateTime.FromBinary(m_reader.ReadInt64()); }
		public byte[] ReadBytes(int count) { return m_reader.ReadBytes(count); }

		public object ReadObject()
		{
			byte tag = ReadByte();
			switch (tag)
			{
				case CompactBinaryWriter.NullTag:
					return null;
				case CompactBinaryWriter.ReferenceTag:
					return m_read[ReadInt32()];
				case CompactBinaryWriter.CompactTypeTag:
				{
					short code = ReadInt16();
					Type type;
					if (!CompactFormatterServices.Types.TryGetValue(code, out type))
					{
						throw new InvalidDataException("Unknown compact type code " + code);
					}
					ICompactSerializable graph = (ICompactSerializable)Activator.CreateInstance(type, true);
					m_read.Add(graph);
					graph.Deserialize(this, ApplicationVersion);
					return graph;
				}
				case CompactBinaryWriter.SurrogateTag:
				{
					short code = ReadInt16();
					TypeSurrogateSelector.Surrogate surrogate;
					if (!TypeSurrogateSelector.ByCode.TryGetValue(code, out surrogate))
					{
						throw new InvalidDataException("Unknown surrogate code " + code);
					}
					return surrogate.Read(this);
				}
				default:
					throw new InvalidDataException("Unknown object tag " + tag);
			}
		}
	}
}
