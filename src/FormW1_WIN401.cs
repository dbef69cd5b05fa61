/*
 * Programs and tests one circuit board per pass on a fixture, then records the result with a
 * server. For each board it reads the serial number from a scan dialog and powers the board from a
 * supply driven by SCPI over the network. It then uploads firmware, tunes and checks the radio
 * with a spectrum analyser, and exercises the board's inputs through fixture outputs set over
 * Modbus. Start runs the per-board loop inside the form's Load event. Test walks the tree-view
 * steps by fixed index, and EndTest reports the result, cuts the power and asks how to continue.
 * The steps share state through fields: the firmware table from FindFWs, the calibration from
 * TestRFCalibrate, the error flag set by ShowError and one Modbus value buffer. Everything runs on
 * the UI thread, so the logging and polling code calls Application.DoEvents to keep the window
 * painting.
 */
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace AutoTester3
{
    public class FormW1_WIN401 : Form
    {
        /// <summary>
        /// Set only by ShowError and cleared at the start of each Test. While it is false, the next
        /// ShowError runs the full failure handling; after that, ShowError only switches the supply
        /// output off.
        /// </summary>
        private bool error;
        /// <summary>
        /// Board serial from the scan dialog. It goes into most server requests and onto both kinds
        /// of label.
        /// </summary>
        private string DPSmainserialnumber;
        /// <summary>
        /// Overwritten for every row in FindFWs, so the last row's values remain. DPSID feeds the
        /// programming check in UploadChip, and DPSname goes onto the success label.
        /// </summary>
        private string DPSname;
        private string DPSID;
        private string addressID;
        /// <summary>
        /// Each successful upload appends one path and a comma, and Start empties it for every
        /// board. CreateLabel prints it, and the same rule holds for FWID, whose trailing comma
        /// CreateLabel trims, so "12,34," is sent as "12,34".
        /// </summary>
        private string FWNAME;
        private string FWID;
        /// <summary>
        /// Hex digits of the board's RF address with any 0x or 0X prefix removed. SETRFAddress sets
        /// it, and the label and server calls put 0x back.
        /// </summary>
        private string RFaddress;
        /// <summary>
        /// Reused by several methods for the latest server reply split into lines, so element 0
        /// always refers to the most recent request.
        /// </summary>
        private string[] datafromserver;
        /// <summary>
        /// Fields of the latest reply row, split on ';'.
        /// </summary>
        private string[] rozdelenaradka;
        private TextBox TbLog;
        private TextBox TbProtokol;
        private TreeView treeView1;
        private SplitContainer splitContainer4;
        private SplitContainer splitContainer5;
        private SplitContainer splitContainer6;
        private Button BtInfo;
        private FindSettings findsetting = new FindSettings();
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        private SendDataToServer SERVER = new SendDataToServer();
        private SerialPort STLinkport = new SerialPort();
        private scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
        private sadev.SAdev spektrak = new sadev.SAdev();
        private Modbus_Poll_CS.modbus MODBUSMASTER = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// One-element buffer shared by both Modbus helpers. After a read, values[0] holds that
        /// register, which is how Start's polling loop sees the fixture value.
        /// </summary>
        private ushort[] values = new ushort[1];
        /// <summary>
        /// Text appended after RDP= in the final upload. Start sets it from server parameter 143
        /// before each board.
        /// </summary>
        private string RDP = "";
        /// <summary>
        /// Sweep settings for CreateSpectrogram. A centre of 2.0125e9 and a span of 3.975e9 cover
        /// 2.0125e9 − 1.9875e9 = 25e6 Hz up to 2.0125e9 + 1.9875e9 = 4.0e9 Hz, at a 100 kHz
        /// resolution bandwidth.
        /// </summary>
        private double center = 2.0125e9;
        private double span = 3.975e9;
        private double RBW = 100000d;
        private string mode = "rx";
        /// <summary>
        /// Filled first by the five-channel-bandwidth measurement in TestRFChannelUsage, then
        /// replaced by CreateSpectrogram's sweep before it is sent.
        /// </summary>
        private float[] spectrogram = null;
        /// <summary>
        /// Scratch copy of the last reply read by some command helpers.
        /// </summary>
        private string pom1 = "";
        /// <summary>
        /// Best result of the latest calibration search; TestWriteRFcalibration writes
        /// calibrationfinal to the board. The starting values -1 and -200 mean that no carrier
        /// reading has been kept yet.
        /// </summary>
        private float frekvencefinal = 0f;
        private int calibrationfinal = -1;
        private float amplitudefinal = -200f;
        private System.ComponentModel.IContainer components = null;

        public static SerialPort GWINSTEKPort = new SerialPort();

        private delegate void BarCodeEnd();

        /// <summary>
        /// Commands accepted by function_UCA. Each member maps to one helper that sends a short
        /// text command to the board over STLinkport and returns the reply or a fixed text.
        /// </summary>
        private enum UCA_FC
        {
            Connect,
            Close,
            ReadRegister,
            WriteRegister,
            ReadRFCal,
            WriteRFCal,
            ReadADCal,
            ReadDALI,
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
        /// Opens the Modbus master with the port and baud rate from settings, then the board's
        /// serial port, before Load starts the test loop; Form_Closed closes both. A non-numeric
        /// baud setting makes Convert.ToInt32 throw here, before the form is shown.
        /// </summary>
        public FormW1_WIN401()
        {
            InitializeComponent();
            MODBUSMASTER.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
            OpenCommunicationwithmodule();
        }

        /// <summary>
        /// Runs one pass per board and loops again while FormStart.returnvalue is 1 after Test.
        /// Each pass resets the tree and firmware fields and reads the protection setting from the
        /// server. It then powers the supply, clears register 10, asks for the serial, waits for
        /// the fixture and runs Test. Form_Load calls it, so the whole session runs inside the Load
        /// event.
        /// </summary>
        private void Start()
        {
            // Counts rejected scans. Two retries are allowed, so the third empty or all-zero
            // serial closes the form.
            int attempts = 0;
            while (true)
            {
                BtInfo.Visible = false;
                FWID = "";
                FWNAME = "";
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                // Re-checking and greying every node undoes ShowError, which unchecks all nodes,
                // and clears each step's colour from the previous board.
                foreach (TreeNode treeNode in treeView1.Nodes)
                {
                    treeNode.Checked = true;
                    treeNode.BackColor = Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();
                this.Text = FormStart.moduleNAME;
                findpic.FIND("automat", splitContainer5.Panel2, this.Name);
                // Listing "\r\n" before "\n" makes a CRLF count as one separator, instead of
                // leaving an empty element between the two characters.
                datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=143", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("Ochrana procesoru - parametr 143: " + datafromserver[0]);
                // The longer phrase tested next contains the shorter one, so it must be tested
                // first; otherwise it would map to 1 instead of 2. Text that matches none of the
                // phrases also maps to 1.
                if (datafromserver[0].Contains("žádná"))
                {
                    RDP = "0";
                }
                else if (datafromserver[0].Contains("proti vyčtení a zápisu"))
                {
                    RDP = "2";
                }
                else if (datafromserver[0].Contains("proti vyčtení"))
                {
                    RDP = "1";
                }
                else
                {
                    RDP = "1";
                }
                // Reconnects and reconfigures the supply for every board, which leaves channel 1
                // switched on.
                StartTestRigol();
                // With mask 65535 the whole register is replaced, so register 10 becomes 0
                // whatever it held.
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 65535, 0);
                // Cleared first, so a dialog closed without a scan leaves null instead of the
                // previous board's code.
                FormStart.qrcode = null;
                FormQRCode qrForm = new FormQRCode("Načti DPS");
                qrForm.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                // Written before the check, so a rejected scan still appears in the protocol. A
                // null serial is logged as 000000, and "42" as 000042.
                Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, '0'));
                // The non-short-circuit | is harmless here because the string == operator accepts
                // null.
                if (DPSmainserialnumber == "" | DPSmainserialnumber == null | DPSmainserialnumber == "000000")
                {
                    if (attempts < 2)
                    {
                        attempts++;
                        continue;
                    }
                    Close();
                    return;
                }
                else
                {
                    // Read-modify-write of register 5: the four bits under mask 15 are cleared,
                    // then value 3 is set.
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 5, 15, 3);
                    FormWhatDoNext insertForm = new FormWhatDoNext("Vložte DPS do fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                    // Shown modeless, so the polling loop below can run while the prompt is on
                    // screen.
                    insertForm.Show();
                    // Polls register 19 every 500 ms until it reads 100 or less. The first read
                    // comes before the loop, so an already low value skips the wait entirely.
                    ModbusReadFunction(MODBUSMASTER, 2, 19);
                    while (values[0] > 100)
                    {
                        ModbusReadFunction(MODBUSMASTER, 2, 19);
                        Application.DoEvents();
                        Thread.Sleep(500);
                    }
                    insertForm.Close();
                    Test();
                }
                // FormStart.returnvalue is read as it stands after Test. 1 starts another pass, 2
                // sets work to "mechanical" and closes, 3 clears work and closes, and 4 clears
                // work and keeps the form open. Any other value just ends the loop.
                if (FormStart.returnvalue == 1)
                {
                    continue;
                }
                if (FormStart.returnvalue == 2)
                {
                    FormStart.work = "mechanical";
                    Close();
                }
                if (FormStart.returnvalue == 3)
                {
                    FormStart.work = "";
                    Close();
                }
                if (FormStart.returnvalue == 4)
                {
                    FormStart.work = "";
                }
                break;
            }
        }

        /// <summary>
        /// Runs the checked tree steps by index 0 to 9, so the node order built in
        /// InitializeComponent must match these indexes. A step runs only while its node is
        /// checked. Because the first ShowError unchecks every node, the steps after a failure are
        /// skipped and the run goes straight to EndTest. The uploads at 1 and 8 use the firmware
        /// table that step 0 loads, and step 3 writes the value that step 2 found.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            // Cleared here, so ShowError's full handling happens at most once per board.
            error = false;
            if (treeView1.Nodes[0].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[0];
                // Writes 32 over the whole of register 10, replacing the 0 that Start wrote.
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 65535, 32);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Thread.Sleep(1000);
                // Fills FormStart.FW, the table that every UploadChip call in this run searches.
                // Within this form it is loaded only here.
                FindFWs(FormStart.moduleID);
                Writelog("UploadChip FW - bootloader");
                // Selects firmware rows whose designation contains "U1a". The two argument strings
                // go unchanged to the upload method found through the processor table.
                UploadChip("U1a", "-c SWD UR -OB RDP=0 -OB IWDG_SW=1 -ME -P", "", treeView1.Nodes[0]);
                Thread.Sleep(1000);
                // Power-cycles the board, then reads everything that reached the serial port since
                // the last read. That text must contain RUN; it is read only after the second 2 s
                // wait.
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                Thread.Sleep(2000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Thread.Sleep(2000);
                string bootOutput = STLinkport.ReadExisting();
                if (bootOutput.Contains("RUN"))
                {
                    Writelog("Bootloader RUN - OK");
                }
                else
                {
                    Writelog("Bootloader RUN - ERROR");
                    ShowError("Bootloader RUN - ERROR");
                }
            }
            if (treeView1.Nodes[1].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[1];
                Writelog("UploadChip FW - test");
                // Same upload path as step 0, for designation U1b, using the table loaded there.
                UploadChip("U1b", "-c SWD UR -P", "-Rst", treeView1.Nodes[1]);
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                Thread.Sleep(2000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Thread.Sleep(2000);
                string testOutput = STLinkport.ReadExisting();
                if (testOutput.Contains("READY"))
                {
                    Writelog("Test aplication READY - OK");
                }
                else
                {
                    Writelog("Test aplication READY - ERROR");
                }
            }
            if (treeView1.Nodes[2].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[2];
                Writelog("SA44A init");
                // If the analyser cannot be connected or configured, the step ends through
                // ShowError without starting the calibration.
                if (!spektrak.Connect())
                {
                    ShowError("Not possible connect spectrum analyser!");
                }
                else
                {
                    Writelog("Spectrum analyser found: " + spektrak.DevInfo());
                    if (!spektrak.SAConfig())
                    {
                        Writelog("ERROR not possible configure spectrum analyser");
                        ShowError("Not possible configure spectrum analyser!");
                    }
                    else if (TestRFCalibrate(treeView1.Nodes[2]))
                    {
                        treeView1.Nodes[2].Checked = false;
                        treeView1.Nodes[2].BackColor = Color.LightGreen;
                    }
                    else
                    {
                        treeView1.Nodes[2].Checked = false;
                        treeView1.Nodes[2].BackColor = Color.Red;
                        ShowError("TestWriteRFcalibration - ERROR");
                    }
                }
            }
            if (treeView1.Nodes[3].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[3];
                // Writes the calibration value that step 2 left in calibrationfinal.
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
                treeView1.SelectedNode = treeView1.Nodes[4];
                // On failure the node ends grey, replacing the red that TestRFChannelUsage set.
                if (TestRFChannelUsage(treeView1.Nodes[4]))
                {
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.Gray;
                }
            }
            if (treeView1.Nodes[5].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[5];
                // CreateSpectrogram sets the node's colour and check state itself.
                CreateSpectrogram(treeView1.Nodes[5]);
            }
            if (treeView1.Nodes[6].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[6];
                // TestInputs reports only through ShowError and leaves the node's colour and
                // checkbox as they are.
                TestInputs(treeView1.Nodes[6]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[7].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[7];
                // Test adds its own ShowError on failure; when SETRFAddress has already called it,
                // this call only switches the power off.
                if (SETRFAddress(treeView1.Nodes[7]))
                {
                    treeView1.Nodes[7].Checked = false;
                    treeView1.Nodes[7].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[7].Checked = false;
                    treeView1.Nodes[7].BackColor = Color.Red;
                    ShowError("SET RFaddress - ERROR");
                }
                Application.DoEvents();
            }
            if (treeView1.Nodes[8].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[8];
                Writelog("UploadChip FW - final");
                // The final upload appends the RDP text chosen in Start, so the default case ends
                // the arguments with "-OB RDP=1 -Rst".
                UploadChip("U1c", "-c SWD UR -P", "0x08000000 -OB BOR_LEV=1 -OB IWDG_SW=0 -OB RDP=" + RDP + " -Rst", treeView1.Nodes[8]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[9].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[9];
                // Registers the uploaded firmware with the server and offers the label.
                CreateLabel(FormStart.moduleID, treeView1.Nodes[9]);
                treeView1.Refresh();
                Application.DoEvents();
            }
            // Always reached, so results are sent and the power is removed even after a failure.
            EndTest();
        }

        /// <summary>
        /// Sends the protocol and the log to the server together with the error flag. It then
        /// clears register 10, turns the supply output off, closes the analyser, shows OK or ERROR
        /// on BtInfo and, on error, mails the log. The closing dialog is modal, so Start's branch
        /// on FormStart.returnvalue runs only after the operator dismisses it.
        /// </summary>
        private void EndTest()
        {
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 65535, 0);
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            Writelog("Power disconnected.");
            spektrak.Close();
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
                // Only failed boards send the log by e-mail.
                email.SEND(this.Name, TbLog.Text);
            }
            FormWhatDoNext nextForm = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            nextForm.ShowDialog();
        }

        /// <summary>
        /// Registers the uploaded firmware against the board on the server. When the reply is
        /// exactly "OK;" followed by the serial, it offers to print a label. Any other reply shows
        /// the server text in a message box and writes an ERROR protocol row. The node is unchecked
        /// in every case.
        /// </summary>
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            if (!error)
            {
                // Pulses register 13 with 3840, 0, 3840, 0 at 100 ms spacing. ShowError uses the
                // same pattern three times at 200 ms spacing.
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 3840);
                Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 0);
                Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 3840);
                Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 0);
            }
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWID.TrimEnd(','), "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // Exact comparison: any extra field or trailing character in the first line fails it.
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");
                DialogResult answer = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Chcete vytisknout označovací štítek?\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                if (answer == DialogResult.Yes)
                {
                    string testedOn = "Otestovano na: " + FormStart.kazetaNAME;
                    string partNumber = "PN: " + FormStart.moduleID;
                    // FWNAME is comma-separated, so a board with two uploads prints both paths,
                    // each with two fixed path prefixes removed.
                    string description = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FWNAME.Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
                    string userName = FormStart.uzivatelJmeno;
                    string date = DateTime.Now.ToString();
                    string barcode = DPSmainserialnumber;
                    string serialNumber = DPSmainserialnumber;
                    string address = "0x" + RFaddress;
                    string copies = "1";
                    string printer = FormStart.printerNAME;
                    PrintLabelviamng label = new PrintLabelviamng();
                    // Print takes ten positional text fields. ShowError fills the same slots with
                    // error text and a status instead of the address.
                    label.Print(testedOn, partNumber, description, userName, date, barcode, serialNumber, address, copies, printer);
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    // Declining the print leaves the node grey even though registration succeeded.
                    node.BackColor = Color.LightGray;
                }
            }
            else
            {
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
            }
            node.Checked = false;
        }

        /// <summary>
        /// Handles a failed step. Every call first switches the supply output off. Only the first
        /// call per board, while error is false, does the rest: it pulses register 13, offers to
        /// print an error label or show the defect list, writes the protocol row, unchecks all tree
        /// nodes and sets error.
        /// </summary>
        private void ShowError(string chyba)
        {
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            if (!error)
            {
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 3840);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 0);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 3840);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 0);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 3840);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 0);
                FormWhatDoNext choiceForm = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                choiceForm.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // Padding to 130 keeps both Substring calls in range, since 60 + 70 = 130.
                        // A 20-character message gives its text plus 40 spaces on the first line
                        // and 70 spaces on the second. Text beyond 130 characters is dropped, and
                        // the padded text is also what reaches the protocol row below.
                        chyba = chyba.PadRight(130, ' ');
                        string title = "ERROR: ";
                        string firstLine = chyba.Substring(0, 60);
                        string secondLine = chyba.Substring(60, 70);
                        string userName = FormStart.uzivatelJmeno;
                        string date = DateTime.Now.ToString();
                        string barcode = DPSmainserialnumber;
                        string serialNumber = DPSmainserialnumber;
                        string status = "ERROR";
                        string copies = "1";
                        string printer = FormStart.printerNAME;
                        PrintLabelviamng label = new PrintLabelviamng();
                        label.Print(title, firstLine, secondLine, userName, date, barcode, serialNumber, status, copies, printer);
                        break;
                    // Button 3 prints nothing; any value other than 1 and 4 goes straight on.
                    case 3:
                        break;
                    case 4:
                        AT.FormShowDefects defectsForm = new AT.FormShowDefects();
                        defectsForm.ShowDialog();
                        break;
                }
                Writeprotocol("TEST", " ERROR: " + chyba, "");
                // Unchecking every node is what stops the rest of Test, because each later step is
                // guarded by its node's Checked flag.
                foreach (TreeNode treeNode in treeView1.Nodes)
                {
                    treeNode.Checked = false;
                }
                error = true;
            }
        }

        /// <summary>
        /// Builds FormStart.FW from the server's firmware list for the product, one row per
        /// non-empty reply line. Each line needs at least seven ';' fields. Field 4 becomes the
        /// designation that UploadChip matches, field 3 the processor type, field 2 the path with
        /// '/' turned into '\', and field 0 the firmware ID.
        /// </summary>
        private void FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // Blanking element 0 removes it from both the row count and the parse loop.
            datafromserver[0] = "";
            int count = 0;
            // The array is sized with the same non-empty test the loop uses, so count never passes
            // its last row. A reply "x\nA\n\nB\n" splits into five elements; with element 0
            // blanked, two rows result.
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];
            foreach (string line in datafromserver)
            {
                if (line != "")
                {
                    rozdelenaradka = line.Split(';');
                    FormStart.FW[count, 0] = rozdelenaradka[4];
                    FormStart.FW[count, 1] = rozdelenaradka[3];
                    FormStart.FW[count, 2] = rozdelenaradka[2].Replace("/", "\\");
                    FormStart.FW[count, 3] = rozdelenaradka[0];
                    DPSname = rozdelenaradka[6];
                    DPSID = rozdelenaradka[5];
                    Writelog("Nalezený FW #" + count.ToString());
                    count++;
                }
            }
        }

        /// <summary>
        /// Uploads the firmware for one designation. It tries each pair of firmware row and
        /// processor type where the row's type text contains the processor name and its designation
        /// contains oznaceninaDPS. For each such pair it asks the server whether the board may be
        /// programmed, then calls, through reflection, the method the processor table names. The
        /// first success records the firmware and returns. A failed upload calls ShowError and the
        /// search continues.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, string preargs, string postargs, TreeNode node)
        {
            for (int fw = 0; fw < FormStart.FW.GetLength(0); fw++)
            {
                for (int type = 0; type < FormStart.PROCESORTYPE.GetLength(0); type++)
                {
                    if (!FormStart.FW[fw, 1].Contains(FormStart.PROCESORTYPE[type, 0]) || !FormStart.FW[fw, 0].Contains(oznaceninaDPS))
                    {
                        continue;
                    }
                    // Column 1 of the processor table names the upload method. An empty name stops
                    // the search with a message box and no ShowError, so error is left unchanged.
                    string uploadMethod = FormStart.PROCESORTYPE[type, 1];
                    if (uploadMethod == "")
                    {
                        MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                        return;
                    }
                    // Without a scanned code the pair is skipped, so the loops can end in the
                    // not-found error below.
                    if (FormStart.qrcode == "" | FormStart.qrcode == null)
                    {
                        continue;
                    }
                    // Asks the server whether this board is free to program. Codes are tested from
                    // specific to generic: 1, 4 and 5 stop the upload, 2 and 3 let the operator
                    // release the board first, and any other "error;" text fails only this pair.
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                    if (datafromserver[0].Contains("error;1"))
                    {
                        ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                        return;
                    }
                    else if (datafromserver[0].Contains("error;2"))
                    {
                        // Declining stops with ShowError. Accepting sends a release request, and
                        // the first line of its reply must contain OK before the upload goes
                        // ahead.
                        DialogResult answer = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                        if (answer != DialogResult.Yes)
                        {
                            ShowError(datafromserver[0].Replace("error;", ""));
                            return;
                        }
                        string[] release = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                        Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                        if (!release[0].Contains("OK"))
                        {
                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + release[0]);
                            return;
                        }
                    }
                    else if (datafromserver[0].Contains("error;3"))
                    {
                        DialogResult answer = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                        if (answer != DialogResult.Yes)
                        {
                            ShowError(datafromserver[0].Replace("error;", ""));
                            return;
                        }
                        string[] release = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                        // Unlike the case for code 2, this case also writes an ERROR row to the
                        // protocol even when the release then succeeds.
                        Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;", ""), "ERROR");
                        if (!release[0].Contains("OK"))
                        {
                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + release[0]);
                            return;
                        }
                    }
                    else if (datafromserver[0].Contains("error;4") || datafromserver[0].Contains("error;5"))
                    {
                        ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                        return;
                    }
                    else if (datafromserver[0].Contains("error;"))
                    {
                        ShowError(datafromserver[0].Replace("error;", ""));
                        // break leaves only the processor-type loop, so the next firmware row is
                        // still tried.
                        break;
                    }
                    // Type.GetMethod with just a name finds only public methods, which is why
                    // UploadSTlink is public. The target must accept three strings and return an
                    // int, where 1 means success.
                    Type formType = this.GetType();
                    System.Reflection.MethodInfo method = formType.GetMethod(uploadMethod);
                    if ((int)method.Invoke(this, new object[] { oznaceninaDPS, preargs, postargs }) == 1)
                    {
                        Writeprotocol("FW ", FormStart.FW[fw, 2], "OK");
                        // Each upload adds its ID and path with a trailing comma; the commas
                        // separate entries when a board receives several uploads.
                        FWID = FWID + FormStart.FW[fw, 3] + ",";
                        FWNAME = FWNAME + FormStart.FW[fw, 2] + ",";
                        node.BackColor = Color.LightGreen;
                        node.Checked = false;
                        return;
                    }
                    // After a failure the loops continue, so another matching row can still
                    // succeed and turn the node green.
                    Writeprotocol("FW ", "FW not uploaded to PCB." + DPSmainserialnumber, "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("FW nelze nahrát do DPS" + DPSmainserialnumber);
                }
            }
            // Reached when no upload succeeded; a board not failed yet had no row for the designation
            // and a known processor type, so nothing was uploaded.
            ShowError("Nebyl nalezen FW " + oznaceninaDPS + " pro výrobek " + FormStart.moduleID);
        }

        /// <summary>
        /// Upload method named in the processor table and called by UploadChip through reflection.
        /// It gives the designation it receives to a new STLINK object and copies that object's
        /// lastfirmware file into a fixed local temporary folder, overwriting any earlier file of
        /// the same name. The upload then runs on the copy with the caller's arguments, and exit
        /// code 0 returns 1; any other code returns 0.
        /// </summary>
        public int UploadSTlink(string oznaceniprocesoru, string preargs, string postargs)
        {
            STLINK stlink = new STLINK();
            stlink.FoundFW(oznaceniprocesoru);
            string tempFile = "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(stlink.lastfirmware);
            File.Copy(stlink.lastfirmware, tempFile, true);
            Writelog(tempFile + " " + preargs + " " + postargs);
            stlink.UploadCMD(tempFile, preargs, postargs);
            // The temporary folder is deleted before the exit code is checked.
            stlink.DeleteTempFolder();
            if (stlink.exitcode == 0)
            {
                Writelog("Processor ST upload OK.");
                return 1;
            }
            Writelog("Processor ST upload ERROR.");
            return 0;
        }

        private void Form_Load(object sender, EventArgs e)
        {
            // The whole per-board loop runs inside this Load handler.
            Start();
        }

        /// <summary>
        /// Connects to the supply at the configured address on port 5555 and sends the standard
        /// *IDN? identity query. Only when the reply contains the expected model text does it
        /// select channel 1, set 1 A and 3 V, switch the output on and wait 2 s. A wrong or empty
        /// reply shows a message box, and the run goes on without those settings.
        /// </summary>
        private void StartTestRigol()
        {
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                Writelog("Power source RigolDP832 connected!");
                RIGOLDP832A.writeLine(":INST CH1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 3");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Thread.Sleep(100);
                Writelog("Power source mode:CH1,3V,1A,ON");
                Thread.Sleep(2000);
            }
            else
            {
                Writelog("Power source RigolDP832 not connected!");
                MessageBox.Show("Power source RigolDP832 not connected!\r\n");
            }
        }

        /// <summary>
        /// Releases the Modbus master, the serial port and the analyser. It then sets current and
        /// voltage to zero on channels 1 and 2 and returns the supply to local control; these SCPI
        /// commands have to go out before its connection is closed.
        /// </summary>
        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            MODBUSMASTER.Close();
            STLinkport.Close();
            spektrak.Close();
            RIGOLDP832A.writeLine(":INST CH1");
            RIGOLDP832A.writeLine(":CURR 0.0");
            RIGOLDP832A.writeLine(":VOLT 0.0");
            RIGOLDP832A.writeLine(":INST CH2");
            RIGOLDP832A.writeLine(":CURR 0.0");
            RIGOLDP832A.writeLine(":VOLT 0.0");
            RIGOLDP832A.writeLine(":SYST:LOC");
            RIGOLDP832A.Close();
        }

        /// <summary>
        /// Replaces the protocol text with a header and adds the operator's name row.
        /// </summary>
        private void CreateProtokol()
        {
            TbProtokol.Text = "----------------------FUNCTION TEST----------\r\n";
            Writeprotocol("USER", FormStart.uzivatelJmeno, "");
        }

        private void OpenPictures(object sender, EventArgs e)
        {
            // Only picture boxes react; the image file is opened with its associated program
            // through the shell.
            PictureBox picture = sender as PictureBox;
            if (picture != null)
            {
                System.Diagnostics.Process.Start(picture.ImageLocation);
            }
        }

        /// <summary>
        /// Appends a timestamped line to TbLog. CR and LF become spaces so every entry stays on one
        /// line, so a reply "N1\r\nN 1\r\n" is logged as "N1  N 1  ". DoEvents lets the window
        /// repaint, because the tests run on the UI thread.
        /// </summary>
        private void Writelog(string message)
        {
            message = message.Replace("\r", " ").Replace("\n", " ");
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Appends a timestamped protocol row with "fce: message" padded to 60 characters, then the
        /// status between bars. For example, "CAL: x" gets 54 spaces and then "|OK|". Longer text
        /// is not cut, so its status column moves right. Unlike Writelog, line breaks inside the
        /// message are kept.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string line = fce + ": " + message;
            int padding = 60 - line.Length;
            string paddedLine = line;
            for (int n = 0; n < padding; n++)
            {
                paddedLine += " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + paddedLine + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        private void TbLog_Click(object sender, EventArgs e)
        {
            // The log sits in Panel1, so a distance of 700 widens it; clicking the protocol box
            // sets 100 to widen the protocol instead.
            splitContainer6.SplitterDistance = 700;
            this.Refresh();
        }

        private void TbProtokol_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 100;
            this.Refresh();
        }

        /// <summary>
        /// Closes STLinkport if it is open, then reopens it on the configured name at 115200 baud,
        /// 8 data bits, no parity and one stop bit. The 250 ms timeouts affect blocking reads and
        /// writes only. ReadExisting, which Read_UCA and the tests use, returns at once with
        /// whatever is buffered.
        /// </summary>
        private void OpenCommunicationwithmodule()
        {
            if (STLinkport.IsOpen)
            {
                STLinkport.Close();
            }
            STLinkport.PortName = findsetting.FindValueOf("STLinkport");
            STLinkport.BaudRate = 115200;
            STLinkport.DataBits = 8;
            STLinkport.Parity = Parity.None;
            STLinkport.StopBits = StopBits.One;
            STLinkport.ReadTimeout = 250;
            STLinkport.WriteTimeout = 250;
            STLinkport.Open();
        }

        /// <summary>
        /// Tunes the board's calibration value until its carrier lies within 2000 Hz of 8.6795e8 Hz
        /// (867.95 MHz), using the analyser's peak search. The carrier is switched on first and
        /// must give the exact echo expected. Then up to 32 steps run from calibration 20, keeping
        /// the best reading in calibrationfinal, frekvencefinal and amplitudefinal. The carrier is
        /// switched off in every case, and a failure adds ShowError and a dialog.
        /// </summary>
        private bool TestRFCalibrate(TreeNode node)
        {
            float frequency = 0f;
            float amplitude = 0f;
            // Any value of 2000 or more fails the final check. The loop forces that with 1e6 when
            // no carrier is found, 1e7 when calibration drops below 0 and 1e8 when it rises above
            // 63. A wrong carrier echo leaves the starting value 1e7.
            float bestDifference = 1e7f;
            string response = function_UCA(UCA_FC.SetRFNosna, "1");
            if (response != "N1\r\nN 1\r\n")
            {
                Writelog("Invalid response on Carrier ON, resp: " + response);
            }
            else
            {
                int step = 0;
                int calibration = 20;
                float difference;
                float absDifference;
                // As a float this target rounds to a multiple of 64 Hz, since floats between 2^29
                // and 2^30 are 64 apart. Measured frequencies have the same step, which is far
                // below the 2000 Hz limit.
                float targetFrequency = 8.6795e8f;
                calibrationfinal = -1;
                for (; step < 32; step++)
                {
                    Writelog("");
                    function_UCA(UCA_FC.SetRFCal, calibration.ToString());
                    // Gives the new value 400 ms to settle before the measurement.
                    Thread.Sleep(400);
                    // Takes up to three peak readings and stops at the first at or above -90 dBm.
                    // If all three are weaker, the search ends as "no carrier".
                    for (int retries = 3; retries > 0; retries--)
                    {
                        spektrak.saGetMax(ref frequency, ref amplitude);
                        if (amplitude >= -90d)
                        {
                            break;
                        }
                    }
                    if (amplitude < -90d)
                    {
                        Writelog("No carrier found");
                        bestDifference = 1e6f;
                        break;
                    }
                    difference = frequency - targetFrequency;
                    absDifference = difference;
                    if (absDifference < 0f)
                    {
                        absDifference = -absDifference;
                    }
                    Writelog(string.Format("cal: {0}, frequence: {1:N3} MHz  amplitude: {2:N0} dBm, dif: {3:N0}", calibration, frequency / 1e6f, amplitude, difference));
                    // Only a strictly smaller error is kept. The first step that does not improve
                    // ends the search with the previous best value, so an overshoot larger than
                    // the last error stops it.
                    if (absDifference < bestDifference)
                    {
                        bestDifference = absDifference;
                        calibrationfinal = calibration;
                        frekvencefinal = frequency;
                        amplitudefinal = amplitude;
                    }
                    else
                    {
                        Writelog("Calibration finished");
                        break;
                    }
                    // The step size is |difference| / 1500, truncated, when that is above 2;
                    // otherwise it is 1. A reading 50,000 Hz high gives 33.3, so calibration 20
                    // moves to 53. A reading 2,000 Hz low gives 1.33, so it moves to 19. High
                    // readings raise the value and low readings lower it.
                    absDifference /= 1500f;
                    if (difference > 0f)
                    {
                        if (absDifference > 2f)
                        {
                            calibration += (int)absDifference;
                        }
                        else
                        {
                            calibration++;
                        }
                        if (calibration > 63)
                        {
                            bestDifference = 1e8f;
                            Writelog("Calibration not possible, cal > 63");
                            break;
                        }
                    }
                    else
                    {
                        if (absDifference > 2f)
                        {
                            calibration -= (int)absDifference;
                        }
                        else
                        {
                            calibration--;
                        }
                        if (calibration < 0)
                        {
                            bestDifference = 1e7f;
                            Writelog("Calibration not possible, cal < 0");
                            break;
                        }
                    }
                }
                Writelog("Aproximation steps: -----------" + (step + 1).ToString() + "-----------");
                Writelog("Frequency  : " + string.Format("{0:N6}", frekvencefinal / 1e6f) + " MHz");
                Writelog("Calibration: " + calibrationfinal.ToString());
                Writelog("Level      : " + string.Format("{0:N1}", amplitudefinal) + "dBm");
            }
            response = function_UCA(UCA_FC.SetRFNosna, "0");
            if (response != "N0\r\nN 0\r\n")
            {
                Writelog("ERROR command N0");
            }
            // The test passes only if the best error stayed below 2000 Hz.
            if (bestDifference < 2000f)
            {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1e6f, amplitudefinal), "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1e6f, amplitudefinal), "ERROR");
            node.BackColor = Color.Red;
            node.Checked = false;
            ShowError("Calibration Error");
            // This dialog follows the one ShowError may have shown, so the operator sees two
            // prompts on the first failure.
            FormWhatDoNext failForm = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
            failForm.ShowDialog();
            return false;
        }

        /// <summary>
        /// Single entry point for board commands: it maps each UCA_FC value to its helper and
        /// passes data through. Connect and Close act on the serial port itself. LowEnergy writes
        /// "P1" directly without draining or reading. The default text is returned only for values
        /// outside the enum.
        /// </summary>
        private string function_UCA(UCA_FC funkce, string data = "")
        {
            switch (funkce)
            {
                case UCA_FC.Connect:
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
                case UCA_FC.ReadDALI:
                    return ReadDALI();
                case UCA_FC.WriteADCal:
                    return WriteADCal(data);
                case UCA_FC.ReadValue:
                    return ReadValue();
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
                    return Write_UCA("P1");
                case UCA_FC.SetRFModulation:
                    return SetModulation(data);
                default:
                    return "Error command.";
            }
        }

        /// <summary>
        /// Shared helper pattern: Read_UCA_buffer first drains and logs leftover input so the reply
        /// is not mixed with earlier text; then the command goes out with CRLF and whatever has
        /// arrived is read. Here the read follows the write with no delay, so only text already
        /// received is returned. The first two characters are dropped, and shorter replies are
        /// returned whole so Substring cannot throw.
        /// </summary>
        private string ReadRegister(string data)
        {
            Read_UCA_buffer();
            Write_UCA("R " + data);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            return pom1.Substring(2);
        }

        private string WriteRegister(string data)
        {
            Read_UCA_buffer();
            Write_UCA("W " + data);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            return pom1.Substring(2);
        }

        private string ReadRFCal()
        {
            Read_UCA_buffer();
            Write_UCA("C");
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            return pom1.Substring(2);
        }

        /// <summary>
        /// Sends "C" plus the value, such as "C20", and returns the full reply.
        /// TestWriteRFcalibration compares that reply as a whole, unlike ReadRFCal, which drops two
        /// characters.
        /// </summary>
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

        private string ReadDALI()
        {
            Read_UCA_buffer();
            Write_UCA("D");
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

        /// <summary>
        /// Waits 1500 ms, the longest delay of these helpers, before reading.
        /// </summary>
        private string ReadValue()
        {
            Read_UCA_buffer();
            Write_UCA("A");
            Thread.Sleep(1500);
            pom1 = Read_UCA();
            return pom1;
        }

        /// <summary>
        /// Sends only for "1" or "0". Any other value returns "error input value" without writing,
        /// although the input is still drained first. SetNosna, SetModulation and SetECHO follow
        /// the same rule with their own letters and delays.
        /// </summary>
        private string SetRFRx(string data)
        {
            Read_UCA_buffer();
            if (data == "1")
            {
                Write_UCA("F1");
            }
            else if (data == "0")
            {
                Write_UCA("F0");
            }
            else
            {
                return "error input value";
            }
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
            else
            {
                return "error input value";
            }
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
            else
            {
                return "error input value";
            }
            Thread.Sleep(100);
            return Read_UCA();
        }

        /// <summary>
        /// Sends "O" plus the value with no range check; TestRFCalibrate keeps what it sends within
        /// 0 to 63.
        /// </summary>
        private string SetRFCal(string data)
        {
            Read_UCA_buffer();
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
            else
            {
                return "error input value";
            }
            Thread.Sleep(200);
            return Read_UCA();
        }

        private string ReadSN()
        {
            Read_UCA_buffer();
            Write_UCA("S");
            Thread.Sleep(200);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            return pom1.Substring(2);
        }

        private string WriteSN(string data)
        {
            Read_UCA_buffer();
            Write_UCA("S" + data);
            Thread.Sleep(200);
            return Read_UCA();
        }

        /// <summary>
        /// Reset, SetLCD and ClearLCD only write and return fixed text. Any reply stays buffered
        /// until the next helper's drain logs it.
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
        /// Drains the port before a command. Any text found is logged as unexpected and returned,
        /// though no caller here uses the return value.
        /// </summary>
        private string Read_UCA_buffer()
        {
            string leftover = Read_UCA();
            if (leftover != "")
            {
                Writelog("Error bad text: \"" + leftover + "\"");
            }
            return leftover;
        }

        /// <summary>
        /// With the port closed it sends nothing and returns "". Otherwise it writes the command
        /// with CRLF and returns the command text.
        /// </summary>
        private string Write_UCA(string data)
        {
            if (!STLinkport.IsOpen)
            {
                return "";
            }
            STLinkport.Write(data + "\r\n");
            Writelog("Write: \"" + data + "\"");
            this.Refresh();
            return data;
        }

        /// <summary>
        /// Returns everything buffered, or "" when nothing has arrived or the port is closed. The
        /// text is cut before the first space-CR-LF sequence, so "S5\r\nS 5 \r\nX" becomes "S5\r\nS
        /// 5". Replies without that sequence, like the "N1\r\nN 1\r\n" that TestRFCalibrate
        /// expects, come back whole.
        /// </summary>
        private string Read_UCA()
        {
            if (!STLinkport.IsOpen)
            {
                return "";
            }
            string received = STLinkport.ReadExisting();
            Writelog("Read: \"" + received + "\"");
            int end = received.IndexOf(" \r\n");
            if (end > -1)
            {
                received = received.Substring(0, end);
            }
            return received;
        }

        /// <summary>
        /// When the port is closed, opens it on the given name at 115200 baud 8N1 with a 30000-byte
        /// write buffer, discards both buffers, drains the input and sets a 10 s read timeout. It
        /// returns "1", or "0" if any of this throws. The write buffer size is set before Open
        /// because SerialPort rejects that change on an open port.
        /// </summary>
        private string spustMaster(string com)
        {
            if (!STLinkport.IsOpen)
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
            // An already open port is closed and reopened with its current settings, ignoring com;
            // exceptions here are not caught.
            Writelog("Mastr byl spusten zavrel jsem ho a znovu otevrel");
            STLinkport.Close();
            STLinkport.Open();
            return "1";
        }

        /// <summary>
        /// Returns "1" after closing the port, or "0" if Close throws.
        /// </summary>
        private string MasterClose()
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
        /// Stores calibrationfinal in the board with the "C" command. The reply must be exactly the
        /// echo plus the answer, so value 33 expects "C33\r\nC 33\r\n". A mismatch colours the node
        /// red, calls ShowError and shows a dialog.
        /// </summary>
        private bool TestWriteRFcalibration(TreeNode node)
        {
            string calibration = calibrationfinal.ToString();
            string response = function_UCA(UCA_FC.WriteRFCal, calibration);
            string expected = "C" + calibration + "\r\nC " + calibration + "\r\n";
            Writelog("Požadovaná odpověď: " + expected + ", vyčtená odpoveď: " + response);
            if (response != expected)
            {
                Writeprotocol("SET", "Save RF Calibration", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RF calibration write failed");
                FormWhatDoNext failForm = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                failForm.ShowDialog();
                return false;
            }
            Writeprotocol("SET", "Save RF Calibration: " + calibrationfinal.ToString(), "OK");
            node.BackColor = Color.LightGreen;
            node.Checked = false;
            return true;
        }

        /// <summary>
        /// Checks the board's spectrum against fixed limits. With modulation on, the lower and
        /// upper neighbour levels, taken relative to the centre level, must both be below -30 dB at
        /// one channel bandwidth and below -36 dB at two and five. The strongest emission in the
        /// band logged as above 1 GHz must stay below -30 dBm. With modulation off and receive on,
        /// emissions must stay below -57 dBm under 1 GHz and below -47 dBm above it. The first
        /// failing check returns false after ShowError and a dialog.
        /// </summary>
        private bool TestRFChannelUsage(TreeNode node)
        {
            float maxFrequency = 0f;
            float maxLevel = 0f;
            float loFrequency = 0f;
            float loLevel = 0f;
            float centerFrequency = 0f;
            float centerLevel = 0f;
            float hiFrequency = 0f;
            float hiLevel = 0f;
            string response = function_UCA(UCA_FC.SetRFModulation, "1");
            if (response != "X1\r\nX 1\r\n")
            {
                Writelog("Invalid response on Modulation ON, resp: " + response);
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Invalid response on Modulation ON");
                return false;
            }
            else
            {
                spektrak.SAConfig1chBW();
                spektrak.saGetMax1ChBW(ref loFrequency, ref loLevel, ref centerFrequency, ref centerLevel, ref hiFrequency, ref hiLevel);
                Writelog("chb 1: ");
                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", loFrequency / 1e6f) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", loLevel) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", loLevel - centerLevel) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", centerFrequency / 1e6f) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", centerLevel) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", hiFrequency / 1e6f) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", hiLevel) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", hiLevel - centerLevel) + "dBm");
                // Levels are relative to the centre. With a centre of -20 dBm, sides at -72 and
                // -68 dBm give -52 and -48, both below -30, so the check passes. A side at -45 dBm
                // gives -25 and fails.
                if (hiLevel - centerLevel < -30f && loLevel - centerLevel < -30f)
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", loLevel - centerLevel, hiLevel - centerLevel), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", loLevel - centerLevel, hiLevel - centerLevel), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext failForm = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    failForm.ShowDialog();
                    return false;
                }
                spektrak.SAConfig2chBW();
                spektrak.saGetMax2ChBW(ref loFrequency, ref loLevel, ref centerFrequency, ref centerLevel, ref hiFrequency, ref hiLevel);
                Writelog("chb 2: ");
                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", loFrequency / 1e6f) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", loLevel) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", loLevel - centerLevel) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", centerFrequency / 1e6f) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", centerLevel) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", hiFrequency / 1e6f) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", hiLevel) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", hiLevel - centerLevel) + "dBm");
                if (hiLevel - centerLevel < -36f && loLevel - centerLevel < -36f)
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", loLevel - centerLevel, hiLevel - centerLevel), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", loLevel - centerLevel, hiLevel - centerLevel), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext failForm = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    failForm.ShowDialog();
                    return false;
                }
                spektrak.SAConfig5chBW();
                // This measurement also fills the spectrogram field, which CreateSpectrogram later
                // replaces.
                spektrak.saGetMax5ChBW(ref loFrequency, ref loLevel, ref centerFrequency, ref centerLevel, ref hiFrequency, ref hiLevel, ref spectrogram);
                Writelog("chb 5: ");
                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", loFrequency / 1e6f) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", loLevel) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", loLevel - centerLevel) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", centerFrequency / 1e6f) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", centerLevel) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", hiFrequency / 1e6f) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", hiLevel) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", hiLevel - centerLevel) + "dBm");
                if (hiLevel - centerLevel < -36f && loLevel - centerLevel < -36f)
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", loLevel - centerLevel, hiLevel - centerLevel), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", loLevel - centerLevel, hiLevel - centerLevel), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext failForm = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    failForm.ShowDialog();
                    return false;
                }
                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref maxFrequency, ref maxLevel);
                Writelog("emission > 1 GHz: ");
                Writelog("Frequency Max         : " + string.Format("{0:N6}", maxFrequency / 1e6f) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", maxLevel) + "dBm");
                if (maxLevel < -30f)
                {
                    Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", maxFrequency / 1e6f, maxLevel), "OK");
                }
                else
                {
                    Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", maxFrequency / 1e6f, maxLevel), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Tx Emission Error");
                    FormWhatDoNext failForm = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při vysílání ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    failForm.ShowDialog();
                    return false;
                }
            }
            // A wrong echo for modulation off is only logged, and the receive checks still run.
            response = function_UCA(UCA_FC.SetRFModulation, "0");
            if (response != "X0\r\nX 0\r\n")
            {
                Writelog("ERROR command X0");
            }
            response = function_UCA(UCA_FC.SetRFRx, "1");
            if (response != "F1\r\nF 1\r\n")
            {
                Writelog("Invalid response on Rx ON, resp: " + response);
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Invalid response on Rx ON");
                return false;
            }
            else
            {
                spektrak.SAConfigEmissionLB();
                spektrak.saGetMaxEmissionLB(ref maxFrequency, ref maxLevel);
                Writelog("emission < 1 GHz: ");
                Writelog("Frequency Max         : " + string.Format("{0:N6}", maxFrequency / 1e6f) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", maxLevel) + "dBm");
                if (maxLevel < -57f)
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", maxFrequency / 1e6f, maxLevel), "OK");
                }
                else
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", maxFrequency / 1e6f, maxLevel), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");
                    FormWhatDoNext failForm = new FormWhatDoNext("Nevyhovuje emisema pod 1 GHz při příjmu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    failForm.ShowDialog();
                    return false;
                }
                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref maxFrequency, ref maxLevel);
                Writelog("emission > 1 GHz: ");
                Writelog("Frequency Max         : " + string.Format("{0:N6}", maxFrequency / 1e6f) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", maxLevel) + "dBm");
                if (maxLevel < -47f)
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", maxFrequency / 1e6f, maxLevel), "OK");
                }
                else
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", maxFrequency / 1e6f, maxLevel), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");
                    FormWhatDoNext failForm = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při příjmu ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    failForm.ShowDialog();
                    return false;
                }
            }
            // Drains leftover text before receive is switched off; SetRFRx drains once more on its
            // own.
            STLinkport.ReadExisting();
            response = function_UCA(UCA_FC.SetRFRx, "0");
            if (response != "F0\r\nF 0\r\n")
            {
                Writelog("ERROR command F0");
            }
            else
            {
                Writelog("Ukončení měření emisí.");
            }
            // Reaching this point means every limit passed, even if the final F0 reply was wrong.
            node.BackColor = Color.LightGreen;
            node.Checked = false;
            return true;
        }

        /// <summary>
        /// Reads one register with Modbus function 3 into values[0]. The address sent is register -
        /// 1, so register 19 goes out as 18.
        /// </summary>
        private void ModbusReadFunction(Modbus_Poll_CS.modbus MODBUS, byte address, ushort register)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
        }

        /// <summary>
        /// Read-modify-write of one register: new = (old &amp; ~mask) | setvalue, written back with
        /// function 16. With old 37, mask 8 and value 8, 37 &amp; ~8 = 37, and 37 | 8 = 45. Bits of
        /// setvalue outside mask are set as well.
        /// </summary>
        private void ModbusMaskWriteFunction(Modbus_Poll_CS.modbus MODBUS, byte address, ushort register, ushort mask, ushort setvalue)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            values[0] &= (ushort)~mask;
            values[0] |= setvalue;
            // With mask 65535 every read bit is cleared, so a failed read is only logged and the
            // write still goes out. With any other mask a failed read stops here, because the kept
            // bits would come from a read that failed.
            if (MODBUS.readerror)
            {
                Writelog(MODBUS.modbusStatus);
                if (mask != 65535) return;
            }
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            if (MODBUS.writeerror)
            {
                Writelog(MODBUS.modbusStatus);
            }
        }

        /// <summary>
        /// Gets an RF address from the server and writes it to the board as a decimal number with
        /// the "S" command, then reports the pairing to the server. A reply "OK;0x1A2B" gives
        /// RFaddress "1A2B" and decimal 6699, because Convert.ToInt32 with base 16 accepts the 0x
        /// prefix. "S6699" is then sent, and the reply must contain "S6699\r\nS 6699". If either
        /// server step refuses, it returns false without ShowError, and Test reports the failure
        /// itself.
        /// </summary>
        private bool SETRFAddress(TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_rf-addr&id_vyrobku=" + FormStart.moduleID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(';');
            if (!rozdelenaradka[0].Contains("OK"))
            {
                Writelog("RFaddres not generated.");
                return false;
            }
            RFaddress = rozdelenaradka[1].Replace("0x", "").Replace("0X", "");
            string decimalAddress = Convert.ToString(Convert.ToInt32(rozdelenaradka[1], 16), 10);
            Writelog("Get RFaddres : " + RFaddress);
            // Empties both buffers so the comparison sees only this command's answer. Because
            // Contains is used, extra text after the answer still passes.
            STLinkport.DiscardInBuffer();
            STLinkport.DiscardOutBuffer();
            string response = function_UCA(UCA_FC.WriteSN, decimalAddress);
            string expected = "S" + decimalAddress + "\r\nS " + decimalAddress;
            Writelog("Požadovaná odpověď: " + expected);
            Writelog("Vyčtená odpoveď   : " + response);
            if (response.Contains(expected))
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_rf-addr&vyrobni_cislo_dps=" + DPSmainserialnumber + "&rf-addr=0x" + RFaddress, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                rozdelenaradka = datafromserver[0].Split(';');
                if (rozdelenaradka[0].Contains("OK"))
                {
                    Writeprotocol("SET", "Set RFaddress: 0x" + RFaddress, "OK");
                    return true;
                }
                Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                Writelog(rozdelenaradka[0]);
                return false;
            }
            Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
            node.BackColor = Color.Red;
            node.Checked = false;
            ShowError("Nepodařilo se zapsat seriove cislo.");
            FormWhatDoNext failForm = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
            failForm.ShowDialog();
            return false;
        }

        /// <summary>
        /// Sets fixture outputs through register 10 one bit at a time and checks the board's input
        /// report after each. With bit value 8 set, the report must contain "V 1010000"; with bit
        /// value 4 set, it must contain "V 0101000". Each bit is cleared again afterwards. The
        /// query goes out through SerialPort.WriteLine, ending in NewLine ("\n" by default) rather
        /// than Write_UCA's CRLF, and the report is read 100 ms later.
        /// </summary>
        private void TestInputs(TreeNode node)
        {
            Writelog("Probíhá test vstupů...");
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 8, 8);
            Thread.Sleep(500);
            STLinkport.WriteLine("V");
            Thread.Sleep(100);
            string buttons = STLinkport.ReadExisting();
            Writelog("Výpis tlačítek: " + buttons);
            if (buttons.Contains("V 1010000"))
            {
                Writelog("Vstup 1 a 3 OK");
            }
            else
            {
                ShowError("Vstup 1 a 3 ERROR");
            }
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 8, 0);
            Thread.Sleep(500);
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 4, 4);
            Thread.Sleep(500);
            STLinkport.WriteLine("V");
            Thread.Sleep(100);
            buttons = STLinkport.ReadExisting();
            Writelog("Výpis tlačítek: " + buttons);
            if (buttons.Contains("V 0101000"))
            {
                Writelog("vstup 2 a 4 OK");
            }
            else
            {
                ShowError("Vstup 2 a 4 ERROR");
            }
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 4, 0);
            Thread.Sleep(500);
        }

        /// <summary>
        /// Sweeps the configured band and sends the values, joined by "\n", to the server with
        /// centre, span, RBW and mode. The step passes when the server's reply contains OK, and the
        /// reply text becomes the protocol status. The node is unchecked first, so it ends
        /// unchecked whatever happens.
        /// </summary>
        private void CreateSpectrogram(TreeNode node)
        {
            Writelog("Vytváření spektrogramu...");
            node.Checked = false;
            if (spektrak.Spektrum(ref spectrogram, center, span, RBW))
            {
                Writelog("Vytvoření spektrogramu - OK");
                Writelog("Odesílání spektrogramu...");
                string result = SERVER.SENDSPECTROGRAM(DPSmainserialnumber, "spektrogram", string.Join<float>("\n", spectrogram), center, span, RBW, mode);
                if (result.Contains("OK"))
                {
                    Writelog("Vyhodnocení spektrogramu " + result);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", result);
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writelog("Vyhodnocení spektrogramu " + result);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", result);
                    ShowError("Vyhodnocení spektrogramu " + result);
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

        /// <summary>
        /// Disposes the designer's components before the base form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout with eleven check-box nodes in the order Test indexes them, from the
        /// bootloader upload at 0 to the label at 9 and the protocol at 10. Only the last two start
        /// checked, though Start checks them all. The tree and result button share the top split;
        /// the log and protocol share the bottom one. It also hooks Form_Load, which starts the
        /// test loop, and Form_Closed, which powers the supply down.
        /// </summary>
        private void InitializeComponent()
        {
            TreeNode treeNode1 = new TreeNode("Firmware upload ST bootloader");
            TreeNode treeNode2 = new TreeNode("Firmware upload ST test");
            TreeNode treeNode3 = new TreeNode("TestRFCalibrate");
            TreeNode treeNode4 = new TreeNode("TestWriteRFcalibration");
            TreeNode treeNode5 = new TreeNode("TestRFChannelUsage");
            TreeNode treeNode6 = new TreeNode("Create spectrum");
            TreeNode treeNode7 = new TreeNode("Test Inputs");
            TreeNode treeNode8 = new TreeNode("Set RF address");
            TreeNode treeNode9 = new TreeNode("Firmware upload ST - Final");
            TreeNode treeNode10 = new TreeNode("Create label");
            TreeNode treeNode11 = new TreeNode("Save protocol");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormW1_WIN401));
            this.TbLog = new TextBox();
            this.treeView1 = new TreeView();
            this.TbProtokol = new TextBox();
            this.splitContainer4 = new SplitContainer();
            this.splitContainer5 = new SplitContainer();
            this.BtInfo = new Button();
            this.splitContainer6 = new SplitContainer();
            ((System.ComponentModel.ISupportInitialize)this.splitContainer4).BeginInit();
            this.splitContainer4.Panel1.SuspendLayout();
            this.splitContainer4.Panel2.SuspendLayout();
            this.splitContainer4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.splitContainer5).BeginInit();
            this.splitContainer5.Panel1.SuspendLayout();
            this.splitContainer5.Panel2.SuspendLayout();
            this.splitContainer5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)this.splitContainer6).BeginInit();
            this.splitContainer6.Panel1.SuspendLayout();
            this.splitContainer6.Panel2.SuspendLayout();
            this.splitContainer6.SuspendLayout();
            this.SuspendLayout();
            // 
            // TbLog
            // 
            this.TbLog.Dock = DockStyle.Fill;
            this.TbLog.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.TbLog.Location = new Point(0, 0);
            this.TbLog.Multiline = true;
            this.TbLog.Name = "TbLog";
            this.TbLog.Size = new Size(367, 213);
            this.TbLog.TabIndex = 3;
            this.TbLog.Click += new EventHandler(this.TbLog_Click);
            // 
            // treeView1
            // 
            this.treeView1.CheckBoxes = true;
            this.treeView1.Dock = DockStyle.Fill;
            this.treeView1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.treeView1.Location = new Point(0, 0);
            this.treeView1.Name = "treeView1";
            treeNode1.Name = "Node0";
            treeNode1.Text = "Firmware upload ST bootloader";
            treeNode2.Name = "Node0";
            treeNode2.Text = "Firmware upload ST test";
            treeNode3.Name = "Node0";
            treeNode3.Text = "TestRFCalibrate";
            treeNode4.Name = "Node1";
            treeNode4.Text = "TestWriteRFcalibration";
            treeNode5.Name = "Node2";
            treeNode5.Text = "TestRFChannelUsage";
            treeNode6.Name = "Node0";
            treeNode6.Text = "Create spectrum";
            treeNode7.Name = "Node0";
            treeNode7.Text = "Test Inputs";
            treeNode8.Name = "Node0";
            treeNode8.Text = "Set RF address";
            treeNode9.Name = "Node2";
            treeNode9.Text = "Firmware upload ST - Final";
            treeNode10.Checked = true;
            treeNode10.Name = "Node2";
            treeNode10.Text = "Create label";
            treeNode11.Checked = true;
            treeNode11.Name = "Node2";
            treeNode11.Text = "Save protocol";
            this.treeView1.Nodes.AddRange(new TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode4,
            treeNode5,
            treeNode6,
            treeNode7,
            treeNode8,
            treeNode9,
            treeNode10,
            treeNode11});
            this.treeView1.Scrollable = false;
            this.treeView1.Size = new Size(367, 287);
            this.treeView1.TabIndex = 0;
            // 
            // TbProtokol
            // 
            this.TbProtokol.AcceptsTab = true;
            this.TbProtokol.Dock = DockStyle.Fill;
            this.TbProtokol.Font = new Font("Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.TbProtokol.Location = new Point(0, 0);
            this.TbProtokol.Multiline = true;
            this.TbProtokol.Name = "TbProtokol";
            this.TbProtokol.Size = new Size(413, 213);
            this.TbProtokol.TabIndex = 0;
            this.TbProtokol.Click += new EventHandler(this.TbProtokol_Click);
            // 
            // splitContainer4
            // 
            this.splitContainer4.Dock = DockStyle.Fill;
            this.splitContainer4.Location = new Point(0, 0);
            this.splitContainer4.Name = "splitContainer4";
            this.splitContainer4.Orientation = Orientation.Horizontal;
            this.splitContainer4.Panel1.Controls.Add(this.splitContainer5);
            this.splitContainer4.Panel2.Controls.Add(this.splitContainer6);
            this.splitContainer4.Size = new Size(784, 504);
            this.splitContainer4.SplitterDistance = 287;
            this.splitContainer4.TabIndex = 6;
            // 
            // splitContainer5
            // 
            this.splitContainer5.Dock = DockStyle.Fill;
            this.splitContainer5.Location = new Point(0, 0);
            this.splitContainer5.Name = "splitContainer5";
            this.splitContainer5.Panel1.Controls.Add(this.treeView1);
            this.splitContainer5.Panel2.Controls.Add(this.BtInfo);
            this.splitContainer5.Size = new Size(784, 287);
            this.splitContainer5.SplitterDistance = 367;
            this.splitContainer5.TabIndex = 0;
            // 
            // BtInfo
            // 
            this.BtInfo.Dock = DockStyle.Fill;
            this.BtInfo.Font = new Font("Microsoft Sans Serif", 48F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.BtInfo.Location = new Point(0, 0);
            this.BtInfo.Name = "BtInfo";
            this.BtInfo.Size = new Size(413, 287);
            this.BtInfo.TabIndex = 4;
            this.BtInfo.Text = "...";
            this.BtInfo.UseVisualStyleBackColor = true;
            this.BtInfo.Visible = false;
            // 
            // splitContainer6
            // 
            this.splitContainer6.Dock = DockStyle.Fill;
            this.splitContainer6.Location = new Point(0, 0);
            this.splitContainer6.Name = "splitContainer6";
            this.splitContainer6.Panel1.Controls.Add(this.TbLog);
            this.splitContainer6.Panel2.Controls.Add(this.TbProtokol);
            this.splitContainer6.Size = new Size(784, 213);
            this.splitContainer6.SplitterDistance = 367;
            this.splitContainer6.TabIndex = 0;
            // 
            // FormW1_WIN401
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormW1_WIN401";
            this.Text = "W1_WIN401";
            this.WindowState = FormWindowState.Maximized;
            this.FormClosed += new FormClosedEventHandler(this.Form_Closed);
            this.Load += new EventHandler(this.Form_Load);
            this.splitContainer4.Panel1.ResumeLayout(false);
            this.splitContainer4.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.splitContainer4).EndInit();
            this.splitContainer4.ResumeLayout(false);
            this.splitContainer5.Panel1.ResumeLayout(false);
            this.splitContainer5.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)this.splitContainer5).EndInit();
            this.splitContainer5.ResumeLayout(false);
            this.splitContainer6.Panel1.ResumeLayout(false);
            this.splitContainer6.Panel1.PerformLayout();
            this.splitContainer6.Panel2.ResumeLayout(false);
            this.splitContainer6.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)this.splitContainer6).EndInit();
            this.splitContainer6.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
