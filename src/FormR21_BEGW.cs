/*
 * Runs one production test cycle for a radio board from a Windows form. It powers the board from a
 * networked bench supply, programs firmware through external programmer tools that it picks by
 * reflection, and talks to the board's test firmware over a serial port with short text commands.
 * A checkbox tree lists the steps, and Test runs each checked step by its position, then paints
 * that node green or red. On the first failure ShowError shows one operator dialog, sets the
 * shared error flag and unchecks every node, so all later steps are skipped. Log and protocol text
 * build up in two text boxes, which EndTest uploads to the production server with the spectrum
 * data, while Start wraps each cycle around a serial scan and the operator's next choice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.IO.Ports;
using System.IO;
using System.Reflection;
using System.Diagnostics;


namespace AutoTester3
{
    /// <summary>
    /// All state lives in instance fields shared between steps: the serial port, the supply
    /// connection, the analyser, the board serial and the calibration results. Each step therefore
    /// depends on the earlier steps of the same Test call having run first.
    /// </summary>
    public class FormR21_BEGW : Form
    {

        #region Variable
        /// <summary>
        /// Reset to false at the start of each Test and set by ShowError after its first dialog.
        /// While it is true, ShowError stays silent, and EndTest passes it to the server with every
        /// uploaded record.
        /// </summary>
        bool error;

        /// <summary>
        /// SCPI text connection to the bench supply over LAN. Channel 2 powers the board under
        /// test, and its power readings feed LowPowerMode.
        /// </summary>
        scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();

        /// <summary>
        /// Settings lookup by key, used here for the supply address, the board's serial port name,
        /// the programmer adapter and the fixture ID.
        /// </summary>
        FindSettings findsetting = new FindSettings();

        SendEmail email = new SendEmail();

        FindPicture findpic = new FindPicture();

       

        /// <summary>
        /// Board serial read from the scan dialog in Start. It keys every server request and label
        /// for the current cycle.
        /// </summary>
        private string DPSmainserialnumber ;
        /// <summary>
        /// DPSname and DPSID are filled by FindFWs from the last firmware row. DPSname goes on the
        /// label, and DPSID goes into the programming-lock check in UploadChip.
        /// </summary>
        private string DPSname;
        private string DPSID;
        private string addressID;
        /// <summary>
        /// FWNAME and FWID are comma-terminated lists built by UploadChip, one entry per uploaded
        /// image, and Start clears both for each cycle. CreateLabel strips the final comma from
        /// FWID before sending it.
        /// </summary>
        private string FWNAME;
        private string FWID;
        /// <summary>
        /// Hex digits of the server-assigned radio address with the 0x prefix removed, set by
        /// SETRFAddress for the protocol and the pairing request.
        /// </summary>
        private string RFaddress;

        /// <summary>
        /// Lines of the most recent server reply. Every server call reuses this field, so each step
        /// reads it right after its own request.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;       // rozděluje jednotlive pole serveru di jednotlivých stringů

        /// <summary>
        /// Free-form timestamped log, written only through Writelog and uploaded by EndTest.
        /// </summary>
        private TextBox TbLog;
        // Protokol
        private TextBox TbProtokol;

        /// <summary>
        /// Production server client. Every request is a query path, and each reply is split into
        /// lines at CRLF or LF by the callers.
        /// </summary>
        private SendDataToServer SERVER = new SendDataToServer();

        private Modbus_Poll_CS.modbus MODBUSMASTER = new Modbus_Poll_CS.modbus(); 

        private ushort[] values = new ushort[1];

        /// <summary>
        /// Serial link to the board under test, opened in the constructor at 115200 baud, 8N1. All
        /// command helpers share it, and Test also reads the board's start-up text from it.
        /// </summary>
        private SerialPort STLinkport = new SerialPort();

        #endregion VARIABLE

        
        

        private string RDP = "";
        /// <summary>
        /// Spectrogram sweep settings in Hz. A centre of 2,012,500,000 with a span of 3,975,000,000
        /// covers centre ± span/2, which is 25,000,000 to 4,000,000,000, at 100,000 Hz resolution
        /// bandwidth. All three values are sent with the data to the server.
        /// </summary>
        private double center = 2012500 * 1000;
        private double span = 3975.0 * 1000 * 1000;
        private double RBW = 100 * 1000;
        /// <summary>
        /// Text sent along with the spectrogram in CreateSpectrogram.
        /// </summary>
        private string mode = "rx";
        /// <summary>
        /// Null at the start of each Test until the five-bandwidth measurement or CreateSpectrogram
        /// fills it. EndTest uploads an empty string while it is still null.
        /// </summary>
        private float[] spectrogram = null;
        sadev.SAdev spektrak = new sadev.SAdev();

        private TreeView treeView1;
        private SplitContainer splitContainer4;
        private SplitContainer splitContainer5;
        private SplitContainer splitContainer6;

        /// <summary>
        /// Best point found by TestRFCalibrate. A calibrationfinal of -1 and an amplitudefinal of
        /// -200 dBm mean no point has been found yet. TestWriteRFcalibration writes
        /// calibrationfinal to the board.
        /// </summary>
        float frekvencefinal = 0;
        int calibrationfinal = -1;
        float amplitudefinal = -200;
        private Button BtInfo;
        /// <summary>
        /// Scratch reply shared by several read helpers. It holds only the last raw reply and
        /// carries no meaning between calls.
        /// </summary>
        string pom1 ="";

        /// <summary>
        /// Designer container, released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region UCALIAM
        /// <summary>
        /// Volba funkce do protokolu UCA
        /// </summary>
        private enum UCA_FC
        {
            /// <summary>
            /// Naváže komunikaci s modulem
            /// </summary>
            Connect,
            /// <summary>
            /// Ukončí komunikaci 
            /// </summary>
            Close,
            /// <summary>
            /// čtení registrů
            /// </summary>
            ReadRegister,
            /// <summary>
            /// Zapisování do registrů
            /// </summary>
            WriteRegister,
            /// <summary>
            /// čtení RF kalibrace
            /// </summary>
            ReadRFCal,
            /// <summary>
            /// Zapis RF kalibrace
            /// </summary>
            WriteRFCal,
            /// <summary>
            /// Čtení hodnot ADC
            /// </summary>
            ReadADCal,
            /// <summary>
            /// Zapis parametrů kalibrace
            /// </summary>
            WriteADCal,
            /// <summary>
            /// Čtení DALI senzoru
            /// </summary>
            ReadDALI,
            /// <summary>
            /// Čtení hodnot
            /// </summary>
            ReadValue,
            /// <summary>
            /// Příjem RF nastavení
            /// </summary>
            SetRFRx,
            /// <summary>
            /// Nastavení RF emise
            /// </summary>
            SetRFNosna,
            /// <summary>
            /// Nastavení RF kalibrace
            /// </summary>
            SetRFCal,
            /// <summary>
            /// povolení echa
            /// </summary>
            SetECHO,
            /// <summary>
            /// čtení sériového čísla
            /// </summary>
            ReadSN,
            /// <summary>
            /// zápis sériového čísla
            /// </summary>
            WriteSN,
            /// <summary>
            /// zapnutí LCD
            /// </summary>
            SetLCD,
            /// <summary>
            /// vypnutí LCD
            /// </summary>
            ClearLCD,
            /// <summary>
            /// Provedení Resetu modulu
            /// </summary>
            Reset,
            /// <summary>
            /// Reads whatever the board has already sent, without writing a command first.
            /// </summary>
            Read,
            /// <summary>
            /// Nastaví nízký režim
            /// </summary>
            LowEnergy,
            /// <summary>
            /// Switches modulated transmission on or off with X1 or X0. Used around the
            /// channel-usage measurements.
            /// </summary>
            SetRFModulation

        }
        #endregion UCALIAM

        private delegate void BarCodeEnd();

        public FormR21_BEGW()
        {
            InitializeComponent();

            // Opens the serial port before the Load event, so Start can talk to the board. If Open
            // throws, the exception leaves the constructor.
            OpenCommunicationwithmodule();
        }

        /// <summary>
        /// One operator cycle: reset the step tree, connect the supply, scan a board, run Test,
        /// then act on FormStart.returnvalue. The cycle repeats through the L0 label.
        /// </summary>
        private void Start()
        {
            // Counts rescans after an empty serial. Two rescans are allowed (pokus 0→1→2), so the
            // third empty scan closes the form.
            int pokus = 0; 
            L0:
            BtInfo.Visible = false;

            FWID = "";
            FWNAME = "";

            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

            // Re-checks and greys every step, undoing the colours and unchecking from the previous
            // cycle so Test runs the full sequence again.
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = true;
                node.BackColor = Color.LightGray;
            };
            treeView1.SelectedNode = null;
            treeView1.Refresh();

            Text = FormStart.moduleNAME;

            // find picture in Automat
            findpic.FIND("automat", splitContainer5.Panel2, this.Name);


            // Start Rigol
            //*******************************
            try { StartTestRigol(); }
            catch (Exception ex) { MessageBox.Show("Power source RigolDP832 not connected!\r\n" + ex.Message); this.Close(); return; }

           
            // ------------ QR CODE 1. testovací DPS -------------------------
            FormStart.qrcode = null;
            // The modal dialog blocks until the operator finishes. Start then reads the scan from
            // FormStart.qrcode, which was nulled just before, so a closed dialog leaves null
            // rather than the previous board's serial.
            FormQRCode formqrcode = new FormQRCode("Zapoj a načti DPS");
            formqrcode.ShowDialog();
            DPSmainserialnumber = FormStart.qrcode;

            // WRITEPROTOCOL
            Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, '0'));

            // The protocol line above is written before this check, padded to six digits: "123"
            // becomes "000123", and null or empty becomes "000000". An empty, null or "000000"
            // serial is rejected here.
            if (DPSmainserialnumber == "" | DPSmainserialnumber == null | DPSmainserialnumber == "000000")
            {
                if (pokus < 2)
                {
                    pokus++; goto L0;
                }
                else
                {
                    this.Close();
                    return;
                }
            }
            else
            {
                int dirName = System.Convert.ToInt16(FormStart.moduleID) / 1000 * 1000;

                // Test
                //--------------------------------
                Test();
                //---------------------------------
            }

            // The value comes from the last dialog shown, normally the one in EndTest. 1 returns
            // to L0 for the next board; 2 sets work to mechanical and closes; 3 clears work and
            // closes; 4 clears work and leaves the form open.
            if (FormStart.returnvalue == 1)  // pokračovat dál
            {
                goto L0;
            }
            if(FormStart.returnvalue == 2)  // pokračovat ve 2 fázi
            {
                FormStart.work = "mechanical";
                Close();
            }
            if(FormStart.returnvalue == 3) // ukončit
            {
                FormStart.work = "";
                Close();
            }
            if(FormStart.returnvalue == 4) // neměřit znovu
            {
                FormStart.work = "";
            }

        }

        /// <summary>
        /// Runs the checked steps in a fixed order, addressed by index in treeView1.Nodes: 0
        /// bootloader, 1 test firmware, 2 analyser and calibration, 3 write calibration, 4 channel
        /// usage, 5 spectrogram, 6 radio address, 7 power modes, 8 final firmware, 9 label. Each
        /// step unchecks and colours its node when it finishes, and ShowError unchecks all nodes,
        /// so after a failure only EndTest still runs.
        /// </summary>
        private void Test()
        {
           
            // Přičtení servisního počítadla
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);

            treeView1.SelectedNode = null;

           
           
            // Cleared for each Test, so each run again allows exactly one error dialog, and EndTest
            // uploads no spectrum of the previous board.
            error = false;
            spectrogram = null;


            
            // Firmware upload bootloader
            //***********************************************
            if (treeView1.Nodes[0].Checked)
            {
                // spuštění napajení modulu
                RIGOLDP832A.writeLine(":OUTP CH2,ON");
                // One second for the board to power up before the firmware list is fetched and
                // programming starts.
                System.Threading.Thread.Sleep(1000);


                // Najdi FW v DB pro DPS, do FormStart příjme číslo FW
                FindFWs(FormStart.moduleID);

                // zadsat firmware U1a, průběžně do FWID
                Writelog("UploadChip FW - bootloader");
                // Programs the firmware row whose designator contains U1a. UploadChip colours and
                // unchecks node 0 itself.
                UploadChip("U1a", treeView1.Nodes[0]);

                
                // Reset desky
                RIGOLDP832A.writeLine(":OUTP CH2,OFF");
                // Power cycle so the freshly programmed bootloader starts from reset. Its start-up
                // text has to arrive within the 2 s wait that follows.
                System.Threading.Thread.Sleep(2000);
                RIGOLDP832A.writeLine(":OUTP CH2,ON");

                // cekam na start bootloaderu
                System.Threading.Thread.Sleep(2000);
                // ReadExisting takes only what has already arrived, so the sleep above is the
                // board's whole time to print RUN. A missing RUN is not reported as an error here.
                string Rx1 = STLinkport.ReadExisting();
                if (Rx1.Contains("RUN"))
                {
                    Writelog("Bootloader RUN - OK");
                }
            }


            // Firmware upload TEST
            //*******************************************
            if (treeView1.Nodes[1].Checked)
            {
                // zadsat firmware U1b, průběžně do FWID
                Writelog("UploadChip FW - test");
                // Test image, designator U1b. After the power cycle the board must print READY
                // within 3 s, or the run fails through ShowError.
                UploadChip("U1b", treeView1.Nodes[1]);

                RIGOLDP832A.writeLine(":OUTP CH2,OFF");
                System.Threading.Thread.Sleep(3000);

                RIGOLDP832A.writeLine(":OUTP CH2,ON");
                Writelog("cekam 3 s");
                System.Threading.Thread.Sleep(3000);
                string Rx = STLinkport.ReadExisting();
                if (Rx.Contains("READY"))
                {
                    Writelog("Test aplication READY - OK");
                }
                else
                {
                    ShowError("Test aplication READY - ERROR");
                }
            }

            // SA44A
            //************************************
            if (treeView1.Nodes[2].Checked)
            {
                Writelog("SA44A init");
                // A Connect or SAConfig failure ends the run through ShowError, which skips
                // calibration and its write.
                if (!spektrak.Connect())
                {
                    ShowError("Not possible configure spectrum analyser! (Debug for 32 bit or 64 bit system!)");
                }
                else
                {
                    Writelog("Spectrum analyser found: " +spektrak.DevInfo());

                    if (!spektrak.SAConfig())
                    {
                        Writelog("Not possible configure spectrum analyser! (Debug for 32 bit or 64 bit system!)");
                        ShowError("Not possible configure spectrum analyser! (Debug for 32 bit or 64 bit system!)");
                    }
                    else
                    {
                        // TestRFCalibrate colours and unchecks node 2 itself and calls ShowError
                        // on failure, so its return value is not needed here.
                        TestRFCalibrate(treeView1.Nodes[2]);    // test RFCalibrace
                    }
                }
               
            }


            // Write RF calibration
            //**************************************************
            if (treeView1.Nodes[3].Checked)
            {
                // Relies on calibrationfinal from node 2. A failed calibration calls ShowError,
                // which unchecks this node and skips the write.
                if (TestWriteRFcalibration(treeView1.Nodes[3]))      // zapsani RF kalibrace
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


          
            // Tets RFChannelUsage
            //*********************************
            if (treeView1.Nodes[4].Checked)
            {
                // TestRFChannelUsage already calls ShowError on most failures. The error flag
                // keeps the second call below from showing another dialog.
                if (TestRFChannelUsage(treeView1.Nodes[4]))
                {
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.LightGray;
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.Red;

                    ShowError("TestRFChannelUsage - ERROR");
                }
            }
            
            
            // Tets Spektrogram
            //*************************************
            if (treeView1.Nodes[5].Checked)
            {
                // CreateSpectrogram unchecks its node before measuring and colours it from the
                // server's evaluation.
                treeView1.SelectedNode = treeView1.Nodes[5];
                CreateSpectrogram(treeView1.Nodes[5]);
                
            }

           

            // Set RF address
            //*************************************
            if (treeView1.Nodes[6].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[6];

                 // The server assigns a radio address, the board stores it, and the server pairs
                 // it with the serial. SETRFAddress shows its own dialog only when the board write
                 // fails.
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


            // Test low power mode
            //*************************************
            if (treeView1.Nodes[7].Checked)
            {
                // -----------------
                if (LowPowerMode(treeView1.Nodes[7]))
                {
                    // LowPowerMode reports its own failures through ShowError, so only the node
                    // state is set here.
                    treeView1.Nodes[7].Checked = false;
                    treeView1.Nodes[7].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[7].Checked = false;
                    treeView1.Nodes[7].BackColor = Color.Red;
                }
            }


            // Firmware upload final
            //*****************************

            if (treeView1.Nodes[8].Checked)
            {
                // Final application image, designator U1c.
                Writelog("UploadChip FW - final");
                UploadChip("U1c", treeView1.Nodes[8]);

            }


            // Create label
            //*************************
            if (treeView1.Nodes[9].Checked)
            {
                    // Registers the board and its firmware with the server and offers a label.
                    // This step runs only if no earlier step called ShowError.
                    CreateLabel(FormStart.moduleID, treeView1.Nodes[9]);
                    treeView1.Refresh();

                    Application.DoEvents();
            }
            // Runs on every path, even after a failure: it uploads the records, switches the
            // supply off and asks how to continue.
            EndTest();

            treeView1.Refresh();

            Application.DoEvents();

        }

        /// <summary>
        /// Uploads protocol, log and spectrum, each tagged with the error flag so the server sees
        /// whether the run failed. It then closes the analyser and switches both supply outputs
        /// off.
        /// </summary>
        private void EndTest()
        {
            // Send data do DB
            //******************************
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
            // Spectrum values are joined one per line. A run that never measured sends an empty
            // string.
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "spektrogram", spectrogram == null ? "" : string.Join("\n", spectrogram), error);

            spektrak.Close();


            // Vypnout moduly
            //****************************
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            RIGOLDP832A.writeLine(":OUTP CH2,OFF");


            // The operator's choice lands in FormStart.returnvalue, which Start reads right after
            // Test returns.
            FormWhatDoNext whatnext = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            whatnext.ShowDialog();
        }

        /// <summary>
        /// Registers the uploaded firmware for this board on the server, then optionally prints a
        /// TESTED label. The request carries serial, order item, address ID, fixture, employee and
        /// firmware IDs. FWID.Remove drops the trailing comma that UploadChip appends, so "7,12,"
        /// is sent as "7,12".
        /// </summary>
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            // posílani info na server
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID), "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            // Success requires the first reply line to be exactly "OK;" followed by this board's
            // serial. Any other text is shown to the operator and logged as a firmware-assignment
            // error.
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                // spravne uloženo
                Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");

                // The default button is No (Button2), so pressing Enter skips printing. The node
                // turns green only when a label is printed.
                DialogResult result = MessageBox.Show(("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Chcete vytisknout označovací štítek?\r\n"), "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2);
                if (result == DialogResult.Yes)
                {
                    string informace = "Otestovano na: " + FormStart.kazetaNAME;
                    string pn = "PN: " + FormStart.moduleID;
                    // Two fixed folder prefixes are removed from the firmware path list, leaving
                    // shorter names on the label.
                    string popis = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FWNAME.Replace("L:\\WORK-Elektro\\ISO\\FW\\","").Replace("VYROBA\\","");
                    string uzivatel = FormStart.uzivatelJmeno;
                    string datum = DateTime.Now.ToString();
                    string vyrobnicisloDPS = DPSmainserialnumber;
                    string nalepka = DPSmainserialnumber;
                    string status = "TESTED";
                    string pocet = "1";
                    string IDtiskarna = FormStart.printerNAME;

                    PrintLabelviamng LSTTISK = new PrintLabelviamng();
                    // Arguments are positional strings for one label (pocet "1") with status
                    // TESTED, sent to the printer named in FormStart.printerNAME.
                    LSTTISK.Print(
                        informace,
                        pn,
                        popis,
                        uzivatel,
                        datum,
                        vyrobnicisloDPS,
                        nalepka,
                        status,
                        pocet,
                        IDtiskarna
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
                // nepovede se přiřadit FW k DPS (vrací chybu)
                MessageBox.Show(("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0]), "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");

            }
        }


        /// <summary>
        /// Only the first call per Test acts. It shows one dialog with three options: print an
        /// error label, skip printing, or open the defect list. It then writes the error to the
        /// protocol, unchecks every step node and sets error. Later calls in the same run do
        /// nothing, so only the first failure reaches the dialog and the label.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (error == false)
            {
                FormWhatDoNext whatnext = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                whatnext.ShowDialog();

                switch (FormStart.returnvalue)
                {
                    case 1:
                        {
                            // Padding to 130 characters makes both Substring calls valid for short
                            // messages. "Calibration Error" (17 characters) gets 113 spaces and is
                            // split into characters 0–59 and 60–129. Text beyond 130 characters
                            // does not reach the label.
                            chyba = chyba.PadRight(130, ' ');
                            string informacePRINT = "ERROR: ";
                            string informacePRINT2 = chyba.Substring(0, 60);
                            string informacePRINT3 = chyba.Substring(60, 70);
                            string UZIVATELPRINT = FormStart.uzivatelJmeno;
                            string DATUMPRINT = DateTime.Now.ToString();
                            string VYROBNIPRINT = DPSmainserialnumber;  // posledni nactene vyrobni cislo
                            string VYROBNIPRINT2 = DPSmainserialnumber;
                            string STATUS = "ERROR";
                            string POCET = "1";
                            string IDTISK = FormStart.printerNAME;

                            PrintLabelviamng LSTTISK = new PrintLabelviamng();
                            LSTTISK.Print(informacePRINT, informacePRINT2, informacePRINT3, UZIVATELPRINT, DATUMPRINT, VYROBNIPRINT, VYROBNIPRINT2, STATUS, POCET, IDTISK);
                        }
                        break;
                    case 3:
                        break;

                    case 4:
                        AT.FormShowDefects faultfile = new AT.FormShowDefects();
                        faultfile.ShowDialog();
                        break;
                }


                Writeprotocol("TEST", " ERROR: " + chyba, "");

                // Unchecking every node is what stops Test, because each later step first tests
                // its node's Checked flag.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;

                };

                // Set after the dialog and the protocol line, so the check at the top keeps every
                // later call in this run silent.
                this.error = true;
            }
        }


        /// <summary>
        /// Loads the firmware list for a product into FormStart.FW, which UploadChip then searches.
        /// Each non-empty reply line becomes one row with four columns: designator, type, path and
        /// ID.
        /// </summary>
        private void FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The first reply line is blanked, so the loop below skips it and only the following
            // lines become rows.
            datafromserver[0] = "";

            int j = 0;

            // The array gets one row for each non-empty reply line after the first.
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];
            foreach (string radka in datafromserver)
            {

                if (radka != "")
                {
                    // Fields used, by index: 0 ID, 2 path, 3 type, 4 designator, 5 board ID, 6
                    // board name. For example, "7;x;fw/a.hex;T1;U1a;55;B" gives the row {U1a, T1,
                    // fw\a.hex, 7}, with slashes turned into backslashes.
                    rozdelenaradka = radka.Split(';');


                    FormStart.FW[j, 0] = rozdelenaradka[4];                                // Ns_firmwaru
                    FormStart.FW[j, 1] = rozdelenaradka[3];                                // Type firmwaru
                    FormStart.FW[j, 2] = rozdelenaradka[2].Replace("/", "\\"); ;       // cesta k firmwaru
                    FormStart.FW[j, 3] = rozdelenaradka[0];                                // id firmwaru
                    // Board name and ID are overwritten by every row, so the values from the last
                    // row remain.
                    DPSname = rozdelenaradka[6];
                    DPSID = rozdelenaradka[5];                                             // dps_ID     
                    j++;
                }
            }
        }

        /// <summary>
        /// Finds a firmware row whose type contains a known processor type and whose designator
        /// contains oznaceninaDPS. It checks with the server that the scanned board may be
        /// programmed, then calls the method named in FormStart.PROCESORTYPE[i, 1] by reflection.
        /// The first successful upload is recorded in the protocol, FWID and FWNAME, and the method
        /// returns.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, TreeNode node)
        {
            for (int j = 0; j < FormStart.FW.GetLength(0); j++)  // posílá jenom fw k procesorům
            {
                for (int i = 0; i < FormStart.PROCESORTYPE.GetLength(0); i++)
                {
                    // Test jeslti je to procesor 
                    
                    if (FormStart.FW[j, 1].Contains(FormStart.PROCESORTYPE[i, 0]))   // pokud je typ fw = procesor:    silabs cc8051f231f233
                    {
                        // The designator match is a substring test, so a shorter designator such
                        // as "U1" would match the U1a, U1b and U1c rows.
                        if (FormStart.FW[j, 0].ToString().Contains(oznaceninaDPS))
                        {

                            // Název metody pro programování procesoru je v FormStart.PROCESORTYPE[i, 1]

                            string UploadStyle = FormStart.PROCESORTYPE[i, 1];

                            // An empty method name stops this upload after a message box but
                            // without ShowError, so the node stays checked and grey.
                            if (UploadStyle == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                return;
                            }

                            // zjistit jestli programovani neblokuje logika
                            // pouze pokud bylo ctecku nacteno Sn desky
                            if (FormStart.qrcode != "" & FormStart.qrcode != null)
                            {
                                // The programming-lock check runs only when a serial was scanned.
                                // Replies containing error;1, error;4 or error;5 abort. error;2
                                // and error;3 offer to release the board, and any other error;
                                // reply goes to ShowError.
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                if (datafromserver[0].Contains("error;1"))
                                {
                                    // chyba neznamý deska
                                    // lze uvolnit jen v databázi
                                    ShowError((datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!"));
                                    return; 
                                }
                                else if (datafromserver[0].Contains("error;2"))
                                {
                                    // Answering Yes sends a release request, and programming
                                    // continues only if the release reply contains OK. Answering
                                    // No returns without programming.
                                    DialogResult result = MessageBox.Show((datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?"), "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (result == DialogResult.Yes)
                                    {
                                        string[] datafromserver2 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                        if (!(datafromserver2[0].Contains("OK") & datafromserver2[0] != null))
                                        {
                                            ShowError( "Desku nebylo možné uvolnit k programování!\r\n" + datafromserver2[0]);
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
                                    // zarizeni neni uvolnene k programovani
                                    DialogResult result = MessageBox.Show((datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?"), "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (result == DialogResult.Yes)
                                    {
                                        string[] datafromserver2 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;", ""), "ERROR");
                                        if (!(datafromserver2[0].Contains("OK")))
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver2[0]);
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
                                    ShowError((datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!"));
                                    return;
                                }
                                else if (datafromserver[0].Contains("error;5"))
                                {
                                    ShowError((datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!"));
                                    return;
                                }
                                else if (datafromserver[0].Contains("error;"))
                                {
                                    // Obecna chyba
                                    ShowError(datafromserver[0].Replace("error;", ""));
                                    // This break leaves only the processor-type loop. The outer
                                    // loop then moves on to the next firmware row.
                                    break;
                                    
                                }

                                Type thisType = this.GetType();
                                // GetMethod(string) finds public methods only, so the upload
                                // methods must be public. Each takes the designator string and
                                // returns an int, where 1 means success.
                                MethodInfo theMethod = thisType.GetMethod(UploadStyle);

                                if ((int)theMethod.Invoke(this, new object[] { oznaceninaDPS }) == 1)  //  příkaz pro nahraní firmware
                                {

                                    // OK Nahrání FW proběhlo.
                                    Writeprotocol("FW", FormStart.FW[j, 2].ToString(), "OK");
                                    // IDs and paths are appended with a trailing comma. For
                                    // example, after U1a and U1b, FWID reads "7,12,".
                                    FWID = FWID + FormStart.FW[j, 3] + ",";
                                    FWNAME = FWNAME + FormStart.FW[j, 2] + ",";
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                    return;
                                }
                                else
                                {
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

        // Programovani desky procesor silabs
        public int UploadSILAB(string oznaceniprocesoru)
        {
            // Allows up to three attempts. j becomes 1, 2, 3, and a retry is taken while j <
            // opakovanicount + 1 = 3, with 3 s between attempts. The third failure breaks out to
            // the error report.
            int opakovanicount = 2;
            int j = 0;
            SILAB silablantec;
            do
            {
                j++;
                // A new SILAB object per attempt looks up the firmware location for the designator
                // again.
                silablantec = new SILAB();
                silablantec.FoundFW(oznaceniprocesoru);   // čtení umístění firmware 
                Writelog("lastFW "+ silablantec.lastfirmware);


                // The image is copied into the local temp folder, overwriting any earlier copy.
                // The programmer then runs on that copy with the adapter named by the SilabUSB
                // setting, after a 2 s pause.
                File.Copy(silablantec.lastfirmware, "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(silablantec.lastfirmware), true);
                System.Threading.Thread.Sleep(2000);
                Writelog("Copy - C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(silablantec.lastfirmware));
                silablantec.UploadCMD(findsetting.FindValueOf("SilabUSB"), "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(silablantec.lastfirmware));

                // Exit code 0 is the only value counted as success.
                if (silablantec.exitcode == 0)
                {
                     Writelog("Upload processor " + oznaceniprocesoru + " - Exitcode: " + silablantec.exitcode.ToString() + " - OK");
                     Writeprotocol("FW", "Upload processor: " + oznaceniprocesoru, "OK");
                    return 1;
                }
                else
                {
                   if (j < opakovanicount + 1)
                    {
                        System.Threading.Thread.Sleep(3000);
                    }
                    else
                    {
                        break;
                    }
                
                }
                
            } while (true);

            // Reached only after the last attempt failed. The chain below turns the tool's exit
            // code into the ShowError text.
            Writelog("Nahrání procesoru: " + oznaceniprocesoru +" - Exitcode: " + silablantec.exitcode.ToString() +" - ERROR!" );
            Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "ERROR");

           if (silablantec.exitcode == 0  ) {ShowError("Chyba programování SILAB: No Errors");}
          else if(silablantec.exitcode == 1) { ShowError("Chyba programování SILAB: File name or path Error"); }
          else if (silablantec.exitcode == 2) { ShowError("Chyba programování SILAB: Com Port Error"); }
          else if (silablantec.exitcode == 3) { ShowError("Chyba programování SILAB: Download Sequence Error"); }
          else if (silablantec.exitcode == 4) { ShowError("Chyba programování SILAB: Reset Sequence Error"); }
          else if (silablantec.exitcode == 5) { ShowError("Chyba programování SILAB: Device Erase Error"); }
          else if (silablantec.exitcode == 6) { ShowError("Chyba programování SILAB: Set Run Mode Error"); }
          else if (silablantec.exitcode == 7) { ShowError("Chyba programování SILAB: Error Closing COM Port"); }
          else if (silablantec.exitcode == 8) { ShowError("Chyba programování SILAB: Invalid command line options"); }
          else if (silablantec.exitcode == 9) { ShowError("Chyba programování SILAB: Invalid Device Number Error (Multi Device only)"); }
          else if (silablantec.exitcode == 10) { ShowError("Chyba programování SILAB: Invalid Instruction Register bit Error (Multi Device only)"); }
          else if (silablantec.exitcode == 11) { ShowError("Chyba programování SILAB: USB Debug Adapter DLL not found"); }
          else if (silablantec.exitcode == 12) { ShowError("Chyba programování SILAB: USB Debug Adapter Error"); }
          else if (silablantec.exitcode == 13) { ShowError("Chyba programování SILAB: ConnectUSB Command Failed"); }
          else if (silablantec.exitcode == 14) { ShowError("Chyba programování SILAB: Connect comand failed"); }
          else if (silablantec.exitcode == 15) { ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnect"); }
          else if (silablantec.exitcode == 16) { ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnectUSB"); }
          else if (silablantec.exitcode == 17) { ShowError("Chyba programování SILAB: Error getting number of USB Debug adapter devices"); }
          else if (silablantec.exitcode == 18) { ShowError("Chyba programování SILAB: USB debug adapter out of range"); }
          else if (silablantec.exitcode == 19) { ShowError("Chyba programování SILAB: Error getting USB debug adapter device serial number"); }
          else if (silablantec.exitcode == 20) { ShowError("Chyba programování SILAB: Verification error"); }

               
            // 0 tells UploadChip the upload failed, after ShowError has already run.
            return 0;
        }

        /// <summary>
        /// Makes a single upload attempt: copies the image into the temp folder and runs the
        /// programmer on the copy with fixed connection, start address and option arguments. Exit
        /// code 0 returns 1. Anything else returns 0 without ShowError, leaving UploadChip to
        /// report the failure.
        /// </summary>
        public int UploadSTlink(string oznaceniprocesoru)
        {
            STLINK STlinkEXE = new STLINK();
            STlinkEXE.FoundFW(oznaceniprocesoru);   // čtení umístění firmware 

            File.Copy(STlinkEXE.lastfirmware, "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(STlinkEXE.lastfirmware), true);
            STlinkEXE.UploadCMD("C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(STlinkEXE.lastfirmware), "-c SWD UR -P", "0x08000000 -OB IWDG_SW=0 RDP=0");

            if (STlinkEXE.exitcode == 0)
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
        /// Start runs inside the Load event, so the whole cycle, including its modal dialogs, runs
        /// on the UI thread before the form is first shown.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            Start();

        }

        /// <summary>
        /// Releases the Modbus master and the board's serial port when the form closes.
        /// </summary>
        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            MODBUSMASTER.Close();
            STLinkport.Close();
        }

        /// <summary>
        /// Replaces the protocol box content with a header line and an operator line.
        /// </summary>
        private void CreateProtokol()
        {
            TbProtokol.Text = "----------------------FUNCTION TEST----------\r\n";
            Writeprotocol("USER", FormStart.uzivatelJmeno, "");
        }

        // -------------------------------------- RIGOL TEST ---------------------------------
        #region RIGOL-TEST 
     
        /// <summary>
        /// Connects the power source and sets up both channels switched off.
        /// </summary>

        private void StartTestRigol()
        {
            // Connects to the supply on TCP port 5555 at the address from settings and checks the
            // *IDN? reply before configuring it. If the reply does not match, the code logs it and
            // shows a message box, and the test continues.
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            System.Threading.Thread.Sleep(100);

            // identify Power source
            RIGOLDP832A.writeLine("*IDN?");

            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                // channel 1
                RIGOLDP832A.writeLine(":INST CH1");
                // Each command gets 100 ms before the next. Channel 1 is set to 0 V, 0 A and off.
                // Channel 2 is set to 5 V with a 0.5 A limit but stays off, so the board gets
                // power only when Test switches CH2 on.
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 0.0");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 0.0");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");

                // channel 2
                RIGOLDP832A.writeLine(":INST CH2");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 0.5");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 5.0");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH2,OFF");
            }
            else
            {
                Writelog("Power source RigolDP832 not connected!");
                MessageBox.Show("Power source RigolDP832 not connected!");

            }

        }

        #endregion RIGOL-TEST 


      

        /// <summary>
        /// Opens a picture box's image file with its default program. Senders that are not picture
        /// boxes are ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox pb = sender as PictureBox;

            if (pb != null)
            {
                System.Diagnostics.Process.Start(pb.ImageLocation);
            }
        }

       

        /// <summary>
        /// Writes one line per entry: CR and LF inside the message become spaces. DoEvents lets the
        /// box repaint while long blocking steps run on the UI thread.
        /// </summary>
        private void Writelog(string message)
        {
            // odstraneni entru z textu
            message = message.Replace("\r", " ").Replace("\n"," ");

            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            
            Application.DoEvents();
            TbLog.Refresh();


        }
        /// <summary>
        /// Pads "fce: message" with spaces to 60 characters, so the status column lines up in the
        /// fixed-width font. For example, "AUT: PCB board number" (21 characters) gets 39 spaces
        /// before "|OK|". Longer text makes deficit negative, the loop does not run, and the status
        /// column shifts right.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string celamesage = fce + ": " + message;

            
            int deficit = 60 - celamesage.Length;

            string celaRadka = celamesage;

        
            for (int i = 0; i < deficit; i++)
            {
                celaRadka += " ";
            }

            TbProtokol.AppendText(DateTime.Now.ToString() + " " + celaRadka + "|" + Status + "|\r\n");

            Application.DoEvents();
        }

        /// <summary>
        /// Clicking the log widens its pane to 700 pixels.
        /// </summary>
        private void TbLog_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 700;
            Refresh();
        }

        /// <summary>
        /// Clicking the protocol narrows the log pane to 100 pixels, giving the protocol the
        /// remaining width.
        /// </summary>
        private void TbProtokol_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 100;
            Refresh();
        }


        /// <summary>
        /// Opens the board port named by the STLinkport setting: 115200 baud, 8 data bits, no
        /// parity, one stop bit, 250 ms timeouts. An already open port is closed and reopened with
        /// the same settings.
        /// </summary>
        private void OpenCommunicationwithmodule()
        {
            // control serialport for many modules
            if (!STLinkport.IsOpen)
            {
                STLinkport.PortName = findsetting.FindValueOf("STLinkport");
                STLinkport.BaudRate = 115200;
                STLinkport.DataBits = 8;
                STLinkport.Parity = System.IO.Ports.Parity.None;
                STLinkport.StopBits = System.IO.Ports.StopBits.One;
                STLinkport.ReadTimeout = 250;
                STLinkport.WriteTimeout = 250;
                STLinkport.Open();
            }
            else
            {
                STLinkport.Close();
                // control serialport for many modules
                STLinkport.PortName = findsetting.FindValueOf("STLinkport");
                STLinkport.BaudRate = 115200;
                STLinkport.DataBits = 8;
                STLinkport.Parity = System.IO.Ports.Parity.None;
                STLinkport.StopBits = System.IO.Ports.StopBits.One;
                STLinkport.ReadTimeout = 250;
                STLinkport.WriteTimeout = 250;
                STLinkport.Open();
            }




        }

        #region TestFunction
        /// <summary>
        /// Searches for the calibration value from 0 to 63 that puts the board's carrier closest to
        /// 867,950,000 Hz, judged by the analyser's peak. Starting from 20, each step sets the
        /// value, measures, and moves the value by |error|/1500, at least 1. It moves up when the
        /// carrier is above the target and down when below. The search stops when the error no
        /// longer improves, after 32 steps, or at the range ends, and it passes under 2000 Hz.
        /// </summary>
        private bool TestRFCalibrate(TreeNode node)
        {
            float Fmean = 0;
            float A = 0;
            // Starts at 10,000,000 Hz, so the first reading always becomes the best. Failure paths
            // overwrite it with large values to force the final check to fail.
            float difmin = 10000000;
            string resp;

            // The reply must match this exact text. Any other reply is logged, and the search is
            // skipped, leaving difmin too large to pass.
            resp = function_UCA(UCA_FC.SetRFNosna, "1");
            if (resp != "N1\r\nN 1\r\n")
            {
                Writelog("Invalid response on Carrier ON, resp: " + resp);
            }
            else
            {
                int i = 0;
                int cal = 20;
                float difer = 1000000;
                float Fdif = 1000000;
                float Ftest = 867950000;

                // Reset so a failed search leaves -1 rather than an earlier board's value.
                calibrationfinal = -1;
                for (i = 0; i < 32; i++)
                {
                    Writelog("");
                    function_UCA(UCA_FC.SetRFCal, cal.ToString());
                    // Gives the carrier 400 ms to settle at the new setting before measuring.
                    Thread.Sleep(400);

                    {
                        // Takes up to three peak readings while the level stays below -90 dBm.
                        // Three readings all below that level count as no carrier.
                        int j = 3;
                        do
                        {
                            if (j > 0)
                            {
                                spektrak.saGetMax(ref Fmean, ref A);
                                j--;
                            }
                            else break;
                        } while (A < -90);
                    }
                    if (A < -90)
                    {
                        Writelog("No carrier found");
                        difmin = 1000000;
                        break;
                    }

                    // The error is signed: positive means the carrier is above the target.
                    difer = Fmean - Ftest;
                    Fdif = difer;
                    if (Fdif < 0) Fdif = -Fdif;

                    Writelog(string.Format("cal: {0}, frequence: {1:N3} MHz  amplitude: {2:N0} dBm, dif: {3:N0}", cal, Fmean / (1000000), A, difer));

                    // A strictly better error keeps the search going, and the first step without
                    // improvement stops it, keeping the previous step's values. For example,
                    // errors of +15,000, then -1,000, then +1,400 end with the -1,000 step stored.
                    if (Fdif < difmin)
                    {
                        difmin = Fdif;
                        calibrationfinal = cal;
                        frekvencefinal = Fmean;
                        amplitudefinal = A;
                    }
                    else
                    {
                        Writelog("Calibration finished");
                        break;
                    }

                    // The step size comes from the error. 15,000 Hz / 1500 = 10 gives a step of
                    // 10. 2,500 Hz / 1500 = 1.67 is not above 2, so the step is 1. 4,000 Hz / 1500
                    // = 2.67 is cut to 2 by the int cast.
                    Fdif = Fdif / 1500;
                    if (difer > 0)
                    {
                        if (Fdif > 2)
                        {
                            cal = cal + (int)Fdif;
                        }
                        else
                        {
                            cal = cal + 1;
                        }
                        // Leaving the 0–63 range aborts with an error large enough to fail the
                        // final check.
                        if (cal > 63)
                        {
                            difmin = 100000000;
                            Writelog("Calibration not possible, cal > 63");
                            break;
                        }
                    }
                    else
                    {
                        if (Fdif > 2)
                        {
                            cal = cal - (int)Fdif;
                        }
                        else
                        {
                            cal = cal - 1;
                        }

                        if (cal < 0)
                        {
                            difmin = 10000000;
                            Writelog("Calibration not possible, cal < 0");
                            break;
                        }
                    }
                }

                // i + 1 counts steps including the one that ended the loop. After 32 full steps
                // without a break it shows 33.
                Writelog("Aproximation steps: -----------" + (i + 1) + "-----------");
                Writelog("Frequency  : " + string.Format("{0:N6}", frekvencefinal / (1000000)) + " MHz");
                Writelog("Calibration: " + calibrationfinal.ToString());
                Writelog("Level      : " + string.Format("{0:N1}", amplitudefinal) + "dBm");
            }

            // The carrier is switched off whatever the search outcome, before the result is
            // judged.
            resp = function_UCA(UCA_FC.SetRFNosna, "0");
            string respref = "N0\r\nN 0\r\n";
            if (resp != respref)
            {
                Writelog("ERROR command N0");
            }

            // The pass limit is a best absolute error under 2000 Hz.
            if (difmin < 2000)
            {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / (1000000), amplitudefinal), "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / (1000000), amplitudefinal), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Calibration Error");

                // This dialog appears on every calibration failure, even when ShowError stays
                // silent because an earlier step already failed.
                FormWhatDoNext whatnext = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                whatnext.ShowDialog();

                return false;
            }
        }

        /// <summary>
        /// Maps each UCA_FC value to one helper, passing data as the command argument where the
        /// helper takes one. Callers compare the raw replies against exact strings, so any change
        /// to the helpers' waits or trimming affects every test.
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
                    // LowEnergy has no helper: it writes P1 and returns the written text, not the
                    // board's reply.
                    return Write_UCA("P1");

                case UCA_FC.SetRFModulation:
                    return SetModulation(data);

                default:
                    return "Error command.";
            }
        }

        /// <summary>
        /// Pattern shared by the register, calibration, value and serial reads: drain stale input,
        /// send the command, read, then drop the first two characters. A reply "R 12" becomes "12".
        /// Replies shorter than two characters come back unchanged.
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
        /// Sends D, waits 50 ms and returns the whole reply. TestDALI looks for "D OK" in it.
        /// </summary>
        private string ReadDALI()
        {
            Read_UCA_buffer();
            Write_UCA("D");
            System.Threading.Thread.Sleep(50);
            pom1 = Read_UCA();
                return pom1;
        }


        /// <summary>
        /// Sends C followed by the value, such as "C33". After 100 ms the whole reply is returned,
        /// so TestWriteRFcalibration can search it for the echo.
        /// </summary>
        private string WriteRFCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("C" + data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }
        private string ReadADCal()
        {
            Read_UCA_buffer();
            Write_UCA("M");
            System.Threading.Thread.Sleep(50);
            pom1 = Read_UCA();
            return pom1;
        }
        private string WriteADCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("M" + data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        /// <summary>
        /// Waits 1500 ms, the longest read wait among these helpers, before reading and dropping
        /// the first two characters.
        /// </summary>
        private string ReadValue()
        {
            Read_UCA_buffer();
            Write_UCA("A");
            System.Threading.Thread.Sleep(1500);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            return pom1.Substring(2);
        }

        /// <summary>
        /// Accepts only "1" and "0". Anything else returns an error text without touching the port.
        /// Waits 500 ms before reading.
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
            
            else { return "error input value"; }
            System.Threading.Thread.Sleep(500);
            return Read_UCA();
        }

        /// <summary>
        /// Switches the carrier with N1 or N0, with the same 0/1 rule as SetRFRx and a 100 ms wait.
        /// </summary>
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
            else { return "error input value"; }
            System.Threading.Thread.Sleep(100);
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
            else { return "error input value"; }
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        /// <summary>
        /// Sends O followed by the value. TestRFCalibrate does not check this reply and measures
        /// the effect on the analyser instead.
        /// </summary>
        private string SetRFCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("O" + data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        /// <summary>
        /// These commands carry a space (E 1, E 0), unlike the N, F and X commands.
        /// </summary>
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
            else { return "error input value"; }
            System.Threading.Thread.Sleep(200);
            return Read_UCA();
        }

        private string ReadSN()
        {
            Read_UCA_buffer();
            Write_UCA("S");
            System.Threading.Thread.Sleep(200);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            return pom1.Substring(2);
        }
        /// <summary>
        /// Waits 1 s, the longest write wait, before reading. SETRFAddress expects the reply to
        /// contain S plus the decimal value.
        /// </summary>
        private string WriteSN(string data)
        {
            Read_UCA_buffer();
            Write_UCA("S" + data);
            System.Threading.Thread.Sleep(1000);
            return Read_UCA();
        }

        /// <summary>
        /// Returns a fixed text without reading. Any restart output from the board stays buffered
        /// until the next command's drain.
        /// </summary>
        private string Reset()
        {
            Read_UCA_buffer();
            Write_UCA("B 1");
            return "Reset sended.";
        }

        /// <summary>
        /// Returns a fixed "1" without reading a reply. ClearLCD does the same with "0".
        /// </summary>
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
        /// Drains unsolicited input before a command so it is not mistaken for the reply. Anything
        /// found is logged as bad text and returned; otherwise the method returns an empty string.
        /// </summary>
        private string Read_UCA_buffer()
        {
            string radka = Read_UCA();

            if (radka != "")
            {
                Writelog("Error bad text: \"" + radka + "\"");
            }
            else
            {
                radka = "";
            }
            return radka;
        }

        /// <summary>
        /// Appends CRLF, sends the command and logs it. With the port closed it returns an empty
        /// string without sending; otherwise it returns the command text itself.
        /// </summary>
        private string Write_UCA(string data)
        {
            if (!STLinkport.IsOpen)
            {
                return "";
            }

            STLinkport.Write(data + "\r\n");
            Writelog("Write: \"" + data + "\"");



            // Repaints the form so the log line appears before the caller's following sleep.
            Refresh();
            return data;


        }
        /// <summary>
        /// ReadExisting returns only what has already arrived and does not wait for ReadTimeout.
        /// Each caller's sleep therefore sets how long the board has to answer.
        /// </summary>
        private string Read_UCA()
        {
            if (!STLinkport.IsOpen)
            {
                return "";
            }
            string Modulout = STLinkport.ReadExisting();
            Writelog("Read: \"" + Modulout + "\"");
            // Cuts the reply at the first space followed by CR LF, so "abc \r\nxyz" becomes "abc".
            // Replies without that sequence, such as "N1\r\nN 1\r\n", are returned whole, which is
            // what the exact comparisons expect.
            int cut = Modulout.IndexOf(" \r\n");
            if (cut > -1)
                Modulout = Modulout.Substring(0, cut) ;
            return Modulout;
        }


        #region Connect and run UCA master

        /// <summary>
        /// Otevře COM port pro komunikaci s modulem.
        /// </summary>
        /// <param name="com">Název COM portu.</param>
        /// <returns> Vrací "1" pokud je COM port otevřen. Jinak "0".</returns>
        private string spustMaster(string com)
        {
            // Port settings are applied only while the port is closed; WriteBufferSize in
            // particular cannot be changed on an open port. The Close call before Open has no
            // effect on a port that is not open.
            if (!STLinkport.IsOpen)
            {
                try  //when in disconnect situation, using try catch
                {
                    STLinkport.PortName = com;
                    STLinkport.BaudRate = 115200;
                    STLinkport.DataBits = 8;
                    STLinkport.Parity = System.IO.Ports.Parity.None;
                    STLinkport.StopBits = System.IO.Ports.StopBits.One;
                    STLinkport.WriteBufferSize = 30000;
                    STLinkport.Close();
                    STLinkport.Open();

                    // Both buffers are discarded and remaining input is read away, so the first
                    // command starts with an empty input.
                    STLinkport.DiscardOutBuffer();
                    STLinkport.DiscardInBuffer();

                    Writelog("Spusten com pro mastra");

                    //Nastaveni dobu na prijem data.
                    STLinkport.ReadTimeout = 10000;
                    STLinkport.ReadExisting();
                    return "1";
                }
                catch //if catch disconnect situation, return 0. 
                {
                    Writelog("Nepodarilo se spustit com pro mastra");
                    return "0";
                }
            }
            else
            {
                // An open port is closed and reopened under its current name; the com argument is
                // not used in this branch.
                Writelog("Mastr byl spusten zavrel jsem ho a znovu otevrel");

                STLinkport.Close();
                STLinkport.Open();
                return "1";
            }
        }

        /// <summary>
        /// Uvolni COM port.
        /// </summary>
        /// <returns>Vraci "1" - pokud se uspesne uvolni. Jinak "0".</returns>
        private string MasterClose()
        {
            // Returns "1" after closing, or "0" if Close throws.
            try
            {
                STLinkport.Close();
                Writelog("Master Zavren.");
                return "1";
            }
            catch  // when disconnect not able to close port
            {

                Writelog("Nepodarilo se Zavrit com pro mastra");
                return "0";
            }

        }
        #endregion
        #endregion
        /// <summary>
        /// Writes calibrationfinal as C followed by its value and passes when the reply contains
        /// that same text. A value of 33 sends "C33" and expects "C33" in the reply. Failure goes
        /// through ShowError and a dialog.
        /// </summary>
        private bool TestWriteRFcalibration(TreeNode node)
        {
            string calL = calibrationfinal.ToString();
            string resp = function_UCA(UCA_FC.WriteRFCal, calL);
            string reqresp = "C" + calL;
            Writelog("Požadovaná odpověď: " + reqresp + ", vyčtená odpoveď: " + resp);
          
            if (resp.Contains(reqresp)==false)
            {
                Writeprotocol("SET", "Save RF Calibration", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RF calibration write failed");
                FormWhatDoNext whatnext = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                whatnext.ShowDialog();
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
        /// With modulation on, it measures the highest side levels at one, two and five channel
        /// bandwidths relative to the centre peak, then emissions above 1 GHz. With receive on, it
        /// measures emissions below and above 1 GHz. Any failed limit writes ERROR, calls
        /// ShowError, shows a dialog and returns false at once.
        /// </summary>
        private bool TestRFChannelUsage(TreeNode node)
        {
            float fmax = 0;
            float levelmax = 0;
            float fLo = 0;
            float levelLo = 0;
            float fC = 0;
            float levelC = 0;
            float fHi = 0;
            float levelHi = 0;

         
                string returnvalue = function_UCA(UCA_FC.SetRFModulation, "1");
                // The transmit measurements run only when the modulation reply matches exactly.
                // Otherwise the step fails.
                if (returnvalue != "X1\r\nX 1\r\n")
                {
                    Writelog("Invalid response on Modulation ON, resp: " + returnvalue);
                    return false;
                }
                else
                {
                    // 1 ch band
                //****************
                spektrak.SAConfig1chBW();
                    // Each saGetMax call fills the Lo, centre and Hi frequency/level pairs. Only
                    // the differences to the centre level are judged.
                    spektrak.saGetMax1ChBW(ref fLo, ref levelLo, ref fC, ref levelC, ref fHi, ref levelHi);
                    Writelog(string.Format("chb 1: "));
                    Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", fLo / 1000000) + " MHz");
                    Writelog("Level Lo              : " + string.Format("{0:N1}", levelLo) + "dBm");
                    Writelog("Level Lo Rel          : " + string.Format("{0:N1}", (levelLo - levelC)) + "dBm");
                    Writelog("Frequency Max Center  : " + string.Format("{0:N6}", fC / 1000000) + " MHz");
                    Writelog("Level Center          : " + string.Format("{0:N1}", levelC) + "dBm");
                    Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", fHi / 1000000) + " MHz");
                    Writelog("Level Hi              : " + string.Format("{0:N1}", levelHi) + "dBm");
                    Writelog("Level Hi Rel          : " + string.Format("{0:N1}", (levelHi - levelC)) + "dBm");

                    // Both sides must be more than 30 dB under the centre. With the centre at -10
                    // dBm, Lo at -45 and Hi at -38, the differences are -35 and -28, so Hi fails.
                    if (levelHi - levelC < -30 && levelLo - levelC < -30)
                    {
                        Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", (levelLo - levelC), (levelHi - levelC)), "OK");
                    }
                    else
                    {
                        Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", (levelLo - levelC), (levelHi - levelC)), "ERROR");
                        node.BackColor = Color.Red;
                        node.Checked = false;
                        ShowError("Channel Usage Error");

                        FormWhatDoNext whatnext = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                        whatnext.ShowDialog();
                        return false;
                    }

                    // 2 ch band
                    //*********************
                    spektrak.SAConfig2chBW();
                    spektrak.saGetMax2ChBW(ref fLo, ref levelLo, ref fC, ref levelC, ref fHi, ref levelHi);
                    Writelog(string.Format("chb 2: "));
                    Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", fLo / 1000000) + " MHz");
                    Writelog("Level Lo              : " + string.Format("{0:N1}", levelLo) + "dBm");
                    Writelog("Level Lo Rel          : " + string.Format("{0:N1}", (levelLo - levelC)) + "dBm");
                    Writelog("Frequency Max Center  : " + string.Format("{0:N6}", fC / 1000000) + " MHz");
                    Writelog("Level Center          : " + string.Format("{0:N1}", levelC) + "dBm");
                    Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", fHi / 1000000) + " MHz");
                    Writelog("Level Hi              : " + string.Format("{0:N1}", levelHi) + "dBm");
                    Writelog("Level Hi Rel          : " + string.Format("{0:N1}", (levelHi - levelC)) + "dBm");

                    // Twice the bandwidth has a tighter 36 dB limit: a side 35 dB down passes at
                    // one bandwidth but fails here.
                    if (levelHi - levelC < -36 && levelLo - levelC < -36)
                    {
                        Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (levelLo - levelC), (levelHi - levelC)), "OK");
                    }
                    else
                    {
                        Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (levelLo - levelC), (levelHi - levelC)), "ERROR");
                        node.BackColor = Color.Red;
                        node.Checked = false;
                        ShowError("Channel Usage Error");
                        FormWhatDoNext whatnext = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                        whatnext.ShowDialog();
                        return false;
                    }

                    // 5 ch band
                    //*********************
                    spektrak.SAConfig5chBW();
                    // This measurement also fills the shared spectrogram array, which EndTest
                    // uploads.
                    spektrak.saGetMax5ChBW(ref fLo, ref levelLo, ref fC, ref levelC, ref fHi, ref levelHi, ref spectrogram);
                    Writelog(string.Format("chb 5: "));
                    Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", fLo / 1000000) + " MHz");
                    Writelog("Level Lo              : " + string.Format("{0:N1}", levelLo) + "dBm");
                    Writelog("Level Lo Rel          : " + string.Format("{0:N1}", (levelLo - levelC)) + "dBm");
                    Writelog("Frequency Max Center  : " + string.Format("{0:N6}", fC / 1000000) + " MHz");
                    Writelog("Level Center          : " + string.Format("{0:N1}", levelC) + "dBm");
                    Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", fHi / 1000000) + " MHz");
                    Writelog("Level Hi              : " + string.Format("{0:N1}", levelHi) + "dBm");
                    Writelog("Level Hi Rel          : " + string.Format("{0:N1}", (levelHi - levelC)) + "dBm");

                    if (levelHi - levelC < -36 && levelLo - levelC < -36)
                    {
                        Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (levelLo - levelC), (levelHi - levelC)), "OK");
                    }
                    else
                    {
                        Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (levelLo - levelC), (levelHi - levelC)), "ERROR");
                        node.BackColor = Color.Red;
                        node.Checked = false;
                        ShowError("Channel Usage Error");
                        FormWhatDoNext whatnext = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                        whatnext.ShowDialog();
                        return false;
                    }

                // emission > 1 GHz
                //*************************
                spektrak.SAConfigEmissionHB();
                    spektrak.saGetMaxEmissionHB(ref fmax, ref levelmax);
                    Writelog(string.Format("emission > 1 GHz: "));
                    Writelog("Frequency Max         : " + string.Format("{0:N6}", fmax / 1000000) + " MHz");
                    Writelog("Level                 : " + string.Format("{0:N1}", levelmax) + "dBm");

                    // Absolute limit: the strongest emission above 1 GHz while transmitting must
                    // stay under -30 dBm.
                    if (levelmax < -30)
                    {
                        Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", (fmax) / 1000000, (levelmax)), "OK");
                    }
                    else
                    {
                        Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", (fmax) / 1000000, (levelmax)), "ERROR");
                        node.BackColor = Color.Red;
                        node.Checked = false;
                        ShowError("Tx Emission Error");
                        FormWhatDoNext whatnext = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při vysílání ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                        whatnext.ShowDialog() ;
                        return false;
                    }

                }

                // Modulation is switched off on every path that reaches here.
                returnvalue = function_UCA(UCA_FC.SetRFModulation, "0");
                string respref = "X0\r\nX 0\r\n";
                if (returnvalue != respref)
                {
                    Writelog("ERROR command X0");
                }

                // RX ON
                //**************************
                returnvalue = function_UCA(UCA_FC.SetRFRx, "1");
                // Receive must answer exactly "F1\r\nF 1\r\n". Otherwise the step fails.
                if (returnvalue != "F1\r\nF 1\r\n")
                {
                    Writelog("Invalid response on Rx ON, resp: " + returnvalue);
                    return false;
                }
                else
                {
                    // emise < 1 GHz
                    //***************************
                    spektrak.SAConfigEmissionLB();
                    spektrak.saGetMaxEmissionLB(ref fmax, ref levelmax);
                    Writelog(string.Format("emission < 1 GHz: "));
                    Writelog("Frequency Max         : " + string.Format("{0:N6}", fmax / 1000000) + " MHz");
                    Writelog("Level                 : " + string.Format("{0:N1}", levelmax) + "dBm");

                    // The receive limits are stricter than the transmit one: under -57 dBm below 1
                    // GHz and under -47 dBm above.
                    if (levelmax < -57)
                    {
                        Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", (fmax) / 1000000, (levelmax)), "OK");
                    }
                    else
                    {
                        Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", (fmax) / 1000000, (levelmax)), "ERROR");
                        node.BackColor = Color.Red;
                        node.Checked = false;
                        ShowError("Rx Emission Error");
                        FormWhatDoNext whatnext = new FormWhatDoNext("Nevyhovuje emisema pod 1 GHz při příjmu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                        whatnext.ShowDialog();
                        return false;
                    }

                    // emsise > 1 GHz
                    //************************
                    spektrak.SAConfigEmissionHB();
                    spektrak.saGetMaxEmissionHB(ref fmax, ref levelmax);
                    Writelog(string.Format("emission > 1 GHz: "));
                    Writelog("Frequency Max         : " + string.Format("{0:N6}", fmax / 1000000) + " MHz");
                    Writelog("Level                 : " + string.Format("{0:N1}", levelmax) + "dBm");

                    if (levelmax < -47)
                    {
                        Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", fmax / 1000000, levelmax), "OK");
                    }
                    else
                    {
                        Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", fmax / 1000000, levelmax), "ERROR");
                        node.BackColor = Color.Red;
                        node.Checked = false;
                        ShowError("Rx Emission Error");
                        FormWhatDoNext whatnext = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při příjmu ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                        whatnext.ShowDialog();
                        return false;
                    }
                }
                // Drains leftover output before switching receive off, so the F0 reply is compared
                // on its own.
                String respon = STLinkport.ReadExisting();                  // vyprázdnění bufferu
                returnvalue = function_UCA(UCA_FC.SetRFRx, "0");
                respref = "F0\r\nF 0\r\n";
                if (returnvalue != respref)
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
        /// Powers channel 2, waits 2 s and reads the bus status. It passes when the reply contains
        /// "D OK".
        /// </summary>
        private bool TestDALI(TreeNode node)
        {
            RIGOLDP832A.writeLine(":OUTP CH2,ON");
            System.Threading.Thread.Sleep(2000);
            string D = function_UCA(UCA_FC.ReadDALI, "");
            Writelog("Vyčtená odpoveď   : " + D);
            if (D.Contains("D OK"))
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
                FormWhatDoNext whatnext = new FormWhatDoNext("Nefunkční DALI sběrnice!", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                whatnext.ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Measures channel 2 power, sends P1 to the board, waits 5 s and measures again. Both
        /// readings must lie strictly between 0.001 W and 0.5 W.
        /// </summary>
        private bool LowPowerMode(TreeNode node)
        {
            // Normal mode
            RIGOLDP832A.writeLine(":MEAS:POWE? CH2");
            double Pin = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));

            // Enable low power switch in the app
            STLinkport.WriteLine("P1");
            // P1 was sent with WriteLine, which ends it with the port's NewLine (a line feed by
            // default) rather than the CRLF that Write_UCA adds. The 5 s wait lets the board
            // settle before the second reading.
            System.Threading.Thread.Sleep(5000);

            // Low mode
            RIGOLDP832A.writeLine(":MEAS:POWE? CH2");
            double Pout = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));

            // For example, 0.12 W passes, while 0.0005 W or 0.6 W fails. The same window applies
            // to both modes, and a normal-mode failure returns before the low-power check.
            if (Pin > 0.001  &   Pin < 0.5)
            {
                Writelog("Normal power mode: " + Pin + " W");
                Writeprotocol("NORPWR", "Normal power mode: " + Pin + " W", "OK");
            }
            else
            {
                Writelog("Normal power mode: " + Pin + " W" );
                Writeprotocol("NORPWR", "Normal power mode: " + Pin + " W", "ERROR");
                ShowError("Normal power mode: " + Pin + " W");
                return false;
            }
            //--------------------
            if (Pout > 0.001 & Pout < 0.5)
            {
                Writelog("Low power mode: " + Pout + " W");
                Writeprotocol("LOWPWR", "Low power mode: " + Pout + " W", "OK");
            }
            else
            {
                Writelog("LOW power mode: " + Pout + " W");
                Writeprotocol("LOWPWR", "Low power mode: " + Pout + " W", "ERROR");
                ShowError("Low power mode: " + Pout + " W");
                return false;
            }
           
            return true;
        }

        /// <summary>
        /// Asks the server for a radio address for this product and serial, and writes its decimal
        /// value to the board as its serial number. After checking the echo, it asks the server to
        /// pair the address with the board.
        /// </summary>
        private bool SETRFAddress(TreeNode node)
        {
            // GET RF ADDRESS
            //***************************************************
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_rf-addr&id_vyrobku=" + FormStart.moduleID +  "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The first reply line is split on ';'. Field 0 must contain OK, and field 1 holds the
            // address in hex.
            rozdelenaradka = datafromserver[0].Split(';');

            if (rozdelenaradka[0].Contains("OK") )
                {
                // assigment RF address
                //********************************

                RFaddress = rozdelenaradka[1].Replace("0x", "").Replace("0X", "");
                // Convert.ToInt32 with base 16 accepts an optional 0x prefix, so "0x00FF" gives
                // 255 and the board receives "S255". RFaddress keeps "00FF" for the protocol and
                // the pairing request.
                string RFaddressInt = System.Convert.ToString(System.Convert.ToInt32(rozdelenaradka[1], 16), 10);


                    Writelog("Get RFaddres : " + RFaddress);
                    Writelog("Converted RFaddres : " + RFaddressInt);
                    // Both buffers are emptied so the S reply is not mixed with older output.
                    STLinkport.DiscardInBuffer();
                    STLinkport.DiscardOutBuffer();
                    string resp = function_UCA(UCA_FC.WriteSN, RFaddressInt);
                    string reqresp = "S" + RFaddressInt;
                    Writelog("Požadovaná odpověď: " + reqresp);
                    Writelog("Vyčtená odpoveď   : " + resp);
                    if (resp.Contains(reqresp))
                    {
                        // Send RF address to server
                        datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_rf-addr&vyrobni_cislo_dps=" + DPSmainserialnumber + "&rf-addr=0x" + RFaddress, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                        rozdelenaradka = datafromserver[0].Split(';');

                        // A failed pairing returns false without ShowError. Test's own ShowError
                        // call then reports it.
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
                        FormWhatDoNext whatnext = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "",  "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                        whatnext.ShowDialog();
                        return false;
                    }

               
            }
            
            else
                {
                    Writelog("RFaddres not generated.\r\n" + rozdelenaradka[0]);
                    return false;
                }

        }

        /// <summary>
        /// Sends A, waits 200 ms and takes five characters starting at offset 27 of the reply as
        /// the temperature. A value strictly between 10 and 40 °C passes.
        /// </summary>
        private void TestTemperature(TreeNode node)
        {
            // read value
            STLinkport.Write("A" + "\r\n");
            System.Threading.Thread.Sleep(200);
            string buffer = STLinkport.ReadExisting();
            // As in LowPowerMode, '.' becomes ',' so the parse expects a comma decimal separator:
            // "23.50" becomes "23,50", which parses as 23.5.
            string tempsub = buffer.Substring(27, 5).Replace('.', ',');
            double temp = Convert.ToDouble(tempsub);
            if (temp > 10 & temp < 40)
            {
                Writelog("Test temperature: " + temp + "°C" + " OK");
                Writeprotocol("TEMP", "Test temperature: " + temp + "°C", "OK");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test temperature: " + temp + "°C" + " ERROR");
                Writeprotocol("TEMP", "Test temperature: " + temp + "°C", "ERROR");
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError("Test Temperature " + temp + "°C - ERROR");
            }

        }

        /// <summary>
        /// Sweeps the analyser with the centre, span and bandwidth fields, then uploads the values
        /// with those settings and the mode for the server to judge. A reply containing OK passes,
        /// and the reply text becomes the protocol status either way.
        /// </summary>
        private void CreateSpectrogram(TreeNode node)
        {
            Writelog("Vytváření spektrogramu...");
            // Unchecked before measuring, so this step counts as done for the cycle even if the
            // sweep fails.
            node.Checked = false;
            if (spektrak.Spektrum(ref spectrogram, center, span, RBW))
            {
                Writelog("Vytvoření spektrogramu - OK");
                Writelog("Odesílání spektrogramu...");
                string Zprava = SERVER.SENDSPECTROGRAM(DPSmainserialnumber, "spektrogram", string.Join("\n", spectrogram), center, span, RBW, mode);
                if (Zprava.Contains("OK"))
                {
                    Writelog("Vyhodnocení spektrogramu " + Zprava);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", Zprava);
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writelog("Vyhodnocení spektrogramu " + Zprava);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", Zprava);
                    ShowError("Vyhodnocení spektrogramu " + Zprava);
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
        /// Disposes the designer components. The serial port and the analyser are closed in
        /// Form_Closed and EndTest instead.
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
        /// Builds the step tree and panes. Test addresses steps by position in Nodes, so the order
        /// of the AddRange list decides which checkbox enables which step. Start checks every node
        /// at each cycle, overriding the Checked values set here.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Firmware upload ST bootloader");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Firmware upload ST test");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("TestRFCalibrate");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("TestWriteRFcalibration");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("TestRFChannelUsage");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Create spectrogram");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Set RF address");
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("Test power mode");
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("Create label");
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("Save protocol");
            System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("Firmware upload ST - Final");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormR21_BEGW));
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
            treeNode6.Text = "Create spectrogram";
            treeNode7.Name = "Node0";
            treeNode7.Text = "Set RF address";
            treeNode8.Name = "Node1";
            treeNode8.Text = "Test power mode";
            treeNode9.Checked = true;
            treeNode9.Name = "Node2";
            treeNode9.Text = "Create label";
            treeNode10.Checked = true;
            treeNode10.Name = "Node2";
            treeNode10.Text = "Save protocol";
            treeNode11.Name = "Node2";
            treeNode11.Text = "Firmware upload ST - Final";
            this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode4,
            treeNode5,
            treeNode6,
            treeNode7,
            treeNode8,
            treeNode11,
            treeNode9,
            treeNode10});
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
            // 
            // splitContainer4.Panel1
            // 
            this.splitContainer4.Panel1.Controls.Add(this.splitContainer5);
            // 
            // splitContainer4.Panel2
            // 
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
            // 
            // splitContainer5.Panel1
            // 
            this.splitContainer5.Panel1.Controls.Add(this.treeView1);
            // 
            // splitContainer5.Panel2
            // 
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
            // 
            // splitContainer6.Panel1
            // 
            this.splitContainer6.Panel1.Controls.Add(this.TbLog);
            // 
            // splitContainer6.Panel2
            // 
            this.splitContainer6.Panel2.Controls.Add(this.TbProtokol);
            this.splitContainer6.Size = new System.Drawing.Size(784, 213);
            this.splitContainer6.SplitterDistance = 367;
            this.splitContainer6.TabIndex = 0;
            // 
            // FormR21_BEGW
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormR21_BEGW";
            this.Text = "R21_BEGW";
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
