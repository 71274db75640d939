/*
 * Runs an on-screen multi-tap keyboard that edits a TextButton's text at its cursor. Init wires
 * the child buttons, which must all be assigned first, and fills the key labels from Keys
 * according to the Shift and Ctrl state. A key press inserts the key's first character. Each
 * further tap or timer step replaces that character, and sliding off the key removes it again.
 * After a click, Shift switches on after a space and off after a word's first letter, unless
 * CapsLock is set.
 */
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	public sealed class Keyboard: BaseControl
	{
		/// <summary>
		/// KeyButtons is sized from this value when each Keyboard is created. InitKeys reads Keys
		/// up to index 4*KEY_COUNT-1.
		/// </summary>
		public static int KEY_COUNT = 20;

		public LabelButton ShiftBtn;
		public LabelButton CtrlBtn;
		public ScrollButton CursorLeftBtn;
		public ScrollButton CursorRightBtn;
		public LabelButton BackspaceButton;
		public TextButton TextButton;
		public string[] Keys;
		/// <summary>
		/// Once the text reaches this length, AddKey ignores new characters.
		/// </summary>
		public int MaxLength = 32;

		public KeyButton[] KeyButtons = new KeyButton[KEY_COUNT];

		public bool CapsLock = false;

		/// <summary>
		/// True only when the latest new-key press actually inserted a character, so replacing or
		/// removing it later touches only text this key added.
		/// </summary>
		private bool lastKeyAdded = false;

		public Keyboard(string _id, IGraphicsProvider _provider) : base(_id, _provider)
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
			CursorLeftBtn.OnBigChange += new OnControlEvent(CursorLeftBtn_OnChange);

			CursorRightBtn.Parent = this;
			CursorRightBtn.OnSmallChange += new OnControlEvent(CursorRightBtn_OnChange);
			CursorRightBtn.OnBigChange += new OnControlEvent(CursorRightBtn_OnChange);

			// Sticky must be set before AutoSwitchShiftOn runs, because LabelButton ignores
			// Selected writes on buttons that are not sticky or have no label.
			ShiftBtn.Parent = this;
			ShiftBtn.Sticky = true;
			ShiftBtn.Label = "Shift";
			ShiftBtn.OnClick += new OnControlEvent(ShiftBtn_OnClick);

			CtrlBtn.Parent = this;
			CtrlBtn.Sticky = true;
			CtrlBtn.Label = ".?123";
			CtrlBtn.OnClick += new OnControlEvent(CtrlBtn_OnClick);

			foreach (KeyButton keyButton in KeyButtons)
			{
				keyButton.OnNewKey += new OnControlEvent(keyButton_OnNewKey);
				keyButton.OnNextKey += new OnControlEvent(keyButton_OnNextKey);
				keyButton.OnClick += new OnControlEvent(keyButton_OnClick);
				keyButton.OnLeave += new OnControlEvent(keyButton_OnLeave);
				keyButton.Parent = this;
			}

			// Existing text puts the cursor at its end and keeps the current Shift state. Empty
			// text starts with Shift on, for a capital first letter.
			if (TextButton.Label != null && TextButton.Label.Length > 0)
			{
				TextButton.CursorPosition = TextButton.Label.Length;
				InitKeys();
			}
			else
			{
				AutoSwitchShiftOn();
			}
		}

		private void AutoSwitchShiftOn()
		{
			if (ShiftBtn.Selected)
			{
				return;
			}
			ShiftBtn.Selected = true;
			InitKeys();
		}

		private void AutoSwitchShiftOff()
		{
			if (!ShiftBtn.Selected)
			{
				return;
			}
			// CapsLock keeps Shift on even where a word's first letter would switch it off.
			if (CapsLock)
			{
				return;
			}
			ShiftBtn.Selected = false;
			InitKeys();
		}

		/// <summary>
		/// Small and big scroll changes both move the cursor by one character, kept within
		/// 0..Label.Length.
		/// </summary>
		private void CursorRightBtn_OnChange(IControl _sender)
		{
			if (TextButton.CursorPosition < TextButton.Label.Length)
			{
				TextButton.CursorPosition += 1;
			}
		}
		private void CursorLeftBtn_OnChange(IControl _sender)
		{
			if (TextButton.CursorPosition > 0)
			{
				TextButton.CursorPosition -= 1;
			}
		}
		/// <summary>
		/// The block index is 1 for Shift plus 2 for Ctrl, times KEY_COUNT. For example, Shift on
		/// and Ctrl off with 20 keys gives labels Keys[20] to Keys[39].
		/// </summary>
		private void InitKeys()
		{
			int keyIndex = (ShiftBtn.Selected ? 1 : 0) + (CtrlBtn.Selected ? 2 : 0);
			keyIndex *= KEY_COUNT;
			for (int i = 0; i < KEY_COUNT; i++)
			{
				KeyButtons[i].Label = Keys[keyIndex + i];
			}
		}

		/// <summary>
		/// Deletes the character before the cursor. For example, 'abc' with cursor 2 becomes 'ac'
		/// with cursor 1; at cursor 0 nothing changes.
		/// </summary>
		private void BackspaceButton_OnClick(IControl _sender)
		{
			if (TextButton.CursorPosition > 0)
			{
				if (TextButton.CursorPosition < TextButton.Label.Length)
				{
					TextButton.Label = TextButton.Label.Substring(0, TextButton.CursorPosition - 1) + TextButton.Label.Substring(TextButton.CursorPosition);
				}
				else
				{
					TextButton.Label = TextButton.Label.Substring(0, TextButton.CursorPosition - 1);
				}
				TextButton.CursorPosition -= 1;
			}
		}

		#region Overrides of BaseControl
		public override void ControlOnPaint(PaintEventArgs e)
		{
		}

		public override void ControlOnPaintBackground(PaintEventArgs e)
		{
		}

		public override void ControlOnMouseDown(MouseEventArgs e)
		{
		}

		public override void ControlOnMouseUp(MouseEventArgs e)
		{
		}

		public override void ControlOnMouseLeave(MouseEventArgs e)
		{
		}

		public override void ControlOnMouseEnter(MouseEventArgs e)
		{
		}

		public override void ControlDispose()
		{
		}

		public override void ControlSetConfig(ControlConfig config)
		{
		}

		/// <summary>
		/// The child buttons' own lookup returns null, whereas the keyboard defers to the base
		/// lookup.
		/// </summary>
		protected override IControl GetCapturingControl(MouseEventArgs e)
		{
			return DefaultGetCapturingControl(e);
		}
		#endregion

		private void keyButton_OnNewKey(IControl _sender)
		{
			// This is computed before AddKey runs, because AddKey returns without inserting when
			// the text is full.
			lastKeyAdded = TextButton.Label.Length < MaxLength;
			AddKey(((KeyButton) _sender).CurrentKey);
		}

		private void keyButton_OnNextKey(IControl _sender)
		{
			ReplaceLastKey(((KeyButton) _sender).CurrentKey);
		}

		/// <summary>
		/// Checks the character just typed: a space turns Shift on, and the first letter of the
		/// text or of a word turns it off.
		/// </summary>
		private void keyButton_OnClick(IControl _sender)
		{
			if (TextButton.CursorPosition > 0)
			{
				char c = TextButton.Label[TextButton.CursorPosition - 1];
				if (c == ' ')
				{
					AutoSwitchShiftOn();
				}
				else if (ShiftBtn.Selected)
				{
					if (TextButton.CursorPosition == 1 || TextButton.Label[TextButton.CursorPosition - 2] == ' ')
					{
						AutoSwitchShiftOff();
					}
				}
			}
		}

		/// <summary>
		/// Removes the inserted character when the finger slides off the key.
		/// </summary>
		private void keyButton_OnLeave(IControl _sender)
		{
			if (lastKeyAdded)
			{
				BackspaceButton_OnClick(null);
			}
		}

		/// <summary>
		/// Overwrites the character before the cursor, which is the one AddKey just inserted. At
		/// cursor 0 it overwrites the first character instead.
		/// </summary>
		private void ReplaceLastKey(char _key)
		{
			if (!lastKeyAdded)
			{
				return;
			}
			if (TextButton.CursorPosition == 0)
			{
				TextButton.Label = _key + TextButton.Label.Substring(1);
			}
			else if (TextButton.CursorPosition < TextButton.Label.Length)
			{
				TextButton.Label = TextButton.Label.Substring(0, TextButton.CursorPosition - 1) + _key + TextButton.Label.Substring(TextButton.CursorPosition);
			}
			else
			{
				TextButton.Label = TextButton.Label.Substring(0, TextButton.Label.Length - 1) + _key;
			}
		}

		/// <summary>
		/// Inserts at the cursor and moves the cursor past the new character. For example, 'ac'
		/// with cursor 1 and key b gives 'abc' with cursor 2.
		/// </summary>
		private void AddKey(char _key)
		{
			if (TextButton.Label.Length >= MaxLength)
			{
				return;
			}
			if (TextButton.CursorPosition < TextButton.Label.Length)
			{
				TextButton.Label = TextButton.Label.Substring(0, TextButton.CursorPosition) + _key + TextButton.Label.Substring(TextButton.CursorPosition);
			}
			else if (TextButton.CursorPosition == 0)
			{
				TextButton.Label = _key + TextButton.Label;
			}
			else
			{
				TextButton.Label += _key;
			}
			TextButton.CursorPosition += 1;
		}

		/// <summary>
		/// Sticky Shift and Ctrl buttons toggle Selected before raising their click, so InitKeys
		/// already sees the new state.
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
