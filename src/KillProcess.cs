/*
 * Ends every running process of the given name (without ".exe"), such as a programmer tool left
 * over from the previous board. None running is fine.
 */
using System.Diagnostics;

namespace AutoTester3
{
    public class KillProcess
    {
        public KillProcess(string processName)
        {
            foreach (Process p in Process.GetProcessesByName(processName))
            {
                try
                {
                    p.Kill();
                }
                catch
                {
                    // It has ended meanwhile.
                }
            }
        }
    }
}
