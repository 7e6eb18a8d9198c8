/*
 * Runs shutdown.exe from the system directory without a window and turns the result into a code
 * that MainForm checks.
 */
using System;
using System.Diagnostics;
using System.IO;

/// <summary>실제로 컴퓨터를 끈다.
/// shutdown.exe /f 로 열린 앱도 저장 여부를 묻지 않고 닫는다.</summary>
public sealed class RealShutdownRunner : IShutdownRunner {
    /// <summary>
    /// Shuts down, forces apps closed, and uses no delay.
    /// </summary>
    public const string Arguments = "/s /f /t 0";

    public int Run() {
        try {
            using (Process p = Process.Start(new ProcessStartInfo(
                Path.Combine(Environment.SystemDirectory, "shutdown.exe"), Arguments) {
                UseShellExecute = false,
                CreateNoWindow = true
            })) {
                // shutdown.exe가 바로 돌아오면 그 종료 코드를 돌려준다.
                // 15초 안에 끝나지 않으면 성공으로 본다.
                if (!p.WaitForExit(15000)) return 0;
                return p.ExitCode;
            }
        } catch (Exception) {
            // A failed start or any other exception becomes -1, which MainForm treats like any
            // nonzero code.
            return -1;
        }
    }
}
