/*
 * Runs the expense program's account and transaction jobs through a Driver that taps named
 * controls and reads labels and list rows. Tests that store something then dispose the Driver and
 * start a new one on the same folder, so the checks read what was written and loaded back rather
 * than what was held in memory. The later tests skip the screens and call MainFileStorage
 * directly, reading the loaded data through the static MainFileStorage.m_mainFile, which always
 * holds whatever the last Load or LoadNew produced. Storage calls answer through callbacks: create
 * and edit hand the entry over as the first element of an array, and save, apply and remove hand
 * over an error string that is null on success.
 */
using System;
using System.IO;
using CompactSerialization;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using LanraNia.Expenses.Storage;
using Xunit;

namespace LanraNia.Tests
{
	/// <summary>
	/// The account and transaction jobs, each run from AccountView with taps on the real
	/// screens, and checked after Quit and a new start where the job stores something; then the
	/// storage rules they rest on (rates and the schedules' dates are in CoreTests).
	/// </summary>
	public class TransactionJobTests
	{
		/// <summary>
		/// Read once when the class is first used, so every expected date in these tests is counted
		/// from the same day.
		/// </summary>
		private static readonly DateTime Today = DateTime.Today;

		#region helpers

		/// <summary>
		/// The ids are tapped in the order given, and a tap can change the screen, so the order is
		/// the path through the program.
		/// </summary>
		private static void Taps(Driver _p, params string[] _ids)
		{
			foreach (string id in _ids) _p.Tap(id);
		}

		/// <summary>"Add new" from AccountView or GeneralView, the sum typed, then the form.</summary>
		private static void Add(Driver _p, string _digits)
		{
			_p.Tap("Add new");
			// Each character is its own key id, so "50" taps "5" and then "0". The later checks
			// read "12" back as -12, so a sum typed here is booked as an expense.
			foreach (char c in _digits) _p.Tap(c.ToString());
			_p.Tap("tag_1");
		}

		/// <summary>A new tag made from the picker of _button, then picked.</summary>
		private static void NewTag(Driver _p, string _button, string _name)
		{
			_p.Tap(_button);
			_p.Tap("Add new");
			_p.Type(_name);
			// Tapping the textbox ends the typing and creates the tag, but the form keeps its old
			// value until the next line picks the new row by name.
			_p.Tap("textbox");
			_p.TapRow("tag_list", _name);
		}

		/// <summary>The register after a new start, as "list" shows it.</summary>
		private static TransactionEntry[] Register(Driver _p)
		{
			// GeneralView already shows the list, filtered or not, so "list" is tapped only from
			// AccountView.
			if (_p.ScreenID == "AccountView") _p.Tap("list");
			return (TransactionEntry[])_p.Rows("transaction_list").ToArray(typeof(TransactionEntry));
		}

		private static string AccountRow(Driver _p, string _name)
		{
			// Gives the balance text of the first account with that name. When no row matches it
			// gives null, so a following Assert.Equal fails instead of throwing.
			foreach (ITag a in _p.Rows("account_list"))
				if (a.Name == _name) return a.GetBalance().ToString();
			return null;
		}

		#endregion

		#region the jobs

		[Fact]
		public void TheStartBooksTheMissedInstancesOfASchedule()
		{
			string folder = Program.NewFolder();
			// Starting and closing once makes the program write config.stor and its main file,
			// which the storage code below opens by the name kept in the config.
			new Driver(folder).Dispose();
			// While the program was closed, a template due every two days from five days ago came
			// due three times.
			string name = ((GeneralConfig)CompactFormatterServices.ReadObjectFile(Path.Combine(folder, "config.stor"))).MainFileName;
			MainFileStorage s = new MainFileStorage();
			s.Load(folder, name);
			TransactionEntry template = null;
			// The callback has already run by the next line, which reads template.
			s.CreateTransaction((r, b) => template = r[0]);
			template.Sum = -4;
			template.Date = new TransactionDate(Today.AddDays(-5));
			template.Schedule = new NDaysSchedule { N = 2 };
			template.GenerateID();
			// The same object goes into the date-sorted register and into the schedule list, and
			// Save writes both before the program starts again.
			MainFileStorage.m_mainFile.TransactionEntries.AddSortedByDate(template);
			MainFileStorage.m_mainFile.ScheduledTransactions.Add(template);
			s.Save(folder, name);

			using (Driver p = new Driver(folder))
			{
				// The template's sum of -4 came due on days -5, -3 and -1, so the total is 3 × -4
				// = -12. The template itself, now dated tomorrow, is not counted.
				Assert.Equal("Total: ($12.00)", p.Label("balance"));
				TransactionEntry[] rows = Register(p);
				// The three booked copies keep their own dates, and the template has moved on to
				// its next due day, tomorrow.
				Assert.Equal(new[] { Today.AddDays(-5), Today.AddDays(-3), Today.AddDays(-1), Today.AddDays(1) },
					Array.ConvertAll(rows, t => t.Date.Date));
				// Only the template, the last row, keeps the schedule. The booked copies are plain
				// entries.
				Assert.NotNull(rows[3].Schedule);
			}
		}

		[Fact]
		public void TheSummaryShowsBalancesUpToTodayAndTheirTotal()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				Add(p, "12");
				p.Tap("Save transaction");
				Add(p, "4");
				// The key is chosen by the locale's order of month and day, and it moves the date
				// one day forward, so the second entry, of 4, is dated tomorrow.
				Taps(p, "Date", DatePicker.IsMonthBeforeDay() ? "month_up" : "day_up", "apply", "Save transaction");
			}
			using (Driver p = new Driver(folder))
			{
				// Only the entry dated up to today counts toward Cash and the total. The 4 booked
				// for tomorrow is left out.
				Assert.Equal("($12.00)", AccountRow(p, "Cash"));
				Assert.Equal("Total: ($12.00)", p.Label("balance"));
			}
		}

		[Fact]
		public void TappingAnAccountListsItsTransactions()
		{
			using (Driver p = new Driver())
			{
				Add(p, "12");
				p.Tap("Save transaction");
				Add(p, "7");
				NewTag(p, "Account", "Home");
				// "summary" returns to AccountView, where both accounts are listed.
				Taps(p, "Save transaction", "summary");

				// Tapping an account opens GeneralView filtered to it, and the "Add new" button
				// then offers to clear the filter instead.
				p.TapRow("account_list", "Home");

				Assert.Equal("GeneralView", p.ScreenID);
				Assert.Equal("Home", Assert.Single(Register(p)).AccountTag.Name);
				// Only the Home entry of 7 is counted, not the 12 on Cash.
				Assert.Equal("Total: ($7.00)", p.Label("balance"));
				Assert.Equal("clear filter (Home)", p.Label("Add new"));
			}
		}

		[Fact]
		public void TheRegisterShowsAllWithTheTotalAndClearsAFilter()
		{
			using (Driver p = new Driver())
			{
				Add(p, "12");
				p.Tap("Save transaction");
				Add(p, "9");
				Taps(p, "Save transaction", "summary");
				p.TapRow("account_list", "Cash");
				// While a filter is set, this tap clears it rather than starting a new entry.
				p.Tap("Add new");
				Assert.Equal("Add new transaction", p.Label("Add new"));
				p.Tap("summary");
				Assert.Equal("AccountView", p.ScreenID);

				p.Tap("list");

				Assert.Equal(2, Register(p).Length);
				// Unfiltered, the total covers both entries: 12 + 9 = 21 as an expense.
				Assert.Equal("Total: ($21.00)", p.Label("balance"));
			}
		}

		[Fact]
		public void ANewTransactionIsSavedFromItsSumAndForm()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				p.Tap("Add new");
				Assert.Equal("EditTransactionSum", p.ScreenID);
				Taps(p, "1", "2", "tag_1");
				// An expense is shown in parentheses, as the balance labels also show it.
				Assert.Equal("Sum: ($12.00)", p.Label("sum"));
				p.Tap("Save transaction");
				Assert.Equal("GeneralView", p.ScreenID);
			}
			using (Driver p = new Driver(folder))
			{
				TransactionEntry saved = Register(p)[0];
				Assert.Equal(-12, saved.Sum);
				Assert.Equal("Cash", saved.AccountTag.Name);
			}
		}

		[Fact]
		public void AnEditedTransactionKeepsItsNewSum()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				Add(p, "12");
				p.Tap("Save transaction");
				p.TapRow("transaction_list", "");
				// toolbar_1 opens the selected entry, and "sum" reopens the keypad. The two
				// backspaces remove the two digits of "12", and tag_1 returns to the form with 9.
				Taps(p, "toolbar_1", "sum", "backspace", "backspace", "9", "tag_1", "Save transaction");
			}
			using (Driver p = new Driver(folder))
			{
				Assert.Equal(new decimal[] { -9 }, Array.ConvertAll(Register(p), t => t.Sum));
			}
		}

		[Fact]
		public void ATransactionIsDeletedOnlyOnYes()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				Add(p, "12");
				p.Tap("Save transaction");
				Add(p, "9");
				p.Tap("Save transaction");
				p.TapRow("transaction_list", "");
				// toolbar_3 only asks first, with the question shown on the "Add new" button.
				p.Tap("toolbar_3");
				Assert.Equal("Delete selected?", p.Label("Add new"));
				// Cancel leaves both entries in place, as the next check proves. Only "apply",
				// after a second toolbar_3, deletes.
				p.Tap("cancel");
				Assert.Equal(2, Register(p).Length);
				p.TapRow("transaction_list", "");
				Taps(p, "toolbar_3", "apply");
			}
			using (Driver p = new Driver(folder))
			{
				Assert.Equal(new decimal[] { -9 }, Array.ConvertAll(Register(p), t => t.Sum));
			}
		}

		[Fact]
		public void TheAmountIsWorkedOutOnTheCalculatorInTheChosenCurrency()
		{
			using (Driver p = new Driver())
			{
				Taps(p, "Add new", "currency");
				p.TapPopupRow("currency_control", "€");
				// The result shown is (€9.00), so the 3 is added to an expense of 12, not to +12.
				Taps(p, "1", "2", "=", "+", "3", "=");
				// The calculator's sum key applies, like "apply".
				p.Tap("transaction_sum");

				Assert.Equal("EditTransaction", p.ScreenID);
				Assert.Equal("Sum: (€9.00)", p.Label("sum"));
			}
		}

		[Fact]
		public void AForeignSumIsConvertedWithARateMadeOnTheSpot()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				Taps(p, "Add new", "currency");
				p.TapPopupRow("currency_control", "€");
				Taps(p, "1", "0", "tag_1", "Save transaction");
				// Saving a sum in another currency with no rate known opens the conversion screen,
				// with the rate at 0.
				Assert.Equal("EditTransactionConvertedSum", p.ScreenID);
				Assert.Equal("$/€=0", p.Label("rate"));
				// The backspace removes the 0 before 1.2 is typed.
				Taps(p, "rate", "backspace", "1", ".", "2", "apply");
				Assert.Equal("$/€=1.2", p.Label("rate"));
				// The converted sum is -10 / 1.2 = -8.333…, shown to two places.
				Assert.Equal("-8.33", p.Label("transaction_sum"));
				p.Tap("apply");
			}
			using (Driver p = new Driver(folder))
			{
				Assert.Equal("Total: ($8.33)", p.Label("balance"));
				TransactionEntry saved = Register(p)[0];
				Assert.Equal("€", saved.TransactionCurrency.Label);
				// The entry keeps its sum in its own currency, -10 in euros. Only the balance uses
				// the converted value.
				Assert.Equal(-10, saved.Sum);
				// The rate typed on the spot is stored as a rate of its own in the main file.
				Assert.Equal(1.2m, MainFileStorage.m_mainFile.Rates[0].RateValue);
			}
		}

		[Fact]
		public void TheDatePickerSetsTheDate()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				Add(p, "12");
				// The "down" key for the locale's order takes the date back one day.
				Taps(p, "Date", DatePicker.IsMonthBeforeDay() ? "month_down" : "day_down", "apply");
				Assert.Contains(Today.AddDays(-1).ToString("d", TransactionDate.s_format), p.Label("Date"));
				p.Tap("Save transaction");
			}
			using (Driver p = new Driver(folder))
			{
				// The second .Date drops any time of day, so only the calendar day is compared.
				Assert.Equal(Today.AddDays(-1), Register(p)[0].Date.Date.Date);
			}
		}

		[Fact]
		public void AScheduleIsBookedOnSave()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				Add(p, "4");
				Taps(p, "Date", "Schedule");
				p.TapRow("category_list", "every N days");
				Taps(p, "up", "up");
				// Two taps on "up" take the day count to 3.
				Assert.Equal("3", p.Label("value"));
				p.Tap("apply");
				Assert.EndsWith("(scheduled)", p.Label("Date"));
				p.Tap("Save transaction");
			}
			using (Driver p = new Driver(folder))
			{
				TransactionEntry[] rows = Register(p);
				// Saving books one entry today and moves the template on by N = 3 days.
				Assert.Equal(new[] { Today, Today.AddDays(3) }, Array.ConvertAll(rows, t => t.Date.Date));
				// The booked entry is a plain one. Only the template keeps the schedule.
				Assert.Null(rows[0].Schedule);
				Assert.Equal(3, ((NDaysSchedule)rows[1].Schedule).N);
			}
		}

		[Fact]
		public void CategoryPayeeAndAccountArePickedOrMadeInThePicker()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				Add(p, "12");
				NewTag(p, "Expense", "Rent");
				NewTag(p, "Payee", "Tom");
				p.Tap("Account");
				// An existing account is picked here instead of being made.
				p.TapRow("tag_list", "Cash");
				Assert.Equal("Expense/Income: Rent", p.Label("Expense"));
				Assert.Equal("Payee: Tom", p.Label("Payee"));
				p.Tap("Save transaction");
			}
			using (Driver p = new Driver(folder))
			{
				TransactionEntry saved = Register(p)[0];
				Assert.Equal(new[] { "Rent", "Tom", "Cash" }, new[] { saved.IncomeExpenseTag.Name, saved.CounterpartyTag.Name, saved.AccountTag.Name });
				// A tag made from the Expense picker gets the Expense category.
				Assert.Equal(TagCategory.Expense, saved.IncomeExpenseTag.Category);
			}
		}

		[Fact]
		public void ATransferMovesMoneyFromOneAccountToTheOther()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				Add(p, "50");
				NewTag(p, "Account", "Home");
				p.Tap("Expense");
				// Picking the transfer tag turns the Payee and Account fields into the from and to
				// accounts, as the labels below show.
				p.TapRow("tag_list", "<Account transfer>");
				p.Tap("Payee");
				p.TapRow("tag_list", "Cash");
				Assert.Equal("from Account: Cash", p.Label("Payee"));
				Assert.Equal("to Account: Home", p.Label("Account"));
				p.Tap("Save transaction");
			}
			using (Driver p = new Driver(folder))
			{
				// The 50 leaves Cash and reaches Home, so the two balances cancel and the total is
				// 0.
				Assert.Equal("($50.00)", AccountRow(p, "Cash"));
				Assert.Equal("$50.00", AccountRow(p, "Home"));
				Assert.Equal("Total: $0.00", p.Label("balance"));
			}
		}

		[Fact]
		public void CustomTagsAreTickedAndKept()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				Add(p, "12");
				Taps(p, "Custom tags", "Add new");
				p.Type("Home");
				p.Tap("textbox");
				p.TapRow("filter_list", "Home");
				p.Tap("apply");
				// Each ticked tag is followed by ", ", the last one as well.
				Assert.Equal("tags: Home, ", p.Label("Custom tags"));
				p.Tap("Save transaction");
			}
			using (Driver p = new Driver(folder))
			{
				Assert.Equal("Home", Register(p)[0].CustomTags[0].Name);
			}
		}

		[Fact]
		public void NotesAreTypedOnTheBuiltInKeyboard()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				Add(p, "12");
				p.Tap("Notes");
				p.Type("Hotel");
				p.Tap("textbox");
				Assert.Equal("Notes: Hotel", p.Label("Notes"));
				p.Tap("Save transaction");
			}
			using (Driver p = new Driver(folder))
			{
				Assert.Equal("Hotel", Register(p)[0].Notes);
			}
		}

		[Fact]
		public void ASplitIsMadeInSplitListAndSavedWithTheTransaction()
		{
			string folder = Program.NewFolder();
			using (Driver p = new Driver(folder))
			{
				Add(p, "12");
				p.Tap("Expense");
				p.TapRow("tag_list", "<Split>");
				// A new split starts with no parts, at 0.
				Assert.Equal("Split: $0.00", p.Label("split_sum"));
				p.Tap("split_sum");
				Assert.Equal("SplitList", p.ScreenID);
				foreach (string d in new[] { "5", "7", "2" })
					Taps(p, "Add new", "sum", d, "apply", "Save split");
				// The first part is deleted, the next becomes 6, and the sum follows the parts.
				p.TapRow("transaction_list", "");
				Taps(p, "toolbar_3", "apply");
				// After the 5 is deleted, the parts are 7 + 2 = 9. The label is read from the
				// control's m_label1 field.
				Assert.Equal("Split: ($9.00)", Driver.Field(p.Find("balance"), "m_label1"));
				p.TapRow("transaction_list", "");
				// One backspace clears the single digit of 7 before 6 is typed.
				Taps(p, "toolbar_1", "sum", "backspace", "6", "apply", "Save split", "Adjust", "toolbar_1");
				// The parts are now 6 + 2 = 8.
				Assert.Equal("Split: ($8.00)", p.Label("split_sum"));
				p.Tap("Save transaction");
				Assert.Equal("GeneralView", p.ScreenID);
			}
			using (Driver p = new Driver(folder))
			{
				TransactionEntry saved = Register(p)[0];
				// The entry was started at 12, but it is saved at -8, the total of its parts.
				Assert.Equal(-8, saved.Sum);
				Assert.Equal(new decimal[] { -6, -2 }, new[] { saved.Split[0].Sum, saved.Split[1].Sum });
				Assert.Equal("Total: ($8.00)", p.Label("balance"));
			}
		}

		#endregion

		#region the rules they rest on

		/// <summary>
		/// A save callback that fails the test on any error.
		/// </summary>
		private static void Ok(string _error, object _obj) { Assert.Null(_error); }

		/// <summary>
		/// The entry only exists in memory until it is passed to SaveTransaction.
		/// </summary>
		private static TransactionEntry NewEntry(MainFileStorage _s, decimal _sum, DateTime _date)
		{
			TransactionEntry te = null;
			_s.CreateTransaction((r, b) => te = r[0]);
			te.Sum = _sum;
			te.Date = new TransactionDate(_date);
			return te;
		}

		private static string Refusal(MainFileStorage _s, TransactionEntry _entry)
		{
			string saved = null, applied = null;
			_s.SaveTransaction(_entry, (e, o) => saved = e);
			_s.ApplyCurrencyRatesToTransaction(_entry, (e, te, r) => applied = e);
			// Both checks are run, and they must refuse for the same reason. The shared error is
			// returned.
			Assert.Equal(saved, applied);
			return saved;
		}

		[Fact]
		public void SaveTransaction_RefusesAnEntryAndSaysWhy()
		{
			string folder;
			MainFileStorage s = Program.LoadNew(false, out folder);
			MainFile m = MainFileStorage.m_mainFile;
			int count = m.TransactionEntries.Count;

			TransactionEntry te = NewEntry(s, -10, Today);
			te.TransactionCurrency = m.Currencies[1];
			// The sum of -10 in the second currency and +12 in the account's currency have
			// opposite signs.
			te.SetSumInAccountCurrency(12);
			Assert.Equal("amount has wrong sign", Refusal(s, te));

			te = NewEntry(s, -10, Today);
			// The account root is not accepted as an account.
			te.AccountTag = m.FindRoot(TagCategory.Account);
			Assert.Equal("account not set", Refusal(s, te));

			// A transfer needs an account below the root on the other side, not a payee or the root.
			te = NewEntry(s, 10, Today);
			te.IncomeExpenseTag = m.FindRoot(TagCategory.Transfer);
			Assert.Equal("account not set", Refusal(s, te));
			// The root of the accounts still counts as no account on the other side of a transfer.
			te.CounterpartyTag = m.FindRoot(TagCategory.Account);
			Assert.Equal("account not set", Refusal(s, te));

			te = NewEntry(s, -10, Today);
			// With an ID the save looks for a stored entry to replace, and there is none.
			te.GenerateID();
			s.SaveTransaction(te, (e, o) => Assert.Equal("can't find transaction", e));

			// None of the refused entries was added to the register.
			Assert.Equal(count, m.TransactionEntries.Count);
		}

		[Fact]
		public void SplitTotal_IsThePartsSumAndMustEqualTheTransactionsSum()
		{
			string folder;
			MainFileStorage s = Program.LoadNew(false, out folder);
			MainFile m = MainFileStorage.m_mainFile;
			TransactionEntry te = NewEntry(s, -12, Today);
			te.IncomeExpenseTag = m.FindRoot(TagCategory.Split);
			TransactionEntry first = null;
			foreach (decimal part in new decimal[] { -5, -8 })
			{
				TransactionEntry split = null;
				s.CreateSplit(te, (r, b) => split = r[0]);
				split.Sum = part;
				te.SaveSplit(split);
				if (first == null) first = split;
			}
			// The total of the parts is -5 + -8 = -13, in the first currency of the file.
			Assert.Equal(-13, te.RecalcSplitSum().Sum);
			Assert.Equal(m.Currencies[0], te.RecalcSplitSum().Currency);
			// -13 does not match the entry's -12, so both the save and the rates refuse.
			Assert.Equal("invalid split total", Refusal(s, te));

			// A part saved again keeps its place.
			first.Sum = -4;
			// The part is matched to its old place, so there are still 2 parts. Now -4 + -8 = -12
			// matches, and the save passes.
			te.SaveSplit(first);
			Assert.Equal(2, te.Split.Count);
			s.SaveTransaction(te, Ok);
			Assert.Equal(-12, m.TransactionEntries[0].RecalcSplitSum().Sum);

			// The last part removed drops the split, whose total is then 0.
			te.RemoveSplit(te.Split[0]);
			// Each removal takes the first part, so two calls empty the split.
			te.RemoveSplit(te.Split[0]);
			Assert.Null(te.Split);
			Assert.Equal(0, te.RecalcSplitSum().Sum);
		}

		[Fact]
		public void EditTransaction_TheCopyOfASplitHasPartsOfItsOwn()
		{
			string folder;
			MainFileStorage s = Program.LoadNew(false, out folder);
			TransactionEntry te = NewEntry(s, -5, Today);
			te.IncomeExpenseTag = MainFileStorage.m_mainFile.FindRoot(TagCategory.Split);
			TransactionEntry part = null;
			s.CreateSplit(te, (r, b) => part = r[0]);
			part.Sum = -5;
			te.SaveSplit(part);
			s.SaveTransaction(te, Ok);

			TransactionEntry copy = null;
			// The edit gives a copy, and its parts are copies too, each pointing back to the copy.
			s.EditTransaction(te, (r, b) => copy = r[0]);
			copy.Split[0].Sum = -6;
			Assert.Equal(-5, te.Split[0].Sum);
			Assert.Same(copy, copy.Split[0].Parent);

			// The copy's sum has to match its one part before it can be saved.
			copy.Sum = -6;
			s.SaveTransaction(copy, Ok);
			// Saving writes the copy's parts back into the original entry, and their parent
			// becomes the original again.
			Assert.Equal(-6, te.Split[0].Sum);
			Assert.Same(te, te.Split[0].Parent);
		}

		[Fact]
		public void Schedule_BookingFollowsTheTemplateAsItIsEditedOrDeleted()
		{
			string folder;
			MainFileStorage s = Program.LoadNew(false, out folder);
			MainFile m = MainFileStorage.m_mainFile;
			TransactionEntry plain = NewEntry(s, -3, Today.AddDays(-5));
			s.SaveTransaction(plain, Ok);

			// An entry edited into a template is booked at once: days -5, -3 and -1.
			TransactionEntry clone = null;
			s.EditTransaction(plain, (r, b) => clone = r[0]);
			clone.Schedule = new NDaysSchedule { N = 2 };
			// With N = 2 from day -5, copies are booked on days -5, -3 and -1. With the template
			// that makes 4 entries.
			s.SaveTransaction(clone, Ok);
			// The original object becomes the template, and its date moves to tomorrow, the next
			// due day.
			Assert.Same(plain, m.ScheduledTransactions[0]);
			Assert.Equal(4, m.TransactionEntries.Count);
			Assert.Equal(Today.AddDays(1), plain.Date.Date);

			// Edited back to a single entry, it leaves the templates.
			s.EditTransaction(plain, (r, b) => clone = r[0]);
			clone.Schedule = null;
			clone.Date = new TransactionDate(Today.AddDays(-9));
			// Without a schedule it leaves the template list. Dated day -9, it sorts first in the
			// register.
			s.SaveTransaction(clone, Ok);
			Assert.Equal(0, m.ScheduledTransactions.Count);
			Assert.Same(plain, m.TransactionEntries[0]);

			// A deleted template is booked no more.
			TransactionEntry template = NewEntry(s, -7, Today.AddDays(3));
			template.Schedule = new NDaysSchedule { N = 1 };
			s.SaveTransaction(template, Ok);
			// Removing a template takes it out of both the schedule list and the register.
			s.RemoveTransaction(template, Ok);
			Assert.Equal(0, m.ScheduledTransactions.Count);
			Assert.DoesNotContain(template, m.TransactionEntries.AsArray.ToArray());
			TransactionEntryCollection booked = null;
			// With no templates left, a booking run finds nothing to add.
			s.InsertScheduledTransactions((r, b) => booked = r);
			Assert.Equal(0, booked.Count);
		}

		#endregion
	}
}
