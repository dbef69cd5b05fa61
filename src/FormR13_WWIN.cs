/*
 * Runs one programming and test session per scanned board on a Windows form. It drives a bench
 * power supply (RIGOLDP832A) with text commands over the network, uploads firmware through the
 * STLINK and SILAB helper classes, sends short text commands to the board over the STLinkport
 * serial port, measures RF output with the spektrak analyser, and records results on a production
 * server through SERVER. The constructor opens the serial port, and Form_Load calls Start. Start
 * resets the step tree, reads a board number and calls Test. Test runs each still-checked tree
 * node in index order; ShowError unchecks every node, which skips every later step. EndTest
 * uploads the protocol and log and shows the final dialog, and Start reads FormStart.returnvalue
 * afterwards to decide whether to loop back to its label or close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace AutoTester3
{
    public partial class FormR13_WWIN : Form
    {
        // VARIABLES
        private bool error = false;
        /// <summary>
        /// Scanned board number, taken from FormStart.qrcode in Start; it keys the server calls,
        /// the uploaded protocol and log, and the printed labels.
        /// </summary>
        private string DPSmainserialnumber;

        private string DPSname;

        /// <summary>
        /// Board ID filled by FindFWs from the last firmware row it parses; UploadChip sends it in
        /// the availability check.
        /// </summary>
        private string DPSID;

        private string addressID;

        private string FWNAME;

        /// <summary>
        /// Comma-terminated list of uploaded firmware IDs, e.g. "12,34,"; Start clears it for each
        /// board and UploadChip appends one ID per successful upload.
        /// </summary>
        private string FWID;

        /// <summary>
        /// Hex RF address without its "0x" or "0X" prefix, set by SETRFAddress and sent back to the
        /// server when the address is paired.
        /// </summary>
        private string RFaddress;

        private FindSettings findsetting = new FindSettings();

        private SendEmail email = new SendEmail();

        private FindPicture findpic = new FindPicture();

        private SendDataToServer SERVER = new SendDataToServer();

        private SerialPort STLinkport = new SerialPort();

        private scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();

        private Modbus_Poll_CS.modbus MODBUSMASTER = new Modbus_Poll_CS.modbus();

        private ushort[] values = new ushort[1];

        /// <summary>
        /// Shared scratch array for the reply lines of the latest server call; each caller
        /// overwrites it, so read it right after the call that filled it.
        /// </summary>
        private string[] datafromserver;

        /// <summary>
        /// Semicolon-split fields of one server reply line, reused by FindFWs and SETRFAddress.
        /// </summary>
        private string[] rozdelenaradka;

        /// <summary>
        /// Protection level passed as "-OB RDP=" in the final firmware upload; Start sets it to "0"
        /// or "1" from server parameter 143.
        /// </summary>
        private string RDP = "";

        /// <summary>
        /// Persists across boards because Start loops back with goto instead of creating a new
        /// form; once a label is declined, CreateLabel stops asking for later boards.
        /// </summary>
        private bool printlabel = true;

        /// <summary>
        /// Sweep settings for CreateSpectrogram, in Hz: a center of 2,012,500,000 and a span of
        /// 3,975,000,000 give a range of 25 MHz to 4,000 MHz, with a resolution bandwidth of
        /// 100,000 Hz.
        /// </summary>
        private double center = 2012500000;

        private double span = 3975000000;

        private double RBW = 100000;

        private string mode = "rx";

        /// <summary>
        /// Filled by the 5x channel-bandwidth measurement in TestRFChannelUsage and then refilled
        /// by CreateSpectrogram before it is sent to the server.
        /// </summary>
        private float[] spectrogram = null;
        /// <summary>
        ///  SA44
        /// </summary>
        sadev.SAdev spektrak = new sadev.SAdev();

        /// <summary>
        /// Last raw reply read by the register, calibration and serial-number helpers before they
        /// trim it.
        /// </summary>
        private string pom1 = "";

        /// <summary>
        /// Best calibration result found by TestRFCalibrate; TestWriteRFcalibration writes
        /// calibrationfinal to the board, so a value of -1 means no step improved on the starting
        /// limit.
        /// </summary>
        float frekvencefinal = 0f;

        int calibrationfinal = -1;

        float amplitudefinal = -200f;

        /// <summary>
        /// Command codes dispatched by function_UCA to the helper that sends the matching text
        /// command over STLinkport.
        /// </summary>
        enum UCA_FC
        {
            Connect,
            Close,
            ReadRegister,
            WriteRegister,
            ReadRFCal,
            WriteRFCal,
            ReadADCal,
            WriteADCal,
            ReadDALI,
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
        /// The serial port is opened before the form loads; Form_Load then runs the whole session
        /// on the UI thread.
        /// </summary>
        public FormR13_WWIN()
        {
            InitializeComponent();
            OpenCommunicationwithmodule();
        }
        private delegate void BarCodeEnd();

        /// <summary>
        /// n is declared above the label, so it keeps counting across every jump back, including
        /// the jump made for the next board.
        /// </summary>
        private void Start()
        {
            int n = 0;
        automatickyvstup:
            
            BtInfo.Visible = false;
            // Cleared for each board, because UploadChip appends to it and CreateLabel reports it
            // to the server.
            FWID = "";
            // Create empty protokol file
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

            // treeview
            foreach (TreeNode node in treeView1.Nodes)
            {
                // Every step is rechecked and greyed for the new board; Test runs only the checked
                // steps, and the step methods recolor nodes as they finish.
                node.Checked = true;
                node.BackColor = Color.LightGray;
            }
            treeView1.SelectedNode = null;
            treeView1.Refresh();
            // formatting form window
            this.Text = FormStart.moduleNAME;
            findpic.FIND("automat", splitContainer5.Panel2, Name);

            //RDP
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=143").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The first reply line holds the text of parameter 143; only a value containing
            // "žádná" turns off protection (RDP "0"), and any other value gives "1".
            Writelog("Ochrana procesoru - parametr 143: " + datafromserver[0]);
            if (datafromserver[0].Contains("žádná"))
                RDP = "0";
            else if (datafromserver[0].Contains("proti vyčtení"))
                RDP = "1";
            else
                RDP = "1";
            // Exceptions from connecting to the power supply close the form; an identity mismatch
            // only logs and shows a message inside StartTestRigol.
            try { StartTestRigol(); }
            catch (Exception ex) { MessageBox.Show("Power source RigolDP832 not connected!\r\n" + ex.Message); Close(); return; }
            // request BarCode of board
            FormStart.qrcode = null;
            // FormStart.qrcode is cleared first so that a cancelled scan reads as null instead of
            // the previous board number.
            FormQRCode formqr = new FormQRCode("Načti DPS");
            formqr.ShowDialog();
            DPSmainserialnumber = FormStart.qrcode;
            Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, '0'));
            // An empty, null or all-zero number retries the scan; with n going 0 to 1 to 2, the
            // third empty scan closes the form.
            if (DPSmainserialnumber == "" | DPSmainserialnumber == null | DPSmainserialnumber == "000000")
            {
                if (n < 2) { 
                    n = n + 1;
                    goto automatickyvstup;
                }
                Close();
                return;
            }
            else
            {
                //dps ve fixture
                int kusy = Convert.ToInt16(FormStart.moduleID) / 1000 * 1000;
                string filenamedipswitch = @"L:\WORK-Elektro\ISO\VYROBKY\" + kusy + @"\PN" + FormStart.moduleID + @"\automat\02_dip_switch_2_on.jpg";
                FormWhatDoNext form2 = new FormWhatDoNext("Vložte DPS do fixtury.", "", "", "DPS vložena", "Zavřít", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                form2.ShowDialog();
                // Choices 1 to 3 all run the test; the branches below then read
                // FormStart.returnvalue again, and by then it holds the last dialog's answer,
                // normally EndTest's.
                switch (FormStart.returnvalue)
                {
                    case 1:
                    case 2:
                    case 3:
                        Test();
                        break;
                    case 4:
                        // close
                        FormStart.work = ""; 
                        Close();
                        break;
                }
            }
            // 1 restarts at the label for the next board while keeping the open form, the port
            // connections and printlabel.
            if (FormStart.returnvalue == 1)
            {
                goto automatickyvstup;
            }
            else if (FormStart.returnvalue == 2)
            {
                FormStart.work = "mechanical";
                Close();
            }
            else if (FormStart.returnvalue == 3)
            {
                FormStart.work = "";
                Close();
            }
            else if (FormStart.returnvalue == 4)
            {
                FormStart.work = "";
            }
        }

        /// <summary>
        /// Runs the steps in fixed node order, so the index of each tree node must match its step.
        /// Each step method colors and unchecks its own node, except SETRFAddress and LowPowerMode,
        /// which Test colors from their return value.
        /// </summary>
        private void Test()
        {
            // SERVER.SERVICECOUNTERADD is called with FormStart.kazetaNAME once per test run.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            // Reset so that the first failure of this board opens the ShowError dialog again.
            error = false;
            // FW - bootloader
            if (treeView1.Nodes[0].Checked == true)
            {
                // Powers the board through channel 2 before FindFWs and UploadChip, which need the
                // board powered to program it.
                RIGOLDP832A.writeLine(":OUTP CH2,ON"); // 3,3V - STlink
                Thread.Sleep(1000);
                // FindFWs fills FormStart.FW, which each UploadChip call below searches, so this
                // must run before any upload.
                FindFWs(FormStart.moduleID);
                Writelog("UploadChip FW - bootloader");
                // Matches firmware rows whose name contains "U1a" and erases the chip with
                // protection level 0 before programming.
                UploadChip("U1a", "-c SWD UR -OB RDP=0 -ME -P", "", treeView1.Nodes[0]);
                // reset
                RIGOLDP832A.writeLine(":OUTP CH2,OFF"); // 3,3V - STlink
                Thread.Sleep(2000);
                // 2V5, 3.3V n
                RIGOLDP832A.writeLine(":OUTP CH2,ON");
                Thread.Sleep(2000);
                string dataselinky = STLinkport.ReadExisting();
                // A missing "RUN" only leaves no log line; it does not fail the step.
                if (dataselinky.Contains("RUN"))
                {
                    Writelog("Bootloader RUN - OK");
                }
            }
            // FW - test
            if (treeView1.Nodes[1].Checked == true)
            {
                Writelog("UploadChip FW - test");
                // Uploads the "U1b" image with "-Rst", then moves the board from channel 2 to
                // channel 1 and expects "READY" on the serial port within the wait.
                UploadChip("U1b", "-c SWD UR -P", "-Rst", treeView1.Nodes[1]);
                // 2V5, 3.3V n
                RIGOLDP832A.writeLine(":OUTP CH2,OFF");
                Thread.Sleep(3000);
                // 3.3V STlink
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Writelog("cekam 3 s");
                Thread.Sleep(3000);
                string dataselinky = STLinkport.ReadExisting();
                if (dataselinky.Contains("READY"))
                {
                    Writelog("Test aplication READY - OK");
                }
                else
                {
                    ShowError("Test aplication READY - ERROR");
                }
            }

            // inicializace SAA
            if (treeView1.Nodes[2].Checked == true)
            {
                Writelog("SA44A init");
                // The analyser must connect and configure before calibration runs; either failure
                // fails the board through ShowError and skips every later step.
                if (spektrak.Connect() == false)
                {
                    ShowError("Not possible configure spectrum analyser! (Debug for 32 bit or 64 bit system!)");
                }
                else
                {
                    Writelog("Spectrum analyser found: " + spektrak.DevInfo());
                    if (spektrak.SAConfig() == false)
                    {
                        Writelog("Not possible configure spectrum analyser! (Debug for 32 bit or 64 bit system!)");
                        ShowError("Not possible configure spectrum analyser! (Debug for 32 bit or 64 bit system!)");
                    }
                    else
                    {
                        /// RFCalibrate///
                        TestRFCalibrate(treeView1.Nodes[2]);

                    }
                }
            }

            /// TestWriteRFcalibration
            if (treeView1.Nodes[3].Checked == true)
            {
                // Writes the calibrationfinal value found by TestRFCalibrate, so it depends on
                // node 2 having run first in the same pass.
                TestWriteRFcalibration(treeView1.Nodes[3]);
            }

            /// TestRFChannelUsage
            if (treeView1.Nodes[4].Checked == true)
            {
                TestRFChannelUsage(treeView1.Nodes[4]);
            }

            /// setRFaddress
            if (treeView1.Nodes[5].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[5];
                if (SETRFAddress(treeView1.Nodes[5]) == true)
                {
                    treeView1.Nodes[5].Checked = false;
                    treeView1.Nodes[5].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[5].Checked = false;
                    treeView1.Nodes[5].BackColor = Color.Red;
                    ShowError("SET RFaddress - ERROR");
                }
            }
            /// Test magnet
            if (treeView1.Nodes[6].Checked == true)
            {
                Testmagnet(treeView1.Nodes[6]);
            }
            /// Low power mode
            if (treeView1.Nodes[7].Checked == true)
            {
                // LowPowerMode colors nothing itself, so its result is applied to the node here.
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
            ///parametrizacni sektor
            if (treeView1.Nodes[8].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[8];
                Writelog("Parametrization sector");
                // The return value is not used here; UploadParametrization colors the node itself.
                UploadParametrization("-c SWD UR -P", "", treeView1.Nodes[8]);
            }

            /// konecny zapis FW
            if (treeView1.Nodes[9].Checked == true)
            {
                Writelog("UploadChip FW - final");
                // Final image "U1c" is written at 0x08000000 with option bytes and the RDP level
                // chosen in Start, then the board is reset.
                UploadChip("U1c", "-c SWD UR -P", "0x08000000 -OB BOR_LEV=1 -OB IWDG_SW=0 -OB RDP=" + RDP + " -Rst", treeView1.Nodes[9]);
            }

            //SPEKTROGRAM
            if (treeView1.Nodes[10].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[10];
                CreateSpectrogram(treeView1.Nodes[10]);
            }

            // tisk štítku
            if (treeView1.Nodes[11].Checked == true)
            {
                // CreateLabel also registers the uploaded firmware with the server, so a board
                // whose label node is unchecked, for example after any ShowError, is not
                // registered.
                CreateLabel(FormStart.moduleID, treeView1.Nodes[11]);
                treeView1.Refresh();
                Application.DoEvents();
            }
            EndTest();
            treeView1.Refresh();
            Application.DoEvents();
        }

        /// <summary>
        /// Both texts are sent with the error flag even when an earlier step failed, then the
        /// analyser and both supply outputs are turned off before the final dialog.
        /// </summary>
        private void EndTest()
        {
            // Send Protocol
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
            spektrak.Close();
            //zavřu rigol
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            RIGOLDP832A.writeLine(":OUTP CH2,OFF");
            // ukonceni testu
            FormWhatDoNext form1 = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            // Start reads FormStart.returnvalue after this dialog to choose the next board,
            // closing, or staying open.
            form1.ShowDialog();
        }

        /// <summary>
        /// Tells the server which firmware went onto the board, then offers a label only while
        /// printlabel is still true.
        /// </summary>
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            //RFaddress
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps" +
                "&vyrobni_cislo_dps=" + DPSmainserialnumber +
                "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID +
                "&id_adresace=" + addressID +
                "&id_fixtury=" + findsetting.FindValueOf("Kazeta") +
                "&id_zamestnance=" + FormStart.UzivatelID +
                "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID)).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            // Success requires the first reply line to be exactly "OK;" followed by the board
            // number.
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                if (printlabel == true)
                {
                    FormWhatDoNext form3 = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                    form3.ShowDialog();
                    // 3 prints and keeps asking for later boards; 1 or any other answer sets
                    // printlabel to false, so later boards are not asked.
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            printlabel = false;
                            break;
                        case 3:
                            string line1 = "Otestovano na: " + FormStart.kazetaNAME;
                            string line2 = "PN: " + FormStart.moduleID;
                            string line3 = DPSmainserialnumber;
                            string line4 = FormStart.uzivatelJmeno;
                            string line5 = DateTime.Now.ToString();
                            string line6 = DPSmainserialnumber;
                            string line7 = "DPSSN: " + DPSmainserialnumber;
                            string line8 = "TESTED";
                            string line9 = "1";
                            string line10 = FormStart.printerNAME;
                            PrintLabelviamng printer = new PrintLabelviamng();
                            printer.Print(line1, line2, line3, line4, line5, line6, line7, line8, line9, line10);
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
                Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
            }
        }

        /// <summary>
        /// Only the first error of a board opens the dialog, writes the entries and unchecks every
        /// node; later calls do nothing until Test resets error.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (error == false)
            {
                FormWhatDoNext form1 = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                form1.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // Padding to 130 characters keeps both Substring calls in range for short
                        // texts; the message is cut into two label lines of 60 and 70 characters,
                        // and anything past character 130 is dropped.
                        chyba = chyba.PadRight(130, ' ');
                        string line1 = "ERROR: ";
                        string line2 = chyba.Substring(0, 60);
                        string line3 = chyba.Substring(60, 70);
                        string line4 = FormStart.uzivatelJmeno;
                        string line5 = DateTime.Now.ToString();
                        string line6 = DPSmainserialnumber;
                        string line7 = DPSmainserialnumber;
                        string line8 = "ERROR";
                        string line9 = "1";
                        string line10 = FormStart.printerNAME;
                        PrintLabelviamng printer = new PrintLabelviamng();
                        printer.Print(line1, line2, line3, line4, line5, line6, line7, line8, line9, line10);
                        break;
                    case 3:
                        break;
                    case 4:
                        AT.FormShowDefects showdefects = new AT.FormShowDefects();
                        showdefects.ShowDialog();
                        break;
                }
                Writeprotocol("TEST", " ERROR: " + chyba, "");
                Writelog(" ERROR: " + chyba);

                // Unchecking all nodes makes Test skip every remaining step, so one failure ends
                // the run and goes straight to EndTest.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                // Set last, after the dialog and logging, so that ShowError calls made while the
                // dialog is open still see false.
                error = true;
            }
        }

        /// <summary>
        /// Fills FormStart.FW with one row per non-empty reply line: column 0 from field 4, column
        /// 1 from field 3, column 2 from the path in field 2, and column 3 from the ID in field 0.
        /// </summary>
        private void FindFWs(string moduleid)
        {
            // najde FW k jednotlivym desakum ve vyrobku
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The first reply line is blanked so that FindAll neither counts it nor lets the loop
            // parse it.
            datafromserver[0] = "";
            int i = 0;
            // Sized from the non-empty lines, so i ends equal to the row count; an empty reply
            // gives zero rows and UploadChip finds nothing to upload.
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];
            foreach (string radka in datafromserver)
            {
                if (radka != "")
                {
                    // Each line needs at least seven semicolon fields; a shorter line throws
                    // IndexOutOfRangeException.
                    rozdelenaradka = radka.Split(';');
                    FormStart.FW[i, 0] = rozdelenaradka[4];
                    FormStart.FW[i, 1] = rozdelenaradka[3];
                    // FW path
                    FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", @"\");
                    // ID FW
                    FormStart.FW[i, 3] = rozdelenaradka[0];
                    // DPS name
                    DPSname = rozdelenaradka[6];
                    // DPS id
                    DPSID = rozdelenaradka[5];
                    i++;
                }
            }
        }

        /// <summary>
        /// Finds the first FW row whose column 1 contains a known processor type and whose column 0
        /// contains the designation, checks with the server that the board may be programmed, then
        /// calls the processor-specific upload method by name.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, string preargs, string postargs, TreeNode node)
        {
            for (int polozka = 0; polozka < FormStart.FW.GetLength(0); polozka++)
            {
                for (int i = 0; i < FormStart.PROCESORTYPE.GetLength(0); i++)
                {
                    if (FormStart.FW[polozka, 1].Contains(FormStart.PROCESORTYPE[i, 0]))
                    {
                        if (FormStart.FW[polozka, 0].ToString().Contains(oznaceninaDPS))
                        {
                            // Column 1 of the processor table names the upload method; an empty
                            // name stops the upload with a message box and no ShowError.
                            string fce = FormStart.PROCESORTYPE[i, 1];
                            if (fce == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                return;
                            }
                            else
                            {
                                // Check Ve fixture
                                if (FormStart.qrcode != "" & FormStart.qrcode != null)
                                {
                                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani" +
                                        "&vyrobni_cislo_dps=" + FormStart.qrcode +
                                        "&id_zamestnance=" + FormStart.UzivatelID +
                                        "&id_osazene_desky=" + DPSID).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

                                    Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                    // Codes 1, 4 and 5 stop at once; codes 2 and 3 ask the
                                    // operator to release the board, and the upload goes on only
                                    // if the server answers OK to the release.
                                    if (datafromserver[0].Contains("error;1"))
                                    {
                                        ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                        return;
                                    }
                                    else if (datafromserver[0].Contains("error;2"))
                                    {
                                        DialogResult result = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                        if (result == DialogResult.Yes)
                                        {
                                            string[] odpoved = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani" +
                                                "&vyrobni_cislo_dps=" + FormStart.qrcode +
                                                "&id_zamestnance=" + FormStart.UzivatelID
                                                ).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                            Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                            if (odpoved[0].Contains("OK") & odpoved[0] != null)
                                            {
                                                //OK - uvolnit desku
                                            }
                                            else
                                            {
                                                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + odpoved[0]);
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            ShowError(datafromserver[0].Replace("error;", ""));
                                            return;
                                        }

                                    }
                                    else if (datafromserver[0].Contains("error;3"))
                                    {
                                        DialogResult result = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                        if (result == DialogResult.Yes)
                                        {
                                            string[] odpoved = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani" +
                                                "&vyrobni_cislo_dps=" + FormStart.qrcode +
                                                "&id_zamestnance=" + FormStart.UzivatelID
                                                ).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                            Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;", "") , "ERROR");
                                            if (odpoved[0].Contains("OK"))
                                            {
                                                //OK - uvolnit desku
                                            }
                                            else
                                            {
                                                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + odpoved[0]);
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            ShowError(datafromserver[0].Replace("error;", ""));
                                            return;
                                        }

                                    }
                                    else if (datafromserver[0].Contains("error;4"))
                                    {
                                        ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                        return;
                                    }
                                    else if (datafromserver[0].Contains("error;5"))
                                    {
                                        ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                        return;
                                    }
                                    else if (datafromserver[0].Contains("error;"))
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        break;
                                    }
                                    /// END check ///

                                    Type thisClass = GetType();
                                    System.Reflection.MethodInfo theMethod = thisClass.GetMethod(fce);
                                    if ((int)theMethod.Invoke(this, new object[] { oznaceninaDPS, preargs, postargs }) == 1)
                                    {
                                        Writeprotocol("FW", FormStart.FW[polozka, 2].ToString(), "OK");
                                        // Each successful upload appends its ID and path with a
                                        // trailing comma; CreateLabel strips the last comma before
                                        // sending.
                                        FWID = FWID + FormStart.FW[polozka, 3] + ",";
                                        FWNAME = FWNAME + FormStart.FW[polozka, 2] + ",";
                                        node.BackColor = Color.LightGreen;
                                        node.Checked = false;
                                        return;
                                    }
                                    else
                                    {
                                        // A failed upload does not return; the loops keep
                                        // searching the remaining rows and types, and further
                                        // ShowError calls stay silent because error is now set.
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
            }
            // Reached when no upload succeeded; a board not failed yet had no row for the designation
            // and a known processor type, so nothing was uploaded.
            ShowError("Nebyl nalezen FW " + oznaceninaDPS + " pro výrobek " + FormStart.moduleID);
        }

        /// <summary>
        /// Up to three attempts are made: citac starts at 1, and a retry happens while citac &lt;
        /// pocet + 1, i.e. after the first and second failures.
        /// </summary>
        public int UploadSILAB(string oznaceniprocesoru)
        {
            int pocet = 2; // pocet pokusu o zapis
            int citac = 0;
            SILAB silprogram;

        pokusnahrat:
            citac = citac + 1;
            // A new SILAB object per attempt repeats the firmware lookup and the copy into the
            // temp folder.
            silprogram = new SILAB();
            // najde FW pro konkretni procesor
            silprogram.FoundFW(oznaceniprocesoru);
            // lastfirmware je cesta a jmeno firmware
            Writelog("lastFW " + silprogram.lastfirmware);
            // copy to temporary directory
            File.Copy(silprogram.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(silprogram.lastfirmware), true);
            Thread.Sleep(2000);
            Writelog("Copy - C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(silprogram.lastfirmware));
            // The USB adapter ID comes from the "SilabUSB" setting; the firmware image is
            // programmed from the temp copy.
            silprogram.UploadCMD(findsetting.FindValueOf("SilabUSB"), @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(silprogram.lastfirmware));
            if (silprogram.exitcode == 0)
            {
                Writelog("Upload processor " + oznaceniprocesoru + " - Exitcode: " + silprogram.exitcode.ToString() + " - OK");
                Writeprotocol("FW", "Upload processor: " + oznaceniprocesoru, "OK");
                return 1;
            }
            else
            {
                // Retries wait three seconds and jump back to the label, which increments citac
                // again.
                if (citac < pocet + 1)
                {
                    Thread.Sleep(3000);
                    goto pokusnahrat;
                }
                Writelog("Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + silprogram.exitcode.ToString() + " - ERROR!");
                Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "ERROR");
                // Each known exit code is turned into a readable ShowError message; unknown codes
                // return 0 without a ShowError.
                if (silprogram.exitcode == 0)
                { ShowError("Chyba programování SILAB: No Errors"); }
                else if (silprogram.exitcode == 1)
                { ShowError("Chyba programování SILAB: File name or path Error"); }
                else if (silprogram.exitcode == 2)
                { ShowError("Chyba programování SILAB: Com Port Error"); }
                else if (silprogram.exitcode == 3)
                { ShowError("Chyba programování SILAB: Download Sequence Error"); }
                else if (silprogram.exitcode == 4)
                { ShowError("Chyba programování SILAB: Reset Sequence Error"); }
                else if (silprogram.exitcode == 5)
                { ShowError("Chyba programování SILAB: Device Erase Error"); }
                else if (silprogram.exitcode == 6)
                { ShowError("Chyba programování SILAB: Set Run Mode Error"); }
                else if (silprogram.exitcode == 7)
                { ShowError("Chyba programování SILAB: Error Closing COM Port"); }
                else if (silprogram.exitcode == 8)
                { ShowError("Chyba programování SILAB: Invalid command line options"); }
                else if (silprogram.exitcode == 9)
                { ShowError("Chyba programování SILAB: Invalid Device Number Error (Multi Device only)"); }
                else if (silprogram.exitcode == 10)
                { ShowError("Chyba programování SILAB: Invalid Instruction Register bit Error (Multi Device only)"); }
                else if (silprogram.exitcode == 11)
                { ShowError("Chyba programování SILAB: USB Debug Adapter DLL not found"); }
                else if (silprogram.exitcode == 12)
                { ShowError("Chyba programování SILAB: USB Debug Adapter Error"); }
                else if (silprogram.exitcode == 13)
                { ShowError("Chyba programování SILAB: ConnectUSB Command Failed"); }
                else if (silprogram.exitcode == 14)
                { ShowError("Chyba programování SILAB: Connect comand failed"); }
                else if (silprogram.exitcode == 15)
                { ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnect"); }
                else if (silprogram.exitcode == 16)
                { ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnectUSB"); }
                else if (silprogram.exitcode == 17)
                { ShowError("Chyba programování SILAB: Error getting number of USB Debug adapter devices"); }
                else if (silprogram.exitcode == 18)
                { ShowError("Chyba programování SILAB: USB debug adapter out of range"); }
                else if (silprogram.exitcode == 19)
                { ShowError("Chyba programování SILAB: Error getting USB debug adapter device serial number"); }
                else if (silprogram.exitcode == 20)
                { ShowError("Chyba programování SILAB: Verification error"); }
                return 0;
            }
        }

        /// <summary>
        /// Matches the three-argument shape that UploadChip uses to invoke upload methods by
        /// reflection; returns 1 when the programmer's exit code is 0 and 0 otherwise.
        /// </summary>
        public int UploadSTlink(string oznaceniprocesoru, string preargs, string postargs)
        {
            STLINK program = new STLINK();
            //najde FW pro konkretni procesor
            program.FoundFW(oznaceniprocesoru);
            //lastfirmware je cesta a jmeno firmware
            string directory = Path.GetDirectoryName(program.lastfirmware);
            // The image is copied into the temp folder, overwriting any earlier copy, and
            // programmed from there with the given arguments before and after the file name.
            File.Copy(program.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(program.lastfirmware), true);
            Writelog(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(program.lastfirmware) + " " + preargs + " " + postargs);
            program.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(program.lastfirmware), preargs, postargs);
            if (program.exitcode == 0)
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
        /// Server parameter 144 holds the path of the parametrization image; a reply containing
        /// "error" counts as no image and passes with a grey node.
        /// </summary>
        public int UploadParametrization(string preargs, string postargs, TreeNode node)
        {
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=144").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Parametrizační sektor - parametr 144: " + datafromserver[0]);
            if (datafromserver[0].Contains("error") == false)
            {
                STLINK program = new STLINK();
                string directory = Path.GetDirectoryName(datafromserver[0]);
                string nazev = Path.GetFileName(datafromserver[0]);
                // Like UploadSTlink, it programs from a temp copy, so the server path must be
                // readable from this computer.
                File.Copy(datafromserver[0], @"C:\Pracovni\AT\Tempfiles\" + nazev, true);
                Writelog(@"C:\Pracovni\AT\Tempfiles\" + nazev + " " + preargs + " " + postargs);
                program.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + nazev, preargs, postargs);
                if (program.exitcode == 0)
                {
                    Writelog("Parametrization upload OK.");
                    node.BackColor = Color.LightGreen;
                    node.Checked = false;
                    return 1;
                }
                else
                {
                    Writelog("Parametrization upload ERROR.Exit code: " + program.exitcode.ToString());
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    return 0;
                }
            }
            else
            {
                Writelog("Parametrization not exist.");
                node.BackColor = Color.LightGray;
                node.Checked = false;
                return 1;
            }
        }

        private void Form_Load(object sender, EventArgs e)
        {
            // The whole test cycle, including its dialogs and waits, runs inside the Load handler.
            Start();
        }

        /// <summary>
        /// Releases the Modbus master and the board serial port; the analyser and power supply are
        /// released in EndTest.
        /// </summary>
        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            MODBUSMASTER.Close();
            STLinkport.Close();
        }

        /// <summary>
        /// Starts the protocol text with a header line and the user name; Start uses
        /// SERVER.CREATEPROTOCOLANDLOG instead.
        /// </summary>
        private void CreateProtokol()
        {
            TbProtokol.Text = "----------------------FUNCTION TEST----------\r\n";
            Writeprotocol("USER", FormStart.uzivatelJmeno, "");
        }

        /// <summary>
        /// Checks the instrument's identity reply before setting anything: channel 1 is set to 1.5
        /// V and channel 2 to 3.0 V, each with a 0.5 A limit, and both outputs are left off until
        /// Test switches them.
        /// </summary>
        private void StartTestRigol()
        {
            // Rigol
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            // The 100 ms pauses space out commands sent to the supply.
            Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                RIGOLDP832A.writeLine(":INST CH1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 0.5");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 1.5");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");

                RIGOLDP832A.writeLine(":INST CH2");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 0.5");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 3.0");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH2,OFF");
            }
            else
            {
                Writelog("Power source RigolDP832 not connected!");
                MessageBox.Show("Power source RigolDP832 not connected!");
            }
        }

        /// <summary>
        /// Opens the file in a picture box's ImageLocation with the shell's default program;
        /// senders that are not picture boxes are ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox getpicture = sender as PictureBox;
            if (getpicture != null)
            {
                System.Diagnostics.Process.Start(getpicture.ImageLocation);
            }
        }

        private void Writelog(string message)
        {
            // Line breaks become spaces so that each log entry stays on a single timestamped line.
            message = message.Replace("\r", " ").Replace("\n", " ");
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            // DoEvents lets the form repaint during the long blocking steps, which all run on the
            // UI thread.
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Pads "fce: message" with spaces to 60 characters so the status column lines up, e.g.
        /// "FW: abc" (7 characters) gets 53 spaces; longer text gets no padding.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string go = fce + ": " + message;
            int pocet = 60 - go.Length;
            string mezery;
            mezery = go;
            for (int i = 0; i < pocet; i++)
            {
                mezery = mezery + " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + mezery + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Clicking a text box moves the splitter to enlarge the log (700) or the protocol (100).
        /// </summary>
        private void TbLog_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 700;
            this.Refresh();
        }

        private void TbProtokol_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 100;
            this.Refresh();
        }

        /// <summary>
        /// Both branches apply the same settings, 115200 baud, 8N1 with 250 ms timeouts, and open
        /// the port; an open port is closed first so the settings from the "STLinkport" setting are
        /// applied again.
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
        /// Steps the board's RF calibration value with "O" commands from 20 toward the point where
        /// the analyser's peak frequency is nearest 867,950,000 Hz. The search stops once the
        /// deviation stops improving; it passes only when the best deviation is under 2000 Hz.
        /// </summary>
        private bool TestRFCalibrate(TreeNode node)
        {
            float f = 0;
            float a = 0;
            // Best absolute deviation in Hz so far; it is also set to large values to force
            // failure when the carrier is missing or cal leaves 0..63.
            float znovutr = 10000000;
            // Kalibrace
            const float RFcalconst = 1500;
            string resp = function_UCA(UCA_FC.SetRFNosna, "1");
            // The reply must match exactly; any other reply skips the search, so znovutr keeps
            // 10,000,000 and the step fails.
            if (resp != "N1\r\nN 1\r\n")
            {
                Writelog("Invalid response on Carrier ON, resp: " + resp);
            }
            else
            {
                int c, cal = 20;
                float frCalOffset = 867950000;
                float lasttrend = 0;

                float diff;

                calibrationfinal = -1;
                // At most 32 steps; each sets the value, waits 400 ms for the output to settle,
                // then reads the peak.
                for (c = 0; c < 32; c++)
                {
                    Writelog("");
                    function_UCA(UCA_FC.SetRFCal, cal.ToString());
                    Thread.Sleep(400);
                    int OK = 3;

                    // Reads the peak up to three times while the level is below -90 dBm; still
                    // below after three reads means no carrier.
                    do
                    {
                        if (OK > 0)
                        {
                            spektrak.saGetMax(ref f, ref a);
                            OK--;
                        }
                        else break;
                    } while (a < -90.0);
                    if (a < -90)
                    {
                        Writelog("No carrier found");
                        znovutr = 1000000;
                        break;
                    }
                    diff = f - frCalOffset;
                    lasttrend = diff;
                    if (lasttrend < 0) lasttrend = -lasttrend;

                    Writelog($"cal: {cal}, frequence: {f / 1e6f:N3} MHz  amplitude: {a:N0} dBm, dif: {diff:N0}");
                    // The first step that does not beat the best deviation ends the search, so the
                    // last recorded value is the closest one found.
                    if (lasttrend < znovutr)
                    {
                        znovutr = lasttrend;
                        calibrationfinal = cal;
                        frekvencefinal = f;
                        amplitudefinal = a;
                    }
                    else
                    {
                        Writelog("Calibration finished");
                        break;
                    }

                    // Step size is the deviation divided by 1500 Hz: e.g. a 12,000 Hz deviation
                    // gives 8, so cal moves from 20 to 28; anything up to 2 steps by 1.
                    lasttrend /= RFcalconst;
                    // A positive deviation, meaning the frequency is above target, raises cal; a
                    // negative one lowers it.
                    if (diff > 0)
                    {
                        if (lasttrend > 2)
                        {
                            cal += (int)lasttrend;
                        }
                        else cal++;

                        // Leaving the 0..63 range ends the search and forces failure even if an
                        // earlier step was within 2000 Hz.
                        if (cal > 63)
                        {
                            znovutr = 100000000;
                            Writelog("Calibration not possible, cal > 63");
                            break;
                        }
                    }
                    else
                    {
                        if (lasttrend > 2)
                        {
                            cal -= (int)lasttrend;
                        }
                        else cal--;
                        if (cal < 0)
                        {
                            znovutr = 10000000;
                            Writelog("Calibration not possible, cal < 0");
                            break;
                        }
                    }

                }
                Writelog("Aproximation steps: -----------" + (c + 1) + "-----------");
                Writelog("Frequency  : " + string.Format("{0:N6}", (frekvencefinal / 1e6f)) + " MHz");
                Writelog("Calibration: " + calibrationfinal);
                Writelog("Level      : " + string.Format("{0:N1}", amplitudefinal) + "dBm");


            }
            // The carrier is switched off whether or not the search ran; a wrong reply is only
            // logged.
            resp = function_UCA(UCA_FC.SetRFNosna, "0");
            string zadaved = "N0\r\nN 0\r\n";
            if (resp != zadaved)
            {
                Writelog("ERROR command N0");
            }
            // Passes only when the best deviation is below 2000 Hz; the missing-carrier and
            // range-exit cases set values far above this.
            if (znovutr < 2000)
            {
                Writeprotocol("CAL", "RF Calibration: " + calibrationfinal.ToString() + ", frequency: " + string.Format("{0:N6}", (frekvencefinal / 1e6f)) + " MHz, level: " + string.Format("{0:N1}", amplitudefinal) + " dBm", "OK");
                        node.BackColor = Color.LightGreen;
                        node.Checked = false;
                        return true;
            }
            else
            {
                Writeprotocol("CAL", "RF Calibration: " + calibrationfinal.ToString() + ", frequency: " + string.Format("{0:N6}", (frekvencefinal / 1e6f)) + " MHz, level: " + string.Format("{0:N1}", amplitudefinal) + " dBm", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Calibration Error");
                        FormWhatDoNext form16 = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                        form16.ShowDialog();
                        return false;
            }
        }

        /// <summary>
        /// Maps each command code to its helper; most helpers discard stray input, send a text
        /// command ending in CR LF, wait, and return what was read.
        /// </summary>
        private string function_UCA(UCA_FC funkce, string data = "")
        {
            switch (funkce)
            {
                case UCA_FC.Connect:
                    // For Connect, data is the serial port name.
                    return spustMaster(data);

                case UCA_FC.Close:
                    return MasterClose();

                case UCA_FC.ReadRegister:
                    return ReadRegister(data);

                case UCA_FC.WriteRegister:
                    return WriteRegister(data);

                case UCA_FC.ReadRFCal:
                    return ReadRFCal();

                case UCA_FC.WriteRFCal:
                    return WriteRFCal(data);

                case UCA_FC.ReadADCal:
                    return ReadADCal();

                case UCA_FC.WriteADCal:
                    return WriteADCal(data);

                case UCA_FC.ReadValue:
                    return ReadValue();

                case UCA_FC.ReadDALI:
                    return ReadDALI();

                case UCA_FC.SetRFRx:
                    return SetRFRx(data);

                case UCA_FC.SetRFNosna:
                    return SetNosna(data);

                case UCA_FC.SetRFCal:
                    return SetRFCal(data);

                case UCA_FC.SetECHO:
                    return SetECHO(data);

                case UCA_FC.ReadSN:
                    return ReadSN();

                case UCA_FC.WriteSN:
                    return WriteSN(data);

                case UCA_FC.SetLCD:
                    return SetLCD();

                case UCA_FC.ClearLCD:
                    return ClearLCD();

                case UCA_FC.Reset:
                    return Reset();

                case UCA_FC.Read:
                    return Read_UCA();

                case UCA_FC.LowEnergy:
                    // LowEnergy sends "P1" directly, without first discarding stray input.
                    return Write_UCA("P1");

                case UCA_FC.SetRFModulation:
                    return SetModulation(data);

                default:
                    return "Error command.";
            }
        }

        private string ReadRegister(string data)
        {
            Read_UCA_buffer();

            Write_UCA("R " + data);

            pom1 = Read_UCA();

            // Replies of two or more characters lose their first two characters; shorter ones are
            // returned as they are.
            if (pom1.Length < 2) return pom1;
            else return pom1.Substring(2);
        }

        private string WriteRegister(string data)
        {
            Read_UCA_buffer();

            Write_UCA("W " + data);

            pom1 = Read_UCA();

            if (pom1.Length < 2) return pom1;
            else return pom1.Substring(2);
        }

        private string ReadRFCal()
        {
            Read_UCA_buffer();

            Write_UCA("C");

            pom1 = Read_UCA();

            if (pom1.Length < 2) return pom1;
            else return pom1.Substring(2);
        }

        private string ReadDALI()
        {
            Read_UCA_buffer();

            Write_UCA("D");
            Thread.Sleep(50);

            pom1 = Read_UCA();

            return pom1;
        }

        private string WriteRFCal(string data)
        {
            Read_UCA_buffer();

            Write_UCA("C" + data);
            Thread.Sleep(100);
            return Read_UCA();
        }

        private string ReadADCal()
        {
            Read_UCA_buffer();

            Write_UCA("M");
            Thread.Sleep(50);

            pom1 = Read_UCA();

            return pom1;
        }

        private string WriteADCal(string data)
        {
            Read_UCA_buffer();

            Write_UCA("M" + data);
            Thread.Sleep(100);
            return Read_UCA();
        }

        private string ReadValue()
        {
            Read_UCA_buffer();

            Write_UCA("A");
            // Waits 1.5 s for the reading before the reply is read.
            Thread.Sleep(1500);
            pom1 = Read_UCA();

            if (pom1.Length < 2) return pom1;
            else return pom1.Substring(2);
        }

        private string SetRFRx(string data)
        {
            Read_UCA_buffer();
            // Only "1" or "0" is accepted; any other input sends nothing and returns an error
            // text.
            if (data == "1")
            {
                Write_UCA("F1");
            }
            else if (data == "0")
            {
                Write_UCA("F0");
            }
            else return "error input value";

            // Read_UCA takes only what has arrived by then, so these waits set how long the board
            // has to answer.
            Thread.Sleep(500);
            return Read_UCA();
        }

        private string SetNosna(string data)
        {
            Read_UCA_buffer();

            if (data == "1")
            {
                Write_UCA("N1");
            }
            else if (data == "0")
            {
                Write_UCA("N0");
            }
            else return "error input value";

            Thread.Sleep(100);
            return Read_UCA();
        }

        private string SetModulation(string data)
        {
            Read_UCA_buffer();

            if (data == "1")
            {
                Write_UCA("X1");
            }
            else if (data == "0")
            {
                Write_UCA("X0");
            }
            else return "error input value";

            Thread.Sleep(100);
            return Read_UCA();
        }

        private string SetRFCal(string data)
        {
            Read_UCA_buffer();

            // Sets the RF calibration value without saving it; TestRFCalibrate calls this on every
            // step.
            Write_UCA("O" + data);
            Thread.Sleep(100);
            return Read_UCA();
        }

        private string SetECHO(string data)
        {
            Read_UCA_buffer();
            if (data == "1")
            {
                Write_UCA("E 1");
            }
            else if (data == "0")
            {
                Write_UCA("E 0");
            }
            else return "error input value";

            Thread.Sleep(200);
            return Read_UCA();
        }

        private string ReadSN()
        {
            Read_UCA_buffer();

            Write_UCA("S");
            Thread.Sleep(200);
            pom1 = Read_UCA();

            if (pom1.Length < 2) return pom1;
            else return pom1.Substring(2);
        }

        private string WriteSN(string data)
        {
            Read_UCA_buffer();
            Write_UCA("S" + data);
            // Waits one second before reading the echo that SETRFAddress checks.
            Thread.Sleep(1000);
            return Read_UCA();
        }

        /// <summary>
        /// Returns a fixed text without reading any reply.
        /// </summary>
        private string Reset()
        {
            Read_UCA_buffer();

            Write_UCA("B 1");

            return "Reset sended.";
        }

        private string SetLCD()
        {
            Read_UCA_buffer();
            Write_UCA("L 1");
            return "1";
        }

        private string ClearLCD()
        {
            Read_UCA_buffer();
            Write_UCA("L 0");
            return "0";
        }

        /// <summary>
        /// Reads and logs anything already waiting so that it is not taken as the reply to the next
        /// command.
        /// </summary>
        private string Read_UCA_buffer()
        {
            string o = Read_UCA();
            if (o != "")
            {
                Writelog("Error bad text: \"" + o + "\"");
            }
            else
            {
                o = "";
            }
            return o;
        }

        /// <summary>
        /// Appends CR LF; with the port closed, nothing is sent and "" is returned.
        /// </summary>
        private string Write_UCA(string data)
        {
            if (STLinkport.IsOpen == false) return "";
            STLinkport.Write(data + "\r\n");
            Writelog("Write: \"" + data + "\"");
            Refresh();
            return data;
        }

        /// <summary>
        /// ReadExisting returns only the bytes received so far without waiting; the text is cut at
        /// the first space-CR-LF, e.g. "S 123 \r\nxyz" becomes "S 123".
        /// </summary>
        private string Read_UCA()
        {
            if (STLinkport.IsOpen == false) return "";
            string o = STLinkport.ReadExisting();
            Writelog("Read: \"" + o + "\"");
            int sin = o.IndexOf(" \r\n");
            if (sin > -1) o = o.Substring(0, sin);
            return o;
        }

        /// <summary>
        /// Opens the port on the given name with 115200 baud 8N1 and empties both buffers; an
        /// already open port is only closed and reopened with its current settings.
        /// </summary>
        private string spustMaster(string com)
        {
            // Otevření portu at již testuje alebo test nahrává
            if (STLinkport.IsOpen == false)
            {
                try
                {
                    STLinkport.PortName = com;
                    STLinkport.BaudRate = 115200;
                    STLinkport.DataBits = 8;
                    STLinkport.Parity = Parity.None;
                    STLinkport.StopBits = StopBits.One;
                    STLinkport.WriteBufferSize = 30000;
                    STLinkport.Close();
                    STLinkport.Open();
                    STLinkport.DiscardOutBuffer();
                    STLinkport.DiscardInBuffer();
                    Writelog("Spusten com pro mastra");
                    STLinkport.ReadTimeout = 10000;
                    STLinkport.ReadExisting();
                    return "1";
                }
                catch
                {
                    Writelog("Nepodarilo se spustit com pro mastra");
                    return "0";
                }
            }
            else
            {
                Writelog("Mastr byl spusten zavrel jsem ho a znovu otevrel");
                STLinkport.Close();
                STLinkport.Open();
                return "1";
            }
        }

        private string MasterClose()
        {
            // Zavření COM portu pro STLinkport - UCA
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
        /// Saves calibrationfinal with a "C" command and passes when the reply contains "C" and the
        /// value, e.g. "C27"; if no calibration was found the value sent is -1.
        /// </summary>
        private bool TestWriteRFcalibration(TreeNode node)
        {
            string data = Convert.ToString(calibrationfinal);
            string resp = function_UCA(UCA_FC.WriteRFCal, data);
            string zadaved = "C" + data;
            Writelog("Požadovaná odpověď: " + zadaved + ", vyčtená odpoveď: " + resp);
            if (resp.Contains(zadaved) == false)
            {
                ShowError("RF calibration write failed");
                node.BackColor = Color.Red;
                node.Checked = false;
                return false;
            }
            else
            {
                Writeprotocol("SET", "Save RF Calibration: " + calibrationfinal.ToString(), "OK");
                Writelog("Save RF Calibration: " + calibrationfinal.ToString() + "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
        }

        /// <summary>
        /// With modulation on, measures the spectrum at 1x, 2x and 5x channel bandwidth and
        /// compares the strongest level below and above the channel with the center level.
        /// </summary>
        private bool TestRFChannelUsage(TreeNode node)
        {
            int citacmv = 0;
            float f;
            float LR;
            float a;
            float aLR;
            float hi;
            float hiLR;
        // citacmv is incremented on each pass, so the first failure at any bandwidth restarts all
        // three measurements once, and the second failure fails the step.
        znovumerit:
            citacmv = citacmv + 1;
            f = 0;
            LR = 0;
            a = 0;
            aLR = 0;
            hi = 0;
            hiLR = 0;

            string resp = function_UCA(UCA_FC.SetRFModulation, "1");
            if (resp != "X1\r\nX 1\r\n")
            {
                Writelog("Invalid response on Modulation ON, resp: " + resp);
                ShowError("Invalid response on Modulation ON, resp: " + resp);
                node.BackColor = Color.Red;
                node.Checked = false;
                return false;
            }
            else
            {
                // One channel BW
                spektrak.SAConfig1chBW();

                //call scpi helper dll function to get marker value
                spektrak.saGetMax1ChBW(ref f, ref a, ref LR, ref aLR, ref hi, ref hiLR);
                Writelog($"chb 1: ");

                Writelog($"Frequency Max Lo      : {f / 1.0e6:N6} MHz");
                Writelog($"Level Lo              : {a:N1}dBm");
                Writelog($"Level Lo Rel          : {a - aLR:N1}dBm");
                Writelog($"Frequency Max Center  : {LR / 1.0e6:N6} MHz");
                Writelog($"Level Center          : {aLR:N1}dBm");
                Writelog($"Frequency Max Hi      : {hi / 1.0e6:N6} MHz");
                Writelog($"Level Hi              : {hiLR:N1}dBm");
                Writelog($"Level Hi Rel          : {hiLR - aLR:N1}dBm");

                // Both sides must be more than 30 dB below the center; e.g. center -20 dBm, low
                // -55 dBm and high -52 dBm give -35 and -32, which pass here but fail the -36
                // limit used for 2x and 5x.
                if ((hiLR - aLR < -30) && (a - aLR < -30))
                {
                    Writeprotocol("CHB", $"RF Channel Usage 1xChBW: {a - aLR:N1}, {hiLR - aLR:N1}, dBm", "OK");
                    Writelog($"RF Channel Usage 1xChBW: {a - aLR:N1}, {hiLR - aLR:N1}, dBm" + "OK");
                }
                else
                {
                    if (citacmv < 2)
                    {
                        Writelog("Nové měření.");
                        goto znovumerit;
                    }
                    Writeprotocol("CHB", $"RF Channel Usage 1xChBW: {a - aLR:N1}, {hiLR - aLR:N1}, dBm", "ERROR");
                    Writelog($"RF Channel Usage 1xChBW: {a - aLR:N1}, {hiLR - aLR:N1}, dBm" + "ERROR");
                    ShowError("RF Channel Usage 1xChBW error");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    return false;
                }

                //Two channel BW

                spektrak.SAConfig2chBW();

                //call scpi helper dll function to get marker value
                spektrak.saGetMax2ChBW(ref f, ref a, ref LR, ref aLR, ref hi, ref hiLR);
                Writelog($"chb 2: ");

                Writelog($"Frequency Max Lo      : {f / 1.0e6:N6} MHz");
                Writelog($"Level Lo              : {a:N1}dBm");
                Writelog($"Level Lo Rel          : {a - aLR:N1}dBm");
                Writelog($"Frequency Max Center  : {LR / 1.0e6:N6} MHz");
                Writelog($"Level Center          : {aLR:N1}dBm");
                Writelog($"Frequency Max Hi      : {hi / 1.0e6:N6} MHz");
                Writelog($"Level Hi              : {hiLR:N1}dBm");
                Writelog($"Level Hi Rel          : {hiLR - aLR:N1}dBm");

                if ((hiLR - aLR < -36) && (a - aLR < -36))
                {
                    Writeprotocol("CHB", $"RF Channel Usage 2xChBW: {a - aLR:N1}, {hiLR - aLR:N1}, dBm", "OK");
                    Writelog($"RF Channel Usage 2xChBW: {a - aLR:N1}, {hiLR - aLR:N1}, dBm" + "OK");
                }
                else
                {
                    if (citacmv < 2)
                    {
                        Writelog("Nové měření.");
                        goto znovumerit;
                    }
                    Writeprotocol("CHB", $"RF Channel Usage 2xChBW: {a - aLR:N1}, {hiLR - aLR:N1}, dBm", "ERROR");
                    Writelog($"RF Channel Usage 2xChBW: {a - aLR:N1}, {hiLR - aLR:N1}, dBm" + "ERROR");
                    ShowError("RF Channel Usage 2xChBW error");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    return false;
                }

                //Five channel BW

                spektrak.SAConfig5chBW();

                //call scpi helper dll function to get marker value
                spektrak.saGetMax5ChBW(ref f, ref a, ref LR, ref aLR, ref hi, ref hiLR, ref spectrogram);
                Writelog($"chb 5: ");

                Writelog($"Frequency Max Lo      : {f / 1.0e6:N6} MHz");
                Writelog($"Level Lo              : {a:N1}dBm");
                Writelog($"Level Lo Rel          : {a - aLR:N1}dBm");
                Writelog($"Frequency Max Center  : {LR / 1.0e6:N6} MHz");
                Writelog($"Level Center          : {aLR:N1}dBm");
                Writelog($"Frequency Max Hi      : {hi / 1.0e6:N6} MHz");
                Writelog($"Level Hi              : {hiLR:N1}dBm");
                Writelog($"Level Hi Rel          : {hiLR - aLR:N1}dBm");

                if ((hiLR - aLR < -36) && (a - aLR < -36))
                {
                    Writeprotocol("CHB", $"RF Channel Usage 5xChBW: {a - aLR:N1}, {hiLR - aLR:N1}, dBm", "OK");
                    Writelog($"RF Channel Usage 5xChBW: {a - aLR:N1}, {hiLR - aLR:N1}, dBm" + "OK");
                }
                else
                {
                    if (citacmv < 2)
                    {
                        Writelog("Nové měření.");
                        goto znovumerit;
                    }
                    Writeprotocol("CHB", $"RF Channel Usage 5xChBW: {a - aLR:N1}, {hiLR - aLR:N1}, dBm", "ERROR");
                    Writelog($"RF Channel Usage 5xChBW: {a - aLR:N1}, {hiLR - aLR:N1}, dBm" + "ERROR");
                    ShowError("RF Channel Usage 5xChBW error");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    return false;
                }

            
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
        }

        /// <summary>
        /// Powers channel 2, waits two seconds, and passes when the "D" reply contains "D OK";
        /// failure shows both the error dialog and a second notice.
        /// </summary>
        private bool TestDALI(TreeNode node)
        {
            RIGOLDP832A.writeLine(":OUTP CH2,ON");
            Thread.Sleep(2000);
            string resp = function_UCA(UCA_FC.ReadDALI, "");
            Writelog("Vyčtená odpoveď   : " + resp);
            if (resp.Contains("D OK"))
            {
                Writeprotocol("DALI", "DALI bus", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                Writeprotocol("DALI", "DALI bus", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("DALI bus not worked!");

                FormWhatDoNext form16 = new FormWhatDoNext("Nefunkční DALI sběrnice!", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                form16.ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Measures the channel 1 power before and after sending "P1"; both readings are taken
        /// before either is judged, and the node colors are left to Test.
        /// </summary>
        private bool LowPowerMode(TreeNode node)
        {
            RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
            double testpowernormal = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));
            // set low power mode
            STLinkport.WriteLine("P1");
            Thread.Sleep(2000);
            //test low power mode
            RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
            double testpowerlow = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));
            // test normal power mode
            if (testpowernormal > 0.003 & testpowernormal < 0.3)
            {
                Writelog("Normal power mode: " + testpowernormal.ToString() + " W");
                Writeprotocol("NORPWR", "Normal power mode: " + testpowernormal.ToString() + " W", "OK");
            }
            else
            {
                Writelog("Normal power mode: " + testpowernormal.ToString() + " W");
                Writeprotocol("NORPWR", "Normal power mode: " + testpowernormal.ToString() + " W", "ERROR");
                ShowError("Normal power mode: " + testpowernormal.ToString() + " W");
                return false;
            }
            // test low power mode
            if (testpowerlow > 0.001 & testpowerlow < 0.3)
            {
                Writelog("Low power mode: " + testpowerlow.ToString() + " W");
                Writeprotocol("LOWPWR", "Low power mode: " + testpowerlow.ToString() + " W", "OK");

            }
            else
            {
                Writelog("LOW power mode: " + testpowerlow.ToString() + " W");
                Writeprotocol("LOWPWR", "Low power mode: " + testpowerlow.ToString() + " W", "ERROR");
                ShowError("Low power mode: " + testpowerlow.ToString() + " W");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Asks the server to assign an RF address, writes it to the board as a decimal serial
        /// number, and on a matching echo asks the server to pair the address with the board.
        /// </summary>
        private bool SETRFAddress(TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_rf-addr"
                + "&id_vyrobku=" + FormStart.moduleID
                + "&vyrobni_cislo_dps=" + DPSmainserialnumber).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            //ADDRESSID;SN;RFADDR
            rozdelenaradka = datafromserver[0].Split(';');
            if (rozdelenaradka[0].Contains("OK"))
            {
                RFaddress = rozdelenaradka[1].Replace("0x", "").Replace("0X", "");
                // The base-16 conversion accepts the "0x" prefix, e.g. "0x1A2B" is written as
                // "6699" and RFaddress keeps "1A2B".
                string pom = Convert.ToString(Convert.ToInt32(rozdelenaradka[1], 16), 10);
                Writelog("Get RFaddres : " + RFaddress);
                Writelog("Converted RFaddres : " + pom);

                // Both buffers are emptied so the check below sees only the reply to this write.
                STLinkport.DiscardInBuffer();
                STLinkport.DiscardOutBuffer();


                string resp = function_UCA(UCA_FC.WriteSN, pom);
                string zadaved = "S" + pom;
                Writelog("Požadovaná odpověď: " + zadaved);
                Writelog("Vyčtená odpoveď   : " + resp);
                // The reply must contain "S" followed by the decimal address; a failed server
                // pairing only logs and returns false, and Test then shows the error.
                if (resp.Contains(zadaved))
                {

                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_rf-addr"
                   + "&vyrobni_cislo_dps=" + DPSmainserialnumber
                   + "&rf-addr=0x" + RFaddress).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(';');
                    if(rozdelenaradka[0].Contains("OK"))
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

                    FormWhatDoNext form16 = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    form16.ShowDialog();
                    return false;
                }

            }
            else
            {
                Writelog("RFaddres not generated.");
                return false;
            }
        }

        /// <summary>
        /// Shows a non-modal prompt and polls the board with "V" every cycle until it has seen both
        /// "V 100" and "V 000", in any order.
        /// </summary>
        private void Testmagnet(TreeNode node)
        {
            bool S100 = false;
            bool S000 = false;

            Writelog("Magnet sensor test...");

            FormWhatDoNext form14 = new FormWhatDoNext("Proveďte test magnetu:\r\n Stlačit magnet k čidlu.", "Nefunguje", "", "", "", Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow, "");
            form14.Show();
            Application.DoEvents();

            // The loop ends only when both states have been seen or FormStart.returnvalue is 1;
            // DoEvents keeps the prompt's button responsive.
            while (!(S100 & S000) == true)
            {
                Application.DoEvents();
                Thread.Sleep(100);
                STLinkport.Write("V" + "\r\n" + "}");

                string result = STLinkport.ReadExisting();

                if (result.Contains("V 100"))
                {
                    S100 = true;
                }

                if (result.Contains("V 000"))
                {
                    S000 = true;
                }

                // A value of 1 from the prompt fails the test and returns without closing the
                // prompt form.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        //error
                        Writelog("Test sensor: ERROR");
                        Writeprotocol("SEN", "Test sensor", "ERROR");
                        node.Checked = false;
                        node.BackColor = Color.Red;
                        ShowError("magnet sensor test - ERROR");
                        return;
                }
                Application.DoEvents();
                Thread.Sleep(500);
            }
            // success
            form14.Close();
            Writelog("magnet sensor test OK.");

            Writeprotocol("SEN", "magnet sensor test", "OK");
            node.Checked = false;
            node.BackColor = Color.LightGreen;
        }

        /// <summary>
        /// Takes a full sweep with the center, span and RBW fields, sends it to the server as
        /// newline-separated values, and uses the server's verdict: an answer containing "OK"
        /// passes.
        /// </summary>
        private void CreateSpectrogram(TreeNode node)
        {
            Writelog("Vytváření spektrogramu...");
            // Unchecked first, so the node is cleared even if the sweep or the send fails.
            node.Checked = false;

            if (spektrak.Spektrum(ref spectrogram, center, span, RBW))
            {
                Writelog("Vytvoření spektrogramu - OK");
                Writelog("Odesílání spektrogramu...");

                // The answer text is also written as the protocol status, so the server's wording
                // appears in the status column.
                string answer = SERVER.SENDSPECTROGRAM(DPSmainserialnumber, "spektrogram", string.Join("\n", spectrogram), center, span, RBW, mode);
                if (answer.Contains("OK"))
                {
                    Writelog("Vyhodnocení spektrogramu " + answer);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", answer);
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writelog("Vyhodnocení spektrogramu " + answer);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", answer);
                    ShowError("Vyhodnocení spektrogramu " + answer);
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
