/*
 * Shows two strings in one box, each in its own skin colour: the first at the top-left of the
 * content area and the second at its bottom-left. SetLabels replaces both texts and brushes and
 * clears the cached Y of the second string, which the next paint measures again. SetLabels must
 * run before the first paint, because the brushes are set only there.
 */
namespace LanraNia.Expenses.GUIEngine.Controls
{
	using System.Drawing;
	using System.Windows.Forms;

	public sealed class Static2Label : BaseControl
	{
        #region Public Fields

        public bool DrawRectangle = false;
        
        #endregion

        #region Private Fields

        Brush m_brush1;
        Brush m_brush2;

        string m_label1 = string.Empty;
        string m_label2 = string.Empty;

        /// <summary>
        /// Zero means the second string has not been positioned yet.
        /// </summary>
        float m_label2Y = 0f;
        
        #endregion

        #region Constructors
        
        public Static2Label(string _id, IGraphicsProvider _provider) : base(_id, _provider)
        {
        }

        #endregion

        #region IControl members

        public void SetLabels(string _label1, string _label2, SkinColor _color1, SkinColor _color2)
        {
            m_label1 = _label1;
            m_label2 = _label2;

            m_brush1 = m_provider.GetBrush(_color1);
            m_brush2 = m_provider.GetBrush(_color2);

            // Resetting to zero forces a remeasure, since the new second string may have a
            // different height.
            m_label2Y = 0f;

            Invalidate();
        }

        private void RecalcLabelProperties(Graphics _graphics)
        {
            SizeF labelSize = _graphics.MeasureString(m_label2, m_provider.GetStandardFont());

            // The second string is bottom-aligned. For a content bottom of 60 and a measured
            // height of 15, it starts at 45 - VERTICAL_BORDER. If that result is exactly 0, the
            // position is recomputed on every paint.
            m_label2Y = ContentRectangle.Bottom - labelSize.Height - VERTICAL_BORDER;
        }

        public override void ControlOnPaint(PaintEventArgs e)
        {
            // Optional outline of the whole client rectangle, not just the content area.
            if (DrawRectangle)
            {
                e.Graphics.DrawRectangle(m_provider.GetDefaultPen(), ClientRectangle);
            }

            if (m_label2Y == 0f)
            {
                RecalcLabelProperties(e.Graphics);
            }

            // draw label 1
            e.Graphics.DrawString(m_label1, m_provider.GetStandardFont(), m_brush1, ContentRectangle.Left, ContentRectangle.Top + VERTICAL_BORDER);

            // draw label 2
            e.Graphics.DrawString(m_label2, m_provider.GetStandardFont(), m_brush2, ContentRectangle.Left, m_label2Y);
        }                

        public override void ControlOnPaintBackground(PaintEventArgs e)
        {
        }

        public override void ControlOnMouseDown(MouseEventArgs e)
        {
        }

        public override void ControlOnMouseUp(MouseEventArgs e)
        {
        }

        public override void ControlOnMouseLeave(MouseEventArgs e)
        {
        }

        public override void ControlOnMouseEnter(MouseEventArgs e)
        {
        }

        public override void ControlDispose()
        {
        }

        public override void ControlSetConfig(ControlConfig config)
        {
        }

        protected override IControl GetCapturingControl(MouseEventArgs e)
        {
            return null;
        }

        #endregion
    }
}
