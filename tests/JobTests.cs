/*
 * One test a job of the program, driven through MainForm as Program starts it, under Xvfb. Modal
 * dialogs are answered from a timer that finds them in Application.OpenForms. Where a job waits
 * for the clock, the test moves the form's own schedule so that its timer reaches the point soon.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class JobTests {
    private sealed class Recorder : IShutdownRunner {
        public int Code, Calls;
        public int Run() { Calls++; return Code; }
    }

    private static MainForm Open(IShutdownRunner runner, bool dryRun = true) {
        var form = new MainForm(runner, dryRun);
        form.Show();
        Application.DoEvents();
        return form;
    }

    private static T Get<T>(MainForm form, string name) {
        return (T)typeof(MainForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    private static Control Find(Control root, string text) {
        foreach (Control c in root.Controls) {
            if (c.Text == text) return c;
            Control inner = Find(c, text);
            if (inner != null) return inner;
        }
        return null;
    }

    private static void Click(Control root, string text) {
        ((Button)Find(root, text)).PerformClick();
        Application.DoEvents();
    }

    private static void Until(Func<bool> done, int ms = 5000) {
        var sw = Stopwatch.StartNew();
        while (!done()) {
            Assert.True(sw.ElapsedMilliseconds < ms, "timed out");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    private static Form Other(MainForm form) {
        // The program's dialogs all carry its name; Mono's balloon tip is a form too.
        return Application.OpenForms.Cast<Form>().FirstOrDefault(
            f => f != form && f.Visible && f.Text.StartsWith("PC 끄기 예약"));
    }

    /// <summary>Runs answer on the first other form that shows up, from inside its modal loop.</summary>
    private static void WhenShown(MainForm form, Action<Form> answer) {
        var t = new System.Windows.Forms.Timer { Interval = 50 };
        t.Tick += delegate {
            Form f = Other(form);
            if (f == null) return;
            t.Dispose();
            answer(f);
        };
        // One still waiting when the test ends must not answer the next test's dialog.
        form.Disposed += delegate { t.Dispose(); };
        t.Start();
    }

    private static void Book(MainForm form) {
        WhenShown(form, f => Click(f, "예약하기"));
        Click(form, "예약하기");
    }

    /// <summary>Opens the window and books the preselected hour through the confirm dialog.</summary>
    private static MainForm Booked(IShutdownRunner runner) {
        MainForm form = Open(runner);
        Book(form);
        return form;
    }

    [Fact]
    public void StartShowsInputPanelWithOneHourAndTitle() {
        using (MainForm real = Open(new Recorder(), false))
        using (MainForm dry = Open(new Recorder())) {
            Assert.Equal("PC 끄기 예약", real.Text);
            Assert.Equal("PC 끄기 예약 (시험 모드)", dry.Text);
            Assert.True(Get<Panel>(dry, "idle").Visible);
            Assert.True(((RoundButton)Find(dry, "1시간")).Selected);
            Assert.True(((RoundButton)Find(dry, "시간")).Selected);
            Assert.Equal(KoText.Clock(DateTime.Now.AddHours(1), DateTime.Now), Get<Label>(dry, "previewValue").Text);
        }
    }

    [Fact]
    public void QuickPickFillsFieldUnitAndPreview() {
        using (MainForm form = Open(new Recorder())) {
            Click(form, "30분");
            Assert.Equal("30", Get<TextBox>(form, "amount").Text);
            Assert.True(((RoundButton)Find(form, "분")).Selected);
            Assert.True(((RoundButton)Find(form, "30분")).Selected);
            Assert.False(((RoundButton)Find(form, "1시간")).Selected);
            Assert.Equal(KoText.Clock(DateTime.Now.AddMinutes(30), DateTime.Now), Get<Label>(form, "previewValue").Text);
        }
    }

    [Theory]
    [InlineData("90", "분", true)]
    [InlineData("24", "시간", true)]
    [InlineData("", "분", false)]
    [InlineData("0", "분", false)]
    [InlineData("1x", "분", false)]
    [InlineData("25", "시간", false)]
    public void TypedWaitShowsPreviewOrError(string text, string unit, bool ok) {
        using (MainForm form = Open(new Recorder())) {
            Get<TextBox>(form, "amount").Text = text;
            Click(form, unit);
            Assert.Equal(ok, Get<Label>(form, "previewValue").Visible);
            Assert.Equal(!ok, Find(form, "1분부터 24시간까지 적어 주세요").Visible);
            Assert.Equal(!ok, Get<FieldBox>(form, "field").Error);
            Assert.Equal(ok, Find(form, "예약하기").Enabled);
        }
    }

    [Fact]
    public void BookAsksFirstAndCancelLeavesInput() {
        using (MainForm form = Open(new Recorder())) {
            WhenShown(form, f => Click(f, "취소"));
            Click(form, "예약하기");
            WhenShown(form, f => f.Close());
            Click(form, "예약하기");
            Assert.True(Get<Panel>(form, "idle").Visible);
            Book(form);
            Assert.True(Get<Panel>(form, "running").Visible);
            Assert.True(Get<ShutdownSchedule>(form, "schedule").IsScheduled);
        }
    }

    [Fact]
    public void RunningPanelCountsDown() {
        using (MainForm form = Booked(new Recorder())) {
            DateTime target = Get<ShutdownSchedule>(form, "schedule").Target;
            Assert.Equal(KoText.Clock(target, DateTime.Now) + "에 꺼져요", Get<Label>(form, "when").Text);
            Label countdown = Get<Label>(form, "countdown");
            Assert.Matches(@"^00:59:5\d$", countdown.Text);
            string first = countdown.Text;
            Until(() => countdown.Text != first, 2500);
            Assert.Contains("\n", Get<Label>(form, "hint").Text);
            Assert.InRange(Get<ProgressLine>(form, "progress").Value, 0.99f, 1f);
            Assert.True(Get<NotifyIcon>(form, "tray").Visible);
            Assert.Equal(KoText.Tooltip(target, DateTime.Now), Get<NotifyIcon>(form, "tray").Text);
        }
    }

    [Fact]
    public void PostponeMovesTargetThirtyMinutes() {
        using (MainForm form = Booked(new Recorder())) {
            DateTime target = Get<ShutdownSchedule>(form, "schedule").Target;
            Click(form, "30분 미루기");
            Assert.Equal(target.AddMinutes(30), Get<ShutdownSchedule>(form, "schedule").Target);
            Assert.Matches(@"^01:29:5\d$", Get<Label>(form, "countdown").Text);
        }
    }

    [Fact]
    public void CancelReturnsToInputAndShowsHiddenWindow() {
        using (MainForm form = Booked(new Recorder())) {
            form.Close();
            Assert.False(form.Visible);
            Get<NotifyIcon>(form, "tray").ContextMenuStrip.Items[1].PerformClick();
            Assert.True(form.Visible);
            Assert.True(Get<Panel>(form, "idle").Visible);
            Assert.False(Get<ShutdownSchedule>(form, "schedule").IsScheduled);
        }
    }

    [Fact]
    public void CloseHidesWhileBookedAndExitsOtherwise() {
        using (MainForm form = Booked(new Recorder())) {
            form.Close();
            Assert.False(form.Visible);
            Assert.False(form.IsDisposed);
            Get<NotifyIcon>(form, "tray").ContextMenuStrip.Items[0].PerformClick();
            Assert.True(form.Visible);
            Click(form, "예약 취소");
            form.Close();
            Assert.True(form.IsDisposed);
        }
    }

    [Fact]
    public void WarningOpensAtFiveMinutesAndPostpones() {
        using (MainForm form = Booked(new Recorder())) {
            var schedule = Get<ShutdownSchedule>(form, "schedule");
            schedule.Start(DateTime.Now.AddSeconds(-2), TimeSpan.FromMinutes(5).Add(TimeSpan.FromSeconds(1)));
            Until(() => Other(form) != null, 2500);
            Form alert = Other(form);
            Assert.Matches(@"^04:5\d$", alert.Controls.OfType<Label>().First(l => l.Text.Contains(":")).Text);
            DateTime target = schedule.Target;
            Click(alert, "30분 미루기");
            Assert.True(alert.IsDisposed);
            Assert.Equal(target.AddMinutes(30), schedule.Target);
            Assert.True(schedule.AlertPending);
        }
    }

    [Theory]
    [InlineData(0, false)]
    [InlineData(1, true)]
    public void ShutdownAtBookedTimeRunsRunner(int code, bool policyMessage) {
        var runner = new Recorder { Code = code };
        using (MainForm form = Booked(runner)) {
            bool shown = false;
            WhenShown(form, f => { shown = true; f.Close(); });
            Get<ShutdownSchedule>(form, "schedule").Start(DateTime.Now.AddSeconds(-59), TimeSpan.FromMinutes(1));
            Until(() => runner.Calls == 1, 2500);
            Until(() => Get<Panel>(form, "idle").Visible);
            if (policyMessage) Until(() => shown);
            Application.DoEvents();
            Assert.Equal(policyMessage, shown);
            Assert.Equal(1, runner.Calls);
        }
    }

    [Fact]
    public void MissedTimeCancelsAndTells() {
        var runner = new Recorder();
        using (MainForm form = Booked(runner)) {
            form.Close();
            Form message = null;
            WhenShown(form, f => { message = f; f.Close(); });
            Get<ShutdownSchedule>(form, "schedule").Start(DateTime.Now.AddHours(-2), TimeSpan.FromHours(1));
            Until(() => message != null, 2500);
            Assert.Equal("PC 끄기 예약", message.Text);
            Assert.True(form.Visible);
            Assert.True(Get<Panel>(form, "idle").Visible);
            Assert.Equal(0, runner.Calls);
        }
    }

    [Fact]
    public void SecondLaunchMessageShowsWindow() {
        using (MainForm form = Booked(new Recorder())) {
            form.Close();
            object[] args = { Message.Create(form.Handle, Program.ShowMessage, IntPtr.Zero, IntPtr.Zero) };
            typeof(MainForm).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
            Assert.True(form.Visible);
        }
    }
}
