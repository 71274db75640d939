/*
 * Contracts between screens, the hosting form and the business layer. A screen is built by
 * Construct from a ScreenConfig and filled by Init, and it reaches the user only through IForm.
 * Its data comes from an IBusinessLogicProvider, which joins tag and transaction storage with the
 * general config.
 */
using System.Collections;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIScreens.BusinessControls;
using LanraNia.Expenses.Storage;


namespace LanraNia.Expenses.GUIEngine
{
	public interface IActionObjet
	{
		void			DoAction();
	}

	public interface IBusinessLogicProvider : ITagStorage, ITransactionStorage
	{
		GeneralConfig	Config { get;}
	}

	public interface IForm
	{
		void			Navigate(string _screenID);
		void			ShowHint(string _message);
		void			ShowError(string _message);
		void			SetTitle(string _text);
		void			ClearHints();
		string			GetLocalizedString(string _id);
		string[]		GetKeys(KeyboardMode _layout);
		/// <summary>
		/// Screens pass objects to each other through this table, such as the transaction being
		/// edited.
		/// </summary>
		Hashtable		Context { get;}
		string			Title { get;}
		void			ShowWinMenu();
		void			HideWinMenu();
		void			Quit();
		void			EmptyExit();
		bool			ShowYesNoDialog(string _message);
		void			ShowBrowser(string _addr);
		string			SelectFile();
		string			SelectFolder();
	}

	public interface IScreen
	{
		string			ID { get;}
		ArrayList		ChildControls { get;}
		void			Construct(ScreenConfig _config, ControlBuilder _builder);
		void			Dispose();
		void			Init();
	}

	public enum KeyboardMode : byte
	{
	Windows = 0,
	QWERTY_obsolete = 1,
	ABC = 2,
	}
}
