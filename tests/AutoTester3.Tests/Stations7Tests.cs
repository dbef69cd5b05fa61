/*
 * Group 7's stations (the W-series radio boards W1_*, W2_*, W3_* and W12_UI31x): the steps that rest on the radio
 * board's UCA firmware stand-in (stubs/BoardSerial/uca.py) and on what it shares with the fixture: the fixture's
 * writes driving the board's inputs, the board's outputs sensed by the fixture; the W2 stations' GW Instek AC source;
 * a station's session: the chip protection its product asks for, waiting for the board in the fixture, the label of its
 * second board. The fixture, the board's
 * serial stand-in and the instruments run with their up.sh in one temporary working folder; needs the serial shim
 * preloaded (tests/run.sh).
 * The production server is a refusing port unless a test starts its own.
 */
using System.Drawing;
using System.Reflection;

public sealed class Group7StandIns : IDisposable
{
    public readonly string Run = RunFolder();

    public Group7StandIns()
    {
        File.WriteAllText(Path.Combine(Run, "fixture.txt"), "");
        State(Run, "boardserial.txt", "port;COM10;uca", "uca.echo;1", "uca.dali;OK",
            "uca.silent;", "uca.inputs;COM3 2 10", "uca.V;8,4,8,4,0,0,0", "uca.outputs;COM3 2 17", "uca.temperature;23.50",
            "uca.A;A T_int [C]: ---   T: {temperature:>5} RH%: {humidity:>5} CO2: {co2:>4}");
        Up(Run, "Fixture"); // fails if 127.0.0.1:502 is taken
        Up(Run, "BoardSerial");
        Up(Run, "Instruments", "5555 " + FreePort()); // the GW Instek AC source on COM30; the DP832A the W1 stations connect to on 127.0.0.1:5555 (fails if it is taken)
    }

    // Sets what the fixture senses, as the operator edits fixture.txt.
    public void Fixture(params string[] lines) => State(Run, "fixture.txt", lines);

    // Changes one key of the board's state, as the operator edits boardserial.txt.
    public void Board(string key, string value)
    {
        string file = Path.Combine(Run, "boardserial.txt");
        File.WriteAllLines(file, File.ReadAllLines(file).Where(l => !l.StartsWith(key + ";")).Concat(new[] { key + ";" + value }));
    }

    public void Dispose() => Down(Run);
}

public class Stations7Tests : IClassFixture<Group7StandIns>, IDisposable
{
    readonly Group7StandIns standins;
    readonly StationCulture culture = new StationCulture();

    public Stations7Tests(Group7StandIns standins)
    {
        this.standins = standins;
        UseSettings("STLinkport", Path.Combine(standins.Run, "COM10"), "MasterCOM", Path.Combine(standins.Run, "COM3"),
            "MasterBaudrate", "19200", "GWInstekPort", Path.Combine(standins.Run, "COM30"), "ServerURL", "http://127.0.0.1:9/",
            "ProductFolder", standins.Run, "STlinksoftware", "Programmers/stlink.sh", "RigolDP832AIP", "127.0.0.1");
    }

    readonly System.Collections.Generic.List<Form> stations = new System.Collections.Generic.List<Form>();

    // The stations open their links in the constructor and close them when their window closes; here they are shut.
    public void Dispose()
    {
        culture.Dispose();
        foreach (Form station in stations)
        {
            ((System.IO.Ports.SerialPort)Get(station, "STLinkport")).Close();
            ((Modbus_Poll_CS.modbus)Get(station, "MODBUSMASTER")).Close();
        }
    }

    // A failed step shows no error dialog when the board has already failed; the step's own result is then read.
    T Station<T>() where T : Form, new() => (T)Station(typeof(T));

    Form Station(Type type)
    {
        var station = (Form)Activator.CreateInstance(type);
        Put(station, "error", true);
        stations.Add(station);
        return station;
    }

    // The operator closes the questions a failed step asks.
    static void CloseQuestions() => Application.OpenForms.OfType<FormWhatDoNext>().ToList().ForEach(f => f.Close());

    static object Uca(Form station, string function) => Enum.Parse(station.GetType().GetNestedType("UCA_FC", BindingFlags.NonPublic), function);

    [Fact]
    public void W1_W100_CalibrationWriteGetsTheBoardsEchoAndAnswer()
    {
        using (var station = Station<FormW1_W100>())
            Assert.Equal("C31\r\nC 31\r\n", Call(station, "function_UCA", Uca(station, "WriteRFCal"), "31"));
    }

    // The board takes modulation on with the echo alone, no confirmation: the channel and emission step fails.
    [Theory]
    [InlineData(typeof(FormW1_W100))]
    [InlineData(typeof(FormW2_WCOM))]
    [InlineData(typeof(FormW3_WRUxxx))]
    public void ChannelUsageFailsWhenModulationOnIsNotConfirmed(Type type)
    {
        standins.Board("uca.silent", "X");
        try
        {
            using (var station = Station(type))
                Assert.False((bool)Call(station, "TestRFChannelUsage", new TreeNode()), Text(station, "TbLog"));
        }
        finally { standins.Board("uca.silent", ""); }
    }

    [Fact]
    public void W1_WFC_CalibrationWriteTakesTheEchoAloneOfItsFirmware()
    {
        standins.Board("uca.silent", "C");
        standins.Board("uca.calibration", "0");
        try
        {
            using (var station = Station<FormW1_WFC>())
            {
                Put(station, "calibrationfinal", 31);
                using (Operator(CloseQuestions))
                    Assert.True((bool)Call(station, "TestWriteRFcalibration", new TreeNode()));
                Assert.Contains("uca.calibration;31", File.ReadAllLines(Path.Combine(standins.Run, "boardserial.txt")));
            }
        }
        finally { standins.Board("uca.silent", ""); }
    }

    // The board takes modulation on with the echo alone, no confirmation: the channel and emission step fails.
    [Theory]
    [InlineData(typeof(FormW1_WDALI01))]
    [InlineData(typeof(FormW1_WFC))]
    [InlineData(typeof(FormW1_WIN401))]
    public void ChannelUsageOfAStationWhoseErrorSwitchesItsSupplyOffFailsWhenModulationOnIsNotConfirmed(Type type)
    {
        standins.Board("uca.silent", "X");
        try
        {
            using (var supply = new SilentPort())
            using (var station = Station(type))
            {
                ((scpioverlan.LANSCPI)Get(station, "RIGOLDP832A")).Connect("127.0.0.1", supply.Port); // ShowError switches CH1 off
                Assert.False((bool)Call(station, "TestRFChannelUsage", new TreeNode()), Text(station, "TbLog"));
                ((scpioverlan.LANSCPI)Get(station, "RIGOLDP832A")).Close();
            }
        }
        finally { standins.Board("uca.silent", ""); }
    }

    [Fact]
    public void W1_WDALI01_DaliStepReadsTheBusTheBoardFinds()
    {
        using (var station = Station<FormW1_WDALI01>())
        using (Operator(CloseQuestions))
            Assert.True((bool)Call(station, "TestDALI", new TreeNode()));
    }

    [Theory]
    [InlineData(typeof(FormW1_W100))]
    [InlineData(typeof(FormW1_WDALI01))]
    [InlineData(typeof(FormW1_WFC))]
    public void W1_ProductProtectedAgainstReadingAndWritingGetsRdpLevel2(Type type)
    {
        using (var server = new ServerStandIn())
        {
            ChangeSetting("ServerURL", server.Url);
            string parameters = Path.Combine(server.Data, "parametry.txt");
            File.WriteAllText(parameters, File.ReadAllText(parameters).Replace("7101;143;žádná", "7101;143;proti vyčtení a zápisu"));
            FormStart.moduleID = "7101";
            var station = (Form)Activator.CreateInstance(type);
            stations.Add(station);
            using (station)
            {
                // The operator closes the scan dialog three times without a board, and every notice.
                using (Operator(() => Application.OpenForms.Cast<Form>().Where(f => f != station && f.Visible).ToList().ForEach(f => f.Close())))
                    Call(station, "Start");
                Assert.Equal("2", Get(station, "RDP"));
            }
        }
    }

    [Fact]
    public void W1_WIN401_InputTestSeesTheInputsTheFixtureDrives()
    {
        using (var station = Station<FormW1_WIN401>())
        {
            Call(station, "TestInputs", new TreeNode());
            string log = Text(station, "TbLog");
            Assert.Contains("Vstup 1 a 3 OK", log);
            Assert.Contains("vstup 2 a 4 OK", log);
        }
    }

    [Fact]
    public void W2_WOUT_OutputTestSeesTheBoardsOutputsInTheFixture()
    {
        ChangeSetting("MasterBaudrate", "38400"); // a bus faster than 32767 Bd
        using (var station = Station<FormW2_WOUT>())
            Assert.True((bool)Call(station, "TestDO", new TreeNode()));
    }

    [Fact]
    public void W3_WRUxxx_TemperatureStepReadsTheBoardsMeasuredValues()
    {
        using (var station = Station<FormW3_WRUxxx>())
        {
            var node = new TreeNode();
            Call(station, "TestTemperature", node);
            Assert.Equal(Color.LightGreen, node.BackColor);
        }
    }

    [Fact]
    public void W2_WDALI_SupplyOfTheNextBoardIsSetOnThePortStillOpen()
    {
        var supply = FormW2_WDALI.GWINSTEKPort;
        try
        {
            using (var station = Station<FormW2_WDALI>())
            {
                Call(station, "StartTestGWinstek");
                supply.Write("VOLT 0\r\n"); // the level is turned down between the boards
                Call(station, "StartTestGWinstek");
                Assert.DoesNotContain("GW Instek power source error!", Text(station, "TbLog"));
                supply.ReadTimeout = 2000;
                supply.Write("VOLT?\r\n");
                Assert.Equal("100", supply.ReadLine().Trim());
            }
        }
        finally { supply.Close(); }
    }

    // The board takes modulation on with the echo alone, no confirmation: the channel and emission step fails.
    [Fact]
    public void W2_WDALI_ChannelUsageFailsWhenModulationOnIsNotConfirmed()
    {
        standins.Board("uca.silent", "X");
        try
        {
            using (var station = Station<FormW2_WDALI>())
            {
                Call(station, "StartTestGWinstek"); // ShowError switches the AC source off
                Assert.False((bool)Call(station, "TestRFChannelUsage", new TreeNode()), Text(station, "TbLog"));
            }
        }
        finally { standins.Board("uca.silent", ""); FormW2_WDALI.GWINSTEKPort.Close(); }
    }

    [Fact]
    public void W2_WCOM_WaitsOnTheInsertPromptUntilTheBoardIsIn()
    {
        standins.Fixture("COM3 2 18=1000");
        FormStart.moduleID = "7105";
        bool boardIn = false, testedWithoutBoard = false, ended = false;
        int waited = 0;
        var station = Station<FormW2_WCOM>();
        try
        {
            // The operator scans the board with no step ticked, waits a while on the prompt, puts the board in, and
            // closes the window at the end.
            using (Operator(() =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != station && f.Visible).ToArray())
                    if (f is FormQRCode)
                    {
                        foreach (TreeNode node in ((TreeView)Get(station, "treeView1")).Nodes) node.Checked = false;
                        ((TextBox)Get(f, "TbCode")).Text = "710503";
                        ((Button)Get(f, "BtOK")).PerformClick();
                    }
                    else if (f is FormWhatDoNext && ((Label)Get(f, "LbMessage")).Text == "Vložte DPS do fixtury.")
                    {
                        if (++waited == 5) { standins.Fixture("COM3 2 18=10"); boardIn = true; }
                    }
                    else if (f is FormWhatDoNext)
                    {
                        testedWithoutBoard |= !boardIn;
                        ended = true;
                        ((Button)Get(f, "Bt3")).PerformClick();
                    }
                    else
                        f.Close();
            }))
                Call(station, "Start");
            Assert.True(ended);
            Assert.False(testedWithoutBoard);
        }
        finally
        {
            station.Dispose();
            FormW2_WCOM.GWINSTEKPort.Close();
            standins.Fixture();
        }
    }

    [Fact]
    public void W2_WCOM_SecondBoardsLabelListsItsFirmwareOnce()
    {
        const string fw = @"L:\WORK-Elektro\ISO\FW\F8249\V100\VYROBA\ID_57", copy = @"C:\Pracovni\AT\Tempfiles\boot_8249_v100.hex";
        Directory.CreateDirectory(fw);
        File.Copy(Path.Combine(Stubs, "ldrive/WORK-Elektro/ISO/FW/F8249/V100/VYROBA/ID_57/boot_8249_v100.hex"), fw + "/boot_8249_v100.hex", true);
        standins.Fixture("COM3 2 18=10");
        FormStart.moduleID = "7105";
        FormStart.PROCESORTYPE = new[,] { { "STM32", "UploadSTlink" } };
        var boards = new System.Collections.Generic.Queue<string>(new[] { "710501", "710502" });
        var station = Station<FormW2_WCOM>();
        try
        {
            using (var server = new ServerStandIn())
            {
                ChangeSetting("ServerURL", server.Url);
                // The operator scans two boards with the bootloader upload and the label ticked, prints both labels
                // and closes the window after the second.
                using (Operator(() =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != station && f.Visible).ToArray())
                        if (f is FormQRCode)
                        {
                            foreach (TreeNode node in ((TreeView)Get(station, "treeView1")).Nodes) node.Checked = node.Index % 10 == 0;
                            ((TextBox)Get(f, "TbCode")).Text = boards.Dequeue();
                            ((Button)Get(f, "BtOK")).PerformClick();
                        }
                        else if (f is FormWhatDoNext && ((Label)Get(f, "LbMessage")).Text == "Jak chcete pokračovat?")
                            ((Button)Get(f, boards.Count > 0 ? "Bt1" : "Bt3")).PerformClick();
                        else if (f is FormWhatDoNext && ((Label)Get(f, "LbMessage")).Text.StartsWith("Deska byla"))
                            ((Button)Get(f, "Bt3")).PerformClick();
                        else if (!(f is FormWhatDoNext))
                            f.Close();
                }))
                    Call(station, "Start");
                string label = File.ReadAllText(Directory.GetFiles(Path.Combine(server.Data, "stitky", "710502")).Single());
                Assert.Contains("SN: 710502 FW: F8249\\V100\\ID_57,\r\n", label);
            }
        }
        finally
        {
            station.Dispose();
            FormW2_WCOM.GWINSTEKPort.Close();
            standins.Fixture();
            Directory.Delete(fw, true);
            File.Delete(copy);
        }
    }

    [Fact]
    public void W12_UI31x_PirStepEnablesThePirAndSeesTheOperatorsWave()
    {
        standins.Fixture("COM3 1 206=0");
        using (var station = new FormW12_UI31x())
        {
            var bus = (Modbus_Poll_CS.modbus)Get(station, "MODBUS");
            bus.Open(Path.Combine(standins.Run, "COM3"), 19200, 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One);
            // The operator waves at the PIR once the step waits for it.
            var wave = System.Threading.Tasks.Task.Delay(1500).ContinueWith(_ => standins.Fixture("COM3 1 206=1"));
            try
            {
                var node = new TreeNode();
                Call(station, "TestPIR", node);
                Assert.Equal(Color.LightGreen, node.BackColor);
                var values = new ushort[1];
                bus.ReadFunction(1, 222, new TextBox(), ref values);
                Assert.Equal(1, values[0]);
            }
            finally
            {
                bus.Close();
                wave.Wait();
                standins.Fixture();
            }
        }
    }

    [Fact]
    public void W12_UI31x_KnobStepFailsTheKnobTheOperatorReportsBroken()
    {
        standins.Fixture("COM3 1 11=100", "COM3 1 10=0");
        using (var station = new FormW12_UI31x())
        {
            var bus = (Modbus_Poll_CS.modbus)Get(station, "MODBUS");
            bus.Open(Path.Combine(standins.Run, "COM3"), 19200, 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One);
            Put(station, "error", true);
            // The knob moves only later, so a step that misses the operator's answer ends instead of waiting for ever.
            var late = System.Threading.Tasks.Task.Delay(3000).ContinueWith(_ => standins.Fixture("COM3 1 11=200", "COM3 1 10=4"));
            try
            {
                var node = new TreeNode();
                // The operator answers "Nefunguje", the question's only button.
                using (Operator(() => Application.OpenForms.OfType<FormWhatDoNext>().ToList().ForEach(f => ((Button)Get(f, "Bt1")).PerformClick())))
                    Call(station, "TestKnob", node);
                Assert.Equal(Color.Red, node.BackColor);
            }
            finally
            {
                bus.Close();
                late.Wait();
                standins.Fixture();
            }
        }
    }

    // A board of four keys, all wired to the fixture, passes; one of six whose key 2 (bit 16) is not wired fails.
    [Theory]
    [InlineData("4 tlačítka", "32,4,8,1,0,0,0", "LightGreen")]
    [InlineData("6 tlačítek", "32,4,8,1,0,2,0", "Red")]
    public void W3_WINx_KeyStepPressesEachKeyThroughTheFixture(string keys, string wiring, string colour)
    {
        standins.Board("uca.V", wiring);
        using (var server = new ServerStandIn())
        {
            ChangeSetting("ServerURL", server.Url);
            string parameters = Path.Combine(server.Data, "parametry.txt");
            File.WriteAllText(parameters, File.ReadAllText(parameters).Replace("7108;60;4 tlačítka", "7108;60;" + keys));
            FormStart.moduleID = "7108";
            try
            {
                // The operator answers a key that does not answer with "Nefunguje."
                using (var station = Station<FormW3_WINx>())
                using (Operator(() => Application.OpenForms.OfType<FormWhatDoNext>().ToList().ForEach(f => ((Button)Get(f, "Bt4")).PerformClick())))
                {
                    var node = new TreeNode();
                    Call(station, "TestKeys", node);
                    Assert.Equal(Color.FromName(colour), node.BackColor);
                }
            }
            finally { standins.Board("uca.V", "8,4,8,4,0,0,0"); }
        }
    }
}
