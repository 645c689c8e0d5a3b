#!/bin/bash
# Builds the solution and runs all tests under Mono. The ODBC tests get a throwaway PostgreSQL
# on a loopback port (initdb and the server run as the postgres user when started as root),
# reached through unixODBC and psqlodbc; it is stopped and removed afterwards.
set -e
cd "$(dirname "$0")/.."
export MONO_IOMAP=all
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
PGPORT=${PGPORT:-55432}
PGDIR=$(mktemp -d)
as_pg() { if [ "$(id -u)" = 0 ]; then su postgres -s /bin/sh -c "$1"; else sh -c "$1"; fi; }
[ "$(id -u)" = 0 ] && chown postgres "$PGDIR"
as_pg "'$PGBIN/initdb' -D '$PGDIR/data' -A trust -U postgres" > /dev/null
as_pg "'$PGBIN/pg_ctl' -D '$PGDIR/data' -o '-h 127.0.0.1 -p $PGPORT -k $PGDIR' -l '$PGDIR/log' -w start" > /dev/null
trap "as_pg \"'$PGBIN/pg_ctl' -D '$PGDIR/data' -m fast stop\" > /dev/null; rm -rf '$PGDIR'" EXIT
export BRARENIA_ODBC="Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=$PGPORT;Database=postgres;Uid=postgres;"
dotnet test brarenia.sln
