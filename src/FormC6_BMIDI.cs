/*
 * Runs the whole production test for one board after another from this window. Start loops once
 * per board: it reads the serial, lets Findperiferie pick one or two Modbus links, powers channel
 * 1 of the lab supply and waits on register 38 of unit 3 before calling Test. Test runs the
 * checked treeView1 nodes in index order; each step colours its node and unchecks it. The first
 * failure goes through ShowError, which sets the shared error flag and unchecks every node, so all
 * later steps are skipped. Evidence and EndTest always run last, to record the result and wait for
 * the board's removal.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Diagnostics;
using System.Windows.Forms;
using RIGOL;
using Modbus_Poll_CS;
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;
namespace AutoTester3
{
    public partial class FormC6_BMIDI : Form
    {
        #region SET PARAMETERS(PROGRAM,SERVER AND PAYMENT)

        #region PROGRAM

        /// <summary>
        /// Used only in EndTest, which mails the log text when the run ended with error set.
        /// </summary>
        SendEmail email = new SendEmail();
        /// <summary>
        /// Used once in Start to fill the right-hand panel above the tree from the "automat"
        /// picture set.
        /// </summary>
        FindPicture findpic = new FindPicture();
        /// <summary>
        /// Key lookup for station settings: supply address, COM ports and baud rates, the fixture
        /// id sent by Evidence, and the programmer ports and adapters.
        /// </summary>
        FindSettings findsetting = new FindSettings();
        /// <summary>
        /// Lab supply driver. Channel 1 powers the board at 24 V and 1 A. Channel 2 is the
        /// adjustable source for the 10 V and 20 mA calibrations. StartTestRigol connects it for
        /// each board and EndTest closes it.
        /// </summary>
        private RIGOL_DP8xx RIGOL_DP832A = new RIGOL_DP8xx();
        #endregion
        #region SERVER
        /// <summary>
        /// Talks to units 3 and 2, whose writes the log messages describe as calibrator, power,
        /// programmer and communication switching. Going by how the calls pair their arguments,
        /// MaskWriteFunction(unit, register, mask, value) changes only the mask bits, e.g. (0x10,
        /// 0x10) sets a selection and (0x10, 0) releases it. WriteFunction replaces the whole
        /// register. Callers check the readerror and writeerror flags after a call.
        /// </summary>
        private Modbus_Poll_CS.modbus MODBUS = new modbus();
        /// <summary>
        /// Talks to unit 1, the board under test. In RS485 mode Findperiferie points this field at
        /// the same object as MODBUS, so from then on both names share one port and one set of
        /// error flags.
        /// </summary>
        private Modbus_Poll_CS.modbus MODBUSUART = new modbus();
        /// <summary>
        /// SEND returns the server's raw text reply. Every caller splits it on line breaks and
        /// treats the first line as the status.
        /// </summary>
        SendDataToServer SERVER = new SendDataToServer();
        #endregion
        #region PAYMENT
        /// <summary>
        /// Sticky failure flag for the current board. Test resets it, and only ShowError sets it.
        /// It gates ShowError's own actions, Evidence, JumperOn and the failure mail.
        /// </summary>
        private bool error = false;
        /// <summary>
        /// Unpadded serial taken from the scan dialog. It goes into every server query, the log
        /// file and the labels.
        /// </summary>
        private string DPSmainserialnumber;
        /// <summary>
        /// Shared one-element buffer for every Modbus read. Each read overwrites values[0], so a
        /// result must be checked before the next read.
        /// </summary>
        private ushort[] values = new ushort[1];
        /// <summary>
        /// Address record id that Evidence sends. SetAddress is its only writer: "0" for the
        /// default address, otherwise the id the server returns.
        /// </summary>
        private string ADDRESSID = "0";
        private string uploadedFWfile;

        #endregion

        #endregion

        #region VARIABLE
        private string DPSname;
        /// <summary>
        /// Address text that SetAddress sets ("default" or the server value). Evidence prints it on
        /// the label.
        /// </summary>
        private string DPSADDRESS;
        /// <summary>
        /// Comma-separated list of firmware paths. UploadChip appends one entry per successful
        /// upload when asked to record it, and Evidence puts it into the label text.
        /// </summary>
        private string FWNAME;
        /// <summary>
        /// Comma-separated firmware ids that Evidence sends to the server. Start clears it for each
        /// board. After two recorded uploads with ids 57 and 61 it reads "57,61,".
        /// </summary>
        private string FWID;
        /// <summary>
        /// Stays true until the operator declines a label in Evidence, or the label dialog returns
        /// any result other than the print button. From then on no later board in this window gets
        /// the label prompt, because only a printed label sets it back to true.
        /// </summary>
        bool printlabel = true;
        /// <summary>
        /// Filled by CH1_ReadPower. MinPowerTest reads it twice and uses the difference.
        /// </summary>
        private double power = 0;
        /// <summary>
        /// Pause between the board-side calibration writes. Each calibration resets it to 2000 ms
        /// and adds 1000 ms per retry.
        /// </summary>
        private int calibtime = 2000;
        /// <summary>
        /// Settle time after switching the calibrator. Each calibration resets it to 3000 ms and
        /// adds 1000 ms per retry. TESTAI2AI8, TestDODI and TestAO reuse whatever value the last
        /// calibration left, e.g. 6000 ms after three retries.
        /// </summary>
        private int setcalibtime = 3000;
        /// <summary>
        /// Tolerance for TestAO in raw counts. Dividing by 1000 turns 150 counts into 0.150 V.
        /// </summary>
        private int AO_mistake = 150;
        /// <summary>
        /// Firmware label that UploadFWMainTest passes to UploadChip: "U1a" on the two-port setup,
        /// "U1" on RS485. Findperiferie sets it for each board.
        /// </summary>
        private string testfw;
        /// <summary>
        /// Whether the test-firmware upload adds its id and name to FWID and FWNAME. It is true
        /// only in RS485 mode, where no final-firmware step follows.
        /// </summary>
        private bool addfw;
        /// <summary>
        /// Shared reply buffer that many methods overwrite. Read it right after the SEND that
        /// filled it.
        /// </summary>
        private string[] datafromserver;
        /// <summary>
        /// Shared buffer for the semicolon-split fields of one reply line. Like datafromserver, it
        /// is overwritten freely.
        /// </summary>
        private string[] rozdelenaradka;
        #endregion

        #region METHOD
        public FormC6_BMIDI()
        {
            InitializeComponent();
        }

        #region START
        /// <summary>
        /// The whole station loop runs inside the Load handler, kept responsive by modal dialogs
        /// and DoEvents. Load returns only once Start leaves its loop.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }

        private delegate void BarCodeEnd();
        /// <summary>
        /// Marshals the end of a barcode scan back to the window's thread through Invoke.
        /// BarCodeReadEnd subscribes it again whenever a rescan is needed.
        /// </summary>
        private void frmBarCode_FormClosed(object sender, System.EventArgs e)
        {
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }
        /// <summary>
        /// Only the MODBUS port is closed here. In RS485 mode that is also the object MODBUSUART
        /// refers to.
        /// </summary>
        void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUS.Close();
        }
        /// <summary>
        /// Takes a finished barcode scan: a six-character serial gets a protocol header and a
        /// per-serial text file, and any other length asks for a rescan.
        /// </summary>
        void BarCodeReadEnd()
        {
           
            // The non-short-circuit & evaluates both comparisons. That is harmless here, since
            // string equality against null does not throw.
            if (FormStart.barcode != "" & FormStart.barcode != null)
            {

                if (FormStart.barcode.Length == 6)
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Serial number: " + FormStart.barcode.ToString() + " \r\n");
                    // Keeps the current protocol text, writes the module, serial and date header,
                    // then appends the kept text, so the header ends up on top.
                    string zdroj = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tR560  \r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(zdroj);
                    // Newest record first: the current protocol, a separator line, then the file's
                    // previous contents. The reader is finished before the writer opens the same
                    // path for overwriting.
                    try
                    {
                        string filepath = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StringBuilder sb = new StringBuilder();
                        using (StreamReader reader = new StreamReader(filepath))
                        {
                            sb.AppendLine(TbProtokol.Text); //your new string
                            sb.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            sb.Append(reader.ReadToEnd()); //append original text
                            reader.Close();
                        }
                        using (StreamWriter writer = new StreamWriter(filepath))
                        {
                            writer.Write(sb.ToString());//write the new string with old text
                        }
                    }
                    catch
                    {
                        // Reached when the per-serial file cannot be read, typically because it
                        // does not exist yet, or when the rewrite fails. Either way the file is
                        // recreated with only the current protocol.
                        string filepath = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StreamWriter w = new StreamWriter(filepath);
                        w.WriteLine(TbProtokol.Text);
                        w.Close();
                    }
                }
                else
                {
                    // A serial of the wrong length opens a new six-character scan form. Its close
                    // handler calls back into this method, so the check repeats until the length
                    // is right.
                    string message = "Rescan barcode! ";
                    string caption = "Rescan barcode!";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result;
                    result = MessageBox.Show(message, caption, buttons);
                    FormBarCode formBarcode = new FormBarCode(6);
                    formBarcode.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);
                    formBarcode.Show();
                }
            }
        }
        #endregion

        #region Start
        private void Start()
        {
            // Counts failed attempts across both retry causes, a supply that cannot be reached and
            // an empty serial. Failures one and two start the loop over; the third reaches Close.
            int qrnumber = 0;
            try
            {
                this.Text = FormStart.moduleNAME;
                findpic.FIND("automat", splitContainer5.Panel2, this.Name);
                // One pass per board. The pass ends either with continue, when the operator
                // chooses the next board, or with the break at the bottom.
                while (true)
                {
                    // Per-board reset: firmware ids, the work marker and fresh protocol and log
                    // boxes. ADDRESSID and printlabel are not reset here.
                    FWID = "";
                    FWNAME = "";
                    FormStart.work = "";
                    SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

                    // Cleared before the modal dialog so that a cancelled scan cannot reuse the
                    // previous board's serial.
                    FormStart.qrcode = null;
                    FormQRCode qrcode = new FormQRCode("Načti DPS");
                    qrcode.ShowDialog();
                    DPSmainserialnumber = FormStart.qrcode ?? "";
                    // PadLeft only affects the logged text, e.g. "4521" is logged as "004521". The
                    // field keeps the unpadded value used in server queries.
                    Writelog("Načtena základní DPS s číslem " + DPSmainserialnumber.PadLeft(6, '0'));
                    Writeprotocol("AUT", "Načtena základní DPS s číslem " + DPSmainserialnumber.PadLeft(6, '0'), "OK");

                    // Runs before the supply is switched on: it checks and greys every node and
                    // opens the Modbus link or links the steps need.
                    Findperiferie();

                    #region SET TEST POWER SOURCE
                    // The instance is not used after construction.
                    KillProcess killprocess = new KillProcess("qbp");
                    // StartTestRigol leaves both channels off at 24 V and 1 A. Channel 1 is then
                    // set again and switched on, followed by a one-second settle.
                    if (!StartTestRigol())
                    {
                        if (qrnumber < 2)
                        {
                            qrnumber++;
                            continue;
                        }
                        else { Close(); return; }
                    }
                    RIGOL_DP832A.CH1_SetVoltage(24);
                    RIGOL_DP832A.CH1_SetCurrent(1);
                    RIGOL_DP832A.CH1_Set_ON();
                    System.Threading.Thread.Sleep(1000);
                    #endregion

                    #region Start_test

                    // With | all three tests run. "000000" counts as no scan, the same as empty,
                    // and uses up one of the retries.
                    if (DPSmainserialnumber == "" | DPSmainserialnumber == null | DPSmainserialnumber == "000000")
                    {
                        if (qrnumber < 2)
                        {
                            qrnumber++;
                            continue;
                        }
                        else { Close(); return; }
                    }
                    else
                    {
                        //erase done
                        FormWhatDoNext whatdonext = new FormWhatDoNext("Vložte DPS.",
                                                                   "",
                                                                   "",
                                                                   "",
                                                                   "",
                                                                   Color.LightGray,
                                                                   Color.LightGray,
                                                                   Color.LightGray,
                                                                   Color.Salmon,
                                                                   Color.Yellow,
                                                                   "");
                        // Shown non-modally so the polling loop can run. It waits until register
                        // 38 of unit 3 reads 100 or less. EndTest waits for the opposite, 100 or
                        // more, before taking the next board.
                        whatdonext.Show();
                        MODBUS.ReadFunction(3, 38, TbLog, ref values); //erase done 
                        while (values[0] > 100)
                        {
                            MODBUS.ReadFunction(3, 38, TbLog, ref values);
                            Application.DoEvents();
                            System.Threading.Thread.Sleep(200);
                        }
                        whatdonext.Close();
                        Test();
                    }
                    #endregion
                    // returnvalue holds the pressed button of the last FormWhatDoNext, counted
                    // from 1. After EndTest: 1 means the next board, 3 means close, 4 means stay
                    // open. 2 belongs to an unlabelled button, and that path also closes with the
                    // work marker set. Value 4 falls through to the break and leaves the loop
                    // without closing the window.
                    if (FormStart.returnvalue == 1)
                    {
                        continue;
                    }
                    if (FormStart.returnvalue == 2)
                    {
                        FormStart.work = "mechanical";
                        Close();
                    }
                    if (FormStart.returnvalue == 3)
                    {
                        FormStart.work = "";
                        Close();
                    }
                    if(FormStart.returnvalue == 4)
                    {
                        FormStart.work = "";
                    }
                    break;
                }
            }
            catch (Exception e)
            {
                // Any exception in the loop is only logged, and Start returns. The window stays
                // open with no further board cycle.
                Writelog(e.ToString());
            }
        }


        #endregion


        /// <summary>
        /// Runs one board's steps. Each if reads Checked when it is reached, so ShowError, which
        /// unchecks all nodes, makes every later step skip itself. Evidence and EndTest always run,
        /// whatever is checked.
        /// </summary>
        private void Test()
        {
            // Adds one use to the service counter of the current fixture before any test step.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            // The only reset of the error flag. This is what lets ShowError act again on each new
            // board.
            error = false;
            // The return value is ignored. A wrong board matters only through the ShowError that
            // Vhodnadeska itself may raise, which unchecks everything below.
            Vhodnadeska(FormStart.moduleID);

            // The order matters. Test firmware goes on before the inputs firmware, and the four
            // calibrations come before TESTAI2AI8, which reuses the setcalibtime they leave.
            if (treeView1.Nodes[0].Checked)
            {
                MinPowerTest(treeView1.Nodes[0]);
                Application.DoEvents();
            }

            if (treeView1.Nodes[1].Checked)
            {
                UploadFWMainTest(treeView1.Nodes[1]);
                Application.DoEvents();
            }

            if (treeView1.Nodes[2].Checked)
            {
                UploadFWInputs(treeView1.Nodes[2]);
                Application.DoEvents();
            }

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
                TESTAI2AI8(treeView1.Nodes[7]);
                Application.DoEvents();
            }



            if (treeView1.Nodes[8].Checked)
            {
                TestDODI(treeView1.Nodes[8]);

                Application.DoEvents();
            }

            if (treeView1.Nodes[9].Checked)
            {
                TestAO(treeView1.Nodes[9]);
                Application.DoEvents();
            }

            if (treeView1.Nodes[10].Checked)
            {
                UploadParametrizace(treeView1.Nodes[10]);
                Application.DoEvents();
            }

            // Set after the register list. Evidence later sends the ADDRESSID chosen here.
            if (treeView1.Nodes[11].Checked)
            {
                SetAddress(treeView1.Nodes[11]);
                Application.DoEvents();
            }
            // Checked only in the two-port setup (Findperiferie). It is the upload that records
            // the final firmware in FWID.
            if (treeView1.Nodes[12].Checked)
            {
                UploadFWMain(treeView1.Nodes[12]);
                Application.DoEvents();
            }

            
            // Evidence checks error itself and does nothing after a failure.
            Evidence(FormStart.moduleID);
            Application.DoEvents();

            EndTest();
            Application.DoEvents();
        }


        #region End Test

        /// <summary>
        /// Sends protocol and log, releases the fixture and supply, and waits for the board to be
        /// removed. It then asks how to go on and leaves the answer in FormStart.returnvalue for
        /// Start.
        /// </summary>
        private void EndTest()
        {
            FormWhatDoNext whatdonext;
            try
            {
                // Both texts are sent with the error flag, and mail goes out only on failure. Any
                // exception in this block is shown, and the method still goes on to the removal
                // wait.
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                if (error) // send to administrator
                {
                    email.SEND(this.Name, TbLog.Text);
                }
                // Clears registers 24 and 25 of unit 3. These are the same two writes that
                // UploadFWInputs logs as power disconnection.
                MODBUS.WriteFunction(3, 24, 0, TbLog);
                MODBUS.WriteFunction(3, 25, 0, TbLog);
                // The supply connection is dropped here, and StartTestRigol connects it again for
                // the next board.
                RIGOL_DP832A.Close();
                Writelog("Odeberte desku... ");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            // Same dialog for both outcomes, differing only in text and in the Salmon or
            // LightGreen colour argument.
            if (error)
            {
                whatdonext = new FormWhatDoNext("Odeberte špatnou DPS.",
                                                           "",
                                                           "",
                                                           "",
                                                           "",
                                                           Color.LightGray,
                                                           Color.LightGray,
                                                           Color.LightGray,
                                                           Color.Salmon,
                                                           Color.Salmon,
                                                           "");
                whatdonext.Show();
            }
            else
            {
                whatdonext = new FormWhatDoNext("DPS je otestovaná a funkční.\r\nOdeberte otestovanou DPS z fixtury.",
                                                           "",
                                                           "",
                                                           "",
                                                           "",
                                                           Color.LightGray,
                                                           Color.LightGray,
                                                           Color.LightGray,
                                                           Color.Salmon,
                                                           Color.LightGreen,
                                                           "");
                whatdonext.Show();
            }

            // Polls register 38 every 200 ms until it reads 100 or more, the reverse of the
            // insertion wait in Start. The non-modal dialog is closed only after that.
            MODBUS.ReadFunction(3, 38, TbLog, ref values);
            while (values[0] < 100)
            {
                MODBUS.ReadFunction(3, 38, TbLog, ref values);
                Application.DoEvents();
                System.Threading.Thread.Sleep(200);
            }
            whatdonext.Close();
            // Prompts for the jumper only on a passed board, and only after removal has been
            // detected.
            JumperOn();
            FormWhatDoNext nextwhat = new FormWhatDoNext("Jak chcete pokračovat?",
                                                               "Naprogramovat další",
                                                            "",
                                                               "Zavřít okno",
                                                               "Nezavírat",
                                                               Color.LightGray,
                                                               Color.LightGray,
                                                               Color.LightGray,
                                                               Color.LightGray,
                                                               Color.LightGray,
                                                               ""

                );
            // Modal. The operator's choice stays in FormStart.returnvalue, and Start reads it
            // right after Test returns.
            nextwhat.ShowDialog();
        }
        #endregion
        #region EVENT
        /// <summary>
        /// Handles only the first failure of a board. Later calls do nothing, because error is
        /// already set, so only the first message gets a dialog, label and protocol line.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (!error)
            {
                // Clears register 24 first, which drops the calibrator and channel selections, and
                // then pulses 3840 (0xF00) three times, 200 ms apart. Evidence uses the same value
                // but only twice, 100 ms apart.
                MODBUS.WriteFunction(3, 24, 0, TbLog);
                MODBUS.WriteFunction(3, 29, 3840, TbLog);
                System.Threading.Thread.Sleep(200);
                MODBUS.WriteFunction(3, 29, 0, TbLog);
                System.Threading.Thread.Sleep(200);
                MODBUS.WriteFunction(3, 29, 3840, TbLog);
                System.Threading.Thread.Sleep(200);
                MODBUS.WriteFunction(3, 29, 0, TbLog);
                System.Threading.Thread.Sleep(200);
                MODBUS.WriteFunction(3, 29, 3840, TbLog);
                System.Threading.Thread.Sleep(200);
                MODBUS.WriteFunction(3, 29, 0, TbLog);

                // The first button (returnvalue 1) prints an error label and the third (3) skips
                // it. Any other value also skips it.
                FormWhatDoNext whatdonext = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n",
                                                               "Vytisknout",
                                                               "",
                                                               "Netisknout",
                                                               "",
                                                               Color.LightGray,
                                                               Color.LightGray,
                                                               Color.LightGray,
                                                               Color.LightGray,
                                                               Color.Salmon,
                                                               "");
                whatdonext.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // Padding to 130 characters keeps both Substring calls in range. A
                        // 45-character message gives line1 of 45 characters plus 15 spaces and
                        // line2 of 70 spaces, and anything past 130 characters is cut off. The
                        // padded text is also what goes into the protocol and log below.
                        chyba = chyba.PadRight(130, ' ');
                        string header = "ERROR: ";
                        string line1 = chyba.Substring(0, 60);
                        string line2 = chyba.Substring(60, 70);
                        string user = FormStart.uzivatelJmeno;
                        string date = DateTime.Now.ToString();
                        string barcode = DPSmainserialnumber;
                        string serial = DPSmainserialnumber;
                        string status = "ERROR";
                        string copies = "1";
                        string printer = FormStart.printerNAME;
                        PrintLabelviamng printzebra = new PrintLabelviamng();
                        printzebra.Print(header, line1, line2, user, date, barcode, serial, status, copies, printer);
                        break;
                    case 3:
                        break;
                }

                // Written after the dialog whatever the choice, with "ERROR" as both prefix and
                // status.
                Writeprotocol("ERROR", chyba, "ERROR");
                Writelog("ERROR " + chyba);
                // Unchecking every node is what makes Test skip all remaining steps.
                foreach (TreeNode treeNode in treeView1.Nodes)
                {
                    treeNode.Checked = false;
                }

                error = true;

            }
        }
        /// <summary>
        /// Connects to the supply address from the settings on port 5555 and checks the identity
        /// text for the expected model. It then leaves both channels off, set to 24 V and 1 A, with
        /// 100 ms between commands. Returns false on a wrong identity or any exception, such as a
        /// failed connection, and Start counts that as a retry.
        /// </summary>
        private bool StartTestRigol()
        {
            try
            {
                RIGOL_DP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555, null);
                string RigolIDN =null ;
                RIGOL_DP832A.GetIDN(out RigolIDN);

                if (RigolIDN.Contains("RIGOL TECHNOLOGIES,DP832A"))
                {
                    Writelog("Power source RigolDP832 connected!");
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
        /// Opens the clicked picture's file through the shell. Senders other than a PictureBox are
        /// ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {

            var picture = sender as PictureBox;
            if (picture != null)
            {
                System.Diagnostics.Process.Start(picture.ImageLocation);
            }
        }
        /// <summary>
        /// Appends a timestamped line. DoEvents lets the window repaint during the long
        /// Thread.Sleep pauses that all steps run on the UI thread.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();

            TbLog.Refresh();
        }
        /// <summary>
        /// Pads "fce: message" with spaces to 70 characters so the status columns line up. "DI1 ON:
        /// Test" is 12 characters and gets 58 spaces before "|OK|". Longer texts get no padding,
        /// because the loop runs zero times, and their status shifts right.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string v1 = fce + ": " + message;
            int padding = 70 - v1.Length;
            string help = v1;
            for (int i = 0; i < padding; i++)
            {
                help += " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + help + "|" + Status + "|\r\n");
            Application.DoEvents();
        }
        #region TEST UPLOAD AND SET FW /upload a nastavení fw


        /// <summary>
        /// Final-firmware upload: it reloads the firmware table and asks the server to release the
        /// board, and the first reply line must contain "OK". It then programs every row labelled
        /// with "U1" and records their ids for Evidence. The four-second wait gives the board time
        /// to start before later steps.
        /// </summary>
        private void UploadFWMain(TreeNode node)
        {
            if (FindFWs(FormStart.moduleID))
            {


                string[] fwfordps = SERVER.SEND("midam_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps="
                    + DPSmainserialnumber + "&id_zamestnance="
                    + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("Uvolnit DPS k programování?");
                if ((fwfordps[0]).Contains("OK") & fwfordps[0] != null)
                {
                    Writelog("DPS uvolněna k programování." + fwfordps[0]);
                    System.Threading.Thread.Sleep(1000);
                    UploadChip("U1", node, true);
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
        /// <summary>
        /// Same release handshake as UploadFWMain, but it uses the label and record flag that
        /// Findperiferie chose. Afterwards it clears bit 0 of register 25 on unit 3.
        /// </summary>
        private void UploadFWMainTest(TreeNode node)
        {
            if (FindFWs(FormStart.moduleID))
            {


                string[] fwfordps = SERVER.SEND("midam_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps="
                    + DPSmainserialnumber + "&id_zamestnance="
                    + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("Uvolnit DPS k programování?");
                if ((fwfordps[0]).Contains("OK") & fwfordps[0] != null)
                {
                    Writelog("DPS uvolněna k programování." + fwfordps[0]);
                    System.Threading.Thread.Sleep(1000);
                    UploadChip(testfw, node, addfw);
                    MODBUS.MaskWriteFunction(3, 25, 1, 0, TbLog);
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


        /// <summary>
        /// Programs the inputs processor ("U8") with the programmer adapter switched in through bit
        /// 0x200 of register 24. It then power-cycles the board with INIT held and reconnects
        /// communication. Apart from what UploadChip does, the node is not coloured here.
        /// </summary>
        private void UploadFWInputs(TreeNode node)
        {
            if (FindFWs(FormStart.moduleID))
            {
                #region CONNECT DISCRETE INPUT FOR PROGRAMMING
                MODBUS.MaskWriteFunction(3, 24, 512, 512, TbLog);
                Writelog("Programmer adapter connected to processor Silab.");
                System.Threading.Thread.Sleep(2000);
                #endregion
                UploadChip("U8", node, true);
                #region SET DISCRETE INPUT AND POWER SUPPLY FOR PROGRAMMING


                // Zeroing registers 24 and 25 also drops the adapter bit. The 5 s pause separates
                // power-off from the next power-on.
                Writelog("Power disconnected ... wait for start.");
                MODBUS.WriteFunction(3, 24, 0, TbLog);
                MODBUS.WriteFunction(3, 25, 0, TbLog);
                System.Threading.Thread.Sleep(5000);

                // Full-mask write of 41216 (0xA100), logged as 24 V with INIT. Inicializaceeprom
                // uses the same value. Clearing bit 0x100 ten seconds later leaves 0xA000, logged
                // as INIT off.
                MODBUS.MaskWriteFunction(3, 25, 65535, 41216, TbLog);
                Writelog("Connect on 24 AC with INIT");
                System.Threading.Thread.Sleep(10000);

                MODBUS.MaskWriteFunction(3, 25, 256, 0, TbLog);
                Writelog("INIT shut down. ");
                System.Threading.Thread.Sleep(5000);

                // Bit 256 of unit 1 register 1002 is only logged. Neither outcome fails the step.
                MODBUSUART.ReadFunction(1, 1002, TbLog, ref values);
                if ((values[0] & 256) > 0) Writelog("INIT mode");
                else Writelog("NO INIT mode!");
                System.Threading.Thread.Sleep(10000);
                // Bit 0x400 of register 24 is logged as communication connected. Every later step
                // that talks to unit 1 relies on it.
                MODBUS.MaskWriteFunction(3, 24, 1024, 1024, TbLog);
                Writelog("Communication connected");
                #endregion
                treeView1.Refresh();
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Programs every row of FormStart.FW whose label contains the given text and whose name
        /// contains a processor type's key. The programming method named by that type is called by
        /// reflection. Each break leaves only the processor-type loop, so the outer loop goes on
        /// with the next firmware row. Because the match uses Contains, "U1" also matches a label
        /// such as "U1a".
        /// </summary>
        private void UploadChip(string oznaceninaDPS, TreeNode node, bool addfwid)
        {
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int j = 0; j < FormStart.PROCESORTYPE.GetLength(0); j++)
                {
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[j, 0]))
                    {
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                        {
                            // Second column of the processor table: the name of a public method of
                            // this form that takes the label and returns 1 for success.
                            string function = FormStart.PROCESORTYPE[j, 1];
                            // Without a method name the operator is told to program by hand, and
                            // this row is skipped without setting error.
                            if (function == "")
                            {

                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.",
                                    "POZOR",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Stop,
                                    MessageBoxDefaultButton.Button1);
                                break;
                            }

                            // Without a serial nothing is programmed for this row. Otherwise the
                            // server is asked whether this board may be programmed with the row's
                            // installed-board id.
                            if (DPSmainserialnumber != "" & DPSmainserialnumber != null)
                            {
                                datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps="
                                    + DPSmainserialnumber + "&id_zamestnance="
                                    + FormStart.UzivatelID + "&id_osazene_desky="
                                    + FormStart.FW[i, 5], "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writelog("je_dps_volna_k_programovani" +
                                    " & vyrobni_cislo_dps = " + DPSmainserialnumber +
                                    " & id_zamestnance = " + FormStart.UzivatelID +
                                    " & id_osazene_desky = " + FormStart.FW[i, 5]);
                                Writelog(datafromserver[0]);
                                Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
                                // The server answers "error;" plus a code and text, and Replace
                                // strips only the prefix for display, e.g. "error;2;text" shows as
                                // "2;text". Code 1 stops this row with a message only. Codes 2 and
                                // 3 offer a release, and codes 4, 5, 6 and any other error go to
                                // ShowError. Contains is tested in this order, so a reply starting
                                // "error;1" followed by more digits is handled as code 1.
                                if (datafromserver[0].Contains("error;1"))
                                {
                                    MessageBox.Show(datafromserver[0].Replace("error;", "") +
                                    "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!",
                                    "POZOR",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Stop,
                                    MessageBoxDefaultButton.Button1);
                                    break;
                                }
                                #region UVOLNIT DESKU
                                if (datafromserver[0].Contains("error;2"))
                                {
                                    // Yes sends the release request and programming goes on only
                                    // if its first line contains "OK". No, or a failed release,
                                    // skips this row without setting error.
                                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dialogResult == DialogResult.Yes)
                                    {
                                        string[] releaseresult = SERVER.SEND("midam_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        if (!(releaseresult[0].Contains("OK") & releaseresult[0] != null))
                                        {
                                            Writeprotocol("FW", "Desku nebylo možné uvolnit k programování!\r\n" + releaseresult[0], "ERROR");
                                            MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + releaseresult[0],
                                                "ERROR",
                                                MessageBoxButtons.OK,
                                                MessageBoxIcon.Stop,
                                                MessageBoxDefaultButton.Button1);
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                else if (datafromserver[0].Contains("error;3"))
                                {
                                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dialogResult == DialogResult.Yes)
                                    {
                                        string[] releaseresult = SERVER.SEND("midam_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        if (!releaseresult[0].Contains("OK"))
                                        {
                                            Writeprotocol("FW", "Desku nebylo možné uvolnit k programování!\r\n" + releaseresult[0], "ERROR");
                                            MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + releaseresult[0],
                                                "ERROR",
                                                MessageBoxButtons.OK,
                                                MessageBoxIcon.Stop,
                                                MessageBoxDefaultButton.Button1);
                                            break;
                                        }
                                    }
                                    else
                                    {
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
                                #endregion
                                Writelog("Spuštění programovací fce....");
                                #region Call programming fce
                                // GetMethod with only a name finds public members only, so the
                                // target must stay public. UploadRenesasE1, UploadSILAB,
                                // UploadJLINK and UploadTestJLINK have the needed shape. The
                                // returned object is unboxed to int, and 1 means the upload
                                // worked.
                                Type thisType = this.GetType();
                                MethodInfo theMethod = thisType.GetMethod(function);
                                if ((int)theMethod.Invoke(this, new object[] { oznaceninaDPS }) == 1)
                                {
                                    //FW byl nahrán na DPS
                                    Writeprotocol("FW", FormStart.FW[i, 2].ToString(),"OK");
                                    // Only recorded uploads feed FWID and FWNAME. With id 57 the
                                    // list becomes "57,", and a second row with id 61 makes it
                                    // "57,61,".
                                    if (addfwid)
                                    {
                                        FWID = FWID + FormStart.FW[i, 3] + ",";
                                        FWNAME = FWNAME + FormStart.FW[i, 2] + ",";
                                    } // print FW name
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                }
                                else
                                {
                                    // Programování nebylo OK
                                    Writeprotocol("FW", "FW nebyl nahrán na DPS" + DPSmainserialnumber, "ERROR");
                                    // A failed upload marks the node red and raises ShowError,
                                    // which skips the remaining steps of Test.
                                    node.BackColor = Color.Red; 
                                    node.Checked = false;
                                    ShowError("FW nelze nahrát do DPS" + DPSmainserialnumber);
                                }
                                #endregion
                                break;
                            }
                        }
                    }
                }

            }
        }



        #region EVENT -FIND FW
        /// <summary>
        /// Loads the product's firmware list into FormStart.FW, which UploadChip reads. The first
        /// reply line is a header and is blanked. Each non-empty line is split on ';' and mapped:
        /// field 4 to the label, 3 to the name matched against processor types, 2 to the path with
        /// / turned into \, 0 to the id, 6 to column 4, 5 to the installed-board id.
        /// </summary>
        private bool FindFWs(string moduleid)
        {


            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            // A one-line reply means no firmware. ShowError is raised and false makes the caller
            // skip its upload.
            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";
                int i = 0;
                // One row per non-empty line after the header. A reply of a header and two firmware
                // lines gives a 2×6 table; empty lines are skipped.
                FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 6];
                foreach (string item in datafromserver)
                {
                    if (item != "")
                    {
                        rozdelenaradka = item.Split(';');
                        FormStart.FW[i, 0] = rozdelenaradka[4]; //fw oznaceni
                        FormStart.FW[i, 1] = rozdelenaradka[3]; //Název oznaceni
                        FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\");//Adresa
                        FormStart.FW[i, 3] = rozdelenaradka[0]; //fw_id
                        FormStart.FW[i, 4] = rozdelenaradka[6];
                        FormStart.FW[i, 5] = rozdelenaradka[5]; //id osazene desky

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
        #endregion
        #endregion
        #region TEST CONSUMPTION MIN POWER / minimální spotřeba

        /// <summary>
        /// Measures how much more power channel 1 draws after register 25 of unit 3 is written with
        /// 0x5000. Using the difference leaves out the draw before the write. The step passes only
        /// strictly inside 1.6 to 2.3 W: 0.4 W before and 2.4 W after gives 2.0 W and passes, and a
        /// difference of 2.3 W fails.
        /// </summary>
        private void MinPowerTest(TreeNode node)
        {

            RIGOL_DP832A.CH1_ReadPower(ref power);
            double power1 = power;
            MODBUS.WriteFunction(3, 25, 0x5000, TbLog); //5000 Pulse
            System.Threading.Thread.Sleep(2000);
            RIGOL_DP832A.CH1_ReadPower(ref power);
            double power2 = power - power1;
            if (power2 > 1.6 & power2 < 2.3)
            {
                Writelog("Min power(24V DC):  " + power2.ToString() + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + power2.ToString() + "W","OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writeprotocol("PWR", "Min power (24V DC): " + power2.ToString() + "W","ERROR");

                ShowError("Min power (24V DC):  " + power2.ToString() + "W \t\t|BAD|");
                node.BackColor = Color.Red;
                node.Checked = false;
            }

        }

        #endregion
        #region TEST AI

        /// <summary>
        /// Calibrates AI1 in the 0–1600 Ohm range. It measures zero at 0 Ohm and span at 1600 Ohm,
        /// then reads at 800 Ohm. A reading outside tolerance repeats the whole sequence with
        /// longer pauses, up to four passes in all.
        /// </summary>
        private void Calibration1600OhmAI(TreeNode node)
        {
            // Allows three retries. attempt goes 0 to 3, and the fourth failed pass reaches
            // attempt >= trying and leaves the loop.
            int trying = 3;
            int attempt = 0;
            bool passed = false;
            double rozdil;
            string vlozenarozdilstring;
            calibtime = 2000;
            setcalibtime = 3000;
            while (true)
            {
                //**************** AI 1 ***************
                MODBUSUART.WriteFunction(1, 0x44e, 0x3333, TbLog); //HIH
                MODBUSUART.WriteFunction(1, 0x44f, 0x3333, TbLog); //LIH

                Writelog("AI1-AI8 range 0-1600 Ohm  ");

                // Bit 1 of register 24 puts the calibrator on AI1, and 0x10 selects 0 Ohm. The
                // selections are swapped bit by bit below, so only one resistance is active at a
                // time.
                MODBUS.MaskWriteFunction(3, 24, 1, 1, TbLog);
                Writelog("Set calibrator to AI1.");
                MODBUS.MaskWriteFunction(3, 24, 0x10, 0x10, TbLog); // set 0ohm

                Writelog("Set 0 Ohm  ");
                System.Threading.Thread.Sleep(setcalibtime);

                // The enable write sets 0x80. The next write uses mask 0xF0, which covers 0x80
                // too, so the field goes from 0x80 to 0x20 (offset). The span step later goes from
                // 0x80 to 0x40 the same way.
                MODBUSUART.MaskWriteFunction(1, 0x3EA, 0x80, 0x80, TbLog);//calibration enable
                System.Threading.Thread.Sleep(calibtime);
                MODBUSUART.MaskWriteFunction(1, 0x3EA, 0xF0, 0x20, TbLog);// set min
                Writelog("Calibrating offset ");
                System.Threading.Thread.Sleep(calibtime);

                MODBUS.MaskWriteFunction(3, 24, 0x10, 0, TbLog);
                MODBUS.MaskWriteFunction(3, 24, 0x40, 0x40, TbLog);
                Writelog("Set 1600 Ohm  ");
                System.Threading.Thread.Sleep(setcalibtime);
                MODBUSUART.MaskWriteFunction(1, 0x3EA, 0x80, 0x80, TbLog);//calibration enable
                System.Threading.Thread.Sleep(calibtime);
                MODBUSUART.MaskWriteFunction(1, 0x3EA, 0xF0, 0x40, TbLog);// set max
                Writelog("Calibrating span ");
                System.Threading.Thread.Sleep(calibtime);

                MODBUS.MaskWriteFunction(3, 24, 0x40, 0, TbLog);
                MODBUS.MaskWriteFunction(3, 24, 0x20, 0x20, TbLog); //set middle
                Writelog("Set 800 Ohm  ");
                System.Threading.Thread.Sleep(setcalibtime);

                // Unit 1 register 4 should read 0x1F45 (8005 counts). The deviation divided by 10
                // is reported in ohms: a reading of 8012 is 7 counts, +0.700 Ohm, and passes; 8030
                // is 25 counts and fails. The pass also requires MODBUSUART.readerror to be clear.
                MODBUSUART.ReadFunction(1, 4, TbLog, ref values); //one wide measure ai 1
                rozdil = Math.Abs(values[0] - 0x1F45);
                double vlozenarozdil = values[0] - 0x1F45;
                vlozenarozdil = vlozenarozdil / 10;
                vlozenarozdilstring = string.Format("{0:F3}", vlozenarozdil);
                if (rozdil < 20 & !MODBUSUART.readerror)
                {
                    Writelog("Test AI1 (800 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|OK|");
                    Writeprotocol("CAL", "Test AI1(800 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm", "OK");
                    node.BackColor = Color.LightGreen;
                    passed = true;
                    break;
                }
                else
                {
                    Writelog("Test AI1 (800 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
                    if (attempt >= trying)
                    {
                        break;
                    }
                    else
                    {
                        //spustit a opakovat test
                        attempt++;
                        // A retry writes the whole of register 24 as 0x400, which drops every
                        // calibrator selection and keeps only the bit the log calls communication.
                        // Both pauses grow by 1 s, so the fourth pass waits 6000 and 5000 ms.
                        MODBUS.WriteFunction(3, 24, 0x400, TbLog);
                        setcalibtime = setcalibtime + 1000;
                        calibtime = calibtime + 1000;
                        continue;
                    }
                }
            }
            // The protocol gets a single BAD line only after the last pass. The earlier failed
            // passes appear in the log only.
            if (!passed)
            {
                Writeprotocol("CAL", "Test AI1(800 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI1 (800 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
            }
            node.Checked = false;
            // Leaves register 24 with only 0x400 set, the same state a retry starts from, so the
            // next step begins with no calibrator selection.
            MODBUS.WriteFunction(3, 24, 0x400, TbLog);
        }
        /// <summary>
        /// Same sequence and 8005-count check as Calibration1600OhmAI, with range code 0x5555 and
        /// bit 0x80 of register 24 as the 5000 Ohm span point.
        /// </summary>
        private void Calibration5000OhmAI(TreeNode node)
        {
            int trying = 3;
            int attempt = 0;
            bool passed = false;
            double rozdil;
            string vlozenarozdilstring;
            calibtime = 2000;
            setcalibtime = 3000;
            while (true)
            {
                //**************** AI 1 ***************
                MODBUSUART.WriteFunction(1, 0x44e, 0x5555, TbLog);
                MODBUSUART.WriteFunction(1, 0x44f, 0x5555, TbLog);

                Writelog("AI1-AI8 range 0-5000 Ohm  ");

                MODBUS.MaskWriteFunction(3, 24, 1, 1, TbLog);
                Writelog("Set calibrator to AI1.");
                MODBUS.MaskWriteFunction(3, 24, 0x10, 0x10, TbLog);

                Writelog("Set 0 Ohm  ");
                System.Threading.Thread.Sleep(setcalibtime);

                MODBUSUART.MaskWriteFunction(1, 0x3EA, 0x80, 0x80, TbLog);
                System.Threading.Thread.Sleep(calibtime);
                MODBUSUART.MaskWriteFunction(1, 0x3EA, 0xF0, 0x20, TbLog);
                Writelog("Calibrating offset ");
                System.Threading.Thread.Sleep(calibtime);

                MODBUS.MaskWriteFunction(3, 24, 0x10, 0, TbLog);
                // 0x80 replaces 0x40 as the span selection. The 800 Ohm check point (0x20) and its
                // 8005-count target stay the same.
                MODBUS.MaskWriteFunction(3, 24, 0x80, 0x80, TbLog);
                Writelog("Set 5000 Ohm  ");
                System.Threading.Thread.Sleep(setcalibtime);
                MODBUSUART.MaskWriteFunction(1, 0x3EA, 0x80, 0x80, TbLog);
                System.Threading.Thread.Sleep(calibtime);
                MODBUSUART.MaskWriteFunction(1, 0x3EA, 0xF0, 0x40, TbLog);
                Writelog("Calibrating span ");
                System.Threading.Thread.Sleep(calibtime);

                MODBUS.MaskWriteFunction(3, 24, 0x80, 0, TbLog);
                MODBUS.MaskWriteFunction(3, 24, 0x20, 0x20, TbLog);
                Writelog("Set 800 Ohm  ");
                System.Threading.Thread.Sleep(setcalibtime);

                MODBUSUART.ReadFunction(1, 4, TbLog, ref values);
                rozdil = Math.Abs(values[0] - 0x1F45); //AI1 measure
                double vlozenarozdil = values[0] - 0x1F45; //AI1 measure
                vlozenarozdil = vlozenarozdil / 10;
                vlozenarozdilstring = string.Format("{0:F3}", vlozenarozdil);
                if (rozdil < 20 & !MODBUSUART.readerror)
                {
                    Writelog("Test AI1 (800 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|OK|");
                    Writeprotocol("CAL", "Test AI1(800 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm", "OK");
                    node.BackColor = Color.LightGreen;
                    passed = true;
                    break;
                }
                else
                {
                    Writelog("Test AI1 (800 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
                    if (attempt >= trying)
                    {
                        break;
                    }
                    else
                    {
                        attempt++;
                        MODBUS.WriteFunction(3, 24, 0x400, TbLog);
                        setcalibtime = setcalibtime + 1000;
                        calibtime = calibtime + 1000;
                        continue;
                    }
                }
            }
            if (!passed)
            {
                Writeprotocol("CAL", "Test AI1(800 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI1 (800 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
            }
            node.Checked = false;
            MODBUS.WriteFunction(3, 24, 0x400, TbLog);
        }
        /// <summary>
        /// Calibrates AI1 in the 0–10 V range. The offset uses the 0 Ohm selection and the span
        /// uses supply channel 2 at 10 V, switched in with bit 0x100 of register 24. The check
        /// drops channel 2 to 5 V.
        /// </summary>
        private void Calibration10VAI(TreeNode node)
        {
            int trying = 3;
            int attempt = 0;
            bool passed = false;
            double rozdil;
            string vlozenarozdilstring;
            calibtime = 2000;
            setcalibtime = 3000;
            while (true)
            {
                //**************** AI 1 ***************
                MODBUSUART.WriteFunction(1, 0x44e, 0x2222, TbLog); //HIH
                MODBUSUART.WriteFunction(1, 0x44f, 0x2222, TbLog);

                Writelog("AI1-AI8 range 0-10 V");

                MODBUS.MaskWriteFunction(3, 24, 1, 1, TbLog);
                Writelog("Set calibrator to AI1.");
                MODBUS.MaskWriteFunction(3, 24, 0x10, 0x10, TbLog);

                Writelog("Set 0 Ohm  ");
                System.Threading.Thread.Sleep(setcalibtime);

                MODBUSUART.MaskWriteFunction(1, 0x3EA, 0x80, 0x80, TbLog);
                System.Threading.Thread.Sleep(calibtime);
                MODBUSUART.MaskWriteFunction(1, 0x3EA, 0xF0, 0x20, TbLog);
                Writelog("Calibrating offset ");
                System.Threading.Thread.Sleep(calibtime);
                // Channel 2 is raised and switched on before bit 0x100 connects it, and the settle
                // pause follows the switch.
                RIGOL_DP832A.CH2_SetVoltage(10);
                RIGOL_DP832A.CH2_Set_ON();
                MODBUS.MaskWriteFunction(3, 24, 0x10, 0, TbLog);
                MODBUS.MaskWriteFunction(3, 24, 0x100, 0x100, TbLog);
                Writelog("Set 10V");
                System.Threading.Thread.Sleep(setcalibtime);
                MODBUSUART.MaskWriteFunction(1, 0x3EA, 0x80, 0x80, TbLog);
                System.Threading.Thread.Sleep(calibtime);
                MODBUSUART.MaskWriteFunction(1, 0x3EA, 0xF0, 0x40, TbLog);
                Writelog("Calibrating span ");
                System.Threading.Thread.Sleep(calibtime);
                RIGOL_DP832A.CH2_SetVoltage(5);
                RIGOL_DP832A.CH2_Set_ON();
                System.Threading.Thread.Sleep(setcalibtime);
                // Target 0x1388 (5000 counts), with the deviation divided by 100 and shown in
                // volts. 5013 gives 13 counts and "0.130", which passes. Bit 0x100 stays set
                // during the check, so channel 2 is still connected.
                MODBUSUART.ReadFunction(1, 4, TbLog, ref values); //one wide measure ai 1
                rozdil = Math.Abs(values[0] - 0x1388); //AI1 measure
                double vlozenarozdil = values[0] - 0x1388; //AI1 measure
                vlozenarozdil = vlozenarozdil / 100;
                vlozenarozdilstring = string.Format("{0:F3}", vlozenarozdil);
                if (rozdil < 20 & !MODBUSUART.readerror)
                {
                    Writelog("Test AI1 (5V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " V\t|OK|");
                    Writeprotocol("CAL", "Test AI1(5V)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " V","OK");
                    node.BackColor = Color.LightGreen;
                    passed = true;
                    break;
                }
                else
                {
                    Writelog("Test AI1 (5V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " V\t|BAD|");
                    if (attempt >= trying)
                    {
                        break;
                    }
                    else
                    {
                        attempt++;
                        MODBUS.WriteFunction(3, 24, 0x400, TbLog);
                        setcalibtime = setcalibtime + 1000;
                        calibtime = calibtime + 1000;
                        continue;
                    }
                }
            }
            if (!passed)
            {
                Writeprotocol("CAL", "Test AI1(5V)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " V", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI1 (5V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " V\t|BAD|");
            }
            node.Checked = false;
            // Channel 2 is switched off whether the step passed or failed, before register 24 is
            // reset.
            RIGOL_DP832A.CH2_Set_OFF();
            MODBUS.WriteFunction(3, 24, 0x400, TbLog);
        }

        /// <summary>
        /// Calibrates AI1 in the 0–20 mA range using channel 2 through bit 0x100: 2.5 V for the
        /// span and 1.25 V for the check. The check also sets bit 0x20.
        /// </summary>
        private void Calibration20mAAI(TreeNode node)
        {
            int trying = 3;
            int attempt = 0;
            bool passed = false;
            double rozdil;
            string vlozenarozdilstring;
            calibtime = 2000;
            setcalibtime = 3000;
            while (true)
            {
                //**************** AI 1 ***************
                MODBUSUART.WriteFunction(1, 0x44e, 0x4444, TbLog); //HIH
                MODBUSUART.WriteFunction(1, 0x44f, 0x4444, TbLog);

                Writelog("AI1-AI8 range 0-20mA");

                MODBUS.MaskWriteFunction(3, 24, 1, 1, TbLog);
                Writelog("Set calibrator to AI1.");
                MODBUS.MaskWriteFunction(3, 24, 0x10, 0x10, TbLog);

                Writelog("Set 0 Ohm  ");
                System.Threading.Thread.Sleep(setcalibtime);

                MODBUSUART.MaskWriteFunction(1, 0x3EA, 0x80, 0x80, TbLog);
                System.Threading.Thread.Sleep(calibtime);
                MODBUSUART.MaskWriteFunction(1, 0x3EA, 0xF0, 0x20, TbLog);
                Writelog("Calibrating offset ");
                System.Threading.Thread.Sleep(calibtime);
                RIGOL_DP832A.CH2_SetVoltage(2.5);
                RIGOL_DP832A.CH2_Set_ON();

                MODBUS.MaskWriteFunction(3, 24, 0x10, 0, TbLog);
                MODBUS.MaskWriteFunction(3, 24, 0x100, 0x100, TbLog);
                Writelog("Set 2,5V");
                System.Threading.Thread.Sleep(setcalibtime);
                MODBUSUART.MaskWriteFunction(1, 0x3EA, 0x80, 0x80, TbLog);
                System.Threading.Thread.Sleep(calibtime);
                MODBUSUART.MaskWriteFunction(1, 0x3EA, 0xF0, 0x40, TbLog);
                Writelog("Calibrating span ");
                System.Threading.Thread.Sleep(calibtime);
                RIGOL_DP832A.CH2_SetVoltage(1.25);
                RIGOL_DP832A.CH2_Set_ON();
                MODBUS.MaskWriteFunction(3, 24, 0x20, 0x20, TbLog);
                System.Threading.Thread.Sleep(setcalibtime);
                // Target 0x2710 (10000 counts), with the deviation divided by 100 and shown in mA.
                // 9985 gives 15 counts and "-0.150", which passes.
                MODBUSUART.ReadFunction(1, 4, TbLog, ref values); //one wide measure ai 1
                rozdil = Math.Abs(values[0] - 0x2710); //AI1 measure
                double vlozenarozdil = values[0] - 0x2710; //AI1 measure
                vlozenarozdil = vlozenarozdil / 100;
                vlozenarozdilstring = string.Format("{0:F3}", vlozenarozdil);
                if (rozdil < 20 & !MODBUSUART.readerror)
                {
                    Writelog("Test AI1 (10mA)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " mA\t|OK|");
                    Writeprotocol("CAL", "Test AI1(10mA)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " mA", "OK");
                    node.BackColor = Color.LightGreen;
                    passed = true;
                    break;
                }
                else
                {
                    Writelog("Test AI1 (10mA)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " mA\t|BAD|");
                    if (attempt >= trying)
                    {
                        break;
                    }
                    else
                    {
                        attempt++;
                        MODBUS.WriteFunction(3, 24, 0x400, TbLog);
                        setcalibtime = setcalibtime + 1000;
                        calibtime = calibtime + 1000;
                        continue;
                    }
                }
            }
            if (!passed)
            {
                Writeprotocol("CAL", "Test AI1(10mA)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " mA", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI1 (10mA)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " mA\t|BAD|");
            }
            node.Checked = false;
            RIGOL_DP832A.CH2_Set_OFF();
            MODBUS.WriteFunction(3, 24, 0x400, TbLog);
        }
        /// <summary>
        /// Checks AI2–AI8 without calibrating them. The range is first set back to 0–1600 Ohm,
        /// because the 20 mA calibration leaves a different code. A failed channel does not stop
        /// the method: later channels are still read and logged, but only the first failure reaches
        /// ShowError's dialog.
        /// </summary>
        private void TESTAI2AI8(TreeNode node)
        {
            //***************AI 2********************
            MODBUSUART.WriteFunction(1, 0x44e, 0x3333, TbLog); //HIH
            MODBUSUART.WriteFunction(1, 0x44f, 0x3333, TbLog); //LIH
            // Register 24 starts from 0x400 after the calibrations. 0x20 selects 800 Ohm and bit 2
            // routes it to AI2. Each later channel clears the previous routing bit before setting
            // its own: 2, then 4, then 8.
            MODBUS.MaskWriteFunction(3, 24, 0x20, 0x20, TbLog); //set 800ohm
            Writelog("Set 800 Ohm  ");

            MODBUS.MaskWriteFunction(3, 24, 2, 2, TbLog);
            Writelog("Set calibrator to AI2.");
            // Waits whatever setcalibtime the last calibration left, 3000 ms if it passed at once.
            System.Threading.Thread.Sleep(setcalibtime);
            MODBUSUART.ReadFunction(1, 5, TbLog, ref values); //one wide measure ai 2
            // AI2–AI4 target 0x1F40 (8000 counts) at 800 Ohm, five counts below AI1's 8005. The
            // deviation divided by 10 is shown in ohms.
            double rozdil = Math.Abs(values[0] - 0x1F40); //AI2 measure
            double vlozenarozdil = values[0] - 0x1F40; //AI2 measure
            vlozenarozdil = vlozenarozdil / 10;
            string vlozenarozdilstring = string.Format("{0:F3}", vlozenarozdil);
            if (rozdil < 20 & !MODBUSUART.readerror)
            {
                Writelog("Test AI2 (800 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|OK|");
                Writeprotocol("CAL", "Test AI2(800 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm", "OK");
                node.BackColor = Color.LightGreen;

            }
            else
            {
                Writelog("Test AI2 (800 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
                Writeprotocol("CAL", "Test AI2(800 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI2 (800 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
            }

            MODBUS.MaskWriteFunction(3, 24, 2, 0, TbLog);

            MODBUS.MaskWriteFunction(3, 24, 4, 4, TbLog);
            Writelog("Set calibrator to AI3.");
            System.Threading.Thread.Sleep(setcalibtime);
            MODBUSUART.ReadFunction(1, 6, TbLog, ref values); //one wide measure ai 3
            rozdil = Math.Abs(values[0] - 0x1F40); //AI3 measure
            vlozenarozdil = values[0] - 0x1F40; //AI3 measure
            vlozenarozdil = vlozenarozdil / 10;
            vlozenarozdilstring = string.Format("{0:F3}", vlozenarozdil);
            if (rozdil < 20 & !MODBUSUART.readerror)
            {
                Writelog("Test AI3 (800 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|OK|");
                Writeprotocol("CAL", "Test AI3(800 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm", "OK");
                node.BackColor = Color.LightGreen;

            }
            else
            {
                Writelog("Test AI3 (800 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
                Writeprotocol("CAL", "Test AI3(800 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm","BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI3 (800 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
            }
            MODBUS.MaskWriteFunction(3, 24, 4, 0, TbLog);

            MODBUS.MaskWriteFunction(3, 24, 8, 8, TbLog);
            Writelog("Set calibrator to AI4.");
            System.Threading.Thread.Sleep(setcalibtime);
            MODBUSUART.ReadFunction(1, 7, TbLog, ref values); //one wide measure ai 4
            rozdil = Math.Abs(values[0] - 0x1F40); //AI4 measure
            vlozenarozdil = values[0] - 0x1F40; //AI4 measure
            vlozenarozdil = vlozenarozdil / 10;
            vlozenarozdilstring = string.Format("{0:F3}", vlozenarozdil);
            if (rozdil < 20 & !MODBUSUART.readerror)
            {
                Writelog("Test AI4 (800 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|OK|");
                Writeprotocol("CAL", "Test AI4(800 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm", "OK");
                node.BackColor = Color.LightGreen;

            }
            else
            {
                Writelog("Test AI4 (800 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
                Writeprotocol("CAL", "Test AI4(800 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI4 (800 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
            }



            // The full-mask write leaves only 0x400 in register 24, clearing the 800 Ohm and
            // routing bits. The AI5–AI8 reads follow at once, with no settle pause.
            MODBUS.MaskWriteFunction(3, 24, 0xFFFF, 0x400, TbLog); //odpojení true

            MODBUSUART.ReadFunction(1, 8, TbLog, ref values); //one wide measure ai 5
            // AI5–AI8 each have their own target for the 1000 Ohm label: 0x26A2 (9890), 0x26B6
            // (9910), 0x26FC (9980), 0x26CA (9930), all with the same 20-count tolerance.
            rozdil = Math.Abs(values[0] - 0x26A2); //AI5 measure
            vlozenarozdil = values[0] - 0x26A2; //AI5 measure
            vlozenarozdil = vlozenarozdil / 10;
            vlozenarozdilstring = string.Format("{0:F3}", vlozenarozdil);
            if (rozdil < 20 & !MODBUSUART.readerror)
            {
                Writelog("Test AI5 (1000 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|OK|");
                Writeprotocol("CAL", "Test AI5(1000 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm", "OK");
                node.BackColor = Color.LightGreen;

            }
            else
            {
                Writelog("Test AI5 (1000 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
                Writeprotocol("CAL", "Test AI5(1000 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI5 (1000 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
            }

            MODBUSUART.ReadFunction(1, 9, TbLog, ref values); //one wide measure ai 6
            rozdil = Math.Abs(values[0] - 0x26B6); //AI6 measure
            vlozenarozdil = values[0] - 0x26B6; //AI6 measure
            vlozenarozdil = vlozenarozdil / 10;
            vlozenarozdilstring = string.Format("{0:F3}", vlozenarozdil);
            if (rozdil < 20 & !MODBUSUART.readerror)
            {
                Writelog("Test AI6 (1000 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|OK|");
                Writeprotocol("CAL", "Test AI6(1000 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm", "OK");
                node.BackColor = Color.LightGreen;

            }
            else
            {
                Writelog("Test AI6 (1000 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
                Writeprotocol("CAL", "Test AI6(1000 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI6 (1000 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
            }


            MODBUSUART.ReadFunction(1, 10, TbLog, ref values); //one wide measure ai 7
            rozdil = Math.Abs(values[0] - 0x26FC); //AI7 measure
            vlozenarozdil = values[0] - 0x26FC; //AI7 measure
            vlozenarozdil = vlozenarozdil / 10;
            vlozenarozdilstring = string.Format("{0:F3}", vlozenarozdil);
            if (rozdil < 20 & !MODBUSUART.readerror)
            {
                Writelog("Test AI7 (1000 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|OK|");
                Writeprotocol("CAL", "Test AI7(1000 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm", "OK");
                node.BackColor = Color.LightGreen;

            }
            else
            {
                Writelog("Test AI7 (1000 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
                Writeprotocol("CAL", "Test AI7(1000 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI7 (1000 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
            }



            MODBUSUART.ReadFunction(1, 11, TbLog, ref values); //one wide measure ai 8
            rozdil = Math.Abs(values[0] - 0x26CA); //AI8 measure
            vlozenarozdil = values[0] - 0x26CA; //AI8 measure
            vlozenarozdil = vlozenarozdil / 10;
            vlozenarozdilstring = string.Format("{0:F3}", vlozenarozdil);
            if (rozdil < 20 & !MODBUSUART.readerror)
            {
                Writelog("Test AI8 (1000 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|OK|");
                Writeprotocol("CAL", "Test AI8(1000 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm", "OK");
                node.BackColor = Color.LightGreen;

            }
            else
            {
                Writelog("Test AI8 (1000 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
                Writeprotocol("CAL", "Test AI8(1000 Ohm)\tDev.pieces: " + rozdil.ToString() + "\tDevi.range: " + vlozenarozdilstring + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI8 (1000 Ohm)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + vlozenarozdilstring + " Ohm\t|BAD|");
            }
            node.Checked = false;
        }
        #endregion
        #region TEST DI
        /// <summary>
        /// Drives the low byte of unit 1 register 0xC with two opposite patterns and reads the
        /// inputs back from register 1, where bit k−1 is DIk. 0x55 (bits 0, 2, 4, 6) must show DI1,
        /// 3, 5 and 7 on and the even inputs off, and 0xAA must show the reverse. The node starts
        /// green, and any mismatch turns it red.
        /// </summary>
        private bool TestDODI(TreeNode node)
        {
            node.BackColor = Color.LightGreen;

            MODBUSUART.MaskWriteFunction(1, 0xC, 0xff, 0x55, TbLog);
            Writelog("Pripojení DI 1,3,5,7 ON    DI 2,4,6,8 OFF ");
            // One settle pause per pattern, then a single read whose value all eight bit checks
            // below share.
            System.Threading.Thread.Sleep(setcalibtime);
            MODBUSUART.ReadFunction(1, 1, TbLog, ref values); //two wide measure
            if ((values[0] & 0x1) > 0)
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
            if ((values[0] & 0x2) == 0)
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

            if ((values[0] & 0x4) > 0)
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
            if ((values[0] & 0x8) == 0)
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
            if ((values[0] & 0x10) > 0)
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
            if ((values[0] & 0x20) == 0)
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
            if ((values[0] & 0x40) > 0)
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
            if ((values[0] & 0x80) == 0)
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

            MODBUSUART.MaskWriteFunction(1, 0xC, 0xff, 0xaa, TbLog);
            Writelog("Pripojení DI 1,3,5,7 OFF    DI 2,4,6,8 ON ");
            System.Threading.Thread.Sleep(setcalibtime);
            MODBUSUART.ReadFunction(1, 1, TbLog, ref values); //two wide measure
            if ((values[0] & 0x1) == 0)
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

            if ((values[0] & 0x2) > 0)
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

            if ((values[0] & 0x4) == 0)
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
            if ((values[0] & 0x8) > 0)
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
            if ((values[0] & 0x10) == 0)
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
            if ((values[0] & 0x20) > 0)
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
            if ((values[0] & 0x40) == 0)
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
            if ((values[0] & 0x80) > 0)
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

            // Writing 0 to the low byte releases every input. It always returns true, and Test
            // ignores the result.
            MODBUSUART.MaskWriteFunction(1, 0xC, 0xff, 0x0, TbLog);
            Writelog("Odpojení DI.");
            node.Checked = false;
            return true;
        }
        #endregion
        #region TEST AO

        /// <summary>
        /// Sets output registers 9–18 of unit 1 with full-mask writes and reads six outputs back
        /// through unit 3 registers 46–51. They alternate between 0xFA0 (4000 counts, 4 V) and
        /// 0x1770 (6000 counts, 6 V). The deviation divided by 1000 is shown in volts: 4120 is 120
        /// counts, +0.120 V, and passes; 3840 is 160 counts and fails the 150-count tolerance.
        /// </summary>
        private void TestAO(TreeNode node)
        {
            //****************AO1**********************
            MODBUSUART.MaskWriteFunction(1, 0x9, 0xFFFF, 0x2222, TbLog);
            //****************AO2**********************
            MODBUSUART.MaskWriteFunction(1, 0xA, 0xFFFF, 0x2222, TbLog);

            //****************AO3**********************
            MODBUSUART.MaskWriteFunction(1, 13, 0xFFFF, 0x664, TbLog); //hi
            // Same hi/lo pair for 13/14, 15/16 and 17/18.
            MODBUSUART.MaskWriteFunction(1, 14, 0xFFFF, 0x996, TbLog); //lo
            //****************AO4**********************
            MODBUSUART.MaskWriteFunction(1, 15, 0xFFFF, 0x664, TbLog); //hi
            MODBUSUART.MaskWriteFunction(1, 16, 0xFFFF, 0x996, TbLog); //lo
            //****************AO5**********************
            MODBUSUART.MaskWriteFunction(1, 17, 0xFFFF, 0x664, TbLog); //hi
            MODBUSUART.MaskWriteFunction(1, 18, 0xFFFF, 0x996, TbLog);  //lo
            // One settle pause covers all six reads, using the setcalibtime the last calibration
            // left.
            System.Threading.Thread.Sleep(setcalibtime);
            MODBUS.ReadFunction(3, 46, TbLog, ref values);
            double rozdil = Math.Abs(values[0] - 0xFA0);

            double rozdilvoltage = values[0] - 0xFA0;
            rozdilvoltage = rozdilvoltage / 1000;
            string rozdilvoltagestring = string.Format("{0:F3}", rozdilvoltage);
            if (rozdil < AO_mistake & !MODBUS.readerror)
            {
                Writelog("AO1 (4V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V\t|OK|");
                Writeprotocol("Test AO1 (4V)", "dev: " + rozdilvoltagestring + " V", "OK");
                node.BackColor = Color.LightGreen;

            }
            else
            {
                Writelog("AO1 (4V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V\t|BAD|");
                Writeprotocol("Test AO1 (4V)", "dev: " + rozdilvoltagestring + " V", "BAD");
                node.BackColor = Color.Red;
                ShowError("AO1 (4V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V");
            }

            // Each output is judged on its own and the node colour follows the latest result. Only
            // the first failure raises a dialog through ShowError.
            MODBUS.ReadFunction(3, 47, TbLog, ref values);
            rozdil = Math.Abs(values[0] - 0x1770);

            rozdilvoltage = values[0] - 0x1770;
            rozdilvoltage = rozdilvoltage / 1000;
            rozdilvoltagestring = string.Format("{0:F3}", rozdilvoltage);
            if (rozdil < AO_mistake & !MODBUS.readerror)
            {
                Writelog("AO2 (6V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V\t|OK|");
                Writeprotocol("Test AO2 (6V)", "dev: " + rozdilvoltagestring + " V", "OK");
                node.BackColor = Color.LightGreen;

            }
            else
            {
                Writelog("AO2 (6V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V\t|BAD|");
                Writeprotocol("Test AO2 (6V)", "dev: " + rozdilvoltagestring + " V", "BAD");
                node.BackColor = Color.Red;
                ShowError("AO2 (6V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V");
            }

            MODBUS.ReadFunction(3, 48, TbLog, ref values);
            rozdil = Math.Abs(values[0] - 0xFA0);

            rozdilvoltage = values[0] - 0xFA0;
            rozdilvoltage = rozdilvoltage / 1000;
            rozdilvoltagestring = string.Format("{0:F3}", rozdilvoltage);
            if (rozdil < AO_mistake & !MODBUS.readerror)
            {
                Writelog("AO3 (4V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V\t|OK|");
                Writeprotocol("Test AO3 (4V)", "dev: " + rozdilvoltagestring + " V", "OK");
                node.BackColor = Color.LightGreen;

            }
            else
            {
                Writelog("AO3 (4V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V\t|BAD|");
                Writeprotocol("Test AO3 (4V)", "dev: " + rozdilvoltagestring + " V", "BAD");
                node.BackColor = Color.Red;
                ShowError("AO3 (4V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V");
            }

            MODBUS.ReadFunction(3, 49, TbLog, ref values);
            rozdil = Math.Abs(values[0] - 0x1770);

            rozdilvoltage = values[0] - 0x1770;
            rozdilvoltage = rozdilvoltage / 1000;
            rozdilvoltagestring = string.Format("{0:F3}", rozdilvoltage);
            if (rozdil < AO_mistake & !MODBUS.readerror)
            {
                Writelog("AO4 (6V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V\t|OK|");
                Writeprotocol("Test AO4 (6V)", "dev: " + rozdilvoltagestring + " V", "OK");
                node.BackColor = Color.LightGreen;

            }
            else
            {
                Writelog("AO4 (6V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V\t|BAD|");
                Writeprotocol("Test AO4 (6V)", "dev: " + rozdilvoltagestring + " V", "BAD");
                node.BackColor = Color.Red;
                ShowError("AO4 (6V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V");
            }

            MODBUS.ReadFunction(3, 50, TbLog, ref values);
            rozdil = Math.Abs(values[0] - 0xFA0);

            rozdilvoltage = values[0] - 0xFA0;
            rozdilvoltage = rozdilvoltage / 1000;
            rozdilvoltagestring = string.Format("{0:F3}", rozdilvoltage);
            if (rozdil < AO_mistake & !MODBUS.readerror)
            {
                Writelog("AO5 (4V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V\t|OK|");
                Writeprotocol("Test AO5 (4V)", "dev: " + rozdilvoltagestring + " V", "OK");
                node.BackColor = Color.LightGreen;

            }
            else
            {
                Writelog("AO5 (4V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V\t|BAD|");
                Writeprotocol("Test AO5 (4V)", "dev: " + rozdilvoltagestring + " V", "BAD");
                node.BackColor = Color.Red;
                ShowError("AO5 (4V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V");
            }

            MODBUS.ReadFunction(3, 51, TbLog, ref values);
            rozdil = Math.Abs(values[0] - 0x1770);

            rozdilvoltage = values[0] - 0x1770;
            rozdilvoltage = rozdilvoltage / 1000;
            rozdilvoltagestring = string.Format("{0:F3}", rozdilvoltage);
            if (rozdil < AO_mistake & !MODBUS.readerror)
            {
                Writelog("AO6 (6V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V\t|OK|");
                Writeprotocol("Test AO6 (6V)", "dev: " + rozdilvoltagestring + " V", "OK");
                node.BackColor = Color.LightGreen;

            }
            else
            {
                Writelog("AO6 (6V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V\t|BAD|");
                Writeprotocol("Test AO6 (6V)", "dev: " + rozdilvoltagestring + " V", "BAD");
                node.BackColor = Color.Red;
                ShowError("AO6 (6V)\tDev. pieces: " + rozdil.ToString() + "\tDevi. range: " + rozdilvoltagestring + " V");
            }
            node.Checked = false;
        }
        #endregion



        #region TEST EVIDENCE
        /// <summary>
        /// Records a passed board on the server: serial, order item, ADDRESSID, the fixture id from
        /// the settings, employee and the FWID list. After a failure nothing is sent.
        /// </summary>
        private void Evidence(string idvyrobku)
        {
            if (!error)
            {
                datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps="
                     + DPSmainserialnumber + "&id_polozky_objednavky="
                     + FormStart.polozkaobjednavkyID + "&id_adresace="
                     + ADDRESSID + "&id_fixtury="
                     + findsetting.FindValueOf("Kazeta") + "&id_zamestnance="
                     + FormStart.UzivatelID + "&id_firmwaru="
                     + FWID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("midam_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps="
                    + DPSmainserialnumber + "&id_polozky_objednavky="
                    + FormStart.polozkaobjednavkyID + "&id_adresace="
                    + ADDRESSID + "&id_fixtury="
                    + findsetting.FindValueOf("Kazeta") + "&id_zamestnance="
                    + FormStart.UzivatelID + "&id_firmwaru="
                    + FWID);
                Writelog(datafromserver[0]);
                // Success needs the first line to be exactly "OK;" plus the unpadded serial, e.g.
                // "OK;4521". Then two short 0xF00 pulses on register 29 follow and a success line
                // is added to the protocol.
                if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                {
                    MODBUS.WriteFunction(3, 29, 0xF00, TbLog);
                    System.Threading.Thread.Sleep(100);
                    MODBUS.WriteFunction(3, 29, 0x0, TbLog);
                    System.Threading.Thread.Sleep(100);
                    MODBUS.WriteFunction(3, 29, 0xF00, TbLog);
                    System.Threading.Thread.Sleep(100);
                    MODBUS.WriteFunction(3, 29, 0x0, TbLog);
                    TbProtokol.AppendText(DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n");

                    // Buttons are in reverse order from ShowError's dialog: the first (1) skips
                    // the label, the third (3) prints it, and any other result turns the prompt
                    // off for later boards too.
                    if (printlabel)
                    {
                        #region PRINT Label
                        FormWhatDoNext chcisetisknoutstitek = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n",
                                                                   "Netisknout",
                                                                    "",
                                                                   "Vytisknout",
                                                                   "",
                                                                   Color.LightGray,
                                                                   Color.LightGray,
                                                                   Color.LightGray,
                                                                   Color.LightGray,
                                                                   Color.LightGreen,
                                                                   "");
                        chcisetisknoutstitek.ShowDialog();
                        switch (FormStart.returnvalue)
                        {
                            case 1: //nechci tisknout
                                {
                                    printlabel = false;
                                    break;
                                }
                            case 3:
                                {
                                    // The label carries the fixture, product id and address, and
                                    // DPSname with the accumulated FWNAME paths after two fixed
                                    // path prefixes are stripped.
                                    string header = "Otestovano na: " + FormStart.kazetaNAME;
                                    string partnumber = "PN: " + FormStart.moduleID + " ADR: " + DPSADDRESS;
                                    string description = DPSname + " " + FWNAME.Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
                                    string user = FormStart.uzivatelJmeno;
                                    string date = DateTime.Now.ToString();
                                    string barcode = DPSmainserialnumber;
                                    string serial = "DPSSN: " + DPSmainserialnumber;
                                    string status = "TESTED";
                                    string copies = "1";
                                    string printer = FormStart.printerNAME;
                                    PrintLabelviamng printzebra = new PrintLabelviamng();
                                    printzebra.Print(header, partnumber, description, user, date, barcode, serial, status, copies, printer);
                                    printlabel = true;
                                    break;
                                }
                            default:
                                {
                                    printlabel = false;
                                    break;
                                }
                        }
                        #endregion
                    }
                }
                else
                {
                    // This branch only informs the operator and adds a protocol line. It does not
                    // call ShowError or set error, so EndTest still treats the board as passed.
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0],
                        "Pozor",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button1);
                    TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0] + "\r\n");
                }
            }
        }
        #endregion
        #region ADDRESS /adresace
        /// <summary>
        /// Clears any address the server already has for this board and then writes the address
        /// assigned to the order item into the board. The server's "false" means the default
        /// address. Any exception lands in the catch, which reports the same address-deletion
        /// message whichever step threw.
        /// </summary>
        private void SetAddress(TreeNode node)
        {
            try
            {
                bool addresskept = false;
                datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                rozdelenaradka = datafromserver[1].Split(';');
                if(rozdelenaradka[4] != "0") //if dps contains address
                {
                    Writelog("již adresa");
                    DialogResult dialogResult = MessageBox.Show("DPS již obsahuje přiřazenou adresu: " + rozdelenaradka[5] + "\r\n Uvolnit adresu z DPS?", "Uvolnit adresu z DPS?", MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        // Release succeeds when the first field contains "ok" and the whole line
                        // has no "error", both without regard to case. The node stays grey so that
                        // assignment can follow.
                        datafromserver = SERVER.SEND("midam_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                        rozdelenaradka = datafromserver[0].Split(';');
                        Writelog("midam_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber);
                        Writelog(datafromserver[0]);
                        if (rozdelenaradka[0].ToLower().Contains("ok") & !datafromserver[0].ToLower().Contains("error"))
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
                        // Keeping the old address is treated as a failure, and addresskept skips
                        // the new assignment.
                        ShowError("DPS již obsahuje přiřazenou adresu!" + rozdelenaradka[5]);
                        addresskept = true;
                    }
                }
                if (!addresskept)
                {
                    datafromserver = SERVER.SEND("midam_vyroba/parametrizace_info.php?type=adresa" + "&id_polozky_objednavky="
                         + FormStart.polozkaobjednavkyID + "&vyrobni_cislo_dps="
                         + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(';');
                    // "false" on the first line means no address for this order item. ADDRESSID
                    // "0" is then what Evidence sends.
                    if (rozdelenaradka[0] == "false")
                    {
                        ADDRESSID = "0";
                        DPSADDRESS = "default";
                        Writelog("Set address: default");
                        node.BackColor = Color.LightGray;
                    }
                    else
                    {
                        rozdelenaradka = datafromserver[1].Split(';');
                        ADDRESSID = rozdelenaradka[0];
                        DPSADDRESS = rozdelenaradka[1];
                        //**************** Address ***************
                        MODBUSUART.MaskWriteFunction(1, 0x3EA, 1, 0x1, TbLog); //enable address reprogramming
                        System.Threading.Thread.Sleep(1000);
                        ushort adresa = Convert.ToUInt16(DPSADDRESS);
                        MODBUSUART.MaskWriteFunction(1, 0x3EB, 0xFF, adresa, TbLog); //address
                        System.Threading.Thread.Sleep(1000);
                        Writelog("Set address: " + DPSADDRESS + " " + rozdelenaradka[2]);
                        Writeprotocol("ADDRESS", "Set address: " + DPSADDRESS + " " + rozdelenaradka[2], "OK");
                        node.BackColor = Color.LightGreen;
                    }
                }

                node.Checked = false;

            }
            catch
            {
                Writelog("Smazání přiřazené adresy neproběhlo. " + datafromserver[0]);
                ShowError("Smazání přiřazené adresy neproběhlo.\r\n" + datafromserver[0]);
            }
        }
        #endregion
        #region UPLOAD PARAMETRIZATION
        /// <summary>
        /// Writes the order item's register list into the board, one "register;value" line at a
        /// time, then repeats the last write after setting bit 0 of 0x3EA. A "false" reply marks
        /// the node grey with status "X". Any exception is reported through ShowError with the full
        /// exception text.
        /// </summary>
        private void UploadParametrizace(TreeNode node)
        {
            datafromserver = SERVER.SEND("midam_vyroba/parametrizace_info.php?type=parametrizacni_soubor" + "&id_polozky_objednavky="
                   + FormStart.polozkaobjednavkyID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            ushort registr = 0;
            ushort data = 0;
            if (datafromserver[0] != "false")
            {
                int writeretry = 0;
                int finalretry = 0;
                try
                {
                    Writelog("Počet parametrů: " + datafromserver.Length.ToString());
                    for (int i = 0; i < datafromserver.Length; i++)
                    {
                        rozdelenaradka = datafromserver[i].Split(';');
                        rozdelenaradka[1] = rozdelenaradka[1].Replace("\t", "");
                        // The board register is the listed number plus one, so "99" writes
                        // register 100. Values with "0x" are hexadecimal ("0x1A" is 26), and
                        // others are decimal. Tabs are removed from the value first.
                        registr = Convert.ToUInt16(Convert.ToInt16(rozdelenaradka[0]) + 1);
                        if (rozdelenaradka[1].Contains("0x"))
                        {
                            data = Convert.ToUInt16(rozdelenaradka[1].Replace("0x", ""), 16);
                        }
                        else
                        {
                            data = Convert.ToUInt16(rozdelenaradka[1], 10);
                        }



                        // writeretry is not reset per line, so at most three failed writes are
                        // retried across the whole list. The fourth failure throws, and no further
                        // lines are written.
                        while (true)
                        {
                            MODBUSUART.WriteFunction(1, registr, data, TbLog);
                            if (MODBUSUART.writeerror == false)
                                break;
                            Writelog("Parametrizace - REG: " + registr.ToString() + " VALUE: " + data.ToString() + "(0x" + data.ToString("X2") + ") - ERROR");
                            Writeprotocol("PARAM", registr.ToString() + " VALUE: " + data.ToString() + "(0x" + data.ToString("X2") + ")", "ERROR");
                            if (writeretry >= 3) { throw new ArgumentException(MODBUSUART.modbusStatus, "Error"); }
                            writeretry++;
                        }
                        Writelog("Parametrizace - REG: " + registr.ToString() + " VALUE: " + data.ToString() + "(0x" + data.ToString("X2") + ") - OK");
                        Writeprotocol("PARAM", registr.ToString() + " VALUE: " + data.ToString() + "(0x" + data.ToString("X2") + ")", "OK");

                    }

                    // After bit 0 of 0x3EA is set, the last register and value from the list are
                    // written again. Three retries are allowed before the exception.
                    while (true)
                    {
                        MODBUSUART.MaskWriteFunction(1, 0x3EA, 1, 0x1, TbLog);
                        if (MODBUSUART.writeerror == false)
                        {
                            MODBUSUART.WriteFunction(1, registr, data, TbLog);
                            if (MODBUSUART.writeerror == false)
                            {
                                break;
                            }
                        }
                        if (finalretry >= 3) { throw new ArgumentException(MODBUSUART.modbusStatus, "Error"); }
                        finalretry++;
                    }
                    Writelog("Parametrizace: Nahrán parametrizační soubor.");
                    Writeprotocol("PARAM:", "Nahrán parametrizační soubor.", "OK");
                    node.BackColor = Color.LightGreen;
                }
                catch (Exception e)
                {
                    Writeprotocol("PARAM:", "Chyba při nahrávání parametrizačního souboru!", "ERROR");
                    ShowError("Chyba při nahrávání parametrizačního souboru!\r\n" + e.ToString());
                    node.BackColor = Color.Red;
                }
            }
            else
            {
                Writelog("Parametrizace: Nebyl nalezen žádný parametrizační soubor.");
                Writeprotocol("PARAM:", "Nebyl nalezen žádný parametrizační soubor", "X");
                node.BackColor = Color.LightGray;
            }
            node.Checked = false;
        }
        #endregion
        #region CHECK RIGHT BOARD
        /// <summary>
        /// Checks that the scanned board type belongs to the product. If it does not, it looks up
        /// the required board and raises ShowError naming it. The first line of each of the three
        /// replies is a header and is blanked. Any exception, such as a short reply, returns false
        /// with no message. Test ignores the return value, so only the ShowError call has an
        /// effect.
        /// </summary>
        private bool Vhodnadeska(string idvyrobku)
        {
            try
            {
                string[] datafromserver2 = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                datafromserver2[0] = "";
                string[] datafromserver3 = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                datafromserver3[0] = "";
                string[] dpsinfo = SERVER.SEND("midam_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + FormStart.qrcode, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                dpsinfo[0] = "";

                foreach (string component in datafromserver2)
                {
                    if (component != "")
                    {
                        if (component.Split(';')[0] == dpsinfo[1].Split(';')[1])
                        {

                            Writelog("Načtena vhodná DPS: SN " + FormStart.qrcode);
                            return true;
                        }
                    }


                }
                foreach (string component in datafromserver2)
                {
                    if (component != "")
                    {
                        // For each component whose field 1 equals field 6 of the first firmware
                        // line, an error names the required board. Only the first call shows a
                        // dialog. If no component matches, the method returns false silently.
                        if (component.Split(';')[1] == datafromserver3[1].Split(';')[6])
                        {
                            ShowError("Načtena nevhodná deska\r\nMusí být použita deska: " + datafromserver3[1].Split(';')[6]);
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
        #endregion
        #endregion

        #region UPLOAD PROCESORU RENESAS E1
        /// <summary>
        /// Programs a processor through RenesasE1. It copies the firmware and the first .rpj
        /// project in its folder into the local temp folder, overwriting older copies. It then
        /// points the project copy at the configured port. Returns 1 or 0 for UploadChip's
        /// reflection call. The tool log is written, and the temp folder deleted, either way.
        /// </summary>
        public int UploadRenesasE1(string oznaceniprocesorunadps)
        {
            Writelog("Renesas uploading...");
            RenesasE1 renesase1 = new RenesasE1();
            renesase1.FoundFW(oznaceniprocesorunadps);
            string temppath = renesase1.lastfirmware;
            string pathdir = Path.GetDirectoryName(temppath);
            string pathfilename = Path.GetFileName(temppath);
            string temppath2 = @"C:\Pracovni\AT\Tempfiles\" + pathfilename;

            string[] files = Directory.GetFiles(pathdir, "*.rpj");
            string outputFile = files[0];
            string pathfilename1 = Path.GetFileName(outputFile);
            string temppath3 = @"C:\Pracovni\AT\Tempfiles\" + pathfilename1;

           

            File.Copy(temppath, temppath2, true);
            File.Copy(outputFile, temppath3, true);

            string rjmportna = findsetting.FindValueOf("Renesasport");
            string text = System.IO.File.ReadAllText(temppath3);
            // Takes the first "COM" and the digits after it, for example COM3 or COM12, and replaces
            // every occurrence of that text. "COM3" with a setting of "COM7" becomes "COM7"
            // throughout the copied project.
            if (text.Contains("COM"))
            {
                int index = text.IndexOf("COM");
                int end = index + 3;
                while (end < text.Length && char.IsDigit(text[end])) end++;
                string komport = text.Substring(index, end - index);
                text = text.Replace(komport, rjmportna);
                System.IO.File.WriteAllText(temppath3, text);
            }
            if (renesase1.UploadCMD(temppath2, temppath3, oznaceniprocesorunadps))
            {
                Writelog(renesase1.GetLog());
                renesase1.DeleteTempFolder();
                return 1;
            }
            else
            {
                Writelog(renesase1.GetLog());
                renesase1.DeleteTempFolder();
                return 0;
            }
        }
        #endregion
        #region Upload FW SILAB
        /// <summary>
        /// Nahraje firmware do procesoru SILAB.
        /// </summary>
        /// <param name="oznaceniprocesoru">popis procesoru v sw</param>
        /// <returns>1 - OK, 0 - chyba</returns>
        public int UploadSILAB(string oznaceniprocesoru)
        {
            // At most two attempts with 3 s between them. Each attempt builds a new SILAB object,
            // locates the firmware again and copies it to the temp folder, so a retry starts
            // clean.
            int trying = 2;
            int tryingcounter = 0;
            SILAB silab;
            while (true) //zkusí nahrát firmware 2x
            {
                tryingcounter++;
                silab = new SILAB();
                silab.FoundFW(oznaceniprocesoru);
                Writelog("lastFW " + silab.lastfirmware);
                // Copied over any earlier file of the same name. The 2 s pause follows before the
                // tool is started on the copy.
                System.IO.File.Copy(silab.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(silab.lastfirmware), true);
                System.Threading.Thread.Sleep(2000);
                Writelog(" Copy - C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(silab.lastfirmware));
                silab.UploadCMD(findsetting.FindValueOf("SilabUSB"), @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(silab.lastfirmware));
                // Exit code 0 is the only success. The uploaded file's path is kept in
                // uploadedFWfile.
                if (silab.exitcode == 0)
                {
                    Writelog("Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + silab.exitcode.ToString() + " - OK");
                    Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "OK");
                    uploadedFWfile = silab.lastfirmware;
                    return 1;
                }
                if (tryingcounter >= trying)
                {
                    break;
                }
                System.Threading.Thread.Sleep(3000);
            }
            // After the last failed attempt the exit code is logged and ShowError shows it next to
            // the tool's code table. UploadChip then also marks the node red.
            Writelog("Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + silab.exitcode.ToString() + " - ERROR!");
            Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "ERROR");
            ShowError("Chyba programování SILAB: " + silab.exitcode.ToString() + "\r\n0\tNo Errors"
                                + "\r\n1\tFile name or path Error"
                                + "\r\n2\tCom Port Error"
                                + "\r\n3\tDownload Sequence Error"
                                + "\r\n4\tReset Sequence Error"
                                + "\r\n5\tDevice Erase Error"
                                + "\r\n6\tSet Run Mode Error"
                                + "\r\n7\tError Closing COM Port"
                                + "\r\n8\tInvalid command line options"
                                + "\r\n9\tInvalid Device Number Error (Multi Device only)"
                                + "\r\n10\tInvalid Instruction Register bit Error (Multi Device only)"
                                + "\r\n11 USB Debug Adapter DLL not found"
                                + "\r\n12\tUSB Debug Adapter Error"
                                + "\r\n13\tConnectUSB Command Failed"
                                + "\r\n14\tConnect comand failed"
                                + "\r\n15\tError SetJTAGDeviceAndConnect"
                                + "\r\n16\tError SetJTAGDeviceAndConnectUSB"
                                + "\r\n17\tError getting number of USB Debug adapter devices"
                                + "\r\n18\tUSB debug adapter out of range"
                                + "\r\n19 Error getting USB debug adapter device serial number"
                                + "\r\n20\tVerification error.");
            return 0;
        }
        #endregion

        #region UPLOAD FIRMWARE / JLINK

        public int UploadJLINK(string oznaceniprocesoru)
        {
            // Flashes with the first .jflash project found next to the firmware. The project and
            // firmware copies go to the temp folder, and the tool is called with the fixed start
            // address. A folder without a project returns 0 after only a log line; UploadChip then
            // reports the failure.
            JLINK jlink = new JLINK();
            jlink.FoundFW(oznaceniprocesoru, "");
            string pathdir = Path.GetDirectoryName(jlink.lastfirmware);
            string[] files = Directory.GetFiles(pathdir, "*.jflash");
            string filename = "";
            if (files.Length == 0)
            {
                Writelog("Nebyl nalezen projekt ve složce " + pathdir);
                return 0;
            }
            else
            {
                filename = Path.GetFileName(files[0]);
                Writelog("Byl nalezen projekt." + filename);
                File.Copy(jlink.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(jlink.lastfirmware), true);
                File.Copy(files[0], @"C:\Pracovni\AT\Tempfiles\" + filename, true);
                jlink.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(filename), @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(jlink.lastfirmware), "0x60000000"); //vzdy 0x60000000
                Writelog("Jlink exit code: " + jlink.exitcode.ToString());
                // Exit code 0 means success, and any other code returns 0.
                if (jlink.exitcode == 0)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }
        public int UploadTestJLINK(string oznaceniprocesoru)
        {
            // Same flow as UploadJLINK, but the project is searched in one fixed folder instead of
            // next to located firmware. Path.GetDirectoryName on a path ending with a separator
            // returns that folder itself.
            JLINK jlink = new JLINK();
            string pathdir = Path.GetDirectoryName("l:\\WORK-Elektro\\ISO\\FW\\F1241\\V101\\VYROBA\\ID_641\\");
            string[] files = Directory.GetFiles(pathdir, "*.jflash");
            string filename = "";
            if (files.Length == 0)
            {
                Writelog("Nebyl nalezen projekt ve složce " + pathdir);
                return 0;
            }
            else
            {
                filename = Path.GetFileName(files[0]);
                Writelog("Byl nalezen projekt." + filename);
                File.Copy(jlink.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(jlink.lastfirmware), true);
                File.Copy(files[0], @"C:\Pracovni\AT\Tempfiles\" + filename, true);
                jlink.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(filename), @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(jlink.lastfirmware), "0x60000000"); //vzdy 0x60000000
                Writelog("Jlink exit code: " + jlink.exitcode.ToString());
                if (jlink.exitcode == 0)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            }
        }
        #endregion

        #region FIND PERIFERIE II

        /// <summary>
        /// Prepares the tree and the links for one board. It asks for product parameter 77 (logged
        /// as the MAC count). A reply of "2" opens two ports, one for unit 3 and one for unit 1.
        /// Any other reply opens one port and makes MODBUSUART the same object as MODBUS. The
        /// chosen mode also sets the test-firmware label, whether it is recorded, and whether the
        /// final-firmware node runs.
        /// </summary>
        private void Findperiferie()
        {

            // Every node starts checked and grey, so each board runs the full step list unless
            // this method or a failure unchecks nodes.
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = true;
                node.BackColor = Color.LightGray;

            }
            treeView1.SelectedNode = null;
            treeView1.Refresh();
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id="
                + FormStart.moduleID + "&id_param=77", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Obsahuje počet mac - " + datafromserver[0]); //počet mac adress
            if (datafromserver[0] == "2") //test CI
            {
                // Both ports use 8 data bits, no parity and one stop bit.
                MODBUS.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
                MODBUSUART.Open(findsetting.FindValueOf("UARTCOM"), Convert.ToInt32(findsetting.FindValueOf("UARTBaudrate")), 8, Parity.None, StopBits.One);
                Writelog("Nastaveni pro UART komunikaci");
                testfw = "U1a";
                addfw = false;
                treeView1.Nodes[12].Checked = true;
            }
            else
            {
                MODBUS.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
                MODBUSUART = MODBUS;
                Writelog("Nastaveni pro RS485 komunikaci");
                testfw = "U1";
                addfw = true;
                treeView1.Nodes[12].Checked = false;
            }

        }

        #endregion

        /// <summary>
        /// Shown only for a passed board, as a modal dialog with the jumper picture. It returns
        /// once the "Vloženo" button is pressed.
        /// </summary>
        private void JumperOn()
        {
            if (!error)
            {
                FormWhatDoNext jumper = new FormWhatDoNext("Vložte jumper na otestovanou DPS viz obrázek.",
                                                                   "",
                                                                   "",
                                                                   "Vloženo",
                                                                   "",
                                                                   Color.LightGray,
                                                                   Color.LightGray,
                                                                   Color.LightGray,
                                                                   Color.LightGray,
                                                                   Color.Yellow,
                                                                   "\\automat\\02jumper.jpg");
                jumper.ShowDialog();
            }
        }

        /// <summary>
        /// V době připojení 24V na svorkovnici je jumperem připojen pin INIT,
        /// ten na základě stavu v době připojení 24 V nahraje výchozí hodnoty do EEPROM.
        /// </summary>
        private void Inicializaceeprom()
        {
            // Full-mask write of 0xA100 to register 25, held 10 s, then bit 0x100 is cleared. This
            // is the same timing as UploadFWInputs.
            MODBUS.MaskWriteFunction(3, 25, 0xFFFF, 0xA100, TbLog);
            Writelog("Connect on 24 AC with INIT");
            System.Threading.Thread.Sleep(10000);
            MODBUS.MaskWriteFunction(3, 25, 0x100, 0, TbLog);
            Writelog("INIT shut down. ");
            System.Threading.Thread.Sleep(5000);
            // Bit 256 of unit 1 register 1002 is only logged. The protocol result comes from unit
            // 2 instead.
            MODBUSUART.ReadFunction(1, 1002, TbLog, ref values);
            if ((values[0] & 256) > 0) Writelog("INIT mode"); //INIT
            else Writelog("NO INIT mode!"); //INIT
            System.Threading.Thread.Sleep(10000);
            MODBUS.MaskWriteFunction(3, 24, 0x400, 0x400, TbLog);
            Writelog("Communication connected");
            // Sets bit 16 of unit 2 register 3 and reads it back. Bit 0x400 of the reply decides
            // whether the protocol line says OK or has an empty status.
            MODBUS.MaskWriteFunction(2, 3, 16, 16, TbLog);
            MODBUS.ReadFunction(2, 3, TbLog, ref values);

            if ((values[0] & 0x400) > 0) Writeprotocol("INIT", "EEPROM initialization", "OK");
            else Writeprotocol("INIT", "EEPROM not initializating.", "");
        }
        #endregion
    }
}
