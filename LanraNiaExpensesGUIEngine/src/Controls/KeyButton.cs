using System;
using System.Drawing;
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	/// <summary>
	/// Multi-tap key. Label lists the characters a press cycles through, and CurrentKey is the one
	/// currently chosen.
	/// </summary>
	public sealed class KeyButton : BaseControl
	{

		/// <summary>
		/// This member specifies the period of time after which an automatic state transition is performed.
		/// The value is in 0.1s units.
		/// The default value is 4.
		/// </summary>
		public static long StateThreshold = 4;

		/// <summary>
		/// NewKey is idle. NextKey means the finger is down and the timer cycles. NextKeyLast means
		/// the finger is up and a quick further tap still cycles instead of adding a character.
		/// </summary>
		private enum State
		{
			NewKey, NextKey, NextKeyLast
		}

		private State m_state = State.NewKey;

		private Rectangle m_labelRectangle = Rectangle.Empty;

		private string m_label = String.Empty;

		private long m_timerTicks = 0;
		private Timer m_timer;

		private byte m_keyIndex = 0;

		public KeyButton(string _id, IGraphicsProvider _provider) : base(_id, _provider)
		{
			m_timer = new Timer();
			// 100 ms matches the 0.1 s unit of StateThreshold. A transition fires when the count
			// exceeds it, so the default 4 acts on the fifth tick, about 0.5 s.
			m_timer.Interval = 100;
			m_timer.Tick += new EventHandler(OnTimerTick);
		}

		public char CurrentKey
		{
			get
			{
				// Label must be non-empty when this is read.
				return Label[m_keyIndex];
			}
		}

		public string Label
		{
			get
			{
				return m_label;
			}
			set
			{
				m_label = value;
				m_labelRectangle = Rectangle.Empty;
				Invalidate();
			}
		}

		/// <summary>
		/// A method to recalculate label rectangle
		/// This method is being called by Paint* methods 
		/// Don't have to be public
		/// </summary>
		private void RecalcLabelProperties(Graphics _graphics)
		{
			SizeF labelSize = _graphics.MeasureString(Label, m_provider.GetStandardFont());
			m_labelRectangle = m_provider.GetAlignedContentRectangle(
				ContentAlignment, labelSize, ContentRectangle);
		}

		/// <summary>
		/// Which painter has to be and respectively is getting called
		/// depends on State attribute 
		/// </summary>
		public override void ControlOnPaint(PaintEventArgs e)
		{
			switch (m_state)
			{
				case State.NewKey:
					PaintDefault(e);
					break;
				case State.NextKey:
				case State.NextKeyLast:
					PaintSelected(e);
					break;
			}
		}

		/// <summary>
		/// The background is properly filled with standard parent paint method
		/// </summary>
		public override void ControlOnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// The button renders itself depending on given state mode
		/// </summary>
		private void PaintDefault(PaintEventArgs e)
		{
			m_provider.DrawRoundRectangle(ContentRectangle, e.Graphics, m_provider.GetAlternativeBrush());
			if (Label != null && Label != String.Empty)
			{
				if (m_labelRectangle == Rectangle.Empty)
				{
					RecalcLabelProperties(e.Graphics);
				}
				e.Graphics.DrawString(Label, m_provider.GetStandardFont(), 
					m_provider.GetFontBrush(), m_labelRectangle);
			}
		}

		/// <summary>
		/// The button renders itself depending on given state mode
		/// </summary>
		private void PaintSelected(PaintEventArgs e)
		{
			m_provider.DrawRoundRectangle(ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());
			if (Label != null && Label != String.Empty)
			{
				if (m_labelRectangle == Rectangle.Empty)
				{
					RecalcLabelProperties(e.Graphics);
				}
				e.Graphics.DrawString(Label, m_provider.GetStandardFont(), 
					m_provider.GetSelectedFontBrush(), m_labelRectangle);
			}
		}

		/// <summary>
		/// Mouse down handler with respect to long tapping.
		/// Pushed state is changed by both Mouse down and mouse up 
		/// </summary>
		public override void ControlOnMouseDown(MouseEventArgs e)
		{
			// A tap inside the window after release moves to the next character and replaces the
			// last one instead of adding a new one.
			if(m_state == State.NextKeyLast)
			{
				AdvanceKey();
				RaiseNextKey();
			}
			else
			{
				RaiseNewKey();
				ChangeState(State.NextKey);
			}
		}

		/// <summary>
		/// Mouse up handler with respect to long tapping.
		/// Pushed state is changed by both Mouse down and mouse up 
		/// </summary>
		public override void ControlOnMouseUp(MouseEventArgs e)
		{
			// A single-character key commits at once. Longer keys wait for the timer to commit.
			if(Label.Length > 1)
			{
				ChangeState(State.NextKeyLast);
			}
			else
			{
				ChangeState(State.NewKey);
				RaiseClick();
			}
		}

		/// <summary>
		/// Handler for situation:   push down was done inside but the finger is moving out of the button
		/// Has to proceed as mouse up but without notifying OnClick processors  
		/// </summary>
		public override void ControlOnMouseLeave(MouseEventArgs e)
		{
			// Resets without Click. Keyboard answers Leave by deleting the character added on
			// press.
			ChangeState(State.NewKey);
			RaiseLeave();
		}

		public override void ControlOnMouseEnter(MouseEventArgs e)
		{
			//nothing going on by entering the control with stylus/mouse 
		}

		/// <summary>
		/// The timer has to be being disabled while disposing for avoiding errorneous cycling  
		/// </summary>
		public override void ControlDispose()
		{
			// Unhooking before Dispose keeps a pending tick from reaching a disposed control.
			m_timer.Tick -= OnTimerTick;
			m_timer.Dispose();
		}

		public override void ControlSetConfig(ControlConfig config)
		{
		}

		public event OnControlEvent OnNewKey; 

		public event OnControlEvent OnNextKey; 

		/// <summary>
		/// Fires the new key event
		/// </summary>
		private void RaiseNewKey()
		{
			if(OnNewKey != null)
			{
				OnNewKey(this);
			}
		}

		/// <summary>
		/// Fires the next key event
		/// </summary>
		private void RaiseNextKey()
		{
			if(OnNextKey != null)
			{
				OnNextKey(this);
			}
		}


		private void OnTimerTick(object sender, EventArgs e)
		{
			if (m_state == State.NextKey)
			{
				// While held, each period advances and restarts the count, so "abc" cycles a, b,
				// c, a.
				if (++m_timerTicks > StateThreshold)
				{
					m_timerTicks = 0;
					AdvanceKey();
					RaiseNextKey();
				}
			}
			else if (m_state == State.NextKeyLast)
			{
				// No tap within the period after release: the key goes idle and raises Click to
				// commit.
				if (++m_timerTicks > StateThreshold)
				{
					ChangeState(State.NewKey);
					RaiseClick();
				}
			}
		}

		private void AdvanceKey()
		{
			// Wraps to the first character; the byte index limits labels to 255 characters.
			if (++m_keyIndex >= Label.Length)
				m_keyIndex = 0;
		}

		private void ChangeState(State _newState)
		{
			// NewKey stops the timer and resets the index so the next press starts at the first
			// character. NextKeyLast keeps a running timer's count.
			switch (_newState)
			{
				case State.NewKey:
					m_timer.Enabled = false;
					m_keyIndex = 0;
					break;
				case State.NextKey:
					if (Label.Length > 1)
					{
						m_timerTicks = 0;
						m_timer.Enabled = true;
					}
					break;
				case State.NextKeyLast:
					if (Label.Length > 1 && !m_timer.Enabled)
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
