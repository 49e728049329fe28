#!/usr/bin/env bash
# Installs what is missing, builds the site, and starts it on http://127.0.0.1:8080/ with PostgreSQL,
# the SQL Server stand-in (stubs/SqlServer), fastcgi-mono-server4 and nginx. Run it as root.
set -e
cd "$(dirname "$0")"
packages="mono-devel mono-fastcgi-server4 libmono-i18n-cjk4.0-cil nginx-light postgresql"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
fi
up() { (exec 3<>/dev/tcp/127.0.0.1/$1) 2>/dev/null; }
wait_up() { for i in $(seq 60); do up $1 && return; sleep 1; done; echo "port $1 did not open" >&2; exit 1; }

dotnet build src -nologo -v q
dotnet build stubs/SqlServer -nologo -v q

up 5432 || service postgresql start
wait_up 5432
if ! runuser -u postgres -- psql -tAc "select 1 from pg_database where datname='dborder'" | grep -q 1; then
    runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 < stubs/dborder.sql
fi

if ! up 1433; then
    nohup dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll > /tmp/security-sqlserver.log 2>&1 < /dev/null &
fi
wait_up 1433
if ! up 9000; then
    MONO_IOMAP=all nohup fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > /tmp/security-mono.log 2>&1 < /dev/null &
fi
wait_up 9000
up 8080 || nginx -p "$PWD/" -c nginx.conf > /tmp/security-nginx.log 2>&1 < /dev/null
wait_up 8080
echo "Security is running at http://127.0.0.1:8080/"
