using System;
using System.Collections;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// This class contents the methods, each screen must implement.
	/// </summary>
	public abstract class BaseScreen
	{
        //---------------------- GLOBAL CONTEXT KEYS ----------------------//
        
        // current entering transaction
        public const string CONTEXT_KEY_TRANSACTION = "Save transaction";

        // currently selected tag (tag could be without id) used in the tag list
        public const string CONTEXT_KEY_SELECTED_TAG = "tag_entry";

        // selected currency in the currency list
        public const string CONTEXT_KEY_CURRENCY = "currency";

        // tag to edit
        public const string CONTEXT_KEY_TAG_TO_EDIT = "tag_edit";

        // root tag context key
        public const string CONTEXT_KEY_ROOT_TAG = "root_tag";

        // selected filter (set of tags)
        public const string CONTEXT_KEY_FILTER = "filter";

        // filter to edit
        public const string CONTEXT_KEY_OBJECT_TO_EDIT = "filter_edit";

        // popup call parameter
        public const string CONTEXT_KEY_PARAMETER = "popup_parameter";

        // popup to result callback screen name
        public const string CONTEXT_KEY_RESULT_CALLBACK = "popup_result_callback";


        // popup result
        public const string CONTEXT_KEY_RESULT = "popup_result";

        // currency rate to edit
        public const string CONTEXT_KEY_RATE = "currency_rate";

        // transaction split line to edit
        public const string CONTEXT_KEY_TRANSACTION_SPLIT = "New split";

        // tags objects
        public const string CONTEXT_KEY_TAG_COLLECTION = "tags";

        // transition screen
        public const string CONTEXT_KEY_NAVIGATE_TO = "navtarget";

        // drill-down path
        public const string CONTEXT_KEY_DRILL_STACK = "drill_stack";

		// reference to the current active screen
		static internal BaseScreen ActiveScreen = null;

        // toolbar actions
        static IActionObjet[] s_defaultToolbarActions;

		// reference of childControls
        private ArrayList m_childControls = new ArrayList();

		// navigation path
		private static System.Collections.ArrayList m_path = new ArrayList();

		// reference to the form wrapper.
		private IForm m_Form;

        // reference to the business logic
        internal IBusinessLogicProvider m_businessLogic;

		// true if the screen has been disposed.
		protected bool m_disposed = false;

        // toolbar buttons
        protected LanraNia.Expenses.GUIEngine.Controls.LabelButton[] m_toolbarControls;

        // scroll buttons
        protected LanraNia.Expenses.GUIEngine.Controls.ScrollButton[] m_mainScrolls;

        // if true - nav target will stay in the context after screen closing
        private bool m_putNavTarget = false;
		/// <summary>
		/// the base constructor for the screens.
		/// </summary>
		protected BaseScreen(IForm _form, IBusinessLogicProvider _business)
		{
			m_Form = _form;
            m_businessLogic = _business;
            // The shared toolbar actions navigate through ActiveScreen, so the screen constructed
            // last receives their clicks.
            ActiveScreen = this;
        }

        /// <summary>
        /// Slots 1 and 2 stay null. ShowDefaultToolbar hides those two buttons.
        /// </summary>
        static BaseScreen()
        {
            s_defaultToolbarActions = new IActionObjet[4];

            s_defaultToolbarActions[0] = new ToolbarActionGeneralView();
            s_defaultToolbarActions[3] = new ToolbarActionMainMenu();
        }

		/// <summary>
		/// dispose the screen together with its child controls.
		/// </summary>
		public void Dispose() 
		{ 
			// The context is cleared first, so the nav target is dropped before the children and
			// the subclass release their resources. ActiveScreen is reset last.
			ClearContext();
			m_disposed = true;
            
            // prepare to dispose of the child controls
            for (int i = 0; i < ChildControls.Count; i++)
                ((IControl)ChildControls[i]).Dispose();
            
            ScreenDispose();

			ActiveScreen = null;
		}

		/// <summary>
		/// clear the context.
		/// </summary>
        private void ClearContext()
        {
            // Context belongs to the form and outlives this screen. A target stored by
            // PutNavTarget is kept here so the next screen can read it.
            if (!m_putNavTarget)
                this.Context[CONTEXT_KEY_NAVIGATE_TO] = null;
        }

        protected abstract void ScreenDispose();

		#region ChildControls
		/// <summary>
		/// the child controls of this screen.
		/// </summary>
        public ArrayList ChildControls
		{
			get
			{
				return m_childControls;
			}
		}
		#endregion

		#region Show hints
		internal void ShowHint(string _hint)
        {
            m_Form.ShowHint(_hint);
        }

		protected void ShowError(string _error)
		{
			m_Form.ShowError(_error);
		}

		internal void ClearHints()
		{
			m_Form.ClearHints();
		}
		#endregion

		#region Navigation
		/// <summary>
		/// Sets the screen title
		/// </summary>
		/// <param name="_text"></param>
        protected void SetTitle(string _text)
        {
			m_Form.SetTitle(_text);
        }

        protected string CurrentTitle
        {
            get { return m_Form.Title; }
        }

        /// <summary>
        /// Pushes this screen's ID onto the history that all screens share, before the form
        /// switches, so NavigateBack returns here. The screen must also implement IScreen, or the
        /// cast throws.
        /// </summary>
        internal void Navigate(string _screenID)
        {
            m_path.Add(((IScreen)this).ID);
            m_Form.Navigate(_screenID);
        }

        /// <summary>
        /// Setting the title again after the switch leaves _title as the final title, even if
        /// navigation changed it.
        /// </summary>
        internal void Navigate(string _screenID, string _title)
        {
            SetTitle(_title);
            Navigate(_screenID);
			SetTitle(_title);
        }

		/// <summary>
		/// Switches without recording history, so NavigateBack will not return to this screen.
		/// </summary>
		internal void NavigateLocal(string _screenID)
		{
			m_Form.Navigate(_screenID);
		}

        /// <summary>
        /// The flag makes ClearContext keep this target when the screen is disposed.
        /// </summary>
        internal void PutNavTarget(string _screenID)
        {
            m_putNavTarget = true;
            Context[CONTEXT_KEY_NAVIGATE_TO] = _screenID;
        }

        internal string GetLocalizedString(string _id)
        {
            return m_Form.GetLocalizedString(_id);
        }

        internal Hashtable Context
        {
            get { return this.m_Form.Context; }
        }

        /// <summary>
        /// navigate back in the program flow.
        /// </summary>
        internal void NavigateBack()
        {
            // With empty history nothing happens. The popped entry is not pushed again, because
            // m_Form.Navigate is called directly.
            if (m_path.Count > 0)
            {
                string screenID = (string)m_path[m_path.Count - 1];

                // remove the last element from the path array.
                m_path.RemoveAt(m_path.Count-1);

                m_Form.Navigate(screenID);
            }
        }

        /// <summary>
        /// clear navigation history
        /// </summary>
        protected void ClearNavigationHistory()
        {
            // The history is static, so this clears it for every screen.
            m_path.Clear();
        }

        #endregion

        #region Toolbar
        /// <summary>
        /// Expects config entries toolbar_1 to toolbar_4. GetControlConfig returns null for a
        /// missing ID. The buttons go into ChildControls so Dispose releases them.
        /// </summary>
        protected void CreateMainToolBar(ScreenConfig _config, ControlBuilder _builder)
        {
            m_toolbarControls = new LanraNia.Expenses.GUIEngine.Controls.LabelButton[4];

            m_toolbarControls[0] = _builder.CreateNavButton(_config.GetControlConfig("toolbar_1"));
            m_toolbarControls[1] = _builder.CreateNavButton(_config.GetControlConfig("toolbar_2"));
            m_toolbarControls[2] = _builder.CreateNavButton(_config.GetControlConfig("toolbar_3"));
            m_toolbarControls[3] = _builder.CreateNavButton(_config.GetControlConfig("toolbar_4"));

            for (int i = 0; i < m_toolbarControls.Length; i++)
			{				
				LabelButton btn = m_toolbarControls[i];
				btn.OnClick += new OnControlEvent( toolbarItemClick );				
                ChildControls.Add(btn);
			}            
        }

		/// <summary>
		/// An AlwaysSelected button stands for the current screen, such as Menu on MainMenu, so
		/// clicks on it are ignored. Objects that are not IActionObjet are ignored as well.
		/// </summary>
		private void toolbarItemClick(IControl _sender)
		{
			LabelButton btn = (LabelButton)_sender;
			if (btn.AlwaysSelected)
				return;

			IActionObjet action = btn.Object as IActionObjet;
			if (action != null)
				action.DoAction();				
		}

        /// <summary>
        /// CreateMainToolBar must have run first, or m_toolbarControls is null. Slot 0 gets Home,
        /// slot 3 gets Menu, and the actionless slots 1 and 2 are hidden.
        /// </summary>
        protected void ShowDefaultToolbar()
        {
            // set the toolbar to the default position
            for (int i = 0; i < m_toolbarControls.Length; i++)
                m_toolbarControls[i].Object = s_defaultToolbarActions[i];

            // On MainMenu the Menu button in slot 3 is pinned selected, so toolbarItemClick
            // ignores it.
            int index = -1;
            switch (((IScreen)this).ID)
            {
                case "MainMenu":
                    index = 3;
                    break;
            }

            if (index != -1)
            {
                m_toolbarControls[index].Sticky = true;
                m_toolbarControls[index].Selected = true;
                m_toolbarControls[index].AlwaysSelected = true;
            }


            // hide some buttons
            m_toolbarControls[1].Visible = m_toolbarControls[2].Visible = false;
            ShowMainScrolls();

            m_toolbarControls[0].Visible = m_toolbarControls[3].Visible = true;
        }

        /// <summary>
        /// A single static instance serves every screen, so it acts through ActiveScreen rather
        /// than holding a screen.
        /// </summary>
        class ToolbarActionGeneralView : IActionObjet
        {
            #region IActionObjet Members

            public void DoAction()
            {
                ActiveScreen.Navigate("GeneralView");
            }

            public override string  ToString()
            {
                return ActiveScreen.GetLocalizedString("home");
            }
            #endregion
        }

        class ToolbarActionMainMenu : IActionObjet
        {
            #region IActionObjet Members

            public void DoAction()
            {
                ActiveScreen.Navigate("MainMenu");
            }

            public override string ToString() 
            {
                return ActiveScreen.GetLocalizedString("menu");
            }
            #endregion
        }

        /// <summary>
        /// Screens without main scrolls leave m_mainScrolls null. When set, the array needs at
        /// least two entries.
        /// </summary>
        protected void ShowMainScrolls()
        {
            if (m_mainScrolls != null)
                m_mainScrolls[0].Visible = m_mainScrolls[1].Visible = true;
        }

        protected void HideMainScrolls()
        {
            if (m_mainScrolls != null)
                m_mainScrolls[0].Visible = m_mainScrolls[1].Visible = false;
        }

        /// <summary>
        /// Resets actions and selection flags only. Visibility is left unchanged.
        /// </summary>
        protected void ClearToolBar()
        {
            // set the toolbar to the default position
            for (int i = 0; i < m_toolbarControls.Length; i++)
                m_toolbarControls[i].Object = null;

            for (int i = 0; i < m_toolbarControls.Length; i++)
            {
                m_toolbarControls[i].AlwaysSelected = false;
                m_toolbarControls[i].Selected = false;
                m_toolbarControls[i].Sticky = false;
            }
        }

        protected void HideToolBar()
        {
            for (int i = 0; i < m_toolbarControls.Length; i++)
                m_toolbarControls[i].Visible = false;

            this.HideMainScrolls();
        }

        protected void ShowToolBar()
        {
            for (int i = 0; i < m_toolbarControls.Length; i++)
                m_toolbarControls[i].Visible = true;

            this.HideMainScrolls();
        }
        #endregion

        #region support screens popup
        public void ShowBrowser(string addr)
        {
            m_Form.ShowBrowser( addr );
        }

        public string SelectFile()
        {
            return m_Form.SelectFile();      
        }

        public string SelectFolder()
        {
            return m_Form.SelectFolder();
        }

        public bool YesNoDialog(string _message)
        {
            return m_Form.ShowYesNoDialog( _message );
        }
        #endregion
    }
}
