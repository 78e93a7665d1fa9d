-- PostgreSQL side of the POS database stand-in (run once as superuser before the schema is loaded).
CREATE SCHEMA IF NOT EXISTS dba AUTHORIZATION dba;
CREATE SCHEMA IF NOT EXISTS sys AUTHORIZATION dba;
ALTER ROLE dba SET search_path = dba, public;

-- GETDATE()
CREATE OR REPLACE FUNCTION public.getdate() RETURNS timestamp LANGUAGE sql AS 'SELECT LOCALTIMESTAMP';

-- string + string
CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);

-- autoincrement columns take NULL: the next value is set instead
CREATE FUNCTION dba.autoincrement() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  IF to_jsonb(NEW) ->> TG_ARGV[0] IS NULL THEN
    NEW := jsonb_populate_record(NEW, jsonb_build_object(TG_ARGV[0],
      nextval(pg_get_serial_sequence(format('%I.%I', TG_TABLE_SCHEMA, TG_TABLE_NAME), TG_ARGV[0]))));
  END IF;
  RETURN NEW;
END $$;

CREATE FUNCTION dba.add_autoincrement_triggers() RETURNS event_trigger LANGUAGE plpgsql AS $$
DECLARE r record;
BEGIN
  FOR r IN SELECT c.table_schema, c.table_name, c.column_name FROM information_schema.columns c
           WHERE c.table_schema = 'dba' AND c.is_identity = 'YES'
             AND NOT EXISTS (SELECT 1 FROM pg_trigger t
                             WHERE t.tgrelid = format('%I.%I', c.table_schema, c.table_name)::regclass
                               AND t.tgname = 'autoincrement_' || c.column_name)
  LOOP
    EXECUTE format('CREATE TRIGGER %I BEFORE INSERT ON %I.%I FOR EACH ROW EXECUTE FUNCTION dba.autoincrement(%L)',
                   'autoincrement_' || r.column_name, r.table_schema, r.table_name, r.column_name);
  END LOOP;
END $$;
CREATE EVENT TRIGGER autoincrement_columns ON ddl_command_end WHEN TAG IN ('CREATE TABLE')
  EXECUTE FUNCTION dba.add_autoincrement_triggers();

-- "BEGIN DECLARE @id ... INSERT ... SET @id = @@identity SELECT @id END"
CREATE FUNCTION dba.identity_insert(stmt text) RETURNS numeric LANGUAGE plpgsql AS $$
BEGIN
  EXECUTE stmt;
  RETURN lastval();
END $$;

-- SQL Anywhere's catalog view of the columns
CREATE VIEW sys.syscolumns AS
SELECT c.column_name::varchar AS cname,
       (CASE c.data_type WHEN 'character varying' THEN 'varchar' WHEN 'character' THEN 'char'
             WHEN 'text' THEN 'long varchar' WHEN 'bytea' THEN 'long binary'
             WHEN 'timestamp without time zone' THEN 'timestamp' WHEN 'double precision' THEN 'double'
             ELSE c.data_type END)::varchar AS coltype,
       'DBA'::varchar AS creator,
       c.table_name::varchar AS tname,
       (CASE c.is_nullable WHEN 'YES' THEN 'Y' ELSE 'N' END)::varchar AS nulls,
       COALESCE(c.character_maximum_length, c.numeric_precision, 0)::int AS length,
       COALESCE(c.numeric_scale, 0)::int AS syslength,
       (CASE WHEN k.column_name IS NULL THEN 'N' ELSE 'Y' END)::varchar AS in_primary_key,
       c.ordinal_position::int AS colno,
       (CASE WHEN c.is_identity = 'YES' THEN 'autoincrement' ELSE c.column_default END)::varchar AS default_value,
       'normal'::varchar AS column_kind,
       NULL::varchar AS remarks
FROM information_schema.columns c
LEFT JOIN (SELECT u.table_name, u.column_name FROM information_schema.table_constraints t
           JOIN information_schema.key_column_usage u ON u.constraint_name = t.constraint_name AND u.table_schema = t.table_schema
           WHERE t.constraint_type = 'PRIMARY KEY' AND t.table_schema = 'dba') k
  ON k.table_name = c.table_name AND k.column_name = c.column_name
WHERE c.table_schema = 'dba';
GRANT USAGE ON SCHEMA sys TO dba;
GRANT SELECT ON sys.syscolumns TO dba;

-- DBA.pr_create_upload_json 'table', 'column:value|column:value', action: the table's rows that the
-- key values name, each as an upload message in t_out_csmsg; returns how many
CREATE FUNCTION dba.pr_create_upload_json(table_name text, key_values text, action_type text) RETURNS integer LANGUAGE plpgsql AS $$
DECLARE
  pair text;
  columns text[] := '{}';
  conditions text[] := '{}';
  content jsonb;
  n integer := 0;
BEGIN
  FOREACH pair IN ARRAY string_to_array(key_values, '|') LOOP
    columns := columns || split_part(pair, ':', 1);
    conditions := conditions || format('%I = %L', split_part(pair, ':', 1), substr(pair, length(split_part(pair, ':', 1)) + 2));
  END LOOP;
  FOR content IN EXECUTE format('SELECT to_jsonb(t) FROM dba.%I t WHERE %s', table_name, array_to_string(conditions, ' AND ')) LOOP
    INSERT INTO dba.t_out_csmsg (oc_data, oc_create_time, oc_status, oc_table)
    VALUES (jsonb_build_object('table_name', table_name, 'pk', array_to_string(columns, '|'), 'action_type', action_type,
                               'requestUserId', substr(md5(random()::text), 1, 20), 'content', content)::text,
            LOCALTIMESTAMP, 'R', table_name);
    n := n + 1;
  END LOOP;
  RETURN n;
END $$;
