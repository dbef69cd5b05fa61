#!/bin/sh
# Stand-in for the NEC MINICUBE2 programming script, which writes a hex file into a 78K processor
# with its device parameter file: "<device .prm>" "<file>". No hardware: it checks the file, appends
# what it was asked to program to programmers.log in the working folder, and exits as the script
# does: 1 programmed, 2 file (programming software) not found.
if [ ! -f "$2" ]; then printf '%s\n' "File not found: $2"; exit 2; fi
printf '%s NEC %s\n' "$(date '+%F %T')" "$*" >> programmers.log
printf '%s\n' "$1: programmed $2"
exit 1
