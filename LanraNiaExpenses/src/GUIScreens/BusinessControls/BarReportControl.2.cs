/*
 * A bar chart control that builds a fixed row or column of item controls sized to fit its own
 * area, then fills them page by page from a list of report entries. CreateControls must run before
 * ShowPage or painting, because both read the array of bars it builds. ShowPage scales every bar
 * against the first entry's sum. When more entries remain than fit, the last bar shows their total
 * under a PageTag. Clicks on a bar are raised as OnBarClicked with that bar's entry, while push
 * and leave only repaint.
 */
using System;
using System.Windows.Forms;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.Core;
using System.Collections;
using CompactSerialization;
using CompactSerialization.IO;
namespace LanraNia.Expenses.GUIScreens.BusinessControls{
	public sealed class BarReportControl:BaseControl{
	#region Variables
		public static string OTHERS_GROUP_LABEL="...";
		ArrayList m_reportItems;
		IReportItemControl[] m_visibleControls;
	#endregion
		public BarReportControl(string _id,IGraphicsProvider _provider):
			base(_id,_provider){
		}
		public ArrayList ReportItems{get{return m_reportItems;} 
			set{m_reportItems=value;}}
	#region CreateControls 
		
		public void CreateControls(ControlConfig _template,CreateControl _creator){
			ControlConfig _clone = _template;
			int _maxCount=0;
			switch(this.Direction){
				case Direction.Up:
				case Direction.Down:
					// Integer division, so leftover space is unused: a height of 200 with a
					// 45-high template gives 4 bars. A direction matching no case leaves the count
					// at 0.
					_maxCount=this.Height/_template.Height;
					break;
				case Direction.Left:
				case Direction.Right:
					_maxCount=this.Width/_template.Width;
					break;
			}
			m_visibleControls = new IReportItemControl[_maxCount];
			for(int i=0;i<_maxCount;i++)
			{
				// Each bar gets its own clone with the index appended to its id, so "bar" becomes
				// "bar0", "bar1" and so on.
				_clone=_template.Clone();
				_clone.ControlID+=i.ToString();
				switch(this.Direction){
					case Direction.Down:
						// Down and Right step forward from the template position by one bar size
						// per index, while Up and Left step backward.
						_clone.Y+=_clone.Height*i;
						break;
					case Direction.Left:
						_clone.X-=_clone.Width*i;
						break;
					case Direction.Right:
						_clone.X+=_clone.Width*i;
						break;
					case Direction.Up:
						_clone.Y-=_clone.Height*i;
						break;
				}
				m_visibleControls[i]=_creator(_clone);
				m_visibleControls[i].Parent=this;
				m_visibleControls[i].OnClick+=new OnControlEvent(bar_OnClick);
				m_visibleControls[i].OnPushed+=new OnControlEvent(bar_OnPushed);
				m_visibleControls[i].OnLeave+=new OnControlEvent(bar_OnLeave);
				// Colours are indexed by bar position, so ChartColors must hold at least as many
				// entries as there are bars. Its last entry is the negative colour for every bar.
				m_visibleControls[i].SetItemColor(m_provider.ChartColors[i]);
				m_visibleControls[i].SetNegativeColor(m_provider.ChartColors[m_provider.ChartColors.Length-1]);
			}
		}

		private void bar_OnLeave(IControl _sender){
			this.Invalidate();
		}
		private void bar_OnPushed(IControl _sender){
			this.Invalidate();
		}

		private void bar_OnClick(IControl _sender){
			// The bar's bound Object is cast to ReportEntry, which covers the Others bar too. An
			// empty bar passes null.
			this.RaiseBarClick((ReportEntry)((IBusinessControl)_sender).Object);
		}
		#endregion
	#region PageTag class
		/// <summary>
		/// Minimal tag used only to label the Others bar: most members return fixed values, ID is
		/// the page number, Name is the label, and serialization reads and writes nothing.
		/// </summary>
		public class PageTag:ITag,ICompactSerializable,IDObject{
			string m_label;
			int m_page;
			public ITag Group=null;
			public PageTag(string _label,int _pageNr){
				m_label=_label;
				m_page=_pageNr;
			}
			#region ITag Members

			public int ChildCount
			{
				get {
					return 0;
				}
			}

			public TagKind Kind
			{
				get {
					return default(TagKind);
				}
			}

			public bool HasParent(ITag _parent)
			{
				return false;
			}

			public ITag Root
			{
				get {
					return null;
				}
			}

			public int ParentCount
			{
				get {
					return 0;
				}
			}

			public string Name
			{
				get {
					return m_label;
				}
				set {
				}
			}

			public override string ToString()
			{
				return this.Name;
			}

			public Currency Currency
			{
				get {
					return null;
				}
				set {
				}
			}

			public CurrencySum GetBeginningBalance()
			{
				return null;
			}

			public bool Default
			{
				get {
					return false;
				}
			}

			public CurrencySum GetBalance()
			{
				return null;
			}

			public ITag Parent
			{
				get {
					return null;
				}
			}

			public Sign Sign
			{
				get {
					return Sign.Debit;
				}
			}

			public TagCategory Category
			{
				get {
					return TagCategory.Pages;
				}
			}

			#endregion

			#region ICompactSerializable Members

			public void Serialize(CompactBinaryWriter writer)
			{
			}

			public void Deserialize(CompactBinaryReader reader, int applicationVersion)
			{
			}

			#endregion

			#region IDObject Members

			public int ID
			{
				get {
					return m_page;
				}
			}

			#endregion

		}
		#endregion

		#region PaintingEvents

		public override void ControlOnPaint(PaintEventArgs e){
			for(int i=0;i<m_visibleControls.Length;i++)
				m_visibleControls[i].OnPaint(e);
		}
		public override void ControlOnPaintBackground(PaintEventArgs e){
		}
		#endregion

		public override void ControlOnMouseDown(MouseEventArgs e){
		}

		public override void ControlOnMouseUp(MouseEventArgs e){
		}

		public override void ControlOnMouseLeave(MouseEventArgs e){
		}
		public override void ControlOnMouseEnter(MouseEventArgs e){
		}
		public override void ControlDispose(){}
		public override void ControlSetConfig(ControlConfig config){}

		protected override IControl GetCapturingControl(MouseEventArgs e){
			return this.DefaultGetCapturingControl(e);
		}
		#region OnReportBarClicked event
		public delegate void  OnReportBarClicked(ReportEntry _item);
		public event BarReportControl.OnReportBarClicked OnBarClicked;
		private void RaiseBarClick(ReportEntry _item){
			if(OnBarClicked!=null)
				OnBarClicked(_item);
		}
		#endregion
		public delegate IReportItemControl CreateControl(ControlConfig _config);
		
		/// <summary>
		/// Pages advance by one less than the bar count because the last slot is kept for Others:
		/// with 5 bars, page 2 starts at entry 8.
		/// </summary>
		public void ShowPage(int _pageNr){
			int _barcount = m_visibleControls.Length;
			int _initial = (_barcount-1)*_pageNr;
			decimal _maxSum =(m_reportItems.Count==0)?0:
				((ReportEntry)m_reportItems[0]).Sum.Sum;
			// Only taken when entries outnumber the remaining bars. With 5 bars, page 0 and 7
			// entries, bars 0 to 3 show entries 0 to 3 and bar 4 sums entries 4 to 6. With exactly
			// 5 entries, the else branch shows all five.
			if(m_reportItems.Count>(_initial+_barcount)){
				int i;
				for(i=0;i<_barcount-1;i++)
				{
					m_visibleControls[i].SetMaxRange(_maxSum);
					m_visibleControls[i].Object = m_reportItems[i+_initial];
				}
				m_visibleControls[i].SetMaxRange(_maxSum);
				// The total takes the currency of the first remaining entry and adds the later
				// amounts to it unchanged.
				CurrencySum _currencySum = new CurrencySum(((ReportEntry)m_reportItems[i+_initial]).Sum.Currency,0);
				for(int j=i+_initial;j<m_reportItems.Count;j++)
				{
					_currencySum.Sum+=((ReportEntry)m_reportItems[j]).Sum.Sum;
				}
				// The label tag gets the next page number, the page where the summed entries
				// start.
				m_visibleControls[i].Object = new ReportEntry(new PageTag(OTHERS_GROUP_LABEL,_pageNr+1),_currencySum);
			}
			else
			{
				int i;
				// Fills whatever entries remain, then clears the unused bars. Cleared bars keep
				// their previous range.
				for(i=0;(i+_initial)<m_reportItems.Count;i++)
				{
					m_visibleControls[i].SetMaxRange(_maxSum);
					m_visibleControls[i].Object = m_reportItems[i+_initial];
				}
				for(;i<_barcount;i++)
				{
					m_visibleControls[i].Object=null;
				}
			}
			this.Invalidate();
		}
	}
}
