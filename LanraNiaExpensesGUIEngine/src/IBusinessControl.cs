/*
 * Extends IControl with an attached data object, a selection flag and a background-painting hook.
 */
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine
{
    public interface IBusinessControl: IControl
    {
        object Object
        { 
            get;
            set;
        }
		bool Selected
		{
			get;
			set;
		}
        void OnPaintBackground(PaintEventArgs e);
    }
}
