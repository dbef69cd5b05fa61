/*
 * The instruments: a station's power step on the RIGOL DP832A (LAN and the older stations' serial link) and the
 * hipot tester as src/Instek_GPT/InstekGPT.cs drives it, against the instrument stand-ins (stubs/Instruments,
 * started with its up.sh in a temporary working folder). Needs the serial shim preloaded (tests/run.sh).
 */
using System.Diagnostics;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public sealed class InstrumentsStandIn : IDisposable
{
    public readonly string Run = RunFolder();
    public readonly int RigolPort = PortBelow32768(); // the stations read it with Convert.ToInt16

    public InstrumentsStandIn() => Up(Run, "Instruments", $"{RigolPort} {FreePort()}");

    static int PortBelow32768()
    {
        for (int port = 20000 + Process.GetCurrentProcess().Id % 10000; ; port++)
        {
            try
            {
                var l = new TcpListener(IPAddress.Loopback, port);
                l.Start();
                l.Stop();
                return port;
            }
            catch (SocketException) { }
        }
    }

    public void Dispose() => Down(Run);
}

public class InstrumentsTests : IClassFixture<InstrumentsStandIn>
{
    readonly InstrumentsStandIn instruments;

    public InstrumentsTests(InstrumentsStandIn instruments)
    {
        this.instruments = instruments;
        UseSettings("MasterCOM", Path.Combine(instruments.Run, "none"), "MasterBaudrate", "19200",
            "RigolDP832AIP", "127.0.0.1", "RigolDP832APort", instruments.RigolPort.ToString());
        State(instruments.Run, "dp832a.txt", "CH1;240"); // the board draws 0.1 A at 24 V
    }

    [Fact]
    public void PowerStepMeasuresTheSwitchedOnSupplyAndJudgesItsLimits()
    {
        using (var form = new FormA13_DMINI())
        {
            Put(form, "error", true); // no error-label dialog
            var node = new TreeNode();
            Call(form, "StartTestRigol");
            Call(form, "MinPowerTest", node);
            Assert.Equal(2.4, (double)Get(form, "minpower"), 3);
            Assert.Equal(Color.LightGreen, node.BackColor);

            ((RIGOL.RIGOL_DP8xx)Get(form, "RIGOL_DB832A")).CH1_Set_OFF();
            Call(form, "MinPowerTest", node);
            Assert.Equal(0, (double)Get(form, "minpower"));
            Assert.Equal(Color.Red, node.BackColor);
        }
    }

    [Fact]
    public void OlderStationsSwitchTheSupplyOnOverItsSerialLink()
    {
        var rigol = new RIGOL.RIGOL_DP8xx();
        rigol.Connect("127.0.0.1", instruments.RigolPort, null);
        rigol.CH1_Set_OFF();
        var station = new Thread(() =>
        {
            using (var form = new FormD1001())
                Call(form, "ConnectRigolDP832A", Path.Combine(instruments.Run, "COM6")); // retries until the supply answers
        }) { IsBackground = true };
        station.Start();
        Assert.True(station.Join(10000), "no DP832A answer on the serial link (serial shim preloaded?)");
        double watts = -1;
        rigol.CH1_ReadPower(ref watts);
        rigol.Close();
        Assert.Equal(2.4, watts, 3);
    }

    [Fact]
    public void HipotTesterPassesAGoodBoardAndFailsALeakyOne()
    {
        Type gpt = typeof(FormStart).Assembly.GetType("Instek_GPT.InstekGPT");
        foreach (var (impedance, pass, status) in new[] { ("10", true, "PASS "), ("0.1", false, "HIGH ") })
        {
            State(instruments.Run, "gpt9803.txt", "impedance;" + impedance); // Mohm: 1.5 kV gives 0.15 mA, or 15 mA over the 10 mA limit
            object tester = Activator.CreateInstance(gpt, Path.Combine(instruments.Run, "COM32"), 9600);
            Assert.True((bool)Call(tester, "Connect"));
            Call(tester, "SetParameters", "0.1", "ACW", "1.5", "10", "1", "50");
            object[] result = { "" };
            bool passed = (bool)gpt.GetMethod("StartTest").Invoke(tester, result);
            Call(tester, "Disconnect");
            Assert.Equal(pass, passed);
            Assert.Equal(status, ((string)result[0]).Split(',')[1]);
        }
    }
}
