#!/usr/bin/env python3
"""Stand-in for the fire alarm device the Monitor talks to (see ../shared/DEVICE.md).

It opens a pseudo-terminal in raw mode, links it at --link (the path the Monitor's setting
CONTMANAGER_COMn names) and answers the identify request (fe 04) and the full-state request for
its --addr and --id, with CRC16 framing. The status bits and each point's state come from lines on
standard input while it runs:
    status HEX        the device status, a 32-bit number (StateWidget's bits)
    point K STATE     point K (0-based) gets STATE: 0 norm, 1 malfunction, 2 warning, 3 fire
    points N          the device reports N points
    quit
"""
import argparse, os, select, sys, tty


def crc16(data, crc=0):
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0x8409 if crc & 1 else crc >> 1
    return crc


def frame(payload):
    c = crc16(payload)
    return bytes(payload) + bytes([c & 0xFF, c >> 8])


class Device:
    def __init__(self, addr, dev_id, points):
        self.addr, self.id, self.status, self.states = addr, dev_id, 0, [0] * points

    def command(self, line):
        words = line.split()
        if words[:1] == ['status']:
            self.status = int(words[1], 16)
        elif words[:1] == ['point']:
            k = int(words[1])
            self.states += [0] * (k + 1 - len(self.states))
            self.states[k] = int(words[2]) & 3
        elif words[:1] == ['points']:
            self.states = (self.states + [0] * int(words[1]))[:int(words[1])]
        return words[:1] != ['quit']

    def ident(self):
        return [self.addr & 0xFF, self.addr >> 8, self.id & 0xFF, self.id >> 8]

    def answer(self, buf):
        """Returns (bytes used, answer or None) for the start of buf, or (0, None) to wait."""
        if buf[0] == 0xFE:
            if len(buf) < 4:
                return 0, None
            if crc16(buf[:4]) == 0 and buf[1] == 0x04:
                return 4, frame(self.ident() + [0])
            return 1, None
        if len(buf) < 12:
            return 0, None
        req = buf[:12]
        if crc16(req) != 0 or [req[0] & 0x7F, req[1], req[2], req[3]] != self.ident():
            return 1, None
        n = len(self.states)
        payload = self.ident() + [req[4], 0, n & 0xFF, n >> 8] + list(self.status.to_bytes(4, 'little'))
        for i in range(0, n, 4):
            payload.append(sum(s << 2 * j for j, s in enumerate(self.states[i:i + 4])))
        return 12, frame(payload)


def main():
    ap = argparse.ArgumentParser(description=__doc__, formatter_class=argparse.RawDescriptionHelpFormatter)
    ap.add_argument('--link', required=True, help='path of the link to the pseudo-terminal')
    ap.add_argument('--addr', type=lambda v: int(v, 0), default=1)
    ap.add_argument('--id', type=lambda v: int(v, 0), default=0x1234)
    ap.add_argument('--points', type=int, default=3)
    args = ap.parse_args()
    dev = Device(args.addr, args.id, args.points)
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(slave), args.link)
    print('ready', os.ttyname(slave), flush=True)
    buf, lines = b'', b''
    try:
        while True:
            ready, _, _ = select.select([master, sys.stdin], [], [])
            if sys.stdin in ready:
                data = os.read(sys.stdin.fileno(), 256)
                lines += data
                while b'\n' in lines and data:
                    line, lines = lines.split(b'\n', 1)
                    data = dev.command(line.decode())
                if not data:
                    break
            if master in ready:
                buf += os.read(master, 256)
                while buf:
                    used, reply = dev.answer(buf)
                    if not used:
                        break
                    buf = buf[used:]
                    if reply:
                        os.write(master, reply)
    finally:
        os.remove(args.link)


if __name__ == '__main__':
    main()
