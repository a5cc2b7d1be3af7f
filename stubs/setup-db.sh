#!/usr/bin/env bash
# Part of the Oracle stand-in: installs and starts the local PostgreSQL 15 + orafce that stands in for the Oracle
# server, creates the database, the orafce extension and the Oracle compatibility setup (stubs/oracle-compat.sql),
# and loads db/schema.sql. The database name comes from CR_DB (default commonregister).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
root=$(cd "$here/.." && pwd)
db=${CR_DB:-commonregister}
if [ ! -x /usr/lib/postgresql/15/bin/postgres ] || [ ! -f /usr/share/postgresql/15/extension/orafce.control ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql-15 postgresql-15-orafce >/dev/null
fi
if ! pg_lsclusters -h | grep -q '^15 \+main'; then
  pg_createcluster 15 main >/dev/null
fi
pg_ctlcluster 15 main start 2>/dev/null || true
for _ in $(seq 1 30); do pg_isready -q -h 127.0.0.1 -p 5432 && break; sleep 1; done
psql_su() { su postgres -c "psql -v ON_ERROR_STOP=1 -q -p 5432 $*"; }
su postgres -c "psql -q -p 5432 -tc \"select 1 from pg_roles where rolname='cr'\"" | grep -q 1 \
  || psql_su "-c \"create role cr login superuser password 'cr'\""
su postgres -c "psql -q -p 5432 -c 'drop database if exists $db with (force)'" >/dev/null
psql_su "-c 'create database $db owner cr'"
export PGPASSWORD=cr
run() { psql -v ON_ERROR_STOP=1 -q -h 127.0.0.1 -p 5432 -U cr -d "$db" "$@"; }
run -c 'create extension orafce'
run -c "alter database $db set search_path = public, oracle, pg_catalog"
run -f "$here/oracle-compat.sql"
# NUMBER(p,s) has no PostgreSQL type of that name, and Npgsql reads no orafce varchar2: the schema's NUMBER columns
# load as numeric, its VARCHAR2 columns as varchar
sed -E 's/\bnumber\b/numeric/Ig; s/\bn?varchar2\b/varchar/Ig' "$root/db/schema.sql" | run
