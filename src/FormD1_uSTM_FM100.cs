/*
 * Drives one board through a fixed test sequence from a single Windows form. The Load handler
 * enters an endless loop that scans the board code and runs each checked step of treeView1 in
 * order: test firmware, test project, peripheral check, final firmware, MAC and serial number. It
 * then always runs the final reset and the result upload, and offers a label last. Board power is
 * switched by masked writes to registers of unit 1 through the Modbus master, firmware is written
 * by an external programmer process, and the controller is reached through one shared
 * SharkTcpClient. Steps share state through fields: error, set once by ShowError, unchecks all
 * remaining steps and decides the result; mac from setMAC feeds setSN; and slozkaFinalRT from
 * FindFWs feeds NahratFinalRT.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.IO.Ports;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;
using Modbus_Poll_CS;
using WinSCP;

namespace AutoTester3
{
    /// <summary>
    /// All test state lives in instance fields, so one form instance handles one board at a time,
    /// while the static mac and sn are shared by every instance.
    /// </summary>
    public class FormD1_uSTM_FM100 : Form
    {
        /// <summary>
        /// One controller client is used by every step. Each step that talks to the controller
        /// first disconnects and reconnects it, so no step depends on a connection left open by an
        /// earlier one. setMAC replaces both 120-second timeouts with 45 seconds for the rest of
        /// the form's life.
        /// </summary>
        private SharkTcpClient client = new SharkTcpClient(508, TimeSpan.FromSeconds(120), TimeSpan.FromSeconds(120), ProtocolParser.ChecksumType.Crc16);

        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        FindSettings findsetting = new FindSettings();
        /// <summary>
        /// Every request to the production server goes through SERVER as a relative script path
        /// with query values. The reply text is split into lines here and read by its first line or
        /// by fields separated by semicolons.
        /// </summary>
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Test opens this Modbus master for each board. TestPeriferiisram closes it while
        /// listening on COM1 and reopens it at MasterBaudrate when the check ends, and EndTest
        /// closes it.
        /// </summary>
        Modbus_Poll_CS.modbus MODBUS = new modbus();

        /// <summary>
        /// One-register buffer shared by the Modbus helpers: SendFc3 fills values[0] and
        /// ModbusMaskWriteFunction writes the same array back, so it holds the last register read
        /// or written.
        /// </summary>
        private ushort[] values = new ushort[1];

        /// <summary>
        /// Incremented by Uptime_Tick. NahratTestRT zeroes it before each flashing attempt and
        /// treats a count below 5 as an attempt that was too short.
        /// </summary>
        private int programminguptime;

        private TextBox TbLog;
        private TextBox TbProtokol;

        /// <summary>
        /// setMAC sets this from the stored board record or a new allocation, and setSN reads it to
        /// find the serial number, so setSN relies on setMAC having run earlier in the same pass.
        /// </summary>
        public static string mac = "";
        /// <summary>
        /// Serial number found by setSN; it is cleared at the start of every setSN call.
        /// </summary>
        public static string sn = "";

        /// <summary>
        /// Path of the first file in the firmware folder named by the last line FindFWs parsed;
        /// NahratFinalRT flashes exactly this file.
        /// </summary>
        private string slozkaFinalRT;

        /// <summary>
        /// Only ShowError sets this to true, and Test clears it for each board. ShowError checks it
        /// so that only the first failure of a run shows a dialog. EndTest uses it to pick the OK
        /// or ERROR result and sends it with the protocol and log.
        /// </summary>
        private bool error;
        /// <summary>
        /// Printed on the label after ADR:. Nothing in this class assigns it after the initializer.
        /// </summary>
        private string DPSADDRESS = "";
        /// <summary>
        /// Board code scanned in Test; it is the key in every server request and file name for the
        /// run.
        /// </summary>
        private string DPSmainserialnumber;
        /// <summary>
        /// DPSname, DPSID and FWID all come from the last firmware line parsed by FindFWs. DPSID is
        /// sent with the availability check, FWID with the registration in CreateLabel, and DPSname
        /// appears on the label.
        /// </summary>
        private string DPSname;
        private string DPSID;
        private string FWID;

        /// <summary>
        /// Scratch buffers reused by every server call; each request overwrites them, so a reply
        /// has to be read before the next request is made.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;

        /// <summary>
        /// Sent unchanged as the address ID when the board is registered in CreateLabel.
        /// </summary>
        private string addressID = "0";

        /// <summary>
        /// Cleared at the start of each run and set by NahratFinalRT to the flashed file; the label
        /// prints it with two folder prefixes removed.
        /// </summary>
        private string uploadedFW;
        /// <summary>
        /// Test firmware path read from the server in NahratTestRT, with doubled backslashes
        /// collapsed into single ones.
        /// </summary>
        private string testFW;
        /// <summary>
        /// Gates the print question in CreateLabel; nothing in this class sets it to false.
        /// </summary>
        private bool printlabel = true;

        /// <summary>
        /// Controller address passed to every client call.
        /// </summary>
        private byte plcAddr = 1;

        private TreeView treeView1;
        private SplitContainer splitContainer4;
        private SplitContainer splitContainer5;
        private SplitContainer splitContainer6;
        private Button BtInfo;
        private System.Windows.Forms.Timer Uptime;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Signature used to run BarCodeReadEnd on the form's thread through Invoke.
        /// </summary>
        private delegate void BarCodeEnd();

        public enum UPLCInternalBusDriverCommand : byte
        {
            Range = 1,
            CalibrateOffset = 2,
            CalibrateSpan = 3,
            UseRangesFromWeb = 4,
            ReadAI = 5,
        }

        /// <summary>
        /// Only builds the controls; the test begins from the Load event, which InitializeComponent
        /// wires to FormMain_Load.
        /// </summary>
        public FormD1_uSTM_FM100()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Start runs the whole test loop inside this Load handler. The handler returns only when
        /// the operator stops or keeps the window, so the UI is serviced only by the modal dialogs
        /// and DoEvents calls along the way.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }

        /// <summary>
        /// Runs when a barcode dialog closes and hands control to BarCodeReadEnd through Invoke, so
        /// the protocol boxes are changed on the thread that owns them.
        /// </summary>
        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            this.Invoke(new BarCodeEnd(BarCodeReadEnd)); 
        }

        private void ReadEnd_Tick(object sender, EventArgs e)
        {

        }

        //Uzavření formu
        private void FormMCIOII_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUS.Close();
        }




        //Načtení sériového čísla a vytvoření protokolu
        private void BarCodeReadEnd()
        {
            // Only a barcode of exactly six characters is accepted. Any other non-empty code asks
            // for a rescan and opens a new six-character barcode dialog whose close event calls
            // this method again, so it repeats until a valid code arrives. An empty or null code
            // does nothing.
            if (FormStart.barcode != "" && FormStart.barcode != null)
            {
                if (FormStart.barcode.Length == 6)
                {
                    TbLog.AppendText(System.DateTime.Now.ToString() + ": Serial number: " + FormStart.barcode.ToString() + " " + "\r\n");
                    // Keeps the current protocol text so the new header (module, serial number,
                    // date) can be placed in front of it.
                    string karta = TbProtokol.Text;
                    TbProtokol.Text = "Module:" + "\t" + "\t" + "MXIO  " + "\r\n";

                    TbProtokol.AppendText("Serial number:" + "\t" + FormStart.barcode.ToString() + " " + "\r\n");

                    TbProtokol.AppendText("Date:" + "\t" + "\t" + System.DateTime.Now.ToString() + " " + "\r\n");

                    TbProtokol.AppendText(karta);

                    try
                    {
                        // The protocol file is named after the barcode inside the folder held in
                        // FormStart.SAVEDATA[21]. The new protocol goes first, then a separator
                        // line, then the file's old contents, so the newest test always sits at
                        // the top.
                        string cestaaname = FormStart.SAVEDATA[21] + @"\" + FormStart.barcode.ToString() + ".txt";

                        StringBuilder builder = new StringBuilder();
                        using (StreamReader reader = new StreamReader(cestaaname))
                        {
                            builder.AppendLine(TbProtokol.Text);
                            builder.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = " + "\r\n");
                            builder.Append(reader.ReadToEnd());
                            reader.Close();
                        }
                        // The reader has already been closed when the same path is opened for
                        // writing, so the rewrite does not run into the read handle.
                        using (StreamWriter writer = new StreamWriter(cestaaname))
                        {
                            writer.Write(builder.ToString());
                        }
                    }
                    catch
                    {
                        // Any failure above, such as a file that does not exist yet, lands here,
                        // and the protocol is written as a new file without older contents.
                        string cestaaname = FormStart.SAVEDATA[21] + @"\" + FormStart.barcode.ToString() + ".txt";

                        StreamWriter tw = new StreamWriter(cestaaname);
                        tw.WriteLine(TbProtokol.Text);
                        tw.Close();
                    }
                }

                else
                {
                    string message = "Rescan barcode! ";
                    string caption = "Rescan barcode!";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result;

                    // Displays the MessageBox.
                    result = MessageBox.Show(message, caption, buttons);

                    FormBarCode frmbarcode = new FormBarCode(6);
                    frmbarcode.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);
                    frmbarcode.Show();
                }

            }
        }

        /// <summary>
        /// Each pass of the loop handles one board and always ends with FinalniNastaveni and
        /// EndTest. Only the operator's choice at the end keeps the loop going.
        /// </summary>
        private void Test()
        {
            while (true)
            {
                SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);

                MODBUS.Open(findsetting.FindValueOf("MasterPort"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);

                BtInfo.Visible = false;
                uploadedFW = ""; //nahraty FW

                //vytvoření protokolu a logu pro nový test
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

                // Every step is rechecked and greyed for each new board, because steps uncheck
                // their own node when they finish and ShowError unchecks all of them.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = true;
                    node.BackColor = Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();

                //Načíst kod s dps
                FormStart.qrcode = null;
                // FormStart.qrcode is cleared before the dialog, so a cancelled scan leaves null
                // rather than the previous board's code.
                FormQRCode frmqrcode = new FormQRCode("Načti DPS");
                frmqrcode.ShowDialog();

                DPSmainserialnumber = FormStart.qrcode;
                error = false; //nastavení chybové hlášky na false = žádné chyby
                // A missing, all-zero or shorter-than-five code is reported but does not end the
                // pass. ShowError unchecks every step, so the steps below are skipped while
                // FinalniNastaveni and EndTest still run.
                if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000" || DPSmainserialnumber.Length < 5)
                {
                    ShowError("Načtena DPS s číslem " + DPSmainserialnumber);
                }

                //Zapise do protokolu nacteni desky
                TbProtokol.AppendText(System.DateTime.Now.ToString() + " " + "AUT: Načtena DPS s číslem " + DPSmainserialnumber + "\r\n");

                treeView1.SelectedNode = null;


                // Node indices follow the order built in InitializeComponent: 0 test firmware, 1
                // test project, 2 peripherals, 3 final firmware, 4 MAC, 5 serial number, 6 label.
                // A failing step calls ShowError, which unchecks every node, so all later steps
                // are skipped.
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
                    TestPeriferiisram(treeView1.Nodes[2]);
                    // The test project is removed right after the peripheral check whatever its
                    // result, so the controller is back at factory defaults before the final
                    // firmware is flashed.
                    Smazaniprojektu();
                    Application.DoEvents();
                }

                if (treeView1.Nodes[3].Checked)
                {
                    if (!NahratFinalRT(treeView1.Nodes[3]))
                    {
                        ShowError("Nepodařilo se nahrát finální RT");
                    }
                    Application.DoEvents();
                }

                if (treeView1.Nodes[4].Checked)
                {
                    setMAC(treeView1.Nodes[4]);
                    Application.DoEvents();
                }

                if (treeView1.Nodes[5].Checked)
                {
                    setSN(treeView1.Nodes[5]);
                    Application.DoEvents();
                }

                // These two run for every board, even after a failure, so the controller is always
                // reset, power cut and the protocol and log uploaded.
                FinalniNastaveni();

                EndTest();

                Application.DoEvents();

                // The label step comes after EndTest, so the protocol already sent to the server
                // does not contain the registration line that CreateLabel appends.
                if (treeView1.Nodes[6].Checked)
                {
                    CreateLabel(FormStart.moduleID, treeView1.Nodes[6]);
                    Application.DoEvents();
                }

                //přejít na další test/skončit
                FormWhatDoNext frmwhatnext = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                frmwhatnext.ShowDialog();

                // The dialog leaves the chosen button in FormStart.returnvalue. Case 1 breaks out
                // of the switch and the while loop starts the next board. Every other value
                // returns, and cases 2 and 3 also close the form.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        //dalsí mdoul
                        break;
                    case 2:
                        //Mechanical part
                        FormStart.work = "mechanical";
                        this.Close();
                        return;
                    case 3:
                        //skončit
                        FormStart.work = "";
                        this.Close();
                        return;
                    case 4:
                        //zůstat
                        FormStart.work = "";
                        return;
                    default:
                        return;
                }
            }
        }

        //konec testu
        private void EndTest()
        {
            // The protocol and log are uploaded first, together with the error flag, and then the
            // result is shown. On success, register 11 of unit 1 is pulsed to 3840 and back to 0
            // twice, 100 ms apart, and a green OK appears. On failure a red ERROR appears and the
            // log is passed to email.SEND with the form name. Any exception is shown in a message
            // box instead of ending the loop.
            try
            {
                //Uložení protokolu
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);

                //Uložení logu
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);

                if (!error)
                {
                    //sipka
                    ModbusMaskWriteFunction(1, 11, 65535, (ushort)(3840));
                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 65535, (ushort)(0));
                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 65535, (ushort)(3840));
                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(1, 11, 65535, (ushort)(0));
                    BtInfo.BackColor = Color.Green;
                    BtInfo.Text = "OK";
                    BtInfo.Visible = true;
                }
                else
                {
                    BtInfo.BackColor = Color.Red;
                    BtInfo.Text = "ERROR";
                    BtInfo.Visible = true;
                    email.SEND(this.Name, TbLog.Text);
                }

                MODBUS.Close();

                TbLog.AppendText(System.DateTime.Now.ToString() + ": Remove board... " + "\r\n");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        //Zobraz chybovou hlášku
        private void ShowError(string chyba)
        {
            // Only the first failure of a board does anything; later calls in the same run return
            // at once because error is already true. The first call pulses register 11 three times
            // with 200 ms gaps, offers an error label and writes the message to protocol and log.
            // It then unchecks every step so Test skips the rest, and sets error.
            if (!error)
            {
                //sipka nok
                ModbusMaskWriteFunction(1, 11, 65535, (ushort)(3840));
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 65535, (ushort)(0));
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 65535, (ushort)(3840));
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 65535, (ushort)(0));
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 65535, (ushort)(3840));
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(1, 11, 65535, (ushort)(0));


                FormWhatDoNext frmerror = new FormWhatDoNext(chyba + "\r\n" + "Chcete vytisknout označovací štítek?" + "\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                frmerror.ShowDialog();

                switch (FormStart.returnvalue)
                {
                    case 1:
                        //dalsi radek
                        chyba = chyba.PadRight(130, ' ');
                        string a0 = "ERROR: ";
                        string a1 = chyba.Substring(0, 60);
                        string a2 = chyba.Substring(60, 70);
                        string a3 = FormStart.uzivatelJmeno;
                        string a4 = System.DateTime.Now.ToString();
                        string a5 = DPSmainserialnumber;
                        string a6 = DPSmainserialnumber;
                        string a7 = "ERROR";
                        string a8 = "1";
                        string a9 = FormStart.printerNAME;


                        PrintLabelviamng tisk = new PrintLabelviamng();
                        tisk.Print(a0, a1, a2, a3, a4, a5, a6, a7, a8, a9);
                        break;
                    case 3:
                        break;

                }

                // After a printed label the message is already padded to 130 characters, so this
                // protocol line runs past the 70-column field that Writeprotocol pads to.
                Writeprotocol("ERROR", chyba, "ERROR");
                Writelog("ERROR " + chyba);

                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }

                error = true;
            }
        }

        /// <summary>
        /// Asks the server for the firmware linked to the product and returns true when the reply
        /// has more than one line. The first line is blanked and skipped as a header. Each other
        /// non-empty line is split on semicolons: fields 4, 3, 2 (slashes turned into backslashes)
        /// and 0 fill one row of FormStart.FW, and fields 6, 5 and 0 set DPSname, DPSID and FWID.
        /// With several lines, those fields and slozkaFinalRT keep the values of the last line.
        /// </summary>
        private bool FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";
                int j = 0;
                // One row per reply line after the header, so a three-line reply gives a 2-by-4
                // table. A trailing empty line still counts toward the size but leaves its row
                // unset.
                FormStart.FW = new string[datafromserver.Length - 1, 4];
                foreach (string radka in datafromserver)
                {
                    if (radka != "")
                    {
                        rozdelenaradka = radka.Split(';');
                        FormStart.FW[j, 0] = rozdelenaradka[4];
                        FormStart.FW[j, 1] = rozdelenaradka[3];
                        FormStart.FW[j, 2] = rozdelenaradka[2].Replace("/", @"\");
                        FormStart.FW[j, 3] = rozdelenaradka[0];

                        DPSname = rozdelenaradka[6];
                        DPSID = rozdelenaradka[5];
                        FWID = rozdelenaradka[0];

                        string names = rozdelenaradka[2].Replace("/", @"\");
                        // The folder named in field 2 is listed and its first file becomes the
                        // file to flash. An empty folder makes getfolder[0] throw
                        // IndexOutOfRangeException, which this method does not catch.
                        string[] getfolder = Directory.GetFiles(names);
                        slozkaFinalRT = getfolder[0];

                        Writelog("Nalezený FW #" + j + ": " + slozkaFinalRT);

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
        }

        //modbus cteni
        private void ModbusReadFunction(byte address, ushort register)
        {
            // Reads one holding register into values[0]. Register numbers passed to these helpers
            // start at 1, so 1 is subtracted to get the zero-based address sent on the bus. A
            // failure is only logged.
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);

            if (MODBUS.readerror)
            {
                TbLog.AppendText(System.DateTime.Now.ToString() + ": MODBUS READ ERROR! " + "Address:" + address.ToString() + " Register:" + register.ToString() + " " + "\r\n");
            }
        }


        //modbus zapsani
        private bool ModbusMaskWriteFunction(byte address, ushort register, ushort mask, ushort setvalue)
        {
            // Read-modify-write: the register is read first so that bits outside the mask keep
            // their current value. For example, register 0x1234 with mask 255 and value 0x10 gives
            // (0x1234 & 0xFF00) | 0x10 = 0x1210. The value is OR-ed in as given, so any of its
            // bits outside the mask are set too. Register 0 wraps to address 65535 in the ushort
            // subtraction.
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);

            values[0] &= (ushort)~mask;
            values[0] |= (ushort)setvalue;

            // When the read fails the method returns false before writing, so nothing is written
            // after a failed read; a failed write is logged and returns false as well.
            if (MODBUS.readerror)
            {
                TbLog.AppendText(System.DateTime.Now.ToString() + ": MODBUS WRITE ERROR! " + "Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " " + "\r\n");
                return false;
            }
            else
            {
                MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
                if (MODBUS.writeerror)
                {
                    TbLog.AppendText(System.DateTime.Now.ToString() + ": MODBUS WRITE ERROR! " + "Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " " + "\r\n");
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }


        /// <summary>
        /// Clears registers 24 and 25 of unit 2 completely, since mask 65535 covers every bit.
        /// </summary>
        private void ReadSettings()
        {
            ModbusMaskWriteFunction(2, 24, 65535, (ushort)(0));
            
            ModbusMaskWriteFunction(2, 25, 65535, (ushort)(0));
        }

        /// <summary>
        /// Resets the result button and firmware name, titles the window with the module name and
        /// passes the right-hand panel to findpic.FIND. It then enters Test, which does not return
        /// until the operator ends the loop.
        /// </summary>
        private void Start()
        {
            BtInfo.Visible = false;
            uploadedFW = ""; //nahraty FW

            this.Text = FormStart.moduleNAME;

            //nacteni obrazku
            findpic.FIND("automat", splitContainer5.Panel2, this.Name);

            Test();
        }

        //nacteni slozky a otevreni obrazku
        private void OpenPictures(object sender, EventArgs e)
        {
            // Opens the clicked picture's file with its associated program; senders that are not
            // PictureBox controls are ignored.
            PictureBox picturebox = sender as PictureBox;
            if (picturebox != null)
            {
                System.Diagnostics.Process.Start(picturebox.ImageLocation);
            }
        }

        /// <summary>
        /// Polls the controller statistics every 500 ms until the evaluator reaches the given
        /// state. There is no time or attempt limit, so the call blocks the form until that state
        /// appears. An exception from GetPlcStatistics leaves the loop and reaches the caller.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor)
        {
            PlcStatistics statistics;
            do
            {
                client.GetPlcStatistics(plcAddr, out statistics);
                String value = Convert.ToString(statistics.EvalState);
                // a little sleep so we don't clog communication
                Thread.Sleep(500);
            }
            while (statistics.EvalState != stateToWaitFor);

        }

        /// <summary>
        /// Same polling, but it returns when either state is reached. NahratTestproject uses it so
        /// that a controller whose program is in error also counts as stopped.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)
        {
            PlcStatistics statistics;
            do
            {
                client.GetPlcStatistics(plcAddr, out statistics);
                String value = Convert.ToString(statistics.EvalState);
                // a little sleep so we don't clog communication
                Thread.Sleep(500);
            }
            while (statistics.EvalState != stateToWaitFor && statistics.EvalState != stateToWaitFor2);

        }

        //vytvoreni protokolu
        private void createprotokol()
        {
            // Replaces the protocol text with a fresh header naming the fixture and the tester.
            TbProtokol.Text = "----------------------FUNCTION TEST " + FormStart.kazetaNAME + "----------" + "\r\n";
            TbProtokol.AppendText(System.DateTime.Now.ToString() + " " + "Testoval: " + FormStart.uzivatelJmeno + "\r\n");
        }

        //Zapis do logu
        private void Writelog(string message)
        {
            // Refresh and DoEvents let the log box repaint while a long step is still running on
            // the form's thread. DoEvents also processes other queued messages, including Uptime
            // ticks.
            TbLog.Refresh();
            TbLog.AppendText(System.DateTime.Now.ToString() + ": " + message + "\r\n");
            System.Windows.Forms.Application.DoEvents();
            TbLog.Refresh();
        }

        //Zapis do protokolu
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string vypis = fce + ": " + message;
            // Pads "fce: message" with spaces to 70 characters so the status column lines up in
            // the fixed-width protocol box. For example, "FW" with a 26-character message gives 30
            // characters plus 40 spaces. A text of 70 characters or more gets no padding, because
            // the loop does not run for a zero or negative count.
            int pocet_mezer = 70 - vypis.Length;
            string obsah = vypis;
            for (int i = 0; i < pocet_mezer; i++)
            {
                obsah = obsah + " ";
            }
            TbProtokol.AppendText(System.DateTime.Now.ToString() + " " + obsah + "|" + Status + "|" + "\r\n");
            System.Windows.Forms.Application.DoEvents();
        }

        private static bool ValidateFileName(string name)
        {
            // Accepts only names that start with /d/web/ and whose length minus 3 is under 31,
            // which means at most 33 characters in total. For example, "/d/web/test.bin" has 15
            // characters and 12 < 31, so it is accepted; a name in any other folder is rejected
            // whatever its length.
            if (name.StartsWith("/d/web/"))
                return (name.Length - "/d/".Length < 31);
            else
                return false;
        }


        /// <summary>
        /// Closes out every board: it reconnects and logs in, resets the controller to factory
        /// defaults, waits, and clears the low eight bits of register 9 on unit 1, which the steps
        /// log as cutting power. Failures are logged and passed to ShowError, but every later call
        /// here still runs.
        /// </summary>
        private void FinalniNastaveni()
        {
            try
            {
                // Disconnect is wrapped because the client may not be connected at this point; any
                // exception it throws is ignored.
                client.Disconnect();
            }
            catch
            {

            }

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

            System.Threading.Thread.Sleep(2000);

            //Nastaví plc na defaultní hodnoty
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

            System.Threading.Thread.Sleep(2000);

            Writelog("Odpojení napájení.");
            // Mask 255 with value 0 clears bits 0–7 and keeps bits 8–15, so 0x0F11 becomes 0x0F00.
            ModbusMaskWriteFunction(1, 9, 255, (ushort)(0)); //VYPNU VSE

            Writelog("Konec testu.");
        }

        //vytvoření štítku
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            // Registers the flashed firmware against the board. The request carries the board
            // code, order item, addressID, the fixture from the Kazeta setting, the employee and
            // FWID. The reply's first line must be exactly "OK;" followed by the board code. Only
            // then is the protocol marked as registered and, while printlabel is true, a TESTED
            // label offered. Any other reply is shown and written to the protocol, and no label is
            // offered.
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                TbProtokol.AppendText(System.DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována." + "\r\n");
                if (printlabel)
                {
                    DialogResult dialogtisk = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována." + "\r\n" + " Chcete vytisknout označovací štítek?" + "\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                    if (dialogtisk == DialogResult.Yes)
                    {
                        //dalsi radek
                        string a0 = "Otestovano na: " + FormStart.kazetaNAME;
                        string a1 = "PN: " + FormStart.moduleID + " " + "ADR: " + DPSADDRESS;
                        // Two fixed folder prefixes are removed from the firmware path so only the
                        // remaining part fits on the label line.
                        string a2 = DPSname + "  " + "SN: " + DPSmainserialnumber + " " +"FW: " + uploadedFW.Replace(@"L:\WORK-Elektro\ISO\FW\", "").Replace(@"VYROBA\", "");
                        string a3 = FormStart.uzivatelJmeno;
                        string a4 = System.DateTime.Now.ToString();
                        string a5 = DPSmainserialnumber;
                        string a6 = DPSmainserialnumber;
                        string a7 = "TESTED";
                        string a8 = "1";
                        string a9 = FormStart.printerNAME;

                        PrintLabelviamng tisk = new PrintLabelviamng();
                        tisk.Print(a0, a1, a2, a3, a4, a5, a6, a7, a8, a9);

                        printlabel = true;
                        node.BackColor = Color.LightGreen;
                    }
                    else
                    {
                        node.BackColor = Color.LightGray;
                    }
                }
            }

            else
            {
                MessageBox.Show("Chyba při přiřazení FW k DPS!" + "\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
               TbProtokol.AppendText(System.DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!" + "\r\n" + datafromserver[0] + "\r\n");
            }
        }



        /* Test funkce */

        //nahrání finálního RT
        private bool NahratFinalRT(TreeNode node)
        {
            // Writes 0x10 into the low eight bits of register 9 on unit 1 before anything else.
            // The firmware list is then fetched and the board's availability checked with the
            // server before flashing.
            ModbusMaskWriteFunction(1, 9, 255, (ushort)(0x10));//Nastaveni jen zapin BPS1
            if (FindFWs(FormStart.moduleID))
            {
                // The first line of the availability reply decides the path, checked in this
                // order. error;1, 4, 5 and 6 show a message and return false. error;2 and error;3
                // offer to release the board and continue only when the release reply contains OK.
                // Any other error; goes to ShowError. Everything else, including OK; with the
                // board code, falls through to flashing.
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);


                if (datafromserver[0].Contains("error;1"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n" + " Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }

                if (datafromserver[0].Contains("error;2"))
                {
                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n" + " Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        string[] datafromserver2 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                        TbProtokol.AppendText(System.DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserver2[0] + "\r\n");
                        if (datafromserver2[0].Contains("OK") && datafromserver2[0] != null)
                        {
                        }
                        else
                        {
                            MessageBox.Show("Desku nebylo možné uvolnit k programování!" + "\r\n" + datafromserver2[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            return false;
                        }

                    }
                    else
                    {
                        return false;
                    }
                }

                else if (datafromserver[0].Contains("error;3"))
                {
                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n" + " Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        string[] datafromserver2 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                        TbProtokol.AppendText(System.DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserver[0].Replace("error;", "") + "\r\n");
                        if (datafromserver2[0].Contains("OK"))
                        {
                            //pokracuj dál
                        }
                        else
                        {
                            MessageBox.Show("Desku nebylo možné uvolnit k programování!" + "\r\n" + datafromserver2[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                else if (datafromserver[0].Contains("error;4"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n" + " Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }

                else if (datafromserver[0].Contains("error;5"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n" + " Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }

                else if (datafromserver[0].Contains("error;6"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n" + " Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }

                else if (datafromserver[0].Contains("error;"))
                {
                    ShowError(datafromserver[0].Replace("error;", ""));
                    return false;
                }

                else if (datafromserver[0] == "OK;" + FormStart.qrcode)
                {
                    //continue if is everything fine
                }

                //nahrání RT
                uploadedFW = slozkaFinalRT;

                Writelog("Nahrávání finální RT...");

                // Flashes the file with the program named by the STlinksoftware setting, passing
                // -P, the quoted path and a fixed address. The form waits for the process to exit
                // and treats exit code 0 as success. With UseShellExecute false, the program file
                // is started directly.
                Process externalprocess = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Normal;
                startInfo.FileName = findsetting.FindValueOf("STlinksoftware");
                startInfo.Arguments = " -P \"" + uploadedFW + "\" 0x08000000";
                startInfo.UseShellExecute = false;
                externalprocess.StartInfo = startInfo;
                externalprocess.Start();
                externalprocess.WaitForExit();

                string externalprocessinfo = externalprocess.ExitCode.ToString();

                Writelog("Exitcode: " + externalprocessinfo);
                Writelog("Odpojení napájení.");

                // Power is cut right after flashing, whether or not it succeeded. cmd.exe then
                // runs arp -d to delete cached ARP entries, so later connections resolve the
                // board's address again. That process is not waited on; ten seconds of sleep
                // follow before the exit code is judged.
                ModbusMaskWriteFunction(1, 9, 255, (ushort)(0));
                Process externalprocess2 = new Process();
                ProcessStartInfo startInfo2 = new ProcessStartInfo();
                startInfo2.WindowStyle = ProcessWindowStyle.Normal;
                startInfo2.FileName = "cmd.exe";
                startInfo2.Arguments = "/C arp -d";
                externalprocess2.StartInfo = startInfo2;
                externalprocess2.Start();

                System.Threading.Thread.Sleep(5000);
                Writelog("Vyčištění arp tabulky.");
                System.Threading.Thread.Sleep(5000);

                if (externalprocessinfo == "0")
                {
                    Writelog("Proběhlo nahrání finální RT");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                    Writelog("Odpojení napájení.");

                    ModbusMaskWriteFunction(1, 9, 255, (ushort)(0));
                    return true;
                }
                else
                {
                    Writelog("error: Nepodařilo se nahrát finální RT." + "\n" + "\r" + " error code:" + externalprocessinfo + " -> Opakovat");
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    ShowError("Nepodařilo se nahrát finální RT." + "\n" + "\r" + " error code: " + externalprocessinfo);
                    return false;
                }

            }
            else
            {
                ShowError("Nepodařilo se nahrát finální RT");
                return false;
            }
            

        }

        //nahrání testovacího RT
        private bool NahratTestRT(TreeNode node)
        {
            // Makes up to three attempts. An attempt whose Uptime count stays under 5 power-cycles
            // the board and retries while retry is 0 or 1. Trace: short with retry 0 gives retry
            // 1; short with retry 1 gives retry 2; short with retry 2 is over 1, so ShowError and
            // false. The exit code is checked only after an attempt that lasted long enough.
            int retry = 0;
            string externalprocessinfo;
            while (true)
            {
                programminguptime = 0;
                Uptime.Start();
                // A failed power write is reported as an RS485 communication fault, but the
                // flashing below still runs.
                if(!ModbusMaskWriteFunction(1, 9, 255, (ushort)(0x10)))
                {
                    ShowError("Nekomunikuje testovací deska!" + "\r\n" + " Chyba komunikace RS485." );
                 }
                System.Threading.Thread.Sleep(3000);
                // The test firmware path is read from the server on every attempt: the first reply
                // line is used after every pair of backslashes is collapsed into one.
                datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=69", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                testFW = datafromserver[0].Replace(@"\\", @"\");

                Writelog("Nahrávání testovacího RT..." + testFW);


                Process externalprocess = new Process();
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.WindowStyle = ProcessWindowStyle.Normal;
                startInfo.FileName = findsetting.FindValueOf("STlinksoftware");
                startInfo.Arguments = " -P \"" + testFW + "\" 0x08000000";
                startInfo.UseShellExecute = false;
                externalprocess.StartInfo = startInfo;
                externalprocess.Start();
                // Uptime ticks during the wait, as on Windows, where a wait on the UI thread pumps messages.
                while (!externalprocess.WaitForExit(100)) Application.DoEvents();

                externalprocessinfo = externalprocess.ExitCode.ToString();
                Writelog("Exitcode: " + externalprocessinfo);

                Uptime.Stop();

                // programminguptime counts Uptime ticks between Start and Stop. Ticks arrive
                // through the form's message queue, so they are counted only when messages are
                // pumped, for example by the DoEvents in Writelog.
                if ((programminguptime) >= 5)
                {
                    //Ok pokračuj dál
                    break;
                }
                else
                {
                    if (retry > 1)
                    {
                        Writelog("error: Nepodařilo se nahrát testovací RT." + "\n" + "\r" + " error code:" + externalprocessinfo + " -> Opakovat");
                        node.Checked = false;
                        node.BackColor = Color.Red;
                        ShowError("Nepodařilo se nahrát testovací RT." + "\n" + "\r" + " error code: " + externalprocessinfo);
                        return false;
                    }
                    else
                    {
                        Writelog("Odpojení napájení.");
                        ModbusMaskWriteFunction(1, 9, 255, (ushort)(0));
                        System.Threading.Thread.Sleep(3000);
                        Writelog("Připojení napájení.");
                        // Register 9 is cleared, and three seconds later its low eight bits are
                        // set to 17, which the log reports as power on, before the next attempt.
                        ModbusMaskWriteFunction(1, 9, 255, (ushort)(17));
                        Writelog("Příliš krátké programování! " + programminguptime.ToString() + " s. " + "\r\n" + " - Opakuji!");
                        retry++;
                    }
                    //Opakovat
                }
            }

            Writelog("Odpojení napájení.");

            ModbusMaskWriteFunction(1, 9, 255, (ushort)(0));
            Process externalprocess2 = new Process();
            ProcessStartInfo startInfo2 = new ProcessStartInfo();
            startInfo2.WindowStyle = ProcessWindowStyle.Normal;
            startInfo2.FileName = "cmd.exe";
            startInfo2.Arguments = "/C arp -d";
            externalprocess2.StartInfo = startInfo2;
            externalprocess2.Start();

            System.Threading.Thread.Sleep(5000);
            Writelog("Vyčištění arp tabulky.");
            System.Threading.Thread.Sleep(5000);

            if (externalprocessinfo == "0")
            {
                Writelog("Proběhlo nahrání testovacího RT");
                node.Checked = false;
                node.BackColor = Color.LightGreen;
                return true;
            }
            else
            {
                Writelog("error: Nepodařilo se nahrát testovací RT." + "\n" + "\r" + " error code:" + externalprocessinfo + " -> Opakovat");
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError("Nepodařilo se nahrát testovací RT." + "\n" + "\r" + " error code: " + externalprocessinfo);
                return false;
            }
        }

        //nahrání testovaciho projektu
        private bool NahratTestproject(TreeNode node)
        {
            // Writes 17 into the low byte of register 9, waits eight seconds, then reconnects and
            // logs in. If connecting fails, a ping decides: no reply is reported and returns
            // false, while a reply lets the step go on without a logged-in session.
            Writelog("Připojení napájení.");
            ModbusMaskWriteFunction(1, 9, 255, (ushort)(17));
            System.Threading.Thread.Sleep(8000);

            try
            {
                client.Disconnect();
            }
            catch
            {

            }

            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Ping ping = new Ping();
                PingReply pingstatus;

                pingstatus = ping.Send(findsetting.FindValueOf("BoardIP"));
                Writelog("Test ping 192.168.1.10");
                if (pingstatus.Status != IPStatus.Success)
                {
                    ShowError("Nebylo možné se připojit!" + "\r" + "\n" + "Překontroluj zda je vložena správná deska");
                    return false;
                }
                Writelog("Konec testu ping 192.168.1.10");
            }

            try
            {
                // Stopping fails when the controller holds no project; that is only logged, and
                // the wait below accepts Idle or ProgramError.
                client.StopPlcApplication(plcAddr);
                Writelog("Zastavení chodu projektu.");
            }
            catch
            {
                Writelog("Nepodařilo se zastavení chodu projektu nebo neobsahuje žádný projekt.");
            }

            WaitForState(client, plcAddr, EvaluatorState.Idle, EvaluatorState.ProgramError);

            // The project file named by the TestProjectEXTRAM setting is streamed to /sys/sexm
            // with its length and the current UTC time, and the using block closes the file once
            // SendData returns. A missing file throws FileNotFoundException, which is not caught
            // here.
            using (var imageStream = new FileStream(findsetting.FindValueOf("TestProjectEXTRAM"), FileMode.Open))
            {
                client.SendData(plcAddr, imageStream, "/sys/sexm", (uint)imageStream.Length, DateTime.UtcNow, CancellationToken.None);
            }

            System.Threading.Thread.Sleep(500);
            Writelog("Proběhlo nahrání projektu");
            // The node is marked done as soon as the upload returns, before the image is accepted
            // and the project started.
            node.Checked = false;
            node.BackColor = Color.LightGreen;
            try
            {
                // After the upload the calls follow a fixed order: accept the image, wait for
                // Idle, start in normal mode, wait for Running, then create the boot project. Only
                // AcceptNewImage has its exceptions swallowed; the later calls are not wrapped.
                client.AcceptNewImage(plcAddr, false, true);
            }
            catch
            {

            }

            WaitForState(client, plcAddr, EvaluatorState.Idle);

            System.Threading.Thread.Sleep(500);
            client.StartPlcApplication(plcAddr, RunMode.Normal, false, false);

            WaitForState(client, plcAddr, EvaluatorState.Running);
            Writelog("Start projektu.");

            client.CreateBootProject(plcAddr, 0);

            return true;

        }
        
        //testování periferií
        private bool TestPeriferiisram(TreeNode node)
        {
            // Waits for the test project to be Running, then listens on COM1 at 9600 baud, 8 data
            // bits, no parity, one stop bit, and compares the received bytes with fixed hex
            // frames.
            WaitForState(client, plcAddr, EvaluatorState.Running);

            Writelog("Probíhá testování desky...");
           
            string cteno = "";
            int odpoved;
         
            string hexa;
            int pocitadlo = 0;
            SerialPort spt = new SerialPort();
            // The Modbus master stays closed while listening and is reopened at MasterBaudrate
            // on every return path.
            MODBUS.Close();

            if (!spt.IsOpen)
            {
                try
                {
                    spt.PortName = "COM1";
                    spt.BaudRate = 9600;
                    spt.DataBits = 8;
                    spt.Parity = Parity.None;
                    spt.StopBits = StopBits.One;
                    spt.WriteBufferSize = 30000;
                    spt.Close();
                    spt.Open();
                    spt.DiscardOutBuffer();
                    spt.DiscardInBuffer();
                    // Each ReadByte waits up to 12 seconds; a timeout throws and ends the capture
                    // loop below.
                    spt.ReadTimeout = 12000;
                }
                catch { Writelog("Nedošlo ke sledovani " + findsetting.FindValueOf("MasterPort")); MODBUS.Open(findsetting.FindValueOf("MasterPort"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One); node.Checked = false; node.BackColor = Color.Red; ShowError("Nefungují periferie."); return false; }
            }
            else
            {
                spt.Close();
                spt.Open();
            }
            // Whatever arrived right after opening is read and dropped, and the capture starts
            // after a further five seconds.
            string tmp = spt.ReadExisting();


            cteno = "";
            pocitadlo = 0;
            System.Threading.Thread.Sleep(5000);
            
            // Every byte becomes two uppercase hex digits appended to cteno, so a received 0x0A
            // adds "0A". The loop stops when the success frame appears, when a read throws, or
            // after the 401st byte. With 50 ms of sleep per byte, a full run takes at least 20
            // seconds.
            do
            {
                pocitadlo++;
                System.Threading.Thread.Sleep(50);
                try
                {
                    odpoved = spt.ReadByte();
                    hexa = string.Format("{0:X2}", odpoved);
                    cteno = cteno + hexa;
                }
                catch
                {
                    break;
                }

                if (pocitadlo > 400)
                {//chyba
                    Writelog("Vypršel čas naslouchání na sběrnici.");
                    break;
                }
            }
            while (cteno.IndexOf("01030A000300004E204E204E209CF5", 0) <= -1);

            string protokol = "";
            spt.Close();

            // Success needs the exact success frame anywhere in the capture. Otherwise the known
            // failure frames are checked by separate ifs, so several can match and log, but only
            // the first ShowError call shows a dialog.
            if (cteno.IndexOf("01030A000300004E204E204E209CF5", 0) > -1)
            {
                Writelog("Deska funguje správně");
                protokol += "Deska funguje správně\r\n";
                MODBUS.Open(findsetting.FindValueOf("MasterPort"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);//otevreni modbusu
                node.Checked = false;
                node.BackColor = Color.LightGreen;
                return true;
            }
            else
            {
                // The inner frames are looked at only when this outer frame was seen; they decide
                // which outputs are logged as not working, and the final else logs only DO.
                if (cteno.IndexOf("01030A000000004E204E204E208805", 0) > -1)
                {
                    if (cteno.IndexOf("011000080003060015000000006AA9", 0) > -1)
                    {
                        Writelog("nefunguje AI nebo AO");
                        Writelog("nefunguje DO");

                        node.Checked = false;
                        node.BackColor = Color.Red;
                        ShowError("Nefungují periferie.");
                    }
                    else if (cteno.IndexOf("011000080003060019000000007AA8", 0) > -1)
                    {
                        Writelog("nefunguje DI");
                        Writelog("nefunguje DO");

                        node.Checked = false;
                        node.BackColor = Color.Red;
                        ShowError("Nefungují periferie.");
                    }
                    else if (cteno.IndexOf("011000080003060011000000009B69", 0) > -1)
                    {
                        Writelog("nefunguje DO");
                        Writelog("nefunguje DI");
                        Writelog("nefunguje AO a AI");

                        node.Checked = false;
                        node.BackColor = Color.Red;
                        ShowError("Nefungují periferie.");
                    }
                    else
                    {
                        Writelog("nefunguje DO");

                        node.Checked = false;
                        node.BackColor = Color.Red;
                        ShowError("Nefungují periferie.");
                    }
                }

                if (cteno.IndexOf("01030A000200004E204E204E209165", 0) > -1)
                {
                    Writelog("nefunguje AI nebo AO");

                    node.Checked = false;
                    node.BackColor = Color.Red;
                    ShowError("Nefungují periferie.");
                }

                if (cteno.IndexOf("01030A000100004E204E204E208595", 0) > -1)
                {
                    Writelog(" nefunguje DI8");
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    ShowError("Nefungují periferie.");
                }

                // cteno holds two characters per byte, so fewer than 40 characters means fewer
                // than 20 bytes were received.
                if (cteno.Length < 40)
                {
                    Writelog(" komunikace RS485 nefunguje");
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    ShowError("Nefungují periferie.");
                }

                // Any capture without the success frame returns false, even when none of the known
                // failure frames matched.
                MODBUS.Open(findsetting.FindValueOf("MasterPort"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);//otevreni modbusu
                return false;
            }

        }

        //nastavení MAC adresy
        private bool setMAC(TreeNode node)
        {
            // mac is cleared first, so only the server record or a new allocation can set it for
            // this board.
            mac = "";

            Writelog("Připojení napájení.");
            ModbusMaskWriteFunction(1, 9, 255, (ushort)(17));
            // Writes 17 into the low byte of register 9 and waits 18 seconds before reconnecting.
            System.Threading.Thread.Sleep(18000);

            try
            {
                try
                {
                    client.Disconnect();
                }
                catch
                {

                }

                System.Threading.Thread.Sleep(1000);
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
                    return false;
                }

                // The shared client's timeouts are raised to 45 seconds and stay so for later
                // steps; the second Login already runs with them.
                TimeSpan mtimout = new TimeSpan(0, 0, 0, 45);
                client.ChangeTimeouts(mtimout, mtimout);

                client.Login(plcAddr, "admin", "rw", "", 10);

                //Nejdříve ověřím jesli neexistuje v databázi
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                rozdelenaradka = datafromserver[1].Split(';');
                if (rozdelenaradka.Length == 8)
                {
                    if (rozdelenaradka[7] != "")
                    {
                        string[] macsn = rozdelenaradka[7].Split('~');
                        mac = macsn[0];
                        Writelog("DPS: " + DPSmainserialnumber + " Již obsahuje MAC adresu: " + mac);
                    }
                }

                // Without a stored MAC the server allocates one, and its whole reply text becomes
                // mac.
                if (mac == "")
                {
                    string adrez = "galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_vyrobku=" + FormStart.moduleID;
                    mac = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_vyrobku=" + FormStart.moduleID, "");
                    Writelog(" Pro DPS: " + DPSmainserialnumber + " byla vygenerována nová mac adresa: " + mac);
                }

                // The MAC text is parsed as hexadecimal without a 0x prefix, so "1A2B" gives 6699.
                // Any other character, including surrounding whitespace, or more than 16 digits
                // throws, and the step fails.
                client.SetMacAddress(plcAddr, ulong.Parse(mac, System.Globalization.NumberStyles.AllowHexSpecifier));
                Writelog("Proběhlo nastavení mac adresy: " + mac);
                node.Checked = false;
                node.BackColor = Color.LightGreen;
                return true;
            }
            catch(Exception e)
            {
                Writelog("Nepodařilo se nastavit MAC adresu." + "\r\n" + e.ToString());
                ShowError("Nepodařilo se nastavit MAC adresu.");
                node.Checked = false;
                node.BackColor = Color.Red;
                return false;
            }

        }

        //nastavení sériového čísla
        private bool setSN(TreeNode node)
        {
            // Looks up the serial number for mac in a table file, writes it to the board over
            // HTTP, power-cycles the board and reads it back to verify it.
            sn = "";

            Writelog("Připojení napájení.");
            ModbusMaskWriteFunction(1, 9, 255, (ushort)(17));
            System.Threading.Thread.Sleep(8000);

            try
            {
                //Načti si seznam všech SN
                string snnlist = @"L:\WORK-Elektro\ISO\VYROBKY\1000\PN1747\PN1747_SNtable\GalsanixMACtoSN.txt";
                StreamReader sr = new StreamReader(snnlist);
                string radek = sr.ReadLine();
                int pocitadlo = 0;

                // Each line is "key;serial". A line matches when its first field contains mac,
                // compared in lower case, and a later match overwrites an earlier one, so the last
                // matching line wins. pocitadlo only counts lines.
                while (radek != null)
                {
                    string[] rozdelenaradka2 = radek.Split(';');
                    if (rozdelenaradka2[0].ToLower().Contains(mac.ToLower()))
                    {
                        sn = rozdelenaradka2[1];
                        Writelog("Nalezeno : " + mac + " =>" + sn);
                    }
                    radek = sr.ReadLine();
                    pocitadlo++;
                }

                sr.Close();

                if (sn == "")
                {
                    Writelog("Nepodařilo se najít SN v " + snnlist);
                    ShowError("Nepodařilo se najít SN v " + snnlist);
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    return false;
                }

                Writelog("Nastavení SN: " + sn);


                // The serial number is sent to the board's snconfig.cgi as the sn query value; the
                // response body is only logged, not checked.
                string cmd = "http://" + findsetting.FindValueOf("BoardIP") + "/snconfig.cgi?sn=" + sn;
                Writelog("Nastavovací příkaz : " + cmd);

                //Nastavím nove sn
                string responseFromServer;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(cmd);
                using (HttpWebResponse response1 = (HttpWebResponse)request.GetResponse())
                using (Stream dataStream3 = response1.GetResponseStream())
                using (StreamReader reader = new StreamReader(dataStream3, Encoding.UTF8))
                {
                    responseFromServer = reader.ReadToEnd();
                    Writelog("Nastavení SN - Response :" + responseFromServer);
                }

                // Power is off for two seconds and back on, and five seconds later the value is
                // read back with read=1, so the check sees what the board kept across a restart.
                Writelog("Odpojení napájení.");
                ModbusMaskWriteFunction(1, 9, 255, (ushort)(0));
                System.Threading.Thread.Sleep(2000);
                Writelog("Připojení napájení.");
                ModbusMaskWriteFunction(1, 9, 255, (ushort)(17));
                System.Threading.Thread.Sleep(5000);
                ////Načti sn z výrobku
                cmd = "http://" + findsetting.FindValueOf("BoardIP") + "/snconfig.cgi?read=1";
                Writelog("Nastavovací příkaz : " + cmd);
                request = (HttpWebRequest)WebRequest.Create(cmd);
                using (HttpWebResponse response1 = (HttpWebResponse)request.GetResponse())
                using (Stream dataStream3 = response1.GetResponseStream())
                using (StreamReader reader = new StreamReader(dataStream3, Encoding.UTF8))
                {
                    responseFromServer = reader.ReadToEnd();
                    Writelog("Nastavení SN - Response :" + responseFromServer);
                    //MAC=0004604C2DEA,VALID=0,SN=2
                    string[] macsn = responseFromServer.Split(',');
                    // The read-back reply is split on commas, and its third field must contain the
                    // serial number in lowercase hex: sn "255" becomes "ff", so "SN=ff" passes,
                    // and the sample reply with SN=2 matches sn "2". Fewer than three fields or a
                    // non-numeric sn throws, and the catch fails the step.
                    string hex05 = Convert.ToString(Convert.ToInt64(sn, 10), 16).ToLower();
                    Writelog(hex05 + "-" + macsn[2]);
                    if (macsn[2].Contains(hex05))
                    {
                        Writelog("SN bylo ověřeno!");

                        node.Checked = false;
                        node.BackColor = Color.LightGreen;
                        return true;
                    }
                    else
                    {
                        Writelog("SN nebylo ověřeno!");
                        ShowError("Nepodařilo se nastavit SN.");
                        node.Checked = false;
                        node.BackColor = Color.Red;
                        return false;
                    }


                }
            }
            catch (Exception e)
            {
                Writelog("Nepodařilo se nastavit SN.");
                ShowError("Nepodařilo se nastavit SN." + e);
                node.Checked = false;
                node.BackColor = Color.Red;
                return false;
            }

        }

        /// <summary>
        /// Removes the test project after the peripheral check. It reconnects and logs in, stops
        /// the application after a three-second pause (sleeping five more after a failed stop), and
        /// waits without a limit for Idle. It then resets to factory defaults and cuts power.
        /// A failed connect or login ends it there through ShowError (FinalniNastaveni, which
        /// Test runs for every board, still cuts power); after a failed reset every later call
        /// still runs.
        /// </summary>
        private void Smazaniprojektu()
        {
            try
            {
                client.Disconnect();
            }
            catch
            {

            }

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
                System.Threading.Thread.Sleep(3000);
                client.StopPlcApplication(plcAddr);
                Writelog("Zastavení chodu projektu");
            }
            catch
            {
                Writelog("Nepodařilo se zastavení chodu projektu.");
                System.Threading.Thread.Sleep(5000);
            }

            WaitForState(client, plcAddr, EvaluatorState.Idle);

            //Smazat projekt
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

            //Odpojím napájení PSU
            Writelog("Odpojení napájení.");
            ModbusMaskWriteFunction(1, 9, 255, (ushort)(0)); //VYPNU VSE

            System.Threading.Thread.Sleep(2000);
        }

        /// <summary>
        /// Runs on the form's thread, so the increment needs no locking; it only happens while
        /// NahratTestRT has the timer started.
        /// </summary>
        private void Uptime_Tick(object sender, EventArgs e)
        {
            programminguptime++;
        }

        /// <summary>
        /// Disposes the designer container, which owns the Uptime timer, before the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: the step tree with all seven nodes checked at top left, the OK/ERROR
        /// button at top right, the log at bottom left and the protocol at bottom right. The node
        /// order here is what Test indexes as Nodes[0] to Nodes[6], so reordering the nodes changes
        /// which step runs. The Uptime interval of 1000 ms and the Load and FormClosed handlers are
        /// wired here too.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Nahrání testovacího RT ");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Nahrání testovacího projektu");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Testování periferií");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Nahrání finálního RT");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Nastavení MAC adresy");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Nastavení SN");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Create label");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormD1_uSTM_FM100));
            this.TbLog = new System.Windows.Forms.TextBox();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.TbProtokol = new System.Windows.Forms.TextBox();
            this.splitContainer4 = new System.Windows.Forms.SplitContainer();
            this.splitContainer5 = new System.Windows.Forms.SplitContainer();
            this.BtInfo = new System.Windows.Forms.Button();
            this.splitContainer6 = new System.Windows.Forms.SplitContainer();
            this.Uptime = new System.Windows.Forms.Timer(this.components);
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
            treeNode4.Name = "Node0";
            treeNode4.Text = "Nahrání finálního RT";
            treeNode5.Checked = true;
            treeNode5.Name = "Node2";
            treeNode5.Text = "Nastavení MAC adresy";
            treeNode6.Checked = true;
            treeNode6.Name = "Node1";
            treeNode6.Text = "Nastavení SN";
            treeNode7.Checked = true;
            treeNode7.Name = "Node2";
            treeNode7.Text = "Create label";
            this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode4,
            treeNode5,
            treeNode6,
            treeNode7});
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
            this.splitContainer4.Panel1.Controls.Add(this.splitContainer5);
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
            this.splitContainer5.Panel1.Controls.Add(this.treeView1);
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
            this.splitContainer6.Panel1.Controls.Add(this.TbLog);
            this.splitContainer6.Panel2.Controls.Add(this.TbProtokol);
            this.splitContainer6.Size = new System.Drawing.Size(784, 213);
            this.splitContainer6.SplitterDistance = 366;
            this.splitContainer6.TabIndex = 0;
            // 
            // Uptime
            // 
            this.Uptime.Interval = 1000;
            this.Uptime.Tick += new System.EventHandler(this.Uptime_Tick);
            // 
            // FormD1_uSTM_FM100
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormD1_uSTM_FM100";
            this.Text = "PLC_FM100";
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
    }
}
