/*
 * Builds the five-minute warning window that MainForm opens from its timer. It reads the shared
 * ShutdownSchedule once a second to show the minutes and seconds left. Its postpone and cancel
 * buttons go back to MainForm, which closes this window as part of handling them. The window
 * places itself at the bottom-right of the primary screen, appears without taking focus, and plays
 * the exclamation sound when first shown.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Media;
using System.Windows.Forms;

public sealed class AlertForm : Form {
    private readonly MainForm owner;
    private readonly ShutdownSchedule schedule;
    private readonly Label count;
    private readonly Timer timer = new Timer();

    public AlertForm(MainForm owner, ShutdownSchedule schedule) {
        this.owner = owner;
        this.schedule = schedule;

        SuspendLayout();
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        Font = Ui.Body;
        Text = "PC 끄기 예약 · 알림";
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        ShowInTaskbar = true;
        StartPosition = FormStartPosition.Manual;
        BackColor = Ui.Bg;
        ClientSize = new Size(400, 196);
        try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch (Exception) { }
        Ui.PlainCaption(this);

        Controls.Add(new WarnIcon(new Rectangle(24, 24, 24, 24)));
        Controls.Add(Ui.Label("5분 뒤 컴퓨터가 꺼져요", Ui.Title, Ui.Ink,
            new Rectangle(58, 22, 226, 28), ContentAlignment.MiddleLeft));
        count = Ui.Label("", Ui.DigitsSmall, Ui.Error,
            new Rectangle(284, 20, 92, 32), ContentAlignment.MiddleRight);
        Controls.Add(count);
        Controls.Add(Ui.Label(
            "저장 안 한 문서는 지금 저장하세요.\n열린 한글·엑셀은 저장 여부를 묻지 않고 닫혀요.",
            Ui.Body, Ui.Sub, new Rectangle(58, 58, 318, 48)));

        var foot = new FooterPanel(new Rectangle(0, 124, 400, 72));
        var postpone = new RoundButton("30분 미루기", ButtonKind.Accent, new Rectangle(20, 14, 136, 44));
        // Postpone and cancel go through the owner so the schedule, the main window and the alert
        // stay in step. Both owner methods close this form.
        postpone.Click += delegate { owner.PostponeSchedule(); };
        var cancel = new RoundButton("예약 취소", ButtonKind.Standard, new Rectangle(164, 14, 116, 44));
        cancel.Click += delegate { owner.CancelSchedule(); };
        var ok = new RoundButton("확인", ButtonKind.Standard, new Rectangle(288, 14, 92, 44));
        // Only closes the warning; the schedule keeps running.
        ok.Click += delegate { Close(); };
        foot.Controls.AddRange(new Control[] { postpone, cancel, ok });
        Controls.Add(foot);
        ResumeLayout(false);

        timer.Interval = 1000;
        timer.Tick += delegate { UpdateCount(); };
        // Filled once before the timer starts so the label is not empty during the first second.
        UpdateCount();
        timer.Start();
    }

    /// <summary>알림 창은 화면에 바로 보여야 하고, 포커스는 방해하지 않는다.</summary>
    protected override bool ShowWithoutActivation { get { return true; } }

    protected override CreateParams CreateParams {
        // ORs a bit into the extended style rather than replacing it, so the styles chosen by the
        // base Form stay in place.
        get { CreateParams cp = base.CreateParams; cp.ExStyle |= 0x08; return cp; }
    }

    protected override void OnLoad(EventArgs e) {
        base.OnLoad(e);
        Rectangle wa = Screen.PrimaryScreen.WorkingArea;
        // Set in OnLoad, after DPI scaling has settled Width and Height, so the form sits 16
        // pixels in from the bottom-right corner of the working area, which excludes the taskbar.
        Location = new Point(wa.Right - Width - 16, wa.Bottom - Height - 16);
    }

    protected override void OnShown(EventArgs e) {
        base.OnShown(e);
        SystemSounds.Exclamation.Play();
    }

    /// <summary>
    /// Example: with 4 minutes 7 seconds left, Countdown gives "00:04:07" and the label shows
    /// "04:07". Countdown clamps negatives to zero, so the text always has at least eight
    /// characters.
    /// </summary>
    private void UpdateCount() {
        // "00:05:00" 형식에서 앞의 시간은 떼어 낸다(알림은 5분짜리라 00:이 앞에 붙는다)
        count.Text = KoText.Countdown(schedule.Remaining(DateTime.Now)).Substring(3);
    }

    protected override void Dispose(bool disposing) {
        // The timer is owned by this form and is disposed with it, which stops further ticks.
        if (disposing) timer.Dispose();
        base.Dispose(disposing);
    }
}
