using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	/// <summary>
	/// A button that listens to both touch down, touch move and long touch down.
	/// This button can be used to give "scroll" functionality.
	/// </summary>
	public sealed class ScrollButton : BaseControl
	{		
		#region State enumeration
		private enum State
		{
			Default,
			Pushed,
			LongPushed
		}
		#endregion
		
		#region Public static members
		/// <summary>Size of timer threshold for changing button from pushed to long pushed</summary>
		public static long StateThreshold = 5;
		#endregion
		
		#region Public instance constructors
		public ScrollButton(string _id, IGraphicsProvider _provider) : base(_id, _provider)
		{
			// create timer to track the long down time
			m_timer = new System.Windows.Forms.Timer();
			// The timer interval sets both the repeat rate of the change events and the unit of
			// StateThreshold.
			m_timer.Interval = 100;
			m_timer.Tick += new EventHandler(this.OnTimerTick);
		}
		#endregion

		#region Interface IControl
		public override void ControlOnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			switch(m_state)
			{
				case State.Default:
					m_provider.DrawRoundRectangle(ContentRectangle, e.Graphics, m_provider.GetAlternativeBrush()); 
					break;
				case State.Pushed:
					m_provider.DrawRoundRectangle(ContentRectangle, e.Graphics, m_provider.GetSelectedBrush()); 
					break;
				case State.LongPushed:
					m_provider.DrawRoundRectangle(ContentRectangle, e.Graphics, m_provider.GetLongSelectedBrush()); 
					break;
			}

			// The arrow polygon is drawn over the background, in the background colour.
			e.Graphics.FillPolygon(m_provider.GetBackgroundBrush(), m_pointer);
		}

		public override void ControlOnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
		}

		public override void ControlOnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
			// The first small change fires at once on touch; the following ones come from the
			// timer.
			RaiseSmallChange();
			ChangeState(State.Pushed);
		}

		public override void ControlOnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
			ChangeState(State.Default);
			// RaiseLeave lets the owner repaint after the pushed look is removed.
			RaiseLeave();
		}

		public override void ControlOnMouseLeave(System.Windows.Forms.MouseEventArgs e)
		{
			ChangeState(State.Default);
			RaiseLeave();
		}

		public override void ControlOnMouseEnter(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlDispose()
		{
			m_timer.Tick -= new EventHandler(this.OnTimerTick);
			m_timer.Dispose();
		}
		#endregion

		#region Public Instance Events

		/// <summary>
		/// Event raised when this button is pushed.
		/// </summary>
		public event OnControlEvent OnSmallChange;

		/// <summary>
		/// Event raised when the button is held down for a period.
		/// </summary>
		public event OnControlEvent OnBigChange;

		#endregion

		#region Private Instance Members
		private void RaiseSmallChange()
		{
			if(OnSmallChange!=null) OnSmallChange(this);
		}

		/// <summary>
		/// Raises the big change event.
		/// </summary>
		private void RaiseBigChange()
		{
			if(OnBigChange!=null) OnBigChange(this);
		}

		/// <summary>
		/// Handles the automatic "Dispatching" of long press events.
		/// </summary>
		private void OnTimerTick(object sender, System.EventArgs e)
		{	
			if(this.m_state == State.LongPushed)
			{
				this.RaiseBigChange();
			}
			else if(this.m_state == State.Pushed)
			{
				this.RaiseSmallChange();

				// The tick counter only counts in the Pushed state. After the switch, each tick
				// raises a big change instead, so scrolling speeds up while the button is held.
				if(++this.m_timerTicks > StateThreshold)
				{
					ChangeState(State.LongPushed);
				}
			}
		}

		/// <summary>
		/// Changes the button's state.
		/// </summary>
		/// <param name="_newState">New button's state.</param>
		private void ChangeState(State _newState)
		{
			switch(_newState)
			{
				case State.Default:
					// Stopping the timer ends all repeat events. A tick that is already queued
					// finds the Default state and does nothing.
					m_timer.Enabled = false;
					break;
				case State.Pushed:
					// The counter is reset so that each new push waits the full threshold before
					// speeding up.
					m_timerTicks = 0;
					m_timer.Enabled = true;
					break;
				case State.LongPushed:
					break;
			}
			
			m_state = _newState;
			Invalidate();
		}
		#endregion

		#region Member variables
		private State m_state = State.Default;
		private long m_timerTicks;
		System.Windows.Forms.Timer m_timer;
		System.Drawing.Point[] m_pointer = new System.Drawing.Point[3];
		#endregion

		#region Interface IControl

		protected override IControl GetCapturingControl(System.Windows.Forms.MouseEventArgs e)
		{
			return null;
		}

		#endregion
 	}
}
