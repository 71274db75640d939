/*
 * Checks that the generator's main file loads back with its currencies, the fixed order of root
 * tags, and one opening entry whose tags and currency are the very objects of the trees, and that
 * a version-0 file reads its filters from a separate filter.stor. The second test writes that
 * older layout by lowering the serializer's application version, then loads it with the current
 * storage.
 */
using System.Collections;
using System.IO;
using CompactSerialization;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;
using Xunit;

namespace LanraNia.Tests
{
	public class StorageTests
	{
		[Fact]
		public void TheGeneratorsFileLoadsBackWithTheTreesOwnTags()
		{
			string folder;
			Program.LoadNew(true, out folder);
			MainFile main = MainFileStorage.m_mainFile;

			// 1 is the version the current storage writes.
			Assert.Equal(1, MainFileStorage.MainFileVersion);
			Assert.Equal(new[] { "$", "€", "£", "¥" }, new[] { main.Currencies[0].Label, main.Currencies[1].Label, main.Currencies[2].Label, main.Currencies[3].Label });
			Assert.True(main.Currencies[0].IsHome);
			Assert.IsType<AccountRootTag>(main.Tags[0]);
			Assert.IsType<ExpenseRootTag>(main.Tags[1]);
			Assert.IsType<IncomeRootTag>(main.Tags[2]);
			Assert.IsType<CounterpartyRootTag>(main.Tags[3]);
			Assert.IsType<CustomRootTag>(main.Tags[4]);
			Assert.IsType<SplitTag>(main.Tags[5]);
			Assert.IsType<AccountTransferTag>(main.Tags[6]);

			TagCollection accounts = ((ITagInternal)main.Tags[0]).Tags;
			ITag opening = ((ITagInternal)main.Tags[2]).Tags[0];
			Assert.Equal("Beginning balance", opening.Name);
			Assert.Equal(TagKind.BeginningBalance, opening.Kind);
			Assert.Equal(1, main.TransactionEntries.Count);
			TransactionEntry entry = main.TransactionEntries[0];
			Assert.Same(accounts[0], entry.AccountTag);
			Assert.Same(main.DefaultAccount, entry.AccountTag);
			Assert.Same(opening, entry.IncomeExpenseTag);
			Assert.Same(main.Tags[3], entry.CounterpartyTag);
			Assert.Same(main.Currencies[0], entry.AccountTag.Currency);
			Assert.Equal(TagCategory.Income, entry.IncomeExpenseTag.Category);
		}

		[Fact]
		public void AVersionZeroFileTakesItsFiltersFromFilterStor()
		{
			Program.Register();
			string folder = Program.NewFolder();
			TransactionListFilter saved = new TransactionListFilter();
			saved.Name = "old filter";
			// This setting is global, so the finally block always restores version 1 for the tests
			// that follow.
			CompactFormatterServices.SetApplicatonVersion(0);
			try
			{
				string old = Directory.GetCurrentDirectory();
				// The working directory is switched so that SaveNew's file lands in the new
				// folder, then restored.
				Directory.SetCurrentDirectory(folder);
				MainFileStorage.SaveNew(0);
				Directory.SetCurrentDirectory(old);
				CompactFormatterServices.SaveObjectFile(Path.Combine(folder, "filter.stor"), new ArrayList { saved });
			}
			finally
			{
				CompactFormatterServices.SetApplicatonVersion(1);
			}

			new MainFileStorage().Load(folder, "//main.stor");

			Assert.Equal(0, MainFileStorage.MainFileVersion);
			Assert.Equal("old filter", ((TransactionListFilter)MainFileStorage.m_mainFile.Filters[0]).Name);
		}
	}
}
