#!/usr/bin/env bash
# Stand-in for the Oracle server: starts a PostgreSQL 15 cluster of its own on localhost:1521, with the
# role "<user>" (password "<password>") owning the database orcl that config.txt names, and loads
# db/schema.sql when it creates that database. A second call leaves a running server and its data alone.
set -e
cd "$(dirname "$0")/.."
bin=/usr/lib/postgresql/15/bin
data=/var/tmp/diffpercent-db

if [ ! -x "$bin/initdb" ]; then
  apt-get update && apt-get install -y postgresql
fi
# As root, initdb and the server run as the postgres user.
as_owner() {
  if [ "$(id -u)" = 0 ]; then runuser -u postgres -- "$@"; else "$@"; fi
}
if [ ! -f "$data/PG_VERSION" ]; then
  mkdir -p "$data"
  [ "$(id -u)" = 0 ] && chown postgres "$data"
  as_owner "$bin/initdb" -D "$data" -U postgres --auth-local=trust --auth-host=scram-sha-256 >/dev/null
fi
if ! as_owner "$bin/pg_ctl" -D "$data" status >/dev/null; then
  as_owner "$bin/pg_ctl" -D "$data" -l "$data/server.log" -w \
    -o "-p 1521 -k $data -c listen_addresses=localhost" start >/dev/null
fi

admin() {
  as_owner "$bin/psql" -h "$data" -p 1521 -U postgres -d postgres -v ON_ERROR_STOP=1 -tAq "$@"
}
if [ -z "$(admin -c "select 1 from pg_database where datname = 'orcl'")" ]; then
  [ -n "$(admin -c "select 1 from pg_roles where rolname = '<user>'")" ] ||
    admin -c "create role \"<user>\" login password '<password>'"
  admin -c 'create database orcl owner "<user>"'
  if [ -f db/schema.sql ]; then
    PGPASSWORD='<password>' "$bin/psql" -h localhost -p 1521 -U '<user>' -d orcl -v ON_ERROR_STOP=1 -q -f db/schema.sql
  fi
fi
echo "database orcl on localhost:1521"
