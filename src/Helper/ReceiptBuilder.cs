/*
 * Appends print commands for one receipt to a caller-owned list. The type argument T picks the
 * command form: for DocumentPrinter each entry comes from DocumentPrinter.GetContent, otherwise
 * entries are PRTF(...) command strings and plain text lines. Methods are called in print order
 * and nothing is printed here; the filled list goes to a printer afterwards. AddDobuleLine,
 * AddHeader and AddImage emit DocumentPrinter content whatever T is.
 */
using PrintXP.POSPrinter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace POPsAPI.Helper
{
    public class ReceiptBuilder<T>
    {
        /// <summary>
        /// Every Add goes straight into the caller's list.
        /// </summary>
        private readonly IList list;

        public ReceiptBuilder(IList list)
        {
            this.list = list;
        }

        /// <summary>
        /// In the DocumentPrinter form, FONT1 is reset first, then alignment, bold and font follow,
        /// and a null bold or font skips that step. For example, boldSize 2 with fontType 3 adds
        /// BOLD2 then FONT3 before the STR entry. In the PRTF form the text is wrapped in PRTF(@)
        /// entries, and a null fontType writes PRTF(FONT,).
        /// </summary>
        public void AddRichString(string text, int? fontType = 1, int? boldSize = 1, Alignment alignment = Alignment.Left, string strModifier = "")
        {

            if (typeof(T) == typeof(DocumentPrinter))
            {
                list.Add(DocumentPrinter.GetContent("FONT", "FONT1"));

                switch (alignment)
                {
                    case Alignment.Left:
                        list.Add(DocumentPrinter.GetContent("FORMAT", "LEFT"));
                        break;

                    case Alignment.Middle:
                        list.Add(DocumentPrinter.GetContent("FORMAT", "CENTER"));
                        break;

                    case Alignment.Right:
                        list.Add(DocumentPrinter.GetContent("FORMAT", "RIGHT"));
                        break;
                }

                if (boldSize.HasValue)
                {
                    list.Add(DocumentPrinter.GetContent("FONT", "BOLD" + boldSize.Value));
                }
                if (fontType.HasValue)
                {
                    list.Add(DocumentPrinter.GetContent("FONT", "FONT" + fontType));
                }

                list.Add(DocumentPrinter.GetContent("STR", strModifier, text));
            }
            else
            {
                list.Add($"PRTF(@)");

                switch (alignment)
                {
                    case Alignment.Left:
                        list.Add($"PRTF(ALIGN,L)");
                        break;

                    case Alignment.Middle:
                        list.Add($"PRTF(ALIGN,C)");
                        break;

                    case Alignment.Right:
                        list.Add($"PRTF(ALIGN,R)");
                        break;
                }

                if (boldSize.HasValue)
                {
                    list.Add($"PRTF(BOLD1,{boldSize})");
                }

                list.Add($"PRTF(FONT,{fontType})");
                list.Add($"{text}");
                list.Add($"PRTF(@)");
            }
        }

        /// <summary>
        /// Both texts go into one STR entry, joined by "|", with the ALIGNDOUBLE modifier. Any T
        /// other than DocumentPrinter adds nothing.
        /// </summary>
        public void AddDoubleAlignmentRichString(string text1, string text2, int? fontType = 1, int? boldSize = 1)
        {

            if (typeof(T) == typeof(DocumentPrinter))
            {
                list.Add(DocumentPrinter.GetContent("FONT", "FONT1"));

                if (boldSize.HasValue)
                {
                    list.Add(DocumentPrinter.GetContent("FONT", "BOLD" + boldSize.Value));
                }
                if (fontType.HasValue)
                {
                    list.Add(DocumentPrinter.GetContent("FONT", "FONT" + fontType));
                }

                list.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", text1 + "|" + text2));
            }
        }

        /// <summary>
        /// Adds count separator lines, so a count of 0 or less adds none.
        /// </summary>
        public void AddLine(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {

                if (typeof(T) != typeof(DocumentPrinter))
                {
                    list.Add($"------------------------------------------");
                }
                else
                {
                    list.Add(DocumentPrinter.GetContent("STR", "LINE1"));

                }
            }
        }

        public void AddDobuleLine()
        {

            list.Add(DocumentPrinter.GetContent("STR", "LINE2"));
        }

        /// <summary>
        /// In the DocumentPrinter form each blank line is three entries: FONT2, a NEAR format and
        /// an empty STR.
        /// </summary>
        public void AddEmptyLine(int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                if (typeof(T) != typeof(DocumentPrinter))
                {
                    list.Add($"");
                }
                else
                {
                    list.Add(DocumentPrinter.GetContent("FONT", "FONT2"));
                    list.Add(DocumentPrinter.GetContent("FORMAT", "NEAR"));
                    list.Add(DocumentPrinter.GetContent("STR", "",""));
                }
            }
        }

        /// <summary>
        /// Only the WinRawPrinter form gets the six-line feed and the cut. Any other T adds
        /// nothing.
        /// </summary>
        public void CutPrint()
        {
            if (typeof(T) == typeof(WinRawPrinter))
            {
                list.Add($"PRTF(LINEFEED,6)");
                list.Add($"PRTF(CUT,F)");
            }
        }

        /// <summary>
        /// The logo entry is added only when that config flag equals "1". Each text line after the
        /// name is skipped when its config values are empty, and the three-value line joins them
        /// with spaces.
        /// </summary>
        public void AddHeader()
        {
            if (ZENMETOR.Util.clsConfig.codevals("CF120", 1) == "1")
            {
                list.Add(DocumentPrinter.GetContent("IMAGE")); // Logo
            }

            list.Add(DocumentPrinter.GetContent("FORMAT", "CENTER"));
            list.Add(DocumentPrinter.GetContent("FONT", "FONT2"));
            list.Add(DocumentPrinter.GetContent("STR", "", ZENMETOR.Util.clsConfig.codevals("CF100", 1))); //Resturant Name

            list.Add(DocumentPrinter.GetContent("FONT", "FONT1"));
            if (ZENMETOR.Util.clsConfig.codevals("CF100", 4).Length > 0)
                list.Add(DocumentPrinter.GetContent("STR", "", ZENMETOR.Util.clsConfig.codevals("CF100", 4))); //Resturant Address

            if ((ZENMETOR.Util.clsConfig.codevals("CF100", 11).Length > 0 ||
                ZENMETOR.Util.clsConfig.codevals("CF100", 12).Length > 0) ||
                ZENMETOR.Util.clsConfig.codevals("CF100", 5).Length > 0)
                list.Add(DocumentPrinter.GetContent("STR", "", $"{ZENMETOR.Util.clsConfig.codevals("CF100", 11)} {ZENMETOR.Util.clsConfig.codevals("CF100", 12)} {ZENMETOR.Util.clsConfig.codevals("CF100", 5)}"));//Resturant Tel

            if (ZENMETOR.Util.clsConfig.codevals("SR102", 1).Length > 0)
                list.Add(DocumentPrinter.GetContent("STR", "", ZENMETOR.Util.clsConfig.codevals("SR102", 1)));//Resturant URL
        }

        public void AddImage(Image image, Alignment alignment)
        {
            // The image goes into the entry as Base64. Middle adds CENTER_X, while Left and Right
            // both add no position.
            list.Add(DocumentPrinter.GetContent("DIRECTIMAGE", Convert.ToBase64String(Util.ImageToByte(image)), alignment == Alignment.Middle ? "CENTER_X" : ""));
        }
    }
}
