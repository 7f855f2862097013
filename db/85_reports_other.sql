-- What the staff, delivery, provider, section, tax, cash, inventory, customer and accounting-log
-- reports of ReportsRepository read: the sale columns they sum, the cash, expense,
-- inventory and evaluation tables, and the accounting-integration log.
SET search_path TO dbo, public;

ALTER TABLE SALE_D
    ADD COLUMN IF NOT EXISTS TAXTYPE1 varchar(1) DEFAULT '0';

ALTER TABLE EMPLOYEE ADD COLUMN IF NOT EXISTS Commission numeric(18,4) DEFAULT 0;
ALTER TABLE CUSTOMER
    ADD COLUMN IF NOT EXISTS SEX varchar(1),
    ADD COLUMN IF NOT EXISTS VISIT int DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TaxNo varchar(50);

-- Pay-ins and pay-outs of the drawer: CASH_TYPE '0'..'4'.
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

-- Accounting-system integration log: one header per operation (Operation, Status:
-- AccountSystemLog*Enum), its invoice or house-account payment part, and its message lines.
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
