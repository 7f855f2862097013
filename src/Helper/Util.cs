/*
 * Static helpers that the rest of the program calls to read configuration, orders, taxes,
 * currencies and discounts, and to format, compress, hash and convert images. Most lookups build
 * SQL text by concatenation and pass string arguments through EscapeSql, which doubles single
 * quotes. They then hand the text to clsDBProcess and read back either one scalar string or a
 * filled DataTable or DataSet. The order queries share AppendOrderQueryCondition, which adds the
 * same ORDER_H join and filters after each SELECT, so GetOrdersDetails can fetch four result sets
 * in one batch. The only mutable state is the wait form in _waitForm: ShowPleaseWait sets it, and
 * HidePleaseWait clears it, including when ShowMessageDialog calls it. UpdateTableCharge combines
 * the private TAB_INFORMATION readers to work out a table charge and write it back to ORDER_H.
 */
using ZENMETOR.Util;
using Models;
using Models.Enum;
using Models.Interface;
using POPsAPI.Common;
using POPsAPI.Repositories;
using POPsAPI.Serializers;
using PrintXP.POSPrinter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace POPsAPI.Helper
{
    /// <summary>
    /// Stateless apart from _waitForm, so every member is static and callers need no instance;
    /// GetCurrencyFormat and GetValueOrNULL are extension methods on string.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Shared between ShowPleaseWait and HidePleaseWait; null means no wait form is tracked.
        /// Each ShowPleaseWait call replaces the reference with a new form.
        /// </summary>
        private static F_BAS_WAIT _waitForm;

        public static bool IsEnglish(string inputstring)
        {
            // The class accepts letters, digits, space and the listed symbols; inside the brackets
            // ",-=" is a range from comma to equals, so it also admits / : ; and <.
            System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex("[A-Za-z0-9 .,-=+(){}\\[\\]\\\\]");
            // Each match is a single character, so the input passes only when every character
            // matched: "Ab 1" has four matches for length four and returns true. An empty string
            // gives 0 == 0 and also returns true.
            if (reg.Matches(inputstring).Count.Equals(inputstring.Length))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Show ok message dialog.
        /// </summary>
        /// <param name="message">The message.</param>
        public static void ShowMessageDialog(string message)
        {
            // Closes any wait form first, so the modal message is not shown while the wait form is
            // still up.
            HidePleaseWait();

            // The using block disposes the dialog once ShowDialog returns after the user closes
            // it.
            using (var msgForm = new F_BAS_MESSAGE("", message))
            {
                msgForm.ShowDialog();
            }
        }

        /// <summary>
        /// Show please wait.
        /// </summary>
        public static void ShowPleaseWait()
        {
            _waitForm = new F_BAS_WAIT();
            // The form stays referenced in _waitForm until HidePleaseWait closes and disposes it.
            _waitForm.FN_Show();
        }
        public static void HidePleaseWait()
        {
            // Calling this with no wait form open does nothing, so it can be called
            // unconditionally, as ShowMessageDialog does.
            if (_waitForm != null)
            {
                _waitForm.FN_Close();
                _waitForm.Dispose();
                // Clearing the field keeps a second call from closing or disposing the same form
                // again.
                _waitForm = null;
            }
        }
        public static string[] GetCurrency()
        {
            List<string> currency = new List<string>();
            // Walks every specific culture and collects the ISO currency code of its region; many
            // cultures share a region or currency, hence the Contains check.
            foreach (CultureInfo cInfo in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                RegionInfo rInfo = new RegionInfo(cInfo.Name);
                if (!currency.Contains(rInfo.ISOCurrencySymbol))
                {
                    currency.Add(rInfo.ISOCurrencySymbol);
                }
            }
            // Sorted with the default string comparer, so the array is in alphabetical order with
            // each code once, for example "EUR" before "USD".
            return currency.OrderBy(o => o).ToArray();
        }

        public static Models.Enum.SourceTypeEnum GetPlaceType(string _saledate, string _check_no)
        {
            // Looks up the order by sale date and check number; both values are escaped before
            // they are placed in the quoted literals.
            string _source_type = clsDBProcess.DBSelect("SELECT SOURCE_TYPE FROM ORDER_H WHERE SALEDATE = '" + EscapeSql(_saledate) + "' AND CHECK_NO = '" + EscapeSql(_check_no) + "'", true);

            if (!string.IsNullOrEmpty(_source_type))
            {
                // SOURCE_TYPE is stored as a number and cast straight to the enum; non-numeric
                // text makes int.Parse throw a FormatException.
                return (Models.Enum.SourceTypeEnum)int.Parse(_source_type);
            }
            // No row or an empty value gives the enum member with value 0.
            return (Models.Enum.SourceTypeEnum)0;
        }

        /// <summary>
        /// Returns a new dataset with tables from Order_D, ORDER_M, ORDER_K, ORDER_H.
        /// </summary>
        /// <param name="busiType">Busi types</param>
        /// <param name="tableCode">Table code</param>
        /// <param name="saledate">Saledate</param>
        /// <param name="checkNo">Check number</param>
        /// <returns></returns>
        public static DataSet GetOrdersDetails(string[] busiType, string tableCode, string saledate, string checkNo)
        {
            // The four SELECTs are appended to one builder and sent as a single batch, so the
            // DataSet receives four tables in the order they were appended.
            DataSet ds = new DataSet();
            StringBuilder debitQry = new StringBuilder();
            debitQry.AppendLine("SELECT * FROM ORDER_D T1 ");
            // Each SELECT gets its own copy of the ORDER_H join and the same filters, so the
            // detail, M, K and header tables all cover the same set of orders.
            AppendOrderQueryCondition(debitQry, busiType, tableCode, saledate, checkNo);

            debitQry.AppendLine("SELECT * FROM ORDER_M T1 ");
            AppendOrderQueryCondition(debitQry, busiType, tableCode, saledate, checkNo);

            debitQry.AppendLine("SELECT * FROM ORDER_K T1 ");
            AppendOrderQueryCondition(debitQry, busiType, tableCode, saledate, checkNo);

            // The header query also left-joins ORDER_RECEIVED, so an order with no received row
            // still appears and RECEIVED_STATUS is NULL.
            debitQry.AppendLine("SELECT T1.*, R.STATUS AS RECEIVED_STATUS FROM ORDER_H T1 ");
            debitQry.AppendLine("LEFT JOIN ORDER_RECEIVED R on R.TAB_CODE = T1.TAB_CODE AND R.SALEDATE = T1.SALEDATE AND R.CHECK_NO = T1.CHECK_NO");
            AppendOrderQueryCondition(debitQry, busiType, tableCode, saledate, checkNo);

            clsDBProcess.DBSelect(debitQry.ToString(), ds, false);

            // Tables are renamed by position, so these indexes must follow the append order above;
            // the shape of the result relies on DBSelect producing exactly four tables.
            ds.Tables[0].TableName = "ORDER_D";
            ds.Tables[1].TableName = "ORDER_M";
            ds.Tables[2].TableName = "ORDER_K";
            ds.Tables[3].TableName = "ORDER_H";

            return ds;
        }

        public static Dictionary<string, string> GetAllPaymentsMethods()
        {
            DataTable methods = new DataTable();
            // CODE joins the header code and the numeric detail code as text, for example 'PY' and
            // 3 give "PY3", the same form PayTypeToStringType looks up.
            clsDBProcess.DBSelect("SELECT BASH_CODE + CAST(BASD_CODE AS VARCHAR) AS CODE, NAME FROM BAS_D WHERE BASH_CODE = 'PY'", methods, true, true);
            // ToDictionary throws if two rows produce the same CODE.
            return methods.Rows.OfType<DataRow>().ToDictionary(o => o["CODE"].ToString(), o => o["NAME"].ToString());
        }

        /// <summary>
        /// Get date time from database. If column value is null, returns null.
        /// </summary>
        /// <returns></returns>
        public static DateTime? GetMinimumCanInsertIntegration()
        {
            // MIN over no matching rows returns NULL, which comes back as a blank result and is
            // returned as null below.
            string result = clsDBProcess.DBSelect("SELECT MIN(REG_DATE) FROM SALE_H WHERE CAN_INSERT_INTEGRATION = 1", true);

            // DateTime.Parse uses the current culture and throws FormatException on text it cannot
            // read.
            return !string.IsNullOrWhiteSpace(result) ? DateTime.Parse(result) : (DateTime?)null;
        }

        /// <summary>
        /// Append order helper queries.
        /// </summary>
        /// <param name="sbBuilder">String builder instance.</param>
        /// <param name="busiType">Business type.</param>
        /// <param name="tabcode">Tabcode of HDR table.</param>
        /// <param name="saledate">Saledate.</param>
        /// <param name="checkNo">Check number.</param>
        /// <returns></returns>
        private static string AppendOrderQueryCondition(StringBuilder sbBuilder, string[] busiType = null, string tabcode = null, string saledate = null, string checkNo = null)
        {
            // Modifies the caller's builder in place. The T1 alias must be used by the preceding
            // SELECT, and the header is re-joined as H so that the ORDER_H query can use the same
            // filters.
            sbBuilder.AppendLine("INNER JOIN ORDER_H H on H.TAB_CODE = T1.TAB_CODE AND H.SALEDATE = T1.SALEDATE AND H.CHECK_NO = T1.CHECK_NO");
            // "WHERE 1 = 1" lets every optional filter below start with AND, whichever of them are
            // present.
            sbBuilder.AppendLine("WHERE 1 = 1");
            // Null, empty or blank arguments add no filter, so calling with no filters matches
            // every order.
            if (!string.IsNullOrWhiteSpace(tabcode))
            {
                sbBuilder.AppendLine($" AND H.TAB_CODE = '{EscapeSql(tabcode)}'");
            }
            if (!string.IsNullOrWhiteSpace(saledate))
            {
                sbBuilder.AppendLine($" AND H.SALEDATE = '{EscapeSql(saledate)}'");
            }
            if (!string.IsNullOrWhiteSpace(checkNo))
            {
                sbBuilder.AppendLine($" AND H.CHECK_NO = '{EscapeSql(checkNo)}'");
            }
            if (busiType != null && busiType.Length > 0)
            {
                // Each business type is escaped and quoted, for example {"A","B"} becomes " AND
                // H.BUSI_TYPE IN ('A','B')"; an empty array adds no filter rather than an empty IN
                // list.
                string busiTypes = string.Join(",", busiType.Select(o => $"'{EscapeSql(o)}'"));
                sbBuilder.AppendLine($" AND H.BUSI_TYPE IN ({busiTypes})");
            }

            // Returns the builder's whole text, including earlier queries; GetOrdersDetails relies
            // only on the builder being extended.
            return sbBuilder.ToString();
        }

        /// <summary>
        /// Get POPs openning time from database
        /// </summary>
        /// <returns>String'd openning time (HH:mm)</returns>
        public static string GetOpenningTime()
        {
            // Reads the second value of config code CF110 and treats its first four characters as
            // HHmm.
            string result = clsConfig.codevals("CF110", 2);
            // For example "0630" becomes "06:30"; a value shorter than four characters makes
            // Substring throw ArgumentOutOfRangeException.
            return $"{result.Substring(0, 2)}:{result.Substring(2, 2)}";
        }

        /// <summary>
        /// Get item price from ORDER_D.
        /// </summary>
        /// <param name="saleDate">Saledate.</param>
        /// <param name="check_no">Check number.</param>
        /// <param name="sno">Sno.</param>
        /// <param name="lno">Lno.</param>
        /// <returns>Item price.</returns>
        public static string GetItemPrice(string saleDate, string check_no, string sno, string lno)
        {
            // QTY is cast to float so SQL Server divides in floating point, giving a per-unit
            // figure such as 30 / 4 = 7.5 rather than an integer result; a QTY of 0 raises a
            // divide-by-zero error in the query.
            string result = clsDBProcess.DBSelect($"select (PRICE/cast(Qty as float)) from ORDER_D where SALEDATE='{EscapeSql(saleDate)}' and CHECK_NO='{EscapeSql(check_no)}' and SNO='{EscapeSql(sno)}' and LNO='{EscapeSql(lno)}'", true);

            return result;
        }

        /// <summary>
        /// Get item price from ITEM_HEAD/ITEM
        /// </summary>
        /// <param name="item_code"></param>
        /// <param name="priceType"></param>
        /// <returns></returns>
        public static string GetItemPrice(string item_code, Models.Order.ITEM_PRICE priceType = Models.Order.ITEM_PRICE.NORMAL)
        {
            // Every branch calls the same database function and differs only in the one-letter
            // price code passed first.
            string itemPrice = string.Empty;
            switch (priceType)
            {
                case Models.Order.ITEM_PRICE.DRINKHOUR:
                    itemPrice = clsDBProcess.DBSelect(string.Format("select dbo.F_GET_PRICE('{0}','{1}')", "D", EscapeSql(item_code)), true);
                    break;
                case Models.Order.ITEM_PRICE.TAKEOUT:
                    itemPrice = clsDBProcess.DBSelect(string.Format("select dbo.F_GET_PRICE('{0}','{1}')", "T", EscapeSql(item_code)), true);
                    break;
                case Models.Order.ITEM_PRICE.RECEIVE:
                    itemPrice = clsDBProcess.DBSelect(string.Format("select dbo.F_GET_PRICE('{0}','{1}')", "R", EscapeSql(item_code)), true);
                    break;
                case Models.Order.ITEM_PRICE.COURSE:
                    itemPrice = clsDBProcess.DBSelect(string.Format("select dbo.F_GET_PRICE('{0}','{1}')", "C", EscapeSql(item_code)), true);
                    break;
                default:
                    // NORMAL and any enum value not listed above use "." as the price code.
                    itemPrice = clsDBProcess.DBSelect(string.Format("select dbo.F_GET_PRICE('{0}','{1}')", ".", EscapeSql(item_code)), true);
                    break;
            }

            return itemPrice;
        }

        /// <summary>
        /// Prints in receipt printer
        /// </summary>
        /// <param name="list">Content to be printed</param>
        /// <param name="copy">Amount of copies</param>
        public static void PrintInReceiptPrinter(List<string[]> list, int copy)
        {
            // The printer is opened on the port configured for device "R00", and "R00" is passed
            // again as the device key.
            DocumentPrinter printer = new DocumentPrinter(string.Format("{0}", clsConfig.GetPORT("R00")), CALDEFEN.clsPOSPrint.PRINTTYPE.Posprint, "R00");
            printer.PrintData(list, copy);
            // Dispose is called only after PrintData returns normally; an exception from PrintData
            // skips it.
            printer.Dispose();
        }

        /// <summary>
        /// Retrieves tax name based on its code.
        /// </summary>
        /// <param name="basdCode">Tax code.</param>
        /// <returns>Tax name.</returns>
        internal static string GetTaxName(string basdCode)
        {
            // Reads FILED1 of the CF row with the given code, the same column GetTaxesInfo reads
            // as TAXNAME for codes 101 to 103.
            return clsDBProcess.DBSelect($"SELECT FILED1 FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '{EscapeSql(basdCode)}'", true);
        }

        /// <summary>
        /// [LOCAL]
        /// Verifica se a mesa está locked
        /// </summary>
        /// <param name="tabCode"></param>
        /// <param name="saledate"></param>
        /// <param name="checkNo"></param>
        /// <returns></returns>
        internal static string IsLock(string tabCode, string saledate, string checkNo, OrdCommon.TableCheckLockType checkTableLock)
        {
            // A null table code is replaced by "1000" before the check; an empty string is passed
            // on unchanged.
            if (tabCode == null)
                tabCode = "1000";

            CLS_COMMON clsCommon = new CLS_COMMON();
            // The result string of FN_LockCheck is returned as is, and the fixed -100 argument is
            // passed through untouched.
            return clsCommon.FN_LockCheck(tabCode, saledate, checkNo, -100, checkTableLock);
        }

        internal static PosTypeEnum? GetPosTypeByDeviceNumber(string deviceNumber)
        {
            StringBuilder sqlDeviceNumber = new StringBuilder();
            // Device number leads to POS_LICENSE, then POS_ID to POS, and its POSTYPE is the value
            // read back.
            sqlDeviceNumber.AppendLine("SELECT P.POSTYPE FROM POS_LICENSE PL ");
            sqlDeviceNumber.AppendLine("INNER JOIN POS P ON PL.POS_ID = P.POS_ID ");
            sqlDeviceNumber.AppendLine($"WHERE PL.DEVICE_NUMBER = '{EscapeSql(deviceNumber)}'  ");
            string strType = clsDBProcess.DBSelect(sqlDeviceNumber.ToString(), true);
            // Returns null when no licence row matches or POSTYPE is not an integer; any integer
            // is cast, even one with no named enum member.
            if (!string.IsNullOrWhiteSpace(strType) && int.TryParse(strType, out int intPosType))
                return (PosTypeEnum)intPosType;

            return null;
        }

        public static string GetPagerNumber(string saleDate, string checkNo)
        {
            return clsDBProcess.DBSelect($"SELECT PAGER_NO FROM ORDER_H WHERE SALEDATE = '{EscapeSql(saleDate)}' AND CHECK_NO = '{EscapeSql(checkNo)}'", true);
        }

        /// <summary>
        /// Get the next closing time, based on openning time. (F_NEXTOPENTIME function).
        /// </summary>
        /// <returns>Next closing time</returns>
        public static DateTime GetNextClosingTime()
        {
            // The database function computes the value; DateTime.Parse throws if it returns NULL
            // or text the current culture cannot parse.
            return DateTime.Parse(clsDBProcess.DBSelect("SELECT dbo.F_NEXTOPENTIME()", true));
        }

        /// <summary>
        /// Get the previous closing time, based on openning time.
        /// </summary>
        /// <returns>Previous closing time</returns>
        public static DateTime GetPreviousClosingTime()
        {
            // Exactly one day before the next closing time, so both share the same time of day.
            return GetNextClosingTime().AddDays(-1);
        }

        /// <summary>
        /// [LOCAL]
        /// Converte as Mensagems em formado que a Central consegue ler
        /// </summary>
        /// <param name="_str1"></param>
        /// <param name="_str2"></param>
        /// <returns></returns>
        public static string Str2Content(string _str1, string _str2)
        {
            // Joins the two values with a pipe, for example ("A", "B") gives "A|B"; a null becomes
            // an empty field.
            return string.Format("{0}|{1}", _str1, _str2);
        }

        /// <summary>
        /// [LOCAL]
        /// Converte as Mensagems em formado que a Central consegue ler
        /// </summary>
        /// <returns></returns>
        public static string Str3Content(string _str1, string _str2, string _str3)
        {
            // Same form with three fields, for example ("A", "B", "C") gives "A|B|C".
            return string.Format("{0}|{1}|{2}", _str1, _str2, _str3);
        }

        public static string GetNumberByCurrentPrecision(double value)
        {
            // Formats with the price format string from config code 110, so the number of decimals
            // follows that setting.
            return value.ToString(GetPriceFormat());
        }

        public static string GetNumberByCurrentPrecision(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
                return null;

            // Parsed with the current culture; blank or unparseable text returns null instead of
            // throwing.
            if (double.TryParse(str, out double value))
            {
                return GetNumberByCurrentPrecision(value);
            }

            return null;
        }

        public static string GetTableNameByCode(string tableCode)
        {
            return clsDBProcess.DBSelect($"SELECT NAME FROM TAB WHERE TAB_CODE = '{EscapeSql(tableCode)}'", true);
        }

        public static string GetDiscountNameByCode(string basdCode)
        {
            return clsDBProcess.DBSelect($"SELECT NAME FROM BAS_D WHERE BASH_CODE = 'DC' AND BASD_CODE = '{EscapeSql(basdCode)}'", true);
        }

        public static bool IsDiscountPercentage(string basdCode)
        {
            // Returns true only when the DC row exists and FILED1 is not NULL; a missing row gives
            // a result other than "1" and therefore false.
            return clsDBProcess.DBSelect($"SELECT CASE WHEN FILED1 IS NOT NULL THEN 1 ELSE 0 END FROM BAS_D WHERE BASH_CODE = 'DC' AND BASD_CODE = '{EscapeSql(basdCode)}'", true) == "1";
        }

        public static double GetDiscountDefAmt(string basdCode)
        {
            // Uses FILED1 when set and otherwise FILED2, the same FILED1 test IsDiscountPercentage
            // makes, so the amount read matches the kind of discount.
            return clsUtil.str2float(clsDBProcess.DBSelect($"SELECT ISNULL(FILED1, FILED2) FROM BAS_D WHERE BASH_CODE = 'DC' AND BASD_CODE = '{EscapeSql(basdCode)}'", true));
        }

        public static string GetPriceFormat()
        {
            string strFormat = "";
            // getformat fills strFormat through the ref argument; if it leaves it unchanged the
            // result is an empty string.
            clsConfig.getformat("110", ref strFormat);

            return strFormat;
        }

        public static string GetCurrencyFormat(this string CurrencyCode)
        {
            // No currency code means the default price format.
            if ((CurrencyCode == null) || (CurrencyCode == ""))
            {
                return GetPriceFormat();
            }
            // Longer codes are cut to characters 2 to 4, for example "FCUSD" gives "USD"; a
            // four-character code makes Substring(2, 3) throw ArgumentOutOfRangeException.
            if (CurrencyCode.Length > 3)
            { CurrencyCode = CurrencyCode.Substring(2, 3); }
            string strFormat = clsDBProcess.DBSelect(String.Format("SELECT FILED2 FROM BAS_D WHERE BASH_CODE='FC' AND BASD_CODE='{0}'", EscapeSql(CurrencyCode)), true);
            // A currency with no FC row or an empty FILED2 falls back to the default price format.
            if ((strFormat == null) || (strFormat == ""))
            {
                return GetPriceFormat();
            }
            return strFormat;
        }

        public static int GetCurrencyDigits(string CurrencyCode)
        {
            if ((CurrencyCode == null) || (CurrencyCode == ""))
            {
                // The default digit count is FILED3 of FM 101, with ISNULL turning a NULL into 0;
                // GetRound reads the same column.
                return clsUtil.str2int32(clsDBProcess.DBSelect("SELECT ISNULL(FILED3,0) FROM BAS_D WHERE BASH_CODE='FM' AND BASD_CODE=101", true));
            }
            // Same trimming rule as GetCurrencyFormat: a code longer than three characters keeps
            // characters 2 to 4.
            if (CurrencyCode.Length > 3)
            { CurrencyCode = CurrencyCode.Substring(2, 3); }
            string strFormat = clsDBProcess.DBSelect(String.Format("SELECT FILED3 FROM BAS_D WHERE BASH_CODE='FC' AND BASD_CODE='{0}'", EscapeSql(CurrencyCode)), true);
            // A currency with no FC row or an empty FILED3 uses the FM 101 default instead.
            if ((strFormat == null) || (strFormat == ""))
            {
                return clsUtil.str2int32(clsDBProcess.DBSelect("SELECT ISNULL(FILED3,0) FROM BAS_D WHERE BASH_CODE='FM' AND BASD_CODE=101", true));
            }
            return clsUtil.str2int32(strFormat);
        }

        public static string GetUnitFormat(string UnitCode)
        {
            string strFormat = "";
            // Like GetPriceFormat, the format comes back through the ref argument and stays empty
            // if nothing is set.
            clsConfig.getunitformat(UnitCode, ref strFormat);

            return strFormat;
        }

        public static string GetValueOrNULL(this string value, bool isNVarChar = false)
        {
            // Null or empty text becomes the bare SQL keyword NULL, without quotes.
            if (String.IsNullOrEmpty(value))
            {
                return "NULL";
            }
            // Otherwise the value is wrapped in quotes as given, for example "abc" gives 'abc', or
            // N'abc' when isNVarChar is true.
            return !isNVarChar ? String.Format("'{0}'", value) : String.Format("N'{0}'", value);
        }

        /// <summary>
        /// Returns version number from assembly.
        /// </summary>
        /// <typeparam name="T">If T is string, the number given is formatted; else the raw number is returned.</typeparam>
        /// <returns></returns>
        /// <exception cref="NotSupportedException">This method only supports <see cref="string"/> and <see cref="int"/> types</exception>
        public static T GetPOPsVersion<T>()
        {
            if (typeof(T) == typeof(int))
            {
                // Removes the dots and converts the rest, for example ProductVersion "1.2.3" gives
                // 123; a version with non-numeric parts makes Convert.ChangeType throw
                // FormatException.
                return (T)Convert.ChangeType(FileVersionInfo.GetVersionInfo(Initializer.ExePath).ProductVersion
                    .Replace(".", ""), typeof(T));
            }
            else if (typeof(T) == typeof(string))
            {
                // Returns ProductVersion as it is, dots included.
                return (T)Convert.ChangeType((FileVersionInfo.GetVersionInfo(Initializer.ExePath).ProductVersion.ToString()), typeof(T));
            }

            throw new NotSupportedException("Not supported");
        }

        public static byte[] ImageToBlackWhite(Bitmap imageIn)
        {

            // Black & White
            List<byte> RawDataOut = new List<byte>();
            // Rows are scanned from the top and pixels left to right, producing one byte per
            // pixel, so a 10 by 2 image gives 20 bytes.
            for (int Hight = 0; Hight < imageIn.Height; Hight++)
            {
                for (int Width = 0; Width < imageIn.Width; Width++)
                {
                    Color Pixel = imageIn.GetPixel(Width, Hight);
                    // A pixel counts as white (0) only when red, green and blue are all above 160;
                    // anything darker in any channel is black (1). Alpha is ignored.
                    if (Pixel.R > 160 && Pixel.G > 160 && Pixel.B > 160)
                    {
                        RawDataOut.Add(0);
                    }
                    else
                    {
                        RawDataOut.Add(1);
                    }
                }
            }
            return RawDataOut.ToArray();
        }

        public static byte[] ImageToByte(Image img)
        {
            // ImageConverter turns the image into a byte array in a single call.
            ImageConverter converter = new ImageConverter();
            return (byte[])converter.ConvertTo(img, typeof(byte[]));
        }

        public static TaxInfo GetTaxesInfo()
        {
            DataSet ds = new DataSet();
            StringBuilder sql = new StringBuilder();
            // The first result set is the single CF 109 row holding the three tax IDs.
            sql.AppendLine("SELECT FILED9 TAX1ID, FILED11 TAX2ID, FILED12 TAX3ID");
            sql.AppendLine("FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '109'");
            sql.AppendLine("");
            // The second result set holds one row per tax, with name, rate and the surcharge,
            // delivery-charge and tip flags.
            sql.AppendLine("SELECT FILED1 AS TAXNAME, FILED2 AS TAXRATE, FILED5 AS SURCHARGE, FILED6 AS DELCHARGE, FILED9 AS TIP");
            sql.AppendLine("FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE IN ('101', '102', '103') ORDER BY BASD_CODE");
            sql.AppendLine("");
            ZENMETOR.Util.clsDBProcess.DBSelect(sql.ToString(), ds, true);

            // Assumes CF 109 exists and that CF 101, 102 and 103 all exist. Any missing row throws
            // IndexOutOfRange. Rows come sorted by code, so row 0 is CF 101, row 1 CF 102, row 2 CF 103.
            string tax1id = ds.Tables[0].Rows[0]["TAX1ID"].ToString();
            // All three IDs come from columns of the same CF 109 row.
            string tax2id = ds.Tables[0].Rows[0]["TAX2ID"].ToString();
            string tax3id = ds.Tables[0].Rows[0]["TAX3ID"].ToString();
            string tax1name = ds.Tables[1].Rows[0]["TAXNAME"].ToString();
            string tax2name = ds.Tables[1].Rows[1]["TAXNAME"].ToString();
            string tax3name = ds.Tables[1].Rows[2]["TAXNAME"].ToString();
            double tax1rate = ZENMETOR.Util.clsUtil.str2float(ds.Tables[1].Rows[0]["TAXRATE"]?.ToString());
            double tax2rate = ZENMETOR.Util.clsUtil.str2float(ds.Tables[1].Rows[1]["TAXRATE"]?.ToString());
            double tax3rate = ZENMETOR.Util.clsUtil.str2float(ds.Tables[1].Rows[2]["TAXRATE"]?.ToString());
            // A flag is true only when the column text is exactly "1"; NULL, "0" or any other text
            // gives false.
            bool Charge1 = (ds.Tables[1].Rows[0]["SURCHARGE"]?.ToString()) == "1";
            bool Charge2 = (ds.Tables[1].Rows[1]["SURCHARGE"]?.ToString()) == "1";
            bool Charge3 = (ds.Tables[1].Rows[2]["SURCHARGE"]?.ToString()) == "1";
            bool Del1 = (ds.Tables[1].Rows[0]["DELCHARGE"]?.ToString()) == "1";
            bool Del2 = (ds.Tables[1].Rows[1]["DELCHARGE"]?.ToString()) == "1";
            bool Del3 = (ds.Tables[1].Rows[2]["DELCHARGE"]?.ToString()) == "1";
            bool Tips1 = (ds.Tables[1].Rows[0]["TIP"]?.ToString()) == "1";
            bool Tips2 = (ds.Tables[1].Rows[1]["TIP"]?.ToString()) == "1";
            bool Tips3 = (ds.Tables[1].Rows[2]["TIP"]?.ToString()) == "1";

            // A rate of exactly 0.0 is passed as true in the flag position after the IDs, so for
            // example rates 10, 0, 5 pass false, true, false.
            return new TaxInfo(tax1name, tax2name, tax3name, "Delivery Charge Tax", "Surcharge Tax", tax1id, tax2id, tax3id,
                tax1rate == 0.0, tax2rate == 0.0, tax3rate == 0.0,
                tax1rate, tax2rate, tax3rate, Charge1, Charge2, Charge3,
                Del1, Del2, Del3, Tips1, Tips2, Tips3);
        }

        internal static string[] GetResturantInfo()
        {
            ArrayList list = new ArrayList();

            // Fills the list with the CF 100 row; the caller gets that first row as a string
            // array.
            ZENMETOR.Util.clsDBProcess.DBSelect($"SELECT * FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '100'", list, true);

            // list[0] throws when no CF 100 row exists, and the as cast yields null if the entry
            // is not a string array.
            return list[0] as string[];
        }

        internal static string GetStrProcess(Models.Order.OrderTypeEnum order)
        {
            // The order type is mapped through OrderHelper.FromProcType, turned into text with
            // ToString and then converted by convprocess.
            return Initializer.clsOrdCommon.convprocess(OrderHelper.FromProcType(order).ToString());
        }

        public static string[] GetTypesOfPaid(string saledate, string check_num)
        {
            DataTable dtTable = new DataTable();
            // One row per account entry of the order; each PAY_TYPE is then resolved to a name by
            // a separate query.
            ZENMETOR.Util.clsDBProcess.DBSelect($"SELECT PAY_TYPE FROM ORDER_AC WHERE SALEDATE = '{EscapeSql(saledate)}' AND CHECK_NO = '{EscapeSql(check_num)}'", dtTable, true, true);
            var accountPayTypes = new List<string>();
            foreach (DataRow row in dtTable.Rows)
            {
                // Keeps row order and repeats, so two cash entries give the cash name twice.
                accountPayTypes.Add(PayTypeToStringType(row["PAY_TYPE"].ToString()));
            }
            return accountPayTypes.ToArray();
        }

        public static string PayTypeToStringType(string payType)
        {
            // Matches on the header code joined to the detail code as text, the same form as the
            // keys of GetAllPaymentsMethods, for example "PY3".
            return clsDBProcess.DBSelect($"SELECT NAME  FROM [POPSR].[dbo].[BAS_D]  where bash_code+cast(basd_code as varchar)  = '{EscapeSql(payType)}'", true);
        }

        public static Models.Enum.PayStatusEnum GetOrdPaymentStatus(string Paid)
        {
            // Only "1" means paid; "0", null and any other text all return NoPaid.
            switch (Paid)
            {
                case "0":
                    return PayStatusEnum.NoPaid;
                case "1":
                    return PayStatusEnum.Paid;
                default:
                    return PayStatusEnum.NoPaid;
            }
        }

        public static PayCardType? GetOrdPaymentCard(string Card)
        {
            // The integer from str2int32 is cast straight to the enum, so the result is never null
            // even though the return type allows it.
            return (PayCardType)clsUtil.str2int32(Card);
        }

        public static string GetDelChargeCollector(Models.Enum.ChargeCollector collector)
        {
            string str = string.Empty;
            // Collectors other than Our and Their return an empty string.
            switch (collector)
            {
                case ChargeCollector.Our:
                    str = ZENMETOR.Util.clsConfig.getmsg("6666");
                    break;
                case ChargeCollector.Their:
                    str = ZENMETOR.Util.clsConfig.getmsg("6099");
                    break;
            }
            return str;
        }

        /// <summary>
        /// Based on DateTime period, converts string to date time
        /// </summary>
        /// <param name="period">The period tab.</param>
        /// <param name="datePeriod">The date period.</param>
        /// <returns></returns>
        public static DateTime GetDateTimePeriod(SelectedPeriodTabEnum period, string datePeriod)
        {
            switch (period)
            {
                case SelectedPeriodTabEnum.ANUAL:
                    // The whole text is read as the year, giving the first of January of that
                    // year.
                    return new DateTime(int.Parse(datePeriod), 1, 1);
                case SelectedPeriodTabEnum.MONTH:
                    // Reads the first four characters as the year and the next two as the month,
                    // giving the first day of that month; shorter text makes Substring throw.
                    return new DateTime(int.Parse(datePeriod.Substring(0, 4)), int.Parse(datePeriod.Substring(4, 2)), 1);
                default:
                case SelectedPeriodTabEnum.DAY:
                    // DAY and any other value go to ReportsRepository.ReportDateTime.
                    return ReportsRepository.ReportDateTime(datePeriod);
            }
        }

        public static string GetHdateByPeriod(SelectedPeriodTabEnum period, DateTime date)
        {
            switch (period)
            {
                case SelectedPeriodTabEnum.ANUAL:
                    // Keeps the first four characters of the date in ToHdateFormat form, which the
                    // year filter treats as the year.
                    return date.ToHdateFormat().Substring(0, 4);
                case SelectedPeriodTabEnum.MONTH:
                    // Keeps the first six characters, the year and month part that the MONTH
                    // filter below compares against.
                    return date.ToHdateFormat().Substring(0, 6);
                default:
                case SelectedPeriodTabEnum.DAY:
                    return date.ToHdateFormat();
            }
        }

        public static string GetHdateColumnByPeriod(SelectedPeriodTabEnum? period, string column)
        {
            // With no period the column is used whole, the same as DAY.
            if (period == null) return column;

            return GetHdateColumnByPeriod(period.Value, column);
        }

        public static string GetHdateColumnByPeriod(SelectedPeriodTabEnum period, string column)
        {
            switch (period)
            {
                case SelectedPeriodTabEnum.ANUAL:
                    // Returns SQL text, not a value, for example column "HDATE" gives "LEFT(HDATE,
                    // 4)".
                    return $"LEFT({column}, 4)";
                case SelectedPeriodTabEnum.MONTH:
                    return $"LEFT({column}, 6)";
                default:
                case SelectedPeriodTabEnum.DAY:
                    return column;
            }
        }

        public static string GetWhereHdateColumnByPeriod(SelectedPeriodTabEnum? period, DateTime from, DateTime to, string column)
        {
            // No period filters the full column between the two dates in ToHdateFormat form, like
            // DAY.
            if (period == null) return $"{column} BETWEEN {from.ToHdateFormat()} AND {to.ToHdateFormat()}";

            return GetWhereHdateColumnByPeriod(period.Value, from, to, column);
        }

        public static string GetWhereHdateColumnByPeriod(SelectedPeriodTabEnum period, DateTime from, DateTime to, string column)
        {
            switch (period)
            {
                case SelectedPeriodTabEnum.ANUAL:
                    // Compares the leading four characters of the column with the plain year
                    // numbers of the two bounds.
                    return GetHdateColumnByPeriod(period, column) + $" BETWEEN {from.Year} AND {to.Year}";
                case SelectedPeriodTabEnum.MONTH:
                    // The bounds are built as yyyy followed by MM, matching the six-character
                    // prefix from GetHdateColumnByPeriod.
                    return GetHdateColumnByPeriod(period, column) + $" BETWEEN {from.ToString("yyyy") + from.ToString("MM")} AND {to.ToString("yyyy") + to.ToString("MM")}";
                default:
                case SelectedPeriodTabEnum.DAY:
                    return $"{column} BETWEEN {from.ToHdateFormat()} AND {to.ToHdateFormat()}";
            }
        }

        public static int GetMonthDifference(DateTime startDate, DateTime endDate)
        {
            // Counts calendar months only and ignores days, and Math.Abs makes the argument order
            // irrelevant: November of one year to March of the next gives 12 * 1 + 3 - 11 = 4.
            int monthsApart = Math.Abs((12 * (startDate.Year - endDate.Year)) + startDate.Month - endDate.Month);
            return monthsApart;
        }

        public static byte[] Compress(byte[] data)
        {
            var output = new MemoryStream();
            // Produces raw Deflate data with no zlib or GZip header.
            using (var dstream = new DeflateStream(output, CompressionLevel.Optimal))
            {
                dstream.Write(data, 0, data.Length);
            }
            // The stream is disposed before ToArray so that the final compressed block has been
            // flushed into output; MemoryStream.ToArray still works after the stream is closed.
            return output.ToArray();
        }

        /// <summary>
        /// Reverses Compress; it expects raw Deflate data, so GZip output from CompressToZip cannot
        /// be read here.
        /// </summary>
        public static byte[] Decompress(byte[] data)
        {
            var input = new MemoryStream(data);
            var output = new MemoryStream();
            // Disposing the DeflateStream also closes input, while output keeps its data for
            // ToArray.
            using (var dstream = new DeflateStream(input, CompressionMode.Decompress))
            {
                dstream.CopyTo(output);
            }
            return output.ToArray();
        }

        public static byte[] CompressToZip(byte[] raw)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                // Writes the GZip format (a single compressed stream, not a zip archive);
                // leaveOpen is true so memory can still be read after gzip is disposed.
                using (GZipStream gzip = new GZipStream(memory, CompressionMode.Compress, true))
                {
                    gzip.Write(raw, 0, raw.Length);
                }
                // Read after the inner using ends, so the GZip footer has already been written.
                return memory.ToArray();
            }
        }

        public static string GetSettingsPasscodeByPosId(string posID)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT SETTINGS_PASSCODE FROM POS_LICENSE");
            sql.AppendLine($"WHERE POS_ID = '{EscapeSql(posID)}'");

            DataTable passcode = new DataTable();

            clsDBProcess.DBSelect(sql.ToString(), passcode, true, true);
            // Returns null when no licence row exists for the POS; a NULL passcode in an existing
            // row gives an empty string through ToString.
            if (passcode.Rows.Count > 0)
            {
                return passcode.Rows[0]["SETTINGS_PASSCODE"].ToString();
            }
            else
            {
                return null;
            }
        }

        internal static string GetCheckNumBySale(SaleID saleID)
        {
            // Hdate and Hno are placed into the quoted literals as they are.
            return clsDBProcess.DBSelect($"SELECT CHECK_LINK FROM SALE_H WHERE HDATE='{saleID.Hdate}' AND HNO = '{saleID.Hno}'", true);
        }

        /// <summary>
        /// Parses a model to XML representation.
        /// </summary>
        /// <typeparam name="T">Data type. Can only be <see cref="IXmlDataModel"/>.</typeparam>
        /// <param name="data">Instance of the data</param>
        /// <returns>XML string representation of the class. This string is SQL escaped (single quotes).</returns>
        public static string ParseToXML<T>(T data) where T : IXmlDataModel
        {
            // Single quotes are doubled so the XML can be placed directly inside a SQL string
            // literal, as SetXMLColumn does.
            return XmlSerializerHelper.Serialize(data).Replace("'", "''");
        }

        /// <summary>
        /// Saves, in database, the XML representation of an instance.
        /// </summary>
        /// <typeparam name="T">Data type. Can only be <see cref="IXmlDataModel"/>.</typeparam>
        /// <param name="table">Table to modify</param>
        /// <param name="id">ID of the row that want be modified</param>
        /// <param name="whereIDColumn">Column name of the identity field</param>
        /// <param name="column">Column name</param>
        /// <param name="data">Instance of the data</param>
        /// <returns></returns>
        public static bool SetXMLColumn<T>(string table, int id, string whereIDColumn, string column, T data) where T : IXmlDataModel
        {
            string serializedXml = ParseToXML(data);

            // The table and column names are inserted as raw identifiers, so they must come from
            // code, not from input. Success is reported only when DBExec returns 0.
            if (clsDBProcess.DBExec($"UPDATE {table} SET {column} = N'{serializedXml}' WHERE {whereIDColumn} = '{id}'", true) == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Deserializes an XML string into a model.
        /// </summary>
        /// <typeparam name="T">Data type. Can only be <see cref="IXmlDataModel"/>.</typeparam>
        /// <param name="xml">XML string</param>
        /// <returns>A deserialized instance of <typeparamref name="T"/></returns>
        public static T ParseXmlToModel<T>(string xml) where T : IXmlDataModel
        {
            // A blank or null string returns default(T), which is null when T is a reference type.
            if (string.IsNullOrWhiteSpace(xml))
                return default(T);

            return XmlSerializerHelper.Deserialize<T>(xml);
        }

        /// <summary>
        /// Gets a XML column from database based on its <paramref name="table"/> and <paramref name="id"/>.
        /// </summary>
        /// <typeparam name="T">Data type. Can only be <see cref="IXmlDataModel"/>.</typeparam>
        /// <param name="table">Table name that contains the XML column</param>
        /// <param name="id">ID of the row</param>
        /// <param name="whereIDColumn">Column name of the identity field</param>
        /// <param name="column">Column name</param>
        /// <returns>A deserialized instance of <typeparamref name="T"/></returns>
        public static T GetXMLColumn<T>(string table, int id, string whereIDColumn, string column) where T : IXmlDataModel
        {
            // Reads one XML column by ID and deserializes it; a missing row or empty value ends up
            // as default(T) through ParseXmlToModel.
            return ParseXmlToModel<T>(clsDBProcess.DBSelect($"SELECT {column} FROM {table} WHERE {whereIDColumn} = '{id}'", true));
        }

        /// <summary>
        /// Gets the taxes from database
        /// </summary>
        /// <returns>Rows of tax checks</returns>
        internal static DataRow[] GetTaxesRows()
        {
            DataTable taxes = new DataTable();
            // Returns the CF 101 to 103 rows; with no ORDER BY, their order is up to the database.
            clsDBProcess.DBSelect($"SELECT BASH_CODE, BASD_CODE, NAME, FILED1, FILED2 FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE IN (101, 102, 103)", taxes, true, true);

            return taxes.Rows.OfType<DataRow>().ToArray();
        }

        #region Integration

        /// <summary>
        /// Get the string name of <see cref="Models.IntegrationAccSystem.Enum.AccountSystemLogTypeEnum"/> enum
        /// </summary>
        /// <param name="logType">Enum type</param>
        /// <returns>Translated message</returns>
        public static string GetNameByLogType(Models.IntegrationAccSystem.Enum.AccountSystemLogTypeEnum logType)
        {
            switch (logType)
            {
                // Each named case returns a localized message from config; any other value falls
                // back to the enum member name.
                case Models.IntegrationAccSystem.Enum.AccountSystemLogTypeEnum.Cancelling_an_Account: return clsConfig.getmsg("6804");
                case Models.IntegrationAccSystem.Enum.AccountSystemLogTypeEnum.Changing_Owner: return clsConfig.getmsg("6805");
                case Models.IntegrationAccSystem.Enum.AccountSystemLogTypeEnum.Login: return clsConfig.getmsg("5020");
                case Models.IntegrationAccSystem.Enum.AccountSystemLogTypeEnum.Logout: return clsConfig.getmsg("5218");
                case Models.IntegrationAccSystem.Enum.AccountSystemLogTypeEnum.Opening_an_Account: return clsConfig.getmsg("6803");
                default: return logType.ToString();
            }
        }

        /// <summary>
        /// Get the string name of <see cref="Models.IntegrationAccSystem.Enum.AccountSystemLogOperationEnum"/> enum
        /// </summary>
        /// <param name="logOperation">Enum type</param>
        /// <returns>Translated message</returns>
        public static string GetNameByOperation(Models.IntegrationAccSystem.Enum.AccountSystemLogOperationEnum logOperation)
        {
            // Same pattern for operations: named members get a config message, others get the enum
            // name.
            switch (logOperation)
            {
                case Models.IntegrationAccSystem.Enum.AccountSystemLogOperationEnum.CS_Connection: return clsConfig.getmsg("6801");
                case Models.IntegrationAccSystem.Enum.AccountSystemLogOperationEnum.Integration_refresh_value: return clsConfig.getmsg("6807");
                case Models.IntegrationAccSystem.Enum.AccountSystemLogOperationEnum.PreCheck: return clsConfig.getmsg("6809");
                case Models.IntegrationAccSystem.Enum.AccountSystemLogOperationEnum.S2T_Database_Transfer: return clsConfig.getmsg("6810");
                case Models.IntegrationAccSystem.Enum.AccountSystemLogOperationEnum.S2F_Transfer_Status: return clsConfig.getmsg("6874");
                default: return logOperation.ToString();
            }
        }

        /// <summary>
        /// Get the string name of <see cref="Models.IntegrationAccSystem.Enum.AccountSystemLogStatusEnum"/> enum
        /// </summary>
        /// <param name="status">Enum type</param>
        /// <returns>Translated message</returns>
        public static string GetNameByStatus(Models.IntegrationAccSystem.Enum.AccountSystemLogStatusEnum status)
        {
            // Same pattern for statuses, with the enum name as the fallback.
            switch (status)
            {
                case Models.IntegrationAccSystem.Enum.AccountSystemLogStatusEnum.AbortUmport: return clsConfig.getmsg("6802");
                case Models.IntegrationAccSystem.Enum.AccountSystemLogStatusEnum.DisconnectionToS: return clsConfig.getmsg("6828");
                case Models.IntegrationAccSystem.Enum.AccountSystemLogStatusEnum.Normal: return clsConfig.getmsg("5020");
                case Models.IntegrationAccSystem.Enum.AccountSystemLogStatusEnum.NumberOfDisconnectionsTimes: return clsConfig.getmsg("6001");
                default: return status.ToString();
            }
        }
        #endregion

        /// <summary>
        /// Get round number defined by config (FM101)
        /// </summary>
        /// <returns></returns>
        public static int Round => clsUtil.str2int32(clsConfig.codevals("FM101", 3));
        /// <summary>
        /// Reads FM 101 FILED3 straight from the table, while Round above reads the third config
        /// value of FM101 on every access.
        /// </summary>
        public static int GetRound()
        {
            return clsUtil.str2int32(clsDBProcess.DBSelect("SELECT FILED3 FROM BAS_D WHERE BASH_CODE = 'FM' AND BASD_CODE = '101'", true));
        }

        private static double GetChargeAmt(string TabCode)
        {
            // Each of these private readers fetches one column of the table's TAB_INFORMATION row
            // for UpdateTableCharge.
            return clsUtil.str2float(clsDBProcess.DBSelect($"SELECT CHARGE FROM TAB_INFORMATION WHERE TAB_CODE='{EscapeSql(TabCode)}'", true));
        }

        private static int GetAllowedPeriod(string TabCode)
        {
            return clsUtil.str2int32(clsDBProcess.DBSelect($"SELECT ALLOWED_PERIOD FROM TAB_INFORMATION WHERE TAB_CODE='{EscapeSql(TabCode)}'", true));
        }

        private static TableChargeType GetChargeType(string TabCode)
        {
            return ((TableChargeType)clsUtil.str2int32(clsDBProcess.DBSelect($"SELECT CHARGETYPE FROM TAB_INFORMATION WHERE TAB_CODE='{EscapeSql(TabCode)}'", true)));
        }

        public static void UpdateTableCharge(CheckSelect Cs)
        {
            double Diferenca = 0;
            // When CF156 is not enabled, Diferenca stays 0 and the UPDATE below still runs, so
            // TABLE_CHARGE is set to 0.
            if (clsConfig.codevals("CF156", 1) == "1")
            {
                TableChargeType CharType = GetChargeType(Cs.TABCODE);
                double OrderAmt = clsUtil.str2float(clsDBProcess.DBSelect($"SELECT AMT FROM ORDER_H WHERE TAB_CODE='{EscapeSql(Cs.TABCODE)}' AND SALEDATE='{EscapeSql(Cs.SALEDATE)}' AND CHECK_NO='{EscapeSql(Cs.CHECKNO)}'", true));
                double Charge = clsUtil.str2float(GetChargeAmt(Cs.TABCODE));
                // A nonzero DISABLE_TABLE_CHARGE on the order skips every charge type and leaves
                // the charge at 0.
                int DisableCharge = clsUtil.str2int32(clsDBProcess.DBSelect($"SELECT DISABLE_TABLE_CHARGE FROM ORDER_H WHERE TAB_CODE='{EscapeSql(Cs.TABCODE)}' AND SALEDATE='{EscapeSql(Cs.SALEDATE)}' AND CHECK_NO='{EscapeSql(Cs.CHECKNO)}'", true));

                if (DisableCharge == 0)
                {
                    switch (CharType)
                    {
                        case TableChargeType.NONE:
                            Diferenca = 0;
                            break;

                        case TableChargeType.PROPORTIONAL:
                            var iAllowedPeriod = GetAllowedPeriod(Cs.TABCODE);
                            if (iAllowedPeriod == 0)
                            {
                                // A table with no allowed period of its own uses the second value
                                // of CF156 instead.
                                iAllowedPeriod = clsUtil.str2int32(clsConfig.codevals("CF156", 2));
                            }
                            // Minutes since the first ORDER_D row of the order was registered,
                            // which gives the time the order has been open.
                            int iMinute = clsUtil.str2int32(clsDBProcess.DBSelect($"SELECT DATEDIFF(MINUTE,MIN(REG_DATE),GETDATE()) FROM ORDER_D WHERE TAB_CODE='{EscapeSql(Cs.TABCODE)}' AND SALEDATE='{EscapeSql(Cs.SALEDATE)}' AND CHECK_NO='{EscapeSql(Cs.CHECKNO)}'", true));
                            var Multiplicador = iMinute / 60;
                            // Starts from whole hours and adds one when the extra minutes exceed
                            // the allowed period: 135 minutes with 10 allowed gives 2 hours plus
                            // 15 minutes, so 3; 125 minutes gives 5 extra minutes, so 2.
                            if (iMinute > 60 && (iMinute % 60) > iAllowedPeriod)
                            {
                                Multiplicador = (iMinute / 60) + 1;
                            }
                            else if (iMinute > 60 && (iMinute % 60) < iAllowedPeriod)
                            {
                                Multiplicador = (iMinute / 60);
                            }
                            else if (iMinute < 60)
                            {
                                Multiplicador = 1;
                            }
                            // For example 3 hours at a charge of 5 gives 15.
                            Diferenca = (Multiplicador) * Charge;
                            break;

                        case TableChargeType.FIXED:
                            Diferenca = Charge;
                            break;

                        case TableChargeType.MINIMUM:
                            if (Charge > 0)
                            {
                                // Charges only the shortfall below the minimum: a minimum of 50 on
                                // an order of 35 gives 15, and an order of 50 or more gives 0.
                                if (OrderAmt < Charge)
                                {
                                    Diferenca = Math.Abs(Charge - OrderAmt);
                                }
                            }
                            else
                            { Diferenca = 0; }
                            break;
                    }
                }
                else
                {
                    Diferenca = 0;
                }
            }

            StringBuilder sql = new StringBuilder();
            // The UpdateLog_ORDER_H trigger is switched off around this update so that the
            // recalculation does not write a log row. The statements run in one transaction with
            // XACT_ABORT on, so a failing UPDATE rolls back the DISABLE as well, and other
            // sessions wait on the table until the trigger is enabled again.
            sql.AppendLine("SET XACT_ABORT ON;");
            sql.AppendLine("BEGIN TRAN;");
            sql.AppendLine("ALTER TABLE ORDER_H DISABLE TRIGGER UpdateLog_ORDER_H;");

            // Diferenca is formatted with the invariant culture, so the decimal separator sent to
            // the database is always a point.
            sql.AppendLine($"UPDATE ORDER_H SET TABLE_CHARGE='{Diferenca.ToString(CultureInfo.InvariantCulture)}' WHERE TAB_CODE='{EscapeSql(Cs.TABCODE)}' AND SALEDATE='{EscapeSql(Cs.SALEDATE)}' AND CHECK_NO='{EscapeSql(Cs.CHECKNO)}'");

            sql.AppendLine("ALTER TABLE ORDER_H ENABLE TRIGGER UpdateLog_ORDER_H;");
            sql.AppendLine("COMMIT TRAN;");

            // Sends the whole batch in one call, so the trigger changes and the update run in the
            // same transaction.
            ZENMETOR.Util.clsDBProcess.DBExec(sql.ToString(), true);
        }

        /// <summary>
        /// Identifies one order by table code, check number and sale date; UpdateTableCharge
        /// escapes each field before putting it into SQL.
        /// </summary>
        public struct CheckSelect
        {
            public string TABCODE;
            public string CHECKNO;
            public string SALEDATE;
        }

        public static string ComputeSha256Hash(string rawData)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // Hashes the UTF-8 bytes of the text; a null rawData makes GetBytes throw
                // ArgumentNullException.
                byte[] bytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(rawData));

                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Each byte becomes two lowercase hex digits, so the result is always 64
                    // characters long.
                    builder.Append(bytes[i].ToString("x2"));
                }
                return builder.ToString();
            }
        }

        private static string EscapeSql(string value)
        {
            // Doubles single quotes so a value can sit inside a quoted SQL literal, for example
            // it's becomes it''s; null returns null, which string interpolation writes as empty
            // text.
            return value?.Replace("'", "''");
        }
    }
}
