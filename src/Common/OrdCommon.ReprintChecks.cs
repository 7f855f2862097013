/*
 * Reprints payment slips for one sale and can queue a cash-drawer command. CASHOPEN puts a
 * three-line command list at the front of m_prtal when a payment type's CF110 setting allows it.
 * Each RePrintChecks overload reads the sale_ac rows of a sale (hdate, hno and optional sno) and
 * turns each row into a PAYINFO. For card rows it takes the processor-specific values from the
 * FIELDn columns. Each PAYINFO then goes through ReGenCheck and Printout. The CF120 setting picks
 * between one slip per payment and a combined slip built by MakeFinalCheck from the first row.
 */
using System;
using System.Collections;
using System.Data;
using ZENMETOR.Util;
using System.Windows.Forms;
using POPs;
using System.Data.OleDb;
using PrintXP;
using System.Linq;
using Models;
using Models.Enum;

namespace POPsAPI.Common
{
    /// <summary>
    /// 계산서 버튼을 먼저 누른 후 영수증을 출력하기 위한 기능 class이다.
    /// </summary>
    public partial class OrdCommon
    {
        /// <summary>
        /// 결제 수단에 따라 캐시 드로워 KICK을 한다
        /// </summary>
        public void CASHOPEN(params string[] _types)
        {
            // Stays empty unless a payment type qualifies; it is still inserted into m_prtal in
            // that case.
            ArrayList alCCCASH = new ArrayList();
            bool isInsert = false;
            // An empty _types array leaves isInsert false, so only the empty list is queued.
            foreach (string _type in _types)
            {
                // ToUpper makes the match case-insensitive, so "cash" and "Cash" both count; a
                // null element would throw here.
                switch (_type.ToUpper())
                {
                    // Cash always opens the drawer, with no configuration check.
                    case "CASH":
                        isInsert = true;
                        break;
                    case "CARD":
                        // Card and the types below open the drawer only when their position (12 to
                        // 16) in the CF110 setting is "1". Types not listed fall to default and
                        // never qualify.
                        if (clsConfig.codevals("CF110", 12) == "1") isInsert = true;
                        break;
                    case "CHECK":
                        if (clsConfig.codevals("CF110", 13) == "1") isInsert = true;
                        break;
                    case "GIFTCARD":
                        if (clsConfig.codevals("CF110", 14) == "1") isInsert = true;
                        break;
                    case "INHOUSE":
                        if (clsConfig.codevals("CF110", 15) == "1") isInsert = true;
                        break;
                    case "POINT":
                        if (clsConfig.codevals("CF110", 16) == "1") isInsert = true;
                        break;
                    default:
                        break;
                }
                // Stops at the first qualifying type, since one qualifying payment is enough to
                // queue the command.
                if (isInsert == true) break;
            }
            if (isInsert)
            {
                // These three entries form one command list, added in this order: "CHECK",
                // "PRTF(CASH)", then a line of spaces.
                alCCCASH.Add("CHECK");
                alCCCASH.Add("PRTF(CASH)");
                alCCCASH.Add("     ");
            }

            // Index 0 places the drawer command ahead of anything already queued in m_prtal.
            m_prtal.Insert(0, alCCCASH);
        }

        /// <summary>
        /// 특정 영수증을 출력한다.
        /// </summary>
        public void RePrintChecks(string _hdate, string _hno, PrintTypeEnum _enmPrintType, double remBalance, string vncode)
        {
            // Uses the full overload with an empty sno, so every matching sale_ac row of the sale
            // is read, and with tim_adj false.
            RePrintChecks(_hdate, _hno, "", false, _enmPrintType, remBalance, vncode);
        }

        /// <summary>
        /// Reprints slips for a caller-chosen PrintTarget. Unlike the overload below, it does not
        /// filter out recalled or cancelled rows and does not sign-adjust amounts against the sale
        /// total.
        /// </summary>
        public void RePrintChecks(string _hdate, string _hno, string _sno, bool tim_adj, PrintTypeEnum _enmPrintType, PrintTarget _enmPrintTarget)
        {
            POPs.BILLPRINTOPT Opt;

            DataTable dtAC = new DataTable();
            string strSql;

            // Position 6 of CF120 equal to "1" selects combined printing (WAITOUT_TOTAL); any
            // other value prints each payment separately.
            if (clsConfig.codevals("CF120", 6) == "1")
            {
                Opt = POPs.BILLPRINTOPT.WAITOUT_TOTAL;
            }
            else
            {
                Opt = POPs.BILLPRINTOPT.WAITOUT_EACH;
            }

            // Values are passed through EscapeSqlLiteral before they are concatenated into the
            // quoted SQL literals.
            strSql = "select * from sale_ac where hdate = '" + EscapeSqlLiteral(_hdate) + "' and hno = '" + EscapeSqlLiteral(_hno) + "'";

            // An empty sno means all payment rows of the sale; a non-empty one narrows the query
            // to a single row.
            if (_sno != "")
            {
                strSql += " AND sno = '" + EscapeSqlLiteral(_sno) + "' ";
            }

            // The rows are used only when DBSelect returns 0; on any other result nothing is
            // printed and the table is just disposed.
            if (clsDBProcess.DBSelect(strSql, dtAC, true, true) == 0)
            {
                // CUSTOMERCODE
                string strcustomercode = clsDBProcess.DBSelect("select customer_code from sale_h where hdate = '" + EscapeSqlLiteral(_hdate) + "' and hno = '" + EscapeSqlLiteral(_hno) + "' and customer_code !='10000000'", true);

                foreach (DataRow _drAC in dtAC.Rows)
                {
                    PAYINFO payinfo = new PAYINFO();
                    // str2float converts the stored text; the column names show which sale_ac
                    // column feeds each PAYINFO field.
                    payinfo.dpayed = clsUtil.str2float(_drAC["APPAMT"].ToString());
                    payinfo.strappno = _drAC["COMPANYNO"].ToString();
                    payinfo.strTroutID = _drAC["APPNO"].ToString();
                    payinfo.strcardno = _drAC["IDSTR"].ToString();
                    payinfo.strcodeCP = _drAC["CARDCOMPANY_CODE"].ToString();
                    payinfo.strcpname = _drAC["CARDCOMPANY_NAME"].ToString();
                    payinfo.strcustomercode = strcustomercode;
                    payinfo.CustomerName = _drAC["IN_NAME"].ToString();
                    payinfo.strcardexpdate = _drAC["EXPDATE"].ToString();
                    payinfo.dpayedsvr = clsUtil.str2float(_drAC["TIP_AMT"].ToString());
                    payinfo.dCashPaid = clsUtil.str2float(_drAC["CASH_PAID"].ToString());
                    // Only the exact value "S" in CARDSWIP marks the payment as swiped.
                    payinfo.Swiped = _drAC["CARDSWIP"].ToString() == "S" ? true : false;

                    // Merchant, terminal and processor code come from the CF143 setting (positions
                    // 5, 3 and 1), not from the row. So every row in this overload gets the same
                    // vncode.
                    payinfo.MerchantID = clsConfig.codevals("CF143", 5);
                    payinfo.TerminalID = clsConfig.codevals("CF143", 3);
                    payinfo.vncode = clsConfig.codevals("CF143", 1);

                    // Reprints always describe the transaction as an approved completion, whatever
                    // the stored row holds.
                    payinfo.TranType = "Completion";
                    payinfo.TranStatus = "APPROVAL";
                    payinfo.TenderType = _drAC["FIELD4"].ToString();
                    payinfo.strappdate = _drAC["APPDATE"].ToString();
                    // EntryMethod is first taken from FIELD13. VN105 replaces it with FIELD9 just
                    // below.
                    payinfo.EntryMethod = _drAC["FIELD13"].ToString();

                    // For VN105 the batch, entry method, AVS and CVV2 values sit in FIELD8 to
                    // FIELD11.
                    if (payinfo.vncode == "VN105")
                    {
                        // UNGROUP
                        payinfo.BatchNum = _drAC["FIELD8"].ToString();
                        payinfo.EntryMethod = _drAC["FIELD9"].ToString();
                        payinfo.AVS = _drAC["FIELD10"].ToString();
                        payinfo.CVV2 = _drAC["FIELD11"].ToString();
                    }
                    // For VN103 the authorization code is the COMPANYNO value, the same column
                    // used for strappno.
                    if (payinfo.vncode == "VN103")
                    {
                        payinfo.AuthCode = _drAC["COMPANYNO"].ToString();
                        // Invoice column choice for VN103: a Copy of a CHIP payment reads FIELD10.
                        // Example: Copy with FIELD13 "CHIP" gives FIELD10, Copy with FIELD13
                        // "SWIPED" gives FIELD19, Merchant gives FIELD19, and any other print type
                        // gives FIELD10.
                        if (_enmPrintType == PrintTypeEnum.Copy && _drAC["FIELD13"].ToString() == "CHIP")
                        {
                            payinfo.InvoiceNum = _drAC["FIELD10"].ToString();
                        }
                        else if (_enmPrintType == PrintTypeEnum.Merchant || _enmPrintType == PrintTypeEnum.Copy)
                        {
                            payinfo.InvoiceNum = _drAC["FIELD19"].ToString();
                        }
                        else
                        {
                            payinfo.InvoiceNum = _drAC["FIELD10"].ToString();
                        }
                    }

                    // Per-payment mode prints one slip for every row, whatever its pay type.
                    if (Opt == POPs.BILLPRINTOPT.WAITOUT_EACH)
                    {
                        // 결제에 대한 체크 출력
                        prtTF = "T";

                        // PY104 rows are printed with the literal type "INHOUSE". Other rows pass
                        // the text that clsConfig.codeval returns for their PAY_TYPE code.
                        if (_drAC["PAY_TYPE"].ToString() == "PY104")
                        {
                            Printout(ReGenCheck(_hdate, _hno, "INHOUSE", payinfo, tim_adj, _enmPrintType, _enmPrintTarget));
                        }
                        else
                        {
                            Printout(ReGenCheck(_hdate, _hno, clsConfig.codeval(_drAC["PAY_TYPE"].ToString()), payinfo, tim_adj, _enmPrintType, _enmPrintTarget));
                        }
                    }
                    else
                    {
                        // In combined mode this overload prints only card payments with APPTYPE 1
                        // or 2, and nothing is printed for the other rows.
                        if (_drAC["APPTYPE"].ToString() == "1" ||
                            _drAC["APPTYPE"].ToString() == "2")
                        {
                            // Only PY101 rows with APPTYPE 1 or 2 reach ReGenCheck here. prtTF is
                            // set only after such a row is printed.
                            if (_drAC["PAY_TYPE"].ToString() == "PY101")
                            {
                                Printout(ReGenCheck(_hdate, _hno, clsConfig.codeval(_drAC["PAY_TYPE"].ToString()), payinfo, tim_adj, _enmPrintType, _enmPrintTarget));
                                prtTF = "T";
                            }
                        }
                    }
                }
            }

            // Disposed on both the success and no-data paths once printing has finished.
            dtAC.Dispose();
        }

        /// <summary>
        /// 특정 영수증을 출력한다.
        /// </summary>
        public void RePrintChecks(string _hdate, string _hno, string _sno, bool tim_adj, PrintTypeEnum _enmPrintType, double remBalance, string vncode)
        {
            POPs.BILLPRINTOPT Opt;

            DataTable dtAC = new DataTable();
            string strSql;

            // Same CF120 position-6 switch as the overload above.
            if (clsConfig.codevals("CF120", 6) == "1")
            {
                Opt = POPs.BILLPRINTOPT.WAITOUT_TOTAL;
            }
            else
            {
                Opt = POPs.BILLPRINTOPT.WAITOUT_EACH;
            }

            strSql = " select * from sale_ac where hdate = '" + EscapeSqlLiteral(_hdate) + "' and hno = '" + EscapeSqlLiteral(_hno) + "' ";

            // Temporary prints read every row of the sale. All other print types skip rows that
            // have a recall_end value or a non-zero cancel_sno.
            if (_enmPrintType != PrintTypeEnum.Temporary)
            {
                strSql += " and recall_end is null and cancel_sno = 0 ";
            }

            if (_sno != "")
            {
                strSql += " AND sno = '" + EscapeSqlLiteral(_sno) + "' ";
            }

            // Nothing below runs unless DBSelect returns 0.
            if (clsDBProcess.DBSelect(strSql, dtAC, true, true) == 0)
            {

                // CUSTOMERCODE
                string strcustomercode = clsDBProcess.DBSelect("select customer_code from sale_h where hdate = '" + EscapeSqlLiteral(_hdate) + "' and hno = '" + EscapeSqlLiteral(_hno) + "' and customer_code !='10000000'", true);

                // The sale total (tamt) is read once and is used to sign the amount on every
                // payment.
                string _org_bal = clsDBProcess.DBSelect("select tamt from sale_h where hdate = '" + EscapeSqlLiteral(_hdate) + "' and hno = '" + EscapeSqlLiteral(_hno) + "' ", true);

                foreach (DataRow _drAC in dtAC.Rows)
                {
                    PAYINFO payinfo = new PAYINFO();

                    payinfo.dorgbal = clsUtil.str2float(_org_bal);

                    // A negative sale total flips positive payment amounts. Example: tamt -25 and
                    // APPAMT 25 gives dpayed -25. APPAMT -25 stays -25, and a positive total never
                    // changes the sign.
                    if (payinfo.dorgbal < 0 && clsUtil.str2float(_drAC["APPAMT"].ToString()) > 0)
                    {
                        payinfo.dpayed = clsUtil.str2float(_drAC["APPAMT"].ToString()) * -1;
                    }
                    else
                    {
                        payinfo.dpayed = clsUtil.str2float(_drAC["APPAMT"].ToString());
                    }

                    payinfo.strappno = _drAC["COMPANYNO"].ToString();
                    payinfo.strTroutID = _drAC["APPNO"].ToString();
                    payinfo.strcardno = _drAC["IDSTR"].ToString();
                    payinfo.strcodeCP = _drAC["CARDCOMPANY_CODE"].ToString();
                    payinfo.strcpname = _drAC["CARDCOMPANY_NAME"].ToString();
                    payinfo.strcustomercode = strcustomercode;
                    payinfo.CustomerName = _drAC["IN_NAME"].ToString();
                    payinfo.strcardexpdate = _drAC["EXPDATE"].ToString();
                    payinfo.dpayedsvr = clsUtil.str2float(_drAC["TIP_AMT"].ToString());
                    payinfo.dCashPaid = clsUtil.str2float(_drAC["CASH_PAID"].ToString());

                    // This overload also carries the change given (CASH_CHANGE), which the
                    // PrintTarget overload does not read.
                    payinfo.dchange = clsUtil.str2float(_drAC["CASH_CHANGE"].ToString());

                    payinfo.Swiped = _drAC["CARDSWIP"].ToString() == "S" ? true : false;
                    payinfo.MerchantID = clsConfig.codevals("CF143", 5);
                    payinfo.TerminalID = clsConfig.codevals("CF143", 3);

                    // The processor code depends on the pay type: PY103 uses the caller's vncode,
                    // PY101 uses position 1 of CF143, and every other type gets "". So the VN
                    // blocks below can only apply to PY101 and PY103 rows.
                    if (_drAC["PAY_TYPE"].ToString() == "PY103")
                    {
                        payinfo.vncode = vncode;
                    }
                    else
                    {
                        if (_drAC["PAY_TYPE"].ToString() == "PY101")
                        {
                            payinfo.vncode = clsConfig.codevals("CF143", 1);
                        }
                        else
                        {
                            payinfo.vncode = "";
                        }
                    }

                    payinfo.TranType = "Completion";
                    payinfo.TranStatus = "APPROVAL";

                    payinfo.strappdate = _drAC["APPDATE"].ToString();
                    payinfo.TenderType = _drAC["FIELD4"].ToString();
                    payinfo.strappdate = _drAC["APPDATE"].ToString();

                    // For VN105 the row's FIELD7 replaces the merchant ID set from CF143 a few
                    // lines above, along with batch, entry method, AVS and CVV2.
                    if (payinfo.vncode == "VN105")
                    {
                        // UNGROUP 
                        payinfo.MerchantID = _drAC["FIELD7"].ToString();
                        payinfo.BatchNum = _drAC["FIELD8"].ToString();
                        payinfo.EntryMethod = _drAC["FIELD9"].ToString();
                        payinfo.AVS = _drAC["FIELD10"].ToString();
                        payinfo.CVV2 = _drAC["FIELD11"].ToString();
                    }

                    // VN102 only needs the entry method, which is stored in FIELD13.
                    if (payinfo.vncode == "VN102")
                    {
                        payinfo.EntryMethod = _drAC["FIELD13"].ToString();
                    }

                    // VN103 branches on the stored entry method. Exact "CHIP" is checked first,
                    // then swiped variants, and anything else, including empty, is treated as
                    // manual.
                    if (payinfo.vncode == "VN103")
                    {
                        payinfo.EntryMethod = _drAC["FIELD13"].ToString();

                        // Chip payments carry their card-chip data from FIELD11, FIELD12 and
                        // FIELD16 to FIELD20. Swiped is cleared even if CARDSWIP was "S".
                        if (payinfo.EntryMethod == "CHIP")
                        {
                            payinfo.Chip = true;
                            payinfo.Swiped = false;
                            payinfo.ApplicationLabel = _drAC["FIELD12"].ToString();
                            payinfo.AID = _drAC["FIELD11"].ToString();
                            payinfo.TVR = _drAC["FIELD20"].ToString();
                            payinfo.IAD = _drAC["FIELD18"].ToString();
                            payinfo.TSI = _drAC["FIELD19"].ToString();
                            payinfo.ARC = _drAC["FIELD16"].ToString();
                            payinfo.CVM = _drAC["FIELD17"].ToString();
                            payinfo.AuthCode = _drAC["COMPANYNO"].ToString();
                            payinfo.InvoiceNum = _drAC["FIELD10"].ToString();
                            // The merchant ID for a chip payment comes from FIELD9, replacing the
                            // CF143 value.
                            payinfo.MerchantID = _drAC["FIELD9"].ToString();
                        }
                        else if (payinfo.EntryMethod.ToUpper() == "SWIPED" || payinfo.EntryMethod == "CHIP FALLBACK/SWIPED") // "SWIPED" 와 "CHIP FALLBACK/SWIPED" 동일처리
                        {
                            payinfo.Chip = false;
                            payinfo.Swiped = true;
                            payinfo.AuthCode = _drAC["COMPANYNO"].ToString();
                            if (payinfo.EntryMethod.ToUpper() == "SWIPED")
                            {
                                // For a plain swipe, a non-empty FIELD19 selects the
                                // FIELD19/FIELD20 pair for invoice and merchant ID; otherwise
                                // FIELD10/FIELD9 is used.
                                if (_drAC["FIELD19"].ToString() != "")
                                {
                                    payinfo.InvoiceNum = _drAC["FIELD19"].ToString();
                                    payinfo.MerchantID = _drAC["FIELD20"].ToString();
                                }
                                else
                                {
                                    payinfo.InvoiceNum = _drAC["FIELD10"].ToString();
                                    payinfo.MerchantID = _drAC["FIELD9"].ToString();
                                }
                            }

                            // For a fallback swipe both print-type branches read FIELD10 and
                            // FIELD9, so the result does not depend on the print type.
                            if (payinfo.EntryMethod == "CHIP FALLBACK/SWIPED")
                            {
                                if (_enmPrintType == PrintTypeEnum.Merchant)
                                {
                                    payinfo.InvoiceNum = _drAC["FIELD10"].ToString();
                                    payinfo.MerchantID = _drAC["FIELD9"].ToString();
                                }
                                else
                                {
                                    payinfo.InvoiceNum = _drAC["FIELD10"].ToString();
                                    payinfo.MerchantID = _drAC["FIELD9"].ToString();
                                }
                            }
                        }
                        else // MANUAL
                        {
                            payinfo.Chip = false;
                            payinfo.Swiped = false;
                            payinfo.AuthCode = _drAC["COMPANYNO"].ToString();
                            // Manual entry follows the same FIELD19-first rule as a plain swipe.
                            if (_drAC["FIELD19"].ToString() != "")
                            {
                                payinfo.InvoiceNum = _drAC["FIELD19"].ToString();
                                payinfo.MerchantID = _drAC["FIELD20"].ToString();
                            }
                            else
                            {
                                payinfo.InvoiceNum = _drAC["FIELD10"].ToString();
                                payinfo.MerchantID = _drAC["FIELD9"].ToString();
                            }
                        }
                    }

                    // Per-payment mode: a PY104 row gives one slip under "INHOUSE" with an EMPTY
                    // target. Every other row gives a customer slip, and card rows with APPTYPE 1
                    // or 2 also get a merchant slip first.
                    if (Opt == POPs.BILLPRINTOPT.WAITOUT_EACH)
                    {
                        // 결제에 대한 체크 출력
                        if (_drAC["PAY_TYPE"].ToString() == "PY104")
                        {
                            Printout(ReGenCheck(_hdate, _hno, "INHOUSE", payinfo, tim_adj, _enmPrintType, PrintTarget.EMPTY));

                        }
                        else
                        {

                            // Example: a PY101 row with APPTYPE "1" is printed twice, merchant
                            // then customer. A PY101 row with APPTYPE "3" prints only the customer
                            // slip.
                            if (_drAC["APPTYPE"].ToString() == "1" ||
                                _drAC["APPTYPE"].ToString() == "2")
                            {
                                if (_drAC["PAY_TYPE"].ToString() == "PY101")
                                {
                                    Printout(ReGenCheck(_hdate, _hno, clsConfig.codeval(_drAC["PAY_TYPE"].ToString()), payinfo, tim_adj, _enmPrintType, PrintTarget.MERCHANT));
                                }
                            }


                            if (_drAC["PAY_TYPE"].ToString() == "PY101")
                            {
                                // For card rows the customer copy passes the codeval text with "1"
                                // appended, so ReGenCheck receives a different type string than
                                // the merchant copy.
                                Printout(ReGenCheck(_hdate, _hno, clsConfig.codeval(_drAC["PAY_TYPE"].ToString()) + "1", payinfo, tim_adj, _enmPrintType, PrintTarget.CUSTOMER));
                            }
                            else
                            {
                                // Non-card, non-PY104 rows print a single customer slip under
                                // their codeval text.
                                Printout(ReGenCheck(_hdate, _hno, clsConfig.codeval(_drAC["PAY_TYPE"].ToString()), payinfo, tim_adj, _enmPrintType, PrintTarget.CUSTOMER));
                            }

                        }
                    }
                    else
                    {
                        // Combined mode still prints, inside the loop, a slip with an EMPTY target
                        // for each PY101 row with APPTYPE 1 or 2, before the combined output
                        // below.
                        if (_drAC["APPTYPE"].ToString() == "1" ||
                            _drAC["APPTYPE"].ToString() == "2")
                        {
                            if (_drAC["PAY_TYPE"].ToString() == "PY101")
                            {
                                Printout(ReGenCheck(_hdate, _hno, clsConfig.codeval(_drAC["PAY_TYPE"].ToString()), payinfo, tim_adj, _enmPrintType, PrintTarget.EMPTY));
                            }
                        }
                    }
                }

                // 결제에 대한 통합 출력
                if (Opt == POPs.BILLPRINTOPT.WAITOUT_TOTAL)
                {
                    // AL collects the combined output. This PAYINFO is built from the first row
                    // only, so later rows add nothing to it.
                    ArrayList AL = new ArrayList();
                    PAYINFO payinfo = new PAYINFO();

                    // With no rows, payinfo keeps its defaults, yet MakeFinalCheck and Printout
                    // still run. In practice this block is reached only when DBSelect returned 0.
                    if (dtAC.Rows.Count > 0)
                    {
                        payinfo.dorgbal = clsUtil.str2float(_org_bal);

                        // Same sign rule as in the loop, applied to the first row: a negative sale
                        // total flips a positive APPAMT.
                        if (payinfo.dorgbal < 0 && clsUtil.str2float(dtAC.Rows[0]["APPAMT"].ToString()) > 0)
                        {
                            payinfo.dpayed = clsUtil.str2float(dtAC.Rows[0]["APPAMT"].ToString()) * -1;
                        }
                        else
                        {
                            payinfo.dpayed = clsUtil.str2float(dtAC.Rows[0]["APPAMT"].ToString());
                        }

                        payinfo.strappno = dtAC.Rows[0]["COMPANYNO"].ToString();
                        payinfo.strTroutID = dtAC.Rows[0]["APPNO"].ToString();
                        payinfo.strcardno = dtAC.Rows[0]["IDSTR"].ToString();
                        payinfo.strcodeCP = dtAC.Rows[0]["CARDCOMPANY_CODE"].ToString();
                        payinfo.strcpname = dtAC.Rows[0]["CARDCOMPANY_NAME"].ToString();
                        payinfo.strcustomercode = strcustomercode;
                        payinfo.CustomerName = dtAC.Rows[0]["IN_NAME"].ToString();
                        payinfo.strcardexpdate = dtAC.Rows[0]["EXPDATE"].ToString();
                        payinfo.dpayedsvr = clsUtil.str2float(dtAC.Rows[0]["TIP_AMT"].ToString());
                        payinfo.dCashPaid = clsUtil.str2float(dtAC.Rows[0]["CASH_PAID"].ToString());

                        payinfo.dchange = clsUtil.str2float(dtAC.Rows[0]["CASH_CHANGE"].ToString());

                        payinfo.Swiped = dtAC.Rows[0]["CARDSWIP"].ToString() == "S" ? true : false;

                        payinfo.MerchantID = clsConfig.codevals("CF143", 5);
                        payinfo.TerminalID = clsConfig.codevals("CF143", 3);

                        // The processor code is chosen by the same pay-type rule as in the loop,
                        // using the first row's PAY_TYPE.
                        if (dtAC.Rows[0]["PAY_TYPE"].ToString() == "PY103")
                        {
                            payinfo.vncode = vncode;
                        }
                        else
                        {
                            if (dtAC.Rows[0]["PAY_TYPE"].ToString() == "PY101")
                            {
                                payinfo.vncode = clsConfig.codevals("CF143", 1);
                            }
                            else
                            {
                                payinfo.vncode = "";
                            }
                        }

                        payinfo.TranType = "Completion";
                        payinfo.TranStatus = "APPROVAL";

                        payinfo.strappdate = dtAC.Rows[0]["APPDATE"].ToString();
                        payinfo.TenderType = dtAC.Rows[0]["FIELD4"].ToString();
                        payinfo.strappdate = dtAC.Rows[0]["APPDATE"].ToString();

                        // Unlike the loop, VN105 here also sets InvoiceNum, taken from FIELD12.
                        if (payinfo.vncode == "VN105")
                        {
                            // UNGROUP 
                            payinfo.MerchantID = dtAC.Rows[0]["FIELD7"].ToString();
                            payinfo.BatchNum = dtAC.Rows[0]["FIELD8"].ToString();
                            payinfo.EntryMethod = dtAC.Rows[0]["FIELD9"].ToString();
                            payinfo.AVS = dtAC.Rows[0]["FIELD10"].ToString();
                            payinfo.CVV2 = dtAC.Rows[0]["FIELD11"].ToString();
                            payinfo.InvoiceNum = dtAC.Rows[0]["FIELD12"].ToString();
                        }

                        if (payinfo.vncode == "VN102")
                        {
                            payinfo.EntryMethod = dtAC.Rows[0]["FIELD13"].ToString();
                        }

                        if (payinfo.vncode == "VN103")
                        {
                            payinfo.EntryMethod = dtAC.Rows[0]["FIELD13"].ToString();

                            // The VN103 field mapping repeats the loop. Here, though, "SWIPED"
                            // must match exactly, with no case folding.
                            if (payinfo.EntryMethod == "CHIP")
                            {
                                payinfo.Chip = true;
                                payinfo.Swiped = false;
                                payinfo.ApplicationLabel = dtAC.Rows[0]["FIELD12"].ToString();
                                payinfo.AID = dtAC.Rows[0]["FIELD11"].ToString();
                                payinfo.TVR = dtAC.Rows[0]["FIELD20"].ToString();
                                payinfo.IAD = dtAC.Rows[0]["FIELD18"].ToString();
                                payinfo.TSI = dtAC.Rows[0]["FIELD19"].ToString();
                                payinfo.ARC = dtAC.Rows[0]["FIELD16"].ToString();
                                payinfo.CVM = dtAC.Rows[0]["FIELD17"].ToString();
                                payinfo.AuthCode = dtAC.Rows[0]["COMPANYNO"].ToString();
                                payinfo.InvoiceNum = dtAC.Rows[0]["FIELD10"].ToString();
                                payinfo.MerchantID = dtAC.Rows[0]["FIELD9"].ToString();
                            }
                            else if (payinfo.EntryMethod == "SWIPED" || payinfo.EntryMethod == "CHIP FALLBACK/SWIPED") // "SWIPED" 와 "CHIP FALLBACK/SWIPED" 동일처리
                            {
                                payinfo.Chip = false;
                                payinfo.Swiped = true;
                                payinfo.AuthCode = dtAC.Rows[0]["COMPANYNO"].ToString();

                                if (payinfo.EntryMethod == "SWIPED") 
                                {
                                    // Same FIELD19-first rule for invoice and merchant ID as in
                                    // the per-payment path.
                                    if (dtAC.Rows[0]["FIELD19"].ToString() != "")
                                    {
                                        payinfo.InvoiceNum = dtAC.Rows[0]["FIELD19"].ToString();
                                        payinfo.MerchantID = dtAC.Rows[0]["FIELD20"].ToString();
                                    }
                                    else
                                    {
                                        payinfo.InvoiceNum = dtAC.Rows[0]["FIELD10"].ToString();
                                        payinfo.MerchantID = dtAC.Rows[0]["FIELD9"].ToString();
                                    }
                                }

                                if (payinfo.EntryMethod == "CHIP FALLBACK/SWIPED")
                                {
                                    if (_enmPrintType == PrintTypeEnum.Merchant)
                                    {
                                        payinfo.InvoiceNum = dtAC.Rows[0]["FIELD10"].ToString();
                                        payinfo.MerchantID = dtAC.Rows[0]["FIELD9"].ToString();
                                    }
                                    else
                                    {
                                        payinfo.InvoiceNum = dtAC.Rows[0]["FIELD10"].ToString();
                                        payinfo.MerchantID = dtAC.Rows[0]["FIELD9"].ToString();
                                    }
                                }
                            }
                            else // MANUAL
                            {
                                // Manual or unrecognized entry methods clear both Chip and Swiped.
                                payinfo.Chip = false;
                                payinfo.Swiped = false;
                                payinfo.AuthCode = dtAC.Rows[0]["COMPANYNO"].ToString();
                                if (dtAC.Rows[0]["FIELD19"].ToString() != "")
                                {
                                    payinfo.InvoiceNum = dtAC.Rows[0]["FIELD19"].ToString();
                                    payinfo.MerchantID = dtAC.Rows[0]["FIELD20"].ToString();
                                }
                                else
                                {
                                    payinfo.InvoiceNum = dtAC.Rows[0]["FIELD10"].ToString();
                                    payinfo.MerchantID = dtAC.Rows[0]["FIELD9"].ToString();
                                }
                            }
                        }
                    }

                    // MakeFinalCheck fills AL for this sale, using the first-row PAYINFO and the
                    // print type. Printout then sends the list in one call.
                    MakeFinalCheck(_hdate, _hno, AL, payinfo, true, _enmPrintType, true);
                    Printout(AL);
                }
            }
            // Released after both printing modes have finished, or straight away when the query
            // result was not 0.
            dtAC.Dispose();
        }
    }
}
