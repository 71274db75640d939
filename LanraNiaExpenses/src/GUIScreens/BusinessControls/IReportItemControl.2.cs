using System.Drawing;

using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.Core;

namespace LanraNia.Expenses.GUIScreens.BusinessControls
{
    /// <summary>
    /// Report item control
    /// </summary>
    public interface IReportItemControl : IBusinessControl, IControl
    {
        /// <summary>
        /// Report entry
        /// </summary>
        ReportEntry Entry { get; set;}
        /// <summary>
        /// Set maximum range for rectangle
        /// </summary>
        /// <param name="_val"></param>
        void SetMaxRange(decimal _val);
        /// <summary>
        /// Set color for rectangle
        /// </summary>
        /// <param name="_col"></param>
        void SetItemColor(Color _col);
        /// <summary>
        /// Set color for label
        /// </summary>
        /// <param name="_col"></param>
        void SetLabelColor(SkinColor _col);
        /// <summary>
        /// Set color for negative rectangle when 2 directional chart type is selected
        /// </summary>
        /// <param name="_col"></param>
        void SetNegativeColor(Color _col);
    }
}
