/*
 * Reads and writes customer data by building SQL text and handing it to clsDBProcess, with each
 * user value passed through EscapeSql inside quotes. InsertCustomer creates a customer and its CRM
 * row in one batch and returns the generated code. InsertCustomerAddresss saves a list of
 * addresses and registers their cities in a second batch. The lookups go by phone, matched against
 * Mobile or Phone, or by customer or address code, and several turn a blank result into null.
 */
using ZENMETOR.Util;
using Models;
using POPsAPI.Exceptions;
using POPsAPI.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace POPsAPI.Repositories
{
    public class CustomerRepository : BaseRepository
    {
        public static string InsertCustomer(CustomerInfo customer)
        {
            // Called before the try, so a missing initialization surfaces as
            // NotInitallizedException rather than being turned into DataProcessException.
            OnMethodCalled();
            try
            {
                StringBuilder builder = new StringBuilder();
                builder.AppendLine(" declare @code char(8) ");
                // The new code is the highest existing code plus one, or 10000001 on an empty
                // table; it is also stored as CUSTOMER_CARD.
                builder.AppendLine(" select @code =  ISNULL(MAX(CUSTOMER_CODE),10000000) + 1 from customer");
                builder.AppendLine(" ");
                builder.AppendLine(" INSERT INTO CUSTOMER ");
                builder.AppendLine("(");
                builder.AppendLine("       CUSTOMER_CODE");
                builder.AppendLine("     , CUSTOMERTYPE");
                builder.AppendLine("     , CUSTOMER_GROUP");
                builder.AppendLine("     , CUSTOMER_CARD");
                builder.AppendLine("     , LASTNAME");
                builder.AppendLine("     , FIRSTNAME");
                builder.AppendLine("     , PHONE");
                builder.AppendLine("     , REG_DATE");
                builder.AppendLine(")");
                builder.AppendLine("  Values ");
                builder.AppendLine("  ( ");
                builder.AppendLine("          @code");
                builder.AppendLine("        , '0'");
                builder.AppendLine("        , 'MB100'");
                builder.AppendLine("        , @code");
                builder.AppendLine($"        , '{EscapeSql(customer.LastName)}'");
                builder.AppendLine($"        , '{EscapeSql(customer.FirstName)}'");
                builder.AppendLine($"        , '{EscapeSql(customer.Phone)}'");
                builder.AppendLine("        , GETDATE()");
                builder.AppendLine(" )");
                builder.AppendLine();
                // The CRM row reuses @code and takes EMPLOYEE_CODE from clsUtil.getempno(). Its
                // seven values pair in order with the seven columns, so a new column needs a value
                // at the same position.
                builder.AppendLine("INSERT INTO CUSTOMER_CRM (");
                builder.AppendLine("  CUSTOMER_CODE");
                builder.AppendLine(", EMPLOYEE_CODE");
                builder.AppendLine(", ALIAS");
                builder.AppendLine(", BIRTHDAY");
                builder.AppendLine(", BIRTHTYPE");
                builder.AppendLine(", MARRIAGEDATE");

                builder.AppendLine(", BAS_JB)");

                builder.AppendLine("VALUES (");
                builder.AppendLine("@code");
                builder.AppendLine(", '" + clsUtil.getempno() + "'");
                builder.AppendLine(", NULL");
                builder.AppendLine(", NULL");
                builder.AppendLine(", 0");
                builder.AppendLine(", NULL");
                builder.AppendLine(", NULL )");

                builder.AppendLine("SELECT @code");

                return clsDBProcess.DBSelect(builder.ToString(), true);
            }
            catch
            {
                // Any failure in building or running the batch is replaced by this exception; the
                // original exception is not kept.
                throw new DataProcessException("Error inserting customer");
            }
        }

        /// <summary>
        /// Returns the CUSTOMER_CODE whose Mobile or Phone equals phone, or null when the lookup
        /// yields an empty or whitespace string.
        /// </summary>
        public static string GetCustomerCodeByPhone(string phone)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT CUSTOMER_CODE FROM CUSTOMER ");
            sql.AppendLine($"WHERE Mobile = '{EscapeSql(phone)}' or Phone = '{EscapeSql(phone)}'");

            string customer_code = clsDBProcess.DBSelect(sql.ToString(), true);
            if (!string.IsNullOrWhiteSpace(customer_code))
            {
                return customer_code;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// BETWEEN is inclusive, so rows dated exactly at from or to are included; both bounds go
        /// through ToHdateFormat, and whole CUSTOMER_AC rows come back.
        /// </summary>
        public static DataTable GetCustomerHouseAccountPayments(DateTime from, DateTime to)
        {
            DataTable ds = new DataTable();
            StringBuilder sql = new StringBuilder();

            sql.AppendLine($"SELECT * FROM CUSTOMER_AC WHERE HDATE BETWEEN '{from.ToHdateFormat()}' AND '{to.ToHdateFormat()}'");

            clsDBProcess.DBSelect(sql.ToString(), ds, true, true);

            return ds;
        }

        public static string GetPhoneByCustomerCode(string customerCode)
        {
            StringBuilder sql = new StringBuilder();
            // isnull prefers Phone and falls back to Mobile only when Phone is NULL; an empty
            // Phone string is returned as is and then mapped to null below.
            sql.AppendLine("SELECT isnull(Phone, Mobile) FROM CUSTOMER ");
            sql.AppendLine($"WHERE CUSTOMER_CODE = '{EscapeSql(customerCode)}'");

            string phone = clsDBProcess.DBSelect(sql.ToString(), true);
            if (!string.IsNullOrWhiteSpace(phone))
            {
                return phone;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets Customer name and phone number
        /// </summary>
        public static string GetCustomerName(string phone)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT LASTNAME FROM CUSTOMER ");
            sql.AppendLine($"WHERE Mobile = '{EscapeSql(phone)}' or Phone = '{EscapeSql(phone)}'");

            // A LASTNAME of X for phone 5551234 gives "X (5551234)", while no match or a blank
            // name gives "Unknown (5551234)".
            string name = clsDBProcess.DBSelect(sql.ToString(), true);
            if (!string.IsNullOrWhiteSpace(name))
            {
                return name + " (" + phone + ")";
            }
            else
            {
                return "Unknown (" + phone + ")";
            }
        }

        /// <summary>
        /// Builds one CustomerAddress per visible CUSTOMER_ADDRESS row of the customer; an unknown
        /// code gives an empty list, not null.
        /// </summary>
        public static List<CustomerAddress> GetAddressesByCustomerCode(string customerCode)
        {
            List<CustomerAddress> addresses = new List<CustomerAddress>();

            DataTable dt = new DataTable();
            // HIDE <> 1 leaves out hidden rows, and also rows whose HIDE is NULL, because that
            // comparison is not true for NULL.
            clsDBProcess.DBSelect($"select * from CUSTOMER_ADDRESS where HIDE <> 1 and CUSTOMER_CODE = '{EscapeSql(customerCode)}' ", dt, true, true);
            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // ToString on a DBNull column yields an empty string, so missing address parts
                // come through as empty text.
                CustomerAddress address = new CustomerAddress(dt.Rows[i]["ADDRESS_CODE"].ToString(), dt.Rows[i]["CUSTOMER_CODE"].ToString(),
                    dt.Rows[i]["Address"].ToString(), dt.Rows[i]["Street"].ToString(), dt.Rows[i]["City"].ToString(), dt.Rows[i]["State"].ToString(),
                    dt.Rows[i]["Zip"].ToString(), 0);
                addresses.Add(address);
            }

            return addresses;
        }

        public static CustomerAddress GetAddressInfoByAddressCode(string addressCode)
        {
            DataTable dt = new DataTable();
            clsDBProcess.DBSelect($"select * from CUSTOMER_ADDRESS where HIDE <> 1 and ADDRESS_CODE = '{EscapeSql(addressCode)}' ", dt, true, true);
            if (dt.Rows.Count > 0)
            {
                CustomerAddress address = new CustomerAddress(dt.Rows[0]["ADDRESS_CODE"].ToString(), dt.Rows[0]["CUSTOMER_CODE"].ToString(),
                    dt.Rows[0]["Address"].ToString(), dt.Rows[0]["Street"]?.ToString(), dt.Rows[0]["City"]?.ToString(), dt.Rows[0]["State"]?.ToString(),
                    dt.Rows[0]["Zip"]?.ToString(), 0);
                return address;
            }

            return null;
        }

        /// <summary>
        /// Saves every address in one DBExec batch: entries without Address_Code become inserts
        /// with fresh codes, and the rest become updates by code.
        /// </summary>
        public static void InsertCustomerAddresss(List<CustomerAddress> addresses, string customerCode)
        {
            // A null or empty list, or an empty customer code, returns without touching the
            // database.
            if (addresses == null || addresses.Count == 0 || string.IsNullOrEmpty(customerCode))
            {
                return;
            }

            // Read once, then raised locally for each insert: with no rows the first new code is
            // 100000001 and the next is 100000002.
            string addressCode = clsDBProcess.DBSelect("select ISNULL(MAX(ADDRESS_CODE), 100000000) + 1 from CUSTOMER_ADDRESS", true);

            StringBuilder sql = new StringBuilder();
            foreach (var address in addresses)
            {
                if (string.IsNullOrEmpty(address.Address_Code))
                {// insert
                    sql.AppendLine($@" insert into CUSTOMER_ADDRESS (ADDRESS_CODE, CUSTOMER_CODE, Address,Street,City,State,Zip, HIDE)
                                values('{addressCode}', '{EscapeSql(customerCode)}', N'{EscapeSql(address.Address)}', N'{EscapeSql(address.Street)}',N'{EscapeSql(address.City)}',N'{EscapeSql(address.State)}' , N'{EscapeSql(address.Zip)}', 0);");
                    // The generated code is written back onto the address object, so the caller's
                    // list holds the new codes after the call.
                    address.Address_Code = addressCode;
                    addressCode = (int.Parse(addressCode) + 1).ToString();
                }
                else
                {//update
                    // Updates match only ADDRESS_CODE and leave CUSTOMER_CODE and HIDE as stored.
                    sql.AppendLine($@" update CUSTOMER_ADDRESS set Address=N'{EscapeSql(address.Address)}',Street=N'{EscapeSql(address.Street)}', City=N'{EscapeSql(address.City)}', State=N'{EscapeSql(address.State)}', Zip=N'{EscapeSql(address.Zip)}' 
                                                            where ADDRESS_CODE='{EscapeSql(address.Address_Code)}';");
                }

                // Runs for inserts and updates alike, adding a CITY row for the city when none
                // exists.
                InsertCity(sql, address.City);
            }

            clsDBProcess.DBExec(sql.ToString(), true);
        }

        /// <summary>
        /// Appends a guarded insert so a city already in CITY is not added twice; it only writes to
        /// builder and runs nothing.
        /// </summary>
        private static void InsertCity(StringBuilder builder, string city)
        {
            builder.AppendLine($"  IF NOT EXISTS (SELECT City FROM CITY WHERE City = '{EscapeSql(city)}')");
            builder.AppendLine("BEGIN");
            builder.AppendLine($" INSERT INTO CITY (City) VALUES ('{EscapeSql(city)}')");
            builder.AppendLine("END");
        }

        public static DataRow GetCustomer(string customerCode)
        {
            DataTable dt = new DataTable();
            clsDBProcess.DBSelect($"SELECT * FROM CUSTOMER WHERE CUSTOMER_CODE = '{EscapeSql(customerCode)}'", dt, true, true);

            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }

            return null;
        }

        /// <summary>
        /// Unlike the other lookups, the DBSelect result is returned as is, with no mapping of
        /// blanks to null.
        /// </summary>
        public static string GetCustomerLastName(string customerCode)
        {
            return clsDBProcess.DBSelect($"SELECT LASTNAME FROM CUSTOMER WHERE CUSTOMER_CODE = '{EscapeSql(customerCode)}'", true);
        }
    }
}
