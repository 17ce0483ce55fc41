#!/bin/bash
# ./run.sh test                                          installs what is missing, builds, runs all tests
# ./run.sh example <site> <port> <folder> <vdir> <connstr>  runs the Setup example on the IIS stand-in
# ./run.sh start | stop                                  the backup service on http://127.0.0.1:8090
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD state=$PWD/.state web=$PWD/002_JALVINOBACKUPWebControllers
export MONO_REGISTRY_PATH=${MONO_REGISTRY_PATH:-$state/registry} IIS_METABASE=${IIS_METABASE:-$state/iis/MetaBase.xml}
export PATH=$root/stubs/bin:$PATH
mkdir -p "$state"

install() {
  dpkg -s mono-complete mono-fastcgi-server4 nginx-light postgresql >/dev/null 2>&1 && return
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-complete mono-fastcgi-server4 nginx-light postgresql >/dev/null
}

sql() { runuser -u postgres -- psql -qtAc "$1"; }

# PostgreSQL on 127.0.0.1:5432, with the service's role, database and schema
database() {
  pg_ctlcluster 15 main status >/dev/null || pg_ctlcluster 15 main start
  [ "$(sql "SELECT 1 FROM pg_roles WHERE rolname = 'jalvino'")" = 1 ] || sql "CREATE ROLE jalvino LOGIN CREATEDB PASSWORD 'jalvino'"
  [ "$(sql "SELECT 1 FROM pg_database WHERE datname = 'jalvino_backup'")" = 1 ] || sql "CREATE DATABASE jalvino_backup OWNER jalvino"
  PGPASSWORD=jalvino psql -qh 127.0.0.1 -U jalvino -d jalvino_backup -f "$web/DB/[系统数据库中执行]创建系统配置表.sql"
}

build() {
  dotnet build "$root/JALVINO.slnx" -nologo -v q -clp:ErrorsOnly
  sh "$root/stubs/iis-install.sh"
}

case "${1:-}" in
  test)
    install; database; build
    runner=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net472/xunit.console.exe
    mono "$runner" "$root/tests/bin/Tests.dll" -noshadow -parallel none ;;
  example)
    shift; install; build
    mono "$root/001_Setup/example/bin/Debug/net48/Example.exe" "$@" ;;
  start)
    install; database; build
    sed "s|@web@|$web|; s|@state@|$state|g" "$root/nginx.conf" > "$state/nginx.conf"
    fastcgi-mono-server4 /applications=/:"$web" /socket=tcp:127.0.0.1:9000 > "$state/fastcgi.log" 2>&1 &
    echo $! > "$state/fastcgi.pid"
    nginx -c "$state/nginx.conf"
    echo "serving http://127.0.0.1:8090/api/Backup/QuerySettings" ;;
  stop)
    nginx -c "$state/nginx.conf" -s stop || true
    kill "$(cat "$state/fastcgi.pid")" || true
    pg_ctlcluster 15 main stop || true ;;
  *) sed -n '2,4p' "$0"; exit 1 ;;
esac
