// Shared by the stand-ins: this terminal's settings file, pos.settings beside the program (KEY=value lines),
// the same file ZENMETOR.Util.TerminalSettings reads in src.
using System;
using System.IO;

namespace Stubs
{
    internal static class PosSettings
    {
        internal static string Get(string key, string defaultValue)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pos.settings");
            if (File.Exists(file))
                foreach (string line in File.ReadAllLines(file))
                {
                    int eq = line.IndexOf('=');
                    if (eq > 0 && line.Substring(0, eq).Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                        return line.Substring(eq + 1).Trim();
                }
            return defaultValue;
        }
    }
}
