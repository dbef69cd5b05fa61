/*
 * Runs a loop over boards in one window. Each pass scans a board serial, asks the server whether
 * that board may be programmed, and flashes an image through the JLINK helper. It then uploads the
 * protocol and log and records the firmware against the board. Start is called from the Load
 * handler and calls Test, whose endless loop is paced by modal dialogs, so all serial, file and
 * network work runs on the UI thread while Application.DoEvents keeps the window painted. The
 * shared error flag links the steps: ShowError sets it once per pass, EndTest picks the OK or
 * ERROR outcome from it, and Evidence records a board only while it is still false. Fixture
 * outputs go through ModbusMaskWriteFunction, which rewrites selected bits of one holding register
 * over the port opened in the constructor and closed when the form closes.
 */
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;
using Modbus_Poll_CS;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace AutoTester3
{
    /// <summary>
    /// Single-window station form; the class holds the per-board state (serial, firmware ids, error
    /// flag) that Test resets at the top of each pass.
    /// </summary>
    public class FormD2_PLCDPSIMXRT : Form
    {
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        FindSettings findsetting = new FindSettings();
        SendDataToServer SERVER = new SendDataToServer();
        modbus MODBUS = new modbus();
        /// <summary>
        /// One-element buffer shared by ModbusMaskWriteFunction: the FC3 read fills it, and the
        /// same array is masked and sent back by FC16.
        /// </summary>
        private ushort[] values = new ushort[1];
        /// <summary>
        /// Sent as id_adresace by Evidence; nothing in this class assigns it, so the value is
        /// always "0".
        /// </summary>
        private string ADDRESSid = "0";
        /// <summary>
        /// Stays true until the operator answers the success label prompt with anything but print;
        /// once false, Evidence stops asking for the rest of this form's life.
        /// </summary>
        private bool printlabel = true;
        string slozkaFinalRT;
        /// <summary>
        /// Static, so it is shared across instances; Start clears it for each new window.
        /// </summary>
        public static String mac = "";
        /// <summary>
        /// Set only by ShowError, cleared at the start of each test pass; EndTest and Evidence read
        /// it to choose the outcome.
        /// </summary>
        private bool error;
        private string DPSmainserialnumber;
        private string DPSname;
        private string DPSID;
        private string FWID;
        /// <summary>
        /// Reused buffer for the latest server reply split into lines; index 0 is the line every
        /// caller inspects.
        /// </summary>
        String[] datafromserver;
        String[] rozdelenaradka;
        string uploadedFW;
        private TextBox TbLog;
        private TextBox TbProtokol;
        private TreeView treeView1;
        private SplitContainer splitContainer4;
        private SplitContainer splitContainer5;
        private SplitContainer splitContainer6;
        private Button BtInfo;
        private IContainer components = null;

        public FormD2_PLCDPSIMXRT()
        {
            InitializeComponent();
            // The port name and baud rate come from the settings store; framing is fixed at 8 data
            // bits, no parity, one stop bit. The port stays open until FormClosed.
            MODBUS.Open(findsetting.FindValueOf("MasterPort"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // Test never returns until the operator leaves the loop, so the Load handler blocks
            // here for the whole session.
            Start();
        }

        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            // Hands control back to the form's thread through Invoke, so BarCodeReadEnd can touch
            // the text boxes after the barcode window closes.
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }

        private void FormMCIOII_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Releases the Modbus port opened in the constructor.
            MODBUS.Close();
        }

        void BarCodeReadEnd()
        {
            // An empty or null barcode ends the chain silently; only a non-empty value is checked
            // further.
            if (FormStart.barcode != "" & FormStart.barcode != null)
            {
                // Exactly six characters are accepted; any other length drops to the rescan
                // branch, which reopens the scanner form and loops back here when it closes.
                if (FormStart.barcode.Length == 6)
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Serial number: " + FormStart.barcode.ToString() + " \r\n");
                    // Keeps the old protocol so the new header (module, serial, date) ends up
                    // above it rather than replacing it.
                    string oldtextprotokol = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tIMXRT  \r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(oldtextprotokol);
                    try
                    {
                        // One file per serial in the folder held in SAVEDATA[21]; the new protocol
                        // and a separator line are placed before the file's existing contents, so
                        // the newest run reads first.
                        string finalpath3 = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StringBuilder newtextprotokol1 = new StringBuilder();
                        // If the file cannot be opened (for example a serial seen for the first
                        // time), StreamReader throws and the catch block below creates the file
                        // with just the current protocol.
                        using (StreamReader sr = new StreamReader(finalpath3))
                        {
                            newtextprotokol1.AppendLine(TbProtokol.Text);
                            newtextprotokol1.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            newtextprotokol1.Append(sr.ReadToEnd());
                            sr.Close();
                        }
                        // The reader is closed before this writer opens the same path, so the
                        // rewrite does not collide with an open handle.
                        using (StreamWriter sr = new StreamWriter(finalpath3)) sr.Write(newtextprotokol1.ToString());
                    }
                    catch
                    {
                        
                        string finalpath2 = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StreamWriter sw2 = new StreamWriter(finalpath2);
                        sw2.WriteLine(TbProtokol.Text);
                        sw2.Close();
                        
                    }
                }
                else
                {
                    string message = "Rescan barcode! ";
                    string caption = "Rescan barcode!";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result;
                    result = MessageBox.Show(message, caption, buttons);
                    FormBarCode frmBarCode = new FormBarCode(6);
                    frmBarCode.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);
                    frmBarCode.Show();
                }
            }
        }

        void Test()
        {
            while (true)
            {
                // Each pass first bumps the server-side service counter for this fixture, then
                // clears the OK/ERROR banner and starts a fresh protocol and log.
                SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
                this.BtInfo.Visible = false;
                this.uploadedFW = "";
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                foreach (TreeNode node1 in treeView1.Nodes)
                {
                    // Rechecks and greys every step node; ShowError unchecks them, so this
                    // restores the step list for the next board.
                    node1.Checked = true;
                    node1.BackColor = Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();
                // Cleared so a serial left over from the previous board cannot be read if the scan
                // dialog returns without a value.
                FormStart.qrcode = null;
                FormQRCode frm2 = new FormQRCode("Načti DPS");
                frm2.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                // Resets the failure flag so this pass's ShowError and EndTest start from a clean
                // state.
                error = false;
                // Rejects an empty or null scan, the all-zero serial and anything shorter than
                // five characters. The null check comes before Length, so the || chain never
                // dereferences null.
                if ((DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000") || (DPSmainserialnumber.Length < 5)) ShowError("Načtena DPS s číslem " + DPSmainserialnumber);
                TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Načtena DPS s číslem " + DPSmainserialnumber + "\r\n");
                treeView1.SelectedNode = null;
                FormWhatDoNext frmWDN = new FormWhatDoNext("Vložte DPS", "", "", "DPS vložena", "Zavřít", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                frmWDN.ShowDialog();
                // Only answer 4 (close) does anything here, closing the form and leaving Test;
                // other answers fall through to the test steps.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        {
                            break;
                        }
                    case 3:
                        {
                            break;
                        }
                    case 4:
                        {
                            FormStart.work = "";
                            Close();
                        }
                        return;
                    default:
                        break;
                }
                // ShowError unchecks every node, so after it has run this pass the upload step is
                // skipped.
                if (treeView1.Nodes[0].Checked)
                {
                    NahratTestRT(treeView1.Nodes[0]);
                    Application.DoEvents();
                }
                Writelog("Odpojení napájení.");
                // Mask 255 with value 0 clears the low byte of register 9 (for example 0x1204
                // becomes 0x1200), undoing the value 4 that NahratTestRT set before flashing.
                this.ModbusMaskWriteFunction(1, 9, 255, 0);
                Writelog("Konec testu.");
                // The order matters: EndTest uploads the protocol and log and shows the verdict
                // before Evidence records the firmware, and both read the same error flag.
                EndTest();
                Application.DoEvents();
                Evidence(FormStart.moduleID);
                Application.DoEvents();
                frmWDN = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                frmWDN.ShowDialog();
                // Answer 1 repeats the loop for the next board; 2 and 3 close the window with
                // different FormStart.work values; 4 and anything else leave Test without closing.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        {
                            break;
                        }
                    case 2:
                        {
                            FormStart.work = "mechanical";
                            Close();
                            return;
                        }
                    case 3:
                        {
                            FormStart.work = "";
                            Close();
                            return;
                        }
                    case 4:
                        {
                            FormStart.work = "";
                            return;
                        }
                    default:
                        return;
                }
            }
        }

        void EndTest()
        {
            try
                {
                // Protocol and log are sent as two separate uploads keyed by the board serial,
                // each carrying the error flag.
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber,"protocol", TbProtokol.Text,error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text,error);
                if (error == false)
                {
                    BtInfo.BackColor = Color.Green;
                    BtInfo.Text = "OK";
                    BtInfo.Visible = true;
                    // Mask 65535 clears the whole register, so register 11 alternates 3840, 0,
                    // 3840, 0 with 100 ms gaps: two short pulses on success.
                    ModbusMaskWriteFunction(1, 11, 65535, 3840);
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 65535, 0);
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 65535, 3840);
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 65535, 0);

                }
                else
                {
                    BtInfo.BackColor = Color.Red;
                    BtInfo.Text = "ERROR";
                    BtInfo.Visible = true;
                    // On failure, the full log is mailed, tagged with the form's Name.
                    email.SEND(this.Name, TbLog.Text);
                }
                TbLog.AppendText(DateTime.Now.ToString() + ": Remove board... \r\n");
            }

            catch (InvalidCastException)
            {
                // This message is shown only for an InvalidCastException raised inside the block;
                // any other exception shows its own message.
                MessageBox.Show("Resource selected must be a message-based session");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Acts only on the first error of a pass: while error is already true, later calls do
        /// nothing, so the operator sees one error dialog and one error line per board.
        /// </summary>
        void ShowError(string chyba)
        {
            if (error == false)
            {
                // Three 200 ms pulses of register 11 (3840 then 0), longer and more numerous than
                // the two 100 ms pulses EndTest gives on success.
                ModbusMaskWriteFunction(1, 11, 65535, 3840);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 65535, 0);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 65535, 3840);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 65535, 0);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 65535, 3840);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 65535, 0);

                FormWhatDoNext frmWDN = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                frmWDN.ShowDialog();
                // Answer 1 prints an error label; 3 or anything else prints nothing.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        {
                            // Padding to 130 characters makes both 25-character slices below
                            // always valid. For example, "Nepodařilo se nahrát RT." (24 chars)
                            // gives task2 as the text plus one space and task3 as 25 spaces.
                            chyba = chyba.PadRight(130, ' ');
                            string task1meno = "ERROR: ";
                            string task2meno = chyba.Substring(0, 25);
                            string task3meno = chyba.Substring(25, 25);
                            string autor = FormStart.uzivatelJmeno;
                            string datum = DateTime.Now.ToString();
                            string SN = DPSmainserialnumber;
                            string DPSSN = "DPSSN: " + DPSmainserialnumber;
                            string TestResult = "ERROR";
                            string quantity = "1";
                            string printerName = FormStart.printerNAME;
                            PrintLabelviamng printLabelviamng1 = new PrintLabelviamng();
                            printLabelviamng1.Print(task1meno, task2meno, task3meno, autor, datum, SN, DPSSN, TestResult, quantity, printerName);
                            break;
                        }
                    case 3:
                        {
                            break;
                        }
                }
                // After a printed label, chyba still carries its 130-character padding, so the
                // protocol line ends in trailing spaces.
                TbProtokol.AppendText(DateTime.Now.ToString() + " ERROR: " + chyba + "\r\n");
                // Unchecking every node is what makes Test skip the remaining steps for this
                // board.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                this.error = true;
            }
        }
        bool FindFWs(string moduleid)
        {
            // Asks the server for firmware rows of this product and splits the reply on either
            // line ending.
            this.datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // A reply with only one line (for example nothing but a header) counts as no firmware.
            if (this.datafromserver.Length > 1)
            {
                // The first line is blanked so the loop skips it as a header; FW gets one row per
                // remaining line, so blank lines, such as the one after a trailing newline, leave
                // unused null rows at the end.
                this.datafromserver[0] = "";
                int m = 0;
                FormStart.FW = new string[this.datafromserver.Length - 1, 4];
                foreach (var item in this.datafromserver)
                {
                    if (item != "")
                    {
                        // Each row needs at least seven ;-separated fields: 0 is the firmware id,
                        // 2 the folder (slashes turned into backslashes), 5 the board id and 6 the
                        // board name.
                        this.rozdelenaradka = item.Split(';');
                        FormStart.FW[m, 0] = this.rozdelenaradka[4];
                        FormStart.FW[m, 1] = this.rozdelenaradka[3];
                        FormStart.FW[m, 2] = this.rozdelenaradka[2].Replace("/", "\\"); ;
                        FormStart.FW[m, 3] = this.rozdelenaradka[0];
                        // DPSname, DPSID and FWID are overwritten per row, so with several rows
                        // the last one wins; NahratTestRT and Evidence use these values.
                        DPSname = this.rozdelenaradka[6];
                        this.DPSID = this.rozdelenaradka[5];
                        this.FWID = this.rozdelenaradka[0];

                        // Looks in the RT_BOOTLDR subfolder of the row's folder and keeps the
                        // first file Directory.GetFiles returns.
                        string path = this.rozdelenaradka[2].Replace("/", "\\") + "RT_BOOTLDR\\";
                        string[] fileEntries = Directory.GetFiles(path);

                        slozkaFinalRT = fileEntries[0];
                        Writelog("Nalezený FW #" + m.ToString() + ": " + slozkaFinalRT);

                        m++;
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

        void ModbusMaskWriteFunction(byte address, ushort register, ushort mask, ushort setvalue)
        {
            // Modbus registers are addressed from one here but sent zero-based, so register 9 goes
            // out as address 8. This is a read-modify-write of a single holding register.
            this.MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            // Clears the masked bits and ORs setvalue in as given. For example 0x1234 with mask
            // 255 and value 4 becomes 0x1200, then 0x1204.
            this.values[0] &= (ushort)~mask;
            this.values[0] |= setvalue;
            // After a failed read the write follows only with a full mask, where the buffer is set
            // entirely from setvalue.
            if (this.MODBUS.readerror)
            {
                this.TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " \r\n");
                if (mask != 65535) return;
            }
            this.MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            if (this.MODBUS.writeerror)
            {
                this.TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " \r\n");
            }
        }
        /// <summary>
        /// Resets the banner, the uploaded path and the static mac, titles the window with the
        /// module name, and loads the station's pictures into the right-hand top panel before
        /// entering the test loop.
        /// </summary>
        void Start()
        {
            this.BtInfo.Visible = false;
            this.uploadedFW = "";
            FormD2_PLCDPSIMXRT.mac = "";
            this.Text = FormStart.moduleNAME;
            findpic.FIND("automat", this.splitContainer5.Panel2, this.Name);
            Test();
        }
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox pic = sender as PictureBox;
            // Opens the clicked picture's file with the shell's default program; senders that are
            // not a PictureBox are ignored.
            if (pic != null) Process.Start(pic.ImageLocation);
        }

        /// <summary>
        /// Polls the PLC's statistics every 500 ms and returns only once its evaluator state equals
        /// the requested one.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor)
        {
            PlcStatistics plcStats;
            do
            {
                client.GetPlcStatistics(plcAddr, out plcStats);
                string current = Convert.ToString(plcStats.EvalState);
                Thread.Sleep(500);
                // loop until we reach the desired state
            } while (plcStats.EvalState != stateToWaitFor);
        }
        /// <summary>
        /// Same polling as the single-state overload, but it returns as soon as the state matches
        /// either of the two.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)
        {
            PlcStatistics plcStats;
            do
            {
                client.GetPlcStatistics(plcAddr, out plcStats);
                string current = Convert.ToString(plcStats.EvalState);
                Thread.Sleep(500);
                // loop until we reach the desired state
            } while (plcStats.EvalState != stateToWaitFor & plcStats.EvalState != stateToWaitFor2);
        }

        /// <summary>
        /// Starts a new protocol text with a header naming the fixture, followed by the date and
        /// the tester's name.
        /// </summary>
        void createprotokol()
        {
            TbProtokol.Text = "----------------------FUNCTION TEST " + FormStart.kazetaNAME + "----------\r\n";
            TbProtokol.AppendText(DateTime.Now.ToString() + " Testoval: " + FormStart.uzivatelJmeno + "\r\n");

        }
        /// <summary>
        /// Refresh before and after, plus DoEvents, make the new line visible even while the
        /// calling loop keeps the UI thread busy.
        /// </summary>
        void Writelog(string message)
        {
            TbLog.Refresh();
            this.TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }
        /// <summary>
        /// Pads "fce: message" with spaces to 70 characters so the status column lines up in the
        /// monospaced protocol box. For example "FW: Je dps volná k programování?" (32 chars) gets
        /// 38 spaces, then "|OK|". Longer text is not cut; the loop just adds no padding.
        /// </summary>
        void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string text1 = fce + ": " + message;
            int pocet = 70 - text1.Length;
            string text2 = text1;
            for (int i = 0; i < pocet; i++) { text2 = text2 + " "; }
            this.TbProtokol.AppendText(DateTime.Now.ToString() + " " + text2 + "|" + Status + "|\r\n");
            Application.DoEvents();
        }
        void Evidence(string idvyrobku)
        {
            // Records the board only when the pass had no error; a failed board is never recorded
            // against the firmware.
            if (error == false)
            {
                // The record request carries the board serial, order item, ADDRESSid, the fixture
                // id from the "Kazeta" setting, the user and the FWID that FindFWs kept.
                this.datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + ADDRESSid + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + this.FWID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // Success requires the first reply line to be exactly "OK;" plus the serial. For
                // example serial 123456 needs "OK;123456".
                if (this.datafromserver[0] == "OK;" + DPSmainserialnumber)
                {
                    Writeprotocol("STA", "Deska byla úspěšně naprogramována, otestována a zaevidována.", "OK");
                    if (printlabel == true)
                    {
                        // Button 1 here is the "don't print" choice and button 3 prints, the
                        // opposite of the layout in ShowError.
                        FormWhatDoNext frmWDN = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        frmWDN.ShowDialog();
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                {
                                    printlabel = false;
                                    break;
                                }
                            case 3:
                                {
                                    string task1meno = "Otestovano na: " + FormStart.kazetaNAME;
                                    string task2meno = "PN: " + FormStart.moduleID + " ADR: ";
                                    string task3meno = "";
                                    string autor = FormStart.uzivatelJmeno;
                                    string datum = DateTime.Now.ToString();
                                    string SN = DPSmainserialnumber;
                                    string DPSSN = "DPSSN: " + DPSmainserialnumber;
                                    string TestResult = "TESTED";
                                    string quantity = "1";
                                    string printerName = FormStart.printerNAME;
                                    PrintLabelviamng printLabelviamng1 = new PrintLabelviamng();
                                    printLabelviamng1.Print(task1meno, task2meno, task3meno, autor, datum, SN, DPSSN, TestResult, quantity, printerName);
                                    printlabel = true;
                                    break;
                                }
                            // Closing the dialog any other way also turns off later label prompts.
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
        /// <summary>
        /// Sets the low byte of register 9 to 4 before anything else, and clears it again after the
        /// upload attempt. The caller ignores the returned bool; the outcome reaches the rest of
        /// the pass through the node colour and the error flag.
        /// </summary>
        bool NahratTestRT(TreeNode node)
        {
            ModbusMaskWriteFunction(1, 9, 255, 4);
            if (FindFWs(FormStart.moduleID))
            {
                // Asks the server whether the scanned board may be programmed; the reply's first
                // line is written to the protocol as the status column.
                this.datafromserver = this.SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps="+FormStart.qrcode+"&id_zamestnance="+FormStart.UzivatelID+"&id_osazene_desky="+DPSID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
                // Codes are tested from most to least specific: 1, 4, 5 and 6 abort through
                // ShowError, 2 and 3 offer to release the board (a No or a failed release goes to
                // ShowError too), and any other "error;" reply goes through ShowError. A reply
                // without "error;" goes straight to flashing.
                if (datafromserver[0].Contains("error;1"))
                {
                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                    return false;
                }
                else if (datafromserver[0].Contains("error;2"))
                {
                    DialogResult result = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        // Release request; only a reply containing "OK" lets the flow fall through
                        // to flashing, anything else aborts.
                        string[] data_response = this.SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                        this.TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + data_response[0] + "\r\n");
                        if (data_response[0].Contains("OK"))
                        {
                        }
                        else
                        {
                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + data_response[0]);
                            return false;
                        }
                    }
                    else
                    {
                        ShowError(datafromserver[0].Replace("error;", ""));
                        return false;
                    }
                }
                else if (datafromserver[0].Contains("error;3"))
                {
                    DialogResult result = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                    if (result == DialogResult.Yes)
                    {
                        string[] data_response = this.SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                        this.TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserver[0].Replace("error;", "") + "\r\n");
                        if (data_response[0].Contains("OK"))
                        {
                        }
                        else
                        {
                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + data_response[0]);
                            return false;
                        }
                    }
                    else
                    {
                        ShowError(datafromserver[0].Replace("error;", ""));
                        return false;
                    }
                }
                else if (datafromserver[0].Contains("error;4"))
                {
                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                    return false;
                }
                else if (datafromserver[0].Contains("error;5"))
                {
                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                    return false;
                }
                else if (datafromserver[0].Contains("error;6"))
                {
                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                    return false;
                }
                else if (datafromserver[0].Contains("error;"))
                {
                    ShowError(datafromserver[0].Replace("error;", ""));
                    return false;
                }

                //
                //Začátek nahrávání testovacího RT
                //
                uploadedFW = slozkaFinalRT;
                var myarg = "1";
                // The image that gets flashed is chosen by UploadJLINK from the "U1" label, not
                // from slozkaFinalRT found by FindFWs.
                var uploadresult = UploadJLINK("U1","0x60000000");

                Writelog("Odpojení napájení.");
                // Clears the low byte of register 9 and waits one second whether or not the upload
                // succeeded.
                ModbusMaskWriteFunction(1, 9, 255, 0);
                Thread.Sleep(1000);

                if (uploadresult == true)
                {
                    Writelog("Proběhlo nahrání testovacího RT");
                }
                else
                {
                    Writelog("error: Nepodařilo se nahrát RT.\n\r error code:" + myarg + " -> Opakovat");
                    // On failure the node turns red and is unchecked; ShowError then marks the
                    // pass as failed, and EndTest shows ERROR.
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    ShowError("Nepodařilo se nahrát RT.");
                    return false;
                }
                //
                //Konec nahrávání testovacího RT
                //
                node.Checked = false;
                node.BackColor = Color.LightGreen;
                return true;
            }
            else
            {
                ShowError("Nepodařilo se nahrát RT");
                return false;
            }
        }
        /// <summary>
        /// Asks JLINK for the latest image under RT_BOOTLDR for the given label, requires a .jflash
        /// project in that image's folder, and copies both into a fixed temp folder, overwriting
        /// older copies. It then runs the upload at startaddress. Only exit code 0 counts as
        /// success; no project file returns false without flashing.
        /// </summary>
        public bool UploadJLINK(string oznaceniprocesoru, string startaddress)
        {
            JLINK mujlink = new JLINK();
            mujlink.FoundFW(oznaceniprocesoru, "\\RT_BOOTLDR\\");
            string slozkabootloader = Path.GetDirectoryName(mujlink.lastfirmware);
            string[] files = Directory.GetFiles(slozkabootloader, "*.jflash");
            string jlinkfile = "";
            if (files.Length == 0)
            {
                Writelog("Nebyl nalezen projekt ve složce " + slozkabootloader);
                return false;
            }
            else
            {
                // When several .jflash files exist, the first one GetFiles returns is used.
                jlinkfile = Path.GetFileName(files[0]);
                Writelog("Byl nalezen projekt." + jlinkfile);
                File.Copy(mujlink.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(mujlink.lastfirmware), true);
                File.Copy(files[0], @"C:\Pracovni\AT\Tempfiles\" + jlinkfile, true);
                mujlink.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(jlinkfile), @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(mujlink.lastfirmware), startaddress);
                if (mujlink.exitcode == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes designer components only on an explicit dispose, then lets the base Form
            // release its controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: a horizontal split with the step tree and the large OK/ERROR button
        /// on top, and the log and protocol boxes below. It adds one pre-checked step node, which
        /// Test reads as Nodes[0], and wires the Load and FormClosed handlers.
        /// </summary>
        private void InitializeComponent()
        {
            TreeNode treeNode1 = new TreeNode("Nahrání testovacího RT ");
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FormD2_PLCDPSIMXRT));
            this.TbLog = new TextBox();
            this.treeView1 = new TreeView();
            this.TbProtokol = new TextBox();
            this.splitContainer4 = new SplitContainer();
            this.splitContainer5 = new SplitContainer();
            this.BtInfo = new Button();
            this.splitContainer6 = new SplitContainer();
            ((ISupportInitialize)(this.splitContainer4)).BeginInit();
            this.splitContainer4.Panel1.SuspendLayout();
            this.splitContainer4.Panel2.SuspendLayout();
            this.splitContainer4.SuspendLayout();
            ((ISupportInitialize)(this.splitContainer5)).BeginInit();
            this.splitContainer5.Panel1.SuspendLayout();
            this.splitContainer5.Panel2.SuspendLayout();
            this.splitContainer5.SuspendLayout();
            ((ISupportInitialize)(this.splitContainer6)).BeginInit();
            this.splitContainer6.Panel1.SuspendLayout();
            this.splitContainer6.Panel2.SuspendLayout();
            this.splitContainer6.SuspendLayout();
            this.SuspendLayout();
            // 
            // TbLog
            // 
            this.TbLog.Dock = DockStyle.Fill;
            this.TbLog.Location = new Point(0, 0);
            this.TbLog.Multiline = true;
            this.TbLog.Name = "TbLog";
            this.TbLog.Size = new Size(366, 213);
            this.TbLog.TabIndex = 3;
            // 
            // treeView1
            // 
            this.treeView1.CheckBoxes = true;
            this.treeView1.Dock = DockStyle.Fill;
            this.treeView1.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.treeView1.Location = new Point(0, 0);
            this.treeView1.Name = "treeView1";
            treeNode1.Checked = true;
            treeNode1.Name = "Node0";
            treeNode1.Text = "Nahrání testovacího RT ";
            this.treeView1.Nodes.AddRange(new TreeNode[] { treeNode1 });
            this.treeView1.Scrollable = false;
            this.treeView1.Size = new Size(367, 287);
            this.treeView1.TabIndex = 0;
            // 
            // TbProtokol
            // 
            this.TbProtokol.AcceptsTab = true;
            this.TbProtokol.Dock = DockStyle.Fill;
            this.TbProtokol.Font = new Font("Courier New", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.TbProtokol.Location = new Point(0, 0);
            this.TbProtokol.Multiline = true;
            this.TbProtokol.Name = "TbProtokol";
            this.TbProtokol.Size = new Size(414, 213);
            this.TbProtokol.TabIndex = 0;
            // 
            // splitContainer4
            // 
            this.splitContainer4.Dock = DockStyle.Fill;
            this.splitContainer4.Location = new Point(0, 0);
            this.splitContainer4.Name = "splitContainer4";
            this.splitContainer4.Orientation = Orientation.Horizontal;
            this.splitContainer4.Panel1.Controls.Add(this.splitContainer5);
            this.splitContainer4.Panel2.Controls.Add(this.splitContainer6);
            this.splitContainer4.Size = new Size(784, 504);
            this.splitContainer4.SplitterDistance = 287;
            this.splitContainer4.TabIndex = 6;
            // 
            // splitContainer5
            // 
            this.splitContainer5.Dock = DockStyle.Fill;
            this.splitContainer5.Location = new Point(0, 0);
            this.splitContainer5.Name = "splitContainer5";
            this.splitContainer5.Panel1.Controls.Add(this.treeView1);
            this.splitContainer5.Panel2.Controls.Add(this.BtInfo);
            this.splitContainer5.Size = new Size(784, 287);
            this.splitContainer5.SplitterDistance = 367;
            this.splitContainer5.TabIndex = 0;
            // 
            // BtInfo
            // 
            this.BtInfo.Dock = DockStyle.Fill;
            this.BtInfo.Font = new Font("Microsoft Sans Serif", 48F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
            this.BtInfo.Location = new Point(0, 0);
            this.BtInfo.Name = "BtInfo";
            this.BtInfo.Size = new Size(413, 287);
            this.BtInfo.TabIndex = 4;
            this.BtInfo.Text = "...";
            this.BtInfo.UseVisualStyleBackColor = true;
            this.BtInfo.Visible = false;
            // 
            // splitContainer6
            // 
            this.splitContainer6.Dock = DockStyle.Fill;
            this.splitContainer6.Location = new Point(0, 0);
            this.splitContainer6.Name = "splitContainer6";
            this.splitContainer6.Panel1.Controls.Add(this.TbLog);
            this.splitContainer6.Panel2.Controls.Add(this.TbProtokol);
            this.splitContainer6.Size = new Size(784, 213);
            this.splitContainer6.SplitterDistance = 366;
            this.splitContainer6.TabIndex = 0;
            // 
            // FormD2_PLCDPSIMXRT
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormD2_PLCDPSIMXRT";
            this.Text = "PLCDPSCOMAP";
            this.WindowState = FormWindowState.Maximized;
            this.FormClosed += new FormClosedEventHandler(this.FormMCIOII_FormClosed);
            this.Load += new EventHandler(this.FormMain_Load);
            this.splitContainer4.Panel1.ResumeLayout(false);
            this.splitContainer4.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.splitContainer4)).EndInit();
            this.splitContainer4.ResumeLayout(false);
            this.splitContainer5.Panel1.ResumeLayout(false);
            this.splitContainer5.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.splitContainer5)).EndInit();
            this.splitContainer5.ResumeLayout(false);
            this.splitContainer6.Panel1.ResumeLayout(false);
            this.splitContainer6.Panel1.PerformLayout();
            this.splitContainer6.Panel2.ResumeLayout(false);
            this.splitContainer6.Panel2.PerformLayout();
            ((ISupportInitialize)(this.splitContainer6)).EndInit();
            this.splitContainer6.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Parameterless signature matching BarCodeReadEnd, so frmBarCode_FormClosed can pass it to
        /// Invoke.
        /// </summary>
        private delegate void BarCodeEnd();
    }
}
