/*
 * Draws one bar of a bar report. Setting Object to a ReportEntry precomputes the bar rectangle,
 * colour and label, and painting draws those, plus a frame while pressed. Because the bar length
 * is computed when Object is set, SetMaxRange has to be called first, which is the order ShowPage
 * uses. Mouse down, up and leave raise Pushed, Click and Leave only while an entry is set.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.Core;

namespace LanraNia.Expenses.GUIScreens.BusinessControls
{
	public sealed class BarReportItemControl : BaseControl, IReportItemControl
	{
		public BarReportItemControl(string _id, IGraphicsProvider _provider)
			: base(_id, _provider)
		{
		}

		ReportEntry m_item;

		decimal m_maxRange = 1;

		public void SetMaxRange(decimal _val)
		{
			// A zero range becomes 1 so the division in Recalc cannot fail.
			m_maxRange = _val;

			if (m_maxRange == 0)
				m_maxRange = 1;
		}

		Rectangle m_barRectangle = Rectangle.Empty;
		float m_labelX, m_labelY;
		string m_label = String.Empty;
		Color m_itemColor = Color.Blue;
		Color m_currentColor = Color.Blue;
		Color m_negativeColor = Color.Red;
		SkinColor m_labelColor = SkinColor.Default;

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
			get { return m_item; }
			set { m_item = value; }
		}

		public override void ControlOnPaint(PaintEventArgs e)
		{
			if (this.Entry == null)
				return;

			e.Graphics.FillRectangle(m_provider.GetBrush(m_currentColor), m_barRectangle);
			e.Graphics.DrawString(m_label, m_provider.GetSmallFont(), m_provider.GetBrush(m_labelColor), m_labelX, m_labelY);

			// m_pushed is true between a mouse down and the following up or leave.
			if (m_pushed)
			{
				e.Graphics.DrawRectangle(m_provider.GetDefaultPen(), this.ClientRectangle);
			}

		}

		bool m_pushed = false;

		public override void ControlOnPaintBackground(PaintEventArgs e)
		{
		}

		public override void ControlOnMouseDown(MouseEventArgs e)
		{
			m_pushed = true;
			if (this.Object != null)
				RaisePushed();
			this.Invalidate();
		}

		public override void ControlOnMouseUp(MouseEventArgs e)
		{
			m_pushed = false;
			if (this.Object != null)
				RaiseClick();

			this.Invalidate();
		}

		public override void ControlOnMouseLeave(MouseEventArgs e)
		{
			m_pushed = false;
			if (this.Object != null)
				RaiseLeave();

			this.Invalidate();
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

		public object Object
		{
			get
			{
				return this.Entry;
			}
			set
			{
				// A value that is not a ReportEntry leaves m_item null, and painting then draws
				// nothing.
				m_item = value as ReportEntry;
				if (m_item != null)
					Recalc();
			}
		}

		public bool Selected
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public static string BLANK_TAG_LABEL = "-";

		/// <summary>
		/// The bar's length is the entry's share of the range, at most the whole width; the label
		/// is drawn over its left end, and a negative sum takes the negative colour.
		/// </summary>
		private void Recalc()
		{
			Rectangle r = ContentRectangle;
			// With sum -150, range 600 and width 200, share is 0.25, so the bar is 50 pixels wide
			// and negative-coloured. A sum of 900 is clamped to the full width.
			decimal share = Math.Min(1, Math.Abs(m_item.Sum.Sum / m_maxRange));
			m_barRectangle = new Rectangle(r.X, r.Y, (int)(r.Width * share), r.Height);
			m_currentColor = m_item.Sum.Sum < 0 ? m_negativeColor : m_itemColor;
			// A null or empty tag name is shown as BLANK_TAG_LABEL.
			string name = m_item.Tag.Name == null || m_item.Tag.Name.Length == 0 ? BLANK_TAG_LABEL : m_item.Tag.Name;
			m_label = name + ": " + m_item.Sum;
			m_labelX = r.X + HORIZONTAL_BORDER;
			m_labelY = r.Y + (r.Height - m_provider.SmallFontHeight) / 2;
		}
	}
}
