/*
 * Contract for a business control that shows one ReportEntry, with setters for its range maximum
 * and for the colours of the item, its label and negative values.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens.BusinessControls
{
public interface IReportItemControl : IBusinessControl
	{
		ReportEntry	Entry { get ; set ; }
		void		SetMaxRange(decimal _val);
		void		SetItemColor(Color _col);
		void		SetLabelColor(SkinColor _col);
		void		SetNegativeColor(Color _col);
	}
}
