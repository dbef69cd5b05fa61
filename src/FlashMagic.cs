/*
 * Programs an NXP LPC processor over its serial ISP with Flash Magic: the firmware of a board
 * designator comes from the server's firmware table, and Flash Magic's command line, named by the
 * FlashMagicsoftware setting, writes the hex file to the device on the given COM port. Exit code 0
 * means programmed.
 */
namespace AutoTester3
{
    public class FlashMagic : ProgrammerTool
    {
        public int exitcode = -1;
        public string lastfirmware = "";

        public void FoundFW(string designator)
        {
            FindFirmware(designator, "", out lastfirmware, out _, out _);
        }

        public void UploadCMD(string device, string oscillator, string x, string com, string baudrate, string file)
        {
            exitcode = Run("FlashMagicsoftware", "COM(" + com + ", " + baudrate + ") DEVICE(" + device + ", " + oscillator + ", " + x +
                ") HEXFILE(\"" + file + "\", NOCHECKSUMS, NOFILL, PROTECTISP)");
        }
    }
}
