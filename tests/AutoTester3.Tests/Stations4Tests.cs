/*
 * Group 4's stations (E1 DMIDI, HGP115, IEI001, IFG001, ING001, iPLC201, iPLC301): the steps that rest on the
 * board's test program polling the par_com links (stubs/BoardSerial/parcom.py), on the IXXAT CAN adapter with
 * the board's CANopen nodes (stubs/Can: built beside the program, its state can.txt in the working folder) and
 * on the mended verdict for a board that does not belong to the product.
 * Needs the serial shim preloaded (tests/run.sh).
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using AutoTester3;
using scpioverlan;
using Xunit;

[Collection("FormStart")]
public class Stations4Tests : IDisposable
{
    static readonly string Stubs = Path.Combine(Repo(), "stubs");
    readonly string run = Path.Combine(Path.GetTempPath(), "at3g4" + Guid.NewGuid().ToString("N"));

    static string Repo()
    {
        string repo = AppDomain.CurrentDomain.BaseDirectory;
        while (!File.Exists(Path.Combine(repo, "AutoTester3.csproj"))) repo = Path.GetDirectoryName(repo.TrimEnd('/'));
        return repo;
    }

    public Stations4Tests()
    {
        Directory.CreateDirectory(run);
        DialogsTests.UseSettings("BoardIP", "127.0.0.1", "BoardIP2", "127.0.0.1");
    }

    public void Dispose()
    {
        if (File.Exists(Path.Combine(run, "standins.pids")))
            foreach (string pid in File.ReadAllLines(Path.Combine(run, "standins.pids")))
                try { Process.GetProcessById(int.Parse(pid)).Kill(); } catch (Exception) { }
        Directory.Delete(run, true);
    }

    // Runs stubs/<part>/up.sh with its working folder in folder.
    static void Up(string part, string folder)
    {
        var up = new ProcessStartInfo("bash", Path.Combine(Stubs, part, "up.sh")) { UseShellExecute = false };
        up.EnvironmentVariables["STUBS"] = Stubs;
        up.EnvironmentVariables["RUN"] = folder;
        using (Process p = Process.Start(up))
        {
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
        }
    }

    static object Call(Form station, string method, params object[] args) =>
        station.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(station, args);

    static FieldInfo Field(Form station, string name) => station.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);

    [Fact]
    public void E1_DMIDI_answers_the_boards_poll_and_tells_which_of_its_ports_sent_it()
    {
        File.WriteAllText(Path.Combine(run, "boardserial.txt"), "port;COM21;parcom\nparcom;COM21;0B\n");
        Up("BoardSerial", run);
        using (var station = new FormE1_DMIDI())
            Assert.Equal(2, (int)Call(station, "testcom", 2, Path.Combine(run, "COM21")));
    }

    [Fact]
    public void E1_IEI001_reads_the_CANopen_nodes_that_answer_through_the_adapter()
    {
        // Mono loads the adapter's library beside AutoTester3.exe (a shadow copy); the nodes are read from the
        // working folder.
        Up("Can", Path.GetDirectoryName(typeof(FormE1_IEI001).Assembly.Location));
        File.WriteAllText("can.txt", "adapter;USB-to-CAN V2 compact\nbitrate;250000\nnode;34;1000;0;00000191\n");
        try
        {
            using (var station = new FormE1_IEI001())
            {
                Call(station, "FindConverter");
                Assert.True((bool)Call(station, "READCAN", 34u, 0x1000u, (byte)0));
                Assert.False((bool)Call(station, "READCAN", 35u, 0x1000u, (byte)0));
            }
        }
        finally { File.Delete("can.txt"); }
    }

    [Fact]
    public void E1_HGP115_board_of_another_product_is_reported_as_an_error()
    {
        string data = StandIns.CopyOf("stubs/ProductionServer/data");
        int port = StandIns.FreePort();
        Process server = StandIns.Start("ProductionServer.exe", $"{port} \"{data}\"", port);
        var supply = new TcpListener(IPAddress.Loopback, 0);
        supply.Start();
        DialogsTests.UseSettings("ServerURL", $"http://127.0.0.1:{port}/", "Kazeta", "1");
        FormStart.moduleID = "4115";
        // The operator does not print the error label, takes the board out and keeps the test on screen.
        var operator_ = new Timer { Interval = 200 };
        operator_.Tick += (s, e) =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !(f is FormE1_HGP115) && f.Visible).ToArray())
                if (f is FormWhatDoNext)
                    ((Button)f.Controls.Find(f.Controls.Find("Bt3", true)[0].Visible ? "Bt3" : "Bt1", true)[0]).PerformClick();
                else
                    f.Close();
        };
        try
        {
            using (var station = new FormE1_HGP115())
            {
                ((LANSCPI)Field(station, "RIGOLDP832A").GetValue(station)).Connect("127.0.0.1", ((IPEndPoint)supply.LocalEndpoint).Port);
                Field(station, "DPSmainserialnumber").SetValue(station, "403001");
                operator_.Start();
                Assert.False((bool)Call(station, "Test"));
                Assert.True((bool)Field(station, "error").GetValue(station));
            }
            Assert.Contains(Directory.GetFiles(Path.Combine(data, "protokoly", "403001")), f => f.EndsWith("_protocol_chyba.txt"));
        }
        finally
        {
            operator_.Dispose();
            supply.Stop();
            server.Kill();
            Directory.Delete(data, true);
        }
    }
}
