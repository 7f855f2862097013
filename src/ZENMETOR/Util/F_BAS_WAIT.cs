using System.Drawing;
using System.Windows.Forms;

namespace ZENMETOR.Util
{
    /// <summary>The "please wait" window: a running progress bar shown, without blocking, over the other windows while work goes on.</summary>
    public class F_BAS_WAIT : Form
    {
        public F_BAS_WAIT()
        {
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ControlBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            ClientSize = new Size(260, 40);
            Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Dock = DockStyle.Fill });
        }

        public void FN_Show()
        {
            Show();
            Refresh();
        }

        public void FN_Close()
        {
            Close();
        }
    }
}
