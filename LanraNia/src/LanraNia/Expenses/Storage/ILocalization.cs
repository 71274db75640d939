namespace LanraNia.Expenses.Storage
{
	public interface ILocalization
	{
		string GetString(string _id);
		/// <summary>
		/// The labels of the built-in keyboard's keys, in the order the key buttons take them.
		/// </summary>
		string[] GetKeysAbc();
	}
}
