using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	/// <summary>
	/// Provides a clickable text button whose drawing is delegated to an IRenderer, which defaults
	/// to NavButtonRenderer. The button has two states, Default and Pushed, and each paint call
	/// goes to the matching renderer method. Setting Object fills Label from the object's ToString,
	/// and Refresh reads it again. Every change to Label asks the renderer to recalculate and
	/// invalidates the control. In Sticky mode a release toggles Selected, or with AlwaysSelected
	/// forces it true, so the button stays Pushed. All mouse handling is ignored while the label is
	/// null or empty.
	/// </summary>
	public sealed class LabelButton:BaseControl, IBusinessControl
	{
		private enum State{ Default, Pushed } 

		private IRenderer	m_renderer = null;

		private object		m_object = null;
		private string		m_label = string.Empty;

		private bool		m_sticky = false;
		private bool		m_alwaysSelected = false;

		private State		m_state = State.Default;
		private bool		m_selected = false;

		public LabelButton( string _id, IGraphicsProvider _provider ):base(_id, _provider)
		{
		}

		public object Object
		{
			set
			{
				m_object = value;
				// A null object empties the label, which also disables mouse handling.
				if( value != null ) this.Label = m_object.ToString();
				else this.Label = string.Empty;
			}
			get
			{
				return m_object;
			}
		}

		public string Label
		{
			set
			{
				m_label = value;
				// The renderer is told to drop its cached layout, so the next paint measures the
				// new text.
				this.Renderer.Recalc();
				this.Invalidate();
			}
			get
			{
				return m_label;
			}
		}

		public IRenderer Renderer
		{
			get
			{
				// The default renderer is created on first use, which may happen from the Label
				// setter. A renderer assigned later replaces it.
				if( m_renderer == null ) m_renderer = new NavButtonRenderer( m_provider, this );
				return m_renderer;
			}
			set
			{
				m_renderer = value;
			}
		}

		public bool Selected
		{
			set
			{
				// Selected can only be changed in sticky mode; otherwise assignments are ignored.
				if( ! m_sticky ) return;

				m_selected = value;
				// A button with an empty label can never be selected.
				if( m_label == null || m_label == string.Empty ) m_selected = false;

				if( m_selected ) this.ChangeState( State.Pushed );
				else this.ChangeState( State.Default );
			}
			get
			{
				return m_selected;
			}
		}

		#region Control Interface Implementation
		// ---------------
		public override void ControlOnPaintBackground( PaintEventArgs e )
		{
			switch( m_state )
			{
				case State.Default:
					this.Renderer.PaintBackgroundDefault( e );
					break;

				case State.Pushed:
					this.Renderer.PaintBackgroundSelected( e );
					break;
			}
		}

		public bool Sticky
		{
			set { m_sticky = value; }
			get { return m_sticky; }
		}

		public bool AlwaysSelected
		{
			set { m_alwaysSelected = value; }
			get { return m_alwaysSelected; }
		}

		// ---------------
		public override void ControlOnPaint( PaintEventArgs e )
		{
			switch( this.m_state )
			{
				case State.Default:
					this.Renderer.PaintDefault( e );
					break;

				case State.Pushed:
					this.Renderer.PaintSelected( e );
					break;
			}
		}

		// ---------------
		public override void ControlOnMouseDown( MouseEventArgs e )
		{
			if( m_label == null || m_label == string.Empty ) return;

			// Pressing always shows the pushed look. For a non-sticky button, release restores the
			// default look.
			ChangeState( State.Pushed );

			RaisePushed();
		}

		private void ChangeState( State _newState )
		{
			if( _newState != m_state )
			{
				m_state = _newState;
				this.Invalidate();
			}
		}

		// ---------------
		public override void ControlOnMouseUp( MouseEventArgs e )
		{
			if( m_label == null || m_label == string.Empty ) return;

			// Example of a sticky button without AlwaysSelected: the first click leaves Selected
			// true and the state Pushed, and the second click sets it false and returns to
			// Default.
			if( this.m_sticky )
			{
				if( this.m_alwaysSelected ) this.Selected = true;
				else this.Selected = ! this.Selected;
			}
			else ChangeState( State.Default );

			RaiseClick();
		}

		// ---------------
		public override void ControlOnMouseLeave( MouseEventArgs e )
		{
			if( m_label == null || m_label == string.Empty ) return;

			// A pushed but unselected button returns to Default when the pointer leaves, and the
			// pushed look is not kept.
			if( ! Selected ) ChangeState( State.Default );

			RaiseLeave();
		}

		// ---------------
		public override void ControlOnMouseEnter( MouseEventArgs e )
		{
			if( m_label == null || m_label == string.Empty ) return;

			// Entering raises the Pushed event without changing the state or the drawing.
			RaisePushed();
		}

		// ---------------
		public override void ControlDispose()
		{
		}

		// ---------------
		public override void ControlSetConfig( ControlConfig config )
		{
		}

		// ---------------
		protected override IControl GetCapturingControl( MouseEventArgs e )
		{
			return null;
		}

		// ---------------
		#endregion

		#region BusinessControl Interface Implementation
		// ---------------
		public void Refresh()
		{
			// Reassigning Label redraws through the renderer's recalculation; with no object, the
			// control is only invalidated.
			if( m_object != null ) this.Label = m_object.ToString();
			else this.Invalidate();
		}
		// ---------------
		#endregion
	}
}
