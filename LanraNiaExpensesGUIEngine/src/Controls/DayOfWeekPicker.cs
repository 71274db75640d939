/*
 * Shows seven sticky day buttons, starting at the shared DatePicker format's first day of week,
 * and lets the user pick exactly one day or any non-empty set. Each button carries its DayOfWeek
 * in Object. Clicks go to dayButtonClick, which enforces the mode, repaints and raises the
 * picker's own OnClick. Result reads and writes the selection as a DayOfWeek array. The buttons
 * must be assigned before Init or OneDay is used.
 */
using System;
using System.Collections ;
using System.Windows.Forms ;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	/// <summary>
	/// Picks one or more days of the week.
	/// </summary>
    public sealed class DayOfWeekPicker : BaseControl {

        #region fields

        /// <summary>
        /// Defaults to one-day mode, which Init reads to set AlwaysSelected on each button.
        /// </summary>
        private bool m_oneDay = true ;

        #endregion
        #region public fields

        public LabelButton[] DayButtons = new LabelButton[7] ;

        #endregion
        #region constructor

        public DayOfWeekPicker ( string _id, IGraphicsProvider _provider ) : base ( _id, _provider ) {
        }

        #endregion

        #region control handling

        public void Init ( ) {

            System.DayOfWeek day ;

            for ( int i = 0 ; i < this.DayButtons.Length ; i ++ ) {

                // Rotates from FirstDayOfWeek and wraps past 6: with Monday (1) first, i = 6 gives
                // 7 - 7 = 0, which is Sunday. AbbreviatedDayNames is indexed by that DayOfWeek
                // value, with Sunday at 0.
                day = (System.DayOfWeek)((int)DatePicker.s_format.FirstDayOfWeek + i < 7 ? (int)DatePicker.s_format.FirstDayOfWeek + i : (int)DatePicker.s_format.FirstDayOfWeek + i - 7);

                LabelButton control = this.DayButtons[i] ;

                control.Parent = this ;
                control.Sticky = true ;

                // only one can be selected..
				if ( this.OneDay ) {
				
					control.AlwaysSelected = true ;
				}

                control.Object = day ;
				control.Label = DatePicker.s_format.AbbreviatedDayNames[(int)day] ;

                control.OnLeave += new OnControlEvent ( this.Redraw ) ;
                control.OnPushed += new OnControlEvent ( this.Redraw ) ;
                control.OnClick += new OnControlEvent ( this.dayButtonClick ) ;
            }
        }

        /// <summary>
        /// In one-day mode the other buttons are cleared; otherwise the clicked button is restored
        /// if the click left none selected. RaiseClick then reports the picker, not the button, as
        /// sender.
        /// </summary>
        private void dayButtonClick ( IControl _sender ) {

			if ( this.OneDay ) {

				this.SetSelection ( _sender ) ;

			} else {
			
				this.EnsureOneSelected ( _sender ) ;
			}

            this.Invalidate ( ) ;
            this.RaiseClick ( ) ;
        }

		/// <summary>
		/// If the click cleared the only selected button, that button is selected again, so
		/// multi-day mode never ends with an empty set.
		/// </summary>
		private void EnsureOneSelected ( IControl _sender ) {

			for ( int i = 0 ; i < this.DayButtons.Length ; i ++ ) {

				if ( this.DayButtons[i].Selected ) {

					// someone is selected, do nothing
					return ;
				}
			}

			// else revive old selection
			((LabelButton)_sender).Selected = true ;
		}

		#endregion
        #region properties

        /// <summary>
        /// Lists selected days in button order, so the array starts from the first day of week
        /// rather than from Sunday.
        /// </summary>
        public DayOfWeek[] Result {

            get {

                ArrayList list = new ArrayList ( ) ;

                for ( int i = 0 ; i < this.DayButtons.Length ; i ++ ) {

                    if ( this.DayButtons[i].Selected ) {

                        list.Add ( (DayOfWeek)this.DayButtons[i].Object );
                    }
                }

                DayOfWeek[] ret = new DayOfWeek[list.Count] ;
                list.CopyTo ( ret ) ;

                return ret ;
            }

            // Take performance hit here; set the control states one by one..
            set {

                // Clears each button, then selects it if its day appears anywhere in value.
                // Duplicates are harmless, and an empty array deselects all, even in one-day mode.
                // A null array throws on value.Length.
                for ( int i = 0 ; i < this.DayButtons.Length ; i ++ ) {

                    // by default - turn all off
                    this.DayButtons[i].Selected = false ;


                    for ( int j = 0 ; j < value.Length ; j ++ ) {

                        // some of these equal the one in control..
                        if ( (System.DayOfWeek)this.DayButtons[i].Object == value[j] ) {

                            // turn on
                            this.DayButtons[i].Selected = true ;
                        }
                    }
                }

                this.Invalidate ( ) ;
            }
        }

        /// <summary>
        /// If dayofweek picker can select one day at a time.
        /// </summary>
        public bool OneDay {

            get {

                return this.m_oneDay ;
            }

            set {

                // Applies the mode to every button at once, so all seven entries must be assigned.
                // It does not clear selections already made in multi-day mode.
                this.m_oneDay = value ;

				for ( int i = 0 ; i < this.DayButtons.Length ; i ++ ) {
				
					this.DayButtons[i].AlwaysSelected = this.m_oneDay ;
				}
            }
        }

        #endregion
		#region BaseControl Implemented
        /// <summary>
        /// Paints all the day buttons
        /// </summary>
        /// <param name="e"></param>
        public override void ControlOnPaint(System.Windows.Forms.PaintEventArgs e) {

            // draw the buttons ...
            for ( int i = 0 ; i < this.ChildControls.Count ; i ++ ) {

                // Children paint in ChildControls order, which is the order Init set their
                // parents.
                this.ChildControls[i].OnPaint ( e ) ;
            }
        }

        public override void ControlOnPaintBackground(System.Windows.Forms.PaintEventArgs e) {
        }

        public override void ControlOnMouseDown(System.Windows.Forms.MouseEventArgs e) {
        }

        public override void ControlOnMouseUp(System.Windows.Forms.MouseEventArgs e) {
        }

        public override void ControlOnMouseLeave(System.Windows.Forms.MouseEventArgs e) {
        }

        public override void ControlOnMouseEnter(System.Windows.Forms.MouseEventArgs e) {
        }

        public override void ControlDispose ( ) {
        }

        public override void ControlSetConfig ( ControlConfig config ) {
        }

        protected override IControl GetCapturingControl(MouseEventArgs e) {

            return this.DefaultGetCapturingControl ( e ) ;
        }
        #endregion
        #region helpers
        /// <summary>
        /// Makes sure other labels go up when one is pressed ..
        /// </summary>
        /// <param name="_sender"></param>
        private void Redraw ( IControl _sender ) {

            this.Invalidate ( ) ;
        }

        private void SetSelection ( IControl _sender ) {

            for ( int i = 0 ; i < this.DayButtons.Length ; i ++ ) {

                // Compares references, so only the clicked button is skipped and it keeps the
                // state it set for itself.
                if ( (object)this.DayButtons[i] != (object)_sender ) {

                    this.DayButtons[i].Selected = false ;
                }
            }
        }
        #endregion
    }
}
