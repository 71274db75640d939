/*
 * Shows one line of text that does not react to input. Setting Label clears the cached text
 * rectangle and requests a repaint. The next paint measures the text with the small or standard
 * font, aligns it inside the content rectangle and keeps that rectangle. The brush starts as the
 * provider's default and SetColor replaces it.
 */
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

using LanraNia.Expenses.GUIEngine;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	/// <summary>
	/// Static content for labels (with single line).
	/// Static content is a content that does not response to user's actions.
	/// </summary>
	public sealed class StaticLabel : BaseControl
	{		

		#region Public Instance Constructors

		public StaticLabel(string _id, IGraphicsProvider _provider) : base(_id, _provider)
		{
			m_brush = _provider.GetDefaultBrush();
		}
		#endregion

		#region Public Instance Properties
		public string Label
		{
			get { return m_label; }
			set 
			{
				m_label = value; 
				// Clearing the cached rectangle makes the next paint measure and align the new
				// text.
				this.m_labelRectangle = Rectangle.Empty;
				this.Invalidate(); 
			}
		}
		#endregion

		#region Public Instance members

		public bool DrawRectangle = false;

		/// <summary>
		/// Only swaps the brush; the new color shows on the next repaint, which this does not
		/// request.
		/// </summary>
		public void SetColor(SkinColor _color)
		{
			m_brush = m_provider.GetBrush(_color);
		}

		#endregion

		#region Public Instance Fields
		/// <summary>
		/// The rectangle is measured with the font this selects at that moment and is kept until
		/// Label is set again.
		/// </summary>
		public bool SmallFont = false;
		#endregion

		#region Private Instance Members

		private void RecalcLabelProperties(Graphics _graphics)
		{
			SizeF size = _graphics.MeasureString(this.Label, this.SmallFont ? m_provider.GetSmallFont() : m_provider.GetStandardFont());
			// The provider places the measured size inside ContentRectangle according to
			// ContentAlignment.
			m_labelRectangle = m_provider.GetAlignedContentRectangle(this.ContentAlignment, size, this.ContentRectangle);
		}

		#endregion

		#region Member variables
		private Brush m_brush;
		private string m_label = string.Empty;
		private Rectangle m_labelRectangle = Rectangle.Empty;
		#endregion

		#region Interface IControl

		public override void ControlOnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			if(this.DrawRectangle)
				e.Graphics.DrawRectangle(this.m_provider.GetDefaultPen(), ClientRectangle);

			// Null or empty labels are not measured or drawn; only the optional outline appears.
			if(this.Label!=null && this.Label != string.Empty)
			{
				if(m_labelRectangle==Rectangle.Empty) RecalcLabelProperties(e.Graphics);
				
				e.Graphics.DrawString(this.Label, this.SmallFont ? m_provider.GetSmallFont() :  m_provider.GetStandardFont(), m_brush, m_labelRectangle);
			}
		}

		public override void ControlOnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
		}

		public override void ControlOnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseUp(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseLeave(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseEnter(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlDispose()
		{
		}

		public override void ControlSetConfig(ControlConfig config)
		{
		}
		
		protected override IControl GetCapturingControl(System.Windows.Forms.MouseEventArgs e)
		{
			return null;
		}
		
		#endregion
	}
}
