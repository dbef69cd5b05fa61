/*
 * Programs a Renesas processor (RL78, RH850) through the E1 emulator with the Renesas Flash
 * Programmer: the firmware of a board designator comes from the server's firmware table, and the
 * programmer's console, named by the RFPsoftware setting, writes it with the .rpj project. Exit
 * code 0 means programmed, and the tool's log, which the stations show, says
 * "Autoprocedure(E.P) PASS".
 */
using System;
using System.IO;

namespace AutoTester3
{
    public class RenesasE1 : ProgrammerTool
    {
        public int exitcode = -1;
        public string lastfirmware = "", fwid = "", procesortype = "";
        private string tempfolder = "";

        public void FoundFW(string designator)
        {
            FindFirmware(designator, "", out lastfirmware, out fwid, out procesortype);
        }

        /// <summary>
        /// Writes the file with the project; target (processor type or designator) only names it.
        /// </summary>
        public bool UploadCMD(string file, string project, string target)
        {
            exitcode = Run("RFPsoftware", "\"" + project + "\" /silent /file \"" + file + "\"");
            return exitcode == 0;
        }

        /// <summary>
        /// Writes the file with the project that lies beside it: a copy in a temp folder of this
        /// object, pointed at the Renesasport port as the stations do with their copies.
        /// </summary>
        public bool UploadCMDnew(string file)
        {
            string folder = file.Substring(0, Math.Max(0, file.LastIndexOfAny(new[] { '\\', '/' })));
            string[] projects = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.rpj") : new string[0];
            if (projects.Length == 0)
            {
                lock (output) output.Append("Nebyl nalezen projekt *.rpj ve složce " + folder + "\r\n");
                exitcode = 1;
                return false;
            }
            tempfolder = Path.Combine(Path.GetTempPath(), "RenesasE1_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(tempfolder);
            string project = Path.Combine(tempfolder, Path.GetFileName(projects[0]));
            string data = File.ReadAllText(projects[0]);
            if (data.Contains("COM"))
            {
                data = data.Replace(data.Substring(data.IndexOf("COM"), 4), new FindSettings().FindValueOf("Renesasport"));
            }
            File.WriteAllText(project, data);
            return UploadCMD(file, project, "");
        }

        public string GetLog()
        {
            lock (output) return output.ToString();
        }

        public void DeleteTempFolder()
        {
            if (tempfolder != "" && Directory.Exists(tempfolder))
            {
                Directory.Delete(tempfolder, true);
            }
            tempfolder = "";
        }
    }
}
