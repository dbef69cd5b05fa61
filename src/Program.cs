/*
 * Entry point. The stations parse numbers written with a decimal comma and read the clipboard,
 * so the program runs in the Czech culture on a single-threaded apartment.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace AutoTester3
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("cs-CZ");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("cs-CZ");
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FormStart());
        }
    }
}
