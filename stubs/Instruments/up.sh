#!/usr/bin/env bash
# Starts the instrument stand-ins (Instruments.exe) in $RUN: makes the serial links COM6 (DP832A), COM30 (GW Instek
# AC source) and COM32 (GPT-9803 hipot tester), starts the process, appends the pids to $RUN/standins.pids and
# returns once the DP832A listens. Arguments go to Instruments.exe: [DP832A TCP port [34410A TCP port]].
set -euo pipefail
STUBS=${STUBS:-$(cd "$(dirname "$0")/.." && pwd)}
RUN=${RUN:-$PWD}
EXE=$STUBS/Instruments/bin/Debug/net48/Instruments.exe
if [ ! -f "$EXE" ] || [ -n "$(find "$STUBS/Instruments" -maxdepth 1 -newer "$EXE" -name '*.cs')" ]; then
  dotnet build "$STUBS/Instruments/Instruments.csproj" -nologo -v q >/dev/null
fi
cd "$RUN"
# the instruments' state files (what the board under test draws, leaks, sends), unless the operator has set them
[ -f dp832a.txt ] || cp "$STUBS/Instruments/dp832a.txt" dp832a.txt
[ -f 34410a.txt ] || echo "CURR:DC;0.005" > 34410a.txt
[ -f gpt9803.txt ] || echo "impedance;10" > gpt9803.txt
[ -f sadev.txt ] || printf 'noise;-100\nchannel;867950000;25000\ncarrier;867950000;-10;10000\n' > sadev.txt
for link in COM6 COM30 COM32; do
  rm -f "$link" "$link.dev"
  socat pty,raw,echo=0,link="$RUN/$link" pty,raw,echo=0,link="$RUN/$link.dev" 2>/dev/null &
  echo $! >> "$RUN/standins.pids"
done
for link in COM6 COM30 COM32; do
  for _ in $(seq 50); do [ -e "$link.dev" ] && break; sleep 0.1; done
done
mono "$EXE" "$@" >> "$RUN/instruments.log" 2>&1 &
echo $! >> "$RUN/standins.pids"
port=${1:-5555}
for _ in $(seq 100); do
  (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && exit 0
  sleep 0.2
done
echo "instruments stand-in did not start, see $RUN/instruments.log" >&2
exit 1
