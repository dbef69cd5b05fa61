#!/bin/sh
# Stand-in for the Silicon Labs flash utility's command line, which downloads a hex file into a
# C8051/EFM8 through a USB debug adapter: DownloadUSB -R "<file>" <adapter serial> 0 0. No
# hardware: it checks the file, appends what it was asked to program to programmers.log in the
# working folder, and exits 0 (no errors) or 1 (file name or path error).
if [ ! -f "$3" ]; then printf '%s\n' "File name or path error: $3"; exit 1; fi
printf '%s SILAB %s\n' "$(date '+%F %T')" "$*" >> programmers.log
printf '%s\n' "Download to $4 complete: $3"
exit 0
