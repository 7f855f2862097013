/*
 * Static data-access routines for settings screens: listing menu categories and items, saving
 * promotions, rewriting combo submenus, maintaining measurement units, inserting and updating
 * items, and turning an inventory transfer into a purchase order. Each routine builds SQL text in
 * a StringBuilder, binds values as SqlCommand parameters or inlines them through EscapeLiteral,
 * and hands the text to clsDBProcess.DBSelect or DBExec. New promotion, unit and item keys are
 * computed as the current maximum key plus one. Write paths that replace child rows delete them
 * first and then insert the new set, in separate calls or in one batch. The private helpers at the
 * end turn enum values into SQL fragments for GetMenuSet.
 */
using ZENMETOR.Util;
using Models;
using Models.CSharp;
using Models.Enum;
using Models.OPERTATING.Operations;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace POPsAPI.Repositories
{
    /// <summary>
    /// Every member is static and the class declares no fields, so calls share no state apart from
    /// the database itself.
    /// </summary>
    public class SettingsRepository : BaseRepository
    {
        #region Menu

        /// <summary>
        /// Builds one batch with two SELECT statements: categories of the requested type, then
        /// items of the matching item types. Each MenuJoin entry at list position k is aliased Ak.
        /// Its SelectColumns are added to the item select list, its tableJoin is joined on
        /// Ak.JoinColumns[0] = JoinColumns[1], and its Criteria is ANDed as Ak.Criteria. For
        /// example, one LEFT entry with table ITEM_PRINT, JoinColumns {"ITEM_CODE","I.ITEM_CODE"}
        /// and Criteria "BAS_PT='1'" yields "LEFT JOIN ITEM_PRINT A0 ON A0.ITEM_CODE=I.ITEM_CODE"
        /// and " AND A0.BAS_PT='1'".
        /// </summary>
        public static DataSet GetMenuSet(List<MenuJoin> menuJoin, string SelectedID = null, CategoryType categoryType = CategoryType.Menu)
        {
            var dsSql = new StringBuilder();
            // The constant '0' column NO and a second CATEGORY_CODE come before the table's own
            // columns in the category result.
            dsSql.AppendLine("SELECT '0' NO,CATEGORY_CODE,* FROM ITEM_CATEGORY");
            // Category codes '1000' and '9999' are always left out. GetCategoryType adds
            // CATEGORY_TYPE 'S' for Menu and 'I' for Inventory.
            dsSql.AppendLine("WHERE CATEGORY_CODE NOT IN ('1000','9999') AND " + GetCategoryType(categoryType));
            dsSql.AppendLine("ORDER BY CATEGORY_NAME;");
            // The semicolon on the previous line ends the category query, so the item query that
            // follows is a second statement in the same batch.
            dsSql.AppendLine();
            dsSql.AppendLine("SELECT I.* ");

            if (menuJoin != null)
            {
                // Flattens the SelectColumns of every entry that has any, drops null or empty
                // names, and joins them with commas. Entries with no columns add nothing. If no
                // entry supplies a column, nothing is appended, and the Selected column added when
                // menuJoin is null is not added either.
                var select = string.Join(",", menuJoin.Where(m => m.SelectColumns != null && m.SelectColumns.Length > 0).Select(m => string.Join(",", m.SelectColumns.Where(x => !string.IsNullOrEmpty(x)).Select(x => x))));
                if (!string.IsNullOrEmpty(select))
                    dsSql.AppendLine("," + select);
            }
            else
                dsSql.AppendLine(",'0' Selected");

            dsSql.AppendLine("FROM ITEM I");

            if (menuJoin != null)
            {
                // The alias number is the entry's position in the whole list, not in the filtered
                // list. An entry without tableJoin therefore still uses up its number: if entry 0
                // has no join and entry 1 has one, that join is A1. Only JoinColumns[0] gets the
                // alias prefix; JoinColumns[1] is written exactly as given.
                var joins = string.Join(Environment.NewLine, menuJoin.Where(m => !string.IsNullOrEmpty(m.tableJoin)).Select(m => GetJoinType(m.joinType) + m.tableJoin + " A" + Array.IndexOf(menuJoin.ToArray(), m) + " ON A" + Array.IndexOf(menuJoin.ToArray(), m) + "." + m.JoinColumns[0] + "=" + m.JoinColumns[1]));
                dsSql.AppendLine(joins);
            }

            // GetMenuType keeps every ITEMTYPE except '1' for Menu and every ITEMTYPE except '0'
            // for Inventory.
            dsSql.AppendLine("WHERE I." + GetMenuType(categoryType));

            if (menuJoin != null)
            {
                // Uses the same position-based alias as the join step, so each Criteria refers to
                // the columns of its own joined table. Entries without Criteria are skipped, and
                // the rest are chained with AND after the item-type filter.
                var criteria = string.Join(" AND ", menuJoin.Where(m => !string.IsNullOrEmpty(m.Criteria)).Select(m => "A" + Array.IndexOf(menuJoin.ToArray(), m) + "." + m.Criteria));
                if (!string.IsNullOrEmpty(criteria))
                    dsSql.AppendLine(" AND " + criteria);
            }

            dsSql.AppendLine("ORDER BY I.NAME1");

            var DS = new DataSet();
            clsDBProcess.DBSelect(dsSql.ToString(), DS, true);
            return DS;
        }

        #endregion

        #region
        /// <summary>
        /// Returns the ItemPromotionH rows for PromID, with the id escaped and inlined as a quoted
        /// literal. When ShowHidden is true, only rows with Active=0 are returned; when it is
        /// false, Active is not filtered at all.
        /// </summary>
        public static DataTable GetPromotionHeader(string PromID, bool ShowHidden = false)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT * FROM ItemPromotionH");
            sql.AppendLine($"WHERE PromID='{EscapeLiteral(PromID)}'");

            if (ShowHidden)
            {
                sql.AppendLine("AND Active=0");
            }

            var DT = new DataTable();
            clsDBProcess.DBSelect(sql.ToString(), DT, true, true);

            return DT;
        }

        /// <summary>
        /// A null or empty PromotionID creates a header with a new id. Any other PromotionID
        /// updates that header, deletes all of its detail rows and inserts them again from Items.
        /// Both branches return true.
        /// </summary>
        public static bool InsertPromotion(Promotions promotion)
        {
            if (string.IsNullOrEmpty(promotion.PromotionID))
            {
                // Next id is the highest PromID plus one. On an empty table ISNULL supplies 9999,
                // so the first promotion gets 10000 and the next one 10001.
                String nextPromID = clsDBProcess.DBSelect("SELECT ISNULL(MAX(PromID),'9999')+1 FROM ItemPromotionH", true);

                var sql = new StringBuilder();
                sql.AppendLine("INSERT INTO ItemPromotionH(PromID,StartDate,EndDate,BuyCount,FreeCount)");
                sql.AppendLine("VALUES (@prom_id,Convert(datetime,@start_time),Convert(datetime,@end_time),@buy_count,@free_count)");
                var cmd = new SqlCommand(sql.ToString());
                // Every value is bound as its interpolated string. The dates are converted by SQL
                // Convert(datetime, ...), so the text of StartTime and EndTime has to be something
                // the server can parse.
                cmd.Parameters.AddWithValue("@prom_id", $"{nextPromID}");
                cmd.Parameters.AddWithValue("@start_time", $"{promotion.StartTime}");
                cmd.Parameters.AddWithValue("@end_time", $"{promotion.EndTime}");
                cmd.Parameters.AddWithValue("@buy_count", $"{promotion.BuyCount}");
                cmd.Parameters.AddWithValue("@free_count", $"{promotion.FreeCount}");
                clsDBProcess.DBExec(cmd);

                // Detail rows are written only after the header insert, using the id computed
                // above.
                InsertPromotionItems(promotion, nextPromID);
            }
            else
            {
                var sql = new StringBuilder();
                sql.AppendLine("UPDATE ItemPromotionH SET StartDate=Convert(datetime,@start_time),EndDate=Convert(datetime,@end_time)");
                sql.AppendLine(",BuyCount=@buy_count,FreeCount=@free_count WHERE PromID=@prom_id");
                var cmd = new SqlCommand(sql.ToString());
                cmd.Parameters.AddWithValue("@start_time", $"{promotion.StartTime}");
                cmd.Parameters.AddWithValue("@end_time", $"{promotion.EndTime}");
                cmd.Parameters.AddWithValue("@buy_count", $"{promotion.BuyCount}");
                cmd.Parameters.AddWithValue("@free_count", $"{promotion.FreeCount}");
                cmd.Parameters.AddWithValue("@prom_id", $"{promotion.PromotionID}");
                clsDBProcess.DBExec(cmd);

                // The detail rows are deleted before being reinserted, so Items fully replaces the
                // earlier item list. An empty Items list leaves the promotion with no detail rows.
                sql = new StringBuilder();
                sql.AppendLine("DELETE FROM ItemPromotionD WHERE PromID=@prom_id");
                cmd = new SqlCommand(sql.ToString());
                cmd.Parameters.AddWithValue("@prom_id", $"{promotion.PromotionID}");
                clsDBProcess.DBExec(cmd);

                InsertPromotionItems(promotion, promotion.PromotionID); 
            }

            return true;
        }

        /// <summary>
        /// Runs one separate INSERT into ItemPromotionD for each entry of Items, in list order,
        /// using the given PromID. An empty list writes nothing. Duplicate item codes are inserted
        /// as many times as they appear.
        /// </summary>
        private static void InsertPromotionItems(Promotions prom,string PromID)
        {
            if (prom.Items.Count() > 0)
            {
                for (int i = 0; i < prom.Items.Count(); i++)
                {
                    var sql = new StringBuilder();
                    sql.AppendLine("INSERT INTO ItemPromotionD(ITEM_CODE,PromID)");
                    sql.AppendLine("VALUES (@item_code,@prom_id)");
                    var cmd = new SqlCommand(sql.ToString());
                    cmd.Parameters.AddWithValue("@item_code", $"{prom.Items[i]}");
                    cmd.Parameters.AddWithValue("@prom_id", $"{PromID}");
                    clsDBProcess.DBExec(cmd);
                }
            }
        }

        #endregion

        #region ComboMenu

        /// <summary>
        /// Rewrites the submenu of a combo item. First, the parent's print points are deleted at
        /// once. Then one batch is built that deletes the old ITEM_SUBMENU rows and inserts one row
        /// per ItemsList entry. While that batch is being built, each sub item's print points are
        /// copied onto the parent by immediate statements. Finally the batch runs and recomputes
        /// the parent's SUBPROCESS. Returns true.
        /// </summary>
        public static bool InsertSubMenuItem(ComboMenuItem subMenu)
        {
            // This runs immediately, before the batch, so that afterwards the parent's ITEM_PRINT
            // rows are exactly the union of its sub items' points.
            var delPrint = new SqlCommand("DELETE ITEM_PRINT WHERE ITEM_CODE = @item_code");
            delPrint.Parameters.AddWithValue("@item_code", $"{subMenu.ItemCode}");
            clsDBProcess.DBExec(delPrint);
            var cmdSql = new StringBuilder();
            cmdSql.AppendLine("DELETE ITEM_SUBMENU WHERE ITEM_CODE = @item_code"); //Delete SubMenu Data for this Item First
            cmdSql.AppendLine("");

            // A single command carries the parameters for every inserted row. The index suffix
            // keeps the names distinct: three sub items give @price0, @price1 and @price2, while
            // all rows share one @item_code.
            SqlCommand cmd = new SqlCommand();
            cmd.Parameters.AddWithValue("@item_code", $"{subMenu.ItemCode}");
            for (int i = 0; i < subMenu.ItemsList.Count; i++)
            {
                var paramName = "@level_name" + i.ToString();
                var suffix = i.ToString();

                cmdSql.AppendLine("INSERT INTO ITEM_SUBMENU (");
                cmdSql.AppendLine("  ITEM_CODE");
                cmdSql.AppendLine(", SUBMENU_CODE");
                cmdSql.AppendLine(", SUBMENU_LEVEL");
                cmdSql.AppendLine(", PRICE");
                cmdSql.AppendLine(", DINEIN");
                cmdSql.AppendLine(", TAKEOUT");
                cmdSql.AppendLine(", DELIVERY");
                cmdSql.AppendLine(", DRIVETHRU");
                cmdSql.AppendLine(", LEVEL_NAME");
                cmdSql.AppendLine(") VALUES (");
                cmdSql.AppendLine("  @item_code");
                cmdSql.AppendLine($", @submenu_code{suffix}");
                cmdSql.AppendLine($", @submenu_level{suffix}");
                cmdSql.AppendLine($", @price{suffix}");
                cmdSql.AppendLine($", @dinein{suffix}");
                cmdSql.AppendLine($", @takeout{suffix}");
                cmdSql.AppendLine($", @delivery{suffix}");
                cmdSql.AppendLine($", @drivethru{suffix}");
                cmdSql.AppendLine($", {paramName}");
                cmdSql.AppendLine(")");
                cmd.Parameters.AddWithValue("@submenu_code" + suffix, $"{subMenu.ItemsList[i].ItemCode}");
                cmd.Parameters.AddWithValue("@submenu_level" + suffix, subMenu.ItemsList[i].SubMenuLevel);
                cmd.Parameters.AddWithValue("@price" + suffix, subMenu.ItemsList[i].Price);
                cmd.Parameters.AddWithValue("@dinein" + suffix, subMenu.ItemsList[i].DineInPrice);
                cmd.Parameters.AddWithValue("@takeout" + suffix, subMenu.ItemsList[i].TakeoutPrice);
                cmd.Parameters.AddWithValue("@delivery" + suffix, subMenu.ItemsList[i].DeliveryPrice);
                cmd.Parameters.AddWithValue("@drivethru" + suffix, subMenu.ItemsList[i].DriveThruPrice);
                // AddWithValue takes its second argument as a value, not as a type. The assignment
                // to Value replaces it, so the parameter's type comes from SubMenuLevelName.
                cmd.Parameters.AddWithValue(paramName, SqlDbType.NVarChar).Value = subMenu.ItemsList[i].SubMenuLevelName; // Level Name cannot be NULL (BUG 249)

                ///Update Print Point from subitems
                StringBuilder a = new StringBuilder();
                // Reads the print points of sub item i, using its code as an escaped inline
                // literal.
                a.AppendLine($"SELECT BAS_PT FROM ITEM_PRINT WHERE ITEM_CODE = '{EscapeLiteral($"{subMenu.ItemsList[i].ItemCode}")}'");
                DataTable t = new DataTable();
                clsDBProcess.DBSelect(a.ToString(), t, true, true);
                for (int j = 0; j < t.Rows.Count; j++)
                {
                    StringBuilder cmdSqlChk = new StringBuilder();
                    // Checks whether the parent already has this point. Two sub items that share
                    // point 2 therefore leave only one parent row for point 2.
                    cmdSqlChk.AppendLine($"SELECT BAS_PT FROM ITEM_PRINT WHERE ITEM_CODE = '{EscapeLiteral($"{subMenu.ItemCode}")}' AND BAS_PT = '{EscapeLiteral($"{t.Rows[j]["BAS_PT"]}")}'");
                    DataTable tChk = new DataTable();
                    clsDBProcess.DBSelect(cmdSqlChk.ToString(), tChk, true, true);
                    if (tChk.Rows.Count == 0)
                    {
                        var insPrint = new SqlCommand("INSERT INTO ITEM_PRINT(ITEM_CODE, BAS_PT) VALUES (@item_code, @bas_pt)");
                        insPrint.Parameters.AddWithValue("@item_code", $"{subMenu.ItemCode}");
                        insPrint.Parameters.AddWithValue("@bas_pt", $"{t.Rows[j]["BAS_PT"]}");
                        clsDBProcess.DBExec(insPrint);
                    }
                }
            }

            // Runs after the inserts in the same batch. The checks go in order: 'S' if any submenu
            // rows now exist, otherwise 'M' if modifier rows exist or TM_CODE is set, otherwise
            // 'X'. An empty ItemsList therefore never yields 'S'.
            cmdSql.AppendLine("IF (SELECT COUNT(DISTINCT ITEM_CODE) FROM ITEM_SUBMENU  WHERE ITEM_CODE = @item_code) > 0  ");
            cmdSql.AppendLine("	UPDATE ITEM SET SUBPROCESS = 'S'       WHERE [ITEM_CODE] = @item_code ");
            cmdSql.AppendLine("ELSE IF (select COUNT(DISTINCT ITEM_CODE) from item_modifier WHERE ITEM_CODE = @item_code) > 0  ");
            cmdSql.AppendLine("	UPDATE ITEM SET SUBPROCESS = 'M'       WHERE [ITEM_CODE] = @item_code ");
            cmdSql.AppendLine("ELSE IF(select TM_CODE from ITEM WHERE ITEM_CODE = @item_code) IS NOT NULL  ");
            cmdSql.AppendLine("	UPDATE ITEM SET SUBPROCESS = 'M'       WHERE [ITEM_CODE] = @item_code ");
            cmdSql.AppendLine("ELSE ");
            cmdSql.AppendLine("	UPDATE ITEM SET SUBPROCESS = 'X'       WHERE [ITEM_CODE] = @item_code ");

            // The text is assigned only after the loop, so the batch holds every INSERT whose
            // parameters were added above.
            cmd.CommandText = cmdSql.ToString();
            clsDBProcess.DBExec(cmd);

            return true;
        }

        #endregion
        #region Units

        /// <summary>
        /// Lists BAS_D rows under header 'UN'. ID joins the header code to the detail code, so 'UN'
        /// and 3 give 'UN3'. The update and toggle methods below match that same form in UnitCode.
        /// </summary>
        public static DataTable GetUnits(Boolean ShowPacks = true)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("SELECT BASH_CODE+CONVERT(varchar,BASD_CODE) ID,BASH_CODE,BASD_CODE,[NAME],HIDE,FILED1,FILED2,FILED3,NAME2 FROM BAS_D WHERE BASH_CODE='UN'");

            if (!ShowPacks)
            {
                // Rows with FILED1 = 'I' are dropped. The explicit IS NULL keeps rows with no
                // FILED1, because <> against NULL is never true.
                sql.AppendLine("AND (FILED1 IS NULL OR FILED1<>'I')");
            }


            DataTable DT = new DataTable();
            clsDBProcess.DBSelect(sql.ToString(), DT, true, true);

            return DT;
        }

        public static void InsertMeasurementUnit(MeasurementUnit unit)
        {
            StringBuilder sql = new StringBuilder();

            sql.AppendLine("DECLARE @UnitCode int;");
            // New code is the highest unit code plus one, or 1 when there are no units. Units
            // inserted here get FILED1 'I' and HIDE 0, so GetUnits(false) leaves them out.
            sql.AppendLine("SELECT @UnitCode = ISNULL(MAX(BASD_CODE),0)+1 FROM BAS_D WHERE BASH_CODE='UN'");

            sql.AppendLine("INSERT INTO BAS_D(BASH_CODE,BASD_CODE,[NAME],HIDE,FILED1,NAME2)");
            sql.AppendLine("VALUES('UN',@UnitCode,@name,0,'I',@name)");

            var cmd = new SqlCommand(sql.ToString());
            cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = $"{unit.Unit}";
            clsDBProcess.DBExec(cmd);
        }

        public static void UpdateMeasurementUnit(MeasurementUnit unit)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("UPDATE BAS_D SET [NAME]=@name,NAME2=@name");
            // Compares against the concatenated code, so UnitCode has to be in the 'UN3' form
            // returned by GetUnits. Both NAME and NAME2 are set to the same text.
            sql.AppendLine("WHERE BASH_CODE+CONVERT(varchar,BASD_CODE)=@unit_code");

            var cmd = new SqlCommand(sql.ToString());
            cmd.Parameters.Add("@name", SqlDbType.NVarChar).Value = $"{unit.Unit}";
            cmd.Parameters.Add("@unit_code", SqlDbType.VarChar).Value = $"{unit.UnitCode}";
            clsDBProcess.DBExec(cmd);
        }

        public static void ToggleMeasurementUnit(MeasurementUnit unit)
        {
            StringBuilder sql = new StringBuilder();
            // Hide is written as the literal '1' or '0'. Only UnitCode and Hide are read from the
            // unit.
            sql.AppendLine($"UPDATE BAS_D SET HIDE='{(unit.Hide ? "1" : "0")}'");
            sql.AppendLine("WHERE BASH_CODE+CONVERT(varchar,BASD_CODE)=@unit_code");

            var cmd = new SqlCommand(sql.ToString());
            cmd.Parameters.Add("@unit_code", SqlDbType.VarChar).Value = $"{unit.UnitCode}";
            clsDBProcess.DBExec(cmd);
        }

        public static void UpdateMeasurementUnitFormat(MeasurementUnit unit)
        {
            StringBuilder sql = new StringBuilder();
            sql.AppendLine("UPDATE BAS_D SET FILED2=@format,FILED3=@filed3,FILED4=@filed4 WHERE BASH_CODE+CONVERT(varchar,BASD_CODE)=@unit_code");

            var cmd = new SqlCommand(sql.ToString());
            cmd.Parameters.AddWithValue("@format", $"{unit.Format}");
            // FILED3 gets one less than DecimalPlaces and FILED4 gets DecimalPlaces itself, both
            // as strings: 2 gives '1' and '2', and 0 gives '-1' and '0'.
            cmd.Parameters.AddWithValue("@filed3", $"{unit.DecimalPlaces - 1}");
            cmd.Parameters.AddWithValue("@filed4", $"{unit.DecimalPlaces}");
            cmd.Parameters.Add("@unit_code", SqlDbType.VarChar).Value = $"{unit.UnitCode}";
            clsDBProcess.DBExec(cmd);
        }

        #endregion

        #region ItemMenu

        /// <summary>
        /// Computes the new code and inserts the row in one batch, so the code never travels back
        /// to the client. ACCOUNT_CODE, LOCATION and TM_CODE are written as NULL and REG_DATE as
        /// the server time. PICTUREBIG, SIZETEXT, NOTE1 and NOTE2 get empty strings. Nothing is
        /// returned; callers read the row back by name.
        /// </summary>
        public static void InsertItem(ItemMenu item)
        {
            var cmdSql = new StringBuilder();
            cmdSql.AppendLine("DECLARE @ITEM_CODE CHAR(6)");
            cmdSql.AppendLine("");
            // Adds one to the highest existing ITEM_CODE other than '999999' and stores the result
            // in a CHAR(6) variable.
            cmdSql.AppendLine("SELECT @ITEM_CODE = MAX(ITEM_CODE) + 1");
            cmdSql.AppendLine("  FROM ITEM");
            cmdSql.AppendLine(" WHERE ITEM_CODE != '999999'");
            cmdSql.AppendLine();
            cmdSql.AppendLine(" INSERT INTO ITEM (");
            cmdSql.AppendLine("ITEM_CODE");
            cmdSql.AppendLine(", CATEGORY_CODE");
            cmdSql.AppendLine(", NAME1");
            cmdSql.AppendLine(", NAME2");
            cmdSql.AppendLine(", ITEM_ALIAS");
            cmdSql.AppendLine(", ITEMTYPE");
            cmdSql.AppendLine(", BARCODE");
            cmdSql.AppendLine(", PRICE");
            cmdSql.AppendLine(", COST");
            cmdSql.AppendLine(", TAX1CHK");
            cmdSql.AppendLine(", TAX2CHK");
            cmdSql.AppendLine(", TAX3CHK");
            cmdSql.AppendLine(", USECHK");
            cmdSql.AppendLine(", DISCOUNTCHK");
            cmdSql.AppendLine(", POINTCHK");
            cmdSql.AppendLine(", WEIGHTCHK");
            cmdSql.AppendLine(", TIMEPRICECHK");
            cmdSql.AppendLine(", SUBPROCESS");
            cmdSql.AppendLine(", UNIT");
            cmdSql.AppendLine(", ACCOUNT_CODE");
            cmdSql.AppendLine(", PICTURE");
            cmdSql.AppendLine(", PICTUREBIG");
            cmdSql.AppendLine(", SIZETEXT");
            cmdSql.AppendLine(", UNITIN");
            cmdSql.AppendLine(", IVCONVERT");
            cmdSql.AppendLine(", VENDOR");
            cmdSql.AppendLine(", LOCATION");
            cmdSql.AppendLine(", SAFEIV");
            cmdSql.AppendLine(", NOTE1");
            cmdSql.AppendLine(", NOTE2");
            cmdSql.AppendLine(", REG_EMPCODE");
            cmdSql.AppendLine(", REG_DATE");
            cmdSql.AppendLine(", HIDE");
            cmdSql.AppendLine(", TM_CODE");
            cmdSql.AppendLine(", MANAGE_IV");
            cmdSql.AppendLine(", MIN_LEVEL");
            cmdSql.AppendLine(", AUTO_ORDQTY");
            cmdSql.AppendLine(") VALUES (");
            cmdSql.AppendLine("  @ITEM_CODE");
            cmdSql.AppendLine(", @category_code");
            cmdSql.AppendLine(", @name1");
            cmdSql.AppendLine(", @name2");
            cmdSql.AppendLine(", @item_alias");
            cmdSql.AppendLine(", @itemtype");
            cmdSql.AppendLine(", @barcode");
            cmdSql.AppendLine(", @price");
            cmdSql.AppendLine(", @cost");
            cmdSql.AppendLine(", @tax1chk");
            cmdSql.AppendLine(", @tax2chk");
            cmdSql.AppendLine(", @tax3chk");
            cmdSql.AppendLine(", @usechk");
            cmdSql.AppendLine(", @discountchk");
            cmdSql.AppendLine(", @pointchk");
            cmdSql.AppendLine(", @weightchk");
            cmdSql.AppendLine(", @timepricechk");
            cmdSql.AppendLine(", @subprocess");
            cmdSql.AppendLine(", @unit");
            cmdSql.AppendLine(", NULL");
            cmdSql.AppendLine(", @picture");
            cmdSql.AppendLine(", @picturebig");
            cmdSql.AppendLine(", @sizetext");
            cmdSql.AppendLine(", @unitin");
            cmdSql.AppendLine(", @ivconvert");
            cmdSql.AppendLine(", @vendor");
            cmdSql.AppendLine(", NULL");
            cmdSql.AppendLine(", @safeiv");
            cmdSql.AppendLine(", @note1");
            cmdSql.AppendLine(", @note2");
            cmdSql.AppendLine(", @reg_empcode");
            cmdSql.AppendLine(", GETDATE()");
            cmdSql.AppendLine(", @hide");
            cmdSql.AppendLine(", NULL");
            cmdSql.AppendLine(", @manage_iv");
            cmdSql.AppendLine(", @min_level");
            cmdSql.AppendLine(", @auto_ordqty");
            cmdSql.AppendLine(")");

            var cmd = new SqlCommand();
            // In each of these calls the SqlDbType argument becomes the initial value, and the
            // Value assignment then replaces it. The parameter type is therefore inferred from the
            // assigned .NET value.
            cmd.Parameters.AddWithValue("@category_code", SqlDbType.Char).Value = item.CategoryCode;
            cmd.Parameters.AddWithValue("@name1", SqlDbType.NVarChar).Value = item.ItemName;
            cmd.Parameters.AddWithValue("@name2", SqlDbType.NVarChar).Value = item.ItemName2;
            cmd.Parameters.AddWithValue("@item_alias", SqlDbType.NVarChar).Value = item.Alias;
            // ITEMTYPE is stored as the enum's integer value. GetMenuType and
            // ProcessInventoryTransfer compare it with '0' and '1'.
            cmd.Parameters.AddWithValue("@itemtype", SqlDbType.Char).Value = (int)item.itemType;
            cmd.Parameters.AddWithValue("@barcode", SqlDbType.VarChar).Value = item.BarCode;
            cmd.Parameters.AddWithValue("@price", SqlDbType.Money).Value = item.Price;
            cmd.Parameters.AddWithValue("@cost", SqlDbType.Money).Value = item.Cost;
            cmd.Parameters.AddWithValue("@tax1chk", SqlDbType.VarChar).Value = (int)item.Tax1;
            cmd.Parameters.AddWithValue("@tax2chk", SqlDbType.VarChar).Value = (int)item.Tax2;
            cmd.Parameters.AddWithValue("@tax3chk", SqlDbType.VarChar).Value = (int)item.Tax3;
            cmd.Parameters.AddWithValue("@usechk", SqlDbType.VarChar).Value = (int)item.availability;
            // Each flag is stored as the string "1" or "0".
            cmd.Parameters.AddWithValue("@discountchk", SqlDbType.VarChar).Value = item.DiscountApplied ? "1" : "0";
            cmd.Parameters.AddWithValue("@pointchk", SqlDbType.VarChar).Value = item.PointApplied ? "1" : "0";
            cmd.Parameters.AddWithValue("@weightchk", SqlDbType.VarChar).Value = item.WeightedItem ? "1" : "0";
            cmd.Parameters.AddWithValue("@timepricechk", SqlDbType.VarChar).Value = item.OpenPrice ? "1" : "0";
            // The enum's integer value is turned into a character. Only the character "0" is kept;
            // every other character becomes "X". For example, a value of 77 gives 'M', which is
            // written as 'X'.
            cmd.Parameters.AddWithValue("@subprocess", SqlDbType.Char).Value = ((char)(int)item.subProcess).ToString() == "0" ? ((char)(int)item.subProcess).ToString() : "X"; // Make 'M' as 'X', there is no modifier yet for now.
            // A null or empty unit becomes DBNull. The object cast lets both branches of the
            // conditional share one type.
            cmd.Parameters.AddWithValue("@unit", SqlDbType.Char).Value = string.IsNullOrEmpty(item.Unit) ? DBNull.Value : (object)item.Unit;
            cmd.Parameters.AddWithValue("@picture", SqlDbType.NVarChar).Value = item.Picture;
            cmd.Parameters.AddWithValue("@picturebig", SqlDbType.NVarChar).Value = string.Empty;
            cmd.Parameters.AddWithValue("@sizetext", SqlDbType.NVarChar).Value = string.Empty;
            cmd.Parameters.AddWithValue("@unitin", SqlDbType.Char).Value = string.IsNullOrEmpty(item.UnitIn) ? DBNull.Value : (object)item.UnitIn;
            cmd.Parameters.AddWithValue("@ivconvert", SqlDbType.Money).Value = item.ConvertRate;
            cmd.Parameters.AddWithValue("@safeiv", SqlDbType.Money).Value = item.SafeIV;
            cmd.Parameters.AddWithValue("@note1", SqlDbType.NVarChar).Value = string.Empty;
            cmd.Parameters.AddWithValue("@note2", SqlDbType.NVarChar).Value = string.Empty;
            // The registering employee comes from clsUtil.getempno().
            cmd.Parameters.AddWithValue("@reg_empcode", SqlDbType.Char).Value = clsUtil.getempno();
            cmd.Parameters.AddWithValue("@hide", SqlDbType.Char).Value = item.Hide ? "1" : "0";
            cmd.Parameters.AddWithValue("@vendor", SqlDbType.VarChar).Value = string.IsNullOrEmpty(item.Vendor) ? DBNull.Value : (object)item.Vendor;
            cmd.Parameters.AddWithValue("@manage_iv", SqlDbType.VarChar).Value = item.ManageIV;
            cmd.Parameters.AddWithValue("@min_level", SqlDbType.Decimal).Value = item.MinLevel;
            cmd.Parameters.AddWithValue("@auto_ordqty", SqlDbType.Decimal).Value = item.AutoOrderQty;

            cmd.CommandText = cmdSql.ToString();
            clsDBProcess.DBExec(cmd);
        }

        public static void UpdateItem(ItemMenu item)
        {
            var cmdSql = new StringBuilder();
            cmdSql.AppendLine("UPDATE ITEM SET ");
            // LOCATION is cleared on every update. As the first SET entry, it lets the later fixed
            // lines start with a comma.
            cmdSql.AppendLine("       LOCATION = NULL");

            cmdSql.UpdateDB(item, "CategoryCode", item.CategoryCode);
            cmdSql.UpdateDB(item, "ItemName", item.ItemName);
            cmdSql.UpdateDB(item, "ItemName2", item.ItemName2);
            cmdSql.UpdateDB(item, "Alias", item.Alias);
            cmdSql.UpdateDB(item, "itemType", (int)item.itemType);
            cmdSql.UpdateDB(item, "BarCode", item.BarCode);
            cmdSql.UpdateDB(item, "Price", item.Price);
            cmdSql.UpdateDB(item, "DineInPrice", item.DineInPrice);
            cmdSql.UpdateDB(item, "TakeoutPrice", item.TakeoutPrice);
            cmdSql.UpdateDB(item, "DeliveryPrice", item.DeliveryPrice);
            cmdSql.UpdateDB(item, "DriveThruPrice", item.DriveThruPrice);
            cmdSql.UpdateDB(item, "Cost", item.Cost);
            cmdSql.UpdateDB(item, "Tax1", (int)item.Tax1);
            cmdSql.UpdateDB(item, "Tax2", (int)item.Tax2);
            cmdSql.UpdateDB(item, "Tax3", (int)item.Tax3);
            cmdSql.UpdateDB(item, "availability", (int)item.availability);
            cmdSql.UpdateDB(item, "DiscountApplied", item.DiscountApplied);
            cmdSql.UpdateDB(item, "PointApplied", item.PointApplied);
            cmdSql.UpdateDB(item, "WeightedItem", item.WeightedItem);
            cmdSql.UpdateDB(item, "OpenPrice", item.OpenPrice);
            // Applies the same subProcess rule as InsertItem: only "0" is kept, and anything else
            // is stored as "X".
            cmdSql.UpdateDB(item, "subProcess", ((char)(int)item.subProcess).ToString() == "0" ? ((char)(int)item.subProcess).ToString() : "X" ); // Make 'M' as 'X', there is no modifier yet for now.
            cmdSql.UpdateDB(item, "Unit", item.Unit);
            cmdSql.UpdateDB(item, "AccountCode", item.AccountCode);
            cmdSql.UpdateDB(item, "Picture", item.Picture);
            cmdSql.UpdateDB(item, "UnitIn", item.UnitIn);
            cmdSql.UpdateDB(item, "ConvertRate", item.ConvertRate);
            cmdSql.UpdateDB(item, "Vendor", item.Vendor);
            cmdSql.UpdateDB(item, "SafeIV", item.SafeIV);
            cmdSql.UpdateDB(item, "Hide", item.Hide);
            cmdSql.UpdateDB(item, "Template", item.Template);
            cmdSql.UpdateDB(item, "ManageIV", item.ManageIV);
            cmdSql.UpdateDB(item, "Disposable", item.Disposable);
            cmdSql.UpdateDB(item, "MinLevel", item.MinLevel);
            cmdSql.UpdateDB(item, "AutoOrderQty", item.AutoOrderQty);

            cmdSql.AppendLine(",REG_EMPCODE = @reg_empcode");
            cmdSql.AppendLine($",REG_DATE = GETDATE()");
            cmdSql.AppendLine(" WHERE ITEM_CODE = @item_code");

            var cmd = new SqlCommand(cmdSql.ToString());
            // The registering employee and date are refreshed on every update.
            cmd.Parameters.Add("@reg_empcode", SqlDbType.NVarChar).Value = $"{clsUtil.getempno()}";
            cmd.Parameters.AddWithValue("@item_code", $"{item.ItemCode}");
            clsDBProcess.DBExec(cmd);
        }

        /// <summary>
        /// Sets HIDE to '1' or '0' from item.Hide. No other column changes, and only ItemCode and
        /// Hide are read from the item.
        /// </summary>
        public static void ToggleItem(ItemMenu item)
        {
            var cmdSql = new StringBuilder();
            cmdSql.AppendLine("UPDATE ITEM ");
            cmdSql.AppendLine($"SET HIDE = '{(item.Hide ? "1" : "0")}' WHERE ITEM_CODE = @item_code");
            var cmd = new SqlCommand(cmdSql.ToString());
            cmd.Parameters.AddWithValue("@item_code", $"{item.ItemCode}");
            clsDBProcess.DBExec(cmd);
        }

        #endregion

        #region Inventory

        /// <summary>
        /// Items are matched by name. Missing categories and items are created, and each purchase
        /// line gets the matching ITEM_CODE. Lines whose item has ITEMTYPE '0' are dropped, then
        /// the order is inserted. The returned list is purchase.items itself, changed in place.
        /// </summary>
        public static List<PurchaseOrderItems> ProcessInventoryTransfer(List<ItemMenu> listItems, PurchaseOrders purchase)
        {
            for (int i = 0; i < listItems.Count; i++)
            {
                // Check if item is already in Item ITEM_CODE
                var itemRow = ItemRepository.GetItemByName(listItems[i].ItemName);
                // A null row means no item with that name exists yet.
                if (itemRow == null) // Insert Item
                {
                    // Check if category is existing (PARENT), else insert category
                    var catRow = ItemRepository.GetCategoryByName(listItems[i].CategoryName);
                    if (catRow == null) // Insert Category
                    {
                        // A new category is created with type "I" and then read back, because its
                        // code is assigned by the database.
                        ItemRepository.InsertItemCategory(listItems[i].CategoryName, "I");
                        catRow = ItemRepository.GetCategoryByName(listItems[i].CategoryName);
                    }
                    // The category code is set before InsertItem, which writes CategoryCode into
                    // the new row.
                    listItems[i].CategoryCode = catRow["CATEGORY_CODE"]?.ToString();

                    // Insert Item with Qty = 0
                    InsertItem(listItems[i]);
                    // InsertItem returns nothing, so the row is read back by name to get its
                    // generated ITEM_CODE.
                    itemRow = ItemRepository.GetItemByName(listItems[i].ItemName);
                }

                // Add PO Item Code for Update or Create PO
                var itemPO = (from m in purchase.items where string.Compare(m.ItemName, listItems[i].ItemName, true) == 0 select m).FirstOrDefault();
                // The purchase line is found by a case-insensitive name comparison, taking the
                // first match.
                itemPO.ItemCode = itemRow["ITEM_CODE"]?.ToString();

                // Remove MENU type, only inventory/inventory package can be added as Purchase Order
                if (itemRow["ITEMTYPE"].ToString() == "0")
                {
                    // Removing the line is safe during the loop because the loop walks listItems,
                    // not purchase.items.
                    purchase.items.Remove(itemPO);
                }
            }

            // Create PO
            PurchaseRepository.InsertPurchaseOrder(purchase, false);

            // The same list passed in with the PurchaseOrders is returned, now holding codes and
            // without any '0'-type lines.
            return purchase.items;
        }

        #endregion

        #region SQLCriteria

        /// <summary>
        /// For ItemPromotion, adds two LEFT JOINs: promotion details S on the item, then headers IH
        /// on S. Any other value, or null, gives an empty string.
        /// </summary>
        private static string GetSelectionJoin(TableJoin? selection, string SelectionID = null)
        {
            var cmdSql = new StringBuilder();
            if (selection.HasValue)
                if (selection == TableJoin.ItemPromotion)
                {
                    cmdSql.AppendLine("LEFT JOIN ItemPromotionD S ON I.ITEM_CODE=S.ITEM_CODE");
                    cmdSql.AppendLine("LEFT JOIN ItemPromotionH IH ON IH.PromID=S.PromID");
                    if (!string.IsNullOrEmpty(SelectionID))
                        cmdSql.AppendLine($"AND IH.PromID='{EscapeLiteral(SelectionID)}'");
                }
            return cmdSql.ToString();
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, for example
        /// "Chef's" becomes "Chef''s". Null stays null, and interpolating null gives an empty
        /// literal.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Returns the CATEGORY_TYPE condition for Menu or Inventory, and an empty string for any
        /// other value.
        /// </summary>
        private static string GetCategoryType(CategoryType categoryType)
        {
            var ct = string.Empty;
            switch (categoryType)
            {
                case CategoryType.Menu:
                    ct = "CATEGORY_TYPE = 'S'";
                    break;
                case CategoryType.Inventory:
                    ct = "CATEGORY_TYPE = 'I'";
                    break;
            }
            return ct;
        }

        /// <summary>
        /// Returns the ITEMTYPE exclusion for Menu or Inventory, and an empty string for any other
        /// value.
        /// </summary>
        private static string GetMenuType(CategoryType categoryType)
        {
            var ct = string.Empty;
            switch (categoryType)
            {
                case CategoryType.Menu:
                    ct = "ITEMTYPE<>'1'";
                    break;
                case CategoryType.Inventory:
                    ct = "ITEMTYPE<>'0'";
                    break;
            }
            return ct;
        }
        /// <summary>
        /// Each keyword ends with a space so the table name can follow directly. An unlisted value
        /// gives an empty string, and the table name is then appended with no join keyword.
        /// </summary>
        private static string GetJoinType(JoinType join)
        {
            var ct = string.Empty;
            switch (join)
            {
                case JoinType.LEFT:
                    ct = "LEFT JOIN ";
                    break;
                case JoinType.INNER:
                    ct = "INNER JOIN ";
                    break;
                case JoinType.RIGHT:
                    ct = "RIGHT JOIN ";
                    break;
                case JoinType.CROSS:
                    ct = "CROSS JOIN ";
                    break;
            }
            return ct;
        }

        #endregion
    }
}
