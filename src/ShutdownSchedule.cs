/*
 * Holds the one booking that MainForm and AlertForm share: the target time and whether the
 * five-minute warning is still to come. MainForm passes the current time to Tick once a second and
 * acts on the TickAction it gets back.
 */
using System;

/// <summary>타이머가 한 번 돌 때 MainForm이 할 일.</summary>
public enum TickAction { None, ShowAlert, Shutdown, ExpiredWhileAsleep }

/// <summary>끄기 예약 하나.</summary>
public sealed class ShutdownSchedule {
    private static readonly TimeSpan AlertBefore = TimeSpan.FromMinutes(5);
    /// <summary>
    /// A tick later than this past Target means the PC slept through the booked time.
    /// </summary>
    private static readonly TimeSpan Late = TimeSpan.FromMinutes(1);
    private static readonly TimeSpan PostponeBy = TimeSpan.FromMinutes(30);

    public DateTime Target { get; private set; }
    public bool IsScheduled { get; private set; }
    /// <summary>꺼지기 5분 전 알림이 아직 남아 있다.</summary>
    public bool AlertPending { get; private set; }

    /// <summary>1분부터 24시간까지.</summary>
    public static bool IsValidDuration(TimeSpan d) {
        return d >= TimeSpan.FromMinutes(1) && d <= TimeSpan.FromHours(24);
    }

    public void Start(DateTime now, TimeSpan wait) {
        Target = now + wait;
        IsScheduled = true;
        // A booking of five minutes or less has no warning to give.
        AlertPending = wait > AlertBefore;
    }

    /// <summary>Negative once Target has passed; the display clamps it.</summary>
    public TimeSpan Remaining(DateTime now) {
        return Target - now;
    }

    public TickAction Tick(DateTime now) {
        if (!IsScheduled) return TickAction.None;
        // Both endings clear IsScheduled before MainForm acts, so the timer's next tick finds
        // nothing booked. Target is kept so the missed time can be named.
        if (now - Target > Late) {
            IsScheduled = false;
            return TickAction.ExpiredWhileAsleep;
        }
        if (now >= Target) {
            IsScheduled = false;
            return TickAction.Shutdown;
        }
        if (AlertPending && Target - now <= AlertBefore) {
            AlertPending = false;
            return TickAction.ShowAlert;
        }
        return TickAction.None;
    }

    /// <summary>30분 미루면 5분 전 알림도 다시 한 번 준다.</summary>
    public void Postpone() {
        if (!IsScheduled) return;
        Target += PostponeBy;
        AlertPending = true;
    }

    public void Cancel() {
        IsScheduled = false;
    }
}
