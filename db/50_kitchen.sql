-- Kitchen tickets: the order columns the kitchen reads, kitchen memos (ORDER_K) of an order line,
-- and the functions that list the lines each kitchen printer gets.
-- A line goes to every print point of its item (ITEM_PRINT.BAS_PT) that is a kitchen unit (K__)
-- of the POS in question; the print point is the ticket's PORT.
SET search_path TO dbo, public;

DO $$
DECLARE t text;
BEGIN
    FOREACH t IN ARRAY ARRAY['order_h', 'order_h_log'] LOOP
        EXECUTE format('ALTER TABLE %I
            ADD COLUMN IF NOT EXISTS PERSON int DEFAULT 0,
            ADD COLUMN IF NOT EXISTS SOURCE_TYPE int,
            ADD COLUMN IF NOT EXISTS NOTE varchar(500)', t);
    END LOOP;
END $$;

-- POS_ID: the terminal that took the line; HOLDTIME: the line waits for the kitchen until then.
ALTER TABLE ORDER_D
    ADD COLUMN IF NOT EXISTS POS_ID varchar(10),
    ADD COLUMN IF NOT EXISTS STATE varchar(1),
    ADD COLUMN IF NOT EXISTS HOLDTIME timestamp;

-- Kitchen memos of an order line: typed text (USEMEMO) or a stored memo (BAS_KM, a BAS_D code).
CREATE TABLE IF NOT EXISTS ORDER_K (
    TAB_CODE varchar(4),
    SALEDATE char(8) NOT NULL,
    CHECK_NO varchar(5) NOT NULL,
    SNO int NOT NULL,
    LNO int NOT NULL DEFAULT 0,
    TNO int NOT NULL,
    USEMEMO varchar(500),
    BAS_KM varchar(10)
);

ALTER TABLE SALE_H ADD COLUMN IF NOT EXISTS CHECK_LINK varchar(13);
CREATE TABLE IF NOT EXISTS SALE_D (
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    SNO int NOT NULL,
    LNO int NOT NULL DEFAULT 0,
    PRIMARY KEY (HDATE, HNO, SNO, LNO)
);
ALTER TABLE SALE_D
    ADD COLUMN IF NOT EXISTS ITEM_CODE varchar(6),
    ADD COLUMN IF NOT EXISTS ITEM_SUBMENU varchar(6),
    ADD COLUMN IF NOT EXISTS QTY numeric(18,4) DEFAULT 0,
    ADD COLUMN IF NOT EXISTS PRICE numeric(18,4) DEFAULT 0;

-- Every kitchen row of the open orders: the line's item (KIND 0), its modifiers (1) and memos (2),
-- once per print point of the item. HOLDTIME is the hold of the line's item (LNO 0); VOIDED marks
-- cancelling lines and the lines they cancel.
CREATE OR REPLACE VIEW dbo.KITCHEN_LINE AS
SELECT od.saledate, od.check_no, od.sno, od.lno AS od_lno, x.kind, ip.bas_pt AS port, x.qty, x.name,
       x.memo, x.tno, i.weightchk::varchar AS weightchk, x.sub_name, x.unitcode, od.pos_id,
       od.tab_code, od.reg_date, m0.holdtime,
       od.cancel_sno IS NOT NULL OR EXISTS (SELECT 1 FROM dbo.order_d c WHERE c.saledate = od.saledate
           AND c.check_no = od.check_no AND c.cancel_sno = od.sno) AS voided
  FROM dbo.order_d od
  JOIN dbo.item_print ip ON ip.item_code = od.item_submenu
  JOIN dbo.item i ON i.item_code = od.item_submenu
  LEFT JOIN dbo.order_d m0 ON m0.saledate = od.saledate AND m0.check_no = od.check_no AND m0.sno = od.sno AND m0.lno = 0
 CROSS JOIN LATERAL (
    SELECT 0 AS kind, od.qty, i.name1 AS name, ''::varchar AS memo, 0 AS tno, i.name2 AS sub_name,
           NULLIF(substring(i.unit, 3, 3), '')::varchar AS unitcode
    UNION ALL
    SELECT 1, NULL, COALESCE(m.modifier_entity_uname, me.name), '', m.tno, NULL, NULL
      FROM dbo.order_m m LEFT JOIN dbo.modifier_entity me ON me.modifier_ecode = m.modifier_ecode
     WHERE m.saledate = od.saledate AND m.check_no = od.check_no AND m.sno = od.sno AND m.lno = od.lno
    UNION ALL
    SELECT 2, NULL, '', COALESCE(k.usememo, b.name), k.tno, NULL, NULL
      FROM dbo.order_k k LEFT JOIN dbo.bas_d b ON b.bash_code || b.basd_code = k.bas_km
     WHERE k.saledate = od.saledate AND k.check_no = od.check_no AND k.sno = od.sno AND k.lno = od.lno) x;

CREATE OR REPLACE FUNCTION dbo.kitchen_port(p_pos varchar, p_port varchar) RETURNS boolean
LANGUAGE sql STABLE AS $$
    SELECT EXISTS (SELECT 1 FROM dbo.posunit u WHERE u.pos_id = p_pos AND u.unittype LIKE 'K__' AND u.bas_pt = p_port)
$$;

-- The check's lines for the kitchen printers of a POS, items not on hold: all live lines, or on an
-- update (p_update '1') the lines of the last change (registered within 3 s of the newest line,
-- cancelling lines included). LNO 0 is an item; a modifier, memo or combo line of order line n
-- has LNO n + 1 (callers join ORDER_D on LNO - 1).
CREATE OR REPLACE FUNCTION dbo.F_KITCHEN(p_saledate varchar, p_check_no varchar, p_update varchar, p_posid varchar)
RETURNS TABLE (PORT varchar, QTY numeric, NAME varchar, SNO int, LNO int, MEMO varchar, TNO int,
               WEIGHTCHK varchar, SUB_PORT varchar, SUB_NAME varchar, UnitCode varchar)
LANGUAGE sql STABLE AS $$
    SELECT v.port, v.qty, v.name, v.sno, CASE WHEN v.od_lno = 0 AND v.kind = 0 THEN 0 ELSE v.od_lno + 1 END,
           v.memo, v.tno, v.weightchk, NULL::varchar, v.sub_name, v.unitcode
      FROM dbo.kitchen_line v
     WHERE v.saledate = p_saledate AND v.check_no = p_check_no AND v.holdtime IS NULL
       AND dbo.kitchen_port(p_posid, v.port)
       AND CASE WHEN p_update = '1'
                THEN v.reg_date >= (SELECT max(d.reg_date) - interval '3 seconds' FROM dbo.order_d d
                                     WHERE d.saledate = p_saledate AND d.check_no = p_check_no)
                ELSE NOT v.voided END
$$;

-- The live lines of one order line (SNO) for the kitchen printers of the POS that took it; held
-- lines only when p_hold is 1.
CREATE OR REPLACE FUNCTION dbo.F_KITCHENNOW(p_saledate varchar, p_check_no varchar, p_sno varchar, p_hold int)
RETURNS TABLE (PORT varchar, QTY numeric, NAME varchar, SNO int, LNO int, MEMO varchar, TNO int,
               WEIGHTCHK varchar, SUB_PORT varchar, SUB_NAME varchar, SALEDATE varchar, CHECK_NO varchar, TABNAME varchar)
LANGUAGE sql STABLE AS $$
    SELECT v.port, v.qty, v.name, v.sno, CASE WHEN v.od_lno = 0 AND v.kind = 0 THEN 0 ELSE v.od_lno + 1 END,
           v.memo, v.tno, v.weightchk, NULL::varchar, v.sub_name, v.saledate::varchar, v.check_no,
           dbo.F_GETTABLENAME(v.tab_code)
      FROM dbo.kitchen_line v
     WHERE v.saledate = p_saledate AND v.check_no = p_check_no AND v.sno::text = p_sno
       AND NOT v.voided AND (p_hold = 1 OR v.holdtime IS NULL) AND dbo.kitchen_port(v.pos_id, v.port)
$$;

-- The held lines of a POS whose hold has run out, of all open checks.
CREATE OR REPLACE FUNCTION dbo.F_HOLDKITCHEN(p_posid varchar)
RETURNS TABLE (PORT varchar, QTY numeric, NAME varchar, SNO int, LNO int, MEMO varchar, TNO int,
               WEIGHTCHK varchar, SUB_PORT varchar, SUB_NAME varchar, SALEDATE varchar, CHECK_NO varchar, TABNAME varchar)
LANGUAGE sql STABLE AS $$
    SELECT v.port, v.qty, v.name, v.sno, CASE WHEN v.od_lno = 0 AND v.kind = 0 THEN 0 ELSE v.od_lno + 1 END,
           v.memo, v.tno, v.weightchk, NULL::varchar, v.sub_name, v.saledate::varchar, v.check_no,
           dbo.F_GETTABLENAME(v.tab_code)
      FROM dbo.kitchen_line v
     WHERE v.pos_id = p_posid AND v.holdtime < now() AND NOT v.voided AND dbo.kitchen_port(p_posid, v.port)
$$;

-- The live items and modifiers of an open check for the kitchen printers of a POS, to void them
-- all; LNO is the order line's.
CREATE OR REPLACE FUNCTION dbo.F_KITCHENVOID(p_saledate varchar, p_check_no varchar, p_posid varchar)
RETURNS TABLE (PORT varchar, QTY numeric, NAME varchar, SNO int, LNO int, MEMO varchar, TNO int,
               WEIGHTCHK varchar, SUB_PORT varchar, SUB_NAME varchar, UnitCode varchar)
LANGUAGE sql STABLE AS $$
    SELECT v.port, v.qty, v.name, v.sno, v.od_lno, v.memo, v.tno, v.weightchk, NULL::varchar, v.sub_name, v.unitcode
      FROM dbo.kitchen_line v
     WHERE v.saledate = p_saledate AND v.check_no = p_check_no AND v.kind < 2 AND NOT v.voided
       AND dbo.kitchen_port(p_posid, v.port)
$$;

-- The items of a closed sale for the kitchen printers of a POS, to void them all.
CREATE OR REPLACE FUNCTION dbo.F_KITCHENVOID_SALE(p_hdate varchar, p_hno varchar, p_posid varchar)
RETURNS TABLE (PORT varchar, QTY numeric, NAME varchar, SNO int, LNO int, MEMO varchar, TNO int,
               WEIGHTCHK varchar, SUB_PORT varchar, SUB_NAME varchar, UnitCode varchar)
LANGUAGE sql STABLE AS $$
    SELECT ip.bas_pt, sd.qty, i.name1, sd.sno, sd.lno, ''::varchar, 0, i.weightchk::varchar, NULL::varchar,
           i.name2, NULLIF(substring(i.unit, 3, 3), '')::varchar
      FROM dbo.sale_d sd
      JOIN dbo.item_print ip ON ip.item_code = sd.item_submenu
      JOIN dbo.item i ON i.item_code = sd.item_submenu
     WHERE sd.hdate = p_hdate AND sd.hno = p_hno AND sd.qty > 0 AND dbo.kitchen_port(p_posid, ip.bas_pt)
$$;
