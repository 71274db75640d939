/*
 * Drives the expense program from its start screen through reports, options, export, purge,
 * storage moves, quit and About, then checks the storage and config rules those jobs rest on by
 * calling them directly. Each test first builds a folder with Data, which loads a generated main
 * file into the shared static S, lets a callback add tags, entries, rates or filters, and saves
 * main.stor and config.stor there. Job tests then start a Driver on that folder and tap screens,
 * answering modal dialogs through OnDialog, which must be armed before the tap that opens the
 * dialog. Rule tests read results straight from S and M.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using CompactSerialization;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.Storage;
using Xunit;

namespace LanraNia.Tests
{
	/// <summary>
	/// Reports, the main menu's options, quit, empty exit and About, run from the start screen;
	/// then the rules they rest on.
	/// </summary>
	public class ReportOptionJobTests
	{
		#region helpers

		/// <summary>
		/// The storage the helpers write through; each call to Data or Program.LoadNew replaces it,
		/// so after a test builds two folders it refers to the second.
		/// </summary>
		private static MainFileStorage S;
		/// <summary>
		/// The main file held in MainFileStorage's static field; loading any file through a storage
		/// replaces it, which is why Root reads from the file loaded last.
		/// </summary>
		private static MainFile M { get { return MainFileStorage.m_mainFile; } }

		/// <summary>
		/// Matches the storage callbacks' (error, object) shape and fails the test on any non-null
		/// error.
		/// </summary>
		private static void Ok(string _error, object _obj) { Program.Ok(_error, _obj); }

		private static ITag Tag(ITag _parent, string _name, Currency _currency = null)
		{
			return Program.NewTag(S, _parent, _name, _currency);
		}

		/// <summary>
		/// Top tag of one category in the current main file; tags and entries made under it count
		/// as that category.
		/// </summary>
		private static ITagInternal Root(TagCategory _category) { return M.FindRoot(_category); }

		/// <summary>
		/// Creates a transaction through the storage, fills it and saves it. With no account given
		/// it books to the main file's default account, and the transaction currency always follows
		/// the account, so an entry on a euro account is in euros. Sums are signed: the tests pass
		/// negative sums for expenses.
		/// </summary>
		private static TransactionEntry Entry(ITag _category, decimal _sum, DateTime _date, ITag _payee = null, ITag _account = null)
		{
			TransactionEntry te = null;
			S.CreateTransaction((r, b) => te = r[0]);
			te.AccountTag = _account ?? M.DefaultAccount;
			te.TransactionCurrency = te.AccountTag.Currency;
			te.IncomeExpenseTag = _category;
			// The payee is left untouched rather than set to null when none is given.
			if (_payee != null) te.CounterpartyTag = _payee;
			te.Date = new TransactionDate(_date);
			te.Sum = _sum;
			S.SaveTransaction(te, Ok);
			return te;
		}

		/// <summary>
		/// A new main file (the generator's: $ home, €, £, ¥; account "Cash" in $) in a folder of
		/// its own, with what _fill adds, and a config that reads it at the next start.
		/// </summary>
		private static string Data(Action _fill, GeneralConfig _config = null)
		{
			string folder;
			// Program.LoadNew writes the generator's file into a new folder and loads it, setting
			// S and M before _fill runs against them.
			S = Program.LoadNew(false, out folder);
			_fill();
			// Writes what _fill added back into main.stor, so a Driver started on this folder
			// reads it.
			S.Save(folder, "//main.stor");
			// Without a config given, a new GeneralConfig is written, which reads main.stor as its
			// main file, as the launch count test shows.
			CompactFormatterServices.SaveObjectFile(Path.Combine(folder, "config.stor"), _config ?? new GeneralConfig());
			return folder;
		}

		/// <summary>
		/// Captured once when the class loads, so every test in a run shares one instant.
		/// </summary>
		private static readonly DateTime Now = DateTime.Now;
		/// <summary>
		/// Noon on the first of the current month, a date that always falls inside the current
		/// month whatever the time of day.
		/// </summary>
		private static DateTime ThisMonth { get { return new DateTime(Now.Year, Now.Month, 1, 12, 0, 0); } }

		/// <summary>
		/// Answers the next modal dialog as a user would: once it is open, _answer fills it in and
		/// presses one of its buttons.
		/// </summary>
		private static void OnDialog(Driver _p, Action<Form> _answer)
		{
			// A Windows Forms timer ticks on the UI thread, so it keeps firing while the modal
			// dialog's own message loop runs; the caller must arm it before the tap that shows the
			// dialog, since that tap blocks until the dialog closes.
			Timer t = new Timer();
			t.Interval = 50;
			t.Tick += (s, e) =>
			{
				// Iterates a copy because _answer can open or close forms and change
				// Application.OpenForms while the loop runs.
				foreach (Form f in new ArrayList(Application.OpenForms))
				{
					// The driver's own form and hidden forms are skipped; the first other visible
					// form is taken as the dialog.
					if (f == _p.Form || !f.Visible) continue;
					// Stopping and disposing before answering keeps this timer from firing again
					// while _answer runs, which may itself block in a further dialog.
					t.Stop();
					t.Dispose();
					_answer(f);
					return;
				}
			};
			t.Start();
		}

		/// <summary>The dialog's controls, depth first.</summary>
		private static ArrayList Controls(Control _c)
		{
			// Pre-order: each control comes before its children.
			ArrayList all = new ArrayList();
			foreach (Control c in _c.Controls)
			{
				all.Add(c);
				all.AddRange(Controls(c));
			}
			return all;
		}

		/// <summary>
		/// Clicks the first button, in depth-first order, whose text matches exactly; throws if
		/// none does, so a mistyped label fails the test instead of leaving the dialog open.
		/// </summary>
		private static void Press(Form _dialog, string _button)
		{
			foreach (Control c in Controls(_dialog))
				if (c is Button && c.Text == _button) { ((Button)c).PerformClick(); return; }
			throw new InvalidOperationException("no button " + _button);
		}

		private static string Message(Driver _p)
		{
			// Reads the form's m_messageBox field through Driver.Field and returns its label, the
			// status text checked after Export and Purge.
			return ((LanraNia.Expenses.GUIEngine.Controls.LabelButton)Driver.Field(_p.Form, "m_messageBox")).Label;
		}

		private static string[] Labels(ArrayList _rows)
		{
			string[] labels = new string[_rows.Count];
			// Each row's ToString; report rows read like "Food: ($30.00)", with expenses in
			// parentheses.
			for (int i = 0; i < labels.Length; i++) labels[i] = _rows[i].ToString();
			return labels;
		}

		private static string Row(TransactionEntry _te)
		{
			// Date, account, category and sum joined by spaces, for example "2024-02-10 Cash Food
			// -5"; the time of day is dropped.
			return _te.Date.Date.ToString("yyyy-MM-dd") + " " + _te.AccountTag.Name + " " + _te.IncomeExpenseTag.Name + " " + _te.Sum;
		}

		/// <summary>
		/// Options > Storage path: _folder typed into the folder dialog, then _answer to the
		/// question about the files found there.
		/// </summary>
		private static void ChooseStorage(Driver _p, string _folder, string _answer)
		{
			// Set by the inner answer so the test fails when no question about the folder's files
			// appeared.
			bool asked = false;
			OnDialog(_p, d =>
			{
				// Types the folder into every text box of the folder dialog.
				foreach (Control c in Controls(d)) if (c is TextBox) c.Text = _folder;
				// Armed before OK is pressed, because pressing OK leads to the question being
				// shown modally and this answer must already be waiting.
				OnDialog(_p, q => { asked = true; Press(q, _answer); });
				Press(d, "OK");
			});
			// This tap blocks while the dialogs are open; both answers run inside it.
			_p.TapRow("menu_list", "Storage path");
			Assert.True(asked);
		}

		private static string SystemStor()
		{
			// system.stor sits beside the test binaries and holds the storage folder as a string;
			// the storage path tests compare it with the folder chosen.
			return (string)CompactFormatterServices.ReadObjectFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "system.stor"));
		}

		/// <summary>
		/// Reads back, as ANSI strings, the file and parameters of the last shell execute, for the
		/// About test to compare.
		/// </summary>
		[DllImport("coredll.dll")] private static extern IntPtr LastShellExecuteFile();
		[DllImport("coredll.dll")] private static extern IntPtr LastShellExecuteParameters();

		#endregion

		#region jobs

		[Fact]
		public void ReportsByCategoryOverAPeriodWithPrevAndNextThenByPayeeWithAFilter()
		{
			// Two expenses this month, $10 on Food and $30 on Rent, and $7 on Food last month; the
			// saved filter keeps only entries whose payee is Shop.
			string folder = Data(() =>
			{
				ITag shop = Tag(Root(TagCategory.Counterparty), "Shop");
				ITag food = Tag(Root(TagCategory.Expense), "Food");
				Entry(food, -10, ThisMonth, shop);
				Entry(Tag(Root(TagCategory.Expense), "Rent"), -30, ThisMonth, Tag(Root(TagCategory.Counterparty), "Landlord"));
				Entry(food, -7, ThisMonth.AddMonths(-1), shop);
				TransactionListFilter filter = new TransactionListFilter();
				filter.Name = "at the shop";
				filter.CounterpartIDs.Add(shop.ID);
				S.SaveFilter(filter, Ok);
			});
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Reports");
				p.TapRow("menu_list", "Expenses by");
				Assert.Equal("EditPeriod", p.ScreenID);
				// Applying the period unchanged reports the current month, largest expense first.
				p.Tap("apply");
				Assert.Equal(new[] { "Rent: ($30.00)", "Food: ($10.00)" }, Labels(p.Rows("report")));
				// One step back shows only last month's $7 on Food; next returns to the current
				// month.
				p.Tap("prev");
				Assert.Equal(new[] { "Food: ($7.00)" }, Labels(p.Rows("report")));
				p.Tap("next");
				Assert.Equal(new[] { "Rent: ($30.00)", "Food: ($10.00)" }, Labels(p.Rows("report")));
				p.Tap("close");

				// Picking the filter and pressing Add new applies it, and the button then names
				// it; the payee report afterwards counts only Shop's $10.
				p.Tap("Apply filter");
				p.TapRow("filter_list", "at the shop");
				p.Tap("Add new");
				Assert.Equal("clear filter (at the shop)", p.Label("Apply filter"));
				p.TapRow("menu_list", "Expenses by Payee");
				p.Tap("apply");
				Assert.Equal(new[] { "Shop: ($10.00)" }, Labels(p.Rows("report")));
			}
		}

		[Fact]
		public void APayeeBarDrillsDownToItsExpensesAndLevelUpComesBack()
		{
			string folder = Data(() =>
			{
				// Bakery is a child of Shops, so the first payee report shows Shops with Bakery's
				// $4; Bakery's $50 income stays out of an expenses report.
				ITag bakery = Tag(Tag(Root(TagCategory.Counterparty), "Shops"), "Bakery");
				Entry(Root(TagCategory.Expense), -4, ThisMonth, bakery);
				Entry(Root(TagCategory.Income), 50, ThisMonth, bakery);
				Entry(Root(TagCategory.Expense), -30, ThisMonth, Tag(Root(TagCategory.Counterparty), "Landlord"));
			});
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Reports");
				p.TapRow("menu_list", "Expenses by Payee");
				p.Tap("apply");
				p.TapRow("report", "Shops");
				Assert.Equal(new[] { "Bakery: ($4.00)" }, Labels(p.Rows("report")));
				// Bakery has no children, so tapping it opens its transactions instead of another
				// report level.
				p.TapRow("report", "Bakery");
				Assert.Equal("DrilledTransactionList", p.ScreenID);
				TransactionEntry bread = (TransactionEntry)Assert.Single(p.Rows("filter_list"));
				Assert.Equal(-4m, bread.Sum);
				// Cancel returns to the report level it came from; level up then goes back to the
				// top, Landlord's $30 before Shops' $4.
				p.Tap("cancel");
				Assert.Equal(new[] { "Bakery: ($4.00)" }, Labels(p.Rows("report")));
				p.Tap("level up");
				Assert.Equal(new[] { "Landlord: ($30.00)", "Shops: ($4.00)" }, Labels(p.Rows("report")));
			}
		}

		[Fact]
		public void WithTheWindowsLayoutTheEditScreensUseTheTextBoxAndItStays()
		{
			string folder = Data(() => { });
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Options");
				// The first option row shows the current layout, the built-in one in a new config.
				Assert.Equal("Keyboard: built-in ABCDEF", p.Rows("menu_list")[0].ToString());
				p.TapRow("menu_list", "Keyboard");
				p.TapRow("menu_list", "Keyboard: Windows");
				p.Tap("apply");
				Assert.Equal("Keyboard: Windows standard", p.Rows("menu_list")[0].ToString());
				p.TapRow("menu_list", "back");
				p.TapRow("menu_list", "Lists");
				p.TapRow("menu_list", "Tags");
				p.Tap("Add new");
				// With the Windows layout, the edit screen has no built-in keyboard control and
				// its text box holds an input panel, enabled while the screen is open and disabled
				// once X closes it.
				Assert.Null(p.Find("keyboard"));
				Microsoft.WindowsCE.Forms.InputPanel panel = (Microsoft.WindowsCE.Forms.InputPanel)Driver.Field(p.Find("win_textbox"), "m_input");
				Assert.True(panel.Enabled);
				p.Tap("X");
				Assert.False(panel.Enabled);
			}
			// A second start on the same folder shows the layout was saved with the config.
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Options");
				Assert.Equal("Keyboard: Windows standard", p.Rows("menu_list")[0].ToString());
			}
		}

		[Fact]
		public void ExportWritesTheTransactionsToTheFileChosenInTheSaveDialog()
		{
			// One $10 Food expense at Shop on Cash, on a fixed date.
			string folder = Data(() => Entry(Tag(Root(TagCategory.Expense), "Food"), -10, new DateTime(2024, 5, 6, 7, 8, 0), Tag(Root(TagCategory.Counterparty), "Shop")));
			string csv = Path.Combine(folder, "out.csv");
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Options");
				OnDialog(p, d =>
				{
					// Only the save dialog's file-name box is an exact ComboBox with the DropDown
					// style; the full path typed there decides where the export goes.
					foreach (Control c in Controls(d))
						if (c.GetType() == typeof(ComboBox) && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown) c.Text = csv;
					Press(d, "Save");
				});
				p.TapRow("menu_list", "Export");
				// Handles pending messages before the status text is read.
				p.Pump();
				Assert.Equal("Exported OK", Message(p));
			}
			string[] lines = File.ReadAllLines(csv);
			// A header line and one row; the row's empty last field is the tag list.
			Assert.Equal(2, lines.Length);
			Assert.EndsWith(",-10,$,Food,Shop,Cash,", lines[1]);
		}

		[Fact]
		public void PurgeReplacesTheFilteredTransactionsByOneOpeningEntry()
		{
			// The January filter covers the -10 and the +100; February's -5 lies outside it.
			string folder = Data(() =>
			{
				ITag food = Tag(Root(TagCategory.Expense), "Food");
				Entry(food, -10, new DateTime(2024, 1, 5));
				Entry(Tag(Root(TagCategory.Income), "Salary"), 100, new DateTime(2024, 1, 20));
				Entry(food, -5, new DateTime(2024, 2, 10));
				TransactionListFilter filter = new TransactionListFilter();
				filter.Name = "January";
				filter.StartDate = new DateTime(2024, 1, 1);
				filter.EndDate = new DateTime(2024, 1, 31, 23, 59, 0);
				S.SaveFilter(filter, Ok);
			});
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Options");
				p.TapRow("menu_list", "Purge");
				// With no filter applied, Purge refuses and says so.
				Assert.Equal("filter not defined", Message(p));
				p.TapRow("menu_list", "back");
				p.TapRow("menu_list", "Filter");
				p.TapRow("filter_list", "January");
				p.Tap("Add new");
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Options");
				// Purge asks for confirmation; Yes lets it go on.
				OnDialog(p, d => Press(d, "Yes"));
				p.TapRow("menu_list", "Purge");
				p.Pump();
				// The message ends with the filter's end date in the short date format.
				Assert.Equal("purged to date: " + new DateTime(2024, 1, 31).ToShortDateString(), Message(p));
			}
			using (Driver p = new Driver(folder))
			{
				p.Tap("list");
				// January's -10 and +100 became one 90 entry named Beginning balance on the
				// filter's end day, and February's entry is untouched; a fresh start reads this,
				// so the result was saved.
				Assert.Equal(new[] { "2024-01-31 Cash Beginning balance 90", "2024-02-10 Cash Food -5" }, Array.ConvertAll(p.Rows("transaction_list").ToArray(), o => Row((TransactionEntry)o)));
			}
		}

		[Fact]
		public void TheStoragePathMovesTheDataToTheChosenFolderForTheNextStart()
		{
			// The source folder has $100 of income; the target is a fresh file with none.
			string folder = Data(() => Entry(Tag(Root(TagCategory.Income), "Salary"), 100, Now.AddDays(-1)));
			string target = Data(() => { });
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Options");
				// No keeps the program running on the main menu.
				ChooseStorage(p, target, "No");
				Assert.Equal("MainMenu", p.ScreenID);
			}
			// After the Driver closed, system.stor names the target, and a start there shows the
			// source's $100, so the data moved with it.
			Assert.Equal(target, SystemStor());
			using (Driver p = new Driver(target))
			{
				Assert.Equal("Total: $100.00", p.Label("balance"));
			}
		}

		[Fact]
		public void QuitSavesIntoMain2AndMain1InTurnAndEachStartReadsTheLast()
		{
			// The Windows layout makes the tag screen use the win_textbox the loop types into.
			GeneralConfig windows = new GeneralConfig();
			windows.KeyboardLayout = KeyboardMode.Windows;
			string folder = Data(() => { }, windows);
			// Two starts, each adding one tag and quitting; each quit writes the next main file in
			// turn.
			foreach (string name in new[] { "Trip", "Ski" })
			{
				using (Driver p = new Driver(folder))
				{
					p.Tap("toolbar_4");
					p.TapRow("menu_list", "Lists");
					p.TapRow("menu_list", "Tags");
					p.Tap("Add new");
					((WinTextBox)p.Find("win_textbox")).Text = name;
					p.Tap("Save");
				}
			}
			// The second quit left the first one's file as it was.
			Assert.Equal("//main1.stor", ((GeneralConfig)CompactFormatterServices.ReadObjectFile(Path.Combine(folder, "config.stor"))).MainFileName);
			// Loading main2.stor replaces M, so Root reads this file: it holds only the tag of the
			// first quit.
			new MainFileStorage().Load(folder, "//main2.stor");
			Assert.Equal(new[] { "Trip" }, Labels(Root(TagCategory.Custom).Tags.AsArray));
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Lists");
				p.TapRow("menu_list", "Tags");
				// The third start reads main1.stor, written by the second quit, which holds both
				// new tags besides the generator's Tag.
				Assert.Equal(new[] { "Tag", "Ski", "Trip" }, Labels(p.Rows("tag_list")));
			}
		}

		[Fact]
		public void AYesToTheFoundFilesLeavesWithoutSavingAndTheNextStartUsesThem()
		{
			// Here the source is empty and the target has $100 of income.
			string folder = Data(() => { });
			string target = Data(() => Entry(Tag(Root(TagCategory.Income), "Salary"), 100, Now.AddDays(-1)));
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Options");
				ChooseStorage(p, target, "Yes");
				// Yes closes the program at once.
				Assert.True(p.Form.IsDisposed);
			}
			// Only the generated main.stor is in the source folder: no main1 or main2 was written,
			// so nothing was saved on the way out.
			Assert.Equal(new[] { "main.stor" }, Array.ConvertAll(Directory.GetFiles(folder, "main*"), Path.GetFileName));
			Assert.Equal(target, SystemStor());
			using (Driver p = new Driver(target))
			{
				Assert.Equal("Total: $100.00", p.Label("balance"));
			}
		}

		[Fact]
		public void AboutsWebsiteButtonHandsTheURLToTheBrowser()
		{
			using (Driver p = new Driver())
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "About");
				// Row six is the website button; it asks the shell to start the browser with the
				// address as its argument.
				p.Tap("row6");
				Assert.Equal("IExplore.exe", Marshal.PtrToStringAnsi(LastShellExecuteFile()));
				Assert.Equal("http://www.vendor.example", Marshal.PtrToStringAnsi(LastShellExecuteParameters()));
				p.Tap("back");
				Assert.Equal("MainMenu", p.ScreenID);
			}
		}

		#endregion

		#region rules

		/// <summary>
		/// Builds an unsaved report of _category over one date range, narrowed by
		/// ExpensesFilterShortcut to one side, expense or income, and calculates it through S with
		/// an empty callback; the tests read ReportEntries right after.
		/// </summary>
		private static Report Report(TagCategory _category, TagCategory _side, DateTime _start, DateTime _end)
		{
			Report report = new Report();
			report.Category = _category;
			report.Filter = new TransactionListFilter();
			report.Filter.StartDate = _start;
			report.Filter.EndDate = _end;
			report.Filter.ExpensesFilterShortcut(_side);
			S.CalculateReport(report, r => { });
			return report;
		}

		private static CurrencyRate Rate(Currency _to, Currency _from, decimal _value)
		{
			// A start date early in 2024, so the rate applies to the March 2024 entries these
			// tests make.
			return Program.NewRate(S, _to, _from, _value, new DateTime(2024, 1, 1));
		}

		[Fact]
		public void Report_SumsEachChildWithItsDescendantsInTheHomeCurrencyAndLeavesOutZeros()
		{
			DateTime day = new DateTime(2024, 3, 5);
			Data(() =>
			{
				ITag food = Tag(Root(TagCategory.Expense), "Food");
				ITag euros = Tag(Root(TagCategory.Account), "Euros", M.Currencies[1]);
				ITag pounds = Tag(Root(TagCategory.Account), "Pounds", M.Currencies[2]);
				// Two dollars per euro: the 10-euro entry counts as $20.
				Rate(M.Currencies[0], M.Currencies[1], 2);
				Entry(Tag(food, "Bread"), -4, day);
				Entry(food, -6, day);
				Entry(food, -10, day, null, euros);
				Entry(Tag(Root(TagCategory.Expense), "Rent"), -30, day, null, pounds);
				// Next month's $50 is outside March and drops out.
				Entry(food, -50, day.AddMonths(1));
				Entry(Root(TagCategory.Expense), -1, day);
			});
			Report report = Report(TagCategory.Expense, TagCategory.Expense, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));

			// Food: -4 on Bread, -6 on itself, and EUR 10 at 2 to the dollar; Rent, in pounds
			// with no rate, comes to nothing; the root's own entry stands for itself.
			Assert.Equal(new[] { "Food: ($30.00)", "Expense: ($1.00)" }, Labels(report.ReportEntries));
			// With Group set to Food, recalculating lists Food's children only: Bread's $4 gets a
			// row, but Food's own $6 and the euro $20 do not.
			report.Group = Root(TagCategory.Expense).Tags[0];
			Assert.Equal("Food", report.Group.Name);
			S.CalculateReport(report, r => { });
			Assert.Equal(new[] { "Bread: ($4.00)" }, Labels(report.ReportEntries));
		}

		[Fact]
		public void Report_ByPayeeOrTagGroupsTheEntriesOfOneSide()
		{
			DateTime day = new DateTime(2024, 3, 5);
			Data(() =>
			{
				ITag food = Tag(Root(TagCategory.Expense), "Food");
				ITag shop = Tag(Root(TagCategory.Counterparty), "Shop");
				ITag trip = Tag(Root(TagCategory.Custom), "Trip");
				// Trip is on the $5 expense and the $100 income but not on the $7 expense.
				Entry(food, -5, day, shop).AddCustomTag(trip);
				Entry(food, -7, day, shop);
				Entry(Tag(Root(TagCategory.Income), "Salary"), 100, day, shop).AddCustomTag(trip);
			});
			DateTime start = new DateTime(2024, 3, 1), end = new DateTime(2024, 3, 31);

			// Expense side by payee: 5 + 7 = 12; by tag only the $5 expense carries Trip, and on
			// the income side both give the $100 salary.
			Assert.Equal(new[] { "Shop: ($12.00)" }, Labels(Report(TagCategory.Counterparty, TagCategory.Expense, start, end).ReportEntries));
			Assert.Equal(new[] { "Shop: $100.00" }, Labels(Report(TagCategory.Counterparty, TagCategory.Income, start, end).ReportEntries));
			Assert.Equal(new[] { "Trip: ($5.00)" }, Labels(Report(TagCategory.Custom, TagCategory.Expense, start, end).ReportEntries));
			Assert.Equal(new[] { "Trip: $100.00" }, Labels(Report(TagCategory.Custom, TagCategory.Income, start, end).ReportEntries));
		}

		[Fact]
		public void Report_PutsWhatDoesNotFitInAnOthersBarThatOpensTheNextPage()
		{
			string folder = Data(() =>
			{
				// Nine categories C1 to C9 with expenses of 1 to 9 dollars.
				for (int i = 1; i <= 9; i++) Entry(Tag(Root(TagCategory.Expense), "C" + i), -i, ThisMonth);
			});
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Reports");
				p.TapRow("menu_list", "Expenses by");
				p.Tap("apply");
				// Eight bars: the seven largest, then the other two together.
				Assert.Equal(new[] { "C9: ($9.00)", "C8: ($8.00)", "C7: ($7.00)", "C6: ($6.00)", "C5: ($5.00)", "C4: ($4.00)", "C3: ($3.00)", "others: ($3.00)" }, Labels(p.Rows("report")));
				// Tapping others opens the next page with the two left over; level up returns to
				// the eight bars.
				p.TapRow("report", "others");
				Assert.Equal(new[] { "C2: ($2.00)", "C1: ($1.00)" }, Labels(p.Rows("report")));
				p.Tap("level up");
				Assert.Equal(8, p.Rows("report").Count);
			}
		}

		[Fact]
		public void Export_WritesOneRowPerTransactionOfTheFilterOrOfAll_QuotingAFieldThatHoldsACommaOrAQuote()
		{
			DateTime day = new DateTime(2024, 5, 6, 7, 8, 0);
			string folder = Data(() =>
			{
				// A decimal sum and two tags, to check the number and tag formats.
				TransactionEntry te = Entry(Tag(Root(TagCategory.Expense), "Food"), -10.5m, day, Tag(Root(TagCategory.Counterparty), "Shop"));
				te.AddCustomTag(Tag(Root(TagCategory.Custom), "Trip"));
				te.AddCustomTag(Tag(Root(TagCategory.Custom), "Ski"));
				// A payee holding a comma and quotes.
				Entry(Tag(Root(TagCategory.Income), "Salary"), 100, day.AddDays(1), Tag(Root(TagCategory.Counterparty), "Boss, \"Ltd\""));
			});
			TransactionListFilter expenses = new TransactionListFilter();
			expenses.ExpensesFilterShortcut(TagCategory.Expense);
			string csv = Path.Combine(folder, "out.csv");
			string result = null;

			// Exports through the storage with an expense filter; the callback's first argument is
			// the status text.
			S.ExportToCSV(csv, expenses, (e, o) => result = e);
			Assert.Equal("Exported OK", result);
			// Header, then one row; the date is TransactionDate's own text, and each tag is
			// followed by a semicolon.
			Assert.Equal(new[] { "Date,Sum,Currency,Category,Payee,Account,Tags", new TransactionDate(day) + ",-10.5,$,Food,Shop,Cash,Trip;Ski;" }, File.ReadAllLines(csv));
			// A null filter exports every transaction, so the salary is the third line; its payee
			// is quoted with the inner quotes doubled.
			S.ExportToCSV(csv, null, (e, o) => result = e);
			Assert.Equal(new TransactionDate(day.AddDays(1)) + ",100,$,Salary,\"Boss, \"\"Ltd\"\"\",Cash,", File.ReadAllLines(csv)[2]);
		}

		[Fact]
		public void Purge_BooksTheRemovedSumToTheFiltersOnlyAccountUnderTheMarkedOpeningTag()
		{
			string folder;
			// An opening entry is wanted, so the first income tag is marked; renamed Opening, it
			// is the tag purge books under.
			S = Program.LoadNew(true, out folder);
			ITag opening = Root(TagCategory.Income).Tags[0];
			opening.Name = "Opening";
			ITag euros = Tag(Root(TagCategory.Account), "Euros", M.Currencies[1]);
			ITag food = Tag(Root(TagCategory.Expense), "Food");
			Entry(food, -10, new DateTime(2024, 1, 5), null, euros);
			Entry(Tag(Root(TagCategory.Income), "Salary"), 100, new DateTime(2024, 1, 10), null, euros);
			Entry(food, -3, new DateTime(2024, 1, 7));
			Entry(food, -1, new DateTime(2024, 2, 2), null, euros);
			TransactionListFilter january = new TransactionListFilter();
			// Only the Euros account in January: its -10 and +100; Cash's January -3 and the Euros
			// February -1 stay outside.
			january.AccountIDs.Add(euros.ID);
			january.StartDate = new DateTime(2024, 1, 1);
			january.EndDate = new DateTime(2024, 1, 31);
			object date = null;

			// The callback gets the message prefix and the purge date apart, here the filter's end
			// date.
			S.Purge(january, (e, o) => { Assert.Equal("purged to date: ", e); date = o; });

			Assert.Equal(new DateTime(2024, 1, 31), date);
			// -10 + 100 = 90 is booked on Euros under Opening at 2024-01-31 in place of the two
			// entries; the zero opening entry on Cash and the other entries stay, in this order.
			Assert.Equal(new[] { "2009-12-31 Cash Opening 0", "2024-01-07 Cash Food -3", "2024-01-31 Euros Opening 90", "2024-02-02 Euros Food -1" }, Array.ConvertAll(M.TransactionEntries.AsArray.ToArray(), o => Row((TransactionEntry)o)));
		}

		[Fact]
		public void LaunchCount_ReadsMainStorFirstThenMain2AndMain1InTurnAndWritesTheNext()
		{
			Program.Register();
			string file = Path.Combine(Program.NewFolder(), "config.stor");
			GeneralConfig config = new GeneralConfig();
			ArrayList readWritten = new ArrayList();
			// Each launch reads the file name, advances the counter, saves the config and reads it
			// back, as a start and quit would.
			for (int launch = 1; launch <= 3; launch++)
			{
				string read = config.MainFileName;
				config.IncLaunchedCounter();
				readWritten.Add(read + " " + config.MainFileName);
				CompactFormatterServices.SaveObjectFile(file, config);
				config = (GeneralConfig)CompactFormatterServices.ReadObjectFile(file);
			}
			// A new config reads main.stor and writes main2; after that reads and writes alternate
			// between main2 and main1.
			Assert.Equal(new[] { "//main.stor //main2.stor", "//main2.stor //main1.stor", "//main1.stor //main2.stor" }, readWritten.ToArray());
		}

		#endregion
	}
}
