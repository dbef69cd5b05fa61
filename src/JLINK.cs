/*
 * Programs through SEGGER J-Link with J-Flash: the firmware of a board designator comes from the
 * server's firmware table (its folder, or a subfolder of it such as RT_BOOTLDR), and J-Flash,
 * named by the JFlashsoftware setting, flashes it with the .jflash project at the start address.
 * Exit code 0 means programmed.
 */
namespace AutoTester3
{
    public class JLINK : ProgrammerTool
    {
        public int exitcode = -1;
        public string lastfirmware = "";

        public void FoundFW(string designator, string subfolder)
        {
            FindFirmware(designator, subfolder, out lastfirmware, out _, out _);
        }

        public void UploadCMD(string project, string file, string startaddress)
        {
            exitcode = Run("JFlashsoftware", "-openprj\"" + project + "\" -open\"" + file + "\"," + startaddress + " -auto -exit");
        }
    }
}
