-- Stand-in for SQL Server (T-SQL over PostgreSQL): the SQL Server built-ins and implicit
-- conversions PostgreSQL lacks, used by the T-SQL batches that stubs/SqlServer rewrites.
-- Idempotent: load it into the database once, after the schema or before, any number of times.
CREATE SCHEMA IF NOT EXISTS dbo;
SET search_path TO dbo, public;

-- A string used as a number, the way SQL Server converts it ('' and blanks count as 0).
CREATE OR REPLACE FUNCTION dbo.tsql_num(text) RETURNS numeric LANGUAGE sql IMMUTABLE STRICT
AS $$ SELECT CASE WHEN btrim($1) = '' THEN 0 ELSE btrim($1)::numeric END $$;
-- Any other type as it is: CAST / CONVERT to a number passes its value through tsql_num.
CREATE OR REPLACE FUNCTION dbo.tsql_num(anyelement) RETURNS anyelement LANGUAGE sql IMMUTABLE
AS $$ SELECT $1 $$;

-- ISNULL: the result has the first argument's type, as in T-SQL.
CREATE OR REPLACE FUNCTION dbo.isnull(anycompatible, anycompatible) RETURNS anycompatible
LANGUAGE sql IMMUTABLE AS $$ SELECT coalesce($1, $2) $$;
CREATE OR REPLACE FUNCTION dbo.isnull(text, text) RETURNS text
LANGUAGE sql IMMUTABLE AS $$ SELECT coalesce($1, $2) $$;
CREATE OR REPLACE FUNCTION dbo.isnull(text, numeric) RETURNS text
LANGUAGE sql IMMUTABLE AS $$ SELECT coalesce($1, $2::text) $$;
CREATE OR REPLACE FUNCTION dbo.isnull(numeric, text) RETURNS numeric
LANGUAGE sql IMMUTABLE AS $$ SELECT coalesce($1, dbo.tsql_num($2)) $$;

CREATE OR REPLACE FUNCTION dbo.iif(boolean, anycompatible, anycompatible) RETURNS anycompatible
LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN $1 THEN $2 ELSE $3 END $$;

-- Dates and times. GETDATE is fixed for one statement, like SQL Server's runtime constant.
CREATE OR REPLACE FUNCTION dbo.getdate() RETURNS timestamp LANGUAGE sql STABLE
AS $$ SELECT date_trunc('milliseconds', statement_timestamp())::timestamp $$;
CREATE OR REPLACE FUNCTION dbo.sysdatetime() RETURNS timestamp LANGUAGE sql STABLE
AS $$ SELECT statement_timestamp()::timestamp $$;
CREATE OR REPLACE FUNCTION dbo.getutcdate() RETURNS timestamp LANGUAGE sql STABLE
AS $$ SELECT date_trunc('milliseconds', statement_timestamp() AT TIME ZONE 'UTC') $$;
CREATE OR REPLACE FUNCTION dbo.year(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE STRICT
AS $$ SELECT extract(year FROM $1)::integer $$;
CREATE OR REPLACE FUNCTION dbo.month(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE STRICT
AS $$ SELECT extract(month FROM $1)::integer $$;
CREATE OR REPLACE FUNCTION dbo.day(timestamp) RETURNS integer LANGUAGE sql IMMUTABLE STRICT
AS $$ SELECT extract(day FROM $1)::integer $$;
CREATE OR REPLACE FUNCTION dbo.eomonth(timestamp) RETURNS date LANGUAGE sql IMMUTABLE STRICT
AS $$ SELECT (date_trunc('month', $1) + interval '1 month - 1 day')::date $$;

-- T-SQL date part names and abbreviations, reduced to one name each.
CREATE OR REPLACE FUNCTION dbo.tsql_part(text) RETURNS text LANGUAGE sql IMMUTABLE STRICT AS $$
SELECT CASE
    WHEN p IN ('yy', 'yyyy', 'year') THEN 'year'
    WHEN p IN ('qq', 'q', 'quarter') THEN 'quarter'
    WHEN p IN ('mm', 'm', 'month') THEN 'month'
    WHEN p IN ('dy', 'y', 'dayofyear') THEN 'dayofyear'
    WHEN p IN ('dd', 'd', 'day') THEN 'day'
    WHEN p IN ('wk', 'ww', 'week') THEN 'week'
    WHEN p IN ('dw', 'w', 'weekday') THEN 'weekday'
    WHEN p IN ('hh', 'hour') THEN 'hour'
    WHEN p IN ('mi', 'n', 'minute') THEN 'minute'
    WHEN p IN ('ss', 's', 'second') THEN 'second'
    WHEN p IN ('ms', 'millisecond') THEN 'millisecond'
    ELSE p END
FROM (SELECT lower($1) AS p) s $$;

CREATE OR REPLACE FUNCTION dbo.dateadd(text, numeric, timestamp) RETURNS timestamp
LANGUAGE sql IMMUTABLE STRICT AS $$
SELECT CASE dbo.tsql_part($1)
    WHEN 'year' THEN $3 + make_interval(years => trunc($2)::integer)
    WHEN 'quarter' THEN $3 + make_interval(months => 3 * trunc($2)::integer)
    WHEN 'month' THEN $3 + make_interval(months => trunc($2)::integer)
    WHEN 'week' THEN $3 + make_interval(weeks => trunc($2)::integer)
    WHEN 'hour' THEN $3 + trunc($2) * interval '1 hour'
    WHEN 'minute' THEN $3 + trunc($2) * interval '1 minute'
    WHEN 'second' THEN $3 + trunc($2) * interval '1 second'
    WHEN 'millisecond' THEN $3 + trunc($2) * interval '1 millisecond'
    ELSE $3 + make_interval(days => trunc($2)::integer) END $$;

-- DATEDIFF counts the boundaries crossed between the two dates, as SQL Server does.
CREATE OR REPLACE FUNCTION dbo.datediff(text, timestamp, timestamp) RETURNS integer
LANGUAGE sql IMMUTABLE STRICT AS $$
SELECT (CASE dbo.tsql_part($1)
    WHEN 'year' THEN extract(year FROM $3) - extract(year FROM $2)
    WHEN 'quarter' THEN (extract(year FROM $3) * 4 + extract(quarter FROM $3))
        - (extract(year FROM $2) * 4 + extract(quarter FROM $2))
    WHEN 'month' THEN (extract(year FROM $3) * 12 + extract(month FROM $3))
        - (extract(year FROM $2) * 12 + extract(month FROM $2))
    WHEN 'week' THEN (($3::date - extract(dow FROM $3)::integer)
        - ($2::date - extract(dow FROM $2)::integer)) / 7
    WHEN 'hour' THEN (extract(epoch FROM date_trunc('hour', $3))
        - extract(epoch FROM date_trunc('hour', $2))) / 3600
    WHEN 'minute' THEN (extract(epoch FROM date_trunc('minute', $3))
        - extract(epoch FROM date_trunc('minute', $2))) / 60
    WHEN 'second' THEN extract(epoch FROM date_trunc('second', $3))
        - extract(epoch FROM date_trunc('second', $2))
    WHEN 'millisecond' THEN (extract(epoch FROM date_trunc('milliseconds', $3))
        - extract(epoch FROM date_trunc('milliseconds', $2))) * 1000
    ELSE $3::date - $2::date END)::integer $$;

-- DATEPART with the US defaults: weeks start on Sunday, Sunday is weekday 1.
CREATE OR REPLACE FUNCTION dbo.datepart(text, timestamp) RETURNS integer
LANGUAGE sql IMMUTABLE STRICT AS $$
SELECT (CASE dbo.tsql_part($1)
    WHEN 'year' THEN extract(year FROM $2)
    WHEN 'quarter' THEN extract(quarter FROM $2)
    WHEN 'month' THEN extract(month FROM $2)
    WHEN 'dayofyear' THEN extract(doy FROM $2)
    WHEN 'week' THEN trunc((extract(doy FROM $2) + extract(dow FROM date_trunc('year', $2)) - 1) / 7) + 1
    WHEN 'weekday' THEN extract(dow FROM $2) + 1
    WHEN 'hour' THEN extract(hour FROM $2)
    WHEN 'minute' THEN extract(minute FROM $2)
    WHEN 'second' THEN trunc(extract(second FROM $2))
    WHEN 'millisecond' THEN trunc(extract(milliseconds FROM $2)) % 1000
    ELSE extract(day FROM $2) END)::integer $$;

CREATE OR REPLACE FUNCTION dbo.datename(text, timestamp) RETURNS text
LANGUAGE sql IMMUTABLE STRICT AS $$
SELECT CASE dbo.tsql_part($1)
    WHEN 'month' THEN trim(to_char($2, 'Month'))
    WHEN 'weekday' THEN trim(to_char($2, 'Day'))
    ELSE dbo.datepart($1, $2)::text END $$;

-- CONVERT(varchar, date, style): the date as text in one of SQL Server's styles.
CREATE OR REPLACE FUNCTION dbo.tsql_datestr(timestamp, integer) RETURNS text
LANGUAGE sql IMMUTABLE STRICT AS $$
SELECT CASE $2
    WHEN 1 THEN to_char($1, 'MM/DD/YY')      WHEN 101 THEN to_char($1, 'MM/DD/YYYY')
    WHEN 2 THEN to_char($1, 'YY.MM.DD')      WHEN 102 THEN to_char($1, 'YYYY.MM.DD')
    WHEN 3 THEN to_char($1, 'DD/MM/YY')      WHEN 103 THEN to_char($1, 'DD/MM/YYYY')
    WHEN 4 THEN to_char($1, 'DD.MM.YY')      WHEN 104 THEN to_char($1, 'DD.MM.YYYY')
    WHEN 5 THEN to_char($1, 'DD-MM-YY')      WHEN 105 THEN to_char($1, 'DD-MM-YYYY')
    WHEN 10 THEN to_char($1, 'MM-DD-YY')     WHEN 110 THEN to_char($1, 'MM-DD-YYYY')
    WHEN 11 THEN to_char($1, 'YY/MM/DD')     WHEN 111 THEN to_char($1, 'YYYY/MM/DD')
    WHEN 12 THEN to_char($1, 'YYMMDD')       WHEN 112 THEN to_char($1, 'YYYYMMDD')
    WHEN 8 THEN to_char($1, 'HH24:MI:SS')    WHEN 108 THEN to_char($1, 'HH24:MI:SS')
    WHEN 14 THEN to_char($1, 'HH24:MI:SS:MS') WHEN 114 THEN to_char($1, 'HH24:MI:SS:MS')
    WHEN 20 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS') WHEN 120 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS')
    WHEN 21 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS.MS') WHEN 121 THEN to_char($1, 'YYYY-MM-DD HH24:MI:SS.MS')
    WHEN 23 THEN to_char($1, 'YYYY-MM-DD')
    WHEN 126 THEN to_char($1, 'YYYY-MM-DD"T"HH24:MI:SS.MS')
    ELSE to_char($1, 'Mon ') || lpad(to_char($1, 'FMDD'), 2) || to_char($1, ' YYYY ')
        || lpad(to_char($1, 'FMHH12:MI'), 5) || to_char($1, 'AM') END $$;
CREATE OR REPLACE FUNCTION dbo.tsql_datestr(text, integer) RETURNS text
LANGUAGE sql IMMUTABLE AS $$ SELECT $1 $$;
CREATE OR REPLACE FUNCTION dbo.tsql_datestr(numeric, integer) RETURNS text
LANGUAGE sql IMMUTABLE AS $$ SELECT $1::text $$;

-- CONVERT(datetime, text, style): day-first and month-first styles reordered to ISO first.
CREATE OR REPLACE FUNCTION dbo.tsql_todate(text, integer) RETURNS timestamp
LANGUAGE sql IMMUTABLE STRICT AS $$
SELECT CASE
    WHEN $2 IN (3, 4, 5, 103, 104, 105) THEN
        regexp_replace(btrim($1), '^(\d{1,2})[/.-](\d{1,2})[/.-](\d{2,4})', '\3-\2-\1')::timestamp
    WHEN $2 IN (1, 10, 101, 110) THEN
        regexp_replace(btrim($1), '^(\d{1,2})[/.-](\d{1,2})[/.-](\d{2,4})', '\3-\1-\2')::timestamp
    WHEN $2 IN (8, 14, 108, 114) THEN
        ('1900-01-01 ' || regexp_replace(btrim($1), '^(\d+:\d+:\d+):(\d+)$', '\1.\2'))::timestamp
    ELSE replace(btrim($1), '/', '-')::timestamp END $$;

-- Strings.
CREATE OR REPLACE FUNCTION dbo.len(text) RETURNS integer LANGUAGE sql IMMUTABLE STRICT
AS $$ SELECT length(rtrim($1)) $$;
CREATE OR REPLACE FUNCTION dbo.datalength(text) RETURNS integer LANGUAGE sql IMMUTABLE STRICT
AS $$ SELECT octet_length($1) $$;
CREATE OR REPLACE FUNCTION dbo.charindex(text, text, integer DEFAULT 1) RETURNS integer
LANGUAGE sql IMMUTABLE AS $$
SELECT CASE WHEN $3 IS NULL OR $3 <= 1 THEN strpos($2, $1)
    WHEN strpos(substr($2, $3), $1) = 0 THEN 0
    ELSE strpos(substr($2, $3), $1) + $3 - 1 END $$;
CREATE OR REPLACE FUNCTION dbo.space(integer) RETURNS text LANGUAGE sql IMMUTABLE STRICT
AS $$ SELECT repeat(' ', $1) $$;
CREATE OR REPLACE FUNCTION dbo.replicate(text, integer) RETURNS text LANGUAGE sql IMMUTABLE STRICT
AS $$ SELECT repeat($1, $2) $$;
CREATE OR REPLACE FUNCTION dbo.stuff(text, integer, integer, text) RETURNS text
LANGUAGE sql IMMUTABLE AS $$ SELECT overlay($1 PLACING coalesce($4, '') FROM $2 FOR $3) $$;
CREATE OR REPLACE FUNCTION dbo.str(float8, integer DEFAULT 10, integer DEFAULT 0) RETURNS text
LANGUAGE sql IMMUTABLE STRICT AS $$
SELECT CASE WHEN length(v) > $2 THEN repeat('*', $2) ELSE lpad(v, $2) END
FROM (SELECT round($1::numeric, $3)::text AS v) s $$;
CREATE OR REPLACE FUNCTION dbo.isnumeric(text) RETURNS integer LANGUAGE sql IMMUTABLE AS $$
SELECT CASE WHEN $1 ~ '^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?\s*$' THEN 1 ELSE 0 END $$;
CREATE OR REPLACE FUNCTION dbo.newid() RETURNS uuid LANGUAGE sql VOLATILE
AS $$ SELECT gen_random_uuid() $$;

-- ROUND on float, and ROUND(x, n, 1), which truncates.
CREATE OR REPLACE FUNCTION dbo.round(float8, integer) RETURNS float8 LANGUAGE sql IMMUTABLE STRICT
AS $$ SELECT round($1::numeric, $2)::float8 $$;
CREATE OR REPLACE FUNCTION dbo.round(numeric, integer, integer) RETURNS numeric
LANGUAGE sql IMMUTABLE STRICT AS $$ SELECT CASE WHEN $3 = 0 THEN round($1, $2) ELSE trunc($1, $2) END $$;
CREATE OR REPLACE FUNCTION dbo.round(float8, integer, integer) RETURNS float8
LANGUAGE sql IMMUTABLE STRICT AS $$ SELECT dbo.round($1::numeric, $2, $3)::float8 $$;

-- INFORMATION_SCHEMA.TABLES / COLUMNS as the code reads them (the rewriter points it here):
-- table names in upper case as created on SQL Server, column names as PostgreSQL returns them,
-- data types by their SQL Server names.
CREATE OR REPLACE VIEW dbo.tsql_tables AS
SELECT table_catalog::text AS table_catalog, table_schema::text AS table_schema,
    upper(table_name) AS table_name, table_type::text AS table_type
FROM information_schema.tables
WHERE table_schema NOT LIKE 'pg\_%' AND table_schema <> 'information_schema';
CREATE OR REPLACE VIEW dbo.tsql_columns AS
SELECT table_catalog::text AS table_catalog, table_schema::text AS table_schema,
    upper(table_name) AS table_name, column_name::text AS column_name,
    ordinal_position::integer AS ordinal_position, column_default::text AS column_default,
    is_nullable::text AS is_nullable,
    CASE data_type::text
        WHEN 'character varying' THEN 'varchar' WHEN 'character' THEN 'char' WHEN 'integer' THEN 'int'
        WHEN 'timestamp without time zone' THEN 'datetime' WHEN 'timestamp with time zone' THEN 'datetimeoffset'
        WHEN 'time without time zone' THEN 'time' WHEN 'double precision' THEN 'float'
        WHEN 'boolean' THEN 'bit' WHEN 'bytea' THEN 'varbinary' WHEN 'uuid' THEN 'uniqueidentifier'
        ELSE data_type::text END AS data_type,
    character_maximum_length::integer AS character_maximum_length,
    numeric_precision::integer AS numeric_precision, numeric_scale::integer AS numeric_scale
FROM information_schema.columns
WHERE table_schema NOT LIKE 'pg\_%' AND table_schema <> 'information_schema';

-- Operators: '+' joins strings (NULL stays NULL); a string met with a number in arithmetic or a
-- comparison is read as a number; text compares with timestamp as a date; bit 0/1 with boolean.
CREATE OR REPLACE FUNCTION dbo.tsql_concat(text, text) RETURNS text LANGUAGE sql IMMUTABLE
AS $$ SELECT $1 || $2 $$;
DO $do$
DECLARE
    t record;
    o record;
BEGIN
    IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '+' AND oprleft = 'text'::regtype
            AND oprright = 'text'::regtype AND oprnamespace = 'dbo'::regnamespace) THEN
        CREATE OPERATOR dbo.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = dbo.tsql_concat);
    END IF;
    FOR t IN SELECT * FROM (VALUES
            ('text', 'numeric', 'dbo.tsql_num($1)', '$2', true),
            ('numeric', 'text', '$1', 'dbo.tsql_num($2)', true),
            ('timestamp', 'text', '$1', '$2::timestamp', false),
            ('text', 'timestamp', '$1::timestamp', '$2', false),
            ('boolean', 'integer', '$1::integer', '$2', false),
            ('integer', 'boolean', '$1', '$2::integer', false)) v(lt, rt, le, re, arith)
    LOOP
        FOR o IN SELECT * FROM (VALUES ('=', 'eq', 'boolean', false), ('<>', 'ne', 'boolean', false),
                ('<', 'lt', 'boolean', false), ('>', 'gt', 'boolean', false),
                ('<=', 'le', 'boolean', false), ('>=', 'ge', 'boolean', false),
                ('+', 'add', 'numeric', true), ('-', 'sub', 'numeric', true),
                ('*', 'mul', 'numeric', true), ('/', 'div', 'numeric', true)) w(op, nm, res, arith)
        LOOP
            CONTINUE WHEN o.arith AND NOT t.arith;
            EXECUTE format('CREATE OR REPLACE FUNCTION dbo.tsql_%s(%s, %s) RETURNS %s LANGUAGE sql IMMUTABLE AS %L',
                o.nm, t.lt, t.rt, o.res, format('SELECT %s %s %s', t.le, o.op, t.re));
            IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = o.op AND oprleft = t.lt::regtype
                    AND oprright = t.rt::regtype AND oprnamespace = 'dbo'::regnamespace) THEN
                EXECUTE format('CREATE OPERATOR dbo.%s (LEFTARG = %s, RIGHTARG = %s, FUNCTION = dbo.tsql_%s)',
                    o.op, t.lt, t.rt, o.nm);
            END IF;
        END LOOP;
    END LOOP;
    -- LIKE on a number compares its text, as SQL Server converts it.
    CREATE OR REPLACE FUNCTION dbo.tsql_like(numeric, text) RETURNS boolean LANGUAGE sql IMMUTABLE
    AS $f$ SELECT $1::text LIKE $2 $f$;
    CREATE OR REPLACE FUNCTION dbo.tsql_notlike(numeric, text) RETURNS boolean LANGUAGE sql IMMUTABLE
    AS $f$ SELECT $1::text NOT LIKE $2 $f$;
    IF NOT EXISTS (SELECT 1 FROM pg_operator WHERE oprname = '~~' AND oprleft = 'numeric'::regtype
            AND oprnamespace = 'dbo'::regnamespace) THEN
        CREATE OPERATOR dbo.~~ (LEFTARG = numeric, RIGHTARG = text, FUNCTION = dbo.tsql_like);
        CREATE OPERATOR dbo.!~~ (LEFTARG = numeric, RIGHTARG = text, FUNCTION = dbo.tsql_notlike);
    END IF;
END
$do$;
