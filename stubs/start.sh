#!/usr/bin/env bash
# Starts every stand-in of stubs/ that is not running yet (see README.md, "Stand-ins").
# Their data and logs are kept in $STUBS_RUN (default /tmp/vpos-stubs).
set -eu
cd "$(dirname "$0")"
run=${STUBS_RUN:-/tmp/vpos-stubs}
mkdir -p "$run"
listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_port() { for _ in $(seq 100); do listening "$1" && return 0; sleep 0.2; done; echo "stand-ins: port $1 did not open" >&2; return 1; }
as_postgres() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }

# POS database: PostgreSQL on 55432 behind the SQL Anywhere proxy on 55433, reached through the ODBC DSN "vpos"
pgbin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
pgdata=$run/pg
if ! listening 55432; then
  if [ ! -f "$pgdata/PG_VERSION" ]; then
    mkdir -p "$pgdata"
    [ "$(id -u)" = 0 ] && chown postgres "$pgdata"
    as_postgres "$pgbin/initdb" -D "$pgdata" -A trust -U postgres >/dev/null
  fi
  as_postgres "$pgbin/pg_ctl" -D "$pgdata" -l "$pgdata/server.log" -w \
    -o "-p 55432 -k $pgdata -c listen_addresses=127.0.0.1" start >/dev/null
fi
# the database is made anew whenever its setup or schema has changed
sum=$(cat posdb/setup.sql ../src/SplitUploadService/db/vpos-schema.sql | sha1sum)
fresh=
if [ "$(cat "$run/posdb.sum" 2>/dev/null)" != "$sum" ]; then
  psql -h 127.0.0.1 -p 55432 -U postgres -q -c "DROP DATABASE IF EXISTS vpos WITH (FORCE)" -c "DROP ROLE IF EXISTS dba" \
    -c "CREATE ROLE dba LOGIN PASSWORD 'sql'" -c "CREATE DATABASE vpos OWNER dba"
  psql -h 127.0.0.1 -p 55432 -U postgres -d vpos -q -v ON_ERROR_STOP=1 -f posdb/setup.sql
  fresh=1
fi
if ! listening 55433; then
  nohup python3 posdb/proxy.py 55433 127.0.0.1 55432 >"$run/posdb-proxy.log" 2>&1 &
  wait_port 55433
fi
if [ -n "$fresh" ]; then
  PGPASSWORD=sql psql -h 127.0.0.1 -p 55433 -U dba -d vpos -q -v ON_ERROR_STOP=1 -f ../src/SplitUploadService/db/vpos-schema.sql
  echo "$sum" >"$run/posdb.sum"
fi
if ! odbcinst -q -s -n vpos >/dev/null 2>&1; then
  printf '[vpos]\nDescription=POS database stand-in (stubs/posdb)\nDriver=PostgreSQL Unicode\nServername=127.0.0.1\nPort=55433\nDatabase=vpos\nUsername=dba\nPassword=sql\n' >"$run/vpos.dsn"
  odbcinst -i -s -l -f "$run/vpos.dsn" >/dev/null
fi

# Kafka broker on 59092
if ! listening 59092; then
  nohup python3 kafka/broker.py 59092 >"$run/kafka.log" 2>&1 &
  wait_port 59092
fi

# MQTT: Debian's mosquitto on 51883
if ! listening 51883; then
  printf 'listener 51883 127.0.0.1\nallow_anonymous true\n' >"$run/mosquitto.conf"
  nohup mosquitto -c "$run/mosquitto.conf" >"$run/mosquitto.log" 2>&1 &
  wait_port 51883
fi

# cloud (auth, data upload, ERP cloud, SignalR hub) on 5080; rebuilt and restarted when its source changed
sum=$(cat cloud/*.cs cloud/*.csproj | sha1sum)
if [ "$(cat "$run/cloud.sum" 2>/dev/null)" != "$sum" ] || ! listening 5080; then
  [ -f "$run/cloud.pid" ] && kill "$(cat "$run/cloud.pid")" 2>/dev/null && sleep 1
  dotnet build cloud/CloudStub.csproj -nologo -v q -o "$run/cloud" >"$run/cloud-build.log" || { cat "$run/cloud-build.log"; exit 1; }
  nohup dotnet "$run/cloud/CloudStub.dll" --urls http://127.0.0.1:5080 --fastline paytype >"$run/cloud.log" 2>&1 &
  echo $! >"$run/cloud.pid"
  wait_port 5080
  echo "$sum" >"$run/cloud.sum"
fi

echo "stand-ins: ready"
