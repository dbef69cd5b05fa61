/*
 * Runs the per-board production test: Start reads the serial, powers the fixture, opens Modbus,
 * waits until a fixture register signals an inserted board and calls Test, which runs each checked
 * tree node's step in node order before Evidence and EndTest report the result and wait for
 * removal. Calls whose first argument is 3 drive fixture relays and sensors; calls with 1 address
 * the board itself. Each failure goes through ShowError, which acts once per run, sets the shared
 * error flag and unchecks all nodes so later steps are skipped. FormStart.returnvalue from the
 * last dialog decides whether Start loops or closes.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Net.NetworkInformation;
using System.Net.Mail;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using RIGOL;
using Modbus_Poll_CS;
using System.Threading;


namespace AutoTester3
{
    public partial class FormC3_RCIO : Form
    {
        delegate void BarCodeEnd();

        /// <summary>
        /// Shared failure flag for the current board. It is reset at the start of Test and set only
        /// by ShowError. Once it is true, further ShowError calls do nothing, Evidence skips the
        /// server registration, and EndTest e-mails the log and shows the failed-board prompt. The
        /// flag also goes to the server with the uploaded protocol and log.
        /// </summary>
        bool error = false;
        /// <summary>
        /// Board serial from the QR dialog, read again on every pass of Start. The ?? fallback
        /// keeps it non-null, and the empty string or "000000" count as a failed scan. It keys
        /// every server query that names the board, the error label and the uploaded protocol and
        /// log.
        /// </summary>
        string DPSmainserialnumber;
        /// <summary>
        /// FWID and FWNAME are reset on each pass of Start and grow in UploadChip by one
        /// comma-terminated entry per successful upload, e.g. ids 12 then 15 give "12,15,".
        /// Evidence sends FWID to the server and puts FWNAME on the label. DPSADDRESS is set by
        /// SetAddress and printed on the label.
        /// </summary>
        string uploadedFWfile, DPSname, DPSADDRESS, FWNAME, FWID;
        /// <summary>
        /// Written by CH1_ReadPower through ref. MinPowerTest first copies the idle reading out of
        /// it and then overwrites it with the difference between the loaded and idle readings.
        /// </summary>
        double power;
        string TESTFW;
        /// <summary>
        /// Line array of the most recent server reply, split on CRLF or LF. Many methods reuse this
        /// one field, so each reads it right after its own SEND, and any later SEND replaces it.
        /// </summary>
        String[] datafromserver;
        /// <summary>
        /// Fields of one reply line split on ';', reused in the same way by FindFWs and SetAddress.
        /// </summary>
        String[] rozdelenaradka;
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        FindSettings findsetting = new FindSettings();
        /// <summary>
        /// One instance of each helper serves the form's whole lifetime. MODBUS is opened on each
        /// pass of Start and closed in Form_FormClosed; RIGOL_DP832A is connected in StartTestRigol
        /// and closed again in EndTest for every board.
        /// </summary>
        RIGOL_DP8xx RIGOL_DP832A = new RIGOL_DP8xx();
        modbus MODBUS = new modbus();
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// One-element buffer that every ReadFunction call fills through ref. Each check and each
        /// polling loop reads values[0] right after its own read, because the next read anywhere in
        /// the form overwrites it.
        /// </summary>
        ushort[] values = new ushort[1];
        /// <summary>
        /// Address id sent to the server by Evidence. It is changed only by SetAddress, which
        /// stores "0" when the server has no address for the order item.
        /// </summary>
        string ADDRESSID = "0";
        /// <summary>
        /// Whether Evidence offers the label dialog after a successful registration. Result 3
        /// prints and keeps it true; result 1 or any other result turns it off, and only that case
        /// 3 assigns true, so once off it stays off for later boards in this window.
        /// </summary>
        bool printlabel = true;
        /// <summary>
        /// Both delays are reset to 2000 and 3000 ms at the entry of each calibration method and
        /// grow by 1000 ms per retry. With maxattemp 3 the fourth and last attempt waits 5000 ms
        /// per calibration step and 6000 ms for settling.
        /// </summary>
        int calibtime = 2000;  // délka doby kalibrace v ms
        int setcalibtime = 3000; // délka doby pro nastavení napětí před kalibrací v ms

        public FormC3_RCIO()
        {
            InitializeComponent();
        }   
               
        /// <summary>
        /// Start runs inside the Load handler on the UI thread and does not return until its loop
        /// ends, so the blocking sleeps and dialogs of the whole test happen here. The DoEvents
        /// calls spread through the steps keep the window painting meanwhile.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }

        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }

        /// <summary>
        /// Closes the Modbus port that Start opens. It is wired to FormClosed in the designer, so
        /// it also runs when Start or the final dialog path calls Close.
        /// </summary>
        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUS.Close();
        }
        private void BarCodeReadEnd()
        {
            if (FormStart.barcode != "" && FormStart.barcode != null)
            {
                if (FormStart.barcode.Length == 6)
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": " + "Serial number: " + FormStart.barcode.ToString() + " " + Environment.NewLine);
                                      
                    string Protokol = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\t" + "R560 " + " " + Environment.NewLine;
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " " + Environment.NewLine);
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " " + Environment.NewLine);
                    TbProtokol.AppendText(Protokol);

                    try
                    {
                        string file = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        string text = TbProtokol.Text;

                        StringBuilder sb = new StringBuilder();

                        using (StreamReader sr = new StreamReader(file))
                        {
                            sb.AppendLine(TbProtokol.Text);
                            sb.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = " + Environment.NewLine);
                            sb.Append(sr.ReadToEnd());
                            sr.Close();
                        }
                        using (StreamWriter sw = new StreamWriter(file))
                        {
                            sw.Write(sb.ToString());
                        }
                    }
                    catch
                    {
                        string path = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StreamWriter sw = new StreamWriter(path);
                        sw.WriteLine(TbProtokol.Text);
                        sw.Close();
                    }
                }
                else
                {
                    string messageBoxText = "Rescan barcode! ";
                    string caption = "Rescan barcode!";
                    MessageBoxButtons button = MessageBoxButtons.OK;
                    DialogResult result = MessageBox.Show(messageBoxText, caption, button);
                    FormBarCode formchbarcode = new FormBarCode(6);
                    formchbarcode.FormClosed += frmBarCode_FormClosed;
                    formchbarcode.Show();
                }
            }
        }
        /// <summary>
        /// Runs the steps for one board. Node indexes follow the order in which the nodes are added
        /// in InitializeComponent, so reordering the tree in the designer changes which step each
        /// index runs. Evidence and EndTest run whether or not a step failed; each step is
        /// responsible for colouring and unchecking its own node.
        /// </summary>
        private void Test()
        {
            // Counted once per board before any check, so runs that fail early are counted too.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);                      //Nastavení servisního počítadla +1
            treeView1.SelectedNode = null;
            error = false;
             
            // Only the ShowError inside this check affects the run: when it fires, every node is
            // unchecked, so none of the steps below run and only Evidence and EndTest follow.
            Vhodnadeska(FormStart.moduleID);                                    // METODA projistotu zkontroluje zda je DPS vhodná 

            // Each block runs only while its node is still checked. A step unchecks its own node
            // and ShowError unchecks all of them, so the blocks after the first failure are
            // skipped. DoEvents after each step lets the tree repaint the new colour.
            if (treeView1.Nodes[0].Checked)                                     //MIN POWER TEST 
            {
                MinPowerTest(treeView1.Nodes[0]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[1].Checked)                                     //EXFW - Main (CSP, UART0, UART1 port) Metoda pro nahrání základního FW
            {
                UploadFWMain(treeView1.Nodes[1]);
                Application.DoEvents();
            }

            if (treeView1.Nodes[2].Checked)                                      //CEU - Inputs (I2C port) Metoda pro nahrání DI, AI FW
            {
                UploadFWInputs(treeView1.Nodes[2]);
                Application.DoEvents();
            }

            #region Konkretni uloha
            // The four calibrations do not rely on each other's settings: each writes its own
            // range to board registers 5 and 6, recalibrates AI1 and ends by writing 0x2 + 0x8 to
            // fixture register 24.
            if (treeView1.Nodes[3].Checked)
            {
                Calibration1600OhmAI(treeView1.Nodes[3]);
                Application.DoEvents();
            }          
            if (treeView1.Nodes[4].Checked)
            {
                Calibration5000OhmAI(treeView1.Nodes[4]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[5].Checked)
            {
                Calibration10VAI(treeView1.Nodes[5]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[6].Checked)
            {
                Calibration20mAAI(treeView1.Nodes[6]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[7].Checked)
            {
                // This step sets the board range itself, with the same value Calibration1600OhmAI
                // writes, and checks the remaining inputs without calibrating them.
                TESTAI2AI8(treeView1.Nodes[7]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[8].Checked)                     
            {
                TestDI(treeView1.Nodes[8]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[9].Checked)
            {
                TestDO(treeView1.Nodes[9]);
                Application.DoEvents();
            }
             
            // Parametrization and SetAddress both write board registers and both set bit 0x0001 of
            // board register 3 along the way; the tree order runs parametrization first.
            if (treeView1.Nodes[10].Checked)                                    //Upload parametrization
            {
                UploadParametrizace(treeView1.Nodes[10]);
                Application.DoEvents();
            }

            if (treeView1.Nodes[11].Checked)                                    //Set address
            {
                SetAddress(treeView1.Nodes[11]);
                Application.DoEvents();
            }
            
            #endregion

            // Evidence returns without doing anything when error is set, so only boards with no
            // ShowError in this run are registered with their firmware ids.
            Evidence(FormStart.moduleID);                                       // METODA POSLEDNÍ TESTU PŘIŘAZENÍ FW K DESCE
            Application.DoEvents();
            // EndTest blocks until the board is removed and the final dialog is answered, and that
            // answer decides the branch Start takes next.
            EndTest();                                                          // METODA KONEC TESTU 
            Application.DoEvents();
        }
        /// <summary>
        /// Drives the operator loop for this window. Jumping to loop starts the next board with a
        /// fresh log, protocol and tree. attemp is declared before the label, so failed supply
        /// checks and empty scans share one counter across passes, and the third such failure
        /// closes the form. Any exception from a step reaches the catch here, which logs it and
        /// leaves the form open with the loop ended.
        /// </summary>
        private void Start()
        {
            int attemp = 0;
            try
            {
                this.Text = FormStart.moduleNAME;
                // Loaded once before the loop label, so the pictures are not reloaded for each
                // board.
                findpic.FIND("automat", splitContainer5.Panel2, this.Name);
            // Each pass clears the firmware lists and FormStart.work, recreates the log and
            // protocol boxes through CREATEPROTOCOLANDLOG, and rechecks every node with a grey
            // background, so every step runs unless it is unchecked before Test starts.
            loop:
                FWID = "";
                FWNAME = "";
                FormStart.work = "";

                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = true;
                    node.BackColor = Color.LightGray;
                }
                // Clearing the selection and refreshing shows the reset colours before the
                // blocking QR dialog opens.
                treeView1.SelectedNode = null;
                treeView1.Refresh();

                KillProcess killprocess = new KillProcess(@"qbp");                              // Kill Silab Process for connection of USB debug adapter
                // Cleared first so a dialog closed without a scan leaves null, which the ?? below
                // turns into the empty string that the serial check rejects.
                FormStart.qrcode = null;                                                        // Vstup vyčištění vstupních hodnot

                // Modal, so the loop does not continue until the dialog closes.
                FormQRCode formqrcode = new FormQRCode(@"Načti DPS");                           // Dotaz na načtení sériového čísla základní DPS
                formqrcode.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode ?? "";

                // PadLeft only affects the logged text, e.g. "1234" is logged as "001234" while
                // the stored serial and the server queries keep "1234".
                Writelog("Načtena základní DPS s číslem " + DPSmainserialnumber.PadLeft(6, '0'));   // Načtení sériového čísla základní DPS
                Writeprotocol("AUT", "Načtena základní DPS s číslem " + DPSmainserialnumber.PadLeft(6, '0'), "OK");


                // A failed supply check jumps back to rescan the board; the message box in
                // StartTestRigol has already told the operator.
                if (StartTestRigol() == false)                                                  // K1) Kontrola připojení zdroje Rigol 
                {
                    if (attemp < 2)
                    {
                        attemp++;
                        goto loop;
                    }
                    else
                    {
                        this.Close();
                        return;
                    }
                }

                // Channel 1 is switched on at 24 V with a 1 A limit, and the one-second wait lets
                // it settle before the Modbus port is opened with the COM port and baud rate from
                // the MasterCOM and MasterBaudrate settings, 8 data bits, no parity and one stop
                // bit.
                RIGOL_DP832A.CH1_SetVoltage(24.0);
                RIGOL_DP832A.CH1_SetCurrent(1.0);
                RIGOL_DP832A.CH1_Set_ON();
                Thread.Sleep(1000);

                MODBUS.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);

                // The serial is checked only after the supply and port are up, so a bad scan still
                // switches channel 1 on before the jump back; "000000" counts as empty.
                if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000")    // K2) Kontrola neprázdné hodnoty DPSSN
                {
                    if (attemp < 2)
                    {
                        attemp++;
                        goto loop;
                    }
                    else
                    {
                        this.Close();
                        return;
                    }
                }
                else
                {

                    // The prompt is shown modelessly so the loop below can poll fixture register
                    // 38 every 200 ms. The wait ends once the reading falls to 100 or below, for
                    // example when a reading of 250 changes to 40.
                    FormWhatDoNext what = new FormWhatDoNext("Vložte DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow, "");             
                    what.Show();
                    MODBUS.ReadFunction(3, 38, TbLog, ref values);
                    while (values[0] > 100)
                    { 
                        MODBUS.ReadFunction(3, 38, TbLog, ref values);
                        Application.DoEvents();
                        Thread.Sleep(200);
                    }
                    what.Close();
                    // Test runs with the prompt closed, and everything after it depends on
                    // FormStart.returnvalue as left by the final dialog of EndTest.
                    Test();
                }
                // Value 1 starts the next board, 2 marks FormStart.work as "mechanical" and
                // closes, 3 clears work and closes, and 4 clears work and lets Start return with
                // the form open. Any other value also just returns.
                if (FormStart.returnvalue == 1)
                {
                    goto loop;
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
            }
            catch (Exception ex)
            {
                // Writes the whole exception text to the log box only; the supply and the port
                // stay as the failing step left them.
                Writelog(ex.ToString());
            }
        }
        /// <summary>
        /// Finishes one board: uploads protocol and log with the error flag, e-mails the log on
        /// failure, releases the fixture and closes the supply connection, then waits for removal
        /// and asks how to continue. The try covers only the reporting part, so an exception there
        /// shows its message, but the removal wait and the final dialog still run.
        /// </summary>
        private void EndTest()
        { 
            FormWhatDoNext what;
            try
            {                
                // Both uploads are keyed by the board serial and carry the error flag, so the
                // server receives the protocol and log of failed boards as well.
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);

                if (error == true)
                {
                    // Only failed runs send the log by e-mail, together with this form's Name.
                    email.SEND(this.Name, TbLog.Text);
                }
                // Writing 0 clears every bit of fixture register 24, undoing all the relay bits
                // the steps set one at a time with MaskWriteFunction.
                MODBUS.WriteFunction(3, (ushort)24, 0, TbLog);                                              // Vypnutí konektoru                
                // The supply connection is closed here and opened again by StartTestRigol on the
                // next pass of Start.
                RIGOL_DP832A.Close();
                Writelog("Odeberte desku... ");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Both prompts are modeless so the poll below can run; only the text and the last
            // colour differ between a failed and a passed board.
            if (error == true)
            {
                what = new FormWhatDoNext("Odeberte špatnou DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Salmon, "");
                what.Show();                
            }
            else
            {               
                what = new FormWhatDoNext("DPS je otestovaná a funkční.\r\nOdeberte otestovanou DPS z fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.LightGreen, "");
                what.Show();               
            }          
            // Mirror of the insertion wait in Start: polls register 38 every 200 ms and ends once
            // the reading reaches 100 or more.
            MODBUS.ReadFunction(3, 38, TbLog, ref values);
            while (values[0] < 100)
            {
                MODBUS.ReadFunction(3, 38, TbLog, ref values);
                Application.DoEvents();
                Thread.Sleep(200);
            }
            what.Close();
            // Modal, so EndTest returns only after the operator answers; Start then reads
            // FormStart.returnvalue to decide how to continue.
            FormWhatDoNext what2 = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            what2.ShowDialog();
        }
        /// <summary>
        /// Reports the first failure of a run and ignores later ones, because error is set at the
        /// end. It writes 0 to fixture register 24, dropping every fixture output before any
        /// further reading in the calling step, and blinks register 29 three times with 3840 (256 *
        /// 15) and 0 in 200 ms steps before asking about an error label.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (error != true)
            { 
                MODBUS.WriteFunction(3, 24, 0, TbLog);
                MODBUS.WriteFunction(3, 29, 256 * 15, TbLog);
                Thread.Sleep(200);
                MODBUS.WriteFunction(3, 29, 0, TbLog);
                Thread.Sleep(200);
                MODBUS.WriteFunction(3, 29, 256 * 15, TbLog);
                Thread.Sleep(200);
                MODBUS.WriteFunction(3, 29, 0, TbLog);
                Thread.Sleep(200);
                MODBUS.WriteFunction(3, 29, 256 * 15, TbLog);
                Thread.Sleep(200);
                MODBUS.WriteFunction(3, 29, 0, TbLog);
                // Modal; only results 1 and 3 are handled, and any other result skips printing
                // just as 3 does.
                FormWhatDoNext printmenu = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                printmenu.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        #region Vytisknout pomocí mngprinteru
                        // Padding to 130 characters keeps both Substring calls in range: "Test FW
                        // error." (14 characters) gives a first label line with that text plus 46
                        // spaces and a second line of 70 spaces, while anything past 130
                        // characters is left off the label.
                        chyba = chyba.PadRight(130, ' ');
                        string CHYBA = "ERROR: ";
                        string CHYBA1 = chyba.Substring(0, 60);
                        string CHYBA2 = chyba.Substring(60, 70);
                        string KONFIG = FormStart.uzivatelJmeno;
                        string DATUM = DateTime.Now.ToString();
                        string VAROBNIC = DPSmainserialnumber;
                        string FW = DPSmainserialnumber;
                        string STATUS = "ERROR";
                        string POCET = "1";
                        string PRINTERNAME = FormStart.printerNAME;

                        PrintLabelviamng printlabel = new PrintLabelviamng();
                        printlabel.Print(CHYBA, CHYBA1, CHYBA2, KONFIG, DATUM, VAROBNIC, FW, STATUS, POCET, PRINTERNAME);
                        #endregion
                        break;
                    case 3:
                        #region netisknout
                        #endregion
                        break;
                }
                // These lines run whatever the operator chose; after printing, chyba holds the
                // padded text, so the protocol and log lines then carry the trailing spaces.
                Writeprotocol("ERROR", chyba, "ERROR");
                Writelog("ERROR " + chyba);
                // Unchecking every node is what stops Test from running the remaining steps; nodes
                // already coloured keep their colour.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }
        }
        /// <summary>
        /// Connects to the supply at the address from the RigolDP832AIP setting on port 5555, reads
        /// its identification and accepts it only when the expected model text is contained. On
        /// success both channels are switched off and set to 1 A and 24 V with 100 ms pauses, so
        /// Start can then switch channel 1 on alone. Any exception, including the one Contains
        /// raises when result stays null, ends in false with the same log line and message box as a
        /// wrong identification.
        /// </summary>
        bool StartTestRigol()
        {
            try
            {
                RIGOL_DP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555, null);
                string result=null;
                RIGOL_DP832A.GetIDN(out result);

                if (result.Contains("RIGOL TECHNOLOGIES,DP832A"))
                {
                    Writelog("Power source RigolDP832 connected!");
                    RIGOL_DP832A.CH1_Set_OFF();
                    Thread.Sleep(100);
                    RIGOL_DP832A.CH1_SetCurrent(1.0);
                    Thread.Sleep(100);
                    RIGOL_DP832A.CH1_SetVoltage(24.0);
                    Thread.Sleep(100);
                    RIGOL_DP832A.CH2_Set_OFF();
                    Thread.Sleep(100);
                    RIGOL_DP832A.CH2_SetCurrent(1.0);
                    Thread.Sleep(100);
                    RIGOL_DP832A.CH2_SetVoltage(24.0);
                    Thread.Sleep(100);
                    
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
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox pb = sender as PictureBox;
            if (pb != null)
            {
                System.Diagnostics.Process.Start(pb.ImageLocation);
            }
        }
        /// <summary>
        /// Appends one line stamped with DateTime.Now in the current culture format. DoEvents and
        /// the second Refresh make the line visible even though the caller usually blocks in
        /// Thread.Sleep right after.
        /// </summary>
        private void Writelog(string message)
        {

            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();

        }
        /// <summary>
        /// Builds a protocol row of fixed width: "fce: message" is padded with spaces to 70
        /// characters before "|Status|". For "PWR" and "Min power (24V DC): 2.5W" the joined text
        /// is 29 characters, so 41 spaces follow; text of 70 characters or more gets no padding and
        /// pushes the status column right.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string textbuducizpracovano = fce + ": " + message;
            int textbuducizpracovano1 = 70 - textbuducizpracovano.Length;
            string PDD = textbuducizpracovano;
            for (int i = 0; i < textbuducizpracovano1; i++)
            {
                PDD = PDD + " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + PDD + "|" + Status + "|" + "\r\n");
            Application.DoEvents();
        }
        private void UploadTestFWMain(string oznaceniprocesoru,TreeNode node)
        {
            MODBUS.MaskWriteFunction(3, 24, 16384, 16384,TbLog);                                            //Připojení adapteru pro nahrávání FW
            Writelog("Programmer adapter connected to processor.");
            Thread.Sleep((1000));
            #region NAHRANI TEST FW
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=69", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);  //Dotaz na název testovacího FW            
            TESTFW = datafromserver[0].Replace(@"\\", @"\");
            Writelog("Test FW: " + TESTFW);
            System.IO.File.Copy(TESTFW, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(TESTFW), true);                         //Kopírování FW do temp

            RenesasE1 rene = new RenesasE1();

            int komplet = Convert.ToInt16(FormStart.moduleID) / 1000 * 1000;
            string zlozkakRPJ = @"L:\WORK-Elektro\ISO\VYROBKY\" + komplet.ToString() + @"\PN" + FormStart.moduleID + @"\automat\fwtest\";
            string[] RPJ = Directory.GetFiles(zlozkakRPJ, "*.rpj", SearchOption.AllDirectories);
            string rpjfilename = RPJ[0];
            Writelog("RPJ file: " + rpjfilename);
            if (rene.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(TESTFW), rpjfilename, oznaceniprocesoru))                         //FW Upload
            {
                node.BackColor = Color.LightGreen;
                Writelog(rene.GetLog());
            }
            else
            {
                node.BackColor = Color.Red;
                Writelog(rene.GetLog());
                ShowError("Test FW error.");
            }
            TbLog.AppendText(DateTime.Now.ToString() + ": " + "Renesas uploading exit code:" + rene.exitcode.ToString() + "\r\n");
            #endregion         
            Writelog("Programmer adapter disconnected ...");
            MODBUS.MaskWriteFunction(3, 24, 16384,0,TbLog);                                                //Odpojení EXT 1
            Writelog("Wait for start module...");
            Thread.Sleep(4000);
        }
        /// <summary>
        /// Programs the main processor. FindFWs reloads FormStart.FW for the module and, when the
        /// server lists no firmware, reports its own error so that nothing else here runs. The
        /// server must then answer OK to the request that releases the board for programming before
        /// the adapter is switched in.
        /// </summary>
        private void UploadFWMain(TreeNode node)
        {
            if(FindFWs(FormStart.moduleID))
            {          
                // The release request is sent with the board serial and the user id, before
                // UploadChip asks the server whether the board is free.
                string[] dataserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("Uvolnit DPS k programování?");
                // A first reply line without OK fails the step through ShowError, and no upload is
                // tried.
                if (dataserver[0].Contains("OK") && dataserver[0]!= null)
                {
                    Writelog("DPS uvolněna k programování." + dataserver[0]);
                    // Bit 0x4000 (16384) of fixture register 24 is set for the upload and cleared
                    // afterwards; one second passes before the upload and four seconds after it
                    // for the module to start.
                    MODBUS.MaskWriteFunction(3, 24, 16384, 16384, TbLog);                                            //Připojení adapteru pro nahrávání FW
                    Writelog("Programmer adapter connected to processor.");
                    Thread.Sleep((1000));
                    // UploadChip matches "U1a" as a substring of each firmware row's board code,
                    // so any row whose code contains it can be programmed here.
                    UploadChip("U1a",node);
                    MODBUS.MaskWriteFunction(3, 24, 16384, 0, TbLog);                                                //Odpojení                     
                    Writelog("Programmer adapter disconnected ...");
                    Writelog("Wait for start module...");
                    Thread.Sleep(4000);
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
        /// <summary>
        /// Programs the inputs processor and then restarts the board with its INIT pin asserted.
        /// Bit 16384 of fixture register 24 is set together with bit 16 for the second adapter
        /// before UploadChip("U7"); afterwards fixture registers 24 and 25 are both zeroed and
        /// three seconds pass before the restart.
        /// </summary>
        private void UploadFWInputs(TreeNode node) 
        {
            if (FindFWs(FormStart.moduleID))
            {
                MODBUS.MaskWriteFunction(3, 24, 16384, 16384, TbLog);           //EXT1 - RESET
                Writelog("Renesas to reset.");
                MODBUS.MaskWriteFunction(3, 24, 16, 16, TbLog);                 //Připojení adpetru pro SILAB
                Writelog("Programmer adapter connected to processor Silab.");
                Thread.Sleep((2000));
                UploadChip("U7",node);
                MODBUS.WriteFunction(3, 24, 0, TbLog);                          //Vypnutí  INIT pinu a adapteru
                MODBUS.WriteFunction(3, 25, 0, TbLog);
                Thread.Sleep(3000);                                      
                // INIT is asserted on bit 0x0001 of register 25 before register 24 is written:
                // mask 8 + 4 + 2 + 1 = 0x0F with value 8 + 2 = 0x0A sets the bits worth 8 and 2
                // and clears those worth 4 and 1. The pin is released after two seconds; the
                // calibrations later check bit 0x0100 of board register 3 for INIT mode.
                MODBUS.MaskWriteFunction(3, 25, 1, 1, TbLog);                   //INIT PIN
                MODBUS.MaskWriteFunction(3, 24, 8 + 4 + 2 + 1, 8 + 2, TbLog);   //Connect to 24VAC
                Writelog("Connect on 24 AC with INIT");                                  
                Thread.Sleep(2000);                                             //INIT 
                MODBUS.MaskWriteFunction(3, 25, 1, 0, TbLog);                   //Odpojení INIT pinu
                Writelog("INIT shut down. ");
                Thread.Sleep(1000);
                  

                treeView1.Refresh();
                Application.DoEvents();
            }
        }
        /// <summary>
        /// Programs the firmware rows whose board code contains the given designator and whose
        /// processor text contains a known processor type. For each match it checks with the server
        /// that the board is free, offers a release on error;2 and error;3, fails on other error
        /// replies, and then calls the processor's programming method by reflection. attemp is
        /// shared by all matches, so after three failed runs any further failure ends immediately.
        /// </summary>
        private void UploadChip(string oznaceninaDPS,TreeNode node)
        {
            int attemp = 0;

            // FormStart.FW comes from the most recent FindFWs call, which is why UploadFWMain and
            // UploadFWInputs each reload it before calling here.
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int a = 0; a < FormStart.PROCESORTYPE.GetLength(0); a++)
                {
                    // A row qualifies when FW[i, 1] contains PROCESORTYPE[a, 0] and FW[i, 0]
                    // contains the designator; e.g. designator "U7" matches a board code of "U7"
                    // and also one of "U7b".
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[a, 0]))
                    {
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                        {
                            string method = FormStart.PROCESORTYPE[a, 1];
                            // An empty method name leaves the processor-type loop with a message
                            // box only; ShowError is not called, and later firmware rows are still
                            // examined.
                            if (method == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                break;
                            }
                            else
                            {
                                // With an empty serial nothing is sent or uploaded for this row,
                                // and the processor-type loop moves on.
                                if (DPSmainserialnumber != "" && DPSmainserialnumber != null)
                                {
                            
                                    // FormStart.FW[i, 5] is sent as the board-record id; any first
                                    // reply line without "error;" lets the upload go ahead.
                                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + FormStart.FW[i, 5], "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                    Writelog("je_dps_volna_k_programovani & vyrobni_cislo_dps = " + DPSmainserialnumber + " & id_zamestnance = " + FormStart.UzivatelID + " & id_osazene_desky = " + FormStart.FW[i, 5]);
                                    Writelog(datafromserver[0]);
                                    Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
                                    // Codes are tested as substrings in this order, and the final
                                    // "error;" branch catches any code not listed. Each failing
                                    // branch calls ShowError and leaves the processor-type loop
                                    // without uploading.
                                    if (datafromserver[0].Contains("error;1"))
                                    {
                                        ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                        break;
                                    }
                                    else if (datafromserver[0].Contains("error;2"))
                                    {
                                        // On Yes the board is released and, if the release reply
                                        // contains OK, execution falls through to the upload; on
                                        // No the step fails with the server text.
                                        DialogResult msg = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                        
                                        if (msg == DialogResult.Yes)
                                        {
                                            string[] dataserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                            if (dataserver[0].Contains("OK") && dataserver[0] != null) { }
                                            else
                                            {
                                                Writeprotocol("FW", "Desku nebylo možné uvolnit k programování!\r\n" + dataserver[0], "ERROR");
                                                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + dataserver[0]);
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
                                        DialogResult msg = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);

                                        if (msg == DialogResult.Yes)
                                        {
                                            string[] dataserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                            if (dataserver[0].Contains("OK")) { }
                                            else
                                            {
                                                Writeprotocol("FW", "Desku nebylo možné uvolnit k programování!\r\n" + dataserver[0], "ERROR");
                                                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + dataserver[0]);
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

                                    // Runs the programming method until it returns 1 or fails for
                                    // the third time. GetMethod(string) finds only public methods
                                    // by name, and the method must take one string and return int,
                                    // as UploadRenesasE1 and UploadSILAB do. An unknown name
                                    // leaves theMethod null, and the exception from Invoke reaches
                                    // the catch in Start.
                                    while (true)                                                                  //Nahrát FW do DPS
                                    {
                                        Writelog("Spuštění programovací fce....");

                                        Type thisType = this.GetType();
                                        MethodInfo theMethod = thisType.GetMethod(method);
                                        int result = (int)theMethod.Invoke(this, new object[] { oznaceninaDPS });

                                        // On success the row's path and id are appended to FWNAME
                                        // and FWID for Evidence and the label. The node colour is
                                        // set per row, so with several matching rows the result of
                                        // the last one stays visible.
                                        if (result == 1)
                                        {
                                            Writeprotocol("FW", FormStart.FW[i, 2].ToString() , "OK");
                                            FWID = FWID + FormStart.FW[i, 3] + ",";
                                            FWNAME = FWNAME + FormStart.FW[i, 2] + ",";
                                            node.BackColor = Color.LightGreen;                                        
                                            node.Checked = false;
                                            break;
                                        }
                                        else
                                        {
                                            Writelog("FW se nepodařilo nahrat! ");
                                            // Example: failures with attemp 0 and 1 retry after
                                            // two seconds; the third failure finds attemp 2 and
                                            // gives up with ShowError.
                                            if (attemp >= 2)
                                            {
                                                Writeprotocol("FW", "FW nebyl nahrán na DPS" + DPSmainserialnumber, "ERROR");
                                                node.BackColor = Color.Red;
                                                node.Checked = false;
                                                ShowError("FW nelze nahrát do DPS" + DPSmainserialnumber);
                                                break;
                                            }
                                            else
                                            {
                                                Writelog("Opakuji programovani :" + attemp.ToString());
                                                attemp++;
                                                Thread.Sleep(2000);
                                            }
                                        }
                                    }
                                    // Leaves the processor-type loop after this row, so a row is
                                    // programmed at most once even if several processor types
                                    // match it.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Loads the firmware list for a product into FormStart.FW, one row of six columns per
        /// non-empty reply line after the first, which is blanked. Fields are taken by position
        /// from the ';'-separated line, so a line with fewer than seven fields throws
        /// IndexOutOfRangeException to the caller. A reply of a single line means no firmware:
        /// ShowError is raised and false returned.
        /// </summary>
        private bool FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku="+moduleid+"&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";
                int j = 0;
                // The array is sized by counting the non-empty lines after blanking the first, so
                // j never runs past the last row.
                FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 6];
                foreach (string row in datafromserver)
                {
                    if (row != "")
                    {
                        rozdelenaradka = row.Split(new char[] { ';' });

                        FormStart.FW[j, 0] = rozdelenaradka[4];         //Identifikační kód desky
                        FormStart.FW[j, 1] = rozdelenaradka[3];         //Pozice desky                        
                        // Forward slashes in the path become backslashes, e.g. "fw/main.hex" turns
                        // into "fw\main.hex".
                        FormStart.FW[j, 2] = rozdelenaradka[2].Replace("/", "\\");  //Path k FW
                        FormStart.FW[j, 3] = rozdelenaradka[0];         //ID FW
                        FormStart.FW[j, 4] = rozdelenaradka[6];         //ID osazené desky v sestavě
                        FormStart.FW[j, 5] = rozdelenaradka[5];         //ID zapisu

                        Writelog("Nalezený FW #" + j + ": " + rozdelenaradka[2].Replace(" / ", "\\"));
                        j++;
                    }
                }
                return true;
            }
            
            else
            {
                ShowError("Nebyl nalezen žádný FW!\r\nZkontrolujte napárování FW k výrobku: "+ moduleid);
                return false;
            }

        }
        /// <summary>
        /// Measures the board's extra draw on channel 1: one reading before and one two seconds
        /// after writing 4 + 1 = 5 to fixture register 24. WriteFunction replaces the whole
        /// register, so only the bits worth 4 and 1 stay set. A pass needs strictly more than 2.0 W
        /// and less than 3.2 W, e.g. 1.1 W idle and 3.6 W loaded give 2.5 W and pass.
        /// </summary>
        private void MinPowerTest(TreeNode node)
        {
            RIGOL_DP832A.CH1_ReadPower(ref power);
            double power24VDC = power;
            MODBUS.WriteFunction(3, 24, 4 + 1, TbLog);                                          //Nastavení výstupu pro relé, automat zapíná před 24V zdroj
            Thread.Sleep((2000));                                                               //Počkání
            RIGOL_DP832A.CH1_ReadPower(ref power);                                                             //Vypočet 24 DC zdroj
            power = power - power24VDC;

            if (power > 2.0 && power < 3.2)
            {
                Writelog("Min power(24V DC):  " + (power) + "W");                    
                Writeprotocol("PWR", "Min power (24V DC): " + (power) + "W", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writeprotocol("PWR", "Min power (24V DC): " + (power) + "W", "ERROR");
                ShowError("Min power (24V DC):  " + (power) + "W \t\t|BAD|");
                node.BackColor = Color.Red;
                node.Checked = false;
            }
            // The five-second wait follows both outcomes, giving the module time to start before
            // the next step.
            Writelog("Wait for start module...");
            Thread.Sleep(5000);                                                                 //Počkání
        }
        /// <summary>
        /// Calibrates AI1 for the 0 to 1600 Ohm range and verifies it at 800 Ohm, with up to four
        /// attempts and longer delays each time. Each attempt sets the range in board registers 5
        /// and 6, routes the reference to AI1, triggers offset calibration at 0 Ohm and span
        /// calibration at 1600 Ohm through board register 3, then reads register 18. A missing INIT
        /// bit only reports through ShowError; the attempt still runs.
        /// </summary>
        private void Calibration1600OhmAI(TreeNode node)
        { 
            int maxattemp = 3;
            int i = 0;

            calibtime = 2000; // délka doby kalibrace v ms
            setcalibtime = 3000; // délka doby pro nastavení napětí před kalibrací v ms

            for (; ; )
            {

                MODBUS.ReadFunction(1, 3, TbLog, ref values);                   //Kontrola INIT modu
                if ((values[0] & 0x0100) > 0) { Writelog("INIT mode"); } else { Writelog("NO INIT mode!"); ShowError("NO INIT mode!"); }           //Kontrola INIT modu

                MODBUS.WriteFunction(1, 5, 13107, TbLog);                        //Nastavení rozsahu vstupů 0 - 1600 Ohm
                MODBUS.WriteFunction(1, 6, 13107, TbLog);                        //Nastavení rozsahu vstupů 0 - 1600 Ohm
                Writelog("AI1-AI8 range 0-1600 Ohm  ");

                // Bit 0x0400 stays set through the offset step, the span step and the 800 Ohm
                // check, so the reference reaches AI1 for the whole attempt.
                MODBUS.MaskWriteFunction(3, 24, 0x0400, 0x0400, TbLog);          //Nastavení V1 na AI1
                Writelog("Set calibrator to AI1.");

                MODBUS.MaskWriteFunction(3, 24, 0x0040, 0x0040, TbLog);          //Nastavení 0 Ohm                  
                Writelog("Set 0 Ohm  "); 
                Thread.Sleep(setcalibtime);
                // Bit 0x0080 of board register 3 is set before each calibration command, and the
                // next write with mask 0x00F0 clears it again while putting 0x0020 (offset) or
                // 0x0040 (span) into that nibble.
                MODBUS.MaskWriteFunction(1, 3, 0x0080, 0x0080, TbLog);           //Kontrola že neblika modře chyba kalibrace
                Thread.Sleep(calibtime);
                MODBUS.MaskWriteFunction(1, 3, 0x00F0, 0x0020, TbLog);           //Kalibrace offsetu (Black)
                Writelog("Calibrating offset ");
                Thread.Sleep(calibtime);

                // The 0 Ohm bit 0x0040 is cleared before 0x0100 is set, so the two bits are never
                // set in the register at the same time.
                MODBUS.MaskWriteFunction(3, 24, 0x0040, 0x0000, TbLog);          //Nastavení 1600 Ohm
                MODBUS.MaskWriteFunction(3, 24, 0x0100, 0x0100, TbLog);
                Writelog("Set 1600 Ohm  ");
                Thread.Sleep(setcalibtime);
                MODBUS.MaskWriteFunction(1, 3, 0x0080, 0x0080, TbLog);           //Kontrola že neblika modře chyba kalibrace
                Thread.Sleep(calibtime);
                MODBUS.MaskWriteFunction(1, 3, 0x00F0, 0x0040, TbLog);           //Kalibrace rozsahu (Black)
                Writelog("Calibrating span ");
                Thread.Sleep(calibtime);

                // 0x0080 selects the 800 Ohm reference for the check, the same bit TESTAI2AI8 sets
                // before switching that reference to AI2.
                MODBUS.MaskWriteFunction(3, 24, 0x0100, 0x0000, TbLog);          //Vypnutí V1
                MODBUS.MaskWriteFunction(3, 24, 0x0080, 0x0080, TbLog);          //Nastavení V2 na AI1
                Writelog("Set 800 Ohm  ");
                Thread.Sleep(setcalibtime);

                // values[0] is ushort but the subtraction runs in int, so a low reading gives a
                // negative deviation instead of wrapping: 8015 gives 10 counts and 1.0 Ohm and
                // passes, 7980 gives 25 counts and -2.5 Ohm and fails. A Modbus read error fails
                // the attempt whatever the value.
                MODBUS.ReadFunction(1, 18, TbLog, ref values);                   //AI1 - hodnota 800 Ohm  
                double devidepiece = Math.Abs((values[0] - 8005));
                double deviderange = (values[0] - 8005);
                deviderange = (deviderange / 10.0);
                string printresult0 = string.Format("{0:F3}", deviderange);

                if (devidepiece < 20 && MODBUS.readerror != true)
                {
                    Writelog("Test AI1 (800 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|OK|");                        
                    Writeprotocol("CAL", "Test AI1(800 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "OK");
                    
                    node.BackColor = Color.LightGreen;
                    break;
                }
                else
                {
                    Writelog("Test AI1 (800 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");                        
                    // With maxattemp 3, failures at i = 0, 1 and 2 retry; the fourth failure, at i
                    // = 3, ends the method with ShowError. Before a retry fixture register 24 is
                    // reset to 0x2 + 0x8, the same value the method writes on exit.
                    if (i >= maxattemp)
                    {
                        Writeprotocol("CAL", "Test AI1(800 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "BAD");
                        node.BackColor = Color.Red;
                        ShowError("Test AI1 (800 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");
                        break;
                    }
                    else
                    {
                        i++;
                        MODBUS.WriteFunction(3, 24, 0x2 + 0x8, TbLog);
                        setcalibtime = setcalibtime + 1000;
                        calibtime = calibtime + 1000; ;
                    }
                }
            }
            // 0x2 + 0x8 = 10 replaces the whole fixture register, keeping the bits worth 8 and 2
            // that UploadFWInputs set and dropping every calibrator bit.
            node.Checked = false;
            MODBUS.WriteFunction(3, 24, 0x2 + 0x8, TbLog);
        }        
        /// <summary>
        /// Same sequence as Calibration1600OhmAI for the 0 to 5000 Ohm range, with bit 0x0200
        /// selecting the span reference. The check still reads AI1 at the 800 Ohm reference against
        /// 8005 counts with the same limit of 20.
        /// </summary>
        private void Calibration5000OhmAI(TreeNode node)
        { 
            int maxattemp = 3;
            int i = 0;

            calibtime = 2000; // délka doby kalibrace v ms
            setcalibtime = 3000; // délka doby pro nastavení napětí před kalibrací v ms

            for (; ; )
            {

                MODBUS.ReadFunction(1, 3, TbLog, ref values);                   //Kontrola INIT modu
                if ((values[0] & 0x0100) > 0) { Writelog("INIT mode"); } else { Writelog("NO INIT mode!"); ShowError("NO INIT mode!"); }           //Kontrola INIT modu

                MODBUS.WriteFunction(1, 5, 21845, TbLog);                        //Nastavení rozsahu vstupů 0 - 5000 Ohm
                MODBUS.WriteFunction(1, 6, 21845, TbLog);                        //Nastavení rozsahu vstupů 0 - 5000 Ohm
                Writelog("AI1-AI8 range 0-5000 Ohm  ");

                MODBUS.MaskWriteFunction(3, 24, 0x0400, 0x0400, TbLog);          //Nastavení V1 na AI1
                Writelog("Set calibrator to AI1.");

                MODBUS.MaskWriteFunction(3, 24, 0x0040, 0x0040, TbLog);          //Nastavení 0 Ohm                  
                Writelog("Set 0 Ohm  ");                
                Thread.Sleep(setcalibtime);
                MODBUS.MaskWriteFunction(1, 3, 0x0080, 0x0080, TbLog);          //Kontrola že neblika modře chyba kalibrace
                Thread.Sleep(calibtime);
                MODBUS.MaskWriteFunction(1, 3, 0x00F0, 0x0020, TbLog);          //Kalibrace offsetu (Black)
                Writelog("Calibrating offset ");
                Thread.Sleep(calibtime);

                MODBUS.MaskWriteFunction(3, 24, 0x0040, 0x0000, TbLog);          //Nastavení 5000 Ohm
                MODBUS.MaskWriteFunction(3, 24, 0x0200, 0x0200, TbLog);
                Writelog("Set 5000 Ohm  ");                
                Thread.Sleep(setcalibtime);
                MODBUS.MaskWriteFunction(1, 3, 0x0080, 0x0080, TbLog);          //Kontrola že neblika modře chyba kalibrace
                Thread.Sleep(calibtime);
                MODBUS.MaskWriteFunction(1, 3, 0x00F0, 0x0040, TbLog);          //Kalibrace rozsahu (Black)
                Writelog("Calibrating span ");
                Thread.Sleep(calibtime);

                // Only the span bit 0x0200 is cleared here; 0x0400 stays set, so the 800 Ohm
                // reference selected next still reaches AI1.
                MODBUS.MaskWriteFunction(3, 24, 0x0200, 0x0000, TbLog);          //Vypnutí V1
                MODBUS.MaskWriteFunction(3, 24, 0x0080, 0x0080, TbLog);          //Nastavení V2 na AI1
                Writelog("Set 800 Ohm  ");
                Thread.Sleep(setcalibtime);

                // Same expected count and limit as the 1600 Ohm check, so both resistance ranges
                // are judged by the same AI1 reading.
                MODBUS.ReadFunction(1, 18, TbLog, ref values);                   //AI1 - hodnota 800 Ohm  
                double devidepiece = Math.Abs((values[0] - 8005));
                double deviderange = (values[0] - 8005);
                deviderange = (deviderange / 10.0);
                string printresult0 = string.Format("{0:F3}", deviderange);

                if (devidepiece < 20 && MODBUS.readerror != true)
                {
                    Writelog("Test AI1 (800 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|OK|");
                    Writeprotocol("CAL", "Test AI1(800 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "OK");
                    node.BackColor = Color.LightGreen;
                    break;
                }
                else
                {
                    Writelog("Test AI1 (800 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");                        
                    if (i >= maxattemp)
                    {
                        Writeprotocol("CAL", "Test AI1(800 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "BAD");
                        node.BackColor = Color.Red;
                        ShowError("Test AI1 (800 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");
                        break;
                    }
                    else
                    {
                        i++;
                        MODBUS.WriteFunction(3, 24, 0x2 + 0x8, TbLog);
                        setcalibtime = setcalibtime + 1000;
                        calibtime = calibtime + 1000; ;
                    }
                }
            }
            node.Checked = false;
            MODBUS.WriteFunction(3, 24, 0x2 + 0x8, TbLog);
        }
        /// <summary>
        /// Same offset step as the resistance calibrations, then channel 2 of the supply provides
        /// the voltage: 10 V with bit 0x0020 for the span, 5 V for the check. The check expects
        /// 5000 counts and divides the deviation by 100, e.g. 5012 gives 12 counts and 0.12 V and
        /// passes. Channel 2 is switched off only after the loop.
        /// </summary>
        private void Calibration10VAI(TreeNode node)
        { 
            int maxattemp = 3;
            int i = 0;

            calibtime = 2000; // délka doby kalibrace v ms
            setcalibtime = 3000; // délka doby pro nastavení napětí před kalibrací v ms

            for (; ; )
            {

                MODBUS.ReadFunction(1, 3, TbLog, ref values);                   //Kontrola INIT modu
                if ((values[0] & 0x0100) > 0) { Writelog("INIT mode"); } else { Writelog("NO INIT mode!"); ShowError("NO INIT mode!"); }           //Kontrola INIT modu

                MODBUS.WriteFunction(1, 5, 8738, TbLog);                        //Nastavení rozsahu vstupů 0 - 10 V
                MODBUS.WriteFunction(1, 6, 8738, TbLog);                        //Nastavení rozsahu vstupů 0 - 10 V
                Writelog("AI1-AI8 range 0-10 V");

                MODBUS.MaskWriteFunction(3, 24, 0x0400, 0x0400, TbLog);          //Nastavení V1 na AI1
                Writelog("Set calibrator to AI1.");

                MODBUS.MaskWriteFunction(3, 24, 0x0040, 0x0040, TbLog);          //Nastavení 0 Ohm                  
                Writelog("Set 0 Ohm  ");                
                Thread.Sleep(setcalibtime);
                MODBUS.MaskWriteFunction(1, 3, 0x0080, 0x0080, TbLog);          //Kontrola že neblika modře chyba kalibrace
                Thread.Sleep(calibtime);
                MODBUS.MaskWriteFunction(1, 3, 0x00F0, 0x0020, TbLog);          //Kalibrace offsetu (Black)
                Writelog("Calibrating offset ");
                Thread.Sleep(calibtime);

                // StartTestRigol left channel 2 off at 24 V; here it is lowered to 10 V before
                // being switched on.
                RIGOL_DP832A.CH2_SetVoltage(10.0);                              //Připojení druhého zdroje na 10V
                RIGOL_DP832A.CH2_Set_ON();
                MODBUS.MaskWriteFunction(3, 24, 0x0040, 0x0000, TbLog);         //Nastavení 10 V        
                MODBUS.MaskWriteFunction(3, 24, 0x0020, 0x0020, TbLog);
                Writelog("Set 10V");                
                Thread.Sleep(setcalibtime);
                MODBUS.MaskWriteFunction(1, 3, 0x0080, 0x0080, TbLog);          //Kontrola že neblika modře chyba kalibrace
                Thread.Sleep(calibtime);
                MODBUS.MaskWriteFunction(1, 3, 0x00F0, 0x0040, TbLog);          //Kalibrace rozsahu (Black)
                Writelog("Calibrating span ");
                Thread.Sleep(calibtime);                
                // The check reuses the span routing: channel 2 drops to 5 V and bit 0x0020 is
                // written set again before the settle wait.
                RIGOL_DP832A.CH2_SetVoltage(5.0);                               //Nastaví napětí na 5 V pro ověření rozsahu                
                RIGOL_DP832A.CH2_Set_ON();
                MODBUS.MaskWriteFunction(3, 24, 0x0020, 0x0020, TbLog);
                Thread.Sleep(setcalibtime);

                MODBUS.ReadFunction(1, 18, TbLog, ref values);                   //AI1 - hodnota 5V  1000 pas
                double devidepiece = Math.Abs((values[0] - 5000));
                double deviderange = (values[0] - 5000);
                deviderange = (deviderange / 100.0);
                string printresult0 = string.Format("{0:F3}", deviderange);

                if (devidepiece < 20 && MODBUS.readerror != true)
                {
                    Writelog("Test AI1 (5V)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " V\t|OK|");
                    Writeprotocol("CAL", "Test AI1(5V)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " V", "OK");
                    node.BackColor = Color.LightGreen;
                    break;
                }
                else
                {
                    Writelog("Test AI1 (5V)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " V\t|BAD|");
                    
                    if (i >= maxattemp)
                    {
                        Writeprotocol("CAL", "Test AI1(5V)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " V", "BAD");
                        node.BackColor = Color.Red;
                        ShowError("Test AI1 (5V)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " V\t|BAD|");
                        break;
                    }
                    else
                    {
                        i++;
                        MODBUS.WriteFunction(3, 24, 0x2 + 0x8, TbLog);
                        setcalibtime = setcalibtime + 1000;
                        calibtime = calibtime + 1000; ;
                    }
                }
            }
            node.Checked = false;
            // Channel 2 is switched off after the loop whichever way the loop ended.
            RIGOL_DP832A.CH2_Set_OFF();
            MODBUS.WriteFunction(3, 24, 0x2 + 0x8, TbLog);
        }
        /// <summary>
        /// Same pattern for the 0 to 20 mA range: channel 2 at 2.5 V is routed with mask and value
        /// 0x0420, setting 0x0020 next to the already set 0x0400, for the span. The check is then
        /// taken at 1.25 V against 10000 counts with the deviation divided by 100, e.g. 9985 gives
        /// 15 counts and -0.15 and passes.
        /// </summary>
        private void Calibration20mAAI(TreeNode node)
        {
            int maxattemp = 3;
            int i = 0;

            calibtime = 2000; // délka doby kalibrace v ms
            setcalibtime = 3000; // délka doby pro nastavení napětí před kalibrací v ms

            for (; ; )
            {

                MODBUS.ReadFunction(1, 3, TbLog, ref values);                   //Kontrola INIT modu
                if ((values[0] & 0x0100) > 0) { Writelog("INIT mode"); } else { Writelog("NO INIT mode!"); ShowError("NO INIT mode!"); }           //Kontrola INIT modu

                MODBUS.WriteFunction(1, 5, 17476, TbLog);                        //Nastavení rozsahu vstupů 0 - 20 mA
                MODBUS.WriteFunction(1, 6, 17476, TbLog);                        //Nastavení rozsahu vstupů 0 - 20 mA
                Writelog("AI1-AI8 range 0-20mA");

                MODBUS.MaskWriteFunction(3, 24, 0x0400, 0x0400, TbLog);          //Nastavení V1 na AI1
                Writelog("Set calibrator to AI1.");

                MODBUS.MaskWriteFunction(3, 24, 0x0040, 0x0040, TbLog);          //Nastavení 0 Ohm                  
                Writelog("Set 0 Ohm  ");                                                
                Thread.Sleep(setcalibtime);
                MODBUS.MaskWriteFunction(1, 3, 0x0080, 0x0080, TbLog);          //Kontrola že neblika modře chyba kalibrace
                Thread.Sleep(calibtime);
                MODBUS.MaskWriteFunction(1, 3, 0x00F0, 0x0020, TbLog);          //Kalibrace offsetu (Black)
                Writelog("Calibrating offset ");
                Thread.Sleep(calibtime);

                RIGOL_DP832A.CH2_SetVoltage(2.5);                               //Připojení druhého zdroje na 2.5V pro simulaci 10 mA
                RIGOL_DP832A.CH2_Set_ON();
                MODBUS.MaskWriteFunction(3, 24, 0x0040, 0x0000, TbLog);         //Nastavení 2.5V pro simulaci 10mA
                MODBUS.MaskWriteFunction(3, 24, 0x0420, 0x0420, TbLog);
                Writelog("Set 2.5V");                
                Thread.Sleep(setcalibtime);
                MODBUS.MaskWriteFunction(1, 3, 0x0080, 0x0080, TbLog);          //Kontrola že neblika modře chyba kalibrace
                Thread.Sleep(calibtime);
                MODBUS.MaskWriteFunction(1, 3, 0x00F0, 0x0040, TbLog);          //Kalibrace rozsahu (Black)
                Writelog("Calibrating span ");
                Thread.Sleep(calibtime);                
                RIGOL_DP832A.CH2_SetVoltage(1.25);                              //Nastaví napětí na 1.25 V pro ověření rozsahu simulace 5 mA                
                RIGOL_DP832A.CH2_Set_ON();
                MODBUS.MaskWriteFunction(3, 24, 0x0020, 0x0020, TbLog);
                Thread.Sleep(setcalibtime);

                MODBUS.ReadFunction(1, 18, TbLog, ref values);                   //AI1 - ověřovací hodnota
                double devidepiece = Math.Abs((values[0] - 10000));
                double deviderange = (values[0] - 10000);
                deviderange = (deviderange / 100.0);
                string printresult0 = string.Format("{0:F3}", deviderange);

                if (devidepiece < 20 && MODBUS.readerror != true)
                {
                    Writelog("Test AI1 (10mA)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " mA\t|OK|");                        
                    Writeprotocol("CAL", "Test AI1(10mA)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " mA", "OK");
                    node.BackColor = Color.LightGreen;
                    break;
                }
                else
                {
                    Writelog("Test AI1 (10mA)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " mA\t|BAD|");                        
                    if (i >= maxattemp)
                    {
                        Writeprotocol("CAL", "Test AI1(10mA)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " mA", "BAD");
                        node.BackColor = Color.Red;
                        ShowError("Test AI1 (10mA)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " mA\t|BAD|");
                        break;
                    }
                    else
                    {
                        i++;
                        MODBUS.WriteFunction(3, 24, 0x2 + 0x8, TbLog);
                        setcalibtime = setcalibtime + 1000;
                        calibtime = calibtime + 1000; ;
                    }
                }
            }
            node.Checked = false;
            RIGOL_DP832A.CH2_Set_OFF();
            MODBUS.WriteFunction(3, 24, 0x2 + 0x8, TbLog);
        }
        /// <summary>
        /// Checks AI2 to AI8 once each, with no retries, in board registers 19 to 25 (AI1 is 18).
        /// AI2, AI3 and AI4 are switched onto the 800 Ohm reference one at a time with bits 0x0800,
        /// 0x1000 and 0x2000, four seconds each to settle, and compared against 8005 counts; AI5 to
        /// AI8 are read without switching and compared against 5100. A failure calls ShowError, but
        /// the remaining inputs are still read and logged.
        /// </summary>
        private void TESTAI2AI8(TreeNode node) 
        {
            // Sets the range here so this method does not depend on which calibration ran before
            // it.
            MODBUS.WriteFunction(1, 5, 13107, TbLog);
            MODBUS.WriteFunction(1, 6, 13107, TbLog);
            // Bit 0x0080 selects the 800 Ohm reference used for AI2 to AI4.
            MODBUS.MaskWriteFunction(3, 24, 0x0080, 0x0080, TbLog);          //Nastavení 800 Ohm                  
            Writelog("Set 800 Ohm  ");                                                
            MODBUS.MaskWriteFunction(3, 24, 0x0800, 0x0800, TbLog);          //Nastavení V3 na AI2
            Writelog("Set calibrator to AI2.");
            Thread.Sleep(4000);

            MODBUS.ReadFunction(1, 19, TbLog, ref values);                    //AI2 - hodnota 800 Ohm  1000 pas
            double devidepiece = Math.Abs((values[0] - 8005));
            double deviderange = (values[0] - 8005);
            deviderange = (deviderange / 10.0);
            string printresult0 = string.Format("{0:F3}", deviderange);

            if (devidepiece < 20 && MODBUS.readerror != true)
            {
                Writelog("Test AI2 (800 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|OK|");
                Writeprotocol("CAL", "Test AI2(800 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;                    
            }
            else
            {
                Writelog("Test AI2 (800 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");
                Writeprotocol("CAL", "Test AI2(800 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI2 (800 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");                    
            }
            // Each channel's bit is cleared before the next one is set, so only one of AI2 to AI4
            // is on the reference at a time.
            MODBUS.MaskWriteFunction(3, 24, 0x0800, 0x0000, TbLog);         //Vypnutí V3
            MODBUS.MaskWriteFunction(3, 24, 0x1000, 0x1000, TbLog);         //Nastavení V4 na AI3
            Writelog("Set calibrator to AI3.");
            Thread.Sleep(4000);

            MODBUS.ReadFunction(1, 20, TbLog, ref values);                    //AI3 - hodnota 800 Ohm  1000 pas
            devidepiece = Math.Abs((values[0] - 8005));
            deviderange = (values[0] - 8005);
            deviderange = (deviderange / 10.0);
            printresult0 = string.Format("{0:F3}", deviderange);

            if (devidepiece < 20 && MODBUS.readerror != true)
            {
                Writelog("Test AI3 (800 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|OK|");
                Writeprotocol("CAL", "Test AI3(800 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI3 (800 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");
                Writeprotocol("CAL", "Test AI3(800 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI3 (800 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");
            }

            MODBUS.MaskWriteFunction(3, 24, 0x1000, 0x0000, TbLog);         //Odpojení kalibrátoru od AI3
            MODBUS.MaskWriteFunction(3, 24, 0x2000, 0x2000, TbLog);         //Připojení kalibrátoru na AI4
            Writelog("Set calibrator to AI4.");
            Thread.Sleep(4000);

            MODBUS.ReadFunction(1, 21, TbLog, ref values);                    //AI4 - hodnota 800 Ohm  1000 pas
            devidepiece = Math.Abs((values[0] - 8005));
            deviderange = (values[0] - 8005);
            deviderange = (deviderange / 10.0);
            printresult0 = string.Format("{0:F3}", deviderange);

            if (devidepiece < 20 && MODBUS.readerror != true)
            {
                Writelog("Test AI4 (800 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|OK|");
                Writeprotocol("CAL", "Test AI4(800 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI4 (800 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");
                Writeprotocol("CAL", "Test AI4(800 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI4 (800 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");
            }
            // After AI4 is disconnected, AI5 to AI8 are read straight away, with no settle time.
            MODBUS.MaskWriteFunction(3, 24, 0x2000, 0x0000, TbLog);         //Odpojení kalibrátoru od AI4
                       

            // Example: 5085 gives 15 counts and -1.5 Ohm and passes; 5130 gives 30 counts and
            // fails.
            MODBUS.ReadFunction(1, 22, TbLog, ref values);                    //AI5 - hodnota 510 Ohm  1000 pas
            devidepiece = Math.Abs((values[0] - 5100));
            deviderange = (values[0] - 5100);
            deviderange = (deviderange / 10.0);
            printresult0 = string.Format("{0:F3}", deviderange);

            if (devidepiece < 20 && MODBUS.readerror != true)
            {
                Writelog("Test AI5 (510 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|OK|");
                Writeprotocol("CAL", "Test AI5(510 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI5 (510 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");
                Writeprotocol("CAL", "Test AI5(510 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI5 (510 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");
            }

            MODBUS.ReadFunction(1, 23, TbLog, ref values);                    //AI6 - hodnota 510 Ohm  1000 pas
            devidepiece = Math.Abs((values[0] - 5100));
            deviderange = (values[0] - 5100);
            deviderange = (deviderange / 10.0);
            printresult0 = string.Format("{0:F3}", deviderange);

            if (devidepiece < 20 && MODBUS.readerror != true)
            {
                Writelog("Test AI6 (510 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|OK|");
                Writeprotocol("CAL", "Test AI6(510 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI6 (510 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");
                Writeprotocol("CAL", "Test AI6(510 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI6 (510 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");
            }

            MODBUS.ReadFunction(1, 24, TbLog, ref values);                    //AI7 - hodnota 510 Ohm  1000 pas
            devidepiece = Math.Abs((values[0] - 5100));
            deviderange = (values[0] - 5100);
            deviderange = (deviderange / 10.0);
            printresult0 = string.Format("{0:F3}", deviderange);

            if (devidepiece < 20 && MODBUS.readerror != true)
            {
                Writelog("Test AI7 (510 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|OK|");
                Writeprotocol("CAL", "Test AI7(510 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI7 (510 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");
                Writeprotocol("CAL", "Test AI7(510 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI7 (510 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");
            }

            MODBUS.ReadFunction(1, 25, TbLog, ref values);                    //AI8 - hodnota 510 Ohm  1000 pas
            devidepiece = Math.Abs((values[0] - 5100));
            deviderange = (values[0] - 5100);
            deviderange = (deviderange / 10.0);
            printresult0 = string.Format("{0:F3}", deviderange);

            if (devidepiece < 20 && MODBUS.readerror != true)
            {
                Writelog("Test AI8 (510 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|OK|");                    
                Writeprotocol("CAL", "Test AI8(510 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI8 (510 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");
                Writeprotocol("CAL", "Test AI8(510 Ohm)\tDev.pieces: " + devidepiece + "\tDevi.range: " + printresult0 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI8 (510 Ohm)\tDev. pieces: " + devidepiece + "\tDevi. range: " + printresult0 + " Ohm\t|BAD|");
            }
        }
        /// <summary>
        /// Drives the eight outputs in two alternating patterns through the low byte of board
        /// register 10 and checks DOn against bit n - 1 of fixture register 36 after three seconds.
        /// 0x55 is binary 0101 0101, turning on DO1, DO3, DO5 and DO7; 0xAA turns on the even ones.
        /// The node starts green and any mismatch turns it red; all outputs are switched off at the
        /// end and the method always returns true.
        /// </summary>
        private bool TestDO(TreeNode node)                                         
        {
            node.BackColor = Color.LightGreen;

            // Mask 0xFF limits the write to the low byte of board register 10.
            MODBUS.MaskWriteFunction(1, 10, 0xFF, 0x55, TbLog);      //ON DO 1,3,5,7 OFF DO2,4,6,8                
            Writelog("DO 1,3,5,7 ON DO2,4,6,8 OFF");                           
            Thread.Sleep(3000);                                        

            // After the first mismatch, ShowError has written 0 to fixture register 24, so the
            // remaining checks in this method run with the fixture outputs released.
            MODBUS.ReadFunction(3, 36, TbLog, ref values);        // Funkční
            if ((values[0] & 0x0001) > 0)
            {
                Writelog("DO1 ON - Test OK");                
                Writeprotocol("DO1 ON", "Test", "OK");
            }
            else {
                Writelog("DO1 ON - Test ERROR");                
                Writeprotocol("DO1 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DO1 ON ERROR");
            }
            if ((values[0] & 0x0002) == 0) 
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
            if ((values[0] & 0x0004) > 0) 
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
            if ((values[0] & 0x0008) == 0) 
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
            if ((values[0] & 0x0010) > 0) 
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
            if ((values[0] & 0x0020) == 0) 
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
            if ((values[0] & 0x0040) > 0) 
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
            if ((values[0] & 0x0080) == 0) 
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

            // Inverse pattern, so every output is seen both on and off; an output stuck in one
            // state fails in one of the two passes.
            MODBUS.MaskWriteFunction(1, 10, 0xFF, 0xAA, TbLog);         // OFF DO 1,3,5,7 ON DO2,4,6,8                
            Writelog("DO 1,3,5,7 OFF DO2,4,6,8 ON");                
            Thread.Sleep(3000);                                       
            
            MODBUS.ReadFunction(3, 36, TbLog, ref values);
            if ((values[0] & 0x0001) == 0) 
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
            if ((values[0] & 0x0002) > 0) 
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
            if ((values[0] & 0x0004) == 0) 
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
            if ((values[0] & 0x0008) > 0) 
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
            if ((values[0] & 0x0010) == 0) 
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
            if ((values[0] & 0x0020) > 0) 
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
            if ((values[0] & 0x0040) == 0) 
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
            if ((values[0] & 0x0080) > 0) 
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
            
            // Mask 0xFF with value 0 turns all eight outputs off before the method returns.
            MODBUS.MaskWriteFunction(1, 10, 0xFF, 0x00, TbLog);         // OFF DO 1-8                
            node.Checked = false;            
            return true;
        }
        private bool TestDO2(TreeNode node)
        {
            node.BackColor = Color.LightGreen;

            Writelog("Switch power supply to 24VAC on outputs");
            MODBUS.MaskWriteFunction(2, 9, 0xFF, 76, TbLog);      //PowerRange 
            MODBUS.WriteFunction(1, 5, 0, TbLog);
            Thread.Sleep(1000);

            MODBUS.MaskWriteFunction(1, 10, 0x0003, 0x0002, TbLog);      //ON DO2 OFF DO1                
            Thread.Sleep(3000);                                        

            MODBUS.ReadFunction(2, 12, TbLog, ref values);        // Funkční
            if (values[0] == 0x0002)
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
            MODBUS.MaskWriteFunction(1, 10, 0x0003, 0x0000, TbLog);      //OFF DO1, DO2               
            node.Checked = false;
            return true;
        }
        /// <summary>
        /// Checks the eight inputs in two alternating patterns: bit 0x4000 of fixture register 25
        /// drives the odd inputs, bit 0x8000 the even ones, and board register 17 is read after
        /// three seconds with DIn on bit n - 1. The node starts green and any mismatch turns it
        /// red; both fixture bits are cleared at the end and the method always returns true.
        /// </summary>
        private bool TestDI(TreeNode node)
        {
            node.BackColor = Color.LightGreen;
            // Only bit 0x4000 changes here; the three-second wait gives the inputs time to settle
            // before the read.
            MODBUS.MaskWriteFunction(3, 25, 0x4000, 0x4000, TbLog);                
            Writelog("Pripojení DI 1,3,5,7 ON    DI 2,4,6,8 OFF ");                     
            Thread.Sleep(3000);                                        

            MODBUS.ReadFunction(1, 17, TbLog, ref values);        // Funkční
            if ((values[0] & 0x0001) > 0) 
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
            if ((values[0] & 0x0002) == 0) 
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
            if ((values[0] & 0x0004) > 0) 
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
            if ((values[0] & 0x0008) == 0) 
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
            if ((values[0] & 0x0010) > 0) 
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
            if ((values[0] & 0x0020) == 0)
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
            if ((values[0] & 0x0040) > 0) 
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
            if ((values[0] & 0x0080) == 0) 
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

            // The odd-input bit is cleared before the even one is set, so the second reading is
            // checked against the inverse pattern in the low byte.
            MODBUS.MaskWriteFunction(3, 25, 0x4000, 0x0000, TbLog);         //Svolnít DI1 3 5 7       
            MODBUS.MaskWriteFunction(3, 25, 0x8000, 0x8000, TbLog);         //obsadit DI 2 4 6 8                    
            Writelog("Pripojení DI 1,3,5,7 OFF    DI 2,4,6,8 ON ");                
            Thread.Sleep(3000);                                       

            MODBUS.ReadFunction(1, 17, TbLog, ref values);        // Funkční
            if ((values[0] & 0x0001) == 0) 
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
            if ((values[0] & 0x0002) > 0) 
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
            if ((values[0] & 0x0004) == 0) 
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
            if ((values[0] & 0x0008) > 0) 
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
            if ((values[0] & 0x0010) == 0) 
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
            if ((values[0] & 0x0020) > 0) 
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
            if ((values[0] & 0x0040) == 0) 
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
            if ((values[0] & 0x0080) > 0) 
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

            MODBUS.MaskWriteFunction(3, 25, 0x4000, 0x0000, TbLog);         //Svolnít DI 1 3 5 7       
            MODBUS.MaskWriteFunction(3, 25, 0x8000, 0x0000, TbLog);         //Svolnít DI 2 4 6 8                    
            Writelog("Odpojení DI.");
            node.Checked = false;
            return true;
        }
        /// <summary>
        /// Registers the tested board on the server with its serial, order item, address id,
        /// fixture id from the Kazeta setting, user and the FWID list; it does nothing after any
        /// ShowError in this run. The first reply line must equal "OK;" plus the serial exactly,
        /// e.g. "OK;1234" for serial "1234"; any other reply shows a warning and is written to the
        /// protocol, without calling ShowError.
        /// </summary>
        private void Evidence(string idvyrobku) 
        {
            if(error == false)
            { 
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + ADDRESSID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None); //Kontrola začtení desky
                Writelog("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + ADDRESSID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWID);
                Writelog(datafromserver[0]);

                if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                {
                    // Two short blinks on fixture register 29, 100 ms apart, mark success, against
                    // the three 200 ms blinks of ShowError.
                    MODBUS.WriteFunction(3, 29, 256 * 15, TbLog);
                    Thread.Sleep(100);
                    MODBUS.WriteFunction(3, 29, 0, TbLog);
                    Thread.Sleep(100);
                    MODBUS.WriteFunction(3, 29, 256 * 15, TbLog);
                    Thread.Sleep(100);
                    MODBUS.WriteFunction(3, 29, 0, TbLog);
                    // The status line is appended directly, so it has no padding or status column.
                    TbProtokol.AppendText(DateTime.Now.ToString() +" "+ "STA: Deska byla úspěšně naprogramována, otestována a zaevidována." + "\r\n");
                    if (printlabel)
                    {
                        // Result 1 stops label prompts for later boards, result 3 prints, and any
                        // other result also stops them.
                        FormWhatDoNext printmenu = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        printmenu.ShowDialog();
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                printlabel = false;
                                break;
                            case 3:
                                {
                                    string STATUS = "Otestovano na: " + FormStart.kazetaNAME;
                                    string KONFIG = "PN: " + FormStart.moduleID + " ADR: "+ DPSADDRESS;
                                    // Two fixed path prefixes are removed from FWNAME so the label
                                    // shows shorter firmware names; the list keeps its trailing
                                    // commas.
                                    string CHYBA = DPSname + " " + FWNAME.Replace(@"L:\WORK-Elektro\ISO\FW\","").Replace(@"VYROBA\","");                                    
                                    string VAROBNIC = FormStart.uzivatelJmeno;
                                    string DATUM = DateTime.Now.ToString();
                                    string RADA = DPSmainserialnumber;
                                    string MERENIODBOR = "DPSSN: " + DPSmainserialnumber;
                                    string STAV = "TESTED";
                                    string POCET = "1";
                                    string PRINTERNAME = FormStart.printerNAME;
                                    
                                    PrintLabelviamng label = new PrintLabelviamng();
                                    label.Print(STATUS, KONFIG, CHYBA, VAROBNIC, DATUM, RADA, MERENIODBOR, STAV, POCET, PRINTERNAME);
                                    printlabel = true;
                                }
                                break;
                            default:
                                printlabel = false;
                                break;
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0],"Pozor",MessageBoxButtons.OK,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
                    TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0] + "\r\n");
                }
            }
        }
        /// <summary>
        /// Gives the board its bus address from the server. If the board record already holds one
        /// (field 4 not "0"), the operator may release it; declining fails the step and jumps to j,
        /// skipping the assignment. The address query then returns either "false", leaving the
        /// default with ADDRESSID "0", or a second line with id, address and description, which is
        /// written to the board.
        /// </summary>
        private void SetAddress(TreeNode node)
        {
            try
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                // Reads the second reply line; field 5 holds the current address shown to the
                // operator.
                rozdelenaradka = datafromserver[1].Split(new char[] { ';' });

                if (rozdelenaradka[4] != "0")
                {
                    Writelog("již adresa");
                    DialogResult msg = MessageBox.Show("DPS již obsahuje přiřazenou adresu: " + rozdelenaradka[5] + "\r\n Uvolnit adresu z DPS?", "Uvolnit adresu z DPS?", MessageBoxButtons.YesNo);

                    if (msg == DialogResult.Yes)
                    {
                        datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                        rozdelenaradka = datafromserver[0].Split(new char[] { ';' });
                        Writelog("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber);
                        Writelog(datafromserver[0]);
                        // The release counts only when the first field contains "ok" in any letter
                        // case and the whole line has no "error" in any letter case.
                        if (rozdelenaradka[0].ToLower().Contains("ok") && !datafromserver[0].ToLower().Contains("error"))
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
                        goto j;
                    }
                }
                datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=adresa&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                rozdelenaradka = datafromserver[0].Split(new char[] { ';' });
                // A first field of "false" means the order item defines no address for this board.
                if (rozdelenaradka[0] == "false") 
                {
                    ADDRESSID = "0";                                        //default adresa pro 23 plošku
                    DPSADDRESS = "default";
                    Writelog("Set address: default");
                    node.BackColor = Color.LightGray;
                }
                else
                {
                    rozdelenaradka = datafromserver[1].Split(new char[] { ';' });
                    ADDRESSID = rozdelenaradka[0];
                    DPSADDRESS = rozdelenaradka[1];

                    // Bit 0x0001 of board register 3 is set and given a second before the address
                    // goes into the low byte of register 4 with mask 255. Convert.ToUInt16 throws
                    // on text that is not a whole number from 0 to 65535, which lands in the catch
                    // below.
                    MODBUS.MaskWriteFunction(1, 3, 0x0001, 0x0001, TbLog);         //Nastaveni adresy
                    Thread.Sleep(1000);
                    ushort address = Convert.ToUInt16(DPSADDRESS);
                    MODBUS.MaskWriteFunction(1,4,255, address, TbLog);
                    Thread.Sleep(1000);
                    Writelog("Set address: " + DPSADDRESS + " " + rozdelenaradka[2]);
                    Writeprotocol("ADDRESS", "Set address: " + DPSADDRESS + " " + rozdelenaradka[2], "OK");
                    node.BackColor = Color.LightGreen;
                }
            // Reached by both paths, so the node is unchecked whether an address was set, left at
            // the default or refused.
            j:
                node.Checked = false;
            }
            catch
            {
                                         
                // Any exception here, such as a reply with too few lines or fields, is reported
                // with the first line of the latest reply.
                Writelog("Smazání přiřazené adresy neproběhlo. " + datafromserver[0]);
                ShowError("Smazání přiřazené adresy neproběhlo.\r\n" + datafromserver[0]);
            }
        }
        /// <summary>
        /// Writes the order item's parameter file to the board. Each reply line is
        /// "register;value", the value is written to the register one higher, and the value is hex
        /// after 0x or decimal otherwise: "10;0x1F" writes 31 to register 11. attemp is shared by
        /// all lines, so three failed writes in the whole file are retried and the fourth throws;
        /// the catch reports it through ShowError and colours the node red.
        /// </summary>
        private void UploadParametrizace(TreeNode node) 
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=parametrizacni_soubor&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            ushort reg = 0;
            ushort value = 0;
            string[] radka;                       
            int attemp = 0;
            int attemp1 = 0;
            try
            {
                // A first reply line of "false" means there is no file; the node then turns grey
                // without an error.
                if (datafromserver[0] != "false")
                {
                    Writelog("Počet parametrů: " + datafromserver.Length.ToString());
                    for (ushort i = 0; i < datafromserver.Length; i++)
                    {                        
                        radka = datafromserver[i].Split(new char[] { ';' });
                        // Tabs are stripped so a value such as "\t0x1F" still parses.
                        radka[1] = radka[1].Replace("\t", "");
                        // The register field goes through Int16 before adding 1, so "-1" becomes
                        // register 0 and a field outside the Int16 range throws into the catch.
                        reg = Convert.ToUInt16((Convert.ToInt16(radka[0]) + 1));
                        if (radka[1].Contains("0x"))
                        {
                            // Base 16 parsing turns "1F" into 31; text that does not parse or
                            // exceeds 0xFFFF throws into the catch.
                            value = Convert.ToUInt16((radka[1].Replace("0x", "")), 16);
                        }
                        else
                        {
                            value = Convert.ToUInt16(radka[1], 10);
                        }
                        while (true)
                        {
                            MODBUS.WriteFunction(1, reg, value, TbLog);
                            if (MODBUS.writeerror != true)
                            {
                                break;
                            }
                            else
                            {
                                Writelog("Parametrizace - REG: " + reg + " VALUE: " + value + "(0x" + value.ToString("X2") + ") - ERROR");                                
                                Writeprotocol("PARAM", reg + " VALUE: " + value + "(0x" + value.ToString("X2") + ")", "ERROR");
                                if (attemp < 3)
                                { attemp++; }
                                else
                                {
                                    // The exception message is MODBUS.modbusStatus, so the text
                                    // ShowError shows includes the last Modbus status.
                                    throw new System.ArgumentException(MODBUS.modbusStatus, "Error");
                                }
                            }
                        }
                        Writelog("Parametrizace - REG: " + reg + " VALUE: " + value + "(0x" + value.ToString("X2") + ") - OK");                        
                        Writeprotocol("PARAM", reg + " VALUE: " + value + "(0x" + value.ToString("X2") + ")", "OK");
                    }
                    // After the last register, bit 0x0001 of board register 3 is set and the last
                    // register and value are written once more; attemp1 allows three retries
                    // across both writes before throwing.
                    while (true)
                    {
                        MODBUS.MaskWriteFunction(1, 3, 0x0001, 0x0001, TbLog);
                        if (MODBUS.writeerror)
                        {
                            if (attemp1 < 3)
                            { attemp1++; }
                            else
                            {
                                throw new System.ArgumentException(MODBUS.modbusStatus, "Error");
                            }
                        }
                        else
                        {
                            MODBUS.WriteFunction(1, reg, value, TbLog);
                            if (MODBUS.writeerror != true)
                            {
                                break;
                            }
                            else
                            {
                                if (attemp1 < 3)
                                { attemp1++; }
                                else
                                {
                                    throw new System.ArgumentException(MODBUS.modbusStatus, "Error");
                                }
                            }
                        }                        
                    }
                    Writelog("Parametrizace: Nahrán parametrizační soubor.");
                    Writeprotocol("PARAM:", "Nahrán parametrizační soubor.","OK");
                    node.BackColor = Color.LightGreen;
                }
                else 
                {
                    Writelog("Parametrizace: Nebyl nalezen žádný parametrizační soubor.");
                    Writeprotocol("PARAM:", "Nebyl nalezen žádný parametrizační soubor", "X");
                    node.BackColor = Color.LightGray;
                }
            }
            catch (Exception ex) 
            {
                Writeprotocol("PARAM:", "Chyba při nahrávání parametrizačního souboru!","ERROR");
                ShowError("Chyba při nahrávání parametrizačního souboru!\r\n" + ex.ToString());
                node.BackColor = Color.Red;
            }
            node.Checked = false;
        }        
        /// <summary>
        /// Compares the scanned board with the boards listed for the product. It passes when field
        /// 0 of any component line equals field 1 of the board's record on the second line of the
        /// info reply. Otherwise every component whose field 1 equals field 6 of the first firmware
        /// row raises ShowError naming the required board. Each reply has its first line blanked,
        /// and any exception, such as a reply with too few lines, returns false without a message.
        /// </summary>
        private bool Vhodnadeska(string idvyrobku)
        {
            try
            {
                string[] datafromserverdesky = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku="+idvyrobku+"&type=komponenty", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                datafromserverdesky[0] = "";

                string[] mainFW = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                mainFW[0] = "";

                // The board record is looked up by FormStart.qrcode, the same scan Start stored as
                // DPSmainserialnumber.
                string[] datafromserverdeska = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps="+FormStart.qrcode, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                datafromserverdeska[0] = "";

                //KONTROLA ZDALI LZE POUZIT DESKU
                foreach (string i in datafromserverdesky)
                {
                    if (i != "") 
                    {
                        if(i.Split(new char[] { ';' })[0] == datafromserverdeska[1].Split(new char[] { ';' })[1])
                        { 
                            Writelog("Načtena vhodná DPS: SN " + FormStart.qrcode);
                            return true;
                        }                    
                    }
                }
                foreach (string i in datafromserverdesky)
                {
                    if (i != "")
                    {
                        if (i.Split(new char[] { ';' })[1] == mainFW[1].Split(new char[] { ';' })[6])
                        {
                            ShowError("Načtena nevhodná deska\r\nMusí být použita deska: " + mainFW[1].Split(new char[] { ';' })[6]);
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
        /// <summary>
        /// Programming method selected by name from UploadChip, so it has to stay public with this
        /// signature; it returns 1 when the upload succeeds and 0 otherwise. It copies the firmware
        /// found for the designator and the first .rpj project in the same folder to the temp
        /// folder, points the copied project at the COM port from the Renesasport setting, uploads,
        /// and calls DeleteTempFolder in both outcomes.
        /// </summary>
        public int UploadRenesasE1(string oznaceniprocesorunadps)
        {
            Writelog("Renesas uploading...");
            RenesasE1 rene = new RenesasE1();
            rene.FoundFW(oznaceniprocesorunadps);

            string FW = rene.lastfirmware;
            string FWPath = Path.GetDirectoryName(FW);
            string FWFilename = Path.GetFileName(FW);

            string destFW = @"C:\Pracovni\AT\Tempfiles\" + FWFilename;

            // Directory.GetFiles without a search option looks only in the firmware's own folder,
            // and RPJ[0] throws when that folder holds no project file.
            string[] RPJ = Directory.GetFiles(FWPath, "*.rpj");
            string rpjfilename = RPJ[0];
            string rpjfilename2 = Path.GetFileName(rpjfilename);
            string destRPJ = @"C:\Pracovni\AT\Tempfiles\" + rpjfilename2;

            // Copy overwrites earlier copies in the temp folder, so each upload uses the current
            // files.
            System.IO.File.Copy(FW, destFW, true);
            System.IO.File.Copy(rpjfilename, destRPJ, true);
            //PORT
            string newport = findsetting.FindValueOf("Renesasport");
            string fileText = System.IO.File.ReadAllText(destRPJ);

            // Finds the first "COM" and extends it over the digits that follow, e.g. "COM12" in
            // "...COM12;...", then replaces every occurrence of that exact text with the
            // configured port. Only the copy is changed; the source project stays as it was.
            if (fileText.Contains("COM"))
            {
                int start = fileText.IndexOf("COM");                
                int end = start + 3;
                while (end < fileText.Length && char.IsDigit(fileText[end])) end++;
                string port = fileText.Substring(start, end - start);
                fileText = fileText.Replace(port, newport);
                System.IO.File.WriteAllText(destRPJ, fileText);
            }
            if (rene.UploadCMD(destFW, destRPJ, oznaceniprocesorunadps))                         //FW Upload
            {
                Writelog(rene.GetLog());
                rene.DeleteTempFolder();
                return 1;          
            }
            else
            {
                Writelog(rene.GetLog());
                rene.DeleteTempFolder();
                return 0;                
            }
        }
        /// <summary>
        /// Second programming method selected by name from UploadChip; it tries the upload at most
        /// twice and returns 1 on exit code 0. Each try makes a new SILAB object, copies the found
        /// firmware to the temp folder, waits two seconds and uploads through the SilabUSB setting;
        /// a failure waits three seconds before the second try. After two failures it writes the
        /// protocol, raises ShowError with the exit-code table and returns 0, so with UploadChip's
        /// three tries up to six uploads can run.
        /// </summary>
        public int UploadSILAB(string oznaceniprocesoru)
        {
            int attemp = 2;
            int pokus = 0;
            SILAB silabupload;
            while (true)
            {            
                pokus++;
                silabupload = new SILAB();
                // A fresh SILAB object per try means each try looks up the firmware path again.
                silabupload.FoundFW(oznaceniprocesoru);                                                                     //Najde cestu k souboru v seznamu načteném ze serveru
                Writelog(@"lastFW " + silabupload.lastfirmware);
                System.IO.File.Copy(silabupload.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(silabupload.lastfirmware), true);            //Nakopírování FW
                Thread.Sleep(2000);
                Writelog(@" Copy - C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(silabupload.lastfirmware));              
               
                // Success is judged only by exitcode after UploadCMD, with 0 meaning success as in
                // the table shown by ShowError below.
                silabupload.UploadCMD(findsetting.FindValueOf("SilabUSB"),@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(silabupload.lastfirmware)); //Program Ebfl
                if (silabupload.exitcode == 0)
                {
                    Writelog(@"Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + silabupload.exitcode + " - OK");                    
                    Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "OK");
                    // uploadedFWfile keeps the path of the last firmware programmed successfully
                    // here.
                    uploadedFWfile = silabupload.lastfirmware;
                    return 1;
                }
                else
                {
                    // pokus counts tries from 1, so the second failure meets attemp = 2 and leaves
                    // the loop.
                    if (pokus >= attemp)
                    {
                        Writelog(@"Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + silabupload.exitcode + " - ERROR!"); break;
                    }
                    else
                    {
                        Thread.Sleep(3000);
                    }
                }                
            }
            Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "ERROR");
            ShowError("Chyba programování SILAB: " + silabupload.exitcode + "\r\n0\tNo Errors\r\n1\tFile name or path Error\r\n2\tCom Port Error\r\n3\tDownload Sequence Error\r\n4\tReset Sequence Error\r\n5\tDevice Erase Error\r\n6\tSet Run Mode Error\r\n7\tError Closing COM Port\r\n8\tInvalid command line options\r\n9\tInvalid Device Number Error (Multi Device only)\r\n10\tInvalid Instruction Register bit Error (Multi Device only)\r\n11 USB Debug Adapter DLL not found\r\n12\tUSB Debug Adapter Error\r\n13\tConnectUSB Command Failed\r\n14\tConnect comand failed\r\n15\tError SetJTAGDeviceAndConnect\r\n16\tError SetJTAGDeviceAndConnectUSB\r\n17\tError getting number of USB Debug adapter devices\r\n18\tUSB debug adapter out of range\r\n19 Error getting USB debug adapter device serial number\r\n20\tVerification error.");
            return 0;
        }
    }
}
