/*
 * Draws a LabelButton as a rounded box filled with the alternative brush, with a one-pixel line
 * along the client edge chosen by the button's Direction. When pushed, the box uses the selected
 * brush and no edge line is drawn. Recalc computes the line's endpoints and clears the cached
 * label rectangle. The label rectangle is measured again on the next paint that has a non-empty
 * label.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	public sealed class DropDownButtonRenderer : IRenderer
	{
		private IGraphicsProvider	m_provider;
		private LabelButton			m_button;

		/// <summary>
		/// These endpoints are set only in Recalc, and PaintDefault draws them as stored. Recalc
		/// must therefore run after the button's size or Direction changes.
		/// </summary>
		private int lineX1;
		private int lineY1;
		private int lineX2;
		private int lineY2;
		
		private Rectangle m_labelRectangle = Rectangle.Empty;

		public DropDownButtonRenderer( IGraphicsProvider _provider, LabelButton _button )
		{
			m_provider = _provider;
			m_button = _button;
		}
		
		public void Recalc()
		{
			m_labelRectangle = Rectangle.Empty;

			Rectangle rect = m_button.ClientRectangle;

			// Example: Direction.Down with a 100x30 client rect at (0,0) gives a line from (0,30)
			// to (100,30). A Direction with no matching case leaves the previous endpoints
			// unchanged.
			switch( m_button.Direction )
			{
				case Direction.Down:
					lineX1 = rect.Left;	lineX2 = rect.Right;
					lineY1 = lineY2 = rect.Bottom;
					break;
					
				case Direction.Left:
					lineX1 = lineX2 = rect.Left;
					lineY1 = rect.Top; lineY2 = rect.Bottom;
					break;

				case Direction.Right:
					lineX1 = lineX2 = rect.Right;
					lineY1 = rect.Top; lineY2 = rect.Bottom;
					break;

				case Direction.Up:
					lineX1 = rect.Left;	lineX2 = rect.Right;
					lineY1 = lineY2 = rect.Top;
					break;


			}
		}

		private void RecalcLabelProperties( Graphics _graphics )
		{
			SizeF size = _graphics.MeasureString( m_button.Label, m_provider.GetStandardFont() );

			m_labelRectangle = m_provider.GetAlignedContentRectangle( m_button.ContentAlignment, size, m_button.ContentRectangle );
		}

		public void PaintDefault( PaintEventArgs e )
		{
			m_provider.DrawRoundRectangle( m_button.ContentRectangle, e.Graphics, m_provider.GetAlternativeBrush() );

			// Border mark
			e.Graphics.DrawLine( m_provider.GetDefaultPen(), lineX1, lineY1, lineX2, lineY2 );

			if( m_button.Label != null && m_button.Label != string.Empty )
			{
				// Rectangle.Empty means the label has not been measured since the last Recalc.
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
