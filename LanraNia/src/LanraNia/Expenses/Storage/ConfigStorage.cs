using System;
using System.Reflection;
using System.IO;
using LanraNia.Expenses.GUIEngine;
using CompactSerialization;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace LanraNia.Expenses.Storage {
    public sealed class ConfigStorage {
        /// <summary>
        /// Raw 192-byte DEVMODE image passed to ChangeDisplaySettingsEx. Each property reads or
        /// writes a fixed byte offset, and untouched bytes stay zero.
        /// </summary>
        internal class DEVMODE {
            public const Int16 Size = 192;
            private Byte[] mData;

            public DEVMODE() { 
                mData = new Byte[Size];
                // Size is written at offset 68 as a two-byte value in host byte order.
                BitConverter.GetBytes(Size).CopyTo(mData, 68 /* Marshal.SizeOf(dmDeviceName) */+ 0);
            }

            public Byte[] ToByteArray() { 
                return mData; 
            }

            public int Fields {
                get {
                    // Offset 68 + 4 = 72.
                    return BitConverter.ToInt32(mData, 68 + 4);
                }
                set {
                    BitConverter.GetBytes(value).CopyTo(mData, 68 + 4);
                }
            }

            public int DisplayOrientation {
                get {
                    // Offset 68 + 4 + 2 + 2 + 4 + 40 + 48 = 168. The getter and setter must keep
                    // the same sum.
                    return BitConverter.ToInt32(mData, 68 + 4 + 2 + 2 + 4 + 2 * 20 + 4 * 12);
                }
                set {
                    BitConverter.GetBytes(value).CopyTo(mData, 68 + 4 + 2 + 2 + 4 + 2 * 20 + 4 * 12);
                }
            }

            // portrait: 0
        }

        private System.Collections.Hashtable m_screenConfigs;
        private GeneralConfig m_generalConfig;


        [DllImport("coredll.dll", SetLastError = true)]
        private static extern int ChangeDisplaySettingsEx(
            string lpszDeviceName, // display device
            Byte[] /* DEVMODE* */ lpDevMode, // graphics mode
            IntPtr hwnd, // reserved; must be NULL
            Int32 /* DWORD */ dwflags, // change-graphics-mode flags
            IntPtr lParam // parameters for change
            );

        /// <summary>
        /// With the test flag the call reports the current orientation without changing it. A
        /// negative result or any exception leaves mode at 0, so the display counts as portrait and
        /// is left alone.
        /// </summary>
        private bool IsPortrait() {
            int mode = 0;
            try {
                DEVMODE dm = new DEVMODE();
                dm.Fields = 0x00800000; // DM_DISPLAYORIENTATION
                int result = ChangeDisplaySettingsEx(null, dm.ToByteArray(),
                                                     IntPtr.Zero, 0x00000002, IntPtr.Zero); // CDS_TEST
                if (result >= 0) {
                    mode = dm.DisplayOrientation;
                }
            } catch {
                // Nothing to do, leave mode at 0 (portrait);
            }
            return (mode == 0);
        }

        private void SetPortrait() {
            try {
                DEVMODE dm = new DEVMODE();
                dm.Fields = 0x00800000; // DM_DISPLAYORIENTATION
                dm.DisplayOrientation = 0;
                // Flags 0 applies the change. The result is ignored and exceptions are swallowed.
                ChangeDisplaySettingsEx(null, dm.ToByteArray(),
                                        IntPtr.Zero, 0x00000000, IntPtr.Zero);
                //0: Portrait 
            } catch {

            }
        }

        public ConfigStorage() {
        }

        public void Init() {
            //load general config
            m_generalConfig = LoadGeneralConfig();

            //load screens
            m_screenConfigs = (System.Collections.Hashtable) CompactFormatterServices.ReadObjectFile(this.GetAppPath() + @"\screens.stor");

            // Orientation is fixed before the scale factors are taken, so they come from the
            // portrait working area.
            if (!this.IsPortrait()) {
                this.SetPortrait();
            }

            //scale the controls to the screen, the layouts are made for 240x294
            this.ScaleScreens((double) ScreenWidth / 240, (double) ScreenHeight / 294);

            // Merging runs after scaling, on entries that are already scaled.
            this.ProcessScreenControls();
        }

        /// <summary>
        /// Resolves all mergings of screen configurations
        /// </summary>
        private void ProcessScreenControls() {
            foreach (ScreenConfig sc in m_screenConfigs.Values) {
                this.ProcessScreen(sc);
            }
        }

        private void ProcessScreen(ScreenConfig sc) {
            // Count is reread on every pass, so entries appended by a merge are scanned too.
            for (int i = 0; i < sc.ConfigEntries.Count; i++) {
                //go thru the list of controls
                ControlConfig cc = (ControlConfig) sc.ConfigEntries[i];

                //look for the first digit in the controlid
                if (cc.ControlID.StartsWith("_")) {
                    //find the screenconfig for this
                    ScreenConfig merged = (ScreenConfig) m_screenConfigs[cc.ControlID];
                    // The merge lookup uses the id with its underscore, so the prefix is
                    // dropped only afterwards. An id with no matching screen throws when
                    // the merged screen is resolved.
                    cc.ControlID = cc.ControlID.Substring(1);
                    //resolve the merged screen first, then merge the screenconfigs together
                    this.ProcessScreen(merged);
                    sc.ConfigEntries.AddRange(merged.ConfigEntries);
                }
            }
        }

        /// <summary>
        /// Scales all controls in the configurations. X and Y independernt.
        /// </summary>
        private void ScaleScreens(double Xscale, double Yscale) {
            // Each axis scales on its own and truncates. A 480x588 working area gives 2.0 both
            // ways, while X = 15 at scale 1.5 becomes 22.
            foreach (ScreenConfig sc in m_screenConfigs.Values) {
                for (int i = 0; i < sc.ConfigEntries.Count; i++) {
                    ControlConfig cc = (ControlConfig) sc.ConfigEntries[i];
                    cc.Height = (int) (cc.Height * Yscale);
                    cc.Width = (int) (cc.Width * Xscale);
                    cc.X = (int) (cc.X * Xscale);
                    cc.Y = (int) (cc.Y * Yscale);
                }
            }
        }

        public ScreenConfig LoadScreenConfig(string _screenID) {
            // An unknown id returns null.
            return (ScreenConfig) m_screenConfigs[_screenID];
        }

        public int ScreenWidth {
            get {
                return Screen.PrimaryScreen.WorkingArea.Width;
            }
        }

        public int ScreenHeight {
            get {
                return Screen.PrimaryScreen.WorkingArea.Height;
            }
        }

        public string GetAppPath() {
            // Directory holding the first module of the executing assembly.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }

        #region general config

        public SkinConfig LoadSkin() {
            return (SkinConfig) CompactFormatterServices.ReadObjectFile(this.GetAppPath() + @"\DefaultSkin.stor");
        }

        /// <summary>
        /// system.stor in the app folder holds only the storage folder path, and the app folder is
        /// used when it is absent. A missing config.stor gives default settings.
        /// </summary>
        private GeneralConfig LoadGeneralConfig() {
            string storage = this.GetAppPath();
            string systemfile = this.GetAppPath() + @"\system.stor";
            if (File.Exists(systemfile)) {
                storage = (string) CompactFormatterServices.ReadObjectFile(systemfile);
            }
            string file = storage + @"\config.stor";
            GeneralConfig g;
            if (File.Exists(file)) {
                g = (GeneralConfig) CompactFormatterServices.ReadObjectFile(file);
            } else {
                g = new GeneralConfig();
            }
            // Always set to the folder actually read from, whatever the stored config held.
            g.StorageFilesFolder = storage;
            return g;
        }

        public GeneralConfig GeneralConfig {
            get {
                return m_generalConfig;
            }
        }

        /// <summary>
        /// Config goes into the storage folder first, then system.stor is pointed at that folder so
        /// the next load finds it.
        /// </summary>
        public void SaveConfig() {
            CompactFormatterServices.SaveObjectFile(
                m_generalConfig.StorageFilesFolder + @"\config.stor", m_generalConfig);
            this.SaveSystemConfigOnly();
        }

        public void SaveSystemConfigOnly() {
            CompactFormatterServices.SaveObjectFile(
                this.GetAppPath() + @"\system.stor", m_generalConfig.StorageFilesFolder);
        }

        #endregion
    }
}
