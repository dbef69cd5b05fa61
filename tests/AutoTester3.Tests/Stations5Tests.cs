/*
 * Group 5's stations (E3 HLxxx, F1 HIPOT, F2/F3 IO316A, R12 WSL, R13 WWIN, R15 EM, R18 BBS, R19 SC145): the steps
 * that rest on the board's serial stand-ins (stubs/BoardSerial: the radio boards' UCA firmware, the U-Boot console),
 * on the instruments (the DP832A that feeds the board on 127.0.0.1:5555, as these stations connect, and the hipot
 * tester), on the fixture's polling board and on the mended Cancel of the hipot test. The stand-ins run with their
 * up.sh in a temporary working folder; needs the serial shim preloaded (tests/run.sh).
 */
using System.Drawing;
using System.IO.Ports;
using System.Threading;
using scpioverlan;

public sealed class Group5StandIns : IDisposable
{
    public readonly string Run = RunFolder();
    public readonly ServerStandIn Server;

    public Group5StandIns()
    {
        // A radio board on the test UART fed from CH1, and a processor board's console on COM11, also fed from CH1.
        State(Run, "boardserial.txt", "port;COM10;uca", "uca.echo;1", "uca.onewire;OK",
            "uca.power;CH1", "uca.load;CH1=10000", "uca.load.lowpower;CH1=50000", "port;COM11;uboot", "uboot.COM11.power;CH1",
            "uboot.COM11.flash;uboot", "uboot.COM11.network;up", "uboot.COM11.dhcp;192.168.1.57", "uboot.COM11.kernel;ok");
        Up(Run, "Instruments", "5555 " + FreePort()); // fails if 127.0.0.1:5555 is taken
        Up(Run, "BoardSerial");
        Server = new ServerStandIn();
    }

    public void Dispose()
    {
        Server.Dispose();
        Down(Run);
    }
}

public class Stations5Tests : IClassFixture<Group5StandIns>, IClassFixture<FixtureStandIn>, IDisposable
{
    readonly Group5StandIns standins;
    readonly FixtureStandIn fixture;
    readonly StationCulture culture = new StationCulture();

    public Stations5Tests(Group5StandIns standins, FixtureStandIn fixture)
    {
        this.standins = standins;
        this.fixture = fixture;
        UseSettings("ServerURL", standins.Server.Url, "RigolDP832AIP", "127.0.0.1",
            "STLinkport", Path.Combine(standins.Run, "COM10"), "ConsoleCOM", Path.Combine(standins.Run, "COM11"),
            "InstekGPTPort", Path.Combine(standins.Run, "COM32"), "InstekGPTBaudrate", "9600");
    }

    public void Dispose() => culture.Dispose();

    // A failed step shows no error dialog when the board has already failed.
    static void Failed(Form station) => Put(station, "error", true);

    [Fact]
    public void E3_HLxxx_AnswersTheDisplaysPollOnSlaveCOMAndTellsItsWiring()
    {
        using (var station = new FormE3_HLxxx())
        {
            foreach (var (register, code) in new[] { ("0A", 1), ("0B", 2) })
            {
                fixture.SetState("COM4 poll 1 " + register);
                Assert.Equal(code, (int)Call(station, "testcom", 1, Path.Combine(fixture.Run, "COM4")));
            }
        }
        fixture.SetState("");
    }

    [Fact]
    public void F1_HIPOT_CancelAtAnOpenTesterFailsTheBoard()
    {
        State(standins.Run, "gpt9803.txt", "impedance;10\ninterlock;open");
        FormStart.moduleID = "5110";
        // The operator cancels "Tester je otevřený!" and closes the error label question.
        using (var station = new FormF1_HIPOT())
        using (Operator(() =>
        {
            foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != station && f.Visible).ToArray())
            {
                Button cancel = dialog.Controls.OfType<Button>().FirstOrDefault(b => b.Text == "Cancel");
                if (cancel != null) cancel.PerformClick(); else dialog.Close();
            }
        }))
        {
            Call(station, "OpenCommunicationInstekGPT");
            Call(station, "TestHipot", new TreeNode());
            Assert.True((bool)Get(station, "error"));
        }
        State(standins.Run, "gpt9803.txt", "impedance;10");
    }

    [Fact]
    public void F3_IO316A_OneWireStepReadsTheBoardsAnswer()
    {
        using (var station = new FormF3_IO316A())
        {
            var node = new TreeNode();
            Failed(station);
            Call(station, "TestOneWire", node);
            ((SerialPort)Get(station, "STLinkport")).Close();
            Assert.Equal(Color.LightGreen, node.BackColor);
        }
    }

    [Fact]
    public void R12_WSL_LowPowerStepSeesTheRestartedBoardDrawLessAfterP1()
    {
        using (var station = new FormR12_WSL())
        {
            Failed(station);
            Call(station, "StartTestRigol");
            var rigol = (LANSCPI)Get(station, "RIGOLDP832A");
            rigol.writeLine(":OUTP CH1,ON"); // the board starts in normal mode
            Thread.Sleep(500);
            bool passed = (bool)Call(station, "LowPowerMode", new TreeNode());
            rigol.writeLine(":OUTP CH1,OFF");
            ((SerialPort)Get(station, "STLinkport")).Close();
            Assert.True(passed, Text(station, "TbLog"));
        }
    }

    [Fact]
    public void R15_EM_EthernetStepStopsTheBootAndGetsAnAddress()
    {
        using (var station = new FormR15_EM())
        {
            var node = new TreeNode();
            Failed(station);
            FormR15_EM.results = 1;
            Call(station, "StartTestRigol");
            var rigol = (LANSCPI)Get(station, "RIGOLDP832A");
            rigol.writeLine(":INST CH1");
            rigol.writeLine(":VOLT 24");
            rigol.writeLine(":OUTP CH1,ON"); // as the power step leaves it: the board has booted
            Thread.Sleep(1000);
            rigol.writeLine(":OUTP CH1,OFF"); // Start's power-off, a few ms before the step switches it on again
            Call(station, "Spustkonzoli");
            Call(station, "TestETH", node);
            FormR15_EM.KonzolePort.Close();
            Assert.Equal(Color.LightGreen, node.BackColor);
        }
    }
}
