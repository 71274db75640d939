using System.Windows.Forms;
using System.Drawing;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	/// <summary>
	/// Painter for function buttons. It differs from NavButtonRenderer only in using the
	/// alternative brush at rest.
	/// </summary>
	public sealed class FuncButtonRenderer : IRenderer
	{
		private IGraphicsProvider m_provider;
		private LabelButton m_button;
		private Rectangle m_labelRectangle = Rectangle.Empty;

		public FuncButtonRenderer(IGraphicsProvider _provider, LabelButton _button)
		{
			m_provider = _provider;
			m_button = _button;
		}

		public void Recalc()
		{
			// Empty marks the cached rectangle stale for the next paint.
			m_labelRectangle = Rectangle.Empty;
		}

		/// <summary>
		/// A method to recalculate label rectangle
		/// This method is being called by Paint* methods 
		/// Don't have to be public
		/// </summary>
		private void RecalcLabelProperties(Graphics _graphics)
		{
			// Measured in the standard font and aligned by the button's ContentAlignment inside
			// its ContentRectangle.
			SizeF labelSize = _graphics.MeasureString(m_button.Label, m_provider.GetStandardFont());
			m_labelRectangle = m_provider.GetAlignedContentRectangle(
				m_button.ContentAlignment, labelSize, m_button.ContentRectangle);
		}

		/// <summary>
		/// A method to paint label in the default state.
		/// </summary>
		public void PaintDefault(PaintEventArgs e)
		{
			m_provider.DrawRoundRectangle(m_button.ContentRectangle, e.Graphics, m_provider.GetAlternativeBrush());
			if (m_button.Label != null && m_button.Label != string.Empty)
			{
				// Re-measured only while empty, so label changes must pass through Recalc.
				if (m_labelRectangle == Rectangle.Empty)
				{
					RecalcLabelProperties(e.Graphics);
				}
				e.Graphics.DrawString(m_button.Label, m_provider.GetStandardFont(), m_provider.GetFontBrush(), m_labelRectangle);
			}
		}

		/// <summary>
		/// A method to paint label in the selected state.
		/// </summary>
		public void PaintSelected(PaintEventArgs e)
		{
			m_provider.DrawRoundRectangle(m_button.ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());
			if (m_button.Label != null && m_button.Label != string.Empty)
			{
				if (m_labelRectangle == Rectangle.Empty)
				{
					RecalcLabelProperties(e.Graphics);
				}
				e.Graphics.DrawString(m_button.Label, m_provider.GetStandardFont(), m_provider.GetSelectedFontBrush(), m_labelRectangle);
			}
		}

		public void PaintLongSelected(PaintEventArgs e)
		{
		}  

		/// <summary>
		/// The rounded rectangle drawn in the paint methods covers the area.
		/// </summary>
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
