/*
 * Contract for a control backed by a real WinForms Control, holding child engine controls and
 * supporting invalidation, visibility and disposal.
 */
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine
{
	public interface IDrawingControl
	{
        Control WindowsControl
        {
            get;
        }
        void Invalidate();
        IControlCollection ChildControls
        {
            get;
        }
        bool Visible
        {
			get;
			set;
        }
		void Dispose();
	}
}
