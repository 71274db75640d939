/*
 * Hands out fonts, pens, brushes and off-screen buffers built from one SkinConfig, and provides
 * two layout and fill helpers for drawing controls. Each getter checks its field for null, builds
 * the object from the skin once and returns that same instance afterwards, so callers share the
 * objects and must not dispose them. Dispose releases every font, every pen and brush built from
 * skin colors, and every buffer. Skin values are read only when an object is first created, so
 * later edits to the SkinConfig fields do not reach objects already built.
 */
namespace LanraNia.Expenses.GUIEngine
{
	using System;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Collections;

	/// <summary>
	/// Summary description for GraphicsProvider.
	/// </summary>
	public sealed class GraphicsProvider : IGraphicsProvider
	{
		#region members
		private SkinConfig m_skin;

		private Font m_standardFont;
		private Font m_bigFont;
		private Font m_smallFont;

		private Font m_standardFontAlternative;
		private Font m_bigFontAlternative;

		private Pen m_foregroundPen;
		private Pen m_selectedPen;
		private Pen m_selectedFontPen;

		private Brush m_defaultBrush;
		private Brush m_selectedBrush;
		private Brush m_longSelectedBrush;
		private Brush m_selectedFontBrush;
		
		private Brush m_FontBrush;
		private Brush m_alternativeBrush;
		private Brush m_backgroundBrush;

		private Pen m_redPen;
		private Pen m_blackPen;
		private Brush m_redBrush;
		private Brush m_blackBrush;

		private float m_smallFontHeight;

		/// <summary>
		/// Parallel lists: the Graphics at index i in m_bufferGraphics draws on the Bitmap at index
		/// i here, so the two lists must always be added to together.
		/// </summary>
		private ArrayList m_bufferBitmaps = new ArrayList();
		private ArrayList m_bufferGraphics = new ArrayList();

		/// <summary>
		/// Brushes made by GetBrush(Color), keyed by the Color value, so each distinct color gets
		/// one SolidBrush.
		/// </summary>
		private Hashtable m_colorBrushes = new Hashtable();
		#endregion

		#region initialization
		public GraphicsProvider(SkinConfig _skin)
		{
			m_skin = _skin;
		}
		#endregion

		#region public interface
		public Color BackgroundColor
		{
			get {return m_skin.BackgroundColor;}
		}
		public Color ForegroundColor
		{
			get {return m_skin.ForegroundColor;}
		}
		public Color SelectedColor
		{
			get {return m_skin.SelectedColor;}
		}
		public Color LongSelectedColor
		{
			get {return m_skin.LongSelectedColor;}
		}
		public Color AlternativeForegroundColor
		{
			get {return m_skin.AlternativeForegroundColor;}
		}
		public Color[] ChartColors
		{
			get {return m_skin.ChartColors;}
		}

		/// <summary>
		/// Stored as given. The provider never computes this value itself, so a caller has to set
		/// it before anything reads it.
		/// </summary>
		public float SmallFontHeight
		{
			get{return m_smallFontHeight;}
			set{m_smallFontHeight = value;}
		}



		public Font GetStandardFont()
		{
			if (m_standardFont == null)
				m_standardFont = new Font(m_skin.FontName, m_skin.FontStandardSize, m_skin.FontStyle);
			return m_standardFont;
		}
		public Font GetBigFont()
		{
			if (m_bigFont == null)
				m_bigFont = new Font(m_skin.FontName, m_skin.FontBigSize, m_skin.FontStyle);
			return m_bigFont;
		}
		public Font GetSmallFont()
		{
			if (m_smallFont == null)
				m_smallFont = new Font(m_skin.FontName, m_skin.FontSmallSize, m_skin.FontStyle);
			return m_smallFont;
		}

		public Font GetStandardFontAlternative()
		{
			// When the skin's alternative style equals the normal style, the normal standard font
			// is returned instead of building a second, identical Font.
			if (m_skin.AlternativeFontStyle == m_skin.FontStyle)
				return GetStandardFont();

			if (m_standardFontAlternative == null)
				m_standardFontAlternative = new Font(m_skin.FontName, m_skin.FontStandardSize, m_skin.AlternativeFontStyle);
			return m_standardFontAlternative;
		}
		public Font GetBigFontAlternative()
		{
			if (m_skin.AlternativeFontStyle == m_skin.FontStyle)
				return GetBigFont();

			if (m_bigFontAlternative == null)
				m_bigFontAlternative = new Font(m_skin.FontName, m_skin.FontBigSize, m_skin.AlternativeFontStyle);
			return m_bigFontAlternative;
		}





		public Pen GetDefaultPen()
		{
			if (m_foregroundPen == null)
				m_foregroundPen = new Pen(ForegroundColor);
			return m_foregroundPen;
		}

		public Pen GetSelectedPen()
		{
			if (m_selectedPen == null)
				m_selectedPen = new Pen(SelectedColor);
			return m_selectedPen;
		}

		public Pen GetSelectedFontPen()
		{
			if (m_selectedFontPen == null)
				m_selectedFontPen = new Pen(m_skin.SelectedFontColor);
			return m_selectedFontPen;
		}


		public Brush GetDefaultBrush()
		{
			if (m_defaultBrush == null)
				m_defaultBrush = new SolidBrush(ForegroundColor);
			return m_defaultBrush;
		}

		public Brush GetBackgroundBrush()
		{
			if (m_backgroundBrush == null)
				m_backgroundBrush = new SolidBrush(BackgroundColor);
			return m_backgroundBrush;
		}

		public Pen GetBlackPen()
		{
			if (m_blackPen == null)
				m_blackPen = new Pen(Color.Black);
			return m_blackPen;
		}
		public Pen GetRedPen()
		{
			if (m_redPen == null)
				m_redPen = new Pen(Color.Red);
			return m_redPen;
		}
		public Brush GetBlackBrush()
		{
			if (m_blackBrush == null)
				m_blackBrush = new SolidBrush(Color.Black);
			return m_blackBrush;
		}
		public Brush GetRedBrush()
		{
			if (m_redBrush == null)
				m_redBrush = new SolidBrush(Color.Red);
			return m_redBrush;
		}

		/// <summary>
		/// Maps a SkinColor to its cached brush. Any value without its own case falls to the
		/// default foreground brush.
		/// </summary>
		public Brush GetBrush(SkinColor _color)
		{
			switch (_color)
			{
				case SkinColor.Black		:	return GetBlackBrush();
				case SkinColor.Red			:	return GetRedBrush();
				case SkinColor.Alternative	:	return GetAlternativeBrush();
				case SkinColor.Selected		:	return GetSelectedBrush();
				case SkinColor.LongSelected :	return GetLongSelectedBrush();
				case SkinColor.Background	:	return GetBackgroundBrush();
				default:							return GetDefaultBrush();
			}
		}

		/// <summary>
		/// Looks up the hashtable by Color. A miss stores a new SolidBrush, so repeated calls with
		/// an equal Color return the same brush. The table is never cleared.
		/// </summary>
		public Brush GetBrush(Color _color)
		{
			if (! m_colorBrushes.ContainsKey(_color))
				m_colorBrushes[_color] = new SolidBrush(_color);
			return (Brush)m_colorBrushes[_color];
		}
		public Brush GetAlternativeBrush()
		{
			if (m_alternativeBrush == null)
				m_alternativeBrush = new SolidBrush(AlternativeForegroundColor);
			return m_alternativeBrush;
		}
		public Brush GetSelectedBrush()
		{
			if (m_selectedBrush == null)
				m_selectedBrush = new SolidBrush(SelectedColor);
			return m_selectedBrush;
		}
		public Brush GetFontBrush()
		{
			if (m_FontBrush == null)
				m_FontBrush = new SolidBrush(m_skin.FontColor);
			return m_FontBrush;
		}
		public Brush GetSelectedFontBrush()
		{
			if (m_selectedFontBrush == null)
				m_selectedFontBrush = new SolidBrush(m_skin.SelectedFontColor);
			return m_selectedFontBrush;
		}
		public Brush GetLongSelectedBrush()
		{
			if (m_longSelectedBrush == null)
				m_longSelectedBrush = new SolidBrush(LongSelectedColor);
			return m_longSelectedBrush;
		}

		/// <summary>
		/// Returns a bitmap and its Graphics of exactly the requested size, reusing the first
		/// cached pair whose Width and Height both match; otherwise it creates and caches a new
		/// pair. Callers asking for the same size get the same objects, so the provider keeps
		/// ownership. For example, asking for 240x40 twice yields one bitmap, and asking for 240x41
		/// adds a second.
		/// </summary>
		public void GetBuffer(int _width, int _height, out Bitmap bitmap, out Graphics graphics)
		{
			for(int i = 0; i < m_bufferBitmaps.Count; i++)
			{
				Bitmap b = (Bitmap)m_bufferBitmaps[i];
				if (b.Width == _width && b.Height == _height)
				{
					bitmap = b;
					graphics = (Graphics)m_bufferGraphics[i];
					return;
				}
			}
			bitmap = new Bitmap(_width, _height);
			graphics = Graphics.FromImage(bitmap);
			m_bufferBitmaps.Add(bitmap);
			m_bufferGraphics.Add(graphics);
		}
		public void Dispose()
		{
			Dispose(m_standardFont); 
			Dispose(m_bigFont);
			Dispose(m_standardFontAlternative); 
			Dispose(m_bigFontAlternative);
			Dispose(m_foregroundPen);
			Dispose(m_defaultBrush);
			Dispose(m_alternativeBrush);
			Dispose(m_longSelectedBrush);
			Dispose(m_selectedBrush);
			Dispose(m_selectedFontBrush);
			Dispose(m_FontBrush);
			Dispose(m_selectedPen);
			Dispose(m_selectedFontPen);

			Dispose(m_backgroundBrush);
			Dispose(m_smallFont);

			foreach (Bitmap b in m_bufferBitmaps)
				b.Dispose();

			foreach (Graphics b in m_bufferGraphics)
				b.Dispose();
		}
		#endregion


		/// <summary>
		/// Skips null, since each cached object exists only once its getter has been called.
		/// </summary>
		private void Dispose(IDisposable _object)
		{
			if (_object != null)
				_object.Dispose();
		}
		private void Dispose(Brush _object)
		{
			if (_object != null)
				_object.Dispose();
		}
		#region IGraphicsProvider Members

		/// <summary>
		/// Places content of the given size inside clipRect and returns the box to draw it in. The
		/// size is first clamped to the clip, then the offset inside the clip is computed from the
		/// alignment and the clip's origin is added. Width and height come back one larger than the
		/// truncated size. Example: MiddleCenter, clip at (10,20) sized 100x40, content 30x10.5
		/// gives X=(100-30)/2=35 and Y=(40-10.5)/2=14.75→14, so the result is (45,34) sized 31x11.
		/// </summary>
		public Rectangle GetAlignedContentRectangle(ContentAlignment alignment, SizeF contentSize, Rectangle clipRect)
		{
			if (contentSize.Width > clipRect.Width) 
				contentSize.Width = clipRect.Width;
			if (contentSize.Height > clipRect.Height) 
				contentSize.Height = clipRect.Height;

			// An alignment with no case below leaves the offset at (0,0), the top-left corner of
			// the clip.
			Point drawPoint = new Point(0,0);

			switch (alignment)
			{
				case ContentAlignment.BottomCenter	: drawPoint.X = (int)(((float)clipRect.Width - contentSize.Width) / 2);
														drawPoint.Y = (int)((float)clipRect.Height - (float)contentSize.Height);														
														break;

				case ContentAlignment.BottomLeft	: drawPoint.X = 0;
														drawPoint.Y = (int)((float)clipRect.Height - (float)contentSize.Height);
														break;

				case ContentAlignment.BottomRight	: drawPoint.X = (int)((float)clipRect.Width - (float)contentSize.Width);
														drawPoint.Y = (int)((float)clipRect.Height - (float)contentSize.Height);
														break;

				case ContentAlignment.MiddleCenter	: drawPoint.X = (int)(((float)clipRect.Width - (float)contentSize.Width) / 2);
														drawPoint.Y = (int)(((float)clipRect.Height - (float)contentSize.Height) / 2);
														break;

				// Only the middle-left and middle-right cases keep a gap of twice
				// BaseControl.HORIZONTAL_BORDER from the side edge.
				case ContentAlignment.MiddleLeft	: drawPoint.X = BaseControl.HORIZONTAL_BORDER * 2;
														drawPoint.Y = (int)(((float)clipRect.Height - (float)contentSize.Height) / 2);
														break;
				case ContentAlignment.MiddleRight	: drawPoint.X = (int)((float)clipRect.Width - (float)contentSize.Width) - BaseControl.HORIZONTAL_BORDER * 2;
														drawPoint.Y = (int)(((float)clipRect.Height - (float)contentSize.Height) / 2);
														break;

				case ContentAlignment.TopCenter		: drawPoint.X = (int)(((float)clipRect.Width - (float)contentSize.Width) / 2);
														drawPoint.Y = 0;
														break;

				case ContentAlignment.TopLeft		: drawPoint.X = 0;
														drawPoint.Y = 0;
														break;

				case ContentAlignment.TopRight		: drawPoint.X = (int)((float)clipRect.Width - (float)contentSize.Width);
														drawPoint.Y = 0;
														break;
			}

			drawPoint.X += clipRect.Left;
			drawPoint.Y += clipRect.Top;

			return new Rectangle(drawPoint.X, drawPoint.Y, (int)(contentSize.Width + 1), (int)(contentSize.Height + 1));
		}

		/// <summary>
		/// Fills a rectangle with rounded corners in three steps. It draws four corner circles,
		/// then a full-width bar that leaves out the top and bottom strips of height diameter, then
		/// those two strips narrowed by diameter on each side, so together they cover the shape.
		/// </summary>
		public void DrawRoundRectangle(Rectangle _rect, Graphics _graphics, Brush _brush)
		{
			// The corner circles are drawn at twice this size. The -1 puts the right and bottom
			// circles so they end on the rectangle's last pixel column and row.
			int diameter = BaseControl.HORIZONTAL_BORDER * 2;
			//top right arc
			_graphics.FillEllipse(_brush, new Rectangle(_rect.X + _rect.Width - diameter * 2 - 1, _rect.Y, diameter * 2, diameter * 2)); 
			//bottom right arc  
			_graphics.FillEllipse(_brush, new Rectangle(_rect.X + _rect.Width - diameter * 2 - 1, _rect.Y + _rect.Height - diameter * 2 - 1 , diameter * 2, diameter * 2)); 
			//bottom left arc 		
			_graphics.FillEllipse(_brush, new Rectangle(_rect.X, _rect.Y + _rect.Height - diameter * 2 - 1, diameter * 2, diameter * 2)); 
			//top left arc    	
			_graphics.FillEllipse(_brush, new Rectangle(_rect.X, _rect.Y, diameter * 2, diameter * 2)); 	
			//draw middle bar 
			_graphics.FillRectangle(_brush, _rect.X, _rect.Y + diameter, _rect.Width, _rect.Height - diameter * 2);
			//draw horizontal top bar
			_graphics.FillRectangle(_brush, _rect.X + diameter, _rect.Y, _rect.Width - diameter * 2, diameter);
			// Bottom strip, the mirror of the top one; it starts diameter above the bottom edge.
			_graphics.FillRectangle(_brush, _rect.X + diameter, _rect.Y + _rect.Height - diameter, _rect.Width - diameter * 2, diameter);
		}
		#endregion
	}
}
