/*
 * Holds the ControlConfig entries for one screen and finds an entry by its control ID. The whole
 * entry list is written and read as a single serialized object.
 */
using System;
using System.Xml.Serialization;
using CompactSerialization;
using CompactSerialization.IO;
using System.Collections;

namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// Holds the control configurations of a screen.
	/// </summary>
	[XmlInclude(typeof(ControlConfig))]
    public sealed class ScreenConfig : ICompactSerializable
	{
		#region Class constructors
		public ScreenConfig()
		{
		}
		#endregion

		#region fields
		private ArrayList m_configEntries = new ArrayList();
		#endregion

		#region public methods
		public ArrayList ConfigEntries
		{
			get { return m_configEntries; }
			// The setter swaps in a new list as it is. A null list would make GetControlConfig
			// throw on Count.
			set { m_configEntries = value; }
        }

        /// <summary>
        /// Scans the list in order and returns the first entry whose ID matches, so with duplicate
        /// IDs the earlier entry wins. Returns null when no entry matches. Every entry must be a
        /// ControlConfig, or the cast throws.
        /// </summary>
        public ControlConfig GetControlConfig(string _controlID)
        {
            for (int i = 0; i < m_configEntries.Count; i++)
            {
                ControlConfig config = (ControlConfig)m_configEntries[i];
                // string.Equals compares ordinally and is case-sensitive, so "Date" does not match
                // "date".
                if (config.ControlID.Equals(_controlID))
                    return config;
            }

            return null;
        }
		#endregion

		#region ICompactSerializable Members

        public void Deserialize(CompactBinaryReader reader, int applicationVersion)
        {
            // Replaces the whole list with the deserialized object, so any entries already present
            // are dropped.
            m_configEntries = (ArrayList)reader.ReadObject();
        }

        public void Serialize(CompactBinaryWriter writer)
        {
            writer.WriteObject( m_configEntries );
        }

        #endregion
    }
}
