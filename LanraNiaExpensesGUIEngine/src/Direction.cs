namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// Summary description for Direction.
	/// </summary>
	public enum Direction : byte
	{
		/// <summary>
		/// Stored as one byte in ControlConfig, so reordering changes the meaning of saved layouts.
		/// </summary>
		Up,
		Down,
		Left,
		Right
	}
}
