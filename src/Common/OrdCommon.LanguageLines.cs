/*
 * Appends receipt lines to a caller-supplied print list, mostly as translated labels with optional
 * values. Text of the form "label:value" is split so that only the label goes through
 * PrintTranslation, with the value re-attached after " : ". Secondary-language output only happens
 * while PrintTranslation.CanPrintInSecondLanguage is set, and some secondary lines drop purely
 * numeric values. The file also looks up an item's second name when Arabic is one of the POS
 * languages, counts list rows by serial number, prints a per-item tax line chosen by CF109 config
 * items, and holds card slip texts and enums.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Threading;
using System.Windows.Forms;
using ZENMETOR.Util;
using Microsoft.CSharp.RuntimeBinder;
using POPsAPI.Helper;
using POPsServiceClient;
using PrintXP;
using Font = System.Drawing.Font;
using String = System.String;
using Timer = System.Threading.Timer;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        #region  Printing Helper

        /// <summary>
        /// Only the part before the first colon is translated. For "Table: 12" the label becomes
        /// "Table" and the value " 12", giving the translated label plus " : " plus " 12". Text
        /// without a colon is translated whole with no separator.
        /// </summary>
        public void PrintLineInPrimaryLanguage(IList arr, string word, int? font = null, int? bold = null, Alignment ailgnmet = Alignment.Left)
        {
            var builder = new ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter>(arr);

            var spc = "";
            var _word = word;
            var val = "";
            if (word.Trim().Contains(":"))
            {
                spc = " : ";
                _word = word.Split(':')[0].Trim();
                // Only the text between the first and second colon is kept. Leading spaces are not
                // trimmed, so the value keeps its own spacing.
                val = word.Split(':')[1];
            }

            builder.AddRichString(PrintTranslation.GetWordByPrimaryLanguage(_word) + spc + val, font, bold, ailgnmet, "");
        }

        /// <summary>
        /// Prints nothing unless a second language is enabled. It splits the text the same way as
        /// the primary-language version.
        /// </summary>
        public void PrintLineInSecondaryLanguage(IList arr, string word, int? font = null, int? bold = null, Alignment ailgnmet = Alignment.Left)
        {
            var builder = new ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter>(arr);

            if (PrintTranslation.CanPrintInSecondLanguage)
            {
                var spc = "";
                var _word = word;
                var val = "";
                if (word.Trim().Contains(":"))
                {
                    spc = " : ";
                    _word = word.Split(':')[0].Trim();
                    val = word.Split(':')[1];
                }

                var origVal = val;
                double outVal = 0;
                // Numeric values are blanked on the secondary line. For "Total: 12.50" it prints
                // the translated "Total" followed by " : " and nothing after it.
                if (double.TryParse(val, out outVal))
                {
                    origVal = "";
                }

                builder.AddRichString(PrintTranslation.GetWordBySecondaryLanguage(_word) + spc + origVal, font, bold, ailgnmet, "");
            }
        }

        /// <summary>
        /// When allowed, the secondary-language line is added before the primary one, so it appears
        /// first.
        /// </summary>
        public void PrintDoubleLineInTwoLanguages(List<string[]> arr, string word, string second, int? font = null, int? bold = null)
        {
            var builder = new ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter>(arr);

            var spc = "";
            // The separator is only used when the value itself starts with a colon. ": 5.00"
            // becomes " : " with " 5.00" right-aligned; "5.00" stays as it is with no separator.
            if (second.Trim().StartsWith(":"))
            {
                spc = " : ";
                second = second.Split(':')[1];
            }

            if (PrintTranslation.CanPrintInSecondLanguage)
            {
                var origVal = second;
                double outVal = 0;
                // Like the single-line secondary print, a numeric value is only shown on the
                // primary-language line.
                if (double.TryParse(second, out outVal))
                {
                    origVal = "";
                }

                builder
                    .AddDoubleAlignmentRichString(PrintTranslation.GetWordBySecondaryLanguage(word) + spc, origVal, font, bold);
            }

            builder
                .AddDoubleAlignmentRichString(PrintTranslation.GetWordByPrimaryLanguage(word) + spc, second, font, bold);
        }

        public void PrintDoubleLineInPrimaryLanguage(IList arr, string word, string second, int? font = null, int? bold = null)
        {
            var builder = new ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter>(arr);
            var spc = "";
            if (second.Trim().StartsWith(":"))
            {
                spc = " : ";
                second = second.Split(':')[1];
            }

            builder
                .AddDoubleAlignmentRichString(PrintTranslation.GetWordByPrimaryLanguage(word) + spc, second, font, bold);
        }

        /// <summary>
        /// Unlike PrintDoubleLineInTwoLanguages, this keeps numeric values on the secondary line.
        /// </summary>
        public void PrintDoubleLineInSecoundLanguage(IList arr, string word, string second, int? font = null, int? bold = null)
        {
            if (PrintTranslation.CanPrintInSecondLanguage)
            {
                var builder = new ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter>(arr);

                var spc = "";
                if (second.Trim().StartsWith(":"))
                {
                    spc = " : ";
                    second = second.Split(':')[1];
                }

                builder
                    .AddDoubleAlignmentRichString(PrintTranslation.GetWordBySecondaryLanguage(word) + spc, second, font, bold);
            }
        }
        /// <summary>
        /// The label is the configured print message for langID rather than a translated word, yet
        /// it is still gated by the second-language flag.
        /// </summary>
        public void PrintDoubleLineInUSRLanguage(IList arr, string langID, string second, int? font = null, int? bold = null)
        {
            if (PrintTranslation.CanPrintInSecondLanguage)
            {
                var builder = new ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter>(arr);

                var spc = "";
                if (second.Trim().StartsWith(":"))
                {
                    spc = " : ";
                    second = second.Split(':')[1];
                }

                builder
                    .AddDoubleAlignmentRichString(clsConfig.getprintmsg(langID, true) + spc, second, font, bold);
            }
        }

        public void PrintSecondNameOfItem(List<string[]> arr, string item)
        {
            var builder = new ReceiptBuilder<PrintXP.POSPrinter.DocumentPrinter>(arr);
            // The second name is only printed when Arabic is either the primary or the secondary
            // POS language.
            if (PrintTranslation.Current2ndPOSLanguage == "ARA" || PrintTranslation.CurrentPOSLanguage == "ARA")
            {
                // Single quotes are doubled so that an item name such as "Chef's Salad" stays
                // inside the SQL string literal.
                var safeItem = item?.Replace("'", "''");
                var name2 = clsDBProcess.DBSelect($"select NAME2 from ITEM where NAME1='{safeItem}'",true);
                // The line is only added when a second name exists. It is indented four spaces and
                // passed font 2 and bold 3.
                if (!string.IsNullOrEmpty(name2.Trim()))
                {
                    builder.AddDoubleAlignmentRichString("    " + name2, "", 2, 3);
                }
            }
        }

        /// <summary>
        /// Counts rows whose fourth field (index 3) equals sno and returns that count minus one.
        /// Three matching rows give 2, and no match gives -1. Each element is cast to string[], so
        /// any other element type throws InvalidCastException.
        /// </summary>
        public int HasModifier(ArrayList lists, string itemName, string sno)
        {
            var i = 0;
            foreach (var item in lists)
            {
                if (((string[]) item)[3] == sno)
                    i++;
            }
            return i - 1;
        }

        #endregion

        #region Itempluc

        #region  Default Value

        /// <summary>
        /// The trailing "\n" characters add blank lines after the text when it is printed.
        /// </summary>
        private static string strAgreementMsg = "The Issuer of the Card identified on this item is authorized to pay the amount shown as '" +
                                               "total" +
                                               "' upon proper presentation. I promise to pay such total (together with any other charges due thereon) subject to and in accordance with the agreement governing the use of such Card." + "\n\n\n\n\n\n";
        private static string strRefundMsg = "I request that the above Cardholder account be credited with the amount shown as „" +
                                            "total" +
                                            "‟ because of the return of, or adjustments on, the goods, services, or other items of value described, and authorize the bank to which this credit slip is delivered to charge my account in accordance with my agreement with such bank." + "\n\n\n\n\n\n";
        private static string strAgreementMsg_NETePay = "I AGREE TO PAY THE ABOVE TOTAL AMOUNT ACCORDING TO CARD ISSUER AGREEMENT (MERCHANT AGREEMENT IF CREDIT VOUCHER) \n\n";
        private static string strRefundMsg_NETePay = "I AGREE TO PAY THE ABOVE TOTAL AMOUNT ACCORDING TO CARD ISSUER AGREEMENT (MERCHANT AGREEMENT IF CREDIT VOUCHER) \n\n";
        private static string strAgreementMsg_NETePay_PIN = "BY ENTERING A VERIFIED PIN, CARDHOLDER AGREES TO PAY ISSUER SUCH TOTAL IN ACCORDANCE WITH ISSUER\'S AGREEMENT WITH CARDHOLDER \n\n";
        private static string strRefundMsg_NETePay_PIN = "BY ENTERING A VERIFIED PIN, CARDHOLDER AGREES TO PAY ISSUER SUCH TOTAL IN ACCORDANCE WITH ISSUER\'S AGREEMENT WITH CARDHOLDER \n\n";
        private static string strRefundPolicytMsg = "If your order is incorrect, we will replace or refund your purchase the same day.\nRetain this copy for statement validation\n.";
        private static string strSignExempt = "*** No Signature Required ***";

        #endregion

        #region Enum

        public enum OrderFormState
        {
            LOADING,
            LOADED,
            CLOSED
        }
        public enum TableCheckLockType
        {
            Table, CheckNO, Both
        }
        //Print Type
        public enum PrintTarget
        {
            EMPTY,
            MERCHANT,
            CUSTOMER
        }
        /// <summary>
        /// Every member is a separate bit, including NONE_CHARGE, which is 0x01 rather than zero. A
        /// combination such as PERCENT_CHARGE | AUTO is therefore 0x0A.
        /// </summary>
        [Flags]
        enum APPLY_CHARGE
        {
            NONE_CHARGE = 0x01,
            PERCENT_CHARGE = 0x02,
            AMOUNT_CHARGE = 0x04,
            AUTO = 0x08,
            MANUAL = 0x10,
            EXCEPT = 0x20
        }
        //Charge Type
        enum CHARGE_TYPE
        {
            SURCHARGE,
            DELIVERY_CHARGE
        }
        #endregion

        /// <summary>
        /// Runs only when CF109 item 19 is "1". CF109 item 20 then picks which of the three taxes
        /// to show.
        /// </summary>
        private void PrintItemTax(DataRow curow, List<string[]> _arr)
        {
            if (clsConfig.codevals("CF109", item: 19) == "1")
            {
                var k = clsConfig.codevals("CF109", item: 20);
                // Only 1 to 3 are accepted, and anything else adds no line. For "2" the name comes
                // from Tax2Name and the amount from column TAX2.
                if (!string.IsNullOrEmpty(k) && k.str2int32() > 0 &&
                    k.str2int32() < 4)
                {
                    var taxName = String.Empty;
                    Models.TaxInfo taxInfo = Helper.Util.GetTaxesInfo();
                    switch (k)
                    {
                        case "1":
                            taxName = taxInfo.Tax1Name;
                            break;
                        case "2":
                            taxName = taxInfo.Tax2Name;
                            break;
                        case "3":
                            taxName = taxInfo.Tax3Name;
                            break;
                    }

                    // The tax name is indented three spaces. The row's tax value is converted to
                    // float and formatted with the configured price format, then added as a
                    // two-column aligned line.
                    _arr.Add(PrintXP.POSPrinter.DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content("   " + taxName, curow["TAX" + k]?.ToString().str2float().ToString(Helper.Util.GetPriceFormat()))));
                }
            }
        }
        #endregion
    }
}
