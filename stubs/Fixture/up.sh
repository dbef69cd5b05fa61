#!/usr/bin/env bash
# Starts the fixture stand-in (stubs/Fixture): serial links COM3, COM4, COM5 in $RUN (the stand-in on
# their COMx.dev ends, units 1-3 on each) and the board's Modbus TCP on 127.0.0.1:502.
# Its state file is $RUN/fixture.txt (copied from stubs/Fixture/fixture.txt when missing); log $RUN/fixture.log.
set -euo pipefail
F="$STUBS/Fixture"
EXE="$F/bin/Debug/net48/Fixture.exe"
if [ ! -f "$EXE" ] || [ -n "$(find "$F" -maxdepth 1 -newer "$EXE" -name '*.cs')" ]; then
  dotnet build "$F/Fixture.csproj" -nologo -v q
fi
cd "$RUN"
[ -f ioctlshim.so ] || gcc -shared -fPIC -o ioctlshim.so "$STUBS/shim/ioctlshim.c" -ldl
[ -f fixture.txt ] || cp "$F/fixture.txt" fixture.txt
# its ports, but for one that the board's serial stand-in serves instead ("port;COMx;..." in boardserial.txt, e.g.
# the board console that FormE1_IMX_MXPLC_L has on MasterCOM)
ports=$(for p in COM3 COM4 COM5; do grep -q "^port;$p;" boardserial.txt 2>/dev/null || echo "$p"; done)
for p in $ports; do
  rm -f "$p" "$p.dev"
  socat pty,raw,echo=0,link="$RUN/$p" pty,raw,echo=0,link="$RUN/$p.dev" </dev/null >/dev/null 2>&1 &
  echo $! >> standins.pids
done
for p in $ports; do until [ -e "$p.dev" ]; do sleep 0.1; done; done
: > fixture.log
LD_PRELOAD="$RUN/ioctlshim.so" mono "$EXE" fixture.txt 502 \
  $(for p in $ports; do echo "$RUN/$p.dev"; done) </dev/null >> fixture.log 2>&1 &
echo $! >> standins.pids
until grep -qx ready fixture.log; do kill -0 $! || { cat fixture.log; exit 1; }; sleep 0.2; done
