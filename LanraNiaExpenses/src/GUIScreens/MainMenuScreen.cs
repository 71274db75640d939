/*
 * Drives the main menu through one scroll list whose contents are swapped between the top-level
 * menu, two submenus and a temporary keyboard-layout picker. Each entry is a small action object:
 * the list displays its ToString text, and menuItemClick calls its DoAction on selection, which
 * either navigates to another screen by ID or replaces the list contents. The nested actions reach
 * the screen through the static ActiveScreen cast to MainMenuScreen, so they only work while this
 * screen is active. Construct must run before Init, because Init fills the list control that
 * Construct creates.
 */
using System;
using System.Collections;

using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	/// <summary>
	/// Главный экран - гланвое меню
	/// </summary>
	public sealed class MainMenuScreen : BaseScreen, IScreen
	{
		#region Constructor
		public MainMenuScreen( IForm _form, IBusinessLogicProvider _business ) : base( _form, _business )
		{
			// The form is kept separately because Quit and EmptyExit are called on it directly.
			m_form = _form;
		}
		#endregion

		#region Properties and fields
		public const string MENU_SCREEN_ID = "MainMenu";
		/// <summary>
		/// The single list control reused for every menu level; the action objects decide which
		/// ArrayList it shows.
		/// </summary>
		ScrollList m_menuCtrl;
		IForm m_form;
		LabelButton m_applyBtn;
		LabelButton m_discardBtn;
		LabelButton m_menuBtn;
		LabelButton m_exitBtn;
		ScrollButton m_upBtn;
		ScrollButton m_downBtn;
		ControlBuilder m_builder;
		/// <summary>
		/// Built in Init and restored by MenuActionCloseSubMenu and CancelEdit.
		/// </summary>
		ArrayList m_mainMenu;
		/// <summary>
		/// Holds the open submenu, or null while the top level is showing; CancelEdit uses it to
		/// pick which list to restore.
		/// </summary>
		ArrayList m_subMenu;
		
		public string ID
		{
			get { return MainMenuScreen.MENU_SCREEN_ID; }
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Factory handed to ScrollList.CreateControls; it builds each row from the menu_entry
		/// config as a navigation button that is sticky and always selected.
		/// </summary>
		private IBusinessControl CreateListItem( ControlConfig _config )
		{
			LabelButton button = m_builder.CreateNavButton( _config );
			button.Sticky = true;
			button.AlwaysSelected = true;
			return button;
		}
		#endregion

		#region IScreen Members

		public void Construct( ScreenConfig _config, ControlBuilder _builder )
		{
			m_builder = _builder;

			ScrollList menu_list = _builder.CreateScrollList( _config.GetControlConfig( "menu_list" ) );
			menu_list.CreateControls( _config.GetControlConfig( "menu_entry" ), new ScrollList.CreateControl( CreateListItem ) );
			menu_list.OnSelectionChanged += new OnControlEvent( menuItemClick );
	
			ChildControls.Add( menu_list );

			// The scroll buttons are wired straight to the list: up maps to the negative handlers
			// and down to the positive ones, small change to small and big change to big.
			ScrollButton up_btn = _builder.CreateScrollButton( _config.GetControlConfig( "scroll_up" ) );
			up_btn.OnSmallChange += new OnControlEvent( menu_list.OnSmallNegative );
			up_btn.OnBigChange += new OnControlEvent( menu_list.OnBigNegative );
			ChildControls.Add( up_btn );

			ScrollButton down_btn = _builder.CreateScrollButton( _config.GetControlConfig( "scroll_down" ) );
			down_btn.OnSmallChange += new OnControlEvent( menu_list.OnSmallPositive );
			down_btn.OnBigChange += new OnControlEvent( menu_list.OnBigPositive );
			ChildControls.Add( down_btn );

			m_menuCtrl = menu_list;
			m_upBtn = up_btn;
			m_downBtn = down_btn;



			LabelButton exit_btn = _builder.CreateCriticalButton( _config.GetControlConfig( "quit" ) );
			exit_btn.Label = GetLocalizedString( "quit" );
			exit_btn.OnClick += new OnControlEvent( exitBtn_OnClick );
			ChildControls.Add( exit_btn );

			LabelButton menu_btn = _builder.CreateNavButton( _config.GetControlConfig( "menu" ) );
			menu_btn.Label = GetLocalizedString( "menu" );
			menu_btn.Sticky = true;
			// Selected and AlwaysSelected keep this button highlighted; clicking it leaves the
			// screen through NavigateBack.
			menu_btn.Selected = true;
			menu_btn.AlwaysSelected = true;
			menu_btn.OnClick += new OnControlEvent( menuBtn_OnClick );
			ChildControls.Add( menu_btn );

			m_exitBtn = exit_btn;
			m_menuBtn = menu_btn;


			// The apply and cancel buttons stay hidden until SelectKeyboardLayout shows them; what
			// they do comes from the action object that method stores in their Object, run by
			// actionButtonClick.
			m_applyBtn = _builder.CreateNavButton( _config.GetControlConfig( "apply" ) );
			m_applyBtn.Visible = false;
			m_applyBtn.OnClick += new OnControlEvent( actionButtonClick );
			ChildControls.Add( m_applyBtn );

			m_discardBtn = _builder.CreateNavButton( _config.GetControlConfig( "cancel" ) );
			m_discardBtn.Visible = false;
			m_discardBtn.OnClick += new OnControlEvent( actionButtonClick );
			ChildControls.Add( m_discardBtn );
			SetTitle( GetLocalizedString( "main menu" ) );
		}

		private void menuBtn_OnClick(IControl _sender)
		{
			NavigateBack();
		}


		private void exitBtn_OnClick(IControl _sender)
		{
			m_form.Quit();
		}


		/// <summary>
		/// The order of adds is the display order; the last entry leaves the screen rather than
		/// closing a submenu.
		/// </summary>
		private ArrayList CreateMenuList()
		{
			ArrayList list = new ArrayList();
			list.Add( new MenuActionReports() );
			list.Add( new MenuActionFilter() );
			list.Add( new MenuActionLists() );
			list.Add( new MenuActionOptions() );
			list.Add( new MenuActionAbout() );
			list.Add( new MenuActionCloseMenu() );
			return list;
		}
		
			

		/// <summary>
		/// Ends with MenuActionCloseSubMenu, which switches the list back to m_mainMenu.
		/// </summary>
		private ArrayList CreateListsMenuList()
		{
			ArrayList list = new ArrayList();
			list.Add( new MenuActionRates() );
			list.Add( new MenuActionExpenseList() );
			list.Add( new MenuActionIncomeList() );
			list.Add( new MenuActionCounterpartyList() );
			list.Add( new MenuActionCustomTagList() );
			list.Add( new MenuActionCurrencyList() );
			list.Add( new MenuActionAccountList() );
			list.Add( new MenuActionSpecialTagsList() );
			list.Add( new MenuActionCloseSubMenu() );
			return list;
		}


		private class MenuActionCurrencyList : IActionObjet
		{
			public void DoAction()
			{
				// Screens are reached by string ID, so each string must equal the target screen's
				// ID; for example "About" matches AboutScreen.ABOUT_SCREEN_ID.
				ActiveScreen.Navigate( "CurrencyList" );
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "Currencies" );
			}
		}


		private class MenuActionAccountList : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = (MainMenuScreen)ActiveScreen;
				screen.NavigateTagList( new TagCategory[] { TagCategory.Account }, screen.GetLocalizedString( "accounts" )  );
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "Accounts" );
			}
		}

		private class MenuActionCounterpartyList : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = (MainMenuScreen)ActiveScreen;
				screen.NavigateTagList( new TagCategory[] { TagCategory.Counterparty }, screen.GetLocalizedString( "payees" )  );
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "Payees" );
			}
		}

		private class MenuActionIncomeList : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = (MainMenuScreen)ActiveScreen;
				screen.NavigateTagList( new TagCategory[] { TagCategory.Income }, screen.GetLocalizedString( "incomes" )  );
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "Incomes" );
			}
		}

		private class MenuActionExpenseList : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = (MainMenuScreen)ActiveScreen;
				screen.NavigateTagList( new TagCategory[] { TagCategory.Expense }, screen.GetLocalizedString( "expenses" )  );
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "Expenses" );
			}
		}

		private class MenuActionSpecialTagsList : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = (MainMenuScreen)ActiveScreen;
				// The special list covers two categories, split and account transfer.
				screen.NavigateTagList( new TagCategory[] { TagCategory.Split, TagCategory.Transfer }, screen.GetLocalizedString( "special" )  );
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "Special categories" );
			}
		}

		private class MenuActionCustomTagList : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = (MainMenuScreen)ActiveScreen;
				screen.NavigateTagList( new TagCategory[] { TagCategory.Custom }, screen.GetLocalizedString( "tags" )  );
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "Tags" );
			}
		}


		private class MenuActionCloseMenu : IActionObjet
		{
			public void DoAction()
			{
				ActiveScreen.NavigateBack();
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "back" );
			}
		}


		/// <summary>
		/// Swaps the list to the options submenu and resets the selection to the first row;
		/// m_subMenu records it so CancelEdit can return here after the keyboard picker.
		/// </summary>
		private class MenuActionOptions : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = (MainMenuScreen)ActiveScreen;
				screen.m_subMenu = screen.CreateOptionsMenuList();
				screen.m_menuCtrl.List = screen.m_subMenu;
				screen.m_menuCtrl.Init( 0 );
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "Options" );
			}
		}

		private class MenuActionLists : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = (MainMenuScreen)ActiveScreen;
				screen.m_subMenu = screen.CreateListsMenuList();
				// ShowPosition is set to true here and nothing in this file sets it back, so it
				// stays on after returning to the main menu or opening Options.
				screen.m_menuCtrl.ShowPosition = true;
				screen.m_menuCtrl.List = screen.m_subMenu;
				screen.m_menuCtrl.Init( 0 );
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "Lists" );
			}
		}


		private class MenuActionFilter : IActionObjet
		{
			public void DoAction()
			{
				ActiveScreen.Navigate( "FilterList" );
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "Filter" );
			}
		}

		private class MenuActionReports : IActionObjet
		{
			public void DoAction()
			{
				ActiveScreen.Navigate( "ReportList" );
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "Reports" );
			}
		}


		private class MenuActionRates : IActionObjet
		{
			public void DoAction()
			{
				ActiveScreen.Navigate( "RateList" );
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "Currency rates" );
			}
		}


		private class MenuActionAbout : IActionObjet
		{
			public void DoAction()
			{
				ActiveScreen.Navigate( "About" );
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "About" );
			}
		}


		private class MenuActionKeyboardLayout : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = (MainMenuScreen)ActiveScreen;
				screen.SelectKeyboardLayout();
			}

			/// <summary>
			/// The row text shows the currently configured layout, and it is empty for any mode
			/// other than Windows or ABC.
			/// </summary>
			public override string ToString()
			{
				return KeyboardModeToString.GetString( ((MainMenuScreen)ActiveScreen).m_businessLogic.Config.KeyboardLayout );
			}
		}


		private class MenuActionStoragePath : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = (MainMenuScreen)ActiveScreen;
				screen.SelectStorageFolder();
			}

			public override string ToString()
			{
				// Long labels are cut to 32 characters plus "...": a 40-character label and path
				// becomes its first 32 characters followed by the dots, 35 in all.
				string text = ActiveScreen.GetLocalizedString( "Storage path: " ) + ((MainMenuScreen)ActiveScreen).m_businessLogic.Config.StorageFilesFolder;
				if( text.Length > 32 )
					text = text.Substring( 0, 32 ) + "...";
				return text;
			}
		}


		private class MenuActionExportToCSV : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = (MainMenuScreen)ActiveScreen;
				screen.SelectExportFile();
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "Export to Excel (.csv)" );
			}
		}


		private class MenuActionPurge : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = (MainMenuScreen)ActiveScreen;
				screen.Purge();
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "Purge filtered transactions" );
			}
		}


		private class MenuActionCloseSubMenu : IActionObjet
		{
			public void DoAction()
			{
				// Clearing m_subMenu makes a later CancelEdit restore the main menu; Init(0) moves
				// the selection back to the first row.
				MainMenuScreen screen = (MainMenuScreen)ActiveScreen;
				screen.m_menuCtrl.List = screen.m_mainMenu;
				screen.m_subMenu = null;
				screen.m_menuCtrl.Init( 0 );
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "back" );
			}
		}


		private ArrayList CreateOptionsMenuList()
		{
			ArrayList list = new ArrayList();
			list.Add( new MenuActionKeyboardLayout() );
			list.Add( new MenuActionStoragePath() );
			list.Add( new MenuActionExportToCSV() );
			list.Add( new MenuActionPurge() );
			list.Add( new MenuActionCloseSubMenu() );
			return list;
		}


		/// <summary>
		/// Rebuilds the top-level entries on each call and selects the first row.
		/// </summary>
		public void Init()
		{
			m_mainMenu = CreateMenuList();
			m_menuCtrl.List = m_mainMenu;
			m_menuCtrl.Init( 0 );
		}

		protected override void ScreenDispose()
		{
		}
		#endregion

		#region Menu items

		/// <summary>
		/// Entries that are not action objects, such as the KeyboardModeToString rows of the layout
		/// picker, are ignored, so picking a layout only moves the selection until apply is
		/// pressed.
		/// </summary>
		private void menuItemClick( IControl _sender )
		{
			IActionObjet obj = ((ScrollList)_sender).SelectedObject as IActionObjet;
			if( obj != null )
				obj.DoAction();
		}

		private void actionButtonClick( IControl _sender )
		{
			IActionObjet obj = ((IBusinessControl)_sender).Object as IActionObjet;
			if( obj != null )
				obj.DoAction();
		}

		/// <summary>
		/// Undoes what SelectKeyboardLayout changes: it hides apply and cancel, shows the exit,
		/// menu and scroll buttons again, and puts back the submenu or main menu that was showing.
		/// </summary>
		private void CancelEdit()
		{
			ClearHints();
			SetTitle( GetLocalizedString( "main menu" ) );
			m_applyBtn.Visible = false;
			m_discardBtn.Visible = false;
			m_exitBtn.Visible = true;
			m_menuBtn.Visible = true;
			m_upBtn.Visible = m_downBtn.Visible = true;
			if( m_subMenu != null )
				m_menuCtrl.List = m_subMenu;
			else
				m_menuCtrl.List = m_mainMenu;
			m_menuCtrl.Init( 0 );
		}

		/// <summary>
		/// The categories go into the shared Context under CONTEXT_KEY_ROOT_TAG before navigating,
		/// so the tag-list screen can read them; swapping the two steps would navigate without
		/// them.
		/// </summary>
		private void NavigateTagList( TagCategory[] _coll, string _title )
		{
			ActiveScreen.Context[CONTEXT_KEY_ROOT_TAG] = _coll;
			ActiveScreen.Navigate( "TagList", _title );
		}

		/// <summary>
		/// Replaces the menu with two layout choices and preselects the configured one; for any
		/// other mode Init(0) selects the first row. The normal buttons are hidden so that only
		/// apply or cancel leaves the picker.
		/// </summary>
		public void SelectKeyboardLayout()
		{
			ArrayList list = new ArrayList( 4 );
			KeyboardModeToString obj1 = new KeyboardModeToString( KeyboardMode.Windows );
			KeyboardModeToString obj2 = new KeyboardModeToString( KeyboardMode.ABC );
			list.Add( obj1 );
			list.Add( obj2 );
			m_menuCtrl.List = list;
		
			m_applyBtn.Object = new ButtonActionApplyKeyboardLayout();
			m_discardBtn.Object = new ButtonActionCancelEdit();

			switch( m_businessLogic.Config.KeyboardLayout )
			{
				case KeyboardMode.Windows:
				{
					m_menuCtrl.SelectedObject = obj1;
					break;
				}
				case KeyboardMode.ABC:
				{
					m_menuCtrl.SelectedObject = obj2;
					break;
				}
				default:
				{
					m_menuCtrl.Init( 0 );
					break;
				}
			}

			m_exitBtn.Visible = false;
			m_menuBtn.Visible = false;
			m_upBtn.Visible = m_downBtn.Visible = false;
			m_applyBtn.Visible = true;
			m_discardBtn.Visible = true;

			SetTitle( GetLocalizedString( "keys layout" ) );
		}

		/// <summary>
		/// Nothing happens on a null or empty path. The filter from Context is cast with as, so a
		/// missing or differently typed entry is passed as null.
		/// </summary>
		public void SelectExportFile()
		{
			string _file = SelectFile();
			if( _file != null && _file != string.Empty )
				m_businessLogic.ExportToCSV( _file, Context[CONTEXT_KEY_FILTER] as ITransactionFilter, new OperationResult( ExportResult ) );
		}

		/// <summary>
		/// Whatever message the export callback returns is localized and shown through ShowError.
		/// </summary>
		private void ExportResult( string _errorMessage, object _operatedObject )
		{
			ShowError( GetLocalizedString( _errorMessage ) );
		}

		/// <summary>
		/// Saving the folder and then calling RebindList refreshes the row text, so the
		/// storage-path entry shows the new value. If the folder already holds config.stor, joined
		/// with a backslash, the user is asked, and answering Yes ends the application through
		/// EmptyExit.
		/// </summary>
		public void SelectStorageFolder()
		{
			string _folder = SelectFolder();
			if( _folder != null && _folder != string.Empty )
			{
				m_businessLogic.Config.StorageFilesFolder = _folder;
				m_menuCtrl.RebindList();
				if( System.IO.File.Exists( m_businessLogic.Config.StorageFilesFolder + "\\config.stor" ) )
				{
					if( YesNoDialog( GetLocalizedString( "galsatro DB files were found in target folder. Click Yes to use them on next launch. Click No to overwrite them." ) ) )
						m_form.EmptyExit();
				}
			}
		}

		/// <summary>
		/// Wraps a layout mode so that the list can display it through ToString while the apply
		/// action reads Mode back.
		/// </summary>
		public sealed class KeyboardModeToString
		{
			public KeyboardMode Mode;

			public KeyboardModeToString( KeyboardMode _mode )
			{
				Mode = _mode;
			}

			public override string ToString()
			{
				return GetString( Mode );
			}

			public static string GetString( KeyboardMode _mode )
			{
				switch( _mode )
				{
					case KeyboardMode.ABC:
						return BaseScreen.ActiveScreen.GetLocalizedString( "Keyboard: built-in ABCDEF" );
					case KeyboardMode.Windows:
						return BaseScreen.ActiveScreen.GetLocalizedString( "Keyboard: Windows standard" );
					default:
						return "";
				}
			}
		}

		/// <summary>
		/// If the selection is not a layout wrapper, the config is left unchanged, but the screen
		/// still returns to its normal state through CancelEdit.
		/// </summary>
		private class ButtonActionApplyKeyboardLayout : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = (MainMenuScreen)ActiveScreen;
				KeyboardModeToString obj = screen.m_menuCtrl.SelectedObject as KeyboardModeToString;
				if( obj != null )
					screen.m_businessLogic.Config.KeyboardLayout = obj.Mode;
				screen.CancelEdit();
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "apply" );
			}
		}

		private class ButtonActionCancelEdit : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = (MainMenuScreen)ActiveScreen;
				screen.CancelEdit();
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString( "cancel" );
			}
		}

		/// <summary>
		/// Purging needs a TransactionListFilter in Context; any other value or none shows an error
		/// and returns, and the purge runs only after the user confirms.
		/// </summary>
		public void Purge()
		{
			TransactionListFilter filter = Context[CONTEXT_KEY_FILTER] as TransactionListFilter;
			if( filter == null )
			{
				ShowError( GetLocalizedString( "filter not defined" ) );
				return;
			}
			if( YesNoDialog( GetLocalizedString( "Purge filtered transactions?" ) ) )
			{
				m_businessLogic.Purge( filter, new OperationResult( PurgeResult ) );
			}
		}

		/// <summary>
		/// When the callback supplies a DateTime, its short date is appended to the localized
		/// message; otherwise the message is shown alone.
		/// </summary>
		private void PurgeResult( string _errorMessage, object _operatedObject )
		{
			string date = string.Empty;
			if( _operatedObject is DateTime )
				date = ((DateTime)_operatedObject).ToShortDateString();
			ShowError( GetLocalizedString( _errorMessage ) + date );
		}
		#endregion
	}
}
