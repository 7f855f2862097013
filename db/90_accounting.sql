-- Accounting-system link (QuickBooks Desktop) and the call-centre branches.

-- One row per supported accounting system; settings are XML (Util.SetXMLColumn).
CREATE TABLE IF NOT EXISTS ACT_SYS_INTEGRATION (
    SYSTEM_CODE int PRIMARY KEY,
    NAME varchar(100),
    HIDE smallint DEFAULT 0,
    ConnectionSettings text,
    ConfigSettings text,
    SendOnPOSID varchar(10),
    LastSync timestamp
);
INSERT INTO ACT_SYS_INTEGRATION (SYSTEM_CODE, NAME, HIDE) VALUES (1, 'QuickBooks Desktop', 0) ON CONFLICT DO NOTHING;

-- Log: a header per operation (Operation, Status: AccountSystemLog*Enum), the invoice or
-- house-account payment it concerns, and its detail messages.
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

-- What an invoice is built from: the sale's customer, staff, charges and taxes, its refund link.
ALTER TABLE SALE_H
    ADD COLUMN IF NOT EXISTS CUSTOMER_CODE varchar(8),
    ADD COLUMN IF NOT EXISTS SERVER_EMPCODE varchar(6),
    ADD COLUMN IF NOT EXISTS REG_EMPCODE varchar(6),
    ADD COLUMN IF NOT EXISTS SALETYPE varchar(1),
    ADD COLUMN IF NOT EXISTS REFUND_LINK varchar(12),
    ADD COLUMN IF NOT EXISTS CAN_INSERT_INTEGRATION smallint,
    ADD COLUMN IF NOT EXISTS SURCHARGE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TIP_AMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DEL_CHARGE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TABLE_CHARGE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS SURCHARGE_TAX numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DEL_CHARGE_TAX numeric(18,4) DEFAULT 0;
ALTER TABLE SALE_D
    ADD COLUMN IF NOT EXISTS SPRICE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS REFUND_LINK varchar(12),
    ADD COLUMN IF NOT EXISTS REFUND_SNO int,
    ADD COLUMN IF NOT EXISTS TAXTYPE1 varchar(1) DEFAULT '0',
    ADD COLUMN IF NOT EXISTS TAXTYPE2 varchar(1) DEFAULT '0',
    ADD COLUMN IF NOT EXISTS TAXTYPE3 varchar(1) DEFAULT '0',
    ADD COLUMN IF NOT EXISTS TAX1 numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX2 numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS TAX3 numeric(18,4) DEFAULT 0;
-- Discounts of a sale: SALE_DID '0' (or BAS_DC 'DC000') for the whole sale, else the SALE_D line.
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

-- Branches a call centre sends orders to, by the product key of their licence.
CREATE TABLE IF NOT EXISTS BRANCHES (
    BRANCH_CODE varchar(10) PRIMARY KEY,
    NAME varchar(100),
    PRODUCT_KEY varchar(50)
);
