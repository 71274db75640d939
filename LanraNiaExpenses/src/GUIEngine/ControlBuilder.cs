/*
 * Builds the controls a screen uses from their ControlConfig entries, passing every control the
 * one graphics provider given at construction. Most factory methods follow one pattern: construct
 * the control with the config's ControlID and the provider, call SetConfig, then attach a
 * DrawingControl if the config's IsDrawing is set. The button methods share CreateLabelButton and
 * differ only in the renderer they assign and the Sticky or AlwaysSelected flags they set
 * afterwards. The composite builders for the calculator, date picker and keyboard look up fixed
 * control IDs in a ScreenConfig and assign the resulting sub-controls to the parent control.
 */
using System;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.GUIScreens.BusinessControls;

namespace LanraNia.Expenses.GUIEngine
{
    public sealed class ControlBuilder
    {
        /// <summary>
        /// Every control, renderer and DrawingControl made here receives this same provider
        /// instance.
        /// </summary>
        private IGraphicsProvider m_provider;

        public ControlBuilder(IGraphicsProvider _provider)
        {
            m_provider = _provider;
        }

        // wrap the control with a drawing control
        private void WrapDrawing(IControl _control, ControlConfig _config)
        {
            // The wrapper takes the drawing mode from the same config that configured the control.
            DrawingControl dr_ctl = new DrawingControl( m_provider, _config.DrawingMode );
            _control.DrawingControl = dr_ctl;
            // Init runs after the control is linked to the wrapper. It is given the control's
            // rectangle, and every caller here has already run SetConfig on the control.
            dr_ctl.Init(_control.ControlRectangle);
        }

        /// <summary>
        /// BaseScreen.CreateMainToolBar calls this once for each of its four toolbar slots.
        /// </summary>
        public LabelButton CreateNavButton(ControlConfig _config)
        {
            LabelButton ret = CreateLabelButton(_config);
            // This replaces the renderer set up by CreateLabelButton, so the navigation style is
            // applied last.
            ret.Renderer = new NavButtonRenderer(m_provider, ret);
            return ret;
        }

        /// <summary>
        /// Swaps the renderer on an existing button, so a screen can change a button's style
        /// without rebuilding it or re-wiring its events.
        /// </summary>
        public void SetCriticalRenderer(LabelButton btn)
        {
            btn.Renderer = new CriticalButtonRenderer(m_provider, btn);
        }

        public void SetNavRenderer(LabelButton btn)
        {
            btn.Renderer = new NavButtonRenderer(m_provider, btn);
        }

        /// <summary>
        /// Shared base for every LabelButton variant. It leaves the renderer, alignment and
        /// selection flags to the public callers.
        /// </summary>
        private LabelButton CreateLabelButton(ControlConfig _config)
        {
            LabelButton lbl = new LabelButton(_config.ControlID, m_provider);
            lbl.SetConfig(_config);

            if (_config.IsDrawing)
                WrapDrawing(lbl, _config);

            return lbl;
        }

        public StaticLabel CreateLabel(ControlConfig _config)
        {
            StaticLabel lbl = new StaticLabel(_config.ControlID, m_provider);
            lbl.SetConfig(_config);

            if (_config.IsDrawing)
                WrapDrawing(lbl, _config);

            return lbl;
        }

        public Static2Label CreateLabel2(ControlConfig _config)
        {
            Static2Label lbl = new Static2Label(_config.ControlID, m_provider);
            lbl.SetConfig(_config);

            if (_config.IsDrawing)
                WrapDrawing(lbl, _config);

            return lbl;
        }

        /// <summary>
        /// The calculator and keyboard builders use this for most of their keys.
        /// </summary>
        public LabelButton CreateFuncButton(ControlConfig _config)
        {
            LabelButton btn = CreateLabelButton(_config);
            btn.Renderer = new FuncButtonRenderer(m_provider, btn);
            return btn;
        }


        public LabelButton CreateListItemButton(ControlConfig _config)
        {
            LabelButton btn = CreateLabelButton(_config);
            btn.Renderer = new ListItemRenderer(m_provider, btn);
            return btn;
        }

		/// <summary>
		/// Create scrolling button.
		/// </summary>
		/// <param name="_config"></param>
		/// <returns></returns>
		public ScrollButton CreateScrollButton(ControlConfig _config)
		{
			ScrollButton ctrl = new ScrollButton(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);

			if (_config.IsDrawing)
				WrapDrawing(ctrl, _config);

			return ctrl;
        }

        public ScrollList CreateScrollList(ControlConfig _config)
        {
            ScrollList lst = new ScrollList(_config.ControlID, m_provider);
            lst.SetConfig(_config);

            if (_config.IsDrawing)
                WrapDrawing(lst, _config);

            return lst;
        }


        public Calculator CreateCalculator(ControlConfig _config)
        {
            Calculator calc = new Calculator(_config.ControlID, m_provider);
            calc.SetConfig(_config);

            if (_config.IsDrawing)
                WrapDrawing(calc, _config);

            return calc;
        }

        /// <summary>
        /// Each ID looked up here must exist in the screen config. GetControlConfig returns null
        /// for a missing ID, and the factory methods read ControlID from the config straight away.
        /// </summary>
        public Calculator CreateCalculator(ScreenConfig _config)
        {
            Calculator calc = CreateCalculator(_config.GetControlConfig("calculator"));

            // The digit doubles as the config ID, the label and the slot index. For example, i = 7
            // looks up config "7", sets the label to "7" and stores the button in
            // NumberButtons[7].
            for (int i = 0; i < 10; i++)
            {
                string num = i.ToString();
                LabelButton btn = CreateFuncButton(_config.GetControlConfig(num));
                btn.Label = num;
                calc.NumberButtons[i] = btn;
            }

            {                
                LabelButton btn = CreateFuncButton(_config.GetControlConfig("."));
                btn.Label = Calculator.DOT;
                // The decimal point takes slot 10, after the ten digits, so NumberButtons needs at
                // least 11 entries.
                calc.NumberButtons[10] = btn;
            }

            {                
                LabelButton btn = CreateFuncButton(_config.GetControlConfig("backspace"));
                btn.Label = "<";
                calc.BackspaceButton = btn;
			}

			// The sum button is assigned to the calculator with no label set here.
			calc.SumButton = CreateFuncButton(_config.GetControlConfig("transaction_sum"));

			{
				// The equals key is the one calculator key built with the drop-down renderer
				// instead of the function renderer.
				calc.EqualsButton = CreateDropDownButton(_config.GetControlConfig("="));
            }


			// operations
			{
				// CreateButtonPopup returns the popup already hidden. The calculator receives it
				// through OperationSelect only after all five buttons are in place.
				ButtonPopup sop = CreateButtonPopup(_config.GetControlConfig("operations_control"));						
				sop.Buttons = new LabelButton[5];

                LabelButton btn = CreateFuncButton(_config.GetControlConfig("+"));
                // Each operation button carries its ArithmeticOperation in Object, so a single
                // click handler can tell the operations apart by that value.
                btn.Object = new ArithmeticOperationObject( ArithmeticOperation.Plus );
                sop.Buttons[0] = btn;

				btn = CreateFuncButton(_config.GetControlConfig("-"));
                btn.Object = new ArithmeticOperationObject(ArithmeticOperation.Minus);
                sop.Buttons[1] = btn;

				btn = CreateFuncButton(_config.GetControlConfig("*"));
                btn.Object = new ArithmeticOperationObject(ArithmeticOperation.Multiply);
                sop.Buttons[2] = btn;

				btn = CreateFuncButton(_config.GetControlConfig("/"));
                btn.Object = new ArithmeticOperationObject(ArithmeticOperation.Divide);
                sop.Buttons[3] = btn;

				btn = CreateFuncButton(_config.GetControlConfig("+/-"));
                btn.Object = new ArithmeticOperationObject(ArithmeticOperation.Sign);
                sop.Buttons[4] = btn;

				calc.OperationSelect = sop;
			// end operations
			}

            return calc;
        }

		/// <summary>
		/// Create DatePicker control.
		/// </summary>
		/// <param name="_config"></param>
		/// <returns></returns>
		public DatePicker CreateDatePicker(ControlConfig _config)
		{
			DatePicker ctrl = new DatePicker(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);

			if (_config.IsDrawing)
				WrapDrawing(ctrl, _config);

			return ctrl;
		}

        /// <summary>
        /// Builds the picker shell first, then the paired up and down scroll buttons for day,
        /// month, minute and hour, their labels, and the date button.
        /// </summary>
        public DatePicker CreateDatePicker(ScreenConfig _config)
		{
			DatePicker ctrl = this.CreateDatePicker(_config.GetControlConfig("date_control"));		
		
			ctrl.DayDown = this.CreateScrollButton(_config.GetControlConfig("day_down"));
			ctrl.DayUp = this.CreateScrollButton(_config.GetControlConfig("day_up"));

			ctrl.MonthDown = this.CreateScrollButton(_config.GetControlConfig("month_down"));
			ctrl.MonthUp = this.CreateScrollButton(_config.GetControlConfig("month_up"));

			ctrl.MinuteDown = this.CreateScrollButton(_config.GetControlConfig("minute_down"));
			ctrl.MinuteUp = this.CreateScrollButton(_config.GetControlConfig("minute_up"));

			ctrl.HourDown = this.CreateScrollButton(_config.GetControlConfig("hour_down"));
			ctrl.HourUp = this.CreateScrollButton(_config.GetControlConfig("hour_up"));

			ctrl.DayLabel = this.CreateLabel(_config.GetControlConfig("day"));
			ctrl.MonthLabel = this.CreateLabel(_config.GetControlConfig("month"));
			ctrl.HourLabel = this.CreateLabel(_config.GetControlConfig("hour"));
			ctrl.MinuteLabel = this.CreateLabel(_config.GetControlConfig("minute"));

			ctrl.DateButton = this.CreateFuncButton(_config.GetControlConfig("date"));

			// Init is called only after every sub-control is assigned, so it can use all of them.
			ctrl.Init();

			return ctrl;
		}

        public DayOfWeekPicker CreateDayOfWeekPicker(ControlConfig _config)
        {
            DayOfWeekPicker ctrl = new DayOfWeekPicker(_config.ControlID, m_provider);
            ctrl.SetConfig(_config);

            if (_config.IsDrawing)
                WrapDrawing(ctrl, _config);

            return ctrl;
        }


		/// <summary>
		/// Passed to ScrollList.CreateControls as the factory for each list row. Each row is a
		/// sticky function button, returned through the IBusinessControl interface.
		/// </summary>
		private IBusinessControl CreateSelectListItem(ControlConfig _config)
		{
			LabelButton btn = this.CreateFuncButton(_config);
			btn.Sticky = true;
			return btn;
		}



		/// <summary>
		/// The popup and its inner scroll list are both configured from the same ControlConfig
		/// object.
		/// </summary>
		public SelectPopup CreateSelectPopup(ControlConfig _selectConfig, ControlConfig _selectItem, ControlConfig _selectScrollUp, ControlConfig _selectScrollDown)
		{
			ControlConfig cfg = _selectConfig;
			
			SelectPopup ctrl = new SelectPopup(_selectConfig.ControlID, m_provider);
			ctrl.SetConfig(cfg);

			// The popup is always wrapped, even when the config's IsDrawing is false.
			this.WrapDrawing(ctrl, cfg);
			// Clearing IsDrawing keeps CreateScrollList from wrapping the list as well. The change
			// is made on the caller's config object, so that object still has IsDrawing false
			// after this returns.
			cfg.IsDrawing = false;

			ScrollList lst = CreateScrollList(cfg);
			ctrl.ListCtrl = lst;
			lst.CreateControls(_selectItem, new ScrollList.CreateControl(CreateSelectListItem));
			// The "down" config becomes ScrollPositive and the "up" config becomes ScrollNegative.
			lst.ScrollPositive = CreateScrollButton(_selectScrollDown);
			lst.ScrollNegative = CreateScrollButton(_selectScrollUp);

			// The popup starts hidden, so the screen must show it explicitly.
			ctrl.Hide();				
			return ctrl;
        }

        public ButtonPopup CreateButtonPopup(ControlConfig _selectConfig)
        {
			ButtonPopup ctrl = new ButtonPopup(_selectConfig.ControlID, m_provider);
			ctrl.SetConfig(_selectConfig);

			if (_selectConfig.IsDrawing)
				WrapDrawing(ctrl, _selectConfig);

			// Like the select popup, this popup starts hidden.
			ctrl.Hide();				
			return ctrl;
        }

        // create transactions list
        public TransactionControl CreateTransactionControl(ControlConfig _config)
        {
            TransactionControl trn = new TransactionControl(_config.ControlID, m_provider);
            trn.SetConfig(_config);

            if (_config.IsDrawing)
                WrapDrawing(trn, _config);

            return trn;
        }

        // create budgets list
        public BudgetControl CreateBudgetControl(ControlConfig _config)
        {
            BudgetControl ctrl = new BudgetControl(_config.ControlID, m_provider);
            ctrl.SetConfig(_config);

            if (_config.IsDrawing)
                WrapDrawing(ctrl, _config);

            return ctrl;
        }

        // create currency list
        public CurrencyControl CreateCurrencyControl(ControlConfig _config)
        {
            CurrencyControl ctrl = new CurrencyControl(_config.ControlID, m_provider);
            ctrl.SetConfig(_config);

            if (_config.IsDrawing)
                WrapDrawing(ctrl, _config);

            return ctrl;
        }

        // create currency rates control
        public CurrencyRateControl CreateCurrencyRateControl( ControlConfig _config)
        {
            CurrencyRateControl rt = new CurrencyRateControl(_config.ControlID, m_provider);
            rt.SetConfig(_config);

            if (_config.IsDrawing)
                WrapDrawing(rt, _config);

            return rt;
        }

        /// <summary>
        /// Tag rows are left-aligned, sticky and always selected, and use the tag list renderer.
        /// </summary>
        public LabelButton CreateTagItemButton(ControlConfig _config )
        {
            LabelButton btn = this.CreateLabelButton(_config);
            btn.ContentAlignment = ContentAlignment.MiddleLeft;
            btn.Renderer = new TagListItemRenderer(m_provider, btn);
            btn.Sticky = true;
            btn.AlwaysSelected = true;
            return btn;
        }

        // account button
        public LabelButton CreateAccountButton(ControlConfig _config)
        {
            // Account rows take the same sticky and always-selected flags as tag rows, with an
            // account-specific renderer.
            LabelButton btn = this.CreateLabelButton(_config);            
            btn.Renderer = new AccountListItemRenderer(m_provider, btn);
            btn.Sticky = true;
            btn.AlwaysSelected = true;
            return btn;
        }

        public LabelButton CreateCheckedButton(ControlConfig _config)
        {
            LabelButton btn = this.CreateLabelButton(_config);
            btn.Renderer = new CheckedButtonRenderer(m_provider, btn);
            return btn;
		}

		public LabelButton CreateTagCheckedButton(ControlConfig _config)
		{
			LabelButton btn = this.CreateLabelButton(_config);
			btn.Renderer = new TagListCheckedButtonRenderer(m_provider, btn);
			return btn;
        }

		public LabelButton CreateCriticalButton(ControlConfig _config)
		{
			LabelButton btn = this.CreateLabelButton(_config);
			btn.Renderer = new CriticalButtonRenderer(m_provider, btn);
			return btn;
		}

        public LabelButton CreateDropDownButton(ControlConfig _config)
        {
            LabelButton btn = CreateLabelButton(_config);
            btn.Renderer = new DropDownButtonRenderer(m_provider, btn);
            return btn;
        }


        /// <summary>
        /// Unlike the other factories, this one never attaches a DrawingControl, whatever IsDrawing
        /// says.
        /// </summary>
        public WinTextBox CreateWinTextBox(ControlConfig _config)
		{
			WinTextBox ctrl = new WinTextBox(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);

			return ctrl;
		}

        // create keyboard
        public Keyboard CreateKeyboard(ControlConfig _config)
        {
            Keyboard ctrl = new Keyboard(_config.ControlID, m_provider);
            ctrl.SetConfig(_config);

            if (_config.IsDrawing)
                WrapDrawing(ctrl, _config);

            return ctrl;
        }

		/// <summary>
		/// Create a specific keyboard
		/// </summary>
		/// <param name="_config"></param>
		/// <param name="_keys"></param>
		/// <returns></returns>
        public Keyboard CreateKeyboard(ScreenConfig _config, string[] _keys)
        {
            // The key labels are assigned before the key buttons are created.
            Keyboard kb = CreateKeyboard(_config.GetControlConfig("keyboard"));

			kb.Keys = _keys;

			int i;
			// Key button IDs are "k_" followed by the index, starting at "k_0" and ending one
			// below Keyboard.KEY_COUNT.
			for( i = 0; i < Keyboard.KEY_COUNT; i++)
			{
				kb.KeyButtons[i] = CreateKeyButton(_config.GetControlConfig("k_" + i.ToString()));
			}
			
            LabelButton btn = CreateFuncButton(_config.GetControlConfig("backspace"));
            kb.BackspaceButton = btn;

            btn = CreateFuncButton(_config.GetControlConfig("shift"));
            kb.ShiftBtn = btn;

			btn = CreateFuncButton(_config.GetControlConfig("ctrl"));
            kb.CtrlBtn = btn;

			// The cursor keys are scroll buttons, while backspace, shift and ctrl are function
			// buttons.
			ScrollButton scr = CreateScrollButton(_config.GetControlConfig("left"));
            kb.CursorLeftBtn = scr;

			scr = CreateScrollButton(_config.GetControlConfig("right"));
            kb.CursorRightBtn = scr;

            kb.TextButton = CreateTextButton(_config.GetControlConfig("textbox"));            				

			return kb;
		}

        /// <summary>
        /// Returns a fixed 64 and does not depend on any config.
        /// </summary>
        public int GetMaxTextLength()
        {
            return 64;
        }

		/// <summary>
        /// Create a single keyboard key
		/// </summary>
		/// <param name="_config"></param>
		/// <returns></returns>
        public KeyButton CreateKeyButton(ControlConfig _config)
        {
            KeyButton ctrl = new KeyButton(_config.ControlID, m_provider);
            ctrl.SetConfig(_config);

            if (_config.IsDrawing)
                WrapDrawing(ctrl, _config);

            return ctrl;
        }

        /// <summary>
        /// Create text button
        /// </summary>
        /// <param name="_config"></param>
        /// <returns></returns>
        public TextButton CreateTextButton(ControlConfig _config)
        {
            TextButton ctrl = new TextButton(_config.ControlID, m_provider);
            ctrl.SetConfig(_config);

            if (_config.IsDrawing)
                WrapDrawing(ctrl, _config);

            return ctrl;
        }

        // create tags button
        public LabelButton CreateTagsButton(ControlConfig _config)
        {
            LabelButton btn = this.CreateLabelButton(_config);
            // The tags button reuses the plain label-button base with a small-text renderer.
            btn.Renderer = new SmallTextButtonRenderer(m_provider, btn);
            return btn;
        }

        // create report
        public BarReportControl CreateBarReport( ControlConfig _config )
        {
            BarReportControl ctrl = new BarReportControl(_config.ControlID, m_provider);
            ctrl.SetConfig(_config);

            if (_config.IsDrawing)
                WrapDrawing(ctrl, _config);

            return ctrl;
        }

        /// <summary>
        /// Report items use the same construct, configure and optional-wrap pattern as the report
        /// itself.
        /// </summary>
        public BarReportItemControl CreateBarReportItem( ControlConfig _config )
        {
            BarReportItemControl ctrl = new BarReportItemControl(_config.ControlID, m_provider );
            ctrl.SetConfig( _config );

            if (_config.IsDrawing)
                WrapDrawing(ctrl, _config);

            return ctrl;
        }
	} //class
} //namespace
