// Stand-in for the outside CompactSerialization library, which can't be had here: written from
// its callers in this program only. See the README.
using CompactSerialization.IO;

namespace CompactSerialization
{
	/// <summary>
	/// A type that writes and reads its own fields. Deserialize gets the application version that
	/// was in force when the file was saved.
	/// </summary>
	public interface ICompactSerializable
	{
		void Serialize(CompactBinaryWriter writer);
		void Deserialize(CompactBinaryReader reader, int applicationVersion);
	}
}
