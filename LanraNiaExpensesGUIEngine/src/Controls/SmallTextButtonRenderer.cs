/*
 * Draws a LabelButton as a rounded rectangle with its label in the provider's small font. It uses
 * the alternative brush in the default state and the selected brushes when pushed. The label is
 * laid out over the whole content rectangle rather than in a measured, aligned rectangle, and no
 * background is drawn.
 */
using System.Windows.Forms;
using System.Drawing;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	public sealed class SmallTextButtonRenderer: IRenderer
	{
		private IGraphicsProvider m_provider;
		private LabelButton m_button;
		private Rectangle m_labelRectangle = Rectangle.Empty;

		public SmallTextButtonRenderer(IGraphicsProvider _provider, LabelButton _button)
		{
			m_provider = _provider;
			m_button = _button;
		}

		/// <summary>
		/// LabelButton's Label setter calls this, so the text area is copied from ContentRectangle
		/// on each label change. Until the first call it stays Rectangle.Empty.
		/// </summary>
		public void Recalc()
		{
			m_labelRectangle = m_button.ContentRectangle;
		}

		public void PaintDefault(PaintEventArgs e)
		{
			m_provider.DrawRoundRectangle(m_button.ContentRectangle, e.Graphics, m_provider.GetAlternativeBrush());
			if (m_button.Label != null && m_button.Label != string.Empty)
			{
				e.Graphics.DrawString(m_button.Label, m_provider.GetSmallFont(), m_provider.GetFontBrush(), m_labelRectangle);
			}
		}

		public void PaintSelected(PaintEventArgs e)
		{
			m_provider.DrawRoundRectangle(m_button.ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());
			if (m_button.Label != null && m_button.Label != string.Empty)
			{
				e.Graphics.DrawString(m_button.Label, m_provider.GetSmallFont(), m_provider.GetSelectedFontBrush(), m_labelRectangle);
			}
		}

		public void PaintLongSelected(PaintEventArgs e)
		{
		}

		public void PaintBackgroundDefault(PaintEventArgs e)
		{
		}

		public void PaintBackgroundSelected(PaintEventArgs e)
		{
		}

		public void PaintBackgroundLongSelected(PaintEventArgs e)
		{
		}
	}
}
