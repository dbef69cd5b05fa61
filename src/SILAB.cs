/*
 * Programs a Silicon Labs 8051 (C8051, EFM8) through its USB debug adapter: the firmware of a
 * board designator comes from the server's firmware table, and the flash utility named by the
 * SILABsoftware setting downloads it through the adapter with the given serial number. Exit code
 * 0 means programmed; the stations explain the others (1 file error, 2 COM port error, ...).
 */
namespace AutoTester3
{
    public class SILAB : ProgrammerTool
    {
        public int exitcode = -1;
        public string lastfirmware = "", fwid = "";

        public void FoundFW(string designator)
        {
            FindFirmware(designator, "", out lastfirmware, out fwid, out _);
        }

        public void UploadCMD(string adapter, string file)
        {
            exitcode = Run("SILABsoftware", "DownloadUSB -R \"" + file + "\" " + adapter + " 0 0");
        }
    }
}
