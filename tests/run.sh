#!/usr/bin/env bash
# Runs the tests under Xvfb with the serial-port shim preloaded (the tests open serial links on ptys).
# Arguments go to dotnet test, e.g. bash tests/run.sh --filter FullyQualifiedName~ModbusTests
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
SHIM="${TMPDIR:-/tmp}/at3-ioctlshim.so"
export PATH="$ROOT/stubs/WindowsTools:$PATH"
gcc -shared -fPIC -o "$SHIM" "$ROOT/stubs/shim/ioctlshim.c" -ldl
LD_PRELOAD="$SHIM" xvfb-run -a dotnet test "$ROOT/tests/AutoTester3.Tests" "$@"
