#!/bin/sh
# Stand-in for the NEC universal programming script (MINICUBE2) that the older stations run themselves with
# "<programmer>" "<device>" "<hex file>". No hardware: it checks the hex file, appends what it was asked to
# program to programmers.log in the working folder, and exits as the stations read it: 1 programmed,
# 2 file (programming software) not found.
if [ ! -f "$3" ]; then printf '%s\n' "File not found: $3"; exit 2; fi
printf '%s NEC %s\n' "$(date '+%F %T')" "$*" >> programmers.log
printf '%s\n' "$1 $2: programmed $3"
exit 1
