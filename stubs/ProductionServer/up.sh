#!/usr/bin/env bash
# Starts the production-server stand-in on 8080 with a writable copy of the seed data in $RUN/ProductionServerData.
set -euo pipefail
HERE="$STUBS/ProductionServer"
EXE="$HERE/bin/Debug/net48/ProductionServer.exe"
[ "$EXE" -nt "$HERE/Program.cs" ] || dotnet build "$HERE/ProductionServer.csproj" -nologo -v q >/dev/null
[ -d "$RUN/ProductionServerData" ] || cp -r "$HERE/data" "$RUN/ProductionServerData"
mono "$EXE" 8080 "$RUN/ProductionServerData" > "$RUN/ProductionServer.log" 2>&1 &
echo $! >> "$RUN/standins.pids"
for i in $(seq 50); do curl -s -o /dev/null http://127.0.0.1:8080/ && exit 0; sleep 0.2; done
echo "ProductionServer did not start" >&2; exit 1
