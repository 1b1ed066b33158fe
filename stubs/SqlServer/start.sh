#!/usr/bin/env bash
# Starts PostgreSQL (Debian's postgresql) and the SQL Server stand-in on 127.0.0.1 at the port given (default 14330).
# Creates the POS database pos (role and password pos) from pos.sql and store.sql when it is missing, or anew with
# --fresh. The stand-in's log, one line a statement: /tmp/sqlserver-standin.log
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=14330
fresh=0
for arg in "$@"; do
    case "$arg" in
        --fresh) fresh=1 ;;
        *) port=$arg ;;
    esac
done
export PGOPTIONS="-c client_min_messages=warning"
service postgresql start >/dev/null
until su postgres -c "pg_isready -q"; do sleep 1; done
exists=$(su postgres -c "psql -tAc \"SELECT 1 FROM pg_database WHERE datname = 'pos'\"")
if [ "$fresh" = 1 ] || [ -z "$exists" ]; then
    su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
DROP DATABASE IF EXISTS pos WITH (FORCE);
DROP ROLE IF EXISTS pos;
CREATE ROLE pos LOGIN PASSWORD 'pos';
CREATE DATABASE pos OWNER pos;
SQL
    su postgres -c "psql -q -v ON_ERROR_STOP=1 -d pos -f '$here/pos.sql' -f '$here/store.sql'"
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null; then
    dotnet build "$here" -c Release -o "$here/bin/out" -v q -nologo >/dev/null
    nohup dotnet "$here/bin/out/SqlServerStandIn.dll" "$port" >/tmp/sqlserver-standin.log 2>&1 &
    until (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null; do sleep 0.5; done
fi
echo "SQL Server stand-in on 127.0.0.1:$port, database pos"
