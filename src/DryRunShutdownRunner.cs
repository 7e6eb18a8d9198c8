/*
 * Used in test mode: shows a modal message box instead of powering off and always returns 0, so
 * MainForm takes its success path.
 */
using System.Windows.Forms;

/// <summary>시험 모드: 실제로 끄지 않고 같은 경로에 알림만 띄운다.</summary>
public sealed class DryRunShutdownRunner : IShutdownRunner {
    public int Run() {
        MessageBox.Show(
            "지금 꺼질 차례예요 (시험 모드)",
            "PC 끄기 예약 (시험 모드)", MessageBoxButtons.OK, MessageBoxIcon.Information);
        return 0;
    }
}
