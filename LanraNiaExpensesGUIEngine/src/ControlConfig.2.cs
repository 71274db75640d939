/*
 * Holds the placement and drawing settings of one GUI control and writes them to or reads them
 * from a compact binary stream. Serialize and Deserialize must handle the fields in the same
 * order, because the stream carries no field names.
 */
namespace LanraNia.Expenses.GUIEngine
{
	using System.Windows.Forms;
	using System.Drawing.Drawing2D;
	using System.Drawing;

	using CompactSerialization;
	using CompactSerialization.IO;

	/// <summary>
	/// Summary description for ControlConfig.
	/// </summary>
	public sealed class ControlConfig : ICompactSerializable
	{
		#region members
		public string ControlID;
		public int X;
		public int Y;
		public int Width;
		public int Height;
		public bool IsDrawing = false;
		public ContentAlignment ContentAlignment = ContentAlignment.MiddleCenter;
		public Direction Direction = Direction.Down;
		public DoubleBufferingMode DrawingMode;
		public int ServiceRows = 1;
		#endregion

		#region initialization
		public ControlConfig()
		{
		}
		#endregion

		#region modification
		/// <summary>
		/// A shallow memberwise copy. Every field is a value type or a string, so the copy shares
		/// nothing that can be changed in place.
		/// </summary>
		public ControlConfig Clone()
		{
			return (ControlConfig)base.MemberwiseClone();
		}
		#endregion

		#region serialization
		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			ControlID = reader.ReadString();
			X = reader.ReadInt32();
			Y = reader.ReadInt32();
			Width = reader.ReadInt32();
			Height = reader.ReadInt32();
			IsDrawing = reader.ReadBoolean();
			// Each enum is stored as a single byte, matching the byte-backed enum types, so the
			// reader must take exactly one byte per enum here, in the same order as Serialize.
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
