/*
 * Stands in for the GW Instek AC/DC power source on GWInstekPort: it keeps every setting the stations send
 * (MODE, VOLT:RANG, CURR:LIM:AVE, VOLT:OFFS, VOLT, OUTP) and answers the query of a setting with its value.
 */
using System.Collections.Generic;

namespace Instruments
{
    class GwInstekAc
    {
        private readonly Dictionary<string, string> settings = new Dictionary<string, string> { ["OUTP"] = "OFF" };

        public string Handle(string line)
        {
            string cmd = line.ToUpperInvariant().TrimStart(':');
            if (cmd.EndsWith("?"))
                return settings.TryGetValue(cmd.TrimEnd('?'), out string value) ? value : Program.Unknown("GW Instek", line);
            int space = cmd.IndexOf(' ');
            if (space < 0)
                return Program.Unknown("GW Instek", line);
            settings[cmd.Substring(0, space)] = cmd.Substring(space + 1).Trim();
            return null;
        }
    }
}
