/*
 * Shows one budget as two rows of text: the name with its limit or target on the first row, and
 * the period with the actual balance and the difference on the second. Setting Object builds every
 * string at once and resets row1itemX to 0. The next paint sees that 0 and measures the strings,
 * so the right-hand items are placed against the content edge. The background is a rounded
 * selection fill when selected and a bottom rule otherwise, and each mouse event is passed
 * straight on as an event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;

namespace LanraNia.Expenses.GUIScreens.BusinessControls
{
	public sealed class BudgetControl : BaseControl, IBusinessControl
	{
		private Budget	m_budget = null;
		private bool	m_selected = false;
		private string	balance, lowest, period, name, diff;
		private float	row1itemX, row2Y, row1Y, row2itemX, row2item2X, itemX;
		private decimal diffSum;

		/// <summary>
		/// Prefixes assigned from outside; while one is null, string concatenation treats it as
		/// empty and only the amount shows.
		/// </summary>
		public static string BUDGET_OVER_LABEL;
		public static string BUDGET_LEFT_LABEL;
		public static string BUDGET_LIMIT_LABEL;
		public static string BUDGET_TARGET_LABEL;

		public BudgetControl(string _id, IGraphicsProvider _provider) : base(_id, _provider)
		{

		}

		public void Init()
		{

		}

		#region IBusinessControl members
		public object Object
		{
			get {return m_budget;}
			set 
			{
				m_budget = value as Budget;
 				if (m_budget != null)
				{
					period = PeriodString(m_budget);
					name = m_budget.Name;
					balance = m_budget.ActualBalance.ToString() + ", ";
					// A positive LowestBalance is a target, otherwise a limit. For a target of 500
					// with actual 300, diffSum is -200, giving the left label with 200. For a
					// limit of -100 with actual -150, diffSum is -50, giving the over label, and
					// here the sum goes in unchanged, without Math.Abs.
					diffSum = m_budget.ActualBalance.Sum - m_budget.LowestBalance.Sum;
					if (m_budget.LowestBalance.Sum > 0)
						diff = (diffSum < 0 ? BUDGET_LEFT_LABEL: BUDGET_OVER_LABEL) +
							CurrencySum.ToString(m_budget.LowestBalance.Currency, Math.Abs(diffSum));
					else
						diff = (diffSum < 0 ? BUDGET_OVER_LABEL : BUDGET_LEFT_LABEL) +
							CurrencySum.ToString(m_budget.LowestBalance.Currency, diffSum);
					lowest = (m_budget.LowestBalance.Sum > 0 ? BUDGET_TARGET_LABEL : BUDGET_LIMIT_LABEL) +
						m_budget.LowestBalance.ToString();
					// The first row and the left column are fixed from ContentRectangle at binding
					// time.
					row1Y = ContentRectangle.Y + VERTICAL_BORDER;
					itemX = ContentRectangle.X;
				}
 				// The 0 acts as a flag that tells ControlOnPaint to measure again for the new
 				// strings.
 				row1itemX = 0f;
			}
		}

		public bool Selected
		{
			get 
			{
				return m_selected;
			}
			set 
			{
				m_selected = value;
			}
		}
		#endregion

		public override void ControlOnPaintBackground(PaintEventArgs e)
		{
			if (m_selected)
				m_provider.DrawRoundRectangle(ContentRectangle,
					e.Graphics, m_provider.GetSelectedBrush());
			else
				e.Graphics.DrawLine(m_provider.GetDefaultPen(), ContentRectangle.X, ClientRectangle.Bottom,
					ContentRectangle.X + ContentRectangle.Width, ClientRectangle.Bottom);
		}

		/// <summary>
		/// Right-aligns the items. With Right 200, border 4, balance width 60 and diff width 50,
		/// the diff starts at 146 and the balance at 86, so the balance ends exactly where the diff
		/// begins. The second row sits one balance height plus the border above the bottom.
		/// </summary>
		private void RecalcProperties(Graphics _graphics)
		{
			SizeF	size = _graphics.MeasureString(lowest, m_provider.GetStandardFont());
			row1itemX = ContentRectangle.Right - size.Width - HORIZONTAL_BORDER;
			SizeF	size2 = _graphics.MeasureString(diff, m_provider.GetStandardFont());
			size = _graphics.MeasureString(balance, m_provider.GetStandardFont());
			row2itemX = ContentRectangle.Right - size.Width - size2.Width - HORIZONTAL_BORDER;
			row2item2X = ContentRectangle.Right - size2.Width - HORIZONTAL_BORDER;
			row2Y = ContentRectangle.Bottom - size.Height - VERTICAL_BORDER;
		}

		public override void ControlOnPaint(PaintEventArgs e)
		{
			if (m_budget != null)
			{
				// If a measured position comes out as exactly 0, the strings are measured again on
				// each paint.
				if (row1itemX == 0.0f)
					RecalcProperties(e.Graphics);
				Brush	b;
				if (m_selected)
					b = m_provider.GetSelectedFontBrush();
				else
					b = m_provider.GetDefaultBrush();
				// The difference always uses its own red or black brush, even when the control is
				// selected.
				e.Graphics.DrawString(diff, m_provider.GetStandardFont(),
					GetDiffBrush(diffSum), row2item2X, row2Y);
				e.Graphics.DrawString(lowest, m_provider.GetStandardFont(),
					b, row1itemX, row1Y);
				e.Graphics.DrawString(name, m_provider.GetStandardFont(),
					b, itemX, row1Y);
				e.Graphics.DrawString(balance, m_provider.GetStandardFont(),
					b, row2itemX, row2Y);
				e.Graphics.DrawString(period, m_provider.GetStandardFont(),
					b, itemX, row2Y);
			}
		}

		private Brush GetDiffBrush(decimal sum)
		{
			if (sum < 0)
				return m_provider.GetRedBrush();
			else
				return m_provider.GetBlackBrush();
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
		
		/// <summary>
		/// Exact type checks, so a subclass of either window falls through to the range form. A
		/// daily window shows only the start date, and a monthly window starting on day 1 shows the
		/// month name. Any other period, including a null one, shows "start - end".
		/// </summary>
		public static string PeriodString(IPeriodObject _obj)
		{
			if (_obj.Period != null && _obj.Period.GetType() == typeof(DailyWindow))
				return _obj.StartDate.ToString("d", TransactionDate.s_format);
			if (_obj.Period != null && _obj.Period.GetType() == typeof(MonthlyWindow) &&
				((MonthlyWindow)_obj.Period).StartDay == 1)
				return TransactionDate.s_format.GetMonthName(_obj.StartDate.Month);
			else
				return _obj.StartDate.ToString("d", TransactionDate.s_format) + " - " +
				_obj.EndDate.ToString("d", TransactionDate.s_format);
		}
	}
}
