/*
 * Declares content and background painting in default, selected and long-selected states, plus
 * Recalc, and names the skin colour roles.
 */
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine
{
	public interface IRenderer
	{
        void Recalc();
        void PaintDefault(PaintEventArgs e);
        void PaintSelected(PaintEventArgs e);
        void PaintLongSelected(PaintEventArgs e);
        void PaintBackgroundDefault(PaintEventArgs e);
        void PaintBackgroundSelected(PaintEventArgs e);
        void PaintBackgroundLongSelected(PaintEventArgs e);
	}

	public enum SkinColor
	{
	    Default,
	    Alternative,
        Selected,
        LongSelected,
        Red,
        Black,
        Background,
    }
}
