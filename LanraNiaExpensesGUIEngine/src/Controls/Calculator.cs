/*
 * Runs a four-function calculator whose current value lives as text in SumButton's label. Digit
 * and backspace buttons edit that text, and Result converts between it and a decimal, keeping a
 * negative zero as -0. Pressing equals first completes any pending operation, then opens the
 * OperationSelect popup. The chosen operation is stored in m_operation and on EqualsButton.Object,
 * and the next digit moves the shown value into m_prevSum and starts a new operand. Number
 * formatting comes from one static NumberFormatInfo shared by every instance.
 */
using System;
using System.Drawing.Imaging;
using System.Windows.Forms ;
using System.Globalization ;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	public sealed class Calculator : BaseControl
	{
		#region public fields

		public LabelButton SumButton ;
		public LabelButton BackspaceButton ;
		public LabelButton EqualsButton ;
        public ButtonPopup OperationSelect ;
		/// <summary>
		/// Init wires every element, so all entries must be assigned before it runs. A button whose
		/// label equals the decimal separator acts as the dot key; any other label is appended as
		/// typed.
		/// </summary>
		public LabelButton[] NumberButtons = new LabelButton[11] ;

		#endregion
		#region constants

        private const string EMPTY_SUM = "0" ;

        private const string EMPTY_SUM_NEGATIVE = "-0" ;

		#endregion

		#region fields

		/// <summary>
		/// Left operand, taken from the display when the first digit follows a chosen operation.
		/// DoOperation and the Sign operation reset it to zero.
		/// </summary>
		private decimal m_prevSum = 0 ;

		private ArithmeticOperation m_operation = ArithmeticOperation.None ;

        public static NumberFormatInfo s_format = new NumberFormatInfo() ;
        private static string s_dot = "." ;

		#endregion

		#region public methods

		/// <summary>
		/// Applies to all calculators at once. The separator taken here is what
		/// numberButton_OnClick compares button labels against.
		/// </summary>
		public static void SetFormat ( NumberFormatInfo _format ) {

			s_format = _format ;

			s_dot = s_format.NumberDecimalSeparator ;
		}

		#endregion
		#region properties
		
		public static string DOT { 
		
			get {

				return s_dot ;
			}
		}

		#endregion
		#region constructors

		public Calculator ( string _id, IGraphicsProvider _provider ) : base ( _id, _provider ) {

		}

		#endregion

		#region control handling

		/// <summary>
		/// Setting Parent adds each child to ChildControls, and that order is the order
		/// DefaultGetCapturingControl tests them in. SumButton is set sticky, selected and always
		/// selected, and gets no click handler.
		/// </summary>
		public void Init ( ) {

			// sum button
			this.SumButton.Parent = this ;
			this.SumButton.Sticky = true ;
			this.SumButton.Selected = true ;
			this.SumButton.AlwaysSelected = true ;

            // erase button
			this.BackspaceButton.Parent = this ;
			this.BackspaceButton.OnClick += new OnControlEvent ( this.BackspaceButton_OnClick ) ;

			// operation button
			this.OperationSelect.Parent = this ;
			this.OperationSelect.Init ( ) ;

			// numbers
			for ( int i = 0 ; i < this.NumberButtons.Length ; i ++ ) {

				IControl button = this.NumberButtons[i] ;

				button.OnClick += new OnControlEvent ( this.numberButton_OnClick ) ;

				button.Parent = this ;
			}

			// equals
			this.EqualsButton.Parent = this ;
			this.EqualsButton.OnClick += new OnControlEvent ( this.EqualsButton_OnClick ) ;
			this.EqualsButton.Sticky = true ;
			// Starts with no operation chosen, so the first equals press runs DoOperation, which
			// with None only resets the left operand.
			this.ClearEqualsButton ( ) ;
			

		}

		/// <summary>
		/// With the popup hidden and no operation waiting for its second operand (Object null), the
		/// pending math runs before the popup opens. If an operation was just picked and no digit
		/// followed, the popup only reopens so the choice can change. Example: 12, pick +, type 3,
		/// press equals, and the display shows 15.
		/// </summary>
		private void EqualsButton_OnClick ( IControl _sender ) {

			if ( ! this.OperationSelect.Visible ) {

				if ( this.EqualsButton.Object == null ) {

					// do some math
					this.DoOperation ( ) ;
				}

				// open up the op select drop down
                this.OperationSelect.Show ( new ButtonPopup.SelectCallback ( this.SetOperation ) ) ;

			} else {

                this.OperationSelect.Hide ( ) ;
			}
		}

		/// <summary>
		/// Writes m_prevSum combined with the shown value back to the display. Multiply and Divide
		/// round to CurrencyDecimalDigits using decimal.Round's default banker's rounding, so with
		/// 2 digits 10 / 3 shows 3.33. Plus and Minus are not rounded, and a result past decimal's
		/// range throws OverflowException.
		/// </summary>
		private void DoOperation ( ) {

			if ( this.m_operation != ArithmeticOperation.None ) {

				decimal val2 = this.Result ;

				// A zero divisor, negative zero included, stops here. This keeps Divide from
				// throwing, and the pending operation and previous sum stay in place.
				if ( val2 == decimal.Zero && this.m_operation == ArithmeticOperation.Divide ) {

					// no change - for sign
					return ;
				}

				switch ( this.m_operation ) {

					case ArithmeticOperation.Plus:
						this.Result = this.m_prevSum + val2 ;
						break ;

					case ArithmeticOperation.Minus:
						this.Result = this.m_prevSum - val2 ;
						break ;

					case ArithmeticOperation.Multiply:
						this.Result = decimal.Round ( decimal.Multiply ( this.m_prevSum, val2 ), Calculator.s_format.CurrencyDecimalDigits ) ;
						break ;

					case ArithmeticOperation.Divide:
						this.Result = decimal.Round ( decimal.Divide ( this.m_prevSum, val2 ), Calculator.s_format.CurrencyDecimalDigits ) ;
						break ;
				}
			}

			this.m_prevSum = 0 ;

			this.m_operation = ArithmeticOperation.None ;
		}

		/// <summary>
		/// A null selection only releases the equals button. Sign negates the display at once and
		/// drops any pending operation, so 0 becomes -0. Any other operation is only recorded, and
		/// its math waits for the next equals press.
		/// </summary>
		private void SetOperation ( object _selected ) {
			
			if ( _selected != null ) {

				ArithmeticOperationObject op = (ArithmeticOperationObject)_selected ;

				if ( op.Operation == ArithmeticOperation.Sign ) {


					this.Result = decimal.Negate ( this.Result ) ;
					this.m_prevSum = 0 ;
					this.m_operation = ArithmeticOperation.None ;

					this.ClearEqualsButton ( ) ;

				} else {

					// normal operation

					this.m_operation = op.Operation ;

					this.EqualsButton.Object = op ;
                }
            }

			this.EqualsButton.Selected = false ;
		}

		/// <summary>
		/// The display text stays parseable after each step. For example, -5 gives -0, 7 gives 0,
		/// and -0 trims to - and so becomes -0 again.
		/// </summary>
		private void BackspaceButton_OnClick ( IControl _sender ) {

            if ( this.SumButton.Label.Length > 1 ) {

                this.SumButton.Label = this.SumButton.Label.Substring ( 0, this.SumButton.Label.Length - 1 ) ;

                // a special case where number becomes a negative ..
                if ( this.SumButton.Label.Equals ( "-" ) ) {
                
                    this.SumButton.Label = Calculator.EMPTY_SUM_NEGATIVE ;
                }

            } else {

                this.SumButton.Label = Calculator.EMPTY_SUM ;
            }
		}
		
		private void ClearEqualsButton ( ) {

			this.EqualsButton.Object = null ;
			this.EqualsButton.Label = "=" ;
		}

		/// <summary>
		/// If an operation was just chosen, the shown value becomes the left operand and the
		/// display restarts at 0 before the key is added. A digit replaces a bare 0 or completes
		/// -0, so 0 then 5 gives 5 and -0 then 5 gives -5. The separator key after 0 keeps the 0 in
		/// front of it. Typing also closes an open operation popup.
		/// </summary>
		private void numberButton_OnClick ( IControl _sender ) {

			if ( this.EqualsButton.Object != null ) {

				// move the number to prevSum
				this.m_prevSum = this.Result ;
				this.Result = 0 ;

				this.ClearEqualsButton ( ) ;
			}

			LabelButton src = _sender as LabelButton ;

			// make sure only one dot is found ..
			if ( src.Label.Equals ( Calculator.s_dot ) ) {

				if ( this.SumButton.Label.IndexOf ( Calculator.s_dot ) > -1 )
					return ;

			} else {

				if ( this.SumButton.Label.Equals ( Calculator.EMPTY_SUM_NEGATIVE ) ) {

					this.SumButton.Label = "-" ;

				} else {

					// if zero then reset that shit
					if ( this.SumButton.Label.Equals ( Calculator.EMPTY_SUM ) )
						this.SumButton.Label = string.Empty ;
				}
			}
			this.SumButton.Label += src.Label ;

            if ( this.OperationSelect.Visible ) {

                this.OperationSelect.Hide ( ) ;
                this.EqualsButton.Selected = false ;
            }
        }

        /// <summary>
        /// The sum.
        /// </summary>
        public decimal Result {

            get {

                // Maps the -0 text to a zero with its sign bit set, so a later Sign operation
                // turns it back into plain 0.
                if ( this.SumButton.Label.Equals ( Calculator.EMPTY_SUM_NEGATIVE ) )
                    return decimal.Negate ( decimal.Zero ) ;

				return decimal.Parse ( this.SumButton.Label, Calculator.s_format ) ;
            }

            // Bits 24 to 30 of a decimal's flags word are always zero, so the top byte is non-zero
            // only when the sign bit is set. For decimal.Negate(0) the shift gives 0x80.
            set {

				// little tricky
				if ( value == decimal.Zero && (byte)( decimal.GetBits ( value )[3] >> 24 ) > 0 ) {

					// negative zero .. the sign is lost when formatting a decimal
					this.SumButton.Label = Calculator.EMPTY_SUM_NEGATIVE ;

					return ;
				}

				this.SumButton.Label = value.ToString ( "g", Calculator.s_format ) ;
            }
        }

		#endregion
		#region BaseControl Implemented

		public override void ControlOnPaint(System.Windows.Forms.PaintEventArgs e)
		{

		}

		public override void ControlOnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
		}

		public override void ControlOnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseLeave(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseEnter(System.Windows.Forms.MouseEventArgs e)
		{
		}

		/// <summary>
		/// A newly built delegate for the same method and target removes the one added in Init. By
		/// the time this runs, BaseControl.Dispose has already disposed the children.
		/// </summary>
		public override void ControlDispose() {

			// remove event handlers
			this.BackspaceButton.OnClick -= new OnControlEvent ( this.BackspaceButton_OnClick ) ;
			this.EqualsButton.OnClick -= new OnControlEvent ( this.EqualsButton_OnClick ) ;

			for ( int i = 0 ; i < this.NumberButtons.Length ; i ++ ) {

				this.NumberButtons[i].OnClick -= new OnControlEvent ( this.numberButton_OnClick ) ;
			}
		}

		public override void ControlSetConfig ( ControlConfig config ) {

		}
		#endregion
		#region helpers

		protected override IControl GetCapturingControl ( MouseEventArgs e ) {

			return this.DefaultGetCapturingControl ( e ) ;
		}

        #endregion
    }

	/// <summary>
	/// Wraps an operation so it can be a popup item and sit on EqualsButton.Object. ToString gives
	/// its symbol, and None or any unlisted value shows as =.
	/// </summary>
	public sealed class ArithmeticOperationObject {

		public ArithmeticOperation Operation = ArithmeticOperation.None ;

		public ArithmeticOperationObject ( ArithmeticOperation _operation ) {

			this.Operation = _operation ;
		}

		public override string ToString() {
			
			switch ( this.Operation ) {

				case ArithmeticOperation.Plus:

					return "+" ;

				case ArithmeticOperation.Minus:

					return "-" ;

				case ArithmeticOperation.Multiply:

					return "*" ;

				case ArithmeticOperation.Divide:

					return "/" ;

				case ArithmeticOperation.Sign:

					return "+/-" ;


				default:
					return "=" ;
			}
		}
	}
}
