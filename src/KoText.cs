/*
 * Formats times and durations into Korean display text and parses the typed duration. Clock,
 * Countdown, RemainingShort and Duration feed the labels, the tray tooltip and the dialogs.
 * RemainingShort and Duration share HourMin for the hour and minute wording.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

/// <summary>표시 문구와 입력 해석.</summary>
public static class KoText {
    /// <summary>꺼지는 시각. 같은 날은 "오전 10:00"으로, 다음 날은 "내일", 그 밖의 날은
    /// 앞에 월·일을 붙인다.</summary>
    public static string Clock(DateTime target, DateTime now) {
        // Counts days between calendar dates, not elapsed time, so 23:50 today to 00:10 tomorrow
        // gives 1. Any value other than 0 or 1, including a negative one, gets the month-day
        // prefix.
        int d = (target.Date - now.Date).Days;
        string prefix = d == 0 ? "" : d == 1 ? "내일 "
            : target.Month + "월 " + target.Day + "일 ";
        // Example: hour 0 gives 12 with the morning prefix, and hour 13 gives 1 with the afternoon
        // prefix. Minutes are padded, so 13:05 shows as 1:05 afternoon.
        int h12 = target.Hour % 12 == 0 ? 12 : target.Hour % 12;
        return prefix + (target.Hour < 12 ? "오전 " : "오후 ") + h12 + ":" + target.Minute.ToString("00");
    }

    /// <summary>남은 시간은 시:분:초.</summary>
    public static string Countdown(TimeSpan left) {
        if (left < TimeSpan.Zero) left = TimeSpan.Zero;
        // TotalHours is truncated rather than taken modulo 24, so a wait of 25 hours shows as
        // "25:00:00".
        return ((int)left.TotalHours).ToString("00") + ":" + left.Minutes.ToString("00")
               + ":" + left.Seconds.ToString("00");
    }

    /// <summary>알림 창·트레이처럼 짧아야 하는 자리용.</summary>
    public static string RemainingShort(TimeSpan left) {
        // Floors the value, so 1 minute 59 seconds reads as 1 minute, and anything under 60
        // seconds gets the under-a-minute text.
        int totalMinutes = (int)Math.Floor(left.TotalMinutes);
        if (totalMinutes < 1) return "1분 미만 남음";
        return HourMin(totalMinutes) + " 남음";
    }

    public static string Duration(TimeSpan d) {
        return HourMin((int)Math.Floor(d.TotalMinutes)) + " 뒤";
    }

    /// <summary>트레이 아이콘에 마우스를 대면 뜨는 한 줄짜리 요약.</summary>
    public static string Tooltip(DateTime target, DateTime now) {
        return "PC 끄기 예약 · " + Clock(target, now) + " (" + RemainingShort(target - now) + ")";
    }

    /// <summary>숫자만 받는다. 너무 긴 입력은 TryParse로 걸러 낸다.</summary>
    [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider",
        Justification = "숫자 외 글자를 거르기 위해 통화·구분 기호를 못 쓰게 읽는다")]
    public static bool TryParseDuration(string text, bool hours, out TimeSpan d) {
        d = TimeSpan.Zero;
        if (text == null) return false;
        int n;
        // NumberStyles.None accepts only digits, so signs, separators, decimals and inner spaces
        // fail. Values beyond the int range also fail.
        if (!int.TryParse(text.Trim(), NumberStyles.None, CultureInfo.InvariantCulture, out n)) return false;
        if (n <= 0) return false;
        // Multiplied in long so a large hour count cannot overflow; for example, "2" with hours
        // gives 120 minutes.
        long minutes = hours ? (long)n * 60 : n;
        if (minutes > int.MaxValue) return false;
        d = TimeSpan.FromMinutes(minutes);
        return true;
    }

    private static string HourMin(int totalMinutes) {
        // Examples: 90 gives 1 hour 30 minutes, 120 gives 2 hours, and 45 gives 45 minutes.
        int h = totalMinutes / 60;
        int m = totalMinutes % 60;
        if (h == 0) return m + "분";
        if (m == 0) return h + "시간";
        return h + "시간 " + m + "분";
    }
}
