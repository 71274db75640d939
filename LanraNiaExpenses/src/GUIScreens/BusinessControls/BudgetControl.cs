/*
 * Shows one budget as two text rows: the name with the target or limit on top, and the period with
 * the actual balance and the amount left or over below. Setting Object builds the strings and
 * resets row1itemX to 0, which makes the next paint measure the text with its Graphics to
 * right-align the columns. Mouse events are forwarded as Pushed, Click and Leave. A selected
 * control fills a rounded highlight; otherwise it underlines itself.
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
		public BudgetControl(string _id, IGraphicsProvider _provider)
			: base(_id, _provider)
		{
		}

		Budget m_budget;

		string balance, lowest, period, name, diff;

		public void Init()
		{
		}

		public object Object
		{
			get { return m_budget; }
			set
			{
				m_budget = value as Budget;
				if (m_budget != null)
				{
					period = PeriodString(m_budget);
					name = m_budget.Name;
					balance = m_budget.ActualBalance.ToString() + ", ";
					// A positive LowestBalance is a target and a non-positive one is a limit.
					// Target 500 with actual 300 gives diffSum -200, shown as LEFT 200. Limit -500
					// with actual -300 gives 200, also LEFT; actual -600 gives -100, shown as
					// OVER.
					diffSum = m_budget.ActualBalance.Sum - m_budget.LowestBalance.Sum;
					if (m_budget.LowestBalance.Sum > 0)
						diff = (diffSum < 0 ? BUDGET_LEFT_LABEL : BUDGET_OVER_LABEL)
							+ CurrencySum.ToString(m_budget.LowestBalance.Currency, Math.Abs(diffSum));
					else
						diff = (diffSum < 0 ? BUDGET_OVER_LABEL : BUDGET_LEFT_LABEL)
							+ CurrencySum.ToString(m_budget.LowestBalance.Currency, diffSum);

						
					lowest = (m_budget.LowestBalance.Sum > 0 ? BUDGET_TARGET_LABEL : BUDGET_LIMIT_LABEL)
						+ m_budget.LowestBalance.ToString();
					row1Y = this.ContentRectangle.Y + VERTICAL_BORDER;
					itemX = this.ContentRectangle.X;


				}
				// Zero marks the layout as stale, so ControlOnPaint re-measures.
				row1itemX = 0;

			}
		}

		float row1itemX, row2Y, row1Y, row2itemX, row2item2X, itemX;
		decimal diffSum;

		bool m_selected = false;

		public bool Selected
		{
			get { return m_selected; }
			set { m_selected = value; }
		}

		public override void ControlOnPaintBackground(PaintEventArgs e)
		{
			if (m_selected)
				m_provider.DrawRoundRectangle(ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());
			else
				e.Graphics.DrawLine(m_provider.GetDefaultPen(), ContentRectangle.X, ClientRectangle.Bottom, ContentRectangle.X + ContentRectangle.Width, ClientRectangle.Bottom);
		}

		private void RecalcProperties(Graphics _graphics)
		{
			SizeF size;
			size = _graphics.MeasureString(lowest, m_provider.GetStandardFont());
			// The target/limit text is right-aligned on the first row.
			row1itemX = ContentRectangle.Right - size.Width - HORIZONTAL_BORDER;

			SizeF diffSize;

			diffSize = _graphics.MeasureString(diff, m_provider.GetStandardFont());

			size = _graphics.MeasureString(balance, m_provider.GetStandardFont());
			// Balance and difference are right-aligned together on row 2, balance first, so the
			// balance starts after subtracting both widths. Row 2 is bottom-aligned using the
			// balance text's height.
			row2itemX = ContentRectangle.Right - size.Width - diffSize.Width - HORIZONTAL_BORDER;
			row2item2X = ContentRectangle.Right - diffSize.Width - HORIZONTAL_BORDER;
			row2Y = ContentRectangle.Bottom - size.Height - VERTICAL_BORDER;
		}

		public static string BUDGET_OVER_LABEL;
		public static string BUDGET_LEFT_LABEL;
		public static string BUDGET_LIMIT_LABEL;
		public static string BUDGET_TARGET_LABEL;

		public override void ControlOnPaint(PaintEventArgs e)
		{
			if (m_budget != null)
			{
				// Measuring needs a Graphics, so the layout is computed on the first paint after
				// Object is set.
				if (row1itemX == 0)
					RecalcProperties(e.Graphics);
				Brush brush;
				if (m_selected)
					brush = m_provider.GetSelectedFontBrush();
				else
					brush = m_provider.GetDefaultBrush();


				e.Graphics.DrawString(diff, m_provider.GetStandardFont(), GetDiffBrush(diffSum), row2item2X, row2Y);
				e.Graphics.DrawString(lowest, m_provider.GetStandardFont(), brush, row1itemX, row1Y);
				e.Graphics.DrawString(name, m_provider.GetStandardFont(), brush, itemX, row1Y);

				e.Graphics.DrawString(balance, m_provider.GetStandardFont(), brush, row2itemX, row2Y);
				e.Graphics.DrawString(period, m_provider.GetStandardFont(), brush, itemX, row2Y);
			}
		}

		/// <summary>
		/// A negative difference is drawn red, which means "left" for a target and "over" for a
		/// limit.
		/// </summary>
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
		/// A daily period shows its start date. A monthly period starting on day 1 shows the month
		/// name. Anything else shows "start - end". The type checks are exact, so subclasses of
		/// these windows get the date range.
		/// </summary>
		public static string PeriodString(IPeriodObject _obj)
		{
			if (_obj.Period != null && _obj.Period.GetType() == typeof(DailyWindow))
			{
				return _obj.StartDate.ToString("d", TransactionDate.s_format);
			}
			else
			{
				if (_obj.Period != null && _obj.Period.GetType() == typeof(MonthlyWindow)
					&& ((MonthlyWindow)_obj.Period).StartDay == 1)
				{
					return TransactionDate.s_format.GetMonthName(_obj.StartDate.Month);
				}
				else
					return _obj.StartDate.ToString("d", TransactionDate.s_format)
						+ " - " +
						_obj.EndDate.ToString("d", TransactionDate.s_format);
			}
		}
	}

}
