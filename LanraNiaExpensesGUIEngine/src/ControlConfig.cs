/*
 * Holds one control's layout and display settings (identifier, position, size, drawing flag,
 * buffering mode, alignment, direction, service rows) and moves them to and from a compact binary
 * stream. Serialize and Deserialize handle the fields in the same order, and each enum travels as
 * a single byte. Clone gives an independent copy for separate editing.
 */
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.GUIEngine
{
	public sealed class ControlConfig: ICompactSerializable
	{
	    public string ControlID;
		public int X;
		public int Y;
		public int Width;
		public int Height;
		public bool IsDrawing = false;
        public DoubleBufferingMode DrawingMode;
	    public ContentAlignment ContentAlignment = ContentAlignment.MiddleCenter;
	    public Direction Direction = Direction.Down;

        public int ServiceRows = 1;

		public ControlConfig()
		{
        }
        public ControlConfig Clone() 
        {
            // MemberwiseClone copies every field shallowly; all fields except ControlID are value
            // types, and the copy shares the same ControlID string reference.
            return (ControlConfig)MemberwiseClone();
        }

        #region ICompactSerializable Members

        /// <summary>
        /// Reads fields in exactly the order Serialize writes them, so any field added or moved
        /// must change both methods together.
        /// </summary>
        public void Deserialize(CompactBinaryReader reader, int applicationVersion)
        {
            ControlID = reader.ReadString();
            X = reader.ReadInt32();
            Y = reader.ReadInt32();
            Width = reader.ReadInt32();
            Height = reader.ReadInt32();
            IsDrawing = reader.ReadBoolean();
            // Each enum is rebuilt from the single byte written by the matching cast in Serialize.
            DrawingMode = (DoubleBufferingMode)reader.ReadByte();
            ContentAlignment = (ContentAlignment)reader.ReadByte();
            Direction = (Direction)reader.ReadByte();
            ServiceRows = reader.ReadInt32();
        }

        public void Serialize(CompactBinaryWriter writer)
        {
            writer.Write(ControlID);
            writer.Write(X);
            writer.Write(Y);
            writer.Write(Width);
            writer.Write(Height);
            writer.Write(IsDrawing);
            writer.Write((byte)DrawingMode);
            writer.Write((byte)ContentAlignment);
            writer.Write((byte)Direction);
            writer.Write(ServiceRows);
        }

        #endregion
    }
}
