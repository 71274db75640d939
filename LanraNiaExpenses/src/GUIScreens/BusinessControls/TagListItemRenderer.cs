using System;
using System.Drawing;
using System.Windows.Forms;

using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;

namespace LanraNia.Expenses.GUIScreens.BusinessControls
{
    /// <summary>
    /// Реализует интерфейс <see cref="IRenderer"/>. Используется для вывода информации о дереве категорий.
    /// </summary>
    public sealed class TagListItemRenderer: IRenderer
    {
        /// <summary>
        /// Appended after three spaces to the label of the tag marked as default. It can be
        /// replaced before items are laid out.
        /// </summary>
        public static string DEFAULT_STRING = "<default>";

        private IGraphicsProvider m_provider;
        private LabelButton m_button;
        /// <summary>
        /// Rectangle.Empty means the label layout must be recomputed on the next paint.
        /// </summary>
        private Rectangle m_labelRectangle = Rectangle.Empty;
        private string m_label = string.Empty; //Метка с учетом вложенности
        private bool m_isGroup;

        /// <summary>
        /// This starts as the default pen and changes to the category colour after the first
        /// layout. The bottom line uses it even when the button holds no tag.
        /// </summary>
        private Pen m_pen;

        public TagListItemRenderer(IGraphicsProvider _provider, LabelButton _button)
        {
            m_provider = _provider;
            m_button = _button;
            m_pen = _provider.GetDefaultPen();
        }

        public void Recalc()
        {
            m_labelRectangle = Rectangle.Empty;
        }

        /// <summary>
        /// Called only when the button's Object is set, and that Object must be an ITag or the cast
        /// throws.
        /// </summary>
        private void RecalcLabelProperties(Graphics _graphics)
        {
            ITag tag = (ITag)m_button.Object;

            // TagFormat must run before GetFont, because GetFont reads the m_isGroup value that
            // TagFormat sets.
            TagFormat(tag, m_button.Label, out m_label, out m_isGroup);

            //Определяем явлется ли данный элемент категорией по умолчанию. Если да - надо сделать пометку
            if(tag.Default)
            {
                m_label = m_label + "   " + TagListItemRenderer.DEFAULT_STRING;
            }

            // Measured in the bold-for-groups font so that the aligned rectangle fits the text as
            // it is drawn.
            SizeF size = _graphics.MeasureString(m_label, GetFont());

            //Определяем куда разместится надпись
            m_labelRectangle = m_provider.GetAlignedContentRectangle(m_button.ContentAlignment, size, m_button.ContentRectangle);

            // The separator colour shows the category: expense is red, income is black, and
            // anything else uses the default pen.
            if(tag.Category == TagCategory.Expense)
            {
                m_pen = m_provider.GetRedPen();
            }
            else if(tag.Category == TagCategory.Income)
            {
                m_pen = m_provider.GetBlackPen();    
            }
            else
            {
                m_pen = m_provider.GetDefaultPen();
            }
        }

        private Font GetFont()
        {
            if(m_isGroup)
            {
                return m_provider.GetStandardFontAlternative();
            }
            else
            {
                return m_provider.GetStandardFont();
            }
        }

        /// <summary>
        /// Статическая функция, формирует метку параметра _tag с учетом вложенности и указывает является ли элемент
        /// группирующим. Вынесена для совместного использования с <see cref="AccountListItemRenderer"/>.
        /// </summary>
        /// <param name="_tag">Категория</param>
        /// <param name="_label">Метка, использованная при создании кнопки в контроле <see cref="ListDisplay"/></param>
        /// <param name="_indentLabel">Параметр, куда будет помещена метка с учетом вложенности</param>
        /// <param name="_isGroup">Параметр, куда будет помещено значение, указывающее является ли данная категория
        /// группирующей</param>
        public static void TagFormat(ITag _tag, string _label, out string _indentLabel, out bool _isGroup)
        {
            // With no tag, the label is kept as given and treated as a non-group item.
            if(_tag == null)
            {
                _isGroup = false;
                _indentLabel = _label;
            }
            else
            {
                if(_tag.ParentCount > 0)
                {
                    // Each parent level adds one leading space. For example, ParentCount 2 and
                    // "Food" give "  Food".
                    string[] spaces = new string[_tag.ParentCount];
                    for(int i = 0; i < spaces.Length; i++)
                    {
                        spaces[i] = " ";
                    }

                    _indentLabel = String.Concat(spaces) + _label;
                }
                else
                {
                    _indentLabel = _label;
                }

                // Any tag that has children counts as a group and is drawn in the alternative
                // font.
                _isGroup = _tag.ChildCount > 0;
            }
        }

        public void PaintDefault(PaintEventArgs e)
        {
            //Если в кнопке не лежит категория - надо вывести только линию и все
            if(m_button.Object != null)
            {
                // The label is laid out lazily on first paint, or after Recalc has cleared the
                // rectangle.
                if(m_labelRectangle == Rectangle.Empty)
                {
                    RecalcLabelProperties(e.Graphics);
                }

                e.Graphics.DrawString(m_label, GetFont(), m_provider.GetDefaultBrush(), m_labelRectangle);
            }

            // The separator is drawn even without a tag, using whichever pen the last layout
            // chose.
            e.Graphics.DrawLine(m_pen, m_button.ContentRectangle.X, m_button.ClientRectangle.Bottom,
                m_button.ContentRectangle.X + m_button.ContentRectangle.Width, m_button.ClientRectangle.Bottom);
        }

        /// <summary>
        /// No separator here; the selected background drawn by PaintBackgroundSelected marks the
        /// row.
        /// </summary>
        public void PaintSelected(PaintEventArgs e)
        {
            //Если в кнопке не лежит категория - рисовать ничего не надо
            if(m_button.Object != null)
            {
                if(m_labelRectangle == Rectangle.Empty)
                {
                    RecalcLabelProperties(e.Graphics);
                }

                e.Graphics.DrawString(m_label, GetFont(), m_provider.GetSelectedFontBrush(), m_labelRectangle);
            }
        }

        public void PaintLongSelected(PaintEventArgs e)
        {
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
        }
    }
}
