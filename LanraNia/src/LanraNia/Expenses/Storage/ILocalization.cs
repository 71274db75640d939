namespace LanraNia.Expenses.Storage
{
	public interface ILocalization
	{
		string GetString(string _id);
		/// <summary>
		/// Lists every text key GetString can look up, in alphabetical order.
		/// </summary>
		string[] GetKeysAbc();
	}
}
