using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace POPsAPI.Tests
{
    /// <summary>
    /// An SMTP server on 127.0.0.1 (a free port) that accepts one message and keeps its raw text,
    /// and the BAS_D 'EM' row pointing the shop's e-mail setting at it.
    /// </summary>
    public sealed class SmtpListener : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Task<string> message;

        public SmtpListener()
        {
            listener.Start();
            message = Task.Run(Receive);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>EmailSender reads host, port, sender and password as columns 4 to 7 of the row
        /// (FILED1..FILED4) and SSL from FILED7; CanSendEmail wants FILED1..FILED6 set.</summary>
        public void Configure(string from = "shop@example.com")
        {
            Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE = 'EM' AND BASD_CODE = '100'");
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, NAME, FILED1, FILED2, FILED3, FILED4, FILED5, FILED6, FILED7) " +
                          $"VALUES ('EM', '100', 'E-mail', '127.0.0.1', '{Port}', '{from}', 'secret', 'Shop', 'SMTP', 'False')");
        }

        /// <summary>The message as sent (headers and body), or null when none came in time.</summary>
        public string Message(int seconds = 30) => message.Wait(TimeSpan.FromSeconds(seconds)) ? message.Result : null;

        private async Task<string> Receive()
        {
            using (TcpClient client = await listener.AcceptTcpClientAsync())
            using (NetworkStream stream = client.GetStream())
            using (var reader = new StreamReader(stream, Encoding.ASCII))
            using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                var data = new StringBuilder();
                writer.WriteLine("220 localhost SMTP");
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string verb = line.Split(' ')[0].ToUpperInvariant();
                    if (verb == "EHLO" || verb == "HELO") writer.WriteLine("250 localhost");
                    else if (verb == "AUTH") writer.WriteLine("235 OK");
                    else if (verb == "DATA")
                    {
                        writer.WriteLine("354 Go ahead");
                        while ((line = reader.ReadLine()) != null && line != ".")
                            data.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                        writer.WriteLine("250 Queued");
                    }
                    else if (verb == "QUIT")
                    {
                        writer.WriteLine("221 Bye");
                        break;
                    }
                    else writer.WriteLine("250 OK");
                }
                return data.ToString();
            }
        }

        public void Dispose() => listener.Stop();
    }
}
