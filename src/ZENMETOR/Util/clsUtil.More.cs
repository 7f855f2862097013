using System;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace ZENMETOR.Util
{
    /// <summary>Conversions, this terminal's employees and the log files (Log/&lt;kind&gt;_yyyyMMdd.log).</summary>
    public static partial class clsUtil
    {
        /// <summary>Column names of the employee who serves a sale and of the one who rang it up.</summary>
        public const string ServerEmpCode = "SERVER_EMPCODE", RegEmpCode = "REG_EMPCODE";

        static readonly string[] DateFormats =
        {
            "yyyyMMdd", "yyyyMMddHHmm", "yyyyMMddHHmmss", "yyyyMMdd HHmm", "yyyyMMdd HH:mm", "yyyyMMdd HH:mm:ss",
            "yyyy-MM-dd", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-ddTHH:mm:ss"
        };

        public static Log4NetLogger L4NLogger { get; } = new Log4NetLogger();

        public static void writeinfolog(string message)
        {
            WriteLog("info", message);
        }

        /// <summary>Card terminal and settlement traces.</summary>
        public static void writecreditlog(string message)
        {
            WriteLog("credit", message);
        }

        public static double str2float(this string value)
        {
            return str2float((object)value);
        }

        public static int str2int32(this string value)
        {
            return str2int32((object)value);
        }

        /// <summary>
        /// A date written yyyyMMdd (with or without a time), yyyy-MM-dd …, or as the database or this
        /// culture writes it; DateTime.MinValue when it is none of these.
        /// </summary>
        public static DateTime str2datetime(string value)
        {
            DateTime result;
            value = value?.Trim() ?? "";
            if (DateTime.TryParseExact(value, DateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out result)
                || DateTime.TryParse(value, CultureInfo.CurrentCulture, DateTimeStyles.None, out result)
                || DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
                return result;
            return DateTime.MinValue;
        }

        /// <summary>The business date or date-time text as a DateTime (see str2datetime).</summary>
        public static DateTime ToHdateDateTime(this string value)
        {
            return str2datetime(value);
        }

        /// <summary>A date text in the business-date form yyyyMMdd; null when it is no date.</summary>
        public static string ToHdateFormat(this string value)
        {
            DateTime date = str2datetime(value);
            return date == DateTime.MinValue ? null : date.ToHdateFormat();
        }

        /// <summary>The form SQL text takes a datetime in: yyyy-MM-dd HH:mm:ss.fff.</summary>
        public static string ToSQLDatetime(this DateTime date)
        {
            return date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>A date text in SQL form; "" when it is empty or no date.</summary>
        public static string ToSQLDatetime(string value)
        {
            DateTime date = str2datetime(value);
            return date == DateTime.MinValue ? "" : date.ToSQLDatetime();
        }

        /// <summary>The printed width of a text: 2 for a wide (Hangul, CJK, full-width) character, else 1.</summary>
        public static int GetByteLen(string value)
        {
            return value?.Sum(c => CharWidth(c)) ?? 0;
        }

        /// <summary>The longest start of the text whose printed width is at most maxLen.</summary>
        public static string GetByteLen(string value, int maxLen)
        {
            int width = 0, i = 0;
            for (; value != null && i < value.Length; i++)
            {
                width += CharWidth(value[i]);
                if (width > maxLen)
                    break;
            }
            return value?.Substring(0, i) ?? "";
        }

        static int CharWidth(char c)
        {
            bool wide = (c >= 0x1100 && c <= 0x115F) || (c >= 0x2E80 && c <= 0xA4CF) || (c >= 0xAC00 && c <= 0xD7A3)
                || (c >= 0xF900 && c <= 0xFAFF) || (c >= 0xFE30 && c <= 0xFE4F) || (c >= 0xFF00 && c <= 0xFF60) || (c >= 0xFFE0 && c <= 0xFFE6);
            return wide ? 2 : 1;
        }

        /// <summary>The employee's name (dbo.F_GETEMPNAME); "" for an unknown code.</summary>
        public static string getempname(string empCode)
        {
            SqlCommand cmd = new SqlCommand("SELECT dbo.F_GETEMPNAME(@emp)");
            cmd.Parameters.AddWithValue("@emp", (object)empCode ?? DBNull.Value);
            return clsDBProcess.DBSelect(cmd);
        }

        /// <summary>The server (waiter) employee of this terminal: settings SERVER_EMPLOYEE, else the signed-in employee.</summary>
        public static string getServerEmpno()
        {
            return TerminalSettings.Get("SERVER_EMPLOYEE", getempno());
        }

        /// <summary>The POS id written in this terminal's settings file; the same value getposid answers.</summary>
        public static string getIniPosID()
        {
            return getposid();
        }

        /// <summary>How this terminal works with the shop server: settings SERVER_MODE (a member name), else the first mode.</summary>
        public static global::Models.Enum.ServerModeEnum ServerMode()
        {
            global::Models.Enum.ServerModeEnum mode;
            return Enum.TryParse(TerminalSettings.Get("SERVER_MODE"), true, out mode) ? mode : default(global::Models.Enum.ServerModeEnum);
        }
    }
}
