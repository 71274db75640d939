/*
 * Shows a report as bars and lets the user drill into a bar, step back up, change period and, at
 * the lowest level, open the matching transactions. Every calculation goes through CalculateReport
 * with BindReport as the callback. BindReport either shows the result or, when a non-transaction
 * group has no entries, jumps to the transaction list. The drill path is an ArrayList stack in
 * Context under CONTEXT_KEY_DRILL_STACK. Bar clicks push onto it, while level up and Init pop from
 * it. The report itself is also kept in Context for the constructor to pick up.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.GUIScreens.BusinessControls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class ReportScreen : BaseScreen , IScreen
	{
		public const string REPORT_SCREEN_ID = "ReportScreen";

		private Report m_report;
		/// <summary>
		/// Whatever is shown now: the report group, or a PageTag when one page of bars is shown. A
		/// bar click pushes it so that level up can return to it.
		/// </summary>
		private ITag m_currentTag = null;
		/// <summary>
		/// Page to reopen after the next recalculation; LevelUpProcess sets it and BindReport
		/// resets it to null.
		/// </summary>
		private BarReportControl.PageTag m_drillPage = null;
		private LanraNia.Expenses.GUIScreens.BusinessControls.BarReportControl m_reportControl;
		private LabelButton m_levelUp;
		private StaticLabel m_periodLabel;
		private ControlBuilder m_builder;

		public ReportScreen(
			IForm _form, IBusinessLogicProvider _business)
			: base(_form , _business)
		{
			m_report = (Report) this.Context[CONTEXT_KEY_OBJECT_TO_EDIT];
		}

		public string ID
		{
			get
			{
				return REPORT_SCREEN_ID;
			}
		}

		private IReportItemControl CreateListItem(
			ControlConfig _config)
		{
			return m_builder.CreateBarReportItem(_config);
		}

		public void Construct(ScreenConfig _config , ControlBuilder _builder)
		{
			m_builder = _builder;

			m_reportControl = _builder.CreateBarReport(
				_config.GetControlConfig("report"));
			m_reportControl.CreateControls(
				_config.GetControlConfig("report_entry"),
				new BarReportControl.CreateControl(CreateListItem));
			m_reportControl.OnBarClicked += new
				LanraNia.Expenses.GUIScreens.BusinessControls.BarReportControl.OnReportBarClicked(m_reportControl_OnBarClicked);
			ChildControls.Add(m_reportControl);


			ScrollButton nextButton = _builder.CreateScrollButton(
				_config.GetControlConfig("prev"));
			nextButton.OnSmallChange += new OnControlEvent(prevPeriod);
			ChildControls.Add(nextButton);

			ScrollButton backButton = _builder.CreateScrollButton(
				_config.GetControlConfig("next"));
			backButton.OnSmallChange += new OnControlEvent(nextPeriod);
			ChildControls.Add(backButton);

			LabelButton saveButton = _builder.CreateNavButton(
				_config.GetControlConfig("close"));
			saveButton.Label = GetLocalizedString("close");
			saveButton.OnClick += new OnControlEvent(close_OnClick);
			ChildControls.Add(saveButton);

			m_levelUp = _builder.CreateNavButton(
				_config.GetControlConfig("level up"));
			// An empty label marks that there is no level to go up to.
			m_levelUp.Label = String.Empty;
			m_levelUp.OnClick += new OnControlEvent(levelUpClick);
			ChildControls.Add(m_levelUp);

			m_periodLabel = _builder.CreateLabel(
				_config.GetControlConfig("label"));
			m_periodLabel.SmallFont = true;
			ChildControls.Add(m_periodLabel);

			this.SetTitle(GetLocalizedString("report"));
		}

		private void nextPeriod(IControl _sender)
		{
			if (m_report.Period == null)
				return;

			// A period change drops the whole drill path and returns to the top group before
			// recalculating.
			ClearDrill();
			m_report.ShiftPeriod(Sign.Positive);
			m_report.Group = null;
			m_businessLogic.CalculateReport(
				m_report, new GetReportResult(BindReport));
		}

		private void prevPeriod(IControl _sender)
		{
			if (m_report.Period == null)
				return;

			ClearDrill();
			m_report.ShiftPeriod(Sign.Negative);
			m_report.Group = null;
			m_businessLogic.CalculateReport(
				m_report, new GetReportResult(BindReport));
		}

		public void Init()
		{
			ITag drillTag = GetDrillItem();
			// With no stack, the report starts fresh. When the report is an empty non-transaction
			// group, the popped tag is the group BindReport pushed before opening the
			// transactions. A second pop is then needed to reach the level the user clicked from.
			// If nothing remains, LevelUpProcess(null) resets Group to the top.
			if (drillTag == null)
			{
				m_report.Init();
				m_report.Group = null;
				m_businessLogic.CalculateReport(
					m_report, new GetReportResult(BindReport));
			}
			else if (m_report.ReportEntries.Count == 0
				&& m_report.Group.Kind != TagKind.Transaction)
				LevelUpProcess(GetDrillItem());
				// drilled into transaction list
			else
				LevelUpProcess(drillTag);
		}

		private void BindReport(Report _result)
		{
			if (this.m_disposed)
				return;
			this.m_report = _result;
			this.Context[CONTEXT_KEY_OBJECT_TO_EDIT] = m_report;
			// A group with no entries has nothing to chart, so it is pushed and the transaction
			// list opens instead.
			if (_result.ReportEntries.Count == 0
				&&_result.Group.Kind != TagKind.Transaction)
			{
				AddDrillItem(_result.Group);
				DrillToTransactions(_result.Group); // drill into transactions...
			}
			else
			{	
				this.m_reportControl.ReportItems = _result.ReportEntries;
				if (m_drillPage != null)
				{
					m_currentTag = m_drillPage;
					m_reportControl.ShowPage(m_drillPage.ID);
					m_drillPage = null;
				}
				else
				{
					m_currentTag = _result.Group;
					m_reportControl.ShowPage(0);
				}

				m_periodLabel.Label = BudgetControl.PeriodString(_result);
			}
		}

		private void DrillToTransactions(ITag _filter)
		{
			// The changes go to the result of Clone(), not to m_report.Filter. Only the ID list
			// matching the tag's category becomes the single tag ID, and budget, category, project
			// and system tags all filter by expense ID.
			ITransactionFilter filter = m_report.Filter.Clone();
			ArrayList ids = new ArrayList(1);
			ids.Add(_filter.ID);
			switch (_filter.Category)
			{
				case TagCategory.Account:
					filter.AccountIDs = ids;
					break;
				case TagCategory.Counterpart:
					filter.CounterpartIDs = ids;
					break;
				case TagCategory.Custom:
					filter.CustomIDs = ids;
					break;
				case TagCategory.Budget:
				case TagCategory.Category:
				case TagCategory.Project:
				case TagCategory.System:
					filter.ExpenseIDs = ids;
					break;
			}
			// DrilledTransactionsScreen reads this entry and clears it in its constructor.
			Context[CONTEXT_KEY_SELECTED_TAG] = filter;
			this.Navigate("DrilledTransactionList");
		}

		protected override void ScreenDispose()
		{
		}

		private void close_OnClick(IControl _sender)
		{
			this.ClearDrill();
			this.NavigateBack();
		}

		private void ClearDrill()
		{
			this.Context[CONTEXT_KEY_DRILL_STACK] = null;
			m_levelUp.Label = String.Empty;
		}

		private void AddDrillItem(ITag _tag)
		{
			if (Context[CONTEXT_KEY_DRILL_STACK] == null)
			{
				Context[CONTEXT_KEY_DRILL_STACK] = new ArrayList();
				m_levelUp.Label = GetLocalizedString("level up");
			}
			ArrayList drillList =(ArrayList) Context[CONTEXT_KEY_DRILL_STACK];
			drillList.Add(_tag);
		}

		private ITag GetDrillItem()
		{
			ITag drillItem = null;
			if (Context[CONTEXT_KEY_DRILL_STACK] == null)
				return null;
			ArrayList drillList =
				(ArrayList) Context[CONTEXT_KEY_DRILL_STACK];
			// Example: the stack [A, B] returns B and leaves [A] with the label shown. The stack
			// [A] returns A, removes the stack and blanks the label. A missing or empty stack
			// returns null.
			if (drillList.Count > 0)
			{
				drillItem = (ITag) drillList[drillList.Count - 1];
				drillList.RemoveAt(drillList.Count - 1);
			}
			if (drillList.Count == 0)
				ClearDrill();
			else
				m_levelUp.Label = GetLocalizedString("level up");
			return drillItem;
		}

		private void m_reportControl_OnBarClicked(ReportEntry _item)
		{
			// The current tag is pushed before every branch, so level up can return even after a
			// jump to transactions.
			this.AddDrillItem(m_currentTag);
			// A PageTag records the current group and switches the visible page without
			// recalculating. A tag with children becomes the new group, and other tags open the
			// transaction list.
			if (_item.Tag.Kind == TagKind.Transaction)
				DrillToTransactions(_item.Tag);
			else if (_item.Tag is LanraNia.Expenses.GUIScreens.BusinessControls.BarReportControl.PageTag)
			{
				((LanraNia.Expenses.GUIScreens.BusinessControls.BarReportControl.PageTag) _item.Tag).Group = m_report.Group;
				m_currentTag = _item.Tag;
				m_reportControl.ShowPage(_item.Tag.ID);
			}
			else if (_item.Tag.ChildCount > 0)
			{
				m_report.Group = _item.Tag;
				m_businessLogic.CalculateReport(
					m_report, new GetReportResult(BindReport));
			}
			else
				DrillToTransactions(_item.Tag);
		}

		private void levelUpClick(IControl _sender)
		{
			ITag drillTag = GetDrillItem();
			// Leaving a page only switches pages. A popped PageTag is shown again, and any other
			// tag means page 0.
			if (m_currentTag is BarReportControl.PageTag)
			{
				m_currentTag = drillTag;
				if (drillTag is BarReportControl.PageTag)
					m_reportControl.ShowPage(drillTag.ID);
				else
					m_reportControl.ShowPage(0);
			}
			else
				LevelUpProcess(drillTag);
		}
		private void LevelUpProcess(ITag up)
		{
			if (up is LanraNia.Expenses.GUIScreens.BusinessControls.BarReportControl.PageTag)
			{
				// A PageTag carries the group it was opened under. That group is recalculated, and
				// m_drillPage makes BindReport reopen the same page.
				m_report.Group = ((LanraNia.Expenses.GUIScreens.BusinessControls.BarReportControl.PageTag) up).Group;
				m_drillPage = (LanraNia.Expenses.GUIScreens.BusinessControls.BarReportControl.PageTag) up;
			}
			else
				m_report.Group = up;
			m_businessLogic.CalculateReport(
				m_report, new GetReportResult(BindReport));
		}
	}
}
