#!/usr/bin/env bash
# The SSCP stand-in (stubs/Libraries/Sscp) runs inside the program and starts no process; this only puts its
# state file $RUN/sscpplc.txt in place (copied from stubs/Sscp/sscpplc.txt when missing).
set -euo pipefail
cd "$RUN"
[ -f sscpplc.txt ] || cp "$STUBS/Sscp/sscpplc.txt" sscpplc.txt
