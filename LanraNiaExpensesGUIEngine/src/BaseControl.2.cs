using System;
using System.Drawing;

namespace LanraNia.Expenses.GUIEngine
{
    /// <summary>
    /// Base class for all controls drawn by the engine.
    /// </summary>
    public abstract partial class BaseControl : GUIEngine.IControl
    {
        // border values
        /// <summary>
        /// Number of pixels of horizintal border to add
        /// </summary>
        public static int HORIZONTAL_BORDER = 2;
        /// <summary>
        /// Number of pixels of veritcal border to add
        /// </summary>
        public static int VERTICAL_BORDER = 2;
        // control this control is considering to be the active
        /// <summary>
        /// Control that is considering to be active...the last control the mouse was on
        /// </summary>
        public static IControl ActiveControl = null;

        #region private members
        /// <summary>
        /// ID of this control
        /// </summary>
        protected string m_ID;
        /// <summary>
        /// Underlying graphics object
        /// </summary>
        protected IGraphicsProvider m_provider;
        private IControlCollection m_childControls = new IControlCollection();

        private int m_X = 0;
        private int m_Y = 0;
        private int m_width = 0;
        private int m_height = 0;
        private Rectangle m_rectangle = new Rectangle(0,0,0,0);
        private Rectangle m_clientRectangle = new Rectangle(0,0,0,0);
        private bool m_visible = true;
        private IControl m_parent = null;
        private ContentAlignment m_contentAlignment = ContentAlignment.MiddleCenter;
        private Rectangle m_contentRectangle;
        private IDrawingControl m_drawing = null;
        private Direction m_direction = Direction.Normal;
        #endregion

        /// <summary>
        /// Creates the control
        /// </summary>
        /// <param name="_id">ID of this control</param>
        /// <param name="_provider">Underlying graphics object</param>
        protected BaseControl(string _id, IGraphicsProvider _provider)
        {
            m_ID = _id;
            m_provider = _provider;
        }

        /// <summary>
        /// Events that somewhere raises if the control is clicked
        /// </summary>
        public event OnControlEvent OnClick;
        /// <summary>
        /// Events that somewhere raises if the control is pushed
        /// </summary>
        public event OnControlEvent OnPushed;
        /// <summary>
        /// Events that somewhere raises if the control is lef
        /// </summary>
        public event OnControlEvent OnLeave;
        /// <summary>
        /// Called when control wishes to raise its OnClick event
        /// </summary>
        protected void RaiseClick()
        {
            // The null check skips raising the event when no handler is attached.
            if (OnClick != null)
                OnClick(this);
        }
        /// <summary>
        /// Called when control wished to raise its OnPushed event
        /// </summary>
        protected void RaisePushed()
        {
            if (OnPushed != null)
                OnPushed(this);
        }
        /// <summary>
        /// Called when control wishes to raise its OnLeave event
        /// </summary>
        protected void RaiseLeave()
        {
            if (OnLeave != null)
                OnLeave(this);
        }

        #region overridden functions
        /// <summary>
        /// Called to instruct the control to draw itself
        /// </summary>
        /// <param name="e">Graphics context to draw to</param>
        public abstract void ControlOnPaint(System.Windows.Forms.PaintEventArgs e);
        /// <summary>
        /// Called to instruct the control to draw its background
        /// </summary>
        /// <param name="e">Graphics context to draw to</param>
        public abstract void ControlOnPaintBackground(System.Windows.Forms.PaintEventArgs e);
        /// <summary>
        /// Called when the control should setup any necessary configuration
        /// </summary>
        public abstract void ControlSetConfig(ControlConfig config);
        /// <summary>
        /// Called when the mouse has been depressed over the control
        /// </summary>
        /// <param name="e">Event</param>
        public abstract void ControlOnMouseDown(System.Windows.Forms.MouseEventArgs e);
        /// <summary>
        /// Called when the mouse has been released over the control
        /// </summary>
        /// <param name="e">Event</param>
        public abstract void ControlOnMouseUp(System.Windows.Forms.MouseEventArgs e);
        /// <summary>
        /// Called when the mouse has left the control
        /// </summary>
        /// <param name="e">Event</param>
        public abstract void ControlOnMouseLeave(System.Windows.Forms.MouseEventArgs e);
        /// <summary>
        /// Called when the mouse has entered the control
        /// </summary>
        /// <param name="e">Event</param>
        public abstract void ControlOnMouseEnter(System.Windows.Forms.MouseEventArgs e);
        /// <summary>
        /// Called when some control is requesting that it be disposed
        /// </summary>
        public abstract void ControlDispose();
        #endregion

        #region IControl Members

		/// <summary>
		/// Children are disposed before this control's own ControlDispose, so the override runs
		/// after every child has released its resources.
		/// </summary>
		public void Dispose()
		{
            for (int x = 0; x < ChildControls.Count; x++)
                ChildControls[x].Dispose();
            ControlDispose();
		}

		public void SetConfig(ControlConfig _config)
		{
            m_X = _config.X;
            m_Y = _config.Y;
            m_width = _config.Width;
            m_height = _config.Height;
            m_contentAlignment = _config.ContentAlignment;
            m_direction = _config.Direction;
            // The fields are assigned first so that UpdateRectangle and then ControlSetConfig see
            // the new position, size, alignment and direction.
            UpdateRectangle();
            ControlSetConfig(_config);
		}

		public bool Visible
		{
			get
			{
				return m_visible;
			}
			set
			{
				// When a drawing control is attached, only it receives the new visibility.
				// Otherwise the value is pushed down to each child, which repeats this rule for
				// its own children.
				m_visible = value;
				if (m_drawing != null)
					m_drawing.Visible = value;
				else
					for (int x = 0; x < ChildControls.Count; x++)
						ChildControls[x].Visible = value;
			}
		}

		public IDrawingControl DrawingControl
		{
			get
			{
				return m_drawing;
			}
			set
			{
				m_drawing = value;
                // Assigning a drawing control also registers this control in that drawing
                // control's child list.
                m_drawing.ChildControls.Add(this);
            }
		}

		public IControl Parent
		{
			get
			{
				return m_parent;
			}
			set
			{
                // The control is removed from the old parent's list before being added to the new
                // one, so it is never listed under two parents. Assigning null only detaches it.
                if (m_parent != null)
                    m_parent.ChildControls.Remove(this);
				m_parent = value;
                if (m_parent != null)
                {
                    m_parent.ChildControls.Add(this);
                    UpdateRectangle();
                    // Overrides of ControlSetConfig must accept a null config, because reparenting
                    // calls it with null.
                    ControlSetConfig(null);
                }
			}
		}

		public ContentAlignment ContentAlignment
		{
			get
			{
				return m_contentAlignment;
			}
			set
			{
				m_contentAlignment = value;
			}
		}

		public Rectangle ContentRectangle
		{
			get
			{
				return m_contentRectangle;
			}
			set
			{
				m_contentRectangle = value;
			}
		}

		protected IControl DefaultGetCapturingControl(System.Windows.Forms.MouseEventArgs e)
		{
            // Children are tested in collection order, and the first visible one whose
            // ClientRectangle contains the point wins. Returns null when no child matches.
            for (int x = 0; x < ChildControls.Count; x++)
            {
                IControl c = ChildControls[x];
                if (c.ClientRectangle.Contains(e.X, e.Y) && c.Visible)
                    return c;
            }
            return null;
		}

		public void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
            // Invisible controls swallow paint and mouse input, so none of their children receive
            // it either.
            if (!Visible)
                return;
            ControlOnPaint(e);
		}

		public void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
            if (!Visible)
                return;
            ControlOnPaintBackground(e);
		}

		public Direction Direction
		{
			get
			{
				return m_direction;
			}
		}

		public void OnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
            if (!Visible)
                return;
            // Each nested OnMouseDown overwrites this, so after the call chain ActiveControl holds
            // the deepest visible control under the pointer.
            ActiveControl = this;

            IControl cc = GetCapturingControl(e);
            if (cc != null)
                 cc.OnMouseDown(e);
            // The child under the pointer handles the event before this control does.
            ControlOnMouseDown(e);
		}

		public void OnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
            if (!Visible)
                return;
            IControl cc = GetCapturingControl(e);
            if (cc != null)
                cc.OnMouseUp(e);
            ControlOnMouseUp(e);
            // Cleared only after this control's handler has run. A child's OnMouseUp has already
            // cleared it, though, so only the deepest control sees a non-null ActiveControl in
            // ControlOnMouseUp.
            ActiveControl = null;
        }

		public void OnMouseLeave(System.Windows.Forms.MouseEventArgs e)
		{
            if (!Visible)
                return;
            IControl cc = GetCapturingControl(e);
            if (cc != null)
                cc.OnMouseLeave(e);
            ControlOnMouseLeave(e);
            ActiveControl = null;
        }

		public void OnMouseEnter(System.Windows.Forms.MouseEventArgs e)
		{
            if (!Visible)
                return;
            ActiveControl = this;
            IControl cc = GetCapturingControl(e);
            if (cc != null)
                cc.OnMouseEnter(e);
            ControlOnMouseEnter(e);
        }

        protected abstract IControl GetCapturingControl(System.Windows.Forms.MouseEventArgs e);
        public void Invalidate()
        {
            // A drawing control takes precedence. Without one, the request climbs to the parent
            // only when PropagateInvalidate is set, and since it defaults to false the call
            // otherwise does nothing.
            if (m_drawing != null)
                m_drawing.Invalidate();
            else if (PropagateInvalidate && m_parent != null)
                    m_parent.Invalidate();
        }
        public bool PropagateInvalidate =false;

        public System.Drawing.Rectangle ControlRectangle
        {
            get
            {
                return m_rectangle;
            }
        }

        public System.Drawing.Rectangle ClientRectangle
        {
            get
            {
                return m_clientRectangle;
            }
        }

        public IControlCollection ChildControls
        {
            get
            {
                return m_childControls;
            }
        }

        public string ID
        {
            get
            {
                return m_ID;
            }
        }

        public int X
        {
            get
            {
                return m_X;
            }
        }

        public int Y
        {
            get
            {
                return m_Y;
            }
        }

        public int Width
        {
            get
            {
                return m_width;
            }
        }

        public int Height
        {
            get
            {
                return m_height;
            }
        }

		#endregion

        /// <summary>
        /// True if this controls parent is a drawing control (directly or indirectly).
        /// </summary>
        /// <returns>True if this controls parent is a drawing control (directly or indirectly).</returns>
        public bool ParentIsDrawingControl()
        {
            // This checks the parent's DrawingControl, not this control's own, then recurses up
            // the chain until a parent has one or the root is reached.
            if (m_parent == null)
                return false;
            if (m_parent.DrawingControl != null)
                return true;
            return m_parent.ParentIsDrawingControl();
        }
    }
}
