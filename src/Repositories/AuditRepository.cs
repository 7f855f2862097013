/*
 * Builds and runs one SQL batch that reports how checks changed over a date range, by comparing
 * current header and detail rows with their logged versions in ORDER_H_LOG and ORDER_D_LOG. The
 * pay status picks the source tables. Paid checks come from SALE_H and SALE_D and reach their log
 * rows through parts of CHECK_LINK; open checks come from ORDER_H and ORDER_D and match on date
 * and check number. Each change label comes from a SQL CASE in which the first differing field
 * wins, using message text fetched through clsConfig.getmsg while the string is built. A later
 * statement reads a temporary table made by an earlier one, so the statements must stay in this
 * order and run as one batch, and the four result sets are named by position.
 */
using ZENMETOR.Util;
using Models.CSharp;
using Models.Enum;
using System.Data;
using System.Text;

namespace POPsAPI.Repositories
{
    /// <summary>
    /// Holds the audit query as a static method, so it needs no instance state.
    /// </summary>
    public class AuditRepository : BaseRepository
    {
        /// <summary>
        /// Returns a DataSet with the tables CurrentHeader, PrevHeader, CurrentDetails and
        /// PrevDetails for checks whose sale date falls between From and To. When both strings are
        /// longer than 10 characters, rows must also fall inside the minute-precision window.
        /// </summary>
        public static DataSet REP_ORDER_DETAILS(string From, string To, PayStatusEnum payStatus)
        {
            // Paid selects SALE_H, SALE_D, HDATE and HNO. Every other value selects ORDER_H,
            // ORDER_D, SALEDATE and CHECK_NO. The SELECTs alias these columns back to SALEDATE and
            // CHECK_NO, so both modes return the same column names.
            string H = payStatus == PayStatusEnum.Paid ? "SALE_H" : "ORDER_H";
            string D = payStatus == PayStatusEnum.Paid ? "SALE_D" : "ORDER_D";
            string SALEDATE = payStatus == PayStatusEnum.Paid ? "HDATE" : "SALEDATE";
            string CHECK_NO = payStatus == PayStatusEnum.Paid ? "HNO" : "CHECK_NO";
            // A paid check's DC_AMT is its whole discount, so its header compares the whole discount
            // (DC_ALL) with the log's; open checks compare DC_AMT on both sides.
            string DC = payStatus == PayStatusEnum.Paid ? "DC_ALL" : "DC_AMT";

            // Templates whose {0} takes a table alias with its dot. For "OH." the paid form
            // becomes SUBSTRING(OH.CHECK_LINK,0,9). In SQL Server a start of 0 counts one position
            // before the string, so this returns the first eight characters, and
            // SUBSTRING(...,9,5) returns characters 9 to 13.
            var receiptNumber = payStatus == PayStatusEnum.Paid
                ? "SUBSTRING({0}CHECK_LINK,0,9)" : "{0}SALEDATE";

            // Together with receiptNumber, this forms both the shown RECEIPT_NUMBER (date part,
            // '-', number part) and the key used to find a check's rows in the log tables and in
            // #DateRanges.
            var receiptNo = payStatus == PayStatusEnum.Paid
                ? "SUBSTRING({0}CHECK_LINK,9,5)" : "{0}CHECK_NO";

            StringBuilder sb = new StringBuilder();
            // First statement (CurrentHeader): each current header next to its latest header log
            // version.
            sb.AppendLine($"SELECT OH.TAB_CODE,OH.{SALEDATE} SALEDATE,OH.{CHECK_NO} CHECK_NO,dbo.F_GETEMPNAME(OH.REG_EMPCODE) LastEdit,");
            sb.AppendLine($"{string.Format(receiptNumber, "OH.")} + '-' + {string.Format(receiptNo, "OH.")} AS RECEIPT_NUMBER,OH.AMT,OH.PERSON,");
            sb.AppendLine("CASE WHEN OH.TAB_CODE='1000' THEN ");
            // The message text is embedded as an N'' Unicode literal when the string is built. A
            // tab code of '1000' with any BUSI_TYPE other than T, E, C or R gives a NULL
            // TableName.
            sb.AppendLine($"CASE WHEN OH.BUSI_TYPE='T' THEN N'{clsConfig.getmsg(5452)}' WHEN OH.BUSI_TYPE='E' THEN N'{clsConfig.getmsg(5451)}' WHEN OH.BUSI_TYPE='C' THEN N'{clsConfig.getmsg(1136)}' ");
            sb.AppendLine($"WHEN OH.BUSI_TYPE='R' THEN N'{clsConfig.getmsg(1137)}' END ");
            sb.AppendLine("ELSE T.[NAME] END AS TableName,");
            // Only the first differing field is reported, in this order: table, paid flag, pay
            // card, service provider, server, discount. If no log row joined, every comparison is
            // unknown and Status is NULL.
            sb.AppendLine($"CASE WHEN OH.TAB_CODE<>OL.TAB_CODE THEN N'{clsConfig.getmsg(6615)} ' + TN.[NAME] + N' {clsConfig.getmsg(6622)} ' + T.[NAME]");
            sb.AppendLine($"WHEN OH.PAID<>OL.PAID THEN N'{clsConfig.getmsg(6887)} ' + CASE WHEN OH.PAID=1 THEN N'{clsConfig.getmsg(1972)}' ELSE N'{clsConfig.getmsg(1973)}' END");
            sb.AppendLine($"WHEN OH.PAYCARD<>OL.PAYCARD THEN N'{clsConfig.getmsg(6888)} ' + CASE WHEN OH.PAYCARD=1 THEN N'{clsConfig.getmsg(1460)}' WHEN OH.PAYCARD=2 THEN N'{clsConfig.getmsg(5784)}' END");
            sb.AppendLine($"WHEN OH.SPROVIDER_CODE<>OL.SPROVIDER_CODE THEN N'{clsConfig.getmsg(6889)} ' + OP.NAME + ' {clsConfig.getmsg("6622")} ' + SP.NAME");
            sb.AppendLine($"WHEN OH.SERVER_EMPCODE<>OL.SERVER_EMPCODE THEN N'{clsConfig.getmsg(6892)} ' + dbo.F_GETEMPNAME(OH.SERVER_EMPCODE) + ' {clsConfig.getmsg("6622")} ' + dbo.F_GETEMPNAME(OL.SERVER_EMPCODE)");
            sb.AppendLine($"WHEN OH.{DC}<>OL.{DC} THEN N'{clsConfig.getmsg(6627)}' END AS [Status]");

            sb.AppendLine($"FROM {H} OH");
            sb.AppendLine("LEFT JOIN TAB T ON T.TAB_CODE=OH.TAB_CODE");
            // The header is tied to its log through the receipt key, so a paid check is found by
            // the CHECK_LINK parts rather than by HDATE and HNO.
            sb.AppendLine($"LEFT JOIN ORDER_H_LOG OL ON OL.SALEDATE={string.Format(receiptNumber, "OH.")} AND OL.CHECK_NO={string.Format(receiptNo, "OH.")}");
            sb.AppendLine("LEFT JOIN TAB TN ON TN.TAB_CODE=OL.TAB_CODE");
            sb.AppendLine("LEFT JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=OH.SPROVIDER_CODE");
            sb.AppendLine("LEFT JOIN SERVICE_PROVIDER OP ON OP.SPROVIDER_CODE=OL.SPROVIDER_CODE");

            // The day range is compared as yyyyMMdd text against the date column.
            sb.AppendLine($"WHERE OH.{SALEDATE} BETWEEN '{From.ToHdateDateTime().ToString("yyyyMMdd")}' AND '{To.ToHdateDateTime().ToString("yyyyMMdd")}'");
            // The time window is added only when both bounds are longer than 10 characters. A
            // shorter value on either side leaves only the day range.
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND OH.FIRST_DATE BETWEEN CONVERT(DATETIME,'" + From.ToHdateDateTime().ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'"+ To.ToHdateDateTime().ToString("yyyy-MM-dd HH:mm") +"')");
            }
            // The list covers every column used in SELECT and CASE. The paid form adds
            // OH.CHECK_LINK because the receipt expressions read it, and any new output column
            // must be added here too.
            sb.AppendLine($"GROUP BY OH.{SALEDATE},OH.{CHECK_NO},OH.AMT,OH.PERSON,OH.TAB_CODE,OH.BUSI_TYPE,T.[NAME],TN.[NAME],OH.SPROVIDER_CODE,OL.SPROVIDER_CODE,OP.NAME,SP.NAME,");
            sb.AppendLine($"OL.TAB_CODE,OL.ChangeID,OH.PAID,OH.PAYCARD,OL.PAID,OL.PAYCARD,OH.REG_EMPCODE,OH.SERVER_EMPCODE,OL.SERVER_EMPCODE,OH.{DC},OL.{DC}" + (payStatus == PayStatusEnum.Paid ? ",OH.CHECK_LINK" : ""));
            // Keeps only the log row with the highest ChangeID for the check. A check with no log
            // row has NULL on both sides, which SQL does not treat as equal, so that check is left
            // out.
            sb.AppendLine($"HAVING OL.ChangeID=(SELECT MAX(ChangeID) FROM ORDER_H_LOG WHERE SALEDATE={string.Format(receiptNumber, "OH.")} AND CHECK_NO={string.Format(receiptNo, "OH.")})");
            sb.AppendLine();

            // Second statement (PrevHeader): each header log version next to the log row for the
            // same check whose ChangeID is one lower. It always reads ORDER_H_LOG, whatever the
            // pay status, and it also reports amount changes.
            sb.AppendLine("SELECT OH.REG_DATE,OH.SALEDATE,OH.CHECK_NO,dbo.F_GETEMPNAME(OH.REG_EMPCODE) LastEdit,");
            sb.AppendLine("OH.SALEDATE + '-' + OH.CHECK_NO AS RECEIPT_NUMBER,OH.AMT,OH.PERSON,");
            sb.AppendLine("CASE WHEN OH.TAB_CODE='1000' THEN ");
            sb.AppendLine($"CASE WHEN OH.BUSI_TYPE='T' THEN N'{clsConfig.getmsg(5452)}' WHEN OH.BUSI_TYPE='E' THEN N'{clsConfig.getmsg(5451)}' WHEN OH.BUSI_TYPE='C' THEN N'{clsConfig.getmsg(1136)}' ");
            sb.AppendLine($"WHEN OH.BUSI_TYPE='R' THEN N'{clsConfig.getmsg(1137)}' END ");
            sb.AppendLine("ELSE T.[NAME] END AS TableName,");
            sb.AppendLine($"CASE WHEN OH.TAB_CODE<>OL.TAB_CODE THEN N'{clsConfig.getmsg(6615)} ' + TN.[NAME]");
            sb.AppendLine($"WHEN OH.AMT<>OL.AMT THEN N'{clsConfig.getmsg(6616)}'");
            sb.AppendLine($"WHEN OH.PAID<>OL.PAID THEN N'{clsConfig.getmsg(6887)} ' + CASE WHEN OH.PAID=1 THEN N'{clsConfig.getmsg(1972)}' ELSE N'{clsConfig.getmsg(1973)}' END");
            sb.AppendLine($"WHEN OH.PAYCARD<>OL.PAYCARD THEN N'{clsConfig.getmsg(6888)} ' + CASE WHEN OH.PAYCARD=1 THEN N'{clsConfig.getmsg(1460)}' WHEN OH.PAYCARD=2 THEN N'{clsConfig.getmsg(5784)}' END");
            sb.AppendLine($"WHEN OH.SPROVIDER_CODE<>OL.SPROVIDER_CODE THEN N'{clsConfig.getmsg(6889)} ' + OP.NAME + ' {clsConfig.getmsg(6622)} ' + SP.NAME");
            sb.AppendLine($"WHEN OH.SERVER_EMPCODE<>OL.SERVER_EMPCODE THEN N'{clsConfig.getmsg(6892)} ' + dbo.F_GETEMPNAME(OH.SERVER_EMPCODE) + ' {clsConfig.getmsg(6622)} ' + dbo.F_GETEMPNAME(OL.SERVER_EMPCODE)");
            sb.AppendLine($"WHEN OH.DC_AMT<>OL.DC_AMT THEN N'{clsConfig.getmsg(6627)}' END AS [Status]");
            sb.AppendLine("FROM ORDER_H_LOG OH");
            sb.AppendLine("LEFT JOIN TAB T ON T.TAB_CODE=OH.TAB_CODE");
            // The first version of a check has no row with ChangeID-1, so its OL columns are NULL
            // and its Status is NULL.
            sb.AppendLine("LEFT JOIN ORDER_H_LOG OL ON OL.SALEDATE=OH.SALEDATE AND OL.CHECK_NO=OH.CHECK_NO AND OL.ChangeID=OH.ChangeID-1");
            sb.AppendLine("LEFT JOIN TAB TN ON TN.TAB_CODE=OL.TAB_CODE");
            sb.AppendLine("LEFT JOIN TAB TL ON TL.TAB_CODE=OH.TAB_OLD");
            sb.AppendLine("LEFT JOIN SERVICE_PROVIDER SP ON SP.SPROVIDER_CODE=OH.SPROVIDER_CODE");
            sb.AppendLine("LEFT JOIN SERVICE_PROVIDER OP ON OP.SPROVIDER_CODE=OL.SPROVIDER_CODE");

            sb.AppendLine($"WHERE OH.SALEDATE BETWEEN '{From.ToHdateDateTime().ToString("yyyyMMdd")}' AND '{To.ToHdateDateTime().ToString("yyyyMMdd")}'");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND OH.REG_DATE BETWEEN CONVERT(DATETIME,'" + From.ToHdateDateTime().ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + To.ToHdateDateTime().ToString("yyyy-MM-dd HH:mm") + "')");
            }
            // Newest change first.
            sb.AppendLine("ORDER BY OH.ChangeID DESC");

            sb.AppendLine();
            // Third statement: records each check's earliest and latest detail REG_DATE under the
            // same filters. SELECT INTO returns no result set, so the DataSet still holds four
            // tables.
            sb.AppendLine($"SELECT {SALEDATE} SALEDATE,{CHECK_NO} CHECK_NO,MAX(REG_DATE) LastDate,MIN(REG_DATE) FirstDate");
            sb.AppendLine($"INTO #DateRanges FROM {D}");
            sb.AppendLine($"WHERE {SALEDATE} BETWEEN '{From.ToHdateDateTime().ToString("yyyyMMdd")}' AND '{To.ToHdateDateTime().ToString("yyyyMMdd")}'");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND REG_DATE BETWEEN CONVERT(DATETIME,'" + From.ToHdateDateTime().ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + To.ToHdateDateTime().ToString("yyyy-MM-dd HH:mm") + "')");
            }
            sb.AppendLine($"GROUP BY {SALEDATE},{CHECK_NO}");

            sb.AppendLine();
            // Fourth statement (CurrentDetails): each current detail line next to the log line
            // with the same check key, SNO and LNO, with a label for what changed.
            sb.AppendLine($"SELECT H.TAB_CODE,OD.{SALEDATE} SALEDATE,OD.{CHECK_NO} CHECK_NO,OD.SNO,OD.LNO,P.[NAME] POS_ID,OD.ORDER_TYPE,OD.ITEM_CODE,OD.ITEM_SUBMENU,OD.QTY,");
            // MPRICE is selected and grouped only for Unpaid. The MPRICE and CANCEL_SNO
            // comparisons below also test Unpaid explicitly, so a value that is neither Paid nor
            // Unpaid adds none of them.
            sb.AppendLine("OD.PRICE,OD.SPRICE,OD.DC_AMT,OD.DC_BAS,OD.DC_Auth,OD.OLD_LINK,OD.BUSI_TYPE,OD.REG_EMPCODE," + (payStatus == PayStatusEnum.Unpaid ? "OD.MPRICE," : ""));
            sb.AppendLine("OD.REG_DATE,OD.SEAT_NO,OD.ItemSize,OD.SizePrice,OD.IsEntertainer,OD.SALEMAN,dbo.F_GETEMPNAME(OD.REG_EMPCODE) EmpName,I.NAME1 ItemName,B.[NAME] MenuSize,");
            // A line registered after the check's first line and no later than its last line takes
            // this branch. The first line, or a check with no #DateRanges row, takes the ELSE
            // branch below, which repeats the same tests, so edits must be made in both branches.
            sb.AppendLine("CASE WHEN R.LastDate>=OD.REG_DATE AND OD.REG_DATE>R.FirstDate THEN ");
            // L.ITEM_SUBMENU is NULL when no log line matched.
            sb.AppendLine("CASE WHEN L.ITEM_SUBMENU IS NULL THEN ");
            // SUBSTRING(x,0,5) returns the first four characters and is NULL only when OLD_LINK is
            // NULL, so any non-null OLD_LINK passes, including an empty one.
            sb.AppendLine($"CASE WHEN SUBSTRING(L.OLD_LINK,0,5) IS NOT NULL THEN N'{clsConfig.getmsg(6617)} ' + OL.[NAME] ELSE");
            sb.AppendLine($"CASE WHEN SUBSTRING(OD.OLD_LINK,0,5) IS NOT NULL THEN N'{clsConfig.getmsg(6617)} ' + NL.[NAME] ELSE ");
            // A quantity of zero matches neither WHEN, so Status is NULL.
            sb.AppendLine($"CASE WHEN OD.QTY<0 THEN N'{clsConfig.getmsg(1736)}' WHEN OD.QTY>0 THEN N'{clsConfig.getmsg(6618)}' END END END");
            sb.AppendLine("ELSE");
            // The item-swap test applies only when both line numbers are positive. When it fails,
            // the later WHEN branches are tried.
            sb.AppendLine($"CASE WHEN OD.LNO>0 AND L.LNO> 0 AND OD.ITEM_SUBMENU<>L.ITEM_SUBMENU THEN N'{clsConfig.getmsg(6621)} ' + OI.NAME1 + N' To ' + NI.NAME1");
            sb.AppendLine($"WHEN OD.QTY<>L.QTY THEN N'{clsConfig.getmsg(6623)}'");
            sb.AppendLine($"WHEN OD.PRICE<>L.PRICE THEN N'{clsConfig.getmsg(6624)}'");
            // Paid checks test SPRICE against the log's PRICE. Open checks test it against the
            // log's SPRICE and also compare MPRICE.
            if (payStatus == PayStatusEnum.Paid)
            {
                sb.AppendLine($"WHEN OD.SPRICE<>L.PRICE THEN N'{clsConfig.getmsg(6624)}'");
            }
            if (payStatus == PayStatusEnum.Unpaid)
            {
                sb.AppendLine($"WHEN OD.SPRICE<>L.SPRICE THEN N'{clsConfig.getmsg(6621)}'");
            }
            if (payStatus == PayStatusEnum.Unpaid)
            {
                sb.AppendLine($"WHEN OD.MPRICE<>L.MPRICE THEN N'{clsConfig.getmsg(6626)}'");
            }
            sb.AppendLine($"WHEN OD.DC_AMT<>L.DC_AMT THEN N'{clsConfig.getmsg(6627)}'");
            sb.AppendLine($"WHEN OD.DC_BAS<>L.DC_BAS THEN N'{clsConfig.getmsg(6627)}'");
            sb.AppendLine($"WHEN OD.BUSI_TYPE<>L.BUSI_TYPE THEN N'{clsConfig.getmsg(6628)}'");
            if (payStatus == PayStatusEnum.Unpaid)
            {
                sb.AppendLine($"WHEN OD.CANCEL_SNO<>L.CANCEL_SNO THEN N'{clsConfig.getmsg(6629)}'");
            }
            sb.AppendLine($"WHEN OD.ItemSize<>L.ItemSize THEN N'{clsConfig.getmsg(6630)}'");
            // These move tests run only after every field comparison above has matched.
            sb.AppendLine($"WHEN SUBSTRING(L.OLD_LINK,0,5) IS NOT NULL THEN N'{clsConfig.getmsg(6617)} ' + OL.[NAME]");
            sb.AppendLine($"WHEN SUBSTRING(OD.OLD_LINK,0,5) IS NOT NULL THEN N'{clsConfig.getmsg(6617)} ' + NL.[NAME] END END");
            sb.AppendLine("ELSE CASE WHEN L.ITEM_SUBMENU IS NULL THEN");
            sb.AppendLine($"CASE WHEN SUBSTRING(L.OLD_LINK,0,5) IS NOT NULL THEN N'{clsConfig.getmsg(6617)} ' + OL.[NAME] ELSE");
            sb.AppendLine($"CASE WHEN SUBSTRING(OD.OLD_LINK,0,5) IS NOT NULL THEN N'{clsConfig.getmsg(6617)} ' + NL.[NAME] ELSE ");
            sb.AppendLine($"CASE WHEN OD.QTY<0 THEN N'{clsConfig.getmsg(1736)}' WHEN OD.QTY>0 THEN N'{clsConfig.getmsg(6618)}' END END END ");
            sb.AppendLine("ELSE ");
            sb.AppendLine($"CASE WHEN OD.LNO>0 AND L.LNO> 0 AND OD.ITEM_SUBMENU<>L.ITEM_SUBMENU THEN N'{clsConfig.getmsg(6621)} ' + OI.NAME1 + N' To ' + NI.NAME1");
            sb.AppendLine($"WHEN OD.QTY<>L.QTY THEN N'{clsConfig.getmsg(6623)}'");
            sb.AppendLine($"WHEN OD.PRICE<>L.PRICE THEN N'{clsConfig.getmsg(6624)}'");
            if (payStatus == PayStatusEnum.Paid)
            {
                sb.AppendLine($"WHEN OD.SPRICE<>L.PRICE THEN N'{clsConfig.getmsg(6624)}'");
            }
            if (payStatus == PayStatusEnum.Unpaid)
            {
                sb.AppendLine($"WHEN OD.SPRICE<>L.SPRICE THEN N'{clsConfig.getmsg(6621)}'");
            }
            if (payStatus == PayStatusEnum.Unpaid)
            {
                sb.AppendLine($"WHEN OD.MPRICE<>L.MPRICE THEN N'{clsConfig.getmsg(6626)}'");
            }
            sb.AppendLine($"WHEN OD.DC_AMT<>L.DC_AMT THEN N'{clsConfig.getmsg(6627)}'");
            sb.AppendLine($"WHEN OD.DC_BAS<>L.DC_BAS THEN N'{clsConfig.getmsg(6627)}'");
            sb.AppendLine($"WHEN OD.BUSI_TYPE<>L.BUSI_TYPE THEN N'{clsConfig.getmsg(6628)}'");
            if (payStatus == PayStatusEnum.Unpaid)
            {
                sb.AppendLine($"WHEN OD.CANCEL_SNO<>L.CANCEL_SNO THEN N'{clsConfig.getmsg(6629)}'");
            }
            sb.AppendLine($"WHEN OD.ItemSize<>L.ItemSize THEN N'{clsConfig.getmsg(6630)}'");
            sb.AppendLine($"WHEN SUBSTRING(L.OLD_LINK,0,5) IS NOT NULL THEN N'{clsConfig.getmsg(6617)} ' + OL.[NAME]");
            sb.AppendLine($"WHEN SUBSTRING(OD.OLD_LINK,0,5) IS NOT NULL THEN N'{clsConfig.getmsg(6617)} ' + NL.[NAME] END");
            sb.AppendLine("END END AS [Status]");
            // H supplies TAB_CODE and CHECK_LINK for the receipt key. Without H, the log and
            // #DateRanges joins find nothing.
            sb.AppendLine($"FROM {D} OD");
            sb.AppendLine($"LEFT JOIN {H} H ON H.{SALEDATE}=OD.{SALEDATE} AND H.{CHECK_NO}=OD.{CHECK_NO}");
            sb.AppendLine("LEFT JOIN ITEM I ON I.ITEM_CODE=OD.ITEM_SUBMENU");
            // The size name is found by joining BASH_CODE with BASD_CODE as text. For example, 'A'
            // and 3 match an ItemSize of 'A3'.
            sb.AppendLine("LEFT JOIN BAS_D B ON B.BASH_CODE+CONVERT(varchar,B.BASD_CODE)=OD.ItemSize");
            sb.AppendLine($"LEFT JOIN ORDER_D_LOG L ON {string.Format(receiptNumber, "H.")}=L.SALEDATE AND {string.Format(receiptNo, "H.")}=L.CHECK_NO AND OD.SNO=L.SNO AND OD.LNO=L.LNO");
            // #DateRanges must already exist from the third statement, which works because the
            // whole batch runs as one string.
            sb.AppendLine($"LEFT JOIN #DateRanges R ON R.SALEDATE={string.Format(receiptNumber, "H.")} AND R.CHECK_NO={string.Format(receiptNo, "H.")}");
            // NL and OL resolve the first four characters of each side's OLD_LINK to a table name
            // for the move labels.
            sb.AppendLine("LEFT JOIN TAB NL ON NL.TAB_CODE=SUBSTRING(OD.OLD_LINK,0,5)");
            sb.AppendLine("LEFT JOIN TAB OL ON OL.TAB_CODE=SUBSTRING(L.OLD_LINK,0,5)");
            sb.AppendLine("LEFT JOIN POS P ON P.POS_ID=OD.POS_ID");
            sb.AppendLine("LEFT JOIN ITEM NI ON NI.ITEM_CODE=OD.ITEM_SUBMENU");
            sb.AppendLine("LEFT JOIN ITEM OI ON OI.ITEM_CODE=L.ITEM_SUBMENU");

            sb.AppendLine($"WHERE OD.{SALEDATE} BETWEEN '{From.ToHdateDateTime().ToString("yyyyMMdd")}' AND '{To.ToHdateDateTime().ToString("yyyyMMdd")}'");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND OD.REG_DATE BETWEEN CONVERT(DATETIME,'" + From.ToHdateDateTime().ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + To.ToHdateDateTime().ToString("yyyy-MM-dd HH:mm") + "')");
            }
            // Grouping on every output column and every CASE input removes rows that the joins
            // repeat with identical values. Any column added to SELECT or to a CASE must be added
            // here.
            sb.AppendLine("GROUP BY H.TAB_CODE,OD." + SALEDATE + ",OD." + CHECK_NO + ",OD.SNO,OD.LNO,P.[NAME],OD.ORDER_TYPE,OD.ITEM_CODE,OD.ITEM_SUBMENU,OD.QTY,");
            sb.AppendLine("OD.PRICE,OD.SPRICE,OD.DC_AMT,OD.DC_BAS,OD.DC_Auth,OD.OLD_LINK,OD.BUSI_TYPE,OD.REG_EMPCODE," + (payStatus == PayStatusEnum.Unpaid ? "OD.MPRICE," : ""));
            sb.AppendLine("OD.REG_DATE,OD.SEAT_NO,OD.ItemSize,OD.SizePrice,OD.IsEntertainer,OD.SALEMAN,I.NAME1,B.[NAME],R.LastDate,R.FirstDate,L.ITEM_SUBMENU,L.OLD_LINK,OD.OLD_LINK,OL.[NAME],NL.[NAME],");
            sb.AppendLine("L.LNO,NI.NAME1,OI.NAME1,L.QTY,L.PRICE,L.SPRICE,L.MPRICE,L.DC_AMT,L.DC_BAS,L.BUSI_TYPE,L.CANCEL_SNO,L.ItemSize");
            // OD.CANCEL_SNO is grouped only for Unpaid because only the Unpaid comparisons read
            // it.
            if (payStatus == PayStatusEnum.Unpaid)
            {
                sb.AppendLine(",OD.CANCEL_SNO");
            }

            sb.AppendLine();
            // Fifth statement (PrevDetails): each log line with a label that compares it to the
            // previous logged version of the same item on the check.
            sb.AppendLine("SELECT L.TAB_CODE,L.SALEDATE,L.CHECK_NO,L.SNO,L.LNO,L.[STATE],P.[NAME] POS_ID,L.ORDER_TYPE,L.ITEM_CODE,L.ITEM_SUBMENU,L.QTY,");
            sb.AppendLine("L.PRICE,L.SPRICE,L.MPRICE,L.DC_AMT,L.DC_BAS,L.DC_Auth,L.OLD_LINK,L.BUSI_TYPE,L.CANCEL_SNO,L.HOLDTIME,L.REG_EMPCODE,");
            sb.AppendLine("L.REG_DATE,L.TM_CODE,L.SEAT_NO,L.ItemSize,L.SizePrice,L.IsEntertainer,L.SALEMAN,");
            sb.AppendLine("dbo.F_GETEMPNAME(L.REG_EMPCODE) EmpName,OI.NAME1 ItemName,B.[NAME] MenuSize,L.ChangeID,");
            // This mirrors the current-details test. When no earlier version exists, the row takes
            // the move or quantity label. Only the ELSE branch runs the field-by-field
            // comparisons.
            sb.AppendLine("CASE WHEN D.ITEM_SUBMENU IS NULL THEN ");
            sb.AppendLine($"CASE WHEN SUBSTRING(D.OLD_LINK,0,5) IS NOT NULL THEN N'{clsConfig.getmsg(6617)} ' + NT.[NAME] ELSE");
            sb.AppendLine($"CASE WHEN SUBSTRING(L.OLD_LINK,0,5) IS NOT NULL THEN N'{clsConfig.getmsg(6617)} ' + OT.[NAME] ELSE");
            sb.AppendLine($"CASE WHEN L.QTY<0 THEN N'{clsConfig.getmsg(1736)}' WHEN L.QTY>0 THEN N'{clsConfig.getmsg(6618)}' END END END ");
            sb.AppendLine("ELSE");
            sb.AppendLine($"CASE WHEN L.LNO>0 AND D.LNO> 0 AND L.ITEM_SUBMENU<>D.ITEM_SUBMENU THEN N'{clsConfig.getmsg(6621)} ' + OI.NAME1 + N' {clsConfig.getmsg(6622)} ' + NI.NAME1");
            sb.AppendLine($"WHEN L.QTY<>D.QTY THEN N'{clsConfig.getmsg(6623)}'");
            sb.AppendLine($"WHEN L.PRICE<>D.PRICE THEN N'{clsConfig.getmsg(6624)}'");
            // Unlike the current-details comparison, this one always compares SPRICE with SPRICE
            // and uses its own message.
            sb.AppendLine($"WHEN L.SPRICE<>D.SPRICE THEN N'{clsConfig.getmsg(6625)}'");
            if (payStatus == PayStatusEnum.Unpaid)
            {
                sb.AppendLine($"WHEN L.MPRICE<>D.MPRICE THEN N'{clsConfig.getmsg(6626)}'");
            }
            sb.AppendLine($"WHEN L.DC_AMT<>D.DC_AMT THEN N'{clsConfig.getmsg(6627)}'");
            sb.AppendLine($"WHEN L.DC_BAS<>D.DC_BAS THEN N'{clsConfig.getmsg(6627)}'");
            sb.AppendLine($"WHEN L.BUSI_TYPE<>D.BUSI_TYPE THEN N'{clsConfig.getmsg(6628)}'");
            if (payStatus == PayStatusEnum.Unpaid)
            {
                sb.AppendLine($"WHEN L.CANCEL_SNO<>D.CANCEL_SNO THEN N'{clsConfig.getmsg(6629)}'");
            }
            sb.AppendLine($"WHEN L.ItemSize<>D.ItemSize THEN N'{clsConfig.getmsg(6630)}'");
            // When every field matches, the row still gets message 6618 instead of NULL.
            sb.AppendLine($"WHEN SUBSTRING(L.OLD_LINK,0,5) IS NOT NULL THEN N'{clsConfig.getmsg(6617)} ' + LT.[NAME] ELSE N'{clsConfig.getmsg(6618)}' END END AS [Status]");
            sb.AppendLine("FROM  ORDER_D_LOG L");
            sb.AppendLine("LEFT JOIN BAS_D B ON B.BASH_CODE+CONVERT(varchar,B.BASD_CODE)=L.ItemSize");
            // Each log line is matched only to the latest earlier log version of the same item on
            // the check, so each log version yields one row.
            sb.AppendLine("LEFT JOIN ORDER_D_LOG D ON D.SALEDATE=L.SALEDATE AND D.CHECK_NO=L.CHECK_NO AND D.ITEM_SUBMENU=L.ITEM_SUBMENU AND D.ChangeID=(SELECT MAX(X.ChangeID) FROM ORDER_D_LOG X WHERE X.SALEDATE=L.SALEDATE AND X.CHECK_NO=L.CHECK_NO AND X.ITEM_SUBMENU=L.ITEM_SUBMENU AND X.ChangeID<L.ChangeID)");
            // OI and OT come from this log version, and NI and NT come from the earlier version D.
            sb.AppendLine("LEFT JOIN ITEM OI ON OI.ITEM_CODE=L.ITEM_SUBMENU");
            sb.AppendLine("LEFT JOIN ITEM NI ON NI.ITEM_CODE=D.ITEM_SUBMENU");
            sb.AppendLine("LEFT JOIN TAB OT ON OT.TAB_CODE=L.TAB_CODE");
            sb.AppendLine("LEFT JOIN TAB NT ON NT.TAB_CODE=D.TAB_CODE");
            sb.AppendLine("LEFT JOIN TAB LT ON LT.TAB_CODE=SUBSTRING(L.OLD_LINK,0,5)");
            sb.AppendLine("LEFT JOIN POS P ON P.POS_ID=L.POS_ID");

            sb.AppendLine($"WHERE L.SALEDATE BETWEEN '{From.ToHdateDateTime().ToString("yyyyMMdd")}' AND '{To.ToHdateDateTime().ToString("yyyyMMdd")}'");
            if (From.Length > 10 && To.Length > 10)
            {
                sb.AppendLine("AND L.REG_DATE BETWEEN CONVERT(DATETIME,'" + From.ToHdateDateTime().ToString("yyyy-MM-dd HH:mm") + "') AND CONVERT(DATETIME,'" + To.ToHdateDateTime().ToString("yyyy-MM-dd HH:mm") + "')");
            }
            // Log rows that lack a table, date or check number are left out.
            sb.AppendLine("AND L.TAB_CODE IS NOT NULL AND L.SALEDATE IS NOT NULL AND L.CHECK_NO IS NOT NULL");
            DataSet ds = new DataSet();
            // The batch is sent in one call, so the temporary table made by the third statement is
            // still there when the fourth statement reads it.
            clsDBProcess.DBSelect(sb.ToString(), ds, true);
            // Tables are named by position. Index 2 is the fourth statement because SELECT INTO
            // returns nothing, so any statement added to the batch that returns rows shifts these
            // indexes.
            ds.Tables[0].TableName = "CurrentHeader";
            ds.Tables[1].TableName = "PrevHeader";
            ds.Tables[2].TableName = "CurrentDetails";
            ds.Tables[3].TableName = "PrevDetails";
            return ds;
        }
    }
}
