-- Check change audit (AuditRepository.REP_ORDER_DETAILS): the open-check columns it compares, and
-- the index of ORDER_D_LOG, the earlier versions of order lines (written by the order code:
-- ChangeID is the check's ORDER_H_LOG ChangeID at the time).
SET search_path TO dbo, public;

-- REG_DATE: when the header was last written; TAB_OLD: the table the check came from.
DO $$
DECLARE t text;
BEGIN
    FOREACH t IN ARRAY ARRAY['order_h', 'order_h_log'] LOOP
        EXECUTE format('ALTER TABLE %I
            ADD COLUMN IF NOT EXISTS REG_DATE timestamp DEFAULT now(),
            ADD COLUMN IF NOT EXISTS TAB_OLD varchar(4)', t);
    END LOOP;
END $$;

CREATE INDEX IF NOT EXISTS ORDER_D_LOG_CHECK ON ORDER_D_LOG (SALEDATE, CHECK_NO);
