"""
Stands in for the serial console of a processor board that boots U-Boot and then Linux (FormR15_EM on
ConsoleCOM, FormR19_SC145 on ConsoleLINUX): it follows the board's supply (the RIGOL DP832A channel, asked over
SCPI), prints the boot as the board does, stops the autoboot on a key, and runs the U-Boot commands the stations
type (setenv, dhcp, tftpboot, sf probe/erase/update, fuse prog, boot, reset). State (boardserial.txt), per port:
  uboot.<COMx>.power    what feeds the board (CH1: the DP832A's channel, see supply.py)
  uboot.<COMx>.flash    uboot: the boot flash holds U-Boot ("Normal Boot", autoboot in 3 s); empty: the boot ROM
                        waits for an image over USB (uuu.exe, see programmers.log) and starts it ("Run bootcmd_mfg")
  uboot.<COMx>.network  up / down: whether DHCP and TFTP servers answer on the board's Ethernet
  uboot.<COMx>.dhcp     the address the DHCP server gives the board
  uboot.<COMx>.kernel   ok / missing: whether the autoboot finds the kernel ("Starting kernel ...")
  uboot.<COMx>.qspi     the SPI NOR flash sf probe finds (empty: none answers)
  uboot.<COMx>.fuse.<bank>.<word>   fuses the board has programmed
  uboot.supply          host:port of the DP832A (127.0.0.1:5555); uboot.tftp  the PC's TFTP folder
"""
import os, re, time

from supply import Supply
from uca import Watch

BANNER = ('\r\nU-Boot 2016.03 (stand-in)\r\n\r\nCPU:   Freescale i.MX6UL rev1.1 528 MHz (running at 396 MHz)\r\n'
          'Reset cause: POR\r\nBoard: MX6UL\r\nDRAM:  512 MiB\r\n')
FUSE = ('Programming bank %s word 0x%08x to 0x%08x...\r\nWarning: Programming fuses is an irreversible operation!\r\n'
        '         This may brick your system.\r\n         Use this command only if you are sure of what you are doing!\r\n'
        '\r\nReally perform this fuse programming? <y/N> ')


class Console:
    def __init__(self, link, board):
        self.link, self.board, self.name = link, board, link.name
        self.state, self.line, self.env, self.ram, self.usb, self.probed, self.ask = 'off', '', {}, None, None, False, None

    def key(self, name, default=''):
        return self.board.get('uboot.%s.%s' % (self.name, name), default)

    def write(self, text):
        self.link.write(text.encode('utf-8'))

    def power_on(self):
        self.env, self.ram, self.probed, self.line, self.ask = {}, None, False, '', None
        if self.key('flash', 'uboot') == 'uboot':
            self.write(BANNER + 'Boot mode: Normal Boot\r\nNet:   FEC0\r\nHit any key to stop autoboot:  3')
            self.state, self.autoboot = 'countdown', time.time() + 3
        elif self.usb:
            self.usb_boot()
        else:
            self.state = 'rom'  # serial download mode, silent on the UART

    def power_off(self):
        self.state = 'off'

    def usb_boot(self):
        self.board.log('%s: starts %s from USB' % (self.name, self.usb))
        self.usb = None
        self.write(BANNER + 'Boot mode: Serial Download\r\nNet:   FEC0\r\n'
                   'Run bootcmd_mfg: run mfgtool_args;bootz ${loadaddr} ${initrd_addr} ${fdt_addr};\r\n=> ')
        self.state = 'prompt'

    def boot(self):
        if self.key('kernel', 'ok') == 'ok':
            self.write('\r\nBooting from mmc ...\r\n## Loading kernel from FIT Image\r\n\r\nStarting kernel ...\r\n\r\n'
                       '[    0.000000] Booting Linux on physical CPU 0x0\r\n\r\nlogin: ')
            self.state = 'linux'
        else:
            self.write('\r\nBooting from mmc ...\r\n** Unable to read file zImage **\r\n=> ')
            self.state = 'prompt'

    def tick(self):
        if self.state == 'countdown' and time.time() >= self.autoboot:
            self.write('\b\b\b 0')
            self.boot()

    def receive(self, data):
        for c in data.decode('latin-1'):
            if self.state == 'countdown':
                self.write('\b\b\b 0\r\n=> ')
                self.state = 'prompt'
            elif self.state == 'prompt':
                if c == '\x03':
                    self.line, self.ask = '', None
                    self.write('<INTERRUPT>\r\n=> ')
                elif c in '\r\n':
                    self.write('\r\n')
                    line, self.line = self.line.strip(), ''
                    self.write(self.command(line) if line or self.ask else '')
                    self.write('=> ' if self.state == 'prompt' and not self.ask else '')
                elif c in '\b\x7f':
                    self.line = self.line[:-1]
                else:
                    self.line += c
                    self.write(c)

    def expand(self, text):
        return re.sub(r'\$\{?(\w+)\}?', lambda m: self.env.get(m.group(1), ''), text)

    def command(self, line):
        """What U-Boot prints for one command line."""
        if self.ask:
            bank, word, value = self.ask
            self.ask = None
            if line.lower() != 'y':
                return 'Fuse programming aborted\r\n'
            self.board.set('uboot.%s.fuse.%s.%d' % (self.name, bank, word), '0x%04x' % value)
            return ''
        words = self.expand(line).split()
        up = self.key('network', 'up') == 'up'
        if words[0] == 'setenv' and len(words) > 1:
            self.env[words[1]] = ' '.join(words[2:]).strip("'\"")
            return ''
        if words[0] == 'dhcp':
            if not up or not self.key('dhcp', '192.168.1.57'):
                return 'BOOTP broadcast 1\r\nBOOTP broadcast 2\r\n\r\nRetry time exceeded\r\n'
            self.env['ipaddr'] = self.key('dhcp', '192.168.1.57')
            return 'BOOTP broadcast 1\r\nDHCP client bound to address %s (12 ms)\r\n' % self.env['ipaddr']
        if words[0] in ('tftpboot', 'tftp') and len(words) > 2:
            server, _, name = words[2].rpartition(':')
            if not up or not self.env.get('ipaddr'):
                return 'FEC0 Waiting for PHY auto negotiation to complete......... TIMEOUT !\r\n'
            path = self.board.get('uboot.tftp', 'tftp') + '\\' + name.lstrip('/')
            head = 'Using FEC0 device\r\nTFTP from server %s; our IP address is %s\r\nFilename \'%s\'.\r\nLoad address: %s\r\n' % (
                server or self.env.get('serverip', ''), self.env['ipaddr'], name, words[1])
            if not os.path.isfile(path):
                return head + "Loading: *\r\nTFTP error: 'File not found' (1)\r\nNot retrying...\r\n"
            self.ram = os.path.getsize(path)
            self.env['filesize'] = '%x' % self.ram
            return head + 'Loading: ##################\r\n\t 1.1 MiB/s\r\ndone\r\nBytes transferred = %d (%x hex)\r\n' % (self.ram, self.ram)
        if words[:2] == ['sf', 'probe']:
            self.probed = self.key('qspi', 'n25q256a') != ''
            if not self.probed:
                return 'Failed to initialize SPI flash at 0:0 (error -2)\r\n'
            return 'SF: Detected %s with page size 256 Bytes, erase size 64 KiB, total 32 MiB\r\n' % self.key('qspi', 'n25q256a')
        if words[:2] in (['sf', 'erase'], ['sf', 'update']) and not self.probed:
            return "No SPI flash selected. Please run `sf probe'\r\n"
        if words[:2] == ['sf', 'erase'] and len(words) > 3:
            return 'SF: %d bytes @ %s Erased: OK\r\n' % (int(words[3], 16), words[2])
        if words[:2] == ['sf', 'update'] and len(words) > 4:
            size = int(words[4], 16) if words[4] else 0
            if self.ram is None or size == 0 or size > self.ram:
                return 'sf update: nothing loaded to write\r\n'
            self.board.set('uboot.%s.flash' % self.name, 'uboot')
            return 'device 0 offset %s, size 0x%x\r\n%d bytes written, 0 bytes skipped in 2.1s, speed %d B/s\r\n' % (
                words[3], size, size, size // 2)
        if words[:2] == ['fuse', 'prog'] and len(words) > 4:
            self.ask = (words[2], int(words[3], 0), int(words[4], 0))
            return FUSE % self.ask
        if words[0] in ('boot', 'bootd') or words[:2] == ['run', 'bootcmd']:
            self.boot()
            return ''
        if words[0] == 'reset':
            self.write('resetting ...\r\n')
            self.power_on()
            return ''
        return "Unknown command '%s' - try 'help'\r\n" % words[0]


def serve(link, board, kind=Console):
    """The console (kind: this one or one built on it) follows the supply that feeds the board and the images uuu
    sends it; the link is read in tenths of a second, for the console's timers."""
    console = kind(link, board)
    supply = Supply(console.key('power', 'CH1'), board.get('uboot.supply', '127.0.0.1:5555'))
    programmer = Watch('programmers.log')
    powered = False
    while True:
        data = link.read(0.1)
        for l in programmer.lines():
            if ' UUU ' in l:
                console.usb = l.split(' UUU ', 1)[1]
                if powered and console.state == 'rom':
                    console.usb_boot()
        now = supply.on()
        if now != powered:
            powered = now
            board.log('%s: power %s' % (link.name, 'on' if now else 'off'))
            if now:
                console.power_on()
            else:
                console.power_off()
        if data and powered:
            console.receive(data)
        console.tick()
