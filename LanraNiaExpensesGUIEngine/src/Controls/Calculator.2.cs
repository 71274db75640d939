/*
 * A four-function calculator that keeps the current operand only as text in SumButton's label.
 * Result parses and writes that label with the shared number format. Pressing equals runs any
 * pending operation and then opens OperationSelect. Choosing an operation stores it and parks it
 * on EqualsButton.Object, so the next digit moves the display into m_prevSum and starts a fresh
 * operand. Init must run after every button field is assigned, because it parents them and wires
 * their handlers.
 */
using System;

using CoreLib;
using Menus;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	public sealed class Calculator : Menus.BaseControl
	{
		public	LabelButton         SumButton;
		public	LabelButton         BackspaceButton;
		public	LabelButton         EqualsButton;
		public	ButtonPopup         OperationSelect;

		/// <summary>
		/// Every element must be assigned before Init subscribes to it; each button's label is
		/// appended to the display as typed.
		/// </summary>
		public	LabelButton[]       NumberButtons = new LabelButton[11];

		/// <summary>
		/// Display text for an empty operand; the next digit replaces it instead of being appended
		/// to it.
		/// </summary>
		private const string        EMPTY_SUM = "0";
		/// <summary>
		/// Display text for an empty negative operand, reached through the sign operation or by
		/// backspacing "-5"; a following digit keeps only the minus sign.
		/// </summary>
		private const string        EMPTY_SUM_NEGATIVE = "-0";

		/// <summary>
		/// Shared by every Calculator for parsing, formatting and rounding, with its separator
		/// cached in s_dot, so change it only through SetFormat.
		/// </summary>
		public static System.Globalization.NumberFormatInfo s_format = new System.Globalization.NumberFormatInfo();
		private static string s_dot = ".";

		/// <summary>
		/// Left operand of the pending operation, captured when the first digit of the right
		/// operand is typed.
		/// </summary>
		private decimal             m_prevSum = 0;
		private ArithmeticOperation m_operation = ArithmeticOperation.None;

		public Calculator(
			string _id,
			IGraphicsProvider _provider) : base(_id, _provider)
		{
		}

		public static void SetFormat(System.Globalization.NumberFormatInfo _format)
		{
			s_format = _format;
			s_dot = s_format.NumberDecimalSeparator;
		}

		public static string DOT
		{
			get {return s_dot;}
		}

		public void Init()
		{
			SumButton.Parent = this;
			SumButton.Sticky = true;
			SumButton.Selected = true;
			SumButton.AlwaysSelected = true;

			BackspaceButton.Parent = this;
			BackspaceButton.OnClick +=  new Menus.OnControlEvent(BackspaceButton_OnClick);

			OperationSelect.Parent = this;
			OperationSelect.Init();

			for(int i = 0 ; i < NumberButtons.Length ; i ++)
			{
				LabelButton btn = NumberButtons[i];
				btn.OnClick += new OnControlEvent(numberButton_OnClick);
				btn.Parent = this;
			}

			EqualsButton.Parent = this;
			EqualsButton.OnClick += new OnControlEvent(EqualsButton_OnClick);
			EqualsButton.Sticky = true;

			ClearEqualsButton();
		}

		private void EqualsButton_OnClick(IControl _sender)
		{
			if(!OperationSelect.Visible)
			{
				// A null Object means digits have been typed since the operation was chosen, so
				// there is a right operand to apply.
				if(EqualsButton.Object == null)
					DoOperation();

				OperationSelect.Show(new ButtonPopup.SelectCallback(SetOperation));
			}
			else
				OperationSelect.Hide();
		}

		private void DoOperation()
		{
			if(m_operation == ArithmeticOperation.None)
				return;

			decimal cur = Result;
			// A zero operand skips Divide only, which keeps it from dividing by zero; the pending
			// operation stays set.
			if(cur == 0 && m_operation == ArithmeticOperation.Divide)
				return;

			switch(m_operation)
			{
				case ArithmeticOperation.Plus:
					Result = m_prevSum + Result;
					break;
				case ArithmeticOperation.Minus:
					Result = m_prevSum - Result;
					break;
				case ArithmeticOperation.Multiply:
					// Products and quotients are rounded to the currency's decimal digits, e.g. 10
					// / 3 with 2 digits gives 3.33; sums and differences are not rounded.
					Result = decimal.Round(m_prevSum * Result, 
						s_format.CurrencyDecimalDigits);
					break;
				case ArithmeticOperation.Divide:
					Result = decimal.Round(m_prevSum / Result, 
						s_format.CurrencyDecimalDigits);
					break;
			}

			// Once cleared, a repeated equals press returns early in the None check and leaves the
			// display unchanged.
			m_prevSum = 0;
			m_operation = ArithmeticOperation.None;
		}

		private void SetOperation(object _selected)
		{
			if(_selected != null)
			{
				ArithmeticOperationObject obj = 
					(ArithmeticOperationObject)_selected;

				// Sign acts on the display at once and drops any pending operation, e.g. "0"
				// becomes "-0", so a following 5 gives "-5".
				if(obj.Operation == ArithmeticOperation.Sign)
				{
					Result = decimal.Negate(Result);
					m_prevSum = 0;
					m_operation = ArithmeticOperation.None;
					ClearEqualsButton();
				}
				else
				{
					m_operation = obj.Operation;
					// A non-null Object makes the next digit start the right operand; see
					// numberButton_OnClick.
					EqualsButton.Object = obj;
				}
			}
			
			// Runs even when no operation came back, releasing the sticky equals button.
			EqualsButton.Selected = false;
		}

		private void BackspaceButton_OnClick(IControl _sender)
		{
			// Drops the last character, e.g. "-5" leaves a bare "-", which becomes "-0" so Result
			// can still read it; a single character falls back to "0".
			if(SumButton.Label.Length > 1)
			{
				SumButton.Label = SumButton.Label.Substring(0, SumButton.Label.Length - 1);
				if(SumButton.Label.Equals("-"))
					SumButton.Label = EMPTY_SUM_NEGATIVE;
			}
			else
				SumButton.Label = EMPTY_SUM;
		}

		private void ClearEqualsButton()
		{
			EqualsButton.Object = null;
			EqualsButton.Label = "=";
		}

		private void numberButton_OnClick(IControl _sender)
		{
			// First digit after choosing an operation: the display becomes the left operand and is
			// reset to "0", which the checks below then clear.
			if(EqualsButton.Object != null)
			{
				m_prevSum = Result;
				Result = new decimal(0);
				ClearEqualsButton();
			}
			
			LabelButton btn = _sender as LabelButton;

			// A second separator is ignored, so "1.5" stays as it is; a separator typed onto "0"
			// is appended, giving "0.".
			if(btn.Label.Equals(s_dot))
			{
				if(SumButton.Label.IndexOf(s_dot) > -1)
					return;
			}
			else if(SumButton.Label.Equals(EMPTY_SUM_NEGATIVE))
				SumButton.Label = "-";
			else if(SumButton.Label.Equals(EMPTY_SUM))
				SumButton.Label = string.Empty;

			SumButton.Label += btn.Label;

			// Typing while the operation list is open closes it without choosing anything.
			if(OperationSelect.Visible)
			{
				OperationSelect.Hide();
				EqualsButton.Selected = false;
			}
		}

		public decimal Result
		{
			get
			{
				// An empty negative operand reads as negative zero, which the setter turns back
				// into "-0".
				if(SumButton.Label.Equals(EMPTY_SUM_NEGATIVE))
					return decimal.Negate(0);

				return decimal.Parse(SumButton.Label, s_format);
			}
			set
			{
				// The sign is bit 31 of the fourth element, and bits 24 to 30 are always zero, so
				// the shift is nonzero only for negative values; combined with value == 0 this
				// catches negative zero.
				int[] bits = decimal.GetBits(value);

				if(value == 0 && (bits[3] >> 24) != 0)
					SumButton.Label = EMPTY_SUM_NEGATIVE;
				else
					SumButton.Label = value.ToString("g", s_format);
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
			// Delegates compare equal by target and method, so a newly built delegate removes the
			// one added in Init.
			BackspaceButton.OnClick -= new OnControlEvent(BackspaceButton_OnClick);
			EqualsButton.OnClick	-= new OnControlEvent(EqualsButton_OnClick);

			for(int i = 0 ; i < NumberButtons.Length ; i ++)
			{
				LabelButton btn = NumberButtons[i];
				btn.OnClick -= new OnControlEvent(numberButton_OnClick);
			}
		}

		public override void ControlSetConfig(ControlConfig config)
		{
		}

		protected override IControl GetCapturingControl(System.Windows.Forms.MouseEventArgs e)
		{
			return DefaultGetCapturingControl(e);
		}

		#endregion
	}

	/// <summary>
	/// Carries an operation as the popup's selected object and as EqualsButton.Object; ToString
	/// gives its symbol, and "=" for None or any other value.
	/// </summary>
	public sealed class ArithmeticOperationObject
	{
		public ArithmeticOperation	Operation = ArithmeticOperation.None;

		public ArithmeticOperationObject(
			ArithmeticOperation _operation
		)
		{
			Operation = _operation;
		}

		public override string ToString()
		{
			switch(Operation)
			{
				case ArithmeticOperation.Plus:
					return "+";
				case ArithmeticOperation.Minus:
					return "-";
				case ArithmeticOperation.Multiply:
					return "*";
				case ArithmeticOperation.Divide:
					return "/";
				case ArithmeticOperation.Sign:
					return "+/-";
			}

			return "=";
		}
	}
}
