/*
 * Reads and writes the restaurant floor plan: floors (TAB_GROUP rows), the tables placed on them
 * (TAB for the name and TAB_INFORMATION for layout and attributes), and two colour settings from
 * BAS_D. Each method builds a SQL batch in a StringBuilder and hands it to clsDBProcess, with
 * DBSelect for batches that return rows and DBExec for batches that do not. SaveTableGroup must
 * run before its tables are saved when a floor is new, because the generated floor code is written
 * back into floor.Code and passed on as FloorCode. Hidden rows (HIDE = '1') are left out of
 * LoadTables, so hiding a floor or table removes it from the next load.
 */
using ZENMETOR.Util;
using Models;
using Models.Enum;
using Models.OPERTATING.Settings;
using POPsAPI.Helper;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Windows.Forms;

namespace POPsAPI.Repositories
{
    /// <summary>
    /// Static data access for floors and tables; it holds no state of its own, so every call works
    /// only on its arguments and the database.
    /// </summary>
    public class TableRepository : BaseRepository
    {
        #region Public ...
        /// <summary>
        /// Sends four SELECTs as one batch. The DataSet receives floors, tables, the table colour
        /// and the fore colour as separate result sets, in that order.
        /// </summary>
        public static DataSet LoadTables()
        {
            DataSet ds = new DataSet();

            #region .. SqlBuilder ...
            var sqlBuilder = new StringBuilder();
            // 테이블그룹
            sqlBuilder.AppendLine("SELECT TABG_CODE");
            sqlBuilder.AppendLine("     , NAME");
            sqlBuilder.AppendLine("     , LOCX");
            sqlBuilder.AppendLine("     , PICTURE_BACK");
            // Turns a NULL GROUP_TYPE into '' and trims trailing padding, so readers of this
            // column always get a string.
            sqlBuilder.AppendLine("     , CASE WHEN GROUP_TYPE IS NULL THEN '' ELSE RTRIM(GROUP_TYPE) END AS GROUP_TYPE");
            sqlBuilder.AppendLine("  FROM TAB_GROUP");
            // LOCX is where SaveTableGroup stores floor.Position, so this ordering is the order
            // the floors are shown in.
            sqlBuilder.AppendLine(" WHERE HIDE = '0'");
            sqlBuilder.AppendLine(" ORDER BY LOCX");
            // 테이블
            sqlBuilder.AppendLine("SELECT TI.TAB_CODE, TI.TABG_CODE");
            sqlBuilder.AppendLine("     , T.NAME");
            sqlBuilder.AppendLine("     , LOCX, LOCY");
            sqlBuilder.AppendLine("     , WIDTH, HEIGHT");
            sqlBuilder.AppendLine("     , PICTURE");
            sqlBuilder.AppendLine("     , USETIME, MAXGUEST, SMOKING, WINDOW, BOOTH, PRIVACY");
            sqlBuilder.AppendLine("     , TAB_EMP, IS_SMALLTABLE, CHARGETYPE, CHARGE, ALLOWED_PERIOD");
            sqlBuilder.AppendLine("  FROM TAB_INFORMATION TI");
            sqlBuilder.AppendLine("  LEFT OUTER JOIN TAB T");
            sqlBuilder.AppendLine("    ON TI.TAB_CODE = T.TAB_CODE");
            sqlBuilder.AppendLine(" WHERE HIDE = '0'");
            sqlBuilder.AppendLine(" ORDER BY TI.TAB_CODE");
            // 글자색 & 배경색
            sqlBuilder.AppendLine("SELECT FILED1 AS TABLECOLOR");
            sqlBuilder.AppendLine("  FROM BAS_D");
            sqlBuilder.AppendLine(" WHERE BASH_CODE = 'TC'");
            sqlBuilder.AppendLine("   AND BASD_CODE = '100'");
            sqlBuilder.AppendLine("SELECT FILED5 AS FORECOLOR");
            sqlBuilder.AppendLine("  FROM BAS_D");
            sqlBuilder.AppendLine(" WHERE BASH_CODE = 'TD'");
            sqlBuilder.AppendLine("   AND BASD_CODE = '100'");
            #endregion

            clsDBProcess.DBSelect(sqlBuilder.ToString(), ds, true);
            return ds;
        }

        /// <summary>
        /// IsNew chooses between insert and update. UpdateTableCharge then copies the floor's
        /// charge settings onto every table of the floor. Name and ImagePath must be non-null
        /// because both are trimmed.
        /// </summary>
        public static void SaveTableGroup(Floors floor, bool IsNew, bool UpdateTableCharge = false)
        {
            if (IsNew)
            {
                var sqlBuilder = new StringBuilder();
                sqlBuilder.AppendLine("DECLARE @TABG_CODE CHAR(4)");
                // The new floor code is the current highest code plus one, converted back to
                // CHAR(4); on an empty TAB_GROUP the code starts at 1.
                sqlBuilder.AppendLine("SELECT @TABG_CODE = ISNULL(MAX(TABG_CODE), 0) + 1");
                sqlBuilder.AppendLine("  FROM TAB_GROUP");
                sqlBuilder.AppendLine("");
                sqlBuilder.AppendLine("INSERT INTO TAB_GROUP(TABG_CODE, NAME, HIDE, LOCX, LOCY, LOCZ, PICTURE_BACK, GROUP_TYPE)");
                // Returns the generated code as a one-row result so DBSelect(command) can store it
                // in floor.Code; the charge update below depends on that value.
                sqlBuilder.AppendLine("OUTPUT INSERTED.TABG_CODE");
                sqlBuilder.AppendLine("VALUES");
                sqlBuilder.AppendLine("(");
                sqlBuilder.AppendLine("@TABG_CODE");
                sqlBuilder.AppendLine(", @name");
                // A new floor starts visible (HIDE '0') with LOCY and LOCZ set to '0'; only LOCX
                // receives the caller's position.
                sqlBuilder.AppendLine(", '0'");
                sqlBuilder.AppendLine(", @position");
                sqlBuilder.AppendLine(", '0'");
                sqlBuilder.AppendLine(", '0'");
                sqlBuilder.AppendLine(", @picture_back");
                sqlBuilder.AppendLine(", null"); //GROUP_TYPE
                sqlBuilder.AppendLine(")");

                var command = new SqlCommand();
                command.Parameters.AddWithValue("@name", SqlDbType.NVarChar).Value = floor.Name.Trim();
                // A null Position is stored as an empty string, not NULL.
                command.Parameters.AddWithValue("@position", SqlDbType.NVarChar).Value = (object)floor.Position ?? string.Empty;
                command.Parameters.AddWithValue("@picture_back", SqlDbType.NVarChar).Value = floor.ImagePath.Trim();
                command.CommandText = sqlBuilder.ToString();
                floor.Code = clsDBProcess.DBSelect(command);
            }
            else
            {
                var sqlBuilder = new StringBuilder();
                // Only the name and background picture change here; position, visibility and
                // GROUP_TYPE keep their stored values.
                sqlBuilder.AppendLine("UPDATE TAB_GROUP SET NAME = @name ");
                sqlBuilder.AppendLine("					   , PICTURE_BACK = @picture_back ");
                sqlBuilder.AppendLine("WHERE TABG_CODE = @tabg_code");
                var command = new SqlCommand();
                command.Parameters.AddWithValue("@name", SqlDbType.NVarChar).Value = floor.Name.Trim();
                command.Parameters.AddWithValue("@picture_back", SqlDbType.NVarChar).Value = floor.ImagePath.Trim();
                command.Parameters.AddWithValue("@tabg_code", SqlDbType.NVarChar).Value = (object)floor.Code ?? string.Empty;
                command.CommandText = sqlBuilder.ToString();
                clsDBProcess.DBExec(command);
            }

            // The WHERE filters on floor code alone, so hidden tables of the floor receive the new
            // charge settings as well.
            if (UpdateTableCharge)
            {
                var chargetype = (int)floor.ChargeType;
                // With ChargeType None the literal NULL is written. Otherwise the text from
                // Util.GetValueOrNULL is placed into the SQL as is, for example
                // CHARGETYPE='2',CHARGE=1000 for a charge of 1000.
                var charge = floor.ChargeType == TableChargeType.None ? "NULL" : Util.GetValueOrNULL(floor.Charge.ToString(), false);
                var allowedtime = floor.AllowedPeriod;
                StringBuilder sql_builder = new StringBuilder();
                sql_builder.AppendLine("UPDATE TAB_INFORMATION");
                sql_builder.AppendLine(string.Format("SET CHARGETYPE='{0}',CHARGE={1},ALLOWED_PERIOD=@allowed_period", chargetype, charge));
                sql_builder.AppendLine("WHERE TABG_CODE=@tabg_code");
                var command = new SqlCommand();
                // A null AllowedPeriod becomes a database NULL rather than an empty string.
                command.Parameters.AddWithValue("@allowed_period", SqlDbType.NVarChar).Value = (object)allowedtime ?? DBNull.Value;
                command.Parameters.AddWithValue("@tabg_code", SqlDbType.NVarChar).Value = (object)floor.Code ?? string.Empty;
                command.CommandText = sql_builder.ToString();
                clsDBProcess.DBExec(command);
            }
        }

        public static void SaveTableInfo(string FloorCode, TableInfo tableInfo, PTable table, bool IsVisible)
        {
            var sqlBuilder = new StringBuilder();
            SqlCommand command = new SqlCommand();

            if (IsVisible)
            {
                #region .. 테이블정보가 있는지 체크 및 업데이트 ...
                var paramname = "@name";
                sqlBuilder.AppendLine("DECLARE @TAB_CODE VARCHAR(4)");
                // A missing TAB row decides between insert and update; the TAB_INFORMATION row is
                // inserted or updated together with it.
                sqlBuilder.AppendLine("IF (SELECT COUNT(*) FROM TAB WHERE TAB_CODE = @table_code) = 0");
                sqlBuilder.AppendLine("BEGIN");
                // The new table code is one above the highest TAB_CODE, and both new rows share
                // it.
                sqlBuilder.AppendLine("    SELECT @TAB_CODE = MAX(TAB_CODE) + 1");
                sqlBuilder.AppendLine("      FROM TAB");
                sqlBuilder.AppendLine("");
                sqlBuilder.AppendLine("    INSERT INTO TAB (TAB_CODE, NAME)");
                sqlBuilder.AppendLine(string.Format("             VALUES (@TAB_CODE, {0})", paramname));
                sqlBuilder.AppendLine("");
                sqlBuilder.AppendLine("INSERT INTO TAB_INFORMATION(TAB_CODE, TABG_CODE, MAXGUEST");
                sqlBuilder.AppendLine(", USETIME, PICTURE, SMOKING");
                sqlBuilder.AppendLine(", WINDOW, BOOTH, PRIVACY");
                sqlBuilder.AppendLine(", LOCX, LOCY, WIDTH");
                sqlBuilder.AppendLine(", HEIGHT, TAB_EMP, IS_SMALLTABLE, CHARGETYPE, CHARGE, ALLOWED_PERIOD)");
                sqlBuilder.AppendLine("VALUES (@TAB_CODE, @floor_code, @max_guest");
                // Booleans go through tableInfo.ConvertBooleanToString and are written as quoted
                // text literals, the same way in the insert and update branches.
                sqlBuilder.AppendLine(string.Format(", @use_time, @picture, '{0}'",
                    tableInfo.ConvertBooleanToString(tableInfo.Smoking)
                    ));
                sqlBuilder.AppendLine(string.Format(", '{0}', '{1}', '{2}'",
                    tableInfo.ConvertBooleanToString(tableInfo.Windows),
                    tableInfo.ConvertBooleanToString(tableInfo.Booth),
                    tableInfo.ConvertBooleanToString(tableInfo.Privacy)
                    ));
                // Location and size come from the PTable control and are written as quoted text.
                sqlBuilder.AppendLine(string.Format(", '{0}', '{1}', '{2}'",
                    table.Location.X,
                    table.Location.Y,
                    table.Width
                    ));
                // ChargeType is written as its integer value, and the charge follows the same
                // NULL-or-value rule as in SaveTableGroup.
                sqlBuilder.AppendLine(string.Format(", '{0}', @tab_emp, '{1}', {2}, {3}, @allowed_period)", table.Height, tableInfo.ConvertBooleanToString(tableInfo.IsSmallTable), (int)tableInfo.ChargeType, tableInfo.ChargeType == TableChargeType.None ? "NULL" : Util.GetValueOrNULL(tableInfo.Charge.ToString(), false)));
                sqlBuilder.AppendLine("END");
                sqlBuilder.AppendLine("ELSE");
                sqlBuilder.AppendLine("BEGIN");
                // The update branch never sets TABG_CODE, so saving an existing table does not
                // move it to FloorCode; @floor_code is used only by the insert.
                sqlBuilder.AppendLine(string.Format("UPDATE TAB SET NAME = {0} WHERE TAB_CODE = @table_code", paramname));
                sqlBuilder.AppendLine("");
                sqlBuilder.AppendLine("UPDATE TAB_INFORMATION");
                sqlBuilder.AppendLine("SET MAXGUEST = @max_guest");
                sqlBuilder.AppendLine(string.Format(", USETIME = @use_time, PICTURE = @picture, SMOKING = '{0}'",
                    tableInfo.ConvertBooleanToString(tableInfo.Smoking)));
                sqlBuilder.AppendLine(string.Format(", WINDOW = '{0}', BOOTH = '{1}', PRIVACY = '{2}'",
                    tableInfo.ConvertBooleanToString(tableInfo.Windows), tableInfo.ConvertBooleanToString(tableInfo.Booth), tableInfo.ConvertBooleanToString(tableInfo.Privacy)));
                sqlBuilder.AppendLine(string.Format(", LOCX = '{0}', LOCY = '{1}', WIDTH = '{2}'",
                    table.Location.X, table.Location.Y, table.Width));
                sqlBuilder.AppendLine(string.Format(", HEIGHT = '{0}', TAB_EMP = @tab_emp, IS_SMALLTABLE = '{1}', CHARGETYPE = {2}, CHARGE = {3}", table.Height, tableInfo.ConvertBooleanToString(tableInfo.IsSmallTable), (int)tableInfo.ChargeType, tableInfo.ChargeType == TableChargeType.None ? "NULL" : Util.GetValueOrNULL(tableInfo.Charge.ToString(), false)));
                sqlBuilder.AppendLine(", ALLOWED_PERIOD = @allowed_period");
                sqlBuilder.AppendLine("     WHERE TAB_CODE = @table_code");
                sqlBuilder.AppendLine("END");
                command.Parameters.AddWithValue(paramname, SqlDbType.NVarChar).Value = table.TableName;
                command.Parameters.AddWithValue("@floor_code", SqlDbType.NVarChar).Value = (object)FloorCode ?? string.Empty;
                // An empty or null MaxGuest or UseTime is stored as NULL, while a null picture or
                // employee below is stored as an empty string.
                command.Parameters.AddWithValue("@max_guest", SqlDbType.NVarChar).Value = string.IsNullOrEmpty(tableInfo.MaxGuest) ? (object)DBNull.Value : tableInfo.MaxGuest;
                command.Parameters.AddWithValue("@use_time", SqlDbType.NVarChar).Value = string.IsNullOrEmpty(tableInfo.UseTime) ? (object)DBNull.Value : tableInfo.UseTime;
                command.Parameters.AddWithValue("@picture", SqlDbType.NVarChar).Value = (object)table.TableImagePath ?? string.Empty;
                command.Parameters.AddWithValue("@tab_emp", SqlDbType.NVarChar).Value = (object)tableInfo.Employee ?? string.Empty;
                command.Parameters.AddWithValue("@allowed_period", SqlDbType.NVarChar).Value = (object)tableInfo.AllowedPeriod ?? DBNull.Value;
                #endregion
            }
            else
            {
                #region .. 테이블 보이기를 끈 경우 체크 및 업데이트 / 삭제 ...
                // A table that already appears in any order or sale header is only hidden, so past
                // orders and sales keep their table code; a table with no history has its TAB and
                // TAB_INFORMATION rows deleted outright.
                sqlBuilder.AppendLine("IF ((SELECT COUNT(*) FROM ORDER_H WHERE TAB_CODE = @table_code)");
                sqlBuilder.AppendLine("  + (SELECT COUNT(*) FROM SALE_H WHERE TAB_CODE = @table_code)) > 0");
                sqlBuilder.AppendLine("    UPDATE TAB_INFORMATION SET HIDE = '1' WHERE TAB_CODE = @table_code");
                sqlBuilder.AppendLine("ELSE");
                sqlBuilder.AppendLine("BEGIN");
                sqlBuilder.AppendLine("    DELETE TAB_INFORMATION WHERE TAB_CODE = @table_code");
                sqlBuilder.AppendLine("    DELETE TAB WHERE TAB_CODE = @table_code");
                sqlBuilder.AppendLine("END");
                #endregion
            }
            // Added after the branch because both batches use @table_code. A null Code is sent as
            // an empty string, and the COUNT check in the visible branch compares against that.
            command.Parameters.AddWithValue("@table_code", SqlDbType.NVarChar).Value = (object)table.Code ?? string.Empty;
            command.CommandText = sqlBuilder.ToString();
            // The generated TAB_CODE is not returned, so after an insert the caller's table.Code
            // stays as it was.
            clsDBProcess.DBExec(command);
        }

        #endregion
    }
}
