#!/bin/sh
# Stand-in for NXP's uuu (Universal Update Utility), which sends a boot image over USB to an i.MX board waiting in
# serial download mode and starts it there: "uuu <image>". No USB: it checks the image, appends what it sent to
# programmers.log in the working folder (the board's console stand-in, BoardSerial/uboot.py, starts it once the
# board is powered in download mode) and exits 0, or 1 when the image can't be opened.
file=$1
# An unquoted Windows path comes under Mono without its backslashes: the image is then the name in the working
# folder that reads so without them.
if [ ! -f "$file" ]; then
  for n in *\\*; do [ "$(printf '%s' "$n" | tr -d '\\')" = "$1" ] && file=$n; done
fi
if [ ! -f "$file" ]; then printf '%s\n' "Fail to open $1"; exit 1; fi
printf '%s UUU %s\n' "$(date '+%F %T')" "$file" >> programmers.log
printf '%s\n' "SDP: boot -f $file" "Success 1    Failure 0"
exit 0
