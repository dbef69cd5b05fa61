"""
Stands in for the serial console of an i.MX processor board that runs the SoftPLC on Linux (FormE1_IMX_5xx on
ConsoleCOM, FormE1_IMX_MXPLC_L on MasterCOM; FormR16_IMX_UBOOT puts U-Boot on it first): its U-Boot is uboot.py's
(keys uboot.<COMx>.*: power, flash, network, dhcp, qspi, fuse; uboot.tftp) plus erasing the flash behind U-Boot,
"dhcp <server>:<file>" that loads the root file system from the PC's TFTP folder, "ubi part/create/write" that
writes it and "save" of the environment; then Linux, whose root login opens the SoftPLC set-up menu (password,
soft_plc.config with the projects found in /var/SoftPLCProjects, the LCD menu, the Modbus test server) and a shell
(date, hwclock, reboot, ifconfig, rm, mkdir).
State (boardserial.txt), per port:
  imx.<COMx>.rootfs     the root file system written into UBI (empty: none, the kernel finds no root)
  imx.<COMx>.env.<name> the saved U-Boot environment (ethaddr: the MAC Linux gets, bootdelay, fdtfile)
  imx.<COMx>.password   root's password (a new root file system has none)
  imx.<COMx>.rtc        seconds the battery-backed RTC runs ahead of this machine (empty: never set, Linux starts
                        in 1970)
  imx.<COMx>.lcd        yes / no: a display board is connected (the set-up then offers the LCD menu)
  imx.<COMx>.project, imx.<COMx>.lcdmenu   what the set-up was given (LCD menus: the project's *.lcd files)
  imx.root              the board's file system as the board stand-in serves it over SSH (board/root)
"""
import datetime, os, shutil, time

import uboot

MENU = ('\r\n  SoftPLC set-up\r\n  1) Change root password\r\n  2) Configure SoftPLC RT\r\n'
        '  3) Start Modbus server (port test)\r\n  4) Stop Modbus server\r\n  q) Exit to shell\r\nSelect: ')
PROMPT = 'root@localhost:~# '
YES = ('a', 'y')


class Console(uboot.Console):
    def __init__(self, link, board):
        super().__init__(link, board)
        self.events, self.dialog, self.kind, self.loaded, self.ubi, self.offset, self.mac = [], None, None, None, False, 0.0, ''

    def mine(self, name, default=''):
        return self.board.get('imx.%s.%s' % (self.name, name), default)

    def keep(self, name, value):
        self.board.set('imx.%s.%s' % (self.name, name), value)

    def later(self, seconds, action):
        self.events.append((time.time() + seconds, action))

    def tick(self):
        for event in [e for e in self.events if e[0] <= time.time()]:
            self.events.remove(event)
            event[1]()
        super().tick()

    # ---- U-Boot ----
    def power_on(self):
        """The boot ROM and SPL take a moment before U-Boot speaks; then it runs with the saved environment."""
        self.state, self.events = 'booting', []
        self.later(1.5, self.uboot)

    def power_off(self):
        super().power_off()
        self.events = []

    def uboot(self):
        super().power_on()
        prefix = 'imx.%s.env.' % self.name
        self.env = {l[0][len(prefix):]: l[1] for l in self.board.lines() if l[0].startswith(prefix) and len(l) > 1 and l[1]}
        self.ubi, self.loaded = False, None
        if self.state == 'countdown':
            self.autoboot = time.time() + int(self.env.get('bootdelay', '3'))

    def command(self, line):
        words = self.expand(line).split()
        if self.ask or not words:
            return super().command(line)
        if words[:2] == ['sf', 'erase'] and len(words) > 3 and self.probed and int(words[2], 16) >= 0x80000:
            self.keep('rootfs', '')                          # the UBI partition and the environment behind U-Boot
            for l in self.board.lines():
                if l[0].startswith('imx.%s.env.' % self.name):
                    self.board.set(l[0], '')
        if words[0] == 'dhcp' and len(words) > 1:            # DHCP, then the file from the TFTP server
            bound = super().command('dhcp')
            if 'bound' not in bound:
                return bound
            answer = super().command('tftpboot 0x82000000 ' + words[1])
            if 'Bytes transferred' in answer:
                self.loaded, self.env['fileaddr'] = words[1].rpartition(':')[2], '82000000'
            return bound + answer
        if words[:2] == ['ubi', 'part'] and len(words) > 2:
            self.ubi = True
            return 'ubi0: attaching mtd1\r\nubi0: attached mtd1 (name "%s", size 120 MiB)\r\n' % words[2]
        if words[:2] == ['ubi', 'create'] and len(words) > 2:
            return 'Creating dynamic volume %s of size 125566976\r\n' % words[2] if self.ubi else 'Error, no UBI device selected!\r\n'
        if words[:2] == ['ubi', 'write'] and len(words) > 4:
            if not self.ubi or not self.loaded or int(words[4], 16) != self.ram:
                return 'Error, no UBI device selected or nothing loaded!\r\n'
            self.keep('rootfs', self.loaded)
            self.keep('password', '')                        # a new root file system
            return '%d bytes written to volume %s\r\n' % (self.ram, words[3])
        if words[0] in ('save', 'saveenv'):
            for name in ('ethaddr', 'bootdelay', 'fdtfile'):
                if name in self.env:
                    self.keep('env.' + name, self.env[name])
            return ('Saving Environment to SPI Flash...\r\nSF: Detected %s with page size 256 Bytes\r\n'
                    'Erasing SPI flash...Writing to SPI flash...done\r\n' % self.key('qspi', 'n25q256a'))
        return super().command(line)

    def boot(self):
        if not self.mine('rootfs'):
            self.write('\r\nStarting kernel ...\r\n\r\nVFS: Unable to mount root fs on unknown-block(0,0)\r\n'
                       'Kernel panic - not syncing: VFS: Unable to mount root fs\r\n')
            self.state = 'panic'
            return
        self.write('\r\nStarting kernel ...\r\n\r\n[    0.000000] Booting Linux on physical CPU 0x0\r\n'
                   '[    2.104000] UBIFS (ubi0:0): mounted UBI device 0, volume 0, name "rootfs"\r\n')
        rtc = self.mine('rtc')
        self.offset = float(rtc) if rtc else (datetime.datetime(1970, 1, 1) - datetime.datetime.now()).total_seconds()
        self.mac = self.env.get('ethaddr', '')
        self.state = 'starting'
        self.later(3, self.login)

    def login(self):
        self.write('\r\n\r\nSoftPLC Linux localhost ttymxc0\r\n\r\nlocalhost login: ')
        self.state, self.line = 'login', ''

    # ---- Linux ----
    def receive(self, data):
        if self.state not in ('login', 'password', 'menu', 'dialog', 'shell'):
            return super().receive(data)
        for c in data.decode('latin-1'):
            if self.state == 'menu':
                self.choose(c)
            elif self.state == 'dialog' and self.kind == 'key':
                if not c.isspace():
                    self.answer(c.lower())
            elif c in '\r\n':
                line, self.line = self.line.strip(), ''
                hidden = self.state == 'password' or (self.state == 'dialog' and self.kind == 'secret')
                if hidden and not line:
                    continue                                 # what the password prompt flushed
                self.write('\r\n')
                self.enter(line)
            elif self.state in ('login', 'password', 'dialog', 'shell'):
                self.line += c
                if self.state != 'password' and self.kind != 'secret':
                    self.write(c)
            if self.state not in ('login', 'password', 'menu', 'dialog', 'shell'):
                break

    def enter(self, line):
        if self.state == 'login':
            if line != 'root':
                self.write('' if not line else 'Login incorrect\r\n')
                self.write('localhost login: ')
            elif self.mine('password'):
                self.write('Password: ')
                self.state = 'password'
            else:
                self.menu()
        elif self.state == 'password':
            if line == self.mine('password'):
                self.menu()
            else:
                self.write('Login incorrect\r\nlocalhost login: ')
                self.state = 'login'
        elif self.state == 'dialog':
            self.answer(line)
        elif self.state == 'shell':
            out = self.shell(line)
            self.write(out + (PROMPT if self.state == 'shell' else ''))

    def menu(self):
        self.write(MENU)
        self.state, self.dialog = 'menu', None

    def choose(self, key):
        if key == '1':
            self.start(self.password())
        elif key == '2':
            self.start(self.setup())
        elif key in '34':
            self.write('%s\r\n%s Modbus server\r\n' % (key, 'Starting' if key == '3' else 'Stopping'))
            self.menu()
        elif key == 'q':
            self.write('q\r\n' + PROMPT)
            self.state = 'shell'

    def start(self, dialog):
        self.dialog, self.state = dialog, 'dialog'
        self.prompt(next(dialog))

    def prompt(self, question):
        text, self.kind = question
        self.write(text)

    def answer(self, value):
        try:
            self.prompt(self.dialog.send(value))
        except StopIteration:
            self.menu()

    def password(self):
        wanted = yield ('\r\nChange the password of root (a/n)? ', 'line')
        if not any(a in wanted for a in YES):
            return
        first = yield ('New password: ', 'secret')
        if (yield ('\r\nRetype password: ', 'secret')) != first:
            self.write('\r\nSorry, passwords do not match.\r\n')
            return
        self.keep('password', first)
        self.write('\r\npasswd: password updated successfully\r\n')

    def setup(self):
        """The SoftPLC RT set-up: start at boot, soft_plc.config, and the LCD menu when a display is connected."""
        yield ('2\r\nAutostart SoftPLC RT at boot (a/n)? ', 'key')
        if (yield ('\r\nEdit soft_plc.config (a/n)? ', 'key')) in YES:
            projects = sorted(os.listdir(self.projects())) if os.path.isdir(self.projects()) else []
            name = yield ('\r\nProjects in /var/SoftPLCProjects: %s\r\nProject to run: ' % ' '.join(projects), 'line')
            if name not in projects:
                self.write('No project %s\r\n' % name)
                return
            self.keep('project', name)
            for question in ('Change RT connection details', 'Change RT performance values', 'Change RT Proxy settings',
                             'Change RT RcWare DB settings', 'Make additional changes to soft_plc.config by hand'):
                yield ('\r\n%s (a/n)? ' % question, 'key')
        if self.mine('lcd', 'no') != 'yes' or (yield ('\r\nConfigure LCD menu (a/n)? ', 'key')) not in YES:
            return
        if (yield ('\r\nEnable LCD menu (a/n)? ', 'key')) not in YES:
            self.keep('lcdmenu', '')
            return
        if (yield ('\r\nEdit lcd_menu.config (a/n)? ', 'key')) in YES:
            folder = os.path.join(self.projects(), self.mine('project'))
            menus = sorted(f[:-4] for f in os.listdir(folder) if f.endswith('.lcd')) if os.path.isdir(folder) else []
            name = yield ('\r\nLCD menus of the project: %s\r\nLCD menu: ' % ' '.join(menus), 'line')
            if name not in menus:
                self.write('No LCD menu %s\r\n' % name)
                return
            self.keep('lcdmenu', name)
            for question in ('Backlight timeout in seconds', 'Contrast (0-63)'):
                while True:
                    value = yield ('\r\n%s: ' % question, 'line')
                    if (yield ('\r\nEntered value: %s, right (a/n)? ' % value, 'key')) in YES:
                        break
            yield ('\r\nMake additional changes to lcd_menu.config by hand (a/n)? ', 'key')

    def projects(self):
        return os.path.join(self.board.get('imx.root', 'board/root'), 'var/SoftPLCProjects')

    def now(self):
        return datetime.datetime.now() + datetime.timedelta(seconds=self.offset)

    def shell(self, line):
        """What the shell prints for one command line."""
        words = line.split()
        if not words:
            return ''
        if words[:2] == ['date', '-s'] and len(words) > 3:
            try:
                wanted = datetime.datetime.strptime(' '.join(words[2:4]).strip('\'"'), '%Y-%m-%d %H:%M:%S')
            except ValueError:
                return "date: invalid date '%s'\r\n" % ' '.join(words[2:])
            self.offset = (wanted - datetime.datetime.now()).total_seconds()
            words = ['date']
        if words[0] == 'date':
            return self.now().strftime('%a %b %d %H:%M:%S CET %Y') + '\r\n'
        if words[:2] == ['hwclock', '--systohc']:
            self.keep('rtc', int(self.offset))
            return ''
        if words[0] == 'reboot':
            self.write('The system is going down for reboot NOW!\r\nreboot: Restarting system\r\n')
            self.state = 'rebooting'
            self.later(1, self.power_on)
            return ''
        if words[0] == 'ifconfig':
            return ('eth0      Link encap:Ethernet  HWaddr %s\r\n          UP BROADCAST RUNNING MULTICAST  MTU:1500\r\n\r\n'
                    'lo        Link encap:Local Loopback\r\n          UP LOOPBACK RUNNING  MTU:65536\r\n' % self.mac.upper())
        if words[0] in ('rm', 'mkdir') and len(words) > 1:
            path = os.path.join(self.board.get('imx.root', 'board/root'), words[-1].lstrip('/'))
            if words[0] == 'mkdir':
                os.makedirs(path, exist_ok=True)
            elif os.path.isdir(path):
                shutil.rmtree(path)
            elif os.path.exists(path):
                os.remove(path)
            return ''
        if words[0] in ('exit', 'logout'):
            self.login()
            return ''
        return '-sh: %s: not found\r\n' % words[0]


def serve(link, board):
    """As uboot.serve, with this console."""
    uboot.serve(link, board, Console)
