/*
 * CheckedContainer pairs any object with a checked flag and a display name, and
 * CheckedButtonRenderer draws a LabelButton whose Object must implement ICheckedObject. The
 * button's label is drawn at the middle left and a square mark sits at the right, crossed when the
 * object is checked. Layout is computed lazily on the first paint that has a non-empty label,
 * using m_checkedX == 0 as the "not computed" signal. Recalc clears that signal, so the next paint
 * measures the label and places the mark again. The selected background is drawn by
 * PaintBackgroundSelected, not by PaintSelected.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	public class CheckedContainer: ICheckedObject
	{
		public object Object;
		private bool m_checked;
		private string m_name;

		/// <summary>
		/// The display name defaults to _obj.ToString(), so a null _obj throws here before the
		/// other constructor runs.
		/// </summary>
		public CheckedContainer( object _obj, bool _check ): this( _obj, _check, _obj.ToString() )
		{
		}

		public CheckedContainer( object _obj, bool _check, string _name )
		{
			Object = _obj;
			m_checked = _check;
			m_name = _name;
		}

		// ICheckedObject
		// ---------------------------------------------
		public bool Checked
		{
			set{ m_checked = value; }
			get{ return m_checked; }
		}

		/// <summary>
		/// Returns the stored name rather than the wrapped object's text, so a LabelButton that is
		/// given this container shows that name as its label.
		/// </summary>
		public override string ToString()
		{
			return m_name;
		}
	}

	public sealed class CheckedButtonRenderer : IRenderer
	{
		private IGraphicsProvider m_provider;
		private LabelButton m_button;
				
		private float m_labelY;
		private float m_labelX;

		/// <summary>
		/// Zero means the layout has not been computed, so PaintDefault and PaintSelected call
		/// RecalcLabelProperties. If the computed X really were 0, the layout would be measured
		/// again on every paint.
		/// </summary>
		private int m_checkedX = 0;
		private int m_checkedY;
		private int m_checkedD;

		public CheckedButtonRenderer( IGraphicsProvider _provider, LabelButton _button )
		{
			m_provider = _provider;
			m_button = _button;
		}
		
		public void Recalc()
		{
			m_checkedX = 0;
		}
		
		private void RecalcLabelProperties( Graphics _graphics )
		{
			SizeF size = _graphics.MeasureString( m_button.Label, m_provider.GetStandardFont() );

			Rectangle rect = m_provider.GetAlignedContentRectangle( ContentAlignment.MiddleLeft, size, m_button.ContentRectangle );

			m_labelY = rect.Top;
			m_labelX = rect.Left;

			CalcCheckedMark( m_button.ClientRectangle, out m_checkedX, out m_checkedY, out m_checkedD );
		}

		/// <summary>
		/// The mark is a square whose side is half the client height, centred vertically and inset
		/// from the right edge by an eighth of the width minus the border. Example: a client rect
		/// at (0,0) that is 160x40 gives size 10, so D is 20, Y is 10 and X is 130 +
		/// HORIZONTAL_BORDER.
		/// </summary>
		public static void CalcCheckedMark( Rectangle _clientRect, out int _checkedX, out int _checkedY, out int _checkedD )
		{
			int size = _clientRect.Height / 4;
			int horzMargin = _clientRect.Width / 8 - BaseControl.HORIZONTAL_BORDER;

			_checkedX = _clientRect.Right - horzMargin - size;
			_checkedD = size * 2;
			_checkedY = _clientRect.Y + _clientRect.Height / 2 - size;
		}

		public void PaintDefault( PaintEventArgs e )
		{
			e.Graphics.DrawLine( m_provider.GetDefaultPen(), m_button.ContentRectangle.X, m_button.ClientRectangle.Bottom,
				m_button.ContentRectangle.X + m_button.ContentRectangle.Width, m_button.ClientRectangle.Bottom );

			if( m_button.Label != null && m_button.Label != string.Empty )
			{
				// Layout needs a Graphics to measure the text, so it is computed here, during
				// paint, rather than in Recalc.
				if( m_checkedX == 0 ) RecalcLabelProperties( e.Graphics );

				e.Graphics.DrawString( m_button.Label, m_provider.GetStandardFont(), 
					m_provider.GetDefaultBrush(), m_labelX, m_labelY );

				// The cast requires the button's Object to implement ICheckedObject, such as
				// CheckedContainer.
				if( ((ICheckedObject)m_button.Object).Checked )
				{
					// Border
					e.Graphics.DrawRectangle( m_provider.GetDefaultPen(), m_checkedX-1, m_checkedY-1, m_checkedD+2, m_checkedD+2);
					// Mark
					e.Graphics.DrawRectangle( m_provider.GetDefaultPen(), m_checkedX, m_checkedY, m_checkedD, m_checkedD);
					// Each diagonal is drawn twice, offset by one pixel in X, which makes the
					// cross two pixels thick.
					e.Graphics.DrawLine( m_provider.GetDefaultPen(), m_checkedX,m_checkedY,m_checkedX+m_checkedD,m_checkedY+m_checkedD );
					e.Graphics.DrawLine( m_provider.GetDefaultPen(), m_checkedX+1,m_checkedY,m_checkedX+ m_checkedD + 1,m_checkedY+m_checkedD );
					e.Graphics.DrawLine( m_provider.GetDefaultPen(), m_checkedX, m_checkedY+m_checkedD, m_checkedX+m_checkedD, m_checkedY);
					e.Graphics.DrawLine( m_provider.GetDefaultPen(), m_checkedX+1, m_checkedY+m_checkedD, m_checkedX+ m_checkedD + 1, m_checkedY);
				}
				else e.Graphics.DrawRectangle( m_provider.GetDefaultPen(), m_checkedX, m_checkedY, m_checkedD, m_checkedD);
			}
		}

		public void PaintSelected( PaintEventArgs e )
		{
			if( m_button.Label != null && m_button.Label != string.Empty )
			{
				if( m_checkedX == 0 ) RecalcLabelProperties( e.Graphics );

				e.Graphics.DrawString( m_button.Label, m_provider.GetStandardFont(), 
					m_provider.GetSelectedFontBrush(), m_labelX, m_labelY );

				if( ((ICheckedObject)m_button.Object).Checked )
				{
					// When selected, the cross is one pixel thick and there is no outer border.
					e.Graphics.DrawRectangle( m_provider.GetSelectedFontPen(), m_checkedX, m_checkedY, m_checkedD, m_checkedD);
					e.Graphics.DrawLine( m_provider.GetSelectedFontPen(), m_checkedX,m_checkedY,m_checkedX+m_checkedD,m_checkedY+m_checkedD );
					e.Graphics.DrawLine( m_provider.GetSelectedFontPen(), m_checkedX, m_checkedY+m_checkedD, m_checkedX+m_checkedD, m_checkedY);
				}
				else e.Graphics.DrawRectangle( m_provider.GetSelectedFontPen(), m_checkedX, m_checkedY, m_checkedD, m_checkedD);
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
			// The rounded highlight comes from this background call; PaintSelected only draws the
			// text and the mark over it.
			m_provider.DrawRoundRectangle( m_button.ContentRectangle, e.Graphics, m_provider.GetSelectedBrush() );
		}

		public void PaintBackgroundLongSelected( PaintEventArgs e )
		{
		
		}
	}
}
