/*
 * Paints one list row for a LabelButton: a separator along the row's bottom edge, the button's
 * label when it holds an object, and a rounded highlight behind the content when selected. The
 * label rectangle is measured on the first paint that needs it and reused until Recalc clears it;
 * the long-selected states draw nothing.
 */
using System;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	/// <summary>
	/// Implements a renderer of a LabelButton that renders a single line item from a list of
	/// single objects.
	/// This renderer implements all the logic required and does not permit any customization.
	/// </summary>
	public sealed class ListItemRenderer : IRenderer
	{
		private IGraphicsProvider m_provider;
		private LabelButton m_button;
		/// <summary>
		/// Empty means not measured yet; both label-painting methods fill it from the Graphics they
		/// receive.
		/// </summary>
		private Rectangle m_labelRectangle = Rectangle.Empty;

		public ListItemRenderer(IGraphicsProvider _provider, LabelButton _button)
		{
			m_provider = _provider;
			m_button = _button;
		}

		/// <summary>
		/// Call after the label, alignment or bounds change so the next paint measures again.
		/// </summary>
		public void Recalc()
		{
			m_labelRectangle = Rectangle.Empty;
		}

		private void RecalcLabelProperties(Graphics _graphics)
		{
			SizeF size = _graphics.MeasureString(m_button.Label, m_provider.GetStandardFont());
			m_labelRectangle = m_provider.GetAlignedContentRectangle(m_button.ContentAlignment, size, m_button.ContentRectangle);
		}

		/// <summary>
		/// The separator is drawn even when the row holds no object, so empty rows keep their
		/// dividers; it spans the content width at the client rectangle's bottom.
		/// </summary>
		public void PaintDefault(PaintEventArgs e)
		{
			// draw separation line
			e.Graphics.DrawLine(m_provider.GetDefaultPen(), 
				m_button.ContentRectangle.X, m_button.ClientRectangle.Bottom, 
				m_button.ContentRectangle.X+m_button.ContentRectangle.Width, m_button.ClientRectangle.Bottom);

			if(m_button.Object!=null)
			{
				if(m_labelRectangle==Rectangle.Empty) RecalcLabelProperties(e.Graphics);
				e.Graphics.DrawString(m_button.Label, m_provider.GetStandardFont(), m_provider.GetDefaultBrush(), m_labelRectangle);
			}
		}

		public void PaintSelected(PaintEventArgs e)
		{
			if(m_button.Object!=null)
			{
				if(m_labelRectangle==Rectangle.Empty) RecalcLabelProperties(e.Graphics);
				e.Graphics.DrawString(m_button.Label, m_provider.GetStandardFont(), m_provider.GetSelectedFontBrush(), m_labelRectangle);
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
			// The highlight covers only the content rectangle, and PaintSelected then draws the
			// label over it with the selected font brush.
			m_provider.DrawRoundRectangle(m_button.ContentRectangle, e.Graphics, m_provider.GetSelectedBrush()); 
		}

		public void PaintBackgroundLongSelected(PaintEventArgs e)
		{
		}
	}
}
