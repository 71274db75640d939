using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	/// <summary>
	/// Selectable labelled button. Object's ToString supplies the label, and Renderer does all
	/// painting.
	/// </summary>
	public sealed class LabelButton : BaseControl, IBusinessControl
	{
		private enum State
		{
			Default, Pushed
		}

		private IRenderer m_renderer;

		private object m_object;
		private string m_label = string.Empty;
		private bool m_sticky = false;
		private bool m_alwaysSelected = false;
		private State m_state = State.Default;
		private bool m_selected = false;

		public LabelButton(string _id, IGraphicsProvider _provider) : base(_id, _provider)
		{
		}

		public object Object
		{
			get
			{
				return m_object;
			}
			set
			{
				m_object = value;
				if (value != null)
				{
					// A null Object gives an empty label, which makes the button ignore input.
					Label = m_object.ToString();
				}
				else
				{
					Label = string.Empty;
				}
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
				// Drops the renderer's cached label rectangle so the next paint re-measures.
				Renderer.Recalc();
				Invalidate();
			}
		}

		public IRenderer Renderer
		{
			get
			{
				// Created lazily, so setting Label before assigning a Renderer creates a
				// NavButtonRenderer first.
				if (m_renderer == null)
				{
					m_renderer = new NavButtonRenderer(m_provider, this);
				}
				return m_renderer;
			}
			set
			{
				m_renderer = value;
			}
		}
		
		public bool Selected
		{
			get
			{
				return m_selected;
			}
			set
			{
				// Writes are ignored unless Sticky is set first. An empty label always forces
				// false.
				if (!m_sticky)
				{
					return;
				}
				m_selected = value;
				if (m_label == null || m_label == string.Empty)
				{
					m_selected = false;
				}
				if (m_selected)
				{
					ChangeState(State.Pushed);
				}
				else
				{
					ChangeState(State.Default);
				}
			}
		}

		/// <summary>
		/// The background is properly filled with standard parent paint method
		/// </summary>
		public override void ControlOnPaintBackground(PaintEventArgs e)
		{
			switch (m_state)
			{
				case State.Default:
					Renderer.PaintBackgroundDefault(e);
					break;
				case State.Pushed:
					Renderer.PaintBackgroundSelected(e);
					break;
			}
		}

		public bool Sticky
		{
			get
			{
				return m_sticky;
			}
			set
			{
				m_sticky = value;
			}
		}

		public bool AlwaysSelected
		{
			get
			{
				return m_alwaysSelected;
			}
			set
			{
				m_alwaysSelected = value;
			}
		}

		/// <summary>
		/// Which painter has to be and respectively is getting called
		/// depends on State/Selected attributes 
		/// </summary>
		public override void ControlOnPaint(PaintEventArgs e)
		{
			switch(m_state)
			{
				case State.Default:
					Renderer.PaintDefault(e);
					break;
				case State.Pushed:
					Renderer.PaintSelected(e);
					break;
			}
		}

		/// <summary>
		/// Mouse down handler with respect to long tapping.
		/// Pushed state is changed by both Mouse down and mouse up 
		/// </summary>
		public override void ControlOnMouseDown(MouseEventArgs e)
		{
			// With an empty label, every mouse event is ignored.
			if (m_label == null || m_label == string.Empty)
			{
				return;
			}
			ChangeState(State.Pushed);
			RaisePushed();
		}

		private void ChangeState(State _newState)
		{
			// Repaints only on a real state change.
			if (_newState != m_state)
			{
				m_state = _newState;
				Invalidate();
			}
		}

		/// <summary>
		/// Mouse up handler with respect to long tapping.
		/// Pushed state is changed by both Mouse down and mouse up 
		/// </summary>
		public override void ControlOnMouseUp(MouseEventArgs e)
		{
			if (m_label == null || m_label == string.Empty)
			{
				return;
			}

			// Sticky buttons toggle on release; with AlwaysSelected, a tap only ever selects.
			// Click fires after Selected is updated.
			if (m_sticky)
			{
				if(m_alwaysSelected)
				{
					Selected = true;
				}
				else
				{
					Selected = !Selected;
				}
			}
			else
			{
				ChangeState(State.Default);
			}
			RaiseClick();
		}

		/// <summary>
		/// Handler for situation:   push down was done inside but the finger is moving out of the button
		/// Has to proceed as mouse up but without notifying OnClick processors  
		/// </summary>
		public override void ControlOnMouseLeave(MouseEventArgs e)
		{
			if (m_label == null || m_label == string.Empty)
			{
				return;
			}
			// A selected button keeps its pushed look when the finger leaves.
			if (!Selected)
			{
				ChangeState(State.Default);
			}
			RaiseLeave();
		}

		public override void ControlOnMouseEnter(MouseEventArgs e)
		{
			if (m_label == null || m_label == string.Empty)
			{
				return;
			}
			RaisePushed();
		}

		public override void ControlDispose()
		{
		}

		public override void ControlSetConfig(ControlConfig config)
		{
		}

		protected override IControl GetCapturingControl(MouseEventArgs e)
		{
			return null;
		}

		#region Implementation of IBusinessControl
		/// <summary>
		/// Re-reads ToString so the label follows changes to the object.
		/// </summary>
		public void Refresh()
		{
			if(m_object != null)
			{
				Label = m_object.ToString();
			}
			else
			{
				Invalidate();
			}
		}
		#endregion
	}
}
