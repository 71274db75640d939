using System.Collections;
using LanraNia.Expenses.Core;
using Xunit;

namespace LanraNia.Tests
{
	/// <summary>
	/// The program's jobs, run from its start as a user runs them.
	/// </summary>
	public class JobTests
	{
		[Fact]
		public void TheProgramStartsOnTheAccountsOfANewFile()
		{
			using (Driver p = new Driver())
			{
				Assert.Equal("AccountView", p.ScreenID);
				ArrayList accounts = p.Rows("account_list");
				Assert.Equal("Cash", ((ITag)accounts[0]).Name);
				Assert.Equal("Total: $0.00", p.Label("balance"));
			}
		}
	}
}
