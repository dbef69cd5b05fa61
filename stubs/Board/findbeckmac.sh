#!/bin/sh
# Stands in for the tool that finds the Beck board on the network and leaves its MAC address on the
# clipboard: it reports the MAC the board stand-in keeps (board/board.txt in the working folder).
sed -n 's/^mac;//p' board/board.txt | tr -d '\r\n' | xclip -selection clipboard
