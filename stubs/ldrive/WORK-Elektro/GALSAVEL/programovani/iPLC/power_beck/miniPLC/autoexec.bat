REM iPLC test set: NVRAM, inputs, RTC and RS485 tests
test_RTC 1
