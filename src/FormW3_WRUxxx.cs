/*
 * Runs a production test station for one board type. The constructor opens the Modbus fixture
 * controller and the board's serial port, and Form_Load runs Start, which prepares the
 * instruments, reads the board serial through a QR dialog, waits for the fixture and calls Test.
 * Test runs one step per checked node of treeView1 in fixed index order, and ShowError latches the
 * first failure and unticks every node so that the remaining steps are skipped. Steps share state
 * through fields such as error, DPSmainserialnumber, FWID, calibrationfinal and RDP, and they
 * write results to TbLog and TbProtokol. EndTest sends both texts to SERVER, powers the board down
 * and asks whether to test another board.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using WinSCP;
using System.Threading;
using System.Text.RegularExpressions;

namespace AutoTester3
{
    public partial class FormW3_WRUxxx : Form
    {
        #region
        /// <summary>
        /// Source of station settings read by key through FindValueOf, such as the Modbus and
        /// serial port names, the instrument IP addresses and the fixture id "Kazeta".
        /// </summary>
        FindSettings findsetting = new FindSettings();
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        /// <summary>
        /// Every server request goes through SEND with a relative script path and a query string.
        /// Callers split the reply on CR LF or LF and mostly inspect only its first line.
        /// </summary>
        SendDataToServer SERVER = new SendDataToServer();

        /// <summary>
        /// Serial link to the board under test, opened by the constructor at 115200 baud, 8N1. All
        /// function_UCA helpers use it, and several tests also read it directly with ReadExisting,
        /// which returns at once with whatever is buffered.
        /// </summary>
        System.IO.Ports.SerialPort STLinkport = new System.IO.Ports.SerialPort();
        /// <summary>
        /// SCPI instrument over LAN. Channel 1 feeds the board: StartTestRigol sets its limits,
        /// Test and EndTest switch its output, and Form_Closed zeroes both channels.
        /// </summary>
        scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
        /// <summary>
        /// Only LowPowerMode measures with it, through DC current queries. Form_Closed releases its
        /// lock before closing.
        /// </summary>
        scpioverlan.LANSCPI Agilent34410A = new scpioverlan.LANSCPI();
        //ZSA5 modul
        private sadev.SAdev spektrak = new sadev.SAdev();
        //Modbus_Poll_CS
        Modbus_Poll_CS.modbus MODBUSMASTER = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// One-element buffer shared by ModbusReadFunction and ModbusMaskWriteFunction. After any
        /// call it holds the last register value read or written, which is what Start polls while
        /// it waits for the board.
        /// </summary>
        ushort[] values = new ushort[1];
        //Variables 
        private bool error;
        /// <summary>
        /// Starts true, and CreateLabel offers printing only while it is true. The field outlives a
        /// single board, so declining to print once stops the question for every later board in
        /// this form.
        /// </summary>
        private bool printlabel = true;
        private string DPSmainserialnumber;
        private string DPSname;
        private string DPSID;
        private string addressID;
        /// <summary>
        /// FWID collects the id of each uploaded firmware followed by a comma, for example
        /// "12,34,". Start clears it for every board, and CreateLabel drops the trailing comma
        /// before sending it.
        /// </summary>
        private string FWNAME;
        private string FWID;
        private String RFaddress;
        private string[] datafromserver;
        private string[] rozdelenaradka;
        /// <summary>
        /// Readout protection level chosen by FindPeriferie, as "0", "1" or "2". It is spliced into
        /// the option bytes of the final firmware upload as "-OB RDP=".
        /// </summary>
        private string RDP = "";
        /// <summary>
        /// Scratch holder for the last serial reply in the register and value readers.
        /// </summary>
        private string pom1 = "";

        //RFtest
        private double center = 2012.5E6;
        /// <summary>
        /// With center 2012.5 MHz and span 3975 MHz the sweep covers 2012.5 ± 1987.5 MHz, that is
        /// 25 MHz to 4000 MHz, at a 100 kHz resolution bandwidth.
        /// </summary>
        private double span = 3975E6;
        private double RBW = 100E3;
        /// <summary>
        /// Sent unchanged to SENDSPECTROGRAM together with the sweep settings.
        /// </summary>
        string mode = "rx";
        /// <summary>
        /// Filled by reference in two places: the 5×ChBW measurement in TestRFChannelUsage and
        /// later Spektrum in CreateSpectrogram, whose result is the one uploaded.
        /// </summary>
        private float[] spectrogram = null;

        //collections of ZSWR3xx
        float frekvencefinal = 0;
        /// <summary>
        /// -1 means no calibration has been found yet. TestRFCalibrate resets it to -1 on each run
        /// and stores the best setting, and TestWriteRFcalibration writes that value to the board.
        /// frekvencefinal and amplitudefinal keep the reading that belongs to it.
        /// </summary>
        int calibrationfinal = -1;
        float amplitudefinal = -200;
        //collections of ZSWR3xx end

        #endregion
        public FormW3_WRUxxx()
        {
            InitializeComponent();
            // Opened before Form_Load fires, because Start uses the Modbus link right away.
            // Convert.ToInt32 throws if the "MasterBaudrate" setting is not a number.
            MODBUSMASTER.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One);
            // Opens the board's serial port now, so the bootloader check in Test can read from it
            // later.
            OpenCommunicationwithmodule();
        }

        /// <summary>
        /// Runs one board per pass. The label below is jumped back to for a rescan or when the
        /// operator picks "next board" in EndTest's dialog.
        /// </summary>
        private void Start()
        {
            // Counts empty scans. The first two empty scans jump back with retry at 1 and then 2,
            // and the third one closes the form, so the operator gets three tries in all.
            int retry = 0;
        takeanotherboard:
            {
                BtInfo.Visible = false;
                // Cleared for each board so that CreateLabel reports only the firmware uploaded in
                // this pass.
                FWID = "";
                // Both text boxes are handed to SERVER before anything is written for the new
                // board.
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                // Every step starts ticked and grey. FindPeriferie then unticks the optional steps
                // this product lacks.
                foreach (TreeNode item in treeView1.Nodes)
                {
                    item.Checked = true;
                    item.BackColor = Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();

                this.Text = FormStart.moduleNAME;
                FindPeriferie(FormStart.moduleID);
                findpic.FIND("automat", splitContainer5.Panel2, this.Name);

                // The instruments are prepared before the board goes in. Channel 1 gets its 4.5 V
                // and 0.05 A limits here but is switched on only in Test.
                StartTestRigol();
                StartTestAgilent();

                // Full-mask write of 0 to register 10 of slave 2. Test writes the same value
                // before the bootloader step.
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xffff, 0);

                // Cleared first so that a code left over from the previous board cannot pass as a
                // new scan. The scan is read back from FormStart.qrcode once the modal dialog
                // closes.
                FormStart.qrcode = null;
                FormQRCode QRFORM = new FormQRCode("Načti DPS");
                QRFORM.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                // A null scan is logged as "000000", and a short one is zero-padded for the
                // protocol only, e.g. "1234" becomes "001234". DPSmainserialnumber itself keeps
                // the unpadded text.
                Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, '0'));

                // Uses the non-short-circuit |, so all three comparisons run. "000000" matches
                // only when the scan itself was six zeros, since the padding above is not stored.
                if ((DPSmainserialnumber == "") | (DPSmainserialnumber == null) | (DPSmainserialnumber == "000000"))
                {
                    if (retry < 2) { retry += 1; goto takeanotherboard; }
                    Close();
                    return;
                }
                else
                {
                    //grinSentoLED
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 5, 0xff, 51);
                    //Wait for board to connect
                    FormWhatDoNext whatdonext = new FormWhatDoNext("Vložte DPS do fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                    // Shown without blocking, so the polling loop below can run while the prompt
                    // stays visible.
                    whatdonext.Show();

                    // Reads register 19 and keeps polling every 500 ms while the value read is
                    // above 100. DoEvents keeps the window painting during the wait.
                    ModbusReadFunction(MODBUSMASTER, 2, 19);
                    while (values[0] > 100)
                    {
                        ModbusReadFunction(MODBUSMASTER, 2, 19);
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(500);
                    }
                    whatdonext.Close();
                    //grinSentoLED_end

                    Test();
                }

                // FormStart.returnvalue holds the choice from EndTest's closing dialog. 1 starts
                // the next board, 2 sets work to "mechanical" and closes, 3 clears work and
                // closes, and 4 clears work and leaves the form open.
                if (FormStart.returnvalue == 1) { goto takeanotherboard; }
                else if (FormStart.returnvalue == 2) { FormStart.work = "mechanical"; Close(); }
                else if (FormStart.returnvalue == 3) { FormStart.work = ""; Close(); }
                else if (FormStart.returnvalue == 4) { FormStart.work = ""; }

            }
        }
        //START Tests
        private void Test()
        {
            // Counts one cycle of the fixture named by FormStart.kazetaNAME on the server for
            // every board tested.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);//Send number of masterboard cycles for revisions
            // error is reset per board so that ShowError's first-failure latch works again. Each
            // step below runs only while its node is still ticked.
            treeView1.SelectedNode = null; error = false;
            ///nahrani bootloaderu
            if (treeView1.Nodes[0].Checked == true)
            {
                // Selecting the node highlights the step currently running.
                treeView1.SelectedNode = treeView1.Nodes[0];

                // Register 10 is cleared with a full mask, then channel 1 powers the board with
                // channel 2 off. The one-second pause lets the supply settle before SWD
                // programming.
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xffff, 0);   //reset           
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                RIGOLDP832A.writeLine(":OUTP CH2,OFF");
                System.Threading.Thread.Sleep(1000);
                // FormStart.FW is loaded only here, yet the later test and final uploads search
                // that same table, so they rely on this step having run for the current product.
                FindFWs(FormStart.moduleID);

                //nahrava se bootloader
                Writelog("UploadChip FW - bootloader");
                // The option text is passed verbatim as preargs to the processor's programming
                // method. It sets option bytes RDP=0 and IWDG_SW=1, then erases (-ME) and programs
                // (-P).
                UploadChip("U1a", "-c SWD UR -OB RDP=0 -OB IWDG_SW=1 -ME -P", "", treeView1.Nodes[0]);
                System.Threading.Thread.Sleep(1000);
                // Channel 1 is cycled off and on, one second each, so the freshly written
                // bootloader starts from power-up.
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                System.Threading.Thread.Sleep(1000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                System.Threading.Thread.Sleep(1000);
                // The port is read once, with no wait beyond the pauses above. Only the presence
                // of "RUN" is logged; its absence raises no error here.
                string portdata = STLinkport.ReadExisting(); if (portdata.Contains("RUN")) { Writelog("Bootloader RUN - OK"); }
            }///end of nahrani bootloaderu
                       
            ///nahrani testovaci aplikace
            if (treeView1.Nodes[1].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[1];

                Writelog("UploadChip FW - test");
                // "-Rst" goes in as postargs, so the programmer resets the chip after writing the
                // test application.
                UploadChip("U1b", "-c SWD UR -P", "-Rst", treeView1.Nodes[1]);
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                // Two-second power cycle, then two seconds more for the test application to print
                // its banner before the buffer is read.
                System.Threading.Thread.Sleep(2000);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                System.Threading.Thread.Sleep(2000);
                // "READY" anywhere in the buffered text counts as started. Anything else latches a
                // failure through ShowError.
                string portdata = STLinkport.ReadExisting(); if (portdata.Contains("READY"))
                {
                    Writelog("Test aplication READY - OK");
                }
                else
                {
                    Writelog("Test aplication READY - ERROR");
                    ShowError("Test aplication READY - ERROR");
                }
            }///end of nahrani testovaci aplikace

            ///RFCalibrate
            if (treeView1.Nodes[2].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[2];

                Writelog("SA44A init");
                // Calibration runs only when the analyser both connects and accepts SAConfig. Each
                // failure latches through ShowError, which unticks the later RF steps as well.
                if (spektrak.Connect() == false)
                {
                    ShowError("Not possible configure spectrum analyser!");
                }
                else
                {
                    Writelog("Spectrum analyser found: " + spektrak.DevInfo());
                    if (spektrak.SAConfig() == false)
                    {
                        Writelog("ERROR not possible configure spectrum analyser");
                        ShowError("Not possible configure spectrum analyser!");
                    }
                    else
                    {
                        // TestRFCalibrate already colours the node and calls ShowError on failure.
                        // The ShowError call in the else branch then does nothing, because error
                        // is already true.
                        if (TestRFCalibrate(treeView1.Nodes[2]))
                        {
                            treeView1.Nodes[2].Checked = false;
                            treeView1.Nodes[2].BackColor = Color.LightGreen;
                        }
                        else
                        {
                            treeView1.Nodes[2].Checked = false;
                            treeView1.Nodes[2].BackColor = Color.Red;
                            ShowError("TestWriteRFcalibration - ERROR");
                        }
                    }
                }
            }///end of RFCalibrate


            ///TestWriteRFcalibration
            if (treeView1.Nodes[3].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[3];

                // Writes calibrationfinal, the value stored by the calibration step, to the board.
                if (TestWriteRFcalibration(treeView1.Nodes[3]))
                {
                    treeView1.Nodes[3].Checked = false; treeView1.Nodes[3].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[3].Checked = false; treeView1.Nodes[3].BackColor = Color.Red; ShowError("TestWriteRFcalibration - ERROR");
                }
            }///end of TestWriteRFcalibration
       
            ///TestRFChannelUsage
            if (treeView1.Nodes[4].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[4];

                // TestRFChannelUsage returns false on some serial-reply failures without calling
                // ShowError itself, so the else branch is where those get latched.
                if (TestRFChannelUsage(treeView1.Nodes[4])) { treeView1.Nodes[4].Checked = false; treeView1.Nodes[4].BackColor = Color.LightGreen; }
                else { treeView1.Nodes[4].Checked = false; treeView1.Nodes[4].BackColor = Color.Red; ShowError("TestRFChannelUsage - ERROR"); }
            }///end of TestRFChannelUsage

            ///TEST - LCD
            if (treeView1.Nodes[5].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[5];
                // Steps with no return value tick off and colour their own node.
                TestLCD(treeView1.Nodes[5]);
            }///end TEST - LCD

            ///TEST - KNOB
            if (treeView1.Nodes[6].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[6];
                TestKNOB(treeView1.Nodes[6]);
            }///end TEST - KNOB

            ///TEST - TEMPERATURE
            if (treeView1.Nodes[7].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[7];
                TestTemperature(treeView1.Nodes[7]);
            }///END TEST - TEMPERATURE


            ///TEST - HUMIDITY
            if (treeView1.Nodes[8].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[8];
                TestHumidity(treeView1.Nodes[8]);
            }///END TEST - HUMIDITY



            ///TEST - CO2
            if (treeView1.Nodes[9].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[9];
                TestCO2(treeView1.Nodes[9]);
            }///END TEST - CO2

            ///SET RF address
            if (treeView1.Nodes[10].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[10];
                // SETRFAddress does not call ShowError when the server calls fail, so the else
                // branch records those cases.
                if (SETRFAddress(treeView1.Nodes[10]))
                {
                    treeView1.Nodes[10].Checked = false; treeView1.Nodes[10].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[10].Checked = false; treeView1.Nodes[10].BackColor = Color.Red; ShowError("SET RFaddress - ERROR");
                }
            }///END SET RF address

            ///TEST - low power mode
            if (treeView1.Nodes[11].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[11];
                LowPowerMode(treeView1.Nodes[11]);
            }///END TEST - low power mode

            ///nahravani parametrizacniho sektoru
            if (treeView1.Nodes[12].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[12];
                Writelog("Parametrization sector");
                // UploadParametrization returns 0 only when a file exists and the programmer's
                // exit code is nonzero. A product without a parametrization file counts as passed.
                if (UploadParametrization("-c SWD UR -P", "", treeView1.Nodes[12]) == 0) { ShowError("Parametrization upload ERROR"); }
            }///konec parametrizacniho sektoru
                        
                        
            ///nahrani finalni aplikace
            if (treeView1.Nodes[13].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[13];

                Writelog("UploadChip FW - final");
                // With RDP "1", for example, the postargs read "0x08000000 -OB BOR_LEV=1 -OB
                // IWDG_SW=0 -OB RDP=1 -Rst", so protection is set and the chip is reset after the
                // final image is written.
                UploadChip("U1c", "-c SWD UR -P", "0x08000000 -OB BOR_LEV=1 -OB IWDG_SW=0 -OB RDP=" + RDP + " -Rst", treeView1.Nodes[13]);

            }///end of nahrani finalni aplikace

            ///Spektrogram
            if (treeView1.Nodes[14].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[14];

                CreateSpectrogram(treeView1.Nodes[14]);
            }///end of Spektrogram

            ///Create label
            if (treeView1.Nodes[15].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[15];

                // Any earlier ShowError unticks this node, so registration and label printing
                // happen only for boards with no latched failure.
                CreateLabel(FormStart.moduleID, treeView1.Nodes[15]);
                treeView1.Refresh();
                Application.DoEvents();
            }///end of Create label
            // Runs whether or not a step failed, so results are always sent and the board is
            // always powered down.
            EndTest();
        }

        private void EndTest()
        {
            // Sent before the power is removed, with error as the overall verdict.
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);

            // The analyser is closed for every board. The next board's calibration step connects
            // again.
            spektrak.Close();

            //ResetBoardAndDisconectallperifery
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xffff, 0x40);  //reset
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            Writelog("Power disconnected.");

            // The large verdict button shows the result, and a failed board also sends the log by
            // e-mail under the form's name.
            if (error == false) { BtInfo.BackColor = Color.Green; BtInfo.Text = "OK"; BtInfo.Visible = true; }
            else { BtInfo.BackColor = Color.Red; BtInfo.Text = "ERROR"; BtInfo.Visible = true; email.SEND(this.Name, TbLog.Text); }

            FormWhatDoNext whatdonext = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            // Modal. Its choice stays in FormStart.returnvalue for Start to act on after Test
            // returns.
            whatdonext.ShowDialog();
        }
        /// <summary>
        /// On a clean run this blinks register 13 twice at 100 ms, registers the uploaded firmware
        /// against the board on the server, then asks whether to print a label.
        /// </summary>
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            //grinSentoLED
            if (error == false)
            {
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0f00);
                System.Threading.Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0);
                System.Threading.Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0f00);
                System.Threading.Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0);
            }
            // The trailing comma of FWID is removed before sending, e.g. "12,34," becomes "12,34".
            // An empty FWID is sent as is.
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps" +
                                                                "&vyrobni_cislo_dps=" + DPSmainserialnumber +
                                                                "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID +
                                                                "&id_adresace=" + addressID +
                                                                "&id_fixtury=" + findsetting.FindValueOf("Kazeta") +
                                                                "&id_zamestnance=" + FormStart.UzivatelID +
                                                                "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID), "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // Success requires the first reply line to equal "OK;" plus the unpadded serial
            // exactly, e.g. "OK;1234" for serial "1234".
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");
                if (printlabel == true)
                {
                    FormWhatDoNext whatdonext = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                    whatdonext.ShowDialog();

                    // Choice 1 (first button) turns printing off for the rest of the session,
                    // choice 3 (third button) prints and keeps it on, and any other choice turns
                    // it off.
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            printlabel = false;
                            break;
                        case 3:
                            string TestedOn = "Otestovano na: " + FormStart.kazetaNAME;
                            string PN = "PN: " + FormStart.moduleID;
                            string DPS = DPSname;
                            string USER = FormStart.uzivatelJmeno;
                            string DateNtime = DateTime.Now.ToString();
                            string SerialNumber = DPSmainserialnumber;
                            string BarCode = "DPSSN: " + DPSmainserialnumber;
                            string BarCodeText = "TESTED";
                            string PrintCopy = "1";
                            string PrinterName = FormStart.printerNAME;
                            // The label fields are passed to PrintLabelviamng.Print positionally,
                            // ten strings in a fixed order.
                            PrintLabelviamng print = new PrintLabelviamng();

                            //print label via server
                            print.Print(TestedOn, PN, DPS, USER, DateNtime, SerialNumber, BarCode, BarCodeText, PrintCopy, PrinterName);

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
                // A failed registration is reported by message box and protocol line only; the
                // error flag keeps its value.
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
            }

            // Unticked on every path, whatever the registration result.
            node.Checked = false;
        }
        /// <summary>
        /// Records only the first failure per board: the LED blink, the label dialog, the protocol
        /// line and the unticking all run only while error is still false.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (error == false)
            {
                //grinSentoLED
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0f00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0f00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0f00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0);


                FormWhatDoNext whatdonext = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                whatdonext.ShowDialog();
                // Choice 1 prints an error label, choice 3 prints nothing, and choice 4 opens
                // AT.FormShowDefects.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // Padding to 130 characters keeps both Substring calls in range. A
                        // 20-character message gives INFO1 as the text plus 40 spaces and INFO2 as
                        // 70 spaces. Text beyond 130 characters does not reach the label.
                        chyba = chyba.PadRight(130, ' ');
                        string INFO = "ERROR: ";
                        string INFO1 = chyba.Substring(0, 60);
                        string INFO2 = chyba.Substring(60, 70);
                        string USER = FormStart.uzivatelJmeno;
                        string DateNtime = DateTime.Now.ToString();
                        string SerialNumber = DPSmainserialnumber;
                        string BarCode = DPSmainserialnumber;
                        string BarCodeText = "ERROR";
                        string PrintCopy = "1";
                        string PrinterName = FormStart.printerNAME;
                        PrintLabelviamng print = new PrintLabelviamng();

                        //print label via server
                        print.Print(INFO, INFO1, INFO2, USER, DateNtime, SerialNumber, BarCode, BarCodeText, PrintCopy, PrinterName);
                        break;
                    case 3:

                        break;
                    case 4:
                        AT.FormShowDefects showdefects = new AT.FormShowDefects();
                        showdefects.ShowDialog();
                        break;
                }

                // In case 1 the padded text is what gets logged, because chyba was reassigned
                // above.
                Writeprotocol("ERROR", chyba, "ERROR");
                Writelog("ERROR " + chyba);
                // Unticking every node makes each later "if Checked" in Test false, so the
                // sequence runs no further steps and goes straight to EndTest.
                foreach (TreeNode item in treeView1.Nodes)
                {
                    item.Checked = false;
                }
                // Set last, so a second ShowError for the same board does nothing.
                error = true;
            }
        }
        /// <summary>
        /// Loads the firmware table for the product. The first reply line is blanked, and each
        /// remaining non-empty line is split on ';'.
        /// </summary>
        private void FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            datafromserver[0] = "";
            int x = 0;
            // Counted after the first line is blanked, so that line does not take a row.
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];
            foreach (String stringR in datafromserver)
            {
                if (stringR != "")
                {
                    rozdelenaradka = stringR.Split(';');

                    // Row layout: [0] field 4, the designation UploadChip matches; [1] field 3,
                    // matched against processor types; [2] field 2, a path with '/' turned into
                    // '\'; [3] field 0, the id collected into FWID.
                    FormStart.FW[x, 0] = rozdelenaradka[4];
                    FormStart.FW[x, 1] = rozdelenaradka[3];
                    FormStart.FW[x, 2] = rozdelenaradka[2].Replace("/", "\\");
                    FormStart.FW[x, 3] = rozdelenaradka[0];
                    // DPSname and DPSID are overwritten on each row, so the last row's values
                    // remain.
                    DPSname = rozdelenaradka[6];
                    DPSID = rozdelenaradka[5];
                    x += 1;
                }
            }
        }
        /// <summary>
        /// Looks for a firmware row whose processor column contains a known processor type and
        /// whose designation contains oznaceninaDPS, e.g. "U1a". The paired method name from
        /// FormStart.PROCESORTYPE[s, 1] then does the upload.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, string preargs, string postargs, TreeNode node)
        {
            for (int k = 0; k < FormStart.FW.GetLength(0); k++)
            {
                for (int s = 0; s < FormStart.PROCESORTYPE.GetLength(0); s++)
                {
                    if (FormStart.FW[k, 1].Contains(FormStart.PROCESORTYPE[s, 0]))
                    {
                        if (FormStart.FW[k, 0].ToString().Contains(oznaceninaDPS))
                        {
                            #region H1_kontrola_zda_je_fce_zaregistrovana_pro_dany_procesor
                            string processornemethod = FormStart.PROCESORTYPE[s, 1];
                            // An empty method name stops the upload with a message box only; error
                            // stays unchanged.
                            if (FormStart.PROCESORTYPE[s, 1] == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                                return;
                            }
                            #endregion

                            #region H2_kontrola_zda_je_dps_volna_k_programovani
                            // The server availability check runs only when a code was scanned. The
                            // non-short-circuit & evaluates both comparisons.
                            if (FormStart.qrcode != "" & FormStart.qrcode != null)
                            {
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani" +
                                        "&vyrobni_cislo_dps=" + FormStart.qrcode +
                                        "&id_zamestnance=" + FormStart.UzivatelID +
                                        "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");

                                // Replies with error;1, error;4 and error;5 end the upload.
                                // Error;2 and error;3 offer to release the board. Any other error
                                // reply latches, and break leaves the processor-type loop so the
                                // search goes on with the next firmware row.
                                if (datafromserver[0].Contains("error;") == true)
                                {
                                    if (datafromserver[0].Contains("error;1") == true)
                                    {
                                        ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                        return;
                                    }

                                    if (datafromserver[0].Contains("error;2") == true)
                                    {
                                        // Yes sends a release request, and a reply containing "OK"
                                        // jumps straight to the upload. No latches the server's
                                        // message and returns.
                                        DialogResult result = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                        if (result == DialogResult.Yes)
                                        {
                                            string[] Stringdata = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani" +
                                                    "&vyrobni_cislo_dps=" + FormStart.qrcode +
                                                    "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                            Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                            if (Stringdata[0].Contains("OK") == false || Stringdata[0] == null)
                                            {
                                                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + Stringdata[0]);
                                                return;
                                            }
                                            else { goto gotooK; }
                                        }
                                        else { ShowError(datafromserver[0].Replace("error;", "")); return; }
                                    }

                                    if (datafromserver[0].Contains("error;3") == true)
                                    {
                                        DialogResult result = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                        if (result == DialogResult.Yes)
                                        {
                                            string[] Stringdata = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani" +
                                                    "&vyrobni_cislo_dps=" + FormStart.qrcode +
                                                    "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                            Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;", ""), "ERROR");
                                            if (Stringdata[0].Contains("OK") == false || Stringdata[0] == null)
                                            {
                                                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + Stringdata[0]);
                                                return;
                                            }
                                            else { goto gotooK; }
                                        }
                                        else { ShowError(datafromserver[0].Replace("error;", "")); return; }
                                    }

                                    if (datafromserver[0].Contains("error;4") == true)
                                    {
                                        ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                        return;
                                    }
                                    if (datafromserver[0].Contains("error;5") == true)
                                    {
                                        ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                        return;
                                    }
                                    ShowError(datafromserver[0].Replace("error;", ""));
                                    break;
                                }
                                else
                                {
                                    // Any reply without "error;", including the expected "OK;"
                                    // plus code, falls through to the upload.
                                    if (datafromserver[0] == "OK;" + FormStart.qrcode + "")
                                    {
                                        //data mozna OK
                                    }
                                }
                            gotooK:
                                #endregion
                                //tady uz je jasno ze se bude rvat s FW
                                System.Type thisType = this.GetType();
                                System.Reflection.MethodInfo theMethod = thisType.GetMethod(processornemethod);
                                int uploadreturn = (int)theMethod.Invoke(this, new object[] { oznaceninaDPS, preargs, postargs });

                                // The first successful upload records its id and path, turns the
                                // node green and returns.
                                if (uploadreturn == 1)
                                {
                                    Writeprotocol("FW", FormStart.FW[k, 2].ToString(), "OK");
                                    FWID = FWID + FormStart.FW[k, 3] + ",";
                                    FWNAME = FWNAME + FormStart.FW[k, 2] + ",";
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                    return;
                                }
                                else
                                {
                                    // A failed upload does not return, so the search continues
                                    // through the remaining rows after ShowError has latched.
                                    Writeprotocol("FW", "FW not uploaded to PCB." + DPSmainserialnumber, "ERROR");
                                    node.BackColor = Color.Red;
                                    node.Checked = false;
                                    ShowError("FW nelze nahrát do DPS" + DPSmainserialnumber);
                                }
                            }
                        }
                    }
                }
            }
            // Reached when no upload succeeded; a board not failed yet had no row for the designation
            // and a known processor type, so nothing was uploaded.
            ShowError("Nebyl nalezen FW " + oznaceninaDPS + " pro výrobek " + FormStart.moduleID);
        }
        /// <summary>
        /// Parameter 147 of the product can hold a pause in seconds before programming. A reply
        /// without "error" is parsed as whole seconds, e.g. "5" sleeps 5000 ms, and a non-numeric
        /// reply makes Convert.ToInt32 throw.
        /// </summary>
        public int UploadSTlink(string oznaceniprocesoru, string preargs, string postargs)
        {
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=147","").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);      
			Writelog("Přerušení výrobního testu - parametr 147: " + datafromserver[0]);
            if(!datafromserver[0].Contains("error"))
            {
            Writelog("Přerušení výrobního testu na " + datafromserver[0] + "s");
            System.Threading.Thread.Sleep(Convert.ToInt32(datafromserver[0])*1000); //čekání zadaný čas
            }
            /////FW STLINK
            STLINK stlink = new STLINK();
            // FoundFW picks the firmware for the designation into lastfirmware. The file is copied
            // over any previous copy in the local temp folder and programmed from there.
            stlink.FoundFW(oznaceniprocesoru);
            string directoryName = Path.GetDirectoryName(stlink.lastfirmware);
            File.Copy(stlink.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(stlink.lastfirmware), true);
           
			Writelog(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(stlink.lastfirmware) + " " + preargs + " " + postargs);
			stlink.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(stlink.lastfirmware), preargs, postargs);
            // The exit code becomes UploadChip's verdict: 0 returns 1 for success, anything else
            // returns 0.
            if (stlink.exitcode == 0)
            {
                Writelog("Processor ST upload OK.");
                return 1;
            }
            else
            {
                Writelog("Processor ST upload ERROR."); return 0;
            }
        }
        public int UploadParametrization(string preargs, string postargs, TreeNode node)
        {
            // Parameter 144 holds the path of the parametrization file. A reply containing "error"
            // means the product has none, and the step then counts as passed with a grey node.
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=144", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Parametrizační sektor - parametr 144: " + datafromserver[0]);
            if (!datafromserver[0].Contains("error"))
            {
                /////FW STLINK
                STLINK stlink = new STLINK();
                string directoryName = Path.GetDirectoryName(datafromserver[0]);
                string filename = Path.GetFileName(datafromserver[0]);
                // Copied over any previous copy in the temp folder, then programmed from that
                // local copy.
                File.Copy(datafromserver[0], @"C:\Pracovni\AT\Tempfiles\" + filename, true);

                Writelog(@"C:\Pracovni\AT\Tempfiles\" + filename + " " + preargs + " " + postargs);
                stlink.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + filename, preargs, postargs);

                if (stlink.exitcode == 0)
                {
                    Writelog("Parametrization upload OK.");
                    node.BackColor = Color.LightGreen; node.Checked = false; return 1;
                }
                else
                {
                    Writelog("Parametrization upload ERROR.Exit code: " + stlink.exitcode.ToString()); node.BackColor = Color.Red; node.Checked = false; return 0;
                }
            }

            else { Writelog("Parametrization not exist."); node.BackColor = Color.LightGray; node.Checked = false; return 1; }
        }
        //Reading, Writing and Printing
        void Form_Load(object sender, EventArgs e)
        {
            // The whole board cycle runs on the UI thread from Load. The DoEvents calls spread
            // through the code keep the window responsive during it.
            Start();
        }

        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            // Closes both serial links and the analyser. The supply is then left with both
            // channels at 0 A and 0 V under local control before its connection is closed.
            MODBUSMASTER.Close();
            STLinkport.Close();
            spektrak.Close();
            RIGOLDP832A.writeLine(":INST CH1");
            RIGOLDP832A.writeLine(":CURR 0.0");
            RIGOLDP832A.writeLine(":VOLT 0.0");
            RIGOLDP832A.writeLine(":INST CH2");
            RIGOLDP832A.writeLine(":CURR 0.0");
            RIGOLDP832A.writeLine(":VOLT 0.0");
            RIGOLDP832A.writeLine(":SYST:LOC");
            RIGOLDP832A.Close();
            // Releases the meter's lock first, so the instrument is usable from its front panel
            // afterwards.
            Agilent34410A.writeLine("SYST:LOCK:REL");
            Agilent34410A.Close();
        }

        private void CreateProtokol()
        {
            // Replaces the whole protocol text with a header line, then adds the user line.
            TbProtokol.Text = "----------------------FUNCTION TEST----------\r\n";
            Writeprotocol("USER", FormStart.uzivatelJmeno, "");
        }

        private void StartTestRigol()
        {
            // Port 5555. The *IDN? reply must contain the expected model text before any settings
            // are sent.
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                // Channel 1 gets a 0.05 A limit at 4.5 V and channel 2 is zeroed, with 100 ms
                // between commands and a further 2 s at the end. The outputs themselves are not
                // switched here.
                RIGOLDP832A.writeLine(":INST CH1");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 0.05");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 4.5");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":INST CH2");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 0.0");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 0");
                System.Threading.Thread.Sleep(100);
                System.Threading.Thread.Sleep(2000);
            }
            else
            {
                // A missing supply is reported but does not stop the run.
                Writelog("Power source RigolDP832 not connected!");
                MessageBox.Show("Power source RigolDP832 not connected!");
            }
        }//SET VALUES OF POWER 
        /// <summary>
        /// Connects to the meter on port 5025 and checks its *IDN? reply. Any exception is only
        /// logged, so a missing meter shows up later, when LowPowerMode queries it.
        /// </summary>
        private void StartTestAgilent()
        {
            try
            {
                Writelog("Připojení multimetru...");
                Agilent34410A.Connect(findsetting.FindValueOf("Agilent34410AIP"), 5025);
                System.Threading.Thread.Sleep(100); Agilent34410A.writeLine("*IDN?");
                if (Agilent34410A.readLine().Contains("Agilent"))
                {
                    Writelog("Multimeter AGILENT connected!");
                }
                else
                {
                    Writelog("Multimeter AGILENT NOT connected!");
                }
            }
            catch { Writelog("Multimeter AGILENT NOT connected!"); }
        }
        private void OpenPictures(object sender, EventArgs e)
        {
            // The as-cast yields null for any other sender type, which the check below skips. For
            // a picture box, the shell opens its ImageLocation.
            PictureBox senderPictureBox = sender as PictureBox;
            if (senderPictureBox != null)
            {
                System.Diagnostics.Process.Start(senderPictureBox.ImageLocation);
            }
        }
        //CommunicatioFunctions
        #region
        private void Writelog(string message)
        {
            // Line breaks become spaces so each entry stays on one timestamped line, e.g. "A\r\nB"
            // is logged as "A  B".
            message = message.Replace("\r", " ").Replace("\n", " ");
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            // Lets the text box repaint while long blocking steps run.
            Application.DoEvents();
            TbLog.Refresh();
        }
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            // "fce: message" is padded to 60 characters and followed by "|Status|". "CO2: Test
            // CO2" is 13 characters and gets 47 spaces; longer text gets no padding because the
            // loop count is then negative.
            string messagetext = fce + ": " + message;
            int missingcharscount = 60 - messagetext.Length;
            string messagetextextend = messagetext;
            for (int s = 0; s < missingcharscount; s++) { messagetextextend = messagetextextend + " "; }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + messagetextextend + "|" + Status + "|\r\n");
            Application.DoEvents();
        }
        #endregion

        #region LOG and protocol
        private delegate void BarCodeEnd();
        private void TbLog_Click(object sender, EventArgs e)
        {
            // Clicking the log moves the splitter to 700 pixels, giving the log more room.
            // Clicking the protocol moves it to 100.
            splitContainer6.SplitterDistance = 700;
            this.Refresh();
        }
        private void TbProtokol_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 100;
            this.Refresh();
        }
        #endregion

        #region UART
        private void OpenCommunicationwithmodule()
        {
            // Both branches apply the same settings. The second closes the port first, because
            // SerialPort does not allow PortName to change while the port is open.
            if (STLinkport.IsOpen == false)
            {
                STLinkport.PortName = findsetting.FindValueOf("STLinkport");
                STLinkport.BaudRate = 115200;
                STLinkport.DataBits = 8;
                STLinkport.Parity = System.IO.Ports.Parity.None;
                STLinkport.StopBits = System.IO.Ports.StopBits.One;
                // These 250 ms timeouts apply to blocking reads and writes. ReadExisting, which
                // most code here uses, returns at once regardless.
                STLinkport.ReadTimeout = 250;
                STLinkport.WriteTimeout = 250;
                STLinkport.Open();
            }
            else
            {
                STLinkport.Close();
                STLinkport.PortName = findsetting.FindValueOf("STLinkport");
                STLinkport.BaudRate = 115200;
                STLinkport.DataBits = 8;
                STLinkport.Parity = System.IO.Ports.Parity.None;
                STLinkport.StopBits = System.IO.Ports.StopBits.One;
                STLinkport.ReadTimeout = 250;
                STLinkport.WriteTimeout = 250;
                STLinkport.Open();
            }
        }
        // tester from ZSWR3xx service tool
        private bool TestRFCalibrate(TreeNode node)
        {
            float frekvenceres = 0;
            float amplituderes = 0;
            // Starts large so the first measured offset becomes the best. Each abort path
            // overwrites it with a large value, so the final check fails even if an earlier step
            // came close.
            float vzdalenost = 10000000;
            String respons;
            respons = function_UCA(UCA_FC.SetRFNosna, "1");
            // The board answers the carrier command with both lines, so the exact "N1\r\nN 1\r\n"
            // is expected. Any other reply skips the search, and the run then fails on distance.
            if (respons != "N1\r\nN 1\r\n")
            {
                Writelog("Invalid response on Carrier ON, resp: " + respons);
            }
            else
            {
                int x = 0;

                int vystup = 20; float smer = 1000000; float dif_min = 1000000; float dif_abs = 867950000;

                // Cleared before up to 32 search steps, so a failed search leaves -1 rather than a
                // previous board's setting.
                calibrationfinal = -1; for (x = 0; x < 32; x++)
                {
                    Writelog("");
                    function_UCA(UCA_FC.SetRFCal, vystup.ToString());
                    // 400 ms settling time after each new setting before the analyser is read.
                    Thread.Sleep(400);
                    int y = 3;
                    // Reads the peak up to three times, stopping early once it reaches -90 dBm or
                    // more.
                    do
                    {
                        if (y > 0)
                        {
                            spektrak.saGetMax(ref frekvenceres, ref amplituderes);
                            y--;
                        }
                        else
                        {
                            break;
                        }
                    } while (amplituderes < -90);

                    if (amplituderes < -90)
                    {
                        Writelog("No carrier found");
                        vzdalenost = 1000000;
                        break;
                    }

                    // The signed offset in Hz from the target. E.g. 867.98 MHz gives +30000 and a
                    // step of 30000/1500 = 20, moving the setting from 20 to 40. A 1200 Hz offset
                    // gives 0.8, so the step is 1.
                    smer = frekvenceres - dif_abs;
                    dif_min = smer; if (dif_min < 0) { dif_min = -dif_min; }

                    Writelog(string.Format("cal: {0}, frequence: {1:N3} MHz  amplitude: {2:N0} dBm, dif: {3:N0}", vystup, frekvenceres / 1000000, amplituderes, smer));
                    // A reading no closer than the best means the minimum was passed, so the
                    // search ends with the stored best.
                    if (dif_min < vzdalenost)
                    {
                        vzdalenost = dif_min;
                        calibrationfinal = vystup;
                        frekvencefinal = frekvenceres;
                        amplitudefinal = amplituderes;
                    }
                    else
                    {
                        Writelog("Calibration finished");
                        break;
                    }

                    dif_min = dif_min / 1500;
                    if (smer > 0)
                    {
                        if (dif_min > 2) { vystup += (int)dif_min; } else { vystup++; }
                        // Settings outside 0–63 end the search and force a failed result.
                        if (vystup > 63) { vzdalenost = 100000000; Writelog("Calibration not possible, cal > 63"); break; }
                    }
                    else
                    {
                        if (dif_min > 2) { vystup -= (int)dif_min; } else { vystup--; }
                        if (vystup < 0) { vzdalenost = 10000000; Writelog("Calibration not possible, cal < 0"); break; }
                    }
                }
                // x+1 is the number of steps when the loop ended by break.
                Writelog("Aproximation steps: -----------" + (x + 1) + "-----------");
                Writelog("Frequency  : " + String.Format("{0:N6}", (frekvencefinal / 1000000)) + " MHz");
                Writelog("Calibration: " + calibrationfinal);
                Writelog("Level      : " + String.Format("{0:N1}", amplitudefinal) + "dBm");
            }
            // The carrier is switched off on every path. A wrong reply is only logged.
            respons = function_UCA(UCA_FC.SetRFNosna, "0");
            string respons_t = "N0\r\nN 0\r\n";
            if (respons != respons_t)
            {
                Writelog("ERROR command N0");
            }

            // Passing requires the best offset to be below 2000 Hz.
            if (vzdalenost < 2000)
            {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1000000, amplitudefinal), "OK");
                node.BackColor = Color.LightGreen; node.Checked = false;
                return true;
            }
            else
            {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1000000, amplitudefinal), "ERROR");
                node.BackColor = Color.Red; node.Checked = false; ShowError("Calibration Error");
                // An extra modal notice follows ShowError's own dialog. The return value still
                // decides the node colour in Test.
                FormWhatDoNext p = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                p.ShowDialog(); 
                return false;
            }
        }
        /// <summary>
        /// The members are selected only by name in function_UCA's switch, so their numeric order
        /// carries no meaning over the wire.
        /// </summary>
        private enum UCA_FC
        {
            Connect,
            Close,
            ReadRegister,
            WriteRegister,
            ReadRFCal,
            WriteRFCal,
            ReadADCal,
            WriteADCal,
            ReadValue,
            SetRFRx,
            SetRFNosna,
            SetRFCal,
            SetECHO,
            ReadSN,
            WriteSN,
            SetLCD,
            ClearLCD,
            Reset,
            Read,
            LowEnergy,
            SetRFModulation,
        }
        /// <summary>
        /// Maps each command to the helper that sends its text to the board and returns the reply.
        /// The data argument is ignored by commands that take no value, and an unknown value
        /// returns "Error command.".
        /// </summary>
        string function_UCA(UCA_FC funkce, string data = "")
        {
            int order = (int)funkce;
            switch (order)
            {
                case (int)UCA_FC.Connect:
                    return spustMaster(data);
                case (int)UCA_FC.Close:
                    return MasterClose();
                case (int)UCA_FC.ReadRegister:
                    return ReadRegister(data);
                case (int)UCA_FC.WriteRegister:
                    return WriteRegister(data);
                case (int)UCA_FC.ReadRFCal:
                    return ReadRFCal();
                case (int)UCA_FC.WriteRFCal:
                    return WriteRFCal(data);
                case (int)UCA_FC.ReadADCal:
                    return ReadADCal();
                case (int)UCA_FC.WriteADCal:
                    return WriteADCal(data);
                case (int)UCA_FC.ReadValue:
                    return ReadValue();
                case (int)UCA_FC.SetRFRx:
                    return SetRFRx(data);
                case (int)UCA_FC.SetRFNosna:
                    return SetNosna(data);
                case (int)UCA_FC.SetRFCal:
                    return SetRFCal(data);
                case (int)UCA_FC.SetECHO:
                    return SetECHO(data);
                case (int)UCA_FC.ReadSN:
                    return ReadSN();
                case (int)UCA_FC.WriteSN:
                    return WriteSN(data);
                case (int)UCA_FC.SetLCD:
                    return SetLCD();
                case (int)UCA_FC.ClearLCD:
                    return ClearLCD();
                case (int)UCA_FC.Reset:
                    return Reset();
                case (int)UCA_FC.Read:
                    return Read_UCA();
                case (int)UCA_FC.LowEnergy:
                    return Write_UCA("P1");
                case (int)UCA_FC.SetRFModulation:
                    return SetModulation(data);
                default:
                    return "Error command.";
            }
        }    //FUNCTION_READ_AND_WRITE
        string ReadRegister(string data)
        {
            // Drains and logs anything left in the buffer, so the read after the command sees only
            // this command's reply.
            Read_UCA_buffer(); //control chars in buffer
            // Reads immediately after sending with no pause. The first two characters of the reply
            // are dropped, and a reply shorter than two characters is returned unchanged.
            Write_UCA("R " + data); pom1 = (Read_UCA()); if (pom1.Length < 2)
            { return pom1; }
            else return pom1.Substring(2);
        }
        string WriteRegister(string data)
        {
            Read_UCA_buffer(); //control chars in buffer
            Write_UCA("W " + data); pom1 = (Read_UCA()); if (pom1.Length < 2)
            { return pom1; }
            else return pom1.Substring(2);
        }
        string ReadRFCal()
        {
            Read_UCA_buffer(); //control chars in buffer
            Write_UCA("C"); pom1 = (Read_UCA()); if (pom1.Length < 2)
            { return pom1; }
            else return pom1.Substring(2);
        }
        string WriteRFCal(string data)
        {
            Read_UCA_buffer(); //control chars in buffer
            // Sends "C" plus the value and returns the full reply after 100 ms.
            // TestWriteRFcalibration compares it whole, e.g. "C27\r\nC 27\r\n" for value 27.
            Write_UCA("C" + data); System.Threading.Thread.Sleep(100); return Read_UCA();
        }
        string ReadADCal()
        {
            Read_UCA_buffer(); //control chars in buffer
            Write_UCA("M"); System.Threading.Thread.Sleep(50); pom1 = (Read_UCA()); return pom1;
        }
        string WriteADCal(string data)
        {
            Read_UCA_buffer(); //control chars in buffer
            Write_UCA("M" + data); System.Threading.Thread.Sleep(100); return Read_UCA();
        }
        string ReadValue()
        {
            Read_UCA_buffer(); //control chars in buffer
            // Waits 1500 ms before reading. The temperature, humidity and CO2 tests cut their
            // readings from this reply at fixed character offsets.
            Write_UCA("A"); System.Threading.Thread.Sleep(1500);
            pom1 = (Read_UCA()); if (pom1.Length < 2)
            { return pom1; }
            else return pom1.Substring(2);
        }
        string SetRFRx(string data)
        {
            Read_UCA_buffer(); //control chars in buffer
            // Only "1" and "0" are sent. Any other input returns "error input value" without
            // touching the port.
            if (data == "1") { Write_UCA("F1"); }
            else if (data == "0") { Write_UCA("F0"); }
            else { return "error input value"; }
            System.Threading.Thread.Sleep(500); return Read_UCA();
        }
        string SetNosna(string data)
        {
            Read_UCA_buffer(); //control chars in buffer
            if (data == "1") { Write_UCA("N1"); }
            else if (data == "0") { Write_UCA("N0"); }
            else { return "error input value"; }
            System.Threading.Thread.Sleep(100); return Read_UCA();
        }
        string SetModulation(string data)
        {
            Read_UCA_buffer(); //control chars in buffer
            if (data == "1") { Write_UCA("X1"); }
            else if (data == "0") { Write_UCA("X0"); }
            else { return "error input value"; }
            System.Threading.Thread.Sleep(100); return Read_UCA();
        }
        string SetRFCal(string data)
        {
            Read_UCA_buffer(); //control chars in buffer
            Write_UCA("O" + data); System.Threading.Thread.Sleep(100); return Read_UCA();
        }
        string SetECHO(string data)
        {
            Read_UCA_buffer(); //control chars in buffer
            if (data == "1") { Write_UCA("E 1"); }
            else if (data == "0") { Write_UCA("E 0"); }
            else { return "error input value"; }
            System.Threading.Thread.Sleep(200); return Read_UCA();
        }
        string ReadSN()
        {
            Read_UCA_buffer(); //control chars in buffer
            Write_UCA("S"); System.Threading.Thread.Sleep(200); pom1 = (Read_UCA()); if (pom1.Length < 2)
            { return pom1; }
            else return pom1.Substring(2);
        }
        string WriteSN(string data)
        {
            Read_UCA_buffer(); //control chars in buffer
            Write_UCA("S" + data); System.Threading.Thread.Sleep(200); return Read_UCA();
        }
        string Reset()
        {
            Read_UCA_buffer(); //control chars in buffer
            // Reset, SetLCD and ClearLCD send their command without reading a reply and return
            // fixed text.
            Write_UCA("B 1"); return "Reset sended.";
        }
        string SetLCD()
        {
            Read_UCA_buffer(); //control chars in buffer
            Write_UCA("L 1"); return "1";
        }
        string ClearLCD()
        {
            Read_UCA_buffer(); //control chars in buffer
            Write_UCA("L 0"); return "0";
        }
        string Read_UCA_buffer()
        {
            string rx;
            // Returns the stale text it logged, or an empty string when the buffer was empty.
            rx = Read_UCA(); if (rx != "")
            {
                Writelog("Error bad text: \"" + rx + "\"");
            }
            else { rx = ""; }
            return rx;
        }
        string Write_UCA(string data)
        {
            // With the port closed nothing is sent and an empty string comes back. Otherwise the
            // command goes out with CR LF appended and is echoed to the log.
            if (!STLinkport.IsOpen)
            {
                return "";
            }
            else
            {
                STLinkport.Write(data + "\r\n");
                Writelog("Write: \"" + data + "\"");
                this.Refresh(); return data;
            }
        }
        string Read_UCA()
        {
            if (!STLinkport.IsOpen)
            {
                return "";
            }
            else
            {
                // ReadExisting does not wait, so callers sleep before calling. The text is cut at
                // the first " \r\n", so "X 1 \r\nrest" becomes "X 1". Replies without that
                // sequence keep their CR LF, which is why the expected strings include it.
                string rx = STLinkport.ReadExisting(); Writelog("Read: \"" + rx + "\""); int shortindex = rx.IndexOf(" \r\n"); if (shortindex > -1) rx = rx.Substring(0, shortindex); return rx;
            }
        }

        /// <summary>
        /// Opens the named port for the board link and reports "1" or "0" as text.
        /// </summary>
        private string spustMaster(string com)
        {
            if (STLinkport.IsOpen == false)
            {
                try
                {
                    STLinkport.PortName = com;
                    STLinkport.BaudRate = 115200;  //rychlost spojení
                    STLinkport.DataBits = 8;     //počet datových bitů
                    STLinkport.Parity = Parity.None;   //parita
                    STLinkport.StopBits = StopBits.One;   //stopbity
                    // Set before Open, since SerialPort rejects buffer size changes on an open
                    // port. The Close that follows does nothing on a port that is not open.
                    STLinkport.WriteBufferSize = 30000;  //výchozí velikost datového zásobníku
                    STLinkport.Close();         //pokusí se o uzavření spojení - pro jistotu 
                    STLinkport.Open();          //otevře port
                    STLinkport.DiscardOutBuffer();   //vyček výstupní zásobník
                    STLinkport.DiscardInBuffer();   //vyček vstipní zásobník
                    Writelog("Spusten com pro mastra");
                    // The 10 s timeout governs blocking reads only; ReadExisting right after it
                    // returns immediately and just clears input.
                    STLinkport.ReadTimeout = 10000;  //maximální doba čekání na příjem dat
                    STLinkport.ReadExisting();      //načte všechna data ze vstupního zásobníku
                    return "1";             //vše se podařilo
                }
                catch //pokud se nepodaří otevřít port, vyskočí chybová hláška
                {
                    Writelog("Nepodarilo se spustit com pro mastra");
                    return "0";
                }
            }
            else
            {
                // An already open port is reopened with its current settings, and the com argument
                // is not used.
                Writelog("Mastr byl spusten zavrel jsem ho a znovu otevrel");
                STLinkport.Close();                    //pokusí se o uzavření spojení - pro jistotu 
                STLinkport.Open();
                return "1";
            }
        }

        private string MasterClose()
        {
            try
            {
                STLinkport.Close();
                Writelog("Master Zavren.");
                return "1";
            }
            catch //pokud se nepodaří zavřít port, vyskočí chybová hláška
            {
                Writelog("Nepodarilo se Zavrit com pro mastra");
                return "0";
            }
        }
        //from  ZSWR3xx service tool
        bool TestWriteRFcalibration(TreeNode node)
        {
            // Writes calibrationfinal, which keeps the last value TestRFCalibrate stored in this
            // form. The board must answer with both lines exactly.
            string response; response = function_UCA(UCA_FC.WriteRFCal, calibrationfinal.ToString());
            string response_t = "C" + calibrationfinal.ToString() + "\r\nC " + calibrationfinal.ToString() + "\r\n";
            Writelog("Požadovaná odpověď: " + response_t + ", vyčtená odpoveď: "+response);

            if (response != response_t)
            {
                Writeprotocol("SET", "Save RF Calibration", "ERROR");
                node.BackColor = Color.Red; node.Checked = false; ShowError("RF calibration write failed");
                FormWhatDoNext p = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                p.ShowDialog(); 
                return false;
            }
            else
            {
                Writeprotocol("SET", "Save RF Calibration: " + calibrationfinal, "OK");
                node.BackColor = Color.LightGreen; node.Checked = false;
                return true;
            }
        }
        /// <summary>
        /// With modulation on, each of three bandwidth setups needs both neighbouring levels far
        /// enough below the carrier level RFlow, and transmit emissions above 1 GHz must stay under
        /// -30 dBm. With the receiver on instead, emissions must stay under -57 dBm below 1 GHz and
        /// -47 dBm above it.
        /// </summary>
        bool TestRFChannelUsage(TreeNode node)
        {
            float frekvenceres = 0;
            float amplituderes = 0;
            float RFmaxlow = 0, RFminlow = 0, RFlow = 0;
            float RFmaxhigh = 0, RFhigh = 0;
            String response; response = function_UCA(UCA_FC.SetRFModulation, "1");
            if (response != "X1\r\nX 1\r\n")
            {
                Writelog("Invalid response on Modulation ON, resp: " + response);
                // Returns without colouring the node; Test then marks it red and latches the
                // failure.
                return false;
            }
            else
            {
                #region 1xchBW
                spektrak.SAConfig1chBW();
                spektrak.saGetMax1ChBW(ref RFmaxlow, ref RFminlow, ref frekvenceres, ref RFlow, ref RFmaxhigh, ref RFhigh);

                Writelog(string.Format("chb 1: "));
                Writelog("Frequency Max Lo      : " + String.Format("{0:N6}", (RFmaxlow / 1000000)) + " MHz");
                Writelog("Level Lo              : " + String.Format("{0:N1}", RFminlow) + "dBm");
                Writelog("Level Lo Rel          : " + String.Format("{0:N1}", (RFminlow - RFlow)) + "dBm");
                Writelog("Frequency Max Center  : " + String.Format("{0:N6}", (frekvenceres / 1000000)) + " MHz");
                Writelog("Level Center          : " + String.Format("{0:N1}", RFlow) + "dBm");
                Writelog("Frequency Max Hi      : " + String.Format("{0:N6}", (RFmaxhigh / 1000000)) + " MHz");
                Writelog("Level Hi              : " + String.Format("{0:N1}", RFhigh) + "dBm");
                Writelog("Level Hi Rel          : " + String.Format("{0:N1}", (RFhigh - RFlow)) + "dBm");
                // Relative levels are neighbour level minus carrier level. With the carrier at -10
                // dBm and a neighbour at -45 dBm the result is -35 dB, which passes the 1×ChBW
                // limit of -30 dB but would fail the -36 dB limit used for 2× and 5×.
                if ((RFhigh - RFlow) < -30 && (RFminlow - RFlow) < -30)
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", (RFminlow - RFlow), (RFhigh - RFlow)), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", (RFminlow - RFlow), (RFhigh - RFlow)), "ERROR");
                    node.BackColor = Color.Red; node.Checked = false; ShowError("Channel Usage Error");
                    FormWhatDoNext p = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    p.ShowDialog(); 
                    return false;
                }
                #endregion
                #region 2xchBW
                spektrak.SAConfig2chBW();
                spektrak.saGetMax2ChBW(ref RFmaxlow, ref RFminlow, ref frekvenceres, ref RFlow, ref RFmaxhigh, ref RFhigh);

                Writelog(string.Format("chb 2: "));
                Writelog("Frequency Max Lo      : " + String.Format("{0:N6}", (RFmaxlow / 1000000)) + " MHz");
                Writelog("Level Lo              : " + String.Format("{0:N1}", RFminlow) + "dBm");
                Writelog("Level Lo Rel          : " + String.Format("{0:N1}", (RFminlow - RFlow)) + "dBm");
                Writelog("Frequency Max Center  : " + String.Format("{0:N6}", (frekvenceres / 1000000)) + " MHz");
                Writelog("Level Center          : " + String.Format("{0:N1}", RFlow) + "dBm");
                Writelog("Frequency Max Hi      : " + String.Format("{0:N6}", (RFmaxhigh / 1000000)) + " MHz");
                Writelog("Level Hi              : " + String.Format("{0:N1}", RFhigh) + "dBm");
                Writelog("Level Hi Rel          : " + String.Format("{0:N1}", (RFhigh - RFlow)) + "dBm");
                if ((RFhigh - RFlow) < -36 && (RFminlow - RFlow) < -36)
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (RFminlow - RFlow), (RFhigh - RFlow)), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (RFminlow - RFlow), (RFhigh - RFlow)), "ERROR");
                    node.BackColor = Color.Red; node.Checked = false; ShowError("Channel Usage Error");
                    FormWhatDoNext p = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    p.ShowDialog(); 
                    return false;
                }
                #endregion
                #region 5xchBW
                spektrak.SAConfig5chBW();
                // This measurement also fills spectrogram by reference.
                spektrak.saGetMax5ChBW(ref RFmaxlow, ref RFminlow, ref frekvenceres, ref RFlow, ref RFmaxhigh, ref RFhigh, ref spectrogram);

                Writelog(string.Format("chb 5: "));
                Writelog("Frequency Max Lo      : " + String.Format("{0:N6}", (RFmaxlow / 1000000)) + " MHz");
                Writelog("Level Lo              : " + String.Format("{0:N1}", RFminlow) + "dBm");
                Writelog("Level Lo Rel          : " + String.Format("{0:N1}", (RFminlow - RFlow)) + "dBm");
                Writelog("Frequency Max Center  : " + String.Format("{0:N6}", (frekvenceres / 1000000)) + " MHz");
                Writelog("Level Center          : " + String.Format("{0:N1}", RFlow) + "dBm");
                Writelog("Frequency Max Hi      : " + String.Format("{0:N6}", (RFmaxhigh / 1000000)) + " MHz");
                Writelog("Level Hi              : " + String.Format("{0:N1}", RFhigh) + "dBm");
                Writelog("Level Hi Rel          : " + String.Format("{0:N1}", (RFhigh - RFlow)) + "dBm");
                if ((RFhigh - RFlow) < -36 && (RFminlow - RFlow) < -36)
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (RFminlow - RFlow), (RFhigh - RFlow)), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (RFminlow - RFlow), (RFhigh - RFlow)), "ERROR");
                    node.BackColor = Color.Red; node.Checked = false; ShowError("Channel Usage Error");
                    FormWhatDoNext p = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    p.ShowDialog(); 
                    return false;
                }
                #endregion
                #region emission > 1G
                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref frekvenceres, ref amplituderes);

                Writelog(string.Format("emission > 1 GHz: "));
                Writelog("Frequency Max         : " + String.Format("{0:N6}", (frekvenceres / 1000000)) + " MHz");
                Writelog("Level                 : " + String.Format("{0:N1}", amplituderes) + "dBm");
                // Absolute limit on the strongest transmit emission above 1 GHz.
                if (amplituderes < -30)
                {
                    Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", (frekvenceres / 1000000), amplituderes), "OK");
                }
                else
                {
                    Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", (frekvenceres / 1000000), amplituderes), "ERROR");
                    node.BackColor = Color.Red; node.Checked = false; ShowError("Tx Emission Error");
                    FormWhatDoNext p = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při vysílání ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    p.ShowDialog(); 
                    return false;
                }
                #endregion
            }
            /*------------------TX////RX------------------*/
            response = function_UCA(UCA_FC.SetRFModulation, "0");
            string response_t = "X0\r\nX 0\r\n";
            if (response != response_t)
            {
                Writelog("ERROR command X0");
            }

            // The receive emission checks run only when the board echoes "F1" exactly.
            response = function_UCA(UCA_FC.SetRFRx, "1");
            if (response != "F1\r\nF 1\r\n")
            {
                Writelog("Invalid response on Rx ON, resp: " + response);
                return false;
            }
            else
            {
                #region emission < 1G
                spektrak.SAConfigEmissionLB();
                spektrak.saGetMaxEmissionLB(ref frekvenceres, ref amplituderes);

                Writelog(string.Format("emission < 1 GHz: "));
                Writelog("Frequency Max         : " + String.Format("{0:N6}", (frekvenceres / 1000000)) + " MHz");
                Writelog("Level                 : " + String.Format("{0:N1}", amplituderes) + "dBm");
                if (amplituderes < -57)
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", (frekvenceres / 1000000), amplituderes), "OK");
                }
                else
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", (frekvenceres / 1000000), amplituderes), "ERROR");
                    node.BackColor = Color.Red; node.Checked = false; ShowError("Rx Emission Error");
                    FormWhatDoNext p = new FormWhatDoNext("Nevyhovuje emisema pod 1 GHz při příjmu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    p.ShowDialog(); 
                    return false;
                }
                #endregion
                #region emission > 1G
                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref frekvenceres, ref amplituderes);

                Writelog(string.Format("emission > 1 GHz: "));
                Writelog("Frequency Max         : " + String.Format("{0:N6}", (frekvenceres / 1000000)) + " MHz");
                Writelog("Level                 : " + String.Format("{0:N1}", amplituderes) + "dBm");
                if (amplituderes < -47)
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", (frekvenceres / 1000000), amplituderes), "OK");
                }
                else
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", (frekvenceres / 1000000), amplituderes), "ERROR");
                    node.BackColor = Color.Red; node.Checked = false; ShowError("Rx Emission Error");
                    FormWhatDoNext p = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při příjmu ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    p.ShowDialog(); 
                    return false;
                }
                #endregion
            }
            //finish
            string pom = STLinkport.ReadExisting();

            response = function_UCA(UCA_FC.SetRFRx, "0");
            response_t = "F0\r\nF 0\r\n";
            if (response != response_t)
            {
                Writelog("ERROR command F0");
            }
            else
            {
                Writelog("Ukončení měření emisí.");
            }

            // Reached only when every bandwidth and emission check passed.
            node.BackColor = Color.LightGreen; node.Checked = false;
            return true;
        }
        //testers
        private void TestKNOB(TreeNode node)
        {
            // Blinks register 13 once, then shows a non-modal prompt and collects serial text
            // until all three characters '^', '-' and '+' have arrived.
            Writelog("Test knob. Stlačit - otočit doprava - otočit doleva - povolit...");
            //grinSentoLED
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0f00);
            System.Threading.Thread.Sleep(200);
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0);

            FormWhatDoNext whatdonext = new FormWhatDoNext("Proveďte test knobu na fixtuře:\r\n Stlačit - otočit doprava - otočit doleva - povolit", "Nefunguje", "", "", "", Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow, "");
            whatdonext.Show();
            string pomX = STLinkport.ReadExisting();
            // There is no timeout; only the operator's first-button choice, read from
            // FormStart.returnvalue during DoEvents, ends the wait with a failure.
            while (!(pomX.Contains("^") & pomX.Contains("-") & pomX.Contains("+")))
            {
                pomX = pomX + STLinkport.ReadExisting();
                Thread.Sleep(500);
                Application.DoEvents();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        Writelog("Test KNOB: ERROR");
                        Writeprotocol("KNOB", "Knob test", "ERROR");
                        node.Checked = false; node.BackColor = Color.Red; ShowError("Knob test - ERROR");
                        return;
                }
            }
            whatdonext.Close();

            Writelog("Test knob: OK");
            Writeprotocol("KNOB", "Knob test", "OK");
            node.Checked = false; node.BackColor = Color.LightGreen;
        }
        private void TestLCD(TreeNode node)
        {
            Writelog("Rozsvícení všech symbolů.");
            // SerialPort.WriteLine appends NewLine, "\n" by default, unlike Write_UCA's CR LF.
            STLinkport.WriteLine("L1");
            Writelog("Test LCD. Kontrola všech symbolů dle obrázku...");

            // Rounds the product id down to thousands for the folder name, e.g. "2345" becomes
            // 2000. A non-numeric id, or one above the Int16 range, throws.
            int dildir = (Convert.ToInt16(FormStart.moduleID) / 1000) * 1000;
            string imgfile = @"L:\WORK-Elektro\ISO\VYROBKY\" + dildir + "\\PN" + FormStart.moduleID + @"\automat\display\display.png";
            Writelog(imgfile);
            // A missing image is only reported; the check dialog still opens.
            if (!File.Exists(imgfile))
            {
                MessageBox.Show("Nebyl nalezen obrázek:\r\n" + imgfile, "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
                //grinSentoLED
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0x0f00);    
            System.Threading.Thread.Sleep(200);
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xffff, 0);

            FormWhatDoNext whatdonext = new FormWhatDoNext("Kontrola všech symbolů dle obrázku...", "Symboly OK", "", "Symboly ERROR", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, imgfile);
            whatdonext.ShowDialog();
            // Only choice 1 passes. Choice 3 and any other choice fail the step.
            switch (FormStart.returnvalue)
            {
                case 1:
                    Writelog("Test LCD: OK");
                    Writeprotocol("LCD", "LCD test", "OK");
                    node.Checked = false; node.BackColor = Color.LightGreen;
                    break;
                case 3:
                    Writelog("Test LCD: ERROR");
                    Writeprotocol("LCD", "LCD test", "ERROR");
                    node.Checked = false; node.BackColor = Color.Red; ShowError("Test LCD  - ERROR");
                    break;
                default:
                    Writelog("Test LCD: ERROR");
                    Writeprotocol("LCD", "LCD test", "ERROR");
                    node.Checked = false; node.BackColor = Color.Red; ShowError("Test LCD  - ERROR");
                    break;
            }
            Writelog("Zhasnutí všech symbolů.");
            // The symbols are switched off whatever the verdict.
            STLinkport.WriteLine("L0");
        }
        private void LowPowerMode(TreeNode node)
        {
            // Current is measured in normal mode, then again 8 s after "P1" is sent. Normal mode
            // must fall strictly between 0.1 mA and 50 mA, low-power mode strictly between 10 µA
            // and 550 µA.
            Agilent34410A.writeLine(":MEAS:CURR:DC?");
            string vysledek = Agilent34410A.readLine();
            // The meter's '.' is turned into ',' and parsed with cs-CZ rules, which allow
            // exponents through NumberStyles.Float, e.g. "+1.23E-03" gives 0.00123.
            vysledek = vysledek.Replace('.', ',');
            decimal Number = decimal.Parse(vysledek, System.Globalization.NumberStyles.Float, new System.Globalization.CultureInfo("cs-CZ"));
            double normalmode32K = Convert.ToDouble(Number);

            Writelog("Switch to low power mode.");
            STLinkport.WriteLine("P1");
            System.Threading.Thread.Sleep(8000);

            Agilent34410A.writeLine(":MEAS:CURR:DC?");
            vysledek = Agilent34410A.readLine();
            vysledek = vysledek.Replace('.', ',');
            Number = decimal.Parse(vysledek, System.Globalization.NumberStyles.Float, new System.Globalization.CultureInfo("cs-CZ"));
            double lowpowermode32K;
            lowpowermode32K = Convert.ToDouble(Number);
            if (normalmode32K > 0.0001 & normalmode32K < 0.050) { Writelog("Normal power mode: " + normalmode32K.ToString() + " A"); node.BackColor = Color.LightGreen; }
            else { Writelog("Normal power mode: " + normalmode32K.ToString() + " A"); ShowError("Normal power mode: " + normalmode32K.ToString() + " A"); node.BackColor = Color.Red; }

            if (lowpowermode32K > 0.00001 & lowpowermode32K < 0.00055) { Writelog("Low power mode: " + lowpowermode32K.ToString() + " A"); node.BackColor = Color.LightGreen; }
            else { Writelog("Low power mode: " + lowpowermode32K.ToString() + " A"); ShowError("Low power mode: " + lowpowermode32K.ToString() + " A"); node.BackColor = Color.Red; }
            node.Checked = false;
        }
        private void ModbusReadFunction(Modbus_Poll_CS.modbus MODBUS, byte address, ushort register)
        {
            // Modbus function 3 reads one register at register − 1, turning the 1-based number
            // into a 0-based address. The result lands in values.
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);

        }
        /// <summary>
        /// Read-modify-write of one register: new value = (old &amp; ~mask) | setvalue. Mask 0xff
        /// with 51 on old 0x1234 gives 0x1233. A full mask ignores the old value, so it writes even
        /// after a failed read; a partial mask skips the write then.
        /// </summary>
        private void ModbusMaskWriteFunction(Modbus_Poll_CS.modbus MODBUS, byte address, ushort register, ushort mask, ushort setvalue)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);   //read
            values[0] &= (ushort)~mask;   //clear bits that i want rewrite 
            values[0] |= setvalue;              //write changes
            // With mask 0xffff the value written does not depend on the read, so a failed read
            // only logs and the write still goes ahead.
            if (MODBUS.readerror == true) { Writelog(MODBUS.modbusStatus); if (mask != 0xffff) return; }
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);    //write
            if (MODBUS.writeerror == true) { Writelog(MODBUS.modbusStatus); }
        }
        private bool SETRFAddress(TreeNode node)
        {
            // The server allocates an address. A reply such as "OK;0x1A2B" gives RFaddress "1A2B",
            // and the decimal text "6699" is sent as "S6699", expecting "S6699\r\nS 6699\r\n"
            // back.
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_rf-addr" +
                                                    "&id_vyrobku=" + FormStart.moduleID +
                                                    "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(';');
            if (rozdelenaradka[0].Contains("OK"))
            {
                RFaddress = rozdelenaradka[1].Replace("0x", "");
                // Convert.ToInt32 with base 16 accepts the "0x" prefix, so the raw field can be
                // converted directly.
                string nadtelem = Convert.ToString(Convert.ToInt32(rozdelenaradka[1], 16), 10);
                Writelog("Get RFaddres : " + RFaddress);
                // Clears both buffers so the reply check does not see earlier output.
                STLinkport.DiscardInBuffer();
                STLinkport.DiscardOutBuffer();  

                string respons; respons = function_UCA(UCA_FC.WriteSN, nadtelem);
                string respons_t = "S" + nadtelem + "\r\nS " + nadtelem + "\r\n";
                Writelog("Požadovaná odpověď: " + respons_t);
                Writelog("Vyčtená odpoveď   : " + respons);

                if (respons != respons_t)
                {
                    Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                    node.BackColor = Color.Red; node.Checked = false; ShowError("Nepodařilo se zapsat seriove cislo.");
                    FormWhatDoNext p = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    p.ShowDialog(); 
                    return false;
                }
                // Only after the board confirms the address is it paired to the serial on the
                // server. The reply must contain "OK" for the step to pass.
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_rf-addr" +
                                                        "&vyrobni_cislo_dps=" + DPSmainserialnumber +
                                                        "&rf-addr=0x" + RFaddress, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                rozdelenaradka = datafromserver[0].Split(';');


                if (rozdelenaradka[0].Contains("OK"))
                {
                    Writeprotocol("SET", "Set RFaddress: 0x" + RFaddress, "OK");
                    return true;
                }
                else
                {
                    Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                    Writelog(rozdelenaradka[0]);
                    return false;
                }
            }
            else
            {
                Writelog("RFaddres not generated.");
                return false;
            }
        }
        /// <summary>
        /// Reads product parameters 29, 45, 63 and 143 to tick or untick the LCD, knob and CO2
        /// steps and to choose RDP. All other steps stay ticked.
        /// </summary>
        private void FindPeriferie(string idvyrobku)
        {
            //Zviditelní periferie a nastaví jejich barvu
            foreach (TreeNode item in treeView1.Nodes)
            {
                item.Checked = true;
                item.BackColor = Color.LightGray;
            }
            treeView1.SelectedNode = null;
            treeView1.Refresh();

            //LCD
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=29", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Obsahuje LCD - parametr 29: " + datafromserver[0]);
            if (datafromserver[0].Contains("60x60"))
            {
                //find the LCD
                treeView1.Nodes[5].Checked = true;
            }
            else
            {
                treeView1.Nodes[5].Checked = false;
            }


            //Knob
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=45", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Obsahuje KNOB - parametr 45: " + datafromserver[0]);
            if (datafromserver[0].Contains("otočný"))
            {
                //find the Knob
                treeView1.Nodes[6].Checked = true;
            }
            else
            {
                treeView1.Nodes[6].Checked = false;
            }
            //C02

            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=63", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Obsahuje CO2 - parametr 63: " + datafromserver[0]);
            if (datafromserver[0].Contains("ano"))
            {
                treeView1.Nodes[9].Checked = true;
            }
            else
            {
                treeView1.Nodes[9].Checked = false;
            }

            //RDP
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=143", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Ochrana procesoru - parametr 143: " + datafromserver[0]);
            // The longer protection text is tested before the shorter one it contains; otherwise
            // it would map to "1". Unknown text also gives "1".
            if (datafromserver[0].Contains("žádná"))
            {
                RDP = "0";
            }
            else if (datafromserver[0].Contains("proti vyčtení a zápisu"))
            {
                RDP = "2";
            }
            else if (datafromserver[0].Contains("proti vyčtení"))
            {
                RDP = "1";
            }
            else
            {
                RDP = "1";
            }
            treeView1.Refresh();
        }
        private void TestTemperature(TreeNode node)
        {
            int repeat = 0;
            // A failed read or parse is retried once: repeat is 1 on the first try and 2 on the
            // second, after which the catch fails the step.
            tempcomp:
            try
            {
                repeat++;
                string teplota32K = function_UCA(UCA_FC.ReadValue, "");
                // Five characters from index 23 of the ReadValue reply are parsed with the current
                // culture after '.' becomes ','. The test passes strictly between 10 and 40 °C.
                string tempst32K = teplota32K.Substring(23, 5).Replace('.', ',');     //teplota standardni
                double tempti32K = Convert.ToDouble(tempst32K);                          //teplota temporary propojeni na snadnejsi pocitani
                if (tempti32K > 10 && tempti32K < 40) { Writelog("Test temperature: " + tempti32K.ToString() + "°C OK"); Writeprotocol("TEMP", "Test temperature: " + tempti32K.ToString() + "°C", "OK"); node.Checked = false; node.BackColor = Color.LightGreen; }
                else { Writelog("Test temperature: " + tempti32K.ToString() + "°C ERROR"); Writeprotocol("TEMP", "Test temperature: " + tempti32K.ToString() + "°C", "ERROR"); node.Checked = false; node.BackColor = Color.Red; ShowError("Test Temperature " + tempti32K.ToString() + "°C - ERROR"); }
            }
            catch { if (repeat < 2) { goto tempcomp; } node.Checked = false; node.BackColor = Color.Red; Writelog("Test Temperature read value - ERROR"); Writeprotocol("TEMP", "Test Temperature read value - ERROR", "ERROR"); ShowError("Test Temperature read value - ERROR"); }
        }
        private void TestHumidity(TreeNode node)
        {
            string vlhkost32K = function_UCA(UCA_FC.ReadValue, "");
            // Five characters from index 34 of the reply are parsed the same way. The test passes
            // strictly between 10 and 80 %.
            string vlhkostst32K = vlhkost32K.Substring(34, 5).Replace('.', ',');  //vlhkost standardni
            double vlhkostti32K = Convert.ToDouble(vlhkostst32K);                    //vlhkost temporary propojeni na snadnejsi pocitani
            if (vlhkostti32K > 10 && vlhkostti32K < 80) { Writelog("Test humidity: " + vlhkostti32K.ToString() + "% OK"); Writeprotocol("HUMID", "Test humidity: " + vlhkostti32K.ToString() + "%", "OK"); node.Checked = false; node.BackColor = Color.LightGreen; }
            else { Writelog("Test humidity: " + vlhkostti32K.ToString() + "% ERROR"); Writeprotocol("HUMID", "Test humidity: " + vlhkostti32K.ToString() + "%", "ERROR"); node.Checked = false; node.BackColor = Color.Red; ShowError("Test humidity " + vlhkostti32K.ToString() + "% - ERROR"); }
        }
        private void TestCO2(TreeNode node)
        {
            try
            {
                string CO232K = function_UCA(UCA_FC.ReadValue, "");
                string CO2st32K = Regex.Match(CO232K.Substring(45, 4), @"\d+").Value;  //CO2 standardni
                double CO2ti32K = Convert.ToDouble(CO2st32K);                    //CO2 temporary propojeni na snadnejsi pocitani
                if (CO2ti32K > 200 && CO2ti32K < 1500) { Writelog("Test CO2: " + CO2ti32K.ToString() + "ppm OK"); Writeprotocol("CO2", "Test CO2: " + CO2ti32K.ToString() + "ppm", "OK"); node.Checked = false; node.BackColor = Color.LightGreen; }
                else { Writelog("Test CO2: " + CO2ti32K.ToString() + "ppm ERROR"); Writeprotocol("CO2", "Test CO2: " + CO2ti32K.ToString() + "ppm", "ERROR"); node.Checked = false; node.BackColor = Color.Red; ShowError("Test CO2 " + CO2ti32K.ToString() + "ppm - ERROR"); }
            }
            catch { Writelog("Test CO2: ERROR"); Writeprotocol("CO2", "Test CO2", "ERROR"); node.Checked = false; node.BackColor = Color.Red; ShowError("Test CO2 ERROR"); }
        }
        private void CreateSpectrogram(TreeNode node)
        {
            Writelog("Vytváření spektrogramu...");
            // Unticked before the sweep, so the step counts as done on every path.
            node.Checked = false;
            if (spektrak.Spektrum(ref spectrogram, center, span, RBW))
            {
                Writelog("Vytvoření spektrogramu - OK");

                Writelog("Odesílání spektrogramu...");
                // The readings are sent one per line with the sweep settings. A server reply
                // containing "OK" passes, and the whole reply becomes the protocol status.
                String retur = SERVER.SENDSPECTROGRAM(
                            DPSmainserialnumber,
                            "spektrogram",
                            string.Join("\n", spectrogram),
                            center, span, RBW, mode);

                if (retur.Contains("OK")) { Writelog("Vyhodnocení spektrogramu " + retur); Writeprotocol("SPE", "Vyhodnocení spektrogramu", retur); node.BackColor = Color.LightGreen; }
                else { Writelog("Vyhodnocení spektrogramu " + retur); Writeprotocol("SPE", "Vyhodnocení spektrogramu", retur); ShowError("Vyhodnocení spektrogramu " + retur); node.BackColor = Color.Red; }
            }
            else
            {
                Writelog("Vytvoření spektrogramu - ERROR");
                Writeprotocol("SPE", "Vytvoření spektrogramu", "ERROR");
                ShowError("Vytvoření spektrogramu - ERROR");
                node.BackColor = Color.Red;
            }
        }
        #endregion

    }
}
