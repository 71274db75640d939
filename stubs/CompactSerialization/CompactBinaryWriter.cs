// Stand-in for the outside CompactSerialization library, which can't be had here: written from
// its callers in this program only. See the README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace CompactSerialization.IO
{
	/// <summary>
	/// Writes primitives through a BinaryWriter and object graphs with WriteObject. An object
	/// written twice is written the second time as a reference to the first.
	/// </summary>
	public class CompactBinaryWriter
	{
		internal const byte NullTag = 0;
		internal const byte ReferenceTag = 1;
		internal const byte CompactTypeTag = 2;
		internal const byte SurrogateTag = 3;

		private readonly BinaryWriter m_writer;
		private readonly Dictionary<object, int> m_written = new Dictionary<object, int>(new IdentityComparer());

		public CompactBinaryWriter(Stream stream)
		{
			m_writer = new BinaryWriter(stream);
		}

		public void Write(string value)
		{
			m_writer.Write(value != null);
			if (value != null)
			{
				m_writer.Write(value);
			}
		}

		public void Write(int value) { m_writer.Write(value); }
		public void Write(short value) { m_writer.Write(value); }
		public void Write(byte value) { m_writer.Write(value); }
		public void Write(bool value) { m_writer.Write(value); }
		public void Write(decimal value) { m_writer.Write(value); }
		public void Write(DateTime value) { m_writer.Write(value.ToBinary()); }

		/// <summary>
		/// Writes the bytes alone, with no length: the caller writes that itself.
		/// </summary>
		public void Write(byte[] value) { m_writer.Write(value); }

		public void WriteObject(object graph)
		{
			if (graph == null)
			{
				Write(NullTag);
				return;
			}
			int index;
			if (m_written.TryGetValue(graph, out index))
			{
				Write(ReferenceTag);
				Write(index);
				return;
			}
			short code;
			if (graph is ICompactSerializable && CompactFormatterServices.Codes.TryGetValue(graph.GetType(), out code))
			{
				m_written.Add(graph, m_written.Count);
				Write(CompactTypeTag);
				Write(code);
				((ICompactSerializable)graph).Serialize(this);
				return;
			}
			TypeSurrogateSelector.Surrogate surrogate;
			if (TypeSurrogateSelector.ByType.TryGetValue(graph.GetType(), out surrogate))
			{
				Write(SurrogateTag);
				Write(surrogate.Code);
				surrogate.Write(this, graph);
				return;
			}
			throw new NotSupportedException("Type not registered for compact serialization: " + graph.GetType());
		}

		public void Flush()
		{
			m_writer.Flush();
		}

		private sealed class IdentityComparer : IEqualityComparer<object>
		{
			public new bool Equals(object x, object y) { return ReferenceEquals(x, y); }
			public int GetHashCode(object obj) { return RuntimeHelpers.GetHashCode(obj); }
		}
	}
}
