/*
 * Defines the common contract for engine controls, plus the byte-based enums that ControlConfig
 * stores: buffering mode, content alignment and direction. A control exposes a read-only ID and
 * geometry, a Parent link and a ChildControls collection that together form a tree, and an
 * optional IDrawingControl. It takes WinForms paint and mouse arguments through its On* handlers
 * and raises click, push and leave events through OnControlEvent delegates that carry the sender.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine
{
    public enum DoubleBufferingMode: byte
    {
        ///buffers around controls, may no work for controls that dynamically change
        ///their content in depth (i.e., child's text changing)
        Private, 
        ///buffers around whole screen, after displayed
        ///may there appear white-blue artifacts
        Shared
    }

    /// <summary>
    /// ControlConfig persists these values as single bytes, so inserting or reordering members
    /// changes how previously written data is decoded.
    /// </summary>
    public enum ContentAlignment: byte
    {
        BottomCenter,
        BottomLeft,
        BottomRight,
        MiddleCenter,
        MiddleLeft,
        MiddleRight,
        TopCenter,
        TopLeft,
        TopRight

    }
    public enum Direction: byte
    {
        Up,
        Down,
        Left,
        Right
    }
    /// <summary>
    /// Handler shape for control events; the sender is passed so one handler can tell which control
    /// raised it.
    /// </summary>
    public delegate void OnControlEvent(IControl _sender);

	public interface IControl
	{
        #region Properties
        string ID
        {
            get;
        }
        int X
        {
            get;
        }
        int Y
        {
            get;
        }
        int Width
        {
            get;
        }
        int Height
        {
            get;
        }
        Rectangle ControlRectangle
        {
            get;
        }
        Rectangle ClientRectangle
        {
            get;
        }
        IControlCollection ChildControls
        {
            get;
        }
        IControl Parent
        {
            get;
            set;
        }
        ContentAlignment ContentAlignment
        {
			get;
			set;
		}
        bool Visible
        {
            get;
            set;
        }
        IDrawingControl DrawingControl
        {
			get;
			set;
        }
        #endregion
    	#region Methods
        void OnPaint(PaintEventArgs e);
        void OnMouseDown(MouseEventArgs e);
        void OnMouseUp(MouseEventArgs e);
        void OnMouseLeave(MouseEventArgs e);
        void OnMouseEnter(MouseEventArgs e);
        void Invalidate();
        void Dispose();
        #endregion
        #region Events
        event OnControlEvent OnClick;
        event OnControlEvent OnPushed;
        event OnControlEvent OnLeave;
        #endregion
        bool ParentIsDrawingControl();
	}
}
