/*
 * Group 1's stations (FCR, DMINI, MC102, CSC, LUF20, MXIO): the steps that rest on the board's RS-485 poll behind the
 * fixture's converter, on the CSC board's service console (stubs/BoardSerial/csc.py on COM2, the fixed name the CSC
 * stations open in their working folder), on the success label the CSC station offers and on the mended AI9-16 range
 * of the MXIO 5000 ohm calibration. The stand-ins run with their up.sh in temporary working folders; needs the
 * serial shim preloaded (tests/run.sh).
 */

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
        UseSettings("ServerURL", standins.Server.Url, "Kazeta", "1",
            "MasterCOM", Path.Combine(fixture.Run, "COM3"), "MasterBaudrate", "19200", "SlaveCOM", Path.Combine(fixture.Run, "COM4"));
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
        Assert.Contains("190051;11061;otestovana", File.ReadAllText(Path.Combine(standins.Server.Data, "dps.txt")));
        string label = Directory.GetFiles(Path.Combine(standins.Server.Data, "stitky", "190051")).Single();
        Assert.Contains("TESTED", File.ReadAllText(label));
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
}
