/*
 * List-item control for a TransactionEntry, laid out in two rows. The first row has the date at
 * the left, the sum at the right and small markers in the middle; the second row holds a line of
 * tag names. Setting Object builds the strings and fixes the first row's y and the left x. The
 * sum's x and the second row's y need a Graphics, so they are computed on the first
 * ControlOnPaint, and a sumX of 0 marks them as not yet computed. The small font height is cached
 * on the graphics provider, so it is measured once for all controls sharing that provider.
 * Selection is set from outside and changes the background and the text brushes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;

namespace LanraNia.Expenses.GUIScreens.BusinessControls
{
    /// <summary>
    /// Наследует <see cref="BaseControl"/>. Используется для вывода информации о транзакции в виде элементов списка 
    /// транзакций <see cref="TransactionListView"/>.
    /// </summary>
    public sealed class TransactionControl: BaseControl, IBusinessControl
    {
        /// <summary>
        /// Marker texts shared by all instances and drawn in the small font; NEW_STRING is also the
        /// text measured to get the small font height.
        /// </summary>
        public static string NEW_STRING;
        public static string SCHEDULED_STRING;
        public static string SPLIT_STRING;

        private TransactionEntry m_transaction;
        private string sum;
        private string date;
        private string tagLine;
        /// <summary>
        /// Zero means sumX and row2Y still need computing.
        /// </summary>
        private float sumX;
        private float row2Y;
        private float row1Y;
        private float dateX;
        private float expenseX;

        private bool m_selected = false;

        public TransactionControl(string _id, IGraphicsProvider _provider):
            base(_id, _provider)
        {
        }

        #region IBusinessControl implementation
        public void Init()
        {
        }
        public object Object
        {
            get 
            {
                return m_transaction;
            }
            set
            {
                // A value that is not a TransactionEntry becomes null, and then only the
                // background is painted.
                m_transaction = value as TransactionEntry;
                if(m_transaction != null)
                {
                    // The display strings are built only here, so later changes to the transaction
                    // show only after Object is set again.
                    sum = m_transaction.SumAccountCurrencyToString();
                    date = m_transaction.Date.ToString();
                    // A transaction whose income/expense tag is the transfer tag is a transfer, so both
                    // account names are shown instead.
                    if(m_transaction.IncomeExpenseTag.Category == TagCategory.Transfer)
                    {
                        //Если Transfer, то выводим имя счета откуда и счета куда переводим средства
                        tagLine = m_transaction.CounterpartyTag.Name + " -> " + m_transaction.AccountTag.Name;
                    }
                    else
                    {
                        // "-" stays in place when the matching tag is a root tag.
                        string incomeExpenseName = "-"; //IncomeExpense
                        string counterpartyName = "-"; //Counterparty
                        // A root income/expense tag is still named when its category is Split.
                        if(m_transaction.IncomeExpenseTag.Kind != TagKind.Root || m_transaction.IncomeExpenseTag.Category == TagCategory.Split)
                        {
                            incomeExpenseName = m_transaction.IncomeExpenseTag.Name;
                        }
                        // For example, a root non-split income/expense tag with a counterparty
                        // named "Shop" gives the line "- / Shop".
                        if(m_transaction.CounterpartyTag.Kind != TagKind.Root)
                        {
                            counterpartyName = m_transaction.CounterpartyTag.Name;
                        }

                        tagLine = incomeExpenseName + " / " + counterpartyName;
                    }

                    row1Y = ContentRectangle.Y + BaseControl.VERTICAL_BORDER;
                    // The date and the tag line share the content rectangle's left edge, with no
                    // border inset.
                    dateX = ContentRectangle.X;
                    expenseX = dateX; 
                }
                // Cleared even when the object is null, so the next paint always remeasures.
                sumX = 0 ;
            }
        }
        public bool Selected
        {
            get { return m_selected; }
            set { m_selected = value; }
        }
        #endregion

        public override void ControlOnPaintBackground(PaintEventArgs e)
        {
            if(m_selected)
            {
                m_provider.DrawRoundRectangle(ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());
            }
            else
            {
                e.Graphics.DrawLine(m_provider.GetDefaultPen(), ContentRectangle.X, ClientRectangle.Bottom,
                    ContentRectangle.X + ContentRectangle.Width, ClientRectangle.Bottom);
            }
        }

        private void RecalcProperties(Graphics _graphics)
        {
            // The sum's standard-font height also places the second row: with a content bottom of
            // 50 and a height of 14, row2Y is 36 minus VERTICAL_BORDER. With a right edge of 240
            // and a width of 60, the sum starts at 180 minus HORIZONTAL_BORDER.
            SizeF size = _graphics.MeasureString(sum, m_provider.GetStandardFont());
            row2Y = ContentRectangle.Bottom - size.Height - BaseControl.VERTICAL_BORDER;
            sumX = ContentRectangle.Right - size.Width - BaseControl.HORIZONTAL_BORDER;

            // Zero means the small font height has not been measured yet; it is stored on the
            // provider and shared.
            if(m_provider.SmallFontHeight == 0)
            {
                m_provider.SmallFontHeight = _graphics.MeasureString(TransactionControl.NEW_STRING, m_provider.GetSmallFont()).Height;
            }
        }

        public override void ControlOnPaint(PaintEventArgs e)
        {
            if(m_transaction != null)
            {
                if(sumX == 0)
                {
                    RecalcProperties(e.Graphics);
                }

                Brush textBrush;
                if(m_selected)
                {
                    textBrush = m_provider.GetSelectedFontBrush();
                }
                else
                {
                    textBrush = m_provider.GetDefaultBrush();
                } 

                // The sum uses GetSumBrush rather than textBrush, so its colour can follow its
                // sign.
                e.Graphics.DrawString(sum, m_provider.GetStandardFont(), GetSumBrush(), sumX, row1Y);
                e.Graphics.DrawString(date, m_provider.GetStandardFont(), textBrush, dateX, row1Y);
                e.Graphics.DrawString(tagLine, m_provider.GetStandardFont(), textBrush, expenseX, row2Y);

                // A transaction with a Parent shows only the split marker; the early return skips
                // the new and scheduled markers.
                if(m_transaction.Parent != null)
                {
                    e.Graphics.DrawString(TransactionControl.SPLIT_STRING, m_provider.GetSmallFont(),
                        m_provider.GetLongSelectedBrush(), (ClientRectangle.Width / 2), row1Y);
                    return;
                }
                else if(m_transaction.IsNew)
                {
                    e.Graphics.DrawString(TransactionControl.NEW_STRING, m_provider.GetSmallFont(),
                        m_provider.GetLongSelectedBrush(), (ClientRectangle.Width / 2), row1Y);
                }

                // The scheduled marker goes one small-font line below the middle marker, so it
                // stacks under the new marker when both apply.
                if(m_transaction.Schedule != null)
                {
                    e.Graphics.DrawString(TransactionControl.SCHEDULED_STRING, m_provider.GetSmallFont(),
                        m_provider.GetSelectedBrush(), (ClientRectangle.Width / 2), row1Y + m_provider.SmallFontHeight);
                }
            }
        }

        /// <summary>
        /// Checks run in this order: no transaction, selected, negative sum, transfer, and
        /// otherwise black. An unselected transfer with a negative sum is therefore red, because
        /// the sign is tested before the category.
        /// </summary>
        private Brush GetSumBrush()
        {
            if(m_transaction == null)
            {
                return m_provider.GetDefaultBrush();
            }
            else if(m_selected)
            {
                return m_provider.GetSelectedFontBrush();
            }
            else if(m_transaction.SumAccountCurrency < 0)
            {
                return m_provider.GetRedBrush();
            }
            else if(m_transaction.IncomeExpenseTag.Category == TagCategory.Transfer)
            {
                return m_provider.GetDefaultBrush();
            }
            else
            {
                return m_provider.GetBlackBrush();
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

        /// <summary>
        /// Entering does not raise Pushed, unlike mouse down.
        /// </summary>
        public override void ControlOnMouseEnter(MouseEventArgs e)
        {
            //do nothing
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
    }
}
