/*
 * The board's network services: the stations find and reach the board stand-in (stubs/Board, started with its
 * up.sh in a temporary working folder, on loopback addresses of its own) at the addresses their settings name:
 * FTP and the finder tool (Beck family), Telnet, the web port and SCP (i.MX).
 * Needs Debian's python3-pyftpdlib, python3-paramiko and xclip, and Xvfb for the clipboard (tests/run.sh).
 * Also MXPLC_IMX_B's COM test on the board's test program polling par_com2 (stubs/BoardSerial/parcom.py; the serial
 * shim preloaded).
 */
using System.Net;
using System.Text;

public sealed class BoardStandIn : IDisposable
{
    public const string Beck = "127.192.168.177", Imx = "127.0.0.77";
    public readonly string Run = RunFolder();

    public BoardStandIn()
    {
        State(Run, "settings.txt", "iPLCIP;" + Beck, "BoardIP;" + Imx);
        Up(Run, "Board");
    }

    public string Board(string path) => Path.Combine(Run, "board", path);

    public void Dispose() => Down(Run);
}

public class NetworkTests : IClassFixture<BoardStandIn>
{
    private readonly BoardStandIn board;

    public NetworkTests(BoardStandIn board)
    {
        this.board = board;
    }

    [Fact]
    public void BeckStationFindsTheBoardAndUploadsATestFileOverFtp()
    {
        UseSettings("FindBECKIP", Path.Combine(Stubs, "Board/findbeckip.sh"));
        string saved = FormStart.SAVEDATA[3];
        FormStart.SAVEDATA[3] = board.Run;                // the finder's working folder
        string file = Path.Combine(board.Run, "test_iplc.txt");
        File.WriteAllText(file, "A:test");
        using (var form = new FormE1_IPLC201())
        {
            Call(form, "FindmoduleIP", new TreeNode());
            Assert.Equal(BoardStandIn.Beck, Get(form, "moduleip"));
            Assert.False((bool)Get(form, "error"));
            Call(form, "FTPUploadfile", file, "ftp", "ftp");
            Assert.Equal("A:test", File.ReadAllText(board.Board("ftp/A:/test_iplc.txt")));
        }
        FormStart.SAVEDATA[3] = saved;
    }

    [Fact]
    public void TelnetCommandsReachTheBoardShell()
    {
        using (var form = new FormE1_MXPLC_IMX_B())
        {
            Assert.True((bool)Call(form, "OpenTelnet", BoardStandIn.Beck, 23, "tel", "tel"));
            Call(form, "Writetelnet", "date 2.3.2031");
            Assert.Contains("02.03.2031", (string)Call(form, "Writetelnet", "date"));
        }
    }

    [Fact]
    public void MxplcImxStationPassesTheBoardsCom2WhenItPollsWithItsOwnRegister()
    {
        string run = RunFolder();
        try
        {
            State(run, "boardserial.txt", "port;COM22;parcom", "parcom;COM22;0B");   // 0B: the board's COM2
            Up(run, "BoardSerial");
            var node = new TreeNode { Checked = true };
            using (var supply = new SilentPort())
            using (var form = new FormE1_MXPLC_IMX_B())
            {
                ((scpioverlan.LANSCPI)Get(form, "RIGOLDP832A")).Connect("127.0.0.1", supply.Port);
                Assert.True((bool)Call(form, "testKomunikace", 2, Path.Combine(run, "COM22"), node));
                Assert.False((bool)Get(form, "error"));
                Assert.Equal(System.Drawing.Color.LightGreen, node.BackColor);
            }
        }
        finally { Down(run); }
    }

    [Fact]
    public void ImxStationReachesTheWebPortOnlyAtTheBoardAddressSetting()
    {
        using (var form = new FormE1_IMX_5xx())
        {
            UseSettings("BoardIP", BoardStandIn.Imx);
            Assert.Equal(1, Call(form, "Testweb", new TreeNode()));
            UseSettings("BoardIP", "127.0.0.79");
            Put(form, "error", true);                    // no error dialog: ShowError only shows the first error
            Assert.Equal(0, Call(form, "Testweb", new TreeNode()));
        }
    }

    [Fact]
    public void ImxStationCopiesTheProjectOverScp()
    {
        string project = Path.Combine(board.Run, "project");
        Directory.CreateDirectory(Path.Combine(project, "web"));
        File.WriteAllText(Path.Combine(project, "main.plc"), "plc");
        File.WriteAllText(Path.Combine(project, "web", "index.html"), "web");
        var server = new HttpListener();                // the production server's answer: the project folder
        int port = FreePort();
        server.Prefixes.Add("http://127.0.0.1:" + port + "/");
        server.Start();
        server.BeginGetContext(r =>
        {
            HttpListenerResponse reply = server.EndGetContext(r).Response;
            byte[] body = Encoding.UTF8.GetBytes(project + "\r\n");
            reply.OutputStream.Write(body, 0, body.Length);
            reply.Close();
        }, null);
        UseSettings("ServerURL", "http://127.0.0.1:" + port + "/", "BoardIP", BoardStandIn.Imx);
        // A failed copy asks the operator (retry / end): end it after 30 s.
        using (var form = new FormE1_IMX_5xx())
        using (Operator(() => { FormStart.returnvalue = 3; foreach (Form f in Application.OpenForms) if (f is FormWhatDoNext) f.Close(); }, 30000))
        {
            Put(form, "heslo", "Abc123xyz\n");
            Assert.True((bool)Call(form, "uploadSCP", new TreeNode()));
        }
        server.Stop();
        Assert.Equal("plc", File.ReadAllText(board.Board("root/var/SoftPLCProjects/main.plc")));
        Assert.Equal("web", File.ReadAllText(board.Board("root/var/SoftPLCProjects/web/index.html")));
    }
}
