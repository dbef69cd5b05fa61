/*
 * Group 8's stations (E1 MXPLC_B, iPLC301_IMX, iPLCxx1_IMX, MXPLC_IMX_B, IMX_5xx, IMX_MXPLC_L, mark125, R16 IMX_UBOOT):
 * the verdict of the iPLC family on a board it finds unsuitable, the module's IP set by the server's
 * MAC (CHIPTOOL) and the power judged by the product's limits, with the production server on a fresh copy of its
 * data; and the i.MX SoftPLC board's console (stubs/BoardSerial/imx.py) that the IMX stations and R16 talk to, fed
 * from the DP832A stand-in, both started with their up.sh in a temporary working folder; R16's verdict on a serial
 * the server does not release. Needs the serial shim preloaded (tests/run.sh).
 */
using System.Collections.Generic;
using System.Drawing;

public class Stations8Tests : IDisposable
{
    readonly string run = RunFolder();

    public void Dispose() => Down(run);

    static IEnumerable<Button> Buttons(Control c) => c.Controls.OfType<Button>().Concat(c.Controls.Cast<Control>().SelectMany(Buttons));

    [Fact]
    public void E1_MXPLC_B_reports_a_main_board_without_firmware_as_bad()
    {
        using (var server = new ServerStandIn())
        using (var supply = new SilentPort())   // takes the station's supply commands
        {
            UseSettings("ServerURL", server.Url);
            FormStart.moduleID = "8101";
            using (var station = new FormE1_MXPLC_B())
            using (Operator(() =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != station && f.Visible).ToArray())
                    Buttons(f).FirstOrDefault(b => new[] { "Netisknout", "OK", "Cancel" }.Contains(b.Text))?.PerformClick();
            }))
            {
                ((scpioverlan.LANSCPI)Get(station, "RIGOLDP832A")).Connect("127.0.0.1", supply.Port);
                Put(station, "DPSmainserialnumber", "800009");
                Put(station, "DPSplcserialnumber", "800011");
                Put(station, "DPSledserialnumber", "800021");
                Call(station, "Test");
                Assert.True((bool)Get(station, "error"));
            }
            Assert.Contains(server.Protocols("800009"), f => f.EndsWith("_protocol_chyba.txt"));
        }
    }

    [Fact]
    public void E1_IMX_5xx_stops_the_boards_autoboot_and_erases_its_flash_behind_U_Boot()
    {
        int rigol = FreePort();
        Up(run, "Instruments", rigol + " " + FreePort());
        State(run, "boardserial.txt", "port;COM11;imx", $"uboot.supply;127.0.0.1:{rigol}", "uboot.COM11.flash;uboot",
            "imx.COM11.rootfs;rootfs-sc145_softplc.ubifs");
        Up(run, "BoardSerial");
        UseSettings("ConsoleCOM", Path.Combine(run, "COM11"));
        using (var station = new FormE1_IMX_5xx())
        {
            var supply = (RIGOL.RIGOL_DP8xx)Get(station, "RIGOL_DB832A");
            supply.Connect("127.0.0.1", rigol, s => { });
            supply.CH1_SetVoltage(24);
            var node = new TreeNode();
            try
            {
                Call(station, "EraseFlash", node);
            }
            finally
            {
                supply.CH1_Set_OFF();
                FormE1_IMX_5xx.ConsolePort.Close();
            }
            Assert.False((bool)Get(station, "error"));
            Assert.Equal(Color.LightGreen, node.BackColor);
        }
        Assert.Contains("imx.COM11.rootfs;", File.ReadAllLines(Path.Combine(run, "boardserial.txt")));
    }

    [Fact]
    public void E1_IMX_5xx_reports_a_serial_port_it_cannot_open_as_not_communicating()
    {
        using (var station = new FormE1_IMX_5xx())
            Assert.Equal(5, Call(station, "testcom", 1, Path.Combine(run, "COM9")));
    }

    // The settings the i.MX stations read, pointed at the production server and the board's console in run.
    void ImxSettings(ServerStandIn server, string console, string port) => UseSettings("ServerURL", server.Url, console, Path.Combine(run, port),
        "Kazeta", "1", "MailHost", "127.0.0.1", "MailPort", FreePort().ToString(), "MailDomain", "alrator.example", "MailTo", "tester@alrator.example");

    // The operator: clicks the button with one of these texts in every window other than the station's.
    static Timer Answer(Form station, params string[] texts) => Operator(() =>
    {
        foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != station && f.Visible).ToArray())
            Buttons(f).FirstOrDefault(b => texts.Contains(b.Text))?.PerformClick();
    });

    [Fact]
    public void R16_IMX_UBOOT_files_a_serial_the_server_does_not_know_as_failed()
    {
        using (var server = new ServerStandIn())
        using (var supply = new SilentPort())   // takes the station's supply commands
        {
            ImxSettings(server, "ConsoleCOM", "COM11");
            FormStart.moduleID = "8108";
            FormStart.kazetaNAME = "Kazeta01";
            using (var station = new FormR16_IMX_UBOOT())
            using (Answer(station, "No", "OK", "Naprogramovat další"))
            {
                ((scpioverlan.LANSCPI)Get(station, "RIGOLDP832A")).Connect("127.0.0.1", supply.Port);
                ((TreeView)Get(station, "treeView1")).Nodes[0].Checked = false;   // no board in the fixture to measure
                Put(station, "DPSmainserialnumber", "999999");
                Call(station, "Test");
                Assert.True((bool)Get(station, "error"));
                Assert.Equal("ERROR", ((Button)Get(station, "BtInfo")).Text);
            }
            Assert.Contains(server.Protocols("999999"), f => f.EndsWith("_protocol_chyba.txt"));
        }
    }

    [Fact]
    public void R16_IMX_UBOOT_puts_U_Boot_into_the_QSPI_flash_burns_the_boot_fuses_and_registers_the_board()
    {
        int rigol = FreePort();
        Up(run, "Instruments", rigol + " " + FreePort());
        State(run, "boardserial.txt", "port;COM11;imx", $"uboot.supply;127.0.0.1:{rigol}");
        File.WriteAllText(Path.Combine(run, "tftp\\qspi-u-boot.imx"), "i.MX U-Boot image for the QSPI flash\n");
        Up(run, "BoardSerial");
        using (var server = new ServerStandIn())
        {
            ImxSettings(server, "ConsoleCOM", "COM11");
            FormStart.moduleID = "8108";
            FormStart.kazetaNAME = "Kazeta01";
            using (var station = new FormR16_IMX_UBOOT())
            using (Answer(station, "No", "Netisknout", "Naprogramovat další"))
            {
                var supply = (scpioverlan.LANSCPI)Get(station, "RIGOLDP832A");
                supply.Connect("127.0.0.1", rigol);
                supply.writeLine(":INST CH1");
                supply.writeLine(":VOLT 24");
                Put(station, "DPSmainserialnumber", "800511");
                // the board as its power step leaves it: the console open, U-Boot seen booting
                ((TreeView)Get(station, "treeView1")).Nodes[0].Checked = false;
                Call(station, "Spustkonzoli");
                Put(station, "konzdata", "Boot mode: Normal Boot");
                try
                {
                    Call(station, "Test");
                }
                finally
                {
                    supply.writeLine(":OUTP CH1,OFF");
                    ((System.IO.Ports.SerialPort)Get(station, "ConsolePort")).Close();
                }
                Assert.False((bool)Get(station, "error"), Text(station, "TbLog"));
                Assert.Equal("OK", ((Button)Get(station, "BtInfo")).Text);
            }
            string[] board = server.Dps("800511");
            Assert.Equal(new[] { "otestovana", "880" }, new[] { board[2], board[10] });
        }
        string[] state = File.ReadAllLines(Path.Combine(run, "boardserial.txt"));
        Assert.Contains("uboot.COM11.fuse.0.5;0x0010", state);
        Assert.Contains("uboot.COM11.fuse.0.6;0x0010", state);
    }

    [Fact]
    public void E1_IMX_MXPLC_L_boots_the_root_file_system_with_the_device_tree_of_its_RS232_ports()
    {
        int rigol = FreePort();
        Up(run, "Instruments", rigol + " " + FreePort());
        State(run, "boardserial.txt", "port;COM3;imx", $"uboot.supply;127.0.0.1:{rigol}");
        File.WriteAllText(Path.Combine(run, "tftp\\rootfs-sc145_softplc.ubifs"), "SoftPLC root file system\n");
        Up(run, "BoardSerial");
        using (var server = new ServerStandIn())
        {
            UseSettings("ServerURL", server.Url, "MasterCOM", Path.Combine(run, "COM3"));
            FormStart.moduleID = "8107";   // two RS232 ports
            using (var station = new FormE1_IMX_MXPLC_L())
            {
                var supply = (RIGOL.RIGOL_DP8xx)Get(station, "RIGOL_DB832A");
                supply.Connect("127.0.0.1", rigol, s => { });
                supply.CH1_SetVoltage(24);
                var node = new TreeNode();
                try
                {
                    Call(station, "FindPeriferie", "8107");
                    Call(station, "EraseFlash", new TreeNode());
                    Call(station, "BootFromServer", node);
                }
                finally
                {
                    supply.CH1_Set_OFF();
                    FormE1_IMX_MXPLC_L.MasterPort.Close();
                }
                Assert.False((bool)Get(station, "error"), Text(station, "TbLog"));
                Assert.Equal(Color.LightGreen, node.BackColor);
            }
        }
        string[] state = File.ReadAllLines(Path.Combine(run, "boardserial.txt"));
        Assert.Contains("imx.COM3.env.fdtfile;caldelio-imx-mx.dtb", state);
        Assert.Contains("imx.COM3.rootfs;rootfs-sc145_softplc.ubifs", state);
    }

    [Fact]
    public void E1_IPLC301_IMX_sets_the_modules_IP_by_the_MAC_the_server_gave_its_processor_board()
    {
        string mac;
        using (var server = new ServerStandIn())
        {
            UseSettings("ServerURL", server.Url, "CHIPTOOLsoftware", "Programmers/chiptool.sh", "iPLCIP", "127.192.168.1");
            FormStart.moduleID = "8102";
            using (var station = new FormE1_IPLC301_IMX())
            {
                Put(station, "mac", Call(station, "zjistiMac", "800111"));
                Call(station, "SetmoduleIP");
                Assert.Equal("127.192.168.1", Get(station, "moduleip"));
                mac = (string)Get(station, "mac");
            }
            Assert.Contains(mac, server.Dps("800111"));
        }
        Assert.EndsWith("CHIPTOOL setip " + mac + " 127.192.168.1", ProgrammersLog().Last());
    }

    [Fact]
    public void E1_IPLC301_IMX_board_that_failed_an_earlier_step_stays_bad_after_the_test_files_upload()
    {
        string project = Path.Combine(run, @"L:\WORK-Elektro\ISO\FW\F8102\TEST\VYROBA");   // the product's parameter 73
        Directory.CreateDirectory(project);
        File.WriteAllText(Path.Combine(project, "autoexec.bat"), "");
        string cwd = Environment.CurrentDirectory;
        Environment.CurrentDirectory = run; // the test project's folder on L:
        try
        {
            using (var board = new BoardStandIn())
            using (var server = new ServerStandIn())
            {
                UseSettings("ServerURL", server.Url);
                FormStart.moduleID = "8102";
                using (var station = new FormE1_IPLC301_IMX())
                {
                    Put(station, "moduleip", BoardStandIn.Beck);
                    Put(station, "error", true);   // an earlier step failed (DeleteFiles: a file the board kept)
                    var node = new TreeNode();
                    Call(station, "UploadTestFiles", node);
                    Assert.Equal(Color.LightGreen, node.BackColor);   // the upload itself went well
                    Assert.True((bool)Get(station, "error"));
                }
                Assert.True(File.Exists(board.Board("ftp/A:/autoexec.bat")));
            }
        }
        finally { Environment.CurrentDirectory = cwd; }
    }

    [Fact]
    public void E1_IPLCxx1_IMX_judges_the_boards_power_by_the_limits_of_its_product()
    {
        int rigol = FreePort();
        Up(run, "Instruments", rigol + " " + FreePort());
        State(run, "dp832a.txt", "CH1;360");   // 1.6 W at 24 V
        using (var server = new ServerStandIn())
        using (new StationCulture())
        {
            UseSettings("ServerURL", server.Url);
            FormStart.moduleID = "8103";   // 1.2 W - 1.9 W
            using (var station = new FormE1_IPLCxx1_IMX())
            {
                var supply = (scpioverlan.LANSCPI)Get(station, "RIGOLDP832A");
                supply.Connect("127.0.0.1", rigol);
                var node = new TreeNode();
                try
                {
                    Call(station, "MinPowerTest", node);
                }
                finally
                {
                    supply.writeLine(":OUTP CH1,OFF");
                }
                Assert.False((bool)Get(station, "error"));
                Assert.Equal(Color.LightGreen, node.BackColor);
                Assert.Contains("POWER: Power test: 1,6 (1,2 - 1,9)", Text(station, "TbProtocol"));
            }
        }
    }
}
