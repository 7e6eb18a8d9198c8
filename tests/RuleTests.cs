/*
 * The rules that the jobs rest on, with the times given: the booking's ticks, the display text and
 * the typed wait, the dry-run flag, and the real runner's result when shutdown.exe fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public sealed class RuleTests {
    private static readonly DateTime T0 = new DateTime(2026, 12, 16, 9, 0, 0);

    [Theory]
    [InlineData(59, false)]
    [InlineData(60, true)]
    [InlineData(24 * 3600, true)]
    [InlineData(24 * 3600 + 60, false)]
    public void DurationRunsFromOneMinuteToTwentyFourHours(int seconds, bool valid) {
        Assert.Equal(valid, ShutdownSchedule.IsValidDuration(TimeSpan.FromSeconds(seconds)));
    }

    [Theory]
    [InlineData(10, TickAction.ShowAlert)]
    [InlineData(5, TickAction.None)]
    public void WarningComesOnceAndOnlyWithMoreThanFiveMinutes(int minutes, TickAction atFiveLeft) {
        var s = new ShutdownSchedule();
        s.Start(T0, TimeSpan.FromMinutes(minutes));
        DateTime fiveLeft = s.Target.AddMinutes(-5);
        Assert.Equal(TickAction.None, s.Tick(fiveLeft.AddSeconds(-1)));
        Assert.Equal(atFiveLeft, s.Tick(fiveLeft));
        Assert.Equal(TickAction.None, s.Tick(fiveLeft.AddSeconds(1)));
    }

    [Theory]
    [InlineData(0, TickAction.Shutdown)]
    [InlineData(60, TickAction.Shutdown)]
    [InlineData(61, TickAction.ExpiredWhileAsleep)]
    public void TargetEndsBookingAndLateTickMeansMissed(int secondsLate, TickAction action) {
        var s = new ShutdownSchedule();
        s.Start(T0, TimeSpan.FromMinutes(1));
        Assert.Equal(action, s.Tick(s.Target.AddSeconds(secondsLate)));
        Assert.False(s.IsScheduled);
        Assert.Equal(T0.AddMinutes(1), s.Target);
        Assert.Equal(TickAction.None, s.Tick(s.Target.AddSeconds(secondsLate)));
    }

    [Fact]
    public void PostponeRearmsWarningAndCancelEndsBooking() {
        var s = new ShutdownSchedule();
        s.Postpone();
        Assert.False(s.IsScheduled);
        Assert.Equal(default(DateTime), s.Target);
        s.Start(T0, TimeSpan.FromMinutes(10));
        Assert.Equal(TickAction.ShowAlert, s.Tick(T0.AddMinutes(6)));
        s.Postpone();
        Assert.Equal(T0.AddMinutes(40), s.Target);
        Assert.True(s.AlertPending);
        Assert.Equal(TickAction.ShowAlert, s.Tick(T0.AddMinutes(36)));
        s.Cancel();
        Assert.False(s.IsScheduled);
        Assert.Equal(TickAction.None, s.Tick(T0.AddMinutes(40)));
    }

    [Theory]
    [InlineData("2026-12-16 10:00", "2026-12-16 09:00", "오전 10:00")]
    [InlineData("2026-12-17 00:05", "2026-12-16 23:50", "내일 오전 12:05")]
    [InlineData("2026-12-18 13:05", "2026-12-16 09:00", "12월 18일 오후 1:05")]
    [InlineData("2026-12-15 12:00", "2026-12-16 09:00", "12월 15일 오후 12:00")]
    public void ClockNamesDayAndTwelveHourTime(string target, string now, string text) {
        Assert.Equal(text, KoText.Clock(DateTime.Parse(target), DateTime.Parse(now)));
    }

    [Theory]
    [InlineData(-5, "00:00:00")]
    [InlineData(25 * 3600, "25:00:00")]
    public void CountdownClampsAndCountsHoursPastADay(int seconds, string text) {
        Assert.Equal(text, KoText.Countdown(TimeSpan.FromSeconds(seconds)));
    }

    [Theory]
    [InlineData(" 45 ", false, 45)]
    [InlineData("2", true, 120)]
    [InlineData(null, false, -1)]
    [InlineData("0", false, -1)]
    [InlineData("-5", false, -1)]
    [InlineData("1.5", true, -1)]
    [InlineData("99999999999", false, -1)]
    [InlineData("2147483647", true, -1)]
    public void TypedWaitParsesDigitsInMinutesOrHours(string text, bool hours, int minutes) {
        TimeSpan d;
        Assert.Equal(minutes > 0, KoText.TryParseDuration(text, hours, out d));
        if (minutes > 0) Assert.Equal(TimeSpan.FromMinutes(minutes), d);
    }

    [Theory]
    [InlineData(new[] { "--dry-run" }, true)]
    [InlineData(new[] { "x", "--DRY-RUN" }, true)]
    [InlineData(new[] { "--dry-run=1" }, false)]
    [InlineData(null, false)]
    public void DryRunFlagAnyCaseAnywhere(string[] args, bool dryRun) {
        Assert.Equal(dryRun, Program.IsDryRun(args));
    }

    [Fact]
    public void RealRunnerPassesArgumentsAndExitCodeOrMinusOne() {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        string path = Environment.GetEnvironmentVariable("PATH");
        try {
            Environment.SetEnvironmentVariable("PATH", dir);
            Assert.Equal(-1, new RealShutdownRunner().Run());
            string exe = Path.Combine(dir, "shutdown.exe");
            File.WriteAllText(exe, "#!/bin/sh\necho \"$*\" > \"$0.args\"\nexit 5\n");
            Process.Start("/bin/chmod", "+x " + exe).WaitForExit();
            Assert.Equal(5, new RealShutdownRunner().Run());
            Assert.Equal("/s /f /t 0\n", File.ReadAllText(exe + ".args"));
        } finally {
            Environment.SetEnvironmentVariable("PATH", path);
            Directory.Delete(dir, true);
        }
    }
}
