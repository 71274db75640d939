/*
 * Builds GUI controls from ControlConfig entries, all bound to the one IGraphicsProvider passed to
 * the constructor. Most single-control factories follow one pattern: construct the control with
 * the config's ControlID and the provider, apply SetConfig, and wrap it in a DrawingControl only
 * when the config's IsDrawing flag is set. LabelButton variants share CreateLabelButton and differ
 * only in the renderer (and sometimes the flags) attached afterwards. Composite builders for the
 * calculator, date picker and keyboard take a whole ScreenConfig and look up each child by a fixed
 * control ID. Every such ID must exist in the screen config, because GetControlConfig returns null
 * for unknown IDs and the factories read _config.ControlID straight away.
 */
using System;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.GUIScreens.BusinessControls;

namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// Строит orbit-контролы
	/// </summary>
	public sealed class ControlBuilder
	{
		/// <summary>
		/// The provider is stored once and reused for every control, renderer and drawing wrapper
		/// this builder creates.
		/// </summary>
		public ControlBuilder(IGraphicsProvider _provider)
		{
			m_provider = _provider;
		}


		/// <summary>
		/// Attaches a DrawingControl using the config's DrawingMode, then initialises it with the
		/// control's rectangle. Every caller runs it after SetConfig, so Init sees the rectangle
		/// the control holds once its config has been applied.
		/// </summary>
		private void WrapDrawing(IControl _control, ControlConfig _config)
		{
			DrawingControl drawer = new DrawingControl(m_provider, _config.DrawingMode);
			_control.DrawingControl = drawer;
			drawer.Init(_control.ControlRectangle);
		}

		/// <summary>
		/// Quick button page item
		/// </summary>
		/// <param name="_config"></param>
		/// <returns></returns>
		public LabelButton CreateNavButton(ControlConfig _config)
		{
			// Navigation buttons are plain label buttons with a NavButtonRenderer;
			// BaseScreen.CreateMainToolBar builds its four toolbar buttons through this method.
			LabelButton lbl = CreateLabelButton(_config);
			lbl.Renderer = new NavButtonRenderer(m_provider, lbl);
			return lbl;
		}
		/// <summary>
		/// These two setters replace the renderer on an existing button, so a screen can switch a
		/// button between the critical and navigation look without recreating it.
		/// </summary>
		public void SetCriticalRenderer(LabelButton btn) {btn.Renderer = new CriticalButtonRenderer(m_provider, btn);}
		public void SetNavRenderer(LabelButton btn) {btn.Renderer = new NavButtonRenderer(m_provider, btn);}

		/// <summary>
		/// Создает контрол LabelButton
		/// </summary>
		private LabelButton CreateLabelButton(ControlConfig _config)
		{
			// Shared base for all LabelButton factories: it never sets a renderer, so each public
			// caller assigns one right after it returns.
			LabelButton ctrl = new LabelButton(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);
			if (_config.IsDrawing) WrapDrawing(ctrl, _config);
			return ctrl;
		}

		/// <summary>
		/// Создает контрол StaticLabel
		/// </summary>
		public StaticLabel CreateLabel(ControlConfig _config)
		{
			StaticLabel ctrl = new StaticLabel(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);
			if (_config.IsDrawing) WrapDrawing(ctrl, _config);
			return ctrl;
		}

		/// <summary>
		/// Создает текстовую подпись (т.е. два слова через разделитель)
		/// </summary>
		public Static2Label CreateLabel2(ControlConfig _config)
		{
			Static2Label ctrl = new Static2Label(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);
			if (_config.IsDrawing) WrapDrawing(ctrl, _config);
			return ctrl;
		}
		/// <summary>
		/// Создает кнопку действия (кнопка с многострочной надписью
		/// </summary>
		/// <param name="_config"></param>
		/// <returns></returns>
		public LabelButton CreateFuncButton(ControlConfig _config)
		{
			LabelButton btn = CreateLabelButton(_config);
			btn.Renderer = new  FuncButtonRenderer(m_provider, btn);
			return btn;
		}
		/// <summary>
		/// Создает одномерный элемент списка
		/// </summary>
		public LabelButton CreateListItemButton(ControlConfig _config)
		{
			LabelButton btn = CreateLabelButton(_config);
			btn.Renderer = new ListItemRenderer(m_provider, btn);
			return btn;
		}

		/// <summary>
		/// Создает контрол scroll'а
		/// </summary>
		public ScrollButton CreateScrollButton(ControlConfig _config)
		{
			ScrollButton ctrl = new ScrollButton(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);
			if (_config.IsDrawing) WrapDrawing(ctrl, _config);
			return ctrl;
		}

		/// <summary>
		/// Создает контрол scroll-листа
		/// </summary>
		public ScrollList CreateScrollList(ControlConfig _config)
		{
			ScrollList ctrl = new ScrollList(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);
			if (_config.IsDrawing) WrapDrawing(ctrl, _config);
			return ctrl;
		}

		/// <summary>
		/// Создает контрол калькулятор
		/// </summary>
		public Calculator CreateCalculator(ControlConfig _config)
		{
			Calculator ctrl = new Calculator(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);
			if (_config.IsDrawing) WrapDrawing(ctrl, _config);
			return ctrl;
		}

		/// <summary>
		/// Assembles a full calculator from the screen config. Digit buttons use their digit as
		/// both config ID and label; for example, i = 7 reads config "7", labels the button "7" and
		/// stores it in NumberButtons[7].
		/// </summary>
		public Calculator CreateCalculator(ScreenConfig _config)
		{
			Calculator calc = CreateCalculator(_config.GetControlConfig("calculator"));

			for (int i=0; i<10; ++i)
			{
				string c = i.ToString();
				LabelButton btn = CreateFuncButton(_config.GetControlConfig(c));
				btn.Label = c;
				calc.NumberButtons[i] = btn;
			}
			
			// The dot button goes into slot 10, after the ten digits, so NumberButtons needs at
			// least eleven slots.
			LabelButton dotBtn = CreateFuncButton(_config.GetControlConfig("."));
			dotBtn.Label = Calculator.DOT;
			calc.NumberButtons[10] = dotBtn;

			LabelButton bs = CreateFuncButton(_config.GetControlConfig("backspace"));
			bs.Label="<";
			calc.BackspaceButton = bs;

			// The sum button gets no label here, and the equals button uses the drop-down renderer
			// instead of the function-button one.
			calc.SumButton = CreateFuncButton(_config.GetControlConfig("transaction_sum"));	// "+"
			LabelButton equ = CreateDropDownButton(_config.GetControlConfig("="));
			calc.EqualsButton = equ;

			// The operations popup holds exactly five buttons. Each button carries its
			// ArithmeticOperationObject in Object, at fixed indices: Add 0, Subtract 1, Multiply
			// 2, Divide 3, ChangeSign 4. CreateButtonPopup returns the popup already hidden.
			ButtonPopup popup = CreateButtonPopup(_config.GetControlConfig("operations_control"));
			popup.Buttons = new LabelButton[5];
			LabelButton operBtn;

			operBtn = CreateFuncButton(_config.GetControlConfig("+"));
			operBtn.Object = new ArithmeticOperationObject(ArithmeticOperation.Add);
			popup.Buttons[0] = operBtn;

			operBtn = CreateFuncButton(_config.GetControlConfig("-"));
			operBtn.Object = new ArithmeticOperationObject(ArithmeticOperation.Subtract);
			popup.Buttons[1] = operBtn;

			operBtn = CreateFuncButton(_config.GetControlConfig("*"));
			operBtn.Object = new ArithmeticOperationObject(ArithmeticOperation.Multiply);
			popup.Buttons[2] = operBtn;

			operBtn = CreateFuncButton(_config.GetControlConfig("/"));
			operBtn.Object = new ArithmeticOperationObject(ArithmeticOperation.Divide);
			popup.Buttons[3] = operBtn;

			operBtn = CreateFuncButton(_config.GetControlConfig("+/-"));
			operBtn.Object = new ArithmeticOperationObject(ArithmeticOperation.ChangeSign);
			popup.Buttons[4] = operBtn;

			calc.OperationSelect = popup;

			return calc;
		}

		/// <summary>
		/// Создает контрол детконтроллер
		/// </summary>
		public DatePicker CreateDatePicker(ControlConfig _config)
		{
			DatePicker ctrl = new DatePicker(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);
			if (_config.IsDrawing) WrapDrawing(ctrl, _config);
			return ctrl;
		}

		/// <summary>
		/// Builds the date picker from fixed IDs: eight up and down scroll buttons for day, month,
		/// minute and hour, four value labels and one date button.
		/// </summary>
		public DatePicker CreateDatePicker(ScreenConfig _config)
		{
			DatePicker picker =	CreateDatePicker(_config.GetControlConfig("date_control"));
			picker.DayDown = CreateScrollButton(_config.GetControlConfig("day_down"));
			picker.DayUp = CreateScrollButton(_config.GetControlConfig("day_up"));
			picker.MonthDown = CreateScrollButton(_config.GetControlConfig("month_down"));
			picker.MonthUp = CreateScrollButton(_config.GetControlConfig("month_up"));
			picker.MinuteDown = CreateScrollButton(_config.GetControlConfig("minute_down"));
			picker.MinuteUp = CreateScrollButton(_config.GetControlConfig("minute_up"));
			picker.HourDown = CreateScrollButton(_config.GetControlConfig("hour_down"));
			picker.HourUp = CreateScrollButton(_config.GetControlConfig("hour_up"));

			picker.DayLabel = CreateLabel(_config.GetControlConfig("day"));
			picker.MonthLabel = CreateLabel(_config.GetControlConfig("month"));
			picker.HourLabel = CreateLabel(_config.GetControlConfig("hour"));
			picker.MinuteLabel = CreateLabel(_config.GetControlConfig("minute"));

			picker.DateButton = CreateFuncButton(_config.GetControlConfig("date"));
			return picker;
		}

		/// <summary>
		/// Создает контрол выбора дня недели
		/// </summary>
		public DayOfWeekPicker CreateDayOfWeekPicker(ControlConfig _config)
		{
			DayOfWeekPicker ctrl = new DayOfWeekPicker(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);
			if (_config.IsDrawing) WrapDrawing(ctrl, _config);
			return ctrl;
		}


		/// <summary>
		/// Создает контрол выбора из списка
		/// </summary>
		private IBusinessControl CreateSelectListItem(ControlConfig _config)
		{
			// Used as the ScrollList.CreateControl callback for select popups. Sticky is set so
			// the chosen item stays shown as selected.
			LabelButton ctrl = CreateFuncButton(_config);
			ctrl.Sticky=true;
			return ctrl;
		}

		/// <summary>
		/// Создает контрол выбора из списка
		/// </summary>
		public SelectPopup CreateSelectPopup(ControlConfig _selectConfig, ControlConfig _selectItem, ControlConfig _selectScrollUp, ControlConfig _selectScrollDown)
		{
			// config refers to the caller's own _selectConfig object, not a copy.
			ControlConfig config = _selectConfig;
			SelectPopup ctrl = new SelectPopup(_selectConfig.ControlID, m_provider);
			ctrl.SetConfig(config);
			// The popup is wrapped for drawing whatever IsDrawing says. The flag is then cleared
			// on the shared config, so the ScrollList built from that same config gets no wrapper
			// of its own. The caller's ControlConfig keeps IsDrawing false afterwards.
			WrapDrawing(ctrl, config);
			config.IsDrawing = false;
			ScrollList list = CreateScrollList(config);
			ctrl.ListCtrl = list;
			// The list creates its item controls from the _selectItem config through the
			// CreateSelectListItem callback.
			list.CreateControls(_selectItem, new ScrollList.CreateControl(CreateSelectListItem));

			// The positive scroll direction is tied to the scroll-down config and the negative
			// direction to the scroll-up config.
			list.ScrollPositive = CreateScrollButton(_selectScrollDown);
			list.ScrollNegative = CreateScrollButton(_selectScrollUp);
			// The popup is returned hidden, so the screen must show it when a selection is needed.
			ctrl.Hide();
			return ctrl;
		}

		/// <summary>
		/// Создает контрол выбора из ряда кнопок (нужен только для фоновой картинки)
		/// </summary>
		public ButtonPopup CreateButtonPopup(ControlConfig _selectConfig)
		{
			// ButtonPopup serves only as a backdrop for a row of buttons. The caller fills its
			// Buttons array, and it is returned hidden like SelectPopup.
			ButtonPopup ctrl = new ButtonPopup(_selectConfig.ControlID, m_provider);
			ctrl.SetConfig(_selectConfig);
			if (_selectConfig.IsDrawing) WrapDrawing(ctrl, _selectConfig);
			ctrl.Hide();
			return ctrl;
		}

		#region business controls
		public TransactionControl CreateTransactionControl(ControlConfig _config)
		{
			TransactionControl ctrl = new TransactionControl(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);
			if (_config.IsDrawing) WrapDrawing(ctrl, _config);
			return ctrl;
		}
		public BudgetControl CreateBudgetControl(ControlConfig _config)
		{
			BudgetControl ctrl = new BudgetControl(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);
			if (_config.IsDrawing) WrapDrawing(ctrl, _config);
			return ctrl;
		}
		public CurrencyControl CreateCurrencyControl(ControlConfig _config)
		{
			CurrencyControl ctrl = new CurrencyControl(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);
			if (_config.IsDrawing) WrapDrawing(ctrl, _config);
			return ctrl;
		}
		public CurrencyRateControl CreateCurrencyRateControl(ControlConfig _config)
		{
			CurrencyRateControl ctrl = new CurrencyRateControl(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);
			if (_config.IsDrawing) WrapDrawing(ctrl, _config);
			return ctrl;
		}
		/// <summary>
		/// Tag list items are left-aligned and use the tag renderer. They are created both Sticky
		/// and AlwaysSelected.
		/// </summary>
		public LabelButton CreateTagItemButton(ControlConfig _config)
		{
			LabelButton lbl = CreateLabelButton(_config);
			lbl.ContentAlignment = ContentAlignment.MiddleLeft;
			lbl.Renderer = new TagListItemRenderer(m_provider, lbl);
			lbl.Sticky = true;
			lbl.AlwaysSelected = true;
			return lbl;
		}
		/// <summary>
		/// Account list items use the account renderer, with the same Sticky and AlwaysSelected
		/// flags as tag items.
		/// </summary>
		public LabelButton CreateAccountButton(ControlConfig _config)
		{
			LabelButton btn = CreateLabelButton(_config);
			btn.Renderer = new AccountListItemRenderer(m_provider, btn);
			btn.Sticky = true;
			btn.AlwaysSelected = true;
			return btn;
		}
		/// <summary>
		/// pair -> one of selection state
		/// </summary>
		public LabelButton CreateCheckedButton(ControlConfig _config)
		{
			// Checked buttons show one of two selection states through CheckedButtonRenderer; the
			// tag variant below differs only in its renderer.
			LabelButton btn = CreateLabelButton(_config);
			btn.Renderer = new CheckedButtonRenderer(m_provider, btn);
			return btn;
		}
		public LabelButton CreateTagCheckedButton(ControlConfig _config)
		{
			LabelButton btn = CreateLabelButton(_config);
			btn.Renderer = new TagListCheckedButtonRenderer(m_provider, btn);
			return btn;
		}
		public LabelButton CreateCriticalButton(ControlConfig _config)
		{
			LabelButton btn = CreateLabelButton(_config);
			btn.Renderer = new CriticalButtonRenderer(m_provider, btn);
			return btn;
		}
		public LabelButton CreateDropDownButton(ControlConfig _config)
		{
			LabelButton btn = CreateLabelButton(_config);
			btn.Renderer = new DropDownButtonRenderer(m_provider, btn);
			return btn;
		}
		#endregion business controls

		/// <summary>
		/// Unlike the other factories, the text box is never wrapped in a DrawingControl, even when
		/// IsDrawing is set.
		/// </summary>
		public WinTextBox CreateWinTextBox(ControlConfig _config)
		{
			WinTextBox ctrl = new WinTextBox(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);
			return ctrl;
		}

		public LanraNia.Expenses.GUIEngine.Controls.Keyboard CreateKeyboard(ControlConfig _config)
		{
			LanraNia.Expenses.GUIEngine.Controls.Keyboard ctrl = new LanraNia.Expenses.GUIEngine.Controls.Keyboard(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);
			if (_config.IsDrawing) WrapDrawing(ctrl, _config);
			return ctrl;
		}

		/// <summary>
		/// Assembles an on-screen keyboard. The caller supplies the key characters, and key buttons
		/// are looked up as "k_0" up to "k_" plus (KEY_COUNT - 1); for example, i = 5 reads config
		/// "k_5" into KeyButtons[5].
		/// </summary>
		public LanraNia.Expenses.GUIEngine.Controls.Keyboard CreateKeyboard(ScreenConfig _config, string[] _keys)
		{
			LanraNia.Expenses.GUIEngine.Controls.Keyboard keyboard = CreateKeyboard(_config.GetControlConfig("keyboard"));
			keyboard.Keys = _keys;

			for (int i=0; i<LanraNia.Expenses.GUIEngine.Controls.Keyboard.KEY_COUNT; ++i)
			{
				KeyButton btn = CreateKeyButton(_config.GetControlConfig("k_" + i));
				keyboard.KeyButtons[i] = btn;
			}

			// Besides the character keys, the keyboard needs backspace, shift, ctrl, left and
			// right cursor buttons and a text display, each under its own fixed ID.
			LabelButton bS = CreateFuncButton(_config.GetControlConfig("backspace"));
			keyboard.BackspaceButton = bS;

			LabelButton shift = CreateFuncButton(_config.GetControlConfig("shift"));
			keyboard.ShiftBtn = shift;

			LabelButton ctrl = CreateFuncButton(_config.GetControlConfig("ctrl"));
			keyboard.CtrlBtn = ctrl;

			ScrollButton left = CreateScrollButton(_config.GetControlConfig("left"));
			keyboard.CursorLeftBtn = left;

			ScrollButton right = CreateScrollButton(_config.GetControlConfig("right"));
			keyboard.CursorRightBtn = right;

			keyboard.TextButton = CreateTextButton(_config.GetControlConfig("textbox"));
			return keyboard;
		}

		/// <summary>
		/// Returns the constant 64 regardless of any config.
		/// </summary>
		public int GetMaxTextLength()
		{
			return 64;
		}

		public LanraNia.Expenses.GUIEngine.Controls.KeyButton CreateKeyButton(ControlConfig _config)
		{
			LanraNia.Expenses.GUIEngine.Controls.KeyButton btn = new LanraNia.Expenses.GUIEngine.Controls.KeyButton(_config.ControlID, m_provider);
			btn.SetConfig(_config);
			if (_config.IsDrawing) WrapDrawing(btn, _config);
			return btn;
		}

		public LanraNia.Expenses.GUIEngine.Controls.TextButton CreateTextButton(ControlConfig _config)
		{
			LanraNia.Expenses.GUIEngine.Controls.TextButton btn = new LanraNia.Expenses.GUIEngine.Controls.TextButton(_config.ControlID, m_provider);
			btn.SetConfig(_config);
			if (_config.IsDrawing) WrapDrawing(btn, _config);
			return btn;
		}

		public LanraNia.Expenses.GUIScreens.BusinessControls.BarReportControl CreateBarReport(ControlConfig _config)
		{
			LanraNia.Expenses.GUIScreens.BusinessControls.BarReportControl ctrl = new LanraNia.Expenses.GUIScreens.BusinessControls.BarReportControl(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);
			if (_config.IsDrawing) WrapDrawing(ctrl, _config);
			return ctrl;
		}

		public LanraNia.Expenses.GUIScreens.BusinessControls.BarReportItemControl CreateBarReportItem(ControlConfig _config)
		{
			LanraNia.Expenses.GUIScreens.BusinessControls.BarReportItemControl ctrl = new LanraNia.Expenses.GUIScreens.BusinessControls.BarReportItemControl(_config.ControlID, m_provider);
			ctrl.SetConfig(_config);
			if (_config.IsDrawing) WrapDrawing(ctrl, _config);
			return ctrl;
		}

		/// <summary>
		/// Set only in the constructor.
		/// </summary>
		private IGraphicsProvider		m_provider;
	}
}
