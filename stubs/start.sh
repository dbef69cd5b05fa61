#!/usr/bin/env bash
# Starts AutoTester3 here: builds it, starts the stand-ins from stubs/ (each stubs/<part>/up.sh),
# and runs the program under Mono with the serial-port shim, under Xvfb when there is no display.
set -euo pipefail
ROOT=$(cd "$(dirname "$0")/.." && pwd)
export STUBS="$ROOT/stubs"
# Windows' commands the stations run (cmd.exe ...) come from their stand-ins
export PATH="$STUBS/WindowsTools:$PATH"
dotnet build "$ROOT/AutoTester3.csproj" -nologo -v q
# RUN: the program's working folder (run/ unless RUN names another); the build output is copied there, and the
# stand-ins' state files stay there from one start to the next
export RUN="${RUN:-$ROOT/run}"
mkdir -p "$RUN"
cp -a "$ROOT/bin/Debug/net48/." "$RUN/"
cd "$RUN"
gcc -shared -fPIC -o "$RUN/ioctlshim.so" "$STUBS/shim/ioctlshim.c" -ldl
# the network drive L: of the stations' paths: each file and folder of stubs/ldrive under its Windows name
# (a folder also under its name with a trailing backslash, as some stations write it)
(cd "$STUBS/ldrive" && find . -mindepth 1) | while read -r p; do
  name="L:\\$(printf '%s' "${p#./}" | tr '/' '\\')"
  ln -sfn "$STUBS/ldrive/${p#./}" "$name"
  [ ! -d "$STUBS/ldrive/${p#./}" ] || ln -sfn "$STUBS/ldrive/${p#./}" "$name\\"
done
# the folders the stations copy through on drive C: (with the alias of the trailing backslash some paths end in)
mkdir -p 'C:\Pracovni\AT\Tempfiles' 'C:\Pracovni\AT\Tempfiles\WEB'
ln -sfn 'C:\Pracovni\AT\Tempfiles\WEB' 'C:\Pracovni\AT\Tempfiles\WEB\'
: > "$RUN/standins.pids"
trap 'kill $(cat "$RUN/standins.pids") 2>/dev/null || true' EXIT
for up in "$STUBS"/*/up.sh; do bash "$up"; done
X=""; [ -n "${DISPLAY:-}" ] || X="xvfb-run -a"
# MONO_XSYNC: X requests go out at once (a station clears the clipboard and then waits for a tool to fill it)
LD_PRELOAD="$RUN/ioctlshim.so" MONO_XSYNC=1 $X mono "$RUN/AutoTester3.exe"
