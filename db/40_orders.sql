-- Open orders as the order bill, delivery slips and driver print-outs read them: the rest of the
-- ORDER_H / ORDER_D columns, modifiers (ORDER_M), prepayments (ORDER_AC), delivery addresses
-- (ORDER_DEL), the waiting list (RESERVATION), and the name and tax functions the bill uses.
SET search_path TO dbo, public;

-- BUSI_TYPE D dine-in, T/E take-out, C drive-thru, R delivery, A catering; money numeric, not null.
DO $$
DECLARE t text;
BEGIN
    FOREACH t IN ARRAY ARRAY['order_h', 'order_h_log'] LOOP
        EXECUTE format('ALTER TABLE %I
            ADD COLUMN IF NOT EXISTS SERVER_EMPCODE varchar(6),
            ADD COLUMN IF NOT EXISTS REG_EMPCODE varchar(6),
            ADD COLUMN IF NOT EXISTS CUSTOMER_CODE varchar(8),
            ADD COLUMN IF NOT EXISTS CUSTOMERNAME varchar(100),
            ADD COLUMN IF NOT EXISTS CUSTOMERPHONE varchar(30),
            ADD COLUMN IF NOT EXISTS BUSI_TYPE varchar(1),
            ADD COLUMN IF NOT EXISTS DC_ALL numeric(18,4) DEFAULT 0,
            ADD COLUMN IF NOT EXISTS DC_AMT numeric(18,4) DEFAULT 0,
            ADD COLUMN IF NOT EXISTS DC_RATE_BAS varchar(10),
            ADD COLUMN IF NOT EXISTS TAX numeric(18,4) DEFAULT 0,
            ADD COLUMN IF NOT EXISTS SURCHARGE numeric(18,4) DEFAULT 0,
            ADD COLUMN IF NOT EXISTS SURCHARGE_TAX numeric(18,4) DEFAULT 0,
            ADD COLUMN IF NOT EXISTS DEL_CHARGE numeric(18,4) DEFAULT 0,
            ADD COLUMN IF NOT EXISTS DEL_CHARGE_TAX numeric(18,4) DEFAULT 0,
            ADD COLUMN IF NOT EXISTS TIP_AMT numeric(18,4) DEFAULT 0,
            ADD COLUMN IF NOT EXISTS PAGER_NO varchar(20),
            ADD COLUMN IF NOT EXISTS Coupon varchar(50),
            ADD COLUMN IF NOT EXISTS CAR_NUMBER varchar(30),
            ADD COLUMN IF NOT EXISTS FIRST_DATE timestamp,
            ADD COLUMN IF NOT EXISTS SPROVIDER_CODE varchar(10),
            ADD COLUMN IF NOT EXISTS PAID smallint DEFAULT 0,
            ADD COLUMN IF NOT EXISTS PAYCARD smallint', t);
    END LOOP;
END $$;

-- LNO 0 is the item, LNO > 0 its combo sub-items; CANCEL_SNO is the SNO a cancelling line voids;
-- DC_AMT is per unit; DC_BAS a BAS_D code (BASH_CODE + BASD_CODE); SEAT_NO '' or a number.
ALTER TABLE ORDER_D
    ADD COLUMN IF NOT EXISTS ITEM_CODE varchar(6),
    ADD COLUMN IF NOT EXISTS ITEM_SUBMENU varchar(6),
    ADD COLUMN IF NOT EXISTS SPRICE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS MPRICE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DC_AMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DC_BAS varchar(5),
    ADD COLUMN IF NOT EXISTS CANCEL_SNO int,
    ADD COLUMN IF NOT EXISTS SEAT_NO varchar(5) DEFAULT '',
    ADD COLUMN IF NOT EXISTS ItemSize varchar(10),
    ADD COLUMN IF NOT EXISTS IsEntertainer smallint DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX1 numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX2 numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX3 numeric(18,4) DEFAULT 0;

-- Modifiers of an order line; MODIFIER_HCODE '9999' with MODIFIER_ECODE '999999' is a free-text
-- modifier named MODIFIER_ENTITY_UNAME. ADDITIONAL_CODE is a BAS_D code (e.g. "extra", "no").
CREATE TABLE IF NOT EXISTS MODIFIER_ENTITY (
    MODIFIER_ECODE varchar(6) PRIMARY KEY,
    MODIFIER_HCODE varchar(4),
    NAME varchar(200),
    ITEM_CODE varchar(6)
);

CREATE TABLE IF NOT EXISTS ORDER_M (
    TAB_CODE varchar(4),
    SALEDATE char(8) NOT NULL,
    CHECK_NO varchar(5) NOT NULL,
    SNO int NOT NULL,
    LNO int NOT NULL DEFAULT 0,
    TNO int NOT NULL,
    ITEM_CODE varchar(6),
    MODIFIER_HCODE varchar(4),
    MODIFIER_ECODE varchar(6),
    ADDITIONAL_CODE varchar(10),
    MPRICE numeric(18,4) DEFAULT 0,
    MODIFIER_ENTITY_UNAME varchar(200)
);

-- Payments taken on an open check; PAY_TYPE a BAS_D 'PY' code; APPTYPE '1' card approval.
CREATE TABLE IF NOT EXISTS ORDER_AC (
    TAB_CODE varchar(4),
    SALEDATE char(8) NOT NULL,
    CHECK_NO varchar(5) NOT NULL,
    SNO int NOT NULL,
    POS_ID varchar(10),
    CASHBOX varchar(10),
    PAY_GUBUN varchar(5),
    PAY_TYPE varchar(10),
    APPAMT numeric(18,4) DEFAULT 0,
    AMT numeric(18,4) DEFAULT 0,
    VAT numeric(18,4) DEFAULT 0,
    TIP_AMT numeric(18,4) DEFAULT 0,
    APPTYPE varchar(1),
    SETTLE_END varchar(1),
    CARDCOMPANY_CODE varchar(10),
    CARDCOMPANY_NAME varchar(50),
    COMPANYNO varchar(30),
    IDSTR varchar(200),
    APPNO varchar(30),
    APPDATE varchar(14),
    EXPDATE varchar(10),
    IN_NAME varchar(100),
    RECALL_END varchar(1),
    REG_EMPCODE varchar(6),
    REG_DATE timestamp DEFAULT now(),
    PRIMARY KEY (SALEDATE, CHECK_NO, SNO)
);

CREATE TABLE IF NOT EXISTS ORDER_DEL (
    SALEDATE char(8) NOT NULL,
    CHECK_NO varchar(5) NOT NULL,
    ADDRESS_CODE varchar(10),
    DEL_MEMO varchar(500),
    PRIMARY KEY (SALEDATE, CHECK_NO)
);

-- Waiting list (RESERVATION_TYPE 1) of a day; STATE 0 still waiting.
CREATE TABLE IF NOT EXISTS RESERVATION (
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    RESERVATION_TYPE int DEFAULT 0,
    WAITNO varchar(10),
    STATE int DEFAULT 0,
    REG_DATE timestamp DEFAULT now(),
    PRIMARY KEY (HDATE, HNO)
);

-- Delivered sales and their driver; TAMT the sale's total.
ALTER TABLE SALE_DEL ADD COLUMN IF NOT EXISTS DEL_EMPCODE varchar(6);
ALTER TABLE SALE_H ADD COLUMN IF NOT EXISTS TAMT numeric(18,4) DEFAULT 0;

-- Names as printed: first and last name of an employee or customer, the name of a table.
CREATE OR REPLACE FUNCTION dbo.F_GETEMPNAME(p_emp varchar) RETURNS varchar
LANGUAGE sql STABLE AS $$
    SELECT concat_ws(' ', NULLIF(btrim(e.firstname), ''), NULLIF(btrim(e.lastname), ''))::varchar
      FROM dbo.employee e WHERE e.employee_code = p_emp
$$;

CREATE OR REPLACE FUNCTION dbo.F_GETCUSTOMERNAME(p_customer varchar) RETURNS varchar
LANGUAGE sql STABLE AS $$
    SELECT concat_ws(' ', NULLIF(btrim(c.firstname), ''), NULLIF(btrim(c.middleinitial), ''), NULLIF(btrim(c.lastname), ''))::varchar
      FROM dbo.customer c WHERE c.customer_code = p_customer
$$;

CREATE OR REPLACE FUNCTION dbo.F_GETTABLENAME(p_tab varchar) RETURNS varchar
LANGUAGE sql STABLE AS $$
    SELECT t.name FROM dbo.tab t WHERE t.tab_code = p_tab
$$;

-- The check's item tax (ORDER_H.TAX) split into the three configured taxes in proportion to
-- their rates (BAS_D 'CF' 101..103, FILED2); all of it is tax 1 when no rate is set.
CREATE OR REPLACE FUNCTION dbo.F_CALCTAXDTL2(p_saledate varchar, p_check_no varchar)
RETURNS TABLE (TAX1 numeric(18,4), TAX2 numeric(18,4), TAX3 numeric(18,4))
LANGUAGE sql STABLE AS $$
    WITH r AS (
        SELECT COALESCE(MAX(CASE WHEN b.basd_code = '101' THEN dbo.tsql_num(b.filed2) END), 0) AS r1,
               COALESCE(MAX(CASE WHEN b.basd_code = '102' THEN dbo.tsql_num(b.filed2) END), 0) AS r2,
               COALESCE(MAX(CASE WHEN b.basd_code = '103' THEN dbo.tsql_num(b.filed2) END), 0) AS r3
          FROM dbo.bas_d b WHERE b.bash_code = 'CF' AND b.basd_code IN ('101', '102', '103'))
    SELECT CASE WHEN r1 + r2 + r3 = 0 THEN h.tax ELSE round(h.tax * r1 / (r1 + r2 + r3), 4) END,
           CASE WHEN r1 + r2 + r3 = 0 THEN 0 ELSE round(h.tax * r2 / (r1 + r2 + r3), 4) END,
           CASE WHEN r1 + r2 + r3 = 0 THEN 0 ELSE round(h.tax * r3 / (r1 + r2 + r3), 4) END
      FROM dbo.order_h h CROSS JOIN r
     WHERE h.saledate = p_saledate AND h.check_no = p_check_no
$$;
