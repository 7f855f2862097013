-- Placing, changing and cancelling orders (ORDER_*), taking payments on them (ORDER_AC) and
-- closing them into sales (SALE_*): the rest of their columns, the check-number counter, the
-- change log of order lines, and the procedures and functions the order and sales code calls.
SET search_path TO dbo, public;

DO $$
DECLARE t text;
BEGIN
    FOREACH t IN ARRAY ARRAY['order_h', 'order_h_log'] LOOP
        EXECUTE format('ALTER TABLE %I
            ADD COLUMN IF NOT EXISTS DC_RATE numeric(18,4) DEFAULT 0,
            ADD COLUMN IF NOT EXISTS DC_Auth varchar(100),
            ADD COLUMN IF NOT EXISTS FIRST_EMPCODE varchar(6),
            ADD COLUMN IF NOT EXISTS SURCHARGE_RATE numeric(18,4) DEFAULT 0,
            ADD COLUMN IF NOT EXISTS SURCHARGE_RATE_BAS varchar(10),
            ADD COLUMN IF NOT EXISTS NOTAX smallint DEFAULT 0,
            ADD COLUMN IF NOT EXISTS LAST_DATE timestamp,
            ADD COLUMN IF NOT EXISTS BRANCH_CODE varchar(10),
            ADD COLUMN IF NOT EXISTS SOURCE_ID varchar(100),
            ADD COLUMN IF NOT EXISTS STATE varchar(1),
            ADD COLUMN IF NOT EXISTS HIDE smallint DEFAULT 0', t);
    END LOOP;
END $$;
-- The sale header carries the same columns.
ALTER TABLE SALE_H
    ADD COLUMN IF NOT EXISTS PERSON int DEFAULT 0,
    ADD COLUMN IF NOT EXISTS AMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DC_RATE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DC_AMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DC_ALL numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DC_RATE_BAS varchar(10),
    ADD COLUMN IF NOT EXISTS DC_Auth varchar(100),
    ADD COLUMN IF NOT EXISTS FIRST_EMPCODE varchar(6),
    ADD COLUMN IF NOT EXISTS SERVER_EMPCODE varchar(6),
    ADD COLUMN IF NOT EXISTS REG_EMPCODE varchar(6),
    ADD COLUMN IF NOT EXISTS CUSTOMER_CODE varchar(8),
    ADD COLUMN IF NOT EXISTS CUSTOMERNAME varchar(100),
    ADD COLUMN IF NOT EXISTS CUSTOMERPHONE varchar(30),
    ADD COLUMN IF NOT EXISTS DEL_CHARGE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DEL_CHARGE_TAX numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS SURCHARGE_RATE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS SURCHARGE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS SURCHARGE_TAX numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS SURCHARGE_RATE_BAS varchar(10),
    ADD COLUMN IF NOT EXISTS NOTAX smallint DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TIP_AMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS FIRST_DATE timestamp,
    ADD COLUMN IF NOT EXISTS LAST_DATE timestamp,
    ADD COLUMN IF NOT EXISTS BUSI_TYPE varchar(1),
    ADD COLUMN IF NOT EXISTS SOURCE_TYPE int,
    ADD COLUMN IF NOT EXISTS BRANCH_CODE varchar(10),
    ADD COLUMN IF NOT EXISTS SOURCE_ID varchar(100),
    ADD COLUMN IF NOT EXISTS NOTE varchar(500),
    ADD COLUMN IF NOT EXISTS STATE varchar(1),
    ADD COLUMN IF NOT EXISTS PAGER_NO varchar(20),
    ADD COLUMN IF NOT EXISTS Coupon varchar(50),
    ADD COLUMN IF NOT EXISTS CAR_NUMBER varchar(30),
    ADD COLUMN IF NOT EXISTS HIDE smallint DEFAULT 0;

-- Order lines and their copies: TMP_ORDER_D holds the lines as they were before a change (the
-- trigger below), ORDER_D_LOG the changed ones per ChangeID of ORDER_H_LOG, ORDER_CANCEL the lines
-- of cancelled orders. DC_Auth: who authorised the discount; OLD_LINK: the table code and check a
-- moved line came from (first 4 characters the table).
ALTER TABLE ORDER_D
    ADD COLUMN IF NOT EXISTS ORDER_TYPE varchar(1),
    ADD COLUMN IF NOT EXISTS DC_Auth varchar(100),
    ADD COLUMN IF NOT EXISTS OLD_LINK varchar(20),
    ADD COLUMN IF NOT EXISTS BUSI_TYPE varchar(1),
    ADD COLUMN IF NOT EXISTS REG_EMPCODE varchar(6),
    ADD COLUMN IF NOT EXISTS TM_CODE varchar(10),
    ADD COLUMN IF NOT EXISTS SizePrice numeric(18,4),
    ADD COLUMN IF NOT EXISTS SALEMAN varchar(6),
    ADD COLUMN IF NOT EXISTS StaffMeal varchar(6),
    ADD COLUMN IF NOT EXISTS StaffMealBy varchar(6);

CREATE TABLE IF NOT EXISTS TMP_ORDER_D (LIKE ORDER_D);
CREATE TABLE IF NOT EXISTS ORDER_D_LOG (ChangeID int NOT NULL, LIKE ORDER_D);
CREATE TABLE IF NOT EXISTS ORDER_CANCEL (LIKE ORDER_D, CANCEL_EMP varchar(6));

-- Before an order's lines are rewritten or deleted, the old lines go to TMP_ORDER_D; the order
-- code then logs those that changed (ORDER_D_LOG) and empties TMP_ORDER_D.
CREATE OR REPLACE FUNCTION dbo.UpdateLog_ORDER_D() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    INSERT INTO dbo.tmp_order_d SELECT (jsonb_populate_record(NULL::dbo.tmp_order_d, to_jsonb(OLD))).*;
    RETURN NULL;
END $$;
DROP TRIGGER IF EXISTS UpdateLog_ORDER_D ON ORDER_D;
CREATE TRIGGER UpdateLog_ORDER_D AFTER UPDATE OR DELETE ON ORDER_D
    FOR EACH ROW EXECUTE FUNCTION dbo.UpdateLog_ORDER_D();

-- An order that goes (cancelled) takes its lines, modifiers, memos, charges and delivery with it.
CREATE OR REPLACE FUNCTION dbo.Delete_ORDER_H() RETURNS trigger
LANGUAGE plpgsql AS $$
BEGIN
    DELETE FROM dbo.order_d WHERE saledate = OLD.saledate AND check_no = OLD.check_no;
    DELETE FROM dbo.tmp_order_d WHERE saledate = OLD.saledate AND check_no = OLD.check_no;
    DELETE FROM dbo.order_m WHERE saledate = OLD.saledate AND check_no = OLD.check_no;
    DELETE FROM dbo.order_k WHERE saledate = OLD.saledate AND check_no = OLD.check_no;
    DELETE FROM dbo.order_tax WHERE saledate = OLD.saledate AND check_no = OLD.check_no;
    DELETE FROM dbo.order_del WHERE saledate = OLD.saledate AND check_no = OLD.check_no;
    DELETE FROM dbo.order_ac WHERE saledate = OLD.saledate AND check_no = OLD.check_no;
    RETURN NULL;
END $$;

-- TAXTYPE 1 surcharge, 2 delivery charge: the charge and its three taxes.
CREATE TABLE IF NOT EXISTS ORDER_TAX (
    TAB_CODE varchar(4),
    SALEDATE char(8) NOT NULL,
    CHECK_NO varchar(5) NOT NULL,
    TAXTYPE varchar(1) NOT NULL,
    CHARGEAMT numeric(18,4) DEFAULT 0,
    TAX1 numeric(18,4) DEFAULT 0, TAX2 numeric(18,4) DEFAULT 0, TAX3 numeric(18,4) DEFAULT 0
);

ALTER TABLE ORDER_DEL
    ADD COLUMN IF NOT EXISTS TAB_CODE varchar(4),
    ADD COLUMN IF NOT EXISTS DEL_EMPCODE varchar(6),
    ADD COLUMN IF NOT EXISTS STATE int DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DEP_DATE timestamp,
    ADD COLUMN IF NOT EXISTS ARR_DATE timestamp,
    ADD COLUMN IF NOT EXISTS DEL_CHARGE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DEL_COMP numeric(18,4) DEFAULT 0;

DROP TRIGGER IF EXISTS Delete_ORDER_H ON ORDER_H;
CREATE TRIGGER Delete_ORDER_H AFTER DELETE ON ORDER_H
    FOR EACH ROW EXECUTE FUNCTION dbo.Delete_ORDER_H();

-- Orders from outside sources (SOURCE_TYPE): STATUS is an OrderStatusEnum (0 pending, 1 accepted).
CREATE TABLE IF NOT EXISTS ORDER_RECEIVED (
    TAB_CODE varchar(4),
    SALEDATE char(8) NOT NULL,
    CHECK_NO varchar(5) NOT NULL,
    TIME_PLACED timestamp,
    CUSTOMER_CODE varchar(8),
    STATUS int DEFAULT 0,
    SOURCE_TYPE int
);

-- Kitchen screen state of an order and of its lines.
CREATE TABLE IF NOT EXISTS ORDER_KDS_H (
    SALEDATE char(8) NOT NULL, CHECK_NO varchar(5) NOT NULL, LAST_DATE timestamp, KDS_STATUS int DEFAULT 0
);
CREATE TABLE IF NOT EXISTS ORDER_KDS_D (
    TAB_CODE varchar(4), SALEDATE char(8) NOT NULL, CHECK_NO varchar(5) NOT NULL, SNO int NOT NULL, KDS_STATUS int DEFAULT 0
);

-- Check numbers handed out (SALEDATE, CHECK_NO), and the notes of cancellations (HTYPE 'C';
-- HDATE_LINK = TAB_CODE + SALEDATE + CHECK_NO) and voids (HTYPE 'V', HDATE_LINK = HDATE + HNO).
CREATE TABLE IF NOT EXISTS CHECK_NUM (SALEDATE char(8) NOT NULL, CHECK_NO char(5) NOT NULL);
CREATE TABLE IF NOT EXISTS REASON_H (
    HDATE_LINK varchar(20), HTYPE varchar(1), NOTE varchar(500), REG_DATE timestamp DEFAULT now()
);

CREATE TABLE IF NOT EXISTS CUSTOMER_EVALUATION (
    ID int PRIMARY KEY, QuesID int, Answer varchar(1000), Customer_Code varchar(8), Reg_Date timestamp DEFAULT now()
);

-- Payments on open checks: cash handed over and change, the currency, and free fields of tenders
-- from outside sources.
ALTER TABLE ORDER_AC
    ADD COLUMN IF NOT EXISTS INMM varchar(2),
    ADD COLUMN IF NOT EXISTS CASH_PAID numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS CASH_CHANGE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS CurrencyCode varchar(10),
    ADD COLUMN IF NOT EXISTS CurrencyConvRate numeric(18,6);
DO $$
BEGIN
    FOR i IN 1..20 LOOP
        EXECUTE format('ALTER TABLE order_ac ADD COLUMN IF NOT EXISTS FIELD%s varchar(200)', i);
    END LOOP;
END $$;

-- Next check of the business day that starts at p_open ('HH:MM'): yyyyMMdd + a 5-digit number
-- from 10001 on (no leading zero, so the code may splice it unquoted).
CREATE OR REPLACE FUNCTION dbo.F_CHECKNO(p_open varchar) RETURNS char(13)
LANGUAGE sql VOLATILE AS $$
    WITH d AS (SELECT to_char(now() - COALESCE(NULLIF(p_open, ''), '00:00')::interval, 'YYYYMMDD') AS day)
    SELECT (d.day || GREATEST(10000,
               (SELECT MAX(c.check_no::int) FROM dbo.check_num c WHERE c.saledate = d.day AND c.check_no ~ '^[0-9]+$'),
               (SELECT MAX(h.check_no::int) FROM dbo.order_h h WHERE h.saledate = d.day AND h.check_no ~ '^[0-9]+$')) + 1)::char(13)
      FROM d
$$;

-- Open checks on a table.
CREATE OR REPLACE FUNCTION dbo.F_CHECKNO_COUNT(p_tab varchar) RETURNS int
LANGUAGE sql STABLE AS $$
    SELECT COUNT(*)::int FROM dbo.order_h WHERE tab_code = p_tab
$$;

-- What the open check comes to (as SALE_H.TAMT), the table charge included.
CREATE OR REPLACE FUNCTION dbo.F_GetOrderTotalAmt(p_saledate varchar, p_check_no varchar) RETURNS numeric
LANGUAGE sql STABLE AS $$
    SELECT ROUND(amt - dc_all + tip_amt + surcharge + tax + surcharge_tax + del_charge + del_charge_tax
                 + COALESCE(table_charge, 0), 4)
      FROM dbo.order_h WHERE saledate = p_saledate AND check_no = p_check_no
$$;

-- Points a check earns: its net amount times the rate (FILED1, percent) of the point code
-- (BASH_CODE + BASD_CODE, setting CF130 field 8); 0 without one.
CREATE OR REPLACE FUNCTION dbo.F_CALCPOINT(p_saledate varchar, p_check_no varchar, p_point varchar) RETURNS numeric
LANGUAGE sql STABLE AS $$
    SELECT COALESCE(ROUND((h.amt - h.dc_all) * dbo.tsql_num(b.filed1) / 100, 2), 0)
      FROM dbo.order_h h
      LEFT JOIN dbo.bas_d b ON b.bash_code || b.basd_code = p_point
     WHERE h.saledate = p_saledate AND h.check_no = p_check_no
$$;

-- Closed sales. SALE_H: the order header plus the sale number (HDATE business day, HNO),
-- CHECK_LINK (SALEDATE + CHECK_NO), TAMT, where it was paid, points; SALE_D/SALE_M/SALE_AC the
-- lines, modifiers and payments.
ALTER TABLE SALE_H
    ADD COLUMN IF NOT EXISTS SALETYPE varchar(1),
    ADD COLUMN IF NOT EXISTS REFUND_LINK varchar(12),
    ADD COLUMN IF NOT EXISTS CAN_INSERT_INTEGRATION smallint DEFAULT 1,
    ADD COLUMN IF NOT EXISTS POS_ID varchar(10),
    ADD COLUMN IF NOT EXISTS CASHBOX varchar(10),
    ADD COLUMN IF NOT EXISTS ADDPOINT numeric(18,2) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TABLE_CHARGE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX1 numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX2 numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX3 numeric(18,4) DEFAULT 0;

-- Discounts of a sale: SALE_DID the discounted line's SNO (DC_AMT off each unit), '0' (or BAS_DC
-- 'DC000') for the whole check (DC_AMT off the check); BAS_DC the discount's BAS_D code.
CREATE TABLE IF NOT EXISTS SALE_DC (
    HDATE char(8) NOT NULL, HNO varchar(4) NOT NULL, SNO int NOT NULL, SALE_DID varchar(4) DEFAULT '0',
    BAS_DC varchar(10), DC_AMT numeric(18,4) DEFAULT 0
);

CREATE TABLE IF NOT EXISTS SALE_M (
    HDATE char(8) NOT NULL, HNO varchar(4) NOT NULL, SNO int NOT NULL, LNO int NOT NULL DEFAULT 0, TNO int NOT NULL DEFAULT 1,
    TAB_CODE varchar(4), ITEM_CODE varchar(6), MODIFIER_HCODE varchar(4), MODIFIER_ECODE varchar(6),
    ADDITIONAL_CODE varchar(10), MPRICE numeric(18,4) DEFAULT 0, MODIFIER_ENTITY_UNAME varchar(200)
);

ALTER TABLE SALE_AC
    ADD COLUMN IF NOT EXISTS TAB_CODE varchar(4), ADD COLUMN IF NOT EXISTS POS_ID varchar(10),
    ADD COLUMN IF NOT EXISTS CASHBOX varchar(10), ADD COLUMN IF NOT EXISTS PAY_GUBUN varchar(5),
    ADD COLUMN IF NOT EXISTS AMT numeric(18,4) DEFAULT 0, ADD COLUMN IF NOT EXISTS VAT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TIP_AMT numeric(18,4) DEFAULT 0, ADD COLUMN IF NOT EXISTS APPTYPE varchar(1) DEFAULT '0',
    ADD COLUMN IF NOT EXISTS SETTLE_END varchar(1), ADD COLUMN IF NOT EXISTS INMM varchar(2),
    ADD COLUMN IF NOT EXISTS CARDCOMPANY_CODE varchar(20), ADD COLUMN IF NOT EXISTS CARDCOMPANY_NAME varchar(50),
    ADD COLUMN IF NOT EXISTS IDSTR varchar(200), ADD COLUMN IF NOT EXISTS APPNO varchar(50),
    ADD COLUMN IF NOT EXISTS APPDATE varchar(20), ADD COLUMN IF NOT EXISTS COMPANYNO varchar(50),
    ADD COLUMN IF NOT EXISTS IN_NAME varchar(100), ADD COLUMN IF NOT EXISTS RECALL_END char(1), ADD COLUMN IF NOT EXISTS EXPDATE varchar(10),
    ADD COLUMN IF NOT EXISTS CASH_PAID numeric(18,4) DEFAULT 0, ADD COLUMN IF NOT EXISTS CASH_CHANGE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS CurrencyCode varchar(10), ADD COLUMN IF NOT EXISTS REG_EMPCODE varchar(6),
    ADD COLUMN IF NOT EXISTS CARDSWIP varchar(2);

-- A sale line or payment has every column of the order line or payment it comes from, but a sale
-- line's modifier price and cancel link (ORDER_D's MPRICE and CANCEL_SNO).
DO $$
DECLARE c record;
BEGIN
    FOR c IN SELECT t.dst, ic.column_name, format_type(a.atttypid, a.atttypmod) AS typ
               FROM (VALUES ('order_d', 'sale_d'), ('order_ac', 'sale_ac')) t(src, dst)
               JOIN information_schema.columns ic ON ic.table_schema = 'dbo' AND ic.table_name = t.src
               JOIN pg_attribute a ON a.attrelid = ('dbo.' || t.src)::regclass AND a.attname = ic.column_name
              WHERE ic.column_name NOT IN ('saledate', 'check_no', 'sno', 'lno')
                AND NOT (t.dst = 'sale_d' AND ic.column_name IN ('mprice', 'cancel_sno')) LOOP
        EXECUTE format('ALTER TABLE %I ADD COLUMN IF NOT EXISTS %I %s', c.dst, c.column_name, c.typ);
    END LOOP;
END $$;

ALTER TABLE SALE_DEL
    ADD COLUMN IF NOT EXISTS DEL_COMP numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DEL_MEMO varchar(500), ADD COLUMN IF NOT EXISTS ADDRESS_CODE varchar(10),
    ADD COLUMN IF NOT EXISTS DEP_DATE timestamp, ADD COLUMN IF NOT EXISTS ARR_DATE timestamp;

-- Delivery sales with a shortage or cash-over, linked to the cashier bank open when they closed.
CREATE TABLE IF NOT EXISTS DEL_SHORT_D (
    HDATE char(8) NOT NULL, HNO varchar(4) NOT NULL, CASHBOX varchar(10), POS_ID varchar(10),
    SALE_HDATE char(8), SALE_HNO varchar(4), REG_DATE timestamp DEFAULT now()
);

-- Columns the two tables share, but those named in p_except (comma separated), as a list.
CREATE OR REPLACE FUNCTION dbo.shared_columns(p_from text, p_to text, p_except text) RETURNS text
LANGUAGE sql STABLE AS $$
    SELECT string_agg(quote_ident(f.column_name), ', ' ORDER BY f.ordinal_position)
      FROM information_schema.columns f
      JOIN information_schema.columns t ON t.table_schema = 'dbo' AND t.table_name = p_to AND t.column_name = f.column_name
     WHERE f.table_schema = 'dbo' AND f.table_name = p_from
       AND f.column_name <> ALL (string_to_array(p_except, ','))
$$;

-- Closes an open check: its header, lines, modifiers, payments and delivery become the sale
-- HDATE/HNO (HDATE the business day that ends at closetime 'HH:MM', HNO the day's next number),
-- the order goes, the customer gets the points, and with clear_gbn '3' the table is freed when no
-- other check is open on it. taxapp '1': the sale carries no tax. RESULT 0, or 1 when the check
-- is not open.
CREATE OR REPLACE FUNCTION dbo.PROC_SALE_PROCESS(tablecode varchar, saledate varchar, checkno varchar, closetime varchar,
    cashbox varchar, posid varchar, regemp varchar, customer varchar, addpoint double precision, clear_gbn varchar,
    pagerno varchar, taxapp varchar)
RETURNS TABLE (RESULT int, HDATE varchar, HNO varchar)
LANGUAGE plpgsql AS $$
DECLARE
    v_date varchar := $2; v_check varchar := $3; v_tab varchar;
    v_hdate varchar := to_char(now() - COALESCE(NULLIF($4, ''), '00:00')::interval, 'YYYYMMDD');
    v_hno varchar;
    k text := 'saledate,check_no,hdate,hno';
BEGIN
    SELECT h.tab_code INTO v_tab FROM dbo.order_h h WHERE h.saledate = v_date AND h.check_no = v_check;
    IF NOT FOUND THEN
        RETURN QUERY SELECT 1, NULL::varchar, NULL::varchar;
        RETURN;
    END IF;
    SELECT lpad((COALESCE(MAX(s.hno::int), 0) + 1)::text, 4, '0') INTO v_hno
      FROM dbo.sale_h s WHERE s.hdate = v_hdate AND s.hno ~ '^[0-9]+$';

    EXECUTE format('INSERT INTO dbo.sale_h (hdate, hno, %1$s) SELECT $1, $2, %1$s FROM dbo.order_h WHERE saledate = $3 AND check_no = $4',
                   dbo.shared_columns('order_h', 'sale_h', k)) USING v_hdate, v_hno, v_date, v_check;
    -- the sale's AMT is the order's (after line discounts) and its DC_AMT the check's whole discount
    UPDATE dbo.sale_h s SET dc_amt = s.dc_all WHERE s.hdate = v_hdate AND s.hno = v_hno;
    UPDATE dbo.sale_h s SET tax1 = t.tax1, tax2 = t.tax2, tax3 = t.tax3
      FROM dbo.F_CALCTAXDTL2(v_date, v_check) t WHERE s.hdate = v_hdate AND s.hno = v_hno;
    INSERT INTO dbo.sale_dc (hdate, hno, sno, sale_did, bas_dc, dc_amt)
    SELECT v_hdate, v_hno, row_number() OVER (ORDER BY x.did), x.did, x.bas, x.amt
      FROM (SELECT d.sno::varchar AS did, d.dc_bas AS bas, d.dc_amt AS amt FROM dbo.order_d d
             WHERE d.saledate = v_date AND d.check_no = v_check AND d.lno = 0 AND d.dc_amt <> 0
            UNION ALL
            SELECT '0', h.dc_rate_bas, h.dc_all FROM dbo.order_h h
             WHERE h.saledate = v_date AND h.check_no = v_check AND h.dc_all <> 0) x;
    IF $12 = '1' THEN
        UPDATE dbo.sale_h s SET tax = 0, tax1 = 0, tax2 = 0, tax3 = 0, surcharge_tax = 0, del_charge_tax = 0 WHERE s.hdate = v_hdate AND s.hno = v_hno;
    END IF;
    UPDATE dbo.sale_h s
       SET check_link = v_date || v_check, customer_code = NULLIF($8, ''), reg_empcode = $7, pos_id = $6, cashbox = $5,
           addpoint = COALESCE($9, 0), pager_no = COALESCE(NULLIF($11, ''), s.pager_no), reg_date = now(),
           tamt = ROUND(s.amt - s.dc_amt + s.tip_amt + s.surcharge + s.tax + s.surcharge_tax + s.del_charge + s.del_charge_tax, 4)
     WHERE s.hdate = v_hdate AND s.hno = v_hno;
    EXECUTE format('INSERT INTO dbo.sale_d (hdate, hno, %1$s) SELECT $1, $2, %1$s FROM dbo.order_d WHERE saledate = $3 AND check_no = $4',
                   dbo.shared_columns('order_d', 'sale_d', k)) USING v_hdate, v_hno, v_date, v_check;
    -- a sale line's SPRICE is what the line comes to after its discount (the order's PRICE + SPRICE + MPRICE)
    UPDATE dbo.sale_d s SET sprice = COALESCE(s.price, 0) + COALESCE(s.sprice, 0) + COALESCE(o.mprice, 0) - COALESCE(s.dc_amt, 0)
      FROM dbo.order_d o
     WHERE s.hdate = v_hdate AND s.hno = v_hno AND o.saledate = v_date AND o.check_no = v_check AND o.sno = s.sno AND o.lno = s.lno;
    -- a line's tax types, unless the sale carries no tax: '1' for each tax it carries, '0' for the others
    UPDATE dbo.sale_d s SET taxtype1 = CASE WHEN COALESCE(s.tax1, 0) <> 0 THEN '1' ELSE '0' END,
           taxtype2 = CASE WHEN COALESCE(s.tax2, 0) <> 0 THEN '1' ELSE '0' END, taxtype3 = CASE WHEN COALESCE(s.tax3, 0) <> 0 THEN '1' ELSE '0' END
     WHERE s.hdate = v_hdate AND s.hno = v_hno AND $12 IS DISTINCT FROM '1';
    EXECUTE format('INSERT INTO dbo.sale_m (hdate, hno, %1$s) SELECT $1, $2, %1$s FROM dbo.order_m WHERE saledate = $3 AND check_no = $4',
                   dbo.shared_columns('order_m', 'sale_m', k)) USING v_hdate, v_hno, v_date, v_check;
    EXECUTE format('INSERT INTO dbo.sale_ac (hdate, hno, %1$s) SELECT $1, $2, %1$s FROM dbo.order_ac WHERE saledate = $3 AND check_no = $4',
                   dbo.shared_columns('order_ac', 'sale_ac', k)) USING v_hdate, v_hno, v_date, v_check;
    EXECUTE format('INSERT INTO dbo.sale_del (hdate, hno, %1$s) SELECT $1, $2, %1$s FROM dbo.order_del WHERE saledate = $3 AND check_no = $4',
                   dbo.shared_columns('order_del', 'sale_del', k)) USING v_hdate, v_hno, v_date, v_check;

    IF COALESCE($9, 0) <> 0 THEN
        UPDATE dbo.customer c SET addpoint = COALESCE(c.addpoint, 0) + $9 WHERE c.customer_code = $8;
    END IF;
    DELETE FROM dbo.order_h h WHERE h.saledate = v_date AND h.check_no = v_check;
    DELETE FROM dbo.tmp_order_d t WHERE t.saledate = v_date AND t.check_no = v_check;
    IF $10 = '3' AND dbo.F_CHECKNO_COUNT(v_tab) = 0 THEN
        UPDATE dbo.tab t SET state = 0 WHERE t.tab_code = v_tab;
    END IF;
    RETURN QUERY SELECT 0, v_hdate, v_hno;
END $$;

-- What the sale receipt joins: gift cards with their issued (IS_AMT) and used (US_AMT) amounts and
-- each sale's load or use of them (CREDIT_LOG, SALE_ID = HDATE + HNO), and the house-account ledger
-- of a customer (CMM: CMM13 charged, CMM15 settled).
CREATE TABLE IF NOT EXISTS CREDIT (
    CREDIT_NO varchar(200) PRIMARY KEY,
    IS_AMT numeric(18,4) DEFAULT 0,
    US_AMT numeric(18,4) DEFAULT 0
);
CREATE TABLE IF NOT EXISTS CREDIT_LOG (
    CREDIT_NO varchar(200),
    SALE_ID varchar(12),
    AMT numeric(18,4) DEFAULT 0,
    SALE_TYPE varchar(2)
);
CREATE TABLE IF NOT EXISTS CMM (
    CUSTOMER_CODE char(8),
    CMM13 numeric(18,4) DEFAULT 0,
    CMM15 numeric(18,4) DEFAULT 0
);
