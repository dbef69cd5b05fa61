#!/usr/bin/env bash
# Starts the board's serial stand-in (stubs/BoardSerial/boardserial.py): a socat pty link in $RUN for
# each port its state file $RUN/boardserial.txt names (copied from stubs/BoardSerial when missing).
set -euo pipefail
cd "$RUN"
[ -f boardserial.txt ] || cp "$STUBS/BoardSerial/boardserial.txt" boardserial.txt
for p in $(sed -n 's/^port;\([^;]*\);.*/\1/p' boardserial.txt | sort -u); do
  rm -f "$p" "$p.dev"
  socat pty,raw,echo=0,link="$RUN/$p" pty,raw,echo=0,link="$RUN/$p.dev" </dev/null >/dev/null 2>&1 &
  echo $! >> standins.pids
  until [ -e "$p.dev" ]; do sleep 0.1; done
done
/usr/bin/python3 "$STUBS/BoardSerial/boardserial.py" boardserial.txt > boardserial.log 2>&1 &
echo $! >> standins.pids
until grep -q ready boardserial.log; do kill -0 $! 2>/dev/null || { cat boardserial.log; exit 1; }; sleep 0.2; done
