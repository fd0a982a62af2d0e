#!/usr/bin/env bash
# The project's commands (see README.md):
#   bash est.sh test    install what is missing, build, start PostgreSQL and the SQL Server stand-in, run the tests
#   bash est.sh start   the same services, then the example site behind nginx on 127.0.0.1
set -euo pipefail
cd "$(dirname "$0")"
TOP=$(pwd)
RUN=/tmp/est-run
STANDIN_PORT=${STANDIN_PORT:-1433}
SITE_PORT=${SITE_PORT:-8089}
export STANDIN_PORT

# Debian's packages that are not there yet, after one apt-get update
install() {
    local missing=() p
    for p in "$@"; do dpkg -s "$p" >/dev/null 2>&1 || missing+=("$p"); done
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -q
        DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${missing[@]}"
    fi
}

build() {
    dotnet build estSite.slnx -v q -nologo
}

# PostgreSQL runs as its own user; the database est is made anew with the schema and the given rows
database() {
    local ver cluster
    read -r ver cluster _ < <(pg_lsclusters -h | head -n 1)
    pg_ctlcluster "$ver" "$cluster" status >/dev/null 2>&1 || pg_ctlcluster "$ver" "$cluster" start
    runuser -u postgres -- psql -qtAc "SELECT 1 FROM pg_roles WHERE rolname = 'est'" | grep -q 1 ||
        runuser -u postgres -- psql -qc "CREATE ROLE est LOGIN PASSWORD 'est'"
    runuser -u postgres -- dropdb --if-exists --force est
    runuser -u postgres -- createdb -O est est
    local f
    for f in ralvatecCommCls/sql/schema.sql "$@"; do
        PGPASSWORD=est psql -h 127.0.0.1 -U est -d est -q -v ON_ERROR_STOP=1 -f "$f"
    done
}

# stops what an earlier start left running
stop() {
    pkill -f SqlServerStandIn.dll 2>/dev/null || true
    pkill -f fastcgi-mono-server4 2>/dev/null || true
    [ -f $RUN/nginx.pid ] && kill "$(cat $RUN/nginx.pid)" 2>/dev/null || true
    sleep 1
}

standin() {
    mkdir -p $RUN
    nohup dotnet stubs/SqlServerStandIn/bin/Debug/net10.0/SqlServerStandIn.dll >$RUN/standin.log 2>&1 &
    local i
    for i in $(seq 1 50); do
        grep -q listening $RUN/standin.log 2>/dev/null && return 0
        sleep 0.2
    done
    cat $RUN/standin.log
    return 1
}

case "${1:-}" in
    test)
        install mono-complete postgresql
        build
        stop
        database tests/estTests/rows.sql
        standin
        trap stop EXIT
        (cd tests/estTests/site/bin && mono estTests.exe)
        ;;
    start)
        install mono-complete postgresql mono-fastcgi-server4 nginx-light
        build
        stop
        database example/rows.sql
        standin
        nohup fastcgi-mono-server4 --applications=/:"$TOP/example" --socket=tcp:127.0.0.1:9089 \
            >$RUN/fastcgi.log 2>&1 &
        cat >$RUN/nginx.conf <<CONF
pid $RUN/nginx.pid;
error_log $RUN/nginx.log;
events {}
http {
    access_log off;
    server {
        listen 127.0.0.1:$SITE_PORT;
        location = / { return 302 /Default.htm; }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME $TOP/example\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass 127.0.0.1:9089;
        }
    }
}
CONF
        nginx -e $RUN/nginx.log -c $RUN/nginx.conf
        echo "The example site: http://127.0.0.1:$SITE_PORT/ (users in example/rows.sql)"
        ;;
    *)
        echo "usage: bash est.sh test|start" >&2
        exit 2
        ;;
esac
