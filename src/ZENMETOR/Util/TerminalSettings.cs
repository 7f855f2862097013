using System;
using System.Collections.Generic;
using System.IO;

namespace ZENMETOR.Util
{
    /// <summary>
    /// This terminal's own settings: the plain file pos.settings beside the program, one KEY=value a line
    /// (POS_ID, EMPLOYEE, SERVER_EMPLOYEE, SERVER_MODE, SECRET_KEY, DB_HOST, DB_PORT, DB_NAME, DB_USER, DB_PASSWORD, SPOOL).
    /// </summary>
    public static class TerminalSettings
    {
        public static string FilePath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pos.settings");

        public static string Get(string key, string defaultValue = "")
        {
            if (File.Exists(FilePath))
            {
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && line.Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(eq + 1).Trim();
                }
            }
            return defaultValue;
        }
    }
}
