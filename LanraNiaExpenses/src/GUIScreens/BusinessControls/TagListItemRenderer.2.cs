/*
 * Paints one tag row: the tag name, indented by depth and suffixed with DEFAULT_STRING for the
 * default tag, plus a bottom separator whose pen reflects the tag's category. TagFormat is shared
 * with the account and checked-tag renderers. The label rectangle is measured on the first paint
 * and cached until Recalc empties it.
 */
using System.Drawing;
using System.Windows.Forms;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens.BusinessControls
{
	public sealed class TagListItemRenderer : IRenderer
	{

		public static string DEFAULT_STRING = "<default>";
		private IGraphicsProvider		m_provider;
		private LabelButton				m_button;

		private string					m_label = string.Empty;
		private bool					m_isGroup;
		private Rectangle				m_labelRectangle = Rectangle.Empty;
		/// <summary>
		/// Starts as the default pen; RecalcLabelProperties replaces it according to the tag's
		/// category.
		/// </summary>
		private Pen						m_pen;

		public TagListItemRenderer(IGraphicsProvider _provider, LabelButton _button) 
		{
			m_provider = _provider;
			m_button = _button;
			m_pen = _provider.GetDefaultPen();
		}

		public void Recalc()
		{
			// Rectangle.Empty is the "not measured" marker that both paint methods check.
			m_labelRectangle = Rectangle.Empty;

		}
		
		private void RecalcLabelProperties(Graphics _graphics)
		{
			ITag tag = (ITag)m_button.Object;

			TagFormat(tag, m_button.Label, out m_label, out m_isGroup);

			if (tag.Default) m_label += "   " + DEFAULT_STRING; 
			
			SizeF measure = _graphics.MeasureString(m_label, GetFont());
			// Uses the button's own ContentAlignment, whereas the other renderers here fix
			// MiddleLeft.
			m_labelRectangle = m_provider.GetAlignedContentRectangle(m_button.ContentAlignment, measure, m_button.ContentRectangle);

			// Income rows get a red separator, expense rows a black one, and all other categories
			// the default pen.
			if (tag.Category==TagCategory.Income)
				m_pen = m_provider.GetRedPen();
			else if (tag.Category==TagCategory.Expense)
				m_pen = m_provider.GetBlackPen();
			else
				m_pen = m_provider.GetDefaultPen();

		}

		private Font GetFont()
		{
			return m_isGroup? m_provider.GetStandardFontAlternative() : m_provider.GetStandardFont();
		}
		/// <summary>
		/// Prefixes one space per parent level and reports a group when the tag has children. For
		/// example, a tag with ParentCount 2 and label "Food" gives "  Food". A null tag leaves the
		/// label unchanged and is never a group.
		/// </summary>
		public static void TagFormat(ITag _tag, string _label, out string _indentLabel, out bool _isGroup)
		{
			if (_tag==null)
			{
				_isGroup=false;
				_indentLabel=_label;
			}
			else
			{
				if (_tag.ParentCount>0)
				{
					string[] spaces = new string[_tag.ParentCount];
					for (int i = 0; i < spaces.Length; i++) spaces[i] = " ";
					_indentLabel = string.Concat(spaces) + _label;
				}
				else
					_indentLabel = _label;

				_isGroup = _tag.ChildCount>0;
			}
		}

		#region IRenderer Members

		public void PaintDefault(PaintEventArgs e)
		{
			if  ( m_button.Object != null)
			{
				if (m_labelRectangle == Rectangle.Empty) RecalcLabelProperties(e.Graphics);
				e.Graphics.DrawString(m_label, GetFont(), m_provider.GetDefaultBrush(), m_labelRectangle);
			}
			// Drawn even when Object is null. In that case it uses whichever pen the last
			// measurement chose, or the default pen.
			e.Graphics.DrawLine(m_pen, 
				m_button.ContentRectangle.X, m_button.ClientRectangle.Bottom, 
				m_button.ContentRectangle.X+m_button.ContentRectangle.Width, m_button.ClientRectangle.Bottom);
		}

		public void PaintSelected(PaintEventArgs e)
		{
			if  ( m_button.Object != null)
			{
				if (m_labelRectangle == Rectangle.Empty) RecalcLabelProperties(e.Graphics);
				e.Graphics.DrawString(m_label, GetFont(), m_provider.GetSelectedFontBrush(), m_labelRectangle);
			}
		}

		public void PaintLongSelected(PaintEventArgs e)
		{
			//-- doesn't happen to tags ever
		}

		public void PaintBackgroundDefault(PaintEventArgs e)
		{
		}

		public void PaintBackgroundSelected(PaintEventArgs e)
		{
			m_provider.DrawRoundRectangle(m_button.ContentRectangle, e.Graphics, m_provider.GetSelectedBrush());
		}

		public void PaintBackgroundLongSelected(PaintEventArgs e)
		{
			//-- doesn't happen to tags ever
		}

		#endregion
	}
}
