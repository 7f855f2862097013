using System.Data;
using System.Data.SqlClient;

namespace ZENMETOR.Util
{
    /// <summary>
    /// Shop configuration, read from the database: codevals("CF123", n) is BAS_D.FILEDn of the row
    /// BASH_CODE 'CF', BASD_CODE '123'. A missing row or value answers "" (not set).
    /// </summary>
    public static partial class clsConfig
    {
        /// <summary>The receipt language of this terminal (POS.LANGUAGE), read by init.</summary>
        public static string CFLang { get; private set; } = "";

        public static void init()
        {
            CFLang = Select("SELECT LANGUAGE FROM POS WHERE POS_ID = @pos", "@pos", clsUtil.getposid());
        }

        static string Select(string sql, params object[] nameValues)
        {
            SqlCommand cmd = new SqlCommand(sql);
            for (int i = 0; i + 1 < nameValues.Length; i += 2)
                cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? System.DBNull.Value);
            DataTable dt = new DataTable();
            if (clsDBProcess.DBSelect(cmd, dt) != 0 || dt.Rows.Count == 0)
                return "";
            return dt.Rows[0][0].ToString();
        }

        /// <summary>FILEDn (1..20) of the code row; code is BASH_CODE (2 characters) + BASD_CODE.</summary>
        public static string codevals(string code, int item)
        {
            if (string.IsNullOrEmpty(code) || code.Length < 3 || item < 1 || item > 20)
                return "";
            return Select($"SELECT FILED{item} FROM BAS_D WHERE BASH_CODE = @h AND BASD_CODE = @d",
                "@h", code.Substring(0, 2), "@d", code.Substring(2));
        }

        /// <summary>The NAME of the code row.</summary>
        public static string codeval(string code)
        {
            if (string.IsNullOrEmpty(code) || code.Length < 3)
                return "";
            return Select("SELECT NAME FROM BAS_D WHERE BASH_CODE = @h AND BASD_CODE = @d",
                "@h", code.Substring(0, 2), "@d", code.Substring(2));
        }

        public static string getmsg(string id)
        {
            return Select("SELECT MSG FROM BAS_MESSAGE WHERE MSG_ID = @id", "@id", id);
        }

        public static string getmsg(int id)
        {
            return getmsg(id.ToString());
        }

        /// <summary>The message as printed on receipts.</summary>
        public static string getprintmsg(string id)
        {
            return Select("SELECT PRINTMSG FROM BAS_MESSAGE WHERE MSG_ID = @id", "@id", id);
        }

        /// <summary>The number format of FM&lt;code&gt; (FILED1); format stays as it is when none is set.</summary>
        public static void getformat(string code, ref string format)
        {
            string value = codevals("FM" + code, 1);
            if (value != "")
                format = value;
        }

        /// <summary>This terminal's cash drawer: 'CB' + the BAS_D 'CB' row whose FILED1 is the POS id.</summary>
        public static string getcashboxcode()
        {
            return Select("SELECT BASH_CODE + CAST(BASD_CODE AS VARCHAR) FROM BAS_D WHERE BASH_CODE = 'CB' AND FILED1 = @pos",
                "@pos", clsUtil.getposid());
        }
    }
}
