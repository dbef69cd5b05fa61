#!/usr/bin/env bash
# Operator's aid for the power steps (not a stand-in): on the bench the fixture's relay connects the board under
# test to channel 1 of the DP832A, and the board's outputs add to its draw. This follows the fixture stand-in's log
# of the registers the station writes and keeps the board's load on channel 1 in dp832a.txt. Run it in the working
# folder while the station runs (stop it with Ctrl+C):
#   boardload.sh "<port> <unit> <register> <mask> <ohms>" ["<port> <unit> <register> <mask> <ohms>"]...
# The first rule is the relay: while none of its mask bits is set, channel 1 has no board; while set, the load is that
# of the last rule with a mask bit set. While the relay is off or channel 1 is switched off (the DP832A stand-in on
# 127.0.0.1:5555 is asked), the board's registers are forgotten: the next board comes fresh.
rules=("$@")
declare -A reg
read -r p u g relaymask _ <<< "${rules[0]}"
relay="$p $u $g"
exec 3<>/dev/tcp/127.0.0.1/5555
trap 'pkill -P $$; exit' INT TERM  # stopping the aid stops its pipeline too
tail -n0 -F fixture.log | while read -r -a line; do
  (( ${#line[@]} >= 3 )) || continue
  port=${line[-3]} unit=${line[-2]} written=${line[-1]}
  [[ "$written" == *=0x* ]] || continue
  reg["$port $unit ${written%%=*}"]=$(( ${written#*=} ))
  echo ":OUTP? CH1" >&3 && read -r ch1 <&3
  if (( !(${reg[$relay]:-0} & relaymask) )) || [ "$ch1" = OFF ]; then
    for k in "${!reg[@]}"; do [ "$k" = "$relay" ] || unset "reg[$k]"; done
  fi
  load=""
  for r in "${rules[@]}"; do
    read -r p u g mask ohms <<< "$r"
    (( ${reg["$p $u $g"]:-0} & mask )) && load=$ohms
  done
  { grep -v '^CH1;' dp832a.txt 2>/dev/null; [ -z "$load" ] || echo "CH1;$load"; } > dp832a.new && mv dp832a.new dp832a.txt
done &
wait
