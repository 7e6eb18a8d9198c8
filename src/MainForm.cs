/*
 * Runs the whole tool from one window with two panels swapped in place. The input panel chooses a
 * wait, and the running panel shows the clock time, countdown and progress. A one-second timer
 * drives everything: with nothing booked it refreshes the preview. Once booked, it passes the
 * current time to the shared ShutdownSchedule and acts on the returned TickAction by showing the
 * alert, running the shutdown runner, or reporting an expiry. The tray icon is visible only while
 * a schedule exists, and closing the window then only hides it. Resume from sleep, tray clicks and
 * a second instance's message all lead into the same tick or show path.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

public sealed class MainForm : Form {
    private const string HintKeep = "창을 닫아도 예약은 유지돼요.";
    private const string HintAlert = "\n꺼지기 5분 전에 한 번 더 알려 드려요.";
    /// <summary>
    /// Parallel arrays indexed by quick button: entry i is QuickValue[i] in hours when
    /// QuickHours[i] is true, otherwise in minutes, labelled QuickText[i].
    /// </summary>
    private static readonly string[] QuickText = { "30분", "1시간", "2시간", "3시간" };
    private static readonly int[] QuickValue = { 30, 1, 2, 3 };
    private static readonly bool[] QuickHours = { false, true, true, true };

    private readonly IShutdownRunner runner;
    /// <summary>
    /// Shared with AlertForm, which reads it for its own countdown.
    /// </summary>
    private readonly ShutdownSchedule schedule = new ShutdownSchedule();
    private readonly Timer timer = new Timer();
    private readonly NotifyIcon tray = new NotifyIcon();
    /// <summary>
    /// Set on the first hide-to-tray so the balloon shows once per run.
    /// </summary>
    private bool balloonShown;
    /// <summary>
    /// The one open alert, or null; ShowAlert and CloseAlert keep at most one open.
    /// </summary>
    private AlertForm alert;

    // 입력 화면
    private readonly Panel idle = new Panel();
    private readonly RoundButton[] quick = new RoundButton[4];
    private FieldBox field;
    private TextBox amount;
    private bool hours;               // false=분, true=시간
    private readonly RoundButton[] unitButtons = new RoundButton[2];
    private Label previewKey, previewValue, previewError;
    private RoundButton start;
    // 예약 중 화면
    private readonly Panel running = new Panel();
    private Label when, countdown, hint;
    private ProgressLine progress;
    private DateTime bookedAt;        // 진행 막대의 기준(전체 대기 시간)

    public MainForm(IShutdownRunner runner, bool dryRun) {
        this.runner = runner;

        SuspendLayout();
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        Font = Ui.Body;
        Text = dryRun ? "PC 끄기 예약 (시험 모드)" : "PC 끄기 예약";
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Ui.Bg;
        ClientSize = new Size(400, 312);
        try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch (Exception) { }
        Ui.PlainCaption(this);

        BuildIdle();
        BuildRunning();
        Controls.Add(idle);
        Controls.Add(running);
        ResumeLayout(false);

        // 트레이 아이콘은 프로그램이 그린다. DPI에 맞는 크기로 직접 그린다.
        tray.Icon = AppIcon.Create(SystemInformation.SmallIconSize.Width);
        tray.Text = "PC 끄기 예약";
        var menu = new ContextMenuStrip();
        menu.Items.Add("열기", null, delegate { ShowFromTray(); });
        menu.Items.Add("예약 취소", null, delegate { CancelSchedule(); });
        tray.ContextMenuStrip = menu;
        // Only left clicks reopen the window; right clicks are left to the context menu.
        tray.MouseClick += delegate(object s, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left) ShowFromTray();
        };

        timer.Interval = 1000; // "00:48:12"의 초가 1초마다 움직이려면 1초 간격이어야 한다
        timer.Tick += delegate { OnTick(); };
        timer.Start();
        // SystemEvents is static and keeps this form referenced until Dispose unsubscribes.
        SystemEvents.PowerModeChanged += OnPowerModeChanged;

        // 처음에는 '1시간'을 골라 둔다.
        SetQuick(1);
        // EnterIdle hides the running panel and the tray icon and refreshes the preview for the
        // preselected 1 hour.
        EnterIdle();
    }

    private void BuildIdle() {
        idle.Bounds = new Rectangle(0, 0, 400, 312);
        idle.Controls.Add(Ui.Label("몇 분 뒤에 끌까요?", Ui.Title, Ui.Ink,
            new Rectangle(28, 22, 344, 30), ContentAlignment.MiddleLeft));

        // 빠른 선택
        var seg = new RoundPanel(Ui.Track, new Rectangle(28, 64, 344, 44));
        for (int i = 0; i < 4; i++) {
            // Copied into a per-iteration local so each click handler keeps its own index instead
            // of the loop variable's final value.
            int idx = i;
            quick[i] = new RoundButton(QuickText[i], ButtonKind.Segment, new Rectangle(4 + i * 84, 4, 84, 36));
            quick[i].Click += delegate { SetQuick(idx); };
            seg.Controls.Add(quick[i]);
        }
        idle.Controls.Add(seg);

        // 직접 입력: 숫자 상자 + 분⇄시간 토글
        idle.Controls.Add(Ui.Label("직접 입력", Ui.Body, Ui.Sub,
            new Rectangle(28, 124, 80, 40), ContentAlignment.MiddleLeft));
        field = new FieldBox(new Rectangle(112, 124, 104, 40));
        amount = field.Box;
        // Six digits in hours is at most 59,999,940 minutes, still within the int range that
        // TryParseDuration checks.
        amount.MaxLength = 6; // 999999분 정도면 충분
        amount.AccessibleName = "직접 입력";
        // Every keystroke revalidates the input and redraws the preview, the error state and the
        // button states.
        amount.TextChanged += delegate { UpdatePreview(); };
        idle.Controls.Add(field);
        var tog = new RoundPanel(Ui.Track, new Rectangle(224, 124, 148, 40));
        unitButtons[0] = new RoundButton("분", ButtonKind.Segment, new Rectangle(4, 4, 70, 32));
        unitButtons[0].Click += delegate { SetUnit(false); };
        unitButtons[1] = new RoundButton("시간", ButtonKind.Segment, new Rectangle(74, 4, 70, 32));
        unitButtons[1].Click += delegate { SetUnit(true); };
        tog.Controls.AddRange(new Control[] { unitButtons[0], unitButtons[1] });
        idle.Controls.Add(tog);

        // 꺼지는 시각 미리보기
        var row = new RoundPanel(Ui.Layer, new Rectangle(28, 180, 344, 44));
        previewKey = Ui.Label("꺼지는 시각", Ui.Body, Ui.Sub,
            new Rectangle(16, 0, 140, 44), ContentAlignment.MiddleLeft);
        previewValue = Ui.Label("", Ui.Strong, Ui.Ink,
            new Rectangle(156, 0, 172, 44), ContentAlignment.MiddleRight);
        // Shares the row with the key and value labels; UpdatePreview shows either this label or
        // the other two.
        previewError = Ui.Label("1분부터 24시간까지 적어 주세요", Ui.Body, Ui.Error,
            new Rectangle(16, 0, 312, 44), ContentAlignment.MiddleLeft);
        row.Controls.AddRange(new Control[] { previewKey, previewValue, previewError });
        idle.Controls.Add(row);

        start = new RoundButton("예약하기", ButtonKind.Accent, new Rectangle(28, 240, 344, 48));
        start.Click += delegate { OnStart(); };
        idle.Controls.Add(start);
    }

    private void BuildRunning() {
        running.Bounds = new Rectangle(0, 0, 400, 312);
        when = Ui.Label("", Ui.Body, Ui.Sub, new Rectangle(28, 30, 344, 24), ContentAlignment.MiddleCenter);
        countdown = Ui.Label("", Ui.Digits, Ui.Ink, new Rectangle(28, 56, 344, 64), ContentAlignment.MiddleCenter);
        progress = new ProgressLine(new Rectangle(76, 132, 248, 6));
        hint = Ui.Label(HintKeep, Ui.Small, Ui.Mute,
            new Rectangle(28, 156, 344, 44), ContentAlignment.TopCenter);

        var postpone = new RoundButton("30분 미루기", ButtonKind.Standard, new Rectangle(28, 240, 168, 48));
        postpone.Click += delegate { PostponeSchedule(); };
        var cancel = new RoundButton("예약 취소", ButtonKind.Standard, new Rectangle(204, 240, 168, 48));
        cancel.Click += delegate { CancelSchedule(); };
        running.Controls.AddRange(new Control[] { when, countdown, progress, hint, postpone, cancel });
    }

    // ---- 입력 화면 로직 ----

    private void SetQuick(int i) {
        // Setting the text fires TextChanged, which runs UpdatePreview with the old unit. SetUnit
        // then runs it again with the right one.
        amount.Text = QuickValue[i].ToString();
        SetUnit(QuickHours[i]);
    }

    private void SetUnit(bool inHours) {
        hours = inHours;
        UpdatePreview();
    }

    private bool TryGetDuration(out TimeSpan d) {
        // Valid only when the text parses to a positive whole number and the schedule accepts the
        // resulting length.
        return KoText.TryParseDuration(amount.Text, hours, out d) && ShutdownSchedule.IsValidDuration(d);
    }

    private void UpdatePreview() {
        TimeSpan d;
        bool ok = TryGetDuration(out d);
        DateTime now = DateTime.Now;
        // The preview time is recomputed from the current moment on each call, so the tick keeps
        // it moving forward.
        previewValue.Text = ok ? KoText.Clock(now + d, now) : "";
        previewKey.Visible = ok;
        previewValue.Visible = ok;
        previewError.Visible = !ok;
        field.Error = !ok;
        start.Enabled = ok;
        unitButtons[0].Selected = !hours;
        unitButtons[1].Selected = hours;
        for (int i = 0; i < 4; i++) {
            // 퀵 선택과 같은 값일 때만 선택으로 보인다
            quick[i].Selected = ok && d == (QuickHours[i] ? TimeSpan.FromHours(QuickValue[i])
                                                          : TimeSpan.FromMinutes(QuickValue[i]));
        }
    }

    private void OnStart() {
        TimeSpan d;
        if (!TryGetDuration(out d)) return;
        DateTime now = DateTime.Now;
        // Cancelling the dialog leaves the input panel as it was.
        if (!ConfirmDialog.Ask(this, d, now + d, now)) return;
        // Taken after the dialog closes, so the start time and the progress bar's total are
        // measured from confirmation, not from the click.
        bookedAt = DateTime.Now;
        schedule.Start(bookedAt, d);
        EnterRunning();
    }

    private void EnterIdle() {
        running.Visible = false;
        idle.Visible = true;
        // The tray icon exists only while a schedule runs, so when idle, closing the window exits.
        tray.Visible = false;
        UpdatePreview();
        // Enter 기본 버튼은 두지 않는다
        AcceptButton = null;
    }

    private void EnterRunning() {
        idle.Visible = false;
        running.Visible = true;
        tray.Visible = true;
        UpdateRunning(DateTime.Now);
    }

    private void UpdateRunning(DateTime now) {
        when.Text = KoText.Clock(schedule.Target, now) + "에 꺼져요";
        countdown.Text = KoText.Countdown(schedule.Remaining(now));
        // 전체 대기 시간 대비 남은 비율로 진행 막대를 줄인다
        double total = (schedule.Target - bookedAt).TotalSeconds;
        // Guarded so a zero or negative total does not divide by zero. Example: a 60-minute
        // booking with 20 minutes left gives 1200 / 3600, about 0.33.
        progress.Value = total > 0 ? (float)(schedule.Remaining(now).TotalSeconds / total) : 0f;
        // The second hint line shows only while AlertPending is true.
        hint.Text = schedule.AlertPending ? HintKeep + HintAlert : HintKeep;
        tray.Text = KoText.Tooltip(schedule.Target, now);
    }

    public void CancelSchedule() {
        schedule.Cancel();
        CloseAlert();
        EnterIdle();
        // Cancelling from the tray or the alert brings the hidden window back on the input panel.
        if (!Visible) ShowFromTray();
    }

    public void PostponeSchedule() {
        schedule.Postpone();
        CloseAlert();
        // IsScheduled is read again after Postpone, and the running panel is refreshed only if a
        // schedule remains.
        if (schedule.IsScheduled) UpdateRunning(DateTime.Now);
    }

    // ---- 알림 창 ----

    private void ShowAlert() {
        // Closing first keeps at most one alert open.
        CloseAlert();
        alert = new AlertForm(this, schedule);
        AlertForm shown = alert;
        // The handler compares against the captured form, so a window that closes after a newer
        // alert replaced it does not clear the newer reference.
        shown.FormClosed += delegate { if (ReferenceEquals(alert, shown)) alert = null; };
        shown.Show();
    }

    private void CloseAlert() {
        if (alert == null) return;
        AlertForm a = alert;
        // Cleared before Close so the FormClosed handler sees a mismatch and leaves the field
        // null.
        alert = null;
        a.Close();
    }

    // ---- 매초 갱신 ----

    private void OnTick() {
        DateTime now = DateTime.Now;
        if (!schedule.IsScheduled) {
            // With nothing booked only the preview is refreshed, so its clock time follows the
            // current time.
            if (idle.Visible) UpdatePreview(); // 날짜가 바뀌는 등 미리보기만 갱신
            return;
        }
        switch (schedule.Tick(now)) {
            case TickAction.Shutdown: {
                CloseAlert();
                // The input panel is restored before the runner runs, since Run can block for up
                // to 15 seconds or wait on a message box.
                EnterIdle();
                int code = runner.Run();
                // Brings the window back so it is visible after the run and can own any message
                // that follows.
                if (!Visible) ShowFromTray();
                // Any nonzero code, including -1 from a failed start, gets the policy message.
                if (code != 0) {
                    MessageBox.Show(this,
                        "이 PC는 기관 보안 정책 때문에 프로그램으로 끌 수 없어요. 직접 꺼 주세요.",
                        "PC 끄기 예약", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                break;
            }
            case TickAction.ExpiredWhileAsleep:
                CloseAlert();
                EnterIdle();
                ShowFromTray();
                // Reads schedule.Target after Tick has returned this case, to name the missed
                // time.
                MessageBox.Show(this, "예약 시각(" + KoText.Clock(schedule.Target, now) + ")이 지나 예약을 취소했어요.",
                    "PC 끄기 예약", MessageBoxButtons.OK, MessageBoxIcon.Information);
                break;
            case TickAction.ShowAlert:
                ShowAlert();
                UpdateRunning(now);
                break;
            default:
                UpdateRunning(now);
                break;
        }
    }

    // ---- 절전 복귀 대비 ----

    private void OnPowerModeChanged(object sender, PowerModeChangedEventArgs e) {
        // SystemEvents raises this on a thread other than the UI thread, so the tick is queued
        // with BeginInvoke, which needs a created handle. Resume thus gets an immediate check
        // instead of waiting for the next timer tick.
        if (e.Mode == PowerModes.Resume && IsHandleCreated) {
            BeginInvoke(new MethodInvoker(OnTick));
        }
    }

    public void ShowFromTray() {
        Show();
        // A window hidden while minimized would otherwise come back minimized.
        if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
        Activate();
        BringToFront();
    }

    // ---- 창 닫기: 예약 중이면 트레이로 숨긴다 ----

    protected override void OnFormClosing(FormClosingEventArgs e) {
        // Only a user close with a schedule is intercepted. Closing with nothing booked, or a
        // Windows shutdown or Task Manager close, goes on and ends Application.Run.
        if (e.CloseReason == CloseReason.UserClosing && schedule.IsScheduled) {
            // 예약이 있으면 숨기기만 한다. 처음 한 번만 알려 준다.
            e.Cancel = true;
            Hide();
            if (!balloonShown) {
                tray.ShowBalloonTip(3000, "PC 끄기 예약", "창을 닫아도 예약은 유지돼요", ToolTipIcon.Info);
                balloonShown = true;
            }
            return;
        }
        base.OnFormClosing(e);
    }

    protected override void WndProc(ref Message m) {
        // Program.ShowMessage is the registered message that a second instance broadcasts. It
        // reopens this window and is not passed on.
        if (m.Msg == Program.ShowMessage) { ShowFromTray(); return; }
        base.WndProc(ref m);
    }

    protected override void Dispose(bool disposing) {
        if (disposing) {
            // Unhooked first so the static event no longer references the disposed form.
            SystemEvents.PowerModeChanged -= OnPowerModeChanged;
            timer.Dispose();
            CloseAlert();
            // Hidden before Dispose so the icon leaves the notification area at once.
            tray.Visible = false;
            tray.Dispose();
        }
        base.Dispose(disposing);
    }
}
