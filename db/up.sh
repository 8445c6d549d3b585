#!/bin/bash
# Starts MariaDB in its Oracle mode on 127.0.0.1:1521 when nothing answers there yet, and loads
# db/schema.sql into the database that DbSettings.xml names when that database is missing.
# With --fresh the database is dropped and loaded again. Stops nothing.
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
DATA="${MARIADB_DATA:-/tmp/dbprocs-mariadb}"
SQL="mariadb --protocol=socket --socket=$DATA/mariadb.sock -uroot"

if ! mariadb-admin --protocol=socket --socket="$DATA/mariadb.sock" -uroot ping >/dev/null 2>&1; then
    if [ ! -d "$DATA/mysql" ]; then
        mkdir -p "$DATA"
        chown mysql:mysql "$DATA"
        mariadb-install-db --user=mysql --datadir="$DATA" --lower-case-table-names=1 >/dev/null || exit 1
    fi
    mariadbd --user=mysql --datadir="$DATA" --socket="$DATA/mariadb.sock" --pid-file="$DATA/mariadb.pid" \
        --sql-mode=ORACLE --lower-case-table-names=1 --bind-address=127.0.0.1 --port=1521 \
        --log-error="$DATA/error.log" >/dev/null 2>&1 &
    for i in $(seq 60); do
        mariadb-admin --protocol=socket --socket="$DATA/mariadb.sock" -uroot ping >/dev/null 2>&1 && break
        sleep 1
    done
fi

for host in '%' localhost; do
    $SQL -e "CREATE USER IF NOT EXISTS 'elmetor'@'$host' IDENTIFIED BY 'elmetor'; GRANT ALL ON *.* TO 'elmetor'@'$host';" || exit 1
done
if [ "$1" = "--fresh" ]; then
    $SQL -e "DROP DATABASE IF EXISTS mcrspos" || exit 1
fi
if [ -z "$($SQL -N -e "SHOW DATABASES LIKE 'mcrspos'")" ]; then
    $SQL -e "CREATE DATABASE mcrspos" && $SQL mcrspos < "$ROOT/db/schema.sql" || exit 1
fi
