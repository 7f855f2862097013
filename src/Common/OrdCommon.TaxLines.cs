using ZENMETOR.Util;
using Models;
using PrintXP.POSPrinter;
using POPsAPI.Helper;
using POPsMiddleEast_Certify.Helper;
using POPsServiceClient;
using System;
using System.Collections;
using System.Collections.Generic;
using Util = POPsAPI.Helper.Util;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// 印刷時、稅金情報用共通処理
        /// </summary>
        /// <param name="arr">印刷文字列、PrintData</param>
        /// <param name="taxes">稅金種類、TaxInfo</param>
        /// <param name="tax1">稅１金額、用於外稅印刷</param>
        /// <param name="tax2">稅２金額、用於外稅印刷</param>
        /// <param name="tax3">稅３金額、用於外稅印刷</param>
        private void WriteTaxValues(List<string[]> arr, TaxInfo taxes, double tax1, double tax2, double tax3, double delChargeTax, double surchargeTax)
        {
            // Surcharge tax is split across the taxes that include it in proportion to each rate
            // over the summed rate. Example: rates 5 and 10, sum 15, surcharge tax 3 gives tax1 +1
            // and tax2 +2. The sum covers every tax, so a share that excludes a tax is not
            // redistributed.
            if (taxes.Tax1IncludeSurcharge)
                tax1 += surchargeTax * (taxes.Tax1Rate / taxes.GetSumTaxRate());
            if (taxes.Tax2IncludeSurcharge)
                tax2 += surchargeTax * (taxes.Tax2Rate / taxes.GetSumTaxRate());
            if (taxes.Tax3IncludeSurcharge)
                tax3 += surchargeTax * (taxes.Tax3Rate / taxes.GetSumTaxRate());

            // Delivery charge tax is apportioned the same way as surcharge tax, by rate over the
            // summed rate, and added on top of the surcharge share.
            if (taxes.Tax1IncludeDelCharge)
                tax1 += delChargeTax * (taxes.Tax1Rate / taxes.GetSumTaxRate());
            if (taxes.Tax2IncludeDelCharge)
                tax2 += delChargeTax * (taxes.Tax2Rate / taxes.GetSumTaxRate());
            if (taxes.Tax3IncludeDelCharge)
                tax3 += delChargeTax * (taxes.Tax3Rate / taxes.GetSumTaxRate());

            // A hidden tax still prints when its amount, including the added shares, is above
            // zero. A visible tax prints even at zero.
            if ((!taxes.Tax1Hide) || (tax1 > 0))
            {
                // The first line is a label printed in the USR language and the second is the tax
                // name with its amount in the primary language.
                PrintDoubleLineInUSRLanguage(arr, "1701", "");//taxNum = 1
                PrintDoubleLineInPrimaryLanguage(arr, taxes.Tax1Name, " : " + tax1.ToString(Util.GetPriceFormat()));
            }
            if ((!taxes.Tax2Hide) || (tax2 > 0))
            {
                PrintDoubleLineInUSRLanguage(arr, "1702", "");//taxNum = 2
                PrintDoubleLineInPrimaryLanguage(arr, taxes.Tax2Name, " : " + tax2.ToString(Util.GetPriceFormat()));
            }
            if ((!taxes.Tax3Hide) || (tax3 > 0))
            {
                PrintDoubleLineInUSRLanguage(arr, "1703", "");//taxNum = 3
                PrintDoubleLineInPrimaryLanguage(arr, taxes.Tax3Name, " : " + tax3.ToString(Util.GetPriceFormat()));
            }
        }

        /// <summary>
        /// 印刷時、稅ID用共通処理
        /// </summary>
        /// <param name="arr">印刷文字列、PrintData</param>
        /// <param name="taxesInfo">稅情報、TaxInfo</param>
        /// <returns>稅ID件数が１件以上場合、true</returns>
        private bool WriteTaxIDs(IList arr, TaxInfo taxesInfo)
        {
            // The result is true if at least one tax ID line was printed, and false when every ID
            // is blank or its tax is hidden.
            bool ret = false;

            // A tax ID prints only when it is not blank and its tax is not hidden. Unlike the
            // amounts, there is no override for a hidden tax.
            if ((!string.IsNullOrWhiteSpace(taxesInfo.Tax1ID)) && (!taxesInfo.Tax1Hide))
            {
                if (PrintTIN(arr, clsConfig.getprintmsg("6461"), taxesInfo.Tax1ID))
                    ret = true;
            }
            if ((!string.IsNullOrWhiteSpace(taxesInfo.Tax2ID)) && (!taxesInfo.Tax2Hide))
            {
                if (PrintTIN(arr, clsConfig.getprintmsg("6462"), taxesInfo.Tax2ID))
                    ret = true;
            }
            if ((!string.IsNullOrWhiteSpace(taxesInfo.Tax3ID)) && (!taxesInfo.Tax3Hide))
            {
                if (PrintTIN(arr, clsConfig.getprintmsg("6463"), taxesInfo.Tax3ID))
                    ret = true;
            }

            return ret;

        }

        /// <summary>
        /// 印刷時、稅ID用共通処理（1件）
        /// </summary>
        /// <param name="arr"></param>
        /// <param name="taxName">稅名称</param>
        /// <param name="taxID">稅ID</param>
        /// <returns>稅ID未入力場合、falase</returns>
        private bool PrintTIN(IList arr, string taxName, string taxID)
        {
            // Callers already reject whitespace-only IDs, so only a null or empty ID reaches the
            // false branch here.
            if (!string.IsNullOrEmpty(taxID))
            {
                // Print content rows get the two-language line; a list of text lines (MakeSaleBill's)
                // gets a text line as wide as its others.
                if (arr is List<string[]> rows)
                    PrintDoubleLineInTwoLanguages(rows, taxName, ":" + taxID);
                else
                    arr.Add(aligndouble(taxName, " : ", taxID, 42));
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Builds and prints one declined-payment slip to the R00 printer. prnType "M" prints the
        /// text for message 6252, and any other value prints the text for 6251.
        /// </summary>
        public void DeclinedPrint(PAYINFO _payinfo, string prnType)
        {
            List<string[]> prnData = new List<string[]>();
            prnData.Clear();
            prnData.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
            prnData.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));            
            prnData.Add(DocumentPrinter.GetContent("STR", "STORENAME", clsConfig.codevals("CF100", 1)));
            prnData.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            // Each optional store header line from CF100 is printed only when it is not empty.
            if (clsConfig.codevals("CF100", 4).Length > 0)
                prnData.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 4)));
            // These three CF100 fields share one line with single spaces between them. The line
            // prints if any one of them is set, so missing fields can leave extra spaces.
            if (clsConfig.codevals("CF100", 11).Length > 0 || clsConfig.codevals("CF100", 12).Length > 0 || clsConfig.codevals("CF100", 5).Length > 0)
                prnData.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 11) + " " + clsConfig.codevals("CF100", 12) + " " + clsConfig.codevals("CF100", 5)));
            if (clsConfig.codevals("CF100", 6).Length > 0)
                prnData.Add(DocumentPrinter.GetContent("STR", "", clsConfig.codevals("CF100", 6)));

            // Demo activations get a reversed banner line, then the font is restored and a blank
            // line is added.
            if (POPsMiddleEast_Certify.Helper.ActiviationHelper.GetInfo().Type == KeyStatus.Demo)
            {
                prnData.Add(DocumentPrinter.GetContent("FONT", "BOLD5", ""));
                prnData.Add(DocumentPrinter.GetContent("STR", "REVR", "This is demo version.   "));
                prnData.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                prnData.Add(DocumentPrinter.GetContent("STR", "", ""));
            }

            prnData.Add(DocumentPrinter.GetContent("FONT", "FONT2", ""));
            prnData.Add(DocumentPrinter.GetContent("STR", "", _payinfo.TranType));
            // The merchant, time and POS ID, and the transaction and approval numbers print only
            // for VN103 when an approval date is present.
            if (_payinfo.vncode == "VN103" && !string.IsNullOrEmpty(_payinfo.strappdate))
            {
                prnData.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                prnData.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
                prnData.Add(DocumentPrinter.GetContent("STR", "", ""));
                prnData.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6255") + " : " + _payinfo.MerchantID));
                prnData.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
                prnData.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(DateTime.Now.ToString(), clsConfig.getprintmsg("6256") + " : " + clsUtil.getposid())));
                prnData.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6225") + " #: " + _payinfo.strTroutID, clsConfig.getprintmsg("6257") + " #: " + _payinfo.strappno)));
            }
            prnData.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            prnData.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(_payinfo.TenderType + clsConfig.getprintmsg("5198") + " : ", _payinfo.ApprovedAmount)));
            prnData.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            // VN102 always prints the EntryMethod value as given. Other codes choose a fixed
            // message from the Swiped, Chip and boolTerminal flags.
            if (_payinfo.vncode == "VN102")
            {
                prnData.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", _payinfo.EntryMethod)));
            }
            else
            {
                // Swiped takes precedence over Chip when both are set.
                if (_payinfo.Swiped)
                {
                    // For VN103, a chip fallback swipe keeps its specific EntryMethod text instead
                    // of the generic swipe message.
                    if (_payinfo.vncode == "VN103" && _payinfo.EntryMethod == "CHIP FALLBACK/SWIPED")
                    {
                        prnData.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", _payinfo.EntryMethod)));
                    }
                    else
                    {
                        prnData.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("6236"))));
                    }
                }
                else if (_payinfo.Chip)
                {
                    prnData.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("6237"))));
                }
                else if (!_payinfo.Swiped && !_payinfo.Chip && boolTerminal)
                {
                    prnData.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("6238"))));
                }
                else
                {
                    prnData.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6235") + " : ", clsConfig.getprintmsg("5249"))));
                }
            }
            // The card number line is omitted when empty, but the card name and auth code lines
            // always print, even when blank.
            if (!string.IsNullOrEmpty(_payinfo.strcardno))
                prnData.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6239") + " : ", _payinfo.strcardno)));
            prnData.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6241") + " : ", _payinfo.strcpname)));
            prnData.Add(DocumentPrinter.GetContent("STR", "ALIGNDOUBLE", Str2Content(clsConfig.getprintmsg("6243") + " : ", _payinfo.AuthCode)));
            prnData.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
            prnData.Add(DocumentPrinter.GetContent("FONT", "BOLD5", ""));
            prnData.Add(DocumentPrinter.GetContent("STR", "", ""));
            prnData.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6258")));
            prnData.Add(DocumentPrinter.GetContent("FONT", "FONT1", ""));
            prnData.Add(DocumentPrinter.GetContent("FORMAT", "NEAR", ""));
            // EMV tag lines print only for VN103 chip transactions.
            if (_payinfo.vncode == "VN103" && _payinfo.Chip)
            {
                prnData.Add(DocumentPrinter.GetContent("STR", "", ""));
                prnData.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6250") + " :" + _payinfo.ApplicationLabel));
                prnData.Add(DocumentPrinter.GetContent("STR", "", "AID :" + _payinfo.AID));
                prnData.Add(DocumentPrinter.GetContent("STR", "", "TVR :" + _payinfo.TVR));
                prnData.Add(DocumentPrinter.GetContent("STR", "", "IAD :" + _payinfo.IAD));
                prnData.Add(DocumentPrinter.GetContent("STR", "", "TSI :" + _payinfo.TSI));
                prnData.Add(DocumentPrinter.GetContent("STR", "", "ARC :" + _payinfo.ARC));
                prnData.Add(DocumentPrinter.GetContent("STR", "", "CVM :" + _payinfo.CVM));
            }
            prnData.Add(DocumentPrinter.GetContent("STR", "", ""));
            prnData.Add(DocumentPrinter.GetContent("FORMAT", "CENTER", ""));
            if (prnType == "M")
            {
                prnData.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6252")));
            }
            else
            {
                prnData.Add(DocumentPrinter.GetContent("STR", "", clsConfig.getprintmsg("6251")));
            }
            PrintXP.POSPrinter.DocumentPrinter docPrint = new PrintXP.POSPrinter.DocumentPrinter(string.Format("{0}", clsConfig.GetPORT("R00")), CALDEFEN.clsPOSPrint.PRINTTYPE.PRINTERONLY, "R00");
            // Exactly one copy is printed per call.
            int prnCopyCnt = 1;
            docPrint.PrintData(prnData, prnCopyCnt);
            // The printer is disposed right after printing. If PrintData throws, Dispose is
            // skipped because there is no using or finally block.
            docPrint.Dispose();
            prnData.Clear();
        }
    }
}
