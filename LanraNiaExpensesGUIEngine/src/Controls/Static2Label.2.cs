/*
 * Draws two strings in one control, the first near the top and the second aligned to the bottom,
 * each with its own brush from a skin color. SetLabels replaces both strings and brushes, clears
 * the cached second-line position and requests a repaint. The first paint after that measures the
 * second string and stores its top edge. The control draws no background and takes no mouse input.
 */
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	/// <summary>
	/// Implements a control that displays 2 labels at once.
	/// </summary>
	public sealed class Static2Label : BaseControl
	{		
		private string		m_label1	= string.Empty;
		private string		m_label2	= string.Empty;

		private Brush m_brush1;
		private Brush m_brush2;

		/// <summary>
		/// Top of the second string; 0 means it still needs measuring.
		/// </summary>
		private float m_label2Y = 0;

		/// <summary>
		/// When true, painting outlines the client rectangle with the default pen.
		/// </summary>
		public bool DrawRectangle = false;

		#region Public instance constructors
		public Static2Label(string _id, IGraphicsProvider _provider) : base(_id, _provider)
		{
		}
		#endregion
		
		#region Public Instance Members

		/// <summary>
		/// Brushes are null until this runs, so it must be called before the control is first
		/// painted.
		/// </summary>
		public void SetLabels(string _label1, string _label2, SkinColor _color1, SkinColor _color2)
		{
			m_label1 = _label1;
			m_label2 = _label2;
			m_brush1 = m_provider.GetBrush(_color1);
			m_brush2 = m_provider.GetBrush(_color2);
			m_label2Y = 0;
			Invalidate();
		}

		#endregion
		
		#region Private Instance Members
		private void RecalcLabelProperties(Graphics _graphics)
		{
			SizeF size = _graphics.MeasureString(m_label2, m_provider.GetStandardFont());
			// Places the second string's bottom one border above the content bottom: bottom 40,
			// text height 13 and border 2 give 25.
			m_label2Y = ContentRectangle.Bottom - size.Height - BaseControl.VERTICAL_BORDER;
		}
		#endregion
		
		#region Interface IControl

		public override void ControlOnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			if(this.DrawRectangle)
				e.Graphics.DrawRectangle(this.m_provider.GetDefaultPen(), ClientRectangle);

			if(m_label2Y == 0) RecalcLabelProperties(e.Graphics);
			
			// The first string sits one vertical border below the content top, at the left content
			// edge.
			e.Graphics.DrawString(m_label1, m_provider.GetStandardFont(), m_brush1, ContentRectangle.Left, ContentRectangle.Top + BaseControl.VERTICAL_BORDER);
			e.Graphics.DrawString(m_label2, m_provider.GetStandardFont(), m_brush2, ContentRectangle.Left, m_label2Y);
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
