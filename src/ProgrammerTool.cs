/*
 * What the programmer wrappers (STLINK, SILAB, JLINK, RenesasE1, NEC, FlashMagic, CHIPTOOL) share:
 * it runs the programming tool whose path a setting names, keeps everything the tool prints for
 * the log, and finds the firmware file of a board designator in the firmware table FormStart.FW
 * that the station loaded from the server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace AutoTester3
{
    public abstract class ProgrammerTool
    {
        protected readonly StringBuilder output = new StringBuilder();

        /// <summary>
        /// Starts the tool named by the setting and collects its output; null when it can't start.
        /// </summary>
        protected Process Start(string setting, string arguments)
        {
            Process process = new Process();
            process.StartInfo.FileName = new FindSettings().FindValueOf(setting);
            process.StartInfo.Arguments = arguments;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.OutputDataReceived += Collect;
            process.ErrorDataReceived += Collect;
            try
            {
                process.Start();
            }
            catch (Exception e)
            {
                lock (output) output.Append(process.StartInfo.FileName + ": " + e.Message);
                return null;
            }
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// Runs the tool to its end and returns its exit code, -1 when it didn't start or hangs
        /// (the stations then end the leftover tool themselves).
        /// </summary>
        protected int Run(string setting, string arguments)
        {
            Process process = Start(setting, arguments);
            if (process == null || !process.WaitForExit(300000))
            {
                return -1;
            }
            process.WaitForExit(); // the rest of the output
            return process.ExitCode;
        }

        private void Collect(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                lock (output) output.Append(e.Data + "\r\n");
            }
        }

        /// <summary>
        /// Picks the FW row of the designator (the same one, else the first that contains it, as
        /// UploadChip matches) and takes the newest firmware in its folder (+ subfolder): the last
        /// name in invariant order, as the older stations choose it, leaving out the programmer
        /// projects (*.rpj, *.jflash) that lie beside it. Gives "" when no row matches.
        /// </summary>
        protected void FindFirmware(string designator, string subfolder, out string file, out string fwid, out string procesortype)
        {
            file = fwid = procesortype = "";
            int row = -1;
            for (int i = 0; i < FormStart.FW.GetLength(0) && FormStart.FW[i, 0] != null; i++)
            {
                if (FormStart.FW[i, 0].Trim().Equals(designator, StringComparison.OrdinalIgnoreCase))
                {
                    row = i;
                    break;
                }
                if (row < 0 && FormStart.FW[i, 0].Contains(designator))
                {
                    row = i;
                }
            }
            if (row < 0)
            {
                return;
            }
            // The folder is named without its closing backslash: off Windows the L: drive's folders are
            // single names in the working folder ("L:\WORK-Elektro\..."), and the subfolder lies inside.
            string folder = Path.Combine(FormStart.FW[row, 2].TrimEnd('\\'), subfolder.Trim('\\', '/'));
            string[] files = Directory.GetFiles(folder)
                .Where(f => !f.EndsWith(".rpj", StringComparison.OrdinalIgnoreCase) && !f.EndsWith(".jflash", StringComparison.OrdinalIgnoreCase))
                .ToArray();
            Array.Sort(files, StringComparer.InvariantCulture);
            if (files.Length > 0)
            {
                file = files[files.Length - 1];
            }
            fwid = FormStart.FW[row, 3];
            procesortype = FormStart.FW[row, 1];
        }
    }
}
