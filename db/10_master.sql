-- Master data: menu items, floor plan, service providers, purchasing, e-wallets; the order and
-- sale headers that these touch (other areas add their columns with ALTER TABLE ... ADD COLUMN).
-- Codes are varchar (new codes are MAX(code)+1), money and quantities numeric(18,4),
-- HDATE/SALEDATE char(8) yyyyMMdd, 0/1 flags smallint.
SET search_path TO dbo, public;

-- Menu and inventory items. ITEMTYPE 0 menu, 1 inventory, 2 both; SUBPROCESS S combo (has
-- ITEM_SUBMENU rows), M modifiers, X plain, C; UNITIN is a BAS_D 'UN' code ('UN' + BASD_CODE).
CREATE TABLE ITEM_CATEGORY (
    CATEGORY_CODE varchar(10) PRIMARY KEY,
    CATEGORY_NAME varchar(100),
    CATEGORY_TYPE char(1),              -- S menu, I inventory
    HIDE smallint DEFAULT 0,
    REG_DATE timestamp DEFAULT now()
);

CREATE TABLE ITEM (
    ITEM_CODE varchar(6) PRIMARY KEY,
    CATEGORY_CODE varchar(10),
    NAME1 varchar(200),
    NAME2 varchar(200),
    ITEM_ALIAS varchar(200),
    ITEMTYPE smallint DEFAULT 0,
    BARCODE varchar(50),
    PRICE numeric(18,4) DEFAULT 0,
    DINEINPRICE numeric(18,4),
    QSERVEPRICE numeric(18,4),
    DELIVERYPRICE numeric(18,4),
    DRIVETHRUPRICE numeric(18,4),
    COST numeric(18,4) DEFAULT 0,
    TAX1CHK smallint DEFAULT 0, TAX2CHK smallint DEFAULT 0, TAX3CHK smallint DEFAULT 0,
    USECHK varchar(2),
    DISCOUNTCHK smallint DEFAULT 0,
    POINTCHK smallint DEFAULT 0,
    WEIGHTCHK smallint DEFAULT 0,
    TIMEPRICECHK smallint DEFAULT 0,
    SUBPROCESS char(1) DEFAULT 'X',
    UNIT varchar(10),
    UNITIN varchar(10),
    IVCONVERT numeric(18,4),
    SAFEIV numeric(18,4),
    MANAGE_IV varchar(5),
    MIN_LEVEL numeric(18,4),
    AUTO_ORDQTY numeric(18,4),
    ACCOUNT_CODE varchar(10),
    TM_CODE varchar(10),
    VENDOR varchar(8),
    PICTURE varchar(500),
    PICTUREBIG varchar(500),
    SIZETEXT varchar(200),
    LOCATION varchar(100),
    NOTE1 varchar(500),
    NOTE2 varchar(500),
    REG_EMPCODE varchar(6),
    REG_DATE timestamp DEFAULT now(),
    HIDE smallint DEFAULT 0
);

-- Combo items: the items offered on each level of a combo.
CREATE TABLE ITEM_SUBMENU (
    ITEM_CODE varchar(6) NOT NULL,
    SUBMENU_CODE varchar(6) NOT NULL,
    SUBMENU_LEVEL int,
    LEVEL_NAME varchar(200) NOT NULL,
    PRICE numeric(18,4), DINEIN numeric(18,4), TAKEOUT numeric(18,4),
    DELIVERY numeric(18,4), DRIVETHRU numeric(18,4)
);
CREATE INDEX ITEM_SUBMENU_ITEM ON ITEM_SUBMENU (ITEM_CODE);

-- Kitchen print points of an item (BAS_PT: a BAS_D 'PT' code).
CREATE TABLE ITEM_PRINT (
    ITEM_CODE varchar(6) NOT NULL,
    BAS_PT varchar(10) NOT NULL,
    PRIMARY KEY (ITEM_CODE, BAS_PT)
);

-- Modifier groups attached to an item.
CREATE TABLE item_modifier (
    ITEM_CODE varchar(6) NOT NULL,
    MODIFIER_HCODE varchar(10) NOT NULL,
    PRIMARY KEY (ITEM_CODE, MODIFIER_HCODE)
);

-- Sizes of an item (SizeCode: a BAS_D code, BASH_CODE + BASD_CODE) with their prices and cost.
CREATE TABLE ITEM_SIZE (
    ItemCode varchar(6) NOT NULL,
    SizeCode varchar(10) NOT NULL,
    Price numeric(18,4),
    DineIn numeric(18,4),
    QServe numeric(18,4),
    Delivery numeric(18,4),
    Cost numeric(18,4) DEFAULT 0,
    Active smallint DEFAULT 1,
    PRIMARY KEY (ItemCode, SizeCode)
);

-- Recipes: RECIPE_CODE is the menu item, ITEM_CODE an ingredient, IVCONVERT the ingredient
-- quantity per menu item; ItemSize '' for the item without a size.
CREATE TABLE ITEM_RECIPE (
    RECIPE_CODE varchar(6) NOT NULL,
    ItemSize varchar(10) NOT NULL DEFAULT '',
    ITEM_CODE varchar(6) NOT NULL,
    IVCONVERT numeric(18,5) DEFAULT 0,
    PRIMARY KEY (RECIPE_CODE, ItemSize, ITEM_CODE)
);

-- Buy-x-get-y promotions; Active 0 = hidden.
CREATE TABLE ItemPromotionH (
    PromID varchar(10) PRIMARY KEY,
    StartDate timestamp,
    EndDate timestamp,
    BuyCount int,
    FreeCount int,
    Active smallint DEFAULT 1
);

CREATE TABLE ItemPromotionD (
    ITEM_CODE varchar(6) NOT NULL,
    PromID varchar(10) NOT NULL
);
CREATE INDEX ItemPromotionD_PromID ON ItemPromotionD (PromID);

-- Floor plan: floors (TAB_GROUP), tables (TAB) and their layout and charge (TAB_INFORMATION).
-- TAB_CODE '1000' stands for "no table" (take-out, delivery, ...). TAB has no HIDE column:
-- TableRepository.LoadTables filters on an unqualified HIDE over TAB_INFORMATION join TAB.
-- CHARGETYPE is TableChargeType (0 none, proportional, fixed, minimum); ALLOWED_PERIOD minutes.
-- WINDOW is a reserved word in PostgreSQL, so that column is created quoted (lower case).
CREATE TABLE TAB_GROUP (
    TABG_CODE varchar(4) PRIMARY KEY,
    NAME varchar(100),
    HIDE smallint DEFAULT 0,
    LOCX int DEFAULT 0,
    LOCY int DEFAULT 0,
    LOCZ int DEFAULT 0,
    PICTURE_BACK varchar(500),
    GROUP_TYPE varchar(10)
);

CREATE TABLE TAB (
    TAB_CODE varchar(4) PRIMARY KEY,
    NAME varchar(100),
    STATE smallint DEFAULT 0,
    REG_DATE timestamp DEFAULT now()
);

CREATE TABLE TAB_INFORMATION (
    TAB_CODE varchar(4) PRIMARY KEY REFERENCES TAB ON DELETE CASCADE,
    TABG_CODE varchar(4),
    MAXGUEST varchar(10),
    USETIME varchar(10),
    PICTURE varchar(500),
    TAB_EMP varchar(6),
    SMOKING varchar(5), "window" varchar(5), BOOTH varchar(5), PRIVACY varchar(5),
    IS_SMALLTABLE varchar(5),
    LOCX int, LOCY int, WIDTH int, HEIGHT int,
    CHARGETYPE int DEFAULT 0,
    CHARGE numeric(18,4),
    ALLOWED_PERIOD int,
    HIDE smallint DEFAULT 0
);

-- Delivery service providers. AccountCode is the provider's payment account in BAS_D
-- ('PY' + BASD_CODE, from PY150 on); ChargeCollector 1 = the provider collects the delivery charge.
CREATE TABLE SERVICE_PROVIDER (
    SPROVIDER_CODE varchar(10) PRIMARY KEY,
    NAME varchar(200),
    Percentage double precision DEFAULT 0,
    CreditPercent double precision DEFAULT 0,
    DebitPercent double precision DEFAULT 0,
    CashPercent double precision DEFAULT 0,
    ChargeCollector int DEFAULT 0,
    RefundProcessor int DEFAULT 0,
    DelCharge numeric(18,4) DEFAULT 0,
    AccountCode varchar(10),
    HIDE smallint DEFAULT 0
);

-- Settlements received from a provider for the sales of RangeFrom..RangeTo (yyyyMMdd).
CREATE TABLE SPROVIDER_AC (
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    SPROVIDER_CODE varchar(10) NOT NULL,
    PAY_TYPE varchar(10),
    APPAMT numeric(18,4) DEFAULT 0,
    RangeFrom char(8),
    RangeTo char(8),
    ReceivedBy varchar(100),
    BankName varchar(100),
    BankNo varchar(50),
    RecipientName varchar(100),
    TranNo varchar(50),
    TranDate timestamp,
    REG_EMPCODE varchar(6),
    REG_DATE timestamp DEFAULT now(),
    PRIMARY KEY (HDATE, HNO, SPROVIDER_CODE)
);

-- Stock documents: SAH header, SAD lines. HTYPE '23' purchase, '80'/'88'/'90' stock changes;
-- HNO from dbo.F_GETHNO_SAH. PURCHASE_I: last price and tax rate of an item per vendor.
CREATE TABLE SAH (
    HTYPE varchar(2) NOT NULL,
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    CUSTOMER_CODE varchar(8),
    InvNo varchar(50),
    AMT numeric(18,4) DEFAULT 0,
    VAT numeric(18,4) DEFAULT 0,
    CASH numeric(18,4) DEFAULT 0,
    BANK numeric(18,4) DEFAULT 0,
    CARD numeric(18,4) DEFAULT 0,
    POINT numeric(18,4) DEFAULT 0,
    COUPON numeric(18,4) DEFAULT 0,
    SAHETC numeric(18,4) DEFAULT 0,
    MISU numeric(18,4) DEFAULT 0,
    REMA varchar(500),
    REMB varchar(500),
    SH_LINK varchar(20),
    REG_EMPCODE varchar(6),
    REG_DATE timestamp DEFAULT now(),
    PRIMARY KEY (HTYPE, HDATE, HNO)
);

CREATE TABLE SAD (
    HTYPE varchar(2) NOT NULL,
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    SNO int NOT NULL,
    ITEM_CODE varchar(6),
    PACKSIZE numeric(18,4),
    QTY numeric(18,4) DEFAULT 0,
    PRICE numeric(18,4) DEFAULT 0,
    TAXRATE numeric(18,4) DEFAULT 0,
    AMT numeric(18,4) DEFAULT 0,
    VAT numeric(18,4) DEFAULT 0,
    NOTE varchar(500),
    REG_EMPCODE varchar(6),
    REG_DATE timestamp DEFAULT now(),
    PRIMARY KEY (HTYPE, HDATE, HNO, SNO)
);

CREATE TABLE PURCHASE_I (
    ITEM_CODE varchar(6) NOT NULL,
    CUSTOMER_CODE varchar(8) NOT NULL,
    PRICE numeric(18,4),
    TAXRATE numeric(18,4),
    NOTE varchar(500),
    PRIMARY KEY (ITEM_CODE, CUSTOMER_CODE)
);

-- E-wallets: Settings holds the wallet's settings as XML text; BAS_BL / BAS_PY are its BAS_D
-- codes (BASH_CODE + BASD_CODE), hidden and shown with the wallet.
CREATE TABLE EWALLET (
    WalletCode int PRIMARY KEY,
    NAME varchar(100),
    Settings text,
    HIDE smallint DEFAULT 0,
    BAS_BL varchar(10),
    BAS_PY varchar(10)
);

-- Open checks: only the columns used here; the order area adds the rest.
CREATE TABLE ORDER_H (
    SALEDATE char(8) NOT NULL,
    CHECK_NO varchar(5) NOT NULL,
    TAB_CODE varchar(4),
    AMT numeric(18,4) DEFAULT 0,
    DISABLE_TABLE_CHARGE smallint DEFAULT 0,
    TABLE_CHARGE numeric(18,4) DEFAULT 0,
    PRIMARY KEY (SALEDATE, CHECK_NO)
);

CREATE TABLE ORDER_D (
    TAB_CODE varchar(4),
    SALEDATE char(8) NOT NULL,
    CHECK_NO varchar(5) NOT NULL,
    SNO int NOT NULL,
    LNO int NOT NULL DEFAULT 0,
    QTY numeric(18,4) DEFAULT 0,
    PRICE numeric(18,4) DEFAULT 0,
    REG_DATE timestamp DEFAULT now()
);
CREATE INDEX ORDER_D_CHECK ON ORDER_D (SALEDATE, CHECK_NO);

-- Earlier versions of ORDER_H rows: ChangeID 1, 2, ... per check, each the row as it was before
-- that change. Same columns as ORDER_H; a column added to ORDER_H should be added here too
-- (the trigger copies the columns the two tables share, by name).
CREATE TABLE ORDER_H_LOG (
    ChangeID int NOT NULL,
    SALEDATE char(8) NOT NULL,
    CHECK_NO varchar(5) NOT NULL,
    TAB_CODE varchar(4),
    AMT numeric(18,4),
    DISABLE_TABLE_CHARGE smallint,
    TABLE_CHARGE numeric(18,4),
    PRIMARY KEY (SALEDATE, CHECK_NO, ChangeID)
);

CREATE FUNCTION dbo.UpdateLog_ORDER_H() RETURNS trigger
LANGUAGE plpgsql AS $$
DECLARE
    v_change int;
BEGIN
    SELECT COALESCE(MAX(l.changeid), 0) + 1 INTO v_change
      FROM dbo.order_h_log l
     WHERE l.saledate = OLD.saledate AND l.check_no = OLD.check_no;
    INSERT INTO dbo.order_h_log
    SELECT * FROM jsonb_populate_record(NULL::dbo.order_h_log,
                                        to_jsonb(OLD) || jsonb_build_object('changeid', v_change));
    RETURN NULL;
END $$;

CREATE TRIGGER UpdateLog_ORDER_H AFTER UPDATE ON ORDER_H
    FOR EACH ROW EXECUTE FUNCTION dbo.UpdateLog_ORDER_H();

-- Closed sales: only the columns used here; the sales area adds the rest.
CREATE TABLE SALE_H (
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    TAB_CODE varchar(4),
    SPROVIDER_CODE varchar(10),
    PAID smallint DEFAULT 0,
    PAYCARD smallint,
    REG_DATE timestamp DEFAULT now(),
    PRIMARY KEY (HDATE, HNO)
);

CREATE TABLE SALE_AC (
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    SNO int NOT NULL,
    PAY_TYPE varchar(10),
    APPAMT numeric(18,4) DEFAULT 0,
    CurrencyConvRate numeric(18,6),
    CANCEL_SNO int DEFAULT 0,           -- SNO of the payment this line cancels; 0 = live
    REG_DATE timestamp DEFAULT now(),
    PRIMARY KEY (HDATE, HNO, SNO)
);

CREATE TABLE SALE_DEL (
    HDATE char(8) NOT NULL,
    HNO varchar(4) NOT NULL,
    DEL_CHARGE numeric(18,4) DEFAULT 0,
    PRIMARY KEY (HDATE, HNO)
);

-- Next document number (char(4), '0001' on) of the stock documents of one type and day.
CREATE FUNCTION dbo.F_GETHNO_SAH(p_htype varchar, p_hdate varchar) RETURNS char(4)
LANGUAGE sql STABLE AS $$
    SELECT lpad((COALESCE(MAX(s.hno::int), 0) + 1)::text, 4, '0')::char(4)
      FROM dbo.sah s
     WHERE s.htype = p_htype AND s.hdate = p_hdate AND s.hno ~ '^[0-9]+$'
$$;

-- Cost of each ingredient of a menu item's recipe (of one size, or of the item without a size):
-- the ingredient's unit cost (its latest purchase price per pack, else ITEM.COST) times the
-- recipe quantity IVCONVERT.
CREATE FUNCTION dbo.CalculateRecipeCost(p_item varchar, p_size varchar DEFAULT NULL)
RETURNS TABLE (RECIPE_CODE varchar, ITEM_CODE varchar, IVCONVERT numeric(18,5), PRICE numeric(18,5))
LANGUAGE sql STABLE AS $$
    SELECT r.recipe_code, r.item_code, r.ivconvert,
           round(r.ivconvert * COALESCE(
               (SELECT d.price / NULLIF(d.packsize, 0)
                  FROM dbo.sad d
                 WHERE d.htype = '23' AND d.item_code = r.item_code AND d.price IS NOT NULL
                 ORDER BY d.hdate DESC, d.hno DESC, d.sno DESC
                 LIMIT 1),
               i.cost, 0), 5)::numeric(18,5)
      FROM dbo.item_recipe r
      LEFT JOIN dbo.item i ON i.item_code = r.item_code
     WHERE r.recipe_code = p_item
       AND r.itemsize = COALESCE(NULLIF(p_size, ''), '')
     ORDER BY r.item_code
$$;

-- Rows the code cannot start without: new item, table and floor codes are MAX(code) + 1, which
-- is NULL on an empty table. Item 100000 and table 1000 are the reserved codes the code skips;
-- floor 1000 is a hidden placeholder so that the first real floor gets 1001. Customer 10000000 is
-- the walk-in customer a sale with no customer is booked to; new customers count on from it.
INSERT INTO CUSTOMER (CUSTOMER_CODE, CUSTOMERTYPE, HIDE) VALUES ('10000000', 0, 0);
INSERT INTO ITEM (ITEM_CODE, CATEGORY_CODE, ITEMTYPE, SUBPROCESS, HIDE) VALUES ('100000', '1000', 0, 'X', 1);
INSERT INTO TAB (TAB_CODE) VALUES ('1000');
INSERT INTO TAB_GROUP (TABG_CODE, HIDE) VALUES ('1000', 1);
