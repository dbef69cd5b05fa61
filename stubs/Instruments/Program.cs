/*
 * Stands in for the instruments on the test stations' bench: the RIGOL DP832A supply on TCP 5555 and on its
 * serial link COM6, the Agilent 34410A multimeter on TCP 5025, the GW Instek AC source on COM30 and the GW Instek
 * GPT-9803 hipot tester on COM32. Runs in the program's working folder, where up.sh has made the serial links
 * (socat: the program opens COMx, this process COMx.dev) and where the instruments' state files lie.
 * Usage: mono Instruments.exe [DP832A TCP port [34410A TCP port]]
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Instruments
{
    static class Program
    {
        static void Main(string[] args)
        {
            var rigol = new Dp832a();
            Tcp(args.Length > 0 ? int.Parse(args[0]) : 5555, rigol.Handle);
            Tcp(args.Length > 1 ? int.Parse(args[1]) : 5025, new Dmm34410a().Handle);
            Serial("COM6.dev", rigol.Handle, "\n");
            Serial("COM30.dev", new GwInstekAc().Handle, "\n");
            Serial("COM32.dev", new Gpt9803().Handle, "\r\n");
            Console.WriteLine("Instruments listening");
            Thread.Sleep(Timeout.Infinite);
        }

        static void Tcp(int port, Func<string, string> handle)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Run(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    Run(() => Talk(client.GetStream(), client.GetStream(), handle, "\n"));
                }
            });
        }

        static void Serial(string link, Func<string, string> handle, string eol)
        {
            // separate streams: Mono's FileStream sends read-buffered bytes back out with a write
            var input = new FileStream(link, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            var output = new FileStream(link, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            Run(() => Talk(input, output, handle, eol));
        }

        static void Run(ThreadStart work) => new Thread(work) { IsBackground = true }.Start();

        // One command per line ('\r' and empty lines ignored); an answer (lines joined by '\n') goes back
        // with the instrument's line end.
        static void Talk(Stream input, Stream output, Func<string, string> handle, string eol)
        {
            var line = new StringBuilder();
            try
            {
                int b;
                while ((b = input.ReadByte()) >= 0)
                {
                    if (b != '\n')
                    {
                        line.Append((char)b);
                        continue;
                    }
                    string cmd = line.ToString().Trim();
                    line.Clear();
                    if (cmd == "")
                        continue;
                    string answer;
                    lock (handle.Target) // one command at a time per instrument
                    {
                        try { answer = handle(cmd); }
                        catch (Exception) { answer = null; Console.Error.WriteLine("chybný příkaz: " + cmd); }
                    }
                    if (answer == null)
                        continue;
                    byte[] data = Encoding.ASCII.GetBytes(answer.Replace("\n", eol) + eol);
                    output.Write(data, 0, data.Length);
                    output.Flush();
                }
            }
            catch (IOException) { }
            input.Dispose();
            output.Dispose();
        }

        // The values after "key;" on the line of a state file (in the working folder) that starts with key,
        // or null when there is no such file or line.
        public static string[] State(string file, string key)
        {
            if (!File.Exists(file))
                return null;
            return File.ReadAllLines(file).Select(l => l.Split(';'))
                .LastOrDefault(p => p.Length > 1 && p[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase)) // the last line wins
                ?.Skip(1).Select(v => v.Trim()).ToArray();
        }

        public static double Num(string text) => double.Parse(text.Trim().Replace(',', '.'), CultureInfo.InvariantCulture);

        public static string Text(double value, string format) => value.ToString(format, CultureInfo.InvariantCulture);

        public static string Unknown(string instrument, string cmd)
        {
            Console.Error.WriteLine(instrument + ": neznámý příkaz " + cmd);
            return null;
        }
    }
}
