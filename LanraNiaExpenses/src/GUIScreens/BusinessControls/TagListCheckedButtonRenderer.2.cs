/*
 * Paints a tag row with a check box: the tag's indented name at the middle left, and a box that is
 * crossed when checked. The box position comes from CheckedButtonRenderer.CalcCheckedMark. The
 * button's Object should be a CheckedContainer holding the ITag, and it must implement
 * ICheckedObject. The layout is measured on the first paint that has a non-empty label and is
 * cached until Recalc zeroes m_checkedX.
 */
using System.Drawing;
using System.Windows.Forms;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens.BusinessControls
{
	public sealed class TagListCheckedButtonRenderer : IRenderer
	{

		private IGraphicsProvider		m_provider;
		private LabelButton				m_button;

		private string					m_label = string.Empty;
		private bool					m_isGroup;
		private float					m_labelY, m_labelX;
		/// <summary>
		/// m_checkedX also serves as the "layout is stale" flag. A value of 0 forces
		/// RecalcLabelProperties on the next paint.
		/// </summary>
		private int						m_checkedX, m_checkedY, m_checkedD;

		public TagListCheckedButtonRenderer (IGraphicsProvider _provider, LabelButton _button) 
		{
			m_provider = _provider;
			m_button = _button;
		}

		public void Recalc()
		{
			m_checkedX = 0;
		}
		
		private void RecalcLabelProperties(Graphics _graphics)
		{
			CheckedContainer container = m_button.Object as CheckedContainer;
			
			// An Object that is not a CheckedContainer gives a null tag. TagFormat then returns
			// the label unindented and not marked as a group.
			TagListItemRenderer.TagFormat(container != null ?
				container.Object as ITag : null, m_button.Label, 
				out m_label, out m_isGroup);

			SizeF measure = _graphics.MeasureString(m_label, GetFont());
			Rectangle rect = m_provider.GetAlignedContentRectangle(GUIEngine.ContentAlignment.MiddleLeft, measure, m_button.ContentRectangle);
			m_labelY=rect.Top;
			m_labelX=rect.Left;

			CheckedButtonRenderer.CalcCheckedMark(m_button.ClientRectangle,
				out m_checkedX, out m_checkedY, out m_checkedD);
		}

		private Font GetFont()
		{
			return m_isGroup? m_provider.GetStandardFontAlternative() : m_provider.GetStandardFont();
		}

		#region IRenderer Members

		public void PaintDefault(PaintEventArgs e)
		{
			e.Graphics.DrawLine(m_provider.GetDefaultPen(), 
				m_button.ContentRectangle.X, m_button.ClientRectangle.Bottom, 
				m_button.ContentRectangle.X+m_button.ContentRectangle.Width, m_button.ClientRectangle.Bottom);

			// Rows without a label draw only the separator. The cast below requires Object to
			// implement ICheckedObject.
			if (m_button.Label != null && m_button.Label != string.Empty) 
			{
				if (m_checkedX == 0) RecalcLabelProperties(e.Graphics);
				e.Graphics.DrawString(m_label, GetFont(), m_provider.GetDefaultBrush(), m_labelX, m_labelY);

				if (((ICheckedObject)m_button.Object).Checked)
				{
					// The default checked mark is drawn bold: an outer box one pixel larger on
					// every side, then each diagonal twice, the second copy shifted one pixel
					// right. With X 10, Y 5 and D 8, the outer box starts at (9,4) with size 10.
					// The first diagonal runs from (10,5) to (18,13), then again from (11,5) to
					// (19,13).
					e.Graphics.DrawRectangle(m_provider.GetDefaultPen(), m_checkedX-1, m_checkedY-1, m_checkedD+2, m_checkedD+2);
					e.Graphics.DrawRectangle(m_provider.GetDefaultPen(), m_checkedX, m_checkedY, m_checkedD, m_checkedD);
					e.Graphics.DrawLine(m_provider.GetDefaultPen(), m_checkedX, m_checkedY, m_checkedX+m_checkedD, m_checkedY+m_checkedD);
					e.Graphics.DrawLine(m_provider.GetDefaultPen(), m_checkedX+1, m_checkedY, m_checkedX+m_checkedD+1, m_checkedY+m_checkedD);
					e.Graphics.DrawLine(m_provider.GetDefaultPen(), m_checkedX, m_checkedY+m_checkedD, m_checkedX+m_checkedD, m_checkedY);
					e.Graphics.DrawLine(m_provider.GetDefaultPen(), m_checkedX+1, m_checkedY+m_checkedD, m_checkedX+m_checkedD+1, m_checkedY);
				}
				else
					e.Graphics.DrawRectangle(m_provider.GetDefaultPen(), m_checkedX, m_checkedY, m_checkedD, m_checkedD);
			}
		}

		public void PaintSelected(PaintEventArgs e)
		{
			if  (m_button.Label != null && m_button.Label != string.Empty) 
			{
				if (m_checkedX == 0) RecalcLabelProperties(e.Graphics);
				e.Graphics.DrawString(m_label, GetFont(), m_provider.GetSelectedFontBrush(), m_labelX, m_labelY);
					
				if (((ICheckedObject)m_button.Object).Checked)
				{
					// Selected rows use a single box and a single-width cross, drawn with the
					// selected font pen.
					e.Graphics.DrawRectangle(m_provider.GetSelectedFontPen(), m_checkedX, m_checkedY, m_checkedD, m_checkedD);
					e.Graphics.DrawLine(m_provider.GetSelectedFontPen(), m_checkedX, m_checkedY, m_checkedX+m_checkedD, m_checkedY+m_checkedD);
					e.Graphics.DrawLine(m_provider.GetSelectedFontPen(), m_checkedX, m_checkedY+m_checkedD, m_checkedX+m_checkedD, m_checkedY);
				}
				else
					e.Graphics.DrawRectangle(m_provider.GetSelectedFontPen(), m_checkedX, m_checkedY, m_checkedD, m_checkedD);
			}
		}

		public void PaintLongSelected(PaintEventArgs e)
		{
			//-- Tags cannot be long selected
		}

		public void PaintBackgroundDefault(PaintEventArgs e)
		{
		}

		public void PaintBackgroundSelected(PaintEventArgs e)
		{
			m_provider.DrawRoundRectangle(m_button.ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());
		}

		public void PaintBackgroundLongSelected(PaintEventArgs e)
		{
			//-- Tags cannot be long selected
		}
		#endregion
	}
}
