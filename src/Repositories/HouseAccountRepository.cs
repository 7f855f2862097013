/*
 * Reads house-account payment rows from CUSTOMER_AC in one of three ways: by date range, by
 * customer code, or by the HDATE, HNO and SNO key of a single payment. The range lookup turns each
 * row into an HAPaymentID with its registration date and customer last name. The other two return
 * the raw table.
 */
using ZENMETOR.Util;
using Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace POPsAPI.Repositories
{
    public class HouseAccountRepository
    {
        /// <summary>
        /// GetPayment ids from range
        /// </summary>
        public static HAPaymentID[] GetPaymentRange(DateTime from, DateTime to)
        {
            List<HAPaymentID> hapaymentIds = new List<HAPaymentID>();
            DataTable dt = new DataTable();
            // BETWEEN is inclusive, so rows dated on both the from and the to day are returned
            // once ToHdateFormat has formatted them.
            clsDBProcess.DBSelect($"SELECT * FROM CUSTOMER_AC WHERE HDATE BETWEEN '{from.ToHdateFormat()}' AND '{to.ToHdateFormat()}'", dt, true, true);
            foreach(DataRow dr in dt.Rows)
            {
                // Each row triggers its own customer-name query, so a range of N rows costs N+1
                // queries.
                hapaymentIds.Add(new HAPaymentID(dr["HDATE"].ToString(), dr["HNO"].ToString(), dr["SNO"].ToString(), dr["CUSTOMER_CODE"]?.ToString(), clsUtil.str2float(dr["APPAMT"].ToString()))
                {
                    // DateTime.Parse throws if REG_DATE is empty or not a date in the current
                    // culture, which stops the whole list.
                    RegDate = DateTime.Parse(dr["REG_DATE"].ToString()),
                    CustomerName = CustomerRepository.GetCustomerLastName(dr["CUSTOMER_CODE"]?.ToString())
                });
            }

            return hapaymentIds.ToArray();
        }
    
        /// <summary>
        /// GetCustomerAc by customer code
        /// </summary>
        public static DataTable GetCustomerAc(string customerCode)
        {
            DataTable dt = new DataTable();
            clsDBProcess.DBSelect($"SELECT * FROM CUSTOMER_AC WHERE CUSTOMER_CODE =  '{customerCode?.Replace("'", "''")}'", dt, true, true);
            return dt;
        }

        /// <summary>
        /// GetCustomerAc custom where in PaymentID
        /// </summary>
        internal static DataTable GetCustomerAc(HAPaymentID paymentID)
        {
            DataTable dt = new DataTable();
            // All three key parts must match, so at most the rows of one payment line come back.
            clsDBProcess.DBSelect($"SELECT * FROM CUSTOMER_AC WHERE HDATE =  '{Convert.ToString(paymentID.HDATE)?.Replace("'", "''")}' AND  HNO =  '{Convert.ToString(paymentID.HNO)?.Replace("'", "''")}' AND  SNO = '{Convert.ToString(paymentID.Sno)?.Replace("'", "''")}'", dt, true, true);
            return dt;
        }
    }
}
