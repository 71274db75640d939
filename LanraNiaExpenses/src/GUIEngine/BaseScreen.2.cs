using System;
using System.Collections;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// Базовый класс для всех экранов
	/// </summary>
	public abstract class BaseScreen 
	{
		/// <summary>
		/// Key name to be used in context transferring within screens: typically transactionID
		/// </summary>
		public	const string			CONTEXT_KEY_TRANSACTION = "Save transaction";	//id as long
		/// <summary>
		/// The trailing comments give the type stored in Context under each key; readers cast to
		/// that type.
		/// </summary>
		public	const string			CONTEXT_KEY_SELECTED_TAG = "tag_entry";			//TagData
		public	const string			CONTEXT_KEY_CURRENCY = "currency";				//id as long
		public	const string			CONTEXT_KEY_TAG_TO_EDIT = "tag_edit";			//TagData
		public	const string			CONTEXT_KEY_ROOT_TAG = "root_tag";				//TagData
		public	const string			CONTEXT_KEY_FILTER = "filter";					//FilterData
		public	const string			CONTEXT_KEY_OBJECT_TO_EDIT = "filter_edit";		//FilterData
		public	const string			CONTEXT_KEY_PARAMETER = "popup_parameter";
		public	const string			CONTEXT_KEY_RESULT_CALLBACK = "popup_result_callback";
		public	const string			CONTEXT_KEY_RESULT = "popup_result";
		public	const string			CONTEXT_KEY_RATE = "currency_rate";
		public	const string			CONTEXT_KEY_TRANSACTION_SPLIT = "New split";	//SplitData
		public	const string			CONTEXT_KEY_TAG_COLLECTION = "tags";			//TagCollection
		public	const string			CONTEXT_KEY_NAVIGATE_TO = "navtarget";			//string screen id to navigate
		public	const string			CONTEXT_KEY_DRILL_STACK = "drill_stack";		//ArrayList<FilterData>

		/// <summary>
		/// Currently displayed screen
		/// </summary>
		internal static BaseScreen ActiveScreen = null;
		
		/// <summary>
		/// Constructing a screen makes it the ActiveScreen at once. The toolbar actions rely on
		/// this to reach the current screen.
		/// </summary>
		protected BaseScreen(IForm _form, IBusinessLogicProvider _business)
		{
			m_Form = _form;
			m_businessLogic = _business;
			ActiveScreen = this;
		}		

		/// <summary>
		/// Releasing internals. Called by GUIEngine only. Application should use CloseScreen instead
		/// </summary>
		public void Dispose()
		{
			// The context is cleared before the screen is marked disposed, so a nav target not set
			// by this screen is dropped on exit.
			ClearContext();
			m_disposed = true;

			//dispose child controls because they has blocking .BusinessLogic request that need to be finished
			//e.g., text entry control has blocking request when user typed new value (create it in database)
			for (int i = 0; i < ChildControls.Count; ++i) ((IControl)ChildControls[i]).Dispose();
			// Child controls are disposed before the screen's own resources and before
			// ActiveScreen is reset.
			ScreenDispose();
			ActiveScreen=null;
		}
		/// <summary>
		/// Release all screen-specific stuff
		/// </summary>
		protected abstract void ScreenDispose();
		
		/// <summary>
		/// Очищает контекст - перед выходом ActivateScreen(), чтобы исключить повтроное отображение экрана при возвращении
		/// </summary>
		private void ClearContext()
		{
			// A target put by this screen through PutNavTarget survives disposal so the next
			// screen can read it. Any other target is cleared so that returning here does not
			// navigate again.
			if (!m_putNavTarget) Context[CONTEXT_KEY_NAVIGATE_TO]=null;
		}

		/// <summary>
		/// active child controls
		/// </summary>
		public ArrayList ChildControls
		{
			get {return m_childControls;}
		}

		private ArrayList		m_childControls = new ArrayList();

		/// <summary>
		/// Сообщение
		/// </summary>
		/// <param name="_hint"></param>
		internal void ShowHint(string _hint)
		{
			m_Form.ShowHint(_hint);
		}

		protected void ShowError(string _error)
		{
			m_Form.ShowError(_error);
		}

		/// <summary>
		/// Очистает все сообщения
		/// </summary>
		internal void ClearHints()
		{
			m_Form.ClearHints();
		}

		protected void SetTitle(string _text)
		{
			m_Form.SetTitle(_text);
		}

		protected string CurrentTitle
		{
			get {return m_Form.Title;}
		}

		/// <summary>
		/// Переход на другой экран с сохранением истории
		/// </summary>
		/// <param name="_screenID">Идентификатор нового экрана</param>
		internal void Navigate(string _screenID)
		{
			// The current screen's ID is pushed before leaving, so NavigateBack can return to it.
			// This requires the concrete screen to implement IScreen, or the cast throws.
			m_path.Add(((IScreen)this).ID);
			m_Form.Navigate(_screenID);
		}

		/// <summary>
		/// Переход на другой экран с сохранением истории и установкой заголовка экрана
		/// </summary>
		/// <param name="_screenID">Идентификатор нового экрана</param>
		/// <param name="_title">Заголовок экрана</param>
		internal void Navigate(string _screenID, string _title)
		{
			// The title is set before navigation and again after it. The new screen may overwrite
			// the title while it is being shown.
			SetTitle(_title);	//backup title

			Navigate(_screenID);

			SetTitle(_title);	//invalidate title for browser refresh
		}

		/// <summary>
		/// Переход на другой экран без сохранения истории
		/// </summary>
		/// <param name="_screenID">Идентификатор нового экрана</param>
		internal void NavigateLocal(string _screenID)
		{
			// No history entry is pushed, so NavigateBack skips this screen.
			m_Form.Navigate(_screenID);
		}

		/// <summary>
		/// Переход без сохранения истории и с переданем имени экрана назначения в следующий экран (для диалога, например)
		/// </summary>
		/// <param name="_screenID"></param>
		internal void PutNavTarget(string _screenID)
		{
			// This flag keeps ClearContext from erasing the target when this screen is disposed.
			m_putNavTarget = true;
			Context[CONTEXT_KEY_NAVIGATE_TO] = _screenID;
		}

		/// <summary>
		/// Получить локализованную текстовую строку по ее идентификатору
		/// </summary>
		/// <param name="_id">Идентификатор строки</param>
		/// <returns>Локализованная строка</returns>
		internal string GetLocalizedString(string _id)
		{
			return m_Form.GetLocalizedString(_id);
		}

		/// <summary>
		/// Переменная контекста
		/// </summary>
		internal Hashtable Context
		{
			get {return m_Form.Context;}
		}

		/// <summary>
		/// History is static, so it is shared by every screen instance and lives as long as the
		/// process.
		/// </summary>
		private static ArrayList m_path;

		/// <summary>
		/// Осуществляет переход на предыдущие экраны
		/// </summary>
		internal void NavigateBack()
		{
			// An empty history makes Back do nothing rather than throw.
			if (m_path.Count>0)
			{
				// Pops the most recent entry (LIFO) and navigates there without pushing the
				// current screen.
				string currentScreen = (string)m_path[m_path.Count-1];
				m_path.RemoveAt(m_path.Count-1);
				m_Form.Navigate(currentScreen);
			}
		}

		/// <summary>
		/// Clear navigation history without actual navigation.
		/// </summary>
		protected void ClearNavigationHistory()
		{
			m_path.Clear();
		}


		private static IActionObjet[] s_defaultToolbarActions;
		static BaseScreen()
		{
			m_path = new ArrayList();
			// Slots line up with the four toolbar buttons. Slots 1 and 2 stay null, and
			// ShowDefaultToolbar hides those buttons.
			s_defaultToolbarActions = new IActionObjet[4];
			s_defaultToolbarActions[0] = new ToolbarActionGeneralView();
			//[1] - history back
			//[2] - history forward
			s_defaultToolbarActions[3] = new ToolbarActionMainMenu();
		}


		protected bool			m_disposed=false;
		private bool			m_putNavTarget=false;
		private IForm			m_Form;
		internal IBusinessLogicProvider	m_businessLogic;

		protected LabelButton[]	m_toolbarControls;
		protected ScrollButton[]	m_mainScrolls;
	

		private class ToolbarActionGeneralView : IActionObjet
		{
			public void DoAction()
			{
				// Uses the static ActiveScreen, so it acts on whichever screen was constructed
				// last, not on the screen that owns the button.
				BaseScreen.ActiveScreen.Navigate("GeneralView");
			}
			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("home");
			}
		}

		private class ToolbarActionMainMenu : IActionObjet
		{
			public void DoAction()
			{
				BaseScreen.ActiveScreen.Navigate("MainMenu");
			}
			public override string ToString()
			{
				return BaseScreen.ActiveScreen.GetLocalizedString("menu");
			}
		}

		/// <summary>
		/// Expects config entries toolbar_1..toolbar_4. A missing entry gives a null config, which
		/// fails inside the builder.
		/// </summary>
		protected void CreateMainToolBar(ScreenConfig _config, ControlBuilder _builder)
		{
			m_toolbarControls = new LabelButton[4];

			m_toolbarControls[0] = _builder.CreateNavButton(_config.GetControlConfig("toolbar_1"));
			m_toolbarControls[1] = _builder.CreateNavButton(_config.GetControlConfig("toolbar_2"));
			m_toolbarControls[2] = _builder.CreateNavButton(_config.GetControlConfig("toolbar_3"));
			m_toolbarControls[3] = _builder.CreateNavButton(_config.GetControlConfig("toolbar_4"));

			for (int i=0; i<m_toolbarControls.Length; ++i)
			{
				LabelButton ctrl = m_toolbarControls[i];
				// Registering as a child control means the buttons are disposed together with the
				// screen.
				ctrl.OnClick += new OnControlEvent(toolbarItemClick);
				ChildControls.Add(ctrl);
			} 
		}

		private void toolbarItemClick(IControl _sender)
		{
			LabelButton btn = (LabelButton) _sender;
			// A button that is always selected marks the current screen, so clicking it must not
			// navigate again.
			if (btn.AlwaysSelected) return;	//ignore
			// Buttons whose Object is not an action, including null slots, do nothing when
			// clicked.
			IActionObjet obj = btn.Object as IActionObjet;
			if (obj!=null) obj.DoAction();
		}

		protected void ShowDefaultToolbar()
		{
			int i=0;
			// Copies all four default actions. Requires CreateMainToolBar to have run first.
			for (; i<m_toolbarControls.Length;++i) m_toolbarControls[i].Object = s_defaultToolbarActions[i];
			int selectedToolbarItem=-1;	//-1 means none of them
			switch (((IScreen)this).ID)
			{
				// Only MainMenu highlights its own button (slot 3); other screens leave every
				// button unselected.
				case "MainMenu": selectedToolbarItem=3;break;
			}
			if (selectedToolbarItem!=-1)
			{
				m_toolbarControls[selectedToolbarItem].Sticky=true;
				m_toolbarControls[selectedToolbarItem].Selected=true;
				m_toolbarControls[selectedToolbarItem].AlwaysSelected=true;	//when already selected, don't allow to navigate again
			}
			// The history back and forward slots have no default action, so they are hidden.
			m_toolbarControls[1].Visible = m_toolbarControls[2].Visible = false;

			ShowMainScrolls();
			m_toolbarControls[0].Visible = m_toolbarControls[3].Visible = true;
		}

		protected void ShowMainScrolls()
		{
			// The scroll buttons are optional; screens that never assign them skip this step.
			if (m_mainScrolls!=null) m_mainScrolls[0].Visible = m_mainScrolls[1].Visible = true;
		}

		protected void HideMainScrolls()
		{
			if (m_mainScrolls!=null) m_mainScrolls[0].Visible = m_mainScrolls[1].Visible = false;
		}

		protected void ClearToolBar()
		{
			// Resets every action and selection flag but leaves visibility unchanged.
			for (int i=0; i<m_toolbarControls.Length;++i)
			{
				m_toolbarControls[i].Object = null;
				m_toolbarControls[i].AlwaysSelected = false;
				m_toolbarControls[i].Selected = false;
				m_toolbarControls[i].Sticky = false;
			}
		}

		protected void HideToolBar()
		{
			for (int i=0; i<m_toolbarControls.Length;++i) m_toolbarControls[i].Visible=false;
			HideMainScrolls();
		}

		protected void ShowToolBar()
		{
			for (int i=0; i<m_toolbarControls.Length;++i) m_toolbarControls[i].Visible=true;
			HideMainScrolls();
		}

		/// <summary>
		/// Окрывает страницу в IE browser control
		/// </summary>
		/// <param name="addr"></param>
		public void ShowBrowser(string addr)
		{
			m_Form.ShowBrowser(addr);
		}

		public string SelectFile()
		{
			return m_Form.SelectFile();
		}
	}
}
