namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// Summary description for OnControlEvent.
	/// </summary>
	public delegate void OnControlEvent(IControl _sender);
}
