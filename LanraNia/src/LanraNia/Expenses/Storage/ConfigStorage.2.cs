using System;
using System.Collections;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

using LanraNia.Expenses.GUIEngine;

namespace LanraNia.Expenses.Storage{

	public sealed class ConfigStorage
	{
		Hashtable m_screenConfigs;
		GeneralConfig m_generalConfig;

		public ConfigStorage(){
		}
		/// <summary>
		/// Init configuration necessities
		/// </summary>
		public void Init(){
			m_generalConfig = LoadGeneralConfig();
			
			m_screenConfigs = (Hashtable)CompactSerialization.CompactFormatterServices.ReadObjectFile(GetAppPath()+"\\screens.stor");
			// Layouts are stored for a 240 x 294 working area. A 480 x 588 area gives factors of
			// 2.0 and 2.0, so a stored 100 x 20 control becomes 200 x 40.
			ScaleScreens( ScreenWidth / 240.0,  ScreenHeight / 294.0);
			// Scaling runs before merging, so each stored entry is scaled once, as it was loaded.
			ProcessScreenControls();
		}
		/// <summary>
		/// some controls should be common to multiple screens. So we write them in 
		/// a generic screen and all other screens should use this controls
		/// </summary>
		private void ProcessScreenControls(){
			foreach(ScreenConfig screenConfig in m_screenConfigs.Values){
				// Count is read on every pass, so entries appended by AddRange are visited too. An
				// appended entry starting with "_" is expanded in turn.
				for(int i=0;i<screenConfig.ConfigEntries.Count;i++){
					ControlConfig controlConfig = (ControlConfig)screenConfig.ConfigEntries[i];
					if(controlConfig.ControlID.StartsWith("_")){
						// The ID with its "_" prefix must be a key in the screen table. Otherwise
						// the lookup yields null and reading ConfigEntries throws.
						screenConfig.ConfigEntries.AddRange(((ScreenConfig)m_screenConfigs[controlConfig.ControlID]).ConfigEntries);
						// Dropping the prefix lets the control be found by its plain ID, and it is
						// not expanded again.
						controlConfig.ControlID = controlConfig.ControlID.Substring(1);
						
					}
				}
			}
		}
		/// <summary>
		/// scale all screen dimentions to the current screen dimentions
		/// </summary>
		private void ScaleScreens(double Xscale, double Yscale){

			foreach(ScreenConfig screenConfig in m_screenConfigs.Values){
				for(int i=0;i<screenConfig.ConfigEntries.Count;i++){
					ControlConfig controlConfig = (ControlConfig)screenConfig.ConfigEntries[i];
					// The cast truncates rather than rounds: 25 * 1.5 = 37.5 becomes 37.
					controlConfig.Height = (int)(controlConfig.Height * Yscale); 
					controlConfig.Width = (int) (controlConfig.Width * Xscale);
					controlConfig.X = (int) (controlConfig.X *Xscale);
					controlConfig.Y = (int) (controlConfig.Y *Yscale);
				}
			}
		}
		/// <summary>
		/// Load Screen configuration for the given screenID
		/// </summary>
		public ScreenConfig LoadScreenConfig(string _screenID){
			// Hashtable returns null for an unknown screen ID.
			return (ScreenConfig)m_screenConfigs[_screenID];
		}
		/// <summary>
		/// current screen Width
		/// </summary>
		public int ScreenWidth{
			get{return Screen.PrimaryScreen.WorkingArea.Width;}
		}
		/// <summary>
		/// Current Screen Height
		/// </summary>
		public int ScreenHeight{
			get{return Screen.PrimaryScreen.WorkingArea.Height;}
		}
		/// <summary>
		/// Get application path
		/// </summary>
		public string GetAppPath(){
			return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
		}
		/// <summary>
		/// Load skin configuration
		/// </summary>
		public SkinConfig LoadSkin(){
			return (SkinConfig)CompactSerialization.CompactFormatterServices.ReadObjectFile(GetAppPath()+"\\DefaultSkin.stor");
		}
		GeneralConfig LoadGeneralConfig(){
			string configPath = GetAppPath()+"\\config.stor";

			GeneralConfig gc;
			// With no saved file, defaults from a new GeneralConfig are used.
			if(File.Exists(configPath))
				gc = (GeneralConfig)CompactSerialization.CompactFormatterServices.ReadObjectFile(configPath);
			else
				gc = new GeneralConfig();
			// Always overrides any saved folder with the application directory.
			gc.StorageFilesFolder = GetAppPath();
			return gc;
		}
		/// <summary>
		/// Get General configurtion
		/// </summary>
		public GeneralConfig GeneralConfig{
			get{return m_generalConfig;}
		}
		/// <summary>
		/// saves configuration for later use
		/// </summary>
		public void SaveConfig(){
			CompactSerialization.CompactFormatterServices.SaveObjectFile(GetAppPath()+"\\config.stor",m_generalConfig);
		}
	}
}
