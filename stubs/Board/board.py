#!/usr/bin/python3
"""
Stands in for the board under test on the network: the services of the Beck IPC@CHIP boards (iPLC,
MXPLC, HGP115: FTP drives A: and B:, a Telnet command shell) and of the i.MX SoftPLC boards (web server
with snconfig.cgi, SSH with SCP into /var/SoftPLCProjects). FTP and SSH rest on Debian's pyftpdlib and
paramiko; the shell and the web pages answer from the state this stand-in keeps in its folder:
  board.txt   accounts ("ftp|telnet|ssh;user;password", password * = any), mac, sn, rtc (seconds the
              board's RTC runs ahead of this machine), and what the test programs see: nvram1, nvram2,
              eth2, rs485 (ok or bad) and the input DI5 (0 or 1); edit it to press the button or break a part;
              ftp.nlst;drive for the i.MX runtime boards, whose FTP name lists carry the drive ("A:/name")
  ftp/        the drives A: and B: (SD card)      www/   the web pages      root/   the Linux file system (SCP)
Usage: board.py FOLDER ADDRESS...   (it serves each address on ports 21, 22, 23 and 80)
"""
import datetime, os, re, shlex, socket, socketserver, sys, threading, time
import http.server, urllib.parse
import paramiko
from pyftpdlib.authorizers import AuthenticationFailed, DummyAuthorizer
from pyftpdlib.filesystems import AbstractedFS
from pyftpdlib.handlers import FTPHandler
from pyftpdlib.servers import FTPServer

FOLDER = os.path.abspath(sys.argv[1])
STATE = os.path.join(FOLDER, 'board.txt')
lock = threading.Lock()


def state():
    with lock, open(STATE) as f:
        return [l.strip().split(';') for l in f if l.strip() and not l.startswith('#')]


def value(name, default=''):
    return next((l[1] for l in state() if l[0] == name and len(l) > 1), default)


def store(name, val):
    with lock:
        lines = open(STATE).read().splitlines()
        lines = [l for l in lines if l.split(';')[0] != name] + ['%s;%s' % (name, val)]
        open(STATE, 'w').write('\n'.join(lines) + '\n')


def verdict(name):
    """What a board's self-test of the part reports: OK unless the state breaks it."""
    return 'OK' if value(name, 'ok') == 'ok' else 'ERROR'


def account(service, user, password):
    return any(l[0] == service and l[1:3] in ([user, password], [user, '*']) for l in state() if len(l) > 2)


# ---- FTP: the drives A: and B: are folders under ftp/ ----
class Accounts(DummyAuthorizer):
    def validate_authentication(self, user, password, handler):
        if not account('ftp', user, password):
            raise AuthenticationFailed('Login incorrect.')

    def get_home_dir(self, user):
        return os.path.join(FOLDER, 'ftp')

    def has_user(self, user):
        return True

    def has_perm(self, user, perm, path=None):
        return True

    def get_perms(self, user):
        return 'elradfmwMT'

    def get_msg_login(self, user):
        return 'User %s logged in.' % user

    def get_msg_quit(self, user):
        return 'Goodbye.'


class Drives(AbstractedFS):
    """The board's DOS paths: "A:name" is the file name on drive A:."""
    def ftpnorm(self, ftppath):
        return super().ftpnorm(re.sub(r'(^|/)([A-Za-z]:)(?=[^/])', r'\1\2/', ftppath))


class Ftp(FTPHandler):
    def ftp_NLST(self, path):
        """A board with "ftp.nlst;drive" in its state (the i.MX runtime) names each file of a drive's list with its
        drive ("A:/name"); the Beck boards give the bare names."""
        drive = re.search(r'([A-Za-z]:)/?$', path)
        if value('ftp.nlst') != 'drive' or not drive:
            return super().ftp_NLST(path)
        listdir = self.fs.listdir
        self.fs.listdir = lambda p: [drive.group(1) + '/' + n for n in listdir(p)]
        try:
            return super().ftp_NLST(path)
        finally:
            del self.fs.listdir


# ---- Telnet: the board's command shell ----
class Shell(socketserver.StreamRequestHandler):
    def say(self, text):
        self.wfile.write(text.replace('\n', '\r\n').encode('latin-1', 'replace'))

    def line(self):
        data = b''
        while True:
            c = self.rfile.read(1)
            if not c:
                raise EOFError
            if c == b'\xff':                       # IAC: skip the option negotiation
                verb = self.rfile.read(1)
                if verb in (b'\xfb', b'\xfc', b'\xfd', b'\xfe'):
                    self.rfile.read(1)
                continue
            if c == b'\n':
                return data.decode('latin-1').strip('\r')
            data += c

    def handle(self):
        self.clock = int(value('rtc', '0'))        # after a start the clock comes from the RTC
        self.task = None
        try:
            self.say('\nIPC@CHIP Telnet\nUser: ')
            user = self.line()
            self.say('Password: ')
            if not account('telnet', user, self.line()):
                self.say('\nLogin failed\n')
                return
            self.say('\nUser %s logged in\nA:\\>' % user)
            while True:
                self.say(self.run(self.line().strip()) + 'A:\\>')
        except (EOFError, OSError):
            pass
        finally:
            self.task = None

    def now(self, offset):
        return datetime.datetime.now() + datetime.timedelta(seconds=offset)

    def run(self, cmd):
        try:
            return self.command(cmd)
        except ValueError:
            return 'Invalid parameter\n'

    def command(self, cmd):
        word = cmd.split()
        if not word:
            return ''
        name, arg = word[0].lower(), word[1] if len(word) > 1 else ''
        t = self.now(self.clock)
        if name in ('date', 'time') and arg == 'setRTC':
            store('rtc', int(self.clock))
            return 'RTC set\n'
        if name == 'date' and arg:
            d, m, y = (int(x) for x in arg.split('.'))
            self.clock += (t.replace(year=y, month=m, day=d) - t).total_seconds()
            return ''
        if name == 'time' and arg:
            h, mi, s = (int(x) for x in arg.split(':'))
            self.clock += (t.replace(hour=h, minute=mi, second=s % 60) - t).total_seconds() + s // 60 * 60
            return ''
        if name == 'date':
            return t.strftime('%d.%m.%Y\n')
        if name == 'time':
            return t.strftime('%H:%M:%S\n')
        if name == 'test_rtc':
            r = self.now(int(value('rtc', '0')))
            return 'RTC %d.%d.%d %s\n' % (r.day, r.month, r.year, r.strftime('%H:%M:%S'))
        if name == 'kill' and arg.upper() == 'DOS1':
            running, self.task = self.task, None
            return 'Killing DOS1\n' if running else 'No task DOS1\n'
        m = re.fullmatch(r'nv(\d)\.bat', name)
        if m:
            return 'NVRAM%s test %s\n' % (m.group(1), verdict('nvram' + m.group(1)))
        if name in ('do_on.bat', 'do_off.bat'):
            store('DO', 1 if name == 'do_on.bat' else 0)
            return 'DO %s\n' % ('ON' if name == 'do_on.bat' else 'OFF')
        if name == 'test_ping':
            return 'ping ETH2 %s\n' % verdict('eth2')
        if name == 'di.bat':
            self.start(lambda: 'DI5 %s\n' % value('DI5', '0'), True)
            return ''
        if name == 'rs485.bat':
            self.start(lambda: 'RS485 %s\n' % verdict('rs485'), False, 8)
            return 'RS485 test: waiting for the master\n'
        return "Command '%s' not found\n" % word[0]

    def start(self, report, repeat, delay=0):
        """A test program running as task DOS1: it reports now (or after delay), then on each change."""
        task = self.task = object()

        def loop():
            time.sleep(delay)
            last = None
            while self.task is task:
                text = report()
                if text != last:
                    self.say(text)
                    last = text
                if not repeat:
                    break
                time.sleep(0.5)
        threading.Thread(target=loop, daemon=True).start()


# ---- HTTP: web pages from www/ and snconfig.cgi ----
class Web(http.server.SimpleHTTPRequestHandler):
    def __init__(self, *a, **k):
        super().__init__(*a, directory=os.path.join(FOLDER, 'www'), **k)

    def do_GET(self):
        url = urllib.parse.urlparse(self.path)
        if url.path != '/snconfig.cgi':
            return super().do_GET()
        q = urllib.parse.parse_qs(url.query)
        if 'sn' in q:
            store('sn', q['sn'][0])
        sn = value('sn')
        body = 'MAC=%s,VALID=%d,SN=%s' % (value('mac'), sn != '', format(int(sn), 'x') if sn else '')
        self.send_response(200)
        self.send_header('Content-Type', 'text/plain')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body.encode())


class WebServer(http.server.ThreadingHTTPServer):
    def server_bind(self):                        # without HTTPServer's name lookup of the address
        socketserver.TCPServer.server_bind(self)
        self.server_name, self.server_port = self.server_address[:2]


# ---- SSH: SCP into the board's file system under root/ ----
class Ssh(paramiko.ServerInterface):
    def get_allowed_auths(self, user):
        return 'password'

    def check_auth_password(self, user, password):
        return paramiko.AUTH_SUCCESSFUL if account('ssh', user, password) else paramiko.AUTH_FAILED

    def check_channel_request(self, kind, chanid):
        return paramiko.OPEN_SUCCEEDED if kind == 'session' else paramiko.OPEN_FAILED_ADMINISTRATIVELY_PROHIBITED

    def check_channel_exec_request(self, channel, command):
        args = shlex.split(command.decode())
        if args[:1] != ['scp'] or '-t' not in args:
            return False
        threading.Thread(target=scp_sink, args=(channel, args), daemon=True).start()
        return True


def scp_sink(chan, args):
    """The receiving end of "scp -t [-r] [-d] PATH": C (file), D (folder), E (end of folder), T (times)."""
    target = os.path.join(FOLDER, 'root', args[-1].lstrip('/'))
    if '-d' in args or args[-1].endswith('/'):
        os.makedirs(target, exist_ok=True)
    f = chan.makefile('rb')
    folders = [target]
    chan.sendall(b'\0')
    status = 0
    try:
        while True:
            head = f.readline().decode()
            if not head:
                break
            if head[0] == 'C':
                mode, size, name = head[1:].strip().split(' ', 2)
                path = os.path.join(folders[-1], name) if os.path.isdir(folders[-1]) else folders[-1]
                chan.sendall(b'\0')
                with open(path, 'wb') as out:
                    left = int(size)
                    while left:
                        data = f.read(min(left, 65536))
                        if not data:
                            raise EOFError
                        out.write(data)
                        left -= len(data)
                f.read(1)
            elif head[0] == 'D':
                folders.append(os.path.join(folders[-1], head[1:].strip().split(' ', 2)[2]))
                os.makedirs(folders[-1], exist_ok=True)
            elif head[0] == 'E':
                folders.pop()
            chan.sendall(b'\0')
    except Exception as e:
        chan.sendall(b'\x01scp: %s\n' % str(e).encode())
        status = 1
    chan.send_exit_status(status)
    chan.close()


def ssh_serve(address, key):
    srv = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    srv.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    srv.bind((address, 22))
    srv.listen(5)

    def accept():
        while True:
            conn, _ = srv.accept()
            t = paramiko.Transport(conn)
            t.add_server_key(key)
            t.start_server(server=Ssh())
    threading.Thread(target=accept, daemon=True).start()


def main():
    if not os.path.isdir(os.path.join(FOLDER, 'ftp')):     # a new board, with the test card in its SD slot (B:)
        os.makedirs(os.path.join(FOLDER, 'ftp/B:'))
        open(os.path.join(FOLDER, 'ftp/B:/test_SD_card.txt'), 'w').close()
    for sub in ('ftp/A:', 'www', 'root/var/SoftPLCProjects'):
        os.makedirs(os.path.join(FOLDER, sub), exist_ok=True)
    keyfile = os.path.join(FOLDER, 'ssh_host_rsa_key')
    if not os.path.exists(keyfile):
        paramiko.RSAKey.generate(2048).write_private_key_file(keyfile)
    key = paramiko.RSAKey(filename=keyfile)
    FTPHandler.authorizer = Accounts()
    FTPHandler.abstracted_fs = Drives
    FTPHandler.banner = 'IPC@CHIP FTP server ready.'
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    ftp = None
    for address in dict.fromkeys(sys.argv[2:]):
        ftp = FTPServer((address, 21), Ftp)
        for srv in (socketserver.ThreadingTCPServer((address, 23), Shell),
                    WebServer((address, 80), Web)):
            threading.Thread(target=srv.serve_forever, daemon=True).start()
        ssh_serve(address, key)
    print('ready', flush=True)
    ftp.serve_forever()


main()
