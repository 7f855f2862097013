-- Check change audit (AuditRepository.REP_ORDER_DETAILS): the open-check and sale columns it
-- compares, and ORDER_D_LOG, the earlier versions of order lines (written by the order code:
-- ChangeID is the check's ORDER_H_LOG ChangeID at the time).
SET search_path TO dbo, public;

-- REG_DATE: when the header was last written; TAB_OLD: the table the check came from.
DO $$
DECLARE t text;
BEGIN
    FOREACH t IN ARRAY ARRAY['order_h', 'order_h_log'] LOOP
        EXECUTE format('ALTER TABLE %I
            ADD COLUMN IF NOT EXISTS REG_EMPCODE varchar(6),
            ADD COLUMN IF NOT EXISTS REG_DATE timestamp DEFAULT now(),
            ADD COLUMN IF NOT EXISTS TAB_OLD varchar(4),
            ADD COLUMN IF NOT EXISTS DC_AMT numeric(18,4) DEFAULT 0,
            ADD COLUMN IF NOT EXISTS FIRST_DATE timestamp', t);
    END LOOP;
END $$;

-- Order and sale lines: ORDER_TYPE, discount authoriser DC_Auth, OLD_LINK (the table code and
-- check a moved line came from; first 4 characters the table), size price, salesman.
DO $$
DECLARE t text;
BEGIN
    FOREACH t IN ARRAY ARRAY['order_d', 'sale_d'] LOOP
        EXECUTE format('ALTER TABLE %I
            ADD COLUMN IF NOT EXISTS POS_ID varchar(10),
            ADD COLUMN IF NOT EXISTS ORDER_TYPE varchar(2),
            ADD COLUMN IF NOT EXISTS ITEM_CODE varchar(6),
            ADD COLUMN IF NOT EXISTS ITEM_SUBMENU varchar(6),
            ADD COLUMN IF NOT EXISTS SPRICE numeric(18,4) DEFAULT 0,
            ADD COLUMN IF NOT EXISTS DC_AMT numeric(18,4) DEFAULT 0,
            ADD COLUMN IF NOT EXISTS DC_BAS varchar(5),
            ADD COLUMN IF NOT EXISTS DC_Auth varchar(6),
            ADD COLUMN IF NOT EXISTS OLD_LINK varchar(30),
            ADD COLUMN IF NOT EXISTS BUSI_TYPE varchar(1),
            ADD COLUMN IF NOT EXISTS REG_EMPCODE varchar(6),
            ADD COLUMN IF NOT EXISTS REG_DATE timestamp DEFAULT now(),
            ADD COLUMN IF NOT EXISTS SEAT_NO varchar(5) DEFAULT %L,
            ADD COLUMN IF NOT EXISTS ItemSize varchar(10),
            ADD COLUMN IF NOT EXISTS SizePrice numeric(18,4) DEFAULT 0,
            ADD COLUMN IF NOT EXISTS IsEntertainer smallint DEFAULT 0,
            ADD COLUMN IF NOT EXISTS SALEMAN varchar(6),
            ADD COLUMN IF NOT EXISTS TM_CODE varchar(10)', t, '');
    END LOOP;
END $$;
ALTER TABLE ORDER_D ADD COLUMN IF NOT EXISTS MPRICE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS CANCEL_SNO int,
    ADD COLUMN IF NOT EXISTS STATE varchar(1),
    ADD COLUMN IF NOT EXISTS HOLDTIME timestamp;

-- The sale header columns the audit shows (the sales area adds the rest).
ALTER TABLE SALE_H
    ADD COLUMN IF NOT EXISTS CHECK_LINK varchar(13),
    ADD COLUMN IF NOT EXISTS BUSI_TYPE varchar(1),
    ADD COLUMN IF NOT EXISTS AMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DC_AMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS PERSON int DEFAULT 0,
    ADD COLUMN IF NOT EXISTS SERVER_EMPCODE varchar(6),
    ADD COLUMN IF NOT EXISTS REG_EMPCODE varchar(6),
    ADD COLUMN IF NOT EXISTS FIRST_DATE timestamp;

CREATE TABLE IF NOT EXISTS ORDER_D_LOG (
    ChangeID int NOT NULL,
    TAB_CODE varchar(4),
    SALEDATE char(8) NOT NULL,
    CHECK_NO varchar(5) NOT NULL,
    SNO int NOT NULL,
    LNO int NOT NULL DEFAULT 0
);
ALTER TABLE ORDER_D_LOG
    ADD COLUMN IF NOT EXISTS STATE varchar(1),
    ADD COLUMN IF NOT EXISTS POS_ID varchar(10),
    ADD COLUMN IF NOT EXISTS ORDER_TYPE varchar(2),
    ADD COLUMN IF NOT EXISTS ITEM_CODE varchar(6),
    ADD COLUMN IF NOT EXISTS ITEM_SUBMENU varchar(6),
    ADD COLUMN IF NOT EXISTS QTY numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS PRICE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS SPRICE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS MPRICE numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DC_AMT numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS DC_BAS varchar(5),
    ADD COLUMN IF NOT EXISTS DC_Auth varchar(6),
    ADD COLUMN IF NOT EXISTS OLD_LINK varchar(30),
    ADD COLUMN IF NOT EXISTS BUSI_TYPE varchar(1),
    ADD COLUMN IF NOT EXISTS CANCEL_SNO int,
    ADD COLUMN IF NOT EXISTS HOLDTIME timestamp,
    ADD COLUMN IF NOT EXISTS REG_EMPCODE varchar(6),
    ADD COLUMN IF NOT EXISTS REG_DATE timestamp,
    ADD COLUMN IF NOT EXISTS TM_CODE varchar(10),
    ADD COLUMN IF NOT EXISTS SEAT_NO varchar(5),
    ADD COLUMN IF NOT EXISTS ItemSize varchar(10),
    ADD COLUMN IF NOT EXISTS SizePrice numeric(18,4),
    ADD COLUMN IF NOT EXISTS IsEntertainer smallint,
    ADD COLUMN IF NOT EXISTS SALEMAN varchar(6);
CREATE INDEX IF NOT EXISTS ORDER_D_LOG_CHECK ON ORDER_D_LOG (SALEDATE, CHECK_NO);
