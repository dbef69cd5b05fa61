/*
 * Drives one board at a time through an operator-guided test loop on the UI thread. Start scans
 * the board, powers it, opens the Modbus port and waits on a fixture register. Test then runs each
 * checked tree node's step in node order, followed by Evidence and EndTest, whose final choice
 * restarts or closes the loop. All steps share one Modbus object, the one-element values buffer
 * and the datafromserver array, so each reading must be used before the next call overwrites it.
 * The first failure goes through ShowError, which sets error and unchecks every node, so the
 * remaining steps are skipped.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;
using System.Text;
using System.IO;
using RIGOL;
using System.Reflection;

namespace AutoTester3
{
    /// <summary>
    /// Holds the whole test sequence as private methods on one form. Everything runs on the UI
    /// thread from the Load handler, with no worker thread, so any blocking call freezes the window
    /// until the next Application.DoEvents. UploadRenesasE1 and UploadSILAB are public because
    /// UploadChip finds them by name through reflection.
    /// </summary>
    public class FormC3_MIDI : Form
    {
        /// <summary>
        /// Used only by EndTest, which sends the full log text when the run ended with error set.
        /// </summary>
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        FindSettings findsetting = new FindSettings();
        /// <summary>
        /// The bench supply. StartTestRigol connects to it for every board and sets both channels
        /// to 24 V and 1 A with output off. Start then switches channel 1 on to power the board,
        /// and the voltage and current calibrations reuse channel 2 as a settable reference.
        /// EndTest closes the connection after each board, so every loop reconnects.
        /// </summary>
        RIGOL_DP8xx RIGOL_DP832A = new RIGOL_DP8xx();
        /// <summary>
        /// Every hardware step goes through this one port, which Start opens and which is closed
        /// only when the form closes. Calls whose first argument is 3 switch the fixture bits named
        /// by the log texts. Calls with 1 read and write the values checked as the board's own
        /// inputs, outputs and settings. Each read lands in values[0]. MaskWriteFunction is used as
        /// mask then value: the same number twice sets those bits and value 0 clears them, as the
        /// connect and disconnect pairs here show.
        /// </summary>
        private Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// Every SEND reply in this file is split into lines on CRLF or LF, and only its first or
        /// second line is inspected, with fields separated by semicolons.
        /// </summary>
        SendDataToServer SERVER = new SendDataToServer();

        #region Variables
        /// <summary>
        /// Failure flag for the current board. Test clears it at the start, and only ShowError sets
        /// it, on the first failure. It gates Evidence, selects the e-mail and the salmon prompt in
        /// EndTest, and is sent with the protocol and log to the server.
        /// </summary>
        bool error = false;
        /// <summary>
        /// Scanned serial of the board under test, read from FormStart.qrcode in Start and stored
        /// unpadded. It is the key in every server query and the text printed on labels.
        /// </summary>
        string DPSmainserialnumber;
        private string uploadedFWfile;
        string DPSname;
        string DPSADDRESS;
        /// <summary>
        /// Address record id sent by Evidence. "0" is what SetAddress stores when the server has no
        /// address for the order item.
        /// </summary>
        string ADDRESSID = "0";
        string FWNAME;
        /// <summary>
        /// Once the operator answers the success label prompt with anything but print, this stays
        /// false and Evidence stops asking for the rest of the form's life. Printing keeps it true.
        /// </summary>
        bool printlabel = true;
        /// <summary>
        /// Comma-terminated list of firmware ids flashed on this board, built by UploadChip and
        /// sent by Evidence. Start empties it at the top of every loop; for example, two flashed
        /// rows with ids 12 and 34 give "12,34,".
        /// </summary>
        string FWID;
        /// <summary>
        /// Filled by CH1_ReadPower through its ref parameter. MinPowerTest reads it twice and uses
        /// only the difference.
        /// </summary>
        double power;
        string TESTFW;
        /// <summary>
        /// Shared one-element receive buffer for every Modbus read. Each read overwrites values[0],
        /// so a check has to test it before the next ReadFunction, and the polling loops in Start
        /// and EndTest read it too.
        /// </summary>
        ushort[] values = new ushort[1];
        /// <summary>
        /// Last server reply split into lines. Several methods reuse it, so a method must finish
        /// with one reply before it calls SEND again.
        /// </summary>
        string[] datafromserver;
        /// <summary>
        /// Fields of one reply line after Split(';'). UploadParametrizace declares its own local of
        /// the same name.
        /// </summary>
        string[] rozdelenaradka;
        /// <summary>
        /// Waits in milliseconds inside each AI1 calibration: setcalibtime after switching a
        /// reference on, calibtime after each calibration command. Every calibration resets them to
        /// 2000 and 3000 and adds 1000 to each on a retry, so the fourth attempt waits 5000 and
        /// 6000.
        /// </summary>
        int calibtime = 2000;
        int setcalibtime = 3000;
        #endregion

        public FormC3_MIDI()
        {
            //
            // The InitializeComponent() call is required for Windows Forms designer support.
            //
            InitializeComponent();
        }

        #region Start
        /// <summary>
        /// The whole board loop runs inside this Load handler through Start. The handler returns
        /// only when the loop ends, whether by a close choice, a failed restart or an exception.
        /// </summary>
        void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }
        /// <summary>
        /// Runs the barcode handling through Invoke, so it executes on this form's UI thread and
        /// can touch the text boxes.
        /// </summary>
        void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }
        /// <summary>
        /// Releases the Modbus serial port when the window closes; the port is not closed between
        /// boards.
        /// </summary>
        void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUS.Close();
        }
        delegate void BarCodeEnd();
        /// <summary>
        /// Accepts a scan only when FormStart.barcode is exactly six characters. It then puts a
        /// header in front of the protocol text and prepends the result to that serial's text file.
        /// Any other non-empty length asks for a rescan and opens a new barcode form, whose closing
        /// leads back here. An empty or null barcode does nothing.
        /// </summary>
        private void BarCodeReadEnd()
        {
            if (FormStart.barcode != "" && FormStart.barcode != null)
            {
                if (FormStart.barcode.Length == 6)
                {
                    TbLog.AppendText(DateTime.Now + ": Serial number: " + FormStart.barcode.ToString() + " \r\n");
                    // Keeps the current protocol so the module, serial and date header can be
                    // placed above it.
                    string x = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tR560  \r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(x);
                    try
                    {
                        // The file lives in the folder from FormStart.SAVEDATA[21] and is named
                        // after the barcode, for example 012345.txt. The old content is read fully
                        // and the reader is disposed before the StreamWriter reopens the same
                        // path, because that constructor truncates the file. The new protocol and
                        // a separator come first, then the older entries.
                        string zdroj = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StringBuilder text = new StringBuilder();
                        using (StreamReader reader = new StreamReader(zdroj))
                        {
                            text.AppendLine(TbProtokol.Text);
                            text.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            text.Append(reader.ReadToEnd());
                            reader.Close();
                        }
                        // Overwrites the file with the combined text, so the newest report always
                        // sits at the top.
                        using (StreamWriter reader = new StreamWriter(zdroj))
                        {
                            reader.Write(text.ToString());
                        }
                    }
                    catch
                    {
                        // Reached when reading or writing fails, for example when no file exists
                        // yet for this serial and the StreamReader throws. A new file is created
                        // holding only the current protocol.
                        string zdroj = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StreamWriter text = new StreamWriter(zdroj);
                        text.WriteLine(TbProtokol.Text);
                        text.Close();
                    }
                }
                else
                {
                    // Wrong length: after the operator confirms the message, a fresh
                    // FormBarCode(6) is shown non-modally. Its FormClosed event re-enters this
                    // method through frmBarCode_FormClosed.
                    string message = "Rescan barcode! ";
                    string title = "Rescan barcode!";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result = MessageBox.Show(message, title, buttons);
                    FormBarCode frm = new FormBarCode(6);
                    frm.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);
                    frm.Show();
                }
            }
        }
        #endregion

        #region Test
        /// <summary>
        /// Runs the steps in tree order, and the step for each index is fixed here: node 0 is the
        /// power test and node 12 the final firmware. The designer adds the nodes in the same
        /// order, so inserting or moving a node in InitializeComponent shifts every step onto the
        /// wrong node.
        /// </summary>
        void Test()
        {
            // Called once per board before any step, with the fixture name.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            // Cleared before the steps so that ShowError, which only acts while error is false,
            // reports this board's first failure.
            error = false;
            // The return value is not used. A wrong board has effect only through the ShowError it
            // raises, which unchecks every node and so stops the steps below.
            Vhodnadeska(FormStart.moduleID);
            // A step runs only while its node is checked. Start checks all nodes, each step
            // unchecks its own node when done, and ShowError unchecks them all, so after the first
            // failure every later step is skipped.
            if (treeView1.Nodes[0].Checked)
            {
                MinPowerTest(treeView1.Nodes[0]);
                // Lets the tree repaint with the step's color before the next blocking step
                // begins.
                Application.DoEvents();
            }
            if (treeView1.Nodes[1].Checked)
            {
                UploadTestFWMain(treeView1.Nodes[1]);  //Uploading FW's
                Application.DoEvents();
            }
            if (treeView1.Nodes[2].Checked)
            {
                UploadFWInputs(treeView1.Nodes[2]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[3].Checked)
            {
                // The four AI1 calibrations run back to back. Each ends by writing 10 to register
                // 24 of device 3, the same value MinPowerTest puts in its low byte with 24 AC
                // connected.
                Calibration1600OhmAI(treeView1.Nodes[3]);   //Calibration AI1
                Application.DoEvents();
            }
            if (treeView1.Nodes[4].Checked)
            {
                Calibration5000OhmAI(treeView1.Nodes[4]);   //Calibration AI1
                Application.DoEvents();
            }
            if (treeView1.Nodes[5].Checked)
            {
                Calibration10VAI(treeView1.Nodes[5]);   //Calibration AI1
                Application.DoEvents();
            }
            if (treeView1.Nodes[6].Checked)
            {
                Calibration20mAAI(treeView1.Nodes[6]);   //Calibration AI1
                Application.DoEvents();
            }
            if (treeView1.Nodes[7].Checked)
            {
                TESTAI2AI8(treeView1.Nodes[7]);  //Test AI2-AI8
                Application.DoEvents();
            }
            if (treeView1.Nodes[8].Checked)
            {
                TestDI(treeView1.Nodes[8]);   //Test DI
                Application.DoEvents();
            }
            if (treeView1.Nodes[9].Checked)
            {
                TestDO(treeView1.Nodes[9]);  //Test DO
                Application.DoEvents();
            }
            if (treeView1.Nodes[10].Checked)
            {
                UploadParametrizace(treeView1.Nodes[10]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[11].Checked)
            {
                // SetAddress fills ADDRESSID and DPSADDRESS, which Evidence later sends and
                // prints.
                SetAddress(treeView1.Nodes[11]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[12].Checked)
            {
                // Both firmware steps that go through UploadChip, this one and UploadFWInputs,
                // append to FWID and FWNAME for Evidence.
                UploadFWMain(treeView1.Nodes[12]); //Uploading FW's
                Application.DoEvents();
            }
            // Evidence and EndTest run whatever the step results. Evidence itself does nothing
            // when error is set, while EndTest always sends the protocol and log and waits for the
            // board to be removed.
            Evidence(FormStart.moduleID);
            Application.DoEvents();
            EndTest();
            Application.DoEvents();
        }
        #endregion
        //*************************************
        #region MainForm

        public void Start()
        {
            // Restart counter shared by both retry paths. A failed supply check or a missing scan
            // jumps back to the Start label while j is below 2, so there are at most three tries
            // before Close is called.
            int j = 0;
            // Any exception during scanning, power-up or the test itself ends the loop in the
            // catch below. It is only written to the log box, and the form stays open.
            try
            {
                this.Text = FormStart.moduleNAME;
                findpic.FIND("automat", splitContainer5.Panel2, this.Name);
                // Top of the per-board loop. The retries come back here, and so does the final
                // dialog in EndTest through returnvalue 1.
                Start:
                FWID = "";
                FWNAME = "";
                FormStart.work = "";
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                // Every step is enabled and grey again; each step colors its own node green, red
                // or grey as it finishes.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = true;
                    node.BackColor = Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();
                KillProcess kpr = new KillProcess("qbp");
                // Cleared before the scan dialog so a previous board's number is never taken for
                // the new one.
                FormStart.qrcode = null;
                FormQRCode frmQRCode = new FormQRCode("Načti DPS");
                frmQRCode.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode ?? "";
                // PadLeft only affects the text: a scan of "4521" is logged as 004521, while
                // DPSmainserialnumber keeps "4521".
                Writelog("Načtena základní DPS s číslem " + DPSmainserialnumber.PadLeft(6, '0'));
                Writeprotocol("AUT", "Načtena základní DPS s číslem " + DPSmainserialnumber.PadLeft(6, '0'), "OK");
                // The supply is checked before any power is applied. StartTestRigol also shows its
                // own message box on failure.
                if (StartTestRigol() == false)
                {
                    if (j < 2)
                    {
                        j = j + 1; goto Start;
                    }
                    Close();
                    return;
                }
                // Channel 1 powers the board at 24 V with a 1 A limit. The one-second pause comes
                // before the Modbus port is opened and polled.
                RIGOL_DP832A.CH1_SetVoltage(24);
                RIGOL_DP832A.CH1_SetCurrent(1);
                RIGOL_DP832A.CH1_Set_ON();
                System.Threading.Thread.Sleep(1000);
                // Port and baud rate come from the MasterCOM and MasterBaudrate settings, with 8
                // data bits, no parity and one stop bit. The port is opened again on every loop.
                MODBUS.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
                // An empty, null or all-zero serial counts as a failed scan and takes the same
                // retry path as a missing supply.
                if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000")
                {
                    if (j < 2)
                    {
                        j = j + 1; goto Start;
                    }
                    Close();
                    return;
                }
                else
                {
                    // Shown non-modally so the loop below can keep polling while the prompt is on
                    // screen.
                    FormWhatDoNext frmWhatDoNext = new FormWhatDoNext("Vložte DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow, "");
                    frmWhatDoNext.Show();
                    // Register 38 of device 3 is polled every 200 ms until it reads 100 or less,
                    // with no timeout. EndTest waits on the same register for the opposite
                    // condition after asking for the board to be removed.
                    MODBUS.ReadFunction(3, 38, TbLog, ref values);
                    while ((values[0]) > 100)
                    {
                        MODBUS.ReadFunction(3, 38, TbLog, ref values);
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(200);
                    }
                    frmWhatDoNext.Close();
                    // Test handles the whole board, including Evidence and EndTest, and returns
                    // only after the operator has answered the final dialog.
                    Test();
                }
                // returnvalue is read after EndTest's final dialog. 1 starts the next board, 2 and
                // 3 close the form with work set to "mechanical" or empty, and 4 or any other
                // value leaves the form open with the loop ended.
                if (FormStart.returnvalue == 1)
                {
                    goto Start;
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
            catch (Exception e) { Writelog(e.ToString()); }

        }
        #endregion
        //*************************************
        #region End
        void EndTest()
        {
            // Protocol and log are uploaded even for a failed board, each tagged with error. A
            // failed board also triggers an e-mail with the whole log.
            try
            {
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                if (error == false)
                {
                }
                else
                {
                    email.SEND(this.Name, TbLog.Text);
                }
                // Writing 0 to the whole of register 24 on device 3 drops every fixture bit set
                // during the run before the supply link is closed. That covers the programmer,
                // input selects, 24 AC and references.
                MODBUS.WriteFunction(3, 24, 0, TbLog);
                RIGOL_DP832A.Close();
                Writelog("Odeberte desku... ");
            }
            catch (Exception ex) { System.Windows.Forms.MessageBox.Show(ex.Message); }
            //*************************************
            #region Form
            FormWhatDoNext frmWhatDoNext;
            // The prompt color shows the result: salmon for a failed board, light green for a good
            // one. It stays open while the loop below waits.
            if (error == true)
            {
                frmWhatDoNext = new FormWhatDoNext("Odeberte špatnou DPS.", "", "", "", "", Color.LightGray,
                                                                                    Color.LightGray, Color.LightGray,
                                                                                    Color.Salmon, Color.Salmon, "");
                frmWhatDoNext.Show();
            }
            else
            {
                frmWhatDoNext = new FormWhatDoNext("DPS je otestovaná a funkční.\r\nOdeberte otestovanou DPS z fixtury.", "", "", "", "",
                    Color.LightGray, Color.LightGray, Color.LightGray,
                    Color.Salmon, Color.LightGreen, "");
                frmWhatDoNext.Show();
            }
            // Waits for register 38 of device 3 to read 100 or more, the reverse of the wait in
            // Start, polling every 200 ms with no timeout. This part is outside the try, so it
            // runs even when the uploads above failed.
            MODBUS.ReadFunction(3, 38, TbLog, ref values);
            while ((values[0]) < 100)
            {
                MODBUS.ReadFunction(3, 38, TbLog, ref values);
                Application.DoEvents();
                System.Threading.Thread.Sleep(200);
            }
            frmWhatDoNext.Close();
            // The four text arguments are button captions. As ShowError and Evidence show, the
            // code treats returnvalue as the position of the chosen caption. Here 1 is the
            // next-board choice, 3 the close choice and 4 keeps the window open, which Start acts
            // on.
            FormWhatDoNext formProtocol = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            formProtocol.ShowDialog();
            #endregion
        }
        #endregion
        //*************************************
        #region ShowError
        void ShowError(string chyba)
        {
            // Only the first failure of a board is handled; later calls return at once. So the
            // protocol, the label and the blink show the first cause only.
            if (error == false)
            {
                // The whole register is cleared first, which disconnects every fixture path while
                // the operator reads the message.
                MODBUS.WriteFunction(3, 24, 0, TbLog);
                #region blikani chybou
                // Toggles register 29 of device 3 between 15*256 and 0 three times with 200 ms
                // gaps. Evidence pulses the same value twice with 100 ms gaps on success, so the
                // two patterns can be told apart.
                MODBUS.WriteFunction(3, 29, (ushort)(15 * 256), TbLog);
                System.Threading.Thread.Sleep(200);
                MODBUS.WriteFunction(3, 29, 0 * 256, TbLog);
                System.Threading.Thread.Sleep(200);
                MODBUS.WriteFunction(3, 29, (ushort)(15 * 256), TbLog);
                System.Threading.Thread.Sleep(200);
                MODBUS.WriteFunction(3, 29, 0 * 256, TbLog);
                System.Threading.Thread.Sleep(200);
                MODBUS.WriteFunction(3, 29, (ushort)(15 * 256), TbLog);
                System.Threading.Thread.Sleep(200);
                MODBUS.WriteFunction(3, 29, 0 * 256, TbLog); 
                #endregion
                // Modal: the test stops here until the operator answers. Caption 1 prints the
                // error label and caption 3 skips it.
                FormWhatDoNext frmWhatDoNext = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                frmWhatDoNext.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        #region tisk
                        // Padding to 130 characters keeps both Substring calls within range. A
                        // 25-character message becomes 130 characters: label2 gets the text plus
                        // 35 spaces, and label3 is all spaces. Text beyond 130 characters is left
                        // off the label but stays in chyba, which goes to the protocol and log.
                        chyba = chyba.PadRight(130, ' ');
                        string label1 = "ERROR: ";
                        string label2 = chyba.Substring(0, 60);
                        string label3 = chyba.Substring(60, 70);
                        string label4 = FormStart.uzivatelJmeno;
                        string label5 = DateTime.Now.ToString();
                        string label6 = DPSmainserialnumber;
                        string label7 = DPSmainserialnumber;
                        string label8 = "ERROR";
                        string label9 = "1";
                        string printer = FormStart.printerNAME;
                        // PrintLabelviamng receives nine strings and the printer name from
                        // FormStart.printerNAME. Evidence prints its success label through the
                        // same call with TESTED in the eighth field.
                        PrintLabelviamng print = new PrintLabelviamng();
                        print.Print(label1, label2, label3, label4, label5, label6, label7, label8, label9, printer); 
                        #endregion
                        break;
                    case 3:
                        break;
                }
                // The protocol and log get the message after the dialog, whichever button was
                // chosen; it is padded only when a label was printed.
                Writeprotocol("ERROR", chyba, "ERROR");
                Writelog("ERROR " + chyba);
                // Unchecking every node is what makes Test skip the remaining steps. The step that
                // called here still runs to its end.
                foreach (TreeNode testnode in treeView1.Nodes)
                {
                    testnode.Checked = false;
                }
                // From here until Test clears it, ShowError returns without doing anything.
                error = true;
            }
        } 
        #endregion
        //****************************************
        #region StartTestRigol
        bool StartTestRigol()
        {
            try
            {
                // The address comes from the RigolDP832AIP setting, port 5555. The identity reply
                // must contain the DP832A model string. A null reply or any connection failure
                // throws into the catch, which reports the same as a wrong instrument.
                RIGOL_DP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555, null);
                string a = null;
                RIGOL_DP832A.GetIDN(out a);
                if (a.Contains("RIGOL TECHNOLOGIES,DP832A"))
                {
                    Writelog("Power source RigolDP832 connected!");
                    // Both channels are switched off first and then set to 1 A and 24 V, with 100
                    // ms between commands. Start switches channel 1 on afterwards, and the
                    // calibrations change and enable channel 2 themselves.
                    RIGOL_DP832A.CH1_Set_OFF();
                    System.Threading.Thread.Sleep(100);
                    RIGOL_DP832A.CH1_SetCurrent(1);
                    System.Threading.Thread.Sleep(100);
                    RIGOL_DP832A.CH1_SetVoltage(24);
                    System.Threading.Thread.Sleep(100);
                    RIGOL_DP832A.CH2_Set_OFF();
                    System.Threading.Thread.Sleep(100);
                    RIGOL_DP832A.CH2_SetCurrent(1);
                    System.Threading.Thread.Sleep(100);
                    RIGOL_DP832A.CH2_SetVoltage(24);
                    System.Threading.Thread.Sleep(100);
                    return true;
                }
                else
                {
                    Writelog("Power source RigolDP832 not connected!");
                    System.Windows.Forms.MessageBox.Show("Power source RigolDP832 not connected!\r\n");
                    return false;
                }
            }
            catch
            {
                Writelog("Power source RigolDP832 not connected!");
                System.Windows.Forms.MessageBox.Show("Power source RigolDP832 not connected!\r\n");
                return false;
            }
        }
        #endregion
        //*************************************
        #region TestStep
        void OpenPictures(object sender, EventArgs e)
        {
            // Opens the clicked picture's file with its associated program; any other sender is
            // ignored.
            PictureBox pic = sender as PictureBox;
            if (pic != null)
            {
                System.Diagnostics.Process.Start(pic.ImageLocation);
            }
        }

        /// <summary>
        /// Every log line is timestamped with DateTime.Now in the current culture format. DoEvents
        /// makes the line visible at once even though the caller is about to block in Thread.Sleep.
        /// </summary>
        void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(System.DateTime.Now.ToString() + ": " + message + "\r\n");
            System.Windows.Forms.Application.DoEvents();
            TbLog.Refresh();
        }
        /// <summary>
        /// Writes one aligned protocol line. "fce: message" is padded with spaces to 70 characters,
        /// and the status follows between bars. "PWR: x" (6 characters) gets 64 spaces. A text
        /// already 70 or longer gets none, so its status column shifts right.
        /// </summary>
        void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            int a;
            string message1 = fce + ": " + message;
            a = 70 - (message1.Length);
            string message1a = message1;
            for (int n = 0; n < a; n++)
            {
                message1a = message1a + " ";
            }
            TbProtokol.AppendText(System.DateTime.Now.ToString() + " " + message1a + "|" + Status + "|\r\n");
            System.Windows.Forms.Application.DoEvents();
        }
        #endregion
        //*************************************
        #region UploadFWMain
        private void UploadTestFWMain(TreeNode node)
        {
            // Mask and value 16384 set only the programmer bit in register 24 of device 3 and
            // leave the other fixture bits as they are. The bit is cleared with value 0 after
            // flashing, whether or not flashing succeeded.
            MODBUS.MaskWriteFunction(3, 24, 16384, 16384, TbLog);
            Writelog("Programmer adapter connected to processor.");
            System.Threading.Thread.Sleep(1000);
            // Only the first line of the reply to product parameter 69 is used as the test
            // firmware path, and each pair of backslashes in it becomes one.
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=69", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            TESTFW = datafromserver[0].Replace("\\\\", "\\");
            Writelog("Test FW: " + TESTFW);
            RenesasE1 renesasE1 = new RenesasE1();
            // UploadCMDnew returns success as a bool. On failure the node turns red and ShowError
            // stops the later steps, but the exit code is still logged, the programmer is still
            // disconnected and the start-up wait still runs.
            if (renesasE1.UploadCMDnew(TESTFW))
            {
                node.BackColor = Color.LightGreen;
                Writelog(renesasE1.GetLog());
            }
            else
            {
                node.BackColor = Color.Red;
                Writelog(renesasE1.GetLog());
                ShowError("Test FW error.");
            }
            TbLog.AppendText(System.DateTime.Now.ToString() + ": Renesas uploading exit code:" + renesasE1.exitcode.ToString() +"\r\n");
            Writelog("Programmer adapter disconnected ...");
            MODBUS.MaskWriteFunction(3, 24, 16384, 0, TbLog);
            Writelog("Wait for start module...");
            // Four seconds for the module to start, per the log text, before the next step talks
            // to it.
            System.Threading.Thread.Sleep(4000);
        }
        private void UploadFWMain(TreeNode node)
        {
            // Runs only when FindFWs found firmware rows for the product; when it found none,
            // FindFWs has already raised ShowError. FindFWs also refills FormStart.FW, which
            // UploadChip reads.
            if (FindFWs(FormStart.moduleID))
            {
                // The board is released for programming on the server first. The first reply line
                // must contain OK; otherwise ShowError is raised and nothing is flashed.
                string[] uvolneni = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance="+FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("Uvolnit DPS k programování?");
                if (uvolneni[0].Contains("OK") && (uvolneni[0] != null))
                {
                    Writelog("DPS uvolněna k programování." + uvolneni[0]);
                    MODBUS.MaskWriteFunction(3, 24, 16384, 16384, TbLog);
                    Writelog("Programmer adapter connected to processor.");
                    System.Threading.Thread.Sleep(1000);
                    // U1a is the designator UploadChip matches against the first column of
                    // FormStart.FW to pick this step's firmware rows.
                    UploadChip("U1a", node); 
                    MODBUS.MaskWriteFunction(3, 24, 16384, 0, TbLog);
                    Writelog("Programmer adapter disconnected ...");
                    Writelog("Wait for start module...");
                    System.Threading.Thread.Sleep(4000);
                }
                else
                {
                    Writelog("DPS neuvolněna k programování.");
                    ShowError("DPS neuvolněna k programování.");
                }

                treeView1.Refresh();
                Application.DoEvents();

            }
        }
        private void UploadFWInputs(TreeNode node)
        {
            // Refreshes FormStart.FW from the server, then flashes the rows whose designator
            // contains U7.
            if (FindFWs(FormStart.moduleID))
            {
                // Sets the programmer bit, then bit 16, which the log describes as a reset, and
                // waits 2 s before flashing.
                MODBUS.MaskWriteFunction(3, 24, 16384, 16384, TbLog);
                Writelog("Renesas to reset.");
                MODBUS.MaskWriteFunction(3, 24, 16, 16, TbLog);
                Writelog("Programmer adapter connected to processor Silab.");
                System.Threading.Thread.Sleep(2000);
                UploadChip("U7", node);
                // Afterwards both fixture registers are cleared completely. After 3 s, bit 1 of
                // register 25 and the value 10 in the low four bits of register 24 are set
                // together for 2 s, then bit 1 is cleared. The log names these 24 AC with INIT,
                // and the calibrations that follow check the board's INIT mode bit first.
                MODBUS.WriteFunction(3, 24, 0, TbLog);
                MODBUS.WriteFunction(3, 25, 0, TbLog);
                System.Threading.Thread.Sleep(3000);
                MODBUS.MaskWriteFunction(3, 25, 1, 1, TbLog);
                MODBUS.MaskWriteFunction(3, 24, 15, 10, TbLog);
                Writelog("Connect on 24 AC with INIT");
                System.Threading.Thread.Sleep(2000);
                MODBUS.MaskWriteFunction(3, 25, 1, 0, TbLog);
                Writelog("INIT shut down. ");
                System.Threading.Thread.Sleep(1000);
                treeView1.Refresh();
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Flashes every firmware row whose first column contains the designator and whose second
        /// column contains a processor type from FormStart.PROCESORTYPE. The matching processor row
        /// names a public method of this form, which takes the designator, returns int and is
        /// invoked by reflection; 1 means flashed. Each break leaves only the inner processor loop,
        /// so the outer loop still visits the remaining firmware rows, and several rows can be
        /// flashed and recorded.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, TreeNode node)
        {
            for (int a = 0; a < FormStart.FW.GetLength(0); a++)
            {
                for (int i = 0; i < FormStart.PROCESORTYPE.GetLength(0); i++)
                {
                    if (FormStart.FW[a, 1].Contains(FormStart.PROCESORTYPE[i, 0]))
                    {
                        if (FormStart.FW[a, 0].ToString().Contains(oznaceninaDPS))
                        {
                            // An empty method name means no programming routine is known for this
                            // processor. The operator is told, and the row is skipped without
                            // setting error.
                            string metoda = FormStart.PROCESORTYPE[i, 1];
                            if (metoda != "")
                            {
                                // With no scanned serial, nothing is flashed and no message is
                                // shown.
                                if ((DPSmainserialnumber != "") && (DPSmainserialnumber != null))
                                {
                                    // Asks the server whether this board may be flashed with the
                                    // row's FW[a,5] id; the first reply line decides.
                                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani" + "&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + FormStart.FW[a, 5], "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                    Writelog("je_dps_volna_k_programovani & vyrobni_cislo_dps = " + DPSmainserialnumber + " & id_zamestnance = " + FormStart.UzivatelID + " & id_osazene_desky = " + FormStart.FW[a, 5]);
                                    Writelog(datafromserver[0]);
                                    Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
                                    // The branches test the reply with Contains in order, so the
                                    // first match wins. error;2 and error;3 offer a release
                                    // and continue when it answers OK. A declined or failed
                                    // release and every other error; reply go through ShowError.
                                    if (datafromserver[0].Contains("error;1"))
                                    {
                                        ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                        break;
                                    }
                                    else if (datafromserver[0].Contains("error;2"))
                                    {
                                        System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", System.Windows.Forms.MessageBoxButtons.YesNo);
                                        if (result == System.Windows.Forms.DialogResult.Yes)
                                        {
                                            string[] uvolneni = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                            // A successful release simply falls through to the
                                            // flashing below.
                                            if (uvolneni[0].Contains("OK") && (uvolneni[0] != null))
                                            {
                                            }
                                            else
                                            {
                                                Writeprotocol("FW", "Desku nebylo možné uvolnit k programování!\r\n" + uvolneni[0], "ERROR");
                                                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + uvolneni[0]);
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
                                        System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", System.Windows.Forms.MessageBoxButtons.YesNo);
                                        if (result == System.Windows.Forms.DialogResult.Yes)
                                        {
                                            string[] uvolneni = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                            if (uvolneni[0].Contains("OK"))
                                            {
                                            }
                                            else
                                            {
                                                Writeprotocol("FW", "Desku nebylo možné uvolnit k programování!\r\n" + uvolneni[0], "ERROR");
                                                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + uvolneni[0]);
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
                                    else if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                                    {
                                    }

                                    // From here the row is flashed; every earlier outcome that
                                    // should stop it has already left with break.
                                    Writelog("Spuštění programovací fce....");

                                    // GetMethod without binding flags finds only public methods,
                                    // so the name from the processor table must match one such as
                                    // UploadRenesasE1 or UploadSILAB. A missing name gives null,
                                    // Invoke then throws, and the exception travels up to the
                                    // catch in Start, ending the board loop.
                                    Type type = this.GetType();
                                    MethodInfo methodinfo = type.GetMethod(metoda);
                                    if ((int)methodinfo.Invoke(this, new object[] { oznaceninaDPS }) == 1)
                                    {
                                        // Success records the row: the id from column 3 goes into
                                        // FWID and the path from column 2 into FWNAME, each
                                        // followed by a comma, and the node is marked done.
                                        Writeprotocol("FW", FormStart.FW[a, 2].ToString(), "OK");
                                        FWID = FWID + FormStart.FW[a, 3] + ",";
                                        FWNAME = FWNAME + FormStart.FW[a, 2] + ",";
                                        node.BackColor = Color.LightGreen;
                                        node.Checked = false;
                                        break;
                                    }
                                    else
                                    {
                                        Writeprotocol("FW", "FW nebyl nahrán na DPS" + DPSmainserialnumber, "ERROR");
                                        node.BackColor = Color.Red;
                                        node.Checked = false;
                                        ShowError("FW nelze nahrát do DPS" + DPSmainserialnumber);
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error, System.Windows.Forms.MessageBoxDefaultButton.Button1);
                                break;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Fetches the product's firmware list and rebuilds FormStart.FW from it. The first reply
        /// line is blanked, so it and any blank line are skipped. The array gets one row per
        /// non-blank line after the first; a three-line reply with no blank line gives two rows.
        /// Each used line needs at least seven
        /// ';' fields, or the indexing throws out of this method.
        /// </summary>
        private bool FindFWs(string moduleid)
        {
              datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw","").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";
                int i = 0;
                FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 6];
                foreach (string dataradka in datafromserver)
                {
                    if (dataradka != "")
                    {
                        rozdelenaradka = dataradka.Split(';');
                        // Column map of FormStart.FW: 0 designator matched by UploadChip, 1
                        // processor type, 2 firmware path with forward slashes turned into
                        // backslashes, 3 id added to FWID, 4 the seventh field, 5 the id sent with
                        // the programming check.
                        FormStart.FW[i, 0] = rozdelenaradka[4];
                        FormStart.FW[i, 1] = rozdelenaradka[3];
                        FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\");
                        FormStart.FW[i, 3] = rozdelenaradka[0];
                        FormStart.FW[i, 4] = rozdelenaradka[6];
                        FormStart.FW[i, 5] = rozdelenaradka[5];
                        Writelog("Nalezený FW #" + i.ToString() + ": " + rozdelenaradka[2].Replace(" / ", "\\"));
                        i = i + 1;
                    }

                }
                return true;
            }
            else
            {
                // A reply of a single line means no firmware is paired with the product. This
                // fails the board through ShowError, and the calling step does nothing more.
                ShowError("Nebyl nalezen žádný FW!\r\nZkontrolujte napárování FW k výrobku: " + moduleid);
                return false;
            }

        }


        #endregion
        //*************************************
        #region Min Power
        void MinPowerTest(TreeNode node)  //TEST MIN POWER 24VAC
        {
            // Measures the board's extra draw rather than its absolute power. Channel 1 is read, 5
            // is written to register 24 of device 3, and after 2 s the second reading minus the
            // first must lie strictly between 2 and 3.2 W. For example, 1.1 W before and 3.8 W
            // after gives 2.7 W and passes; exactly 2 W fails.
            RIGOL_DP832A.CH1_ReadPower(ref power);
            double x = power;
            // WriteFunction replaces the whole register, not just a bit, so any fixture bit set
            // before this step is cleared.
            MODBUS.WriteFunction(3, 24, 5, TbLog);  //Test MinPower
            System.Threading.Thread.Sleep(2000);
            RIGOL_DP832A.CH1_ReadPower(ref power);
            double y = power - x;
            MODBUS.WriteFunction(3, 24, 0, TbLog);  //Test MinPower
            System.Threading.Thread.Sleep(1000);
            if ((y > 2) && (y < 3.2))
            {
                Writelog("Min power(24V DC):  " + y.ToString() + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + y.ToString() + "W", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writeprotocol("PWR", "Min power (24V DC): " + y.ToString() + "W", "ERROR");
                ShowError("Min power (24V DC):  " + y.ToString() + "W \t\t|BAD|");
                node.BackColor = Color.Red;
                node.Checked = false;
            }
            // Whatever the result, mask 255 and value 10 set the low byte of register 24 to 10,
            // which the log calls connecting 24 AC. The 5 s wait lets the module start before the
            // next step.
            MODBUS.MaskWriteFunction(3, 24, 255, 10, TbLog);  //Pripojeni 24 AC
            Writelog("Connect on 24 AC.");
            Writelog("Wait for start module...");
            System.Threading.Thread.Sleep(5000);
        }
        #endregion
        //*************************************
        #region Calibrations
        #region Calibration AI1 (1600 Ohm)
        void Calibration1600OhmAI(TreeNode node)
        {
            // Up to pocetpokusu retries follow the first attempt, so at most four attempts. Each
            // one repeats the whole offset and span calibration with waits one second longer.
            int pocetpokusu = 3;
            int i = 0;
            calibtime = 2000;
            setcalibtime = 3000;
        CalibrationResult:
            MODBUS.ReadFunction(1, 3, TbLog, ref values);
            if ((values[0] & 256) > 0) { Writelog("INIT mode"); }
            else
            {
                Writelog("NO INIT mode!");
                ShowError("NO INIT mode!");
            }
            // Registers 5 and 6 of device 1 get the same range value, which the log calls the
            // 0-1600 Ohm range for AI1-AI8. Each calibration writes its own value here.
            MODBUS.WriteFunction(1, 5, 13107, TbLog);
            MODBUS.WriteFunction(1, 6, 13107, TbLog);
            Writelog("AI1-AI8 range 0-1600 Ohm  ");
            MODBUS.MaskWriteFunction(3, 24, 1024, 1024, TbLog); //Vybrani pripojeni na vstup AI1
            Writelog("Set calibrator to AI1.");
            MODBUS.MaskWriteFunction(3, 24, 64, 64, TbLog); //Pripojeni 0R
            Writelog("Set 0 Ohm  ");
            System.Threading.Thread.Sleep(setcalibtime);
            // Two-stage command on register 3 of device 1. Bit 128 is set first; then mask 240
            // with value 32 sets 32 and clears 16, 64 and 128, so each calibration command also
            // clears the bit written just before it. The span step below uses value 64 the same
            // way.
            MODBUS.MaskWriteFunction(1, 3, 128, 128, TbLog);   //Nastaveni hodnoty 0
            System.Threading.Thread.Sleep(calibtime);
            MODBUS.MaskWriteFunction(1, 3, 240, 32, TbLog);   //Vynulovani offsetu
            Writelog("Calibrating offset ");
            System.Threading.Thread.Sleep(calibtime);

            // Only one reference is connected at a time: 0 Ohm is dropped before the 1600 Ohm path
            // is connected.
            MODBUS.MaskWriteFunction(3, 24, 64, 0, TbLog); //Odpojeni 0R
            MODBUS.MaskWriteFunction(3, 24, 256, 256, TbLog); //Pripojeni 1600R
            Writelog("Set 1600 Ohm  ");
            System.Threading.Thread.Sleep(setcalibtime);
            MODBUS.MaskWriteFunction(1, 3, 128, 128, TbLog);   //Nastaveni hodnoty 1032767
            System.Threading.Thread.Sleep(calibtime);
            MODBUS.MaskWriteFunction(1, 3, 240, 64, TbLog);     //Kalibrace rozsahu
            Writelog("Calibrating span ");
            System.Threading.Thread.Sleep(calibtime);


            // The result is checked at a third point, with 800 Ohm on AI1 read from register 18 of
            // device 1.
            MODBUS.MaskWriteFunction(3, 24, 256, 0, TbLog); //Odpojeni 1600R
            MODBUS.MaskWriteFunction(3, 24, 128, 128, TbLog); //Pripojeni 0.8kR
            Writelog("Set 800 Ohm  ");
            System.Threading.Thread.Sleep(setcalibtime);
            #region Testing values
            MODBUS.ReadFunction(1, 18, TbLog, ref values);
            // The reading must be within 20 counts of 8005, at ten counts per Ohm. For example,
            // 7998 gives 7 counts, shown as "-0.700" Ohm, and passes; 8030 gives 25 and fails. The
            // ushort is promoted to int before the subtraction, so readings below 8005 give
            // negative signed deviations.
            double deviations = Math.Abs(values[0] - 8005);
            double deviationd = (double)(values[0] - 8005);
            deviationd /= 10.00;
            string deviationds = string.Format("{0:F3}", deviationd);
            // A failed Modbus read fails the attempt even when the value left in the buffer would
            // be in range.
            if ((deviations < 20) && (MODBUS.readerror == false))
            {
                Writelog("Test AI1 (800 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|OK|");
                Writeprotocol("CAL", "Test AI1(800 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
                goto EndCalibration;
            }
            else
            {
                Writelog("Test AI1 (800 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
                if (i < pocetpokusu)
                {
                    i++;
                    // Writing 10 to the whole register drops the AI1 select and the 800 Ohm
                    // reference and leaves only the base value, so the next attempt starts from
                    // the same fixture state.
                    MODBUS.WriteFunction(3, 24, 10, TbLog);
                    setcalibtime = setcalibtime + 1000;
                    calibtime = calibtime + 1000;
                    goto CalibrationResult;
                }
                else
                {
                    Writeprotocol("CAL", "Test AI1(800 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "BAD");
                    node.BackColor = Color.Red;
                    ShowError("Test AI1 (800 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
                }
            }
            #endregion
        // Both the pass path and the last failed attempt reach here. The fixture returns to the
        // base value 10 and the node is marked done.
        EndCalibration:
            node.Checked = false;
            MODBUS.WriteFunction(3, 24, 10, TbLog);
        }
        #endregion
        #region Calibration AI1 (5000 Ohm)
        /// <summary>
        /// Same sequence as Calibration1600OhmAI, but with its own range value and the 5000 Ohm
        /// reference (bit 512) for the span. The 800 Ohm check point and tolerance are the same.
        /// </summary>
        void Calibration5000OhmAI(TreeNode node)
        {
            #region Calibration AI1
            int pocetpokusu = 3;
            int i = 0;
            calibtime = 2000;
            setcalibtime = 3000;
        CalibrationResult:
            MODBUS.ReadFunction(1, 3, TbLog, ref values);
            if ((values[0] & 256) > 0) { Writelog("INIT mode"); }
            else
            {
                Writelog("NO INIT mode!");
                ShowError("NO INIT mode!");
            }
            // Range value the log calls 0-5000 Ohm, written to both range registers.
            MODBUS.WriteFunction(1, 5, 21845, TbLog);
            MODBUS.WriteFunction(1, 6, 21845, TbLog);
            Writelog("AI1-AI8 range 0-5000 Ohm  ");
            MODBUS.MaskWriteFunction(3, 24, 1024, 1024, TbLog); //Vybrani pripojeni na vstup AI1
            Writelog("Set calibrator to AI1.");
            MODBUS.MaskWriteFunction(3, 24, 64, 64, TbLog); //Pripojeni 0R
            Writelog("Set 0 Ohm  ");
            System.Threading.Thread.Sleep(setcalibtime);
            MODBUS.MaskWriteFunction(1, 3, 128, 128, TbLog);   //Nastaveni hodnoty 0
            System.Threading.Thread.Sleep(calibtime);
            MODBUS.MaskWriteFunction(1, 3, 240, 32, TbLog);   //Vynulovani offsetu
            Writelog("Calibrating offset ");
            System.Threading.Thread.Sleep(calibtime);

            MODBUS.MaskWriteFunction(3, 24, 64, 0, TbLog); //Odpojeni 0R
            MODBUS.MaskWriteFunction(3, 24, 512, 512, TbLog); //Pripojeni 5000R
            Writelog("Set 5000 Ohm  ");
            System.Threading.Thread.Sleep(setcalibtime);
            MODBUS.MaskWriteFunction(1, 3, 128, 128, TbLog);   //Nastaveni hodnoty 1032767
            System.Threading.Thread.Sleep(calibtime);
            MODBUS.MaskWriteFunction(1, 3, 240, 64, TbLog);     //Kalibrace rozsahu
            Writelog("Calibrating span ");
            System.Threading.Thread.Sleep(calibtime);


            MODBUS.MaskWriteFunction(3, 24, 512, 0, TbLog); //Odpojeni 5000R
            MODBUS.MaskWriteFunction(3, 24, 128, 128, TbLog); //Pripojeni 0.8kR
            Writelog("Set 800 Ohm  ");
            System.Threading.Thread.Sleep(setcalibtime);
            #region Testing values
            // Same 8005 target and 20-count tolerance as the 1600 Ohm calibration, checked at 800
            // Ohm after the new span.
            MODBUS.ReadFunction(1, 18, TbLog, ref values);
            double deviations = Math.Abs(values[0] - 8005);
            double deviationd = (double)(values[0] - 8005);
            deviationd /= 10.00;
            string deviationds = string.Format("{0:F3}", deviationd);
            if ((deviations < 20) && (MODBUS.readerror == false))
            {
                Writelog("Test AI1 (800 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|OK|");
                Writeprotocol("CAL", "Test AI1(800 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
                goto EndCalibration;
            }
            else
            {
                Writelog("Test AI1 (800 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
                if (i < pocetpokusu)
                {
                    i++;
                    MODBUS.WriteFunction(3, 24, 10, TbLog);
                    setcalibtime = setcalibtime + 1000;
                    calibtime = calibtime + 1000;
                    goto CalibrationResult;
                }
                else
                {
                    Writeprotocol("CAL", "Test AI1(800 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "BAD");
                    node.BackColor = Color.Red;
                    ShowError("Test AI1 (800 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
                }
            }
            #endregion
        EndCalibration:
            node.Checked = false;
            MODBUS.WriteFunction(3, 24, 10, TbLog);
            #endregion
        }
        #endregion
        #region Calibration AI1 (10 V)
        /// <summary>
        /// Voltage variant: the offset is taken on 0 Ohm, the span on 10 V from supply channel 2
        /// through fixture bit 32, and the result is checked at 5 V. Channel 2 is switched off at
        /// the end.
        /// </summary>
        void Calibration10VAI(TreeNode node)
        {
            #region Calibration AI1
            int pocetpokusu = 3;
            int i = 0;
            calibtime = 2000;
            setcalibtime = 3000;
        CalibrationResult:
            MODBUS.ReadFunction(1, 3, TbLog, ref values);
            if ((values[0] & 256) > 0) { Writelog("INIT mode"); }
            else
            {
                Writelog("NO INIT mode!");
                ShowError("NO INIT mode!");
            }
            MODBUS.WriteFunction(1, 5, 8738, TbLog);
            MODBUS.WriteFunction(1, 6, 8738, TbLog);
            Writelog("AI1-AI8 range 0-10 V");
            MODBUS.MaskWriteFunction(3, 24, 1024, 1024, TbLog); //Vybrani pripojeni na vstup AI1
            Writelog("Set calibrator to AI1.");
            MODBUS.MaskWriteFunction(3, 24, 64, 64, TbLog); //Pripojeni 0R
            Writelog("Set 0 Ohm  ");
            System.Threading.Thread.Sleep(setcalibtime);
            MODBUS.MaskWriteFunction(1, 3, 128, 128, TbLog);   //Nastaveni hodnoty 0
            System.Threading.Thread.Sleep(calibtime);
            MODBUS.MaskWriteFunction(1, 3, 240, 32, TbLog);  //Vynulovani offsetu
            Writelog("Calibrating offset ");
            System.Threading.Thread.Sleep(calibtime);

            // Channel 2 was left off at 24 V by StartTestRigol; it is set to 10 V before being
            // switched on.
            RIGOL_DP832A.CH2_SetVoltage(10);   //Nastaveni napětí
            RIGOL_DP832A.CH2_Set_ON();          //Zapnutí kanálu 2
            MODBUS.MaskWriteFunction(3, 24, 64, 0, TbLog); //odpojeni
            MODBUS.MaskWriteFunction(3, 24, 32, 32, TbLog);  //Pripojeni 10V
            Writelog("Set 10V");
            System.Threading.Thread.Sleep(setcalibtime);
            MODBUS.MaskWriteFunction(1, 3, 128, 128, TbLog);   //Nastaveni hodnoty 1032767
            System.Threading.Thread.Sleep(calibtime);
            MODBUS.MaskWriteFunction(1, 3, 240, 64, TbLog);      //Kalibrace rozsahu
            Writelog("Calibrating span ");
            System.Threading.Thread.Sleep(calibtime);


            // Only the supply voltage changes for the check. Bit 32 is already set, so the mask
            // write leaves the fixture unchanged.
            RIGOL_DP832A.CH2_SetVoltage(5);   //Nastaveni napětí
            RIGOL_DP832A.CH2_Set_ON();          //Zapnutí kanálu 2
            MODBUS.MaskWriteFunction(3, 24, 32, 32, TbLog);    //Pripojeni 5V
            System.Threading.Thread.Sleep(setcalibtime);
            #region Testing values
            // Target is 5000 counts at 100 counts per volt, again passing below 20 counts. For
            // example, 5012 gives 12 counts, shown as 0.120 V, and passes.
            MODBUS.ReadFunction(1, 18, TbLog, ref values);
            double deviations = Math.Abs(values[0] - 5000);
            double deviationd = (double)(values[0] - 5000);
            deviationd /= 100.00;
            string deviationds = string.Format("{0:F3}", deviationd);
            if ((deviations < 20) && (MODBUS.readerror == false))
            {
                Writelog("Test AI1 (5V)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " V" + "\t|OK|");
                Writeprotocol("CAL", "Test AI1(5V)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " V", "OK");
                node.BackColor = Color.LightGreen;
                goto EndCalibration;
            }
            else
            {
                Writelog("Test AI1 (5V)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " V" + "\t|BAD|");
                if (i < pocetpokusu)
                {
                    i++;
                    // On a retry the base value 10 disconnects the reference path, but channel 2
                    // stays on until the next attempt sets it to 10 V again.
                    MODBUS.WriteFunction(3, 24, 10, TbLog);
                    setcalibtime = setcalibtime + 1000;
                    calibtime = calibtime + 1000;
                    goto CalibrationResult;
                }
                else
                {
                    Writeprotocol("CAL", "Test AI1(5V)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " V", "BAD");
                    node.BackColor = Color.Red;
                    ShowError("Test AI1 (5V)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " V" + "\t|BAD|");
                }
            }
            #endregion
        EndCalibration:
            node.Checked = false;
            // Channel 2 is switched off on both outcomes before the fixture returns to its base
            // value.
            RIGOL_DP832A.CH2_Set_OFF();   //Vypnutí kanálu 2
            MODBUS.WriteFunction(3, 24, 10, TbLog);
            #endregion
        }
        #endregion
        #region Calibration AI1 (20 mA)
        /// <summary>
        /// Current variant driven from supply channel 2: offset on 0 Ohm, span with 2.5 V applied,
        /// and the check with 1.25 V, which the log reports as 10 mA.
        /// </summary>
        void Calibration20mAAI(TreeNode node)
        {
            int pocetpokusu = 3;
            int i = 0;
            calibtime = 2000;
            setcalibtime = 3000;
        CalibrationResult:
            MODBUS.ReadFunction(1, 3, TbLog, ref values);
            if ((values[0] & 256) > 0) { Writelog("INIT mode"); }
            else
            {
                Writelog("NO INIT mode!");
                ShowError("NO INIT mode!");
            }
            //Calibration be 020mA
            MODBUS.WriteFunction(1, 5, 17476, TbLog);
            MODBUS.WriteFunction(1, 6, 17476, TbLog);
            Writelog("AI1-AI8 range 0-20mA");
            MODBUS.MaskWriteFunction(3, 24, 1024, 1024, TbLog); //Vybrani pripojeni na vstup AI1
            Writelog("Set calibrator to AI1.");
            MODBUS.MaskWriteFunction(3, 24, 64, 64, TbLog); //Pripojeni 0R
            Writelog("Set 0 Ohm  ");
            System.Threading.Thread.Sleep(setcalibtime);
            MODBUS.MaskWriteFunction(1, 3, 128, 128, TbLog);   //Nastaveni hodnoty 0
            System.Threading.Thread.Sleep(calibtime);
            MODBUS.MaskWriteFunction(1, 3, 240, 32, TbLog);   //Vynulovani offsetu
            Writelog("Calibrating offset ");
            System.Threading.Thread.Sleep(calibtime);

            RIGOL_DP832A.CH2_SetVoltage(2.5);   //Nastaveni napětí
            RIGOL_DP832A.CH2_Set_ON();          //Zapnutí kanálu 2
            MODBUS.MaskWriteFunction(3, 24, 64, 0, TbLog); //odpojeni
            // Mask 1056 is 1024 plus 32: it keeps the AI1 select and connects the channel 2 path.
            MODBUS.MaskWriteFunction(3, 24, 1056, 1056, TbLog);    //Pripojeni 2.5V
            Writelog("Set 2.5V");
            System.Threading.Thread.Sleep(setcalibtime);
            MODBUS.MaskWriteFunction(1, 3, 128, 128, TbLog);   //Nastaveni hodnoty 1032767
            System.Threading.Thread.Sleep(calibtime);
            MODBUS.MaskWriteFunction(1, 3, 240, 64, TbLog);    //Kalibrace rozsahu
            Writelog("Calibrating span ");
            System.Threading.Thread.Sleep(calibtime);

            RIGOL_DP832A.CH2_SetVoltage(1.25);  //Nastaveni napětí
            RIGOL_DP832A.CH2_Set_ON();       //Zapnutí kanálu 2
            MODBUS.MaskWriteFunction(3, 24, 32, 32, TbLog); //Pripojeni 1.25V
            System.Threading.Thread.Sleep(setcalibtime);
            #region Testing values
            // Target is 10000 counts at 100 counts per mA, with a tolerance under 20 counts. For
            // example, 9985 gives 15 counts, shown as "-0.150" mA, and passes.
            MODBUS.ReadFunction(1, 18, TbLog, ref values);
            double deviations = Math.Abs(values[0] - 10000);
            double deviationd = (double)(values[0] - 10000);
            deviationd /= 100.00;
            string deviationds = string.Format("{0:F3}", deviationd);
            if ((deviations < 20) && (MODBUS.readerror == false))
            {
                Writelog("Test AI1 (10mA)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " mA" + "\t|OK|");
                Writeprotocol("CAL", "Test AI1(10mA)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " mA", "OK");
                node.BackColor = Color.LightGreen;
                goto EndCalibration;
            }
            else
            {
                Writelog("Test AI1 (10mA)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " mA" + "\t|BAD|");
                if (i < pocetpokusu)
                {
                    i++;
                    MODBUS.WriteFunction(3, 24, 10, TbLog);
                    setcalibtime = setcalibtime + 1000;
                    calibtime = calibtime + 1000;
                    goto CalibrationResult;
                }
                else
                {
                    Writeprotocol("CAL", "Test AI1(10mA)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " mA", "BAD");
                    node.BackColor = Color.Red;
                    ShowError("Test AI1 (10mA)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " mA" + "\t|BAD|");
                }
            }
           
            #endregion
        EndCalibration:
            node.Checked = false;
            // Channel 2 is switched off on every outcome.
            RIGOL_DP832A.CH2_Set_OFF();   //Vypnutí kanálu 2
            MODBUS.WriteFunction(3, 24, 10, TbLog);
        }
        #endregion
        #region Calibration AI2-AI8
        /// <summary>
        /// Checks the other seven inputs once, with no calibration and no retries, on the range
        /// used by the 1600 Ohm calibration. AI2 to AI4 are switched one at a time onto the 800 Ohm
        /// reference, given 4 s each, and compared with 8005 counts. AI5 to AI8 are read without
        /// switching and compared with 5100 counts, the 510 Ohm the log names. Every check passes
        /// below 20 counts with no read error.
        /// </summary>
        void TESTAI2AI8(TreeNode node)
        {
            MODBUS.WriteFunction(1, 5, 13107, TbLog);
            MODBUS.WriteFunction(1, 6, 13107, TbLog);

            // The 800 Ohm reference stays connected while the select bit moves from AI2 to AI3 to
            // AI4. Each select is cleared before the next is set, so only one input is on it.
            MODBUS.MaskWriteFunction(3, 24, 128, 128, TbLog);  //Pripojeni 0.8kR
            Writelog("Set 800 Ohm  ");
            MODBUS.MaskWriteFunction(3, 24, 2048, 2048, TbLog);       //Vybrani pripojeni na vstup AI2
            Writelog("Set calibrator to AI2.");
            System.Threading.Thread.Sleep(4000);
            //Testing AI2
            MODBUS.ReadFunction(1, 19, TbLog, ref values);
            double deviations = Math.Abs(values[0] - 8005);
            double deviationd = (double)(values[0] - 8005);
            deviationd /= 10.00;
            string deviationds = string.Format("{0:F3}", deviationd);
            if ((deviations < 20) && (MODBUS.readerror == false))
            {
                Writelog("Test AI2 (800 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|OK|");
                Writeprotocol("CAL", "Test AI2(800 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI2 (800 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
                Writeprotocol("CAL", "Test AI2(800 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI2 (800 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
            }
            MODBUS.MaskWriteFunction(3, 24, 2048, 0, TbLog);    //Vybrani pripojeni na vstup AI2
            MODBUS.MaskWriteFunction(3, 24, 4096, 4096, TbLog);       //Vybrani pripojeni na vstup AI3
            Writelog("Set calibrator to AI3.");
            System.Threading.Thread.Sleep(4000);
            //Testing AI3
            MODBUS.ReadFunction(1, 20, TbLog, ref values);
            deviations = Math.Abs(values[0] - 8005);
            deviationd = (double)(values[0] - 8005);
            deviationd /= 10.00;
            deviationds = string.Format("{0:F3}", deviationd);
            if ((deviations < 20) && (MODBUS.readerror == false))
            {
                Writelog("Test AI3 (800 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|OK|");
                Writeprotocol("CAL", "Test AI3(800 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI3 (800 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
                Writeprotocol("CAL", "Test AI3(800 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI3 (800 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
            }
            MODBUS.MaskWriteFunction(3, 24, 4096, 0, TbLog);    //Vybrani pripojeni na vstup AI3
            MODBUS.MaskWriteFunction(3, 24, 8192, 8192, TbLog);       //Vybrani pripojeni na vstup AI4
            Writelog("Set calibrator to AI4.");
            System.Threading.Thread.Sleep(4000);
            //Testing AI4
            MODBUS.ReadFunction(1, 21, TbLog, ref values);
            deviations = Math.Abs(values[0] - 8005);
            deviationd = (double)(values[0] - 8005);
            deviationd /= 10.00;
            deviationds = string.Format("{0:F3}", deviationd);
            if ((deviations < 20) && (MODBUS.readerror == false))
            {
                Writelog("Test AI4 (800 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|OK|");
                Writeprotocol("CAL", "Test AI4(800 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI4 (800 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
                Writeprotocol("CAL", "Test AI4(800 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI4 (800 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
            }
            // After AI4 is released, registers 22 to 25 are read at once, with no wait and no
            // fixture change.
            MODBUS.MaskWriteFunction(3, 24, 8192, 0, TbLog);    //Vybrani pripojeni na vstup AI4
            //Testing AI5
            MODBUS.ReadFunction(1, 22, TbLog, ref values);
            deviations = Math.Abs(values[0] - 5100);
            deviationd = (double)(values[0] - 5100);
            deviationd /= 10.00;
            deviationds = string.Format("{0:F3}", deviationd);
            if ((deviations < 20) && (MODBUS.readerror == false))
            {
                Writelog("Test AI5 (510 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|OK|");
                Writeprotocol("CAL", "Test AI5(510 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI5 (510 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
                Writeprotocol("CAL", "Test AI5(510 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI5 (510 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
            }
            //Testing AI6
            MODBUS.ReadFunction(1, 23, TbLog, ref values);
            deviations = Math.Abs(values[0] - 5100);
            deviationd = (double)(values[0] - 5100);
            deviationd /= 10.00;
            deviationds = string.Format("{0:F3}", deviationd);
            if ((deviations < 20) && (MODBUS.readerror == false))
            {
                Writelog("Test AI6 (510 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|OK|");
                Writeprotocol("CAL", "Test AI6(510 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI6 (510 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
                Writeprotocol("CAL", "Test AI6(510 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI6 (510 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
            }
            //Testing AI7
            MODBUS.ReadFunction(1, 24, TbLog, ref values);
            deviations = Math.Abs(values[0] - 5100);
            deviationd = (double)(values[0] - 5100);
            deviationd /= 10.00;
            deviationds = string.Format("{0:F3}", deviationd);
            if ((deviations < 20) && (MODBUS.readerror == false))
            {
                Writelog("Test AI7 (510 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|OK|");
                Writeprotocol("CAL", "Test AI7(510 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI7 (510 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
                Writeprotocol("CAL", "Test AI7(510 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI7 (510 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
            }
            //Testing AI8
            MODBUS.ReadFunction(1, 25, TbLog, ref values);
            deviations = Math.Abs(values[0] - 5100);
            deviationd = (double)(values[0] - 5100);
            deviationd /= 10.00;
            deviationds = string.Format("{0:F3}", deviationd);
            if ((deviations < 20) && (MODBUS.readerror == false))
            {
                Writelog("Test AI8 (510 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|OK|");
                Writeprotocol("CAL", "Test AI8(510 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI8 (510 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
                Writeprotocol("CAL", "Test AI8(510 Ohm)\tDev.pieces: " + deviations.ToString() + "\tDevi.range: " + deviationds + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI8 (510 Ohm)\tDev. pieces: " + deviations.ToString() + "\tDevi. range: " + deviationds + " Ohm" + "\t|BAD|");
            }
        }
        #endregion
        #region Test DO
        /// <summary>
        /// Drives the board's eight outputs through register 10 of device 1 and reads them back
        /// from register 36 of device 3, where bit n-1 follows output n. The node starts green and
        /// any wrong bit turns it red. The method always returns true, and Test ignores the result.
        /// </summary>
        bool TestDO(TreeNode node)
        {
            node.BackColor = Color.LightGreen;
            // Mask 255 with value 85 sets bits 1, 4, 16 and 64. So after the 3 s wait, odd outputs
            // must read back set and even ones clear.
            MODBUS.MaskWriteFunction(1, 10, 255, 85, TbLog);
            Writelog("DO 1,3,5,7 ON DO2,4,6,8 OFF");
            System.Threading.Thread.Sleep(3000);
            MODBUS.ReadFunction(3, 36, TbLog, ref values);
            if ((values[0] & 1) > 0)
            {
                Writelog("DO1 ON - Test OK");
                Writeprotocol("DO1 ON", "Test", "OK");
            }
            else
            {
                Writelog("DO1 ON - Test ERROR");
                Writeprotocol("DO1 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO1 ON ERROR");
            }
            if ((values[0] & 2) == 0)
            {
                Writelog("DO2 OFF - Test OK");
                Writeprotocol("DO2 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DO2 OFF - Test ERROR");
                Writeprotocol("DO2 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO2 OFF ERROR");
            }
            if ((values[0] & 4) > 0)
            {
                Writelog("DO3 ON - Test OK");
                Writeprotocol("DO3 ON", "Test", "OK");
            }
            else
            {
                Writelog("DO3 ON - Test ERROR");
                Writeprotocol("DO3 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO3 ON ERROR");
            }
            if ((values[0] & 8) == 0)
            {
                Writelog("DO4 OFF - Test OK");
                Writeprotocol("DO4 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DO4 OFF - Test ERROR");
                Writeprotocol("DO4 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO4 OFF ERROR");
            }
            if ((values[0] & 16) > 0)
            {
                Writelog("DO5 ON - Test OK");
                Writeprotocol("DO5 ON", "Test", "OK");
            }
            else
            {
                Writelog("DO5 ON - Test ERROR");
                Writeprotocol("DO5 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO5 ON ERROR");
            }
            if ((values[0] & 32) == 0)
            {
                Writelog("DO6 OFF - Test OK");
                Writeprotocol("DO6 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DO6 OFF - Test ERROR");
                Writeprotocol("DO6 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO6 OFF ERROR");
            }
            if ((values[0] & 64) > 0)
            {
                Writelog("DO7 ON - Test OK");
                Writeprotocol("DO7 ON", "Test", "OK");
            }
            else
            {
                Writelog("DO7 ON - Test ERROR");
                Writeprotocol("DO7 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO7 ON ERROR");
            }
            if ((values[0] & 128) == 0)
            {
                Writelog("DO8 OFF - Test OK");
                Writeprotocol("DO8 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DO8 OFF - Test ERROR");
                Writeprotocol("DO8 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO8 OFF ERROR");
            }

            // 170 is 2+8+32+128, the reverse pattern, so every output is seen in both states.
            MODBUS.MaskWriteFunction(1, 10, 255, 170, TbLog);    //Nastaveni hodnot na DO 1,3,5,7 OFF, DO2,4,6,8 ON
            Writelog("DO 1,3,5,7 OFF DO2,4,6,8 ON");
            System.Threading.Thread.Sleep(3000);
            MODBUS.ReadFunction(3, 36, TbLog, ref values);
            if ((values[0] & 1) == 0)
            {
                Writelog("DO1 OFF - Test OK");
                Writeprotocol("DO1 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DO1 OFF - Test ERROR");
                Writeprotocol("DO1 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO1 OFF ERROR");
            }
            if ((values[0] & 2) > 0)
            {
                Writelog("DO2 ON - Test OK");
                Writeprotocol("DO2 ON", "Test", "OK");
            }
            else
            {
                Writelog("DO2 ON - Test ERROR");
                Writeprotocol("DO2 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO2 ON ERROR");
            }
            if ((values[0] & 4) == 0)
            {
                Writelog("DO3 OFF - Test OK");
                Writeprotocol("DO3 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DO3 OFF - Test ERROR");
                Writeprotocol("DO3 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO3 OFF ERROR");
            }
            if ((values[0] & 8) > 0)
            {
                Writelog("DO4 ON - Test OK");
                Writeprotocol("DO4 ON", "Test", "OK");
            }
            else
            {
                Writelog("DO4 ON - Test ERROR");
                Writeprotocol("DO4 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO4 ON ERROR");
            }
            if ((values[0] & 16) == 0)
            {
                Writelog("DO5 OFF - Test OK");
                Writeprotocol("DO5 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DO5 OFF - Test ERROR");
                Writeprotocol("DO5 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO5 OFF ERROR");
            }
            if ((values[0] & 32) > 0)
            {
                Writelog("DO6 ON - Test OK");
                Writeprotocol("DO6 ON", "Test", "OK");
            }
            else
            {
                Writelog("DO6 ON - Test ERROR");
                Writeprotocol("DO6 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO6 ON ERROR");
            }
            if ((values[0] & 64) == 0)
            {
                Writelog("DO7 OFF - Test OK");
                Writeprotocol("DO7 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DO7 OFF - Test ERROR");
                Writeprotocol("DO7 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO7 OFF ERROR");
            }
            if ((values[0] & 128) > 0)
            {
                Writelog("DO8 ON - Test OK");
                Writeprotocol("DO8 ON", "Test", "OK");
            }
            else
            {
                Writelog("DO8 ON - Test ERROR");
                Writeprotocol("DO8 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO8 ON ERROR");
            }

            // All eight outputs are switched off before leaving.
            MODBUS.MaskWriteFunction(1, 10, 255, 0, TbLog);    //Nastavení hodnot na DO 1,3,5,7 OFF, DO2,4,6,8 OFF
            node.Checked = false;
            return true;
        }
        #endregion 
        #region TestDO 12/24V
        /// <summary>
        /// Single-output check on device 2. Register 9 gets 76 in its low byte, register 5 of
        /// device 1 is zeroed, then only output 2 is set. Register 12 of device 2 must then read
        /// exactly 2, so any other set bit fails as well. The method finishes by clearing both
        /// outputs.
        /// </summary>
        bool TestDO2(TreeNode node)
        {
            node.BackColor = Color.LightGreen;
            Writelog("Switch power supply to 24VAC on outputs");
            MODBUS.MaskWriteFunction(2, 9, 255, 76, TbLog); //Přepnutí napájecího zdroje na 24V na výstupech a vypnuti pul
            MODBUS.WriteFunction(1, 5, 0, TbLog);   //pul off
            System.Threading.Thread.Sleep(1000);
            MODBUS.MaskWriteFunction(1, 10, 3, 2, TbLog);    //Nastavení hodnot na DO 1OFF, DO2ON
            System.Threading.Thread.Sleep(3000);
            MODBUS.ReadFunction(2, 12, TbLog, ref values); //DO test
            if (values[0] == 2)
            {
                Writelog("DO2 - Test OK");
                Writeprotocol("DO2", "Test", "OK");
            }
            else
            {
                Writelog("DO2 - Test ERROR");
                Writeprotocol("DO2", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO2 ERROR");
            }
            MODBUS.MaskWriteFunction(1, 10, 3, 0, TbLog);    //Nastavení DO na OFF
            node.Checked = false;
            return true;
        } 
        #endregion
        #region Test DI
        /// <summary>
        /// Checks the eight digital inputs in two complementary patterns. Per the log texts,
        /// fixture bit 16384 of register 25 on device 3 feeds DI1, 3, 5 and 7, and bit 32768 feeds
        /// DI2, 4, 6 and 8. After 3 s each pattern is read from register 17 of device 1, where bit
        /// n-1 is input n, and every input must be set or clear to match.
        /// </summary>
        bool TestDI(TreeNode node)
        {
            node.BackColor = Color.LightGreen;
            MODBUS.MaskWriteFunction(3, 25, 16384, 16384, TbLog);
            Writelog("Pripojení DI 1,3,5,7 ON    DI 2,4,6,8 OFF ");
            System.Threading.Thread.Sleep(3000);
            MODBUS.ReadFunction(1, 17, TbLog, ref values);    //DI test
            if ((values[0] & 1) > 0)
            {
                Writelog("DI1 ON - Test OK");
                Writeprotocol("DI1 ON", "Test", "OK");
            }
            else
            {
                Writelog("DI1 ON - Test ERROR");
                Writeprotocol("DI1 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI1 ON ERROR");
            }
            if ((values[0] & 2) == 0)
            {
                Writelog("DI2 OFF - Test OK");
                Writeprotocol("DI2 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DI2 OFF - Test ERROR");
                Writeprotocol("DI2 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI2 OFF ERROR");
            }
            if ((values[0] & 4) > 0)
            {
                Writelog("DI3 ON - Test OK");
                Writeprotocol("DI3 ON", "Test", "OK");
            }
            else
            {
                Writelog("DI3 ON - Test ERROR");
                Writeprotocol("DI3 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI3 ON ERROR");
            }
            if ((values[0] & 8) == 0)
            {
                Writelog("DI4 OFF - Test OK");
                Writeprotocol("DI4 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DI4 OFF - Test ERROR");
                Writeprotocol("DI4 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI4 OFF ERROR");
            }
            if ((values[0] & 16) > 0)
            {
                Writelog("DI5 ON - Test OK");
                Writeprotocol("DI5 ON", "Test", "OK");
            }
            else
            {
                Writelog("DI5 ON - Test ERROR");
                Writeprotocol("DI5 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI5 ON ERROR");
            }
            if ((values[0] & 32) == 0)
            {
                Writelog("DI6 OFF - Test OK");
                Writeprotocol("DI6 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DI6 OFF - Test ERROR");
                Writeprotocol("DI6 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI6 OFF ERROR");
            }
            if ((values[0] & 64) > 0)
            {
                Writelog("DI7 ON - Test OK");
                Writeprotocol("DI7 ON", "Test", "OK");
            }
            else
            {
                Writeprotocol("DI7 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI7 ON ERROR");
            }
            if ((values[0] & 128) == 0)
            {
                Writelog("DI8 OFF - Test OK");
                Writeprotocol("DI8 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DI8 OFF - Test ERROR");
                Writeprotocol("DI8 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI8 OFF ERROR");
            }
            // The first pattern's bit is cleared before the second is set, so the two feeds are
            // never on together.
            MODBUS.MaskWriteFunction(3, 25, 16384, 0, TbLog);
            MODBUS.MaskWriteFunction(3, 25, 32768, 32768, TbLog);
            Writelog("Pripojení DI 1,3,5,7 OFF    DI 2,4,6,8 ON ");
            System.Threading.Thread.Sleep(3000);
            MODBUS.ReadFunction(1, 17, TbLog, ref values);    //DI test
            if ((values[0] & 1) == 0)
            {
                Writelog("DI1 OFF - Test OK");
                Writeprotocol("DI1 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DI1 OFF - Test ERROR");
                Writeprotocol("DI1 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI1 OFF ERROR");
            }
            if ((values[0] & 2) > 0)
            {
                Writelog("DI2 ON - Test OK");
                Writeprotocol("DI2 ON", "Test", "OK");
            }
            else
            {
                Writelog("DI2 ON - Test ERROR");
                Writeprotocol("DI2 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI2 ON ERROR");
            }
            if ((values[0] & 4) == 0)
            {
                Writelog("DI3 OFF - Test OK");
                Writeprotocol("DI3 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DI3 OFF - Test ERROR");
                Writeprotocol("DI3 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI3 OFF ERROR");
            }
            if ((values[0] & 8) > 0)
            {
                Writelog("DI4 ON - Test OK");
                Writeprotocol("DI4 ON", "Test", "OK");
            }
            else
            {
                Writelog("DI4 ON - Test ERROR");
                Writeprotocol("DI4 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI4 ON ERROR");
            }
            if ((values[0] & 16) == 0)
            {
                Writelog("DI5 OFF - Test OK");
                Writeprotocol("DI5 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DI5 OFF - Test ERROR");
                Writeprotocol("DI5 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI5 OFF ERROR");
            }
            if ((values[0] & 32) > 0)
            {
                Writelog("DI6 ON - Test OK");
                Writeprotocol("DI6 ON", "Test", "OK");
            }
            else
            {
                Writelog("DI6 ON - Test ERROR");
                Writeprotocol("DI6 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI6 ON ERROR");
            }
            if ((values[0] & 64) == 0)
            {
                Writelog("DI7 OFF - Test OK");
                Writeprotocol("DI7 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DI7 OFF - Test ERROR");
                Writeprotocol("DI7 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI7 OFF ERROR");
            }
            if ((values[0] & 128) > 0)
            {
                Writelog("DI8 ON - Test OK");
                Writeprotocol("DI8 ON", "Test", "OK");
            }
            else
            {
                Writelog("DI8 ON - Test ERROR");
                Writeprotocol("DI8 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI8 ON ERROR");
            }
            // Both feed bits are cleared at the end.
            MODBUS.MaskWriteFunction(3, 25, 16384, 0, TbLog);
            MODBUS.MaskWriteFunction(3, 25, 32768, 0, TbLog);
            Writelog("Odpojení DI.");
            node.Checked = false;
            return true;
        } 
        #endregion
        #endregion
        //*************************************
        #region Evidence
        void Evidence(string idvyrobku)
        {
            // Registers the board on the server only when no step failed. It sends the serial, the
            // order item, the address id from SetAddress or "0", the fixture from the Kazeta
            // setting, the user and the FWID list.
            if (error == false)
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + ADDRESSID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + ADDRESSID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWID);
                Writelog(datafromserver[0]);
                // The reply must equal "OK;" followed by the serial exactly: for serial 4521 only
                // "OK;4521" counts. Extra text or spaces take the message-box branch.
                if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                {
                    // Two short pulses of register 29 on device 3, 100 ms apart, unlike
                    // ShowError's slower triple blink.
                    MODBUS.WriteFunction(3, 29, 3840, TbLog);
                    System.Threading.Thread.Sleep(100);
                    MODBUS.WriteFunction(3, 29, 0 * 256, TbLog);
                    System.Threading.Thread.Sleep(100);
                    MODBUS.WriteFunction(3, 29, 3840, TbLog);
                    System.Threading.Thread.Sleep(100);
                    MODBUS.WriteFunction(3, 29, 0 * 256, TbLog);
                    TbProtokol.AppendText(System.DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n");
                    if (printlabel == true)
                    {
                        // Here caption 1 is the no-print choice and caption 3 prints, the reverse
                        // of the ShowError dialog. Any other answer also turns printing off for
                        // later boards.
                        FormWhatDoNext frmWhatDoNext = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "",
                        Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        frmWhatDoNext.ShowDialog();
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                printlabel = false;
                                break;
                            case 3:
                                string label1 = "Otestovano na: " + FormStart.kazetaNAME;
                                string label2 = "PN: " + FormStart.moduleID + " ADR: " + DPSADDRESS;
                                // Two fixed folder prefixes are stripped from the firmware paths
                                // so the label shows shorter names. DPSADDRESS holds the address,
                                // or "default" when SetAddress found none.
                                string label3 = DPSname + " " + FWNAME.Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
                                string label4 = FormStart.uzivatelJmeno;
                                string label5 = DateTime.Now.ToString();
                                string label6 = DPSmainserialnumber;
                                string label7 = "DPSSN: " + DPSmainserialnumber;
                                string label8 = "TESTED";
                                string label9 = "1";
                                string printer = FormStart.printerNAME;
                                PrintLabelviamng print = new PrintLabelviamng();
                                print.Print(label1, label2, label3, label4, label5, label6, label7, label8, label9, printer); //vytisknout štítek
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
                    System.Windows.Forms.MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    TbProtokol.AppendText(System.DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0] + "\r\n");
                }
            }
        }
        #endregion
        //*************************************

        //*************************************
        #region SetAddress
        private void SetAddress(TreeNode node)
        {
            try
            {
                // First checks whether the server already has an address on this board. Field 4 of
                // the second info line other than "0" means yes, and field 5 holds that address.
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                rozdelenaradka = datafromserver[1].Split(';');
                if (rozdelenaradka[4] != "0")
                {
                    Writelog("již adresa");
                    System.Windows.Forms.DialogResult result2 = System.Windows.Forms.MessageBox.Show("DPS již obsahuje přiřazenou adresu: " + rozdelenaradka[5] + "\r\n Uvolnit adresu z DPS?", "Uvolnit adresu z DPS?", System.Windows.Forms.MessageBoxButtons.YesNo);
                    // If the operator agrees, the old address is released. The reply's first field
                    // must contain ok, and the whole first line must not contain error, both
                    // case-insensitive. Declining fails the board and skips straight to the end
                    // label.
                    if (result2 == System.Windows.Forms.DialogResult.Yes)
                    {
                        datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                        rozdelenaradka = datafromserver[0].Split(';');
                        Writelog("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "");
                        Writelog(datafromserver[0]);
                        if ((rozdelenaradka[0].ToLower().Contains("ok")) && (!datafromserver[0].ToLower().Contains("error")))
                        {

                            Writelog("Smazání přiřazené adresy: " + rozdelenaradka[0] + "");
                            node.BackColor = Color.LightGray;
                        }
                        else
                        {
                            Writelog("Smazání přiřazené adresy neproběhlo. " + rozdelenaradka[0] + "");
                            ShowError("" + "Smazání přiřazené adresy neproběhlo.\r\n" + rozdelenaradka[0]);
                        }
                    }
                    else
                    {
                        ShowError("" + "DPS již obsahuje přiřazenou adresu!" + rozdelenaradka[5]);
                        goto EndSetAddress;
                    }
                }

                // Then asks for the address planned for this board's order item. A first field of
                // "false" means none: ADDRESSID becomes "0", the label shows default and nothing
                // is written to the board.
                datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=adresa&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                rozdelenaradka = datafromserver[0].Split(';');
                if (rozdelenaradka[0] == "false")
                {
                    ADDRESSID = "0";
                    DPSADDRESS = "default";
                    Writelog("Set address: default");
                    node.BackColor = Color.LightGray;
                }
                else
                {
                    // Otherwise the second reply line holds id;address;text; for example, "17;5;x"
                    // stores id 17 and writes 5. Bit 1 of register 3 on device 1 is set and given
                    // a second before the address goes into the low byte of register 4. A
                    // non-numeric address throws into the catch below.
                    rozdelenaradka = datafromserver[1].Split(';');
                    ADDRESSID = rozdelenaradka[0];
                    DPSADDRESS = rozdelenaradka[1];
                    MODBUS.MaskWriteFunction(1, 3, 1, 1, TbLog);
                    System.Threading.Thread.Sleep(1000);
                    ushort x = Convert.ToUInt16(DPSADDRESS);
                    MODBUS.MaskWriteFunction(1, 4, 255, x, TbLog);
                    System.Threading.Thread.Sleep(1000);
                    Writelog("Set address: " + DPSADDRESS + " " + rozdelenaradka[2]);
                    Writeprotocol("ADDRESS", "Set address: " + DPSADDRESS + " " + rozdelenaradka[2], "OK");
                    node.BackColor = Color.LightGreen;
                }
                EndSetAddress:
                node.Checked = false;
            }
            catch
            {
                // Every exception, a short reply included, is reported with the message about
                // releasing the old address, followed by the first reply line.
                Writelog("Smazání přiřazené adresy neproběhlo. " + datafromserver[0] + "");
                ShowError("" + "Smazání přiřazené adresy neproběhlo.\r\n" + datafromserver[0]);
            }
        }
        #endregion
        //*************************************
        #region SetRegisterList
        private void UploadParametrizace(TreeNode node)
        {
            // Loads the order item's register list, one register;value per line. Tabs are removed
            // from the value, and "0x" marks hex, so "0x1F" and "31" both write 31. The register
            // written is one higher than listed, so "0;..." goes to register 1.
            datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=parametrizacni_soubor&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            ushort covertedregnumber = 0, covertedvalue = 0;
            string[] rozdelenaradka;
            // j counts failed writes and is declared once for the whole list, so failures add up
            // across registers and the fourth failure throws. k does the same for the closing
            // step.
            int j = 0, k = 0;
            try
            {
                // A first line of "false" means the order item has no register list; the node goes
                // grey and nothing is written.
                if (datafromserver[0] != "false")
                {
                    Writelog("Počet parametrů: " + datafromserver.Length.ToString() + "");
                    for (ushort i = 0; i < (datafromserver.Length); i++)
                    {
                        // Every line, the last included, must split into at least two fields that
                        // parse as 16-bit numbers. Otherwise the exception lands in the catch and
                        // the whole step fails.
                        rozdelenaradka = datafromserver[i].Split(';');
                        rozdelenaradka[1] = rozdelenaradka[1].Replace("\t", "");
                        covertedregnumber = Convert.ToUInt16(Convert.ToInt16(rozdelenaradka[0]) + 1);
                        if (rozdelenaradka[1].Contains("0x"))
                        {
                            covertedvalue = Convert.ToUInt16(rozdelenaradka[1].Replace("0x", ""), 16);
                        }
                        else
                        {
                            covertedvalue = Convert.ToUInt16(rozdelenaradka[1], 10);

                        }
                        do
                        {
                            MODBUS.WriteFunction(1, covertedregnumber, covertedvalue, TbLog);
                            if ((MODBUS.writeerror == false)) { break; }
                            Writelog("Parametrizace - REG: " + covertedregnumber + " VALUE: " + covertedvalue.ToString() + "(0x" + covertedvalue.ToString("X2") + ") - ERROR");
                            Writeprotocol("PARAM", covertedregnumber + " VALUE: " + covertedvalue.ToString() + "(0x" + covertedvalue.ToString("X2") + ")", "ERROR");
                            if (j >= 3)
                            {
                                throw new ArgumentException(MODBUS.modbusStatus, "Error");
                            }
                            j++;
                        } while (j <= 3);

                        Writelog("Parametrizace - REG: " + covertedregnumber + " VALUE: " + covertedvalue.ToString() + "(0x" + covertedvalue.ToString("X2") + ") - OK");
                        Writeprotocol("PARAM", covertedregnumber + " VALUE: " + covertedvalue.ToString() + "(0x" + covertedvalue.ToString("X2") + ")", "OK");
                    }

                    // After the list, bit 1 of register 3 on device 1 is set, and the last
                    // register and value of the list are written once more. Either write gets up
                    // to three retries before throwing. SetAddress sets the same bit before
                    // writing the address.
                    do
                    {
                        MODBUS.MaskWriteFunction(1, 3, 1, 1, TbLog);
                        if ((MODBUS.writeerror == true))
                        {
                            if (k < 3)
                            {
                                k++;
                                continue;
                            }
                            throw new ArgumentException(MODBUS.modbusStatus, "Error");
                        }
                        MODBUS.WriteFunction(1, covertedregnumber, covertedvalue, TbLog);
                        if ((MODBUS.writeerror == false)) { break; }
                        if (k < 3)
                        {
                            k++;
                        }
                        else
                        {
                            throw new ArgumentException(MODBUS.modbusStatus, "Error");
                        }
                    } while (k <= 3);

                    Writelog("Parametrizace: Nahrán parametrizační soubor.");
                    Writeprotocol("PARAM:", "Nahrán parametrizační soubor.", "OK");
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writelog("Parametrizace: Nebyl nalezen žádný parametrizační soubor.");
                    Writeprotocol("PARAM:", "Nebyl nalezen žádný parametrizační soubor", "X");
                    node.BackColor = Color.LightGray;
                }
            }
            catch (Exception msg)
            {
                // Any parse error or exhausted retry ends here, with the exception text in the
                // ShowError message. Registers already written keep their new values.
                Writeprotocol("PARAM:", "Chyba při nahrávání parametrizačního souboru!", "ERROR");
                ShowError("Chyba při nahrávání parametrizačního souboru!\r\n" + msg.ToString()); 
                node.BackColor = Color.Red;
            }
            // Unchecked on every path, the catch included.
            node.Checked = false;
        }
        #endregion
        //*************************************
        bool Vhodnadeska(string idvyrobku)
        {
            // Decides whether the scanned board fits the product from three server queries: the
            // product's component list, its firmware list, and the info for FormStart.qrcode,
            // which Start filled with the same number as DPSmainserialnumber. Each reply's first
            // line is blanked. The board fits when field 0 of any component line equals field 1 of
            // the info's second line; the method then only logs and returns true.
            try
            {
                string[] moduleID = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                moduleID[0] = "";
                string[] moduleIDERROR = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                moduleIDERROR[0] = "";
                string[] moduleIDERROR2 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps="+FormStart.qrcode,"").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                moduleIDERROR2[0] = "";
                foreach (string dataradka in moduleID)
                {
                    if (dataradka != "")
                    {
                        if (dataradka.Split(';')[0] == moduleIDERROR2[1].Split(';')[1])
                        {
                            Writelog("Načtena vhodná DPS: SN " + FormStart.qrcode);
                            return true;
                        }
                    }
                }
                // No match: each component line whose field 1 equals field 6 of the firmware
                // list's second line raises ShowError naming that required board. If neither test
                // matches, false is returned with no message.
                foreach (string dataradka in moduleID) if (dataradka != "")
                    {
                        if (dataradka.Split(';')[1] == moduleIDERROR[1].Split(';')[6])
                        {
                            ShowError("Načtena nevhodná deska\r\nMusí být použita deska: " + moduleIDERROR[1].Split(';')[6]);
                        }
                    }
                return false;
            }
            catch
            {
                // A short or failed reply throws, and the method returns false without any
                // message.
                return false;
            }
        }
        #region UploadRenesasE1
        /// <summary>
        /// Invoked by name from UploadChip with the processor designator, so it must keep this
        /// public signature. It copies the firmware and the first .rpj file from the same folder
        /// into the temp folder, points the copied project at the port from the settings, and
        /// flashes. It returns 1 on success and 0 otherwise, as UploadChip expects.
        /// </summary>
        public int UploadRenesasE1(string oznaceniprocesorunadps)
        {
            Writelog("Renesas uploading...");
            RenesasE1 renesasE1 = new RenesasE1();
            renesasE1.FoundFW(oznaceniprocesorunadps);
            String firmware = renesasE1.lastfirmware;
            string directoryPath = Path.GetDirectoryName(firmware);
            string filenameE1 = Path.GetFileName(firmware);
            string tempfileE1 = "C:\\Pracovni\\AT\\Tempfiles" + "\\" + filenameE1;
            // GetFiles(...)[0] takes the first .rpj file found in the firmware's folder. A folder
            // with none throws, and nothing in this method catches it.
            string rpjfirmware = System.IO.Directory.GetFiles(directoryPath, "*.rpj")[0];
            string filenamerpjE1 = Path.GetFileName(rpjfirmware);
            string temprpjfileE1 = "C:\\Pracovni\\AT\\Tempfiles" + "\\" + filenamerpjE1;

            File.Copy(firmware, tempfileE1,true);
            File.Copy(rpjfirmware, temprpjfileE1,true);
            string renesasport = findsetting.FindValueOf("Renesasport");
            string DATA = File.ReadAllText(temprpjfileE1);
            // The port name is taken as the first "COM" and the digits after it, for example COM3
            // or COM12. Every occurrence of that text in the copied project is replaced with the
            // configured port, and the original project file is left untouched.
            if (DATA.Contains("COM"))
            {
                int start = DATA.IndexOf("COM");
                int end = start + 3;
                while (end < DATA.Length && char.IsDigit(DATA[end])) end++;
                String portdata = DATA.Substring(start, end - start);

                DATA = DATA.Replace(portdata, renesasport);
                File.WriteAllText(temprpjfileE1, DATA);
            }
            // The upload log is written first, and the temp folder is deleted after both outcomes.
            if (renesasE1.UploadCMD(tempfileE1, temprpjfileE1, oznaceniprocesorunadps))
            {
                Writelog(renesasE1.GetLog());
                renesasE1.DeleteTempFolder();
                return 1;
            }
            else
            {
                Writelog(renesasE1.GetLog());
                renesasE1.DeleteTempFolder();
                return 0;
            }
        }
        #endregion
        //*************************************
        #region UploadSILAB
        public int UploadSILAB(string oznaceniprocesoru)
        {
            // Reflection target of UploadChip like UploadRenesasE1, returning 1 or 0. Two attempts
            // at most: i is incremented at the label, so the first failure (i = 1) retries after 3
            // s and the second gives up.
            int pocetpokusu = 2;
            int i = 0;
            SILAB silab;
        Nahravani:
            i++;
            // A fresh SILAB object for each attempt, so each attempt looks up the firmware again.
            silab = new SILAB();
            silab.FoundFW(oznaceniprocesoru);
            Writelog("lastFW " + silab.lastfirmware);

            // The firmware is copied into the temp folder, overwriting any earlier copy, and a
            // two-second pause follows. The upload then uses the copy, with the adapter named by
            // the SilabUSB setting.
            File.Copy(silab.lastfirmware,"C:\\Pracovni\\AT\\Tempfiles"+"\\"+Path.GetFileName(silab.lastfirmware),true);
            System.Threading.Thread.Sleep(2000);
            Writelog(" Copy - " + "C:\\Pracovni\\AT\\Tempfiles" + "\\" + Path.GetFileName(silab.lastfirmware));
            silab.UploadCMD(findsetting.FindValueOf("SilabUSB"), "C:\\Pracovni\\AT\\Tempfiles"+"\\"+Path.GetFileName(silab.lastfirmware));
            // Exit code 0 is success; the path of the firmware used is kept in uploadedFWfile.
            if (silab.exitcode == 0)
            {
                Writelog("Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + silab.exitcode.ToString() + " - OK");
                Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "OK");
                uploadedFWfile = silab.lastfirmware;
                return 1;
            }
            else
            {
                if (i < pocetpokusu)
                {
                    System.Threading.Thread.Sleep(3000);
                    goto Nahravani;
                }
                Writelog("Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + silab.exitcode.ToString() + " - ERROR!");
                Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "ERROR");
                // After the last attempt, the operator gets the exit code together with a table of
                // code meanings.
                ShowError("Chyba programování SILAB: " + silab.exitcode.ToString() + "\r\n0\tNo Errors\r\n1\tFile name or path Error\r\n2\tCom Port Error\r\n3\tDownload Sequence Error\r\n4\tReset Sequence Error\r\n5\tDevice Erase Error\r\n6\tSet Run Mode Error\r\n7\tError Closing COM Port\r\n8\tInvalid command line options\r\n9\tInvalid Device Number Error (Multi Device only)\r\n10\tInvalid Instruction Register bit Error (Multi Device only)\r\n11 USB Debug Adapter DLL not found\r\n12\tUSB Debug Adapter Error\r\n13\tConnectUSB Command Failed\r\n14\tConnect comand failed\r\n15\tError SetJTAGDeviceAndConnect\r\n16\tError SetJTAGDeviceAndConnectUSB\r\n17\tError getting number of USB Debug adapter devices\r\n18\tUSB debug adapter out of range\r\n19 Error getting USB debug adapter device serial number\r\n20\tVerification error.");
                return 0;
            }
        }
        #endregion
        //*************************************

        #region Dispose && InitializeComponent
        private System.Windows.Forms.TextBox TbLog;
        /// <summary>
        /// The protocol box uses Courier New so the spaces Writeprotocol pads with line up the
        /// status column.
        /// </summary>
        private System.Windows.Forms.TextBox TbProtokol;
        /// <summary>
        /// Checkbox tree whose node order is the step order Test relies on. Each node's check state
        /// enables its step, and its back color shows the result.
        /// </summary>
        private System.Windows.Forms.TreeView treeView1;
        private System.Windows.Forms.SplitContainer splitContainer4;
        private System.Windows.Forms.SplitContainer splitContainer5;
        private System.Windows.Forms.SplitContainer splitContainer6;
        /// <summary>
        /// Designer container released by Dispose; the Modbus port is closed in Form_FormClosed and
        /// the supply link in EndTest instead.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Disposes resources used by the form.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        
        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Min power");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Upload Test FW main processor");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Upload FW inputs processor ");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Calibration 0-1600 Ohm");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Calibration 0-5000 Ohm");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Calibration 0-10 V");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Calibration 0-20mA");
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("Test AI2 - AI8");
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("Test DI");
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("Test DO");
            System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("Set register list");
            System.Windows.Forms.TreeNode treeNode12 = new System.Windows.Forms.TreeNode("Set address");
            System.Windows.Forms.TreeNode treeNode13 = new System.Windows.Forms.TreeNode("Upload Final FW main processor");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormC3_MIDI));
            this.TbLog = new System.Windows.Forms.TextBox();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.TbProtokol = new System.Windows.Forms.TextBox();
            this.splitContainer4 = new System.Windows.Forms.SplitContainer();
            this.splitContainer5 = new System.Windows.Forms.SplitContainer();
            this.splitContainer6 = new System.Windows.Forms.SplitContainer();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).BeginInit();
            this.splitContainer4.Panel1.SuspendLayout();
            this.splitContainer4.Panel2.SuspendLayout();
            this.splitContainer4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer5)).BeginInit();
            this.splitContainer5.Panel1.SuspendLayout();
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
            this.TbLog.Location = new System.Drawing.Point(0, 0);
            this.TbLog.Multiline = true;
            this.TbLog.Name = "TbLog";
            this.TbLog.Size = new System.Drawing.Size(366, 213);
            this.TbLog.TabIndex = 3;
            // 
            // treeView1
            // 
            this.treeView1.CheckBoxes = true;
            this.treeView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeView1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.treeView1.Location = new System.Drawing.Point(0, 0);
            this.treeView1.Name = "treeView1";
            treeNode1.Name = "Node0";
            treeNode1.Text = "Min power";
            treeNode2.Name = "Node0";
            treeNode2.Text = "Upload Test FW main processor";
            treeNode3.Name = "Node2";
            treeNode3.Text = "Upload FW inputs processor ";
            treeNode4.Name = "Node0";
            treeNode4.Text = "Calibration 0-1600 Ohm";
            treeNode5.Name = "Node1";
            treeNode5.Text = "Calibration 0-5000 Ohm";
            treeNode6.Name = "Node2";
            treeNode6.Text = "Calibration 0-10 V";
            treeNode7.Name = "Node0";
            treeNode7.Text = "Calibration 0-20mA";
            treeNode8.Name = "Node1";
            treeNode8.Text = "Test AI2 - AI8";
            treeNode9.Name = "Node0";
            treeNode9.Text = "Test DI";
            treeNode10.Name = "Node1";
            treeNode10.Text = "Test DO";
            treeNode11.Name = "Node1";
            treeNode11.Text = "Set register list";
            treeNode12.Name = "Node0";
            treeNode12.Text = "Set address";
            treeNode13.Name = "Node0";
            treeNode13.Text = "Upload Final FW main processor";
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
            this.TbProtokol.Size = new System.Drawing.Size(414, 213);
            this.TbProtokol.TabIndex = 0;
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
            this.splitContainer5.Size = new System.Drawing.Size(784, 287);
            this.splitContainer5.SplitterDistance = 367;
            this.splitContainer5.TabIndex = 0;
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
            this.splitContainer6.SplitterDistance = 366;
            this.splitContainer6.TabIndex = 0;
            // 
            // FormC3_MIDI
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormC3_MIDI";
            this.Text = "RCIO";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_FormClosed);
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.splitContainer4.Panel1.ResumeLayout(false);
            this.splitContainer4.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer4)).EndInit();
            this.splitContainer4.ResumeLayout(false);
            this.splitContainer5.Panel1.ResumeLayout(false);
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
        #endregion
    }
}
