/*
 * Static gateway to the shop database: init or SetConnectionString builds the one connection
 * string every later call uses. Each public DBSelect or DBExec turns its input (SQL text, a
 * SqlCommand or a procedure name) into SQL text plus a parameter dictionary and passes it to Run.
 * Run gives back the result sets, or null after logging the error; callers map null to -1 and
 * success to 0, copying the first set into a DataTable, every set into a DataSet, or the first
 * value into a string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using SqlServer;

namespace ZENMETOR.Util
{
    /// <summary>
    /// The shop database: every batch goes through the SQL Server stand-in (stubs/SqlServer).
    /// Selects answer 0 on success and -1 on failure; scalar selects answer "" when nothing comes back.
    /// </summary>
    public static partial class clsDBProcess
    {
        /// <summary>
        /// Set only by SetConnectionString and read by every Run.
        /// </summary>
        static string connectionString;
        static int commandTimeout;

        public static bool IsInitallized { get; private set; }

        /// <summary>Takes the connection from this terminal's settings file.</summary>
        public static void init(int timeout)
        {
            // DB_NAME falls back to "POPSR"; the other values pass on as read, empty when unset.
            SetConnectionString(TerminalSettings.Get("DB_HOST"), TerminalSettings.Get("DB_NAME", "POPSR"),
                TerminalSettings.Get("DB_USER"), TerminalSettings.Get("DB_PASSWORD"), timeout);
        }

        public static void SetConnectionString(string ip, string db, string user, string pwd, int timeout)
        {
            // The ip may carry its own port as "host,port": "dbsrv,6000" gives host dbsrv and port
            // 6000; otherwise the DB_PORT setting or its default is used, and a leading comma is
            // not treated as a separator.
            string host = ip, port = TerminalSettings.Get("DB_PORT", "5432");
            int comma = ip.IndexOf(',');
            if (comma > 0)
            {
                host = ip.Substring(0, comma);
                port = ip.Substring(comma + 1);
            }
            // Zero or a negative timeout falls back to 30.
            commandTimeout = timeout > 0 ? timeout : 30;
            // Timeout limits opening the connection, Command Timeout each command.
            connectionString = $"Host={host};Port={port};Database={db};Username={user};Password={pwd};Timeout=5;Command Timeout={commandTimeout}";
            IsInitallized = true;
        }

        /// <summary>0 when the database answers, -1 otherwise.</summary>
        public static int OpenDB()
        {
            // A trivial query as a probe; the failure itself is logged by Run.
            return Run("SELECT 1", null, out _) == null ? -1 : 0;
        }

        static List<DataTable> Run(string sql, IDictionary<string, object> parameters, out int rows)
        {
            // Zeroed first so the out value is defined when Execute throws.
            rows = 0;
            try
            {
                return TSqlRunner.Execute(connectionString, sql, parameters, out rows);
            }
            catch (Exception ex)
            {
                // Logging the failing SQL with the message, then returning null, is the single
                // failure signal every caller checks.
                clsUtil.writeerrlog(ex.Message + Environment.NewLine + sql);
                return null;
            }
        }

        /// <summary>A procedure command runs as EXEC name @p = @p, … with its parameters.</summary>
        static string TextOf(SqlCommand cmd)
        {
            if (cmd.CommandType != CommandType.StoredProcedure)
                return cmd.CommandText;
            // Example: CommandText "P_SALE" with @a and @b becomes "EXEC P_SALE @a = @a, @b = @b",
            // the values bound by name from ParametersOf.
            return "EXEC " + cmd.CommandText + " " + string.Join(", ", cmd.Parameters.Cast<SqlParameter>().Select(p => p.ParameterName + " = " + p.ParameterName));
        }

        static IDictionary<string, object> ParametersOf(SqlCommand cmd)
        {
            // Duplicate parameter names make ToDictionary throw here, outside Run's catch, so the
            // caller sees the exception.
            return cmd.Parameters.Cast<SqlParameter>().ToDictionary(p => p.ParameterName, p => p.Value);
        }

        static void Fill(DataTable target, DataTable source)
        {
            // Reset drops the target's old columns and rows, so it ends with exactly the source's
            // schema and values.
            target.Reset();
            foreach (DataColumn column in source.Columns)
                target.Columns.Add(column.ColumnName, column.DataType);
            foreach (DataRow row in source.Rows)
                target.Rows.Add(row.ItemArray);
        }

        public static string DBSelect(string sql, bool showError = true)
        {
            return Scalar(sql, null);
        }

        public static int DBSelect(string sql, DataTable dt, bool showError = true, bool clear = true)
        {
            return DBSelect(sql, null, dt);
        }

        public static int DBSelect(SqlCommand cmd, DataTable dt, bool showError = true)
        {
            return DBSelect(TextOf(cmd), ParametersOf(cmd), dt);
        }

        static int DBSelect(string sql, IDictionary<string, object> parameters, DataTable dt)
        {
            List<DataTable> sets = Run(sql, parameters, out _);
            if (sets == null)
                return -1;
            // A batch with no result set (an UPDATE, say) still answers 0, leaving dt reset and
            // empty.
            if (sets.Count > 0)
                Fill(dt, sets[0]);
            else
                dt.Reset();
            return 0;
        }

        /// <summary>isText false: sql is the name of a procedure, run without arguments.</summary>
        public static int DBSelect(string sql, DataSet ds, bool showError = true, bool isText = true)
        {
            // With isText false the name runs as a procedure without arguments.
            return DBSelect(isText ? sql : "EXEC " + sql, null, ds);
        }

        public static int DBSelect(SqlCommand cmd, DataSet ds, bool showError = true)
        {
            return DBSelect(TextOf(cmd), ParametersOf(cmd), ds);
        }

        static int DBSelect(string sql, IDictionary<string, object> parameters, DataSet ds)
        {
            List<DataTable> sets = Run(sql, parameters, out _);
            if (sets == null)
                return -1;
            ds.Reset();
            for (int i = 0; i < sets.Count; i++)
            {
                // Tables are named Table, Table1, Table2…, the same names a DataAdapter fill
                // gives, so callers can look them up by name.
                sets[i].TableName = i == 0 ? "Table" : "Table" + i;
                ds.Tables.Add(sets[i]);
            }
            return 0;
        }

        /// <summary>Each row of the first result set as a string[] of its columns.</summary>
        public static int DBSelect(string sql, ArrayList list, bool showError = true)
        {
            return DBSelect(sql, null, list);
        }

        public static int DBExec(string sql, bool showError = true)
        {
            // Success means only that the batch ran; the affected row count is discarded.
            return Run(sql, null, out _) == null ? -1 : 0;
        }

        public static int DBExec(SqlCommand cmd)
        {
            return Run(TextOf(cmd), ParametersOf(cmd), out _) == null ? -1 : 0;
        }

        /// <summary>The stand-in runs every batch in one transaction; this is the same call.</summary>
        public static int DBExceWithoutTran(string sql)
        {
            // Calls DBExec unchanged.
            return DBExec(sql);
        }
    }
}
