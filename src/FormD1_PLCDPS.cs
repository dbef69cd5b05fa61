/*
 * Runs a looping production test, one board at a time, on the UI thread: Start calls Test, and
 * Test handles each board by scanning its code and then running the steps whose tree nodes are
 * still checked. The steps run in a fixed order: flash firmware, load the project, check
 * peripherals and clear the project, then assign the MAC. Finalisation and the result display
 * always follow, and recording and printing come last. The steps share one SharkTcpClient session
 * to the controller, one serial Modbus master, and the fields filled by the scan and by FindFWs.
 * Any failure goes through ShowError, which sets the error flag and unchecks every node, so the
 * remaining optional steps are skipped for that board. Dialog choices come back through
 * FormStart.returnvalue, and Application.DoEvents keeps the window painted during the long
 * blocking waits.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Web;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Text;
using System.Globalization;
using System.Web.Script.Serialization;
using System.Linq;
using ESG.Drivers.SscpParser;
using ESG.Drivers.SscpClient;
using Ping = System.Net.NetworkInformation.Ping;
using PingReply = System.Net.NetworkInformation.PingReply;

namespace AutoTester3
{
    public partial class FormD1_PLCDPS : Form
    {
        /// <summary>
        /// Used with Control.Invoke so that BarCodeReadEnd runs on the form's UI thread.
        /// </summary>
        private delegate void BarCodeEnd();
        #region variables

        /// <summary>
        /// The one controller session used by every step; each step disconnects and reconnects it
        /// as needed. setMAC later lowers its timeouts to 45 s, and that change stays in force for
        /// every later board on this form.
        /// </summary>
        private SharkTcpClient client = new SharkTcpClient(508, TimeSpan.FromSeconds(120), TimeSpan.FromSeconds(120));
        private FindSettings findsetting = new FindSettings();
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        private SendDataToServer SERVER = new SendDataToServer();
        Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();

        /// <summary>
        /// A single-register buffer shared by every Modbus call. ModbusReadFunction leaves its
        /// result in values[0], and any later mask write overwrites it, so callers must read
        /// values[0] straight after the read.
        /// </summary>
        private UInt16[] values = new UInt16[1];
        private string slozkaFinalRT;
        /// <summary>
        /// Set only by ShowError and cleared at the start of each board in Test; EndTest uses it to
        /// choose between the OK and ERROR displays.
        /// </summary>
        private bool error;
        private string addressID = "0";
        /// <summary>
        /// Taken from the scanned code in Test and used by the server queries, MAC assignment and
        /// labels. DPSname, DPSID and FWID are filled by FindFWs from the last firmware line it
        /// reads.
        /// </summary>
        private string DPSmainserialnumber;
        private string DPSname;
        private string DPSID;
        private string FWID;
        /// <summary>
        /// The reply buffer reused by every server query, so each method reads it only right after
        /// its own request.
        /// </summary>
        string[] datafromserver;
        string[] rozdelenaradka;
        /// <summary>
        /// Static, so it is shared by all instances of this form; Start and setMAC reset it to
        /// empty before use.
        /// </summary>
        public static string mac = "";
        private string uploadedFWfile;
        /// <summary>
        /// Persists across boards, because Test never resets it. Once the operator declines
        /// printing in CreateLabel, later boards are not asked again until the form is reopened.
        /// </summary>
        private bool printlabel =true;
        public enum UPLCInternalBusDriverCommand : byte
        {
            Range = 1,
            CalibrateOffset = 2,
            CalibrateSpan = 3,
            UseRangesFromWeb = 4,
            ReadAI = 5
        }
        /// <summary>
        /// The controller address passed to every SharkTcpClient call.
        /// </summary>
        private Byte plcAddr = 1;

        #endregion
         #region setup
        /// <summary>
        /// Opens the Modbus master on the port named by the MasterPort setting at 8N1;
        /// FormMCIOII_FormClosed closes it.
        /// </summary>
        public FormD1_PLCDPS()
        {
            InitializeComponent();
            MODBUS.Open(findsetting.FindValueOf("MasterPort"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One);
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
              Start();
        }

        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            // Marshals the handling of a closed barcode dialog back onto this form's thread.
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }

        private void ReadEnd_Tick(object sender, EventArgs e)
        {


        }
        #endregion
        #region main form operations
        private void FormMCIOII_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUS.Close();

        }

        /// <summary>
        /// Handles a finished barcode scan. An empty or null code does nothing. A code of exactly 6
        /// characters is written to the log, placed at the top of the protocol box, and then saved
        /// to a text file named after the code in the folder held in FormStart.SAVEDATA[21]. Any
        /// other length shows a message and reopens the barcode dialog, which calls back here again
        /// when it closes.
        /// </summary>
        private void BarCodeReadEnd()
        {
            if ((FormStart.barcode != "") && (FormStart.barcode != null))
            {
                if (FormStart.barcode.Length == 6)
                {

                    TbLog.AppendText(DateTime.Now.ToString() + ": Serial number: " + FormStart.barcode.ToString() + " \r\n");
                    // Keeps the existing protocol text so the new header lines can be placed above
                    // it.
                    string a = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tMXIO  \r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(a);
                    try
                    {
                        //open an existing file for editing
                        string filepath = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StringBuilder sb = new StringBuilder();
                        // Builds the file as the new protocol first, then a separator line, then
                        // the old file content, so the newest run is always at the top. The whole
                        // file is read before the writer opens it for overwrite.
                        using (StreamReader re = new StreamReader(filepath))
                        {

                            sb.AppendLine(TbProtokol.Text);
                            sb.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            sb.Append(re.ReadToEnd());
                            re.Close();
                        }

                        using (StreamWriter sw = new StreamWriter(filepath))
                        {
                            sw.Write(sb.ToString());
                        }
                    }
                    catch
                    {
                        //there is not an existing file so create one
                        string filepath = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        // Reached whenever reading or writing the existing file throws, for
                        // example when no file exists yet for this code; it creates a file that
                        // holds only the current protocol.
                        StreamWriter sw = new StreamWriter(filepath);
                        sw.WriteLine(TbProtokol.Text);
                        sw.Close();
                    }
                }
                else
                {
                    string message = "Rescan barcode! ";
                    string caption = "Rescan barcode!";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result;
                    result = MessageBox.Show(message, caption, buttons);
                    // Subscribes to the new dialog's FormClosed, so the rescan prompt repeats
                    // until a 6-character code arrives.
                    FormBarCode formBarCode = new FormBarCode(6);
                    formBarCode.FormClosed += frmBarCode_FormClosed;
                    formBarCode.Show();

                }
            }

        }

        /// <summary>
        /// Loops once per board until the operator picks a way out in the closing dialog. Each pass
        /// resets the tree, scans the board code into FormStart.qrcode and waits for the board to
        /// be inserted. It then runs each step whose node is checked. Because ShowError unchecks
        /// all nodes, the first failure skips every later gated step, while FinalniNastaveni and
        /// EndTest run for every board. The step methods' bool results are not used here.
        /// </summary>
        private void Test()
        {
            do
            {

                SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

                BtInfo.Visible = false;

                uploadedFWfile = "";

                createprotokol();
                // Rechecks every step so a new board starts with the full sequence, even if the
                // previous board failed.
                foreach (TreeNode nodet in treeView1.Nodes)
                {
                    nodet.Checked = true;
                    nodet.BackColor = Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();

                // scan qrcode
                FormStart.qrcode = null;
                FormQRCode qrf = new FormQRCode("Načti DPS");
                qrf.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                error = false;
                // Rejects an empty or null code, the all-zero code, and any code shorter than 5
                // characters. The null test comes before Length, so a null reply never reaches the
                // length check. For example, "1234" has length 4 and goes to ShowError.
                if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000" || DPSmainserialnumber.Length < 5)
                {
                    ShowError("Načtena DPS s číslem " + DPSmainserialnumber);
                }

                TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Načtena DPS s číslem " + DPSmainserialnumber + "\r\n");

                treeView1.SelectedNode = null;
                FormWhatDoNext frm = new FormWhatDoNext("Vložte DPS", "", "", "DPS vložena", "Zavřít", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                frm.ShowDialog();
                // Choice 4 of the insert prompt clears FormStart.work and closes the form.
                switch (FormStart.returnvalue)
                {
                    case 4:
                        FormStart.work = "";
                        this.Close();
                        return;
                    default:
                        break;
                }

                // The steps run in a fixed order and depend on it: the project load needs the
                // firmware just flashed, and the peripheral test needs the running project.
                if (treeView1.Nodes[0].Checked)
                {
                    NahratTestRT(treeView1.Nodes[0]);
                    Application.DoEvents();
                }
                if (treeView1.Nodes[1].Checked)
                {
                    NahratTestproject(treeView1.Nodes[1]);
                    Application.DoEvents();
                }
                if (treeView1.Nodes[2].Checked)
                {
                    // Smazaniprojektu runs only together with the peripheral test, and it wipes
                    // the test project from the controller before the MAC step.
                    TestPeriferiibezram(treeView1.Nodes[2]);
                    Smazaniprojektu();
                    Application.DoEvents();
                }
                if (treeView1.Nodes[3].Checked)
                {
                    setMAC(treeView1.Nodes[3]);
                    
                    Application.DoEvents();
                }

                // These two run for every board, pass or fail, so the controller is always reset
                // and the result is always shown.
                FinalniNastaveni();
                EndTest();
                Application.DoEvents();


                // Skipped after any error, because ShowError unchecks this node; the board is then
                // neither reported to the server nor labelled as tested.
                if (treeView1.Nodes[4].Checked)
                {
                    CreateLabel(FormStart.moduleID, treeView1.Nodes[4]);
                    Application.DoEvents();
                }

                frm = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                frm.ShowDialog();
                // Choice 1 starts the next board. Choices 2 and 3 set FormStart.work to
                // "mechanical" or empty and close the form. Choice 4 and any other value leave the
                // loop without closing.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        break;
                    case 2:
                        FormStart.work = "mechanical";
                        this.Close();
                        return;
                    case 3:
                        FormStart.work = "";
                        this.Close();
                        return;
                    case 4:
                        FormStart.work = "";
                        return;
                    default:
                        return;
                }
            } while (true);
        }

        /// <summary>
        /// Shows the final result from the error flag. On success it pulses register 11 on Modbus
        /// unit 1 twice and beeps twice; on failure it beeps three times and emails the form name
        /// with the whole log. Any exception is shown in a message box rather than thrown.
        /// </summary>
        private void EndTest()
        {
            try
            {
                if (error == false)
                {
                    BtInfo.BackColor = Color.Green;
                    BtInfo.Text = "OK";
                    BtInfo.Visible = true;
                    // Each write replaces the whole register, because the mask is 0xFFFF, toggling
                    // it between 0xF00 and 0 with 100 ms gaps.
                    ModbusMaskWriteFunction(1, 11, 0xFFFF, 0xF00);
                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x0);
                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 0xFFFF, 0xF00);
                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x0);
                    Console.Beep(700, 200);
                    System.Threading.Thread.Sleep(200);
                    Console.Beep(700, 200);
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
                    email.SEND(this.Name.ToString(), TbLog.Text);

                }

                TbLog.AppendText(DateTime.Now.ToString() + ": Remove board... " + "\r\n");


            }
            catch (System.InvalidCastException)
            {
                MessageBox.Show("Resource selected must be a message-based session");

            }
            catch (Exception exep)
            {

                MessageBox.Show(exep.Message);
            }
        }

        /// <summary>
        /// Reports the first failure of the current board; later calls do nothing until Test clears
        /// the error flag. It pulses register 11 three times, 200 ms apart, then offers an error
        /// label. It records the message in the protocol and log, and unchecks every node so Test
        /// skips the remaining gated steps.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (error == false)
            {
                ModbusMaskWriteFunction(1, 11, 0xFFFF, 0xF00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x0);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 0xFFFF, 0xF00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x0);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 0xFFFF, 0xF00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 0xFFFF, 0x0);
                FormWhatDoNext frm = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                frm.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        chyba = chyba.PadRight(130, ' ');
                        string radek1 = "ERROR: ";
                        string radek2 = chyba.Substring(0, 60);
                        string radek3 = chyba.Substring(60, 70);
                        string uzivatel = FormStart.uzivatelJmeno;
                        string datum = DateTime.Now.ToString();
                        string sn = DPSmainserialnumber;
                        string sn2 = DPSmainserialnumber;
                        string text = "ERROR";
                        string iii = "1";
                        string printerr = FormStart.printerNAME;
                        PrintLabelviamng drag = new PrintLabelviamng();
                        drag.Print(radek1, radek2, radek3, uzivatel, datum, sn, sn2, text, iii, printerr);
                        break;
                    case 3:
                        break;
                    default:
                        break;
                }
                // Receives the padded text, so the protocol line holds the trailing spaces as
                // well.
                Writeprotocol("ERROR", chyba, "ERROR");
                Writelog("ERROR " + chyba);
                foreach (TreeNode nodeter in treeView1.Nodes)
                {
                    nodeter.Checked = false;
                }
                error = true;
            }
        }
        #endregion

        #region support And test function
        /// <summary>
        /// Asks the server for the firmware list of a product and fills FormStart.FW with one row
        /// per non-empty reply line after the first. It also sets slozkaFinalRT to the first file
        /// in that firmware's RT_BOOTLDR folder. It returns false, after ShowError, when the reply
        /// has no second line.
        /// </summary>
        private bool FindFWs(string moduleid)
        {
            // Splits on both CRLF and LF, so a trailing newline leaves an empty last element. For
            // example, "hdr\nA;...\n" gives three elements: the header, one data line and an empty
            // string.
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            if (datafromserver.Length > 1)
            {
                // The first line is treated as a header; blanking it makes the loop below skip it.
                datafromserver[0] = "";
                int i = 0;
                // Sized to every line after the header. Empty lines get no row, and i counts only
                // the filled rows. In the example above, two rows are created and only row 0 is
                // filled.
                FormStart.FW = new string[datafromserver.Length - 1, 4];
                foreach (string radka in datafromserver)
                {
                    if (radka != "")
                    {
                        // Each line is semicolon separated and must have at least 7 fields, or
                        // indexing throws. Field 0 is the firmware id, 2 is the folder, 3 and 4
                        // are copied into the FW table, 5 is the board id, and 6 is the board
                        // name.
                        rozdelenaradka = radka.Split(';');
                        FormStart.FW[i, 0] = rozdelenaradka[4];
                        FormStart.FW[i, 1] = rozdelenaradka[3];
                        FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\");
                        FormStart.FW[i, 3] = rozdelenaradka[0];
                        // These fields are overwritten on every line, so after several firmware
                        // lines they hold the values from the last one.
                        DPSname = rozdelenaradka[6];
                        DPSID = rozdelenaradka[5];
                        FWID = rozdelenaradka[0];
                        string source = rozdelenaradka[2].Replace("/", "\\") + "RT_BOOTLDR\\";
                        // An empty or missing RT_BOOTLDR folder throws here, and the exception is
                        // not caught in this method.
                        string[] filePaths = Directory.GetFiles(source);
                        slozkaFinalRT = filePaths[0];
                        Writelog("Nalezený FW #" + i.ToString() + ": " + slozkaFinalRT);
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
        /// Reads one holding register with function 3 into values[0], where callers pick it up. A
        /// read failure is only logged, and values[0] may then still hold an older value.
        /// </summary>
        private void ModbusReadFunction(byte address, UInt16 register)
        {
            // Register numbers are passed 1-based and sent 0-based, so register 12 is sent as
            // address 11.
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            if (MODBUS.readerror == true)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS READ ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + " \r\n");
            }
        }

        /// <summary>
        /// Read-modify-write of one register: mask bits are cleared and setvalue is ORed in, then
        /// the result is written back with function 16. For example, a register holding 0x3412,
        /// mask 0xFF and setvalue 0x11 gives 0x3400 | 0x11 = 0x3411, leaving the high byte
        /// untouched. setvalue is not limited to the mask, so bits outside it are set too.
        /// </summary>
        private void ModbusMaskWriteFunction(byte address, UInt16 register, UInt16 mask, UInt16 setvalue)
        {
            MODBUS.SendFc3(address, (UInt16)(register - 1), 1, ref values);
            values[0] &= (ushort)~mask;
            values[0] |= setvalue;
            // This check logs a failed read with the write message; the write below is then sent
            // only with a full mask, where values[0] is set entirely from setvalue.
            if (MODBUS.readerror == true)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " \r\n");
                if (mask != 0xFFFF) return;
            }
            MODBUS.SendFc16(address, (UInt16)(register - 1), 1, values);
            if (MODBUS.writeerror == true)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " \r\n");
            }
        }

        /// <summary>
        /// Writes 0 to all bits of registers 24 and 25 on Modbus unit 2.
        /// </summary>
        private void ReadSettings()
        {
            ModbusMaskWriteFunction(2, 24, 0xFFFF, 0);
            ModbusMaskWriteFunction(2, 25, 0xFFFF, 0);
        }
        #endregion
        #region Procesy
        /// <summary>
        /// Resets the per-run state, titles the window with FormStart.moduleNAME and loads the
        /// pictures into the right panel. It then enters the Test loop, which does not return until
        /// the operator leaves it, so the Load event stays inside it.
        /// </summary>
        private void Start()
        {
            BtInfo.Visible = false;
            uploadedFWfile = "";
            mac = "";
            this.Text = FormStart.moduleNAME;
            findpic.FIND("automat", this.splitContainer5.Panel2, this.Name);
            Test();
        }
        /// <summary>
        /// Opens the clicked picture's file with its default shell program; senders that are not
        /// PictureBox are ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox pBox = sender as PictureBox;
            if (pBox != null)
            {
                Process.Start(pBox.ImageLocation);
            }
        }
        /// <summary>
        /// Wait for a certain PLC state.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="plcAddr">The PLC addr.</param>
        /// <param name="stateToWaitFor">The state to wait for.</param>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor)
        {
            // Polls the controller until its evaluator reports the wanted state. There is no
            // timeout: it returns only once that state is seen, and an exception from
            // GetPlcStatistics leaves it.
            PlcStatistics out_stats;
            do
            {
                // Wait 500ms (to let the evaluator evaluate and let us go into lock)
                client.GetPlcStatistics(plcAddr, out out_stats);
                String data = Convert.ToString(out_stats.EvalState);
                System.Threading.Thread.Sleep(500);
            } while (out_stats.EvalState != stateToWaitFor);
        }

        /// <summary>
        /// Same polling as the single-state overload, but it returns as soon as either state is
        /// reported.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)
        {
            PlcStatistics out_stats;
            do
            {
                // Wait 500ms (to let the evaluator evaluate and let us go into lock)
                client.GetPlcStatistics(plcAddr, out out_stats);
                String data = Convert.ToString(out_stats.EvalState);
                System.Threading.Thread.Sleep(500);
            } while ((out_stats.EvalState != stateToWaitFor) && (out_stats.EvalState != stateToWaitFor2));
        }
        #endregion



        #region LOGTEXT

        /// <summary>
        /// Starts a fresh protocol for the board with the fixture name and the operator name,
        /// replacing the previous board's text.
        /// </summary>
        private void createprotokol()
        {
            TbProtokol.Text = "----------------------FUNCTION TEST " + FormStart.kazetaNAME + "----------\r\n";
            TbProtokol.AppendText(DateTime.Now.ToString() + " Testoval: " + FormStart.uzivatelJmeno + "\r\n");
        }

        /// <summary>
        /// The DoEvents call and the repaints let the message appear at once during the blocking
        /// steps that follow it.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Pads "fce: message" with spaces to 70 characters so the status column lines up in the
        /// monospaced protocol box. For example, a 30-character text gets 40 spaces before
        /// "|status|". A text of 70 characters or more gets none, and its status column shifts
        /// right.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string text = fce + ": " + message;
            int delka = 70 - text.Length;
            String protokol = text;
            for (int i = 0; i < delka; i++)
            {
                protokol = protokol + " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + protokol + "|" + Status + "|" + "\r\n");
            Application.DoEvents();
        }



        #endregion

        #region Family Testing

        /// <summary>
        /// Accepts only names under "/d/web/" whose length after the first three characters is
        /// under 31, so the whole name is at most 33 characters. For example, "/d/web/index.html"
        /// is 17 characters, 14 after the prefix, and passes.
        /// </summary>
        static bool ValidateFileName(String name)
        {
            if (name.StartsWith("/d/web/"))
                return name.Length - "/d/".Length < 31; // 31 because of "0\1\00000.XMLDATA.HTML"
            else
                return false;
        }

        #endregion

        /// <summary>
        /// Runs for every board at the end of the sequence. It reconnects and logs in, waits 2 s,
        /// resets the controller to factory defaults, waits 2 s, then clears the low byte of
        /// register 9 on Modbus unit 1. Connection and reset failures go to ShowError but do not
        /// stop the later steps.
        /// </summary>
        private void FinalniNastaveni()
        {
            try
            {
                // Dropping any earlier session first lets Connect start clean; a failure here,
                // such as no open connection, is ignored.
                client.Disconnect();
            }
            catch { }
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Writelog("Nepodařilo se připojit a přihlásit plc.");
                ShowError("Nepodařilo se připojit a přihlásit plc.");
            }

            Thread.Sleep(2000);
            // Reset the PLC to factory defaults
            try
            {
                client.ResetToFactoryDefaults(plcAddr);
                Writelog("Proběhlo nastavení Factory default.");
            }
            catch
            {
                Writelog("Neproběhlo nastavení Factory default.");
                ShowError("Neproběhlo nastavení Factory default.");
            }

            Thread.Sleep(2000);
            Writelog("Odpojení napájení.");
            // Mask 0xFF with value 0 clears only the low byte and keeps the high byte of the
            // register.
            ModbusMaskWriteFunction(1, 9, 0xFF, 0x00);
            Writelog("Konec testu.");
        }

        private void CreateLabel(string idvyrobku, TreeNode node)
        {

            // Records the programmed board on the server with its serial, order item, fixture
            // setting Kazeta, operator and firmware id. FWID is only set when FindFWs ran for this
            // board.
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber +
             "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID +
             "&id_adresace=" + addressID +
             "&id_fixtury=" + findsetting.FindValueOf("Kazeta") +
             "&id_zamestnance=" + FormStart.UzivatelID +
             "&id_firmwaru=" + FWID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // Only an exact first reply line of "OK;" followed by the board serial counts as
            // recorded; anything else takes the warning branch.
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                TbProtokol.AppendText(DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n");
                if (printlabel == true)
                {
                    FormWhatDoNext frm = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. " +
                          "\r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                    frm.ShowDialog();
                    // Choice 1 skips printing and stops asking for later boards, choice 3 prints
                    // and keeps asking, and any other choice stops asking.
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            printlabel = false;
                            break;

                        case 3:

                            string radek1 = "Otestovano na: " + FormStart.kazetaNAME;
                            string radek2 = "PN: " + FormStart.moduleID;
                            // The third label line is the board name plus the flashed file path
                            // with two fixed folder fragments removed. uploadedFWfile is empty
                            // when the firmware step did not reach flashing.
                            string radek3 = DPSname + " " + uploadedFWfile.Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
                            string uzivatel = FormStart.uzivatelJmeno;
                            string datum = DateTime.Now.ToString();
                            string sn = DPSmainserialnumber;
                            string sn2 = "DPSSN: " + DPSmainserialnumber;
                            string text = "TESTED";
                            string iii = "1";
                            string printerr = FormStart.printerNAME;
                            PrintLabelviamng drag = new PrintLabelviamng();
                            drag.Print(radek1, radek2, radek3, uzivatel, datum, sn, sn2, text, iii, printerr);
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

                // The server's first reply line is shown and appended to the protocol so the
                // operator sees why recording failed.
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0] + "\r\n");
            }

        }

        /// <summary>
        /// Writes 0x12 into the low byte of register 9 on Modbus unit 1, and runs FindFWs, which
        /// must come first because the availability query uses its DPSID. It then asks the server
        /// whether the scanned board may be programmed. Accepted boards are flashed with the
        /// external programmer named by the STlinksoftware setting, and the node turns green on
        /// exit code 0 or red with ShowError otherwise.
        /// </summary>
        private bool NahratTestRT(TreeNode node)
        {
            ModbusMaskWriteFunction(1, 9, 0xFF, 0x12);
            if (FindFWs(FormStart.moduleID))
            {
                //test jestli je deska nastavena na pouziti
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                // Contains is a substring test checked in this order, so a reply such as
                // "error;15" is taken by the "error;1" branch. Codes 1, 4, 5 and 6 stop through
                // ShowError; codes 2 and 3 offer a server unlock; any other "error;" reply goes to
                // ShowError.
                Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
                if (datafromserver[0].Contains("error;1"))
                {
                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                    return false;
                }
                if (datafromserver[0].Contains("error;2"))  //unlock
                {
                    DialogResult vysledek = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                    if (vysledek == System.Windows.Forms.DialogResult.Yes)
                    {
                        string[] unlock = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                        TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + unlock[0] + "\r\n");
                        // Flashing goes ahead only when the unlock reply contains OK; a No answer
                        // or any other reply returns false through ShowError.
                        if (unlock[0].Contains("OK") != true)
                        {
                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + unlock[0]);
                            return false;
                        }
                    }
                    else
                    {
                        ShowError(datafromserver[0].Replace("error;", ""));
                        return false;
                    }
                }
                else if (datafromserver[0].Contains("error;3"))  //unlock
                {
                    // Same unlock dialog and server request as code 2; the protocol line records
                    // the original error text rather than the unlock reply.
                    DialogResult vysledek = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                    if (vysledek == System.Windows.Forms.DialogResult.Yes)
                    {
                        string[] unlock = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                        TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserver[0].Replace("error;", "") + "\r\n");
                        if (unlock[0].Contains("OK"))
                        {
                        }
                        else
                        {
                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + unlock[0]);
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
                else if (datafromserver[0] == "OK;" + FormStart.qrcode)
                {

                }
                //NAHRANI

                uploadedFWfile = slozkaFinalRT;
                // Every reply not matched above, including the exact OK reply, reaches this point
                // and flashes the board.
                Writelog("Nahrávání testovacího RT...");
                Process processRT = new Process();
                ProcessStartInfo startInfoRT = new ProcessStartInfo();
                startInfoRT.WindowStyle = ProcessWindowStyle.Normal;
                startInfoRT.FileName = findsetting.FindValueOf("STlinksoftware");
                // The file path is quoted so folders with spaces reach the programmer as one
                // argument, followed by a fixed address argument.
                startInfoRT.Arguments = " -P \"" + uploadedFWfile + "\" 0x08000000";
                startInfoRT.UseShellExecute = false;
                processRT.StartInfo = startInfoRT;
                processRT.Start();
                // Blocks the UI thread until the programmer exits; its exit code decides the
                // result below.
                processRT.WaitForExit();

                string exitCodeRT = processRT.ExitCode.ToString();
                Writelog("Exitcode: " + exitCodeRT);
                Writelog("Odpojení napájení.");
                // Clears the low byte of register 9 whatever the exit code, before the result is
                // checked.
                ModbusMaskWriteFunction(1, 9, 0xFF, 0x00);


                Process p = new Process();
                ProcessStartInfo info = new ProcessStartInfo();
                info.WindowStyle = ProcessWindowStyle.Normal;
                info.FileName = "cmd.exe";
                // Runs "arp -d" through cmd to clear the PC's ARP cache. The process is not
                // awaited; the two 5 s sleeps give it time to finish before the controller is
                // contacted again.
                info.Arguments = "/C" + " arp -d";
                p.StartInfo = info;
                p.Start();
                Thread.Sleep(5000);
                Writelog("Vyčištění arp tabulky.");
                Thread.Sleep(5000);
                if (exitCodeRT == "0")
                {
                    Writelog("Proběhlo nahrání testovacího RT");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                    return true;
                }
                else
                {
                    Writelog("error: Nepodařilo se nahrát testovací RT. Error code:" + exitCodeRT + " -> Opakovat");
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    ShowError("Nepodařilo se nahrát testovací RT. Error code: " + exitCodeRT);
                    return false;
                }
            }
            else
            {
                ShowError("Nepodařilo se nahrát testovací RT");
                return false;
            }
        }

        /// <summary>
        /// Writes 0x11 into the low byte of register 9 and waits 8 s before connecting. It then
        /// stops any running application, uploads the file named by the TestProject setting,
        /// accepts it as the new image, starts it from scratch, waits for Running and stores it as
        /// the boot project. Exceptions from the upload and start calls are not caught here.
        /// </summary>
        private bool NahratTestproject(TreeNode node)
        {
            Writelog("Připojení napájení.");
            ModbusMaskWriteFunction(1, 9, 0xFF, 0x11);
            Thread.Sleep(8000);
            try
            {
                client.Disconnect();
            }
            catch { }
            try
            {
                // When connect or login fails, a ping decides the outcome: no reply ends the step
                // with ShowError, while a reply lets the step go on.
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Ping pingSender = new Ping();
                PingReply reply = pingSender.Send(findsetting.FindValueOf("BoardIP"));
                Writelog("Test ping 192.168.1.10");
                if (reply.Status != System.Net.NetworkInformation.IPStatus.Success)
                {
                    ShowError("Nebylo možné se připojit!\r\nPřekontroluj zda je vložena správná deska");
                    return false;
                }
                else
                {
                    Writelog("Konec testu ping 192.168.1.10");
                }
            }
            try
            {
                // Stop the PLC when it is running its application
                client.StopPlcApplication(plcAddr);
                Writelog("Zastavení chodu projektu.");
            }
            catch
            {
                // A failed stop is tolerated, because a freshly flashed board may have no project
                // to stop.
                Writelog("Nepodařilo se zastavení chodu projektu nebo neobsahuje žádný projekt.");
            }
             // A board with no project may report Booting instead of Stopped, so either state ends
             // the wait.
             WaitForState(client, plcAddr, EvaluatorState.Stopped, EvaluatorState.Booting);

            using (var file = new System.IO.FileStream(findsetting.FindValueOf("TestProject"), System.IO.FileMode.Open))
            {
                // Sends the whole file under "/sys/sexm", with its byte length and the current UTC
                // time as the timestamp. The stream is closed by the using block once SendData
                // returns.
                client.SendData(plcAddr, file, "/sys/sexm", (UInt32)file.Length, DateTime.UtcNow);
            }
            Thread.Sleep(500);
            Writelog("Proběhlo nahrání projektu");
            node.Checked = false;
            node.BackColor = Color.LightGreen;
            
            
            
            //Try to accept the new image. This can fail when accepting an image directly after downloading it to the device.
            

            try
            {
                client.AcceptNewImage(plcAddr, false, true);
            }
            catch { }
            // Waits for Stopped after the accept, whether the accept succeeded or not, before
            // starting the new image.
            WaitForState(client, plcAddr, EvaluatorState.Stopped);
            System.Threading.Thread.Sleep(500);
            // Restart the PLC with the new image (of the program that was just downloaded)
            client.StartPlcApplication(plcAddr, RunMode.StartFromScratch, false, false);
            // CreateBootProject is called only once the application is seen running.
            WaitForState(client, plcAddr, EvaluatorState.Running);
            client.CreateBootProject(plcAddr, 0);
            return true;
        }

        /// <summary>
        /// Waits until the test project runs, gives it 5 s, then reads a result code from register
        /// 12 on Modbus unit 1. Code 3 means the board passed. Codes 2, 1 and 0 each go to
        /// ShowError with a message naming a different failing peripheral group. A failed read or
        /// any other value goes to ShowError too. Test does not use the returned value.
        /// </summary>
        private bool TestPeriferiibezram(TreeNode node)
        {
            //kontrola běhu programu
            WaitForState(client, plcAddr, EvaluatorState.Running);
            Writelog("Probíhá testování desky...");
            Thread.Sleep(5000);
            ModbusReadFunction(1, 12);
            Writelog("Hodnoty: " + values[0].ToString());
            if (MODBUS.readerror || values[0] > 3)
            {
                Writelog("Nepodařilo se přečíst výsledek testu");
                ShowError("Nepodařilo se přečíst výsledek testu");
            }
            else if (values[0] == 3)
            {
                Writelog("Deska funguje správně");
            }
            else if (values[0] == 2)
            {
                Writelog("nefunguje AI nebo AO ");
                ShowError("nefunguje AI nebo AO ");
            }
            else if (values[0] == 1)
            {
                Writelog("nefunguje DI8");
                ShowError("nefunguje DI8");
            }
            else if (values[0] == 0)
            {
                Writelog("nefungují DO");
                ShowError("nefungují DO");
            }
            return false;
        }

        /// <summary>
        /// Powers the board as in NahratTestproject, then connects, logs in and asks the server for
        /// the board's record. The MAC already stored there is reused; otherwise a new one is
        /// requested, and the result is written to the controller. Any exception in the block, such
        /// as a short reply or an unparsable MAC, ends the step with ShowError and a red node.
        /// </summary>
        private bool setMAC(TreeNode node)
        {
            mac = "";
            Writelog("Připojení napájení.");
            ModbusMaskWriteFunction(1, 9, 0xFF, 0x11);
            Thread.Sleep(8000);
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                Writelog("PLC je připojené.");
                TimeSpan test = new TimeSpan(0, 0, 0, 45);
                // Both timeouts go to 45 s on the shared client and stay that way for the rest of
                // the form's life.
                client.ChangeTimeouts(test, test);
                client.Login(plcAddr, "admin", "rw", "", 10);
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                // The record is the second reply line, so a reply with fewer than two lines throws
                // and lands in the catch.
                rozdelenaradka = datafromserver[1].Split(';');
                if (rozdelenaradka.Length == 8)
                {
                    if (rozdelenaradka[7]  != "")
                    {
                        // Only an 8-field record with a non-empty field 7 counts as having a MAC;
                        // the part before '~' is used. For example, "001122AABBCC~x" gives
                        // "001122AABBCC".
                        string[] cislo1 = rozdelenaradka[7].Split('~');
                        mac = cislo1[0];
                        Writelog("DPS: " + DPSmainserialnumber + " Již obsahuje MAC adresu: " + mac);
                        
                    }
                    else
                    {

                            mac = "";
                       
                    }
                }
                if (mac == "")
                {
                    String rrr = "galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_vyrobku=" + FormStart.moduleID;
                    // The whole raw reply is used as the MAC, with no splitting or trimming.
                    mac = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_vyrobku=" + FormStart.moduleID, "");
                    Writelog(" Pro DPS: " + DPSmainserialnumber + " byla vygenerována nová mac adresa: " + mac);
                }



                
                // AllowHexSpecifier accepts bare hex digits only, so "001122AABBCC" parses to
                // 0x001122AABBCC. A "0x" prefix, colons, spaces or line breaks throw
                // FormatException, which is caught below.
                client.SetMacAddress(plcAddr, UInt64.Parse(mac, NumberStyles.AllowHexSpecifier));
                Writelog("Proběhlo nastavení mac adresy: " + mac);
                node.Checked = false;
                node.BackColor = Color.LightGreen;
                return true;
            }
            catch
            {

                Writelog("Nepodařilo se nastavit MAC adresu.");
                ShowError("Nepodařilo se nastavit MAC adresu.");
                node.Checked = false;
                node.BackColor = Color.Red;
                return false;
            }

        }
        /// <summary>
        /// Clears the test project after the peripheral check. It reconnects and logs in, stops the
        /// application, waits for Stopped, then resets to factory defaults. A failed connection
        /// ends it there through ShowError, a failed reset goes to ShowError, while a failed stop
        /// only logs and waits 5 s more before the wait for Stopped.
        /// </summary>
        private void Smazaniprojektu() 
        {
                 try
            {
                client.Disconnect();
            }
            catch { }
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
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
                Thread.Sleep(3000);
                // Stop the PLC when it is running its application
                client.StopPlcApplication(plcAddr);
                Writelog("Zastavení chodu projektu");
            }
            catch
            {
                Writelog("Nepodařilo se zastavení chodu projektu.");
                Thread.Sleep(5000);
            }
            // Has no timeout, so if the controller never reports Stopped, the test stays here.
            WaitForState(client, plcAddr, EvaluatorState.Stopped);
             try
            {
                client.ResetToFactoryDefaults(plcAddr);
                Writelog("Proběhlo smazání projektu.");
            }
            catch
            {
                Writelog("Nepodařilo se smazat projekt.");
                ShowError("Nepodařilo se smazat projekt.");
            }
        }
    }
}
