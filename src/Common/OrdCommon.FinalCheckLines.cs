/*
 * Builds the final receipt for one sale, keyed by _hdate and _hno, as a list of text lines and
 * PRTF(...) printer directives appended to the caller's ArrayList. It first reads the customer,
 * staff name and point figures with single-value queries. Then, for each printed copy, it runs one
 * batch of SELECTs whose result tables feed the header, item, discount, totals and tender sections
 * in that order. Item lines are produced by the Item_Print family of helpers, which receive the
 * whole DataSet and append to the same list, and two-column text goes through aligndouble. Values
 * embedded directly into SQL text pass through EscapeSqlText, and the caller's list is cleared
 * first and then starts with the marker "CHECK".
 */
using ZENMETOR.Util;
using Models;
using Models.Enum;
using Newtonsoft.Json;
using PayPlus;
using POPsMiddleEast_Certify.Helper;
using PrintXP;
using PrintXP.POSPrinter;
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Windows.Forms;

namespace POPsAPI.Common
{
    public partial class OrdCommon
    {
        /// <summary>
        /// 최종 주문서 출력
        /// </summary>
        public void MakeFinalCheck(string _hdate, string _hno, ArrayList _al, string _type, PAYINFO _pay, bool Reprint, PrintTypeEnum _enmPrintType, bool chgPay, bool Customer, double remBalance, string vncode, bool isMultiDelivery = false)
        {
            // Filled by getformat("110") and used as the number format for every money and point
            // value printed below.
            string dFormat = "";
            // Column width handed to aligndouble for most two-part lines. The TIP and TOTAL
            // write-in lines use a width of 15 instead.
            int totallength = 42;
            // Declared outside the copy loop, so once a card tender row has been printed it stays
            // true for later copies. Together with the VN106 vendor code it decides whether the
            // refund-policy text is printed.
            bool chkCheckTax = false;
            clsConfig.getformat("110", ref dFormat);
            // The NOT filter makes a sale whose customer code is '10000000' match no row, so it is
            // handled like a sale without that customer. cust is reused in every later customer
            // lookup and bound as @customer_code.
            string cust = clsDBProcess.DBSelect("SELECT CUSTOMER_CODE FROM SALE_H " + Environment.NewLine +
                "WHERE HDATE = '" + EscapeSqlText(_hdate) + "' AND HNO = '" + EscapeSqlText(_hno) + "'  " + Environment.NewLine +
                "AND NOT (CUSTOMER_CODE = '10000000')", true);

            string currentEmployee = string.Empty;
            // CF124 value 7 chooses which SALE_H column names the staff member. The same column
            // name is spliced into the per-copy header query, so serverString and EMPNAME resolve
            // the same employee code.
            if (clsConfig.codevals("CF124", 7) == "1")
            {
                currentEmployee = "SERVER_EMPCODE";
            }
            else
            {
                currentEmployee = "REG_EMPCODE";
            }
            // This T-SQL batch loads the chosen employee code into @SERVER and returns its name
            // through F_GETEMPNAME. The column name is concatenated unescaped, but it can only be
            // one of the two literals set just above.
            string serverString = clsDBProcess.DBSelect(@"DECLARE @SERVER CHAR(6) " + Environment.NewLine +
                                                        @"SELECT @SERVER = (select " + currentEmployee + " FROM SALE_H " + Environment.NewLine +
                                                        @"WHERE HDATE = '" + EscapeSqlText(_hdate) + "' AND HNO = '" + EscapeSqlText(_hno) + "')  " + Environment.NewLine +
                                                        @"SELECT dbo.F_GETEMPNAME(@SERVER) ", true);
            // Point balance (addpoint minus usepoint) of the customer. It is printed as REMAINING
            // POINT in the customer point block.
            string pointB4 = clsDBProcess.DBSelect("select (addpoint - usepoint) as POINT from customer where customer_code = '" + EscapeSqlText(cust) + "'", true);
            // Points added on this sale. They are printed only when the parsed value is greater
            // than zero.
            string addedPoint = clsDBProcess.DBSelect("select addpoint from sale_h where hdate = '" + EscapeSqlText(_hdate) + "' and hno = '" + EscapeSqlText(_hno) + "'", true);
            ArrayList al = new ArrayList();
            string custname = "";
            string custcardno = "";
            // Name and card number are taken only when the query reports success (0) and returns
            // at least one row. In that case the first row's two columns are used; otherwise both
            // stay empty and the customer point block is skipped.
            if (clsDBProcess.DBSelect(@"select dbo.F_GETCUSTOMERNAME('" + EscapeSqlText(cust) + @"') AS NAME, CUSTOMER_CARD " +
                               "from customer where CUSTOMER_CODE = '" + EscapeSqlText(cust) + "'", al, true) == 0 && al.Count > 0)
            {
                custname = ((string[])al[0])[0];
                custcardno = ((string[])al[0])[1];
            }
            // Everything the caller already had in _al is discarded, so the list holds only this
            // receipt.
            _al.Clear();


            // Added once, before the copy loop, so it heads the whole list rather than each copy.
            _al.Add("CHECK");
            // Number of copies comes from CF120 value 3, and a blank value means one copy. A value
            // of "2" emits two full receipts into the same list.
            int _PrintQty = (string.IsNullOrEmpty(clsConfig.codevals("CF120", 3)) ? 1 : Convert.ToInt32(clsConfig.codevals("CF120", 3)));
            // A configured count of 0 is raised to 1 only when _type is empty. With a non-empty
            // _type and a count of 0 the loop never runs, and _al holds just "CHECK".
            if (_type == "" && _PrintQty == 0) _PrintQty = 1;
            // 계산서 출력

            for (int loopprint = 0; loopprint < _PrintQty; loopprint++)
            {
                // Each copy re-runs the whole query batch into a fresh DataSet, so every copy
                // reflects the database at the moment it is built.
                DataSet ds = new DataSet();
                StringBuilder sb = new StringBuilder();
                // The batch returns seven result sets in fixed order: 0 header, 1 main items (LNO
                // = 0), 2 sizes, 3 sub-lines, 4 modifiers, 5 tenders, 6 customer account totals.
                // Every ds.Tables[n] index below depends on this order.
                sb.AppendLine(@"SELECT dbo.F_GETEMPNAME(" + currentEmployee + ") AS EMPNAME ");
                sb.AppendLine(@"            , CHECK_LINK as CHECK_NO ");
                sb.AppendLine(@"            , dbo.F_GETTABLENAME(TAB_CODE) AS TABLENAME ");
                // SUBTOTAL is the header amount minus its discount, and TOTALDUE is TAMT taken as
                // stored.
                sb.AppendLine(@"            , (OH.AMT-OH.DC_AMT) as SUBTOTAL, TAX, TAX1, TAX2, TAX3, DEL_CHARGE_TAX, SURCHARGE_TAX , (TAMT) as TOTALDUE,SDC.BAS_DC,SDC.DC_AMT, OH.BUSI_TYPE ");
                sb.AppendLine(@"            , OH.SURCHARGE, OH.DEL_CHARGE, OH.TIP_AMT, OH.REG_DATE,OH.Coupon, OH.CAR_NUMBER, OH.TABLE_CHARGE, OH.SPROVIDER_CODE, OH.PAID, OH.PAYCARD ");
                sb.AppendLine(@"FROM SALE_H OH ");
                // Left join to the order-level discount rows (SALE_DID '0'). The header therefore
                // comes back once per such discount row, or once with null discount columns when
                // there is none.
                sb.AppendLine(@"LEFT OUTER JOIN SALE_DC SDC ON SDC.HDATE = OH.HDATE AND SDC.HNO = OH.HNO AND SDC.SALE_DID = '0' ");
                sb.AppendLine(@"WHERE OH.HDATE = @hdate AND OH.HNO = @hno");
                sb.AppendLine(@"");
                // A non-weighed item sold at quantity 0.5 is shown as one "(Half)" portion and
                // flagged HALF = 1. For example, SPRICE 10 with no discount prints quantity 1 at
                // price 5.
                sb.AppendLine(@"SELECT CASE WHEN ITEM.WEIGHTCHK =0 AND OD.QTY = 0.5 THEN 1 ELSE OD.QTY END AS QTY ");
                sb.AppendLine(@"            , CASE WHEN ITEM.WEIGHTCHK =0 AND OD.QTY = 0.5 THEN NAME1 + ' (Half)' ELSE NAME1 END AS NAME1 ");
                sb.AppendLine(@"            , CASE WHEN ITEM.WEIGHTCHK =0 AND OD.QTY = 0.5 AND ITEM.NAME2 <> '' AND ITEM.NAME2 IS NOT NULL THEN ITEM.NAME2 + ' (Half)' ELSE ITEM.NAME2 END AS NAME2 ");
                // The line's own discount amount is added back onto SPRICE before any halving. The
                // discount itself is printed separately through the DC_AMT column.
                sb.AppendLine(@"            , CASE WHEN ITEM.WEIGHTCHK =0 AND OD.QTY = 0.5 THEN (OD.SPRICE+ISNULL(SDC.DC_AMT,0)) * 0.5 ELSE (OD.SPRICE+ISNULL(SDC.DC_AMT,0)) END AS PRICE ");
                sb.AppendLine(@"            , LNO, SDC.DC_AMT, BD.NAME, BD.FILED1, BD.FILED2, OD.SNO, ITEM.WEIGHTCHK, OD.SPRICE - OD.PRICE AS MPRICE ");
                sb.AppendLine(@"            , CASE WHEN ITEM.WEIGHTCHK =0 AND OD.QTY = 0.5 THEN 1 ELSE 0 END AS HALF, OD.IsEntertainer,SUBSTRING(ITEM.UNIT,3,3) UnitCode, OD.TAX1, OD.TAX2, OD.TAX3 ");
                sb.AppendLine(@"from SALE_D OD ");
                sb.AppendLine(@"JOIN ITEM ON OD.ITEM_SUBMENU = ITEM.ITEM_CODE");
                sb.AppendLine(@"LEFT OUTER JOIN SALE_DC SDC ON OD.HDATE = SDC.HDATE AND OD.HNO = SDC.HNO AND SDC.SALE_DID = OD.SNO");
                // BAS_DC is split into a two-character BASH_CODE and a three-character BASD_CODE
                // so the discount's BAS_D row and name can be joined.
                sb.AppendLine(@"LEFT OUTER JOIN BAS_D BD ON BD.BASH_CODE = LEFT(SDC.BAS_DC, 2) AND BD.BASD_CODE = RIGHT(SDC.BAS_DC, 3)");
                sb.AppendLine(@"WHERE OD.HDATE = @hdate AND OD.HNO = @hno AND LNO = 0");
                sb.AppendLine(@"");
                // Size names for each line, ordered by LNO. The join matches ItemSize against
                // BASH_CODE concatenated with BASD_CODE.
                sb.AppendLine(@"SELECT OD.HDATE, OD.HNO, OD.SNO, OD.LNO, BD.NAME AS NAME ");
                sb.AppendLine(@"FROM SALE_D OD");
                sb.AppendLine(@"JOIN ITEM_SIZE MS ON OD.ITEM_CODE = MS.ItemCode AND MS.SizeCode=OD.ItemSize");
                sb.AppendLine(@"JOIN BAS_D BD ON OD.ItemSize = BD.BASH_CODE + CONVERT(VARCHAR, BD.BASD_CODE)");
                sb.AppendLine(@"WHERE OD.HDATE = @hdate AND OD.HNO = @hno");
                sb.AppendLine(@"ORDER BY OD.LNO");
                sb.AppendLine(@"");
                // Sub-lines (LNO other than 0) with their own quantity and price. They are read by
                // the item print helpers, not by this method.
                sb.AppendLine(@"SELECT OD.QTY,NAME1,ITEM.NAME2,OD.PRICE,LNO,OD.SNO ");
                sb.AppendLine(@" FROM SALE_D OD ");
                sb.AppendLine(@"JOIN ITEM ON OD.ITEM_SUBMENU = ITEM.ITEM_CODE ");
                sb.AppendLine(@"WHERE HDATE = @hdate AND HNO = @hno AND NOT(LNO = 0)");
                sb.AppendLine(@"");
                sb.AppendLine(@"SELECT OM.HDATE, OM.HNO, OM.SNO, OM.LNO");
                // The modifier code pair '9999'/'999999' prints the free-text
                // MODIFIER_ENTITY_UNAME instead of the catalog modifier name. Every modifier name
                // is prefixed with its BAS_D name and " - ".
                sb.AppendLine(@"     , BD.NAME + ' - ' +  CASE WHEN OM.MODIFIER_HCODE = '9999' AND OM.MODIFIER_ECODE = '999999' THEN MODIFIER_ENTITY_UNAME ELSE MODE.NAME END  AS NAME ");
                sb.AppendLine(@"FROM SALE_M OM");
                sb.AppendLine(@"JOIN MODIFIER_ENTITY MODE ON OM.MODIFIER_ECODE = MODE.MODIFIER_ECODE");
                sb.AppendLine(@"JOIN ITEM ON MODE.ITEM_CODE = ITEM.ITEM_CODE");
                sb.AppendLine(@"JOIN BAS_D BD ON OM.ADDITIONAL_CODE = BD.BASH_CODE + CONVERT(VARCHAR(4), BD.BASD_CODE)");
                sb.AppendLine(@"WHERE OM.HDATE = @hdate AND OM.HNO = @hno");
                sb.AppendLine(@"ORDER BY OM.TNO");
                sb.AppendLine(@"");
                sb.AppendLine(@"SELECT * FROM (");
                // Tender rows for the sale. RE_AMT, the remaining credit, is filled only for rows
                // whose pay-type name is 'GIFT', because of the join condition on CREDIT.
                sb.AppendLine(@"SELECT BD.NAME, BD.FILED20, APPAMT, APPTYPE, IDSTR, APPNO");
                sb.AppendLine(@"     , CARDCOMPANY_NAME, (CR.IS_AMT - CR.US_AMT) AS RE_AMT");
                sb.AppendLine(@"     , COMPANYNO, IN_NAME, EXPDATE, CARDCOMPANY_CODE, CARDSWIP, FIELD13");
                sb.AppendLine(@"     , RECALL_END, SNO, CANCEL_SNO, CASH_PAID, CASH_CHANGE, OA.CurrencyCode, OA.CurrencyConvRate, B.[NAME] Currency ");
                sb.AppendLine(@"FROM SALE_AC OA");
                sb.AppendLine(@"JOIN BAS_D BD ON OA.PAY_TYPE = BASH_CODE+CONVERT(VARCHAR(4),BASD_CODE)");
                sb.AppendLine(@"LEFT OUTER JOIN CREDIT CR ON CR.CREDIT_NO = OA.IDSTR AND BD.NAME = 'GIFT' ");
                sb.AppendLine(@"LEFT JOIN BAS_D B ON B.BASH_CODE+CONVERT(varchar,B.BASD_CODE)=OA.CurrencyCode");
                sb.AppendLine(@"WHERE OA.HDATE = @hdate AND OA.HNO = @hno ) AS A ");
                // Sales keeps live, uncancelled tenders and Void keeps cancelled ones. Adjust and
                // Refund add no filter, so they list every tender row, recalled or not.
                switch (_enmPrintType)
                {
                    case PrintTypeEnum.Sales:
                        sb.AppendLine(@"WHERE A.RECALL_END IS NULL AND A.CANCEL_SNO = 0");
                        break;
                    case PrintTypeEnum.Void:
                        sb.AppendLine(@"WHERE A.RECALL_END IS NULL AND A.CANCEL_SNO <> 0");
                        break;
                }
                sb.AppendLine(@"ORDER BY A.SNO");
                sb.AppendLine();
                // Result set 6 holds per-customer account totals, with RECEIVABLE equal to the sum
                // of CMM13 minus the sum of CMM15. Nothing in this method reads it.
                sb.AppendLine(@"SELECT SUM(CMM13) AS ACCOUNT, SUM(CMM15) AS ACCOUNTSETTLEMENT, (SUM(CMM13) - SUM(CMM15)) AS RECEIVABLE");
                sb.AppendLine(@"FROM CMM");
                sb.AppendLine(@"WHERE CUSTOMER_CODE = @customer_code");
                sb.AppendLine(@"GROUP BY CUSTOMER_CODE");

                System.Data.SqlClient.SqlCommand oCmd = new System.Data.SqlClient.SqlCommand();
                // Each parameter's Value is set to the raw string, and the three names match the
                // @hdate, @hno and @customer_code placeholders in the batch.
                oCmd.Parameters.AddWithValue("@hdate", System.Data.SqlDbType.Char).Value = _hdate;
                oCmd.Parameters.AddWithValue("@hno", System.Data.SqlDbType.Char).Value = _hno;
                oCmd.Parameters.AddWithValue("@customer_code", System.Data.SqlDbType.Char).Value = cust;
                oCmd.CommandText = sb.ToString();

                // Any non-zero result counts as a failure. It logs and returns from the whole
                // method, leaving in _al whatever earlier copies already added.
                if (clsDBProcess.DBSelect(oCmd, ds, true) != 0)
                {
                    clsUtil.writeerrlog("Error");
                    return;
                }

                double total_discount = 0;
                double total_sp_discount = 0;
                string sp_discount_name = string.Empty;

                // Each header row carries at most one order-level discount. "DC000" feeds the cash
                // discount and any other code is the special discount. Both are plain assignments,
                // so with several rows the last one of each kind wins. A row with no discount has
                // an empty BAS_DC, takes the else branch and leaves sp_discount_name empty.
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    if (dr["BAS_DC"].ToString() == "DC000")
                    {
                        total_discount = clsUtil.str2float(dr["DC_AMT"].ToString());
                    }
                    else
                    {
                        total_sp_discount = clsUtil.str2float(dr["DC_AMT"].ToString());
                        sp_discount_name = dr["BAS_DC"].ToString();
                    }
                }

                // All header figures come from row 0. When several discount rows exist, these
                // columns repeat the same SALE_H values in every row.
                string tax = clsUtil.str2float(ds.Tables[0].Rows[0]["TAX"].ToString()).ToString(dFormat);
                string total = clsUtil.str2float(ds.Tables[0].Rows[0]["TOTALDUE"].ToString()).ToString(dFormat);
                string sub = clsUtil.str2float(ds.Tables[0].Rows[0]["SUBTOTAL"].ToString()).ToString(dFormat);
                string surcharge = clsUtil.str2float(ds.Tables[0].Rows[0]["SURCHARGE"].ToString()).ToString(dFormat);
                string deliverycharge = clsUtil.str2float(ds.Tables[0].Rows[0]["DEL_CHARGE"].ToString()).ToString(dFormat);
                string busitype = ds.Tables[0].Rows[0]["BUSI_TYPE"].ToString();
                string tipamt = clsUtil.str2float(ds.Tables[0].Rows[0]["TIP_AMT"].ToString()).ToString(dFormat);
                string empname = ds.Tables[0].Rows[0]["EMPNAME"].ToString();
                // Indented dashed rule placed above the card authorised amount and the cash paid
                // lines.
                string linemessage = "  ----------------------------------------";
                _al.Add("PRTF(@)");
                _al.Add("PRTF(ALIGN,C)");
                // CF120 value 1 = "1" prints stored image 0 centred above the store name.
                if (clsConfig.codevals("CF120", 1) == "1")
                {
                    //--프린터 옵션 로고 자르기
                    _al.Add("PRTF(ALIGN,C)");
                    _al.Add("PRTF(IMAGE, 0)");
                }
                _al.Add("PRTF(ALIGN,C)");
                _al.Add("PRTF(BOLD1,1)");
                _al.Add("PRTF(FONT,5)");
                _al.Add(clsConfig.codevals("CF100", 1));       //--store name
                _al.Add("PRTF(FONT,0)");

                // 세부주소
                if (clsConfig.codevals("CF100", 4).Length > 0)
                {
                    _al.Add(clsConfig.codevals("CF100", 4));
                }
                // 도시, 주, 우편번호
                if ((clsConfig.codevals("CF100", 11).Length > 0) || (clsConfig.codevals("CF100", 12).Length > 0) || (clsConfig.codevals("CF100", 5).Length > 0))
                {
                    _al.Add(clsConfig.codevals("CF100", 11) + " " +        //--city
                            clsConfig.codevals("CF100", 12) + " " +       //--state 
                            clsConfig.codevals("CF100", 5)        //--zip code
                            );
                }

                if (clsConfig.codevals("CF100", 6).Length > 0)
                {
                    _al.Add(clsConfig.codevals("CF100", 6));
                }

                _al.Add("");

                // The approval timestamp is read by fixed positions as yyyyMMddHHmmss, so it needs
                // at least 14 characters. It is printed month/day/year with the time.
                if (_pay.vncode == "VN106" && !string.IsNullOrEmpty(_pay.strappdate))
                {
                    string appdate = _pay.strappdate;

                    string ryear = appdate.Substring(0, 4);
                    string rmonth = appdate.Substring(4, 2);
                    string rday = appdate.Substring(6, 2);
                    string rhour = appdate.Substring(8, 2);
                    string rmin = appdate.Substring(10, 2);
                    string rsec = appdate.Substring(12, 2);

                    // On a refund the same timestamp is labelled as the original sale's time.
                    if (_enmPrintType == PrintTypeEnum.Refund)
                    {
                        _al.Add("Original Sale: " + rmonth + "/" + rday + "/" + ryear + " " + rhour + ":" + rmin + ":" + rsec);

                    }
                    else
                    {
                        _al.Add(rmonth + "/" + rday + "/" + ryear + " " + rhour + ":" + rmin + ":" + rsec);
                    }
                    _al.Add("");
                    // Merchant and terminal IDs share one line, split to the left and right edges
                    // of the 42 columns.
                    _al.Add(aligndouble("MID : " + _pay.MerchantID, "TID : " + _pay.TerminalID, totallength));
                }
                else
                {
                    _al.Add("");
                }

                // Demo activations get a banner wrapped between the REVR 1 and REVR 0 directives,
                // in large bold font.
                if (POPsMiddleEast_Certify.Helper.ActiviationHelper.GetInfo().Type == KeyStatus.Demo)
                {
                    string REVERSE = "REVR";
                    _al.Add("PRTF(" + REVERSE + ",1)");
                    _al.Add("PRTF(FONT,5)");
                    _al.Add("PRTF(BOLD1,1)");
                    _al.Add("This is demo version.");
                    _al.Add("");
                    _al.Add("PRTF(" + REVERSE + ",0)");
                }

                _al.Add("PRTF(BOLD1,2)");
                _al.Add("PRTF(FONT,2)");
                // Title per print type. Any other enum value prints no title line.
                switch (_enmPrintType)
                {
                    case PrintTypeEnum.Sales: _al.Add("Receipt"); break;
                    case PrintTypeEnum.Adjust: _al.Add("Tip Adjust"); break;
                    case PrintTypeEnum.Void: _al.Add("Voided"); break;
                    case PrintTypeEnum.Refund: _al.Add("Refund"); break;
                }

                // Reprints add an upper-case "REPRINT" line under the title in normal font.
                if (Reprint)
                {
                    _al.Add("");
                    _al.Add("PRTF(BOLD1,0)");
                    _al.Add("PRTF(FONT,0)");
                    _al.Add(("Reprint").ToUpper());
                }

                _al.Add("PRTF(BOLD1,0)");
                _al.Add("PRTF(FONT,0)");


                _al.Add("PRTF(ALIGN,L)");
                _al.Add("");

                // Unless CF120 value 19 is "1", the masked check number is printed large and
                // centred.
                if (clsConfig.codevals("CF120", 19) != "1")
                {
                    _al.Add("PRTF(BOLD1,2)");
                    _al.Add("PRTF(FONT,2)");
                    _al.Add("PRTF(ALIGN,C)");
                    _al.Add(MaskCheckNo(ds.Tables[0].Rows[0]["CHECK_NO"].ToString()));
                    _al.Add("PRTF(FONT,0)");
                    _al.Add("PRTF(BOLD1,0)");
                    _al.Add("PRTF(ALIGN,L)");
                    _al.Add("");
                }

                // Empty left text puts the POS ID against the right edge.
                _al.Add(aligndouble("", "POS ID : " + clsUtil.getposid(), totallength));


                _al.Add("PRTF(BOLD1,1)");
                _al.Add("PRTF(FONT,2)");

                string check;

                // Business type "E" prints EAT IN and "R" prints DELIVERY. Any other type prints
                // the table name from the header.
                if (ds.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "E")
                    check = "EAT IN";
                else if (ds.Tables[0].Rows[0]["BUSI_TYPE"].ToString() == "R")
                    check = "DELIVERY";
                else
                    check = ds.Tables[0].Rows[0]["TABLENAME"].ToString();
                // Same CF124 value 7 test as above. Both branches name the staff member from the
                // same SALE_H column.
                if (clsConfig.codevals("CF124", 7) == "1")
                {
                    _al.Add(aligndouble(check, serverString, totallength));
                }
                else
                {
                    _al.Add(aligndouble(check, ds.Tables[0].Rows[0]["EMPNAME"].ToString(), totallength));
                }
                _al.Add("PRTF(BOLD1,0)");
                _al.Add("PRTF(FONT,0)");

                _al.Add(line);
                /////Sales Summary START
                if (clsConfig.codevals("CF124", 6) == "1")
                {
                    // CF120 value 2 chooses the one-line (F1100) or two-line (F1101) item layout,
                    // and CF120 value 10 = "1" picks the second variant of each. Any other layout
                    // value prints no items, only the separator after them.
                    switch (clsConfig.codevals("CF120", 2))
                    {
                        case "F1100":
                            if (clsConfig.codevals("CF120", 10) == "1")
                            {
                                Item_Print2(ds, _al, _enmPrintType, "R");
                            }
                            else
                            {
                                Item_Print(ds, _al, _enmPrintType, "R");
                            }
                            break;
                        case "F1101":
                            if (clsConfig.codevals("CF120", 10) == "1")
                            {
                                Item_2Line_Print2(ds, _al, _enmPrintType);
                            }
                            else
                            {
                                Item_2Line_Print(ds, _al, _enmPrintType);
                            }
                            break;
                    }
                    _al.Add(line);
                }
                else
                {
                    // When item printing is turned off by CF124 value 6, only a bold heading
                    // appears and the totals follow directly.
                    _al.Add("PRTF(BOLD1,1)");
                    _al.Add("PRTF(FONT,1)");
                    _al.Add("Sales Summary");
                    _al.Add("PRTF(BOLD1,0)");
                    _al.Add("PRTF(FONT,0)");
                }
                //////Sales Summary END
                //////////////////////////////////////////////////////////Gross Discount
                _al.Add("PRTF(BOLD1,1)");
                // This block runs before the item-level discounts are added in below. It therefore
                // shows only the order-level amounts read from the header rows.
                if ((total_discount != 0) || (total_sp_discount != 0))
                {
                    if (sp_discount_name != "")
                    {
                        // The special discount's BAS_DC code is itself used as a config code:
                        // value 1 as a percentage and value 2 as a fixed amount. If both are set,
                        // the fixed amount text replaces the percentage text in desc.
                        string percent = clsConfig.codevals(sp_discount_name, 1);
                        string value = clsConfig.codevals(sp_discount_name, 2);
                        string desc = "";

                        if (percent != "")
                        {
                            desc = "(" + clsUtil.str2float(percent).ToString() + "%)";
                        }
                        if (value != "")
                        {
                            desc = "(" + clsUtil.str2float(value).ToString(dFormat) + ")";
                        }
                        if (desc != "")
                        {
                            // The line appears only when either config value is set. It is
                            // labelled with codeval of the discount code and shows the header's
                            // special discount amount, negated.
                            _al.Add(aligndouble(clsConfig.codeval(sp_discount_name), string.Empty, "-" + total_sp_discount.ToString(dFormat), totallength));
                        }
                    }
                    if (total_discount != 0)
                    {
                        // Shows only the header "DC000" amount, because the item discounts are
                        // summed into total_discount after this line.
                        _al.Add(aligndouble("Cash Discount", " :", "-" + total_discount.ToString(dFormat), totallength));
                    }
                }
                // Adds each item's discount into total_discount, treating an empty DC_AMT as 0 and
                // skipping zeros.
                foreach (DataRow dr in ds.Tables[1].Rows)
                {
                    if (clsUtil.str2float(string.IsNullOrEmpty(dr["DC_AMT"].ToString()) ? "0" : dr["DC_AMT"].ToString()) != 0)
                    {
                        // Weighed items (WEIGHTCHK "1") count their discount once, whatever the
                        // weight.
                        if (dr["WEIGHTCHK"].ToString() == "1")
                        {
                            total_discount += clsUtil.str2float(dr["DC_AMT"].ToString());

                        }
                        else
                        {
                            // Other items scale by quantity. DC_AMT 1.50 with QTY 2 adds 3.00, and
                            // a half portion arrives here as QTY 1 from the query.
                            total_discount += clsUtil.str2float(dr["DC_AMT"]) * clsUtil.str2float(dr["QTY"]);
                        }
                    }
                }

                if ((total_discount != 0) || (total_sp_discount != 0))
                {
                    // The combined figure is header cash discount plus item discounts plus the
                    // special discount. For example, 2.00 + 3.00 + 1.00 prints -6.00.
                    _al.Add(aligndouble("Discount Total", " :", "-" + (total_discount + total_sp_discount).ToString(dFormat), totallength));
                }

                //////////////////////////////////////////////////////////Gross Discount
                _al.Add(aligndouble("Sub Total", " : ", sub, totallength));
                // Surcharge and gratuity lines appear only when the parsed amount is positive.
                if (clsUtil.str2float(surcharge) > 0)
                {
                    _al.Add(aligndouble("Surcharge", " : ", surcharge, totallength));
                }
                // Delivery sales always get a delivery charge line, even when the charge is zero.
                if (busitype == "R")
                {
                    _al.Add(aligndouble("Delivery Charge", " : ", deliverycharge, totallength));
                }
                if (clsUtil.str2float(tipamt) > 0)
                {
                    _al.Add(aligndouble("Gratuity", " : ", tipamt, totallength));
                }
                // Index in _al of the REMAINING POINT line, or -1 when no point block was printed.
                // A house-account tender later uses it to remove that line.
                int iPoint = -1;
                _al.Add(aligndouble("TAX", " : ", tax, totallength));
                _al.Add("PRTF(BOLD1,0)");

                // Void and Refund receipts print no AMOUNT DUE line.
                if (_enmPrintType != PrintTypeEnum.Void && _enmPrintType != PrintTypeEnum.Refund)
                {
                    _al.Add(line);
                    _al.Add("PRTF(FONT,1)");
                    _al.Add(aligndouble("AMOUNT DUE", " : ", total, totallength));
                }
                _al.Add("PRTF(FONT,0)");
                _al.Add("PRTF(BOLD1,0)");
                // The point block is printed only when the customer lookup produced a card number.
                if (!string.IsNullOrEmpty(custcardno))
                {
                    _al.Add(line);
                    _al.Add("PRTF(BOLD1,1)");
                    _al.Add("CUSTOMER POINT INFORMATION");
                    _al.Add("PRTF(ALIGN,L)");
                    _al.Add("PRTF(BOLD1,0)");
                    _al.Add(aligndouble("  CUSTOMER NUMBER", " : ", custcardno, totallength));
                    _al.Add(aligndouble("  CUSTOMER NAME", " : ", custname, totallength));
                    if (clsUtil.str2float(addedPoint) > 0)
                    {
                        _al.Add(aligndouble("  ADDED POINT", " : ", clsUtil.str2float(addedPoint).ToString(dFormat), totallength));
                    }
                    _al.Add(aligndouble("  REMAINING POINT", " : ", clsUtil.str2float(pointB4).ToString(dFormat), totallength));
                    // Records the index of the REMAINING POINT line just added. Later appends do
                    // not shift it, so the house-account branch can remove it by index.
                    iPoint = _al.Count - 1;
                    _al.Add("PRTF(FONT,0)");
                    _al.Add("PRTF(BOLD1,0)");
                }
                double totalothercurrency = 0;
                // Multi-delivery receipts skip the tenders, gift-card info, pager, date, footer
                // and barcode. They still get the copy label and cut added after this block.
                if (!isMultiDelivery)
                {
                    // One block per tender row in SNO order. The BAS_D pay-type name, upper-cased,
                    // selects the layout.
                    foreach (DataRow dr in ds.Tables[5].Rows)
                    {
                        switch (dr["NAME"].ToString().ToUpper())
                        {
                            case "CARD":
                            case "CARD1":
                                #region card
                                // Swiped is written onto _pay here, before the tip block below
                                // reads it for this row.
                                _pay.Swiped = (dr["CARDSWIP"].ToString() == "S");
                                _pay.strcodeCP = dr["CARDCOMPANY_CODE"].ToString();

                                bool ShowRefund = false;
                                _pay.strcodeCP = dr["CARDCOMPANY_CODE"].ToString();
                                // CF120 value 7 is an amount threshold, and blank or non-positive
                                // disables it.
                                double amt = (string.IsNullOrEmpty(clsConfig.codevals("CF120", 7)) ? 0 : clsUtil.str2float(clsConfig.codevals("CF120", 7)));
                                if (amt > 0)
                                {
                                    // A card amount below the threshold sets ShowRefund, which
                                    // prints strSignExempt instead of a signature line. With
                                    // threshold 25, an APPAMT of 18.40 prints the exempt text.
                                    if (clsUtil.str2float(dr["APPAMT"].ToString()) < (string.IsNullOrEmpty(clsConfig.codevals("CF120", 7)) ? 0 : clsUtil.str2float(clsConfig.codevals("CF120", 7))))
                                    {
                                        ShowRefund = true;
                                    }
                                }
                                else
                                {
                                    ShowRefund = false;
                                }


                                _al.Add("PRTF(FONT,0)");
                                _al.Add(line);
                                _al.Add("PRTF(FONT,1)");

                                // APPTYPE "2" prints the approved amount negated, here and on the
                                // AUTHORIZED AMOUNT line.
                                if (dr["apptype"].ToString() == "2")
                                {
                                    _al.Add(aligndouble((_pay.TenderType) + " " + dr["NAME"].ToString(), " : ", (clsUtil.str2float(dr["APPAMT"].ToString()) * -1).ToString(dFormat), totallength));
                                }
                                else
                                {
                                    _al.Add(aligndouble((_pay.TenderType) + " " + dr["NAME"].ToString(), " : ", clsUtil.str2float(dr["APPAMT"].ToString()).ToString(dFormat), totallength));
                                }
                                _al.Add("PRTF(FONT,0)");

                                if (!string.IsNullOrEmpty(dr["IDSTR"].ToString()))
                                {
                                    if (_pay.vncode == "VN106")
                                    {
                                        // Only the last four digits from creditlast4digit are
                                        // shown, behind a row of asterisks. The label depends on
                                        // the vendor code.
                                        _al.Add(aligndouble("  " + _pay.TranType + " " + _pay.strcpname, " : ", "********" + CreditInfo.creditlast4digit(dr["IDSTR"].ToString()), totallength));
                                    }
                                    else
                                    {
                                        _al.Add(aligndouble("  Account No", " : ", "************" + CreditInfo.creditlast4digit(dr["IDSTR"].ToString()), totallength));
                                    }
                                }

                                if (!string.IsNullOrEmpty(dr["EXPDATE"].ToString()))
                                {
                                    // The expiry is always printed as XX/XX when present, never
                                    // the stored value.
                                    _al.Add(aligndouble("  Expiration Date", " : ", "XX/XX", totallength));
                                }

                                // Card holder name is printed only when CF120 value 17 is "1".
                                if (!string.IsNullOrEmpty(dr["IN_NAME"].ToString()) && clsConfig.codevals("CF120", 17) == "1")
                                {
                                    _al.Add(aligndouble("  Card Holder", " : ", dr["IN_NAME"].ToString(), totallength));
                                }
                                if (!string.IsNullOrEmpty(dr["CardCompany_Name"].ToString()) && _pay.vncode != "VN106")
                                {
                                    _al.Add(aligndouble("  Card Brand", " : ", dr["CardCompany_Name"].ToString(), totallength));
                                }

                                if (!string.IsNullOrEmpty(dr["APPNO"].ToString()))
                                {
                                    string ss = dr["APPNO"].ToString();

                                    // Approval numbers longer than 12 characters keep only their
                                    // last 12. For example, a 15-character value drops its first
                                    // 3.
                                    if (ss.Length > 12)
                                    {
                                        ss = ss.Substring(ss.Length - 12, 12);
                                    }

                                    if (_pay.vncode == "VN106")
                                    {
                                        _al.Add(aligndouble("  APPROVAL", " : ", ss, totallength));
                                    }
                                    else
                                    {
                                        _al.Add(aligndouble("  TroutD No", " : ", ss, totallength));
                                    }

                                }

                                _al.Add("PRTF(FONT,0)");
                                _al.Add("PRTF(BOLD1,1)");
                                _al.Add(linemessage);
                                if (dr["apptype"].ToString() == "2")
                                {
                                    _al.Add(aligndouble("  AUTHORIZED AMOUNT", " : ", (clsUtil.str2float(dr["APPAMT"].ToString()) * -1).ToString(dFormat), totallength));
                                }
                                else
                                {
                                    _al.Add(aligndouble("  AUTHORIZED AMOUNT", " : ", clsUtil.str2float(dr["APPAMT"].ToString()).ToString(dFormat), totallength));
                                }

                                // Cash back comes from _pay rather than from the row, so it is
                                // printed after every card row when positive.
                                if (_pay.dCashback > 0)
                                {
                                    _al.Add(aligndouble("  CASH BACK", " : ", _pay.dCashback.ToString(dFormat), totallength));
                                }

                                _al.Add("PRTF(BOLD1,0)");

                                //check config on use SVC or no
                                if (clsConfig.codevals("CF120", 8) != "1")
                                {
                                    // When tips are enabled by CF120 value 8, only swiped sales
                                    // that are not refunds or voids get the TIP/TOTAL area.
                                    if (_pay.Swiped && _enmPrintType != PrintTypeEnum.Refund && _enmPrintType != PrintTypeEnum.Void)
                                    {
                                        // A tip already paid is printed with the total. Otherwise
                                        // blank TIP and TOTAL lines are left for writing in.
                                        if (_pay.dpayedsvr > 0)
                                        {
                                            _al.Add("");
                                            _al.Add("PRTF(ALIGN,R)");
                                            _al.Add("PRTF(FONT,2)");

                                            _al.Add("PRTF(LINE,2)");
                                            _al.Add(aligndouble("TIP", _pay.dpayedsvr.ToString(dFormat), 15));
                                            _al.Add("PRTF(LINE,0)");

                                            _al.Add("");

                                            _al.Add("PRTF(LINE,2)");
                                            _al.Add(aligndouble("TOTAL", total, 15));
                                            _al.Add("");
                                            _al.Add("PRTF(ALIGN,L)");
                                            _al.Add("");
                                            _al.Add("PRTF(LINE,0)");
                                            _al.Add("PRTF(FONT,0)");
                                        }
                                        else
                                        {
                                            _al.Add("");
                                            _al.Add("PRTF(ALIGN,R)");
                                            _al.Add("PRTF(FONT,2)");
                                            _al.Add("PRTF(LINE,2)");
                                            _al.Add("TIP " + new string(' ', 8));
                                            _al.Add("PRTF(LINE,0)");

                                            _al.Add("");

                                            _al.Add("PRTF(LINE,2)");
                                            _al.Add("TOTAL " + new string(' ', 8));
                                            _al.Add("");
                                            _al.Add("PRTF(ALIGN,L)");
                                            _al.Add("");
                                            _al.Add("PRTF(LINE,0)");
                                            _al.Add("PRTF(FONT,0)");
                                        }
                                    }
                                }

                                // The signature area is printed only on the merchant copy
                                // (Customer false).
                                if (!Customer)
                                {
                                    // Sales print strAgreementMsg and refunds print strRefundMsg
                                    // above a SIGN line. Cards under the CF120 value 7 threshold
                                    // get strSignExempt instead.
                                    if (!ShowRefund)
                                    {
                                        _al.Add("PRTF(ALIGN,C)");
                                        if (_enmPrintType == PrintTypeEnum.Refund)
                                        {
                                            _al.Add(strRefundMsg);
                                        }
                                        else
                                        {
                                            _al.Add(strAgreementMsg);
                                        }

                                        _al.Add("PRTF(ALIGN,L)");
                                        _al.Add("");
                                        _al.Add("PRTF(FONT,2)");
                                        _al.Add("PRTF(LINE,2)");
                                        _al.Add("SIGN : " + new string(' ', 14));
                                        _al.Add("PRTF(LINE,0)");
                                        _al.Add("PRTF(FONT,0)");

                                        _al.Add("PRTF(ALIGN,C)");
                                        // The customer name under the signature is also gated by
                                        // CF120 value 17.
                                        if (!string.IsNullOrEmpty(_pay.CustomerName) && clsConfig.codevals("CF120", 17) == "1")
                                        {
                                            _al.Add(_pay.CustomerName);
                                        }
                                        _al.Add("PRTF(ALIGN,L)");
                                    }
                                    else
                                    {
                                        _al.Add("PRTF(ALIGN,C)");
                                        _al.Add(strSignExempt);

                                        _al.Add("PRTF(ALIGN,L)");
                                    }
                                    _al.Add("PRTF(FONT,2)");

                                }
                                else
                                {
                                    // The customer copy of a card refund shows only the refund
                                    // message.
                                    if (_enmPrintType == PrintTypeEnum.Refund)
                                    {
                                        _al.Add("PRTF(ALIGN,C)");
                                        _al.Add("");
                                        _al.Add(strRefundMsg);

                                        _al.Add("PRTF(ALIGN,L)");
                                        _al.Add("");

                                    }
                                }
                                // Set on every card row, making the VN106 refund-policy text
                                // appear on this copy and on later ones.
                                chkCheckTax = true;

                                #endregion
                                break;
                            case "GIFT":
                                #region Gift
                                _al.Add("PRTF(FONT,0)");
                                _al.Add(line);
                                _al.Add("PRTF(FONT,1)");
                                // Gift tender shows the amount and the card number unmasked.
                                _al.Add(aligndouble("GIFT", string.Empty, clsUtil.str2float(dr["APPAMT"].ToString()).ToString(dFormat), totallength));

                                _al.Add("PRTF(FONT,0)");
                                _al.Add(aligndouble("  GIFT CARD NO : ", string.Empty, dr["IDSTR"].ToString(), totallength));

                                // For vncode VN200 the balance comes from the CREDIT join
                                // (RE_AMT). For any other vncode the caller's remBalance is
                                // printed.
                                if (vncode.ToUpper() == "VN200")
                                {
                                    _al.Add(aligndouble("  REMAINING BALANCE : ", string.Empty, clsUtil.str2float(dr["RE_AMT"].ToString()).ToString(dFormat), totallength));
                                }
                                else
                                {
                                    _al.Add(aligndouble("  REMAINING BALANCE : ", string.Empty, clsUtil.str2float(remBalance).ToString(dFormat), totallength));
                                }
                                _al.Add("PRTF(FONT,0)");

                                #endregion
                                break;
                            case "POINT":
                                #region Point
                                _al.Add("PRTF(FONT,0)");
                                _al.Add(line);

                                // If the customer's point balance comes back empty, continue moves
                                // to the next tender row, so the POINT amount line is not printed.
                                // The separator already added stays.
                                string pointAFTER = clsDBProcess.DBSelect("select (addpoint - usepoint) from customer where customer_code = '" + EscapeSqlText(cust) + "'", true);
                                string cardnos = clsDBProcess.DBSelect(@"SELECT dbo.F_GETCUSTOMERNAME('" + EscapeSqlText(cust) + @"')", true);
                                if (string.IsNullOrEmpty(pointAFTER))
                                    continue;

                                _al.Add("PRTF(FONT,1)");
                                _al.Add(aligndouble("POINT", string.Empty, clsUtil.str2float(dr["APPAMT"].ToString()).ToString(dFormat), totallength));
                                _al.Add("PRTF(FONT,0)");
                                #endregion
                                break;
                            case "CASH":
                                #region cash
                                _al.Add("PRTF(FONT,0)");
                                _al.Add(line);
                                // Cash rows print the tendered amount, then paid and change only
                                // when each is positive.
                                totalothercurrency += clsUtil.str2float(dr["APPAMT"].ToString());
                                double cashpaid = clsUtil.str2float(dr["APPAMT"].ToString());

                                _al.Add("PRTF(FONT,1)");
                                _al.Add(aligndouble(dr["NAME"].ToString(), string.Empty, clsUtil.str2float(dr["APPAMT"].ToString()).ToString(dFormat), totallength));
                                if (clsUtil.str2float(dr["CASH_PAID"].ToString()) > 0)
                                {
                                    _al.Add("PRTF(FONT,0)");
                                    _al.Add(linemessage);
                                    _al.Add(aligndouble("PAID AMOUNT(CASH)", " : " ,clsUtil.str2float(dr["CASH_PAID"].ToString()).ToString(dFormat), totallength));
                                }

                                if (clsUtil.str2float(dr["CASH_CHANGE"].ToString()) > 0)
                                {
                                    _al.Add(aligndouble("CHANGE", " : ", clsUtil.str2float(dr["CASH_CHANGE"].ToString()).ToString(dFormat), totallength));
                                }
                                #endregion
                                break;
                            default:
                                #region other
                                _al.Add("PRTF(FONT,0)");
                                _al.Add(line);
                                _al.Add("PRTF(FONT,1)");
                                // When the pay type's FILED20 is filled, getmsg turns it into the
                                // label. Otherwise the BAS_D name is used.
                                if (dr["FILED20"] != null && !string.IsNullOrEmpty(dr["FILED20"].ToString()))
                                {
                                    _al.Add(aligndouble(clsConfig.getmsg(dr["FILED20"].ToString()), string.Empty, clsUtil.str2float(dr["APPAMT"].ToString()).ToString(dFormat), totallength));
                                }
                                else
                                {
                                    _al.Add(aligndouble(dr["NAME"].ToString(), string.Empty, clsUtil.str2float(dr["APPAMT"].ToString()).ToString(dFormat), totallength));
                                }
                                #endregion
                                // For a house account, the balance is the sum of all PY104 tender
                                // amounts across this customer's sales.
                                if (dr["NAME"].ToString() == "HOUSE ACCOUNT")
                                {
                                    _al.Add("PRTF(FONT,0)");
                                    string balAcc = clsDBProcess.DBSelect(String.Format(@"select sum(ac.APPAMT) from SALE_AC ac inner join SALE_H h on h.HDATE = ac.HDATE and h.HNO = ac.HNO where ac.PAY_TYPE='PY104' and h.CUSTOMER_CODE='{0}'", EscapeSqlText(cust)), true);
                                    _al.Add(aligndouble("  BALANCE", string.Empty, clsUtil.str2float(balAcc).ToString(dFormat), totallength));
                                    if (iPoint >= 0)
                                    {
                                        // The point line recorded in iPoint is removed, and iPoint
                                        // is reset so a second house-account row cannot remove
                                        // another line.
                                        _al.RemoveAt(iPoint);
                                        iPoint = -1;
                                    }
                                }
                                break;
                        }
                    }
                    // On a payment change, except for a CARD type, the paid amount and remaining
                    // balance from _pay are appended.
                    if (chgPay && _type != "CARD")
                    {
                        _al.Add("PRTF(FONT,0)");
                        _al.Add(line);
                        _al.Add(aligndouble("PAID AMOUNT", ":", _pay.dpayed.ToString(dFormat), totallength));
                        _al.Add("PRTF(FONT,0)");
                        _al.Add(aligndouble("BALANCE", ":", _pay.dorgbal.ToString(dFormat), totallength));
                    }

                    #region Gift Card Recharge
                    // Gift-card activity for this sale is matched through CREDIT_LOG.SALE_ID,
                    // which equals HDATE followed by HNO. Only the first returned row is printed.
                    string gcInfo = @" SELECT C.CREDIT_NO, L.AMT AS IS_AMT, C.IS_AMT - C.US_AMT AS RAMT, L.SALE_TYPE " + Environment.NewLine +
                                    @" FROM CREDIT C " + Environment.NewLine +
                                    @" LEFT JOIN CREDIT_LOG L ON L.CREDIT_NO = C.CREDIT_NO " + Environment.NewLine +
                                    @" LEFT JOIN SALE_H H ON H.HDATE + H.HNO = L.SALE_ID " + Environment.NewLine +
                                    @" WHERE H.HDATE = '" + EscapeSqlText(_hdate) + "' AND H.HNO = '" + EscapeSqlText(_hno) + "'";



                    DataTable dt_Card = new DataTable();

                    if (clsDBProcess.DBSelect(gcInfo, dt_Card, true, true) == 0 && dt_Card.Rows.Count > 0)
                    {
                        _al.Add("PRTF(FONT,0)");
                        _al.Add(line);
                        _al.Add("PRTF(FONT,1)");
                        _al.Add("GIFT CARD Info");
                        _al.Add("PRTF(FONT,0)");
                        _al.Add(aligndouble("  GIFT CARD NO", " : ", dt_Card.Rows[0]["CREDIT_NO"].ToString(), totallength));
                        // SALE_TYPE "1" adds the recharge amount from the log row. The remaining
                        // balance is always shown.
                        if (dt_Card.Rows[0]["SALE_TYPE"].ToString() == "1")
                        {
                            _al.Add(aligndouble("  GIFT RECHARGED", " : ", clsUtil.str2float(dt_Card.Rows[0]["IS_AMT"]).ToString(dFormat), totallength));
                        }
                        _al.Add(aligndouble("  REMAINING BALANCE", " : ", clsUtil.str2float(dt_Card.Rows[0]["RAMT"]).ToString(dFormat), totallength));
                    }
                    #endregion

                    /* TABLE PAGER */
                    if (m_tinfo.TablePagerNo != null)
                    {
                        _al.Add("");
                        _al.Add("PRTF(ALIGN,C)");
                        _al.Add("PRTF(FONT,1)");
                        _al.Add("PRTF(BOLD1,0)");
                        // A table pager number, when set, is printed centred under its label.
                        _al.Add(m_tinfo.TablePagerLabel + " : " + m_tinfo.TablePagerNo);
                        _al.Add("PRTF(FONT,0)");
                        _al.Add("");
                    }

                    /* Date Time */
                    _al.Add("PRTF(FONT,0)");
                    _al.Add("PRTF(ALIGN,L)");

                    _al.Add(line);
                    // CF120 value 18 blank or "0" prints the current time and "1" prints the
                    // sale's REG_DATE. Any other value prints no date.
                    switch (clsConfig.codevals("CF120", 18))
                    {
                        case "":    // default value/blank value
                        case "0":
                            _al.Add(DateTime.Now.ToString());
                            break;
                        case "1":
                            _al.Add(ds.Tables[0].Rows[0]["REG_DATE"].ToString());
                            break;
                    }
                    _al.Add("PRTF(ALIGN,L)");

                    _al.Add("");
                    _al.Add("PRTF(ALIGN,C)");

                    _al.Add(clsConfig.codevals("CF120", 20));   // CF120-20 : Footer Message

                    _al.Add("PRTF(ALIGN,L)");

                    // The refund-policy text is printed for vendor VN106 only after a card tender
                    // was printed.
                    if (_pay.vncode == "VN106" & chkCheckTax)
                    {
                        _al.Add("PRTF(ALIGN,C)");
                        _al.Add("");
                        _al.Add(strRefundPolicytMsg);
                        _al.Add("PRTF(ALIGN,N)");
                    }

                    // CF120 value 13 = "1" prints a CODE39 barcode of the check number.
                    if (clsConfig.codevals("CF120", 13).ToString() == "1")
                    {
                        _al.Add("PRTF(ALIGN,C)");
                        // These two lines are fixed byte sequences, added verbatim through
                        // Encoding.Default just before the barcode command.
                        _al.Add(System.Text.Encoding.Default.GetString(new byte[] { 29, 104, 80 }));
                        _al.Add(System.Text.Encoding.Default.GetString(new byte[] { 29, 119, 2 }));

                        // The barcode encodes the check number without its first two characters.
                        // The readable line splits it after eight characters, so "AB1234567890"
                        // gives barcode "1234567890" and text "AB123456-7890". The check number
                        // must be at least eight characters long.
                        _al.Add(EpsonESCCommand.PrintBarcode1(EpsonESCCommand.BarcodeType1.CODE39, ds.Tables[0].Rows[0]["CHECK_NO"].ToString().Substring(2)));
                        _al.Add(ds.Tables[0].Rows[0]["CHECK_NO"].ToString().Substring(0, 8) + "-" + ds.Tables[0].Rows[0]["CHECK_NO"].ToString().Substring(8));
                        _al.Add("");
                    }
                    // The gift-card table is disposed within the same branch that filled it.
                    dt_Card.Dispose();
                }
                _al.Add("PRTF(ALIGN,C)");
                _al.Add("PRTF(FONT,0)");
                // Labels the copy: Customer true prints Customer Copy, otherwise Merchant Copy.
                if (Customer)
                {
                    _al.Add("Customer Copy");
                }
                else
                {
                    _al.Add("Merchant Copy");
                }
                // Each copy ends with a line feed and a cut, so several copies come out as
                // separate slips.
                _al.Add("PRTF(LINEFEED,6)");
                _al.Add("PRTF(CUT,F)");
                ds.Dispose();
            }
        }

        /// <summary>
        /// Makes text usable inside a single-quoted SQL literal by doubling each quote, so "a'b"
        /// becomes "a''b". Null becomes an empty string, so the literal compares against ''.
        /// </summary>
        private static string EscapeSqlText(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

    }
}
