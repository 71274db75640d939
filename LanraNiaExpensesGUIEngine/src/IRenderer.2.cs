/*
 * Paint steps for content and for background, each in a default, a selected and a long-selected
 * state, plus a Recalc step.
 */
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// Summary description for IRenderer.
	/// </summary>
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
}
