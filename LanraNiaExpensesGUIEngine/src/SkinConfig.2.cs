/*
 * Holds a skin's colors, font name, sizes and styles, and converts the skin both to XML and to a
 * compact binary stream. Color fields are marked XmlIgnore, and each has an xml-prefixed string
 * property that XML serialization uses instead, converting through SerializeColor and
 * DeserializeColor. The binary Serialize and Deserialize use the same text form for colors and
 * must handle the fields in the same order.
 */
namespace LanraNia.Expenses.GUIEngine
{
	using System;
	using System.Drawing;
	using System.Drawing.Text;
	using System.Xml.Serialization;
	using System.Text;
	using CompactSerialization;
	using CompactSerialization.IO;

	/// <summary>
	/// Summary description for SkinConfig.
	/// </summary>
	public sealed class SkinConfig : ICompactSerializable
	{
		#region members
		[XmlIgnore()] public Color BackgroundColor;
		[XmlIgnore()] public Color ForegroundColor;
		[XmlIgnore()] public Color AlternativeForegroundColor;
		public string xmlBackgroundColor
		{
			get 
			{
				return SerializeColor(BackgroundColor);
			}
			set
			{
				BackgroundColor = DeserializeColor(value);
			}
		}
		public string xmlForegroundColor
		{
			get 
			{
				return SerializeColor(ForegroundColor);
			}
			set
			{
				ForegroundColor = DeserializeColor(value);
			}
		}
		public string xmlAlternativeForegroundColor
		{
			get 
			{
				return SerializeColor(AlternativeForegroundColor);
			}
			set
			{
				AlternativeForegroundColor = DeserializeColor(value);
			}
		}

		public string FontName;
		public int FontStandardSize;
		public int FontBigSize;
		public int FontSmallSize;
		public FontStyle FontStyle;
		public FontStyle AlternativeFontStyle;

		[XmlIgnore()] public Color SelectedColor;
		[XmlIgnore()] public Color SelectedFontColor;
		[XmlIgnore()] public Color LongSelectedColor;
		public string xmlSelectedColor
		{
			get 
			{
				return SerializeColor(SelectedColor);
			}
			set
			{
				SelectedColor = DeserializeColor(value);
			}
		}
		public string xmlSelectedFontColor
		{
			get 
			{
				return SerializeColor(SelectedFontColor);
			}
			set
			{
				SelectedFontColor = DeserializeColor(value);
			}
		}
		public string xmlLongSelectedColor
		{
			get 
			{
				return SerializeColor(LongSelectedColor);
			}
			set
			{
				LongSelectedColor = DeserializeColor(value);
			}
		}

		[XmlIgnore()]public Color FontColor;
		public string xmlFontColor
		{
			get 
			{
				return SerializeColor(FontColor);
			}
			set
			{
				FontColor = DeserializeColor(value);
			}
		}

		[XmlIgnore()] public Color[] ChartColors;
		/// <summary>
		/// Converts the whole array in each direction. The getter requires ChartColors to be set,
		/// and the setter replaces the array with a new one.
		/// </summary>
		public string[] xmlChartColors
		{
			get 
			{
				var result = new string[ChartColors.Length];
				for (int i=0; i<result.Length; i++)
					result[i] = SerializeColor(ChartColors[i]);
				return result;
			}
			set
			{
				var result = new Color[value.Length];
				for (int i=0; i<result.Length; i++)
					result[i] = DeserializeColor(value[i]);
				ChartColors = result;
			}
		}
		#endregion


		public SkinConfig()
		{
		}

		#region conversions methods
		/// <summary>
		/// Writes "#" followed by two upper-case hex digits each for red, green and blue, dropping
		/// alpha. Eight exact values come out as names instead: R=255, G=0, B=0 gives "#FF0000" and
		/// then "red", while R=18, G=52, B=86 stays "#123456".
		/// </summary>
		public static string SerializeColor(Color _color)
		{
			StringBuilder str = new StringBuilder();
			str.Append("#");
			str.Append(ByteToHex(_color.R));
			str.Append(ByteToHex(_color.G));
			str.Append(ByteToHex(_color.B));
			string key = str.ToString();
			switch (key)
			{
				case "#FFFFFF"	:	return "white";
				case "#000000"	:	return "black";
				case "#FF0000"	:	return "red";
				case "#00FF00"	:	return "green";
				case "#0000FF"	:	return "blue";
				case "#FFFF00"	:	return "yellow";
				case "#FF00FF"	:	return "magenta";
				case "#00FFFF"	:	return "cyan";
				default			:	return key;
			}
		}

		/// <summary>
		/// Text without a leading "#" is matched case-insensitively against a fixed list of names,
		/// and any unknown name yields white. Otherwise the six hex digits after "#" give red,
		/// green and blue, with alpha always 255, so "#1F80C0" becomes R=31, G=128, B=192, fully
		/// opaque. The input must not be null, and in the hex form it must be at least seven
		/// characters long.
		/// </summary>
		private static Color DeserializeColor(string rgbData)
		{
			if (! rgbData.StartsWith("#"))
				switch (rgbData.ToLower())
				{
					case "white"	:	return Color.White;
					case "black"	:	return Color.Black;
					case "red"		:	return Color.Red;
					case "green"	:	return Color.Green;
					case "blue"		:	return Color.Blue;
					case "yellow"	:	return Color.Yellow;
					case "magenta"	:	return Color.Magenta;
					case "cyan"		:	return Color.Cyan;
					case "gray"		:   return Color.Gray;
					default			:	return Color.White;
				}

			byte A = 255;
			byte R = HexToByte(rgbData.Substring(1, 2));
			byte G = HexToByte(rgbData.Substring(3, 2));
			byte B = HexToByte(rgbData.Substring(5, 2));
			// A is a byte promoted to int, so this shift puts 255 in the top byte of the packed
			// ARGB value.
			int rgb = A << 24 | R << 16 | G << 8 | B;
			return Color.FromArgb(rgb);
		}

		/// <summary>
		/// Reads two hex characters by scanning the digit table once, adding i*16 when the first
		/// character matches digit i and adding i when the second does. Only 0-9 and upper-case A-F
		/// match, so any other character adds 0. Example: "1F" gives 1*16 + 15 = 31.
		/// </summary>
		private static byte HexToByte(string _hex)
		{
			byte result = 0;
			for (int i = 0; i < s_Hexes.Length; i++)
			{
				if (s_Hexes[i] == _hex[0])
					result += Convert.ToByte(i * 16);
				if (s_Hexes[i] == _hex[1])
					result += Convert.ToByte(i);
			}
			return result;
		}

		/// <summary>
		/// The high four bits pick the first digit and the low four bits pick the second, so 200 =
		/// 0xC8 gives 'C','8'.
		/// </summary>
		private static char[] ByteToHex(byte _byte)
		{
			char[] result = new char[2];
			result[0] = s_Hexes[_byte >> 4];
			result[1] = s_Hexes[_byte & 15];
			return result;
		}
		#endregion

		

		private static char[] s_Hexes = {'0','1','2','3','4','5','6','7','8','9','A','B','C','D','E','F'};

		#region serialization
		/// <summary>
		/// Reads in exactly the order Serialize writes. The chart colors come last, as a string
		/// array passed through the xmlChartColors setter.
		/// </summary>
		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			BackgroundColor = DeserializeColor(reader.ReadString());
			ForegroundColor = DeserializeColor(reader.ReadString());
			FontName = reader.ReadString();
			FontStandardSize = reader.ReadInt32();
			FontStyle = (FontStyle)(byte)reader.ReadByte();
			FontBigSize = reader.ReadInt32();
			SelectedColor = DeserializeColor(reader.ReadString());
			SelectedFontColor = DeserializeColor(reader.ReadString());
			LongSelectedColor= DeserializeColor(reader.ReadString());
			AlternativeFontStyle = (FontStyle)reader.ReadByte();
			FontColor = DeserializeColor(reader.ReadString());
			AlternativeForegroundColor = DeserializeColor(reader.ReadString());
			FontSmallSize = reader.ReadInt32();
			xmlChartColors = (string[])reader.ReadObject();
		}
		

		public void Serialize(CompactBinaryWriter writer)
		{
			writer.Write(SerializeColor(BackgroundColor));
			writer.Write(SerializeColor(ForegroundColor));
			writer.Write(FontName);
			writer.Write(FontStandardSize);
			writer.Write((byte)FontStyle);
			writer.Write(FontBigSize);
			writer.Write(SerializeColor(SelectedColor));
			writer.Write(SerializeColor(SelectedFontColor));
			writer.Write(SerializeColor(LongSelectedColor));
			writer.Write((byte)AlternativeFontStyle);
			writer.Write(SerializeColor(FontColor));
			writer.Write(SerializeColor(AlternativeForegroundColor));
			writer.Write(FontSmallSize);
			writer.WriteObject(xmlChartColors);
		}
		#endregion
	}
}
