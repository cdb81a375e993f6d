#!/usr/bin/env bash
# ./run.sh test | start | stop
set -e
cd "$(dirname "$0")"
R=$PWD L=$PWD/logs

setup() {
  dpkg -s mono-devel mariadb-server nginx-light mono-fastcgi-server4 >/dev/null 2>&1 || {
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mariadb-server nginx-light mono-fastcgi-server4
  }
  mysqladmin ping >/dev/null 2>&1 || /etc/init.d/mariadb start
  for i in $(seq 30); do mysqladmin ping >/dev/null 2>&1 && break; sleep 1; done
  mysql < db/schema.sql
}

bg() { n=$1; shift; nohup "$@" >"$L/$n.log" 2>&1 & echo $! >"$L/$n.pid"; }

stop() { for p in "$L"/*.pid; do [ -f "$p" ] && kill "$(cat "$p")" 2>/dev/null; rm -f "$p"; done; }

start() {
  setup
  dotnet build src/CncWebApi.csproj -c Release
  mkdir -p "$L"; stop
  key=$(mysql -N -e "SELECT ConfigValue FROM cnc_business.SysConfig WHERE ConfigKey='collector_api_key'")
  bg collector python3 stubs/collector.py 5800 "$key"
  bg simulator python3 stubs/simulator.py 9000 9101 9102 9103
  bg mono fastcgi-mono-server4 /applications=/:"$R/src" /socket=tcp:127.0.0.1:9001
  cat >"$L/nginx.conf" <<NGINX
pid $L/nginx.pid;
error_log $L/nginx.log;
events {}
http {
  access_log $L/access.log;
  server {
    listen 127.0.0.1:8080;
    root $R/src;
    location / {
      include /etc/nginx/fastcgi.conf;
      fastcgi_pass 127.0.0.1:9001;
    }
  }
}
NGINX
  nginx -c "$L/nginx.conf"
  for i in $(seq 60); do
    curl -sf -m 5 http://127.0.0.1:8080/api/health >/dev/null && { echo "http://127.0.0.1:8080"; return; }
    sleep 1
  done
  echo "no answer from /api/health; see $L/" >&2; exit 1
}

case "$1" in
  test) setup
    # The tests run on their own copies of the two databases.
    sed 's/cnc_business/cnc_business_test/g; s/cnc_log/cnc_log_test/g' db/schema.sql | mysql
    dotnet test tests/CncWebApi.Tests ;;
  start) start ;;
  stop) stop ;;
  *) echo "usage: $0 test|start|stop" >&2; exit 2 ;;
esac
