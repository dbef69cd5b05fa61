/*
 * Stands in for the test fixture's Modbus modules (units 1, 2, 3 on each serial bus: the master module,
 * the further I/O modules and the board under test) and for the board's Modbus TCP server.
 * A Modbus RTU slave on the far end of each serial link (COMx.dev) and a Modbus TCP slave on loopback;
 * every port and unit keeps its own holding registers: writes are stored, reads answer the stored values.
 * What the fixture measures or senses (board present, analogue readings) is set from the state file,
 * read again whenever it changes: "<port> <unit> <register>=<value>" lines, a line may hold only while registers
 * have given bits ("... if <port> <unit> <register>&<mask>=<bits>", see fixture.txt); a board that polls the bus
 * as a Modbus master is "<port> poll <unit> <register>" (with such conditions: while they hold).
 * A board under test whose Modbus address the station sets is "<port> <unit> address=<register>": it answers at the
 * address in that register's low byte (0: at its unit number), before a fixture module of that number.
 * Usage: mono Fixture.exe <state file> <TCP port> <COMx.dev>...
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Fixture
{
    static class Program
    {
        static readonly Dictionary<string, ushort[]> registers = new Dictionary<string, ushort[]>();

        static void Main(string[] args)
        {
            for (int i = 2; i < args.Length; i++)
            {
                SerialPort sp = new SerialPort(args[i]);
                sp.Open();
                string port = Path.GetFileName(args[i]).Replace(".dev", "");
                new Thread(() => ServeSerial(sp, port)) { IsBackground = true }.Start();
                new Thread(() => Poll(sp, port)) { IsBackground = true }.Start();
            }
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[1]));
            listener.Start();
            new Thread(() => { while (true) { TcpClient c = listener.AcceptTcpClient(); new Thread(() => ServeTcp(c)) { IsBackground = true }.Start(); } }) { IsBackground = true }.Start();
            Console.WriteLine("ready");
            string seen = "";
            while (true)
            {
                FileInfo state = new FileInfo(args[0]);
                string now = state.Exists ? state.LastWriteTimeUtc.Ticks + "/" + state.Length : "";
                if (now != seen)
                {
                    seen = now;
                    if (state.Exists)
                        Load(state.FullName);
                }
                Thread.Sleep(200);
            }
        }

        // Registers are numbered as the stations' code names them: 1-based on the serial ports
        // (the register sent is one less), as sent on Modbus TCP.
        static int Base(string port) => port == "TCP" ? 0 : 1;

        static ushort[] Unit(string port, int unit)
        {
            string key = port + " " + unit;
            if (!registers.TryGetValue(key, out ushort[] r))
                registers[key] = r = new ushort[65536];
            return r;
        }

        // Lines "<port> <unit> <register>=<value> if <port> <unit> <register>&<mask>=<bits> ...": while every
        // condition holds (the register's bits under the mask are the given bits), a read of the register answers
        // the value, as what the board measures follows what the fixture or the station has switched.
        static readonly List<string[]> rules = new List<string[]>();

        static ushort Num(string text) => text.StartsWith("0x") ? Convert.ToUInt16(text.Substring(2), 16) : ushort.Parse(text);

        static bool Holds(string[] rule, int from = 4)
        {
            for (int i = from; i + 2 < rule.Length; i += 3)
            {
                string[] c = rule[i + 2].Split('&', '=');
                if ((Unit(rule[i], int.Parse(rule[i + 1]))[int.Parse(c[0]) - Base(rule[i])] & Num(c[1])) != Num(c[2]))
                    return false;
            }
            return true;
        }

        // Lines "<port> poll <unit> <register>": the board under test is a Modbus master on that serial bus and asks
        // the unit for one register (hex, as sent) about once a second, for the station to answer; with "if ..."
        // conditions as above, only while they hold (the fixture has switched the board onto the bus).
        static readonly List<string[]> polls = new List<string[]>();

        // Boards whose Modbus address lies in a register ("<port> <unit>" -> register index): the unit that answers
        // a request for an address on a port.
        static readonly Dictionary<string, int> boards = new Dictionary<string, int>();

        static int Addressed(string port, int address)
        {
            lock (registers)
                foreach (var b in boards)
                {
                    string[] pu = b.Key.Split(' ');
                    if (pu[0] != port)
                        continue;
                    int unit = int.Parse(pu[1]), own = Unit(port, unit)[b.Value] & 0xFF;
                    if ((own == 0 ? unit : own) == address)
                        return unit;
                    if (unit == address)
                        return -1;
                }
            return address;
        }

        static void Poll(SerialPort sp, string port)
        {
            while (sp.IsOpen)
            {
                Thread.Sleep(1000);
                List<byte[]> requests = new List<byte[]>();
                lock (registers)
                    foreach (string[] p in polls)
                        if (p[0] == port && Holds(p, 5))
                            requests.Add(new byte[] { byte.Parse(p[2]), 3, 0, Convert.ToByte(p[3], 16), 0, 1, 0, 0 });
                foreach (byte[] request in requests)
                    Send(sp, request);
            }
        }

        // Sends a Modbus RTU frame, its last two bytes filled with its CRC.
        static void Send(SerialPort sp, byte[] frame)
        {
            ushort crc = Crc(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            lock (sp)
                if (sp.IsOpen)
                    sp.Write(frame, 0, frame.Length);
        }

        static void Load(string file)
        {
            string[] lines = File.ReadAllLines(file);
            lock (registers)
            {
                rules.Clear();
                polls.Clear();
                boards.Clear();
                foreach (string raw in lines)
                {
                    string line = raw.Split('#')[0].Trim();
                    if (line == "")
                        continue;
                    try
                    {
                        string[] part = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        if (part[1] == "poll")
                        {
                            Convert.ToByte(part[3], 16);
                            Holds(part, 5);
                            polls.Add(part);
                            continue;
                        }
                        if (part.Length > 3 && part[3] == "if")
                        {
                            Holds(part);
                            Num(part[2].Split('=')[1]);
                            rules.Add(part);
                            continue;
                        }
                        string[] rv = part[2].Split('=');
                        if (rv[0] == "address")
                        {
                            boards[part[0] + " " + int.Parse(part[1])] = int.Parse(rv[1]) - Base(part[0]);
                            continue;
                        }
                        int register = int.Parse(rv[0]) - Base(part[0]);
                        ushort value = Num(rv[1]);
                        Unit(part[0], int.Parse(part[1]))[register] = value;
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("state file: bad line '" + raw + "'");
                    }
                }
            }
            Console.WriteLine(DateTime.Now + " state file read");
        }

        // Answers one request PDU (function code first) for the given port and unit.
        static byte[] Answer(string port, byte unit, byte[] frame, int pdu)
        {
            byte function = frame[pdu];
            int start = frame[pdu + 1] << 8 | frame[pdu + 2];
            int count = frame[pdu + 3] << 8 | frame[pdu + 4];
            lock (registers)
            {
                ushort[] r = Unit(port, unit);
                if (function == 3 || function == 16)
                {
                    if (count < 1 || count > 123 || function == 16 && frame[pdu + 5] != 2 * count)
                        return new byte[] { (byte)(function | 0x80), 3 };
                    if (start + count > r.Length)
                        return new byte[] { (byte)(function | 0x80), 2 };
                }
                if (function == 3)
                {
                    foreach (string[] rule in rules)
                        if (rule[0] == port && int.Parse(rule[1]) == unit && Holds(rule))
                            r[int.Parse(rule[2].Split('=')[0]) - Base(port)] = Num(rule[2].Split('=')[1]);
                    byte[] reply = new byte[2 + 2 * count];
                    reply[0] = 3;
                    reply[1] = (byte)(2 * count);
                    for (int i = 0; i < count; i++)
                    {
                        reply[2 + 2 * i] = (byte)(r[start + i] >> 8);
                        reply[3 + 2 * i] = (byte)r[start + i];
                    }
                    return reply;
                }
                if (function == 16)
                {
                    for (int i = 0; i < count; i++)
                    {
                        r[start + i] = (ushort)(frame[pdu + 6 + 2 * i] << 8 | frame[pdu + 7 + 2 * i]);
                        Console.WriteLine(DateTime.Now + " " + port + " " + unit + " " + (start + i + Base(port)) + "=0x" + r[start + i].ToString("X4"));
                    }
                    return new byte[] { 16, frame[pdu + 1], frame[pdu + 2], frame[pdu + 3], frame[pdu + 4] };
                }
            }
            return new byte[] { (byte)(function | 0x80), 1 };
        }

        // Modbus RTU: a frame ends with its length (function 3: 8 bytes, 16: 9 + byte count) or with
        // silence (50 ms; with no frame begun the read waits for the next); a frame with a bad CRC or for another
        // unit gets no answer. The serving ends when the link's far end (its socat) is gone.
        static void ServeSerial(SerialPort sp, string port)
        {
            List<byte> frame = new List<byte>();
            byte[] buffer = new byte[300];
            while (true)
            {
                int n;
                sp.ReadTimeout = frame.Count > 0 ? 50 : SerialPort.InfiniteTimeout;
                try
                {
                    n = sp.Read(buffer, 0, buffer.Length);
                }
                catch (TimeoutException)
                {
                    frame.Clear();
                    continue;
                }
                if (n == 0)
                {
                    lock (sp)
                        sp.Close();
                    return;
                }
                for (int i = 0; i < n; i++)
                    frame.Add(buffer[i]);
                int length = frame.Count >= 7 && frame[1] == 16 ? 9 + frame[6] : 8;
                if (frame.Count < length)
                    continue;
                byte[] request = frame.GetRange(0, length).ToArray();
                frame.RemoveRange(0, length);
                int unit = Addressed(port, request[0]);
                if (Crc(request, length - 2) != (request[length - 2] | request[length - 1] << 8) || unit < 1 || unit > 3)
                    continue;
                byte[] pdu = Answer(port, (byte)unit, request, 1);
                byte[] reply = new byte[pdu.Length + 3];
                reply[0] = request[0];
                pdu.CopyTo(reply, 1);
                Send(sp, reply);
            }
        }

        // Modbus TCP: MBAP header (transaction, protocol 0, length, unit), then the PDU.
        static void ServeTcp(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte[] request = new byte[260];
                while (ReadExactly(stream, request, 0, 7) && ReadExactly(stream, request, 7, (request[4] << 8 | request[5]) - 1))
                {
                    byte[] pdu = Answer("TCP", request[6], request, 7);
                    byte[] reply = new byte[7 + pdu.Length];
                    Array.Copy(request, reply, 4);
                    reply[4] = (byte)((pdu.Length + 1) >> 8);
                    reply[5] = (byte)(pdu.Length + 1);
                    reply[6] = request[6];
                    pdu.CopyTo(reply, 7);
                    stream.Write(reply, 0, reply.Length);
                }
            }
        }

        static bool ReadExactly(NetworkStream stream, byte[] buffer, int offset, int count)
        {
            try
            {
                while (count > 0)
                {
                    int n = stream.Read(buffer, offset, count);
                    if (n == 0)
                        return false;
                    offset += n;
                    count -= n;
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        static ushort Crc(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }
    }
}
