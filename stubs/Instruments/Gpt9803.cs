/*
 * Stands in for the GW Instek GPT-9803 hipot tester on InstekGPTPort, as src/Instek_GPT/InstekGPT.cs drives it.
 * It keeps the manual test's settings (MANU:EDIT:MODE, MANU:RTIM s, MANU:ACW:VOLT kV, MANU:ACW:CHISet mA,
 * MANU:ACW:TTIM s, MANU:ACW:FREQ Hz), runs a test from FUNC:TEST ON for ramp + test time and reports on MEAS?
 * "<mode>,<TEST |PASS |HIGH |STOP >,<kV>kV,<mA> mA,T=<s>S". The current is the test voltage across the board's
 * insulation, set in gpt9803.txt in the working folder, read at each test: "impedance;10" = 10 Mohm between the
 * test leads (no line: no board connected, 0 mA). A current above CHISet ends the test with HIGH once the ramp
 * is done. "interlock;open" keeps a test from starting: FUNC:TEST? then answers TEST OFF and the reason.
 */
using System;
using System.Collections.Generic;

namespace Instruments
{
    class Gpt9803
    {
        private const string StateFile = "gpt9803.txt";
        private readonly Dictionary<string, double> set = new Dictionary<string, double>
        {
            ["MANU:RTIM"] = 0.1, ["MANU:ACW:VOLT"] = 1.5, ["MANU:ACW:CHISET"] = 10, ["MANU:ACW:TTIM"] = 1, ["MANU:ACW:FREQ"] = 50,
        };
        private string mode = "ACW", status = "STOP ";
        private DateTime? started;
        private double seconds, kilovolts, milliamps;

        public string Handle(string line)
        {
            string cmd = line.ToUpperInvariant();
            int space = cmd.IndexOf(' ');
            string head = space < 0 ? cmd : cmd.Substring(0, space), arg = space < 0 ? "" : cmd.Substring(space + 1).Trim();
            switch (head)
            {
                case "*IDN?":
                    return "GPT-9803 ,GEQ000001,V1.00";
                case "MANU:EDIT:MODE":
                    mode = arg;
                    return null;
                case "FUNC:TEST":
                    started = arg == "ON" && !InterlockOpen() ? DateTime.Now : (DateTime?)null;
                    return null;
                case "FUNC:TEST?":
                    return started != null ? "TEST ON" : "TEST OFF" + (InterlockOpen() ? "\nInterLock Key Open" : "");
                case "MEAS?":
                    Measure();
                    return string.Format("{0,-4},{1},{2}kV,{3} mA,T={4}S", mode, status,
                        Program.Text(kilovolts, "0.000"), Program.Text(milliamps, "00.000"), Program.Text(seconds, "000.0"));
            }
            if (set.ContainsKey(head))
            {
                set[head] = Program.Num(arg);
                return null;
            }
            return Program.Unknown("GPT-9803", line);
        }

        private static bool InterlockOpen() => Program.State(StateFile, "interlock")?[0].ToLowerInvariant() == "open";

        private void Measure()
        {
            if (started == null)
                return; // the last test's reading stays on the display
            double ramp = set["MANU:RTIM"], t = (DateTime.Now - started.Value).TotalSeconds;
            string[] board = Program.State(StateFile, "impedance");
            kilovolts = set["MANU:ACW:VOLT"] * Math.Min(1, t / Math.Max(ramp, 1e-3));
            milliamps = board == null ? 0 : kilovolts / Program.Num(board[0]); // kV / Mohm = mA
            seconds = Math.Max(0, Math.Min(t - ramp, set["MANU:ACW:TTIM"]));
            bool high = t >= ramp && milliamps > set["MANU:ACW:CHISET"];
            status = high ? "HIGH " : t < ramp + set["MANU:ACW:TTIM"] ? "TEST " : "PASS ";
            if (status != "TEST ")
                started = null;
        }
    }
}
