#!/bin/sh
# Stand-in for the Lattice programmer's command line that FormP400 runs: "-infile" "<programming project>".
# No hardware: it checks the project file, appends what it was asked to program to programmers.log in the
# working folder, and exits as the station reads it: 1 programmed, 0 not programmed.
if [ "$1" != "-infile" ] || [ ! -f "$2" ]; then printf '%s\n' "Error: cannot open $2"; exit 0; fi
printf '%s LATTICE %s\n' "$(date '+%F %T')" "$*" >> programmers.log
printf '%s\n' "Programmed and verified: $2"
exit 1
