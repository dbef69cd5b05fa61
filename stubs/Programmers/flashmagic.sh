#!/bin/sh
# Stand-in for Flash Magic's command line, which writes a hex file into an NXP LPC through its serial
# ISP: COM(<port>, <baud>) DEVICE(<device>, <osc>, <x>) HEXFILE("<file>", ...). No hardware: it
# checks the file, appends what it was asked to program to programmers.log in the working folder,
# and exits 0 (programmed) or 1 (file error).
file=
for a; do case $a in HEXFILE\(*) f=${a#HEXFILE(}; file=${f%,} ;; esac; done
if [ ! -f "$file" ]; then printf '%s\n' "Unable to open hex file $file"; exit 1; fi
printf '%s FlashMagic %s\n' "$(date '+%F %T')" "$*" >> programmers.log
printf '%s\n' "Finished: $file"
exit 0
