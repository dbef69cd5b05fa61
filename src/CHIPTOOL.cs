/*
 * Sets up a Beck IPC@CHIP module over the network with the CHIPTOOL utility named by the
 * CHIPTOOLsoftware setting: it finds the module by its MAC address and gives it the service IP
 * address (the iPLCIP setting, where the stations then reach it), writes its MAC addresses, or
 * updates its RTOS. The stations read the tool's log: "Success" after the MAC addresses,
 * "completed" after the update.
 */
namespace AutoTester3
{
    public class CHIPTOOL : ProgrammerTool
    {
        public bool SetIP(string mac)
        {
            return Run("CHIPTOOLsoftware", "setip " + mac + " " + new FindSettings().FindValueOf("iPLCIP")) == 0;
        }

        /// <summary>
        /// Starts writing the MAC addresses and returns at once: the station powers the module up
        /// only afterwards, reads the log and then ends the tool.
        /// </summary>
        public void SetMAC(string console, string mactail, string mac1, string mac2, string interfaceid)
        {
            Start("CHIPTOOLsoftware", "setmac \"" + console + "\" " + mactail + " " + mac1 + " " + mac2 + " \"" + interfaceid + "\"");
        }

        public void Program(string mac, string file)
        {
            Run("CHIPTOOLsoftware", "program " + mac + " \"" + file + "\"");
        }

        public string GetLog()
        {
            lock (output) return output.ToString();
        }
    }
}
