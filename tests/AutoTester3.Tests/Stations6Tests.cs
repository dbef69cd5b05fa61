/*
 * Group 6's stations (R21 BEGW, R22 HLxxx, R23 2MRADIO, R25 SGIM, R2 KSC500, R3 WKEY, R3 WUSB, R5 UT090): the steps
 * that rest on what the board's serial stand-in (stubs/BoardSerial) gained for them: the operator's key presses of
 * the WKEY radio key (uca.keys) and the UT090 transmitter's service console (ut090.py); and each station's own step
 * with the production server on a fresh copy of its data and the programmers' stand-ins (their firmware folders of
 * the L: drive copied into the working folder under the Windows names start.sh links them by). The stand-ins run
 * with their up.sh in a temporary working folder; needs the serial shim preloaded (tests/run.sh).
 */
using System.Drawing;
using System.IO.Ports;
using System.Threading;
using scpioverlan;
using Timer = System.Windows.Forms.Timer;

public class Stations6Tests : IDisposable
{
    readonly string run = RunFolder();
    readonly StationCulture culture = new StationCulture();

    void StartBoard(params string[] state)
    {
        State(run, "boardserial.txt", state);
        File.WriteAllText(Path.Combine(run, "fixture.log"), "");
        Up(run, "BoardSerial");
        // the WKEY opens the fixture's master module too, which it never uses: none here
        UseSettings("STLinkport", Path.Combine(run, "COM10"), "MasterCOM", Path.Combine(run, "COM3"), "MasterBaudrate", "19200");
    }

    ServerStandIn server;
    readonly System.Collections.Generic.List<string> made = new System.Collections.Generic.List<string>();

    // The production server on a fresh copy of its data, with settings.txt and procesortype.txt as FormStart loads
    // them (the board's UART in run), operator 7 on order item 6001 of the product, and the firmware folders of the
    // L: drive (under stubs/ldrive/WORK-Elektro/ISO/FW) in the working folder under their Windows names.
    void Serve(string product, params string[] firmware)
    {
        new FormStart().Dispose();
        server = new ServerStandIn();
        ChangeSetting("ServerURL", server.Url);
        ChangeSetting("STLinkport", Path.Combine(run, "COM10"));
        ChangeSetting("MasterCOM", Path.Combine(run, "COM3"));
        FormStart.moduleID = product;
        FormStart.UzivatelID = "7";
        FormStart.polozkaobjednavkyID = "6001";
        foreach (string folder in firmware)
        {
            string from = Path.Combine(Stubs, "ldrive/WORK-Elektro/ISO/FW", folder), to = @"L:\WORK-Elektro\ISO\FW\" + folder.Replace('/', '\\');
            if (Directory.Exists(to)) continue;
            made.Add(to);
            foreach (string f in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(to + f.Substring(from.Length)));
                File.Copy(f, to + f.Substring(from.Length));
                made.Add(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(f)); // the stations' copy to flash
            }
        }
    }

    // The board's label on the server, as the stations print it.
    string Label(string barcode) => File.ReadAllText(Directory.GetFiles(Path.Combine(server.Data, "stitky", barcode)).Single());

    // The operator's answers: types the code answer(prompt) gives where a station asks for one; on a question presses
    // the button captioned answer(question) (closes it when there is none); on a message box presses Yes (print the
    // label), or yesOrNo, or OK.
    static Timer Answers(Func<string, string> answer, string yesOrNo = "Yes") => Operator(() =>
    {
        foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
        {
            if (f.GetType().Name == "MessageBoxForm")
                f.Controls.OfType<Button>().First(b => b.Text == yesOrNo || b.Text == "OK").PerformClick();
            if (f is FormQRCode)
            {
                f.Controls.Find("TbCode", true)[0].Text = answer(f.Controls.Find("LbPrompt", true)[0].Text);
                ((Button)f.Controls.Find("BtOK", true)[0]).PerformClick();
            }
            if (f is FormWhatDoNext)
            {
                string caption = answer(f.Controls.Find("LbMessage", true)[0].Text);
                Button button = f.Controls.Find("PnButtons", true)[0].Controls.OfType<Button>().FirstOrDefault(b => b.Text == caption);
                if (button != null) button.PerformClick(); else f.Close();
            }
        }
    });

    public void Dispose()
    {
        culture.Dispose();
        Down(run);
        server?.Dispose();
        foreach (string f in made.Where(File.Exists)) File.Delete(f);
        foreach (string d in made.Where(Directory.Exists)) Directory.Delete(d, true);
    }

    [Fact]
    public void R3_WKEY_KeyTestSeesTheFourKeysTheOperatorPresses()
    {
        StartBoard("port;COM10;uca", "uca.echo;1", "uca.V;0,0,0,0,0");
        using (var station = new FormR3_WKEY())
        {
            Put(station, "error", true); // keeps ShowError's dialog away
            int ticks = 0;
            // The operator presses the keys once asked to; after 10 s he gives up with "Nefunguje".
            using (Operator(() =>
            {
                if (++ticks == 1) File.AppendAllText(Path.Combine(run, "boardserial.txt"), "uca.keys;1 2 3 4\n");
                if (ticks == 33) FormStart.returnvalue = 1;
            }, 300))
            {
                var node = new TreeNode();
                Call(station, "TestKeys", node);
                ((SerialPort)Get(station, "STLinkport")).Close();
                Assert.Equal(Color.LightGreen, node.BackColor);
            }
        }
    }

    // The board takes modulation on with the echo alone, no confirmation: the channel and emission step fails.
    // WKEY and WUSB colour the step's node red themselves.
    [Theory]
    [InlineData(typeof(FormR3_WKEY))]
    [InlineData(typeof(FormR3_WUSB))]
    public void R3_ChannelUsageFailsWhenModulationOnIsNotConfirmed(Type type)
    {
        StartBoard("port;COM10;uca", "uca.echo;1", "uca.silent;X");
        using (var station = (Form)Activator.CreateInstance(type))
        {
            Put(station, "error", true); // keeps ShowError's dialog away
            var node = new TreeNode();
            bool passed = (bool)Call(station, "TestRFChannelUsage", node);
            ((SerialPort)Get(station, "STLinkport")).Close();
            Assert.False(passed, Text(station, "TbLog"));
            Assert.Equal(Color.Red, node.BackColor);
        }
    }

    [Fact]
    public void R5_UT090_SensorTestReadsTheTransmittersValues()
    {
        StartBoard("port;COM10;ut090", "ut090.boot;CO2 FOUND", "ut090.temperature;23.50", "ut090.humidity;45.20", "ut090.co2;1200");
        using (var station = new FormR5_UT090())
        {
            Put(station, "error", true); // keeps ShowError's dialog away
            Call(station, "OpenCommunicationwithmodule");
            var port = (SerialPort)Get(station, "STLinkport");
            // The fixture powers the board (its log of register writes), which greets as the FW step expects.
            File.AppendAllText(Path.Combine(run, "fixture.log"), "COM3 1 9=0x0001\n");
            Thread.Sleep(1000);
            Assert.Contains("CO2 FOUND", port.ReadExisting());
            var node = new TreeNode();
            Call(station, "TestSensor", node);
            port.Close();
            Assert.Equal(Color.LightGreen, node.BackColor);
            Assert.Contains("CO2 sensoru: 1200", Text(station, "TbLog"));
        }
    }

    [Fact]
    public void R3_WUSB_SecondBoardsLabelListsOnlyItsOwnFirmware()
    {
        StartBoard("port;COM10;uca", "uca.echo;1");
        Serve("6160", "F8249/V100/VYROBA/ID_57");
        int board = 1;
        using (var station = new FormR3_WUSB())
        {
            var tree = (TreeView)Get(station, "treeView1");
            // Two boards in one session, each with its bootloader flashed and its label printed.
            using (Answers(prompt =>
            {
                if (prompt == "Vložte DPS do fixtury.")
                    foreach (TreeNode node in tree.Nodes) node.Checked = node.Index == 0 || node.Index == 8;
                return prompt == "Načti DPS" ? "60005" + board : prompt == "Vložte DPS do fixtury." ? "DPS vložena"
                    : prompt == "Jak chcete pokračovat?" && board++ == 1 ? "Naprogramovat další" : "Nezavírat";
            }))
                Call(station, "Start");
            ((SerialPort)Get(station, "STLinkport")).Close();
            Assert.Equal("OK", ((Button)Get(station, "BtInfo")).Text);
        }
        Assert.Equal(new[] { "otestovana", "615" }, new[] { server.Dps("600052")[2], server.Dps("600052")[10] });
        Assert.Contains("DPS 6160 WUSB  SN: 600052 FW: F8249\\V100\\ID_57,\r\n", Label("600052"));
    }

    // The operator re-scans a board already tested and answers No to releasing it: its firmware step ends the board
    // failed (an error protocol, no registration, no label), and the station stays open.
    [Fact]
    public void R3_WUSB_TestedBoardNotReleasedEndsFailedWithoutLabel()
    {
        StartBoard("port;COM10;uca", "uca.echo;1");
        Serve("6160", "F8249/V100/VYROBA/ID_57");
        string dps = Path.Combine(server.Data, "dps.txt");
        File.WriteAllLines(dps, File.ReadAllLines(dps).Select(l => l.StartsWith("600053;") ? l.Replace(";volna;;", ";otestovana;2025-01-02 10:00:00;") : l));
        using (var station = new FormR3_WUSB())
        {
            var tree = (TreeView)Get(station, "treeView1");
            using (Answers(prompt =>
            {
                if (prompt == "Vložte DPS do fixtury.")
                    foreach (TreeNode node in tree.Nodes) node.Checked = node.Index == 0 || node.Index == 8;
                return prompt == "Načti DPS" ? "600053" : prompt == "Vložte DPS do fixtury." ? "DPS vložena" : "Nezavírat";
            }, "No"))
                Call(station, "Start");
            ((SerialPort)Get(station, "STLinkport")).Close();
            Assert.Equal("ERROR", ((Button)Get(station, "BtInfo")).Text);
            Assert.False(station.IsDisposed);
        }
        Assert.Single(server.Protocols("600053"), f => f.EndsWith("_protocol_chyba.txt"));
        Assert.False(Directory.Exists(Path.Combine(server.Data, "stitky", "600053")));
    }

    [Fact]
    public void R21_BEGW_FinalFirmwareStepColoursItsOwnNode()
    {
        StartBoard("port;COM10;uca", "uca.echo;1");
        Serve("6110", "F8249/V102/VYROBA/ID_59");
        FormStart.qrcode = "600001";
        int before = ProgrammersLog().Length;
        using (var supply = new SilentPort())
        using (var station = new FormR21_BEGW())
        using (Answers(prompt => "Nezavírat"))
        {
            Put(station, "DPSmainserialnumber", "600001");
            ((LANSCPI)Get(station, "RIGOLDP832A")).Connect("127.0.0.1", supply.Port);
            Call(station, "FindFWs", "6110");
            var tree = (TreeView)Get(station, "treeView1");
            foreach (TreeNode node in tree.Nodes) node.Checked = node.Index == 8; // the final firmware alone
            Call(station, "Test");
            ((SerialPort)Get(station, "STLinkport")).Close();
            ((LANSCPI)Get(station, "RIGOLDP832A")).Close();
            Assert.Equal(Color.LightGreen, tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Firmware upload ST - Final").BackColor);
            Assert.NotEqual(Color.LightGreen, tree.Nodes.Cast<TreeNode>().Single(n => n.Text == "Create label").BackColor);
        }
        Assert.Contains("app_8249_v102.hex", ProgrammersLog().Skip(before).Single());
    }

    // The board takes modulation on with the echo alone, no confirmation: the channel and emission step fails.
    [Theory]
    [InlineData(typeof(FormR21_BEGW))]
    [InlineData(typeof(FormR22_HLxxx))]
    [InlineData(typeof(FormR23_2MRADIO))]
    public void ChannelUsageFailsWhenModulationOnIsNotConfirmed(Type type)
    {
        StartBoard("port;COM10;uca", "uca.echo;1", "uca.silent;X");
        using (var station = (Form)Activator.CreateInstance(type))
        {
            Put(station, "error", true); // keeps ShowError's dialog away
            bool passed = (bool)Call(station, "TestRFChannelUsage", new TreeNode());
            ((SerialPort)Get(station, "STLinkport")).Close();
            Assert.False(passed, Text(station, "TbLog"));
        }
    }

    // A radio station's Test on the next board (600002), with the steps the theory names checked, after the board
    // before left its spectrum; the supply takes commands and answers none; the operator prints no error label and
    // keeps the station open. The station's error flag after it.
    bool TestNextBoard(Type type, Func<TreeNode, bool> check)
    {
        StartBoard("port;COM10;uca", "uca.echo;1");
        Serve("6110");
        using (var supply = new SilentPort())
        using (var station = (Form)Activator.CreateInstance(type))
        using (Answers(prompt => prompt.StartsWith("Jak") ? "Nezavírat" : "Netisknout"))
        {
            Put(station, "DPSmainserialnumber", "600002");
            Put(station, "spectrogram", new float[] { -42 });
            ((LANSCPI)Get(station, "RIGOLDP832A")).Connect("127.0.0.1", supply.Port);
            foreach (TreeNode node in ((TreeView)Get(station, "treeView1")).Nodes) node.Checked = check(node);
            Call(station, "Test");
            ((SerialPort)Get(station, "STLinkport")).Close();
            ((LANSCPI)Get(station, "RIGOLDP832A")).Close();
            return (bool)Get(station, "error");
        }
    }

    // The next board's spectrogram step fails (no analyser): what goes up as its spectrum is empty, not the board
    // before's.
    [Theory]
    [InlineData(typeof(FormR21_BEGW), 5)]
    [InlineData(typeof(FormR22_HLxxx), 7)]
    [InlineData(typeof(FormR23_2MRADIO), 5)]
    [InlineData(typeof(FormR18_BBS), 5)]
    public void NextBoardWhoseSpectrumFailsUploadsNoneOfTheBoardBefore(Type type, int spectrogram)
    {
        Assert.True(TestNextBoard(type, node => node.Index == spectrogram));
        string spectrum = Directory.GetFiles(Path.Combine(server.Data, "protokoly", "600002"), "*_spektrogram*.txt").Single();
        Assert.Equal("", File.ReadAllText(spectrum));
    }

    // The analyser refuses its configuration (the board's channel beyond its 4.4 GHz): the board fails there, and
    // its calibration is not written (before, the step after it wrote the board before's, or -1, and passed).
    [Theory]
    [InlineData(typeof(FormR21_BEGW), 2)]
    [InlineData(typeof(FormR22_HLxxx), 4)]
    [InlineData(typeof(FormR23_2MRADIO), 2)]
    [InlineData(typeof(FormR3_WKEY), 2)]
    [InlineData(typeof(FormR12_WSL), 2)]
    [InlineData(typeof(FormR13_WWIN), 2)]
    [InlineData(typeof(FormR18_BBS), 2)]
    public void AnalyserRefusingItsConfigurationFailsTheBoardBeforeItsCalibrationIsWritten(Type type, int analyser)
    {
        made.Add("sadev.txt");
        File.WriteAllText("sadev.txt", "channel;4400000000;25000\n");
        Assert.True(TestNextBoard(type, node => node.Index == analyser || node.Index == analyser + 1));
        Assert.DoesNotContain("uca.calibration;", File.ReadAllText(Path.Combine(run, "boardserial.txt")));
    }

    [Fact]
    public void R22_HLxxx_MainFirmwareStepGivesTheBoardAMacAndFlashesTheMainProcessor()
    {
        StartBoard("port;COM10;uca", "uca.echo;1");
        Serve("6120", "F6120/V100/VYROBA/ID_603");
        FormStart.qrcode = "600011";
        int before = ProgrammersLog().Length;
        using (var station = new FormR22_HLxxx())
        {
            Put(station, "DPSmainserialnumber", "600011");
            Put(station, "error", true); // keeps ShowError's dialog away
            var node = new TreeNode();
            Call(station, "setMAC", node);
            Call(station, "UploadFWMain", node);
            ((SerialPort)Get(station, "STLinkport")).Close();
            Assert.Equal(Color.LightGreen, node.BackColor);
            Assert.Matches("^[0-9A-F]{12}$", (string)Get(station, "mac"));
            Assert.Equal(Get(station, "mac"), server.Dps("600011")[8]);
        }
        Assert.Contains("rtboot_6120_v100.bin", ProgrammersLog().Skip(before).Single(l => l.Contains("J-Flash")));
    }

    [Fact]
    public void R23_2MRADIO_RFAddressStepStoresTheServersAddressInTheBoard()
    {
        StartBoard("port;COM10;uca", "uca.echo;1");
        Serve("6130");
        using (var station = new FormR23_2MRADIO())
        {
            Put(station, "DPSmainserialnumber", "600021");
            Put(station, "error", true); // keeps ShowError's dialog away
            bool set = (bool)Call(station, "SETRFAddress", new TreeNode());
            ((SerialPort)Get(station, "STLinkport")).Close();
            Assert.True(set, Text(station, "TbLog"));
        }
        string[] board = server.Dps("600021");
        Assert.Contains("RF" + board[9], board[8]);
        Assert.Contains("uca.address;" + Convert.ToInt32(board[9], 16), File.ReadAllText(Path.Combine(run, "boardserial.txt")));
    }

    [Fact]
    public void R25_SGIM_MechanicalRegistersTheProductWithTheScannedParts()
    {
        Serve("6140");
        FormStart.printerNAME = "TSC-01";
        using (var station = new FormR25_SGIM())
        using (Answers(prompt => prompt.Contains("Zdroj") ? "SG123456" : "600031"))
        {
            Call(station, "FindComponents", "6140");
            Put(station, "FWID", "610,611,"); // as the two uploads leave it
            var node = new TreeNode();
            Call(station, "Mechanical", node);
            Assert.Equal(Color.LightGreen, node.BackColor);
        }
        string[] board = server.Dps("600031");
        Assert.Equal(new[] { "otestovana", "610,611" }, new[] { board[2], board[10] });
        Assert.Contains("Komponenty: PN61402~123456;PN61401~600031;", Label(board[7]));
        // the product's record keeps its customer number in its own field
        string[] product = File.ReadAllLines(Path.Combine(server.Data, "vyrobni_cisla.txt")).Select(l => l.Split(';')).Single(r => r[0] == board[7]);
        Assert.Equal(7, product.Length);
        Assert.StartsWith("CA6140-", product[6]);
    }

    [Fact]
    public void R2_KSC500_RegistersThePreloadedFirmwareAndPrintsItsLabel()
    {
        Serve("6180");
        FormStart.qrcode = "600071";
        using (var station = new FormR2_KSC500())
        using (Answers(prompt => prompt.StartsWith("Deska byla") ? "Vytisknout" : "Nezavírat"))
        {
            Put(station, "DPSmainserialnumber", "600071");
            foreach (TreeNode node in ((TreeView)Get(station, "treeView1")).Nodes) node.Checked = false; // the operator's checks
            Call(station, "Test");
            Assert.Equal("OK", ((Button)Get(station, "BtInfo")).Text);
        }
        Assert.Equal(new[] { "otestovana", "619" }, new[] { server.Dps("600071")[2], server.Dps("600071")[10] });
        Assert.Contains("TESTED", Label("600071"));
    }

    [Fact]
    public void R2_KSC500_BoardWhoseSupplyWasNotFoundIsNotRegistered()
    {
        Serve("6180");
        FormStart.qrcode = "600072";
        using (var station = new FormR2_KSC500())
        using (Answers(prompt => "Nezavírat"))
        {
            Put(station, "DPSmainserialnumber", "600072");
            // as the start leaves it when it finds no supply: the error shown and every step unchecked
            Put(station, "error", true);
            foreach (TreeNode node in ((TreeView)Get(station, "treeView1")).Nodes) node.Checked = false;
            Call(station, "Test");
            Assert.Equal("ERROR", ((Button)Get(station, "BtInfo")).Text);
        }
        Assert.NotEqual("otestovana", server.Dps("600072")[2]);
    }
}
