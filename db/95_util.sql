-- Small look-ups of Helper.Util: terminal licences, item price lists and the business-day boundary.
SET search_path TO dbo, public;

-- A terminal's licence: the device it runs on and the passcode of its settings screen.
CREATE TABLE IF NOT EXISTS POS_LICENSE (
    POS_ID varchar(10) PRIMARY KEY,
    DEVICE_NUMBER varchar(100),
    SETTINGS_PASSCODE varchar(50)
);

-- The price of an item in a price list: '.' the normal price, 'D' dine-in, 'T' take-out,
-- 'R' delivery, 'C' drive-thru (the BUSI_TYPE letters); an unset list price is the normal price.
CREATE OR REPLACE FUNCTION dbo.F_GET_PRICE(p_type text, p_item text) RETURNS numeric
LANGUAGE sql STABLE AS $$
    SELECT COALESCE(CASE p_type WHEN 'D' THEN DINEINPRICE WHEN 'T' THEN QSERVEPRICE
                                WHEN 'R' THEN DELIVERYPRICE WHEN 'C' THEN DRIVETHRUPRICE END, PRICE)
    FROM ITEM WHERE ITEM_CODE = p_item
$$;

-- The next business-day boundary: the day-change time CF110 FILED2 (HHmm; midnight when unset)
-- today if it is still ahead, otherwise tomorrow.
CREATE OR REPLACE FUNCTION dbo.F_NEXTOPENTIME() RETURNS timestamp
LANGUAGE plpgsql STABLE AS $$
DECLARE
    hhmm text := (SELECT FILED2 FROM BAS_D WHERE BASH_CODE = 'CF' AND BASD_CODE = '110');
    boundary timestamp;
BEGIN
    IF COALESCE(hhmm, '') !~ '^\d{4}' THEN hhmm := '0000'; END IF;
    boundary := current_date + make_interval(hours => left(hhmm, 2)::int, mins => substr(hhmm, 3, 2)::int);
    IF boundary <= localtimestamp THEN boundary := boundary + interval '1 day'; END IF;
    RETURN boundary;
END $$;
