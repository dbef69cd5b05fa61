REM HGP115 test set: NVRAM, LED, button, RS485 and ETH2 tests
