DMINI test project: DI1..4 -> DO1..4, DO5 = DI1 & DI3, DO6 = DI2 & DI4, AO1/AO2 from the DIs, Modbus RTU master on RS485 (unit 1, register 10)
