/*
 * Group 2's stations (C3 MIDI/RCIO, C4 MARKMX/RXIO, C5 TORLALOR, C6 BMIDI and the older D1001, P400, MXPLC,
 * MXPLC_BECK): the steps that rest on the older stations' savedata files and the programmers they name, on the
 * steps of RXIO, P400, MARKMX (a board the server does not know), MIDI (a tested board not released) and
 * MXPLC/MXPLC_BECK (the supply's port on the next board), the programming steps of RCIO, MARKMX and BMIDI, TORLALOR's firmware upload to a board that does not answer, and TORLALOR's FENTEVO number tool, with the
 * production server on a fresh copy of its data; RXIO's DI test and TORLALOR's PCB number check on the fixture stand-in. The programs started with a file or a Windows folder as working directory need the shim preloaded
 * (tests/run.sh).
 */
using System.Drawing;
using System.Text;

public class Stations2Tests : IClassFixture<FixtureStandIn>, IDisposable
{
    readonly ServerStandIn server;
    readonly FixtureStandIn fixture;
    readonly string[] made = { @"L:\WORK-Elektro\ISO\FW\F0802\VYROBA", @"L:\WORK-Elektro\ISO\FW\F0400\VYROBA\p400.xcf",
        @"L:\WORK-Elektro\ISO\FW\F0901\SILAB_R", @"Protokoly\P400\400003.txt", @"C:\Pracovni\AT\Tempfiles\cuman_boot.hex",
        @"L:\WORK-Elektro\ISO\VYROBKY\2000\PN2501\programming\vyroba\fentevo_num_write.exe",
        @"C:\Pracovni\AT\Tempfiles\fentevo_num_write.exe",
        @"L:\WORK-Elektro\ISO\FW\F2401\V100\VYROBA\ID_211", @"C:\Pracovni\AT\Tempfiles\ic31_2401_v100.hex",
        @"L:\WORK-Elektro\ISO\FW\F3120\V210\VYROBA\ID_61", @"C:\Pracovni\AT\Tempfiles\main_3120_v210.hex",
        @"C:\Pracovni\AT\Tempfiles\main_3120_v210.rpj", @"L:\WORK-Elektro\ISO\FW\F2601\TEST\VYROBA",
        @"C:\Pracovni\AT\Tempfiles\test_2601.hex", @"C:\Pracovni\AT\Tempfiles\test_2601.rpj", "necscript_killed.sh",
        @"L:\WORK-Elektro\ISO\FW\F2501\V100\VYROBA\ID_217", @"C:\Pracovni\AT\Tempfiles\test_2501_v100.hex" };

    public Stations2Tests(FixtureStandIn fixture)
    {
        this.fixture = fixture;
        new FormStart().Dispose();
        server = new ServerStandIn();
        ChangeSetting("ServerURL", server.Url);
        FormStart.UzivatelID = "7";
        FormStart.manualstart = false;
    }

    public void Dispose()
    {
        server.Dispose();
        foreach (string f in made.Where(File.Exists)) File.Delete(f);
        foreach (string d in made.Where(Directory.Exists)) Directory.Delete(d, true);
    }

    // FormStart's SAVEDATA as it loads it when the station starts.
    static void Savedata(string station) => FormStart.SAVEDATA = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
        "savedata", station + ".txt")).Concat(new string[24].Select(s => "")).ToArray();

    // The operator: answers the message boxes with No (or OK) and, a second after it opens, scans the barcode.
    static Timer Operator(string barcode = "")
    {
        var scan = new System.Collections.Generic.Dictionary<Form, DateTime>();
        return StandIns.Operator(() =>
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f.GetType().Name == "MessageBoxForm")
                    f.Controls.OfType<Button>().First(b => b.Text == "No" || b.Text == "OK").PerformClick();
                if (f is FormBarCode && !scan.ContainsKey(f))
                    scan[f] = DateTime.Now.AddSeconds(1);
                if (f is FormBarCode && DateTime.Now > scan[f])
                {
                    f.Controls.Find("TbCode", true)[0].Text = barcode;
                    ((Button)f.Controls.Find("BtOK", true)[0]).PerformClick();
                }
            }
        });
    }

    // A firmware folder of the L: drive (under ISO\FW) in the working folder under its Windows name.
    static void Firmware(string folder)
    {
        string to = @"L:\WORK-Elektro\ISO\FW\" + folder;
        Directory.CreateDirectory(to);
        foreach (string f in Directory.GetFiles(Path.Combine(Stubs, "ldrive/WORK-Elektro/ISO/FW", folder.Replace('\\', '/'))))
            File.Copy(f, to + "/" + Path.GetFileName(f), true);
    }

    // The station's steps as Start leaves them for Test: these nodes checked, the others not.
    static void Steps(Form station, params int[] on)
    {
        foreach (TreeNode n in ((TreeView)Get(station, "treeView1")).Nodes) n.Checked = on.Contains(n.Index);
    }


    [Fact]
    public void MARKMX_ends_a_board_the_server_does_not_know_failed_before_its_address()
    {
        FormStart.moduleID = "2401";
        FormStart.qrcode = "999999";
        using (var station = new FormC4_MARKMX())
        using (Operator())
        using (StandIns.Operator(ThirdButton))
        {
            Put(station, "DPSmainserialnumber", "999999");
            Call(station, "FindFWs", "2401");
            Steps(station, 1, 16, 17, 18);
            Call(station, "Test");
            Assert.True((bool)Get(station, "error"));
        }
        Assert.Contains(server.Protocols("999999"), f => f.EndsWith("_protocol_chyba.txt"));
        Assert.DoesNotContain(File.ReadAllLines(Path.Combine(server.Data, "dps.txt")), l => l.StartsWith("999999;"));
    }

    [Fact]
    public void MARKMX_programs_the_SILAB_inputs_of_a_good_board_and_registers_it_with_that_firmware()
    {
        FormStart.moduleID = "2401";
        FormStart.qrcode = "241001";
        FormStart.polozkaobjednavkyID = "2401";
        Firmware(@"F2401\V100\VYROBA\ID_211");
        using (var station = new FormC4_MARKMX())
        using (Operator())
        using (StandIns.Operator(ThirdButton))
        {
            Put(station, "DPSmainserialnumber", "241001");
            Call(station, "FindFWs", "2401");
            Steps(station, 1, 16, 17, 18);
            Call(station, "Test");
            Assert.False((bool)Get(station, "error"));
        }
        Assert.EndsWith(@"SILAB DownloadUSB -R C:\Pracovni\AT\Tempfiles\ic31_2401_v100.hex EC30000001 0 0", ProgrammersLog().Last());
        string[] board = server.Dps("241001");
        Assert.Equal(new[] { "otestovana", "211" }, new[] { board[2], board[10] });
        Assert.Contains(server.Protocols("241001"), f => f.EndsWith("_protocol.txt"));
    }

    [Fact]
    public void RCIO_programs_its_main_processor_through_the_E1_on_its_port_and_registers_and_labels_the_board()
    {
        FormStart.moduleID = "3120";
        FormStart.polozkaobjednavkyID = "3120";
        Firmware(@"F3120\V210\VYROBA\ID_61");
        using (var station = new FormC3_RCIO())
        using (Operator())
        using (StandIns.Operator(ThirdButton))
        {
            Put(station, "DPSmainserialnumber", "200001");
            TreeNode node = ((TreeView)Get(station, "treeView1")).Nodes[1];
            Call(station, "UploadFWMain", node);
            Call(station, "Evidence", "3120");
            Assert.Equal(Color.LightGreen, node.BackColor);
            Assert.False((bool)Get(station, "error"));
        }
        Assert.EndsWith(@"RFP C:\Pracovni\AT\Tempfiles\main_3120_v210.rpj /silent /file C:\Pracovni\AT\Tempfiles\main_3120_v210.hex", ProgrammersLog().Last());
        Assert.Contains("Interface=COM40", File.ReadAllText(@"C:\Pracovni\AT\Tempfiles\main_3120_v210.rpj"));
        string[] board = server.Dps("200001");
        Assert.Equal(new[] { "otestovana", "61" }, new[] { board[2], board[10] });
        string label = File.ReadAllText(Directory.GetFiles(Path.Combine(server.Data, "stitky", "200001")).Single());
        Assert.Contains("TESTED", label);
        Assert.Contains(@"F3120\V210\ID_61", label);
    }

    // A board already tested, scanned again and not released (No): the inputs' firmware step ends it failed, so the
    // final firmware step neither releases nor registers it again.
    [Fact]
    public void MIDI_tested_board_scanned_again_and_not_released_ends_failed_and_stays_registered_as_it_was()
    {
        FormStart.moduleID = "3120";
        FormStart.qrcode = "200001";
        Firmware(@"F3120\V210\VYROBA\ID_61");
        string dps = Path.Combine(server.Data, "dps.txt");
        File.WriteAllLines(dps, File.ReadAllLines(dps).Select(l => l.StartsWith("200001;") ? l.Replace(";volna;;", ";otestovana;2025-01-02 10:00:00;") : l));
        string before = string.Join(";", server.Dps("200001"));
        using (var station = new FormC3_MIDI())
        using (Operator())
        using (StandIns.Operator(ThirdButton))
        {
            Put(station, "DPSmainserialnumber", "200001");
            Put(station, "values", new ushort[] { 1000 }); // the board is out when EndTest waits for it
            Steps(station, 2, 12);
            Call(station, "Test");
            Assert.True((bool)Get(station, "error"));
        }
        Assert.Equal(before, string.Join(";", server.Dps("200001")));
    }

    [Fact]
    public void BMIDI_UART_variant_programs_the_test_firmware_without_recording_it()
    {
        FormStart.moduleID = "2611";
        Firmware(@"F2601\TEST\VYROBA");
        using (var station = new FormC6_BMIDI())
        using (Operator())
        using (StandIns.Operator(ThirdButton))
        {
            Put(station, "DPSmainserialnumber", "261001");
            Put(station, "FWID", "");
            Call(station, "Findperiferie");
            TreeNode node = ((TreeView)Get(station, "treeView1")).Nodes[1];
            Call(station, "UploadFWMainTest", node);
            Assert.Equal(Color.LightGreen, node.BackColor);
            Assert.Equal("", Get(station, "FWID"));
        }
        Assert.EndsWith(@"RFP C:\Pracovni\AT\Tempfiles\test_2601.rpj /silent /file C:\Pracovni\AT\Tempfiles\test_2601.hex", ProgrammersLog().Last());
        Assert.Equal(new[] { "programovani", "" }, new[] { server.Dps("261001")[2], server.Dps("261001")[10] });
    }

    // The two-port variant with no board answering on its UART link (the fixture's master module on COM3).
    [Fact]
    public void BMIDI_UART_variant_fails_a_board_that_does_not_answer_on_its_UART_link()
    {
        FormStart.moduleID = "2611";
        FormStart.polozkaobjednavkyID = "19002";
        ChangeSetting("MasterCOM", Path.Combine(fixture.Run, "COM3"));
        ChangeSetting("UARTCOM", Path.Combine(fixture.Run, "none"));
        using (var station = new FormC6_BMIDI())
        using (StandIns.Operator(ThirdButton))
        {
            Call(station, "Findperiferie");
            var node = new TreeNode();
            Call(station, "UploadParametrizace", node);
            Assert.Equal(Color.Red, node.BackColor);
            // The shared buffer still holds the last reading (AI1's 8005 counts): no input may pass.
            Put(station, "setcalibtime", 0);
            Put(station, "values", new ushort[] { 0x1F45 });
            Call(station, "TESTAI2AI8", new TreeNode());
            Assert.DoesNotContain("|OK|", Text(station, "TbLog"));
            Call(station, "Form_FormClosed", null, null);
        }
    }

    [Fact]
    public void RXIO_registers_the_board_with_the_address_its_SetAddress_step_reserved()
    {
        FormStart.polozkaobjednavkyID = "2202";
        using (var station = new FormC4_RXIO())
        using (Operator())
        {
            Put(station, "DPSmainserialnumber", "240009");
            var node = new TreeNode();
            Call(station, "SetAddress", node);
            Call(station, "CreateLabel", "2402", node);
        }
        string[] board = server.Dps("240009");
        Assert.Equal(new[] { "otestovana", "2211", "21" }, new[] { board[2], board[5], board[6] });
    }

    // DI8 reads off on the even pattern too (a dead input): only that pattern's check can see it.
    [Fact]
    public void RXIO_DI_test_fails_a_board_whose_DI8_stays_off()
    {
        ChangeSetting("MasterCOM", Path.Combine(fixture.Run, "COM3"));
        fixture.SetState("COM3 1 36=0x5555 if COM3 1 24&0xFFFF=0x5555\nCOM3 1 36=0xAA2A if COM3 1 24&0xFFFF=0xAAAA\n" +
            "COM3 1 37=0x5555 if COM3 1 25&0xFFFF=0x5555\nCOM3 1 37=0xAAAA if COM3 1 25&0xFFFF=0xAAAA");
        using (var station = new FormC4_RXIO())
        using (StandIns.Operator(ThirdButton))
        {
            Call(station, "TestDIDO", new TreeNode());
            Assert.True((bool)Get(station, "error"));
            Call(station, "Form_Closed", null, null);
        }
        fixture.SetState("");
    }

    [Fact]
    public void MC102_NEC_upload_runs_the_script_its_savedata_names_with_the_newest_hex()
    {
        Savedata("FormD1001");
        Directory.CreateDirectory(@"L:\WORK-Elektro\ISO\FW\F0802\VYROBA");
        File.WriteAllText(@"L:\WORK-Elektro\ISO\FW\F0802\VYROBA/mc102_v211.hex", ":00000001FF\n");
        File.WriteAllText(@"L:\WORK-Elektro\ISO\FW\F0802\VYROBA/mc102_v212.hex", ":00000001FF\n");
        using (var station = new FormD1001())
        {
            Call(station, "UploadNEC");
            Assert.Equal(Color.LightGreen, ((TreeView)Get(station, "treeView1")).Nodes[0].BackColor);
        }
        Assert.EndsWith(@"NEC MINICUBE2 uPD78F0547 L:\WORK-Elektro\ISO\FW\F0802\VYROBA/mc102_v212.hex", ProgrammersLog().Last());
        // The script killed before it ends: the upload failed.
        File.WriteAllText("necscript_killed.sh", "#!/bin/sh\nkill -9 $$\n");
        System.Diagnostics.Process.Start("chmod", "+x necscript_killed.sh").WaitForExit();
        FormStart.SAVEDATA[3] = "necscript_killed.sh";
        using (var station = new FormD1001())
        {
            Call(station, "UploadNEC");
            Assert.True((bool)Get(station, "error"));
        }
    }

    [Fact]
    public void P400_programs_the_Lattice_device_once_per_board_and_files_its_protocol()
    {
        Savedata("FormP400");
        File.WriteAllText(@"L:\WORK-Elektro\ISO\FW\F0400\VYROBA\p400.xcf", "<ispXCF/>\n");
        int before = ProgrammersLog().Length;
        using (var station = new FormP400())
        using (Operator("400003"))
        {
            Call(station, "FormMain_Load", null, EventArgs.Empty);
            Call(station, "ReadStart_Tick", null, EventArgs.Empty);
        }
        Assert.Single(ProgrammersLog().Skip(before), l => l.Contains("LATTICE -infile"));
        Assert.Contains("Serial number:\t400003", File.ReadAllText(@"Protokoly\P400\400003.txt"));
    }

    [Fact]
    public void MXPLC_SILAB_R_firmware_goes_through_the_programmer_its_savedata_names()
    {
        Savedata("FormMXPLC");
        Directory.CreateDirectory(@"L:\WORK-Elektro\ISO\FW\F0901\SILAB_R");
        File.WriteAllText(@"L:\WORK-Elektro\ISO\FW\F0901\SILAB_R/mxplc_r_v103.hex", ":00000001FF\n");
        using (var station = new FormMXPLC())
        {
            Call(station, "UploadSILAB1");
            Assert.Equal(Color.LightGreen, ((TreeView)Get(station, "treeView1")).Nodes[1].BackColor);
        }
        Assert.EndsWith(@"SILAB EC30000001 L:\WORK-Elektro\ISO\FW\F0901\SILAB_R/mxplc_r_v103.hex", ProgrammersLog().Last());
    }

    [Fact]
    public void MXPLC_and_MXPLC_BECK_reach_the_supply_again_on_the_next_board_of_the_session()
    {
        string run = RunFolder();
        try
        {
            Up(run, "Instruments", $"{FreePort()} {FreePort()}");
            Savedata("FormMXPLC");
            FormStart.SAVEDATA[1] = Path.Combine(run, "COM6");
            using (var station = new FormMXPLC())
            {
                Call(station, "StartTest");
                Call(station, "StartTest");
                Assert.Equal(2, Text(station, "TbLog").Split('\n').Count(l => l.Contains("Power source RIGOL DP832A connected!")));
            }
            Savedata("FormMXPLC_BECK");
            FormStart.SAVEDATA[5] = Path.Combine(run, "COM6");
            using (var station = new FormMXPLC_BECK())
            {
                Call(station, "StartTest");
                Assert.Contains("Power source RIGOL DP832A connected!", Text(station, "TbLog"));
            }
        }
        finally
        {
            FormStart.CalibratorPort.Close();
            Down(run);
        }
    }

    [Fact]
    public void MXPLC_BECK_finds_the_boards_MAC_with_the_finder_its_savedata_names()
    {
        Savedata("FormMXPLC_BECK");
        using (new BoardState("mac;003056A1B2C4\n"))
        using (var station = new FormMXPLC_BECK())
        {
            Call(station, "FindmoduleMAC");
            Assert.Equal("003056A1B2C4", Get(station, "macaddress"));
        }
    }

    [Fact]
    public void TORLALOR_bootloader_gets_the_serial_and_FENTEVO_numbers_from_the_products_tool()
    {
        Up(Environment.CurrentDirectory, "Programmers");
        File.Copy(Path.Combine(Stubs, "ldrive/WORK-Elektro/ISO/VYROBKY/2000/PN2501/programming/vyroba/fentevo_num_write.exe"),
            @"L:\WORK-Elektro\ISO\VYROBKY\2000\PN2501\programming\vyroba\fentevo_num_write.exe", true);
        File.WriteAllText(@"C:\Pracovni\AT\Tempfiles\cuman_boot.hex", ":0400000001020304F2\n:00000001FF\n");
        FormStart.moduleID = "2501";
        using (var station = new FormC5_TORLALOR())
        {
            Put(station, "DPSmainserialnumber", "250009");
            Call(station, "CreateBootHEX", "U17a");
            Assert.Equal("CA2501-000001", Get(station, "comapnumber"));
        }
        string numbers = string.Concat(Encoding.ASCII.GetBytes("250100001;CA2501-000001").Select(b => b.ToString("X2")));
        Assert.Contains(numbers, File.ReadAllText(@"C:\Pracovni\AT\Tempfiles\cuman_boot.hex"));
    }

    [Fact]
    public void TORLALOR_fails_a_board_whose_processor_holds_no_PCB_number()
    {
        ChangeSetting("SlaveCOM", Path.Combine(fixture.Run, "COM4"));
        fixture.SetState("COM4 1 20=0\nCOM4 1 48=0");
        using (var supply = new SilentPort())
        using (var station = new FormC5_TORLALOR())
        using (StandIns.Operator(ThirdButton))
        {
            ((scpioverlan.LANSCPI)Get(station, "RIGOLDP832A")).Connect("127.0.0.1", supply.Port);
            Put(station, "DPSmainserialnumber", "250009");
            Call(station, "CheckPCBnumber", new TreeNode());
            Assert.True((bool)Get(station, "error"));
            ((Modbus_Poll_CS.modbus)Get(station, "MODBUSSLAVE")).Close();
        }
        fixture.SetState("");
    }

    // The test firmware's upload (U17c) to a board whose debug port does not answer: the board ends failed.
    [Fact]
    public void TORLALOR_board_whose_processor_takes_no_firmware_ends_failed()
    {
        FormStart.moduleID = "2501";
        Firmware(@"F2501\V100\VYROBA\ID_217");
        using (new BoardState("swd;dead\n"))
        using (var supply = new SilentPort())
        using (var station = new FormC5_TORLALOR())
        using (StandIns.Operator(ThirdButton))
        {
            ((scpioverlan.LANSCPI)Get(station, "RIGOLDP832A")).Connect("127.0.0.1", supply.Port);
            Put(station, "DPSmainserialnumber", "250009");
            Put(station, "values", new ushort[] { 1000 }); // the board is out when EndTest waits for it
            Call(station, "FindFWs", "2501");
            Steps(station, 4);
            Call(station, "Test");
            Assert.True((bool)Get(station, "error"));
        }
        Assert.Contains(server.Protocols("250009"), f => f.EndsWith("_protocol_chyba.txt"));
    }

    // The server refuses the board for the inputs' firmware (another product's board: error 4; a tested board whose
    // release the operator declines: error 2, No): the board ends failed, unprogrammed and as the server had it.
    [Theory]
    [InlineData("241001", "volna")]
    [InlineData("240001", "otestovana")]
    public void RXIO_board_refused_for_programming_ends_failed(string sn, string state)
    {
        FormStart.moduleID = "2402";
        FormStart.qrcode = sn;
        string dps = Path.Combine(server.Data, "dps.txt");
        File.WriteAllLines(dps, File.ReadAllLines(dps).Select(l => l.StartsWith(sn + ";") ? l.Replace(";volna;;", ";" + state + ";2025-01-02 10:00:00;") : l));
        int flashed = ProgrammersLog().Length;
        ChangeSetting("MasterCOM", Path.Combine(fixture.Run, "COM3"));
        using (var station = new FormC4_RXIO())
        using (Operator())
        using (StandIns.Operator(ThirdButton))
        {
            Call(station, "FindFWs", "2402");
            Call(station, "UploadChip", "IC31", new TreeNode());
            Assert.True((bool)Get(station, "error"));
            Call(station, "Form_Closed", null, null);
        }
        Assert.Equal(flashed, ProgrammersLog().Length);
        Assert.Equal(state, server.Dps(sn)[2]);
    }
}
