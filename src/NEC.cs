/*
 * Programs an NEC 78K processor through the MINICUBE2: the firmware of a board designator comes
 * from the server's firmware table, and the programming script named by the NECsoftware setting
 * writes it with the device parameter file (procesortype). The script's exit codes: 1 programmed,
 * 0 no processor connected, 2 programming software (or file) not found, 3 programmer error,
 * others a script error.
 */
namespace AutoTester3
{
    public class NEC : ProgrammerTool
    {
        public int exitcode = -1;
        public string lastfirmware = "", procesortype = "";

        public void FoundFW(string designator)
        {
            FindFirmware(designator, "", out lastfirmware, out _, out procesortype);
        }

        public void Upload(string procesortype, string file)
        {
            exitcode = Run("NECsoftware", "\"" + procesortype + "\" \"" + file + "\"");
        }
    }
}
