/*
 * Runs a fixture test and programming session for one board after another, all from the form's
 * Load event. Start connects the bench supply and the Modbus port, reads the serial from a QR
 * dialog, waits for the board to be inserted and calls Test. Test runs the step of each checked
 * tree node in node order, then Evidence and EndTest. Steps drive fixture and board registers, log
 * to TbLog and write padded result rows to TbProtokol. ShowError sets the shared error flag and
 * unchecks every node, so later steps are skipped. EndTest reports, waits for removal and asks how
 * to continue, and Start loops or closes on FormStart.returnvalue.
 */
using System;
using RIGOL;
using Modbus_Poll_CS;
using WinSCP;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace AutoTester3
{
    public partial class FormW12_UI31x : Form
    {
        /// <summary>
        /// Settings lookup by key. This form reads MasterCOM, MasterBaudrate, RigolDP832AIP,
        /// SilabUSB and Kazeta through it, each one at the moment it is needed rather than once at
        /// start.
        /// </summary>
        FindSettings findsetting = new FindSettings();
        /// <summary>
        /// Used only in EndTest after a failed run, to send the form Name together with the whole
        /// TbLog text.
        /// </summary>
        SendEmail email = new SendEmail();
        /// <summary>
        /// Start calls FIND on every pass with "automat", the right-hand panel of the upper
        /// splitter and the form Name, so whatever it places in that panel is redone for each
        /// board.
        /// </summary>
        FindPicture findpic = new FindPicture();
        SendDataToServer SERVER = new SendDataToServer();

        /// <summary>
        /// Bench supply. StartTestRigol sets channel 1 to 24 V and 1 A, Start switches the channel
        /// on, MinPowerTest reads its power, and EndTest closes the connection, so every restart
        /// through Start has to connect again.
        /// </summary>
        RIGOL_DP8xx RIGOL_DP832A = new RIGOL_DP8xx();
        /// <summary>
        /// Modbus master, opened in Start with the MasterCOM port and MasterBaudrate at 8 data
        /// bits, no parity and one stop bit, and closed in FormClosing. Its readerror, writeerror
        /// and modbusStatus describe only the most recent call.
        /// </summary>
        modbus MODBUS = new modbus();
       
        /// <summary>
        /// Run-level failure flag. It is reset at the top of Test, set only by ShowError, and read
        /// by ShowError itself, by Evidence and by EndTest. Node colours are for display only and
        /// do not decide the outcome.
        /// </summary>
        private bool error = false;
        /// <summary>
        /// Single-slot buffer shared by every ReadFunction call. Each read overwrites values[0], so
        /// code that compares two readings (TestKnob, TestPIR, TestRTC) copies the first into a
        /// local before it reads again.
        /// </summary>
        ushort[] values = new ushort[1];
        /// <summary>
        /// Packed BCD words that SetRTC writes to registers 77 to 80. TestRTC compares registers 79
        /// and 80 with RTCvalue3 and RTCvalue4, so it can pass only after SetRTC has run in this
        /// form instance; until then both hold 0.
        /// </summary>
        Int64 RTCvalue1 = 0;
        Int64 RTCvalue2 = 0;
        Int64 RTCvalue3 = 0;
        Int64 RTCvalue4 = 0;
        /// <summary>
        /// Serial from the QR dialog. Start accepts it only as six characters other than "000000".
        /// It keys the server records, the protocol and log upload, and both label layouts.
        /// </summary>
        string DPSmainserialnumber = "";
        /// <summary>
        /// DPSmainname and DPSmainID are taken by FindFWs from fields 6 and 5 of the last non-empty
        /// firmware line. The ID goes into the board-status query of the final upload, and the name
        /// goes onto the success label.
        /// </summary>
        string DPSmainname = "";
        string DPSmainID = "";
        /// <summary>
        /// Output of CH1_ReadPower. MinPowerTest copies the first reading before it takes the
        /// second, because both reads go through this one field.
        /// </summary>
        double power = 0f;
        /// <summary>
        /// Set by SetAddress. The value is printed on the success label after ADR, and ADDRESSid,
        /// which stays "0" for the default address, is sent in Evidence.
        /// </summary>
        string ADDRESSvalue = "";
        /// <summary>
        /// Comma-terminated list of firmware ids. It is cleared on each pass through Start and
        /// appended to by the upload methods on success. With ids 41 and then 57 it becomes
        /// "41,57,", and Evidence sends it exactly like that.
        /// </summary>
        string FWid = "";
        /// <summary>
        /// Designator passed to FoundFW by nahraniFinalE1. PROCname holds the same "U1" for the
        /// upload paths that take the designator through it.
        /// </summary>
        string oznaceniprocesorunadps = "U1";
        string ADDRESSid ="0";
        string PROCname = "U1";
        /// <summary>
        /// FWfile is written only by nahraniFinalE1old. TESTFW holds the test firmware path read
        /// from product parameter 69, with doubled backslashes collapsed to single ones.
        /// </summary>
        string FWfile ="";
        string TESTFW = "";
        /// <summary>
        /// Lives for the whole form instance. Once the operator declines printing in Evidence it
        /// becomes false, and later boards in the same session are not asked again.
        /// </summary>
        bool printlabel = true;
        /// <summary>
        /// Scratch arrays overwritten by every server query and split. A method must read the
        /// fields it needs before its next SEND.
        /// </summary>
        string[] datafromserver;
        string[] rozdelenaradka;

        private delegate void BarCodeEnd();

        public FormW12_UI31x()
        {
            InitializeComponent();
        }

        

        /// <summary>
        /// The whole session, including restarts through the goto in Start, runs inside this Load
        /// handler on the UI thread. Waits use Thread.Sleep paired with Application.DoEvents, so
        /// the window repaints and modeless dialogs can take clicks while a loop runs.
        /// </summary>
        private void FormA5_UI_RL78_Load(object sender, EventArgs e)
        {
            
            Start();            
        }

        private void FormA5_UI_RL78_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Releases the serial port that Start opened, because a COM port can be held by only
            // one handle at a time.
            MODBUS.Close();

        }

        /// <summary>
        /// Runs one board through the checked steps. Nodes[i] follow the order of the designer's
        /// AddRange, so index 14 ("Set register list") calls UploadParametrizace and index 15 ("Set
        /// address") calls SetAddress. Reordering or inserting nodes there changes which step each
        /// check triggers. Each step unchecks its own node, and ShowError unchecks all of them, so
        /// after the first failure every later step is skipped and the run falls through to
        /// Evidence and EndTest.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
            treeView1.SelectedNode = null;
            // Must be cleared before the first step. ShowError acts only while error is false, so
            // a flag left over from the previous board would silence every failure of this one.
            error = false;
            Refresh();

            // A board that does not match the product fails here. ShowError then unchecks every
            // node, so none of the steps below run.
            if (!Vhodnadeska(FormStart.moduleID))
            {
                ShowError("Načtena nevhodná deska");
            }

            if (treeView1.Nodes[0].Checked == true)
                {
                    MinPowerTest(treeView1.Nodes[0]);
                    // Each step is followed by DoEvents, so the node colour and log text a step
                    // just set are painted before the next step blocks the thread.
                    Application.DoEvents();
                }

            if (treeView1.Nodes[1].Checked == true)
                {
                    nahraniTestE1(treeView1.Nodes[1]);
                    Application.DoEvents();
                }

            if (treeView1.Nodes[2].Checked == true)
                {
                    UploadSILAB("U8", treeView1.Nodes[2]);
                    Application.DoEvents();
                }

            // This supply sequence runs whatever is checked. Register 9 of unit 2 is written 0 and
            // then 2, matching the logged messages, with pauses of 2 s, 2 s and 5 s, so the steps
            // from DI1 onward start under this state.
            Thread.Sleep(2000);
            Writelog("Vypnutí 24V DC");
            MODBUS.WriteFunction(2, 9, 0, TbLog);
            Thread.Sleep(2000);
            Writelog("Zapnutí 24V AC");
            MODBUS.WriteFunction(2, 9, 2, TbLog);
            Thread.Sleep(5000);

            if (treeView1.Nodes[3].Checked == true)
            {
                TestDI1(treeView1.Nodes[3]);
                Application.DoEvents();
            }

            if (treeView1.Nodes[4].Checked == true)
                {
                    TestDO1(treeView1.Nodes[4]);
                    Application.DoEvents();
                }

            if (treeView1.Nodes[5].Checked == true)
                {
                    CalibrationPt1000(treeView1.Nodes[5]);
                    Application.DoEvents();
                }

            if (treeView1.Nodes[6].Checked == true)
                {
                    TestTemperature(treeView1.Nodes[6]);
                    Application.DoEvents();
                }

            if (treeView1.Nodes[7].Checked == true)
                {
                    TestHumidity(treeView1.Nodes[7]);
                    Application.DoEvents();
                }

            if (treeView1.Nodes[8].Checked == true)
                {
                    TestCO2(treeView1.Nodes[8]);
                    Application.DoEvents();
                }

            if (treeView1.Nodes[9].Checked == true)
                {
                    TestLCD(treeView1.Nodes[9]);
                    Application.DoEvents();
                }

            if (treeView1.Nodes[10].Checked == true)
                {
                    TestBacklight(treeView1.Nodes[10]);
                    Application.DoEvents();
                }

            if (treeView1.Nodes[11].Checked == true)
                {
                    TestKnob(treeView1.Nodes[11]);
                    Application.DoEvents();
                }

            if (treeView1.Nodes[12].Checked == true)
            {
                TestPIR(treeView1.Nodes[12]);
                Application.DoEvents();
            }

            if (treeView1.Nodes[13].Checked == true)
                {
                    // nahraniFinalE1 returns false only when its pre-checks stop programming; a
                    // failed upload is reported through ShowError and the method still returns
                    // true. If ShowError already ran during the pre-checks, this second call does
                    // nothing.
                    if (!nahraniFinalE1(treeView1.Nodes[13]))
                    {
                        ShowError("Nahrání finálního FW se nezdařilo");
                    }
                    Application.DoEvents();
                }

            if (treeView1.Nodes[14].Checked == true)
            {
                UploadParametrizace(treeView1.Nodes[14]);
                Application.DoEvents();
            }

            if (treeView1.Nodes[15].Checked == true)
                {
                SetAddress(treeView1.Nodes[15]);
                Application.DoEvents();
            }

            // Evidence registers the board only while error is still false. It is called whatever
            // the node states are.
            Evidence(FormStart.moduleID);
            Application.DoEvents();

            // EndTest runs on every path that reaches here. Its last dialog leaves the choice in
            // FormStart.returnvalue, which Start reads next.
            EndTest();
        }

        /// <summary>
        /// Closes a run: uploads the protocol and log, signals the result on the fixture, waits for
        /// the board to be taken out and asks how to continue. Only the upload and the signalling
        /// are inside the try. An exception there is shown in a message box, and the removal wait
        /// still follows.
        /// </summary>
        private void EndTest()
        {   

            try

            
            {
                // Both texts are sent before the lamp signal and the prompts. Anything logged
                // after this point, such as the removal prompt, is not part of the uploaded log.
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);

                
                MODBUS.WriteFunction(2, 9, 0, TbLog);   //24V DC OFF

                // The result is shown by toggling register 11 of unit 2 between 3840, labelled
                // zelená, and 0. A pass gives two 100 ms pulses and a failure three 200 ms pulses.
                if (!error)
                {
                   MODBUS.WriteFunction(2, 11, 3840, TbLog); //zelená
                    Thread.Sleep(100); //ok

                    MODBUS.WriteFunction(2, 11, 0, TbLog);
                    Thread.Sleep(100);

                    MODBUS.WriteFunction(2, 11, 3840, TbLog);   //zelená
                    Thread.Sleep(100); //ok

                    MODBUS.WriteFunction(2, 11, 0, TbLog);
                    
                }
                else
                {
                    MODBUS.WriteFunction(2, 11, 3840, TbLog);   //zelená
                    Thread.Sleep(200); //ok

                    MODBUS.WriteFunction(2, 11, 0, TbLog);
                    Thread.Sleep(200);

                    MODBUS.WriteFunction(2, 11, 3840, TbLog);  //zelená
                    Thread.Sleep(200); //ok

                    MODBUS.WriteFunction(2, 11, 0, TbLog);
                    Thread.Sleep(200);

                    MODBUS.WriteFunction(2, 11, 3840, TbLog);   //zelená
                    Thread.Sleep(200); //ok

                    MODBUS.WriteFunction(2, 11, 0, TbLog);

                    // Only a failed run sends mail. It carries the form Name and the log as it
                    // stands after the upload above.
                    email.SEND(Name, TbLog.Text);

                }
                Writelog("Odeberte desku...");    
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            // Both branches show a modeless prompt, poll register 16 of unit 2 every 500 ms until
            // it reads 50 or more, close the prompt and open the modal continuation dialog. They
            // differ only in the prompt text and colours.
            if (error)
            {
                FormWhatDoNext WhatDoNext1 = new FormWhatDoNext("Odeberte špatnou DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Salmon,"");
                WhatDoNext1.Show();

                // The read before the loop lets a board that is already out, reading 50 or more,
                // skip the wait entirely.
                MODBUS.ReadFunction(2, 16, TbLog, ref values);

                while (values[0] < 50)
                {
                    MODBUS.ReadFunction(2, 16, TbLog, ref values);
                    Application.DoEvents();
                    Thread.Sleep(500);
                }

                WhatDoNext1.Close();

                // FormStart.returnvalue as it stands after this dialog is what Start branches on:
                // 1 restarts, 2 and 3 close the form, and 4 keeps it open.
                FormWhatDoNext WhatDoNext2 = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                WhatDoNext2.ShowDialog();
                
            }
            else
            {
                FormWhatDoNext WhatDoNext1 = new FormWhatDoNext("DPS je otestovaná a funkční.\r\nOdeberte otestovanou DPS z fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.LightGreen,"");
                WhatDoNext1.Show();

                MODBUS.ReadFunction(2, 16, TbLog, ref values);

                while (values[0] < 50)
                {
                    MODBUS.ReadFunction(2, 16, TbLog, ref values);
                    Application.DoEvents();
                    Thread.Sleep(500);
                }

                WhatDoNext1.Close();

                FormWhatDoNext WhatDoNext2 = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray,"");
                WhatDoNext2.ShowDialog();
            }

            // Disconnect.
            RIGOL_DP832A.Close();
        }

        /// <summary>
        /// Records the first failure of a run. It asks whether to print an error label, appends an
        /// ERROR row to the protocol, unchecks every node so Test skips the remaining steps, and
        /// sets error. Everything sits inside the check on error, so later calls in the same run do
        /// nothing. This includes the generic calls Test makes after a step has already reported.
        /// </summary>
        private void ShowError(string chyba)
        {
                if (!error)
                {
                    FormWhatDoNext WhatDoNext1 = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                    WhatDoNext1.ShowDialog();
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            {
                                // The label takes the message as two fixed slices, so it is padded
                                // to 130 characters first. A 20-character message gives defect1 as
                                // the text plus 40 spaces and defect2 as 70 spaces. Anything past
                                // character 130 stays off the label.
                                chyba = chyba.PadRight(130, ' ');
                                string defect = "ERROR: ";
                                string defect1 = chyba.Substring(0, 60);
                                string defect2 = chyba.Substring(60, 70);
                                string user = FormStart.uzivatelJmeno;
                                string date = DateTime.Now.ToString();
                                // Both the SN and the module fields of the error label carry the
                                // board serial.
                                string SN = DPSmainserialnumber;
                                string module = DPSmainserialnumber;
                                string ZP = "ERROR";
                                string printJOBID = "1";
                                string printer = FormStart.printerNAME;
                                PrintLabelviamng PRINT = new PrintLabelviamng();
                                PRINT.Print(defect, defect1, defect2, user, date, SN, module, ZP,printJOBID, printer);

                                break;
                            }
                        // Choices 2 and 3 print nothing. The protocol row and the unchecking below
                        // happen whatever is chosen.
                        case 2:
                            {
                                break;
                            }
                        case 3:
                            {

                                break;
                            }
                    }


                // chyba is padded only when the label was printed, so only then does the protocol
                // row end in trailing spaces up to 130 characters.
                TbProtokol.AppendText(DateTime.Now.ToString() + " ERROR: " + chyba + "\r\n");
                // Unchecking every node is what stops the run, because each step in Test is gated
                // on its node's Checked state.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;

                }
        }

        private bool FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            int i = 0;
            if (datafromserver.Length > 1)
            {

                datafromserver[0] = "";
                // The table is sized for every line after the first, empty ones included. A reply
                // "head\nA;…\nB;…\n" splits into four entries, so the table gets three rows: rows
                // 0 and 1 are filled and row 2 stays null.
                FormStart.FW = new string[datafromserver.Length - 1, 4];

                foreach (string radek in datafromserver)
                {
                    if (radek != "")
                    {
                        rozdelenaradka = radek.Split(';');
                        FormStart.FW[i, 0] = rozdelenaradka[4];
                        FormStart.FW[i, 1] = rozdelenaradka[3];
                        FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\");
                        FormStart.FW[i, 3] = rozdelenaradka[0];
                        // These are overwritten on every line, so the values from the last
                        // non-empty line are the ones kept.
                        DPSmainname = rozdelenaradka[6];
                        DPSmainID = rozdelenaradka[5];
                        Writelog("Nalezený FW #" + i + ": " + rozdelenaradka[2].Replace(" / ", "\\"));
                        i++;
                    }
                }
                return true;

            }
            else
            {
                // A reply of one line or less counts as no firmware. ShowError marks the run as
                // failed, and the caller decides whether to go on.
                ShowError("Nebyl nalezen žádný FW!\r\nZkontrolujte napárování FW k výrobku: " + moduleid);
                return false;
            }
        }

        /// <summary>
        /// Drives the session. It prepares the tree and the supply, opens the Modbus port, reads
        /// the serial, waits for insertion and runs Test, then loops back or closes according to
        /// FormStart.returnvalue. Any exception ends the session in the catch below: the exception
        /// text is logged, and neither EndTest nor a restart follows.
        /// </summary>
        private void Start()
        {
            // One counter covers both the supply check and the serial check, for the whole call of
            // Start. Each failure jumps back while the counter is below 2, which gives three
            // attempts before the form closes.
            int pocetpokusu = 0;
            try
            {
                // Every pass, including one chosen after a finished board, clears the firmware id
                // list and the work marker. FindPeriferie then re-checks every node according to
                // the product parameters.
                Start:
                FWid = "";
                FormStart.work = "";
                FindPeriferie(FormStart.moduleID);
                Text = FormStart.moduleNAME;

                findpic.FIND("automat", splitContainer5.Panel2, this.Name);
            
                KillProcess killprocess = new KillProcess("qbp");


                // After the third failure the form closes and Start returns at once, so nothing
                // after this line runs.
                if (!StartTestRigol())
                {
                    if (pocetpokusu < 2)
                    {
                        pocetpokusu++;
                        goto Start;
                    }
                    else
                    {
                        Close();
                        return;
                    }
                    
                }

                // Channel 1 is switched on only after StartTestRigol has set it to 24 V and 1 A.
                RIGOL_DP832A.CH1_Set_ON();
                    
                Thread.Sleep(500);


                // The baud rate comes from the settings as text. A non-numeric value throws
                // FormatException and ends the session through the catch.
                MODBUS.Open(
                    findsetting.FindValueOf("MasterCOM"),
                    Convert.ToInt32(
                        findsetting.FindValueOf("MasterBaudrate"))
                    , 8
                    , System.IO.Ports.Parity.None
                    , System.IO.Ports.StopBits.One);
                // Register 9 of unit 2 is written 0, labelled 24V DC OFF, before the operator
                // scans and inserts the board.
                MODBUS.WriteFunction(2, 9, 0, TbLog);                  //24V DC OFF

                //Nacteni dps
                FormStart.qrcode = null;
                // FormStart.qrcode is cleared first, so if the dialog sets nothing, null remains
                // instead of the previous board's code.
                FormQRCode frmqrcode = new FormQRCode("Načti DPS");
                frmqrcode.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;

                
                // The logged number is zero-padded for display only. A scan of "4521" appears as
                // 004521 but is then rejected by the length check below.
                TbProtokol.AppendText(System.DateTime.Now.ToString() + " AUT: Načtena základní DPS s číslem " + (DPSmainserialnumber ?? "").PadLeft(6,'0') + "\r\n");
                

                // A code is accepted only if it has exactly six characters and is not "000000".
                // The empty and null tests both come before Length is read, so null does not throw
                // here.
                if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000" || DPSmainserialnumber.Length != 6)
                {
                    if (pocetpokusu < 2)
                    {
                        pocetpokusu++;
                        goto Start;
                    }
                    else
                    {
                        Close();
                        return;
                    }
                }
                    

                else
                {
                    FormWhatDoNext WhatDoNext1 = new FormWhatDoNext("Vložte DPS.", "","", "","", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow, "");
                    WhatDoNext1.Show();

                    // The first loop waits until register 13 of unit 2 can be read without error,
                    // rewriting the log box every 500 ms. The second loop then polls the same
                    // register until it reads 50 or less, which ends the insertion wait.
                    MODBUS.ReadFunction(2, 13, TbLog, ref values);
                        
                    while (MODBUS.readerror)
                    {
                        MODBUS.ReadFunction(2, 13, TbLog, ref values);
                            TbLog.Text = DateTime.Now.ToString() + ": Master module not communicate! " + "\r\n";
                            Application.DoEvents();
                            Thread.Sleep(500);    
                    }

                        while (values[0] > 50)
                        {
                            MODBUS.ReadFunction(2, 13, TbLog, ref values);
                            TbLog.Text = DateTime.Now.ToString() + ": Vložte DPS... (" + values[0] + ") " + "\r\n";
                            Application.DoEvents();
                            Thread.Sleep(500);
                        }
                    WhatDoNext1.Close();


                    // Test calls EndTest before it returns, so FormStart.returnvalue below holds
                    // the answer given in EndTest's last dialog.
                    Test();
                }

                // 1 starts the next board from the label; 2 closes the form with work set to
                // "mechanical"; 3 closes it with work cleared; 4 clears work and keeps the form
                // open with nothing more running. Any other value also leaves the form open.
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
            catch (Exception caughtEx)
            {
                Writelog(caughtEx.ToString());
            }
        }

        /// <summary>
        /// Connects to the supply at the RigolDP832AIP address on port 5555 and accepts it only if
        /// its identification string contains the model text. On success channel 1 is limited to
        /// 1.0 A and set to 24.0 V. Any exception is caught and reported like a wrong device,
        /// returning false. This includes the NullReferenceException that follows when ID stays
        /// null.
        /// </summary>
        private bool StartTestRigol()
        {
            // Connect to the device.
            try
            {
                RIGOL_DP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555, null);
                Thread.Sleep(100);

                // Request ID string.
                string ID = null;
                RIGOL_DP832A.GetIDN(out ID);
                if (ID.Contains("RIGOL TECHNOLOGIES,DP832A"))
                {
                    Writelog("Power source RigolDP832 connected!");
                    RIGOL_DP832A.CH1_SetCurrent(1.0);
                    RIGOL_DP832A.CH1_SetVoltage(24.0);
                    return true;
                }
                else
                {
                    Writelog("Power source RigolDP832 not connected!");
                    MessageBox.Show("Power source RigolDP832 not connected!\r\n");
                    return false;
                }
            }
            catch
            {
                Writelog("Power source RigolDP832 not connected!");
                MessageBox.Show("Power source RigolDP832 not connected!\r\n");
                return false;
            }
        }

        /// <summary>
        /// Handler for a PictureBox sender: its ImageLocation is opened through the shell's default
        /// handler. A sender of any other type is ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox pictureBox = sender as PictureBox;
            if (pictureBox != null)
            {
                System.Diagnostics.Process.Start(pictureBox.ImageLocation);
            }
        }

        /// <summary>
        /// Appends a timestamped line to TbLog and pumps messages, so the text shows up even while
        /// the caller sits in a Thread.Sleep-based wait on the UI thread.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Writes one protocol row: the timestamp, then fce and message padded with spaces to 70
        /// characters, then the status between bars. For fce "PWR" and message "Min power (24V DC):
        /// 0.7W", the left part is 29 characters and gets 41 spaces. Text of 70 characters or more
        /// gets no padding, and the row is then wider.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();

            string concat1 = fce + ": " + message;

            int pocetznacek = 70 - concat1.Length;

            string concat2 = concat1;
            for (int i = 0; i < pocetznacek; i++)
            {
                concat2 = concat2 + " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + concat2 + "|" + Status + "|\r\n");
            Application.DoEvents();

        }
        /// <summary>
        /// Programs the test firmware through the Renesas E1 flow after asking the server, with
        /// type uvolnit_k_programovani, to release the board. It goes on only if the first reply
        /// line contains "OK". Otherwise it records ERROR, calls ShowError and returns before the
        /// programmer is switched in.
        /// </summary>
        private void nahraniTestE1(TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            Writeprotocol("TEST FW", "Uvolnit desku k programování?", datafromserver[0]);
            if (datafromserver[0].Contains("OK") && datafromserver[0] != null)
            {
                Writeprotocol("TEST FW", "FW uvolněn", "OK");
            }
            else
            {
                Writeprotocol("TEST FW", "FW neuvolněn", "ERROR");
                ShowError("FW neuvolněn");
                return;
            }

            // Product parameter 69 holds the test firmware path. Doubled backslashes in the reply
            // are collapsed, so "a\\b" becomes "a\b".
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=69", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            TESTFW = datafromserver[0].Replace(@"\\", @"\");

            
            // The mask write of 16 and 16 to register 9 of unit 2 is logged as connecting the
            // programmer adapter, and a 4 s pause follows. Both outcomes below write 16 and 0 to
            // undo it.
            MODBUS.MaskWriteFunction(2, 9, 16, 16, TbLog);
            Writelog("Programmer adapter connected to processor.");
            Thread.Sleep(4000);

            Writelog("Renesas E1 connected...");
            Writelog("Test FW: " + TESTFW);
            Writelog("Test FW: programming...");

            Application.DoEvents();

            RenesasE1 MCU = new RenesasE1();
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=69", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            TESTFW = datafromserver[0].Replace(@"\\", @"\");
            Writelog("Test FW: " + TESTFW);
            // UploadCMDnew takes the firmware path directly. The log and exit code read afterwards
            // belong to this upload, and 0 is the only code treated as success.
            MCU.UploadCMDnew(TESTFW);
            Writelog(MCU.GetLog());
            MCU.DeleteTempFolder();

            Writelog("Exit code: " + MCU.exitcode.ToString());
            if (MCU.exitcode == 0)
            {
                Writeprotocol("TEST FW", "Nahrán testovací FW: " + TESTFW, "OK");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
                MODBUS.MaskWriteFunction(2, 9, 16, 0, TbLog);
                Writelog("Renesas E1 disconnected...");
                Writelog("Power disconnected...");
                // The 2 s pause is taken only after a successful upload.
                Thread.Sleep(2000);
                
            }
            else
            {
                Writeprotocol("TEST FW", "Nenahrán testovací FW: " + TESTFW, "ERROR");
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError("Upload test FW - ERROR");
                MODBUS.MaskWriteFunction(2, 9, 16, 0, TbLog);
                Writelog("Renesas E1 disconnected...");
                Writelog("Power disconnected...");
            }
            treeView1.Refresh();
            Application.DoEvents();
        }

        /// <summary>
        /// Test-firmware upload through UploadCMD. It copies the firmware and the first .rpj found
        /// under TESTFW into the local temp folder, then tries the upload up to two times. At least
        /// one .rpj must exist, because rpjFiles[0] throws IndexOutOfRangeException when the search
        /// finds none.
        /// </summary>
        private void UploadTestFWMain(string oznaceniprocesoru, TreeNode node)
        {
           
            MODBUS.MaskWriteFunction(2, 9, 16, 16, TbLog);
            Writelog("Programmer adapter connected to processor.");

        
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=69", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);


                TESTFW = datafromserver[0].Replace(@"\\", @"\");
                Writelog("Test FW: " + TESTFW);

                string destFile;
                destFile = @"C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(TESTFW);
                string destFolder = System.IO.Path.GetDirectoryName(destFile);

                string[] rpjFiles = System.IO.Directory.GetFiles(TESTFW, "*.rpj", System.IO.SearchOption.AllDirectories);
                string rpjFile = rpjFiles[0];

                Writelog("RPJ file: " + rpjFile);

                string destFileRPJ;
                destFileRPJ = @"C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(rpjFile);

                System.IO.File.Copy(TESTFW, destFile, true);
                System.IO.File.Copy(rpjFile, destFileRPJ, true);

                RenesasE1 MCU = new RenesasE1();
                MCU.FoundFW("U1");
                // pocetpokusu starts at 1. A first failure raises it to 2 and the upload runs
                // again; a second failure breaks out, so there are two attempts in total.
                int pocetpokusu = 1;
                bool uspech = false;

                for (;;)
                {
                if (MCU.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(MCU.lastfirmware), rpjFile, PROCname))
                {
                    //uspech
                    node.BackColor = Color.LightGreen;
                    uspech = true;
                    break;
                }
                else
                {
                    if (pocetpokusu < 2)
                    {
                        pocetpokusu++;
                    }
                    else
                    {
                        break;
                    }
                }
                }
                
                if (!uspech)
                {
                    node.BackColor = Color.Red;
                    ShowError("Test FW error.");
                }
                    
                    // The log, the exit code and the programmer switch-off (16 and 0) follow both
                    // outcomes.
                    Writelog(MCU.GetLog());
            
                    Writelog("Renesas E1 uploading exit code:" + MCU.exitcode.ToString());
                    MODBUS.MaskWriteFunction(2, 9, 16, 0, TbLog);
                    node.Checked = false;
            
        }

        /// <summary>
        /// Final-upload routine with the same server status checks as nahraniFinalE1. It uploads
        /// through UploadCMD using a copied firmware and the first .rpj beside it, records
        /// FormStart.FW[0, 3] as the firmware id, and afterwards cycles the fixture supply and
        /// waits 13 s.
        /// </summary>
        private bool nahraniFinalE1old(TreeNode node)
        {
            if (FindFWs(FormStart.moduleID))
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSmainID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);

                if (datafromserver[0].Contains("error;1"))
                {
                    System.Windows.Forms.MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK,
        MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;2"))
                {
                    MODBUS.WriteFunction(2, 11, 3840, TbLog);   //zelená
                    Thread.Sleep(200); //ok
                    MODBUS.WriteFunction(2, 11, 0, TbLog);
                    FormWhatDoNext WhatDoNext1 = new FormWhatDoNext(datafromserver[0].Replace("error;", "") + "\r\n Chcete přeprogramovat tuto desku?", "Přeprogramovat", "", "Ne", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Yellow, "");
                    WhatDoNext1.ShowDialog();
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            {


                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                TbProtokol.AppendText(System.DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserver[0] + "\r\n");
                                if (datafromserver[0].Contains("OK") && datafromserver[0] != null)
                                { break; }
                                else
                                {
                                    System.Windows.Forms.MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                                    return false;
                                }

                            }
                        case 3:
                            {
                                return false;
                            }
                        default:
                            {
                                break;
                            }

                    }
                }
                else if (datafromserver[0].Contains("error;3"))
                {
                    FormWhatDoNext WhatDoNext1 = new FormWhatDoNext(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", "", "Ne", "", Color.LightGray, Color.LightGray, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    WhatDoNext1.ShowDialog();
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            {
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                TbProtokol.AppendText(System.DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserver[0] + "\r\n");
                                if (datafromserver[0].Contains("OK") && datafromserver[0] != null)
                                { break; }
                                else
                                {
                                    System.Windows.Forms.MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                                    return false;
                                }
                            }
                        case 3:
                            {
                                return false;
                            }
                        default:
                            {
                                break;
                            }

                    }
                }
                else if (datafromserver[0].Contains("error;4"))
                {
                    System.Windows.Forms.MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK,
        MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;5"))
                {
                    System.Windows.Forms.MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK,
        MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;6"))
                {
                    System.Windows.Forms.MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK,
        MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;"))
                {
                    ShowError(datafromserver[0].Replace("error;", ""));
                    return false;
                }
                else if (datafromserver[0] == "OK;" + FormStart.qrcode)
                {
                }

                MODBUS.MaskWriteFunction(2, 9, 16, 16, TbLog);
                Writelog("Programmer adapter connected to processor.");

                Thread.Sleep(4000);

                Writelog("Renesas E1 connected...");
                Writelog("Final FW: programming...");

                Application.DoEvents();

                RenesasE1 MCU2 = new RenesasE1();
                MCU2.FoundFW(PROCname);
                FWfile = MCU2.lastfirmware;
                Writelog("Final FW: " + MCU2.lastfirmware);
                Writelog("Final FW ID: " + FWid);

                System.IO.File.Copy(MCU2.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(MCU2.lastfirmware), true);

                string destFolder = System.IO.Path.GetDirectoryName(MCU2.lastfirmware);
                string[] rpjFiles = System.IO.Directory.GetFiles(destFolder, "*.rpj", System.IO.SearchOption.AllDirectories);
                string rpjFile = (rpjFiles[0]);
                Writelog("RPJ file: " + rpjFile);
                MCU2.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(MCU2.lastfirmware), rpjFile, PROCname);

            
                    if (MCU2.exitcode == 0)
                    {
                        // The id comes from row 0 of the table filled by FindFWs at the start of
                        // this method.
                        FWid = FWid + FormStart.FW[0, 3] + ",";
                        Writeprotocol("FINAL FW", "Nahrán finální FW: " + MCU2.lastfirmware, "OK");
                        node.Checked = false;
                        node.BackColor = Color.LightGreen;
                    }
                    else
                    {
                        Writeprotocol("FINAL FW", "Nenahrán finální FW: " + MCU2.lastfirmware, "ERROR");
                        node.Checked = false;
                        node.BackColor = Color.Red;
                        ShowError("Upload final FW - ERROR");
                    }

                    MODBUS.WriteFunction(2, 9, 0, TbLog);  //24V DC VYPNUTO
                    Writelog("Renesas E1 disconnected...");
                    Writelog("Power disconnected...");
                    Thread.Sleep(2000);
                
                    // After 2 s with the supply off, register 9 is written 10, logged as 24V DC
                    // and RS485 on. The 13 s wait that follows comes before the log reports the
                    // restart.
                    MODBUS.WriteFunction(2, 9, 10, TbLog);  //24V DC & 485 ZAPNUTO
                    Writelog("Power connected...");
                    Writelog("RS485 connected...");
                
                    Application.DoEvents();
                    Thread.Sleep(13000);
                    Writelog("UI restarted...");
                
                    treeView1.Refresh();
                    Application.DoEvents();
                    return true;
                }
                else return false;
           
        }

        /// <summary>
        /// Uploads the final firmware once the server allows the board to be programmed. It returns
        /// false when FindFWs finds nothing or a status check stops it. It returns true once
        /// programming has been attempted, whether or not the upload succeeded; an upload failure
        /// is reported through ShowError instead.
        /// </summary>
        private bool nahraniFinalE1(TreeNode node)
        {
            if (FindFWs(FormStart.moduleID))
            {
                // The status query carries the scanned code, the operator and DPSmainID, which
                // FindFWs has just set.
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSmainID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                Writeprotocol("FINAL FW", "Uvolnit desku k programování?", datafromserver[0]);

                // The checks use Contains in this order. Codes 1, 4, 5 and 6 show a stop box and
                // return false. Codes 2 and 3 ask the operator. Any other "error;" reply goes to
                // ShowError. Every other reply, including "OK;" plus the scanned code, continues
                // to programming.
                if (datafromserver[0].Contains("error;1"))
                {
                    System.Windows.Forms.MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK,
        MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;2"))
                {
                    // The fixture lamp pulses once for 200 ms (register 11 of unit 2 set to 3840,
                    // then 0) before the question appears.
                    MODBUS.WriteFunction(2, 11, 3840, TbLog);  //zelená
                    Thread.Sleep(200); //ok
                    MODBUS.WriteFunction(2, 11, 0, TbLog);
                    FormWhatDoNext WhatDoNext1 = new FormWhatDoNext(datafromserver[0].Replace("error;", "") + "\r\n Chcete přeprogramovat tuto desku?", "Přeprogramovat", "", "Ne", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Yellow, "");
                    WhatDoNext1.ShowDialog();
                    // Choice 1 asks the server to release the board and continues only if that
                    // reply contains "OK". Choice 3 returns false. Any other choice breaks out and
                    // goes on to programming without a release request.
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            {
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writeprotocol("FINAL FW", "Uvolnit desku k programování?", datafromserver[0]);
                                if (datafromserver[0].Contains("OK") && datafromserver[0] != null)
                                { break; }
                                else
                                {
                                    System.Windows.Forms.MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                                    return false;
                                }

                            }
                        case 3:
                            {
                                return false;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
                else if (datafromserver[0].Contains("error;3"))
                {
                    // Handled like the code 2 branch, with a different question and without the
                    // lamp pulse.
                    FormWhatDoNext WhatDoNext1 = new FormWhatDoNext(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", "", "Ne", "", Color.LightGray, Color.LightGray, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    WhatDoNext1.ShowDialog();
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            {
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writeprotocol("FINAL FW", "Uvolnit desku k programování?", datafromserver[0]);
                                if (datafromserver[0].Contains("OK") && datafromserver[0] != null)
                                { break; }
                                else
                                {
                                    System.Windows.Forms.MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                                    return false;
                                }

                            }
                        case 3:
                            {
                                return false;
                            }
                        default:
                            {
                                break;
                            }
                    }
                }
                else if (datafromserver[0].Contains("error;4"))
                {
                    System.Windows.Forms.MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK,
        MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;5"))
                {
                    System.Windows.Forms.MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK,
        MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;6"))
                {
                    System.Windows.Forms.MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK,
        MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;"))
                {
                    ShowError(datafromserver[0].Replace("error;", ""));
                    return false;
                }
                else if (datafromserver[0] == "OK;" + FormStart.qrcode)
                {

                }
           

                MODBUS.MaskWriteFunction(2, 9, 16, 16, TbLog);
                Writelog("Programmer adapter connected to processor.");

                Thread.Sleep(4000);

                Writelog("Renesas E1 connected...");
                Writelog("Final FW: programming...");

                Application.DoEvents();

                // FoundFW picks the firmware for the "U1" designator. Its lastfirmware and fwid
                // are what get uploaded and recorded.
                RenesasE1 MCU2 = new RenesasE1();
                MCU2.FoundFW(oznaceniprocesorunadps);
                MCU2.UploadCMDnew(MCU2.lastfirmware);
                Writelog(MCU2.GetLog());
                MCU2.DeleteTempFolder();
                    if (MCU2.exitcode == 0)
                    {
                        Writeprotocol("FINAL FW", "Nahrán finální FW: " + MCU2.lastfirmware, "OK");
                        node.Checked = false;
                        node.BackColor = Color.LightGreen;
                        // The id is appended only on exit code 0, so the list sent by Evidence
                        // holds just firmware that was accepted.
                        FWid = FWid + MCU2.fwid + ",";
                        Writelog("seznam FWID = " + FWid);
                    }
                    else
                    {
                        Writeprotocol("FINAL FW", "Nenahrán finální FW: " + MCU2.lastfirmware, "ERROR");
                        node.Checked = false;
                        node.BackColor = Color.Red;
                        ShowError("Upload final FW - ERROR");
                    }

                    // The programmer bit is cleared in both outcomes, followed by a 2 s pause.
                    MODBUS.MaskWriteFunction(2, 9, 16, 0, TbLog);   //24V DC VYPNUTO

                    Writelog("Renesas E1 disconnected...");
                    TbLog.AppendText(System.DateTime.Now.ToString() + ": Power disconnected...\r\n");
                    Thread.Sleep(2000);

                    treeView1.Refresh();
                    Application.DoEvents();
                    return true;
                }
                else return false;
           
        }

        /// <summary>
        /// Measures the board's draw as the rise in channel 1 power when register 9 of unit 2 is
        /// written 1, labelled 24V DC ON. The first reading is taken after 1 s and the second 2 s
        /// after switching. A rise strictly between 0.50 W and 0.95 W passes.
        /// </summary>
        private void MinPowerTest(TreeNode node)
        {
            Thread.Sleep(1000);
            RIGOL_DP832A.CH1_ReadPower(ref power);
            double powerBZ = power;
            MODBUS.WriteFunction(2, 9, 1, TbLog);   //24V DC ON
            Thread.Sleep(2000);
            RIGOL_DP832A.CH1_ReadPower(ref power);
            double powerdiff = power - powerBZ;

            // Text for the log and protocol. The difference is padded with zeros to four
            // characters and cut to three, so 0.75 gives "0.75" and then "0.7", and 0.6 gives
            // "0.60" and then "0.6".
            string pwr = powerdiff.ToString().PadRight(4, '0').Substring(0, 3);

            if (powerdiff > 0.50 && powerdiff < 0.95)
            {
                Writelog("Min power(24V DC):  " + pwr + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + pwr + "W", "OK");

                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writelog("Min power(24V DC):  " + pwr + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + pwr + "W", "ERROR");
                ShowError("Min power (24V DC):  " + pwr + "W \t\t|BAD|");

                node.BackColor = Color.Red;
                node.Checked = false;
            }
            // The 3 s wait after the check applies to a pass and a failure alike.
            Writelog("Wait for start module...");
            Thread.Sleep(3000);
        }

        /// <summary>
        /// Drives DI1 from the fixture and checks bit 0 of register 10 on unit 1 in both states.
        /// With mask 8 set and a 5 s wait the bit must be 1; with mask 8 cleared and another 5 s
        /// wait it must be 0. Both phases run even when the first fails. That failure reaches the
        /// result through ShowError, while the node colour ends as the second phase leaves it.
        /// </summary>
        private void TestDI1(TreeNode node)
        {
            MODBUS.MaskWriteFunction(2, 9, 8, 8, TbLog);
            Writelog("Set DI1 ON");
            Thread.Sleep(5000);
            MODBUS.ReadFunction(1, 10, TbLog, ref values);
            
            Writelog("Read DI1 1,10 :" + values[0]);

            if ((values[0] & 0x0001) > 0)
            {
                Writelog("Test DI1 ON: OK");
                Writeprotocol("DI1 ON", "Test DI1 ON", "OK");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test DI1 ON: ERROR");
                Writeprotocol("DI1 ON", "Test DI1 ON", "ERROR");
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError("Test DI1 ON: ERROR");
            }
            MODBUS.MaskWriteFunction(2, 9, 8, 0, TbLog);
            Writelog("Set DI1 OFF");
            Thread.Sleep(5000);
            MODBUS.ReadFunction(1, 10, TbLog, ref values);
            Writelog("Read DI1 1,10 :" + values[0]);

            if ((values[0] & 0x0001) == 0)
            {
                Writelog("Test DI1 OFF: OK");
                Writeprotocol("DI1 OFF", "Test DI1 OFF", "OK");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test DI1 OFF: ERROR");
                Writeprotocol("DI1 OFF", "Test DI1 OFF", "ERROR");
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError("Test DI1 OFF: ERROR");
            }

           
        }
        /// <summary>
        /// Same two-phase check as TestDI1, using mask 64 of register 9 on unit 2 and bit 0x0002 of
        /// register 10 on unit 1, with 2 s waits.
        /// </summary>
        private void TestDI2(TreeNode node)
        {
            MODBUS.MaskWriteFunction(2, 9, 64, 64, TbLog);
            Writelog("Set DI2 ON");
            Thread.Sleep(2000);
            MODBUS.ReadFunction(1, 10, TbLog, ref values);
            if ((values[0] & 0x0002) > 0)
            {

                Writelog("Test DI2 ON: OK");
                Writeprotocol("DI2 ON", "Test DI2 ON", "OK");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test DI2 ON: ERROR");
                Writeprotocol("DI2 ON", "Test DI2 ON", "ERROR");
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError("Test DI2 ON: ERROR");
            }
            MODBUS.MaskWriteFunction(2, 9, 64, 0, TbLog);
            Writelog("Set DI2 OFF");
            Thread.Sleep(2000);
            MODBUS.ReadFunction(1, 10, TbLog, ref values);
            if ((values[0] & 0x0002) == 0)
            {
                Writelog("Test DI2 OFF: OK");
                Writeprotocol("DI2 OFF", "Test DI2 OFF", "OK");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test DI2 OFF: ERROR");
                Writeprotocol("DI2 OFF", "Test DI2 OFF", "ERROR");
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError("Test DI2 OFF: ERROR");
            }

        }

        /// <summary>
        /// Programs a SILAB processor through the adapter named by the SilabUSB setting. FindFWs
        /// refills FormStart.FW first, and its result is not checked. The programmer mask 16 is set
        /// before the attempts. Returns 1 after a successful upload and 0 after every attempt has
        /// failed.
        /// </summary>
        public int UploadSILAB(string oznaceniprocesoru, TreeNode node)
        {
            FindFWs(FormStart.moduleID);
  
            Writelog("Připojení programátorů");
            MODBUS.MaskWriteFunction(2, 9, 16, 16, TbLog);

            int maxpocetpokusu = 2;
            int pocetpokusu = 0;
                SILAB SILABUploader;
                
                // pocetpokusu becomes 1, 2 and then 3. After a failure the loop sleeps 3 s and
                // retries while the counter is below maxpocetpokusu + 1, which is 3, so three
                // uploads run before it gives up.
                for (;;)
                {
                    pocetpokusu++;
                    // A fresh uploader is made for each attempt, so lastfirmware, exitcode and
                    // fwid belong to that attempt alone.
                    SILABUploader = new SILAB();

                Writelog("Hledání FW pro" + oznaceniprocesoru);
                SILABUploader.FoundFW(oznaceniprocesoru);

                    Writelog("lastFW " + SILABUploader.lastfirmware);

                    // The upload runs from a local copy in the temp folder, which overwrites any
                    // earlier file of the same name. A 2 s pause follows the copy.
                    System.IO.File.Copy(SILABUploader.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(SILABUploader.lastfirmware), true);
                    Thread.Sleep(2000);
                    Writelog(@" Copy - C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(SILABUploader.lastfirmware));
                SILABUploader.UploadCMD(findsetting.FindValueOf("SilabUSB"), @"C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(SILABUploader.lastfirmware));
                if (SILABUploader.exitcode == 0)
                    {
                        Writelog("Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + SILABUploader.exitcode + " - OK");
                        Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "OK");
                        FWid = FWid + SILABUploader.fwid + ",";
                        Writelog("seznam FWID = " + FWid);
                        node.BackColor = Color.LightGreen;
                        node.Checked = false;
                        return 1;

                    }
                if (pocetpokusu < maxpocetpokusu + 1)
                {
                    Thread.Sleep(3000);
                }
                else
                {
                    break;
                }
                    
                }
                Writelog("Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + SILABUploader.exitcode + " - ERROR!");
                Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "ERROR");

                // The exit code of the last attempt chooses the ShowError text for codes 0 to 20.
                // The node is marked red and unchecked after any failed series.
                if (SILABUploader.exitcode == 0)
                {
                    ShowError("Chyba programování SILAB: No Errors");
                }
                else if (SILABUploader.exitcode == 1)
                {
                    ShowError("Chyba programování SILAB: File name or path Error");
                }
                else if (SILABUploader.exitcode == 2)
                {
                    ShowError("Chyba programování SILAB: Com Port Error");
                }
                else if (SILABUploader.exitcode == 3)
                {
                    ShowError("Chyba programování SILAB: Download Sequence Error");
                }
                else if (SILABUploader.exitcode == 4)
                {
                    ShowError("Chyba programování SILAB: Reset Sequence Error");
                }
                else if (SILABUploader.exitcode == 5)
                {
                    ShowError("Chyba programování SILAB: Device Erase Error");
                }
                else if (SILABUploader.exitcode == 6)
                {
                    ShowError("Chyba programování SILAB: Set Run Mode Error");
                }
                else if (SILABUploader.exitcode == 7)
                {
                    ShowError("Chyba programování SILAB: Error Closing COM Port");
                }
                else if (SILABUploader.exitcode == 8)
                {
                    ShowError("Chyba programování SILAB: Invalid command line options");
                }
                else if (SILABUploader.exitcode == 9)
                {
                    ShowError("Chyba programování SILAB: Invalid Device Number Error (Multi Device only)");
                }
                else if (SILABUploader.exitcode == 10)
                {
                    ShowError("Chyba programování SILAB: Invalid Instruction Register bit Error (Multi Device only)");
                }
                else if (SILABUploader.exitcode == 11)
                {
                    ShowError("Chyba programování SILAB: USB Debug Adapter DLL not found");
                }
                else if (SILABUploader.exitcode == 12)
                {
                    ShowError("Chyba programování SILAB: USB Debug Adapter Error");
                }
                else if (SILABUploader.exitcode == 13)
                {
                    ShowError("Chyba programování SILAB: ConnectUSB Command Failed");
                }
                else if (SILABUploader.exitcode == 14)
                {
                    ShowError("Chyba programování SILAB: Connect comand failed");
                }
                else if (SILABUploader.exitcode == 15)
                {
                    ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnect");
                }
                else if (SILABUploader.exitcode == 16)
                {
                    ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnectUSB");
                }
                else if (SILABUploader.exitcode == 17)
                {
                    ShowError("Chyba programování SILAB: Error getting number of USB Debug adapter devices");
                }
                else if (SILABUploader.exitcode == 18)
                {
                    ShowError("Chyba programování SILAB: USB debug adapter out of range");
                }
                else if (SILABUploader.exitcode == 19)
                {
                    ShowError("Chyba programování SILAB: Error getting USB debug adapter device serial number");
                }
                else if (SILABUploader.exitcode == 20)
                {
                    ShowError("Chyba programování SILAB: Verification error");
                }

                node.BackColor = Color.Red;
                node.Checked = false;

                return 0;
          
        }
        
        /// <summary>
        /// Calibrates the AI1 input at two points and verifies it at a third, repeating the whole
        /// sequence up to three times. Each point is selected on the fixture through register 9 of
        /// unit 2, logged as 0 Ohm, 1600 Ohm and -6.4°C. The board is then told to calibrate by two
        /// mask writes to register 3 of unit 1: first 128 with 128, then 240 with 32 for the offset
        /// or 240 with 64 for the span.
        /// </summary>
        private void CalibrationPt1000(TreeNode node)
        {
            int pocet = 0;
            // The label sits above pocet++, so pocet counts passes. A miss on passes 1 and 2 jumps
            // back, and a miss on the third pass records BAD.
            RECALPOT:
            pocet++;
            MODBUS.MaskWriteFunction(2, 9, 240, 32, TbLog);
            Writelog("Set 0 Ohm  ");
            Thread.Sleep(4000);
            MODBUS.MaskWriteFunction(1, 3, 128, 128, TbLog);

            Thread.Sleep(1000);
            MODBUS.MaskWriteFunction(1, 3, 240, 32, TbLog);
            Writelog("Calibrating offset ");
            Thread.Sleep(4000);

            MODBUS.MaskWriteFunction(2, 9, 32, 0, TbLog);
            Writelog("Set 1600 Ohm  ");
            Thread.Sleep(4000);

            MODBUS.MaskWriteFunction(1, 3, 128, 128, TbLog);
            Thread.Sleep(1000);
            MODBUS.MaskWriteFunction(1, 3, 240, 64, TbLog);
            Writelog("Calibrating span ");
            Thread.Sleep(4000);

            MODBUS.MaskWriteFunction(2, 9, 64, 64, TbLog);
            Writelog("Set -6.4°C ");
            Thread.Sleep(4000);
            MODBUS.ReadFunction(1, 217, TbLog, ref values);
            // The reading is signed hundredths of a degree. Raw 64900 casts to -636, giving -6.36
            // °C, and the deviation from -6.4 is 0.04 °C.
            short s0 = (short)values[0];
            double r0 = Convert.ToDouble(s0);
            double t0 = r0 / 100;
            Writelog("Přepočtená teplota: " + t0);
            double teplota6;
            teplota6 = Math.Abs(t0 + 6.4);
            teplota6 = Math.Round(teplota6,3);

            // A pass needs a deviation below 0.7 °C and a read without error. A failed read forces
            // another pass even if the stale value in the buffer would fit.
            if (teplota6 < 0.7 && !(MODBUS.readerror))
            {
                Writelog("Test AI1 (-6,4°C)\tDev. pieces: " + teplota6 + "°C\t|OK|");
                Writeprotocol("CAL", "Test AI1(-6,4°C)\tDev. pieces: " + teplota6 + "°C", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                if (pocet < 3)
                {
                    goto RECALPOT;
                }
                else
                {
                    Writelog("Test AI1 (-6,4°C)\tDev. pieces: " + teplota6 + "°C\t|BAD|");
                    Writeprotocol("CAL", "Test AI1(-6,4°C)\tDev. pieces: " + teplota6 + "°C", "BAD");
                    node.BackColor = Color.Red;
                    ShowError("Test AI1 (-6,4°C)\tDev. pieces: " + teplota6 + "\tDev. pieces: " + teplota6 + "°C\t |BAD|");
                }
            }
            node.Checked = false;
        }

        /// <summary>
        /// Interactive knob check. It takes baselines of register 11 and of bit 0x0004 of register
        /// 10 on unit 1, pulses the lamp and shows a modeless prompt. It then waits first for
        /// register 11 to change and then for the bit to change, polling every 500 ms. A
        /// FormStart.returnvalue of 1 seen in either loop records a failure and returns.
        /// </summary>
        private void TestKnob(TreeNode node)
        {
            MODBUS.MaskWriteFunction(1, 22, 0xFF00, 0, TbLog);
            Thread.Sleep(500);
            MODBUS.ReadFunction(1, 11, TbLog, ref values);
            // knobBZ and knob start from the same reading, so the first loop runs at least once.
            // Both are the raw value divided by 100, so they stay exactly equal until the register
            // changes.
            double knobBZ = Convert.ToDouble(values[0]) / 100;
            double knob = Convert.ToDouble(values[0]) / 100;
            MODBUS.ReadFunction(1, 10, TbLog, ref values);

            ushort knobnepovolenBZ = (ushort)(values[0] & 0x0004);
            ushort knobnepovolen = (ushort)(values[0] & 0x0004); ;

            Writelog("Test knob. Stlačit - otočit - povolit...");
            MODBUS.WriteFunction(2, 11, 3840, TbLog);   //zelená
            Thread.Sleep(200); //ok

            MODBUS.WriteFunction(2, 11, 0, TbLog);
            FormWhatDoNext WhatDoNext1 = new FormWhatDoNext("Proveďte test knobu na fixtuře:\r\n Stlačit => Otočit => Povolit", "Nefunguje", "", "", "", Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow,"");
                WhatDoNext1.Show();

                while (knobBZ == knob)
                {
                    MODBUS.ReadFunction(1, 11, TbLog, ref values);
                    knob = Convert.ToDouble(values[0]) / 100;

                    Thread.Sleep(500);
                    Application.DoEvents();
                    // The prompt is modeless, so its answer can only be seen here through
                    // DoEvents. Each round reads FormStart.returnvalue instead of waiting for the
                    // dialog to close.
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            {
                                Writelog("Test KNOB: ERROR");
                                Writeprotocol("KNOB", "Knob test", "ERROR");
                                node.Checked = false;
                                node.BackColor = Color.Red;
                                ShowError("Knob test - ERROR");
                                return;
                            }
                    }

                }
                while (knobnepovolenBZ == knobnepovolen)
                {
                    MODBUS.ReadFunction(1, 10, TbLog, ref values);
                    knobnepovolen = (ushort)(values[0] & 0x0004);

                    Thread.Sleep(500);
                    Application.DoEvents();
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            {
                                Writelog("Test KNOB: ERROR");
                                Writeprotocol("KNOB", "Knob test", "ERROR");
                                node.Checked = false;
                                node.BackColor = Color.Red;
                                ShowError("Knob test - ERROR");
                                return;
                            }
                    }

                }
                WhatDoNext1.Close();
                Writelog("Test knob: OK");
                Writeprotocol("KNOB", "Knob test", "OK");
                node.Checked = false;
                node.BackColor = Color.LightGreen;

        }

        /// <summary>
        /// Writes 1 to register 222 of unit 1, keeps the value of register 206 as a baseline and
        /// polls it once a second until it differs. A FormStart.returnvalue of 1 seen during
        /// polling fails the test instead.
        /// </summary>
        private void TestPIR(TreeNode node)
        {
            MODBUS.WriteFunction(1, 222, 1, TbLog);
            MODBUS.ReadFunction(1, 206, TbLog, ref values);
            ushort PIRBZ = values[0];
            ushort PIR = values[0];

            MODBUS.WriteFunction(2, 11, 3840, TbLog);   //zelená
            Thread.Sleep(200); //ok

            MODBUS.WriteFunction(2, 11, 0, TbLog);
            FormWhatDoNext WhatDoNext1 = new FormWhatDoNext("Proveďte aktivaci PIR:\r\n (pohybem ruky nad čidlem)", "Nefunguje", "", "", "", Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, Color.Orange,"");
            WhatDoNext1.Show();
            WhatDoNext1.Refresh();

            while (PIRBZ == PIR)
            {
                MODBUS.ReadFunction(1, 206, TbLog, ref values);
                PIR = values[0];

                Thread.Sleep(1000);
                Application.DoEvents();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        {
                            Writelog("Test PIR: ERROR");
                            Writeprotocol("PIR", "PIR test", "ERROR");
                            node.Checked = false;
                            node.BackColor = Color.Red;
                            ShowError("PIR test - ERROR");
                            return;
                        }
                }
            }
            WhatDoNext1.Close();
            Writelog("Test PIR: OK");
            Writeprotocol("PIR", "PIR test", "OK");
            node.Checked = false;
            node.BackColor = Color.LightGreen;

        }
        /// <summary>
        /// Sets bit 1 of register 1005 on unit 1 for the operator to inspect, shows the reference
        /// picture in a modal dialog, and clears the bit again after any answer. Only choice 1
        /// passes; 3 and every other value fail.
        /// </summary>
        private void TestLCD(TreeNode node)
        {
            Writelog("Rozsvícení všech symbolů.");
            MODBUS.MaskWriteFunction(1, 1005, 1, 1, TbLog);
            Writelog("Test LCD. Kontrola všech symbolů dle obrázku...");

            // Picture folders group products by thousands. Module id 12345 gives 12345 / 1000 = 12
            // in integer division, hence folder 12000, and the path continues with PN12345. Ids
            // above 32767 overflow Convert.ToInt16 and throw.
            int idskupiny = (Convert.ToInt16(FormStart.moduleID) / 1000) * 1000;
            string imagepath = "L:\\WORK-Elektro\\ISO\\VYROBKY\\"+ idskupiny+"\\PN" + FormStart.moduleID + "\\automat\\display\\display.png";
            Writelog(imagepath);
            // A missing picture only produces a warning. The dialog still opens, with the path
            // that was not found.
            if (!System.IO.File.Exists(imagepath))
            {
                MessageBox.Show("Nebyl nalezen obrázek:\r\n" + imagepath,"Pozor", MessageBoxButtons.OK,
        MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
                

            MODBUS.WriteFunction(2, 11, 3840, TbLog);   //zelená
            Thread.Sleep(200); //ok

            MODBUS.WriteFunction(2, 11, 0, TbLog);
            FormWhatDoNext WhatDoNext1 = new FormWhatDoNext("Kontrola všech symbolů dle obrázku...", "Symboly OK", "", "Symboly ERROR", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, imagepath);
            WhatDoNext1.ShowDialog();

            switch (FormStart.returnvalue)
            {

                case 1:
                    {
                        Writelog("Test LCD: OK");
                        Writeprotocol("LCD", "LCD test", "OK");
                        node.Checked = false;
                        node.BackColor = Color.LightGreen;
                        break;
                    }
                case 3:
                    {
                        Writelog("Test LCD: ERROR");
                        Writeprotocol("LCD", "LCD test", "ERROR");
                        node.Checked = false;
                        node.BackColor = Color.Red;
                        ShowError("Test LCD  - ERROR");
                        break;
                    }
                default:
                    {
                        Writelog("Test LCD: ERROR");
                        Writeprotocol("LCD", "LCD test", "ERROR");
                        node.Checked = false;
                        node.BackColor = Color.Red;
                        ShowError("Test LCD  - ERROR");
                        break;
                    }
            }
            MODBUS.MaskWriteFunction(1, 1005, 1, 0, TbLog);
        }

        /// <summary>
        /// Switches the backlight on with mask writes to register 209 (bits 0x0006) and to
        /// registers 210 and 211 (value 100) on unit 1, then asks the operator. Choice 1 passes and
        /// any other answer fails. The clearing write at the end covers the low four bits of
        /// register 209, two more than were set.
        /// </summary>
        private void TestBacklight(TreeNode node)
        {
            Writelog("Rozsvícení podsvitu.");
            MODBUS.MaskWriteFunction(1, 209, 0x0006, 0x0006, TbLog);
            MODBUS.MaskWriteFunction(1, 210, 100, 100, TbLog);
            MODBUS.MaskWriteFunction(1, 211, 100, 100, TbLog);
            Writelog("Test backlight. Kontrola všech podsvitových LED dle obrázku...");

            MODBUS.WriteFunction(2, 11, 3840, TbLog);   //zelená
            Thread.Sleep(200); //ok

            MODBUS.WriteFunction(2, 11, 0, TbLog);
            
            
            FormWhatDoNext WhatDoNext1 = new FormWhatDoNext("Kontrola podsvitu LCD a KNOBU...", "Podsvit OK", "", "Podsvit ERROR", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
            WhatDoNext1.ShowDialog();

            switch (FormStart.returnvalue)
            {

                case 1:
                    {
                        Writelog("Test BACKLIGHT: OK");
                        Writeprotocol("BACKLIGHT", "BACKLIGHT test", "OK");
                        node.Checked = false;
                        node.BackColor = Color.LightGreen;
                        break;
                    }
                case 3:
                    {
                        Writelog("Test BACKLIGHT: ERROR");
                        Writeprotocol("BACKLIGHT", "BACKLIGHT test", "ERROR");
                        node.Checked = false;
                        node.BackColor = Color.Red;
                        ShowError("Test BACKLIGHT  - ERROR");
                        break;
                    }
                default:
                    {
                        Writelog("Test BACKLIGHT: ERROR");
                        Writeprotocol("BACKLIGHT", "BACKLIGHT test", "ERROR");
                        node.Checked = false;
                        node.BackColor = Color.Red;
                        ShowError("Test BACKLIGHT  - ERROR");
                        break;
                    }
            }

            Writelog("Zhasnutí podsvitu.");
            MODBUS.MaskWriteFunction(1, 209, 0x000F, 0, TbLog);
        }

        /// <summary>
        /// Reads register 17 on unit 1 as unsigned hundredths. Raw 2350 gives 23.5 °C, which passes
        /// the open range 10 to 40.
        /// </summary>
        private void TestTemperature(TreeNode node)
            
        {
            MODBUS.ReadFunction(1, 17, TbLog, ref values);
            double temp = Convert.ToDouble(values[0]) / 100;
            if (temp > 10 && temp < 40)
            {
                Writelog("Test temperature: " + temp + "°C OK");
                Writeprotocol("TEMP", "Test temperature: " + temp + "°C", "OK");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test temperature: " + temp + "°C ERROR");

                Writeprotocol("TEMP", "Test temperature: " + temp + "°C", "ERROR");
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError("Test Temperature " + temp + "°C - ERROR");
            }
        }

        /// <summary>
        /// Same scaling for register 19. Raw 4520 gives 45.2 %, which passes the open range 10 to
        /// 80.
        /// </summary>
        private void TestHumidity(TreeNode node)
        {
            MODBUS.ReadFunction(1, 19, TbLog, ref values);
            double humid = Convert.ToDouble(values[0]) / 100;
            if (humid > 10 && humid < 80)
            {
                Writelog("Test humidity: " + humid + "% OK");
                Writeprotocol("HUMID", "Test humidity: " + humid + "%", "OK");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test humidity: " + humid + "% ERROR");
                Writeprotocol("HUMID", "Test humidity: " + humid + "%", "ERROR");
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError("Test humidity " + humid + "% - ERROR");
            }
        }

        /// <summary>
        /// Waits for the CO2 value to become non-zero, then takes up to three readings and passes
        /// on the first one inside the limits.
        /// </summary>
        private void TestCO2(TreeNode node)
        {
            int maxpokusu = 2;
            int pokus = 0;
            Writelog("Wait for CO2 sensor...");
            int timeout = 0;
            // While register 200 reads 0 it is polled once a second for at most 60 rounds, about a
            // minute. When the limit is reached, the test goes on with whatever is read next.
            MODBUS.ReadFunction(1, 200, TbLog, ref values);
            while (values[0] == 0)
            {
                timeout++;
                MODBUS.ReadFunction(1, 200, TbLog, ref values);
                Thread.Sleep(1000);
                if (timeout == 60)
                {
                    break;
                }
            }

            Writelog("Test CO2 limits: 300 - 2000 ppm.");
            double co2;
            // Readings are 1 s apart. pokus goes 0, 1, 2 on misses and the third miss breaks out,
            // so three readings in total. The first reading inside the open range 300 to 2000 ppm
            // passes at once.
            for (;;)
            {
                Thread.Sleep(1000);
                MODBUS.ReadFunction(1, 200, TbLog, ref values);
                co2 = Convert.ToDouble(values[0]);
                
                if (co2 > 300 && co2 < 2000)
                {
                    //Test OK
                    Writelog("Test CO2: " + co2 + "ppm OK");
                    Writeprotocol("Test CO2", co2 + "ppm", "OK");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                    return;
                }
                else
                {
                    //Test nebyl splněn
                    Writelog("Test CO2: " + co2 + "ppm ERROR");
                    if (pokus < maxpokusu)
                    {
                        pokus++;
                    }
                    else
                    {
                        break;
                    }
                }

            }

            // Only the last reading goes into the protocol row and the error text.
            Writeprotocol("Test CO2", co2 + "ppm", "ERROR");
            node.Checked = false;
            node.BackColor = Color.Red;
            ShowError("Test CO2 " + co2 + "ppm - ERROR");

        }

        /// <summary>
        /// Sets DO1 through registers 6 and 7 of unit 1, waits 4 s and expects bit 0 of register 12
        /// on unit 2 to be 1. It then clears the low byte of register 7 and, after another 4 s,
        /// expects the bit to be 0.
        /// </summary>
        private void TestDO1(TreeNode node)
        {
            int pokus = 0;
            // The label sits above both writes, so each retry repeats them and the 4 s wait, plus
            // a 1 s pause. pokus runs 0 to 3 and the fourth miss fails, so there are four attempts
            // in total.
            RETRY:
            MODBUS.MaskWriteFunction(1, 6, 0xFF00, 0, TbLog);
            MODBUS.MaskWriteFunction(1, 7, 0x00FF, 0x0001, TbLog);
            Thread.Sleep(4000);
            MODBUS.ReadFunction(2, 12, TbLog, ref values);
            if ((values[0] & 0x0001) > 0)
            {
                Writelog("Test DO1 ON: OK");
                Writeprotocol("DO1 ON", "Test DO1 ON", "OK");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
            }
            else
            {
                if (pokus < 3)
                {
                    pokus++;
                    Thread.Sleep(1000);
                    Writelog("Test DO1 ON: ERROR - znovu");
                    goto RETRY;
                }
                else
                {
                    Writelog("Test DO1 ON: ERROR");
                    Writeprotocol("DO1 ON", "Test DO1 ON", "ERROR");
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    ShowError("Test DO1 ON");
                }
            }

            // The off phase runs once, without retries, whatever the on phase found.
            MODBUS.MaskWriteFunction(1, 7, 0x00FF, 0, TbLog);  
            Thread.Sleep(4000);
            MODBUS.ReadFunction(2, 12, TbLog, ref values);
            if ((values[0] & 0x0001) == 0)
            {
                Writelog("Test DO1 OFF: OK");
                Writeprotocol("DO1 OFF", "Test DO1 OFF", "OK");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test DO1 OFF: ERROR");
                Writeprotocol("DO1 OFF", "Test DO1 OFF", "ERROR");
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError("Test DO1 OFF");
            }
        }

        /// <summary>
        /// Same two-phase pattern as TestDO1 with value 2 in register 7, 3 s waits and no retries.
        /// </summary>
        private void TestDO2(TreeNode node)
        {
            MODBUS.MaskWriteFunction(1, 6, 0xFF00, 0, TbLog);
            MODBUS.MaskWriteFunction(1, 7, 0x00FF, 0x0002, TbLog);
            Thread.Sleep(3000);
            MODBUS.ReadFunction(2, 12, TbLog, ref values);
            if ((values[0] & 0x0004) > 0)
            {
                Writelog("Test D02 ON: OK");
                Writeprotocol("D02 ON", "Test D02 ON", "OK");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test D02 ON: ERROR");
                Writeprotocol("D02 ON", "Test D02 ON", "ERROR");
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError("Test DO2 ON");
            }
            MODBUS.MaskWriteFunction(1, 7, 0x00FF, 0, TbLog);
            Thread.Sleep(3000);
            MODBUS.ReadFunction(2, 12, TbLog, ref values);
            if ((values[0] & 0x0002) == 0)
            {
                Writelog("Test D02 OFF: OK");
                Writeprotocol("D02 OFF", "Test D02 OFF", "OK");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test D02 OFF: ERROR");
                Writeprotocol("D02 OFF", "Test D02 OFF", "ERROR");
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError("Test DO2 OFF");
            }
        }

        /// <summary>
        /// Reads register 21 on unit 1 and judges two things: communication by MODBUS.readerror,
        /// and the value divided by 100 against the open range 18 to 30. ToString("00.00") pads the
        /// value, so 5.3 shows as 05.30. The node ends with the colour set by the second check.
        /// </summary>
        private void TestUC(TreeNode node)
        {
            MODBUS.ReadFunction(1, 21, TbLog, ref values);
            double teplota4 = values[0];
            double teplota = teplota4 / 100;

            if (!(MODBUS.readerror))
            {
                Writelog("Test UC - communication - OK");
                Writeprotocol("UC", "UC - communication", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test UC - communication - ERROR");
                Writeprotocol("UC", "UC - communication", "ERROR");
                node.BackColor = Color.Red;
                ShowError("Test UC - communication - ERROR");
            }

            if (teplota > 18 && teplota < 30)
            {
                Writelog("Test UC - temperature: " + teplota.ToString("00.00") + " - OK");
                Writeprotocol("UC", "UC - temperature: " + teplota.ToString("00.00"), "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test UC - temperature: " + teplota.ToString("00.00") + " - ERROR");
                Writeprotocol("UC", "UC - temperature: " + teplota.ToString("00.00"), "ERROR");
                node.BackColor = Color.Red;
                ShowError("Test UC - temperature: " + teplota.ToString("00.00") + " - ERROR");
            }
            node.Checked = false;
        }

        /// <summary>
        /// Writes the PC's local time to registers 77 to 80 of unit 1 as packed BCD. Each write is
        /// preceded by setting bit 1 of register 3 and followed by a 300 ms pause. The four
        /// registers are then read back and the decoded time is logged. The packed words stay in
        /// RTCvalue1 to RTCvalue4 for TestRTC.
        /// </summary>
        private void SetRTC(TreeNode node)
        {
            // Day numbers run from 1 for Monday to 7 for Sunday and go into the high byte of
            // register 78.
            int den = 1;
            if (DateTime.Now.DayOfWeek.ToString() == "Monday")
            {
                den = 1;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Tuesday")
            {
                den = 2;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Wednesday")
            {
                den = 3;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Thursday")
            {
                den = 4;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Friday")
            {
                den = 5;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Saturday")
            {
                den = 6;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Sunday")
            {
                den = 7;
            }

            // Minute and second as four BCD digits, plus one. At 37 min 52 s this gives 0x3752 + 1
            // = 0x3753, so the register holds 53 s.
            RTCvalue1 = ((DateTime.Now.Minute / 10 << 12) + ((DateTime.Now.Minute % 10) << 8) + (DateTime.Now.Second / 10 << 4) + (DateTime.Now.Second % 10) + 1);
            MODBUS.MaskWriteFunction(1, 3, 0x0001, 1, TbLog);
            Thread.Sleep(100);
            MODBUS.WriteFunction(1, 77, (UInt16)RTCvalue1, TbLog);
            Thread.Sleep(300);

            // Day of week in the high byte and hour in BCD in the low byte. Wednesday at 14 h
            // gives (3 << 8) + 0x14 = 0x0314.
            RTCvalue2 = (((den << 8) + ((DateTime.Now.Hour / 10 << 4) + (DateTime.Now.Hour % 10))));
            MODBUS.MaskWriteFunction(1, 3, 0x0001, 1, TbLog);
            Thread.Sleep(100);
            MODBUS.WriteFunction(1, 78, (UInt16)RTCvalue2, TbLog);
            Thread.Sleep(300);

            // Month in the high byte and day of month in the low byte, each as two BCD digits.
            RTCvalue3 = (((DateTime.Now.Month / 10 << 12) + ((DateTime.Now.Month % 10) << 8) + ((((DateTime.Now.Day / 10) << 4) + (DateTime.Now.Day % 10)))));
            MODBUS.MaskWriteFunction(1, 3, 0x0001, 1, TbLog);
            Thread.Sleep(100);
            MODBUS.WriteFunction(1, 79, (UInt16)RTCvalue3, TbLog);
            Thread.Sleep(300);


            // Year minus 2000 as two BCD digits, so the register covers only years 2000 to 2099.
            RTCvalue4 = (((((DateTime.Now.Year - 2000) / 10) << 4) + (DateTime.Now.Year - 2000) % 10));
            MODBUS.MaskWriteFunction(1, 3, 0x0001, 1, TbLog);
            Thread.Sleep(100);
            MODBUS.WriteFunction(1, 80, (UInt16)RTCvalue4, TbLog);
            Thread.Sleep(300);

            treeView1.Nodes[1].BackColor = Color.LightGreen;
            treeView1.Refresh();

            string strSecond = "";
            string strMinute = "";
            string strHour = "";
            string strDenString = "";
            MODBUS.ReadFunction(1, 77, TbLog, ref values);
            // Decoding reverses the packing: the low nibble is the units and the next nibble the
            // tens. 0x3753 reads back as 53 seconds and 37 minutes.
            double secpom = ((values[0] & 0x000F) >> 0) + ((values[0] & 0x00F0) >> 4) * 10;
            strSecond = secpom.ToString().PadLeft(2, '0');
            double minpom = ((values[0] & 0x0F00) >> 8) + ((values[0] & 0xF000) >> 12) * 10;
            strMinute = minpom.ToString().PadLeft(2, '0'); 

            MODBUS.ReadFunction(1, 78, TbLog, ref values);
            double hpom = ((values[0] & 0x000F) >> 0) + ((values[0] & 0x00F0) >> 4) * 10;
            strHour = hpom.ToString().PadLeft(2, '0');

            // The day of week is taken from register 78's high byte before the next read
            // overwrites values[0].
            double denpom = ((values[0] & 0x0F00) >> 8) + ((values[0] & 0xF000) >> 12) * 10;
            MODBUS.ReadFunction(1, 79, TbLog, ref values);
            double dpom = ((values[0] & 0x000F) >> 0) + ((values[0] & 0x00F0) >> 4) * 10;
            double mpom = ((values[0] & 0x0F00) >> 8) + ((values[0] & 0xF000) >> 12) * 10;
            MODBUS.ReadFunction(1, 80, TbLog, ref values);
            double ypom = ((values[0] & 0x000F) >> 0) + ((values[0] & 0x00F0) >> 4) * 10;

            if (denpom == 1) { strDenString = "Monday"; }
            else if (denpom == 2) { strDenString = "Tuesday"; }
            else if (denpom == 3) { strDenString = "Wednesday"; }
            else if (denpom == 4) { strDenString = "Thursday"; }
            else if (denpom == 5) { strDenString = "Friday"; }
            else if (denpom == 6) { strDenString = "Saturday"; }
            else if (denpom == 7) { strDenString = "Sunday"; }

            Writelog("Set RTC " + Convert.ToString(strHour + ":" + strMinute + ":" + strSecond + " " + strDenString + " ") + Convert.ToString(dpom + "." + mpom + ".") + Convert.ToString(2000 + ypom));
         
            node.Checked = false;
            node.BackColor = Color.LightGreen;

        }
        /// <summary>
        /// Reads registers 77 to 80 once each into locals. It compares seconds and minutes with the
        /// PC clock, and the two date words with RTCvalue3 and RTCvalue4 from SetRTC. It passes
        /// when the seconds differ by more than 0 and less than 10, the minutes by less than 2, and
        /// both date words match exactly.
        /// </summary>
        private void TestRTC(TreeNode node)
        {
            MODBUS.ReadFunction(1, 77, TbLog, ref values);
            UInt16 x1 = values[0];
            MODBUS.ReadFunction(1, 78, TbLog, ref values);
            UInt16 x2 = values[0];
            MODBUS.ReadFunction(1, 79, TbLog, ref values);
            UInt16 x3 = values[0];
            MODBUS.ReadFunction(1, 80, TbLog, ref values);
            UInt16 x4 = values[0];

            string strSecond = "";
            string strDay = "";
            string strMonth = "";
            string strDenString = "";
            double secpom = ((x1 & 0x000F) >> 0) + ((x1 & 0x00F0) >> 4) * 10;
            strSecond = string.Format("%02d", secpom);
            strSecond = secpom.ToString().PadLeft(2, '0');
            strMonth = (((x1 & 0x0F00) >> 8) + ((x1 & 0xF000) >> 12) * 10).ToString().PadLeft(2, '0'); ;
            strDay = ((((x2 & 0x000F) >> 0) + ((x2 & 0x00F0) >> 4) * 10)).ToString().PadLeft(2, '0');
            double denpom = ((x2 & 0x0F00) >> 8) + ((x2 & 0xF000) >> 12) * 10;
            double dpom = ((x3 & 0x000F) >> 0) + ((x3 & 0x00F0) >> 4) * 10;
            double mpom = ((x3 & 0x0F00) >> 8) + ((x3 & 0xF000) >> 12) * 10;
            double ypom = ((x4 & 0x000F) >> 0) + ((x4 & 0x00F0) >> 4) * 10;

            if (denpom == 1) {  strDenString = "Monday"; }
            else if (denpom == 2) { strDenString = "Tuesday"; }
            else if (denpom == 3) { strDenString = "Wednesday"; }
            else if (denpom == 4) { strDenString = "Thursday"; }
            else if (denpom == 5) { strDenString = "Friday"; }
            else if (denpom == 6) { strDenString = "Saturday"; }
            else if (denpom == 7) { strDenString = "Sunday"; }

            double secawordreceived = (((x1 & 0x000F) >> 0) + ((x1 & 0x00F0) >> 4) * 10);
            double secnow = Convert.ToDouble(DateTime.Now.Second);
            // Both differences are absolute values of a plain subtraction, with no wrap-around at
            // 60. An RTC second of 58 against a PC second of 3 gives 55.
            double secdifference = Math.Abs(secawordreceived - secnow);

            double minawordreceived = (((x1 & 0x0F00) >> 8) + ((x1 & 0xF000) >> 12) * 10);
            double minnow = Convert.ToDouble(DateTime.Now.Minute);
            double mindifference = Math.Abs(minawordreceived - minnow);

            Writelog("Sekundy RTC: "  + secawordreceived);
            Writelog("Sekundy NOW: " + secnow);
            Writelog("Rozdil sec casu: " + secdifference);

            Writelog("Minuty RTC: " + minawordreceived);
            Writelog("Minuty NOW: " + minnow);
            Writelog("Rozdil min casu: " + mindifference);


            if ((secdifference > 0 && secdifference < 10) && (mindifference >= 0 && mindifference < 2) && (x3 == RTCvalue3) && (x4 == RTCvalue4))
            {
                Writelog("Test RTC " + Convert.ToString(strDay + ":" + strMonth + ":" + strSecond + " " + strDenString + " ") + Convert.ToString(dpom + "." + mpom + ".") + Convert.ToString(2000 + ypom) + "\t|OK|");
                Writeprotocol("Test RTC ", "RTC set:" + Convert.ToString(strDay + ":" + strMonth + ":" + strSecond + " " + strDenString + " ") + Convert.ToString(dpom + "." + mpom + ".") + Convert.ToString(2000 + ypom), "OK");
                treeView1.Nodes[5].BackColor = Color.LightGreen;
                treeView1.Refresh();
            }
            else
            {
                Writelog("Test RTC " + Convert.ToString(strDay + ":" + strMonth + ":" + strSecond + " " + strDenString + " ") + Convert.ToString(dpom + "." + mpom + ".") + Convert.ToString(2000 + ypom) + "\t|BAD|");
                Writeprotocol("Test RTC ", "RTC set:" + Convert.ToString(strDay + ":" + strMonth + ":" + strSecond + " " + strDenString + " ") + Convert.ToString(dpom + "." + mpom + ".") + Convert.ToString(2000 + ypom), "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST RTC - ERROR");
            }
            node.Checked = false;
        }

        /// <summary>
        /// Makes sure the board has no address recorded on the server, then fetches the address
        /// assigned to this order item and writes it into the board. If the board already has one,
        /// the operator can release it (Yes) or stop the step through ShowError (No).
        /// </summary>
        private void SetAddress(TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[1].Split(';');
            if (rozdelenaradka[4] != "0")
            {
                DialogResult dialog = MessageBox.Show("DPS již obsahuje přiřazenou adresu: " + rozdelenaradka[5] + "\r\n Uvolnit adresu z DPS?", "Uvolnit adresu z DPS?", MessageBoxButtons.YesNo);
                if (dialog == DialogResult.Yes)
                {
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(';');
                    Writelog("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber);
                    Writelog(datafromserver[0]);

                    // The release counts as accepted when the first field of the reply contains
                    // "ok" in any letter case. Otherwise ShowError is called, but the step still
                    // goes on to fetch and write the new address.
                    if (rozdelenaradka[0].ToLower().Contains("ok"))
                    {
                        Writelog("Smazání přiřazené adresy: " + rozdelenaradka[0]);
                        node.BackColor = Color.LightGray;
                    }
                    else
                    {
                        Writelog("Smazání přiřazené adresy neproběhlo. " + rozdelenaradka[0]);
                        ShowError("Smazání přiřazené adresy neproběhlo.\r\n" + rozdelenaradka[0]);
                    }
                }
                else
                {
                    ShowError("DPS již obsahuje přiřazenou adresu!" + rozdelenaradka[5]);
                    goto konec;
                }
            }


            datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=adresa&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(';');

            // A first field of "false" means the order item has no address. ADDRESSid becomes "0",
            // ADDRESSvalue becomes "default", and nothing is written to the board.
            if (rozdelenaradka[0] == "false")
            {
                ADDRESSid = "0";
                ADDRESSvalue = "default";
                Writelog("Set address: default");
                node.BackColor = Color.LightGray;
            }
            else
            {
                rozdelenaradka = datafromserver[1].Split(';');
            
                ADDRESSid = rozdelenaradka[0];
                ADDRESSvalue = rozdelenaradka[1];

                // Bit 1 of register 3 on unit 1 is set, with a 1 s pause, before the address
                // write, the same step SetRTC takes before each RTC write.
                MODBUS.MaskWriteFunction(1, 3, 0x0001, 1, TbLog);
                Thread.Sleep(1000);

                // The value must be a decimal number from 0 to 65535, otherwise Convert.ToUInt16
                // throws and the session ends in Start's catch. It is then written to register 4
                // with mask 255.
                UInt16 pom = Convert.ToUInt16(ADDRESSvalue);
                MODBUS.MaskWriteFunction(1, 4, 255, pom, TbLog);
                Thread.Sleep(1000);
                Writelog("Now set address: " + ADDRESSvalue + " " + rozdelenaradka[2]);
                Writeprotocol("ADDRESS", "Set address: " + ADDRESSvalue + " " + rozdelenaradka[2], "OK");
                node.BackColor = Color.LightGreen;
            }
            // Declining the release jumps here and skips the address fetch. Every path ends with
            // the node unchecked.
            konec:
            node.Checked = false;
        }


        /// <summary>
        /// Writes the order item's parameter file to the board one "register;value" line at a time,
        /// then sets bit 1 of register 3 and writes the last parameter once more. Any exception
        /// lands in the catch, which records ERROR and calls ShowError. This includes a parse error
        /// and running out of retries.
        /// </summary>
        private void UploadParametrizace(TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=parametrizacni_soubor&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            UInt16 paramregister = 0;
            UInt16 paramvalue = 0;
            int pocetpokusu = 0;
            int pocetpokusupriww = 0;
            try
            {
                if (datafromserver[0] != "false")
                {
                    // The logged count is the number of reply lines, so any trailing empty line is
                    // counted too.
                    Writelog("Počet parametrů: " + datafromserver.Length);
                    for (UInt16 y = 0; y < datafromserver.Length; y++)
                    {


                        // Every line must have a second field. A line without ';' throws
                        // IndexOutOfRangeException and ends the upload in the catch. Tabs in the
                        // value are removed.
                        string [] pom = datafromserver[y].Split(';');
                        pom[1] = pom[1].Replace("\t", "");

                        // Register numbers in the file are one lower than the register written, so
                        // "99;0x1F" writes register 100.
                        paramregister =  Convert.ToUInt16(Convert.ToInt16(pom[0]) + 1);

                        // Values with "0x" are read as hexadecimal and all others as decimal.
                        // "0x1F" gives 31, logged as 31(0x1F); "1200" gives 1200, logged as
                        // 1200(0x4B0).
                        if (pom[1].Contains("0x"))
                        {
                            paramvalue = Convert.ToUInt16(pom[1].Replace("0x", ""), 16);
                        }
                        else
                        {
                            paramvalue = Convert.ToUInt16(pom[1], 10);
                        }
                        for (;;)
                        {
                            MODBUS.WriteFunction(1, paramregister, paramvalue, TbLog);
                            if (MODBUS.writeerror == true)
                            {
                                Writelog("Parametrizace - REG: " + paramregister + " VALUE: " + paramvalue + "(0x" + paramvalue.ToString("X2") + ") - ERROR");
                                Writeprotocol("PARAM", paramregister + " VALUE: " + paramvalue + "(0x" + paramvalue.ToString("X2") + ")", "ERROR");
                                // pocetpokusu is declared once for the whole file. Three failed
                                // writes in total are retried, shared across all parameters, and
                                // the fourth failure throws ArgumentException carrying
                                // MODBUS.modbusStatus.
                                if (pocetpokusu < 3)
                                {
                                    pocetpokusu++;
                                    continue;
                                }
                                else
                                {
                                    throw new ArgumentException(MODBUS.modbusStatus, "Error");

                                }
                            }
                            break;
                        }

                        Writelog("Parametrizace - REG: " + paramregister + " VALUE: " + paramvalue + "(0x" + paramvalue.ToString("X2") + ") - OK");
                        Writeprotocol("PARAM", paramregister + " VALUE: " + paramvalue + "(0x" + paramvalue.ToString("X2") + ")", "OK");
                    
                    }
                    // Finishing loop with its own counter. A failure of either the mask write or
                    // the rewrite of the last parameter restarts both, at most three times, and
                    // then throws.
                    for (;;)
                    {
                        MODBUS.MaskWriteFunction(1, 3, 0x0001, 0x0001, TbLog);
                        if (MODBUS.writeerror == true)
                        {
                            if (pocetpokusupriww < 3)
                            {
                                pocetpokusupriww++;
                                continue;
                            }
                            else
                            {
                                throw new ArgumentException(MODBUS.modbusStatus, "Error");

                            }
                        }
                        else
                        {
                            MODBUS.WriteFunction(1, paramregister, paramvalue, TbLog);
                            if (MODBUS.writeerror == true)
                            {
                                if (pocetpokusupriww < 3)
                                {
                                    pocetpokusupriww++;
                                    continue;
                                }
                                else
                                {
                                    throw new ArgumentException(MODBUS.modbusStatus, "Error");

                                }
                            }   
                            break;
                        }
                    }

                    Writelog(@"Parametrizace: Nahrán parametrizační soubor.");
                    Writeprotocol(@"PARAM:", "Nahrán parametrizační soubor.", "OK");
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writelog(@"Parametrizace: Nebyl nalezen žádný parametrizační soubor.");
                    Writeprotocol(@"PARAM:", "Nebyl nalezen žádný parametrizační soubor", "X");
                    // A reply of "false" means there is no parameter file. The node turns grey
                    // with status "X", and error is not set.
                    node.BackColor = Color.LightGray;
                }
            }
            catch (Exception e)
            {
                Writeprotocol(@"PARAM:", "Chyba při nahrávání parametrizačního souboru!", "ERROR");                
                ShowError("Chyba při nahrávání parametrizačního souboru!\r\n" + e.ToString());
                node.BackColor = Color.Red;
            }
            node.Checked = false;
        }
        /// <summary>
        /// Registers the board on the server only if no step has failed. It sends the serial, the
        /// order item, the address id, the fixture id from the Kazeta setting, the operator and the
        /// FWid list. Success is a first reply line of exactly "OK;" plus the serial. Any other
        /// reply shows a warning and adds a protocol row, and error stays as it was.
        /// </summary>
        private void Evidence(string idvyrobku)
        {
          if (!error)
          {
              Writelog("seznam FWID = " + FWid);
              



                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + ADDRESSid + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru="+FWid, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                {
                    TbProtokol.AppendText(DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n");
                    // The print question appears only while printlabel is true. Choice 1
                    // (Netisknout) sets it false for the rest of this form's life, choice 3 prints
                    // the TESTED label and keeps asking, and any other value also turns asking
                    // off.
                    if (printlabel == true)
                    {
                        FormWhatDoNext WhatDoNext1 = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        WhatDoNext1.ShowDialog();
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                {
                                    printlabel = false;
                                }
                                break;
                            case 3:
                                {
                                    // The label lines hold the fixture name, the product and
                                    // address, and the board name found by FindFWs. The module
                                    // field carries "DPSSN: " plus the serial.
                                    string defect = "Otestovano na: " + FormStart.kazetaNAME;
                                    string defect1 = "PN: " + FormStart.moduleID + " ADR: " + ADDRESSvalue;
                                    string defect2 = DPSmainname;

                                    string user = FormStart.uzivatelJmeno;
                                    string date = DateTime.Now.ToString();
                                    string SN = DPSmainserialnumber;
                                    string module = "DPSSN: " + DPSmainserialnumber;
                                    string ZP = "TESTED";
                                    string printJOBID = "1";
                                    string printer = FormStart.printerNAME;
                                    PrintLabelviamng PRINT = new PrintLabelviamng();
                                    PRINT.Print(defect, defect1, defect2, user, date, SN, module, ZP,printJOBID, printer);
                                    printlabel = true;
                                }
                                break;
                            default:
                                {
                                    printlabel = false;
                                }
                                break;



                        }

                    }
                }
                else
                {
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK,
        MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0] + "\r\n");
                }
          }

        }

        /// <summary>
        /// Resets every node to checked and grey, then unchecks the optional tests the product
        /// lacks, reading one product parameter per feature. Parameter 60 controls node 3 (DI1), 61
        /// node 4 (DO1), 63 node 8 (CO2), 29 nodes 9 and 10 (LCD and backlight), 45 node 11 (knob)
        /// and 126 node 12 (PIR). All other nodes stay checked.
        /// </summary>
        private void FindPeriferie(string idvyrobku)
        {
            foreach (TreeNode node1 in treeView1.Nodes)
            {
                node1.Checked = true;
                node1.BackColor = Color.LightGray;
            }

            treeView1.SelectedNode = null;
            treeView1.Refresh();
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=60", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            Writelog("Počet DI - parametr 60: " + datafromserver[0]);
            // These are substring tests, not numeric ones. A reply of "2" or "12" checks the node,
            // and "0" unchecks it.
            if (datafromserver[0].Contains("1") || datafromserver[0].Contains("2"))//MÁ DI
            {
                treeView1.Nodes[3].Checked = true;
            }
            else
            {
                treeView1.Nodes[3].Checked = false;
            }

            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=61", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Počet DO - parametr 61: " + datafromserver[0]);
            if (datafromserver[0].Contains("1") || datafromserver[0].Contains("2"))//MÁ DO
            {
                treeView1.Nodes[4].Checked = true;
            }
            else
            {
                treeView1.Nodes[4].Checked = false;
            }

            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=63", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Obsahuje CO2 - parametr 63: " + datafromserver[0]);
            if (datafromserver[0].Contains("ano"))//MÁ CO2
            {
                treeView1.Nodes[8].Checked = true;
            }
            else
            {
                treeView1.Nodes[8].Checked = false;
            }


            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=29", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Obsahuje LCD - parametr 29: " + datafromserver[0]);
            // The same reply is tested twice, for "60x60" and for "s podsvitem", so a product can
            // get the LCD test and the backlight test independently.
            if (datafromserver[0].Contains("60x60"))//MÁ LCD
            {
                treeView1.Nodes[9].Checked = true;
            }
            else
            {
                treeView1.Nodes[9].Checked = false;
            }
            if (datafromserver[0].Contains("s podsvitem"))//MÁ PODSVIT
            {
                treeView1.Nodes[10].Checked = true;
            }
            else
            {
                treeView1.Nodes[10].Checked = false;
            }

            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=45", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Obsahuje KNOB - parametr 45: " + datafromserver[0]);
            if (datafromserver[0].Contains("otočný"))//MÁ KNOB
            {
                treeView1.Nodes[11].Checked = true;
            }
            else
            {
                treeView1.Nodes[11].Checked = false;
            }

            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=126", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Obsahuje Sensor PIR - parametr 126: " + datafromserver[0]);
            if (datafromserver[0].Contains("ano"))//MÁ PIR
            {
                treeView1.Nodes[12].Checked = true;
            }
            else
            {
                treeView1.Nodes[12].Checked = false;
            }

        }

        private bool Vhodnadeska(string idvyrobku)
        {
            try
            {
                string[] datakomponenty = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                datakomponenty[0] = "";

                string[] datafw = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                datafw[0] = "";

                string[] uivydane = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + FormStart.qrcode, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                uivydane[0] = "";

                foreach (string radek in datakomponenty)
                {
                    if ( radek != "")
                    {
                        if (radek.Split(';')[0] == uivydane[1].Split(';')[1])
                        {
                            return true;
                        }
                    }

                    
                }

                foreach (string radek in datakomponenty)
                {
                    if (radek != "")
                    {
                        // A message box is shown for each matching component line, so there may be
                        // none or several.
                        if (radek.Split(';')[1] == datafw[1].Split(';')[6])
                        {
                            MessageBox.Show("Musí být použita deska: " + datafw[1].Split(';')[6]);
                        }


                    }    
                }
                return false;
            }
            catch
            {
               return false;
            }
         }
    }
}
