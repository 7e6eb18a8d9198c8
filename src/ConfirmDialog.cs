/*
 * Shows a modal confirmation before booking. It states the wait in words, the resulting clock
 * time, and a warning that open apps close without saving. It returns true only when the accept
 * button closes the dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>예약 전에 꺼지는 시각과 저장 없이 닫힌다는 점을 알리고 되묻는다.</summary>
public static class ConfirmDialog {
    /// <summary>
    /// target and now come from the caller so the shown clock time matches the one the caller
    /// computed. now decides whether the time gets no day prefix, a tomorrow prefix, or a date.
    /// </summary>
    public static bool Ask(IWin32Window owner, TimeSpan duration, DateTime target, DateTime now) {
        using (Form f = new Form()) {
            f.SuspendLayout();
            f.AutoScaleDimensions = new SizeF(96F, 96F);
            f.AutoScaleMode = AutoScaleMode.Dpi;
            f.Font = Ui.Body;
            f.Text = "PC 끄기 예약";
            f.FormBorderStyle = FormBorderStyle.FixedDialog;
            f.StartPosition = FormStartPosition.CenterParent;
            f.MaximizeBox = false;
            f.MinimizeBox = false;
            f.ShowInTaskbar = false;
            f.BackColor = Ui.Bg;
            f.ClientSize = new Size(400, 240);
            Ui.PlainCaption(f);

            var icon = new WarnIcon(new Rectangle(28, 28, 24, 24));
            var title = Ui.Label(KoText.Duration(duration) + " 컴퓨터가 꺼져요", Ui.Title, Ui.Ink,
                new Rectangle(62, 26, 310, 28), ContentAlignment.MiddleLeft);
            var when = Ui.Label("꺼지는 시각  " + KoText.Clock(target, now), Ui.Body, Ui.Sub,
                new Rectangle(62, 56, 310, 22), ContentAlignment.MiddleLeft);
            var desc = Ui.Label("그때 열려 있는 한글·엑셀 등은 저장 여부를 묻지 않고 닫혀요. " +
                                "저장하지 않은 내용은 사라져요.",
                Ui.Body, Ui.Sub, new Rectangle(62, 90, 310, 60));

            var foot = new FooterPanel(new Rectangle(0, 164, 400, 76));
            var ok = new RoundButton("예약하기", ButtonKind.Accent, new Rectangle(24, 16, 172, 44));
            // Setting DialogResult on a button makes a click close the modal dialog with that
            // result, so no click handlers are needed.
            ok.DialogResult = DialogResult.OK;
            var cancel = new RoundButton("취소", ButtonKind.Standard, new Rectangle(204, 16, 172, 44));
            cancel.DialogResult = DialogResult.Cancel;
            foot.Controls.AddRange(new Control[] { ok, cancel });

            f.Controls.AddRange(new Control[] { icon, title, when, desc, foot });
            // Esc and the title-bar close button both end with Cancel, so only the accept button
            // yields true.
            f.CancelButton = cancel;
            f.ActiveControl = cancel; // 키보드 초점은 '취소'(오른쪽)에 둔다
            f.ResumeLayout(false);
            // ShowDialog does not dispose the form; the using block does that once the result is
            // read.
            return f.ShowDialog(owner) == DialogResult.OK;
        }
    }
}
