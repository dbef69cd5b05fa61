/*
 * Tests one board per pass: Start reads its serial from a QR dialog, prepares the LAN SCPI supply
 * and, after the operator confirms the fixture, calls Test, which runs tree nodes 0 to 11 in order
 * while each is checked. Steps drive the board over STLinkport through function_UCA, measure with
 * spektrak and report to SERVER, writing to a log box and a fixed-width protocol box. The first
 * failure goes through ShowError, which unchecks every node so later steps are skipped and sets
 * the flag EndTest uploads. EndTest's dialog decides whether Start loops or the window closes.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Modbus_Poll_CS;
using scpioverlan;
using sadev;

namespace AutoTester3
{
    public partial class FormR3_WKEY : Form
    {
        /// <summary>
        /// Looks up configuration values by key; this form reads MasterCOM, MasterBaudrate,
        /// STLinkport, RigolDP832AIP, SilabUSB and Kazeta through it.
        /// </summary>
        private FindSettings findsetting = new FindSettings();
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        /// <summary>
        /// Single gateway for all server traffic here: service counter, protocol and log upload,
        /// firmware lists, board registration, RF address allocation and spectrogram upload.
        /// </summary>
        private SendDataToServer SERVER = new SendDataToServer();

        /// <summary>
        /// Serial link to the test firmware on the board, opened by the constructor at 115200 baud,
        /// 8 data bits, no parity, one stop bit. Every UCA command and the raw ReadExisting checks
        /// in Test, TestKeys and LowPowerMode share it, so text left by one step is seen by the
        /// next unless it is flushed.
        /// </summary>
        private SerialPort STLinkport = new SerialPort();
        /// <summary>
        /// LAN SCPI power supply; channel 1 feeds the board, Test switches its output off and on to
        /// restart the board after uploads, and LowPowerMode reads power from it.
        /// </summary>
        private LANSCPI RIGOLDP832A = new LANSCPI();
        /// <summary>
        /// Opened in the constructor with the MasterCOM settings and closed in Form_Closed.
        /// </summary>
        private modbus MODBUSMASTER = new modbus();
        private ushort[] values = new ushort[1];
        /// <summary>
        /// CreateLabel offers a label print only while this is true; declining or closing that
        /// dialog sets it false, and as a field it stays false for later boards handled in the same
        /// window.
        /// </summary>
        private bool printlabel = true;
        
        /// <summary>
        /// Board serial scanned in Start; it keys the server requests, the label texts and the
        /// protocol and log uploads.
        /// </summary>
        private String DPSmainserialnumber;
        private String DPSname;
        /// <summary>
        /// Set by FindFWs from the last non-empty row of the firmware list and sent by UploadChip
        /// in the availability check.
        /// </summary>
        private String DPSID;
        private String addressID;
        private String FWNAME;
        /// <summary>
        /// UploadChip appends the id of each uploaded firmware followed by a comma, Start clears it
        /// for every board, and CreateLabel strips the last comma before sending.
        /// </summary>
        private String FWID;
        /// <summary>
        /// RF address as hex digits without the 0x prefix, set by SETRFAddress.
        /// </summary>
        private string RFaddress;
        /// <summary>
        /// Last server reply split into lines; several methods overwrite it, so each read of
        /// element 0 depends on the SEND just before it.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;
        /// <summary>
        /// Reset to false by Test and set true by the first ShowError; while true, further
        /// ShowError calls do nothing, and EndTest sends it with the protocol and log.
        /// </summary>
        private bool error;
        private string RDP = "";

        /// <summary>
        /// Sweep settings for CreateSpectrogram, also sent to the server with the samples; center
        /// 2.0125e9 and span 3.975e9 cover 2.0125e9 − 1.9875e9 = 25 MHz up to 2.0125e9 + 1.9875e9 =
        /// 4 GHz.
        /// </summary>
        private double 	center = 2.0125e9;
        private double	span = 3.975e9;
        private double	RBW = 100e3;
        private string 	mode = "rx";
        /// <summary>
        /// Sample buffer passed by ref to the analyser; saGetMax5ChBW and Spektrum both fill it,
        /// and CreateSpectrogram uploads whatever the later of them left.
        /// </summary>
        private float[] spectrogram = null;

        /// <summary>
        /// Connected and configured in Test before calibration and closed in EndTest.
        /// </summary>
        sadev.SAdev spektrak = new SAdev();
        /// <summary>
        /// Scratch holder for the raw reply in the register and read helpers.
        /// </summary>
        String pom1 = "";
        /// <summary>
        /// Best point found by TestRFCalibrate: frequency in Hz, calibration value and level in
        /// dBm; -1 and -200 are the starting values before any measurement, and
        /// TestWriteRFcalibration writes calibrationfinal to the board.
        /// </summary>
        float frekvencefinal = 0;
        int calibrationfinal = -1;
        float amplitudefinal = -200;

        private delegate void BarCodeEnd();

        /// <summary>
        /// Opens both serial ports before Form_Load runs Start; Convert.ToInt32 throws if the
        /// MasterBaudrate setting is not a whole number, and opening either port throws if it is
        /// missing or busy.
        /// </summary>
        public FormR3_WKEY()
        {
            this.InitializeComponent();
            MODBUSMASTER.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
            OpenCommunicationwithmodule();
        }

        /// <summary>
        /// Session loop, one board per pass and restarted by goto: scan the serial, check it, wait
        /// for the fixture, run Test, then act on the last dialog answer.
        /// </summary>
        private void Start()
        {
            // The label sits after the counter declaration, so jumps back keep pomcounter; with
            // the limit of 2 an empty scan is repeated twice, giving three scans in all before the
            // window closes.
            int pomcounter = 0; StartFromBegining:
            BtInfo.Visible = false;
            // Cleared per board so CreateLabel only reports firmware uploaded for this board.
            FWID = "";
            SERVER.CREATEPROTOCOLANDLOG(TbLog,TbProtokol);

            // Re-checks and greys every node, undoing what the previous pass and ShowError
            // unchecked, so every step runs again for a new board.
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = true; 
                node.BackColor = Color.LightGray;
            }
            treeView1.SelectedNode = null;
            treeView1.Refresh();

            this.Text = FormStart.moduleNAME;
            // Picture lookup is pointed at the upper right panel, the one that also holds the
            // hidden BtInfo button.
            findpic.FIND(@"automat", splitContainer5.Panel2, this.Name);

            // Only an exception from StartTestRigol closes the window here; a supply that answers
            // with the wrong identity is just logged and reported, and the session goes on.
            try { StartTestRigol(); }//spustění zdroje
            catch (Exception ex) { MessageBox.Show("Power source RigolDP832 not connected!\r\n" + ex.Message); this.Close(); return; }
            // Cleared before the dialog so a scan left from the previous board cannot be reused;
            // if the dialog sets nothing, the null is caught below as a failed scan.
            FormStart.qrcode = null;
            FormQRCode formqrcode = new FormQRCode("Načti DPS");
            formqrcode.ShowDialog();

            DPSmainserialnumber = FormStart.qrcode;
            // Padding is for the protocol line only: a scan of 42 is written as 000042, while the
            // field keeps the raw text, so the 000000 check below matches only a literal 000000
            // scan.
            Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6,'0'));
            if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000")
            {
                //Nepodařilo se načíst sériové číslo zařízení
                if (pomcounter < 2)
                {
                    pomcounter++;
                    goto StartFromBegining;
                }
                this.Close();
                return;
            }
            else
            {
                // Integer division rounds the module id down to thousands, for example 1234 / 1000
                // * 1000 = 1000; Convert.ToInt16 throws for an id that is not a number or is above
                // 32767.
                string directorykazety = "L:\\WORK-Elektro\\ISO\\VYROBKY\\" + (Convert.ToInt16(FormStart.moduleID) / 1000 * 1000).ToString() + "\\PN" + FormStart.moduleID + "\\automat\\02_dip_switch_2_on.jpg";

                FormWhatDoNext formwhatdonext = new FormWhatDoNext("Vložte DPS do fixtury.", "", "", "DPS vložena", "Zavřít", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                formwhatdonext.ShowDialog();
                // Answers 1, 2 and 3 all start Test; answer 4 clears FormStart.work and closes.
                switch (FormStart.returnvalue)
                {
                    case 1:
                    case 2:
                    case 3: this.Test(); break;

                    case 4: FormStart.work = ""; this.Close(); break;
                    default:
                        break;
                }
                
            }

            // Test ends in EndTest, whose own dialog overwrites FormStart.returnvalue, so these
            // checks act on that later answer: 1 starts the next board, 2 sets work to mechanical
            // and closes, 3 clears work and closes, 4 clears work and keeps the window.
            if (FormStart.returnvalue == 1) goto StartFromBegining;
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
            if (FormStart.returnvalue == 4) FormStart.work = "";
        }

        /// <summary>
        /// Runs the steps in node order 0 to 11, each only if its node is still checked; steps
        /// uncheck their own node, and ShowError unchecks all of them, so after the first failure
        /// only the step already running finishes. Node 12 has no branch here; EndTest uploads the
        /// protocol and log whatever its state.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            // Reset so the first failure of this board gets its own dialog and protocol line in
            // ShowError.
            error = false;

            // FindFWs is called only here, so FormStart.FW is refreshed for this module only when
            // node 0 runs; the uploads for nodes 1 and 8 search the same table.
            if (treeView1.Nodes[0].Checked)
            {
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Thread.Sleep(1000);
                FindFWs(FormStart.moduleID);
                Writelog("UploadChip FW - bootloader");
                // Designation U1a is matched by substring against column 0 of each firmware row.
                UploadChip("U1a", treeView1.Nodes[0]);
                // Power cycle: output off for 2 s, on again for 2 s, then ReadExisting takes
                // whatever the board has printed since; only a RUN in that text is logged, and its
                // absence does not fail the step.
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                Thread.Sleep(2000);

                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Thread.Sleep(2000);

                string pomstringbootloadready = STLinkport.ReadExisting();

                if (pomstringbootloadready.Contains("RUN"))
                {
                    Writelog("Bootloader RUN - OK");
                }
            }

            // Test firmware is confirmed by a second power cycle; the text the board printed must
            // contain READY, otherwise ShowError stops the remaining steps.
            if (treeView1.Nodes[1].Checked)
            {
                Writelog("UploadChip FW - test");
                UploadChip("U1b", treeView1.Nodes[1]);
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                Thread.Sleep(2000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Thread.Sleep(2000);
                
                string pomstringUCAready = STLinkport.ReadExisting();

                if (pomstringUCAready.Contains("READY"))
                {
                    Writelog("Test aplication READY - OK");
                }
                else
                {
                    ShowError("Test aplication READY - ERROR");
                }
            }

            // The analyser must connect and accept SAConfig before calibration; either failure
            // goes through ShowError, which unchecks nodes 3 onward so the steps that need
            // calibration are skipped.
            if (treeView1.Nodes[2].Checked)
            {
                Writelog("SA44A init");
                if (spektrak.Connect() != true)//nepodařilo se připojit spektrální analyzér
                {
                    Writelog("ERROR not possible open spectrum analyser on USB");
                    string dlgtext = "Spectrum analyser is not connected on USB";
                    string dlgcaption = "Unable to connect to USB devicec.";
                    MessageBoxButtons dlgbuttons = MessageBoxButtons.OK;
                    MessageBoxIcon dlgicon = MessageBoxIcon.Hand;
                    DialogResult dlgresult = MessageBox.Show(dlgtext, dlgcaption, dlgbuttons, dlgicon);
                    ShowError(dlgtext);
                }
                else
                {
                    Writelog("Spectrum analyser found: " + spektrak.DevInfo());
                    if (spektrak.SAConfig() !=true)
                    {
                        Writelog("ERROR not possible configure spectrum analyser");
                        ShowError("Not possible configure spectrum analyser!");
                    }
                    else
                    {
                        // The return value is not used here; TestRFCalibrate colours and unchecks
                        // the node itself.
                        TestRFCalibrate(treeView1.Nodes[2]);
                    }

                }

            }
            if (treeView1.Nodes[3].Checked)
            {
                // TestWriteRFcalibration already coloured the node and called ShowError on
                // failure, so the ShowError in this branch has no effect once error is true.
                if (TestWriteRFcalibration(treeView1.Nodes[3]))
                {
                    treeView1.Nodes[3].Checked = false;
                    treeView1.Nodes[3].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[3].Checked = false;
                    treeView1.Nodes[3].BackColor = Color.Red;
                    ShowError("TestWriteRFcalibration - ERROR");
                }
            }
            if (treeView1.Nodes[4].Checked)
            {
                // TestRFChannelUsage marks the node red and calls ShowError itself at every
                // failing limit.
                if (TestRFChannelUsage(treeView1.Nodes[4]))
                {
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.LightGray;
                }
            }
            if (treeView1.Nodes[5].Checked)
            {
                // TestKeys blocks until all four keys are seen or the operator reports a fault.
                TestKeys(treeView1.Nodes[5]);
                
            }
            if (treeView1.Nodes[6].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[6];
                // The server-side failures of SETRFAddress return false without ShowError, so the
                // ShowError here is what stops the later steps in those cases.
                if (SETRFAddress(treeView1.Nodes[6]) == true)
                {
                    treeView1.Nodes[6].Checked = false;
                    treeView1.Nodes[6].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[6].Checked = false;
                    treeView1.Nodes[6].BackColor = Color.Red;
                    ShowError("SET RFaddress - ERROR");
                }
            }
            if (treeView1.Nodes[7].Checked)
            {
                // LowPowerMode calls ShowError itself when a reading is out of range; this branch
                // only sets the node colour.
                if (LowPowerMode(treeView1.Nodes[7]) == true)
                {
                    treeView1.Nodes[7].Checked = false;
                    treeView1.Nodes[7].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[7].Checked = false;
                    treeView1.Nodes[7].BackColor = Color.Red;
                }
            }
            if (treeView1.Nodes[8].Checked)
            {
                Writelog("UploadChip FW - final");
                // Final firmware, designation U1c, goes through the same upload as U1a and U1b but
                // with no power cycle or readiness check afterwards.
                UploadChip("U1c", treeView1.Nodes[8]);

            }
            if (treeView1.Nodes[9].Checked)
            {
                TestLED(treeView1.Nodes[9]);
            }
            if (treeView1.Nodes[10].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[10];
                CreateSpectrogram(treeView1.Nodes[10]);
            }
            if (treeView1.Nodes[11].Checked)
            {
                CreateLabel(FormStart.moduleID, treeView1.Nodes[11]);
                // DoEvents lets the tree repaint before EndTest opens its modal dialog.
                treeView1.Refresh(); Application.DoEvents(); // aktualizace zobrazení
            }

            // EndTest runs after a failure as well, so protocol and log are always uploaded and
            // the supply output switched off.
            EndTest();
            treeView1.Refresh(); Application.DoEvents();
        }

        /// <summary>
        /// Uploads protocol and log tagged with the error flag, closes the analyser and switches
        /// channel 1 off before asking how to continue; the answer stays in FormStart.returnvalue
        /// for Start.
        /// </summary>
        private void EndTest()
        {
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text,error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text,error);
            spektrak.Close();
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            FormWhatDoNext formwhatdonext = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            formwhatdonext.ShowDialog();
        }

        /// <summary>
        /// Reports the board as programmed by sending its serial, order item, fixture, user and
        /// firmware ids; only an exact OK reply leads to the success line and the label offer.
        /// </summary>
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            // The trailing comma of FWID is removed: "7,9," is sent as "7,9", and an empty FWID is
            // sent empty.
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + this.DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + this.addressID + "&id_fixtury=" + this.findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + (this.FWID.Length > 0 ? this.FWID.Remove(this.FWID.Length - 1, 1) : this.FWID), "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The first reply line must equal OK; followed by this board's serial exactly; any
            // other text, including extra characters, counts as a failed assignment.
            if (datafromserver[0] == "OK;" + this.DPSmainserialnumber)
            {
                Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");
                if (printlabel == true)
                {
                    FormWhatDoNext formwhatdonext = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                    formwhatdonext.ShowDialog();
                    // Answer 1 declines and stops later offers, 3 prints a label with ten
                    // positional fields in the order Print takes them, and any other answer also
                    // stops later offers.
                    switch (FormStart.returnvalue)
                    {
                        case 1: this.printlabel = false;
                            break;

                        case 3:
                            string r0 = "Otestováno";
                            string r1 = "PN:" + FormStart.moduleID;
                            string r2 = "DPS SN:" + this.DPSmainserialnumber;
                            string r3 = FormStart.uzivatelJmeno;
                            string r4 = DateTime.Now.ToString();
                            string r5 = this.DPSmainserialnumber;
                            string r6 = "DPS " + this.DPSmainserialnumber;
                            string r7 = "Tested";
                            string r8 = "1";
                            string r9 = FormStart.printerNAME;
                            PrintLabelviamng tisk = new PrintLabelviamng();
                            tisk.Print(r0, r1, r2, r3, r4, r5, r6, r7, r8, r9);
                            this.printlabel = true;
                            break;
                        default:
                            this.printlabel = false;
                            break;
                    }

                }

            }
            else
            {
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
            }
            // The node is unchecked on success and failure alike.
            node.Checked = false;
        }

        /// <summary>
        /// Acts only on the first failure per Test run: asks whether to print an error label,
        /// writes one protocol line, unchecks every node so Test skips the rest, and sets error;
        /// later calls do nothing until Test resets error.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (error == false)
            {
                FormWhatDoNext formwhatdonext = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                formwhatdonext.ShowDialog();
                switch (FormStart.returnvalue)
                {
                   
                    case 1:
                        // The message is split over two label lines of 60 and 70 characters:
                        // padding to 130 first means a 45-character message gives its text plus 15
                        // spaces in r1 and 70 spaces in r2; text past character 130 is not
                        // printed.
                        chyba = chyba.PadRight(130, ' ');
                        string r0 = "ERROR: ";
                        string r1 = (chyba + "".PadLeft(60, ' ')).Substring(0, 60);
                        string r2 = (chyba + "".PadLeft(70, ' ')).Substring(60, 70);
                        string r3 = FormStart.uzivatelJmeno;
                        string r4 = DateTime.Now.ToString();
                        string r5 = this.DPSmainserialnumber;
                        string r6 = this.DPSmainserialnumber;
                        string r7 = "ERROR";
                        string r8 = "1";
                        string r9 = FormStart.printerNAME;
                        PrintLabelviamng tisk = new PrintLabelviamng();
                        tisk.Print(r0, r1, r2, r3, r4, r5, r6, r7, r8, r9);
                        break;
                    case 3:
                        break;
                    // Answer 4 shows FormShowDefects modally; answer 3 and any other answer only
                    // skip printing.
                    case 4:
                        AT.FormShowDefects formshowdefects = new AT.FormShowDefects();
                        formshowdefects.ShowDialog();
                        break;
                    default:
                        
                        break;
                }
              
                // After answer 1, chyba holds the 130-character padded text, so the protocol line
                // carries its trailing spaces.
                Writeprotocol("TEST", " ERROR: " + chyba, "");
                // Unchecking all nodes is what makes Test skip every later step.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }
        }
         
        //Fw na deskymoduly
        private void FindFWs(string moduleid)
        {
            //vytvorit request a stáhnou se data z databaze
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            //natvrdo pro testovani
            datafromserver[0] = "";

            // Fills FormStart.FW with one row per non-empty reply line; because the first reply
            // line was blanked above, it is left out of both the count and the loop.
            Int32 pom = 0;
            // Rows are sized to the non-empty lines so pom indexes them densely: lines "", "a",
            // "", "b" give two rows.
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];
            foreach (string datafromserveritem in datafromserver)//rozdelit data z databaze podle radku
            {
                if (datafromserveritem != "")
                {
                    // Each line needs at least seven semicolon-separated fields or indexing
                    // throws; field 4 goes to column 0 (matched against the designation), field 3
                    // to column 1 (matched against processor type), field 2 with slashes turned to
                    // backslashes to column 2 and field 0 to column 3. DPSname and DPSID end up
                    // from the last row.
                    rozdelenaradka = datafromserveritem.Split(';');
                    FormStart.FW[pom, 0] = rozdelenaradka[4];
                    FormStart.FW[pom, 1] = rozdelenaradka[3];
                    FormStart.FW[pom, 2] = rozdelenaradka[2].Replace("/", @"\");
                    FormStart.FW[pom, 3] = rozdelenaradka[0];
                    DPSname = rozdelenaradka[6];
                    DPSID = rozdelenaradka[5];
                    pom++;
                }
            }
        }

        /// <summary>
        /// Finds a firmware row whose column 0 contains the designation and whose column 1 contains
        /// a known processor type, checks with the server that the board may be programmed, then
        /// calls the upload method named in that processor's table entry by reflection; success
        /// records the firmware and returns at once.
        /// </summary>
        private void UploadChip(String oznaceninaDPS, TreeNode node)
        {
            //Nalezeni požadovaného procesoru      
            for (int i = 0; i < FormStart.FW.GetLength(0); i++) //vyhledání v poli FW
            {
                for (int x = 0; x < FormStart.PROCESORTYPE.GetLength(0); x++)
                {
                    // Both tests are substring matches, not equality.
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[x, 0]))
                    {
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                        {
                            string funkcecteni = FormStart.PROCESORTYPE[x, 1];
                            // An empty method name in the processor table means no uploader is
                            // known; the step returns after the message without ShowError.
                            if (funkcecteni == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                return;
                            }
                            
                            // The availability check and upload run only when a scan is present;
                            // without one nothing is uploaded and the loops end at the final
                            // ShowError.
                            if (FormStart.qrcode != "" && FormStart.qrcode != null) //nahrání sériového čísla
                            {
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                              

                                // Reply codes are tested by Contains in this order: 1, 4 and 5
                                // stop with ShowError; 2 and 3 offer to release the board and go
                                // on to upload only if the release reply contains OK; any other
                                // error text is reported before leaving the processor-type loop.
                                if (datafromserver[0].Contains("error;1"))// chyba přiřazení dps
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                if (datafromserver[0].Contains("error;2"))// desky jsou rozprogramovány
                                {
                                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);

                                    if (dialogResult == DialogResult.Yes)
                                    {
                                        string[] temp = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                        if (temp[0].Contains("OK")) { }
                                        else
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + temp[0]);
                                            return;
                                        }

                                    }
                                    else
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        return;
                                    }
                                   
                                    
                                }
                                else if (datafromserver[0].Contains("error;3"))// chyba již bylo několikrát naprogramováno
                                {
                                    //programovani presahlo
                                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);

                                    if (dialogResult == DialogResult.Yes)
                                    {
                                        string[] temp = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;", ""), "ERROR");
                                        if (temp[0].Contains("OK")) { }
                                        else
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + temp[0]);
                                            return;
                                        }

                                    }
                                    else
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        return;
                                    }

                                }
                                else if (datafromserver[0].Contains("error;4"))// chyba zapsani programování nelze se připojit
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                else if (datafromserver[0].Contains("error;5"))// chyba dps není v databázi
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                else if (datafromserver[0].Contains("error;"))// ostatní chyby
                                {
                                    ShowError(datafromserver[0].Replace("error;", ""));
                                    // break leaves only the inner loop; the outer loop goes on
                                    // with the next firmware row, and the final ShowError after
                                    // the loops is silent because error is now true.
                                    break;
                                }

                                // GetMethod with only a name searches public methods, so
                                // UploadSILAB and UploadSTlink are found only while public; a name
                                // that matches nothing gives null and Invoke throws. Each must
                                // take one string and return a value Convert.ToInt16 accepts, 1
                                // meaning success.
                                Type thisType = this.GetType();
                                MethodInfo theMethod = thisType.GetMethod(funkcecteni);
                                object result = theMethod.Invoke(this, new object[] { oznaceninaDPS });
                                if (Convert.ToInt16(result) == 1)
                                {
                                    Writeprotocol("FW", FormStart.FW[i, 2].ToString(), "OK");
                                    node.BackColor = Color.LightGreen;
                                    // Firmware id and name are appended with a trailing comma;
                                    // CreateLabel removes the last one from FWID.
                                    FWID = FWID + FormStart.FW[i, 3] + ",";
                                    FWNAME = FWNAME + FormStart.FW[i, 2] + ",";
                                    node.Checked = false;
                                    return;
                                }
                                else
                                {
                                    // Failure does not return: the loops keep scanning, so another
                                    // matching row would be tried, and the final ShowError is then
                                    // silent.
                                    Writeprotocol("FW", "FW not uploaded to PCB." + DPSmainserialnumber, "ERROR");
                                    node.BackColor = Color.Red;
                                    node.Checked = false;
                                    ShowError("FW nelze nahrát do DPS" + DPSmainserialnumber);
                                }
                            }

                        }
                    }
                }
            }
            // Reached when no upload succeeded; a board not failed yet had no row for the designation
            // and a known processor type, so nothing was uploaded.
            ShowError("Nebyl nalezen FW " + oznaceninaDPS + " pro výrobek " + FormStart.moduleID);
        }

        /// <summary>
        /// Programs through the SILAB helper with up to three attempts: the newest firmware found
        /// for the designation is copied to the temp folder with overwrite and uploaded through the
        /// adapter named by the SilabUSB setting. Returns 1 on exit code 0, otherwise 0 after a
        /// ShowError for the known codes.
        /// </summary>
        public int UploadSILAB(string oznaceniprocesoru)
        {
            // With 2 repeats the counter runs 1, 2, 3: failures at 1 and 2 jump back after 3 s,
            // and the third failure ends the retries.
            int pocetopakovani = 2; //PRO testování
            int counter = 0;
            SILAB silab;
        UploadFWSILAB:
            counter++;
            // A new SILAB object per attempt, so the exit code and firmware path come from this
            // attempt only.
            silab = new SILAB();
            silab.FoundFW(oznaceniprocesoru);
            Writelog("lastFW " + silab.lastfirmware); //najde a zkopíruje se FW do temp
            File.Copy(silab.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(silab.lastfirmware), true);
            Thread.Sleep(2000);
            Writelog(@"Copy - C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(silab.lastfirmware));
            silab.UploadCMD(findsetting.FindValueOf("SilabUSB"), @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(silab.lastfirmware));//pokoušíme se nahrát
            if (silab.exitcode == 0)
            {
                Writelog("Upload processor " + oznaceniprocesoru + " - Exitcode: " + silab.exitcode.ToString() + " - OK");
                Writeprotocol("FW", "Upload processor: " + oznaceniprocesoru, "OK");
                return 1;
            }
            else
            {
                if (counter < (pocetopakovani + 1))
                {
                    Thread.Sleep(3000);
                    goto UploadFWSILAB;
                }
                Writelog("Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + silab.exitcode.ToString() + " - ERROR!");
                Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "ERROR");

                if (silab.exitcode == 0)
                {
                    ShowError("Chyba programování SILAB: No Errors");
                }
                // Exit codes 1 to 20 each map to one message; any other non-zero code returns 0
                // without ShowError, although the ERROR protocol line above is still written.
                if (silab.exitcode == 1)
                {
                    ShowError("Chyba programování SILAB: File name or path Error");
                }
                if (silab.exitcode == 2)
                {
                    ShowError("Chyba programování SILAB: Com Port Error");
                }
                if (silab.exitcode == 3)
                {
                    ShowError("Chyba programování SILAB: Download Sequence Error");
                }
                if (silab.exitcode == 4)
                {
                    ShowError("Chyba programování SILAB: Reset Sequence Error");
                }
                if (silab.exitcode == 5)
                {
                    ShowError("Chyba programování SILAB: Device Erase Error");
                }
                if (silab.exitcode == 6)
                {
                    ShowError("Chyba programování SILAB: Set Run Mode Error");
                }
                if (silab.exitcode == 7)
                {
                    ShowError("Chyba programování SILAB: Error Closing COM Port");
                }
                if (silab.exitcode == 8)
                {
                    ShowError("Chyba programování SILAB: Invalid command line options");
                }
                if (silab.exitcode == 9)
                {
                    ShowError("Chyba programování SILAB: Invalid Device Number Error (Multi Device only)");
                }
                if (silab.exitcode == 10)
                {
                    ShowError("Chyba programování SILAB: Invalid Instruction Register bit Error (Multi Device only)");
                }
                if (silab.exitcode == 11)
                {
                    ShowError("Chyba programování SILAB: USB Debug Adapter DLL not found");
                }
                if (silab.exitcode == 12)
                {
                    ShowError("Chyba programování SILAB: USB Debug Adapter Error");
                }
                if (silab.exitcode == 13)
                {
                    ShowError("Chyba programování SILAB: ConnectUSB Command Failed");
                }
                if (silab.exitcode == 14)
                {
                    ShowError("Chyba programování SILAB: Connect comand failed");
                }
                if (silab.exitcode == 15)
                {
                    ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnect");
                }
                if (silab.exitcode == 16)
                {
                    ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnectUSB");
                }
                if (silab.exitcode == 17)
                {
                    ShowError("Chyba programování SILAB: Error getting number of USB Debug adapter devices");
                }
                if (silab.exitcode == 18)
                {
                    ShowError("Chyba programování SILAB: USB debug adapter out of range");
                }
                if (silab.exitcode == 19)
                {
                    ShowError("Chyba programování SILAB: Error getting USB debug adapter device serial number");
                }
                if (silab.exitcode == 20)
                {
                    ShowError("Chyba programování SILAB: Verification error");
                }
                return 0;
            }
        }
        /// <summary>
        /// Single attempt: copies the newest firmware for the designation to the temp folder and
        /// uploads it with the connection and option arguments passed as they stand; returns 1 on
        /// exit code 0 and 0 otherwise, leaving protocol lines and ShowError to UploadChip.
        /// </summary>
        public int UploadSTlink(string oznaceniprocesoru)
        {
            STLINK stlinkprog = new STLINK();
            stlinkprog.FoundFW(oznaceniprocesoru);
          
            string DirectoryName = Path.GetDirectoryName(stlinkprog.lastfirmware);
            File.Copy(stlinkprog.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(stlinkprog.lastfirmware), true);
            stlinkprog.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(stlinkprog.lastfirmware), "-c SWD UR -P", "0x08000000 -OB IWDG_SW=0 RDP=0");//pokoušíme se nahrát nový soubor
            if (stlinkprog.exitcode == 0)
            {
                Writelog("Processor ST upload OK.");
                return 1;
            }
            else
            {
                Writelog("Processor ST upload ERROR.");
                return 0;
            }
        }


        /// <summary>
        /// Start runs inside Load, so the whole session, with its modal dialogs and hardware steps,
        /// runs on the UI thread before Load returns.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            Start();
        }

        /// <summary>
        /// Releases both serial ports when the window closes.
        /// </summary>
        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            MODBUSMASTER.Close();
            STLinkport.Close();
        }

        //Pomocné funkce
        private void CreateProtokol()
        {
            // Replaces the protocol box text with a header, then adds the user line.
            TbProtokol.Text = "----------------------FUNCTION TEST----------\r\n";
            Writeprotocol("USER", FormStart.uzivatelJmeno, "");
        }

        /// <summary>
        /// Connects to the supply at the configured address on port 5555 and checks the *IDN?
        /// answer; on a match it sets channel 1 to a 0.05 A limit and 3 V without switching the
        /// output on, which Test does later. A wrong identity is only logged and shown; connection
        /// errors propagate to Start.
        /// </summary>
        private void StartTestRigol()
        {
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                RIGOLDP832A.writeLine(":INST CH1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 0.05");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 3");
                Thread.Sleep(100);
                // Extra 2 s pause after the settings before Start goes on.
                Thread.Sleep(2000);
            }
            else
            {
                Writelog("Power source RigolDP832 not connected!");
                MessageBox.Show("Power source RigolDP832 not connected!");
            }
        }


        /// <summary>
        /// Opens the image file of a clicked PictureBox with the program Windows associates with
        /// it; other senders are ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox pic = sender as PictureBox;

            if (pic != null)
            {
                Process.Start(pic.ImageLocation);
            }
        }

        /// <summary>
        /// Line breaks become spaces so each entry is one line: a reply "N1\r\nN 1\r\n" is logged
        /// as "N1  N 1  "; DoEvents keeps the window painting during long blocking steps.
        /// </summary>
        private void Writelog(String message)
        {
            message = message.Replace("\r", " ").Replace("\n", " ");

            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Pads fce plus message to 60 characters so the status column lines up: "FW: abc" is 7
        /// characters and gets 53 spaces; longer text is not cut, so its status column shifts
        /// right. Each line is timestamp, padded text, then the status between bars.
        /// </summary>
        private void Writeprotocol(String fce, String message, String Status)
        {
            TbLog.Refresh();
            String pomocnyretezec = fce + ": " + message;
            Int32 pocetznakuprotokol = 60 - pomocnyretezec.Length;
            String textprotokol = pomocnyretezec;
            for (Int32 pom = 0; pom < pocetznakuprotokol; pom++) { textprotokol = textprotokol + " "; }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + textprotokol + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        private void TbLog_Click(object sender, EventArgs e)
        {
            // Clicking the log widens it to 700 pixels; clicking the protocol box narrows the log
            // to 100, giving the protocol the room.
            splitContainer6.SplitterDistance = 700;
            this.Refresh();
        }

        private void TbProtokol_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 100;
            this.Refresh();
        }
      

        /// <summary>
        /// The port name comes from the STLinkport setting; an open port is closed first because
        /// SerialPort refuses a new PortName while open. ReadTimeout does not affect ReadExisting,
        /// which every read in this form uses.
        /// </summary>
        private void OpenCommunicationwithmodule()
        {
            if (STLinkport.IsOpen == false)
            {
                STLinkport.PortName = findsetting.FindValueOf("STLinkport");
                STLinkport.BaudRate = 115200;
                STLinkport.DataBits = 8;
                STLinkport.Parity = Parity.None;
                STLinkport.StopBits = StopBits.One;
                STLinkport.ReadTimeout = 250;
                STLinkport.WriteTimeout = 250;
                STLinkport.Open();
            }
            else
            {
                STLinkport.Close();
                STLinkport.PortName = findsetting.FindValueOf("STLinkport");
                STLinkport.BaudRate = 115200;
                STLinkport.DataBits = 8;
                STLinkport.Parity = Parity.None;
                STLinkport.StopBits = StopBits.One;
                STLinkport.ReadTimeout = 250;
                STLinkport.WriteTimeout = 250;
                STLinkport.Open();
            }
        }
        /// <summary>
        /// Tunes the board's RF calibration value with the analyser: switches the carrier on, steps
        /// the value from 20 towards the reference frequency until the frequency error stops
        /// shrinking, switches the carrier off and passes if the best error is under 2000 Hz.
        /// </summary>
        private bool TestRFCalibrate(TreeNode node)
        {
            float frequency_ch = 0;
            float amplitude_lvl = 0; 

            float dif = 0;
            // lastdif starts large so the first measurement is always taken as best; the failure
            // paths store 1E6, 1E7 or 1E8, all above the 2000 Hz pass limit.
            float lastdif = 1E7f;
            
            int pom;
            string pomstring;

            string answer;
            Int32 retry;
            int cal;
            float fdif;

            // As a float, a value near 868 MHz has a resolution of 64 Hz, so dif moves in 64 Hz
            // steps, well inside the 2000 Hz limit.
            float f1ok = 867.95E6f;
            
            //zapypnout generovani nosne
            answer = function_UCA(UCA_FC.SetRFNosna, "1");
            // The reply must match exactly; otherwise the loop is skipped, lastdif stays at 1E7
            // and the step fails below.
            if (answer != "N1\r\nN 1\r\n")
                {
                    Writelog("Invalid response on Carrier ON, resp: " + answer);
                }
                else
                {
                    //provedení aproximační kalibrace
                    //hledání frevence s nejmenším odchylkou a spusteni nejvyssi kalibrace
                    cal = 20;
                    calibrationfinal = -1;
                    // At most 32 settings are tried.
                    for (pom = 0; pom < 32; pom++)
                    {
                        Writelog("");

                        // The SetRFCal reply is not checked; the 400 ms pause comes before
                        // measuring the new setting.
                        function_UCA(UCA_FC.SetRFCal, cal.ToString());
                        Thread.Sleep(400);
                        retry = 3;
                        // Up to three peak readings per setting until one is above -90 dBm; if the
                        // last is still below, no carrier counts as found and the step fails.
                        do
                        {
                            if (retry > 0)
                            {
                                spektrak.saGetMax(ref frequency_ch, ref amplitude_lvl);
                                retry--;
                            }
                            else break;
                        }
                        while (amplitude_lvl < -90);
                        if (amplitude_lvl < -90)
                        {
                            Writelog("No carrier found");
                            lastdif = 1E6f;
                            break;
                        }
                        dif = frequency_ch - f1ok;//vypočítá odchylku frekvence
                        fdif = dif;
                        if (fdif < 0) fdif = -fdif; //vypočítá znaménko
                        Writelog(string.Format("cal: {0}, frequence: {1:N3} MHz  amplitude: {2:N0} dBm, dif: {3:N0}", cal, frequency_ch / 1e6f, amplitude_lvl, dif));
                        
                        // Stops at the first setting that does not improve on the best error; the
                        // kept best values are from the setting before it.
                        if ((fdif < lastdif) )//pokud je odchylka menší nez predchozi
                        {
                            lastdif = fdif; //ulozime hodnotu
                            calibrationfinal = cal;
                            frekvencefinal = frequency_ch;
                            amplitudefinal = amplitude_lvl;
                        }
                        else
                        {
                            Writelog("Calibration finished");
                            break;
                        }
                        // The error is scaled to steps of 1500 Hz: a measured 867.962 MHz gives
                        // dif 12000, 12000 / 1500 = 8, so cal goes from 20 to 28; an error of 1000
                        // Hz gives 0.67, so cal moves by 1. A positive error raises cal, a
                        // negative one lowers it, and leaving 0 to 63 fails.
                        fdif = fdif / (1500);
                        if (dif > 0)// zjistíme jestli je frekvence větší než požaduji
                        {
                            if (fdif > 2) // pokud je větší než 2x rozdíl max násobím kroky ke ztlumení velkýho rozdílu
                                cal = cal + (int)fdif;
                            else
                                cal++;
                            if (cal > 63)
                            {
                                lastdif = 1e8f;
                                Writelog("Calibration not possible, cal > 63");
                                break;
                            }
                        }
                        else
                        {
                            if (fdif > 2) // pokud je větší než 2x rozdíl max násobím kroky ke ztlumení velkýho rozdílu
                                cal = cal - (int)fdif;
                            else
                                cal--;
                            if (cal < 0)
                            {
                                lastdif = 1e7f;
                                Writelog("Calibration not possible, cal < 0");
                                break;
                            }
                        }
                        
                    }
                    
                    Writelog("Aproximation steps: -----------" + (pom+1).ToString() + "-----------");
                    Writelog("Frequency  : " + string.Format("{0:N6}", frekvencefinal / 1e6f) + " MHz");
                    Writelog("Calibration: " + calibrationfinal.ToString());
                    Writelog("Level      : " + string.Format("{0:N1}", amplitudefinal) + "dBm");
                }
               
            // The carrier is switched off whether or not calibration succeeded; a wrong reply is
            // only logged.
            answer = function_UCA(UCA_FC.SetRFNosna, "0");
            pomstring = "N0\r\nN 0\r\n";
            if (answer != pomstring)
            {
                Writelog("ERROR command N0");
            }
            // Pass limit is 2000 Hz on the best absolute error.
            if (lastdif < 2000)
            {
                //zjistilo se, ze je rozdil v limitu, vime, ze tam je i frekvence s probehle kalibraci a tak posilam data ke spravnym promennym
                Writeprotocol("CAL", String.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1e6f, amplitudefinal), "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                Writeprotocol("CAL", String.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1e6f, amplitudefinal), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Calibration Error");
                // ShowError prompts only on the first failure of a run; this extra dialog then
                // reports the failure, and its answer is not used here.
                FormWhatDoNext formwhatdonext = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                formwhatdonext.ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Command identifiers dispatched by function_UCA; each maps to one helper that writes a
        /// short text command to the board.
        /// </summary>
        enum UCA_FC
        {
            Connect, Close, ReadRegister, WriteRegister, ReadRFCal, WriteRFCal, ReadADCal, WriteADCal, ReadValue, SetRFRx, SetRFNosna, SetRFCal, SetECHO,
            ReadSN, WriteSN, SetLCD, ClearLCD, Reset, Read, LowEnergy, SetRFModulation
        }

        /// <summary>
        /// data is handed to the helpers that take it and ignored by the rest; LowEnergy writes P1
        /// and returns that text without reading a reply.
        /// </summary>
        private string function_UCA(UCA_FC funkce, string data = "")
        {
            switch (funkce)
            {
                case UCA_FC.Connect: return spustMaster(data);
                case UCA_FC.Close: return MasterClose();
                case UCA_FC.ReadRegister: return ReadRegister(data);
                case UCA_FC.WriteRegister: return WriteRegister(data);

                //Caliblirace AD veliciny    A,B,C
                case UCA_FC.ReadRFCal: return ReadRFCal();
                case UCA_FC.WriteRFCal: return WriteRFCal(data);
                case UCA_FC.ReadADCal: return ReadADCal();
                case UCA_FC.WriteADCal: return WriteADCal(data);
                case UCA_FC.ReadValue: return ReadValue();

                //Nastaveni RF paremetru
                case UCA_FC.SetRFRx: return SetRFRx(data);
                case UCA_FC.SetRFNosna: return SetNosna(data);
                case UCA_FC.SetRFCal: return SetRFCal(data);
                case UCA_FC.SetECHO: return SetECHO(data);

                //CMD ULB
                case UCA_FC.ReadSN: return ReadSN();
                case UCA_FC.WriteSN: return WriteSN(data);

                case UCA_FC.SetLCD: return SetLCD();
                case UCA_FC.ClearLCD: return ClearLCD();

                case UCA_FC.Reset: return Reset();
                case UCA_FC.Read: return Read_UCA();
                case UCA_FC.LowEnergy: return Write_UCA("P1");
                case UCA_FC.SetRFModulation: return SetModulation(data);
                default: return "Error command.";
            }
        }

        //Funkce UCA ---------------------------------------------------

        private string ReadRegister(string data)
        {
            //flush
            Read_UCA_buffer();
            //zpráva
            Write_UCA("R " + data);
            //přečtení linky
            pom1 = Read_UCA();
            //Vyhonocení
            if (pom1.Length < 2) return pom1;
            // Drops the first two characters of the reply; a reply shorter than two is returned as
            // is. There is no pause between write and read here, so the reply is whatever arrived
            // during Write_UCA's logging and repaint.
            return pom1.Substring(2, pom1.Length - 2);
        }

        private string WriteRegister(string data)
        {
            //flush
            Read_UCA_buffer();
            //zpráva
            Write_UCA("W " + data);
            //přečtení linky
            pom1 = Read_UCA();
            //Vyhonocení
            if (pom1.Length < 2) return pom1;
            return pom1.Substring(2, pom1.Length - 2);
        }

        //Funkce UCA ---------------------------------------------------
        private string ReadRFCal()
        {
            //flush
            Read_UCA_buffer();
            //zpráva
            Write_UCA("C");
            //přečtení linky
            pom1 = Read_UCA();
            //Vyhonocení
            if (pom1.Length < 2) return pom1;
            return pom1.Substring(2, pom1.Length - 2);
        }

        private string WriteRFCal(string data)
        {
            //flush
            Read_UCA_buffer();
            //zpráva
            Write_UCA("C" + data);
            //přečtení linky
            System.Threading.Thread.Sleep(100);
            // The full reply is returned after 100 ms so TestWriteRFcalibration can compare both
            // lines of it.
            return Read_UCA();
        }

        //Funkce UCA ---------------------------------------------------
        private string ReadADCal()
        {
            //flush
            Read_UCA_buffer();
            //zpráva
            Write_UCA("M");

            System.Threading.Thread.Sleep(50);
            //přečtení linky
            pom1 = Read_UCA();
            return pom1;
        }

        private string WriteADCal(string data)
        {
            Read_UCA_buffer();
            //zpráva
            Write_UCA("M"+data);
            //přečtení linky
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        private string ReadValue()
        {
            //flush
            Read_UCA_buffer();
            //zpráva
            Write_UCA("A");
            // Waits 1.5 s, the longest pause of these helpers, before reading; the first two reply
            // characters are then dropped.
            System.Threading.Thread.Sleep(1500);
            //přečtení linky
            pom1 = Read_UCA();
            if (pom1.Length < 2) return pom1;
            return pom1.Substring(2, pom1.Length - 2); ;
        }

        //Funkce UCA ---------------------------------------------------

        private string SetRFRx(string data)
        {
            //flush
            Read_UCA_buffer();
            //zpráva
            if (data == "1")
            {
                // Only "1" and "0" are accepted; any other input returns an error text without
                // sending, though the flush has already run.
                Write_UCA("F1");
            }
            else if (data == "0")
            {
                Write_UCA("F0");
            }
            else return "error input value";
            //přečtení linky
            System.Threading.Thread.Sleep(500);
            return Read_UCA();
        }
        private string SetNosna(string data)
        {
            //flush
            Read_UCA_buffer();
            //zpráva
            if (data == "1")
            {
                Write_UCA("N1");
            }
            else if (data == "0")
            {
                Write_UCA("N0");
            }
            else return "error input value";
            //přečtení linky
            System.Threading.Thread.Sleep(100);
            // After 100 ms the full reply is returned, which TestRFCalibrate compares with both
            // expected lines.
            return Read_UCA();
        }
        private string SetModulation(string data)
        {
            //flush
            Read_UCA_buffer();
            //zpráva
            if (data == "1")
            {
                Write_UCA("X1");
            }
            else if (data == "0")
            {
                Write_UCA("X0");
            }
            else return "error input value";
            //přečtení linky
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        private string SetRFCal(string data)
        {
            //flush
            Read_UCA_buffer();
            //zpráva
            Write_UCA("O" + data);
            // The value follows O with no range check here; TestRFCalibrate stops before sending
            // anything outside 0 to 63.
            System.Threading.Thread.Sleep(100);
            //přečtení linky
            return Read_UCA();
        }

        private string SetECHO(string data)
        {
            //flush
            Read_UCA_buffer();
            //zpráva
            if (data == "1")
            {
                Write_UCA("E 1");
            }
            else if (data == "0")
            {
                Write_UCA("E 0");
            }
            else return "error input value";
            System.Threading.Thread.Sleep(200);
            //přečtení linky
            return Read_UCA();
        }

        //Funkce UCA ---------------------------------------------------

        private string ReadSN()
        {
            //flush
            Read_UCA_buffer();
            //zpráva
            Write_UCA("S");
            System.Threading.Thread.Sleep(200);
            //přečtení linky
            pom1 = Read_UCA();
            if (pom1.Length < 2) return pom1;
            return pom1.Substring(2, pom1.Length - 2); ;
        }

        private string WriteSN(string data)
        {
            //flush
            Read_UCA_buffer();
            //zpráva
            Write_UCA("S" + data);
            Thread.Sleep(1000);
            //přečtení linky
            return Read_UCA();
        }

        //Funkce UCA ---------------------------------------------------
        private string Reset()
        {
            //flush
            Read_UCA_buffer();
            // Reset, SetLCD and ClearLCD return fixed text without reading, so any reply stays in
            // the port until the next flush logs it.
            Write_UCA("B 1");
            return "Reset sended.";

        }
        private string SetLCD()
        {
            //flush
            Read_UCA_buffer();
            Write_UCA("L 1");
            return "1";
        }
        private string ClearLCD()
        {
            //flush
            Read_UCA_buffer();
            Write_UCA("L 0");
            return "0";
        }
        /// <summary>
        /// Reads and logs anything left in the port so the next reply read belongs to the command
        /// about to be sent; callers ignore the return value.
        /// </summary>
        private string Read_UCA_buffer()
        {
            string pom = Read_UCA();
            if (pom != "")
            {
                Writelog("Error bad text: \"" + pom + "\"");
            }
            else
            {
                pom = "";
            }
            return pom;


        }
        private string Write_UCA(string data)
        {
            if (STLinkport.IsOpen == false)
                return "";

            // Each command is terminated with CR LF.
            STLinkport.Write(data + "\r\n");

            Writelog("Write: \"" + data + "\"");

            //funkce pro update této formy, znovu vykreslení UI
            Refresh();
            return data;

        }

        private string Read_UCA()
        {
            if (STLinkport.IsOpen == false)
                return "";
            // ReadExisting returns only what has already arrived and does not wait, hence the
            // sleeps in most helpers before calling this; an empty string means nothing arrived
            // yet, and a closed port also gives empty.
            string pom = STLinkport.ReadExisting();
            Writelog("Read: \"" + pom + "\"");

            // Text from the first space-CR-LF on is cut off: "C 5 \r\nxyz" becomes "C 5". Replies
            // compared with the expected two-line strings must therefore not have a space before a
            // line end.
            int indexposlednichzn = pom.IndexOf(" \r\n"); ;
            if (indexposlednichzn > -1) pom = pom.Substring(0, indexposlednichzn);

            return pom;

        }

        /// <summary>
        /// Opens the port on the given COM name with a 30000-byte write buffer and a 10 s read
        /// timeout, discards both buffers and drains leftovers, returning "1" or "0"; an already
        /// open port is closed and reopened with its current settings and returns "1".
        /// </summary>
        string spustMaster(string com)
        {
            if (STLinkport.IsOpen == false)
            {
                try
                {
                    STLinkport.PortName = com;
                    STLinkport.BaudRate = 115200;
                    STLinkport.DataBits = 8;
                    STLinkport.Parity = Parity.None;
                    STLinkport.StopBits = StopBits.One;
                    // WriteBufferSize can only be set while the port is closed, which this branch
                    // guarantees.
                    STLinkport.WriteBufferSize = 30000;
                    STLinkport.Close();
                    STLinkport.Open();
                    STLinkport.DiscardOutBuffer();
                    STLinkport.DiscardInBuffer();


                    Writelog("Spusten com pro mastra");

                    STLinkport.ReadTimeout = 10000;

                    //flush
                    STLinkport.ReadExisting();

                    return "1";//OK
                }
                catch
                {
                    Writelog("Nepodarilo se spustit com pro mastra");
                    return "0";//Error
                }
            }
            else
            {
                Writelog("Mastr byl spusten zavrel jsem ho a znovu otevrel");
                STLinkport.Close();
                STLinkport.Open();
                return "1";//OK
            }
        }

        /// <summary>
        /// Returns "1" after closing, or "0" if Close throws.
        /// </summary>
        string MasterClose()
        {
            try
            {
                STLinkport.Close();
                Writelog("Master Zavren.");
                return "1";
            }
            catch
            {
                Writelog("Nepodarilo se Zavrit com pro mastra");
                return "0";
            }

        }

        /// <summary>
        /// Sends the calibration left by TestRFCalibrate and requires the exact two-line echo: a
        /// value of 27 is sent as C27 and the reply must be "C27\r\nC 27\r\n".
        /// </summary>
        private bool TestWriteRFcalibration(TreeNode node)
        {
            string parameter = calibrationfinal.ToString();
            String answer;
            String pomstring;
            answer = function_UCA(UCA_FC.WriteRFCal, parameter);
            pomstring = "C" + parameter + "\r\nC " + parameter +"\r\n";
            Writelog("Požadovaná odpověď: " + pomstring + ", vyčtená odpoveď: " + answer);
            if (answer != pomstring)
            {
                Writeprotocol("SET", "Save RF Calibration", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RF calibration write failed");
                FormWhatDoNext formwhatdonext = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                formwhatdonext.ShowDialog();
                return false;
            }
            else
            {
                Writeprotocol("SET", "Save RF Calibration: " + calibrationfinal.ToString(), "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
        }

        /// <summary>
        /// Checks the modulated transmitter and the receiver against fixed limits: neighbour power
        /// at 1, 2 and 5 channel bandwidths relative to the centre, transmit emission above 1 GHz,
        /// then receive emissions below and above 1 GHz. The first limit missed colours the node
        /// red, calls ShowError and returns false.
        /// </summary>
        private bool TestRFChannelUsage(TreeNode node)
        {
            float f1 = 0; float a1 = 0; //pro konkretní kmitočet a jeho amplitudu

            float fmaxlow = 0; float amaxlow = 0; //pro maximum na nízkém kanálu

            float fmaxcenter = 0; float amaxcenter = 0; //pro maximum na centrálním kanálu

            float fmaxhi = 0; float amaxhi = 0; //pro maximum na vysokém kanálu

            string answ = function_UCA(UCA_FC.SetRFModulation, "1");
            if (answ != "X1\r\nX 1\r\n")
            {
                Writelog("Invalid response on Modulation ON, resp: " + answ);
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Invalid response on Modulation ON");
                return false;
            }
            else
            {

                //Změříme využití RF kanálu pro různý ChBW
                spektrak.SAConfig1chBW();
                spektrak.saGetMax1ChBW(ref fmaxlow, ref amaxlow, ref fmaxcenter, ref amaxcenter, ref fmaxhi, ref amaxhi);
                Writelog(String.Format("chb 1: ", ""));

                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", fmaxlow / 1e6f) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", amaxlow) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", amaxlow - amaxcenter) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", fmaxcenter / 1e6f) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", amaxcenter) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", fmaxhi / 1e6f) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", amaxhi) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", amaxhi - amaxcenter) + "dBm");

                // Both neighbours must be more than 30 dB under the centre: centre -10 dBm with a
                // neighbour at -45 dBm gives -35, which passes here but fails the 36 dB limit of
                // the wider checks.
                if ((amaxhi - amaxcenter < -30.0f) && (amaxlow - amaxcenter < -30.0f))
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", amaxlow - amaxcenter, amaxhi - amaxcenter), "OK");
                }
                else
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", amaxlow - amaxcenter, amaxhi - amaxcenter), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext formwhatdonext = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    formwhatdonext.ShowDialog();
                    return false;
                }

                spektrak.SAConfig2chBW();
                spektrak.saGetMax2ChBW(ref fmaxlow, ref amaxlow, ref fmaxcenter, ref amaxcenter, ref fmaxhi, ref amaxhi);
                Writelog(String.Format("chb 2: ", ""));


                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", fmaxlow / 1e6f) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", amaxlow) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", amaxlow - amaxcenter) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", fmaxcenter / 1e6f) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", amaxcenter) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", fmaxhi / 1e6f) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", amaxhi) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", amaxhi - amaxcenter) + "dBm");

                if ((amaxhi - amaxcenter < -36.0f) && (amaxlow - amaxcenter < -36.0f))
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", amaxlow - amaxcenter, amaxhi - amaxcenter), "OK");
                }
                else
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", amaxlow - amaxcenter, amaxhi - amaxcenter), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext formwhatdonext = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    formwhatdonext.ShowDialog();
                    return false;
                }

                spektrak.SAConfig5chBW();
                // This measurement also fills spectrogram.
                spektrak.saGetMax5ChBW(ref fmaxlow, ref amaxlow, ref fmaxcenter, ref amaxcenter, ref fmaxhi, ref amaxhi, ref spectrogram);
                Writelog(String.Format("chb 5: ", ""));

                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", fmaxlow / 1e6f) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", amaxlow) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", amaxlow - amaxcenter) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", fmaxcenter / 1e6f) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", amaxcenter) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", fmaxhi / 1e6f) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", amaxhi) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", amaxhi - amaxcenter) + "dBm");

                if ((amaxhi - amaxcenter < -36.0f) && (amaxlow - amaxcenter < -36.0f))
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", amaxlow - amaxcenter, amaxhi - amaxcenter), "OK");
                }
                else
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", amaxlow - amaxcenter, amaxhi - amaxcenter), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext formwhatdonext = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    formwhatdonext.ShowDialog();
                    return false;
                }

                // Změříme max výkon nad 1 GHz;
                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref f1, ref a1);
                Writelog(String.Format("emission > 1 GHz: ", ""));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", f1 / 1e6f) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", a1) + "dBm");
                // Transmit emission above 1 GHz must stay under -30 dBm absolute.
                if (a1 < -30.0f)
                {
                    Writeprotocol("TXE", String.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", f1 / 1e6f, a1), "OK");
                }
                else
                {
                    Writeprotocol("TXE", String.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", f1 / 1e6f, a1), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Tx Emission Error");
                    FormWhatDoNext formwhatdonext = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při vysílání ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    formwhatdonext.ShowDialog();
                    return false;
                } 
            }

            // Modulation is switched off before receive mode; a wrong reply is only logged.
            answ = function_UCA(UCA_FC.SetRFModulation, "0");
            string pomstring = "X0\r\nX 0\r\n";
            if (answ != pomstring)
            {
                Writelog("ERROR command X0");
            };

            answ = function_UCA(UCA_FC.SetRFRx, "1");
            if (answ != "F1\r\nF 1\r\n")
            {
                Writelog("Invalid response on Rx ON, resp: " + answ);
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Invalid response on Rx ON");
                return false;
            }
            else
            {
                Writelog("Probíhá měření emisí. Počkejte...");

                //Emise RX

                // < 1 GHz
                spektrak.SAConfigEmissionLB();
                spektrak.saGetMaxEmissionLB(ref f1, ref a1);
                Writelog(String.Format("emission < 1 GHz: ", ""));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", f1 / 1e6f) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", a1) + "dBm");
                // Receive emission limits are under -57 dBm below 1 GHz and under -47 dBm above.
                if (a1 < -57.0f)
                {
                    Writeprotocol("RXE", String.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", f1 / 1e6f, a1), "OK");
                }
                else
                {
                    Writeprotocol("RXE", String.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", f1 / 1e6f, a1), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");
                    FormWhatDoNext formwhatdonext = new FormWhatDoNext("Nevyhovuje emisema pod 1 GHz při příjmu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    formwhatdonext.ShowDialog();
                    return false;
                }

                // > 1 GHz
                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref f1, ref a1);
                Writelog(String.Format("emission > 1 GHz: ", ""));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", f1 / 1e6f) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", a1) + "dBm");
                if (a1 < -47.0f)
                {
                    Writeprotocol("RXE", String.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", f1 / 1e6f, a1), "OK");
                }
                else
                {
                    Writeprotocol("RXE", String.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", f1 / 1e6f, a1), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");
                    FormWhatDoNext formwhatdonext = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při příjmu ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    formwhatdonext.ShowDialog();
                    return false;
                }
            }

            // Drains text the board sent during the sweeps so the F0 reply is not mixed with it.
            string co =STLinkport.ReadExisting();
            answ = function_UCA(UCA_FC.SetRFRx, "0");
            pomstring = "F0\r\nF 0\r\n";
            if (answ != pomstring)
            {
                Writelog("ERROR command F0");
            }
            else
            {
                Writelog("Ukončení měření emisí.");
            }

            node.BackColor = Color.LightGreen;
            node.Checked = false;       
            return true;
        }

        /// <summary>
        /// Shows a non-modal dialog so this loop can poll the serial port every 500 ms; each key
        /// report sets one flag, and the test passes once all four have been seen in any order.
        /// DoEvents lets the dialog take clicks, and FormStart.returnvalue 1 ends the test as
        /// failed.
        /// </summary>
        private void TestKeys(TreeNode node)
        {
            bool S112 = false;
            bool S115 = false;
            bool S18 = false;
            bool S117 = false;

            Writelog("Probíhá test tlačítek...");
            FormWhatDoNext formwhatdonext = new FormWhatDoNext("Proveďte test tlačítek:\r\n Postupně stlačit jednotlivá tlačítka.", "Nefunguje", "", "", "", Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow, "");
            formwhatdonext.Show();
            // & on bools evaluates every operand; the loop ends only when all four flags are true.
            while ((S112 & S115 & S18 & S117) == false)
            {
                String pomstring;
                pomstring = STLinkport.ReadExisting();
                // One read can set several flags if it holds several reports.
                if (pomstring.Contains("V 10000")) S112 = true;
                if (pomstring.Contains("V 01000")) S115 = true;
                if (pomstring.Contains("V 00100")) S18 = true;
                if (pomstring.Contains("V 00010")) S117 = true;

                switch (FormStart.returnvalue)
                {
                    case 1:
                        Writelog("Test buttons: ERROR");
                        Writeprotocol("BUT", "Test buttons", "ERROR");
                        node.Checked = false;
                        node.BackColor = Color.Red;
                        ShowError("Test buttons - ERROR");
                        return;
                    default:
                        break;
                }
                Application.DoEvents();
                Thread.Sleep(500);
            }
            formwhatdonext.Close();
            Writelog("Button test OK.");
            Writeprotocol("BUT", "Button test.", "OK");
            node.Checked = false;
            node.BackColor = Color.LightGreen;
        }

        //test LED 15
        private void TestLED(TreeNode node)
        {
            // The operator judges the LED: answer 1 passes, 2 fails through ShowError, and any
            // other answer leaves the node checked and uncoloured.
            FormWhatDoNext formwhatdonext = new FormWhatDoNext("Stiskněte libovolné tlačítko - zkontrolujte rozsvícení LED: ", "LED OK", "LED nesvítí", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Yellow, "");
            formwhatdonext.ShowDialog();

            switch (FormStart.returnvalue)
            {
                case 1: //Ano
                    Writelog("LED test OK.");
                    Writeprotocol("LED", "LED test.", "OK");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                    break;
                case 2: //Ne
                    Writelog("LED test ERROR.");
                    Writeprotocol("LED", "LED test.", "ERROR");
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    ShowError("LED test ERROR.");
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Measures channel 1 power, sends P1 to the board, waits 5 s and measures again; normal
        /// power must lie strictly between 0.002 and 0.1 W and low power between 0.001 and 0.1 W.
        /// Both readings are taken before either is judged.
        /// </summary>
        private bool LowPowerMode(TreeNode node)
        {
            RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
            double normmodepower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".",","));
            // WriteLine ends with the port's NewLine, by default LF only, unlike the CR LF of
            // Write_UCA.
            STLinkport.WriteLine("P1"); //akci procesor
            Thread.Sleep(5000);
            RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
            double lowmodepower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));

            if (normmodepower > 0.002 & normmodepower < 0.1)
            {
                Writelog("Normal power mode: " + normmodepower.ToString()+" W");
                Writeprotocol("NORPWR", "Normal power mode: " + normmodepower.ToString() + " W", "OK");
            }
            else
            {
                Writelog("Normal power mode: " + normmodepower.ToString() + " W");
                Writeprotocol("NORPWR", "Normal power mode: " + normmodepower.ToString() + " W", "ERROR");
                ShowError("Normal power mode: " + normmodepower.ToString() + " W");
                return false;
            }

            if (lowmodepower > 0.001 & lowmodepower < 0.1)
            {
                Writelog("Low power mode: " + lowmodepower.ToString() + " W");
                Writeprotocol("LOWPWR", "Low power mode: " + lowmodepower.ToString() + " W", "OK");
            }
            else
            {
                Writelog("LOW power mode: " + lowmodepower.ToString() + " W");
                Writeprotocol("LOWPWR", "Low power mode: " + lowmodepower.ToString() + " W", "ERROR");
                ShowError("Low power mode: " + lowmodepower.ToString() + " W");
                return false;
            }

            return true;
        }
        /// <summary>
        /// Gets an RF address from the server, writes it to the board in decimal as a serial
        /// number, checks the echo, then has the server pair the address with the board; returns
        /// true only if both server replies contain OK.
        /// </summary>
        private bool SETRFAddress(TreeNode node)
        {
            // vraci se string ve tvaru OK;0xT33F1gf33d50F5c6bg4A32353050195ef1
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_rf-addr&id_vyrobku=" + FormStart.moduleID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(';');
            if (rozdelenaradka[0].Contains("OK"))
            {
                // The reply must hold a semicolon or indexing throws; OK;0x1A2B gives RFaddress
                // 1A2B.
                RFaddress = rozdelenaradka[1].Replace("0x", "").Replace("0X", "");
                // Convert.ToInt32 with base 16 accepts the 0x prefix: 0x1A2B becomes 6699; more
                // than eight hex digits throw OverflowException, and 0x80000000 to 0xFFFFFFFF come
                // out negative.
                string converted = Convert.ToString(Convert.ToInt32(rozdelenaradka[1], 16), 10);
                Writelog("Get RFaddres : "+ RFaddress);
                Writelog("Converted RFaddres : " + converted);
                // Both buffers are discarded so the echo read after WriteSN is not mixed with
                // older text.
                STLinkport.DiscardInBuffer();
                STLinkport.DiscardOutBuffer();

                string answ = function_UCA(UCA_FC.WriteSN, converted);
                string pomstring = "S" + converted;

                Writelog("Požadovaná odpověď: "+ pomstring);
                Writelog("Vyčtená odpoveď   : "+ answ);
                // The echo must contain S followed by the decimal value, for example S6699.
                if (answ.Contains(pomstring))
                {
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_rf-addr&vyrobni_cislo_dps=" + DPSmainserialnumber + "&rf-addr=0x" + RFaddress, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(';');
                    if (rozdelenaradka[0].Contains("OK"))
                    {
                        Writeprotocol("SET", "Set RFaddress: 0x" + RFaddress, "OK");
                        return true;
                    }
                    else
                    {
                        Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                        Writelog(rozdelenaradka[0]);
                        return false;
                    }
                }
                else
                {
                    Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Nepodařilo se zapsat seriove cislo.");
                    FormWhatDoNext formwhatdonext = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    formwhatdonext.ShowDialog();
                    return false;
                }
            }
            else
            {
                // A server reply without OK returns false without ShowError; Test's branch reports
                // it.
                Writelog("RFaddres not generated.");
                return false;
            }
   
        }

        //Spektrogram
        private void CreateSpectrogram(TreeNode node)
        {
            // Unchecks the node first, sweeps with center, span and RBW into spectrogram, uploads
            // the samples one per line with the sweep settings and mode, and passes when the
            // server reply contains OK; the reply text itself becomes the protocol status.
            Writelog("Vytváření spektrogramu...");
            node.Checked = false;
            bool spek = spektrak.Spektrum(ref spectrogram, center, span, RBW);

            if (spek == true)
            {
                Writelog("Vytvoření spektrogramu - OK");
                Writelog("Odesílání spektrogramu...");
                string serverresponse = this.SERVER.SENDSPECTROGRAM(this.DPSmainserialnumber, "spektrogram", string.Join("\n", spectrogram), this.center, this.span, this.RBW, this.mode);
                
                if (serverresponse.Contains("OK"))
                {
                    Writelog("Vyhodnocení spektrogramu "+ serverresponse);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", serverresponse);
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writelog("Vyhodnocení spektrogramu " + serverresponse);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", serverresponse);
                    ShowError("Vyhodnocení spektrogramu " + serverresponse);
                    node.BackColor = Color.Red;
                }
                
            }
            else
            {
                Writelog("Vytvoření spektrogramu - ERROR");
                Writeprotocol("SPE", "Vytvoření spektrogramu", "ERROR");
                ShowError("Vytvoření spektrogramu - ERROR");
                node.BackColor = Color.Red;
            }
        }

    }
}
