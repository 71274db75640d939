namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// Summary description for ContentAlignment.
	/// </summary>
	public enum ContentAlignment : byte
	{
		/// <summary>
		/// Stored as a byte. Inside this namespace it hides System.Drawing.ContentAlignment.
		/// </summary>
		BottomCenter,
		BottomLeft,
		BottomRight,
		MiddleCenter,
		MiddleLeft,
		MiddleRight,
		TopCenter,
		TopLeft,
		TopRight
	}
}
