using System.Data.SqlClient;
using PrintXP.POSPrinter;
using ZENMETOR.Util;

namespace POPs.UTIL
{
    /// <summary>
    /// Kitchen printer fail-over: a kitchen printer of this terminal (POSUNIT row with the printer key BAS_PT)
    /// may name another unit in BACKUP_UNITTYPE, which takes its tickets while it does not answer.
    /// </summary>
    public static class PrinterConnectivity
    {
        /// <summary>
        /// The unit type the check's kitchen ticket for printerKey goes to instead: the backup unit when the
        /// printer does not answer and the backup does; "" to keep the printer.
        /// </summary>
        public static string CheckKitchenPrinter(string printerKey, string saleDate, string checkNo)
        {
            if (DocumentPrinter.CheckKitchenPrintDriver(printerKey))
                return "";
            SqlCommand cmd = new SqlCommand("SELECT BACKUP_UNITTYPE FROM POSUNIT WHERE POS_ID = @pos AND BAS_PT = @pt");
            cmd.Parameters.AddWithValue("@pos", clsUtil.getposid());
            cmd.Parameters.AddWithValue("@pt", printerKey ?? "");
            string backup = clsDBProcess.DBSelect(cmd).Trim();
            if (backup == "" || !DocumentPrinter.CheckPrintDriver(clsConfig.GetPORT(backup)))
                return "";
            clsUtil.writeinfolog($"[KITCHEN]\t{saleDate} {checkNo}: printer {printerKey} does not answer, printed on {backup}");
            return backup;
        }
    }
}
