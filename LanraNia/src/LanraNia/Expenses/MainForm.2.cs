/*
 * Main window and screen host of an expense tracker built on Windows Forms and the Windows CE core
 * library. The constructor wires configuration, localization, skin graphics, storage and the
 * business model in dependency order, then pushes culture formats and localized labels into static
 * fields of the controls. Load starts the model and opens the first screen. Navigate then swaps
 * one screen at a time, disposing the old one and rebuilding the form's control list, while a
 * single error box stays on the form throughout. Closing is refused unless Quit set IsClosing
 * first.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Collections;
using System.Globalization;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.GUIScreens;
using LanraNia.Expenses.GUIScreens.BusinessControls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses
{
	public sealed class MainForm : System.Windows.Forms.Form, IForm
	{
		/// <summary>
		/// Factory for skinned controls, built over the graphics provider; it is passed to every
		/// screen's Construct and also creates the error box.
		/// </summary>
		private ControlBuilder m_controlBuilder;
		private ConfigStorage m_configStorage;
		/// <summary>
		/// Null until the first Navigate; after that it always holds the screen that is on display.
		/// </summary>
		private IScreen m_currentScreen = null;
		private IGraphicsProvider m_graphicsProvider;
		private Localization m_localization;
		/// <summary>
		/// One table for the form's whole lifetime, handed out by reference through Context, so
		/// values stored by one screen are still there for screens opened later.
		/// </summary>
		private Hashtable m_context = new Hashtable();
		private MainFileStorage m_mainStorage;
		private BusinessLogicProvider m_model;
		/// <summary>
		/// Error box shown by ShowError; it is the only control kept on the form across screen
		/// changes.
		/// </summary>
		private LabelButton m_messageBox;
		/// <summary>
		/// Gate for MainForm_Closing: while false every close request is cancelled, and Quit sets
		/// it to true before closing.
		/// </summary>
		public bool IsClosing = false;

		/// <summary>
		/// Native shell launcher from the Windows CE core library, used by ShowBrowser to start
		/// another program.
		/// </summary>
		[DllImport("coredll.dll", SetLastError=true)]
		private static extern bool ShellExecuteEx(ShellExecuteInfo ex);
		
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// Runs before any storage or configuration object is created, so every type code is
			// registered before anything can be loaded.
			RegisterSerializeableTypes();
			
			//Load configuration
			m_configStorage = new ConfigStorage();
			m_configStorage.Init();
	
			//Load localization
			m_localization = new Localization();
			m_localization.Load();
			
			//Initialize graphics
			SkinConfig skinConfig = m_configStorage.LoadSkin();

			// The skin is read from config storage, so config Init must already have run; the
			// graphics provider then feeds the control builder.
			m_graphicsProvider = new GraphicsProvider(skinConfig);
			m_controlBuilder = new ControlBuilder(m_graphicsProvider);
			m_mainStorage = new MainFileStorage();

			// The model receives this form as its IForm, so it can call back into Navigate,
			// ShowError and the other members below.
			m_model = new BusinessLogicProvider(m_configStorage,this, m_mainStorage);
			
			//Initialize form
			BackColor = skinConfig.BackgroundColor;
			// Margins scale with the screen: a width of 240 gives 240/120 = 2 pixels, and a height
			// of 320 gives 2 as well after integer division.
			BaseControl.HORIZONTAL_BORDER = m_configStorage.ScreenWidth/120;
			BaseControl.VERTICAL_BORDER = m_configStorage.ScreenHeight/120;

			// Added while the control list is still empty, so the error box sits at index 0;
			// ClearControls relies on that position.
			m_messageBox = CreateErrorBox();
			Controls.Add(m_messageBox.DrawingControl.WindowsControl);
						
			//Set language-specific properties
			CultureInfo culture = CultureInfo.CurrentCulture;
			// These static formatters are set once from the device culture, before any screen
			// exists, so every control built later uses the same number and date formats.
			Calculator.SetFormat(culture.NumberFormat);
			TransactionDate.SetFormat(culture.DateTimeFormat);
			DatePicker.SetFormat(culture.DateTimeFormat);
			Currency.SetFormat(culture.NumberFormat);
			DayOfWeekSchedule.FirstDayOfWeek = culture.DateTimeFormat.FirstDayOfWeek;

			// Localization is loaded earlier in the constructor, so these lookups can succeed;
			// they fill static label fields shared by every control instance.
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

		/// <summary>
		/// Builds the error box as a critical button centred horizontally near the top. For a 240
		/// by 320 screen: X = 240/8 = 30, Width = 240/4*3 = 180, leaving 30 pixels on each side; Y
		/// = 320/14 = 22 and Height = 320/7 = 45.
		/// </summary>
		private LabelButton CreateErrorBox()
		{
			ControlConfig config = new ControlConfig();
			config.ControlID = "errorbox";
			config.DrawingMode = DoubleBufferingMode.Off;
			config.IsDrawing = true;
			config.X = m_configStorage.ScreenWidth / 8;
			config.Y = m_configStorage.ScreenHeight / 14;
			config.Width = m_configStorage.ScreenWidth / 4 * 3;
			config.Height = m_configStorage.ScreenHeight / 7;

			LabelButton button = m_controlBuilder.CreateCriticalButton(config);
			// A click on the box only hides it; see messageBox_OnClick.
			button.OnClick += new OnControlEvent(messageBox_OnClick);

			return button;
		}

		/// <summary>
		/// Pairs each type that is written to storage with its own short code in the compact
		/// serializer. Keep every existing pairing unchanged and give any new type a code that is
		/// not used yet.
		/// </summary>
		private static void RegisterSerializeableTypes()
		{
			CompactSerialization.TypeSurrogateSelector.RegisterBuiltinSurrogates();

			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof (ITag), (short) 10001);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(Tag), (short) 10002);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(TagCollection), (short) 10003);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(TransactionEntry), (short) 10004);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(TransactionEntryCollection), (short) 10005);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(ScreenConfig), (short) 10007);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(SkinConfig), (short) 10008);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(ControlConfig), (short) 10009);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(Currency), (short) 10010);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(CurrencyRate), (short) 10011);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(CurrencySum), (short) 10012);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(AccountRootTag), (short) 10013);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(ExpenseRootTag), (short) 10014);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(IncomeRootTag), (short) 10015);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(CounterpartyRootTag), (short) 10016);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(CustomRootTag), (short) 10017);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(CurrencyCollection), (short) 10018);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(GeneralConfig), (short) 10019);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(CurrencyRateCollection), (short) 10020);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(TransactionListFilter), (short) 10021);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(DayOfMonthSchedule), (short) 10022);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(DayOfWeekSchedule), (short) 10023);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(WeekOfMonthSchedule), (short) 10024);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(NDaysSchedule), (short) 10025);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(SplitTag), (short) 10026);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(AccountTransferTag), (short) 10027);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(Budget), (short) 10028);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(DailyWindow), (short) 10029);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(WeeklyWindow), (short) 10030);
			CompactSerialization.CompactFormatterServices.RegisterCompactTypeSpecific(
				typeof(MonthlyWindow), (short) 10031);

			CompactSerialization.CompactFormatterServices.SetApplicatonVersion((int) 0);
			
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Tear-down order: the current screen first, then the graphics provider it drew with,
			// then the Windows controls, then the base form.
			m_currentScreen.Dispose();
			m_graphicsProvider.Dispose();
			ClearControls();
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ControlBox = false;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			
			this.Text = "Expenses";
			this.Closing += new CancelEventHandler(MainForm_Closing);
			this.Load += new EventHandler(MainForm_Load);
		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		static void Main() 
		{			
			Application.Run(new MainForm());
		}

		/// <summary>
		/// Adds the control's native window to the form when it has one and it is not already
		/// there, then recurses into the children. Children are visited even when the parent has no
		/// drawing control, and the Contains check keeps a shared window from being added twice.
		/// </summary>
		private void AddControl(IControl _control)
		{
			IDrawingControl dc = _control.DrawingControl;
			if(dc!=null && !this.Controls.Contains(dc.WindowsControl))
				this.Controls.Add(dc.WindowsControl);
			
			for(int i=0; i<_control.ChildControls.Count; ++i)
				AddControl(_control.ChildControls[i]);
		}

		/// <summary>
		/// Disposes every control from the top index down to 1, which skips index 0 (the error
		/// box). It then empties the list and adds the error box back, so it survives each screen
		/// change.
		/// </summary>
		private void ClearControls()
		{
			for(int i=this.Controls.Count-1; i>=1; --i)
				this.Controls[i].Dispose();

			this.Controls.Clear();
			
			this.Controls.Add(m_messageBox.DrawingControl.WindowsControl);
		}

		/// <summary>
		/// Order matters here. The old screen is disposed before its controls are removed, and the
		/// error box is hidden. The new screen is constructed from the configuration stored under
		/// the same id, its control tree is attached to the form, and only then is Init called,
		/// when the controls are already on the form.
		/// </summary>
		public void Navigate(string _screenID)
		{
			//close previous screen
			if (m_currentScreen != null)
			{
				m_currentScreen.Dispose();
				ClearControls();
			}
			ClearHints();

			//Navigate to view
			m_currentScreen = CreateScreen(_screenID);
			m_currentScreen.Construct(m_configStorage.LoadScreenConfig(_screenID), m_controlBuilder);
			for(int i=0; i<m_currentScreen.ChildControls.Count; ++i)
				AddControl(m_currentScreen.ChildControls[i] as IControl);

			m_currentScreen.Init();
		}

		public void ShowHint(string _message)
		{
		}

		/// <summary>
		/// The message stays on screen until it is clicked, until ClearHints runs, or until the
		/// next Navigate.
		/// </summary>
		public void ShowError(string _message)
		{
			m_messageBox.Label = _message;
			m_messageBox.Visible = true;
		}

		public void ClearHints()
		{
			m_messageBox.Visible = false;
		}

		public void SetTitle(string _text)
		{
			this.Text = _text;
		}

		public string GetLocalizedString(string _id)
		{
			return m_localization.GetString(_id);
		}
		
		/// <summary>
		/// Returns the localized key set for the Abc or Qwerty layout; any other mode throws
		/// ArgumentException.
		/// </summary>
		public string[] GetKeys(KeyboardMode _layout)
		{
			if (_layout == KeyboardMode.Abc)
				return m_localization.GetKeysAbc();
			else if (_layout == KeyboardMode.Qwerty)
				return m_localization.GetKeysQwerty();
			else
				throw new ArgumentException("invalid keyboard mode");
		}

		public void ShowWinMenu()
		{
			// Assigning a new empty MainMenu shows the native menu bar; HideWinMenu removes it
			// again by setting Menu to null.
			Menu = new MainMenu();
		}

		public void HideWinMenu()
		{
			Menu = null;
		}
		
		/// <summary>
		/// Sets the gate first, so the Closing handler lets the close go ahead and stops the model.
		/// </summary>
		public void Quit()
		{
			IsClosing = true;
			Close();
		}

		public Hashtable Context
		{
			get
			{
				return m_context;
			}
		}

		public string Title
		{
			get
			{
				return Text;
			}
		}

		/// <summary>
		/// Declared as a class, so the marshaller passes it to ShellExecuteEx by reference. The
		/// fields follow the order of the native structure, as the trailing comments show. cbSize
		/// of 60 equals the 15 fields at 4 bytes each on a 32-bit device.
		/// </summary>
		private sealed class ShellExecuteInfo
		{
			public uint cbSize = 60;																//DWORD		cbSize;
			public uint fMask = 0x440;																//ULONG		fMask;
			public IntPtr hwnd = IntPtr.Zero;														//HWND		hwnd;
			public IntPtr lpVerb = IntPtr.Zero;														//LPCTSTR	lpVerb;
			public IntPtr lpFile = IntPtr.Zero;														//LPCTSTR	lpFile;
			public IntPtr lpParameters = IntPtr.Zero;												//LPCTSTR	lpParameters;
			public IntPtr lpDirectory = IntPtr.Zero;												//LPCTSTR	lpDirectory;
			public int nShow = 0;																	//int		nShow;
			public IntPtr hInstApp = IntPtr.Zero;													//HINSTANCE	hInstApp;
			public IntPtr lpIDList = IntPtr.Zero;													//LPVOID	lpIDList;
			public IntPtr lpClass = IntPtr.Zero;													//LPCTSTR	lpClass;
			public IntPtr hkeyClass = IntPtr.Zero;													//HKEY		hkeyClass;
			public uint dwHotKey = 0;																//DWORD		dwHotKey;
			public IntPtr hIcon = IntPtr.Zero;														//HANDLE	hIcon;
			public IntPtr hProcess = IntPtr.Zero;													//HANDLE	hProcess;
		}

		/// <summary>
		/// Launches IExplore.exe with the address as its command-line parameter. Both strings get
		/// an explicit null terminator and are pinned as char arrays, so their memory cannot move
		/// while native code reads them. Each handle is freed after the call returns.
		/// </summary>
		public void ShowBrowser(string _addr)
		{
			ShellExecuteInfo info = new ShellExecuteInfo();
			GCHandle handleFile, handleParams;

			handleFile = GCHandle.Alloc(("IExplore.exe" + '\0').ToCharArray(), GCHandleType.Pinned);
			info.lpFile = (IntPtr) ((int) handleFile.AddrOfPinnedObject() + 4);
			info.nShow = 0;

			handleParams = new GCHandle();
			handleParams = GCHandle.Alloc((_addr + '\0').ToCharArray(), GCHandleType.Pinned);
			info.lpParameters = (IntPtr) ((int) handleParams.AddrOfPinnedObject() + 4);

			bool retval = ShellExecuteEx(info);

			if (handleFile.IsAllocated)
				handleFile.Free();

			if (handleParams.IsAllocated)
				handleParams.Free();
		}

		/// <summary>
		/// Asks for a destination path with a .csv filter; returns the chosen path, or an empty
		/// string if the dialog is cancelled.
		/// </summary>
		public string SelectFile()
		{
			SaveFileDialog sfd = new SaveFileDialog();
			sfd.Filter = "Excel |*.csv";
			sfd.FilterIndex = 1;

			if (sfd.ShowDialog() == DialogResult.OK)
				return sfd.FileName;
			else
				return string.Empty;
		}

		/// <summary>
		/// Maps a screen id to a new screen object, each given this form and the shared model. The
		/// same id also selects the stored layout in Navigate, so a new screen needs both a case
		/// here and a screen config. An unknown id throws ArgumentException.
		/// </summary>
		private IScreen CreateScreen(string _screenID)
		{
			switch(_screenID)
			{
				case "GeneralView":
					return new GeneralViewScreen(this,m_model);
				case "EditTransactionSum":
					return new EditTransactionSumScreen(this, m_model);
				case "EditTransactionTags":
					return new EditTransactionTagsScreen(this, m_model);
				case "EditTag":
					return new EditTagScreen(this, m_model);
				case "EditTransactionDate":
					return new EditTransactionDate(this, m_model);
				case "MainMenu":
					return new MainMenuScreen(this,m_model);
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
				case "About":
					return new AboutScreen(this, m_model);
			}

			throw new ArgumentException("invalid screen id " + _screenID);
		}

		/// <summary>
		/// Runs once the form loads. It turns on the list loading message, starts the model, and
		/// opens the account list as the first screen.
		/// </summary>
		private void MainForm_Load(object sender, EventArgs e)
		{
			ScrollList.DisplayLoadingMessage = true;

			m_model.Start();
		
			Navigate("AccountView");
		}

		/// <summary>
		/// Cancels any close request that did not come through Quit. Only a close that Quit allowed
		/// stops the model.
		/// </summary>
		private void MainForm_Closing(object sender, CancelEventArgs e)
		{
			if (!IsClosing)
				e.Cancel = true;
			else
				m_model.Stop();
		}


		private void messageBox_OnClick(IControl _sender)
		{
			m_messageBox.Visible = false;
		}
	}
}
