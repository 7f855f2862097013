-- What the staff, delivery, provider, section, tax, cash, inventory, customer and accounting-log
-- reports read (ReportsRepository groups J8-J15): the sale columns they sum, the cash, expense,
-- inventory and evaluation tables, the accounting-integration log, and the views VIEW_SALE_AC,
-- VIEW_SALE_ACSUM and VIEW_EMPLOYEE (created here only if no other file has made them).
SET search_path TO dbo, public;

ALTER TABLE SALE_H
    ADD COLUMN IF NOT EXISTS BUSI_TYPE varchar(1),
    ADD COLUMN IF NOT EXISTS SERVER_EMPCODE varchar(6),
    ADD COLUMN IF NOT EXISTS CUSTOMER_CODE varchar(8),
    ADD COLUMN IF NOT EXISTS SALETYPE varchar(1),
    ADD COLUMN IF NOT EXISTS PERSON int DEFAULT 0,
    ADD COLUMN IF NOT EXISTS POS_ID varchar(10),
    ADD COLUMN IF NOT EXISTS FIRST_DATE timestamp,
    ADD COLUMN IF NOT EXISTS AMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DC_AMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX1 numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX2 numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX3 numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS SURCHARGE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS SURCHARGE_TAX numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DEL_CHARGE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DEL_CHARGE_TAX numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TIP_AMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TABLE_CHARGE numeric(18,4) DEFAULT 0;

ALTER TABLE SALE_AC
    ADD COLUMN IF NOT EXISTS APPTYPE varchar(2),
    ADD COLUMN IF NOT EXISTS POS_ID varchar(10),
    ADD COLUMN IF NOT EXISTS CASHBOX varchar(10),
    ADD COLUMN IF NOT EXISTS TIP_AMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS CASH_PAID numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS CASH_CHANGE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS CurrencyCode varchar(10) DEFAULT 'FC100';

ALTER TABLE SALE_D
    ADD COLUMN IF NOT EXISTS SPRICE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS ItemSize varchar(10),
    ADD COLUMN IF NOT EXISTS COST numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAXTYPE1 varchar(1) DEFAULT '0',
    ADD COLUMN IF NOT EXISTS REG_DATE timestamp DEFAULT now();

ALTER TABLE SALE_DEL
    ADD COLUMN IF NOT EXISTS ADDRESS_CODE varchar(10),
    ADD COLUMN IF NOT EXISTS DEP_DATE timestamp,
    ADD COLUMN IF NOT EXISTS ARR_DATE timestamp;

ALTER TABLE EMPLOYEE ADD COLUMN IF NOT EXISTS Commission numeric(18,4) DEFAULT 0;
ALTER TABLE CUSTOMER
    ADD COLUMN IF NOT EXISTS SEX varchar(1),
    ADD COLUMN IF NOT EXISTS VISIT int DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TaxNo varchar(50);

-- Discounts of a sale: SALE_DID '0' for the whole check, BAS_DC the discount's BAS_D code.
CREATE TABLE IF NOT EXISTS SALE_DC (
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    SNO int NOT NULL,
    PRIMARY KEY (HDATE, HNO, SNO)
);
ALTER TABLE SALE_DC
    ADD COLUMN IF NOT EXISTS SALE_DID varchar(10) DEFAULT '0',
    ADD COLUMN IF NOT EXISTS BAS_DC varchar(10),
    ADD COLUMN IF NOT EXISTS DC_AMT numeric(18,4) DEFAULT 0;

-- Modifiers of the sold lines.
CREATE TABLE IF NOT EXISTS SALE_M (
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    SNO int NOT NULL,
    LNO int NOT NULL DEFAULT 0,
    TNO int NOT NULL DEFAULT 0,
    MODIFIER_HCODE varchar(10),
    MODIFIER_ECODE varchar(10),
    ADDITIONAL_CODE varchar(10),
    MPRICE numeric(18,4) DEFAULT 0
);

-- Pay-ins and pay-outs of the drawer: CASH_TYPE '0'..'4'.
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
ALTER TABLE CASH ADD COLUMN IF NOT EXISTS REMA varchar(500);

-- Every opening of the cash drawer; OPEN_TYPE 0 = with a sale, else without.
CREATE TABLE IF NOT EXISTS CASHDRAW_LOG (
    HDATE char(8) NOT NULL,
    REG_DATE timestamp DEFAULT now(),
    POSID varchar(10),
    OPEN_TYPE int DEFAULT 0,
    REG_EMPCODE varchar(6),
    NOTE varchar(500)
);

-- Expense accounts: CUSTTYPE E expense, M miscellaneous.
CREATE TABLE IF NOT EXISTS ACCOUNT (
    ACCOUNT_CODE varchar(10) PRIMARY KEY,
    NAME varchar(100),
    CUSTTYPE varchar(1)
);

CREATE TABLE IF NOT EXISTS EXPENSE (
    HDATE char(8) NOT NULL,
    HNO varchar(4),
    AMT numeric(18,4) DEFAULT 0,
    TAX numeric(18,4) DEFAULT 0,
    ACCOUNT_CODE varchar(10),
    InvNo varchar(50),
    REG_EMPCODE varchar(6),
    REG_DATE timestamp DEFAULT now()
);

-- Stock on hand, and the stock taken by each sold line (SH_LINK = HDATE + HNO; QTY negative;
-- IVTYPE R by recipe, I the item itself, M by a modifier).
CREATE TABLE IF NOT EXISTS IV (
    ITEM_CODE varchar(6) PRIMARY KEY,
    QTY numeric(18,4) DEFAULT 0
);

CREATE TABLE IF NOT EXISTS IV_SALE (
    SH_LINK varchar(12) NOT NULL,
    SNO int NOT NULL,
    LNO int NOT NULL DEFAULT 0,
    TNO int NOT NULL DEFAULT 0,
    ITEM_CODE varchar(6) NOT NULL,
    QTY numeric(18,4) DEFAULT 0,
    IVTYPE varchar(1)
);

-- Stock taken by a modifier's additional choice: per item (ITEM_MODIFIER_ADDITIONAL), else per
-- modifier entity (MODIFIER_ENTITY_ADDITIONAL); ADDITIONAL_CODE a BAS_D code, IVCONVERT the quantity.
CREATE TABLE IF NOT EXISTS ITEM_MODIFIER_ADDITIONAL (
    ITEM_CODE varchar(6) NOT NULL,
    MODIFIER_HCODE varchar(10) NOT NULL,
    MODIFIER_ECODE varchar(10) NOT NULL,
    ADDITIONAL_CODE varchar(10) NOT NULL,
    IVCONVERT numeric(18,5) DEFAULT 0
);
CREATE TABLE IF NOT EXISTS MODIFIER_ENTITY_ADDITIONAL (
    MODIFIER_HCODE varchar(10) NOT NULL,
    MODIFIER_ECODE varchar(10) NOT NULL,
    ADDITIONAL_CODE varchar(10) NOT NULL,
    ITEM_CODE varchar(6),
    IVCONVERT numeric(18,5) DEFAULT 0
);

-- Customer survey answers.
CREATE TABLE IF NOT EXISTS QuestionsTbl (
    ID int PRIMARY KEY,
    NAME varchar(200),
    NAME2 varchar(200)
);

CREATE TABLE IF NOT EXISTS CUSTOMER_EVALUATION (
    ID int PRIMARY KEY, QuesID int, Answer varchar(1000), Customer_Code varchar(8), Reg_Date timestamp DEFAULT now()
);

-- Accounting-system integration log: one header per operation, its invoice or house-account
-- part, and its message lines.
CREATE TABLE IF NOT EXISTS ACT_SYS_INTEGRATION_LOG_H (
    SYSTEM_CODE int NOT NULL,
    LogID int NOT NULL,
    Operation int,
    RegDate timestamp,
    Status int,
    EmpCode varchar(6),
    HIDE smallint DEFAULT 0,
    PRIMARY KEY (SYSTEM_CODE, LogID)
);
CREATE TABLE IF NOT EXISTS ACT_SYS_INTEGRATION_LOG_INVOICE (
    SYSTEM_CODE int NOT NULL,
    LogID int NOT NULL,
    SaleLink varchar(12),
    CheckNumber varchar(20),
    AccountingCheckNumber varchar(20),
    LastSaleAC_REGDATE timestamp,
    TotalAmountPOPs numeric(18,4),
    TotalAmountAccounting numeric(18,4),
    PRIMARY KEY (SYSTEM_CODE, LogID)
);
CREATE TABLE IF NOT EXISTS ACT_SYS_INTEGRATION_LOG_HA (
    SYSTEM_CODE int NOT NULL,
    LogID int NOT NULL,
    LocalPaymentID varchar(20),
    CUSTOMER_CODE varchar(8),
    LastCUSTOMER_AC_REGDATE timestamp,
    RefNumber varchar(20),
    TotalAmount numeric(18,4),
    PRIMARY KEY (SYSTEM_CODE, LogID)
);
CREATE TABLE IF NOT EXISTS ACT_SYS_INTEGRATION_LOGMSG (
    SYSTEM_CODE int NOT NULL,
    LogID int NOT NULL,
    DLogID int NOT NULL,
    LogType int,
    LogMsg text,
    PRIMARY KEY (SYSTEM_CODE, LogID, DLogID)
);

-- Views over payments and employees, made here only if another file has not made them.
DO $$
BEGIN
    IF to_regclass('dbo.view_employee') IS NULL THEN
        CREATE VIEW dbo.VIEW_EMPLOYEE AS
        SELECT e.employee_code, dbo.F_GETEMPNAME(e.employee_code) AS employee_name FROM dbo.employee e;
    END IF;
    -- One row per payment line; TAPPAMT the amount paid (tip included), TIP_AMT the tip added on it.
    IF to_regclass('dbo.view_sale_ac') IS NULL THEN
        CREATE VIEW dbo.VIEW_SALE_AC AS
        SELECT a.hdate, a.hno, a.sno, a.pos_id, a.pay_type, a.appamt AS tappamt, a.tip_amt,
               b.name AS cardcompany_name, NULL::varchar AS appno, NULL::varchar AS idstr, a.apptype, a.reg_date
          FROM dbo.sale_ac a
          LEFT JOIN dbo.bas_d b ON b.bash_code || b.basd_code = a.pay_type;
    END IF;
    -- Payments of a sale by tender: PY100 cash, PY101 card, PY102 check, PY103 gift, PY104 house
    -- account, PY105 points, the rest other.
    IF to_regclass('dbo.view_sale_acsum') IS NULL THEN
        CREATE VIEW dbo.VIEW_SALE_ACSUM AS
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
    END IF;
END $$;
