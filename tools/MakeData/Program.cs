using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;
using CompactSerialization;
using LanraNia.Expenses;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.Storage;

namespace LanraNia.Tools
{
	/// <summary>
	/// Writes screens.stor and DefaultSkin.stor from the XML sources in the data folder, and a new
	/// main.stor through the program's own MainFileStorage.SaveNew, into the output folder.
	/// Usage: MakeData DATA_FOLDER OUTPUT_FOLDER
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			string data = args[0];
			string output = args[1];
			// The program's own registration, so the files carry its type codes.
			typeof(MainForm).GetMethod("RegisterSerializeableTypes", BindingFlags.NonPublic | BindingFlags.Static)
				.Invoke(null, null);

			XmlDocument screens = new XmlDocument();
			screens.Load(Path.Combine(data, "screens.xml"));
			Hashtable configs = new Hashtable();
			foreach (XmlElement screen in screens.DocumentElement.SelectNodes("Screen"))
			{
				ScreenConfig config = new ScreenConfig();
				foreach (XmlElement control in screen.SelectNodes("Control"))
				{
					config.ConfigEntries.Add(Fill(new ControlConfig(), control));
				}
				configs[screen.GetAttribute("ID")] = config;
			}
			CompactFormatterServices.SaveObjectFile(Path.Combine(output, "screens.stor"), configs);

			XmlDocument skin = new XmlDocument();
			skin.Load(Path.Combine(data, "skin.xml"));
			CompactFormatterServices.SaveObjectFile(Path.Combine(output, "DefaultSkin.stor"),
				Fill(new SkinConfig(), skin.DocumentElement));

			// SaveNew writes main.stor into the current folder.
			Directory.SetCurrentDirectory(output);
			MainFileStorage.SaveNew(0);
			return 0;
		}

		/// <summary>
		/// Sets each public field or property named by an attribute to the attribute's value.
		/// </summary>
		private static object Fill(object target, XmlElement element)
		{
			foreach (XmlAttribute attribute in element.Attributes)
			{
				FieldInfo field = target.GetType().GetField(attribute.Name);
				PropertyInfo property = target.GetType().GetProperty(attribute.Name);
				Type type = field != null ? field.FieldType : property.PropertyType;
				object value;
				if (type.IsEnum)
					value = Enum.Parse(type, attribute.Value);
				else if (type == typeof(string[]))
					value = attribute.Value.Split(',');
				else
					value = Convert.ChangeType(attribute.Value, type, System.Globalization.CultureInfo.InvariantCulture);
				if (field != null)
					field.SetValue(target, value);
				else
					property.SetValue(target, value, null);
			}
			return target;
		}
	}
}
