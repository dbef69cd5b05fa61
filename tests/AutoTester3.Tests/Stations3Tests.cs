/*
 * Group 3's stations (D1/D2 PLC DPS, i.MX RT and gateway boards): the steps that rest on Windows' command
 * interpreter and its commands (stubs/WindowsTools, put on the PATH here as start.sh and run.sh do), on the
 * programmers' stand-ins, on the FW rows of the production server's data (a fresh copy for every test) and on the
 * fixture stand-in (stubs/Fixture, needs the serial shim preloaded: tests/run.sh), the PLC DPS boards' peripheral test
 * on their RS-485 bus (stubs/BoardSerial/plcbus.py); and a station's loop for one board the operator scans, where the
 * server refuses it or its serial is unknown or too short.
 */
using System.IO.Ports;
using System.Text;
using Timer = System.Windows.Forms.Timer;

public class Stations3Tests : IClassFixture<FixtureStandIn>, IDisposable
{
    readonly FixtureStandIn fixture;
    readonly string run = RunFolder();
    readonly string path = Environment.GetEnvironmentVariable("PATH");
    readonly ServerStandIn server;
    readonly string[] made;

    public Stations3Tests(FixtureStandIn fixture)
    {
        this.fixture = fixture;
        new FormStart().Dispose();
        server = new ServerStandIn();
        ChangeSetting("ServerURL", server.Url);
        FormStart.UzivatelID = "7";
        // The commands' folders in the working folder (WindowsTools/up.sh); the board the tools talk to keeps its
        // state in $RUN/board.
        Up(Environment.CurrentDirectory, "WindowsTools");
        Environment.SetEnvironmentVariable("PATH", Path.Combine(Stubs, "WindowsTools") + ":" + path);
        Environment.SetEnvironmentVariable("RUN", run);
        made = new[] { @"L:\WORK-Elektro\ISO\FW\F3110\V100\VYROBA\ID_300", @"L:\WORK-Elektro\ISO\FW\F3210\V100\VYROBA\ID_301\RT_BOOTLDR\",
            Imxrt, Imxrt + "\\RT_BOOTLDR\\", @"C:\Pracovni\AT\Tempfiles\rt_imxrt_v100.bin", @"C:\Pracovni\AT\Tempfiles\imxrt1021.jflash" }
            .Where(d => !Directory.Exists(d) && !File.Exists(d)).ToArray();
    }

    // The i.MX RT boards' FW folder (products 3150, 3160, 3170): the folder the stations list for their RT_BOOTLDR
    // file, and the folder with its RT_BOOTLDR subfolder where J-Flash's image and project lie.
    const string Imxrt = @"L:\WORK-Elektro\ISO\FW\F3150\V100\VYROBA\ID_304";

    static void ImxrtFirmware()
    {
        Directory.CreateDirectory(Imxrt + "\\RT_BOOTLDR\\");
        File.WriteAllText(Imxrt + "\\RT_BOOTLDR\\/rt_imxrt_v100.bin", "RT");
        Directory.CreateDirectory(Imxrt + "/RT_BOOTLDR");
        File.WriteAllText(Imxrt + "/RT_BOOTLDR/rt_imxrt_v100.bin", "RT");
        File.WriteAllText(Imxrt + "/RT_BOOTLDR/imxrt1021.jflash", "[JFLASH]");
    }

    // The operator at a station's loop: scans serial, puts the board in, answers a message box with answer (or OK),
    // prints no error label and, asked how to go on, keeps the station open ("Nezavírat").
    static Timer Bench(string serial, string answer = "No") => Operator(() =>
    {
        foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
            if (f is FormQRCode)
            {
                f.Controls.Find("TbCode", true)[0].Text = serial;
                ((Button)f.Controls.Find("BtOK", true)[0]).PerformClick();
            }
            else if (f is FormWhatDoNext)
                ((Button)f.Controls.Find(f.Controls.Find("Bt4", true)[0].Text == "Nezavírat" ? "Bt4" : "Bt3", true)[0]).PerformClick();
            else if (f.GetType().Name == "MessageBoxForm")
                f.Controls.OfType<Button>().First(b => b.Text == answer || b.Text == "OK").PerformClick();
    });

    public void Dispose()
    {
        server.Dispose();
        Environment.SetEnvironmentVariable("PATH", path);
        Environment.SetEnvironmentVariable("RUN", null);
        foreach (string d in made.Concat(new[] { run }).Where(Directory.Exists))
            Directory.Delete(d, true);
        foreach (string f in made.Where(File.Exists))
            File.Delete(f);
    }

    string Board(string key) => File.ReadAllLines(Path.Combine(run, "board", "board.txt")).Select(l => l.Split(';')).First(l => l[0] == key)[1];

    [Fact]
    public void HT10X_board_whose_chip_does_not_answer_is_an_error_and_not_registered()
    {
        FormStart.moduleID = "3110";
        Directory.CreateDirectory(@"L:\WORK-Elektro\ISO\FW\F3110\V100\VYROBA\ID_300");
        File.WriteAllText(@"L:\WORK-Elektro\ISO\FW\F3110\V100\VYROBA\ID_300/ht10x_v100.bin", "HT10X");
        using (new BoardState("swd;dead\n"))
        using (var station = new FormD1_HT10X())
        using (Operator(ThirdButton))
        {
            Put(station, "DPSmainserialnumber", "311001");
            var node = new TreeNode { Checked = true };
            Assert.True((bool)Call(station, "FindFWs", "3110"));
            Call(station, "UploadChip", "U1", node);
            Assert.True((bool)Get(station, "error"));
            Assert.False(node.Checked);
            Assert.Contains("Nepodařilo se nahrát FW.", Text(station, "TbProtokol"));
        }
    }

    [Fact]
    public void HT10X_board_programmed_is_registered_with_its_firmware_id()
    {
        FormStart.moduleID = "3110";
        Directory.CreateDirectory(@"L:\WORK-Elektro\ISO\FW\F3110\V100\VYROBA\ID_300");
        File.WriteAllText(@"L:\WORK-Elektro\ISO\FW\F3110\V100\VYROBA\ID_300/ht10x_v100.bin", "HT10X");
        using (var station = new FormD1_HT10X())
        using (Operator(ThirdButton))
        {
            Put(station, "DPSmainserialnumber", "311002");
            Put(station, "printlabel", false);
            Assert.True((bool)Call(station, "FindFWs", "3110"));
            Call(station, "UploadChip", "U1", new TreeNode());
            Call(station, "CreateLabel", "3110", new TreeNode());
        }
        Assert.Equal(new[] { "otestovana", "300" }, new[] { server.Dps("311002")[2], server.Dps("311002")[10] });
    }

    [Fact]
    public void PLCDPSEXTRAM_test_RT_reaches_STLINK_by_its_unquoted_path_and_the_ARP_cache_is_cleared()
    {
        FormStart.moduleID = "3130";
        FormStart.qrcode = "313001";
        Directory.CreateDirectory(@"L:\WORK-Elektro\ISO\FW\F3210\V100\VYROBA\ID_301\RT_BOOTLDR\");
        File.WriteAllText(@"L:\WORK-Elektro\ISO\FW\F3210\V100\VYROBA\ID_301\RT_BOOTLDR\/rt_plcdps_v100.bin", "RT");
        using (var station = new FormD1_PLCDPSEXTRAM())
        using (Operator(ThirdButton))
        {
            Assert.True((bool)Call(station, "NahratTestRT", new TreeNode()));
            Assert.Contains("Exitcode: 0", Text(station, "TbLog"));
        }
        Assert.Contains("-ME -P L:WORK-ElektroISOFWF3210V100VYROBAID_301RT_BOOTLDR/rt_plcdps_v100.bin", ProgrammersLog().Last());
    }

    [Fact]
    public void IFG2_MACs_are_written_by_CloudBowTool_through_cmd()
    {
        using (var board = new SilentPort())
        {
            File.WriteAllText("C:/Pracovni/AT/Scriptfiles/CloudBowTool/CloudBowTool.ini", "port=" + board.Port + "\n");
            FormStart.moduleID = "3150";
            using (var station = new FormD2_IFG2())
            using (Operator(ThirdButton))
            {
                // two boards one after the other: each gets a pair of its own, both of which the server files
                foreach (string sn in new[] { "315001", "315002" })
                {
                    Put(station, "DPSplcserialnumber", sn);
                    Assert.True((bool)Call(station, "SetMAC", new TreeNode()));
                    string mac = Board("mac");
                    Assert.Equal(new[] { mac, (Convert.ToInt64(mac, 16) + 1).ToString("X12") }, server.Dps(sn)[8].Split('~'));
                    Assert.Equal(server.Dps(sn)[8].Split('~')[1], Board("mac2"));
                }
            }
        }
    }

    [Fact]
    public void R20_IFG2_board_that_does_not_answer_fails_Set_MAC_after_one_retry()
    {
        File.WriteAllText("C:/Pracovni/AT/Scriptfiles/CloudBowTool/CloudBowTool.ini", "port=" + FreePort() + "\n"); // no board listens
        FormStart.moduleID = "3200";
        using (var station = new FormR20_IFG2())
        using (Operator(ThirdButton))
        {
            Put(station, "DPSplcserialnumber", "320001");
            Put(station, "pocetmac", "2");
            Assert.False((bool)Call(station, "SetMAC", new TreeNode()));
            Assert.True((bool)Get(station, "error"));
            Assert.Contains("Opakuji.", Text(station, "TbLog"));
            Assert.Contains("does not respond", Text(station, "TbLog"));
        }
    }

    [Fact]
    public void TORLALOR_JTAG_lock_loads_the_flashloader_and_burns_the_boards_password_into_its_fuses()
    {
        FormStart.moduleID = "3170";
        using (var station = new FormD2_TORLALOR())
        using (Operator(ThirdButton))
        {
            Put(station, "DPSmainserialnumber", "317001");
            var node = new TreeNode();
            Call(station, "UploadLockingprogram", "COM11");
            Call(station, "LockJTAG", "COM11", node);
            Assert.False((bool)Get(station, "error"));
            Assert.Equal(System.Drawing.Color.LightGreen, node.BackColor);
        }
        string password = new SendDataToServer().SEND("midam_vyroba/dps_info.php?type=prirad_heslo&vyrobni_cislo_dps=317001", "").Split(';')[1];
        string hex = string.Concat(Encoding.ASCII.GetBytes(password).Select(b => b.ToString("x")));
        Assert.Equal("04400000", Board("efuse6"));
        Assert.Equal(hex.Substring(6, 8), Board("efuse32"));
        Assert.Equal("00" + hex.Substring(0, 6), Board("efuse33"));
        Assert.Equal("00000040", Board("efuse0"));
    }

    // A board that refuses the locking flashloader (HAB enabled): the Shortcut step ends it failed, no fuse programmed.
    [Fact]
    public void TORLALOR_board_that_refuses_the_flashloader_ends_failed_without_programming_fuses()
    {
        FormStart.moduleID = "3170";
        State(Directory.CreateDirectory(Path.Combine(run, "board")).FullName, "board.txt", "hab;enabled");
        using (var station = new FormD2_TORLALOR())
        using (Operator(ThirdButton))
        {
            Put(station, "DPSmainserialnumber", "317001");
            foreach (TreeNode n in ((TreeView)Get(station, "treeView1")).Nodes)
                n.Checked = n.Index == 2;
            Call(station, "Test");
            Assert.True((bool)Get(station, "error"));
            Assert.DoesNotContain("efuse-program-once", Text(station, "TbLog"));
        }
    }

    [Theory]
    [InlineData(typeof(FormD2_TORLALOR), "3170", "DPSmainserialnumber")]
    [InlineData(typeof(FormD2_IFG2), "3150", "DPSplcserialnumber")]
    [InlineData(typeof(FormR20_IFG2), "3200", "DPSplcserialnumber")]
    [InlineData(typeof(FormR20_DMINI), "3190", "DPSplcserialnumber")]
    public void JTAG_lock_of_a_board_the_server_gives_no_password_ends_failed(Type type, string product, string serialField)
    {
        FormStart.moduleID = product;
        using (var station = (Form)Activator.CreateInstance(type))
        using (Operator(ThirdButton))
        {
            Put(station, serialField, "999999"); // not in the database
            Call(station, "LockJTAG", "COM11", new TreeNode());
            Assert.True((bool)Get(station, "error"));
        }
    }

    // The board's scan and steps begin in Test (PLCDPSIMXRT), in Start (TORLALOR); no step follows the refusal.
    [Theory]
    [InlineData(typeof(FormD2_PLCDPSIMXRT), "3160", "Test")]
    [InlineData(typeof(FormD2_TORLALOR), "3170", "Start")]
    public void Board_of_another_product_is_refused_ends_failed_and_is_not_registered(Type type, string product, string loop)
    {
        FormStart.moduleID = product;
        ImxrtFirmware();
        int flashed = ProgrammersLog().Length;
        using (var station = (Form)Activator.CreateInstance(type))
        using (Bench("321003")) // a board of product 3210
        {
            Call(station, loop);
            Assert.True((bool)Get(station, "error"));
            Assert.Equal("ERROR", ((Button)Get(station, "BtInfo")).Text);
            Assert.False(station.IsDisposed);
            Assert.DoesNotContain("ping", Text(station, "TbLog"));
        }
        Assert.Equal("volna", server.Dps("321003")[2]);
        Assert.EndsWith("_protocol_chyba.txt", server.Protocols("321003").Single());
        Assert.Equal(flashed, ProgrammersLog().Length);
    }

    // The peripheral test listens to the board's RS-485 bus (plcbus.py on COM1, or no bus) with the master module's
    // port closed, then gives the port back as it was opened, at MasterBaudrate (19200 in settings.txt).
    [Theory]
    [InlineData(typeof(FormD1_PLCDPSEXTRAM), true)]
    [InlineData(typeof(FormD1_PLCDPSEXTRAM), false)]
    [InlineData(typeof(FormD1_uSTM_FM100), true)]
    [InlineData(typeof(FormD1_uSTM_FM100), false)]
    public void PLCDPS_peripheral_test_reopens_the_master_module_at_its_baud_rate(Type type, bool bus)
    {
        string board = RunFolder(), cwd = Environment.CurrentDirectory, master = Path.Combine(fixture.Run, "COM3");
        if (bus)
        {
            State(board, "boardserial.txt", "port;COM1;plcbus");
            Up(board, "BoardSerial");
        }
        ChangeSetting("MasterPort", master);
        try
        {
            using (var station = (Form)Activator.CreateInstance(type))
            using (Operator(ThirdButton))
            {
                var link = (Modbus_Poll_CS.modbus)Get(station, "MODBUS");
                Assert.True(link.Open(master, 19200, 8, Parity.None, StopBits.One), link.modbusStatus);
                Put(station, "client", SscpTests.Running());
                Environment.CurrentDirectory = board; // the station opens "COM1" in its working folder
                Assert.Equal(bus, (bool)Call(station, "TestPeriferiisram", new TreeNode()));
                var port = (SerialPort)Get(link, "sp");
                Assert.True(port.IsOpen);
                Assert.Equal(19200, port.BaudRate);
                link.Close();
            }
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
            Down(board);
        }
    }

    // The wipe after the peripheral test with no PLC at the board's address: the connect fails and the wipe ends
    // there with the board failed, instead of the wait for the stopped state polling a client with no connection.
    [Theory]
    [InlineData(typeof(FormD1_PLCDPSEXTRAM))]
    [InlineData(typeof(FormD1_PLCDPS))]
    [InlineData(typeof(FormD1_uSTM_FM100))]
    public void PLCDPS_wipe_of_a_board_whose_PLC_does_not_answer_ends_it_failed(Type type)
    {
        ESG.Drivers.SSCP.PlcDevice.Devices.Remove("192.168.1.10:12346");
        try
        {
            using (var station = (Form)Activator.CreateInstance(type))
            using (Operator(ThirdButton))
            {
                Call(station, "Smazaniprojektu");
                Assert.True((bool)Get(station, "error"));
            }
        }
        finally { SscpTests.Connect(); } // a PLC at the address again
    }

    [Fact]
    public void PLCDPSIMXRT_test_RT_is_flashed_by_J_Flash_with_its_project_at_the_FlexSPI_address()
    {
        FormStart.moduleID = "3160";
        FormStart.qrcode = "316001";
        ImxrtFirmware();
        var node = new TreeNode { Checked = true };
        using (var station = new FormD2_PLCDPSIMXRT())
        using (Operator(ThirdButton))
        {
            Assert.True((bool)Call(station, "NahratTestRT", node));
            Assert.False((bool)Get(station, "error"));
        }
        Assert.Equal(System.Drawing.Color.LightGreen, node.BackColor);
        Assert.Equal("programovani", server.Dps("316001")[2]);
        Assert.EndsWith(@"J-Flash -openprjC:\Pracovni\AT\Tempfiles\imxrt1021.jflash -openC:\Pracovni\AT\Tempfiles\rt_imxrt_v100.bin,0x60000000 -auto -exit",
            ProgrammersLog().Last());
    }

    [Fact]
    public void IFG2_unknown_serial_ends_failed_without_reaching_Set_MAC()
    {
        FormStart.moduleID = "3150";
        FormStart.qrcode = "999999";
        ImxrtFirmware();
        using (var station = new FormD2_IFG2())
        using (Bench("999999"))
        {
            Put(station, "DPSplcserialnumber", "999999");
            Call(station, "Test");
            Assert.True((bool)Get(station, "error"));
            Assert.Equal("ERROR", ((Button)Get(station, "BtInfo")).Text);
            Assert.False(station.IsDisposed);
            Assert.Contains("není v databázi", Text(station, "TbProtokol"));
        }
        Assert.EndsWith("_protocol_chyba.txt", server.Protocols("999999").Single());
        Assert.DoesNotContain(File.ReadAllLines(Path.Combine(server.Data, "dps.txt")), l => l.StartsWith("999999;"));
    }

    [Fact]
    public void IFG2_board_of_another_product_ends_failed_without_taking_a_MAC()
    {
        FormStart.moduleID = "3150";
        FormStart.qrcode = "321003"; // a board of product 3210
        ImxrtFirmware();
        using (var station = new FormD2_IFG2())
        using (Bench("321003"))
        {
            Put(station, "DPSplcserialnumber", "321003");
            Call(station, "Test");
            Assert.True((bool)Get(station, "error"));
        }
        Assert.Equal("", server.Dps("321003")[8]);
        Assert.EndsWith("_protocol_chyba.txt", server.Protocols("321003").Single());
    }

    [Fact]
    public void R20_IFG2_board_of_another_product_ends_failed_without_taking_a_MAC()
    {
        FormStart.moduleID = "3200";
        FormStart.qrcode = "321003"; // a board of product 3210
        ImxrtFirmware();
        using (var supply = new SilentPort())
        using (var station = new FormR20_IFG2())
        using (Bench("321003"))
        {
            ((scpioverlan.LANSCPI)Get(station, "RIGOLDP832A")).Connect("127.0.0.1", supply.Port);
            Put(station, "DPSplcserialnumber", "321003");
            Call(station, "Test");
            Assert.True((bool)Get(station, "error"));
        }
        Assert.Equal("", server.Dps("321003")[8]);
        Assert.EndsWith("_protocol_chyba.txt", server.Protocols("321003").Single());
    }

    [Fact]
    public void TORLALOR_serial_too_short_ends_failed_before_any_step()
    {
        FormStart.moduleID = "3170";
        ImxrtFirmware();
        using (var station = new FormD2_TORLALOR())
        using (Bench("1234"))
        {
            Call(station, "Start");
            Assert.True((bool)Get(station, "error"));
            Assert.Equal("ERROR", ((Button)Get(station, "BtInfo")).Text);
            Assert.False(station.IsDisposed);
            Assert.DoesNotContain("Je dps volná", Text(station, "TbProtokol"));
        }
        Assert.EndsWith("_protocol_chyba.txt", server.Protocols("1234").Single());
        Assert.Contains("Načtena DPS s číslem 1234", File.ReadAllText(server.Protocols("1234").Single()));
    }

    [Fact]
    public void uSTM_FM100_passed_board_gives_the_fixture_its_OK_signal_and_files_its_protocol()
    {
        using (var station = new FormD1_uSTM_FM100())
        {
            var link = (Modbus_Poll_CS.modbus)Get(station, "MODBUS");
            Assert.True(link.Open(Path.Combine(fixture.Run, "COM3"), 19200, 8, Parity.None, StopBits.One), link.modbusStatus);
            try
            {
                Put(station, "DPSmainserialnumber", "314001");
                Call(station, "EndTest");
                Assert.Equal("OK", ((Button)Get(station, "BtInfo")).Text);
                Assert.DoesNotContain("MODBUS WRITE ERROR", Text(station, "TbLog"));
            }
            finally { link.Close(); }
        }
        Assert.EndsWith("_protocol.txt", server.Protocols("314001").Single());
        Assert.Contains("COM3 1 11=0x0F00", File.ReadAllText(Path.Combine(fixture.Run, "fixture.log")));
    }

    [Fact]
    public void R10_PLCDPSEXTRAMCOMAP_label_step_registers_the_board_with_its_firmware_and_prints_its_TESTED_label()
    {
        FormStart.moduleID = "3180";
        FormStart.polozkaobjednavkyID = "3180";
        using (var station = new FormR10_PLCDPSEXTRAMCOMAP())
        using (Bench("", "Yes")) // "Vytisknout štítek?"
        {
            Put(station, "DPSmainserialnumber", "318001");
            Put(station, "FWID", "307");
            Put(station, "uploadedFW", @"L:\WORK-Elektro\ISO\FW\F3210\V100\VYROBA\ID_301\RT_BOOTLDR\rt_plcdps_v100.bin");
            var node = new TreeNode { Checked = true };
            Call(station, "CreateLabel", "3180", node);
            Assert.Equal(System.Drawing.Color.LightGreen, node.BackColor);
        }
        string[] board = server.Dps("318001");
        Assert.Equal("otestovana", board[2]);
        Assert.Equal("307", board[10]);
        string label = File.ReadAllText(Directory.GetFiles(Path.Combine(server.Data, "stitky", "318001")).Single());
        Assert.Contains("TESTED", label);
        Assert.Contains(@"FW: F3210\V100\ID_301\RT_BOOTLDR\rt_plcdps_v100.bin", label);
    }
}
