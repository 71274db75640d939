/*
 * Shows a window of business objects from an IList in a fixed set of child controls and scrolls
 * that window with two ScrollButtons. The expected order is ControlSetConfig (service rows),
 * CreateControls, List, then Init; the List setter and Init return early without controls.
 * UpdatePosition clamps the window start and copies list items into the controls, while
 * UpdateSelection marks the control whose object equals SelectedObject. Clicks on rows change the
 * selection or raise a repeated-click event, and painting draws row backgrounds, scroll buttons,
 * row content, an optional loading message and a position bar.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine.Controls
{
	/// <summary>
	/// Draws a set of controls that contain object that are part of business layer.
	/// It has ability to scroll controls and select business objects.
	/// Object draws (calculates entry rows) by itslef.
	/// </summary>
	public sealed class ScrollList : BaseControl
	{
		/// <summary>
		/// Passed to CreateControls, which calls it once per row with that row's cloned and
		/// positioned config.
		/// </summary>
		public delegate IBusinessControl CreateControl(ControlConfig _config);

		/// <summary>Label displayed when list is null (loading from database)</summary>
		public static string LoadingLabel = "Loading list...";

		/// <summary> Indicates that this list should draw a "loading message" </summary>
		public static bool DisplayLoadingMessage = false;

		#region Public instance constructors
		public ScrollList(string _id, IGraphicsProvider _provider) : base(_id, _provider)
		{
		}
		#endregion

		#region Public instance members

		/// <summary>Objects</summary>
		public IList List
		{
			get { return m_list; }
			set 
			{ 
				// The value is stored even when null or when controls are missing, but big change
				// and the position bar are computed only when both exist.
				m_list = value; 
				
				if(m_list==null || m_visibleControls==null || m_visibleControls.Length < 1) return;

				// One twentieth of the list, clamped to 1..10: 150 items give 7, 500 give 10, and
				// 10 give 1.
				m_bigChange = m_list.Count/20;
				if(m_bigChange > 10) m_bigChange = 10;
				if(m_bigChange < 1) m_bigChange = 1;

				// calculate position factors
				ShowPosition = ShowPosition && m_list.Count > m_visibleControls.Length;
				if(ShowPosition)
				{
				 	// Pixels of bar travel per list item: 5 rows 20 high over 200 items give
				 	// 100/200 = 0.5, so position 40 puts the bar 20 pixels down.
				 	m_positionFactor = (float)(m_visibleControls.Length * m_visibleControls[0].Height)/(float)m_list.Count;
					// The bar height is the factor times the row count (0.5 * 5 = 2 above), never
					// less than VERTICAL_BORDER.
					this.m_posInidcatorHeight = (int)(m_positionFactor*m_visibleControls.Length);
					if(this.m_posInidcatorHeight < BaseControl.VERTICAL_BORDER) this.m_posInidcatorHeight = BaseControl.VERTICAL_BORDER;
				}
			}
		}

		/// <summary>Number of visible controls</summary>
		public int VisibleCount
		{
			get { return m_visibleControls!=null ? m_visibleControls.Length : 0; }
		}		

		/// <summary>Initializes list at a certain position</summary>
		/// <param name="_initialPosition">Position in the list, which becomes a first visible item in the list</param>
		public void Init(int _initialPosition)
		{
			// Resetting m_position to -1 makes the new position always differ from the old one, so
			// UpdatePosition also runs UpdateSelection and clears any old Selected flags.
			if(List==null || m_visibleControls==null) return;

			// calc start position
			m_position = -1;
			m_selectedObject = null;
			UpdatePosition(_initialPosition);
		}	

		/// <summary>Scroll negative button that decrement start position</summary>
		public ScrollButton ScrollNegative
		{
			get { return m_scrollNegative; }
			set 
			{ 
				// Subscribes each assignment; assigning the same button twice doubles every scroll
				// step.
				m_scrollNegative = value; 
				m_scrollNegative.OnSmallChange += new OnControlEvent(OnSmallNegative);
				m_scrollNegative.OnBigChange += new OnControlEvent(OnBigNegative);
				m_scrollNegative.OnLeave += new OnControlEvent(ListButton_OnLeave);
				m_scrollNegative.Parent = this;
			}
		}

		/// <summary>Scroll positive button that increments start position</summary>
		public ScrollButton ScrollPositive
		{
			get { return m_scrollPositive; }
			set 
			{ 
				m_scrollPositive = value; 
				m_scrollPositive.OnSmallChange += new OnControlEvent(OnSmallPositive);
				m_scrollPositive.OnBigChange += new OnControlEvent(OnBigPositive);
				m_scrollPositive.OnLeave += new OnControlEvent(ListButton_OnLeave);
				m_scrollPositive.Parent = this;
			}
		}

		/// <summary>Small change property</summary>
		public int SmallChange
		{
			get { return m_smallChange; }
			set { m_smallChange = value; }
		}

		/// <summary>Big change property</summary>
		public int BigChange
		{
			get { return m_bigChange; }
			set { m_bigChange = value; }
		}

		/// <summary>Displays position indicator</summary>
		public bool ShowPosition = true;

		/// <summary>
		/// Creates a set of controls.
		/// </summary>
		/// <param name="_template">Child controls configuration template.</param>
		/// <param name="_creator">Delegate that creates child controls at runtime.</param>
		public void CreateControls(ControlConfig _template, CreateControl _creator)
		{
			// Rows fit the list's extent in the scroll direction minus m_serviceRows: a list 200
			// high with 20-high rows and 1 service row gets 9 controls.
			ControlConfig config = _template;
			int controlCount = 0;

			// calculate number of child controls
			switch(this.Direction)
			{
				case GUIEngine.Direction.Up:
				case GUIEngine.Direction.Down:
					controlCount = this.Height / _template.Height - m_serviceRows;
					break;
				case GUIEngine.Direction.Left:
				case GUIEngine.Direction.Right:
					controlCount = this.Width / _template.Width - m_serviceRows;
					break;
			}

			// Replaces any earlier set without unsubscribing it, so call this once.
			m_visibleControls = new IBusinessControl[controlCount];
		
			for(int index = 0; index < controlCount; index++)
			{
				// clone template to config
				config = _template.Clone();

				// set unique name
				config.ControlID += index.ToString();

				// Each row is offset from the template position by its index times the row size,
				// stepping in the list's direction.
				switch(this.Direction)
				{
					case GUIEngine.Direction.Down:
						config.Y += (config.Height*index);
						break;
					case GUIEngine.Direction.Left:
						config.X -= (config.Width*index);
						break;
					case GUIEngine.Direction.Right:
						config.X += (config.Width*index);
						break;
					case GUIEngine.Direction.Up:
						config.Y -= (config.Height*index);
						break;
				}

				// init child control
				m_visibleControls[index] = _creator(config);

				m_visibleControls[index].Parent = this;
				m_visibleControls[index].OnClick += new OnControlEvent(this.ListButton_OnClick);
				m_visibleControls[index].OnPushed += new OnControlEvent(this.ListButton_OnPushed);
				m_visibleControls[index].OnLeave += new OnControlEvent(this.ListButton_OnLeave);
			}
		}

		/// <summary>
		/// Reinitializes child controls and current object level states.
		/// This method is useful when you already have displayed a set of exceptedObjects that was modified after the form was shown.
		/// </summary>
		public void RebindList()
		{
			// Uses the current start so edits to the list are shown without moving the window,
			// then refreshes Selected flags since UpdatePosition skips that when the start is
			// unchanged.
			this.UpdatePosition(m_position);
			this.UpdateSelection();
		}

		/// <summary>
		/// Event raised when selected object changes.
		/// </summary>
		public event OnControlEvent OnSelectionChanged;

		/// <summary>
		/// Event raised when selected object was clicked (a single object was clicked once).
		/// </summary>
		public event OnControlEvent OnSelectedClick;

		#endregion

		#region Private Instance Members
		private void RaiseSelectionChanged()
		{
			if(OnSelectionChanged!=null)
			{
				OnSelectionChanged(this);
			}
		}

		private void RaiseSelectedClick()
		{
			if(OnSelectedClick!=null)
			{
				OnSelectedClick(this);
			}
		}

		private void ListButton_OnPushed(IControl _sender)
		{
			this.Invalidate();
		}

		private void ListButton_OnLeave(IControl _sender)
		{
			this.Invalidate();
		}

		/// <summary>
		/// Subscribed by the scroll button setters; UpdatePosition clamps the result, so scrolling
		/// past either end stops at the end.
		/// </summary>
		public void OnSmallNegative(IControl _sender)
		{
			this.UpdatePosition(m_position - SmallChange);
		}

		public void OnBigNegative(IControl _sender)
		{
			this.UpdatePosition(m_position - BigChange);
		}
		
		public void OnSmallPositive(IControl _sender)
		{
			this.UpdatePosition(m_position + SmallChange);
		}

		public void OnBigPositive(IControl _sender)
		{
			this.UpdatePosition(m_position + BigChange);
		}

		/// <summary>Updates list's objects</summary>
		/// <param name="_newPos">New position</param>
		private void UpdatePosition(int _newPos)
		{
			// The start is clamped to 0 .. Count - VisibleCount. With 12 items and 9 rows, 5
			// becomes 3 and all 9 rows are filled; with 4 items, the start is 0 and rows 4..8 get
			// null.
			if(List==null) return;

			int oldPos = m_position;
			m_position = _newPos;

			if(m_position < 0) m_position = 0;
		
			int controlCount = VisibleCount;
			if(m_position + VisibleCount >= List.Count)
			{
				m_position = List.Count - VisibleCount;
				if(m_position < 0) m_position = 0;

				controlCount = List.Count - m_position;
			}
			for(int index = 0; index < controlCount; index++)
			{
				m_visibleControls[index].Object = List[m_position+index];
			}
			for(int index = controlCount; index < VisibleCount; index++)
			{
				m_visibleControls[index].Object = null;
			}

			// Selected flags depend on which objects sit in which rows, so they are recomputed
			// only when the window moved.
			if(m_position != oldPos) UpdateSelection();
		}

		private void SetSelectedIndex(int _pos)
		{
			// -1 clears the selection. An index outside the window scrolls it to the top, clamped
			// as in UpdatePosition. An index inside the window only rebinds.
			if(_pos == -1)
			{
				m_selectedObject = null;
				RebindList();
			}
			else if( _pos < m_position || _pos > m_position+VisibleCount)
			{
				UpdatePosition(_pos);
			}
			else
			{
				RebindList();
			}
		}

		/// <summary>Updates the state of control according to selection</summary>
		private void UpdateSelection()
		{
			if(m_visibleControls == null) return;

			for(int index = 0; index < m_visibleControls.Length; index++)
			{
				IBusinessControl control = m_visibleControls[index];
				
				// Matches by Equals, so every row holding an equal object is marked selected.
				if(SelectedObject!=null && SelectedObject.Equals(control.Object))
				{
					control.Selected = true;
				}
				else
				{
					control.Selected = false;
				}
			}
			Invalidate();
		}

		private void ListButton_OnClick(IControl _sender)
		{
			IBusinessControl clickedControl = ((IBusinessControl)_sender);

			// Rows past the end of the list hold null and ignore clicks.
			if(clickedControl.Object!=null)
			{
				if(!clickedControl.Object.Equals(SelectedObject))
				{
				
					this.m_selectedObject = clickedControl.Object;
					
					int index = -1;

					for(int i = 0; i < this.VisibleCount; ++i)
					{
						if(clickedControl.Object.Equals(m_visibleControls[i].Object))
						{
							// Converts the row to a list index; since it is inside the window,
							// SetSelectedIndex rebinds rather than scrolling.
							index = m_position + i;
							break;
						}
					}

					SetSelectedIndex(index);
					RaiseSelectionChanged();
				}
				else
				{
					// A click on the object that is already selected does not change the selection
					// and only raises OnSelectedClick.
					RaiseSelectedClick();
					Invalidate();
				}
			}
		}

		public object SelectedObject
		{
			get
			{
				return m_selectedObject;
			}
			set
			{
				m_selectedObject = value;
				if(m_selectedObject != null)
				{
					// An object not found in List gives -1, which clears the selection; a non-null
					// value needs List to be set.
					SetSelectedIndex(List.IndexOf(m_selectedObject));
				}
				else
				{
					SetSelectedIndex(-1);
				}
			}
		}
		#endregion

		#region Member variables

		/// <summary>A list that contains objects</summary>
		private IList m_list;
		/// <summary>
		/// Rows reserved from the list's extent and not turned into controls; set from
		/// ControlSetConfig and read by CreateControls.
		/// </summary>
		private int m_serviceRows = 1;
		/// <summary>
		/// Index in List of the object shown in the first row; -1 until Init or UpdatePosition sets
		/// it.
		/// </summary>
		private int m_position = -1;
		private int m_smallChange = 1;
		private int m_bigChange = 10;

		private object m_selectedObject;
		private IBusinessControl[] m_visibleControls;

		private ScrollButton m_scrollNegative;
		private ScrollButton m_scrollPositive;

		private int			m_posIndicatorWidth		= BaseControl.HORIZONTAL_BORDER;
		private int			m_posInidcatorHeight	= BaseControl.VERTICAL_BORDER;
		private float		m_positionFactor		= 0;

		/// <summary>
		/// Zero means not measured; the first loading paint computes both and they are reused
		/// afterwards.
		/// </summary>
		private float		loadingLabelX			= 0;
		private float		loadingLabelY			= 0;

		#endregion
	
		#region Interface IControl

		public override void ControlOnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// All row backgrounds are drawn before the scroll buttons and row content, so no row
			// background covers another row's content.
			for(int index = 0; index < m_visibleControls.Length; index++)
			{
				m_visibleControls[index].OnPaintBackground(e);
			}

			if(m_scrollNegative!=null) m_scrollNegative.OnPaint(e);
			if(m_scrollPositive!=null) m_scrollPositive.OnPaint(e);

			for(int index = 0; index < m_visibleControls.Length; index++)
			{
				m_visibleControls[index].OnPaint(e);
			}

			// Centered across the content width and vertically within the first row, so
			// CreateControls must have run.
			if(DisplayLoadingMessage && m_list==null)
			{
				if(loadingLabelY == 0)
				{
					SizeF size = e.Graphics.MeasureString(LoadingLabel, m_provider.GetStandardFont());
					this.loadingLabelX = this.ContentRectangle.X + (this.ContentRectangle.Width - size.Width)/2;
					this.loadingLabelY = this.m_visibleControls[0].Y + (this.m_visibleControls[0].Height - size.Height)/2;
				}
				e.Graphics.DrawString(LoadingLabel, m_provider.GetStandardFont(), m_provider.GetDefaultBrush(), this.loadingLabelX, this.loadingLabelY);
			}

			// A line along the right edge with a filled bar offset by m_position *
			// m_positionFactor from the top.
			if(this.m_list!=null && this.ShowPosition)
			{				
				// outside border
				e.Graphics.DrawLine(m_provider.GetDefaultPen(), 
					this.ClientRectangle.Right, 
					this.ClientRectangle.Top,
					this.ClientRectangle.Right,
					this.ClientRectangle.Bottom);
				
				// position indicator
				e.Graphics.FillRectangle(m_provider.GetDefaultBrush(), 
					this.ClientRectangle.Right-this.m_posIndicatorWidth,
					this.ClientRectangle.Top + (int)(m_position*m_positionFactor),
					this.m_posIndicatorWidth,
					this.m_posInidcatorHeight);
			}
			
		}

		public override void ControlOnPaintBackground(System.Windows.Forms.PaintEventArgs e)
		{
		}

		public override void ControlOnMouseDown(System.Windows.Forms.MouseEventArgs e)
		{
		}

		public override void ControlOnMouseUp(System.Windows.Forms.MouseEventArgs e)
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
			if(m_scrollNegative!=null)
			{
				m_scrollNegative.OnSmallChange -= new OnControlEvent(OnSmallNegative);
				m_scrollNegative.OnBigChange -= new OnControlEvent(OnBigNegative);
			}

			if(m_scrollPositive!=null)
			{
				m_scrollPositive.OnSmallChange -= new OnControlEvent(OnSmallPositive);
				m_scrollPositive.OnBigChange -= new OnControlEvent(OnBigPositive);
			}
			
			for(int index = 0; index < m_visibleControls.Length; index++)
			{
				m_visibleControls[index].OnClick -= new OnControlEvent(this.ListButton_OnClick);
				m_visibleControls[index].OnLeave -= new OnControlEvent(this.ListButton_OnLeave);
				m_visibleControls[index].OnPushed -= new OnControlEvent(this.ListButton_OnPushed);
			}
		}

		public override void ControlSetConfig(ControlConfig _config)
		{
			// Must come before CreateControls, which uses m_serviceRows to count rows.
			if(_config!=null) m_serviceRows = _config.ServiceRows;
		}

		protected override IControl GetCapturingControl(System.Windows.Forms.MouseEventArgs e)
		{
			int index;
			IControl control;
		
			// handle scroll buttons
			if(m_scrollNegative != null) if(m_scrollNegative.ClientRectangle.Contains(e.X, e.Y) && m_scrollNegative.Visible) return m_scrollNegative;
			if(m_scrollPositive != null) if(m_scrollPositive.ClientRectangle.Contains(e.X, e.Y) && m_scrollPositive.Visible) return m_scrollPositive;

			// handle child controls
			for(index = 0; index < m_visibleControls.Length; index++)
			{
				control = m_visibleControls[index];
				if(control.ClientRectangle.Contains(e.X, e.Y) && control.Visible) return control;
			}
			return null;
		}

		#endregion
	}
}
