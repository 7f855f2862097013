-- The shop database (POPSR) in PostgreSQL, standing in for SQL Server. Everything lives in schema dbo.
-- Column types follow the code's use: codes are varchar/char, money and quantities numeric,
-- HDATE/SALEDATE char(8) yyyyMMdd, flags smallint.
CREATE SCHEMA IF NOT EXISTS dbo;
SET search_path TO dbo, public;

-- Code table: BASH_CODE group, BASD_CODE code; CF rows are the shop's configuration (FILED1..FILED12).
CREATE TABLE BAS_D (
    BASH_CODE varchar(2) NOT NULL,
    BASD_CODE varchar(10) NOT NULL,
    NAME varchar(200),
    NAME2 varchar(200),
    FILED1 varchar(200), FILED2 varchar(200), FILED3 varchar(200), FILED4 varchar(200),
    FILED5 varchar(200), FILED6 varchar(200), FILED7 varchar(200), FILED8 varchar(200),
    FILED9 varchar(200), FILED10 varchar(200), FILED11 varchar(200), FILED12 varchar(200),
    FILED13 varchar(200), FILED14 varchar(200), FILED15 varchar(200), FILED16 varchar(200),
    FILED17 varchar(200), FILED18 varchar(200), FILED19 varchar(200), FILED20 varchar(200),
    HIDE smallint DEFAULT 0,
    PRIMARY KEY (BASH_CODE, BASD_CODE)
);

-- Messages by id: MSG for screens, PRINTMSG for receipts (clsConfig.getmsg / getprintmsg).
CREATE TABLE BAS_MESSAGE (
    MSG_ID varchar(10) PRIMARY KEY,
    MSG varchar(500),
    PRINTMSG varchar(500)
);

-- Terminals: LANGUAGE / SECOUNDLANGUAGE name a column of the LANGUAGE table.
CREATE TABLE POS (
    POS_ID varchar(10) PRIMARY KEY,
    NAME varchar(100),
    POSTYPE int DEFAULT 0,
    LANGUAGE varchar(10),
    SECOUNDLANGUAGE varchar(10)
);

-- This terminal's devices: UNITTYPE R00 receipt, B00 bill, C00 customer display, Knn kitchen printers.
CREATE TABLE POSUNIT (
    POS_ID varchar(10) NOT NULL,
    UNITTYPE varchar(10) NOT NULL,
    BAS_PT varchar(10),
    PORT varchar(100),
    PORTPROP varchar(100),
    NAME varchar(100),
    POSMODEL varchar(20),
    VALUE1 varchar(100),
    VALUE2 varchar(100),
    BACKUP_UNITTYPE varchar(10),
    PRIMARY KEY (POS_ID, UNITTYPE)
);

-- Button layouts of the order screens (clsConfig.GetBtnLayoutInfo); LAYOUT_TYPE '0' layout, '1' enable setting.
CREATE TABLE BTN_LAYOUT (
    FORM_TYPE varchar(20),
    BUSI_TYPE varchar(10),
    LAYOUT_TYPE varchar(1),
    POS_ID varchar(10),
    CODE varchar(20),
    X int,
    Y int,
    PAGE int,
    ENABLECHK varchar(1),
    FONTKIND varchar(50),
    FONTSIZE varchar(10),
    FONTCOLOR varchar(6)
);

-- Tables and checks held open at a terminal.
CREATE TABLE TAB_LOCK (
    TAB_CODE varchar(10),
    SALEDATE char(8),
    CHECK_NO varchar(5),
    POS_ID varchar(10)
);

CREATE TABLE LANGUAGE (
    ENG varchar(500),
    ARA varchar(500),
    PrintRcp int DEFAULT 1
);

CREATE TABLE EMPLOYEE (
    EMPLOYEE_CODE varchar(6) PRIMARY KEY,
    LASTNAME varchar(100),
    FIRSTNAME varchar(100),
    HIDE smallint DEFAULT 0
);

CREATE TABLE EMPLOYEE_SECURITY (
    EMPLOYEE_CODE varchar(6) PRIMARY KEY,
    LOGINPW varchar(50)
);

CREATE TABLE CUSTOMER (
    CUSTOMER_CODE char(8) PRIMARY KEY,
    CUSTOMERTYPE smallint DEFAULT 0,
    CUSTOMER_GROUP varchar(10),
    CUSTOMER_CARD varchar(30),
    LASTNAME varchar(100),
    FIRSTNAME varchar(100),
    MIDDLEINITIAL varchar(10),
    PHONE varchar(30),
    MOBILE varchar(30),
    Mail varchar(100),
    ADDPOINT numeric(18,2) DEFAULT 0,
    USEPOINT numeric(18,2) DEFAULT 0,
    HIDE smallint DEFAULT 0,
    REG_DATE timestamp
);

CREATE TABLE CUSTOMER_CRM (
    CUSTOMER_CODE char(8) PRIMARY KEY,
    EMPLOYEE_CODE varchar(6),
    ALIAS varchar(100),
    BIRTHDAY varchar(8),
    BIRTHTYPE smallint,
    MARRIAGEDATE varchar(8),
    BAS_JB varchar(10),
    DELZIP_CODE varchar(10),
    DELPHONE varchar(30),
    DELAREA varchar(100)
);

CREATE TABLE CUSTOMER_ADDRESS (
    ADDRESS_CODE varchar(10) PRIMARY KEY,
    CUSTOMER_CODE char(8),
    Address varchar(200),
    Street varchar(200),
    City varchar(100),
    State varchar(100),
    Zip varchar(20),
    HIDE smallint DEFAULT 0
);

CREATE TABLE CITY (
    City varchar(100) PRIMARY KEY
);

-- House-account payments.
CREATE TABLE CUSTOMER_AC (
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    SNO int NOT NULL,
    CUSTOMER_CODE char(8),
    PAY_TYPE varchar(10),
    APPAMT numeric(18,4),
    POS_ID varchar(10),
    CASHBOX varchar(10),
    REG_EMPCODE varchar(6),
    REG_DATE timestamp DEFAULT now(),
    PRIMARY KEY (HDATE, HNO, SNO)
);

-- One row per cashier shift; CLOSE_TYPE '0' open, '1' closed.
CREATE TABLE CASHIER_BANK (
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    CASHBOX varchar(10) NOT NULL,
    POS_ID varchar(10),
    EMPLOYEE_CODE varchar(6),
    CLOSE_EMPCODE varchar(6),
    CLOSE_TYPE char(1) DEFAULT '0',
    CASHIER_TYPE char(1),
    IsStartOfDay smallint DEFAULT 0,
    IsEndOfDay char(1),
    BLIND_FLAG char(1),
    BLIND_EDITDATE timestamp,
    BLIND_EDITEMP varchar(6),
    SD char(1),
    CASHIERIN timestamp,
    CASHIEROUT timestamp,
    CASHERINAMT numeric(18,4), CASHEROUTAMT numeric(18,4),
    SAMT numeric(18,4), SCOUNT numeric(18,4), SERVICE_AMT numeric(18,4), DC_AMT numeric(18,4), TIP_AMT numeric(18,4),
    CASH numeric(18,4), CASH_COUNT numeric(18,4), CARD numeric(18,4), CARD_COUNT numeric(18,4),
    MISU numeric(18,4), MISU_COUNT numeric(18,4), POINT numeric(18,4), POINT_COUNT numeric(18,4),
    COUPON numeric(18,4), COUPON_COUNT numeric(18,4), BANK numeric(18,4), BANK_COUNT numeric(18,4),
    PERSON numeric(18,4), TRATE numeric(18,4), POSCASH numeric(18,4), DIFFAMT numeric(18,4),
    CASH_IN numeric(18,4), CASH_OUT numeric(18,4),
    DIFFMEMO varchar(500),
    PRIMARY KEY (HDATE, HNO, CASHBOX)
);
