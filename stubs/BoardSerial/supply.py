"""
What feeds the board under test, for the serial stand-ins that follow its power (uboot.py, uca.py): channels of
the RIGOL DP832A ("CH1", "CH2" ...), asked over SCPI at 127.0.0.1:5555 (on while one gives more than 1 V), and
the Diametral AC source ("ac250"), whose stand-in shows its output in diametralac250.txt in the working folder.
They are asked four times a second at the most (the stations switch the supply for seconds).
"""
import os, socket, time


class Supply:
    def __init__(self, sources, address='127.0.0.1:5555'):
        self.sources, self.address, self.file, self.asked, self.fed = sources.split(), address, None, 0.0, False

    def on(self):
        """True while any of the sources feeds the board."""
        if time.monotonic() >= self.asked + 0.25:
            self.fed = any(self.ac250() if s.lower() == 'ac250' else self.dp832a(s) for s in self.sources)
            self.asked = time.monotonic()
        return self.fed

    def dp832a(self, channel):
        try:
            if self.file is None:
                host, port = self.address.rsplit(':', 1)
                self.file = socket.create_connection((host, int(port)), timeout=2).makefile('rw')
            self.file.write(':MEAS:VOLT? %s\n' % channel)
            self.file.flush()
            return float(self.file.readline()) > 1.0
        except (OSError, ValueError):
            self.file = None
            return False

    @staticmethod
    def ac250():
        if not os.path.exists('diametralac250.txt'):
            return False
        state = dict(l.strip().split(';', 1) for l in open('diametralac250.txt') if ';' in l)
        return state.get('output') == 'on' and float(state.get('voltage', '0')) > 0
