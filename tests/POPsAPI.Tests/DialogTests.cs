/*
 * Tests the Util dialog helpers on the WinForms message loop. ShowMessageDialog is expected to
 * return only after its dialog is closed, so a Forms Timer, whose Tick runs on the loop the dialog
 * pumps, finds the open dialog, records its label text and whether the please-wait form is still
 * open, then clicks its only button. The second test shows and hides the please-wait form and
 * checks that it is disposed.
 */
using System.Linq;
using System.Windows.Forms;
using POPsAPI.Helper;
using Xunit;
using ZENMETOR.Util;

namespace POPsAPI.Tests
{
    [Collection("db")]
    public class DialogTests
    {
        [Fact]
        public void MessageDialogShowsTheMessageUntilClosed()
        {
            string shown = null;
            bool waitOpen = true;
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.OfType<F_BAS_MESSAGE>().FirstOrDefault();
                // Ticks can fire before the dialog is visible; the handler keeps polling every 100
                // ms until it is.
                if (dialog == null || !dialog.Visible)
                    return;
                // The timer stops before the click so that a later tick cannot click a second
                // time.
                timer.Stop();
                // Labels are gathered two levels down, among the children of the form's direct
                // child controls.
                shown = string.Join("|", dialog.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<Label>().Select(l => l.Text));
                waitOpen = Application.OpenForms.OfType<F_BAS_WAIT>().Any();
                dialog.Controls[0].Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single().PerformClick();
            };
            Util.ShowPleaseWait();
            timer.Start();

            Util.ShowMessageDialog("Order sent to the kitchen");

            timer.Dispose();
            Assert.Equal("Order sent to the kitchen", shown);
            // The wait form opened just before is expected to be gone by the time the message is
            // showing.
            Assert.False(waitOpen);
            Assert.Empty(Application.OpenForms.OfType<F_BAS_MESSAGE>());
        }

        [Fact]
        public void PleaseWaitStaysOnTopUntilHidden()
        {
            Util.ShowPleaseWait();

            F_BAS_WAIT wait = Application.OpenForms.OfType<F_BAS_WAIT>().Single();
            Assert.True(wait.Visible);
            Assert.True(wait.TopMost);

            Util.HidePleaseWait();
            Assert.Empty(Application.OpenForms.OfType<F_BAS_WAIT>());
            Assert.True(wait.IsDisposed);
            // A second hide with no wait form open must not throw.
            Util.HidePleaseWait();
        }
    }
}
