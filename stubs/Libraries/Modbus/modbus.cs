/*
 * Stands in for the library Modbus_Poll_CS.modbus: a Modbus RTU master on a serial port that talks to the
 * fixture's modules and the board under test. Function 3 (read holding registers) and 16 (write multiple
 * registers) with CRC-16 and a reply timeout, written from the stations' calls and the public Modbus
 * specification. readerror/writeerror tell how the last read/write ended, modbusStatus says why.
 * ReadFunction/WriteFunction/MaskWriteFunction take 1-based registers, as the stations' own helpers do.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace Modbus_Poll_CS
{
    public class modbus
    {
        private const int ReplyTimeout = 500; // ms of silence after which a unit counts as not answering
        private readonly SerialPort sp = new SerialPort();

        public string modbusStatus { get; private set; } = "";
        public bool readerror { get; private set; }
        public bool writeerror { get; private set; }

        public bool Open(string portName, int baudRate, int dataBits, Parity parity, StopBits stopBits)
        {
            try
            {
                if (sp.IsOpen)
                    sp.Close();
                sp.PortName = portName;
                sp.BaudRate = baudRate;
                sp.DataBits = dataBits;
                sp.Parity = parity;
                sp.StopBits = stopBits;
                sp.ReadTimeout = ReplyTimeout;
                sp.WriteTimeout = ReplyTimeout;
                sp.Open();
                modbusStatus = portName + " opened successfully";
                return true;
            }
            catch (Exception ex)
            {
                modbusStatus = "Error opening " + portName + ": " + ex.Message;
                return false;
            }
        }

        public void Close()
        {
            try
            {
                if (sp.IsOpen)
                {
                    sp.Close();
                    modbusStatus = sp.PortName + " closed successfully";
                }
            }
            catch (Exception ex)
            {
                modbusStatus = "Error closing " + sp.PortName + ": " + ex.Message;
            }
        }

        // Function 3: reads `registers` holding registers from `start` (0-based) into values.
        public void SendFc3(byte address, ushort start, ushort registers, ref ushort[] values)
        {
            readerror = true;
            byte[] reply = Transact(new byte[] { address, 3, (byte)(start >> 8), (byte)start, (byte)(registers >> 8), (byte)registers, 0, 0 }, 5 + 2 * registers);
            if (reply == null)
                return;
            if (reply[2] != 2 * registers)
            {
                modbusStatus = "Read error: unit " + address + " sent " + reply[2] + " data bytes";
                return;
            }
            if (values == null || values.Length < registers)
                values = new ushort[registers];
            for (int i = 0; i < registers; i++)
                values[i] = (ushort)(reply[3 + 2 * i] << 8 | reply[4 + 2 * i]);
            readerror = false;
            modbusStatus = "Read successful";
        }

        // Function 16: writes `registers` values to the holding registers from `start` (0-based).
        public void SendFc16(byte address, ushort start, ushort registers, ushort[] values)
        {
            writeerror = true;
            byte[] request = new byte[9 + 2 * registers];
            request[0] = address;
            request[1] = 16;
            request[2] = (byte)(start >> 8);
            request[3] = (byte)start;
            request[4] = (byte)(registers >> 8);
            request[5] = (byte)registers;
            request[6] = (byte)(2 * registers);
            for (int i = 0; i < registers; i++)
            {
                request[7 + 2 * i] = (byte)(values[i] >> 8);
                request[8 + 2 * i] = (byte)values[i];
            }
            byte[] reply = Transact(request, 8);
            if (reply == null)
                return;
            writeerror = false;
            modbusStatus = "Write successful";
        }

        public void ReadFunction(byte address, ushort register, TextBox log, ref ushort[] values)
        {
            SendFc3(address, (ushort)(register - 1), 1, ref values);
            if (readerror)
                log.AppendText(DateTime.Now.ToString() + ": MODBUS READ ERROR! Address:" + address + " Register:" + register + " " + modbusStatus + "\r\n");
        }

        public void WriteFunction(byte address, ushort register, ushort value, TextBox log)
        {
            SendFc16(address, (ushort)(register - 1), 1, new ushort[] { value });
            if (writeerror)
                log.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address + " Register:" + register + " Value:" + value + " " + modbusStatus + "\r\n");
        }

        // Reads the register, replaces the bits set in mask by those of value, writes it back;
        // when the read fails nothing is written.
        public void MaskWriteFunction(byte address, ushort register, ushort mask, ushort value, TextBox log)
        {
            ushort[] current = new ushort[1];
            ReadFunction(address, register, log, ref current);
            if (readerror)
            {
                writeerror = true;
                return;
            }
            WriteFunction(address, register, (ushort)((current[0] & ~mask) | (value & mask)), log);
        }

        // Sends the request (CRC appended) and returns the reply of replyLength bytes, or null with
        // modbusStatus telling why: port not open, timeout, CRC error, exception reply.
        private byte[] Transact(byte[] request, int replyLength)
        {
            if (!sp.IsOpen)
            {
                modbusStatus = "Serial port not open";
                return null;
            }
            ushort crc = Crc(request, request.Length - 2);
            request[request.Length - 2] = (byte)crc;
            request[request.Length - 1] = (byte)(crc >> 8);
            byte[] reply = new byte[replyLength];
            try
            {
                sp.DiscardInBuffer();
                sp.Write(request, 0, request.Length);
                Receive(reply, 0, 5);
                if ((reply[1] & 0x80) != 0)
                    replyLength = 5;
                else
                    Receive(reply, 5, replyLength - 5);
            }
            catch (TimeoutException)
            {
                modbusStatus = "Timeout: no reply from unit " + request[0];
                return null;
            }
            catch (Exception ex)
            {
                modbusStatus = "Error: " + ex.Message;
                return null;
            }
            crc = Crc(reply, replyLength - 2);
            if (reply[replyLength - 2] != (byte)crc || reply[replyLength - 1] != (byte)(crc >> 8))
            {
                modbusStatus = "CRC error in the reply of unit " + request[0];
                return null;
            }
            if (reply[0] != request[0] || (reply[1] & 0x7F) != request[1])
            {
                modbusStatus = "Unexpected reply: unit " + reply[0] + " function " + reply[1];
                return null;
            }
            if ((reply[1] & 0x80) != 0)
            {
                modbusStatus = "Modbus exception " + reply[2] + " from unit " + request[0];
                return null;
            }
            return reply;
        }

        private void Receive(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = sp.Read(buffer, offset, count);
                offset += n;
                count -= n;
            }
        }

        private static ushort Crc(byte[] data, int length)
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
