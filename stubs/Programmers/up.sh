#!/usr/bin/env bash
# Puts the i.MX USB loader in place for FormR16_IMX_UBOOT and FormR19_SC145, which start
# "C:\Pracovni\AT\Scriptfiles\IMX\uuu.exe" with the image "C:\Pracovni\AT\Scriptfiles\IMX\qspi-u-boot.imx": Mono
# starts that program as /Pracovni/AT/Scriptfiles/IMX/uuu.exe (drive letter dropped, backslashes turned), which
# links to the stand-in uuu.sh; the image lies in the working folder under its Windows name.
set -euo pipefail
mkdir -p /Pracovni/AT/Scriptfiles/IMX
ln -sfn "$STUBS/Programmers/uuu.sh" /Pracovni/AT/Scriptfiles/IMX/uuu.exe
cp "$STUBS/Programmers/qspi-u-boot.imx" "$RUN/C:\\Pracovni\\AT\\Scriptfiles\\IMX\\qspi-u-boot.imx"
# FormC5_TORLALOR runs "C:\Pracovni\AT\Tempfiles\fentevo_num_write.exe" (its copy of the product's tool): Mono starts
# /Pracovni/AT/Tempfiles/fentevo_num_write.exe, which links to the stand-in on the L: drive.
mkdir -p /Pracovni/AT/Tempfiles
ln -sfn "$STUBS/ldrive/WORK-Elektro/ISO/VYROBKY/2000/PN2501/programming/vyroba/fentevo_num_write.exe" /Pracovni/AT/Tempfiles/fentevo_num_write.exe
