// Stand-in for the outside CompactSerialization library, which can't be had here: written from
// its callers in this program only. See the README.
using System;
using System.Collections.Generic;
using System.IO;
using CompactSerialization.IO;

namespace CompactSerialization
{
	/// <summary>
	/// Files of one object graph: the application version they were saved with, then the graph.
	/// Serializable types are known by the short code they are registered with.
	/// </summary>
	public static class CompactFormatterServices
	{
		internal static readonly Dictionary<Type, short> Codes = new Dictionary<Type, short>();
		internal static readonly Dictionary<short, Type> Types = new Dictionary<short, Type>();
		private static int s_applicationVersion;

		public static void RegisterCompactTypeSpecific(Type type, short code)
		{
			lock (Codes)
			{
				Codes[type] = code;
				Types[code] = type;
			}
		}

		public static void UnregisterCompactType(Type type)
		{
			lock (Codes)
			{
				short code;
				if (Codes.TryGetValue(type, out code))
				{
					Codes.Remove(type);
					Types.Remove(code);
				}
			}
		}

		public static void SetApplicatonVersion(int version)
		{
			s_applicationVersion = version;
		}

		public static void SaveObjectFile(string path, object graph)
		{
			using (FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write))
			{
				CompactBinaryWriter writer = new CompactBinaryWriter(stream);
				writer.Write(s_applicationVersion);
				writer.WriteObject(graph);
				writer.Flush();
			}
		}

		public static object ReadObjectFile(string path)
		{
			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				CompactBinaryReader reader = new CompactBinaryReader(stream, 0);
				reader.ApplicationVersion = reader.ReadInt32();
				return reader.ReadObject();
			}
		}
	}
}
