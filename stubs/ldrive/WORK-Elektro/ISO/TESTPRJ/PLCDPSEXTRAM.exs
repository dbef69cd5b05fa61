Test project image for the PLC stand-in (FormD1_PLCDPSEXTRAM, FormD1_uSTM_FM100)
