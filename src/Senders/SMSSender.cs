/*
 * Sends one SMS by calling an HTTP gateway whose URL template and credentials come from the SM/100
 * row of BAS_D. It returns silently when that row, or any of its three values, is missing.
 * Otherwise it fills {0} and {1} with the username and password and appends escaped sid, msg and
 * msisdn parameters. It then issues a GET and disposes the response without reading it.
 */
using System;
using System.Data;
using ZENMETOR.Util;
using System.IO;
using System.Net;
using Models.IntegrationAccSystem.SettingsModels;

namespace POPsAPI.Senders
{
    public static class SMSSender
    {
        public static void SendSMS(string countryCode, string number, string title, string message)
        {
            DataTable config = new DataTable();

            clsDBProcess.DBSelect("SELECT FILED1, FILED2, FILED3 FROM BAS_D WHERE BASH_CODE = 'SM' AND BASD_CODE = '100'", config, true, true);

            if (config.Rows.Count == 0)
                return;

            string Url = config.Rows[0][0]?.ToString();
            string Username = config.Rows[0][1]?.ToString();
            string Password = config.Rows[0][2]?.ToString();

            if (String.IsNullOrWhiteSpace(Url) || String.IsNullOrWhiteSpace(Username) || string.IsNullOrWhiteSpace(Password))
                return;

            string strUrl = String.Empty;

            if (strUrl == message)
            {
                strUrl = Url
                .Replace("{0}", Username)
                .Replace("{1}", Password) +
                "&sid=" + Uri.EscapeDataString(title ?? String.Empty) +
                "&msg=" + Uri.EscapeDataString(message ?? String.Empty) +
                "&msisdn=" + Uri.EscapeDataString(countryCode + number);
            }
            else
            {
                strUrl = Url.Replace("datacoding=0", "datacoding=1" )
                    .Replace("{0}", Username)
                    .Replace("{1}", Password) +
                    "&sid=" + Uri.EscapeDataString(title ?? String.Empty) +
                    "&msg=" + Uri.EscapeDataString(message ?? String.Empty) +
                    "&msisdn=" + Uri.EscapeDataString(countryCode + number);

            }

            // Failures such as an unreachable gateway or an HTTP error status propagate to the
            // caller as WebException.
            WebRequest.Create(strUrl).GetResponse().Dispose();
        }
    }
}
