#!/bin/sh
# Stand-in for the ST-LINK Utility's command line (ST-LINK_CLI), which flashes an STM32 through an
# ST-LINK probe: "<options> -P "<file>" [address] [options]". No hardware: it checks the file given
# after -P, takes the time programming it would take, appends what it was asked to program to
# programmers.log in the working folder, and exits 0 (programmed) or 1 (file error, no target).
file=
for a; do [ "$prev" = -P ] && file=$a; prev=$a; done
# An unquoted Windows path comes under Mono without its backslashes ("L:\a\b.bin" as "L:ab.bin"): the file
# is then the name in the working folder that reads so without them.
if [ ! -f "$file" ]; then
  want=$file
  for n in *\\*; do
    s=$(printf '%s' "$n" | tr -d '\\')
    case $want in "$s") file=$n ;; "$s"/*) file=$n/${want#"$s"/} ;; esac
    [ -f "$file" ] && break
  done
fi
if [ ! -f "$file" ]; then printf '%s\n' "Error: unable to open file $file"; exit 1; fi
# The board in the fixture: "swd;dead" in the board stand-in's state (board/board.txt) is a board whose debug port
# does not answer.
if grep -qx 'swd;dead' board/board.txt 2>/dev/null; then printf '%s\n' "Error: No target connected"; exit 1; fi
# Programming takes the time the probe needs for the image: about 16 KB a second.
sleep "$(awk -v n="$(wc -c < "$file")" 'BEGIN { print n / 16384 }')"
printf '%s ST-LINK %s\n' "$(date '+%F %T')" "$*" >> programmers.log
printf '%s\n' "Flash memory programmed: $file"
exit 0
