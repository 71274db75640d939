using System ;
using System.Drawing.Text ;
using System.Drawing.Drawing2D ;
using System.Drawing.Imaging ;


using System.Windows.Forms ;
using System.Drawing ;

namespace LanraNia.Expenses.GUIEngine {
    /// <summary>
    /// base class, publik íhluge erfa
    /// </summary>
    public abstract partial class BaseControl : IControl {

        #region Protected variables ***************************************
        /// <summary>
        /// óeir sem erfa CBaseControl
        /// </summary>
        protected IGraphicsProvider m_provider ;

        /// <summary>
        /// íhluga ID
        /// </summary>
        protected string m_ID ;

        #endregion
        #region Public fields *********************************************

        public static int HORIZONTAL_BORDER = 2 ;
        public static int VERTICAL_BORDER = 2 ;

        /// <summary>
        /// Static, so one active control exists across all control trees.
        /// </summary>
        public static IControl ActiveControl = null ;

        #endregion
        #region Private variables *****************************************

        // initialized to defaults ..
        private IControlCollection m_childControls = new IControlCollection ( ) ;
        private int m_X ;
        private int m_Y ;
        private int m_width ;
        private int m_height ;
        private Rectangle m_rectangle ;
        private Rectangle m_clientRectangle ;
        private bool m_visible = true ;
        private IControl m_parent ;
        private ContentAlignment m_contentAlignment = ContentAlignment.MiddleCenter ;

        /// <summary>
        /// When true and no drawing control is attached, Invalidate is passed up to the parent.
        /// </summary>
        public bool PropagateInvalidate = false ;
        private Rectangle m_contentRectangle ;
        private IDrawingControl m_drawing ;

        #endregion
        #region Base properties *******************************************

        private Direction m_direction ;

        #region Events ***************************************************

        /// <summary>
        /// Custom accessors over a private delegate. The raise methods are protected, so only
        /// subclasses can fire these events.
        /// </summary>
        private OnControlEvent _OnClick ;
        /// <summary>
        /// íhluga smellt á.
        /// </summary>
        public event OnControlEvent OnClick {
        
            add {

                _OnClick += value ;
            }

            remove {

                _OnClick -= value ;
            }
        }

        /// <summary>
        /// Push íhluginn
        /// </summary>
        protected void RaiseClick ( ) {

            // The delegate is null while nobody is subscribed.
            if ( _OnClick  != null )
                _OnClick ( this ) ;
        }

        private OnControlEvent _OnPushed ;
        /// <summary>
        /// íhluga er ÿtt à ( pressaô ).
        /// </summary>
        public event OnControlEvent OnPushed {
        
            add {

                _OnPushed += value ;
            }

            remove {

                _OnPushed -= value ;
            }
        }

        /// <summary>
        /// Push íhluginn
        /// </summary>
        protected void RaisePushed ( ) {

            if ( _OnPushed  != null )
                _OnPushed ( this ) ;
        }

        private OnControlEvent _OnLeave ;
        /// <summary>
        /// íhluga fór af.
        /// </summary>
        public event OnControlEvent OnLeave {
        
            add {

                _OnLeave += value ;
            }

            remove {

                _OnLeave -= value ;
            }
        }

        /// <summary>
        /// Push íhluginn
        /// </summary>
        protected void RaiseLeave ( ) {

            if ( _OnLeave  != null )
                _OnLeave ( this ) ;
        }

        #endregion

        /// <summary>
        /// íhluga samheiti
        /// </summary>
        public string ID { 
        
            get {

                return m_ID ;
            }
        }

        /// <summary>
        /// íhluga x
        /// </summary>
        public int X { 
        
            get {

                return m_X ;
            }
        }

        /// <summary>
        /// íhluga y
        /// </summary>
        public int Y { 
        
            get {

                return m_Y ;
            }
        }
        
        /// <summary>
        /// íhluga width
        /// </summary>
        public int Width { 
        
            get {

                return m_width ;
            }
        }
        
        /// <summary>
        /// íhluga height
        /// </summary>
        public int Height { 
        
            get {

                return m_height ;
            }
        }

        /// <summary>
        /// íhluga rectangle
        /// </summary>
        public Rectangle ControlRectangle { 
        
            get {

                return m_rectangle ;
            }
        }

        /// <summary>
        /// íhluga client rectangle
        /// má fara: erfi
        /// </summary>
        public Rectangle ClientRectangle { 
        
            get {

                return m_clientRectangle ;
            }
        }

        /// <summary>
        /// íhluga börn
        /// </summary>
        public IControlCollection ChildControls { 
        
            get {

                return m_childControls ;
            }
        }

        #endregion
        #region Base methods **********************************************

        /// <summary>
        /// Sets basic config of a control via a ControlConfig.
        /// </summary>
        /// <param name="_config"></param>
        public void SetConfig ( ControlConfig _config ) {

            // Position, size, alignment and direction are copied before UpdateRectangle runs, and
            // ControlSetConfig is called only after both.
            m_X = _config.X ;
            m_Y = _config.Y ;
            m_width = _config.Width ;
            m_height = _config.Height ;
            m_contentAlignment = _config.ContentAlignment ;
            this.m_direction = _config.Direction;

            // call UpdateRectangle !!
            UpdateRectangle ( ) ;

            ControlSetConfig ( _config ) ;
        }

        /// <summary>
        /// Visible default property.
        /// </summary>
        public bool Visible { 
        
            get {

                return m_visible ;
            }

            set {

                // With a drawing control attached, visibility goes to it and the children's own
                // Visible flags stay as they were. Without one, each child takes the same value.
                m_visible = value ;

                // calculate for children
                if ( m_drawing != null )
                    m_drawing.Visible = value;
                else {

                    // if null then it is not drawing control or we are in
                    // constructor, that is we pass myself to parent when i have it

                    // tell children later
                    for ( int i = 0 ; i < ChildControls.Count ; i ++ ) {
                        ChildControls[i].Visible = value ;
                    }
                }
            }
        }

        public IDrawingControl DrawingControl {
        
            get {

                return m_drawing ;
            }

            set {

                // Assigning also registers this control among the drawing control's children.
                m_drawing = value ;

                // tell how you are
                m_drawing.ChildControls.Add ( this ) ;

                // the client rectangle is now in the drawing control's space; as for a new
                // parent, the subclass recalculates with a null config
                UpdateRectangle ( ) ;
                ControlSetConfig ( null ) ;
            }
        }

        public IControl Parent {
        
            get {

                return m_parent ;
            }

            set {

                // The control leaves its old parent's list first, so this setter keeps it in only
                // one parent's ChildControls. Setting null only detaches; neither UpdateRectangle
                // nor ControlSetConfig runs then.
                if ( m_parent != null )
                    m_parent.ChildControls.Remove ( this ) ;

                m_parent = value ;

                if ( m_parent != null ) {

                    m_parent.ChildControls.Add ( this ) ;

                    // call UpdateRectangle !!
                    UpdateRectangle ( ) ;

                    // Subclasses receive a null config here, so ControlSetConfig must accept null.
                    ControlSetConfig ( null ) ;
                }
            }
        }

        public ContentAlignment ContentAlignment {
        
            get {

                return m_contentAlignment ;
            }
            set {

                m_contentAlignment = value ;
            }
        }

        public Rectangle ContentRectangle {
        
            get {

                return m_contentRectangle ;
            }
            set {

                m_contentRectangle = value ;
            }
        }

        #endregion

        #region Constructor ***********************************************

        /// <summary>
        /// Only the id and provider are stored here; position and size stay zero until SetConfig.
        /// </summary>
        protected BaseControl ( string _id, IGraphicsProvider _provider ) {

            m_ID = _id ;

            m_provider = _provider ;
        }

        /// <summary>
        /// The first visible child whose ClientRectangle contains the point wins, so overlapping
        /// children are resolved by collection order. Returns null when nothing matches or there
        /// are no children.
        /// </summary>
        protected IControl DefaultGetCapturingControl ( MouseEventArgs e ) {

            for ( int i = 0 ; i < ChildControls.Count ; i ++ ) {

                IControl child = ChildControls[i];

                if ( child.ClientRectangle.Contains ( e.X, e.Y ) 

                    // q. click ignores invisible controls
                    && child.Visible ) {
                    
                    return child ;
                }
            }

            return null ;
        }

        #endregion
        #region Drawing ***************************************************

        /// <summary>
        /// Gæti notað invalidate til að kalla á þetta ..
        /// </summary>
        /// <param name="e"></param>
        public void OnPaint ( PaintEventArgs e ) {

            // Subclasses paint their children from ControlOnPaint, so hiding a control also stops
            // its children from being painted through it.
            if ( !Visible )
                return ;

            ControlOnPaint ( e ) ;
        }

        /// <summary>
        /// Drawing - Paint background. Only forms draw background, the background is clientform
        /// or the dialog between the border.
        /// </summary>
        /// <param name="e"></param>
        public void OnPaintBackground ( PaintEventArgs e ) {

            if ( !Visible )
                return ;

            ControlOnPaintBackground ( e ) ;
        }

        public Direction Direction {
        
            get {

                return m_direction ;
            }
        }
        #endregion
        #region Events ****************************************************

        public void OnMouseDown ( MouseEventArgs e ) {

            // An invisible control ignores input, forwards nothing to its children and leaves
            // ActiveControl untouched.
            if ( !Visible )
                return ;

            // ActiveControl is static and shared by every control. The parent sets itself here,
            // then the forwarded call lets the hit child overwrite it. So between down and up it
            // holds the innermost visible control under the tap.
            ActiveControl = this ;

            // The child gets the event before this control's own handler. Coordinates are passed
            // on unchanged, so a child's ClientRectangle must be in the same space as e.X and e.Y.
            IControl capturingControl = GetCapturingControl ( e ) ;

            if ( capturingControl != null )
                capturingControl.OnMouseDown ( e ) ;

            ControlOnMouseDown ( e ) ;
        }

        public void OnMouseUp ( MouseEventArgs e ) {

            if ( !Visible )
                return ;

            // The child handles mouse up first and clears ActiveControl itself, so this control's
            // own ControlOnMouseUp runs with ActiveControl already null whenever a child was hit.
            IControl capturingControl = GetCapturingControl ( e ) ;

            if ( capturingControl != null )
                capturingControl.OnMouseUp ( e ) ;

            ControlOnMouseUp ( e ) ;
        
           ActiveControl = null ;
        }

        public void OnMouseLeave ( MouseEventArgs e ) {

            if ( !Visible )
                return ;

            IControl capturingControl = GetCapturingControl ( e ) ;

            if ( capturingControl != null )
                capturingControl.OnMouseLeave ( e ) ;

            ControlOnMouseLeave ( e ) ;

            ActiveControl = null ;
        }

        public void OnMouseEnter ( MouseEventArgs e ) {

            if ( !Visible )
                return ;

            ActiveControl = this ;

            IControl capturingControl = GetCapturingControl ( e ) ;

            if ( capturingControl != null )
                capturingControl.OnMouseEnter ( e ) ;

            ControlOnMouseEnter ( e ) ;
        }

        #endregion
        #region Helpers ***************************************************

        /// <summary>
        /// ControlRectangle is in form space. ClientRectangle is in the space of the drawing
        /// control that paints this control and takes its mouse events: its own, or the nearest
        /// ancestor's. ContentRectangle is the client rectangle inside the borders.
        /// </summary>
        private void UpdateRectangle ( ) {

            m_rectangle = new Rectangle ( m_X, m_Y, m_width, m_height ) ;

            Point origin = Point.Empty ;
            if ( m_drawing != null ) {
                origin = new Point ( m_X, m_Y ) ;
            } else {
                for ( IControl p = m_parent ; p != null ; p = p.Parent ) {
                    if ( p.DrawingControl != null ) {
                        origin = new Point ( p.X, p.Y ) ;
                        break ;
                    }
                }
            }

            m_clientRectangle = new Rectangle ( m_X - origin.X, m_Y - origin.Y, m_width, m_height ) ;
            m_contentRectangle = Rectangle.Inflate ( m_clientRectangle, -HORIZONTAL_BORDER, -VERTICAL_BORDER ) ;
        }

        /// <summary>
        /// Makes the control draw again..
        /// </summary>
        public void Invalidate ( ) {

            // A drawing control repaints directly. Without one, the request goes to the parent
            // only when PropagateInvalidate is true; otherwise nothing is repainted.
            if ( m_drawing != null ) {

                m_drawing.Invalidate ( ) ;

            } else if ( PropagateInvalidate && m_parent != null ) {

                // propagate invalidate ..
                m_parent.Invalidate ( ) ;
            }
        }

        /// <summary>
        /// Returns the control which captured mouse event.
        /// </summary>
        /// <param name="e"></param>
        /// <returns>returns null if no control matches</returns>
        protected abstract IControl GetCapturingControl ( MouseEventArgs e ) ;
        #endregion

        /// <summary>
        /// Destructor.
        /// </summary>
        public void Dispose ( ) {

            // free all children
            for ( int i = 0 ; i < ChildControls.Count ; i ++ ) {

                ChildControls[i].Dispose ( ) ;
            }

            ControlDispose ( ) ;
        }

        /// <summary>
        /// Calculates if the control has drawing parent ..
        /// </summary>
        /// <returns></returns>
        public bool ParentIsDrawingControl ( ) {

            // Walks up the parent chain. Returns true if any ancestor, not this control itself,
            // has a drawing control, and false for a control with no parent.
            if ( m_parent == null )
                return false ;

            if ( m_parent.DrawingControl != null )
                return true ;

            return m_parent.ParentIsDrawingControl ( ) ;
        }

        #region TO BE IMPLEMENTED

        public abstract void ControlOnPaint ( PaintEventArgs e ) ;
        public abstract void ControlOnPaintBackground ( PaintEventArgs e ) ;

        public abstract void ControlOnMouseDown ( MouseEventArgs e ) ;
        public abstract void ControlOnMouseUp ( MouseEventArgs e ) ;
        public abstract void ControlOnMouseLeave ( MouseEventArgs e ) ;
        public abstract void ControlOnMouseEnter ( MouseEventArgs e ) ;

        public abstract void ControlDispose ( ) ;

        public abstract void ControlSetConfig ( ControlConfig config ) ;
        
        #endregion
    }
}
