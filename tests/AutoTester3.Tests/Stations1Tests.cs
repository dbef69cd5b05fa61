/*
 * Group 1's stations (FCR, DMINI, MC102, CSC, LUF20, MXIO): the steps that rest on the board's RS-485 poll behind the
 * fixture's converter, on the CSC board's service console (stubs/BoardSerial/csc.py on COM2, the fixed name the CSC
 * stations open in their working folder), on the success label the CSC station offers and on the AI9-16 range
 * of the MXIO 5000 ohm calibration; and one step of each other station of the group (FCR013 address, FCR015 register
 * list, FCR011 UC, MC102 test FW, LUF20 button 1, R20 DMINI MACs); CSC_new's J-Flash step and label, FCR011's end of a
 * board the server does not know, LUF20's IR sender off after its test. The stand-ins run with their up.sh in
 * temporary working folders; needs the serial shim preloaded (tests/run.sh).
 */
using System.IO.Ports;
using Modbus_Poll_CS;

public sealed class Group1StandIns : IDisposable
{
    public readonly string Run = RunFolder();
    public readonly ServerStandIn Server;

    public Group1StandIns()
    {
        // A CSC board whose sensor 0 reads 0.8 degrees low before calibration.
        State(Run, "boardserial.txt", "port;COM2;csc", "csc.t0;642");
        Up(Run, "BoardSerial");
        Server = new ServerStandIn();
    }

    public void Dispose()
    {
        Server.Dispose();
        Down(Run);
    }
}

public class Stations1Tests : IClassFixture<Group1StandIns>, IClassFixture<FixtureStandIn>, IDisposable
{
    readonly Group1StandIns standins;
    readonly FixtureStandIn fixture;
    readonly StationCulture culture = new StationCulture();

    public Stations1Tests(Group1StandIns standins, FixtureStandIn fixture)
    {
        this.standins = standins;
        this.fixture = fixture;
        UseSettings("ServerURL", standins.Server.Url, "Kazeta", "1", "ProductFolder", @"L:\WORK-Elektro\ISO\VYROBKY",
            "MasterCOM", Path.Combine(fixture.Run, "COM3"), "MasterBaudrate", "19200", "SlaveCOM", Path.Combine(fixture.Run, "COM4"),
            "JFlashsoftware", "Programmers/jflash.sh", "MailHost", "127.0.0.1", "MailPort", FreePort().ToString(), "MailDomain", "example.com", "MailTo", "t@example.com");
    }

    public void Dispose() => culture.Dispose();

    [Fact]
    public void DMINI_RS485_test_answers_the_boards_poll_once_the_fixture_switches_its_converter_on()
    {
        fixture.SetState("COM4 poll 1 0A if COM3 3 10&0x02=0x02");
        using (var station = new FormA13_DMINI())
        {
            var node = new TreeNode { Checked = true };
            Assert.True((bool)Call(station, "testKomunikace", node));
            Assert.Equal(System.Drawing.Color.LightGreen, node.BackColor);
        }
        fixture.SetState("");
    }

    [Fact]
    public void DMINI_power_step_switches_the_board_on_with_INIT_held()
    {
        int before = FixtureLog().Length;
        using (var station = new FormA13_DMINI())
        {
            Put(station, "error", true); // no supply here: no error-label dialog
            Call(station, "MinPowerTest", new TreeNode());
        }
        string[] writes = FixtureLog(before).Select(l => l.Substring(l.IndexOf(" COM3 ") + 1)).Where(l => l.StartsWith("COM3 2 10=")).ToArray();
        Assert.Equal(new[] { "COM3 2 10=0x0040", "COM3 2 10=0x0050", "COM3 2 10=0x0070", "COM3 2 10=0x0060" }, writes);
    }

    [Fact]
    public void DMINI_runtime_step_fails_a_processor_board_the_server_does_not_release()
    {
        using (var station = new FormA13_DMINI())
        using (Operator(() =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                if (f is FormWhatDoNext)
                    ((Button)f.Controls.Find("Bt3", true)[0]).PerformClick(); // "Netisknout"
                else if (f.GetType().Name == "MessageBoxForm")
                    f.Controls.OfType<Button>().First().PerformClick();
        }))
        {
            Put(station, "DPSplcserialnumber", "199999"); // not on the server
            var node = new TreeNode { Checked = true };
            Call(station, "UploadRT", node);
            Assert.True((bool)Get(station, "error"));
            Assert.Equal(System.Drawing.Color.Red, node.BackColor);
        }
    }

    [Fact]
    public void CSC_evidence_registers_the_board_and_prints_its_label()
    {
        FormStart.moduleID = "1106";
        FormStart.polozkaobjednavkyID = "19001";
        using (var station = new FormA4_CSC())
        using (Operator(ThirdButton)) // "Vytisknout"
        {
            Put(station, "DPSmainserialnumber", "190051");
            Put(station, "uploadedFW", "195,");
            Put(station, "uploadedFWfile", @"L:\WORK-Elektro\ISO\FW\F1106\V104\VYROBA\ID_195/csc_v104.hex");
            Call(station, "Evidence", "1106");
        }
        using (var station = new FormA4_CSC())
        using (Operator(ThirdButton)) // "Vytisknout"
        {
            // a board whose FW step the operator unchecked: no FW uploaded
            Put(station, "DPSmainserialnumber", "190052");
            Put(station, "uploadedFW", "");
            Call(station, "Evidence", "1106");
        }
        foreach (string board in new[] { "190051", "190052" })
        {
            Assert.Contains(board + ";11061;otestovana", File.ReadAllText(Path.Combine(standins.Server.Data, "dps.txt")));
            string label = Directory.GetFiles(Path.Combine(standins.Server.Data, "stitky", board)).Single();
            Assert.Contains("TESTED", File.ReadAllText(label));
        }
    }

    [Fact]
    public void CSC_short_and_connection_steps_fail_a_board_that_does_not_answer()
    {
        string state = Path.Combine(standins.Run, "boardserial.txt");
        File.AppendAllText(state, "csc.silent;1\n");
        try
        {
            using (var station = new FormA4_CSC())
            using (Operator(ThirdButton)) // a failed step's label question: "Netisknout"
            {
                var link = Link(station);
                var port = (SerialPort)Get(station, "SP1");
                port.PortName = Path.Combine(standins.Run, "COM2");
                port.Open();
                Assert.False((bool)Call(station, "TestShortcut", new TreeNode()));
                Assert.False((bool)Call(station, "TestConnection", new TreeNode()));
                port.Close();
                link.Close();
                Assert.True((bool)Get(station, "error"));
            }
        }
        finally
        {
            File.WriteAllLines(state, File.ReadAllLines(state).Where(l => l != "csc.silent;1"));
        }
    }

    [Fact]
    public void CSC_new_sensor_calibration_stores_the_offset_in_the_board_over_COM2()
    {
        string cwd = Environment.CurrentDirectory;
        Environment.CurrentDirectory = standins.Run; // the station opens "COM2" in its working folder
        try
        {
            using (var station = new FormA4_CSC_new())
                Assert.True((bool)Call(station, "calibratetemp", 0, 650.0, 647.0, 653.0, 50));
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
        }
        Assert.Contains("csc.o0;0008", File.ReadAllText(Path.Combine(standins.Run, "boardserial.txt")));
    }

    [Fact]
    public void CSC_new_labels_a_board_with_its_J_Flash_firmware_and_fails_one_J_Flash_cannot_reach()
    {
        FormStart.moduleID = "1107";
        FormStart.polozkaobjednavkyID = "19001";
        const string fw = @"L:\WORK-Elektro\ISO\FW\F1107\V201\VYROBA\ID_196", temp = @"C:\Pracovni\AT\Tempfiles\csc_display";
        Directory.CreateDirectory(fw);
        foreach (string f in Directory.GetFiles(Path.Combine(Stubs, "ldrive/WORK-Elektro/ISO/FW/F1107/V201/VYROBA/ID_196")))
            File.Copy(f, fw + "/" + Path.GetFileName(f), true);
        // The final FW step of a board with its serial scanned: the FW node as J-Flash left it.
        Func<Form, string, TreeNode> flash = (station, board) =>
        {
            FormStart.qrcode = board;
            Put(station, "DPSmainserialnumber", board);
            var node = new TreeNode { Checked = true };
            Call(station, "nahraniFinalJLINK", node);
            return node;
        };
        try
        {
            using (var station = new FormA4_CSC_new())
            using (Operator(ThirdButton)) // "Vytisknout"
            {
                Assert.Equal(System.Drawing.Color.LightGreen, flash(station, "190061").BackColor);
                Call(station, "Evidence", "1107");
            }
            string label = File.ReadAllText(Directory.GetFiles(Path.Combine(standins.Server.Data, "stitky", "190061")).Single());
            Assert.Contains("TESTED", label);
            Assert.Contains(@"F1107\V201\ID_196/csc_display_v201.bin", label);
            using (new BoardState("swd;dead\n"))
            using (var station = new FormA4_CSC_new())
            using (Operator(ThirdButton)) // a failed step's label question: "Netisknout"
            {
                Assert.Equal(System.Drawing.Color.Red, flash(station, "190062").BackColor);
                Assert.True((bool)Get(station, "error"));
            }
            int flashed = ProgrammersLog().Length;
            using (var station = new FormA4_CSC_new())
            using (Operator(ThirdButton)) // a failed step's label question: "Netisknout"
            {
                flash(station, "190069"); // a board the server does not know does not get released for programming
                Assert.True((bool)Get(station, "error"));
            }
            Assert.Equal(flashed, ProgrammersLog().Length);
        }
        finally
        {
            Directory.Delete(fw, true);
            File.Delete(temp + "_v201.bin");
            File.Delete(temp + ".jflash");
        }
    }

    [Fact]
    public void MXIO_5000_ohm_calibration_of_AI9_sets_the_range_of_AI9_to_AI16()
    {
        // AI9 reads the 1600 ohm check resistor as 1600.5 ohm
        fixture.SetState("COM3 1 8=0x3333\nCOM3 1 9=0x3333\nCOM3 1 10=0x3333\nCOM3 1 46=16005");
        using (var station = new FormB1_MXIO())
            Call(station, "Calibration5000OhmAI9", new TreeNode());
        var link = fixture.Open("COM3");
        var log = new TextBox();
        ushort[] values = new ushort[1];
        foreach (var (register, range) in new[] { (8, 0x3333), (9, 0x5555), (10, 0x5555) })
        {
            link.ReadFunction(1, (ushort)register, log, ref values);
            Assert.Equal(range, values[0]);
        }
        link.Close();
        fixture.SetState("");
    }

    // The fixture's writes logged since lines of its log were taken (fixture.log: "<time> COM3 <unit> <register>=0x....").
    string[] FixtureLog(int skip = 0) => File.ReadAllLines(Path.Combine(fixture.Run, "fixture.log")).Skip(skip).ToArray();

    // The lines of a station's good-board block in stubs/Fixture/fixture.txt ("#<station> <line>").
    static string[] GoodBoard(string station) => File.ReadAllLines(Path.Combine(Stubs, "Fixture", "fixture.txt"))
        .Where(l => l.StartsWith("#" + station + " ")).Select(l => l.Substring(station.Length + 2)).ToArray();

    // The station's own Modbus link opened on the fixture, as its Start opens it (the step's caller closes it).
    static modbus Link(object station)
    {
        var link = (modbus)Get(station, "MODBUS");
        Assert.True(link.Open(new FindSettings().FindValueOf("MasterCOM"), 19200, 8, Parity.None, StopBits.One), link.modbusStatus);
        return link;
    }

    [Fact]
    public void FCR013_address_step_writes_the_reserved_address_into_the_board_and_Evidence_registers_it()
    {
        FormStart.moduleID = "1101";
        FormStart.polozkaobjednavkyID = "19001";
        int before = FixtureLog().Length;
        using (var station = new FormA10_FCR013())
        using (Operator(ThirdButton)) // "Vytisknout"
        {
            var link = Link(station);
            Put(station, "DPSmainserialnumber", "190001");
            var node = new TreeNode { Checked = true };
            Call(station, "SetAddress", node);
            Call(station, "Evidence", "1101");
            link.Close();
            Assert.Equal(System.Drawing.Color.LightGreen, node.BackColor);
            Assert.False((bool)Get(station, "error"));
        }
        Assert.Contains(FixtureLog(before), l => l.EndsWith(" COM3 1 4=0x0001"));
        string[] board = standins.Server.Dps("190001");
        Assert.Equal(new[] { "otestovana", "1901", "1" }, new[] { board[2], board[5], board[6] });
        string label = Directory.GetFiles(Path.Combine(standins.Server.Data, "stitky", "190001")).Single();
        Assert.Contains("ADR: 1", File.ReadAllText(label));
    }

    [Fact]
    public void FCR013_power_step_fails_a_board_whose_draw_does_not_change()
    {
        using (var station = new FormA10_FCR013()) // its supply unreached: both readings 0 W
        using (Operator(ThirdButton)) // the error label's question: "Netisknout"
        {
            var link = Link(station);
            var node = new TreeNode { Checked = true };
            Call(station, "MinPowerTest", node);
            link.Close();
            Assert.Equal(System.Drawing.Color.Red, node.BackColor);
            Assert.True((bool)Get(station, "error"));
        }
    }

    [Fact]
    public void FCR015_RTC_test_passes_a_clock_that_ran_on_for_fifteen_seconds()
    {
        // Set to 12:09:00 on Monday 2 March 2026 (BCD), read back at 12:09:15.
        fixture.SetState("COM3 1 49=0x0915\nCOM3 1 50=0x0112\nCOM3 1 51=0x0302\nCOM3 1 52=0x0026");
        using (var station = new FormA10_FCR015())
        using (Operator(ThirdButton)) // a failed step's label question: "Netisknout"
        {
            var link = Link(station);
            Put(station, "RTCvalue1", 0x0900L);
            Put(station, "RTCvalue2", 0x0112L);
            Put(station, "RTCvalue3", 0x0302L);
            Put(station, "RTCvalue4", 0x0026L);
            var node = new TreeNode { Checked = true };
            Call(station, "TestRTC", node);
            link.Close();
            Assert.Equal(System.Drawing.Color.LightGreen, node.BackColor);
        }
        fixture.SetState("");
    }

    [Fact]
    public void FCR015_register_list_writes_the_order_items_parameters_into_the_board()
    {
        FormStart.polozkaobjednavkyID = "19002"; // registers 30;5, 31;120, 32;1 (one above in the board)
        int before = FixtureLog().Length;
        using (var station = new FormA10_FCR015())
        using (Operator(ThirdButton)) // a failed step's label question: "Netisknout"
        {
            var link = Link(station);
            var node = new TreeNode { Checked = true };
            Call(station, "UploadParametrizace", node);
            link.Close();
            Assert.Equal(System.Drawing.Color.LightGreen, node.BackColor);
            Assert.Contains("Nahrán parametrizační soubor.", Text(station, "TbProtokol"));
        }
        string[] writes = FixtureLog(before).Select(l => l.Substring(l.IndexOf(" COM3 ") + 1)).ToArray();
        Assert.Equal(new[] { "COM3 1 31=0x0005", "COM3 1 32=0x0078", "COM3 1 33=0x0001" }, writes.Take(3));
        Assert.Equal("COM3 1 33=0x0001", writes.Last());
    }

    [Fact]
    public void FCR011_and_MXIO_register_lists_write_the_last_register_too()
    {
        int before = FixtureLog().Length;
        using (Operator(ThirdButton)) // a failed step's label question: "Netisknout"
        {
            FormStart.polozkaobjednavkyID = "19001"; // registers 20;0x0101, 21;450 (one above in the board)
            using (var station = new FormA6_FCR011())
            {
                var link = Link(station);
                Call(station, "UploadParametrizace", new TreeNode());
                link.Close();
            }
            FormStart.polozkaobjednavkyID = "19002"; // registers 30;5, 31;120, 32;1
            using (var station = new FormB1_MXIO())
            {
                Call(station, "SetRegisterList", new TreeNode());
                ((modbus)Get(station, "MODBUS")).Close();
            }
        }
        Assert.Contains(FixtureLog(before), l => l.EndsWith(" COM3 1 22=0x01C2"));
        Assert.Contains(FixtureLog(before), l => l.EndsWith(" COM3 1 33=0x0001"));
    }

    [Fact]
    public void FCR011_UC_step_judges_the_boards_temperature_through_the_stations_own_Modbus_wrappers()
    {
        fixture.SetState(string.Join("\n", GoodBoard("FormA6_FCR011"))); // the board reads 23.50 degrees
        using (var station = new FormA6_FCR011())
        using (Operator(ThirdButton)) // a failed step's label question: "Netisknout"
        {
            var link = Link(station);
            var node = new TreeNode { Checked = true };
            Call(station, "TestUC", node);
            link.Close();
            Assert.Equal(System.Drawing.Color.LightGreen, node.BackColor);
            Assert.False((bool)Get(station, "error"));
            Assert.Contains("UC - temperature: 23,50", Text(station, "TbProtokol"));
        }
        fixture.SetState("");
    }

    // The operator answers every question with its third button and every message box with its first, and the test
    // keeps what each said.
    [Fact]
    public void FCR011_board_the_server_does_not_know_ends_failed_with_its_protocol_mail_and_the_next_board_question()
    {
        FormStart.moduleID = "1103";
        FormStart.qrcode = "19012";
        FormStart.kazetaNAME = "K1"; // the mail's sender
        var prompts = new System.Collections.Generic.List<string>();
        try
        {
            using (var station = new FormA6_FCR011())
            using (Operator(() =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
                    if (f is FormWhatDoNext)
                    {
                        prompts.Add(f.Controls.Find("LbMessage", true)[0].Text);
                        ((Button)f.Controls.Find("Bt3", true)[0]).PerformClick(); // "Netisknout", then "Zavřít okno"
                    }
                    else if (f.GetType().Name == "MessageBoxForm")
                    {
                        prompts.Add(f.Text);
                        f.Controls.OfType<Button>().First().PerformClick();
                    }
            }))
            {
                var link = Link(station);
                Put(station, "DPSmainserialnumber", "19012");
                foreach (TreeNode n in ((TreeView)Get(station, "treeView1")).Nodes) n.Checked = n.Index == 0 || n.Index == 8; // final FW, address
                Call(station, "Test");
                link.Close();
                Assert.True((bool)Get(station, "error"));
            }
        }
        finally
        {
            FormStart.kazetaNAME = "";
        }
        // no message box: EndTest got through its mail
        Assert.Equal(new[] { "Načtena nevhodná deska\r\nChcete vytisknout označovací štítek?\r\n", "Jak chcete pokračovat?" }, prompts);
        Assert.Single(standins.Server.Protocols("19012"), f => f.EndsWith("_protocol_chyba.txt"));
    }

    [Fact]
    public void MC102_no_current_test_FW_goes_to_the_NEC_programmer_with_the_fixed_device_file()
    {
        const string testFW = @"L:\WORK-Elektro\ISO\FW\F1102\TEST\VYROBA\test_mc102.hex"; // the product's parameter 69
        UseSettings("NECsoftware", "Programmers/nec.sh", "MasterCOM", Path.Combine(fixture.Run, "COM3"), "MasterBaudrate", "19200");
        File.Copy(Path.Combine(Stubs, "ldrive/WORK-Elektro/ISO/FW/F1102/TEST/VYROBA/test_mc102.hex"), testFW, true);
        try
        {
            using (var station = new FormA2_MC102_no_current())
            using (Operator(ThirdButton)) // a failed step's label question: "Netisknout"
            {
                int programmed = station.UploadTestNEC("78F0503.prm", testFW);
                ((modbus)Get(station, "MODBUS")).Close();
                Assert.Equal(1, programmed);
                Assert.Equal(System.Drawing.Color.LightGreen, ((TreeView)Get(station, "treeView1")).Nodes[0].BackColor);
                Assert.False((bool)Get(station, "error"));
            }
            Assert.EndsWith("NEC 78F0503.prm " + testFW, ProgrammersLog().Last());
        }
        finally
        {
            File.Delete(testFW);
        }
    }

    [Fact]
    public void LUF20_button_1_lights_LED_1_and_pulls_relay_1()
    {
        FormStart.moduleID = "1108";
        fixture.SetState(string.Join("\n", GoodBoard("FormA9_LUF20")) + "\nCOM3 1 100=1");
        int before = FixtureLog().Length;
        using (var station = new FormA9_LUF20())
        using (Operator(ThirdButton)) // a failed step's label question: "Netisknout"
        {
            var link = Link(station);
            Put(station, "pushbuttontime", 300);
            var node = new TreeNode { Checked = true };
            Call(station, "TestIO1", node);
            link.Close();
            Assert.Equal(System.Drawing.Color.LightGreen, node.BackColor);
            Assert.False((bool)Get(station, "error"));
            foreach (string check in new[] { "BUTTON 1", "RELAY 1", "LED 1" })
                Assert.Contains("Test " + check, Text(station, "TbProtokol"));
        }
        string[] plunger = FixtureLog(before).Where(l => l.Contains(" COM3 1 10=")).ToArray();
        Assert.Equal(new[] { "0x0001", "0x0000" }, plunger.Select(l => l.Substring(l.Length - 6)));
        fixture.SetState("");
    }

    [Fact]
    public void LUF20_evidence_labels_a_board_whose_FW_step_was_unchecked()
    {
        FormStart.moduleID = "1108";
        FormStart.polozkaobjednavkyID = "19001";
        using (var station = new FormA9_LUF20())
        using (Operator(ThirdButton)) // "Vytisknout"
        {
            Put(station, "DPSmainserialnumber", "190071");
            Call(station, "Evidence", "1108");
        }
        string label = Directory.GetFiles(Path.Combine(standins.Server.Data, "stitky", "190071")).Single();
        Assert.Contains("TESTED", File.ReadAllText(label));
    }

    [Fact]
    public void LUF20_IR_test_switches_the_IR_sender_off_so_the_next_boards_standby_passes()
    {
        FormStart.moduleID = "1108";
        fixture.SetState(string.Join("\n", GoodBoard("FormA9_LUF20")) + "\nCOM3 1 100=1");
        using (var station = new FormA9_LUF20())
        using (Operator(ThirdButton)) // a failed step's label question: "Netisknout"
        {
            var link = Link(station);
            Put(station, "pushbuttontime", 300);
            TreeNode ir = new TreeNode { Checked = true }, standby = new TreeNode { Checked = true };
            Call(station, "TestIR", ir);
            Call(station, "TestSTANDBY", standby); // the next board's first test
            link.Close();
            Assert.Equal(new[] { System.Drawing.Color.LightGreen, System.Drawing.Color.LightGreen }, new[] { ir.BackColor, standby.BackColor });
        }
        fixture.SetState("");
    }

    [Fact]
    public void R20_DMINI_writes_the_servers_two_MACs_into_the_board_with_CloudBowTool()
    {
        string run = RunFolder(), cwd = Environment.CurrentDirectory;
        UseSettings("ServerURL", standins.Server.Url, "CloudBowTool", "CloudBowTool.exe", "CloudBowTool settings", "CloudBowTool.ini",
            "BoardIP", "127.0.0.1", "BoardIP2", "127.0.0.1");
        Up(cwd, "WindowsTools");
        Environment.SetEnvironmentVariable("RUN", run); // the board's state the tool writes: run/board/board.txt
        FormStart.moduleID = "3190"; // parameter 77: two MACs
        try
        {
            using (var board = new SilentPort())
            {
                File.WriteAllText("C:/Pracovni/AT/Scriptfiles/CloudBowTool/CloudBowTool.ini", "port=" + board.Port + "\n");
                using (var station = new FormR20_DMINI())
                using (Operator(ThirdButton)) // a failed step's label question: "Netisknout"
                {
                    Put(station, "DPSplcserialnumber", "319001");
                    Put(station, "pocetmac", "2");
                    var node = new TreeNode { Checked = true };
                    Assert.True((bool)Call(station, "SetMAC", node));
                    Assert.Equal(System.Drawing.Color.LightGreen, node.BackColor);
                }
            }
            string[] macs = standins.Server.Dps("319001")[8].Split('~');
            var state = File.ReadAllLines(Path.Combine(run, "board", "board.txt")).Select(l => l.Split(';')).ToDictionary(l => l[0], l => l[1]);
            Assert.Equal(macs, new[] { state["mac"], state["mac2"] });
        }
        finally
        {
            Environment.SetEnvironmentVariable("RUN", null);
            Directory.Delete(run, true);
        }
    }
}
