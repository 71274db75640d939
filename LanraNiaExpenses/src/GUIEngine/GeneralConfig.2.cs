using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// General persistent configuration
	/// </summary>
	public sealed class GeneralConfig : ICompactSerializable
	{
		/// <summary>
		/// Storage folder is kept in memory only: the serialization methods below never write or
		/// read it.
		/// </summary>
		public string		StorageFilesFolder;
		
		public void Serialize(CompactBinaryWriter writer)
		{
			// The layout goes out as a single byte, so KeyboardMode values must stay within
			// 0..255. The field order here must match Deserialize.
			writer.Write((byte)KeyboardLayout);
			writer.Write(LaunchedCounter);
		}

		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			// Reads in the same order Serialize writes: the layout byte first, then the counter.
			KeyboardLayout = (KeyboardMode)reader.ReadByte();
			LaunchedCounter = reader.ReadInt32();
		}

		/// <summary>
		/// Is used to track save process precisely: always preserve saved data intact preventing it from corrupt during power off, bugs etc
		/// </summary>
		public void IncLaunchedCounter()
		{
			// Each increment flips MainFileName between the two numbered files, so a new save goes
			// to the file not written last time.
			++LaunchedCounter;
		}

		/// <summary>
		/// Get main stored file name as sequential file from disk
		/// </summary>
		public string	MainFileName
		{
			get
			{
				// The first launch uses the plain name. Example: counter 1 gives main.stor, 2
				// gives main2.stor, 3 gives main1.stor, 4 gives main2.stor again.
				if (LaunchedCounter==1) return "//main.stor";	//use name without digit
				return LaunchedCounter%2==0? "//main2.stor" : "//main1.stor";
			}
		}

		/// <summary>
		/// keyboard layout
		/// </summary>
		public KeyboardMode	KeyboardLayout = KeyboardMode.ABC;
		/// <summary>
		/// Starts at 1 so that a fresh configuration maps to the undigited file name.
		/// </summary>
		private int		LaunchedCounter = 1;
		public bool FastTransactionEntry = false;
	}

}
