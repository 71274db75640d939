using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace LanraNia.Expenses.GUIEngine.Controls
{
    /// <summary>
    /// 'ScrollList' represents the business control for displaying big lists of data
    /// according to prescribed orientation (horizontal or vertical).
    /// </summary>
    public sealed class ScrollList : BaseControl
    {
        #region Static members

        /// <summary>
        /// List loading notification.
        /// </summary>
        public static string LoadingLabel = "Loading list...";

        /// <summary>
        /// Determines whether the loading notification is shown on the screen.
        /// </summary>
        public static bool DisplayLoadingMessage = false;
        
        #endregion

        #region Member fields

        /// <summary>
        /// List of objects. Each object is considered as a source of data for one
        /// business control instance on the screen (visible control).
        /// </summary>
        private IList m_list;

        /// <summary>
        /// Currently selected object within the list.
        /// </summary>
        private object m_selectedObject;

        /// <summary>
        /// List of visible controls, used for displaying the data on the screen.
        /// </summary>
        private IBusinessControl[] m_visibleControls;

        /// <summary>
        /// Special button which allows scrolling down the list.
        /// </summary>
        private ScrollButton m_scrollNegative;

        /// <summary>
        /// Special button which allows scrolling up the list.
        /// </summary>
        private ScrollButton m_scrollPositive;

        /// <summary>
        /// A number of service rows. Such rows cannot display business data.
        /// </summary>
        private int m_serviceRows = 1;

        /// <summary>
        /// Position factor. Used for calculation of the position marker size.
        /// </summary>
        private float m_positionFactor;

        /// <summary>
        /// Represents the position within the list where the list displaying will start.
        /// </summary>
        private int m_position = -1;

        /// <summary>
        /// The smallest possible list scrolling which allows to see the
        /// previous/next list element at the same screen position.
        /// </summary>
        private int m_smallChange = 1;

        /// <summary>
        /// Large scrolling of the list. Allows to change the displaying range of indices
        /// for arbitrary value.
        /// </summary>
        private int m_bigChange = 10;

        /// <summary>
        /// Allows or restricts the list position bar displaying.
        /// </summary>
        public bool ShowPosition = true;

        /// <summary>
        /// A width of the list position bar.
        /// </summary>
        private int m_posIndicatorWidth = HORIZONTAL_BORDER;

        /// <summary>
        /// A height of the list position bar.
        /// </summary>
        private int m_posInidcatorHeight = VERTICAL_BORDER;

        /// <summary>
        /// Horizontal position of the loading notification.
        /// </summary>
        private float loadingLabelX = 0f;

        /// <summary>
        /// Vertical position of the loading notification.
        /// </summary>
        private float loadingLabelY = 0f;

        /// <summary>
        /// Notifies the user that selection changed.
        /// </summary>
        public event OnControlEvent OnSelectionChanged;

        /// <summary>
        /// Notifies the user that currently selected element were clicked.
        /// </summary>
        public event OnControlEvent OnSelectedClick;

        /// <summary>
        /// Processed when the list must create its visible controls.
        /// </summary>
        /// <param name="_config">Control configuration.</param>
        /// <returns>New business control instance.</returns>
        public delegate IBusinessControl CreateControl(ControlConfig _config);
        #endregion

        #region Construction

        public ScrollList(string _id, IGraphicsProvider _provider) : base(_id, _provider)
        {
        }
        #endregion

        #region Property accessors

        /// <summary>
        /// Setting the list does not bind any rows. Call Init or RebindList afterwards. The derived
        /// values below are only computed once CreateControls has produced at least one visible
        /// control.
        /// </summary>
        public IList List
        {
			get { return m_list; }
			set
			{
				this.m_list = value;
				
				//Initial layout cannot be done since the all data is available at this moment.
				if( (m_list == null) || (m_visibleControls == null) || (m_visibleControls.Length < 1) )
				{
					return;
				}

				//Calculate the big change value. Currently we consider that the big change
				//is about 5% of the list. But not more than 10
				this.m_bigChange = this.m_list.Count / 20;
				// The big change is a twentieth of the list, clamped to 1..10. For example, 100
				// items give 5, 400 items give 20 clamped to 10, and 15 items give 0 raised to 1.
				if(this.m_bigChange > 10) this.m_bigChange = 10;
				if(this.m_bigChange < 1) this.m_bigChange = 1;

				// ShowPosition is only ever cleared here. Once a list fits on screen, the bar
				// stays off for every later list unless the caller sets ShowPosition back to true.
				this.ShowPosition &= this.m_list.Count > m_visibleControls.Length;
				
				//Calculate relation for position indicator
				if(this.ShowPosition)
				{
					// The factor is marker pixels per list item. For example, 8 rows of 20 px with
					// 200 items give 160 / 200 = 0.8, so the marker height is (int)(0.8 * 8) = 6,
					// raised to VERTICAL_BORDER if smaller. Row Height is used whatever the
					// direction.
					this.m_positionFactor = (float)(m_visibleControls.Length * m_visibleControls[0].Height) / (float)this.m_list.Count;
					this.m_posInidcatorHeight = (int)(this.m_positionFactor * m_visibleControls.Length);
					if(this.m_posInidcatorHeight < VERTICAL_BORDER)
					{
						this.m_posInidcatorHeight = VERTICAL_BORDER;
					}
				}
			}
        }

        /// <summary>
        /// Returns the number of visible controls.
        /// </summary>
        public int VisibleCount
        {
            get { return (m_visibleControls == null) ? 0 : m_visibleControls.Length; }
        }

        /// <summary>
        /// Initializes the list.
        /// </summary>
        /// <param name="_initialPosition"></param>
        public void Init(int _initialPosition)
        {
            //Initialization cannot be performed when the list is not set or
			//the visible controls not created.
			if( (List == null) || (m_visibleControls == null) )
			{
				return;
			}
			
			//Init layout state
			this.m_position = -1;
			this.m_selectedObject = null;

			// The position was reset to -1 above, so the clamped position always differs from the
			// old one. That makes UpdatePosition also refresh the selection states.
			this.UpdatePosition(_initialPosition);
        }

        /// <summary>
        /// Provides access to the negative scrolling and configures it.
        /// </summary>
        public ScrollButton ScrollNegative
        {
			get { return m_scrollNegative; }

			// Every assignment adds handlers and never removes those on a previous button, so
			// assign each button once. A null value throws here.
			set
			{
				this.m_scrollNegative = value;
				
				//Register event handling
				m_scrollNegative.OnSmallChange += new OnControlEvent(OnSmallNegative);
				m_scrollNegative.OnBigChange += new OnControlEvent(OnBigNegative);
				m_scrollNegative.OnLeave += new OnControlEvent(ListButton_OnLeave);
				m_scrollNegative.Parent = this;
			}
        }

        /// <summary>
        /// Provides access to the positive scrolling and configures it.
        /// </summary>
        public ScrollButton ScrollPositive
        {
			get { return m_scrollPositive; }
			
			// Every assignment adds handlers and never removes those on a previous button, so
			// assign each button once. A null value throws here.
			set
			{
				this.m_scrollPositive = value;
				
				//Register event handling
				m_scrollPositive.OnSmallChange += new OnControlEvent(OnSmallPositive);
				m_scrollPositive.OnBigChange += new OnControlEvent(OnBigPositive);
				m_scrollPositive.OnLeave += new OnControlEvent(ListButton_OnLeave);
				m_scrollPositive.Parent = this;
			}
        }

        /// <summary>
        /// Returns or changes the small change value.
        /// </summary>
        public int SmallChange
        {
			get { return m_smallChange; }
			set { m_smallChange = value; }
        }

        /// <summary>
        /// Returns or changes the big change value.
        /// </summary>
        public int BigChange
        {
			get { return m_bigChange; }
			set { m_bigChange = value; }
        }
        #endregion

        /// <summary>
        /// Create all internal controls.
        /// </summary>
        /// <param name="_template"></param>
        /// <param name="_creator"></param>
        public void CreateControls(ControlConfig _template, CreateControl _creator)
        {
            ControlConfig config = _template;

			int numControls = 0;
			switch(Direction)
			{
				case Direction.Up:
				case Direction.Down:
					// The number of rows is the number of whole template rows that fit, minus the
					// service rows. For example, height 200, template height 20 and 1 service row
					// give 9 rows. ControlSetConfig must run first for ServiceRows to apply. Any
					// other direction leaves 0 rows.
					numControls = this.Height / _template.Height - this.m_serviceRows;
					break;

				case Direction.Left:
				case Direction.Right:
					numControls = this.Width / _template.Width - this.m_serviceRows;
					break;
			}

			this.m_visibleControls = new IBusinessControl[numControls];

			for(int i = 0; i < numControls; i++)
			{
				// Each row gets its own clone with the index appended to the ID, so "row" becomes
				// "row0", "row1" and so on. Up and Left step backwards from the template position,
				// Down and Right step forwards.
				config = _template.Clone();
				config.ControlID += i.ToString();
				
				switch(Direction)
				{
					case Direction.Down:
						config.Y = config.Y + config.Height * i;
						break;

					case Direction.Left:
						config.X = config.X - config.Width * i;
						break;

					case Direction.Right:
						config.X = config.X + config.Width * i;
						break;

					case Direction.Up:
						config.Y = config.Y - config.Height * i;
						break;
				}

				this.m_visibleControls[i] = _creator(config);
				this.m_visibleControls[i].Parent = this;
				this.m_visibleControls[i].OnClick += new OnControlEvent(ListButton_OnClick);
				this.m_visibleControls[i].OnPushed += new OnControlEvent(ListButton_OnPushed);
				this.m_visibleControls[i].OnLeave += new OnControlEvent(ListButton_OnLeave);
			}
        }

        /// <summary>
        /// Process an event when the button is pushed.
        /// </summary>
        /// <param name="_sender"></param>
        private void ListButton_OnPushed(IControl _sender)
        {
            this.Invalidate();
        }

        /// <summary>
        /// Process an event when the button is left.
        /// </summary>
        /// <param name="_sender"></param>
        private void ListButton_OnLeave(IControl _sender)
        {
            this.Invalidate();
        }

        /// <summary>
        /// Overshooting either end is allowed, because UpdatePosition clamps the result.
        /// </summary>
        public void OnSmallNegative(IControl _sender)
        {
			//Update list content with the negatively small changed index
			this.UpdatePosition(this.m_position - this.SmallChange);
        }

        public void OnBigNegative(IControl _sender)
        {
			//Update list content with the negatively big changed index
			this.UpdatePosition(this.m_position - this.BigChange);
        }

        public void OnSmallPositive(IControl _sender)
        {
			//Update list content with the positively small changed index
			this.UpdatePosition(this.m_position + this.SmallChange);
        }

        public void OnBigPositive(IControl _sender)
        {
			//Update list content with the positively big changed index
			this.UpdatePosition(this.m_position + this.BigChange);
        }

        /// <summary>
        /// Clamps the first shown index to 0..Count - VisibleCount, binds that window of the list
        /// to the rows and clears the rows left over.
        /// </summary>
        private void UpdatePosition(int _newPos)
        {
			//Silently return if the list is not initialized yet
			if(this.List == null)
			{
				return;
			}
		
			int oldPos = this.m_position;

			this.m_position = _newPos;

			//Lower limit check
			if(this.m_position < 0)
			{
				this.m_position = 0;
			}
				
			// count is the number of rows that receive data. Only a list shorter than the visible
			// window reduces it.
			int count = this.VisibleCount;
				
			//Upper limit check
			if(this.m_position + this.VisibleCount >= this.List.Count)
			{
				// For example, with 25 items, 9 rows and a request for 20, the position becomes 16
				// and all 9 rows are filled. With 5 items and 9 rows, the position becomes 0 and
				// rows 5..8 are cleared.
				this.m_position = this.List.Count - this.VisibleCount;
				if(this.m_position < 0)
				{
					this.m_position = 0;
				}

				//Calculate how many items from the upper row can be really used
				count = this.List.Count - this.m_position;
			}

			//Ok, setup the data binding
			for(int i = 0; i < count; i++)
			{
				this.m_visibleControls[i].Object = this.List[this.m_position + i];
			}

			//Clear the rest of the controls
			for(int i = count; i < this.VisibleCount; i++)
			{
				this.m_visibleControls[i].Object = null;
			}

			//Optimization
			if(this.m_position != oldPos)
			{
				// Selection states are refreshed only when the window moved. Callers that rebind
				// in place, such as RebindList, refresh the selection themselves.
				this.UpdateSelection();
			}
		}


        /// <summary>
        /// Rebinds the current window, for example after the list contents changed. Before Init the
        /// position is -1 and clamps to 0.
        /// </summary>
        public void RebindList()
        {
            this.UpdatePosition(this.m_position);
            this.UpdateSelection();
        }

        public override void ControlOnPaint(PaintEventArgs e)
        {
            // Paint order is all row backgrounds, then the scroll buttons, then the row
            // foregrounds, so row content draws over the buttons. CreateControls must have run
            // before the first paint.
            for (int i = 0; i < m_visibleControls.Length; i++)
            {
                m_visibleControls[i].OnPaintBackground(e);
            }

            if (m_scrollNegative != null)
            {
                m_scrollNegative.OnPaint(e);
            }

            if (m_scrollPositive != null)
            {
                m_scrollPositive.OnPaint(e);
            }

            for (int i = 0; i < m_visibleControls.Length; i++)
            {
                m_visibleControls[i].OnPaint(e);
            }

            //If the list is not loaded yet then display the label on the screen instead
			//of list contents.
            if (DisplayLoadingMessage && (List == null))
            {
                // The label position is measured once and cached, with a Y of 0 meaning "not
                // measured yet". Changing LoadingLabel later does not re-center it. This needs at
                // least one row.
                if (loadingLabelY == 0)
                {
                    SizeF size = e.Graphics.MeasureString(LoadingLabel, m_provider.GetStandardFont());

                    loadingLabelX = ContentRectangle.X + (ContentRectangle.Width - size.Width) / 2;
                    loadingLabelY = m_visibleControls[0].Y +(m_visibleControls[0].Height - size.Height) / 2;
                }

                e.Graphics.DrawString(LoadingLabel, m_provider.GetStandardFont(), m_provider.GetDefaultBrush(), loadingLabelX, loadingLabelY);
            }

            //Show current position on the screen.
            if (List != null && ShowPosition)
            {
                // The marker top is position times factor below the list's top. For example,
                // position 50 with factor 0.8 puts the top 40 px down, against the right edge.
                e.Graphics.FillRectangle(m_provider.GetDefaultBrush(),
                                             ClientRectangle.Right - m_posIndicatorWidth - 1,
                                             ClientRectangle.Top + (int)(m_position * m_positionFactor),
                                             m_posIndicatorWidth,
                                             m_posInidcatorHeight);
            }
        }

        /// <summary>
        /// We do not do anything in this case, since the list does not pre-paint itself.
        /// </summary>
        /// <param name="e"></param>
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
            // Removes the handlers added by the button setters and by CreateControls.
            if(m_scrollNegative != null)
			{
				m_scrollNegative.OnSmallChange -= new OnControlEvent(OnSmallNegative);
				m_scrollNegative.OnBigChange -= new OnControlEvent(OnBigNegative);
			}

			if(m_scrollPositive != null)
			{
				m_scrollPositive.OnSmallChange -= new OnControlEvent(OnSmallPositive);
				m_scrollPositive.OnBigChange -= new OnControlEvent(OnBigPositive);
			}


			for(int i = 0; i < m_visibleControls.Length; i++)
			{
				this.m_visibleControls[i].OnClick -= new OnControlEvent(ListButton_OnClick);
				this.m_visibleControls[i].OnLeave -= new OnControlEvent(ListButton_OnLeave);
				this.m_visibleControls[i].OnPushed -= new OnControlEvent(ListButton_OnPushed);
			}
        }

        public override void ControlSetConfig(ControlConfig _config)
        {
            // ServiceRows is only read by CreateControls, so the configuration has to be applied
            // before the rows are created.
            if(_config != null)
            {
                m_serviceRows = _config.ServiceRows;
            }
        }

        private void ListButton_OnClick(IControl _sender)
        {
			// The sender must be an IBusinessControl. Tapping a row whose object differs from the
			// selection selects it and raises OnSelectionChanged. Tapping the already selected
			// object raises OnSelectedClick instead. Empty rows ignore taps.
			IBusinessControl button = (IBusinessControl)_sender;
			
			//Get object attached to the button
			if(button.Object != null)
			{
				//If the button is not the selected one then make it selected, and update the list.
				if(!button.Object.Equals(SelectedObject))
				{
					m_selectedObject = button.Object;

					//Calculate the selected index
					int newIndex = -1;
					for(int i = 0; i < VisibleCount; i++)
					{
						if(button.Object.Equals(this.m_visibleControls[i].Object))
						{
							// Objects are matched with Equals, so if equal objects are visible,
							// the first matching row gives the index.
							newIndex = this.m_position + i;
							break;
						}
					}
					
					//Update the selection state
					SetSelectedIndex(newIndex);

					RaiseSelectionChanged();
				}
				else
				{
					RaiseSelectedClick();
					Invalidate();
				}
			}
        }

        protected override IControl GetCapturingControl(MouseEventArgs e)
        {
            // Scroll buttons are tested before rows, so they win where they overlap. Only visible
            // controls are tested, and the first hit wins.
            if (m_scrollNegative != null)
			{
				if(m_scrollNegative.ClientRectangle.Contains(e.X, e.Y) && m_scrollNegative.Visible)
				{
					return m_scrollNegative;
				}
			}

			if(m_scrollPositive != null)
			{
				if(m_scrollPositive.ClientRectangle.Contains(e.X, e.Y) && m_scrollPositive.Visible)
				{
					return m_scrollPositive;
				}
			}

			for(int i = 0; i < m_visibleControls.Length; i++)
			{
				IControl vControl = m_visibleControls[i];
				if(vControl.ClientRectangle.Contains(e.X, e.Y) && vControl.Visible)
				{
					return vControl;
				}
			}

			return null;
        }

        public object SelectedObject
        {
			get { return m_selectedObject; }
			
			// This does not raise OnSelectionChanged. A non-null value needs List to be set. An
			// object not found by IndexOf clears the selection back to null.
			set
			{
				this.m_selectedObject = value;


				//If the object is provided... 
				if(this.m_selectedObject != null)
				{
					//Update display
					this.SetSelectedIndex(this.List.IndexOf(m_selectedObject));
				}
				else
				{
					//.. else simply clear 
					this.SetSelectedIndex(-1);
				}
			}
        }

        /// <summary>
        /// -1 clears the selection. An index outside the window scrolls so that the item becomes
        /// the first row, clamped at the end of the list. An index inside the window only rebinds.
        /// </summary>
        private void SetSelectedIndex(int _pos)
        {
            // if we have no match we have to reset everything!
			if(_pos == -1)
			{
				m_selectedObject = null;
				this.RebindList();
				return;
			}

			//If the new selection is out of the visible range we have to rebind the control and update
			//the whole screen content.
			if(_pos < m_position || _pos >= m_position + this.VisibleCount)
			{
				this.UpdatePosition(_pos);
			}
			else
			{
				//The new is on the screen, just update the list redisplay selection states.
				this.RebindList();
			}
        }

        private void UpdateSelection()
        {
            if(m_visibleControls == null)
			{
				return;
			}

			for(int i = 0; i < m_visibleControls.Length; i++)
			{
				IBusinessControl control = this.m_visibleControls[i];
				// Comparison uses Equals, so every visible row holding an object equal to the
				// selection is highlighted.
				control.Selected = (this.SelectedObject != null) &&
								this.SelectedObject.Equals(control.Object);
			}

			Invalidate();
        }

        private void RaiseSelectionChanged()
        {
			if(OnSelectionChanged != null)
			{
				OnSelectionChanged(this);
			}
        }

        private void RaiseSelectedClick()
        {
            if(OnSelectedClick != null)
			{
				OnSelectedClick(this);
			}
        }
    }
}
