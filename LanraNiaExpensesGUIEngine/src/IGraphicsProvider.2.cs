/*
 * Drawing resources and helpers a control needs: skin colors, fonts, pens, brushes, reusable
 * off-screen buffers, content alignment and rounded-rectangle filling. GraphicsProvider caches
 * everything it returns and frees it in Dispose, so callers only borrow these objects.
 */
using System.Drawing;

namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// Summary description for IGraphicsProvider.
	/// </summary>
	public interface IGraphicsProvider
	{
		Color BackgroundColor {get;}
		Color ForegroundColor {get;}
		Color[] ChartColors {get;}
		float SmallFontHeight {get;set;}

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

		/// <summary>
		/// Both out values refer to a buffer that GraphicsProvider may also hand to other callers
		/// asking for the same size.
		/// </summary>
		void GetBuffer(int _width, int _height, out Bitmap bitmap, out Graphics graphics);

		Rectangle GetAlignedContentRectangle(ContentAlignment alignment, SizeF contentSize, Rectangle clipRect);

		void DrawRoundRectangle(Rectangle _rect, Graphics _graphics, Brush _brush);

		void Dispose();
	}
}
