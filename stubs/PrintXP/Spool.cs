// Stand-in for where the receipt printers, kitchen printers, customer display and cash drawer are
// attached: each port is a plain-text file <port>.txt in the spool folder. The folder is the terminal
// setting SPOOL (pos.settings beside the program, lines KEY=value; default "spool"; relative to the
// program's folder) unless a test sets Spool.Folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace PrintXP
{
    public static class Spool
    {
        private static readonly object Gate = new object();
        private static string folder;

        public static string Folder
        {
            get => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder ?? Stubs.PosSettings.Get("SPOOL", "spool"));
            set => folder = value;
        }

        /// <summary>The file of a port: path characters become '_'. Null for an empty port.</summary>
        public static string FileOf(string port)
        {
            port = (port ?? "").Trim();
            if (port.Length == 0) return null;
            var name = new string(port.Select(c => c < ' ' || "\\/:*?\"<>|".IndexOf(c) >= 0 ? '_' : c).ToArray());
            return Path.Combine(Folder, name + ".txt");
        }

        /// <summary>Appends lines to the port's file; false when the port is empty.</summary>
        public static bool Append(string port, IEnumerable<string> lines)
        {
            string file = FileOf(port);
            if (file == null) return false;
            lock (Gate)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.AppendAllLines(file, lines, new UTF8Encoding(false));
            }
            return true;
        }
    }
}
