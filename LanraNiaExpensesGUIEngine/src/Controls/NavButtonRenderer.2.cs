/*
 * Draws a LabelButton as a rounded box filled with the default brush, or with the selected brush
 * when pushed. LabelButton creates this renderer when no other one is assigned. The label is
 * aligned by the button's ContentAlignment, and its measured rectangle is cached until Recalc
 * resets it to Rectangle.Empty. The next paint with a non-empty label measures it again.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	public sealed class NavButtonRenderer : IRenderer
	{
		private IGraphicsProvider m_provider;
		private LabelButton m_button;
				
		/// <summary>
		/// Rectangle.Empty means "not measured yet".
		/// </summary>
		private Rectangle	m_labelRectangle = Rectangle.Empty;

		public NavButtonRenderer( IGraphicsProvider _provider, LabelButton _button )
		{
			m_provider = _provider;
			m_button = _button;
		}
		
		public void Recalc()
		{
			m_labelRectangle = Rectangle.Empty;
		}
		
		private void RecalcLabelProperties( Graphics _graphics )
		{
			SizeF size = _graphics.MeasureString( m_button.Label, m_provider.GetStandardFont() );

			// The provider fits the measured text size into the button's content rectangle.
			m_labelRectangle = m_provider.GetAlignedContentRectangle( m_button.ContentAlignment, size, m_button.ContentRectangle );
		}

		public void PaintDefault( PaintEventArgs e )
		{
			m_provider.DrawRoundRectangle( m_button.ContentRectangle, e.Graphics, m_provider.GetDefaultBrush() );

			if( m_button.Label != null && m_button.Label != string.Empty )
			{
				// Measuring requires the paint call's Graphics, so it happens lazily on the first
				// paint after a reset.
				if( m_labelRectangle == Rectangle.Empty ) RecalcLabelProperties( e.Graphics );

				e.Graphics.DrawString( m_button.Label, m_provider.GetStandardFont(), 
					m_provider.GetFontBrush(), m_labelRectangle );
			}
		}

		public void PaintSelected( PaintEventArgs e )
		{
			m_provider.DrawRoundRectangle( m_button.ContentRectangle, e.Graphics, m_provider.GetSelectedBrush() );

			if( m_button.Label != null && m_button.Label != string.Empty )
			{
				if( m_labelRectangle == Rectangle.Empty ) RecalcLabelProperties( e.Graphics );

				e.Graphics.DrawString( m_button.Label, m_provider.GetStandardFont(), 
					m_provider.GetSelectedFontBrush(), m_labelRectangle );
			}
		}

		public void PaintLongSelected( PaintEventArgs e )
		{
		}

		// BACKGROUND EVENTS
		// ---------------------------------------------
		public void PaintBackgroundDefault( PaintEventArgs e )
		{

		}

		public void PaintBackgroundSelected( PaintEventArgs e )
		{
			
		}

		public void PaintBackgroundLongSelected( PaintEventArgs e )
		{
		
		}
	}
}
