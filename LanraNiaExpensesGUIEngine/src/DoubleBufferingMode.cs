namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// Summary description for DoubleBufferingMode.
	/// </summary>
	public enum DoubleBufferingMode : byte
	{
		/// <summary>
		/// Stored as one byte in ControlConfig, so reordering changes the meaning of saved layouts.
		/// </summary>
		Private,
		Shared
	}
}
