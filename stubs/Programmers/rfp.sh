#!/bin/sh
# Stand-in for the Renesas Flash Programmer's console, which writes a file into a Renesas
# processor through the E1 emulator with a .rpj project: "<project>" /silent /file "<file>". No
# hardware: it checks both files, appends what it was asked to program to programmers.log in the
# working folder, prints the programmer's log ending in "Autoprocedure(E.P) PASS" and exits 0, or
# exits 1 on a file error.
prj=$1; file=
for a; do [ "$prev" = /file ] && file=$a; prev=$a; done
if [ ! -f "$prj" ] || [ ! -f "$file" ]; then printf '%s\n' "Error: cannot open $prj / $file"; echo "Autoprocedure(E.P) FAILED"; exit 1; fi
printf '%s RFP %s\n' "$(date '+%F %T')" "$*" >> programmers.log
printf '%s\n' "Loading project $prj"
printf '%s\n' "Erasing, programming $file"
echo "Autoprocedure(E.P) PASS"
exit 0
