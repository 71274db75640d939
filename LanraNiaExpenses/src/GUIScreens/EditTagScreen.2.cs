/*
 * Names a tag and saves it under a chosen parent. The constructor reads the tag to edit from
 * Context, plus its candidate parents, which arrive as either an ITag array or a single ITag.
 * Construct adds a currency drop-down only when the first parent's category is TOP, and loads the
 * currencies asynchronously into FillCurrencies. It adds a parent toggle only when more than one
 * parent was given. Text entry uses a WinCE text box or an on-screen keyboard, as configured.
 * Saving copies the name and chosen currency into the tag and calls SaveTag with the current
 * parent. On success AddTag puts the saved tag under the selected-tag key and navigates back.
 */
using System;
using System.Collections;

using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIScreens
{
	public sealed class EditTagScreen : BaseScreen, IScreen
	{
		public const string EDIT_TAG_SCREEN_ID = "EditTag";

		private WinTextBox m_winKeyBoard;
		private IForm m_form;

		private ITag m_tag;
		private ITag[] m_parents;
		/// <summary>
		/// Index into m_parents for the parent the tag will be saved under. parentSelect switches
		/// it between 0 and 1.
		/// </summary>
		private int m_parentInd = 0;

		private LabelButton m_currencyBtn;
		private LabelButton m_OKBtn;
		private LabelButton m_parentBtn;
		private TextButton m_text;

		private SelectPopup m_currencySelect;
		private IList m_currencyList;
		private Keyboard m_keyboard;

		public EditTagScreen(IForm _form, IBusinessLogicProvider _business) 
			: base(_form, _business) 
		{
			m_form = _form;
			m_tag = (ITag)Context[CONTEXT_KEY_TAG_TO_EDIT];
			m_parents = Context[CONTEXT_KEY_SELECTED_TAG] as ITag[];
			// When Context holds a single tag instead of an array, it is wrapped so that
			// m_parents[0] can always be indexed.
			if (m_parents == null)
			{
				m_parents = new ITag[1];
				m_parents[0] = (ITag)Context[CONTEXT_KEY_SELECTED_TAG];
			}
		}

		private void FillCurrencies(CurrencyCollection _result)
		{
			// The currency list arrives asynchronously, so the screen may already be closed by
			// then.
			if (m_disposed)
				return;

			// The first currency becomes the default choice, and the full list is kept for the
			// popup. CurrencySelect opens nothing until this has run.
			m_currencyBtn.Object = _result[0];
			m_currencyList = _result.AsArray;
		}

		#region IScreen Members

		public string ID
		{
			get { return EDIT_TAG_SCREEN_ID; }
		}
		
		public void Construct(ScreenConfig _config, ControlBuilder _builder)
		{
			LabelButton cancel = _builder.CreateNavButton(_config.GetControlConfig("X"));
			cancel.Label = GetLocalizedString("X");
			cancel.OnClick += new OnControlEvent(CancelBtn_OnClick);
			ChildControls.Add(cancel);

			// Only the first parent decides whether the currency controls exist. Toggling to
			// another parent later does not add or remove them.
			if (m_parents[0].Category == TagCategory.TOP)
			{
				LabelButton currecyButton = _builder.CreateDropDownButton(_config.GetControlConfig(CONTEXT_KEY_CURRENCY));
				ChildControls.Add(currecyButton);
				currecyButton.OnClick += new OnControlEvent(CurrencySelect);
				currecyButton.Sticky = true;
			
				SelectPopup select = _builder.CreateSelectPopup(_config.GetControlConfig("currency_control"),
					_config.GetControlConfig("currency_entry"),
					_config.GetControlConfig("currency_scroll_up"),
					_config.GetControlConfig("currency_scroll_down"));
				ChildControls.Add(select);

				m_currencySelect = select;
				m_currencyBtn = currecyButton;

				m_businessLogic.GetCurrencies(new GetCurrenciesResult(FillCurrencies));
			}

			// The toggle appears only with several parents. It flips between indices 0 and 1, so
			// with two parents, clicks go 0, 1, 0.
			if (m_parents.Length > 1)
			{
				LabelButton parentButton = _builder.CreateNavButton(_config.GetControlConfig(CONTEXT_KEY_CURRENCY));
				parentButton.OnClick += new OnControlEvent(parentSelect);
				parentButton.Sticky = true;
				ChildControls.Add(parentButton);
				m_parentBtn = parentButton;
			}
			if (m_businessLogic.Config.KeyboardLayout == LayoutType.WinCe)
			{
				m_OKBtn = _builder.CreateNavButton(_config.GetControlConfig("Save"));
				m_OKBtn.OnClick += new OnControlEvent(OKBtn_OnClick);
				ChildControls.Add(m_OKBtn);
				m_winKeyBoard = _builder.CreateWinTextBox(_config.GetControlConfig("win_textbox"));
				m_winKeyBoard.Text = m_tag.Name;
				m_winKeyBoard.MaxLength = _builder.GetMaxTextLength();
				m_winKeyBoard.OnClick += new OnControlEvent(OKBtn_OnClick);
				ChildControls.Add(m_winKeyBoard);
			}
			else
			{
				Keyboard keyboard = _builder.CreateKeyboard(_config, m_form.GetKeys(m_businessLogic.Config.KeyboardLayout));
				if (m_tag.Name != null && m_tag.Name != string.Empty)
				{
					keyboard.TextButton.Label = m_tag.Name;
					ShowHint(GetLocalizedString("push name to save"));
				}
				else
				{
					keyboard.TextButton.OnFirstLetter += new OnControlEvent(FirstLetterPushed);
					// m_text is kept only when the name starts out empty, so SetLabels updates the
					// placeholder only in that case.
					m_text = keyboard.TextButton;
				}
				keyboard.TextButton.OnClick += new OnControlEvent(OKBtn_OnClick);
				keyboard.MaxLength = _builder.GetMaxTextLength();
				keyboard.Init();
				ChildControls.Add(keyboard);
				m_keyboard = keyboard;
			}
			// The initial labels reflect the first parent, which matches m_parentInd starting at
			// 0.
			SetLabels(m_parents[0]);
		}

		private void parentSelect(IControl _sender)
		{
			m_parentInd = m_parentInd == 0 ? 1 : 0;
			SetLabels(m_parents[m_parentInd]);
		}

		private void SetLabels(ITag selected)
		{
			// The title and save labels use the root tag name of the selected parent, shown as the
			// localized word followed by a space and that name.
			SetTitle(GetLocalizedString("edit") + " " + selected.Root.Name);
			if (m_text != null)
				m_text.SetPlaceHolder(GetLocalizedString("Save") + " " + selected.Root.Name);
			if (m_OKBtn != null)
				m_OKBtn.Label = GetLocalizedString("Save") + " " + selected.Root.Name;
			if (m_parentBtn != null)
				m_parentBtn.Label = m_parents[m_parentInd].Name;
			
		}

		private void FirstLetterPushed(IControl _sender)
		{
			ShowHint(GetLocalizedString("push name to save"));
		}

		private void CurrencySelect(IControl _sender)
		{
			// A click opens the popup only when it is hidden and currencies have loaded. Any other
			// click hides it, including clicks made before loading finishes.
			if (!m_currencySelect.Visible && m_currencyList != null)
				m_currencySelect.Show(m_currencyList, new SelectPopup.SelectCallback(SetCurrency));
			else
				m_currencySelect.Hide();
		}

		private void SetCurrency(object _selected)
		{
			// Anything other than a Currency keeps the previous choice. In both cases the sticky
			// button is deselected afterwards.
			if (_selected is Currency)
				m_currencyBtn.Object = _selected;

			m_currencyBtn.Selected = false;
		}

		public void Init()
		{
			if (m_winKeyBoard != null)
			{
				m_form.ShowWinMenu();
				m_winKeyBoard.Init();
			}
		}

		private string GetText()
		{
			if (m_winKeyBoard != null)
				return m_winKeyBoard.Text;

			return m_keyboard.TextButton.Label;
		}

		#endregion

		#region BaseScreen Members

		protected override void ScreenDispose()
		{
			// The tag-to-edit entry is removed from Context on dispose. The selected-tag entry is
			// left in place, because AddTag sets it on success.
			Context.Remove(CONTEXT_KEY_TAG_TO_EDIT);
			m_form.HideWinMenu();
		}

		#endregion

		private void OKBtn_OnClick(IControl _sender)
		{
			// With no tag in Context, saving does nothing.
			if (m_tag == null)
				return;

			m_tag.Name = GetText();

			// A currency is assigned only when the drop-down exists and holds a value. Otherwise
			// the tag keeps its current currency.
			if (m_currencyBtn != null && m_currencyBtn.Object != null)
				m_tag.Currency = m_currencyBtn.Object as Currency;

			m_businessLogic.SaveTag(m_tag, m_parents[m_parentInd], new OperationResult(AddTag));
		}

		private void AddTag(string _result, object _tag)
		{
			if (m_disposed)
				return;

			if (_result == null || _result == string.Empty)
			{
				// The tag returned by the save replaces whatever was under the selected-tag key,
				// which may have been a parent array.
				Context[CONTEXT_KEY_SELECTED_TAG] = _tag;
				NavigateBack();
			}
			else
				ShowError(GetLocalizedString(_result));
		}

		private void CancelBtn_OnClick(IControl _sender)
		{
			NavigateBack();
		}
	}
}
