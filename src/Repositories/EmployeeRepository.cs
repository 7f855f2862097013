/*
 * Finds the employee whose stored LOGINPW equals the given value and returns that employee's code
 * and last name from the first matching row, or null when no row matches.
 */
using ZENMETOR.Util;
using System;
using System.Data;
using System.Text;

namespace POPsAPI.Repositories
{
    public static class EmployeeRepository
    {
        /// <summary>
        /// Method to get the Employee's id using his password
        /// </summary>
        /// <param name="loginPWD"> Employee's password</param>
        public static Tuple<string, string> GetEmployeeCodeByPassword(string loginPWD)
        {
            StringBuilder query = new StringBuilder();
            query.AppendLine("SELECT E.EMPLOYEE_CODE, LASTNAME FROM EMPLOYEE E");
            query.AppendLine("INNER JOIN EMPLOYEE_SECURITY S ON E.EMPLOYEE_CODE = S.EMPLOYEE_CODE");
            // A null password is interpolated as an empty literal, so it matches only an empty
            // LOGINPW.
            query.AppendLine($"WHERE S.LOGINPW = '{loginPWD?.Replace("'", "''")}'");
            DataTable dt = new DataTable();
            clsDBProcess.DBSelect(query.ToString(), dt, true, true);
            if (dt.Rows.Count > 0)
            {
                return new Tuple<string, string>(dt.Rows[0]["EMPLOYEE_CODE"].ToString(),dt.Rows[0]["LASTNAME"].ToString());
            }
            return null;
        }
    }
}
