-- Accounting-system link (QuickBooks Desktop).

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

-- What an invoice is built from: a sale line's refund link and tax types.
ALTER TABLE SALE_D
    ADD COLUMN IF NOT EXISTS REFUND_LINK varchar(12),
    ADD COLUMN IF NOT EXISTS REFUND_SNO int,
    ADD COLUMN IF NOT EXISTS TAXTYPE2 varchar(1) DEFAULT '0',
    ADD COLUMN IF NOT EXISTS TAXTYPE3 varchar(1) DEFAULT '0';
