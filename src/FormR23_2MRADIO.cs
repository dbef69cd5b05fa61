/*
 * Runs the production test of one radio board at a time, entirely inside the form's Load event.
 * Start loops over boards: it asks for the scanned board serial number and calls Test, which walks
 * the checked tree nodes in a fixed order from firmware upload through RF calibration, channel and
 * emission checks and address assignment to label printing. Each step colours its node green or
 * red and unchecks it. ShowError unchecks every node on the first failure, so every later step is
 * skipped. The board is powered by a LAN SCPI power supply, driven over one serial port with short
 * text commands routed through function_UCA, and measured with the spectrum analyser object. Log
 * and protocol text build up in two text boxes, and EndTest sends them to the production server.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Modbus_Poll_CS;
using System.IO.Ports;
using scpioverlan;

using System.Reflection;
using System.Diagnostics;
using System.Web.Script.Serialization;


namespace AutoTester3
{
    public partial class FormR23_2MRADIO : Form
    {
        /// <summary>
        /// Key-based settings lookup. This form reads the fixture id ("Kazeta"), the programmer USB
        /// id, the serial port name and the supply's IP address through it.
        /// </summary>
        FindSettings findsetting = new FindSettings();
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        /// <summary>
        /// Production-server client. Its SEND replies are split into lines by the callers, and only
        /// the first line is usually inspected.
        /// </summary>
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Set by ShowError on the first failure and reset at the start of every Test. It keeps
        /// ShowError from stacking dialogs and is passed with every upload in EndTest.
        /// </summary>
        bool error;
        /// <summary>
        /// Serial link to the board. It is opened in the constructor and closed in Form_Closed. All
        /// text commands and the RUN/READY boot messages travel over it.
        /// </summary>
        SerialPort STLinkport = new SerialPort();

        /// <summary>
        /// SCPI power supply on the LAN. Channel 1 powers the board and is switched off and on to
        /// reboot it between firmware steps.
        /// </summary>
        LANSCPI RIGOLDP832A = new LANSCPI();
        modbus MODBUSMASTER = new modbus();
        string RDP = "";


        /// <summary>
        /// Board identity for the current run. DPSmainserialnumber comes from the scanned code,
        /// DPSname and DPSID come from FindFWs, and FWID/FWNAME collect comma-terminated entries
        /// for each successful upload.
        /// </summary>
        string DPSmainserialnumber, DPSname, DPSID, addressID, FWNAME, FWID;
        string RFaddress;
        ushort[] values = new ushort[1];
        /// <summary>
        /// Shared parse buffers. Each server call overwrites them, so their contents are valid only
        /// until the next SEND.
        /// </summary>
        string[] datafromserver;
        string[] rozdelenaradka;

        /// <summary>
        /// Filled by the 5×ChBW channel measurement or by CreateSpectrogram. EndTest uploads it as
        /// newline-separated values, or as an empty string while it is still null (Test clears it
        /// for each board).
        /// </summary>
        private float[] spectrogram = null;
        private sadev.SAdev spektrak = new sadev.SAdev();
        /// <summary>
        /// Best point found by TestRFCalibrate. calibrationfinal is reset to -1 at each calibration
        /// run, and TestWriteRFcalibration later sends that value to the board.
        /// </summary>
        private float frekvencefinal = 0f;
        private int calibrationfinal = -1;
        private float amplitudefinal = -200f;


        /// <summary>
        /// Selects which helper function_UCA calls. The numeric values are never sent to the board;
        /// only the helper's letter command is.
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


        private delegate void BarCodeEnd();


        /// <summary>
        /// The serial port is opened here, before the form loads. An exception from SerialPort.Open
        /// therefore leaves the constructor instead of reaching Start.
        /// </summary>
        public FormR23_2MRADIO()
        {
            InitializeComponent();
            OpenCommunicationwithmodule();
        }

        /// <summary>
        /// Board loop. Each pass resets the UI, reconfigures the supply, asks for a board code and
        /// runs Test. The value FormStart.returnvalue holds after EndTest's dialog then decides
        /// whether to loop again or close.
        /// </summary>
        private void Start()
        {

            // Counts empty scans. After two retries the third empty scan closes the form.
            int pokus = 0;

            while (true)
            {
                BtInfo.Visible = false;
                FWID = "";
                FWNAME = "";
                // Clears the log and protocol boxes for the new board, so the text uploaded by
                // EndTest covers one board only.
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

                // Re-arms all steps. Test and ShowError clear the checkboxes as steps finish or
                // fail, so without this the next board would run nothing.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = true;
                    node.BackColor = Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();

                this.Text = FormStart.moduleNAME;
                findpic.FIND("automat", splitContainer5.Panel2, this.Name);


                // Sets both supply channels to a known state with the outputs off before the
                // operator connects the board.
                try { StartTestRigol(); }
                catch (Exception ex) { MessageBox.Show("Power source RigolDP832 not connected!\r\n" + ex.Message); this.Close(); return; }

                // Clears the shared code first, so a dialog closed without scanning leaves null
                // rather than the previous board's number.
                FormStart.qrcode = null;
                FormQRCode formcode = new FormQRCode("Zapoj a načti DPS");
                formcode.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                // Pads to six digits for the protocol only. For example, "123" is recorded as
                // "000123", while the raw value is kept for the checks and server calls.
                Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, '0'));


                if ((DPSmainserialnumber == "") | (DPSmainserialnumber == null) | (DPSmainserialnumber == "000000"))
                {
                    if (pokus < 2)
                    {
                        pokus++;
                        continue;
                    }
                    this.Close();
                    return;
                }
                else
                {
                    int rok = Convert.ToInt16(FormStart.moduleID) / 1000 * 1000;
                    string maraR = @"L:\WORK-Elektro\ISO\VYROBKY\" + rok.ToString() + @"\PN" + FormStart.moduleID + @"\automat\02_dip_switch_2_on.jpg";

                    Test();

                }

                // Values 1–4 match the four buttons of EndTest's dialog, in its constructor's
                // order. Any value other than 1 ends the loop through the break below.
                if (FormStart.returnvalue == 1) continue;                // Zkusit jeste jednou
                if (FormStart.returnvalue == 2)                         // Mechanicke opravy
                {
                    FormStart.work = "mechanical";
                    this.Close();
                }
                if (FormStart.returnvalue == 3)
                {
                    FormStart.work = "";            // OK
                    this.Close();
                }
                if (FormStart.returnvalue == 4)                         // Zobrazit chybu PDF
                {
                    FormStart.work = "";
                }
                break;
            }
        }





        /// <summary>
        /// Runs each step whose tree node is still checked, in node order. A failure that reaches
        /// ShowError unchecks all nodes, so the rest are skipped, and EndTest always runs
        /// afterwards.
        /// </summary>
        private void Test()
        {


            // Adds one to the fixture's usage counter on the server before any step runs.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);

            treeView1.SelectedNode = null;
            error = false;
            spectrogram = null;

            // Bootloader step. The board is powered, the firmware list is fetched, the firmware
            // for designation "U1a" is flashed, and the board is power-cycled so the bootloader
            // starts.
            if (treeView1.Nodes[0].Checked == true)      // upload bootloader
            {
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                System.Threading.Thread.Sleep(1000);
                // FormStart.FW is filled only here, so the later upload steps for "U1b" and "U1c"
                // reuse the list fetched in this step.
                FindFWs(FormStart.moduleID);
                Writelog("UploadChip FW - bootloader");
                UploadChip("U1a", treeView1.Nodes[0]);
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                // Two seconds off, then two seconds on, before reading. ReadExisting returns only
                // what the board has sent by then, so shorter pauses could miss the "RUN" text.
                System.Threading.Thread.Sleep(2000);

                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                System.Threading.Thread.Sleep(2000);
                string pom1 = STLinkport.ReadExisting();
                if (pom1.Contains("RUN"))
                {
                    Writelog("Bootloader RUN - OK");
                }

            }


            // Test firmware for designation "U1b". After a 3 s power cycle the board must have
            // printed "READY" on the serial link, or the run is failed.
            if (treeView1.Nodes[1].Checked == true)      // upload testply program
            {
                Writelog("UploadChip FW - test");
                UploadChip("U1b", treeView1.Nodes[1]);
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                System.Threading.Thread.Sleep(3000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Writelog("cekam 3 s");
                System.Threading.Thread.Sleep(3000);
                string pom1 = STLinkport.ReadExisting();
                if (pom1.Contains("READY"))
                {
                    Writelog("Test aplication READY - OK");
                }
                else
                {
                    ShowError("Test aplication READY - ERROR");
                }

            }


            // The analyser is connected and configured first. A failed Connect or SAConfig goes to
            // ShowError, which skips calibration and its write.
            if (treeView1.Nodes[2].Checked == true)      // test RF Calibrate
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
                        TestRFCalibrate(treeView1.Nodes[2]);
                    }
                }

            }


            // Writes the value chosen by the calibration step. This needs the calibration node to
            // have run in the same pass, otherwise calibrationfinal still holds its earlier value.
            if (treeView1.Nodes[3].Checked == true)      // test RF calibraion
            {
                if (TestWriteRFcalibration(treeView1.Nodes[3]) == true)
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

            // Channel-usage and emission limits. This also fills the spectrogram field during the
            // 5×ChBW sweep.
            if (treeView1.Nodes[4].Checked == true)      // RF channel USage and emission
            {
                if (TestRFChannelUsage(treeView1.Nodes[4]) == true)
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

            // Takes a fresh wide sweep, replacing any spectrogram left by the channel-usage step,
            // and has the server evaluate it.
            if (treeView1.Nodes[5].Checked == true)      //Create spectrogram
            {
                treeView1.SelectedNode = treeView1.Nodes[5];
                CreateSpectrogram(treeView1.Nodes[5]);
            }

            // Gets an RF address from the server, writes it to the board, and confirms the pairing
            // on the server. Every false return ends in ShowError here.
            if (treeView1.Nodes[6].Checked == true)      // Set RF address
            {
                treeView1.SelectedNode = treeView1.Nodes[6];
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

            // Final firmware for designation "U1c". The upload replaces the test firmware, so
            // every serial-command step has to come before this one.
            if (treeView1.Nodes[7].Checked == true)      // upload Final program
            {
                Writelog("UploadChip FW - final");
                UploadChip("U1c", treeView1.Nodes[7]);
            }
            // Registers the uploaded firmware on the server and offers a label. It depends on FWID
            // having at least one entry from the uploads above.
            if (treeView1.Nodes[8].Checked == true)   // write label
            {
                CreateLabel(FormStart.moduleID, treeView1.Nodes[8]);
                treeView1.Refresh();
                Application.DoEvents();
            }

            // Runs whatever happened above, so the protocol, log and spectrogram are uploaded even
            // for a failed board.
            EndTest();
            treeView1.Refresh();
            Application.DoEvents();
        }


        /// <summary>
        /// Uploads the run's records with the board serial and the error flag, releases the
        /// analyser and powers the board down, then shows the dialog whose choice Start reads from
        /// FormStart.returnvalue.
        /// </summary>
        private void EndTest()
        {
            // vlozit text protokolu a logu do databaze
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);

            // A null spectrogram, when no sweep ran, is sent as an empty string instead of
            // throwing inside String.Join.
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "spektrogram", String.Join<float>("\n", spectrogram ?? new float[0]), error);


            spektrak.Close();

            // Both supply outputs off, so the operator can swap boards without power.
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            RIGOLDP832A.writeLine(":OUTP CH2,OFF");


            FormWhatDoNext What = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray,"");
            What.ShowDialog();

        }



        /// <summary>
        /// Asks the server to link the uploaded firmware to the board and order item. Only an exact
        /// "OK;&lt;serial&gt;" first line counts as success and allows a label to be printed.
        /// </summary>
        private void CreateLabel(string idvyrobku,TreeNode node)
        {

            // FWID carries a trailing comma from UploadChip, which Remove drops. For example,
            // "12,34," becomes "12,34"; an empty FWID is sent empty.
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps" +
                    "&vyrobni_cislo_dps=" + DPSmainserialnumber +
                     "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID +
                     "&id_adresace=" + addressID +
                     "&id_fixtury=" + findsetting.FindValueOf("Kazeta") +
                     "&id_zamestnance=" + FormStart.UzivatelID +
                     "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID), "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);


            // Exact string comparison: extra text on the first line, or a different serial in the
            // reply, takes the error branch.
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");
                DialogResult pom = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n" +
              " Chcete vytisknout označovací štítek?\r\n",
              "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);

                if (pom == System.Windows.Forms.DialogResult.Yes)
                {
                    PrintLabelviamng label = new PrintLabelviamng();
                    // Label fields in order: fixture, part number, board name with serial and
                    // firmware path (with its fixed share prefixes removed), operator, time,
                    // serial twice, status, copy count and printer.
                    label.Print("Otestovano na: " + FormStart.kazetaNAME,
                        "PN: " + FormStart.moduleID,
                        DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FWNAME.Replace(@"L:\WORK-Elektro\ISO\FW\", "").Replace(@"VYROBA\", ""),
                        FormStart.uzivatelJmeno,
                        DateTime.Now.ToString(),
                        DPSmainserialnumber,
                        DPSmainserialnumber,
                        "TESTED",
                        "1",
                        FormStart.printerNAME);
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    node.BackColor = Color.LightGray;
                }

            }
            else
            {
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
            }
        }

        /// <summary>
        /// Reports only the first failure of a run. It offers an error label or the defects file,
        /// writes the message to the protocol, unchecks every node so Test skips the remaining
        /// steps, and sets error. Later calls do nothing until Test resets error.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (error == false)
            {
                FormWhatDoNext Error;

                Error = new FormWhatDoNext(chyba +  "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon,"");
                Error.ShowDialog();
                // FormStart.returnvalue is read right after the dialog closes. Case 1 is
                // "Vytisknout", 3 is "Netisknout" and 4 is the defects file.
                switch (FormStart.returnvalue)
                {

                    case 1:     // tisk chybového štítku
                        {
                            // Padding to 130 characters keeps both Substring calls in range.
                            // Characters 0–59 go on one label line and 60–129 on the next; text
                            // beyond 130 characters is not printed.
                            chyba = chyba.PadRight(130, ' ');

                            PrintLabelviamng label = new PrintLabelviamng();
                            label.Print("ERROR: ",
                                chyba.Substring(0, 60),
                                chyba.Substring(60, 70),
                                FormStart.uzivatelJmeno,
                                DateTime.Now.ToString(),
                                DPSmainserialnumber,
                                DPSmainserialnumber,
                                "ERROR",
                                "1",
                                FormStart.printerNAME);
                            break;
                        }

                    case 3:  // netisknout
                        break;

                    case 4: // zobrazit PDF soubor závad
                        AT.FormShowDefects FormShowDefectPDF = new AT.FormShowDefects();
                        FormShowDefectPDF.ShowDialog();
                        break;
                }

                Writeprotocol("TEST", " ERROR: " + chyba, "");

                 // Clearing every checkbox is what stops the later steps in Test, since each step
                 // runs only if its node is still checked.
                 foreach (TreeNode node in treeView1.Nodes)
                    {
                        node.Checked = false;
                    }
                error = true;
            }
        }


        /// <summary>
        /// Fetches the firmware list for the product and fills FormStart.FW with one row per
        /// non-empty reply line: processor designation, processor type, firmware path and firmware
        /// id. DPSname and DPSID end up taken from the last non-empty line.
        /// </summary>
        private void FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid +
                    "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            // The first reply line is blanked so the loop below skips it.
            datafromserver[0] = "";

            int i = 0;

            // One row is reserved for each non-empty line after the first.
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];

            foreach (string radka in datafromserver)
            {
                if (radka != "")
                {
                    // Each line needs at least seven ';'-separated fields, since indexes 0 and 2–6
                    // are read.
                    rozdelenaradka = radka.Split(new Char[] { ';' });

                    FormStart.FW[i, 0] = rozdelenaradka[4];// procesor
                    FormStart.FW[i, 1] = rozdelenaradka[3];// procesor type
                    // Forward slashes become backslashes so the path can be used as a Windows file
                    // path by the uploaders.
                    FormStart.FW[i, 2] = rozdelenaradka[2].Replace(@"/", @"\");// FW cesta
                    FormStart.FW[i, 3] = rozdelenaradka[0];// FW ID
                    DPSname = rozdelenaradka[6];
                    DPSID = rozdelenaradka[5];

                    i = i + 1;
                }
            }
        }


        /// <summary>
        /// Finds the firmware row whose processor field contains the given designation and whose
        /// type matches a row of FormStart.PROCESORTYPE. It checks with the server that the board
        /// may be programmed, then calls the uploader method named in the type table. Returns after
        /// the first successful upload.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, TreeNode node)
        {
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int j = 0; j < FormStart.PROCESORTYPE.GetLength(0); j++)
                {
                    // Both matches use Contains. For example, a firmware type "STM32L0" matches a
                    // type entry "STM32", and a designation entry "U1a" matches a field "U1a".
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[j, 0]))
                    {
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                        {
                            // Column 1 of the processor table holds the name of the upload method
                            // on this form, such as UploadSTlink or UploadSILAB, called by
                            // reflection below.
                            string pom1 = FormStart.PROCESORTYPE[j, 1];

                            if (pom1 == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                                return;
                            }
                            // No server check and no upload happen when the scanned code is empty
                            // or null.
                            if (FormStart.qrcode != "" & FormStart.qrcode != null)
                            {
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani"+
                                    "&vyrobni_cislo_dps=" +FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                                Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                // error;1, error;4 and error;5 abort through ShowError.
                                // error;2 and error;3 ask to release the board first. Any other
                                // "error;" reply goes to ShowError and leaves the type loop.
                                if (datafromserver[0].Contains("error;1"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "").ToString() + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                // The release request reuses the scanned code and operator id.
                                // Only a reply whose first line contains "OK" lets the upload go
                                // ahead.
                                if (datafromserver[0].Contains("error;2"))
                                {
                                    DialogResult pom = MessageBox.Show(datafromserver[0].Replace("error;", "").ToString() + "\r\n Chcete uvolnit desku pro nahrání nového FW?","Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (pom == DialogResult.Yes)
                                    {
                                        string[] uvolneni = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani" +
                                        "&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID,"").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                        if (!(uvolneni[0].Contains("OK") & uvolneni[0] != null))
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n"+ uvolneni[0]);
                                            return;
                                        }
                                    }
                                    else
                                    { ShowError(datafromserver[0].Replace("error;", "")); return; }

                                }
                                else if (datafromserver[0].Contains("error;3"))
                                {
                                    DialogResult pom = MessageBox.Show(datafromserver[0].Replace("error;", "").ToString() + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (pom == DialogResult.Yes)
                                    {
                                        string[] uvolneni = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani" +
                                        "&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;", ""), "ERROR");
                                        if (!uvolneni[0].Contains("OK"))
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + uvolneni[0]);
                                            return;
                                        }
                                    }
                                    else
                                        { ShowError(datafromserver[0].Replace("error;", "")); return; }
                                }
                                else if (datafromserver[0].Contains("error;4"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "").ToString() + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                else if (datafromserver[0].Contains("error;5"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "").ToString() + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                else if (datafromserver[0].Contains("error;"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", ""));
                                    break;
                                }

                                // Type.GetMethod(string) finds only public methods, so uploaders
                                // named in the table must be public, take one string and return
                                // int, like UploadSILAB and UploadSTlink.
                                Type thisType = this.GetType();
                                MethodInfo theMethod = thisType.GetMethod(pom1);
                                // 1 means uploaded. Any other value marks the node red and calls
                                // ShowError, and the loops then go on to the remaining firmware
                                // rows.
                                int returnValue = (int)theMethod.Invoke(this, new object[] { oznaceninaDPS });

                                // programuj procesor
                                if (returnValue == 1)
                                {
                                    Writeprotocol("FW", FormStart.FW[i,2].ToString(), "OK");

                                    //programovani procesoru - OK
                                    FWID = FWID + FormStart.FW[i, 3] +",";
                                    FWNAME = FWNAME + FormStart.FW[i, 2] + ",";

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


        /// <summary>
        /// Upload procesoru pres silab
        /// </summary>
        /// <param name="oznaceniprocesoru"></param>
        /// <returns></returns>
        public int UploadSILAB(string oznaceniprocesoru)
        {
            // Number of retries after the first attempt. The check below stops after attempt
            // CELKOVEPOKUSU + 1, so with 2 the upload is tried three times, with 3 s between
            // tries.
            int CELKOVEPOKUSU = 2;          // POCET OPAKOVANI NAHRANI
            int POCETPOKUSU = 0;
            SILAB silab;
            do
            {
                POCETPOKUSU = POCETPOKUSU + 1;
                // A new uploader per attempt, so the firmware lookup and exit code start fresh on
                // each try.
                silab = new SILAB();

                silab.FoundFW(oznaceniprocesoru);

                Writelog("lastFW " + silab.lastfirmware);
                // The firmware is copied to a local temporary folder, overwriting any older copy,
                // and the upload runs from that copy.
                System.IO.File.Copy(silab.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(silab.lastfirmware),true);
                System.Threading.Thread.Sleep(2000);
                Writelog("Copy - C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(silab.lastfirmware));

                // The USB adapter to use comes from the "SilabUSB" setting.
                silab.UploadCMD(findsetting.FindValueOf("SilabUSB"), @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(silab.lastfirmware));

                if (silab.exitcode == 0)
                {
                    Writelog("Upload processor " + oznaceniprocesoru + " - Exitcode: " + silab.exitcode + " - OK");
                    Writeprotocol("FW", "Upload processor: " +  oznaceniprocesoru, "OK");
                    return 1;
                }
                // Attempt counts: 1 and 2 fall through to the 3 s pause, and 3 satisfies 3 >= 2 +
                // 1 and leaves the loop.
                if (POCETPOKUSU >= CELKOVEPOKUSU + 1)
                {
                    //NAHRANI NEUSPECH
                    Writelog("Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + silab.exitcode + " - ERROR!");
                    Writeprotocol("FW", "Nahrání procesoru: " +  oznaceniprocesoru, "ERROR");
                    break;
                }
                Thread.Sleep(3000);     //CEKA 3 VTEINY

            } while (true);

            // exitcode
            if (silab.exitcode == 0) ShowError("Chyba programování SILAB: " + "No Errors");
            // Each failure exit code is turned into its text and reported through ShowError; only
            // the first of these reaches the operator in a run.
            if (silab.exitcode == 1) ShowError("Chyba programování SILAB: " + "File name or path Error");
            if (silab.exitcode == 2) ShowError("Chyba programování SILAB: " + "Com Port Error");
            if (silab.exitcode == 3) ShowError("Chyba programování SILAB: " + "Download Sequence Error");
            if (silab.exitcode == 4) ShowError("Chyba programování SILAB: " + "Reset Sequence Error");
            if (silab.exitcode == 5) ShowError("Chyba programování SILAB: " + "Device Erase Error");
            if (silab.exitcode == 6) ShowError("Chyba programování SILAB: " + "Set Run Mode Error");
            if (silab.exitcode == 7) ShowError("Chyba programování SILAB: " + "Error Closing COM Port");
            if (silab.exitcode == 8) ShowError("Chyba programování SILAB: " + "Invalid command line options");
            if (silab.exitcode == 9) ShowError("Chyba programování SILAB: " + "Invalid Device Number Error (Multi Device only)");
            if (silab.exitcode == 10) ShowError("Chyba programování SILAB: " + "Invalid Instruction Register bit Error (Multi Device only)");
            if (silab.exitcode == 11) ShowError("Chyba programování SILAB: " + "USB Debug Adapter DLL not found");
            if (silab.exitcode == 12) ShowError("Chyba programování SILAB: " + "USB Debug Adapter Error");
            if (silab.exitcode == 13) ShowError("Chyba programování SILAB: " + "ConnectUSB Command Failed");
            if (silab.exitcode == 14) ShowError("Chyba programování SILAB: " + "Connect comand failed");
            if (silab.exitcode == 15) ShowError("Chyba programování SILAB: " + "Error SetJTAGDeviceAndConnect");
            if (silab.exitcode == 16) ShowError("Chyba programování SILAB: " + "Error SetJTAGDeviceAndConnectUSB");
            if (silab.exitcode == 17) ShowError("Chyba programování SILAB: " + "Error getting number of USB Debug adapter devices");
            if (silab.exitcode == 18) ShowError("Chyba programování SILAB: " + "USB debug adapter out of range");
            if (silab.exitcode == 19) ShowError("Chyba programování SILAB: " + "Error getting USB debug adapter device serial number");
            if (silab.exitcode == 20) ShowError("Chyba programování SILAB: " + "Verification error");

            // 0 tells UploadChip that programming failed.
            return 0;
        }


        /// <summary>
        /// Upload procesoru pres STLINK
        /// </summary>
        /// <param name="oznaceniprocesoru"></param>
        /// <returns></returns>
        public int UploadSTlink(string oznaceniprocesoru)
        {
                // Single attempt with no retry. Returns 1 when the command-line uploader exits
                // with code 0, otherwise 0.
                STLINK stlink;
                stlink = new STLINK();
                stlink.FoundFW(oznaceniprocesoru);

                string adresaFW = Path.GetDirectoryName(stlink.lastfirmware);

                // As in UploadSILAB, the file is copied to the local temporary folder, overwriting
                // any older copy, before flashing.
                System.IO.File.Copy(stlink.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(stlink.lastfirmware), true);
                // The connection options and the start address with option bytes are passed to the
                // uploader unchanged.
                stlink.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(stlink.lastfirmware), "-c SWD UR -P", "0x08000000 -OB IWDG_SW=0 RDP=0");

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
        /// The whole board loop runs here on the UI thread. The window stays responsive only
        /// through the Application.DoEvents calls in Writelog and Writeprotocol.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            Start();
        }

        /// <summary>
        /// Releases the serial port so the next opening of the form can open it again.
        /// </summary>
        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            MODBUSMASTER.Close();
            STLinkport.Close();
        }

        private void CreateProtokol()
        {
            TbProtokol.Text = "----------------------FUNCTION TEST----------" + "\r\n";
            Writeprotocol("USER", FormStart.uzivatelJmeno,"");
        }


        /// <summary>
        /// Connects to the supply at the IP from settings on TCP port 5555 and sets current limit
        /// 0.5 A on both channels, 3.3 V on CH1 and 0 V on CH2, all outputs off. Each command is
        /// followed by a 100 ms pause.
        /// </summary>
        private void StartTestRigol()
        {
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");

            // The identification reply must contain the expected maker and model string. Otherwise
            // the channels are left as they were and only a warning is shown; the run continues.
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                RIGOLDP832A.writeLine(":INST CH1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR " + "0.5");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT " + "3.3");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");

                // CH2 is set to 0 V so it delivers nothing even if switched on.
                RIGOLDP832A.writeLine(":INST CH2");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR " + "0.5");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT " + "0.0");
                Thread.Sleep(100);
               RIGOLDP832A.writeLine(":OUTP CH2,OFF");
            }
            else
            {
                Writelog("Power source RigolDP832 not connected!");
                MessageBox.Show("Power source RigolDP832 not connected!");
            }


        }

        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox pb = sender as PictureBox;
            if (pb != null)
            {
                Process.Start(pb.ImageLocation);
            }
        }

        /// <summary>
        /// Appends one timestamped line to the log. Line breaks in the message become spaces, so
        /// every entry stays on a single line.
        /// </summary>
        private void Writelog(string message)
        {
            message = message.Replace("\r", " ").Replace("\n", " ");
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            // Lets pending paint and input messages run, since long test steps block the UI thread
            // between log entries.
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Appends a timestamped protocol row: the function code and message padded with spaces to
        /// 60 characters, then the status between '|' marks. Longer text is not cut, so its '|'
        /// column shifts right.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string final = fce + ": " + message;
            // Example: "CAL: ok" is 7 characters, so 53 spaces are added. For text over 60
            // characters, zbyva is negative and the loop adds nothing.
            int zbyva = 60 - final.Length;

            String res = final;
            for (int i = 0; i < zbyva; i++)
            {
                res = res + " ";
            }

            TbProtokol.AppendText(DateTime.Now.ToString() + " " + res + "|" + Status + "|" + "\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Clicking a pane widens it: 700 here gives most of the width to the log, and 100 below
        /// gives it to the protocol.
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
        /// otevreni komunikace s modulem pro AT prikazy
        /// </summary>
        private void OpenCommunicationwithmodule()
        {
            // Both branches set the same port settings: name from the "STLinkport" setting, 115200
            // baud 8N1, 250 ms timeouts. An already open port is closed first, because the name
            // cannot be changed while it is open.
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
        /// Sweep for CreateSpectrogram: center ± span/2 gives 2012.5 MHz ± 1987.5 MHz, that is 25
        /// MHz to 4000 MHz, with 100 kHz resolution bandwidth.
        /// </summary>
        private double center = 2012.5e6;   // Center freq: 0 Hz to 13.6 GHz
        private double span = 3.975e9;     // Span: 100 Hz to 13.6 GHz
        private double RBW = 100e3; //RBW: 0.3Hz to 20Mhz

        /// <summary>
        /// Sent with the spectrogram so the server knows which operating mode the sweep belongs to.
        /// </summary>
        private string mode = "rx" ;                                          // vystupni parametr (rx - prijimani) (tx - vysilani

        /// <summary>
        /// Turns the carrier on and searches calibration steps 0–63, starting at 20, for the one
        /// whose measured frequency lies closest to 867950000 Hz. The search stops as soon as a
        /// step is no closer than the best so far. It passes when the best offset is under 2000 Hz
        /// and stores the result in the calibration fields for TestWriteRFcalibration.
        /// </summary>
        private bool TestRFCalibrate(TreeNode node)
        {
            float finalfreq = 0;
            float pomfreq = 0;
            // Best absolute offset so far, in Hz, starting at 10 MHz. The error paths below set it
            // to values of at least 1 MHz, which always fail the final < 2000 check.
            float minval = 1000e4f; // 10 MHz


            // The carrier command must return exactly "N1\r\nN 1\r\n". Any other reply skips the
            // search, leaving minval at 10 MHz, so the step fails.
            string pom = function_UCA(UCA_FC.SetRFNosna, "1");

            if (pom != "N1\r\nN 1\r\n")
            {
                Writelog("Invalid response on Carrier ON, resp: " + pom);
            }
            else
            {
                int pokus = 0;
                // Calibration step under test, sent to the board as "O<step>".
                int mezi = 20;
                float value = 1000e3f;
                float acceptable = finalfreq - 867950000;

                calibrationfinal = -1;


                // At most 32 steps. pokus + 1 is logged afterwards as the number of steps taken.
                for (pokus = 0; pokus<32; pokus++)
                {
                    Writelog("");

                    function_UCA(UCA_FC.SetRFCal, mezi.ToString());

                    // 400 ms for the board to settle on the new step before the analyser reads the
                    // peak.
                    Thread.Sleep(400);

                    // Up to three peak reads while the level stays below −90 dBm. pomfreq receives
                    // the peak frequency in Hz and finalfreq its level in dBm.
                    int readsuccess = 3;
                    do
                    {
                        if (readsuccess-- <= 0) break;
                        spektrak.saGetMax(ref pomfreq, ref finalfreq);
                    }
                    while (finalfreq < -90);

                    // Still below −90 dBm after three reads: treated as no carrier, and the step
                    // fails through minval = 1e6.
                    if (finalfreq < -90)
                    {
                        Writelog("No carrier found");
                        minval = 1e6f;
                        break;
                    }
                    // Signed offset from the target. For example, a peak at 867,980,000 Hz gives
                    // acceptable = +30,000 and value = 30,000.
                    acceptable = pomfreq - 867950000;
                    value = acceptable;
                    if (value < 0) value = -value;
                    Writelog(String.Format("cal: {0}, frequence: {1:N3} MHz  amplitude: {2:N0} dBm, dif: {3:N0}",
                        mezi, pomfreq / 1e6f, finalfreq, acceptable));

                    // A closer point is recorded as the best. A point that is no closer ends the
                    // search, keeping the previous step as the result.
                    if (value < minval)
                    {
                        minval = value;
                        calibrationfinal = mezi;
                        frekvencefinal = pomfreq;
                        amplitudefinal = finalfreq;
                    }
                    else
                    {
                        Writelog("Calibration finished");
                        break;
                    }
                    // Step size is the offset divided by 1500, used only when it exceeds 2. For
                    // example, +30,000 Hz gives 20, so the step moves from 20 to 40; +2,400 Hz
                    // gives 1.6, so the step moves by 1. A positive offset raises the step and a
                    // negative one lowers it.
                    value = value / 1500;
                    if (acceptable > 0)
                    {
                        if (value > 2)
                        {
                            mezi = mezi + (int)value;
                        }
                        else
                        {
                            mezi = mezi + 1;
                        }
                        // Leaving the range 0–63 stops the search and forces a failure through the
                        // large minval.
                        if (mezi > 63)
                        {
                            minval = 100e6f;
                            Writelog("Calibration not possible, cal > 63");
                            break;
                        }
                    }
                    else
                    {
                        if (value > 2)
                        {
                            mezi = mezi - (int)value;
                        }
                        else
                        {
                            mezi = mezi - 1;
                        }

                        if (mezi < 0)
                        {
                            minval = 10e6f;
                            Writelog("Calibration not possible, cal < 0");
                            break;
                        }
                    }
               }
                Writelog("Aproximation steps: -----------" + (pokus + 1) + "-----------");
                Writelog("Frequency  : " + string.Format("{0:N6}", frekvencefinal / 1000000) + " MHz");
                Writelog("Calibration: " + calibrationfinal);
                Writelog("Level      : " + string.Format("{0:N1}", amplitudefinal) + "dBm");
            }
            // The carrier is switched off on every path. A wrong reply is only logged and does not
            // change the result.
            pom = function_UCA(UCA_FC.SetRFNosna, "0");
            string OKstring = "N0\r\nN 0\r\n";
            if (pom != OKstring)
            {
                Writelog("ERROR command N0");
            }

            // Pass means the best measured frequency was within 2000 Hz of the target.
            if (minval < 2000)
            {
                Writeprotocol("CAL", String.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", 
                    calibrationfinal, frekvencefinal/1e6f, amplitudefinal), "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }

            Writeprotocol("CAL", String.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm",
                   calibrationfinal, frekvencefinal / 1e6f, amplitudefinal), "ERROR");
            node.BackColor = Color.Red;
            node.Checked = false;
            ShowError("Calibration Error");
            FormWhatDoNext NEALEZENO = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
            NEALEZENO.ShowDialog();
            return false;
        }

        /// <summary>
        /// Routes an enum value to its serial command helper. data is passed on where the command
        /// takes a value, and unknown values return "Error command."
        /// </summary>
        private String function_UCA(UCA_FC funkce, string data = "")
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
        /// Scratch reply buffer shared by the read helpers below.
        /// </summary>
        private String pom1 = "";
        private String ReadRegister(String data)
        {
            Read_UCA_buffer();
            Write_UCA("R " + data);
            pom1 = Read_UCA();
            // Replies of two or more characters have their first two characters dropped; shorter
            // replies are returned unchanged.
            if (pom1.Length < 2)
            {
                return pom1;
            }
            else return pom1.Substring(2);               // /r/n odebereme
        }

        private String WriteRegister(String data)
        {
            Read_UCA_buffer();
            Write_UCA("W " + data);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            else return pom1.Substring(2);
        }

        private String ReadRFCal()
        {
            Read_UCA_buffer();
            Write_UCA("C");
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            else return pom1.Substring(2);
        }



        private String ReadDALI()
        {
            Read_UCA_buffer();
            Write_UCA("D");
            System.Threading.Thread.Sleep(50);
            pom1 = Read_UCA();
            return pom1;
        }

        /// <summary>
        /// Sends "C&lt;value&gt;" and reads after 100 ms. TestWriteRFcalibration checks that the
        /// reply contains that same text.
        /// </summary>
        private String WriteRFCal(String data)
        {
            Read_UCA_buffer();
            Write_UCA("C" + data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        private String ReadADCal()
        {
            Read_UCA_buffer();
            Write_UCA("M");
           System.Threading.Thread.Sleep(50);
            pom1 = Read_UCA();
            return pom1; 
        }

        private String WriteADCal(String data)
        {
            Read_UCA_buffer();
            Write_UCA("M" + data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        private String ReadValue()
        {
            Read_UCA_buffer();
            Write_UCA("A");
            System.Threading.Thread.Sleep(1500);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            else return pom1.Substring(2);
        }

        /// <summary>
        /// Only "1" and "0" are accepted ("F1"/"F0"). Anything else returns "error input value"
        /// without writing. The 500 ms wait gives the board time to reply before the non-blocking
        /// read.
        /// </summary>
        private String SetRFRx(String data)
        {
            Read_UCA_buffer();
            if (data == "1")
            {
                Write_UCA("F1");
            }
            else
                if (data == "0")
                {
                    Write_UCA("F0");
                }
                else
                {
                    return "error input value";
                }
            System.Threading.Thread.Sleep(500);
            return Read_UCA();
        }


        /// <summary>
        /// Same pattern as SetRFRx, with "N1"/"N0" and a 100 ms wait. TestRFCalibrate compares the
        /// reply with an exact string.
        /// </summary>
        private String SetNosna(String data)
        {
            Read_UCA_buffer();
            if (data == "1")
            {
                Write_UCA("N1");
            }
            else
                if (data == "0")
            {
                Write_UCA("N0");
            }
            else
            {
                return "error input value";
            }
            System.Threading.Thread.Sleep(100);
            return Read_UCA();

        }

        /// <summary>
        /// Same pattern with "X1"/"X0", used by TestRFChannelUsage around the modulated-transmit
        /// measurements.
        /// </summary>
        private String SetModulation(String data)
        {
            Read_UCA_buffer();
            if (data == "1")
            {
                Write_UCA("X1");
            }
            else
                if (data == "0")
            {
                Write_UCA("X0");
            }
            else
            {
                return "error input value";
            }
            System.Threading.Thread.Sleep(100);
            return Read_UCA();

        }

        /// <summary>
        /// Sends "O&lt;value&gt;" with no range check. TestRFCalibrate only ever passes steps 0–63,
        /// and the reply is not checked there.
        /// </summary>
        private String SetRFCal(String data)
        {
            Read_UCA_buffer();
            Write_UCA("O" + data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        private String SetECHO(String data)
        {
            Read_UCA_buffer();
            if (data == "1")
            {
                Write_UCA("E 1");
            }
            else
                if (data == "0")
            {
                Write_UCA("E 0");
            }
            else
            {
                return "error input value";
            }
            System.Threading.Thread.Sleep(200);
            return Read_UCA();
        }

        private String ReadSN()
        {
            Read_UCA_buffer();
            Write_UCA("S");
            System.Threading.Thread.Sleep(200);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            else return pom1.Substring(2);
        }

        /// <summary>
        /// Sends "S&lt;value&gt;" and waits a full second before reading. SETRFAddress expects the
        /// reply to contain "S&lt;value&gt;".
        /// </summary>
        private String WriteSN(String data)
        {
            Read_UCA_buffer();
            Write_UCA("S" + data);
            System.Threading.Thread.Sleep(1000);
            return Read_UCA();
        }

        private String Reset()
        {
            Read_UCA_buffer();
            Write_UCA("B 1");
            return "Reset sended.";
        }

        private String SetLCD()
        {
            Read_UCA_buffer();
            Write_UCA("L 1");
            return "1";
        }

        private String ClearLCD()
        {
            Read_UCA_buffer();
            Write_UCA("L 0");
            return "0";
        }

        /// <summary>
        /// Drains whatever the board sent since the last read, so the next reply is not mixed with
        /// stale text. Leftovers are logged as "bad text", and every command helper calls this
        /// first.
        /// </summary>
        private String Read_UCA_buffer()
        {
            String pom = Read_UCA();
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

        /// <summary>
        /// Appends CRLF and writes without waiting for a reply. Returns "" if the port is closed,
        /// so callers then read an empty reply and fail their checks.
        /// </summary>
        private String Write_UCA(string data)
        {
            if (STLinkport.IsOpen == false) return "";
            STLinkport.Write(data + "\r\n");

            Writelog("Write: \"" + data + "\"");

            this.Refresh();
            return data;
        }

        /// <summary>
        /// Returns only what is already buffered, because ReadExisting never waits. This is why
        /// every command helper sleeps between writing and reading.
        /// </summary>
        private String Read_UCA()
        {
            if (STLinkport.IsOpen == false) return "";
            string buffer = STLinkport.ReadExisting();
            Writelog("Read: \"" + buffer + "\"");
            // Text from the first space followed by CRLF onward is cut off. Replies without that
            // sequence are returned whole.
            int pos = buffer.IndexOf(" \r\n");
            if (pos > -1)   
                buffer = buffer.Substring(0, pos);               

            return buffer;
        }

        private String spustMaster(string com)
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

                }
            }
            else
            {
                Writelog("Mastr byl spusten zavrel jsem ho a znovu otevrel");
                STLinkport.Close();
                STLinkport.Open();
                return "1";
            }
            return "0";
        }
      
        private String MasterClose()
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

            }
            return "0";
        }

        /// <summary>
        /// Sends the stored calibration step to the board and passes if the reply contains "C"
        /// followed by that step. For example, step 27 sends "C27" and needs "C27" back. On failure
        /// it also calls ShowError and shows its own dialog.
        /// </summary>
        private bool TestWriteRFcalibration(TreeNode node)
        {
            String data = calibrationfinal.ToString();

            string pom = function_UCA(UCA_FC.WriteRFCal, data);

            String okstring = "C" + data;

            Writelog("Požadovaná odpověď: " + okstring + ", vyčtená odpoveď: " + pom);

            if (!(pom.Contains(okstring)))
            {
                Writeprotocol("SET", "Save RF Calibration", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RF calibration write failed");
                FormWhatDoNext WRITE = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                WRITE.ShowDialog();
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
        /// With modulation on, it checks the highest side levels against the channel-centre level
        /// over 1, 2 and 5 channel bandwidths, then transmit emissions above 1 GHz. With the
        /// receiver on, it checks emissions below and above 1 GHz. Any failed limit marks the node
        /// red, calls ShowError and returns false at once.
        /// </summary>
        private bool TestRFChannelUsage(TreeNode node)
        {
            float finalfreq = 0;
            float pomfreq = 0;
            float maxfreq1 = 0;
            float maxfreq2 = 0;
            float maxval1 = 0;
            float maxval2 = 0;
            float centerval = 0;



            // The reply must be exactly "X1\r\nX 1\r\n". Otherwise the step fails.
            string pom = function_UCA(UCA_FC.SetRFModulation, "1");
            if (pom != "X1\r\nX 1\r\n")
            {
                Writelog("Invalid response on Modulation ON, resp: " + pom);
                return false;
            }
            else
            {

                spektrak.SAConfig1chBW();
                // Fills the peak frequency and level below and above the channel, the centre
                // frequency and the centre level. The limits below compare levels relative to the
                // centre level.
                spektrak.saGetMax1ChBW(ref maxfreq1, ref maxval1,ref pomfreq, ref centerval, ref maxfreq2, ref maxval2);
                Writelog(String.Format("chb 1: ", 0));

                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", maxfreq1 / 1000000) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", maxval1) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", maxval1-centerval) + "dBm");

                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", pomfreq / 1000000) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", centerval) + "dBm");

                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", maxfreq2 / 1000000) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", maxval2) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", maxval2 - centerval) + "dBm");

                // Both side peaks must be more than 30 dB below the centre. For example, centre
                // −10 dBm with sides at −45 and −42 gives −35 and −32, which pass here but would
                // fail the −36 limits at 2× and 5× bandwidth.
                if (maxval2 - centerval < -30.0f &&((maxval1) - centerval) < -30.0f)
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm",
                        maxval1 - centerval, maxval2 - centerval), "OK");
                }
                else
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm",
                        maxval1-centerval, maxval2-centerval), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext NOTOK = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    NOTOK.ShowDialog();
                    return false;
                }

                spektrak.SAConfig2chBW();
                spektrak.saGetMax2ChBW(ref maxfreq1, ref maxval1, ref pomfreq, ref centerval, ref maxfreq2, ref maxval2);
                Writelog(String.Format("chb 2: ", 0));

                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", maxfreq1 / 1000000) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", maxval1) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", maxval1 - centerval) + "dBm");

                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", pomfreq / 1000000) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", centerval) + "dBm");

                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", maxfreq2 / 1000000) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", maxval2) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", maxval2 - centerval) + "dBm");

                if (maxval2 - centerval < -36.0f && ((maxval1) - centerval) < -36.0f)
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm",
                        maxval1 - centerval, maxval2 - centerval), "OK");
                }
                else
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm",
                        maxval1 - centerval, maxval2 - centerval), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext NOTOK = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    NOTOK.ShowDialog();
                    return false;
                }


                // This sweep also writes its trace into the spectrogram field, which EndTest
                // uploads unless CreateSpectrogram replaces it.
                spektrak.SAConfig5chBW();
                spektrak.saGetMax5ChBW(ref maxfreq1, ref maxval1, ref pomfreq, ref centerval, ref maxfreq2, ref maxval2, ref spectrogram);
                Writelog(String.Format("chb 5: ",0));

                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", maxfreq1/1000000) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", maxval1) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", maxval1 - centerval) + "dBm");

                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", pomfreq / 1000000) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", centerval) + "dBm");

                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", maxfreq2 / 1000000) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", maxval2) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", maxval2 - centerval) + "dBm");

                if (maxval2 - centerval < -36.0f && ((maxval1) - centerval) < -36.0f)
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm",
                        maxval1 - centerval, maxval2 - centerval), "OK");
                }
                else
                {
                    Writeprotocol("CHB", String.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm",
                        maxval1 - centerval, maxval2 - centerval), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext NOTOK = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    NOTOK.ShowDialog();
                    return false;
                }

                spektrak.SAConfigEmissionHB();
                // In the emission calls, finalfreq receives the peak frequency and pomfreq its
                // level, the opposite of their use in TestRFCalibrate.
                spektrak.saGetMaxEmissionHB(ref finalfreq, ref pomfreq);
                Writelog(String.Format("emission > 1 GHz: ", 0));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", finalfreq / 1000000) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", pomfreq) + "dBm");

                // Transmit emissions above 1 GHz must peak below −30 dBm (absolute, not relative
                // to the carrier).
                if (pomfreq < -30.0f)
                {
                    Writeprotocol("TXE", String.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm",
                        finalfreq / 1000000, pomfreq), "OK");
                }
                else
                {
                    Writeprotocol("TXE", String.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm",
                        finalfreq / 1000000, pomfreq), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Tx Emission Error");
                    FormWhatDoNext NOTOK = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při vysílání ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    NOTOK.ShowDialog();
                    return false;
                }

            }

            pom = function_UCA(UCA_FC.SetRFModulation, "0");
            String okstring = "X0\r\nX 0\r\n";
            if (pom != okstring)
            {
                Writelog("ERROR command X0");
            }

            // The receiver must confirm with exactly "F1\r\nF 1\r\n" for the receive emission
            // checks to run. With any other reply the step fails.
            pom = function_UCA(UCA_FC.SetRFRx, "1");
            if (pom != "F1\r\nF 1\r\n")
            {
                Writelog("Invalid response on Rx ON, resp: " + pom);
                return false;
            }
            else
            {

                spektrak.SAConfigEmissionLB();
                spektrak.saGetMaxEmissionLB(ref finalfreq, ref pomfreq);
                Writelog(String.Format("emission < 1 GHz: ", 0));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", finalfreq / 1000000) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", pomfreq) + "dBm");

                // In receive mode the limits are −57 dBm below 1 GHz and −47 dBm above 1 GHz.
                if (pomfreq < -57.0f)
                {
                    Writeprotocol("RXE", String.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm",
                        finalfreq / 1000000, pomfreq), "OK");
                }
                else
                {
                    Writeprotocol("RXE", String.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm",
                        finalfreq / 1000000, pomfreq), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");
                    FormWhatDoNext NOTOK = new FormWhatDoNext("Nevyhovuje emisema pod 1 GHz při příjmu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    NOTOK.ShowDialog();
                    return false;
                }

                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref finalfreq, ref pomfreq);
                Writelog(String.Format("emission > 1 GHz: ", 0));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", finalfreq / 1000000) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", pomfreq) + "dBm");

                if (pomfreq < -47.0f)
                {
                    Writeprotocol("RXE", String.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm",
                        finalfreq / 1000000, pomfreq), "OK");
                }
                else
                {
                    Writeprotocol("RXE", String.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm",
                        finalfreq / 1000000, pomfreq), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");
                    FormWhatDoNext NOTOK = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při příjmu ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    NOTOK.ShowDialog();
                    return false;
                }



            }

            // Discards serial text left over from the measurements, so it is not mixed into the
            // reply to the F0 command.
            string spam = STLinkport.ReadExisting();

            // A wrong F0 reply is only logged; the step still passes.
            pom = function_UCA(UCA_FC.SetRFRx, "0");
           okstring = "F0\r\nF 0\r\n";
            if (pom != okstring)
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

        private bool TestDALI(TreeNode node)
        {
            RIGOLDP832A.writeLine(":OUTP CH2,ON");
            Thread.Sleep(2000);

            string pom = function_UCA(UCA_FC.ReadDALI, "");
            Writelog("Vyčtená odpoveď   : " + pom );

            if (pom.Contains("D OK"))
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
                FormWhatDoNext NOK = new FormWhatDoNext("Nefunkční DALI sběrnice!", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                NOK.ShowDialog();
                return false;
            }
        }

        private bool LowPowerMode(TreeNode node)
        {

            RIGOLDP832A.writeLine(":MEAS:POWE? CH2");
            double normPower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));
            STLinkport.WriteLine("P1");
            System.Threading.Thread.Sleep(5000);
            RIGOLDP832A.writeLine(":MEAS:POWE? CH2");
            double lowPower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));


            if (normPower > 0.001 & normPower < 0.020)
            {
                Writelog("Normal power mode: " + normPower + " W");
                Writeprotocol("NORPWR", "Normal power mode: " + normPower + " W", "OK");
            }
            else
            {
                Writelog("Normal power mode: " + normPower + " W");
                Writeprotocol("NORPWR", "Normal power mode: " + normPower + " W", "ERROR");
                ShowError("Normal power mode: " + normPower + " W");
                return false;
            }


            if (lowPower > 0.001 & lowPower < 0.020)
            {
                Writelog("Low power mode: " + lowPower + " W");
                Writeprotocol("LOWPWR", "Low power mode: " + lowPower + " W", "OK");
            }
            else
            {
                Writelog("LOW power mode: " + lowPower + " W");
                Writeprotocol("LOWPWR", "Low power mode: " + lowPower + " W", "ERROR");
                ShowError("Low power mode: " + lowPower + " W");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Asks the server for the board's RF address, writes it to the board in decimal as its
        /// serial number, and then asks the server to pair that address with the board. Returns
        /// true only when both server replies and the board's echo succeed.
        /// </summary>
        private bool SETRFAddress(TreeNode node)
        {
            // Pozadat server o RF-addr

            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_rf-addr&id_vyrobku=" + FormStart.moduleID +
                "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            // The first reply line is split on ';'. Field 0 must contain "OK" and field 1 holds
            // the address in hex.
            rozdelenaradka = datafromserver[0].Split(new Char[] { ';' });

            if (rozdelenaradka[0].Contains("OK"))
            {
                // The hex address without the "0x" prefix is kept for the protocol and for the
                // pairing request.
                RFaddress = rozdelenaradka[1].Replace("0x", "").Replace("0X","");
                // Convert.ToInt32 with base 16 accepts the "0x" prefix. For example, "0x1A2B"
                // becomes "6699", which is sent as "S6699".
                string RFN = Convert.ToString(Convert.ToInt32(rozdelenaradka[1], 16), 10);

                Writelog("Get RFaddres : " + RFaddress);
                Writelog("Converted RFaddres : " + RFN);

                // Both serial buffers are emptied so that the check below sees only the answer to
                // this write.
                STLinkport.DiscardInBuffer();
                STLinkport.DiscardOutBuffer();
                string pom = function_UCA(UCA_FC.WriteSN, RFN);
                String okstring = "S" + RFN;

                Writelog("Požadovaná odpověď: " + okstring);
                Writelog("Vyčtená odpoveď   : " + pom);

                if (pom.Contains(okstring))
                {

                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_rf-addr&vyrobni_cislo_dps=" + DPSmainserialnumber +
                        "&rf-addr=0x" + RFaddress,"").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                    // A pairing reply without "OK" returns false without colouring the node; Test
                    // then marks it red and calls ShowError.
                    rozdelenaradka = datafromserver[0].Split(new Char[] { ';' });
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
                else
                {
                    Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Nepodařilo se zapsat seriove cislo.");
                    FormWhatDoNext ERRORMESS = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    ERRORMESS.ShowDialog();
                    return false;
                }
            }
            else
            {
                // When no address is returned, only the log records why; Test then shows the
                // error.
                Writelog("RFaddres not generated.\r\n" + rozdelenaradka[0]);
                return false;
            }
        }

        private void TestTemperature(TreeNode node)
        {
            // read temperature
            STLinkport.Write("A\r\n");
            System.Threading.Thread.Sleep(200);
            String pom = STLinkport.ReadExisting();
            String temperature = pom.Substring(27, 5);
            temperature = temperature.Replace('.', ',');
            double number2 = Convert.ToDouble(temperature);
            if (number2 > 10 & number2 < 40)
            {
                Writelog("Test temperature: " + number2 + "°C OK");
                Writeprotocol("TEMP", "Test temperature: " + number2 + "°C", "OK");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test temperature: " + number2 + "°C ERROR");
                Writeprotocol("TEMP", "Test temperature: " + number2 + "°C", "ERROR");
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError("Test Temperature " + number2 + "°C - ERROR");
            }
        }

        /// <summary>
        /// Sweeps the wide band defined by center, span and RBW into the spectrogram field, uploads
        /// it with those settings and the mode, and passes when the server's answer contains "OK".
        /// The answer itself is written to the protocol's status column.
        /// </summary>
        private void CreateSpectrogram(TreeNode node)
        {
            Writelog("Vytváření spektrogramu...");
            // Unchecked before measuring, so the step is not repeated even when it fails without
            // reaching ShowError's node reset.
            node.Checked = false;

            if (spektrak.Spektrum(ref spectrogram, center, span, RBW))
            {
                Writelog("Vytvoření spektrogramu - OK");

                Writelog("Odesílání spektrogramu...");
                // The trace is sent as newline-separated floats together with the sweep settings,
                // so the server can map each value to a frequency.
                string answer = SERVER.SENDSPECTROGRAM(DPSmainserialnumber, "spektrogram", String.Join<float>("\n", spectrogram), center, span, RBW, mode);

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
