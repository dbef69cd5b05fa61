"""
Stands in for the RS-485 bus between a PLC DPS board running its test project and the fixture's test module,
as the station listens to it on the PC's COM1 (9600 8N1, FormD1_PLCDPSEXTRAM, FormD1_uSTM_FM100): about twice
a second the board asks unit 1 for five registers (01 03 00 00 00 05 CRC) and the module answers
(01 03 0A <status> 0000 4E20 4E20 4E20 CRC). The status word is what the module found of the board's
peripherals: 3 all answer, 2 AI/AO do not, 1 DI8 does not, 0 no digital input.
State (boardserial.txt):  plcbus;<status>   (3 when missing); plcbus;- : the bus is silent.
"""
import time

from parcom import crc16


def serve(link, board):
    while True:
        status = board.get('plcbus', '3')
        if status != '-':
            for frame in (bytes((1, 3, 0, 0, 0, 5)), bytes((1, 3, 10)) + int(status).to_bytes(2, 'big') + bytes.fromhex('00004E204E204E20')):
                link.write(frame + crc16(frame))
        time.sleep(0.5)
