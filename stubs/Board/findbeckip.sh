#!/bin/sh
# Stands in for the tool that finds the Beck board on the network and leaves its IP address on the
# clipboard: it reports the address of the board stand-in (board/address in the working folder).
tr -d '\r\n' < board/address | xclip -selection clipboard
