/*
 * Builds and runs SQL Server report queries for table charges, accounting-integration audit logs,
 * deleted unsettled orders, modifier inventory usage, customer evaluations and stock levels,
 * returning each as a DataTable or DataSet. Each report method assembles a batch in a
 * StringBuilder, appends one optional filter clause per supplied argument, and passes the text or
 * a SqlCommand to clsDBProcess.DBSelect; some values are bound as parameters, others are embedded
 * with single quotes doubled. In four of the reports, a from/to pair longer than ten characters
 * adds a minute-precision REG_DATE window on top of the day range. Batches that stage rows in
 * #Result with SELECT INTO get no rows back from that step, so only their other SELECTs produce
 * result sets. ExcludeCancelledPayment only returns SQL text, and QuoteColumnName brackets the
 * column names that are interpolated into it and into the evaluation query.
 */
using ZENMETOR.Util;
using Models;
using Models.CSharp;
using Models.Enum;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace POPsAPI.Repositories
{
    public partial class ReportsRepository
    {
        /// <summary>
        /// Returns the table-charge detail rows for the day range, followed by a per-table-group
        /// summary; a non-empty TablesGroup restricts both to one TABG_CODE. from and to must be
        /// non-null, because their Length is read.
        /// </summary>
        public static DataSet REP_TableChargesBySections(string from, string to, string TablesGroup = null)
        {
            DataSet Ret = new DataSet();
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("SELECT A.REG_DATE");
            // The receipt number is the first eight characters of CHECK_LINK, a dash, then the
            // next five; e.g. "AAAAAAAABBBBB..." becomes "AAAAAAAA-BBBBB".
            sb.AppendLine(" , SUBSTRING(CHECK_LINK, 1, 8) + '-' + SUBSTRING(CHECK_LINK, 9, 5) AS RECEIPT_NUMBER");
            sb.AppendLine(" , B.NAME");
            // Charge types 1, 2 and 3 get their own message text; any other value falls to the
            // ELSE text, including NULL when the table has no TAB_INFORMATION row.
            sb.AppendLine(string.Format(" , CASE TI.CHARGETYPE WHEN 1 THEN '{0}' ", clsConfig.getmsg("6634")));
            sb.AppendLine(string.Format(" WHEN 2 THEN '{0}'", clsConfig.getmsg("6635")));
            sb.AppendLine(string.Format(" WHEN 3 THEN '{0}'", clsConfig.getmsg("6637")));
            sb.AppendLine(string.Format(" ELSE '{0}' END AS CHARGE_TYPE", clsConfig.getmsg("6636")));
            sb.AppendLine(" , ROUND(TABLE_CHARGE, @round) AS TABLE_CHARGE");
            sb.AppendLine(" , TG.TABG_CODE");
            // DATEDIFF counts minute boundaries crossed, so 10:59:59 to 11:00:01 gives 1.
            sb.AppendLine(" , DATEDIFF ( minute , A.FIRST_DATE , A.REG_DATE ) AS Duration");
            sb.AppendLine("FROM SALE_H A");
            sb.AppendLine("LEFT OUTER JOIN TAB B");
            sb.AppendLine("  ON A.TAB_CODE = B.TAB_CODE");
            sb.AppendLine("LEFT OUTER JOIN VIEW_SALE_ACSUM C");
            sb.AppendLine("  ON A.HDATE = C.HDATE AND A.HNO = C.HNO");
            sb.AppendLine("LEFT OUTER JOIN TAB_INFORMATION TI");
            sb.AppendLine("  ON A.TAB_CODE = TI.TAB_CODE");
            sb.AppendLine("LEFT OUTER JOIN TAB_GROUP TG");
            sb.AppendLine("  ON TG.TABG_CODE = TI.TABG_CODE");
            // @datefrom and @dateto are bound as yyyyMMdd strings, and BETWEEN includes both end
            // days.
            sb.AppendLine(" WHERE A.HDATE BETWEEN @datefrom AND @dateto ");
            sb.AppendLine(" AND A.TAB_CODE <> 1000 ");
            sb.AppendLine(" AND TABLE_CHARGE<> 0");
            if (!string.IsNullOrEmpty(TablesGroup))
            {
                sb.AppendLine(" AND TG.TABG_CODE = @tables_group ");
            }
            sb.AppendLine(" ORDER BY RECEIPT_NUMBER, A.HDATE, B.NAME");
            sb.AppendLine(" ");
            // SELECT INTO returns no rows, so the batch yields two result sets: the details above
            // and the grouped summary below. Every inner join must match, and each SALE_AC row
            // that matches a header adds to COUNT and SUM.
            sb.AppendLine("SELECT TG.TABG_CODE, SUM(ROUND(TABLE_CHARGE, @round)) AS TABLE_CHARGE");
            sb.AppendLine(", COUNT(*) AS TOTAL");
            sb.AppendLine("INTO #Result FROM SALE_H A");
            sb.AppendLine("INNER JOIN SALE_AC SA ON SA.HDATE = A.HDATE AND SA.HNO = A.HNO");
            sb.AppendLine("INNER JOIN TAB T ON T.TAB_CODE = A.TAB_CODE");
            sb.AppendLine("INNER JOIN TAB_INFORMATION TI ON T.TAB_CODE = TI.TAB_CODE");
            sb.AppendLine("INNER JOIN TAB_GROUP TG ON TG.TABG_CODE = TI.TABG_CODE");
            sb.AppendLine("WHERE A.HDATE BETWEEN @datefrom AND @dateto");
            sb.AppendLine("AND TG.TABG_CODE <> 1000");
            sb.AppendLine("AND TABLE_CHARGE<> 0");
            // A string longer than ten characters, such as the 16-character "yyyy-MM-dd HH:mm"
            // form, is taken to carry a time, and a REG_DATE window narrows the summary. A bare
            // date of ten characters leaves only the HDATE range.
            if (from.Length > 10 && to.Length > 10)
            {
                sb.AppendLine("AND A.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(from).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(to).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sb.AppendLine("GROUP BY TG.TABG_CODE");
            sb.AppendLine("ORDER BY TG.TABG_CODE");
            // Re-sums the #Result rows per group and adds the group NAME. The TablesGroup filter
            // is applied here, not when #Result is filled.
            sb.AppendLine("SELECT TG.NAME, R.TABG_CODE, SUM(ROUND(TABLE_CHARGE, @round)) AS TABLE_CHARGE, SUM(TOTAL) AS TOTAL");
            sb.AppendLine("FROM #Result R");
            sb.AppendLine("INNER JOIN TAB_GROUP TG ON TG.TABG_CODE = R.TABG_CODE");
            sb.AppendLine("AND TG.TABG_CODE <> 1000");
            // TABLE_CHARGE here is the already summed #Result value, so groups whose charges net
            // to zero are dropped.
            sb.AppendLine("AND TABLE_CHARGE<> 0");
            if (!string.IsNullOrEmpty(TablesGroup))
            {
                sb.AppendLine(" AND TG.TABG_CODE = @tables_group ");
            }
            sb.AppendLine("GROUP BY TG.NAME, R.TABG_CODE");
            sb.AppendLine("ORDER BY R.TABG_CODE");

            SqlCommand comm = new SqlCommand();
            comm.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(from).ToString("yyyyMMdd");
            comm.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(to).ToString("yyyyMMdd");
            // The rounding digits come from configuration and apply to every TABLE_CHARGE.
            // Convert.ToInt32 throws if the stored value is not an integer.
            comm.Parameters.AddWithValue("@round", SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            if (TablesGroup != null)
            {
                comm.Parameters.AddWithValue("@tables_group", SqlDbType.VarChar).Value = TablesGroup;
            }
            comm.CommandText = sb.ToString();
            clsDBProcess.DBSelect(comm, Ret, false);

            return Ret;
        }

        /// <summary>
        /// DateTime.TryParse is tried first. If it fails and the text is exactly eight characters,
        /// the text is read as yyyyMMdd by slicing it 4-2-2.
        /// </summary>
        public static DateTime ReportDateTime(string str)
        {
            try
            {
                var dateTime = DateTime.Now;
                if (DateTime.TryParse(str, out dateTime))
                {
                    return dateTime;
                }
                else if (str.Length == 8)
                {
                    // A month of 13, or non-digit characters, throws inside the try, and the catch
                    // returns DateTime.Now instead. A null str also ends up there, via str.Length.
                    return new DateTime(int.Parse(str.Substring(0, 4)), int.Parse(str.Substring(4, 2)), int.Parse(str.Substring(6, 2)));
                }
                // This is reached only for unparsable text of another length. The failed TryParse
                // has set dateTime to DateTime.MinValue, so that is what is returned, not the
                // earlier DateTime.Now.
                return dateTime;
            }
            catch
            {
                return DateTime.Now;
            }
        }
        /// <summary>
        /// 감사로그 - 연동 로그 메시지
        /// </summary>
        /// <param name="system">연동 시스템 코드</param>
        /// <param name="logID">로그 ID</param>
        public static DataTable REP_Audit_Accounting_Log_Msg(AccountingSystemEnum? system = null, string logID = null)
        {
            var sb = new StringBuilder();
            var Ret = new DataTable();

            // WHERE 1 = 1 lets each optional filter begin with AND. With both arguments null,
            // every row of ACT_SYS_INTEGRATION_LOGMSG is returned.
            sb.AppendLine("SELECT * FROM ACT_SYS_INTEGRATION_LOGMSG");
            sb.AppendLine("WHERE 1 = 1");
            if (system.HasValue)
            {
                // The enum is written as its integer value inside quotes.
                sb.AppendLine(string.Format("AND SYSTEM_CODE = '{0}'", (int)system));
            }
            if (logID != null)
            {
                // Doubling single quotes keeps logID inside one SQL string literal.
                sb.AppendLine(string.Format("AND LogID = '{0}'", logID.Replace("'", "''")));
            }

            clsDBProcess.DBSelect(sb.ToString(), Ret, true, true);

            return Ret;
        }

        /// <summary>
        /// 감사로그 - 연동 로그
        /// </summary>
        /// <param name="from">조회날짜</param>
        /// <param name="to">조회날짜(종료)</param>
        public static DataSet REP_Audit_Accounting_Log(string from, string to)
        {
            var sb = new StringBuilder();
            var Ret = new DataSet();

            // 테이블1 - 세금계산서
            sb.AppendLine("SELECT *, (select [dbo].[F_GETEMPNAME](EmpCode)) as EMPNAME FROM ACT_SYS_INTEGRATION_LOG_INVOICE I");
            // Each invoice log row is joined to its header on SYSTEM_CODE and LOGID, and only
            // headers with hide = 0 are kept.
            sb.AppendLine("JOIN ACT_SYS_INTEGRATION_LOG_H H ON H.SYSTEM_CODE = I.SYSTEM_CODE AND H.LOGID = I.LOGID");
            // Style 112 renders RegDate as yyyymmdd text, so the bounds from
            // ToHdateDateTime().ToHdateFormat() are compared as strings and must use that same
            // eight-digit layout.
            sb.AppendLine("WHERE h.hide = 0 and convert(varchar, RegDate, 112) BETWEEN '" + from.ToHdateDateTime().ToHdateFormat() + "' and '" + to.ToHdateDateTime().ToHdateFormat() + "'");

            // 테이블2 - 결제 내역
            sb.AppendLine("SELECT I.*, H.*, C.LASTNAME, (select [dbo].[F_GETEMPNAME](EmpCode)) as EMPNAME FROM ACT_SYS_INTEGRATION_LOG_HA I");
            sb.AppendLine("JOIN ACT_SYS_INTEGRATION_LOG_H H ON H.SYSTEM_CODE = I.SYSTEM_CODE AND H.LOGID = I.LOGID");
            // The inner join on CUSTOMER drops payment log rows whose CUSTOMER_CODE has no
            // customer row.
            sb.AppendLine("JOIN CUSTOMER C ON C.CUSTOMER_CODE = I.CUSTOMER_CODE");
            sb.AppendLine("WHERE h.hide = 0 and convert(varchar, RegDate, 112) BETWEEN '" + from.ToHdateDateTime().ToHdateFormat() + "' and '" + to.ToHdateDateTime().ToHdateFormat() + "'");

            // The two SELECTs produce two result sets: invoice logs first, then payment logs.
            clsDBProcess.DBSelect(sb.ToString(), Ret, true);

            return Ret;
        }

        /// <summary>
        /// 감사로그 - 미정산 상품 (저장만하고 계산서까지 미발행된 상품)
        /// </summary>
        /// <param name="From">조회날짜</param>
        /// <param name="To">조회날짜(종료)</param>
        /// <param name="SubMenu">서브메뉴 조회</param>
        /// <param name="InvNo">계산서 번호 조회</param>
        public static DataTable REP_DeletedUnsettled(string From, string To, bool SubMenu = false, string InvNo = null)
        {
            var sb = new StringBuilder();
            #region 쿼리
            sb.AppendLine("SELECT A.REG_DATE,A.ID");
            // BUSI_TYPE 'E' shows "Take Out", and 'R' shows message 1137. Type 'C' on TAB_CODE
            // '1000' shows message 1136, and every other row shows the table NAME, which is NULL
            // when no TAB row matches.
            sb.AppendLine(string.Format(", CASE WHEN A.BUSI_TYPE = 'E' THEN 'Take Out' ELSE CASE WHEN A.BUSI_TYPE = 'R' THEN '{0}' WHEN A.TAB_CODE = '1000' AND A.BUSI_TYPE = 'C' THEN '{1}' ELSE B.NAME END END AS NAME", clsConfig.getmsg("1137"), clsConfig.getmsg("1136")));

            sb.AppendLine(", PERSON, NAME1 MENU, D.SizeName, D.QTY, SPRICE, MAMT, AMT, DC_AMT ");
            sb.AppendLine(", ROUND(TAX1+TAX2+TAX3+SURCHARGE_TAX+DEL_CHARGE_TAX, @round) AS TAX ");
            sb.AppendLine(", ROUND(TIP_AMT, @round) AS TIP_AMT, ROUND(SURCHARGE, @round) AS SURCHARGE");
            sb.AppendLine(", ROUND(DEL_CHARGE, @round) AS DEL_CHARGE, ");
            // TAMT is AMT minus DC_ALL plus tip, surcharge, taxes, delivery charge and table
            // charge. ISNULL makes a missing TABLE_CHARGE count as 0 instead of turning the whole
            // total NULL.
            sb.AppendLine("ROUND((AMT-DC_ALL+TIP_AMT+SURCHARGE+TAX+SURCHARGE_TAX+DEL_CHARGE+DEL_CHARGE_TAX+ISNULL(TABLE_CHARGE,0)), @round) AS TAMT, QtyFormat");
            sb.AppendLine("FROM DELETED_ORDER_H A");
            sb.AppendLine("LEFT OUTER JOIN TAB B");
            sb.AppendLine("ON A.TAB_CODE = B.TAB_CODE");
            sb.AppendLine("JOIN (");
            // Lines whose ITEM_CODE differs from ITEM_SUBMENU get a "  - " prefix on their name.
            sb.AppendLine("SELECT ID,SALEDATE, CHECK_NO, LNO, A.ITEM_CODE, (CASE WHEN A.ITEM_CODE = A.ITEM_SUBMENU THEN NAME1 ELSE '  - ' + NAME1 END) AS NAME1");
            // The unit price adds PRICE, SPRICE and MPRICE, and MAMT multiplies it by QTY; e.g.
            // QTY 2 with 5 + 1 + 0.5 gives SPRICE 6.5 and MAMT 13.
            sb.AppendLine(",A.QTY QTY, A.PRICE + SPRICE + A.MPRICE AS SPRICE, (A.QTY)*(A.PRICE + SPRICE + A.MPRICE) MAMT,BD.[NAME] SizeName,BF.FILED2 AS QtyFormat, SUM(TAX1) TAX1, SUM(TAX2) TAX2, SUM(TAX3) TAX3");
            sb.AppendLine("FROM DELETED_ORDER_D A LEFT OUTER JOIN ITEM B ON A.ITEM_SUBMENU = B.ITEM_CODE");
            sb.AppendLine("LEFT JOIN ITEM_SIZE MS ON MS.SizeCode=A.ItemSize");
            // BAS_D rows are matched by joining BASH_CODE and BASD_CODE into one string, which
            // yields the size name and the unit's quantity format.
            sb.AppendLine("LEFT JOIN BAS_D BD ON BD.BASH_CODE+CONVERT(varchar,BD.BASD_CODE)=MS.SizeCode");
            sb.AppendLine("LEFT JOIN BAS_D BF ON BF.BASH_CODE+CONVERT(varchar,BF.BASD_CODE)=B.UNIT");

            // Without SubMenu only lines with LNO = 0 are read. With it, all lines of the deleted
            // order pass this step.
            if (!SubMenu)
            {
                sb.AppendLine("WHERE LNO = 0");
            }
            sb.AppendLine("GROUP BY ID,SALEDATE, CHECK_NO, LNO, A.ITEM_CODE, NAME1, A.PRICE, SPRICE, A.MPRICE, A.ITEM_SUBMENU,BD.[NAME],BF.FILED2,A.QTY,SPRICE");
            // Groups whose summed quantity is zero are left out.
            sb.AppendLine("HAVING SUM(A.QTY) <> 0");
            sb.AppendLine(") D");
            sb.AppendLine("ON A.ID = D.ID AND A.SALEDATE = D.SALEDATE AND A.CHECK_NO = D.CHECK_NO");
            sb.AppendLine("WHERE A.SALEDATE BETWEEN @datefrom AND @dateto");
            // Same rule as the other reports: only strings longer than ten characters add the
            // minute-precision REG_DATE window.
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND A.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if(!string.IsNullOrEmpty(InvNo))
            {
                // InvNo is a prefix match; e.g. "A12" matches any CHECK_NO starting with A12.
                sb.AppendLine("AND A.CHECK_NO LIKE @invno + '%'");
            }
            sb.AppendLine("ORDER BY A.ID, A.SALEDATE, D.LNO, B.NAME, NAME1");

            #endregion 쿼리

            SqlCommand comm = new SqlCommand();
            comm.Parameters.AddWithValue("@datefrom", SqlDbType.VarChar).Value = ReportDateTime(From).ToString("yyyyMMdd");
            comm.Parameters.AddWithValue("@dateto", SqlDbType.VarChar).Value = ReportDateTime(To).ToString("yyyyMMdd");
            comm.Parameters.AddWithValue("@round", SqlDbType.Int).Value = Convert.ToInt32(clsConfig.codevals("FM101", 3));
            if (!string.IsNullOrEmpty(InvNo))
            {
                comm.Parameters.AddWithValue("@invno", InvNo);
            }
            comm.CommandText = sb.ToString();
            DataTable dtRet = new DataTable();
            clsDBProcess.DBSelect(comm, dtRet, true);

            return dtRet;
        }

        /// <summary>
        /// [정리] Modifier의 주문으로 인한 재고소진현황 보고서
        /// </summary>
        /// <param name="From">시작일</param>
        /// <param name="To">종료일</param>
        /// <param name="InvCategory">재고 카테고리</param>
        public static DataSet REP_ModifierInvUsage(string From, string To, string InvCategory = null)
        {
            DataSet ds = new DataSet();
            StringBuilder strSQL = new StringBuilder();

            // The first result set lists the inventory categories that have IVTYPE 'M' rows
            // passing the same date, time and category filters as the detail query.
            strSQL.AppendLine("SELECT IC.CATEGORY_CODE InvCategoryCode,IC.CATEGORY_NAME InvCategoryName");
            strSQL.AppendLine("FROM IV_SALE IV");
            // SH_LINK is HDATE followed by HNO. The header matches on the concatenation, while
            // sale detail and modifier rows match on its first eight characters and the next four.
            strSQL.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE+SH.HNO=IV.SH_LINK");
            strSQL.AppendLine("INNER JOIN SALE_D SD ON SD.HDATE=SUBSTRING(IV.SH_LINK, 1, 8) AND SD.HNO=SUBSTRING(IV.SH_LINK,9,4) AND SD.SNO=IV.SNO AND SD.LNO=IV.LNO");
            strSQL.AppendLine("INNER JOIN SALE_M SM ON SM.HDATE=SUBSTRING(IV.SH_LINK, 1, 8) AND SM.HNO=SUBSTRING(IV.SH_LINK,9,4) AND SM.SNO=IV.SNO AND SM.LNO=IV.LNO AND SM.TNO=IV.TNO");
            strSQL.AppendLine("INNER JOIN ITEM INV ON INV.ITEM_CODE=IV.ITEM_CODE");
            strSQL.AppendLine("INNER JOIN ITEM_CATEGORY IC ON IC.CATEGORY_CODE=INV.CATEGORY_CODE");

            // The day bounds are embedded as yyyyMMdd literals, and IVTYPE must be 'M'.
            strSQL.AppendLine(string.Format("WHERE IV.ITEM_CODE!='999999' AND SD.HDATE BETWEEN '{0}' AND '{1}' AND IV.IVTYPE='M'", ReportDateTime(From).ToString("yyyyMMdd"), ReportDateTime(To).ToString("yyyyMMdd")));
            if (From.Length > 10 && To.Length > 10)
            {
                strSQL.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(InvCategory))
            {
                strSQL.AppendLine(string.Format("AND IC.CATEGORY_CODE='{0}'", InvCategory.Replace("'", "''")));
            }

            strSQL.AppendLine("GROUP BY IC.CATEGORY_CODE,IC.CATEGORY_NAME");
            strSQL.AppendLine("");

            strSQL.AppendLine("SELECT CONVERT(DATETIME,SD.HDATE) HDATE,SUBSTRING(SH.CHECK_LINK, 1, 8) + '-' + SUBSTRING(SH.CHECK_LINK, 9, 5) AS RECEIPT_NUMBER,");
            strSQL.AppendLine("I.ITEM_CODE ItemCode,I.NAME1 + ' - ' + AD.NAME + ' ' + M.NAME ItemName,IC.CATEGORY_CODE InvCategoryCode,IC.CATEGORY_NAME InvCategoryName,IV.ITEM_CODE InvCode,INV.NAME1 InvItem,SUM(SD.QTY) ItemQty,ISNULL(ABS(SUM(IV.QTY)),0) InvQty,SD.SPRICE,");
            // The cost is a unit price times a conversion factor times the quantity sold. With a
            // purchase price it is PRICE / PACKSIZE; e.g. 12 / 6 with IVCONVERT 0.5 and 4 sold
            // gives 2 * 2 = 4. Otherwise INV.COST is used as the unit price.
            strSQL.AppendLine("CASE WHEN PD.PRICE IS NOT NULL THEN (PD.PRICE / PD.PACKSIZE) * (CASE WHEN IA.IVCONVERT IS NULL THEN E.IVCONVERT*SUM(SD.QTY) ELSE IA.IVCONVERT*SUM(SD.QTY) END) ");
            strSQL.AppendLine("ELSE INV.COST * (CASE WHEN IA.IVCONVERT IS NULL THEN E.IVCONVERT*SUM(SD.QTY) ELSE IA.IVCONVERT*SUM(SD.QTY) END) END Cost");
            strSQL.AppendLine("INTO #Result FROM IV_SALE IV");
            strSQL.AppendLine("INNER JOIN SALE_H SH ON SH.HDATE+SH.HNO=IV.SH_LINK");
            strSQL.AppendLine("INNER JOIN SALE_D SD ON SD.HDATE=SUBSTRING(IV.SH_LINK, 1, 8) AND SD.HNO=SUBSTRING(IV.SH_LINK,9,4) AND SD.SNO=IV.SNO AND SD.LNO=IV.LNO");
            strSQL.AppendLine("INNER JOIN SALE_M SM ON SM.HDATE=SUBSTRING(IV.SH_LINK, 1, 8) AND SM.HNO=SUBSTRING(IV.SH_LINK,9,4) AND SM.SNO=IV.SNO AND SM.LNO=IV.LNO AND SM.TNO=IV.TNO");
            // Picks this inventory item's HTYPE '23' SAD row with the greatest HDATE+HNO string.
            // When there is none, the PD columns are NULL and the cost falls back to INV.COST.
            strSQL.AppendLine("LEFT JOIN SAD PD ON PD.ITEM_CODE=IV.ITEM_CODE AND PD.HTYPE='23' AND PD.HDATE+PD.HNO=(SELECT MAX(HDATE+HNO) FROM SAD WHERE ITEM_CODE=IV.ITEM_CODE AND HTYPE='23')");
            strSQL.AppendLine("INNER JOIN ITEM I ON I.ITEM_CODE=SD.ITEM_SUBMENU");
            strSQL.AppendLine("INNER JOIN ITEM INV ON INV.ITEM_CODE=IV.ITEM_CODE");
            strSQL.AppendLine("INNER JOIN ITEM_CATEGORY IC ON IC.CATEGORY_CODE=INV.CATEGORY_CODE");
            // An item-specific IA.IVCONVERT overrides the modifier's E.IVCONVERT. Because E is an
            // inner join, rows without a MODIFIER_ENTITY_ADDITIONAL record are excluded.
            strSQL.AppendLine("LEFT JOIN ITEM_MODIFIER_ADDITIONAL IA ON IA.ITEM_CODE=IV.ITEM_CODE AND IA.MODIFIER_HCODE=SM.MODIFIER_HCODE AND IA.MODIFIER_ECODE=SM.MODIFIER_ECODE AND IA.ADDITIONAL_CODE=SM.ADDITIONAL_CODE");
            strSQL.AppendLine("INNER JOIN MODIFIER_ENTITY_ADDITIONAL E ON E.MODIFIER_HCODE=SM.MODIFIER_HCODE AND E.MODIFIER_ECODE=SM.MODIFIER_ECODE AND E.ADDITIONAL_CODE=SM.ADDITIONAL_CODE");
            strSQL.AppendLine("INNER JOIN MODIFIER_ENTITY M ON M.MODIFIER_ECODE=SM.MODIFIER_ECODE");
            // The additional option's display name is matched the same way, by joining BASH_CODE
            // and BASD_CODE as text.
            strSQL.AppendLine("INNER JOIN BAS_D AD ON AD.BASH_CODE+CONVERT(varchar,AD.BASD_CODE)=SM.ADDITIONAL_CODE");
            strSQL.AppendLine(string.Format("WHERE IV.ITEM_CODE!='999999' AND SD.HDATE BETWEEN '{0}' AND '{1}' AND IV.IVTYPE='M'", ReportDateTime(From).ToString("yyyyMMdd"), ReportDateTime(To).ToString("yyyyMMdd")));
            if (From.Length > 10 && To.Length > 10)
            {
                strSQL.AppendLine("AND SD.REG_DATE BETWEEN CONVERT(DATETIME,'" + ReportDateTime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + ReportDateTime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(InvCategory))
            {
                strSQL.AppendLine(string.Format("AND IC.CATEGORY_CODE='{0}'", InvCategory.Replace("'", "''")));
            }
            strSQL.AppendLine("GROUP BY SD.HDATE,SH.CHECK_LINK,I.ITEM_CODE,I.NAME1,IC.CATEGORY_CODE,IC.CATEGORY_NAME,IV.ITEM_CODE,INV.NAME1,SD.SPRICE,");
            strSQL.AppendLine("PD.PRICE, PD.PACKSIZE,INV.COST,IA.IVCONVERT,E.IVCONVERT,AD.NAME,M.NAME");
            strSQL.AppendLine("");
            // Grouping on every selected column collapses duplicate #Result rows, the same as
            // DISTINCT. This is the batch's second result set.
            strSQL.AppendLine("SELECT HDATE,RECEIPT_NUMBER,ItemCode,ItemName,InvCategoryCode,InvCategoryName,InvCode,InvItem,ItemQty,InvQty,SPRICE,Cost");
            strSQL.AppendLine("FROM #Result");
            strSQL.AppendLine("GROUP BY HDATE,RECEIPT_NUMBER,ItemCode,ItemName,InvCategoryCode,InvCategoryName,InvCode,InvItem,ItemQty,InvQty,SPRICE,Cost");

            clsDBProcess.DBSelect(strSQL.ToString(), ds, true);
            return ds;
        }

        /// <summary>
        /// 계산서에서 결제취소 내역 제외시키기
        /// </summary>
        public static string ExcludeCancelledPayment(string dateIn, string dateOut, string FilterCol = null)
        {
            // An empty or null FilterCol defaults to REG_DATE.
            if (string.IsNullOrEmpty(FilterCol))
            {
                FilterCol = "REG_DATE";
            }

            StringBuilder sb = new StringBuilder();
            // Each cancelled payment is keyed as text by HDATE, HNO and CANCEL_SNO.
            sb.AppendLine("SELECT HDATE + HNO + CONVERT(VARCHAR, CANCEL_SNO) AS Reciept");
            sb.AppendLine("INTO #ExList FROM SALE_AC");
            // dateIn and dateOut are inserted verbatim, so the caller must pass complete SQL
            // expressions such as quoted literals. Only the column name is bracketed.
            sb.AppendLine(string.Format("WHERE {0} BETWEEN {1} and {2}", QuoteColumnName(FilterCol), dateIn, dateOut));
            // The text is returned, not run. #ExList is a session temp table, so a query that
            // reads it must run after this text on the same connection.
            return sb.ToString();
        }

        private static string QuoteColumnName(string name)
        {
            // Each dot-separated part is bracketed on its own; e.g. "CE.REG_DATE" becomes
            // "[CE].[REG_DATE]".
            string[] parts = name.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                // Existing outer brackets are stripped before wrapping, and any ] left inside is
                // doubled; e.g. "[NAME]" stays "[NAME]" and "a]b" becomes "[a]]b]".
                parts[i] = "[" + parts[i].Trim().TrimStart('[').TrimEnd(']').Replace("]", "]]") + "]";
            }
            return string.Join(".", parts);
        }

        public static DataTable F_REP_OTHER_CUSTEVALUATION(string From, string To, string question = null, string Field = "NAME")
        {
            StringBuilder strSQL = new StringBuilder();

            strSQL.AppendLine("SELECT CE.REG_DATE,Answer,NAME,NAME2,C.LASTNAME FROM CUSTOMER_EVALUATION CE");
            strSQL.AppendLine("INNER JOIN QuestionsTbl Q ON Q.ID=CE.QuesID");
            // A NULL CUSTOMER_CODE is replaced by '10000000' for the customer join. With no match,
            // LASTNAME is NULL but the row is kept.
            strSQL.AppendLine("LEFT JOIN CUSTOMER C ON C.CUSTOMER_CODE=CASE WHEN CE.CUSTOMER_CODE IS NULL THEN '10000000' ELSE CE.CUSTOMER_CODE END");
            // Days are compared as yyyyMMdd text from clsUtil.str2datetime, not from
            // ReportDateTime.
            strSQL.AppendLine("WHERE CONVERT(varchar,CE.REG_DATE,112) BETWEEN '" + clsUtil.str2datetime(From).ToString("yyyyMMdd") + "' AND '" + clsUtil.str2datetime(To).ToString("yyyyMMdd") + "' ");
            if (From.Length > 10 && To.Length > 10)
            {
                strSQL.AppendLine("AND CE.REG_DATE BETWEEN CONVERT(DATETIME,'" + clsUtil.str2datetime(From).ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + clsUtil.str2datetime(To).ToString("yyyy-MM-dd HH:mm") + "')");
            }
            if (!string.IsNullOrEmpty(question))
            {
                // Field is bracketed, and question becomes a prefix match in a Unicode literal
                // with its quotes doubled; e.g. "NAME" and "Good" give [NAME] LIKE N'Good%'.
                strSQL.AppendLine(string.Format("AND {0} LIKE N'{1}%'", QuoteColumnName(Field), question.Replace("'", "''")));
            }
            DataTable dtRet = new DataTable();
            clsDBProcess.DBSelect(strSQL.ToString(), dtRet, true, true);

            return dtRet;
        }

        /// <summary>
        /// [kiosk] 재고현황 출력
        /// </summary>
        public static DataTable F_REP_INVENTORYCNT(string category_code = "" , string usechk = "")
        {
            StringBuilder strSQL = new StringBuilder();
            strSQL.AppendLine("SELECT I.ITEM_CODE AS ITEMCODE");
            strSQL.AppendLine("     , C.CATEGORY_NAME AS CATEGORYNAME");
            strSQL.AppendLine("     , I.BARCODE AS BARCODE");
            strSQL.AppendLine("     , I.NAME1 AS NAME");
            strSQL.AppendLine("     , I.SIZETEXT AS SIZE");
            // This and the next line together read CONVERT(DECIMAL(10,3), ISNULL(Q.QTY,0.00)), so
            // an item with no IV row shows 0 stock.
            strSQL.AppendLine("     , CONVERT(DECIMAL(10,3)");
            strSQL.AppendLine("     , ISNULL(Q.QTY,0.00)) AS IV");
            strSQL.AppendLine("     , U.NAME AS UNIT");
            strSQL.AppendLine("     , CONVERT(DECIMAL(10,3)");
            strSQL.AppendLine("     , ISNULL(I.SAFEIV,0.00)) AS SAFEIV");
            // SHORTIV is SAFEIV minus stock, floored at 0; e.g. safe level 10 with 3 on hand gives
            // 7, and with 12 on hand gives 0.
            strSQL.AppendLine("     , CASE WHEN CONVERT(DECIMAL(10, 3), ISNULL(I.SAFEIV, 0.00)) - CONVERT(DECIMAL(10, 3), ISNULL(Q.QTY, 0.00)) < 0 THEN 0 ELSE CONVERT(DECIMAL(10,3),ISNULL(I.SAFEIV,0.00))-CONVERT(DECIMAL(10,3),ISNULL(Q.QTY,0.00)) END AS SHORTIV");
            strSQL.AppendLine("     , V.LASTNAME AS VENDOR");
            strSQL.AppendLine("     , L.NAME AS LOCATION ");
            strSQL.AppendLine("  FROM ITEM AS I ");
            strSQL.AppendLine("  LEFT JOIN ITEM_CATEGORY AS C ");
            strSQL.AppendLine("    ON I.CATEGORY_CODE = C.CATEGORY_CODE");
            strSQL.AppendLine("  LEFT JOIN BAS_D AS U ");
            // Unit and location names come from BAS_D, matched by joining BASH_CODE with a
            // three-character BASD_CODE.
            strSQL.AppendLine("    ON I.UNIT = U.BASH_CODE + CONVERT(VARCHAR(3), U.BASD_CODE)");
            strSQL.AppendLine("  LEFT JOIN CUSTOMER AS V ");
            strSQL.AppendLine("    ON I.VENDOR = V.CUSTOMER_CODE  ");
            strSQL.AppendLine("  LEFT JOIN BAS_D AS L ");
            strSQL.AppendLine("    ON I.LOCATION = L.BASH_CODE + CONVERT(VARCHAR(3),L.BASD_CODE)");
            strSQL.AppendLine("  LEFT JOIN IV AS Q ");
            strSQL.AppendLine("    ON I.ITEM_CODE = Q.ITEM_CODE ");
            strSQL.AppendLine(" WHERE I.HIDE = 0 ");
            strSQL.AppendLine("   AND C.CATEGORY_TYPE = 'I' ");
            strSQL.AppendLine("   AND C.CATEGORY_CODE <> '9999'  ");
            string categoryCode = (category_code ?? "").Replace("'", "''");
            // When the code is empty, '' = '' holds and the category test is skipped, so items of
            // every category pass.
            strSQL.AppendLine(string.Format("   AND ('{0}' = '' OR I.CATEGORY_CODE = '{1}')", categoryCode, categoryCode));
            if(usechk != "")
            {
                // Only a non-empty usechk adds a USECHK filter, with its quotes doubled.
                strSQL.AppendLine(string.Format("   AND I.USECHK = '{0}'", (usechk ?? "").Replace("'", "''")));
            }
            strSQL.AppendLine(" ORDER BY C.CATEGORY_NAME,I.NAME1");
            DataTable dt = new DataTable();
            clsDBProcess.DBSelect(strSQL.ToString(), dt, true, true);
            return dt;
        }
    }
}
