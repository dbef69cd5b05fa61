/*
 * Runs a production test for one circuit board at a time. It reads the board's serial number from
 * a scan dialog and powers the board through the RIGOLDP832A supply. It then uploads firmware
 * through helper classes chosen by reflection, calibrates and checks the radio with the spektrak
 * analyser, assigns an RF address, measures power draw, and registers the result with SERVER.
 * Start loops over boards and calls Test, which runs the checked nodes of treeView1 by fixed index
 * and ends in EndTest, which uploads the protocol, log and spectrogram. Steps share state through
 * fields such as error, the serial number, FWID/FWNAME, calibrationfinal and spectrogram, and
 * through statics on FormStart. Most failures go through ShowError, which acts only on the first
 * failure of a board, and the board itself is driven by short text commands over STLinkport.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Printing;
using System.Net.NetworkInformation;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using System.Media;

namespace AutoTester3
{
    public partial class FormR18_BBS : Form
    {
        #region variables        
        /// <summary>
        /// Set by ShowError on the first failure of a board and reset at the start of Test; while
        /// it is true ShowError does nothing, and EndTest passes it along with each record it
        /// uploads.
        /// </summary>
        bool error = false;
        /// <summary>
        /// Serial number scanned in Start, used as the board key in the server requests, the
        /// protocol and both label kinds; empty, null or "000000" counts as no scan.
        /// </summary>
        string DPSmainserialnumber = "";
        /// <summary>
        /// DPSname and DPSID are overwritten by every non-blank row in FindFWs, so they hold the
        /// last row's values; DPSname goes on the pass label and DPSID into the
        /// free-for-programming query in UploadChip.
        /// </summary>
        string DPSname = "";
        string DPSID = "";
        string addressID = "";
        /// <summary>
        /// FWID and FWNAME are cleared per board in Start and grow by one entry plus a trailing
        /// comma for each successful upload in UploadChip; CreateLabel strips the last comma from
        /// FWID and prints FWNAME.
        /// </summary>
        string FWNAME = "";
        string FWID = "";
        /// <summary>
        /// Hex digits of the RF address issued by the server, stored without the 0x prefix; set in
        /// SETRFAddress.
        /// </summary>
        string RFaddress = "";

        /// <summary>
        /// Lines of the latest server reply, shared and overwritten by FindFWs, UploadChip,
        /// CreateLabel and SETRFAddress, so it is read right after the call that filled it.
        /// </summary>
        private string[] datafromserver;
        /// <summary>
        /// Semicolon-separated fields of one reply line, reused the same way by FindFWs and
        /// SETRFAddress.
        /// </summary>
        private string[] rozdelenaradka;

        #endregion
        #region - Components -
        FindSettings findsetting = new FindSettings();
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        SendDataToServer SERVER = new SendDataToServer();
        Modbus_Poll_CS.modbus MODBUSMASTER = new Modbus_Poll_CS.modbus();
        #endregion
        #region - Variables -
        ushort[] values = new ushort[1];
        string RDP = "";
        #endregion
        #region - Spectrogram variables -
        /// <summary>
        /// Filled by CreateSpectrogram or by the 5x channel-bandwidth measurement, cleared per
        /// board in Test, and uploaded by EndTest. With the center and span below, center ± span/2
        /// gives a sweep from 2012.5 − 1987.5 = 25 MHz to 2012.5 + 1987.5 = 4000 MHz at a 100 kHz
        /// resolution bandwidth.
        /// </summary>
        float[] spectrogram = null;
        //select a center frequency
        double center = 2012500000;
        //select a span
        double span = 3975000000;
        //select a resolution bandwidth
        double RBW = 100e3;
        /// <summary>
        /// Sent with the sweep settings to SENDSPECTROGRAM; nothing in this form changes it.
        /// </summary>
        string mode = "rx";
        #endregion
        /// <summary>
        /// Analyser shared by TestRFCalibrate, TestRFChannelUsage and CreateSpectrogram; in this
        /// form only the calibration step in Test calls Connect and SAConfig, and EndTest closes
        /// it.
        /// </summary>
        sadev.SAdev spektrak = new sadev.SAdev();
        /// <summary>
        /// The one serial link to the board: it carries the status text read after each power-up
        /// and the text commands of the UCA section. It is opened in the constructor and closed in
        /// Form_Closed.
        /// </summary>
        SerialPort STLinkport = new SerialPort();
        /// <summary>
        /// StartTestRigol connects it and prepares both channels, test steps switch the channel 2
        /// output, and EndTest turns both outputs off.
        /// </summary>
        scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
       
        /// <summary>
        /// Scratch copy of the last raw reply used by several UCA handlers.
        /// </summary>
        string pom1 = "";
#region globalni promenne pro kalibraci
/// <summary>
/// Best result of TestRFCalibrate: frequency in Hz, calibration value and level in dBm.
/// calibrationfinal = -1 means no value was found, and TestWriteRFcalibration writes whatever it
/// holds; the level starts at -200 dBm.
/// </summary>
float frekvencefinal = 0;
        int calibrationfinal = -1;
        float amplitudefinal = -200.0f;
        #endregion
        /// <summary>
        /// Opens the board serial port at construction, before Form_Load starts the sequence; an
        /// exception from SerialPort.Open leaves the constructor.
        /// </summary>
        public FormR18_BBS()
        {
            InitializeComponent();
            OpenCommunicationwithmodule();
           
        }
        /// <summary>
        /// Prepares and tests one board, then jumps back for the next one while the final dialog
        /// returns 1. Each pass clears the firmware records, recreates protocol and log, rechecks
        /// all steps, sets up the supply and asks for the serial number before calling Test.
        /// </summary>
        void Start()
        {
            // Counts empty scans. It is set once per Start call and is not reset on the restart
            // after a finished board, so over the whole session scans one and two raise it to 1
            // and 2, and a third empty scan closes the form.
            int counter = 0;
        restart:
            BtInfo.Visible = false;          
            FWID = "";           
            FWNAME = "";
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
            // Every step starts checked and gray; Test runs a step only while its node is checked,
            // and the steps turn nodes green or red and uncheck them.
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = true;
                node.BackColor = System.Drawing.Color.LightGray;
            }
            treeView1.SelectedNode = null;
            treeView1.Refresh();

            Text = AutoTester3.FormStart.moduleNAME;
            findpic.FIND("automat",splitContainer5.Panel2,this.Name);
            // A connection exception closes the form here; a device that answers with another
            // identity only gets a message inside StartTestRigol, and the run goes on.
            try { StartTestRigol(); }
            catch (Exception ex) { MessageBox.Show("Power source RigolDP832 not connected!\r\n" + ex.Message); this.Close(); return; }


            // Cleared before the scan dialog so the previous board's value cannot pass as this
            // one's; UploadChip reads FormStart.qrcode again later.
            FormStart.qrcode = null;
            FormQRCode w = new FormQRCode("Zapoj a načti DPS");
            w.ShowDialog();
            DPSmainserialnumber = FormStart.qrcode;
           
            // The protocol shows the serial left-padded to six digits ("42" becomes "000042", null
            // becomes "000000"), while the check below uses the raw value.
            Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, '0'));          
            if (DPSmainserialnumber == "" | DPSmainserialnumber == null | DPSmainserialnumber == "000000")
            {
                if (counter < 2) { counter++; goto restart; }
                else { this.Close(); return; }
            }
            else
            { 
                int folderid = Convert.ToInt16(FormStart.moduleID) / 1000 * 1000;
                string picturepath = @"L:\WORK-Elektro\ISO\VYROBKY\" + folderid + "\\PN" + FormStart.moduleID + "\\automat\\02_dip_switch_2_on.jpg";
               
                Test();         
           }

           // FormStart.returnvalue now holds the choice from the last dialog shown, normally the
           // one in EndTest: 1 tests another board, 2 and 3 close the form with FormStart.work set
           // to "mechanical" or empty, 4 clears work and stays open, and any other value leaves
           // the form open.
           if (FormStart.returnvalue == 1) { goto restart; }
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
            if (FormStart.returnvalue == 4) { FormStart.work = ""; }
        }

        /// <summary>
        /// Runs the steps in a fixed order by node index, each guarded by its node's Checked flag.
        /// Because ShowError unchecks every node, a failure skips all later steps and only EndTest
        /// still runs. Reordering the tree nodes changes which step each index runs.
        /// </summary>
        void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);

            treeView1.SelectedNode = null;
            // Reset per board so neither the error flag nor an old spectrogram carries over from
            // the previous board.
            error = false;
            spectrogram = null;
            #region upload firmware - STlink         
            // Within Test, channel 2 is switched on only by these two upload steps, so the later
            // steps that talk to the board or measure channel 2 need one of them to have run.
            if (treeView1.Nodes[0].Checked == true)
            {
                RIGOLDP832A.writeLine(":OUTP CH2,ON");
                Thread.Sleep(1000);
                // FindFWs is called only here, and it fills the FormStart.FW table that every
                // UploadChip call searches.
                FindFWs(FormStart.moduleID);
                Writelog("UploadChip FW - bootloader");
                UploadChip("U1a", treeView1.Nodes[0]);
                // Switching channel 2 off and on restarts the board; the text read afterwards is
                // whatever it sent over STLinkport since the last read.
                RIGOLDP832A.writeLine(":OUTP CH2,OFF");
                Thread.Sleep(2000);//ceknani na restart
               
                RIGOLDP832A.writeLine(":OUTP CH2,ON");
                Thread.Sleep(2000);//ceknani na restart
                // ReadExisting returns only what is buffered after the 2 s wait, and RUN must
                // appear in it.
                string tempfromprocesor = STLinkport.ReadExisting();
                if (tempfromprocesor.Contains("RUN")) { Writelog("Bootloader RUN - OK"); }
                else
                {
                }
            }

            // Same power cycle with 3 s pauses; the uploaded test firmware must report READY in
            // the buffered text, and a missing READY fails the board.
            if (treeView1.Nodes[1].Checked == true)
            {
                Writelog("UploadChip FW - test");
                UploadChip("U1b", treeView1.Nodes[1]);
                RIGOLDP832A.writeLine(":OUTP CH2,OFF");
                Thread.Sleep(3000);//ceknani na restart
                
                RIGOLDP832A.writeLine(":OUTP CH2,ON");
                Writelog("cekam 3 s");
                Thread.Sleep(3000);
                string tempfromprocesor = STLinkport.ReadExisting();
                if (tempfromprocesor.Contains("READY")) { Writelog("Test aplication READY - OK"); }
                else
                {
                    ShowError("Test aplication READY - ERROR");
                }
            }

            #endregion

            #region TestRFCalibrate
            // Connect and SAConfig run only in this step; the channel-usage and spectrogram steps
            // below use spektrak without connecting it.
            if (treeView1.Nodes[2].Checked == true)
            {
                Writelog("SA44A init");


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
                        // The return value is not used here; TestRFCalibrate colors its node and
                        // calls ShowError itself.
                        TestRFCalibrate(treeView1.Nodes[2]);
                    }
                    
                }

            }           
            #endregion

            #region TestWriteRFcalibration
            // Writes calibrationfinal, so it depends on node 2 having run for this board;
            // otherwise the value sent is -1.
            if (treeView1.Nodes[3].Checked == true) {
                if (TestWriteRFcalibration(treeView1.Nodes[3]) == true) { treeView1.Nodes[3].Checked = false; treeView1.Nodes[3].BackColor = System.Drawing.Color.LightGreen; } else { treeView1.Nodes[3].Checked = false; treeView1.Nodes[3].BackColor = System.Drawing.Color.Red; ShowError("TestWriteRFcalibration - ERROR"); } }
            #endregion
            #region TestRFChannelUsage
            // On failure the node ends red. The ShowError here matters when TestRFChannelUsage
            // returns false after an unexpected echo, a path where it calls no ShowError itself.
            if (treeView1.Nodes[4].Checked == true) { if (TestRFChannelUsage(treeView1.Nodes[4]) == true) { treeView1.Nodes[4].Checked = false; treeView1.Nodes[4].BackColor = System.Drawing.Color.LightGreen; } else { treeView1.Nodes[4].Checked = false; treeView1.Nodes[4].BackColor = System.Drawing.Color.LightGray; treeView1.Nodes[4].Checked = false; treeView1.Nodes[4].BackColor = System.Drawing.Color.Red; ShowError("TestRFChannelUsage - ERROR"); } }
            #endregion
            #region CreateSpectrogram
            // Selecting the node highlights it during the sweep; CreateSpectrogram sets the color
            // and reports errors itself.
            if (treeView1.Nodes[5].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[5];
                CreateSpectrogram(treeView1.Nodes[5]);
            }
           
            #endregion
            #region SET RFaddress
            // SETRFAddress colors the node only when the board write fails; this line sets the
            // color for every outcome and reports server-side failures through ShowError.
            if (treeView1.Nodes[6].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[6];
                if (SETRFAddress(treeView1.Nodes[6]) == true) { treeView1.Nodes[6].Checked = false; treeView1.Nodes[6].BackColor = System.Drawing.Color.LightGreen; } else { treeView1.Nodes[6].Checked = false; treeView1.Nodes[6].BackColor = System.Drawing.Color.Red; ShowError("SET RFaddress - ERROR"); }
            }
#endregion

#region TestTEMPERATURE
            if (treeView1.Nodes[7].Checked == true) {
            }
#endregion
            #region Test low power mode
            // LowPowerMode reports its own failures through ShowError and leaves the node color to
            // this line.
            if (treeView1.Nodes[8].Checked == true) { if (LowPowerMode(treeView1.Nodes[8]) == true) { treeView1.Nodes[8].Checked = false; treeView1.Nodes[8].BackColor = System.Drawing.Color.LightGreen; } else { treeView1.Nodes[8].Checked = false; treeView1.Nodes[8].BackColor = System.Drawing.Color.Red; } }
#endregion

#region Final FW UPLOAD/////////////////////////////////////////////////////////////////////////
            // Uploads the firmware rows whose designation contains U1c; UploadChip sets the node
            // color and check state.
            if (treeView1.Nodes[9].Checked == true)
            {
                Writelog("UploadChip FW - final");
                UploadChip("U1c", treeView1.Nodes[9]);
            }
#endregion
            #region PROTOCOLS///////////////////////////////////////////
            // Registers the board on the server and offers the pass label; DoEvents lets the tree
            // repaint before the EndTest dialog.
            if (treeView1.Nodes[10].Checked == true)
            {
                CreateLabel(FormStart.moduleID, treeView1.Nodes[10]);
                treeView1.Refresh();
                Application.DoEvents();
            }
            #endregion
            // Reached whether or not a step failed, so every board that gets here uploads its
            // protocol and log along with the error flag.
            EndTest();
            treeView1.Refresh();
            Application.DoEvents();


        }

        /// <summary>
        /// Uploads the three records, closes the analyser and switches both supply outputs off so
        /// the board is unpowered when swapped. It then shows the next-board dialog, whose choice
        /// Start reads from FormStart.returnvalue.
        /// </summary>
        void EndTest()
        {
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text,error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text,error);
            // When no step filled spectrogram, the null becomes an empty array and string.Join
            // gives an empty string; otherwise the values are sent one per line.
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "spektrogram", string.Join("\n", spectrogram ?? new float[0]),error);

#region DO Next//////////////////////////////////////////////////////////////////////

            spektrak.Close();

            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            RIGOLDP832A.writeLine(":OUTP CH2,OFF");
            FormWhatDoNext f = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            f.ShowDialog();
            #endregion

        }

        /// <summary>
        /// Asks the server to record which firmware went onto which board; only when the first
        /// reply line is exactly OK;&lt;serial&gt; does it offer the pass label.
        /// </summary>
        void CreateLabel(string idvyrobku, TreeNode node)
        {
            // FWID ends with a comma after each upload, so its last character is removed: "12,34,"
            // is sent as "12,34", and an empty FWID is sent as is. The fixture id comes from the
            // Kazeta setting.
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps" + 
                    "&vyrobni_cislo_dps=" + DPSmainserialnumber + 
                    "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + 
                    "&id_adresace=" + addressID + 
                    "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + 
                    "&id_zamestnance=" + FormStart.UzivatelID + 
                    "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID), "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // Any other first line, including an error text, is shown to the operator and written
            // to the protocol as ERROR; error is not set on this path.
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");
                DialogResult result1 = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Chcete vytisknout označovací štítek?\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                // The default button is No; when the operator declines, the node stays gray.
                if (result1 == DialogResult.Yes)
                {
                   string labeltestedon = "Otestovano na: " + FormStart.kazetaNAME;
                    string labelpn = "PN: " + FormStart.moduleID;
                    // The firmware part of the label is FWNAME with two fixed folder prefixes
                    // removed, leaving the rest of each path and the separating commas.
                    string labelponzn = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FWNAME.Replace(@"L:\WORK-Elektro\ISO\FW\","").Replace("VYROBA\\","");
                  string labeluser = FormStart.uzivatelJmeno;
                    string labeldate = DateTime.Now.ToString();
                    string labelpcbSN = DPSmainserialnumber;
                    string labelshipmentSN = DPSmainserialnumber;
                    string labelpcbtype = "TESTED";
                    string labelcopies = "1";
                    string labelprintername = FormStart.printerNAME;

                    PrintLabelviamng pl = new PrintLabelviamng();
                    pl.Print(labeltestedon, labelpn, labelponzn, labeluser, labeldate, labelpcbSN, labelshipmentSN, labelpcbtype, labelcopies, labelprintername);
                    node.BackColor = System.Drawing.Color.LightGreen;
                }
                else { node.BackColor = System.Drawing.Color.LightGray;  }

            }
            else
            {
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
            }
        }

        /// <summary>
        /// Acts only on the first call per board. It offers an error label, a defects view or
        /// nothing, writes the message to the protocol, unchecks every node and sets error. Later
        /// calls return at once, so only the first failure's message reaches the operator.
        /// </summary>
        void ShowError(string chyba)
        {
            if (error == false) { 
            FormWhatDoNext f = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
            f.ShowDialog();
            // The operator's choice is read from FormStart.returnvalue after the dialog closes: 1
            // prints the error label, 4 opens the defects form, and 3 or any other value prints
            // nothing.
            switch (FormStart.returnvalue)
            {
                case 1:

                    // Padding to 130 makes both Substring calls valid for short text. A
                    // 20-character message gives its 20 characters plus 40 spaces on the first
                    // label line and 70 spaces on the second. Text beyond 130 characters misses
                    // the label, and the protocol line below gets the padded string.
                    chyba = chyba.PadRight(130, ' ');
                    string labelerror = "ERROR: ";
                    string labelerror1 = chyba.Substring(0, 60);
                    string labelerror2 = chyba.Substring(60, 70);
                    string labeluser = FormStart.uzivatelJmeno;
                    string labeldate = DateTime.Now.ToString();
                    string labelpcbSN = DPSmainserialnumber;
                    string labelshipmentSN = DPSmainserialnumber;
                    string labelpcbtype = "ERROR";
                    string labelcopies = "1";
                    string labelprintername = FormStart.printerNAME;
                    PrintLabelviamng pl = new PrintLabelviamng();
                    pl.Print(labelerror, labelerror1, labelerror2, labeluser, labeldate, labelpcbSN, labelshipmentSN, labelpcbtype, labelcopies, labelprintername);


                    break;

                case 3:
                    break;

                case 4:
                    AT.FormShowDefects f1 = new AT.FormShowDefects();
                    f1.ShowDialog();
                    break;
            }
            Writeprotocol("TEST", " ERROR: " + chyba, "");
          // Unchecking every node is what makes Test skip all remaining steps after a failure.
          foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = false;
            }
            // Set after the dialogs, so the guard at the top blocks only later calls.
            error = true;
            }
        }

        /// <summary>
        /// Loads the product's firmware list from the server into FormStart.FW, with one row per
        /// non-blank reply line and four columns; UploadChip searches this table by processor type
        /// and board designation.
        /// </summary>
        void FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The first reply line is blanked, so both the row count and the loop skip it; a first
            // line plus two data lines gives a table of 2 rows.
            datafromserver[0] = "";
            int pomocik = 0;
            // Counting non-blank lines first sizes the table exactly; an empty line left by a
            // trailing newline is skipped as well.
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];

            foreach (string radka in datafromserver)
            {
                if (radka != "")
                {
                    // Each row needs at least seven semicolon fields. Column 0 takes field 4
                    // (matched against the designation), 1 takes field 3 (matched against
                    // processor type names), 2 takes field 2 with slashes turned into backslashes
                    // (added to FWNAME), and 3 takes field 0 (added to FWID).
                    rozdelenaradka = radka.Split(';');
                    FormStart.FW[pomocik, 0] = rozdelenaradka[4];
                    FormStart.FW[pomocik, 1] = rozdelenaradka[3];
                    FormStart.FW[pomocik, 2] = rozdelenaradka[2].Replace(@"/", "\\");
                    FormStart.FW[pomocik, 3] = rozdelenaradka[0];
                    DPSname = rozdelenaradka[6];
                    DPSID = rozdelenaradka[5];
                    pomocik++;
                }
            }
        }

        /// <summary>
        /// Finds FW rows whose processor column contains a type name from FormStart.PROCESORTYPE
        /// and whose designation contains oznaceninaDPS. For each, it checks with the server that
        /// the board may be programmed and calls the upload method named in PROCESORTYPE by
        /// reflection. A successful upload records the firmware and returns; a failed one goes
        /// through ShowError and the search goes on.
        /// </summary>
        void UploadChip(string oznaceninaDPS, TreeNode node)//nahrava firmware do procesoru v ramci DPS
        {
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int ii = 0; ii < FormStart.PROCESORTYPE.GetLength(0); ii++)
                {
                    // Contains, not equality: a row matches every type name that appears in its
                    // processor text, so one row can be tried once per matching PROCESORTYPE
                    // entry.
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[ii, 0]))
                    {
                        
                        // Also a substring match; designation U1a matches column values such as
                        // U1a or U1a2.
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                        {
                            string providejakou = FormStart.PROCESORTYPE[ii, 1];
                            // An empty method name ends the upload for this designation with a
                            // message box only; error is not set.
                            if (providejakou == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                return;
                            }
                            // The server check and the upload run only when FormStart.qrcode holds
                            // a scan; otherwise no row is uploaded and the loops end in the
                            // not-found ShowError.
                            if (FormStart.qrcode != "" & FormStart.qrcode != null)
                            {
                                
                                // The first reply line carries error;N when programming is
                                // refused. Codes 1, 4 and 5 stop with a database message, 2 and 3
                                // offer to release the board, any other error; text reports and
                                // leaves the processor loop, and a reply without error; goes
                                // straight to the upload.
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID +"&id_osazene_desky="+ DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                if (datafromserver[0].Contains("error;1"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                else if (datafromserver[0].Contains("error;2"))
                                {
                                    DialogResult question = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (question == DialogResult.Yes)
                                    {
                                        string[] dataodserveru;
                                        dataodserveru = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                        // A release reply containing OK jumps to the upload; any
                                        // other reply fails the board.
                                        if (dataodserveru[0].Contains("OK") & dataodserveru[0] != null) { goto PROGRAM; }
                                        else
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + dataodserveru[0]);
                                            return;
                                        }
                                    } else { ShowError(datafromserver[0].Replace("error;", "")); return; }
                                }
                                else if (datafromserver[0].Contains("error;3"))
                                {
                                    // Same release path as code 2, but the release attempt is also
                                    // written to the protocol as ERROR.
                                    DialogResult question = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (question == DialogResult.Yes)
                                    {
                                        string[] dataodserveru;
                                        dataodserveru = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;",""), "ERROR");
                                        if (dataodserveru[0].Contains("OK")) { goto PROGRAM; }
                                        else
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + dataodserveru[0]);
                                            return;
                                        }
                                    } else { ShowError(datafromserver[0].Replace("error;", "")); return; }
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
                                    // break leaves only the PROCESORTYPE loop, and the search
                                    // moves on to the next FW row with error already set.
                                    break;
                                }

                                // Reached directly when the server raised no error, or by goto
                                // after a successful release.
                                PROGRAM:
                                Type thisType = this.GetType();
                                // The name must match a public instance method of this form that
                                // takes one string and returns int, as UploadSILAB and
                                // UploadSTlink do. Type.GetMethod(string) finds public methods
                                // only, and a returned 1 means success.
                                MethodInfo theMethod = thisType.GetMethod(providejakou);
                                if ((int)theMethod.Invoke(this, new object[] { oznaceninaDPS }) == 1)
                                {
                                    Writeprotocol("FW", FormStart.FW[i, 2].ToString(), "OK");
                                    // The firmware id and path are appended with a trailing comma;
                                    // CreateLabel later strips the comma from FWID and prints
                                    // FWNAME.
                                    FWID = FWID + FormStart.FW[i, 3] + ",";
                                    FWNAME = FWNAME  + FormStart.FW[i, 2] +  ",";
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                    return;
                                }
                                else
                                {
                                    Writeprotocol("FW", "FW not uploaded to PCB." + DPSmainserialnumber, "ERROR");
                                    node.BackColor = Color.Red;
                                    node.Checked = false;
                                    // The loops continue after this, but error is now set, so
                                    // further ShowError calls in this method show nothing.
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
        /// Uploads through the SILAB helper with up to three attempts: the counter reaches 1, 2 and
        /// 3, and the code retries while it is below maxerror + 1 = 3, pausing 3 s between
        /// attempts. Exit code 0 returns 1; otherwise it logs, writes ERROR to the protocol, shows
        /// the exit code's message and returns 0. The local int error hides the form's bool field
        /// of that name inside this method.
        /// </summary>
        public int UploadSILAB(string oznaceniprocesoru)
        {
            int maxerror = 2; int error = 0;
        UploadError:
            error++;
            SILAB SILABFW = new SILAB();
            SILABFW.FoundFW(oznaceniprocesoru);
            Writelog("lastFW " + SILABFW.lastfirmware);

            // The firmware file is copied into the local temp folder, overwriting any earlier
            // copy, and the upload runs from that copy.
            File.Copy(SILABFW.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(SILABFW.lastfirmware), true);
            Thread.Sleep(2000);//ceknani aby to prekopirovali
            Writelog(@"Copy - C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(SILABFW.lastfirmware));
            SILABFW.UploadCMD(findsetting.FindValueOf("SilabUSB"), @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(SILABFW.lastfirmware));

            if (SILABFW.exitcode == 0)
            {
                Writelog("Upload processor " + oznaceniprocesoru + " - Exitcode: " + SILABFW.exitcode + " - OK");
                Writeprotocol("FW", "Upload processor: " + oznaceniprocesoru, "OK");
                return 1;
            }
            else
            {
                // Each retry creates a new SILAB helper and looks up the firmware again.
                if (error < maxerror + 1) { Thread.Sleep(3000); goto UploadError; }
                Writelog("Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + SILABFW.exitcode + " - ERROR!");
                Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "ERROR");
                // Exit codes 1 to 20 each have their own message; any other nonzero code shows
                // none and still returns 0.
                if (SILABFW.exitcode == 0) ShowError("Chyba programování SILAB: No Errors");
                else if (SILABFW.exitcode == 1) ShowError("Chyba programování SILAB: File name or path Error");
                else if (SILABFW.exitcode == 2) ShowError("Chyba programování SILAB: Com Port Error");
                else if (SILABFW.exitcode == 3) ShowError("Chyba programování SILAB: Download Sequence Error");
                else if (SILABFW.exitcode == 4) ShowError("Chyba programování SILAB: Reset Sequence Error");
                else if (SILABFW.exitcode == 5) ShowError("Chyba programování SILAB: Device Erase Error");
                else if (SILABFW.exitcode == 6) ShowError("Chyba programování SILAB: Set Run Mode Error");
                else if (SILABFW.exitcode == 7) ShowError("Chyba programování SILAB: Error Closing COM Port");
                else if (SILABFW.exitcode == 8) ShowError("Chyba programování SILAB: Invalid command line options");
                else if (SILABFW.exitcode == 9) ShowError("Chyba programování SILAB: Invalid Device Number Error (Multi Device only)");
                else if (SILABFW.exitcode == 10) ShowError("Chyba programování SILAB: Invalid Instruction Register bit Error (Multi Device only)");
                else if (SILABFW.exitcode == 11) ShowError("Chyba programování SILAB: USB Debug Adapter DLL not found");
                else if (SILABFW.exitcode == 12) ShowError("Chyba programování SILAB: USB Debug Adapter Error");
                else if (SILABFW.exitcode == 13) ShowError("Chyba programování SILAB: ConnectUSB Command Failed");
                else if (SILABFW.exitcode == 14) ShowError("Chyba programování SILAB: Connect comand failed");
                else if (SILABFW.exitcode == 15) ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnect");
                else if (SILABFW.exitcode == 16) ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnectUSB");
                else if (SILABFW.exitcode == 17) ShowError("Chyba programování SILAB: Error getting number of USB Debug adapter devices");
                else if (SILABFW.exitcode == 18) ShowError("Chyba programování SILAB: USB debug adapter out of range");
                else if (SILABFW.exitcode == 19) ShowError("Chyba programování SILAB: Error getting USB debug adapter device serial number");
                else if (SILABFW.exitcode == 20) ShowError("Chyba programování SILAB: Verification error");
                return 0;
            }
        }

        /// <summary>
        /// Makes one attempt: finds the firmware for the designation, copies it to the temp folder
        /// and runs the upload with fixed connection and option arguments. Exit code 0 maps to 1
        /// and anything else to 0, and UploadChip does the failure reporting.
        /// </summary>
        public int UploadSTlink(string oznaceniprocesoru)
        {
           
            STLINK STLINKup = new STLINK();

            STLINKup.FoundFW(oznaceniprocesoru);
            string slozkaprocesor = Path.GetDirectoryName(STLINKup.lastfirmware);
            File.Copy(STLINKup.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(STLINKup.lastfirmware), true);
            STLINKup.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(STLINKup.lastfirmware), "-c SWD UR -P", "0x08000000 -OB IWDG_SW=0 RDP=0");            

            if (STLINKup.exitcode == 0)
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
        /// The whole sequence, with every dialog and instrument wait, runs inside this Load handler
        /// on the UI thread, which is why the log writers call Application.DoEvents.
        /// </summary>
        void Form_Load(object sender, EventArgs e)
        {
            Start();
        }

        /// <summary>
        /// Releases the Modbus master and the board's serial port on every close, including the
        /// closes started from Start.
        /// </summary>
        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            MODBUSMASTER.Close();
            STLinkport.Close();
        }

        /// <summary>
        /// Replaces the whole protocol text with a header and a user line.
        /// </summary>
        void CreateProtokol()
        {
            TbProtokol.Text = "----------------------FUNCTION TEST----------\r\n";
            Writeprotocol("USER", FormStart.uzivatelJmeno, "");
        }


        /// <summary>
        /// Connects to the supply at the address in the RigolDP832AIP setting, checks its identity
        /// reply, and gives both channels the same current limit and voltage with outputs off.
        /// Connection errors propagate to Start, while a wrong identity only logs and shows a
        /// message.
        /// </summary>
        void StartTestRigol()
        {

            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            // The identity reply must contain the expected model text; the 100 ms pauses space the
            // commands apart.
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            { RIGOLDP832A.writeLine(":INST CH1");              
               Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 0.5");
                 Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 1.5");
                 Thread.Sleep(100);
                // Outputs stay off until a test step switches channel 2 on, so the board is
                // unpowered while it is placed.
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");

                RIGOLDP832A.writeLine(":INST CH2");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 0.5");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 1.5");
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
        /// Opens the clicked picture's file through Process.Start; senders that are not PictureBox
        /// controls are ignored.
        /// </summary>
        void OpenPictures(object sender, EventArgs e)
        {
            PictureBox senderControl = sender as PictureBox;

            if (senderControl != null)
            {
                Process.Start(senderControl.ImageLocation);
            }
        }
        /// <summary>
        /// Appends one timestamped line to the log. CR and LF become spaces so each entry stays on
        /// one line, and "N1\r\nN 1" is logged as "N1  N 1".
        /// </summary>
        void Writelog(string message)
        {
            message = message.Replace("\r", " ");
            message = message.Replace("\n", " ");

            TbLog.Refresh();
           TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            // DoEvents lets the box repaint while the test blocks the UI thread.
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Appends a protocol line: timestamp, "fce: message" padded with spaces to 60 characters,
        /// then |Status|. "FW: ok" has 6 characters and gets 54 spaces; text of 60 or more
        /// characters is kept whole with no padding.
        /// </summary>
        void Writeprotocol(string fce, string message,string Status)
        {


            TbLog.Refresh();
            string doplnitnapozici = fce + ": " + message;
            int delka = 60 - doplnitnapozici.Length;
            string radek = doplnitnapozici;
            for (int ii = 0; ii < delka; ii++)
            {
                radek = radek + " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + radek + "|" + Status + "|\r\n");
            Application.DoEvents();

        }

        /// <summary>
        /// Moves the splitter to 700 px so the log gets most of the lower area; clicking the
        /// protocol box moves it back to 100 px.
        /// </summary>
        private void TbLog_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 700;
            Refresh();
        }

        private void TbProtokol_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 100;
            Refresh();
        }

        /// <summary>
        /// Sets STLinkport from the STLinkport setting to 115200 baud, 8 data bits, no parity, one
        /// stop bit and 250 ms timeouts, then opens it. An open port is closed first, because
        /// SerialPort does not allow the port name to change while open.
        /// </summary>
        void OpenCommunicationwithmodule()
        {
            if (STLinkport.IsOpen == false) { STLinkport.PortName = findsetting.FindValueOf("STLinkport");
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

       /// <summary>
       /// Tunes the board's RF calibration value so the carrier lands near the target frequency. It
       /// switches the carrier on, then repeatedly sends a value, measures the strongest peak,
       /// keeps it if it is closer than before, and steps the value toward the target in proportion
       /// to the error. calibrationfinal is left for TestWriteRFcalibration, and the step passes
       /// when the best error is under 2000 Hz.
       /// </summary>
       private bool TestRFCalibrate(TreeNode node)
        {
            float frekvence = 0f;
            float amplitud = 0.0f;
            // Best absolute error so far in Hz; any first reading within 10 MHz beats the start
            // value. The early exits overwrite it with 1,000,000 or more so that the final check
            // fails.
            float kalibraceprecision = 10000000.0f;
            string odpoved = function_UCA(UCA_FC.SetRFNosna, "1");
            // The reply must be exactly N1 CR LF N 1 CR LF; anything else skips the search and
            // leaves 10,000,000, so the step fails.
            if (odpoved != "N1" + "\r\n" + "N 1" + "\r\n")
            {
                Writelog("Invalid response on Carrier ON, resp: " + odpoved);
            }
            else
            {
                int ii = 0;
                // The search starts at 20 within the range 0..63 checked below, aiming at
                // 867,950,000 Hz.
                int kalibracehodnota = 20; 
                float presfrekv = 1000000.0f;
                float cilovafrekvence = 867950000; //8.6795e+08

               
                // Reset so a value from the previous board cannot be written when no reading is
                // accepted.
                calibrationfinal = -1;

                // At most 32 iterations; the search normally stops earlier when a reading no
                // longer improves.
                for (ii = 0; ii < 32; ii++)//cca max stalo bude 9 iteraci
                {
                     Writelog("");
                    function_UCA(UCA_FC.SetRFCal,kalibracehodnota.ToString());
                 
                    System.Threading.Thread.Sleep(400);

                    // Up to three analyser reads are made while the peak stays below -90 dBm.
                    int pocitadlopruchodu = 3;
                    do
                    {
                        if (pocitadlopruchodu > 0)
                        {
                            spektrak.saGetMax(ref frekvence, ref amplitud);
                            pocitadlopruchodu = pocitadlopruchodu - 1;
                        }
                        else
                        {
                            break;
                        }
                       
                    } while (amplitud < -90);


                    // Still below -90 dBm after three reads means no carrier; the error is forced
                    // to 1,000,000, so the step fails even if an earlier iteration came close.
                    if (amplitud < -90)
                    {
                        Writelog("No carrier found");
                        kalibraceprecision = 1000000.0f;//aby se to vypisovalo
                        break;// Exit for
                    }

                    // precdif is signed, measured minus target, and presfrekv becomes its absolute
                    // value.
                    float precdif = frekvence - cilovafrekvence;
                    presfrekv = precdif;
                    if (presfrekv < 0) presfrekv = -presfrekv;

                    Writelog(string.Format("cal: {0}, frequence: {1:N3} MHz  amplitude: {2:N0} dBm, dif: {3:N0}", kalibracehodnota, frekvence / 1000000, amplitud, precdif));
                    // výhášek 1.5 kHz aby v 2 iteraci nemusel danou frekvenci hledat

                    if (presfrekv < kalibraceprecision)
                    {
                        // The reading beats the best so far, and the value, frequency and level
                        // are kept together.
                        kalibraceprecision = presfrekv;
                        calibrationfinal = kalibracehodnota;
                        frekvencefinal = frekvence;
                        amplitudefinal = amplitud;
                    }
                    else
                    {
                        // A tie or worse reading ends the search and leaves the previous best in
                        // place.
                        Writelog("Calibration finished");
                        break;// Exit for
                    }
                    

                    
                    // The step is the error divided by 1500 Hz. A reading of 867,980,000 Hz gives
                    // precdif 30,000 and ratio 20, moving the value from 20 to 40. A next reading
                    // of 867,951,200 Hz gives 1,200 and ratio 0.8, so the value moves by 1 to 41.
                    presfrekv = presfrekv / 1500.0f;
                    // rcr0 (0 .. 63)
                    if (precdif > 0.0)
                    {
                        // A positive error (measured above target) raises the value. A ratio above
                        // 2 is truncated, so 2.9 adds 2, while 2.0 or less adds 1.
                        if (presfrekv > 2) kalibracehodnota = kalibracehodnota + (int)presfrekv; else kalibracehodnota = kalibracehodnota + 1;

                        // Going above 63 fails the step, with the error forced to 100,000,000.
                        if (kalibracehodnota > 63) { kalibraceprecision = 100000000.0f; Writelog("Calibration not possible, cal > 63"); break; }
                    }
                    else
                    {
                        if (presfrekv > 2) kalibracehodnota = kalibracehodnota - (int)presfrekv; else kalibracehodnota = kalibracehodnota - 1;

                        // Going below 0 fails as well, with the error forced to 10,000,000.
                        if (kalibracehodnota < 0) { kalibraceprecision = 10000000.0f; Writelog("Calibration not possible, cal < 0"); break; }

                    }


                }

              
                // After a break, ii + 1 is the iteration that stopped the search.
                Writelog("Aproximation steps: -----------" + (ii + 1) + "-----------");
                Writelog("Frequency  : " + string.Format("{0:N6}", ((float)frekvencefinal / 1000000)) + " MHz");
                Writelog("Calibration: " + (calibrationfinal).ToString());
                Writelog("Level      : " + string.Format("{0:N1}", amplitudefinal) + "dBm");
            }

           // The carrier is switched off on every path, including after a failed carrier-on reply;
           // a wrong reply here is only logged.
           odpoved = function_UCA(UCA_FC.SetRFNosna, "0");
            string porovnaniword = "N0" + "\r\n" + "N 0" + "\r\n";
            if (odpoved != porovnaniword)
            {
                Writelog("ERROR command N0");
            }
             
            // Threshold 2000 Hz: a best error of 1,200 passes and one of 2,400 fails. On failure
            // ShowError runs first, then a separate notice dialog.
            if (kalibraceprecision < 2000.0)
            {
                Writeprotocol("CAL",string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm",(calibrationfinal).ToString(), frekvencefinal/1000000, amplitudefinal),"OK");
                node.BackColor = System.Drawing.Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", (calibrationfinal).ToString(), frekvencefinal / 1000000, amplitudefinal), "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                node.Checked = false;
                ShowError("Calibration Error");
                FormWhatDoNext f = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                f.ShowDialog();
                return false;

            }
        }

        #region WIRELESS
        //////// UCA CODE ////////////////////////

        private delegate void BarCodeEnd();

        /// <summary>
        /// Command codes for function_UCA; the numbers serve only as switch keys inside this form.
        /// </summary>
        private enum UCA_FC
        {
            Connect = 0,
            Close = 1,
            ReadRegister = 2,
            WriteRegister = 3,
            ReadRFCal = 4,
            WriteRFCal = 5,
            ReadADCal = 6,
            WriteADCal = 7,
            ReadDALI = 8,
            ReadValue = 9,
            SetRFRx = 10,
            SetRFNosna = 11,
            SetRFCal = 12,
            SetECHO = 13,
            ReadSN = 14,
            WriteSN = 15,
            SetLCD = 16,
            ClearLCD = 17,
            Reset = 18,
            Read = 19,
            LowEnergy = 20,
            SetRFModulation = 21
        }

        /// <summary>
        /// Maps each command code to its handler and returns that handler's text; data is passed to
        /// the handlers that take it.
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
                    // LowEnergy writes P1 directly and returns the sent text, or an empty string
                    // when the port is closed, not the board's reply.
                    return Write_UCA("P1");
                case UCA_FC.SetRFModulation:
                   return  SetModulation(data);
               
                default:
                    return "Error command.";
            }
        }

        /// <summary>
        /// Handler pattern for this section: drain stale input with Read_UCA_buffer, write the
        /// command, read what has arrived. This handler and the next two read with no delay, so
        /// only bytes already buffered come back. A reply of two or more characters loses its first
        /// two, so "ab123" becomes "123".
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
            else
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
            else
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
            else
                return pom1.Substring(2);
        }

        /// <summary>
        /// Waits 50 ms and returns the reply untrimmed; TestDALI looks for D OK in it.
        /// </summary>
        private string ReadDALI()
        {
          
            Read_UCA_buffer();           
            Write_UCA("D");
            Thread.Sleep(50);
            pom1 = Read_UCA();
                return pom1;          
        }

        /// <summary>
        /// Sends C plus the value and returns the full reply after 100 ms; TestWriteRFcalibration
        /// expects the same C text in it.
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

        private string WriteADCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("M" + data);
            Thread.Sleep(100);
            return Read_UCA();
        }

        /// <summary>
        /// Waits 1.5 s before reading, the longest wait in this section.
        /// </summary>
        private string ReadValue()
        {
            Read_UCA_buffer();
            Write_UCA("A");
            Thread.Sleep(1500);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            else
                return pom1.Substring(2);
        }

        /// <summary>
        /// Accepts only "1" or "0"; other input returns an error text after the stale-input drain
        /// but before anything is written, as in SetNosna, SetModulation and SetECHO.
        /// </summary>
        private string SetRFRx(string data)
        {
            Read_UCA_buffer();
            if (data == "1") {
                Write_UCA("F1");
            }
            else if (data == "0"){
                Write_UCA("F0");
            }
            else {
                return ("error input value");
            }
            // TestRFChannelUsage compares the reply after this 500 ms wait with F1 CR LF F 1 CR LF
            // or F0 CR LF F 0 CR LF.
            Thread.Sleep(500);
          return Read_UCA();
        }

        /// <summary>
        /// Switches the carrier with N1 or N0; TestRFCalibrate compares the reply exactly, so any
        /// extra text arriving within the 100 ms window counts as a failed command.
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
            else
            {
                return ("error input value");
            }
            Thread.Sleep(100);
            return Read_UCA();
        }

        /// <summary>
        /// Switches modulation with X1 or X0; TestRFChannelUsage compares the echo exactly.
        /// </summary>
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
                return ("error input value");
            }
            Thread.Sleep(100);
            return Read_UCA();
        }

        /// <summary>
        /// Sends O plus the value without a range check; TestRFCalibrate breaks out before sending
        /// a value outside 0..63.
        /// </summary>
        private string SetRFCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("O"+data);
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
                return ("error input value");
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
            else
                return pom1.Substring(2);
        }

        /// <summary>
        /// Sends S plus the value and waits 1 s; SETRFAddress requires the reply to contain the
        /// same S text.
        /// </summary>
        private string WriteSN(string data)
        {
            Read_UCA_buffer();
            Write_UCA("S" + data);
            Thread.Sleep(1000);
            return Read_UCA();
        }
       

        /// <summary>
        /// Reset, SetLCD and ClearLCD write without reading and return fixed text whatever the
        /// board answers.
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
        /// Reads anything left waiting before a new command so it is not taken as the reply;
        /// non-empty leftovers are logged as bad text and returned.
        /// </summary>
        private string Read_UCA_buffer()
        {
            string cache = Read_UCA();
            if (cache != "")
            {
                Writelog("Error bad text: \"" + cache + "\"");
            }
            else { cache = ""; }
            return cache;
        }

        /// <summary>
        /// Each command gets CR LF appended; with the port closed nothing is sent and an empty
        /// string is returned.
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
        /// ReadExisting does not wait, so the reply is only what arrived before this call, and
        /// callers sleep first when the board needs time. The text is cut at the first space-CR-LF,
        /// so "N1\r\nN 1 \r\nxx" becomes "N1\r\nN 1"; without that sequence the whole buffer is
        /// returned.
        /// </summary>
        private string Read_UCA()
        {
            if (STLinkport.IsOpen ==false)
                return "";
            string RZ_BUFFER = STLinkport.ReadExisting();
            Writelog("Read: \"" + RZ_BUFFER +"\"");
            int pozice = RZ_BUFFER.IndexOf(" \r\n");
            if (pozice > -1) RZ_BUFFER = RZ_BUFFER.Substring(0, pozice);
           return RZ_BUFFER;
        }

        /// <summary>
        /// Opens STLinkport on the given name at 115200 8N1 with a larger write buffer, discards
        /// anything buffered, and returns "1", or "0" when opening throws. An already open port is
        /// only closed and reopened with its current settings, and com is ignored.
        /// </summary>
        private string spustMaster(string com)
        {
            if (STLinkport.IsOpen==false)
                
            {
               
                try
                {
                    STLinkport.PortName = com;
                    STLinkport.BaudRate = 115200;
                    STLinkport.DataBits = 8;
                    STLinkport.Parity = Parity.None;
                    STLinkport.StopBits = StopBits.One;
                    // SerialPort allows WriteBufferSize to change only while the port is closed,
                    // so it is set before Open.
                    STLinkport.WriteBufferSize = 30000;
                    STLinkport.Close();
                    STLinkport.Open();
                    STLinkport.DiscardOutBuffer();
                    STLinkport.DiscardInBuffer();
                    Writelog("Spusten com pro mastra");
                    // ReadTimeout affects blocking reads only; the ReadExisting calls in this form
                    // return at once.
                    STLinkport.ReadTimeout = 10000;
                    STLinkport.ReadExisting();
                    return "1";
                    }
                catch (Exception)
            {
                    Writelog("Nepodarilo se spustit com pro mastra");
                    return "0";
                }
              
              
            }
            else {
                Writelog("Mastr byl spusten zavrel jsem ho a znovu otevrel");
                STLinkport.Close();
                STLinkport.Open();
                return "1";
                
            }
        }

        /// <summary>
        /// Returns "1" after closing the port, or "0" when Close throws.
        /// </summary>
        private string MasterClose()
        {
            try
            {
                STLinkport.Close();
                Writelog("Master Zavren.");
                return "1";
            }
            catch (Exception)
            {
                Writelog("Nepodarilo se Zavrit com pro mastra");
                return "0";
            }

        }
        //////// UCA CODE ////////////////////////

        private bool TestWriteRFcalibration(TreeNode node)
        {
            // Writes calibrationfinal with C<value> and accepts any reply containing that text, so
            // value 41 needs C41 in the reply. Without a calibration run the value is -1 and C-1
            // is sent. Failure turns the node red, calls ShowError and then shows a notice dialog.
            string param = calibrationfinal.ToString();
            
            string odpoved = function_UCA(UCA_FC.WriteRFCal,param );
            string porovnaniword = "C"+param;
            Writelog("Požadovaná odpověď: " + porovnaniword + ", vyčtená odpoveď: " + odpoved);
            if (odpoved.Contains(porovnaniword) == false)
                {
                Writeprotocol("SET", "Save RF Calibration", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                node.Checked = false;
                ShowError("RF calibration write failed");
                FormWhatDoNext f = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                f.ShowDialog();
                return false;
            }
            else { Writeprotocol("SET", "Save RF Calibration: " + calibrationfinal.ToString(), "OK"); node.BackColor = System.Drawing.Color.LightGreen; node.Checked = false; return true; }
        }

        /// <summary>
        /// Checks the modulated transmitter in three channel-bandwidth views, then emissions above
        /// 1 GHz while transmitting, and below and above 1 GHz while receiving. Each view returns
        /// peaks below, at and above the channel (max1/amax1, max2/amax2, max5/amax5), and the side
        /// peaks are judged relative to the center. The first failing limit turns the node red and
        /// returns false, and the commands that stop modulation and receive mode run only on the
        /// passing path.
        /// </summary>
        private bool TestRFChannelUsage(TreeNode node)
        {
            float frekvence = 0f;
            float amplitud = 0.0f;
            float max1 = 0f; float amax1 = 0f;
            float max2 = 0f; float amax2 = 0f;
            float max5 = 0f; float amax5 = 0f;
           
           
            // Needs the exact echo X1 CR LF X 1 CR LF; otherwise it returns false at once with no
            // ShowError and leaves the node to Test.
            string odpoved = function_UCA(UCA_FC.SetRFModulation,"1");
            if (odpoved != "X1" + "\r\n" + "X 1" + "\r\n")
            {
                Writelog("Invalid response on Modulation ON, resp: " + odpoved);
                return false;
            }
            else
            {
                //1xChannelBW emission
                spektrak.SAConfig1chBW();
                
                spektrak.saGetMax1ChBW(ref max1, ref amax1, ref max2, ref amax2, ref max5, ref amax5);

                Writelog(string.Format("chb 1: ", new object[]{}));
                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", (max1 / 1000000)) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", (amax1)) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", (amax1 - amax2)) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", (max2 / 1000000)) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", (amax2)) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", (max5 / 1000000)) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", (amax5)) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", (amax5 - amax2)) + "dBm");

               
                // 1x limit: both side peaks must be more than 30 dB below the center peak. A
                // center of -10 dBm with a low side of -45 dBm gives -35, which passes here but
                // would fail the 36 dB limit of the wider views.
                if ((amax5 - amax2 < -30 & amax1 - amax2 < -30))
                {Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm",(amax1 - amax2), (amax5 - amax2)), "OK"); } else
                {
                   Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", (amax1 - amax2), (amax5 - amax2)), "ERROR");                  
                    node.BackColor = System.Drawing.Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext f = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    f.ShowDialog();
                    return false;
                    
                }
                

                //2xChannelBW emission
                spektrak.SAConfig2chBW();
                // The 2x view uses the same relative measure with the tighter -36 dB limit.
                spektrak.saGetMax2ChBW(ref max1, ref amax1, ref max2, ref amax2, ref max5, ref amax5);

                Writelog(string.Format("chb 2: ", new object[] { }));
                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", (max1 / 1000000)) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", (amax1)) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", (amax1 - amax2)) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", (max2 / 1000000)) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", (amax2)) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", (max5 / 1000000)) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", (amax5)) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", (amax5 - amax2)) + "dBm");
                 
                if (amax5 - amax2 < -36 & amax1 - amax2 < -36)
                { Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (amax1 - amax2), (amax5 - amax2)), "OK"); }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (amax1 - amax2), (amax5 - amax2)), "ERROR");                   
                    node.BackColor = System.Drawing.Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext f = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    f.ShowDialog();
                    return false;
                }

                //5xChannelBW emission
                spektrak.SAConfig5chBW();
               
                // The 5x view also fills the spectrogram field that EndTest uploads.
                spektrak.saGetMax5ChBW(ref max1, ref amax1, ref max2, ref amax2, ref max5, ref amax5,ref spectrogram);

                Writelog(string.Format("chb 5: ", new object[] { }));
                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", (max1 / 1000000)) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", (amax1)) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", (amax1 - amax2)) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", (max2 / 1000000)) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", (amax2)) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", (max5 / 1000000)) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", (amax5)) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", (amax5 - amax2)) + "dBm");
                  
                if (amax5 - amax2 < -36 & amax1 - amax2 < -36)
                { Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (amax1 - amax2), (amax5 - amax2)), "OK"); }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (amax1 - amax2), (amax5 - amax2)), "ERROR");                    
                    node.BackColor = System.Drawing.Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext f = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    f.ShowDialog();
                    return false;
                }


                //emission > than 1 GHz
                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref frekvence, ref amplitud);

                Writelog(string.Format("emission > 1 GHz: ", new object[] { }));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", (frekvence / 1000000)) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", (amplitud)) + "dBm");
                  
                // Transmit emissions above 1 GHz have an absolute limit: the strongest peak must
                // be below -30 dBm.
                if (amplitud < -30)
                { Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvence / 1000000, amplitud), "OK"); }
                else
                {
                    Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvence / 1000000, amplitud), "ERROR");                    
                    node.BackColor = System.Drawing.Color.Red;
                    node.Checked = false;
                    ShowError("Tx Emission Error");
                    FormWhatDoNext f = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při vysílání ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    f.ShowDialog();
                    return false;
                }
                   


            }

            // Stops modulation; a wrong reply is only logged.
            odpoved = function_UCA(UCA_FC.SetRFModulation, "0");
            string porovnaniword = "X0" + "\r\n" + "X 0" + "\r\n";
            if (odpoved != porovnaniword)
            {
                Writelog("ERROR command X0");
            }

            // Receive mode must be confirmed with F1 CR LF F 1 CR LF before the receive limits
            // apply: below -57 dBm under 1 GHz and below -47 dBm above it.
            odpoved = function_UCA(UCA_FC.SetRFRx, "1");

            if (odpoved != "F1" + "\r\n" + "F 1" + "\r\n")
            {
                Writelog("Invalid response on Rx ON, resp: " + odpoved);
                return false;
            }
             else
            {
               
                //emission < 1 GHz
                spektrak.SAConfigEmissionLB();
                spektrak.saGetMaxEmissionLB(ref frekvence, ref amplitud);

                Writelog(string.Format("emission < 1 GHz: ", new object[] { }));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", (frekvence / 1000000)) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", (amplitud)) + "dBm");
                  
                if (amplitud < -57)
                { Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", frekvence / 1000000, amplitud), "OK"); }
                else
                {                   
                    Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", frekvence / 1000000, amplitud), "ERROR");                    
                    node.BackColor = System.Drawing.Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");
                    FormWhatDoNext f = new FormWhatDoNext("Nevyhovuje emisema pod 1 GHz při příjmu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    f.ShowDialog();
                    return false;
                }
                   

                //emission > than 1 GHz
                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref frekvence, ref amplitud);

                Writelog(string.Format("emission > 1 GHz: ", new object[] { }));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", (frekvence / 1000000)) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", (amplitud)) + "dBm");
                  
                if (amplitud < -47)
                { Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvence / 1000000, amplitud), "OK"); }
                else
                {                   
                    Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvence / 1000000, amplitud), "ERROR");                    
                    node.BackColor = System.Drawing.Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");
                    FormWhatDoNext f = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při příjmu ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    f.ShowDialog();
                    return false;
                }
                   
            }
                     
            // Reads off anything left on the port so it cannot mix with the F0 reply compared
            // below.
            string bufferribreradu = STLinkport.ReadExisting();

            odpoved = function_UCA(UCA_FC.SetRFRx, "0");
            porovnaniword = "F0" + "\r\n" + "F 0" + "\r\n";
            if (odpoved != porovnaniword)
            {
                Writelog("ERROR command F0");
            }
            else { Writelog("Ukončení měření emisí."); }
            
            
            node.BackColor = System.Drawing.Color.LightGreen;
            node.Checked = false;
            return true;

        }

        /// <summary>
        /// Powers channel 2, waits 2 s, and passes when the D reply contains D OK; failure turns
        /// the node red, calls ShowError and shows a notice.
        /// </summary>
        private bool TestDALI(TreeNode node)
        {
            RIGOLDP832A.writeLine(":OUTP CH2,ON");
            Thread.Sleep(2000);

            string odpoved = function_UCA(UCA_FC.ReadDALI, "");
            Writelog("Vyčtená odpoveď   : " + odpoved);
            if (odpoved.Contains("D OK") == true)
            {
                Writeprotocol("DALI","DALI bus", "OK");
                node.BackColor = System.Drawing.Color.LightGreen;
                node.Checked = false;
                return true;

            }
            else
            {
                Writeprotocol("DALI", "DALI bus", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                node.Checked = false;
                ShowError("DALI bus not worked!");
                FormWhatDoNext f = new FormWhatDoNext("Nefunkční DALI sběrnice!", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                f.ShowDialog();
                return false;
            }
           
        }

        /// <summary>
        /// Measures channel 2 power before and 5 s after sending P1, and passes when both readings
        /// lie strictly between 0.001 and 0.02 W. An out-of-window normal reading fails before the
        /// low reading is judged, and Test sets the node color.
        /// </summary>
        private bool LowPowerMode(TreeNode node)
        {
            RIGOLDP832A.writeLine(":MEAS:POWE? CH2");
            double normalpower =Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));
            
            // WriteLine ends the command with SerialPort.NewLine, not the CR LF that Write_UCA
            // adds, and no reply is read.
            STLinkport.WriteLine("P1");            
            Thread.Sleep(5000);
            RIGOLDP832A.writeLine(":MEAS:POWE? CH2");
            double lowpower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".",","));
            //min 0.001W, max 0,02 W
            if (normalpower > 0.001 & normalpower < 0.02) { Writelog("Normal power mode: " + normalpower + " W"); Writeprotocol("NORPWR", "Normal power mode: " + normalpower + " W","OK"); } else
            {
                Writelog("Normal power mode: " + normalpower + " W");
                Writeprotocol("NORPWR", "Normal power mode: " + normalpower + " W", "ERROR");
                ShowError("Normal power mode: " + normalpower + " W");
                return false;
            }
            // 0.0150 W passes, while 0.0200 W fails because the upper bound is exclusive.
            if (lowpower > 0.001 & lowpower < 0.02) { Writelog("Low power mode: " + lowpower + " W"); Writeprotocol("LOWPWR", "Low power mode: " + lowpower + " W","OK"); } else
            {
                Writelog("LOW power mode: " + lowpower + " W");
                Writeprotocol("LOWPWR", "Low power mode: " + lowpower + " W", "ERROR");
                ShowError("Low power mode: " + lowpower + " W");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets a new RF address for the board from the server, writes it to the board as a decimal
        /// serial number, and confirms the pairing with the server. It returns true only when the
        /// board echoes the value and the confirmation contains OK. Server-side failures return
        /// false without ShowError, which Test then calls.
        /// </summary>
        private bool SETRFAddress(TreeNode node)
        {
           
            datafromserver = SERVER.SEND(@"galsavel_vyroba/dps_info.php?type=pridelit_rf-addr&id_vyrobku=" + FormStart.moduleID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(';');

            // The first reply line is expected as OK;<hex address>, and OK anywhere in the first
            // field is accepted.
            if (rozdelenaradka[0].Contains("OK"))
            {
                RFaddress = rozdelenaradka[1].Replace("0x","").Replace("0X","");
                // Convert.ToInt32 with base 16 accepts an optional 0x prefix, so OK;0x1A2B gives
                // RFaddress 1A2B and decimal 6699 (1·4096 + 10·256 + 2·16 + 11).
                string hodnotadesitkova = Convert.ToString(Convert.ToInt32(rozdelenaradka[1], 16), 10);
                Writelog("Get RFaddres : " + RFaddress);
                Writelog("Converted RFaddres : " + hodnotadesitkova);
                // Both buffers are discarded so the WriteSN reply is not mixed with older input.
                STLinkport.DiscardInBuffer();
                STLinkport.DiscardOutBuffer();
                string odpoved = function_UCA(UCA_FC.WriteSN, hodnotadesitkova );
                string porovnaniword = "S" + hodnotadesitkova ;
                Writelog("Požadovaná odpověď: " + porovnaniword);
                Writelog("Vyčtená odpoveď   : " + odpoved);

                // For 6699 the reply must contain S6699.
                if (odpoved.Contains(porovnaniword)==true)
                {
                    // The confirmation sends the address back in hex with a 0x prefix.
                    datafromserver = SERVER.SEND(@"galsavel_vyroba/dps_info.php?type=naparovat_rf-addr&vyrobni_cislo_dps="+ DPSmainserialnumber+"&rf-addr=0x"+RFaddress, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(';');

                    if (rozdelenaradka[0].Contains("OK"))
                    {
                        Writeprotocol("SET", "Set RFaddress: 0x" + RFaddress, "OK");
                        return true;

                    }
                    else {
                        Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                        Writelog(rozdelenaradka[0]);
                        return false;                        
                    }
                }
                else {
                    Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                    node.BackColor = System.Drawing.Color.Red;
                    node.Checked = false;
                    ShowError("Nepodařilo se zapsat seriove cislo.");
                    FormWhatDoNext f = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    f.ShowDialog();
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
        /// Sends A, waits 200 ms, and reads the temperature as the five characters from index 27 of
        /// the reply, with the dot turned into a comma for parsing. It passes strictly between 10
        /// and 40 °C, and a reply shorter than 32 characters makes Substring throw.
        /// </summary>
        void TestTemperature(TreeNode node)
        {
            STLinkport.Write("A\r\n");
            Thread.Sleep(200);
            string Valsradek = STLinkport.ReadExisting();
            string tempstring = Valsradek.Substring(27, 5).Replace('.', ',');
            double tempnum = Convert.ToDouble(tempstring);
            if (tempnum >10 && tempnum <40)
            {
                Writelog("Test temperature: " + tempnum + "°C OK");
                Writeprotocol("TEMP", "Test temperature: " +tempnum + "°C", "OK");
                node.Checked = false;
                node.BackColor = System.Drawing.Color.LightGreen;
            }
            else
            {
                Writelog("Test temperature: " + tempnum + "°C ERROR");
                Writeprotocol("TEMP", "Test temperature: " + tempnum + "°C", "ERROR");
                node.Checked = false;
                node.BackColor = System.Drawing.Color.Red;
                ShowError("Test Temperature "+tempnum +"°C - ERROR");
            }
           

        }

        /// <summary>
        /// Sweeps the configured range into spectrogram and sends it with the sweep settings to the
        /// server. The server's reply text becomes the protocol status, and the step passes when it
        /// contains OK.
        /// </summary>
        void CreateSpectrogram(TreeNode node)
        {
            Writelog("Vytváření spektrogramu...");
            node.Checked = false;
            // A failed sweep is reported without contacting the server, and spectrogram keeps
            // whatever the analyser left in it.
            if (spektrak.Spektrum(ref spectrogram, center, span, RBW)==true)
            {
                Writelog("Vytvoření spektrogramu - OK");
                Writelog("Odesílání spektrogramu...");
                string odpoved = SERVER.SENDSPECTROGRAM(DPSmainserialnumber, "spektrogram", string.Join("\n", spectrogram),center,span,RBW,mode);
                if (odpoved.Contains("OK"))
                {
                    Writelog("Vyhodnocení spektrogramu "+odpoved);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu",odpoved);
                    node.BackColor = System.Drawing.Color.LightGreen;
                }else
                {
                    Writelog("Vyhodnocení spektrogramu " + odpoved);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", odpoved);
                    ShowError("Vyhodnocení spektrogramu "+odpoved);
                    node.BackColor = System.Drawing.Color.Red;
                }
            }
            else
            {
                Writelog("Vytvoření spektrogramu - ERROR");
                Writeprotocol("SPE", "Vytvoření spektrogramu", "ERROR");                
                ShowError("Vytvoření spektrogramu - ERROR");
                node.BackColor = System.Drawing.Color.Red;
            }
           
        }

        #endregion
    }
}
