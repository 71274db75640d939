/*
 * An on-screen text entry whose KeyButtons insert characters at TextButton's cursor, with
 * backspace, cursor moves and a length cap of MaxLength. Keys holds four pages of KEY_COUNT
 * labels, chosen by the Shift and Ctrl states, and InitKeys relabels the buttons whenever either
 * changes. A key sends a new key that inserts a character, then possibly next keys that replace
 * that character. Leaving a key while keyAdded is set deletes the character before the cursor.
 * Shift turns on for empty text and after a space, and off after the first letter of a word unless
 * CapsLock is set.
 */
using Menus;
using PocketNativeInterface;
using CoreLib;


namespace LanraNia.Expenses.GUIEngine.Controls
{
	public sealed class Keyboard : Menus.BaseControl
	{
		public LabelButton  ShiftBtn;
		public LabelButton  CtrlBtn;
		public ScrollButton CursorLeftBtn;
		public ScrollButton CursorRightBtn;
		public LabelButton  BackspaceButton;

		public TextButton	TextButton;

		/// <summary>
		/// Must hold at least 4 × KEY_COUNT entries: the plain, Shift, Ctrl and Shift+Ctrl pages in
		/// that order.
		/// </summary>
		public string[]     Keys;

		public int			MaxLength = 32;

		public static int   KEY_COUNT = 20;	

		public KeyButton[]  KeyButtons = new KeyButton[KEY_COUNT];
		public bool CapsLock = false;
		/// <summary>
		/// Set once AddKey has inserted a character; ReplaceLastKey and the leave handler act only
		/// while it is true.
		/// </summary>
		private bool keyAdded = false;

		public Keyboard( 
			string _id,
			IGraphicsProvider _provider) : base(_id, _provider)
		{
		}

		public void Init()
		{
			TextButton.Parent = this;

			BackspaceButton.Parent = this;
			BackspaceButton.Label = "<";
			BackspaceButton.OnClick += new OnControlEvent(BackspaceButton_OnClick);

			CursorLeftBtn.Parent = this;
			CursorLeftBtn.OnSmallChange += new OnControlEvent(CursorLeftBtn_OnChange);
			CursorLeftBtn.OnBigChange   += new OnControlEvent(CursorLeftBtn_OnChange);
			CursorRightBtn.Parent = this;
			CursorRightBtn.OnSmallChange += new OnControlEvent(CursorRightBtn_OnChange);
			CursorRightBtn.OnBigChange   += new OnControlEvent(CursorRightBtn_OnChange);

			ShiftBtn.Parent = this;
			ShiftBtn.Sticky = true;
			ShiftBtn.Label = "Shift";
			ShiftBtn.OnClick += new OnControlEvent(ShiftBtn_OnClick);

			CtrlBtn.Parent   = this;
			CtrlBtn.Sticky = true;
			CtrlBtn.Label = ".?123";
			CtrlBtn.OnClick += new OnControlEvent(CtrlBtn_OnClick);
			
			for(int i = 0 ; i < KeyButtons.Length ; i ++)
			{
				KeyButton btn =  KeyButtons[i];
				btn.OnNewKey += new OnControlEvent(keyButton_OnNewKey);
				btn.OnNextKey += new OnControlEvent(keyButton_OnNextKey);
				btn.OnClick += new OnControlEvent(keyButton_OnClick);
				btn.OnLeave += new OnControlEvent(keyButton_OnLeave);
				btn.Parent = this;
			}

			// Existing text puts the cursor after it and keeps the current shift state; empty text
			// starts with Shift on.
			if(TextButton.Label != null && 
				TextButton.Label.Length > 0)
			{
				TextButton.CursorPosition = TextButton.Label.Length;
				InitKeys();
			}
			else
				AutoSwitchShiftOn();
		}

		private void AutoSwitchShiftOn()
		{
			if(ShiftBtn.Selected)
				return;
			
			ShiftBtn.Selected = true;
			InitKeys();
		}

		private void AutoSwitchShiftOff()
		{
			if(!ShiftBtn.Selected)
				return;

			// With CapsLock set, the automatic switch-off is skipped and Shift stays on.
			if(CapsLock)
				return;
			
			ShiftBtn.Selected = false;
			InitKeys();
		}

		private void CursorRightBtn_OnChange(IControl _sender)
		{
			// Small and big changes both move one character; the cursor stays between 0 and the
			// label length.
			if(TextButton.CursorPosition < TextButton.Label.Length)
				TextButton.CursorPosition = TextButton.CursorPosition + 1;
		}
		
		private void CursorLeftBtn_OnChange(IControl _sender)
		{
			if(TextButton.CursorPosition > 0)
				TextButton.CursorPosition = TextButton.CursorPosition - 1;
		}

		private void InitKeys()
		{
			// Shift adds one page and Ctrl two, e.g. both selected gives (1 + 2) × 20 = 60, so the
			// labels come from Keys[60] to Keys[79].
			int off = ((ShiftBtn.Selected ? 1 : 0) + 
						(CtrlBtn.Selected ? 2 : 0)) * KEY_COUNT;
			for(int i = 0 ; i < KEY_COUNT ; i ++)
			{
				KeyButton btn =  KeyButtons[i];
				btn.Label = Keys[off + i];
			}
		}

		private void BackspaceButton_OnClick(IControl _sender)
		{
			// Removes the character before the cursor, e.g. "abc" with cursor 2 becomes "ac" with
			// cursor 1; at cursor 0 nothing changes.
			if(TextButton.CursorPosition > 0)
			{
				if(TextButton.CursorPosition < TextButton.Label.Length)
					TextButton.Label = 
						TextButton.Label.Substring(0, TextButton.CursorPosition - 1) + 
						TextButton.Label.Substring(TextButton.CursorPosition);
				else
					TextButton.Label = 
						TextButton.Label.Substring(0, TextButton.CursorPosition - 1);
				TextButton.CursorPosition -= 1;
			}
		}

		#region IControl Members

		public override void ControlOnPaint(System.Windows.Forms.PaintEventArgs e)
		{
		}

		public override void ControlOnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
		}

		public override void ControlOnMouseDown (System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseUp (System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseLeave(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseEnter(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlDispose()
		{
		}

		public override void ControlSetConfig(ControlConfig config)
		{
		}

		protected override IControl GetCapturingControl(System.Windows.Forms.MouseEventArgs e)
		{
			return DefaultGetCapturingControl(e);
		}

		#endregion

		private void keyButton_OnNewKey(IControl _sender)
		{
			AddKey((_sender as KeyButton).CurrentKey);
		}

		private void keyButton_OnNextKey(IControl _sender)
		{
			ReplaceLastKey((_sender as KeyButton).CurrentKey);
		}

		private void keyButton_OnClick(IControl _sender)
		{
			// A space before the cursor turns Shift on for the next word; with Shift on, the first
			// character of the text or of a word turns it off, e.g. "C" typed after "ab " finds
			// the space two places back.
			if(TextButton.CursorPosition > 0)
				if(TextButton.Label[TextButton.CursorPosition - 1] == ' ')
					AutoSwitchShiftOn();
				else if(ShiftBtn.Selected)
					if(TextButton.CursorPosition == 1 ||
						TextButton.Label[TextButton.CursorPosition - 2] == ' ')
						AutoSwitchShiftOff();
		}
		private void keyButton_OnLeave(IControl _sender)
		{
			// Passing null is harmless because the backspace handler does not read its sender.
			if(keyAdded)
				BackspaceButton_OnClick(null);
			keyAdded = false;
		}

		private void ReplaceLastKey(char _key)
		{
			if(!keyAdded)
				return;

			// Replaces the character just before the cursor; at cursor 0 it replaces the first
			// character instead.
			if(TextButton.CursorPosition == 0)
				TextButton.Label = _key + TextButton.Label.Substring(1);
			else if(TextButton.CursorPosition < TextButton.Label.Length)
				TextButton.Label = TextButton.Label.Substring(
					0, TextButton.CursorPosition - 1) + _key + 
					TextButton.Label.Substring(TextButton.CursorPosition);
			else
				TextButton.Label = TextButton.Label.Substring(0, 
					TextButton.Label.Length - 1) + _key;
		}

		private void AddKey(char _key)
		{
			keyAdded = false;
			// At MaxLength the key is dropped and keyAdded stays false, so later next-key and
			// leave events change nothing.
			if(TextButton.Label.Length >= MaxLength)
				return;

			// A cursor inside the text inserts there, including cursor 0 with text, so the
			// cursor-0 branch below is reached only for empty text.
			if(TextButton.CursorPosition < TextButton.Label.Length)
				TextButton.Label = 
					TextButton.Label.Substring(0, TextButton.CursorPosition) +
					_key + TextButton.Label.Substring(TextButton.CursorPosition);
			else if(TextButton.CursorPosition == 0)
				TextButton.Label = _key + TextButton.Label;
			else
				TextButton.Label += _key;

			TextButton.CursorPosition += 1;
			keyAdded = true;
		}

		/// <summary>
		/// Reloads the labels for whatever state ShiftBtn now has.
		/// </summary>
		private void ShiftBtn_OnClick(IControl _sender)
		{
			InitKeys();
		}

		private void CtrlBtn_OnClick(IControl _sender)
		{
			InitKeys();
		}
	}
}
