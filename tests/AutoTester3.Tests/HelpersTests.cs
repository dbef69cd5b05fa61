using System.Drawing;
using System.Threading;

// SendEmail and FindPicture as the stations use them.
public class HelpersTests
{
    // The mail stand-in on a free port, the settings pointing at it; the mails it got, as text.
    static string[] Mails(Action send, int count)
    {
        string run = RunFolder(), mail = Path.Combine(run, "mail");
        int port = FreePort();
        try
        {
            Up(run, "Mail", port.ToString());
            new FormStart().Dispose(); // settings.txt: the mail host, domain and recipient
            ChangeSetting("MailPort", port.ToString());
            FormStart.kazetaNAME = "Kazeta01";
            send();
            string[] files = new string[0];
            for (int i = 0; i < 100 && files.Length < count; i++)
            {
                Thread.Sleep(100);
                if (Directory.Exists(mail + "/new")) files = Directory.GetFiles(mail + "/new");
            }
            return files.Select(File.ReadAllText).ToArray();
        }
        finally { Down(run); }
    }

    [Fact]
    public void SendEmail_MessageReachesTheSmtpStandIn()
    {
        string text = Mails(() => new SendEmail().SEND("FormA4_CSC", "Deska 639013: ERROR"), 1).Single();
        Assert.Contains("Subject: FormA4_CSC", text);
        Assert.Contains("Deska 639013: ERROR", text);
        Assert.Contains("Kazeta01@alrator.example", text);
    }

    // The two older stations keep mailers of their own: the recipient is named by the station's caption.
    [Fact]
    public void D1001_and_MXPLC_mail_a_bad_board_through_the_host_of_the_settings_under_their_caption()
    {
        string[] mails = Mails(() =>
        {
            foreach (string name in new[] { "FormD1001", "FormMXPLC" })
            {
                FormStart.SAVEDATA = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "savedata", name + ".txt"))
                    .Concat(new string[24].Select(s => "")).ToArray();
                using (var station = (Form)Activator.CreateInstance(Type.GetType("AutoTester3." + name + ", AutoTester3")))
                    Call(station, "SendEmail", name, "Deska 800001: ERROR");
            }
        }, 2);
        Func<string, string, string, bool> to = (subject, caption, address) => mails.Any(m => m.Contains("Subject: " + subject)
            && m.Split('\n').Any(l => l.StartsWith("To:") && l.Contains(caption) && l.Contains("<" + address + ">")));
        Assert.True(to("FormD1001", "D1001", "tester@alrator.example"));
        Assert.True(to("FormMXPLC", "MXPLC", "at@alrator.cz"));
    }

    class Station : Form
    {
        public readonly Panel Panel2 = new Panel();
        public object opened;
        public Station() { Name = "FormTestStation"; Controls.Add(Panel2); }
        private void OpenPictures(object sender, EventArgs e) => opened = sender;
    }

    [Fact]
    public void FindPicture_FillsThePanelAndAClickReachesOpenPictures()
    {
        string root = Path.Combine(Path.GetTempPath(), "at3pic" + Guid.NewGuid().ToString("N"));
        string dir = root + "\\8000\\PN8249\\automat";
        Directory.CreateDirectory(dir);
        using (var b = new Bitmap(4, 4)) b.Save(Path.Combine(dir, "01.jpg"));
        File.WriteAllText(Path.Combine(dir, "popis.txt"), "");
        UseSettings("ProductFolder", root);
        FormStart.moduleID = "8249";
        try
        {
            using (var f = new Station())
            {
                f.Show();
                new FindPicture().FIND("automat", f.Panel2, f.Name);
                PictureBox[] boxes = f.Panel2.Controls.Find("pictures", false)[0].Controls.OfType<PictureBox>().ToArray();
                Assert.Single(boxes);
                Assert.EndsWith("01.jpg", boxes[0].ImageLocation);
                Assert.NotNull(boxes[0].Image);
                Call(boxes[0], "OnClick", EventArgs.Empty);
                Assert.Same(boxes[0], f.opened);
            }
        }
        finally { Directory.Delete(dir, true); }
    }
}
