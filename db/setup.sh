#!/usr/bin/env bash
# Creates the database on this machine's PostgreSQL and applies db/schema.sql and db/seed.sql.
# Installs Debian's postgresql if missing and starts it. Safe to run again.
# Settings (environment, with the defaults the programs use): OIK_DB_HOST=127.0.0.1 OIK_DB_PORT=5432
# OIK_DB_USER=oik OIK_DB_PASSWORD=oik OIK_DB_NAME=oikdb. Run as root (or a user that may sudo).
set -euo pipefail
cd "$(dirname "$0")"

HOST=${OIK_DB_HOST:-127.0.0.1}
PORT=${OIK_DB_PORT:-5432}
DB_USER=${OIK_DB_USER:-oik}
DB_PASSWORD=${OIK_DB_PASSWORD:-oik}
DB_NAME=${OIK_DB_NAME:-oikdb}

SUDO=""
[ "$(id -u)" -eq 0 ] || SUDO="sudo"

if ! ls /usr/lib/postgresql/*/bin/postgres >/dev/null 2>&1; then
    $SUDO apt-get update -qq
    $SUDO env DEBIAN_FRONTEND=noninteractive apt-get install -y -qq postgresql >/dev/null
fi

VERSION=$(ls /usr/lib/postgresql | sort -V | tail -n 1)
if ! pg_lsclusters -h | awk '{print $1, $2}' | grep -qx "$VERSION main"; then
    $SUDO pg_createcluster -p "$PORT" "$VERSION" main >/dev/null
fi
if ! pg_lsclusters -h | awk -v v="$VERSION" '$1 == v && $2 == "main" {print $4}' | grep -q online; then
    $SUDO pg_ctlcluster "$VERSION" main start
fi
for _ in $(seq 1 30); do
    pg_isready -q -h "$HOST" -p "$PORT" && break
    sleep 1
done
pg_isready -h "$HOST" -p "$PORT"
# The report generator's report definitions connect as postgres without a password (013 TelerikReportingEngine).
HBA=$($SUDO runuser -u postgres -- psql -p "$PORT" -qtA -c "SHOW hba_file")
if ! $SUDO grep -q "^host oikdb postgres 127.0.0.1/32 trust" "$HBA"; then
    $SUDO sed -i "1i host oikdb postgres 127.0.0.1/32 trust\nhost oikdb postgres ::1/128 trust" "$HBA"
    $SUDO runuser -u postgres -- psql -p "$PORT" -qtA -c "SELECT pg_reload_conf()" >/dev/null
fi

as_postgres() { $SUDO runuser -u postgres -- psql -p "$PORT" -v ON_ERROR_STOP=1 -qtA "$@"; }

if [ "$(as_postgres -c "SELECT 1 FROM pg_roles WHERE rolname = '$DB_USER'")" != 1 ]; then
    as_postgres -c "CREATE ROLE \"$DB_USER\" LOGIN"
fi
as_postgres -c "ALTER ROLE \"$DB_USER\" LOGIN PASSWORD '$DB_PASSWORD'"
if [ "$(as_postgres -c "SELECT 1 FROM pg_database WHERE datname = '$DB_NAME'")" != 1 ]; then
    as_postgres -c "CREATE DATABASE \"$DB_NAME\" OWNER \"$DB_USER\""
fi

export PGPASSWORD="$DB_PASSWORD" PGOPTIONS="-c client_min_messages=warning"
for file in schema.sql seed.sql; do
    psql -h "$HOST" -p "$PORT" -U "$DB_USER" -d "$DB_NAME" -v ON_ERROR_STOP=1 -q -X -f "$file" >/dev/null
done
echo "oikdb ready: host=$HOST port=$PORT user=$DB_USER database=$DB_NAME"
