#!/usr/bin/env bash
# ./cas.sh start  installs what is missing from Debian, starts PostgreSQL on 127.0.0.1:5432 (creating the
#                 database "cas" and its schema when new), builds the site and serves it at http://127.0.0.1:8080/
# ./cas.sh test   the same, then runs the tests
# ./cas.sh stop   stops the site and PostgreSQL
set -euo pipefail
root=$(cd "$(dirname "$0")" && pwd)
state=${CAS_STATE:-/var/lib/cas}

install_missing() {
    local missing=()
    for package in mono-devel mono-fastcgi-server4 nginx-light libjs-jquery; do
        dpkg -s "$package" >/dev/null 2>&1 || missing+=("$package")
    done
    ls /usr/lib/postgresql/*/bin/initdb >/dev/null 2>&1 || missing+=(postgresql)
    command -v psql >/dev/null || missing+=(postgresql-client)
    command -v curl >/dev/null || missing+=(curl)
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -qq
        DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}"
    fi
}

pg_bin() {
    ls -d /usr/lib/postgresql/*/bin | sort -V | tail -n 1
}

start_database() {
    local pgbin
    pgbin=$(pg_bin)
    install -d -o postgres "$state"
    install -d -m 700 -o postgres "$state/pgdata"
    if [ ! -s "$state/pgdata/PG_VERSION" ]; then
        runuser -u postgres -- "$pgbin/initdb" -D "$state/pgdata" -A trust -U postgres >/dev/null
    fi
    if ! runuser -u postgres -- "$pgbin/pg_ctl" -D "$state/pgdata" status >/dev/null 2>&1; then
        runuser -u postgres -- "$pgbin/pg_ctl" -D "$state/pgdata" -l "$state/postgres.log" -w \
            -o "-c listen_addresses=127.0.0.1 -c port=5432 -k $state" start >/dev/null
    fi
    if [ -z "$(psql -h 127.0.0.1 -U postgres -tAc "select 1 from pg_database where datname = 'cas'")" ]; then
        psql -h 127.0.0.1 -U postgres -qc "create database cas"
        psql -h 127.0.0.1 -U postgres -d cas -q -v ON_ERROR_STOP=1 -f "$root/src/schema.sql"
    fi
}

stop_site() {
    [ -f "$state/nginx.pid" ] && nginx -c "$state/nginx.conf" -s stop 2>/dev/null || true
    [ -f "$state/fastcgi.pid" ] && { kill "$(cat "$state/fastcgi.pid")" 2>/dev/null || true; rm -f "$state/fastcgi.pid"; }
    sleep 1
}

start_site() {
    dotnet build "$root/src/CAS.csproj" -nologo -v q
    stop_site
    nohup fastcgi-mono-server4 "/applications=/:$root/src/website" /socket=tcp:127.0.0.1:9000 \
        >"$state/fastcgi.log" 2>&1 &
    echo $! >"$state/fastcgi.pid"
    cat >"$state/nginx.conf" <<CONF
pid $state/nginx.pid;
error_log $state/nginx-error.log;
events {}
http {
    include /etc/nginx/mime.types;
    access_log off;
    server {
        listen 127.0.0.1:8080;
        root $root/src/website;
        location /javascript/ { alias /usr/share/javascript/; }
        location / {
            fastcgi_pass 127.0.0.1:9000;
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
        }
    }
}
CONF
    nginx -c "$state/nginx.conf"
    for _ in $(seq 1 60); do
        curl -sf -o /dev/null http://127.0.0.1:8080/SignIn.ashx && { echo "serving http://127.0.0.1:8080/PPortal/NewAppointment.aspx"; return; }
        sleep 1
    done
    echo "the site did not answer; see $state/fastcgi.log" >&2
    exit 1
}

case "${1:-}" in
    start)
        install_missing
        start_database
        start_site
        ;;
    test)
        install_missing
        start_database
        start_site
        dotnet test "$root/tests/CAS.Tests/CAS.Tests.csproj" -nologo
        ;;
    stop)
        stop_site
        runuser -u postgres -- "$(pg_bin)/pg_ctl" -D "$state/pgdata" stop
        ;;
    *)
        echo "usage: $0 start|test|stop" >&2
        exit 2
        ;;
esac
