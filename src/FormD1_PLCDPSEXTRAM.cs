	/*
	 * Runs a production test on one controller board after another. Load calls Start, which calls
	 * Test, a loop that handles one board per pass until the operator chooses to stop. Each pass
	 * reads a serial number, then runs only the steps whose tree nodes are checked, in a fixed
	 * order: index 0 flashes firmware, 1 uploads the PLC project, 2 listens on RS485 for the
	 * peripheral result and wipes the project, 3 sets the MAC and resets to factory defaults, and
	 * 4 registers the board and prints a label. Board power is switched by mask-writes to one
	 * Modbus register, and all PLC steps share one TCP client that each step reconnects. The error
	 * flag is set only by ShowError, which also unchecks every remaining node, and EndTest reads
	 * it to report and upload the result.
	 */
	#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Runtime;
using System.Text;
using System.Net.NetworkInformation;
using System.Globalization;
using System.IO.Ports;
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;
#endregion


namespace AutoTester3
{
	/// <summary>
	/// Description of PLCDPS.
	/// </summary>
	public class FormD1_PLCDPSEXTRAM : System.Windows.Forms.Form
	{
        /// <summary>
        /// One PLC client is shared by every PLC step, and each step that needs it connects again,
        /// so no step relies on the connection the previous step left. Both timeouts start at 120
        /// s. setMAC and FinalniNastaveni lower them with ChangeTimeouts, and the lowered values
        /// stay on the shared client for the next board.
        /// </summary>
        SharkTcpClient client = new SharkTcpClient(508, TimeSpan.FromSeconds(120), TimeSpan.FromSeconds(120), ProtocolParser.ChecksumType.Crc);

		/// <summary>
		/// Running log. Writelog appends timestamped lines to it, EndTest uploads its full text,
		/// and on failure the same text is emailed.
		/// </summary>
		private TextBox TbLog;
		/// <summary>
		/// Result protocol, filled by Writeprotocol, ShowError and direct appends. EndTest uploads
		/// it as the protocol record.
		/// </summary>
		private TextBox TbProtokol;
        /// <summary>
        /// Test picks each step by the node's index, and the five nodes get indexes 0 to 4 in the
        /// order InitializeComponent adds them. Reordering the nodes therefore changes which step
        /// each checkbox controls.
        /// </summary>
        private TreeView treeView1;
        /// <summary>
        /// Public and static, so the last MAC written is readable from other forms. It is cleared
        /// in Start and at the top of setMAC.
        /// </summary>
        public static string mac = "";
        /// <summary>
        /// Full path of the first file in the RT_BOOTLDR folder of the last firmware row FindFWs
        /// parsed. NahratTestRT copies it into uploadedFW just before flashing.
        /// </summary>
        private string slozkaFinalRT;
		/// <summary>
		/// Set to true only by ShowError and reset to false for every board. While it is true,
		/// further ShowError calls do nothing, Test skips the power-on before the MAC step, and
		/// EndTest reports ERROR.
		/// </summary>
		private bool error;
        /// <summary>
        /// Serial number scanned for the current board. It is the key in every server request and
        /// the barcode on both label kinds.
        /// </summary>
        private string DPSmainserialnumber;
        /// <summary>
        /// DPSname, DPSID and FWID are filled by FindFWs from the last firmware row. DPSID goes
        /// into the availability check, FWID into the CreateLabel registration, and DPSname onto
        /// the pass label.
        /// </summary>
        private string DPSname;
        private string DPSID;
        private string FWID;
        /// <summary>
        /// Empty until NahratTestRT passes the server check and sets it. If flashing is skipped,
        /// CreateLabel prints an empty firmware name.
        /// </summary>
        private string uploadedFW;
        /// <summary>
        /// Shared buffer for split server responses. Every request overwrites it, so a method must
        /// read what it needs before the next server call.
        /// </summary>
        private string[] datafromserver;
        /// <summary>
        /// Fields of one semicolon-separated server row, shared by FindFWs and setMAC.
        /// </summary>
        private string[] rozdelenaradka;
        private SplitContainer splitContainer4;
        private SplitContainer splitContainer5;
        private SplitContainer splitContainer6;
        private Button BtInfo;
        /// <summary>
        /// CreateLabel sends these as the label's ADR text and the id_adresace parameter. This form
        /// never changes them from their initial values.
        /// </summary>
        string DPSADDRESS = "";
        string addressID = "0";
        bool printlabel = true;
		FindSettings findsetting = new FindSettings();
		SendEmail email = new SendEmail();
		FindPicture findpic = new FindPicture();
        /// <summary>
        /// SERVER.SEND returns the response as text. Callers split it into lines on CRLF or LF and
        /// usually read only the first line.
        /// </summary>
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Modbus master on the port named by the MasterPort setting. It is open from the
        /// constructor until FormClosed, except while TestPeriferiisram listens on COM1.
        /// </summary>
        Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// Station address passed to every PLC client call.
        /// </summary>
        byte plcAddr = 1;
        /// <summary>
        /// One-register buffer shared by ModbusReadFunction and ModbusMaskWriteFunction. Each
        /// SendFc3 call overwrites it through its ref parameter.
        /// </summary>
        ushort[] values = new ushort[1];
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Lets frmBarCode_FormClosed run BarCodeReadEnd through Invoke.
        /// </summary>
        private delegate void BarCodeEnd();

        /// <summary>
        /// No explicit values follow Range = 1, so each later member is one more than the previous,
        /// giving 1 to 5 in declaration order.
        /// </summary>
        public enum UPLCInternalBusDriverCommand : byte
        {
            Range = 1,
            CalibrateOffset,
            CalibrateSpan,
            UseRangesFromWeb,
            ReadAI
        }

        public FormD1_PLCDPSEXTRAM()
		{
			// The Modbus port opens here, before the form is shown, because Load starts Test at
			// once and Test's first action is a Modbus power write.
			InitializeComponent();
            MODBUS.Open(findsetting.FindValueOf("MasterPort"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
        }
		
		/// <summary>
		/// Test runs synchronously inside this handler and returns only when the operator stops.
		/// Until then the window repaints only through the modal dialogs and the DoEvents calls.
		/// </summary>
		void FormMain_Load(object sender, EventArgs e)
		{
			Start();
		}

        private void frmBarCode_FormClosed(object sender, System.EventArgs e)
        {
            // Invoke runs BarCodeReadEnd on the thread that owns the form, whichever thread raises
            // FormClosed.
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }

        void FormMCIOII_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Releases the Modbus serial port when the window closes.
            MODBUS.Close();
        }
        #region Methods
        /** Zahájení testu */
        void Start()
		{
            // Initial setup for the first board. Test repeats the same resets at the start of
            // every pass, and control stays in Test until the operator stops.
            BtInfo.Visible = false;
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
            uploadedFW = "";
            mac = "";
            this.Text = FormStart.moduleNAME;
            findpic.FIND("automat", splitContainer5.Panel2, this.Name);
            Test();
        }

        /** Samotný test */
        void Test()
        {
            // One pass per board. The loop ends only through the return statements in the final
            // switch.
            while (true)
            {
                SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                BtInfo.Visible = false;
                uploadedFW = "";
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                // Rechecks every step and greys every node for the new board. The previous pass
                // unchecked nodes through ShowError and through each successful step, and coloured
                // them.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = true;
                    node.BackColor = System.Drawing.Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();
                // Mask 0xff with value 0 clears the low byte of register 9 and keeps the high
                // byte, so each board is inserted with power off.
                ModbusMaskWriteFunction(1, 9, 0xff, 0x0000);
                // Nulled first, so a scan that sets nothing reads as null instead of the previous
                // board's serial.
                FormStart.qrcode = null;
                FormQRCode cislo = new FormQRCode("Načti DPS");
                cislo.ShowDialog(); //vlozí barcode dps do promene DPSserialnumber
                DPSmainserialnumber = FormStart.qrcode;
                // Reset for this board. From here on, the first ShowError call decides the board's
                // result.
                error = false;
                // The null test comes before Length, so a null serial does not throw
                // NullReferenceException. The check only reports through ShowError, and the pass
                // continues.
                if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000" || DPSmainserialnumber.Length < 5)
                {
                    ShowError("Načtena DPS s číslem " + DPSmainserialnumber);
                }
                TbProtokol.AppendText(System.DateTime.Now.ToString() + " AUT: Načtena DPS s číslem " + DPSmainserialnumber + "\r\n");
                treeView1.SelectedNode = null;
                FormWhatDoNext vlozitdps = new FormWhatDoNext("Vložte DPS", "", "", "DPS vložena", "Zavřít", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                vlozitdps.ShowDialog(); //zastavi zpracovaní dokud se nepotvrdi vloženi dps

                // When FormStart.returnvalue is 4 after the insert prompt, every step, the
                // power-off, EndTest and the label are skipped, and the pass goes straight to the
                // continue prompt.
                if (FormStart.returnvalue != 4)
                {
                    // A step's outcome reaches Test only through error and the node checks. A step
                    // that calls ShowError therefore causes every later node to be skipped.
                    if (treeView1.Nodes[0].Checked)//nahrani testovacího firmwaru RT
                    {
                        NahratTestRT(treeView1.Nodes[0]);
                        System.Windows.Forms.Application.DoEvents();
                    }
                    if (treeView1.Nodes[1].Checked)//nahrani testovacího projektu
                    {
                        NahratTestproject(treeView1.Nodes[1]);
                        System.Windows.Forms.Application.DoEvents();
                    }
                    // The project is wiped right after the peripheral test, whatever the result.
                    if (treeView1.Nodes[2].Checked)//testovani periferii, zure
                    {
                        TestPeriferiisram(treeView1.Nodes[2]);
                        Smazaniprojektu();
                        System.Windows.Forms.Application.DoEvents();
                    }
                    // Power is applied, with 8 s to start, only when no failure was reported so
                    // far.
                    if (error==false)
                    {
                        Writelog("Připojení napájení.");
                        ModbusMaskWriteFunction(1, 9, 0xff, 0x0011); //zapne napájení na 30V a vstup aux1
                        System.Threading.Thread.Sleep(8000);
                    }
                    
                    // A single & is the non-short-circuit boolean AND, so both sides are always
                    // evaluated. The MAC step runs only when reklamacevc is empty, and
                    // FinalniNastaveni then resets the board to factory defaults.
                    if (treeView1.Nodes[3].Checked & FormStart.reklamacevc == "")//nastaveni mac adresy
                    {
                        setMAC(treeView1.Nodes[3]);
                        System.Windows.Forms.Application.DoEvents();
                        FinalniNastaveni();
                    }

                    // Power-off and EndTest run for every board that got past the insert prompt,
                    // whether it passed or failed.
                    Writelog("Odpojení napájení.");
                    ModbusMaskWriteFunction(1, 9, 0xff, 0x0000);//vypne napájení na 30V a vstup aux1
                    Writelog("Konec testu.");
                    EndTest();
                    System.Windows.Forms.Application.DoEvents();

                    // Reached only when no ShowError call happened in this pass, because ShowError
                    // also unchecks this node.
                    if (treeView1.Nodes[4].Checked)//tisk štítku
                    {
                        CreateLabel(FormStart.moduleID, treeView1.Nodes[4]);//tisk a vložení do servisu
                        System.Windows.Forms.Application.DoEvents();
                    }
                }
                FormWhatDoNext pokracovat = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray,"");
                pokracovat.ShowDialog();
                // 1 starts the next board, 2 and 3 close the window with different FormStart.work
                // values, and 4 or any other value leaves Test without closing.
                switch (FormStart.returnvalue)
                {
                    case 1: //nahranani dalšího firmwaru
                        break;
                    case 2://zavření okna sekvence
                        FormStart.work = "mechanical";
                        this.Close();
                        return;
                    case 3:
                        FormStart.work = "";
                        this.Close();
                        return;
                    case 4://nezavřít
                        FormStart.work = "";
                        return;
                    default:
                        return;
                }
                
            }
           
        }
        
        /** Funkce pro nahrání RT do SIFRAMu */
		bool NahratTestRT(TreeNode node)
        {
            // Flashes the test firmware: powers the board, finds the firmware, asks the server
            // whether this serial may be programmed, runs the programmer and powers off. It
            // returns true only when the programmer exits with code 0. Every refusal of the
            // server returns false through ShowError.
            Writelog("Připojení napájení.");
            ModbusMaskWriteFunction(1, 9, 0xff, 0x0012);//zapne napájení na 10V a vstup aux1
            // FindFWs fills DPSID and slozkaFinalRT, which the availability request and the
            // flashing read, so it must run first.
            if (FindFWs(FormStart.moduleID))
            {
                // Only the first response line is inspected. Text without error; lets flashing go
                // ahead.
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
                // Codes 1, 4, 5 and 6 abort through ShowError. Codes 2 and 3 offer to release the
                // board with a second request. Any other error; text goes to ShowError.
                if (datafromserver[0].Contains("error;1"))
                {
                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                    return false;
                }
                else
                {
                    // Flashing continues only if the operator agrees and the release reply
                    // contains OK. Otherwise the step ends with false through ShowError.
                    if (datafromserver[0].Contains("error;2"))
                    {
                        DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                        if (dialogResult == DialogResult.Yes)
                        {
                            string[] data = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                            TbProtokol.AppendText(System.DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + data[0] + "\r\n");
                            if ((data[0].Contains("OK")!= true) | (data[0] == null))
                            {
                                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + data[0]);
                                return false;
                            }                           
                        }
                        else
                        {
                            ShowError(datafromserver[0].Replace("error;", ""));
                            return false;
                        }
                    }
                    else
                    {
                        if (datafromserver[0].Contains("error;3"))
                        {
                            DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                            if (dialogResult == DialogResult.Yes)
                            {
                                string[] data = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                TbProtokol.AppendText(System.DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserver[0].Replace("error;", "") + "\r\n");
                                if ((data[0].Contains("OK")!= true))
                                {
                                    
                                        ShowError("Desku nebylo možné uvolnit k programování!\r\n" + data[0]);
                                        return false;
                                }
                            }
                            else
                            {
                                ShowError(datafromserver[0].Replace("error;", ""));
                                return false;
                            }
                        }
                        else if (datafromserver[0].Contains("error;4")) {
                            ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                            return false;
                        }
                        else {
                            if (datafromserver[0].Contains("error;5")) {
                                ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                return false;
                            }
                            else {
                                if (datafromserver[0].Contains("error;6")) {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return false;
                                }
                                else {
                                    // This catch-all is tested last, so the specific codes above
                                    // take precedence over it.
                                    if (datafromserver[0].Contains("error;"))
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                    // Kept for CreateLabel, which prints this path as the firmware name.
                    uploadedFW = slozkaFinalRT;
                    Writelog("Nahrávání testovacího RT...");
                    Process prosiframPROG = new Process();
                    ProcessStartInfo infoPROG = new ProcessStartInfo();
                    infoPROG.WindowStyle = ProcessWindowStyle.Normal;
                    // The STlinksoftware setting names the programmer executable. Its arguments
                    // are the firmware file and a fixed load address.
                    infoPROG.FileName = findsetting.FindValueOf("STlinksoftware");
                    infoPROG.Arguments = "-ME -P " + uploadedFW + " 0x08000000";
                    infoPROG.UseShellExecute = false;
                    prosiframPROG.StartInfo = infoPROG;
                    prosiframPROG.Start();
                    // WaitForExit blocks the UI thread for the whole programming run.
                    prosiframPROG.WaitForExit();
                    // The exit code is compared as text, so only exactly 0 counts as success.
                    string status = prosiframPROG.ExitCode.ToString();
                    Writelog("Exitcode: " + status);

                    // Power stays on for 2 s after the programmer exits, then the low byte of
                    // register 9 is cleared.
                    System.Threading.Thread.Sleep(2000);
                    Writelog("Odpojení napájení.");
                    ModbusMaskWriteFunction(1, 9, 0xff, 0x0000);//vypne napájení na 12V a vstup aux1

                    if (status == "0")
                    {
                        Writelog("Proběhlo nahrání testovacího RT");
                        node.Checked = false;
                        node.BackColor = System.Drawing.Color.LightGreen;
                        //cisteni arp tabulky
                        Writelog("Čištění arp tabulky...");
                        // Runs arp -d in a command shell to delete the PC's ARP entries. The
                        // process is started without waiting for it to finish, and only the 2 s
                        // sleep follows.
                        Process arpCLEAR = new Process();
                        ProcessStartInfo arpINFO = new ProcessStartInfo();
                        arpINFO.WindowStyle = ProcessWindowStyle.Normal;
                        arpINFO.FileName = "cmd.exe";
                        arpINFO.Arguments = "/C arp -d";
                        arpCLEAR.StartInfo = arpINFO;
                        arpCLEAR.Start();
                        Writelog("Proběhlo vyčištění arp tabulky.");
                        System.Threading.Thread.Sleep(2000);
                        return true;
                    }
                    else
                    {
                        Writelog("error: Nepodařilo se nahrát testovací RT.\n\r error code:" + status + " -> Opakovat");
                        node.Checked = false;
                        node.BackColor = System.Drawing.Color.Red;
                        ShowError("Nepodařilo se nahrát testovací RT.\n\r error code: " + status);
                        return false;
                    }
                }

            }
            else
            {
                // Reached when FindFWs found no firmware. FindFWs has already called ShowError and
                // set error, so this call has no further effect.
                ShowError("Nepodařilo se nahrát testovací RT");
                return false;
            }
        }

        /** Funkce pro nahrání testovacího projektu */
        bool NahratTestproject(TreeNode node)
        {
            // Uploads and starts the test project: power on and wait 10 s, connect again, stop any
            // application, send the project file, accept it, start it and create the boot project.
            // It always returns true. Exceptions from the transfer, start and boot calls are not
            // caught here.
            Writelog("Připojení napájení.");
            ModbusMaskWriteFunction(1, 9, 0xff, 0x0011);//zapne napájení na 30V a vstup aux1
            System.Threading.Thread.Sleep(10000);
            try {
                // Drops a connection left by an earlier step or board. Errors are ignored because
                // there may be no connection.
                this.client.Disconnect();
            }
            catch
            {}
            try
            {
                Writelog("Probihá připojení k PLC...");
                this.client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                Writelog("Proběhlo připojení k PLC.");
                Writelog("Probihá přihlášení k PLC...");
                this.client.Login(this.plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo přihlášení PLC.");
            }
            catch
            {
                // When connect or login fails, a ping tells an unreachable board from other
                // failures. If the ping answers, the method carries on even though login did not
                // complete.
                System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping();
                PingReply reply = pingSender.Send(findsetting.FindValueOf("BoardIP"));
                Writelog("Test ping 192.168.1.10");
                if (reply.Status != IPStatus.Success)
                {
                    Writelog("Test ping 192.168.1.10 - ERROR!");
                    ShowError("Nebylo možné se připojit!\r\nPřekontroluj zda je vložena správná deska");
                    return false;
                }
                else
                {
                    Writelog("Test ping 192.168.1.10 - OK.");
                }
            }
            try
            {
                this.client.StopPlcApplication(this.plcAddr);
                Writelog("Zastavení chodu projektu.");
                // Either state means nothing is running: a stopped image, or no image at all on a
                // freshly flashed board.
                WaitForState(this.client, this.plcAddr, EvaluatorState.PlcApplicationStopped, EvaluatorState.NoApplicationImage);
            }
            catch
            {
                Writelog("Nepodařilo se zastavení chodu projektu nebo neobsahuje žádný projekt.");
            }
            Writelog("Probíhá nahrávání projektu...");
            // The file path comes from the TestProjectEXTRAM setting, and FileMode.Open throws if
            // the file does not exist. The stream length is cast to uint and sent with
            // DateTime.UtcNow.
            using (FileStream fstream = new FileStream(findsetting.FindValueOf("TestProjectEXTRAM"), FileMode.Open))
            {
                this.client.SendData(plcAddr, fstream, "/sys/sexm", (uint)fstream.Length, DateTime.UtcNow, System.Threading.CancellationToken.None);
            }
            System.Threading.Thread.Sleep(1000);
            Writelog("Proběhlo nahrání projektu");
            node.Checked = false;
            node.BackColor = System.Drawing.Color.LightGreen;
            // The image is accepted before it is started. A failed accept is only logged, and the
            // wait for PlcApplicationStopped that follows decides whether the method gets further.
            try
            {
                {
                    Writelog("Akceptace nového projektu...");
                    this.client.AcceptNewImage(this.plcAddr, false, true);
                    Writelog("Akceptace nového projektu proběhla.");
                }
            }
            catch
            {
                Writelog("Akceptace nového projektu neproběhla!");
            }
            WaitForState(client, plcAddr, EvaluatorState.PlcApplicationStopped);
            System.Threading.Thread.Sleep(500);
            // Start is sent only after the stopped state is seen. CreateBootProject follows only
            // after the running state is reached.
            this.client.StartPlcApplication(this.plcAddr, RunMode.Run, false, false);
            WaitForState(client, plcAddr, EvaluatorState.PlcApplicationRunning);
            Writelog("Start projektu.");
            this.client.CreateBootProject(this.plcAddr, 0);

            return true;
        }

        /** Funkce pro testování periferií SIFRAMu */
        bool TestPeriferiisram(TreeNode node)
        {
            // Judges the peripherals by listening to the RS485 traffic on COM1. Bytes are
            // collected as hex text until the pass frame appears, a read times out, or 400 passes
            // go by. It returns true only when the pass frame is seen; otherwise every matching
            // failure frame is logged and reported.
            WaitForState(this.client, plcAddr, EvaluatorState.PlcApplicationRunning);
            Writelog("Probíhá testování desky...");
            int serialdata;
            string serialstring;
            SerialPort mySerialPort1 = new SerialPort();
            // COM1 and the Modbus master are never open at the same time here. The master is
            // reopened at the MasterBaudrate setting on every return path.
            MODBUS.Close();

            //otevreni portu
            if (!(mySerialPort1.IsOpen))
            {
                try
                {
                    mySerialPort1.PortName = "COM1";
                    mySerialPort1.BaudRate = 9600;
                    mySerialPort1.DataBits = 8;
                    mySerialPort1.Parity = Parity.None;
                    mySerialPort1.StopBits = StopBits.One;
                    mySerialPort1.WriteBufferSize = 30000;
                    mySerialPort1.Close();
                    mySerialPort1.Open();
                    mySerialPort1.DiscardOutBuffer();
                    mySerialPort1.DiscardInBuffer();
                    // With a 12 s ReadTimeout, a silent bus makes ReadByte throw, and that ends
                    // the loop below.
                    mySerialPort1.ReadTimeout = 12000;
                }
                catch
                {
                    Writelog("Nedošlo ke sledovani " + findsetting.FindValueOf("MasterPort"));
                    MODBUS.Open(findsetting.FindValueOf("MasterPort"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
                    node.Checked = false;
                    node.BackColor = System.Drawing.Color.Red;
                    ShowError("Nefungují periferie.");
                    return false;
                }
            }
            else
            {
                mySerialPort1.Close();
                mySerialPort1.Open();
            }
            // Whatever is already buffered is read out and not added to Allread, so only bytes
            // that arrive later are scanned.
            string Data = mySerialPort1.ReadExisting();
            string Allread = "";
            int cas = 0;
            // During the 5 s wait, incoming bytes stay in the input buffer and are read
            // afterwards.
            System.Threading.Thread.Sleep(5000);
            do
            {
                cas++;
                System.Threading.Thread.Sleep(50);

                try
                {
                    serialdata = mySerialPort1.ReadByte();
                    serialstring = string.Format("{0:X2}", serialdata);
                    Allread += serialstring;
                }
                catch
                {
                    break;
                }
                // cas counts loop passes. At 50 ms of sleep each, 400 passes take at least 20 s,
                // and longer when ReadByte has to wait.
                if (cas > 400)
                {
                    Writelog("Vypršel čas naslouchání na sběrnici.");
                    break;
                }
            }
            while (Allread.IndexOf("01030A000300004E204E204E209CF5", 0) <= -1);

            string errorAllread = "";
            mySerialPort1.Close();
            if (Allread.IndexOf("01030A000300004E204E204E209CF5", 0) > -1)
            {
                Writelog("Deska funguje správně");
                errorAllread += "Deska funguje správně\r\n";
                //otevreni master portu
                MODBUS.Open(findsetting.FindValueOf("MasterPort"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);

                node.Checked = false;
                node.BackColor = System.Drawing.Color.LightGreen;
                return true;
            }
            else
            {
                // The failure checks are separate ifs, so several may log for one board. Only the
                // first ShowError of the board takes effect.
                if (Allread.IndexOf("01030A000000004E204E204E208805", 0) > -1) //All digital inputs are OFF.
                {
                    if (Allread.IndexOf("011000080003060015000000006AA9", 0) > -1) //AOs are OFF. Wait a bit more than 2 second.
                    {
                        Writelog("nefunguje AI nebo AO");
                        Writelog("nefunguje DO");
                        node.Checked = false;
                        node.BackColor = System.Drawing.Color.Red;
                        ShowError("Nefungují periferie.");
                    }
                    else if (Allread.IndexOf("011000080003060019000000007AA8", 0) > -1) //AIs are OFF. Wait a bit more than 2 second.
                    {
                        Writelog("nefunguje DI");
                        Writelog("nefunguje DO");
                        node.Checked = false;
                        node.BackColor = System.Drawing.Color.Red;
                        ShowError("Nefungují periferie.");
                    }
                    else if (Allread.IndexOf("011000080003060011000000009B69", 0) > -1)
                    {
                        Writelog("nefunguje DO");
                        Writelog("nefunguje DI");
                        Writelog("nefunguje AO a AI");

                        node.Checked = false;
                        node.BackColor = System.Drawing.Color.Red;
                        ShowError("Nefungují periferie.");
                    }
                    else { //sifram
                        Writelog("nefunguje DO"); 
                        node.Checked = false;
                        node.BackColor = System.Drawing.Color.Red;
                        ShowError("Nefungují periferie.");
                    }
                }
                if (Allread.IndexOf("01030A000200004E204E204E209165", 0) > -1) // AI or AO is not alive
                {
                    Writelog("nefunguje AI nebo AO");
                    node.Checked = false;
                    node.BackColor = System.Drawing.Color.Red;
                    ShowError("Nefungují periferie.");
                }
                if (Allread.IndexOf("01030A000100004E204E204E208595", 0) > -1) // DI8 is not alive
                {
                    Writelog(" nefunguje DI8");
                    node.Checked = false;
                    node.BackColor = System.Drawing.Color.Red;
                    ShowError("Nefungují periferie.");
                }
                // 40 hex characters are 20 bytes. Less traffic than that is reported as an RS485
                // communication failure.
                if (Allread.Length < 40) // Communication problem DI8
                {
                    Writelog(" komunikace RS485 nefunguje");
                    node.Checked = false;
                    node.BackColor = System.Drawing.Color.Red;
                    ShowError("Nefungují periferie.");
                }

                //otevreni master portu
                MODBUS.Open(findsetting.FindValueOf("MasterPort"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
                return false;

            }
        }

        /** Funkce pro nastavení MAC adresy v PLC */
        bool setMAC(TreeNode node)
        {
            // Connects with 60 s timeouts, takes the board's MAC from the server or has the server
            // assign a new one, and writes it to the PLC. Any exception, such as a response with
            // no second line or a MAC that is not plain hex, ends in the catch and fails the step.
            mac = "";
            try
            {
                Writelog("Připojování PLC...");
                this.client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                Writelog("PLC je připojené.");
                TimeSpan timeOut = new TimeSpan(0, 0, 0, 60);
                this.client.ChangeTimeouts(timeOut, timeOut);
                Writelog("Přihlašování do PLC...");
                this.client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("PLC je přihlášené.");
                System.Threading.Thread.Sleep(1000);
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                rozdelenaradka = datafromserver[1].Split(';');
                if (rozdelenaradka.Length == 8)
                {
                    if (rozdelenaradka[7] != "")
                    {
                        mac = rozdelenaradka[7];
                        Writelog("DPS: " + DPSmainserialnumber + " Již obsahuje MAC adresu: "+mac);
                    }
                    else
                    {
                        mac = "";
                    }
                }
                if (mac == "")
                {
                    String postData = "galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_vyrobku=" + FormStart.moduleID;
                    // The whole response text is taken as the MAC, without splitting it into
                    // lines.
                    mac = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_vyrobku=" + FormStart.moduleID, "");
                    Writelog(" Pro DPS: " + DPSmainserialnumber + " byla vygenerována nová mac adresa: " + mac);
                }

                mac = mac.ToLower();
                Writelog("Změna MAC adresy v PLC na " + mac);
                // AllowHexSpecifier accepts only hex digits, with no 0x prefix or separators. A
                // 12-digit value fills the low 48 bits of the UInt64, while a colon-separated form
                // throws FormatException.
                this.client.SetMacAddress(this.plcAddr, UInt64.Parse(mac, NumberStyles.AllowHexSpecifier));
                Writelog("Proběhlo nastavení mac adresy: "+mac);
                Writeprotocol("MAC", "Proběhlo nastavení mac adresy: "+mac, "OK");
                node.Checked = false;
                node.BackColor = System.Drawing.Color.LightGreen;
                return true;
            }
            catch (Exception exception)
            {
                Writelog("Nepodařilo se nastavit MAC adresu.\r\n"+exception.ToString());
                Writeprotocol("MAC", "Nepodařilo se nastavit MAC adresu." + mac, "BAD");
                ShowError("Nepodařilo se nastavit MAC adresu.");
                node.Checked = false;
                node.BackColor = System.Drawing.Color.Red;
                return false;
            }
        }

        /** Funkce mazání projektu v PLC */
        void Smazaniprojektu()
        {
            // Wipes the board after the peripheral test: connect again, stop the application, wait
            // for the stopped state, reset to factory defaults and wait 20 s. A failed connect or
            // login ends the wipe there through ShowError, a failed reset goes through ShowError,
            // while a failed stop only adds a 5 s wait.
            try
            {
                this.client.Disconnect();
            }
            catch
            { }
            try
            {
                this.client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                this.client.Login(this.plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Writelog("Nepodařilo se připojit a přihlásit plc.");
                ShowError("Nepodařilo se připojit a přihlásit plc.");
                return;
            }
            try
            {
                System.Threading.Thread.Sleep(3000);
                this.client.StopPlcApplication(this.plcAddr);
                Writelog("Zastavení chodu projektu");
            }
            catch
            {
                Writelog("Nepodařilo se zastavení chodu projektu.");
                System.Threading.Thread.Sleep(5000);
            }
            // This overload has no second state, so it returns only once the board reports
            // PlcApplicationStopped.
            WaitForState(this.client, plcAddr, EvaluatorState.PlcApplicationStopped);

            try
            {
                this.client.ResetToFactoryDefaults(this.plcAddr);
                Writelog("Proběhlo smazání projektu.");
            }
            catch
            {
                Writelog("Nepodařilo se smazat projekt.");
                ShowError("Nepodařilo se smazat projekt.");
            }
            System.Threading.Thread.Sleep(20000);
        }

        private void BarCodeReadEnd()
        {
            // Acts only on a 6-character barcode; an empty or null barcode does nothing. Any other
            // length asks for a rescan and opens a new FormBarCode, whose closing runs this method
            // again through frmBarCode_FormClosed.
            if (FormStart.barcode != "" & FormStart.barcode != null)
            {
                if (FormStart.barcode.Length == 6)
                {
                    TbLog.AppendText(System.DateTime.Now.ToString() + ": Serial number: " + FormStart.barcode.ToString() + " \r\n");

                    // Saves the current protocol, rewrites the text box with a header of module,
                    // serial and date, and appends the saved text below it.
                    string ProtocolBuffer = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tMXIO  \r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + System.DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(ProtocolBuffer);
                    try
                    {
                        string TopicPath = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StringBuilder SB = new StringBuilder();
                        // The existing file is read first and then rewritten, so the new record
                        // sits on top and older records follow below a line of equals signs.
                        using (StreamReader SR = new StreamReader(TopicPath))
                        {
                            SB.AppendLine(TbProtokol.Text);
                            SB.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            SB.Append(SR.ReadToEnd());
                            SR.Close();
                        }

                        using (StreamWriter SW = new StreamWriter(TopicPath))
                        {
                            SW.Write(SB.ToString());
                        }

                    }
                    catch
                    {
                        // If reading fails, for example because the file does not exist yet, the
                        // file is created with only the current protocol.
                        string TopicPath = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StreamWriter SW = new StreamWriter(TopicPath);
                        SW.WriteLine(TbProtokol.Text);
                        SW.Close();
                    }
                }
                else
                {
                    String messageBoxText = "Rescan barcode! ";
                    String caption = "Rescan barcode!";
                    MessageBoxButtons button = MessageBoxButtons.OK;
                    DialogResult result;
                    result = MessageBox.Show(messageBoxText, caption, button);
                    FormBarCode qrcode = new FormBarCode(6);
                    qrcode.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmBarCode_FormClosed);
                    qrcode.Show();
                }
            }
        }

        /** Ukončení testu */
        void EndTest()
		{
			// Uploads the protocol and the log together with the result flag, then shows the large
			// OK or ERROR indicator. The log is emailed only on failure. Exceptions are shown in a
			// message box instead of ending the test loop.
			try
			{
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                //barva celkového výsledku
                if (error==false)
				{
                    BtInfo.BackColor = System.Drawing.Color.Green;
                    BtInfo.Text = "OK";
                    BtInfo.Visible = true;
                    // On success, register 11 is pulsed twice in 100 ms steps. ShowError pulses it
                    // three times in 200 ms steps, so the two patterns differ.
                    ModbusMaskWriteFunction(1, 11, 0xffff, 0x0f00);
                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 0xffff, 0x0000);
                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 0xffff, 0x0f00);
                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 0xffff, 0x0000);
                }
                else
                {
                    BtInfo.BackColor = System.Drawing.Color.Red;
                    BtInfo.Text = "ERROR";
                    BtInfo.Visible = true;
                    email.SEND(this.Name,TbLog.Text);
				}
				TbLog.AppendText(System.DateTime.Now.ToString()+": Remove board... \r\n");
				
			}
			catch (InvalidCastException)
			{
				MessageBox.Show("Resource selected must be a message-based session");
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

        /**Zobrazení a zápis errorů*/
        void ShowError(string chyba)
        {
            // Only the first call per board acts. It pulses register 11, offers a failure label,
            // writes the text to the protocol, unchecks every node so the remaining steps are
            // skipped, and sets error. Later calls before the next board do nothing.
            if (error==false)
            {
                ModbusMaskWriteFunction(1, 11, 0xffff, 0x0f00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 0xffff, 0x0000);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 0xffff, 0x0f00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 0xffff, 0x0000);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 0xffff, 0x0f00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 0xffff, 0x0000);

                FormWhatDoNext errorForm = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout",  "", "Netisknout","", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray ,Color.Salmon,"");
                errorForm.ShowDialog();
                // Choice 1 prints the label; any other choice prints nothing.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        chyba = chyba.PadRight(130, ' '); //roztažení až na 130 znaků aby se zbytek zalepil na štítek
                        string type = "ERROR: ";
                        // The label takes two lines of 60 and 70 characters. A 20-character
                        // message padded to 130 gives text1 as the message plus 40 spaces and
                        // text2 as 70 spaces. Characters after the 130th are not printed.
                        string text1 = chyba.Substring(0, 60);
                        string text2 = chyba.Substring(60, 70);
                        string user = FormStart.uzivatelJmeno;
                        string timestamp = DateTime.Now.ToString();
                        string barcode = DPSmainserialnumber;
                        string barcodetext = DPSmainserialnumber;
                        string pass = "ERROR";
                        string copy = "1";
                        string printerName = FormStart.printerNAME;

                        PrintLabelviamng printerlabel = new PrintLabelviamng();
                        printerlabel.Print(type, text1, text2, user, timestamp, barcode, barcodetext, pass, copy, printerName);
                        break;
                        case 3:
                            break;
                    }
                //konec tisku
                TbProtokol.AppendText(System.DateTime.Now.ToString() + " ERROR: " + chyba + "\r\n");
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }
        }

        /** Funkce pro nalezení FW ká boardu */
        bool FindFWs(string moduleid)
        {
            // Asks the server for the product's firmware rows and fills FormStart.FW and the board
            // fields from them. It returns false, after ShowError, when the response has only one
            // line.
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";
                //ukaldaní do pole dt
                int counter = 0;
                // One row is made per line after the first, including a trailing empty line. For
                // example, "header\r\nA\r\nB\r\n" splits into four parts and gives three rows;
                // rows 0 and 1 are filled and row 2 stays null.
                FormStart.FW = new string[datafromserver.Length - 1, 4];
                foreach (string line in datafromserver)
                {
                    if (line != "")
                    {
                        // A row needs at least 7 fields, since index 6 is read. Fewer fields throw
                        // IndexOutOfRangeException.
                        rozdelenaradka = line.Split(';');
                        FormStart.FW[counter, 0] = rozdelenaradka[4];
                        FormStart.FW[counter, 1] = rozdelenaradka[3];
                        FormStart.FW[counter, 2] = rozdelenaradka[2].Replace("/", "\\");
                        FormStart.FW[counter, 3] = rozdelenaradka[0];
                        // These fields are overwritten for every row, so the last non-empty row
                        // decides the board name, the IDs and the firmware file.
                        DPSname = rozdelenaradka[6];
                        DPSID = rozdelenaradka[5];
                        FWID = rozdelenaradka[0];
                        string path = rozdelenaradka[2].Replace("/", "\\") + "RT_BOOTLDR\\";
                        // GetFiles throws when the RT_BOOTLDR folder does not exist, and [0]
                        // throws when the folder is empty.
                        string[] pathWithFile = System.IO.Directory.GetFiles(path);
                        slozkaFinalRT = pathWithFile[0];
                        Writelog("Nalezený FW #" + counter.ToString() + ": " + slozkaFinalRT);
                        counter++;
                    }
                }
                return true;
            }
            else
            {
                this.ShowError("Nebyl nalezen žádný FW!\r\nZkontrolujte napárování FW k výrobku: " + moduleid);
                return false;
            }
        }

        /** Funkce pro MODBUS */
        private void ModbusReadFunction(byte address, ushort register)
        {
            // Register numbers are 1-based here and sent 0-based, so register 9 goes out as
            // address 8. The value read lands in values[0].
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            if (MODBUS.readerror)
            {
                TbLog.AppendText(System.DateTime.Now.ToString() + ": MODBUS READ ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + " \r\n");
            }
        }
        /// <summary>
        /// Read-modify-write of one register: FC3 reads it, the mask bits are cleared, setvalue is
        /// ORed in, and FC16 writes it back. With mask 0xff and setvalue 0x0011, a current 0x1234
        /// becomes 0x1200 | 0x0011 = 0x1211, keeping the high byte.
        /// </summary>
        private void ModbusMaskWriteFunction(byte address, ushort register, ushort mask, ushort setvalue)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            values[0] &= (ushort)~mask;
            values[0] |= setvalue;
            if (MODBUS.readerror)
            {
                TbLog.AppendText(System.DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " \r\n");
                if (mask != 0xffff) return;
            }
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            if (MODBUS.writeerror)
            {
                TbLog.AppendText(System.DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " \r\n");
            }
        }
        void OpenPictures(object sender, EventArgs e)
        {
            // Opens the clicked picture's ImageLocation with its default program. A sender that is
            // not a PictureBox is ignored.
            PictureBox lb = sender as PictureBox;
            if (lb != null)
            {
                Process.Start(lb.ImageLocation);
            }
        }
        #endregion
        #region WaitForState
        /// <summary>
        /// Polls GetPlcStatistics every 500 ms and returns only when EvalState equals the wanted
        /// state. The wait has no time limit and blocks the UI thread.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor)
        {
            PlcStatistics statistics;
            do
            {
                client.GetPlcStatistics(plcAddr, out statistics);
                string state = System.Convert.ToString(statistics.EvalState);
                System.Threading.Thread.Sleep(500);
            }
            while (statistics.EvalState != stateToWaitFor);
        }
        /// <summary>
        /// Same polling as the one-state overload, ending when either of the two states is
        /// reported.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)
        {
            PlcStatistics statistics;
            do
            {
                client.GetPlcStatistics(plcAddr, out statistics);
                string state = System.Convert.ToString(statistics.EvalState);
                System.Threading.Thread.Sleep(500);
            }
            while ((statistics.EvalState != stateToWaitFor) && (statistics.EvalState != stateToWaitFor2));
        }
        #endregion
        void Writelog(string message)
        {
            // Refresh and DoEvents around the append let the log repaint while Test holds the UI
            // thread inside Load.
            TbLog.Refresh();
            TbLog.AppendText(System.DateTime.Now.ToString() + ": " + message + "\r\n");
            System.Windows.Forms.Application.DoEvents();
            TbLog.Refresh();
        }
        void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string buffername = fce + ": " + message;
            // Pads the label so the status column starts at character 70. For example, "FW: " plus
            // a 28-character message is 32 characters and gets 38 spaces. A label longer than 70
            // gets no padding, because the loop does not run for a negative count.
            int deleno = 70 - buffername.Length;//70 je delka textu az po status
            string spaces = buffername; // vytvoření další stringu kvůli zachování buffername pro další test
            for (int i = 0; i < deleno; i++)
            {
                spaces = spaces + " ";
            }
            TbProtokol.AppendText(System.DateTime.Now.ToString() + " " + spaces + "|" + Status + "|\r\n");
            System.Windows.Forms.Application.DoEvents();
        }
        void FinalniNastaveni()
        {
            // Final reset after the MAC step: connect again with 45 s timeouts, wait 2 s, reset to
            // factory defaults, then wait 2 s. Failures go through ShowError, and EndTest, which
            // runs right after, then reports ERROR.
            try
            {
                this.client.Disconnect();
            }
            catch
            { }
            try
            {
                this.client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                TimeSpan timeOut = new TimeSpan(0, 0, 0, 45);
                this.client.ChangeTimeouts(timeOut, timeOut);
                this.client.Login(this.plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Writelog("Nepodařilo se připojit a přihlásit plc.");
                ShowError("Nepodařilo se připojit a přihlásit plc.");
            }
            System.Threading.Thread.Sleep(2000);
            try
            {
                this.client.ResetToFactoryDefaults(this.plcAddr);
                Writelog("Proběhlo nastavení Factory default.");
            }
            catch
            {
                Writelog("Neproběhlo nastavení Factory default.");
                ShowError("Neproběhlo nastavení Factory default.");
            }
            System.Threading.Thread.Sleep(2000);
        }
        void CreateLabel(string idvyrobku, TreeNode node)
        {
            // Registers the firmware for this board on the server, then offers the pass label.
            // Success requires the first response line to equal "OK;" followed by the serial;
            // anything else is shown and logged, and nothing is printed.
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                TbProtokol.AppendText(System.DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n");
                if (printlabel == true)
                {
                    DialogResult dialogtilstitku = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Chcete vytisknout označovací štítek?\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                    if (dialogtilstitku == DialogResult.Yes)
                    {
                        string FWverze = "Otestovano na: " + FormStart.kazetaNAME;
                        string FWObjednavka = "PN: " + FormStart.moduleID + " ADR: " + DPSADDRESS;
                        // The printed firmware name is uploadedFW with two fixed folder prefixes
                        // removed.
                        string FWNazev = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + uploadedFW.Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
                        string user = FormStart.uzivatelJmeno;
                        string timestamp = DateTime.Now.ToString();
                        string barcode = DPSmainserialnumber;
                        string barcodetext = DPSmainserialnumber;
                        string pass = "TESTED";
                        string copy = "1";
                        string printerName = FormStart.printerNAME;

                        PrintLabelviamng printerlabel = new PrintLabelviamng();
                        printerlabel.Print(FWverze, FWObjednavka, FWNazev, user, timestamp, barcode, barcodetext, pass, copy, printerName);

                        printlabel = true;
                        node.BackColor = System.Drawing.Color.LightGreen;
                    }
                    else
                    {
                        node.BackColor = System.Drawing.Color.LightGray;
                    }
                } //konec tisku
            }
            else {
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                TbProtokol.AppendText(System.DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0] + "\r\n");
            }
        }
        #region InitializeComponent
        /// <summary>
        /// This method is required for Windows Forms designer support.
        /// Do not change the method contents inside the source code editor. The Forms designer might
        /// not be able to load this method if it was changed manually.
        /// </summary>
        void InitializeComponent()
		{
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Nahrání testovacího RT ");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Nahrání testovacího projektu");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Testování periferií");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Nastavení MAC adresy");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Create label");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormD1_PLCDPSEXTRAM));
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
            treeNode1.Checked = true;
            treeNode1.Name = "Node0";
            treeNode1.Text = "Nahrání testovacího RT ";
            treeNode2.Checked = true;
            treeNode2.Name = "Node3";
            treeNode2.Text = "Nahrání testovacího projektu";
            treeNode3.Checked = true;
            treeNode3.Name = "Node1";
            treeNode3.Text = "Testování periferií";
            treeNode4.Checked = true;
            treeNode4.Name = "Node2";
            treeNode4.Text = "Nastavení MAC adresy";
            treeNode5.Checked = true;
            treeNode5.Name = "Node2";
            treeNode5.Text = "Create label";
            this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode4,
            treeNode5});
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
            this.splitContainer6.SplitterDistance = 366;
            this.splitContainer6.TabIndex = 0;
            // 
            // FormD1_PLCDPSEXTRAM
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormD1_PLCDPSEXTRAM";
            this.Text = "PLCDPS";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormMCIOII_FormClosed);
            this.Load += new System.EventHandler(this.FormMain_Load);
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
        #endregion

        protected override void Dispose(bool disposing)
        {
            // components is never assigned in this form, so it stays null and only base.Dispose
            // runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
