#!/bin/sh
# Stands in for LPCXpresso's bin/Scripts/bootLPCXpresso.cmd, which boots the LPC-Link debug probe with its
# firmware for the given interface (hid or winusb) so that LPCXpresso can program through it. The stations
# start it with "cmd /c START bootlpcxpresso hid". No probe here: it keeps the probe's boot state in
# LPC-Link.txt in its working folder.
case "$1" in
  hid|winusb) echo "$1" > LPC-Link.txt; echo "LPC-Link booted ($1)" ;;
  *) echo "usage: bootLPCXpresso hid|winusb"; exit 1 ;;
esac
