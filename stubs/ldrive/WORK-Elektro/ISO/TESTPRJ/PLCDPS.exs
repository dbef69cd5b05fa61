Test project image for the PLC stand-in (FormD1_PLCDPS)
