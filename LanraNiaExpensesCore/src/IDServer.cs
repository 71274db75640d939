using System;

namespace LanraNia.Expenses.Core
{
	/// <summary>
	/// Generates object IDs
	/// </summary>
	public sealed class IDServer
	{
		/// <summary>
		/// Default ID value for an uninitialized object
		/// </summary>
		public const int EMPTY_ID = 0;

		/// <summary>
		/// Generate new ID (local machine must be aproxymately synchronized with network)
		/// </summary>
		/// <returns>new ID</returns>
		public static int GenerateID()
		{
			// Ticks are 100 ns, so the shift by 20 makes one step about 0.1 s. The random part
			// under 100000 spreads IDs made within one step. The modulo keeps the sum below about
			// 954 million, so it fits in an int.
			return (int)(((DateTime.Now.Ticks % 1000000000000000) >> 20) + s_random.Next(100000));
		}
		static Random s_random = new Random();
	}

}
