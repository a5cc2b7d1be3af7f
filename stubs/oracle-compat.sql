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
-- DATE - DATE is the number of days between them, also when one side is a timestamp (TRUNC, a bind)
create function oracle.days_between(oracle.date, timestamp) returns numeric language sql immutable
  as $$ select extract(epoch from pg_catalog.timestamp_mi($1, $2)) / 86400 $$;
create function oracle.days_between(timestamp, oracle.date) returns numeric language sql immutable
  as $$ select extract(epoch from pg_catalog.timestamp_mi($1, $2)) / 86400 $$;
create operator oracle.- (leftarg = oracle.date, rightarg = timestamp, function = oracle.days_between);
create operator oracle.- (leftarg = timestamp, rightarg = oracle.date, function = oracle.days_between);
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
-- a NUMBER joined with || turns into text as Oracle writes it: no trailing zeros after the point (5.00 -> 5)
create or replace function oracle.concat_skip_null(anynonarray, text) returns text language sql immutable
  as $$ select oracle.concat_skip_null(case when pg_typeof($1) = 'numeric'::regtype
    then trim_scale($1::text::numeric)::text else $1::text end, $2) $$;
create or replace function oracle.concat_skip_null(text, anynonarray) returns text language sql immutable
  as $$ select oracle.concat_skip_null($1, case when pg_typeof($2) = 'numeric'::regtype
    then trim_scale($2::text::numeric)::text else $2::text end) $$;
-- TO_CHAR of a text is the text; LPAD takes its length as a NUMBER
create function oracle.to_char(text) returns text language sql immutable as $$ select $1 $$;
create function oracle.lpad(text, numeric, text) returns text language sql immutable
  as $$ select pg_catalog.lpad($1, $2::integer, $3) $$;
