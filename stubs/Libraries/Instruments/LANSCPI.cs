/*
 * Stands in for the library scpioverlan.LANSCPI: SCPI text lines over a raw TCP socket, as the stations use it
 * for the RIGOL DP832A supply (port 5555) and the Agilent 34410A multimeter (port 5025). writeLine sends the
 * command with a line feed; readLine returns the next answer line without its terminator, or what came before
 * the reply timeout ("" when the instrument sent nothing, e.g. after a command that has no answer).
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace scpioverlan
{
    public class LANSCPI
    {
        private const int ReplyTimeout = 2000; // ms
        private TcpClient client;
        private NetworkStream stream;

        public void Connect(string host, int port)
        {
            Close();
            client = new TcpClient();
            client.Connect(host, port);
            client.ReceiveTimeout = ReplyTimeout;
            client.SendTimeout = ReplyTimeout;
            stream = client.GetStream();
        }

        public void writeLine(string cmd)
        {
            byte[] data = Encoding.ASCII.GetBytes(cmd + "\n");
            Stream().Write(data, 0, data.Length);
        }

        public string readLine()
        {
            var line = new StringBuilder();
            try
            {
                int b;
                while ((b = Stream().ReadByte()) >= 0 && b != '\n')
                    line.Append((char)b);
            }
            catch (IOException) { } // reply timeout: what came so far
            return line.ToString().TrimEnd('\r');
        }

        private NetworkStream Stream() => stream ?? throw new InvalidOperationException("SCPI: přístroj není připojen");

        public void Close()
        {
            client?.Close();
            client = null;
            stream = null;
        }
    }
}
