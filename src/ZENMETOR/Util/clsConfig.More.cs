using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZENMETOR.Util
{
    /// <summary>
    /// This terminal's devices and screens, read from POSUNIT (POS_ID, UNITTYPE such as R00 receipt, B00 bill,
    /// C00 customer display, Knn kitchen; BAS_PT the printer key; PORT, PORTPROP "baud,parity,bits,stop,handshake",
    /// NAME, POSMODEL, VALUE1/VALUE2, BACKUP_UNITTYPE) and BTN_LAYOUT; plus number formats and messages.
    /// Nothing configured answers "" or no rows.
    /// </summary>
    public static partial class clsConfig
    {
        static DataRow[] Rows(string sql, params object[] nameValues)
        {
            SqlCommand cmd = new SqlCommand(sql);
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
                cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
            DataTable dt = new DataTable();
            return clsDBProcess.DBSelect(cmd, dt) == 0 ? dt.Select() : new DataRow[0];
        }

        static string Unit(string column, string unitType)
        {
            return Select($"SELECT {column} FROM POSUNIT WHERE POS_ID = @pos AND UNITTYPE = @unit", "@pos", clsUtil.getposid(), "@unit", unitType);
        }

        /// <summary>The port (COM1, LPT1, a printer name, "email", …) of this terminal's unit.</summary>
        public static string GetPORT(string unitType)
        {
            return Unit("PORT", unitType);
        }

        /// <summary>The serial settings of this terminal's unit.</summary>
        public static string GetPORTPROP(string unitType)
        {
            return Unit("PORTPROP", unitType);
        }

        /// <summary>The serial settings of this terminal's printer with the printer key basPt.</summary>
        public static string GetPOSPRTCONFIG(string basPt)
        {
            return Select("SELECT PORTPROP FROM POSUNIT WHERE POS_ID = @pos AND BAS_PT = @pt", "@pos", clsUtil.getposid(), "@pt", basPt);
        }

        /// <summary>This terminal's printers that have a printer key (BAS_PT), all columns.</summary>
        public static DataRow[] getPorts()
        {
            return Rows("SELECT * FROM POSUNIT WHERE POS_ID = @pos AND COALESCE(BAS_PT, '') <> ''", "@pos", clsUtil.getposid());
        }

        /// <summary>Text n (1 or 2) of the unit, e.g. the customer display's welcome lines.</summary>
        public static string GetValue(string unitType, int n)
        {
            return n == 1 || n == 2 ? Unit("VALUE" + n, unitType) : "";
        }

        /// <summary>The language receipts are printed in; the same as CFLang.</summary>
        public static string GetPRTLang()
        {
            return CFLang;
        }

        /// <summary>The NAME or a FILEDn column of the code row.</summary>
        public static string codevals(string code, string column)
        {
            if (column == null || !Regex.IsMatch(column, "^(NAME|FILED([1-9]|1[0-9]|20))$", RegexOptions.IgnoreCase))
                return "";
            if (column.ToUpperInvariant() == "NAME")
                return codeval(code);
            return codevals(code, int.Parse(column.Substring(5)));
        }

        /// <summary>The message as printed; in the second receipt language (LANGUAGE table) when secondLanguage.</summary>
        public static string getprintmsg(string id, bool secondLanguage)
        {
            string msg = getprintmsg(id);
            return secondLanguage ? POPsAPI.Helper.PrintTranslation.GetWordBySecondaryLanguage(msg) : msg;
        }

        /// <summary>The quantity format of a measurement unit (BAS_D 'UN', FILED2); format stays as it is when none is set.</summary>
        public static void getunitformat(string unitCode, ref string format)
        {
            if (string.IsNullOrEmpty(unitCode))
                return;
            string value = codevals(unitCode.StartsWith("UN") ? unitCode : "UN" + unitCode, 2);
            if (value != "")
                format = value;
        }

        /// <summary>The amount rounded to the decimals of the number format FM&lt;code&gt;; unchanged when none is set.</summary>
        public static double clacformatapply_price(string code, double value)
        {
            string format = "";
            getformat(code, ref format);
            if (format == "")
                return value;
            int dot = format.IndexOf('.');
            int digits = dot < 0 ? 0 : format.Skip(dot + 1).TakeWhile(c => c == '0' || c == '#').Count();
            return Math.Round(value, digits, MidpointRounding.AwayFromZero);
        }

        const string LayoutOrder = " ORDER BY CASE WHEN POS_ID = @pos THEN 0 ELSE 1 END";
        const string ThisOrAnyPos = " AND (POS_ID = @pos OR COALESCE(POS_ID, '') = '')";

        /// <summary>The form's layout rows of a kind ("0" layout and font, "1" enable settings); this terminal's first.</summary>
        public static DataRow[] GetBtnLayoutInfo(string formType, string kind)
        {
            return Rows("SELECT * FROM BTN_LAYOUT WHERE FORM_TYPE = @form AND LAYOUT_TYPE = @kind" + ThisOrAnyPos + LayoutOrder,
                "@form", formType, "@kind", kind, "@pos", clsUtil.getposid());
        }

        /// <summary>The rows of a form and business type.</summary>
        public static DataRow[] GetBtnLayoutInfo(string formType, string busiType, string kind)
        {
            return Rows("SELECT * FROM BTN_LAYOUT WHERE FORM_TYPE = @form AND BUSI_TYPE = @busi AND LAYOUT_TYPE = @kind" + ThisOrAnyPos + LayoutOrder,
                "@form", formType, "@busi", busiType, "@kind", kind, "@pos", clsUtil.getposid());
        }

        /// <summary>The rows of one button (CODE) of a form and business type.</summary>
        public static DataRow[] GetBtnLayoutInfo(string formType, string busiType, string code, string kind)
        {
            return Rows("SELECT * FROM BTN_LAYOUT WHERE FORM_TYPE = @form AND BUSI_TYPE = @busi AND CODE = @code AND LAYOUT_TYPE = @kind" + ThisOrAnyPos + LayoutOrder,
                "@form", formType, "@busi", busiType, "@code", code, "@kind", kind, "@pos", clsUtil.getposid());
        }

        /// <summary>The button a terminal places at column x, row y of a page.</summary>
        public static DataRow[] GetBtnLayoutInfo(string posId, string formType, string busiType, int x, int y, int page, string kind)
        {
            return Rows("SELECT * FROM BTN_LAYOUT WHERE POS_ID = @pos AND FORM_TYPE = @form AND BUSI_TYPE = @busi AND X = @x AND Y = @y AND PAGE = @page AND LAYOUT_TYPE = @kind",
                "@pos", posId, "@form", formType, "@busi", busiType, "@x", x, "@y", y, "@page", page, "@kind", kind);
        }
    }
}
