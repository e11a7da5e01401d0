#!/usr/bin/env bash
# Builds the solution and runs the tests under Mono, installing first what a clean Debian machine lacks.
set -euo pipefail
cd "$(dirname "$0")"

need=()
for package in mono-complete libgdiplus; do
  dpkg -s "$package" >/dev/null 2>&1 || need+=("$package")
done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q "${need[@]}"
fi

dotnet build GeneratePDF.slnx
dotnet test GeneratePDF.slnx --no-build 2>&1 | tee /tmp/generatepdf-test.log
sed -nE 's/.*Failed: +([0-9]+), Passed: +([0-9]+).*/\2 passed, \1 failed/p' /tmp/generatepdf-test.log
