/*
 * Stands in for the "minimalistic" Telnet client the stations use (MinimalisticTelnet.TelnetConnection):
 * a TCP connection to the board's Telnet server (RFC 854). It answers the server's option requests with
 * refusals, logs in at the "...:" prompts and reads and writes lines. Written from the callers.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MinimalisticTelnet
{
    public class TelnetConnection
    {
        private const byte IAC = 255, DONT = 254, DO = 253, WONT = 252, WILL = 251, SB = 250, SE = 240;
        private readonly TcpClient tcpSocket;

        public TelnetConnection(string host, int port)
        {
            tcpSocket = new TcpClient(host, port);
        }

        public bool IsConnected => tcpSocket.Connected;

        /// <summary>Answers the login and password prompts and returns all the server wrote, up to the
        /// prompt after the password (or what came within timeoutMs).</summary>
        public string Login(string user, string password, int timeoutMs)
        {
            Func<string, bool> prompt = s => s.TrimEnd().EndsWith(":");
            string text = ReadUntil(prompt, timeoutMs);
            if (!prompt(text))
                return text;
            WriteLine(user);
            string reply = ReadUntil(prompt, timeoutMs);
            text += reply;
            if (!prompt(reply))
                return text;
            WriteLine(password);
            return text + ReadUntil(s => s.TrimEnd().EndsWith(">") || s.TrimEnd().EndsWith("#") || s.TrimEnd().EndsWith("$"), timeoutMs);
        }

        public void WriteLine(string cmd)
        {
            byte[] data = Encoding.ASCII.GetBytes(cmd + "\r\n");
            tcpSocket.GetStream().Write(data, 0, data.Length);
        }

        /// <summary>What the server has sent so far, waiting a moment when nothing is there yet.</summary>
        public string Read()
        {
            if (!tcpSocket.Connected)
                return "";
            StringBuilder sb = new StringBuilder();
            do
            {
                ParseTelnet(sb);
                Thread.Sleep(100);
            } while (tcpSocket.Available > 0);
            return sb.ToString();
        }

        private string ReadUntil(Func<string, bool> done, int timeoutMs)
        {
            StringBuilder sb = new StringBuilder();
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!done(sb.ToString()) && DateTime.Now < end && tcpSocket.Connected)
            {
                if (tcpSocket.Available == 0)
                    Thread.Sleep(20);
                ParseTelnet(sb);
            }
            return sb.ToString();
        }

        /// <summary>Takes the bytes available: text goes to sb, option requests are refused.</summary>
        private void ParseTelnet(StringBuilder sb)
        {
            NetworkStream stream = tcpSocket.GetStream();
            while (tcpSocket.Available > 0)
            {
                int b = stream.ReadByte();
                if (b != IAC)
                {
                    if (b >= 0)
                        sb.Append((char)b);
                    continue;
                }
                int verb = stream.ReadByte();
                if (verb == IAC)
                {
                    sb.Append((char)IAC);
                }
                else if (verb == DO || verb == DONT || verb == WILL || verb == WONT)
                {
                    int option = stream.ReadByte();
                    if (verb == DO || verb == WILL)
                        stream.Write(new byte[] { IAC, (byte)(verb == DO ? WONT : DONT), (byte)option }, 0, 3);
                }
                else if (verb == SB)
                {
                    int prev = 0, c;
                    while ((c = stream.ReadByte()) >= 0 && !(prev == IAC && c == SE))
                        prev = c;
                }
            }
        }
    }
}
