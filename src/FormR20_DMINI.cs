/*
 * Drives one board through a production cycle on the UI thread. Start configures the lab supply,
 * asks for the board's scanned code, runs Test, then lets the operator repeat or close. Test
 * powers channel 1 around two steps: a firmware upload through the JLINK helper and a MAC write
 * through an external command-line tool. EndTest then uploads the protocol, log and console texts,
 * and Evidence registers the firmware against the board on the production server. Tree-view nodes
 * gate the steps and show their outcome by colour, while the shared error flag, set only through
 * ShowError, stops later steps and decides the final result.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;
using scpioverlan;
using System.IO.Ports;
using System.Net.Sockets;
using System.Web;
using System.Text;

namespace AutoTester3
{
    public partial class FormR20_DMINI : Form
    {
        /// <summary>
        /// Used only by EndTest, which sends the form name and the whole log text when a run ends
        /// with the error flag set.
        /// </summary>
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        /// <summary>
        /// Looks up named workstation settings: the supply's IP, the fixture id sent in Evidence,
        /// and the MAC tool path and its settings argument.
        /// </summary>
        FindSettings findsetting = new FindSettings();
        /// <summary>
        /// Every server call goes through SEND with a relative script path and query; callers split
        /// the reply text on CRLF or LF and read fields by position.
        /// </summary>
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Lab supply driven by text commands over LAN; StartTestRigol connects and configures it
        /// on every cycle, and its channel 1 powers the board.
        /// </summary>
        LANSCPI RIGOLDP832A = new LANSCPI();
        private SharkTcpClient client = new SharkTcpClient(508);
        private ushort[] values = new ushort[1];
        private string slozkaFinalRT;
        /// <summary>
        /// Run-wide failure flag: cleared in Start before each Test, set only by ShowError, and
        /// read by EndTest for the OK/ERROR result and by Evidence, which skips registration when
        /// it is true.
        /// </summary>
        private bool error = false;
        /// <summary>
        /// Board code from the QR dialog; used as the serial in every server request and as the key
        /// for the uploaded texts.
        /// </summary>
        private string DPSplcserialnumber;
        private string DPSname;
        /// <summary>
        /// Filled by FindFWs from the last firmware row; DPSID goes into the availability check in
        /// NahratTestRT and FWID into the Evidence request.
        /// </summary>
        private string DPSID;
        private string FWID;
        /// <summary>
        /// Sent as the addressing id by Evidence; nothing in this class assigns it another value.
        /// </summary>
        private string ADDRESSid = "0";
        /// <summary>
        /// Shared reply buffer: FindFWs, Test, Evidence, NahratTestRT and SetMAC each overwrite it,
        /// so its contents are valid only right after the call that filled it.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;
        /// <summary>
        /// First line of the product parameter reply fetched in Test; SetMAC writes two addresses
        /// unless it is exactly "1".
        /// </summary>
        private string pocetmac;
        /// <summary>
        /// Stays true until the operator declines a label in Evidence; the form keeps it across
        /// repeated cycles, so one refusal suppresses the print prompt for every later board until
        /// a new form is opened.
        /// </summary>
        private bool printlabel = true;
        /// <summary>
        /// mac1 holds the board's first address as hex text from the server; mac2 is mac1 plus one,
        /// formatted in SetMAC.
        /// </summary>
        private string mac1 = "";
        private string mac2 = "";
        /// <summary>
        /// ip2 is pinged when pocetmac is "1" or "2" and is always the address handed to the MAC
        /// tool; ip1 is pinged for any other count.
        /// </summary>
        private string ip2 = new FindSettings().FindValueOf("BoardIP");
        private string ip1 = new FindSettings().FindValueOf("BoardIP2");
        public static String mac = "";
        public static SerialPort MasterPort = new SerialPort();
        public static int results = 1;

        public FormR20_DMINI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Start runs the whole modal cycle, including its dialogs and blocking sleeps, from inside
        /// the Load handler.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }

        private delegate void BarCodeEnd();

        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {

            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }

        private void FormMCIOII_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        private void BarCodeReadEnd()
        {
            if (FormStart.barcode != "" & FormStart.barcode != null)
            {
                if (FormStart.barcode.Length == 6)
                {

                    TbLog.AppendText(DateTime.Now.ToString() + ": Serial number: " + FormStart.barcode.ToString() + " \r\n");
                    string protokol = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tIMXRT  \r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(protokol);
                    try
                    {
                        String aFile;
                        aFile = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StringBuilder stringBuilder = new StringBuilder();
                        using (StreamReader streamReader = new StreamReader(aFile))
                        {
                            stringBuilder.AppendLine(TbProtokol.Text);
                            stringBuilder.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            stringBuilder.Append(streamReader.ReadToEnd());
                            streamReader.Close();
                        }

                        using (StreamWriter streamWriter = new StreamWriter(aFile))
                        {
                            streamWriter.Write(stringBuilder.ToString());
                        }
                    }
                    catch
                    {
                        String aFile;
                        aFile = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StreamWriter streamWriter = new StreamWriter(aFile);
                        streamWriter.WriteLine(TbProtokol.Text);
                        streamWriter.Close();
                    }
                }
                else
                {
                    String zprava = "Rescan barcode! ";
                    String caption = "Rescan barcode!";
                    MessageBoxButtons button = MessageBoxButtons.OK;
                    DialogResult result;
                    result = MessageBox.Show(zprava, caption, button);
                    FormBarCode formBarCode = new FormBarCode(6);
                    formBarCode.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);
                    formBarCode.Show();
                }
            }
        }


        /// <summary>
        /// Runs one board per pass and jumps back to the label while the operator chooses to
        /// program another. Each pass hides the result button, clears the console, reconfigures the
        /// supply and reads a fresh board code.
        /// </summary>
        private void Start()
        {
        start:
            BtInfo.Visible = false;
            tBkonzole.Text = "";
            mac = "";
            this.Text = FormStart.moduleNAME;
            findpic.FIND("automat", splitContainer5.Panel2, this.Name);
            // Reconnects on every pass; when identification succeeds, both channels are left off
            // until a step switches channel 1 on. Without the supply the form closes.
            if (!StartTestRigol()) { this.Close(); return; }
            // Cleared first so a code from the previous board is not read again unless the dialog
            // stores a new one.
            FormStart.qrcode = null;
            FormQRCode formpcb = new FormQRCode("Vlož DPS a načti QR");
            formpcb.ShowDialog();
            DPSplcserialnumber = FormStart.qrcode;
            error = false;
            // Rejects null, empty, the literal "000000" and anything under five characters. The
            // null test comes before Length, so a null code never throws. For example, "1234" is
            // rejected and "12345" accepted.
            if (DPSplcserialnumber == "" || DPSplcserialnumber == null || DPSplcserialnumber == "000000" || DPSplcserialnumber.Length < 5)
            {
                ShowError("Načtena DPS s číslem " + DPSplcserialnumber);
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Načtena DPS s číslem " + DPSplcserialnumber + "\r\n");
            treeView1.SelectedNode = null;
            // The flag is cleared before the scan check, so each board starts with no recorded
            // failure and ShowError can prompt again for it.
            if (!error) { Test(); }
            FormWhatDoNext formtestend = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            formtestend.ShowDialog();
            // Dialog button 1 repeats the cycle from the label. Buttons 2 and 3 close the form
            // with FormStart.work set to "mechanical" or empty. Button 4 sets work to empty and
            // leaves the form open on the finished result.
            if (FormStart.returnvalue == 1) { goto start; }
            else if (FormStart.returnvalue == 2)
            {
                FormStart.work = "mechanical";
                this.Close();
            }
            else if (FormStart.returnvalue == 3)
            {
                FormStart.work = "";
                this.Close();
            }
            else if (FormStart.returnvalue == 4) { FormStart.work = ""; }
        }

        /// <summary>
        /// Runs the steps in fixed order: firmware upload (node 0), MAC write (node 1), power off,
        /// EndTest, then Evidence (node 2). A node's Checked state decides whether its step runs,
        /// so a ShowError in the upload, which unchecks all nodes, skips the MAC step. Evidence is
        /// gated by the error flag instead.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
            // Re-checks and greys every node so each board starts with all steps enabled, whatever
            // the previous board left.
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = true;
                node.BackColor = Color.LightGray;
            }
            treeView1.SelectedNode = null;
            treeView1.Refresh();

            // Always true after the loop above; the test keeps the same gate shape as node 1.
            if (treeView1.Nodes[0].Checked == true)
            {
                if (!NahratTestRT(treeView1.Nodes[0]))
                {
                    ShowError("Nepodařilo se nahrát RT");
                }
                Application.DoEvents();
            }

            if (treeView1.Nodes[1].Checked == true)
            {
                // After an upload NahratTestRT has switched channel 1 off; this pause comes before
                // channel 1 is switched on again for the MAC step.
                Thread.Sleep(2000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Writelog("Zdroj připojení");
                // Asks the server for product parameter 77 of the current module; only the first
                // line is used, as the MAC count.
                datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=77", "").Split(
                    new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                pocetmac = datafromserver[0];
                Writelog("Počet MAC " + datafromserver[0]);

                // Both counts "1" and "2" select ip2; any other reply, such as "0" or an empty
                // line, keeps ip1. The MAC tool later gets ip2 either way.
                string ip = ip1;
                if (pocetmac == "2")
                {
                    Writelog("Nastavuji Ping na " + ip2);
                    ip = ip2;
                }
                else if (pocetmac == "1")
                {
                    Writelog("Nastavuji Ping na " + ip2);
                    ip = ip2;
                }
                // A failed ping goes to ShowError and the MAC step is skipped; on success the
                // board gets five more seconds before the tool connects.
                if (!PingModule(ip))
                {
                    ShowError("Ping on " + ip + " ERROR");
                }
                else
                {
                    Thread.Sleep(5000);
                    SetMAC(treeView1.Nodes[1]);
                }

                // Unchecked whatever the outcome; SetMAC colours the node itself, while a ping
                // failure leaves it grey.
                treeView1.Nodes[1].Checked = false;
                Application.DoEvents();
            }

            // Power is removed before the results are sent, also after an error, so the board is
            // unpowered when EndTest asks for its removal.
            Writelog("Odpojení napájení.");
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            Writelog("Konec testu.");
            // EndTest uploads the texts and shows OK or ERROR before Evidence runs, so the shown
            // result reflects only the error flag at that point.
            EndTest();
            Application.DoEvents();
            Evidence(FormStart.moduleID, treeView1.Nodes[2]);
            Application.DoEvents();
        }

        /// <summary>
        /// Uploads protocol, log and console under the board code, each tagged with the error flag,
        /// then shows the large OK/ERROR button. Any exception is reported in a message box and the
        /// cycle continues.
        /// </summary>
        private void EndTest()
        {
            try
            {
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "log", TbLog.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "console", tBkonzole.Text, error);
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
                    // Error runs also e-mail the form name and the full log text.
                    email.SEND(this.Name, TbLog.Text);
                }
                TbLog.AppendText(DateTime.Now.ToString() + ": Remove board... \r\n");

            }
            catch (InvalidCastException)
            {
                MessageBox.Show("Resource selected must be a message-based session");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }


        }

        /// <summary>
        /// Records the first failure of a run: offers an error label, appends the message to
        /// protocol and log, unchecks every node and sets the error flag. Later calls in the same
        /// run do nothing because of the guard, so only the first message is shown, printed and
        /// logged.
        /// </summary>
        private void ShowError(String chyba)
        {
            if (!error)
            {
                // Button 1 means print here, while the success prompt in Evidence maps printing to
                // button 3; only returnvalue 1 prints.
                FormWhatDoNext formerror = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                formerror.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // Padding to 130 characters lets both 25-character slices succeed for
                        // short messages. For "Set MAC ERROR." (14 characters), id2 is the message
                        // plus 11 spaces and id3 is 25 spaces; characters past index 50 never
                        // reach the label.
                        chyba = chyba.PadRight(130, ' ');
                        String id1 = "ERROR: ";
                        String id2 = chyba.Substring(0, 25);
                        String id3 = chyba.Substring(25, 25);
                        String id4 = FormStart.uzivatelJmeno;
                        String id5 = System.DateTime.Now.ToString();
                        String id6 = DPSplcserialnumber;
                        String id7 = "DPSSN: " + DPSplcserialnumber;
                        String id8 = "ERROR";
                        String id9 = "1";
                        String id10 = FormStart.printerNAME;
                        PrintLabelviamng print1 = new PrintLabelviamng();
                        print1.Print(id1, id2, id3, id4, id5, id6, id7, id8, id9, id10);
                        break;
                    case 3:
                        break;
                }
                // When a label was printed, the padded message is what gets logged.
                Writeprotocol("ERROR", chyba, "ERROR");
                Writelog("ERROR " + chyba);
                // Unchecking all nodes is what makes Test skip the remaining gated steps.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }
        }


        //navrací true pokud byly nalezeny FW a false pokud FW nemá dps připárované
        private bool FindFWs(String moduleid)
        {
            // Fetches the firmware rows paired with the module. The first line is treated as a
            // header and blanked, empty lines are skipped, and every other line must have at least
            // seven ';' fields. FormStart.FW gets one row per line after the first, holding fields
            // 4, 3, 2 (slashes turned to backslashes) and 0. Example: the reply
            // "H\nA;B;C/D/;E;F;G;N\n" splits into three lines, so FW gets two rows; row 0 is
            // filled and row 1 stays null.
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // A reply of one line, header only or empty, means no firmware is paired: ShowError is
            // raised and false returned.
            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";
                int x = 0;
                FormStart.FW = new string[datafromserver.Length - 1, 4];
                foreach (string radka in datafromserver)
                {
                    if (radka != "")
                    {
                        rozdelenaradka = radka.Split(new Char[] { ';' });
                        FormStart.FW[x, 0] = rozdelenaradka[4];
                        FormStart.FW[x, 1] = rozdelenaradka[3];
                        FormStart.FW[x, 2] = rozdelenaradka[2].Replace("/", "\\");
                        FormStart.FW[x, 3] = rozdelenaradka[0];
                        // DPSname, DPSID and FWID are overwritten per row, so the last row's
                        // values are the ones used later.
                        DPSname = rozdelenaradka[6];
                        DPSID = rozdelenaradka[5];
                        FWID = rozdelenaradka[0];
                        // Each row's folder needs a RT_BOOTLDR subfolder with at least one .bin
                        // file. GetFiles throws if the folder is missing and the index throws if
                        // it is empty; neither is caught here. The first file found is only
                        // logged.
                        String slozka = rozdelenaradka[2].Replace("/", "\\") + "RT_BOOTLDR\\";
                        String[] souborRT = System.IO.Directory.GetFiles(slozka, "*.bin");
                        slozkaFinalRT = souborRT[0];
                        Writelog("Nalezený FW #" + x.ToString() + ": " + slozkaFinalRT);
                        x++;
                    }
                }
                return true;
            }
            else
            {
                ShowError("Nebyl nalezen žádný FW!\r\nZkontrolujte napárování FW k výrobku: " + moduleid);
                return false;
            }
        }

        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox pb = sender as PictureBox;
            if (pb != null)
                Process.Start(pb.ImageLocation);
        }

        /// <summary>
        /// Polls the PLC's statistics every 500 ms and returns once its evaluator reports the
        /// wanted state. There is no timeout, so a state that never comes blocks the calling thread
        /// indefinitely.
        /// </summary>
        public void WaitForState(SharkTcpClient client, Byte plcAddr, EvaluatorState stateToWaitFor)
        {
            PlcStatistics plcStats;

            do
            {
                client.GetPlcStatistics(plcAddr, out plcStats);
                string actState = Convert.ToString(plcStats.EvalState);

                System.Threading.Thread.Sleep(500);
            } while (plcStats.EvalState != stateToWaitFor);
        }

        /// <summary>
        /// Same polling as the overload above, ending when either of the two states is reported.
        /// </summary>
        public void WaitForState(SharkTcpClient client, Byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)
        {
            PlcStatistics plcStats;

            do
            {
                client.GetPlcStatistics(plcAddr, out plcStats);
                String actState = Convert.ToString(plcStats.EvalState);
                Thread.Sleep(500);
            } while (plcStats.EvalState != stateToWaitFor && plcStats.EvalState != stateToWaitFor2);
        }
        /// <summary>
        /// Timestamps the message into the log box and pumps the message queue, which keeps the
        /// window repainting during the long blocking steps that run on the UI thread.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        private void writeconsole(string message)
        {
            tBkonzole.Refresh();
            tBkonzole.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            tBkonzole.Refresh();
        }

        /// <summary>
        /// Appends one timestamped protocol line: "fce: message" padded with spaces to 70
        /// characters, then the status between bars, so statuses line up in the fixed-width
        /// protocol box.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string spojenerady = fce + ": " + message;
            // Example: fce "FW" and a 20-character message give 24 characters and 46 spaces. A
            // text of 70 or more characters gets no padding and is not cut, so its status column
            // shifts.
            int cislo = 70 - spojenerady.Length;
            string textradku = spojenerady;
            for (int i = 0; i < cislo; i++)
            {
                textradku += " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + textradku + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Registers the loaded firmware against the board only when the run has no error. The
        /// request carries the order item, addressing id, fixture setting, operator and the FWID
        /// kept by FindFWs.
        /// </summary>
        private void Evidence(string idvyrobku, TreeNode node)
        {
            if (!error)
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSplcserialnumber
                    + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID
                    + "&id_adresace=" + ADDRESSid
                    + "&id_fixtury=" + findsetting.FindValueOf("Kazeta")
                    + "&id_zamestnance=" + FormStart.UzivatelID
                    + "&id_firmwaru=" + FWID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                // Success needs the first line to be exactly "OK;" followed by the board code. Any
                // other reply is shown to the operator, written to the protocol and turns the node
                // red, without setting the error flag.
                if (datafromserver[0] == "OK;" + DPSplcserialnumber)
                {
                    Writeprotocol("STA", "Deska byla úspěšně naprogramována, otestována a zaevidována.", "OK");
                    if (printlabel)
                    {
                        FormWhatDoNext formprint = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        formprint.ShowDialog();
                        // Button 1 declines and turns the prompt off for later boards, button 3
                        // prints and keeps it on, and any other result also turns it off.
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                printlabel = false;
                                break;
                            case 3:
                                String id1 = "Otestovano na: " + FormStart.kazetaNAME;
                                String id2 = "PN: " + FormStart.moduleID + " ADR: ";
                                String id3 = "";
                                String id4 = FormStart.uzivatelJmeno;
                                String id5 = System.DateTime.Now.ToString();
                                String id6 = DPSplcserialnumber;
                                String id7 = "DPSSN: " + DPSplcserialnumber;
                                String id8 = "TESTED";
                                String id9 = "1";
                                String id10 = FormStart.printerNAME;
                                PrintLabelviamng print1 = new PrintLabelviamng();
                                print1.Print(id1, id2, id3, id4, id5, id6, id7, id8, id9, id10);
                                printlabel = true;
                                break;
                            default:
                                printlabel = false;
                                break;
                        }
                    }
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    Writeprotocol("FW", " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "ERROR");
                    node.Checked = false;
                    node.BackColor = Color.Red;
                }
            }
        }

        /// <summary>
        /// Powers channel 1, loads the firmware table, asks the server whether the board may be
        /// programmed, then uploads the boot loader at a fixed start address and switches power
        /// off. Returns true only when the upload tool exits with code 0.
        /// </summary>
        private bool NahratTestRT(TreeNode node)
        {
            // Channel 1 goes on before anything else; the early returns below leave it on until
            // Test switches it off at the end of the run.
            RIGOLDP832A.writeLine(":OUTP CH1,ON");
            if (FindFWs(FormStart.moduleID))
            {
                // The availability check uses the board code, operator and the DPSID from FindFWs.
                // Only the first reply line is examined, and it is always written to the protocol.
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode
                    + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None); ;
                Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
                // Codes are matched as substrings in the order 1, 2, 3, 4, 5, 6 and then any
                // "error;", so the first match wins. Codes 1, 4, 5 and 6 only show a message and
                // return false without ShowError here; Test raises it on the false result.
                if (datafromserver[0].Contains("error;1"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                    return false;

                }
                else
                {
                    // Codes 2 and 3 let the operator release the board for new firmware. Declining
                    // returns false; accepting sends the release request and continues only if its
                    // first line contains "OK".
                    if (datafromserver[0].Contains("error;2"))
                    {
                        DialogResult dr = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                        if (dr == DialogResult.Yes)
                        {
                            string[] datapom = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                            Writeprotocol("MAN", "Uvolnit desku k programování ? " + datapom[0], "X");
                            if (!datapom[0].Contains("OK"))
                            {
                                MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datapom[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                                return false;
                            }

                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (datafromserver[0].Contains("error;3"))
                        {
                            DialogResult dr = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                            if (dr == DialogResult.Yes)
                            {
                                string[] datapom = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writeprotocol("MAN", "Uvolnit desku k programování ? " + datapom[0], "X");
                                if (!datapom[0].Contains("OK"))
                                {
                                    MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datapom[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                                    return false;
                                }

                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (datafromserver[0].Contains("error;4"))
                            {
                                MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                                return false;
                            }
                            else
                            {
                                if (datafromserver[0].Contains("error;5"))
                                {
                                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                                    return false;
                                }
                                else
                                {
                                    if (datafromserver[0].Contains("error;6"))
                                    {
                                        MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                                        return false;
                                    }
                                    else
                                    {
                                        // Any other error code goes through ShowError, which stops
                                        // the rest of the run.
                                        if (datafromserver[0].Contains("error;"))
                                        {
                                            ShowError(datafromserver[0].Replace("error;", ""));
                                            return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                string FoCo = "1";

                // The upload label and start address are passed straight to UploadJLINK; power is
                // removed right after, whatever the result.
                bool uploadRedundant = UploadJLINK("U1", "0x60000000");
                Writelog("Odpojení napájení.");
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                Thread.Sleep(1000);
                // The node turns green or red here; a failed upload also raises ShowError.
                if (uploadRedundant)
                {
                    Writelog("Proběhlo nahrání testovacího RT");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                    return true;
                }
                else
                {
                    Writelog("error: Nepodařilo se nahrát RT.\n\r error code:" + FoCo + " -> Opakovat");
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    ShowError("Nepodařilo se nahrát RT.");
                    return false;
                }
            }
            else
            {
                // FindFWs has already called ShowError when no firmware was found, so the error
                // guard makes this second call silent.
                ShowError("Nepodařilo se nahrát RT");
                return false;
            }
        }

        /// <summary>
        /// Finds the firmware through the JLINK helper and takes the first .jflash project in that
        /// firmware's folder. It copies both files into a fixed temp folder, overwriting older
        /// copies, and runs the upload from those copies. Returns false when no project is found or
        /// the helper's exit code is non-zero.
        /// </summary>
        public bool UploadJLINK(string oznaceniprocesoru, string startaddress)
        {
            JLINK jlink = new JLINK();
            jlink.FoundFW(oznaceniprocesoru, "\\RT_BOOTLDR\\");
            // Uses lastfirmware as FoundFW leaves it; the project file must sit in the same folder
            // as that firmware file.
            string firmWareFolder = Path.GetDirectoryName(jlink.lastfirmware);
            string[] jlinkprojectfile = System.IO.Directory.GetFiles(firmWareFolder, "*.jflash");
            string JLinkfileFinal = "";
            if (jlinkprojectfile.Length == 0)
            {
                Writelog("Nebyl nalezen projekt ve složce " + firmWareFolder);
                return false;
            }
            JLinkfileFinal = Path.GetFileName(jlinkprojectfile[0]);
            Writelog("Byl nalezen projekt." + JLinkfileFinal);
            File.Copy(jlink.lastfirmware, "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(jlink.lastfirmware), true);
            File.Copy(jlinkprojectfile[0], "C:\\Pracovni\\AT\\Tempfiles\\" + JLinkfileFinal, true);
            jlink.UploadCMD("C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(JLinkfileFinal), "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(jlink.lastfirmware), startaddress);
            if (jlink.exitcode == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Tries up to 30 pings, logging each and sleeping one second after every attempt,
        /// successful ones included; returns true on the first success. When nothing answers, the
        /// call blocks for at least 30 seconds plus the ping timeouts.
        /// </summary>
        private bool PingModule(string ipaddress)
        {
            System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping();
            System.Net.NetworkInformation.PingReply pingReply;
            int cyklu = 30;
            for (int i = 0; i < cyklu; i++)
            {
                pingReply = pingSender.Send(ipaddress);
                Writelog("ping " + i + "x");
                Thread.Sleep(1000);
                if (pingReply.Status == System.Net.NetworkInformation.IPStatus.Success)
                {
                    Writelog("ping Success");
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Gets the board's first MAC from the server, reusing a stored one or requesting a new
        /// one, and derives the second as the first plus one when needed. The addresses are written
        /// with the external tool at ip2. One failed write is retried from the top; a second
        /// failure raises ShowError and turns the node red.
        /// </summary>
        private bool SetMAC(TreeNode node)
        {
            int cyklu = 0;
            while (true)
            {
                // Refetched on every pass, so a retry sees any MAC the server stored during the
                // first pass. A second reply line is required; a single-line reply throws on the
                // index.
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSplcserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                rozdelenaradka = datafromserver[1].Split(new Char[] { ';' });
                // An error reply shows the second line through ShowError and returns false without
                // colouring the node.
                if (datafromserver[0].Contains("error"))
                {
                    ShowError(datafromserver[1]);
                    return false;
                }
                else
                {
                    // A record counts as having MACs only with exactly eight fields and a
                    // non-empty last field; the first entry of its '~'-separated list is used.
                    // Otherwise the whole new-MAC reply becomes mac1.
                    if (rozdelenaradka.Length == 8)
                    {
                        if (rozdelenaradka[7] != "")
                        {
                            string[] mactemp = rozdelenaradka[7].Split(new Char[] { '~' });
                            mac1 = mactemp[0];
                            Writelog("DPS: " + DPSplcserialnumber + " Již obsahuje MAC adresu v managementu: " + mac1);
                        }
                        else
                        {
                            mac1 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_vyrobku=" + FormStart.moduleID, "");
                            Writelog(" Pro DPS: " + DPSplcserialnumber + " byla vygenerována nová mac adresa v managementu: " + mac1);
                        }

                    }
                    else
                    {
                        mac1 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_vyrobku=" + FormStart.moduleID, "");
                        Writelog(" Pro DPS: " + DPSplcserialnumber + " byla vygenerována nová mac adresa v managementu: " + mac1);
                    }

                    // mac1 must be plain hex digits; a reply with any other characters makes Parse
                    // throw, and nothing here catches it.
                    long mac1dec = long.Parse(mac1, System.Globalization.NumberStyles.HexNumber);
                    Writelog("DPS: " + DPSplcserialnumber + " Obsahuje MAC adresu 1: " + mac1);
                    String output = "";
                    // Any count other than exactly "1", including "2", "0" or empty, writes two
                    // addresses.
                    if (pocetmac != "1")
                    {
                        // Example: mac1 "0A000000FFFF" gives mac2 "0A0000010000". X12 pads to 12
                        // uppercase digits, and both addresses are lower-cased for the tool.
                        long mac2dec = mac1dec + 1;
                        mac2 = mac2dec.ToString("X12");
                        Writelog("DPS: " + DPSplcserialnumber + " Obsahuje MAC adresu 2: " + mac2);
                        string CloudBowTool = findsetting.FindValueOf("CloudBowTool");
                        string CloudBowToolSettings = findsetting.FindValueOf("CloudBowTool settings");
                        // The tool path and its settings value come from the workstation settings,
                        // and the tool runs in its fixed script folder; two MACs are joined with
                        // ';'.
                        output = CMDwrite(CloudBowTool + " -s " + CloudBowToolSettings + " -i " + ip2 + " -m " + mac1.ToLower() + ";" + mac2.ToLower(), "C:/Pracovni/AT/Scriptfiles/CloudBowTool/");

                    }
                    else
                    {
                        string CloudBowTool = findsetting.FindValueOf("CloudBowTool");
                        string CloudBowToolSettings = findsetting.FindValueOf("CloudBowTool settings");
                        output = CMDwrite(CloudBowTool + " -s " + CloudBowToolSettings + " -i " + ip2 + " -m " + mac1.ToLower(), "C:/Pracovni/AT/Scriptfiles/CloudBowTool/");
                    }


                    // Success is judged only by this exact phrase appearing in the captured
                    // output.
                    if (output.Contains("Setting mac addresses ended."))
                    {
                        node.BackColor = Color.LightGreen;
                        node.Checked = false;
                        return true;
                    }
                    else
                    {
                        // cyklu counts failed writes: the first sets it to 1 and loops again, the
                        // second ends with ShowError.
                        if (cyklu == 0)
                        {
                            cyklu++;
                            Writelog("Opakuji.");
                        }
                        else
                        {
                            ShowError("Set MAC ERROR.");
                            node.BackColor = Color.Red;
                            node.Checked = false;
                            return false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs one command line through cmd.exe in the given folder, logs everything cmd wrote to
        /// standard output and returns it. Writing the line and then closing stdin makes cmd exit
        /// after that command.
        /// </summary>
        private string CMDwrite(String arguments, string workingdirectory)
        {
            Process cmd = new Process();
            cmd.StartInfo.FileName = "CMD.exe";
            cmd.StartInfo.UseShellExecute = false;
            cmd.StartInfo.RedirectStandardOutput = true;
            cmd.StartInfo.RedirectStandardInput = true;
            cmd.StartInfo.ErrorDialog = false;
            cmd.StartInfo.CreateNoWindow = true;
            cmd.StartInfo.RedirectStandardError = true;
            cmd.StartInfo.WorkingDirectory = workingdirectory;
            string output = "";

            cmd.Start();
            cmd.StandardInput.WriteLine(arguments);
            cmd.StandardInput.Flush();
            cmd.StandardInput.Close();
            cmd.BeginErrorReadLine();
            int cas = 20000;
            // WaitForExit gives up after 20 seconds without stopping the process, but ReadToEnd
            // still waits for the output stream to close. The text also holds cmd's own banner and
            // prompt lines, so callers search it with Contains.
            cmd.WaitForExit(cas);
            output = cmd.StandardOutput.ReadToEnd();
            cmd.Dispose();
            Writelog(output);
            return output;
        }

        private void ShowShortcut()
        {
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            FormWhatDoNext file = new FormWhatDoNext("Proveďte zkrat jehlou na DPS a vyčkejte na rozsvícení LED.\r\n Po rozsvícení LED odstraňte jehlu  - nesmí žádná led blikat!", "", "", "Provedu zkrat do 10 s.", "Zavřít", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "L:\\WORK-Elektro\\ISO\\VYROBKY\\8000\\PN8249\\automat\\zkrat.jpg");
            file.ShowDialog();
            Thread.Sleep(10000);
            RIGOLDP832A.writeLine(":OUTP CH1,ON");
            Thread.Sleep(5000);
        }

        private void UploadLockingprogram(string serialport)
        {
            string output;

            output = CMDwrite("sdphost -t 8000 -p " + serialport + ",115200 -j -- write-file 539001344 ./ivt_flashloader.bin");
            if (!output.Contains("write-file"))
            {
                ShowError("CMD error");
            }
            else if (!output.Contains("HAB disabled"))
            {
                ShowError("CMD error");
            }
            else
            {
                output = CMDwrite("sdphost -t 50000 -p " + serialport + ",115200 -j -- jump-address 539001344");
                if (!output.Contains("jump-address"))
                {
                    ShowError("CMD error");
                }
                if (!output.Contains("HAB disabled"))
                {
                    ShowError("CMD error");
                }
                else
                {
                    //ověření zamčení
                    output = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 0");
                    if (!output.Contains("0 (0x0) Success."))
                    {
                        ShowError("CMD error");
                    }
                    else
                    {
                        output = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 1");
                        if (!output.Contains("0 (0x0) Success."))
                        {
                            ShowError("CMD error");
                        }
                        else
                        {
                            output = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 2");
                            if (!output.Contains("0 (0x0) Success."))
                            {
                                ShowError("CMD error");
                            }
                        }
                    }
                }
            }
        }

        private void LockJTAG(string serialport, TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=prirad_heslo&pn_finalniho_vyrobku=" + FormStart.moduleID
                + "&vyrobni_cislo_dps=" + DPSplcserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            String pwd = "";
            string hex = "";
            string lower = "";
            string upper = "";
            var array = datafromserver[0].Split(new String[] { ";" }, StringSplitOptions.None);
            pwd = array[1];
            Writelog("Hash from management: " + array[1]);
            if (array[0].ToUpper().Contains("OK"))
            {
                byte[] ba = Encoding.ASCII.GetBytes(pwd);
                foreach (byte bajt in ba)
                {
                    Writelog(bajt.ToString());
                    hex += bajt.ToString("x");
                }
                Writelog(hex);
            }
            else
            {
                ShowError("Prideleni hash z managementu - ERROR");
                goto konec;
            }

            lower = hex.Substring(6, 8);
            upper = "00" + hex.Substring(0, 6);

            Writelog("Lower HASH : " + lower);
            Writelog("Upper HASH : " + upper);

            string output;
            string overeni;
            output = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-program-once 6 04400000");
            if (!output.Contains("0 (0x0) Success."))
            {
                ShowError("CMD error");
            }
            else
            {
                Writeprotocol("LOCK", "Proběhlo uzamčení JTAG", "OK");

                output = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-program-once 32 " + lower);
                if (!output.Contains("0 (0x0) Success."))
                {
                    ShowError("CMD error");
                }
                else
                {
                    output = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-program-once 33 " + upper);
                    if (!output.Contains("0 (0x0) Success."))
                    {
                        ShowError("CMD error");
                    }
                    else
                    {
                        //ověření zamčeni
                        output = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 6");
                        if (!output.Contains("0 (0x0) Success."))
                        {
                            ShowError("CMD error");
                        }
                        else
                        {
                            overeni = Convert.ToString(Convert.ToInt32(lower, 16), 10);
                            Writelog("overeni " + overeni);

                            output = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 32");
                            if (!output.Contains(overeni))
                            {
                                ShowError("CMD error overeni");
                            }
                            else if (!output.Contains("0 (0x0) Success."))
                            {
                                ShowError("CMD error");
                            }
                            else
                            {
                                overeni = Convert.ToString(Convert.ToInt32(upper, 16), 10);
                                Writelog("overeni " + overeni);
                                output = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 33");
                                if (!output.Contains(overeni))
                                {
                                    ShowError("CMD error overeni");
                                }
                                else if (!output.Contains("0 (0x0) Success."))
                                {
                                    ShowError("CMD error");
                                }
                                else
                                {
                                    output = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-program-once 0 00000040");
                                    if (!output.Contains("0 (0x0) Success."))
                                    {
                                        ShowError("CMD error");
                                    }
                                    else
                                    {
                                        Writeprotocol("LOCK", "Proběhlo uzamčení UARTu", "OK");
                                        node.BackColor = Color.LightGreen;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            konec:
            node.Checked = false;
        }

        private string CMDwrite(String arguments)
        {
            Process cmd = new Process();
            cmd.StartInfo.FileName = "CMD.exe";
            cmd.StartInfo.UseShellExecute = false;
            cmd.StartInfo.RedirectStandardOutput = true;
            cmd.StartInfo.RedirectStandardInput = true;
            cmd.StartInfo.ErrorDialog = false;
            cmd.StartInfo.CreateNoWindow = true;
            cmd.StartInfo.RedirectStandardError = true;
            cmd.StartInfo.WorkingDirectory = "C:/Pracovni/AT/Tempfiles/zamykani_JTAGu_iMX_RT/";
            string output = "";

            cmd.Start();
            cmd.StandardInput.WriteLine(arguments);
            cmd.StandardInput.Flush();
            cmd.StandardInput.Close();
            int cas = 10000;
            cmd.WaitForExit(cas);
            output = cmd.StandardOutput.ReadToEnd();
            writeconsole(output);
            return output;
        }

        /// <summary>
        /// Connects to the supply at the configured IP on port 5555 and checks its identification
        /// reply. It then sets channel 1 to voltage 24 and current 1, and channel 2 to voltage 0
        /// and current 1, with both outputs off. Returns false and shows a message when
        /// identification fails or any step throws.
        /// </summary>
        private bool StartTestRigol()
        {
            try
            {
                Writelog("Připojení zdroje.");
                RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
                Thread.Sleep(100);
                Writelog("Identifikace zdroje.");
                RIGOLDP832A.writeLine("*IDN?");
                // Any reply without the expected model string counts as no supply, even when the
                // connection itself succeeded.
                if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
                {
                    // Each :INST line selects the channel that the following :CURR and :VOLT apply
                    // to, so these lines must stay in this order.
                    RIGOLDP832A.writeLine(":INST CH1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":CURR 1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":VOLT 24");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                    RIGOLDP832A.writeLine(":INST CH2");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":CURR 1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":VOLT 0");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":OUTP CH2,OFF");
                    return true;
                }
                else
                {
                    Writelog("Power source RigolDP832 not connected!");
                    MessageBox.Show("Power source RigolDP832 not connected!");
                    return false;
                }
            }
            catch (Exception e)
            {
                {
                    // Connection and read failures land here and are reported like a missing
                    // supply, together with the exception text.
                    Writelog("Power source RigolDP832 not connected! " + e.ToString());
                    MessageBox.Show("Power source RigolDP832 not connected!\r\n" + e.ToString());
                    return false;
                }
            }
        }
    }
}
