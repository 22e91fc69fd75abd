#!/usr/bin/env bash
# Installs and starts the local Firebird 3 server that the service and its tests use, and creates
# the database and SYSDBA password that appSettings.json names. Run as root; safe to run again.
set -euo pipefail
cd "$(dirname "$0")"

settings=Dalnolia.Services.Firebird.KillTransaction/appSettings.json
conn=$(sed -n 's/.*"ConnectionStringFirebird": *"\([^"]*\)".*/\1/p' "$settings")
database=$(tr ';' '\n' <<<"$conn" | sed -n 's/^Database=//Ip')
password=$(tr ';' '\n' <<<"$conn" | sed -n 's/^Password=//Ip')
pwfile=/etc/firebird/3.0/SYSDBA.password

if ! command -v isql-fb >/dev/null || [ ! -x /usr/sbin/fbguard ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y firebird3.0-server firebird3.0-utils
fi

listening() { (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null; }
if ! listening; then
    mkdir -p /run/firebird3.0
    chown firebird:firebird /run/firebird3.0
    su -s /bin/sh firebird -c '/usr/sbin/fbguard -daemon -forever'
    for _ in $(seq 60); do listening && break; sleep 0.5; done
    listening || { echo "Firebird did not start on localhost:3050" >&2; exit 1; }
fi

current=$(. "$pwfile"; echo "$ISC_PASSWORD")
if [ ! -f "$database" ]; then
    echo "create database 'localhost:$database' user 'SYSDBA' password '$current';" | isql-fb -q
fi
if [ "$current" != "$password" ]; then
    echo "alter user SYSDBA password '$password';" | isql-fb -q -user SYSDBA -password "$current" "localhost:$database"
    sed -i "s/^ISC_PASSWORD=.*/ISC_PASSWORD=\"$password\"/" "$pwfile"
fi
echo "Firebird is listening on localhost:3050 with $database"
