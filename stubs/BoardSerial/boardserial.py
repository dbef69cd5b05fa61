#!/usr/bin/python3
"""
Stands in for the board under test on its serial lines (debug UART, console, RS-232/RS-485 ports).
The program opens a port by name (COMx, a pty link in its working folder); this stand-in serves the
far end COMx.dev. Which behaviour serves a port, and everything the board keeps (serial number, what
its inputs read, ...), is in the state file boardserial.txt in the working folder:
  port;COMx;<handler>   the module <handler>.py beside this file serves COMx (its serve(link, board))
  <key>;<value>         state the handlers read and write (board.get / board.set); edit it while it runs
Of two lines for one key (or port) the last wins, as in fixture.txt: appending a line is enough.
Usage: boardserial.py STATEFILE   (from the program's working folder)
"""
import importlib, os, select, sys, termios, threading, time, tty

sys.path.insert(0, os.path.dirname(os.path.abspath(__file__)))
lock = threading.Lock()


class Board:
    """The board's state, kept in the state file so that the operator (or a test) can change it."""
    def __init__(self, path):
        self.path, self.seen, self.rows = path, None, []

    def lines(self):
        """The file's rows, read again when its time, size or inode has changed, or it changed within the last
        second (a second change as quick may keep its time and size)."""
        with lock:
            s = os.stat(self.path)
            if self.seen != (s.st_mtime_ns, s.st_size, s.st_ino) or time.time() < s.st_mtime + 1:
                with open(self.path) as f:
                    self.rows = [l.rstrip('\r\n').split(';') for l in f if l.strip() and not l.startswith('#')]
                self.seen = (s.st_mtime_ns, s.st_size, s.st_ino)
            return self.rows

    def get(self, key, default=''):
        return next((l[1] for l in reversed(self.lines()) if l[0] == key and len(l) > 1), default)  # the last line wins

    def set(self, key, value):
        with lock:
            rows = open(self.path).read().splitlines()
            rows = [r for r in rows if r.split(';')[0] != key] + ['%s;%s' % (key, value)]
            open(self.path, 'w').write('\n'.join(rows) + '\n')

    def log(self, text):
        sys.stdout.write('%s %s\n' % (time.strftime('%H:%M:%S'), text))  # one write: threads log side by side
        sys.stdout.flush()


class Closed(Exception):
    """The far end of a link is gone (its socat has ended): the handler serving it stops."""


class Link:
    """The board's end of one serial link."""
    def __init__(self, name):
        self.name = name
        self.fd = os.open(name + '.dev', os.O_RDWR | os.O_NOCTTY)
        tty.setraw(self.fd)
        self.buffer = b''

    def read(self, timeout=None):
        """Whatever arrives within timeout seconds (None: wait for something)."""
        if self.buffer:
            data, self.buffer = self.buffer, b''
            return data
        if select.select([self.fd], [], [], timeout)[0]:
            return self.take()
        return b''

    def take(self):
        """What the link holds now: it is readable, so nothing at all means its far end is gone."""
        try:
            data = os.read(self.fd, 4096)
        except OSError:
            data = b''
        if not data:
            raise Closed(self.name)
        return data

    def readline(self, timeout=None, end=b'\n'):
        """One line without its end, or None when nothing complete came within timeout."""
        limit = None if timeout is None else time.time() + timeout
        while end not in self.buffer:
            rest = None if limit is None else limit - time.time()
            if rest is not None and rest <= 0:
                return None
            if not select.select([self.fd], [], [], rest)[0]:
                return None
            self.buffer += self.take()
        line, self.buffer = self.buffer.split(end, 1)
        return line.rstrip(b'\r')

    def write(self, data):
        try:
            os.write(self.fd, data.encode('latin-1') if isinstance(data, str) else data)
        except OSError:
            raise Closed(self.name)


def run(handler, link, board):
    """Serves one link until its far end goes away."""
    try:
        handler.serve(link, board)
    except Closed:
        board.log('%s closed' % link.name)


def main():
    board = Board(os.path.abspath(sys.argv[1]))
    ports = {row[1]: row[2] for row in board.lines() if row[0] == 'port' and len(row) > 2}  # the last line wins
    for name, module in ports.items():
        threading.Thread(target=run, args=(importlib.import_module(module), Link(name), board), daemon=True).start()
        board.log('%s served by %s' % (name, module))
    print('ready', flush=True)
    threading.Event().wait()


if __name__ == '__main__':
    main()
