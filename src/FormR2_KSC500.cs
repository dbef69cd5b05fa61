/*
 * Runs a production test of one board at a time and reports the result to a web server. On load,
 * the form connects to a bench power supply over SCPI and asks the operator to scan the board
 * code. It then asks the server whether the board suits the product and releases its firmware, and
 * runs the checked tree-view steps in index order. Writelog and Writeprotocol add timestamped
 * lines to the two text boxes. ShowError sets the shared error flag once and unchecks every step,
 * so later steps are skipped. Modal FormWhatDoNext dialogs pass the operator's choice through
 * FormStart.returnvalue, which the callers read next.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using System.Net.Mail;
using System.Net.Security;
using WinSCP;
using scpioverlan;

using System.Runtime.InteropServices.ComTypes;
using System.IO.Ports;
using System.Security.Cryptography.X509Certificates;

using System.Threading;
using System.Drawing.Text;
using System.Drawing.Drawing2D;


namespace AutoTester3
{
    public partial class FormR2_KSC500 : System.Windows.Forms.Form
    {
        //!Privátní proměnné
        private bool error = false;
        /// <summary>
        /// The scanned board code, set in Start. It is the key for the server calls, the uploads
        /// and the printed labels.
        /// </summary>
        string DPSmainserialnumber;
        /// <summary>
        /// Holds the firmware id of the entry whose position field is "U1", followed by a comma. It
        /// is reset on every pass of Start and sent to the server by Evidence.
        /// </summary>
        string FWID = "";
        /// <summary>
        /// The power on channel 1, in watts, read from the supply during MinPowerTest.
        /// </summary>
        double minpower = 0;
        /// <summary>
        /// Shared by FindFWs and Evidence, and each of them overwrites it with the split lines of
        /// its own server reply.
        /// </summary>
        string[] datafromserver;
        string[] rozdelenaradka;
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        FindSettings findsetting = new FindSettings();
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// One supply connection. StartTestRigol reconnects it on every pass of Start, and the test
        /// steps send their commands through it.
        /// </summary>
        scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
        /// <summary>
        /// Once the operator declines the label dialog in Evidence, this stays false. The dialog is
        /// then skipped, so it cannot be set back to true for the life of the form.
        /// </summary>
        bool printlabel = true;

        //!Konstruktor
        public FormR2_KSC500()
        {
            InitializeComponent();
        }

        //!METODY

        private void Start()
        {
            // Counts bad scans. It is declared before the label, so it keeps its value across
            // every jump back, including the jumps taken after a finished board. Two retries give
            // three scans in all before the form closes.
            int retry = 0;
        Restart:;

            // Resets the per-board state and replaces the protocol and log text before the new
            // board starts.
            BtInfo.Visible = false;
            FWID = "";
            error = false;
            CreateProtokol();
            // Checks every step again, because ShowError and the step methods uncheck nodes during
            // a run.
            foreach (TreeNode item in this.treeView1.Nodes)
            {
                item.Checked = true;
                item.BackColor = Color.LightGray;
            }
           
     
            treeView1.SelectedNode = null;
            treeView1.Refresh();

            this.Text = FormStart.moduleNAME;
            findpic.FIND("automat", splitContainer5.Panel2, this.Name);
            // The supply is reconnected and set up on every pass. If that fails, ShowError
            // unchecks the steps and none of them run for this board.
            StartTestRigol();


            // Cleared before the scan dialog. After the dialog, a null or empty value counts as a
            // failed scan.
            FormStart.qrcode = null;
            FormQRCode formqrcode = new FormQRCode("Načti DPS");
            formqrcode.ShowDialog();
            DPSmainserialnumber = FormStart.qrcode;
            // The padding is only for the protocol line: "123" is written as "000123". The check
            // below and the server calls use the unpadded value.
            Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, '0'));

            if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000")
            {
                if (retry < 2)
                {
                    retry++;
                    goto Restart;
                }
                else
                {
                    Close();
                    return;
                }
            }

            else
            {
                // Rounds the module ID down to whole thousands, so 2345 gives 2000.
                // Convert.ToInt16 throws for text that is not a number or for values above 32767.
                int slozka = (Convert.ToInt16(FormStart.moduleID) / 1000) * 1000;
                string ilustrace = "L:\\WORK-Elektro\\ISO\\VYROBKY\\" + slozka + "\\PN" + FormStart.moduleID + "\\automat\\02_dip_switch_2_on.jpg";
                FormWhatDoNext formwhatdonext = new FormWhatDoNext("Vložte DPS do fixtury.", "", "", "DPS vložena", "Zavřít", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                formwhatdonext.ShowDialog();
                // Choices 1, 2 and 3 all run the same Test, and choice 4 closes without testing.
                switch (FormStart.returnvalue)
                {
                    case 1:
                    case 2:
                    case 3: Test();
                        break;
                    case 4:
                        FormStart.work = "";
                        Close();
                        break;
                }
            }
            // The dialogs inside Test overwrite returnvalue, so here it normally holds the answer
            // to EndTest's dialog. Choice 1 scans the next board, 2 sets work to "mechanical" and
            // closes, and 3 closes. Choice 4 keeps the window open, and it is also the value left
            // when the form was closed in the switch above.
            switch (FormStart.returnvalue)
            {
                case 1:

                    goto Restart;
                case 2:
                    FormStart.work = "mechanical";
                    Close();
                    break;
                case 3:
                    FormStart.work = ""; 
                    Close();
                    break;
                case 4:
                    FormStart.work = "";
                    break;
            }
        }//Start

        private void Test()
        {
            // The fixture's service counter is increased before any check, so boards rejected at
            // once still count.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;

            // An unsuitable board goes to ShowError, which unchecks every step. EndTest still
            // uploads the logs and shows ERROR.
            if (Vhodnadeska(FormStart.moduleID))
            {
                FindFWs();
                UvolnitFW();
            }
            else
            { ShowError("Načtena nevhodná deska"); }
            #region min power
            // Steps are picked by node index, in the order the designer adds the nodes: 0 is
            // power, 1 is output and 2 is communication. Reordering the tree changes which test
            // runs for which node.
            if (treeView1.Nodes[0].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[0];
                MinPowerTest(treeView1.Nodes[0]);
            }
            #endregion

            #region readout CO2 OUT
            if (treeView1.Nodes[1].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[1];               
                ReadOutValue(treeView1.Nodes[1]);
            }
            #endregion

            #region Test communication
            if (treeView1.Nodes[2].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[2];               
                TestCommunication(treeView1.Nodes[2]);
            }
            #endregion

            // Evidence does nothing when an error has been recorded.
            Evidence();

            this.treeView1.Refresh();
            // DoEvents lets the form repaint, because the whole run happens inside Form_Load on
            // the UI thread.
            System.Windows.Forms.Application.DoEvents();

            EndTest();
            this.treeView1.Refresh();
            System.Windows.Forms.Application.DoEvents();

        }

        private void MinPowerTest(TreeNode node)
        {

            node.BackColor = Color.LightGreen;
            System.Threading.Thread.Sleep(1000);
            // Selects channel 1, limits it to 1 A, sets 24 V and switches the output on. The 100
            // ms pauses give the instrument time between commands.
            RIGOLDP832A.writeLine(":INST CH1");
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":CURR 1");
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":VOLT 24");
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":OUTP CH1,ON");
            System.Threading.Thread.Sleep(100);
            Writelog("Power source mode:CH1,24V,1A,ON");

            // Lets the board's draw settle before the power is measured.
            System.Threading.Thread.Sleep(2000);
            RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
            minpower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));
            // Passes only strictly between 0.3 and 0.9 W, so 0.45 passes and 0.9 fails. The output
            // stays on for the following steps.
            if (minpower > 0.3 && minpower < 0.9)
            {
                Writelog("Min power (24V DC):  " + minpower.ToString() + "W Allowed power: 0,5W - 0,9W - |OK|");
                Writeprotocol("PWR", "24VDC", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Min power (24V DC):  " + minpower.ToString() + "W Allowed power: 0,5W - 0,9W - |ERROR|");
                Writeprotocol("PWR", "24VDC", "ERROR");
                ShowError("Min power (24V DC):  " + minpower.ToString() + "W Allowed power: 0,5W - 0,9W - |ERROR|");
                node.BackColor = Color.Red;
            }

        }

        private void ReadOutValue(TreeNode node)
        {
            System.Threading.Thread.Sleep(1000);

            // The operator reads a voltmeter and picks a band. Button 1 passes, and buttons 2 and
            // 3 fail. Any other value leaves the node as it is and records nothing.
            FormWhatDoNext formwhatdonext = new FormWhatDoNext("Hodnota napětí na voltmetru,\r\n odpovídá hodnota napětí na voltmetru 0,6V - 2V ?", "0,6V-2V", "0-0,6V", "2V-10V", "",
    Color.Green, Color.Salmon, Color.Salmon, Color.Salmon, Color.Yellow, "");
            formwhatdonext.ShowDialog();
            switch (FormStart.returnvalue)
            {
                case 1:
                    Writelog("Test OUT value: 0,6V-2V - OK");
                    Writeprotocol("OUT", "Test OUT", "OK");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                    break;
                case 2:
                    Writelog("Test OUT value: 0V-0,6V - ERROR");
                    Writeprotocol("OUT", "Test OUT", "ERROR");
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    ShowError("Test OUT value: 0V-0,6V - ERROR");
                    break;
                case 3:
                    Writelog("Test OUT value: 2V-10V - ERROR");
                    Writeprotocol("OUT", "Test OUT", "ERROR");
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    ShowError("Test OUT value: 2V-10V - ERROR");
                    break;
            }
        }

        private void TestCommunication(TreeNode node)
        {
         // Switches channel 1 off for 6 s and back on to restart the board. After a further
         // second, the operator judges the communication LED.
         Writelog("Restart modulu...");
         RIGOLDP832A.writeLine(":OUTP CH1,OFF");
         System.Threading.Thread.Sleep(6000);   
         RIGOLDP832A.writeLine(":OUTP CH1,ON");
         System.Threading.Thread.Sleep(1000);
        FormWhatDoNext formwhatdonext = new FormWhatDoNext("Kontrola komunikační LED\r\n    -musi byt strida ON/OFF 1s:1s (kontrola nastavene autokalibrace)", "OK", "ERROR", "", "",  Color.Green, Color.Salmon, Color.Salmon, Color.Salmon, Color.Yellow, "");
          formwhatdonext.ShowDialog();
        switch (FormStart.returnvalue)
        {
            case 1:
                Writelog("Test communication - OK");
                Writeprotocol("COM", "Test communication", "OK");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
                break;
            case 2:
                Writelog("Test communication - ERROR");
                Writeprotocol("COM", "Test communication", "ERROR");
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError("Test communication - ERRO - ERROR");
                break;
        }
        // Switches the output off whichever answer was given.
        RIGOLDP832A.writeLine(":OUTP CH1,OFF");
        }

        void StartTestRigol()
        {
            // The address comes from the settings, and the socket port is fixed at 5555.
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            // The reply to *IDN? must contain the expected maker and model text. Limits are set
            // here, but the output is not switched on.
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                Writelog("Power source RigolDP832 connected.");
                RIGOLDP832A.writeLine(":INST CH1");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 1");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 24");
                System.Threading.Thread.Sleep(100);
            }
            else
            {
                Writelog("Power source RigolDP832 not connected!");
                ShowError("Power source RigolDP832 not connected!");
            }
        }

        private void EndTest()
        {
            // Uploads the protocol and log, tagged with the error flag, before the verdict
            // appears. On error, the log text is also emailed.
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);

            if (!error)
            {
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


            // The answer stays in FormStart.returnvalue for the second switch in Start.
            FormWhatDoNext formwhatdonext = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat",
                Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            formwhatdonext.ShowDialog();
        }

        private void ShowError(string chyba)
        {
            // Only the first error of a board shows the dialog, goes into the protocol and
            // unchecks the steps. Later calls do nothing until Start clears the flag.
            if (!error)
            {
                FormWhatDoNext formwhatdonext = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad",
                Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                formwhatdonext.ShowDialog();

                switch (FormStart.returnvalue)
                {
                   case 1:
                        // Padding to 130 keeps both Substring calls in range. The first 60
                        // characters go on one label line and the next 70 on another, so longer
                        // messages are cut at 130. A 20-character message gives one line with 40
                        // trailing spaces and one line of blanks.
                        chyba = chyba.PadRight(130, ' ');
                        string row00 = "ERROR: ";
                        string row11 = chyba.Substring(0, 60);
                        string row22 = chyba.Substring(60, 70);
                        string row33 = FormStart.uzivatelJmeno;
                        string row44 = System.DateTime.Now.ToString();
                        string row55 = DPSmainserialnumber;
                        string row66 = DPSmainserialnumber;
                        string row77 = "ERROR";
                        string mnozstvitisku = "1";
                        string printer = FormStart.printerNAME;
                        PrintLabelviamng print = new PrintLabelviamng();
                        print.Print(row00, row11, row22, row33, row44, row55, row66, row77, mnozstvitisku, printer);

                       break;
                    case 3:
                        break;
                    case 4:
                        AT.FormShowDefects formShowDefects = new AT.FormShowDefects();
                        formShowDefects.ShowDialog();
                        break;
                }
                // The error goes into the protocol whichever button was chosen.
                Writeprotocol("TEST", " ERROR: " + chyba, "");
                // Unchecking every node makes Test skip all remaining steps.
                foreach (TreeNode item in this.treeView1.Nodes)
                { item.Checked = false; }

                error = true;
            }
        }//ShowError


        private void FindFWs()
        {
            // The reply is split into lines, and the first line is blanked as a header. Each
            // remaining line holds semicolon-separated fields.
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + FormStart.moduleID + "&type=fw", "").Split(new String[] { "\r\n", "\n" }, StringSplitOptions.None);
            datafromserver[0] = "";
            int fwnum = 0;
            // One row per line after the first. Blank lines, such as one left by a trailing
            // newline, leave their rows null at the end.
            FormStart.FW = new string[datafromserver.Length - 1, 4];
            foreach (String Serverpoloze in datafromserver)
            {
                if (Serverpoloze != "")
                {
                    rozdelenaradka = Serverpoloze.Split(new Char[] { ';' });
                    // Row columns: 0 is field 4 (position), 1 is field 3, 2 is field 2 with
                    // slashes turned into backslashes, and 3 is field 0 (id). A line with fewer
                    // than five fields throws, and nothing here catches it.
                    FormStart.FW[fwnum, 0] = rozdelenaradka[4];
                    FormStart.FW[fwnum, 1] = rozdelenaradka[3];
                    FormStart.FW[fwnum, 2] = rozdelenaradka[2].Replace("/", "\\");
                    FormStart.FW[fwnum, 3] = rozdelenaradka[0];  // idfw

                    // If several lines have "U1", the last one sets FWID.
                    if (rozdelenaradka[4].Equals("U1"))
                    {
                        FWID = rozdelenaradka[0] + ",";
                        Writelog("Nalezený FW #" + fwnum.ToString() + ": " + rozdelenaradka[2].Replace(" / ", "\\"));
                    }

                    fwnum++;
                }
            }
        }//FindFWs

        private void Evidence()
        {
            if (!error)
            {
                // Registers the firmware on the board with the server. Only the first reply line
                // is read, and "OK" anywhere in it counts as success.
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWID, "").Split(new String[] { "\r\n", "\n" }, StringSplitOptions.None);

                Writelog(datafromserver[0]);

                if (datafromserver[0].Contains("OK"))
                {
                    Writeprotocol("STA", "Deska byla úspěšně naprogramována, otestována a zaevidována.", "OK");
                    #region tisk stitku
                    if (printlabel)
                    {
                        FormWhatDoNext formwhatdonext = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "",
                    Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        formwhatdonext.ShowDialog();

                        // Button 1 is "do not print" and turns the question off for later boards.
                        // Button 3 prints a TESTED label and keeps the question. Any other answer
                        // also turns it off.
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                printlabel = false;
                                break;
                            case 3:
                                string row1 = "Otestovano na: " + FormStart.kazetaNAME;
                                string row2 = "PN: " + FormStart.moduleID;
                                string row3 = "";
                                string row4 = FormStart.uzivatelJmeno;
                                string row5 = System.DateTime.Now.ToString();
                                string row6 = DPSmainserialnumber;
                                string row7 = "DPSSN: " + DPSmainserialnumber;
                                string row8 = "TESTED";
                                string mnozstvitisku = "1";
                                string printer = FormStart.printerNAME;
                                PrintLabelviamng print = new PrintLabelviamng();
                                print.Print(row1, row2, row3, row4, row5, row6, row7, row8, mnozstvitisku, printer);
                                printlabel = true; break;
                            default:
                                printlabel = false;
                                break;
                        }
                    }
                    #endregion

                }
                else
                {
                    // This branch records the server reply but leaves the error flag unchanged.
                    System.Windows.Forms.MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor",
MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    Writeprotocol("AUT", "Chyba při přiřazení FW k DPS!", datafromserver[0]);
                }
            }
        }

        private void UvolnitFW()
        {
            // Uses FormStart.qrcode, which Start has already copied into DPSmainserialnumber. The
            // first reply line must contain "OK".
            string[] datafromserver22 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new String[] { "\r\n", "\n" }, StringSplitOptions.None);

            Writeprotocol("FW", "Uvolnit desku k programování?", datafromserver22[0]);

            if (datafromserver22[0].Contains("OK") && datafromserver22[0] != null)
            { Writeprotocol("TEST FW", "FW uvolněn", "OK"); }
            else
            {
                Writeprotocol("TEST FW", "FW neuvolněn", "ERROR");
                ShowError("FW neuvolněn");
            }
        }

        //!EVENTY

        private void Form_Load(object sender, System.EventArgs e)
        {
            // The whole test loop runs inside Load, with modal dialogs and sleeps. Load returns
            // only when Start leaves its loop.
            Start();
        }

        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
        }//Form_Closed

        private void CreateProtokol()
        {
            // Assigning Text replaces earlier content, so each board starts with an empty protocol
            // and log.
            TbProtokol.Text = "----------------------FUNCTION TEST " + FormStart.kazetaNAME + "----------\r\n";
            TbLog.Text = "----------------------LOG " + FormStart.kazetaNAME + "----------\r\n";
            Writeprotocol("LOG", "Tester name: " + FormStart.uzivatelJmeno, "OK");
            Writeprotocol("LOG", "Test: " + FormStart.kazetaNAME, "OK");
        }

        private void OpenPictures(object sender, EventArgs e)
        {
            // Opens a clicked picture box's image with the shell's default program. Senders that
            // are not picture boxes are ignored.
            PictureBox pb = sender as PictureBox;
            if (pb != null)
            {
                System.Diagnostics.Process.Start(pb.ImageLocation);
            }
        }

        private void Writelog(string message)
        {
            // Line breaks are flattened so that each log entry stays on one line.
            message = message.Replace("\r", " ").Replace("\n", " ");

            TbLog.Refresh();
            TbLog.AppendText(System.DateTime.Now.ToString() + ": " + message + "\r\n");
            System.Windows.Forms.Application.DoEvents();
            TbLog.Refresh();
        }

        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string buffer = fce + ": " + message;
            // Pads "fce: message" to 60 characters so the status column lines up in the monospaced
            // protocol box. "PWR: 24VDC" is 10 characters and gets 50 spaces. Longer text gets no
            // padding, because the loop does not run for a negative count.
            int cislo = 60 - buffer.Length;
            string buffer2 = buffer;
            for (int i = 0; i < cislo; i++)
            { buffer2 = buffer2 + " "; }
            TbProtokol.AppendText(System.DateTime.Now.ToString() + " " + buffer2 + "|" + Status + "|\r\n");
            System.Windows.Forms.Application.DoEvents();
        }

        private void TbLog_Click(object sender, EventArgs e)
        {
            // Clicking the log widens its pane to 700 px, and clicking the protocol narrows the
            // log to 100 px.
            splitContainer6.SplitterDistance = 700;
            this.Refresh();
        }

        private void TbProtokol_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 100;
            this.Refresh();
        }

        private bool Vhodnadeska(string idvyrobku)
        {
            try
            {
                // Three server lists, each with its first line blanked as a header: suitable
                // components, firmware, and information about the scanned board.
                string[] vhodnedesky = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new String[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (vhodnedesky.Length > 0)
                { vhodnedesky[0] = ""; }
                string[] vhodnefw = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new String[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (vhodnefw.Length > 0)
                { vhodnefw[0] = ""; }
                string[] infoodesce = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + FormStart.qrcode, "").Split(new String[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (infoodesce.Length> 0)
                { infoodesce[0] = ""; }

                foreach (string line in vhodnedesky)
                {
                    if (line != "")
                    {
                        // The board suits when the first field of any component line equals the
                        // second field of the board-information line at index 1. If that line is
                        // missing or short, the exception is caught below.
                        if (line.Split(new Char[] { ';' })[0] == infoodesce[1].Split(new Char[] { ';' })[1])
                        { return true; }
                    }
                }
                // When there is no match, the operator is shown the required board for each
                // component whose second field equals the seventh field of the first firmware
                // line.
                foreach (string line in vhodnedesky)
                {
                    if (line != "")
                    {

                        if (line.Split(new Char[] { ';' })[1] == vhodnefw[1].Split(new Char[] { ';' })[6])
                        {
                            MessageBox.Show("Musí být použita deska: " + vhodnefw[1].Split(new Char[] { ';' })[6]);
                        }
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any failure, whether in the server call or in parsing, is logged and raised
                // through ShowError, and the board is treated as unsuitable.
                Writelog("Chyba při načtení informací o desce: " + ex.Message);
                ShowError("Chyba při načtení informací o desce: " + ex.Message);
                return false;
            }
        }//Vhodnadeska
    }
}
