namespace LanraNia.Expenses.GUIEngine
{
	using System.Windows.Forms;

	/// <summary>
	/// Summary description for IBusinessControl.
	/// </summary>
	public interface IBusinessControl : IControl
	{
		/// <summary>
		/// Adds a payload, a selection state and background painting to IControl.
		/// </summary>
		object Object {get; set;}
		bool Selected {get; set;}
		void OnPaintBackground(PaintEventArgs e);
	}
}
