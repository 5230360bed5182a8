#!/usr/bin/env bash
# Starts a local PostgreSQL cluster in DIR on 127.0.0.1:PORT, owned by the postgres user, with the
# role and database card/card that App.config and the tests use. Usage: scripts/postgres.sh DIR PORT
set -euo pipefail
dir=$1
port=$2
bin=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1)
as_postgres() { if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi; }
mkdir -p "$dir"
[ "$(id -u)" = 0 ] && chown postgres "$dir"
if [ ! -f "$dir/PG_VERSION" ]; then
    as_postgres "$bin/initdb" -D "$dir" -U postgres -A trust >/dev/null
fi
as_postgres "$bin/pg_ctl" -D "$dir" -w -l "$dir/server.log" \
    -o "-h 127.0.0.1 -p $port -k /tmp -c fsync=off" start >/dev/null
psql -h 127.0.0.1 -p "$port" -U postgres -tAc "select 1 from pg_roles where rolname = 'card'" | grep -q 1 ||
    psql -h 127.0.0.1 -p "$port" -U postgres -qc "create role card login createdb password 'card'"
psql -h 127.0.0.1 -p "$port" -U postgres -tAc "select 1 from pg_database where datname = 'card'" | grep -q 1 ||
    psql -h 127.0.0.1 -p "$port" -U postgres -qc "create database card owner card"
