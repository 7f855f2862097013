/*
 * Sends a plain email with optional file attachments using SMTP settings held in the EM/100 row of
 * BAS_D. Problems are reported to the user in an F_BAS_MESSAGE dialog instead of being thrown.
 * CanSendEmail checks that six EM100 values are present. Send checks it first, then reads the
 * host, port, sender address, encrypted password and SSL flag from the row and sends the message.
 */
using System;
using ZENMETOR.Util;
using System.Data;
using System.Net.Mail;
using System.Net;
using Models.IntegrationAccSystem.SettingsModels;

namespace POPsAPI.Senders
{
    public static class EmailSender
    {
        /// <summary>
        /// Returns false if any of the first six EM100 values is null or empty, so all six must be
        /// set.
        /// </summary>
        public static bool CanSendEmail
        {
            get
            {
                // check config
                if (string.IsNullOrEmpty(clsConfig.codevals("EM100", 1)) ||
                    string.IsNullOrEmpty(clsConfig.codevals("EM100", 2)) ||
                    string.IsNullOrEmpty(clsConfig.codevals("EM100", 3)) ||
                    string.IsNullOrEmpty(clsConfig.codevals("EM100", 4)) ||
                    string.IsNullOrEmpty(clsConfig.codevals("EM100", 5)) ||
                    string.IsNullOrEmpty(clsConfig.codevals("EM100", 6)))
                    return false;

                return true;
            }
        }

        public static void Send(string title, string toEmail, string[] attachment_file, string Body)
        {
            try
            {
                var config = new DataTable();

                if (!CanSendEmail)
                    throw new Exception("Email Server does not Configured");

                clsDBProcess.DBSelect("select * from BAS_D where BASH_CODE='EM' and BASD_CODE='100'", config, true, true);

                // Host, port, address and password are read by column position 4 to 7, so the
                // column order of BAS_D matters; the password is stored encrypted and is decrypted
                // here.
                string Host = config.Rows[0][4].ToString();
                string Port = config.Rows[0][5].ToString();
                string Email = config.Rows[0][6].ToString();
                string Password = EncryptDecrypt.GetDecryptText(config.Rows[0][7].ToString());
                // Convert.ToBoolean accepts only "True" or "False" in any case; any other text
                // throws and ends in the generic error dialog.
                bool IsSSL = Convert.ToBoolean(config.Rows[0]["FILED7"].ToString());

                // so we need to create Email \o/
                using (MailMessage client = new MailMessage())
                using (SmtpClient Sending = new SmtpClient(Host))
                {

                client.From = new MailAddress(Email);
                client.To.Add(toEmail);
                client.Subject = title;
                client.Body = Body;

                // A null array throws here and ends in the error dialog, so pass an empty array
                // when there are no attachments; the attachments are disposed together with the
                // message.
                foreach (string item in attachment_file)
                {
                    Attachment at = new Attachment(item);
                    client.Attachments.Add(at);
                }

                Sending.Port = int.Parse(Port);
                Sending.UseDefaultCredentials = false;
                Sending.Credentials = new NetworkCredential(Email, Password);
                Sending.EnableSsl = IsSSL;
                Sending.Send(client);
                }
            }
            catch (Exception ex)
            {
                // The missing-configuration case is recognised by its exception message and shows
                // message 6077 from the config; every other error shows its own exception text.
                if (ex.Message == "Email Server does not Configured")
                {
                    // show msg
                    using (var frm = new F_BAS_MESSAGE(clsConfig.getmsg("6077"), clsConfig.getmsg("6077")))
                    {
                        frm.ShowDialog();
                        frm.TopMost = true;
                        return;
                    }
                }

                using (var frm = new F_BAS_MESSAGE(ex.Message, ex.Message))
                {
                    frm.ShowDialog();
                    return;
                }
            }
        }
    }
}
