/*
 * Tests EmailSender against SmtpListener, a local SMTP catcher that the test configures. The first
 * test sends a mail with two attachments and searches the raw message it received. The second test
 * shows that CanSendEmail depends on the BAS_D row EM/100 and on its FILED6 field.
 */
using System;
using System.IO;
using System.Text;
using POPsAPI.Senders;
using Xunit;

namespace POPsAPI.Tests
{
    [Collection("db")]
    public class EmailTests
    {
        [Fact]
        public void SendDeliversTitleBodyAndAttachments()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "popsapi-mail-" + Guid.NewGuid().ToString("N"))).FullName;
            string report = Path.Combine(folder, "report.csv"), note = Path.Combine(folder, "note.txt");
            File.WriteAllText(report, "item,qty\nBurger,12\n");
            File.WriteAllText(note, "closed early");
            using (var smtp = new SmtpListener())
            {
                // The address passed to Configure is the one expected in the From header.
                smtp.Configure("shop@example.com");

                EmailSender.Send("Daily report", "owner@example.com", new[] { report, note }, "Sales of the day attached.");

                string mail = smtp.Message();
                Assert.NotNull(mail);
                // The attachment body of note.txt is matched in its base64 form as it appears in
                // the raw message; report.csv is matched only by its file name.
                foreach (string expected in new[] { "Subject: Daily report", "From: shop@example.com", "To: owner@example.com", "Sales of the day attached.",
                                                     "report.csv", "note.txt", Convert.ToBase64String(Encoding.UTF8.GetBytes("closed early")) })
                    Assert.Contains(expected, mail);
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void EmailNeedsAllSixServerSettings()
        {
            // With the EM/100 row gone, sending is off.
            Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE = 'EM' AND BASD_CODE = '100'");
            Assert.False(EmailSender.CanSendEmail);

            // Configure brings the server settings back, as the next assertion shows, and they
            // stay after the listener is disposed.
            using (var smtp = new SmtpListener())
                smtp.Configure();
            Assert.True(EmailSender.CanSendEmail);

            // Blanking FILED6 alone is enough to turn sending off again.
            Database.Exec("UPDATE BAS_D SET FILED6 = '' WHERE BASH_CODE = 'EM' AND BASD_CODE = '100'");
            Assert.False(EmailSender.CanSendEmail);
        }
    }
}
