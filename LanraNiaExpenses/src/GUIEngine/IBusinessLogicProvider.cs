using System;

using LanraNia.Expenses.Storage;

namespace LanraNia.Expenses.GUIEngine
{
	/// <summary>
	/// Action object interface
	/// </summary>
	public interface IActionObjet
	{
		/// <summary>
		/// Perform action
		/// </summary>
		void DoAction();
	}

	/// <summary>
	/// Business logic provider interface
	/// </summary>
	public interface IBusinessLogicProvider : ITagStorage, ITransactionStorage
	{
		/// <summary>
		/// General configuration
		/// </summary>
		GeneralConfig Config { get; }
	}
}
