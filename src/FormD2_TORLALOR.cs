/*
 * Runs one production pass for a board and lets the operator repeat it. The Load handler starts a
 * loop that scans the board's code, waits for the operator to confirm insertion, and then runs the
 * checked tree steps in order: server check and firmware upload, ping and MAC setup over TCP, fuse
 * programming through command-line tools on a serial port, and finally registration on the server.
 * The steps share the serial number, the `datafromserver` reply buffer and the `error` flag.
 * `ShowError` sets that flag once per pass and unchecks every tree node, so the steps that follow
 * are skipped. Fixture outputs go through the Modbus port, which is opened in the constructor and
 * closed in `FormClosed`. The log, protocol and console texts are uploaded in `EndTest`.
 */
using System;
using System.Drawing;
using System.Data;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Web;
using System.Web.Script.Serialization;
using System.Text.RegularExpressions;
using System.Reflection;
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;
using System.Net.NetworkInformation;
using System.Globalization;

namespace AutoTester3
{
    public partial class FormD2_TORLALOR : Form
    {
        /// <summary>
        /// Holds the MAC as a hex string, which `setMAC` parses. It is cleared at the start of each
        /// pass and again at the start of `setMAC`.
        /// </summary>
        public static string mac = "";
        public static SerialPort MasterPort = new SerialPort();
        public static int results = 1;
        /// <summary>
        /// Path of the first .bin file found for the last non-empty firmware row that `FindFWs`
        /// processed. Each row overwrites it.
        /// </summary>
        string slozkaFinalRT;
        /// <summary>
        /// Reset to false at the start of each pass in `Start` and set to true only by `ShowError`.
        /// Because `ShowError` acts only while this is false, only the first error of a pass is
        /// reported. `EndTest` picks OK or ERROR from it, and `LockJTAG` and `Evidence` run only
        /// while it is false.
        /// </summary>
        bool error;
        SendEmail email = new SendEmail();
        /// <summary>
        /// Taken from `FormStart.qrcode` right after the scan dialog closes, and used as the key in
        /// every server query and upload of the pass.
        /// </summary>
        string DPSmainserialnumber;
        /// <summary>
        /// Column 5 of each firmware row from `FindFWs`; the last row wins. It is sent as
        /// `id_osazene_desky` in the programming-availability query.
        /// </summary>
        string DPSID;
        /// <summary>
        /// Column 0 of each firmware row from `FindFWs`; the last row wins. `Evidence` sends it as
        /// `id_firmwaru`.
        /// </summary>
        string FWID;
        FindPicture findpic = new FindPicture();
        FindSettings findsetting = new FindSettings();
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Shared reply buffer holding the lines of the latest server response. Each caller reads
        /// index 0 or 1 straight after its own `SEND`, because the next query replaces the
        /// contents.
        /// </summary>
        string[] datafromserver = null;
        string[] rozdelenaradka = null;
        /// <summary>
        /// Used only in `setMAC`, which connects it and then changes both of its timeouts to 45 s.
        /// </summary>
        SharkTcpClient client = new SharkTcpClient(508, TimeSpan.FromSeconds(120), TimeSpan.FromSeconds(120), ProtocolParser.ChecksumType.Ccitt);
        /// <summary>
        /// Opened in the constructor and closed in `FormMCIOII_FormClosed`, so one port handle
        /// serves every pass while the form is open.
        /// </summary>
        Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// Always "0" in the shown code; `Evidence` sends it as `id_adresace`.
        /// </summary>
        string ADDRESSid = "0";
        /// <summary>
        /// Once `Evidence` sets this to false, the success label prompt is never shown again while
        /// the form exists. Only the print choice inside that prompt sets it back to true.
        /// </summary>
        bool printlabel = true;

        public FormD2_TORLALOR()
        {
            InitializeComponent();
            // Reads the port name and baud rate from settings and opens the port with 8 data bits,
            // no parity and one stop bit. If the baud setting is not an integer, `Convert.ToInt32`
            // throws and the form is not created.
            this.MODBUS.Open(this.findsetting.FindValueOf("MasterPort"), Convert.ToInt32(this.findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
        }
        /// <summary>
        /// load script when form is loading
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            // Load fires before the form is first displayed, and `Start` blocks in modal dialogs
            // and test steps until the operator leaves its loop.
            Start();
        }

        /// <summary>
        /// Uses `Invoke` to run `BarCodeReadEnd` on the form's UI thread when the rescan form
        /// closes. Together with the rescan branch, this repeats the scan until a six-character
        /// code arrives.
        /// </summary>
        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }
     
        /// <summary>
        /// Has the same parameterless void signature as `BarCodeReadEnd`, so it can wrap that
        /// method for `Invoke`.
        /// </summary>
        private delegate void BarCodeEnd();
        private void FormMCIOII_FormClosed(object sender, FormClosedEventArgs e)
        {
              // Releases the Modbus port that the constructor opened.
              MODBUS.Close();
        }

        /// <summary>
        /// save barcode and send it to Server
        /// </summary>
        private void BarCodeReadEnd()
        {
            // A null or empty barcode does nothing. A six-character code writes a header into the
            // protocol and saves it into a per-serial text file. Any other length shows a message
            // and opens a new scan form, whose close calls this method again.
            if ((FormStart.barcode != "") & (FormStart.barcode != null))
            {
                //Check if FormStart.Barcode include error (wrong length)
                if(FormStart.barcode.Length == 6)
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Serial number: " + FormStart.barcode.ToString() + " \r\n");
                    // The current protocol text is kept so it can be appended after the new
                    // header. The result is the Module, Serial number and Date lines followed by
                    // the earlier text.
                    string sbText = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\t"+"IMXRT" + "  \r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(sbText);
                    try
                    {

                        // The file name is the folder in `SAVEDATA[21]` plus the barcode plus
                        // ".txt". The new protocol is written first, then a separator line, then
                        // the file's previous content, so the newest run is on top.
                        string filepath = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StringBuilder contents = new StringBuilder();
                        using (StreamReader reader = new StreamReader(filepath))
                        {
                            contents.AppendLine(TbProtokol.Text);
                            contents.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            contents.Append(reader.ReadToEnd());
                            reader.Close();
                        }
                        // The file is reopened for writing only after the reader is disposed, and
                        // the combined text replaces the file's content.
                        using (StreamWriter writer = new StreamWriter(filepath))
                        {
                            writer.Write(contents.ToString());
                        }
                    }
                    catch
                    {
                        // Reached when reading or rewriting fails, for example when `StreamReader`
                        // throws `FileNotFoundException` because no file exists yet for this
                        // serial. A new file is then created with the protocol only.
                        string filepath = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        //create file
                        System.IO.StreamWriter file = new System.IO.StreamWriter(filepath);
                        file.WriteLine(TbProtokol.Text);
                        file.Close();
                    }
                }
                else
                {
                    string message = "Rescan barcode! ";
                    string caption = "Rescan barcode!";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result;
                    result = MessageBox.Show(message, caption, buttons);
                    // The new form is shown non-modally. Its `FormClosed` handler is
                    // `frmBarCode_FormClosed`, which calls back into this method.
                    FormBarCode frmBarcode = new FormBarCode(6);
                    frmBarcode.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);
                    frmBarcode.Show();
                }
            }
        }
        private void Start()
        {
        // Target of the "do another" choice below. Each jump resets the result button, console,
        // MAC and node states before a new scan.
        start:
            BtInfo.Visible = false;
            tBkonzole.Text = "";
            mac = "";
            this.Text = FormStart.moduleNAME;
            //Obrazek výrobku
            findpic.FIND("automat", this.splitContainer5.Panel2, Name);
            // Every step is checked and greyed again. The previous pass unchecked them, either as
            // each step finished or all at once in `ShowError`.
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = true;
                node.BackColor = Color.LightGray;
            }
            // Clearing this first means that a scan dialog closed without a reading leaves null,
            // which the check below rejects, instead of the previous board's code.
            FormStart.qrcode = null;
            FormQRCode frmBarcode = new FormQRCode("Načti DPS");
            frmBarcode.ShowDialog();
            DPSmainserialnumber = FormStart.qrcode; 
            error = false;
            SERVER.CREATEPROTOCOLANDLOG(this.TbLog, this.TbProtokol);
            // `||` short-circuits, so `Length` is read only for non-null values. For example,
            // "1234" (four characters) fails and "12345" passes. On failure `ShowError` unchecks
            // all nodes, so `Test` skips every step but still runs `EndTest`.
            if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000" || DPSmainserialnumber.Length< 5)
            {
                ShowError("Načtena DPS s číslem " + DPSmainserialnumber);
            }
            treeView1.SelectedNode = null;

            // `FormWhatDoNext` reports the pressed button through `FormStart.returnvalue`. Only 4
            // closes the form and returns before `Test`; 1, 2, 3 and any other value go on to the
            // test.
            FormWhatDoNext mcictverec = new FormWhatDoNext("Vložte DPS", "", "", "DPS vložena","Zavřít", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            mcictverec.ShowDialog();
            switch (FormStart.returnvalue)
            {
                case 1:break;
                case 2:break;
                case 3: break;
                case 4:
                    FormStart.work = "";
                    this.Close();
                    return;
            }
            //Start TEST
            Test();
            // After the test, 1 starts a new pass and 2 closes the form with work set to
            // "mechanical". Choice 3 closes the form with empty work, and 4 clears work and leaves
            // the form open with no new pass.
            mcictverec = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            mcictverec.ShowDialog();
            if (FormStart.returnvalue == 1)
            {
                goto start;
            }
            if (FormStart.returnvalue == 2)
            {
                FormStart.work = "mechanical";
                this.Close();
            }
            if (FormStart.returnvalue == 3)
            {
                FormStart.work = "";
                this.Close();
            }
            if (FormStart.returnvalue == 4)
            {
                FormStart.work = "";
            }
        }
        private void Test()
        {
            // Each step below is guarded by its node's `Checked` state, read at that moment. A
            // `ShowError` during an earlier step unchecks all nodes and therefore skips the later
            // steps. `EndTest` and `Evidence` run either way.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            Writelog("Načtena DPS s číslem " + DPSmainserialnumber);
            ///**************************************/
            ///*        ZAŠKRTNUTÍ PROVÁDĚNÝCH TESTŮ*/
            ///**************************************/
            treeView1.SelectedNode = null;
            treeView1.Refresh();
            //upload RT
            if (treeView1.Nodes[0].Checked)
            {
                // The bool result is not used here; a failure shows up only through `error` and
                // the node states.
                NahratTestRT(treeView1.Nodes[0]);
                Application.DoEvents();
            }
            //Ping
            if (treeView1.Nodes[1].Checked)
            {
                // After a 2 s pause this sends the same register 9 mask write with value 4 that
                // `NahratTestRT` sends. `EndTest` logs the variant with 0 as a power disconnect.
                Thread.Sleep(2000);
                MODBUS.MaskWriteFunction(1, 9, 255, 4, TbLog);
                if (!PingModule(findsetting.FindValueOf("BoardIP")))
                {
                    ShowError("Ping on 192.168.1.10 - ERROR");
                }
                else
                {
                    // The MAC is set only after a ping reply. The node is unchecked afterwards
                    // whatever the outcome, and `setMAC` sets its colour.
                    setMAC(treeView1.Nodes[1]);
                }
                treeView1.Nodes[1].Checked = false;
                Application.DoEvents();
            }

            //Shortcut
            if (treeView1.Nodes[2].Checked)
            {
                // An error from an earlier step would already have unchecked this node, so inside
                // this block `error` can only come from `UploadLockingprogram`. Fuses are
                // programmed only when every loader check passed.
                ShowShortcut();
                UploadLockingprogram(this.findsetting.FindValueOf("ConsoleCOM"));
                if (!error) { LockJTAG(findsetting.FindValueOf("ConsoleCOM"), treeView1.Nodes[2]); }
                Application.DoEvents();
            }
            
            Writelog("Konec testu.");
            // `EndTest` runs before `Evidence`. The protocol and result it uploads therefore do
            // not include the registration outcome.
            EndTest();
            Application.DoEvents();
            //EVIDENCE
            Evidence(FormStart.moduleID, treeView1.Nodes[3]);
            Application.DoEvents();
        }
        /// <summary>
        /// odpojení napájení, odeslání protokolu a logu a zobrazení výsledku testu
        /// </summary>
        private void EndTest()
        {
            // Switches the fixture output off first, then uploads the protocol, log and console
            // texts under the serial number together with the error flag. After that it shows the
            // pass or fail result.
            Writelog("Odpojení napájení.");
            MODBUS.MaskWriteFunction(1, 9, 255, 0, TbLog);
            try
            {
                //Save log
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "console", tBkonzole.Text, error);
                // On success register 11 is pulsed twice, 3840 then 0 with 100 ms gaps. On error
                // the log is emailed instead.
                if (!error)
                {
                    BtInfo.BackColor = Color.Green;
                    BtInfo.Text = "OK";
                    BtInfo.Visible = true;
                    MODBUS.WriteFunction(1, 11, 3840, TbLog);
                    Thread.Sleep(100);
                    MODBUS.WriteFunction(1, 11, 0, TbLog);
                    Thread.Sleep(100);
                    MODBUS.WriteFunction(1, 11, 3840, TbLog);
                    Thread.Sleep(100);
                    MODBUS.WriteFunction(1, 11, 0, TbLog);
                }
                else
                {
                    BtInfo.BackColor = Color.Red;
                    BtInfo.Text = "ERROR";
                    BtInfo.Visible = true;
                    //Send email
                    email.SEND(this.Name, TbLog.Text);
                }
                // Appended only when no exception was thrown above. Any exception from the uploads
                // or the email is shown as a message box instead.
                TbLog.AppendText(DateTime.Now.ToString() + ": Remove board... \r\n");
            }
            catch (InvalidCastException) { MessageBox.Show("Resource selected must be a message-based session"); }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// metoda, která vyvolá chybu a zobrazí ji uživateli
        /// </summary>
        /// <param name="chyba">textová informace o chybě</param>
        private void ShowError(string chyba)
        {
            // Only the first call in a pass does anything. Later calls are ignored until `Start`
            // resets `error`, including their messages, which never reach the protocol.
            if (!error)
            {
                // Switches the output off with the value-0 mask write, then pulses register 11
                // three times with 3840 and 0 at 200 ms intervals.
                MODBUS.MaskWriteFunction(1, 9, 255, 0, TbLog);
                MODBUS.WriteFunction(1, 11, 3840, TbLog);//červené
                Thread.Sleep(200);
                MODBUS.WriteFunction(1, 11, 0, TbLog);//červené
                Thread.Sleep(200);
                MODBUS.WriteFunction(1, 11, 3840, TbLog);
                Thread.Sleep(200);
                MODBUS.WriteFunction(1, 11, 0, TbLog);
                Thread.Sleep(200);
                MODBUS.WriteFunction(1, 11, 3840, TbLog);
                Thread.Sleep(200);
                MODBUS.WriteFunction(1, 11, 0, TbLog);//červené
                FormWhatDoNext frm = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                frm.ShowDialog();

                // Here button 1 prints and button 3 skips printing; any other value also skips.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // Padding to 130 characters keeps both 25-character `Substring` calls in
                        // range. For example, a 40-character message gives `nb` = characters 0–24
                        // and `nc` = 25–49 plus padding, and text past character 50 is not on the
                        // label. Because this reassigns `chyba`, the protocol and log lines
                        // written below include the padding when printing was chosen.
                        chyba = chyba.PadRight(130, ' ');
                        string na = "ERROR: ";
                        string nb = chyba.Substring(0, 25);
                        string nc = chyba.Substring(25, 25);
                        string nd = FormStart.uzivatelJmeno;
                        string ne = DateTime.Now.ToString();
                        string nf = DPSmainserialnumber;
                        string ng = "DPSSN: " + DPSmainserialnumber;
                        string nh = "ERROR";
                        string ni = "1";
                        string nj = FormStart.printerNAME;
                        PrintLabelviamng protokol = new PrintLabelviamng();
                        protokol.Print(na, nb, nc, nd, ne, nf, ng, nh, ni, nj);
                        break;
                    case 3:
                        break;
                }
                // The message is logged after the print choice. All nodes are then unchecked so
                // that `Test` skips the remaining steps, and `error` is set last.
                Writeprotocol("ERROR", chyba, "ERROR");
                Writelog("ERROR "+chyba);
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }
        }

        /// <summary>
        /// Metoda, která pro aktuální výrobek najde poslední firmware na disku a nastaví cestu do slozkaFinalRT
        /// </summary>
        /// <param name="moduleid">id výrobku</param>
        private bool FindFWs(string moduleid)
        {
          // Requests the module's firmware list and splits the reply into lines. The first line is
          // a status line and is skipped. Each other non-empty line is split on ';' and must have
          // at least six fields: 0 is the id, 2 the folder, 3 the date, 4 the name and 5 the board
          // id.
          string dataFromServer = "";

            datafromserver = (SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", dataFromServer).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None));

         
             // Accepted when the reply has more than one line. The firmware array gets one row per
             // line after the first, including a trailing empty line if the reply ends with a
             // newline.
             if (datafromserver.Length > 1)
                {
                   // Blanking the status line lets the loop below skip it along with empty lines.
                   datafromserver[0] = "";//smaž první řádek OK!
                    int z2 = 0;
                    FormStart.FW = new string[datafromserver.Length - 1, 4];
                  
                    foreach (string radek in datafromserver)
                    {
                        if (radek != "")
                        {
                            //rozdělí 1.řádek na informace
                            rozdelenaradka = radek.Split(new Char[] { ';' });
                            FormStart.FW[z2, 0] = rozdelenaradka[4];//název FW
                            FormStart.FW[z2, 1] = rozdelenaradka[3];//datum
                            // Forward slashes in the folder become backslashes, and the RT_BOOTLDR
                            // subfolder is searched for .bin files. For example, "a/b/" becomes
                            // "a\b\RT_BOOTLDR\". A missing folder or an empty .bin list throws
                            // here, and the exception is not caught in this method.
                            FormStart.FW[z2, 2] = rozdelenaradka[2].Replace("/", "\\");//cesta k souboru!
                            FormStart.FW[z2, 3] = rozdelenaradka[0];//interni ID firmwaru
                            // These are overwritten for every row, so the values from the last
                            // non-empty row are used later.
                            DPSID = rozdelenaradka[5];
                            FWID = rozdelenaradka[0];
                            //Najit soubory aktuálního FW
                            string kompletni_cesta = rozdelenaradka[2].Replace("/", "\\") + "RT_BOOTLDR\\";
                            string[] FoundFWOnDisk = Directory.GetFiles(kompletni_cesta, "*.bin");
                            slozkaFinalRT=FoundFWOnDisk[0];
                            Writelog("Nalezený FW #" + z2.ToString() + ": " + slozkaFinalRT);
                            z2++;
                        }
                    }
                    return true;
                }
                  else
                {
                    ShowError("Nebyl nalezen žádný FW!\r\nZkontrolujte napárování FW k výrobku: "+moduleid);
                    return false;
                }
        }

        /// <summary>
        /// Slouží pro otevření schématu výrobku z Průvodce
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            // Senders that are not a `PictureBox` are ignored. For a `PictureBox`, its
            // `ImageLocation` is handed to the shell, which opens it with its default application.
            PictureBox pictureBox = sender as PictureBox;
            if (pictureBox != null)
            {
                Process.Start(pictureBox.ImageLocation);
            }
        }

        /// <summary>
        /// Pockame na konkretni stav
        /// </summary>
        /// <param name="client"></param>
        /// <param name="plcAddr"></param>
        /// <param name="stateToWaitFor"></param>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor)
        {
            // Polls the statistics every 500 ms, with no timeout, until `EvalState` equals the
            // requested state. The calling thread stays blocked for the whole wait.
            PlcStatistics plcStats;
            do
            {
                client.GetPlcStatistics(plcAddr, out plcStats);
                string text = Convert.ToString(plcStats.EvalState);
                Thread.Sleep(500);
            }
            while (plcStats.EvalState != stateToWaitFor);
        }
        /// <summary>
        /// Pockame na konktréní stav
        /// </summary>
        /// <param name="client"></param>
        /// <param name="plcAddr"></param>
        /// <param name="stateToWaitFor"></param>
        /// <param name="stateToWaitFor2"></param>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)
        {
            // Same polling as the single-state overload, but it stops when either of the two
            // states is reached.
            PlcStatistics plcStats;
            do
            {
                client.GetPlcStatistics(plcAddr, out plcStats);
                string text = Convert.ToString(plcStats.EvalState);
                Thread.Sleep(500);
            }
            while (plcStats.EvalState != stateToWaitFor && plcStats.EvalState != stateToWaitFor2);
        }

        /// <summary>
        /// Metoda pro zápis textu do logu
        /// </summary>
        /// <param name="message"></param>
        private void Writelog(string message)
        {
            // Refreshes and pumps messages so the text appears while long blocking steps run on
            // the UI thread. The pump can also run other queued UI events before this method
            // returns.
            this.TbLog.Refresh();
            this.TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            this.TbLog.Refresh();
        }
        /// <summary>
        /// Same pattern as `Writelog`, but writes to the console box that receives the output of
        /// `CMDwrite`.
        /// </summary>
        private void Writeconsole(string message)
        {
            this.tBkonzole.Refresh();
            this.tBkonzole.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            this.tBkonzole.Refresh();
        }
        /// <summary>
        /// Metoda pro zápis zpráv do protokolu protokolu
        /// </summary>
        /// <param name="fce">modul která testuje Error,Voltages,Leakage...</param>
        /// <param name="message">ok, chyba, napětí...</param>
        /// <param name="Status">ok, error,warning</param>
        private void Writeprotocol(string fce, string message, string Status)
        {
            // Pads "fce: message" with spaces to 70 characters so the Status column lines up in
            // the Courier New protocol box. For example, "MAC: OK" (7 characters) gets 63 spaces.
            // Text longer than 70 makes `countspace` negative, so the loop adds nothing.
            this.TbLog.Refresh();
            string combined = fce + ": " + message;
            int countspace = 70 - combined.Length;
            string combinedtoprint = fce + ": " + message;
            for (int i = 0; i < countspace; i++)
            {
                combinedtoprint += " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + combinedtoprint + "|" + Status + "|\r\n");
            Application.DoEvents();
        }
        private void Evidence(string idvyrobku, TreeNode node)
        {
            // Registers the programmed board only when the pass has no error. It sends the serial,
            // order item, address id, the fixture setting "Kazeta", the user and `FWID`.
            if (!error)
            {
                datafromserver = (SERVER.SEND("midam_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + ADDRESSid + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru="+FWID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None));
                // Success requires the first reply line to equal "OK;" plus the serial exactly,
                // for example "OK;123456" for serial 123456.
                if (datafromserver[0] == "OK;"+DPSmainserialnumber)
                {
                    Writeprotocol("STA", "Deska byla úspěšně naprogramována, otestována a zaevidována.", "OK");
                    if (printlabel)
                    {
                        FormWhatDoNext tisk = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        tisk.ShowDialog();
                        // The button order differs from `ShowError`: here 1 means do not print and
                        // 3 prints. Every choice except 3 disables this prompt for the rest of the
                        // form's life.
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                printlabel = false;
                                break;
                            case 3:
                                string na = "Otestovano na: " + FormStart.kazetaNAME;
                                string nb = "PN: " + FormStart.moduleID + " ADR: ";
                                string nc = "";
                                string nd = FormStart.uzivatelJmeno;
                                string ne = DateTime.Now.ToString();
                                string nf = DPSmainserialnumber;
                                string ng = "DPSSN: " + DPSmainserialnumber;
                                string nh = "TESTED";
                                string ni = "1";
                                string nj = FormStart.printerNAME;
                                PrintLabelviamng protokol = new PrintLabelviamng();
                                protokol.Print(na, nb, nc, nd, ne, nf, ng, nh, ni, nj);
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
                    // A failed registration shows a warning and writes an ERROR protocol line, but
                    // it does not call `ShowError`. The `error` flag therefore stays false, and
                    // `EndTest` has already uploaded the results by this point.
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    Writeprotocol("FW", " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "ERROR");
                    node.Checked = false;
                    node.BackColor = Color.Red;
                }
            }
        }
        /// <summary>
        /// Metoda pro nahrání testovacího RT do výrobku
        /// </summary>
        private bool NahratTestRT(TreeNode node)
        {
            // Sends the value-4 mask write before looking up the firmware. The board query below
            // uses `FormStart.qrcode`, which `Start` copied into `DPSmainserialnumber`.
            MODBUS.MaskWriteFunction(1, 9, 255, 4, TbLog);
            if (FindFWs(FormStart.moduleID))
            {
                datafromserver = (SERVER.SEND("midam_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None));
                // The first reply line goes into the protocol's status column as it is.
                Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
                // The codes are tested with `Contains` in the order 1, 2, 3, 4, 5, 6, then any
                // "error;". Codes 2 and 3 let the operator release the board and continue; every
                // other error code stops the step. A reply without "error;" goes straight to the
                // upload.
                if (datafromserver[0].Contains("error;1"))
                {
                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                    return false;
                }
                else
                {
                    if (datafromserver[0].Contains("error;2"))
                    {
                        // Yes sends a release request, and the upload continues only if that reply
                        // contains "OK". No, or a reply without "OK", stops the step through
                        // `ShowError`.
                        DialogResult result3 = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", System.Windows.Forms.MessageBoxButtons.YesNo);
                        if (result3 == DialogResult.Yes)
                        {
                            string[] datafromserver2 = (SERVER.SEND("midam_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None));
                            TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserver2[0]+"\r\n");
                            if(datafromserver2[0].Contains("OK"))
                            {
                                //deska byla někým jiným uvolněna
                            }
                            else
                            {
                                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver2[0]);
                                return false;
                            }
                        }
                        else
                        {
                            ShowError(datafromserver[0].Replace("error;", ""));
                            return false;
                        }
                    }
                    else if (datafromserver[0].Contains("error;3"))
                    {
                        // Same release flow as code 2, but the protocol line here logs the
                        // original reply instead of the release reply.
                        DialogResult result3 = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", System.Windows.Forms.MessageBoxButtons.YesNo);
                        if (result3 == DialogResult.Yes)
                        {
                            string[] datafromserver2 = (SERVER.SEND("midam_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None));
                            TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserver[0].Replace("error;", "") + "\r\n");

                            if (datafromserver2[0].Contains("OK"))
                            {
                                //Desku uvolnil uživatel sám 
                            }
                            else
                            {
                                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver2[0]);
                                return false;
                            }
                        }
                        else
                        {
                            ShowError(datafromserver[0].Replace("error;", ""));
                            return false;
                        }
                    }
                    else if (datafromserver[0].Contains("error;4"))
                    {
                        ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                        return false;
                    }
                    else if (datafromserver[0].Contains("error;5"))
                    {
                        ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                        return false;
                    }
                    else if (datafromserver[0].Contains("error;6"))
                    {
                        ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                        return false;
                    }
                    else if (datafromserver[0].Contains("error;"))
                    {
                        ShowError(datafromserver[0].Replace("error;", ""));
                        return false;
                    }
                    //pomocí JLINK nahrát RT
                    //ADR: 0x60000000 m7
                    string error_code="1";
                    bool uploadResult = UploadJLINK("U1", "0x60000000");
                    Writelog("Odpojení napájení.");
                    // The output is switched off after the upload whatever its result, followed by
                    // a 1 s pause. The ping step in `Test` switches it back on.
                    MODBUS.MaskWriteFunction(1, 9, 255, 0, TbLog);
                    Thread.Sleep(1000);
                    if (uploadResult)
                    {
                        Writelog("Proběhlo nahrání testovacího RT");
                        node.Checked = false;
                        node.BackColor = Color.LightGreen;
                        return true;
                    }
                    else//test nevyhověl!
                    {
                        Writelog("error: Nepodařilo se nahrát RT.\n\r error code:" + error_code + " -> Opakovat");
                        node.Checked = false;
                        node.BackColor = Color.Red;
                        ShowError("Nepodařilo se nahrát RT.");
                        return false;
                    }
                }

            }
            else
            {
                // `FindFWs` has already called `ShowError` on this path, so the guard in
                // `ShowError` ignores this second call.
                ShowError("Nepodařilo se nahrát RT");
                return false;
            }
        }
        /// <summary>
        /// Nahrani programu do procesoru za pomoci jlink a prislusneho cmd
        /// </summary>
        /// <param name="oznaceniprocesoru">M4, M7</param>
        /// <param name="startaddress"> start adresa pameti pro nahrani programu</param>
        /// <returns>vraci true pokud je nahrani uspesne</returns>
        public bool UploadJLINK(string oznaceniprocesoru, string startaddress)
        {
            // The project folder is the one holding `jlink.lastfirmware`, and the first .jflash
            // file found there is used. Both files are copied over any earlier copies in the temp
            // folder, and the upload runs from the copies. The result is true only when `exitcode`
            // is 0.
            JLINK jlink = new JLINK();
            jlink.FoundFW(oznaceniprocesoru, @"\RT_BOOTLDR\");
            string slozkasprojektem = Path.GetDirectoryName(jlink.lastfirmware);
            string[] projektydocasne = Directory.GetFiles(slozkasprojektem, "*.jflash");
            string projektydocasneNAZEV = "";
            // Without a project file the method logs the folder and returns false, and no copy or
            // upload takes place.
            if (projektydocasne.Length == 0)
            {
                Writelog("Nebyl nalezen projekt ve složce " + slozkasprojektem);
                return false;
            }
            else
            {
                projektydocasneNAZEV = Path.GetFileName(projektydocasne[0]);
                Writelog("Byl nalezen projekt."+projektydocasneNAZEV);
                File.Copy(jlink.lastfirmware, "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(jlink.lastfirmware), true);
                File.Copy(projektydocasne[0], "C:\\Pracovni\\AT\\Tempfiles\\" + projektydocasneNAZEV, true);
                jlink.UploadCMD("C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(projektydocasneNAZEV), "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(jlink.lastfirmware), startaddress);

                if (jlink.exitcode == 0)
                {
                    return true;
                } else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Ping the module
        /// </summary>
        /// <param name="ipaddress">IP adresa modulu</param>
        private bool PingModule(string ipaddress)
        {
            //Pingne to
            Ping pingSender = new Ping();
            // Makes up to 12 attempts and returns true on the first success. Each attempt is one
            // `Send` plus a 1 s sleep, so the worst case is about 12 × (ping timeout + 1 s). The
            // log numbers the attempts 0 to 11.
            for (int i = 0; i < 12; i++)
            {
                PingReply reply = pingSender.Send(ipaddress);
                Writelog("ping " + i+"x");
                Thread.Sleep(1000);
                if (reply.Status == IPStatus.Success)
                {
                    Writelog("ping Success");
                    return true;
                }
            }
            return false;
        }

        private bool setMAC(TreeNode node)
        {
            // Connects and logs in to the board over TCP, then gets the MAC from the server and
            // sends it to the board.
            mac = "";
            try
            {
                this.client.Connect((IConnectionParameters)new TcpConnectionParameters("192.168.1.10", 12346, false));
                Writelog("PLC je připojené.");
                TimeSpan timeSpan = new TimeSpan(0, 0, 0, 45);
                this.client.ChangeTimeouts(timeSpan, timeSpan);
                this.client.Login((byte)1, "admin", "rw", "", (byte)10);
                datafromserver = (SERVER.SEND("midam_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None));
                rozdelenaradka = datafromserver[1].Split(new Char[] { ';' });
                //pokud pole obsahuje i MAC adresu
                if ((rozdelenaradka.Length == 8) && (rozdelenaradka[7] != ""))
                {
                    string[] casti = rozdelenaradka[7].Split(new Char[] { '~' });
                    mac = casti[0];
                    Writelog("DPS: " + DPSmainserialnumber + " Již obsahuje MAC adresu: " + mac);
                }
                else//nová mac adresa se musí přidělit
                {
                    mac = (SERVER.SEND("midam_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_vyrobku=" + FormStart.moduleID, ""));
                    Writelog(" Pro DPS: " + DPSmainserialnumber + " byla vygenerována nová mac adresa: " + mac);
                }
                // The MAC must be plain hex without a prefix. For example, "A1B2C3D4E5F6" parses
                // to 0xA1B2C3D4E5F6, and any non-hex character throws `FormatException`. The value
                // is sent twice, each time followed by a 3 s wait.
                this.client.SetMacAddress((byte)1, ulong.Parse(mac, NumberStyles.AllowHexSpecifier));
                System.Threading.Thread.Sleep(3000);
                this.client.SetMacAddress((byte)1, ulong.Parse(mac, NumberStyles.AllowHexSpecifier));
                System.Threading.Thread.Sleep(3000);
                Writelog("Proběhlo nastavení mac adresy: " + mac);
                Writeprotocol("MAC", "Proběhlo nastavení mac adresy: " + mac, "OK");
                node.BackColor = Color.LightGreen;
                return true;

                    }
            catch
            {
                Writelog("Nepodařilo se připojit k PLC.");
                ShowError("Nebylo možné se připojit!");
                Writeprotocol("MAC", "Neproběhlo nastavení mac adresy: " + mac, "ERROR");
                node.BackColor = Color.Red;
                return false;
            }
        }

        /// <summary>
        /// Zkrat jehlou na DPS s odpojením a opětovným připojením napájení
        /// </summary>
        private void ShowShortcut()
        {
            #region SHORTCUT
            // Switches the output off, pulses register 11 once and shows the instruction dialog.
            // After the dialog it always waits 10 s, whatever button was pressed, then switches
            // the output on with the value-4 write. A further pulse and about 6 s of waiting
            // follow.
            MODBUS.MaskWriteFunction(1, 9, 255, 0, TbLog);
            MODBUS.WriteFunction(1, 11, 3840, TbLog);
            Thread.Sleep(100);
            MODBUS.WriteFunction(1, 11, 0, TbLog);
            Thread.Sleep(100);
            FormWhatDoNext frm = new FormWhatDoNext("Proveďte zkrat jehlou na DPS a vyčkejte na rozsvícení LED.\r\n Po pípnutí odstraňte jehlu  - nesmí žádná led blikat!", "", "", "Provedu zkrat do 10 s.", "Zavřít", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, @"L:\WORK-Elektro\ISO\VYROBKY\8000\PN8249\automat\zkrat.jpg");
            frm.ShowDialog();
            Thread.Sleep(10000);
            MODBUS.MaskWriteFunction(1, 9, 255, 4, TbLog);
            Thread.Sleep(3000);
            MODBUS.WriteFunction(1, 11, 3840, TbLog);
            Thread.Sleep(100);
            MODBUS.WriteFunction(1, 11, 0, TbLog);
            Thread.Sleep(100);
            Thread.Sleep(3000);
            #endregion
        }
        private void UploadLockingprogram(string serialport)
        {
            // The port must be "COM" followed by digits, case-insensitively: "com7" passes, "COM"
            // fails, and null becomes "" and fails. Only such a value is concatenated into the
            // command line.
            if (!Regex.IsMatch(serialport ?? "", @"^COM\d+$", RegexOptions.IgnoreCase)) { ShowError("Neplatný sériový port: " + serialport); return; }
            //nahrání lockovací utility do paměti OCRAM
            string result = CMDwrite("sdphost -t 8000 -p " + serialport + ",115200 -j -- write-file 539001344 ./ivt_flashloader.bin");
            if (!result.Contains("write-file")) {ShowError("CMD error \r\n" + result); return; }
            if (!result.Contains("HAB disabled")) {ShowError("CMD error \r\n" + result);  return; }
            //start nahraného programu
            result = CMDwrite("sdphost -t 50000 -p " + serialport + ",115200 -j -- jump-address 539001344");
            if (!result.Contains("jump-address")) { ShowError("CMD error\r\n" + result);}
            if (!result.Contains("HAB disabled")) { ShowError("CMD error\r\n" + result); return; }
            //overení že jsou efusy úplně před nastavením prázdné
            result = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 0");
            if (!result.Contains("0 (0x0) Success.")) { ShowError("CMD error\r\n" + result); return; }
            result = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 1");
            if (!result.Contains("0 (0x0) Success.")) { ShowError("CMD error\r\n" + result); return; }
            result = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 2");
            if (!result.Contains("0 (0x0) Success.")) { ShowError("CMD error\r\n" + result); return; }
        }

        private void LockJTAG(string serialport, TreeNode node)
        {
            // An invalid port jumps to the final label, which only unchecks the node.
            if (!Regex.IsMatch(serialport ?? "", @"^COM\d+$", RegexOptions.IgnoreCase))
            {
                ShowError("Neplatný sériový port: " + serialport);
                goto start;
            }
            // The first reply line is split on ';'. Field 0 must contain "OK" in any case, and
            // field 1 is the password text. Field 1 is read before the OK check, so a reply
            // without ';' throws `IndexOutOfRangeException`.
            datafromserver = (SERVER.SEND("midam_vyroba/dps_info.php?type=prirad_heslo&pn_finalniho_vyrobku="+FormStart.moduleID+"&vyrobni_cislo_dps="+DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None));
            //zpracování výstupu z dotazu ohledně hesla
            string hesloDec = "";
            string hesloHex = "";
            string efuse6 = "";
            string efuse32 = "";
            string[] hesloArray = datafromserver[0].Split(new string[] { ";" }, StringSplitOptions.None);
            hesloDec = hesloArray[1];
            Writelog("Hash from management received");
            //vypnutí JTAG
            if (hesloArray[0].ToUpper().Contains("OK"))
            {
                // Each ASCII byte becomes lowercase hex without zero-padding. `Encoding.ASCII`
                // turns non-ASCII characters into '?' (0x3F), so every byte is at most 0x7F.
                // Printable characters give two digits each, for example "ABCDEFG" gives
                // "41424344454647".
                Byte[] bytes = Encoding.ASCII.GetBytes(hesloDec);
                foreach (Byte singlebyte in bytes)
                {
                    hesloHex = hesloHex + singlebyte.ToString("x");
                }
            }
            else
            {
                ShowError("Prideleni hash z managementu - ERROR");
                goto start;
            }

            // Needs at least 14 hex digits, which is seven printable characters; fewer throws
            // `ArgumentOutOfRangeException`. With "ABCDEFG", `efuse32` is "44454647" and `efuse6`
            // is "00414243". `efuse6` is programmed into word 33.
            efuse32 = hesloHex.Substring(6, 8);
            efuse6 = "00" + hesloHex.Substring(0, 6);
            Writelog("Lower HASH prepared");
            Writelog("Upper HASH prepared");
            // Each programming step runs only if the one before returned the success text. A
            // failure calls `ShowError`, skips all later fuse writes and leaves the node colour
            // unchanged.
            string result = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-program-once 6 04400000");
            if (!result.Contains("0 (0x0) Success.")) {ShowError("CMD error"); }
            else
            {
                Writeprotocol("LOCK", "Proběhlo uzamčení JTAG", "OK");
                //zápis hesla
                result = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-program-once 32 " + efuse32, true);
                if (!result.Contains("0 (0x0) Success.")) { ShowError("CMD error"); }
                else
                {
                    result = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-program-once 33 " + efuse6, true);
                    if (!result.Contains("0 (0x0) Success.")) { ShowError("CMD error"); }
                    else
                    {
                        //overení hesla
                        result = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 6");
                        if (!result.Contains("0 (0x0) Success.")) { ShowError("CMD error"); }
                        else
                        {
                            // Checks the read-back by converting the written hex to decimal and
                            // searching the output for that number. For example, "44454647"
                            // becomes "1145390663". Since every byte is at most 0x7F, the leading
                            // hex digit is at most 7 and the `Int32` stays positive.
                            string check_int_32 = Convert.ToString(Convert.ToInt32(efuse32, 16), 10);
                            Writelog("overeni efuse 32");
                            result = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 32", true);
                            if (!result.Contains(check_int_32)) { ShowError("CMD error overeni"); }
                            else
                            if (!result.Contains("0 (0x0) Success.")) { ShowError("CMD error"); }
                            else
                            {
                                // The "00" prefix makes this eight digits. For example, "00414243"
                                // becomes "4276803".
                                string check_int_33 = Convert.ToString(Convert.ToInt32(efuse6, 16), 10);
                                Writelog("overeni efuse 33");
                                result = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-read-once 33", true);
                                if (!result.Contains(check_int_33)) { ShowError("CMD error overeni"); }
                                else
                                if (!result.Contains("0 (0x0) Success.")) { ShowError("CMD error"); }
                                else
                                {
                                    //odemčení UART
                                    result = CMDwrite("blhost -t 50000 -p " + serialport + ",115200 -j -- efuse-program-once 0 00000040");
                                    if (!result.Contains("0 (0x0) Success.")) { ShowError("CMD error"); }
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
            // Every path reaches this label, including an invalid port or a rejected password, so
            // the node always ends unchecked.
            start: node.Checked = false;
        }
        /// <summary>
        /// Metoda pro provedení CMD příkazu
        /// </summary>
        /// <param name="arguments">příkaz</param>
        /// <param name="hideSecret">nezapisovat příkaz a výstup do logu</param>
        private string CMDwrite(string arguments, bool hideSecret = false)
        {
            // Runs the command line through cmd.exe by writing it to standard input, then closing
            // input so the shell exits after that one line. Relative file names in the command
            // resolve against the working folder set below.
            Process process = new Process();
            process.StartInfo.FileName = "CMD.exe";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.ErrorDialog = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.WorkingDirectory = "C:/Pracovni/AT/Tempfiles/zamykani_JTAGu_iMX_RT/";
            string Result = "";
            process.Start();
            Writelog("CMDwrite write " + (hideSecret ? "(skryto)" : arguments));
            process.StandardInput.WriteLine(arguments);
            process.StandardInput.Flush();
            process.StandardInput.Close();
            // Standard error is read asynchronously, but no handler is attached in this code, so
            // stderr text is not part of the returned string.
            process.BeginErrorReadLine();
            // Waits up to 10 s for exit. `ReadToEnd` then blocks until the shell closes stdout, so
            // commands with longer tool timeouts are still waited for.
            process.WaitForExit(10000);
            // The returned text is the shell's whole stdout: its banner and the echoed command
            // line as well as the tool output. Callers' substring checks search all of it. With
            // `hideSecret`, this text is returned but not shown in the console.
            Result = process.StandardOutput.ReadToEnd();
            if (!hideSecret)
            {
                Writeconsole(Result);
            }
            return Result;
        }

    }
}
