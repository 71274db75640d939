namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// Represents an empty object
	/// </summary>
	public sealed class EmptyObject : IDObject
	{
		public static EmptyObject Instance = new EmptyObject();

		/// <summary>
		/// ID of the empty object
		/// </summary>
		public int ID
		{
			get
			{
				// The ID of an object that has not been assigned one yet.
				return IDServer.EMPTY_ID;
			}
		}
	}
}
