/*
 * Runs one test cycle for a board on a fixture. Start turns on a SCPI power supply over LAN, opens
 * the Modbus master and reads the board serial from a QR dialog. The ReadStart timer then polls
 * master register 19 until the board is detected and calls Test. Test walks the tree nodes in a
 * fixed order: most checks drive fixture bits in master register 10 and query the board over SP1,
 * and any failure goes through ShowError, which sets the shared error flag and unchecks the
 * remaining nodes. Evidence and EndTest report to the server and show the result. They then enable
 * ReadEnd, which waits for the board to be removed and offers the next cycle.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Text;
using ESG.Drivers.SscpParser;
using ESG.Drivers.SscpClient;
using Modbus_Poll_CS;

namespace AutoTester3
{
    public partial class FormA4_CSC_new : Form
    {
        /// <summary>
        /// Settings lookup for the power supply address, the Modbus port and baud rate, and the
        /// fixture id that Evidence sends.
        /// </summary>
        FindSettings findsetting = new FindSettings();
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();

        /// <summary>
        /// SCPI client for the bench power supply. Start connects and enables both channels;
        /// Form_FormClosed switches them off and returns the instrument to local control.
        /// </summary>
        scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
        /// <summary>
        /// Modbus master shared by ModbusReadFunction and ModbusMaskWriteFunction; its readerror
        /// and writeerror flags are checked right after each call.
        /// </summary>
        Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();

        /// <summary>
        /// Server client that opens the protocol and log, counts fixture uses, fetches parameters
        /// and firmware lists, releases the board for programming and records the result.
        /// </summary>
        private SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// One-register buffer passed by ref to every Modbus read. Callers read values[0] right
        /// after ModbusReadFunction, and ModbusMaskWriteFunction overwrites it with the merged
        /// value, so a read result must be used before the next Modbus call.
        /// </summary>
        private ushort[] values = new ushort[1];
        /// <summary>
        /// Serial link to the board under test. calibratetemp opens it on first use and EndTest
        /// closes it, so each cycle reopens it. The display and button checks write to it without
        /// opening it, so they depend on a sensor check having opened it earlier in the same cycle.
        /// </summary>
        private SerialPort SP1 = new SerialPort();
        /// <summary>
        /// Failure flag for the current cycle: cleared at the start of Test, set only by ShowError,
        /// and read by Evidence, EndTest and ReadEnd_Tick to choose between the pass and fail
        /// paths.
        /// </summary>
        bool error;
        /// <summary>
        /// Serial taken from the QR dialog in Start; it is sent with the protocol, the log and the
        /// evidence record, and printed on labels.
        /// </summary>
        string DPSmainserialnumber;
        string DPSname;
        string DPSID;
        /// <summary>
        /// Id from the last row that FindFWs parsed; Evidence sends it as the firmware id.
        /// </summary>
        string FWID;
        /// <summary>
        /// Path of the firmware file last handed to a programmer; a trimmed form of it is printed
        /// on the success label.
        /// </summary>
        string uploadedFWfile;
        /// <summary>
        /// Kept across cycles: once the operator declines a label in Evidence, it stays false and
        /// the label prompt is not shown again while this form is open.
        /// </summary>
        bool printlabel = true;

        /// <summary>
        /// Printed as the address on the success label.
        /// </summary>
        string DPSADDRESS = "-";

        /// <summary>
        /// Lines of the latest server reply, reused by Start, FindFWs and Evidence; each call
        /// replaces it.
        /// </summary>
        string[] datafromserver;  //data ze serveru dekodovaná
        /// <summary>
        /// Semicolon-separated fields of the row FindFWs is processing.
        /// </summary>
        string[] rozdelenaradka;

        /// <summary>
        /// Sent as the addressing id in the Evidence record.
        /// </summary>
        string addressID = "0";

        public FormA4_CSC_new()
        {
            InitializeComponent();
        }

        #region------FormMain--------------

        /// <summary>
        /// Starts the first cycle during Load, so the QR dialog opens before the operator can use
        /// the form.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }

        /// <summary>
        /// Close handler of the rescan form created in BarCodeReadEnd. It goes through Invoke so
        /// that BarCodeReadEnd runs on this form's UI thread.
        /// </summary>
        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }

        #endregion------FormMain--------------

        #region-------Read-Writing---------

        /// <summary>
        /// Runs every 500 ms while Start has ReadStart enabled. It reads master register 19 with up
        /// to three attempts. A value below 50 stops the timer and runs the whole Test
        /// synchronously on the UI thread. Any other value, including exactly 50, only shows the
        /// reading, and polling continues.
        /// </summary>
        private void ReadStart_Tick(object sender, EventArgs e)
        {
            ModbusReadFunction(2, 19);
            if (!MODBUS.readerror)
            {
                if (values[0] < 50)
                {
                    // The timer is stopped before Test because Test pumps messages with
                    // Application.DoEvents; with the timer still enabled, a tick could start a
                    // second Test inside the first.
                    ReadStart.Enabled = false;
                    TbLog.Clear();
                    TbLog.Refresh();
                    Test();
                }
                else
                {
                    TbLog.Clear();
                    TbLog.Refresh();
                    TbLog.Text = DateTime.Now.ToString() + ": Vložte DPS... (" + values[0] + ") \r\n";
                }
            }
            else
            {
                // ModbusReadFunction has already called ShowError by this point, so a failed poll
                // sets error and, the first time, shows the label prompt; Test clears error again
                // when it starts.
                TbLog.Text = DateTime.Now.ToString() + ": Master module not communicate! \r\n";
            }
        }

        /// <summary>
        /// Runs every 3000 ms after EndTest or BarCodeReadEnd enables ReadEnd, and waits for
        /// register 19 to exceed 50 before offering the next step. After a failed cycle it first
        /// shows a modal removal prompt on each tick; after a passed cycle it only polls.
        /// </summary>
        private void ReadEnd_Tick(object sender, EventArgs e)
        {
            if (error)
            {
                // Disabled around ShowDialog so that ticks processed by the modal loop do not open
                // further prompts on top of this one.
                ReadEnd.Enabled = false;
                FormRemoveBadPCB fw = new FormRemoveBadPCB();
                fw.ShowDialog();
                ReadEnd.Enabled = true;
                ModbusReadFunction(2, 19);
                if (!MODBUS.readerror)
                {
                    // If the reading is still 50 or below, the timer stays enabled and the removal
                    // prompt appears again on the next tick.
                    if (values[0] > 50)
                    {
                        fw.Close();
                        ReadEnd.Enabled = false;

                        FormWhatDoNext fwdn = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                        fwdn.ShowDialog();
                        // FormStart.returnvalue is set by the dialog before ShowDialog returns.
                        // Value 1 begins a new cycle, 2 sets work to mechanical and closes the
                        // form, and 3 closes it. Anything else clears work and leaves the form
                        // open with both timers stopped.
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                Start();
                                break;
                            case 2:
                                FormStart.work = "mechanical";
                                Close();
                                break;
                            case 3:
                                FormStart.work = "";
                                Close();
                                break;
                            case 4:
                                FormStart.work = "";
                                break;
                            default:
                                FormStart.work = "";
                                break;
                        }
                    }
                }
            }
            else
            {
                // The passed-cycle path runs the same register check and the same choice switch,
                // without a removal prompt.
                ModbusReadFunction(2, 19);
                if (!MODBUS.readerror)
                {
                    if (values[0] > 50)
                    {
                        ReadEnd.Enabled = false;
                        FormWhatDoNext fw = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                        fw.ShowDialog();
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                Start();
                                break;
                            case 2:
                                FormStart.work = "mechanical";
                                Close();
                                break;
                            case 3:
                                FormStart.work = "";
                                Close();
                                break;
                            case 4:
                                FormStart.work = "";
                                break;
                            default:
                                FormStart.work = "";
                                break;
                        }
                    }
                }
            }
        }

        #endregion-------Read-Writing---------

        #region-------Forms-------

        /// <summary>
        /// Runs whenever the form closes, including the Close calls in ReadEnd_Tick: it switches
        /// both supply outputs off, hands the instrument back to local control and closes the
        /// Modbus master.
        /// </summary>
        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            RIGOLDP832A.writeLine(":OUTP CH2,OFF");
            RIGOLDP832A.writeLine(":SYST:LOC\r\n");
            MODBUS.Close();
        }


        #endregion-------Forms-------

        #region------Main Program TEST-----------------

        delegate void BarCodeEnd();

        /// <summary>
        /// Reads FormStart.barcode after the barcode form closes. A six-character code is logged, a
        /// header with module, serial and date is put in front of the protocol text, and the
        /// protocol is prepended to a per-serial text file under FormStart.SAVEDATA[21], newest
        /// entry first. Any other non-empty length asks for a rescan, reopens the barcode form and
        /// returns without enabling ReadEnd. An empty or null barcode goes straight to enabling
        /// ReadEnd.
        /// </summary>
        private void BarCodeReadEnd()
        {
            if (FormStart.barcode != "" & FormStart.barcode != null)
            {
                if (FormStart.barcode.Length == 6)
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Serial number: " + FormStart.barcode.ToString() + " \r\n");
                    // Keeps the current protocol text so the new header lines can be written above
                    // it.
                    String ww = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tMXIO  \r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(ww);
                    try
                    {
                        String CESTAWR3 = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StringBuilder sb = new StringBuilder();
                        // The whole file is read before the writer opens, because a StreamWriter
                        // on the same path truncates it; the new protocol and a separator line go
                        // first, the old content after.
                        using (StreamReader sr = new StreamReader(CESTAWR3))
                        {
                            sb.AppendLine(TbProtokol.Text);
                            sb.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            sb.Append(sr.ReadToEnd());
                            sr.Close();
                        }

                        using (StreamWriter sw = new StreamWriter(CESTAWR3))
                        {
                            sw.Write(sb.ToString());
                        }
                    }
                    catch
                    {
                        // Reached when the file cannot be read, for example when it does not exist
                        // yet; a new file is created that holds only the protocol.
                        String temp = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        var writer = new StreamWriter(temp);
                        writer.WriteLine(TbProtokol.Text);
                        writer.Close();
                    }
                }
                else
                {
                    string strMessage = "Rescan barcode! ";
                    string strCaption = "Rescan barcode!";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result = MessageBox.Show(strMessage, strCaption, buttons);
                    // The new form's close event returns through frmBarCode_FormClosed, so this
                    // method runs again with the rescanned code.
                    FormBarCode bc4 = new FormBarCode(6);
                    bc4.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);
                    bc4.Show();
                    return;
                }
            }
            ReadEnd.Enabled = true;
        }

        /// <summary>
        /// Runs the checked steps in tree order: power, firmware upload, the two sensor
        /// calibrations, display, the two button checks and the beeper. Each step unchecks and
        /// colours its own node. ShowError unchecks every node, so after the first failure the
        /// remaining if-tests skip their steps. Evidence and EndTest run at the end in every case.
        /// </summary>
        private void Test()
        {
            // Counts one use of the fixture on the server at the start of every run.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);

            treeView1.SelectedNode = null;
            // Cleared here so that ShowError shows its prompt for the first failure of this run.
            error = false;
            if (treeView1.Nodes[0].Checked)                                                   //Test Power
            {
                TestPower(treeView1.Nodes[0]);
                // Lets the tree and the log repaint between blocking steps.
                Application.DoEvents();
            }
            if (treeView1.Nodes[1].Checked)                                                   //nahrani FW
            {
                nahraniFinalJLINK(treeView1.Nodes[1]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[2].Checked)                                                   //Test ADC1
            {
                TestSensorAI1(treeView1.Nodes[2]);
            }
            if (treeView1.Nodes[3].Checked)                                                   //Test ADC2
            {
                TestSensorAI2(treeView1.Nodes[3]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[4].Checked)                                                   //Test Display
            {
                TestDisplay(treeView1.Nodes[4]);
            }

            if (treeView1.Nodes[5].Checked)                                                   //Test BUTTON6
            {
                TestButtonTL6(treeView1.Nodes[5]);
            }

            if (treeView1.Nodes[6].Checked)                                                   //Test BUTTON2
            {
                TestButtonTL2(treeView1.Nodes[6]);
            }
            if (treeView1.Nodes[7].Checked)                                                   //Beeper
            {
                TestBeeper(treeView1.Nodes[7]);
            }
            Evidence(FormStart.moduleID);
            Application.DoEvents();

            EndTest();
            Application.DoEvents();
        }

        /// <summary>
        /// Sends the protocol and log to the server with the error flag and closes the board serial
        /// port. It then clears all of register 10 (mask 65535, value 0), which drops every fixture
        /// bit the tests set. After 1 s, BtInfo shows OK on green or ERROR on red. On error,
        /// register 14 is toggled between 4095 and 0 three times at 200 ms steps and the log is
        /// emailed. ReadEnd is enabled even if any of this throws.
        /// </summary>
        private void EndTest()
        {
            try
            {
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                SP1.Close();
                Writelog("Odpojení 6V AC na výstup napájecího trafa.");
                ModbusMaskWriteFunction(2, 10, 65535, 0); // vypnuti 4
                Thread.Sleep(1000);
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

                    ModbusMaskWriteFunction(2, 14, 65535, 4095); //cervena 1- 4
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 14, 65535, 0); //cervena 0- 1
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 14, 65535, 4095); //cervena 1- 4
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 14, 65535, 0); //cervena 0- 1
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 14, 65535, 4095); //cervena 1- 4
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 14, 65535, 0); //cervena 0- 1
                    email.SEND(this.Name, TbLog.Text);
                }
                Writelog("Odeberte desku...");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            ReadEnd.Enabled = true;
        }

        /// <summary>
        /// Acts only on the first failure of a cycle; while error is set, later calls do nothing.
        /// It asks whether to print a failure label and appends the message to the protocol. It
        /// then unchecks all tree nodes, so Test skips every later step, and sets error.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (!error)
            {
                FormWhatDoNext f1111 = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                f1111.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:                                                                             // Error
                        // Padding to 130 characters keeps both Substring calls valid for short
                        // messages: characters 0 to 59 go on the first label line and 60 to 129 on
                        // the second. A 12-character message prints on line one, with line two all
                        // spaces; anything past 130 characters is not printed.
                        chyba = chyba.PadRight(130, ' ');
                        string tiskarnanadpis = "ERROR: ";
                        string tiskarna1radek = chyba.Substring(0, 60);
                        string tiskarna2radek = chyba.Substring(60, 70);
                        string tiskarnastitek3radek = FormStart.uzivatelJmeno;
                        string tiskarnastitek4radek = DateTime.Now.ToString();
                        string tiskarnastitek5radek = DPSmainserialnumber;
                        string tiskarnastitek6radek = DPSmainserialnumber;
                        string tiskarnastatus = "ERROR";
                        string tiskarnacount = "1";
                        string tiskarnaip = FormStart.printerNAME;

                        PrintLabelviamng PLV1 = new PrintLabelviamng();
                        PLV1.Print(tiskarnanadpis, tiskarna1radek, tiskarna2radek, tiskarnastitek3radek, tiskarnastitek4radek, tiskarnastitek5radek, tiskarnastitek6radek, tiskarnastatus, tiskarnacount, tiskarnaip);
                        break;
                    // Option 3, like any other value, prints nothing.
                    case 3:                                                                             // Pokracovat
                        break;
                }
                // When a label was printed, chyba has been padded, so trailing spaces up to 130
                // characters follow the message in the protocol.
                TbProtokol.AppendText(DateTime.Now.ToString() + " ERROR: " + chyba + "\r\n");

                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }
        }

        /// <summary>
        /// Asks the server for the firmware rows linked to the module id and fills FormStart.FW
        /// with one row per non-empty line after the first. Fields 4, 3, 2 (slashes turned into
        /// backslashes) and 0 go into columns 0 to 3. Fields 6, 5 and 0 set DPSname, DPSID and FWID
        /// on every row, so the last row wins. A reply of one line or less counts as no firmware
        /// and goes through ShowError.
        /// </summary>
        private bool FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            if (datafromserver.Length > 1)
            {
                // Blanking the first line makes the loop skip it, and the array is sized Length -
                // 1 for the rest. Example: a reply "x\r\nA\r\n" splits into three lines, gives a
                // 2-row array and fills only row 0, because the trailing empty line is skipped
                // too.
                datafromserver[0] = "";
                int i = 0;
                FormStart.FW = new string[datafromserver.Length - 1, 4];
                foreach (string x in datafromserver)
                {
                    if (x != "")
                    {
                        rozdelenaradka = x.Split(';');
                        FormStart.FW[i, 0] = rozdelenaradka[4];
                        FormStart.FW[i, 1] = rozdelenaradka[3];
                        FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\");
                        FormStart.FW[i, 3] = rozdelenaradka[0];

                        Writelog(rozdelenaradka[0] + rozdelenaradka[2] + rozdelenaradka[3] + rozdelenaradka[4]);

                        DPSname = rozdelenaradka[6];
                        DPSID = rozdelenaradka[5];
                        FWID = rozdelenaradka[0];
                        Writelog("Nalezený FW #" + i.ToString() + ": " + rozdelenaradka[2].Replace(" / ", "\\"));

                        i++;
                    }
                }
                return true;
            }
            else
            {
                ShowError("Nebyl nalezen žádný FW!\r\nZkontrolujte napárování FW k výrobku: " + moduleid);
                return false;
            }
        }

        /// <summary>
        /// Resets the form for a new board and prepares the fixture. Each pass hides the result,
        /// opens a new protocol and log on the server, checks and greys all nodes, reads product
        /// parameter 78 and asks for the board serial. It then configures and enables the power
        /// supply and opens the Modbus master with registers 10 and 14 cleared. A usable serial
        /// enables ReadStart and ends the loop; exceptions are only logged.
        /// </summary>
        private void Start()
        {
            // Pass counter: it is incremented after the passes where aaa is 0 and 1, and the pass
            // where aaa is 2 breaks. The dialog therefore appears at most three times, and after
            // that ReadStart stays disabled and no test starts.
            int aaa = 0;
            try
            {
                /////////////////////////////////////pictures
                Text = FormStart.moduleNAME;
                findpic.FIND("automat", splitContainer5.Panel2, Name);

                while (true)
                {
                    BtInfo.Visible = false;
                    FormStart.work = "";
                    SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                    foreach (TreeNode node in treeView1.Nodes)
                    {
                        node.Checked = true;
                        node.BackColor = Color.LightGray;
                    }
                    treeView1.SelectedNode = null;
                    treeView1.Refresh();


                    datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=78", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    Writelog("Počet AI - parametr 78: " + datafromserver[0]);
                    // A first line that contains the character 2 anywhere, such as "2" or "12",
                    // keeps nodes 3 and 5 checked. Otherwise both are unchecked, so Test skips the
                    // second sensor check and the TL6 button check.
                    if (datafromserver[0].Contains("2"))
                    {
                        treeView1.Nodes[3].Checked = true;
                        treeView1.Nodes[5].Checked = true;
                    }
                    else
                    {
                        treeView1.Nodes[3].Checked = false;
                        treeView1.Nodes[5].Checked = false;
                    }

                    /////////////////nacteni DPS
                    /////////////////////////////
                    FormStart.qrcode = null;
                    FormQRCode f3 = new FormQRCode("Načti DPS");
                    f3.ShowDialog();
                    DPSmainserialnumber = FormStart.qrcode;

                    // The padding logs a null serial as 000000 and gives shorter serials leading
                    // zeros, so 1234 becomes 001234.
                    TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Načtena základní DPS s číslem " + (DPSmainserialnumber ?? "").PadLeft(6, '0') + "\r\n");
                    // The first connection uses the configured port; StartTestRigol then connects
                    // again on port 5555 before sending its setup commands.
                    RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")));
                    StartTestRigol();

                    RIGOLDP832A.writeLine(":OUTP CH1,ON");
                    RIGOLDP832A.writeLine(":OUTP CH2,ON");

                    Thread.Sleep(1000);

                    MODBUS.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);

                    ModbusMaskWriteFunction(2, 10, 65535, 0); // 0 stav vsechny masky
                    ModbusMaskWriteFunction(2, 14, 65535, 0); // ledky vypnuty
                    // An empty, null or all-zero serial does not start polling. The checks use &
                    // rather than &&, so all three comparisons run, and comparing a null string
                    // with != is still valid.
                    if (DPSmainserialnumber != "" & DPSmainserialnumber != null & DPSmainserialnumber != "000000")
                    {
                        ReadStart.Enabled = true;
                        break;
                    }
                    if (aaa >= 2)
                    {
                        break;
                    }
                    aaa++;
                }
            }
            catch (Exception e11)
            {
                Writelog(e11.ToString());
            }
        }

        /// <summary>
        /// Checks that the *IDN? reply contains the expected identity before configuring anything.
        /// Channel 1 is set to current 1 and voltage 24, and channel 2 to current 1 and voltage 8,
        /// with 100 ms after each command. If the identity does not match, nothing is configured
        /// and the operator gets a message box, but Start still switches both outputs on.
        /// </summary>
        private void StartTestRigol()
        {
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                Writelog("Power source RigolDP832 connected.");

                RIGOLDP832A.writeLine(":INST CH1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 24");
                Thread.Sleep(100);

                RIGOLDP832A.writeLine(":INST CH2");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 8");
                Thread.Sleep(100);
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source RigolDP832 not connected!\r\n");
                MessageBox.Show("Power source RigolDP832 not connected!\r\n");
            }
        }

        #endregion------Main Program TEST-----------------

        #region-------Loging--------

        /// <summary>
        /// Click handler for picture boxes: opens the clicked image's file through the shell with
        /// its associated program.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox p = sender as PictureBox;
            if (p != null)
            {
                Process.Start(p.ImageLocation);
            }
        }

        /// <summary>
        /// Appends a timestamped line to the log and pumps messages, which keeps the window
        /// repainting while the test sequence blocks the UI thread.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Appends a timestamped protocol row: fce and message padded to 70 characters, then the
        /// status between bars. Example: fce "PWR" and message "Test" give "PWR: Test" (9
        /// characters), followed by 61 spaces and "|OK|". Text longer than 70 characters gets no
        /// padding, so its status column shifts right.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string FceMes = fce + ": " + message;
            int RazitkoPocet = 70 - FceMes.Length;
            string RazitkoStr = FceMes;
            for (int i = 0; i < RazitkoPocet; i++) { RazitkoStr += " "; }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + RazitkoStr + "|" + Status + "|" + "\r\n");
            Application.DoEvents();
        }

        #endregion-------Loging--------

        #region------ProgrammingFW------------------------

        /// <summary>
        /// Finds the latest firmware for the processor designation and takes the first *.jflash
        /// project in that firmware's folder. It copies both into a fixed temporary folder and runs
        /// the command-line upload at startaddress. Returns true only when the exit code is 0. A
        /// missing project file returns false before anything is copied; uploadedFWfile is set
        /// whether or not the upload succeeds.
        /// </summary>
        public bool UploadJLINK(string oznaceniprocesoru, string startaddress)
        {
            JLINK J1 = new JLINK();
            J1.FoundFW(oznaceniprocesoru, "");
            string path = Path.GetDirectoryName(J1.lastfirmware);
            string[] flash = Directory.GetFiles(path, @"*.jflash");
            if (flash.Length == 0)
            {
                Writelog("JFLASH soubor nebyl nalezen: " + path);
                return false;
            }
            string T1FLASH = Path.GetFileName(flash[0]);
            Writelog("Poslední FW: " + J1.lastfirmware);
            File.Copy(J1.lastfirmware, "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(J1.lastfirmware), true);
            File.Copy(flash[0], "C:\\Pracovni\\AT\\Tempfiles\\" + T1FLASH, true);
            J1.UploadCMD("C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(T1FLASH), "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(J1.lastfirmware), startaddress);
            uploadedFWfile = J1.lastfirmware;
            if (J1.exitcode == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Asks the server to release the scanned board for programming and stops through ShowError
        /// unless the first reply line contains OK. It then loads the firmware list and sets bits 1
        /// and 2 of register 10 (mask 6, value 6). Next it uploads with designation U2 at
        /// 0x60000000, and afterwards writes 1 over the whole register.
        /// </summary>
        private void nahraniFinalJLINK(TreeNode node)
        {
            string[] datafromserver1 = SERVER.SEND("midam_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The raw first reply line is written as the status column of the protocol before it
            // is judged.
            Writeprotocol("FW", "Uvolnit desku k programování?", datafromserver1[0]);
            if (datafromserver1[0].Contains("OK") & datafromserver1[0] != null)
            {
                Writeprotocol("FW", "FW uvolněn", "OK");
            }
            else
            {
                Writeprotocol("FW", "FW neuvolněn", "ERROR");
                ShowError("FW neuvolněn");
                return;
            }

            if (FindFWs(FormStart.moduleID))
            {
                ModbusMaskWriteFunction(2, 10, 6, 6);    //nastavit zaváděč
                TbLog.AppendText(DateTime.Now.ToString() + ": JLINK připojen...\r\n");

                Boolean b1 = UploadJLINK("U2", "0x60000000");

                // Full-mask write: value 1 replaces the whole register, so bits 1 and 2 drop and
                // bit 0 stays set.
                ModbusMaskWriteFunction(2, 10, 65535, 1);
                TbLog.AppendText(DateTime.Now.ToString() + ": JLINK odpojen...\r\n");
                node.Checked = false;
                if (b1)
                {
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    node.BackColor = Color.Red;
                    ShowError("Nepodařilo se nahrát FW.");
                }
                treeView1.Refresh();
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Retries the upload while the exit code is 0, 3 or any other unlisted value, and stops at
        /// once on 1 (success) or 2. pocitadlo counts attempts and hladanipocitadlo + 1 is 3, so
        /// the third failure of a retried kind calls ShowError. Returns 1 on success and 0
        /// otherwise, and colours node 0 by the result.
        /// </summary>
        public int UploadNEC(string oznaceniprocesoru)
        {
            int hladanipocitadlo = 2;
            int exitcode;
            int pocitadlo = 0;
            while (true)
            {
                pocitadlo += 1;
                TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading..." + pocitadlo.ToString() + "#\r\n");
                // A new instance is created for each attempt, so the firmware lookup repeats on
                // every retry.
                NEC NEC1 = new NEC();
                NEC1.FoundFW(oznaceniprocesoru);
                NEC1.Upload(NEC1.procesortype, NEC1.lastfirmware);
                uploadedFWfile = NEC1.lastfirmware;
                TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading exit code:" + NEC1.exitcode.ToString() + "\r\n");
                switch (NEC1.exitcode)
                {
                    case 0:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error!\t\t\t|BAD|\r\n");
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Není připojen procesor!" + "\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": Možné příčiny: Neočištěné piny programovacího konektoru" + "\r\n");
                        if (pocitadlo >= hladanipocitadlo + 1)
                        {
                            ShowError("NEC uploading |BAD - Není připojen procesor!|");
                            exitcode = 0;
                            break;
                        }
                        continue;
                    case 1:
                        treeView1.Nodes[0].BackColor = Color.LightGreen;
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading ended! - Modul naprogramován!\t\t\t|OK|\r\n");
                        exitcode = 1;
                        break;
                    case 2:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Nebyl nalezen programovací software!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error! - Nebyl nalezen programovací software! \t\t\t|BAD|\r\n");
                        ShowError("NEC uploading |BAD - Nebyl nalezen programovací software!|");
                        exitcode = 0;
                        break;
                    case 3:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Chyba programátoru!" + "\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error! - Chyba programátoru! \t\t\t|BAD|\r\n");
                        if (pocitadlo >= hladanipocitadlo + 1)
                        {
                            ShowError("NEC uploading error! - Chyba programátoru!");
                            exitcode = 0;
                            break;
                        }
                        continue;
                    default:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Chyba scriptu!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error! - Chyba scriptu! \t\t\t|BAD|\r\n");
                        if (pocitadlo >= hladanipocitadlo + 1)
                        {
                            ShowError("NEC uploading error! - Chyba scriptu!");
                            exitcode = 0;
                            break;
                        }
                        continue;
                }
                // Reached only after a case ends with break, which leaves just the switch; cases
                // that continue skip this and start another attempt.
                break;
            }
            return exitcode;
        }

        /// <summary>
        /// Finds the latest firmware for the processor and takes the first *.rpj file anywhere
        /// under its folder. It runs the command-line upload with the processor type found by
        /// FoundFW and returns 1 when UploadCMD reports success, else 0. The programmer's own exit
        /// code only goes to the log.
        /// </summary>
        public int UploadRenesasE1(string oznaceniprocesoru)
        {
            int exitcode = 0;//uzavření scriptu
            Writelog("Renesas E1 uploading...");

            RenesasE1 R1 = new RenesasE1();
            R1.FoundFW(oznaceniprocesoru);
            string path = Path.GetDirectoryName(R1.lastfirmware);
            string[] files = Directory.GetFiles(path, @"*.rpj", SearchOption.AllDirectories);
            string T1RPJ = files[0];
            Writelog("RPJ file: " + T1RPJ);
            if (R1.UploadCMD(R1.lastfirmware, T1RPJ, R1.procesortype))
            {
                exitcode = 1;//uzavření scriptu
            }
            else
            {
                exitcode = 0; //uzavření scriptu
            }
            uploadedFWfile = R1.lastfirmware;
            Writelog(R1.GetLog());
            TbLog.AppendText(DateTime.Now.ToString() + ": Renesas E1 uploading exit code:" + R1.exitcode.ToString() + "\r\n");
            return exitcode;
        }

        #endregion------ProgrammingFW------------------------

        #region-------TEST-------

        /// <summary>
        /// Sets bit 0 of register 10, waits 2 s and reads register 11; a value below 10 passes. The
        /// node is coloured green first and turned red on failure. Returns true either way, so
        /// failures are reported only through ShowError.
        /// </summary>
        private bool TestPower(TreeNode node)
        {
            node.BackColor = Color.LightGreen;
            Writelog("Připojení 6V AC na výstup napájecího trafa.");
            ModbusMaskWriteFunction(2, 10, 1, 1);
            Thread.Sleep(2000);
            ModbusReadFunction(2, 11);
            if (values[0] < 10)
            {
                Writelog("Power test OK");
                Writeprotocol("PWR", "Test", "OK");
            }
            else
            {
                Writelog("Power test ERROR");
                Writeprotocol("PWR", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("Power test ERROR\r\n Chyba napájecího trafa.");
            }
            node.Checked = false;

            return true;
        }

        /// <summary>
        /// Sets bit 1 of register 10 and waits 1 s. It then calibrates input 0 against an expected
        /// raw reading of 650, accepting values strictly between 647 and 653 and corrections below
        /// 50. calibratetemp catches its own exceptions and returns false.
        /// </summary>
        private bool TestSensorAI1(TreeNode node)
        {
            try
            {
                ModbusMaskWriteFunction(2, 10, 2, 2);
                Thread.Sleep(1000);
                Writelog("Připojena komunikace DPS.");

                if (calibratetemp(0, 650, 647, 653, 50))
                {
                    Writeprotocol("SENS 1", "Teplota OK.", "OK");
                    node.BackColor = Color.LightGreen;
                }
                else { Writeprotocol("SENS 1", "Teplota BAD.", "ERROR"); node.BackColor = Color.Red; ShowError("SENS 1 Teplota BAD."); }

                node.Checked = false;

                Thread.Sleep(1000);

                node.Checked = false;
                return true;
            }
            catch
            {
                Writelog("Teplota 1: chyba při testováníERROR");
                ShowError("Chyba při testování");
                return false;
            }
        }

        /// <summary>
        /// Same sequence as TestSensorAI1, but for input 1, with expected reading 780 and an
        /// exclusive window of 777 to 783.
        /// </summary>
        private bool TestSensorAI2(TreeNode node)                                          //Test ADC2
        {
            try
            {
                ModbusMaskWriteFunction(2, 10, 2, 2);
                Thread.Sleep(1000);
                TbLog.AppendText(DateTime.Now.ToString() + ": Připojena komunikace DPS..." + "\r\n");

                if (calibratetemp(1, 780, 777, 783, 50))
                {
                    Writeprotocol("SENS 2", "Teplota OK.", "OK");
                    node.BackColor = Color.LightGreen;
                }
                else { Writeprotocol("SENS 2", "Teplota BAD.", "ERROR"); node.BackColor = Color.Red; ShowError("SENS 2 Teplota BAD."); }

                node.Checked = false;

                Thread.Sleep(1000);

                return true;
            }
            catch
            {
                Writelog("Teplota 2: chyba při testováníERROR");
                ShowError("Chyba při testování");
                return false;
            }
        }

        /// <summary>
        /// Relies on the operator: Yes passes, and any other answer fails the node and goes through
        /// ShowError.
        /// </summary>
        private void TestBeeper(TreeNode node)
        {
            Writelog("Kontrola pípáku");
            string message = "Byl slyšet pípák?";
            string title = "Test Beeper";
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            MessageBoxIcon icon = MessageBoxIcon.Asterisk;
            DialogResult result = MessageBox.Show(message, title, buttons, icon);
            if (result == DialogResult.Yes)
            {
                Writeprotocol("BEEPER", "Beeper test ", "OK");
                Writelog("Beeper OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writeprotocol("BEEPER", "Beeper test ", "ERROR");
                Writelog("Beeper ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Chyba pípáku");
            }
        }

        /// <summary>
        /// Sends M=1 to the board and waits 3 s, then asks the operator to confirm what the display
        /// shows; No fails the node.
        /// </summary>
        private void TestDisplay(TreeNode node)
        {
            SP1.Write("M=1\n");
            Thread.Sleep(3000);
            string message = "Zobrazuje se na displaji teplota 65°C \r\nSvítí všechny segmenty stejně?";
            string title = "Test display and temp sensor.";
            MessageBoxButtons buttons = MessageBoxButtons.YesNo;
            MessageBoxIcon icon = MessageBoxIcon.Asterisk;
            DialogResult result = MessageBox.Show(message, title, buttons, icon);
            if (result == DialogResult.Yes)
            {
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                Writeprotocol("DISPL", "Test display and temp sensor.", "OK");
                Writelog("Test display and temp sensor OK");
            }
            else
            {
                Writeprotocol("DISPL", "Test display and temp sensor.", "ERROR");
                Writelog("Test display and temp sensor ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Chyba Displaje nebo sensoru.");
            }
        }

        /// <summary>
        /// Queries the board with b=1 twice: first with no fixture bit set, expecting e=00;v=0000,
        /// then with bit 3 of register 10 set, expecting e=00;v=0010. Bit 3 is cleared at the end.
        /// A failure in the first half does not skip the second, but ShowError prompts only once.
        /// </summary>
        private void TestButtonTL6(TreeNode node)
        {
            SP1.Write("b=1\n");
            Thread.Sleep(1000);
            // ReadExisting returns only what arrived during the 1 s wait; a slower reply fails the
            // check and stays in the buffer for the next read.
            string odezva = SP1.ReadExisting();
            if (odezva.Contains("e=00;v=0000"))
            {
                Writeprotocol("BT OFF", "Test BT OFF", "OK");
                Writelog("Test BT OFF - OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writeprotocol("BT OFF", "Test BT OFF", "ERROR");
                Writelog("Test BT OFF - ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Chyba displeje nebo sensoru.");
            }

            ModbusMaskWriteFunction(2, 10, 8, 8);//hold
            Thread.Sleep(1000);
            SP1.Write("b=1\n");
            Thread.Sleep(1000);
            odezva = SP1.ReadExisting();
            if (odezva.Contains("e=00;v=0010"))
            {
                Writeprotocol("BT6 ON", "Test BT6 ON", "OK");
                Writelog("Test BT6 ON - OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writeprotocol("BT ON", "Test BT6 ON", "ERROR");
                Writelog("Test BT6 ON - ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Chyba displeje nebo sensoru.");
            }
            ModbusMaskWriteFunction(2, 10, 8, 0);
        }

        /// <summary>
        /// Like TestButtonTL6, but the first b=1 is sent before bit 7 of register 10 is set and
        /// read 2 s later, expecting v=0000. Setting bit 4 must then give v=0008, and master
        /// register 17 must read 2. Bit 4 is cleared at the end; bit 7 stays set until EndTest
        /// clears the whole register.
        /// </summary>
        private void TestButtonTL2(TreeNode node)
        {
            SP1.Write("b=1\n");

            ModbusMaskWriteFunction(2, 10, 128, 128);
            Writelog("Přepnutí na 0°C");
            Thread.Sleep(2000);

            string odezva = SP1.ReadExisting();
            if (odezva.Contains("e=00;v=0000"))
            {
                Writeprotocol("BT OFF", "Test BT OFF", "OK");
                Writelog("Test BT OFF - OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writeprotocol("BT OFF", "Test BT OFF", "ERROR");
                Writelog("Test BT OFF - ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Chyba displeje nebo sensoru.");
            }

            ModbusMaskWriteFunction(2, 10, 16, 16);//bt2
            Thread.Sleep(1000);
            SP1.Write("b=1\n");
            Thread.Sleep(500);
            odezva = SP1.ReadExisting();
            if (odezva.Contains("e=00;v=0008"))
            {
                Writeprotocol("BT2 ON", "Test BT2 ON", "OK");
                Writelog("Test BT2 ON - OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writeprotocol("BT2 ON", "Test BT2 ON", "ERROR");
                Writelog("Test BT2 ON - ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Chyba displeje nebo sensoru.");
            }
            // The result is checked in values[0] straight after the read, before another Modbus
            // call overwrites it.
            ModbusReadFunction(2, 17);
            if (values[0] == 2)
            {
                Writeprotocol("SSR ON", "Test SSR ON", "OK");
                Writelog("Test SSR ON - OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writeprotocol("SSR ON", "Test SSR ON", "ERROR");
                Writelog("Test SSR ON - ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Chyba SSR");
            }
            ModbusMaskWriteFunction(2, 10, 16, 0);
        }

        /// <summary>
        /// Calibration loop for one board temperature input: tempin 1 uses the p command, and any
        /// other value uses the o command. The offset is first reset to 0000. Then up to four
        /// rounds read the board's raw value and either accept it inside the open window, send a
        /// correction, or give up. Returns true only on an accepted reading; four rounds without
        /// one, an offset out of tolerance or any exception return false.
        /// </summary>
        private bool calibratetemp(int tempin, double tempexp, double tresholdlow, double tresholdhigh, int maxerror)
        {
            try
            {
                // The port stays open across calls and only EndTest closes it, so the first sensor
                // check of a cycle opens COM2 at 9600 baud.
                if (!SP1.IsOpen)
                {
                    SP1.PortName = "COM2";
                    SP1.BaudRate = 9600;
                    SP1.Open();
                    Writelog("Serial port opened: " + SP1.PortName);
                }

                int pocitadlo = 0;
                if (tempin == 1)
                    SP1.Write("p=0000\n");
                else
                    SP1.Write("o=0000\n");
                // Each round first reads whatever arrived since the last write, which is the reply
                // to the reset or to the previous correction. It needs e=00 in that reply before
                // asking for a reading; a round without it only logs and counts.
                for (pocitadlo = 0; pocitadlo < 4; pocitadlo++)
                {
                    Thread.Sleep(100);
                    string odezva = SP1.ReadExisting();
                    Writelog(odezva);
                    if (!odezva.Contains("e=00"))
                    {
                        Writelog("DPS nekomunikuje!");
                    }
                    else
                    {
                        // The reply is split into two name=value fields separated by ;, and the
                        // first four characters after the second = are read as hexadecimal.
                        // Example: a second field v=028A gives 0x028A = 650, which is logged as 65
                        // and compared raw.
                        SP1.Write("t=" + tempin + "\r\n");
                        System.Threading.Thread.Sleep(100);
                        string odezva1 = SP1.ReadExisting();
                        Writelog(odezva1);
                        string[] odezva2 = odezva1.Split(';');
                        string[] odezva3 = odezva2[0].Split('=');
                        string temp1 = odezva3[1];
                        string[] odezva4 = odezva2[1].Split('=');
                        UInt16 temp2b = Convert.ToUInt16(odezva4[1].Substring(0, 4).ToUpper(), 16);
                        double temp2c = Convert.ToDouble(temp2b);
                        double temp3 = temp2c / 10;
                        // Both bounds are exclusive: with 647 and 653, only raw values 648 to 652
                        // pass.
                        if (temp2c < tresholdhigh & temp2c > tresholdlow)
                        {
                            Writelog("Teplota: " + temp3.ToString() + " OK");
                            return true;
                        }
                        else
                        {

                            Writelog("Teplota: " + temp3.ToString() + " BAD");
                            // The offset is the expected value minus the reading, in 16-bit two's
                            // complement. With 650 expected, a reading of 640 gives 10, sent as
                            // 000A, and 660 gives -10, sent as FFF6. Only offsets whose absolute
                            // value is below maxerror are sent.
                            short offset = (short)(Convert.ToUInt16(tempexp) - temp2b);
                            string offsetvalue = Convert.ToString(Convert.ToInt16(offset.ToString(), 10), 16).ToUpper().PadLeft(4, '0');
                            Writelog("offset teplota: " + offsetvalue);

                            if (Math.Abs(offset) < maxerror)
                            {
                                if (tempin == 1)
                                { Writelog("serial zprava: p=" + offsetvalue); SP1.Write("p=" + offsetvalue + "\n"); }
                                else
                                { Writelog("serial zprava: o=" + offsetvalue); SP1.Write("o=" + offsetvalue + "\n"); }
                            }
                            else
                            {
                                // An offset of maxerror or more is rejected, and the board offset
                                // is set back to 0000, so a failed input is left uncalibrated.
                                Writelog("Offset je mimo toleranci.");
                                //kalibrace zpet na 0,0
                                if (tempin == 1)
                                    SP1.Write("p=0000\n");
                                else
                                    SP1.Write("o=0000\n");
                                return false;
                            }

                            // This read comes straight after the write and usually collects
                            // little; the reply to the correction is picked up at the start of the
                            // next round.
                            odezva1 = SP1.ReadExisting();
                            System.Threading.Thread.Sleep(100);
                        }
                    }
                }
                // Reached after four rounds without an accepted reading, including when the last
                // correction was sent but not yet checked.
                return false;
            }
            catch (Exception e)
            {
                Writelog("Failed calibrate " + "\r\n" + e);
                return false;
            }
        }

        #endregion-------TEST-------

        /// <summary>
        /// Runs only on a passed cycle. It records the firmware against the board on the server
        /// with order item, address id, fixture id, operator and FWID. The first reply line must
        /// equal OK; followed by the serial exactly. On success, register 14 is toggled twice at
        /// 100 ms and, while printlabel is true, a TESTED label may be printed. Any other reply
        /// shows a warning and is written to the protocol.
        /// </summary>
        private void Evidence(string idvyrobku)
        {
            if (!error)
            {

                datafromserver = SERVER.SEND(
                    "midam_vyroba/dps_info.php?" +
                    "type=nahran_fw_do_dps" +
                    "&vyrobni_cislo_dps=" + DPSmainserialnumber +
                    "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID +
                    "&id_adresace=" + addressID +
                    "&id_fixtury=" + findsetting.FindValueOf("Kazeta") +
                    "&id_zamestnance=" + FormStart.UzivatelID +
                    "&id_firmwaru=" + FWID
                    , "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                {
                    ModbusMaskWriteFunction(2, 14, 65535, 4095); //cervena 1- 4
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 14, 65535, 0); //cervena 0- 1
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 14, 65535, 4095); //cervena 1- 4
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 14, 65535, 0); //cervena 0- 1
                    TbProtokol.AppendText(DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována." + "\r\n");
                    if (printlabel)
                    {
                        // Button order: choice 1 declines and turns printlabel off for the rest of
                        // this form's life, choice 3 prints and keeps it on, and anything else
                        // declines the same way as choice 1.
                        FormWhatDoNext fwdn4 = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?" + "\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        fwdn4.ShowDialog();
                        switch (FormStart.returnvalue)
                        {
                            case 1:                                                                             // NE
                                printlabel = false;
                                break;
                            case 3:                                                                             // ANO
                                string tiskarnanadpis = "Otestovano na: " + FormStart.kazetaNAME;
                                string tiskarna1radek = "PN: " + FormStart.moduleID + " ADR: " + DPSADDRESS;
                                // The firmware path loses two fixed folder prefixes before
                                // printing; a null path prints as empty.
                                string tiskarna2radek = DPSname + " " + (uploadedFWfile ?? "").Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
                                string tiskarnastitek3radek = FormStart.uzivatelJmeno;
                                string tiskarnastitek4radek = DateTime.Now.ToString();
                                string tiskarnastitek5radek = DPSmainserialnumber;
                                string tiskarnastitek6radek = "DPSSN: " + DPSmainserialnumber;
                                string tiskarnastatus = "TESTED";
                                string tiskarnacount = "1";
                                string tiskarnaip = FormStart.printerNAME;

                                PrintLabelviamng PLV1 = new PrintLabelviamng();
                                PLV1.Print(tiskarnanadpis, tiskarna1radek, tiskarna2radek, tiskarnastitek3radek, tiskarnastitek4radek, tiskarnastitek5radek, tiskarnastitek6radek, tiskarnastatus, tiskarnacount, tiskarnaip);
                                printlabel = true;
                                break;
                            default:                                                                                    // cokoliv jineho NE
                                printlabel = false;
                                break;
                        }
                    }
                }
                else
                {
                    MessageBox.Show(
                      "Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0],
                      "Pozor",
                      MessageBoxButtons.OK,
                       MessageBoxIcon.Warning,
                       MessageBoxDefaultButton.Button1);
                    TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0] + "\r\n");
                }
            }
        }

        /// <summary>
        /// Reads one holding register with function 3, sending register - 1 as the address, so
        /// register 19 goes out as 18. It makes up to three attempts: trycounter is 0, 1 and 2 at
        /// the checks, and the third failure logs and calls ShowError. The result is left in
        /// values[0].
        /// </summary>
        private void ModbusReadFunction(Byte address, UInt16 register)
        {
            int trycounter = 0;
            int limittry = 2;

            while (true)
            {
                MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
                if (!MODBUS.readerror)
                {
                    break;
                }
                if (trycounter >= limittry)
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS READ ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + " \r\n");
                    ShowError("MODBUS READ ERROR! Address:" + address.ToString() + " Register:" + register.ToString());
                    break;
                }
                trycounter++;
            }
        }

        /// <summary>
        /// Read-modify-write of one register: it reads with function 3, clears the bits in mask,
        /// ORs in setvalue and writes the register back with function 16. Example: a register
        /// holding 0x0005 with mask 6 and value 6 becomes (0x0005 &amp; ~6) | 6 = 0x0007. Bits of
        /// setvalue outside mask are set as well, since setvalue is ORed unmasked.
        /// </summary>
        private void ModbusMaskWriteFunction(Byte address, UInt16 register, ushort mask, UInt16 setvalue)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            values[0] &= (ushort)~mask;
            values[0] |= setvalue;
            // A failed read is logged. A partial mask then returns without writing, because the
            // merged value would rest on an unread register; mask 65535 replaces every bit, so the
            // write goes ahead anyway.
            if (MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS READ ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " \r\n");
                if (mask != 65535) return;
            }

            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            // Write failures are only logged; callers are not told and ShowError is not called.
            if (MODBUS.writeerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " \r\n");
            }
        }

    }
}
