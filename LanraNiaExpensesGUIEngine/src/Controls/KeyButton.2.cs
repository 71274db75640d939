/*
 * Implements a multi-tap key that cycles through the characters of Label while it is held, then
 * commits after a pause. The first press raises OnNewKey. If the label has more than one
 * character, a 100 ms timer starts and advances the current key every fifth tick, raising
 * OnNextKey each time. Releasing the key moves it to NextKeyLast. From there, a further press
 * advances at once, and letting the timer run out returns the key to NewKey and raises Click. The
 * state controls which paint method is used, and ChangeState keeps the timer, the key index and
 * the redraw in step.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	public sealed class KeyButton : BaseControl
	{
		private State m_state = State.NewKey;
		private Rectangle m_labelRectangle = Rectangle.Empty;
		private string m_label = string.Empty;
		private byte m_keyIndex = 0x00;

		/// <summary>
		/// With the 100 ms interval, a threshold of 4 fires on the fifth tick, about 500 ms after
		/// the count starts.
		/// </summary>
		public static long StateThreshold = 4;

		private enum State
		{
			/// <summary>
			/// NewKey means idle at index 0. NextKey means held and cycling. NextKeyLast means
			/// released and waiting to commit.
			/// </summary>
			NewKey,
			NextKey,
			NextKeyLast
		}

		private long m_timerTicks;
		private Timer m_timer;

		public KeyButton(string _id, IGraphicsProvider _provider) : base(_id, _provider)
		{
			// Only System, System.Drawing and System.Windows.Forms are imported, so Timer is the
			// Windows Forms timer and its ticks run on the UI thread with the mouse handlers.
			m_timer = new Timer();
			m_timer.Interval = 100;
			m_timer.Tick += new EventHandler(OnTimerTick);
		}

		public char CurrentKey
		{
			// The label must be non-empty, or the indexer throws.
			get{ return Label[m_keyIndex]; }
		}
		public string Label
		{
			set
			{ 
				m_label = value; 
				m_labelRectangle = Rectangle.Empty;
				Invalidate();
			}
			get{ return m_label; }
		}

		// Helpers
		//--------------------------------------------
		private void RecalcLabelProperties(Graphics _graphics)
		{
			SizeF size = _graphics.MeasureString(Label, m_provider.GetStandardFont());
			m_labelRectangle = m_provider.GetAlignedContentRectangle(this.ContentAlignment, size, this.ContentRectangle);
		}

		// Control Interface Implementation
		//--------------------------------------------
		public override void ControlOnPaint(PaintEventArgs e)
		{
			switch(m_state)
			{
				case State.NewKey:
					this.PaintDefault(e);
					break;
				case State.NextKey:
				case State.NextKeyLast:
					this.PaintSelected(e);
					break;
			}
		}

		public override void ControlOnPaintBackground(PaintEventArgs e)
		{
		}

		// Drawing button states
		//--------------------------------------------
		private void PaintDefault(PaintEventArgs e)
		{
			m_provider.DrawRoundRectangle(this.ContentRectangle, e.Graphics, m_provider.GetAlternativeBrush());

			if(Label != null && Label != string.Empty)
			{
				if(m_labelRectangle == Rectangle.Empty) RecalcLabelProperties(e.Graphics);

				e.Graphics.DrawString(Label, m_provider.GetStandardFont(), m_provider.GetFontBrush(), m_labelRectangle);
			}
		}

		private void PaintSelected(PaintEventArgs e)
		{
			m_provider.DrawRoundRectangle(this.ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());

			if(Label != null && Label != string.Empty)
			{
				if(m_labelRectangle == Rectangle.Empty) RecalcLabelProperties(e.Graphics);

				e.Graphics.DrawString(Label, m_provider.GetStandardFont(), m_provider.GetSelectedFontBrush(), m_labelRectangle);
			}
		}

		public override void ControlOnMouseDown(MouseEventArgs e)
		{
			// A press while waiting to commit counts as another tap: it advances the key without
			// restarting the tick count.
			if(m_state == State.NextKeyLast)
			{
				AdvanceKey();

				RaiseNextKey();
			}else
			{
				RaiseNewKey();

				ChangeState(State.NextKey);
			}
		}

		public override void ControlOnMouseUp(MouseEventArgs e)
		{
			// With a single character there is nothing to cycle, so release returns to NewKey and
			// clicks at once.
			if(Label.Length > 1)
			{
				ChangeState(State.NextKeyLast);
			}else
			{
				ChangeState(State.NewKey);

				RaiseClick();
			}
		}

		public override void ControlOnMouseLeave(MouseEventArgs e)
		{
			// Leaving the key resets the index and stops the timer without raising Click.
			ChangeState(State.NewKey);

			RaiseLeave();
		}

		public override void ControlOnMouseEnter(MouseEventArgs e)
		{
		}

		public override void ControlDispose()
		{
			// The handler is removed before the timer is disposed.
			m_timer.Tick -= new EventHandler(OnTimerTick);
			m_timer.Dispose();
		}
		public override void ControlSetConfig(ControlConfig config)
		{
		}

		public event OnControlEvent OnNewKey;
		public event OnControlEvent OnNextKey;

		private void RaiseNewKey()
		{
			if(OnNewKey != null) OnNewKey(this);
		}

		private void RaiseNextKey()
		{
			if(OnNextKey != null) OnNextKey(this);
		}

		private void OnTimerTick(Object sender, EventArgs e)
		{
			if(m_state == State.NextKey)
			{
				// While the key is held, the count resets after each advance, so the key keeps
				// cycling every half second.
				if((++m_timerTicks) > StateThreshold)
				{
					m_timerTicks = 0;

					AdvanceKey();

					RaiseNextKey();
				}
			}else if(m_state == State.NextKeyLast)
			{
				// After release, the first time the count passes the threshold the key commits,
				// and NewKey stops the timer.
				if((++m_timerTicks) > StateThreshold)
				{
					ChangeState(State.NewKey);

					RaiseClick();
				}
			}
		}

		private void AdvanceKey()
		{
			// The index wraps around. For "abc" it goes 0, 1, 2, 0.
			if((++m_keyIndex) >= Label.Length) m_keyIndex = 0;
		}

		private void ChangeState(State _newState)
		{
			switch(_newState)
			{
				case State.NewKey:
					m_timer.Enabled = false;

					m_keyIndex = 0x00;

					break;
				case State.NextKey:
					if(Label.Length > 1)
					{
						m_timerTicks = 0;
						m_timer.Enabled = true;
					}
					break;
				case State.NextKeyLast:
					// The timer is already running when this state follows NextKey, so the count
					// is not reset. The commit delay is measured from the last advance, not from
					// the release.
					if(Label.Length > 1 && !m_timer.Enabled)
					{
						m_timerTicks = 0;
						m_timer.Enabled = true;
					}
					break;
			}

			m_state = _newState;

			Invalidate();
		}

		protected override IControl GetCapturingControl(MouseEventArgs e)
		{
			return null;
		}
	}
}
