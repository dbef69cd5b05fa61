#!/usr/bin/env bash
# Operator's aid for the RTC steps (not a stand-in): the board's real-time clock runs on its battery while the station
# cuts its power. The station sets the clock through the fixture stand-in's Modbus (its log shows the writes) and reads
# it back later; from the station's write of the last register of the date on, this keeps the board's minutes and
# seconds (BCD, minutes << 8 | seconds) running in fixture.txt. Run it in the working folder while the station runs
# (stop it with Ctrl+C):
#   rtc.sh "<port> <unit> <minutes:seconds register> <last register of the date>"     e.g. rtc.sh "COM3 1 49 52"
read -r port unit treg last <<< "$1"
set=""
start=""
bcd() { echo $(( ($1 / 10) << 4 | $1 % 10 )); }
tail -n0 -F fixture.log | while true; do
  if read -t 1 -r -a line && (( ${#line[@]} >= 3 )) && [ "${line[-3]} ${line[-2]}" = "$port $unit" ]; then
    case ${line[-1]} in
      "$treg"=0x*) set=$(( ${line[-1]#*=} )); start="" ;;
      "$last"=0x*) [ -n "$set" ] && start=$(date +%s) ;;
    esac
  fi
  [ -n "$start" ] || continue
  m=$(( set >> 12 & 15 )); m=$(( m * 10 + (set >> 8 & 15) ))
  s=$(( set >> 4 & 15 )); s=$(( m * 60 + s * 10 + (set & 15) + $(date +%s) - start ))
  value=$(( $(bcd $(( s / 60 % 60 ))) << 8 | $(bcd $(( s % 60 ))) ))
  { grep -v "^$port $unit $treg=" fixture.txt; echo "$port $unit $treg=$value"; } > fixture.new && mv fixture.new fixture.txt
done
