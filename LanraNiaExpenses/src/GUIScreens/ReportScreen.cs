/*
 * Shows a Report as bars and lets the user drill down through groups, pages and transactions. The
 * Report comes from Context, and each calculation goes through CalculateReport, with BindReport
 * storing the result and showing it. Clicking a bar pushes the current tag onto a drill stack kept
 * in Context. It then shows a page, recalculates for a child group or opens
 * DrilledTransactionsScreen with a narrowed filter. Level up and Init pop that stack to restore
 * the earlier level, including after returning from the transactions screen. Moving to the
 * previous or next period clears the stack.
 */
using System;
using System.Collections;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.GUIScreens.BusinessControls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	/// <summary>
	/// Bar report screen
	/// </summary>
	public sealed class ReportScreen : BaseScreen, IScreen
	{
		#region Constructors and properties=====================================================

		/// <summary>
		/// This is the group or PageTag on display, and it is pushed onto the drill stack when a
		/// bar is clicked.
		/// </summary>
		private ITag m_currentTag = null;

		/// <summary>
		/// Constructs ReportScreen
		/// </summary>
		public ReportScreen(IForm _form,IBusinessLogicProvider _business):base(_form,_business)
		{
			// NavigateToReport stores the report here; the direct cast throws if the slot holds
			// another type.
			m_report = (Report)Context[CONTEXT_KEY_OBJECT_TO_EDIT];
		}

		/// <summary>
		/// Screen's identification
		/// </summary>
		public string ID{get{return REPORT_SCREEN_ID;}}

		/// <summary>
		/// Screen's identification value
		/// </summary>
		public const string REPORT_SCREEN_ID = "ReportScreen";

		#endregion

		#region Construction, initialization and background work================================

		// A report.
		private Report m_report;
		// The report control.
		private BarReportControl m_reportControl;
		// Labels.
		private LabelButton m_levelUp;
		private StaticLabel m_periodLabel;

		private ControlBuilder m_builder;
		/// <summary>
		/// A page to reopen after the next BindReport. LevelUpProcess sets it and BindReport clears
		/// it once it has been used.
		/// </summary>
		private BarReportControl.PageTag m_drillPage = null;


		private IReportItemControl CreateListItem(ControlConfig _config)
		{
			return m_builder.CreateBarReportItem(_config);
		}

		/// <summary>
		/// Builds screen form elements
		/// </summary>
		/// <param name="_config"></param>
		/// <param name="_builder"></param>
		public void Construct(ScreenConfig _config,ControlBuilder _builder)
		{
			m_builder = _builder;

			// Create the Bar Report control.
			m_reportControl = _builder.CreateBarReport(_config.GetControlConfig("report"));
			m_reportControl.CreateControls(_config.GetControlConfig("report_entry"), new BarReportControl.CreateControl(this.CreateListItem));
			// Bar clicks drive all drill-down, through m_reportControl_OnBarClicked.
			m_reportControl.OnBarClicked += new BarReportControl.OnReportBarClicked(m_reportControl_OnBarClicked);
			ChildControls.Add(m_reportControl);

			// Create previous button.
			ScrollButton prev = _builder.CreateScrollButton(_config.GetControlConfig("prev"));
			// Only the small-change event is wired, so each press moves by one period.
			prev.OnSmallChange+=new OnControlEvent(this.prevPeriod);
			ChildControls.Add(prev);

			// Create next button.
			ScrollButton next = _builder.CreateScrollButton(_config.GetControlConfig("next"));
			next.OnSmallChange+=new OnControlEvent(this.nextPeriod);
			ChildControls.Add(next);

			// Create Close button.
			LabelButton close=_builder.CreateNavButton(_config.GetControlConfig("close"));
			close.Label=GetLocalizedString("close");
			close.OnClick+=new OnControlEvent(this.close_OnClick);
			ChildControls.Add(close);

			// Level up button.
			m_levelUp = _builder.CreateNavButton(_config.GetControlConfig("level up"));
			// The label stays empty while the drill stack is empty, and AddDrillItem and
			// GetDrillItem set the text.
			m_levelUp.Label = String.Empty;
			m_levelUp.OnClick += new OnControlEvent(this.levelUpClick);
			ChildControls.Add(m_levelUp);

			// Status label.
			m_periodLabel = _builder.CreateLabel(_config.GetControlConfig("label"));
			m_periodLabel.SmallFont = true;
			ChildControls.Add(m_periodLabel);

			SetTitle(GetLocalizedString("report"));
		}

		/// <summary>
		/// Go to the next period.
		/// </summary>
		/// <param name="_sender"></param>
		private void nextPeriod(IControl _sender)
		{
			// If no period was selected, do nothing.
			if (m_report.Period == null)
				return;

			// The drill stack refers to levels of the old period, so it is dropped before
			// shifting.
			ClearDrill();
			m_report.ShiftPeriod(Sign.Plus);
			// A null group makes the new calculation start from the top level.
			m_report.Group = null;
			m_businessLogic.CalculateReport(m_report, new GetReportResult(BindReport));
		}

		/// <summary>
		/// Go to the previous period.
		/// </summary>
		/// <param name="_sender"></param>
		private void prevPeriod(IControl _sender)
		{
			// If no period was selected, do nothing.
			if (m_report.Period == null)
				return;

			ClearDrill();
			m_report.ShiftPeriod(Sign.Minus);
			m_report.Group = null;
			m_businessLogic.CalculateReport(m_report, new GetReportResult(BindReport));
		}

		/// <summary>
		/// Screen initialization
		/// </summary>
		public void Init()
		{

			// The pop returns null on first entry. After coming back from the transactions screen,
			// it returns the level that was pushed before drilling.
			ITag drillItem = GetDrillItem();

			if (drillItem == null) // initial init
			{
				m_report.Init();
				m_report.Group = null;
				m_businessLogic.CalculateReport(m_report, new GetReportResult(BindReport));
			}
			else
			{
				// When BindReport drilled straight to transactions from an empty non-root group,
				// the popped tag is that same group, so one more item is popped to reach the level
				// above it.
				if (m_report.ReportEntries.Count == 0 && m_report.Group.Kind != TagKind.Root) // Empty group content
				{
					LevelUpProcess(GetDrillItem());
				}
				else
				{
					LevelUpProcess(drillItem);
				}
			}
		}

		private void BindReport(Report _result)
		{
			if (m_disposed)
				return;
			// The result replaces the report and is written back to Context, so the report is
			// still there after navigating to transactions and back.
			m_report = _result;
			Context[CONTEXT_KEY_OBJECT_TO_EDIT] = m_report;
			// An empty non-root group has no bars to show, so its transactions open directly, and
			// the group is pushed so Init can step back past it later.
			if (_result.ReportEntries.Count == 0 && _result.Group.Kind!=TagKind.Root) // group to tansactions
			{
				AddDrillItem(_result.Group);
				DrillToTransactions(_result.Group);
				return;
			}
			else
			{
				m_reportControl.ReportItems = _result.ReportEntries;
				// May need to go to a page.
				if (m_drillPage != null)
				{
					// Reached after a level up to a page: the page becomes current and opens by
					// its ID.
					m_currentTag = m_drillPage;
					m_reportControl.ShowPage(m_drillPage.ID);
					// Don't want it any more.
					m_drillPage = null;
				}
				else
				{
					m_currentTag = _result.Group;
					m_reportControl.ShowPage(0);
				}
			}
			// The time period we are working with.
			m_periodLabel.Label = BudgetControl.PeriodString(_result);
		}


		/// <summary>
		/// Opens the transactions matching the given tag
		/// </summary>
		/// <param name="_tag"></param>
		private void DrillToTransactions(ITag _tag)
		{
			// The clone keeps the report's own filter unchanged, and the one-element list narrows
			// the copy to the single tag.
			ITransactionFilter flt = m_report.Filter.Clone();
			ArrayList ids = new ArrayList(1);
			ids.Add(_tag.ID);

			switch(_tag.Category)
			{
				case TagCategory.Account:		flt.AccountIDs    = ids; break;
				case TagCategory.Counterparty:			flt.CounterpartIDs= ids; break;
				case TagCategory.Custom:		flt.CustomIDs     = ids; break;
				// Any other category, including Expense and Income, narrows by expense IDs.
				default: flt.ExpenseIDs = ids; break;
			}
			// DrilledTransactionsScreen reads this filter in its constructor and then clears the
			// slot.
			Context[CONTEXT_KEY_SELECTED_TAG] = flt;
			Navigate(DrilledTransactionsScreen.DRILLED_TRANSACTIONS_SCREEN_ID);
		}

		/// <summary>
		/// clean up
		/// </summary>
		protected override void ScreenDispose()
		{
		}

		/// <summary>
		/// back button click event
		/// </summary>
		/// <param name="_sender"></param>
		private void close_OnClick(IControl _sender)
		{
			ClearDrill();
			NavigateBack();
		}

		private void ClearDrill()
		{
			// Setting the slot to null drops the whole stack, and the empty label shows there is
			// nothing to go up to.
			Context[CONTEXT_KEY_DRILL_STACK] = null;
			m_levelUp.Label = String.Empty;
		}

		private void AddDrillItem(ITag _tag)
		{
			// The stack is created on the first push, which is also when the level-up text
			// appears.
			if (Context[CONTEXT_KEY_DRILL_STACK] == null)
			{
				Context[CONTEXT_KEY_DRILL_STACK] = new ArrayList();
				m_levelUp.Label = GetLocalizedString("level up");
			}
			((ArrayList)Context[CONTEXT_KEY_DRILL_STACK]).Add(_tag);
		}

		/// <summary>
		/// Pops the top tag. With stack [A, B] it returns B, leaves [A] and keeps the label; with
		/// [A] it returns A and clears both the stack and the label; with no stack it returns null.
		/// </summary>
		private ITag GetDrillItem()
		{
			ITag ret = null;

			if (Context[CONTEXT_KEY_DRILL_STACK] == null)
			{
				return null;
			}
			ArrayList l = (ArrayList)Context[CONTEXT_KEY_DRILL_STACK];
			if (l.Count > 0)
			{
				ret = (ITag)l[l.Count-1];
				l.RemoveAt(l.Count-1);
			}
			if (l.Count == 0)
			{
				ClearDrill();
			}
			else
			{
				m_levelUp.Label = GetLocalizedString("level up");
			}
			return ret;
		}

		private void m_reportControl_OnBarClicked(ReportEntry _item)
		{
			// The current level is pushed before any branch, so level up or Init can come back to
			// it.
			AddDrillItem(m_currentTag);
			// A Root-kind tag goes straight to its transactions.
			if (_item.Tag.Kind == TagKind.Root)
			{
				DrillToTransactions(_item.Tag);
			}
			else
			{
				if (_item.Tag is BarReportControl.PageTag)
				{
					((BarReportControl.PageTag)_item.Tag).Group = m_report.Group;
					m_currentTag = _item.Tag;
					m_reportControl.ShowPage(_item.Tag.ID);
				}
				else
				{
					// A tag with children is recalculated as the new group; a tag without children
					// opens its transactions.
					if (_item.Tag.ChildCount > 0)
					{
						m_report.Group = _item.Tag;
						m_businessLogic.CalculateReport(m_report, new GetReportResult(BindReport));
					}
					else
					{
						DrillToTransactions(_item.Tag);
					}
				}
			}
		}

		private void levelUpClick(IControl _sender)
		{
			ITag up = GetDrillItem();
			// While a page is shown, level up only switches pages within the current data. The
			// popped tag is either another page, shown by ID, or the group, shown from page 0.
			if (m_currentTag is BarReportControl.PageTag)
			{
				m_currentTag = up;
				if (up is BarReportControl.PageTag)
				{
					m_reportControl.ShowPage(up.ID);
				}
				else
				{
					m_reportControl.ShowPage(0);
				}
			}
			else
			{
				LevelUpProcess(up);
			}
		}

		private void LevelUpProcess(ITag _up)
		{
			// For a page, the group is restored from the tag and the page is remembered so
			// BindReport reopens it after the calculation.
			if (_up is BarReportControl.PageTag)
			{
				m_report.Group = ((BarReportControl.PageTag)_up).Group;
				m_drillPage = (BarReportControl.PageTag)_up;
			}
			else
			{
				m_report.Group = _up;
			}
			m_businessLogic.CalculateReport(m_report, new GetReportResult(BindReport));
		}
		#endregion
	}
}
