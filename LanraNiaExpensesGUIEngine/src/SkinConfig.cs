/*
 * Holds a visual skin made of colours, a font name with three sizes and two styles, and a chart
 * palette. It can be persisted either by XML serialization or by compact binary. The Color fields
 * are hidden from XML, and paired xml* string properties carry them as "#RRGGBB" text or as a
 * colour name. SerializeColor and DeserializeColor perform that conversion using the hex helpers.
 * The binary path writes colours through the same string form, so alpha is dropped and always read
 * back as 255.
 */
using System;
using System.Drawing;
using System.Text;
using CompactSerialization;
using CompactSerialization.IO;

namespace LanraNia.Expenses.GUIEngine
{
    public sealed class SkinConfig: ICompactSerializable
    {
        /// <summary>
        /// Each XmlIgnore Color field has a matching xml* string property below, which the XML
        /// serializer writes instead.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public Color BackgroundColor;
        [System.Xml.Serialization.XmlIgnore]
        public Color ForegroundColor;
        [System.Xml.Serialization.XmlIgnore]
        public Color AlternativeForegroundColor;
        public string FontName;
        public int FontStandardSize;
        public int FontBigSize;
        public int FontSmallSize;
        public FontStyle FontStyle;
        public FontStyle AlternativeFontStyle;
        [System.Xml.Serialization.XmlIgnore]
        public Color SelectedColor;
        [System.Xml.Serialization.XmlIgnore]
        public Color SelectedFontColor;
        [System.Xml.Serialization.XmlIgnore]
        public Color LongSelectedColor;

        [System.Xml.Serialization.XmlIgnore]
        public Color FontColor;
        [System.Xml.Serialization.XmlIgnore]
        public Color[] ChartColors;
        public string xmlBackgroundColor
        {
            get  { return SerializeColor(BackgroundColor); }
            set { BackgroundColor = DeserializeColor(value); }
        }
        public string xmlForegroundColor
        {
            get { return SerializeColor(ForegroundColor); }
            set { ForegroundColor = DeserializeColor(value); }
        }

        public string xmlAlternativeForegroundColor
        {
            get { return SerializeColor(AlternativeForegroundColor); }
            set { AlternativeForegroundColor = DeserializeColor(value); }
        }
        public string xmlSelectedColor
        {
            get { return SerializeColor(SelectedColor); }
            set { SelectedColor = DeserializeColor(value); }
        }
        public string xmlSelectedFontColor
        {
            get { return SerializeColor(SelectedFontColor); }
            set { SelectedFontColor = DeserializeColor(value); }
        }
        public string xmlLongSelectedColor
        {
            get { return SerializeColor(LongSelectedColor); }
            set { LongSelectedColor = DeserializeColor(value); }
        }
        public string xmlFontColor
        {
            get { return SerializeColor(FontColor); }
            set { FontColor = DeserializeColor(value); }
        }
        public string[] xmlChartColors
        {
            get
            {
                // Reads ChartColors.Length, so ChartColors must be assigned before the getter
                // runs, including from binary Serialize.
                string[] results = new string[ChartColors.Length];
                for (int i=0; i<results.Length; i++)
                {
                    results[i] = SerializeColor(ChartColors[i]);
                }
                return results;
            }
            set
            {
                Color[] results = new Color[value.Length];
                for (int i=0; i<results.Length; i++)
                {
                    results[i] = DeserializeColor(value[i]);
                }
                ChartColors = results;
            }
        }
        /// <summary>
        /// Builds '#' plus two uppercase hex digits each for R, G and B, ignoring alpha; for
        /// example R=255, G=0, B=128 gives "#FF0080".
        /// </summary>
        public static string SerializeColor(Color _color)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('#');

            sb.Append(ByteToHex(_color.R));
            sb.Append(ByteToHex(_color.G));
            sb.Append(ByteToHex(_color.B));

            string result = sb.ToString();

            // Eight pure colours come out as names. DeserializeColor maps "green" to Color.Lime,
            // whose components are 0,255,0 like "#00FF00", rather than to Color.Green.
            switch (result)
            {
                case ("#FFFFFF"):
                    return "white";
                case ("#000000"):
                    return "black";
                case ("#FF0000"):
                    return "red";
                case ("#00FF00"):
                    return "green";
                case ("#0000FF"):
                    return "blue";
                case ("#FFFF00"):
                    return "yellow";
                case ("#FF00FF"):
                    return "magenta";
                case ("#00FFFF"):
                    return "cyan";
                default:
                    return result;
            }
            
        }
        /// <summary>
        /// Text without a leading '#' is matched as a name, case-insensitively. "gray" is accepted
        /// although SerializeColor never emits it, and unknown names give white.
        /// </summary>
        private static Color DeserializeColor(string rgbData)
        {
            if (!rgbData.StartsWith("#"))
            {
                switch (rgbData.ToLower())
                {
                    case ("white"):
                        return Color.White;
                    case ("black"):
                        return Color.Black;
                    case ("red"):
                        return Color.Red;
                    case ("green"):
                        return Color.Lime;
                    case ("blue"):
                        return Color.Blue;
                    case ("yellow"):
                        return Color.Yellow;
                    case ("magenta"):
                        return Color.Magenta;
                    case ("cyan"):
                        return Color.Cyan;
                    case ("gray"):
                        return Color.Gray;
                    default:
                        return Color.White;
                }
            }
            // Hex text must have at least six digits after '#', or Substring throws. For example,
            // "#1A2B3C" yields r=26, g=43, b=60.
            byte a = 255;
            byte r = HexToByte(rgbData.Substring(1, 2));
            byte g = HexToByte(rgbData.Substring(3, 2));
            byte b = HexToByte(rgbData.Substring(5, 2));
            // a is promoted to int, so 255 << 24 sets the sign bit and argb is negative. This is
            // the packed form FromArgb(int) expects, and it gives an opaque colour.
            int argb = (a << 24) | (r << 16) | (g << 8) | b;
            return Color.FromArgb(argb);
        }
        /// <summary>
        /// Holds only uppercase digits, so HexToByte recognises only uppercase hex.
        /// </summary>
        private static char[] s_Hexes = {'0','1','2','3','4','5','6','7','8','9','A','B','C','D','E','F'};
        /// <summary>
        /// Scans all sixteen digits once, testing both characters each pass. For "3C", i=3 adds 48
        /// and i=12 adds 12, giving 60, and the maximum of 240+15 fits in a byte. An unmatched
        /// character adds nothing, so "1a" gives 16.
        /// </summary>
        private static byte HexToByte(string _hex)
        {
            byte result = 0;
            for (int i=0; i<s_Hexes.Length; i++)
            {
                if (s_Hexes[i] == _hex[0])
                {
                    result += Convert.ToByte(i*16);
                }
                if (s_Hexes[i] == _hex[1])
                {
                    result += Convert.ToByte(i);
                }
            }
            return result;
        }
        /// <summary>
        /// Splits the byte into its high nibble (&gt;&gt;4) and low nibble (&amp;0x0F). For
        /// example, 200 gives 12 and 8, which is "C8".
        /// </summary>
        private static char[] ByteToHex(byte _byte)
        {
            char[] result = new char[2];
            result[0] = s_Hexes[_byte >> 4];
            result[1] = s_Hexes[_byte & 0x0f];
            return result;
        }
        #region ICompactSerializable Members

        /// <summary>
        /// Reads in exactly Serialize's order, with font style and sizes interleaved among the
        /// colours, so both methods must change together.
        /// </summary>
        public void Deserialize(CompactBinaryReader reader, int applicationVersion)
        {
            BackgroundColor = DeserializeColor(reader.ReadString());
            ForegroundColor = DeserializeColor(reader.ReadString());
            FontName = reader.ReadString();
            FontStandardSize = reader.ReadInt32();
            FontStyle = (FontStyle)reader.ReadByte();
            FontBigSize = reader.ReadInt32();
            SelectedColor = DeserializeColor(reader.ReadString());
            SelectedFontColor = DeserializeColor(reader.ReadString());
            LongSelectedColor = DeserializeColor(reader.ReadString());
            AlternativeFontStyle = (FontStyle)reader.ReadByte();
            FontColor = DeserializeColor(reader.ReadString());
            AlternativeForegroundColor = DeserializeColor(reader.ReadString());

            FontSmallSize = reader.ReadInt32();
            // The chart palette arrives as a string array and goes through the xmlChartColors
            // setter, which rebuilds ChartColors.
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
            // WriteObject receives the string array produced by the xmlChartColors getter.
            writer.WriteObject(xmlChartColors);
        }

        #endregion
    }
}
