using System.Globalization;

// SendDataToServer against the production-server stand-in (fresh copy of its seed data), read as the stations read the replies.
public class ServerTests : IDisposable
{
    readonly ServerStandIn server = new ServerStandIn();
    readonly SendDataToServer SERVER = new SendDataToServer();

    public ServerTests() => UseSettings("ServerURL", server.Url);

    public void Dispose() => server.Dispose();

    string[] Lines(string request) => SERVER.SEND(request, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
    string Dps(string type, string sn, string more = "") => Lines("galsavel_vyroba/dps_info.php?type=" + type + "&vyrobni_cislo_dps=" + sn + more)[0];

    [Fact]
    public void Board_IsProgrammedRegisteredAndGivenItsMac()
    {
        // The station's own FindFWs and Vhodnadeska read the product's fw list and check the scanned board against it.
        FormStart.moduleID = "3120";
        FormStart.qrcode = "200001";
        using (var station = new FormC3_MIDI())
        {
            foreach (string step in new[] { "FindFWs", "Vhodnadeska" })
                Assert.True((bool)Call(station, step, "3120"));
        }
        string[] record = Lines("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=200001")[1].Split(';');
        Assert.Equal(8, record.Length);
        Assert.Equal("0", record[4]);
        Assert.Equal("", record[7]);

        Assert.Equal("OK;200001", Dps("je_dps_volna_k_programovani", "200001", "&id_zamestnance=1022&id_osazene_desky=" + FormStart.FW[0, 5]));
        Assert.Equal("OK;200001", Dps("nahran_fw_do_dps", "200001",
            "&id_polozky_objednavky=5001&id_adresace=&id_fixtury=1&id_zamestnance=1022&id_firmwaru=" + FormStart.FW[0, 3] + "," + FormStart.FW[1, 3]));
        string mac = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=200001&id_vyrobku=3120", "");
        UInt64.Parse(mac, NumberStyles.AllowHexSpecifier);
        Assert.Equal(mac, Lines("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=200001")[1].Split(';')[7].Split('~')[0]);
    }

    [Fact]
    public void ServiceCounter_CountsEveryBoardInTheFixture()
    {
        SERVER.SERVICECOUNTERADD("Kazeta01");
        SERVER.SERVICECOUNTERADD("Kazeta01");
        object counter = Activator.CreateInstance(typeof(SendDataToServer).Assembly.GetType("AutoTester3.ServiceIntervalCounter"));
        int Count(string name) => (int)Call(counter, name, "Kazeta01");
        Assert.Equal(2, Count("GETACTUALCOUNT"));
        Assert.True((bool)Call(counter, "NULL", "Kazeta01"));
        Assert.Equal(0, Count("GETACTUALCOUNT"));
        Assert.Equal(2, Count("GETTOTALCOUNT"));
    }

    [Fact]
    public void ProtocolAndLabel_AreStoredUnderTheBoard()
    {
        SERVER.SENDPROTOCOLANDLOG("100003", "protocol", "FW;Nahrání procesoru: U1a;OK", true);
        SERVER.Print("Otestovano na: Kazeta01", "PN: 8249 ADR: default", "DPS 8249 CPU", "Novák", "1.1.2025", "100003", "DPSSN: 100003", "TESTED", "1", "TSC-01");
        Assert.Equal("FW;Nahrání procesoru: U1a;OK", File.ReadAllText(server.Protocols("100003").Single(f => f.EndsWith("_protocol_chyba.txt"))));
        Assert.Contains("TESTED", File.ReadAllText(Directory.GetFiles(Path.Combine(server.Data, "stitky", "100003"), "*_TSC-01.txt").Single()));
    }
}
