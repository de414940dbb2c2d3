#!/bin/bash
# Builds the export and serves it through fastcgi-mono-server4 behind nginx on 127.0.0.1:8080.
#   bash run.sh start   creates the database when missing, then serves until stopped.
#   bash run.sh test    recreates the database with the test data, runs tests/, then stops.
set -e
cd "$(dirname "$0")"
MODE=${1:-start}
dotnet build src/NorlaDor.csproj -nologo -v q

PG=$(ls /etc/postgresql | sort -n | tail -1)
pg_ctlcluster "$PG" main start 2>/dev/null || true
admin() { runuser -u postgres -- psql -qtAc "$1"; }
load() { PGPASSWORD=norlador psql -h localhost -U norlador -d norlador -q -v ON_ERROR_STOP=1 -f "$1"; }
if [ "$(admin "SELECT 1 FROM pg_roles WHERE rolname = 'norlador'")" != 1 ]; then
    admin "CREATE ROLE norlador LOGIN PASSWORD 'norlador'"
fi
if [ "$MODE" = test ]; then
    admin "DROP DATABASE IF EXISTS norlador WITH (FORCE)"
fi
if [ "$(admin "SELECT 1 FROM pg_database WHERE datname = 'norlador'")" != 1 ]; then
    admin "CREATE DATABASE norlador OWNER norlador"
    load db/schema.sql
    if [ "$MODE" = test ]; then
        load tests/data.sql
    fi
fi

if [ "$MODE" = test ]; then
    # A stray resx whose name only starts with the base name, listed after the real ones.
    mkdir -p src/App_Data/old && cp tests/TemplateNamesOld.resx src/App_Data/old/
fi
MONO_IOMAP=all fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 &
HOST_PIDS=$!
nginx -p "$PWD/" -c host/nginx.conf -g 'daemon off;' &
HOST_PIDS="$HOST_PIDS $!"
trap 'kill $HOST_PIDS 2>/dev/null; [ "$MODE" != test ] || rm -rf src/App_Data/old' EXIT

# nginx answers 502 until fastcgi-mono-server4 listens.
for i in $(seq 60); do
    case "$(curl -s -o /dev/null -w '%{http_code}' http://127.0.0.1:8080/)" in
        000|502) sleep 1 ;;
        *) break ;;
    esac
done

if [ "$MODE" = test ]; then
    dotnet test tests/Tests.csproj -nologo
else
    echo "Serving http://127.0.0.1:8080/GetXmlData.aspx (Ctrl-C stops)"
    wait
fi
