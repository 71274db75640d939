/*
 * Paints one currency row: its label at the middle left and, for the home currency, an indicator
 * string right-aligned on the same line. Assigning a currency resets labelY to -1, so the next
 * paint measures and caches the label position. Mouse down and mouse enter both raise Pushed, and
 * mouse up raises Click.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens.BusinessControls
{
	public sealed class CurrencyControl : BaseControl, IBusinessControl
	{
		public static string HomeCurrencyInidcator = string.Empty;
		/// <summary>
		/// Shared by every CurrencyControl and computed only once, from the content rectangle of
		/// whichever instance paints first. All later rows reuse that position.
		/// </summary>
		private static float homeX = 0;

		private Currency m_currency;
		private float labelY, labelX;
		private bool m_selected=false;

		public CurrencyControl(string _id, IGraphicsProvider _provider) : base(_id, _provider)
		{
		}

		public void Init()
		{
		}

		public object Object
		{
			get {return m_currency;}
			// Values that are not a Currency become null, and the control then paints nothing.
			set {CurrencyEntry = value as Currency;}
		}		
		
		public bool Selected
		{
			get {return m_selected;}
			set {m_selected=value;}
		}

		public override void ControlOnPaintBackground(PaintEventArgs e)
		{
			if(m_selected) 
				m_provider.DrawRoundRectangle(this.ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());
			else
				e.Graphics.DrawLine(m_provider.GetDefaultPen(), this.ContentRectangle.X, this.ClientRectangle.Bottom,
					this.ContentRectangle.X+this.ContentRectangle.Width, this.ClientRectangle.Bottom);
		}
		
		public Currency CurrencyEntry
		{
			get {return m_currency;}
			set 
			{
				m_currency = value;				
				// -1 marks the cached label position as stale for ControlOnPaint.
				labelY = -1;
			}
		}

		private void RecalcProperties(Graphics _graphics)
		{
			SizeF measure = _graphics.MeasureString(m_currency.Label, m_provider.GetStandardFont());
			Rectangle rect = m_provider.GetAlignedContentRectangle(GUIEngine.ContentAlignment.MiddleLeft, measure, this.ContentRectangle);
			this.labelY=rect.Top;
			this.labelX=rect.Left;

			if (homeX == 0)
			{
				measure = _graphics.MeasureString(HomeCurrencyInidcator, m_provider.GetStandardFont());				
				// Right edge minus indicator width, e.g. 240 - 30 gives 210, before
				// HORIZONTAL_BORDER is also subtracted.
				homeX = this.ContentRectangle.Right - measure.Width-HORIZONTAL_BORDER;
			}	
		}	

		public override void ControlOnPaint(PaintEventArgs e)
		{
			if (m_currency != null)
			{
				if (labelY == -1) RecalcProperties(e.Graphics);

				Brush font;
				if (m_selected) 
					font=m_provider.GetSelectedFontBrush();
				else
					font=m_provider.GetDefaultBrush();

				e.Graphics.DrawString(m_currency.Label, m_provider.GetStandardFont(), font, labelX, labelY);

				// The indicator reuses the label's Y, so both strings sit on one line.
				if (m_currency.IsHome) 	
					e.Graphics.DrawString(HomeCurrencyInidcator, m_provider.GetStandardFont(), font, homeX, this.labelY);
			}
		}
			
		public override void ControlOnMouseDown(MouseEventArgs e)
		{
			RaisePushed();
		}

		public override void ControlOnMouseUp(MouseEventArgs e)
		{
			RaiseClick();
		}
		public override void ControlOnMouseLeave(MouseEventArgs e)
		{
			RaiseLeave();
		}
		public override void ControlOnMouseEnter(MouseEventArgs e)
		{
			// Entering with the mouse raises Pushed, the same as a mouse down.
			RaisePushed();
		}

		public override void ControlDispose()
		{
		}

		public override void ControlSetConfig(ControlConfig config)
		{
		}

		protected override IControl GetCapturingControl(MouseEventArgs e)
		{
			//-- Item has no children
			return null;
		}
	}
}
