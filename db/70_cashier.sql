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
    ADD COLUMN IF NOT EXISTS ENDCLOSE char(1) DEFAULT '0';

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

-- Sale receipts: the points a sale used.
ALTER TABLE SALE_H
    ADD COLUMN IF NOT EXISTS USEPOINT numeric(18,2) DEFAULT 0;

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
