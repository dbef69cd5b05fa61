/*
 * Stands in for the RIGOL DP832A three-channel power supply (SCPI, the same on LAN and on its serial link): it
 * keeps each channel's set voltage, current limit and output state and measures from them and the load the
 * board puts on each channel. The load is set in dp832a.txt in the working folder, read at each measurement:
 * "CH1;240" = 240 ohm on channel 1, "CH1;0.65W" = a board drawing 0.65 W at any voltage; a channel without a line
 * has nothing connected. A load that would draw more
 * than the current limit puts the channel into constant current, with the voltage dropping to limit x load.
 * For the board's stand-ins alone (the instrument has no such query), "OUTP:SWIT? CH1" tells how often the channel
 * was switched on: they ask the supply a few times a second and would miss a dropout shorter than that.
 */
using System.Text.RegularExpressions;

namespace Instruments
{
    class Dp832a
    {
        private const string StateFile = "dp832a.txt";
        private static readonly Regex Command = new Regex(@"^:?(?:SOUR(?:CE)?(\d):)?(\S+)\s*(.*)$");
        private readonly double[] volt = new double[4], curr = { 0, 1, 1, 1 };
        private readonly bool[] on = new bool[4];
        private readonly int[] switchedOn = new int[4];
        private int selected = 1;

        public string Handle(string line)
        {
            var m = Command.Match(line.ToUpperInvariant());
            int ch = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) : selected;
            string[] args = m.Groups[3].Value.Split(',');
            switch (m.Groups[2].Value)
            {
                case "*IDN?":
                    return "RIGOL TECHNOLOGIES,DP832A,DP8A000000001,00.01.16";
                case "INST": case "INST:SEL": case "INST:NSEL":
                    selected = Channel(args[0]);
                    return null;
                case "VOLT":
                    volt[ch] = Program.Num(args[0]);
                    return null;
                case "CURR":
                    curr[ch] = Program.Num(args[0]);
                    return null;
                case "APPL":
                    ch = Channel(args[0]);
                    volt[ch] = Program.Num(args[1]);
                    if (args.Length > 2)
                        curr[ch] = Program.Num(args[2]);
                    return null;
                case "OUTP":
                    ch = args.Length > 1 ? Channel(args[0]) : selected;
                    bool now = args[args.Length - 1].Trim() == "ON";
                    if (now && !on[ch])
                        switchedOn[ch]++;
                    on[ch] = now;
                    return null;
                case "OUTP:SWIT?":
                    return switchedOn[Channel(args[0])].ToString();
                case "OUTP?":
                    return on[Channel(args[0])] ? "ON" : "OFF";
                case "MEAS:VOLT?":
                    return Program.Text(Measure(Channel(args[0]), out _), "0.000");
                case "MEAS:CURR?":
                    Measure(Channel(args[0]), out double amps);
                    return Program.Text(amps, "0.0000");
                case "MEAS:POWE?":
                    return Program.Text(Measure(Channel(args[0]), out double i) * i, "0.000");
                case "SYST:LOC": case "SYST:REM": case "SYST:BEEP": case "SYST:BEEP:IMM":
                    return null; // front panel back to local / remote, beep: nothing to measure
            }
            return Program.Unknown("DP832A", line);
        }

        // "CH2" (or "2") names a channel; nothing means the selected one
        private int Channel(string arg)
        {
            arg = arg.Trim();
            return arg == "" ? selected : int.Parse(arg.Replace("CH", ""));
        }

        // output voltage of a channel, and its current through the board's load
        private double Measure(int ch, out double amps)
        {
            amps = 0;
            if (!on[ch])
                return 0;
            string[] load = Program.State(StateFile, "CH" + ch);
            double ohms = load == null ? double.PositiveInfinity : Program.Num(load[0].TrimEnd('W'));
            if (load != null && load[0].EndsWith("W")) // a board that draws that power at any voltage (switching regulator)
                ohms = volt[ch] > 0 ? volt[ch] * volt[ch] / ohms : double.PositiveInfinity;
            amps = volt[ch] / ohms;
            if (amps <= curr[ch])
                return volt[ch];
            amps = curr[ch];
            return curr[ch] * ohms;
        }
    }
}
