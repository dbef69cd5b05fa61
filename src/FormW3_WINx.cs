/*
 * Runs a production test station from a Windows form: on load it scans a board code, waits for the
 * fixture, runs the checked steps in tree order (firmware flashing, RF calibration, key and
 * current tests, RF address, spectrum, label) and uploads log and protocol to a server.
 * Instruments take LAN text commands, fixture I/O goes over Modbus, and the board answers short
 * echoed text commands on its serial port. All work runs on the UI thread inside Load, so DoEvents
 * calls keep the window painting. ShowError sets a shared error flag once and unchecks every step;
 * fields carry calibration results and firmware data between steps.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;


namespace AutoTester3
{
    /// <summary>
    /// Lifecycle: the constructor opens the Modbus master and the board's serial port, Load runs
    /// Start, which loops over boards until the operator leaves, and Form_Closed zeroes the supply
    /// and releases every link.
    /// </summary>
    public class FormW3_WINx : Form
    {
        /// <summary>
        /// Command selector for function_UCA; each value maps to one helper that sends a text
        /// command on the board's serial port, except Connect and Close, which open or close that
        /// port itself.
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
            SetRFModulation,
        }

        delegate void BarCodeEnd();
        /// <summary>
        /// Set only by ShowError and cleared at the start of each Test run; EndTest sends it with
        /// the log and picks the OK or ERROR banner from it, and ShowError checks it so only the
        /// first failure of a run flashes, prompts and unchecks the steps.
        /// </summary>
        bool error;

        /// <summary>
        /// Raw scan result for the current board; it keys every server call, the protocol and log
        /// upload, and both label variants.
        /// </summary>
        string DPSmainserialnumber;
        string DPSname;
        string DPSID;
        string addressID;
        /// <summary>
        /// Comma-terminated lists built by UploadChip after each successful upload, e.g. rows with
        /// ids 12 and 34 give "12,34,"; Start clears both for every board and CreateLabel drops the
        /// trailing comma before sending the ids to the server.
        /// </summary>
        string FWNAME;
        string FWID;
        /// <summary>
        /// Hex RF address without its prefix, set by SETRFAddress; the label and the pairing
        /// request add "0x" back.
        /// </summary>
        string RFaddress;
        /// <summary>
        /// Scratch array reused by every server call: the reply split into lines on CRLF or LF.
        /// Most callers look only at element 0, and each new call overwrites the previous reply.
        /// </summary>
        string[] datafromserver;
        /// <summary>
        /// Semicolon-separated fields of one reply line, reused by FindFWs and SETRFAddress.
        /// </summary>
        string[] rozdelenaradka;
        
        FindSettings findsetting = new FindSettings();

        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        SendDataToServer SERVER = new SendDataToServer();

        SerialPort STLinkport = new SerialPort();

        scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
        scpioverlan.LANSCPI Agilent34410A = new scpioverlan.LANSCPI();
        sadev.SAdev spektrak = new sadev.SAdev();

        Modbus_Poll_CS.modbus MODBUSMASTER = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// One-word buffer shared by both Modbus helpers and Start's wait loop; each read
        /// overwrites values[0], so a caller must use the value before its next Modbus call.
        /// </summary>
        ushort[] values = new ushort[1];
        
        TextBox TbLog;
        TextBox TbProtokol;
        TreeView treeView1;
        SplitContainer splitContainer4;
        SplitContainer splitContainer5;
        SplitContainer splitContainer6;
        Button BtInfo;

        string RDP = "";

        /// <summary>
        /// Spectrum capture settings passed to spektrak.Spektrum and sent with the samples: a
        /// centre of 2012.5 MHz with a 3975 MHz span covers 25 MHz to 4000 MHz at 100 kHz
        /// resolution, and mode travels with the upload as a label.
        /// </summary>
        double center = 2012.5e6;
        double span = 3975e6;
        double RBW = 100000;
        string mode = "rx";
        /// <summary>
        /// Filled by reference from spektrak, either by the five-channel measurement or by
        /// CreateSpectrogram, and joined into newline-separated text for the upload.
        /// </summary>
        float[] spectrogram = null;
        string pom1 = "";

        /// <summary>
        /// Best carrier reading kept by TestRFCalibrate and written to the board by
        /// TestWriteRFcalibration; calibrationfinal stays -1 until a reading is accepted, and the
        /// amplitude starts far below any real level.
        /// </summary>
        float frekvencefinal = 0;
        int calibrationfinal = -1;
        float amplitudefinal = -200;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds the controls first, then opens the Modbus master on the configured COM port and
        /// baud rate with 8 data bits, no parity and one stop bit, and opens the board's serial
        /// port, so both links exist before Load starts testing.
        /// </summary>
        public FormW3_WINx()
        {
            InitializeComponent();
            MODBUSMASTER.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One);
            OpenCommunicationwithmodule();
        }

        /* Funkce pro začátek */
        void Start()
        {
            // Counts empty scans; it is declared above the Znova label, so looping back after a
            // finished board does not reset it, and the third empty scan in the form's lifetime
            // closes the form.
            int OpakovaniKontroly = 0;
Znova:
            BtInfo.Visible = false;
            // Each pass prepares a fresh board: firmware ids and names are cleared, a new protocol
            // and log are created, and every step node is rechecked and greyed whatever its
            // earlier state.
            FWID = "";       
            FWNAME = "";
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

            foreach (TreeNode tn in treeView1.Nodes)
            {
                tn.Checked = true;
                tn.BackColor = Color.LightGray;
            }

            treeView1.SelectedNode = null;
            treeView1.Refresh();
            this.Text = FormStart.moduleNAME;

            findpic.FIND("automat", splitContainer5.Panel2, this.Name);

            // Both instruments are reconnected and set up for every board; the supply limits are
            // set here, but its outputs are switched on only by the bootloader step.
            StartTestRigol();
            StartTestAgilent();

            // Disconect power to MIDAM test RF AD etc...
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xFFFF, 0);    // 1 volal o zapni a 0 vypni 
                       
            // Cleared before the scan dialog so the previous board's code cannot pass as the new
            // one if the dialog leaves nothing.
            FormStart.qrcode = null;

            FormQRCode QR = new FormQRCode("Načti DPS");
            QR.ShowDialog();

            DPSmainserialnumber = FormStart.qrcode;
            // The protocol shows the code zero-padded to six digits, e.g. "1234" becomes "001234",
            // while the checks below test the raw scan.
            Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, '0'));
            // An empty, missing or all-zero code sends the operator back to scan again; after two
            // retries the form closes instead.
            if (DPSmainserialnumber == "" | DPSmainserialnumber == null | DPSmainserialnumber=="000000")
            {
                if (OpakovaniKontroly < 2) { OpakovaniKontroly++; goto Znova; }
                Close();
                return;
            }
            else
            {
                /* Zeptáme se, jestli už je deska v pozici */

                ModbusMaskWriteFunction(MODBUSMASTER, 2, 5, 0xF, 3);     // 1 volal o zapni a 0 vypni 

                // Shown modelessly so the polling loop below can run while the prompt is visible;
                // it is closed as soon as the input changes.
                FormWhatDoNext NekterovolbaF = new FormWhatDoNext("Vložte DPS do fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                NekterovolbaF.Show();

                // Reads register 18 of Modbus unit 2 every 500 ms until the value read is 100 or
                // less; there is no time limit, so the loop waits as long as the value stays above
                // 100.
                ModbusReadFunction(MODBUSMASTER, 2, 18);
                while (values[0] > 100)
                {
                    ModbusReadFunction(MODBUSMASTER,2,18);     // wait for input to switch
                    Application.DoEvents();
                    Thread.Sleep(500);
                }
                NekterovolbaF.Close();

                Test();
            }

            // EndTest's final dialog leaves the choice in FormStart.returnvalue: 1 tests another
            // board, 2 closes with work set to "mechanical", 3 closes with work cleared, 4 keeps
            // the form open with nothing running.
            if (FormStart.returnvalue == 1)  goto Znova;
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
        }

        /* Pokračuje zde po vyplnění údajů ve formu */
        void Test()
        {
            /* Count the number of tested boards */
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);

            // Steps run in tree order and only while their node is checked; ShowError unchecks
            // every node, so after the first failure the remaining steps, label and registration
            // included, are skipped and only EndTest runs. Indices are positional, so reordering
            // nodes in InitializeComponent changes which step an index runs.
            treeView1.SelectedNode = null;
            error = false;

            // FindFWs is called only in this step, so every later upload depends on the firmware
            // table it fills; the whole of register 10 is written first, then both supply channels
            // are switched on with a one-second settle.
            if (treeView1.Nodes[0].Checked)     // Nahrani bootloaderu
            {
                treeView1.SelectedNode = treeView1.Nodes[0];

                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xFFFF, 64);     // 1 volal o zapni a 0 vypni 

                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                RIGOLDP832A.writeLine(":OUTP CH2,ON");
                Thread.Sleep(1000);

                FindFWs(FormStart.moduleID);

                Writelog("UploadChip FW - bootloader");
                // Designation "U1a" selects the bootloader row of the firmware table; the option
                // strings go to the upload method unchanged.
                UploadChip("U1a", "-c SWD UR -OB RDP=0 -OB IWDG_SW=1 -ME -P", "", treeView1.Nodes[0]);

                Thread.Sleep(1000);

                // Cycling supply channel 1 restarts the board so its start-up text can be read;
                // ReadExisting returns only what has already arrived, so the one-second waits give
                // the board time to print.
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                Thread.Sleep(1000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Thread.Sleep(1000);

                string vystup = "";
                vystup = STLinkport.ReadExisting();
                // The marker only adds a log line here; the step's colour and result come from
                // UploadChip.
                if (vystup.Contains("RUN")) { Writelog("Bootloader RUN - OK"); }
            }

            if (treeView1.Nodes[1].Checked) // Ofset na LCD, RF a AD 
            {
                treeView1.SelectedNode = treeView1.Nodes[1];

                Writelog("UploadChip FW - test");

                // Designation "U1b" selects the test firmware; "-Rst" is passed after the image so
                // the board restarts, and the power cycle below follows anyway.
                UploadChip("U1b", "-c SWD UR -P", "-Rst", treeView1.Nodes[1]);

                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                Thread.Sleep(1000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Thread.Sleep(1000);

                string vystup = "";
                vystup = STLinkport.ReadExisting();
                // A missing READY marker is logged as an error but does not go through ShowError,
                // so later steps still run.
                if (vystup.Contains("READY")) { Writelog("Test aplication READY - OK"); }
                else
                {
                    Writelog("Test aplication READY - ERROR");
                }
            }

            if (treeView1.Nodes[2].Checked)  // Spektrogram 
            {
                treeView1.SelectedNode = treeView1.Nodes[2];

                // Spustime spektrak
                Writelog("SA44A init");
                // The analyser must both connect and accept its configuration before calibration;
                // a failure of either goes to ShowError, which unchecks all steps.
                if (spektrak.Connect() == false)
                {
                    ShowError("Not possible configure spectrum analyser!");   
                }
                else
                {
                    Writelog("Spectrum analyser found: " + spektrak.DevInfo());
                    if (spektrak.SAConfig() == false)
                    {
                        Writelog("ERROR not possible configure spectrum analyser");
                        ShowError("Not possible configure spectrum analyser!");
                    }
                    else
                    {
                        // On failure TestRFCalibrate has already called ShowError, so the call
                        // below finds error set and does nothing.
                        if (TestRFCalibrate(treeView1.Nodes[2]))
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
            }

            if (treeView1.Nodes[3].Checked) // Zalapsani RF kalibrace, povoleni vysilani
            {
                treeView1.SelectedNode = treeView1.Nodes[3];

                // Writes the value TestRFCalibrate left in calibrationfinal; like calibration, a
                // failure has already been reported inside the method, so the ShowError call here
                // is inert.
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

            // Node 4 only selects itself; no measurement runs in this branch.
            if (treeView1.Nodes[4].Checked)   // Test vysilani
            {
                treeView1.SelectedNode = treeView1.Nodes[4];
            }

            if (treeView1.Nodes[5].Checked)   // Test tlačítek
            {
                treeView1.SelectedNode = treeView1.Nodes[5];
                // TestKeys colours and unchecks the node itself and reports individual key
                // failures through ShowError.
                TestKeys(treeView1.Nodes[5]);
            }


            // Zapise RF address
            if (treeView1.Nodes[6].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[6];
                // SETRFAddress returns false without calling ShowError when a server request is
                // refused, so in that case the call below is what sets error and stops later
                // steps.
                if (SETRFAddress(treeView1.Nodes[6]))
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

            if (treeView1.Nodes[7].Checked)  // Test ampemtr
            {
                treeView1.SelectedNode = treeView1.Nodes[7];
                // LowPowerMode sets the node colour and unchecks it itself; out-of-range currents
                // go through ShowError inside it.
                LowPowerMode(treeView1.Nodes[7]);
            }

            // Nahrani FW posledni
            if (treeView1.Nodes[8].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[8];
                Writelog("UploadChip FW - final");

                // Designation "U1c" selects the final image; the post-arguments carry a load
                // address and option-byte settings that are passed to the upload method verbatim.
                UploadChip("U1c", "-c SWD UR -P", "0x08000000 -OB BOR_LEV=1 -OB IWDG_SW=0 -OB RDP=1 -Rst", treeView1.Nodes[8]);
            }

            if (treeView1.Nodes[9].Checked)  // Vytvor spektrogram 
            {
                treeView1.SelectedNode = treeView1.Nodes[9];
                CreateSpectrogram(treeView1.Nodes[9]);
            }


            if (treeView1.Nodes[10].Checked)    // Vytiskni štítek
            {
                treeView1.SelectedNode = treeView1.Nodes[10];
                // Runs last among the steps because it registers the finished board and its
                // firmware ids with the server and offers the label.
                CreateLabel(FormStart.moduleID,treeView1.Nodes[10]);
                treeView1.Refresh();
                Application.DoEvents();
            }

            EndTest();
        }

        void EndTest()
        {
            // Protocol and log are uploaded under the board code with the error flag before any
            // dialog, so the results are stored even if the operator then closes the form.
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text,error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);


            // Writes 64 to the whole of register 10, the same value the bootloader step writes,
            // then switches off supply channel 1; channel 2 stays as it is.
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xFFFF, 64);     // Disconect power

            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            Writelog("Power disconnected.");

            // The analyser is closed after every board; the spectrum step reconnects it on the
            // next pass.
            spektrak.Close();

            if (error == false)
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

                // On failure the log text is passed to the email helper together with the form's
                // name.
                email.SEND(this.Name, TbLog.Text);
            }

            // Modal choice that Start reads back through FormStart.returnvalue to loop, close or
            // stay.
            FormWhatDoNext Konec = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            Konec.ShowDialog();

        }

        void CreateLabel(string idvyrobku,TreeNode node)
        {
            // Two short pulses of the 0xF00 bits in register 13 (100 ms on, 100 ms off) signal
            // success at the fixture; ShowError uses three slower pulses instead.
            if (error == false)
            {
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0xF00);     // 1 volal o zapni a 0 vypni 
                Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0);     // 1 volal o zapni a 0 vypni 
                Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0xF00);     // 1 volal o zapni a 0 vypni 
                Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0);     // 1 volal o zapni a 0 vypni 
            }

            // Send to DB that its end 
            datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID), "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            // Registration counts as done only when the first reply line is exactly "OK;" plus the
            // board code, e.g. "OK;001234"; the firmware ids sent above lose their trailing comma,
            // "12,34," becoming "12,34".
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                 Writeprotocol("STA", "The board was successfully programmed, tested and registered","OK");
                            // The question defaults to No; only Yes prints and turns the node
                            // green, No leaves it grey.
                            DialogResult answ = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Chcete vytisknout označovací štítek?\r\n" + "", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                            if (answ == DialogResult.Yes)
                            {
                                PrintLabelviamng PRINTER = new PrintLabelviamng();
                                // The third label line joins board name, code and the uploaded
                                // firmware names with two folder prefixes stripped; the RF address
                                // gets its "0x" prefix back here.
                                PRINTER.Print("Otestovano na: " + FormStart.kazetaNAME,
                                "PN: " + FormStart.moduleID,
                                DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FWNAME.Replace(@"L:\WORK-Elektro\ISO\FW\", "").Replace(@"VYROBA\", ""),
                                FormStart.uzivatelJmeno,
                                DateTime.Now.ToString(),
                                DPSmainserialnumber,
                                DPSmainserialnumber,
                                "0x" + RFaddress,
                                "1",
                                FormStart.printerNAME
                                );
                                node.BackColor = Color.LightGreen;
                            }
                            else 
                            {
                                node.BackColor = Color.LightGray;
                            }
            }
            else
            {
                // A failed registration is shown and written to the protocol only; it does not go
                // through ShowError, so error stays as it was.
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
            }
            node.Checked = false;
        }

        /// <summary>
        /// Acts only on the first failure of a run: flashes register 13, offers an error label, the
        /// defects viewer or nothing, writes the message to the protocol, unchecks every step so
        /// Test skips the rest, and sets error. While error is set, later calls do nothing, so
        /// their messages are neither shown nor recorded.
        /// </summary>
        void ShowError(string chyba)
        {
            if (error == false)
            {
                // bliknute s chybou   
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0xF00);     // 1 volal o zapni a 0 vypni 
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0);     // 1 volal o zapni a 0 vypni 
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0xF00);     // 1 volal o zapni a 0 vypni 
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0);     // 1 volal o zapni a 0 vypni 
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0xF00);     // 1 volal o zapni a 0 vypni 
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0);     // 1 volal o zapni a 0 vypni 

                FormWhatDoNext Konec = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                Konec.ShowDialog();
                switch (FormStart.returnvalue)
                { 
                    case 1:
                        // Padding to 130 characters lets the label take two fixed slices without
                        // range errors, characters 0–59 and 60–129; a 20-character message fills
                        // line one padded with spaces and leaves line two blank, and text past 130
                        // characters is not printed.
                        chyba = chyba.PadRight(130, ' ');
                        PrintLabelviamng PRINTER = new PrintLabelviamng();
                        PRINTER.Print("ERROR: ",
                        chyba.Substring(0, 60),
                        chyba.Substring(60, 70),
                        FormStart.uzivatelJmeno,
                        DateTime.Now.ToString(),
                        DPSmainserialnumber,
                        DPSmainserialnumber,
                        "ERROR",
                        "1",
                        FormStart.printerNAME
                        );

                        break;
                    // Choice 3 prints nothing; any choice other than 1, 3 or 4 also falls through
                    // to the protocol entry below.
                    case 3:
                        break;
                    case 4:
                        AT.FormShowDefects Zavady = new AT.FormShowDefects();
                        Zavady.ShowDialog();
                        break;
                }

                Writeprotocol("TEST", " ERROR: " + chyba, "");

                foreach (TreeNode tn in treeView1.Nodes) { tn.Checked = false; }
                error = true;
            }
        }


        /// <summary>
        /// Fetches this product's firmware list and rebuilds FormStart.FW from it, one row per
        /// non-empty reply line after the first, which is blanked before counting.
        /// </summary>
        void FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            datafromserver[0]="";

            int i = 0;
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];

            foreach (string radka in datafromserver)
            {
                if (radka != "")
                {
                    // Each line needs at least seven semicolon fields. Field 4 becomes the
                    // designation UploadChip matches, field 3 the processor key, field 2 the file
                    // path with slashes turned into backslashes, field 0 the id collected in FWID;
                    // fields 6 and 5 set board name and id, the last line's values winning.
                    rozdelenaradka = radka.Split(new char[] { ';' });
                    FormStart.FW[i, 0] = rozdelenaradka[4];
                    FormStart.FW[i, 1] = rozdelenaradka[3];
                    FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\");
                    FormStart.FW[i, 3] = rozdelenaradka[0];
                    DPSname = rozdelenaradka[6];
                    DPSID = rozdelenaradka[5];
                    i++;
                }
            }

        }


        // Najde odpovidajici STlink a zavola ho se spravnymy parametry
        void UploadChip(string oznaceninaDPS, string preargs, string postargs,TreeNode node)
        {
            // Tries every firmware row against every processor type; a pair qualifies when the
            // row's processor field contains PROCESORTYPE[j,0] and its designation field contains
            // oznaceninaDPS, so a "U1b" call matches only test rows. The first qualifying pair
            // whose upload returns 1 ends the method.
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int j = 0; j < FormStart.PROCESORTYPE.GetLength(0); j++)
                {
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[j, 0]))
                    {
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                        {
                            // Column 1 of the processor table names the upload method; an empty
                            // name stops with a message asking for the table entry or manual
                            // programming, without calling ShowError.
                            string metoda = FormStart.PROCESORTYPE[j, 1];
                            if (metoda == "")
                            {
                                // Upozorneni ze je nekde nekde nejaka chyba nemame vybrany typ procesoru bud doplnit nebo to udelat rucne
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                return;
                            }
                            // Send to DB that it will be programmed
                            if (FormStart.qrcode != "" & FormStart.qrcode != null)
                            {
                                // The server is asked whether this board may be programmed only
                                // when a scan code exists; the first reply line either carries an
                                // error;N code or lets the upload proceed.
                                datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                // overeni ze je dps povolena k programovani, jinak se program ukonci, v DB je nutne to opravit              
                                if (datafromserver[0].Contains("error;1"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }

                                // Codes 2 and 3 let the operator release the board on the server
                                // and continue; declining, or a release reply without OK, ends
                                // through ShowError.
                                if (datafromserver[0].Contains("error;2"))
                                {
                                    DialogResult vyberno = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (vyberno == DialogResult.Yes)
                                    {
                                        string[] uvolneni = SERVER.SEND("midam_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                        if (!uvolneni[0].Contains("OK"))
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + uvolneni[0]);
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
                                    DialogResult vyberno = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (vyberno == DialogResult.Yes)
                                    {
                                        string[] uvolneni = SERVER.SEND("midam_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;", ""), "ERROR");
                                        if (!uvolneni[0].Contains("OK"))
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + uvolneni[0]);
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
                                    // Any other error code shows the message and leaves only the
                                    // processor-type loop, so the next firmware row is examined;
                                    // with error now set, later ShowError calls are inert.
                                    ShowError(datafromserver[0].Replace("error;", ""));
                                    break;
                                }

                                // The method named in the processor table is looked up by
                                // reflection on this form and called with designation, pre-args
                                // and post-args; it must be a public instance method taking three
                                // strings and returning int, as UploadSTlink does, because
                                // GetMethod without binding flags sees only public members. A
                                // result of 1 means success.
                                Type thisType = this.GetType();
                                System.Reflection.MethodInfo Programator=thisType.GetMethod(metoda);
                                if ((int)Programator.Invoke(this, new object[] { oznaceninaDPS, preargs, postargs })==1)
                                {
                                    // Success records the firmware name in the protocol, appends
                                    // its id and name to the comma lists and turns the node green.
                                    Writeprotocol("FW ",FormStart.FW[i, 2].ToString(),"OK");
                                    FWID = FWID + FormStart.FW[i, 3] + ",";
                                    FWNAME = FWNAME + FormStart.FW[i, 2] + ",";
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                    return;
                                }
                                else
                                {
                                    // After a failed upload the loops continue with the remaining
                                    // rows; since error is already set, the final ShowError below
                                    // adds nothing further.
                                    Writeprotocol("FW ", "FW not uploaded to PCB." + DPSmainserialnumber, "ERROR");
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
        /// Upload method chosen by name from the processor table: finds the firmware for the
        /// designation, copies it into a fixed local work folder, overwriting an older copy, and
        /// runs the upload with the copied path between pre- and post-args. Exit code 0 returns 1;
        /// anything else returns 0.
        /// </summary>
        public int UploadSTlink(string oznaceniprocesoru, string preargs, string postargs)
        {
            // preargs - for SWD-SWD UR -P
            // preargs - for JTAG   -c JTAG UR -P

            STLINK suatove = new STLINK();
            suatove.FoundFW(oznaceniprocesoru);
            
            string cesta = Path.GetDirectoryName(suatove.lastfirmware);

            File.Copy(suatove.lastfirmware,@"C:\Pracovni\AT\Tempfiles\"+Path.GetFileName(suatove.lastfirmware) ,true);
            Writelog(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(suatove.lastfirmware) + " " + preargs + " " + postargs);

            suatove.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(suatove.lastfirmware), preargs, postargs);

             if (suatove.exitcode == 0)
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
        /// Load returns only after Start finishes, which includes every board tested in its loop.
        /// </summary>
        void Form_Load(object sender, EventArgs e)
        {


            Start();


        }

        /// <summary>
        /// Releases every link when the form closes: the Modbus and board ports, the analyser, and
        /// both supply channels set to 0 A and 0 V before supply and meter are returned to local
        /// control.
        /// </summary>
        void Form_Closed(object sender, FormClosedEventArgs e)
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
            RIGOLDP832A.writeLine(":SYST:LOC"); // Go to manual conntrol
            RIGOLDP832A.Close();

            Agilent34410A.writeLine("SYST:LOCK:REL");   // go to manual control
            Agilent34410A.Close();
        }


        /// <summary>
        /// Resets the protocol box with a header line and records the operator name.
        /// </summary>
        void CreateProtokol()
        {
            TbProtokol.Text = "----------------------FUNCTION TEST----------\r\n";
            Writeprotocol("USER", FormStart.uzivatelJmeno, "");
        }

        /// <summary>
        /// Connects to the supply at the configured address on port 5555 and checks its identity
        /// reply; only a match leads to limits of 3 V at 0.05 A on channel 1 and 32 V at 3 A on
        /// channel 2, each command followed by 100 ms and a final 2 s settle. A mismatch is logged
        /// and shown, but the test goes on.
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
                RIGOLDP832A.writeLine(":INST CH2");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 3.0");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 32");
                Thread.Sleep(100);
                Thread.Sleep(2000);
            }
            else
            {
                Writelog("Power source RigolDP832 not connected!");
                MessageBox.Show("Power source RigolDP832 not connected!");
            }
        }

        /// <summary>
        /// Any exception from connecting or reading is caught and only logged, so the test
        /// continues without the meter; LowPowerMode is the step that reads from it.
        /// </summary>
        private void StartTestAgilent()
        {
            try
            {
                Writelog("Připojení multimetru...");
                Agilent34410A.Connect(findsetting.FindValueOf("Agilent34410AIP"),5025);
                Thread.Sleep(100);
                Agilent34410A.writeLine("*IDN?");
                if (Agilent34410A.readLine().Contains("Agilent"))
                {
                    Writelog("Multimeter AGILENT connected!");
                }
                else
                {
                    Writelog("Multimeter AGILENT NOT connected!");
                }
            }
            catch
            {
                Writelog("Multimeter AGILENT NOT connected!");
            }
        }


        /// <summary>
        /// Opens a clicked picture's file with the shell's default program; senders that are not
        /// picture boxes are ignored.
        /// </summary>
        void OpenPictures(object sender, EventArgs e)
        {
            PictureBox mypicture = sender as PictureBox;
            if (mypicture != null)
            {
                System.Diagnostics.Process.Start(mypicture.ImageLocation);
            }
        }


        /// <summary>
        /// Flattens CR and LF into spaces so each entry stays on one timestamped line; DoEvents
        /// lets the window repaint during the long blocking sequence.
        /// </summary>
        void Writelog(string message)
        {
            message = message.Replace("\r", " ").Replace("\n", " ");

            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Pads "fce: message" to 60 characters so the status column lines up in the fixed-width
        /// protocol box, e.g. "CAL: abc" (8 characters) gets 52 spaces before "|OK|"; longer text
        /// gets no padding and pushes the column right.
        /// </summary>
        void Writeprotocol(string fce, string message,string Status)
        {  
            TbLog.Refresh();

            string odpoved = fce + ": " + message;
            int pocetmezer = 60 - odpoved.Length;
            string novaodpoved = odpoved;
            for (int i = 0; i < pocetmezer; i++)
            {
                novaodpoved = novaodpoved + " ";
            }

            TbProtokol.AppendText(DateTime.Now.ToString()+" "+ novaodpoved+"|"+Status+"|\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Clicking the log moves the splitter to 700 so the log widens; clicking the protocol
        /// moves it to 100 so the protocol widens.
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
        /// Both branches apply the same configured port name at 115200 baud, 8N1, with 250 ms
        /// timeouts; an open port is closed first because SerialPort refuses a PortName change
        /// while open. The timeouts apply to blocking reads and writes, not to ReadExisting, which
        /// most callers use.
        /// </summary>
        void OpenCommunicationwithmodule()
        {
            if (!STLinkport.IsOpen)
            {
                STLinkport.PortName = findsetting.FindValueOf("STLinkport");
                STLinkport.BaudRate = 115200;
                STLinkport.DataBits = 8;
                STLinkport.Parity = Parity.None;
                STLinkport.StopBits = StopBits.One;
                STLinkport.ReadTimeout=250;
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
        /// Finds the calibration value that brings the carrier closest to 867.95 MHz by stepping
        /// from value 20 and measuring with the analyser, keeping each reading that improves on the
        /// best so far, and stopping when one does not or the value leaves 0–63. The result passes
        /// if the best offset is under 2000 Hz; otherwise ShowError runs and an explanatory dialog
        /// follows.
        /// </summary>
        private bool TestRFCalibrate(TreeNode node)
        {  
            // Vyhledani nejblizsiho kalibracniho parametru
            // zapni nosnou
            float frekvence = 0.0f;
            float amplituda = 0.0f;

            float dif = 10000000.0f; // hodne velke cislo

            string odpoved = function_UCA(UCA_FC.SetRFNosna, "1");

            // The board must echo "N1" and then "N 1"; any other reply skips the search, so dif
            // keeps its initial value and the method reports failure.
            if (odpoved != "N1\r\nN 1\r\n")
            {
                Writelog("Invalid response on Carrier ON, resp: " + odpoved);
            }
            else
            {
                    int i = 0;
                    int iter_cal = 20;
                    float f_td = 1e6f;
                    float deltascap = 1e6f;
                    float midle_freqf = 867.95e6f;

                    calibrationfinal = -1;
                    
                    // At most 32 steps; each step sets the value, waits 400 ms for the carrier to
                    // settle and measures the strongest signal.
                    for (i = 0; i<32; i++)
                    { 
                        Writelog("");
                        function_UCA(UCA_FC.SetRFCal, iter_cal.ToString());
                        Thread.Sleep(400); // kalibrace se nastavi asi za 50ms, ale je kolisavata takze je lepe cekat
                        int pocitadlo = 3;    
                        // Up to three readings are taken until one is at least -90 dBm; amplituda
                        // starts at 0, so the first reading always happens.
                        do
                        {

                            if (pocitadlo > 0 )
                            {
                                spektrak.saGetMax(ref frekvence, ref amplituda);
                                pocitadlo--;
                           
                            }                        
                            else
                            {
                                break;                            
                            }
                        } while (amplituda < -90.0 );

        

                        // No usable carrier after three readings ends the search with dif at 1
                        // MHz, which can never pass the 2000 Hz limit.
                        if (amplituda < -90.0)
                        {
                            Writelog("No carrier found");
                            dif = 1e6f;
                            break;
                        }

                        // Offset of the measured peak from the 867.95 MHz target; its sign chooses
                        // the stepping direction and its size the step length.
                        f_td = frekvence - midle_freqf;

                        deltascap = f_td;
                        if (deltascap < 0) deltascap = -deltascap;

                        Writelog(string.Format("cal: {0}, frequence: {1:N3} MHz  amplitude: {2:N0} dBm, dif: {3:N0}", iter_cal, frekvence / 1e6f, amplituda, f_td));
                        // Search stops at the first reading no better than the best so far,
                        // keeping the best value and its frequency and level.
                        if (deltascap < dif)
                        {
                            dif = deltascap;
                            calibrationfinal = iter_cal;
                            frekvencefinal = frekvence;
                            amplitudefinal = amplituda;
                        }
                        else
                        {
                            Writelog("Calibration finished");
                            break;
                        }

                        // Step size is the offset divided by 1500 when above 2, else 1. Trace: at
                        // value 20 an offset of +9000 Hz gives 6, so the next value is 26; there
                        // -1200 Hz is better and steps 1 down to 25; if 25 reads 3000 Hz the
                        // search ends with value 26 and 1200 Hz, a pass.
                        deltascap = deltascap / 1500.0f;

                        if (f_td > 0.0f)
                        {
                            if (deltascap > 2.0f)
                            {
                                iter_cal += (int)deltascap;
                            }
                            else iter_cal += 1;

                            // Stepping past 63 or below 0 ends the search with dif forced far
                            // above the 2000 Hz limit so the result cannot pass.
                            if (iter_cal > 63)
                            {
                                dif = 100000000.0f;  // Nesmi zobrazit ok 
                                Writelog("Calibration not possible, cal > 63");
                                break;
                            }
                        }
                        else
                        {
                            if (deltascap > 2.0f)
                            {
                                iter_cal -= (int)deltascap;
                            }
                            else iter_cal -= 1;

                            if (iter_cal < 0)
                            {
                                dif = 10000000.0f;  // Nesmi zobrazit ok 
                                Writelog("Calibration not possible, cal < 0");
                                break;
                            }
                        }
                    }

                    Writelog("Aproximation steps: -----------" + (i + 1).ToString() + "-----------");
                    Writelog("Frequency  : " + string.Format("{0:N6}", frekvencefinal / 1e6f) + " MHz");
                    Writelog("Calibration: " + calibrationfinal.ToString());
                    Writelog("Level      : " + string.Format("{0:N1}", amplitudefinal) + "dBm");
            }
            // Vypnuti nosne
            odpoved = function_UCA(UCA_FC.SetRFNosna, "0");

            // The carrier is switched off on every path; a wrong "N0" echo is only logged and does
            // not change the result.
            string vystup = "N0\r\nN 0\r\n";
            if (odpoved != vystup)
            {
                Writelog("ERROR command N0");
            }

            // Pass limit: the best offset must be under 2000 Hz from 867.95 MHz; the protocol line
            // records value, frequency and level either way.
            if (dif < 2000 )
            {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1e6f, amplitudefinal), "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1e6f, amplitudefinal), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Calibration Error");

                FormWhatDoNext Konec = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                Konec.ShowDialog();

                return false;
            }

        } // TestRFCalibrate


        /// <summary>
        /// Single entry point for board commands: each selector runs its helper and returns that
        /// helper's reply text; LowEnergy sends "P1" directly, and an unlisted value returns "Error
        /// command.".
        /// </summary>
        string function_UCA(UCA_FC funkce, string data = "")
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

        } // end funkce_UCA

        
        // Operation command Query
        string ReadRegister(string data)
        {
            // Every command helper keeps the same order: drain stray input with Read_UCA_buffer,
            // send the command, optionally wait, then read whatever has arrived. This one reads
            // without waiting, so it returns only what is already buffered; replies of two or more
            // characters lose their first two, e.g. "R 512" becomes "512".
            Read_UCA_buffer();
            // odeslani prikazu ctene scitace
            Write_UCA("R " + data);
            // cteni odpovedi
            pom1 = Read_UCA();
            if (pom1.Length < 2) { return  pom1;}
            else return pom1.Substring(2);

        }

        // Operation command Set Register
        string WriteRegister(string data)
        {
            // Same trimming as ReadRegister; a reply shorter than two characters, empty included,
            // comes back unchanged.
            Read_UCA_buffer();
            // odeslani prikazu nastaveni scitace
            Write_UCA("W " + data);
            // cteni odpovedi
            pom1 = Read_UCA();
            if (pom1.Length < 2) { return  pom1;}
            else return pom1.Substring(2);
        }

        // Operation command for read Cal BAND
        string ReadRFCal()
        {
            Read_UCA_buffer();
            // odeslani prikazu pro cteni RF kalibraci (platne pro VHF)
            Write_UCA("C");
            // cteni odpovedi
            pom1 = Read_UCA();
            if (pom1.Length < 2) { return pom1; }
            else return pom1.Substring(2);
        }

        // Operation command for write Cal BAND
        string WriteRFCal(string data)
        {
            
            Read_UCA_buffer();
            // odeslani prikazu pro zapis RF kalibraci (platne pro VHF)
            Write_UCA("C" + data);
            // Returns the whole raw reply; TestWriteRFcalibration compares it with the command
            // echo followed by the spaced form, e.g. "C26\r\nC 26\r\n".
            Thread.Sleep(100);
            // cteni odpovedi
           return Read_UCA();
            
        }

        string ReadADCal()
        {
            Read_UCA_buffer();
            // odeslani prikazu pro cteni AD kalibraci
            Write_UCA("M");
            // Returns the full reply after 50 ms, without the two-character trim the register
            // reads use.
            Thread.Sleep(50);
            pom1 = Read_UCA()  ;
            return pom1;        
        }

        string WriteADCal(string data)
        {
            Read_UCA_buffer();
            // odeslani prikazu pro zapis AD kalibraci
            Write_UCA("M" + data);
            Thread.Sleep(100);
            // cteni odpovedi
            return Read_UCA();            
        }

        // Read value for measure D1 AD
        string ReadValue()
        {
            Read_UCA_buffer();
            // odeslani prikazu pro cteni ADC
            Write_UCA("A");
            // cteni odpovedi           
            Thread.Sleep(1500);   // ADC se precte az 943ms
            pom1 = Read_UCA();
            if (pom1.Length < 2) { return pom1; }
            else return pom1.Substring(2);
        }
        
        string SetRFRx(string data)
        {
            Read_UCA_buffer();
            // Only "1" and "0" are accepted; anything else returns an error text before a command
            // is sent.
            if (data == "1") Write_UCA("F1");
            else if (data == "0") Write_UCA("F0");
            else return "error input value";

            Thread.Sleep(500);
            // cteni odpovedi
            return Read_UCA();
        }

        // Operation command turn ON/OFF Nosna
        string SetNosna(string data)
        {
            // Callers expect the echo and spaced form back, e.g. "N1\r\nN 1\r\n" for "1".
            Read_UCA_buffer();
            // odeslani prikazu pro nastaveni nosne 868MHz
            if (data == "1") Write_UCA("N1");
            else if (data == "0") Write_UCA("N0");
            else return "error input value" ;
            // cteni odpovedi
            Thread.Sleep(100);
            return Read_UCA();
        }

        // Operation command turn ON/OFF modulation
        string SetModulation(string data)
        {
            // Same on/off scheme with X commands; TestRFChannelUsage expects "X1\r\nX 1\r\n" when
            // switching on.
            Read_UCA_buffer();
            // odeslani prikazu pro nastaveni modulace
            if (data == "1") Write_UCA("X1");
            else if (data == "0") Write_UCA("X0");
            else return "error input value";
            // cteni odpovedi
            Thread.Sleep(100);
            return Read_UCA();
        }

        string SetRFCal(string data)
        {
            Read_UCA_buffer();
            // The value is appended without a space, e.g. "O20"; TestRFCalibrate ignores the reply
            // and relies on its own 400 ms wait before measuring.
            Write_UCA("O" + data);
            Thread.Sleep(100);
            // cteni odpovedi
            return Read_UCA();
        }

        // Operation command echo ON/OFF
        string SetECHO(string data)
        {
            Read_UCA_buffer();
            // Unlike the other switches, the command carries a space between letter and value.
            if (data == "1") Write_UCA("E 1");
            else if (data == "0") Write_UCA("E 0");
            else return "error input value";

            Thread.Sleep(200);
            // cteni odpovedi
            return Read_UCA();
        }

        string ReadSN()
        {
            Read_UCA_buffer();
            // odeslani prikazu pro cteni sn
            Write_UCA("S");
            // cteni odpovedi
            Thread.Sleep(200);
            // Reads after 200 ms and drops the first two characters of the reply, as the register
            // reads do.
            pom1 = Read_UCA();
            if (pom1.Length < 2) { return pom1; }
            else return pom1.Substring(2);

        }

        string WriteSN(string data)
        {
            // SETRFAddress expects the decimal number echoed and then in spaced form, e.g.
            // "S6699\r\nS 6699\r\n".
            Read_UCA_buffer();
            // odeslani prikazu pro zapis sn
            Write_UCA("S" + data);
            // cteni odpovedi
            Thread.Sleep(200);
            return Read_UCA();

        }

        // Reset module
        string Reset()
        {
            // Returns fixed text without reading, because no reply is awaited after a reset.
            Read_UCA_buffer();
            // odeslani prikazu pro RESET
            Write_UCA("B 1");
            // programem se neceka na vystup
            return "Reset sended.";
        }


        // Operation command turn ON LCD
        string SetLCD()
        {
            // Like Reset and ClearLCD, returns a fixed value without reading the board.
            Read_UCA_buffer();
            // odeslani prikazu pro LCD ON
            Write_UCA("L 1");
            // programem se neceka na vystup
            return "1";
        }
        
        // Operation command turn OFF LCD
        string ClearLCD()
        {
            Read_UCA_buffer();
            // odeslani prikazu pro LCD OFF
            Write_UCA("L 0");
            // programem se neceka na vystup
            return "0";
        }

        // Reading and writing data in function of UCA

        // Reading serial port for clean any incomming data
        string Read_UCA_buffer()
        {
            // Drains anything waiting before a new command so an old reply cannot be taken for the
            // new one; drained text is logged as bad and returned, and empty input returns "".
            string databuf = Read_UCA();
            if (databuf != "")
            {
                Writelog("Error bad text: \"" + databuf + "\"");
            }
            else
            {
                databuf = "";
            }
            return databuf;

        }

        // Write data to serial port
        string Write_UCA(string data)
        {
            // With the port closed nothing is sent and "" is returned; otherwise CRLF is appended
            // and the command itself returned.
            if (!STLinkport.IsOpen)
            {
                return "";
            }
            else
            {
                STLinkport.Write(data + "\r\n");
                Writelog("Write: \"" + data + "\"");
                Refresh();
                return data;
            }

        }

        // Read data from serial port
        string Read_UCA()
        {
            // ReadExisting returns at once with whatever is buffered, so callers wait beforehand;
            // text from the first space-CR-LF on is dropped, e.g. "abc \r\nxyz" becomes "abc".
            if (!STLinkport.IsOpen)
            {
                return "";
            }
            else
            {
                string data = STLinkport.ReadExisting();
                Writelog("Read: \"" + data + "\"");
                int indexcrlf = data.IndexOf(" \r\n");
                if (indexcrlf > -1) data = data.Substring(0, indexcrlf);
                return data;
            }
        }

        // Spusteni master obsahuje inicializaci mastru
        string spustMaster(string com)
        {
            // Opens the port under the given name at 115200 baud 8N1 with a 30000-byte write
            // buffer, discards both buffers and drains leftovers; settings are applied only while
            // the port is closed, and any exception returns "0". An already open port is closed
            // and reopened with its existing settings.
            if (!STLinkport.IsOpen)
            {
                try
                {
                    // nastaveni parametru portu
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

                    // Clean buffer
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

        // Close master connection
        string MasterClose()
        {
            // Returns "1" when closing succeeds and "0" if it throws, logging either outcome.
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


        private bool TestWriteRFcalibration(TreeNode node)
        {

            // Sends calibrationfinal as it stands; if no carrier reading was ever accepted, the
            // command becomes "C-1".
            string cislo = calibrationfinal.ToString();

            string data = function_UCA(UCA_FC.WriteRFCal, cislo);

            // Expected reply is the command echo followed by the spaced form, e.g. value 26 gives
            // "C26\r\nC 26\r\n"; anything else fails the step through ShowError and a dialog.
            string vystup = "C"+cislo+"\r\nC " + cislo + "\r\n";
            Writelog("Požadovaná odpověď: " + vystup + ", vyčtená odpoveď: " + data);
            if (data != vystup)
            {
                Writeprotocol("SET", "Save RF Calibration", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RF calibration write failed");

                FormWhatDoNext Konec = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                Konec.ShowDialog();

                return false;
            }
            else
            {
                Writeprotocol("SET", "Save RF Calibration: "+calibrationfinal.ToString(), "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }


        } // TestWriteRFWriteRFcalibration

        /// <summary>
        /// Checks the modulated transmitter's channel usage at one, two and five channel widths and
        /// its emissions above 1 GHz, then the receive mode's emissions below and above 1 GHz. Each
        /// check compares analyser peaks with a fixed limit, and the first failure reports through
        /// ShowError and a dialog and returns false.
        /// </summary>
        private bool TestRFChannelUsage(TreeNode node)
        {

            float frekvenceLo = 0.0f;
            float amplitudaLo = 0.0f;
            float frekvenceCenter = 0.0f;
            float amplitudaCenter = 0.0f;
            float frekvenceHi = 0.0f;
            float amplitudaHi = 0.0f;

            string odpoved = "";
            string vystup = "";

              // zapni modulaci
              odpoved = function_UCA(UCA_FC.SetRFModulation, "1");


              if (odpoved != "X1\r\nX 1\r\n")
              {
                Writelog("Invalid response on Modulation ON, resp: " + odpoved);
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Invalid response on Modulation ON");
                return false;
              }
            else
            {
                // Channel usage is measured relative to the centre peak. Trace: centre -10 dBm and
                // side peaks -45 dBm give -35 dB on each side, which passes the one-width limit of
                // -30 dB.
                spektrak.SAConfig1chBW();
                spektrak.saGetMax1ChBW(ref frekvenceLo, ref amplitudaLo, ref frekvenceCenter, ref amplitudaCenter, ref frekvenceHi, ref amplitudaHi);

                Writelog(string.Format("chb 1: "));

                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", frekvenceLo/1000000) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", amplitudaLo) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", amplitudaLo-amplitudaCenter) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", frekvenceCenter / 1000000) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", amplitudaCenter) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", frekvenceHi / 1000000) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", amplitudaHi) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", amplitudaHi - amplitudaCenter) + "dBm");

                if (amplitudaHi - amplitudaCenter < -30.0f && amplitudaLo - amplitudaCenter < -30.0f)
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", amplitudaLo - amplitudaCenter, amplitudaHi - amplitudaCenter), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", amplitudaLo - amplitudaCenter, amplitudaHi - amplitudaCenter), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");

                    FormWhatDoNext Konec = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    Konec.ShowDialog();

                    return false;
                }


                // At two channel widths both side peaks must lie more than 36 dB below the centre.
                spektrak.SAConfig2chBW();
                spektrak.saGetMax2ChBW(ref frekvenceLo, ref amplitudaLo, ref frekvenceCenter, ref amplitudaCenter, ref frekvenceHi, ref amplitudaHi);


                Writelog(string.Format("chb 2: "));

                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", frekvenceLo / 1000000) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", amplitudaLo) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", amplitudaLo - amplitudaCenter) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", frekvenceCenter / 1000000) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", amplitudaCenter) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", frekvenceHi / 1000000) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", amplitudaHi) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", amplitudaHi - amplitudaCenter) + "dBm");

                if (amplitudaHi - amplitudaCenter < -36.0f && amplitudaLo - amplitudaCenter < -36.0f)
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", amplitudaLo - amplitudaCenter, amplitudaHi - amplitudaCenter), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", amplitudaLo - amplitudaCenter, amplitudaHi - amplitudaCenter), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");

                    FormWhatDoNext Konec = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    Konec.ShowDialog();

                    return false;
                }



                // Five channel widths use the same -36 dB limit; this measurement also fills the
                // shared spectrogram field.
                spektrak.SAConfig5chBW();
                spektrak.saGetMax5ChBW(ref frekvenceLo, ref amplitudaLo, ref frekvenceCenter, ref amplitudaCenter, ref frekvenceHi, ref amplitudaHi, ref spectrogram);


                Writelog(string.Format("chb 5: "));

                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", frekvenceLo / 1000000) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", amplitudaLo) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", amplitudaLo - amplitudaCenter) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", frekvenceCenter / 1000000) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", amplitudaCenter) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", frekvenceHi / 1000000) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", amplitudaHi) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", amplitudaHi - amplitudaCenter) + "dBm");

                if (amplitudaHi - amplitudaCenter < -36.0f && amplitudaLo - amplitudaCenter < -36.0f)
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", amplitudaLo - amplitudaCenter, amplitudaHi - amplitudaCenter), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", amplitudaLo - amplitudaCenter, amplitudaHi - amplitudaCenter), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");

                    FormWhatDoNext Konec = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    Konec.ShowDialog();

                    return false;
                }


                // While modulating, the strongest emission above 1 GHz must be below -30 dBm
                // absolute, not relative to the centre.
                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref frekvenceHi, ref amplitudaHi);

                Writelog(string.Format("emission > 1 GHz: "));

                Writelog("Frequency Max         : " + string.Format("{0:N6}", frekvenceHi / 1000000) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", amplitudaHi) + "dBm");


                if (amplitudaHi < -30.0f)
                {
                    Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvenceHi / 1000000.0f, amplitudaHi), "OK");
                }
                else
                {
                    Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvenceHi / 1000000.0f, amplitudaHi), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Tx Emission Error");

                    FormWhatDoNext Konec = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při vysílání ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    Konec.ShowDialog();

                    return false;
                }
            }
            // vypni modulaci


            odpoved = function_UCA(UCA_FC.SetRFModulation, "0");
            // Modulation is switched off before the receive checks; a wrong echo is only logged.
            vystup = "X0\r\nX 0\r\n";
            if (odpoved != vystup) Writelog("ERROR command X0");


            // Start pomale vysilani
            odpoved = function_UCA(UCA_FC.SetRFRx, "1");


            // The board must echo "F1" and then "F 1" before receive-mode emissions are measured.
            if (odpoved != "F1\r\nF 1\r\n")
            {
                Writelog("Invalid response on Rx ON, resp: " + odpoved);
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Invalid response on Rx ON");
                return false;
            }
            else
            {

                spektrak.SAConfigEmissionLB();
                spektrak.saGetMaxEmissionLB(ref frekvenceHi, ref amplitudaHi);

                Writelog(string.Format("emission < 1 GHz: "));

                Writelog("Frequency Max         : " + string.Format("{0:N6}", frekvenceHi / 1000000) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", amplitudaHi) + "dBm");


                // In receive mode the limits are absolute: below -57 dBm under 1 GHz and below -47
                // dBm above 1 GHz.
                if (amplitudaHi < -57.0f)
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", frekvenceHi / 1000000.0f, amplitudaHi), "OK");
                }
                else
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", frekvenceHi / 1000000.0f, amplitudaHi), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");


                    FormWhatDoNext Konec = new FormWhatDoNext("Nevyhovuje emisema pod 1 GHz při příjmu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    Konec.ShowDialog();

                    return false;
                }


                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref frekvenceHi, ref amplitudaHi);

                Writelog(string.Format("emission > 1 GHz: "));

                Writelog("Frequency Max         : " + string.Format("{0:N6}", frekvenceHi / 1000000) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", amplitudaHi) + "dBm");



                if (amplitudaHi < -47.0f)
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvenceHi / 1000000.0f, amplitudaHi), "OK");
                }
                else
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvenceHi / 1000000.0f, amplitudaHi), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");

                    FormWhatDoNext Konec = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při příjmu ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    Konec.ShowDialog();

                    return false;
                }
            }

            // Buffered serial text is drained before the switch-off command.
            vystup = STLinkport.ReadExisting();

            // vypnuti pomaleho  vysilani
            odpoved = function_UCA(UCA_FC.SetRFRx, "0");

            vystup = "F0\r\nF 0\r\n";
            if (odpoved != vystup)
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
        } // TestRFChannelUsage

        /// <summary>
        /// Reads product parameter 60 from the server and picks a four-key or six-key set by
        /// whether the first reply line contains "4" or "6"; a reply containing neither leaves the
        /// node untouched. Each key is pressed by pulsing its own bit of register 10 for 500 ms,
        /// and the board's buffered serial text must contain that key's pattern. The node turns
        /// green only if every key of the set was seen.
        /// </summary>
        private void TestKeys(TreeNode node)
        {
            // Stalceni tlacitka 1
            bool t1 = false;
            bool t2 = false;
            bool t3 = false;
            bool t4 = false;
            bool t5 = false;
            bool t6 = false;

            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=60", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Počet tlačítek - parametr 60: " + datafromserver[0]);
            Writelog("Probíhá test tlačítek...");
            string dataSTLINK = "";
            if (datafromserver[0].Contains("4"))
            {

                // !!!!!!!!!!!! POZOR START TLACITKA OD PRVNIHO BITU !!!!!!!!!!!! 
                for (int ikk = 0; ; ikk++)
                {
                    // Mask 0x20 with value 32 sets just that bit for 500 ms and then clears it,
                    // leaving the other bits of register 10 as read.
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x20, 32);
                    Thread.Sleep(500);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x20, 0);
                    Thread.Sleep(500);
                    dataSTLINK = STLinkport.ReadExisting();
                    if (dataSTLINK.Contains("V 1000000"))
                    {
                        t1 = true;
                        Writelog("Tlačítko 1 OK");
                        break;
                    }
                    else
                    {
                        // The first two misses retry silently; from the third on the operator is
                        // asked every time: choice 4 fails the key through ShowError, 1 to 3 press
                        // again, and any other value stops trying without a failure.
                        if (ikk > 1)
                        {
                            FormWhatDoNext WhatDoNext = new FormWhatDoNext("Stlačte tlačítko 1", "", "", "OK", "Nefunguje.", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                            WhatDoNext.ShowDialog();

                            if (FormStart.returnvalue == 4)
                            {
                                ShowError("Tlačítko 1 nefunguje!");
                                break;
                            }
                            if (FormStart.returnvalue < 1 || FormStart.returnvalue > 3)
                            {
                                break;
                            }
                        }
                    }

                }


                for (int ikk = 0; ; ikk++)
                {
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x8, 8);
                    Thread.Sleep(500);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x8, 0);
                    Thread.Sleep(500);
                    dataSTLINK = STLinkport.ReadExisting();
                    if (dataSTLINK.Contains("V 0010000"))
                    {
                        t3 = true;
                        Writelog("Tlačítko 3 OK");
                        break;
                    }
                    else
                    {
                        if (ikk > 1)
                        {
                            FormWhatDoNext WhatDoNext = new FormWhatDoNext("Stlačte tlačítko 3", "", "", "OK", "Nefunguje.", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                            WhatDoNext.ShowDialog();

                            if (FormStart.returnvalue == 4)
                            {
                                ShowError("Tlačítko 3 nefunguje!");
                                break;
                            }
                            if (FormStart.returnvalue < 1 || FormStart.returnvalue > 3)
                            {
                                break;
                            }
                        }
                    }

                }


                for (int ikk = 0; ; ikk++)
                {
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x4, 4);
                    Thread.Sleep(500);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x4, 0);
                    Thread.Sleep(500);
                    dataSTLINK = STLinkport.ReadExisting();
                    if (dataSTLINK.Contains("V 0100000"))
                    {
                        t4 = true;
                        Writelog("Tlačítko 4 OK");
                        break;
                    }
                    else
                    {
                        if (ikk > 1)
                        {
                            FormWhatDoNext WhatDoNext = new FormWhatDoNext("Stlačte tlačítko 4", "", "", "OK", "Nefunguje.", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                            WhatDoNext.ShowDialog();

                            if (FormStart.returnvalue == 4)
                            {
                                ShowError("Tlačítko 4 nefunguje!");
                                break;
                            }
                            if (FormStart.returnvalue < 1 || FormStart.returnvalue > 3)
                            {
                                break;
                            }
                        }
                    }

                }


                for (int ikk = 0; ; ikk++)
                {
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x1, 1);
                    Thread.Sleep(500);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x1, 0);
                    Thread.Sleep(500);
                    dataSTLINK = STLinkport.ReadExisting();
                    if (dataSTLINK.Contains("V 0001000"))
                    {
                        t2 = true;
                        Writelog("Tlačítko 6 OK");
                        break;
                    }
                    else
                    {
                        if (ikk > 1)
                        {
                            FormWhatDoNext WhatDoNext = new FormWhatDoNext("Stlačte tlačítko 6", "", "", "OK", "Nefunguje.", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                            WhatDoNext.ShowDialog();

                            if (FormStart.returnvalue == 4)
                            {
                                ShowError("Tlačítko 6 nefunguje!");
                                break;
                            }
                            if (FormStart.returnvalue < 1 || FormStart.returnvalue > 3)
                            {
                                break;
                            }
                        }
                    }

                }

                // All four flags must be set; a missing key turns the node red and writes an ERROR
                // protocol line.
                if (t2 && t4 && t3 && t1)
                {
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                    Writeprotocol("BUT", "Button test.", "OK");
                }

                else
                {
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    Writeprotocol("BUT", "Button test.", "ERROR");
            }

            }
            else if (datafromserver[0].Contains("6"))
            {
                // Same press-and-check loop for six keys, each with its own bit and pattern, and
                // all six flags are required.
                for (int ikk = 0; ; ikk++)
                {
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x20, 32);
                    Thread.Sleep(500);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x20, 0);
                    Thread.Sleep(500);
                    dataSTLINK = STLinkport.ReadExisting();
                    if (dataSTLINK.Contains("V 1000000"))
                    {
                        t1 = true;
                        Writelog("Tlačítko 1 OK");
                        break;
                    }
                    else
                    {
                        if (ikk > 1)
                        {
                            FormWhatDoNext WhatDoNext = new FormWhatDoNext("Stlačte tlačítko 1", "", "", "OK", "Nefunguje.", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                            WhatDoNext.ShowDialog();

                            if (FormStart.returnvalue == 4)
                            {
                                ShowError("Tlačítko 1 nefunguje!");
                                break;
                            }
                            if (FormStart.returnvalue < 1 || FormStart.returnvalue > 3)
                            {
                                break;
                            }
                        }
                    }

                }


                for (int ikk = 0; ; ikk++)
                {
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x10, 16);
                    Thread.Sleep(500);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x10, 0);
                    Thread.Sleep(500);
                    dataSTLINK = STLinkport.ReadExisting();
                    if (dataSTLINK.Contains("V 0000100"))
                    {
                        t5 = true;
                        Writelog("Tlačítko 2 OK");
                        break;
                    }
                    else
                    {
                        if (ikk > 1)
                        {
                            FormWhatDoNext WhatDoNext = new FormWhatDoNext("Stlačte tlačítko 2", "", "", "OK", "Nefunguje.", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                            WhatDoNext.ShowDialog();

                            if (FormStart.returnvalue == 4)
                            {
                                ShowError("Tlačítko 2 nefunguje!");
                                break;
                            }
                            if (FormStart.returnvalue < 1 || FormStart.returnvalue > 3)
                            {
                                break;
                            }
                        }
                    }

                }



                for (int ikk = 0; ; ikk++)
                {
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x8, 8);
                    Thread.Sleep(500);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x8, 0);
                    Thread.Sleep(500);
                    dataSTLINK = STLinkport.ReadExisting();
                    if (dataSTLINK.Contains("V 0010000"))
                    {
                        t3 = true;
                        Writelog("Tlačítko 3 OK");
                        break;
                    }
                    else
                    {
                        if (ikk > 1)
                        {
                            FormWhatDoNext WhatDoNext = new FormWhatDoNext("Stlačte tlačítko 3", "", "", "OK", "Nefunguje.", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                            WhatDoNext.ShowDialog();

                            if (FormStart.returnvalue == 4)
                            {
                                ShowError("Tlačítko 3 nefunguje!");
                                break;
                            }
                            if (FormStart.returnvalue < 1 || FormStart.returnvalue > 3)
                            {
                                break;
                            }
                        }
                    }

                }


                for (int ikk = 0; ; ikk++)
                {
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x4, 4);
                    Thread.Sleep(500);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x4, 0);
                    Thread.Sleep(500);
                    dataSTLINK = STLinkport.ReadExisting();
                    if (dataSTLINK.Contains("V 0100000"))
                    {
                        t4 = true;
                        Writelog("Tlačítko 4 OK");
                        break;
                    }
                    else
                    {
                        if (ikk > 1)
                        {
                            FormWhatDoNext WhatDoNext = new FormWhatDoNext("Stlačte tlačítko 4", "", "", "OK", "Nefunguje.", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                            WhatDoNext.ShowDialog();

                            if (FormStart.returnvalue == 4)
                            {
                                ShowError("Tlačítko 4 nefunguje!");
                                break;
                            }
                            if (FormStart.returnvalue < 1 || FormStart.returnvalue > 3)
                            {
                                break;
                            }
                        }
                    }

                }


                for (int ikk = 0; ; ikk++)
                {
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x2, 2);
                    Thread.Sleep(500);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x2, 0);
                    Thread.Sleep(500);
                    dataSTLINK = STLinkport.ReadExisting();
                    if (dataSTLINK.Contains("V 0000010"))
                    {
                        t6 = true;
                        Writelog("Tlačítko 5 OK");
                        break;
                    }
                    else
                    {
                        if (ikk > 1)
                        {
                            FormWhatDoNext WhatDoNext = new FormWhatDoNext("Stlačte tlačítko 5", "", "", "OK", "Nefunguje.", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                            WhatDoNext.ShowDialog();

                            if (FormStart.returnvalue == 4)
                            {
                                ShowError("Tlačítko 5 nefunguje!");
                                break;
                            }
                            if (FormStart.returnvalue < 1 || FormStart.returnvalue > 3)
                            {
                                break;
                            }
                        }
                    }

                }

                for (int ikk = 0; ; ikk++)
                {
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x1, 1);
                    Thread.Sleep(500);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0x1, 0);
                    Thread.Sleep(500);
                    dataSTLINK = STLinkport.ReadExisting();
                    if (dataSTLINK.Contains("V 0001000"))
                    {
                        t2 = true;
                        Writelog("Tlačítko 6 OK");
                        break;
                    }
                    else
                    {
                        if (ikk > 1)
                        {
                            FormWhatDoNext WhatDoNext = new FormWhatDoNext("Stlačte tlačítko 6", "", "", "OK", "Nefunguje.", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                            WhatDoNext.ShowDialog();

                            if (FormStart.returnvalue == 4)
                            {
                                ShowError("Tlačítko 6 nefunguje!");
                                break;
                            }
                            if (FormStart.returnvalue < 1 || FormStart.returnvalue > 3)
                            {
                                break;
                            }
                        }
                    }

                }

                if (t2 && t4 && t3 && t1 && t5 && t6)
                {
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                    Writeprotocol("BUT", "Button test.", "OK");
                }
                else
                {
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    Writeprotocol("BUT", "Button test.", "ERROR");
                }
            }


        }

        /// <summary>
        /// Measures DC current with the meter before sending "P1" and again 5 s after. Normal
        /// current must lie strictly between 1 mA and 20 mA, low-power current between 10 µA and
        /// 350 µA; each out-of-range value goes to ShowError, and each check sets the node colour
        /// in turn.
        /// </summary>
        void LowPowerMode(TreeNode node)
        {
          string power;
          Agilent34410A.writeLine(":MEAS:CURR:DC?");
          power = Agilent34410A.readLine();
          // The meter reply uses a point; it is swapped for a comma and parsed with Czech culture,
          // whose decimal separator is a comma, and Float style keeps sign and exponent, e.g.
          // "+1.234E-03" reads as 0.001234 A.
          power = power.Replace('.', ',');
          decimal res = decimal.Parse(power, System.Globalization.NumberStyles.Float, new CultureInfo("cs-CZ"));
          double normal1 = Convert.ToDouble(res);

          Writelog("Switch to low power mode.");
          STLinkport.WriteLine("P1");

          Thread.Sleep(5000);
          Agilent34410A.writeLine(":MEAS:CURR:DC?");
          power = Agilent34410A.readLine();
          power = power.Replace('.', ',');
          res = decimal.Parse(power, System.Globalization.NumberStyles.Float, new CultureInfo("cs-CZ"));
          double lplevel = Convert.ToDouble(res);
          if (normal1 > 0.001 & normal1 < 0.02)
          {
              Writelog("Normal power mode: " + normal1 + " A");
              node.BackColor = System.Drawing.Color.LightGreen;

          }
          else
          {
              Writelog("Normal power mode: " + normal1 + " A");
              ShowError("Normal power mode: " + normal1 + " A");
              node.BackColor = Color.Red;
          }
          if (lplevel > 0.00001 & lplevel < 0.00035)
          {
              Writelog("Low power mode: " + lplevel + " A");
              node.BackColor = System.Drawing.Color.LightGreen;
          }
          else
          {
              Writelog("Low power mode: " + lplevel + " A");
              ShowError("Low power mode: " + lplevel + " A");
              node.BackColor = Color.Red;

          }
                    node.Checked = false;
      }

        /// <summary>
        /// Register numbers are one-based: the request uses register minus one, so register 18
        /// reads address 17, and the single word lands in the shared values[0].
        /// </summary>
        void ModbusReadFunction(Modbus_Poll_CS.modbus MODBUS,byte address, ushort register)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
        }

        /// <summary>
        /// Read-modify-write of one register: clears the mask bits, then ORs in setvalue. Trace: a
        /// read of 0x0041 with mask 0x20 and value 32 writes 0x0061; with mask 0xFFFF the result is
        /// simply setvalue.
        /// </summary>
        void ModbusMaskWriteFunction(Modbus_Poll_CS.modbus MODBUS,byte address, ushort register, ushort mask, ushort setvalue)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            values[0] = (ushort)(values[0] & (~mask));
            values[0] = (ushort)(values[0] | setvalue);
            // After a failed read only a full-mask write goes ahead, since it does not depend on
            // the bits read; partial masks skip the write rather than write unknown bits.
            if (MODBUS.readerror) { Writelog(MODBUS.modbusStatus); if (mask != 0xFFFF) return; }
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            if (MODBUS.writeerror) Writelog(MODBUS.modbusStatus);
        }

        /// <summary>
        /// Asks the server to assign an RF address to this board, writes it to the board as a
        /// decimal serial number and then asks the server to pair the address with the board code.
        /// Trace: reply "OK;0x1A2B" gives RFaddress "1A2B" and serial 6699, expected echo
        /// "S6699\r\nS 6699\r\n".
        /// </summary>
        bool SETRFAddress(TreeNode node)
        {

            datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=pridelit_rf-addr&id_vyrobku=" + FormStart.moduleID +"&vyrobni_cislo_dps="+DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(new char[] { ';' });
            if (rozdelenaradka[0].Contains("OK"))
            {
                RFaddress = rozdelenaradka[1].Replace("0x", "").Replace("0X", "");
                // Convert.ToInt32 with base 16 accepts the "0x" prefix, so the unstripped field
                // converts directly.
                string SNnumber = Convert.ToString(Convert.ToInt32(rozdelenaradka[1], 16), 10);

                Writelog("Get RFaddres : " + RFaddress);

                // Both buffers are emptied so leftover key-test text cannot mix into the expected
                // echo.
                STLinkport.DiscardInBuffer();
                STLinkport.DiscardOutBuffer();

                string odpoved = function_UCA(UCA_FC.WriteSN, SNnumber);

                string vystup = "S" +SNnumber + "\r\nS " + SNnumber + "\r\n";
                Writelog("Požadovaná odpověď: " + vystup);
                Writelog("Vyčtená odpoveď   : " + odpoved);
                if (odpoved != vystup)
                {

                    Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Nepodařilo se zapsat seriove cislo.");

                    FormWhatDoNext Konec = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    Konec.ShowDialog();
                    return false;
                }
                else
                {
                    // Only after the board accepts the number is the address paired on the server;
                    // a refused pairing returns false without ShowError.
                    datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=naparovat_rf-addr&vyrobni_cislo_dps=" + DPSmainserialnumber + "&rf-addr=0x"+ RFaddress, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(new char[] { ';' });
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
            }
            else
            {
                // Without an OK reply no address is written and the method returns false; Test
                // then calls ShowError.
                Writelog("RFaddres not generated.");
                return false;
            }
        }

        /* Vytvoreni spektrogramu */
        void CreateSpectrogram(TreeNode node)
        {
            Writelog("Vytváření spektrogramu...");
            
            // The node is unchecked before capture, so the step does not repeat even if it fails.
            node.Checked = false;
            if (spektrak.Spektrum(ref spectrogram, center, span, RBW))
            {
                Writelog("Vytvoření spektrogramu - OK");

                Writelog("Odesílání spektrogramu...");

                // The samples go out as newline-separated text together with centre, span,
                // resolution and mode; a reply containing "OK" passes, and any other reply is
                // written to both log and protocol and fails through ShowError.
                string vystup=SERVER.SENDSPECTROGRAM(DPSmainserialnumber, "spektrogram", string.Join<float>("\n", spectrogram), center, span, RBW, mode);
                if (vystup.Contains("OK"))
                {
                    Writelog("Vyhodnocení spektrogramu " + vystup);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", vystup);
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writelog("Vyhodnocení spektrogramu " + vystup);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", vystup);
                    ShowError("Vyhodnocení spektrogramu " + vystup);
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
        /// Standard disposal of the designer's component container; ports and instruments are
        /// released in Form_Closed instead.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the step tree and the result button share the top splitter, log and
        /// protocol the bottom one. The twelve step nodes are added in the order Test indexes them;
        /// the designer's checked flags matter little because Start rechecks every node.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Firmware upload ST bootloader");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Firmware upload ST test");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("TestRFCalibrate");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("TestWriteRFcalibration");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("TestRFChannelUsage");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Test keys");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Set RF address");
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("Test power mode");
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("Firmware upload ST - Final");
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("Create spectrun");
            System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("Create label");
            System.Windows.Forms.TreeNode treeNode12 = new System.Windows.Forms.TreeNode("Save protocol");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormW3_WINx));
            this.TbLog = new System.Windows.Forms.TextBox();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.TbProtokol = new System.Windows.Forms.TextBox();
            this.splitContainer4 = new System.Windows.Forms.SplitContainer();
            this.splitContainer5 = new System.Windows.Forms.SplitContainer();
            this.BtInfo = new System.Windows.Forms.Button();
            this.splitContainer6 = new System.Windows.Forms.SplitContainer();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).BeginInit();
            this.splitContainer4.Panel1.SuspendLayout();
            this.splitContainer4.Panel2.SuspendLayout();
            this.splitContainer4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).BeginInit();
            this.splitContainer5.Panel1.SuspendLayout();
            this.splitContainer5.Panel2.SuspendLayout();
            this.splitContainer5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer6)).BeginInit();
            this.splitContainer6.Panel1.SuspendLayout();
            this.splitContainer6.Panel2.SuspendLayout();
            this.splitContainer6.SuspendLayout();
            this.SuspendLayout();
            // 
            // TbLog
            // 
            this.TbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TbLog.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.TbLog.Location = new System.Drawing.Point(0, 0);
            this.TbLog.Multiline = true;
            this.TbLog.Name = "TbLog";
            this.TbLog.Size = new System.Drawing.Size(367, 213);
            this.TbLog.TabIndex = 3;
            this.TbLog.Click += new System.EventHandler(this.TbLog_Click);
            // 
            // treeView1
            // 
            this.treeView1.CheckBoxes = true;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.treeView1.Location = new System.Drawing.Point(0, 0);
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
            treeNode6.Text = "Test keys";
            treeNode7.Name = "Node0";
            treeNode7.Text = "Set RF address";
            treeNode8.Name = "Node1";
            treeNode8.Text = "Test power mode";
            treeNode9.Name = "Node2";
            treeNode9.Text = "Firmware upload ST - Final";
            treeNode10.Name = "Node0";
            treeNode10.Text = "Create spectrun";
            treeNode11.Checked = true;
            treeNode11.Name = "Node2";
            treeNode11.Text = "Create label";
            treeNode12.Checked = true;
            treeNode12.Name = "Node2";
            treeNode12.Text = "Save protocol";
            this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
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
            treeNode11,
            treeNode12});
            this.treeView1.Scrollable = false;
            this.treeView1.Size = new System.Drawing.Size(367, 287);
            this.treeView1.TabIndex = 0;
            // 
            // TbProtokol
            // 
            this.TbProtokol.AcceptsTab = true;
            this.TbProtokol.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TbProtokol.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.TbProtokol.Location = new System.Drawing.Point(0, 0);
            this.TbProtokol.Multiline = true;
            this.TbProtokol.Name = "TbProtokol";
            this.TbProtokol.Size = new System.Drawing.Size(413, 213);
            this.TbProtokol.TabIndex = 0;
            this.TbProtokol.Click += new System.EventHandler(this.TbProtokol_Click);
            // 
            // splitContainer4
            // 
            this.splitContainer4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer4.Location = new System.Drawing.Point(0, 0);
            this.splitContainer4.Name = "splitContainer4";
            this.splitContainer4.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitContainer4.Panel1.Controls.Add(this.splitContainer5);
            this.splitContainer4.Panel2.Controls.Add(this.splitContainer6);
            this.splitContainer4.Size = new System.Drawing.Size(784, 504);
            this.splitContainer4.SplitterDistance = 287;
            this.splitContainer4.TabIndex = 6;
            // 
            // splitContainer5
            // 
            this.splitContainer5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer5.Location = new System.Drawing.Point(0, 0);
            this.splitContainer5.Name = "splitContainer5";
            this.splitContainer5.Panel1.Controls.Add(this.treeView1);
            this.splitContainer5.Panel2.Controls.Add(this.BtInfo);
            this.splitContainer5.Size = new System.Drawing.Size(784, 287);
            this.splitContainer5.SplitterDistance = 367;
            this.splitContainer5.TabIndex = 0;
            // 
            // BtInfo
            // 
            this.BtInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BtInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 48F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.BtInfo.Location = new System.Drawing.Point(0, 0);
            this.BtInfo.Name = "BtInfo";
            this.BtInfo.Size = new System.Drawing.Size(413, 287);
            this.BtInfo.TabIndex = 4;
            this.BtInfo.Text = "...";
            this.BtInfo.UseVisualStyleBackColor = true;
            this.BtInfo.Visible = false;
            // 
            // splitContainer6
            // 
            this.splitContainer6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer6.Location = new System.Drawing.Point(0, 0);
            this.splitContainer6.Name = "splitContainer6";
            this.splitContainer6.Panel1.Controls.Add(this.TbLog);
            this.splitContainer6.Panel2.Controls.Add(this.TbProtokol);
            this.splitContainer6.Size = new System.Drawing.Size(784, 213);
            this.splitContainer6.SplitterDistance = 367;
            this.splitContainer6.TabIndex = 0;
            // 
            // FormW3_WINx
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormW3_WINx";
            this.Text = "W3_WIN4";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_Closed);
            this.Load += new System.EventHandler(this.Form_Load);
            this.splitContainer4.Panel1.ResumeLayout(false);
            this.splitContainer4.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).EndInit();
            this.splitContainer4.ResumeLayout(false);
            this.splitContainer5.Panel1.ResumeLayout(false);
            this.splitContainer5.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).EndInit();
            this.splitContainer5.ResumeLayout(false);
            this.splitContainer6.Panel1.ResumeLayout(false);
            this.splitContainer6.Panel1.PerformLayout();
            this.splitContainer6.Panel2.ResumeLayout(false);
            this.splitContainer6.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer6)).EndInit();
            this.splitContainer6.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
