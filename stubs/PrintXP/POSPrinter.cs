// Stand-in for the receipt-printer driver library PrintXP (a device): a POSPrinter takes a job as an
// ArrayList of text lines and "PRTF(...)" control entries and "prints" it by appending its text lines
// to the port's spool file (PrintXP.Spool): control entries print nothing except PRTF(CUT,…), which
// ends a ticket with a line "[CUT]", and PRTF(CASH), the cash-drawer kick, a line "[DRAWER OPEN]";
// PRTF(ALIGN,C|R|L) aligns the text lines after it on a 42-column paper; raw ESC/POS entries print
// nothing. The customer display is a SerialPOSPrinter on its own port.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace PrintXP.POSPrinter
{
    public class POSPrinter
    {
        internal const int Columns = 42;
        private readonly string port;

        protected POSPrinter(string port) { this.port = port; }

        /// <summary>Prints the job the given number of times. Returns the characters written, or -1
        /// when the port is empty.</summary>
        public int PrintData(ArrayList job, int copies)
        {
            var lines = new List<string>();
            for (int i = 0; i < copies; i++) lines.AddRange(TextOf(job));
            return Spool.Append(port, lines) ? lines.Sum(l => l.Length + 1) : -1;
        }

        private static IEnumerable<string> TextOf(ArrayList job)
        {
            char align = 'L';
            foreach (object entry in job)
            {
                string s = Convert.ToString(entry) ?? "";
                if (s.StartsWith("PRTF(") && s.EndsWith(")"))
                {
                    string[] tag = s.Substring(5, s.Length - 6).Split(',').Select(t => t.Trim().ToUpperInvariant()).ToArray();
                    if (tag[0] == "ALIGN") align = tag.Length > 1 && tag[1].Length > 0 ? tag[1][0] : 'L';
                    else if (tag[0] == "CUT") yield return "[CUT]";
                    else if (tag[0] == "CASH") yield return "[DRAWER OPEN]";
                }
                else if (s.Length == 0 || "\x10\x1b\x1c\x1d".IndexOf(s[0]) < 0)
                    foreach (string line in s.Replace("\r", "").Split('\n'))
                        yield return Paper.Align(line, align == 'C' ? 'C' : align == 'R' ? 'R' : 'L');
            }
        }
    }

    /// <summary>Plain-text layout on a paper of POSPrinter.Columns columns.</summary>
    internal static class Paper
    {
        public static string Align(string text, char align)
        {
            int room = POSPrinter.Columns - text.Length;
            if (room > 0 && align == 'C') text = new string(' ', room / 2) + text;
            else if (room > 0 && align == 'R') text = new string(' ', room) + text;
            return text.TrimEnd();
        }

        public static string Two(string left, string right)
        {
            int room = POSPrinter.Columns - left.Length - right.Length;
            return (left + new string(' ', Math.Max(1, room)) + right).TrimEnd();
        }

        public static string Three(string left, string middle, string right)
        {
            int room = POSPrinter.Columns - left.Length - right.Length - middle.Length;
            if (room < 2) return (left + " " + middle + " " + right).TrimEnd();
            return (left + new string(' ', room / 2) + middle + new string(' ', room - room / 2) + right).TrimEnd();
        }
    }

    public class LPTPOSPrinter : POSPrinter
    {
        public LPTPOSPrinter(string port, CALDEFEN.clsPOSPrint.PRINTTYPE type, string language) : base(port) { }
    }

    public class WinRawPrinter : POSPrinter
    {
        public WinRawPrinter(string printerName, CALDEFEN.clsPOSPrint.PRINTTYPE type, string language) : base(printerName) { }
    }

    /// <summary>A COM port; the line settings don't matter to a spool file.</summary>
    public class SerialPOSPrinter : POSPrinter, IDisposable
    {
        public SerialPOSPrinter(string port, int baudRate, int dataBits, Parity parity, Handshake handshake,
            CALDEFEN.clsPOSPrint.PRINTTYPE type, string language) : base(port) { }

        public void Dispose() { }
    }

    /// <summary>ESC/POS command strings for a job list.</summary>
    public static class EpsonESCCommand
    {
        public enum BarcodeType1 { CODE39, ITF, CODE128 }

        /// <summary>GS k: prints data as a barcode (CODE128 in code set B).</summary>
        public static string PrintBarcode1(BarcodeType1 type, string data)
        {
            if (type == BarcodeType1.CODE128)
                return "\x1dk\x49" + (char)(data.Length + 2) + "{B" + data;
            return "\x1dk" + (type == BarcodeType1.CODE39 ? '\x04' : '\x05') + data + "\0";
        }
    }
}
