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
	/// Reports, the main menu's options, quit, empty exit and About, run from the start screen
	/// (jobs 28 to 36); then the rules they rest on.
	/// </summary>
	public class ReportOptionJobTests
	{
		#region helpers

		private static MainFileStorage S;
		private static MainFile M { get { return MainFileStorage.m_mainFile; } }

		private static void Ok(string _error, object _obj) { Assert.Null(_error); }

		private static ITag Tag(ITag _parent, string _name, Currency _currency = null)
		{
			ITag tag = null;
			S.CreateTag(r => tag = r[0]);
			tag.Name = _name;
			tag.Currency = _currency;
			S.SaveTag(tag, _parent, Ok);
			return tag;
		}

		private static ITag Root(TagCategory _category) { return M.FindRoot(_category); }

		private static TransactionEntry Entry(ITag _category, decimal _sum, DateTime _date, ITag _payee = null, ITag _account = null)
		{
			TransactionEntry te = null;
			S.CreateTransaction((r, b) => te = r[0]);
			te.AccountTag = _account ?? M.DefaultAccount;
			te.TransactionCurrency = te.AccountTag.Currency;
			te.IncomeExpenseTag = _category;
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
			S = Program.LoadNew(false, out folder);
			_fill();
			S.Save(folder, "//main.stor");
			CompactFormatterServices.SaveObjectFile(Path.Combine(folder, "config.stor"), _config ?? new GeneralConfig());
			return folder;
		}

		private static readonly DateTime Now = DateTime.Now;
		private static DateTime ThisMonth { get { return new DateTime(Now.Year, Now.Month, 1, 12, 0, 0); } }

		/// <summary>
		/// Answers the next modal dialog as a user would: once it is open, _answer fills it in and
		/// presses one of its buttons.
		/// </summary>
		private static void OnDialog(Driver _p, Action<Form> _answer)
		{
			Timer t = new Timer();
			t.Interval = 50;
			t.Tick += (s, e) =>
			{
				foreach (Form f in new ArrayList(Application.OpenForms))
				{
					if (f == _p.Form || !f.Visible) continue;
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
			ArrayList all = new ArrayList();
			foreach (Control c in _c.Controls)
			{
				all.Add(c);
				all.AddRange(Controls(c));
			}
			return all;
		}

		private static void Press(Form _dialog, string _button)
		{
			foreach (Control c in Controls(_dialog))
				if (c is Button && c.Text == _button) { ((Button)c).PerformClick(); return; }
			throw new InvalidOperationException("no button " + _button);
		}

		[DllImport("coredll.dll")] private static extern IntPtr LastShellExecuteFile();
		[DllImport("coredll.dll")] private static extern IntPtr LastShellExecuteParameters();

		#endregion

		#region jobs

		[Fact]
		public void Job28_ReportsByCategoryOverAPeriodWithPrevAndNextThenByPayeeWithAFilter()
		{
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
				p.Tap("apply");
				Assert.Equal(new[] { "Rent: ($30.00)", "Food: ($10.00)" }, Labels(p.Rows("report")));
				p.Tap("prev");
				Assert.Equal(new[] { "Food: ($7.00)" }, Labels(p.Rows("report")));
				p.Tap("next");
				Assert.Equal(new[] { "Rent: ($30.00)", "Food: ($10.00)" }, Labels(p.Rows("report")));
				p.Tap("close");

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
		public void Job29_APayeeBarDrillsDownToItsExpensesAndLevelUpComesBack()
		{
			string folder = Data(() =>
			{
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
				p.TapRow("report", "Bakery");
				Assert.Equal("DrilledTransactionList", p.ScreenID);
				TransactionEntry bread = (TransactionEntry)Assert.Single(p.Rows("filter_list"));
				Assert.Equal(-4m, bread.Sum);
				p.Tap("cancel");
				Assert.Equal(new[] { "Bakery: ($4.00)" }, Labels(p.Rows("report")));
				p.Tap("level up");
				Assert.Equal(new[] { "Landlord: ($30.00)", "Shops: ($4.00)" }, Labels(p.Rows("report")));
			}
		}

		[Fact]
		public void Job30_WithTheWindowsLayoutTheEditScreensUseTheTextBoxAndItStays()
		{
			string folder = Data(() => { });
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Options");
				Assert.Equal("Keyboard: built-in ABCDEF", p.Rows("menu_list")[0].ToString());
				p.TapRow("menu_list", "Keyboard");
				p.TapRow("menu_list", "Keyboard: Windows");
				p.Tap("apply");
				Assert.Equal("Keyboard: Windows standard", p.Rows("menu_list")[0].ToString());
				p.TapRow("menu_list", "back");
				p.TapRow("menu_list", "Lists");
				p.TapRow("menu_list", "Tags");
				p.Tap("Add new");
				Assert.Null(p.Find("keyboard"));
				Microsoft.WindowsCE.Forms.InputPanel panel = (Microsoft.WindowsCE.Forms.InputPanel)Driver.Field(p.Find("win_textbox"), "m_input");
				Assert.True(panel.Enabled);
				p.Tap("X");
				Assert.False(panel.Enabled);
			}
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Options");
				Assert.Equal("Keyboard: Windows standard", p.Rows("menu_list")[0].ToString());
			}
		}

		[Fact]
		public void Job34_QuitSavesIntoMain2AndMain1InTurnAndEachStartReadsTheLast()
		{
			GeneralConfig windows = new GeneralConfig();
			windows.KeyboardLayout = KeyboardMode.Windows;
			string folder = Data(() => { }, windows);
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
			new MainFileStorage().Load(folder, "//main2.stor");
			Assert.Equal(new[] { "Trip" }, Labels(((ITagInternal)Root(TagCategory.Custom)).Tags.AsArray));
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Lists");
				p.TapRow("menu_list", "Tags");
				Assert.Equal(new[] { "Tag", "Ski", "Trip" }, Labels(p.Rows("tag_list")));
			}
		}

		[Fact]
		public void Job31_ExportWritesTheTransactionsToTheFileChosenInTheSaveDialog()
		{
			string folder = Data(() => Entry(Tag(Root(TagCategory.Expense), "Food"), -10, new DateTime(2024, 5, 6, 7, 8, 0), Tag(Root(TagCategory.Counterparty), "Shop")));
			string csv = Path.Combine(folder, "out.csv");
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Options");
				OnDialog(p, d =>
				{
					foreach (Control c in Controls(d))
						if (c.GetType() == typeof(ComboBox) && ((ComboBox)c).DropDownStyle == ComboBoxStyle.DropDown) c.Text = csv;
					Press(d, "Save");
				});
				p.TapRow("menu_list", "Export");
				p.Pump();
				Assert.Equal("Exported OK", ((LanraNia.Expenses.GUIEngine.Controls.LabelButton)Driver.Field(p.Form, "m_messageBox")).Label);
			}
			string[] lines = File.ReadAllLines(csv);
			Assert.Equal("Date,Sum,Currency,Category,Payee,Account,Tags", lines[0]);
			Assert.Equal(2, lines.Length);
			Assert.EndsWith(",-10,$,Food,Shop,Cash,", lines[1]);
		}

		[Fact]
		public void Job36_AboutsWebsiteButtonHandsTheURLToTheBrowser()
		{
			using (Driver p = new Driver())
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "About");
				p.Tap("row6");
				Assert.Equal("IExplore.exe", Marshal.PtrToStringAnsi(LastShellExecuteFile()));
				Assert.Equal("http://www.vendor.example", Marshal.PtrToStringAnsi(LastShellExecuteParameters()));
				p.Tap("back");
				Assert.Equal("MainMenu", p.ScreenID);
			}
		}

		[Fact]
		public void Job32_PurgeReplacesTheFilteredTransactionsByOneOpeningEntry()
		{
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
				Assert.Equal("filter not defined", Message(p));
				p.TapRow("menu_list", "back");
				p.TapRow("menu_list", "Filter");
				p.TapRow("filter_list", "January");
				p.Tap("Add new");
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Options");
				OnDialog(p, d => Press(d, "Yes"));
				p.TapRow("menu_list", "Purge");
				p.Pump();
				Assert.Equal("purged to date: " + new DateTime(2024, 1, 31).ToShortDateString(), Message(p));
			}
			using (Driver p = new Driver(folder))
			{
				p.Tap("list");
				ArrayList rows = p.Rows("transaction_list");
				string[] seen = new string[rows.Count];
				for (int i = 0; i < seen.Length; i++)
				{
					TransactionEntry te = (TransactionEntry)rows[i];
					seen[i] = te.Date.Date.ToString("yyyy-MM-dd HH:mm") + " " + te.Sum + " " + te.IncomeExpenseTag.Name + " " + te.AccountTag.Name;
				}
				Assert.Equal(new[] { "2024-01-31 23:59 90 Beginning balance Cash", "2024-02-10 00:00 -5 Food Cash" }, seen);
			}
		}

		[Fact]
		public void Job33_TheStoragePathMovesTheDataToTheChosenFolderForTheNextStart()
		{
			string folder = Data(() => Entry(Tag(Root(TagCategory.Income), "Salary"), 100, Now.AddDays(-1)));
			string target = Data(() => { });
			bool asked = false;
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Options");
				OnDialog(p, d =>
				{
					foreach (Control c in Controls(d)) if (c is TextBox) c.Text = target;
					OnDialog(p, q => { asked = true; Press(q, "No"); });
					Press(d, "OK");
				});
				p.TapRow("menu_list", "Storage path");
				Assert.True(asked);
				Assert.Equal("MainMenu", p.ScreenID);
			}
			Assert.Equal(target, CompactFormatterServices.ReadObjectFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "system.stor")));
			using (Driver p = new Driver(target))
			{
				Assert.Equal("Total: $100.00", p.Label("balance"));
			}
		}

		[Fact]
		public void Job35_AYesToTheFoundFilesLeavesWithoutSavingAndTheNextStartUsesThem()
		{
			string folder = Data(() => { });
			string target = Data(() => Entry(Tag(Root(TagCategory.Income), "Salary"), 100, Now.AddDays(-1)));
			using (Driver p = new Driver(folder))
			{
				p.Tap("toolbar_4");
				p.TapRow("menu_list", "Options");
				OnDialog(p, d =>
				{
					foreach (Control c in Controls(d)) if (c is TextBox) c.Text = target;
					OnDialog(p, q => Press(q, "Yes"));
					Press(d, "OK");
				});
				p.TapRow("menu_list", "Storage path");
				Assert.True(p.Form.IsDisposed);
			}
			Assert.Equal(new[] { "main.stor" }, Array.ConvertAll(Directory.GetFiles(folder, "main*"), Path.GetFileName));
			Assert.Equal(target, CompactFormatterServices.ReadObjectFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "system.stor")));
			using (Driver p = new Driver(target))
			{
				Assert.Equal("Total: $100.00", p.Label("balance"));
			}
		}

		private static string Message(Driver _p)
		{
			return ((LanraNia.Expenses.GUIEngine.Controls.LabelButton)Driver.Field(_p.Form, "m_messageBox")).Label;
		}

		private static string[] Labels(ArrayList _rows)
		{
			string[] labels = new string[_rows.Count];
			for (int i = 0; i < labels.Length; i++) labels[i] = _rows[i].ToString();
			return labels;
		}

		#endregion
	}
}
