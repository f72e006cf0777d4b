-- Part of the stand-in for the Oracle server: what the project's SQL needs of Oracle that
-- PostgreSQL 15 with orafce lacks. Loaded by stubs/oracle-server/start after orafce.

-- wmsys.wm_concat: Oracle's comma-joining aggregate, on strings and on numbers.
CREATE SCHEMA wmsys;
CREATE FUNCTION wmsys.wm_concat_step(text, text) RETURNS text LANGUAGE sql IMMUTABLE STRICT
  AS $$ SELECT $1 || ',' || $2 $$;
CREATE AGGREGATE wmsys.wm_concat(text) (SFUNC = wmsys.wm_concat_step, STYPE = text);
CREATE FUNCTION wmsys.wm_concat_step(text, numeric) RETURNS text LANGUAGE sql IMMUTABLE
  AS $$ SELECT CASE WHEN $2 IS NULL THEN $1 WHEN $1 IS NULL THEN $2::text ELSE $1 || ',' || $2::text END $$;
CREATE AGGREGATE public.wm_concat(numeric) (SFUNC = wmsys.wm_concat_step, STYPE = text);

-- to_char of a string: Oracle returns the string itself.
CREATE FUNCTION public.to_char(text) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT $1 $$;

-- nvl of two strings of different string types (varchar and text).
CREATE FUNCTION public.nvl(text, text) RETURNS text LANGUAGE sql IMMUTABLE AS $$ SELECT coalesce($1, $2) $$;

-- instr on numbers: Oracle converts them to strings.
CREATE FUNCTION public.instr(numeric, numeric) RETURNS integer LANGUAGE sql IMMUTABLE
  AS $$ SELECT instr($1::text, $2::text) $$;

-- decode: Oracle converts key and search values to one type, NULL matches NULL (1-4 pairs and a default, as used).
DO $$
DECLARE
  f regprocedure;
  r text;
  n int;
  args text;
  body text;
BEGIN
  FOR f IN SELECT p.oid::regprocedure FROM pg_proc p WHERE p.proname = 'decode' AND p.pronargs > 2 LOOP
    EXECUTE format('ALTER EXTENSION orafce DROP FUNCTION %s', f);
    EXECUTE format('DROP FUNCTION %s', f);
  END LOOP;
  FOREACH r IN ARRAY ARRAY['text', 'numeric', 'timestamp'] LOOP
    FOR n IN 1..4 LOOP
      args := 'anycompatible';
      body := 'CASE';
      FOR i IN 1..n LOOP
        args := args || format(', anycompatible, %s', r);
        body := body || format(' WHEN $1 IS NOT DISTINCT FROM $%s THEN $%s', 2 * i, 2 * i + 1);
      END LOOP;
      EXECUTE format('CREATE FUNCTION public.decode(%s, %s) RETURNS %s LANGUAGE sql IMMUTABLE AS %L',
                     args, r, r, 'SELECT ' || body || format(' ELSE $%s END', 2 * n + 2));
    END LOOP;
  END LOOP;
END $$;

-- ||: Oracle treats NULL as an empty string, and an empty result is NULL.
CREATE FUNCTION public.oracle_concat(text, text) RETURNS text LANGUAGE sql STABLE
  AS $$ SELECT nullif(concat($1, $2), '') $$;
CREATE FUNCTION public.oracle_concat(anynonarray, text) RETURNS text LANGUAGE sql STABLE
  AS $$ SELECT nullif(concat($1, $2), '') $$;
CREATE FUNCTION public.oracle_concat(text, anynonarray) RETURNS text LANGUAGE sql STABLE
  AS $$ SELECT nullif(concat($1, $2), '') $$;
CREATE OPERATOR public.|| (LEFTARG = text, RIGHTARG = text, FUNCTION = public.oracle_concat);
CREATE OPERATOR public.|| (LEFTARG = anynonarray, RIGHTARG = text, FUNCTION = public.oracle_concat);
CREATE OPERATOR public.|| (LEFTARG = text, RIGHTARG = anynonarray, FUNCTION = public.oracle_concat);

-- /: Oracle's NUMBER divides integers (and counts) exactly.
CREATE FUNCTION public.oracle_divide(integer, integer) RETURNS numeric LANGUAGE sql IMMUTABLE AS $$ SELECT $1::numeric / $2 $$;
CREATE FUNCTION public.oracle_divide(bigint, bigint) RETURNS numeric LANGUAGE sql IMMUTABLE AS $$ SELECT $1::numeric / $2 $$;
CREATE FUNCTION public.oracle_divide(integer, bigint) RETURNS numeric LANGUAGE sql IMMUTABLE AS $$ SELECT $1::numeric / $2 $$;
CREATE FUNCTION public.oracle_divide(bigint, integer) RETURNS numeric LANGUAGE sql IMMUTABLE AS $$ SELECT $1::numeric / $2 $$;
CREATE OPERATOR public./ (LEFTARG = integer, RIGHTARG = integer, FUNCTION = public.oracle_divide);
CREATE OPERATOR public./ (LEFTARG = bigint, RIGHTARG = bigint, FUNCTION = public.oracle_divide);
CREATE OPERATOR public./ (LEFTARG = integer, RIGHTARG = bigint, FUNCTION = public.oracle_divide);
CREATE OPERATOR public./ (LEFTARG = bigint, RIGHTARG = integer, FUNCTION = public.oracle_divide);

-- decode with a string result and a number default: Oracle returns the number as a string.
CREATE FUNCTION public.decode(anycompatible, anycompatible, text, numeric) RETURNS text
  LANGUAGE sql IMMUTABLE AS $$ SELECT CASE WHEN $1 IS NOT DISTINCT FROM $2 THEN $3 ELSE $4::text END $$;
