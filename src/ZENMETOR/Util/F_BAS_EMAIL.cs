/*
 * Modal dialog that collects one e-mail address: a text box above a right-aligned OK/Cancel bar,
 * with the caller reading InputText after ShowDialog answers OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZENMETOR.Util
{
    /// <summary>Asks for an e-mail address; after OK, InputText holds it.</summary>
    public class F_BAS_EMAIL : Form
    {
        /// <summary>
        /// The only state of the dialog; InputText reads and writes this box.
        /// </summary>
        readonly TextBox input = new TextBox { Width = 320 };

        public F_BAS_EMAIL()
        {
            Text = "E-mail";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(12);

            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, MinimumSize = new Size(90, 36) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, MinimumSize = new Size(90, 36) };
            // Enter clicks OK and Esc clicks Cancel, and each button's DialogResult closes the
            // modal dialog with that answer.
            AcceptButton = ok;
            CancelButton = cancel;
            var bar = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, AutoSize = true, Dock = DockStyle.Fill };
            // In a right-to-left flow the first control added sits rightmost, so Cancel ends up on
            // the right and OK to its left.
            bar.Controls.Add(cancel);
            bar.Controls.Add(ok);

            var layout = new TableLayoutPanel { ColumnCount = 1, AutoSize = true, Dock = DockStyle.Fill };
            layout.Controls.Add(input);
            layout.Controls.Add(bar);
            Controls.Add(layout);
        }

        public string InputText
        {
            get { return input.Text.Trim(); }
            set { input.Text = value; }
        }
    }
}
