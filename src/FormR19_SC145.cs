/*
 * Runs a production station for one kind of board from a Windows form. For each board scanned by
 * QR code, it checks a networked bench supply and then runs the steps that the tree view's three
 * nodes allow: loading a bootloader image through a serial console, passing MAC values to
 * CHIPTOOL, running an RTOS update, registering the result on a server and printing labels. Load
 * calls Start, whose loop hands each board to Test; Test runs the enabled steps, then Evidence,
 * and finally EndTest, which uploads the protocol, log and console texts. The shared error flag is
 * set only by ShowError; once set, the console helpers and Evidence do nothing, and all nodes are
 * unchecked so later steps are skipped. buffer carries console text between waits, and UploadRTOS
 * reads the static mac1 that WriteMAC sets, so MAC writing must come before the RTOS step.
 */
namespace AutoTester3
{
    using ESG.Drivers.SscpClient;
    using ESG.Drivers.SscpParser;
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.IO.Ports;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// FormR19_SC145
    /// </summary>
    public class FormR19_SC145 : Form
    {
        /// <summary>
        /// Configuration lookup by key; this form reads the supply address, the console port name,
        /// the "ConsoleRTOS" argument for the MAC tool and the "Kazeta" fixture id through it.
        /// </summary>
        private FindSettings findsetting = new FindSettings();
        /// <summary>
        /// Used only in EndTest, where the form name and log text are passed to it after a failed
        /// board.
        /// </summary>
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        /// <summary>
        /// Network connection to the bench supply, opened in StartTestRigol; channel 1 is switched
        /// on and off around each power cycle of the board, while channel 2 is left at 0 V and off.
        /// </summary>
        private scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
        /// <summary>
        /// Every server call in this form passes a relative script path with a query string and
        /// splits the reply on CRLF or LF, treating the first line as the status or value.
        /// </summary>
        private SendDataToServer SERVER = new SendDataToServer();

        /// <summary>
        /// Reset to false at the start of Test and set true only in ShowError; while it is true,
        /// ReadTo, ReadTo2, WriteToConsole and Evidence return without doing anything, and EndTest
        /// reports the board as failed.
        /// </summary>
        private bool error = false;
        /// <summary>
        /// Filled from the QR dialog in Start and used as the board key for server queries, the MAC
        /// lookup and the uploaded protocol, log and console texts.
        /// </summary>
        private string DPSmainserialnumber;
        /// <summary>
        /// Holds the ID from the last firmware line parsed by FindFWs and is sent by Evidence; it
        /// is not cleared between boards.
        /// </summary>
        private string FWID;
        private string konzdata;
        /// <summary>
        /// Scratch array reused by FindFWs, UploadIMX, zjistiMac, WriteMAC, UploadRTOS and
        /// Evidence; each read follows its own assignment, so contents left by one method should
        /// not be relied on in another.
        /// </summary>
        private string[] datafromserver;
        /// <summary>
        /// The ';'-separated fields of one server line, written by FindFWs and zjistiMac.
        /// </summary>
        private string[] rozdelenaradka;

        /// <summary>
        /// ConsoleLINUX
        /// </summary>
        private SerialPort ConsoleLINUX = new SerialPort();

        /// <summary>
        /// Console text left over after the last matched marker; ReadTo and ReadTo2 start their
        /// search from it, so output that arrived together with an earlier marker is still seen.
        /// Test clears it for each board.
        /// </summary>
        private string buffer = "";
        /// <summary>
        /// Accumulates every chunk read by ReadTo2 and is written to the log only when ReadTo2
        /// times out; nothing in this form clears it.
        /// </summary>
        private string Mainbuffer = "";
        /// <summary>
        /// Character 3 is Ctrl+C, sent three times in UploadIMX to stop the bootloader's autoboot.
        /// </summary>
        private char ctrl_char = (char)3;
        /// <summary>
        /// bool printlabel
        /// </summary>
        private bool printlabel = true;

        /// <summary>
        /// pom count
        /// </summary>
        private int pom = 0;

        private TextBox TbLog;
        private TextBox TbProtokol;
        /// <summary>
        /// The three checkable nodes are, in order, bootloader upload, MAC setting and RTOS upload;
        /// Test runs a step only while its node is checked, and ShowError unchecks all of them.
        /// </summary>
        private TreeView treeView1;
        private SplitContainer splitContainer4;
        private SplitContainer splitContainer5;
        private SplitContainer splitContainer6;
        private Button BtInfo;
        private SplitContainer splitContainer1;
        /// <summary>
        /// Receives the raw serial console output echoed by ReadTo and ReadTo2, below a header
        /// written by Start; EndTest uploads it as "console".
        /// </summary>
        private TextBox tBkonzole;
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Display formR19_SC145
        /// </summary>
        public FormR19_SC145()
        {
            // Besides building the controls, this attaches FormMain_Load to Load, so the test loop
            // begins when the form is first shown.
            InitializeComponent();
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // Start blocks inside the Load handler until the operator leaves its loop; the window
            // is kept responsive by the modal dialogs and by the Application.DoEvents calls in the
            // logging helpers.
            Start();
        }


        /// <summary>
        /// metoda pro provedeni aktivit po skonceni cteni ciaroveho kodu
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            // The barcode form's FormClosed event routes here, and BarCodeReadEnd is run through
            // the BarCodeEnd delegate via Invoke.
            this.Invoke(new BarCodeEnd(this.BarCodeReadEnd));
        }

        /// <summary>
        /// metoda pro provedeni aktivit po skonceni cteni ciaroveho kodu
        /// </summary>
        private void BarCodeReadEnd()
        {
            // A null or empty barcode is ignored; only a code of exactly 6 characters is accepted,
            // and any other length reopens the scanner form.
            if (FormStart.barcode != "" && FormStart.barcode != null)
            {
                if (FormStart.barcode.Length == 6)
                {
                    TbLog.AppendText(System.DateTime.Now.ToString() + ": Serial number: " + FormStart.barcode.ToString() + " \r\n");
                    // The protocol box is rebuilt with a module, serial and date header placed on
                    // top of its previous text.
                    string oldlines = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tMXIO  \r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + System.DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(oldlines);

                    try
                    {
                        // The per-board file sits in the folder held in FormStart.SAVEDATA[21] and
                        // is named after the barcode. The new protocol is written above the old
                        // contents with a separator line, so the newest entry comes first.
                        string path = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StringBuilder sb = new StringBuilder();
                        // The reader is closed before the writer opens the same path, so the old
                        // text is already in sb when the file is overwritten.
                        using (StreamReader file = new StreamReader(path))
                        {
                            sb.AppendLine(TbProtokol.Text);
                            sb.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            sb.Append(file.ReadToEnd());
                            file.Close();
                        }

                        using (StreamWriter file = new StreamWriter(path))
                        {
                            file.Write(sb.ToString());
                        }
                    }
                    catch
                    {
                        // Reached when reading or rewriting fails, for example when no file exists
                        // yet and StreamReader throws FileNotFoundException; the file is then
                        // written with only the current protocol.
                        string path2 = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StreamWriter file2 = new StreamWriter(path2);

                        file2.WriteLine(TbProtokol.Text);
                        file2.Close();
                    }
                }
                else
                {
                    string message = "Rescan barcode! ";
                    string caption = "Rescan barcode!";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result;

                    result = MessageBox.Show(message, caption, buttons);
                    // The new scanner form gets the same FormClosed handler, so scanning repeats
                    // until a 6-character code is read.
                    FormBarCode frmBarCode = new FormBarCode(6);
                    frmBarCode.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmBarCode_FormClosed);
                    frmBarCode.Show();
                }
            }
        }

        /// <summary>
        /// metoda pro spousteni a kontrolu funčnosti zdroje
        /// </summary>
        /// <returns>bool</returns>
        private bool StartTestRigol()
        {
            // Returns true only after the identification reply contains the expected model string
            // and both channels are configured. A mismatch or any exception shows a message and
            // returns false, and Start then skips Test for this board.
            try
            {
                Writelog("Připojení zdroje.");
                // The instrument address comes from settings; port 5555 is used for the command
                // socket.
                RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
                Thread.Sleep(100);

                Writelog("Identifikace zdroje.");
                // Standard identification query; the reply is read and matched by substring.
                RIGOLDP832A.writeLine("*IDN?");
                if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
                {
                    // Channel 1 is limited to 3 A at 3.55 V and left off, since power is switched
                    // on only inside the test steps. The 100 ms pauses give the instrument time
                    // between commands.
                    RIGOLDP832A.writeLine(":INST CH1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":CURR 3");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":VOLT 3.55");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                    // Channel 2 is set to 1 A at 0 V and switched off; nothing later in this form
                    // turns it on.
                    RIGOLDP832A.writeLine(":INST CH2");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":CURR 1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":VOLT 0");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":OUTP CH2,OFF");
                    return true;
                }
                else
                {
                    Writelog("Power source RigolDP832 not connected!");
                    MessageBox.Show("Power source RigolDP832 not connected!");
                    return false;
                }
            }
            catch (Exception ex)
            {
                Writelog("Power source RigolDP832 not connected! " + ex.ToString());
                MessageBox.Show("Power source RigolDP832 not connected!\r\n" + ex.ToString());
                return false;
            }
        }

        /// <summary>
        ///  metoda pro spousteni testovani po nacteni formulare a hlavni metoda pro kontrolu niter zpravy po skonceni testu
        /// </summary>
        private void Start()
        {
            findpic.FIND("automat", this.splitContainer5.Panel2, this.Name);
            this.Text = FormStart.moduleNAME;
            bool answertoopenform = true;

            // Each pass of this loop handles one board, from the QR scan to the operator's choice
            // of how to continue.
            while (answertoopenform)
            {
                // All nodes are rechecked and greyed so every step runs again for the new board,
                // undoing the unchecking done by ShowError and the colours left by the previous
                // run.
                foreach (TreeNode node in this.treeView1.Nodes)
                {
                    node.Checked = true;
                    node.BackColor = Color.LightGray;
                }

                this.treeView1.SelectedNode = null;
                this.treeView1.Refresh();
                this.BtInfo.Visible = false;

                SERVER.CREATEPROTOCOLANDLOG(this.TbLog, this.TbProtokol);
                this.tBkonzole.Text = "----------------------CONSOLE-------------------\r\n" + System.DateTime.Now.ToString() + "\r\n";

                // qrcode is cleared before the dialog, so a dialog closed without a scan leaves
                // null instead of the previous board's code.
                FormStart.qrcode = null;
                FormQRCode frmQRCode = new FormQRCode("Vlož DPS a načti QR");
                frmQRCode.ShowDialog();

                DPSmainserialnumber = FormStart.qrcode;

                // The logged code is left-padded with zeros to 6 characters, so "1234" becomes
                // "001234" and null becomes "000000"; the check below uses the unpadded value.
                Writeprotocol("AUT", "Set mainboard serial code: " + (DPSmainserialnumber ?? "").PadLeft(6, '0'),
                "OK");
                // An empty code or "000000" skips both the supply check and testing for this pass,
                // but the continue dialog below is still shown.
                if (string.IsNullOrEmpty(DPSmainserialnumber) || DPSmainserialnumber == "000000")
                {
                    Writelog("Chybně načtena procesorová deska: " + DPSmainserialnumber);
                }
                else
                {
                    /*Zkontroluji funkčnost zdroje RigolDP832A*/
                    if (this.StartTestRigol())
                    {
                        /*Spustí test na stanovených portech*/
                        this.Test();
                    }
                }

                /*Hlášení po skončení test*/
                using (FormWhatDoNext fwd = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, ""))
                    fwd.ShowDialog();

                // Reads the value FormStart.returnvalue has after the dialog. 1 repeats the loop
                // for a new board; 2 and 3 set FormStart.work and close the form; 4 and any other
                // value leave the loop with the form open.
                switch (FormStart.returnvalue)
                {
                    case 1: answertoopenform = true; break;
                    case 2: FormStart.work = "mechanical"; this.Close(); return;
                    case 3: FormStart.work = ""; this.Close(); return;
                    case 4: FormStart.work = ""; answertoopenform = false; break;
                    default: answertoopenform = false; break;
                }
            }
        }

        /// <summary>
        /// hlavni metoda pro testovani
        /// </summary>
        private void Test()
        {
            // Called once per board, before any check or step runs.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME); //Pridá sice v evidenci na servru.

            this.treeView1.SelectedNode = null;
            // error and buffer are per-board state; clearing them here stops a previous failure or
            // leftover console text from affecting this board.
            error = false;
            buffer = "";

            /*Kontrola vhodnosti desky pro vyrobek*/
            this.Vhodnadeska(FormStart.moduleID);

            /*Test boot - nahrani uboot firmwaru*/
            if (this.treeView1.Nodes[0].Checked == true)
            {
                // The server is asked to release the board for programming, with the serial and
                // the employee ID; only a first reply line containing "OK" lets the bootloader
                // step go on.
                string[] answerfromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID,
               "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("Uvolnit DPS k programování?");
                Writeprotocol("MAN", "Uvolnit desku k programování? ", answerfromserver[0]);
                if ((answerfromserver[0].Contains("OK")) && (answerfromserver[0] != null))
                {
                    this.SpustkonzoliRTOS();
                    Writelog("DPS uvolněna k programování.");
                    // FindFWs must find at least one firmware line before UploadIMX runs; when it
                    // finds none, it calls ShowError itself.
                    if (this.FindFWs(FormStart.moduleID))
                    { this.UploadIMX(treeView1.Nodes[0]); }

                }
                else
                {
                    MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + answerfromserver[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    // ShowError marks the board failed and unchecks all nodes, so the MAC and RTOS
                    // steps below are skipped.
                    this.ShowError("Desku nebylo možné uvolnit k programování!\r\n" + answerfromserver[0]);
                }
                Application.DoEvents();
            }

            // Node states are read again after the bootloader step, so a ShowError during that
            // step disables both remaining steps.
            if (this.treeView1.Nodes[1].Checked == true)
            {
                WriteMAC(this.treeView1.Nodes[1]);
            }
            if (this.treeView1.Nodes[2].Checked == true)
            {
                UploadRTOS(this.treeView1.Nodes[2]);
            }

            // Evidence does nothing once error is set, so only boards without a recorded failure
            // are registered.
            this.Evidence(FormStart.moduleID);
            Application.DoEvents();

            // EndTest runs for every board that reaches Test, failed or not, cutting power and
            // uploading the texts.
            this.EndTest();
            Application.DoEvents();
        }

        /// <summary>
        /// konec testu vyhodnoceni vysledku testu a slouzi k odesilani mailu
        /// </summary>
        private void EndTest()
        {
            /*Test skončil - pověsím špatně nebo pověsím dobře ;) - podle chyby*/
            Writelog("Odpojení napájení.");
            // Channel 1 is switched off before the results are sent, whatever the outcome.
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            Writelog("Konec testu.");

            /*Ulozi protokol a log na server*/
            try
            {
                // The protocol, log and console texts are stored under the board serial together
                // with the error flag.
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "console", tBkonzole.Text, error);

                /*Pokud není žádná porucha*/
                if (error == false)
                {
                    BtInfo.BackColor = Color.Green;
                    BtInfo.Text = "OK";
                    BtInfo.Visible = true;
                    Console.Beep(700, 200);
                    System.Threading.Thread.Sleep(200);
                    Console.Beep(700, 200);

                    FormWhatDoNext fwd = new FormWhatDoNext("Nahrání proběhlo úspěšně \r\n Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Green, "");
                    fwd.ShowDialog();
                }
                else
                {
                    BtInfo.BackColor = Color.Red;
                    BtInfo.Text = "ERROR";
                    BtInfo.Visible = true;

                    Console.Beep(700, 100);
                    System.Threading.Thread.Sleep(100);
                    Console.Beep(700, 100);
                    System.Threading.Thread.Sleep(100);
                    Console.Beep(700, 100);

                    email.SEND(this.Name, TbLog.Text);
                }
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

        /// <summary>
        /// metoda pro zobrazeni chyby behem testu
        /// </summary>
        /// <param name="Chyba">Chyba</param>
        private void ShowError(string Chyba)
        {
            // Power is cut on every call, including a repeated call for the same board.
            Writelog("Vypnutí napájení");
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            /*Pokud není žádná porucha*/
            if (error == false)
            {
                // Only the first error of a board reaches this block: it offers an error label,
                // writes an ERROR protocol line, unchecks all nodes and sets error. Later calls
                // only cut power.
                DialogResult vysledek = MessageBox.Show(Chyba + "\r\nVytisknout označovací štítek?", "Chyba", MessageBoxButtons.YesNo);
                if (vysledek == DialogResult.Yes)
                {
                    // Pads the message with spaces to at least 91 characters, so a 40-character
                    // message gets 51 trailing spaces; longer messages are unchanged.
                    Chyba = Chyba.PadRight(91, ' ');
                    /*ERROR*/

                    string memoinfoONLINE = "ERROR";
                    string memoinfoBASENUMBER = "na fixture PN: " + FormStart.moduleID;
                    string memoinfoSERIALNUMBER = "DPS SN: " + DPSmainserialnumber + " " + Chyba;
                    string memoinfoUSER = FormStart.uzivatelJmeno;
                    string memoinfoDATE = System.DateTime.Now.ToString();
                    string memoinfoMAIN = "ERROR";
                    string memoinfoST = "ERROR";
                    string memoinfoSOFT = "ERROR";
                    string Copies = "1";


                    PrintLabelviamng Printlabelerror = new PrintLabelviamng();

                    // Passes "1" as the copies argument and FormStart.printerNAME as the printer.
                    Printlabelerror.Print(memoinfoONLINE, memoinfoBASENUMBER, memoinfoSERIALNUMBER, memoinfoUSER, memoinfoDATE, memoinfoMAIN, memoinfoST, memoinfoSOFT, Copies, FormStart.printerNAME);
                }

                Writeprotocol("AUT", "ERROR - " + Chyba, "ERROR");
                // Unchecking every node makes Test skip all remaining steps.
                foreach (TreeNode node in this.treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }
        }

        /// <summary>
        /// metoda pro nalezeni fw k desce
        /// </summary>
        /// <param name="moduleid">moduleid</param>
        /// <returns>bool</returns>
        private bool FindFWs(string moduleid)
        {
            //Nejprve najdeme k desce naprogramovat všechny možné FW!
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The first reply line is blanked as a header, so Length > 1 means at least one
            // further line exists. Each non-empty line is split on ';', and fields 4, 3, 2 (with
            // '/' turned into '\') and 0 fill one row of FormStart.FW. For example, the line
            // "7;x;a/b;v;n" gives the row {"n", "v", "a\b", "7"} and sets FWID to "7". Blank lines
            // leave trailing rows null.
            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";
                int a = 0;
                FormStart.FW = new string[datafromserver.Length - 1, 4];

                foreach (string radka in datafromserver)
                {
                    if (radka != "")
                    {
                        rozdelenaradka = radka.Split(new char[] { ';' });
                        FormStart.FW[a, 0] = rozdelenaradka[4];
                        FormStart.FW[a, 1] = rozdelenaradka[3];
                        FormStart.FW[a, 2] = rozdelenaradka[2].Replace("/", "\\");
                        FormStart.FW[a, 3] = rozdelenaradka[0];
                        FWID = rozdelenaradka[0];
                        Writelog("Nalezený FW ID # " + FWID);
                        a = a + 1;
                    }
                }
                return true;
            }
            else
            {
                // With no firmware lines the board is failed here, so Test does not call
                // UploadIMX.
                ShowError("Nebyl nalezen žádný FW!\r\nZkontrolujte napárování FW k výrobku: " + moduleid);
                return false;
            }
        }

        /// <summary>
        /// metoda pro otevření fotek po kliknutí na ikonu
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">e</param>
        private void OpenPictures(object sender, EventArgs e)
        {
            // Only a PictureBox sender is handled; its ImageLocation is passed to Process.Start.
            PictureBox pb = sender as PictureBox;
            if (pb != null)
                Process.Start(pb.ImageLocation);
        }

        /// <summary>
        /// metoda pro cekani na stav PLC
        /// </summary>
        /// <param name="client">client</param>
        /// <param name="plcAddr">plcaddr</param>
        /// <param name="stateToWaitFor">stateToWaitFor</param>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor)
        {
            // Polls the PLC statistics every 500 ms and returns only when EvalState equals the
            // requested state, blocking the calling thread until then.
            PlcStatistics plcStats;
            do
            {
                client.GetPlcStatistics(plcAddr, out plcStats);
                string strStatus = Convert.ToString(plcStats.EvalState);
                Thread.Sleep(500);
            } while (plcStats.EvalState != stateToWaitFor);
        }

        /// <summary>
        /// metoda pro cekani na stav PLC
        /// </summary>
        /// <param name="client">client</param>
        /// <param name="plcAddr">plcAddr</param>
        /// <param name="stateToWaitFor">stateToWaitFor</param>
        /// <param name="stateToWaitFor2">stateToWaitFor2</param>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)
        {
            // Uses the same polling as the single-state overload and ends when either of the two
            // states is reported.
            PlcStatistics plcStats;
            do
            {
                client.GetPlcStatistics(plcAddr, out plcStats);
                string strStatus = Convert.ToString(plcStats.EvalState);
                Thread.Sleep(500);
            } while (plcStats.EvalState != stateToWaitFor && plcStats.EvalState != stateToWaitFor2);
        }

        /// <summary>
        /// metoda pro psani do logu
        /// </summary>
        /// <param name="message">zprava pro log</param>
        private void Writelog(string message)
        {
            // Refresh and Application.DoEvents let the log repaint while the UI thread is held in
            // long waits and sleeps.
            TbLog.Refresh();
            TbLog.AppendText(System.DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// metoda pro psani do protokolu
        /// </summary>
        /// <param name="fce">fce</param>
        /// <param name="message">message</param>
        /// <param name="Status">Status</param>
        private void Writeprotocol(string fce, string message, string Status)
        {
            // Protocol lines are "date fce: message" padded with spaces to 70 characters, then
            // "|Status|". For example, "MAC: Set MAC" is 12 characters, so 58 spaces follow before
            // "|OK|"; text of 70 or more characters gets no padding and shifts the status column.
            TbLog.Refresh();
            string correctmessage = fce + ": " + message;
            int lenght = 70 - correctmessage.Length;
            // This local pom hides the field of the same name.
            string pom = correctmessage;
            for (int j = 0; j < lenght; j++)
            {
                pom = pom + " ";
            }
            TbProtokol.AppendText(System.DateTime.Now.ToString() + " " + pom + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// metoda cekaci na odpoved z portu
        /// </summary>
        /// <param name="port">port</param>
        /// <param name="text">text</param>
        /// <param name="maxreadtime">maximalni doba cekani s</param>
        /// <returns>string</returns>
        private string ReadTo(SerialPort port, string text, int maxreadtime)
        {
            // Polls once per second: each pass reads whatever the port holds, echoes it to the
            // console box, counts one tick and sleeps 1 s, ending when the accumulated text
            // contains the marker. maxreadtime is therefore roughly in seconds; with 5, the sixth
            // pass times out after about 5 s.
            if (error != true)
            {
                bool a = true;
                string stream = "";
                string pom = "";
                stream = buffer;
                int maxreadtimeins = maxreadtime; //1000ms
                int readingtime = 0;
                Writelog("Cekani na text: '" + text + "' (max " + maxreadtime.ToString() + "s)");
                do
                {
                    // ReadExisting does not block, so a pass with no new data only counts a tick.
                    pom = port.ReadExisting();
                    if (pom != "")
                    {
                        tBkonzole.AppendText(pom + "\r\n");
                    }
                    readingtime = readingtime + 1;
                    // On timeout the port is closed and reopened and ShowError fails the board.
                    // The chunk read in this pass is echoed but not added to stream, and buffer
                    // keeps its old value.
                    if (readingtime > maxreadtimeins)
                    {
                        Writelog("Nenalezen text(vypršel čas hledáni):" + text);
                        this.ConsoleLINUX.Close();
                        Writelog("Ukončení konzole");
                        this.ConsoleLINUX.Open();
                        Writelog("Otevření konzole");
                        a = false;
                        ShowError("Nenalezen text(vypršel čas hledáni):" + text);
                        break;
                    }
                    if (pom.Length > 0)
                    {
                        stream = stream + pom;
                    }
                    Application.DoEvents();
                    Thread.Sleep(1000);
                } while ((stream.IndexOf(text, 0)) < 0);
                if (a)
                {
                    Writelog("Nalezen text: \"" + text + "\"");
                    // buffer keeps only what follows the first match; for example, stream
                    // "abc=>xyz" with text "=>" leaves "xyz" for the next wait. The return value
                    // carries the whole stream.
                    buffer = stream.Substring(stream.IndexOf(text, 0) + text.Length, (stream.Length - stream.IndexOf(text, 0) - text.Length));
                    return "Nalezen text: " + stream;
                }
                return "";
            }
            else { return ""; }
        }

        /// <summary>
        /// metoda cekaci na odpoved z portu
        /// </summary>
        /// <param name="port">port</param>
        /// <param name="text">text</param>
        /// <param name="maxreadtime">maximalni doba cekani s</param>
        /// <returns>int</returns>
        private int ReadTo2(SerialPort port, string[] text, int maxreadtime)
        {
            // Waits for any of several markers in 500 ms ticks, so maxreadtime*2 ticks is about
            // maxreadtime seconds. Returns the 1-based index of the first array entry found,
            // checked in array order rather than stream order, or 0 on timeout.
            if (error != true)
            {
                string stream = "";//Pro vstup - pro kontrolu hledaneho textu
                string pom = "";//Pro vstup celkový
                bool a = true;
                stream = buffer;
                int maxreadtimeins = maxreadtime * 2; //500ms
                int readingtime = 0;
                int numberoftext = text.Length;
                int returnvalue = 0;
                Writelog("čekání na texty:");
                foreach (string pikula in text)
                {
                    Writelog("\t\t" + pikula);
                }
                do
                {
                    pom = port.ReadExisting();
                    Mainbuffer = Mainbuffer + pom;
                    tBkonzole.AppendText(pom);
                    readingtime = readingtime + 1;
                    // Unlike ReadTo, a timeout here does not call ShowError, so the caller decides
                    // what to do with the 0 result; the port is still closed and reopened.
                    if (readingtime > maxreadtimeins)
                    {
                        Writelog("NEnalezen text v dannem rozsahu:");
                        Writelog(Mainbuffer);
                        Writelog("Hledany texty:");
                        foreach (string pikula in text)
                        {
                            Writelog(pikula);
                        }
                        this.ConsoleLINUX.Close();
                        this.ConsoleLINUX.Open();
                        break;
                    }
                    if (pom.Length > 0)
                    {
                        stream = stream + pom;
                    }

                    Thread.Sleep(500);
                    for (int i = 0; i < numberoftext; i++)
                    {
                        // For example, with {"Bytes transferred", "Abort"} and only "Abort" in
                        // stream, the result is 2.
                        if (stream.IndexOf(text[i], 0) > -1)
                        {
                            Writelog("Nalezen text: \"" + text[i] + "\"");
                            a = false;
                            returnvalue = i + 1;//Abych nemusel odečitat..
                            break;
                        }
                    }
                } while (a);
                // buffer receives the whole stream including the matched text, not only what
                // follows it as in ReadTo.
                buffer = stream;//výstup
                if (!a)
                {
                    return returnvalue;
                }
                else return 0;
            }
            else { return 0; }
        }


        /// <summary>
        /// metoda pro zapis do portu
        /// </summary>
        /// <param name="port">port</param>
        /// <param name="text">text s kterym vstoupi paramertr text do konzole</param>
        private void WriteToConsole(SerialPort port, string text)
        {
            // The text is sent unchanged after a 200 ms pause; only the logged copy is altered,
            // with '\n' turned into a space and '\r' dropped, so "y\r\n" is logged as "y ". After
            // one pass both characters are gone, so the loop ends.
            if (error != true)
            {
                Thread.Sleep(200);
                port.Write(text);
                while (text.IndexOf("\n", 0) > -1 || text.IndexOf("\r", 0) > -1)
                {
                    if (text.IndexOf("\n", 0) > -1) { text = text.Replace("\n", " "); }
                    if (text.IndexOf("\r", 0) > -1) { text = text.Replace("\r", ""); }
                }
                string Priklad = "Zapis do portu text: \"" + text + "\"";
                Writelog(Priklad);
                this.Refresh();
            }
        }

        /// <summary>
        /// metoda pro Nahrani uboot do MCU
        /// </summary>
        /// <param name="node">node</param>
        private void UploadIMX(TreeNode node)
        {
            // A console that cannot be opened has already been reported by ShowError, so the step
            // stops here.
            if (this.SpustkonzoliLINUX() == 0) { return; }

            Writelog("Připojení napájení");
            // A 2 s power pulse captures the board's boot output; whether that output contains
            // "Normal Boot" decides how the bootloader console is reached.
            RIGOLDP832A.writeLine(":OUTP CH1,ON");
            Thread.Sleep(2000);
            konzdata = ConsoleLINUX.ReadExisting().ToString();
            Writelog("Odpojení napájení");
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            Thread.Sleep(1000);

            Writelog(konzdata);

            if (konzdata.Contains("Normal Boot"))
            {
                /*Prsi uboot je z nejakeho duvodu naprogramovan, takze okamzite vstoupi do konzole*/
                Writelog("Připojení napájení");
                // With a bootloader already answering, the board is powered and Ctrl+C is sent
                // three times 300 ms apart to stop autoboot; then up to 10 s is allowed for
                // "<INTERRUPT>".
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                WriteToConsole(this.ConsoleLINUX, ctrl_char.ToString());
                Thread.Sleep(300);
                WriteToConsole(this.ConsoleLINUX, ctrl_char.ToString());
                Thread.Sleep(300);
                WriteToConsole(this.ConsoleLINUX, ctrl_char.ToString());
                this.ReadTo(this.ConsoleLINUX, "<INTERRUPT>", 10);
            }
            else
            {
                // Otherwise the external loader in the fixed scripts folder is started with the
                // image file, and power is applied, with the on command sent twice 1 s apart.
                // After 10 s, KillProcess is constructed with the loader's process name.
                Writelog("Spouštění qspi-u-boot.imx... ");
                string direct = "C:\\Pracovni\\AT\\Scriptfiles\\IMX\\uuu.exe";
                string arg = "C:\\Pracovni\\AT\\Scriptfiles\\IMX\\qspi-u-boot.imx";
                Process.Start(direct, arg);
                Writelog("Spuštěno qspi-u-boot.imx");
                Thread.Sleep(1000);
                Writelog("Připojení napájení");
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Thread.Sleep(1000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                Writelog("Připojeno napájení");
                Thread.Sleep(10000);
                KillProcess kill = new KillProcess("uuu");
                // With maxreadtime 1 the wait lasts about one second, but the console output
                // collected during the 10 s sleep is read on the first pass.
                this.ReadTo(this.ConsoleLINUX, "Run bootcmd_mfg", 1);
            }
            // These setenv lines give the bootloader the network settings and Ethernet address it
            // uses for the transfer below.
            WriteToConsole(this.ConsoleLINUX, "setenv serverip 192.168.150.244" + "\n");
            WriteToConsole(this.ConsoleLINUX, "setenv ipaddr 192.168.1.155" + "\n");
            
            WriteToConsole(this.ConsoleLINUX, "setenv netmask 255.255.255.128" + "\n");
            WriteToConsole(this.ConsoleLINUX, "setenv gatewayip 192.168.1.250" + "\n");
            WriteToConsole(this.ConsoleLINUX, "setenv ethaddr_array '0x00,0x30,0x56,0x00,0xde,0xee'" + "\n");
            WriteToConsole(this.ConsoleLINUX, "setenv ethaddr '00:30:56:00:de:ee'" + "\n");

            // The first line of product parameter 76 is the image base name; the board fetches
            // "<name>.bin" over TFTP into RAM at 0x83000000.
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=76", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Kernel - parametr 76: " + datafromserver[0]);

            WriteToConsole(this.ConsoleLINUX, "tftpboot 0x83000000 $serverip:/" + datafromserver[0] + ".bin" + "\n");
            string[] pikula2 = { "Bytes transferred", "Abort" };
            this.pom = ReadTo2(this.ConsoleLINUX, pikula2, 60);
            // Only a timeout (0) fails the board here.
            if (this.pom == 0)
            {
                this.ShowError("Chyba připojení k síti.");
            }

            // The probed serial flash is written from offset 0 with $filesize bytes taken from the
            // same RAM address, and up to 180 s is allowed for the "speed" line.
            WriteToConsole(this.ConsoleLINUX, "sf probe" + "\n");
            ReadTo(this.ConsoleLINUX, "SF:", 5);
            WriteToConsole(this.ConsoleLINUX, "sf update 0x83000000 0 $filesize" + "\n");
            ReadTo(this.ConsoleLINUX, "speed", 180);
            // Fuse words 5 and 6 of bank 0 are programmed with 0x0010. Each is confirmed with "y"
            // at the prompt and followed by a wait for the "=>" prompt.
            WriteToConsole(this.ConsoleLINUX, "fuse prog 0 5 0x0010" + "\n");
            ReadTo(this.ConsoleLINUX, "Really perform this fuse programming? <y/N>", 30);
            WriteToConsole(this.ConsoleLINUX, "y" + "\r\n");
            ReadTo(this.ConsoleLINUX, "=>", 60);
            WriteToConsole(this.ConsoleLINUX, "fuse prog 0 6 0x0010" + "\n");
            ReadTo(this.ConsoleLINUX, "Really perform this fuse programming? <y/N>", 30);
            WriteToConsole(this.ConsoleLINUX, "y" + "\r\n");
            ReadTo(this.ConsoleLINUX, "=>", 60);

            // After a ShowError, every console write and wait above is skipped, and the step ends
            // here by cutting power and colouring the node.
            Thread.Sleep(2000);
            Writelog("Odpojení napájení.");
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            node.Checked = false;
            node.BackColor = Color.LightGreen;
        }

        /// <summary>
        /// metoda pro porovnani spravnosti vybavení
        /// </summary>
        /// <param name="idvyrobku">idvyrobku</param>
        /// <returns>bool</returns>
        private bool Vhodnadeska(string idvyrobku)
        {
            try
            {
                // Three lists are fetched: the product's components, its firmware lines and the
                // info line for the scanned board. The first line of each is blanked as a header.
                string[] DBkomponenty = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                DBkomponenty[0] = "";
                string[] DBvhodnostFW = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                DBvhodnostFW[0] = "";
                //Kontrola vhodnosti za pomoci QR
                string[] serverdata = SERVER.SEND("midam_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + FormStart.qrcode, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                serverdata[0] = "";
                // The board fits when field 0 of any component line equals field 1 of the board's
                // info line; for example, component "123;..." and info "x;123;..." match.
                foreach (string line in DBkomponenty)
                {
                    if (line != "")
                    {
                        if (line.Split(new char[] { ';' })[0] == serverdata[1].Split(new char[] { ';' })[1])
                        {
                            Writelog("Načtena vhodná DPS: SN " + FormStart.qrcode);
                            return true;
                        }
                    }
                }
                // Without a match, each component line whose field 1 equals field 6 of the first
                // firmware line triggers ShowError naming the required board, and false is
                // returned. If no line matches that test either, false is returned without
                // ShowError. Any exception, such as a missing line or field, also returns false.
                foreach (string line in DBkomponenty)
                {
                    if (line != "")
                    {
                        if (line.Split(new char[] { ';' })[1] == DBvhodnostFW[1].Split(new char[] { ';' })[6])
                        {
                            ShowError("Načtena nevhodná deska\r\nMusí být použita deska: " + DBvhodnostFW[1].Split(new char[] { ';' })[6]);
                        }
                    }
                }
                return false;
            }
            catch { return false; }
        }

        private void SpustkonzoliRTOS()
        {
        }

        private int SpustkonzoliLINUX()
        {
            // Both branches use 115200 baud, 8 data bits, no parity, one stop bit and the port
            // name from "ConsoleLINUX". An already open port is closed first, so every call starts
            // with a freshly opened port.
            if (this.ConsoleLINUX.IsOpen == false)
            {
                try
                {
                    this.ConsoleLINUX.PortName = findsetting.FindValueOf("ConsoleLINUX");
                    this.ConsoleLINUX.BaudRate = 115200;
                    this.ConsoleLINUX.DataBits = 8;
                    this.ConsoleLINUX.Parity = Parity.None;
                    this.ConsoleLINUX.StopBits = StopBits.One;
                    this.ConsoleLINUX.WriteBufferSize = 30000;
                    this.ConsoleLINUX.ReadBufferSize = 50000;
                    this.ConsoleLINUX.Open();
                    Writelog("Port otevřen...");
                    this.ConsoleLINUX.ReadTimeout = 10000;
                    // Reading and discarding both buffers after opening drops stale bytes, so
                    // later waits see only new output.
                    this.ConsoleLINUX.ReadExisting();
                    this.ConsoleLINUX.DiscardOutBuffer();
                    this.ConsoleLINUX.DiscardInBuffer();
                    Writelog("Spustena konzole");
                    return 1;
                }
                catch
                {
                    // Returns 0 after ShowError when the port cannot be configured or opened;
                    // UploadIMX stops on 0.
                    Writelog("Nepodarilo se spustit " + findsetting.FindValueOf("ConsoleLINUX") + " pro konzoli");
                    this.ShowError("Nepodarilo se spustit com pro konzoli");
                    return 0;
                }
            }
            else
            {
                try
                {
                    Writelog("Znovu otevření konzole.");
                    this.ConsoleLINUX.Close();
                    this.ConsoleLINUX.PortName = findsetting.FindValueOf("ConsoleLINUX");
                    this.ConsoleLINUX.BaudRate = 115200;
                    this.ConsoleLINUX.DataBits = 8;
                    this.ConsoleLINUX.Parity = Parity.None;
                    this.ConsoleLINUX.StopBits = StopBits.One;
                    this.ConsoleLINUX.WriteBufferSize = 30000;
                    this.ConsoleLINUX.ReadBufferSize = 50000;
                    this.ConsoleLINUX.Open();
                    Writelog("Port otevřen...");
                    this.ConsoleLINUX.ReadTimeout = 10000;
                    this.ConsoleLINUX.ReadExisting();
                    this.ConsoleLINUX.DiscardOutBuffer();
                    this.ConsoleLINUX.DiscardInBuffer();
                    return 1;
                }
                catch
                {
                    Writelog("Nepodarilo se spustit " + findsetting.FindValueOf("ConsoleLINUX") + " pro konzoli");
                    this.ShowError("Nepodarilo se spustit com pro konzoli");
                    return 0;
                }
            }
        }

        /// <summary>
        /// Zjisteni mac adresy
        /// </summary>
        /// <param name="SNdeskaSmac">SNdeskaSmac</param>
        /// <returns>string</returns>
        private string zjistiMac(string SNdeskaSmac)
        {
            // The board's info line decides the result. If the first reply line has no "error" and
            // the second line has exactly 8 ';' fields with a non-empty field 7, the part of that
            // field before the first '~' is returned, so "AAA~BBB" gives "AAA". Otherwise the
            // server is asked to assign a MAC and its raw reply is returned.
            string MACdata = "";
            datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SNdeskaSmac, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (!datafromserver[0].Contains("error"))
            {
                rozdelenaradka = datafromserver[1].Split(new char[] { ';' });
                if (rozdelenaradka.Length == 8)
                {
                    if (rozdelenaradka[7] != "")
                    {
                        string[] mackyohodnoty = rozdelenaradka[7].Split(new char[] { '~' });
                        MACdata = mackyohodnoty[0];
                        Writelog("DPS: " + SNdeskaSmac + " Již obsahuje MAC adresu: " + MACdata);
                        return MACdata;
                    }
                }
                if (MACdata == "")
                {
                    MACdata = SERVER.SEND("midam_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + SNdeskaSmac + "&id_vyrobku=" + FormStart.moduleID, "");
                    Writelog(" Pro DPS: " + SNdeskaSmac + " byla vygenerována nová mac adresa: " + MACdata);
                    return MACdata;
                }
            }
            // Reached only when the first line contains "error"; that line becomes the ShowError
            // message, and "ERROR" tells WriteMAC to stop.
            ShowError(datafromserver[0]);
            return "ERROR";
        }

        /// <summary>
        /// metoda pro setovani mac adresy
        /// </summary>
        /// <param name="node">node</param>
        private void WriteMAC(TreeNode node)
        {
            // pokusy counts attempts starting at 1, so at most 5 attempts are made before the
            // board fails.
            int pokusy = 1;
            string interface_id = "";

            //Zjištění parametru rozhraní
            {
                // Parameter 76 is read once and passed to SetMAC as the interface id on every
                // attempt.
                datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=76", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("Kernel - parametr 76: " + datafromserver[0]);
                interface_id = datafromserver[0];
            }

            while (true)
            {
                Thread.Sleep(2000);
                // Each attempt starts with channel 1 off, so the board is powered only after
                // SetMAC has been called.
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                // mac1 is a static field, so UploadRTOS later reads the value stored here.
                mac1 = zjistiMac(this.DPSmainserialnumber);

                if (mac1 != "ERROR")
                {
                    // partmac is the last 5 characters of mac1; mac2 is mac1 read as hex plus one,
                    // formatted as 12 upper-case hex digits, so "00000000000F" gives
                    // "000000000010".
                    string partmac = mac1.Substring(mac1.Length - 5, 5);
                    string argument = findsetting.FindValueOf("ConsoleRTOS");
                    CHIPTOOL CP = new CHIPTOOL();
                    Writelog("Spuštění nastavení MAC");
                    Int64 numerictest = Int64.Parse(mac1, System.Globalization.NumberStyles.HexNumber);
                    mac2 = (numerictest + 1).ToString("X12");
                    Writelog(argument + " " + partmac + " " + mac1 + " " + mac2);
                    CP.SetMAC(argument, partmac, mac1, mac2, interface_id);

                    Thread.Sleep(2000);
                    // The board is powered 2 s after SetMAC and given 8 s before the tool log is
                    // read; if GetLog throws, the error is logged and the attempt counts as
                    // failed.
                    RIGOLDP832A.writeLine(":OUTP CH1,ON");
                    Thread.Sleep(8000);
                    string log = "";
                    try
                    {
                        log = CP.GetLog();
                        Writelog(log);
                    }
                    catch (Exception e)
                    {
                        Writelog(e.Message);
                    }
                    KillProcess kill = new KillProcess("Chiptool");
                    // Only a log containing "Success" passes. On other results the node turns grey
                    // and another attempt follows, until the fifth failure turns it red and calls
                    // ShowError.
                    if (log.Contains("Success"))
                    {
                        Writelog("Povedlo se zapsat MAC");
                        Writeprotocol("MAC", "Set MAC", "OK");
                        node.BackColor = Color.LightGreen;
                        break;
                    }
                    else
                    {
                        if (pokusy < 5)
                        {
                            pokusy = pokusy + 1;
                            Writelog("Nepovedlo se zapsat MAC , pokus: " + pokusy.ToString());
                            node.BackColor = Color.LightGray;
                        }
                        else
                        {
                            Writelog("Nepovedlo se zapsat MAC , pokus: " + pokusy.ToString());
                            Writeprotocol("MAC", "Set MAC", "ERROR");
                            node.BackColor = Color.Red;
                            this.ShowError("Nepovedlo se zapsat MAC");
                            break;
                        }
                    }
                }
                else
                {
                    // An "ERROR" result has already been reported by ShowError inside zjistiMac.
                    break;
                }
            }
            node.Checked = false;
        }

        /// <summary>
        /// metoda pro programovani RTOS
        /// </summary>
        /// <param name="node">node</param>
        private void UploadRTOS(TreeNode node)
        {
            // pokusy starts at 0 and failures are counted up to 7, so at most 8 attempts are made,
            // each after a 5 s pause. Unlike the console helpers, this method does not check
            // error.
            int pokusy = 0;
            while (true)
            {
                Thread.Sleep(5000);
                CHIPTOOL CP = new CHIPTOOL();
                Writelog("Update RTOS");
                // Uses the static mac1 left by WriteMAC, with any ':' removed, as the first
                // argument to Program.
                string partmac = mac1.Replace(":", "");
                // The first line of parameter 137 is passed to Program as the second argument.
                datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=137", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("RTOS - parametr 137: " + datafromserver[0]);

                CP.Program(partmac, datafromserver[0]);
                string log = CP.GetLog();
                Writelog(log);

                // Success requires "completed" in the tool log; the eighth failure marks the node
                // red and calls ShowError.
                if (log.Contains("completed"))
                {
                    Writelog("Povedlo se nahrát update RTOS");
                    Writeprotocol("UPDATE", "Update RTOS", "OK");
                    node.BackColor = Color.LightGreen;
                    break;
                }
                else
                {
                    if (pokusy < 7)
                    {
                        pokusy = pokusy + 1;
                        Writelog("Nepovedlo se nahrát update RTOS , pokus: " + pokusy.ToString());
                    }
                    else
                    {
                        Writelog("Nepovedlo se nahrát update RTOS");
                        Writeprotocol("UPDATE", "Update RTOS", "ERROR");
                        node.BackColor = Color.Red;
                        this.ShowError("Nepovedlo se nahrát update RTOS");
                        break;
                    }
                }
            }
            node.Checked = false;
        }

        /// <summary>
        /// Evidence zprava na serveru
        /// </summary>
        /// <param name="idvyrobku">idvyrobku</param>
        private void Evidence(string idvyrobku)
        {
            // Registers the board only when no error was recorded, sending the serial, order item,
            // "Kazeta" fixture id, employee and FWID.
            if (error != true)
            {
                datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + this.DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + this.FWID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                // The first reply line must be exactly "OK;" followed by the serial, such as
                // "OK;001234"; anything else shows a warning and writes an ERROR protocol line.
                if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                {
                    Writeprotocol("STA", "Deska byla úspěšně naprogramována, otestována a zaevidována.", "OK");

                    if (printlabel == true)
                    {
                        FormWhatDoNext fwd = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        fwd.ShowDialog();
                        // Answer 3 prints a TESTED label and keeps the question for the next
                        // board; 1 or any other value sets printlabel to false, so the question is
                        // not asked again in this form.
                        switch (FormStart.returnvalue)
                        {
                            case 1: printlabel = false; break;
                            case 3:
                                //TESTED
                                string memoinfoONLINE = "Otestovano na: " + FormStart.kazetaNAME;
                                string memoinfoBASENUMBER = "PN: " + FormStart.moduleID;
                                string memoinfoPO = "";
                                string memoinfoUSER = FormStart.uzivatelJmeno;
                                string memoinfoDATE = System.DateTime.Now.ToString();
                                string memoinfoMAIN = DPSmainserialnumber;
                                string memoinfoSERIALNUMBER = "DPSSN: " + DPSmainserialnumber;
                                string memoinfoST = "TESTED";
                                string memoinfoSOFT = "1";
                                string Copies = FormStart.printerNAME;
                                PrintLabelviamng Printlabelerror = new PrintLabelviamng();
                                Printlabelerror.Print(memoinfoONLINE, memoinfoBASENUMBER, memoinfoPO, memoinfoUSER, memoinfoDATE, memoinfoMAIN, memoinfoSERIALNUMBER, memoinfoST, memoinfoSOFT, Copies);
                                printlabel = true;
                                break;
                            default: printlabel = false; break;
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    Writeprotocol("FW", " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "ERROR");
                }
            }
        }

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer's components container before the base Form cleanup.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Static, so every instance of this form shares it: WriteMAC stores the MAC here and
        /// UploadRTOS reads it.
        /// </summary>
        public static string mac1 = "";
        /// <summary>
        /// The MAC after mac1, set by WriteMAC and passed to SetMAC.
        /// </summary>
        public static string mac2 = "";
        /// <summary>
        /// InitializeComponent
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Upload UBOOT");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Set MAC");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Upload RTOS");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormR19_SC145));
            this.TbLog = new System.Windows.Forms.TextBox();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.TbProtokol = new System.Windows.Forms.TextBox();
            this.splitContainer4 = new System.Windows.Forms.SplitContainer();
            this.splitContainer5 = new System.Windows.Forms.SplitContainer();
            this.BtInfo = new System.Windows.Forms.Button();
            this.splitContainer6 = new System.Windows.Forms.SplitContainer();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tBkonzole = new System.Windows.Forms.TextBox();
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
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.SuspendLayout();
            // 
            // TbLog
            // 
            this.TbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TbLog.Location = new System.Drawing.Point(0, 0);
            this.TbLog.Multiline = true;
            this.TbLog.Name = "TbLog";
            this.TbLog.Size = new System.Drawing.Size(366, 128);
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
            treeNode1.Text = "Upload UBOOT";
            treeNode2.Name = "Node0";
            treeNode2.Text = "Set MAC";
            treeNode3.Name = "Node1";
            treeNode3.Text = "Upload RTOS";
            this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3});
            this.treeView1.Scrollable = false;
            this.treeView1.Size = new System.Drawing.Size(367, 244);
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
            this.TbProtokol.Size = new System.Drawing.Size(414, 256);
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
            this.splitContainer4.SplitterDistance = 244;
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
            this.splitContainer5.Size = new System.Drawing.Size(784, 244);
            this.splitContainer5.SplitterDistance = 367;
            this.splitContainer5.TabIndex = 0;
            // 
            // BtInfo
            // 
            this.BtInfo.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BtInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 48F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.BtInfo.Location = new System.Drawing.Point(0, 0);
            this.BtInfo.Name = "BtInfo";
            this.BtInfo.Size = new System.Drawing.Size(413, 244);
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
            this.splitContainer6.Panel1.Controls.Add(this.splitContainer1);
            // 
            // splitContainer6.Panel2
            // 
            this.splitContainer6.Panel2.Controls.Add(this.TbProtokol);
            this.splitContainer6.Size = new System.Drawing.Size(784, 256);
            this.splitContainer6.SplitterDistance = 366;
            this.splitContainer6.TabIndex = 0;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tBkonzole);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.TbLog);
            this.splitContainer1.Size = new System.Drawing.Size(366, 256);
            this.splitContainer1.SplitterDistance = 124;
            this.splitContainer1.TabIndex = 0;
            // 
            // tBkonzole
            // 
            this.tBkonzole.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tBkonzole.Location = new System.Drawing.Point(0, 0);
            this.tBkonzole.Multiline = true;
            this.tBkonzole.Name = "tBkonzole";
            this.tBkonzole.Size = new System.Drawing.Size(366, 124);
            this.tBkonzole.TabIndex = 4;
            // 
            // FormR19_SC145
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormR19_SC145";
            this.Text = "R19_SC145";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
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
            this.splitContainer6.Panel2.ResumeLayout(false);
            this.splitContainer6.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer6)).EndInit();
            this.splitContainer6.ResumeLayout(false);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// Delegate type used with Invoke in frmBarCode_FormClosed to run BarCodeReadEnd.
        /// </summary>
        private delegate void BarCodeEnd();
    }
}
