"""
Stands in for the test firmware of the STM32 radio boards (R*, W*, F2/F3_IO316A) on their UART (STLinkport),
the "UCA" text protocol of the stations' Write_UCA/Read_UCA helpers: a command line ends with LF (CR ignored);
the board echoes it (unless "E 0") and answers "<letter> <value>" with CR LF. What the board keeps and reads
is in boardserial.txt (keys uca.*), so the operator or a test changes the board while it runs:
  uca.echo            1/0 echo of each command line (E 1 / E 0)
  uca.firmware        what ST-LINK last flashed: "bootloader" (mass erase, -ME) prints RUN, else the application
                      prints READY; each programming line in programmers.log restarts the board
  uca.rf              off / carrier (N1) / modulated (X1) / receive (F1)
  uca.rf.cal0, uca.rf.calstep   carrier frequency at calibration 0 (Hz) and how far it falls per step (Hz)
  uca.rf.level, uca.rf.width, uca.rf.modwidth   carrier level (dBm), occupied bandwidth plain / modulated (Hz)
  uca.rf.trim         the calibration the radio runs with (O<cal>); uca.calibration  the one stored (C<cal>)
  uca.address         RF address / serial number stored (S<n>)
  uca.silent          letters of the commands whose setting this firmware takes with the echo alone (e.g. C)
  uca.A               layout of the measured values (A), a Python format of the keys below without "uca."
  uca.voltage, uca.temperature, uca.humidity, uca.co2   what the board measures
  uca.dali            what the DALI bus test (D) finds: OK / ERROR
  uca.inputs          fixture register that drives the board's inputs, "<port> <unit> <register>" as fixture.txt
  uca.V, uca.J        per place of the V / J answer, the bit of that register wired to it (0: not wired)
  uca.outputs         fixture register that senses the board's outputs (D<n>: output n on, D0: all off)
  uca.lcd             1 while all LCD segments are lit (L 1 / L 0)
  uca.knob            operator's actions on the knob, "press right left ...": sent as ^ + - and then cleared
  uca.keys            operator's presses of the board's own keys, "1 3 ...": each sent as V with that place 1
                      (as many places as uca.V has), then cleared
  uca.mode            normal / lowpower (P1); uca.current, uca.current.lowpower  supply current (A) in each
  uca.load, uca.load.lowpower   the same as the board's load on a DP832A channel, "CH1=<ohm>" (for dp832a.txt)
  uca.power           what feeds the board (supply.py: "CH1 CH2", "ac250"): each switch-on restarts it
  uca.onewire         what the OneWire test (J) finds when no places are wired (uca.J empty): OK / ERROR
The board's surroundings follow it: its carrier goes to sadev.txt (spectrum analyser), its supply current to
34410a.txt (multimeter) and dp832a.txt, its outputs to fixture.txt; the fixture's writes to its inputs come from
fixture.log (an output wired back to an input: uca.inputs the same register as uca.outputs).
"""
import os, re

from supply import Supply

VALUES = ('voltage', 'temperature', 'humidity', 'co2')
KNOB = {'press': '^', 'right': '+', 'left': '-'}


def get(board, key):
    return board.get(key, '1' if key == 'uca.echo' else '')


def number(text):
    return int(text, 0) if text.strip() else 0


def rewrite(path, keep, lines):
    """Replaces the lines of a state file that keep() refuses with the given lines."""
    old = open(path).read().splitlines() if os.path.exists(path) else []
    open(path, 'w').write('\n'.join([l for l in old if keep(l)] + lines) + '\n')


def radio(board):
    """What the board sends, for the spectrum analyser."""
    rf = get(board, 'uca.rf')
    lines = []
    if rf in ('carrier', 'modulated'):
        trim = board.get('uca.rf.trim', get(board, 'uca.calibration'))
        freq = number(get(board, 'uca.rf.cal0')) - number(trim) * number(get(board, 'uca.rf.calstep'))
        width = get(board, 'uca.rf.modwidth' if rf == 'modulated' else 'uca.rf.width')
        lines.append('carrier;%d;%s;%s' % (freq, get(board, 'uca.rf.level'), width))
    rewrite('sadev.txt', lambda l: not l.lower().startswith('carrier;'), lines)


def supply(board):
    """The supply current the multimeter measures in the board's mode."""
    key = 'uca.current.lowpower' if board.get('uca.mode') == 'lowpower' else 'uca.current'
    rewrite('34410a.txt', lambda l: not l.upper().startswith('CURR:DC;'), ['CURR:DC;' + get(board, key)])
    load = get(board, key.replace('current', 'load')).split('=')
    if len(load) == 2:
        rewrite('dp832a.txt', lambda l: not l.upper().startswith(load[0].upper() + ';'), [';'.join(load)])


def boot(board, link):
    board.set('uca.mode', 'normal')
    board.set('uca.rf', 'off')
    board.set('uca.rf.trim', get(board, 'uca.calibration'))
    radio(board)
    supply(board)
    link.write({'bootloader': 'RUN\r\n', 'application': 'READY\r\n'}.get(board.get('uca.firmware'), ''))


def inputs(board, fixture, answer):
    """The answer's places: 1 where the fixture bit wired to it is on."""
    port = get(board, 'uca.inputs')
    drive = fixture.get(port, 0)
    return [1 if m and drive & m else 0 for m in (number(x) for x in get(board, 'uca.' + answer).split(',') if x)]


class Watch:
    """New lines of a growing file (programmers.log, fixture.log)."""
    def __init__(self, path):
        self.path, self.pos = path, os.path.getsize(path) if os.path.exists(path) else 0

    def lines(self):
        size = os.path.getsize(self.path) if os.path.exists(self.path) else self.pos
        if size == self.pos:
            return []
        if size < self.pos:
            self.pos = 0
        with open(self.path, errors='replace') as f:
            f.seek(self.pos)
            text = f.read()
        end = text.rfind('\n') + 1
        self.pos += len(text[:end].encode('utf-8', 'replace'))
        return text[:end].splitlines()


def writes(log):
    """The fixture's register writes that its log shows (a Watch of fixture.log), in order:
    ("<port> <unit> <register>", value)."""
    for l in log.lines():
        w = re.search(r'(\S+ \d+ \d+)=0x([0-9A-Fa-f]+)\s*$', l)
        if w:
            yield w.group(1), int(w.group(2), 16)


def fixture_writes(log, fixture):
    """Takes the fixture's register writes into fixture ("<port> <unit> <register>": value)."""
    fixture.update(writes(log))


def command(board, line, fixture):
    """The board's answer to one command line (without its echo)."""
    m = re.match(r'[^A-Z]*([A-Z])\s*(.*)$', line)  # what is left of a line before it (R13's '}') is dropped
    if not m:
        return ''
    c, arg = m.group(1), m.group(2).strip()
    if c in 'NXF' and arg in ('0', '1'):
        mode = {'N': 'carrier', 'X': 'modulated', 'F': 'receive'}[c]
        if arg == '1':
            board.set('uca.rf', mode)
        elif get(board, 'uca.rf') == mode:
            board.set('uca.rf', 'off')
        radio(board)
        return '%s %s' % (c, arg)
    if c == 'O' and arg:
        board.set('uca.rf.trim', arg)
        radio(board)
        return 'O ' + arg
    if c == 'C':
        if arg:
            board.set('uca.calibration', arg)
            board.set('uca.rf.trim', arg)
        return 'C ' + get(board, 'uca.calibration')
    if c == 'S':
        if arg:
            board.set('uca.address', arg)
        return 'S ' + get(board, 'uca.address')
    if c == 'E' and arg in ('0', '1'):
        board.set('uca.echo', arg)
        return 'E ' + arg
    if c == 'A':
        return get(board, 'uca.A').format(**dict((k, get(board, 'uca.' + k)) for k in VALUES))
    if c == 'D' and not arg:
        return 'D ' + get(board, 'uca.dali')
    if c == 'D':
        n = number(arg)
        port = get(board, 'uca.outputs')
        if port:
            rewrite('fixture.txt', lambda l: not l.startswith(port + '='),
                    ['%s=%d   # board outputs (BoardSerial uca)' % (port, 1 << n - 1 if n else 0)])
            fixture[port] = 1 << n - 1 if n else 0
        return 'D %d' % n
    if c == 'V':
        return 'V ' + ''.join(str(b) for b in inputs(board, fixture, 'V'))
    if c == 'J' and not get(board, 'uca.J'):
        return 'J ' + get(board, 'uca.onewire')
    if c == 'J':
        return 'J ' + ''.join('%2d' % b for b in inputs(board, fixture, 'J'))
    if c == 'L' and arg in ('0', '1'):
        board.set('uca.lcd', arg)
        return 'L ' + arg
    if c == 'P' and arg == '1':
        board.set('uca.mode', 'lowpower')
        supply(board)
        return ''
    if c == 'B' and arg == '1':
        return None
    return ''


def serve(link, board):
    programmer, fixturelog = Watch('programmers.log'), Watch('fixture.log')
    fixture = {}
    keys = ''
    power, powered = Supply(''), False
    while True:
        if power.sources != get(board, 'uca.power').split():
            power = Supply(get(board, 'uca.power'))
        fed = power.on()
        if fed and not powered:
            boot(board, link)
        powered = fed
        line = link.readline(timeout=0.1)
        if line is not None:
            text = line.decode('latin-1').strip()
            if get(board, 'uca.echo') == '1':
                link.write(text + '\r\n')
            answer = command(board, text, fixture)
            board.log('COM uca: %r -> %r' % (text, answer))
            if answer is None:
                boot(board, link)
            elif answer and not (answer[0] in get(board, 'uca.silent') and len(text) > 1):
                link.write(answer + '\r\n')
        for l in programmer.lines():
            if 'ST-LINK' in l:
                board.set('uca.firmware', 'bootloader' if ' -ME ' in l + ' ' else 'application')
                boot(board, link)
        fixture_writes(fixturelog, fixture)
        now = ''.join(str(b) for b in inputs(board, fixture, 'V'))
        if now != keys and get(board, 'uca.V'):
            if keys:
                link.write('V ' + now + '\r\n')
            keys = now
        knob = board.get('uca.knob')
        if knob:
            board.set('uca.knob', '')
            link.write(''.join(KNOB.get(a, '') for a in knob.split()))
        pressed = board.get('uca.keys')
        if pressed:
            board.set('uca.keys', '')
            places = len(get(board, 'uca.V').split(','))
            for k in pressed.split():
                link.write('V ' + ''.join('1' if i == number(k) - 1 else '0' for i in range(places)) + '\r\n')
