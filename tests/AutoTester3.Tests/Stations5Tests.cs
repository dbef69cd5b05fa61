/*
 * Group 5's stations (E3 HLxxx, F1 HIPOT, F2/F3 IO316A, R12 WSL, R13 WWIN, R15 EM, R18 BBS, R19 SC145): the steps
 * that rest on the board's serial stand-ins (stubs/BoardSerial: the radio boards' UCA firmware, the U-Boot console),
 * on the instruments (the DP832A that feeds the board on 127.0.0.1:5555, as these stations connect, and the hipot
 * tester), on the fixture's polling board, on the production server (a fresh copy of its data where a test writes
 * to it), on the CHIPTOOL stand-in (programmers.log) and on the Cancel of the hipot test, registration of
 * a board with nothing uploaded, the firmware ids HIPOT registers, console of R15 EM's second board, a console
 * port that won't open (R15 EM, R16 IMX_UBOOT, R19 SC145), a supply that isn't there (R12, R13, R15, R16, R18, R19,
 * R20) and a firmware list without the chip's row (F2, F3 IO316A, R13 WWIN). The stand-ins run with their up.sh in a
 * temporary working folder; needs the serial shim preloaded (tests/run.sh).
 */
using System.Drawing;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using scpioverlan;

public sealed class Group5StandIns : IDisposable
{
    public readonly string Run = RunFolder();
    public readonly ServerStandIn Server;

    // A radio board on the test UART fed from CH1, and a processor board's console on COM11, also fed from CH1.
    static readonly string[] board = { "port;COM10;uca", "uca.echo;1", "uca.onewire;OK",
        "uca.power;CH1", "uca.load;CH1=10000", "uca.load.lowpower;CH1=50000", "port;COM11;uboot", "uboot.COM11.power;CH1",
        "uboot.COM11.flash;uboot", "uboot.COM11.network;up", "uboot.COM11.dhcp;192.168.1.57", "uboot.COM11.kernel;ok" };

    public Group5StandIns()
    {
        Board();
        Up(Run, "Instruments", "5555 " + FreePort()); // fails if 127.0.0.1:5555 is taken
        Up(Run, "BoardSerial");
        Server = new ServerStandIn();
    }

    // The boards' state (boardserial.txt): the default lines with those of the same keys given in place of them.
    public void Board(params string[] lines) => State(Run, "boardserial.txt",
        board.Where(l => !lines.Any(k => k.Split(';')[0] == l.Split(';')[0])).Concat(lines).ToArray());

    // One key of the boards' state as the stand-in keeps it now.
    public string BoardKey(string key) => File.ReadAllLines(Path.Combine(Run, "boardserial.txt"))
        .Where(l => l.StartsWith(key + ";")).Select(l => l.Substring(key.Length + 1)).LastOrDefault();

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
            "InstekGPTPort", Path.Combine(standins.Run, "COM32"), "InstekGPTBaudrate", "9600",
            "CHIPTOOLsoftware", "Programmers/chiptool.sh");
    }

    public void Dispose()
    {
        culture.Dispose();
        standins.Board(); // the default boards for the next test
    }

    // A failed step shows no error dialog when the board has already failed.
    static void Failed(Form station) => Put(station, "error", true);

    // The operator: OK (or No) to every message box, closes every question of the stations (FormWhatDoNext).
    static System.Windows.Forms.Timer Dismiss() => Operator(() =>
    {
        foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
        {
            if (f.GetType().Name == "MessageBoxForm")
                f.Controls.OfType<Button>().First(b => b.Text == "OK" || b.Text == "No").PerformClick();
            if (f is FormWhatDoNext)
                f.Close();
        }
    });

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
            // a port that cannot be opened: no answer (5)
            Assert.Equal(5, (int)Call(station, "testcom", 1, Path.Combine(fixture.Run, "COM99")));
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
    public void F1_HIPOT_PassedBoardIsRegisteredWithEachFirmwareOnce()
    {
        FormStart.moduleID = "5110";
        using (var server = new ServerStandIn())
        using (var station = new FormF1_HIPOT())
        using (Dismiss())
        {
            ChangeSetting("ServerURL", server.Url);
            Put(station, "FWID", "");
            Put(station, "DPSmainserialnumber", "511001");
            Call(station, "FindFWs", "5110"); // as the HIPOT step leaves it
            Call(station, "Evidence", "5110");
            Assert.Equal("510,", Get(station, "FWID"));
            Assert.Equal("otestovana", server.Dps("511001")[2]);
        }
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

    [Fact]
    public void R15_EM_SecondBoardsConsoleHoldsItsOwnBootAlone()
    {
        standins.Board("uca.load;CH1=340"); // CH1 feeds a good EM board
        FormStart.moduleID = "5140";
        var boards = new System.Collections.Generic.Queue<string>(new[] { "514001", "514002" });
        // The operator tests two boards with the power and Ethernet steps and closes the window after the second.
        using (var station = new FormR15_EM())
        using (Operator(() =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != station && f.Visible).ToArray())
                if (f is FormQRCode)
                {
                    foreach (TreeNode node in ((TreeView)Get(station, "treeView1")).Nodes) node.Checked = node.Index < 2;
                    ((TextBox)Get(f, "TbCode")).Text = boards.Dequeue();
                    ((Button)Get(f, "BtOK")).PerformClick();
                }
                else if (f is FormWhatDoNext && ((Label)Get(f, "LbMessage")).Text == "Jak chcete pokračovat?")
                    ((Button)Get(f, boards.Count > 0 ? "Bt1" : "Bt3")).PerformClick();
                else
                    f.Close();
        }))
            Call(station, "Start");
        string console = File.ReadAllText(Directory.GetFiles(Path.Combine(standins.Server.Data, "protokoly", "514002"), "*_console.txt").Single());
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(console, "Hit any key to stop autoboot"));
    }

    [Theory]
    [InlineData(typeof(FormR15_EM), "5140", "514001", 1)]
    [InlineData(typeof(FormR16_IMX_UBOOT), "8108", "800511", 0)]
    public void ConsoleThatWillNotOpenFailsTheBoardWithoutACrash(Type type, string product, string board, int step)
    {
        FormStart.moduleID = product;
        using (var server = new ServerStandIn())
        using (var station = (Form)Activator.CreateInstance(type))
        using (Dismiss())
        {
            ChangeSetting("ServerURL", server.Url);
            ChangeSetting("ConsoleCOM", Path.Combine(standins.Run, "COM99")); // no such port
            foreach (TreeNode node in ((TreeView)Get(station, "treeView1")).Nodes) node.Checked = node.Index == step;
            Put(station, "DPSmainserialnumber", board);
            Call(station, "StartTestRigol");
            Call(station, "Test");
            Assert.True((bool)Get(station, "error"));
        }
    }

    [Theory]
    [InlineData(typeof(FormR19_SC145), "5190", "519001", 1)]
    [InlineData(typeof(FormR16_IMX_UBOOT), "8108", "800511", 2)]
    [InlineData(typeof(FormR15_EM), "5140", "514001", 0)]
    [InlineData(typeof(FormR20_DMINI), "3190", "319001", 0)]
    [InlineData(typeof(FormR20_IFG2), "3200", "320001", 0)]
    [InlineData(typeof(FormR12_WSL), "5120", "512001", 0)]
    [InlineData(typeof(FormR13_WWIN), "5170", "517001", 0)]
    [InlineData(typeof(FormR18_BBS), "5180", "518001", 0)]
    public void SupplyThatIsNotThereStopsTheBoardWithoutACrash(Type type, string product, string board, int scans)
    {
        FormStart.moduleID = product;
        ChangeSetting("RigolDP832AIP", "127.0.0.2"); // nothing listens there
        int scanned = 0;
        // The operator scans the board (none where the station closes without the supply); at a second scan the
        // supply is there and the console port won't open.
        using (Dismiss()) // also the notices of settings this fixture lacks (R20's board IPs)
        using (var station = (Form)Activator.CreateInstance(type))
        using (Operator(() =>
        {
            foreach (FormQRCode f in Application.OpenForms.OfType<FormQRCode>().Where(f => f.Visible).ToList())
            {
                if (scanned++ > 0)
                {
                    ChangeSetting("RigolDP832AIP", "127.0.0.1");
                    ChangeSetting("ConsoleCOM", Path.Combine(standins.Run, "COM99"));
                }
                f.Controls.Find("TbCode", true)[0].Text = board;
                ((Button)f.Controls.Find("BtOK", true)[0]).PerformClick();
            }
        }))
        {
            Call(station, "Start");
            (type.GetField("STLinkport", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(station) as SerialPort)?.Close();
        }
        Assert.Equal(scans, scanned);
    }

    [Theory]
    [InlineData(typeof(FormF2_IO316A))]
    [InlineData(typeof(FormF3_IO316A))]
    [InlineData(typeof(FormR13_WWIN))]
    public void FirmwareListWithoutTheChipsRowFailsTheBoard(Type type)
    {
        FormStart.FW = new[,] { { "U1a", "STM32F030C8", "fw", "57" } }; // no final firmware (U1c)
        using (var station = (Form)Activator.CreateInstance(type))
        using (Dismiss())
        {
            Call(station, "UploadChip", "U1c", "-c SWD UR -P", "", new TreeNode { Checked = true });
            ((SerialPort)Get(station, "STLinkport")).Close();
            Assert.True((bool)Get(station, "error"));
        }
    }

    [Fact]
    public void F3_IO316A_BoardWithNothingUploadedIsRefusedAtRegistrationWithoutACrash()
    {
        // A serial the server doesn't know: UploadChip stops at "error;1" and nothing is uploaded (FWID as Start
        // leaves it), yet the registration step is reached.
        using (var server = new ServerStandIn())
        using (var station = new FormF3_IO316A())
        using (Dismiss())
        {
            ChangeSetting("ServerURL", server.Url);
            Put(station, "FWID", "");
            Put(station, "DPSmainserialnumber", "999999");
            var node = new TreeNode { Checked = true };
            Call(station, "CreateLabel", "5150", node);
            ((SerialPort)Get(station, "STLinkport")).Close();
            string protocol = Text(station, "TbProtokol");
            Assert.Contains("FW assigment", protocol);
            Assert.Contains("error;1;DPS 999999", protocol);
            Assert.False(node.Checked); // the step ended; the station goes on to EndTest
            Assert.DoesNotContain(File.ReadAllLines(Path.Combine(server.Data, "dps.txt")), l => l.StartsWith("999999;"));
        }
    }

    [Fact]
    public void F2_IO316A_RFAddressStepWritesTheServersAddressToTheBoardAndPairsIt()
    {
        FormStart.moduleID = "5150";
        using (var server = new ServerStandIn())
        using (var station = new FormF2_IO316A())
        using (Dismiss())
        {
            ChangeSetting("ServerURL", server.Url);
            Failed(station);
            Put(station, "DPSmainserialnumber", "515001");
            bool passed = (bool)Call(station, "SETRFAddress", new TreeNode());
            ((SerialPort)Get(station, "STLinkport")).Close();
            Assert.True(passed, Text(station, "TbLog"));
            string[] board = server.Dps("515001");
            Assert.Equal("0x1000", board[9]);
            Assert.Contains("RF0x1000", board[8]);
        }
        Assert.Equal("4096", standins.BoardKey("uca.address"));
    }

    [Fact]
    public void F2_IO316A_EmptyScanLetsGoOfTheACSourceItConnected()
    {
        UseSettings("ServerURL", standins.Server.Url, "STLinkport", Path.Combine(standins.Run, "COM10"),
            "DiametralAC250 port", "COM31");
        FormStart.moduleID = "5150";
        var sources = new System.Collections.Generic.List<object>();
        // The operator closes the scan three times without a serial, and every other window.
        using (var station = new FormF2_IO316A())
        {
            using (Operator(() =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != station && f.Visible).ToArray())
                {
                    if (f is FormQRCode) sources.Add(Get(station, "diametralAC250"));
                    f.Close();
                }
            }))
                Call(station, "Start");
            ((SerialPort)Get(station, "STLinkport")).Close();
        }
        Assert.Equal(3, sources.Count);
        Assert.All(sources, source => Assert.False((bool)Get(source, "connected")));
    }

    [Fact]
    public void R13_WWIN_MagnetTestSeesTheSensorOffAndOn()
    {
        standins.Board("uca.V;0,0,0");
        FormStart.returnvalue = 0;
        using (var station = new FormR13_WWIN())
        {
            Failed(station);
            int ticks = 0;
            // The operator holds the magnet to the sensor once asked; after 10 s he gives up with "Nefunguje".
            using (Operator(() =>
            {
                if (++ticks == 1) File.AppendAllText(Path.Combine(standins.Run, "boardserial.txt"), "uca.keys;1\n");
                if (ticks == 33) FormStart.returnvalue = 1;
            }, 300))
            {
                var node = new TreeNode();
                Call(station, "Testmagnet", node);
                ((SerialPort)Get(station, "STLinkport")).Close();
                Assert.Equal(Color.LightGreen, node.BackColor);
                Assert.Contains("magnet sensor test", Text(station, "TbProtokol"));
            }
        }
        Assert.Contains("-> 'V 000'", File.ReadAllText(Path.Combine(standins.Run, "boardserial.log")));
    }

    [Fact]
    public void R18_BBS_LowPowerStepMeasuresTheBoardOnCH2()
    {
        standins.Board("uca.power;CH2", "uca.load;CH2=300", "uca.load.lowpower;CH2=1500");
        using (var station = new FormR18_BBS())
        {
            Failed(station);
            Call(station, "StartTestRigol");
            var rigol = (LANSCPI)Get(station, "RIGOLDP832A");
            rigol.writeLine(":OUTP CH2,ON"); // the board starts in normal mode
            Thread.Sleep(500);
            bool passed = (bool)Call(station, "LowPowerMode", new TreeNode());
            rigol.writeLine(":OUTP CH2,OFF");
            ((SerialPort)Get(station, "STLinkport")).Close();
            Assert.True(passed, Text(station, "TbLog"));
            Assert.Contains("Low power mode: 0,002 W", Text(station, "TbProtokol"));
        }
        Assert.Equal("lowpower", standins.BoardKey("uca.mode"));
    }

    [Theory]
    [InlineData(typeof(FormF2_IO316A))]
    [InlineData(typeof(FormF3_IO316A))]
    [InlineData(typeof(FormR12_WSL))]
    [InlineData(typeof(FormR18_BBS))]
    public void ChannelUsageStepFailsWhenTheBoardDoesNotConfirmModulationOn(Type type)
    {
        standins.Board("uca.silent;X"); // the board echoes X1 but sends no "X 1"
        using (var station = (Form)Activator.CreateInstance(type))
        {
            Failed(station);
            var node = new TreeNode();
            bool passed = (bool)Call(station, "TestRFChannelUsage", node);
            ((SerialPort)Get(station, "STLinkport")).Close();
            Assert.False(passed, Text(station, "TbLog"));
            Assert.NotEqual(Color.LightGreen, node.BackColor);
        }
    }

    [Fact]
    public void R19_SC145_LinuxConsoleThatWillNotOpenFailsTheBoardWithoutACrash()
    {
        UseSettings("RigolDP832AIP", "127.0.0.1", "ConsoleLINUX", Path.Combine(standins.Run, "COM99")); // no such port
        using (var station = new FormR19_SC145())
        using (Dismiss())
        {
            Call(station, "StartTestRigol");
            Call(station, "UploadIMX", new TreeNode());
            Assert.True((bool)Get(station, "error"));
        }
    }

    [Fact]
    public void R19_SC145_RTOSStepUpdatesTheModuleWithTheProductsImage()
    {
        const string rtos = @"L:\WORK-Elektro\ISO\FW\F5190\V203\VYROBA\ID_591\sc145_rtos_v203.hex";
        File.Copy(Path.Combine(Stubs, "ldrive/WORK-Elektro/ISO/FW/F5190/V203/VYROBA/ID_591/sc145_rtos_v203.hex"), rtos, true);
        FormStart.moduleID = "5190";
        FormR19_SC145.mac1 = "02:AB:00:00:00:10";
        try
        {
            using (var station = new FormR19_SC145())
            {
                var node = new TreeNode { Checked = true };
                Call(station, "UploadRTOS", node);
                Assert.Equal(Color.LightGreen, node.BackColor);
                Assert.Contains("Update RTOS", Text(station, "TbProtokol"));
            }
            Assert.EndsWith("CHIPTOOL program 02AB00000010 " + rtos, ProgrammersLog().Last());
        }
        finally
        {
            File.Delete(rtos);
        }
    }
}
