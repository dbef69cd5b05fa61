#!/usr/bin/env bash
# Builds the CAN stand-in (stubs/Can/vcinpl.c) as "\DLL\vcinpl.dll" beside the program in $RUN, the file
# Mono loads for the stations' DllImport("\DLL\vcinpl.dll"), and puts its state file $RUN/can.txt in place
# (copied from stubs/Can/can.txt when missing). No process: the library runs inside the program.
set -euo pipefail
cd "$RUN"
gcc -shared -fPIC -O2 -o "$RUN/\\DLL\\vcinpl.dll" "$STUBS/Can/vcinpl.c"
[ -f can.txt ] || cp "$STUBS/Can/can.txt" can.txt
