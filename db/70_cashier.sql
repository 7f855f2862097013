-- Cashier shifts (CashierRepository) and sale receipts (OrdCommon receipts).

-- Cash movements of a drawer: '0' opening float, '1' pay-in, '2' pay-out.
CREATE TABLE IF NOT EXISTS CASH (
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    CASHBOX varchar(10) NOT NULL,
    POS_ID varchar(10),
    CASH_TYPE char(1),
    ACCOUNT_CODE varchar(10),
    AMT numeric(18,4) DEFAULT 0,
    CLOSE_TYPE char(1) DEFAULT '0',
    REG_EMPCODE varchar(6),
    REG_DATE timestamp DEFAULT now()
);

-- Counted denominations (BAS_D 'CU' CU100..CU115) at cashier in ('0') and out ('1').
CREATE TABLE IF NOT EXISTS CASHIER_CASHUNIT (
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    CASHBOX varchar(10) NOT NULL,
    CASHIER_TYPE char(1) NOT NULL,
    CLOSE_TYPE char(1) NOT NULL,
    CU100 numeric(18,4) DEFAULT 0, CU101 numeric(18,4) DEFAULT 0, CU102 numeric(18,4) DEFAULT 0, CU103 numeric(18,4) DEFAULT 0,
    CU104 numeric(18,4) DEFAULT 0, CU105 numeric(18,4) DEFAULT 0, CU106 numeric(18,4) DEFAULT 0, CU107 numeric(18,4) DEFAULT 0,
    CU108 numeric(18,4) DEFAULT 0, CU109 numeric(18,4) DEFAULT 0, CU110 numeric(18,4) DEFAULT 0, CU111 numeric(18,4) DEFAULT 0,
    CU112 numeric(18,4) DEFAULT 0, CU113 numeric(18,4) DEFAULT 0, CU114 numeric(18,4) DEFAULT 0, CU115 numeric(18,4) DEFAULT 0,
    AMT numeric(18,4) DEFAULT 0,
    PRIMARY KEY (HDATE, HNO, CASHBOX, CASHIER_TYPE, CLOSE_TYPE)
);

-- Foreign cash at cashier out: one row with the loose amount (Cash) per currency, one per counted unit (Unit, Qty).
CREATE TABLE IF NOT EXISTS CASHIER_FOREIGNCASHUNIT (
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    SNO int NOT NULL,
    CASHBOX varchar(10),
    CASHIER_TYPE char(1),
    CLOSE_TYPE char(1),
    Currency varchar(10),
    Cash numeric(18,4),
    Unit varchar(10),
    Qty numeric(18,4),
    PRIMARY KEY (HDATE, HNO, SNO)
);

-- Delivery shortages booked against a shift.
CREATE TABLE IF NOT EXISTS DEL_SHORT_H (
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    CASHBOX varchar(10),
    AMOUNT numeric(18,4) DEFAULT 0
);


ALTER TABLE SALE_H
    ADD COLUMN IF NOT EXISTS POS_ID varchar(10),
    ADD COLUMN IF NOT EXISTS CASHBOX varchar(10),
    ADD COLUMN IF NOT EXISTS PERSON numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DC_AMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TIP_AMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS ENDCLOSE char(1) DEFAULT '0';

ALTER TABLE SALE_AC
    ADD COLUMN IF NOT EXISTS POS_ID varchar(10),
    ADD COLUMN IF NOT EXISTS CASHBOX varchar(10),
    ADD COLUMN IF NOT EXISTS APPTYPE char(1) DEFAULT '0',
    ADD COLUMN IF NOT EXISTS TIP_AMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS SETTLE_END char(1),
    ADD COLUMN IF NOT EXISTS FIELD1 varchar(100);

-- One row per payment of a sale with its drawer; TAPPAMT is the amount taken.
CREATE OR REPLACE VIEW dbo.VIEW_SALE_AC AS
SELECT ac.hdate, ac.hno, ac.sno, ac.pos_id, ac.cashbox, ac.pay_type, ac.apptype, ac.appamt AS tappamt, ac.tip_amt, ac.reg_date
  FROM dbo.sale_ac ac;

-- The business day (yyyyMMdd: before the close time hh:mm it is still the day before) and the
-- next shift number of that day in the table p_table (CASH or CASHIER_BANK), as one 12-char text.
CREATE OR REPLACE FUNCTION dbo.F_HDATEHNO(p_table varchar, p_close varchar) RETURNS varchar
LANGUAGE plpgsql STABLE AS $$
DECLARE
    d text := to_char(CASE WHEN localtime < p_close::time THEN current_date - 1 ELSE current_date END, 'YYYYMMDD');
    n int;
BEGIN
    EXECUTE format('SELECT COALESCE(MAX(hno::int), 0) + 1 FROM dbo.%I WHERE hdate = $1 AND hno ~ ''^[0-9]+$''', lower(p_table)) INTO n USING d;
    RETURN d || lpad(n::text, 4, '0');
END $$;

-- Sale receipts: the header, line, discount, modifier and payment columns the receipts read.
ALTER TABLE SALE_H
    ADD COLUMN IF NOT EXISTS CHECK_LINK varchar(13),
    ADD COLUMN IF NOT EXISTS REFUND_LINK varchar(12),
    ADD COLUMN IF NOT EXISTS SALETYPE char(1),
    ADD COLUMN IF NOT EXISTS CUSTOMER_CODE char(8),
    ADD COLUMN IF NOT EXISTS REG_EMPCODE varchar(6),
    ADD COLUMN IF NOT EXISTS SERVER_EMPCODE varchar(6),
    ADD COLUMN IF NOT EXISTS BUSI_TYPE char(1),
    ADD COLUMN IF NOT EXISTS AMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX1 numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX2 numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX3 numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DEL_CHARGE_TAX numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS SURCHARGE_TAX numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS SURCHARGE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DEL_CHARGE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TABLE_CHARGE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS Coupon varchar(50),
    ADD COLUMN IF NOT EXISTS CAR_NUMBER varchar(20),
    ADD COLUMN IF NOT EXISTS ADDPOINT numeric(18,2) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS USEPOINT numeric(18,2) DEFAULT 0;

ALTER TABLE SALE_D
    ADD COLUMN IF NOT EXISTS SPRICE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DC_AMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS ItemSize varchar(10),
    ADD COLUMN IF NOT EXISTS IsEntertainer smallint DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX1 numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX2 numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX3 numeric(18,4) DEFAULT 0;

-- Discounts of a sale: SALE_DID is the discounted line's SNO, '0' for the whole check.
CREATE TABLE IF NOT EXISTS SALE_DC (
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    SNO int NOT NULL DEFAULT 1,
    SALE_DID varchar(10) DEFAULT '0',
    BAS_DC varchar(10),
    DC_AMT numeric(18,4) DEFAULT 0
);

CREATE TABLE IF NOT EXISTS SALE_M (
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    SNO int NOT NULL,
    LNO int NOT NULL DEFAULT 0,
    TNO int NOT NULL DEFAULT 0,
    TAB_CODE varchar(4),
    ITEM_CODE varchar(6),
    MODIFIER_HCODE varchar(10),
    MODIFIER_ECODE varchar(10),
    ADDITIONAL_CODE varchar(10),
    MPRICE numeric(18,4) DEFAULT 0,
    MODIFIER_ENTITY_UNAME varchar(200)
);

ALTER TABLE SALE_AC
    ADD COLUMN IF NOT EXISTS IDSTR varchar(200),
    ADD COLUMN IF NOT EXISTS APPNO varchar(50),
    ADD COLUMN IF NOT EXISTS APPDATE varchar(20),
    ADD COLUMN IF NOT EXISTS CARDCOMPANY_CODE varchar(20),
    ADD COLUMN IF NOT EXISTS CARDCOMPANY_NAME varchar(50),
    ADD COLUMN IF NOT EXISTS COMPANYNO varchar(50),
    ADD COLUMN IF NOT EXISTS IN_NAME varchar(100),
    ADD COLUMN IF NOT EXISTS EXPDATE varchar(10),
    ADD COLUMN IF NOT EXISTS CARDSWIP varchar(2),
    ADD COLUMN IF NOT EXISTS RECALL_END char(1),
    ADD COLUMN IF NOT EXISTS CASH_PAID numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS CASH_CHANGE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS CurrencyCode varchar(10) DEFAULT 'FC100';
DO $$ BEGIN
    FOR i IN 2..20 LOOP
        EXECUTE format('ALTER TABLE dbo.sale_ac ADD COLUMN IF NOT EXISTS field%s varchar(200)', i);
    END LOOP;
END $$;

-- Gift cards: issued (IS_AMT) and used (US_AMT) amounts; CREDIT_LOG has each sale's load or use (SALE_ID = HDATE+HNO).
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

-- House-account ledger of a customer: CMM13 charged, CMM15 settled.
CREATE TABLE IF NOT EXISTS CMM (
    CUSTOMER_CODE char(8),
    CMM13 numeric(18,4) DEFAULT 0,
    CMM15 numeric(18,4) DEFAULT 0
);

-- Payment and discount masters of the POS program.
CREATE TABLE IF NOT EXISTS PAY_MST (
    PayCode varchar(10) PRIMARY KEY,
    NAME varchar(50),
    PayType varchar(10),
    Field3 varchar(50),
    Field11 varchar(50),
    Field20 varchar(50)
);
CREATE TABLE IF NOT EXISTS DC_MST (
    DCCODE varchar(10) PRIMARY KEY,
    DCNAME varchar(50)
);

-- Gift card sold on an open check (MakeCheckBill).
ALTER TABLE ORDER_H ADD COLUMN IF NOT EXISTS GIFTCARDNO varchar(200);
CREATE TABLE IF NOT EXISTS ORDER_CREDIT (
    SALEDATE char(8) NOT NULL,
    CHECK_NO varchar(5) NOT NULL,
    CREDIT_NO varchar(200),
    PAY_AMT numeric(18,4) DEFAULT 0,
    DC_AMT numeric(18,4) DEFAULT 0,
    SALE_TYPE varchar(2)
);
ALTER TABLE SALE_AC ALTER COLUMN CurrencyCode SET DEFAULT 'FC100';

-- Notes of voids (HTYPE 'V', HDATE_LINK = HDATE + HNO) and cancellations.
CREATE TABLE IF NOT EXISTS REASON_H (
    HDATE_LINK varchar(20), HTYPE varchar(1), NOTE varchar(500), REG_DATE timestamp DEFAULT now()
);
