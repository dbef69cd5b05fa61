"""
Stands in for the CSC board's service console on its serial line, which the fixture connects to the PC's COM2
(9600 8N1; FormA4_CSC, FormA4_CSC_new). A command is one line; the board answers each with one line
"e=<error>;v=<value, 4 hex digits>" (e=00: done):
  o=<hex> / p=<hex>   sets the offset of temperature sensor 0 / 1 (tenths of a degree, 16-bit two's complement)
  t=<n>               sensor n's reading plus its offset (tenths of a degree)
  s=1 / c=1           the state of the sensor inputs: short circuits / connection (e: 00 good, fe shorted,
                      fd not connected, ff unknown)
  M=1                 shows the display test (all segments, 65 C)
  b=1                 the buttons held pressed (v: bit 0x10 TL6, 0x08 TL2)
State (boardserial.txt): csc.t0;<tenths>, csc.t1;<tenths>   what the sensors read before calibration;
csc.o0, csc.o1 the offsets the board keeps (it stores them itself); csc.short;<e>, csc.connect;<e>;
csc.inputs;<port> <unit> <register>   the fixture register whose bits drive the plungers on the buttons (its
writes come from fixture.log), csc.TL6;<bit>, csc.TL2;<bit>   the plunger bit of each button;
csc.buttons;<hex>   buttons the operator holds; csc.silent;1   the board does not answer (a dead board).
"""
import time

from uca import Watch, fixture_writes

BUTTONS = {'TL6': 0x10, 'TL2': 0x08}


def pressed(board, fixture):
    held = int(board.get('csc.buttons', '0000'), 16)
    drive = fixture.get(board.get('csc.inputs'), 0)
    for name, bit in BUTTONS.items():
        if drive & int(board.get('csc.' + name, '0'), 0):
            held |= bit
    return held


def answer(board, command, fixture):
    key, _, value = command.partition('=')
    if key in ('o', 'p'):
        board.set('csc.o%d' % (key == 'p'), value[:4])
        return '00', int(value[:4], 16)
    if key == 't':
        n = int(value or '0')
        offset = int(board.get('csc.o%d' % n, '0000'), 16)
        offset -= 0x10000 if offset & 0x8000 else 0
        return '00', int(board.get('csc.t%d' % n, '650')) + offset
    if key == 's':
        return board.get('csc.short', '00'), 0
    if key == 'c':
        return board.get('csc.connect', '00'), 0
    if key == 'M':
        board.log('display test: all segments, 65 C')
        return '00', 0
    if key == 'b':
        return '00', pressed(board, fixture)
    return 'ff', 0


def serve(link, board):
    fixturelog, fixture = Watch('fixture.log'), {}
    while True:
        command = link.readline().decode('latin-1').strip()
        if not command or board.get('csc.silent') == '1':
            continue
        fixture_writes(fixturelog, fixture)
        error, value = answer(board, command, fixture)
        # the answer leaves the board after the command has come in at 9600 Bd and been handled
        time.sleep(0.03)
        link.write('e=%s;v=%04X\r\n' % (error, value & 0xFFFF))
        board.log('%s: %s -> e=%s;v=%04X' % (link.name, command, error, value & 0xFFFF))
