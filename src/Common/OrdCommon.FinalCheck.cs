/*
 * Builds a sale's final check receipt, taking the direct path when a receipt image is requested
 * (first overload only) or the R00 port has a print driver or is set to email.
 */
using System.Collections;
using System.Drawing;
using ZENMETOR.Util;
using Models;
using Models.Enum;
using PrintXP.POSPrinter;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        public Bitmap MakeFinalCheck(string _saledate_checkno, ArrayList _al, string _type, PAYINFO _pay, PrintTypeEnum _enmPrintType, double remBalance,string vncode, bool getReceiptImage, string posID = null)
        {
            // Doubling single quotes keeps an apostrophe from ending the SQL string literal early;
            // a null check number stays null.
            string safeCheckNo = _saledate_checkno == null ? null : _saledate_checkno.Replace("'", "''");
            string buff = ZENMETOR.Util.clsDBProcess.DBSelect("select hdate+hno from sale_h where check_link = '" + safeCheckNo + "'", true);

            if (getReceiptImage || DocumentPrinter.CheckPrintDriver(clsConfig.GetPORT("R00")) || clsConfig.GetPORT("R00").ToLower() == "email")
            {
                // The query result is split as eight characters of date then four of number; a
                // result shorter than twelve characters makes Substring throw.
                return Direct_MakeFinalCheck(buff.Substring(0, 8), buff.Substring(8, 4), _type, _pay, false, _enmPrintType, false, true, remBalance, vncode, m_tinfo, posID ?? clsUtil.getposid(), getReceiptImage);
            }

            // No image is built when neither condition holds, so callers must handle null.
            return null;
        }

        public void MakeFinalCheck(string _hdate, string _hno, ArrayList _al, PAYINFO _pay, bool _reprint, PrintTypeEnum _enmPrintType, bool Customer)
        {
            if (DocumentPrinter.CheckPrintDriver(clsConfig.GetPORT("R00")) || clsConfig.GetPORT("R00").ToLower() == "email")
                Direct_MakeFinalCheck(_hdate, _hno, "", _pay, _reprint, _enmPrintType, false, Customer, 0d, "", m_tinfo, clsUtil.getposid(), false);
            else
                MakeFinalCheck(_hdate, _hno, _al, "", _pay, _reprint, _enmPrintType, false, Customer, 0d, "", false);
        }

    }
}
