/*
 * Checks the report generator's rules in-process: how a templated date is parsed, when an engine
 * first runs and how long it then waits, and how a failing TM expression surfaces. ProbeEngine
 * derives from ExcelEngine only to call its protected CalcTimeout. Engine builds one over an empty
 * workbook in a temporary folder that the instance owns and Dispose deletes. xUnit makes a new
 * instance per test, so each test has its own folder. WithTmService starts a TmService for the
 * test that reaches the server and stops it afterwards.
 */
using Xunit;
using Belbeno.Oik.ReportGenerator;
using Belbeno.Oik.ReportGenerator.Engines;
using Belbeno.Oik.ReportGenerator.Util;
using Microsoft.Extensions.Hosting.Internal;
using Microsoft.Extensions.Logging.Abstractions;
using static Belbeno.Oik.Tests.ReportTemplates;

namespace Belbeno.Oik.Tests;

/// <summary>
/// The report generator's rules: templated dates, the schedule of a period, the error of a TM expression.
/// </summary>
[Collection("TmServer")]
public class ReportRulesTests(TmServerFixture server) : IDisposable
{
    /// <summary>
    /// Period and shift are in minutes: a period of 15 gives a later timeout of 900000 ms, and a
    /// shift of 450 gives a run at 07:30.
    /// </summary>
    private sealed class ProbeEngine(TmService tmService, string templatePath, int period = 1440, int shift = 0)
        : ExcelEngine(tmService, templatePath, period, shift)
    {
        public int NextTimeout() => CalcTimeout();
    }

    private readonly string _dir = Directory.CreateTempSubdirectory("report-rules-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// An engine for a template in the test's folder; a TM service only where the engine reaches the server.
    /// </summary>
    private ProbeEngine Engine(string name, int period = 1440, int shift = 0, TmService tmService = null)
    {
        // The workbook is written only when missing, so a second engine for the same name reuses
        // it.
        var path = Path.Combine(_dir, name + ".xlsx");
        if (!File.Exists(path))
            Write(path, []);
        // The schedule tests pass no TM service; only the expression test gives one.
        return new ProbeEngine(tmService, path, period, shift);
    }

    /// <summary>
    /// The generator's TM service, started as its host starts it, for the body.
    /// </summary>
    private static async Task WithTmService(Func<TmService, Task> body)
    {
        // Built with its own ApplicationLifetime and a null logger, as no host is running here.
        var tmService = new TmService(new ApplicationLifetime(NullLogger<ApplicationLifetime>.Instance));
        await tmService.StartAsync(CancellationToken.None);
        try
        {
            await body(tmService);
        }
        finally
        {
            // In finally, so a failing body still stops the service.
            await tmService.StopAsync(CancellationToken.None);
        }
    }

    /// <summary>
    /// Drops seconds and fractions: 12:34:56.7 becomes 12:34:00.
    /// </summary>
    private static DateTime Minute(DateTime t) => new(t.Year, t.Month, t.Day, t.Hour, t.Minute, 0);

    /// <summary>
    /// The templated date against the rule applied to the time before and after the parse (a minute may turn).
    /// </summary>
    private static void AssertRelative(string text, Func<DateTime, DateTime> rule)
    {
        var before = DateTime.Now;
        Assert.True(DateUtil.TryParseTemplatedDateTime(text, out var parsed));
        var after = DateTime.Now;
        // Either minute passes: the rule applied at 12:59:59.9 gives 12:59 and at 13:00:00.1 gives
        // 13:00, and the parse may fall on either side.
        Assert.Contains(parsed, new[] { Minute(rule(before)), Minute(rule(after)) });
    }

    [Theory]
    [InlineData("25.09.2022 15:01", 2022, 9, 25, 15, 1)]
    [InlineData("25.09.2022 8:3", 2022, 9, 25, 8, 3)]
    public void DateUtil_AFullDate_IsTakenAsWritten(string text, int year, int month, int day, int hour, int minute)
    {
        // Single-digit hour and minute are accepted, so 8:3 reads as 08:03.
        Assert.True(DateUtil.TryParseTemplatedDateTime(text, out var parsed));
        Assert.Equal(new DateTime(year, month, day, hour, minute, 0), parsed);
    }

    [Fact]
    public void DateUtil_TFields_CountBackFromNow()
    {
        // A T takes that field from now and -n subtracts n in that unit. Traced at 14:37 on 15
        // March: T-2:00 gives 12:00, T-1.T.T 08:30 gives 08:30 on 14 March, 01.T-1.T 00:00 gives 1
        // February at midnight. At 01:10, T-2:00 must give 23:00 of the day before.
        AssertRelative("T.T.T T:T", t => t);
        AssertRelative("T.T.T T:T-15", t => t.AddMinutes(-15));
        AssertRelative("T.T.T T-2:00", t => t.AddHours(-2).AddMinutes(-t.Minute));
        AssertRelative("T-1.T.T 08:30", t => t.AddDays(-1).Date.AddHours(8).AddMinutes(30));
        AssertRelative("01.T-1.T 00:00", t => new DateTime(t.Year, t.Month, 1).AddMonths(-1));
        AssertRelative("T.T.T-1 T:T", t => t.AddYears(-1));
    }

    [Theory]
    [InlineData("")]
    [InlineData("25.09.2022")]
    [InlineData("1-2.09.2022 15:01")]
    public void DateUtil_WhatIsNoDate_IsRefused(string text)
    {
        // A date without a time and a minus after a number instead of a T are refused.
        Assert.False(DateUtil.TryParseTemplatedDateTime(text, out _));
    }

    /// <summary>
    /// The first wait ends on the next aligned moment (rounded to the second), every later one lasts the period.
    /// </summary>
    private static DateTime FirstRun(ProbeEngine engine, out int nextTimeout)
    {
        // The two calls stay in this order: the first gives the wait to the aligned moment, the
        // second the period. Reading the clock after the call makes the moment a few ms late,
        // which the rounding below absorbs.
        var timeout = engine.NextTimeout();
        var at = DateTime.Now.AddMilliseconds(timeout);
        nextTimeout = engine.NextTimeout();
        // Adding half a second of ticks before the integer division rounds to the nearest second:
        // 12:14:59.7 becomes 12:15:00.
        return new DateTime((at.Ticks + TimeSpan.TicksPerSecond / 2) / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond);
    }

    [Fact]
    public void Schedule_MinutePeriods_RunOnTheirMarksOfTheHour()
    {
        var at = FirstRun(Engine("Quarter_15m", 15), out var next);
        Assert.Equal(0, at.Second);
        Assert.Equal(0, at.Minute % 15);
        // The lower bound of -1 s leaves room for the rounding.
        Assert.InRange(at - DateTime.Now, TimeSpan.FromSeconds(-1), TimeSpan.FromMinutes(15));
        Assert.Equal(15 * 60 * 1000, next);
    }

    [Fact]
    public void Schedule_HourPeriods_StartOnTheNextFullHour()
    {
        var at = FirstRun(Engine("Load_2h", 120), out var next);
        Assert.Equal((0, 0), (at.Minute, at.Second));
        // A two-hour period waits at most one hour, so at 13:20 the first run is 14:00, the next
        // full hour.
        Assert.InRange(at - DateTime.Now, TimeSpan.FromSeconds(-1), TimeSpan.FromHours(1));
        Assert.Equal(120 * 60 * 1000, next);
    }

    [Fact]
    public void Schedule_AShiftedDay_RunsAtItsTimeOfDay()
    {
        var at = FirstRun(Engine("Shift_07-30", 1440, 7 * 60 + 30), out var next);
        // A shift of 450 minutes puts the run at 07:30, within the next day.
        Assert.Equal(new TimeSpan(7, 30, 0), at.TimeOfDay);
        Assert.InRange(at - DateTime.Now, TimeSpan.FromSeconds(-1), TimeSpan.FromDays(1));
        Assert.Equal(1440 * 60 * 1000, next);
    }

    [Fact]
    public async Task Expression_OfAMissingObject_IsTheServersErrorText()
    {
        await WithTmService(async tmService =>
        {
            // Object 9:9:9 is absent on the server; ThrowsAnyAsync accepts any exception type, and
            // the check rests on the server's text in the message.
            var error = await Assert.ThrowsAnyAsync<Exception>(() => Engine("Expressions_1d", tmService: tmService).GetExpressionResult("#TT9:9:9 + 1"));
            Assert.Contains("Нет объекта", error.Message);
        });
    }
}
