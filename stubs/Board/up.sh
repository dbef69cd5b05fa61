#!/usr/bin/env bash
# Starts the board stand-in (stubs/Board/board.py) with its state in $RUN/board, on the board's
# addresses from settings.txt (iPLCIP, BoardIP, BoardIP2, HGP115IP, HT10XIP), ports 21, 22, 23 and 80.
# board/address (iPLCIP) and the mac in board/board.txt are what the finder tools report.
# Needs Debian's python3-pyftpdlib, python3-paramiko and xclip; log $RUN/board.log.
set -euo pipefail
cd "$RUN"
mkdir -p board
[ -f board/board.txt ] || cp "$STUBS/Board/board.txt" board/board.txt
setting() { sed -n "s/^$1;//p" settings.txt | tr -d '\r' | head -n 1; }
setting iPLCIP > board/address
: > board.log
/usr/bin/python3 "$STUBS/Board/board.py" board $(for s in iPLCIP BoardIP BoardIP2 HGP115IP HT10XIP; do setting $s; done) >> board.log 2>&1 &
echo $! >> standins.pids
until grep -q ready board.log; do kill -0 $! 2>/dev/null || { cat board.log; exit 1; }; sleep 0.2; done
