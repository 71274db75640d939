/*
 * Paints one account row in a list of label buttons: the account tag's indented name at the middle
 * left and its balance right-aligned on the same line. The layout is measured on the first paint,
 * cached in fields and reused until Recalc clears it. The button's Object must be an ITag whenever
 * it is not null.
 */
using System.Drawing;
using System.Windows.Forms;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens.BusinessControls
{
	public sealed class AccountListItemRenderer : IRenderer
	{
		private IGraphicsProvider		m_provider;
		private LabelButton				m_button;

		private string					m_label = string.Empty;
		private bool					m_isGroup;
		private float					m_labelY, m_labelX;
		/// <summary>
		/// Also serves as the "layout is stale" flag. A value of 0 makes the next paint run
		/// RecalcLabelProperties.
		/// </summary>
		private float					m_balanceX;

		private string					m_balance;
		private bool					m_balanceNegative;

		public AccountListItemRenderer (IGraphicsProvider _provider, LabelButton _button) 
		{
			m_provider = _provider;
			m_button = _button;
		}

		/// <summary>
		/// Only zeroes m_balanceX, yet the label, group flag and balance text are all rebuilt on
		/// the next paint. Call it after the account, its balance or the button size changes.
		/// </summary>
		public void Recalc()
		{
			m_balanceX = 0;
		}

		private void RecalcLabelProperties(Graphics _graphics)
		{
			ITag tag = (ITag)m_button.Object;

			TagListItemRenderer.TagFormat(tag, m_button.Label, out m_label,
				out m_isGroup);

			m_balance = tag.GetBalance().ToString();
			// A negative balance is drawn with the red brush unless the row is selected (see
			// GetSumBrush).
			m_balanceNegative = tag.GetBalance().Sum<0;

			SizeF measure = _graphics.MeasureString(m_label, GetFont());
			Rectangle rect = m_provider.GetAlignedContentRectangle(GUIEngine.ContentAlignment.MiddleLeft, measure, m_button.ContentRectangle);
			m_labelY=rect.Top;
			m_labelX=rect.Left;

			measure = _graphics.MeasureString(m_balance, m_provider.GetStandardFont());				
			// Right-aligns the balance. With a content right edge of 200 and a measured width of
			// 40, the balance starts at 160 minus HORIZONTAL_BORDER.
			m_balanceX = m_button.ContentRectangle.Right - measure.Width-BaseControl.HORIZONTAL_BORDER;
		}

		private Font GetFont()
		{
			// Tags with children, flagged by m_isGroup, use the alternative standard font.
			return m_isGroup? m_provider.GetStandardFontAlternative() : m_provider.GetStandardFont();
		}

		#region IRenderer Members

		public void PaintDefault(PaintEventArgs e)
		{
			// The bottom separator is drawn even for a button with no Object. The selected state
			// draws a round-rectangle background instead of this line.
			e.Graphics.DrawLine(m_provider.GetDefaultPen(), 
				m_button.ContentRectangle.X, m_button.ClientRectangle.Bottom, 
				m_button.ContentRectangle.X+m_button.ContentRectangle.Width, m_button.ClientRectangle.Bottom);

			if  ( m_button.Object != null)
			{
				if (m_balanceX == 0) RecalcLabelProperties(e.Graphics);
				e.Graphics.DrawString(m_label, GetFont(), m_provider.GetDefaultBrush(), m_labelX, m_labelY);
					
				e.Graphics.DrawString(m_balance, m_provider.GetStandardFont(),
					GetSumBrush(false), m_balanceX, m_labelY);
			}
		}

		public void PaintSelected(PaintEventArgs e)
		{
			if  ( m_button.Object != null)
			{
				if (m_balanceX == 0) RecalcLabelProperties(e.Graphics);
				e.Graphics.DrawString(m_label, GetFont(), m_provider.GetSelectedFontBrush(), m_labelX, m_labelY);
					
				e.Graphics.DrawString(m_balance, m_provider.GetStandardFont(),
					GetSumBrush(true), m_balanceX, m_labelY);
			}
		}
		private Brush GetSumBrush(bool _selected)
		{
			if (_selected) 
				return m_provider.GetSelectedFontBrush();
			else if (m_balanceNegative)
				return m_provider.GetRedBrush();
			else 
				return m_provider.GetBlackBrush();
		}

		public void PaintLongSelected(PaintEventArgs e)
		{
			//-- Accounts cannot be long selected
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
			//-- Accounts cannot be long selected
		}

		#endregion
	}
}
