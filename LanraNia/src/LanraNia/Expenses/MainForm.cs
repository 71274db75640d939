using System;
using System.Collections;
using System.Windows.Forms;
using System.Globalization;

using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;
using LanraNia.Expenses.GUIScreens;
using LanraNia.Expenses.GUIScreens.BusinessControls;

using System.IO;
using System.Runtime.InteropServices;
using CompactSerialization;

namespace LanraNia.Expenses
{
	public sealed class MainForm : Form, IForm
	{
		#region Members
		private ControlBuilder m_controlBuilder;
		private ConfigStorage m_configStorage;
		private IGraphicsProvider m_graphicsProvider;
		private ILocalization m_localization;
		private MainFileStorage m_mainStorage;
		private BusinessLogicProvider m_model;
		
		// gui components
		private IScreen m_currentScreen = null;
		private LabelButton m_messageBox;

		// misc
		private Hashtable m_context = new Hashtable();
		
		public bool IsClosing = false;
		private bool m_emptyExit = false;
		#endregion
		
		#region Constructor and Dispose
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// Types must be registered before any file is read through CompactFormatterServices
			// below, starting with the localization file.
			RegisterSerializeableTypes();

			m_configStorage = new ConfigStorage();
			m_configStorage.Init();

			// load a localization form
			m_localization = new DefaultLocalization();
			// Without this file the built-in DefaultLocalization stays in use.
			string localizationFile = m_configStorage.GetAppPath() + @"\localization.stor";
			if(File.Exists(localizationFile) == true)
			{
				m_localization = new Localization(
					(Hashtable)CompactFormatterServices.ReadObjectFile(localizationFile));
			}

			// create a GUI objects
			SkinConfig skinConfig = m_configStorage.LoadSkin();
			m_graphicsProvider = new GraphicsProvider(skinConfig);
			m_controlBuilder = new ControlBuilder(m_graphicsProvider);

			// load a model
			m_mainStorage = new MainFileStorage();
			m_model = new BusinessLogicProvider(
				m_configStorage, this, m_mainStorage);

			// set properties
			BackColor = skinConfig.BackgroundColor;
			// Integer division: a 240 x 320 screen gives borders of 2 and 2, and any dimension
			// under 120 gives 0.
			BaseControl.HORIZONTAL_BORDER = m_configStorage.ScreenWidth / 120;
			BaseControl.VERTICAL_BORDER = m_configStorage.ScreenHeight / 120;
			// The layouts are scaled to the whole working area, so the form fills it, as on the device.
			StartPosition = FormStartPosition.Manual;
			Location = Screen.PrimaryScreen.WorkingArea.Location;
			ClientSize = Screen.PrimaryScreen.WorkingArea.Size;

			// create an error box
			m_messageBox = CreateErrorBox();
			Controls.Add(m_messageBox.DrawingControl.WindowsControl);
			
			// obtain a locale info
			CultureInfo ci = CultureInfo.CurrentCulture;

			Calculator.SetFormat(ci.NumberFormat);
			TransactionDate.SetFormat(ci.DateTimeFormat);
			DatePicker.SetFormat(ci.DateTimeFormat);
			Currency.SetFormat(ci.NumberFormat);

			DayOfWeekSchedule.FirstDayOfWeek = ci.DateTimeFormat.FirstDayOfWeek;

			// These static labels are shared by every control of each type, so they must be set
			// before the first screen is built in MainForm_Load.
			TransactionControl.NEW_STRING = GetLocalizedString("new");
			TransactionControl.SCHEDULED_STRING = GetLocalizedString("scheduled");
			TransactionControl.SPLIT_STRING = GetLocalizedString("<in split>");

			CurrencyControl.HomeCurrencyInidcator = GetLocalizedString("<home currency>");

			ScrollList.LoadingLabel = GetLocalizedString("Loading list...");

			BudgetControl.BUDGET_LEFT_LABEL = GetLocalizedString("left") + ": ";
			BudgetControl.BUDGET_OVER_LABEL = GetLocalizedString("over") + ": ";
			BudgetControl.BUDGET_LIMIT_LABEL = GetLocalizedString("limit") + ": ";
			BudgetControl.BUDGET_TARGET_LABEL = GetLocalizedString("target") + ": ";

			BarReportControl.OTHERS_GROUP_LABEL = GetLocalizedString("others");
			BarReportItemControl.BLANK_TAG_LABEL = GetLocalizedString("[blank]");
			TagListItemRenderer.DEFAULT_STRING = GetLocalizedString("<default>");
		}

		private LabelButton CreateErrorBox()
		{
			ControlConfig errorConfig = new ControlConfig();
			errorConfig.ControlID = "errorbox";
			errorConfig.DrawingMode = DoubleBufferingMode.Shared;
			errorConfig.IsDrawing = true;
			// For a 240 x 320 screen the box is 180 wide at X = 30, centred, and 45 high at Y =
			// 22. Width divides before multiplying, so 250 gives 186 rather than 187.
			errorConfig.X = m_configStorage.ScreenWidth / 8;
			errorConfig.Y = m_configStorage.ScreenHeight / 14;
			errorConfig.Width = m_configStorage.ScreenWidth / 4 * 3;
			errorConfig.Height = m_configStorage.ScreenHeight / 7;

			LabelButton errorBox = m_controlBuilder.CreateCriticalButton(errorConfig);
			errorBox.OnClick += new OnControlEvent(messageBox_OnClick);

			return errorBox;
		}

		protected override void Dispose(bool disposing)
		{
			m_currentScreen.Dispose();

			m_graphicsProvider.Dispose();
			ClearControls();
			
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			ControlBox = false;
			MaximizeBox = false;
			MinimizeBox = false;
			this.Text = "Expenses";

			this.Closing += new System.ComponentModel.CancelEventHandler(this.MainForm_Closing);
			this.Load += new System.EventHandler(this.MainForm_Load);
		}
		#endregion

		#region Main
		private static void RegisterSerializeableTypes()
		{
			TypeSurrogateSelector.RegisterBuiltinSurrogates();

			// Each type is tied to its short code in data written through
			// CompactFormatterServices, so a code must stay unique and must not be changed or
			// reused for a different type.
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(ITag), (short)10001);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(Tag), (short)10002);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(TagCollection), (short)10003);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(TransactionEntry), (short)10004);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(TransactionEntryCollection), (short)10005);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(ScreenConfig), (short)10007);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(SkinConfig), (short)10008);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(ControlConfig), (short)10009);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(Currency), (short)10010);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(CurrencyRate), (short)10011);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(CurrencySum), (short)10012);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(AccountRootTag), (short)10013);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(ExpenseRootTag), (short)10014);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(IncomeRootTag), (short)10015);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(CounterpartyRootTag), (short)10016);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(CustomRootTag), (short)10017);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(CurrencyCollection), (short)10018);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(GeneralConfig), (short)10019);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(CurrencyRateCollection), (short)10020);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(TransactionListFilter), (short)10021);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(DayOfMonthSchedule), (short)10022);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(DayOfWeekSchedule), (short)10023);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(WeekOfMonthSchedule), (short)10024);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(NDaysSchedule), (short)10025);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(SplitTag), (short)10026);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(AccountTransferTag), (short)10027);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(Budget), (short)10028);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(DailyWindow), (short)10029);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(WeeklyWindow), (short)10030);
			CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(MonthlyWindow), (short)10031);

			CompactFormatterServices.SetApplicatonVersion(1);
		}
		
		private static void Main() 
		{
			Application.Run(new MainForm());
		}
		#endregion

		#region IForm Methods
		private void AddControl(IControl _control)
		{
			// add ourself
			IDrawingControl control = _control.DrawingControl;
			// The Contains check keeps a control that is reached twice from being added again; a
			// control without a drawing part still has its children added.
			if(control != null && Controls.Contains(control.WindowsControl) == false)
			{
				Controls.Add(control.WindowsControl);
			}

			// add childs
			for(int i = 0; i < _control.ChildControls.Count; ++i)
			{
				AddControl(_control.ChildControls[i]);
			}
		}
		
		private void ClearControls()
		{
			// Index 0 is the message box, added first in the constructor, so the loop stops at 1
			// to keep it from being disposed; it is re-added after Clear so it stays on every
			// screen.
			for(int i = Controls.Count - 1; i >= 1; --i)
			{
				Controls[i].Dispose();
			}

			Controls.Clear();
			Controls.Add(m_messageBox.DrawingControl.WindowsControl);
		}
		
		#region IForm Members
		/// <summary>
		/// Navigate to a new page, overwriting the current one.
		/// </summary>
		/// <param name="_screenID">Unique identifier of a new screen</param>
		public void Navigate(string _screenID)
		{
			// The old screen and its Windows controls are released before the new one is created,
			// so only the message box survives a navigation.
			if(m_currentScreen != null)
			{
				m_currentScreen.Dispose();
				ClearControls();
			}

			// An error from the previous screen is hidden so it does not carry over to the new
			// one.
			ClearHints();
			m_currentScreen = CreateScreen(_screenID);
			// The same ID selects the screen class and its stored layout, and Construct must run
			// before the child controls are added because it fills ChildControls.
			m_currentScreen.Construct(
				m_configStorage.LoadScreenConfig(_screenID), m_controlBuilder);

			for(int i = 0; i < m_currentScreen.ChildControls.Count; ++i)
			{
				AddControl(m_currentScreen.ChildControls[i] as IControl);
			}

			// Init runs last, once every control is already on the form.
			m_currentScreen.Init();
		}

		/// <summary>
		/// Displays a message which can be easily clicked away
		/// </summary>
		/// <param name="_message">The message to display</param>
		public void ShowHint(string _message)
		{
		}
		
		/// <summary>
		/// Displays an error to the user.
		/// </summary>
		/// <param name="_message">The message to display</param>
		public void ShowError(string _message)
		{
			// A new error replaces the text of one that is still shown, since there is only one
			// box.
			this.m_messageBox.Label = _message;
			this.m_messageBox.Visible = true;
		}

		public void ClearHints()
		{
			this.m_messageBox.Visible = false;
		}
		
		/// <summary>
		/// Sets a title for a whole form (usually inside a window).
		/// </summary>
		/// <param name="_text">Title of the form</param>
		public void SetTitle(string _text)
		{
			this.Text = _text;
		}

		/// <summary>
		/// This method launches IExplore.exe and passes it 
		/// an URL to open.
		/// </summary>
		/// <param name="_addr">the URL to open</param>
		public void ShowBrowser(string _addr)
		{
			ShellExecuteInfo ex = new ShellExecuteInfo();

			GCHandle procHandle = GCHandle.Alloc(("IExplore.exe" + char.MinValue).ToCharArray(), GCHandleType.Pinned);
			// The shell reads lpFile up to the terminating null appended above, and the array
			// stays pinned until both handles are freed after ShellExecuteEx returns, so freeing
			// them earlier would leave the shell reading memory that can move.
			ex.lpFile = procHandle.AddrOfPinnedObject();
			ex.nShow = 0; // == SW_HIDE

			GCHandle paramHandle = GCHandle.Alloc((_addr + char.MinValue).ToCharArray(), GCHandleType.Pinned);
			ex.lpParameters = paramHandle.AddrOfPinnedObject();

			// try to execute the command
			ShellExecuteEx(ex);

			if(procHandle.IsAllocated)
			{
				procHandle.Free();
			}
			if(paramHandle.IsAllocated)
			{
				paramHandle.Free();
			}
		}
		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="ShellExecuteEx", SetLastError=true)]
		private static extern bool ShellExecuteEx(ShellExecuteInfo ex);

		/// <summary>
		/// Obtain a localized version of the string.
		/// </summary>
		/// <param name="_id">ID of the string</param>
		/// <returns>Localized version of the string or '_id' of a string is not found</returns>
		public string GetLocalizedString(string _id)
		{
			return m_localization.GetString(_id);
		}
		
		/// <summary>
		/// Obtains the keys of a keyboard layout.
		/// </summary>
		/// <param name="_layout">Alphabet or digits</param>
		public string[] GetKeys(KeyboardMode _layout)
		{
			// only alphabet so far
			if(_layout == KeyboardMode.ABC)
			{
				return m_localization.GetKeysAbc();
			}

			// Only the alphabetic layout is served; any other mode throws.
			throw new ArgumentException("invalid keyboard mode");
		}

		[StructLayout(LayoutKind.Sequential)]
		private sealed class ShellExecuteInfo
		{
			/// <summary>
			/// 15 fields of 4 bytes each on the 32-bit device give 60 bytes; adding, removing or
			/// reordering a field changes this size and the layout the native call reads.
			/// </summary>
			public uint cbSize = 60;
			public uint fMask = 1088;
			public IntPtr hwnd = IntPtr.Zero;
			public IntPtr lpVerb = IntPtr.Zero;
			public IntPtr lpFile = IntPtr.Zero;
			public IntPtr lpParameters = IntPtr.Zero;
			public IntPtr lpDirectory = IntPtr.Zero;
			public int nShow = 0;
			public IntPtr hInstApp = IntPtr.Zero;
			public IntPtr lpIDList = IntPtr.Zero;
			public IntPtr lpClass = IntPtr.Zero;
			public IntPtr hkeyClass = IntPtr.Zero;
			public uint dwHotKey = 0;
			public IntPtr hIcon = IntPtr.Zero;
			public IntPtr hProcess = IntPtr.Zero;
		} 

		/// <summary>
		/// Shows Windows application menu.
		/// </summary>
		public void ShowWinMenu()
		{
			this.Menu = new MainMenu();
		}

		/// <summary>
		/// Hides Windows application menu. Does nothing if 
		/// the menu is never shown.
		/// </summary>
		public void HideWinMenu()
		{
			this.Menu = null;
		}

		/// <summary>
		/// Shows a select file dialog.
		/// </summary>
		/// <returns>Full path to the file</returns>
		public string SelectFile()
		{
			SaveFileDialog sf = new SaveFileDialog();
			sf.Filter = "Excel (.csv) |*.csv";
			sf.FilterIndex = 1;

			if(sf.ShowDialog() == DialogResult.OK)
			{
				return sf.FileName;
			}

			// An empty string means the dialog was cancelled.
			return string.Empty;
		}

		public string SelectFolder()
		{
			global::Expenses.FolderDialog diag = new global::Expenses.FolderDialog();
			// The dialog starts in the configured storage folder, and a chosen folder that does
			// not exist yet is created before it is returned.
			diag.DirectoryName = m_configStorage.GeneralConfig.StorageFilesFolder;

			if(diag.ShowDialog() == DialogResult.OK)
			{
				if(Directory.Exists(diag.DirectoryName) == false)
				{
					Directory.CreateDirectory(diag.DirectoryName);
				}

				return diag.DirectoryName;
			}

			// An empty string means the dialog was cancelled.
			return string.Empty;
		}

		/// <summary>
		/// Exit from the application.
		/// </summary>
		public void Quit()
		{
			IsClosing = true;
			Close();
		}

		/// <summary>
		/// Exit from the application as if the application was installed, but never
		/// run. Should delete all the persistent stuff, including config file.
		/// </summary>
		public void EmptyExit()
		{
			// Both flags are set before Close because MainForm_Closing reads them; without
			// IsClosing the close would be cancelled.
			m_emptyExit = true;
			IsClosing = true;

			// save the config file, because some files were originally placed into 
			// the default backup location and the config file must be notified
			m_configStorage.SaveSystemConfigOnly();

			Close();
		}

		/// <summary>
		/// Shows a message box with Yes and No buttons and returns the 
		/// results of a dialog.
		/// </summary>
		/// <param name="_message">An informative message</param>
		/// <returns>True if "Yes" button was clicked, false if "No" button was pressed</returns>
		public bool ShowYesNoDialog(string _message)
		{
			return MessageBox.Show(
				_message, "moneyharp", MessageBoxButtons.YesNo,
				MessageBoxIcon.None, MessageBoxDefaultButton.Button1) == DialogResult.Yes;
		}

		/// <summary>
		/// Unique per-form storage of some properties. Note, that in most cases
		/// platform specific implementation of a form allows one to navigate one
		/// from another and back preserving the navigational context. As a result,
		/// this property will point to "old" context after a new form was created
		/// and back-navigation is performed.
		/// </summary>
		public System.Collections.Hashtable Context
		{
			get
			{
				// The same table is returned for the whole life of the form, so values put here
				// outlive screen changes.
				return m_context;
			}
		}

		public string Title
		{
			get
			{
				return this.Text;
			}
		}
		#endregion
		
		/// <summary>
		/// Create a screen from a unique ID.
		/// </summary>
		/// <param name="_screenID">Unique ID</param>
		/// <returns>A constructed screen</returns>
		private IScreen CreateScreen(string _screenID)
		{
			// Each case string is also the key passed to LoadScreenConfig in Navigate; an ID with
			// no case throws below.
			switch(_screenID)
			{
				case "GeneralView":
					return new GeneralViewScreen(this, m_model);
				case "EditTransactionSum":
					return new EditTransactionSumScreen(this, m_model);
				case "EditTransactionTags":
					return new EditTransactionTagsScreen(this, m_model);
				case "EditTag":
					return new EditTagScreen(this, m_model);
				case "EditTransactionDate":
					return new EditTransactionDate(this, m_model);
				case "MainMenu":
					return new MainMenuScreen(this, m_model);
				case "CurrencyList":
					return new CurrencyListScreen(this, m_model);
				case "EditCurrency":
					return new EditCurrencyScreen(this, m_model);
				case "TagList":
					return new TagListScreen(this, m_model);
				case "AccountView":
					return new AccountListScreen(this, m_model);
				case "FilterList":
					return new FilterListScreen(this, m_model);
				case "FilterEdit":
					return new FilterEditScreen(this, m_model);
				case "EditDate":
					return new EditDateScreen(this, m_model);
				case "EditName":
					return new EditNameScreen(this, m_model);
				case "EditSum":
					return new EditSumScreen(this, m_model);
				case "RateList":
					return new RateListScreen(this, m_model);
				case "EditRate":
					return new EditRateScreen(this, m_model);
				case "EditTransactionConvertedSum":
					return new EditTransactionConvertedSumScreen(this, m_model);
				case "EditTransactionSchedule":
					return new EditTransactionSchedule(this, m_model);
				case "SplitList":
					return new SplitListScreen(this, m_model);
				case "EditSplitSum":
					return new EditSplitSumScreen(this, m_model);
				case "EditSplitTags":
					return new EditSplitTagsScreen(this, m_model);
				case "CheckedTagList":
					return new CheckListIDsScreen(this, m_model);
				case "BudgetView":
					return new BudgetListScreen(this, m_model);
				case "BudgetEdit":
					return new BudgetEditScreen(this, m_model);
				case "EditPeriod":
					return new EditPeriodScreen(this, m_model);
				case "EditTransactionCustomTags":
					return new EditTransactionCustomTags(this, m_model);
				case "ReportList":
					return new ReportListScreen(this, m_model);
				case "ReportScreen":
					return new ReportScreen(this, m_model);
				case "DrilledTransactionList":
					return new DrilledTransactionsScreen(this, m_model);
				case "EditTransaction":
					return new EditTransactionScreen(this, m_model);
				case "TransactionTagsList":
					return new TransactionTagsListScreen(this, m_model);
				case "EditSplitTransaction":
					return new EditSplitTransactionScreen(this, m_model);
				case "EditNotes":
					return new EditNotesScreen(this, m_model);
				case "CheckedCustomList":
					return new FilterCustomScreen(this, m_model);
				case "About":
					return new AboutScreen(this, m_model);
			}

			throw new ArgumentException("invalid screen id " + _screenID);
		}
		#endregion

		#region Misc Event Handlers
		private void MainForm_Load(object sender, System.EventArgs e)
		{
			// The loading message is switched on before the first list is shown.
			ScrollList.DisplayLoadingMessage = true;

			// The model is started before the first screen is built, since every screen is handed
			// m_model.
			m_model.Start();
			Navigate("AccountView");
		}
		private void MainForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing is refused unless it was started by Quit or EmptyExit, so the model is
			// stopped only through those paths.
			if(IsClosing == false)
			{
				e.Cancel = true;
				return;
			}

			// The flag tells the model whether this is an empty exit, which is meant to leave
			// nothing persistent behind.
			m_model.Stop(m_emptyExit);
		}

		/// <summary>
		/// Clicking the error box simply hides it; its text is kept until the next ShowError.
		/// </summary>
		private void messageBox_OnClick(IControl _sender)
		{
			this.m_messageBox.Visible = false;
		}
		#endregion
	}
}
