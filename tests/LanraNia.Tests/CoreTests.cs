/*
 * Tests the expense core through MainFileStorage, starting each test from a new main file. The
 * helpers create tags, rates and entries through Program and the storage callbacks, and the tests
 * check balances, rate conversion, schedule next dates, date windows and filter matches. xUnit
 * builds a new instance for every test, so the constructor and Dispose run around each one. The
 * constructor sets the static DayOfWeekSchedule.FirstDayOfWeek to Monday, and Dispose puts back
 * the value that the field initializer captured before that.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Threading;
using LanraNia.Expenses.Core;
using LanraNia.Expenses.Storage;
using Xunit;

namespace LanraNia.Tests
{
	/// <summary>
	/// The core rules the jobs rest on: sums and rates, schedules, date windows and filters. Each
	/// test starts from a new main file made by the program's own generator ($ home, €, £, ¥;
	/// one account "Cash" in $), and builds its data through MainFileStorage.
	/// </summary>
	public class CoreTests : IDisposable
	{
		/// <summary>
		/// Every helper goes through S. M is read from the static MainFileStorage.m_mainFile only
		/// after LoadNew has run, so it is the file that call loaded.
		/// </summary>
		private readonly MainFileStorage S;
		private readonly MainFile M;
		private readonly Currency Usd, Eur;
		private readonly ITag Cash, Food, Salary;
		private readonly DateTime Today = DateTime.Today;
		// The program sets the schedules' week start from the culture; these tests use Monday.
		private readonly DayOfWeek m_firstDay = DayOfWeekSchedule.FirstDayOfWeek;

		public CoreTests()
		{
			string folder;
			S = Program.LoadNew(false, out folder);
			M = MainFileStorage.m_mainFile;
			// Index 0 is used as the home currency and index 1 as the euro. This rests on the
			// generator's currency order.
			Usd = M.Currencies[0];
			Eur = M.Currencies[1];
			Cash = M.DefaultAccount;
			Food = NewTag(TagCategory.Expense, "Food");
			Salary = NewTag(TagCategory.Income, "Salary");
			// Field initializers run before the constructor body, so m_firstDay has already
			// captured the earlier value when this line changes it.
			DayOfWeekSchedule.FirstDayOfWeek = DayOfWeek.Monday;
		}

		/// <summary>
		/// FirstDayOfWeek is static and shared by every test, so it has to be restored even when a
		/// test has changed it again.
		/// </summary>
		public void Dispose() { DayOfWeekSchedule.FirstDayOfWeek = m_firstDay; }

		#region helpers

		/// <summary>
		/// This is passed wherever an OperationResult callback is expected, so a save that reports
		/// an error goes to Program.Ok.
		/// </summary>
		private static void Ok(string _error, object _obj) { Program.Ok(_error, _obj); }

		private ITag NewTag(TagCategory _category, string _name, Currency _currency = null)
		{
			return Program.NewTag(S, M.FindRoot(_category), _name, _currency);
		}

		private CurrencyRate NewRate(Currency _to, Currency _from, decimal _value, DateTime _start)
		{
			return Program.NewRate(S, _to, _from, _value, _start);
		}

		private TransactionEntry NewEntry(ITag _account, ITag _category, decimal _sum, DateTime _date, ITag _counterparty = null)
		{
			// te is set inside the CreateTransaction callback. The helper depends on that callback
			// running before the call returns; otherwise te would still be null on the next line.
			// The entry is not saved here: callers either Save it or use it unsaved, as the filter
			// tests do.
			TransactionEntry te = null;
			S.CreateTransaction((r, b) => te = r[0]);
			te.AccountTag = _account;
			// A new account keeps the entry's currency (the default account's); book in its own.
			te.TransactionCurrency = _account.Currency;
			te.IncomeExpenseTag = _category;
			// The counterparty is set only when one is given, so other entries keep the one the
			// new entry comes with.
			if (_counterparty != null) te.CounterpartyTag = _counterparty;
			te.Date = new TransactionDate(_date);
			te.Sum = _sum;
			return te;
		}

		private void Save(TransactionEntry _entry) { S.SaveTransaction(_entry, Ok); }

		private ApplyRateResult ApplyRates(TransactionEntry _entry)
		{
			ApplyRateResult result = null;
			// An error from the rate processor fails the test at once, and the ApplyRateResult is
			// handed back for the asserts.
			S.ApplyCurrencyRatesToTransaction(_entry, (e, te, rr) => { Assert.Null(e); result = rr; });
			return result;
		}

		private CurrencySum Accounts()
		{
			CurrencySum total = null;
			// Only the total is kept. The transfer test also calls this just for its effect,
			// before it reads the account balances.
			S.GetAccounts((a, t) => total = t);
			return total;
		}

		private ITag CashAt100EurosAt50()
		{
			// No rate is created here. Each caller decides whether the € account can be converted
			// into $.
			ITag euros = NewTag(TagCategory.Account, "Euros", Eur);
			Save(NewEntry(Cash, Salary, 100, Today.AddDays(-2)));
			Save(NewEntry(euros, Salary, 50, Today.AddDays(-2)));
			return euros;
		}

		private ITag Transfer { get { return M.FindRoot(TagCategory.Transfer); } }

		/// <summary>A -1 Food entry on Cash today, for the filters.</summary>
		private TransactionEntry Spent(decimal _sum = -1, ITag _account = null, ITag _payee = null)
		{
			// With no account given, the entry goes on Cash. Nothing is saved.
			return NewEntry(_account ?? Cash, Food, _sum, Today, _payee);
		}

		#endregion

		#region 1. sums in several currencies

		/// <summary>
		/// NewRate takes the target currency first, so this rate converts € into $. The total is
		/// 100 + 50 × 1.2 = 160, in the home currency.
		/// </summary>
		[Fact]
		public void Total_ConvertsAForeignAccountIntoTheHomeCurrencyWithItsRate()
		{
			ITag euros = CashAt100EurosAt50();
			NewRate(Usd, Eur, 1.2m, Today.AddDays(-5));
			CurrencySum total = Accounts();
			Assert.Equal(100, Cash.GetBalance().Sum);
			Assert.Equal(50, euros.GetBalance().Sum);
			Assert.Equal(Usd, total.Currency);
			Assert.Equal(160, total.Sum);
		}

		/// <summary>
		/// With no €→$ rate, the 50 in € is dropped from the total, which gives 100 and not 150.
		/// The account's own balance stays at 50.
		/// </summary>
		[Fact]
		public void Total_LeavesOutAForeignAccountWithoutARate()
		{
			ITag euros = CashAt100EurosAt50();
			Assert.Equal(100, Accounts().Sum);
			Assert.Equal(50, euros.GetBalance().Sum);
		}

		/// <summary>
		/// The beginning balance of 20, less the 5 spent, leaves 15 both in the total and on Cash.
		/// </summary>
		[Fact]
		public void Balances_StartFromTheBeginningBalance()
		{
			S.SetBeginningBalance(Cash, 20, Ok);
			Save(NewEntry(Cash, Food, -5, Today.AddDays(-1)));
			Assert.Equal(15, Accounts().Sum);
			Assert.Equal(15, Cash.GetBalance().Sum);
		}

		/// <summary>
		/// The −7 dated two days ahead is not counted, so the result is −5 and not −12.
		/// </summary>
		[Fact]
		public void Balances_LeaveOutEntriesDatedAfterNow()
		{
			Save(NewEntry(Cash, Food, -5, Today.AddDays(-1)));
			Save(NewEntry(Cash, Food, -7, Today.AddDays(2)));
			Assert.Equal(-5, Accounts().Sum);
			Assert.Equal(-5, Cash.GetBalance().Sum);
		}

		[Fact]
		public void FilteredTotal_CountsOnlyTheFiltersAccounts()
		{
			ITag savings = NewTag(TagCategory.Account, "Savings", Usd);
			Save(NewEntry(Cash, Transfer, -40, Today.AddDays(-1), savings));
			// AccountIDs holds tag IDs, not tags. The transfer is booked on Cash, which is not
			// listed.
			TransactionListFilter filter = new TransactionListFilter { AccountIDs = new ArrayList { savings.ID } };
			TransactionEntryCollection list = null;
			CurrencySum total = null;
			S.GetTransactions(filter, (r, t) => { list = r; total = t; });
			// The transfer matches through its counterparty; only Savings' +40 is in the total.
			Assert.Equal(1, list.Count);
			Assert.Equal(40, total.Sum);
		}

		/// <summary>
		/// The rates are added latest first, so their order in the list does not decide the match.
		/// 4 March takes the 1.1 rate from 1 March. 5 March takes 1.3, because a rate counts from
		/// its start date inclusive. 29 February is before both rates and gets null.
		/// </summary>
		[Fact]
		public void GetRate_TakesTheLatestRateStartedOnOrBeforeTheDate()
		{
			CurrencyRate later = NewRate(Usd, Eur, 1.3m, new DateTime(2024, 3, 5));
			CurrencyRate earlier = NewRate(Usd, Eur, 1.1m, new DateTime(2024, 3, 1));
			Assert.Same(earlier, M.Rates.GetRate(new DateTime(2024, 3, 4), Usd, Eur));
			Assert.Same(later, M.Rates.GetRate(new DateTime(2024, 3, 5), Usd, Eur));
			Assert.Null(M.Rates.GetRate(new DateTime(2024, 2, 29), Usd, Eur));
		}

		/// <summary>
		/// Only a $→€ rate exists. Asking for €→$ does not invert it, so the result is null.
		/// </summary>
		[Fact]
		public void GetRate_DoesNotMatchTheReversePair()
		{
			NewRate(Eur, Usd, 0.8m, new DateTime(2024, 3, 1));
			Assert.Null(M.Rates.GetRate(new DateTime(2024, 3, 4), Usd, Eur));
		}

		[Fact]
		public void Apply_MultipliesAndRoundsToTwoDigitsToEven()
		{
			// 100 × 1.2345 = 123.45 is already exact at two digits, so no rounding happens.
			Assert.Equal(123.45m, new CurrencyRate { RateValue = 1.2345m }.Apply(100));
			// 4.69 * 0.5 = 2.345, a midpoint, goes to the even 2.34.
			Assert.Equal(2.34m, new CurrencyRate { RateValue = 0.5m }.Apply(4.69m));
		}

		/// <summary>
		/// The sum is positive, so it is multiplied by the €→$ rate: 100 × 1.2 = 120 in the
		/// account's $. Sum stays in the transaction's €.
		/// </summary>
		[Fact]
		public void RateProcessor_PositiveSumUsesTheAccountFromTransactionRate()
		{
			CurrencyRate rate = NewRate(Usd, Eur, 1.2m, Today.AddDays(-5));
			TransactionEntry te = NewEntry(Cash, Salary, 100, Today.AddDays(-1));
			te.TransactionCurrency = Eur;
			ApplyRateResult result = ApplyRates(te);
			Assert.Equal(100, te.Sum);
			Assert.Equal(120, te.SumAccountCurrency);
			Assert.Equal(TagCategory.Account, result.ConvertedTag);
			Assert.Same(rate, result.AppliedRate);
		}

		/// <summary>
		/// Both directions are present, and the negative sum takes the $→€ rate of 0.8 as a
		/// divisor: −50 / 0.8 = −62.5. Using the other rate would give −50 × 1.2 = −60.
		/// </summary>
		[Fact]
		public void RateProcessor_NegativeSumDividesByTheTransactionFromAccountRate()
		{
			NewRate(Usd, Eur, 1.2m, Today.AddDays(-5));
			CurrencyRate reverse = NewRate(Eur, Usd, 0.8m, Today.AddDays(-5));
			TransactionEntry te = NewEntry(Cash, Food, -50, Today.AddDays(-1));
			te.TransactionCurrency = Eur;
			ApplyRateResult result = ApplyRates(te);
			Assert.Equal(-50, te.Sum);
			Assert.Equal(-62.5m, te.SumAccountCurrency);
			Assert.Same(reverse, result.AppliedRate);
		}

		/// <summary>
		/// Without a rate, AppliedRate is not null. It has value 0 and names $ as target and € as
		/// source, so callers can check RateValue instead of testing for null.
		/// </summary>
		[Fact]
		public void RateProcessor_WithoutARateLeavesTheAccountSumAtZeroAndGivesAnEmptyRate()
		{
			TransactionEntry te = NewEntry(Cash, Salary, 100, Today.AddDays(-1));
			te.TransactionCurrency = Eur;
			ApplyRateResult result = ApplyRates(te);
			Assert.Equal(100, te.Sum);
			Assert.Equal(0, te.SumAccountCurrency);
			Assert.Equal(0, result.AppliedRate.RateValue);
			Assert.Equal(Usd, result.AppliedRate.CurrencyTo);
			Assert.Equal(Eur, result.AppliedRate.CurrencyFrom);
		}

		/// <summary>
		/// For a transfer the counterparty side is the one converted. The entry moves into €, Sum
		/// becomes −100 × 0.9 = −90, and SumAccountCurrency keeps −100 in $. Once saved, Cash goes
		/// down by 100 and Euros goes up by 90, the negated Sum.
		/// </summary>
		[Fact]
		public void Transfer_ToAForeignAccountConvertsTheCounterpartySideAndMovesTheMoney()
		{
			ITag euros = NewTag(TagCategory.Account, "Euros", Eur);
			NewRate(Eur, Usd, 0.9m, Today.AddDays(-5));
			TransactionEntry te = NewEntry(Cash, Transfer, -100, Today.AddDays(-1), euros);
			ApplyRateResult result = ApplyRates(te);
			Assert.Equal(TagCategory.Counterparty, result.ConvertedTag);
			Assert.Equal(Eur, te.TransactionCurrency);
			Assert.Equal(-90, te.Sum);
			Assert.Equal(-100, te.SumAccountCurrency);
			Save(te);
			Accounts();
			Assert.Equal(-100, Cash.GetBalance().Sum);
			Assert.Equal(90, euros.GetBalance().Sum);
		}

		#endregion

		#region 2. schedules

		/// <summary>
		/// 30 January + 3 days crosses the month end to 2 February, and the time stays 10:30.
		/// </summary>
		[Fact]
		public void NDays_AddsNDaysAndKeepsTheTime()
		{
			Assert.Equal(new DateTime(2024, 2, 2, 10, 30, 0), new NDaysSchedule { N = 3 }.GetNextOccurence(new DateTime(2024, 1, 30, 10, 30, 0)));
		}

		[Fact]
		public void DayOfWeek_TakesTheNextScheduledDayLaterInTheSameWeek()
		{
			// Tuesday 5 March 2024 -> Thursday 7 March; N plays no part inside the week.
			Assert.Equal(new DateTime(2024, 3, 7, 8, 0, 0), new DayOfWeekSchedule("", new[] { DayOfWeek.Monday, DayOfWeek.Thursday }) { N = 2 }.GetNextOccurence(new DateTime(2024, 3, 5, 8, 0, 0)));
		}

		[Fact]
		public void DayOfWeek_WrapsToTheFirstDayNWeeksOnAndNeverTakesTheReferenceDay()
		{
			// Thursday 7 March 2024 -> Monday 18 March (the Monday of the week after next).
			Assert.Equal(new DateTime(2024, 3, 18), new DayOfWeekSchedule("", new[] { DayOfWeek.Monday, DayOfWeek.Thursday }) { N = 2 }.GetNextOccurence(new DateTime(2024, 3, 7)));
		}

		[Fact]
		public void DayOfWeek_WeekStartsOnFirstDayOfWeek()
		{
			// The scheduled days are Sunday and Wednesday, every second week.
			DayOfWeekSchedule s = new DayOfWeekSchedule("", new[] { DayOfWeek.Sunday, DayOfWeek.Wednesday }) { N = 2 };
			// Monday weeks: the Sunday after Thursday 7 March is in the same week.
			Assert.Equal(new DateTime(2024, 3, 10), s.GetNextOccurence(new DateTime(2024, 3, 7)));
			// Sunday weeks: it starts the next week, so N = 2 skips one week.
			DayOfWeekSchedule.FirstDayOfWeek = DayOfWeek.Sunday;
			// With Sunday weeks, the week of 7 March runs from 3 to 9 March and has no scheduled
			// day after Thursday. So the date wraps to Sunday 3 + 2 weeks = 17 March. Dispose
			// restores the week start.
			Assert.Equal(new DateTime(2024, 3, 17), s.GetNextOccurence(new DateTime(2024, 3, 7)));
		}

		/// <summary>
		/// Unlike NDaysSchedule, the time of day is dropped: 18:00 on 10 January gives midnight on
		/// 15 January.
		/// </summary>
		[Fact]
		public void DayOfMonth_TakesTheDayLaterThisMonthAtMidnight()
		{
			Assert.Equal(new DateTime(2024, 1, 15), new DayOfMonthSchedule("", 15).GetNextOccurence(new DateTime(2024, 1, 10, 18, 0, 0)));
		}

		/// <summary>
		/// A reference date that falls on the day itself does not count, so the result is a month
		/// later.
		/// </summary>
		[Fact]
		public void DayOfMonth_OnOrAfterTheDayTakesNextMonth()
		{
			Assert.Equal(new DateTime(2024, 2, 15), new DayOfMonthSchedule("", 15).GetNextOccurence(new DateTime(2024, 1, 15)));
		}

		/// <summary>
		/// 31 is stored as LAST_DAY. From 10 April that gives 30 April, the length of April.
		/// </summary>
		[Fact]
		public void DayOfMonth_DaysPast28MeanTheLastDayOfThisMonth()
		{
			DayOfMonthSchedule s = new DayOfMonthSchedule("", 31);
			Assert.Equal(DayOfMonthSchedule.LAST_DAY, s.DayNr);
			Assert.Equal(new DateTime(2024, 4, 30), s.GetNextOccurence(new DateTime(2024, 4, 10)));
		}

		/// <summary>
		/// 31 January 2023 is already the last day, so the result is the end of February, which is
		/// the 28th in 2023.
		/// </summary>
		[Fact]
		public void DayOfMonth_LastDayAfterAMonthEndIsTheNextMonthsLength()
		{
			Assert.Equal(new DateTime(2023, 2, 28), new DayOfMonthSchedule("", DayOfMonthSchedule.LAST_DAY).GetNextOccurence(new DateTime(2023, 1, 31)));
		}

		[Fact]
		public void WeekOfMonth_TakesTheNthWeekdayOfThisMonth()
		{
			// March 2024 starts on a Friday: Tuesdays are 5, 12, ...
			Assert.Equal(new DateTime(2024, 3, 12), new WeekOfMonthSchedule("", 2, DayOfWeek.Tuesday).GetNextOccurence(new DateTime(2024, 3, 1)));
		}

		/// <summary>
		/// On 12 March, the second Tuesday itself, the next occurrence is the second Tuesday of
		/// April. The 10:00 time of the reference is dropped.
		/// </summary>
		[Fact]
		public void WeekOfMonth_OnTheOccurrenceDayTakesNextMonth()
		{
			// April 2024 starts on a Monday: Tuesdays are 2, 9, ...
			Assert.Equal(new DateTime(2024, 4, 9), new WeekOfMonthSchedule("", 2, DayOfWeek.Tuesday).GetNextOccurence(new DateTime(2024, 3, 12, 10, 0, 0)));
		}

		[Fact]
		public void WeekOfMonth_LastWeekIsTheMonthsLastSuchWeekday()
		{
			// February 2023 has four Mondays (6..27); March 2024 has five Fridays (1..29).
			Assert.Equal(new DateTime(2023, 2, 27), new WeekOfMonthSchedule("", WeekOfMonthSchedule.LAST_WEEK, DayOfWeek.Monday).GetNextOccurence(new DateTime(2023, 2, 1)));
			// The reference is 2 March, after the first Friday, and the result is still the last
			// Friday of that month.
			Assert.Equal(new DateTime(2024, 3, 29), new WeekOfMonthSchedule("", WeekOfMonthSchedule.LAST_WEEK, DayOfWeek.Friday).GetNextOccurence(new DateTime(2024, 3, 2)));
		}

		/// <summary>
		/// The template is dated 20 days ago and repeats every 7 days. Saving it books the
		/// occurrences at −20, −13 and −6 as new entries with new IDs and no schedule, and moves
		/// the template to +1. Calling InsertScheduledTransactions again books nothing. The
		/// template dated tomorrow is left out of balances, so Cash totals 3 × −10 = −30.
		/// </summary>
		[Fact]
		public void SavingAScheduledEntryBooksEachMissedOccurrenceOnceAndMovesTheTemplateAhead()
		{
			TransactionEntry template = NewEntry(Cash, NewTag(TagCategory.Expense, "Rent"), -10, Today.AddDays(-20));
			template.Schedule = new NDaysSchedule { N = 7 };
			Save(template);
			Assert.Equal(Today.AddDays(1), template.Date.Date);
			Assert.True(M.ScheduledTransactions.Contains(template));
			Assert.Equal(4, M.TransactionEntries.Count);
			for (int i = 0; i < 3; i++)
			{
				TransactionEntry booked = M.TransactionEntries[i];
				Assert.Equal(Today.AddDays(-20 + 7 * i), booked.Date.Date);
				Assert.Null(booked.Schedule);
				Assert.NotEqual(template.ID, booked.ID);
			}
			Assert.Same(template, M.TransactionEntries[3]);
			TransactionEntryCollection again = null;
			S.InsertScheduledTransactions((r, b) => again = r);
			Assert.Equal(0, again.Count);
			Assert.Equal(-30, Accounts().Sum);
		}

		#endregion

		#region 3. date windows

		private static DateTime[] Dates(IDateWindow _window, DateTime _ref)
		{
			DateTime start, end;
			// start and end go into one array so that each test can compare both ends in a single
			// Assert.
			_window.GetDates(_ref, out start, out end);
			return new[] { start, end };
		}

		[Fact]
		public void Daily_IsTheDay()
		{
			// Both ends are midnight of the same day, and the 15:30 of the reference is dropped.
			Assert.Equal(new[] { new DateTime(2024, 3, 10), new DateTime(2024, 3, 10) }, Dates(new DailyWindow(), new DateTime(2024, 3, 10, 15, 30, 0)));
		}

		[Fact]
		public void Weekly_IsTheWeekFromTheCulturesFirstDay()
		{
			CultureInfo old = Thread.CurrentThread.CurrentCulture;
			try
			{
				// InvariantCulture is read-only, so the test changes a writable clone and puts the
				// thread's culture back in finally.
				CultureInfo c = (CultureInfo)CultureInfo.InvariantCulture.Clone();
				c.DateTimeFormat.FirstDayOfWeek = DayOfWeek.Monday;
				Thread.CurrentThread.CurrentCulture = c;
				// Sunday 10 March 2024 ends a Monday week...
				Assert.Equal(new[] { new DateTime(2024, 3, 4), new DateTime(2024, 3, 10) }, Dates(new WeeklyWindow(), new DateTime(2024, 3, 10, 12, 0, 0)));
				// ...and starts a Sunday week.
				c.DateTimeFormat.FirstDayOfWeek = DayOfWeek.Sunday;
				// c is still the thread's current culture, so changing its FirstDayOfWeek takes
				// effect without setting the culture again.
				Assert.Equal(new[] { new DateTime(2024, 3, 10), new DateTime(2024, 3, 16) }, Dates(new WeeklyWindow(), new DateTime(2024, 3, 10, 12, 0, 0)));
			}
			finally { Thread.CurrentThread.CurrentCulture = old; }
		}

		[Fact]
		public void Monthly_ByDefaultIsTheCalendarMonth()
		{
			// A new MonthlyWindow covers the calendar month. February 2024 is a leap month, so it
			// ends on the 29th.
			Assert.Equal(new[] { new DateTime(2024, 2, 1), new DateTime(2024, 2, 29) }, Dates(new MonthlyWindow(), new DateTime(2024, 2, 15, 9, 0, 0)));
		}

		[Fact]
		public void Monthly_BeforeStartDayRunsFromLastMonthsStartDay()
		{
			// 10 January comes before StartDay 25, so the window runs from 25 December to 24
			// January, ending the day before the next start.
			Assert.Equal(new[] { new DateTime(2023, 12, 25), new DateTime(2024, 1, 24) }, Dates(new MonthlyWindow { StartDay = 25 }, new DateTime(2024, 1, 10)));
		}

		[Fact]
		public void NextRefDate_StepsOneWindowEitherWay()
		{
			DateTime d = new DateTime(2024, 1, 31);
			Assert.Equal(new DateTime(2024, 2, 1), new DailyWindow().NextRefDate(d, Sign.Plus));
			Assert.Equal(new DateTime(2024, 1, 30), new DailyWindow().NextRefDate(d, Sign.Minus));
			// A weekly step is 7 days either way: 31 January gives 7 February going forward and 24
			// January going back.
			Assert.Equal(new DateTime(2024, 2, 7), new WeeklyWindow().NextRefDate(d, Sign.Plus));
			Assert.Equal(new DateTime(2024, 1, 24), new WeeklyWindow().NextRefDate(d, Sign.Minus));
			// A month on from the 31st is clamped to February's length.
			Assert.Equal(new DateTime(2024, 2, 29), new MonthlyWindow().NextRefDate(d, Sign.Plus));
			Assert.Equal(new DateTime(2023, 12, 31), new MonthlyWindow().NextRefDate(d, Sign.Minus));
		}

		[Fact]
		public void Budget_SetDatesTakesItsPeriodsWindow()
		{
			// A new Budget's default period gives the calendar month: 10 February 2024 maps to
			// 1–29 February.
			Budget b = new Budget();
			b.SetDates(new DateTime(2024, 2, 10, 9, 0, 0));
			Assert.Equal(new DateTime(2024, 2, 1), b.StartDate);
			Assert.Equal(new DateTime(2024, 2, 29), b.EndDate);
		}

		[Fact]
		public void Budget_WithoutScheduledTransactionsEndsNoLaterThanNow()
		{
			// Without scheduled entries, the end is set to the current time even though the start,
			// tomorrow, is later. The test brackets the end with times read before and after the
			// call.
			Budget b = new Budget { Period = new DailyWindow(), IncludesScheduledTrans = false };
			DateTime before = DateTime.Now;
			b.SetDates(Today.AddDays(1));
			Assert.Equal(Today.AddDays(1), b.StartDate);
			Assert.InRange(b.EndDate, before, DateTime.Now);
		}

		[Fact]
		public void Budget_WithoutAPeriodKeepsItsDates()
		{
			// With no Period, SetDates leaves both stored dates as they were.
			Budget b = new Budget { Period = null, StartDate = new DateTime(2024, 1, 1), EndDate = new DateTime(2024, 1, 5) };
			b.SetDates(new DateTime(2024, 6, 1));
			Assert.Equal(new DateTime(2024, 1, 1), b.StartDate);
			Assert.Equal(new DateTime(2024, 1, 5), b.EndDate);
		}

		[Fact]
		public void Budgets_SumTheMatchingEntriesOfTheCurrentPeriod()
		{
			// The −20 from two months ago falls outside this month, and Fuel's −10 is not in
			// ExpenseIDs. Only the −30 on Food counts, and it is shown in $, the home currency.
			Save(NewEntry(Cash, Food, -20, Today.AddMonths(-2)));
			Save(Spent(-30));
			Save(NewEntry(Cash, NewTag(TagCategory.Expense, "Fuel"), -10, Today));
			S.SaveBudget(new Budget { ExpenseIDs = new ArrayList { Food.ID } }, Ok);
			ArrayList budgets = null;
			S.GetBudgets(r => budgets = r);
			Assert.Equal(-30, ((Budget)budgets[0]).ActualBalance.Sum);
			Assert.Equal(Usd, ((Budget)budgets[0]).ActualBalance.Currency);
		}

		#endregion

		#region 4. filters

		/// <summary>
		/// Each test instance gets a new filter. Its ID lists start out non-null, since the tests
		/// call Add on them directly.
		/// </summary>
		private readonly TransactionListFilter F = new TransactionListFilter();

		[Fact]
		public void Filter_DatesIncludeBothEnds()
		{
			// Both bounds are midnight. An entry at midnight on the 10th is inside, and one on the
			// 11th is outside. The entries are never saved, because IsInFilter works on them
			// directly.
			F.StartDate = new DateTime(2024, 3, 1); F.EndDate = new DateTime(2024, 3, 10);
			Assert.True(F.IsInFilter(NewEntry(Cash, Food, -1, new DateTime(2024, 3, 1))));
			Assert.True(F.IsInFilter(NewEntry(Cash, Food, -1, new DateTime(2024, 3, 10))));
			Assert.False(F.IsInFilter(NewEntry(Cash, Food, -1, new DateTime(2024, 2, 29))));
			Assert.False(F.IsInFilter(NewEntry(Cash, Food, -1, new DateTime(2024, 3, 11))));
		}

		[Fact]
		public void Filter_AccountsMatchTheEntrysAccount()
		{
			F.AccountIDs.Add(Cash.ID);
			Assert.True(F.IsInFilter(Spent()));
			Assert.False(F.IsInFilter(Spent(-1, NewTag(TagCategory.Account, "Savings", Usd))));
		}

		[Fact]
		public void Filter_AccountsMatchEitherSideOfATransfer()
		{
			// Listing Cash lets a transfer match whether Cash is the account or the counterparty.
			// A transfer between two unlisted accounts does not match.
			ITag savings = NewTag(TagCategory.Account, "Savings", Usd), other = NewTag(TagCategory.Account, "Other", Usd);
			F.AccountIDs.Add(Cash.ID);
			Assert.True(F.IsInFilter(NewEntry(savings, Transfer, -1, Today, Cash)));
			Assert.True(F.IsInFilter(NewEntry(Cash, Transfer, -1, Today, savings)));
			Assert.False(F.IsInFilter(NewEntry(savings, Transfer, -1, Today, other)));
		}

		[Fact]
		public void Filter_ExpenseIDsMatchTheCategory()
		{
			F.ExpenseIDs.Add(Food.ID);
			Assert.True(F.IsInFilter(Spent()));
			Assert.False(F.IsInFilter(NewEntry(Cash, NewTag(TagCategory.Expense, "Fuel"), -1, Today)));
		}

		[Fact]
		public void Filter_WithoutExpenseIDsTheShortcutKeepsOneCategory()
		{
			// With ExpenseIDs empty, the shortcut keeps only entries whose category is under
			// Income. Food is an expense, so it is refused.
			F.ExpensesFilterShortcut(TagCategory.Income);
			Assert.True(F.IsInFilter(NewEntry(Cash, Salary, 1, Today)));
			Assert.False(F.IsInFilter(Spent()));
		}

		[Fact]
		public void Filter_CounterpartIDsMatchThePayee()
		{
			ITag shop = NewTag(TagCategory.Counterparty, "Shop");
			// CounterpartIDs is checked against the entry's CounterpartyTag.
			F.CounterpartIDs.Add(shop.ID);
			Assert.True(F.IsInFilter(Spent(-1, null, shop)));
			Assert.False(F.IsInFilter(Spent(-1, null, NewTag(TagCategory.Counterparty, "Bar"))));
		}

		/// <summary>Entries tagged {Work, Trip}, {Work} and none; the filter lists Trip.</summary>
		private TransactionEntry[] CustomTagged()
		{
			// Only Trip goes into CustomIDs. Work is there to show that extra tags neither help
			// nor hurt a match.
			ITag trip = NewTag(TagCategory.Custom, "Trip"), work = NewTag(TagCategory.Custom, "Work");
			F.CustomIDs.Add(trip.ID);
			TransactionEntry[] e = { Spent(), Spent(), Spent() };
			e[0].AddCustomTag(work);
			e[0].AddCustomTag(trip);
			e[1].AddCustomTag(work);
			return e;
		}

		[Fact]
		public void Filter_CustomTagsHasNeedsAListedTag()
		{
			TransactionEntry[] e = CustomTagged();
			F.CustomTagsClause = true;
			// With the clause set to true, only the first entry, which has Trip, passes.
			Assert.Equal(new[] { true, false, false }, Array.ConvertAll(e, F.IsInFilter));
		}

		[Fact]
		public void Filter_CustomTagsNotRefusesAnyListedTag()
		{
			TransactionEntry[] e = CustomTagged();
			F.CustomTagsClause = false;
			// With the clause set to false, any entry with Trip is refused. Work alone and no tags
			// both pass.
			Assert.Equal(new[] { false, true, true }, Array.ConvertAll(e, F.IsInFilter));
		}

		[Fact]
		public void Filter_NotesMatchTextIgnoringCase()
		{
			F.NotesContains = "Lunch";
			TransactionEntry lunch = Spent(), dinner = Spent();
			// "Lunch" is found inside "Team LUNCH with Ann" whatever the case. "dinner" does not
			// contain it.
			lunch.Notes = "Team LUNCH with Ann";
			dinner.Notes = "dinner";
			Assert.True(F.IsInFilter(lunch));
			Assert.False(F.IsInFilter(dinner));
		}

		[Fact]
		public void Filter_SumAboveComparesTheAbsoluteAmount()
		{
			F.SumAbove = 50;
			// The comparison is on the absolute amount and includes the bound: 80 and 50 pass, 20
			// does not.
			Assert.Equal(new[] { true, true, false }, Array.ConvertAll(new[] { Spent(-80), Spent(-50), Spent(-20) }, F.IsInFilter));
		}

		[Fact]
		public void Filter_SumBelowComparesTheAbsoluteAmount()
		{
			F.SumBelow = 50;
			// The bound is included here as well: 20 and 50 pass, 80 does not.
			Assert.Equal(new[] { true, true, false }, Array.ConvertAll(new[] { Spent(-20), Spent(-50), Spent(-80) }, F.IsInFilter));
		}

		[Fact]
		public void Filter_CurrencyIDsMatchTheTransactionCurrency()
		{
			// The check uses the entry's TransactionCurrency. A default entry is in $, so it is
			// refused.
			F.CurrencyIDs.Add(Eur.ID);
			TransactionEntry euros = Spent();
			euros.TransactionCurrency = Eur;
			Assert.True(F.IsInFilter(euros));
			Assert.False(F.IsInFilter(Spent()));
		}

		#endregion
	}
}
