using System;
using System.Drawing;
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine
{
    /// <summary>
    /// The internal implementation of the double buffering mode.
    /// </summary>
    public sealed class DrawingControl : Control, IDrawingControl
    {
        #region Member fields

        /// <summary>
        /// View buffering mode
        /// </summary>
        private DoubleBufferingMode m_bufferMode;

        /// <summary>
        /// Graphics provider.
        /// </summary>
        private IGraphicsProvider m_provider;

        /// <summary>
        /// The bitmap buffer
        /// </summary>
        private Bitmap m_buffer;

        /// <summary>
        /// Graphics controller.
        /// </summary>
        private Graphics m_graphics;

        /// <summary>
        /// Child control collection.
        /// </summary>
        private IControlCollection m_childControls = new IControlCollection();
        #endregion

        #region Construction

        /// <summary>
        /// The only constructor of the DrawingControl
        /// </summary>
        /// <param name="_provider">Graphics provider.</param>
        /// <param name="_mode">Double buffering mode.</param>
        public DrawingControl(IGraphicsProvider _provider, DoubleBufferingMode _mode)
        {
            // No buffer exists until Init, and painting before Init fails.
            m_provider = _provider;
            m_bufferMode = _mode;
        }
        #endregion

        #region Paint

        /// <summary>
        /// The OnPaint event handler.
        /// </summary>
        /// <param name="_e"></param>
        protected override void OnPaint(PaintEventArgs _e)
        {
            //First, clear the buffer.
            m_graphics.Clear(m_provider.BackgroundColor);

            //Then issue OnPaint events to all the child controls.
            PaintEventArgs evnt = new PaintEventArgs(m_graphics, ClientRectangle);
            // All children paint into the off-screen buffer in collection order, so later children
            // draw over earlier ones. The buffer is then copied to the screen in one step, which
            // is why the background is never erased separately.
            for (int i = 0; i < ChildControls.Count; i++)
            {
                ChildControls[i].OnPaint(evnt);
            }
            //Draw the buffer on the screen
            _e.Graphics.DrawImage(m_buffer, 0, 0);
        }

        /// <summary>
        /// The OnPaintBackground event handler.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
        #endregion

        #region Mouse support

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Mouse down and up go to the first visible child that contains the point. Points that
            // hit no child are dropped.
            IControl control = GetCapturingControl(e);
            if (control != null)
            {
                control.OnMouseDown(e);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            IControl control = GetCapturingControl(e);
            if (control != null)
            {
                control.OnMouseUp(e);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // e.X and e.Y are relative to this control. Adding Left and Top converts them to the
            // space ControlRectangle is compared in. The leave event is only raised from mouse
            // moves.
            if ((BaseControl.ActiveControl != null) &&
                !BaseControl.ActiveControl.ControlRectangle.Contains(Left + e.X, Top + e.Y))
            {
                BaseControl.ActiveControl.OnMouseLeave(e);
            }
        }

        private IControl GetCapturingControl(MouseEventArgs e)
        {
            //Go through the child control collection and find
            //who must process the mouse command.
            for (int i = 0; i < ChildControls.Count; i++)
            {
                IControl control = ChildControls[i];

                if (control.ClientRectangle.Contains(e.X, e.Y) && control.Visible)
                {
                    return control;
                }
            }
            return null;
        }

        public void Init(Rectangle _bounds)
        {
            BackColor = m_provider.BackgroundColor;
            Bounds = _bounds;
            // Width and Height must be set through Bounds before the buffer is sized, and a later
            // resize does not reallocate it. In Private mode this control owns the buffer.
            // Otherwise the provider supplies it.
            if (m_bufferMode == DoubleBufferingMode.Private)
            {
                m_buffer = new Bitmap(Width, Height);
                m_graphics = Graphics.FromImage(m_buffer);
            }
            else
            {
                m_provider.GetBuffer(Width, Height, out m_buffer, out m_graphics);
            }
        }

        public Control WindowsControl
        {
            get { return this; }
        }

        public IControlCollection ChildControls
        {
            get { return m_childControls; }
        }

        protected override void Dispose(bool disposing)
        {
            // Only a buffer this control created is disposed. A provider buffer is left to the
            // provider.
            if (m_bufferMode == DoubleBufferingMode.Private)
            {
                m_graphics.Dispose();
                m_buffer.Dispose();
            }
            base.Dispose(disposing);
        }

        void IDrawingControl.Invalidate()
        {
            this.Invalidate();
        }

        bool IDrawingControl.Visible
        {
            get
            {
                return Visible;
            }

            set
            {
                Visible = value;
            }
        }

        void IDrawingControl.Dispose()
        {
            Dispose();
        }
        #endregion

    }
}
