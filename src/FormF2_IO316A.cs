/*
 * Runs one production test of a board per pass, all on the UI thread: Form_Load calls Start, which
 * connects the power source, reads server parameters, asks for the board serial and calls Test,
 * which runs the checked nodes of treeView1 in fixed index order before EndTest uploads the
 * results and asks how to continue. Steps share state through fields: the error flag, the serial
 * number, FWID, calibrationfinal and the spectrogram array. One serial port, STLinkport, carries
 * every text command to the board's test firmware. On the first failure, ShowError unchecks every
 * node, so the remaining steps are skipped but EndTest still runs.
 */
using DIAMETRAL_ac250;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;
using System.Web.Script.Serialization;


namespace AutoTester3
{
    public partial class FormF2_IO316A : System.Windows.Forms.Form
    {

        private delegate void BarCodeEnd();
        /// <summary>
        /// Commands that function_UCA dispatches. Each value maps to one short text command written
        /// to STLinkport, or to opening or closing that port; the reply format differs per command,
        /// so callers compare it against their own expected string.
        /// </summary>
        private enum UCA_FC { Connect, Close, ReadRegister, WriteRegister, ReadRFCal, WriteRFCal, ReadADCal, WriteADCal, ReadValue, SetRFRx, SetRFNosna, SetRFCal, SetECHO, ReadSN, WriteSN, SetLCD, ClearLCD, Reset, Read, LowEnergy, SetRFModulation };

        /// <summary>
        /// Power source for the board under test. Start creates and connects a new instance on
        /// every pass, because EndTest and the label step disconnect it.
        /// </summary>
        DIAMETRAL_ac250.DiametralAC250 diametralAC250;
        FindSettings findsetting = new FindSettings();
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// The single serial link to the test firmware. The constructor opens it, and it is used
        /// both through Write_UCA/Read_UCA and directly by TestDIDO, TestOneWire,
        /// TestRFChannelUsage and the READY check in Test.
        /// </summary>
        SerialPort STLinkport = new SerialPort();

        // Spektrak
        sadev.SAdev spektrak = new sadev.SAdev();

        // UCA
        string pom1 = "";

        /// <summary>
        /// This is kept across boards for the life of the form. Once the operator declines printing
        /// in CreateLabel, it turns false and later boards skip the print question.
        /// </summary>
        bool printlabel = true;
        /// <summary>
        /// Test resets this for each board. ShowError sets it, and reads it so that only the first
        /// failure of a board shows a dialog; EndTest uses it to choose the OK or ERROR display and
        /// the upload status.
        /// </summary>
        bool error;
        string DPSmainserialnumber;
        string DPSname;
        string DPSID;
        string addressID;
        /// <summary>
        /// Readout protection level that is appended as "RDP=" to the options of the final firmware
        /// upload. Start sets it from server parameter 143.
        /// </summary>
        string RDP = "";
        /// <summary>
        /// Each successful UploadChip call appends one firmware path and a trailing comma to this
        /// text.
        /// </summary>
        string FWNAME;
        /// <summary>
        /// Firmware IDs, each followed by a comma, for example "12,15,". Start clears it, and
        /// CreateLabel removes the last comma before it registers the board.
        /// </summary>
        string FWID;
        /// <summary>
        /// Holds only the hex digits of the address that the server assigned; the "0x" prefix is
        /// removed and added back when the pairing is confirmed.
        /// </summary>
        string RFaddress;
        /// <summary>
        /// This one buffer is reused for every server reply, split into lines. Each caller reads it
        /// right after its own SEND, so no step may rely on what an earlier step left in it.
        /// </summary>
        string[] datafromserver;
        string[] rozdelenaradka;

        // RF modulace
        double center = 2.0125E+9;
        /// <summary>
        /// With center 2.0125 GHz and span 3.975 GHz, the sweep in CreateSpectrogram runs from
        /// 2.0125e9 − 1.9875e9 = 25 MHz up to 2.0125e9 + 1.9875e9 = 4 GHz, at a resolution
        /// bandwidth of 100 kHz.
        /// </summary>
        double span = 3.975E+9;
        double RBW = 100E+3;
        /// <summary>
        /// Passed unchanged to SENDSPECTROGRAM together with the sweep settings above.
        /// </summary>
        string mode = "rx";
        /// <summary>
        /// saGetMax5ChBW fills this array during TestRFChannelUsage, and CreateSpectrogram
        /// overwrites it. EndTest uploads whatever the array holds by then.
        /// </summary>
        float[] spectrogram = null;

        // RF kalibrace
        float frekvencefinal = 0;
        /// <summary>
        /// A value of -1 means that no calibration point was accepted. TestRFCalibrate resets it at
        /// each start, and TestWriteRFcalibration sends it to the board as it stands.
        /// </summary>
        int calibrationfinal = -1;
        /// <summary>
        /// The starting level is far below any real carrier; the field is overwritten only when a
        /// calibration point is accepted.
        /// </summary>
        float amplitudefinal = -200;



        /// <summary>
        /// The port is opened here, before Load, so it stays open across repeated Start passes in
        /// the same form. Form_Closed closes it.
        /// </summary>
        public FormF2_IO316A()
        {
            InitializeComponent();
            // Port name and line settings come from OpenCommunicationwithmodule; the test firmware
            // only answers once the board is powered and programmed in Test.
            OpenCommunicationwithmodule();
        }

        /// <summary>
        /// One pass for one board. Start resets the display and the per-board state, scans the
        /// serial, runs Test, and then goes back to the label, closes the form or stays open,
        /// depending on the choice made in EndTest's dialog.
        /// </summary>
        void Start()
        {
            // Counts repeated scans that gave no serial. The check below lets the operator try
            // three times in total before the form closes.
            int attemps = 0;
        // Both the next board and a repeated scan come back to this label, so everything below
        // must reset what the previous pass left behind.
        start:
            BtInfo.Visible = false;
            // Cleared so that CreateLabel registers only the firmware uploaded for this board.
            FWID = "";
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

            // Test uses the Checked flag as its run flag, so every step is switched back on for
            // the new board. LightGray marks a step that has not run yet; steps later turn it
            // green or red.
            foreach (TreeNode rootnode in treeView1.Nodes)
            {
                rootnode.Checked = true;
                rootnode.BackColor = Color.LightGray;
            }
            treeView1.SelectedNode = null;
            treeView1.Refresh();

            this.Text = FormStart.moduleNAME;


            findpic.FIND("automat", splitContainer5.Panel2, Name);

            // Rebuilt on every pass because EndTest, or a failed scan, disconnects it. The output
            // is switched off right after connecting, so the fixture stays unpowered while the
            // operator inserts the board.
            diametralAC250 = new DiametralAC250(findsetting.FindValueOf("DiametralAC250 port"), 9600);
            if (diametralAC250.Connect())
            {
                diametralAC250.SetOut(false);
                Writelog("DiametralAC250 connection OK");
            }
            else { Writelog("DiametralAC250 connection ERROR"); }



            // Server parameter 143 chooses the readout protection level. Only a reply that
            // contains the first matched text gives level 0; the second text and any other reply,
            // including an error, give level 1.
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=143", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Ochrana procesoru - parametr 143: " + datafromserver[0]);
            if (datafromserver[0].Contains("žádná"))
            {
                RDP = "0";
            }
            else if (datafromserver[0].Contains("proti vyčtení"))
            {
                RDP = "1";
            }
            else
            {
                RDP = "1";
            }

            // Cleared first, so the serial taken after the dialog can only be one set while this
            // dialog was open.
            FormStart.qrcode = null;
            FormQRCode formqr = new FormQRCode("Načti DPS");
            formqr.ShowDialog();
            DPSmainserialnumber = FormStart.qrcode;
            // The padding affects only the protocol text, e.g. "1234" becomes "001234"; the checks
            // below still use the raw scanned value.
            Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, '0'));

            // An empty, null or all-zero serial counts as a failed scan. After the third failed
            // scan the form is closed instead of going back to start.
            if (DPSmainserialnumber == "" | DPSmainserialnumber == null | DPSmainserialnumber == "000000")
            {
                diametralAC250.Disconnect();
                if (attemps < 2) { attemps++; goto start; }
                else { Close(); return; }
            }
            else
            {
                // Waits for the operator to confirm that the board is in the fixture and the lid
                // is closed, before Test switches on power.
                FormWhatDoNext wd = new FormWhatDoNext("Vložte DPS do fixtury a zavřete víko!",
                   "Vloženo", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                wd.ShowDialog();

                Test();
            }

            // The returnvalue left by EndTest's dialog decides what follows: 1 restarts for the
            // next board, 2 and 3 close the form with different work values, and 4 leaves the form
            // open and idle.
            if (FormStart.returnvalue == 1) { goto start; }
            if (FormStart.returnvalue == 2) { FormStart.work = "mechanical"; Close(); }
            if (FormStart.returnvalue == 3) { FormStart.work = ""; Close(); }
            if (FormStart.returnvalue == 4) { FormStart.work = ""; }

        }

        /// <summary>
        /// Runs the steps in tree-node index order, 0 to 11. Each step runs only while its node is
        /// still checked, so one call to ShowError (which unchecks all nodes) skips every later
        /// step. EndTest always runs at the end.
        /// </summary>
        void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);

            // FW upload ST - load BL
            treeView1.SelectedNode = null;
            // Reset here so that ShowError can still show its dialog and mark this board as
            // failed, and so that EndTest uploads no spectrogram of the previous board.
            error = false;
            spectrogram = null;
            if (treeView1.Nodes[0].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[0];
                // The board gets 230 V and 2 s to settle before the first upload. FindFWs must run
                // before UploadChip, and it runs only in this step, so the test and final uploads
                // below use the FormStart.FW table filled here.
                diametralAC250.SetVoltage(230); diametralAC250.SetOut(true); Thread.Sleep(2000);
                FindFWs(FormStart.moduleID);
                Writelog("UploadChip FW - bootloader");

                // The bootloader upload writes RDP=0. The final upload later writes the protection
                // level that Start chose, so the uploads in between can reach the chip.
                UploadChip("U1a", "-c SWD UR -OB RDP=0 -OB IWDG_SW=1 -ME -P", "", treeView1.Nodes[0]);
            }

            // FW upload ST - load test app
            if (treeView1.Nodes[1].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[1];
                Writelog("UploadChip FW - test"); 

                // The "-Rst" option is passed as the post-arguments, so the test application is
                // started right after programming.
                UploadChip("U1b", "-c SWD UR -P", "-Rst", treeView1.Nodes[1]);

                // Power cycle of 2 s off and 2 s on. The first ReadExisting throws away anything
                // received before or during the off phase, so only text sent after power-on is
                // checked for READY.
                diametralAC250.SetOut(false);
                Thread.Sleep(2000);

                string readdata = STLinkport.ReadExisting();

                diametralAC250.SetOut(true);
                Thread.Sleep(2000);

                readdata = STLinkport.ReadExisting();
                Writelog(readdata);
                if (readdata.Contains("READY"))
                {
                    Writelog("Test aplication READY - OK");
                }
                else
                {
                    Writelog("Test aplication READY - ERROR");
                    ShowError("Test aplication READY - ERROR");
                }


            }

            // TestRFCallibrate - kalibrace RF dle kanalu
            if (treeView1.Nodes[2].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[2];

                Writelog("SA44A init");

                // Calibration and the channel measurements need the spectrum analyser. If it
                // cannot connect, ShowError stops all later steps, including the calibration
                // write.
                if (!spektrak.Connect())
                {
                    ShowError("Not possible connect spectrum analyser!");
                }
                else
                {

                    Writelog("Spectrum analyser found: " + spektrak.DevInfo());

                    // SAConfig prepares the analyser for the single-peak search that
                    // TestRFCalibrate uses. The channel tests later switch it to other settings
                    // with their own config calls.
                    if (!spektrak.SAConfig())
                    {
                        Writelog("ERROR not possible configure spectrum analyser");
                        ShowError("Not possible configure spectrum analyser!");
                    }
                    else
                    {
                        // On failure TestRFCalibrate has already called ShowError, so the
                        // ShowError call below does nothing, because error is then set.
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

            // TEST 2 - zápis kalbirace RF dle kanalu
            if (treeView1.Nodes[3].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[3];
                // Runs only after a calibration that succeeded or was skipped, because a failed
                // calibration unchecks this node through ShowError.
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

            // TEST 3 - Vyhodnoceni vyuziti kanalu
            if (treeView1.Nodes[4].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[4];
                // No ShowError call here, because TestRFChannelUsage reports each failed limit
                // itself before it returns false.
                if (TestRFChannelUsage(treeView1.Nodes[4]))
                {
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.Red;
                }
            }

            //vytvořeni spektogramu
            if (treeView1.Nodes[5].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[5];
                // CreateSpectrogram unchecks its node first and colors it according to the
                // server's verdict.
                CreateSpectrogram(treeView1.Nodes[5]);
            }

            // DO/DI test - TEST 4
            if (treeView1.Nodes[6].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[6];
                TestDIDO(treeView1.Nodes[6]);
            }

            // OneWire test - TEST 5
            if (treeView1.Nodes[7].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[7];
                TestOneWire(treeView1.Nodes[7]);
            }

            // Zápis RFAdremu
            if (treeView1.Nodes[8].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[8];
                // SETRFAddress calls ShowError only when writing to the board fails. When the
                // server gives no address, or the pairing is not confirmed, the ShowError call
                // below is the one that shows.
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

            // parametrizace DPS - zápis do flash
            if (treeView1.Nodes[9].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[9];
                Writelog("Parametrization sector");
                // The return value is not used. A failed parametrization upload only turns the
                // node red and does not set error.
                UploadParametrization("-c SWD UR -P", "", treeView1.Nodes[9]);
            }

            // FW upload ST - load final
            if (treeView1.Nodes[10].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[10];
                Writelog("UploadChip FW - final"); 
                // The final upload gets the start address 0x08000000, option bytes that include
                // the RDP level chosen in Start, and a reset.
                UploadChip("U1c", "-c SWD UR -P", "0x08000000 -OB BOR_LEV=4 -OB IWDG_SW=0 -OB RDP=" + RDP + " -Rst", treeView1.Nodes[10]);
            }

            // VYTVORENI STITKU
            if (treeView1.Nodes[11].Checked)
            {
                // The board is switched off before the label step, because no later step needs
                // power. This step runs only when no error occurred, since ShowError unchecks this
                // node as well.
                diametralAC250.SetVoltage(0); diametralAC250.SetOut(false);
                if (diametralAC250.Disconnect()) { Writelog("Power disconnected."); }

                treeView1.SelectedNode = treeView1.Nodes[11];
                CreateLabel(FormStart.moduleID, treeView1.Nodes[11]);
                treeView1.Refresh(); Application.DoEvents();
            }

            // Runs after both passing and failing boards, so power off, result upload and the
            // next-action dialog always take place.
            EndTest();
        }

        /// <summary>
        /// Finishes a board. It switches off the instruments, uploads protocol, log and spectrogram
        /// under the board serial together with the error flag, shows OK or ERROR, and asks how to
        /// continue. Start reads that answer.
        /// </summary>
        void EndTest()
        {

            // Switches the power off again, because the label step, which also does this, is
            // skipped after any error.
            diametralAC250.SetVoltage(0); diametralAC250.SetOut(false);
            if (diametralAC250.Disconnect()) { Writelog("Power disconnected."); }
            spektrak.Close();

            // Any exception during these uploads is caught and ignored, so the result display and
            // the dialog below always follow.
            try
            {
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                // The spectrogram data goes up as one value per line, joined with "\n".
                if (spectrogram.Length != 0) { SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "spektrogram", string.Join("\n", spectrogram), error); }
            }
            catch { }

            // Only a failed board sends its log by email, through SendEmail.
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
                email.SEND(Name, TbLog.Text);
            }

            // Start reads the returnvalue left by this dialog to choose between the next board,
            // closing the form and staying open.
            FormWhatDoNext wdn = new FormWhatDoNext("Jak chcete pokračovat?",
                "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            wdn.ShowDialog();
        }

        /// <summary>
        /// Registers the uploaded firmware for this board on the server and, on success, may print
        /// a "Tested" label. Steps with errors never reach it, because ShowError unchecks this
        /// node.
        /// </summary>
        void CreateLabel(string idvyrobku, TreeNode node)
        {
            // FWID ends with a comma after UploadChip, so the last character is removed: "12,15,"
            // is sent as "12,15".
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps" +
                "&vyrobni_cislo_dps=" + DPSmainserialnumber +
                "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID +
                "&id_adresace=" + addressID +
                "&id_fixtury=" + findsetting.FindValueOf("Kazeta") +
                "&id_zamestnance=" + FormStart.UzivatelID +
                "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID), "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // Only a reply of exactly "OK;" followed by this board's serial counts as a successful
            // registration; any other first line is shown to the operator and logged as ERROR.
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");
                if (printlabel)
                {

                    FormWhatDoNext wd = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n" +
                        " Chcete vytisknout označovací štítek?\r\n",
                        "Netisknout", "", "Vytisknout", "",
                        Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                    wd.ShowDialog();

                    // Choice 1 skips printing and turns printlabel off for later boards. Choice 3
                    // prints and keeps asking. Any other value also turns printlabel off.
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            printlabel = false;
                            break;
                        case 3:
                            string line_1 = "Otestováno";
                            string line_2 = "PN:" + FormStart.moduleID;
                            string line_3 = "DPS SN:" + DPSmainserialnumber;
                            string line_4 = FormStart.uzivatelJmeno;
                            string line_5 = DateTime.Now.ToString();
                            string line_6 = DPSmainserialnumber;
                            string line_7 = "DPS " + DPSmainserialnumber;
                            string line_8 = "Tested";
                            string line_9 = "1";
                            string line_10 = FormStart.printerNAME;
                            {
                                PrintLabelviamng labelprinter = new PrintLabelviamng();
                                labelprinter.Print(line_1, line_2, line_3, line_4, line_5, line_6, line_7, line_8, line_9, line_10);
                            }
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

            // Unchecked on both branches, so the registration is never repeated for this board.
            node.Checked = false;
        }

        /// <summary>
        /// Handles the first failure of a board and ignores all later ones, because it checks the
        /// error flag it sets itself. It offers an error label or the defect list, records the
        /// error in the protocol and unchecks every node, so Test runs no further steps.
        /// </summary>
        void ShowError(string chyba)
        {
            if (!error)
            {
                FormWhatDoNext wd = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n",
                    "Vytisknout", "", "Netisknout", "Zobrazit soubor závad",
                    Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                wd.ShowDialog();

                switch (FormStart.returnvalue)
                {
                    case 1:
                        // The text is padded to 130 characters and split into label lines of 60
                        // and 70 characters. For example, "Calibration Error" (17 characters)
                        // gives line_2 = characters 0–59 and line_3 = characters 60–129, which are
                        // all spaces. A longer text is cut off at 130 characters on the label.
                        chyba = chyba.PadRight(130, ' ');
                        string line_1 = "ERROR: ";
                        string line_2 = chyba.Substring(0, 60);
                        string line_3 = chyba.Substring(60, 70);
                        string line_4 = FormStart.uzivatelJmeno;
                        string line_5 = DateTime.Now.ToString();
                        string line_6 = DPSmainserialnumber;
                        string line_7 = DPSmainserialnumber;
                        string line_8 = "ERROR";
                        string line_9 = "1";
                        string line_10 = FormStart.printerNAME;
                        {
                            PrintLabelviamng printlabel = new PrintLabelviamng();

                            printlabel.Print(line_1, line_2, line_3, line_4, line_5, line_6, line_7, line_8, line_9, line_10);
                        }
                        break;
                    case 3:
                        break;
                    case 4:
                        AT.FormShowDefects showdefekt = new AT.FormShowDefects();
                        showdefekt.ShowDialog();
                        break;
                }
                // When the print branch ran, chyba was padded, so the protocol line then carries
                // the trailing spaces too.
                Writeprotocol("TEST", " ERROR: " + chyba, "");
                // Unchecking every node is what stops Test: each later step, including the label
                // step, sees its node unchecked and is skipped.
                foreach (TreeNode rootnode in treeView1.Nodes)
                {
                    rootnode.Checked = false;
                }
                // Set last, so the error dialog above appears only for the first failure of the
                // board.
                error = true;
            }
        }

        /// <summary>
        /// Loads the firmware list for the product into FormStart.FW, which UploadChip reads. Each
        /// non-empty reply line is split on ';'. Field 4 is the designation matched against "U1a"
        /// etc., field 3 the processor type, field 2 the file path, field 0 the firmware ID, and
        /// fields 6 and 5 the board name and ID.
        /// </summary>
        void FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The first reply line is blanked so the loop below skips it. The table therefore gets
            // one row per non-empty line after it.
            datafromserver[0] = "";
            int i = 0;
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];
            foreach (string line in datafromserver)
            {
                if (line != "")
                {
                    rozdelenaradka = line.Split(new[] { ';' });
                    FormStart.FW[i, 0] = rozdelenaradka[4];
                    FormStart.FW[i, 1] = rozdelenaradka[3];
                    // The path is stored with backslashes, e.g. "fw/app.hex" becomes "fw\app.hex".
                    FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\");
                    FormStart.FW[i, 3] = rozdelenaradka[0];
                    // Every line overwrites these values, so the last non-empty line wins.
                    // UploadChip sends DPSID in its server check.
                    DPSname = rozdelenaradka[6];
                    DPSID = rozdelenaradka[5];
                    i++;
                }
            }
        }

        /// <summary>
        /// Finds each firmware row whose processor type matches a FormStart.PROCESORTYPE entry and
        /// whose designation contains oznaceninaDPS. It asks the server whether the board may be
        /// programmed, then calls the upload method named in the processor table. The first
        /// successful upload returns at once and records the firmware in FWID and FWNAME; with no
        /// matching row the board fails through ShowError.
        /// </summary>
        void UploadChip(string oznaceninaDPS, string preargs, string postargs, TreeNode node)
        {

            for (int j = 0; j < FormStart.FW.GetLength(0); j++)
            {
                for (int f = 0; f < FormStart.PROCESORTYPE.GetLength(0); f++)
                {
                    // Both matches are substring tests: the processor type in PROCESORTYPE[f, 0]
                    // must be contained in the row's type, and the designation passed in, such as
                    // "U1b", must be contained in the row's designation.
                    if (FormStart.FW[j, 1].Contains(FormStart.PROCESORTYPE[f, 0]))
                    {
                        if (FormStart.FW[j, 0].ToString().Contains(oznaceninaDPS))
                        {

                            string processorname = FormStart.PROCESORTYPE[f, 1];
                            // An empty handler name means the processor cannot be programmed here.
                            // The method returns with the node left unchanged and without calling
                            // ShowError.
                            if (processorname == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně."
                                    , "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                return;
                            }

                            // kontrola, zda se DPS nenachází v programovací frontě
                            if (FormStart.qrcode != "" & FormStart.qrcode != null)
                            {
                                //1. kotrola jestli je volná na programování
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                // The server check runs only when a scanned code is present.
                                // Without one, control falls through to the programuj label
                                // directly.
                                Writelog ("Je dps volná k programování ? " + datafromserver[0] + "OK");

                                // Codes 1, 4 and 5 go to ShowError and return. Codes 2 and 3
                                // let the operator release the board on the server and continue to
                                // programming. Any other "error;" code goes to ShowError below.
                                if (datafromserver[0].Contains("error;1"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                } // neni osazena!

                                if (datafromserver[0].Contains("error;2"))
                                {
                                    DialogResult result = MessageBox.Show(datafromserver[0].Replace("error;", "")
                                        + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (result == DialogResult.Yes)
                                    {
                                        string[] odblokovani = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                        if (odblokovani[0].Contains("OK") & odblokovani[0] != null)
                                        {
                                            goto programuj;
                                        }
                                        else { ShowError("Desku nebylo možné uvolnit k programování!\r\n" + odblokovani[0]); return; }
                                    }
                                    else { ShowError(datafromserver[0].Replace("error;", "")); return; }
                                } // dps je v servery zablokovana proto potrebuji uvolnit k programovani a jedu dal

                                if (datafromserver[0].Contains("error;3"))
                                {
                                    DialogResult result = MessageBox.Show(datafromserver[0].Replace("error;", "") 
                                        + "\r\n Chcete uvolnit desku pro nahrání nového FW?",
                                        "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (result == DialogResult.Yes)
                                    {
                                        string[] odblokovani = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;", ""), "ERROR");
                                        if (odblokovani[0].Contains("OK"))
                                        {
                                            goto programuj;
                                        }
                                        else { ShowError("Desku nebylo možné uvolnit k programování!\r\n" + odblokovani[0]); return; }
                                    }
                                    else { ShowError(datafromserver[0].Replace("error;", "")); return; }
                                } 
                                
                                if (datafromserver[0].Contains("error;4"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                } // v databazi je FW pro desku s tímto v.c. který neodpovídá požadovanému

                                if (datafromserver[0].Contains("error;5"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                } // neni v databazi zapsany FW pro danjou desku

                                // The break leaves only the loop over processor types. The outer
                                // loop goes on with the next firmware row.
                                if (datafromserver[0].Contains("error;")) {ShowError(datafromserver[0].Replace("error;", "")); break;}

                            // Reached directly when no scanned code is present, or after the board
                            // was released on the server.
                            programuj:

                                // Nahrani FW
                                Type thisType = this.GetType();
                                // GetMethod with only a name finds public methods only.
                                // PROCESORTYPE[f, 1] must therefore name a public method on this
                                // form that takes three strings and returns an int, like
                                // UploadSTlink, where 1 means success.
                                System.Reflection.MethodInfo procesor = thisType.GetMethod(processorname);
                                if ((int)procesor.Invoke(this, new[] { oznaceninaDPS, preargs, postargs }) == 1)
                                {
                                    Writeprotocol("FW ", FormStart.FW[j, 2].ToString(), "OK");
                                    // The trailing comma is kept on purpose; CreateLabel removes
                                    // only the last one.
                                    FWID = FWID + FormStart.FW[j, 3] + ",";
                                    FWNAME = FWNAME + FormStart.FW[j, 2] + ",";
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                   
                                    return;
                                }
                                else
                                {
                                    Writeprotocol("FW ", "FW not uploaded to PCB." + DPSmainserialnumber, "ERROR");
                                    node.BackColor = Color.Red;
                                    node.Checked = false;

                                    // After a failed upload the loops continue, so a later
                                    // matching row may still be tried with the same arguments.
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
        /// Upload handler that UploadChip calls by name. An optional pause from server parameter
        /// 147 comes first, e.g. "5" waits 5000 ms. The firmware that ST.FoundFW finds for the
        /// designation is then copied into the temp folder and uploaded from there with the given
        /// options. Exit code 0 returns 1; any other exit code returns 0.
        /// </summary>
        public int UploadSTlink(string oznaceniprocesoru, string preargs, string postargs)
        {
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=147", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Přerušení výrobního testu - parametr 147: " + datafromserver[0]);
            // Any reply containing "error" means the parameter is not set, and no pause is made.
            if (!datafromserver[0].Contains("error"))
            {
                Writelog("Přerušení výrobního testu na " + datafromserver[0] + "s");
                Thread.Sleep(Convert.ToInt32(datafromserver[0]) * 1000);
            }

            STLINK ST = new STLINK();

            ST.FoundFW(oznaceniprocesoru);
            string path = System.IO.Path.GetDirectoryName(ST.lastfirmware);
            // The copy overwrites an earlier file with the same name, so the upload always uses
            // the firmware file just found.
            System.IO.File.Copy(ST.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(ST.lastfirmware), true);
            Writelog (@"C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(ST.lastfirmware) + " " + preargs + " " + postargs);
            ST.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(ST.lastfirmware), preargs, postargs);


            if (ST.exitcode == 0)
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
        /// The whole test runs inside the Load handler on the UI thread. The window therefore stays
        /// responsive only through the Application.DoEvents calls in Writelog and Writeprotocol.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            Start();
        }

        /// <summary>
        /// Closes the serial port opened in the constructor and the spectrum analyser.
        /// </summary>
        private void Form_Closed(object sender, FormClosedEventArgs e)
        {

            STLinkport.Close();
            spektrak.Close();
        }

        void StartTestRigol()
        { }

        /// <summary>
        /// Opens the image file of the clicked PictureBox with its associated program; a sender
        /// that is not a PictureBox is ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox PB = sender as PictureBox;

            if (PB != null)
            {
                System.Diagnostics.Process.Start(PB.ImageLocation);
            }
        }

        /// <summary>
        /// Line breaks are turned into spaces, so each entry stays on one timestamped line.
        /// DoEvents lets the box repaint during long blocking steps.
        /// </summary>
        void Writelog (string message)
        {
            message = message.Replace("\r", " ").Replace("\n", " ");
            TbLog.Refresh();
            TbLog.AppendText(System.DateTime.Now + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Pads "fce: message" with spaces to 60 characters, so the status lines up in a column.
        /// Example: "1W: Test OneWire" has 16 characters and gets 44 spaces. A text of 60
        /// characters or more gets no padding and pushes the column to the right.
        /// </summary>
        void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string pole1 = fce + ": " + message;
            int celkemznaku = 60 - pole1.Length;
            string pole12 = pole1;
            for (int i = 0; i < celkemznaku; i++)
            {
                pole12 = pole12 + " ";
            }

            TbProtokol.AppendText(System.DateTime.Now + " " + pole12 + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        private void TbLog_Click(object sender, EventArgs e)
        {
            // Clicking the log widens the log pane to 700 pixels; clicking the protocol box below
            // narrows it to 100.
            splitContainer6.SplitterDistance = 700;
            Refresh();
        }

        private void TbProtokol_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 100;
            Refresh();
        }

        /// <summary>
        /// Sets up the port with the name from settings, 115200 baud, 8N1 and 250 ms timeouts. If
        /// the port is already open, it is closed first, because the name and line settings are
        /// applied only while it is closed.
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
        /// Searches the calibration value 0–63 whose carrier frequency is closest to 867.95 MHz.
        /// The carrier is switched on, the peak is measured on the analyser, the value is moved
        /// toward the target, and the best point is kept until a step stops improving. The step
        /// passes when the best deviation is below 2 kHz.
        /// </summary>
        bool TestRFCalibrate(TreeNode node)
        {

            float retFreq = 0;
            float retAmpl = 0;
            float difTol = 10000000;

            // The expected reply "N1\r\nN 1\r\n" reaches the comparison whole, because Read_UCA
            // cuts only at a space before a CR/LF. If the reply differs, the search is skipped and
            // the test fails, with difTol still at 10 MHz.
            string resp = function_UCA(UCA_FC.SetRFNosna, "1");
            if (resp != "N1\r\nN 1\r\n")
            {
                Writelog("Invalid response on Carrier ON, resp: " + resp);
            }
            else
            {
                int ret = 0;
                // The search starts at value 20 and takes at most 32 steps. The breaks below stop
                // it when the next value would fall outside 0–63.
                int calib = 20;
                float dif = 1000000;
                float difAppr = 1000000;
                float targetFreq = 867950000;

                calibrationfinal = -1;

                for (ret = 0; ret < 32; ret++)
                {
                    Writelog("");

                    // The new value gets 400 ms to settle before the analyser reads the peak.
                    function_UCA(UCA_FC.SetRFCal, calib.ToString());

                    Thread.Sleep(400);

                    // The peak is read up to three times while its level is below -90 dBm, in case
                    // the carrier is not up yet.
                    int iRet = 3;
                    do
                    {
                        if (iRet-- > 0)
                        {
                            spektrak.saGetMax(ref retFreq, ref retAmpl);
                        }
                        else break;
                    } while (retAmpl < -90);
                    // No carrier: difTol is set to 1 MHz, far above the 2 kHz limit, so the step
                    // fails.
                    if (retAmpl < -90)
                    {
                        Writelog("No carrier found");
                        difTol = 1000000;
                        break;
                    }
                    // Worked example: a peak at 867,980,000 Hz gives dif = +30,000. This is
                    // accepted if it is closer than every earlier point; otherwise the search ends
                    // and keeps the best point so far.
                    dif = retFreq - targetFreq;
                    difAppr = dif;

                    if (difAppr < 0) difAppr = -difAppr;

                    Writelog(string.Format("cal: {0}, frequence: {1:N3} MHz  amplitude: {2:N0} dBm, dif: {3:N0}", calib, retFreq / 1000000.0, retAmpl, dif));

                    // Only a strictly closer point is accepted. The first step that does not
                    // improve ends the search, so the result depends on the steps approaching the
                    // target one way.
                    if (difAppr < difTol)
                    {
                        difTol = difAppr;
                        calibrationfinal = calib;
                        frekvencefinal = retFreq;
                        amplitudefinal = retAmpl;
                    }
                    else
                    {
                        Writelog("Calibration finished");
                        break;
                    }

                    // The step size is the deviation divided by 1500. With 30,000 Hz this gives
                    // 20, so the value moves from 20 to 40. A quotient of 2 or less moves the
                    // value by exactly 1. A positive deviation raises the value and a negative one
                    // lowers it.
                    difAppr /= 1500;

                    if (dif > 0)
                    {
                        if (difAppr > 2) calib += (int)(difAppr);
                        else calib++;

                        if (calib > 63)
                        {
                            difTol = 100000000;
                            Writelog("Calibration not possible, cal > 63");
                            break;
                        }
                    }
                    else
                    {
                        if (difAppr > 2) calib -= (int)(difAppr);
                        else calib--;

                        if (calib < 0)
                        {
                            difTol = 10000000;
                            Writelog("Calibration not possible, cal < 0");
                            break;
                        }
                    }
                }
                Writelog("Aproximation steps: -----------" + (ret + 1).ToString()
                    + "-----------"
                    );

                Writelog("Frequency  : " +
                    string.Format("{0:N6}", (frekvencefinal / 1000000.0)) +
                    " MHz"
                    );
                Writelog("Calibration: " +
                    calibrationfinal.ToString()
                    );
                Writelog("Level      : " +
                    string.Format("{0:N1}", (amplitudefinal)) +
                    "dBm"
                    );
            }

            // The carrier is switched off after every search, including one that was skipped or
            // stopped early.
            resp = function_UCA(UCA_FC.SetRFNosna, "0");
            string reqresp = "N0" + "\r\nN 0" + "\r\n";
            if (resp != reqresp)
            {
                Writelog("ERROR command N0");
            }

            // Every abort sets difTol to 1 MHz or more, so only a search that ended with a best
            // deviation under 2,000 Hz passes.
            if (difTol < 2000)
            {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, (frekvencefinal / 1000000.0), amplitudefinal), "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, (frekvencefinal / 1000000.0), amplitudefinal), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Calibration Error");
                FormWhatDoNext wd = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit", "", "",
                    Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                wd.ShowDialog();
                return false;
            }
        }
        /// <summary>
        /// Single entry point for the text commands. Each case calls one helper that writes to
        /// STLinkport and returns the reply or a fixed text. An unknown value returns "Error
        /// command." without sending anything.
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
                    // LowEnergy writes "P1" and returns the sent text; no reply is read.
                    return Write_UCA("P1");
                case UCA_FC.SetRFModulation:
                    return SetModulation(data);
                default:
                    return "Error command.";
            }
        }

        /// <summary>
        /// Reads stale input first so the reply is not mixed with old data. The reply is read
        /// immediately, without a pause. The first two characters are dropped; replies shorter than
        /// two characters come back unchanged.
        /// </summary>
        string ReadRegister(string data)
        {
            Read_UCA_buffer();

            Write_UCA("R " + data);
            pom1 = Read_UCA();
            if (pom1.Length < 2) return pom1;
            else return pom1.Substring(2);

        }

        string WriteRegister(string data)
        {
            Read_UCA_buffer();

            Write_UCA("W " + data);
            pom1 = Read_UCA();
            if (pom1.Length < 2) return pom1;
            else return pom1.Substring(2);
        }

        string ReadRFCal()
        {
            Read_UCA_buffer();

            Write_UCA("C");
            pom1 = Read_UCA();
            if (pom1.Length < 2) return pom1;
            else return pom1.Substring(2);
        }

        /// <summary>
        /// The 100 ms pause gives the board time to answer. The reply is returned unchanged, so
        /// TestWriteRFcalibration can compare it against the full echo.
        /// </summary>
        string WriteRFCal(string data)
        {
            Read_UCA_buffer();

            Write_UCA("C" + data);
            Thread.Sleep(100);
            return Read_UCA();
        }


        string ReadADCal()
        {
            Read_UCA_buffer();

            Write_UCA("M");
            Thread.Sleep(50);
            pom1 = Read_UCA();
            return pom1;
        }

        string WriteADCal(string data)
        {
            Read_UCA_buffer();

            Write_UCA("M" + data);
            Thread.Sleep(100);
            return Read_UCA();
        }

        /// <summary>
        /// A measurement answer needs 1500 ms, much longer than the other commands, before Read_UCA
        /// collects what has arrived.
        /// </summary>
        string ReadValue()
        {
            Read_UCA_buffer();

            Write_UCA("A");
            Thread.Sleep(1500);

            pom1 = Read_UCA();
            if (pom1.Length < 2) return pom1;
            else return pom1.Substring(2);
        }

        /// <summary>
        /// Only "1" and "0" are accepted. Any other input returns an error text without writing to
        /// the port, and the callers then see a reply that does not match.
        /// </summary>
        string SetRFRx(string data)
        {
            Read_UCA_buffer();

            if (data == "1") Write_UCA("F1");
            else if (data == "0") Write_UCA("F0");
            else return "error input value";
            Thread.Sleep(500);
            return Read_UCA();
        }

        /// <summary>
        /// Switches the carrier used by TestRFCalibrate. The reply is returned unchanged for
        /// comparison with "N1\r\nN 1\r\n" or "N0\r\nN 0\r\n".
        /// </summary>
        string SetNosna(string data)
        {
            Read_UCA_buffer();

            if (data == "1") Write_UCA("N1");
            else if (data == "0") Write_UCA("N0");
            else return "error input value";
            Thread.Sleep(100);
            return Read_UCA();
        }

        /// <summary>
        /// Switches the modulated transmission that TestRFChannelUsage measures. Its expected
        /// replies follow the same echo pattern with X.
        /// </summary>
        string SetModulation(string data)
        {
            Read_UCA_buffer();

            if (data == "1") Write_UCA("X1");
            else if (data == "0") Write_UCA("X0");
            else return "error input value";
            Thread.Sleep(100);
            return Read_UCA();
        }

        /// <summary>
        /// Sets a calibration value for the current measurement only; the value is stored with the
        /// separate "C" command in WriteRFCal.
        /// </summary>
        string SetRFCal(string data)
        {
            Read_UCA_buffer();

            Write_UCA("O" + data);
            Thread.Sleep(100);
            return Read_UCA();
        }

        string SetECHO(string data)
        {
            Read_UCA_buffer();

            if (data == "1") Write_UCA("E 1");
            else if (data == "0") Write_UCA("E 0");
            else return "error input value";
            Thread.Sleep(200);
            return Read_UCA();
        }

        string ReadSN()
        {
            Read_UCA_buffer();

            Write_UCA("S");
            Thread.Sleep(200);
            pom1 = Read_UCA();
            if (pom1.Length < 2) return pom1;
            else return pom1.Substring(2);
        }

        /// <summary>
        /// Writes a number with the "S" command; SETRFAddress uses it for the decimal RF address
        /// and checks the echo.
        /// </summary>
        string WriteSN(string data)
        {
            Read_UCA_buffer();

            Write_UCA("S" + data);
            Thread.Sleep(200);
            return Read_UCA();
        }

        /// <summary>
        /// Sends the reset command without reading a reply, since the board restarts; the fixed
        /// text only confirms that the command was written.
        /// </summary>
        string Reset()
        {
            Read_UCA_buffer();

            Write_UCA("B 1");
            return "Reset sended.";
        }

        string SetLCD()
        {
            Read_UCA_buffer();

            Write_UCA("L 1");
            return "1";
        }

        string ClearLCD()
        {
            Read_UCA_buffer();

            Write_UCA("L 0");
            return "0";
        }

        /// <summary>
        /// Reads whatever is already waiting on the port and throws it away, so the next reply
        /// belongs only to the next command. Leftover text is logged as bad text, which shows a
        /// reply that came late from an earlier command.
        /// </summary>
        string Read_UCA_buffer()
        {
            string ret = Read_UCA();
            if (ret != "")
            {
                Writelog("Error bad text: \"" + ret + "\"");
            }
            else
            {
                ret = "";
            }

            return ret;
        }

        /// <summary>
        /// Every command ends with "\r\n". A closed port returns "" and writes nothing.
        /// </summary>
        string Write_UCA(string data)
        {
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

        /// <summary>
        /// ReadExisting returns only what has already arrived and does not wait, which is why
        /// callers pause before reading. The text is cut at the first " \r\n". "N1\r\nN 1\r\n"
        /// contains no space before a CR/LF and is returned whole. A closed port gives "".
        /// </summary>
        string Read_UCA()
        {
            if (!STLinkport.IsOpen)
            {
                return "";
            }
            else
            {
                string pom = STLinkport.ReadExisting();
                Writelog("Read: \"" + pom + "\"");

                int pos1 = pom.IndexOf(" \r\n");
                if (pos1 > -1) pom = pom.Substring(0, pos1);
                return pom;
            }
        }

        /// <summary>
        /// Opens the port under the given name at 115200 8N1 and discards both buffers, so no old
        /// data is left. It returns "1" or "0". If the port is already open, it is only closed and
        /// reopened, and the given name is ignored.
        /// </summary>
        string spustMaster(string com)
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
            else
            {
                Writelog("Mastr byl spusten zavrel jsem ho a znovu otevrel");
                STLinkport.Close();
                STLinkport.Open();
                return "1";
            }
        }

        /// <summary>
        /// Returns "1" when closing succeeds and "0" when it throws.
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
        /// Stores the value found by TestRFCalibrate on the board. For value 8, the reply must be
        /// exactly "C8\r\nC 8\r\n", i.e. the command echo followed by the board's confirmation.
        /// </summary>
        bool TestWriteRFcalibration(TreeNode node)
        {
            //@set_rf_calibration
            //> C:8\r\nC 8\r\n

            string calstring = calibrationfinal.ToString();
            string resp = function_UCA(UCA_FC.WriteRFCal, calstring);
            string reqresp = "C" + calstring + "\r\nC " + calstring + "\r\n";

            Writelog("Požadovaná odpověď: " + reqresp + ", vyčtená odpoveď: " + resp);

            if (resp != reqresp)
            {
                Writeprotocol("SET", "Save RF Calibration", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RF calibration write failed");
                FormWhatDoNext wd = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci", "", "Ukončit", "", "",
                    Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                wd.ShowDialog();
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
        /// Checks the modulated transmission with the analyser at 1, 2 and 5 channel bandwidths,
        /// and the transmit emissions above 1 GHz. It then switches to receive and checks emissions
        /// below and above 1 GHz. Each limit that fails calls ShowError, colors the node and
        /// returns false at once.
        /// </summary>
        bool TestRFChannelUsage(TreeNode node)
        {
            float freq = 0, lev = 0, freqLo = 0, levLo = 0, freqCenter = 0, levCenter = 0, freqHi = 0, levHi = 0;

            // If the X1 reply differs, the board fails before any transmit measurement.
            string resp = function_UCA(UCA_FC.SetRFModulation, "1");
            string reqresp = "X1" + "\r\nX 1" + "\r\n";
            if (resp != reqresp)
            {
                Writelog("Invalid response on Modulation ON, resp: " + resp);
                ShowError("Invalid response on Modulation ON");
                return false;
            }
            else
            {
                // Each bandwidth step first sets up the analyser, then reads the peak levels in
                // the lower, center and upper parts.
                spektrak.SAConfig1chBW();
                spektrak.saGetMax1ChBW(ref freqLo, ref levLo, ref freqCenter, ref levCenter, ref freqHi, ref levHi);
                Writelog(string.Format("chb 1: "));
                Writelog("Frequency Max Lo      : " +
                    string.Format("{0:N6}", (freqLo / 1000000.0)) +
                    " MHz"
                    );
                Writelog("Level Lo              : " +
                    string.Format("{0:N1}", (levLo)) +
                    "dBm"
                    );
                Writelog("Level Lo Rel          : " +
                    string.Format("{0:N1}", (levLo - levCenter)) +
                    "dBm"
                    );
                Writelog("Frequency Max Center  : " +
                    string.Format("{0:N6}", (freqCenter / 1000000.0)) +
                    " MHz"
                    );
                Writelog("Level Center          : " +
                    string.Format("{0:N1}", (levCenter)) +
                    "dBm"
                    );
                Writelog("Frequency Max Hi      : " +
                    string.Format("{0:N6}", (freqHi / 1000000.0)) +
                    " MHz"
                    );
                Writelog("Level Hi              : " +
                    string.Format("{0:N1}", (levHi)) +
                    "dBm"
                    );
                Writelog("Level Hi Rel          : " +
                    string.Format("{0:N1}", (levHi - levCenter)) +
                    "dBm"
                    );

                // Both side levels must be more than 30 dB below the center. Example: center -10
                // dBm, lower -45 dBm, upper -42 dBm give -35 and -32, so the step passes; -28 on
                // either side fails.
                if ((levHi - levCenter < -30) && ((levLo - levCenter < -30)))
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", (levLo - levCenter), (levHi - levCenter)), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", (levLo - levCenter), (levHi - levCenter)), "ERROR");
                    node.BackColor = Color.LightGray;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext wd = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "",
                        Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    wd.ShowDialog();

                    return false;
                }

                // At 2 channel bandwidths the limit tightens to 36 dB below the center on both
                // sides.
                spektrak.SAConfig2chBW();
                spektrak.saGetMax2ChBW(ref freqLo, ref levLo, ref freqCenter, ref levCenter, ref freqHi, ref levHi);
                Writelog(string.Format("chb 2: "));
                Writelog("Frequency Max Lo      : " +
                    string.Format("{0:N6}", (freqLo / 1000000.0)) +
                    " MHz"
                    );
                Writelog("Level Lo              : " +
                    string.Format("{0:N1}", (levLo)) +
                    "dBm"
                    );
                Writelog("Level Lo Rel          : " +
                    string.Format("{0:N1}", (levLo - levCenter)) +
                    "dBm"
                    );
                Writelog("Frequency Max Center  : " +
                    string.Format("{0:N6}", (freqCenter / 1000000.0)) +
                    " MHz"
                    );
                Writelog("Level Center          : " +
                    string.Format("{0:N1}", (levCenter)) +
                    "dBm"
                    );
                Writelog("Frequency Max Hi      : " +
                    string.Format("{0:N6}", (freqHi / 1000000.0)) +
                    " MHz"
                    );
                Writelog("Level Hi              : " +
                    string.Format("{0:N1}", (levHi)) +
                    "dBm"
                    );
                Writelog("Level Hi Rel          : " +
                    string.Format("{0:N1}", (levHi - levCenter)) +
                    "dBm"
                    );

                if ((levHi - levCenter < -36) && ((levLo - levCenter < -36)))
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (levLo - levCenter), (levHi - levCenter)), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (levLo - levCenter), (levHi - levCenter)), "ERROR");
                    node.BackColor = Color.LightGray;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext wd = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "",
                        Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    wd.ShowDialog();

                    return false;
                }

                // At 5 channel bandwidths the same 36 dB limit applies. This call also fills the
                // spectrogram field that EndTest uploads.
                spektrak.SAConfig5chBW();
                spektrak.saGetMax5ChBW(ref freqLo, ref levLo, ref freqCenter, ref levCenter, ref freqHi, ref levHi, ref spectrogram);
                Writelog(string.Format("chb 5: "));
                Writelog("Frequency Max Lo      : " +
                    string.Format("{0:N6}", (freqLo / 1000000.0)) +
                    " MHz"
                    );
                Writelog("Level Lo              : " +
                    string.Format("{0:N1}", (levLo)) +
                    "dBm"
                    );
                Writelog("Level Lo Rel          : " +
                    string.Format("{0:N1}", (levLo - levCenter)) +
                    "dBm"
                    );
                Writelog("Frequency Max Center  : " +
                    string.Format("{0:N6}", (freqCenter / 1000000.0)) +
                    " MHz"
                    );
                Writelog("Level Center          : " +
                    string.Format("{0:N1}", (levCenter)) +
                    "dBm"
                    );
                Writelog("Frequency Max Hi      : " +
                    string.Format("{0:N6}", (freqHi / 1000000.0)) +
                    " MHz"
                    );
                Writelog("Level Hi              : " +
                    string.Format("{0:N1}", (levHi)) +
                    "dBm"
                    );
                Writelog("Level Hi Rel          : " +
                    string.Format("{0:N1}", (levHi - levCenter)) +
                    "dBm"
                    );

                if ((levHi - levCenter < -36) && ((levLo - levCenter < -36)))
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (levLo - levCenter), (levHi - levCenter)), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (levLo - levCenter), (levHi - levCenter)), "ERROR");
                    node.BackColor = Color.LightGray;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext wd = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "",
                        Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    wd.ShowDialog();
                    return false;
                }

                // While transmitting, the highest peak above 1 GHz must stay below -30 dBm
                // absolute.
                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref freq, ref lev);
                Writelog(string.Format("emission > 1 GHz: "));
                Writelog("Frequency Max         : " +
                    string.Format("{0:N6}", (freq / 1000000.0)) +
                    " MHz"
                    );
                Writelog("Level                 : " +
                    string.Format("{0:N1}", (lev)) +
                    "dBm"
                    );
                if (lev < -30)
                {
                    Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", (freq / 1000000.0), lev), "OK");
                }
                else
                {
                    Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", (freq / 1000000.0), lev), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Tx Emission Error");
                    FormWhatDoNext wd = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při vysílání ", "", "Ukončit", "", "",
                        Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    wd.ShowDialog();
                    return false;
                }
            }
            //@remove_modulation
            resp = function_UCA(UCA_FC.SetRFModulation, "0");
            // Every early return above skips this X0 command and the F0 command further down.
            reqresp = "X0" + "\r\nX 0" + "\r\n";
            if (resp != reqresp)
            {
                Writelog("ERROR command X0");
            }


            //@set_rf_rx
            // > F:1\r\nF 1\r\n
            resp = function_UCA(UCA_FC.SetRFRx, "1");
            // If the F1 reply differs, the board fails before both receive measurements.
            if (resp != "F1" + "\r\nF 1" + "\r\n")
            {
                Writelog("Invalid response on Rx ON, resp: " + resp);
                ShowError("Invalid response on Rx ON");
                return false;
            }
            else
            {
                // In receive mode, emissions below 1 GHz must stay below -57 dBm.
                spektrak.SAConfigEmissionLB();
                spektrak.saGetMaxEmissionLB(ref freq, ref lev);
                Writelog(string.Format("emission < 1 GHz: "));
                Writelog("Frequency Max         : " +
                    string.Format("{0:N6}", (freq / 1000000.0)) +
                    " MHz"
                    );
                Writelog("Level                 : " +
                    string.Format("{0:N1}", (lev)) +
                    "dBm"
                    );
                if (lev < -57)
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", (freq / 1000000.0), lev), "OK");
                }
                else
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", (freq / 1000000.0), lev), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");
                    FormWhatDoNext wd = new FormWhatDoNext("Nevyhovuje emisema pod 1 GHz při příjmu", "", "Ukončit", "", "",
                        Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    wd.ShowDialog();

                    return false;
                }

                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref freq, ref lev);
                Writelog(string.Format("emission > 1 GHz: "));
                Writelog("Frequency Max         : " +
                    string.Format("{0:N6}", (freq / 1000000.0)) +
                    " MHz"
                    );
                Writelog("Level                 : " +
                    string.Format("{0:N1}", (lev)) +
                    "dBm"
                    );
                // In receive mode, emissions above 1 GHz have a higher limit, -47 dBm.
                if (lev < -47)
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", (freq / 1000000.0), lev), "OK");
                }
                else
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", (freq / 1000000.0), lev), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");
                    FormWhatDoNext wd = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při příjmu ", "", "Ukončit", "", "",
                        Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    wd.ShowDialog();

                    return false;
                }
            }
            // Leftover text is read off the port before the F0 command. The F0 reply is only
            // logged and does not affect the result.
            string readdata = STLinkport.ReadExisting();
            resp = function_UCA(UCA_FC.SetRFRx, "0");
            reqresp = "F0" + "\r\nF 0" + "\r\n";
            if (resp != reqresp)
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
        /// Checks the loop between the board's digital output and its input. The output is switched
        /// off, the input must then report "V 0"; the output is switched on, and the input must
        /// report "V 1". Each half calls ShowError on its own, and the output is left off at the
        /// end.
        /// </summary>
        void TestDIDO(TreeNode node)
        {
            string readdata = STLinkport.ReadExisting();

            // WriteLine ends the command with SerialPort.NewLine instead of the "\r\n" that
            // Write_UCA appends. After each command a 1 s pause comes before reading.
            STLinkport.WriteLine("D 0");
            Thread.Sleep(1000);
            readdata = STLinkport.ReadExisting();
            Writelog("DO OFF: " + readdata);

            STLinkport.WriteLine("V");
            Thread.Sleep(1000);
            readdata = STLinkport.ReadExisting();
            Writelog("DI OFF: " + readdata);
            // The reply passes if it contains "V 0" anywhere, so echoes or other text around it do
            // not matter.
            if (readdata.Contains("V 0"))
            {
                Writelog("DO->DI OFF  - OK");
                Writeprotocol("DO->DI", "DO->DI OFF", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("DO->DI OFF  - ERROR");
                Writeprotocol("DO->DI", "DO->DI OFF", "ERROR");
                node.BackColor = Color.Red;
                ShowError("DO->DI OFF - ERROR");
            }

            STLinkport.WriteLine("D 1");
            Thread.Sleep(1000);
            readdata = STLinkport.ReadExisting();
            Writelog("DO ON: " + readdata);

            STLinkport.WriteLine("V");
            Thread.Sleep(1000);
            readdata = STLinkport.ReadExisting();
            Writelog("DI ON: " + readdata);
            if (readdata.Contains("V 1"))
            {
                Writelog("DO->DI ON  - OK");
                Writeprotocol("DO->DI", "DO->DI ON", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("DO->DI ON  - ERROR");
                Writeprotocol("DO->DI", "DO->DI ON", "ERROR");
                node.BackColor = Color.Red;
                ShowError("DO->DI ON - ERROR");
            }

            // The output is switched off again, and the 2 s wait followed by a read clears the
            // reply before the next step uses the port.
            STLinkport.WriteLine("D 0");
            Thread.Sleep(2000);
            readdata = STLinkport.ReadExisting();
            node.Checked = false;
        }

        /// <summary>
        /// Sends "J" and waits 3 s for the one-wire test on the board. A reply containing "OK"
        /// anywhere passes.
        /// </summary>
        void TestOneWire(TreeNode node)
        {
            string readdata = STLinkport.ReadExisting();
            STLinkport.WriteLine("J");
            Thread.Sleep(3000);
            readdata = STLinkport.ReadExisting();
            Writelog("Test OneWire: " + readdata);
            if (readdata.Contains("OK"))
            {
                Writelog("Test OneWire - OK");
                Writeprotocol("1W", "Test OneWire", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test OneWire - ERROR");
                Writeprotocol("1W", "Test OneWire", "ERROR");
                ShowError("Test OneWire - ERROR");
                node.BackColor = Color.Red;
            }
            node.Checked = false;
        }

        /// <summary>
        /// Asks the server for an RF address for this board. The address is written to the board in
        /// decimal and the echo is checked; the pairing is then confirmed on the server with the
        /// hex form. Only a failed write to the board calls ShowError here.
        /// </summary>
        bool SETRFAddress(TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?" +
                "type=pridelit_rf-addr&id_vyrobku=" + FormStart.moduleID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // A first reply field containing "OK" means the address is in the second field, e.g.
            // "OK;0x1A2B".
            rozdelenaradka = datafromserver[0].Split(new[] { ';' });

            if (rozdelenaradka[0].Contains("OK"))
            {
                RFaddress = rozdelenaradka[1].Replace("0x", "").Replace("0X", "");
                // Convert.ToInt32 with base 16 accepts the "0x" prefix. "0x1A2B" becomes 1×4096 +
                // 10×256 + 2×16 + 11 = 6699, sent as "6699".
                string RFaddressdec = System.Convert.ToString(System.Convert.ToInt32(rozdelenaradka[1], 16), 10);
                Writelog("Get RFaddres : " + RFaddress);

                // Both buffers are cleared so the echo check below sees only the reply to this
                // write.
                STLinkport.DiscardInBuffer();
                STLinkport.DiscardOutBuffer();

                string resp = function_UCA(UCA_FC.WriteSN, RFaddressdec);
                // For 6699 the reply must contain "S6699\r\nS 6699". Without a trailing CR/LF, a
                // Contains test accepts extra text after it.
                string reqresp = "S" + RFaddressdec + "\r\nS " + RFaddressdec;

                Writelog("Požadovaná odpověď: " + reqresp);
                Writelog("Vyčtená odpoveď   : " + resp);

                if (!(resp.Contains(reqresp)))
                {
                    Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Nepodařilo se zapsat seriove cislo.");
                    FormWhatDoNext wd = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "", "",
                        Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    wd.ShowDialog();
                    return false;
                }
                else
                {
                    // The pairing confirmation sends the address back in hex with its "0x" prefix
                    // restored. A reply without "OK" fails the step without calling ShowError.
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?" +
                        "type=naparovat_rf-addr&vyrobni_cislo_dps=" + DPSmainserialnumber + "&rf-addr=0x" + RFaddress, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(new[] { ';' });
                    if (rozdelenaradka[0].Contains("OK")) { Writeprotocol("SET", "Set RFaddress: 0x" + RFaddress, "OK"); return true; }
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
                Writelog("RFaddres not generated.");
                return false;
            }
        }

        /// <summary>
        /// Sweeps 25 MHz to 4 GHz with the analyser and lets the server judge the result. The
        /// server's reply decides the status: a reply containing "OK" passes, anything else calls
        /// ShowError. If the sweep itself fails, nothing is sent.
        /// </summary>
        void CreateSpectrogram(TreeNode node)
        {

            Writelog("Vytváření spektrogramu...");
            // Unchecked before the sweep, so the step is not repeated for this board whatever the
            // outcome.
            node.Checked = false;

            if (spektrak.Spektrum(ref spectrogram, center, span, RBW))
            {
                Writelog("Vytvoření spektrogramu - OK");
                Writelog("Odesílání spektrogramu...");
                string resp = SERVER.SENDSPECTROGRAM(DPSmainserialnumber, "spektrogram", string.Join("\n", spectrogram), center, span, RBW, mode);
                // The server's reply text is written into the protocol as the status column.
                if (resp.Contains("OK"))
                {
                    Writelog("Vyhodnocení spektrogramu " + resp);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", resp);
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writelog("Vyhodnocení spektrogramu " + resp);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", resp);
                    ShowError("Vyhodnocení spektrogramu " + resp);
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
        /// Server parameter 144 gives the path of a parametrization file for the product. The file
        /// is copied into the temp folder and programmed with the given options. Exit code 0
        /// returns 1 and turns the node green. Any other code returns 0 and turns it red.
        /// </summary>
        public int UploadParametrization(string preargs, string postargs, TreeNode node)
        {
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=144", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Parametrizační sektor - parametr 144: " + datafromserver[0]);
            // Any reply containing "error" means the product has no parametrization file. The step
            // is then marked LightGray and returns 1, the same value as a successful upload.
            if (!datafromserver[0].Contains("error"))
            {
                STLINK ST = new STLINK();

                string path = System.IO.Path.GetDirectoryName(datafromserver[0]);
                string filename = System.IO.Path.GetFileName(datafromserver[0]);
                // The copy overwrites an earlier file with the same name in the temp folder, so
                // the upload always uses the file just named by the server.
                System.IO.File.Copy(datafromserver[0], @"C:\Pracovni\AT\Tempfiles\" + filename, true);
                Writelog(@"C:\Pracovni\AT\Tempfiles\" + filename + " " + preargs + " " + postargs);
                ST.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + filename, preargs, postargs);
                
                if (ST.exitcode == 0)
                {
                    Writelog("Parametrization upload OK.");
                    node.BackColor = Color.LightGreen;
                    node.Checked = false;
                    return 1;
                }
                else
                {
                    Writelog("Parametrization upload ERROR." + "Exit code: " + ST.exitcode);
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
    }
}
