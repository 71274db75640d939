/*
 * Runs the program's list, currency, rate, filter and budget jobs through Driver, which taps
 * controls and rows by their names and labels. Each job test runs two sessions on one folder: the
 * first does the job and calls Quit, and the second starts again from that folder and checks what
 * was kept. So every assert also covers saving and loading. The helpers wrap the tap sequences the
 * tests repeat. The rules region calls MainFileStorage directly on a new main file loaded with
 * LoadNew(true), whose first entry some tests reuse or remove.
 */
using System;
using System.Collections;
using System.Linq;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.Storage;
using Xunit;

namespace LanraNia.Tests
{
	/// <summary>
	/// The jobs of the lists, currencies, rates, filters and budgets, run from AccountView through
	/// the real program, each checked after Quit and a new start; then the storage rules they rest
	/// on.
	/// </summary>
	public class ListJobTests
	{
		#region helpers

		/// <summary>From a screen with the main toolbar: MainMenu, then an entry (of Lists).</summary>
		private static void Menu(Driver p, string _entry, bool _lists = true)
		{
			// Filter is reached straight from MainMenu, so callers pass false to skip the Lists
			// row.
			p.Tap("toolbar_4");
			if (_lists) p.TapRow("menu_list", "Lists");
			p.TapRow("menu_list", _entry);
		}

		private static string[] Names(Driver p, string _list)
		{
			// Rows gives the list's objects. Their ToString text is what the name asserts compare
			// against.
			return p.Rows(_list).Cast<object>().Select(o => o.ToString()).ToArray();
		}

		/// <summary>Add new, a name on the keyboard, and the text button saves.</summary>
		private static void Add(Driver p, string _name)
		{
			// Whatever row is selected when Add new is tapped becomes the parent. This is how the
			// tag test puts Nuts and Tea under Fruit.
			p.Tap("Add new");
			p.Type(_name);
			p.Tap("textbox");
		}

		private static void Delete(Driver p, string _list, string _row)
		{
			// apply confirms the removal. When the removal is refused, the message shows up in
			// p.Error and the test taps cancel.
			p.TapRow(_list, _row);
			p.Tap("toolbar_3");
			p.Tap("apply");
		}

		/// <summary>Taps an editor row of FilterEdit or BudgetEdit, scrolling down to it.</summary>
		private static void Row(Driver p, string _row)
		{
			// Rows are matched by prefix, because a row's text can continue past its name.
			// Scrolling stops after five steps, and TapRow then gets the row whether or not it has
			// appeared.
			for (int i = 0; i < 5 && !Names(p, "filter_list").Any(n => n.StartsWith(_row)); i++) p.Tap("scroll_down");
			p.TapRow("filter_list", _row);
		}

		/// <summary>Opens a check-list row, ticks the given entries and applies.</summary>
		private static void Tick(Driver p, string _row, string _entry)
		{
			Row(p, _row);
			p.TapRow("filter_list", _entry);
			p.Tap("apply");
		}

		/// <summary>On EditSum: clears the calculator, keys the digits and applies.</summary>
		private static void Sum(Driver p, string _digits)
		{
			// Six backspaces clear whatever was keyed before, up to six characters, so the new
			// digits replace it.
			for (int i = 0; i < 6; i++) p.Tap("backspace");
			foreach (char c in _digits) p.Tap(c.ToString());
			p.Tap("apply");
		}

		/// <summary>From the register: a new expense of _sum in the category _expense.</summary>
		private static void Spend(Driver p, string _sum, string _expense)
		{
			p.Tap("Add new");
			// The digits are keyed right after Add new. tag_1 opens the category picker, where the
			// Expense root comes before the row itself.
			foreach (char c in _sum) p.Tap(c.ToString());
			p.Tap("tag_1");
			p.Tap("Expense");
			p.TapRow("tag_list", _expense);
			p.Tap("Save transaction");
		}

		private static decimal[] Register(Driver p)
		{
			// Expenses show up here as negative sums, as the −12 asserts show.
			return p.Rows("transaction_list").Cast<TransactionEntry>().Select(t => t.Sum).ToArray();
		}

		/// <summary>Food 12 and Rent 700 spent today, and BudgetView open on "Food...", a monthly
		/// budget of Food only.</summary>
		private static void FoodBudget(Driver p)
		{
			// The budget gets the name "Food..." from its only ticked expense, and Rent is left
			// out of it.
			Menu(p, "Expenses");
			Add(p, "Food");
			Add(p, "Rent");
			p.Tap("toolbar_1");
			Spend(p, "12", "Food");
			Spend(p, "700", "Rent");
			p.Tap("toolbar_1");
			p.Tap("Add new");
			Tick(p, "Incomes and Expenses", "Food");
			p.Tap("Save budget");
		}

		#endregion

		#region jobs

		/// <summary>
		/// Nuts and Tea are added with Fruit selected, so removing Fruit is refused with "has
		/// children". Nuts is then moved to the Expense root with toolbar_2, Fruit gets an "s"
		/// added to its name, and Tea is removed. After the restart, Nuts sits one level below the
		/// root.
		/// </summary>
		[Fact]
		public void TagsAreAddedNestedEditedMovedAndDeleted()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				Menu(p, "Expenses");
				Add(p, "Fruit");
				p.TapRow("tag_list", "Fruit");
				Add(p, "Nuts");
				Add(p, "Tea");
				Delete(p, "tag_list", "Fruit");
				Assert.Equal("has children", p.Error);
				p.Tap("cancel");
				p.TapRow("tag_list", "Nuts");
				p.Tap("toolbar_2");
				p.TapRow("tag_list", "Expense");
				p.Tap("apply");
				p.TapRow("tag_list", "Fruit");
				p.Tap("toolbar_1");
				p.Type("s");
				p.Tap("textbox");
				Delete(p, "tag_list", "Tea");
				p.Quit();
			}
			using (Driver p = new Driver(folder))
			{
				Menu(p, "Expenses");
				Assert.Equal(new[] { "Expense", "Fruits", "Nuts" }, Names(p, "tag_list"));
				Assert.Equal(1, ((ITag)p.Rows("tag_list")[2]).ParentCount);
				// Each list of the menu holds the tags its label names.
				Menu(p, "Incomes");
				Assert.Equal(new[] { "Income", "Beginning balance" }, Names(p, "tag_list"));
				Menu(p, "Payees");
				Assert.Equal(new[] { "Payee" }, Names(p, "tag_list"));
				Menu(p, "Tags");
				Assert.Equal(new[] { "Tag" }, Names(p, "tag_list"));
				Menu(p, "Special categories");
				Assert.Equal(new[] { "<Split>", "<Account transfer>" }, Names(p, "tag_list"));
			}
		}

		/// <summary>
		/// The € is picked before the name is typed. toolbar_2 on Banks makes it the default, and
		/// after the restart a new entry from the start screen takes Banks as its account.
		/// </summary>
		[Fact]
		public void AnAccountIsAddedInItsCurrencyEditedDeletedAndMadeTheDefault()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				Menu(p, "Accounts");
				p.Tap("Add new");
				p.Tap("currency");
				p.TapPopupRow("currency_control", "€");
				p.Type("Bank");
				p.Tap("textbox");
				p.TapRow("tag_list", "Bank");
				p.Tap("toolbar_1");
				p.Type("s");
				p.Tap("textbox");
				p.TapRow("tag_list", "Banks");
				p.Tap("toolbar_2");
				Add(p, "Old");
				Delete(p, "tag_list", "Old");
				p.Quit();
			}
			using (Driver p = new Driver(folder))
			{
				Assert.Equal(new[] { "Banks", "Cash" }, Names(p, "account_list"));
				ITag bank = (ITag)p.Rows("account_list")[0];
				Assert.Equal("€", bank.Currency.Label);
				Assert.True(bank.Default);
				p.Tap("Add new");
				Assert.Same(bank, ((TransactionEntry)p.Form.Context[BaseScreen.CONTEXT_KEY_TRANSACTION]).AccountTag);
			}
		}

		/// <summary>
		/// Home moves to CHF before $ is removed. So the refusal for $ comes from the Cash account,
		/// not from $ being home. Removing £ goes through.
		/// </summary>
		[Fact]
		public void ACurrencyIsAddedEditedMadeHomeAndDeleted()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				Menu(p, "Currencies");
				Add(p, "CH");
				p.TapRow("currency_list", "CH");
				p.Tap("toolbar_1");
				p.Tap("shift");
				p.Type("F");
				p.Tap("textbox");
				p.TapRow("currency_list", "CHF");
				p.Tap("toolbar_2");
				Delete(p, "currency_list", "$");
				Assert.Equal("used in account", p.Error);
				p.Tap("cancel");
				Delete(p, "currency_list", "£");
				p.Quit();
			}
			using (Driver p = new Driver(folder))
			{
				Menu(p, "Currencies");
				Assert.Equal(new[] { "CHF", "$", "€", "¥" }, p.Rows("currency_list").Cast<Currency>().Select(c => c.Label));
				Assert.True(((Currency)p.Rows("currency_list")[0]).IsHome);
			}
		}

		/// <summary>On EditRate: the currencies, the value and today's date, then Save rate.</summary>
		private static void Rate(Driver p, string _from, string _to, string _value)
		{
			// With _from null, the rate's currencies are kept as they are. The date picker is
			// applied unchanged, which stores today.
			if (_from != null)
			{
				p.Tap("currency_from");
				p.TapPopupRow("currency_from_control", _from);
				p.Tap("currency_to");
				p.TapPopupRow("currency_to_control", _to);
			}
			p.Tap("sum");
			Sum(p, _value);
			p.Tap("date");
			p.Tap("apply");
			p.Tap("Save rate");
		}

		/// <summary>
		/// An empty new rate is refused first. Then €/$ 1.5 and £/$ 2 are added, € is edited to
		/// 1.25 and £ is removed, leaving one row labelled "€/$=1.25".
		/// </summary>
		[Fact]
		public void ARateIsValidatedAddedEditedAndDeleted()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				Menu(p, "Currency rates");
				p.Tap("Add new");
				p.Tap("Save rate");
				Assert.Equal("invalid rate", p.Error);
				Rate(p, "€", "$", "1.5");
				p.Tap("Add new");
				Rate(p, "£", "$", "2");
				p.TapRow("list", "€");
				p.Tap("toolbar_1");
				Rate(p, null, null, "1.25");
				Delete(p, "list", "£");
				p.Quit();
			}
			using (Driver p = new Driver(folder))
			{
				Menu(p, "Currency rates");
				Assert.Equal(new[] { "€/$=1.25" }, Names(p, "list"));
				Assert.Equal(DateTime.Today, ((CurrencyRate)p.Rows("list")[0]).StartDate.Date);
			}
		}

		/// <summary>
		/// The dates are applied unchanged and come out as today 00:00 and today 23:59. Tapping
		/// clause on Tags leaves CustomTagsClause false. "Gift" is stored as "gift". A second
		/// filter, named "Cash..." after its account, is saved and then removed. The 9 below is
		/// edited to 8 before the restart.
		/// </summary>
		[Fact]
		public void AFilterIsSavedWithEveryRowEditedAndDeleted()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				Menu(p, "Payees");
				Add(p, "Shop");
				Menu(p, "Tags");
				Add(p, "Trip");
				p.TapRow("tag_list", "Trip");
				Add(p, "Rome");
				Menu(p, "Filter", false);
				p.Tap("Add new");
				Row(p, "set filter name");
				p.Type("Big");
				p.Tap("textbox");
				Row(p, "Start date");
				p.Tap("apply");
				Row(p, "End date");
				p.Tap("apply");
				Tick(p, "Payees", "Shop");
				Tick(p, "Incomes and Expenses", "Beginning balance");
				Tick(p, "Accounts", "Cash");
				Row(p, "Tags");
				p.TapRow("filter_list", "Rome");
				p.Tap("clause");
				p.Tap("apply");
				Tick(p, "Currencies", "€");
				Row(p, "Amount above");
				Sum(p, "5");
				Row(p, "Amount below");
				Sum(p, "9");
				Row(p, "Text in notes");
				p.Type("Gift");
				p.Tap("textbox");
				p.Tap("Apply filter");
				Menu(p, "Filter", false);
				p.Tap("Add new");
				Tick(p, "Accounts", "Cash");
				p.Tap("Apply filter");
				Menu(p, "Filter", false);
				Delete(p, "filter_list", "Cash...");
				p.TapRow("filter_list", "Big");
				p.Tap("toolbar_1");
				Row(p, "Amount below");
				Sum(p, "8");
				p.Tap("Apply filter");
				p.Quit();
			}
			using (Driver p = new Driver(folder))
			{
				Menu(p, "Filter", false);
				Assert.Equal(new[] { "Big" }, Names(p, "filter_list"));
				TransactionListFilter f = (TransactionListFilter)p.Rows("filter_list")[0];
				MainFile m = MainFileStorage.m_mainFile;
				Assert.Equal(new[] { DateTime.Today, DateTime.Today.AddHours(23).AddMinutes(59) }, new[] { f.StartDate, f.EndDate });
				// The rows ticked above are the first tags under their roots: Shop, and Beginning
				// balance under Income.
				Assert.Equal(new[] { m.FindRoot(TagCategory.Counterparty).Tags[0].ID }, f.CounterpartIDs.Cast<int>());
				Assert.Equal(new[] { m.FindRoot(TagCategory.Income).Tags[0].ID }, f.ExpenseIDs.Cast<int>());
				Assert.Equal(new[] { m.DefaultAccount.ID }, f.AccountIDs.Cast<int>());
				// Rome is the first child of Trip, which is the first custom tag.
				Assert.Equal(new[] { ((ITagInternal)m.FindRoot(TagCategory.Custom).Tags[0]).Tags[0].ID }, f.CustomIDs.Cast<int>());
				Assert.False(f.CustomTagsClause);
				Assert.Equal(new[] { m.Currencies[1].ID }, f.CurrencyIDs.Cast<int>());
				Assert.Equal(new[] { 5m, 8m }, new[] { f.SumAbove, f.SumBelow });
				Assert.Equal("gift", f.NotesContains);
			}
		}

		/// <summary>
		/// Once a filter is applied, the register shows only the −12. Tapping Add new, now labelled
		/// with the filter, clears it and brings the −700 back. After the restart, picking the
		/// saved filter applies it in GeneralView.
		/// </summary>
		[Fact]
		public void ASavedFilterIsAppliedToTheRegisterAndCleared()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				Menu(p, "Expenses");
				Add(p, "Food");
				Add(p, "Rent");
				p.Tap("toolbar_1");
				Spend(p, "12", "Food");
				Spend(p, "700", "Rent");
				Menu(p, "Filter", false);
				p.Tap("Add new");
				Tick(p, "Incomes and Expenses", "Food");
				p.Tap("Apply filter");
				Assert.Equal(new[] { -12m }, Register(p));
				p.Tap("Add new");
				Assert.Equal(new[] { -12m, -700m }, Register(p));
				p.Quit();
			}
			using (Driver p = new Driver(folder))
			{
				Menu(p, "Filter", false);
				p.TapRow("filter_list", "Food...");
				p.Tap("Add new");
				Assert.Equal("GeneralView", p.ScreenID);
				Assert.Equal(new[] { -12m }, Register(p));
				Assert.Equal("clear filter (Food...)", p.Label("Add new"));
				p.Tap("Add new");
				Assert.Equal(new[] { -12m, -700m }, Register(p));
			}
		}

		/// <summary>
		/// toolbar_1 on the start screen opens BudgetView. The Food budget shows only the −12, and
		/// Rent's −700 is left out.
		/// </summary>
		[Fact]
		public void TheBudgetOverviewShowsEachBudgetsActuals()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				FoodBudget(p);
				p.Quit();
			}
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_1");
				Assert.Equal("BudgetView", p.ScreenID);
				Budget b = (Budget)p.Rows("filter_list").Cast<object>().Single();
				Assert.Equal("Food...", b.Name);
				Assert.Equal(-12m, b.ActualBalance.Sum);
			}
		}

		/// <summary>
		/// Eat is saved as monthly, with "up" raising StartDay to 2. It is then edited to an exact
		/// period, chosen with b_1 and b_2, and saved with no Period and fixed dates, which are
		/// kept for comparison after the restart. Tapping clause and Include scheduled leaves both
		/// false. Two unnamed budgets, weekly and daily, are added and one row "budget" is removed.
		/// The daily one is what remains.
		/// </summary>
		[Fact]
		public void ABudgetIsSavedWithEveryRowEditedAndDeleted()
		{
			string folder = Program.NewFolder();
			DateTime start, end;
			using (Driver p = new Driver(folder))
			{
				Menu(p, "Payees");
				Add(p, "Shop");
				Menu(p, "Tags");
				Add(p, "Trip");
				p.Tap("toolbar_1");
				p.Tap("toolbar_1");
				p.Tap("Add new");
				Row(p, "set budget name");
				p.Type("Eat");
				p.Tap("textbox");
				Row(p, "Balance");
				Sum(p, "50");
				Row(p, "Period");
				p.TapRow("category_list", "monthly");
				p.Tap("up");
				p.Tap("apply");
				Tick(p, "Payees", "Shop");
				Tick(p, "Incomes and Expenses", "Beginning balance");
				Tick(p, "Accounts", "Cash");
				Row(p, "Tags");
				p.TapRow("filter_list", "Trip");
				p.Tap("clause");
				p.Tap("apply");
				Row(p, "Include scheduled");
				p.Tap("Save budget");
				Assert.Equal(2, ((MonthlyWindow)((Budget)p.Rows("filter_list")[0]).Period).StartDay);
				p.TapRow("filter_list", "Eat");
				p.Tap("toolbar_1");
				Row(p, "Period");
				p.TapRow("category_list", "exact");
				p.Tap("b_1");
				p.Tap("apply");
				p.Tap("b_2");
				p.Tap("apply");
				p.Tap("apply");
				p.Tap("Save budget");
				Budget eat = (Budget)p.Rows("filter_list")[0];
				start = eat.StartDate;
				end = eat.EndDate;
				foreach (string period in new[] { "weekly", "daily" })
				{
					p.Tap("Add new");
					Row(p, "Period");
					p.TapRow("category_list", period);
					p.Tap("apply");
					p.Tap("Save budget");
				}
				Delete(p, "filter_list", "budget");
				p.Quit();
			}
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_1");
				Budget[] budgets = p.Rows("filter_list").Cast<Budget>().ToArray();
				Assert.Equal(new[] { "Eat", "budget" }, budgets.Select(b => b.Name));
				Budget eat = budgets[0];
				Assert.Null(eat.Period);
				Assert.Equal(new[] { start, end }, new[] { eat.StartDate, eat.EndDate });
				// The lowest balance is shown in $, the currency of the start screen's default
				// account, with two digits.
				Assert.Equal("$50.00", eat.LowestBalance.ToString());
				Assert.Equal(new[] { 1, 1, 1, 1 }, new[] { eat.CounterpartIDs.Count, eat.ExpenseIDs.Count, eat.AccountIDs.Count, eat.CustomIDs.Count });
				Assert.False(eat.CustomTagsClause);
				Assert.False(eat.IncludesScheduledTrans);
				Assert.IsType<DailyWindow>(budgets[1].Period);
			}
		}

		[Fact]
		public void ABudgetsReportListsItsPeriods()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				FoodBudget(p);
				p.Quit();
			}
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_1");
				p.TapRow("filter_list", "Food...");
				p.Tap("Add new");
				Budget[] periods = p.Rows("filter_list").Cast<Budget>().ToArray();
				DateTime month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
				Assert.Equal(new[] { month, month.AddMonths(1) }, periods.Select(b => b.StartDate));
				Assert.Equal(new[] { -12m, 0m }, periods.Select(b => b.ActualBalance.Sum));
				// A period tapped twice leaves the report as it is, and "back" still leaves it.
				p.TapRow("filter_list", "");
				// The second tap on the same row is the case under test. After it, Add new still
				// returns to the overview list.
				p.TapRow("filter_list", "");
				p.Tap("Add new");
				Assert.Equal(new[] { "Food..." }, Names(p, "filter_list"));
			}
		}

		[Fact]
		public void ABudgetDrillsIntoTheRegister()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				FoodBudget(p);
				p.Quit();
			}
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_1");
				p.TapRow("filter_list", "Food...");
				// toolbar_2 on a selected budget opens the register filtered by that budget, with
				// the clear label set to the budget's name.
				p.Tap("toolbar_2");
				Assert.Equal("GeneralView", p.ScreenID);
				Assert.Equal(new[] { -12m }, Register(p));
				Assert.Equal("clear filter (Food...)", p.Label("Add new"));
			}
		}

		#endregion

		#region rules

		private static MainFileStorage New(out MainFile _main)
		{
			string folder;
			// LoadNew(true) gives a file with an entry on the default account. The tag rule on
			// "used in transaction" and the currency and history tests depend on it.
			MainFileStorage s = Program.LoadNew(true, out folder);
			_main = MainFileStorage.m_mainFile;
			return s;
		}

		private static TransactionEntry Spend(MainFileStorage s, ITag _expense, decimal _sum, DateTime _date)
		{
			TransactionEntry te = null;
			s.CreateTransaction((r, b) => te = r[0]);
			// AccountTag is not set, so the entry stays on the default account.
			te.IncomeExpenseTag = _expense;
			te.Date = new TransactionDate(_date);
			te.Sum = _sum;
			s.SaveTransaction(te, (e, o) => Assert.Null(e));
			return te;
		}

		private static string Result(Action<OperationResult> _call)
		{
			// "none" remains if the callback never runs, which keeps a missing call apart from a
			// null success.
			string result = "none";
			_call((e, o) => result = e);
			return result;
		}

		[Fact]
		public void ATagIsRefusedRemovalOrSavingWithItsMessage()
		{
			MainFile m;
			MainFileStorage s = New(out m);
			ITag food = Program.NewTag(s, m.FindRoot(TagCategory.Expense), "Food"), meat = Program.NewTag(s, food, "Meat");
			ITag bank = Tag.CreateNew(), blank = Tag.CreateNew();
			bank.Name = "Bank";
			Assert.Equal("empty name", Result(r => s.SaveTag(blank, m.FindRoot(TagCategory.Expense), r)));
			Assert.Equal("currency not set", Result(r => s.SaveTag(bank, m.FindRoot(TagCategory.Account), r)));
			// Meat is Food's child, so putting Food under Meat would create a loop and is refused
			// as "invalid parent".
			Assert.Equal("invalid parent", Result(r => s.SaveTag(food, meat, r)));
			Assert.Equal("system tag", Result(r => s.RemoveTag(m.FindRoot(TagCategory.Expense), r)));
			// The first tag under Income, Beginning balance, counts as a system tag, just like the
			// roots.
			Assert.Equal("system tag", Result(r => s.RemoveTag(m.FindRoot(TagCategory.Income).Tags[0], r)));
			Assert.Equal("has children", Result(r => s.RemoveTag(food, r)));
			Assert.Equal("used in transaction", Result(r => s.RemoveTag(m.DefaultAccount, r)));
			Assert.Null(Result(r => s.RemoveTag(meat, r)));
			Assert.Null(Result(r => s.RemoveTag(food, r)));
			// The child has to be removed before its parent. After both removals the Expense root
			// is empty.
			Assert.Equal(0, m.FindRoot(TagCategory.Expense).Tags.Count);
		}

		[Fact]
		public void ACurrencyIsRefusedRemovalWhileHomeOrInUse()
		{
			MainFile m;
			MainFileStorage s = New(out m);
			Currency usd = m.Currencies[0], eur = m.Currencies[1], gbp = m.Currencies[2], yen = m.Currencies[3];
			Program.NewTag(s, m.FindRoot(TagCategory.Account), "Euros", eur);
			// The first entry's currency is set directly, without a save, and that alone is enough
			// to make £ count as used.
			m.TransactionEntries[0].TransactionCurrency = gbp;
			CurrencyRate rate = CurrencyRate.CreateNew();
			rate.CurrencyFrom = yen;
			rate.CurrencyTo = usd;
			rate.RateValue = 0.01m;
			s.SaveRate(rate, (e, o) => Assert.Null(e));
			// Each currency fails on a different rule: home, account, transaction and rate. The
			// unused CHF is removed, which brings the count back to 4.
			Assert.Equal("can't delete home currency", Result(r => s.RemoveCurrency(usd, r)));
			Assert.Equal("used in account", Result(r => s.RemoveCurrency(eur, r)));
			Assert.Equal("used in transaction", Result(r => s.RemoveCurrency(gbp, r)));
			Assert.Equal("used in rate", Result(r => s.RemoveCurrency(yen, r)));
			Currency chf = null;
			s.CreateCurrency(r => chf = r[0]);
			s.SaveCurrency(chf, false, (e, o) => Assert.Null(e));
			Assert.Null(Result(r => s.RemoveCurrency(chf, r)));
			Assert.Equal(4, m.Currencies.Count);
		}

		[Fact]
		public void ARateNeedsAPositiveValueAndTwoDifferentCurrencies()
		{
			MainFile m;
			MainFileStorage s = New(out m);
			CurrencyRate rate = CurrencyRate.CreateNew();
			// A new rate fails on its value before its currencies are checked. After that, a
			// missing source comes before the same-currency check.
			Assert.Equal("invalid rate", Result(r => s.SaveRate(rate, r)));
			rate.RateValue = 2;
			rate.CurrencyTo = m.Currencies[0];
			Assert.Equal("currency not set", Result(r => s.SaveRate(rate, r)));
			rate.CurrencyFrom = m.Currencies[0];
			Assert.Equal("same currency", Result(r => s.SaveRate(rate, r)));
			rate.CurrencyFrom = m.Currencies[1];
			Assert.Null(Result(r => s.SaveRate(rate, r)));
			Assert.Equal(1, m.Rates.Count);
		}

		[Fact]
		public void ABudgetsActualsAreInItsOwnCurrencyOverItsAccounts()
		{
			MainFile m;
			MainFileStorage s = New(out m);
			ITag food = Program.NewTag(s, m.FindRoot(TagCategory.Expense), "Food");
			ITag euros = Program.NewTag(s, m.FindRoot(TagCategory.Account), "Euros", m.Currencies[1]);
			Spend(s, food, -20, DateTime.Today);
			TransactionEntry other = Spend(s, food, -7, DateTime.Today);
			// The −7 is moved to Euros after it is saved. The budget lists only the default
			// account, so this entry drops out.
			other.AccountTag = euros;
			CurrencyRate rate = CurrencyRate.CreateNew();
			rate.CurrencyFrom = m.Currencies[0];
			rate.CurrencyTo = m.Currencies[1];
			rate.RateValue = 0.5m;
			s.SaveRate(rate, (e, o) => Assert.Null(e));
			// Only the default account and Food count. The −20 in $ is converted with the $→€ rate
			// of 0.5 into −10 in the budget's €.
			Budget b = new Budget { ExpenseIDs = new ArrayList { food.ID }, AccountIDs = new ArrayList { m.DefaultAccount.ID } };
			b.LowestBalance = new CurrencySum(m.Currencies[1], 0);
			s.SaveBudget(b, (e, o) => Assert.Null(e));
			s.GetBudgets(r => { });
			Assert.Equal(-10m, b.ActualBalance.Sum);
			Assert.Same(m.Currencies[1], b.ActualBalance.Currency);
		}

		[Fact]
		public void ABudgetsHistoryHasEachPeriodsActualsOldestFirstWithTheNextPeriodLast()
		{
			MainFile m;
			MainFileStorage s = New(out m);
			// The sample entry is removed so that the periods hold only the entries created here.
			m.TransactionEntries.Remove(m.TransactionEntries[0]);
			ITag food = Program.NewTag(s, m.FindRoot(TagCategory.Expense), "Food"), rent = Program.NewTag(s, m.FindRoot(TagCategory.Expense), "Rent");
			DateTime month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
			Spend(s, food, -10, month.AddMonths(-2).AddDays(5));
			Spend(s, food, -20, month.AddMonths(-1).AddDays(1));
			Spend(s, food, -5, month);
			Spend(s, food, -7, month);
			Spend(s, rent, -100, month);
			Budget b = new Budget { ExpenseIDs = new ArrayList { food.ID } };
			s.SaveBudget(b, (e, o) => Assert.Null(e));
			ArrayList report = null;
			s.GetBudgetReport(b, r => report = r);
			Budget[] periods = report.Cast<Budget>().ToArray();
			// The history starts from the oldest month with a matching entry and ends one month
			// after the current one: Food gives −10, −20 and −5 − 7 = −12, then 0. Rent's −100 is
			// not in the budget.
			Assert.Equal(new[] { -2, -1, 0, 1 }.Select(i => month.AddMonths(i)), periods.Select(p => p.StartDate));
			Assert.Equal(new[] { -10m, -20m, -12m, 0m }, periods.Select(p => p.ActualBalance.Sum));
		}

		#endregion
	}
}
