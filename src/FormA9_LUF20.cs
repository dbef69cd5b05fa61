/*
 * Runs an automated fixture test for one board at a time. Start loops once per board: it powers
 * the bench supply over SCPI, opens the Modbus master, takes the board serial from a QR dialog and
 * waits for the fixture's insertion bit before calling Test. Test runs each checked tree node in
 * order. Each step drives fixture outputs through read-modify-write Modbus calls and passes its
 * readbacks to CreateResume, which colours the node and calls ShowError on failure. ShowError
 * latches the shared error flag and unchecks every node, so the remaining steps are skipped.
 * EndTest then uploads the protocol and log, signals the result, waits for the board to be removed
 * and leaves the operator's next choice in FormStart.returnvalue for Start.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Linq;


namespace  AutoTester3
{
	
	public partial class FormA9_LUF20 : Form
	{
        /// <summary>
        /// Used in EndTest to mail the log text when a board fails.
        /// </summary>
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        /// <summary>
        /// Supplies named settings: the COM port and baud rate in Start, the supply IP in
        /// StartTestRigol, and the fixture id in Evidence.
        /// </summary>
        FindSettings findsetting = new FindSettings();
        /// <summary>
        /// SCPI-over-LAN link to the bench supply. Channel 1 powers the fixture from Start onward,
        /// and channel 2 is switched on by UploadTestFW.
        /// </summary>
        scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();

        /// <summary>
        /// Modbus master used by all fixture I/O. Start opens it on every pass of the board loop,
        /// and it is closed when the form closes.
        /// </summary>
        Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();

        /// <summary>
        /// Server client used for counters, firmware lookup, release and registration requests, and
        /// protocol and log upload.
        /// </summary>
        SendDataToServer SERVER= new SendDataToServer();
        /// <summary>
        /// Latched failure flag for the current board. Only ShowError sets it and only Test clears
        /// it; TestINIT, Evidence and EndTest branch on it.
        /// </summary>
        bool error=false;

        /// <summary>
        /// Serial scanned from the QR dialog. It is used in server requests, protocol lines and
        /// printed labels.
        /// </summary>
        private string DPSmainserialnumber;
        /// <summary>
        /// Set only by UploadLPC to the firmware file it found. Evidence prints it, with fixed
        /// folder prefixes removed, on the pass label.
        /// </summary>
        string FWNAME;
        /// <summary>
        /// Firmware id sent by Evidence. Start clears it for each board, and it is filled only
        /// after a successful upload.
        /// </summary>
        string FWID;
        string TESTFW;

        /// <summary>
        /// Scratch array reused for several unrelated server replies, each split into lines.
        /// </summary>
        string[] datafromserver;
        string[] rozdelenaradka;

        /// <summary>
        /// One-word buffer shared by every Modbus read and write. Each test must read values[0]
        /// straight after its own read, because any later call overwrites it; a mask write leaves
        /// the written value there.
        /// </summary>
        ushort[] values = new ushort[1];

        /// <summary>
        /// Controls whether Evidence offers a pass label. Once it is false it stays false for the
        /// life of this form.
        /// </summary>
        bool printlabel = true;
        /// <summary>
        /// Wait in ms between driving a fixture input and sampling the results. Test resets it to
        /// 3500 for each board, and TestIO4 can raise it to 7000 for the steps that follow.
        /// </summary>
        int pushbuttontime = 4000;
        private TextBox TbLog;
        private TextBox TbProtokol;
        private TreeView treeView1;
        private SplitContainer splitContainer4;
        private SplitContainer splitContainer5;
        private SplitContainer splitContainer6;

        private delegate void BarCodeEnd();
        public FormA9_LUF20()
		{
			InitializeComponent();
        }

        /// <summary>
        /// Load runs the whole blocking board loop. The UI stays responsive only through the
        /// DoEvents calls made inside it.
        /// </summary>
        private void FormA9_LUF20_Load(object sender, EventArgs e)
        {
            Start();
        }

        private void FormA9_LUF20_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Releases the port that Start opened.
            MODBUS.Close();
        }

        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            // Reset for each board, because a TestIO4 retry in the previous board may have
            // lengthened it.
            pushbuttontime = 3500;    
            treeView1.SelectedNode = null;
            error = false;
            this.Refresh(); 
            
            //Test je pouze pro vhodnou desku
            if (!Vhodnadeska(FormStart.moduleID))
            {
                // A mismatch does not return. ShowError unchecks all nodes, so every step below is
                // skipped, Evidence does nothing because error is set, and only EndTest does real
                // work.
                ShowError("Načtena nevhodná deska");
            }

            // Each step is gated by its node's Checked state, read just before the call, so an
            // earlier ShowError stops all later steps. The node indices must match the order of
            // the designer's node list.
            if(treeView1.Nodes[0].Checked) //UploadTest
            {
                UploadTestFW(treeView1.Nodes[0]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[1].Checked) //TEST BUTTON1,RELAY1,LED1
            {
                TestIO1(treeView1.Nodes[1]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[2].Checked) // TEST BUTTON2,RELAY2,LED2,
            {
                TestIO2(treeView1.Nodes[2]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[3].Checked) // TEST BUTTON3,RELAY3,LED3
            {
                TestIO3(treeView1.Nodes[3]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[4].Checked) // TEST BUTTON4,LED4
            {
                TestIO4(treeView1.Nodes[4]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[5].Checked) // TEST BUTTON5,LED5
            {
                TestIO5(treeView1.Nodes[5]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[6].Checked) // TEST BUTTON6,RELAY6,LED6
            {
                TestIO6(treeView1.Nodes[6]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[7].Checked) // TEST COVER,RELAY4
            {
                TestIO7(treeView1.Nodes[7]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[8].Checked) // TEST EXT SW,RELAY5
            {
                TestIO8(treeView1.Nodes[8]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[9].Checked) //TEST STANDBY
            {
                TestSTANDBY(treeView1.Nodes[9]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[10].Checked) //TEST INIT          
            {
                TestINIT(treeView1.Nodes[10]);
                Application.DoEvents();
            }
            if(treeView1.Nodes[11].Checked) //TEST IR
            {
                TestIR(treeView1.Nodes[11]);
                Application.DoEvents();
            }            
            if (treeView1.Nodes[12].Checked) //Upload FW
            {
                UploadFW(treeView1.Nodes[12]);
                Application.DoEvents();
            }
            // Runs after every step but registers the board only when no error has latched.
            Evidence(FormStart.moduleID);
            Application.DoEvents();

            //Konec testu
            EndTest();
        }
        /// <summary>
        /// Order matters here: the protocol and log are sent first, then the mains outputs are cut,
        /// then the result is signalled, and only after that does the method wait for the board to
        /// be removed.
        /// </summary>
        private void EndTest()
        {
            try
            {                
                //Odesílani logu a protokolu 
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, ("protocol"), TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, ("log"), TbLog.Text, error);
                //Odpoj 230AC
                ModbusMaskWriteFunction(1, 10, 65535, 0);
                // The write just above clears every bit of register 10 on slave 1. With a full
                // mask it is sent even when the preceding read fails.
                Writelog("Power OFF 230AC");
                if (!error)
                {                    
                    // The result is shown on bits 8–11 of register 13 (15*256 = 3840): two 100 ms
                    // pulses for a pass, or three 200 ms pulses for a failure, which also mails
                    // the log.
                    ModbusMaskWriteFunction(1, 13, 65535, (15 * 256));
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 13, 65535, 0);
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 13, 65535, (15 * 256));
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 13, 65535, 0);
                }
                else
                {
                    ModbusMaskWriteFunction(1, 13, 65535, (15 * 256));
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(1, 13, 65535, 0);
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(1, 13, 65535, (15 * 256));
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(1, 13, 65535, 0);
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(1, 13, 65535, (15 * 256));
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(1, 13, 65535, 0);
                    email.SEND(this.Name, TbLog.Text);
                }
                Writelog("Odeberte desku...");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Both branches poll bit 7 (value 128) of register 17 every 500 ms until it clears.
            // Start waits for the same bit to become set on insertion. The final dialog's choice
            // is left in FormStart.returnvalue for Start.
            if (error)
            {
                FormWhatDoNext dwn = new FormWhatDoNext("Odeberte špatnou DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Salmon, "");
                dwn.Show();

                ModbusReadFunction(1, 17);
                while ((values[0] & 128) > 0)
                {
                    ModbusReadFunction(1, 17);
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(500);
                }
                dwn.Close();
                FormWhatDoNext wdn = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                wdn.ShowDialog();
            }
            else
            {
                FormWhatDoNext dwn = new FormWhatDoNext("DPS je otestovaná a funkční.\r\nOdeberte otestovanou DPS z fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.LightGreen, "");
                dwn.Show();
                ModbusReadFunction(1, 17);
                while ((values[0] & 128) > 0)
                {
                    ModbusReadFunction(1, 17);
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(500);
                }
                dwn.Close();
                FormWhatDoNext wdn = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                wdn.ShowDialog();
            }
        }
        /// <summary>
        /// Only the first error for a board has any effect: it offers an error label, appends to
        /// the protocol, unchecks all nodes and latches error. Later calls do nothing until Test
        /// clears the flag.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (!error)
            {
                FormWhatDoNext wdn = new FormWhatDoNext(chyba + "\r\n" + "Chcete vytisknout označovací štítek?" + "\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, @"\automat\error.jpg");
                wdn.ShowDialog();
                // The code treats 1 (the first label, print) as printing; 3 and any other value
                // print nothing.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        #region //Tisk nálepky
                        // Padding to 130 characters keeps both Substring calls in range. Line1
                        // gets characters 0–59 and Line2 gets 60–129. A 20-character message
                        // therefore fills Line1 with its text plus spaces and Line2 with spaces
                        // only, and text beyond 130 characters is not printed.
                        chyba = chyba.PadRight(130, ' ');
                        string Descript = "ERROR: ";
                        string Line1 = chyba.Substring(0, 60);
                        string Line2 = chyba.Substring(60, 70);
                        string Operator = FormStart.uzivatelJmeno;
                        string DTime = (DateTime.Now).ToString();
                        string Batch;
                        Batch = DPSmainserialnumber;
                        string Box = DPSmainserialnumber;
                        string status = "ERROR";
                        string count = "1";
                        string printer = FormStart.printerNAME;
                        PrintLabelviamng pl = new PrintLabelviamng();
                        pl.Print(Descript, Line1, Line2, Operator, DTime, Batch, Box, status, count, printer);
                        #endregion
                        break;
                    case 3:
                        break;
                }
                // The padded message is written here, so this protocol line carries trailing
                // spaces out to 130 characters.
                TbProtokol.AppendText(System.DateTime.Now.ToString() + " ERROR: " + chyba + "\r\n");
                foreach (TreeNode nitem in treeView1.Nodes)
                {
                    nitem.Checked = false;
                }
                error = true;
            }
        }
        /// <summary>
        /// Fills FormStart.FW from the server's firmware list for the product and returns true. The
        /// first line is dropped as a header. A reply of one line or fewer means no firmware,
        /// raises ShowError and returns false.
        /// </summary>
        private bool FindFWs(string moduleid)
        {
            #region načítání z serveru
            // Načítání chip SN,PN firmware z databáze
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            //Pokud bsahuje víc než jeden řádek
            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";
                int j = 0;
                // The array has one row per line after the header. Blank lines are skipped and j
                // counts only filled rows. For example, a header, two rows and a trailing newline
                // give 4 lines and a 3-row array whose last row stays null.
                FormStart.FW = new string[((datafromserver.Length) - 1), 4];
                foreach (string radka in datafromserver)
                {
                    if (radka != "")
                    {
                        rozdelenaradka = radka.Split(new Char[] { ';' });
                        // Takes columns 4, 3, 2 and 0 of each ';' line. UploadChip matches column
                        // 4 against the board designation and column 3 against processor types.
                        // Column 2, with slashes turned into backslashes, is what gets written to
                        // the protocol.
                        FormStart.FW[j, 0] = rozdelenaradka[4];
                        FormStart.FW[j, 1] = rozdelenaradka[3];
                        FormStart.FW[j, 2] = rozdelenaradka[2].Replace("/", "\\");
                        FormStart.FW[j, 3] = rozdelenaradka[0];// ID firmware
                        Writelog("Nalezený FW #" + j.ToString() + ": " + rozdelenaradka[2].Replace(" / ", "\\"));
                        j++;
                    }
                }
                return true;
            }
            else
            {
                ShowError("Nebyl nalezen žádný FW!" + "\r\n" + "Zkontrolujte napárování FW k výrobku: " + moduleid);
                return false;
            }
            #endregion

        }
        /// <summary>
        /// Each pass of the loop handles one board. The loop ends by closing the form, by an
        /// exception, or by the operator's choice after EndTest.
        /// </summary>
        private void Start()
        {
            // One retry count is shared by supply failures and empty scans, and it is never reset.
            // The first two failures retry (0→1, 1→2); the third in this form's lifetime closes
            // the form.
            int failed = 0;

            try
            {
                this.Text = FormStart.moduleNAME;
                findpic.FIND("automat", splitContainer5.Panel2, this.Name);

                while (true)
                {
                    FWID = "";
                    FormStart.work = "";      
                    // Per-board reset: a new protocol and log, every step checked and grey, and
                    // FWID cleared.
                    SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                    foreach (TreeNode nitem in treeView1.Nodes)
                    {
                        nitem.Checked = true;
                        nitem.BackColor = Color.LightGray;
                    }
                    treeView1.SelectedNode=null;
                    treeView1.Refresh();
                    this.Text = FormStart.moduleNAME;
                    findpic.FIND("automat", splitContainer5.Panel2, this.Name);
                    KillProcess QB = new KillProcess("qbp");

                    if (!StartTestRigol())
                    {
                        if (failed < 2)
                        {
                            failed++;
                            continue;
                        }
                        else { this.Close(); break; }
                    }

                    // Channel 1 was configured by StartTestRigol. The 2 s wait comes before the
                    // port is opened and the fixture is addressed.
                    RIGOLDP832A.writeLine(":OUTP CH1,ON");
                    System.Threading.Thread.Sleep(2000); 

                    MODBUS.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One);
                    // Clears all register 10 outputs on slave 1 before the board is scanned.
                    ModbusMaskWriteFunction(1, 10, 65535, 0);
                    FormStart.qrcode = null;
                    FormQRCode fqr = new FormQRCode("Načti DPS");
                    fqr.ShowDialog();
                    DPSmainserialnumber = FormStart.qrcode;
                    // The ?? "" guard lets PadLeft run when the dialog left no code. A short code
                    // such as "42" is logged as "000042".
                    TbProtokol.AppendText(System.DateTime.Now.ToString() + " AUT: Načtena základní DPS s číslem "+(DPSmainserialnumber ?? "").PadLeft(6, '0')+ "\r\n" );
                    Writelog(FormStart.qrcode);
                    // An empty, null or all-zero serial counts as a failed scan and uses the same
                    // retry counter as supply errors.
                    if (DPSmainserialnumber == "" || DPSmainserialnumber == null ||DPSmainserialnumber== "000000")
                    {
                        if (failed < 2)
                        {
                            failed++;
                            continue;
                        }
                        else
                        {
                            this.Close();
                            break;
                        }
                    }
                    else
                    {
                        FormWhatDoNext wdn = new FormWhatDoNext("Vložte DPS.", "", "", "", "", Color.LightGray, Color.LightGray,Color.LightGray, Color.Salmon, Color.Yellow, "");
                        wdn.Show();
                        #region Check modbus on load
                        ModbusReadFunction(1, 17);
                        // Blocks until slave 1 answers, rewriting the log box with a status line
                        // every 500 ms.
                        while (MODBUS.readerror)
                        {
                            ModbusReadFunction(1, 17);
                            TbLog.Text = System.DateTime.Now.ToString() + ": Master module not communicate! \r\n";
                            Application.DoEvents();
                            System.Threading.Thread.Sleep(500);
                        }
                        #endregion
                        // Waits for bit 7 (value 128) of register 17 to be set, which is when the
                        // "insert board" prompt closes. For example, a reading of 130 (bits 7 and
                        // 1) ends the wait, while 2 keeps polling.
                        while ((values[0] & 128) == 0)
                        {
                            ModbusReadFunction(1, 17);
                            TbLog.Text = System.DateTime.Now.ToString() + ": Vložte DPS... ("+ values[0]+") \r\n";
                            Application.DoEvents();
                            System.Threading.Thread.Sleep(500);
                        }                    
                        wdn.Close();
                        Test();
                    }
                    // Both supply channels are switched off after every board, whatever the
                    // result.
                    RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                    RIGOLDP832A.writeLine(":OUTP CH2,OFF");
                    // Acts on the value left by the last dialog. 1 repeats the loop for the next
                    // board. 2 and 3 close the form with different FormStart.work values. 4 or any
                    // other value leaves the loop with the form still open.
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
                    break;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the board loop. Outputs are then switched off inside their
                // own try, so a second failure is only logged.
                Writelog(ex.ToString());
                try
                {
                    RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                    RIGOLDP832A.writeLine(":OUTP CH2,OFF");
                    ModbusMaskWriteFunction(1, 10, 65535, 0);
                }
                catch (Exception ex2)
                {
                    Writelog(ex2.ToString());
                }
            }
           
        }
        /// <summary>
        /// Connects to the supply at the configured IP on port 5555 and checks that the *IDN? reply
        /// contains the expected model identity. It then selects channel 1 and sets a 2.5 A limit
        /// at 27 V. A mismatch or any exception logs the problem, shows a message and returns
        /// false.
        /// </summary>
        private bool StartTestRigol()
        {
            try
            {
                //Prochecknutí power zdroje RIGOL DP832
                RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine("*IDN?");
                string data = RIGOLDP832A.readLine().ToString();

                if (data.Contains("RIGOL TECHNOLOGIES,DP832A"))
                {
                    Writelog("Power source RigolDP832 connected.");
                    // The channel is selected first because CURR and VOLT apply to the selected
                    // channel. The 100 ms pauses space out the commands.
                    RIGOLDP832A.writeLine(":INST CH1");
                    System.Threading.Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":CURR 2.5");
                    System.Threading.Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":VOLT 27");
                    System.Threading.Thread.Sleep(100);

                    return true;
                }
                else
                {
                    TbLog.AppendText(System.DateTime.Now.ToString() + ": Power source RigolDP832 not connected!" + "\r\n");
                    MessageBox.Show("Power source RigolDP832 not connected!" + "\r\n");
                    return false;
                }
            }
            catch
            {
                TbLog.AppendText(System.DateTime.Now.ToString() + ": Power source RigolDP832 not connected!" + "\r\n");
                MessageBox.Show("Power source RigolDP832 not connected!" + "\r\n");
                return false;
            }
        }
        /// <summary>
        /// Opens the clicked picture's file with the shell's default handler. Senders that are not
        /// a PictureBox are ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
		{
			PictureBox pb = sender as PictureBox;

			if (pb != null)
			{
				Process.Start(pb.ImageLocation);
			}
		}       
        /// <summary>
        /// The DoEvents call lets the log repaint while the blocking test sequence runs on the UI
        /// thread.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(System.DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }
        /// <summary>
        /// Pads "fce: message" with spaces to 70 characters so the |Status| column lines up; longer
        /// text gets no padding. For example, "RELAY 1: Test RELAY 1" is 21 characters and gets 49
        /// spaces.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string text = fce + ": " + message;
            int mezi = 70 - (text.Length);
            string text2 = text;
            for (int i = 0; i < mezi;i++)
            {
                text2 = text2 + " ";
            }
            TbProtokol.AppendText(System.DateTime.Now.ToString() + " " + text2 +"|"+Status+ "|\r\n");
            Application.DoEvents();
        }
        /// <summary>
        /// Drives bit 0 of register 10 on slave 1, waits, reads relay bit 0 of register 17 and LED
        /// register 7 on slave 2, then releases the input. A reading below 4000 counts as lit.
        /// BUTTON passes if the LED is at most 4000 or the relay bit is set. For example, AIN 3000
        /// with ref1 0 passes BUTTON and LED but fails RELAY.
        /// </summary>
        private void TestIO1(TreeNode node)
        {
            ModbusMaskWriteFunction(1, 10, 1, 1);
            System.Threading.Thread.Sleep(pushbuttontime);
            ModbusReadFunction(1, 17);
            int ref1 = values[0] & 1;
            Writelog("RELAY value: " + ref1);
            ModbusReadFunction(2, 7);
            int AIN = values[0];
            Writelog("LED value: " + AIN);
            ModbusMaskWriteFunction(1, 10, 1, 0);

            CreateResume("BUTTON 1", ((AIN <= 4000) | (ref1 != 0)), node);
            CreateResume("RELAY 1", (ref1 > 0), node);
            CreateResume("LED 1", (AIN < 4000), node);
        }
        /// <summary>
        /// Same pattern as TestIO1, using bit 1 (value 2) of register 10, relay bit 1 of register
        /// 17 and LED register 8.
        /// </summary>
        private void TestIO2(TreeNode node)
        {
            ModbusMaskWriteFunction(1, 10, 2, 2);
            System.Threading.Thread.Sleep(pushbuttontime);
            ModbusReadFunction(1, 17);
            int ref1 = values[0] & 2;
            Writelog("RELAY value: " + ref1);
            ModbusReadFunction(2, 8);
            int AIN = values[0];
            Writelog("LED value: " + AIN);
            ModbusMaskWriteFunction(1, 10, 2, 0);

            CreateResume("BUTTON 2", ((AIN <= 4000) | (ref1 != 0)), node);
            CreateResume("RELAY 2", (ref1 > 0), node);
            CreateResume("LED 2", (AIN < 4000), node);
        }
        /// <summary>
        /// Same pattern as TestIO1, using bit 2 (value 4) of register 10, relay bit 2 of register
        /// 17 and LED register 9.
        /// </summary>
        private void TestIO3(TreeNode node)
        {
            ModbusMaskWriteFunction(1, 10, 4, 4);
            System.Threading.Thread.Sleep(pushbuttontime);
            ModbusReadFunction(1, 17);
            int ref1 = values[0] & 4;
            Writelog("RELAY value: " + ref1);
            ModbusReadFunction(2, 9);
            int AIN = values[0];
            Writelog("LED value: " + AIN);
            ModbusMaskWriteFunction(1, 10, 4, 0);

            CreateResume("BUTTON 3", ((AIN <= 4000) | (ref1 != 0)), node);
            CreateResume("RELAY 3", (ref1 > 0), node);
            CreateResume("LED 3", (AIN < 4000), node);
        }
        /// <summary>
        /// Has no relay check. It drives bit 3 (value 8) of register 10 and reads LED register 10.
        /// The loop exits on a reading of at most 4000 or after the third try. After any miss,
        /// pushbuttontime becomes 7000 ms, and that also applies to every later step for this
        /// board.
        /// </summary>
        private void TestIO4(TreeNode node)
        {
            int counter = 0;
            int AIN;
            while(true)
            {
                counter++;
                ModbusMaskWriteFunction(1, 10, 8, 8);
                System.Threading.Thread.Sleep(pushbuttontime);
                ModbusReadFunction(2, 10);
                AIN = values[0];
                Writelog("LED value: " + AIN);
                ModbusMaskWriteFunction(1, 10, 8, 0);
                if(AIN <= 4000)
                {
                    break;
                }
                if(counter >= 3)
                {
                    break;
                }
                Writelog("Opakuji test. Zpomaluji test.");
                pushbuttontime = 7000;
            }

            // Both results come from the same reading, so they pass or fail together.
            CreateResume("BUTTON OR LED  4", (AIN < 4000), node);
            CreateResume("LED 4", (AIN < 4000), node);
        }
        /// <summary>
        /// Single try using bit 4 (value 16) and LED register 11. Both results share one reading.
        /// </summary>
        private void TestIO5(TreeNode node)
        {
            ModbusMaskWriteFunction(1, 10, 16, 16);
            System.Threading.Thread.Sleep(pushbuttontime);
            ModbusReadFunction(2, 11);
            int AIN = values[0];
            Writelog("LED value: " + AIN);
            ModbusMaskWriteFunction(1, 10, 16, 0);
            
            CreateResume("BUTTON OR LED 5", (AIN < 4000), node);
            CreateResume("LED 5", (AIN < 4000), node);
        }
        /// <summary>
        /// The first write sets bit 7 and clears bits 0–6 of register 10 (mask 255, value 128),
        /// which drops bit 6 left by the upload steps. The test then drives bit 5 (value 32) and
        /// checks relay bit 5 and LED register 12.
        /// </summary>
        private void TestIO6(TreeNode node)
        {
            ModbusMaskWriteFunction(1, 10, 255, 128);
            ModbusMaskWriteFunction(1, 10, 32, 32);
            System.Threading.Thread.Sleep(pushbuttontime);
            ModbusReadFunction(1, 17);
            int ref1 = values[0] & 32;
            Writelog("RELAY value: " + ref1);
            ModbusReadFunction(2, 12);
            int AIN = values[0];
            Writelog("LED value: " + AIN);
            ModbusMaskWriteFunction(1, 10, 32, 0);

            CreateResume("BUTTON 6", ((AIN <= 4000) | (ref1 != 0)), node);
            CreateResume("RELAY 6", (ref1 > 0), node);
            CreateResume("LED 6", (AIN < 4000), node);
        }
        /// <summary>
        /// Drives bit 0 of register 5 on slave 3 and checks only bit 6 (value 64) of register 17 on
        /// slave 1. Both results share that bit.
        /// </summary>
        private void TestIO7(TreeNode node)
        {
            ModbusMaskWriteFunction(3, 5, 1, 1);
            System.Threading.Thread.Sleep(pushbuttontime);
            ModbusReadFunction(1, 17);
            int ref1 = values[0] & 64;
            Writelog("RELAY value: " + ref1);
            ModbusMaskWriteFunction(3, 5, 1, 0);

            CreateResume("COVER INPUT", (ref1 > 0), node);
            CreateResume("RELAY 4", (ref1 > 0), node);
        }
        /// <summary>
        /// Drives bit 1 of register 5 on slave 3 and checks bit 4 (value 16) of register 17. Both
        /// results share that bit.
        /// </summary>
        private void TestIO8(TreeNode node)
        {
            ModbusMaskWriteFunction(3, 5, 2, 2);
            System.Threading.Thread.Sleep(pushbuttontime);
            ModbusReadFunction(1, 17);
            int ref1 = values[0] & 16;
            Writelog("RELAY value: " + ref1);
            ModbusMaskWriteFunction(3, 5, 2, 0);

            CreateResume("EXT SW INPUT", (ref1 > 0), node);
            CreateResume("RELAY 5", (ref1 > 0), node);
        }
        /// <summary>
        /// No input is driven. Every relay bit used by the IO tests (1, 2, 4, 64, 16 and 32) must
        /// be clear, and LED registers 7–12 must all read above 4000. One read of register 17
        /// serves all six relay checks, because values[0] is not overwritten until the LED reads.
        /// </summary>
        private void TestSTANDBY(TreeNode node)
        {
            System.Threading.Thread.Sleep(pushbuttontime);
            ModbusReadFunction(1, 17);
            int ref1 = values[0] & 1;
            Writelog("RELAY value: " + ref1);
            CreateResume("RELAY 1", (ref1 == 0), node);
            ref1 = values[0] & 2;
            Writelog("RELAY value: " + ref1);
            CreateResume("RELAY 2", (ref1 == 0), node);
            ref1 = values[0] & 4;
            Writelog("RELAY value: " + ref1);
            CreateResume("RELAY 3", (ref1 == 0), node);
            ref1 = values[0] & 64;
            Writelog("RELAY value: " + ref1);
            CreateResume("RELAY 4", (ref1 == 0), node);
            ref1 = values[0] & 16;
            Writelog("RELAY value: " + ref1);
            CreateResume("RELAY 5", (ref1 == 0), node);
            ref1 = values[0] & 32;
            Writelog("RELAY value: " + ref1);
            CreateResume("RELAY 6", (ref1 == 0), node);
            System.Threading.Thread.Sleep(pushbuttontime);
            ModbusReadFunction(2, 7);
            int AIN = values[0];
            Writelog("LED value: " + AIN);
            CreateResume("LED 1", (AIN > 4000), node);
            ModbusReadFunction(2, 8);
            AIN = values[0];
            Writelog("LED value: " + AIN);
            CreateResume("LED 2", (AIN > 4000), node);
            ModbusReadFunction(2, 9);
            AIN = values[0];
            Writelog("LED value: " + AIN);
            CreateResume("LED 3", (AIN > 4000), node);
            ModbusReadFunction(2, 10);
            AIN = values[0];
            Writelog("LED value: " + AIN);
            CreateResume("LED 4", (AIN > 4000), node);
            ModbusReadFunction(2, 11);
            AIN = values[0];
            Writelog("LED value: " + AIN);
            CreateResume("LED 5", (AIN > 4000), node);
            ModbusReadFunction(2, 12);
            AIN = values[0];
            Writelog("LED value: " + AIN);
            CreateResume("LED 6", (AIN > 4000), node);
        }
        /// <summary>
        /// Pulses bit 3 of register 5 on slave 3 low for 2 s, then high for 4 s, and expects LED
        /// register 12 below 4000. It retries until a pass or the third attempt (attempt 0, 1, 2),
        /// then drives the bit low again.
        /// </summary>
        private void TestIR(TreeNode node)
        {
            int attempt = 0;
            int AIN;
            bool verdict;

            while (true)
            {
                ModbusMaskWriteFunction(3, 5, 8, 0);
                System.Threading.Thread.Sleep(2000);
                ModbusMaskWriteFunction(3, 5, 8, 8);
                System.Threading.Thread.Sleep(4000);
                ModbusReadFunction(2, 12);
                AIN = values[0];
                Writelog("LED value: " + AIN);
                verdict = AIN < 4000;
                if (verdict || (attempt >= 2))
                {
                    break;
                }
                attempt++;
            }
            ModbusMaskWriteFunction(3, 5, 8, 0);

            CreateResume("IR", verdict, node);
        }
        /// <summary>
        /// Holds bit 2 of register 5 on slave 3 for twice pushbuttontime and expects LED register
        /// 12 below 4000. The OFF check after release runs only if no error has latched yet,
        /// including errors from earlier steps.
        /// </summary>
        private void TestINIT(TreeNode node)
        {
            ModbusMaskWriteFunction(3, 5, 4, 4);
            System.Threading.Thread.Sleep(pushbuttontime*2);
            ModbusReadFunction(2, 12);
            int AIN = values[0];
            Writelog("LED value: " + AIN);
            ModbusMaskWriteFunction(3, 5, 4, 0);
            CreateResume("INIT ON", (AIN < 4000), node);
            if (!error)
            {
                System.Threading.Thread.Sleep(pushbuttontime*2);
                ModbusReadFunction(2, 12);
                AIN = values[0];
                Writelog("LED value: " + AIN);
                CreateResume("INIT OFF", (AIN > 4000), node);
            }
        }
        /// <summary>
        /// Loads the firmware table, then asks the server to release the board for programming. If
        /// the first reply line contains OK, UploadChip runs for designation "U1"; otherwise
        /// ShowError is raised. If FindFWs fails, it has already raised its own error.
        /// </summary>
        private void UploadFW(TreeNode node)
        {
            if (FindFWs(FormStart.moduleID))
            {
                string[] data;
                data = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + (DPSmainserialnumber) + "&id_zamestnance=" + (FormStart.UzivatelID), "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("Uvolnit DPS k programování?");
                // Split always returns at least one element, so data[0] exists even for an empty
                // reply.
                if (data[0].Contains("OK") && data[0] != null)
                {
                    Writelog("DPS uvolněna k programování." + data[0]);
                    UploadChip("U1", node);   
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
        /// Registers FWID for the board together with the order item, fixture and employee ids. It
        /// succeeds only if the first reply line equals "OK;" + serial, for example "OK;001234" for
        /// serial 001234. A mismatch shows a message and a protocol line but does not set error.
        /// </summary>
        private void Evidence(string idvyrobku)
        {
            if (!error)
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + (DPSmainserialnumber) + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + (FormStart.UzivatelID) + "&id_firmwaru=" + FWID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + (DPSmainserialnumber) + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + (FormStart.UzivatelID) + "&id_firmwaru=" + FWID);
                Writelog(datafromserver[0]);
                if (datafromserver[0] == "OK;" + DPSmainserialnumber) // pokud je evidence v pořádku pak pokraču dál
                {                   
                    TbProtokol.AppendText(System.DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n");

                    // Here the third label (value 3) prints and keeps printlabel true. 1 or any
                    // other value sets it false, so later boards in this form pass without being
                    // asked.
                    if (printlabel)
                    {
                        FormWhatDoNext wdn = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n" + " Chcete vytisknout označovací štítek?" + "\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        wdn.ShowDialog();
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                printlabel = false;
                                break;
                            case 3:
                                #region //Tisk nálepky
                                string Descript = "Otestovano na: " + FormStart.kazetaNAME;
                                string partnumber = "PN: " + FormStart.moduleID;                                
                                // FWNAME is null-coalesced so the label still prints when
                                // UploadLPC never ran. The Replace calls strip fixed folder
                                // prefixes from the path.
                                string artwork =" " + (FWNAME ?? "").Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\","");
                                string Operator = FormStart.uzivatelJmeno;
                                string DTime = (DateTime.Now).ToString();
                                string Batch;
                                Batch = DPSmainserialnumber;
                                string Box = "DPSSN: " + DPSmainserialnumber;
                                string status = "TESTED";
                                string count = "1";
                                string printer = FormStart.printerNAME;
                                PrintLabelviamng pl = new PrintLabelviamng();
                                pl.Print(Descript, partnumber, artwork, Operator, DTime, Batch, Box, status, count, printer);
                                printlabel = true;
                                #endregion
                                break;
                            default:
                                printlabel = false;
                                break;
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    TbProtokol.AppendText(System.DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!\r\n"+ datafromserver[0] + "\r\n");
                }
            }
        }
        /// <summary>
        /// Sets channel 2 to 3.3 V with a 0.1 A limit and turns it on, then sets bits 6 and 7 of
        /// register 10 (mask 255 clears bits 0–5). It copies the test firmware path from a product
        /// parameter to a local temp folder and flashes it; exit code 0 passes. Afterwards bits 0–7
        /// are cleared and bits 6–7 set again, with a 2 s wait after each.
        /// </summary>
        public void UploadTestFW(TreeNode node)
        {
            RIGOLDP832A.writeLine(":INST CH2");
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":CURR 0.1");
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":VOLT 3.3");
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":OUTP CH2,ON");
            ModbusMaskWriteFunction(1, 10, 255, (128 + 64));

            System.Threading.Thread.Sleep(2000);
            FlashMagic LPC = new FlashMagic();
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + (FormStart.moduleID) + "&id_param=69", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // Doubled backslashes in the server reply are collapsed before the path is used.
            TESTFW = datafromserver[0].Replace("\\\\", "\\");
            Writelog("Test FW: " + TESTFW);
            // The true argument overwrites any earlier copy of the same file name.
            File.Copy(TESTFW, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(TESTFW), true);  
            LPC.UploadCMD("LPC824M201JHI33", "0.000000", "0", "2", "115200", @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(TESTFW));
           
            Writelog("Upload exit code:" + LPC.exitcode.ToString());
            if (LPC.exitcode == 0)
            {
                node.BackColor = Color.LightGreen;
                Writelog("Test FW upload OK.");
            }
            else
            {
                node.BackColor = Color.Red;
                ShowError("Test FW ERROR");
            }
            ModbusMaskWriteFunction(1, 10, 255, 0);
            System.Threading.Thread.Sleep(2000);
            ModbusMaskWriteFunction(1, 10, 255, (128 + 64));
            System.Threading.Thread.Sleep(2000);
          
        }
        private bool Vhodnadeska(string idvyrobku)
        {
            try
            {
                string[] components;
                components = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                components[0] = "";

                string[] Firmware;
                Firmware = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                Firmware[0] = "";

                string[] DPS;
                DPS = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + FormStart.qrcode, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                DPS[0] = "";

                foreach (string radka in components)
                {
                    if (radka != "")
                    {
                        if (radka.Split(new Char[] { ';' })[0] == DPS[1].Split(new Char[] { ';' })[1])
                        {
                            Writelog("Načtena vhodná deska.");
                            return true;
                        }
                    }
                }

                foreach (string radka in components)
                {
                    if (radka != "")
                    {
                        if (radka.Split(new Char[] { ';' })[1] == Firmware[1].Split(new Char[] { ';' })[6])
                        {
                            MessageBox.Show("Musí být použita deska: " + Firmware[1].Split(new Char[] { ';' })[6]);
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
        /// Reads one holding register with FC3 into values. Register numbers in this file are
        /// 1-based, so 17 is sent as 16. A failed read is only logged.
        /// </summary>
        private void ModbusReadFunction(Byte address, ushort register)
        {         
            MODBUS.SendFc3(address,(ushort)(register - 1), 1, ref values);
            if(MODBUS.readerror)
            {
                TbLog.AppendText(System.DateTime.Now.ToString() + ": MODBUS READ ERROR! " + "Address:" + address + " Register:" + register + " \r\n");
            }  
        }
        /// <summary>
        /// Read-modify-write: clears the mask bits, ORs in setvalue, and writes back with FC16, so
        /// bits outside the mask keep their value. For example, 160 with mask 8 and value 8 becomes
        /// 160 &amp; ~8 = 160, then 160 | 8 = 168. If the read fails, the write is skipped unless
        /// the mask is 65535, where the old value no longer matters.
        /// </summary>
        private void ModbusMaskWriteFunction(Byte address, ushort register, ushort mask, ushort setvalue)
        {     
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            values[0] = (ushort)(values[0] & (~mask));
            values[0] = (ushort)(values[0] | (setvalue));
            if (MODBUS.readerror)
            {
                TbLog.AppendText(System.DateTime.Now.ToString() + ": MODBUS READ ERROR! " + "Address:" + address + " Register:" + register + "Value:" + setvalue + " \r\n");
                if (mask != 65535) return;
            }  
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values); 
            if (MODBUS.writeerror)
            {
                TbLog.AppendText(System.DateTime.Now.ToString() + ": MODBUS WRITE ERROR! "+ "Address:" + address + " Register:" + register + "Value:" + setvalue + " \r\n");
            }           
        }
        /// <summary>
        /// Writes one log line and one protocol row, then colours the node green or red; a failure
        /// also calls ShowError. Each call overwrites the node colour, so the node shows the last
        /// result checked for it.
        /// </summary>
        private void CreateResume(string control,bool resume,TreeNode node)
        {
            if (resume)
            {
                Writelog(control + " OK");
                Writeprotocol(control,"Test " + control, "OK");                
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog(control + " ERROR");
                Writeprotocol(control, "Test " + control, "ERROR");                
                node.BackColor = Color.Red;
                ShowError("Test "+ control + ": ERROR");
            }
        }
        /// <summary>
        /// Tries every pair of firmware row and processor-table row. A pair matches when firmware
        /// column 1 contains the processor type and column 0 contains the designation. The matching
        /// table entry's function name is invoked by reflection on this form. GetMethod(string)
        /// finds only public methods, so that method must be public, take one string and return an
        /// int, with 1 meaning success, as UploadLPC does.
        /// </summary>
        private void UploadChip(string oznaceninaDPS,TreeNode node)
        {
            for (int j = 0; j < (FormStart.FW.GetLength(0)); j++) //Nalezení data a SN firmware
            {
                for (int i = 0; i < (FormStart.PROCESORTYPE.GetLength(0)); i++)//Nalezení funkce programování
                {
                    if (FormStart.FW[j, 1].Contains(FormStart.PROCESORTYPE[i, 0]))
                    {
                        if (FormStart.FW[j, 0].ToString().Contains(oznaceninaDPS)) //Výběr správného firmware pro správnou DPS
                        {
                            string tempvalue = FormStart.PROCESORTYPE[i, 1];
                            Writelog("Programovací fce:" + tempvalue);
                            // An empty function name only shows a message; no error is latched.
                            if (tempvalue == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                            }
                            else if (DPSmainserialnumber != "" && DPSmainserialnumber != null)
                            {
                                Type thisType = this.GetType();
                                MethodInfo method = thisType.GetMethod(tempvalue);
                                Writelog("Spouštění metody");
                                // On success, FWID is taken from the matching row, replacing the
                                // value UploadLPC set.
                                int err = (int)method.Invoke(this, new object[] { oznaceninaDPS });
                                if (err == 1)
                                {
                                    Writeprotocol("FW",FormStart.FW[j, 2].ToString(),"OK");
                                    FWID = FormStart.FW[j, 3]; // FIRMWARE ID
                                }
                                else
                                {
                                    Writeprotocol("FW", "FW nebyl nahrán na DPS"+ DPSmainserialnumber, "ERROR");
                                    node.BackColor = Color.Red;
                                    node.Checked = false;
                                    ShowError("FW nelze nahrát do DPS"+ DPSmainserialnumber);
                                }
                            }
                        }
                    }
                }
            }
            }
        /// <summary>
        /// Sets bits 6 and 7 of register 10 and waits. The programmer object then finds the
        /// firmware for the designation, and the file is copied to the temp folder and flashed.
        /// Returns 1 on exit code 0 and 0 otherwise, which is the contract UploadChip checks. FWID
        /// comes from the first firmware row, and FWNAME from the file that was found.
        /// </summary>
        public int UploadLPC(string oznaceniprocesoru)
        {
            ModbusMaskWriteFunction(1, 10, 255, (128 + 64));
            System.Threading.Thread.Sleep(2000);

            FlashMagic LPC = new FlashMagic(); 
            LPC.FoundFW(oznaceniprocesoru);
            FWID = FormStart.FW[0, 3];
            FWNAME = LPC.lastfirmware;
            File.Copy(FWNAME, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(FWNAME), true);
            System.Threading.Thread.Sleep(1000);
            LPC.UploadCMD("LPC824M201JHI33", "0.000000", "0", "2", "115200", @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(FWNAME));
            if(LPC.exitcode != 0)
            {
                return 0;
            }
            return 1;
        }
	}
}
