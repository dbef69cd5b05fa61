#!/usr/bin/env bash
# Stand-in for the company's SMTP server: Debian's python3-aiosmtpd listens on 127.0.0.1:2525 (settings MailHost,
# MailPort; another port as the argument) and keeps each received message as a file in $RUN/mail/new/.
set -euo pipefail
port=${1:-2525}
/usr/bin/python3 -m aiosmtpd -n -l "127.0.0.1:$port" -c aiosmtpd.handlers.Mailbox "$RUN/mail" >"$RUN/mail.log" 2>&1 &
echo $! >> "$RUN/standins.pids"
for _ in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && exit 0; sleep 0.1; done
echo "SMTP stand-in did not start, see $RUN/mail.log" >&2; exit 1
