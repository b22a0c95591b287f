#!/usr/bin/env bash
# Installs what is missing, builds, loads the database and serves src/ on http://127.0.0.1:$PORT/.
set -euo pipefail
cd "$(dirname "$0")"
root=$(pwd)
PORT=${PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9000}
log=${LOG:-/tmp/billing-server.log}

if ! command -v fastcgi-mono-server4 >/dev/null || ! command -v nginx >/dev/null || ! command -v mariadb >/dev/null || ! command -v mcs >/dev/null; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mono-fastcgi-server4 nginx mariadb-server
fi
(cd src && npm install --no-audit --no-fund)
dotnet build stubs/framework/framework.csproj

service mariadb start
mariadb -e "CREATE DATABASE IF NOT EXISTS dbo; CREATE USER IF NOT EXISTS 'billing'@'localhost' IDENTIFIED BY 'billing'; GRANT ALL ON dbo.* TO 'billing'@'localhost';"
mariadb dbo < src/App_Data/billingInstructions.sql
mariadb dbo < stubs/framework/surface.sql

pkill -f "fastcgi-mono-server4.*tcp:127.0.0.1:$FASTCGI_PORT" || true
[ -f /tmp/billing-nginx.pid ] && kill "$(cat /tmp/billing-nginx.pid)" 2>/dev/null || true
sleep 1
nohup fastcgi-mono-server4 /applications=/:"$root/src" /socket=tcp:127.0.0.1:"$FASTCGI_PORT" /printlog=true >"$log" 2>&1 &
sed -e "s|@ROOT@|$root|; s|@PORT@|$PORT|; s|@FASTCGI_PORT@|$FASTCGI_PORT|" nginx.conf >/tmp/billing-nginx.conf
nginx -c /tmp/billing-nginx.conf

for i in $(seq 1 60); do
    curl -sf -o /dev/null "http://127.0.0.1:$PORT/" && break
    sleep 2
done
echo "Billing instructions: http://127.0.0.1:$PORT/ (server log: $log)"
