/*
 * Runs the production test of one board per round. Start scans the board number and resets the
 * step tree and the supply, then Test walks the checked tree nodes in index order, and EndTest
 * uploads the protocol and log and switches the power off. Steps report through Writelog and
 * Writeprotocol. The first failure goes to ShowError, which sets the shared error flag and
 * unchecks every node, so the later steps are skipped. TestWriteRFcalibration writes the value
 * that TestRFCalibrate left in a field. The board is driven by text commands on one serial port,
 * the supply over LAN and the analyser through its driver object.
 */
using System;
using System.Collections.Generic;
using ESG.Drivers.SscpClient;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Web.Script.Serialization;
using System.Diagnostics;
using System.Threading;


namespace AutoTester3
{
    public partial class FormR22_HLxxx : Form
    {
        /// <summary>
        /// Commands that function_UCA maps to its helpers. Each member becomes one short text
        /// command sent to the board over the serial port, except Connect and Close, which open and
        /// close the port itself.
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

        
        //oddělovací důležité proměnné
        bool error = false;
        private delegate void BarCodeEnd();
        /// <summary>
        /// Reads station settings by key. Here it supplies the serial port name, the supply
        /// address, the programmer USB setting and the fixture id sent when the label is
        /// registered.
        /// </summary>
        private FindSettings findsetting = new FindSettings();
        
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        /// <summary>
        /// Every production-server request goes through SEND, which returns the raw reply text.
        /// Callers split it on CRLF or LF and read the first or second line.
        /// </summary>
        private SendDataToServer SERVER = new SendDataToServer();

        //DECLARACE GLOBALNICH PEREMENNYCH
        string DPSmainserialnumber;
        string DPSname;
        string DPSID;
        string addressID;
        string FWNAME;
        string FWID;
        string RFaddress;
        string mac;
        
        //Procesory
        private SerialPort STLinkport = new SerialPort();

        //Merici pristroje pristroje:
        scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
        /// <summary>
        /// Closed together with the serial port when the form closes.
        /// </summary>
        Modbus_Poll_CS.modbus MODBUSMASTER = new Modbus_Poll_CS.modbus();

        // Global variables for spectrogram data transfer
        float[] spectrogram = null;
        /// <summary>
        /// Sets the spectrogram sweep together with span and RBW. A centre of 2012.5 MHz with a
        /// span of 3975 MHz covers 25 MHz to 4000 MHz. All three values, and mode, go unchanged to
        /// the analyser and to the server upload.
        /// </summary>
        double center = 2012500000;     // prumer spektrogramu [Hz]
        double span = 3975000000;       // cela sirka spektrogramu [Hz]
        double RBW = 100000;            // rozliseni spektrogramu (velikost jednoho kousku)  [Hz]
        /// <summary>
        /// Sent with the spectrogram upload. Nothing in this form changes it.
        /// </summary>
        string mode = "rx";              // mod spektrogramu - rx/tx

        /// <summary>
        /// Shared scratch buffers. Each server call overwrites datafromserver with the reply split
        /// into lines, and rozdelenaradka with one line split on ';'. A caller must take what it
        /// needs before the next request.
        /// </summary>
        string[] datafromserver;
        string[] rozdelenaradka;
        sadev.SAdev spektrak = new sadev.SAdev();

        //Odpoved modulu a vysledky RF kalibrace
        string pom1 = "";
        /// <summary>
        /// Best result of TestRFCalibrate: carrier frequency in Hz, calibration value and level in
        /// dBm. calibrationfinal is reset to -1 at the start of a search and stays -1 when no
        /// reading is accepted. TestWriteRFcalibration sends whatever it holds.
        /// </summary>
        float frekvencefinal = 0;
        int calibrationfinal = -1;
        float amplitudefinal = -200;

        /// <summary>
        /// The serial port is opened here, before Load, so it is already open when Start first
        /// talks to the board. If the configured port cannot be opened, SerialPort.Open throws from
        /// the constructor.
        /// </summary>
        public FormR22_HLxxx()
        {
            InitializeComponent();
            OpenCommunicationwithmodule();
        }

        /// <summary>
        /// Handles one board per pass of the loop, calling Test for a valid board number. After the
        /// run it branches on FormStart.returnvalue, which decides whether another board follows or
        /// the form closes.
        /// </summary>
        private void Start()
        {
            // Counts rejected scans. The first two lead to a rescan and the third closes the form.
            int pocetpokusu = 0;
            while (true)
            {
                BtInfo.Visible = false;
                FWID = "";
                FWNAME = "";
                // Runs at the top of every round, before any log or protocol line is written for
                // the new board.
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

                // Every step starts checked and grey. FindPeriferie below sets the radio steps
                // again, and each step colours its own node green or red.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = true;
                    node.BackColor = System.Drawing.Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();

                this.Text = FormStart.moduleNAME;
                findpic.FIND("automat", splitContainer5.Panel2, this.Name);
                FindPeriferie(FormStart.moduleID); //Najde periferie k ověření a zapne check jen u nich
                // Leaves both supply outputs switched off. MinPowerTest is the first step that
                // turns channel 1 on.
                try { StartTestRigol(); }//Inicializace zdroje
                catch (Exception ex) { MessageBox.Show("Power source RigolDP832 not connected!\r\n" + ex.Message); this.Close(); return; }

                //Načtení čísla DPS
                FormStart.qrcode = null;
                // FormStart.qrcode is nulled just before the dialog, so a scan that sets nothing
                // reads as null and not as the previous board's number.
                FormQRCode f = new FormQRCode("Zapoj a načti DPS");
                f.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                // The protocol shows the number padded to six digits, so '4521' is written as
                // '004521' and null is written as '000000'. The check below still uses the
                // unpadded value.
                Writeprotocol("AUT","PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, '0'));
                // Empty, null or all-zero numbers are rejected. The first two rejections rescan
                // through continue. The third calls Close and returns.
                if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000")
                {
                    if (pocetpokusu < 2)
                    {
                        pocetpokusu++;
                        continue;
                    }
                    else
                    {
                        Close();
                        return;
                    }
                }
                else
                {
                    //*************************Check mechanic*******************************************
                    int cislovyrobku = (Convert.ToInt16(FormStart.moduleID) / 1000) * 1000;
                    string mechanicprepare = @"L:\WORK-Elektro\ISO\VYROBKY\" + cislovyrobku + @"\PN" + FormStart.moduleID + @"\automat\02_dip_switch_2_on.jpg";
                    //*************************Check mechanic*******************************************

                    //Programovani procesoru
                    Test(); //PROGRAM THE BOARD            
                }

                // Values of FormStart.returnvalue: 1 starts the next board; 2 closes the form with
                // FormStart.work set to 'mechanical'; 3 closes it with work empty; 4 clears work
                // and leaves the form open. Every value except 1 ends the loop through break.
                if (FormStart.returnvalue == 1) { continue; }
                else if (FormStart.returnvalue == 2) { 
                    FormStart.work = "mechanical";
                    this.Close();
                }
                else if (FormStart.returnvalue == 3) { 
                    FormStart.work = "";
                    this.Close(); 
                }
                else if (FormStart.returnvalue == 4) { 
                    FormStart.work = "";
                }
                break;
            }
        }

        /// <summary>
        /// Runs the steps for one board in tree order, each block only while its node is checked.
        /// ShowError unchecks every node on the first failure, so after an error the remaining
        /// blocks are skipped and only EndTest runs. Node 11 has no block here, because EndTest
        /// always uploads the protocol and log.
        /// </summary>
        private void Test()
        {
            //Zvyseni citace do fixtury
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            // Clears the selection so no node is highlighted at the start of the run. Nodes 7 and
            // 8 select themselves while they run.
            treeView1.SelectedNode = null;


            //Spácháme test
            error = false;
            spectrogram = null;

            //Minimální spotřeba
            if (treeView1.Nodes[0].Checked)
            {
                // Switches channel 1 on and leaves it on, so every later step runs on a powered
                // board.
                MinPowerTest(treeView1.Nodes[0]);
                System.Windows.Forms.Application.DoEvents();
            }

            //Naprogramování procesoru NB
            if (treeView1.Nodes[1].Checked)
            {
                // The MAC is fetched or allocated on the server before the main firmware upload.
                // Its boolean result is ignored here. On failure it calls ShowError, which still
                // stops the following steps.
                setMAC(treeView1.Nodes[1]);

                UploadFWMain(treeView1.Nodes[1]);
                System.Windows.Forms.Application.DoEvents();
            }

            //*************************Zapsání FW bootloader *******************************************
            if (treeView1.Nodes[2].Checked)
            {
                // Writes the bootloader to position 'U1a', then power-cycles channel 1 with
                // two-second pauses so the board restarts into it.
                Writelog("UploadChip FW - bootloader");
                UploadChip("U1a", treeView1.Nodes[2]);
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                System.Threading.Thread.Sleep(2000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");

                System.Threading.Thread.Sleep(2000);

                // ReadExisting returns only bytes already buffered, so the two-second wait above
                // is the board's only chance to print. A reply containing 'RUN' is logged; no
                // other outcome is acted on.
                string data= STLinkport.ReadExisting();
                if (data.Contains("RUN"))
                {
                    Writelog("Bootloader RUN - OK");
                }
            }

            if (treeView1.Nodes[3].Checked)
            {
                Writelog("UploadChip FW - test");
                // Writes the test firmware to position 'U1b' and power-cycles with three-second
                // pauses. The later RF steps send their commands to this firmware.
                UploadChip("U1b", treeView1.Nodes[3]);
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                System.Threading.Thread.Sleep(3000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Writelog("cekam 3 s");
                System.Threading.Thread.Sleep(3000);

                //Navázat spojení, očekávat READY
                string data = STLinkport.ReadExisting();
                // The test firmware must have printed 'READY' within the 3 s after power-up.
                // Anything else fails the run through ShowError.
                if (data.Contains("READY"))
                {
                    Writelog("Test aplication READY - OK");
                }
                else
                {
                    ShowError("Test aplication READY - ERROR");
                }
            }
            // The analyser must connect and accept SAConfig before TestRFCalibrate runs.
            if (treeView1.Nodes[4].Checked)
            {
                Writelog("SA44A init");
                // A Connect or SAConfig failure stops the run through ShowError, so the
                // calibration and its write are skipped.
                if (!spektrak.Connect())
                {
                    ShowError("Not possible configure spectrum analyser! (Debug for 32 bit or 64 bit system!)");
                }
                else
                {
                    Writelog("Spectrum analyser found: " + spektrak.DevInfo());
                    if (!spektrak.SAConfig())
                    {
                        Writelog("Not possible configure spectrum analyser! (Debug for 32 bit or 64 bit system!)");
                        ShowError("Not possible configure spectrum analyser! (Debug for 32 bit or 64 bit system!)");
                    }
                    else
                    {
                    //*************************Zmeri vystupni signal*******************************************
                    TestRFCalibrate(treeView1.Nodes[4]);
                    }                    
                }
            }
            // Writes the calibration found by TestRFCalibrate. The node colouring here repeats
            // what the method itself already did.
            if (treeView1.Nodes[5].Checked)
            {
                //Test zapisu RFcalibration
                if (TestWriteRFcalibration(treeView1.Nodes[5]))
                {
                    treeView1.Nodes[5].Checked = false;
                    treeView1.Nodes[5].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[5].Checked = false;
                    treeView1.Nodes[5].BackColor = Color.Red;
                    ShowError("TestWriteRFcalibration - ERROR");
                }
            }
            // Transmit channel usage and the emission checks. A false result also reaches
            // ShowError here, which has no effect if the method already showed its own error.
            if (treeView1.Nodes[6].Checked)
            {
                //Zmeri vystupni signal, emise
                if (TestRFChannelUsage(treeView1.Nodes[6]))
                {
                    treeView1.Nodes[6].Checked = false;
                    treeView1.Nodes[6].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[6].Checked = false;
                    treeView1.Nodes[6].BackColor = Color.Red;
                    ShowError("TestRFChannelUsage - ERROR");
                }
            }
            // Takes a full sweep, has the server evaluate it, and then uploads the same samples
            // again.
            if (treeView1.Nodes[7].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[7];
                CreateSpectrogram(treeView1.Nodes[7]);
                // Joins the samples one per line and uploads them a second time as a 'spektrogram'
                // record, together with the run's error flag (an empty one when the sweep failed).
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "spektrogram", String.Join("\n", spectrogram ?? new float[0]), error);
            }
            if (treeView1.Nodes[8].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[8];
                // Allocates an RF address on the server, writes it to the board and pairs it. A
                // false result marks the node red and reaches ShowError.
                if (SETRFAddress(treeView1.Nodes[8]))
                {
                    treeView1.Nodes[8].Checked = false;
                    treeView1.Nodes[8].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[8].Checked = false;
                    treeView1.Nodes[8].BackColor = Color.Red;
                    ShowError("SET RFaddress - ERROR");
                }
            }

            //*************************Zapsání FW final *******************************************
            if (treeView1.Nodes[9].Checked)
            {
                Writelog("UploadChip FW - final");
                // Writes the final firmware to position 'U1c'. FWID and FWNAME gain this entry as
                // well.
                UploadChip("U1c", treeView1.Nodes[9]);
            }
            

            // Registering the label also registers the uploaded firmware on the server, so this
            // step relies on the FWID and FWNAME collected by the UploadChip calls above.
            if (treeView1.Nodes[10].Checked)
            {
                CreateLabel(FormStart.moduleID, treeView1.Nodes[10]);
                treeView1.Refresh();
                System.Windows.Forms.Application.DoEvents();
            }

            //Vypnuti modulu
            EndTest();


            // Repaints the tree so the final node colours show before Start branches on the
            // operator's choice.
            treeView1.Refresh();
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Finishes every run, passed or failed. It uploads the protocol and log text with the
        /// error flag, closes the analyser and switches both supply outputs off. Then it shows the
        /// continue dialog, after which Start branches on FormStart.returnvalue.
        /// </summary>
        private void EndTest()
        {
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                spektrak.Close();
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                RIGOLDP832A.writeLine(":OUTP CH2,OFF");
                //End dialog
                FormWhatDoNext f = new FormWhatDoNext("Jak chcete pokračovat?",
                                                        "Naprogramovat další",
                                                        "",
                                                        "Zavřít okno",
                                                        "Nezavírat",
                                                        Color.LightGray,
                                                        Color.LightGray,
                                                        Color.LightGray,
                                                        Color.LightGray,
                                                        Color.LightGray);

                f.ShowDialog();
        }

        /// <summary>
        /// Registers the uploaded firmware for this board on the server. Only when the server
        /// confirms does it offer to print a TESTED label and mark the node.
        /// </summary>
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            //Vytisknout štítek, označit desku
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID), "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The request drops the last character of FWID, the comma that UploadChip appends
            // after each id, so '12,15,' is sent as '12,15'. Success needs the first reply line to
            // equal 'OK;' plus the board number exactly, for example 'OK;4521' for board '4521'.
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");
                // The default button is No, so pressing Enter does not print.
                DialogResult dialogResult = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Vytiskněte štítek a nalepte číslo dps na display.\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                if (dialogResult == DialogResult.Yes)
                {
                    string nahore = "Otestovano na: " + FormStart.kazetaNAME;
                    string dole = "PN: " + FormStart.moduleID;
                    // Removes the firmware root folder and the 'VYROBA\' folder from the paths in
                    // FWNAME, so the label shows short names. The commas UploadChip put between
                    // entries stay.
                    string Name = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FWNAME.Replace(@"L:\WORK-Elektro\ISO\FW\", "").Replace("VYROBA" + @"\", "");
                    string preparedby = FormStart.uzivatelJmeno;
                    string prepareddate = System.DateTime.Now.ToString();
                    string dpsserialnumber = DPSmainserialnumber;
                    string barcode = DPSmainserialnumber;
                    string status = "TESTED";
                    string copies = "1";
                    string printer = FormStart.printerNAME;

                    PrintLabelviamng pr = new PrintLabelviamng();
                    pr.Print(nahore, dole, Name, preparedby, prepareddate, dpsserialnumber, barcode, status, copies, printer);
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    // Declining the print leaves the node grey, even though registration
                    // succeeded.
                    node.BackColor = Color.LightGray;
                }

            }
            else
            {
                // A rejected registration is reported only by a message box and a protocol line.
                // ShowError is not called here, so the error flag keeps its value.
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
            }
        }

        /// <summary>
        /// Acts only on the first failure of a run. While error is false it beeps twice, offers an
        /// ERROR label, writes the protocol line, unchecks every node and sets error. Later calls
        /// in the same run do nothing, so only the first message reaches the label and the
        /// protocol.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (error == false)
            {
                //Beep
                Console.Beep(700, 200);
                System.Threading.Thread.Sleep(200);
                Console.Beep(700, 200);

                //Nabídneme tisk šichty
                FormWhatDoNext f = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n",
                                                        "Vytisknout",
                                                        "",
                                                        "Netisknout",
                                                        "Zobrazit soubor závad",
                                                        Color.LightGray,
                                                        Color.LightGray,
                                                        Color.LightGray,
                                                        Color.LightGray,
                                                        Color.Salmon);
                f.ShowDialog();

                // Choice 1 prints the label, 4 opens the defects list, and 2 and 3 do nothing. The
                // rest of the method runs whatever was chosen.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // Padding to 130 characters lets both Substring calls succeed. The label
                        // gets characters 0 to 59 and 60 to 129. A 20-character message gives its
                        // text plus 40 spaces on the second line and 70 spaces on the third; text
                        // beyond 130 characters is cut.
                        chyba = chyba.PadRight(130, ' ');
                        string by1 = "ERROR: ";
                        string by2 = chyba.Substring(0, 60);
                        string by3 = chyba.Substring(60, 70);
                        string preparedby = FormStart.uzivatelJmeno;
                        string prepareddate = System.DateTime.Now.ToString();
                        string dpsserialnumber = DPSmainserialnumber;
                        string barcode = DPSmainserialnumber;
                        string status = "ERROR";
                        string copies = "1";
                        string printer = FormStart.printerNAME;

                        PrintLabelviamng pr = new PrintLabelviamng();
                        pr.Print(by1, by2, by3, preparedby, prepareddate, dpsserialnumber, barcode, status, copies, printer);
                        break;
                    case 2:
                        //Nepotřebujeme nic, nepotřebujeme error
                        break;
                    case 3:
                        //Nic nemusíme nebožtíku
                        break;
                    case 4:
                        AT.FormShowDefects f1 = new AT.FormShowDefects();
                        f1.ShowDialog();
                        break;
                }
                Writeprotocol("TEST", " ERROR: " + chyba, "");
                //Reset - uncheck všeho
                foreach (TreeNode node in treeView1.Nodes)
                {
                    // Unchecking every node is what makes Test skip all later steps.
                    node.Checked = false;
                }
                // Set last, so the dialog and label appear only once per run. Test resets it to
                // false at the start of the next board.
                error = true;
            }
        }
        /// <summary>
        /// Finds the firmware row for the given board position, such as 'U1a', whose processor text
        /// contains a known processor type. It checks with the server that the board may be
        /// programmed, then calls the upload method named in the processor table by reflection.
        /// With no row for the position, the board fails through ShowError.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, TreeNode node)
        {
                // FormStart.FW rows come from FindFWs. Column 0 holds the position matched against
                // oznaceninaDPS, 1 the processor text, 2 the firmware path, 3 the firmware id and
                // 5 the board id sent to the server.
                for (int r = 0; r < FormStart.FW.GetLength(0); r++)
                {
                    // Every break below leaves only this processor-type loop. The outer loop then
                    // carries on with the next firmware row.
                    for (int x = 0; x < FormStart.PROCESORTYPE.GetLength(0); x++)
                    {
                        //Hledat fw vhodný pro procesor NB
                        if (FormStart.FW[r, 1].Contains(FormStart.PROCESORTYPE[x, 0]))
                        {
                            if (FormStart.FW[r, 0].ToString().Equals(oznaceninaDPS))
                            {
                                // Column 1 of the processor table names the upload method. An
                                // empty entry stops this attempt with a message box and no
                                // ShowError.
                                string funkce = FormStart.PROCESORTYPE[x, 1];
                                //Naprogramování procesoru NB
                                if (funkce == "")
                                {
                                    MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                    return;
                                }


                                //***-------------------------------------------------------
                                if (DPSmainserialnumber != "" && DPSmainserialnumber != null)
                                {
                                    //ověření zda je v db aktuální
                                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + FormStart.FW[r, 5], "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                    // Logs the query parameters and the server's first reply line
                                    // before acting on it.
                                    Writelog("je_dps_volna_k_programovani & vyrobni_cislo_dps = " +
                                             DPSmainserialnumber + " & id_zamestnance = " + FormStart.UzivatelID +
                                             " & id_osazene_desky = " + FormStart.FW[r, 5]);
                                    Writelog(datafromserver[0]);
                                    Writeprotocol("FW","Je dps volná k programování?", datafromserver[0]);
                                    // Checked in this order. 'error;1' goes to ShowError with a database
                                    // message. 'error;2' and 'error;3' ask whether to release the
                                    // board and continue only if the release reply contains 'OK'.
                                    // 'error;4', 'error;5', 'error;6' and any other 'error;' go to
                                    // ShowError. A reply without 'error;' goes on to programming.
                                    if (datafromserver[0].Contains("error;1"))
                                    {
                                        ShowError(datafromserver[0].Replace("error;","") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                        break;
                                    }
                                    else if (datafromserver[0].Contains("error;2"))
                                    {
                                        DialogResult result = MessageBox.Show(datafromserver[0].Replace("error;","")+"\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                        if (result == DialogResult.Yes)
                                        {
                                            //update desky do stavu k programování 
                                            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                            if (datafromserver[0].Contains("OK") == false || datafromserver[0] == null)
                                            {
                                                Writeprotocol("FW", "Desku nebylo možné uvolnit k programování!\r\n" + datafromserver[0], "ERROR");
                                                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver[0]);
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            ShowError(datafromserver[0].Replace("error;", ""));
                                            break;
                                        }
                                    }
                                    else if (datafromserver[0].Contains("error;3"))
                                    {
                                        DialogResult result = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                        if (result == DialogResult.Yes)
                                        {
                                            //update desky do stavu k programování 
                                            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                            if (datafromserver[0].Contains("OK") == false)
                                            {
                                                Writeprotocol("FW", "Desku nebylo možné uvolnit k programování!\r\n" + datafromserver[0], "ERROR");
                                                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver[0]);
                                                break;
                                            }
                                        }
                                        else
                                        {
                                            ShowError(datafromserver[0].Replace("error;", ""));
                                            break;
                                        }
                                    }
                                    else if (datafromserver[0].Contains("error;4"))
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        break;
                                    }
                                    else if (datafromserver[0].Contains("error;5"))
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        break;
                                    }
                                    else if (datafromserver[0].Contains("error;6"))
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        break;
                                    }
                                    else if (datafromserver[0].Contains("error;"))
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        break;
                                    }
                                }

                                //OK about to program
                                Writelog("Spuštění programovací fce....");

                                // GetMethod with only a name finds public methods, which is why
                                // UploadSILAB, UploadSTlink and UploadJLINK are public. The named
                                // method must take one string and return an int, and 1 counts as
                                // success. A name that matches no public method leaves m null, so
                                // Invoke throws.
                                Type t = this.GetType();
                                System.Reflection.MethodInfo m = t.GetMethod(funkce);
                                if ((int)m.Invoke(this, new object[] { oznaceninaDPS }) == 1)
                                {//Pokud je v pořádku poslat potvrzení o dps že jsme s ní naprogramovali
                                    Writeprotocol("FW", FormStart.FW[r, 2], "OK");
                                    // Ids and names are each appended with a trailing comma.
                                    // CreateLabel strips the last comma of FWID before sending it.
                                    FWID = FWID + FormStart.FW[r, 3] + ",";
                                    FWNAME = FWNAME + FormStart.FW[r, 2] + ",";
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                }
                                else
                                {
                                    Writeprotocol("FW", "FW nebyl nahrán na DPS" + DPSmainserialnumber, "ERROR");
                                    node.BackColor = Color.Red;
                                    node.Checked = false;
                                    // Marks the node red, then reports the failure with the board
                                    // number. ShowError has no effect if the upload method already
                                    // reported an error.
                                    ShowError("FW nelze nahrát do DPS" + DPSmainserialnumber);
                                    break;
                                }
                                // After one programming attempt, successful or not, the processor
                                // loop ends and the outer loop over firmware rows continues.
                                break;
                            }
                        }

                    }
                }
                // A node still checked had no row for the position and a known processor type, so
                // nothing was uploaded.
                if (node.Checked) { ShowError("Nebyl nalezen FW " + oznaceninaDPS + " pro výrobek " + FormStart.moduleID); }

        }

        /// <summary>
        /// UploadSILAB
        /// </summary>
        /// <param name="oznaceniprocesoru"></param>
        /// <returns></returns>
        public int UploadSILAB(string oznaceniprocesoru)
        {
            // Allows up to three attempts. The loop breaks once pocetpokusu reaches maxpokusu + 1,
            // and waits 3 s between tries.
            int maxpokusu = 2;
            int pocetpokusu = 0;
            SILAB S;
            while (true)
            {
                pocetpokusu++;
                // A fresh helper is created for each attempt, so the firmware search and exit code
                // start over every time.
                S = new SILAB();
                S.FoundFW(oznaceniprocesoru);
                Writelog("lastFW " + S.lastfirmware);

                // The upload uses a local copy in the temp folder. The copy overwrites any file of
                // the same name and is followed by a 2 s pause.
                File.Copy(S.lastfirmware, "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(S.lastfirmware), true);
                System.Threading.Thread.Sleep(2000);
                Writelog("Copy - C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(S.lastfirmware));

                // The programmer is chosen by the 'SilabUSB' station setting. Exit code 0 returns
                // 1 at once.
                S.UploadCMD(findsetting.FindValueOf("SilabUSB"), "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(S.lastfirmware));
                if (S.exitcode == 0)
                {
                    Writelog("Upload processor " + oznaceniprocesoru + " - Exitcode: " + S.exitcode.ToString() +" - OK");
                    Writeprotocol("FW", "Upload processor: " + oznaceniprocesoru, "OK");

                    return 1;
                }
                if (pocetpokusu >= maxpokusu + 1)
                {
                    break;
                }
                System.Threading.Thread.Sleep(3000);
            }

            // Reached only after the last attempt failed. The exit code of that attempt selects
            // the message.
            Writelog("Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + S.exitcode.ToString()+" - ERROR!");
            Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "ERROR");

            // Exit codes 1 to 20 each map to their own ShowError text. Any other code reaches
            // return 0 without calling ShowError, and UploadChip then reports the failure itself.
            if (S.exitcode == 0) ShowError("Chyba programování SILAB: No Errors");
            else if (S.exitcode == 1) ShowError("Chyba programování SILAB: File name or path Error");
            else if (S.exitcode == 2) ShowError("Chyba programování SILAB: Com Port Error");
            else if (S.exitcode == 3) ShowError("Chyba programování SILAB: Download Sequence Error");
            else if (S.exitcode == 4) ShowError("Chyba programování SILAB: Reset Sequence Error");
            else if (S.exitcode == 5) ShowError("Chyba programování SILAB: Device Erase Error");
            else if (S.exitcode == 6) ShowError("Chyba programování SILAB: Set Run Mode Error");
            else if (S.exitcode == 7) ShowError("Chyba programování SILAB: Error Closing COM Port");
            else if (S.exitcode == 8) ShowError("Chyba programování SILAB: Invalid command line options");
            else if (S.exitcode == 9) ShowError("Chyba programování SILAB: Invalid Device Number Error (Multi Device only)");
            else if (S.exitcode == 10) ShowError("Chyba programování SILAB: Invalid Instruction Register bit Error (Multi Device only)");
            else if (S.exitcode == 11) ShowError("Chyba programování SILAB: USB Debug Adapter DLL not found");
            else if (S.exitcode == 12) ShowError("Chyba programování SILAB: USB Debug Adapter Error");
            else if (S.exitcode == 13) ShowError("Chyba programování SILAB: ConnectUSB Command Failed");
            else if (S.exitcode == 14) ShowError("Chyba programování SILAB: Connect comand failed");
            else if (S.exitcode == 15) ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnect");
            else if (S.exitcode == 16) ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnectUSB");
            else if (S.exitcode == 17) ShowError("Chyba programování SILAB: Error getting number of USB Debug adapter devices");
            else if (S.exitcode == 18) ShowError("Chyba programování SILAB: USB debug adapter out of range");
            else if (S.exitcode == 19) ShowError("Chyba programování SILAB: Error getting USB debug adapter device serial number");
            else if (S.exitcode == 20) ShowError("Chyba programování SILAB: Verification error");

            return 0;
        }

        /// <summary>
        /// UploadSTlink
        /// </summary>
        /// <param name="oznaceniprocesoru"></param>
        /// <returns></returns>
        public int UploadSTlink(string oznaceniprocesoru)
        {
            // Makes a single attempt with no retry. When it returns 0, ShowError is left to
            // UploadChip.
            STLINK S = new STLINK();
            S.FoundFW(oznaceniprocesoru);

            string sourcedir = Path.GetDirectoryName(S.lastfirmware);
            Writelog("Vypis fw pro ST :" + S.lastfirmware);

            File.Copy(S.lastfirmware, "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(S.lastfirmware),true);
            // Uploads the local copy, passing the connection options and the start address with
            // option-byte settings as the two argument strings.
            S.UploadCMD("C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(S.lastfirmware), "-c SWD UR -P", "0x08000000 -OB IWDG_SW=0 RDP=0");

            if (S.exitcode == 0)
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
        /// Start runs the whole test loop inside the Load handler. The window stays responsive only
        /// through the DoEvents calls in the logging and step code.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            Start();
        }

        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            // Closes the Modbus master and the board's serial port when the window goes away.
            MODBUSMASTER.Close();
            STLinkport.Close();
        }

        /// <summary>
        /// Connects to the supply at the configured address on port 5555 and checks its identity
        /// reply before setting anything.
        /// </summary>
        private void StartTestRigol()
        {
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            // Channel 1 is set to 5.0 V and channel 2 to 0 V, each with a 0.5 A limit and switched
            // off. The 100 ms pauses space out the commands.
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                RIGOLDP832A.writeLine(":INST CH1");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 0.5");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 5.0");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                RIGOLDP832A.writeLine(":INST CH2");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 0.5");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 0.0");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH2,OFF");
            }
            else
            {
                // A wrong or missing identity is only logged and shown, and the run continues.
                Writelog("Power source RigolDP832 not connected!");
                MessageBox.Show("Power source RigolDP832 not connected!");
            }
        }

        private void OpenPictures(object sender, EventArgs e)
        {
            // Senders other than a PictureBox are ignored. For a PictureBox, its ImageLocation is
            // opened with the shell's default program.
            PictureBox pb = sender as PictureBox;
            if (pb != null)
                System.Diagnostics.Process.Start(pb.ImageLocation);
        }

        private void Writelog(string message)
        {
            // Line breaks become spaces so each entry stays on one line with a time prefix.
            // DoEvents lets the form repaint during the long blocking steps.
            message = message.Replace("\r", " ").Replace("\n", " ");
            TbLog.Refresh();
            TbLog.AppendText(System.DateTime.Now + ": " + message +"\r\n");
            System.Windows.Forms.Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Pads 'fce: message' with spaces to 60 characters so the status lands in one column. For
        /// example, 'PWR: Min power (5V DC): 1.2W' has 28 characters and gets 32 spaces before
        /// '|OK|'. Longer text gets no padding, because the loop does not run for a negative count.
        /// </summary>
        private void Writeprotocol(string fce,string message,string Status)
        {
            TbLog.Refresh();
            string Formatedmessage = fce + ": " + message;
            int pocetmezer = 60 - Formatedmessage.Length;
            string Formatedmessage2 = Formatedmessage;
            for (int i = 0; i < pocetmezer; i++)
            {
                Formatedmessage2 += " ";
            }
            TbProtokol.AppendText(System.DateTime.Now + " " + Formatedmessage2 + "|" + Status + "|\r\n");
            System.Windows.Forms.Application.DoEvents();
        }

        private void TbLog_Click(object sender, EventArgs e)
        {
            // Clicking the log moves the splitter to 700 px, giving the log most of the width.
            // Clicking the protocol moves it to 100 px, giving the protocol most of the width.
            splitContainer6.SplitterDistance = 700;
            Refresh();
            return;
        }

        private void TbProtokol_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 100;
            Refresh();
            return;
        }

        /// <summary>
        /// Both branches apply the same settings: 115200 baud, 8N1, 250 ms timeouts and the port
        /// name from the 'STLinkport' setting. An open port is closed first, because SerialPort
        /// does not allow its name to be changed while it is open.
        /// </summary>
        private void OpenCommunicationwithmodule()
        {
            //Otevření sériového portu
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
        /// Tunes the board's calibration value until the carrier seen by the analyser lies within
        /// 2000 Hz of 867950000 Hz. The search starts at 20 and stays within 0..63. The best value,
        /// frequency and level are left in calibrationfinal, frekvencefinal and amplitudefinal for
        /// TestWriteRFcalibration and the protocol.
        /// </summary>
        private bool TestRFCalibrate(TreeNode node)
        {
            float fmax = 0;
            float ampmax = 0;
            // Best absolute frequency error so far, in Hz. The 10 MHz starting value lets the
            // first valid reading win. Every failure path leaves it at 2000 or more, so the final
            // check fails.
            float refdifch = 10000000;

            string data = function_UCA(UCA_FC.SetRFNosna, "1");
            // The board echoes the command before answering, so the whole reply must be exactly
            // 'N1', CRLF, 'N 1', CRLF. Any other reply skips the search and leaves refdifch at its
            // starting value, which fails the step.
            if (data != "N1" + "\r" + "\n" + "N 1" + "\r" + "\n")
            {
                Writelog("Invalid response on Carrier ON, resp: " + data);
            }
            else
            {
                int i = 0;
                int pom = 20;
                float ampdiff = 1000000;
                float ampdiffavg = 1000000;

                calibrationfinal = -1;
                // At most 32 calibration values are tried.
                for (i = 0; i < 32; i++)
                {
                    Writelog("");
                    // Sends 'O' plus the value, then waits 400 ms so the carrier settles before it
                    // is measured.
                    function_UCA(UCA_FC.SetRFCal, pom.ToString());
                    System.Threading.Thread.Sleep(400);
                    int pokusu = 3;
                    // ampmax starts at 0, so the first pass always takes a reading. Up to three
                    // readings are taken while the peak stays below -90 dBm.
                    do
                    {
                        if (pokusu > 0)
                        {
                            spektrak.saGetMax(ref fmax, ref ampmax);
                            pokusu--;
                        }
                        else
                        {
                            break;
                        }
                    } while (ampmax < (-90));

                    // Three weak readings mean no carrier. refdifch is set to 1000000, which fails
                    // the step.
                    if (ampmax < (-90))
                    {
                        Writelog("No carrier found");
                        refdifch = 1000000;
                        break;
                    }

                    // Signed error from the target frequency. A positive value means the carrier
                    // is above 867950000 Hz.
                    ampdiff = fmax - 867950000;
                    ampdiffavg = ampdiff;
                    if (ampdiffavg < 0) ampdiffavg *= -1;

                    Writelog(String.Format("cal: {0}, frequence: {1:N3} MHz  amplitude: {2:N0} dBm, dif: {3:N0}", pom, fmax / 1000000, ampmax, ampdiff));
                    // A value is kept only if it beats the best so far. The first step that does
                    // not improve ends the search and keeps the previous best.
                    if (ampdiffavg < refdifch)
                    {
                        refdifch = ampdiffavg;
                        calibrationfinal = pom;
                        frekvencefinal = fmax;
                        amplitudefinal = ampmax;
                    }
                    else
                    {
                        Writelog("Calibration finished");
                        break;
                    }

                    // The step size in calibration units is the absolute error divided by 1500,
                    // truncated when above 2, and 1 otherwise. For example, a carrier at 867980000
                    // Hz gives +30000, and 30000 / 1500 = 20, so pom goes from 20 to 40. At
                    // 867952000 Hz the error of 2000 gives 1.33 and a step of 1.
                    ampdiffavg = ampdiffavg / 1500.0f;

                    // A positive error raises the value and a negative one lowers it. Leaving
                    // 0..63 ends the search with a refdifch that fails the step.
                    if (ampdiff > 0)
                    {
                        if (ampdiffavg > 2) pom += (int)ampdiffavg;
                        else pom += 1;
                        if (pom > 63)
                        {
                            refdifch = 100000000; //Max 63 porad nejde dosidnout
                            Writelog("Calibration not possible, cal > 63");
                            break;
                        }
                    }
                    else
                    {
                        if (ampdiffavg > 2) pom -= (int)ampdiffavg;
                        else pom -= 1;
                        if (pom < 0)
                        {
                            refdifch = 10000000; //Min 0 porad nejde dosidnout
                            Writelog("Calibration not possible, cal < 0");
                            break;
                        }
                    }
                }
                Writelog("Aproximation steps: -----------" + (i + 1).ToString() + "-----------");

                Writelog("Frequency  : " + String.Format("{0:N6}", frekvencefinal / 1000000) + " MHz");
                Writelog("Calibration: " + calibrationfinal.ToString());
                Writelog("Level      : " + String.Format("{0:N1}", amplitudefinal) + "dBm");
            }

            // The carrier is switched off whether or not calibration succeeded, and a wrong reply
            // is only logged.
            data = function_UCA(UCA_FC.SetRFNosna, "0");
            if (data != "N0" + "\r" + "\n" + "N 0" + "\r" + "\n")
            {
                Writelog("ERROR command N0");
            }

            // A pass needs the best error under 2000 Hz. On failure ShowError runs first, and a
            // second dialog follows.
            if (refdifch < 2000)
            {
                Writeprotocol("CAL", String.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1000000, amplitudefinal), "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                Writeprotocol("CAL", String.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1000000, amplitudefinal), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Calibration Error");
                FormWhatDoNext f = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci",
                                                        "",
                                                        "Ukončit",
                                                        "",
                                                        "",
                                                        Color.LightGreen,
                                                        Color.Salmon,
                                                        Color.Salmon,
                                                        Color.LightGray,
                                                        Color.LightGray);
                f.ShowDialog();
                return false;
            }
       }

        /// <summary>
        /// Maps a UCA_FC command to its helper and returns the helper's text. data is the argument
        /// for commands that take one. LowEnergy writes 'P1' directly and returns the command text
        /// itself. Unknown values return 'Error command.'.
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
                    return Write_UCA("P1");
                case UCA_FC.SetRFModulation:
                    return SetModulation(data);
                default:
                    return "Error command.";
            }
        }


        /// <summary>
        /// Drains stale input, sends 'R ' plus the argument, and returns the reply without its
        /// first two characters. Replies shorter than two characters are returned whole. For
        /// example, a reply 'R 1A' returns '1A'.
        /// </summary>
        private string ReadRegister(string data)
        {
            Read_UCA_buffer();
            Write_UCA("R " + data);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
                return pom1;
            else
                return pom1.Substring(2);
        }

        /// <summary>
        /// Same pattern as ReadRegister, with 'W ' plus the argument.
        /// </summary>
        private string WriteRegister(string data)
        {
            Read_UCA_buffer();
            Write_UCA("W " + data);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
                return pom1;
            else
                return pom1.Substring(2);
        }

        /// <summary>
        /// Sends 'C' alone and returns the reply without its first two characters. The reply is
        /// read at once, with no pause.
        /// </summary>
        private string ReadRFCal()
        {
            Read_UCA_buffer();
            Write_UCA("C");
            pom1 = Read_UCA();
            if (pom1.Length < 2)
                return pom1;
            else
                return pom1.Substring(2);
        }

        /// <summary>
        /// Sends 'D' and returns the raw reply after 50 ms, with no prefix removed.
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
        /// Sends 'C' plus the value and returns the raw reply after 100 ms. TestWriteRFcalibration
        /// looks for the same 'C' text in that reply.
        /// </summary>
        private string WriteRFCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("C" + data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        /// <summary>
        /// Sends 'M' alone and returns the raw reply after 50 ms.
        /// </summary>
        private string ReadADCal()
        {
            Read_UCA_buffer();
            Write_UCA("M");
            System.Threading.Thread.Sleep(50);
            pom1 = Read_UCA();
            return pom1;
        }

        /// <summary>
        /// Sends 'M' plus the value and returns the raw reply after 100 ms.
        /// </summary>
        private string WriteADCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("M" + data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        /// <summary>
        /// Sends 'A' and waits 1.5 s before reading. The first two characters of the reply are
        /// removed, as in ReadRegister.
        /// </summary>
        private string ReadValue()
        {
            Read_UCA_buffer();
            Write_UCA("A");
            System.Threading.Thread.Sleep(1500);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
                return pom1;
            else
                return pom1.Substring(2);
        }

        /// <summary>
        /// Only '1' or '0' are sent, as 'F1' or 'F0'. Any other argument returns 'error input
        /// value' without sending, although the input buffer has already been drained. The reply is
        /// read after 500 ms.
        /// </summary>
        private string SetRFRx(string data)
        {
            Read_UCA_buffer();
            if (data == "1")
                Write_UCA("F1");
            else if (data == "0")
                Write_UCA("F0");
            else
                return "error input value";
            System.Threading.Thread.Sleep(500);
            return Read_UCA();
        }

        /// <summary>
        /// Carrier on or off as 'N1' or 'N0', with the same argument rule as SetRFRx. The reply is
        /// read after 100 ms.
        /// </summary>
        private string SetNosna(string data)
        {
            Read_UCA_buffer();
            if (data == "1")
                Write_UCA("N1");
            else if (data == "0")
                Write_UCA("N0");
            else
                return "error input value";
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        /// <summary>
        /// Modulation on or off as 'X1' or 'X0', with the same argument rule. The reply is read
        /// after 100 ms.
        /// </summary>
        private string SetModulation(string data)
        {
            Read_UCA_buffer();
            if (data == "1")
                Write_UCA("X1");
            else if (data == "0")
                Write_UCA("X0");
            else
                return "error input value";
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }
        
        /// <summary>
        /// Sends 'O' plus the value with no range check. TestRFCalibrate keeps the value within
        /// 0..63.
        /// </summary>
        private string SetRFCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("O" + data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        /// <summary>
        /// Sends 'E 1' or 'E 0', with the same argument rule. The reply is read after 200 ms.
        /// </summary>
        private string SetECHO(string data)
        {
            Read_UCA_buffer();
            if (data == "1")
                Write_UCA("E 1");
            else if (data == "0")
                Write_UCA("E 0");
            else
                return "error input value";
            System.Threading.Thread.Sleep(200);
            return Read_UCA();
        }

        /// <summary>
        /// Sends 'S' alone and returns the reply without its first two characters after 200 ms.
        /// </summary>
        private string ReadSN()
        {
            Read_UCA_buffer();
            Write_UCA("S");
            System.Threading.Thread.Sleep(200);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
                return pom1;
            else
                return pom1.Substring(2);
        }

        /// <summary>
        /// Sends 'S' plus the value and waits 1 s for the raw reply. SETRFAddress uses this to
        /// store the RF address.
        /// </summary>
        private string WriteSN(string data)
        {
            Read_UCA_buffer();
            Write_UCA("S" + data);
            System.Threading.Thread.Sleep(1000);
            return Read_UCA();
        }

        /// <summary>
        /// Returns fixed text without reading any reply. SetLCD and ClearLCD work the same way.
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
        /// Read_UCA_buffer
        /// </summary>
        /// <returns></returns>
        private string Read_UCA_buffer()
        {
            //cte buffer
            string data = Read_UCA();
            // Called before every command, so leftover bytes are not taken as that command's
            // reply. Any leftover is logged as bad text and discarded.
            if (data != "")
            {
                Writelog("Error bad text: \"" + data + "\"");
            }
            else
            {
                data = "";
            }
            return data;
        }

        /// <summary>
        /// Appends CRLF, logs the command and returns the command text itself. If the port is
        /// closed, nothing is sent and '' is returned.
        /// </summary>
        private string Write_UCA(string data)
        {
            if (STLinkport.IsOpen == false)
                return "";
            STLinkport.Write(data + "\r\n");
            Writelog("Write: \"" + data + "\"");
            Refresh();
            return data;
        }

        /// <summary>
        /// Returns whatever is buffered at this moment, or '' if the port is closed. There is no
        /// wait, so callers sleep first when the board needs time.
        /// </summary>
        private string Read_UCA()
        {
            if (STLinkport.IsOpen == false)
                return "";
            string data = STLinkport.ReadExisting();
            Writelog("Read: \"" + data + "\"");
            // Cuts the text before the first space-CRLF, if there is one. For example, 'N1\r\nN 1
            // \r\nX' becomes 'N1\r\nN 1'. Replies without that sequence are returned whole.
            int pom = data.IndexOf(" \r\n");
            if (pom > -1)
                data = data.Substring(0, pom);
            return data;
        }

        /// <summary>
        /// Opens the port on the given name with 115200 8N1, a 30000-byte write buffer and a 10 s
        /// read timeout, discarding both buffers and any pending input. It returns '1' or '0'. A
        /// port that is already open is only closed and reopened with its current settings.
        /// </summary>
        private string spustMaster(string com)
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
            // Returns '1' if the port closed and '0' if Close threw, logging either outcome.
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
        /// Writes calibrationfinal to the board and checks that the reply contains 'C' plus that
        /// value. For example, 27 sends 'C27' and needs 'C27' back. If no calibration was accepted,
        /// the value is -1 and 'C-1' is sent.
        /// </summary>
        private bool TestWriteRFcalibration(TreeNode node)
        {
            string valuetowrite = calibrationfinal.ToString();
            string data = function_UCA(UCA_FC.WriteRFCal, valuetowrite);
            string pozadovanaodpoved = "C" + valuetowrite;
            Writelog("Požadovaná odpověď: " + pozadovanaodpoved + ", vyčtená odpoveď: " + data);
            if (data.Contains(pozadovanaodpoved) == false)
            {
                //Nelze zapsat kalibraci chyba
                Writeprotocol("SET", "Save RF Calibration", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RF calibration write failed");
                FormWhatDoNext f = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci",
                                                        "",
                                                        "Ukončit",
                                                        "",
                                                        "",
                                                        Color.LightGreen,
                                                        Color.Salmon,
                                                        Color.Salmon,
                                                        Color.LightGray,
                                                        Color.LightGray);
                f.ShowDialog();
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
        /// With modulation on, measures three adjacent-channel rejections and the transmit emission
        /// above 1 GHz, then checks emission below and above 1 GHz with receive on. Each failure
        /// returns false at once after ShowError and a dialog. The local frekvencefinal and
        /// amplitudefinal hide the fields of the same name, so the calibration results stay
        /// untouched.
        /// </summary>
        private bool TestRFChannelUsage(TreeNode node)
        {
            float frekvencefinal = 0;
            float amplitudefinal = 0;
            //***************************Test RFChannelUsage modulation***************************
            float fstart = 0;
            float PLoone = 0;
            float PHIone = 0;
            float Pone = 0;
            float Poneref = 0;
            float RESone = 0;
            float fstop = 0;
            float PLotwo = 0;
            float PHItwo = 0;
            float Ptwo = 0;
            float Ptworef = 0;
            float REStwo = 0;
            float PLotwofivech = 0;
            float PHItwofivech = 0;
            float Ptwofivech = 0;
            float Ptwofivechref = 0;
            float REStwofivech = 0;

            //***************************Modulation of power source***************************
            string data = function_UCA(UCA_FC.SetRFModulation, "1");
            string pozadovanaodpoved;

            // An unexpected reply to 'X1' fails the step.
            if (data != "X1" + "\r" + "\n" + "X 1" + "\r" + "\n")
            {
                Writelog("Invalid response on Modulation ON, resp: " + data);
                return false;
            }
            else
            {
            //********************************Check of modulation*****************************
            //******************Check of 1x ChannelBW channel separation**********************
            spektrak.SAConfig1chBW();
            // Of the six values, the second, fourth and sixth are used as the low-side, centre and
            // high-side levels in dBm. The first, third and fifth are logged as frequencies.
            spektrak.saGetMax1ChBW(ref fstart, ref PLoone, ref PHIone, ref Pone, ref Poneref, ref RESone);

            Writelog(String.Format("chb 1: ", new object[0]));
            Writelog("Frequency Max Lo      : " + String.Format("{0:N6}", fstart / 1000000) + " MHz");
            Writelog("Level Lo              : " + String.Format("{0:N1}", PLoone) + "dBm");
            Writelog("Level Lo Rel          : " + String.Format("{0:N1}", (PLoone - Pone)) + "dBm");
            Writelog("Frequency Max Center  : " + String.Format("{0:N6}", PHIone / 1000000) + " MHz");
            Writelog("Level Center          : " + String.Format("{0:N1}", (Pone)) + "dBm");
            Writelog("Frequency Max Hi      : " + String.Format("{0:N6}", Poneref / 1000000) + " MHz");
            Writelog("Level Hi              : " + String.Format("{0:N1}", RESone) + "dBm");
            Writelog("Level Hi Rel          : " + String.Format("{0:N1}", (RESone - Pone)) + "dBm");

            // Both side levels must be more than 30 dB below the centre. For example, a centre of
            // 5 dBm with sides at -28 dBm gives -33 and passes.
            if ((RESone - Pone < -30) && (PLoone - Pone < -30))
            {
                Writeprotocol("CHB", String.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", (PLoone - Pone), (RESone - Pone)), "OK");
            }
            else
            {
                Writeprotocol("CHB", String.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", (PLoone - Pone), (RESone - Pone)), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Channel Usage Error");
                FormWhatDoNext f6 = new FormWhatDoNext("Nevyhovuje využitím RF kanálu",
                                                        "",
                                                        "Ukončit",
                                                        "",
                                                        "",
                                                        Color.LightGreen,
                                                        Color.Salmon,
                                                        Color.Salmon,
                                                        Color.LightGray,
                                                        Color.LightGray);
                f6.ShowDialog();
                return false;
            }

            //******************Check of 2x ChannelBW channel separation**********************
            spektrak.SAConfig2chBW();
            spektrak.saGetMax2ChBW(ref fstop, ref PLotwo, ref PHItwo, ref Ptwo, ref Ptworef, ref REStwo);

            Writelog(String.Format("chb 2: ", new object[0]));
            Writelog("Frequency Max Lo      : " + String.Format("{0:N6}", fstop / 1000000) + " MHz");
            Writelog("Level Lo              : " + String.Format("{0:N1}", PLotwo) + "dBm");
            Writelog("Level Lo Rel          : " + String.Format("{0:N1}", (PLotwo - Ptwo)) + "dBm");
            Writelog("Frequency Max Center  : " + String.Format("{0:N6}", PHItwo / 1000000) + " MHz");
            Writelog("Level Center          : " + String.Format("{0:N1}", (Ptwo)) + "dBm");
            Writelog("Frequency Max Hi      : " + String.Format("{0:N6}", Ptworef / 1000000) + " MHz");
            Writelog("Level Hi              : " + String.Format("{0:N1}", REStwo) + "dBm");
            Writelog("Level Hi Rel          : " + String.Format("{0:N1}", (REStwo - Ptwo)) + "dBm");

            // The 2x channel-bandwidth check needs both sides more than 36 dB below the centre.
            if ((REStwo - Ptwo < -36) && (PLotwo - Ptwo < -36))
            {
                Writeprotocol("CHB", String.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (PLotwo - Ptwo), (REStwo - Ptwo)), "OK");
            }
            else
            {
                Writeprotocol("CHB", String.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (PLotwo - Ptwo), (REStwo - Ptwo)), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Channel Usage Error");
                FormWhatDoNext f6 = new FormWhatDoNext("Nevyhovuje využitím RF kanálu",
                                                        "",
                                                        "Ukončit",
                                                        "",
                                                        "",
                                                        Color.LightGreen,
                                                        Color.Salmon,
                                                        Color.Salmon,
                                                        Color.LightGray,
                                                        Color.LightGray);
                f6.ShowDialog();
                return false;
            }
            //******************Check of 5x ChannelBW channel separation**********************
            spektrak.SAConfig5chBW();
            // This sweep also fills the spectrogram field, which CreateSpectrogram overwrites when
            // node 7 runs. The pass rule is the same 36 dB as for 2x.
            spektrak.saGetMax5ChBW(ref fstart, ref PLotwofivech, ref PHItwofivech, ref Ptwofivech, ref Ptwofivechref, ref REStwofivech, ref spectrogram);

            Writelog(String.Format("chb 5: ", new object[0]));
            Writelog("Frequency Max Lo      : " + String.Format("{0:N6}", fstart / 1000000) + " MHz");
            Writelog("Level Lo              : " + String.Format("{0:N1}", PLotwofivech) + "dBm");
            Writelog("Level Lo Rel          : " + String.Format("{0:N1}", (PLotwofivech - Ptwofivech)) + "dBm");
            Writelog("Frequency Max Center  : " + String.Format("{0:N6}", PHItwofivech / 1000000) + " MHz");
            Writelog("Level Center          : " + String.Format("{0:N1}", (Ptwofivech)) + "dBm");
            Writelog("Frequency Max Hi      : " + String.Format("{0:N6}", Ptwofivechref / 1000000) + " MHz");
            Writelog("Level Hi              : " + String.Format("{0:N1}", REStwofivech) + "dBm");
            Writelog("Level Hi Rel          : " + String.Format("{0:N1}", (REStwofivech - Ptwofivech)) + "dBm");

            if ((REStwofivech - Ptwofivech < -36) && (PLotwofivech - Ptwofivech < -36))
            {
                Writeprotocol("CHB", String.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (PLotwofivech - Ptwofivech), (REStwofivech - Ptwofivech)), "OK");
            }
            else
            {
                Writeprotocol("CHB", String.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (PLotwofivech - Ptwofivech), (REStwofivech - Ptwofivech)), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Channel Usage Error");
                FormWhatDoNext f6 = new FormWhatDoNext("Nevyhovuje využitím RF kanálu",
                                                        "",
                                                        "Ukončit",
                                                        "",
                                                        "",
                                                        Color.LightGreen,
                                                        Color.Salmon,
                                                        Color.Salmon,
                                                        Color.LightGray,
                                                        Color.LightGray);
                f6.ShowDialog();
                return false;
            }
            //******************Check of emission************************
            spektrak.SAConfigEmissionHB();
            spektrak.saGetMaxEmissionHB(ref frekvencefinal, ref amplitudefinal);

            Writelog(String.Format("emission > 1 GHz: ", new object[0]));
            Writelog("Frequency Max         : " + String.Format("{0:N6}", frekvencefinal / 1000000) + " MHz");
            Writelog("Level                 : " + String.Format("{0:N1}", amplitudefinal) + "dBm");

            // Absolute limit: the strongest emission above 1 GHz while transmitting must be below
            // -30 dBm.
            if (amplitudefinal < (-30))
            {
                Writeprotocol("TXE", String.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvencefinal / 1000000, amplitudefinal), "OK");
            }
            else
            {
                Writeprotocol("TXE", String.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvencefinal / 1000000, amplitudefinal), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Tx Emission Error");
                FormWhatDoNext f6 = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při vysílání ",
                                                        "",
                                                        "Ukončit",
                                                        "",
                                                        "",
                                                        Color.LightGreen,
                                                        Color.Salmon,
                                                        Color.Salmon,
                                                        Color.LightGray,
                                                        Color.LightGray);
                f6.ShowDialog();
                return false;
            }
            }

            //***************************Modulation off***************************
            data = function_UCA(UCA_FC.SetRFModulation, "0");
            // Modulation is switched off with the same echo-and-answer check, and a wrong reply is
            // only logged.
            pozadovanaodpoved = "X0" + "\r" + "\n" + "X 0" + "\r" + "\n";
            if (data != pozadovanaodpoved)
            {
                Writelog("ERROR command X0");
            }
            //********************************************************************************
            //******************************Manual Tx*****************************************
            data = function_UCA(UCA_FC.SetRFRx, "1");
                // Receive mode must answer 'F1', CRLF, 'F 1', CRLF. Otherwise the step fails.
                if (data != "F1" + "\r" + "\n" + "F 1" + "\r" + "\n")
                {
                    Writelog("Invalid response on Rx ON, resp: " + data);
                    return false;
                }
                else
                {
                    //********************************************************************************
                    //******************************Charakter emission*****************************************
                    spektrak.SAConfigEmissionLB();
                    spektrak.saGetMaxEmissionLB(ref frekvencefinal, ref amplitudefinal);
                    Writelog(String.Format("emission < 1 GHz: ", new object[0]));
                    Writelog("Frequency Max         : " + String.Format("{0:N6}", frekvencefinal / 1000000) + " MHz");
                    Writelog("Level                 : " + String.Format("{0:N1}", amplitudefinal) + "dBm");
                    // The receive limits are -57 dBm below 1 GHz and, further down, -47 dBm above
                    // 1 GHz.
                    if (amplitudefinal < (-57))
                    {
                        Writeprotocol("RXE", String.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", frekvencefinal / 1000000, amplitudefinal), "OK");
                    }
                    else
                    {
                        Writeprotocol("RXE", String.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", frekvencefinal / 1000000, amplitudefinal), "ERROR");
                        node.BackColor = Color.Red;
                        node.Checked = false;
                        ShowError("Rx Emission Error");
                        FormWhatDoNext f6 = new FormWhatDoNext("Nevyhovuje emisema pod 1 GHz při příjmu",
                                                                "",
                                                                "Ukončit",
                                                                "",
                                                                "",
                                                                Color.LightGreen,
                                                                Color.Salmon,
                                                                Color.Salmon,
                                                                Color.LightGray,
                                                                Color.LightGray);
                        f6.ShowDialog();
                        return false;
                    }
                    spektrak.SAConfigEmissionHB();
                    spektrak.saGetMaxEmissionHB(ref frekvencefinal, ref amplitudefinal);

                    Writelog(String.Format("emission > 1 GHz: ", new object[0]));
                    Writelog("Frequency Max         : " + String.Format("{0:N6}", frekvencefinal / 1000000) + " MHz");
                    Writelog("Level                 : " + String.Format("{0:N1}", amplitudefinal) + "dBm");

                    if (amplitudefinal < (-47))
                    {
                        Writeprotocol("RXE", String.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvencefinal / 1000000, amplitudefinal), "OK");
                    }
                    else
                    {
                        Writeprotocol("RXE", String.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvencefinal / 1000000, amplitudefinal), "ERROR");
                        node.BackColor = Color.Red;
                        node.Checked = false;
                        ShowError("Rx Emission Error");
                        FormWhatDoNext f6 = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při příjmu ",
                                                                "",
                                                                "Ukončit",
                                                                "",
                                                                "",
                                                                Color.LightGreen,
                                                                Color.Salmon,
                                                                Color.Salmon,
                                                                Color.LightGray,
                                                                Color.LightGray);
                        f6.ShowDialog();
                        return false;
                    }
                }

            // Drains whatever the board has sent since the last command, before 'F0' is issued.
            string data1 = STLinkport.ReadExisting();
            //Vypnuti platy
            data = function_UCA(UCA_FC.SetRFRx, "0");
                // Receive is switched off. The reply is only logged, and the method still returns
                // true.
                if (data != "F0" + "\r" + "\n" + "F 0" + "\r" + "\n")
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
        /// Asks the server to allocate an RF address, writes it to the board as a decimal number,
        /// and pairs the address with the board on the server once the board echoes it.
        /// </summary>
        private bool SETRFAddress(TreeNode node)
        {

            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_rf-addr&id_vyrobku=" + FormStart.moduleID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(';');

            // The first reply line must contain 'OK'. The address is the field after the first
            // ';'.
            if (rozdelenaradka[0].Contains("OK"))
            {
                // For example, a reply of 'OK;0x1A2B' gives RFaddress '1A2B' for the log and the
                // pairing request. Convert.ToInt32 with base 16, which accepts the 0x prefix,
                // gives '6699' for the board.
                RFaddress = rozdelenaradka[1].Replace("0x", "").Replace("0X", "");
                string RFaddressconv = Convert.ToString(Convert.ToInt32(rozdelenaradka[1], 16), 10);
                Writelog("Get RFaddres : " + RFaddress);
                Writelog("Converted RFaddres : " + RFaddressconv);

                // Both buffers are discarded, so the drain inside WriteSN starts empty and the
                // reply belongs to this command.
                STLinkport.DiscardInBuffer();
                STLinkport.DiscardOutBuffer();
                string data = function_UCA(UCA_FC.WriteSN,RFaddressconv);
                string pozadovanaodpoved = "S" + RFaddressconv;
                Writelog("Požadovaná odpověď: " + pozadovanaodpoved);
                Writelog("Vyčtená odpoveď   : " + data);
                // In the example the reply must contain 'S6699'. Only then is the pairing request
                // sent, with the address in its 0x form.
                if (data.Contains(pozadovanaodpoved))
                {
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_rf-addr&vyrobni_cislo_dps=" + DPSmainserialnumber + "&rf-addr=0x" + RFaddress, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(';');
                    if (rozdelenaradka[0].Contains("OK"))
                    {
                        Writeprotocol("SET", "Set RFaddress: 0x" + RFaddress, "OK");
                        return true;
                    }
                    else
                    {
                        // A failed pairing returns false without calling ShowError here. Test
                        // calls it.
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
                    FormWhatDoNext f6 = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.",
                                                        "",
                                                        "Ukončit",
                                                        "",
                                                        "",
                                                        Color.LightGreen,
                                                        Color.Salmon,
                                                        Color.Salmon,
                                                        Color.LightGray,
                                                        Color.LightGray);
                    f6.ShowDialog();
                    return false;
                }

            }
            else
            {
                // An allocation reply without 'OK' returns false with only a log line. Test then
                // shows the error.
                Writelog("RFaddres not generated.\r\n" + rozdelenaradka[0]);
                return false;
            }
        }

        /// <summary>
        /// CreateSpectrogramSA44A
        /// </summary>
        /// <param name="node"></param>
        private void CreateSpectrogram(TreeNode node)
        {
            Writelog("Vytváření spektrogramu...");
            // The node is unchecked before the sweep, so the step runs only once. Its colour
            // records the outcome.
            node.Checked = false;

            //SPEKTROGRAM
            if (spektrak.Spektrum(ref spectrogram, center, span, RBW))
            {
                Writelog("Vytvoření spektrogramu - OK");
                Writelog("Odesílání spektrogramu...");

                // The server evaluates the sweep. Any reply containing 'OK' passes, and the reply
                // text becomes the status in the protocol.
                string Hodnoceni = SERVER.SENDSPECTROGRAM(DPSmainserialnumber, "spektrogram", String.Join("\n", spectrogram), center, span, RBW, mode);

                if (Hodnoceni.Contains("OK"))
                {
                    Writelog("Vyhodnocení spektrogramu " + Hodnoceni);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", Hodnoceni);
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writelog("Vyhodnocení spektrogramu " + Hodnoceni);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", Hodnoceni);
                    ShowError("Vyhodnocení spektrogramu " + Hodnoceni);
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
        /// Turns channel 1 on, waits 2 s for the board to settle and reads its power. A value with
        /// 0.5 W &lt; P &lt; 1.6 W passes, for example 1.2 W. Channel 1 stays on for the steps that
        /// follow.
        /// </summary>
        private void MinPowerTest(TreeNode node)
        {
            RIGOLDP832A.writeLine(":OUTP CH1,ON");
            System.Threading.Thread.Sleep(2000);
            RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
            double power = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));

            if ((power > 0.5) && power < 1.6)
            {
                Writelog("Min power(5V DC):  " + power.ToString() + "W");
                Writeprotocol("PWR", "Min power (5V DC): " + power.ToString() + "W", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writeprotocol("PWR", "Min power (5V DC): " + power.ToString() + "W", "ERROR");
                ShowError("Min power (5V DC):  " + power.ToString() + "W \t\t|BAD|");
                node.BackColor = Color.Red;
                node.Checked = false;
            }
            //Čekat na zhsostup fw
            Writelog("Wait for start module...");
            // A fixed 1 s wait for the board's firmware to start before the next step.
            System.Threading.Thread.Sleep(1000);
        }

        /// <summary>
        /// Acts only when FindFWs has loaded the firmware table. It then asks the server to release
        /// the board for programming and uploads position 'U1'.
        /// </summary>
        private void UploadFWMain(TreeNode node)
        {
            if (FindFWs(FormStart.moduleID)) //find FW
            {
                //update desky do stavu k programování
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("Uvolnit DPS k programování?");
                // The release reply's first line must contain 'OK'. Otherwise ShowError stops the
                // run before any upload.
                if (datafromserver[0].Contains("OK") && datafromserver[0] != null)
                {
                    Writelog("DPS uvolněna k programování." + datafromserver[0]);

                    //Připojit konektor
                    Writelog("Programmer adapter connected to processor.");

                    //Programovat příslušný procesor
                    System.Threading.Thread.Sleep(1000);
                    UploadChip("U1", node);
                    Writelog("Programmer adapter disconnected ...");

                    //Čekání na naběhnutí FW
                    Writelog("Wait for start module...");
                    
                    // Waits 4 s for the new firmware to start before the next step.
                    System.Threading.Thread.Sleep(4000);
                }
                else
                {
                    Writelog("DPS neuvolněna k programování.");
                    ShowError("DPS neuvolněna k programování.");
                }
                treeView1.Refresh();
                System.Windows.Forms.Application.DoEvents();
                return;
            }
        }

        /// <summary>
        /// Loads the product's firmware list into FormStart.FW. The first reply line is cleared as
        /// a header and skipped, so a header and two rows give a 2 x 6 table. A reply of one line
        /// means no firmware and fails through ShowError.
        /// </summary>
        private bool FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";
                int i = 0;
                FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 6];
                foreach (string s in datafromserver)
                {
                    if (s != "")
                    {
                        rozdelenaradka = s.Split(';');
                        // Reply field 4 fills column 0, the value that UploadChip compares with
                        // 'U1', 'U1a' and so on. Field 3 is the processor text and field 2 the
                        // firmware path with '/' turned into '\'.
                        FormStart.FW[i, 0] = rozdelenaradka[4]; //Status
                        FormStart.FW[i, 1] = rozdelenaradka[3]; //Procesor
                        FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\"); //Link_fw
                        FormStart.FW[i, 3] = rozdelenaradka[0]; //id FW
                        FormStart.FW[i, 4] = rozdelenaradka[6]; //Osazena deska
                        FormStart.FW[i, 5] = rozdelenaradka[5]; //ID osazene desky
                        // DPSname and DPSID end up taken from the last row. DPSname is printed on
                        // the label.
                        DPSname = rozdelenaradka[6];
                        DPSID = rozdelenaradka[5];
                        Writelog("Nalezený FW #" + i + ": " + rozdelenaradka[2].Replace(" / ", "\\"));
                        i++;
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

        /// <summary>
        /// UploadJLINK
        /// </summary>
        /// <param name="oznaceniprocesoru"></param>
        /// <returns></returns>
        public int UploadJLINK(string oznaceniprocesoru)
        {
            JLINK j = new JLINK();
            // Finds the firmware for the processor with the '/RT_BOOTLDR/' filter. A *.jflash
            // project must also exist in the same folder, and the first match is used.
            j.FoundFW(oznaceniprocesoru, "/RT_BOOTLDR/");
            string sourcedir = Path.GetDirectoryName(j.lastfirmware);
            string[] txtList = Directory.GetFiles(sourcedir, "*.jflash");
            string project= "";
            //Otestovat zda projekt existuje

            if (txtList.Length==0)
            {
                Writelog("Nebyl nalezen projekt ve složce " + sourcedir);
                return 0;
            }
            else
            {
                project = Path.GetFileName(txtList[0]);
                Writelog("Byl nalezen projekt." + project);
                // Copies both the firmware and the project to the temp folder and runs the upload
                // from there at address 0x60000000. Exit code 0 returns 1.
                File.Copy(j.lastfirmware, "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(j.lastfirmware),true);
                File.Copy(txtList[0], "C:\\Pracovni\\AT\\Tempfiles\\" + project, true);
                j.UploadCMD("C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(project), "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(j.lastfirmware), ("0x60000000"));
                Writelog("Jlink exit code: " + j.exitcode.ToString());
                if (j.exitcode == 0)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Resets every node to checked and grey, then asks the server for product parameter 107.
        /// </summary>
        private void FindPeriferie(string idvyrobku)
        {
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = true;
                node.BackColor = System.Drawing.Color.LightGray;
            }
            treeView1.SelectedNode = null;
            treeView1.Refresh();
            
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + idvyrobku + "&id_param=107","").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None); 
            Writelog("Obsahuje periferii radio - " + datafromserver[0]);
            // If the first reply line lacks 'error', nodes 2 to 9 stay checked, from the
            // bootloader through the final firmware. Otherwise they are unchecked, which leaves
            // idle power, main firmware, label and node 11 checked.
            if (datafromserver[0].Contains("error") == false)
            {
                treeView1.Nodes[2].Checked = true;
                treeView1.Nodes[3].Checked = true;
                treeView1.Nodes[4].Checked = true;
                treeView1.Nodes[5].Checked = true;
                treeView1.Nodes[6].Checked = true;
                treeView1.Nodes[7].Checked = true;
                treeView1.Nodes[8].Checked = true;
                treeView1.Nodes[9].Checked = true;

            }
            else
            {
                treeView1.Nodes[2].Checked = false;
                treeView1.Nodes[3].Checked = false;
                treeView1.Nodes[4].Checked = false;
                treeView1.Nodes[5].Checked = false;
                treeView1.Nodes[6].Checked = false;
                treeView1.Nodes[7].Checked = false;
                treeView1.Nodes[8].Checked = false;
                treeView1.Nodes[9].Checked = false;
            }
        }

        /// <summary>
        /// Gets the board's MAC from the server record, or has the server allocate one. Any
        /// exception along the way marks the step failed through ShowError.
        /// </summary>
        private bool setMAC(TreeNode node)
        {
            mac = "";
            try
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // The record is on the second reply line. A reply with fewer than two lines
                // throws, which leads to the catch.
                rozdelenaradka = datafromserver[1].Split(';'); 
                Writelog("Data z managementu: " + datafromserver[1]);
                // An existing MAC is taken from field 7 when the record has exactly 8 fields and
                // that field is non-empty and holds no 'RF'. The MAC is the part before '~', so
                // 'abc~def' gives 'abc'. Otherwise the server allocates a new one and its whole
                // reply is used.
                if (rozdelenaradka.Length == 8 && rozdelenaradka[7] != "" && !rozdelenaradka[7].Contains("RF"))
                {
                    string[] rozdelenaradka2 = rozdelenaradka[7].Split('~');
                    mac = rozdelenaradka2[0];
                    Writelog("DPS: " + DPSmainserialnumber + " Již obsahuje MAC adresu: " + mac);
                }
                else
                {
                    mac = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_vyrobku=" + FormStart.moduleID, "");
                    Writelog(" Pro DPS: " + DPSmainserialnumber + " byla vygenerována nová mac adresa: " + mac);
                }
                Writelog("Proběhlo přidělení mac adresy: " + mac);
                node.Checked = false;
                node.BackColor = Color.LightGreen;
                return true;
            }
            catch
            {
                Writelog("Nepodařilo se nastavit MAC!");
                ShowError("Nepodařilo se nastavit MAC!");
                node.Checked = false;
                node.BackColor = Color.Red;
                return false;
            }
        }

    }
}
