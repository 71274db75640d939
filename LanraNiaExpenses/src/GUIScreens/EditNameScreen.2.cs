/*
 * Generic single-line text editor that takes its starting text from Context under the parameter
 * key. On save it stores the edited text under the result key and navigates back. Cancel navigates
 * back without writing anything. Like the currency editor, it builds either a WinCE text box with
 * a Save button or an on-screen keyboard whose text button saves, and GetText reads whichever one
 * exists. Both inputs take their length limit from the builder's GetMaxTextLength.
 */
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens
{
	/// <summary>
	/// Summary description for EditNameScreen.
	/// </summary>
	public sealed class EditNameScreen : BaseScreen, IScreen
	{
		public const string EDIT_NAME_SCREEN_ID = "EditName";

		private WinTextBox m_winKeyBoard;
		private IForm m_form;

		private string m_string;

		private Keyboard m_keyboard;

		public EditNameScreen(IForm _form, IBusinessLogicProvider _business) 
			: base(_form, _business) 
		{
			m_form = _form;
			// The 'as' cast turns a missing or non-string parameter into null, and Construct
			// treats null the same as empty.
			m_string = Context[CONTEXT_KEY_PARAMETER] as string;
		}

		#region IScreen Members

		public string ID
		{
			get { return EDIT_NAME_SCREEN_ID; }
		}
		
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			LabelButton cancel = _builder.CreateNavButton(_config.GetControlConfig("X"));
			
			cancel.Label = GetLocalizedString("X");
			cancel.OnClick += new OnControlEvent(CancelBtn_OnClick);
			ChildControls.Add(cancel);

			// The layout check decides which of m_winKeyBoard and m_keyboard is created. Init and
			// GetText depend on that choice.
			if (m_businessLogic.Config.KeyboardLayout == LayoutType.WinCe)
			{

				LabelButton okBtn = _builder.CreateNavButton(_config.GetControlConfig("Save"));
				okBtn.OnClick += new OnControlEvent(OKBtn_OnClick);
				ChildControls.Add(okBtn);
				m_winKeyBoard = _builder.CreateWinTextBox(_config.GetControlConfig("win_textbox"));
				m_winKeyBoard.Text = m_string;
				m_winKeyBoard.MaxLength = _builder.GetMaxTextLength();
				m_winKeyBoard.OnClick += new OnControlEvent(OKBtn_OnClick);
				ChildControls.Add(m_winKeyBoard);
				okBtn.Label = GetLocalizedString("save");
			}
			else
			{
				Keyboard keyboard = _builder.CreateKeyboard(_config, m_form.GetKeys(m_businessLogic.Config.KeyboardLayout));
				keyboard.TextButton.OnClick += new OnControlEvent(OKBtn_OnClick);
				// When starting text exists, the keyboard shows it and the save hint appears at
				// once. Otherwise a placeholder shows and the hint waits for the first letter.
				if (m_string != null && m_string != string.Empty)
				{
					keyboard.TextButton.Label = m_string;
					ShowHint(GetLocalizedString("push name to save"));
				}
				else
				{
					keyboard.TextButton.OnFirstLetter += new OnControlEvent(FirstLetterPushed);
					keyboard.TextButton.SetPlaceHolder(GetLocalizedString("Save"));
				}
				keyboard.MaxLength = _builder.GetMaxTextLength();
				keyboard.Init();
				ChildControls.Add(keyboard);
				m_keyboard = keyboard;
			}
		}

		private void FirstLetterPushed(IControl _sender)
		{
			ShowHint(GetLocalizedString("push name to save"));
		}

		public void Init()
		{
			// The native menu and text box need initializing only in the WinCE branch.
			if (m_winKeyBoard != null)
			{
				m_form.ShowWinMenu();
				m_winKeyBoard.Init();
			}
		}

		private string GetText()
		{
			if (m_winKeyBoard != null)
				return m_winKeyBoard.Text;

			return m_keyboard.TextButton.Label;
		}

		#endregion

		#region BaseScreen Members

		protected override void ScreenDispose()
		{
			m_form.HideWinMenu();
		}

		#endregion

		private void OKBtn_OnClick(IControl _sender)
		{
			// Only the save path writes CONTEXT_KEY_RESULT. Cancelling leaves that key untouched.
			Context[CONTEXT_KEY_RESULT] = GetText();
			NavigateBack();
		}

		private void CancelBtn_OnClick(IControl _sender)
		{
			NavigateBack();
		}
	}
}
