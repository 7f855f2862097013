using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace ZENMETOR.Util
{
    /// <summary>The scalar and list selects, with text or with a command's parameters.</summary>
    public static partial class clsDBProcess
    {
        /// <summary>The first value of the first row; "" when nothing comes back.</summary>
        public static string DBSelect(SqlCommand cmd, bool showError = true)
        {
            return Scalar(TextOf(cmd), ParametersOf(cmd));
        }

        public static int DBSelect(SqlCommand cmd, ArrayList list, bool showError = true)
        {
            return DBSelect(TextOf(cmd), ParametersOf(cmd), list);
        }

        /// <summary>Runs the statements of the list as one batch; table i of ds holds the i-th result set.</summary>
        public static int DBSelect(ArrayList statements, DataSet ds, bool showError = true)
        {
            return DBSelect(string.Join(";" + Environment.NewLine, statements.Cast<object>()), ds, showError);
        }

        static string Scalar(string sql, IDictionary<string, object> parameters)
        {
            DataTable first = Run(sql, parameters, out _)?.FirstOrDefault();
            if (first == null || first.Rows.Count == 0 || first.Columns.Count == 0)
                return "";
            return Convert.ToString(first.Rows[0][0]);
        }

        /// <summary>Each row of the first result set as a string[] of its columns.</summary>
        static int DBSelect(string sql, IDictionary<string, object> parameters, ArrayList list)
        {
            List<DataTable> sets = Run(sql, parameters, out _);
            if (sets == null)
                return -1;
            list.Clear();
            if (sets.Count > 0)
                foreach (DataRow row in sets[0].Rows)
                    list.Add(row.ItemArray.Select(v => Convert.ToString(v)).ToArray());
            return 0;
        }
    }
}
