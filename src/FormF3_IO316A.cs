/*
 * Drives one radio I/O board through a fixed chain of production steps, picked by the checked
 * nodes of a tree view: flashing over SWD, RF carrier calibration, channel and emission checks,
 * I/O tests, RF address assignment, final flashing and labelling. Form_Load calls Start, which
 * loops once per board. Each round powers the AC source, takes a board number from a scan dialog
 * and calls Test, which walks the nodes in index order and always ends in EndTest to upload the
 * protocol and log. The board's serial line, STLinkport, is opened in the constructor and carries
 * short text commands: most go through function_UCA, whose helpers drain stale input, write a line
 * and read the echoed reply. Fields such as DPSmainserialnumber, calibrationfinal, FWID, RDP and
 * error carry results from step to step, so step order matters, and ShowError unchecks every node
 * so a failed board skips its remaining steps.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Drawing;
using WinSCP;
using System.Diagnostics;
using sadev;
using System.Threading;
using System.Reflection;

using DIAMETRAL_ac250;

namespace AutoTester3
{
    public class FormF3_IO316A : Form
    {

        private TextBox TbLog;
        private TextBox TbProtokol;

        /// <summary>
        /// Command set for function_UCA; each value maps to one helper that writes a short text
        /// command to STLinkport, except LowEnergy, which sends "P1" directly through Write_UCA.
        /// </summary>
        enum UCA_FC { Connect, Close, ReadRegister, WriteRegister, ReadRFCal, WriteRFCal, ReadADCal, WriteADCal, ReadValue, SetRFRx, SetRFNosna, SetRFCal, SetECHO, ReadSN, WriteSN, SetLCD, ClearLCD, Reset, Read, LowEnergy, SetRFModulation };

        FindSettings findsetting = new FindSettings();
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        /// <summary>
        /// Server calls return text that callers split into lines, and almost every decision is
        /// taken on the first line only.
        /// </summary>
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Serial link to the board under test at 115200 baud, 8 data bits, no parity, one stop
        /// bit; the UCA helpers, the READY check, TestDIDO, TestOneWire and SETRFAddress all share
        /// it as a text channel.
        /// </summary>
        System.IO.Ports.SerialPort STLinkport = new System.IO.Ports.SerialPort();
        /// <summary>
        /// Built anew in every round of Start from the configured port at 9600 baud, because
        /// EndTest disconnects it at the end of each board.
        /// </summary>
        DIAMETRAL_ac250.DiametralAC250 diametralAC250;

        sadev.SAdev spektrak = new sadev.SAdev();
        private delegate void BarCodeEnd();

        /// <summary>
        /// Failure flag for the current board: Test clears it, ShowError sets it on the first
        /// failure, and EndTest uses it to pick the banner, to decide whether to email the log and
        /// to tag the uploads.
        /// </summary>
        private bool error;

        /// <summary>
        /// Holds the last raw reply read by the register, calibration, value and serial number
        /// helpers before they trim it.
        /// </summary>
        string pom1 = "";
        /// <summary>
        /// Stays true until the operator declines or dismisses the label prompt in CreateLabel;
        /// once false, later boards in the same window are never asked again.
        /// </summary>
        bool printlabel = true;
        /// <summary>
        /// DPSmainserialnumber is the scanned board number used in nearly every server call.
        /// DPSname and DPSID come from the last firmware row read in FindFWs. RDP is the
        /// read-protection level taken from parameter 143. FWID and FWNAME collect comma-terminated
        /// entries from each successful upload. RFaddress holds the assigned address in hex without
        /// its prefix.
        /// </summary>
        string DPSmainserialnumber, DPSname, DPSID, RDP = "", addressID, FWNAME, FWID, RFaddress;
        /// <summary>
        /// Shared scratch for the latest server reply split into lines and the latest line split at
        /// semicolons; every server call overwrites both.
        /// </summary>
        string[] datafromserver, rozdelenaradka;

        /// <summary>
        /// Sweep settings for CreateSpectrogram in hertz: a 2012.5 MHz centre with a 3975 MHz span
        /// covers 25 MHz to 4000 MHz (2012.5 ± 1987.5), read at 100 kHz resolution bandwidth.
        /// </summary>
        double center = 2012500000, span = 3975000000, RBW = 100000;
        string mode = "rx";
        /// <summary>
        /// Filled by the five-channel measurement in TestRFChannelUsage and again by
        /// CreateSpectrogram, which runs later and so wins; EndTest uploads whatever it holds last.
        /// </summary>
        float[] spectrogram = null;

        /// <summary>
        /// Best carrier point found by TestRFCalibrate, written later by TestWriteRFcalibration and
        /// the protocol; calibrationfinal is reset to -1 at the start of every sweep.
        /// </summary>
        float frekvencefinal = 0;
        int calibrationfinal = -1;
        float amplitudefinal = -200;

        private SplitContainer splitContainer4;
        private SplitContainer splitContainer5;
        private SplitContainer splitContainer6;
        private TreeView treeView1;
        private Button BtInfo;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Opens the serial link before the form loads, so Start and every test step find
        /// STLinkport already configured.
        /// </summary>
        public FormF3_IO316A()
        {
            InitializeComponent();

            OpenCommunicationwithmodule();
        }

        /// <summary>
        /// Main station loop, one pass per board: reset the tree, connect power, read the
        /// protection setting, take a board number, run Test, then act on the operator's final
        /// choice.
        /// </summary>
        private void Start()
        {
            // Counts empty or zero scans. The first two retry the loop; the third closes the form.
            int errorReadPN = 0;
            while (true)
            {
                // Every node is checked again and greyed, so each board runs the full sequence no
                // matter how the previous board ended or which nodes ShowError cleared.
                BtInfo.Visible = false;
                FWID = "";
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = true;
                    node.BackColor = Color.LightGray;

                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();

                this.Text = FormStart.moduleNAME;

                findpic.FIND("automat", splitContainer5.Panel2, this.Name);
                // The AC source output is switched off right after connecting, so the board stays
                // unpowered while the operator inserts it.
                diametralAC250 = new DIAMETRAL_ac250.DiametralAC250(findsetting.FindValueOf("DiametralAC250 port"), 9600);

                if (diametralAC250.Connect())
                {
                    diametralAC250.SetOut(false);
                    Writelog("DiametralAC250 connection OK");
                }
                else
                {
                    Writelog("DiametralAC250 connection ERROR");
                }
                // Product parameter 143 sets the read-protection level used in the final flash.
                // Text containing "žádná" gives RDP 0; "proti vyčtení", any other text and error
                // replies all give 1.
                datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=143", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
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

                // vyzvednuti cisla desky
                FormStart.qrcode = null;
                // FormStart.qrcode is cleared before the dialog, so a cancelled scan leaves null
                // instead of the previous board's number; UploadChip later reads the same field.
                FormQRCode FormQRcode_inside = new FormQRCode("Načti DPS");
                FormQRcode_inside.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;

                // The value is padded only for the protocol line, e.g. "123" is shown as "000123".
                // The unpadded scan is what gets checked and sent to the server.
                Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, '0'));

                // A null, empty or "000000" scan never reaches Test.
                if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000") { if (errorReadPN < 2) { errorReadPN++; continue; } this.Close(); return; }
                else
                {
                    // Waits for the operator to confirm the board is in the fixture before any
                    // power or programming starts.
                    FormWhatDoNext FormWhatDoNext_inside = new FormWhatDoNext("Vložte DPS do fixtury a zavřete víko!", "Vloženo", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                    FormWhatDoNext_inside.ShowDialog();
                    Test();
                }

                // The switches in this form treat FormStart.returnvalue as the position of the
                // button picked in the last dialog, normally the one in EndTest. 1 tests another
                // board, 2 sets work to "mechanical" and closes, 3 clears work and closes, and 4
                // clears work but leaves the window open.
                if (FormStart.returnvalue == 1)
                {
                    continue;
                }
                else if (FormStart.returnvalue == 2)
                {
                    FormStart.work = "mechanical";
                    this.Close();
                }
                else if (FormStart.returnvalue == 3)
                {
                    FormStart.work = "";
                    this.Close();
                }
                else if (FormStart.returnvalue == 4)
                {
                    FormStart.work = "";
                }
                // Any answer other than 1 ends the loop, which also ends Form_Load.
                break;
            }
        }

        /// <summary>
        /// Runs the checked steps in tree order. A step that finishes unchecks its own node; a
        /// failure routed through ShowError unchecks every node, so every later step is skipped
        /// until EndTest.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            // Cleared per board so one board's failure does not suppress ShowError dialogs for the
            // next, nor its spectrogram go up under the next board's number.
            error = false;
            spectrogram = null;

            //FW
            if (treeView1.Nodes[0].Checked == true)
            {
                // Applies 230 V and waits two seconds before programming. FindFWs must run here
                // because UploadChip and the later flashing steps read the FormStart.FW table it
                // fills.
                treeView1.SelectedNode = treeView1.Nodes[0];
                diametralAC250.SetVoltage(230);
                diametralAC250.SetOut(true);
                System.Threading.Thread.Sleep(2000);
                FindFWs(FormStart.moduleID);
                Writelog("UploadChip FW - bootloader");
                // Flashes the image matched by "U1a" with programmer options that include -ME and
                // option bytes RDP=0 and IWDG_SW=1.
                UploadChip("U1a", "-c SWD UR -OB RDP=0 -OB IWDG_SW=1 -ME -P", "", treeView1.Nodes[0]);
            }

            if (treeView1.Nodes[1].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[1];
                Writelog("UploadChip FW - test");
                // Programs the test image matched by "U1b" and resets. The power cycle then starts
                // the board afresh: the first read throws away earlier output, so only text from
                // the new start is searched for "READY".
                UploadChip("U1b", "-c SWD UR -P", "-Rst", treeView1.Nodes[1]);
                diametralAC250.SetOut(false);
                System.Threading.Thread.Sleep(2000);
                String readbuffer = STLinkport.ReadExisting();
                diametralAC250.SetOut(true);
                System.Threading.Thread.Sleep(2000);
                readbuffer = STLinkport.ReadExisting();
                Writelog(readbuffer);
                if (readbuffer.Contains("READY")) { Writelog("Test aplication READY - OK"); }
                else { Writelog("Test aplication READY - ERROR"); ShowError("Test aplication READY - ERROR"); }
            }

            if (treeView1.Nodes[2].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[2];
                Writelog("SA44A init");
                // If the analyser cannot be connected or configured, ShowError unchecks the
                // remaining nodes, including the one that writes calibrationfinal, so an
                // uncalibrated value is never stored.
                if (!spektrak.Connect()) { ShowError("Not possible connect spectrum analyser!"); }
                else
                {
                    Writelog("Spectrum analyser found: " + spektrak.DevInfo());
                    if (!spektrak.SAConfig()) { Writelog("ERROR not possible configure spectrum analyser"); ShowError("Not possible configure spectrum analyser!"); }
                    else { if (TestRFCalibrate(treeView1.Nodes[2])) { treeView1.Nodes[2].Checked = false; treeView1.Nodes[2].BackColor = Color.LightGreen; } else { treeView1.Nodes[2].Checked = false; treeView1.Nodes[2].BackColor = Color.Red; ShowError("TestWriteRFcalibration - ERROR"); } }
                }
            }

            if (treeView1.Nodes[3].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[3];
                // Stores the value found by the previous node; if calibration was skipped in this
                // run, calibrationfinal still holds -1.
                if (TestWriteRFcalibration(treeView1.Nodes[3])) { treeView1.Nodes[3].Checked = false; treeView1.Nodes[3].BackColor = Color.LightGreen; }
                else { treeView1.Nodes[3].Checked = false; treeView1.Nodes[3].BackColor = Color.Red; ShowError("TestWriteRFcalibration - ERROR"); }
            }

            if (treeView1.Nodes[4].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[4];
                // A failing TestRFChannelUsage has already called ShowError itself, so only the
                // colour is set here.
                if (TestRFChannelUsage(treeView1.Nodes[4])) { treeView1.Nodes[4].Checked = false; treeView1.Nodes[4].BackColor = Color.LightGreen; }
                else { treeView1.Nodes[4].Checked = false; treeView1.Nodes[4].BackColor = Color.Red; }
            }

            if (treeView1.Nodes[5].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[5];
                CreateSpectrogram(treeView1.Nodes[5]);
            }

            if (treeView1.Nodes[6].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[6];
                TestDIDO(treeView1.Nodes[6]);
            }

            if (treeView1.Nodes[7].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[7];
                TestOneWire(treeView1.Nodes[7]);
            }

            if (treeView1.Nodes[8].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[8];
                // Needs DPSmainserialnumber from Start; on failure the server and the board may
                // disagree about the address, which ShowError records.
                if (SETRFAddress(treeView1.Nodes[8])) { treeView1.Nodes[8].Checked = false; treeView1.Nodes[8].BackColor = Color.LightGreen; }
                else { treeView1.Nodes[8].Checked = false; treeView1.Nodes[8].BackColor = Color.Red; ShowError("SET RFaddress - ERROR"); }
            }

            if (treeView1.Nodes[9].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[9];
                Writelog("Parametrization sector");
                // Parameter 144 names the parametrization image. A missing one is logged and
                // counts as done.
                UploadParametrization("-c SWD UR -P", "", treeView1.Nodes[9]);
            }

            if (treeView1.Nodes[10].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[10];
                Writelog("UploadChip FW - final");
                // The final image matched by "U1c" goes to 0x08000000 with option bytes BOR_LEV=4,
                // IWDG_SW=0 and RDP set to the level chosen in Start, followed by a reset.
                UploadChip("U1c", "-c SWD UR -P", "0x08000000 -OB BOR_LEV=4 -OB IWDG_SW=0 -OB RDP=" + RDP + " -Rst", treeView1.Nodes[10]);
            }

            if (treeView1.Nodes[11].Checked == true)
            {
                // Power is removed before registration and labelling. EndTest repeats the
                // shutdown, so power is also cut when this node was skipped or unchecked by an
                // error.
                diametralAC250.SetVoltage(0);
                diametralAC250.SetOut(false);
                if (diametralAC250.Disconnect()) { Writelog("Power disconnected."); }

                treeView1.SelectedNode = treeView1.Nodes[11];
                CreateLabel(FormStart.moduleID, treeView1.Nodes[11]);
                treeView1.Refresh();
                Application.DoEvents();
            }

            // Always runs, whether the sequence finished or was cut short by ShowError.
            EndTest();
        }

        /// <summary>
        /// Shuts down power and the analyser, uploads the protocol, log and any spectrogram under
        /// the board number together with the error flag, shows an OK or ERROR banner, emails the
        /// log only on failure, and asks how to continue; Start reads that answer.
        /// </summary>
        private void EndTest()
        {
            diametralAC250.SetVoltage(0);
            diametralAC250.SetOut(false);
            if (diametralAC250.Disconnect()) { Writelog("Power disconnected."); }

            spektrak.Close();
            //ulozeni protokolu a logu DB
            try
            {
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                if (spectrogram.Length != 0) { SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "spektrogram", string.Join("\n", spectrogram), error); }
            }
            catch { }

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

                // Only a failed board sends the log by email.
                email.SEND(this.Name, TbLog.Text);
            }


            // The buttons sit in positions 1, 3 and 4, which Start reads as next board, close, and
            // stay open; position 2 is left empty.
            FormWhatDoNext FormWhatDoNext_inside = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            FormWhatDoNext_inside.ShowDialog();
        }

        /// <summary>
        /// Registers the uploaded firmware IDs against the board, order item, fixture and user on
        /// the server. Only the exact reply "OK;" followed by the board number counts as success
        /// and leads to the label prompt.
        /// </summary>
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            // FWID carries a trailing comma from UploadChip, which Remove strips, e.g. "12,34," is
            // sent as "12,34".
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID), "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            if (datafromserver[0] == ("OK;" + DPSmainserialnumber))
            {
                Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");
                if (printlabel)
                {
                    FormWhatDoNext FormWhatDoNext_inside = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                    FormWhatDoNext_inside.ShowDialog();
                    // Position 1 ("Netisknout") turns printlabel off, position 3 prints a pass
                    // label, and any other choice also turns printlabel off.
                    switch (FormStart.returnvalue)
                    {
                        case 1: printlabel = false; break;
                        // A pass label carries the product number, the board number as barcode,
                        // the user name and the current time, in one copy, on
                        // FormStart.printerNAME.
                        case 3:
                            string uppertext = "Otestováno";
                            string subtitle = "PN:" + FormStart.moduleID;
                            string barcodeoutside = "DPS SN:" + DPSmainserialnumber;
                            string user = FormStart.uzivatelJmeno;
                            string time = DateTime.Now.ToString();
                            string barcode = DPSmainserialnumber;
                            string barcodetext = "DPS " + DPSmainserialnumber;
                            string resulttiny = "Tested";
                            string copies = "1";
                            string printer = FormStart.printerNAME;
                            var print = new PrintLabelviamng();
                            print.Print(uppertext, subtitle, barcodeoutside, user, time, barcode, barcodetext, resulttiny, copies, printer);
                            printlabel = true;
                            break;
                        default: printlabel = false; break;
                    }
                }
            }
            else
            {
                // A refused registration is shown and logged, but it does not go through
                // ShowError, so it does not set error.
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
            }
            // Cleared in both branches, so a repeated Test call would not register the board
            // twice.
            node.Checked = false;
        }

        /// <summary>
        /// Acts only on the first failure of a board. It offers an error label, a defect list or
        /// nothing, writes the message to the protocol, unchecks all nodes so Test skips the rest,
        /// and sets error. Later calls for the same board do nothing.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (error == false)
            {
                FormWhatDoNext FormWhatDoNext_inside = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                FormWhatDoNext_inside.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // Padding to 130 characters keeps both Substring calls inside the string:
                        // characters 0–59 go on the first label line and 60–129 on the second.
                        // Longer messages are cut at 130 on the label.
                        chyba = chyba.PadRight(130, ' ');
                        string errortext = "ERROR: ";
                        string errortextLine1 = chyba.Substring(0, 60);
                        string errortextLine2 = chyba.Substring(60, 70);
                        string errorTinyText1 = FormStart.uzivatelJmeno;
                        string errorTinyText2 = DateTime.Now.ToString();
                        string copyTextErrInput = DPSmainserialnumber;
                        string errorbarcode = DPSmainserialnumber;
                        string errorbarcodeText = "ERROR";
                        string errorKopies = "1";
                        string errorPrinterName = FormStart.printerNAME;
                        var erir = new PrintLabelviamng();
                        erir.Print(errortext, errortextLine1, errortextLine2, errorTinyText1, errorTinyText2, copyTextErrInput, errorbarcode, errorbarcodeText, errorKopies, errorPrinterName);
                        break;
                    case 3:
                        break;
                    case 4:
                        // Position 4 opens the defect list instead of printing.
                        AT.FormShowDefects FormShowDefects = new AT.FormShowDefects();
                        FormShowDefects.ShowDialog();
                        break;
                }

                // The protocol entry is written whatever the operator picked, using the message as
                // padded for the label.
                Writeprotocol("TEST", " ERROR: " + chyba, "");
                foreach (TreeNode mynode in treeView1.Nodes) { mynode.Checked = false; }
                error = true;
            }
        }

        /// <summary>
        /// Rebuilds FormStart.FW from the server's firmware list for the product, one row per
        /// non-empty line after the first. Column 0 takes field 4, column 1 field 3, column 2 the path from field
        /// 2 with slashes turned into backslashes, and column 3 the ID from field 0.
        /// </summary>
        private void FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The first reply line is blanked so the loop skips it, and the table is sized for the
            // non-empty lines that follow it.
            datafromserver[0] = ""; int index = 0;
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];
            foreach (var item in datafromserver)
            {
                if (item != "")
                {
                    rozdelenaradka = item.Split(';');
                    FormStart.FW[index, 0] = rozdelenaradka[4];
                    FormStart.FW[index, 1] = rozdelenaradka[3];
                    FormStart.FW[index, 2] = (rozdelenaradka[2].Replace("/", "\\"));
                    FormStart.FW[index, 3] = rozdelenaradka[0];
                    // Overwritten by every row, so the last row's board name and ID remain;
                    // UploadChip sends DPSID when it asks whether the board is free.
                    DPSname = rozdelenaradka[6];
                    DPSID = rozdelenaradka[5];
                    index++;
                }
            }
        }

        /// <summary>
        /// Scans every firmware row against every processor type. A row matches when its column 1
        /// contains the type name and its column 0 contains the board marking. For a match it asks
        /// the server whether the board may be programmed, then runs the upload method named in the
        /// processor table. The first successful upload ends the call; with no matching row the
        /// board fails through ShowError.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, string preargs, string postargs, TreeNode node)
        {
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int j = 0; j < FormStart.PROCESORTYPE.GetLength(0); j++)
                {
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[j, 0]))
                    {
                        if ((FormStart.FW[i, 0].ToString()).Contains(oznaceninaDPS))
                        {
                            string procesor = FormStart.PROCESORTYPE[j, 1];
                            // An empty handler name stops the whole call with a message and leaves
                            // the node unchanged.
                            if (procesor == "") { MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1); return; }
                            //parse info from barcode 
                            if (FormStart.qrcode != "" && FormStart.qrcode != null)
                            {
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                // error;1, error;4 and error;5 stop the upload through ShowError.
                                // error;2 and error;3 offer to release the board on the server and
                                // continue only if that reply contains "OK". Any other "error;"
                                // reply goes to ShowError and leaves the processor loop for this
                                // row.
                                if (datafromserver[0].Contains("error;1")) { ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!"); return; }
                                else if (datafromserver[0].Contains("error;2"))
                                {
                                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dialogResult == DialogResult.Yes)
                                    {
                                        string[] releaseresponse = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                        if (!releaseresponse[0].Contains("OK")) { ShowError("Desku nebylo možné uvolnit k programování!\r\n" + releaseresponse[0]); return; }
                                    }
                                    else { ShowError(datafromserver[0].Replace("error;", "")); return; }
                                }
                                else if (datafromserver[0].Contains("error;3"))
                                {
                                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dialogResult == DialogResult.Yes)
                                    {
                                        string[] releaseresponse = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;", ""), "ERROR");
                                        if (!releaseresponse[0].Contains("OK")) { ShowError("Desku nebylo možné uvolnit k programování!\r\n" + releaseresponse[0]); return; }
                                    }
                                    else { ShowError(datafromserver[0].Replace("error;", "")); return; }
                                }
                                else if (datafromserver[0].Contains("error;4")) { ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!"); return; }
                                else if (datafromserver[0].Contains("error;5")) { ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!"); return; }
                                else if (datafromserver[0].Contains("error;")) { ShowError(datafromserver[0].Replace("error;", "")); break; }

                                // Type.GetMethod(string) finds public methods only, so a handler
                                // named in the processor table, such as UploadSTlink, must be
                                // public, take the marking, pre-arguments and post-arguments, and
                                // return an int where 1 means success.
                                Type t = typeof(FormF3_IO316A);
                                MethodInfo method = t.GetMethod(procesor);
                                if ((int)method.Invoke(this, new object[] { oznaceninaDPS, preargs, postargs }) == 1)
                                {
                                    Writeprotocol("FW ", FormStart.FW[i, 2].ToString(), "OK");
                                    // Entries keep their trailing comma; CreateLabel removes the
                                    // last one before sending the list.
                                    FWID = FWID + FormStart.FW[i, 3] + ",";
                                    FWNAME = FWNAME + FormStart.FW[i, 2] + ",";
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                    return;
                                }
                                else
                                {
                                    // A failed upload does not return, so the loops go on to try
                                    // any further matching rows.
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
        /// Public because UploadChip reaches it only through reflection. It optionally waits,
        /// copies the image chosen by STLINK into a local temp folder, programs it from there, and
        /// maps exit code 0 to 1 and anything else to 0.
        /// </summary>
        public int UploadSTlink(string oznaceniprocesoru, string preargs, string postargs)
        {
            //cekej s programovanim pro beh aplikace
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=147", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Přerušení výrobního testu - parametr 147: " + datafromserver[0]);
            // Parameter 147 is a delay in seconds before programming, e.g. "5" sleeps 5000 ms; a
            // reply containing "error" skips the wait.
            if (!datafromserver[0].Contains("error"))
            {
                Writelog("Přerušení výrobního testu na " + datafromserver[0] + "s");
                System.Threading.Thread.Sleep(Convert.ToInt32(datafromserver[0]) * 1000);
            }

            // After FoundFW is given the marking, lastfirmware holds the source path; the copy
            // overwrites any earlier file of the same name in the temp folder.
            STLINK stlink = new STLINK();
            stlink.FoundFW(oznaceniprocesoru);
            string filepath = Path.GetDirectoryName(stlink.lastfirmware);
            System.IO.File.Copy(stlink.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(stlink.lastfirmware), true);

            Writelog(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(stlink.lastfirmware) + " " + preargs + " " + postargs);
            stlink.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(stlink.lastfirmware), preargs, postargs);
            if (stlink.exitcode == 0)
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
        /// The whole station loop runs inside the Load handler on the UI thread; the modal dialogs
        /// and the DoEvents calls in the log writers keep the window repainting between blocking
        /// steps.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            Start();
        }

        /// <summary>
        /// Releases the serial port and the analyser when the window closes, whichever way the loop
        /// ended.
        /// </summary>
        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            STLinkport.Close();
            spektrak.Close();
        }

        private void StartTestRigol()
        {

        }

        /// <summary>
        /// Opens the clicked picture's file with the program associated with it.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            var pictureBox = sender as PictureBox;
            if (pictureBox != null)
            {
                Process.Start(pictureBox.ImageLocation);
            }
        }

        /// <summary>
        /// Flattens line breaks into spaces so each entry is one timestamped line, and pumps the
        /// message queue so the log repaints during long blocking steps.
        /// </summary>
        private void Writelog(string message)
        {
            message = message.Replace("\r", " ").Replace("\n", " ");
            TbLog.Refresh();
            TbLog.AppendText(System.DateTime.Now.ToString() + ": " + message + "\r\n");
            System.Windows.Forms.Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Pads "fce: message" with spaces to 60 characters so the status columns line up in the
        /// fixed-width protocol box. For example, "FW : x" gets 54 spaces; text longer than 60 is
        /// kept whole and pushes its status to the right.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string krat = fce + ": " + message;
            int delka = 60 - krat.Length;
            string slepen = krat;
            for (int i = 0; i < delka; i++)
            {
                slepen = slepen + " ";
            }
            TbProtokol.AppendText(System.DateTime.Now.ToString() + " " + slepen + "|" + Status + "|\r\n");

            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Clicking the log widens its pane to 700 pixels; clicking the protocol narrows the log
        /// pane to 100 pixels.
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
        /// If the port is already open it is closed first, so the configured name and settings
        /// always take effect; the port name comes from the "STLinkport" setting.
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
        /// Searches the board's RF calibration value (0 to 63) that puts its carrier closest to
        /// 867.95 MHz. It switches the carrier on, steps the value while reading the analyser's
        /// peak, and stops at the first step that does not improve. The carrier is switched off
        /// again on every path.
        /// </summary>
        private bool TestRFCalibrate(TreeNode node)
        {
            float max_Frek = 0;
            float max_Ampl = 0;
            // Best offset so far in Hz. Starting at 10 MHz means any first reading closer than
            // that becomes the best point.
            float min_edit = 10000000;
            // The reply must be exactly the echoed command followed by the spaced answer.
            // Otherwise the sweep is skipped, min_edit stays at 10,000,000 and the result check
            // fails.
            String odpoved = function_UCA(UCA_FC.SetRFNosna, "1");
            if ("N1\r\nN 1\r\n" != odpoved) { Writelog("Invalid response on Carrier ON, resp: " + odpoved); }
            else
            {
                int counter = 0;
                int calibration = 20;
                float diftemp = 1000000;
                float delta = 1000000;
                float standardcarier = (float)(867.95 * 1000000);
                calibrationfinal = -1;

                // At most 32 steps, starting from calibration value 20.
                for (counter = 0; counter < 32; counter++)
                {
                    Writelog("");
                    function_UCA(UCA_FC.SetRFCal, calibration.ToString());
                    System.Threading.Thread.Sleep(400);

                    // Takes up to three peak readings, stopping at the first one at or above -90
                    // dBm. If all three stay below, the sweep is abandoned as "No carrier found".
                    int err = 3;
                    do
                    {
                        if (err > 0) { spektrak.saGetMax(ref max_Frek, ref max_Ampl); err--; }
                        else { break; }
                    }
                    while (max_Ampl < -90);
                    // Setting min_edit far above the 2000 Hz limit makes the run fail even if an
                    // earlier step had found a good point.
                    if (max_Ampl < -90) { Writelog("No carrier found"); min_edit = 1000000; break; }

                    diftemp = (max_Frek - standardcarier);
                    delta = diftemp;
                    if (delta < 0) { delta = -delta; }

                    Writelog(string.Format("cal: {0}, frequence: {1:N3} MHz  amplitude: {2:N0} dBm, dif: {3:N0}", calibration, max_Frek / 1000000, max_Ampl, diftemp));

                    // Each step that lands closer to the target becomes the new best; the first
                    // step that does not improve ends the sweep and keeps the previous best.
                    if (delta < min_edit) { min_edit = delta; calibrationfinal = calibration; frekvencefinal = max_Frek; amplitudefinal = max_Ampl; }
                    else { Writelog("Calibration finished"); break; }
                    // The step size in calibration units is the offset in Hz divided by 1500, or
                    // one unit when that is 2 or less. The value rises when the carrier is high
                    // and falls when it is low. Example: a peak at 867.98 MHz is 30,000 Hz high,
                    // 30000 / 1500 = 20, so value 20 becomes 40.
                    delta /= 1500;
                    if (diftemp > 0)
                    { if (delta > 2) { calibration += (int)delta; } else { calibration += 1; }; if (calibration > 63) { min_edit = 100000000; Writelog("Calibration not possible, cal > 63"); break; } }
                    else
                    { if (delta > 2) { calibration -= (int)delta; } else { calibration -= 1; }; if (calibration < 0) { min_edit = 10000000; Writelog("Calibration not possible, cal < 0"); break; } }
                }
                Writelog("Aproximation steps: -----------" + (counter + 1) + "-----------");
                Writelog("Frequency  : " + string.Format("{0:N6}", frekvencefinal / 1000000) + " MHz");
                Writelog("Calibration: " + calibrationfinal + "");
                Writelog("Level      : " + string.Format("{0:N1}", amplitudefinal) + "dBm");
            }
            // Carrier off is sent on every path, including after a failed start; a wrong reply is
            // only logged.
            odpoved = function_UCA(UCA_FC.SetRFNosna, "0");
            string check = "N0\r\nN 0\r\n";
            if (odpoved != check) { Writelog("ERROR command N0"); }
            // Passes only when the best offset is under 2000 Hz, e.g. a peak at 867.9512 MHz (1200
            // Hz high) passes.
            if (min_edit < 2000)
            {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1000000, amplitudefinal), "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1000000, amplitudefinal), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Calibration Error");
                FormWhatDoNext FormWhatDoNext_inside = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                FormWhatDoNext_inside.ShowDialog();
                return false;
            }
        }



        // hlavni fce pro komunikaci s radio modulem UCA
        private string function_UCA(UCA_FC funkce, string data = "")
        {
            // Value-reading helpers drop the first two characters of the reply. Write and set
            // helpers return the raw reply, so callers can compare the whole echo.
            switch (funkce)
            {
                case UCA_FC.Connect: { return spustMaster(data); }
                case UCA_FC.Close: { return MasterClose(); }
                case UCA_FC.ReadRegister: { return ReadRegister(data); }
                case UCA_FC.WriteRegister: { return WriteRegister(data); }
                case UCA_FC.ReadRFCal: { return ReadRFCal(); }
                case UCA_FC.WriteRFCal: { return WriteRFCal(data); }
                case UCA_FC.ReadADCal: { return ReadADCal(); }
                case UCA_FC.WriteADCal: { return WriteADCal(data); }
                case UCA_FC.ReadValue: { return ReadValue(); }
                case UCA_FC.SetRFRx: { return SetRFRx(data); }
                case UCA_FC.SetRFNosna: { return SetNosna(data); }
                case UCA_FC.SetRFCal: { return SetRFCal(data); }
                case UCA_FC.SetECHO: { return SetECHO(data); }
                case UCA_FC.ReadSN: { return ReadSN(); }
                case UCA_FC.WriteSN: { return WriteSN(data); }
                case UCA_FC.SetLCD: { return SetLCD(); }
                case UCA_FC.ClearLCD: { return ClearLCD(); }
                case UCA_FC.Reset: { return Reset(); }
                case UCA_FC.Read: { return Read_UCA(); }
                case UCA_FC.LowEnergy: { return Write_UCA("P1"); }
                case UCA_FC.SetRFModulation: { return SetModulation(data); }
                default:
                    break;
            }
            return "Error command.";
        }
        // read_register (adresa registru) - cte hodnotu 
        private string ReadRegister(string data)
        {
            // Drains leftover input so it is not taken as the answer, then sends "R " with the
            // data. The reply is read straight away with no wait, and anything shorter than two
            // characters is returned unchanged.
            Read_UCA_buffer();
            Write_UCA("R " + data);
            pom1 = Read_UCA();
            if (pom1.Length < 2) { return pom1; } else return pom1.Substring(2);
        }
        // WriteRegister - zapise hodnotu
        private string WriteRegister(string data)
        {
            // Same pattern as ReadRegister, with "W " and the data.
            Read_UCA_buffer();
            Write_UCA("W " + data);
            pom1 = Read_UCA();
            if (pom1.Length < 2) { return pom1; } else return pom1.Substring(2);
        }
        // ReadRFCal - cte rf kalibrace
        private string ReadRFCal()
        {
            // Sends "C" alone to read the stored calibration; giving a value after "C" writes it
            // instead (see WriteRFCal).
            Read_UCA_buffer();
            Write_UCA("C");
            pom1 = Read_UCA();
            if (pom1.Length < 2) { return pom1; } else return pom1.Substring(2);
        }
        // WriteRFCal - zapise  rf kalibrace
        private string WriteRFCal(string data)
        {
            // Waits 100 ms and returns the raw reply; TestWriteRFcalibration compares it exactly.
            Read_UCA_buffer();
            Write_UCA("C" + data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }
        // ReadADCal - cte ad kalibraci
        private string ReadADCal()
        {
            // Sends "M" and waits 50 ms; the reply is returned untrimmed, unlike the other read
            // helpers.
            Read_UCA_buffer();
            Write_UCA("M");
            System.Threading.Thread.Sleep(50);
            pom1 = Read_UCA();
            return pom1;
        }
        // WriteADCal - zapise ad kalibraci
        private string WriteADCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("M" + data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }
        // ReadValue - cte namerenou hodnotu
        private string ReadValue()
        {
            Read_UCA_buffer();
            // Waits 1.5 s before reading, longer than any other helper, then trims the first two
            // characters.
            Write_UCA("A");
            System.Threading.Thread.Sleep(1500);
            pom1 = Read_UCA();
            if (pom1.Length < 2) { return pom1; } else return pom1.Substring(2);
        }

        // SetRFRx - nastavi prijimac
        private string SetRFRx(string data)
        {
            Read_UCA_buffer();
            // Only "1" or "0" are accepted; any other input returns "error input value" without
            // touching the port.
            if (data == "1") { Write_UCA("F1"); }
            else if (data == "0") { Write_UCA("F0"); }
            else { return "error input value"; }
            System.Threading.Thread.Sleep(500);
            return Read_UCA();
        }
        // SetNosna - nastavi nosnou
        private string SetNosna(string data)
        {
            Read_UCA_buffer();
            // Accepts only "1" or "0", sent as "N1" or "N0"; TestRFCalibrate expects the reply
            // "N1\r\nN 1\r\n" or "N0\r\nN 0\r\n".
            if (data == "1") { Write_UCA("N1"); }
            else if (data == "0") { Write_UCA("N0"); }
            else { return "error input value"; }
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }
        // SetModulation - nastavi modulaci
        private string SetModulation(string data)
        {
            Read_UCA_buffer();
            // Accepts only "1" or "0", sent as "X1" or "X0"; TestRFChannelUsage checks the
            // matching two-line echo.
            if (data == "1") { Write_UCA("X1"); }
            else if (data == "0") { Write_UCA("X0"); }
            else { return "error input value"; }
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        // SetRFCal - nastavi kalibraci
        private string SetRFCal(string data)
        {
            Read_UCA_buffer();
            // Sends "O" followed by the value without a space, e.g. "O20", and waits 100 ms;
            // TestRFCalibrate ignores the reply.
            Write_UCA("O" + data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        // SetECHO - zapina a vypina echo radia
        private string SetECHO(string data)
        {
            Read_UCA_buffer();
            // Accepts only "1" or "0", sent with a space as "E 1" or "E 0", and waits 200 ms.
            if (data == "1") { Write_UCA("E 1"); }
            else if (data == "0") { Write_UCA("E 0"); }
            else { return "error input value"; }
            System.Threading.Thread.Sleep(200);
            return Read_UCA();
        }

        // ReadSN - cte serioce cislo
        private string ReadSN()
        {
            // Reads with "S" after 200 ms and trims the first two characters of the reply.
            Read_UCA_buffer();
            Write_UCA("S");
            System.Threading.Thread.Sleep(200);
            pom1 = Read_UCA();
            if (pom1.Length < 2) { return pom1; } else return pom1.Substring(2);
        }

        // WriteSN - zapise serioce cislo
        private string WriteSN(string data)
        {
            Read_UCA_buffer();
            // Sends "S" followed by the value, e.g. "S6699"; SETRFAddress checks that the reply
            // contains the echoed command followed by the spaced answer.
            Write_UCA("S" + data);
            System.Threading.Thread.Sleep(200);
            return Read_UCA();
        }
        // Reset - provede reset modulu
        private string Reset()
        {
            Read_UCA_buffer();
            // Returns a fixed text without reading any reply.
            Write_UCA("B 1");
            return "Reset sended.";
        }
        // SetLCD - zapne lcd
        private string SetLCD()
        {
            Read_UCA_buffer();
            Write_UCA("L 1");
            return "1";
        }
        // ClearLCD - vymaze lcd
        private string ClearLCD()
        {
            Read_UCA_buffer();
            Write_UCA("L 0");
            return "0";
        }
        // nacteni bufferu a kontrola obsahu
        private string Read_UCA_buffer()
        {
            // Logs anything already waiting as unexpected text and discards it, so the next read
            // belongs to the command about to be written.
            string pomstr = Read_UCA();
            if (pomstr != "")
            {
                Writelog("Error bad text: \"" + pomstr + "\"");
            }
            else
                pomstr = "";
            return pomstr;
        }
        private string Write_UCA(string data)
        {
            // Appends CRLF to the command; on a closed port nothing is sent and an empty string is
            // returned.
            if (!STLinkport.IsOpen) { return ""; }
            STLinkport.Write(data + "\r\n");
            Writelog("Write: \"" + data + "\"");
            this.Refresh();
            return data;
        }
        private string Read_UCA()
        {
            if (!STLinkport.IsOpen) { return ""; }
            // ReadExisting returns only what has already arrived, which is why callers sleep
            // before reading. Everything from the first " \r\n" on is dropped, e.g. "S 5 \r\nX"
            // becomes "S 5".
            string str = STLinkport.ReadExisting();
            Writelog("Read: \"" + str + "\"");
            int place = str.IndexOf(" \r\n");
            if (place > -1)
                str = str.Substring(0, place);
            return str;
        }
        // komunikace start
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
        /// <summary>
        /// Returns "1" when the port closes and "0" if Close throws.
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
        /// Writes calibrationfinal with "C" and requires the exact reply, e.g. value 41 must return
        /// "C41\r\nC 41\r\n". On a mismatch it reports through ShowError and a stop dialog and
        /// returns false.
        /// </summary>
        private bool TestWriteRFcalibration(TreeNode node)
        {
            String pom2 = function_UCA(UCA_FC.WriteRFCal, calibrationfinal.ToString());
            string check = "C" + calibrationfinal + "\r\nC " + calibrationfinal + "\r\n";
            Writelog("Požadovaná odpověď: " + check + ", vyčtená odpoveď: " + pom2);
            if (pom2 != check)
            {
                Writeprotocol("SET", "Save RF Calibration", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RF calibration write failed");
                FormWhatDoNext FormWhatDoNext_inside = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                FormWhatDoNext_inside.ShowDialog();
                return false;
            }
            else
            {
                Writeprotocol("SET", "Save RF Calibration: " + calibrationfinal, "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
        }

        /// <summary>
        /// Three transmit checks with modulation on: side peaks against the centre peak at 1, 2 and
        /// 5 channel bandwidths, then emissions above 1 GHz. Then two receive checks with the
        /// receiver on: emissions below and above 1 GHz. The first failing limit returns false at
        /// once.
        /// </summary>
        private bool TestRFChannelUsage(TreeNode node)
        {
            float frekvencemax = 0;
            float amplitudemax = 0;
            float frekvencemaxLo = 0;
            float amplitudemaxLo = 0;
            float frekvencemaxHi = 0;
            float amplitudemaxHi = 0;
            float frekvencemaxCenter = 0;
            float amplitudemaxCenter = 0;

            string check;

            // If the modulation echo is wrong, the step fails without the transmit checks.
            String pom2 = function_UCA(UCA_FC.SetRFModulation, "1");
            if ("X1\r\nX 1\r\n" != pom2) { Writelog("Invalid response on Modulation ON, resp: " + pom2); ShowError("Invalid response on Modulation ON"); return false; }
            else
            {
                // At one channel bandwidth, both side peaks must be more than 30 dB below the
                // centre peak. Example: centre -10 dBm and Lo -45 dBm give -35 dB, which passes.
                spektrak.SAConfig1chBW();
                spektrak.saGetMax1ChBW(ref frekvencemaxLo, ref amplitudemaxLo, ref frekvencemaxCenter, ref amplitudemaxCenter, ref frekvencemaxHi, ref amplitudemaxHi);
                Writelog(string.Format("chb 1: "));
                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", frekvencemaxLo / 1000000) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", amplitudemaxLo) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", amplitudemaxLo - amplitudemaxCenter) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", frekvencemaxCenter / 1000000) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", amplitudemaxCenter) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", frekvencemaxHi / 1000000) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", amplitudemaxHi) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", amplitudemaxHi - amplitudemaxCenter) + "dBm");

                if (((amplitudemaxHi - amplitudemaxCenter) < -30) && ((amplitudemaxLo - amplitudemaxCenter) < -30))
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", amplitudemaxLo - amplitudemaxCenter, amplitudemaxHi - amplitudemaxCenter), "OK");
                }
                else {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", amplitudemaxLo - amplitudemaxCenter, amplitudemaxHi - amplitudemaxCenter), "ERROR");
                    // Test sets this node red after a false return, replacing the grey set here.
                    node.BackColor = Color.LightGray;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext FormWhatDoNext_inside = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    FormWhatDoNext_inside.ShowDialog();
                    return false;
                }

                // At two channel bandwidths, both side peaks must be more than 36 dB below the
                // centre peak.
                spektrak.SAConfig2chBW();
                spektrak.saGetMax2ChBW(ref frekvencemaxLo, ref amplitudemaxLo, ref frekvencemaxCenter, ref amplitudemaxCenter, ref frekvencemaxHi, ref amplitudemaxHi);
                Writelog(string.Format("chb 2: "));
                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", frekvencemaxLo / 1000000) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", amplitudemaxLo) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", amplitudemaxLo - amplitudemaxCenter) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", frekvencemaxCenter / 1000000) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", amplitudemaxCenter) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", frekvencemaxHi / 1000000) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", amplitudemaxHi) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", amplitudemaxHi - amplitudemaxCenter) + "dBm");

                if (((amplitudemaxHi - amplitudemaxCenter) < -36) && ((amplitudemaxLo - amplitudemaxCenter) < -36))
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", amplitudemaxLo - amplitudemaxCenter, amplitudemaxHi - amplitudemaxCenter), "OK");
                }
                else {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", amplitudemaxLo - amplitudemaxCenter, amplitudemaxHi - amplitudemaxCenter), "ERROR");
                    node.BackColor = Color.LightGray;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext FormWhatDoNext_inside = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    FormWhatDoNext_inside.ShowDialog();
                    return false;
                }

                spektrak.SAConfig5chBW();
                // At five channel bandwidths the limit is still -36 dB, and this call also fills
                // spectrogram for EndTest.
                spektrak.saGetMax5ChBW(ref frekvencemaxLo, ref amplitudemaxLo, ref frekvencemaxCenter, ref amplitudemaxCenter, ref frekvencemaxHi, ref amplitudemaxHi, ref spectrogram);
                Writelog(string.Format("chb 5: "));
                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", frekvencemaxLo / 1000000) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", amplitudemaxLo) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", amplitudemaxLo - amplitudemaxCenter) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", frekvencemaxCenter / 1000000) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", amplitudemaxCenter) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", frekvencemaxHi / 1000000) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", amplitudemaxHi) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", amplitudemaxHi - amplitudemaxCenter) + "dBm");

                if (((amplitudemaxHi - amplitudemaxCenter) < -36) && ((amplitudemaxLo - amplitudemaxCenter) < -36))
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", amplitudemaxLo - amplitudemaxCenter, amplitudemaxHi - amplitudemaxCenter), "OK");
                }
                else {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", amplitudemaxLo - amplitudemaxCenter, amplitudemaxHi - amplitudemaxCenter), "ERROR");
                    node.BackColor = Color.LightGray;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext FormWhatDoNext_inside = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    FormWhatDoNext_inside.ShowDialog();
                    return false;
                }

                // While transmitting, the highest peak above 1 GHz must be under -30 dBm absolute.
                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref frekvencemax, ref amplitudemax);
                Writelog(string.Format("emission > 1 GHz: "));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", frekvencemax / 1000000) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", amplitudemax) + "dBm");
                if ((amplitudemax < -30))
                {
                    Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvencemax / 1000000, amplitudemax), "OK");
                }
                else {
                    Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvencemax / 1000000, amplitudemax), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Tx Emission Error");
                    FormWhatDoNext FormWhatDoNext_inside = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při vysílání ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    FormWhatDoNext_inside.ShowDialog();
                    return false;
                }
            }

            // Modulation is switched off only on paths that reach here; a wrong echo is just
            // logged.
            pom2 = function_UCA(UCA_FC.SetRFModulation, "0");
            check = "X0\r\nX 0\r\n";
            if (pom2 != check) { Writelog("ERROR command X0"); }

            // In receive mode the limits are absolute: under -57 dBm below 1 GHz and under -47 dBm
            // above 1 GHz. A wrong echo for receiver on fails the step without both checks.
            pom2 = function_UCA(UCA_FC.SetRFRx, "1");
            if ("F1\r\nF 1\r\n" != pom2) { Writelog("Invalid response on Rx ON, resp: " + pom2); ShowError("Invalid response on Rx ON"); return false; }
            else
            {
                spektrak.SAConfigEmissionLB();
                spektrak.saGetMaxEmissionLB(ref frekvencemax, ref amplitudemax);
                Writelog(string.Format("emission < 1 GHz: "));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", frekvencemax / 1000000) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", amplitudemax) + "dBm");

                if ((amplitudemax < -57))
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", frekvencemax / 1000000, amplitudemax), "OK");
                }
                else {
                    Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", frekvencemax / 1000000, amplitudemax), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");
                    FormWhatDoNext FormWhatDoNext_inside = new FormWhatDoNext("Nevyhovuje emisema pod 1 GHz při příjmu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    FormWhatDoNext_inside.ShowDialog();
                    return false;
                }

                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref frekvencemax, ref amplitudemax);
                Writelog(string.Format("emission > 1 GHz: "));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", frekvencemax / 1000000) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", amplitudemax) + "dBm");

                if ((amplitudemax < -47))
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvencemax / 1000000, amplitudemax), "OK");
                }
                else {
                    Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", frekvencemax / 1000000, amplitudemax), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");
                    FormWhatDoNext FormWhatDoNext_inside = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při příjmu ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    FormWhatDoNext_inside.ShowDialog();
                    return false;
                }
            }


            // Drains the port before switching the receiver off, so the echo check reads only the
            // new reply.
            String pom1 = STLinkport.ReadExisting();
            pom2 = function_UCA(UCA_FC.SetRFRx, "0");
            check = "F0\r\nF 0\r\n";
            if (pom2 != check) { Writelog("ERROR command F0"); }
            else { Writelog("Ukončení měření emisí."); }
            node.BackColor = Color.LightGreen;
            node.Checked = false;
            return true;
        }

        /// <summary>
        /// Drives the digital output low and then high, each time querying the input with "V" after
        /// one second and expecting "V 0", then "V 1"; a mismatch goes through ShowError.
        /// </summary>
        private void TestDIDO(TreeNode node)
        {
            // Clears pending text so earlier output cannot satisfy the "V 0" check.
            STLinkport.ReadExisting();

            STLinkport.WriteLine("D 0");
            System.Threading.Thread.Sleep(1000);
            String odpoved = STLinkport.ReadExisting();
            Writelog("DO OFF: " + odpoved);
            STLinkport.WriteLine("V");
            System.Threading.Thread.Sleep(1000);
            odpoved = STLinkport.ReadExisting();
            Writelog("DI OFF: " + odpoved);
            if (odpoved.Contains("V 0")) { Writelog("DO->DI OFF  - OK"); Writeprotocol("DO->DI", "DO->DI OFF", "OK"); node.BackColor = Color.LightGreen; }
            else { Writelog("DO->DI OFF  - ERROR"); Writeprotocol("DO->DI", "DO->DI OFF", "ERROR"); node.BackColor = Color.Red; ShowError("DO->DI OFF - ERROR"); }

            STLinkport.WriteLine("D 1");
            System.Threading.Thread.Sleep(1000);
            odpoved = STLinkport.ReadExisting();
            Writelog("DO ON: " + odpoved);
            STLinkport.WriteLine("V");
            System.Threading.Thread.Sleep(1000);
            odpoved = STLinkport.ReadExisting();
            Writelog("DI ON: " + odpoved);
            if (odpoved.Contains("V 1")) { Writelog("DO->DI ON  - OK"); Writeprotocol("DO->DI", "DO->DI ON", "OK"); node.BackColor = Color.LightGreen; }
            else { Writelog("DO->DI ON  - ERROR"); Writeprotocol("DO->DI", "DO->DI ON", "ERROR"); node.BackColor = Color.Red; ShowError("DO->DI ON - ERROR"); }

            // Returns the output low at the end and reads away the reply, so it is not left in the
            // buffer for the next step.
            STLinkport.WriteLine("D 0");
            System.Threading.Thread.Sleep(2000);
            odpoved = STLinkport.ReadExisting();

            node.Checked = false;
        }

        /// <summary>
        /// Sends "J" and waits three seconds; any reply containing "OK" passes.
        /// </summary>
        private void TestOneWire(TreeNode node)
        {
            STLinkport.ReadExisting();

            STLinkport.WriteLine("J");
            System.Threading.Thread.Sleep(3000);
            String odpoved = STLinkport.ReadExisting();
            Writelog("Test OneWire: " + odpoved);
            if (odpoved.Contains("OK")) { Writelog("Test OneWire - OK"); Writeprotocol("1W", "Test OneWire", "OK"); node.BackColor = Color.LightGreen; }
            else { Writelog("Test OneWire - ERROR"); Writeprotocol("1W", "Test OneWire", "ERROR"); ShowError("Test OneWire - ERROR"); node.BackColor = Color.Red; }

            node.Checked = false;
        }

        /// <summary>
        /// Asks the server for an RF address for this product and board, writes it to the board in
        /// decimal through WriteSN, and then asks the server to pair the address with the board.
        /// Any failed stage returns false, and Test then calls ShowError.
        /// </summary>
        private bool SETRFAddress(TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_rf-addr&id_vyrobku=" + FormStart.moduleID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(';');
            if (rozdelenaradka[0].Contains("OK"))
            {
                // The hex address is kept without its prefix for the server and the protocol, and
                // written to the board in decimal. Example: "0x1A2B" is stored as "1A2B" and
                // written as "6699".
                RFaddress = rozdelenaradka[1].Replace("0x", "").Replace("0X", "");
                string rfaddress10 = Convert.ToString(Convert.ToInt32(rozdelenaradka[1], 16), 10);
                Writelog("Get RFaddres : " + RFaddress);

                // Both buffers are cleared so older output cannot match the expected echo.
                STLinkport.DiscardInBuffer();
                STLinkport.DiscardOutBuffer();

                String pom1 = function_UCA(UCA_FC.WriteSN, rfaddress10);
                String check = "S" + rfaddress10 + "\r\nS " + rfaddress10;
                Writelog("Požadovaná odpověď: " + check);
                Writelog("Vyčtená odpoveď   : " + pom1);
                // A containment check, so extra text around the echo is accepted, e.g. "S6699\r\nS
                // 6699" inside a longer reply passes.
                if (!pom1.Contains(check))
                {
                    Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Nepodařilo se zapsat seriove cislo.");
                    FormWhatDoNext FormWhatDoNext_inside = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    FormWhatDoNext_inside.ShowDialog();
                    return false;
                }
                else
                {
                    // Pairing is asked for only after the board confirms the write; it sends the
                    // address in hex with its prefix.
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_rf-addr&vyrobni_cislo_dps=" + DPSmainserialnumber + "&rf-addr=0x" + RFaddress, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(';');
                    if (rozdelenaradka[0].Contains("OK"))
                    {
                        Writeprotocol("SET", "Set RFaddress: 0x" + RFaddress, "OK");
                        return true;
                    }
                    else { Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR"); Writelog(rozdelenaradka[0]); return false; }
                }
            }
            else
            {
                Writelog("RFaddres not generated.");
                return false;
            }
        }

        /// <summary>
        /// Sweeps the configured range into spectrogram and sends it, with its settings and mode,
        /// to the server for evaluation. A reply containing "OK" passes, and the reply text becomes
        /// the protocol status.
        /// </summary>
        private void CreateSpectrogram(TreeNode node)
        {
            Writelog("Vytváření spektrogramu...");
            // The node is unchecked first, so it counts as done even if the sweep or the upload
            // fails.
            node.Checked = false;
            if (spektrak.Spektrum(ref spectrogram, center, span, RBW))
            {
                Writelog("Vytvoření spektrogramu - OK");
                Writelog("Odesílání spektrogramu...");
                String poln = SERVER.SENDSPECTROGRAM(DPSmainserialnumber, "spektrogram", string.Join("\n", spectrogram), center, span, RBW, mode);
                if (poln.Contains("OK"))
                {
                    Writelog("Vyhodnocení spektrogramu " + poln);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", poln);
                    node.BackColor = Color.LightGreen;
                }
                else { Writelog("Vyhodnocení spektrogramu " + poln); Writeprotocol("SPE", "Vyhodnocení spektrogramu", poln); ShowError("Vyhodnocení spektrogramu " + poln); node.BackColor = Color.Red; }
            }
            else { Writelog("Vytvoření spektrogramu - ERROR"); Writeprotocol("SPE", "Vytvoření spektrogramu", "ERROR"); ShowError("Vytvoření spektrogramu - ERROR"); node.BackColor = Color.Red; }
        }


        /// <summary>
        /// Public like UploadSTlink. Returns 1 after a successful upload or when parameter 144
        /// names no file, and 0 when the programmer exits with a non-zero code; Test ignores the
        /// return and relies on the node colour.
        /// </summary>
        public int UploadParametrization(string preargs, string postargs, TreeNode node)
        {
            //nalezeni a nahrani parametrizacniho souboru pokud byl nalezen ve slozce
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=144", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Parametrizační sektor - parametr 144: " + datafromserver[0]);
            if (!datafromserver[0].Contains("error"))
            {
                STLINK stlink = new STLINK();
                string filepath = Path.GetDirectoryName(datafromserver[0]);
                string fileName = Path.GetFileName(datafromserver[0]);
                // The named file is copied into the local temp folder, overwriting any older copy,
                // and programmed from there.
                System.IO.File.Copy(datafromserver[0], @"C:\Pracovni\AT\Tempfiles\" + fileName, true);
                Writelog(@"C:\Pracovni\AT\Tempfiles\" + fileName + " " + preargs + " " + postargs);
                stlink.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + fileName, preargs, postargs);
                if (stlink.exitcode == 0)
                {
                    Writelog("Parametrization upload OK.");
                    node.BackColor = Color.LightGreen;
                    node.Checked = false;
                    return 1;
                }
                else
                {
                    Writelog("Parametrization upload ERROR.Exit code: " + stlink.exitcode.ToString());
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

        /// <summary>
        /// Disposes the designer's component container; the serial port and the analyser are closed
        /// in Form_Closed instead.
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
        /// Builds the thirteen checkable nodes whose indexes Test uses directly, so inserting or
        /// reordering a node shifts which step each index runs.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Firmware upload ST - Bootloader");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Firmware upload ST - Test application");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("TestRFCalibrate");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("TestWriteRFcalibration");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("TestRFChannelUsage");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Create spectrogram ");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Test DI - DO");
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("Test OneWire");
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("Set RF address");
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("Upload parametrization");
            System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("Firmware upload ST - Final application");
            System.Windows.Forms.TreeNode treeNode12 = new System.Windows.Forms.TreeNode("Create label");
            System.Windows.Forms.TreeNode treeNode13 = new System.Windows.Forms.TreeNode("Save protocol");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormF3_IO316A));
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
            treeNode1.Checked = true;
            treeNode1.Name = "Node0";
            treeNode1.Text = "Firmware upload ST - Bootloader";
            treeNode2.Checked = true;
            treeNode2.Name = "Node0";
            treeNode2.Text = "Firmware upload ST - Test application";
            treeNode3.Checked = true;
            treeNode3.Name = "Node0";
            treeNode3.Text = "TestRFCalibrate";
            treeNode4.Checked = true;
            treeNode4.Name = "Node1";
            treeNode4.Text = "TestWriteRFcalibration";
            treeNode5.Checked = true;
            treeNode5.Name = "Node2";
            treeNode5.Text = "TestRFChannelUsage";
            treeNode6.Checked = true;
            treeNode6.Name = "Node0";
            treeNode6.Text = "Create spectrogram ";
            treeNode7.Checked = true;
            treeNode7.Name = "Node0";
            treeNode7.Text = "Test DI - DO";
            treeNode8.Checked = true;
            treeNode8.Name = "Node0";
            treeNode8.Text = "Test OneWire";
            treeNode9.Checked = true;
            treeNode9.Name = "Node0";
            treeNode9.Text = "Set RF address";
            treeNode10.Checked = true;
            treeNode10.Name = "Node0";
            treeNode10.Text = "Upload parametrization";
            treeNode11.Checked = true;
            treeNode11.Name = "Node2";
            treeNode11.Text = "Firmware upload ST - Final application";
            treeNode12.Checked = true;
            treeNode12.Name = "Node2";
            treeNode12.Text = "Create label";
            treeNode13.Checked = true;
            treeNode13.Name = "Node2";
            treeNode13.Text = "Save protocol";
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
            treeNode12,
            treeNode13});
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
            // FormF2_IO316A
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormF2_IO316A";
            this.Text = "F2_IO316A";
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
