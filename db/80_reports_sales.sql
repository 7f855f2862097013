-- Reports on shifts, sales and tenders (ReportsRepository groups J1-J7): the sale and payment
-- columns they read, the payment views, and the shift and sales-total procedures as functions.
-- Sales with SALETYPE 'V' (void) or 'R' (refund) are copies of a sale with negative amounts; the
-- sales totals leave them out and the shift report lists them apart (other activity).
-- Payments (SALE_AC): PY100 cash, PY101 card, PY102 check, PY103 gift card, PY104 house account,
-- PY105 points, others "other"; APPAMT in the payment's currency (CurrencyCode, a BAS_D 'FC' code,
-- FC100 the local one; CurrencyConvRate units per local unit); a row with CANCEL_SNO <> 0 cancels
-- the payment SNO of the same sale, and both then count for nothing.
SET search_path TO dbo, public;

-- One row per payment line with its drawer; TAPPAMT the amount taken; the card columns at the end.
CREATE OR REPLACE VIEW dbo.VIEW_SALE_AC AS
SELECT ac.hdate, ac.hno, ac.sno, ac.pos_id, ac.cashbox, ac.pay_type, ac.apptype, ac.appamt AS tappamt, ac.tip_amt, ac.reg_date,
       ac.cardcompany_name, ac.appno, ac.idstr
  FROM dbo.sale_ac ac;

CREATE OR REPLACE VIEW dbo.VIEW_EMPLOYEE AS
SELECT e.employee_code, dbo.F_GETEMPNAME(e.employee_code) AS employee_name FROM dbo.employee e;

-- A sale's payments by tender, in local money.
CREATE OR REPLACE VIEW dbo.VIEW_SALE_ACSUM AS
SELECT a.hdate, a.hno,
       SUM(CASE WHEN a.pay_type = 'PY100' THEN a.appamt ELSE 0 END) AS cashamt,
       SUM(CASE WHEN a.pay_type = 'PY101' THEN a.appamt ELSE 0 END) AS cardamt,
       SUM(CASE WHEN a.pay_type = 'PY102' THEN a.appamt ELSE 0 END) AS checkamt,
       SUM(CASE WHEN a.pay_type = 'PY103' THEN a.appamt ELSE 0 END) AS giftamt,
       SUM(CASE WHEN a.pay_type = 'PY104' THEN a.appamt ELSE 0 END) AS houseaccountamt,
       SUM(CASE WHEN a.pay_type = 'PY105' THEN a.appamt ELSE 0 END) AS pointamt,
       SUM(CASE WHEN a.pay_type NOT IN ('PY100', 'PY101', 'PY102', 'PY103', 'PY104', 'PY105') THEN a.appamt ELSE 0 END) AS othertamt
  FROM dbo.sale_ac a
 GROUP BY a.hdate, a.hno;

-- Each discount of a sale as an amount: a line's (SALE_DC, off each unit) times the line's QTY, or as
-- it stands on a weighed line; the check's own (SALE_DID '0') as it stands.
CREATE OR REPLACE VIEW dbo.SALE_DC_AMOUNT AS
SELECT c.hdate, c.hno, c.sale_did, c.bas_dc,
       CASE WHEN c.sale_did = '0' OR i.weightchk = 1 THEN c.dc_amt ELSE c.dc_amt * COALESCE(d.qty, 1) END AS dc_amt
  FROM dbo.sale_dc c
  LEFT JOIN dbo.sale_d d ON d.hdate = c.hdate AND d.hno = c.hno AND d.sno::varchar = c.sale_did AND d.lno = 0
  LEFT JOIN dbo.item i ON i.item_code = d.item_submenu;

-- Sales totals of a day range (yyyyMMdd), voids and refunds left out: the item amount before any
-- discount (TOTAMT: SALE_H.AMT, which is after line discounts, plus them), the line discounts
-- (saledc_amt), all discounts (DC_AMT: the check's, SALE_H.DC_AMT, and the line ones), charges,
-- taxes (TAX1 with the surcharge and delivery-charge taxes) and the sales' total (SUBTOT).
CREATE OR REPLACE FUNCTION dbo.SPC_REP_SALES_TOTAL(p_from varchar, p_to varchar)
RETURNS TABLE (TOTAMT numeric, saledc_amt numeric, SUBTOT numeric, DC_AMT numeric, CNT bigint,
               SURCHARGE numeric, DEL_CHARGE numeric, TAX1 numeric, TAX2 numeric, TAX3 numeric)
LANGUAGE sql STABLE AS $$
    WITH s AS (SELECT * FROM dbo.sale_h h WHERE h.hdate BETWEEN p_from AND p_to AND h.saletype IS NULL),
         d AS (SELECT COALESCE(SUM(c.dc_amt), 0) AS amt FROM dbo.sale_dc_amount c JOIN s ON s.hdate = c.hdate AND s.hno = c.hno
                WHERE c.sale_did <> '0')
    SELECT COALESCE(SUM(s.amt), 0) + d.amt, d.amt, COALESCE(SUM(s.tamt), 0), COALESCE(SUM(s.dc_amt), 0) + d.amt, COUNT(s.hno),
           COALESCE(SUM(s.surcharge), 0), COALESCE(SUM(s.del_charge), 0),
           COALESCE(SUM(s.tax1 + s.surcharge_tax + s.del_charge_tax), 0), COALESCE(SUM(s.tax2), 0), COALESCE(SUM(s.tax3), 0)
      FROM d LEFT JOIN s ON true
     GROUP BY d.amt
$$;

-- A shift: the CASHIER_BANK row (HDATE, HNO, CASHBOX); it runs from CASHIERIN to CASHIEROUT, or
-- to now while open. A POS id of 0 means every terminal; an empty cash box every drawer.
CREATE OR REPLACE FUNCTION dbo.F_CASHIERBANK_CASHIERIN(p_hdate varchar, p_hno varchar, p_cashbox varchar) RETURNS timestamp
LANGUAGE sql STABLE AS $$
    SELECT MIN(b.cashierin) FROM dbo.cashier_bank b WHERE b.hdate = p_hdate AND b.hno = p_hno AND b.cashbox = p_cashbox
$$;
CREATE OR REPLACE FUNCTION dbo.F_CASHIERBANK_CASHIEROUT(p_hdate varchar, p_hno varchar, p_cashbox varchar) RETURNS timestamp
LANGUAGE sql STABLE AS $$
    SELECT MAX(COALESCE(b.cashierout, dbo.getdate())) FROM dbo.cashier_bank b WHERE b.hdate = p_hdate AND b.hno = p_hno AND b.cashbox = p_cashbox
$$;
CREATE OR REPLACE FUNCTION dbo.F_BEGINNING_BALANCE(p_hdate varchar, p_hno varchar, p_cashbox varchar) RETURNS numeric
LANGUAGE sql STABLE AS $$
    SELECT COALESCE(SUM(b.casherinamt), 0) FROM dbo.cashier_bank b WHERE b.hdate = p_hdate AND b.hno = p_hno AND b.cashbox = p_cashbox
$$;

CREATE OR REPLACE FUNCTION dbo.shift_has(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar,
                                         p_pos varchar, p_box varchar, p_at timestamp) RETURNS boolean
LANGUAGE sql STABLE AS $$
    SELECT p_at BETWEEN dbo.F_CASHIERBANK_CASHIERIN(p_hdate, p_hno, p_cashbox) AND dbo.F_CASHIERBANK_CASHIEROUT(p_hdate, p_hno, p_cashbox)
       AND (COALESCE(p_posid, 0) = 0 OR (p_pos ~ '^[0-9]+$' AND p_pos::int = p_posid))
       AND (COALESCE(p_cashbox, '') = '' OR p_box = p_cashbox)
$$;

-- The live payments of a shift (cancelled ones and their cancelling rows left out) with their
-- sale's type; AMT_LOCAL in local money.
CREATE OR REPLACE FUNCTION dbo.shift_payments(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar)
RETURNS TABLE (HDATE char(8), HNO varchar, SNO int, PAY_TYPE varchar, APPAMT numeric, AMT_LOCAL numeric, CurrencyCode varchar, SALETYPE varchar)
LANGUAGE sql STABLE AS $$
    SELECT a.hdate, a.hno, a.sno, a.pay_type, a.appamt, a.appamt / COALESCE(NULLIF(a.currencyconvrate, 0), 1),
           COALESCE(a.currencycode, 'FC100'), h.saletype
      FROM dbo.sale_ac a
      LEFT JOIN dbo.sale_h h ON h.hdate = a.hdate AND h.hno = a.hno
     WHERE dbo.shift_has(p_hdate, p_hno, p_posid, p_cashbox, a.pos_id, a.cashbox, a.reg_date)
       AND COALESCE(a.cancel_sno, 0) = 0
       AND NOT EXISTS (SELECT 1 FROM dbo.sale_ac c WHERE c.hdate = a.hdate AND c.hno = a.hno AND c.cancel_sno = a.sno)
$$;

-- Tenders of the shift's sales (voids and refunds apart) in local money and, PRE_, the part
-- payments taken on checks still open (ORDER_AC); counts are payment lines. p_local: payments in
-- the local currency only (the _LOCAL procedure).
CREATE TYPE dbo.sales_amount_type_detail AS (
    CASHAMT numeric, CASHCNT bigint, CARDAMT numeric, CARDCNT bigint, CHECKAMT numeric, CHECKCNT bigint,
    GIFTAMT numeric, GIFTCNT bigint, HOUSEACCOUNTAMT numeric, HOUSEACCOUNTCNT bigint, POINTAMT numeric, POINTCNT bigint,
    OTHERAMT numeric, OTHERCNT bigint,
    PRE_CASHAMT numeric, PRE_CASHCNT bigint, PRE_CARDAMT numeric, PRE_CARDCNT bigint, PRE_CHECKAMT numeric, PRE_CHECKCNT bigint,
    PRE_GIFTAMT numeric, PRE_GIFTCNT bigint, PRE_HOUSEACCOUNTAMT numeric, PRE_HOUSEACCOUNTCNT bigint, PRE_POINTAMT numeric,
    PRE_POINTCNT bigint, PRE_OTHERAMT numeric, PRE_OTHERCNT bigint, CharityAmt numeric, PreCharityAmt numeric);
CREATE FUNCTION dbo.shift_tenders(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar, p_local boolean)
RETURNS SETOF dbo.sales_amount_type_detail
LANGUAGE sql STABLE AS $$
    WITH s AS (SELECT p.pay_type AS t, p.amt_local AS a FROM dbo.shift_payments(p_hdate, p_hno, p_posid, p_cashbox) p
                WHERE p.saletype IS NULL AND (NOT p_local OR p.currencycode = 'FC100')),
         o AS (SELECT o.pay_type AS t, o.appamt AS a FROM dbo.order_ac o
                WHERE dbo.shift_has(p_hdate, p_hno, p_posid, p_cashbox, o.pos_id, o.cashbox, o.reg_date)),
         k(code) AS (VALUES ('PY100'), ('PY101'), ('PY102'), ('PY103'), ('PY104'), ('PY105'))
    SELECT (SELECT COALESCE(SUM(a), 0) FROM s WHERE t = 'PY100'), (SELECT COUNT(*) FROM s WHERE t = 'PY100'),
           (SELECT COALESCE(SUM(a), 0) FROM s WHERE t = 'PY101'), (SELECT COUNT(*) FROM s WHERE t = 'PY101'),
           (SELECT COALESCE(SUM(a), 0) FROM s WHERE t = 'PY102'), (SELECT COUNT(*) FROM s WHERE t = 'PY102'),
           (SELECT COALESCE(SUM(a), 0) FROM s WHERE t = 'PY103'), (SELECT COUNT(*) FROM s WHERE t = 'PY103'),
           (SELECT COALESCE(SUM(a), 0) FROM s WHERE t = 'PY104'), (SELECT COUNT(*) FROM s WHERE t = 'PY104'),
           (SELECT COALESCE(SUM(a), 0) FROM s WHERE t = 'PY105'), (SELECT COUNT(*) FROM s WHERE t = 'PY105'),
           (SELECT COALESCE(SUM(a), 0) FROM s WHERE t NOT IN (SELECT code FROM k)), (SELECT COUNT(*) FROM s WHERE t NOT IN (SELECT code FROM k)),
           (SELECT COALESCE(SUM(a), 0) FROM o WHERE t = 'PY100'), (SELECT COUNT(*) FROM o WHERE t = 'PY100'),
           (SELECT COALESCE(SUM(a), 0) FROM o WHERE t = 'PY101'), (SELECT COUNT(*) FROM o WHERE t = 'PY101'),
           (SELECT COALESCE(SUM(a), 0) FROM o WHERE t = 'PY102'), (SELECT COUNT(*) FROM o WHERE t = 'PY102'),
           (SELECT COALESCE(SUM(a), 0) FROM o WHERE t = 'PY103'), (SELECT COUNT(*) FROM o WHERE t = 'PY103'),
           (SELECT COALESCE(SUM(a), 0) FROM o WHERE t = 'PY104'), (SELECT COUNT(*) FROM o WHERE t = 'PY104'),
           (SELECT COALESCE(SUM(a), 0) FROM o WHERE t = 'PY105'), (SELECT COUNT(*) FROM o WHERE t = 'PY105'),
           (SELECT COALESCE(SUM(a), 0) FROM o WHERE t NOT IN (SELECT code FROM k)), (SELECT COUNT(*) FROM o WHERE t NOT IN (SELECT code FROM k)),
           0::numeric, 0::numeric
$$;

CREATE FUNCTION dbo.SPC_SALES_AMOUNT_TYPE_DETAIL(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar)
RETURNS SETOF dbo.sales_amount_type_detail LANGUAGE sql STABLE AS $$
    SELECT * FROM dbo.shift_tenders(p_hdate, p_hno, p_posid, p_cashbox, false)
$$;
CREATE FUNCTION dbo.SPC_SALES_AMOUNT_TYPE_DETAIL_LOCAL(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar)
RETURNS SETOF dbo.sales_amount_type_detail LANGUAGE sql STABLE AS $$
    SELECT * FROM dbo.shift_tenders(p_hdate, p_hno, p_posid, p_cashbox, true)
$$;

-- The shift's sales (voids and refunds left out): item amount before any discount (SALE_H.AMT plus
-- the line discounts), taxes, discounts (DC_AMT all, SALEDC_AMT the line ones among them), charges,
-- tips and the tips added on card payments.
CREATE OR REPLACE FUNCTION dbo.SPC_SALESTOTAL_CATEGORY(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar)
RETURNS TABLE (TOTAMT numeric, TAX1 numeric, TAX2 numeric, TAX3 numeric, DC_AMT numeric, SALEDC_AMT numeric,
               SURCHARGE numeric, DEL_CHARGE numeric, TIP_AMT numeric, TIP_ADJ numeric)
LANGUAGE sql STABLE AS $$
    WITH s AS (SELECT * FROM dbo.sale_h h WHERE h.saletype IS NULL
                  AND dbo.shift_has(p_hdate, p_hno, p_posid, p_cashbox, h.pos_id, h.cashbox, h.reg_date)),
         d AS (SELECT COALESCE(SUM(c.dc_amt), 0) AS amt FROM dbo.sale_dc_amount c JOIN s ON s.hdate = c.hdate AND s.hno = c.hno WHERE c.sale_did <> '0'),
         t AS (SELECT COALESCE(SUM(a.tip_amt), 0) AS amt FROM dbo.sale_ac a JOIN s ON s.hdate = a.hdate AND s.hno = a.hno)
    SELECT COALESCE(SUM(s.amt), 0) + d.amt, COALESCE(SUM(s.tax1 + s.surcharge_tax + s.del_charge_tax), 0), COALESCE(SUM(s.tax2), 0),
           COALESCE(SUM(s.tax3), 0), COALESCE(SUM(s.dc_amt), 0) + d.amt, d.amt, COALESCE(SUM(s.surcharge), 0),
           COALESCE(SUM(s.del_charge), 0), COALESCE(SUM(s.tip_amt), 0), t.amt
      FROM d CROSS JOIN t LEFT JOIN s ON true
     GROUP BY d.amt, t.amt
$$;

-- Other activity of the shift: pay-ins less pay-outs, refunds, voids, house-account payments.
CREATE OR REPLACE FUNCTION dbo.SPC_SUMMARY_OTHER_ACTIVITY(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar)
RETURNS TABLE (PAY_TYPE varchar, TAMT numeric)
LANGUAGE sql STABLE AS $$
    SELECT 'PAY-IN-N-OUT'::varchar, COALESCE(SUM(CASE c.cash_type WHEN '1' THEN c.amt WHEN '2' THEN -c.amt ELSE 0 END), 0)
      FROM dbo.cash c WHERE dbo.shift_has(p_hdate, p_hno, p_posid, p_cashbox, c.pos_id, c.cashbox, c.reg_date)
    UNION ALL
    SELECT v.k, COALESCE(SUM(h.tamt), 0)
      FROM (VALUES ('Refund'::varchar, 'R'), ('Void', 'V')) v(k, t)
      LEFT JOIN dbo.sale_h h ON h.saletype = v.t AND dbo.shift_has(p_hdate, p_hno, p_posid, p_cashbox, h.pos_id, h.cashbox, h.reg_date)
     GROUP BY v.k
    UNION ALL
    SELECT 'House Account', COALESCE(SUM(a.appamt), 0)
      FROM dbo.customer_ac a WHERE dbo.shift_has(p_hdate, p_hno, p_posid, p_cashbox, a.pos_id, a.cashbox, a.reg_date)
$$;

-- Part payments of the shift on checks still open.
CREATE OR REPLACE FUNCTION dbo.SPC_PARTIALPAY(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar)
RETURNS TABLE (PENDINGAMT numeric, PENDINGCNT bigint)
LANGUAGE sql STABLE AS $$
    SELECT COALESCE(SUM(o.appamt), 0), COUNT(DISTINCT o.saledate || o.check_no)
      FROM dbo.order_ac o WHERE dbo.shift_has(p_hdate, p_hno, p_posid, p_cashbox, o.pos_id, o.cashbox, o.reg_date)
$$;

-- Cash taken for sales in the shift, refunds and voids paid back included, in local money
-- (_LOCAL: the local currency's cash only).
CREATE OR REPLACE FUNCTION dbo.F_CASH_TOTAL(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar) RETURNS numeric
LANGUAGE sql STABLE AS $$
    SELECT COALESCE(SUM(p.amt_local), 0) FROM dbo.shift_payments(p_hdate, p_hno, p_posid, p_cashbox) p WHERE p.pay_type = 'PY100'
$$;
CREATE OR REPLACE FUNCTION dbo.F_CASH_TOTAL_LOCAL(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar) RETURNS numeric
LANGUAGE sql STABLE AS $$
    SELECT COALESCE(SUM(p.appamt), 0) FROM dbo.shift_payments(p_hdate, p_hno, p_posid, p_cashbox) p
     WHERE p.pay_type = 'PY100' AND p.currencycode = 'FC100'
$$;

CREATE OR REPLACE FUNCTION dbo.SPC_CASH_PAYMENT(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar)
RETURNS TABLE (cash_type varchar, TAMT numeric)
LANGUAGE sql STABLE AS $$
    SELECT c.cash_type::varchar, SUM(c.amt) FROM dbo.cash c
     WHERE c.cash_type IN ('1', '2') AND dbo.shift_has(p_hdate, p_hno, p_posid, p_cashbox, c.pos_id, c.cashbox, c.reg_date)
     GROUP BY c.cash_type
$$;

CREATE OR REPLACE FUNCTION dbo.SPC_CASHIER_INOUT_AMOUNT(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar)
RETURNS TABLE (CASHERINAMT numeric, CASHEROUTAMT numeric)
LANGUAGE sql STABLE AS $$
    SELECT b.casherinamt, b.casheroutamt FROM dbo.cashier_bank b WHERE b.hdate = p_hdate AND b.hno = p_hno AND b.cashbox = p_cashbox
$$;

-- Gift-card activations and recharges of the shift: this database keeps no gift-card sales, so none.
CREATE OR REPLACE FUNCTION dbo.SPC_GIFTCARD(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar)
RETURNS TABLE (ACT_CNT bigint, ACT_AMT numeric, RECH_CNT bigint, RECH_AMT numeric)
LANGUAGE sql STABLE AS $$
    SELECT 0::bigint, 0::numeric, 0::bigint, 0::numeric
$$;

-- Cash collected in the shift apart from sales: this database keeps none, so 0.
CREATE OR REPLACE FUNCTION dbo.TotalCashCollections(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar)
RETURNS TABLE (TotalCash numeric)
LANGUAGE sql STABLE AS $$
    SELECT 0::numeric
$$;

-- House-account payments received in the shift, by tender.
CREATE OR REPLACE FUNCTION dbo.HouseAccountDetails(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar)
RETURNS TABLE (PayCode varchar, PayCount bigint, Total numeric)
LANGUAGE sql STABLE AS $$
    SELECT a.pay_type, COUNT(*), SUM(a.appamt) FROM dbo.customer_ac a
     WHERE dbo.shift_has(p_hdate, p_hno, p_posid, p_cashbox, a.pos_id, a.cashbox, a.reg_date)
     GROUP BY a.pay_type
$$;

-- The shift's payments by tender, and the items sold in it.
CREATE OR REPLACE FUNCTION dbo.SPC_ESTIMATED_BALANCE_DETAIL(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar)
RETURNS TABLE (PAY_TYPE varchar, CNT bigint, AMT numeric)
LANGUAGE sql STABLE AS $$
    SELECT p.pay_type, COUNT(*), SUM(p.amt_local) FROM dbo.shift_payments(p_hdate, p_hno, p_posid, p_cashbox) p GROUP BY p.pay_type
$$;
CREATE OR REPLACE FUNCTION dbo.SPC_CASHOUTITEMLIST(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar)
RETURNS TABLE (ITEM_CODE varchar, NAME varchar, CNT numeric, AMT numeric)
LANGUAGE sql STABLE AS $$
    SELECT d.item_code, i.name1, SUM(d.qty), SUM(d.qty * d.sprice)
      FROM dbo.sale_h h JOIN dbo.sale_d d ON d.hdate = h.hdate AND d.hno = h.hno
      LEFT JOIN dbo.item i ON i.item_code = d.item_code
     WHERE d.lno = 0 AND dbo.shift_has(p_hdate, p_hno, p_posid, p_cashbox, h.pos_id, h.cashbox, h.reg_date)
     GROUP BY d.item_code, i.name1
$$;

-- Foreign cash of a shift per currency (BAS_D 'FC', FILED1 its rate): the counted units at
-- cashier out and the foreign cash taken for sales.
CREATE OR REPLACE FUNCTION dbo.ForeignCashierOutDetails(p_hdate varchar, p_hno varchar, p_cashbox varchar)
RETURNS TABLE (CashierOut numeric, Currency varchar, NAME varchar, ConvRate numeric, CashInRegister numeric)
LANGUAGE sql STABLE AS $$
    SELECT x.cashierout, x.currency, b.name, dbo.tsql_num(b.filed1), x.inregister
      FROM (SELECT c.code AS currency,
                   (SELECT COALESCE(SUM(dbo.tsql_num(u.unit) * u.qty), 0) FROM dbo.cashier_foreigncashunit u
                     WHERE u.hdate = p_hdate AND u.hno = p_hno AND u.cashbox = p_cashbox AND u.currency = c.code AND u.close_type <> '0') AS cashierout,
                   (SELECT COALESCE(SUM(p.appamt), 0) FROM dbo.shift_payments(p_hdate, p_hno, 0, p_cashbox) p
                     WHERE p.pay_type = 'PY100' AND p.currencycode = c.code) AS inregister
              FROM (SELECT DISTINCT u.currency AS code FROM dbo.cashier_foreigncashunit u
                     WHERE u.hdate = p_hdate AND u.hno = p_hno AND u.cashbox = p_cashbox
                    UNION
                    SELECT p.currencycode FROM dbo.shift_payments(p_hdate, p_hno, 0, p_cashbox) p
                     WHERE p.pay_type = 'PY100' AND p.currencycode <> 'FC100') c) x
      JOIN dbo.bas_d b ON b.bash_code || b.basd_code = x.currency
$$;
-- House-account payments received in the shift: in cash (F_HOUSE_CASHIN), in any tender (F_HOUSEPAY).
CREATE OR REPLACE FUNCTION dbo.F_HOUSE_CASHIN(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar) RETURNS numeric
LANGUAGE sql STABLE AS $$
    SELECT COALESCE(SUM(h.total), 0) FROM dbo.HouseAccountDetails(p_hdate, p_hno, p_posid, p_cashbox) h WHERE h.paycode = 'PY100'
$$;
CREATE OR REPLACE FUNCTION dbo.F_HOUSEPAY(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar) RETURNS numeric
LANGUAGE sql STABLE AS $$
    SELECT COALESCE(SUM(h.total), 0) FROM dbo.HouseAccountDetails(p_hdate, p_hno, p_posid, p_cashbox) h
$$;

-- Complimentary (entertainer) lines sold in the shift.
CREATE OR REPLACE FUNCTION dbo.F_GetComplimentaryCount(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar) RETURNS int
LANGUAGE sql STABLE AS $$
    SELECT COUNT(*)::int FROM dbo.sale_h h JOIN dbo.sale_d d ON d.hdate = h.hdate AND d.hno = h.hno
     WHERE d.isentertainer = 1 AND d.lno = 0 AND h.saletype IS NULL
       AND dbo.shift_has(p_hdate, p_hno, p_posid, p_cashbox, h.pos_id, h.cashbox, h.reg_date)
$$;

-- The open shifts of a terminal.
CREATE OR REPLACE FUNCTION dbo.SPC_CURRENT_CASHIEROUT(p_pos_id varchar)
RETURNS TABLE (HDATE char(8), HNO varchar, CASHBOX varchar, EMPLOYEE_CODE varchar, EMPLOYEE_NAME varchar, CASHIERIN timestamp, CASHERINAMT numeric)
LANGUAGE sql STABLE AS $$
    SELECT b.hdate, b.hno, b.cashbox, b.employee_code, dbo.F_GETEMPNAME(b.employee_code), b.cashierin, b.casherinamt
      FROM dbo.cashier_bank b WHERE b.pos_id = p_pos_id AND b.close_type = '0' ORDER BY b.cashierin
$$;

-- The shifts (cashier and staff banks) of a day range with their drawer and employee.
CREATE OR REPLACE FUNCTION dbo.SPC_CASHIER_BANK_INFO(p_begdate varchar, p_enddate varchar)
RETURNS TABLE (HDATE char(8), HNO varchar, CASHBOX varchar, CASHBOXNAME varchar, POS_ID varchar, CASHIER_TYPE char(1), CLOSE_TYPE char(1),
               EMPLOYEE_NAME varchar, CASHIERIN timestamp, CASHIEROUT timestamp, CASHERINAMT numeric, CASHEROUTAMT numeric)
LANGUAGE sql STABLE AS $$
    SELECT b.hdate, b.hno, b.cashbox, d.name, b.pos_id, b.cashier_type, b.close_type, dbo.F_GETEMPNAME(b.employee_code),
           b.cashierin, b.cashierout, b.casherinamt, b.casheroutamt
      FROM dbo.cashier_bank b LEFT JOIN dbo.bas_d d ON d.bash_code || d.basd_code = b.cashbox
     WHERE b.hdate BETWEEN p_begdate AND p_enddate ORDER BY b.cashierin
$$;

-- Tenders of the sales of a day range (voids and refunds left out), in local money.
CREATE OR REPLACE FUNCTION dbo.SPC_SALES_AMOUNT_TYPE(p_begdate varchar, p_enddate varchar)
RETURNS TABLE (PAY_TYPE varchar, NAME varchar, CNT bigint, AMT numeric)
LANGUAGE sql STABLE AS $$
    SELECT a.pay_type, MAX(b.name), COUNT(*), SUM(a.appamt / COALESCE(NULLIF(a.currencyconvrate, 0), 1))
      FROM dbo.sale_ac a JOIN dbo.sale_h h ON h.hdate = a.hdate AND h.hno = a.hno
      LEFT JOIN dbo.bas_d b ON b.bash_code || b.basd_code = a.pay_type
     WHERE a.hdate BETWEEN p_begdate AND p_enddate AND h.saletype IS NULL AND COALESCE(a.cancel_sno, 0) = 0
       AND NOT EXISTS (SELECT 1 FROM dbo.sale_ac c WHERE c.hdate = a.hdate AND c.hno = a.hno AND c.cancel_sno = a.sno)
     GROUP BY a.pay_type ORDER BY a.pay_type
$$;

-- Sales of a day range by server (voids and refunds left out).
CREATE OR REPLACE FUNCTION dbo.SPC_SERVER_AMOUNT(p_begdate varchar, p_enddate varchar)
RETURNS TABLE (SERVER_EMPCODE varchar, EMPLOYEE_NAME varchar, CNT bigint, PERSON numeric, AMT numeric, TAMT numeric)
LANGUAGE sql STABLE AS $$
    SELECT h.server_empcode, dbo.F_GETEMPNAME(h.server_empcode), COUNT(*), SUM(h.person), SUM(h.amt - h.dc_amt), SUM(h.tamt)
      FROM dbo.sale_h h WHERE h.hdate BETWEEN p_begdate AND p_enddate AND h.saletype IS NULL
     GROUP BY h.server_empcode ORDER BY h.server_empcode
$$;

-- Items sold in a day range by category, net of voided lines and refunds.
CREATE OR REPLACE FUNCTION dbo.SPC_ACTUAL_SALESTOTAL_CAT_SUMMARY(p_begdate varchar, p_enddate varchar)
RETURNS TABLE (CATEGORY_CODE varchar, CATEGORY_NAME varchar, QTY numeric, AMT numeric)
LANGUAGE sql STABLE AS $$
    SELECT i.category_code, c.category_name, SUM(d.qty), SUM(d.qty * d.sprice)
      FROM dbo.sale_d d LEFT JOIN dbo.item i ON i.item_code = d.item_code
      LEFT JOIN dbo.item_category c ON c.category_code = i.category_code
     WHERE d.hdate BETWEEN p_begdate AND p_enddate AND d.lno = 0
     GROUP BY i.category_code, c.category_name HAVING SUM(d.qty) <> 0 ORDER BY i.category_code
$$;

-- Cashier out of a time window (start, end datetimes; POS 0 / empty drawer = all): the discounts
-- given, and the payments taken by tender.
CREATE OR REPLACE FUNCTION dbo.SPC_REP_CASHIEROUT(p_start varchar, p_end varchar, p_posid int, p_cashbox varchar)
RETURNS TABLE (BAS_DC varchar, NAME varchar, CNT bigint, DC_AMT numeric)
LANGUAGE sql STABLE AS $$
    SELECT c.bas_dc, MAX(b.name), COUNT(*), SUM(c.dc_amt)
      FROM dbo.sale_dc_amount c JOIN dbo.sale_h h ON h.hdate = c.hdate AND h.hno = c.hno
      LEFT JOIN dbo.bas_d b ON b.bash_code || b.basd_code = c.bas_dc
     WHERE h.reg_date BETWEEN p_start::timestamp AND p_end::timestamp AND h.saletype IS NULL
       AND (COALESCE(p_posid, 0) = 0 OR (h.pos_id ~ '^[0-9]+$' AND h.pos_id::int = p_posid))
       AND (COALESCE(p_cashbox, '') = '' OR h.cashbox = p_cashbox)
     GROUP BY c.bas_dc
$$;
CREATE OR REPLACE FUNCTION dbo.SPC_REP_CASHIEROUT_PAYTYPE(p_start varchar, p_end varchar, p_posid int, p_cashbox varchar)
RETURNS TABLE (PAY_TYPE varchar, NAME varchar, CNT bigint, AMT numeric)
LANGUAGE sql STABLE AS $$
    SELECT a.pay_type, MAX(b.name), COUNT(*), SUM(a.appamt / COALESCE(NULLIF(a.currencyconvrate, 0), 1))
      FROM dbo.sale_ac a LEFT JOIN dbo.bas_d b ON b.bash_code || b.basd_code = a.pay_type
     WHERE a.reg_date BETWEEN p_start::timestamp AND p_end::timestamp AND COALESCE(a.cancel_sno, 0) = 0
       AND NOT EXISTS (SELECT 1 FROM dbo.sale_ac c WHERE c.hdate = a.hdate AND c.hno = a.hno AND c.cancel_sno = a.sno)
       AND (COALESCE(p_posid, 0) = 0 OR (a.pos_id ~ '^[0-9]+$' AND a.pos_id::int = p_posid))
       AND (COALESCE(p_cashbox, '') = '' OR a.cashbox = p_cashbox)
     GROUP BY a.pay_type ORDER BY a.pay_type
$$;

-- Receipt-line listings: when a cancelled order line (ORDER_CANCEL) was cancelled, costs of sale
-- lines, item accounts, deleted open checks.
ALTER TABLE ORDER_CANCEL
    ADD COLUMN IF NOT EXISTS CANCEL_DATE timestamp DEFAULT now();
ALTER TABLE SALE_D
    ADD COLUMN IF NOT EXISTS COST numeric(18,4) DEFAULT 0;
-- Expense accounts: CUSTTYPE E expense, M miscellaneous.
CREATE TABLE IF NOT EXISTS ACCOUNT (
    ACCOUNT_CODE varchar(10) PRIMARY KEY,
    NAME varchar(100),
    CUSTTYPE varchar(1)
);
-- Open checks deleted unsettled: ID numbers each deletion.
CREATE TABLE IF NOT EXISTS DELETED_ORDER_H (ID int NOT NULL, LIKE ORDER_H INCLUDING DEFAULTS);
CREATE TABLE IF NOT EXISTS DELETED_ORDER_D (ID int NOT NULL, LIKE ORDER_D INCLUDING DEFAULTS);

-- Orders sent in by other branches (SOURCE_TYPE 1, BRANCH_CODE): the branch (PRODUCT_KEY, the
-- product key of its licence, by which a call centre sends it orders) and the mapping of the local
-- check to the branch's own check.
CREATE TABLE IF NOT EXISTS BRANCHES (
    BRANCH_CODE varchar(10) PRIMARY KEY,
    NAME varchar(100),
    PRODUCT_KEY varchar(50)
);
CREATE TABLE IF NOT EXISTS ORDER_MAPPING (
    LOCAL_SALEDATE char(8) NOT NULL,
    LOCAL_CHECKNO varchar(5) NOT NULL,
    REMOTE_SALEDATE char(8),
    REMOTE_CHECKNO varchar(5),
    REG_DATE timestamp DEFAULT now(),
    STATUS int DEFAULT 0,
    ORDER_LASTSTATUS int
);

-- A payment line's amount with its sign: APPTYPE '2' (a card cancellation) counts negative.
CREATE FUNCTION dbo.F_GET_AC_AMOUNT(p_apptype varchar, p_amount numeric) RETURNS numeric
LANGUAGE sql IMMUTABLE AS $$
    SELECT CASE WHEN p_apptype = '2' THEN -abs(p_amount) ELSE p_amount END
$$;

-- The shift's payments for provider orders (SALE_H.SPROVIDER_CODE), per provider: paid on
-- delivery (SALE_H.PAID 2), paid to the provider's account (PAID 1, PAY_TYPE = AccountCode) by
-- credit (PAYCARD 1) or debit card (2), and all of them (Amount, OrdersCount sales).
CREATE FUNCTION dbo.ServiceProviderSalesDetails(p_hdate varchar, p_hno varchar, p_posid int, p_cashbox varchar)
RETURNS TABLE (ID bigint, SPROVIDER_CODE varchar, NAME varchar, PaidDelivery numeric, DeliveryCnt bigint, CreditPaid numeric,
               CreditCnt bigint, DebitPaid numeric, DebitCnt bigint, Amount numeric, OrdersCount bigint)
LANGUAGE sql STABLE AS $$
    WITH p AS (SELECT sp.sprovider_code, sp.name, h.paid, h.paycard, p.pay_type = sp.accountcode AS own, p.hdate || p.hno AS sale,
                      dbo.F_GET_AC_AMOUNT(a.apptype, p.amt_local) AS amt
                 FROM dbo.shift_payments(p_hdate, p_hno, p_posid, p_cashbox) p
                 JOIN dbo.sale_ac a ON a.hdate = p.hdate AND a.hno = p.hno AND a.sno = p.sno
                 JOIN dbo.sale_h h ON h.hdate = p.hdate AND h.hno = p.hno
                 JOIN dbo.service_provider sp ON sp.sprovider_code = h.sprovider_code)
    SELECT row_number() OVER (ORDER BY sprovider_code), sprovider_code, MAX(name),
           COALESCE(SUM(amt) FILTER (WHERE paid = 2), 0), COUNT(DISTINCT sale) FILTER (WHERE paid = 2),
           COALESCE(SUM(amt) FILTER (WHERE paid = 1 AND own AND paycard = 1), 0), COUNT(DISTINCT sale) FILTER (WHERE paid = 1 AND own AND paycard = 1),
           COALESCE(SUM(amt) FILTER (WHERE paid = 1 AND own AND paycard = 2), 0), COUNT(DISTINCT sale) FILTER (WHERE paid = 1 AND own AND paycard = 2),
           SUM(amt), COUNT(DISTINCT sale)
      FROM p GROUP BY sprovider_code
$$;
