#!/usr/bin/env bash
# Starts PostgreSQL (Debian's postgresql), creates a fresh POS database from pos.sql (role and password pos)
# and starts the SQL Server stand-in on 127.0.0.1 at the port given (default 14330). Its log: /tmp/sqlserver-standin.log
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-14330}
service postgresql start >/dev/null
until su postgres -c "pg_isready -q"; do sleep 1; done
su postgres -c "psql -q -v ON_ERROR_STOP=1" <<'SQL'
DROP DATABASE IF EXISTS pos WITH (FORCE);
DROP ROLE IF EXISTS pos;
CREATE ROLE pos LOGIN PASSWORD 'pos';
CREATE DATABASE pos OWNER pos;
SQL
su postgres -c "psql -q -v ON_ERROR_STOP=1 -d pos -f '$here/pos.sql'"
pkill -f SqlServerStandIn.dll || true
dotnet build "$here" -c Release -o "$here/bin/out" -v q -nologo >/dev/null
nohup dotnet "$here/bin/out/SqlServerStandIn.dll" "$port" >/tmp/sqlserver-standin.log 2>&1 &
until (exec 3<>/dev/tcp/127.0.0.1/"$port") 2>/dev/null; do sleep 0.5; done
echo "SQL Server stand-in on 127.0.0.1:$port, database pos"
