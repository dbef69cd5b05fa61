/*
 * Tests one board per pass of a loop, running a high-voltage AC withstand test on each scanned
 * board until the operator ends the loop. Each pass resets the step tree and asks for a numeric
 * serial. It then checks with the server that the board belongs to FormStart.moduleID, drives the
 * InstekGPT tester, registers the result and shows OK or ERROR. Steps share state through fields:
 * error is set only by ShowError, makes every later step skip and decides the final result, while
 * FindFWs, TestHipot and Evidence overwrite datafromserver and FindFWs extends FWID. After each
 * ShowDialog, the caller reads the operator's choice from FormStart.returnvalue.
 */
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;
using Instek_GPT;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace AutoTester3
{
    public partial class FormF1_HIPOT : Form
    {
        /// <summary>
        /// OpenCommunicationInstekGPT creates this once, from the port and baud rate settings,
        /// before the first board; TestHipot connects it again for every board.
        /// </summary>
        InstekGPT instekGPT;     
        FindSettings findsetting = new FindSettings();
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        SendDataToServer SERVER = new SendDataToServer();
        private delegate void BarCodeEnd();

        private enum UCA_FC
        {
            Connect,
            Close,
            ReadRegister,
            WriteRegister,
            ReadRFCal,
            WriteRFCal,
            ReadADCal,
            WriteADCal,
            ReadValue,
            SetRFRx,
            SetRFNosna,
            SetRFCal,
            SetECHO,
            ReadSN,
            WriteSN,
            SetLCD,
            ClearLCD,
            Reset,
            Read,
            LowEnergy,
            SetRFModulation
        }

        /// <summary>
        /// Test clears this for each board and only ShowError sets it; while it is set, ShowError
        /// shows nothing more, Evidence registers nothing and EndTest reports ERROR.
        /// </summary>
        bool error = false;
        string DPSmainserialnumber;

        string DPSname;
        string DPSID;

        string addressID;

        /// <summary>
        /// FWID is a comma-terminated list of firmware ids that FindFWs appends to, e.g. "12,13,";
        /// Start empties it for each board; Evidence empties it again before its own FindFWs and sends it.
        /// </summary>
        string FWNAME;
        string FWID;

        string InstekGPTResult = "";       

        /// <summary>
        /// Reply buffer shared by FindFWs, TestHipot and Evidence; each server call overwrites it,
        /// so read a value before the next call.
        /// </summary>
        string[] datafromserver;
        string[] rozdelenaradka;

        /// <summary>
        /// Kept for the life of the form: once the success prompt is answered with anything but
        /// printing, Evidence never asks again.
        /// </summary>
        bool printlabel = true;


        public FormF1_HIPOT()
        {
            InitializeComponent();
        }

        private void Start()
        {
            int folder;
            // Integer division rounds the product number down to a thousand, e.g. 12345 gives
            // 12000, which selects the folder holding the wiring picture; Convert.ToInt16 throws
            // above 32767.
            folder = Convert.ToInt16(FormStart.moduleID) / 1000 * 1000;
            string path = "L:\\WORK-Elektro\\ISO\\VYROBKY\\" + folder.ToString() + "\\PN" + FormStart.moduleID + "\\automat\\";
            OpenCommunicationInstekGPT();
            Boolean loop = true;
            while (loop)
            {
                BtInfo.Visible = false;
                FWID = "";
                InstekGPTResult = "";

                // Called before anything is written for the new board, so each board gets its own
                // protocol and log.
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

                // ShowError unchecks every node to skip the remaining steps, so all steps are
                // re-checked and greyed here for the next board.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = true;
                    node.BackColor = Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();
                this.Text = FormStart.moduleNAME;

                findpic.FIND("automat", splitContainer5.Panel2, this.Name);

                // Cleared first, so a dialog closed without a scan leaves null and fails the check
                // below instead of reusing the previous board's number.
                FormStart.qrcode = null;
                using (FormQRCode getmainboardserialnumber = new FormQRCode("Načti desku"))
                {
                    getmainboardserialnumber.ShowDialog();
                }
                DPSmainserialnumber = FormStart.qrcode;

                // Only a non-empty, all-digit code other than "000000" is accepted; a rejected
                // scan skips the test and goes straight to the continue prompt.
                if (string.IsNullOrEmpty(DPSmainserialnumber) || !DPSmainserialnumber.All(char.IsDigit) || DPSmainserialnumber == "000000")
                {
                    Writelog("Chybně načtena základní deska: " + DPSmainserialnumber);
                }
                else
                {
                    // The padding only affects the protocol text, e.g. "1234" is written as
                    // "001234"; everything else uses the value as scanned.
                    Writeprotocol("AUT", "Set mainboard serial code: " + DPSmainserialnumber.PadLeft(6, '0'), "OK");
                    Writelog("Načtena základní deska: " + DPSmainserialnumber);

                    using (FormWhatDoNext showPicture = new FormWhatDoNext("Zapojte dle obrázku a zavřete víko!", "Vloženo", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, path + "\\vefixture.jpg"))
                    {
                        showPicture.ShowDialog();
                    }

                    Test();
                }

                using(var FormA = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, ""))
                {
                    FormA.ShowDialog();
                }

                // 1 tests another board, 2 and 3 close the form with different FormStart.work
                // values, and 4 or any other value leaves the loop with the form still open.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        loop = true;
                        break;
                    case 2:
                        FormStart.work = "mechanical";
                        this.Close();
                        return;
                    case 3:
                        FormStart.work = "";
                        this.Close();
                        return;
                    case 4:                      
                        FormStart.work = "";
                        loop = false;
                        break;
                    default:
                        loop = false;
                        break;
                }
            }
        }

        private void Test()
        {
            // The server counter for the fixture named by FormStart.kazetaNAME is incremented for
            // every attempt, including boards rejected just below.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            

            treeView1.SelectedNode = null;
            error = false;

            // A wrong board goes through ShowError, which unchecks all nodes, so the HIPOT step is
            // skipped and Evidence registers nothing.
            if (!Vhodnadeska(FormStart.moduleID))
            {
                ShowError("Načtena nevhodná deska");
            }

            if (treeView1.Nodes[0].Checked)
            {
                // FindFWs fills DPSname, DPSID and FWID before the measurement starts.
                FindFWs(FormStart.moduleID);
                TestHipot(treeView1.Nodes[0]);
            }
            
            if (treeView1.Nodes[2].Checked)
            {
                instekGPT.Disconnect();
                // The "Power disconnected." line is logged only when Disconnect returns true.
                if (instekGPT.Disconnect())
                {
                    Writelog("Power disconnected.");
                }
            }

            Evidence(FormStart.moduleID);

            // Lets pending window messages run so the tree colours are painted before EndTest's
            // beeps and dialogs.
            Application.DoEvents();
            EndTest();
        }

        private void EndTest()
        {
            // Disconnects again however many steps ran, including boards rejected before
            // TestHipot.
            instekGPT.Disconnect();

            if (instekGPT.Disconnect())
            {
                Writelog("Power disconnected.");
            }

            // Upload failures are swallowed, so the OK or ERROR indication still appears when the
            // server cannot be reached.
            try
            {
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
            }
            catch
            { }

            // OK gets two beeps and a green button; ERROR gets a red button and the full log is
            // passed to email.SEND.
            if (error == false)
            {
                Console.Beep(700, 200);
                Thread.Sleep(200);
                Console.Beep(700, 200);

                BtInfo.BackColor = Color.Green;
                BtInfo.Text = "OK";
                BtInfo.Visible = true;
            }
            else
            {
                BtInfo.BackColor = Color.Red;
                BtInfo.Text = "ERROR";
                BtInfo.Visible = true;
                email.SEND(this.Name, TbLog.Text);
            }
        }

        private void ShowError(string chyba)
        {
            // Only the first error of a board beeps, offers a label and is logged; later calls do
            // nothing because error is already set.
            if (!error)
            {
                Console.Beep(700, 100);
                Thread.Sleep(100);
                Console.Beep(700, 100);
                Thread.Sleep(100);
                Console.Beep(700, 100);
                
                using (FormWhatDoNext FWDN = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, ""))
                {
                    FWDN.ShowDialog();
                }

                switch (FormStart.returnvalue)
                {
                    case 1:
                        // The label has a 60-character line and a 70-character line: a
                        // 20-character message gets 40 trailing spaces on line one and a blank
                        // line two, and text beyond 130 characters is not printed.
                        chyba = chyba.PadRight(130, ' ');
                        string nazev = "ERROR: ";
                        string popis1 = chyba.Substring(0, 60);
                        string popis2 = chyba.Substring(60, 70);
                        string uzivatel = FormStart.uzivatelJmeno;
                        string datum = DateTime.Now.ToString();
                        string DPSIDSN = DPSmainserialnumber;
                        string DPSSN = DPSmainserialnumber;
                        string statuskod = "ERROR";
                        string kodprotokolu = "1";
                        string tiskarna = FormStart.printerNAME;
                        PrintLabelviamng label = new PrintLabelviamng();
                        label.Print(nazev, popis1, popis2, uzivatel, datum, DPSIDSN, DPSSN, statuskod, kodprotokolu, tiskarna);
                        break;
                    case 3:
                        break;
                    case 4:
                        AT.FormShowDefects FormSD = new AT.FormShowDefects();
                        FormSD.ShowDialog();
                        break;
                    default:
                        break;
                }

                // After a label was printed, the log and protocol receive the padded text.
                Writelog(" ERROR: " + chyba);
                Writeprotocol("TEST", " ERROR: " + chyba, "");
                // Unchecking every node is what makes Test skip its remaining steps; Start
                // re-checks them for the next board.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }
        }

        private void FindFWs(string moduleid)
        {

            // The first reply line is discarded; every other non-empty line is split on semicolons
            // and must have at least seven fields.
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "null").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            datafromserver[0] = "";
            int i = 0;
            // There is one row per reply line except the first, so every data line fits; empty
            // lines are skipped and leave their rows null.
            FormStart.FW = new string[datafromserver.Length - 1, 4];
            foreach (string radka in datafromserver)
            {
                if (radka != "")
                {
                    rozdelenaradka = radka.Split(';');
                    FormStart.FW[i, 0] = rozdelenaradka[4];
                    FormStart.FW[i, 1] = rozdelenaradka[3];
                    // Fields 4, 3, 2 and 0 fill the row, with slashes in field 2 turned into
                    // backslashes; DPSname and DPSID end up from the last line.
                    FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\");
                    FormStart.FW[i, 3] = rozdelenaradka[0];

                    DPSname = rozdelenaradka[6];
                    DPSID = rozdelenaradka[5];

                    FWID = FWID + rozdelenaradka[0] + ",";

                    Writelog("FWID: " + FWID);

                    i++;
                }
            }
        }

        private void Form_Load(object sender, EventArgs e)
        {
            // Start runs inside the Load handler, so Load does not return until the operator
            // leaves the board loop.
            Start();
        }

        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
        }

        private void OpenPictures(object sender, EventArgs e)
        {
            // Opens the clicked PictureBox's ImageLocation with the program Windows associates
            // with that file; other senders are ignored.
            PictureBox i = sender as PictureBox;
            if (i != null)
            {
                Process.Start(i.ImageLocation);
            }
        }

        private void Writelog(string message)
        {
            // Line breaks become spaces so each entry stays one timestamped line; DoEvents keeps
            // the form painting while Start's loop holds the Load handler.
            message = message.Replace("\r", " ").Replace("\n", " ");
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string pom, mezery;
            pom = fce + ": " + message;
            // Pads "fce: message" to 60 characters so the status lands in a fixed column of the
            // Courier New box, e.g. "ISOL: Test HIPOT" has 16 characters and gets 44 spaces;
            // longer text gets no padding and shifts the column.
            int pommezery = (60 - pom.Length);
            mezery = pom;
            for (int m = 0; m < pommezery; m++)
            {
                mezery = mezery + " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + mezery + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        private void TbLog_Click(object sender, EventArgs e)
        {
            // Clicking either text box moves the shared splitter: 700 enlarges the log, 100
            // enlarges the protocol.
            splitContainer6.SplitterDistance = 700;
            Refresh();
        }

        private void TbProtokol_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 100;
            Refresh();
        }

        private void OpenCommunicationInstekGPT()
        {
            instekGPT = new InstekGPT(findsetting.FindValueOf("InstekGPTPort"), Convert.ToInt32(findsetting.FindValueOf("InstekGPTBaudrate")));
        }

        private void TestHipot(TreeNode node)
        {
            instekGPT.Connect();

            // The first reply line carries the product's test setting; a line containing "error"
            // ends in ShowError without setting the tester parameters.
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=151", "null").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Test izolace - napětí (kV) (parametr 150): " + datafromserver[0]);

            if (datafromserver[0].Contains("error"))
            {
                ShowError(datafromserver[0]);
            }
            else
            {

                // The server value is the only product-specific argument; the other arguments are
                // the same for every product.
                instekGPT.SetParameters("0.1", "ACW", datafromserver[0], "10", "1", "50");

                // The loop repeats only while the tester reports the interlock open and the
                // operator picks Retry; Cancel fails the board untested, and any other outcome
                // ends it after one pass.
                while (true)
                {
                    if (!instekGPT.StartTest(ref InstekGPTResult))
                    {
                        Writelog(InstekGPTResult);
                        if (InstekGPTResult.Contains("InterLock Key Open"))
                        {
                            if (MessageBox.Show("Tester je otevřený!", "POZOR", MessageBoxButtons.RetryCancel) != DialogResult.Retry)
                            {
                                ShowError(InstekGPTResult);
                                break;
                            }
                        }
                        else
                        {
                            Writeprotocol("ISOL", "Test HIPOT", "ERROR");
                            node.BackColor = Color.Red;
                            ShowError(InstekGPTResult);
                            break;
                        }
                    }
                    else
                    {
                        Writelog(InstekGPTResult);
                        string[] result = InstekGPTResult.Split(',');
                        Double currentresult = Convert.ToDouble(result[3].Replace(" mA", "").Replace("00.", "0,"));
                        // A current below 0.1 fails the board as not connected, even though the
                        // tester itself reported a completed test.
                        if (currentresult < 0.1)
                        {
                            Writelog("Tested PCB not connected!");
                            Writeprotocol("HIPOT", "Test HIPOT", "ERROR");
                            node.BackColor = Color.Red;
                            ShowError("Tested PCB not connected!");
                        }
                        else
                        {
                            Writeprotocol("ISOL", "Test HIPOT", "OK");
                            node.BackColor = Color.LightGreen;
                        }
                        break;
                    }
                }
            }
            // Reached on every path, including the server-error one.
            instekGPT.Disconnect();
        }

        private void Evidence(string idvyrobku)
        {
            if (!error)
            {
                // FindFWs runs again on an emptied FWID, so each firmware id is sent once, with the
                // serial, order item, the "Kazeta" fixture setting and the user id; id_adresace is sent empty.
                FWID = "";
                FindFWs(FormStart.moduleID);
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWID, "null").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog(datafromserver[0]);
                // Any first reply line containing "OK" counts as registered; otherwise the server
                // text goes to a warning box and the protocol, and error stays false.
                if (datafromserver[0].Contains("OK"))
                {
                    TbProtokol.AppendText(DateTime.Now.ToString() + " STA: Deska byla úspěšně otestována a zaevidována.\r\n");
   
                        if (printlabel)
                        {
                            using (FormWhatDoNext FWDN = new FormWhatDoNext("Deska byla úspěšně otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, ""))
                            {
                                FWDN.ShowDialog();
                            }

                        // 1 turns the prompt off for later boards, 3 prints a TESTED label and
                        // keeps the prompt on, and any other choice turns it off.
                        switch (FormStart.returnvalue)
                            {
                                case 1:
                                    printlabel = false;
                                    break;
                                case 3:
                                    string nazev = "Otestovano na: " + FormStart.kazetaNAME;
                                    string popis1 = "PN: " + FormStart.moduleID;
                                    string popis2 = "";
                                    string uzivatel = FormStart.uzivatelJmeno;
                                    string datum = DateTime.Now.ToString();
                                    string DPSIDSN = DPSmainserialnumber;
                                    string DPSSN = "DPSSN: " + DPSmainserialnumber;
                                    string statuskod = "TESTED";
                                    string kodprotokolu = "1";
                                    string tiskarna = FormStart.printerNAME;
                                    PrintLabelviamng label = new PrintLabelviamng();
                                    label.Print(nazev, popis1, popis2, uzivatel, datum, DPSIDSN, DPSSN, statuskod, kodprotokolu, tiskarna);
                                    printlabel = true;
                                    break;
                                default:
                                    printlabel = false;
                                    break;
                            }
                        }
                }
                else
                {
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!\r\n"+ datafromserver[0] + "\r\n");
                }
            }

        }

        private bool Vhodnadeska(string idvyrobku)
        {
            try
            {
                // Each of the three replies loses its first line; idecko[1] is the scanned board's
                // record, and its second field must equal the first field of some component line.
                string[] komponenty = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "null").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                komponenty[0] = "";
                string[] FW = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "null").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                FW[0] = "";
                string[] idecko = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + FormStart.qrcode, "null").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                idecko[0] = "";

                foreach (string radka in komponenty)
                {
                    if (radka != "")
                    {
                        if (radka.Split(';')[0] == idecko[1].Split(';')[1])
                        {
                            Writelog("Loaded proper PCB: SN " + FormStart.qrcode);
                            return true;
                        }
                    }
                }
                
                // No match only shows which PCB to use: component lines whose second field equals
                // field 6 of the first firmware line.
                foreach (string radka in komponenty)
                {
                    if (radka != "")
                    {
                        if (radka.Split(';')[1] == FW[1].Split(';')[6])
                        {
                            MessageBox.Show("Loaded improper PCB. Use PCB: " + FW[1].Split(';')[6]);
                        }
                    }
                }
                return false;
            }
            catch
            {
                // Any exception, such as a reply with too few lines or fields, counts as an
                // unsuitable board.
                return false;
            }
        }
    }
}
