/*
 * Paints one transaction in two rows. The top row has the date on the left and the
 * account-currency sum on the right; the bottom row has the tag pair. Small NEW, SPLIT or
 * SCHEDULED badges are drawn from the middle of the control. Setting Object formats the strings
 * and fixes the top row and left column, then zeroes sumX so the first paint measures the sum and
 * fills in the bottom row and right column. The three badge strings are static and shared by all
 * instances.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens.BusinessControls
{
	public sealed class TransactionControl : BaseControl, IBusinessControl
	{
		public static string NEW_STRING;
		public static string SCHEDULED_STRING;
		public static string SPLIT_STRING;

		private TransactionEntry m_transaction;
		private string sum, date, string1;
		private float sumX, row2Y, row1Y;
		private float dateX, expenseX;
		private bool m_selected=false;

		public TransactionControl(string _id, IGraphicsProvider _provider) : base(_id, _provider)
		{
		}

		public void Init()
		{
		}

        public object Object
        {
            get { return m_transaction; }
            set
            {
                m_transaction = value as TransactionEntry;
                if (m_transaction != null)
                {
					sum = m_transaction.SumAccountCurrencyToString();
					date = m_transaction.Date.ToString();

                    // Transfers show "counterparty -> account". Other transactions show "tag /
                    // counterparty", with "-" in place of a group tag.
                    if (m_transaction.IncomeExpenseTag.Category == TagCategory.Transfer)
                        string1 = m_transaction.CounterpartyTag.Name + " -> " + m_transaction.AccountTag.Name;
                    else
                    { 
                        string left="-", right="-";
                        // A group income or expense tag is hidden unless its category is Account.
                        // For example, a non-group "Food" tag with a group counterparty gives
                        // "Food / -".
                        if (m_transaction.IncomeExpenseTag.Kind != TagKind.Group ||
                            m_transaction.IncomeExpenseTag.Category == TagCategory.Account)
                            left=m_transaction.IncomeExpenseTag.Name;
                        if (m_transaction.CounterpartyTag.Kind!=TagKind.Group)
                            right=m_transaction.CounterpartyTag.Name;
                        string1=left+" / "+right;
                    }

					row1Y=this.ContentRectangle.Y+VERTICAL_BORDER;

					// The date and the tag pair both start at the content's left edge, with no
					// border added.
					expenseX = dateX = this.ContentRectangle.X; 
				}
	
				// Reset even for null, so the next paint re-measures.
				sumX = 0;
            }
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

		private void RecalcProperties(Graphics _graphics)
		{
			SizeF measure = _graphics.MeasureString(sum, m_provider.GetStandardFont());
			this.row2Y = this.ContentRectangle.Bottom - measure.Height-VERTICAL_BORDER;

			// Right-aligns the sum, and row 2 is bottom-aligned using the sum's height. For
			// example, a right edge of 240 and a sum width of 50 give 190, minus
			// HORIZONTAL_BORDER.
			this.sumX = this.ContentRectangle.Right - measure.Width-HORIZONTAL_BORDER;
			// Cached on the shared provider and measured only once, from NEW_STRING. It is used to
			// stack SCHEDULED one line below NEW.
			if (m_provider.SmallFontHeight==0) m_provider.SmallFontHeight=_graphics.MeasureString(NEW_STRING, m_provider.GetSmallFont()).Height;
		}	

		public override void ControlOnPaint(PaintEventArgs e)
		{
			if (m_transaction!=null)
			{
				if (sumX==0) RecalcProperties(e.Graphics);
				Brush brush;
				
				if (m_selected) 
					brush=m_provider.GetSelectedFontBrush();
				else 
					brush=m_provider.GetDefaultBrush();

				e.Graphics.DrawString(sum, m_provider.GetStandardFont(), 
					GetSumBrush(),
					sumX, row1Y);
				e.Graphics.DrawString(date, m_provider.GetStandardFont(), brush, dateX, row1Y);
				e.Graphics.DrawString(string1, m_provider.GetStandardFont(), 
					brush,
					expenseX, row2Y);	

				// Split parts show only SPLIT. NEW and SCHEDULED appear only on top-level
				// transactions, with SCHEDULED one small-font line lower so both badges fit.
				if (m_transaction.Parent != null)
				{
					e.Graphics.DrawString(SPLIT_STRING, m_provider.GetSmallFont(), 
						m_provider.GetLongSelectedBrush(), 
						this.ClientRectangle.Width/2, row1Y);
				}
				else
				{
					if (m_transaction.IsNew)
					{
						e.Graphics.DrawString(NEW_STRING, m_provider.GetSmallFont(), 
							m_provider.GetLongSelectedBrush(), 
							this.ClientRectangle.Width/2, row1Y);
					}

					if (m_transaction.Schedule != null)
					{
						e.Graphics.DrawString(SCHEDULED_STRING, m_provider.GetSmallFont(),
							m_provider.GetSelectedBrush(),
							this.ClientRectangle.Width/2, row1Y+m_provider.SmallFontHeight);
					}
				}
			}
		}
	
		/// <summary>
		/// The order of checks matters: selection overrides the red used for negative sums, and a
		/// non-negative transfer gets the default brush instead of black.
		/// </summary>
		private Brush GetSumBrush()
		{
			if (m_transaction==null)
				return m_provider.GetDefaultBrush();
			else if (m_selected)
				return m_provider.GetSelectedFontBrush();
			else if (m_transaction.SumAccountCurrency<0)
				return m_provider.GetRedBrush();
			else if (m_transaction.IncomeExpenseTag.Category==TagCategory.Transfer)
				return m_provider.GetDefaultBrush();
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
			//-- Item has no children
			return null;
		}
	}
}
