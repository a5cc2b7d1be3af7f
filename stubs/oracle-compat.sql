-- Part of the Oracle stand-in: what PostgreSQL 15 + orafce need to take Oracle SQL and DDL as Oracle does.
-- || skips NULLs, and an empty result is NULL
create function oracle.concat_skip_null(text, text) returns text language sql immutable
  as $$ select nullif(pg_catalog.textcat(coalesce($1, ''), coalesce($2, '')), '') $$;
create operator oracle.|| (leftarg = text, rightarg = text, function = oracle.concat_skip_null);
-- a NUMBER joined with || turns into text as Oracle writes it: no trailing zeros after the point (5.00 -> 5)
create function oracle.concat_skip_null(anynonarray, text) returns text language sql immutable
  as $$ select oracle.concat_skip_null(case when pg_typeof($1) = 'numeric'::regtype
    then trim_scale($1::text::numeric)::text else $1::text end, $2) $$;
create operator oracle.|| (leftarg = anynonarray, rightarg = text, function = oracle.concat_skip_null);
create function oracle.concat_skip_null(text, anynonarray) returns text language sql immutable
  as $$ select oracle.concat_skip_null($1, case when pg_typeof($2) = 'numeric'::regtype
    then trim_scale($2::text::numeric)::text else $2::text end) $$;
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
-- a DATE compared with text reads the text as a date
do $$ declare r record; begin
  for r in select * from (values ('lt', '<'), ('le', '<='), ('gt', '>'), ('ge', '>='), ('eq', '='), ('ne', '<>')) v(name, op) loop
    execute format('create function oracle.date_text_%s(timestamp, text) returns boolean language sql stable '
      'as $f$ select $1 operator(pg_catalog.%s) $2::timestamp $f$', r.name, r.op);
    execute format('create operator oracle.%s (leftarg = timestamp, rightarg = text, function = oracle.date_text_%s)', r.op, r.name);
  end loop;
end $$;
-- TO_DATE reads YYYY as at most four digits, so a time glued to the year ('...2024' || '23:59:59') still parses
create or replace function oracle.to_date(text, text) returns oracle.date language plpgsql stable as $$
begin
  return to_timestamp($1, $2)::oracle.date;
exception when datetime_field_overflow then
  return to_timestamp($1, regexp_replace($2, '(YYYY)[^A-Za-z0-9]+', '\1', 'gi'))::oracle.date;
end $$;
-- TO_CHAR of a text is the text; LPAD takes its length as a NUMBER
create function oracle.to_char(text) returns text language sql immutable as $$ select $1 $$;
create function oracle.lpad(text, numeric, text) returns text language sql immutable
  as $$ select pg_catalog.lpad($1, $2::integer, $3) $$;
