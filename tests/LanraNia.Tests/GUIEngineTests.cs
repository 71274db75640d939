/*
 * Each test gets its own instance, so the field initializers below capture the static number and
 * date formats before the helpers change them with SetFormat, and Dispose puts them back. Every
 * fixture comes from one ControlBuilder, fed layouts assembled with Cfg and Layout. Tap and Hold
 * send a mouse down and up at the target's centre to the root control, so the control under the
 * point is found the way the screens find it. Hold also invokes a ScrollButton's private
 * OnTimerTick between press and release, which stands for a held finger. Labels, results, dates
 * and selections are then read straight off the controls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MouseButtons = System.Windows.Forms.MouseButtons;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using LanraNia.Expenses.GUIEngine;
using LanraNia.Expenses.GUIEngine.Controls;
using Xunit;

namespace LanraNia.Tests
{
	/// <summary>
	/// The engine's Calculator, Keyboard, DatePicker, DayOfWeekPicker and ScrollList, built by the
	/// program's ControlBuilder from configs made here (none wrapped in a DrawingControl, so
	/// client rectangles are in form space) and driven by taps, as the screens drive them.
	/// </summary>
	public class GUIEngineTests : IDisposable
	{
		/// <summary>
		/// The field is private and static, so it is saved and restored through reflection
		/// alongside the two public formats.
		/// </summary>
		private static readonly FieldInfo s_dateString = typeof(DatePicker).GetField("s_dateStringFormat", BindingFlags.NonPublic | BindingFlags.Static);
		// The timer's Tick handler: the only way to reach a ScrollButton's big change without
		// waiting on a message loop.
		private static readonly MethodInfo s_tick = typeof(ScrollButton).GetMethod("OnTimerTick", BindingFlags.NonPublic | BindingFlags.Instance);

		/// <summary>
		/// xUnit makes a new instance for each test, so these initializers run before the test
		/// calls SetFormat and hold the formats that were in force before it.
		/// </summary>
		private readonly NumberFormatInfo m_oldNumber = Calculator.s_format;
		private readonly DateTimeFormatInfo m_oldDate = DatePicker.s_format;
		private readonly object m_oldDateString = s_dateString.GetValue(null);
		/// <summary>
		/// One builder per test, over the fixed skin below, so no fixture depends on a skin loaded
		/// from outside the test.
		/// </summary>
		private readonly ControlBuilder m_builder = new ControlBuilder(new GraphicsProvider(Skin()));

		// The formats are static, as in the program; each test puts them back.
		public void Dispose()
		{
			// Calculator's format goes back through SetFormat, while DatePicker's public field is
			// assigned directly and its private date string is restored by reflection.
			Calculator.SetFormat(m_oldNumber);
			DatePicker.s_format = m_oldDate;
			s_dateString.SetValue(null, m_oldDateString);
		}

		// ---- helpers ----
		private static SkinConfig Skin()
		{
			SkinConfig s = new SkinConfig();
			s.BackgroundColor = s.SelectedFontColor = Color.White;
			s.ForegroundColor = s.FontColor = Color.Black;
			s.AlternativeForegroundColor = Color.Gray;
			s.SelectedColor = Color.Blue;
			s.LongSelectedColor = Color.Navy;
			s.ChartColors = new Color[] { Color.Red, Color.Green };
			s.FontName = "DejaVu Sans";
			s.FontStandardSize = 9; s.FontBigSize = 12; s.FontSmallSize = 7;
			return s;
		}

		private static ControlConfig Cfg(string id, int x, int y, int w, int h)
			=> new ControlConfig { ControlID = id, X = x, Y = y, Width = w, Height = h };

		/// <summary>
		/// ConfigEntries is an ArrayList, so the typed entries are copied into one.
		/// </summary>
		private static ScreenConfig Layout(ICollection<ControlConfig> entries)
			=> new ScreenConfig { ConfigEntries = new ArrayList(entries.ToArray()) };

		/// <summary>
		/// The centre of the client rectangle, in form space because nothing here is wrapped in a
		/// DrawingControl. For example, the 60x40 zero key at (0,160) is hit at (30,180).
		/// </summary>
		private static MouseEventArgs At(IControl t)
			=> new MouseEventArgs(MouseButtons.Left, 1, t.ClientRectangle.X + t.ClientRectangle.Width / 2, t.ClientRectangle.Y + t.ClientRectangle.Height / 2, 0);

		/// <summary>A tap on target, delivered to the top control as its DrawingControl would.</summary>
		private static void Tap(IControl root, IControl target) => Hold(root, target, 0);

		/// <summary>Presses target, lets a ScrollButton arrow's timer tick that often, then releases.</summary>
		private static void Hold(IControl root, IControl arrow, int ticks)
		{
			// The press and release go to the root, not the target, so the root's own hit testing
			// must pick the control under the point.
			root.OnMouseDown(At(arrow));
			// Each invoke is one tick of the held arrow's timer, with a null sender.
			for (int i = 0; i < ticks; i++) s_tick.Invoke(arrow, new object[] { null, EventArgs.Empty });
			root.OnMouseUp(At(arrow));
		}

		private static DateTimeFormatInfo DayFirst()
		{
			// Cloned because the invariant culture's format is read-only. The clone gives
			// day-first dates with '.' and a week starting on Monday.
			DateTimeFormatInfo f = (DateTimeFormatInfo)CultureInfo.InvariantCulture.DateTimeFormat.Clone();
			f.ShortDatePattern = "dd.MM.yyyy"; f.DateSeparator = "."; f.FirstDayOfWeek = DayOfWeek.Monday;
			return f;
		}

		// ---- Calculator ----
		/// <summary>The EditSum layout: keypad left, the operations popup down the right edge.</summary>
		private Calculator Calc(string separator)
		{
			// Cloned for the same reason, then given the separator under test before the
			// calculator is built.
			NumberFormatInfo nf = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
			nf.NumberDecimalSeparator = separator;
			Calculator.SetFormat(nf);
			// A 180x40 sum with backspace beside it, the keypad of 60x40 keys beneath, and the
			// operations popup filling the column at x=180 from y=40 down.
			List<ControlConfig> cfgs = new List<ControlConfig> {
				Cfg("calculator", 0, 0, 240, 240), Cfg("transaction_sum", 0, 0, 180, 40), Cfg("backspace", 180, 0, 60, 40),
				Cfg("0", 0, 160, 60, 40), Cfg(".", 60, 160, 60, 40), Cfg("=", 120, 160, 60, 40), Cfg("operations_control", 180, 40, 60, 200) };
			// Digit i sits in column (i-1)%3 and row (i-1)/3, so 5 lands at (60,80) and 9 at
			// (120,120).
			for (int i = 1; i < 10; i++) cfgs.Add(Cfg(i.ToString(), (i - 1) % 3 * 60, 40 + (i - 1) / 3 * 40, 60, 40));
			string[] ops = { "+", "-", "*", "/", "+/-" };
			// The five operations stack down the popup column 40 apart, so '+/-' takes the bottom
			// row at y=200.
			for (int i = 0; i < ops.Length; i++) cfgs.Add(Cfg(ops[i], 180, 40 + i * 40, 60, 40));
			Calculator c = m_builder.CreateCalculator(Layout(cfgs));
			c.Result = 0m; // EditSumScreen sets the sum before Init
			c.Init();
			return c;
		}

		// Keys: digits, '.' the decimal key, '<' backspace, '=' equals, "+-*/" and '~' (+/-) in the popup.
		private static void Press(Calculator c, string keys)
		{
			foreach (char k in keys)
			{
				int op = "+-*/~".IndexOf(k);
				// A digit character minus '0' is its button index, so '7' gives NumberButtons[7].
				// Index 10 is the decimal key, whatever separator it shows.
				IControl key = op >= 0 ? c.OperationSelect.Buttons[op]
					: k == '<' ? c.BackspaceButton
					: k == '=' ? c.EqualsButton
					: k == '.' ? c.NumberButtons[10]
					: (IControl)c.NumberButtons[k - '0'];
				Tap(c, key);
			}
		}

		[Theory]
		[InlineData("007", "7")]        // leading zeros do not pile up
		[InlineData("1.2.3", "1.23")]   // a second dot is ignored
		[InlineData("0=~5", "-5")]      // +/- on zero leaves "-0", which the next digit keeps negative
		public void DigitEntryBuildsTheSum(string keys, string shown)
		{
			Calculator c = Calc(".");
			Press(c, keys);
			Assert.Equal(shown, c.SumButton.Label);
			// Parsed with the invariant culture, which matches the '.' separator Calc was given
			// here.
			Assert.Equal(decimal.Parse(shown, CultureInfo.InvariantCulture), c.Result);
		}

		[Theory]
		[InlineData("125<", "12")]   // drops the last character
		[InlineData("1<", "0")]      // the last digit gives back "0"
		public void BackspaceRemovesTheLastCharacter(string keys, string shown)
		{
			Calculator c = Calc(".");
			Press(c, keys);
			Assert.Equal(shown, c.SumButton.Label);
		}

		/// <summary>
		/// Keys follow the popup flow the tests below expect: '=' after a number opens the popup,
		/// an operator closes it, and the next '=' evaluates. For example, "12=+3=" is 12, popup,
		/// plus, 3, equals, which shows 15.
		/// </summary>
		[Theory]
		[InlineData("12=+3=", "15")]
		[InlineData("12=-30=", "-18")]
		[InlineData("10=+0=", "10")]          // a zero operand is added like any other
		[InlineData("2.5=*0.05=", "0.12")]    // 0.125 rounded to CurrencyDecimalDigits, to even
		[InlineData("10=/3=", "3.33")]
		[InlineData("2=+3=*4=", "20")]        // '=' shows 5 and reopens the popup for the next operator
		[InlineData("10=+=~5=", "-105")]      // +/- drops the pending '+', so 5 is typed onto -10
		public void OperationsChosenFromThePopupWorkOnTheNextOperand(string keys, string shown)
		{
			Calculator c = Calc(".");
			Press(c, keys);
			Assert.Equal(shown, c.SumButton.Label);
		}

		[Fact]
		public void TheChosenOperatorWaitsOnTheEqualsKeyUntilADigit()
		{
			Calculator c = Calc(".");
			// After an operator the popup is expected hidden, with the operator standing on the
			// equals key until a digit starts the operand.
			Press(c, "12=+");
			Assert.False(c.OperationSelect.Visible);
			Assert.Equal("+", c.EqualsButton.Label);
			Assert.Equal("12", c.SumButton.Label);
			Press(c, "3");
			Assert.Equal("=", c.EqualsButton.Label);
			Assert.Equal("3", c.SumButton.Label);
		}

		[Fact]
		public void EqualsTogglesThePopupAndADigitClosesIt()
		{
			Calculator c = Calc(".");
			Press(c, "12=");
			Assert.True(c.OperationSelect.Visible);
			Press(c, "=");
			Assert.False(c.OperationSelect.Visible);
			Assert.Equal(12m, c.Result);
			// After the popup is reopened and closed unused, a digit is expected to extend 12
			// rather than start a new number, giving 123.
			Press(c, "=3");
			Assert.False(c.OperationSelect.Visible);
			Assert.False(c.EqualsButton.Selected);
			Assert.Equal("123", c.SumButton.Label);
		}

		[Fact]
		public void DividingByZeroShowsTheZeroAndKeepsTheDivisionPending()
		{
			Calculator c = Calc(".");
			Press(c, "10=/0=");
			Assert.Equal("0", c.SumButton.Label);
			// 10 and '/' are still there for the next divisor.
			Press(c, "5=");
			// 10 / 5 gives 2, so the zero divisor was replaced by the 5 rather than evaluated.
			Assert.Equal("2", c.SumButton.Label);
		}

		[Fact]
		public void TheDecimalKeyAndResultsFollowTheFormatsSeparator()
		{
			// With ',' as the separator, the '.' in Press still means NumberButtons[10], which is
			// expected to be labelled ','. So "1.5" is 1,5, and 1,5 + 1 shows 2,5 while Result
			// stays the decimal 2.5.
			Calculator c = Calc(",");
			Assert.Equal(",", c.NumberButtons[10].Label);
			Press(c, "1.5=+1=");
			Assert.Equal("2,5", c.SumButton.Label);
			Assert.Equal(2.5m, c.Result);
		}

		// ---- Keyboard ----
		[Fact]
		public void AKeyOnFullTextAddsNothingToTakeBackAndTheKeyThatFillsItStillCycles()
		{
			// A 30-high text row with backspace, then Keyboard.KEY_COUNT keys of 48x35 in rows of
			// five, and four service keys along the bottom at y=170.
			List<ControlConfig> cfgs = new List<ControlConfig> {
				Cfg("keyboard", 0, 0, 240, 200), Cfg("textbox", 0, 0, 180, 30), Cfg("backspace", 180, 0, 60, 30),
				Cfg("shift", 0, 170, 60, 30), Cfg("ctrl", 60, 170, 60, 30), Cfg("left", 120, 170, 60, 30), Cfg("right", 180, 170, 60, 30) };
			for (int i = 0; i < Keyboard.KEY_COUNT; i++) cfgs.Add(Cfg("k_" + i, i % 5 * 48, 30 + i / 5 * 35, 48, 35));
			// Every label handed to the builder is "abc", so any key taps out a, then b, then c.
			Keyboard kb = m_builder.CreateKeyboard(Layout(cfgs), Enumerable.Repeat("abc", 4 * Keyboard.KEY_COUNT).ToArray());
			kb.TextButton.Label = "xy";
			// The text starts full: two characters at a maximum of two.
			kb.MaxLength = 2;
			kb.Init();
			KeyButton key = kb.KeyButtons[0];
			// The finger slides off the key, as DrawingControl reports it to the pressed control.
			kb.OnMouseDown(At(key));
			key.OnMouseLeave(At(key));
			// Nothing was appended while the text was full, so there is nothing for backspace to
			// take back.
			Assert.Equal("xy", kb.TextButton.Label);
			kb.MaxLength = 3;
			Tap(kb, key);
			Tap(kb, key);
			// With room for one more character, two taps on the same key are expected to cycle 'a'
			// to 'b' in place, giving "xyb" rather than "xyab".
			Assert.Equal("xyb", kb.TextButton.Label);
		}

		// ---- DatePicker ----
		private DatePicker Picker(DateTimeFormatInfo format, DateTime date)
		{
			// The format is set before building because the column order follows it, as the
			// month-first test shows.
			DatePicker.SetFormat(format);
			// Four 60-wide columns, each an up arrow, a label and a down arrow in 30-high rows,
			// with the full date button at y=100.
			List<ControlConfig> cfgs = new List<ControlConfig> { Cfg("date_control", 0, 0, 240, 140), Cfg("date", 0, 100, 240, 40) };
			string[] columns = { "day", "month", "hour", "minute" };
			for (int i = 0; i < columns.Length; i++)
				cfgs.AddRange(new ControlConfig[] { Cfg(columns[i] + "_up", i * 60, 0, 60, 30), Cfg(columns[i], i * 60, 30, 60, 30), Cfg(columns[i] + "_down", i * 60, 60, 60, 30) });
			DatePicker p = m_builder.CreateDatePicker(Layout(cfgs));
			p.Date = date; // EditDateScreen sets the date after the builder's Init
			return p;
		}

		/// <summary>
		/// Reads the public arrow field named by the test data, for example "DayUp", off the
		/// picker.
		/// </summary>
		private static ScrollButton Arrow(DatePicker p, string field) => (ScrollButton)typeof(DatePicker).GetField(field).GetValue(p);

		/// <summary>
		/// Each from-date sits at a year end so that one step crosses it. For example, HourDown
		/// from 2024-01-01 00:00 gives 2023-12-31 23:00.
		/// </summary>
		[Theory]
		[InlineData("DayUp", "2023-12-31 23:59", "2024-01-01 23:59")]
		[InlineData("MonthUp", "2023-12-31 23:59", "2024-01-31 23:59")]
		[InlineData("HourDown", "2024-01-01 00:00", "2023-12-31 23:00")]
		[InlineData("MinuteUp", "2023-12-31 23:59", "2024-01-01 00:00")]
		public void ATapStepsOneUnitAcrossTheYearEndAndRelabels(string arrow, string from, string to)
		{
			DatePicker p = Picker(DayFirst(), DateTime.Parse(from, CultureInfo.InvariantCulture));
			Tap(p, Arrow(p, arrow));
			DateTime d = DateTime.Parse(to, CultureInfo.InvariantCulture);
			Assert.Equal(d, p.Date);
			Assert.Equal(d.Day.ToString(), p.DayLabel.Label);
			// The month label carries the year, joined by the format's date separator, so 1
			// January 2024 reads "1.2024".
			Assert.Equal(d.Month + "." + d.Year, p.MonthLabel.Label);
			Assert.Equal(d.Hour.ToString(), p.HourLabel.Label);
			Assert.Equal(d.Minute.ToString(), p.MinuteLabel.Label);
		}

		[Theory]
		// A press steps once, each of the first six ticks once more, then every tick takes a big
		// step: 7 small steps and 1 big one in all.
		[InlineData("DayUp", "2024-06-25 12:30")]
		[InlineData("MinuteUp", "2024-06-15 12:47")]
		public void HoldingAnArrowTakesBigStepsOfThreeOrTenMinutes(string arrow, string to)
		{
			DatePicker p = Picker(DayFirst(), new DateTime(2024, 6, 15, 12, 30, 0));
			// From 2024-06-15 12:30, DayUp takes 7 days and a big step of 3, reaching the 25th.
			// MinuteUp takes 7 minutes and a big step of 10, reaching 12:47.
			Hold(p, Arrow(p, arrow), 7);
			Assert.Equal(DateTime.Parse(to, CultureInfo.InvariantCulture), p.Date);
		}

		[Fact]
		public void AMonthStepClampsTheDayAndDoesNotRestoreIt()
		{
			DatePicker p = Picker(DayFirst(), new DateTime(2023, 1, 31, 8, 0, 0));
			Tap(p, p.MonthUp);
			// 31 January plus a month is clamped to 28 February, since 2023 is not a leap year.
			// The next step starts from the 28th, so March also gives the 28th.
			Assert.Equal(new DateTime(2023, 2, 28, 8, 0, 0), p.Date);
			Tap(p, p.MonthUp);
			Assert.Equal(new DateTime(2023, 3, 28, 8, 0, 0), p.Date);
		}

		[Fact]
		public void AMonthFirstFormatPutsTheMonthInTheFirstColumn()
		{
			// The invariant format puts the month first and uses '/', so the month label reads
			// "1/2024".
			DatePicker p = Picker(CultureInfo.InvariantCulture.DateTimeFormat, new DateTime(2024, 1, 1, 10, 30, 0));
			// The arrows and label configured as "day" now serve the month.
			Assert.Equal("day_up", p.MonthUp.ID);
			Assert.Equal("day", p.MonthLabel.ID);
			Assert.Equal("1/2024", p.MonthLabel.Label);
			Tap(p, p.MonthUp);
			Assert.Equal(new DateTime(2024, 2, 1, 10, 30, 0), p.Date);
			Assert.Equal("Thu, Feb 01, 2024 10:30", p.DateButton.Label);
		}

		// ---- DayOfWeekPicker ----
		/// <summary>Built as EditTransactionSchedule builds it, under a Monday-first format.</summary>
		private DayOfWeekPicker Week()
		{
			// The Monday-first format is set before the picker is built, since the test below
			// expects the first button to take the format's first day.
			DatePicker.SetFormat(DayFirst());
			List<ControlConfig> cfgs = new List<ControlConfig> { Cfg("DayOfWeek", 0, 0, 210, 30) };
			// Seven 30-wide buttons side by side fill the 210-wide picker.
			for (int i = 0; i < 7; i++) cfgs.Add(Cfg("d_" + i, i * 30, 0, 30, 30));
			ScreenConfig s = Layout(cfgs);
			// The picker comes from its own entry, and the day buttons are made from theirs and
			// assigned before Init.
			DayOfWeekPicker p = m_builder.CreateDayOfWeekPicker(s.GetControlConfig("DayOfWeek"));
			for (int i = 0; i < 7; i++) p.DayButtons[i] = m_builder.CreateFuncButton(s.GetControlConfig("d_" + i));
			p.Init();
			return p;
		}

		[Fact]
		public void TheButtonsStartAtTheFormatsFirstDay()
		{
			DayOfWeekPicker p = Week();
			Assert.Equal(DayOfWeek.Monday, p.DayButtons[0].Object);
			Assert.Equal(DayOfWeek.Sunday, p.DayButtons[6].Object);
			// With Monday first, Sunday is the last of the seven buttons, at index 6.
			Assert.Equal("Sun", p.DayButtons[6].Label);
		}

		[Fact]
		public void InOneDayModeATapMovesTheSelection()
		{
			DayOfWeekPicker p = Week();
			int clicks = 0;
			p.OnClick += delegate { clicks++; };
			// Result is set before the taps, which makes Monday the one chosen day.
			p.Result = new DayOfWeek[] { DayOfWeek.Monday };
			Tap(p, p.DayButtons[2]);
			Assert.Equal(new DayOfWeek[] { DayOfWeek.Wednesday }, p.Result);
			Tap(p, p.DayButtons[2]); // tapping the chosen day keeps it
			Assert.Equal(new DayOfWeek[] { DayOfWeek.Wednesday }, p.Result);
			// Both taps raise OnClick, including the one that keeps Wednesday, so clicks reaches
			// 2.
			Assert.Equal(2, clicks);
		}

		[Fact]
		public void InManyDaysModeATapTogglesButTheLastDayStays()
		{
			DayOfWeekPicker p = Week();
			p.Result = new DayOfWeek[] { DayOfWeek.Monday };
			// Switching to many days after Result was set leaves Monday chosen, as the next
			// assertion shows.
			p.OneDay = false;
			Tap(p, p.DayButtons[2]);
			Assert.Equal(new DayOfWeek[] { DayOfWeek.Monday, DayOfWeek.Wednesday }, p.Result);
			Tap(p, p.DayButtons[0]);
			Assert.Equal(new DayOfWeek[] { DayOfWeek.Wednesday }, p.Result);
			// Wednesday is the only day left, so tapping it again does not clear it.
			Tap(p, p.DayButtons[2]);
			Assert.Equal(new DayOfWeek[] { DayOfWeek.Wednesday }, p.Result);
		}

		[Fact]
		public void ResultComesInButtonOrder()
		{
			DayOfWeekPicker p = Week();
			p.Result = new DayOfWeek[] { DayOfWeek.Sunday, DayOfWeek.Monday };
			// Given Sunday then Monday, Result reads back Monday then Sunday, because the buttons
			// run from Monday. Sunday's button, index 6, is shown selected.
			Assert.Equal(new DayOfWeek[] { DayOfWeek.Monday, DayOfWeek.Sunday }, p.Result);
			Assert.True(p.DayButtons[6].Selected);
		}

		// ---- ScrollList ----
		private readonly List<LabelButton> m_rows = new List<LabelButton>();

		/// <summary>
		/// A 200-high list of 20-high rows with its scroll buttons in the service row, rows made
		/// as SelectPopup makes them; bound to items "i0".."i{count-1}" from the start.
		/// </summary>
		private ScrollList List(int count)
		{
			// Rows are 20 high in a 200-high list, and the up and down buttons share the bottom 20
			// pixels at y=180.
			ScreenConfig s = Layout(new ControlConfig[] { Cfg("list", 0, 0, 240, 200), Cfg("row", 0, 0, 240, 20), Cfg("up", 0, 180, 120, 20), Cfg("down", 120, 180, 120, 20) });
			ScrollList l = m_builder.CreateScrollList(s.GetControlConfig("list"));
			// The delegate runs once per row. Each row it makes is appended to m_rows, so the
			// tests can read the window straight off the rows in order.
			l.CreateControls(s.GetControlConfig("row"), delegate (ControlConfig c)
			{
				LabelButton b = m_builder.CreateFuncButton(c);
				b.Sticky = true; m_rows.Add(b); return b;
			});
			l.ScrollNegative = m_builder.CreateScrollButton(s.GetControlConfig("up"));
			l.ScrollPositive = m_builder.CreateScrollButton(s.GetControlConfig("down"));
			// The list is bound before Init(0), which starts the window at the first item.
			l.List = Items(count);
			l.Init(0);
			return l;
		}

		/// <summary>
		/// Items are the strings i0, i1 and so on, so each row's Object names its own index.
		/// </summary>
		private static ArrayList Items(int count) => new ArrayList(Enumerable.Range(0, count).Select(i => "i" + i).ToArray());

		/// <summary>
		/// The first and last row objects joined, for example "i0..i8" for the nine rows of a
		/// 100-item list at the start.
		/// </summary>
		private string Window() => m_rows[0].Object + ".." + m_rows[m_rows.Count - 1].Object;

		[Fact]
		public void CreateControlsFitsWholeRowsLessTheServiceRow()
		{
			ScrollList l = List(100);
			Assert.Equal(9, l.VisibleCount); // 200 / 20 - 1
			Assert.Equal(9, m_rows.Count);
			Assert.Equal("row8", m_rows[8].ID);
			// row8 is the ninth row, at 8 * 20 = 160.
			Assert.Equal(160, m_rows[8].Y);
		}

		[Fact]
		public void TheScrollButtonsMoveTheWindowBySmallChange()
		{
			ScrollList l = List(100);
			// One tap moves the window by one item, in either direction.
			Tap(l, l.ScrollPositive);
			Assert.Equal("i1..i9", Window());
			Tap(l, l.ScrollNegative);
			Assert.Equal("i0..i8", Window());
		}

		[Fact]
		public void BigChangeIsATwentiethOfTheListBetweenOneAndTen()
		{
			ScrollList l = List(100);
			// 100 / 20 gives 5. 15 items give less than one and are raised to 1. 400 / 20 gives
			// 20, which is capped at 10.
			Assert.Equal(5, l.BigChange);
			l.OnBigPositive(null);
			// One big step from the start moves the window's first item from i0 to i5.
			Assert.Equal("i5..i13", Window());
			l.List = Items(15);
			Assert.Equal(1, l.BigChange);
			l.List = Items(400);
			Assert.Equal(10, l.BigChange);
		}

		[Fact]
		public void TheWindowIsClampedAtBothEnds()
		{
			ScrollList l = List(100);
			l.Init(-6); // GeneralViewScreen can pass a negative start
			Assert.Equal("i0..i8", Window());
			// The last full window starts at 100 - 9 = 91. From 88, a big step of 5 would reach
			// 93, so the window stops at 91.
			l.Init(88);
			l.OnBigPositive(null);
			Assert.Equal("i91..i99", Window());
			// Holding the down arrow, small and big steps alike, leaves the window at the end.
			Hold(l, l.ScrollPositive, 7);
			Assert.Equal("i91..i99", Window());
		}

		[Fact]
		public void AShortListLeavesTheSpareRowsEmptyAndDead()
		{
			ScrollList l = List(5);
			// Five items fill rows 0 to 4. Rows 5 to 8 have no object and an empty label, and
			// tapping one leaves the selection null.
			Assert.Equal("i4", m_rows[4].Object);
			Assert.Null(m_rows[5].Object);
			Assert.Equal("", m_rows[8].Label);
			Tap(l, m_rows[6]);
			Assert.Null(l.SelectedObject);
		}

		[Fact]
		public void TappingARowSelectsItAndTappingItAgainIsASelectedClick()
		{
			ScrollList l = List(100);
			int changed = 0, selectedClicks = 0;
			l.OnSelectionChanged += delegate { changed++; };
			l.OnSelectedClick += delegate { selectedClicks++; };
			Tap(l, m_rows[3]);
			Assert.Equal("i3", l.SelectedObject);
			Assert.True(m_rows[3].Selected);
			Assert.Equal("i0..i8", Window()); // a row on screen does not scroll
			// The second tap on the selected row raises OnSelectedClick, not a second
			// OnSelectionChanged.
			Tap(l, m_rows[3]);
			Assert.Equal(1, changed);
			Assert.Equal(1, selectedClicks);
		}

		[Fact]
		public void SelectingAnObjectOffScreenMakesItTheFirstRowClampedAtTheEnd()
		{
			ScrollList l = List(100);
			// An off-screen object is scrolled to the first row unless that would pass the end.
			// i97 lies in the last window, i91..i99, at row 97 - 91 = 6.
			l.SelectedObject = "i50";
			Assert.Equal("i50..i58", Window());
			Assert.True(m_rows[0].Selected);
			l.SelectedObject = "i97";
			Assert.Equal("i91..i99", Window());
			Assert.True(m_rows[6].Selected);
			Assert.False(m_rows[0].Selected);
		}

		[Fact]
		public void SelectingAnObjectNotInTheListClearsTheSelection()
		{
			ScrollList l = List(100);
			l.SelectedObject = "i2";
			// An object that is not in the list clears both the selection and the old row's
			// highlight.
			l.SelectedObject = "elsewhere";
			Assert.Null(l.SelectedObject);
			Assert.False(m_rows[2].Selected);
		}
	}
}
