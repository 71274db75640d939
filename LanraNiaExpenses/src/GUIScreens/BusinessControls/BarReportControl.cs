/*
 * Lays out a row or column of report-item controls that fills this control's size in its
 * Direction, then pages a list of ReportEntry objects onto them. CreateControls must run before
 * ShowPage or painting, since both read the array it builds. ShowPage fills all but the last slot
 * with entries and folds the rest into an extra entry that points to the next page. Clicks on any
 * bar are forwarded as OnBarClicked with that bar's entry, and painting is handed to each child in
 * turn.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.Core;

namespace LanraNia.Expenses.GUIScreens.BusinessControls
{
	public sealed class BarReportControl : BaseControl
	{
		public BarReportControl(string _id, IGraphicsProvider _provider)
			: base(_id, _provider)
		{
		}

		/// <summary>
		/// Name shown on the last bar of a page when it holds the total of all items that did not
		/// fit.
		/// </summary>
		public static string OTHERS_GROUP_LABEL = "...";

		/// <summary>
		/// ShowPage scales every bar against the sum of the entry at index 0, so that entry's sum
		/// sets the full bar length.
		/// </summary>
		ArrayList m_reportItems;

		public ArrayList ReportItems
		{
			get { return m_reportItems; }
			set { m_reportItems = value; }
		}


		public delegate IReportItemControl CreateControl(ControlConfig _config);

		IReportItemControl[] m_visibleControls;

		public void CreateControls(ControlConfig _template, CreateControl _creator)
		{
			ControlConfig conf = _template;

			int numberOfControls = 0;
			switch (Direction)
			{
				case Direction.Down:
				case Direction.Up:
					// Integer division: a height of 200 with a template height of 30 gives 6
					// controls, and the last 20 pixels stay empty. A Direction outside these four
					// cases gives zero controls.
					numberOfControls = Height / _template.Height ;
					break;
				case Direction.Left:
				case Direction.Right:
					numberOfControls = Width / _template.Width ;
					break;
			}

			m_visibleControls = new IReportItemControl[numberOfControls];

			for (int i = 0; i < numberOfControls; i++)
			{
				// Each clone gets the index appended to its ID ("bar" becomes "bar0", "bar1", …)
				// and is shifted i steps from the template position. Up and Left step backwards
				// from it.
				conf = _template.Clone();
				conf.ControlID += i.ToString();
				switch (Direction)
				{
					case Direction.Down:
						conf.Y += conf.Height * i;
						break;
					case Direction.Left:
						conf.X -= conf.Width * i;
						break;
					case Direction.Right:
						conf.X += conf.Width * i;
						break;
					case Direction.Up:
						conf.Y -= conf.Height * i;
						break;
				}
				m_visibleControls[i] = _creator(conf);
				m_visibleControls[i].Parent = this;
				// Only clicks reach the owner; push and leave just repaint this control.
				m_visibleControls[i].OnClick += new OnControlEvent(bar_OnClick);
				m_visibleControls[i].OnPushed += new OnControlEvent(bar_OnPushed);
				m_visibleControls[i].OnLeave +=new OnControlEvent(bar_OnLeave);

				// Bar i takes colour i of the provider's chart palette, and every bar shares the
				// palette's last colour for negative sums.
				m_visibleControls[i].SetItemColor(m_provider.ChartColors[i]);
				m_visibleControls[i].SetNegativeColor(m_provider.ChartColors[m_provider.ChartColors.Length - 1]);
			}
		}

		void bar_OnLeave(IControl _sender)
		{
			this.Invalidate();
		}

		void bar_OnPushed(IControl _sender)
		{
			this.Invalidate();
		}

		void bar_OnClick(IControl _sender)
		{
			// For the summary bar the entry's tag is a PageTag whose ID is the page it leads to,
			// so a handler can tell it apart from a real item.
			RaiseBarClick((ReportEntry)((IBusinessControl)_sender).Object);
		}

		public override void ControlOnPaint(PaintEventArgs e)
		{
			for (int i = 0; i < m_visibleControls.Length; i++)
			{
				m_visibleControls[i].OnPaint(e);
			}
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
			return this.DefaultGetCapturingControl(e);
		}

		public delegate void OnReportBarClicked(ReportEntry _item);

		public event OnReportBarClicked OnBarClicked;

		private void RaiseBarClick(ReportEntry _item)
		{
			if (OnBarClicked != null)
				OnBarClicked(_item);
		}

		/// <summary>
		/// Minimal ITag for the summary bar. Name returns the label and ID returns a page number.
		/// Every other member returns a fixed default, the setters ignore their value, and
		/// serialization writes and reads nothing.
		/// </summary>
		public class PageTag : ITag
		{
			private string m_label;
			private int m_page;

			public PageTag(string _label, int _pageNr)
			{
				m_label = _label;
				m_page = _pageNr;
			}

			public ITag Group = null;

			#region ITag Members

			public int ChildCount
			{
				get { return 0; }
			}

			public TagKind Kind
			{
				get { return TagKind.User; }
			}

			public bool HasParent(ITag _parent)
			{
				return false;
			}

			public ITag Root
			{
				get { return null; }
			}

			public int ParentCount
			{
				get { return 0; }
			}

			public string Name
			{
				get
				{
					return m_label;
				}
				set
				{
				}
			}

			public override string ToString()
			{
				return this.Name;
			}

			public Currency Currency
			{
				get
				{
					return null;
				}
				set
				{

				}
			}

			public CurrencySum GetBeginningBalance()
			{
				return null;
			}

			public bool Default
			{
				get { return false; }
			}

			public CurrencySum GetBalance()
			{
				return null;
			}

			public ITag Parent
			{
				get { return null; }
			}

			public Sign Sign
			{
				get { return Sign.Plus; }
			}

			public TagCategory Category
			{
				get { return TagCategory.Expense; }
			}

			#endregion

			#region ICompactSerializable Members

			public void Serialize(CompactSerialization.IO.CompactBinaryWriter writer)
			{
			}

			public void Deserialize(CompactSerialization.IO.CompactBinaryReader reader, int applicationVersion)
			{
			}

			#endregion

			#region IDObject Members

			public int ID
			{
				get { return m_page; }
			}

			#endregion
		}

		public void ShowPage(int _pageNr)
		{
			int displayCount = m_visibleControls.Length;
			// Each page shows displayCount - 1 real items because the last slot is kept for the
			// summary bar. With 5 controls, page 2 starts at item 8.
			int startIndex = (displayCount - 1) * _pageNr;
			decimal maxRange = m_reportItems.Count == 0 ? 0 : ((ReportEntry)m_reportItems[0]).Sum.Sum;

			// The summary bar is needed only when items remain beyond this page. With 5 controls
			// and 12 items, page 0 shows items 0–3 and a summary of items 4–11 tagged page 1. Page
			// 2 (12 > 13 is false) shows items 8–11 and clears slot 4.
			if (m_reportItems.Count > startIndex + displayCount)
			{
				int i = 0;
				for (; i < displayCount - 1; i++)
				{
					m_visibleControls[i].SetMaxRange(maxRange);
					m_visibleControls[i].Object = m_reportItems[i + startIndex];
				}
				m_visibleControls[i].SetMaxRange(maxRange);

				// The currency of the total comes from the first folded item; only the Sum values
				// of the later items are added to it.
				CurrencySum othersSum = new CurrencySum(((ReportEntry)m_reportItems[i + startIndex]).Sum.Currency, 0);
				for (int j = i + startIndex; j < m_reportItems.Count; j++)
				{
					othersSum.Sum += ((ReportEntry)m_reportItems[j]).Sum.Sum;
				}
				m_visibleControls[i].Object = new ReportEntry(new PageTag(OTHERS_GROUP_LABEL, _pageNr + 1), othersSum);
			}
			else
			{
				int i = 0;

				for (; i + startIndex < m_reportItems.Count; i++)
				{
					m_visibleControls[i].SetMaxRange(maxRange);
					m_visibleControls[i].Object = m_reportItems[i + startIndex];
				}
				for (; i < displayCount; i++)
				{
					// A null Object makes the item control paint nothing.
					m_visibleControls[i].Object = null;
				}
			}
			this.Invalidate();
		}
	}
}
