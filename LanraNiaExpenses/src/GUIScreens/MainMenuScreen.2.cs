/*
 * Shows the main menu as one scroll list of action objects and runs whichever entry the user
 * selects. Construct builds the list, its scroll buttons, the quit and menu buttons, and hidden
 * apply and discard buttons; Init must follow it to fill the list with the top-level menu. Each
 * entry is a nested class whose ToString gives its localized label and whose DoAction navigates to
 * another screen, swaps the list for a submenu, or starts the keyboard-layout edit mode.
 * CancelEdit ends that mode and puts back the normal buttons and the open menu. The nested actions
 * reach the screen through ActiveScreen cast to MainMenuScreen, so they only work while this
 * screen is the active one.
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
	/// Main menu screen
	/// </summary>
	public sealed class MainMenuScreen : BaseScreen, IScreen
	{
		public const string MENU_SCREEN_ID = "MainMenu";

		/// <summary>
		/// One list control serves the main menu, the submenus and the keyboard choices; only its
		/// List property is swapped and Init(0) resets the selection to the first row.
		/// </summary>
		private ScrollList			m_menuCtrl;
		private IForm				m_form;

		private LabelButton			m_applyBtn;
		private LabelButton			m_discardBtn;
		private LabelButton			m_menuBtn;
		private LabelButton			m_exitBtn;

		private ScrollButton		m_upBtn;
		private ScrollButton		m_downBtn;

		private ControlBuilder		m_builder;

		/// <summary>
		/// m_mainMenu is built by Init; m_subMenu holds the open submenu, or null while the main
		/// menu shows, and CancelEdit uses it to choose which list to restore.
		/// </summary>
		private ArrayList			m_mainMenu;
		private ArrayList			m_subMenu;

		public MainMenuScreen(IForm _form, IBusinessLogicProvider _business) : base(_form, _business)
		{
			m_form = _form;
		}

		public string ID
		{
			get { return MENU_SCREEN_ID; }
		}

		/// <summary>
		/// Row factory handed to CreateControls: each row is a nav button made sticky and always
		/// selected.
		/// </summary>
		private IBusinessControl CreateListItem(ControlConfig _config)
		{
			LabelButton lblBtn = m_builder.CreateNavButton(_config);
			lblBtn.Sticky = true;
			lblBtn.AlwaysSelected = true;
			return lblBtn;
		}

		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			// CreateListItem reads m_builder, so it is stored before CreateListItem is handed to
			// CreateControls.
			m_builder = _builder;

			// list with scroll buttons
			ScrollList menuCtrl = _builder.CreateScrollList(_config.GetControlConfig("menu_list"));
			menuCtrl.CreateControls(_config.GetControlConfig("menu_entry"), CreateListItem);
			// Selecting a row runs its action through menuItemClick.
			menuCtrl.OnSelectionChanged += new OnControlEvent(menuItemClick);

			ChildControls.Add(menuCtrl);

			ScrollButton upBtn = _builder.CreateScrollButton(_config.GetControlConfig("scroll_up"));
			// The up button drives the negative moves and the down button the positive ones, with
			// small and big steps wired separately.
			upBtn.OnSmallChange += new OnControlEvent(menuCtrl.OnSmallNegative);
			upBtn.OnBigChange += new OnControlEvent(menuCtrl.OnBigNegative);
			ChildControls.Add(upBtn);

			ScrollButton downBtn = _builder.CreateScrollButton(_config.GetControlConfig("scroll_down"));
			downBtn.OnSmallChange += new OnControlEvent(menuCtrl.OnSmallPositive);
			downBtn.OnBigChange += new OnControlEvent(menuCtrl.OnBigPositive);
			ChildControls.Add(downBtn);

			m_menuCtrl = menuCtrl;
			m_upBtn = upBtn;
			m_downBtn = downBtn;

			// exit button
			LabelButton exitBtn = _builder.CreateCriticalButton(_config.GetControlConfig("quit"));
			exitBtn.Label = GetLocalizedString("quit");
			exitBtn.OnClick+= new OnControlEvent(exitBtn_OnClick);

			ChildControls.Add(exitBtn);

			// menu button
			LabelButton menuBtn = _builder.CreateNavButton(_config.GetControlConfig("menu"));
			menuBtn.Label = GetLocalizedString("menu");
			// The menu button starts selected and stays so; clicking it navigates back, just as
			// the "back" entry does.
			menuBtn.Sticky = true;
			menuBtn.Selected = true;
			menuBtn.AlwaysSelected = true;
			menuBtn.OnClick += new OnControlEvent(menuBtn_OnClick);

			ChildControls.Add(menuBtn);

			m_exitBtn = exitBtn;
			m_menuBtn = menuBtn;

			// apply button
			m_applyBtn = _builder.CreateNavButton(_config.GetControlConfig("apply"));
			// Apply and discard stay hidden until an edit mode; both route to actionButtonClick,
			// which runs whatever action object SelectKeyboardLayout stored on the button.
			m_applyBtn.Visible = false;
			m_applyBtn.OnClick += new OnControlEvent(actionButtonClick);
			ChildControls.Add(m_applyBtn);

			// discard button
			m_discardBtn = _builder.CreateNavButton(_config.GetControlConfig("cancel"));
			m_discardBtn.Visible = false;
			m_discardBtn.OnClick += new OnControlEvent(actionButtonClick);
			ChildControls.Add(m_discardBtn);

			SetTitle(GetLocalizedString("main menu"));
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
		/// Top-level entries in display order; the last one leaves the menu.
		/// </summary>
		private ArrayList CreateMenuList()
		{
			ArrayList list = new ArrayList();
			list.Add(new MenuActionReports());
			list.Add(new MenuActionFilter());
			list.Add(new MenuActionLists());
			list.Add(new MenuActionOptions());
			list.Add(new MenuActionAbout());
			list.Add(new MenuActionCloseMenu());
			return list;
		}

		private sealed class MenuActionCurrencyList : IActionObjet
		{
			public void DoAction()
			{
				ActiveScreen.Navigate("CurrencyList");
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Currencies");
			}
		}

		/// <summary>
		/// Each tag-list action passes its categories and a localized title to NavigateTagList.
		/// </summary>
		private sealed class MenuActionAccountList : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = ((MainMenuScreen)ActiveScreen);
				screen.NavigateTagList(new TagCategory[] {TagCategory.Self}, screen.GetLocalizedString("accounts"));
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Accounts");
			}
		}

		/// <summary>
		/// Stores the category array in the active screen's context under CONTEXT_KEY_ROOT_TAG
		/// before calling Navigate, so the value is already there when the TagList navigation
		/// starts.
		/// </summary>
		private void NavigateTagList(TagCategory[] _coll, string _title)
		{
			BaseScreen.ActiveScreen.Context[CONTEXT_KEY_ROOT_TAG] = _coll;
			BaseScreen.ActiveScreen.Navigate("TagList", _title);
		}

		private sealed class MenuActionCounterpartyList : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = ((MainMenuScreen)ActiveScreen);
				screen.NavigateTagList(new TagCategory[] { TagCategory.Payee }, screen.GetLocalizedString("payees"));
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Payees");
			}
		}

		private sealed class MenuActionIncomeList : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = ((MainMenuScreen)ActiveScreen);
				screen.NavigateTagList(new TagCategory[] { TagCategory.Income }, screen.GetLocalizedString("incomes"));
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Incomes");
			}
		}

		private sealed class MenuActionExpenseList : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = ((MainMenuScreen)ActiveScreen);
				screen.NavigateTagList(new TagCategory[] { TagCategory.Expense }, screen.GetLocalizedString("expenses"));
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Expenses");
			}
		}

		private sealed class MenuActionSpecialTagsList : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = ((MainMenuScreen)ActiveScreen);
				// This entry groups two categories, Transfer and Currency, into one list.
				screen.NavigateTagList(new TagCategory[] { TagCategory.Transfer, TagCategory.Currency }, screen.GetLocalizedString("special"));
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Special categories");
			}
		}

		private sealed class MenuActionCustomTagList : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = ((MainMenuScreen)ActiveScreen);
				screen.NavigateTagList(new TagCategory[] { TagCategory.Project }, screen.GetLocalizedString("tags"));
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Tags");
			}
		}

		private sealed class MenuActionCloseMenu : IActionObjet
		{
			public void DoAction()
			{
				ActiveScreen.NavigateBack();
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("back");
			}
		}

		private sealed class MenuActionOptions : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = ((MainMenuScreen)ActiveScreen);
				// Recording the submenu in m_subMenu lets CancelEdit return here after an edit
				// mode.
				screen.m_subMenu = screen.CreateOptionsMenuList();
				screen.m_menuCtrl.List = screen.m_subMenu;
				screen.m_menuCtrl.Init(0);
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Options");
			}
		}

		private sealed class MenuActionLists : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = ((MainMenuScreen)ActiveScreen);
				screen.m_subMenu = screen.CreateListsMenuList();
				// Only the Lists submenu turns on ShowPosition.
				screen.m_menuCtrl.ShowPosition = true;
				screen.m_menuCtrl.List = screen.m_subMenu;
				screen.m_menuCtrl.Init(0);
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Lists");
			}
		}

		private sealed class MenuActionFilter : IActionObjet
		{
			public void DoAction()
			{
				ActiveScreen.Navigate("FilterList");
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Filter");
			}
		}

		private sealed class MenuActionReports : IActionObjet
		{
			public void DoAction()
			{
				ActiveScreen.Navigate("ReportList");
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Reports");
			}
		}

		private sealed class MenuActionRates : IActionObjet
		{
			public void DoAction()
			{
				ActiveScreen.Navigate("RateList");
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Currency rates");
			}
		}

		private sealed class MenuActionAbout : IActionObjet
		{
			public void DoAction()
			{
				ActiveScreen.Navigate("About");
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("About");
			}
		}

		private sealed class MenuActionKeyboardLayout : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = ((MainMenuScreen)ActiveScreen);
				// The label tracks the current layout, so the row text is taken from the config
				// each time ToString runs.
				screen.SelectKeyboardLayout();
			}

			public override string ToString()
			{
				MainMenuScreen screen = ((MainMenuScreen)ActiveScreen);
				return KeyboardModeToString.GetString(screen.m_businessLogic.Config.KeyboardLayout);
			}
		}

		private sealed class MenuActionExportToCSV : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = ((MainMenuScreen)ActiveScreen);
				screen.SelectExportFile();
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("Export to Excel (.csv)");
			}
		}

		private sealed class MenuActionCloseSubMenu : IActionObjet
		{
			public void DoAction()
			{
				// Restores the main list and clears m_subMenu, so a later CancelEdit restores the
				// main menu rather than this submenu.
				MainMenuScreen screen = ((MainMenuScreen)ActiveScreen);
				screen.m_menuCtrl.List = screen.m_mainMenu;
				screen.m_subMenu = null;
				screen.m_menuCtrl.Init(0);
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("back");
			}
		}

		/// <summary>
		/// Lists submenu in display order, ending with a back entry that returns to the main menu.
		/// </summary>
		private ArrayList CreateListsMenuList()
		{
			ArrayList list = new ArrayList();
			list.Add(new MenuActionRates());
			list.Add(new MenuActionExpenseList());
			list.Add(new MenuActionIncomeList());
			list.Add(new MenuActionCounterpartyList());
			list.Add(new MenuActionCustomTagList());
			list.Add(new MenuActionCurrencyList());
			list.Add(new MenuActionAccountList());
			list.Add(new MenuActionSpecialTagsList());
			list.Add(new MenuActionCloseSubMenu());
			return list;
		}

		private ArrayList CreateOptionsMenuList()
		{
			ArrayList list = new ArrayList();
			list.Add(new MenuActionKeyboardLayout());
			list.Add(new MenuActionExportToCSV());
			list.Add(new MenuActionCloseSubMenu());
			return list;
		}

		/// <summary>
		/// Builds a new main menu list on every call and selects its first row; m_menuCtrl must
		/// already exist, so Construct has to run first.
		/// </summary>
		public void Init()
		{
			m_mainMenu = CreateMenuList();

			m_menuCtrl.List = m_mainMenu;
			m_menuCtrl.Init(0);
		}

		protected override void ScreenDispose()
		{
		}

		/// <summary>
		/// Rows that are not action objects, such as the KeyboardModeToString rows, are ignored, so
		/// picking a layout only moves the selection until apply is pressed.
		/// </summary>
		private void menuItemClick(IControl _sender)
		{
			ScrollList ctrl = ((ScrollList)_sender);
			IActionObjet obj = ctrl.SelectedObject as IActionObjet;
			if (obj != null)
				obj.DoAction();
		}

		/// <summary>
		/// The action comes from the button's Object, not from the list selection.
		/// </summary>
		private void actionButtonClick(IControl _sender)
		{
			IActionObjet obj = ((IBusinessControl)_sender).Object as IActionObjet;
			if (obj != null)
				obj.DoAction();
		}

		/// <summary>
		/// Leaves edit mode: the title, hints and buttons return to menu state, and the list goes
		/// back to the open submenu if there is one, else the main menu. For example, after
		/// changing the layout from Options, m_subMenu still holds the options list, so the user
		/// lands on Options with its first row selected.
		/// </summary>
		private void CancelEdit()
		{
			ClearHints();
			SetTitle(GetLocalizedString("main menu"));

			m_applyBtn.Visible = false;
			m_discardBtn.Visible = false;

			m_exitBtn.Visible = true;
			m_menuBtn.Visible = true;

			m_upBtn.Visible = m_downBtn.Visible = true;

			if (m_subMenu != null)
				m_menuCtrl.List = m_subMenu;
			else
				m_menuCtrl.List = m_mainMenu;

			m_menuCtrl.Init(0);
		}

		/// <summary>
		/// Wraps a keyboard mode so it can sit in the list, with its localized name as the row
		/// label; GetString returns an empty string for a mode other than ABC, QWERTY or Windows.
		/// </summary>
		public sealed class KeyboardModeToString
		{
			public KeyboardMode Mode;

			public KeyboardModeToString(KeyboardMode _mode)
			{
				Mode = _mode;
			}

			public override string ToString()
			{
				return GetString(Mode);
			}

			public static string GetString(KeyboardMode _mode)
			{
				switch (_mode)
				{
					case KeyboardMode.ABC:
						return BaseScreen.ActiveScreen.GetLocalizedString("Keyboard: built-in ABCDEF");
					case KeyboardMode.QWERTY:
						return BaseScreen.ActiveScreen.GetLocalizedString("Keyboard: built-in QWERTY");
					case KeyboardMode.Windows:
						return BaseScreen.ActiveScreen.GetLocalizedString("Keyboard: Windows standard");
				}
				return "";
			}

		}

		/// <summary>
		/// If no KeyboardModeToString row is selected, the config stays unchanged, but edit mode is
		/// still left.
		/// </summary>
		private sealed class ButtonActionApplyKeyboardLayout : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = ((MainMenuScreen)ActiveScreen);
				KeyboardModeToString string_val = screen.m_menuCtrl.SelectedObject as KeyboardModeToString;
				if (string_val != null)
					screen.m_businessLogic.Config.KeyboardLayout = string_val.Mode;

				screen.CancelEdit();
			}

			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("apply");
			}
		}

		private sealed class ButtonActionCancelEdit : IActionObjet
		{
			public void DoAction()
			{
				MainMenuScreen screen = ((MainMenuScreen)ActiveScreen);
				screen.CancelEdit();
			}
			public override string ToString()
			{
				return ActiveScreen.GetLocalizedString("cancel");
			}
		}

		/// <summary>
		/// Switches the list into a chooser with only Windows and ABC rows and arms apply and
		/// discard with their actions. The current layout is preselected by its wrapper object;
		/// QWERTY or any other mode has no row, so Init(0) selects the first row, Windows, instead.
		/// Navigation, quit and scroll buttons are hidden while the choice is open.
		/// </summary>
		public void SelectKeyboardLayout()
		{
			ArrayList keyboardList = new ArrayList(4);

			KeyboardModeToString winmode = new KeyboardModeToString(KeyboardMode.Windows);
			KeyboardModeToString abcmode = new KeyboardModeToString(KeyboardMode.ABC);

			keyboardList.Add(winmode);
			keyboardList.Add(abcmode);

			m_menuCtrl.List = keyboardList;
			m_applyBtn.Object = new ButtonActionApplyKeyboardLayout();
			m_discardBtn.Object = new ButtonActionCancelEdit();

			switch (m_businessLogic.Config.KeyboardLayout)
			{
				case KeyboardMode.Windows:
					m_menuCtrl.SelectedObject = winmode;
					break;
				case KeyboardMode.ABC:
					m_menuCtrl.SelectedObject = abcmode;
					break;
				case KeyboardMode.QWERTY:
				default:
					m_menuCtrl.Init(0);
					break;
			}
			

			m_exitBtn.Visible = false;
			m_menuBtn.Visible = false;
			m_upBtn.Visible = m_downBtn.Visible = false;

			m_applyBtn.Visible = true;
			m_discardBtn.Visible = true;

			SetTitle(GetLocalizedString("keys layout"));
		}

		/// <summary>
		/// A null or empty path from SelectFile starts no export. Otherwise the business logic is
		/// used as ITransactionStorage, the filter is read from the context (null if the entry is
		/// missing or not an ITransactionFilter), and ExportResult receives the outcome.
		/// </summary>
		public void SelectExportFile()
		{
			string export_file = SelectFile();
			if (export_file != null && export_file != string.Empty)
				((ITransactionStorage)m_businessLogic).ExportToCSV(
					export_file,
					Context[CONTEXT_KEY_FILTER] as ITransactionFilter,
					new OperationResult(this.ExportResult));
		}

		/// <summary>
		/// The message is passed through localization and always shown as an error.
		/// </summary>
		private void ExportResult(string _errorMessage, object _operatedObject)
		{
			ShowError(GetLocalizedString( _errorMessage ));
		}
	}
}
