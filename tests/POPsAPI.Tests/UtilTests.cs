/*
 * Checks many small Util helpers against rows the tests insert: taxes, payment names, the
 * business-day turnover, order details and prices, passcodes and print translations, currencies
 * and formats, and period filters. It also covers discount and table names, images and text,
 * compression, XML serialization and card-number masking. xUnit creates a new instance for each
 * test and calls Dispose after it, so Dispose removes every BAS_D code, order row for Day, item,
 * licence and "u-" word that any test here inserts. Tests that touch other rows (POS, TAB, far-off
 * order dates) restore or delete them themselves.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Models;
using Models.Enum;
using Models.IntegrationAccSystem.SettingsModels;
using POPsAPI.Common;
using POPsAPI.Helper;
using POPsAPI.Serializers;
using Xunit;

namespace POPsAPI.Tests
{
    [Collection("db")]
    public class UtilTests : IDisposable
    {
        private const string Day = "20261028";

        /// <summary>
        /// Runs after every test, whether or not that test inserted these rows, so each delete must
        /// tolerate finding nothing.
        /// </summary>
        public void Dispose()
        {
            Database.Exec("DELETE FROM BAS_D WHERE (BASH_CODE = 'CF' AND BASD_CODE IN ('101', '102', '103', '109', '110')) OR (BASH_CODE IN ('PY', 'FC', 'FM', 'DC') AND BASD_CODE IN ('951', '952', 'JOD', '110', '101'))");
            Database.Exec($"DELETE FROM ORDER_H WHERE SALEDATE = '{Day}'; DELETE FROM ORDER_D WHERE SALEDATE = '{Day}'; DELETE FROM ORDER_M WHERE SALEDATE = '{Day}'; " +
                          $"DELETE FROM ORDER_K WHERE SALEDATE = '{Day}'; DELETE FROM ORDER_AC WHERE SALEDATE = '{Day}'; DELETE FROM ORDER_RECEIVED WHERE SALEDATE = '{Day}'");
            Database.Exec("DELETE FROM ITEM WHERE ITEM_CODE IN ('950001', '950002'); DELETE FROM POS_LICENSE WHERE POS_ID IN ('01', '02'); DELETE FROM LANGUAGE WHERE ENG LIKE 'u-%'");
        }

        /// <summary>
        /// Rewrites the three tax rows CF 101–103 and the ID row CF 109. FILED1 is the name and
        /// FILED2 the rate; FILED5, FILED6 and FILED9 are flags, and the third rate is left to the
        /// caller.
        /// </summary>
        private static void Taxes(string thirdRate)
        {
            Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE IN ('101', '102', '103', '109')");
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED1, FILED2, FILED5, FILED6, FILED9, FILED11, FILED12) VALUES " +
                          "('CF', '101', 'GST', '5', '1', '0', '1', NULL, NULL), ('CF', '102', 'PST', '2.5', '0', '1', NULL, NULL, NULL), " +
                          $"('CF', '103', 'City', '{thirdRate}', NULL, NULL, NULL, NULL, NULL), ('CF', '109', NULL, NULL, NULL, NULL, 'G-1', 'P-2', 'C-3')");
        }

        [Fact]
        public void TaxesComeFromTheThreeTaxSettings()
        {
            Taxes("");

            TaxInfo taxes = Util.GetTaxesInfo();

            Assert.Equal(new[] { "GST", "PST", "City" }, new[] { taxes.Tax1Name, taxes.Tax2Name, taxes.Tax3Name });
            Assert.Equal(new[] { "G-1", "P-2", "C-3" }, new[] { taxes.Tax1ID, taxes.Tax2ID, taxes.Tax3ID });
            // An empty third rate is expected to read as 0 and to mark that tax hidden.
            Assert.Equal(new[] { 5, 2.5, 0 }, new[] { taxes.Tax1Rate, taxes.Tax2Rate, taxes.Tax3Rate });
            Assert.Equal(new[] { false, false, true }, new[] { taxes.Tax1Hide, taxes.Tax2Hide, taxes.Tax3Hide });
            // The flags line up as FILED5 for surcharge, FILED6 for delivery charge and FILED9 for
            // tip. A '1' gives true, while '0' or NULL gives false.
            Assert.Equal(new[] { true, false, false }, new[] { taxes.Tax1IncludeSurcharge, taxes.Tax2IncludeSurcharge, taxes.Tax3IncludeSurcharge });
            Assert.Equal(new[] { false, true, false }, new[] { taxes.Tax1IncludeDelCharge, taxes.Tax2IncludeDelCharge, taxes.Tax3IncludeDelCharge });
            Assert.Equal(new[] { true, false, false }, new[] { taxes.Tax1IncludeTip, taxes.Tax2IncludeTip, taxes.Tax3IncludeTip });
            Assert.Equal("Delivery Charge Tax", taxes.DelChargeTaxName);

            Database.Exec("DELETE FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '103'");
            // With only two tax rows left, the test expects an IndexOutOfRangeException rather
            // than a default third tax.
            Assert.Throws<IndexOutOfRangeException>(() => Util.GetTaxesInfo());
        }

        [Fact]
        public void TaxesAreTakenInCodeOrderAfterASettingIsUpdated()
        {
            Taxes("0");
            // An UPDATE writes the row again, so CF 101 may no longer be first in stored order.
            // The assertions check that it still maps to Tax1.
            Database.Exec("UPDATE BAS_D SET FILED2 = '2.25' WHERE BASH_CODE = 'CF' AND BASD_CODE = '101'");
            // With the table's statistics gathered, as on a shop's server, the few rows are read in their stored order.
            Process.Start(new ProcessStartInfo("psql", $"\"host=127.0.0.1 user={Database.User} password={Database.Password} dbname={Database.Name}\" -qc \"ANALYZE BAS_D\"") { UseShellExecute = false }).WaitForExit();

            TaxInfo taxes = Util.GetTaxesInfo();

            Assert.Equal(new[] { "GST", "PST", "City" }, new[] { taxes.Tax1Name, taxes.Tax2Name, taxes.Tax3Name });
            Assert.Equal(new[] { 2.25, 2.5, 0 }, new[] { taxes.Tax1Rate, taxes.Tax2Rate, taxes.Tax3Rate });
        }

        [Fact]
        public void PaymentMethodsAreNamedByTheirCode()
        {
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, NAME) VALUES ('PY', '951', 'Cash'), ('PY', '952', 'Visa')");
            Database.Exec($"INSERT INTO ORDER_AC (SALEDATE, CHECK_NO, SNO, PAY_TYPE, APPAMT) VALUES ('{Day}', '00951', 1, 'PY952', 10), ('{Day}', '00951', 2, 'PY951', 5)");

            Dictionary<string, string> methods = Util.GetAllPaymentsMethods();

            Assert.Equal("Cash", methods["PY951"]);
            Assert.Equal("Visa", methods["PY952"]);
            Assert.Equal("Visa", Util.PayTypeToStringType("PY952"));
            // A check can be paid with several types, so the names are sorted before comparing.
            Assert.Equal(new[] { "Cash", "Visa" }, Util.GetTypesOfPaid(Day, "00951").OrderBy(n => n));
            // An unknown pay type gives an empty string rather than an exception.
            Assert.Equal("", Util.PayTypeToStringType("PY959"));
        }

        [Fact]
        public void BusinessDayTurnsAtTheConfiguredTime()
        {
            DateTime now = DateTime.Now;
            // FILED2 of CF 110 holds the turnover time as HHmm. A time 30 minutes ago means
            // today's business day has already turned, so the next closing is tomorrow at that
            // time.
            DateTime turn = now.AddMinutes(-30);
            Database.Exec($"INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED2) VALUES ('CF', '110', '{turn:HHmm}')");

            Assert.Equal(turn.ToString("HH:mm"), Util.GetOpenningTime());
            DateTime next = Util.GetNextClosingTime();
            Assert.Equal(turn.Date.AddDays(1).AddHours(turn.Hour).AddMinutes(turn.Minute), next);
            Assert.Equal(next.AddDays(-1), Util.GetPreviousClosingTime());

            turn = now.AddMinutes(30);
            Database.Exec($"UPDATE BAS_D SET FILED2 = '{turn:HHmm}' WHERE BASH_CODE = 'CF' AND BASD_CODE = '110'");
            // A time 30 minutes ahead has not passed yet, so the next closing is later today.
            Assert.Equal(turn.Date.AddHours(turn.Hour).AddMinutes(turn.Minute), Util.GetNextClosingTime());

            Database.Exec("UPDATE BAS_D SET FILED2 = '9' WHERE BASH_CODE = 'CF' AND BASD_CODE = '110'");
            // A one-character value such as '9' is expected to make the HHmm parsing throw
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => Util.GetOpenningTime());
        }

        [Fact]
        public void OpenOrderIsReadWithItsLinesAndStatus()
        {
            Database.Exec("INSERT INTO ORDER_H (SALEDATE, CHECK_NO, TAB_CODE, BUSI_TYPE, SOURCE_TYPE, PAGER_NO, AMT) " +
                          $"VALUES ('{Day}', '00951', '0951', 'R', 3, '17', 30), ('{Day}', '00952', '0952', 'D', NULL, NULL, 4)");
            Database.Exec("INSERT INTO ORDER_D (SALEDATE, CHECK_NO, TAB_CODE, SNO, LNO, ITEM_CODE, QTY, PRICE) " +
                          $"VALUES ('{Day}', '00951', '0951', 1, 0, '950001', 3, 27), ('{Day}', '00951', '0951', 2, 0, '950002', 1, 3), ('{Day}', '00952', '0952', 1, 0, '950001', 1, 4)");
            Database.Exec($"INSERT INTO ORDER_M (SALEDATE, CHECK_NO, TAB_CODE, SNO, LNO, TNO, MODIFIER_ECODE) VALUES ('{Day}', '00951', '0951', 1, 0, 1, '950009')");
            Database.Exec($"INSERT INTO ORDER_RECEIVED (SALEDATE, CHECK_NO, TAB_CODE, STATUS) VALUES ('{Day}', '00951', '0951', 1)");

            // The filters are business types, table code, sale date and check number. Check 00951
            // is type R, so it matches the "R","T" list.
            DataSet order = Util.GetOrdersDetails(new[] { "R", "T" }, "0951", Day, "00951");

            Assert.Equal(new[] { "ORDER_D", "ORDER_M", "ORDER_K", "ORDER_H" }, order.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(new[] { 1, 2 }, order.Tables["ORDER_D"].Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["SNO"])).OrderBy(n => n));
            Assert.Equal("950009", order.Tables["ORDER_M"].Rows.Cast<DataRow>().Single()["MODIFIER_ECODE"]);
            Assert.Empty(order.Tables["ORDER_K"].Rows.Cast<DataRow>());
            // RECEIVED_STATUS is expected on the header, taken from the ORDER_RECEIVED row.
            Assert.Equal(1, Convert.ToInt32(order.Tables["ORDER_H"].Rows.Cast<DataRow>().Single()["RECEIVED_STATUS"]));
            // Null filters keep only the date, so all three lines of both checks are returned.
            Assert.Equal(3, Util.GetOrdersDetails(null, null, Day, null).Tables["ORDER_D"].Rows.Count);
            // Check 00951 is type R, so a "D"-only filter leaves no header.
            Assert.Empty(Util.GetOrdersDetails(new[] { "D" }, null, Day, "00951").Tables["ORDER_H"].Rows.Cast<DataRow>());

            Assert.Equal(9, double.Parse(Util.GetItemPrice(Day, "00951", "1", "0")));
            Assert.Equal((SourceTypeEnum)3, Util.GetPlaceType(Day, "00951"));
            // A NULL SOURCE_TYPE reads as 0.
            Assert.Equal((SourceTypeEnum)0, Util.GetPlaceType(Day, "00952"));
            Assert.Equal("17", Util.GetPagerNumber(Day, "00951"));
        }

        [Fact]
        public void ItemPriceFollowsThePriceList()
        {
            Database.Exec("INSERT INTO ITEM (ITEM_CODE, NAME1, PRICE, DINEINPRICE, QSERVEPRICE, DELIVERYPRICE, DRIVETHRUPRICE) " +
                          "VALUES ('950001', 'Tea', 2, 2.5, 1.8, 3, 2.2), ('950002', 'Water', 1, NULL, NULL, NULL, NULL)");

            // The test expects each price list to read its own column: NORMAL uses PRICE,
            // DRINKHOUR uses DINEINPRICE, TAKEOUT uses QSERVEPRICE, RECEIVE uses DELIVERYPRICE,
            // and COURSE uses DRIVETHRUPRICE.
            Assert.Equal(new[] { 2, 2.5, 1.8, 3, 2.2 },
                new[] { Order.ITEM_PRICE.NORMAL, Order.ITEM_PRICE.DRINKHOUR, Order.ITEM_PRICE.TAKEOUT, Order.ITEM_PRICE.RECEIVE, Order.ITEM_PRICE.COURSE }
                    .Select(p => double.Parse(Util.GetItemPrice("950001", p))));
            // Water has no delivery price, so it falls back to its PRICE of 1.
            Assert.Equal(1, double.Parse(Util.GetItemPrice("950002", Order.ITEM_PRICE.RECEIVE)));
            Assert.Equal("", Util.GetItemPrice("950003"));
        }

        [Fact]
        public void TerminalPasscodeAndPrintLanguages()
        {
            Database.Exec("INSERT INTO POS_LICENSE (POS_ID, DEVICE_NUMBER, SETTINGS_PASSCODE) VALUES ('01', 'DEV-A', '4321'), ('02', 'DEV-B', NULL)");
            // The current POS 01 language and whether the row existed are captured so the end of
            // the test can put them back.
            string pos = ZENMETOR.Util.clsDBProcess.DBSelect("SELECT COALESCE(LANGUAGE, '') FROM POS WHERE POS_ID = '01'");
            bool hadPos = ZENMETOR.Util.clsDBProcess.DBSelect("SELECT COUNT(*) FROM POS WHERE POS_ID = '01'") == "1";
            Database.Exec("DELETE FROM POS WHERE POS_ID = '01'; INSERT INTO POS (POS_ID, NAME, LANGUAGE, SECOUNDLANGUAGE) VALUES ('01', 'Front', 'ENG', 'ARA')");
            // The "u-" prefix lets Dispose delete these words. Two rows share "u-Total", and the
            // one with PrintRcp 1 is expected to win when printing.
            Database.Exec("INSERT INTO LANGUAGE (ENG, ARA, PrintRcp) VALUES ('u-Total', 'u-Majmu', 0), ('u-Total', 'u-Al-Majmu', 1), ('u-Tea', 'u-Shai', 0)");

            Assert.Equal("4321", Util.GetSettingsPasscodeByPosId("01"));
            // A licence with a NULL passcode gives "", and a POS id with no licence gives null.
            Assert.Equal("", Util.GetSettingsPasscodeByPosId("02"));
            Assert.Null(Util.GetSettingsPasscodeByPosId("09"));

            Assert.Equal("ENG", PrintTranslation.CurrentPOSLanguage);
            Assert.True(PrintTranslation.CanPrintInSecondLanguage);
            Assert.Equal("u-Al-Majmu", PrintTranslation.GetWordBySecondaryLanguage("u-Total"));
            Assert.Equal("u-Shai", PrintTranslation.GetWordBySecondaryLanguage("u-Tea"));
            Assert.Equal("u-Tea", PrintTranslation.GetWordByPrimaryLanguage("u-Tea"));
            // A word with no LANGUAGE row comes back unchanged.
            Assert.Equal("Coffee", PrintTranslation.GetWordByPrimaryLanguage("Coffee"));

            Database.Exec("UPDATE POS SET SECOUNDLANGUAGE = 'ENG' WHERE POS_ID = '01'");
            // A second language equal to the first, or NULL, means there is nothing else to print
            // in.
            Assert.False(PrintTranslation.CanPrintInSecondLanguage);
            Database.Exec("UPDATE POS SET SECOUNDLANGUAGE = NULL WHERE POS_ID = '01'");
            Assert.False(PrintTranslation.CanPrintInSecondLanguage);
            Assert.Equal("Coffee", PrintTranslation.GetWordBySecondaryLanguage("Coffee"));
            Database.Exec(hadPos ? $"UPDATE POS SET LANGUAGE = NULLIF('{pos}', '') WHERE POS_ID = '01'" : "DELETE FROM POS WHERE POS_ID = '01'");
        }

        [Fact]
        public void CurrenciesAndTheirNumberFormats()
        {
            // FM 110 is expected to give the default number format "0.00". FC JOD gives the
            // currency JOD a "0.000" format and 3 digits.
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, FILED1, FILED2, FILED3) VALUES ('FM', '110', '0.00', NULL, NULL), ('FM', '101', NULL, NULL, '2'), ('FC', 'JOD', NULL, '0.000', '3')");

            string[] currencies = Util.GetCurrency();

            Assert.Contains("USD", currencies);
            Assert.Contains("JOD", currencies);
            // The list is expected to be sorted and free of duplicates.
            Assert.Equal(currencies.Distinct().OrderBy(c => c), currencies);
            // The format lookup key carries the FC prefix. USD, an empty key and any code with no
            // FC row all fall back to "0.00".
            Assert.Equal("0.000", "FCJOD".GetCurrencyFormat());
            Assert.Equal("0.00", "USD".GetCurrencyFormat());
            Assert.Equal("0.00", "".GetCurrencyFormat());
            Assert.Equal(3, Util.GetCurrencyDigits("JOD"));
            Assert.Equal(2, Util.GetCurrencyDigits("EUR"));
            Assert.Equal("12.50", Util.GetNumberByCurrentPrecision("12.5"));
            Assert.Equal(2, Util.Round);
            // Text that is not a number gives null rather than an exception.
            Assert.Null(Util.GetNumberByCurrentPrecision("abc"));
        }

        [Fact]
        public void PeriodFiltersPickTheirYearMonthOrDay()
        {
            Database.Exec("INSERT INTO ORDER_H (SALEDATE, CHECK_NO, TAB_CODE) VALUES ('20310115', '00951', '0951'), ('20310220', '00951', '0951'), ('20320101', '00951', '0951')");
            // Both the month "203101" and the year "2031" are expected to parse to the first day
            // of that January, which is why from equals to.
            DateTime from = Util.GetDateTimePeriod(SelectedPeriodTabEnum.MONTH, "203101"), to = Util.GetDateTimePeriod(SelectedPeriodTabEnum.ANUAL, "2031");
            // end lands 13 days after that first day, one day before the January row's day.
            DateTime end = to.AddDays(13);
            Func<SelectedPeriodTabEnum?, string> count = period =>
                ZENMETOR.Util.clsDBProcess.DBSelect("SELECT COUNT(*) FROM ORDER_H WHERE CHECK_NO = '00951' AND " + Util.GetWhereHdateColumnByPeriod(period, from, end, "SALEDATE"));

            Assert.Equal(new DateTime(2031, 1, 1), from);
            Assert.Equal(from, to);
            // The year filter counts both rows of that year and the month filter counts only the
            // January one. The day filter finds nothing until end is moved forward one day onto
            // the January row's day.
            Assert.Equal("2", count(SelectedPeriodTabEnum.ANUAL));
            Assert.Equal("1", count(SelectedPeriodTabEnum.MONTH));
            Assert.Equal("0", count(SelectedPeriodTabEnum.DAY));
            // A null period is expected to give a condition that matches no rows.
            Assert.Equal("0", count(null));
            end = end.AddDays(1);
            Assert.Equal("1", count(SelectedPeriodTabEnum.DAY));
            Assert.Equal("203101", Util.GetHdateByPeriod(SelectedPeriodTabEnum.MONTH, from));
            Assert.Equal("LEFT(HDATE, 4)", Util.GetHdateColumnByPeriod(SelectedPeriodTabEnum.ANUAL, "HDATE"));
            // From January of one year to February of the next is 12 + 1 = 13 months.
            Assert.Equal(13, Util.GetMonthDifference(new DateTime(2032, 2, 1), from));
            Database.Exec("DELETE FROM ORDER_H WHERE CHECK_NO = '00951' AND SALEDATE LIKE '203%'");
        }

        [Fact]
        public void DiscountsAndTablesAreNamedByTheirCode()
        {
            Database.Exec("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, NAME, FILED1, FILED2) VALUES ('DC', '951', 'Staff', '10', NULL), ('DC', '952', 'Voucher', NULL, '5')");
            Database.Exec("INSERT INTO TAB (TAB_CODE, NAME) VALUES ('0951', 'Window 1')");

            Assert.Equal("Staff", Util.GetDiscountNameByCode("951"));
            // FILED1 holds a percentage and FILED2 a fixed amount. Whichever one is set decides
            // IsDiscountPercentage and the default amount.
            Assert.True(Util.IsDiscountPercentage("951"));
            Assert.Equal(10, Util.GetDiscountDefAmt("951"));
            Assert.False(Util.IsDiscountPercentage("952"));
            Assert.Equal(5, Util.GetDiscountDefAmt("952"));
            Assert.Equal("Window 1", Util.GetTableNameByCode("0951"));
            Assert.Equal("", Util.GetDiscountNameByCode("959"));
            Database.Exec("DELETE FROM TAB WHERE TAB_CODE = '0951'");
        }

        [Fact]
        public void ImagesAndTextsAreChecked()
        {
            using (var image = new System.Drawing.Bitmap(3, 1))
            {
                image.SetPixel(0, 0, System.Drawing.Color.White);
                image.SetPixel(1, 0, System.Drawing.Color.FromArgb(200, 200, 150));
                image.SetPixel(2, 0, System.Drawing.Color.FromArgb(161, 161, 161));

                // Each pixel of this 3 by 1 image gives one byte. The test expects white and
                // mid-grey to give 0 and the yellowish pixel to give 1.
                Assert.Equal(new byte[] { 0, 1, 0 }, Util.ImageToBlackWhite(image));
                // Reading the bytes back as an image must reproduce the exact colour, so the
                // encoding ImageToByte uses cannot lose pixel data.
                using (var copy = (System.Drawing.Bitmap)System.Drawing.Image.FromStream(new MemoryStream(Util.ImageToByte(image))))
                    Assert.Equal(image.GetPixel(1, 0).ToArgb(), copy.GetPixel(1, 0).ToArgb());
            }
            Assert.True(Util.IsEnglish("Table 12 (Patio)"));
            Assert.False(Util.IsEnglish("Table 12 \u0637\u0627\u0648\u0644\u0629"));
            // The expected value is the standard SHA-256 digest of "abc" as lowercase hex, so this
            // fixes both the hashing and the text encoding.
            Assert.Equal("ba7816bf8f01cfea414140de5dae2223b00361a396177a9cb410ff61f20015ad", Util.ComputeSha256Hash("abc"));
        }

        [Fact]
        public void CompressedDataComesBackWhole()
        {
            // 200 copies of a 26-byte phrase give 5,200 bytes, so packed must come under 520
            // bytes.
            byte[] data = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("Burger, fries and a cola. ", 200)));

            byte[] packed = Util.Compress(data);

            Assert.True(packed.Length < data.Length / 10);
            Assert.Equal(data, Util.Decompress(packed));
            // CompressToZip output is read back with the framework's GZipStream to show it is
            // standard gzip.
            using (var gzip = new GZipStream(new MemoryStream(Util.CompressToZip(data)), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                gzip.CopyTo(output);
                Assert.Equal(data, output.ToArray());
            }
            // Empty input must come back as an empty array, not null.
            Assert.Empty(Util.Decompress(Util.Compress(new byte[0])));
        }

        [Fact]
        public void XmlSerializerRoundTrip()
        {
            var settings = new LocalConnectionSettings { DataPath = @"C:\Company\Shop & Bar.qbw" };

            string xml = XmlSerializerHelper.Serialize(settings);

            // The ampersand in the path must be escaped in the XML and restored on reading.
            Assert.Contains("Shop &amp; Bar.qbw", xml);
            Assert.Equal(settings.DataPath, XmlSerializerHelper.Deserialize<LocalConnectionSettings>(xml).DataPath);
            // A null object serializes to "", and blank text deserializes to null.
            Assert.Equal("", XmlSerializerHelper.Serialize<LocalConnectionSettings>(null));
            Assert.Null(XmlSerializerHelper.Deserialize<LocalConnectionSettings>(" "));
            // A document whose root element is not LocalConnectionSettings is expected to throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => XmlSerializerHelper.Deserialize<LocalConnectionSettings>("<Other />"));
        }

        [Fact]
        public void CardNumberShowsItsLastFourDigits()
        {
            string stored;
            // Builds a stored card number by encrypting it with TripleDES in ECB mode, keyed with
            // the MD5 hash of a fixed string, and storing the result as Base64. creditlast4digit
            // is expected to undo this and return only the last four digits.
            using (MD5 md5 = MD5.Create())
            using (TripleDES des = TripleDES.Create())
            {
                des.Key = md5.ComputeHash(Encoding.UTF8.GetBytes("CARD_KEY_PLACEHOLDER"));
                des.Mode = CipherMode.ECB;
                byte[] card = Encoding.UTF8.GetBytes("4111111111111234");
                stored = Convert.ToBase64String(des.CreateEncryptor().TransformFinalBlock(card, 0, card.Length));
            }

            Assert.Equal("1234", CreditInfo.creditlast4digit(stored));
            // Short values that are not stored in encrypted form come back as given.
            Assert.Equal("9876", CreditInfo.creditlast4digit("9876"));
            Assert.Equal("VIP", CreditInfo.creditlast4digit("VIP"));
        }

        [Fact]
        public void FourLetterCardAliasComesBackUnchanged()
        {
            // A four-letter value is returned unchanged rather than being treated as an encrypted
            // number.
            Assert.Equal("AMEX", CreditInfo.creditlast4digit("AMEX"));
        }
    }
}
