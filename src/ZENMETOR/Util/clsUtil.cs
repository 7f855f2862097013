using System;
using System.Globalization;
using System.IO;

namespace ZENMETOR.Util
{
    public static partial class clsUtil
    {
        /// <summary>This terminal's POS id (settings file, POS_ID).</summary>
        public static string getposid()
        {
            return TerminalSettings.Get("POS_ID");
        }

        /// <summary>The employee signed in at this terminal (settings file, EMPLOYEE).</summary>
        public static string getempno()
        {
            return TerminalSettings.Get("EMPLOYEE");
        }

        /// <summary>A number written with or without group separators; 0 when it is not one.</summary>
        public static double str2float(object value)
        {
            double result;
            return double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        public static int str2int32(object value)
        {
            return (int)Math.Round(str2float(value));
        }

        public static void writeerrlog(string message)
        {
            WriteLog("err", message);
        }

        static void WriteLog(string kind, string message)
        {
            try
            {
                string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, $"{kind}_{DateTime.Now:yyyyMMdd}.log"), $"[{DateTime.Now:HH:mm:ss}] {message}{Environment.NewLine}");
            }
            catch (IOException)
            {
            }
        }

        /// <summary>The business-date form yyyyMMdd.</summary>
        public static string ToHdateFormat(this DateTime date)
        {
            return date.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }
    }
}
