/*
 * Seven sticky buttons, one per weekday in order from the shared format's first day of week, let
 * the user pick one day or a set of days. In one-day mode a click clears the other buttons. In
 * multi-day mode, a click that leaves nothing selected reselects the clicked button. Each button
 * keeps its DayOfWeek in Object, which Result reads and writes. After each click the picker
 * repaints and raises its own click.
 */
using System;
using System.Collections;

using Menus;
using PocketNativeInterface;
using CoreLib;
using DBControls.HelpFunctions;
using LanraNia.Expenses.Controller;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	public sealed class DayOfWeekPicker : Menus.BaseControl
	{
		public LabelButton[] DayButtons = new LabelButton[7];

		private bool m_oneDay = true;

		public DayOfWeekPicker( 
			string _id,
			IGraphicsProvider _provider) : base(_id, _provider)
		{
		}

		public void Init()
		{
			System.DayOfWeek day;
			for(int i = 0 ; i < DayButtons.Length ; i ++)
			{
				// Wraps past Saturday: with Monday first, i = 6 gives 1 + 6 = 7, which becomes 0,
				// Sunday.
				day = (System.DayOfWeek)
					((int)DatePicker.s_format.FirstDayOfWeek + i < 7 ?
					((int)DatePicker.s_format.FirstDayOfWeek + i) :
					((int)DatePicker.s_format.FirstDayOfWeek + i - 7));

				LabelButton btn = DayButtons[i];
				btn.Parent = this;
				btn.Sticky = true;
				// Sets AlwaysSelected only in one-day mode; otherwise the value set by the OneDay
				// setter stays.
				if(OneDay)
					btn.AlwaysSelected = OneDay;
				btn.Object = day;
				// Names are indexed by DayOfWeek value, not by button position, so they follow the
				// rotated order.
				btn.Label = DatePicker.s_format.AbbreviatedDayNames[(int)day];
				btn.OnLeave += new Menus.OnControlEvent(Redraw);
				btn.OnPushed += new Menus.OnControlEvent(Redraw);
				btn.OnClick += new OnControlEvent(dayButtonClick);
			}
		}

		private void dayButtonClick(IControl _sender)
		{
			if(OneDay)
				SetSelection(_sender);
			else
				EnsureOneSelected(_sender);

			Invalidate();
			
			RaiseClick();
		}

		private void EnsureOneSelected(IControl _sender)
		{
			// If any button is still selected the click stands; otherwise the sender is selected
			// again, so multi-day mode never ends with zero days.
			for(int i = 0 ; i < DayButtons.Length ; i ++)
				if(DayButtons[i].Selected)
					return;

			(_sender as LabelButton).Selected = true;
		}

		/// <summary>
		/// Days come back in button order, starting from the first day of week rather than in
		/// DayOfWeek order; an empty array means none is selected.
		/// </summary>
		public System.DayOfWeek[] Result
		{
			get
			{
				ArrayList days = new ArrayList();

				int day;
				for(day = 0 ; day < DayButtons.Length ; day ++)
					if(DayButtons[day].Selected)
						days.Add(DayButtons[day].Object);

				System.DayOfWeek[] ret = new System.DayOfWeek[days.Count];
				days.CopyTo(ret);

				return ret;
			}
			set
			{
				// Every button is cleared first, so days missing from the value end up unselected;
				// duplicates in the value do no harm.
				for(int i = 0 ; i < DayButtons.Length ; i ++)
				{
					DayButtons[i].Selected = false;
					for(int j = 0 ; j < value.Length ; j ++)
						if((System.DayOfWeek)DayButtons[i].Object == value[j])
							DayButtons[i].Selected = true;
				}

				this.Invalidate();
			}
		}

		/// <summary>
		/// Plase set this boolean property before Init will be called
		/// </summary>
		public bool OneDay
		{
			get {return m_oneDay;}
			set 
			{
				m_oneDay = value;
				// Writes AlwaysSelected on every button, so all array elements must already be
				// assigned.
				for(int i = 0 ; i < DayButtons.Length ; i ++)
					DayButtons[i].AlwaysSelected = m_oneDay;
			}
		}

		#region IControl Members

		public override void ControlOnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			for(int i = 0 ; i < ChildControls.Count ; i ++)
				ChildControls[i].OnPaint(e);
		}

		public override void ControlOnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
		}

		public override void ControlOnMouseDown (System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseUp (System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseLeave(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseEnter(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlDispose()
		{
		}

		public override void ControlSetConfig(ControlConfig config)
		{
		}

		protected override IControl GetCapturingControl(System.Windows.Forms.MouseEventArgs e)
		{
			return DefaultGetCapturingControl(e);
		}

		#endregion

		private void Redraw(IControl _sender)
		{
			Invalidate();
		}

		private void SetSelection(IControl _sender)
		{
			// Deselects every button except the sender and leaves the sender's own state as it is.
			for(int i = 0 ; i < DayButtons.Length ; i ++)
				if(DayButtons[i] != _sender)
					DayButtons[i].Selected = false;
		}
	}
}
