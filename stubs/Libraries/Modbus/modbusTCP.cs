/*
 * Stands in for the library ModbusTCP.modbusTCP: a Modbus TCP client that reads holding registers
 * (function 3) of the board under test, written from the stations' calls and the public Modbus
 * specification. A read that fails leaves zeros in the registers asked for.
 */
using System;
using System.Net.Sockets;

namespace ModbusTCP
{
    public class modbusTCP
    {
        private TcpClient client;
        private ushort transaction;

        public void Connect(string ip, int port)
        {
            Close();
            try
            {
                client = new TcpClient();
                client.ReceiveTimeout = 2000;
                client.SendTimeout = 2000;
                client.Connect(ip, port);
            }
            catch (Exception)
            {
                Close();
            }
        }

        // Function 3: reads `registers` holding registers from `start` into values.
        public void SendFc3(byte address, ushort start, ushort registers, ref ushort[] values)
        {
            if (values == null || values.Length < registers)
                values = new ushort[registers];
            Array.Clear(values, 0, registers);
            if (client == null)
                return;
            transaction++;
            byte[] request = { (byte)(transaction >> 8), (byte)transaction, 0, 0, 0, 6, address, 3,
                               (byte)(start >> 8), (byte)start, (byte)(registers >> 8), (byte)registers };
            byte[] reply = new byte[9 + 2 * registers];
            try
            {
                NetworkStream stream = client.GetStream();
                stream.Write(request, 0, request.Length);
                if (!ReadExactly(stream, reply, 0, 9) || reply[7] != 3 || !ReadExactly(stream, reply, 9, reply.Length - 9))
                    return; // closed, or an exception reply
            }
            catch (Exception)
            {
                return;
            }
            if (reply[0] != request[0] || reply[1] != request[1] || reply[8] != 2 * registers)
                return;
            for (int i = 0; i < registers; i++)
                values[i] = (ushort)(reply[9 + 2 * i] << 8 | reply[10 + 2 * i]);
        }

        private static bool ReadExactly(NetworkStream stream, byte[] buffer, int offset, int count)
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

        public void Close()
        {
            if (client != null)
                client.Close();
            client = null;
        }
    }
}
