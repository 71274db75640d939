using System;
using System.Collections;
using CompactSerialization;
using CompactSerialization.IO;
using System.Xml.Serialization;

namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// Конфигурация экрана для различных разрешений
	/// </summary>
	[XmlInclude(typeof(ControlConfig))]
	public sealed class ScreenConfig : ICompactSerializable
	{
		/// <summary>
		/// Создает пустой объект конфигурации экрана
		/// </summary>
		public ScreenConfig()
		{
		}

		/// <summary>
		/// Reads the list of control configurations
		/// </summary>
		/// <param name="reader"></param>
		/// <param name="applicationVersion"></param>
		public void Deserialize(CompactBinaryReader reader, int applicationVersion)
		{
			// Replaces the whole list with the one that was read, so entries added before
			// deserialization are discarded.
			m_configEntries = (ArrayList)reader.ReadObject();
		}

		public void Serialize(CompactBinaryWriter writer)
		{
			// The list is written as one object, so every entry must itself be serializable by the
			// writer.
			writer.WriteObject(m_configEntries);
		}

		private ArrayList m_configEntries=new ArrayList();

		public ArrayList ConfigEntries {get {return m_configEntries;} set {m_configEntries=value;}}

		/// <summary>
		/// Получить конфигурацию для конкретного контрола
		/// </summary>
		/// <param name="_controlID"></param>
		/// <returns></returns>
		public ControlConfig GetControlConfig(string _controlID)
		{
			// This is a linear scan and the first matching ID wins, so duplicate IDs shadow any
			// later entries.
			for (int i=0; i<m_configEntries.Count; ++i)
			{
				ControlConfig config = (ControlConfig)m_configEntries[i];
				// Every entry must have a non-null ControlID, or this line throws.
				if (config.ControlID.Equals(_controlID)) return config;
			}
			// Callers receive null for an unknown ID. The Create methods then dereference it and
			// fail.
			return null;
		}

	}
}
