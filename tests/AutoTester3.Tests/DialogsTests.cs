using System.Drawing;

// The station dialogs: the answers the stations read from FormStart after them.
public class DialogsTests
{
    static T Find<T>(Form f, string name) where T : Control => (T)f.Controls.Find(name, true)[0];

    // Shows f modally and runs act once it is on screen, as the operator would; fails if the dialog stays open.
    static void Modal(Form f, Action act)
    {
        bool late = false;
        using (var t = new Timer { Interval = 5000 })
        {
            t.Tick += (s, e) => { late = true; f.Close(); };
            f.Shown += (s, e) => { t.Start(); act(); };
            f.ShowDialog();
        }
        Assert.False(late, "the dialog stayed open");
    }

    static FormWhatDoNext WhatDoNext(string picture = "") =>
        new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat",
            Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Yellow, picture);

    [Fact]
    public void WhatDoNext_ModalClickReturnsTheButtonsNumber()
    {
        FormStart.returnvalue = 4;
        using (var f = WhatDoNext())
        {
            Assert.Equal(0, FormStart.returnvalue);
            Assert.False(Find<Button>(f, "Bt2").Visible && f.Visible);
            Modal(f, () => Find<Button>(f, "Bt3").PerformClick());
        }
        Assert.Equal(3, FormStart.returnvalue);
    }

    [Fact]
    public void WhatDoNext_ModelessPollSeesTheClickAndLaterCloseIsHarmless()
    {
        var f = WhatDoNext();
        f.Show();
        Application.DoEvents();
        Assert.False(Find<Button>(f, "Bt2").Visible);      // empty caption
        Assert.Equal(0, FormStart.returnvalue);
        Find<Button>(f, "Bt1").PerformClick();
        Assert.Equal(1, FormStart.returnvalue);
        Assert.False(f.Visible);
        f.Close();

        var x = WhatDoNext();
        x.Show();
        x.Close();                                           // the window's X
        Assert.Equal(0, FormStart.returnvalue);
    }

    [Fact]
    public void WhatDoNext_RelativePictureIsTakenFromTheProductFolder()
    {
        string root = Path.Combine(Path.GetTempPath(), "at3dlg" + Guid.NewGuid().ToString("N"));
        string picture = root + "\\8000\\PN8249\\automat\\zkrat.jpg";   // one name here, as start.sh links L:\ files
        using (var b = new Bitmap(4, 4)) b.Save(picture);
        UseSettings("ProductFolder", root);
        FormStart.moduleID = "8249";
        try
        {
            using (var f = WhatDoNext("\\automat\\zkrat.jpg"))
                Assert.NotNull(Find<PictureBox>(f, "PbPicture").Image);
            using (var f = WhatDoNext("\\automat\\chybi.jpg"))
                Assert.Null(Find<PictureBox>(f, "PbPicture").Image);
        }
        finally { File.Delete(picture); }
    }

    [Fact]
    public void QRCode_ScanSetsRawTextAndSerial_CancelLeavesNull()
    {
        FormStart.qrcode = null;
        using (var f = new FormQRCode("Načti DPS"))
            Modal(f, () => { Find<TextBox>(f, "TbCode").Text = "PN8249;SN639013"; Find<Button>(f, "BtOK").PerformClick(); });
        Assert.Equal("PN8249;SN639013", FormStart.qrcodestring);
        Assert.Equal("639013", FormStart.qrcode);

        FormStart.qrcode = null;
        using (var f = new FormQRCode("Načti DPS"))
            Modal(f, () => f.Close());
        Assert.Null(FormStart.qrcode);
    }

    [Fact]
    public void BarCode_ModelessScanIsThereWhenFormClosedFires()
    {
        FormStart.barcode = "111111";
        string seen = null;
        var f = new FormBarCode(6);
        f.FormClosed += (s, e) => seen = FormStart.barcode;
        f.Show();
        Find<TextBox>(f, "TbCode").Text = "639013";
        Find<Button>(f, "BtOK").PerformClick();
        Assert.Equal("639013", seen);

        using (var g = new FormBarCode(6))
            Modal(g, () => g.Close());
        Assert.Equal("", FormStart.barcode);                 // no scan: no serial of the last board
    }

    [Fact]
    public void Settings_ChoiceGivesTheRegister4Word()
    {
        using (var f = new FormSettings())
            Modal(f, () =>
            {
                Find<NumericUpDown>(f, "NumAddress").Value = 5;
                Find<ComboBox>(f, "CbBaudrate").SelectedItem = "115200";
                Find<Button>(f, "BtOK").PerformClick();
            });
        Assert.Equal(0x1105, (ushort)((FormStart.setbaudrate << 8) + FormStart.setaddress));
    }
}
