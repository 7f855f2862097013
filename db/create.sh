#!/usr/bin/env bash
# Creates the shop database on the local PostgreSQL and loads it: ./db/create.sh [name] (default POPSR).
# Connection from PGHOST / PGPORT / PGUSER / PGPASSWORD (defaults 127.0.0.1, 5432, postgres, postgres).
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
db="${1:-POPSR}"
export PGHOST="${PGHOST:-127.0.0.1}" PGPORT="${PGPORT:-5432}" PGUSER="${PGUSER:-postgres}" PGPASSWORD="${PGPASSWORD:-postgres}"
psql -q -v ON_ERROR_STOP=1 -d postgres -c "DROP DATABASE IF EXISTS \"$db\" WITH (FORCE)" -c "CREATE DATABASE \"$db\""
psql -q -v ON_ERROR_STOP=1 -d "$db" -c "ALTER DATABASE \"$db\" SET search_path TO dbo, public"
# The T-SQL compatibility layer, the base tables, then each area's tables, functions and procedures.
for f in "$here/tsql_compat.sql" "$here/schema.sql" $(ls "$here"/[0-9]*.sql 2>/dev/null | sort); do
  psql -q -v ON_ERROR_STOP=1 -d "$db" -f "$f"
done
