/*
 * Hosts drawing controls inside one Windows Forms control. Each paint clears an offscreen bitmap,
 * lets every child draw into it in collection order and copies the bitmap to the screen in one
 * step. Mouse down and up go to the first visible child whose ClientRectangle contains the point.
 * Mouse moves send a leave to the static BaseControl.ActiveControl once the pointer is outside its
 * rectangle. Init must run before painting, since it sets the bounds and gets the buffer, either
 * owned here or taken from the provider.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// Basic drawing control that can hold other drawing control. 
	/// It redirects to those controls mouse commands and normalizes mouse coordinates so it seems that those
	/// child controls used absolute coordinates.
	/// This drawing control handles buffering for graphics automatically.
	/// </summary>
	public sealed class DrawingControl : System.Windows.Forms.Control, IDrawingControl
	{
		#region Instance constructors
		public DrawingControl(IGraphicsProvider _provider, DoubleBufferingMode _mode)
		{
			m_provider = _provider;
			m_bufferMode = _mode;
		}
		#endregion

		#region Overriden instance methods
		protected override void OnPaint(PaintEventArgs _e)
		{
			// The buffer keeps the last frame, so it is cleared with the background color before
			// children draw.
			m_graphics.Clear(m_provider.BackgroundColor);

			// Children receive the buffer's Graphics, so their drawing reaches the screen only
			// through the DrawImage below.
			PaintEventArgs e = new PaintEventArgs(m_graphics, this.ClientRectangle);
			
			for(int index = 0; index < this.ChildControls.Count; index++)
			{
				this.ChildControls[index].OnPaint(e);
			}

			_e.Graphics.DrawImage(m_buffer, 0, 0);
		}

		/// <summary>
		/// Left empty because OnPaint covers the whole area with the buffer, and erasing first
		/// would only be painted over.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			IControl control = this.GetCapturingControl(e);
			if(control != null)
			{
				control.OnMouseDown(e);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			IControl control = this.GetCapturingControl(e);
			if(control != null)
			{
				control.OnMouseUp(e);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if(BaseControl.ActiveControl != null)
			{
				// Adds this control's Left and Top to the point, turning it into the parent's
				// coordinates used by ControlRectangle.
				if(!BaseControl.ActiveControl.ControlRectangle.Contains(this.Left + e.X, this.Top + e.Y))
				{
					BaseControl.ActiveControl.OnMouseLeave(e);
				}
			}
		}
		#endregion
		
		#region Private instance methods
		private IControl GetCapturingControl(MouseEventArgs e)
		{
			// handle child controls
			for(int index = 0; index < this.ChildControls.Count; index++)
			{
				IControl control = this.ChildControls[index];
				// Children are tested in collection order, so when rectangles overlap the earliest
				// visible one receives the event.
				if(control.ClientRectangle.Contains(e.X, e.Y) && control.Visible == true) return control;
			}
			return null;
		}
		#endregion
		
		#region Interface IDrawingControl
		/// <summary>Initializes this control</summary>
		public void Init(System.Drawing.Rectangle _bounds)
		{
			base.BackColor = m_provider.BackgroundColor;
			base.Bounds = _bounds;

			// Private mode gives this control its own bitmap sized to the bounds. Otherwise the
			// provider supplies the bitmap and Graphics, and this control does not dispose them.
			if(m_bufferMode == DoubleBufferingMode.Private)
			{
				m_buffer = new Bitmap(base.Width, base.Height);
				m_graphics = Graphics.FromImage(m_buffer);
			}
			else
			{
				m_provider.GetBuffer(base.Width, base.Height, out this.m_buffer, out this.m_graphics);
			}
		}

		public System.Windows.Forms.Control WindowsControl
		{
			get { return this; }
		}

		public IControlCollection ChildControls
		{
			get { return m_childControls; }
		}

		#endregion
		#region Member variables
		private IControlCollection m_childControls = new IControlCollection();
		private DoubleBufferingMode m_bufferMode;
		private IGraphicsProvider m_provider;
		private Bitmap m_buffer;
		private System.Drawing.Graphics m_graphics;
		#endregion

		protected override void Dispose( bool disposing )
		{
			// Only a privately created buffer is released here; a provider buffer may be used by
			// other controls.
			if(m_bufferMode == DoubleBufferingMode.Private)
			{
				this.m_graphics.Dispose();
				this.m_buffer.Dispose();
			}

			base.Dispose( disposing );
		}

		#region Interface IDrawingControl

		void IDrawingControl.Invalidate()
		{
			base.Invalidate();
		}

		bool IDrawingControl.Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				base.Visible = value;
			}
		}

		/// <summary>
		/// Runs the Control disposal path, which reaches the override above.
		/// </summary>
		void IDrawingControl.Dispose()
		{
			base.Dispose();
		}

		#endregion
	}
}
