/*
 * Group 8's stations (E1 MXPLC_B, iPLC301_IMX, iPLCxx1_IMX, MXPLC_IMX_B, IMX_5xx, IMX_MXPLC_L, mark125, R16 IMX_UBOOT):
 * the verdict of the iPLC family on a board it finds unsuitable (mended in Test), with the production server on a
 * fresh copy of its data; and the i.MX SoftPLC board's console (stubs/BoardSerial/imx.py) that the IMX stations talk
 * to, fed from the DP832A stand-in, both started with their up.sh in a temporary working folder. Needs the serial
 * shim preloaded (tests/run.sh).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using AutoTester3;
using Xunit;

[Collection("FormStart")]
public class Stations8Tests : IDisposable
{
    static readonly string Stubs = Path.Combine(Repo(), "stubs");
    readonly string run = Path.Combine(Path.GetTempPath(), "at3g8" + Guid.NewGuid().ToString("N"));

    static string Repo()
    {
        string repo = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(repo, "AutoTester3.csproj"))) repo = Path.GetDirectoryName(repo.TrimEnd('/'));
        return repo;
    }

    public Stations8Tests() => Directory.CreateDirectory(run);

    public void Dispose()
    {
        if (File.Exists(Path.Combine(run, "standins.pids")))
            foreach (string pid in File.ReadAllLines(Path.Combine(run, "standins.pids")))
                try { Process.GetProcessById(int.Parse(pid)).Kill(); } catch (Exception) { }
        Directory.Delete(run, true);
    }

    // Runs stubs/<part>/up.sh (with its arguments) in the temporary working folder.
    void Up(string part, string args = "")
    {
        var up = new ProcessStartInfo("bash", Path.Combine(Stubs, part, "up.sh") + " " + args) { UseShellExecute = false, WorkingDirectory = run };
        up.EnvironmentVariables["STUBS"] = Stubs;
        up.EnvironmentVariables["RUN"] = run;
        using (Process p = Process.Start(up))
        {
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }
    }

    static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);

    static IEnumerable<Button> Buttons(Control c) => c.Controls.OfType<Button>().Concat(c.Controls.Cast<Control>().SelectMany(Buttons));

    static FieldInfo Field(object target, string name) => target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);

    [Fact]
    public void E1_MXPLC_B_reports_a_main_board_without_firmware_as_bad()
    {
        string data = StandIns.CopyOf("stubs/ProductionServer/data");
        int port = StandIns.FreePort();
        Process server = StandIns.Start("ProductionServer.exe", $"{port} \"{data}\"", port);
        var supply = new TcpListener(IPAddress.Loopback, 0);   // takes the station's supply commands
        supply.Start();
        try
        {
            DialogsTests.UseSettings("ServerURL", $"http://127.0.0.1:{port}/");
            FormStart.moduleID = "8101";
            using (var station = new FormE1_MXPLC_B())
            using (var operator_ = new Timer { Interval = 200 })
            {
                operator_.Tick += (s, e) =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != station && f.Visible).ToArray())
                        Buttons(f).FirstOrDefault(b => new[] { "Netisknout", "OK", "Cancel" }.Contains(b.Text))?.PerformClick();
                };
                operator_.Start();
                ((scpioverlan.LANSCPI)Field(station, "RIGOLDP832A").GetValue(station)).Connect("127.0.0.1", ((IPEndPoint)supply.LocalEndpoint).Port);
                Field(station, "DPSmainserialnumber").SetValue(station, "800009");
                Field(station, "DPSplcserialnumber").SetValue(station, "800011");
                Field(station, "DPSledserialnumber").SetValue(station, "800021");
                Call(station, "Test");
                Assert.True((bool)Field(station, "error").GetValue(station));
            }
            Assert.Contains(Directory.GetFiles(Path.Combine(data, "protokoly", "800009")), f => f.EndsWith("_protocol_chyba.txt"));
        }
        finally
        {
            supply.Stop();
            server.Kill();
            Directory.Delete(data, true);
        }
    }

    [Fact]
    public void E1_IMX_5xx_stops_the_boards_autoboot_and_erases_its_flash_behind_U_Boot()
    {
        int rigol = StandIns.FreePort();
        Up("Instruments", rigol + " " + StandIns.FreePort());
        File.WriteAllText(Path.Combine(run, "boardserial.txt"), $"port;COM11;imx\nuboot.supply;127.0.0.1:{rigol}\n" +
            "uboot.COM11.flash;uboot\nimx.COM11.rootfs;rootfs-sc145_softplc.ubifs\n");
        Up("BoardSerial");
        DialogsTests.UseSettings("ConsoleCOM", Path.Combine(run, "COM11"));
        using (var station = new FormE1_IMX_5xx())
        {
            var supply = (RIGOL.RIGOL_DP8xx)Field(station, "RIGOL_DB832A").GetValue(station);
            supply.Connect("127.0.0.1", rigol, s => { });
            supply.CH1_SetVoltage(24);
            var node = new TreeNode();
            try
            {
                Call(station, "EraseFlash", node);
            }
            finally
            {
                supply.CH1_Set_OFF();
                FormE1_IMX_5xx.ConsolePort.Close();
            }
            Assert.False((bool)Field(station, "error").GetValue(station));
            Assert.Equal(Color.LightGreen, node.BackColor);
        }
        Assert.Contains("imx.COM11.rootfs;", File.ReadAllLines(Path.Combine(run, "boardserial.txt")));
    }
}
