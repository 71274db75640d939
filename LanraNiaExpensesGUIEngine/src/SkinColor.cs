using LanraNia.Expenses.Common;

namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// Class enum to define skin dependant colors.
	/// </summary>
	public enum SkinColor 
	{
		/// <summary>
		/// Default is first, so an unset colour field means Default.
		/// </summary>
		Default,
		Alternative,
		Selected,
		LongSelected,
		Red,
		Black,
		Background,
	}
}
