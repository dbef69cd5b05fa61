#!/bin/sh
# Stand-in for SEGGER J-Flash's command line, which flashes through a J-Link with a .jflash project:
# -openprj"<project>" -open"<file>",<address> -auto -exit. No hardware: it checks both files,
# appends what it was asked to program to programmers.log in the working folder, and exits 0
# (programmed) or 1 (file error, no target).
prj=; file=
for a; do
  case $a in
    -openprj*) prj=${a#-openprj} ;;
    -open*) f=${a#-open}; file=${f%,*} ;;
  esac
done
if [ ! -f "$prj" ] || [ ! -f "$file" ]; then printf '%s\n' "ERROR: could not open $prj / $file"; exit 1; fi
# The board in the fixture: "swd;dead" in the board stand-in's state (board/board.txt) is a board whose debug port
# does not answer.
if grep -qx 'swd;dead' board/board.txt 2>/dev/null; then printf '%s\n' "ERROR: Could not connect to target."; exit 1; fi
printf '%s J-Flash %s\n' "$(date '+%F %T')" "$*" >> programmers.log
printf '%s\n' "Target programmed and verified successfully: $file"
exit 0
