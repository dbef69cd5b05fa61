#!/bin/sh
# Stand-in for the ST-LINK Utility's command line (ST-LINK_CLI), which flashes an STM32 through an
# ST-LINK probe: "<options> -P "<file>" [address] [options]". No hardware: it checks the file given
# after -P, appends what it was asked to program to programmers.log in the working folder, and
# exits 0 (programmed) or 1 (file error).
file=
for a; do [ "$prev" = -P ] && file=$a; prev=$a; done
if [ ! -f "$file" ]; then printf '%s\n' "Error: unable to open file $file"; exit 1; fi
printf '%s ST-LINK %s\n' "$(date '+%F %T')" "$*" >> programmers.log
printf '%s\n' "Flash memory programmed: $file"
exit 0
