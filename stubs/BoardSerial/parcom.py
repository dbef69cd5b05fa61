"""
Stands in for the test program of the board under test on its RS-232/RS-485 ports (the PC's par_com1..4):
as a Modbus RTU master at 9600 8N1 the board asks unit 1 for one register (01 03 00 rr 00 01 CRC) about
once a second and takes the station's answer (01 03 02 00 nn CRC). The register tells which of the
board's ports sends it (0A = its COM1, 0B = COM2, ...), so the station sees how the cables are plugged.
State (boardserial.txt):  parcom;<COMx>;<register hex>   what the board asks on that link; "-" or no
line: the board's port is silent (a dead driver or an unplugged cable).
While the station has its port closed, what the board sends is lost, as on the bench: nothing of it waits in the
link for the station's next open.
"""
import os, termios, time


def crc16(data):
    crc = 0xFFFF
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return bytes((crc & 0xFF, crc >> 8))


def register(link, board):
    return next((l[2] for l in reversed(board.lines()) if l[0] == 'parcom' and len(l) > 2 and l[1] == link.name), '-')


def station_open(link):
    """Whether a process holds the station's end of the link, other than the link's socat (which holds both ends)."""
    ends = os.path.realpath(link.name), os.path.realpath(link.name + '.dev')
    for pid in filter(str.isdigit, os.listdir('/proc')):
        try:
            held = {os.readlink('/proc/%s/fd/%s' % (pid, fd)) for fd in os.listdir('/proc/%s/fd' % pid)}
        except OSError:
            continue
        if ends[0] in held and ends[1] not in held:
            return True
    return False


def drop_unread(link):
    """Drops what the closed port's end of the link holds."""
    fd = os.open(link.name, os.O_RDWR | os.O_NOCTTY | os.O_NONBLOCK)
    termios.tcflush(fd, termios.TCIFLUSH)
    os.close(fd)


def serve(link, board):
    last = None
    while True:
        reg = register(link, board)
        if not station_open(link):
            drop_unread(link)
            time.sleep(0.2)
            continue
        if reg == '-':
            time.sleep(1)
            continue
        request = bytes((1, 3, 0, int(reg, 16), 0, 1))
        link.write(request + crc16(request))
        answer = b''
        limit = time.time() + 1
        while len(answer) < 7 and time.time() < limit:
            answer += link.read(max(0, limit - time.time()))
        if len(answer) >= 7 and answer[:3] == b'\x01\x03\x02' and crc16(answer[:5]) == answer[5:7] and answer[:5] != last:
            board.log('%s: register %s answered %s' % (link.name, reg, answer[:5].hex()))
            last = answer[:5]
        time.sleep(0.5)
