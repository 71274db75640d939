namespace LanraNia.Expenses.GUIEngine
{
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for IDrawingControl.
	/// </summary>
	public interface IDrawingControl
	{
		/// <summary>
		/// The Windows Forms control that appears on screen; WinText returns itself.
		/// </summary>
		Control WindowsControl {get;}
		void Invalidate();
		IControlCollection ChildControls {get;}
		bool Visible {get; set;}
		void Dispose();
	}
}
