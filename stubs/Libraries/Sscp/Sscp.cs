/*
 * Stands in for the device maker's SSCP libraries (ESG.Drivers.SscpClient, ESG.Drivers.SscpParser,
 * ESG.Drivers.SSCP) and for the PLC under test behind them, written from the stations' calls only.
 * Nothing opens a socket: SharkTcpClient and SharkUdpClient find the PLC by the address the station
 * passes, and every answer comes from the state PlcDevice keeps for it (accounts, run state, images,
 * files, MAC, clock, runtime, basic info, analogue inputs), shared by all client instances; the files sent
 * to its web directory are served by the board stand-in's web server (board/www).
 * The devices are described by sscpplc.txt in the working folder (see stubs/Sscp/sscpplc.txt).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ESG.Drivers.SSCP;
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;

namespace ESG.Drivers.SSCP
{
    /// <summary>One PLC as the SSCP clients see it; the devices are kept by "host:port".</summary>
    public class PlcDevice
    {
        public static readonly Dictionary<string, PlcDevice> Devices = Load("sscpplc.txt");

        public string Host = "192.168.1.10";
        public int Port = 12346;
        public byte Address = 1;
        public Dictionary<string, string> Accounts = new Dictionary<string, string>();
        public EvaluatorState State = EvaluatorState.Stopped;
        public byte[] ActiveImage, BootImage, BasicInfo;
        public ulong Mac;
        public TimeSpan RtcOffset;
        public string RuntimeVersion = "";                                      // set by sending a runtime to /sys/rt
        public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public byte[] Ranges = new byte[4];                                      // range code of each AI channel
        public Dictionary<string, int> Inputs = new Dictionary<string, int>();  // "mask/range" or "mask" -> ReadAI value

        /// <summary>Lines: "plc;host;port;address" starts a device (without one, 192.168.1.10:12346, address 1),
        /// then "account;user;password", "ai;mask;[range;]value" (mask and range hex).</summary>
        public static Dictionary<string, PlcDevice> Load(string path)
        {
            var devices = new List<PlcDevice>();
            PlcDevice d = null;
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string[] f = line.Split('#')[0].Trim().Split(';');
                if (f.Length < 2)
                    continue;
                if (f[0] == "plc")
                {
                    devices.Add(d = new PlcDevice { Host = f[1], Port = int.Parse(f[2]), Address = byte.Parse(f[3]) });
                    continue;
                }
                if (d == null)
                    devices.Add(d = new PlcDevice());
                if (f[0] == "account")
                    d.Accounts[f[1]] = f[2];
                else if (f[0] == "ai")
                    d.Inputs[string.Join("/", f.Skip(1).Take(f.Length - 2).Select(h => Convert.ToByte(h, 16).ToString("x2")))] = int.Parse(f[f.Length - 1]);
            }
            if (devices.Count == 0)
                devices.Add(new PlcDevice { Accounts = { ["admin"] = "rw" } });
            return devices.ToDictionary(p => p.Host + ":" + p.Port);
        }

        /// <summary>Whether the PLC has that account with that password.</summary>
        public bool Accepts(string user, string password) => Accounts.TryGetValue(user, out string known) && known == password;

        /// <summary>The "channel" driver: Range (1), CalibrateOffset (2), CalibrateSpan (3), UseRangesFromWeb (4),
        /// ReadAI (5) answering the value set for the mask (and the range of its lowest channel), big-endian.</summary>
        public byte[] ChannelCommand(byte[] request)
        {
            switch (request[0])
            {
                case 1:
                    Array.Copy(request, 1, Ranges, 0, 4);
                    return new byte[0];
                case 2:
                case 3:
                case 4:
                    return new byte[0];
                case 5:
                    int ch = 0;
                    while (ch < 3 && (request[1] >> ch & 1) == 0)
                        ch++;
                    int value;
                    if (!Inputs.TryGetValue(request[1].ToString("x2") + "/" + Ranges[ch].ToString("x2"), out value))
                        Inputs.TryGetValue(request[1].ToString("x2"), out value);
                    return new[] { (byte)(value >> 8), (byte)value };
                default:
                    throw new ArgumentException("Unknown channel driver command " + request[0]);
            }
        }
    }
}

namespace ESG.Drivers.SscpParser
{
    public enum EvaluatorState
    {
        Stopped = 0, Halted = 0, Config = 0, Idle = 0, PlcApplicationStopped = 0, NotLoadedPausedFlowchartErrors = 0,
        Commissioning = 1, RunInSimulation = 1, RunCommission = 1,
        Running = 2, PlcApplicationRunning = 2, PlcRunning = 2,
        Booting = 3, NoApplicationImage = 4, ProgramError = 5, Shutdown = 6
    }

    public enum RunMode { Normal = 0, Run = 0, StartFromScratch = 0, Commissioning = 1, Commission = 1, Halted = 2, Stop = 2 }

    public enum KnownFilesystemId { System, User }

    public class PlcStatistics
    {
        public EvaluatorState EvalState { get; set; }
    }

    public class PlcBasicInfo
    {
        public IPEndPoint EndPoint { get; set; }
        public ulong SerialNumber { get; set; }   // the MAC address
        public string RuntimeVersion { get; set; }
    }

    public static class ProtocolParser
    {
        public enum ChecksumType { None, Default, Dummy, Plain, Unsigned8BitSum, XorBytes, Crc, Crc16, Crc32, Ccitt }

        /// <summary>32-bit FNV-1 hash of the text's bytes (multiply, then xor).</summary>
        public static uint GetStringFNV1Hash32(string text) => Fnv1(System.Text.Encoding.UTF8.GetBytes(text));

        internal static uint Fnv1(byte[] data)
        {
            uint hash = 2166136261;
            foreach (byte b in data)
                hash = (hash * 16777619) ^ b;
            return hash;
        }
    }
}

namespace ESG.Drivers.SscpClient
{
    public interface IConnectionParameters
    {
        string RemoteHost { get; }
        int RemotePort { get; }
    }

    public class TcpConnectionParameters : IConnectionParameters
    {
        public TcpConnectionParameters(string remoteHost, int remotePort, bool option = false)
        {
            RemoteHost = remoteHost;
            RemotePort = remotePort;
        }
        public string RemoteHost { get; }
        public int RemotePort { get; }
    }

    public class UdpConnectionParameters : IConnectionParameters
    {
        public UdpConnectionParameters(string remoteHost, int remotePort, string localAddress, int localPort = 0)
        {
            RemoteHost = remoteHost;
            RemotePort = remotePort;
        }
        public string RemoteHost { get; }
        public int RemotePort { get; }
    }

    /// <summary>Finds the PLCs on the network: every device answers with its address, MAC and runtime.</summary>
    public class SharkUdpClient
    {
        private IConnectionParameters connection;

        public SharkUdpClient(int maxFrameSize, TimeSpan sendTimeout, TimeSpan receiveTimeout) { }

        public void Connect(IConnectionParameters parameters) => connection = parameters;

        public void Disconnect() => connection = null;

        public List<PlcBasicInfo> GetDevices(string user, string password, List<PlcBasicInfo> devices, CancellationToken ct = default(CancellationToken))
        {
            if (connection == null)
                throw new InvalidOperationException("Not connected");
            devices = devices ?? new List<PlcBasicInfo>();
            foreach (var d in PlcDevice.Devices.Values)
                devices.Add(new PlcBasicInfo { EndPoint = new IPEndPoint(IPAddress.Parse(d.Host), connection.RemotePort), SerialNumber = d.Mac, RuntimeVersion = d.RuntimeVersion });
            return devices;
        }
    }

    /// <summary>A session with one PLC: connect, log in, then control and load it.</summary>
    public class SharkTcpClient
    {
        /// <summary>The PLC's web server serves /d/web/ as the board stand-in's pages (board/www, stubs/Board/board.py).</summary>
        private const string WebDirectory = "/d/web/", WebFolder = "board/www";
        private PlcDevice device;
        private bool loggedIn;

        public SharkTcpClient(int maxFrameSize, TimeSpan sendTimeout = default(TimeSpan), TimeSpan receiveTimeout = default(TimeSpan),
                              ProtocolParser.ChecksumType checksum = default(ProtocolParser.ChecksumType))
        {
        }

        /// <summary>Nothing waits in-process, so the timeouts change nothing; allowed while disconnected.</summary>
        public void ChangeTimeouts(TimeSpan sendTimeout, TimeSpan receiveTimeout) { }

        public void Connect(IConnectionParameters parameters)
        {
            loggedIn = false;
            if (!PlcDevice.Devices.TryGetValue(parameters.RemoteHost + ":" + parameters.RemotePort, out device))
                throw new SocketException((int)SocketError.HostUnreachable);
        }

        public void Disconnect()
        {
            device = null;
            loggedIn = false;
        }

        public void Login(byte plcAddr, string user, string password, string option = "", byte option2 = 10)
        {
            loggedIn = false;
            if (!Plc(plcAddr, false).Accepts(user, password))
                throw new UnauthorizedAccessException("Login refused for user " + user);
            loggedIn = true;
        }

        public void LoginExtended(byte plcAddr, string user, string password, string option) => Login(plcAddr, user, password, option);

        public void Logout(byte plcAddr)
        {
            if (device == null)           // no session to end (FormE1_IEI001 logs out before its first connect)
                return;
            Plc(plcAddr);
            loggedIn = false;
        }

        public void GetPlcStatistics(byte plcAddr, out PlcStatistics stats) => stats = new PlcStatistics { EvalState = Plc(plcAddr).State };

        public void StopPlcApplication(byte plcAddr) => Plc(plcAddr).State = EvaluatorState.Stopped;

        public void StartPlcApplication(byte plcAddr, RunMode mode = RunMode.Normal, bool option = false, bool option2 = false)
        {
            var d = Plc(plcAddr);
            if (d.ActiveImage == null)
                throw new InvalidOperationException("No application image");
            d.State = mode == RunMode.Commissioning ? EvaluatorState.Commissioning : mode == RunMode.Halted ? EvaluatorState.Stopped : EvaluatorState.Running;
        }

        /// <summary>Makes the image last sent to /sys/sexm the application; false when none was sent.</summary>
        public bool AcceptNewImage(byte plcAddr, bool option, bool option2)
        {
            var d = Plc(plcAddr);
            byte[] image;
            if (!d.Files.TryGetValue("/sys/sexm", out image))
                return false;
            d.ActiveImage = image;
            return true;
        }

        public void CreateBootProject(byte plcAddr, int option)
        {
            var d = Plc(plcAddr);
            d.BootImage = d.ActiveImage ?? throw new InvalidOperationException("No application image");
        }

        /// <summary>Stops the PLC and erases the application, the boot project, the basic info and every file
        /// but the runtime; MAC, clock and runtime stay.</summary>
        public bool ResetToFactoryDefaults(byte plcAddr)
        {
            var d = Plc(plcAddr);
            d.State = EvaluatorState.Stopped;
            d.ActiveImage = d.BootImage = d.BasicInfo = null;
            foreach (string path in d.Files.Keys.Where(p => p != "/sys/rt").ToList())
                d.Files.Remove(path);
            return true;
        }

        public bool SendData(byte plcAddr, Stream data, string remotePath, uint length, DateTime timestampUtc, CancellationToken ct = default(CancellationToken))
        {
            var d = Plc(plcAddr);
            byte[] content = new byte[length];
            for (int read = 0, n; read < length; read += n)
            {
                ct.ThrowIfCancellationRequested();
                if ((n = data.Read(content, read, (int)length - read)) == 0)
                    throw new EndOfStreamException("Stream shorter than " + length + " bytes");
            }
            d.Files[remotePath] = content;
            if (remotePath.StartsWith(WebDirectory))
            {
                string page = Path.Combine(WebFolder, remotePath.Substring(WebDirectory.Length));
                Directory.CreateDirectory(Path.GetDirectoryName(page));
                File.WriteAllBytes(page, content);
            }
            if (remotePath == "/sys/rt")
                d.RuntimeVersion = ProtocolParser.Fnv1(content).ToString("x8");
            return true;
        }

        /// <summary>System holds /sys/ (runtime and application), User the rest (/d/...).</summary>
        public bool FormatFileSystem(byte plcAddr, KnownFilesystemId fs)
        {
            var d = Plc(plcAddr);
            foreach (string path in d.Files.Keys.Where(p => p.StartsWith("/sys/") == (fs == KnownFilesystemId.System)).ToList())
                d.Files.Remove(path);
            if (fs == KnownFilesystemId.System)
            {
                d.ActiveImage = d.BootImage = null;
                d.State = EvaluatorState.Stopped;
            }
            return true;
        }

        public void ClearWebDirectory(byte plcAddr)
        {
            var d = Plc(plcAddr);
            foreach (string path in d.Files.Keys.Where(p => p.StartsWith(WebDirectory)).ToList())
                d.Files.Remove(path);
            if (Directory.Exists(WebFolder))
                foreach (FileSystemInfo entry in new DirectoryInfo(WebFolder).GetFileSystemInfos())
                {
                    if (entry is DirectoryInfo folder)
                        folder.Delete(true);
                    else
                        entry.Delete();
                }
        }

        public DateTime GetPlcUtcRtc(byte plcAddr) => DateTime.SpecifyKind(DateTime.UtcNow + Plc(plcAddr).RtcOffset, DateTimeKind.Utc);

        public void SetPlcUtcRtc(byte plcAddr, DateTime utc) => Plc(plcAddr).RtcOffset = utc - DateTime.UtcNow;

        public bool SetMacAddress(byte plcAddr, ulong mac)
        {
            Plc(plcAddr).Mac = mac;
            return true;
        }

        /// <summary>Writes the MAC and the configuration; 0 when done, 1 when the credentials are not the PLC's.</summary>
        public int SetBasicInfo(byte plcAddr, long mac, string user, string password, byte[] data)
        {
            var d = Plc(plcAddr);
            if (!d.Accepts(user, password))
                return 1;
            d.Mac = (ulong)mac;
            d.BasicInfo = data;
            return 0;
        }

        public void DriverCommand(byte plcAddr, uint driverId, byte[] request, out byte[] response, CancellationToken ct)
        {
            var d = Plc(plcAddr);
            if (driverId != ProtocolParser.GetStringFNV1Hash32("channel"))
                throw new ArgumentException("Unknown driver " + driverId.ToString("x8"));
            ct.ThrowIfCancellationRequested();
            response = d.ChannelCommand(request);
        }

        /// <summary>The connected PLC at that address; without a connection, a login or the right address it does not answer.</summary>
        private PlcDevice Plc(byte plcAddr, bool login = true)
        {
            if (device == null)
                throw new InvalidOperationException("Not connected");
            if (plcAddr != device.Address)
                throw new TimeoutException("No answer from PLC address " + plcAddr);
            if (login && !loggedIn)
                throw new UnauthorizedAccessException("Not logged in");
            return device;
        }
    }
}
