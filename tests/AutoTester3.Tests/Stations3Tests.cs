/*
 * Group 3's stations (D1/D2 PLC DPS, i.MX RT and gateway boards): the steps that rest on Windows' command
 * interpreter and its commands (stubs/WindowsTools, put on the PATH here as start.sh and run.sh do), on the
 * programmers' stand-ins and on the FW rows of the production server's data (a fresh copy for every test).
 */
using System.Text;

public class Stations3Tests : IDisposable
{
    readonly string run = RunFolder();
    readonly string path = Environment.GetEnvironmentVariable("PATH");
    readonly ServerStandIn server;
    readonly string[] made;

    public Stations3Tests()
    {
        new FormStart().Dispose();
        server = new ServerStandIn();
        ChangeSetting("ServerURL", server.Url);
        FormStart.UzivatelID = "7";
        // The commands' folders in the working folder (WindowsTools/up.sh); the board the tools talk to keeps its
        // state in $RUN/board.
        Up(Environment.CurrentDirectory, "WindowsTools");
        Environment.SetEnvironmentVariable("PATH", Path.Combine(Stubs, "WindowsTools") + ":" + path);
        Environment.SetEnvironmentVariable("RUN", run);
        made = new[] { @"L:\WORK-Elektro\ISO\FW\F3110\V100\VYROBA\ID_300", @"L:\WORK-Elektro\ISO\FW\F3210\V100\VYROBA\ID_301\RT_BOOTLDR\" }
            .Where(d => !Directory.Exists(d)).ToArray();
    }

    public void Dispose()
    {
        server.Dispose();
        Environment.SetEnvironmentVariable("PATH", path);
        Environment.SetEnvironmentVariable("RUN", null);
        foreach (string d in made.Concat(new[] { run }).Where(Directory.Exists))
            Directory.Delete(d, true);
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
                Put(station, "DPSplcserialnumber", "315001");
                Assert.True((bool)Call(station, "SetMAC", new TreeNode()));
            }
        }
        string mac = server.Dps("315001")[8];
        Assert.Equal(mac, Board("mac"));
        Assert.Equal((Convert.ToInt64(mac, 16) + 1).ToString("X12"), Board("mac2"));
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
}
