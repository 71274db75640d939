/*
 * Holds the application-wide settings, of which only the keyboard layout and the launch counter
 * are written by Serialize. The launch counter chooses which storage file name MainFileName
 * returns. StorageFilesFolder and FastTransactionEntry are not part of the binary form.
 */
using System.Xml.Serialization;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// This class is the general app configuration.
	/// </summary>
	public sealed class GeneralConfig : ICompactSerializable
	{
		public string StorageFilesFolder;
		#region ICompactSerializable Members
		public void Serialize(CompactBinaryWriter writer)
		{
			// The layout is written as a single byte and the counter as an Int32. Deserialize
			// reads them back in this same order.
			writer.Write((byte)KeyboardLayout);
			writer.Write( LaunchedCounter );
		}

		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			// The applicationVersion argument is not used, so every version reads the same two
			// fields.
			KeyboardLayout = (KeyboardMode)reader.ReadByte();
			LaunchedCounter = reader.ReadInt32();
		}
		#endregion

        private int LaunchedCounter = 1;
        public void IncLaunchedCounter()
        {
            LaunchedCounter++;
        }

        public string MainFileName
        {
            get
            {
                // A counter of 1 gives "//main.stor". After that, odd values give "//main1.stor"
                // and even values give "//main2.stor": 2 gives main2, 3 gives main1, 4 gives
                // main2.
                if (LaunchedCounter == 1)
                    return "//main.stor";
                else
                    if (LaunchedCounter % 2 != 0)
                    return "//main1.stor";
                else
                    return "//main2.stor";
            }
        }

        // implementation of the general config
        public KeyboardMode KeyboardLayout = KeyboardMode.ABC;
        public bool FastTransactionEntry = false;
	} // class
} // namespace
