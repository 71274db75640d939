/*
 * A scroll arrow button that repeats while it is held down. Mouse down raises a small change at
 * once and starts a 100 ms timer. Each tick in the pushed state raises another small change, and
 * after StateThreshold ticks the button switches to a long-pushed state where each tick raises a
 * big change instead. Mouse up or leaving the button stops the timer and returns to the default
 * look. The fill colour follows the state, and a triangle computed in ControlSetConfig points in
 * the button's Direction.
 */
namespace LanraNia.Expenses.GUIEngine.Controls
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	public sealed class ScrollButton : BaseControl
	{
        #region Protected members

        /// <summary>
        /// Ticks counted since entering Pushed; ChangeState(Pushed) resets the count to zero.
        /// </summary>
        long m_timerTicks;
        Timer m_timer;

        private event OnControlEvent m_smallChange;
        private event OnControlEvent m_bigChange;

        #endregion

        #region Enum State

        enum State
        {
			Default,
			Pushed,
            LongPushed
        }

        #endregion

        #region Private Fields

        State m_state = State.Default;

        Point[] m_pointer = new Point[3];                

        #endregion

        #region Static members

        /// <summary>
        /// Shared by every ScrollButton and writable at runtime. The tick test is strictly greater,
        /// so with 5 and a 100 ms interval the sixth tick, about 600 ms after the press, turns on
        /// long-push.
        /// </summary>
        public static long StateThreshold = 5;

        #endregion

        #region Constructors
        
        public ScrollButton(string _id, IGraphicsProvider _provider) : base(_id, _provider)
        {
            m_timer = new Timer();
            m_timer.Interval = 100;
            m_timer.Tick += new EventHandler(OnTimerTick); 
        }

        #endregion

        #region IControl members        

        public override void ControlOnPaint(PaintEventArgs e)
        {            
			switch (m_state)
            {
				case State.Default:
					{
                        m_provider.DrawRoundRectangle(ContentRectangle, e.Graphics, m_provider.GetAlternativeBrush());
					}
					break;

				case State.Pushed:
					{                        
                        m_provider.DrawRoundRectangle(ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());
					}
					break;

				case State.LongPushed:
					{
                        m_provider.DrawRoundRectangle(ContentRectangle, e.Graphics, m_provider.GetLongSelectedBrush());
					}
					break;
			}

            // The arrow is filled with the background brush after the state fill, so it appears
            // cut out of the fill.
            e.Graphics.FillPolygon(m_provider.GetBackgroundBrush(), m_pointer); 
		}

        public override void ControlOnPaintBackground(PaintEventArgs e)
		{
		}

		public override void ControlOnMouseDown(MouseEventArgs e)
		{
            // The first small change fires on the press itself, before the timer's first tick.
            RaiseSmallChange();
			ChangeState(State.Pushed);
		}

		public override void ControlOnMouseUp(MouseEventArgs e)
		{
			// Returning to Default disables the timer, which ends any repeating that started on
			// mouse down.
			ChangeState(State.Default);
            RaiseLeave();
		}

		public override void ControlOnMouseLeave(MouseEventArgs e)
		{
			ChangeState(State.Default);
            RaiseLeave();
		}

		public override void ControlOnMouseEnter(MouseEventArgs e)
		{
		}

		/// <summary>
		/// The arrow points in the button's direction, in the middle of its content.
		/// </summary>
		public override void ControlSetConfig(ControlConfig config)
		{
			Rectangle r = ContentRectangle;
			int cx = r.X + r.Width / 2;
			int cy = r.Y + r.Height / 2;
			// Example: a 40 by 20 content area at (0,0) gives cx 20, cy 10 and d 5, and for Up the
			// points (15,12), (25,12) and (20,8). The triangle is 10 pixels wide and, through
			// integer halving of d, 4 pixels tall. The config argument is not read; the points
			// come from ContentRectangle at the time of the call. A Direction outside the four
			// cases keeps the previous points.
			int d = Math.Min(r.Width, r.Height) / 4;
			switch (Direction)
			{
				case Direction.Up:
					m_pointer = new Point[] { new Point(cx - d, cy + d / 2), new Point(cx + d, cy + d / 2), new Point(cx, cy - d / 2) };
					break;
				case Direction.Down:
					m_pointer = new Point[] { new Point(cx - d, cy - d / 2), new Point(cx + d, cy - d / 2), new Point(cx, cy + d / 2) };
					break;
				case Direction.Left:
					m_pointer = new Point[] { new Point(cx + d / 2, cy - d), new Point(cx + d / 2, cy + d), new Point(cx - d / 2, cy) };
					break;
				case Direction.Right:
					m_pointer = new Point[] { new Point(cx - d / 2, cy - d), new Point(cx - d / 2, cy + d), new Point(cx + d / 2, cy) };
					break;
			}
		}

		public override void ControlDispose()
		{
            // The tick handler is detached and the timer is released, which also stops it.
            m_timer.Tick -= new EventHandler(OnTimerTick);
            m_timer.Dispose();            
		}

        public event OnControlEvent OnSmallChange
        {
            // Synchronized accessors lock while handlers subscribe and unsubscribe. The events are
            // raised from mouse handlers and from ticks of this Windows Forms timer.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_smallChange += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_smallChange -= value;
            }
        }

        public event OnControlEvent OnBigChange
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                m_bigChange += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                m_bigChange -= value;
            }
        }

        private void RaiseSmallChange()
        {
            if (m_smallChange != null)
            {
                m_smallChange(this);
            }
        }

        private void RaiseBigChange()
        {
            if (m_bigChange != null)
            {
                m_bigChange(this);
            }
        }
        
        #endregion

        #region Private members

		private void OnTimerTick(object sender, EventArgs e)
		{
            // In LongPushed only big changes fire and the counter stops. The timer keeps running
            // because ChangeState leaves it alone for LongPushed.
            if (m_state == State.LongPushed)
            {
                RaiseBigChange();
            }
            else if (m_state == State.Pushed)
            {
                RaiseSmallChange();
                m_timerTicks++;
                if (m_timerTicks > StateThreshold)
                {
                    ChangeState(State.LongPushed);
                }
            }
		}

        private void ChangeState(State _newState)
        {
            switch (_newState)
            {
                case State.Default:
                    {
                        m_timer.Enabled = false;
                    }
                    break;
                case State.Pushed:
                    {
                        m_timerTicks = 0;
                        m_timer.Enabled = true;
                    }
                    break;
                case State.LongPushed:
			        break;
            }
            // The state is stored after the timer is set up, and Invalidate repaints the button
            // with the new fill.
            m_state = _newState;
            Invalidate();
        }

        protected override IControl GetCapturingControl(MouseEventArgs e)
        {
            return null;
        }

        #endregion
    }
}
