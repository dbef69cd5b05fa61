REM iPLC test set: beeper, RS232/RS485 ports, LED, RTC
test_com 1 2 3 4
