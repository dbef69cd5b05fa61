#!/usr/bin/env bash
# Puts in place the Windows folders the stations run cmd.exe and its commands in (stubs/WindowsTools stands in
# for cmd.exe and those commands; start.sh puts it on the PATH): C:/Pracovni/AT/Scriptfiles/CloudBowTool/ with
# the tool's settings file, C:/Pracovni/AT/Tempfiles/zamykani_JTAGu_iMX_RT/ with the flashloader image that
# sdphost loads, and LPCXpresso's C:/nxp/LPCXpresso_6.0.2_151/lpcxpresso/bin/Scripts/, under $RUN.
set -euo pipefail
cd "$RUN"
W="$STUBS/WindowsTools"
mkdir -p C:/Pracovni/AT/Scriptfiles/CloudBowTool C:/Pracovni/AT/Tempfiles/zamykani_JTAGu_iMX_RT C:/nxp/LPCXpresso_6.0.2_151/lpcxpresso/bin/Scripts
cp "$W/CloudBowTool.ini" C:/Pracovni/AT/Scriptfiles/CloudBowTool/
cp "$W/ivt_flashloader.bin" C:/Pracovni/AT/Tempfiles/zamykani_JTAGu_iMX_RT/
