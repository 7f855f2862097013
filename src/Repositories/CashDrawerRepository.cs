/*
 * Creates, reads, updates and removes rows of BAS_D whose BASH_CODE is 'CB'; each row is a drawer
 * or bank with an optional POS ID in FILED1 and an optional employee code in FILED2. Drawer
 * methods run their SQL at once through clsDBProcess, while the staff-bank write methods only
 * build SQL text and return it for the caller to run. New codes come from the highest existing
 * 'CB' code plus one. Open sessions in CASHIER_BANK (CLOSE_TYPE '0') decide which drawers count as
 * free and whether a POS is signed in.
 */
using ZENMETOR.Util;
using POPsAPI.Helper;
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Text;

namespace POPsAPI.Repositories
{
    public class CashDrawerRepository : BaseRepository
    {        
        /// <summary>
        /// Allocates the next code, inserts the row and returns the code read back through the
        /// OUTPUT clause; it throws when no code comes back.
        /// </summary>
        public static string InsertCashDrawer(string name, bool hide = false, string posID = null, string EmpCode = null)
        {
            // With no 'CB' rows ISNULL turns the missing maximum into 99, so the first code is
            // 100; if the highest code is 105, this yields 106.
            string defaultCashDrawerCode = clsDBProcess.DBSelect(string.Format("SELECT ISNULL(MAX(BASD_CODE), 99) + 1 FROM BAS_D WHERE BASH_CODE ='{0}'", "CB"), true);

            StringBuilder sql = new StringBuilder();
            sql.AppendLine("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, NAME, FILED1 , HIDE, FILED2) ");
            sql.AppendLine(" OUTPUT Inserted.BASD_CODE");
            // The name is quote-doubled and written as an N'' literal so Unicode text survives;
            // hide becomes the number 1 or 0.
            sql.AppendLine(string.Format("VALUES ('CB', '{0}', N'{1}', {2} , '{3}',{4})", defaultCashDrawerCode, EscapeSql(name), Util.GetValueOrNULL(posID, false), hide ? "1" : "0", Util.GetValueOrNULL(EmpCode, false)));

            string newCode = clsDBProcess.DBSelect(sql.ToString(), true);
            if (string.IsNullOrWhiteSpace(newCode))
            {
                throw new Exception("Insert CashDrawer Failed");
            }

            return newCode;
        }

        /// <summary>
        /// Returns the INSERT text without running it. The code is picked when the text is built,
        /// so each statement should run before the next one is built, or two statements will carry
        /// the same code.
        /// </summary>
        public static string InsertStaffBank(string name, bool hide = false, string EmpCode = null)
        {
            string defaultCashDrawerCode = clsDBProcess.DBSelect(string.Format("SELECT ISNULL(MAX(BASD_CODE), 99) + 1 FROM BAS_D WHERE BASH_CODE ='{0}'", "CB"), true);

            StringBuilder sql = new StringBuilder();
            sql.AppendLine("INSERT INTO BAS_D (BASH_CODE, BASD_CODE, NAME, HIDE, FILED2) ");
            sql.AppendLine(string.Format("VALUES ('CB', '{0}', N'{1}','{2}',{3})", defaultCashDrawerCode, EscapeSql(name), hide ? "1" : "0",Util.GetValueOrNULL(EmpCode, false)));

            return sql.ToString();
        }

        /// <summary>
        /// Overwrites name, POS link and hide flag on one 'CB' row, or on every row that matches
        /// the fallback key.
        /// </summary>
        public static void UpdateCashDrawer(string basdCode, string name, bool hide = false, string posID = null)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("UPDATE BAS_D ");
            sql.AppendLine(string.Format("SET NAME = N'{0}' ", EscapeSql(name)));
            sql.AppendLine(string.Format("	, FILED1 = {0} ", Util.GetValueOrNULL(posID, false)));
            sql.AppendLine(string.Format("	, HIDE = {0} ", hide ? "1" : "0")); 
            sql.AppendLine("WHERE BASH_CODE = 'CB' ");

            //Different key condition for different sync method
            if (!string.IsNullOrWhiteSpace(basdCode))
            {
                sql.Append(string.Format(" AND BASD_CODE = '{0}' ", EscapeSql(basdCode)));
            }
            else
            {
                sql.Append(string.Format(" AND FILED1 = '{0}' ", EscapeSql(posID)));
            }

            clsDBProcess.DBExec(sql.ToString(), true);
        }

        /// <summary>
        /// Removes every 'CB' row linked to this POS ID, so more than one row goes if several share
        /// it.
        /// </summary>
        public static void DeleteCashDrawerByPosID(string posID)
        {            
            clsDBProcess.DBExec(string.Format("DELETE FROM BAS_D WHERE BASH_CODE = 'CB' AND FILED1 = '{0}'", EscapeSql(posID)), true);
        }
        
        public static void DeleteCashDrawerByCode(string basdCode)
        {
            clsDBProcess.DBExec(string.Format("DELETE FROM BAS_D WHERE BASH_CODE = 'CB' AND BASD_CODE = '{0}'", EscapeSql(basdCode)), true);
        }

        /// <summary>
        /// Marks the employee's bank as hidden instead of deleting it, and returns the SQL text for
        /// the caller to run; EnableStaffBankByEmployee clears the same flag.
        /// </summary>
        public static string DeleteStaffBankByEmployee(string EmpCode)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(string.Format("UPDATE BAS_D SET HIDE=1 WHERE BASH_CODE='CB' AND FILED2 = '{0}'", EscapeSql(EmpCode)));

            return sql.ToString();
        }

        /// <summary>
        /// Renames the bank after the employee with " Bank" appended, so Name "Ann" gives "Ann
        /// Bank".
        /// </summary>
        public static string UpdateStaffBankByEmployee(string EmpCode,string Name)
        {
            StringBuilder sql = new StringBuilder();
                sql.AppendLine(string.Format("UPDATE BAS_D SET NAME=N'{0} Bank' WHERE BASH_CODE='CB' AND FILED2 = '{1}'", EscapeSql(Name), EscapeSql(EmpCode)));

            return sql.ToString();
        }

        public static string EnableStaffBankByEmployee(string EmpCode)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine(string.Format("UPDATE BAS_D SET HIDE=0 WHERE BASH_CODE='CB' AND FILED2 = '{0}'", EscapeSql(EmpCode)));

            return sql.ToString();
        }

        /// <summary>
        /// Returns null rather than an empty string when no drawer is linked to the POS.
        /// </summary>
        public static string GetCashDrawerCodeByPosID(string posID)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT BASD_CODE FROM BAS_D ");
            sql.AppendLine(string.Format("WHERE BASH_CODE = 'CB' AND FILED1 = '{0}'", EscapeSql(posID)));

            string basdCode  = clsDBProcess.DBSelect(sql.ToString(), true);
            if (!string.IsNullOrWhiteSpace(basdCode))
            {
                return basdCode;
            }

            return null;
        }
        public static string GetCashDrawerFullCodeByPosID(string posID)
        {
            StringBuilder sql = new StringBuilder();
            // Joins prefix and numeric code into one string, so code 101 gives "CB101", the form
            // used in CASHIER_BANK.CASHBOX.
            sql.AppendLine("SELECT BASH_CODE + cast(BASD_CODE as varchar) FROM BAS_D ");
            sql.AppendLine(string.Format("WHERE BASH_CODE = 'CB' AND FILED1 = '{0}'", EscapeSql(posID)));

            string basdCode = clsDBProcess.DBSelect(sql.ToString(), true);
            if (!string.IsNullOrWhiteSpace(basdCode))
            {
                return basdCode;
            }

            return null;
        }

        public static string GetCashDrawerName(string basdCode)
        {            
            string name = clsDBProcess.DBSelect(string.Format("SELECT NAME FROM BAS_D WHERE BASH_CODE = 'CB' AND BASD_CODE = '{0}'", EscapeSql(basdCode)), true);
            return name;
        }

        /// <summary>
        /// Returns null for a blank employee code, and also when CheckStatus is set and config
        /// value CF155 is not "1".
        /// </summary>
        public static string GetStaffBankCodeByEmpCode(string EmpCode, bool CheckStatus=false)
        {
            if(string.IsNullOrWhiteSpace(EmpCode))
            {
                return null;
            }

            if(CheckStatus && clsConfig.codevals("CF155",10)!="1")
            {
                return null;
            }

            // The result has the same "CB101" form as GetCashDrawerFullCodeByPosID; blank results
            // become null.
            string CashBox = clsDBProcess.DBSelect(string.Format("SELECT BASH_CODE+CONVERT(varchar,BASD_CODE) FROM BAS_D WHERE BASH_CODE = 'CB' AND FILED2 = '{0}'", EscapeSql(EmpCode)), true);
            if(string.IsNullOrWhiteSpace(CashBox))
            {
                CashBox = null;
            }

            return CashBox;
        }

        /// <summary>
        /// Reverses GetStaffBankCodeByEmpCode by matching the full prefixed code, so it expects
        /// input like "CB101".
        /// </summary>
        public static string GetEmpCodeByStaffBank(string CashBox)
        {
            string EmpCode = clsDBProcess.DBSelect(string.Format("SELECT FILED2 FROM BAS_D WHERE BASH_CODE = 'CB' AND BASH_CODE+CONVERT(varchar,BASD_CODE) = '{0}' ", EscapeSql(CashBox)), true);
            if(!string.IsNullOrEmpty(EmpCode))
            {
                return EmpCode;
            }

            return null;
        }

        /// <summary>
        /// Lists visible drawers other than code 100, either those linked to a given POS or, with
        /// no POS, those with no open session.
        /// </summary>
        public static DataTable GetAvailableCashDrawer(string posID = null)
        {
            DataTable cashdrawers = new DataTable();
          
            //using concat to combine the bashcode and basd 
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT BASH_CODE, BASD_CODE, NAME ");
            sql.AppendLine(" FROM   BAS_D D LEFT JOIN CASHIER_BANK C ON D.BASH_CODE + CAST(D.BASD_CODE AS VARCHAR) = C.CASHBOX ");
            // Placing CLOSE_TYPE in the join condition keeps drawers without an open session in
            // the result with C columns null, which the no-POS branch relies on.
            sql.AppendLine(" AND    CLOSE_TYPE = '0' ");
            sql.AppendLine(" WHERE  D.BASH_CODE = 'CB' AND BASD_CODE <> '100' ");
            sql.AppendLine(" AND D.HIDE <> '1' ");
            if (!string.IsNullOrWhiteSpace(posID))
            {
               sql.AppendLine(string.Format(" AND FILED1 = '{0}'", EscapeSql(posID)));
            }
            else
            {
               // Without a POS ID, only drawers absent from every open CASHIER_BANK session are
               // returned.
               sql.AppendLine(" AND C.CASHBOX IS NULL ");
            }
            
            clsDBProcess.DBSelect(sql.ToString(), cashdrawers, true, true);

            return cashdrawers;
        }

        /// <summary>
        /// Reports whether the POS has an open session and returns the first such session's HDATE
        /// and HNO; both outputs are null when there is none.
        /// </summary>
        public static bool IsCashierIn(string posID, out string hdate, out string hno)
        {
            String sqlcount = " SELECT     HDATE, HNO  FROM         CASHIER_BANK" +
                  "  WHERE   (CLOSE_TYPE = '0') AND (POS_ID = '" + EscapeSql(posID) + "')";

            ArrayList alist = new ArrayList();            
            clsDBProcess.DBSelect(sqlcount, alist, true);

            if (alist.Count > 0)
            {
                // Element order follows the SELECT list, so index 0 is HDATE and index 1 is HNO.
                string[] arr = alist[0] as string[];
                hdate = arr[0];
                hno = arr[1];
                return true;
            }

            hdate = null;
            hno = null;
            return false;
        }

        /// <summary>
        /// Same check as the overload above, with the session keys thrown away.
        /// </summary>
        public static bool IsCashierIn(string posID)
        {
            string hdate, hno;
            return IsCashierIn(posID, out hdate, out hno);
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null is returned unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
