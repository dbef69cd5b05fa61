/*
 * Programs an STM32 through ST-LINK: the firmware of a board designator comes from the server's
 * firmware table, and the tool named by the STlinksoftware setting flashes the file with the
 * options the station gives before and after it (the same command line the stations that start
 * the tool themselves use: -P "file" address). Exit code 0 means programmed.
 */
namespace AutoTester3
{
    public class STLINK : ProgrammerTool
    {
        public int exitcode = -1;
        public string lastfirmware = "";

        public void FoundFW(string designator)
        {
            FindFirmware(designator, "", out lastfirmware, out _, out _);
        }

        public void UploadCMD(string file, string preargs, string postargs)
        {
            exitcode = Run("STlinksoftware", preargs + " \"" + file + "\" " + postargs);
        }

        public void DeleteTempFolder()
        {
            // The tool is given the station's own copy of the firmware, so there is no folder of
            // this object to remove.
        }
    }
}
