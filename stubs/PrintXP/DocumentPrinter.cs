// Stand-in for PrintXP's DocumentPrinter (a device): a job is a List<string[]> of GetContent entries
// {command, option, text}: FONT (FONTn/BOLDn/UNDERLINEn), FORMAT (NEAR/LEFT, CENTER, FAR/RIGHT),
// STR (plain text, MEMO, STORENAME, REVR; LINE1/LINE3 a rule, LINE2 a double rule; ALIGNDOUBLE "a|b"
// or "qty|name|amount", ALIGNTRIPLE "a|b|c"), BARCODE, IMAGE (the stored logo) and DIRECTIMAGE (a Base64 image).
// PrintData appends the job's text lines (42 columns, each copy ending with "[CUT]") to the port's
// spool file (PrintXP.Spool); GetBitmap / PrintRec draw the job into a Bitmap with System.Drawing.
// There is no stored logo here, so IMAGE draws nothing; a barcode prints as its text.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace PrintXP.POSPrinter
{
    public class DocumentPrinter : IDisposable
    {
        private const int PaperWidth = 576, Margin = 4;
        private readonly string port;

        public DocumentPrinter(string port) { this.port = port; }
        public DocumentPrinter(string port, CALDEFEN.clsPOSPrint.PRINTTYPE type, string code) : this(port) { }
        public DocumentPrinter(string port, PRINTHILL.clsPOSPrint.PRINTTYPE type, string code) : this(port) { }

        public static string[] GetContent(string command, string option = "", string text = "")
            => new[] { command ?? "", option ?? "", text ?? "" };

        /// <summary>A printer is there when its port is configured; "email" is no printer.</summary>
        public static bool CheckPrintDriver(string port)
            => !string.IsNullOrWhiteSpace(port) && !port.Trim().Equals("email", StringComparison.OrdinalIgnoreCase);

        public static bool CheckKitchenPrintDriver(string kitchenPrinter) => CheckPrintDriver(GetKitchenPrintPort(kitchenPrinter));

        /// <summary>A kitchen printer key names its own port here (its spool file is &lt;key&gt;.txt).</summary>
        public static string GetKitchenPrintPort(string kitchenPrinter) => (kitchenPrinter ?? "").Trim();

        public void PrintData(List<string[]> job, int copies = 1)
        {
            var lines = new List<string>();
            for (int i = 0; i < copies; i++)
            {
                lines.AddRange(TextOf(job));
                lines.Add("[CUT]");
            }
            Spool.Append(port, lines);
        }

        public Bitmap PrintRec(List<string[]> job) => GetBitmap(job);

        public Bitmap GetBitmap(List<string[]> job)
        {
            float height;
            using (var scratch = new Bitmap(1, 1))
            using (var g = Graphics.FromImage(scratch))
                height = Draw(job, g, false);
            var bitmap = new Bitmap(PaperWidth, Math.Max(1, (int)Math.Ceiling(height)));
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                Draw(job, g, true);
            }
            return bitmap;
        }

        public void Dispose() { }

        private static string At(string[] entry, int i) => entry != null && entry.Length > i ? entry[i] ?? "" : "";

        private static IEnumerable<string> TextOf(List<string[]> job)
        {
            char align = 'L';
            foreach (string[] e in job)
            {
                string text = At(e, 2);
                switch (At(e, 0))
                {
                    case "FORMAT":
                        align = Align(At(e, 1));
                        break;
                    case "BARCODE":
                        yield return Paper.Align(text, align);
                        break;
                    case "STR":
                        string[] parts = text.Split('|');
                        switch (At(e, 1))
                        {
                            case "LINE1": case "LINE3": yield return new string('-', POSPrinter.Columns); break;
                            case "LINE2": yield return new string('=', POSPrinter.Columns); break;
                            case "ALIGNDOUBLE": case "ALIGNDOUBLEREVR":
                                yield return Paper.Two(Left(parts), Right(parts)); break;
                            case "ALIGNTRIPLE":
                                yield return Paper.Three(parts[0], parts.ElementAtOrDefault(1) ?? "", string.Join("|", parts.Skip(2))); break;
                            default:
                                foreach (string line in text.Replace("\r", "").Split('\n')) yield return Paper.Align(line, align);
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>ALIGNDOUBLE "a|b" or, for an item line, "qty|name|amount": the left and right texts.</summary>
        private static string Left(string[] parts) => parts.Length > 2 ? parts[0] + parts[1] : parts[0];
        private static string Right(string[] parts) => string.Join("|", parts.Skip(parts.Length > 2 ? 2 : 1));

        private static char Align(string format)
        {
            switch (format.ToUpperInvariant())
            {
                case "CENTER": return 'C';
                case "FAR": case "RIGHT": return 'R';
                default: return 'L';
            }
        }

        /// <summary>Lays the job out top to bottom (drawing it when draw is set); returns its height.</summary>
        private static float Draw(List<string[]> job, Graphics g, bool draw)
        {
            float y = Margin, width = PaperWidth - 2 * Margin;
            char align = 'L';
            var fonts = new Dictionary<string, Font>();
            Font font = FontOf(fonts, "FONT1");
            try
            {
                foreach (string[] e in job)
                {
                    string option = At(e, 1), text = At(e, 2);
                    string[] parts = text.Split('|');
                    float lineHeight = font.GetHeight(g);
                    switch (At(e, 0))
                    {
                        case "FONT":
                            font = FontOf(fonts, option) ?? font;
                            break;
                        case "FORMAT":
                            align = Align(option);
                            break;
                        case "BARCODE":
                            y += Text(g, draw, "*" + text + "*", font, y, width, align, false);
                            break;
                        case "DIRECTIMAGE":
                            using (var image = Image.FromStream(new MemoryStream(Convert.FromBase64String(option))))
                            {
                                float scale = Math.Min(1f, width / image.Width), w = image.Width * scale, h = image.Height * scale;
                                if (draw) g.DrawImage(image, text == "CENTER_X" ? Margin + (width - w) / 2 : Margin, y, w, h);
                                y += h;
                            }
                            break;
                        case "STR":
                            switch (option)
                            {
                                case "LINE1": case "LINE2": case "LINE3":
                                    if (draw)
                                    {
                                        float mid = y + lineHeight / 2;
                                        using (var pen = new Pen(Color.Black, option == "LINE3" ? 3 : 1))
                                            if (option == "LINE2")
                                            {
                                                g.DrawLine(pen, Margin, mid - 2, Margin + width, mid - 2);
                                                g.DrawLine(pen, Margin, mid + 2, Margin + width, mid + 2);
                                            }
                                            else g.DrawLine(pen, Margin, mid, Margin + width, mid);
                                    }
                                    y += lineHeight;
                                    break;
                                case "ALIGNDOUBLE": case "ALIGNDOUBLEREVR":
                                    Band(g, draw, option == "ALIGNDOUBLEREVR", y, lineHeight, width);
                                    Text(g, draw, Left(parts), font, y, width, 'L', option == "ALIGNDOUBLEREVR");
                                    Text(g, draw, Right(parts), font, y, width, 'R', option == "ALIGNDOUBLEREVR");
                                    y += lineHeight;
                                    break;
                                case "ALIGNTRIPLE":
                                    Text(g, draw, parts[0], font, y, width, 'L', false);
                                    Text(g, draw, parts.ElementAtOrDefault(1) ?? "", font, y, width, 'C', false);
                                    Text(g, draw, string.Join("|", parts.Skip(2)), font, y, width, 'R', false);
                                    y += lineHeight;
                                    break;
                                default:
                                    bool reverse = option == "REVR" || option == "REV";
                                    float h = Math.Max(lineHeight, g.MeasureString(text, font, (int)width).Height);
                                    Band(g, draw, reverse, y, h, width);
                                    y += Text(g, draw, text, font, y, width, align, reverse);
                                    break;
                            }
                            break;
                    }
                }
            }
            finally
            {
                foreach (Font f in fonts.Values) f.Dispose();
            }
            return y + Margin;
        }

        /// <summary>FONTn regular, BOLDn bold, UNDERLINEn underlined; n (0-5, default 1) sets the size.</summary>
        private static Font FontOf(Dictionary<string, Font> fonts, string name)
        {
            string kind = new string(name.TakeWhile(char.IsLetter).ToArray()).ToUpperInvariant();
            FontStyle style = kind == "BOLD" ? FontStyle.Bold : kind == "UNDERLINE" ? FontStyle.Underline : FontStyle.Regular;
            if (kind != "FONT" && style == FontStyle.Regular) return null;
            int.TryParse(name.Substring(kind.Length), out int n);
            if (name.Length == kind.Length) n = 1;
            float size = n <= 0 ? 18 : 22 + 8 * (Math.Min(n, 5) - 1);
            string key = style + "/" + size;
            if (!fonts.TryGetValue(key, out Font font))
                fonts[key] = font = new Font(FontFamily.GenericMonospace, size, style, GraphicsUnit.Pixel);
            return font;
        }

        private static void Band(Graphics g, bool draw, bool reverse, float y, float height, float width)
        {
            if (draw && reverse) g.FillRectangle(Brushes.Black, Margin, y, width, height);
        }

        /// <summary>Draws text wrapped to the paper width; returns the height it takes.</summary>
        private static float Text(Graphics g, bool draw, string text, Font font, float y, float width, char align, bool reverse)
        {
            using (var format = new StringFormat { Alignment = align == 'C' ? StringAlignment.Center : align == 'R' ? StringAlignment.Far : StringAlignment.Near })
            {
                float height = Math.Max(font.GetHeight(g), g.MeasureString(text, font, (int)width, format).Height);
                if (draw) g.DrawString(text, font, reverse ? Brushes.White : Brushes.Black, new RectangleF(Margin, y, width, height), format);
                return height;
            }
        }
    }
}
