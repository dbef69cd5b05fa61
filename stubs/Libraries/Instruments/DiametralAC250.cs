/*
 * Stands in for DIAMETRAL_ac250.DiametralAC250, the driver of the Diametral AC250 programmable AC source on a
 * serial port, which can't be had here: a plain source that keeps its connection, output and voltage and
 * answers from them; nothing goes out on the port. What it feeds the board is shown in diametralac250.txt in the
 * working folder ("output;on|off", "voltage;<V>"), where the board's stand-ins see their power.
 */
using System.IO;

namespace DIAMETRAL_ac250
{
    public class DiametralAC250
    {
        private readonly string portName;
        private readonly int baudRate;
        private bool connected, output;
        private int voltage;

        public DiametralAC250(string portName, int baudRate)
        {
            this.portName = portName;
            this.baudRate = baudRate;
        }

        public bool Connect() => connected = portName != "" && baudRate > 0;

        // true when the port closes with nothing live on the output
        public bool Disconnect()
        {
            bool safe = connected && !(output && voltage > 0);
            connected = false;
            return safe;
        }

        public void SetOut(bool on)
        {
            output = connected && on;
            Show();
        }

        public void SetVoltage(int volts)
        {
            if (connected)
                voltage = volts;
            Show();
        }

        private void Show() => File.WriteAllText("diametralac250.txt", "output;" + (output ? "on" : "off") + "\nvoltage;" + voltage + "\n");
    }
}
