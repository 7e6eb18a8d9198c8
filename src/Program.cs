/*
 * Starts the app as a single instance per session and picks the real or test shutdown runner from
 * the command line. A second launch finds the named mutex taken and broadcasts a registered window
 * message, then exits. The first instance's MainForm answers that message by showing itself.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

public static class Program {
    /// <summary>두 번째 실행은 바로 종료되고, 첫 실행 창을 앞으로 보낸다.</summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] private static extern int RegisterWindowMessage(string message);
    [DllImport("user32.dll")] private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    /// <summary>
    /// RegisterWindowMessage returns the same id in every process for the same string, so both
    /// instances agree on it.
    /// </summary>
    public static readonly int ShowMessage = RegisterWindowMessage("QuameRel.PCOffTimer.Show");
    private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);

    /// <summary>시험 모드 판정</summary>
    public static bool IsDryRun(string[] args) {
        // Null args count as no flag. The flag may appear anywhere and matches case-insensitively.
        if (args == null) return false;
        foreach (string a in args) {
            if (string.Equals(a, "--dry-run", StringComparison.OrdinalIgnoreCase)) return true;
        }
        return false;
    }

    [STAThread]
    private static void Main(string[] args) {
        bool created;
        // Local\ keeps the name per logon session; created is false when another instance already
        // holds the mutex.
        using (Mutex mutex = new Mutex(true, @"Local\QuameRel.PCOffTimer", out created)) {
            if (!created) {
                PostMessage(HWND_BROADCAST, ShowMessage, IntPtr.Zero, IntPtr.Zero);
                return;
            }
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            bool dryRun = IsDryRun(args);
            IShutdownRunner runner = dryRun ? (IShutdownRunner)new DryRunShutdownRunner() : new RealShutdownRunner();
            Application.Run(new MainForm(runner, dryRun));
            // Keeps the mutex referenced until the message loop ends.
            GC.KeepAlive(mutex);
        }
    }
}
