#!/bin/sh
# Stand-in for the Silicon Labs USB download script that FormMXPLC runs: "<debug adapter serial>" "<hex file>".
# No hardware: it checks the hex file, appends what it was asked to program to programmers.log in the working
# folder, and exits as the station reads it: 0 programmed, 1 flash not programmed.
if [ ! -f "$2" ]; then printf '%s\n' "File name or path error: $2"; exit 1; fi
printf '%s SILAB %s\n' "$(date '+%F %T')" "$*" >> programmers.log
printf '%s\n' "Download to $1 complete: $2"
exit 0
