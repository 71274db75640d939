/*
 * Declares what controls draw with: skin fonts, pens and brushes, fixed black and red ones,
 * brushes looked up by skin slot or by any colour, shared off-screen buffers, content alignment
 * and rounded fills.
 */
using System.Drawing;

namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// Objects returned are shared instances owned by the provider, so callers must not dispose
	/// them. GetBuffer hands out the same buffer for equal sizes.
	/// </summary>
	public interface IGraphicsProvider
	{
        Font GetStandardFont();
        Font GetBigFont();
        Font GetSmallFont();
        Font GetStandardFontAlternative();
        Font GetBigFontAlternative();
        Pen GetDefaultPen();
        Pen GetSelectedPen();
        Pen GetSelectedFontPen();
        Brush GetDefaultBrush();
        Brush GetAlternativeBrush();
        Brush GetSelectedBrush();
        Brush GetLongSelectedBrush();
        Brush GetSelectedFontBrush();
        Brush GetFontBrush();
        Brush GetBackgroundBrush();
        Pen GetBlackPen();
        Pen GetRedPen();
        Brush GetBlackBrush();
        Brush GetRedBrush();
        Brush GetBrush(SkinColor _color);
        Brush GetBrush(Color _color);
        Color BackgroundColor
        {
            get;
        }
        Color ForegroundColor
        {
            get;
        }
        Color[] ChartColors
        {
            get;
        }
		/// <summary>
		/// This is the only settable member. In GraphicsProvider it is a plain stored value, 0
		/// until a caller sets it.
		/// </summary>
		float SmallFontHeight
		{
			get;
			set;
		}
        void GetBuffer(int _width, int _height, out Bitmap bitmap, out Graphics graphics);
        Rectangle GetAlignedContentRectangle(ContentAlignment alignment, SizeF contentSize, Rectangle clipRect);
        void DrawRoundRectangle(Rectangle _rect, Graphics _graphics, Brush _brush);

        /// <summary>
        /// Declared directly instead of through IDisposable, so a using statement cannot take an
        /// IGraphicsProvider without a cast.
        /// </summary>
        void Dispose();
    }
}
