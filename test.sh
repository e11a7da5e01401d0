#!/usr/bin/env bash
# `./test.sh` builds the solution and runs the tests under Mono; `./test.sh example` runs the example.
# Both install what a clean Debian machine lacks, start MariaDB if it is not running, load the
# schema into a new database, start the SQL Server replacement (stubs/SqlServer) and stop what they
# started.
set -euo pipefail
cd "$(dirname "$0")"
export TDS_PORT="${TDS_PORT:-1433}"
export GENERATEPDF_CONNECTION="${GENERATEPDF_CONNECTION:-Server=127.0.0.1,$TDS_PORT;Database=generatepdf;User Id=generatepdf;Password=generatepdf;}"

need=()
for package in mono-complete libgdiplus mariadb-server; do
  dpkg -s "$package" >/dev/null 2>&1 || need+=("$package")
done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${need[@]}"
fi

started_mariadb=""
server=""
stop() {
  [ -z "$server" ] || kill "$server"
  [ -z "$started_mariadb" ] || service mariadb stop
}
trap stop EXIT
if ! mariadb-admin ping >/dev/null 2>&1; then
  service mariadb start
  started_mariadb=1
fi
mariadb <<'SQL'
DROP DATABASE IF EXISTS generatepdf;
CREATE DATABASE generatepdf CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'generatepdf'@'%' IDENTIFIED BY 'generatepdf';
GRANT ALL ON generatepdf.* TO 'generatepdf'@'%';
SQL
mariadb --default-character-set=utf8mb4 generatepdf < db/schema.sql

dotnet build GeneratePDF.slnx
dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll "$TDS_PORT" &
server=$!
for _ in $(seq 100); do
  (echo > "/dev/tcp/127.0.0.1/$TDS_PORT") 2>/dev/null && break
  sleep 0.2
done

if [ "${1:-}" = example ]; then
  mariadb --default-character-set=utf8mb4 generatepdf < example/data.sql
  mono example/bin/Debug/net48/Example.exe "${@:2}"
else
  dotnet test GeneratePDF.slnx --no-build 2>&1 | tee /tmp/generatepdf-test.log
  sed -nE 's/.*Failed: +([0-9]+), Passed: +([0-9]+).*/\2 passed, \1 failed/p' /tmp/generatepdf-test.log
fi
