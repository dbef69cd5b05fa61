"""
Stands in for the firmware of the UT090 temperature/humidity/CO2 transmitter (FormR5_UT090) on its service console
(STLinkport): in boardserial.txt "port;COM10;ut090" in place of the uca line. The board is powered and wired through
the fixture's master module (unit 1 on MasterCOM): register 9 bit 0 switches its supply, registers 13 and 14 measure
its 0-10 V outputs in mV. It echoes each command line and answers with CR LF:
  s 12345 -> SERVICE ON, s -> service off; in service: t <C> / o <ppm> drive the temperature / CO2 output as for
  that value (t / o alone: back to the measured one), b, c, f, g read ("B 1.000") and b <x> ... set the constants;
  A -> the measured values. An output gives 0.2 V/C * b * (T - c) and 0.005 V/ppm * f * (CO2 - g).
What it keeps and measures is in boardserial.txt (keys ut090.*), so the operator or a test changes the board:
  ut090.boot          what the firmware prints when it starts (its sensors found), e.g. CO2 FOUND
  ut090.load          the board's load on the supply while powered (ohm), written to dp832a.txt CH1
  ut090.b, ut090.c, ut090.f, ut090.g   its calibration constants
  ut090.temperature, ut090.humidity, ut090.co2   what it measures
"""
import re
from uca import Watch, rewrite, writes

FIXTURE = 'COM3 1 '


def value(board, key):
    return float(board.get('ut090.' + key, '0') or 0)


def atof(text):
    """The firmware's number parser: the leading number of the text, else 0."""
    m = re.match(r'\s*[-+]?(\d+\.?\d*|\.\d+)', text)
    return float(m.group(0)) if m else 0.0


def outputs(board, forced):
    """The two analogue outputs as the fixture measures them."""
    t = forced.get('t', value(board, 'temperature'))
    p = forced.get('o', value(board, 'co2'))
    mv = (0.2 * value(board, 'b') * (t - value(board, 'c')), 0.005 * value(board, 'f') * (p - value(board, 'g')))
    rewrite('fixture.txt', lambda l: not (l.startswith(FIXTURE + '13=') or l.startswith(FIXTURE + '14=')),
            ['%s%d=%d   # board outputs (BoardSerial ut090)' % (FIXTURE, 13 + i, max(0, min(65535, round(v * 1000))))
             for i, v in enumerate(mv)])


def supply(board, on):
    load = board.get('ut090.load')
    rewrite('dp832a.txt', lambda l: not l.upper().startswith('CH1;'), ['CH1;' + load] if on and load else [])


def command(board, line, state):
    m = re.match(r'([a-zA-Z])\s*(.*)$', line)
    if not m:
        return ''
    c, arg = m.group(1), m.group(2).strip()
    if c == 's':
        state['service'] = arg == '12345'
        if not state['service']:
            state['forced'].clear()
            outputs(board, state['forced'])
        return 'SERVICE ON' if state['service'] else 'SERVICE OFF'
    if c == 'A':
        return 'T: %5.2f RH%%: %5.2f CO2: %dppm' % (value(board, 'temperature'), value(board, 'humidity'), value(board, 'co2'))
    if not state['service']:
        return 'ERROR'
    if c in 'to':
        if arg:
            state['forced'][c] = atof(arg)
        else:
            state['forced'].pop(c, None)
        outputs(board, state['forced'])
        return '%s %s' % (c.upper(), arg)
    if c in 'bcfg':
        if arg:
            board.set('ut090.' + c, '%.3f' % atof(arg))
            outputs(board, state['forced'])
        return '%s %.3f' % (c.upper(), value(board, c))
    return 'ERROR'


def serve(link, board):
    fixturelog = Watch('fixture.log')
    state = {'service': False, 'forced': {}, 'power': False}
    supply(board, False)
    while True:
        line = link.readline(timeout=0.1)
        if line is not None and state['power']:
            text = line.decode('latin-1').strip()
            answer = command(board, text, state)
            board.log('COM ut090: %r -> %r' % (text, answer))
            link.write(text + '\r\n' + answer + '\r\n')
        for register, written in writes(fixturelog):
            if register == FIXTURE + '9' and (written & 1) != state['power']:
                state.update(power=not state['power'], service=False, forced={})
                supply(board, state['power'])
                outputs(board, state['forced'])
                if state['power']:
                    link.write(board.get('ut090.boot') + '\r\n')
