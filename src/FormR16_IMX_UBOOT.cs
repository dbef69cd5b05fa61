/*
 * Runs a repeating programming cycle for one processor board at a time. Start waits for a scanned
 * board code and sets up the LAN SCPI power supply, then Test runs the checked tree-view steps.
 * The first step measures power draw while opening the serial console. The second asks the server
 * to release the board, checks that it suits the product, looks up its firmware, flashes a U-Boot
 * image over the console with TFTP and programs fuses. CreateLabel then registers the result and
 * may print a label. Log, protocol and console text collect in three text boxes, which EndTest
 * uploads. ShowError sets the shared error flag, which turns later console reads and writes into
 * no-ops.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.IO.Ports;
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;
using System.Drawing;

namespace AutoTester3
{
    public partial class FormR16_IMX_UBOOT : Form
    {
        #region INIT

        /// <summary>
        /// Set only by ShowError and cleared at the start of Test. EndTest reads it to pick the OK
        /// or ERROR outcome, and ReadTo, ReadTo2 and WriteToConsole skip all port work while it is
        /// true.
        /// </summary>
        private bool error = false;
        /// <summary>
        /// Scanned board code as entered, not padded. It is used in every server query, in the
        /// label text and as the key for the uploaded protocol, log and console texts.
        /// </summary>
        private string DPSmainserialnumber;
        private string DPSname;
        private string DPSID;
        /// <summary>
        /// Filled by FindFWs from field 0 of each firmware row, so the last non-empty row wins.
        /// CreateLabel sends it with the registration request.
        /// </summary>
        private string FWID;
        /// <summary>
        /// Last parsed power reading. If parsing the supply's reply fails, the catch block in
        /// MinPowerTest reports whatever value this still holds from an earlier reading.
        /// </summary>
        private double minpower;

        private readonly FindSettings findsetting = new FindSettings();
        private readonly SendEmail email = new SendEmail();
        private readonly FindPicture findpic = new FindPicture();
        /// <summary>
        /// The power supply is reached through SCPI text commands over LAN. StartTestRigol connects
        /// it, and channel 1 output is switched on and off around each step.
        /// </summary>
        private readonly scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
        private readonly SendDataToServer SERVER = new SendDataToServer();

        /// <summary>
        /// Board console port. Spustkonzoli configures and opens it, ReadTo and ReadTo2 poll it,
        /// and both close and reopen it when a wait times out.
        /// </summary>
        private readonly SerialPort ConsolePort = new SerialPort();

        /// <summary>
        /// Shared scratch array of server response lines. FindFWs, Vhodnadeska and CreateLabel each
        /// overwrite it, so its contents are only meaningful right after the call that filled it.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;

        /// <summary>
        /// Console text left over after the last matched text. ReadTo starts from it so output read
        /// earlier is not lost. Test clears it before each run.
        /// </summary>
        private string buffer = "";
        /// <summary>
        /// Appended to by ReadTo2 on every read, and no shown code clears it. It is written to the
        /// log when a ReadTo2 wait times out.
        /// </summary>
        private string Mainbuffer = "";
        /// <summary>
        /// Sent as the id_adresace parameter in CreateLabel; no shown code changes it from "0".
        /// </summary>
        private string addressID = "0";
        /// <summary>
        /// Stays true only while the operator keeps choosing to print. Once a label is declined,
        /// later boards handled by this form get no label prompt.
        /// </summary>
        private bool printlabel = true;
        /// <summary>
        /// Holds the 1-based match index from the ReadTo2 call in UploadIMX; 0 means neither text
        /// arrived in time.
        /// </summary>
        int pom = 0;

        #endregion


        /// <summary>
        /// Only builds the designer controls; the test loop starts from the Load event.
        /// </summary>
        public FormR16_IMX_UBOOT()
        {
            InitializeComponent();
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // Start keeps the Load handler busy for the whole cycle, using modal dialogs and
            // DoEvents. It returns once the operator picks any outcome other than returnvalue 1.
            Start();
        }
        /// <summary>
        /// Runs BarCodeReadEnd through Invoke on the form's thread when a scanner form opened by
        /// BarCodeReadEnd closes.
        /// </summary>
        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));

        }
        private void FormMain_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private delegate void BarCodeEnd();

        /// <summary>
        /// Only a 6-character code is accepted; null or empty does nothing. For a valid code, a
        /// module header is put in front of the protocol text, and the protocol plus a separator
        /// line is placed in front of the existing per-code text file. Any other length reopens the
        /// scanner with this handler attached again, so it loops until 6 characters are read.
        /// </summary>
        private void BarCodeReadEnd()
        {
            if (FormStart.barcode != "" && FormStart.barcode != null)
            {
                if (FormStart.barcode.Length == 6)
                {
                    TbLog.AppendText(DateTime.Now + ": Serial number: " + FormStart.barcode + " \r\n");
                    // This local shadows the pom field. It keeps the old protocol text so the new
                    // header lines end up above it.
                    var pom = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\t" + "MXIO  " + "\r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now + " \r\n");
                    TbProtokol.AppendText(pom);
                    //file with log
                    try
                    {
                        // The file name is the scanned code plus .txt, in the folder held in
                        // FormStart.SAVEDATA[21].
                        var ouitputfile = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode + ".txt";
                        var data = new StringBuilder();
                        // The old contents are read fully and the reader is closed before the
                        // StreamWriter opens, because StreamWriter(path) truncates the file.
                        using (var rdr = new StreamReader(ouitputfile))
                        {
                            data.AppendLine(TbProtokol.Text);
                            data.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = " + "\r\n");
                            data.Append(rdr.ReadToEnd());
                            rdr.Close();
                        }
                        using (var writer = new StreamWriter(ouitputfile))
                        {
                            writer.Write(data.ToString());
                        }
                    }
                    catch
                    {
                        // Reached on any exception in the block above, for example when the file
                        // does not exist yet. The file is then written with the current protocol
                        // text only.
                        var ouitputfile = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode + ".txt";
                        var file = new System.IO.StreamWriter(@ouitputfile);
                        file.WriteLine(TbProtokol.Text);
                        file.Close();
                    }

                }
                else
                {
                    const string message = "Rescan barcode! ";
                    const string caption = "Rescan barcode!";
                    var buttons = MessageBoxButtons.OK;
                    var result = MessageBox.Show(message, caption, buttons);
                    var scaner = new FormBarCode(6);
                    scaner.FormClosed += frmBarCode_FormClosed;
                    scaner.Show();
                }
            }
        }
        #region Start
        /// <summary>
        /// Each jump back to START begins a fresh board. It clears the console snapshot, re-checks
        /// and greys every step node, hides the result button, starts a new protocol and log
        /// through SERVER, and writes a console header with the time.
        /// </summary>
        private void Start()
        {
        START:
            //nastaveni
            konzdata = "";
            foreach (TreeNode n in treeView1.Nodes) { n.Checked = true; n.BackColor = Color.LightGray; }
            treeView1.SelectedNode = null;
            treeView1.Refresh();
            BtInfo.Visible = false;
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
            tBkonzole.Text = "----------------------CONSOLE-------------------\r\n" + System.DateTime.Now.ToString() + "\r\n";
            Text = FormStart.moduleNAME;
            findpic.FIND("automat", splitContainer5.Panel2, Name);

            //scan qrcode

            FormStart.qrcode = null;
            // FormStart.qrcode is cleared first, so a dialog closed without a scan leaves null
            // rather than the previous board's code.
            FormQRCode F2 = new FormQRCode("Vlož DPS a načti QR"); F2.ShowDialog(); DPSmainserialnumber = FormStart.qrcode;
            // The ?? "" keeps PadLeft from failing on null; for example "1234" is logged as
            // "001234". The stored value stays unpadded.
            Writeprotocol("AUT", "Set mainboard serial code: " + (DPSmainserialnumber ?? "").PadLeft(6, '0'), "OK");
            // The check uses the stored unpadded value, so only an empty code, null or exactly
            // "000000" restarts the scan.
            if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000") { Writelog("Načtena deska: " + DPSmainserialnumber); goto START; }

            //jidzeni
            if (!StartTestRigol()) { goto START; }
            Test();
            // returnvalue is set by FormWhatDoNext. The dialog shown in EndTest is the last one to
            // set it before this check. Value 1 repeats the cycle, 2 and 3 set FormStart.work and
            // close the form, and 4 clears work and leaves the form open.
            if (FormStart.returnvalue == 1) { goto START; }//znova
            if (FormStart.returnvalue == 2) { FormStart.work = "mechanical"; Close(); }
            if (FormStart.returnvalue == 3) { FormStart.work = ""; Close(); }
            if (FormStart.returnvalue == 4) { FormStart.work = ""; }//ponechat
        }

        #endregion

        public static string mac = "";
        /// <summary>
        /// Runs one board. It bumps the service counter for the fixture, resets error and buffer,
        /// and runs the power step and then the release, check and flash step. CreateLabel runs
        /// only if node 1 is still checked. Because ShowError unchecks every node, any error skips
        /// registration, while FinalniNastaveni and EndTest still run.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            error = false;
            buffer = "";
            if (treeView1.Nodes[0].Checked) { MinPowerTest(treeView1.Nodes[0]); }

            if (treeView1.Nodes[1].Checked)//prirazeni fw a identifikace desky
            {
                // The response is split on CRLF or LF, and only the first line is judged. It must
                // contain "OK" for the board to be released.
                var data = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("Uvolnit DPS k programování?"); 
                Writeprotocol("MAN", "Uvolnit desku k programování? ", data[0]);
                if (data[0].Contains("OK") && data[0] != null) {
                    //kontrola desky
                    Writelog("DPS uvolněna k programování.");
                    // An unsuitable board calls ShowError and jumps to END. The cleared checkboxes
                    // then skip CreateLabel.
                    if (!Vhodnadeska(FormStart.moduleID, DPSmainserialnumber)) { ShowError("Načtena nevhodná procesorová deska sn: " + DPSmainserialnumber); goto END; }
                    if (FindFWs(FormStart.moduleID)) { UploadIMX(treeView1.Nodes[0]); }
                }
                else
                {
                    ShowError("Desku nebylo možné uvolnit k programování!" + "\r\n" + data[0]);
                }
                // Everything runs on the UI thread, so DoEvents lets the text boxes repaint
                // between long steps.
                Application.DoEvents();
            }

        END:
            if (treeView1.Nodes[1].Checked) { CreateLabel(FormStart.moduleID, treeView1.Nodes[1]); Application.DoEvents(); }
            FinalniNastaveni();
            EndTest();
            Application.DoEvents();
        }
        #region "METODY"
        /// <summary>
        /// Connects to the address from settings on port 5555 and requires the *IDN? reply to
        /// contain the expected model string. It sets channel 1 to 24 V with a 1 A limit and
        /// channel 2 to 0 V with a 1 A limit, and turns both outputs off, so later steps only
        /// switch channel 1 on and off. The 100 ms pauses space out the commands.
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
                if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
                {
                    RIGOLDP832A.writeLine(":INST CH1"); Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":CURR 1"); Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":VOLT 24"); Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                    RIGOLDP832A.writeLine(":INST CH2"); Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":CURR 1"); Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":VOLT 0"); Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":OUTP CH2,OFF");
                    return true;
                }
                Writelog("Power source RigolDP832 not connected!");
                MessageBox.Show("Power source RigolDP832 not connected!");
                return false;
            }
            catch (Exception e)
            {
                // Any exception, such as an unreachable address, returns false so Start goes back
                // to scanning.
                Writelog("Power source RigolDP832 not connected! " + e.ToString());
                MessageBox.Show("Power source RigolDP832 not connected!" + "\r\n" + e.ToString());
                return false;
            }
        }
        /// <summary>
        /// Uploads the protocol, log and console texts tagged with the error flag. It then shows a
        /// green OK with two beeps, or a red ERROR with three beeps and an email carrying the log.
        /// The modal FormWhatDoNext sets FormStart.returnvalue for Start. If an exception occurs
        /// before that dialog, Start sees the value left by the previous dialog.
        /// </summary>
        void EndTest()
        {
            try
            {

                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "console", tBkonzole.Text, error);

                if (error == false)
                {
                    BtInfo.BackColor = Color.Green; BtInfo.Text = "OK"; BtInfo.Visible = true;
                    Console.Beep(700, 200);
                    Thread.Sleep(200);
                    Console.Beep(700, 200);
                    FormWhatDoNext F1 = new FormWhatDoNext("Nahrání proběhlo úspěšně \r\n Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Green, "");
                    F1.ShowDialog();
                }
                else
                {
                    BtInfo.BackColor = Color.Red; BtInfo.Text = "ERROR"; BtInfo.Visible = true;
                    Console.Beep(700, 100);
                    Thread.Sleep(100);
                    Console.Beep(700, 100);
                    Thread.Sleep(100);
                    Console.Beep(700, 100);
                    //email
                    email.SEND(Name, TbLog.Text);

                    FormWhatDoNext F1 = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Red, "");
                    F1.ShowDialog();
                }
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
        /// Always switches channel 1 off first. Only the first call in a run asks about an error
        /// label, writes an ERROR protocol row, unchecks all nodes and sets error. Later calls in
        /// the same run only cut power.
        /// </summary>
        void ShowError(string Chyba)
        {
            Writelog("Vypnutí napájení");
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            if (!error)
            {
                DialogResult result;
                result = MessageBox.Show(Chyba + "\r\nVytisknout označovací štítek?", "Chyba", MessageBoxButtons.YesNo);
                if (result == DialogResult.Yes)
                {
                    // Pads the message to 91 characters; for example, a 30-character message gets
                    // 61 spaces. The padded text also goes into the protocol row written below.
                    Chyba = Chyba.PadRight(91, ' ');
                    var PCBsN = "ERROR";
                    var nameandpn = "na fixture PN: " + FormStart.moduleID;
                    var describe = "DPS SN: " + DPSmainserialnumber + " " + Chyba;
                    var inspector = FormStart.uzivatelJmeno;
                    var time = DateTime.Now.ToString();
                    var dps = "ERROR";
                    var serialnumber = "ERROR";
                    var datum = "ERROR";
                    var pocetstitku = "1";
                    var tiskarnaaddress = FormStart.printerNAME;
                    // This local shadows the printlabel field, which this method leaves unchanged.
                    var printlabel = new PrintLabelviamng();
                    printlabel.Print(PCBsN, nameandpn, describe, inspector, time, dps, serialnumber, datum, pocetstitku, tiskarnaaddress);
                }
                Writeprotocol("AUT", "ERROR - " + Chyba, "ERROR");
                foreach (TreeNode n in treeView1.Nodes)
                {
                    n.Checked = false;
                }
                error = true;

            }
        }
        private bool FindFWs(string moduleid)
        {

            //prirazeni FW k vyrobku
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";
                var i = 0;
                FormStart.FW = new string[datafromserver.Length - 1, 4];
                foreach (var line in datafromserver)//kazde testovane zarizeni
                { if (line != "") { rozdelenaradka = line.Split(';'); FormStart.FW[i, 0] = rozdelenaradka[4]; FormStart.FW[i, 1] = rozdelenaradka[3]; FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\"); FormStart.FW[i, 3] = rozdelenaradka[0]; DPSname = rozdelenaradka[6]; DPSID = rozdelenaradka[5]; FWID = rozdelenaradka[0]; Writelog("Nalezený FW ID # " + FWID); i++; } }
                return true;
            }
            ShowError("Nebyl nalezen žádný FW!"+"\r\n"+"Zkontrolujte napárování FW k výrobku: "+moduleid);
            return false;
        }
        /// <summary>
        /// Opens the clicked PictureBox's image location with the system's default program; senders
        /// that are not a PictureBox are ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            var pb = sender as PictureBox;
            if (pb != null) Process.Start(pb.ImageLocation);
        }
        /// <summary>
        /// Polls the PLC evaluator state every 500 ms with no time limit, returning only when it
        /// equals stateToWaitFor.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor)
        {
            PlcStatistics ps;
            do
            {
                client.GetPlcStatistics((byte)plcAddr, out ps);
                var statee = Convert.ToString(ps.EvalState);
                Thread.Sleep(500);
            } while (ps.EvalState != stateToWaitFor);
        }
        /// <summary>
        /// Same polling as above, but it returns when the state equals either of the two given
        /// states.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)
        {
            bool repeat;
            PlcStatistics ps;
            do
            {
                client.GetPlcStatistics((byte)plcAddr, out ps);
                var statee = Convert.ToString(ps.EvalState);
                Thread.Sleep(500);
                repeat = ps.EvalState != stateToWaitFor && ps.EvalState != stateToWaitFor2;

            } while (repeat);
        }
        /// <summary>
        /// Adds a timestamp prefix. DoEvents lets the line appear while the UI thread is busy with
        /// a long step.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }
        /// <summary>
        /// Pads "fce: message" with spaces to 70 characters before the "|status|" column, so
        /// statuses line up. For example, "AUT: OK" (7 characters) gets 63 spaces. Longer text is
        /// not cut and pushes the column right.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();


            var text = fce + ": " + message;
            var end = 0;
            end = (70) - text.Length;
            var message2 = text;
            for (int i = 0; i < end; i = i + 1) { message2 = message2 + " "; }

            TbProtokol.AppendText(DateTime.Now + " " + message2 + "|" + Status + "|" + "\r\n");
            Application.DoEvents();
        }
        /// <summary>
        /// Only pauses 2 s and writes two log lines. Power is switched off by MinPowerTest,
        /// UploadIMX and ShowError.
        /// </summary>
        private void FinalniNastaveni()
        {
            Thread.Sleep(2000);
            Writelog("Odpojení napájení.");
            Writelog("Konec testu.");
        }
        #endregion

        /// <summary>
        /// Registers the firmware on the board, together with the order item, addressing id,
        /// fixture setting, employee and firmware id. Success requires the first response line to
        /// be exactly "OK;" followed by the board code. With printlabel set, returnvalue 1 stops
        /// further prompts, 3 prints and keeps prompting, and any other value also stops them. On
        /// failure the response is shown and added to the protocol.
        /// </summary>
        private void CreateLabel(string idvyrobku,TreeNode node)
        {
            //prirazeni FW k DPS
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                TbProtokol.AppendText(DateTime.Now + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována." + "\r\n");
                if (printlabel)
                {
                    FormWhatDoNext F1 = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?" + "\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Green, "");
                    F1.ShowDialog();
                    if (FormStart.returnvalue == 1) { printlabel = false; }
                    if (FormStart.returnvalue == 3) {
                        var PCBsN = "Otestovano na: " + FormStart.kazetaNAME;
                        var nameandpn = "PN: " + FormStart.moduleID;
                        var describe = DPSname;
                        var inspector = FormStart.uzivatelJmeno;
                        var time = System.DateTime.Now.ToString();
                        var dps = DPSmainserialnumber;
                        var serialnumber = "DPSSN: " + DPSmainserialnumber;
                        var datum = "TESTED";
                        var pocetstitku = "1";
                        var tiskarnaaddress = FormStart.printerNAME;
                        var printer = new PrintLabelviamng();
                        printer.Print(PCBsN, nameandpn, describe, inspector, time, dps, serialnumber, datum, pocetstitku, tiskarnaaddress);
                        printlabel = true;
                    }
                    else { printlabel = false; }
                }

            }
            else
            {
                MessageBox.Show("Chyba při přiřazení FW k DPS!" + "\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                TbProtokol.AppendText(DateTime.Now + " AUT: Chyba při přiřazení FW k DPS!" + "\r\n" + datafromserver[0]+"\r\n");
            }
        }

        /// <summary>
        /// Starts from the leftover buffer and reads whatever the port holds about once per second,
        /// echoing it to the console box. It checks for the text after each read. With maxreadtime
        /// 1, the second read already times out, so there is roughly one second of waiting. On
        /// timeout it resets the port, calls ShowError and returns "". When error is already set it
        /// returns "" without reading.
        /// </summary>
        private string ReadTo(SerialPort port, string text, int maxreadtime)
        {
            if (error == false)
            {
                bool ctiznovu = true;
                string buffer = "";
                string datawithenter = "";
                buffer = this.buffer;
                int number = maxreadtime; int pocitadlo = 0;
                Writelog("Cekani na text: '" + text + "' (max " + maxreadtime + "s)");
                do
                {
                    datawithenter = port.ReadExisting();
                    if (datawithenter != "") { tBkonzole.AppendText(datawithenter + "\r\n"); }
                    pocitadlo = pocitadlo + 1;
                    if (pocitadlo > number)
                    {
                        Writelog("Nenalezen text(vypršel čas hledáni):" + text);
                        ConsolePort.Close(); Writelog("Ukončení konzole"); ConsolePort.Open(); Writelog("Otevření konzole");
                        ctiznovu = false; ShowError("Nenalezen text(vypršel čas hledáni):" + text);
                        break;

                    }

                    if (datawithenter.Length > 0) { buffer += datawithenter; }
                    Application.DoEvents(); Thread.Sleep(1000);
                }
                while (buffer.IndexOf(text, 0) < 0);
                if (ctiznovu)
                {
                    Writelog("Nalezen text: \"" + text+"\"");
                    // Keeps only the text after the first match, so a later wait cannot match the
                    // same output again. For example, buffer "abc=>xyz" with text "=>" gives
                    // Substring(5, 8-3-2), which is "xyz".
                    this.buffer = buffer.Substring(buffer.IndexOf(text, 0) + text.Length, ((buffer.Length - buffer.IndexOf(text, 0)) - text.Length));
                    return "Nalezen text: " + buffer;
                }
                else { return ""; }
            }
            return "";
        }
        /// <summary>
        /// Polls every 500 ms for up to maxreadtime*2+1 reads. It returns the 1-based index of the
        /// first text in list order that appears in the buffer, which is not necessarily the first
        /// to arrive. With {"Bytes transferred","Abort"}, a buffer holding both returns 1. On
        /// timeout it logs Mainbuffer and the searched texts, resets the port and returns 0 without
        /// calling ShowError.
        /// </summary>
        private int ReadTo2(SerialPort port, string[] text, int maxreadtime)
        {
            if (error == false)
            {
                string buffer = "";
                string datawithenter = "";
                int numberoflines = text.Length;
                bool ctiznovu = true;
                buffer = this.buffer;
                int number = maxreadtime * 2;
                int pocitadlo = 0;
                int adress = 0;
                Writelog("čekání na texty:");
                foreach (var oneline in text) { Writelog("\t\t" + oneline); }
                do
                {
                    datawithenter = port.ReadExisting();
                    Mainbuffer = Mainbuffer + datawithenter;
                    tBkonzole.AppendText(datawithenter);
                    pocitadlo = pocitadlo + 1; if (pocitadlo > number) { Writelog("NEnalezen text v dannem rozsahu:"); Writelog(Mainbuffer); Writelog("Hledany texty:"); foreach (var al in text) { Writelog(al); } ConsolePort.Close(); ConsolePort.Open(); break; }
                    if (datawithenter.Length > 0) { buffer += datawithenter; }
                    Thread.Sleep(500);
                    for (int i = 0; i < numberoflines; i++)
                    {
                        if (buffer.IndexOf(text[i], 0) > -1) { Writelog("Nalezen text: \"" + text[i] + "\"");  ctiznovu = false; adress = i + 1; break; }
                    }
                }while (ctiznovu);
                    
                    // The whole buffer is kept untrimmed, so the next ReadTo still sees the text
                    // that matched here.
                    this.buffer = buffer;
                    if (!ctiznovu) { return adress; }
               
                return 0;
            }
            return 0;
        }
        /// <summary>
        /// Pauses 100 ms and sends the text unchanged. Only the log copy has LF turned into a space
        /// and CR removed; for example, "y\r\n" is logged as "y ". Nothing is sent while error is
        /// set.
        /// </summary>
        private void WriteToConsole(SerialPort port, string text)
        {
            if (error == false)
            {
                Thread.Sleep(100);
                port.Write(text);
                while (text.IndexOf("\n", 0) > -1 || text.IndexOf("\r", 0) > -1) { if (text.IndexOf("\n", 0) > -1) { text = text.Replace("\n", " "); } if (text.IndexOf("\r", 0) > -1) { text = text.Replace("\r", ""); } }//check enter
                var message = "Zapis do portu text: \"" + text + "\"";
                Writelog(message);
                this.Refresh();
            }
        }

        /// <summary>
        /// Chooses a path from the console snapshot taken in MinPowerTest. Without "Normal Boot" in
        /// it, uuu.exe is started with the image path, power is turned on, and after 10 s the tool
        /// is handed to KillProcess before waiting for "Run bootcmd_mfg". Otherwise it powers on,
        /// waits for "Normal Boot", sends Ctrl-C twice and waits for "&lt;INTERRUPT&gt;". Both
        /// paths then load the image over TFTP, write it to SPI flash, program two fuses and switch
        /// power off.
        /// </summary>
        private void UploadIMX(TreeNode node)
        {
                if (!konzdata.Contains("Normal Boot"))
                {
                    Writelog("Spouštění qspi-u-boot.imx... ");

                    string pathToUUU = @"C:\Pracovni\AT\Scriptfiles\IMX\uuu.exe";
                    string pathToUB = @"C:\Pracovni\AT\Scriptfiles\IMX\qspi-u-boot.imx";
                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    // Process.Start returns at once, so the fixed sleeps below are what give the
                    // external tool time to run before power-up and the console wait.
                    System.Diagnostics.Process.Start(pathToUUU, pathToUB);
                Writelog("Spuštěno qspi-u-boot.imx");
                Thread.Sleep(2000);
                Writelog("Připojení napájení"); RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Thread.Sleep(1000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                    Writelog("Připojeno napájení");
                    Thread.Sleep(10000);
                    var killdllmain = new KillProcess("uuu");
                    ReadTo(ConsolePort, "Run bootcmd_mfg", 1);
                }
                else
                {
                    Writelog("Připojení napájení"); RIGOLDP832A.writeLine(":OUTP CH1,ON");
                    ReadTo(ConsolePort, "Normal Boot", 10);
                    WriteToConsole(ConsolePort, ctrl_char.ToString());
                    Thread.Sleep(500);
                    WriteToConsole(ConsolePort, ctrl_char.ToString());
                    ReadTo(ConsolePort, "<INTERRUPT>", 10);
                }
                // These network settings for the TFTP transfer are fixed here rather than read
                // from settings. ethaddr_array and ethaddr must describe the same MAC.
                WriteToConsole(ConsolePort, "setenv serverip 192.168.150.244\n");
                WriteToConsole(ConsolePort, "setenv ipaddr 192.168.1.159\n");
                WriteToConsole(ConsolePort, "setenv netmask 255.255.255.128\n");
                WriteToConsole(ConsolePort, "setenv gatewayip 192.168.1.250\n");
                WriteToConsole(ConsolePort, "setenv ethaddr_array '0x00,0x30,0x56,0x00,0xde,0xcc'\n");
                WriteToConsole(ConsolePort, "setenv ethaddr '00:30:56:00:de:cc'\n");
                // Loads the image into RAM at 0x83000000. U-Boot sets $filesize from the transfer,
                // and the sf update command below uses it.
                WriteToConsole(ConsolePort, "tftpboot 0x83000000 $serverip:/qspi-u-boot.imx\n");
                string[] texts = new string[2] { "Bytes transferred", "Abort" };
                pom = ReadTo2(ConsolePort, texts,60);
                // After ShowError sets error, the remaining console writes and waits do nothing,
                // but the power-off at the end is still sent.
                if (pom==0) {
                    ShowError("Chyba připojení k síti."); ;
               }
                WriteToConsole(ConsolePort, "sf probe\n"); ReadTo(ConsolePort, "SF:", 5);
                // Erases 0x80000 bytes (524288) from flash offset 0 before writing the image to
                // that range.
                WriteToConsole(ConsolePort, "sf erase 0 0x80000\n"); ReadTo(ConsolePort, "Erased: OK", 5);
                WriteToConsole(ConsolePort, "sf update 0x83000000 0 $filesize\n"); ReadTo(ConsolePort, "speed", 30);

                // Uses U-Boot's fuse prog <bank> <word> <value> syntax. Each fuse command asks for
                // confirmation, which is answered with "y" before waiting for the "=>" prompt.
                WriteToConsole(ConsolePort, "fuse prog 0 5 0x0010\n");
                ReadTo(ConsolePort, "Really perform this fuse programming? <y/N>", 30);
                WriteToConsole(ConsolePort, "y\r\n"); ReadTo(ConsolePort, "=>", 60);
                WriteToConsole(ConsolePort, "fuse prog 0 6 0x0010\n");
                ReadTo(ConsolePort, "Really perform this fuse programming? <y/N>", 30);
                WriteToConsole(ConsolePort, "y\r\n"); ReadTo(ConsolePort, "=>", 60);

                Thread.Sleep(2000);
                Writelog("Odpojení napájení.");
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
        }

        private bool Vhodnadeska(string idvyrobku, string SerialNumber)
        {
            var vhodnadeska = false;
            try
            {
                datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                datafromserver[0] = "";
                var datafromserver2 = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                datafromserver2[0] = "";
                var i2 = SerialNumber.PadLeft(5, '0');

                //informace o dosce
                var Paleta = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SerialNumber.PadLeft(5, '0'), "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (Paleta[0].Contains("error")) { Writelog("DPS: " + SerialNumber + " " + Paleta[0]); return false; }
                Paleta[0] = "";

                foreach (var line in datafromserver)//kazde testovane zarizeni
                { if (line != "") { if (line.Split(';')[0] == Paleta[1].Split(';')[1])
                        { DPSID = Paleta[1].Split(';')[1]; Writelog("DPS: " + SerialNumber + " je vhodná pro tento výrobek." + "ID DPS je " + DPSID); vhodnadeska = true; } } }
                if (!vhodnadeska) { Writelog("DPS: " + SerialNumber + " neni vhodná pro tento výrobek."); return false; }

                try
                {
                    if (Paleta[1].Split(';')[6] == "")
                    {
                        Writelog("DPS: " + SerialNumber + " není použita ve finálním výrobku.");
                    }
                    else
                    {
                        Writelog("DPS: " + SerialNumber + " je použita ve finálním výrobku (sn: " + Paleta[1].Split(';')[6] + ").");
                        MessageBox.Show("DPS: " + SerialNumber + " je použita ve finálním výrobku (sn: " + Paleta[1].Split(';')[6] + ").");
                        return false;
                    }
                }
                catch
                {
                    MessageBox.Show("DPS: " + SerialNumber + "má špatný formát informace. " + Paleta[1]);
                    return false;
                }
            }
            catch { Writelog("DPS: " + SerialNumber + " Chyba při zjišťování vhodnosti desky."); return false; }
            return true;
        }
        /// <summary>
        /// Console output captured 4 s after power-up in MinPowerTest. UploadIMX looks for "Normal
        /// Boot" in it, and Start resets it for each board.
        /// </summary>
        string konzdata = "";
        /// <summary>
        /// Character code 3 (Ctrl-C), sent to stop U-Boot's autoboot.
        /// </summary>
        char ctrl_char = (char)3; //ctrl-C
        /// <summary>
        /// Opens the port named by the "ConsoleCOM" setting at 115200 baud, 8 data bits, no parity
        /// and one stop bit, with larger buffers. If the port is already open it is closed and
        /// reopened with the same settings. Pending data is read and discarded in both cases, so
        /// each board starts with an empty console. ReadTimeout does not affect ReadExisting, which
        /// never blocks. Returns 1 on success, or 0 after ShowError.
        /// </summary>
        private int Spustkonzoli()
        {
            if (ConsolePort.IsOpen==false) { try
                {
                    ConsolePort.PortName = findsetting.FindValueOf("ConsoleCOM");
                    ConsolePort.BaudRate = 115200;
                    ConsolePort.DataBits = 8;
                    ConsolePort.Parity = Parity.None;
                    ConsolePort.StopBits = StopBits.One;
                    ConsolePort.WriteBufferSize = 30000;
                    ConsolePort.ReadBufferSize = 50000;
                    ConsolePort.Open();
                    Writelog("Port otevřen...");
                    ConsolePort.ReadTimeout = 10000;
                    ConsolePort.ReadExisting();
                    ConsolePort.DiscardOutBuffer();
                    ConsolePort.DiscardInBuffer();
                    Writelog("Spustena konzole");
                    return 1;

                } catch { Writelog("Nepodarilo se spustit " + findsetting.FindValueOf("ConsoleCOM") + " pro konzoli"); ShowError("Nepodarilo se spustit com pro konzoli"); return 0; }
            }
            else { try
                {
                    Writelog("Znovu otevření konzole.");
                    ConsolePort.Close();
                    ConsolePort.PortName = findsetting.FindValueOf("ConsoleCOM");
                    ConsolePort.BaudRate = 115200;
                    ConsolePort.DataBits = 8;
                    ConsolePort.Parity = Parity.None;
                    ConsolePort.StopBits = StopBits.One;
                    ConsolePort.WriteBufferSize = 30000;
                    ConsolePort.ReadBufferSize = 50000;
                    ConsolePort.Open();
                    Writelog("Port otevřen...");
                    ConsolePort.ReadTimeout = 10000;
                    ConsolePort.ReadExisting();
                    ConsolePort.DiscardOutBuffer();
                    ConsolePort.DiscardInBuffer();
                    return 1;
                } catch { Writelog("Nepodarilo se spustit " + findsetting.FindValueOf("ConsoleCOM") + " pro konzoli"); ShowError("Nepodarilo se spustit com pro konzoli"); return 0; }
        }
        }
        
        /// <summary>
        /// Returns early if the console cannot be opened, before power is switched on. Otherwise it
        /// powers channel 1, waits 4 s, and saves the console output into konzdata for UploadIMX to
        /// read. The reading must be strictly between 1.5 W and 2.8 W: 2.1 passes, while 1.5 and
        /// 2.8 fail. The node turns green or red and is unchecked, and channel 1 is switched off
        /// with a 2 s pause at the end.
        /// </summary>
        private void MinPowerTest(TreeNode node)
        {
            if (Spustkonzoli() == 0) { return; }
            Writelog("Připojení napájení"); RIGOLDP832A.writeLine(":OUTP CH1,ON");
            Thread.Sleep(4000);
            konzdata = (ConsolePort.ReadExisting()).ToString();
            RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
            try
            {
                minpower = (Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ",")));
                if (minpower > 1.50 && minpower < 2.80)
                {
                    Writeprotocol("POWER", "Power test: " + minpower.ToString() + " (1.5W - 2.8W) ", "OK");
                    Writelog("Power (24V DC):  " + minpower + "W |OK|");
                    node.BackColor = Color.LightGreen; node.Checked = false;
                }
                else
                {
                    Writeprotocol("POWER", "Power test: " + minpower.ToString() + " (1.5W - 2.8W) ", "BAD");
                    Writelog("Power (24V DC):  " + minpower + "W |BAD|");
                    node.BackColor = Color.Red; node.Checked = false;
                    ShowError("Power(24V DC):  " + minpower + "W");

                }

            }
            catch { Writeprotocol("POWER", "Power test: " + minpower.ToString() + " (1.5W - 2.8W) ", "BAD"); Writelog("Power (24V DC):  " + minpower + "W |BAD|"); ShowError("Power(24V DC):  " + minpower + "W"); }

            Writelog("Připojení napájení"); RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            Thread.Sleep(2000);
        }
    }
}
