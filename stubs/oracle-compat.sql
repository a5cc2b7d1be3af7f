-- Part of the Oracle stand-in: what PostgreSQL 15 + orafce need to take Oracle SQL and DDL as Oracle does.
-- || skips NULLs, and an empty result is NULL
create function oracle.concat_skip_null(text, text) returns text language sql immutable
  as $$ select nullif(pg_catalog.textcat(coalesce($1, ''), coalesce($2, '')), '') $$;
create operator oracle.|| (leftarg = text, rightarg = text, function = oracle.concat_skip_null);
create function oracle.concat_skip_null(anynonarray, text) returns text language sql immutable
  as $$ select oracle.concat_skip_null($1::text, $2) $$;
create operator oracle.|| (leftarg = anynonarray, rightarg = text, function = oracle.concat_skip_null);
create function oracle.concat_skip_null(text, anynonarray) returns text language sql immutable
  as $$ select oracle.concat_skip_null($1, $2::text) $$;
create operator oracle.|| (leftarg = text, rightarg = anynonarray, function = oracle.concat_skip_null);
-- two-argument REPLACE removes the searched text
create function oracle.replace(text, text) returns text language sql immutable as $$ select replace($1, $2, '') $$;
-- one-argument TO_DATE of a date goes through text in the default DD-MON-RR format, which drops the time
create function oracle.to_date(oracle.date) returns oracle.date language sql immutable as $$ select trunc($1) $$;
-- NVL of a DATE column and a date expression (TRUNC(SYSDATE), ...), which PostgreSQL types apart
create function oracle.nvl(timestamp, timestamp) returns timestamp language sql immutable as $$ select coalesce($1, $2) $$;
-- DATE - DATE is a number of days, also where orafce's date functions (trunc, add_months, date + n) return a timestamp
create function oracle.days_between(timestamp, timestamp) returns numeric language sql immutable
  as $$ select extract(epoch from $1 operator(pg_catalog.-) $2) / 86400 $$;
create operator oracle.- (leftarg = timestamp, rightarg = timestamp, function = oracle.days_between);
create or replace function oracle.subtract(oracle.date, oracle.date) returns double precision language sql immutable
  as $$ select oracle.days_between($1, $2)::double precision $$;
-- text compared with a number is converted to a number, as Oracle does (an error where it is none)
do $$ declare o text[]; begin
  foreach o slice 1 in array array[['=', 'eq'], ['<>', 'ne'], ['<', 'lt'], ['<=', 'le'], ['>', 'gt'], ['>=', 'ge']] loop
    execute format('create function oracle.tn_%s(text, numeric) returns bool language sql immutable as ''select $1::numeric %s $2''', o[2], o[1]);
    execute format('create function oracle.tn_%s(numeric, text) returns bool language sql immutable as ''select $1 %s $2::numeric''', o[2], o[1]);
    execute format('create operator oracle.%s (leftarg = text, rightarg = numeric, function = oracle.tn_%s)', o[1], o[2]);
    execute format('create operator oracle.%s (leftarg = numeric, rightarg = text, function = oracle.tn_%s)', o[1], o[2]);
  end loop; end $$;
