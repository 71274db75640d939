/*
 * Draws one bar of a report: a rectangle filled with the current color, a small-font label at a
 * set position, and an outline around the whole client area while the mouse button is held. Colors
 * and the range come in through the setters and the report entry through Object. Mouse down, up
 * and leave set or clear the pushed flag, raise the Pushed, Click and Leave events only while an
 * entry is bound, and repaint.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;

namespace LanraNia.Expenses.GUIScreens.BusinessControls
{
	public sealed class BarReportItemControl : BaseControl, IReportItemControl
	{
		public static string BLANK_TAG_LABEL = "-";
		
		private ReportEntry m_item = null;
		private float		m_labelX = 0f, m_labelY = 0f;
		private decimal		m_maxRange = 1;
		private Rectangle	m_barRectangle = Rectangle.Empty;
        private string      m_label = string.Empty;
		private Color		m_itemColor = Color.Blue, m_currentColor = Color.Blue,
            m_negativeColor = Color.Red;
		private SkinColor	m_labelColor = SkinColor.FocusColor;
		/// <summary>
		/// True from mouse down until the next mouse up or leave; painting draws the outline only
		/// while it is set.
		/// </summary>
		bool				m_pushed = false;

		public BarReportItemControl(string _id, IGraphicsProvider _provider) : base(_id, _provider)
		{
		}

		public void SetMaxRange(decimal _val)
		{
			m_maxRange = _val;
			// Zero is stored as 1, so SetMaxRange(0) leaves m_maxRange at 1 and the field never
			// holds zero.
			if (m_maxRange == 0)
				m_maxRange = 1;
		}

		public void SetItemColor(Color _col)
		{
			m_itemColor = _col;
		}

		public void SetLabelColor(SkinColor _col)
		{
			m_labelColor = _col;
		}

        public void SetNegativeColor(Color _col)
        {
            m_negativeColor = _col;
        }

		public ReportEntry Entry
		{
			get
			{
				return m_item;
			}
			private set
			{
				m_item = value;
			}
		}

        #region IControl members
		public override void ControlOnPaint(PaintEventArgs e)
		{
            // With no entry bound nothing is drawn, not even the pushed outline.
            if (Entry == null)
                return;
            e.Graphics.FillRectangle(m_provider.GetBrush(m_currentColor), m_barRectangle);
            e.Graphics.DrawString(m_label, m_provider.GetSmallFont(), m_provider.GetBrush(m_labelColor), m_labelX, m_labelY);
  			if (m_pushed)
				e.Graphics.DrawRectangle(m_provider.GetDefaultPen(), ClientRectangle);
		}

		/// <summary>
		/// Left empty, so this override paints no background behind the bar.
		/// </summary>
		public override void ControlOnPaintBackground(PaintEventArgs e)
		{
		}

		public override void ControlOnMouseDown(MouseEventArgs e)
		{
			m_pushed = true;
			if (Object != null)
				RaisePushed();
			Invalidate();
		}
		public override void ControlOnMouseUp(MouseEventArgs e)
		{
			m_pushed = false;
			if (Object != null)
				RaiseClick();
			Invalidate();
		}
		public override void ControlOnMouseLeave(MouseEventArgs e)
		{
			m_pushed = false;
			if (Object != null)
				RaiseLeave();
			Invalidate();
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
		#endregion

		/// <summary>
		/// Returns null, so no child control takes the mouse from this one.
		/// </summary>
		protected override IControl GetCapturingControl(MouseEventArgs e)
		{
			return null;
		}

        #region IBusinessControl members

        public object Object
        {
            get
            {
                return Entry;
            }
            set
            {
                // The as cast turns any value that is not a ReportEntry into null, which stops
                // painting and the mouse events from raising anything.
                Entry = value as ReportEntry;
            }
        }

        public bool Selected
        {
            get 
            {
                // Bars keep no selection: the getter always reports false and the setter discards
                // the value.
                return false;
            }
            set 
            {
               
            }
        }
        #endregion
    }
}
