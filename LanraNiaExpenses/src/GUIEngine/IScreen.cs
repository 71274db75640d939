using System.Collections;

namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// Keyboard type
	/// </summary>
	public enum KeyboardMode : byte
	{
		/// <summary>
		/// Windows
		/// </summary>
		Windows,
		/// <summary>
		/// Qwerty
		/// </summary>
		QWERTY,
		/// <summary>
		/// ABC
		/// </summary>
		ABC
	}

	/// <summary>
	/// Main application form interface
	/// </summary>
	public interface IForm
	{
		/// <summary>
		/// Current winform context
		/// </summary>
		Hashtable Context { get; }

		/// <summary>
		/// Initiate navigation
		/// </summary>
		/// <param name="_screenID"></param>
		void Navigate(string _screenID);

		/// <summary>
		/// Current title
		/// </summary>
		string Title { get; }

		/// <summary>
		/// Show hint
		/// </summary>
		/// <param name="_message"></param>
		void ShowHint(string _message);

		/// <summary>
		/// Show error
		/// </summary>
		/// <param name="_message"></param>
		void ShowError(string _message);

		/// <summary>
		/// Set title
		/// </summary>
		/// <param name="_text"></param>
		void SetTitle(string _text);

		/// <summary>
		/// Clear all hints
		/// </summary>
		void ClearHints();

        /// <summary>
        /// Get localized string
        /// </summary>
        /// <param name="_id"></param>
        /// <returns></returns>
        string GetLocalizedString(string _id);

        /// <summary>
        /// Get key set
        /// </summary>
        /// <param name="_layout"></param>
        /// <returns></returns>
        string[] GetKeys(KeyboardMode _layout);

        /// <summary>
        /// Show default Windows menu
        /// </summary>
        void ShowWinMenu();

        /// <summary>
        /// Hide default Windows menu
        /// </summary>
        void HideWinMenu();

		/// <summary>
		/// Quit application
		/// </summary>
		void Quit();

        /// <summary>
        /// Show Internet Browser
        /// </summary>
        /// <param name="_addr"></param>
		void ShowBrowser(string _addr);

        /// <summary>
        /// Show open file dialog
        /// </summary>
        /// <returns></returns>
        string SelectFile();

	}

	/// <summary>
	/// Screen interface
	/// </summary>
	public interface IScreen
	{
		/// <summary>
		/// Screen unique ID
		/// </summary>
		string ID { get; }

		/// <summary>
		/// Child controls collection
		/// </summary>
		ArrayList ChildControls { get; }

		/// <summary>
		/// Construct screen controls
		/// </summary>
		/// <param name="_config"></param>
		/// <param name="_builder"></param>
		void Construct(ScreenConfig _config, ControlBuilder _builder);

		/// <summary>
		/// Initiate screen
		/// </summary>
		void Init();

        /// <summary>
        /// Dispose screen
        /// </summary>
        void Dispose();
	}
}
