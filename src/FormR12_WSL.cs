/*
 * Runs a production test for one circuit board at a time. Start loops over boards: it resets the
 * step tree and the protocol, sets up the SCPI power source, reads the board serial from a QR
 * dialog and asks for the board to be placed in the fixture. Test then runs each checked tree node
 * in fixed index order: firmware uploads chosen by reflection, RF calibration against the spectrum
 * analyser, channel-usage and emission checks, DALI, RF address, power mode and the label. EndTest
 * sends the protocol and log to the server and switches the outputs off. Every device command and
 * reply shares the one serial port STLinkport. The error flag makes ShowError act once per run and
 * unchecks every node, so later steps skip.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using scpioverlan;
using Modbus_Poll_CS;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace AutoTester3
{
    public partial class FormR12_WSL : Form
    {
        /// <summary>
        /// Set to true by the first ShowError of a run and reset by Test. While true, further
        /// ShowError calls do nothing. It is also sent with the protocol and the log in EndTest.
        /// </summary>
        bool error;
        /// <summary>
        /// Scanned board serial from the QR dialog. It is used as the key in server requests, on
        /// labels and in protocol lines.
        /// </summary>
        string DPSmainserialnumber;
        /// <summary>
        /// DPSname and DPSID are filled by FindFWs from columns 6 and 5 of the firmware rows, so
        /// the last non-empty row wins. DPSID goes into the availability query in UploadChip, and
        /// DPSname goes onto the label.
        /// </summary>
        string DPSname;
        string DPSID;
        /// <summary>
        /// Sent as id_adresace in the CreateLabel request.
        /// </summary>
        string addressID;
        /// <summary>
        /// FWNAME and FWID grow by one comma-terminated entry per successful upload and are cleared
        /// on every Start pass. For example, uploads with ids 12 and 15 give FWID "12,15,".
        /// </summary>
        string FWNAME;
        string FWID;
        /// <summary>
        /// RF address in hex digits with any 0x or 0X prefix removed, as returned by the server in
        /// SETRFAddress.
        /// </summary>
        string RFaddress;
        /// <summary>
        /// Scratch arrays shared by the server calls: datafromserver holds a reply split into
        /// lines, and rozdelenaradka holds one line split on ';'. Each call overwrites them.
        /// </summary>
        string[] datafromserver;
        string[] rozdelenaradka;

        FindSettings findsetting = new FindSettings();
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        /// <summary>
        /// Wraps the HTTP-style queries whose first reply line decides success in FindFWs,
        /// UploadChip, SETRFAddress, CreateLabel and CreateSpectrogram.
        /// </summary>
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Serial link to the board under test. Every device command from Write_UCA, plus the boot
        /// and test status text read in Test, goes through this one port.
        /// </summary>
        SerialPort STLinkport = new SerialPort();
        /// <summary>
        /// LAN SCPI connection to the power source. Channel 1 feeds the board and channel 2 is used
        /// for the DALI test.
        /// </summary>
        LANSCPI RIGOLDP832A = new LANSCPI();
        private modbus MODBUSMASTER = new modbus();
        ushort[] values = new ushort[1];

        /// <summary>
        /// Spectrogram sweep parameters, in hertz. Center 2,012,500,000 with span 3,975,000,000
        /// covers 25 MHz to 4,000 MHz, because half the span is 1,987.5 MHz. They are sent to the
        /// server with the data, together with mode.
        /// </summary>
        private double center = 2012500000;
        private double span = 3975000000;
        private double RBW = 100000;
        private string mode = "rx";

        string RDP = "";

        /// <summary>
        /// Filled by reference from the spectrum analyser, either in saGetMax5ChBW or in Spektrum,
        /// and sent as text by CreateSpectrogram.
        /// </summary>
        private float[] spectrogram = null;

        private delegate void BarCodeEnd();
        sadev.SAdev spektrak = new sadev.SAdev();

        /// <summary>
        /// Holds the most recent reply text read by the register, calibration, DALI and
        /// serial-number helpers.
        /// </summary>
        private string pom1 = "";
        /// <summary>
        /// Best calibration found by TestRFCalibrate. The starting values -1 and -200 dBm remain if
        /// no measurement ever improves on the starting difference. TestWriteRFcalibration writes
        /// calibrationfinal to the board.
        /// </summary>
        private float frekvencefinal = 0f;
        private int calibrationfinal = -1;
        private float amplitudefinal = -200f;

        /// <summary>
        /// Opens the serial port before the form loads. An exception from SerialPort.Open, such as
        /// a missing port, escapes the constructor.
        /// </summary>
        public FormR12_WSL()
        {
            InitializeComponent();
            OpenCommunicationwithmodule();
        }

        /// <summary>
        /// Runs the per-board loop inside the form's Load handler. The goto labels rescan after a
        /// bad QR read or after the operator chooses to test the next board.
        /// </summary>
        private void Start()
        {
            // Counts unreadable scans. The board gets three scan attempts before the form closes.
            int nerozpoznano = 0;
        L0:
            BtInfo.Visible = false;
            FWID = "";
            FWNAME = "";

            // Only the protocol is reset on each pass; the log text keeps growing across boards.
            CreateProtokol();

            // Rechecks and greys every node so each board starts with the full step list. Test
            // unchecks nodes as they finish or fail.
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = true;
                node.BackColor = Color.LightGray;
            }
            treeView1.SelectedNode = null;
            treeView1.Refresh();
            Text = FormStart.moduleNAME;
            findpic.FIND("automat", splitContainer5.Panel2, Name);
            // The power source must be configured before anything is powered. If it cannot be
            // connected, the form shows a message and closes.
            try { StartTestRigol(); }
            catch (Exception ex) { MessageBox.Show("Power source RigolDP832 not connected!\r\n" + ex.Message); Close(); return; }

            // Clearing this first means a cancelled scan leaves null rather than the previous
            // board's code.
            FormStart.qrcode = null;

            FormQRCode qr = new FormQRCode("Načti DPS");
            qr.ShowDialog();

            DPSmainserialnumber = FormStart.qrcode;
            // Pads the code to six digits for the protocol: "123" becomes "000123", and a null
            // code is logged as "000000".
            Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6,'0'));

            // Trace: the first failure raises the counter from 0 to 1 and rescans, the second from
            // 1 to 2 and rescans, and on the third the counter is 2, which is not below 2, so the
            // form closes.
            if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000")
            {
                if (nerozpoznano < 2)
                {
                    nerozpoznano++;
                    goto L0;
                }
                Close();
                return;
            }
            else
            {
                // Integer division rounds the module id down to the thousand for a folder name:
                // 1234 gives 1000. Convert.ToInt16 throws if moduleID is not a number up to 32767.
                int slozka = Convert.ToInt16(FormStart.moduleID) / 1000 * 1000;
                string image = @"L:\WORK-Elektro\ISO\VYROBKY\" + slozka + @"\PN" + FormStart.moduleID + @"\automat\02_dip_switch_2_on.jpg";
                // FormWhatDoNext reports the button pressed through FormStart.returnvalue, which
                // the switch below reads.
                FormWhatDoNext insert = new FormWhatDoNext("Vložte DPS do fixtury.", "","", "DPS vložena", "Zavřít", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                insert.ShowDialog();
                // Choices 1 to 3 all run the test, 4 clears the work mode and closes, and 5 does
                // nothing.
                switch (FormStart.returnvalue)
                {
                    case 1:
                    case 2:
                    case 3:
                        Test();   
                        break;
                    case 4:
                        FormStart.work = "";
                        Close();
                        break;
                    case 5:
                        break;
                }
            }

            // Test ends with EndTest's own dialog, which overwrites FormStart.returnvalue. These
            // checks therefore act on that second answer: 1 scans the next board, 2 closes with
            // the work mode set to "mechanical", 3 closes, and 4 only clears the work mode.
            if (FormStart.returnvalue == 1) goto L0;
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
            if (FormStart.returnvalue == 4) FormStart.work = "";
        }
        /// <summary>
        /// Runs the steps in node index order, each gated by its node's Checked flag. Node indices,
        /// not node texts, choose the steps. Because ShowError unchecks all nodes, the steps after
        /// the first reported error are skipped, but EndTest still runs.
        /// </summary>
        private void Test()
        {
            // Records one more use of this fixture on the server before any step.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            // Cleared so the first failure of this board gets the error dialog.
            error = false;

            //Nahraj FW
            if (treeView1.Nodes[0].Checked)
            {
                // Channel 1 was set to 24 V in StartTestRigol. Start checks every node, so this
                // step runs first in each run and loads the firmware table in FormStart.FW that
                // the later UploadChip calls read.
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                System.Threading.Thread.Sleep(1000);
                FindFWs(FormStart.moduleID);
                Writelog("UploadChip FW - bootloader");
                // "U1a" is matched against the designation column of the firmware table.
                UploadChip("U1a",treeView1.Nodes[0]);

                // Power-cycles the board, then reads whatever it has printed on the serial port. A
                // missing "RUN" is not logged as an error and does not stop the test.
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                System.Threading.Thread.Sleep(2000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Thread.Sleep(2000);
                string data = STLinkport.ReadExisting();  
                if (data.Contains("RUN")) Writelog("Bootloader RUN - OK");
            }
            //Nahraj FW TEST
            if (treeView1.Nodes[1].Checked)
            {
                // After the upload the board is power-cycled twice with 3 s waits before the port
                // is read for "READY". As with the bootloader, the text is only logged.
                Writelog("UploadChip FW - test");
                UploadChip("U1b", treeView1.Nodes[1]);
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                Thread.Sleep(3000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Writelog("cekam 3 s");
                Thread.Sleep(3000);
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                Thread.Sleep(3000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Writelog("cekam 3 s");
                Thread.Sleep(3000);
                string data = STLinkport.ReadExisting();
                if (data.Contains("READY")) Writelog("Test aplication READY - OK");
            }
            // Spektrograf init
            if (treeView1.Nodes[2].Checked)
            {
                // Retries the analyser connection up to three times. Only the first ShowError
                // shows a dialog, and that call has already unchecked every node. The calibration
                // runs only after a successful connect and configuration, and it colours its node
                // itself.
                int nerozpoznano = 0;
            tryagain:
                Writelog("SA44A init");

                if (!spektrak.Connect())
                {
                    ShowError("Not possible connect spectrum analyser!");
                    nerozpoznano++;
                    if (nerozpoznano < 3)
                    {
                        goto tryagain;
                    }
                }
                else
                {
                    Writelog("Spectrum analyser found: " + spektrak.DevInfo());

                    if (!spektrak.SAConfig())
                    {
                        Writelog("ERROR not possible configure spectrum analyser");
                        ShowError("Not possible configure spectrum analyser!");
                    }
                    else
                    {
                        TestRFCalibrate(treeView1.Nodes[2]);
                    }
                }
            }

            // Uses the calibrationfinal value left by the calibration step.
            if (treeView1.Nodes[3].Checked)
            {
                // TestWriteRFcalibration already colours the node and calls ShowError on failure,
                // so the ShowError below does nothing then.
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
                // Depending on the failure, TestRFChannelUsage may already have called ShowError.
                // Its early returns on a bad echo reach ShowError only here.
                if (TestRFChannelUsage(treeView1.Nodes[4]))
                {
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.Red;
                    ShowError("TestRFChannelUsage - ERROR");
                }
            }

            if (treeView1.Nodes[5].Checked)
            {
                // Selecting the node highlights the running step; CreateSpectrogram sets the
                // colour.
                treeView1.SelectedNode = treeView1.Nodes[5];
                CreateSpectrogram(treeView1.Nodes[5]);
            }

            if (treeView1.Nodes[6].Checked)
            {
                // TestDALI colours its node and reports its own error; the result is not used
                // here.
                TestDALI(treeView1.Nodes[6]);
            }

            if (treeView1.Nodes[7].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[7];
                // SETRFAddress colours the node red only when the serial-number write fails. The
                // colours set here cover all of its outcomes.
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
            }

            // Node 8's colour is set from the result. On failure, LowPowerMode has already called
            // ShowError with the measured power.
            if (treeView1.Nodes[8].Checked)
            {
                if (LowPowerMode(treeView1.Nodes[7]))
                {
                    treeView1.Nodes[8].Checked = false;
                    treeView1.Nodes[8].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[8].Checked = false;
                    treeView1.Nodes[8].BackColor = Color.Red;
                }
            }
            //Nahraj FW FINAL
            if (treeView1.Nodes[9].Checked)
            {
                Writelog("UploadChip FW - final");
                UploadChip("U1c", treeView1.Nodes[9]);
            }

            // Vytiskni a nalepi stitek
            if (treeView1.Nodes[10].Checked)
            {
                // Registers the uploaded firmware with the server and may print the label.
                // DoEvents lets the tree repaint the new colour before EndTest's dialog.
                CreateLabel(FormStart.moduleID, treeView1.Nodes[10]);
                treeView1.Refresh();
                System.Windows.Forms.Application.DoEvents();        
            }
            // Konec testu
            EndTest();

            treeView1.Refresh();
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Sends the protocol and the log with the current error flag, releases the analyser and
        /// switches both power channels off before asking how to continue. The answer stays in
        /// FormStart.returnvalue for Start.
        /// </summary>
        private void EndTest()
        {
            //odeslani protokolu a logu na server
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
            spektrak.Close();

            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            RIGOLDP832A.writeLine(":OUTP CH2,OFF");

            FormWhatDoNext zavritokno = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            zavritokno.ShowDialog();
        }








        /// <summary>
        /// Sends the board serial, order item, address id, fixture id from the "Kazeta" setting,
        /// user and the uploaded firmware ids to the server. The label is offered only when the
        /// first reply line is exactly "OK;" followed by the serial.
        /// </summary>
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            // The trailing comma is removed from FWID: "12,15," is sent as "12,15". An empty FWID
            // is sent as is, because Remove would throw on an empty string.
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID), "").Split(new string[]{"\r\n", "\n"}, StringSplitOptions.None);

            //Vytisknout stitek
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");
                DialogResult vytiskstitek = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Chcete vytisknout označovací štítek?\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                if (vytiskstitek == DialogResult.Yes)
                {
                    string vyrobek = "Otestovano na: " + FormStart.kazetaNAME;
                    string idprinta = "PN: " + FormStart.moduleID;
                    // The firmware list is shortened by removing the fixed root folder and the
                    // production subfolder from every path in FWNAME before it goes on the label.
                    string poznamka = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FWNAME.Replace(@"L:\WORK-Elektro\ISO\FW\", "").Replace(@"VYROBA\", "");
                    string prijmeni = FormStart.uzivatelJmeno;
                    string datum = System.DateTime.Now.ToString();
                    string sn = DPSmainserialnumber;
                    string snbarcode = DPSmainserialnumber;
                    string statuskod = "TESTED";
                    string pocet = "1";
                    string printername = FormStart.printerNAME;

                    PrintLabelviamng vytiskstitkunalepit = new PrintLabelviamng();
                    vytiskstitkunalepit.Print(vyrobek, idprinta, poznamka, prijmeni, datum, sn, snbarcode, statuskod, pocet, printername);
                    // The node turns green only when a label was printed; declining leaves it
                    // grey.
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    node.BackColor = Color.LightGray;

                }
            }
            else
            {
                // The reply's first line is shown and logged as an ERROR, but ShowError is not
                // called and the node colour is left unchanged.
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
            }
        }

        /// <summary>
        /// Reports the first failure of a run. It offers an error label (choice 1), no label
        /// (choice 3) or the defect list (choice 4), then writes the protocol line, emails the
        /// whole log, unchecks every node so later steps skip, and sets error. Later calls in the
        /// same run return at once.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (error == false)
            {
                FormWhatDoNext showerror = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                showerror.ShowDialog();
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            // Padding to 130 characters keeps both Substring calls in range:
                            // characters 0–59 go on one label line and 60–129 on the next. Longer
                            // text is cut off at 130. For example, "Calibration Error" (17
                            // characters) fills the first line, and the second is blank.
                            chyba = chyba.PadRight(130, ' ');
                            string sash1text = "ERROR: ";
                            string sash2text = chyba.Substring(0, 60);
                            string sash3text = chyba.Substring(60, 70);
                            string prijmeni = FormStart.uzivatelJmeno;
                            string datum = System.DateTime.Now.ToString();
                            string sn = DPSmainserialnumber;
                            string snbarcode = DPSmainserialnumber;
                            string statuskod = "ERROR";
                            string pocet = "1";
                            string printername = FormStart.printerNAME;

                            PrintLabelviamng vytiskstitknalepit = new PrintLabelviamng();
                            vytiskstitknalepit.Print(sash1text, sash2text, sash3text, prijmeni, datum, sn, snbarcode, statuskod, pocet, printername);
                        break;
                        case 3:
                            break;
                        case 4:
                            AT.FormShowDefects zavady = new AT.FormShowDefects();
                            zavady.ShowDialog();
                            break;
                    }

                // On choice 1 the message was padded above, so this protocol line carries the
                // trailing spaces.
                Writeprotocol("TEST", " ERROR: " + chyba, "");
                email.SEND(FormStart.kazetaNAME, TbLog.Text);
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;                    
                }
                error = true;
            }
        }

        /// <summary>
        /// Asks the server for the product's firmware list and builds FormStart.FW. Each row has
        /// four columns: designation (field 4), processor type (field 3), file path with '/' turned
        /// into '\' (field 2) and firmware id (field 0). A row with fewer than seven ';' fields
        /// throws IndexOutOfRangeException.
        /// </summary>
        private void FindFWs(string moduleid)
        {
                //get FW
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // Blanking the first reply line makes both the row count and the loop skip it.
            datafromserver[0] = "";
            int i = 0;
            // Example: the reply "hdr\r\nrowA\r\nrowB\r\n" splits into "hdr", "rowA", "rowB" and
            // "". After blanking, two lines are non-empty, so the table is 2 by 4.
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];
            foreach (string line in datafromserver)
            {
                if (line != "")
                {
                    rozdelenaradka = line.Split(';');
                    FormStart.FW[i, 0] = rozdelenaradka[4];
                    FormStart.FW[i, 1] = rozdelenaradka[3];
                    FormStart.FW[i, 2] = rozdelenaradka[2].Replace(@"/", @"\");
                    FormStart.FW[i, 3] = rozdelenaradka[0];
                    DPSname = rozdelenaradka[6];
                    DPSID = rozdelenaradka[5];
                    i++;
                }
            }
        }

        /// <summary>
        /// Searches the firmware table for rows whose processor type contains a known type name and
        /// whose designation contains oznaceninaDPS. It checks that the board may be programmed,
        /// then calls the upload method named in PROCESORTYPE column 1 through reflection. The
        /// first upload that returns 1 ends the search.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, TreeNode node)
        {
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int j = 0; j < FormStart.PROCESORTYPE.GetLength(0); j++)
                {
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[j, 0]))
                    {
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                        {
                            string uploadingpassword = FormStart.PROCESORTYPE[j, 1];
                            // An empty method name stops with a message box but no ShowError, so
                            // neither the error flag nor the closing "not found" message is set.
                            if (uploadingpassword == "")
                            {
                                System.Windows.Forms.MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně." , "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                return;
                            }
                            // The server availability check runs only when a QR code is present;
                            // otherwise the upload starts directly.
                            if (FormStart.qrcode != "" && FormStart.qrcode != null)
                            {
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                // Answers "error;1", "error;4" and "error;5" stop the upload with
                                // ShowError. "error;2" and "error;3" let the operator ask the
                                // server to release the board, and declining also ends in
                                // ShowError.
                                if (datafromserver[0].Contains("error;1"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                if (datafromserver[0].Contains("error;2"))
                                {
                                    DialogResult odpoved = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);

                                    if (odpoved == DialogResult.Yes)
                                    {
                                        string[] uvolneni = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                            Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                        // A release reply without "OK" ends the upload through
                                        // ShowError; a reply with "OK" falls through to the upload
                                        // below.
                                        if (uvolneni[0].Contains("OK") == false || uvolneni[0] == null)
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + uvolneni[0]);
                                            return;
                                        }
                                    }
                                    else { ShowError(datafromserver[0].Replace("error;", "")); return; }
                                }
                                else if (datafromserver[0].Contains("error;3"))
                                {
                                DialogResult odpoved = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);

                                    if (odpoved == DialogResult.Yes)
                                    {
                                        string[] uvolneni = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;", ""), "ERROR");
                                        if (uvolneni[0].Contains("OK") == false)
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + uvolneni[0]);
                                            return;
                                        }
                                    }
                                    else { ShowError(datafromserver[0].Replace("error;", "")); return; }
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

                                // Type.GetMethod(string) finds only public methods, so the named
                                // method must be public, take one string and return int, like
                                // UploadSILAB and UploadSTlink. An unknown name gives null, and
                                // Invoke then throws NullReferenceException.
                                Type t = GetType();
                                MethodInfo mi = t.GetMethod(uploadingpassword);
                                if ((int)mi.Invoke(this, new object[] { oznaceninaDPS }) == 1)
                                {
                                    // On success the path and id are added to the comma lists used
                                    // by CreateLabel and the label. The node is closed off and the
                                    // method returns, so at most one matching row is uploaded per
                                    // call.
                                    Writeprotocol("FW", FormStart.FW[i, 2].ToString(), "OK");
                                    FWID = FWID + FormStart.FW[i, 3] + ",";
                                    FWNAME = FWNAME + FormStart.FW[i, 2] + ",";
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                    return;
                                }
                                else
                                {
// A failed upload marks the node red and calls ShowError, but the loop goes on. If no later row
// succeeds, the closing ShowError is ignored because the error flag is already set.
Writeprotocol("FW","FW not uploaded to PCB." + DPSmainserialnumber, "ERROR");
                                    node.BackColor = Color.Red;
                                    node.Checked = false;
                                    ShowError("FW nelze nahrát do DPS" +  DPSmainserialnumber);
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
        /// Uploads the latest firmware for the given processor with SILAB, making up to three
        /// attempts 3 s apart. The firmware is first copied into a local temp folder, overwriting
        /// any earlier copy. It returns 1 when the exit code is 0, which is the value UploadChip
        /// tests for.
        /// </summary>
        public int UploadSILAB(string oznaceniprocesoru)
        {
            int tryes = 2;
            int i = 0;
        // Trace: attempt 1 fails and 1 < 3 retries, attempt 2 fails and 2 < 3 retries, attempt 3
        // fails and 3 < 3 is false, so the error branch runs.
        tryagain:
            i++;
            SILAB UPLOAD = new SILAB();
            UPLOAD.FoundFW(oznaceniprocesoru);
            Writelog("lastFW " + UPLOAD.lastfirmware);
            File.Copy(UPLOAD.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(UPLOAD.lastfirmware), true);
            // The 2 s pause comes between the copy and the upload.
            Thread.Sleep(2000);
            Writelog(@"Copy - C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(UPLOAD.lastfirmware));
            UPLOAD.UploadCMD(findsetting.FindValueOf("SilabUSB"), @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(UPLOAD.lastfirmware));

            if (UPLOAD.exitcode == 0)
            {
                Writelog("Upload processor " + oznaceniprocesoru + " - Exitcode: " + UPLOAD.exitcode + " - OK");
                Writeprotocol("FW", "Upload processor: " + oznaceniprocesoru, "OK");
                return 1;
            }
            else
            {
                if (i < (tryes+1))
                {
                    Thread.Sleep(3000);//3s
                    goto tryagain;
                }
                Writelog("Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + UPLOAD.exitcode + " - ERROR!");
                Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru , "ERROR");
                // Exit codes 1 to 20 each map to their own message. Any other nonzero code shows
                // no dialog, but the method still returns 0.
                if (UPLOAD.exitcode == 0) ShowError("Chyba programování SILAB: No Errors");
                else if (UPLOAD.exitcode == 1) ShowError("Chyba programování SILAB: File name or path Error");
                else if (UPLOAD.exitcode == 2) ShowError("Chyba programování SILAB: Com Port Error");
                else if (UPLOAD.exitcode == 3) ShowError("Chyba programování SILAB: Download Sequence Error");
                else if (UPLOAD.exitcode == 4) ShowError("Chyba programování SILAB: Reset Sequence Error");
                else if (UPLOAD.exitcode == 5) ShowError("Chyba programování SILAB: Device Erase Error");
                else if (UPLOAD.exitcode == 6) ShowError("Chyba programování SILAB: Set Run Mode Error");
                else if (UPLOAD.exitcode == 7) ShowError("Chyba programování SILAB: Error Closing COM Port");
                else if (UPLOAD.exitcode == 8) ShowError("Chyba programování SILAB: Invalid command line options");
                else if (UPLOAD.exitcode == 9) ShowError("Chyba programování SILAB: Invalid Device Number Error (Multi Device only)");
                else if (UPLOAD.exitcode == 10) ShowError("Chyba programování SILAB: Invalid Instruction Register bit Error (Multi Device only)");
                else if (UPLOAD.exitcode == 11) ShowError("Chyba programování SILAB: USB Debug Adapter DLL not found");
                else if (UPLOAD.exitcode == 12) ShowError("Chyba programování SILAB: USB Debug Adapter Error");
                else if (UPLOAD.exitcode == 13) ShowError("Chyba programování SILAB: ConnectUSB Command Failed");
                else if (UPLOAD.exitcode == 14) ShowError("Chyba programování SILAB: Connect comand failed");
                else if (UPLOAD.exitcode == 15) ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnect");
                else if (UPLOAD.exitcode == 16) ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnectUSB");
                else if (UPLOAD.exitcode == 17) ShowError("Chyba programování SILAB: Error getting number of USB Debug adapter devices");
                else if (UPLOAD.exitcode == 18) ShowError("Chyba programování SILAB: USB debug adapter out of range");
                else if (UPLOAD.exitcode == 19) ShowError("Chyba programování SILAB: Error getting USB debug adapter device serial number");
                else if (UPLOAD.exitcode == 20) ShowError("Chyba programování SILAB: Verification error");
                return 0;
            }

        }

        /// <summary>
        /// Uploads the latest firmware for the processor with STLINK in one attempt, with no retry.
        /// The file is copied into the local temp folder and passed with fixed connection and
        /// option strings. It returns 1 for exit code 0 and 0 otherwise, and leaves any error
        /// dialog to UploadChip.
        /// </summary>
        public int UploadSTlink(string oznaceniprocesoru)
        {
            STLINK UPLOAD = new STLINK();
            UPLOAD.FoundFW(oznaceniprocesoru);
            string firmaware = Path.GetDirectoryName(UPLOAD.lastfirmware);
            File.Copy(UPLOAD.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(UPLOAD.lastfirmware), true);
            UPLOAD.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(UPLOAD.lastfirmware), "-c SWD UR -P", "0x08000000 -OB IWDG_SW=0 RDP=0");

            if (UPLOAD.exitcode == 0)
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
        /// The whole board loop runs inside Load, so this handler returns only when the operator
        /// stops. Modal dialogs and the DoEvents calls in Writelog and Writeprotocol keep the
        /// window responsive meanwhile.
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
        /// Starts a new protocol with a header line and the user's name, replacing the previous
        /// board's text.
        /// </summary>
        private void CreateProtokol()
        {
            TbProtokol.Text = "----------------------FUNCTION TEST----------\r\n";
            Writeprotocol("USER", FormStart.uzivatelJmeno, "");
        }

        /// <summary>
        /// Connects to the SCPI power source at the IP in the "RigolDP832AIP" setting on port 5555
        /// and checks its *IDN? answer. It then sets channel 1 to 24 V and channel 2 to 15 V, both
        /// at 0.5 A with the outputs off. A wrong identity only logs and shows a message, and Start
        /// carries on. Connection exceptions reach Start's catch.
        /// </summary>
        private void StartTestRigol()
        {
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            // The short sleeps pace the SCPI commands, one at a time.
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                //NAPAJENI 24V
                RIGOLDP832A.writeLine(":INST CH1"); // vybere kanal 1
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 0.5"); // nastavi proud 500mA
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 24"); // Nastavi napeti 24V
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH1,OFF"); // Vypne vystup kanalu 1
                //NAPAJENI 15V
                RIGOLDP832A.writeLine(":INST CH2"); // vybere kanal 2
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 0.5"); // nastavi proud 500mA
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 15"); // Nastavi napeti 15V
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH2,OFF"); // Vypne vystup kanalu 2
            }
            else
            {
                Writelog("Power source RigolDP832 not connected!");
                MessageBox.Show("Power source RigolDP832 not connected!");
            }
        }

        /// <summary>
        /// Click handler for picture boxes: opens the clicked picture's ImageLocation with its
        /// associated application. Other senders are ignored.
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
        /// Turns CR and LF into spaces so each entry stays on one timestamped line. DoEvents
        /// repaints the form during the long blocking steps.
        /// </summary>
        private void Writelog(string message)
        {
            message = message.Replace("\r", " ").Replace("\n", " ");
            TbLog.Refresh();
            TbLog.AppendText(System.DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Writes one timestamped line to the protocol: "fce: message" is padded with spaces to 60
        /// characters, then followed by "|Status|". For example, "FW: OK" (6 characters) gets 54
        /// spaces. Text longer than 60 gives a negative count, so the loop adds nothing and the
        /// text is not cut.
        /// </summary>
        private void Writeprotocol(string fce,string message, string Status)
        {
            TbLog.Refresh();

            string textzeseznamu = fce + ": " + message;

            int mezery = 60 - textzeseznamu.Length;

            string presahzajistovani = textzeseznamu;

            for (int i = 0; i < mezery; i++)
            {
                presahzajistovani = presahzajistovani + " ";
            }

            TbProtokol.AppendText(System.DateTime.Now.ToString() + " " + presahzajistovani + "|" + Status+ "|\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Clicking the log moves the splitter to 700 to widen the log; clicking the protocol moves
        /// it to 100 to widen the protocol.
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
        /// Command kinds that function_UCA turns into serial commands for the board.
        /// </summary>
        private enum UCA_FC
        {
            Connect, Close, ReadRegister, WriteRegister, ReadRFCal, WriteRFCal, ReadADCal, WriteADCal, ReadDALI, ReadValue, SetRFRx, SetRFNosna, SetRFCal, SetECHO, ReadSN, WriteSN, SetLCD, ClearLCD, Reset, Read, LowEnergy, SetRFModulation
        };

        /// <summary>
        /// Opens the board's serial port at 115200 baud, 8 data bits, no parity, one stop bit, with
        /// 250 ms timeouts and the port name from the "STLinkport" setting. An already open port is
        /// closed and reopened with the same settings.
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
        /// Turns the board's carrier on and searches calibration values between 0 and 63 until the
        /// measured peak is closest to the target frequency in v33. The best value is kept in
        /// calibrationfinal, frekvencefinal and amplitudefinal. The carrier is always switched off
        /// at ca_fin, and the test passes when the best difference is under 2000 Hz.
        /// </summary>
        private bool TestRFCalibrate(TreeNode node)
        {
        float min_dif = 1e7f, f_max = 0;
        int i, cal;
        string res;

        res = function_UCA(UCA_FC.SetRFNosna, "1");
        // The echo must match exactly. Otherwise the search is skipped and min_dif keeps its
        // starting 1e7, so the result is a failure.
        if (res != "N1\r\nN 1\r\n")
        {
            Writelog("Invalid response on Carrier ON, resp: " + res);
            goto ca_fin;
        }
        
        int iographstart = 20;
        float v33;
        float f_UCA, f_BLE, ps = 0;

        f_UCA = 1000000;
        f_BLE = 1000000;
        v33 = 867950000;

        // Resetting it means a run that finds nothing writes -1 and logs -1, never a value from an
        // earlier board.
        calibrationfinal = -1;

        for (i = 0; i < 32; i++)
        {
            Writelog("");

            cal = iographstart;
                  
            // Each step sends "O" with the current calibration value, then waits 400 ms before
            // measuring.
            function_UCA(UCA_FC.SetRFCal, cal.ToString());
            Thread.Sleep(400);

            // Measures the strongest peak up to three times while its level stays below -90 dBm.
            // If it is still below after the third try, the search stops with min_dif set large
            // enough to fail.
            int pokuscetu = 3;
            do
            {
                if (pokuscetu > 0)
                {
                    spektrak.saGetMax(ref f_max, ref ps);
                    pokuscetu--;
                }
                else break;
            } while(ps < -90);
                    
            if (ps < -90)
            {
                Writelog("No carrier found");
                min_dif = 1000000;
                break;
            }

            // Signed difference from the target, in hertz; f_BLE holds its absolute value.
            f_UCA = f_max - v33;
            f_BLE = f_UCA;
            if (f_BLE < 0) f_BLE = -f_BLE;

            Writelog(String.Format("cal: {0}, frequence: {1:N3} MHz  amplitude: {2:N0} dBm, dif: {3:N0}",
                            (cal), (f_max / 1000000), ps, f_UCA));

            // The search stops as soon as a step no longer reduces the difference. The previous
            // value, the closest one, stays in calibrationfinal.
            if (f_BLE < min_dif)
            {
                min_dif = f_BLE;
                calibrationfinal = cal;
                frekvencefinal = f_max;
                amplitudefinal = ps;
            }
            else
            {
                Writelog("Calibration finished");
                break;
            }

            // The next step size is the absolute difference in units of 1500 Hz. Example: a 15,000
            // Hz difference gives 10, so the value moves by 10. A 3,000 Hz difference gives
            // exactly 2, which is not above 2, so it moves by 1.
            f_BLE = f_BLE / 1500; //kvuli zaokrouhlovani

            // A measured frequency above the target raises the calibration value, and one below
            // lowers it. Leaving the 0–63 range sets min_dif large enough to fail.
            if (f_UCA > 0)
            {
                if (f_BLE > 2) iographstart = iographstart + (int)f_BLE; else iographstart++;
                if (iographstart > 63)
                {
                    min_dif = 100000000;
                    Writelog("Calibration not possible, cal > 63");
                    break;
                }
            }
            else
            {
                if (f_BLE > 2) iographstart = iographstart - (int)f_BLE; else iographstart--;
                if (iographstart < 0)
                {
                    min_dif = 10000000;
                    Writelog("Calibration not possible, cal < 0");
                    break;
                }
            }
        }
        // i + 1 counts the steps to the one that ended the search. Example: a break in the third
        // step, where i is 2, prints 3.
        Writelog("Aproximation steps: -----------" + (i + 1).ToString() + "-----------");
        Writelog("Frequency  : " + String.Format("{0:N6}", frekvencefinal / 1000000) + " MHz");
        Writelog("Calibration: " + calibrationfinal.ToString());
        Writelog("Level      : " + String.Format("{0:N1}", amplitudefinal) + "dBm");

    ca_fin:
        res = function_UCA(UCA_FC.SetRFNosna, "0");
        if (res != "N0\r\nN 0\r\n") Writelog("ERROR command N0");

        if (min_dif < 2000)
        {
           Writeprotocol("CAL", String.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1000000, amplitudefinal),"OK");
           node.BackColor = Color.LightGreen;
        node.Checked = false;
           return true;
        }
            else
            {
               // On failure, ShowError reports first, then a second dialog follows. Test does not
               // use the returned value.
               Writeprotocol("CAL", String.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1000000, amplitudefinal), "ERROR");
               node.BackColor = Color.Red;
            node.Checked = false;
            ShowError("Calibration Error");
            FormWhatDoNext kalibraceneprosla = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
            kalibraceneprosla.ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Turns a command kind into its helper call and returns the helper's reply text. An
        /// unlisted kind returns "Error command.".
        /// </summary>
        private string function_UCA(UCA_FC funkce, string data = "")
        {
            switch (funkce)
            {
                case UCA_FC.Connect: return spustMaster(data);
                case UCA_FC.Close: return MasterClose();

                case UCA_FC.ReadRegister: return ReadRegister(data);
                case UCA_FC.WriteRegister: return WriteRegister(data);

                case UCA_FC.ReadRFCal: return ReadRFCal();
                case UCA_FC.WriteRFCal: return WriteRFCal(data);

                case UCA_FC.ReadADCal: return ReadADCal();
                case UCA_FC.WriteADCal: return WriteADCal(data);

                case UCA_FC.ReadValue: return ReadValue();
                case UCA_FC.ReadDALI: return ReadDALI();
                case UCA_FC.SetRFRx: return SetRFRx(data);
                case UCA_FC.SetRFNosna: return SetNosna(data);
                case UCA_FC.SetRFCal: return SetRFCal(data);

                case UCA_FC.SetECHO: return SetECHO(data);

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

        /// <summary>
        /// Each serial helper follows the same order: drain stale input, write the command line,
        /// optionally wait, then read. ReadExisting does not wait for data, so the sleep decides
        /// whether the reply has arrived. Helpers with no sleep, like this one, read right after
        /// writing.
        /// </summary>
        private string ReadRegister(string data)
        {
            Read_UCA_buffer(); // nacte buffer
            Write_UCA("R " + data);
            pom1 = Read_UCA();
            // The first two characters of the reply are dropped. Replies shorter than two
            // characters are returned whole, which avoids an ArgumentOutOfRangeException from
            // Substring.
            if (pom1.Length < 2) return pom1;
            return pom1.Substring(2);
        }

        private string WriteRegister(string data)
        {
            Read_UCA_buffer(); // nacte buffer
            Write_UCA("W " + data);
            pom1 = Read_UCA();
            if (pom1.Length < 2) return pom1;
            return pom1.Substring(2);
        }
        private string ReadRFCal()
        {

            Read_UCA_buffer(); // nacte buffer
            Write_UCA("C");


            pom1 = Read_UCA();
            if (pom1.Length < 2) return pom1;
            return pom1.Substring(2);
        }

        /// <summary>
        /// The 50 ms wait gives the board time to answer; the whole reply is returned for
        /// TestDALI's "D OK" check.
        /// </summary>
        private string ReadDALI()
        {
            Read_UCA_buffer(); // nacte buffer
            Write_UCA("D");
            Thread.Sleep(50);

            pom1 = Read_UCA();
            return pom1;
        }

        /// <summary>
        /// Sends "C" followed by the value; TestWriteRFcalibration looks for the same text in the
        /// reply read after 100 ms.
        /// </summary>
        private string WriteRFCal(string data)
        {
            Read_UCA_buffer(); // nacte buffer
            Write_UCA("C" + data);
            Thread.Sleep(100);

            return Read_UCA();
        }

        private string ReadADCal()
        {
            Read_UCA_buffer(); // nacte buffer
            Write_UCA("M");
            Thread.Sleep(50);

            pom1 = Read_UCA();
            return pom1;
        }

        private string WriteADCal(string data)
        {
            Read_UCA_buffer(); // nacte buffer
            Write_UCA("M" + data);
            Thread.Sleep(100);

            return Read_UCA();
        }

        /// <summary>
        /// Waits 1.5 s before reading, the longest wait among the reading helpers.
        /// </summary>
        private string ReadValue()
        {
            Read_UCA_buffer(); // nacte buffer
            Write_UCA("A");
            Thread.Sleep(1500);

            pom1 = Read_UCA();
            if (pom1.Length < 2) return pom1;
            return pom1.Substring(2);
        }

        /// <summary>
        /// Only "1" and "0" send a command. Any other input returns "error input value" without
        /// writing, although stale input has already been drained. SetNosna, SetModulation and
        /// SetECHO follow the same rule.
        /// </summary>
        private string SetRFRx(string data)
        {
            Read_UCA_buffer(); // nacte buffer
            if (data == "1")
            {
                Write_UCA("F1");
            }
            else if (data == "0")
            {
                Write_UCA("F0");
            }
            else return "error input value";

            Thread.Sleep(500);
            return Read_UCA();
        }

        private string SetNosna(string data)
        {
            Read_UCA_buffer(); // nacte buffer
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
            Read_UCA_buffer(); // nacte buffer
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

        /// <summary>
        /// Sends "O" followed by the value; the calibration search calls it once per step.
        /// </summary>
        private string SetRFCal(string data)
        {
            Read_UCA_buffer(); // nacte buffer
            Write_UCA("O" + data);
            Thread.Sleep(100);

            return Read_UCA();
        }

        private string SetECHO(string data)
        {
            Read_UCA_buffer(); // nacte buffer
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
            Read_UCA_buffer(); // nacte buffer
            Write_UCA("S");
            Thread.Sleep(200);

            pom1 = Read_UCA();
            if (pom1.Length < 2) return pom1;
            return pom1.Substring(2);
        }

        /// <summary>
        /// The 1 s wait lets the board answer before the reply is read for the "S" echo check in
        /// SETRFAddress.
        /// </summary>
        private string WriteSN(string data)
        {
            Read_UCA_buffer(); // nacte buffer
            Write_UCA("S" + data);
            Thread.Sleep(1000);

            return Read_UCA();
        }

        /// <summary>
        /// Reset, SetLCD and ClearLCD write their command without reading and return fixed text, so
        /// their result says nothing about the board.
        /// </summary>
        private string Reset()
        {
            Read_UCA_buffer(); // nacte buffer
            Write_UCA("B 1");

            return "Reset sended.";
        }

        private string SetLCD()
        {
            Read_UCA_buffer(); // nacte buffer
            Write_UCA("L 1");
            return "1";
        }

        private string ClearLCD()
        {
            Read_UCA_buffer(); // nacte buffer
            Write_UCA("L 0");
            return "0";
        }

        // nacteni nesmyslneho prebytku na sdilenem portu
        private string Read_UCA_buffer()
        {
            // Reads and logs leftover text, so a late reply to an earlier command is not taken for
            // the answer to the next one.
            string data = Read_UCA();
            if (data != "")
            {
                Writelog("Error bad text: \"" + data + "\"");
            }
            else data = "";
            return data;
        }

        // zapis
        private string Write_UCA(string data)
        {
            // With the port closed nothing is written, and the following Read_UCA also returns "",
            // so every reply check then fails.
            if (STLinkport.IsOpen == false)
                return "";
            STLinkport.Write(data + "\r\n");
            Writelog("Write: \"" + data + "\"");
            this.Refresh();

            return data;
        }

        // cteni
        private string Read_UCA()
        {
            if (STLinkport.IsOpen == false) return "";

            // Takes whatever text has arrived and cuts it at the first space followed by CRLF.
            // Example: "C20 \r\nabc" becomes "C20". Echoes such as "N1\r\nN 1\r\n" have no space
            // before CRLF and pass through unchanged.
            string data = STLinkport.ReadExisting();
            Writelog("Read: \"" + data + "\"");

            int i = data.IndexOf(" \r\n");
            if (i > -1)
                data = data.Substring(0, i);
            return data;
        }

        // spusteni comu pro mastra
        private string spustMaster(string com)
        {
            // Opens the port named in com with a 30000-byte write buffer, clears both buffers and
            // sets a 10 s read timeout. It returns "1" or "0". An already open port is only closed
            // and reopened with its current settings.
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

                    STLinkport.ReadTimeout = 10000; // 10 sec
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
        /// Writes the calibration found by TestRFCalibrate and checks that the reply contains "C"
        /// followed by the value. Example: calibration 30 writes "C30" and needs "C30" back. If no
        /// calibration ran, calibrationfinal is -1 and "C-1" is sent.
        /// </summary>
        private bool TestWriteRFcalibration(TreeNode node)
		{
			// takto se kontroluje zapis
			string data, dataPW, res;
			data = calibrationfinal.ToString();
			res = function_UCA(UCA_FC.WriteRFCal, data);
			dataPW = "C" + data;
			Writelog("Požadovaná odpověď: " + dataPW + ", vyčtená odpoveď: " + res);
			if (res.Contains(dataPW) == false)
			{		
                Writeprotocol("SET", "Save RF Calibration", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RF calibration write failed");
                FormWhatDoNext nednovalokalibraci = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                nednovalokalibraci.ShowDialog();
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
        /// Turns modulation on and checks the neighbouring power at one, two and five channel
        /// bandwidths, then the transmit emissions above 1 GHz. It then switches to receive and
        /// checks the emissions below and above 1 GHz, and finally turns receive off. Each failed
        /// limit colours the node red and calls ShowError before returning false.
        /// </summary>
        private bool TestRFChannelUsage(TreeNode node)
		{
            float frequency_max = 0, level_max = 0, frequency_Lo = 0, level_Lo = 0, level_center = 0, frequency_Hi = 0, level_Hi = 0, Lo_rel, Hi_rel;
        string res, res2;
        res = function_UCA(UCA_FC.SetRFModulation, "1");
        // A wrong echo returns false at once, without colouring the node or calling ShowError;
        // Test does both.
        if (res != "X1\r\nX 1\r\n")
        {
            Writelog("Invalid response on Modulation ON, resp: " + res);
            return false;
        }

        // The analyser is reconfigured before each measurement; the five-bandwidth call also fills
        // the spectrogram field.
        spektrak.SAConfig1chBW();
        spektrak.saGetMax1ChBW(ref frequency_Lo, ref level_Lo, ref frequency_max, ref level_center,
                                ref frequency_Hi, ref level_Hi);
        // Neighbour levels are taken relative to the centre peak. Example: a centre of -10 dBm and
        // a Lo level of -45 dBm give -35. That passes the -30 limit at one bandwidth but would
        // fail the -36 limit used for two and five.
        Lo_rel = level_Lo - level_center;
        Hi_rel = level_Hi - level_center;

        Writelog( String.Format("chb 1: ", 0));
        Writelog("Frequency Max Lo      : " + String.Format("{0:N6}", frequency_Lo / 1000000) + " MHz");
        Writelog("Level Lo              : " + String.Format("{0:N1}", level_Lo) + "dBm");
        Writelog("Level Lo Rel          : " + String.Format("{0:N1}", Lo_rel) + "dBm");
        Writelog("Frequency Max Center  : " + String.Format("{0:N6}", frequency_max/ 1000000) + " MHz") ;
        Writelog("Level Center          : " + String.Format("{0:N1}", level_center) + "dBm");
        Writelog("Frequency Max Hi      : " + String.Format("{0:N6}", frequency_Hi / 1000000) + " MHz");
        Writelog("Level Hi              : " + String.Format("{0:N1}", level_Hi) + "dBm");
        Writelog("Level Hi Rel          : " + String.Format("{0:N1}", Hi_rel) + "dBm");

        // Both sides must be strictly below the limit, so exactly -30.0 fails.
        if (Hi_rel < -30.0 && Lo_rel < -30.0)
          Writeprotocol("CHB", String.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", Lo_rel, Hi_rel), "OK");
        else
        {
          Writeprotocol("CHB", String.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", Lo_rel, Hi_rel), "ERROR");
            node.BackColor = Color.Red;
        node.Checked = false;
        ShowError("Channel Usage Error");
            FormWhatDoNext uzitikanalu = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
            uzitikanalu.ShowDialog();
            return false;
        }

        spektrak.SAConfig2chBW();
        spektrak.saGetMax2ChBW(ref frequency_Lo, ref level_Lo, ref frequency_max, ref level_center,
                                ref frequency_Hi, ref level_Hi);
        Lo_rel = level_Lo - level_center;
        Hi_rel = level_Hi - level_center;

        Writelog( String.Format("chb 2: ", 0));
        Writelog("Frequency Max Lo      : " + String.Format("{0:N6}", frequency_Lo / 1000000) + " MHz");
        Writelog("Level Lo              : " + String.Format("{0:N1}", level_Lo) + "dBm");
        Writelog("Level Lo Rel          : " + String.Format("{0:N1}", Lo_rel) + "dBm");
        Writelog("Frequency Max Center  : " + String.Format("{0:N6}", frequency_max/ 1000000) + " MHz") ;
        Writelog("Level Center          : " + String.Format("{0:N1}", level_center) + "dBm");
        Writelog("Frequency Max Hi      : " + String.Format("{0:N6}", frequency_Hi / 1000000) + " MHz");
        Writelog("Level Hi              : " + String.Format("{0:N1}", level_Hi) + "dBm");
        Writelog("Level Hi Rel          : " + String.Format("{0:N1}", Hi_rel) + "dBm");

        if (Hi_rel < -36.0 && Lo_rel < -36.0)
          Writeprotocol("CHB", String.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", Lo_rel, Hi_rel), "OK");
        else
        {
          Writeprotocol("CHB", String.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", Lo_rel, Hi_rel), "ERROR");
            node.BackColor = Color.Red;
            node.Checked = false;
            ShowError("Channel Usage Error");
            FormWhatDoNext uzitikanalu = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
            uzitikanalu.ShowDialog();
            return false;
        }

        spektrak.SAConfig5chBW();
        spektrak.saGetMax5ChBW(ref frequency_Lo, ref level_Lo, ref frequency_max, ref level_center,
                                ref frequency_Hi, ref level_Hi, ref spectrogram);
        Lo_rel = level_Lo - level_center;
        Hi_rel = level_Hi - level_center;

        Writelog( String.Format("chb 5: ", 0));
        Writelog("Frequency Max Lo      : " + String.Format("{0:N6}", frequency_Lo / 1000000) + " MHz");
        Writelog("Level Lo              : " + String.Format("{0:N1}", level_Lo) + "dBm");
        Writelog("Level Lo Rel          : " + String.Format("{0:N1}", Lo_rel) + "dBm");
        Writelog("Frequency Max Center  : " + String.Format("{0:N6}", frequency_max/ 1000000) + " MHz") ;
        Writelog("Level Center          : " + String.Format("{0:N1}", level_center) + "dBm");
        Writelog("Frequency Max Hi      : " + String.Format("{0:N6}", frequency_Hi / 1000000) + " MHz");
        Writelog("Level Hi              : " + String.Format("{0:N1}", level_Hi) + "dBm");
        Writelog("Level Hi Rel          : " + String.Format("{0:N1}", Hi_rel) + "dBm");

        if (Hi_rel < -36.0 && Lo_rel < -36.0)
          Writeprotocol("CHB", String.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", Lo_rel, Hi_rel), "OK");
        else
        {
          Writeprotocol("CHB", String.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", Lo_rel, Hi_rel), "ERROR");
            node.BackColor = Color.Red;
            node.Checked = false;
            ShowError("Channel Usage Error");
            FormWhatDoNext uzitikanalu = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
            uzitikanalu.ShowDialog();
            return false;
        }

        spektrak.SAConfigEmissionHB();
        spektrak.saGetMaxEmissionHB(ref frequency_max, ref level_max);
        Writelog( String.Format("emission > 1 GHz: ", 0));
        Writelog("Frequency Max         : " + String.Format("{0:N6}", frequency_max / 1000000) + " MHz");
        Writelog("Level                 : " + String.Format("{0:N1}", level_max) + "dBm");
        // Transmit emissions above 1 GHz must peak below -30 dBm.
        if (level_max < -30.0)
          Writeprotocol("TXE", String.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frequency_max / 1000000, level_max), "OK");
        else
        {
          Writeprotocol("TXE", String.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frequency_max / 1000000, level_max), "ERROR");
            node.BackColor = Color.Red;
            node.Checked = false;
            ShowError("Tx Emission Error");
            FormWhatDoNext uzitikanalu = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při vysílání ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
            uzitikanalu.ShowDialog();
            return false;
        }

        // Modulation is turned off and receive mode on before the receive emissions are measured.
        // A wrong receive echo returns false, as at the start.
        res2 = function_UCA(UCA_FC.SetRFModulation, "0");
        if (res2 != "X0\r\nX 0\r\n") Writelog("ERROR command X0");
        res = function_UCA(UCA_FC.SetRFRx, "1");
        if (res != "F1\r\nF 1\r\n")
        {
            Writelog("Invalid response on Rx ON, resp: " + res);
            return false;
        }

        spektrak.SAConfigEmissionLB();
        spektrak.saGetMaxEmissionLB(ref frequency_max, ref level_max);
        Writelog( String.Format("emission < 1 GHz: ", 0));
        Writelog("Frequency Max         : " + String.Format("{0:N6}", frequency_max / 1000000) + " MHz");
        Writelog("Level                 : " + String.Format("{0:N1}", level_max) + "dBm");
        // In receive mode the limits are -57 dBm below 1 GHz and -47 dBm above.
        if (level_max < -57)
          Writeprotocol("RXE", String.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", frequency_max / 1000000, level_max), "OK");
        else
        {
          Writeprotocol("RXE", String.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", frequency_max / 1000000, level_max), "ERROR");
            node.BackColor = Color.Red;
            node.Checked = false;
            ShowError("Rx Emission Error");
            FormWhatDoNext uzitikanalu = new FormWhatDoNext("Nevyhovuje emisema pod 1 GHz při příjmu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
            uzitikanalu.ShowDialog();
            return false;
        }

        spektrak.SAConfigEmissionHB();
        spektrak.saGetMaxEmissionHB(ref frequency_max, ref level_max);
        Writelog( String.Format("emission > 1 GHz: ", 0));
        Writelog("Frequency Max         : " + String.Format("{0:N6}", frequency_max / 1000000) + " MHz");
        Writelog("Level                 : " + String.Format("{0:N1}", level_max) + "dBm");
        if (level_max < -47)
          Writeprotocol("RXE", String.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frequency_max / 1000000, level_max), "OK");
        else
        {
          Writeprotocol("RXE", String.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frequency_max / 1000000, level_max), "ERROR");
            node.BackColor = Color.Red;
            node.Checked = false;
            ShowError("Rx Emission Error");
            FormWhatDoNext uzitikanalu = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při příjmu ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
            uzitikanalu.ShowDialog();
            return false;
        }

        // Unread text is dropped so the "F0" echo is compared alone.
        STLinkport.ReadExisting();

        res = function_UCA(UCA_FC.SetRFRx, "0");
        if (res != "F0\r\nF 0\r\n") Writelog("ERROR command F0");
        else Writelog("Ukončení měření emisí.");
            // The node turns green even when the "F0" echo is wrong; that case is only logged.
            node.BackColor = Color.LightGreen;
        node.Checked = false;
        return true;
        }

        /// <summary>
        /// Switches channel 2 on (15 V from StartTestRigol), waits 2 s, then sends "D" and passes
        /// when the reply contains "D OK". Channel 2 stays on until EndTest.
        /// </summary>
        private bool TestDALI(TreeNode node)
        {
        RIGOLDP832A.writeLine(":OUTP CH2,ON");
        Thread.Sleep(2000);
        string res = function_UCA(UCA_FC.ReadDALI, "");
        Writelog("Vyčtená odpoveď   : " + res);
        if (res.Contains("D OK"))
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
            FormWhatDoNext napajeni = new FormWhatDoNext("Nefunkční DALI sběrnice!", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
            napajeni.ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Reads channel 1's measured power before and 2 s after sending "P1". Both readings must
        /// lie strictly inside their windows: 0.003–0.3 W for normal mode and 0.001–0.3 W for
        /// low-power mode. The node is left for Test to colour.
        /// </summary>
        private bool LowPowerMode(TreeNode node)
        {
        RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
        // The '.' in the reply is replaced by ',' before parsing, so a comma-decimal culture reads
        // "0.045" as 0.045.
        double Wh_NORMAL = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));
        // SerialPort.WriteLine ends the command with the port's NewLine, "\n" unless changed,
        // instead of the CRLF that Write_UCA adds, and it is not logged.
        STLinkport.WriteLine("P1"); // Low energy mode
                System.Threading.Thread.Sleep(2000);
        RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
        double Wh_LOW = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));

        if (Wh_NORMAL > 0.003 & Wh_NORMAL < 0.3)
        {
          Writelog("Normal power mode: " + Wh_NORMAL.ToString() + " W");
            Writeprotocol("NORPWR", "Normal power mode: " + Wh_NORMAL.ToString() + " W", "OK");
        }
        else
        {
          Writelog("Normal power mode: " + Wh_NORMAL.ToString() + " W");
            Writeprotocol("NORPWR", "Normal power mode: " + Wh_NORMAL.ToString() + " W", "ERROR");
            ShowError("Normal power mode: " + Wh_NORMAL.ToString() + " W");
          return false;
        }

        if (Wh_LOW > 0.001 & Wh_LOW < 0.3)
        {
          Writelog("Low power mode: " + Wh_LOW.ToString() + " W");
            Writeprotocol("LOWPWR", "Low power mode: " + Wh_LOW.ToString() + " W", "OK");
        }
        else
        {
          Writelog("LOW power mode: " + Wh_LOW.ToString() + " W");
            Writeprotocol("LOWPWR", "Low power mode: " + Wh_LOW.ToString() + " W", "ERROR");
          ShowError("Low power mode: " + Wh_LOW.ToString() + " W");
          return false;
        }
        return true;
        }

        /// <summary>
        /// Gets an RF address from the server, writes it to the board as a decimal serial number,
        /// checks the echo and then confirms the pairing with the server. It returns true only when
        /// both server replies start with "OK" and the board echo matches.
        /// </summary>
        private bool SETRFAddress(TreeNode node)
		{
			datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_rf-addr&id_vyrobku=" + FormStart.moduleID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
			rozdelenaradka = datafromserver[0].Split(';');
			if (rozdelenaradka[0].Contains("OK"))
			{
               RFaddress = rozdelenaradka[1].Replace("0x", "").Replace("0X", "");
               // Convert.ToInt32 with base 16 accepts an optional 0x prefix, and the result is
               // written out in decimal. Example: "0x1A2B" gives RFaddress "1A2B" and the string
               // "6699". A value that is not hex throws FormatException.
               string intToHex = Convert.ToString(Convert.ToInt32(rozdelenaradka[1], 16), 10);
				Writelog("Get RFaddres : " + RFaddress);
				Writelog("Converted RFaddres : " + intToHex);
				// Both buffers are cleared so the reply read after the 1 s wait belongs to this
				// write.
				STLinkport.DiscardInBuffer();
				STLinkport.DiscardOutBuffer();
				string res = function_UCA(UCA_FC.WriteSN, intToHex);
				string dataPW = "S" + intToHex;
				Writelog("Požadovaná odpověď: " + dataPW);
				Writelog("Vyčtená odpoveď   : " + res);
				if (res.Contains(dataPW))
				{
				// The pairing sent to the server uses the hex form with a 0x prefix, not the
				// decimal form written to the board.
				datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_rf-addr&vyrobni_cislo_dps=" + DPSmainserialnumber + "&rf-addr=0x" + RFaddress, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
				rozdelenaradka = datafromserver[0].Split(';');
					if (rozdelenaradka[0].Contains("OK"))
					{
						Writeprotocol("SET", "Set RFaddress: 0x" + RFaddress, "OK");
                        return true;
					}
					else
					{
						// A failed server confirmation returns false without ShowError; Test
						// reports it.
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
				FormWhatDoNext spatneSN = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
					spatneSN.ShowDialog();
                    return false;
				}
			}
			else
			{
				// A server reply without "OK" only logs and returns false; Test reports the error.
				Writelog("RFaddres not generated.");
                return false;
			}
		}

        /// <summary>
        /// Records a spectrum over the center, span and RBW fields, sends it to the server with
        /// those settings and mode, and colours the node by the answer. The node is unchecked
        /// first, so the step does not repeat in this run on any outcome.
        /// </summary>
        private void CreateSpectrogram(TreeNode node)
		{
			Writelog("Vytváření spektrogramu...");
        node.Checked = false;
		if (spektrak.Spektrum(ref spectrogram, center, span, RBW))
            {
				Writelog("Vytvoření spektrogramu - OK");
                Writelog("Odesílání spektrogramu...");
				// The values are joined one per line, using the current culture's number format,
				// and the server's reply becomes the protocol status.
				string deviceResponse = SERVER.SENDSPECTROGRAM(DPSmainserialnumber, "spektrogram", String.Join("\n", spectrogram), center, span, RBW, mode);
                // Any reply containing "OK" counts as a pass; anything else is logged and reported
                // through ShowError.
                if (deviceResponse.Contains("OK"))
                {
					Writelog("Vyhodnocení spektrogramu " + deviceResponse);
					Writeprotocol("SPE", "Vyhodnocení spektrogramu", deviceResponse);
                    node.BackColor = Color.LightGreen;
                }
                else
                {
					Writelog("Vyhodnocení spektrogramu " + deviceResponse);
					Writeprotocol("SPE", "Vyhodnocení spektrogramu", deviceResponse);
                    ShowError("Vyhodnocení spektrogramu " + deviceResponse);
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
