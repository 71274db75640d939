/*
 * Contract for a GUI control of this engine. A control has an ID, a position and size, a parent,
 * child controls, an optional drawing control and click-style events. The host calls its handlers
 * for painting and mouse input.
 */
namespace LanraNia.Expenses.GUIEngine
{
	using System.Windows.Forms;
	using System.Drawing.Drawing2D;
	using System.Drawing;

	/// <summary>
	/// Summary description for IControl.
	/// </summary>
	public interface IControl
	{
		event OnControlEvent OnClick;
		event OnControlEvent OnPushed;
		event OnControlEvent OnLeave;

		string ID {get;}
		int X {get;}
		int Y	{get;}
		int Width {get;}
		int Height {get;}
		Rectangle ControlRectangle {get;}
		Rectangle ClientRectangle {get;}
		IControlCollection ChildControls{get;}
		IControl Parent{get;set;}
		ContentAlignment ContentAlignment {get; set;}
		bool Visible {get; set;}
		IDrawingControl DrawingControl {get; set;} 

		void OnPaint(PaintEventArgs e);
		void OnMouseDown(MouseEventArgs e);
		void OnMouseUp(MouseEventArgs e);
		void OnMouseLeave(MouseEventArgs e);
		void OnMouseEnter(MouseEventArgs e);
		
		void Invalidate();
		bool ParentIsDrawingControl();
		void Dispose();
	}
}
