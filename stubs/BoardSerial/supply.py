"""
What feeds the board under test, for the serial stand-ins that follow its power (uboot.py, uca.py): channels of
the RIGOL DP832A ("CH1", "CH2" ...), asked over SCPI at 127.0.0.1:5555 (on while one gives more than 1 V), and
the Diametral AC source ("ac250"), whose stand-in shows its output in diametralac250.txt in the working folder.
They are asked four times a second at the most; a DP832A channel switched off and on again between two asks (a
station's quick power cycle) is told by how often the stand-in counts it switched on, and the board is then off once.
"""
import os, socket, time


class Supply:
    def __init__(self, sources, address='127.0.0.1:5555'):
        self.sources, self.address, self.file, self.asked, self.fed = sources.split(), address, None, 0.0, False
        self.switched = None

    def on(self):
        """True while any of the sources feeds the board; False once after a switch-on that came between two asks."""
        if time.monotonic() >= self.asked + 0.25:
            fed = any(self.ac250() if s.lower() == 'ac250' else self.dp832a(s) for s in self.sources)
            switched = [self.ask(':OUTP:SWIT?', s) for s in self.sources if s.lower() != 'ac250']
            self.fed = fed and (switched == self.switched or not self.fed)
            self.switched, self.asked = switched, time.monotonic()
        return self.fed

    def dp832a(self, channel):
        """Whether the channel gives more than 1 V."""
        try:
            return float(self.ask(':MEAS:VOLT?', channel)) > 1.0
        except ValueError:
            self.file = None
            return False

    def ask(self, query, channel):
        """The DP832A's answer to a query about the channel; '' when it can't be asked (asked anew next time)."""
        try:
            if self.file is None:
                host, port = self.address.rsplit(':', 1)
                self.file = socket.create_connection((host, int(port)), timeout=2).makefile('rw')
            self.file.write('%s %s\n' % (query, channel))
            self.file.flush()
            return self.file.readline().strip()
        except OSError:
            self.file = None
            return ''

    @staticmethod
    def ac250():
        if not os.path.exists('diametralac250.txt'):
            return False
        state = dict(l.strip().split(';', 1) for l in open('diametralac250.txt') if ';' in l)
        return state.get('output') == 'on' and float(state.get('voltage', '0')) > 0
