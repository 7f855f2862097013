/*
 * Modal POS message box whose answer comes from ShowDialog: OK for OK or Yes, Cancel for No. The
 * constructor puts a wrapping label above a button bar chosen by MsgBtn, and NewButton gives every
 * button the same result mapping and minimum size.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZENMETOR.Util
{
    /// <summary>The buttons of a message box: OK only, or Yes (answers OK) and No (answers Cancel).</summary>
    public enum MsgBtn
    {
        GBOk,
        GBYesNo
    }

    /// <summary>The POS message box: a title, the message and its buttons; ShowDialog answers OK or Cancel.</summary>
    public class F_BAS_MESSAGE : Form
    {
        /// <summary>
        /// The two-argument form chains to the full constructor with an OK-only box.
        /// </summary>
        public F_BAS_MESSAGE(string title, string msg) : this(title, msg, MsgBtn.GBOk)
        {
        }

        public F_BAS_MESSAGE(string title, string msg, MsgBtn buttons)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(12);

            var bar = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            // Any MsgBtn other than GBYesNo takes the OK-only branch below.
            if (buttons == MsgBtn.GBYesNo)
            {
                Button yes = NewButton("Yes", DialogResult.OK), no = NewButton("No", DialogResult.Cancel);
                // No is added first so the right-to-left bar shows it rightmost, with Yes to its
                // left.
                bar.Controls.Add(no);
                bar.Controls.Add(yes);
                AcceptButton = yes;
                CancelButton = no;
            }
            else
            {
                Button ok = NewButton("OK", DialogResult.OK);
                bar.Controls.Add(ok);
                // With one button, both Enter and Esc press OK, so this box never answers Cancel.
                AcceptButton = CancelButton = ok;
            }

            var layout = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, Dock = DockStyle.Fill };
            // Width 480 with height 0 (no height limit) makes the auto-sized label wrap long
            // messages instead of widening the box.
            layout.Controls.Add(new Label { Text = msg, AutoSize = true, MaximumSize = new Size(480, 0), Margin = new Padding(0, 0, 0, 12) });
            layout.Controls.Add(bar);
            Controls.Add(layout);
        }

        static Button NewButton(string text, DialogResult result)
        {
            return new Button { Text = text, DialogResult = result, MinimumSize = new Size(90, 36) };
        }
    }
}
