/*
 * Rebuilds and prints a stored sale's receipt, and builds kitchen void tickets for an order.
 * ReGenCheck works out a copy count from configuration and pulls the sale header, items, sizes,
 * sub-lines, modifiers, payments and the customer account in one batched query. It fills a
 * TABLEINFO with totals, taxes and gift or point details, then hands the same data to
 * Direct_MakeEachCheck once per copy. MakeAllVOID picks a ticket header, maps the kitchen printer
 * units for this POS, and reads voided lines through F_KITCHENVOID, either merged or raw. It
 * passes them to MakeKitchenContent. Both methods use SelectSingleValue for scalar lookups.
 */
using ZENMETOR.Util;
using Models;
using Models.Enum;
using PayPlus;
using PrintXP;
using PrintXP.POSPrinter;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        //RECEIPT Printing
        private ArrayList ReGenCheck
            (
                string _hdate
               ,string _hno
               ,string _type
               ,PAYINFO _payinfo
               ,bool tip_adj
               ,PrintTypeEnum _enmPrintType
               ,PrintTarget _enmPrintTarget
            )
        {
            // The list returned on success only ever holds the marker "CHECK". A failed main query
            // returns null instead, so callers can tell a database failure apart, while printer
            // problems are not reported back.
            ArrayList checknoarr = new ArrayList();

            //ACCOUNT REFERENCE
            checknoarr.Add("CHECK");

            //REGENCHECK
            int copies = (string.IsNullOrEmpty(clsConfig.codevals("CF120", 3)) || Convert.ToInt32(clsConfig.codevals("CF120", 3)) == 0) ? 1 : Convert.ToInt32(clsConfig.codevals("CF120", 3));

            //CARD SLIP NEED TO PRINT DOUBLE
            if (_type.ToUpper() == "CARD" && !string.IsNullOrEmpty(_payinfo.strcardno))
            {
                // Copies start from CF120 field 3, where empty or 0 counts as 1, so "3" gives
                // three prints. A card payment that carries a card number then replaces that count
                // with CF120 field 5, or with 2 when field 5 is blank, whatever field 3 says. The
                // ToUpper test also matches "card", but not "CARD1".
                if (string.IsNullOrEmpty(clsConfig.codevals("CF120", 5)))
                {
                    copies = 2;
                }
                else
                {
                    copies = Convert.ToInt32(clsConfig.codevals("CF120", 5));
                }
            }

            // _ds receives every result set of the batch below in the order the SELECTs are
            // appended: 0 header, 1 main items, 2 sizes, 3 sub-lines, 4 modifiers, 5 payments, 6
            // account. Reordering or inserting a SELECT shifts every table index that readers of
            // _ds see.
            DataSet _ds = new DataSet();
            var empcode = string.Empty;
            // CF124 field 7 decides whose name prints as the employee. "1" uses the server code
            // column and anything else uses the register employee column. The choice is a column
            // name spliced into the SQL text, so it must stay one of these two fixed strings.
            if (clsConfig.codevals("CF124", 7) == "1")
            {
                empcode = "OH.SERVER_EMPCODE";
            }
            else
            {
                empcode = "OH.REG_EMPCODE";
            }

            // The customer code is read first because the account SELECT at the end of the batch
            // takes it as a parameter. SelectSingleValue gives an empty string when the sale has
            // no row or the query fails.
            SqlCommand custcmd = new SqlCommand();
            custcmd.Parameters.AddWithValue("@hdate", System.Data.SqlDbType.Char).Value = _hdate;
            custcmd.Parameters.AddWithValue("@hno", System.Data.SqlDbType.Char).Value = _hno;
            custcmd.CommandText = "SELECT CUSTOMER_CODE FROM SALE_H WHERE HDATE=@hdate AND HNO=@hno";
            string customer_code = SelectSingleValue(custcmd);

            StringBuilder sb = new StringBuilder();
            // Table 0 is the one header row. The left join on SALE_DID '0' picks the check-level
            // discount, so BAS_DC and the second DC_AMT are null when there is none. SUBTOTAL is
            // the header amount minus the header discount, e.g. AMT 50 and DC_AMT 5 give 45.
            sb.AppendLine("SELECT dbo.F_GETEMPNAME(" + empcode + ") AS EMPNAME "); //PRINT1
            sb.AppendLine(", CHECK_LINK as CHECK_NO "); //PRINT2
            sb.AppendLine(", dbo.F_GETTABLENAME(TAB_CODE) AS TABLENAME "); //PRINT3
            sb.AppendLine(", (OH.AMT-OH.DC_AMT) as SUBTOTAL, TAX1, TAX2, TAX3, DEL_CHARGE_TAX, SURCHARGE_TAX " +
                ", (TAMT) as TOTALDUE,SDC.BAS_DC,SDC.DC_AMT, OH.BUSI_TYPE "); //PRINT4 
            sb.AppendLine(", OH.SURCHARGE, OH.DEL_CHARGE, OH.TIP_AMT, OH.REG_DATE,OH.Coupon, OH.CAR_NUMBER, OH.TABLE_CHARGE, OH.SPROVIDER_CODE, OH.PAID, OH.PAYCARD "); //PRINT5
            sb.AppendLine("FROM SALE_H OH ");
            sb.AppendLine("LEFT OUTER JOIN SALE_DC SDC ON SDC.HDATE = OH.HDATE AND SDC.HNO = OH.HNO AND SDC.SALE_DID = '0' ");
            sb.AppendLine("WHERE OH.HDATE = @hdate AND OH.HNO = @hno");
            sb.AppendLine("");

            //PRINT1.1 = HEADER
            sb.AppendLine("SELECT CASE WHEN ITEM.WEIGHTCHK =0 AND OD.QTY = 0.5 THEN 1 ELSE OD.QTY END AS QTY ");
            // Table 1 holds main lines (LNO 0). A non-weighed line with quantity 0.5 prints as
            // quantity 1, with " (Half)" added to both names (NAME2 only when present), at half of
            // SPRICE plus its line discount. E.g. SPRICE 12 and DC_AMT 2 give (12+2)*0.5 = 7.
            // Weighed items keep their real quantity.
            sb.AppendLine(", CASE WHEN ITEM.WEIGHTCHK =0 AND OD.QTY = 0.5 THEN NAME1 + ' (Half)' ELSE NAME1 END AS NAME1 ");
            sb.AppendLine(", CASE WHEN ITEM.WEIGHTCHK =0 AND OD.QTY = 0.5 AND ITEM.NAME2 <> '' AND ITEM.NAME2 IS NOT NULL THEN ITEM.NAME2 + ' (Half)' ELSE ITEM.NAME2 END AS NAME2 ");
            sb.AppendLine(", CASE WHEN ITEM.WEIGHTCHK =0 AND OD.QTY = 0.5 THEN (OD.SPRICE+ISNULL(SDC.DC_AMT,0)) * 0.5 ELSE (OD.SPRICE+ISNULL(SDC.DC_AMT,0)) END AS PRICE ");
            // MPRICE is SPRICE minus PRICE, e.g. 10.50 and 9.00 give 1.50. HALF repeats the
            // half-portion test as 1 or 0. UnitCode is three characters of ITEM.UNIT starting at
            // position 3.
            sb.AppendLine(", LNO, SDC.DC_AMT, BD.NAME, BD.FILED1, BD.FILED2, OD.SNO, ITEM.WEIGHTCHK, OD.SPRICE - OD.PRICE AS MPRICE "); //PRINTH1
            sb.AppendLine(", CASE WHEN ITEM.WEIGHTCHK =0 AND OD.QTY = 0.5 THEN 1 ELSE 0 END AS HALF, OD.IsEntertainer,SUBSTRING(ITEM.UNIT,3,3) UnitCode, OD.TAX1, OD.TAX2, OD.TAX3 "); //PRINT1.1
            sb.AppendLine("FROM SALE_D OD "); //PRINT1.1
            sb.AppendLine("JOIN ITEM ON OD.ITEM_SUBMENU = ITEM.ITEM_CODE");//PRINT1.1
            sb.AppendLine("LEFT OUTER JOIN SALE_DC SDC ON OD.HDATE = SDC.HDATE AND OD.HNO = SDC.HNO AND SDC.SALE_DID = OD.SNO");//PRINT1.1
            // The discount name comes from BAS_D by splitting BAS_DC into its first two and last
            // three characters, e.g. "AB123" looks up header "AB" and detail "123".
            sb.AppendLine("LEFT OUTER JOIN BAS_D BD ON BD.BASH_CODE = LEFT(SDC.BAS_DC, 2) AND BD.BASD_CODE = RIGHT(SDC.BAS_DC, 3)");//PRINT1.1
            sb.AppendLine("WHERE OD.HDATE = @hdate AND OD.HNO = @hno AND LNO = 0");//PRINT1.1
            sb.AppendLine("");

            //PRINT2.0
            sb.AppendLine("SELECT OD.HDATE, OD.HNO, OD.SNO, OD.LNO, BD.NAME AS NAME "); //PRINT2.0
            // Table 2 gives size names per line. It uses inner joins, so lines without a size in
            // ITEM_SIZE, or whose ItemSize is not a BASH_CODE+BASD_CODE pair in BAS_D, are absent.
            sb.AppendLine("FROM SALE_D OD");//PRINT2.0
            sb.AppendLine("JOIN ITEM_SIZE MS ON OD.ITEM_CODE = MS.ItemCode AND MS.SizeCode=OD.ItemSize");//PRINT2.0
            sb.AppendLine("JOIN BAS_D BD ON OD.ItemSize = BD.BASH_CODE + CONVERT(VARCHAR, BD.BASD_CODE)");//PRINT2.0
            sb.AppendLine("WHERE OD.HDATE = @hdate AND OD.HNO = @hno");
            sb.AppendLine("ORDER BY OD.LNO");
            sb.AppendLine("");
            //PRINT3
            sb.AppendLine("SELECT OD.QTY,NAME1,ITEM.NAME2,OD.PRICE,LNO,OD.SNO  FROM SALE_D OD ");
            // Table 3 holds the non-zero LNO lines with raw quantity and PRICE. Unlike table 1, it
            // has no half-portion or discount handling.
            sb.AppendLine("JOIN ITEM ON OD.ITEM_SUBMENU = ITEM.ITEM_CODE ");//PRINT3
            sb.AppendLine("WHERE HDATE = @hdate AND HNO = @hno AND NOT(LNO = 0)");
            sb.AppendLine("");

            //PRINT4 = MODIFIER
            sb.AppendLine("SELECT OM.HDATE, OM.HNO, OM.SNO, OM.LNO");
            // Each modifier name is the BAS_D label of its additional code, then " - ", then the
            // entity name. The exception is header 9999 with entity 999999, which uses the row's
            // own MODIFIER_ENTITY_UNAME. Rows come in TNO order.
            sb.AppendLine("     , BD.NAME + ' - ' +  CASE WHEN OM.MODIFIER_HCODE = '9999' AND OM.MODIFIER_ECODE = '999999' THEN MODIFIER_ENTITY_UNAME ELSE MODE.NAME END  AS NAME ");
            sb.AppendLine("FROM SALE_M OM");
            sb.AppendLine("JOIN MODIFIER_ENTITY MODE ON OM.MODIFIER_ECODE = MODE.MODIFIER_ECODE");
            sb.AppendLine("JOIN ITEM ON MODE.ITEM_CODE = ITEM.ITEM_CODE");
            sb.AppendLine("JOIN BAS_D BD ON OM.ADDITIONAL_CODE = BD.BASH_CODE + CONVERT(VARCHAR(4), BD.BASD_CODE)");
            sb.AppendLine("WHERE OM.HDATE = @hdate AND OM.HNO = @hno");
            sb.AppendLine("ORDER BY OM.TNO");
            sb.AppendLine("");

            //PRINT5
            sb.AppendLine("SELECT * FROM (");
            // Table 5 lists payments. RE_AMT (issued minus used credit) is only filled when the
            // pay type's BAS_D name is exactly 'GIFT' and is null otherwise. The outer derived
            // table A lets the print-type filter below be appended after the joins.
            sb.AppendLine("SELECT BD.NAME, BD.FILED20, APPAMT, APPTYPE, IDSTR, APPNO");
            sb.AppendLine(", CARDCOMPANY_NAME, (CR.IS_AMT - CR.US_AMT) AS RE_AMT");
            sb.AppendLine(", COMPANYNO, IN_NAME, EXPDATE, CARDCOMPANY_CODE, CARDSWIP, FIELD13");
            sb.AppendLine(", RECALL_END, SNO, CANCEL_SNO, CASH_PAID, CASH_CHANGE, OA.CurrencyCode, OA.CurrencyConvRate, B.[NAME] Currency ");
            sb.AppendLine("FROM SALE_AC OA");
            sb.AppendLine("JOIN BAS_D BD ON OA.PAY_TYPE = BASH_CODE+CONVERT(VARCHAR(4),BASD_CODE)");
            sb.AppendLine("LEFT OUTER JOIN CREDIT CR ON CR.CREDIT_NO = OA.IDSTR AND BD.NAME = 'GIFT' ");
            sb.AppendLine("LEFT JOIN BAS_D B ON B.BASH_CODE+CONVERT(varchar,B.BASD_CODE)=OA.CurrencyCode");
            sb.AppendLine("WHERE OA.HDATE = @hdate AND OA.HNO = @hno ) AS A ");

            // PRINT keeps payments with CANCEL_SNO 0 and RECEIPT keeps those with a non-zero
            // CANCEL_SNO. Both drop rows where RECALL_END is set. Any other print type adds no
            // WHERE, so every payment row, recalled ones included, comes back.
            switch (_enmPrintType)
            {
                case PrintTypeEnum.PRINT:
                    sb.AppendLine("WHERE A.RECALL_END IS NULL AND A.CANCEL_SNO = 0");
                    break;
                case PrintTypeEnum.RECEIPT:
                    sb.AppendLine("WHERE A.RECALL_END IS NULL AND A.CANCEL_SNO <> 0");
                    break;
            }

            sb.AppendLine("ORDER BY A.SNO");
            sb.AppendLine();

            //PRINT6
            sb.AppendLine("SELECT SUM(CMM13) AS ACCOUNT, SUM(CMM15) AS ACCOUNTSETTLEMENT, (SUM(CMM13) - SUM(CMM15)) AS RECEIVABLE");
            // Table 6 sums CMM13 and CMM15 for the customer and their difference as RECEIVABLE,
            // e.g. 300 and 120 give 180. Grouping by the single customer code yields at most one
            // row.
            sb.AppendLine("FROM CMM");
            sb.AppendLine("WHERE CUSTOMER_CODE = @customer_code");
            sb.AppendLine("GROUP BY CUSTOMER_CODE");

            // PARAMETERISED - REPLACE INLINE
            SqlCommand cmd = new SqlCommand();
            // All seven SELECTs share these three parameters, so one DBSelect round trip fills
            // every table.
            cmd.Parameters.AddWithValue("@hdate", System.Data.SqlDbType.Char).Value = _hdate;
            cmd.Parameters.AddWithValue("@hno", System.Data.SqlDbType.Char).Value = _hno;
            cmd.Parameters.AddWithValue("@customer_code", System.Data.SqlDbType.Char).Value = customer_code;

            cmd.CommandText = sb.ToString();
            int iret = clsDBProcess.DBSelect(cmd, _ds, true);

            // Any non-zero DBSelect result is treated as failure: the method logs it and returns
            // null before anything prints.
            if (iret != 0)
            {
                clsUtil.writeerrlog("Error");
                return null;
            }

            // ti starts from TableInfo_Init and the try block overwrites it from header row 0. If
            // anything inside throws, e.g. no header row or a CHECK_NO shorter than 8 characters,
            // the empty catch lets printing go on with ti only partly filled.
            POPs.TABLEINFO ti = TableInfo_Init();

            try
            {
                double dtax1 = clsUtil.str2float(_ds.Tables[0].Rows[0]["TAX1"].ToString());
                double dtax2 = clsUtil.str2float(_ds.Tables[0].Rows[0]["TAX2"].ToString());
                double dtax3 = clsUtil.str2float(_ds.Tables[0].Rows[0]["TAX3"].ToString());

                ti.dcall = clsUtil.str2float(_ds.Tables[0].Rows[0]["DC_AMT"].ToString());
                ti.dcprice = 0;
                ti.dc_ratebas = _ds.Tables[0].Rows[0]["BAS_DC"].ToString();
                // Tax adds the three item taxes plus the surcharge and delivery-charge taxes, e.g.
                // 1.00+0.50+0+0.20+0.30 = 2.00. Each part is also kept on its own field.
                ti.Tax = dtax1 + dtax2 + dtax3 + clsUtil.str2float(_ds.Tables[0].Rows[0]["SURCHARGE_TAX"].ToString()) + clsUtil.str2float(_ds.Tables[0].Rows[0]["DEL_CHARGE_TAX"].ToString());

                ti.Tax1 = dtax1;
                ti.Tax2 = dtax2;
                ti.Tax3 = dtax3;

                ti.dDelChargeTax = clsUtil.str2float(_ds.Tables[0].Rows[0]["DEL_CHARGE_TAX"].ToString());
                ti.dSurcharge_Tax = clsUtil.str2float(_ds.Tables[0].Rows[0]["SURCHARGE_TAX"].ToString());

                ti.TotalAmount = clsUtil.str2float(_ds.Tables[0].Rows[0]["TOTALDUE"].ToString());
                ti.SubTotal = clsUtil.str2float(_ds.Tables[0].Rows[0]["SUBTOTAL"].ToString());
                ti.TipAmt = clsUtil.str2float(_ds.Tables[0].Rows[0]["TIP_AMT"].ToString());
                ti.EmpName = _ds.Tables[0].Rows[0]["EMPNAME"].ToString();
                // CHECK_LINK is split after 8 characters: "AAAAAAAA00123" gives saledate
                // "AAAAAAAA" and check_num "00123".
                ti.saledate = _ds.Tables[0].Rows[0]["CHECK_NO"].ToString().Substring(0, 8);
                ti.check_num = _ds.Tables[0].Rows[0]["CHECK_NO"].ToString().Substring(8, _ds.Tables[0].Rows[0]["CHECK_NO"].ToString().Length - 8);
                ti.tablename = _ds.Tables[0].Rows[0]["TABLENAME"].ToString();
                ti.strprocess = _ds.Tables[0].Rows[0]["BUSI_TYPE"].ToString();
                ti.dSurcharge = clsUtil.str2float(_ds.Tables[0].Rows[0]["SURCHARGE"].ToString());
                ti.dDelCharge = clsUtil.str2float(_ds.Tables[0].Rows[0]["DEL_CHARGE"].ToString());

                // Gift credits are found through CREDIT_LOG rows whose SALE_ID equals this sale's
                // HDATE concatenated with HNO. The WHERE on H columns drops unmatched rows, and
                // only the first row is read.
                string gsql = " SELECT C.CREDIT_NO, L.AMT AS IS_AMT, C.IS_AMT - C.US_AMT AS RAMT, L.SALE_TYPE " + Environment.NewLine
                            + " FROM CREDIT C " + Environment.NewLine
                            + " LEFT JOIN CREDIT_LOG L ON L.CREDIT_NO = C.CREDIT_NO " + Environment.NewLine
                            + " LEFT JOIN SALE_H H ON H.HDATE + H.HNO = L.SALE_ID " + Environment.NewLine
                            + " WHERE H.HDATE = @hdate AND H.HNO = @hno";

                SqlCommand gcmd = new SqlCommand();
                gcmd.Parameters.AddWithValue("@hdate", System.Data.SqlDbType.Char).Value = _hdate;
                gcmd.Parameters.AddWithValue("@hno", System.Data.SqlDbType.Char).Value = _hno;
                gcmd.CommandText = gsql;

                DataSet _creditset = new DataSet();
                DataTable _credit = new DataTable();

                if (clsDBProcess.DBSelect(gcmd, _creditset, true) == 0 && _creditset.Tables.Count > 0)
                {
                    _credit = _creditset.Tables[0];
                    if (_credit.Rows.Count > 0)
                    {
                        ti.GiftCardNo = _credit.Rows[0]["CREDIT_NO"].ToString();
                        // SALE_TYPE "1" stores the logged amount as GiftReAMT and sets
                        // GiftSaletype. Any other value zeroes GiftReAMT and clears it. Both set
                        // GiftBalance to issued minus used.
                        if (_credit.Rows[0]["SALE_TYPE"].ToString() == "1")
                        {
                            ti.GiftReAMT = clsUtil.str2float(_credit.Rows[0]["IS_AMT"].ToString());
                            ti.GiftBalance = clsUtil.str2float(_credit.Rows[0]["RAMT"].ToString());
                            ti.GiftSaletype = true;
                        }
                        else
                        {
                            ti.GiftReAMT = 0;
                            ti.GiftBalance = clsUtil.str2float(_credit.Rows[0]["RAMT"].ToString());
                            ti.GiftSaletype = false;
                        }
                    }
                }

                // Only "POINT" does extra work here; every other listed or unlisted type leaves ti
                // as it is. This match is case-sensitive, unlike the CARD test above.
                switch (_type)
                {
                    case "CHECK":
                    case "CASH":
                    case "CARD":
                    case "CARD1":

                    case "INHOUSE":
                        break;
                    case "GIFT":
                        break;
                    case "POINT":

                        SqlCommand custrmpointcmd = new SqlCommand();
                        custrmpointcmd.Parameters.AddWithValue("@customer_code", System.Data.SqlDbType.Char).Value = _payinfo.strcustomercode;
                        custrmpointcmd.CommandText = "select (addpoint - usepoint) from customer where customer_code = @customer_code";

                        SqlCommand customernamecmd = new SqlCommand();
                        customernamecmd.Parameters.AddWithValue("@customer_code", System.Data.SqlDbType.Char).Value = _payinfo.strcustomercode;
                        customernamecmd.CommandText = "SELECT dbo.F_GETCUSTOMERNAME(@customer_code)";

                        // The balance is addpoint minus usepoint for _payinfo's customer.
                        // PointCustCode receives the customer's name from F_GETCUSTOMERNAME, not
                        // the code. Both stay at their defaults when the balance lookup returns
                        // nothing.
                        string occustomercode = SelectSingleValue(custrmpointcmd);
                        string _custname = SelectSingleValue(customernamecmd);

                        if (!string.IsNullOrEmpty(occustomercode))
                        {
                            ti.RemainPoint = clsUtil.str2float(occustomercode);
                            ti.PointCustCode = _custname;
                        }

                        break;
                }


                _credit.Dispose();
            }
            catch
            {
            }

            //GET COPY 
            for (int i = 0; i < copies; i++)
            {
                // The two branches differ only in the label: a tip adjustment passes an empty
                // string instead of "Reprint". The R00 driver check is repeated for each copy, and
                // when it fails nothing prints but checknoarr is still returned.
                if (!tip_adj)
                {
                    if (DocumentPrinter.CheckPrintDriver(clsConfig.GetPORT("R00")))
                    {
                        //EXTERNAL DLL - PrintXP.dll
                        Direct_MakeEachCheck(ti, _ds, _payinfo, _type, "Reprint", tip_adj, _enmPrintType, _enmPrintTarget);
                    }
                }
                else
                {
                    if (DocumentPrinter.CheckPrintDriver(clsConfig.GetPORT("R00")))
                    {
                        //EXTERNAL DLL - PrintXP.dll
                        Direct_MakeEachCheck(ti, _ds, _payinfo, _type, "", tip_adj, _enmPrintType, _enmPrintTarget);
                    }
                }
            }
            // _ds is disposed only after the loop, since every copy reads the same DataSet.
            _ds.Dispose();
            return checknoarr;
        }

        //Display CHECK No formatted as XX-XXX
        public string MaskCheckNo(string _check_no)
        {
            // Null or empty returns "". A trimmed length of 13 splits 8+5, e.g. "1234567800042"
            // gives "12345678-00042". Anything else takes the first 2 and next 3 characters, e.g.
            // "12345" gives "12-345", so that branch needs at least 5 characters.
            if (string.IsNullOrEmpty(_check_no)) { return ""; }
            if (_check_no.Trim().Length == 13) //NEW ADDED FOR OPEN DATE
            {
                return _check_no.Substring(0, 8) + "-" + _check_no.Substring(8, 5);
            }
            else
            {
                return _check_no.Substring(0, 2) + "-" + _check_no.Substring(2, 3);
            }
        }

        //ORDER VOID
        public SortedList MakeAllVOID(string _saledate, string check_no)
        {
            // retlist is handed to MakeKitchenContent, whose result is returned. sprint_arr stays
            // empty and is only returned when the void-line query fails.
            SortedList retlist = new SortedList();
            SortedList sprint_arr = new SortedList();
            SortedList _portlastcheck = new SortedList();
            SortedList _portname = new SortedList();
            SortedList _kietposmodel = new SortedList();
            ArrayList au = new ArrayList();

            // CF122 field 6 is passed through to MakeKitchenContent as _kclt.
            int _kclt = Convert.ToInt32(clsConfig.codevals("CF122", 6));

            SqlCommand _tabcmd = new SqlCommand();
            _tabcmd.Parameters.AddWithValue("@saledate", System.Data.SqlDbType.Char).Value = _saledate;
            _tabcmd.Parameters.AddWithValue("@check_no", System.Data.SqlDbType.Char).Value = check_no;
            _tabcmd.CommandText = "select dbo.F_GETTABLENAME(tab_code) from order_h " + Environment.NewLine
                + "where saledate = @saledate and check_no = @check_no";
            // The header defaults to the table name and is replaced below for the listed business
            // types.
            string strkietheader = SelectSingleValue(_tabcmd);

            SqlCommand _busicmd = new SqlCommand();
            _busicmd.Parameters.AddWithValue("@saledate", System.Data.SqlDbType.Char).Value = _saledate;
            _busicmd.Parameters.AddWithValue("@check_no", System.Data.SqlDbType.Char).Value = check_no;
            _busicmd.CommandText = "select BUSI_TYPE from order_h " + Environment.NewLine
                    + "where saledate = @saledate and check_no = @check_no";
            string busitype = SelectSingleValue(_busicmd);

            SqlCommand _delcmd = new SqlCommand();
            _delcmd.Parameters.AddWithValue("@saledate", System.Data.SqlDbType.Char).Value = _saledate;
            _delcmd.Parameters.AddWithValue("@check_no", System.Data.SqlDbType.Char).Value = check_no;
            _delcmd.CommandText = "select SALEDATE+CHECK_NO from order_del " + Environment.NewLine
                    + "where saledate = @saledate and check_no = @check_no";
            // The check counts as voided when order_del has a row for it; only business type "A"
            // consults this.
            bool isVoidOrder = string.IsNullOrEmpty(SelectSingleValue(_delcmd)) ? false : true;

            // "C" takes its text from getmsg while the other types use getprintmsg. Unlisted types
            // keep the table name.
            switch (busitype)
            {
                case "R":  //RESERVE TYPE
                    strkietheader = clsConfig.getprintmsg("1137");
                    break;
                case "C":
                    strkietheader = clsConfig.getmsg("1136");
                    break;
                case "T": //TOGO
                    strkietheader = clsConfig.getprintmsg("5452");
                    break;
                case "E": //EAT IN
                    strkietheader = clsConfig.getprintmsg("5451");
                    break;
                case "A":
                    if (isVoidOrder)
                        strkietheader = clsConfig.getprintmsg("6661");
                    else
                        strkietheader = clsConfig.getprintmsg("6660");
                    break;
            }

            //GET POS INFORMATION TO PRINT
            //ADDED PRINTER MODEL SELECT
            SqlCommand _unitcmd = new SqlCommand();
            // Kitchen units are posunit rows for this POS whose unittype is "K" plus exactly two
            // characters. Each is keyed by bas_pt into the port, name and model lists, and
            // SortedList.Add throws if two rows share a bas_pt.
            _unitcmd.Parameters.AddWithValue("@posid", System.Data.SqlDbType.Char).Value = clsUtil.getposid();
            _unitcmd.CommandText = "select bas_pt,port,name,posmodel from posunit " + Environment.NewLine
                    + "where pos_id = @posid" + Environment.NewLine
                    + "and (unittype like 'K__') ";
            clsDBProcess.DBSelect(_unitcmd, au);

            foreach (string[] szStr in au)
            {
                _portlastcheck.Add(szStr[0], szStr[1]);
                _portname.Add(szStr[0], szStr[2]);

                //ADDED PRINTER MODEL SELECT
                _kietposmodel.Add(szStr[0], szStr[3]);
            }

            // au is cleared so the same list can receive the void lines.
            au.Clear();

            // With CF122 field 10 "1", lines are merged. Port/SNO/LNO groups seen more than once
            // with LNO above -1 stay separate with TNO+1. Single weighed lines stay as they are.
            // Single non-weighed lines with the same port, name, memo, sub-port, price and unit
            // are summed, e.g. two QTY 1 rows become one row of QTY 2.
            if (clsConfig.codevals("CF122", 10) == "1")
            {
                StringBuilder _kvoidsql = new StringBuilder();
                _kvoidsql.AppendLine("SELECT * ");
                _kvoidsql.AppendLine("FROM (	SELECT PORT, A.QTY, NAME, A.SNO, A.LNO, MEMO, TNO+1 AS TNO, WEIGHTCHK, SUB_PORT, SUB_NAME, PRICE,UnitCode ");
                _kvoidsql.AppendLine("		FROM dbo.F_KITCHENVOID(@saledate, @check_no, @posid) A ");
                _kvoidsql.AppendLine(" 		INNER JOIN ORDER_D OD ON OD.SALEDATE = @saledate and OD.CHECK_NO = @check_no and OD.SNO = A.SNO AND OD.LNO = A.LNO");
                _kvoidsql.AppendLine("		WHERE EXISTS (SELECT PORT, SNO, LNO ");
                _kvoidsql.AppendLine("					  FROM dbo.F_KITCHENVOID(@saledate, @check_no, @posid) B ");
                _kvoidsql.AppendLine("					  WHERE A.PORT = B.PORT AND A.SNO = B.SNO AND A.LNO = B.LNO AND A.LNO > -1 ");
                _kvoidsql.AppendLine("					  GROUP BY PORT, SNO, LNO ");
                _kvoidsql.AppendLine("					  HAVING COUNT(*) > 1) ");
                _kvoidsql.AppendLine("");
                _kvoidsql.AppendLine("		UNION ALL");
                _kvoidsql.AppendLine("		SELECT PORT, A.QTY, NAME, A.SNO, A.LNO, MEMO, TNO, WEIGHTCHK, SUB_PORT, SUB_NAME, PRICE,UnitCode");
                _kvoidsql.AppendLine("		FROM dbo.F_KITCHENVOID(@saledate, @check_no, @posid) A ");
                _kvoidsql.AppendLine(" 		INNER JOIN ORDER_D OD ON OD.SALEDATE = @saledate and OD.CHECK_NO = @check_no and OD.SNO = A.SNO AND OD.LNO = A.LNO");
                _kvoidsql.AppendLine("		WHERE EXISTS (SELECT PORT, SNO, LNO ");
                _kvoidsql.AppendLine("					  FROM dbo.F_KITCHENVOID(@saledate, @check_no, @posid) B ");
                _kvoidsql.AppendLine("					  WHERE A.PORT = B.PORT AND A.SNO = B.SNO AND A.LNO = B.LNO ");
                _kvoidsql.AppendLine("					  GROUP BY PORT, SNO, LNO ");
                _kvoidsql.AppendLine("					  HAVING COUNT(*) = 1) ");
                _kvoidsql.AppendLine("		AND WEIGHTCHK = '1' ");
                _kvoidsql.AppendLine("");
                _kvoidsql.AppendLine("		UNION ALL ");
                _kvoidsql.AppendLine("		SELECT PORT, SUM(A.QTY), NAME, MAX(A.SNO), MAX(A.LNO), MEMO, MAX(TNO), MAX(WEIGHTCHK), SUB_PORT, SUB_NAME , PRICE,UnitCode ");
                _kvoidsql.AppendLine("		FROM dbo.F_KITCHENVOID(@saledate, @check_no, @posid) A ");
                _kvoidsql.AppendLine(" 		INNER JOIN ORDER_D OD ON OD.SALEDATE = @saledate and OD.CHECK_NO = @check_no and OD.SNO = A.SNO AND OD.LNO = A.LNO");
                _kvoidsql.AppendLine("		WHERE EXISTS (SELECT PORT, SNO, LNO ");
                _kvoidsql.AppendLine("					  FROM dbo.F_KITCHENVOID(@saledate, @check_no, @posid) B ");
                _kvoidsql.AppendLine("					  WHERE A.PORT = B.PORT AND A.SNO = B.SNO AND A.LNO = B.LNO ");
                _kvoidsql.AppendLine("					  GROUP BY PORT, SNO, LNO");
                _kvoidsql.AppendLine("					  HAVING COUNT(*) = 1)");
                _kvoidsql.AppendLine("		AND WEIGHTCHK <> '1' ");
                _kvoidsql.AppendLine("		GROUP BY PORT, NAME, MEMO, SUB_PORT, SUB_NAME, PRICE, UnitCode) A ");
                _kvoidsql.AppendLine("ORDER BY PORT, SNO, LNO, MEMO, TNO ");

                // PARAMETERISED - REPLACE INLINE
                SqlCommand _kvoidcmd = new SqlCommand();
                _kvoidcmd.Parameters.AddWithValue("@saledate", System.Data.SqlDbType.Char).Value = _saledate;
                _kvoidcmd.Parameters.AddWithValue("@check_no", System.Data.SqlDbType.Char).Value = check_no;
                _kvoidcmd.Parameters.AddWithValue("@posid", System.Data.SqlDbType.Char).Value = clsUtil.getposid();

                _kvoidcmd.CommandText = _kvoidsql.ToString();

                if (clsDBProcess.DBSelect(_kvoidcmd, au) == 0)
                {
                    // Both branches pass the same trailing true, "" and false. On a successful
                    // query the kitchen content is returned directly; otherwise control falls
                    // through to the empty list.
                    return MakeKitchenContent(au, _portlastcheck, _portname, _kietposmodel, retlist, _kclt, strkietheader,
                                                _saledate, check_no, true, "", false);
                }
            }
            else
            {
                StringBuilder _kvoidsql = new StringBuilder();
                // Without merging, the function's rows are read as they are, ordered the same way
                // but with no PRICE column and no ORDER_D join.
                _kvoidsql.AppendLine("SELECT PORT, QTY, NAME, SNO, LNO, MEMO, TNO, WEIGHTCHK, SUB_PORT, SUB_NAME,UnitCode ");
                _kvoidsql.AppendLine("FROM dbo.F_KITCHENVOID(@saledate, @check_no, @posid) ");
                _kvoidsql.AppendLine("ORDER BY PORT, SNO, LNO, MEMO, TNO");
                _kvoidsql.AppendLine("");

                // PARAMETERISED - REPLACE INLINE
                SqlCommand _kvoidcmd = new SqlCommand();
                _kvoidcmd.Parameters.AddWithValue("@saledate", System.Data.SqlDbType.Char).Value = _saledate;
                _kvoidcmd.Parameters.AddWithValue("@check_no", System.Data.SqlDbType.Char).Value = check_no;
                _kvoidcmd.Parameters.AddWithValue("@posid", System.Data.SqlDbType.Char).Value = clsUtil.getposid();

                _kvoidcmd.CommandText = _kvoidsql.ToString();

                if (clsDBProcess.DBSelect(_kvoidcmd, au) == 0)
                {
                    return MakeKitchenContent(au, _portlastcheck, _portname, _kietposmodel, retlist, _kclt, strkietheader,
                                                _saledate, check_no, true, "", false);
                }
            }

            return sprint_arr;
        }

        //FIRST VALUE OF A PARAMETERISED SELECT
        private string SelectSingleValue(SqlCommand cmd)
        {
            // Returns the first column of the first row as text. A failed query or no rows gives
            // "", and a database null also gives "" through DBNull.ToString, which is why the
            // empty-string tests above cover both cases.
            string value = string.Empty;
            DataSet ds = new DataSet();
            if (clsDBProcess.DBSelect(cmd, ds, true) == 0 && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                value = ds.Tables[0].Rows[0][0].ToString();
            }
            ds.Dispose();
            return value;
        }
    }
}
