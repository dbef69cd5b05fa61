REM iPLC clean project
