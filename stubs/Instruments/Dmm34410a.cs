/*
 * Stands in for the Agilent 34410A multimeter on LAN: it answers *IDN? and MEAS:<function>? with what its input
 * sees, set per function in 34410a.txt in the working folder, read at each measurement ("CURR:DC;0.0052" =
 * 5.2 mA DC through the current input); a function without a line reads 0. SYST:LOCK:REL frees the front panel.
 */
namespace Instruments
{
    class Dmm34410a
    {
        private const string StateFile = "34410a.txt";

        public string Handle(string line)
        {
            string cmd = line.ToUpperInvariant().TrimStart(':');
            if (cmd == "*IDN?")
                return "Agilent Technologies,34410A,MY00000001,2.35-2.35-0.09-46-09";
            if (cmd.StartsWith("MEAS:") && cmd.EndsWith("?"))
            {
                string[] input = Program.State(StateFile, cmd.Substring(5, cmd.Length - 6));
                return Program.Text(input == null ? 0 : Program.Num(input[0]), "+0.00000000E+00;-0.00000000E+00");
            }
            if (cmd.StartsWith("SYST:LOCK"))
                return null;
            return Program.Unknown("34410A", line);
        }
    }
}
