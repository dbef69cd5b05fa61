#!/bin/sh
# Stand-in for Beck's CHIPTOOL, which sets up an IPC@CHIP module over the network: setip <mac> <ip>,
# setmac "<console>" <mac tail> <mac1> <mac2> "<interface>", program <mac> "<RTOS file>". No
# network: it checks the RTOS file, appends what it was asked to do to programmers.log in the
# working folder, prints what the tool reports ("Success", "completed") and exits 0, or 1 on a
# file error or an unknown command.
case $1 in
  setip) printf '%s\n' "Success: $2 set to $3" ;;
  setmac) printf '%s\n' "Success: MAC $4, $5 written" ;;
  program)
    if [ ! -f "$3" ]; then printf '%s\n' "Error: cannot open $3"; exit 1; fi
    printf '%s\n' "Update of $2 with $3 completed" ;;
  *) printf '%s\n' "Unknown command $1"; exit 1 ;;
esac
printf '%s CHIPTOOL %s\n' "$(date '+%F %T')" "$*" >> programmers.log
exit 0
