using System.Drawing;
using System.Threading;

// SendEmail and FindPicture as the stations use them.
public class HelpersTests
{
    [Fact]
    public void SendEmail_MessageReachesTheSmtpStandIn()
    {
        string run = RunFolder(), mail = Path.Combine(run, "mail");
        int port = FreePort();
        try
        {
            Up(run, "Mail", port.ToString());
            UseSettings("MailHost", "127.0.0.1", "MailPort", port.ToString(), "MailDomain", "alrator.example", "MailTo", "tester@alrator.example");
            FormStart.kazetaNAME = "Kazeta01";
            new SendEmail().SEND("FormA4_CSC", "Deska 639013: ERROR");
            string text = null;
            for (int i = 0; i < 100 && text == null; i++)
            {
                Thread.Sleep(100);
                string file = Directory.Exists(mail + "/new") ? Directory.GetFiles(mail + "/new").FirstOrDefault() : null;
                if (file != null) text = File.ReadAllText(file);
            }
            Assert.Contains("Subject: FormA4_CSC", text);
            Assert.Contains("Deska 639013: ERROR", text);
            Assert.Contains("Kazeta01@alrator.example", text);
        }
        finally { Down(run); }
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
