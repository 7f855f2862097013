/*
 * Builds the kitchen void printout for a whole sale, adds gift card and split-amount lines to
 * print lists, reads a check's tip, and computes surcharge and delivery charge with their taxes.
 * The charge methods share state through m_tinfo. GetApplySurchargeType writes the configured flat
 * amount or rate into m_tinfo and returns flags, so it must run before CalcChargeAndTax, which
 * reads those fields back. CalcChargeAndTax then builds a per-tax list through ApplyTaxCheck and
 * CalcPerValue, stores that list in m_tinfo, and totals it with CalcTax. StartCalcSurcharge and
 * StartCalcDelivery round the results and add them to the caller's running price and tax through
 * ref parameters.
 */
namespace POPsAPI.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;
    using ZENMETOR.Util;

    public partial class OrdCommon
    {
        /// <summary> 
        /// 주방전체 Void 
        /// </summary> 
        /// <param name="_hdate"></param> 
        /// <param name="_hno"></param> 
        /// <returns>exceute query string list</returns> 
        public SortedList MakeAllVOID_SALE(string _hdate, string _hno)
        {
            // lstPrint is handed to MakeKitchenContent; sl stays empty and is the result whenever
            // the kitchen query does not return 0.
            SortedList lstPrint = new SortedList();
            SortedList sl = new SortedList();
            SortedList slPort = new SortedList();
            SortedList slName = new SortedList();
            SortedList slPOSMdl = new SortedList();
            ArrayList sa = new ArrayList();
            // Field 6 of CF122 is the size passed to MakeKitchenContent; Convert.ToInt32 throws if
            // that field is not numeric.
            int tSize = Convert.ToInt32(clsConfig.codevals("CF122", 6));
            string tableCode = "";
            string preconSeq = "";
            string postconSeq = "";
            string tableNm = "";

            DataTable dtTemp = new DataTable();

            // check_link must hold at least eight characters, because the loop below cuts it into
            // an eight-character prefix (preconSeq) and the remainder (postconSeq).
            clsDBProcess.DBSelect("select dbo.F_GETTABLENAME(tab_code), check_link  from sale_h " + Environment.NewLine +
                                  "where hdate = '" + EscapeSqlLiteral(_hdate) + "' and hno = '" + EscapeSqlLiteral(_hno) + "'", dtTemp, true, true);

            // If the sale has several header rows the last one wins; with none, the table name and
            // both sequences stay empty strings.
            foreach (DataRow dr in dtTemp.Rows)
            {
                tableNm = dr[0].ToString();
                preconSeq = dr[1].ToString().Substring(0, 8);
                postconSeq = dr[1].ToString().Substring(8);
            }

            // The pattern 'K__' matches unit types of exactly three characters that begin with K;
            // each unit's bas_pt becomes the shared key of the port, name and model lists.
            clsDBProcess.DBSelect("select bas_pt,port,name,posmodel from posunit " + Environment.NewLine +
                                  "where pos_id = '" + EscapeSqlLiteral(clsUtil.getposid()) + "'" + Environment.NewLine +
                                  "and (unittype like 'K__') ", sa, true);
            // SortedList.Add throws on a duplicate key, so bas_pt must be unique among this POS's
            // kitchen units.
            foreach (string[] r in sa)
            {
                slPort.Add(r[0], r[1]);
                slName.Add(r[0], r[2]);
                slPOSMdl.Add(r[0], r[3]);
            }

            // sa is emptied here so it can be reused as the result buffer of the kitchen query.
            sa.Clear();

            // Field 10 of CF122 set to "1" switches to the consolidating query; any other value
            // prints every void line as returned.
            if (clsConfig.codevals("CF122", 10) == "1")
            {
                // Three branches are unioned. Lines whose PORT, SNO, LNO key occurs more than once
                // with LNO above -1 are kept one by one, with TNO raised by one. Single-occurrence
                // weighed lines (WEIGHTCHK '1') are kept as they are. Single-occurrence unweighed
                // lines are summed per port, name, memo, sub port, sub name and unit code. For
                // example, two such lines of the same item on port 1 with QTY 1 and 2 become one
                // row with QTY 3 and the larger SNO, LNO and TNO.
                var sb = new StringBuilder();
                sb.AppendLine("SELECT * ");
                sb.AppendLine("FROM (	SELECT PORT, QTY, NAME, SNO, LNO, MEMO, TNO+1 AS TNO, WEIGHTCHK, SUB_PORT, SUB_NAME, UnitCode ");
                sb.AppendLine("		FROM dbo.F_KITCHENVOID_SALE(@hdate, @hno, @posid) A ");
                sb.AppendLine("		WHERE EXISTS (SELECT PORT, SNO, LNO ");
                sb.AppendLine("					  FROM dbo.F_KITCHENVOID_SALE(@hdate, @hno, @posid) B ");
                sb.AppendLine("					  WHERE A.PORT = B.PORT AND A.SNO = B.SNO AND A.LNO = B.LNO AND A.LNO > -1 ");
                sb.AppendLine("					  GROUP BY PORT, SNO, LNO ");
                sb.AppendLine("					  HAVING COUNT(*) > 1) ");
                sb.AppendLine("");
                sb.AppendLine("		UNION ALL");
                sb.AppendLine("		SELECT PORT, QTY, NAME, SNO, LNO, MEMO, TNO, WEIGHTCHK, SUB_PORT, SUB_NAME, UnitCode");
                sb.AppendLine("		FROM dbo.F_KITCHENVOID_SALE(@hdate, @hno, @posid) A ");
                sb.AppendLine("		WHERE EXISTS (SELECT PORT, SNO, LNO ");
                sb.AppendLine("					  FROM dbo.F_KITCHENVOID_SALE(@hdate, @hno, @posid) B ");
                sb.AppendLine("					  WHERE A.PORT = B.PORT AND A.SNO = B.SNO AND A.LNO = B.LNO ");
                sb.AppendLine("					  GROUP BY PORT, SNO, LNO ");
                sb.AppendLine("					  HAVING COUNT(*) = 1) ");
                sb.AppendLine("		AND WEIGHTCHK = '1' ");
                sb.AppendLine("");
                sb.AppendLine("		UNION ALL ");
                sb.AppendLine("		SELECT PORT, SUM(QTY), NAME, MAX(SNO), MAX(LNO), MEMO, MAX(TNO), MAX(WEIGHTCHK), SUB_PORT, SUB_NAME, UnitCode ");
                sb.AppendLine("		FROM dbo.F_KITCHENVOID_SALE(@hdate, @hno, @posid) A ");
                sb.AppendLine("		WHERE EXISTS (SELECT PORT, SNO, LNO ");
                sb.AppendLine("					  FROM dbo.F_KITCHENVOID_SALE(@hdate, @hno, @posid) B ");
                sb.AppendLine("					  WHERE A.PORT = B.PORT AND A.SNO = B.SNO AND A.LNO = B.LNO ");
                sb.AppendLine("					  GROUP BY PORT, SNO, LNO");
                sb.AppendLine("					  HAVING COUNT(*) = 1)");
                sb.AppendLine("		AND WEIGHTCHK <> '1' ");
                sb.AppendLine("		GROUP BY PORT, NAME, MEMO, SUB_PORT, SUB_NAME, UnitCode) A ");
                sb.AppendLine("ORDER BY PORT, SNO, LNO, MEMO, TNO ");

                // Each parameter value is replaced right after AddWithValue, so the parameter
                // carries the string value and its type is inferred from it.
                SqlCommand comm = new SqlCommand();
                comm.Parameters.AddWithValue("@hdate", SqlDbType.Char).Value = _hdate;
                comm.Parameters.AddWithValue("@hno", SqlDbType.Char).Value = _hno;
                comm.Parameters.AddWithValue("@posid", SqlDbType.Char).Value = clsUtil.getposid();
                comm.CommandText = sb.ToString();
                // A return of 0 from DBSelect is treated as success, and only then is the kitchen
                // content built and returned.
                if (clsDBProcess.DBSelect(comm, sa) == 0)
                    return MakeKitchenContent(sa, slPort, slName, slPOSMdl, lstPrint, tSize, tableNm, preconSeq, postconSeq, true, "", false);
            }
            else
            {
                var sb = new StringBuilder();
                sb.AppendLine("SELECT PORT, QTY, NAME, SNO, LNO, MEMO, TNO, WEIGHTCHK, SUB_PORT, SUB_NAME, UnitCode ");
                sb.AppendLine("FROM dbo.F_KITCHENVOID_SALE(@hdate, @hno, @posid) ");
                sb.AppendLine("ORDER BY PORT, SNO, LNO, MEMO, TNO");
                sb.AppendLine("");

                SqlCommand comm = new SqlCommand();
                comm.Parameters.AddWithValue("@hdate", SqlDbType.Char).Value = _hdate;
                comm.Parameters.AddWithValue("@hno", SqlDbType.Char).Value = _hno;
                comm.Parameters.AddWithValue("@posid", SqlDbType.Char).Value = clsUtil.getposid();
                comm.CommandText = sb.ToString();
                if (clsDBProcess.DBSelect(comm, sa) == 0)
                    return MakeKitchenContent(sa, slPort, slName, slPOSMdl, lstPrint, tSize, tableNm, preconSeq, postconSeq, true, "", false);
            }

            // Reached only when the kitchen query did not return 0; the empty sl is returned.
            dtTemp.Dispose();

            return sl;
        }

       
        #region Print_GiftCard_Recharge

        /// <summary>
        /// Appends gift card lines for Cardno to _al, using only the first row found. AMT is
        /// PAY_AMT plus DC_AMT, and RAMT is IS_AMT plus AMT minus US_AMT. With IS_AMT 50, PAY_AMT
        /// 20, DC_AMT 0 and US_AMT 30, AMT is 20 and RAMT is 40.
        /// </summary>
        private void Print_GiftCard_Recharge(string Cardno, ArrayList _al)
        {
            string moneyFormat = "";
            // moneyFormat comes from format code "110" and formats every amount printed below.
            clsConfig.getformat("110", ref moneyFormat);
            string sSQL1 = @" SELECT H.GIFTCARDNO, O.PAY_AMT + O.DC_AMT AS AMT, C.IS_AMT + O.PAY_AMT + O.DC_AMT - C.US_AMT AS RAMT, O.SALE_TYPE  " + Environment.NewLine +
                           @" FROM ORDER_H H " + Environment.NewLine +
                           @" LEFT JOIN ORDER_CREDIT O ON H.SALEDATE = O.SALEDATE AND H.CHECK_NO = O.CHECK_NO " + Environment.NewLine +
                           @" LEFT OUTER JOIN CREDIT C ON C.CREDIT_NO = H.GIFTCARDNO " + Environment.NewLine +
                           @" WHERE H.GIFTCARDNO = '" + EscapeSqlLiteral(Cardno) + "' ";
            try
            {
                DataTable dt1 = new DataTable();
                if (clsDBProcess.DBSelect(sSQL1, dt1) == 0 && dt1.Rows.Count > 0)
                {
                    _al.Add(line);
                    _al.Add(aligndouble("GIFT CARD NO", " : ", Cardno, PRTMAXWITH));
                    // SALE_TYPE "1" prints both the recharged amount and RAMT; any other type
                    // prints AMT as the remaining balance.
                    if (dt1.Rows[0]["SALE_TYPE"].ToString() == "1")
                    {
                        _al.Add(aligndouble("GIFT RECHARGED", " : ", clsUtil.str2float(dt1.Rows[0]["AMT"].ToString()).ToString(moneyFormat), PRTMAXWITH));
                        _al.Add(aligndouble("REMAINING BALANCE", " : ", clsUtil.str2float(dt1.Rows[0]["RAMT"].ToString()).ToString(moneyFormat), PRTMAXWITH));
                    }
                    else
                    {
                        _al.Add(aligndouble("REMAINING BALANCE", " : ", clsUtil.str2float(dt1.Rows[0]["AMT"].ToString()).ToString(moneyFormat), PRTMAXWITH));
                    }
                }
                dt1.Dispose();
            }
            catch (Exception e)
            {
                // Errors are only logged, so lines already added to _al before the failure stay in
                // the list.
                clsUtil.writeerrlog("Gift Card Recharge Print : " + e.ToString() + Environment.NewLine + " Print_GiftCard_Recharge ");
            }
        }
        #endregion

        #region Setting Handling TableInfo

        /// <summary>
        /// 테이블 정보객체를 초기화 한다
        /// </summary>
        private POPs.TABLEINFO TableInfo_Init()
        {
            // Resets every listed string to empty and every listed amount to zero, giving the
            // charge calculations a clean starting object.
            return new POPs.TABLEINFO
            {
                check_num = "",
                CustomerName = "",
                CustomerPhone = "",
                dc_ratebas = "",
                dcall = 0.0,
                dccdprice = 0.0,
                dcprice = 0.0,
                dcrate = 0.0,
                dDelCharge = 0.0,
                dDelChargeTax = 0.0,
                dSurcharge = 0.0,
                dSurcharge_Rate = 0.0,
                dSurcharge_Tax = 0.0,
                EmpName = "",
                numguest = "",
                PagerNo = "",
                saledate = "",
                strprocess = "",
                SubTotal = 0.0,
                tablecode = "",
                tablename = "",
                Tax = 0.0,
                TotalAmount = 0.0
            };
        }

        #endregion

        #region Get Data 

        /// <summary>
        /// 주문의 TIP AMT를 반환한다
        /// </summary>
        /// <param name="_strSaledate"></param>
        /// <param name="_strCheck_NO"></param>
        /// <returns></returns>
        public double GetTipAMT(string _strSaledate, string _strCheck_NO)
        {
            string tAmt = clsDBProcess.DBSelect("SELECT TIP_AMT FROM ORDER_H WHERE SALEDATE = '" + EscapeSqlLiteral(_strSaledate) + "' AND CHECK_NO = '" + EscapeSqlLiteral(_strCheck_NO) + "'", true);

            // A null or empty result, such as when no ORDER_H row matches, yields 0; any other
            // value is parsed with str2float.
            if (string.IsNullOrEmpty(tAmt))
            {
                return 0;
            }
            else
            {
                return clsUtil.str2float(tAmt);
            }
        }
        #endregion

        #region Calc Surcharge
        /// <summary>
        /// Surcharge를 계산 한다
        /// </summary>
        /// <param name="tprice">SubTotal + 매니저할인, 포인트 사용 + 고객할인 + price add(Online Order)</param>
        /// <param name="alltax">New Tax Value</param>
        public void StartCalcSurcharge(ref double tprice, ref double alltax, string m_strProcess)
        {
            // A non-positive price clears both surcharge fields and leaves tprice and alltax
            // unchanged.
            if (tprice <= 0)
            {
                m_tinfo.dSurcharge = 0.0;
                m_tinfo.dSurcharge_Tax = 0.0;
                return;
            }

            // Besides returning flags, this call stores the configured flat amount or rate in
            // m_tinfo, which CalcChargeAndTax reads next.
            APPLY_CHARGE ApplySur = GetApplySurchargeType(tprice, m_strProcess);

            // 차지를 적용해야 한다면
            if ((ApplySur & APPLY_CHARGE.NONE_CHARGE) != APPLY_CHARGE.NONE_CHARGE)
            {
                // 서차지와 텍스(3)의 결과값 반환
                // 텍스가 0 이상일 때만 텍스 차지 계산 진행
                double[] aryRtn = CalcChargeAndTax(ApplySur, tprice, CHARGE_TYPE.SURCHARGE);

                // The computed charge and tax are rounded with format code "110" and overwrite the
                // configured values before being added to the running totals.
                m_tinfo.dSurcharge = clsConfig.clacformatapply_price("110", aryRtn[0]);
                m_tinfo.dSurcharge_Tax = clsConfig.clacformatapply_price("110", aryRtn[1]);
                tprice += m_tinfo.dSurcharge;
                alltax += m_tinfo.dSurcharge_Tax;
            }
        }

        /// <summary>
        /// 입력받은 가격에 따라 적용가능한 Surcharge, Surcharge Tax를 계산 한다
        /// </summary>
        /// <param name="_applychargeType"></param>
        /// <param name="_dSubTotal"></param>
        /// <param name="_chargeType"></param>
        /// <returns>double[0] = Surcharge, double[1] = Surcharge Tax</returns>
        private double[] CalcChargeAndTax(APPLY_CHARGE _applychargeType, double _dSubTotal, CHARGE_TYPE _chargeType)
        {
            double[] dRtn = new double[2];

            double ChargeValue = 0;

            // For a surcharge, the AMOUNT_CHARGE flag selects the flat dSurcharge; otherwise the
            // percentage dSurcharge_Rate is used. A delivery charge always uses dDelCharge.
            if (_chargeType == CHARGE_TYPE.SURCHARGE)
                ChargeValue = ((_applychargeType & (APPLY_CHARGE.AMOUNT_CHARGE)) == APPLY_CHARGE.AMOUNT_CHARGE ? m_tinfo.dSurcharge : m_tinfo.dSurcharge_Rate);
            else
                ChargeValue = m_tinfo.dDelCharge;

            double dTotalCharge = 0;

            // The flags are tested in a fixed order: amount, then percent, then EXCEPT. A type
            // carrying none of them, such as NONE_CHARGE, leaves the charge at 0. For example,
            // PERCENT_CHARGE with a subtotal of 40 and a rate of 10 gives 4.
            if ((_applychargeType & (APPLY_CHARGE.AMOUNT_CHARGE)) == APPLY_CHARGE.AMOUNT_CHARGE)
            {
                dTotalCharge = ChargeValue;
            }
            else if ((_applychargeType & (APPLY_CHARGE.PERCENT_CHARGE)) == APPLY_CHARGE.PERCENT_CHARGE)
            {
                dTotalCharge = CalcPerValue(_dSubTotal, ChargeValue);
            }
            else if ((_applychargeType & (APPLY_CHARGE.EXCEPT)) == APPLY_CHARGE.EXCEPT)
            {
                dTotalCharge = 0;
            }

            dRtn[0] = dTotalCharge;

            SortedList<string, double> slstTax = new SortedList<string, double>();

            // Surcharge taxes use field 5 of CF101 to CF103 as each tax's on/off switch, and
            // delivery uses field 6. A fresh list is built on every call and replaces the one
            // stored in m_tinfo.
            switch (_chargeType)
            {
                case CHARGE_TYPE.SURCHARGE:
                    ApplyTaxCheck(dTotalCharge, "CF101", "TAX1", 5, ref slstTax);
                    ApplyTaxCheck(dTotalCharge, "CF102", "TAX2", 5, ref slstTax);
                    ApplyTaxCheck(dTotalCharge, "CF103", "TAX3", 5, ref slstTax);

                    m_tinfo.slstSurchargeTaxs = slstTax;
                    break;

                case CHARGE_TYPE.DELIVERY_CHARGE:
                    ApplyTaxCheck(dTotalCharge, "CF101", "TAX1", 6, ref slstTax);
                    ApplyTaxCheck(dTotalCharge, "CF102", "TAX2", 6, ref slstTax);
                    ApplyTaxCheck(dTotalCharge, "CF103", "TAX3", 6, ref slstTax);

                    m_tinfo.slstDeliveryChargeTax = slstTax;
                    break;
            }

            // The returned tax is the sum of the three list entries. For a charge of 4 with only
            // TAX1 enabled at 8, it is 0.32.
            dRtn[1] = CalcTax(dTotalCharge, slstTax);

            return dRtn;
        }

        /// <summary>
        /// Sums every value in the list; an empty list gives 0.
        /// </summary>
        private double CalcTax(double _dValue, SortedList<string, double> _slstTaxValue)
        {
            double dTax = 0;

            foreach (double dValue in _slstTaxValue.Values)
                dTax += dValue;

            return dTax;
        }

        /// <summary>
        /// Tax Rate 유무에 따라 요구된 Tax 값을 List에 추가하는 작업
        /// </summary>
        /// <param name="_dValue"></param>
        /// <param name="_strFullCode">Codev FullCode</param>
        /// <param name="_strTaxKey">Tax1 or Tax2 or Tax3</param>
        /// <param name="_intFieldIndex">Tax Rate Index</param>
        /// <param name="slstTax"></param>
        private void ApplyTaxCheck(double _dValue, string _strFullCode, string _strTaxKey, int _intFieldIndex, ref SortedList<string, double> slstTax)
        {
            // A tax counts as enabled unless its switch field is empty or "0"; its rate always
            // comes from field 2 of the same code. A disabled tax is still added as 0, so all
            // three keys exist. Add throws if the key is already present, so each list must be
            // new.
            if (clsConfig.codevals(_strFullCode, _intFieldIndex) != "" && clsConfig.codevals(_strFullCode, _intFieldIndex) != "0")
                slstTax.Add(_strTaxKey, CalcPerValue(_dValue, clsUtil.str2float(clsConfig.codevals(_strFullCode, 2))));
            else
                slstTax.Add(_strTaxKey, 0);
        }

        /// <summary>
        /// Treats _dPer as a percentage: 200 at 7.5 gives 15.
        /// </summary>
        private double CalcPerValue(double _dValue, double _dPer)
        {
            return _dValue * (_dPer / 100);
        }

        /// <summary>
        /// Applicable Surcharge Type을 반환한다.
        /// </summary>
        /// <param name="tPrice"></param>
        /// <param name="m_strProcess"></param>
        /// <returns></returns>
        private APPLY_CHARGE GetApplySurchargeType(double tPrice, string m_strProcess)
        {
            // NONE_CHARGE is the result whenever no branch below selects a charge.
            APPLY_CHARGE chargeType = APPLY_CHARGE.NONE_CHARGE;

            // Field 4 of CF118 acts as the master switch; any value other than "1" disables
            // surcharges entirely.
            if (clsConfig.codevals("CF118", 4) != "1")
            {
                return chargeType;
            }

            // SummarySurcharge Item Code가 있을경우
            if (m_tinfo.strSurcharge_Rate_Bas != null && !string.IsNullOrEmpty(m_tinfo.strSurcharge_Rate_Bas.Trim()))
            {
                // 수동 적용
                if (m_tinfo.strSurcharge_Rate_Bas.Equals(SURCHARGE_MANUAL_PRICE))
                {
                    // The manual marker keeps whatever flat amount is already in
                    // m_tinfo.dSurcharge and applies it as an amount charge.
                    chargeType = APPLY_CHARGE.AMOUNT_CHARGE | APPLY_CHARGE.MANUAL;
                }
                else
                {
                    // Surcharge는 Rate 또는 Flat rate 2가지 타입을 적용할 수 있다. 
                    // 값은 같이 설정할 수 없음.
                    // CF118U1 - Surcharge Rate, CF118U2 - Surcharge
                    string sRate = clsConfig.codevals(m_tinfo.strSurcharge_Rate_Bas, 1);
                    // The rate in field 1 is checked first, so if both fields were filled, the
                    // rate would win.
                    string sPrice = clsConfig.codevals(m_tinfo.strSurcharge_Rate_Bas, 2);

                    if (!string.IsNullOrEmpty(sRate))
                    {
                        m_tinfo.dSurcharge_Rate = clsUtil.str2float(sRate);
                        chargeType = APPLY_CHARGE.PERCENT_CHARGE | APPLY_CHARGE.MANUAL;
                    }
                    else if (!string.IsNullOrEmpty(sPrice))
                    {
                        m_tinfo.dSurcharge = clsUtil.str2float(sPrice);
                        chargeType = APPLY_CHARGE.AMOUNT_CHARGE | APPLY_CHARGE.MANUAL;
                    }
                    else
                    {
                        chargeType = APPLY_CHARGE.NONE_CHARGE;
                    }
                }
            }
            // 기본 자동 계산
            else
            {
                string sk = string.Empty;

                // Only DINEIN, TAKEOUT and DELIVERY map to a config code; any other process leaves
                // sk empty and returns NONE_CHARGE.
                switch (m_strProcess)
                {
                    case "DINEIN": sk = "CF111"; break;

                    case "TAKEOUT": sk = "CF112"; break;

                    case "DELIVERY": sk = "CF114"; break;
                }

                // Field 13 is a price ceiling. A value of 0 means the charge always applies;
                // otherwise it applies only while the price does not exceed the ceiling. With a
                // ceiling of 100, a price of 80 qualifies, while 120 gets AUTO with EXCEPT, which
                // CalcChargeAndTax turns into a zero charge.
                if (!string.IsNullOrEmpty(sk))
                {
                    // Condition Value 설정 
                    double CndValue = clsUtil.str2float(clsConfig.codevals(sk, 13));

                    // Condition Value 사용 체크
                    if (CndValue == 0 || CndValue >= tPrice)
                    {
                        //CF110U15 - Apply Surcharge Flat Amt, CF110U16 - apply Surcharge Rate 
                        string sRateapply = clsConfig.codevals(sk, 15);
                        // Field 14 holds a flat amount. Field 15 names another code whose field 1
                        // holds the rate. The rate is used only when the flat amount parses to 0,
                        // and each branch zeroes the other value so CalcChargeAndTax picks the
                        // right one.
                        string sPriceapply = clsConfig.codevals(sk, 14);

                        if (!string.IsNullOrEmpty(sRateapply) && clsUtil.str2float(sPriceapply) == 0)
                        {
                            try
                            {
                                m_tinfo.dSurcharge_Rate = clsUtil.str2float(clsConfig.codevals(sRateapply, 1));
                                m_tinfo.dSurcharge = 0;
                                // A configured rate of zero or less is treated as no surcharge.
                                chargeType = m_tinfo.dSurcharge_Rate <= 0 ? APPLY_CHARGE.NONE_CHARGE : APPLY_CHARGE.AUTO | APPLY_CHARGE.PERCENT_CHARGE;
                            }
                            catch (Exception)
                            {
                                chargeType = APPLY_CHARGE.NONE_CHARGE;
                            }
                        }
                        else if (!string.IsNullOrEmpty(sPriceapply) && clsUtil.str2float(sPriceapply) > 0)
                        {
                            try
                            {
                                m_tinfo.dSurcharge = clsUtil.str2float(sPriceapply);
                                m_tinfo.dSurcharge_Rate = 0;
                                // A flat amount is taken only when it parses above zero, so this
                                // test repeats the branch condition.
                                chargeType = m_tinfo.dSurcharge <= 0 ? APPLY_CHARGE.NONE_CHARGE : APPLY_CHARGE.AUTO | APPLY_CHARGE.AMOUNT_CHARGE;
                            }
                            catch (Exception)
                            {
                                chargeType = APPLY_CHARGE.NONE_CHARGE;
                            }
                        }
                        else
                        {
                            chargeType = APPLY_CHARGE.NONE_CHARGE;
                        }
                    }
                    else
                    {
                        chargeType = APPLY_CHARGE.AUTO | APPLY_CHARGE.EXCEPT;
                    }
                }
            }

            return chargeType;
        }
        #endregion

        #region Calc Delivery_charge
        /// <summary>
        /// Delivery Charge를 계산 한다
        /// </summary>
        /// <param name="tprice">SubTotal + 매니저할인, 포인트 사용 + 고객할인 + price add(Online Order)</param>
        /// <param name="alltax">New Tax Value</param>
        public void StartCalcDelivery(ref double tprice, ref double alltax, string m_takeProcess = "")
        {
            // A non-positive price or any process other than "DELIVERY", including the empty
            // default, returns without touching m_tinfo or the totals.
            if (tprice <= 0)
            {
                return;
            }

            if (!m_takeProcess.Equals("DELIVERY"))
            {
                return;
            }

            double[] aryRtn = CalcDeliveryAndTax(tprice);

            // Both values are rounded with format code "110" before being added to the running
            // price and tax.
            m_tinfo.dDelCharge = clsConfig.clacformatapply_price("110", aryRtn[0]);
            m_tinfo.dDelChargeTax = clsConfig.clacformatapply_price("110", aryRtn[1]);

            tprice += m_tinfo.dDelCharge;
            alltax += m_tinfo.dDelChargeTax;
        }

        /// <summary>
        /// 입력받은 서브토탈 값에 따라 적용가능한 Delivery Charge, Delivery Tax를 계산 한다
        /// </summary>
        /// <param name="tPrice">tPrice</param>
        /// <returns></returns>
        private double[] CalcDeliveryAndTax(double tPrice)
        {
            //CF114U14 - Free Bill Delivery Charge (Min. Amount By Delivery Area)
            string sCnd = clsConfig.codevals("CF114", 13);

            // Field 13 of CF114 is a minimum amount. Only a price below it enters this block; at
            // or above it, no lookup is done and the existing dDelCharge is charged. With a
            // minimum of 30, a price of 25 enters the block and a price of 35 does not.
            if (!string.IsNullOrEmpty(sCnd) && tPrice < clsUtil.str2float(sCnd))
            {
                // 온라인 주문 또는 Gift This Month Delivery에서 사용됨.
                // DELIVERY 체크인 이면서 소스 테이블은 ORDER_H 이어야 변경 됨
                if (!m_tinfo.IsFromSelCheck && !string.IsNullOrEmpty(m_tinfo.EmpCode))
                {
                    // Looks up DELIVERY_EMPCHARGE for the zip code of the customer whose code is
                    // in EmpCode. The parsed result replaces dDelCharge, but only for a check not
                    // opened through selection.
                    string EmpCharge = "SELECT DELIVERY_EMPCHARGE FROM ZIP WHERE ZIP_CODE = (SELECT DELZIP_CODE     " +
                                       "\t\t\t     FROM CUSTOMER_CRM " +
                                       "\t     \t\t\t WHERE CUSTOMER_CODE = '" + EscapeSqlLiteral(m_tinfo.EmpCode) + "') ";

                    m_tinfo.dDelCharge = clsUtil.str2float(clsDBProcess.DBSelect(EmpCharge, true));
                }

                CalcChargeAndTax(APPLY_CHARGE.AMOUNT_CHARGE, tPrice, CHARGE_TYPE.DELIVERY_CHARGE);
            }

            // The delivery charge is always charged as a flat amount equal to m_tinfo.dDelCharge,
            // and its taxes come from field 6 of CF101 to CF103.
            return CalcChargeAndTax(APPLY_CHARGE.AMOUNT_CHARGE, tPrice, CHARGE_TYPE.DELIVERY_CHARGE);
        }
        #endregion

        #region Print_SplitAmt

        /// <summary>
        /// Appends a split-payment slip to _al as printer directive strings. It starts with a
        /// "CHECK" marker and the masked check number in font 2, then resets font and bold. The
        /// alSplit entries follow centered in their given order between two separator lines. It
        /// ends with five line feeds and a cut.
        /// </summary>
        public void Print_SplitAmt(string check_num, ArrayList alSplit, ArrayList _al)
        {
            _al.Add("CHECK");
            _al.Add("PRTF(FONT," + 2 + ")");
            _al.Add(aligndouble("Check# " + MaskCheckNo(check_num), "", PRTMAXWITH / 2));
            _al.Add("PRTF(FONT," + 0 + ")");
            _al.Add("PRTF(BOLD1," + 0 + ")");
            _al.Add(line);
            _al.Add("PRTF(ALIGN,C)");
            foreach (object obj in alSplit)
            {
                _al.Add(obj);
            }
            _al.Add(line);
            _al.Add("PRTF(LINEFEED," + 5 + ")");
            _al.Add("PRTF(CUT," + "F" + ")");
        }
        #endregion
    }
}
