using ZENMETOR.Util;
using Models;
using Models.Enum;
using Models.Interface;
using POPsAPI.Helper;
using System.Text;

namespace POPsAPI.Repositories
{
    public class EWalletRepository
    {
        /// <summary>
        /// update ewallet
        /// </summary>
        /// <typeparam name="T">wallet setting model that implements the abstract class</typeparam>
        /// <param name="eWallet">wallet to be updated</param>
        /// <param name="settings">wallet setting</param>
        /// <param name="acitve">wallet active or not</param>
        public static void UpdateEWallet<T>(EWalletEnum eWallet, T settings, bool acitve) where T : IXmlDataModel
        {
            // Active maps to HIDE 0 and inactive to HIDE 1. The same flag is applied to the wallet
            // row and to its linked BAS_D rows.
            var query = new StringBuilder();
            query.AppendLine($"UPDATE EWALLET SET");
            query.AppendLine($"  Settings = N'{Util.ParseToXML(settings)}'");
            query.AppendLine($"  , HIDE = {(acitve ? "0" : "1")}");
            query.AppendLine($"WHERE WalletCode = {(int)eWallet}");
            query.AppendLine();
            query.AppendLine($"UPDATE D SET D.HIDE = {(acitve ? "0" : "1")} FROM BAS_D D");
            // A BAS_D row is linked when BASH_CODE followed by BASD_CODE as text equals the
            // wallet's BAS_BL or BAS_PY. For example, "AB" and 12 match "AB12".
            query.AppendLine($"INNER JOIN EWALLET W ON W.BAS_BL = D.BASH_CODE + CAST(D.BASD_CODE AS VARCHAR) OR");
            query.AppendLine($"                        W.BAS_PY = D.BASH_CODE + CAST(D.BASD_CODE AS VARCHAR)");
            query.AppendLine($"WHERE W.WalletCode = {(int)eWallet}");

            clsDBProcess.DBExec(query.ToString(), true);
        }

        /// <summary>
        /// get wallet setting
        /// </summary>
        /// <typeparam name="T">wallet setting model that implements the abstract class</typeparam>
        /// <param name="benefitPay">wallet</param>
        public static T GetEwalletSettings<T>(EWalletEnum benefitPay) where T : IXmlDataModel
        {
            // Reads the Settings XML from the EWALLET row whose WalletCode is the enum's integer
            // value.
            return Util.GetXMLColumn<T>("EWALLET", (int)benefitPay, "WalletCode", "Settings");
        }
    }
}
