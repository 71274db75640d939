/*
 * Declares a contract for objects whose checked state can be read and set.
 */
using System.Windows.Forms;
using LanraNia.Expenses.Common;


namespace LanraNia.Expenses.GUIEngine.Controls
{
	#region Class ICheckedObject
	/// <summary>
	/// ICheckedObject interface.
	/// </summary>
	public interface ICheckedObject
	{
		bool Checked { get; set; }
	}
	#endregion

}
