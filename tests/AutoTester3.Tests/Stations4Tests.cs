/*
 * Group 4's stations (E1 DMIDI, HGP115, IEI001, IFG001, ING001, iPLC201, iPLC301): the steps that rest on the
 * board's test program polling the par_com links (stubs/BoardSerial/parcom.py), on the IXXAT CAN adapter with
 * the board's CANopen nodes (stubs/Can: built beside the program, its state can.txt in the working folder) and
 * on the verdicts for a board that does not belong to the product and for a board whose MAC the production
 * server refuses (iPLC201, iPLC301: the board stand-in's FTP takes the final files, stubs/Board) or whose FTP refuses
 * one of the files uploaded to it or an old file that the final step deletes (iPLC201, iPLC301, MXPLC_B), and for a
 * board that failed an earlier step when its files are listed (iPLC201, iPLC301, MXPLC_B, MXPLC_IMX_B, HGP115).
 * Needs the serial shim preloaded (tests/run.sh).
 */
using scpioverlan;

public class Stations4Tests : IDisposable
{
    readonly string run = RunFolder();

    public Stations4Tests()
    {
        UseSettings("BoardIP", "127.0.0.1", "BoardIP2", "127.0.0.1");
    }

    public void Dispose() => Down(run);

    // Whether the board's serial stand-in logs text within three seconds (it logs an answer once it has read it).
    bool BoardLogged(string text)
    {
        for (int i = 0; i < 30 && !File.ReadAllText(Path.Combine(run, "boardserial.log")).Contains(text); i++)
            System.Threading.Thread.Sleep(100);
        return File.ReadAllText(Path.Combine(run, "boardserial.log")).Contains(text);
    }

    static System.Collections.Generic.IEnumerable<Button> Buttons(Control c) =>
        c.Controls.OfType<Button>().Concat(c.Controls.Cast<Control>().SelectMany(Buttons));

    [Fact]
    public void E1_DMIDI_answers_the_boards_poll_and_tells_which_of_its_ports_sent_it()
    {
        State(run, "boardserial.txt", "port;COM21;parcom", "parcom;COM21;0B");
        Up(run, "BoardSerial");
        using (var station = new FormE1_DMIDI())
        {
            Assert.Equal(2, (int)Call(station, "testcom", 2, Path.Combine(run, "COM21")));
            Assert.Equal(5, (int)Call(station, "testcom", 2, Path.Combine(run, "COM29"))); // no such port
        }
    }

    [Fact]
    public void E1_DMIDI_crossed_RS485_COM2_cable_fails_with_the_cable_text()
    {
        // The board's COM1 polls on the PC's par_com4, where its COM2 belongs.
        State(run, "boardserial.txt", "port;COM24;parcom", "parcom;COM24;0A");
        Up(run, "BoardSerial");
        UseSettings("BoardIP", "127.0.0.1", "BoardIP2", "127.0.0.1", "par_com4", Path.Combine(run, "COM24"));
        var node = new TreeNode { Checked = true };
        using (var station = new FormE1_DMIDI())
        using (Operator(ThirdButton)) // "Netisknout"
        {
            Assert.False((bool)Call(station, "testKomunikace2", node));
            Assert.Contains("kabel RS485 COM2 je špatně zapojen", Text(station, "TbLog"));
            Assert.DoesNotContain("RS485 COM2 - OK", Text(station, "TbLog"));
        }
        Assert.Equal(System.Drawing.Color.Red, node.BackColor);
        Assert.True(BoardLogged("COM24: register 0A answered 0103020001"));
    }

    [Fact]
    public void E1_IEI001_reads_the_CANopen_nodes_that_answer_through_the_adapter()
    {
        // Mono loads the adapter's library beside AutoTester3.exe (a shadow copy); the nodes are read from the
        // working folder.
        Up(Path.GetDirectoryName(typeof(FormE1_IEI001).Assembly.Location), "Can");
        File.WriteAllText("can.txt", "adapter;USB-to-CAN V2 compact\nbitrate;250000\nnode;34;1000;0;00000191\n");
        try
        {
            using (var station = new FormE1_IEI001())
            {
                Call(station, "FindConverter");
                Assert.True((bool)Call(station, "READCAN", 34u, 0x1000u, (byte)0));
                Assert.False((bool)Call(station, "READCAN", 35u, 0x1000u, (byte)0));
                File.WriteAllText("can.txt", "bitrate;250000\n"); // the adapter unplugged
                Call(station, "FindConverter");
                Assert.False((bool)Call(station, "READCAN", 34u, 0x1000u, (byte)0));
            }
        }
        finally { File.Delete("can.txt"); }
    }

    [Fact]
    public void E1_IFG001_board_whose_CAN_node_35_is_silent_fails_Test_CAN()
    {
        Up(Path.GetDirectoryName(typeof(FormE1_IFG001).Assembly.Location), "Can");
        // Node 34 answers a device type with more than 16 bits.
        State(run, "can.txt", "adapter;USB-to-CAN V2 compact", "bitrate;250000", "node;34;1000;0;00020191", "node;36;1000;0;00000191");
        Directory.CreateDirectory(Path.Combine(run, @"C:\Pracovni\AT\Tempfiles"));
        string cwd = Environment.CurrentDirectory;
        Environment.CurrentDirectory = run; // the adapter reads can.txt, EndTest empties its temp folder here
        try
        {
            using (var server = new ServerStandIn())
            using (var supply = new SilentPort())
            {
                UseSettings("ServerURL", server.Url, "Kazeta", "1", "BoardIP", "127.0.0.1",
                    "MailHost", "127.0.0.1", "MailPort", FreePort().ToString(), "MailDomain", "example.com", "MailTo", "t@example.com");
                FormStart.moduleID = "4130";
                FormStart.kazetaNAME = "K1";
                using (var station = new FormE1_IFG001())
                using (Operator(() =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != station && f.Visible).ToArray())
                        Buttons(f).FirstOrDefault(b => b.Text == "Netisknout" || b.Text == "Nezavírat")?.PerformClick();
                }))
                {
                    ((RIGOL.RIGOL_DP8xx)Get(station, "RIGOL_DP832A")).Connect("127.0.0.1", supply.Port, e => { });
                    Put(station, "DPSmainserialnumber", "404001");
                    Put(station, "DPSplcserialnumber", "404102");
                    var tree = (TreeView)Get(station, "treeView1");
                    foreach (TreeNode n in tree.Nodes) n.Checked = n.Text == "Test CAN";
                    Call(station, "FindConverter");
                    Call(station, "Test");
                    Assert.True((bool)Get(station, "error"));
                    Assert.Equal(System.Drawing.Color.Red, tree.Nodes[5].BackColor);
                }
                string protocol = server.Protocols("404001").Single(f => f.EndsWith("_protocol_chyba.txt"));
                Assert.Contains("Test CAN 2 ERROR", File.ReadAllText(protocol));
            }
        }
        finally
        {
            Environment.CurrentDirectory = cwd;
            FormStart.kazetaNAME = "";
        }
    }

    [Fact]
    public void E1_IPLC201_board_whose_MAC_the_server_refuses_stays_bad_after_the_final_upload()
    {
        Directory.CreateDirectory(Path.Combine(run, @"L:\WORK-Elektro\GALSAVEL\programovani\iPLC\power_beck\_clean_project_mini_PLC"));
        File.WriteAllText(Path.Combine(run, @"L:\WORK-Elektro\GALSAVEL\programovani\iPLC\power_beck\_clean_project_mini_PLC", "autoexec.bat"), "");
        string cwd = Environment.CurrentDirectory;
        Environment.CurrentDirectory = run; // the final project's folder on L:
        try
        {
            using (var server = new ServerStandIn())
            using (var supply = new SilentPort())
            {
                // No FTP server at the board's address: the final files' upload fails at once.
                UseSettings("ServerURL", server.Url, "iPLCIP", "127.0.0.1:" + FreePort());
                FormStart.moduleID = "4150";
                FormStart.printOKlabel = true;
                using (var station = new FormE1_IPLC201())
                using (Operator(() =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != station && f.Visible).ToArray())
                        Buttons(f).FirstOrDefault(b => b.Text == "Netisknout" || b.Text == (f.Text == "Final test" ? "Yes" : "No"))?.PerformClick();
                }))
                {
                    ((LANSCPI)Get(station, "RIGOLDP832A")).Connect("127.0.0.1", supply.Port);
                    Put(station, "DPSmainserialnumber", "406001");
                    Put(station, "DPSplcserialnumber", "406101");
                    Put(station, "macaddress", "02AB31400001"); // board 314001's
                    Put(station, "filelist", new string[0]);
                    // The MAC step as Test runs it, after the MAC finder; its verdict is error.
                    Call(station, "EvidenceMAC");
                    Call(station, "FinalTest", ((TreeView)Get(station, "treeView1")).Nodes[8]);
                    Assert.True((bool)Get(station, "error"));
                }
                Assert.Equal("", server.Dps("406101")[8]);
                Assert.Contains("02AB31400001", server.Dps("314001")[8]);
                Assert.Contains(server.Protocols("406101"), f => f.EndsWith("_protocol_chyba.txt"));
            }
        }
        finally { Environment.CurrentDirectory = cwd; }
    }

    [Theory]
    [InlineData(typeof(FormE1_IPLC301), "_clean_project_mini_PLC")]
    [InlineData(typeof(FormE1_MXPLC_B), "_clean_project_maxi_PLC")]
    public void E1_iPLC_board_whose_MAC_the_server_refuses_stays_bad_after_the_final_upload(Type type, string folder)
    {
        string project = Path.Combine(run, @"L:\WORK-Elektro\GALSAVEL\programovani\iPLC\power_beck\" + folder);
        Directory.CreateDirectory(project);
        File.WriteAllText(Path.Combine(project, "autoexec.bat"), "");
        string cwd = Environment.CurrentDirectory;
        Environment.CurrentDirectory = run; // the final project's folder on L:
        try
        {
            using (var board = new BoardStandIn())
            using (var server = new ServerStandIn())
            using (var supply = new SilentPort())
            {
                // The board's FTP takes the final files, so the refused MAC alone makes the board bad.
                UseSettings("ServerURL", server.Url, "iPLCIP", BoardStandIn.Beck);
                FormStart.printOKlabel = false;
                using (var station = (Form)Activator.CreateInstance(type))
                using (Operator(() =>
                {
                    foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f != station && f.Visible).ToArray())
                        Buttons(f).FirstOrDefault(b => b.Text == "Netisknout" || b.Text == "Yes")?.PerformClick();
                }))
                {
                    ((LANSCPI)Get(station, "RIGOLDP832A")).Connect("127.0.0.1", supply.Port);
                    Put(station, "DPSmainserialnumber", "406001");
                    Put(station, "DPSplcserialnumber", "406101");
                    Put(station, "macaddress", "02AB31400001"); // board 314001's
                    Call(station, "EvidenceMAC");
                    Call(station, "FinalTest", ((TreeView)Get(station, "treeView1")).Nodes[8]);
                    Assert.True((bool)Get(station, "error"));
                }
                Assert.True(File.Exists(board.Board("ftp/A:/autoexec.bat")));
                Assert.Equal("", server.Dps("406101")[8]);
            }
        }
        finally { Environment.CurrentDirectory = cwd; }
    }

    [Theory]
    [InlineData(typeof(FormE1_IPLC201), "UploadTestFiles", "miniPLC")]
    [InlineData(typeof(FormE1_IPLC201), "UploadFinalFiles", "_clean_project_mini_PLC")]
    [InlineData(typeof(FormE1_IPLC301), "UploadFinalFiles", "_clean_project_mini_PLC")]
    [InlineData(typeof(FormE1_MXPLC_B), "UploadFinalFiles", "_clean_project_maxi_PLC")]
    [InlineData(typeof(FormE1_IPLC201), "UploadFinalFiles", "_clean_project_mini_PLC", "old")]
    [InlineData(typeof(FormE1_IPLC301), "UploadFinalFiles", "_clean_project_mini_PLC", "old")]
    [InlineData(typeof(FormE1_MXPLC_B), "UploadFinalFiles", "_clean_project_maxi_PLC", "old")]
    public void E1_iPLC_file_the_board_refuses_fails_the_upload_though_the_next_file_goes(Type type, string step, string project, string old = null)
    {
        string folder = Path.Combine(run, @"L:\WORK-Elektro\GALSAVEL\programovani\iPLC\power_beck\" + project);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "autoexec.bat"), "");
        File.WriteAllText(Path.Combine(folder, "menu.ini"), "");
        string cwd = Environment.CurrentDirectory;
        Environment.CurrentDirectory = run; // the project's folder on L:
        try
        {
            using (var board = new BoardStandIn())
            using (var supply = new SilentPort())
            using (var station = (Form)Activator.CreateInstance(type))
            {
                // The board's A: holds a folder named as the file the station sends first, so it refuses that file
                // (or an old one, which the final step cannot delete).
                string[] files = Directory.GetFiles(folder).Select(Path.GetFileName).ToArray();
                Directory.CreateDirectory(board.Board("ftp/A:/" + (old ?? files[0])));
                ((LANSCPI)Get(station, "RIGOLDP832A")).Connect("127.0.0.1", supply.Port);
                Put(station, "moduleip", BoardStandIn.Beck);
                Call(station, step, new TreeNode { Checked = true });
                Assert.True(File.Exists(board.Board("ftp/A:/" + files[1])));
                Assert.True((bool)Get(station, "error"));
                Assert.Contains("|BAD|", Text(station, "TbProtocol"));
            }
        }
        finally { Environment.CurrentDirectory = cwd; }
    }

    [Theory]
    [InlineData(typeof(FormE1_IPLC201), "DeleteFiles", "A:/autoexec.bat")]
    [InlineData(typeof(FormE1_IPLC301), "DeleteFiles", "A:/autoexec.bat")]
    [InlineData(typeof(FormE1_MXPLC_B), "DeleteFiles", "A:/autoexec.bat")]
    [InlineData(typeof(FormE1_MXPLC_IMX_B), "DeleteFiles", "A:/autoexec.bat", "ftp.nlst;drive")]
    [InlineData(typeof(FormE1_IPLC301_IMX), "DeleteFiles", "A:/autoexec.bat", "ftp.nlst;drive")]
    [InlineData(typeof(FormE1_IPLCxx1_IMX), "DeleteFiles", "A:/autoexec.bat", "ftp.nlst;drive")]
    [InlineData(typeof(FormE1_HGP115), "DeleteFiles", "A:/autoexec.bat")]
    [InlineData(typeof(FormE1_HGP115), "TestSD", "B:/test_SD_card.txt")]
    public void E1_iPLC_board_that_failed_an_earlier_step_stays_bad_after_its_files_are_listed(Type type, string step, string file, string nlst = "")
    {
        using (var board = new BoardStandIn())
        using (var station = (Form)Activator.CreateInstance(type))
        {
            File.AppendAllText(board.Board("board.txt"), nlst + "\n");
            Directory.CreateDirectory(Path.GetDirectoryName(board.Board("ftp/" + file)));
            File.WriteAllText(board.Board("ftp/" + file), "");
            Put(station, "moduleip", BoardStandIn.Beck);
            Put(station, "error", true); // an earlier step failed
            var node = new TreeNode { Checked = true };
            Call(station, step, node);
            Assert.Equal(System.Drawing.Color.LightGreen, node.BackColor); // the step itself went
            Assert.True((bool)Get(station, "error"));
        }
    }

    [Fact]
    public void E1_IPLC301_tests_the_boards_COM2_too_and_answers_its_poll()
    {
        // iPLC201 tests only the board's COM4; iPLC301 tests its COM1 to COM4, here COM2 (register 0B) on par_com2.
        State(run, "boardserial.txt", "port;COM22;parcom", "parcom;COM22;0B");
        Up(run, "BoardSerial");
        UseSettings("par_com2", Path.Combine(run, "COM22"));
        var node = new TreeNode { Checked = true };
        using (var supply = new SilentPort())
        using (var station = new FormE1_IPLC301())
        {
            ((LANSCPI)Get(station, "RIGOLDP832A")).Connect("127.0.0.1", supply.Port);
            Assert.True((bool)Call(station, "testKomunikace", 2, Path.Combine(run, "COM22"), node));
            Assert.False((bool)Get(station, "error"));
            Assert.Equal(System.Drawing.Color.LightGreen, node.BackColor);
            Assert.True(BoardLogged("COM22: register 0B answered 0103020002"));
            // The next board's COM2 is silent: what the last board sent while the port was closed does not pass it.
            System.Threading.Thread.Sleep(2000);
            File.AppendAllText(Path.Combine(run, "boardserial.txt"), "parcom;COM22;-\n");
            Put(station, "error", true); // keeps ShowError's dialog away
            Assert.False((bool)Call(station, "testKomunikace", 2, Path.Combine(run, "COM22"), new TreeNode { Checked = true }));
        }
    }

    [Theory]
    [InlineData("00000191")]
    [InlineData("00020191")] // a device type with more than 16 bits
    public void E1_ING001_Test_CAN_reads_the_boards_node_36_alone(string deviceType)
    {
        // A board whose CAN nodes 34 and 35 are silent (IEI001 and IFG001 read them) and whose node 36 answers.
        Up(Path.GetDirectoryName(typeof(FormE1_ING001).Assembly.Location), "Can");
        File.WriteAllText("can.txt", "adapter;USB-to-CAN V2 compact\nbitrate;250000\nnode;36;1000;0;" + deviceType + "\n");
        try
        {
            using (var station = new FormE1_ING001())
            using (Operator(ThirdButton)) // "Netisknout", should it fail
            {
                Call(station, "FindConverter");
                Assert.True((bool)Call(station, "TestCAN", new TreeNode()));
                Assert.False((bool)Get(station, "error"));
                Assert.Contains("received", Text(station, "TbLog"));
                Assert.Contains("Test CAN 3 OK.", Text(station, "TbLog"));
            }
        }
        finally { File.Delete("can.txt"); }
    }

    [Fact]
    public void E1_HGP115_board_of_another_product_is_reported_as_an_error()
    {
        using (var server = new ServerStandIn())
        using (var supply = new SilentPort())
        {
            UseSettings("ServerURL", server.Url, "Kazeta", "1");
            FormStart.moduleID = "4115";
            // The operator does not print the error label, takes the board out and keeps the test on screen.
            using (var station = new FormE1_HGP115())
            using (Operator(() =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => !(f is FormE1_HGP115) && f.Visible).ToArray())
                    if (f is FormWhatDoNext)
                        ((Button)f.Controls.Find(f.Controls.Find("Bt3", true)[0].Visible ? "Bt3" : "Bt1", true)[0]).PerformClick();
                    else
                        f.Close();
            }))
            {
                ((LANSCPI)Get(station, "RIGOLDP832A")).Connect("127.0.0.1", supply.Port);
                Put(station, "DPSmainserialnumber", "403001");
                Assert.False((bool)Call(station, "Test"));
                Assert.True((bool)Get(station, "error"));
            }
            Assert.Contains(server.Protocols("403001"), f => f.EndsWith("_protocol_chyba.txt"));
        }
    }
}
