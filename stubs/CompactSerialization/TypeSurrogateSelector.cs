// Stand-in for the outside CompactSerialization library, which can't be had here: written from
// its callers in this program only. See the README.
using System;
using System.Collections;
using System.Collections.Generic;
using CompactSerialization.IO;

namespace CompactSerialization
{
	/// <summary>
	/// Writes and reads the framework types that stand in the program's graphs.
	/// </summary>
	public static class TypeSurrogateSelector
	{
		internal sealed class Surrogate
		{
			public short Code;
			public Action<CompactBinaryWriter, object> Write;
			public Func<CompactBinaryReader, object> Read;
		}

		internal static readonly Dictionary<Type, Surrogate> ByType = new Dictionary<Type, Surrogate>();
		internal static readonly Dictionary<short, Surrogate> ByCode = new Dictionary<short, Surrogate>();

		public static void RegisterBuiltinSurrogates()
		{
			Register(typeof(string), 1, (w, o) => w.Write((string)o), r => r.ReadString());
			Register(typeof(int), 2, (w, o) => w.Write((int)o), r => r.ReadInt32());
			Register(typeof(ArrayList), 3, (w, o) =>
			{
				ArrayList list = (ArrayList)o;
				w.Write(list.Count);
				foreach (object item in list)
				{
					w.WriteObject(item);
				}
			}, r =>
			{
				int count = r.ReadInt32();
				ArrayList list = new ArrayList(count);
				for (int i = 0; i < count; i++)
				{
					list.Add(r.ReadObject());
				}
				return list;
			});
			Register(typeof(Hashtable), 4, (w, o) =>
			{
				Hashtable table = (Hashtable)o;
				w.Write(table.Count);
				foreach (DictionaryEntry entry in table)
				{
					w.WriteObject(entry.Key);
					w.WriteObject(entry.Value);
				}
			}, r =>
			{
				int count = r.ReadInt32();
				Hashtable table = new Hashtable(count);
				for (int i = 0; i < count; i++)
				{
					object key = r.ReadObject();
					table[key] = r.ReadObject();
				}
				return table;
			});
			Register(typeof(string[]), 5, (w, o) =>
			{
				string[] array = (string[])o;
				w.Write(array.Length);
				foreach (string item in array)
				{
					w.Write(item);
				}
			}, r =>
			{
				string[] array = new string[r.ReadInt32()];
				for (int i = 0; i < array.Length; i++)
				{
					array[i] = r.ReadString();
				}
				return array;
			});
		}

		private static void Register(Type type, short code, Action<CompactBinaryWriter, object> write,
			Func<CompactBinaryReader, object> read)
		{
			Surrogate surrogate = new Surrogate { Code = code, Write = write, Read = read };
			lock (ByType)
			{
				ByType[type] = surrogate;
				ByCode[code] = surrogate;
			}
		}
	}
}
