/*
 * Serves fonts, pens, brushes and off-screen buffers built from one SkinConfig, plus two helpers
 * for placing and drawing content inside a rectangle. The colour properties read the skin on every
 * access, while each Get method fills its field on the first call and returns that same object
 * afterwards. GetBrush(SkinColor) routes to those getters, while GetBrush(Color) and GetBuffer
 * keep caches keyed by colour or size that only grow. GetAlignedContentRectangle and
 * DrawRoundRectangle only compute or draw and keep no state. Dispose should be the last call,
 * because the fields still point at the objects it has disposed.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Resources;


namespace LanraNia.Expenses.GUIEngine
{
    /// <summary>
    /// Fonts, pens and brushes are built lazily from the skin on first request and reused
    /// afterwards. Skin changes made after a first request are not seen by objects already built.
    /// Returned objects are shared, so callers must not dispose them.
    /// </summary>
    public sealed class GraphicsProvider: IGraphicsProvider
    {
        #region Skins
        /// <summary>
        /// Held by reference and read on every call, so the colour properties follow later edits to
        /// this skin.
        /// </summary>
        private SkinConfig m_skin;
        /// <summary>
        /// Each of these fields stays null until its getter first runs, and that null is the marker
        /// both the lazy getters and Dispose test.
        /// </summary>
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
        /// <summary>
        /// Not derived from the small font: it holds only what a caller last stored, and is 0 until
        /// then.
        /// </summary>
        private float m_smallFontHeight;
        #endregion
        public GraphicsProvider(SkinConfig _skin)
        {
            m_skin = _skin;
        }
        public Color BackgroundColor
        {
            get { return m_skin.BackgroundColor; }
        }
        public Color ForegroundColor
        {
            get { return m_skin.ForegroundColor; }
        }
        public Color SelectedColor
        {
            get { return m_skin.SelectedColor; }
        }
        public Color LongSelectedColor
        {
            get { return m_skin.LongSelectedColor; }
        }
        public Color AlternativeForegroundColor
        {
            get { return m_skin.AlternativeForegroundColor; }
        }
        public Color[] ChartColors
        {
            get { return m_skin.ChartColors; }
        }
        public float SmallFontHeight
        {
            get { return m_smallFontHeight; }
            set { m_smallFontHeight = value; }
        }
        /// <summary>
        /// The integer sizes from the skin become the font's em size in points, the unit this Font
        /// constructor uses by default.
        /// </summary>
        public Font GetStandardFont()
        {
            if (m_standardFont == null)
            {
                m_standardFont = new Font(m_skin.FontName, m_skin.FontStandardSize, m_skin.FontStyle);
            }
            return m_standardFont;
        }
        public Font GetBigFont()
        {
            if (m_bigFont == null)
            {
                m_bigFont = new Font(m_skin.FontName, m_skin.FontBigSize, m_skin.FontStyle);
            }
            return m_bigFont;
        }
        public Font GetSmallFont()
        {
            if (m_smallFont == null)
            {
                m_smallFont = new Font(m_skin.FontName, m_skin.FontSmallSize, m_skin.FontStyle);
            }
            return m_smallFont;
        }
        /// <summary>
        /// The style comparison runs on every call, before the cache is checked, so equal styles
        /// return the standard font even if an alternative font was built earlier.
        /// </summary>
        public Font GetStandardFontAlternative()
        {
            // When both styles are equal, the standard font is reused so no second identical font
            // is created.
            if (m_skin.AlternativeFontStyle == m_skin.FontStyle)
            {
                return GetStandardFont();
            }
            if (m_standardFontAlternative == null)
            {
                m_standardFontAlternative = new Font(m_skin.FontName, m_skin.FontStandardSize, m_skin.AlternativeFontStyle);
            }
            return m_standardFontAlternative;
        }
        public Font GetBigFontAlternative()
        {
            // Same reuse as in GetStandardFontAlternative.
            if (m_skin.AlternativeFontStyle == m_skin.FontStyle)
            {
                return GetBigFont();
            }
            if (m_bigFontAlternative == null)
            {
                m_bigFontAlternative = new Font(m_skin.FontName, m_skin.FontBigSize, m_skin.AlternativeFontStyle);
            }
            return m_bigFontAlternative;
        }
        public Pen GetDefaultPen()
        {
            if (m_foregroundPen == null)
            {
                // new Pen(Color) gives a pen one pixel wide. The same instance goes to every
                // caller, so changing its Width or DashStyle changes everyone's drawing.
                m_foregroundPen = new Pen(this.ForegroundColor);
            }
            return m_foregroundPen;
        }
        public Pen GetSelectedPen()
        {
            if (m_selectedPen == null)
            {
                m_selectedPen = new Pen(this.SelectedColor);
            }
            return m_selectedPen;
        }
        public Pen GetSelectedFontPen()
        {
            if (m_selectedFontPen == null)
            {
                m_selectedFontPen = new Pen(m_skin.SelectedFontColor);
            }
            return m_selectedFontPen;
        }
        public Brush GetDefaultBrush()
        {
            if (m_defaultBrush == null)
            {
                m_defaultBrush = new SolidBrush(this.ForegroundColor);
            }
            return m_defaultBrush;
        }
        public Brush GetBackgroundBrush()
        {
            if (m_backgroundBrush == null)
            {
                m_backgroundBrush = new SolidBrush(this.BackgroundColor);
            }
            return m_backgroundBrush;
        }
        /// <summary>
        /// The black and red pens and brushes use fixed colours and never read the skin.
        /// </summary>
        public Pen GetBlackPen()
        {
            if (m_blackPen == null)
            {
                m_blackPen = new Pen(Color.Black);
            }
            return m_blackPen;
        }
        public Pen GetRedPen()
        {
            if (m_redPen == null)
            {
                m_redPen = new Pen(Color.Red);
            }
            return m_redPen;
        }
        public Brush GetBlackBrush()
        {
            if (m_blackBrush == null)
            {
                m_blackBrush = new SolidBrush(Color.Black);
            }
            return m_blackBrush;
        }
        public Brush GetRedBrush()
        {
            if (m_redBrush == null)
            {
                m_redBrush = new SolidBrush(Color.Red);
            }
            return m_redBrush;
        }
        /// <summary>
        /// Any value not listed, including Default, falls back to the foreground brush.
        /// </summary>
        public Brush GetBrush(SkinColor _color)
        {
            // Each case calls the matching cached getter, so a SkinColor request and a direct
            // getter call return the same instance.
            switch (_color)
            {
                case (SkinColor.Black):
                    return GetBlackBrush();
                case (SkinColor.Red):
                    return GetRedBrush();
                case (SkinColor.Alternative):
                    return GetAlternativeBrush();
                case (SkinColor.Selected):
                    return GetSelectedBrush();
                case (SkinColor.LongSelected):
                    return GetLongSelectedBrush();
                case (SkinColor.Background):
                    return GetBackgroundBrush();
                default:
                    return GetDefaultBrush();
            }
        }
        /// <summary>
        /// Keys are boxed Color values, and Color equality also compares the name, so Color.Red and
        /// Color.FromArgb(255, 0, 0) become separate entries with separate brushes.
        /// </summary>
        private Hashtable m_colorBrushes = new System.Collections.Hashtable();
        /// <summary>
        /// Keeps one brush per distinct colour for the life of this provider. The cache only grows.
        /// </summary>
        public Brush GetBrush(Color _color)
        {
            // The first request for a colour stores the brush; every later request with an equal
            // key gets that first brush back.
            if (!m_colorBrushes.ContainsKey(_color))
            {
                m_colorBrushes[_color] = new SolidBrush(_color);
            }
            return (Brush)m_colorBrushes[_color];
        }
        public Brush GetAlternativeBrush()
        {
            if (m_alternativeBrush == null)
            {
                m_alternativeBrush = new SolidBrush(this.AlternativeForegroundColor);
            }
            return m_alternativeBrush;
        }
        public Brush GetSelectedBrush()
        {
            if (m_selectedBrush == null)
            {
                m_selectedBrush = new SolidBrush(this.SelectedColor);
            }
            return m_selectedBrush;
        }
        public Brush GetFontBrush()
        {
            if (m_FontBrush == null)
            {
                m_FontBrush = new SolidBrush(m_skin.FontColor);
            }
            return m_FontBrush;
        }
        public Brush GetSelectedFontBrush()
        {
            if (m_selectedFontBrush == null)
            {
                m_selectedFontBrush = new SolidBrush(m_skin.SelectedFontColor);
            }
            return m_selectedFontBrush;
        }
        public Brush GetLongSelectedBrush()
        {
            if (m_longSelectedBrush == null)
            {
                m_longSelectedBrush = new SolidBrush(this.LongSelectedColor);
            }
            return m_longSelectedBrush;
        }
        private ArrayList m_bufferBitmaps = new ArrayList();
        private ArrayList m_bufferGraphics = new ArrayList();
        /// <summary>
        /// Keeps one bitmap and Graphics pair per distinct size. Every caller asking for the same
        /// size gets the same pair, so earlier drawing may still be on it. Callers must not dispose
        /// either object.
        /// </summary>
        public void GetBuffer(int _width, int _height, out Bitmap bitmap, out Graphics graphics)
        {
            // A linear scan over the two parallel lists. A buffer is reused only when both width
            // and height match, so a 100x50 request never reuses a 50x100 or 200x100 buffer.
            for (int i=0; i<m_bufferBitmaps.Count; i++)
            {
                Bitmap temp = (Bitmap)m_bufferBitmaps[i];
                if (temp.Width == _width && temp.Height == _height)
                {
                    bitmap = temp;
                    graphics = (Graphics)m_bufferGraphics[i];
                    return;
                }
            }
            // A new size adds an entry for the rest of the provider's life. Bitmap throws
            // ArgumentException for a zero or negative width or height, so nothing is added in
            // that case.
            bitmap = new Bitmap(_width, _height);
            graphics = Graphics.FromImage(bitmap);
            // Both lists are kept index-parallel, so they must always be added to together.
            m_bufferBitmaps.Add(bitmap);
            m_bufferGraphics.Add(graphics);
        }
        #region Dispose
        /// <summary>
        /// Releases every skin-based font, pen and brush that was built, then each buffer bitmap
        /// and each buffer Graphics.
        /// </summary>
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
            
            foreach (Bitmap bmp in m_bufferBitmaps)
            {
                bmp.Dispose();
            }
            foreach (Graphics graphics in m_bufferGraphics)
            {
                graphics.Dispose();
            }
        }
        /// <summary>
        /// Fields whose getters never ran are still null, so the null test lets Dispose pass every
        /// field without checking which ones were built.
        /// </summary>
        private void Dispose(IDisposable _object)
        {
            if (_object != null)
            {
                _object.Dispose();
            }
        }
        /// <summary>
        /// Brush fields bind to this overload as the more specific match; it does the same
        /// null-checked dispose.
        /// </summary>
        private void Dispose(Brush _object)
        {
            if (_object != null)
            {
                _object.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Content larger than the clip is first cut down to the clip size. MiddleLeft and
        /// MiddleRight are inset by HORIZONTAL_BORDER*2 from the side. Any other value gives the
        /// top-left position. For example, a clip of (10,20,100,30) with content 40x10 and
        /// MiddleCenter gives X = 10 + (100-40)/2 = 40 and Y = 20 + (30-10)/2 = 30, so the result
        /// is (40,30,41,11).
        /// </summary>
        public Rectangle GetAlignedContentRectangle(ContentAlignment alignment, SizeF contentSize, Rectangle clipRect)
        {
            // Clamping keeps each offset that has no border inset at zero or more: content of
            // 150x10 in a clip 100 wide is treated as 100x10.
            if (contentSize.Width > clipRect.Width)
            {
                contentSize.Width = clipRect.Width;
            }
            if (contentSize.Height > clipRect.Height)
            {
                contentSize.Height = clipRect.Height;
            }

            Point result = new Point(0, 0);

            switch (alignment)
            {
                case (ContentAlignment.BottomCenter):
                    // The (int) cast truncates, so an odd gap rounds down: a width of 100 with
                    // content 41 gives (100-41)/2 = 29.5, stored as 29.
                    result.X = (int)((clipRect.Width - contentSize.Width )/2);
                    result.Y = (int)(clipRect.Height - contentSize.Height);
                    break;
                case (ContentAlignment.BottomLeft):
                    result.X = 0;
                    result.Y = (int)(clipRect.Height - contentSize.Height);
                    break;
                case (ContentAlignment.BottomRight):
                    result.X = (int)(clipRect.Width - contentSize.Width);
                    result.Y = (int)(clipRect.Height - contentSize.Height);
                    break;
                case (ContentAlignment.MiddleCenter):
                    result.X = (int)((clipRect.Width - contentSize.Width )/2);
                    result.Y = (int)((clipRect.Height - contentSize.Height )/2);
                    break;
                case (ContentAlignment.MiddleLeft):
                    // MiddleLeft ignores the content width, and only the left edge moves in by
                    // HORIZONTAL_BORDER*2.
                    result.X = BaseControl.HORIZONTAL_BORDER*2;
                    result.Y = (int)((clipRect.Height - contentSize.Height )/2);
                    break;
                case (ContentAlignment.MiddleRight):
                    // If the content fills the whole clip width, X lands HORIZONTAL_BORDER*2 to
                    // the left of clipRect.Left.
                    result.X = (int)((clipRect.Width - contentSize.Width ))-BaseControl.HORIZONTAL_BORDER*2;
                    result.Y = (int)((clipRect.Height - contentSize.Height )/2);
                    break;
                case (ContentAlignment.TopCenter):
                    result.X = (int)((clipRect.Width - contentSize.Width )/2);
                    result.Y = 0;
                    break;
                case (ContentAlignment.TopLeft):
                    result.X = 0;
                    result.Y = 0;
                    break;
                case (ContentAlignment.TopRight):
                    result.X = (int)(clipRect.Width - contentSize.Width);
                    result.Y = 0;
                    break;
            }
            // Offsets were computed relative to the clip's top-left corner and are moved into its
            // coordinates here; with a clip at (10,20), TopLeft gives (10,20).
            result.X += clipRect.Left;
            result.Y += clipRect.Top;
            // One pixel is added to each size, so the result is one larger than the clamped
            // content.
            return new Rectangle(result.X, result.Y, (int)contentSize.Width + 1, (int)contentSize.Height + 1);
        }
        /// <summary>
        /// Fills a rectangle whose corners are circles of diameter HORIZONTAL_BORDER*4. The
        /// rectangle should be at least that wide and high, or the strip sizes turn negative.
        /// </summary>
        public void DrawRoundRectangle(Rectangle _rect, Graphics _graphics, Brush _brush)
        {
            // padding is the corner radius: each circle's bounding square is padding*2 on a side,
            // and the strips start padding in from each edge, where the circle centres lie.
            int padding = BaseControl.HORIZONTAL_BORDER *2;
            // The right and bottom circles are moved in by one pixel so they end inside the
            // rectangle.
            _graphics.FillEllipse(_brush, new Rectangle(_rect.X+_rect.Width-padding*2-1, _rect.Y, padding*2, padding*2));
            // If padding were 4 and the rectangle were 0,0,40,30, these bottom circles would start
            // at y = 30-8-1 = 21 and end at y = 29, the last row inside.
            _graphics.FillEllipse(_brush, new Rectangle(_rect.X+_rect.Width-padding*2-1, _rect.Y+_rect.Height-padding*2-1, padding*2, padding*2));
            _graphics.FillEllipse(_brush, new Rectangle(_rect.X, _rect.Y+_rect.Height-padding*2-1, padding*2, padding*2));
            _graphics.FillEllipse(_brush, new Rectangle(_rect.X, _rect.Y, padding*2, padding*2));

            // The full-width middle band, then the top and bottom strips between the corner
            // circles.
            _graphics.FillRectangle(_brush, _rect.X, _rect.Y+padding, _rect.Width, _rect.Height-padding*2);
            // Both strips run from X+padding to X+Width-padding, through the circle centres, so
            // there is no gap between a strip and its corner circles.
            _graphics.FillRectangle(_brush, _rect.X+padding, _rect.Y, _rect.Width-padding*2, padding);
            _graphics.FillRectangle(_brush, _rect.X+padding, _rect.Y+_rect.Height-padding, _rect.Width-padding*2, padding);
        }
    }
}
