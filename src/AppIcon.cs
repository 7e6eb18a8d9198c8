/*
 * Draws the app icon at run time, a blue circle with a white power symbol, and returns it either
 * as a bitmap or as an Icon at the requested pixel size.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

/// <summary>앱 아이콘은 프로그램이 그린다 — 별도 파일을 싣지 않는다.
/// 모양: 파란 원 바탕에 흰 전원 표시.</summary>
public static class AppIcon {
    private static readonly Color Blue = Ui.Accent;

    [DllImport("user32.dll")] private static extern bool DestroyIcon(IntPtr handle);

    public static Bitmap Draw(int size) {
        Bitmap bmp = new Bitmap(size, size, PixelFormat.Format32bppArgb);
        using (Graphics g = Graphics.FromImage(bmp)) {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Color.Transparent);
            float inset = size * 0.03f;
            using (SolidBrush b = new SolidBrush(Blue)) {
                g.FillEllipse(b, inset, inset, size - 2 * inset, size - 2 * inset);
            }
            // All sizes scale with size, but the pen never goes below 1.6 px so the symbol stays
            // visible on small icons. At 16 px: inset 0.48, pen 1.6 rather than 1.44, radius 3.84,
            // centre 8.
            float pen = Math.Max(1.6f, size * 0.09f);
            float r = size * 0.24f;
            float cx = size / 2f;
            // GDI+ measures angles clockwise from the positive x-axis. The arc starts at -50° and
            // sweeps 280°, which leaves an 80° gap centred on straight up, and its box is shifted
            // down by 3% of size.
            using (Pen p = new Pen(Color.White, pen)) {
                p.StartCap = LineCap.Round;
                p.EndCap = LineCap.Round;
                // 원호가 세로선 자리를 비워 두는 것이 전원 표시다 — 위쪽(세로선)만 끊는다
                g.DrawArc(p, cx - r, cx - r + size * 0.03f, 2 * r, 2 * r, -50f, 280f);
                // The stem starts a little above the arc's top and ends just below the centre,
                // inside the gap.
                g.DrawLine(p, cx, cx - r - size * 0.04f, cx, cx + size * 0.02f);
            }
        }
        return bmp;
    }

    public static Icon Create(int size) {
        using (Bitmap bmp = Draw(size)) {
            // GetHicon creates an unmanaged handle that Icon.FromHandle does not take ownership
            // of. The Clone copies it into an Icon that owns its own data, and the finally frees
            // the handle with DestroyIcon even if cloning fails.
            IntPtr handle = bmp.GetHicon();
            try {
                using (Icon hi = Icon.FromHandle(handle)) return (Icon)hi.Clone();
            } finally {
                DestroyIcon(handle);
            }
        }
    }
}
