REM iPLC final set: application runtime
