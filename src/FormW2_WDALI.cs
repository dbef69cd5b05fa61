/*
 * Drives one test station for a board. Each pass of Start takes the board's serial number from a
 * QR dialog and waits for a Modbus input to fall to 100 or below. Test then runs the checked tree
 * nodes in fixed order, and EndTest uploads the protocol, log and spectrogram and asks what to do
 * next. Power comes from a source commanded over GWINSTEKPort; firmware is written through a
 * method looked up by name with reflection; the board is driven over STLinkport with short text
 * commands that function_UCA dispatches. The first ShowError of a pass sets error and unchecks
 * every node, so later steps are skipped; scratch fields such as datafromserver, values and
 * spectrogram are overwritten as the steps run.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using System.IO.Ports;
using Modbus_Poll_CS;

namespace AutoTester3
{
    public partial class FormW2_WDALI : Form
    {
        /// <summary>
        /// Static, so one port object is shared by every instance of this form. StartTestGWinstek
        /// opens it only when it is not already open, and Form_Closed sends OUTP OFF before closing
        /// it. SendCommandGWInstek writes without checking IsOpen, so the port must be open before
        /// any power command, since SerialPort throws on a write to a closed port.
        /// </summary>
        public static SerialPort GWINSTEKPort = new System.IO.Ports.SerialPort();
        /// <summary>
        /// FormW2_WDALI
        /// User Controll Announcement function Codes v1.1
        /// </summary>
        enum UCA_FC
        {
            /// <summary>
            /// function_UCA switches on these members, and the numeric values are used nowhere else
            /// in this form, so they only need to stay distinct.
            /// </summary>
            Connect = 0,
            Close = 1,
            ReadRegister = 2,
            WriteRegister = 3,
            ReadRFCal = 4,
            WriteRFCal = 5,
            ReadADCal = 6,
            ReadDALI = 7,
            WriteADCal = 8,
            ReadValue = 9,
            SetRFRx = 10,
            SetRFNosna = 11,
            SetRFCal = 12,
            SetECHO = 13,
            ReadSN = 14,
            WriteSN = 15,
            SetLCD = 16,
            ClearLCD = 17,
            Reset = 18,
            Read = 19,
            LowEnergy = 20,
            SetRFModulation = 21
        }

        /// <summary>
        /// Set to true by ShowError, which does its reporting only while this is false, and reset
        /// at the top of Test. EndTest reads it to colour BtInfo, to pass the result with each
        /// upload and to decide whether to email the log.
        /// </summary>
        bool error;
        FindSettings findsetting = new FindSettings();
        SendEmail email = new SendEmail();

        FindPicture findpic = new FindPicture();
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Carries both the start-up text read after each power cycle in Test and the command
        /// protocol of function_UCA; the constructor opens it through OpenCommunicationwithmodule.
        /// </summary>
        System.IO.Ports.SerialPort STLinkport = new System.IO.Ports.SerialPort();
        sadev.SAdev spektrak = new sadev.SAdev();
        Modbus_Poll_CS.modbus MODBUSMASTER = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// One-register buffer shared by both Modbus helpers: the read fills values[0] by ref, the
        /// mask write edits it in place and writes it back, and Start's wait loop reads values[0]
        /// after ModbusReadFunction.
        /// </summary>
        ushort[] values = new ushort[1];

        /// <summary>
        /// Spliced as the RDP= option into the final upload in Test; Start sets it from product
        /// parameter 143 before each board.
        /// </summary>
        private string RDP = "";
        private string DPSmainserialnumber;
        private string DPSname;
        private string DPSID;
        private string addressID;
        private string FWNAME;
        private string FWID;
        private string RFaddress;
        /// <summary>
        /// Scratch array of server reply lines, split on CRLF or LF and overwritten by each server
        /// call; Start, CreateLabel, UploadChip and SETRFAddress inspect element 0, while FindFWs
        /// walks every line.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;

        /// <summary>
        /// Filled by ref, either by the 5xChBW measurement in TestRFChannelUsage or by
        /// CreateSpectrogram; Start and Test reset it to null so EndTest uploads only a spectrum
        /// measured on the current board.
        /// </summary>
        private float[] spectrogram = null;
        private float[] spectrogramlog = null;
        /// <summary>
        /// If span is the full width around center, these settings cover 25 MHz to 4000 MHz (2012.5
        /// ± 1987.5 MHz); center, span, RBW and mode are passed unchanged to the analyser and to
        /// the upload in CreateSpectrogram.
        /// </summary>
        private double center = 2012500000.0;
        private double span = 3975000000.0;
        private double RBW = 100000.0;
        private string mode = "rx";
        /// <summary>
        /// Holder for the last reply in the read helpers; nothing in it is carried between calls.
        /// </summary>
        private string pom1 = "";

        /// <summary>
        /// Best point found by TestRFCalibrate. calibrationfinal is reset to -1 at the start of
        /// each calibration and stays -1 if no reading is accepted; TestWriteRFcalibration writes
        /// whatever value it holds.
        /// </summary>
        private float frekvencefinal = 0;
        private int calibrationfinal = -1;
        private float amplitudefinal = -200;

        /// <summary>
        /// Opens the Modbus master and the board's serial port before the form loads, because
        /// Start, which runs from Form_Load, uses both at once; Form_Closed closes them. Port names
        /// and baud rate come from FindValueOf.
        /// </summary>
        public FormW2_WDALI()
        {
            InitializeComponent();

            MODBUSMASTER.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
            OpenCommunicationwithmodule();
        }

        /// <summary>
        /// Runs the station loop for successive boards. Each pass through the start label resets
        /// the UI, fetches the protection setting, configures power and scans a serial. After Test
        /// and EndTest, FormStart.returnvalue decides the next move: 1 loops, 2 closes with work
        /// set to "mechanical", 3 closes with work cleared, and 4 stays open.
        /// </summary>
        private void Start()
        {
            spectrogram = null;
            // Declared above the label so it survives goto: it counts empty scans across all
            // passes. The third empty, null or "000000" scan closes the form (0 becomes 1, 1
            // becomes 2, then 2 is not below 2).
            int bardecoder = 0;

            MessageBox.Show("Zapněte zdroj GW INSTEK!", "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

        start:
            //initialize
            BtInfo.Visible = false;
            FWID = "";
            FWNAME = "";

            //create new protocol and log
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

            //create list of testing
            foreach (TreeNode node in treeView1.Nodes)
            {
                // Every node is rechecked and greyed at the start of each pass, undoing the
                // uncheck and colouring done by the previous board's steps and by ShowError.
                node.Checked = true;
                node.BackColor = Color.LightGray;
            }
            treeView1.SelectedNode = null;
            treeView1.Refresh();

            this.Text = FormStart.moduleNAME;
            findpic.FIND("automat", splitContainer5.Panel2, this.Name);

            // Reads product parameter 143; only the first reply line is used, and it is matched by
            // substring, so surrounding text does not matter.
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=143", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Ochrana procesoru - parametr 143: " + datafromserver[0]);

            // Default is "1"; the first branch yields "0", and the second reassigns the same
            // default, so a reply matching neither keeps "1".
            RDP = "1";
            if (datafromserver[0].Contains("žádná"))
            {
                RDP = "0";
            }
            else if (datafromserver[0].Contains("proti vyčtení"))
            {
                RDP = "1";
            }

            // Sets up the power source while its output stays off; the output is first switched on
            // by the bootloader step in Test.
            StartTestGWinstek();
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xFFFF, 0x0000); //clear LEDs      
            
            //get card serial number
            FormStart.qrcode = null;
            // The dialog stores the scan in FormStart.qrcode, cleared just before so an earlier
            // board's code cannot be reused. UploadChip reads FormStart.qrcode again when it asks
            // the server whether the board is free.
            FormQRCode qrcode = new FormQRCode("Načti DPS");
            qrcode.ShowDialog();
            DPSmainserialnumber = FormStart.qrcode;
            // A null scan is written to the protocol as "000000", but DPSmainserialnumber keeps
            // the raw value used by the check below and by every later server call.
            Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, '0'));

            if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000")
            {
                //if not scaner, prepare next board
                if (bardecoder < 2)
                {
                    bardecoder += 1;
                    goto start;
                }
                else
                {
                    Close();
                    return;
                }
            }
            else
            {
                //set light
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 5, 0x000F, 0x0003);

                // Shown with Show rather than ShowDialog so the polling loop below can run while
                // the prompt is on screen; the prompt is closed once the loop ends.
                FormWhatDoNext dp = new FormWhatDoNext("Vložte DPS do fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                dp.Show();

                //waiting for closing box
                ModbusReadFunction(MODBUSMASTER, 2, 19);
                // Polls register 19 on Modbus address 2 every 500 ms until values[0] is 100 or
                // below; DoEvents keeps the prompt and the log painting while the loop blocks the
                // Load event.
                while (values[0] > 100)
                {
                    ModbusReadFunction(MODBUSMASTER, 2, 19);
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(500);
                }
                dp.Close();

                //start testing
                Test();
            }

            ///////////////////////////////////////////////
            //if some button pressed after testing,start this
            if (FormStart.returnvalue == 1)
            {
                goto start;
            }

            //change printer
            if (FormStart.returnvalue == 2)
            {
                FormStart.work = "mechanical";
                Close();
            }

            //end
            if (FormStart.returnvalue == 3)
            {
                FormStart.work = "";
                Close();
            }
            if (FormStart.returnvalue == 4)
            {
                FormStart.work = "";
            }
        }

        /// <summary>
        /// Runs the checked nodes in index order; each step either unchecks itself or is skipped.
        /// The order matters: node 2's calibration feeds node 3, node 7's RF address and the
        /// uploads' FWID and FWNAME are used by node 9, and any ShowError unchecks every node so
        /// all later steps are skipped.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;

            // Both are reset per board so EndTest reports only this board's result and spectrum.
            error = false;
            spectrogram = null;

            if (treeView1.Nodes[0].Checked == true)
            {
                //STLINK bootloader
                treeView1.SelectedNode = treeView1.Nodes[0];
                //LED Mode change
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xFFFF, 0x0080);

                //switch on power
                SendCommandGWInstek("OUTP ON");
                // The sleeps give the board time after each power change; the power cycle after
                // the upload restarts the board so its start-up text can be read from STLinkport.
                System.Threading.Thread.Sleep(1000);

                //find firmware
                FindFWs(FormStart.moduleID);

                Writelog("UploadChip FW - bootloader");
                // The three uploads (here, node 1 and node 8) differ only by board designation and
                // argument strings; node colour and the error path come from UploadChip.
                UploadChip("U1a", "-c SWD UR -OB RDP=0 -OB IWDG_SW=1 -ME -P", "", treeView1.Nodes[0]);
                System.Threading.Thread.Sleep(1000);
                SendCommandGWInstek("OUTP OFF");
                System.Threading.Thread.Sleep(2000);
                SendCommandGWInstek("OUTP ON");
                System.Threading.Thread.Sleep(2000);

                // ReadExisting returns whatever has arrived without waiting. Only a match is
                // logged here; the step's result has already been decided by UploadChip.
                string readbuffer = STLinkport.ReadExisting();
                if (readbuffer.Contains("RUN"))
                {
                    Writelog("Bootloader RUN - OK");
                }
            }

            if (treeView1.Nodes[1].Checked == true)
            {
                //STLINK test
                treeView1.SelectedNode = treeView1.Nodes[1];

                Writelog("UploadChip FW - test");
                UploadChip("U1b", "-c SWD UR -P", "-Rst", treeView1.Nodes[1]);
                SendCommandGWInstek("OUTP OFF");
                System.Threading.Thread.Sleep(2000);
                SendCommandGWInstek("OUTP ON");
                System.Threading.Thread.Sleep(2000);

                string readbuffer = STLinkport.ReadExisting();
                // A missing reply is logged as an error line here, but neither branch calls
                // ShowError, so the pass continues.
                if (readbuffer.Contains("READY"))
                {
                    Writelog("Test aplication READY - OK");
                }
                else
                {
                    Writelog("Test aplication READY - ERROR");
                }
            }

            // Set only when the analyser both connected and accepted its configuration.
            bool cali = false;
            if (treeView1.Nodes[2].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[2];

                Writelog("SA44A init");
                // Node 2 needs the analyser connected and configured; on either failure ShowError
                // stops the remaining steps.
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
                        cali = TestRFCalibrate(treeView1.Nodes[2]);
                        if (cali)
                        {
                            treeView1.Nodes[2].Checked = false;
                            treeView1.Nodes[2].BackColor = Color.LightGreen;
                        }
                        else
                        {
                            treeView1.Nodes[2].Checked = false;
                            treeView1.Nodes[2].BackColor = Color.Red;
                            // TestRFCalibrate has already called ShowError on failure, so this
                            // call finds error set and only repeats the power-off command.
                            ShowError("TestWriteRFcalibration - ERROR");
                        }
                    }
                }
            }

            if (treeView1.Nodes[3].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[3];
                bool writecali;
                // Writes calibrationfinal, left by TestRFCalibrate in this pass, to the board.
                writecali = TestWriteRFcalibration(treeView1.Nodes[3]);

                if (writecali)
                {
                    treeView1.Nodes[3].Checked = false;
                    treeView1.Nodes[3].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[3].Checked = false;
                    treeView1.Nodes[3].BackColor = Color.Red;
                    ShowError("TestWriteRFcalibration - ERROR");
                }
            }

            if (treeView1.Nodes[4].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[4];
                bool ChannelUsage;
                ChannelUsage = TestRFChannelUsage(treeView1.Nodes[4]);

                if (ChannelUsage)
                {
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.LightGreen;
                }
                else
                {
                    // On failure TestRFChannelUsage has already coloured the node red and called
                    // ShowError, so only the check is cleared here.
                    treeView1.Nodes[4].Checked = false;
                }
            }

            if (treeView1.Nodes[5].Checked == true)
            {
                //CreateSpectrogram
                treeView1.SelectedNode = treeView1.Nodes[5];
                // CreateSpectrogram replaces any spectrum left by the 5xChBW measurement, and
                // EndTest uploads the array in its final state.
                CreateSpectrogram(treeView1.Nodes[5]);
            }

            if (treeView1.Nodes[6].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[6];
                // The boolean result is not needed here because TestDALI colours the node and
                // calls ShowError itself.
                TestDALI(treeView1.Nodes[6]);
            }

            if (treeView1.Nodes[7].Checked == true)
            {
                //TestSetRFAddr
                treeView1.SelectedNode = treeView1.Nodes[7];
                // On success RFaddress holds the hex address that CreateLabel prints on the label.
                bool di = SETRFAddress(treeView1.Nodes[7]);
                if (di == true)
                {
                    treeView1.Nodes[7].Checked = false;
                    treeView1.Nodes[7].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[7].Checked = false;
                    treeView1.Nodes[7].BackColor = Color.Red;
                    ShowError("SET RFaddress - ERROR");
                }
            }

            if (treeView1.Nodes[8].Checked == true)
            {
                //STLINK final
                treeView1.SelectedNode = treeView1.Nodes[8];
                Writelog("UploadChip FW - final");
                // RDP is spliced into the post-arguments, so the final image is written with the
                // protection level chosen in Start.
                UploadChip("U1c", "-c SWD UR -P", "0x08000000 -OB BOR_LEV=1 -OB IWDG_SW=0 -OB RDP=" + RDP + " -Rst", treeView1.Nodes[8]);
            }

            if (treeView1.Nodes[9].Checked == true)
            {
                //create label
                treeView1.SelectedNode = treeView1.Nodes[9];
                // CreateLabel registers FWID, built by the successful uploads of this pass, so it
                // must run after them; Refresh and DoEvents repaint the tree before EndTest's
                // dialogs.
                CreateLabel(FormStart.moduleID, treeView1.Nodes[9]);
                treeView1.Refresh();
                Application.DoEvents();
            }

            // Runs after every pass, whichever nodes were checked or failed.
            EndTest();
        }

        /// <summary>
        /// Closes a pass. It uploads the protocol and log with the error flag, and uploads the
        /// spectrum when one was measured. It then powers the board down, shows the result on
        /// BtInfo and emails the log on failure. Last, it waits in a modal dialog whose choice
        /// Start reads from FormStart.returnvalue.
        /// </summary>
        private void EndTest()
        {
            //save protocol
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);

            String pom = "Center: 1512500000\r\n"
                       + "Span: 2975000000\r\n"
                       + "Values:\r\n";
            // spectrogram is null unless an RF measurement filled it; each value becomes one line
            // of the upload.
            if (spectrogram != null && spectrogram.Length != 0) //create spektrogram file
            {
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "spektrogram", string.Join("\n", spectrogram), error);
            }

            //switch off power
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xFFFF, 0x0040);
            // Output is switched off before the analyser is closed and the result shown, so the
            // board is unpowered while the operator decides what to do next.
            SendCommandGWInstek("OUTP OFF");
            Writelog("Power disconnected.");

            spektrak.Close();

            if (error == false)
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
                // Only failed boards trigger the email, which carries the form name and the full
                // log text.
                email.SEND(this.Name, TbLog.Text);
            }

            FormWhatDoNext dp = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            dp.ShowDialog();
        }

        /// <summary>
        /// Registers the uploaded firmware against the scanned board on the server and, if that
        /// succeeds, offers to print a label. Any reply other than exactly "OK;" plus the serial
        /// number is shown and written to the protocol as an error, and no label is offered. The
        /// node is unchecked on every path.
        /// </summary>
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            // The two 100 ms blinks run only for a board with no error so far; the registration
            // below runs either way.
            if (error == false)
            {
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0x0F00); //show green light
                System.Threading.Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0x0000);
                System.Threading.Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0x0F00);
                System.Threading.Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0x0000);
            }

            //priradit FW k DPS
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?"
                + "type=nahran_fw_do_dps"
                + "&vyrobni_cislo_dps=" + DPSmainserialnumber
                + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID
                + "&id_adresace=" + addressID
                + "&id_fixtury=" + findsetting.FindValueOf("Kazeta")
                + "&id_zamestnance=" + FormStart.UzivatelID
                + "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID), "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // FWID is a comma-terminated list built by UploadChip, so the request above drops its
            // last character: "12,34," becomes "12,34", and an empty FWID is sent empty. The
            // comparison needs the whole first line to match, with no extra text.
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");
                DialogResult dr = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n" +
                        " Chcete vytisknout označovací štítek?\r\n",
                        "Vytisknout štítek?",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2);

                if (dr == DialogResult.Yes)
                {
                    string whe = "Otestovano na: " + FormStart.kazetaNAME;
                    string partnumber = "PN: " + FormStart.moduleID;
                    // FWNAME is also comma-terminated, and two fixed directory prefixes are
                    // stripped from it for the label text.
                    string productname = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FWNAME.Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
                    string testeruname = FormStart.uzivatelJmeno;
                    string testerudate = System.DateTime.Now.ToString();
                    string userdata = DPSmainserialnumber;
                    string whechar = DPSmainserialnumber;
                    // RFaddress is stored without its hex prefix by SETRFAddress, so "0x" is added
                    // back for the label.
                    string userdata2 = "0x" + RFaddress;
                    string userdata3 = "1";
                    string printername = FormStart.printerNAME;
                    PrintLabelviamng printlabel = new PrintLabelviamng();
                    printlabel.Print(whe, partnumber, productname, testeruname, testerudate, userdata, whechar, userdata2, userdata3, printername);
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    node.BackColor = Color.LightGray;
                }
            }
            else
            {
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
            }
            node.Checked = false;
        }

        /// <summary>
        /// Reports the first failure of a pass. Every call switches the power output off. The
        /// blink, the print dialog, the protocol and log lines, the unchecking of all nodes and the
        /// setting of error happen only while error is false, so later calls in the same pass do
        /// nothing else.
        /// </summary>
        private void ShowError(string chyba)
        {
            //switch off power of module
            SendCommandGWInstek("OUTP OFF");

            if (error == false)
            {
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0x0F00); //show red light
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0x0000);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0x0F00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0x0000);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0x0F00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0x0000);

                FormWhatDoNext dp = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                dp.ShowDialog();

                // FormStart.returnvalue holds the button chosen in the dialog: 1 prints an error
                // label, 3 skips printing and 4 opens the defects list; other values fall through
                // to the logging below.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        //print
                        chyba = chyba.PadRight(130, ' ');
                        string err1 = "ERROR: ";
                        string err2 = chyba.Substring(0, 60);
                        string err3 = chyba.Substring(60, 70);
                        string err4 = FormStart.uzivatelJmeno;
                        string err5 = System.DateTime.Now.ToString();
                        string err6 = DPSmainserialnumber;
                        string err7 = DPSmainserialnumber;
                        string err8 = "ERROR";
                        string err9 = "1";
                        string err10 = FormStart.printerNAME;
                        PrintLabelviamng print4 = new PrintLabelviamng();
                        print4.Print(err1, err2, err3, err4, err5, err6, err7, err8, err9, err10);
                        break;

                    case 3:
                        //not print
                        break;

                    case 4:
                        //show defects
                        AT.FormShowDefects showdefects = new AT.FormShowDefects();
                        showdefects.ShowDialog();
                        break;
                }
                Writeprotocol("ERROR", chyba, "ERROR");
                Writelog("ERROR " + chyba);
                // Clearing every check makes Test skip all remaining steps, which is how one
                // failure ends the pass.
                foreach (TreeNode node3 in treeView1.Nodes)
                {
                    node3.Checked = false;
                }
                error = true;
            };
        }

        /// <summary>
        /// Loads the product's firmware list into FormStart.FW, one row per non-empty reply line,
        /// with four columns taken from semicolon fields. Column 0 is field 4, matched against the
        /// board designation; column 1 is field 3, matched against processor types; column 2 is
        /// field 2 with '/' turned into '\'; column 3 is field 0, collected into FWID. DPSname and
        /// DPSID come from fields 6 and 5 of the last row.
        /// </summary>
        private void FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php"
                            + "?id_vyrobku=" + moduleid
                            + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            // The first reply line is blanked so it is neither counted nor parsed; the array is
            // then sized from the remaining non-empty lines, which keeps ph in range.
            datafromserver[0] = "";

            int ph = 0;
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];

            foreach (string row in datafromserver)
            {
                if (row != "")
                {
                    // Each non-empty line needs at least seven fields, since index 6 is read.
                    rozdelenaradka = row.Split(';');

                    FormStart.FW[ph, 0] = rozdelenaradka[4];
                    FormStart.FW[ph, 1] = rozdelenaradka[3];
                    FormStart.FW[ph, 2] = rozdelenaradka[2].Replace("/", "\\");
                    FormStart.FW[ph, 3] = rozdelenaradka[0];
                    DPSname = rozdelenaradka[6];
                    DPSID = rozdelenaradka[5];

                    Writelog("Nalezený FW #" + ph);
                    ph += 1;
                }
            }
        }

        /// <summary>
        /// Looks for a firmware row whose processor column contains a known processor type and
        /// whose designation column contains oznaceninaDPS. It asks the server whether the board
        /// may be programmed, then calls by reflection the programming method named in
        /// FormStart.PROCESORTYPE. A successful upload appends the firmware id and name and returns
        /// at once; a failed one reports an error and the search goes on.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, string preargs, string postargs, TreeNode node)
        {
            for (int h = 0; h < FormStart.FW.GetLength(0); h++)                
            {
                for (int s = 0; s < FormStart.PROCESORTYPE.GetLength(0); s++)
                {
                    if (FormStart.FW[h, 1].Contains(FormStart.PROCESORTYPE[s, 0]))
                    {
                        if (FormStart.FW[h, 0].ToString().Contains(oznaceninaDPS))
                        {
                            string xfunkce = FormStart.PROCESORTYPE[s, 1];
                            // An empty method name in the processor table stops the upload with a
                            // message box only; ShowError is not called, so the pass continues.
                            if (xfunkce == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n" +
                                    " Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                return;
                            }

                            // The server check and the upload both sit inside this test, so with
                            // no scanned code nothing is uploaded for the row.
                            if (FormStart.qrcode != "" && FormStart.qrcode != null)
                            {
                                //Je deska volná k programování?
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?"
                                                            + "type=je_dps_volna_k_programovani"
                                                            + "&vyrobni_cislo_dps=" + FormStart.qrcode
                                                            + "&id_zamestnance=" + FormStart.UzivatelID
                                                            + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                // Reply codes are matched by substring in a fixed order. Codes 1,
                                // 4 and 5 fail at once. Codes 2 and 3 offer to release the board
                                // on the server and fail if the operator declines or the release
                                // reply lacks "OK". Any other "error;" reply fails as well, and
                                // uvolneno keeps a released board from being caught by the later
                                // checks.
                                if (datafromserver[0].Contains("error;1"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n" +
                                        " Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }

                                bool uvolneno = false;
                                if (datafromserver[0].Contains("error;2"))
                                {
                                    DialogResult dr = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n" +
                                        " Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dr == DialogResult.Yes)
                                    {
                                        //Uvolnit desku
                                        string[] rgb = SERVER.SEND("galsavel_vyroba/dps_info.php?"
                                                                + "type=uvolnit_k_programovani"
                                                                + "&vyrobni_cislo_dps=" + FormStart.qrcode
                                                                + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                        if (rgb[0].Contains("OK") == false)
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + rgb[0]);
                                            return;
                                        }
                                        uvolneno = true;
                                    }
                                    else
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        return;
                                    }
                                }

                                if (!uvolneno && datafromserver[0].Contains("error;3"))
                                {
                                    DialogResult dr = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n" +
                                        " Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dr == DialogResult.Yes)
                                    {
                                        //Uvolnit desku
                                        string[] zxc = SERVER.SEND("galsavel_vyroba/dps_info.php?"
                                                                    + "type=uvolnit_k_programovani"
                                                                    + "&vyrobni_cislo_dps=" + FormStart.qrcode
                                                                    + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;", ""), "ERROR");
                                        if (zxc[0].Contains("OK") == false)
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + zxc[0]);
                                            return;
                                        }
                                        uvolneno = true;
                                    }
                                    else
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        return;
                                    }
                                }

                                if (!uvolneno && datafromserver[0].Contains("error;4"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n" +
                                        " Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }

                                if (!uvolneno && datafromserver[0].Contains("error;5"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n" +
                                        " Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }

                                if (!uvolneno && datafromserver[0].Contains("error;"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", ""));
                                    // This break leaves only the processor-type loop, so the outer
                                    // loop goes on to the next firmware row; ShowError has already
                                    // set error, so the closing ShowError below only powers off
                                    // again.
                                    break;
                                }

                                Type thisType = this.GetType();
                                // GetMethod with a name alone finds only public methods, so the
                                // method named in the table must be public on this form, take
                                // three strings and return an int, as UploadSTlink does; 1 means
                                // success.
                                MethodInfo theMethod = thisType.GetMethod(xfunkce);
                                // The board designation, not a processor name, is passed as the
                                // first argument.
                                int odpoved = (int)theMethod.Invoke(this, new object[] { oznaceninaDPS, preargs, postargs });
                                if (odpoved == 1)
                                {
                                    Writeprotocol("FW ", FormStart.FW[h, 2].ToString(), "OK");
                                    // The trailing commas are expected by CreateLabel, which trims
                                    // the last one from FWID before sending it.
                                    FWID = FWID + FormStart.FW[h, 3] + ",";
                                    FWNAME = FWNAME + FormStart.FW[h, 2] + ",";
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                    return;
                                }
                                // A failed upload colours the node red and calls ShowError, and
                                // the loops then continue with the remaining rows.
                                Writeprotocol("FW ", "FW not uploaded to PCB." + DPSmainserialnumber, "ERROR");
                                node.BackColor = Color.Red;
                                node.Checked = false;
                                ShowError("FW nelze nahrát do DPS" + DPSmainserialnumber);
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
        /// Looked up by name from UploadChip, so its name, public access and signature must stay as
        /// they are. It takes the firmware file that STLINK.FoundFW selected for the given
        /// designation and copies it over any same-named file in the local temp folder. It uploads
        /// that copy with the given arguments and maps exit code 0 to 1 and anything else to 0.
        /// </summary>
        public int UploadSTlink(string oznaceniprocesoru, string preargs, string postargs)
        {
            STLINK stlink = new STLINK();
            stlink.FoundFW(oznaceniprocesoru);
            string smer = System.IO.Path.GetDirectoryName(@stlink.lastfirmware); 
            File.Copy(@stlink.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(@stlink.lastfirmware), true);
            Writelog(@"C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(@stlink.lastfirmware) + " " + preargs + " " + postargs);
            stlink.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(@stlink.lastfirmware), preargs, postargs);
            if (stlink.exitcode == 0)
            {
                Writelog("Processor ST upload OK.");
                return 1;
            }
            else
            {
                Writelog("Processor ST upload ERROR.");
                return 0;
            }
        }

        //OTVIRANI/ZAVIRANI/NACITANI_DAT
        private void Form_Load(object sender, EventArgs e)
        {
            // The whole station loop runs from here, so the Load event does not return until Start
            // finishes or the form is closed from inside it.
            Start();
        }

        /// <summary>
        /// Releases the hardware opened in the constructor and in StartTestGWinstek; OUTP OFF is
        /// sent before GWINSTEKPort is closed, since the command needs the port open.
        /// </summary>
        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            MODBUSMASTER.Close();
            STLinkport.Close();
            spektrak.Close();
            SendCommandGWInstek("OUTP OFF");
            GWINSTEKPort.Close();
        }

        /// <summary>
        /// Opens GWINSTEKPort under its configured name when needed, then sets mode, a 200 V range,
        /// a 1 A limit, a 0 V offset and 100 V. All steps share one try, so an exception at any
        /// command skips the rest and leaves only a log line, and Start carries on.
        /// </summary>
        private void StartTestGWinstek()
        {
            try
            {
                if (!GWINSTEKPort.IsOpen) { GWINSTEKPort.PortName = findsetting.FindValueOf("GWInstekPort"); GWINSTEKPort.Open(); }
                SendCommandGWInstek("MODE ACDC-INT"); // mode AC
                Writelog("Power source mode: MODE ACDC-INT");
                SendCommandGWInstek("VOLT:RANG 200"); // range 200V
                Writelog("Power source range: 200V");
                SendCommandGWInstek("CURR:LIM:AVE 1"); // max 1 A
                Writelog("Power source current max: 1 A");
                SendCommandGWInstek("VOLT:OFFS 0"); // offset 0V
                SendCommandGWInstek("VOLT 100"); // set 100V
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source level: 100V AC\r\n");
                System.Threading.Thread.Sleep(1000);
            }
            catch
            {
                Writelog("GW Instek power source error!");
            }
        }

        /// <summary>
        /// Opens the clicked PictureBox's ImageLocation with the shell's default handler; a sender
        /// that is not a PictureBox is ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox pictirddd = sender as PictureBox;
            if (pictirddd != null)
            {
                System.Diagnostics.Process.Start(pictirddd.ImageLocation);
            }
        }

        /// <summary>
        /// Appends one time-stamped line to TbLog. Line breaks become spaces so each entry stays on
        /// one line, which is why replies such as "N1\r\nN 1\r\n" appear flattened. DoEvents lets
        /// the window repaint during the long blocking steps that call it.
        /// </summary>
        private void Writelog(string message)
        {
            message = message.Replace("\r", " ").Replace("\n", " ");
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Writes a protocol row as a time stamp, text padded to 60 characters, then |Status|. For
        /// example, "AUT" and "PCB board number" give "AUT: PCB board number" (21 characters) plus
        /// 39 spaces. Text already 60 or longer is left unpadded, so its column shifts, and this
        /// local pom1 hides the field of the same name.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string pom1 = fce + ": " + message;
            int pomer = 60 - pom1.Length;
            string pom3 = pom1;
            for (int i = 0; i < pomer; i++)
            {
                pom3 = pom3 + " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + pom3 + "|" + Status + "|" + "\r\n");
            Application.DoEvents();
        }

        private void TbLog_Click(object sender, EventArgs e)
        {
            // Clicking either text box moves the split to favour it: 700 widens the log, 100
            // widens the protocol.
            splitContainer6.SplitterDistance = 700;
            this.Refresh();
        }

        private void TbProtokol_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 100;
            this.Refresh();
        }

        /// <summary>
        /// Opens STLinkport at 115200 baud, 8 data bits, no parity and one stop bit with 250 ms
        /// timeouts. When the port is already open it is closed first so the settings are applied
        /// again; the two branches differ only by that Close.
        /// </summary>
        private void OpenCommunicationwithmodule()
        {
            //start communication with tested board
            if (STLinkport.IsOpen == false)
            {
                //find STLink port
                STLinkport.PortName = findsetting.FindValueOf("STLinkport");
                STLinkport.BaudRate = 115200;
                STLinkport.DataBits = 8;
                STLinkport.Parity = Parity.None;
                STLinkport.StopBits = StopBits.One;
                STLinkport.ReadTimeout = 250;
                STLinkport.WriteTimeout = 250;
                STLinkport.Open();
            }
            else
            {
                STLinkport.Close();
                //find STLink port
                STLinkport.PortName = findsetting.FindValueOf("STLinkport");
                STLinkport.BaudRate = 115200;
                STLinkport.DataBits = 8;
                STLinkport.Parity = Parity.None;
                STLinkport.StopBits = StopBits.One;
                STLinkport.ReadTimeout = 250;
                STLinkport.WriteTimeout = 250;
                STLinkport.Open();
            }
        }

        /// <summary>
        /// Searches calibration values 0 to 63 for the one that puts the carrier closest to 867.95
        /// MHz, taking at most 32 steps from 20. Each step sets the value, waits 400 ms and reads
        /// the analyser peak up to three times until it reaches -90 dBm. The value is kept if its
        /// absolute error beats the best so far, and the first step that does not improve ends the
        /// search. The pass limit is a best error under 2000 Hz.
        /// </summary>
        private bool TestRFCalibrate(TreeNode node)
        {
            //kalibrace
            float actfre = 0;
            float actamp = 0;
            float actdif = 10000000;
            float ActualDif = 0;

            // Carrier on must echo exactly "N1" and reply "N 1". Any other text jumps to B1 with
            // actdif still at its starting value, which fails the 2000 Hz limit.
            string response = function_UCA(UCA_FC.SetRFNosna, "1");
            if (response != "N1\r\nN 1\r\n")
            {
                Writelog("Invalid response on Carrier ON, resp: " + response);
                goto B1;
            }

            int i = 0;
            int caltest = 20;
            float Difererencetest = 1000000;
            float ActualFrequency = 867950000;
            calibrationfinal = -1;

            for (i = 0; i < 32; i++)
            {
                Writelog("");

                // Set Calibration
                function_UCA(UCA_FC.SetRFCal, caltest.ToString());

                System.Threading.Thread.Sleep(400);

                // Get Actial Frequency and Amplitude of Carrier
                int readcount = 3;
                while (readcount > 0)
                {
                    spektrak.saGetMax(ref actfre, ref actamp);
                    readcount--;
                    if (actamp >= -90)
                        break;
                }
                if (actamp < -90)
                {
                    Writelog("No carrier found");
                    // 1000000 fails the limit at B1 even when an earlier step had found a closer
                    // value.
                    actdif = 1000000;
                    break;
                }

                // Compute Difference from measured of data
                ActualDif = actfre - ActualFrequency;
                Difererencetest = ActualDif;
                if (Difererencetest < 0)
                {
                    Difererencetest = -Difererencetest;
                }

                Writelog(string.Format(@"cal: {0}, frequence: {1:N3} MHz  amplitude: {2:N0} dBm, dif: {3:N0}"
                                                , caltest, (actfre / 1000000), actamp, ActualDif));

                if (Difererencetest < actdif)
                {
                    actdif = Difererencetest;
                    calibrationfinal = caltest;
                    frekvencefinal = actfre;
                    amplitudefinal = actamp;
                }
                else
                {
                    Writelog("Calibration finished");
                    break;
                }

                // Compute count data to next set
                Difererencetest /= 1500;
                if (ActualDif > 0)
                {
                    if (Difererencetest > 2)
                    {
                        caltest += (int)Difererencetest;
                    }
                    else
                    {
                        caltest++;
                    }
                    // Leaving 0 to 63 sets actdif far above the limit, so the result fails and the
                    // best value found is not accepted.
                    if (caltest > 63)
                    {
                        actdif = 100000000;
                        Writelog("Calibration not possible, cal > 63");
                        break;
                    }
                }
                else
                {
                    if (Difererencetest > 2)
                    {
                        caltest -= (int)Difererencetest;
                    }
                    else
                    {
                        caltest--;
                    }
                    if (caltest < 0)
                    {
                        actdif = 10000000;
                        Writelog("Calibration not possible, cal < 0");
                        break;
                    }
                }
            }

            Writelog("Aproximation steps: -----------" + (i + 1) + "-----------");
            Writelog("Frequency  : " + string.Format(@"{0:N6}", frekvencefinal / 1000000) + " MHz");
            Writelog("Calibration: " + calibrationfinal);
            Writelog("Level      : " + string.Format(@"{0:N1}", amplitudefinal) + "dBm");

        B1:
            response = function_UCA(UCA_FC.SetRFNosna, "0");
            string cc = @"N0" + "\r\nN 0\r\n";
            if (response != cc)
            {
                Writelog("ERROR command N0");
            }
            // On failure ShowError runs first and then a stop dialog; the caller's own ShowError
            // afterwards only repeats the power-off.
            if (actdif < 2000)
            {
                Writeprotocol("CAL", string.Format(@"RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm"
                                                    , calibrationfinal, (frekvencefinal / 1000000), amplitudefinal), "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                Writeprotocol("CAL", string.Format(@"RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm"
                                                    , calibrationfinal, (frekvencefinal / 1000000), amplitudefinal), "ERROR"); node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Calibration Error");
                FormWhatDoNext dp = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                dp.ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Maps each command code to the helper that speaks the board's text protocol over
        /// STLinkport. Most helpers first drain stale input with Read_UCA_buffer, write a short
        /// command, sleep and return what ReadExisting collected, so the sleep length is the
        /// board's time to answer. Callers compare the result with the echoed command plus the
        /// reply line, e.g. "X1\r\nX 1\r\n"; other codes get "Error command.".
        /// </summary>
        private string function_UCA(UCA_FC funkce, string data = "") //with data
        {
            switch (funkce)
            {
                //from computer
                case UCA_FC.Connect://UCA_SpustMaster
                    return spustMaster(data);

                case UCA_FC.Close://UCA_MastrClose
                    return MasterClose();

                case UCA_FC.ReadRegister://UCA_ReadRegister
                    return ReadRegister(data);

                case UCA_FC.WriteRegister://UCA_WriteRegister
                    return WriteRegister(data);

                case UCA_FC.ReadRFCal://UCA_ReadRFCal
                    return ReadRFCal();

                case UCA_FC.WriteRFCal://UCA_WriteRFCal
                    return WriteRFCal(data);

                case UCA_FC.ReadADCal://UCA_ReadADCal
                    return ReadADCal();

                case UCA_FC.ReadDALI://UCA_ReadDALI
                    return ReadDALI();

                case UCA_FC.WriteADCal://UCA_WriteADCal
                    return WriteADCal(data);

                case UCA_FC.ReadValue://UCA_ReadValue
                    return ReadValue();

                case UCA_FC.SetRFRx://UCA_SetRFRx
                    return SetRFRx(data);

                case UCA_FC.SetRFNosna://UCA_SetRFNosna
                    return SetNosna(data);

                case UCA_FC.SetRFCal://UCA_SetRFCal
                    return SetRFCal(data);

                case UCA_FC.SetECHO://UCA_SetECHO
                    return SetECHO(data);

                case UCA_FC.ReadSN:
                    return ReadSN();

                case UCA_FC.WriteSN:
                    return WriteSN(data);

                case UCA_FC.SetLCD:
                    return SetLCD();

                case UCA_FC.ClearLCD:
                    return ClearLCD();

                case UCA_FC.Reset://UCA_Reset
                    return Reset();

                case UCA_FC.Read://UCA_Read
                    return Read_UCA();

                case UCA_FC.LowEnergy://UCA_Mode_P1
                    return Write_UCA("P1");

                case UCA_FC.SetRFModulation://UCA_SetRFModulation
                    return SetModulation(data);

                default:
                    return "Error command.";
            }

        }

        /// <summary>
        /// Substring(2) drops the first two characters of the reply, and shorter replies come back
        /// unchanged. There is no sleep between write and read here, so only text already received
        /// is returned; WriteRegister and ReadRFCal follow the same shape.
        /// </summary>
        private string ReadRegister(string data)
        {
            Read_UCA_buffer();
            Write_UCA("R " + data);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            else
                return pom1.Substring(2);
        }

        private string WriteRegister(string data)
        {
            Read_UCA_buffer();
            Write_UCA("W " + data);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            else
                return pom1.Substring(2);
        }

        private string ReadRFCal()
        {
            Read_UCA_buffer();
            Write_UCA("C");
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            else
                return pom1.Substring(2);
        }

        /// <summary>
        /// Returns the full reply with its echo, which TestWriteRFcalibration compares as a whole
        /// string.
        /// </summary>
        private string WriteRFCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("C" + data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        private string ReadADCal()
        {

            Read_UCA_buffer();
            Write_UCA("M");
            System.Threading.Thread.Sleep(50);
            pom1 = Read_UCA();
            return pom1;

        }

        /// <summary>
        /// TestDALI only looks for "D OK" in this reply, so the 50 ms wait must be long enough for
        /// the board to answer.
        /// </summary>
        private string ReadDALI()
        {

            Read_UCA_buffer();
            Write_UCA("D");
            System.Threading.Thread.Sleep(50);
            pom1 = Read_UCA();
            return pom1;
        }

        private string WriteADCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("M" + data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        /// <summary>
        /// Waits 1.5 s, the longest wait among these helpers, before taking the reply, then drops
        /// its first two characters.
        /// </summary>
        private string ReadValue()
        {
            Read_UCA_buffer();
            Write_UCA("A");
            System.Threading.Thread.Sleep(1500);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            else
                return pom1.Substring(2);
        }

        /// <summary>
        /// Only "1" and "0" are accepted; other input returns an error text without writing
        /// anything. For "1" TestRFChannelUsage expects "F1\r\nF 1\r\n".
        /// </summary>
        private string SetRFRx(string data)
        {
            Read_UCA_buffer();
            if (data == "1")
            {
                Write_UCA("F1");
            }
            else if (data == "0")
            {
                Write_UCA("F0");
            }
            else
            {
                return "error input value";
            }
            System.Threading.Thread.Sleep(500);
            return Read_UCA();
        }

        /// <summary>
        /// Same accepted input as SetRFRx; TestRFCalibrate expects "N1\r\nN 1\r\n" and "N0\r\nN
        /// 0\r\n" back.
        /// </summary>
        private string SetNosna(string data)
        {
            Read_UCA_buffer();
            if (data == "1")
            {
                Write_UCA("N1");
            }
            else if (data == "0")
            {
                Write_UCA("N0");
            }
            else
            {
                return "error input value";
            }
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        private string SetModulation(string data)
        {
            Read_UCA_buffer();
            if (data == "1")
            {
                Write_UCA("X1");
            }
            else if (data == "0")
            {
                Write_UCA("X0");
            }
            else
            {
                return "error input value";
            }
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        /// <summary>
        /// The value is sent as text right after the command letter, so calibration 25 goes out as
        /// "O25"; the reply is not checked by TestRFCalibrate.
        /// </summary>
        private string SetRFCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("O" + data);
            System.Threading.Thread.Sleep(100);
            return Read_UCA();
        }

        private string SetECHO(string data)
        {
            Read_UCA_buffer();
            if (data == "1")
            {
                Write_UCA("E 1");
            }
            else if (data == "0")
            {
                Write_UCA("E 0");
            }
            else
            {
                return "error input value";
            }
            System.Threading.Thread.Sleep(200);
            return Read_UCA();
        }

        private string ReadSN()
        {
            Read_UCA_buffer();
            Write_UCA("S");
            System.Threading.Thread.Sleep(200);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            else
                return pom1.Substring(2);
        }

        /// <summary>
        /// SETRFAddress passes the decimal address here and checks the reply for the echoed "S"
        /// line followed by "S " and the same number.
        /// </summary>
        private string WriteSN(string data)
        {
            Read_UCA_buffer();
            Write_UCA("S" + data);
            System.Threading.Thread.Sleep(200);
            return Read_UCA();
        }

        /// <summary>
        /// Writes the command and returns a fixed text without reading; any answer stays in the
        /// input buffer until the next Read_UCA_buffer drains and logs it. SetLCD and ClearLCD work
        /// the same way.
        /// </summary>
        private string Reset()
        {
            Read_UCA_buffer();
            Write_UCA("B 1");
            return "Reset sended.";
        }

        private string SetLCD()
        {
            Read_UCA_buffer();
            Write_UCA("L 1");
            return "1";
        }

        private string ClearLCD()
        {
            Read_UCA_buffer();
            Write_UCA("L 0");
            return "0";
        }

        /// <summary>
        /// Called before each command to clear leftover input so it is not taken as the reply;
        /// anything found is logged as bad text and returned, though every caller discards the
        /// return value.
        /// </summary>
        private string Read_UCA_buffer()
        {
            string cmd = Read_UCA();
            if (cmd != "")
            {
                Writelog("Error bad text: \"" + cmd + "\"");
            }
            else
            {
                cmd = "";
            }
            return cmd;
        }

        /// <summary>
        /// Returns "" without writing when the port is closed, and the command text otherwise; the
        /// CRLF terminator is added here, not by callers.
        /// </summary>
        private string Write_UCA(string data)
        {
            if (STLinkport.IsOpen == false)
            {
                return "";
            }

            STLinkport.Write(data + "\r\n");
            Writelog("Write: \"" + data + "\"");
            this.Refresh();

            return data;
        }
        /// <summary>
        /// ReadExisting returns at once with whatever has arrived, so timing depends on the
        /// caller's sleep. The reply is cut before the first " \r\n"; a reply such as "N1\r\nN
        /// 1\r\n" contains none and comes back whole.
        /// </summary>
        private string Read_UCA()
        {
            if (STLinkport.IsOpen == false)
            {
                return "";
            }

            string UCA_responce = STLinkport.ReadExisting();
            Writelog("Read: \"" + UCA_responce + "\"");
            // cut the local command
            int a = UCA_responce.IndexOf(" \r\n");
            if (a > -1) UCA_responce = UCA_responce.Substring(0, a);

            // return the result
            return UCA_responce;
        }

        /// <summary>
        /// Opens STLinkport on the given name at 115200 baud with both buffers cleared and returns
        /// "1", or "0" if opening throws; when the port is already open it only closes and reopens
        /// it with its current settings.
        /// </summary>
        private string spustMaster(string com)
        {
            if (STLinkport.IsOpen == false)
            {
                try
                {
                    STLinkport.PortName = com;
                    STLinkport.BaudRate = 115200;
                    STLinkport.DataBits = 8;
                    STLinkport.Parity = Parity.None;
                    STLinkport.StopBits = StopBits.One;
                    STLinkport.WriteBufferSize = 30000;
                    STLinkport.Close();
                    STLinkport.Open();
                    STLinkport.DiscardOutBuffer();
                    STLinkport.DiscardInBuffer();
                    Writelog("Spusten com pro mastra");

                    // ReadTimeout applies to blocking reads, not to the ReadExisting calls this
                    // form uses.
                    STLinkport.ReadTimeout = 10000;
                    STLinkport.ReadExisting();

                    return "1";
                }
                catch
                {
                    Writelog("Nepodarilo se spustit com pro mastra");

                    return "0";
                }
            }
            Writelog("Mastr byl spusten zavrel jsem ho a znovu otevrel");
            STLinkport.Close();
            STLinkport.Open();
            return "1";
        }

        /// <summary>
        /// Returns "1" after closing STLinkport, or "0" with a log line if Close throws.
        /// </summary>
        private string MasterClose()
        {
            try
            {
                STLinkport.Close();
                Writelog("Master Zavren.");
                return "1";
            }
            catch
            {
                Writelog("Nepodarilo se Zavrit com pro mastra");
                return "0";
            }
        }

        /// <summary>
        /// Writes calibrationfinal with the C command and needs the exact reply "C&lt;n&gt;\r\nC
        /// &lt;n&gt;\r\n", e.g. "C31\r\nC 31\r\n" for 31. On a mismatch it colours the node, calls
        /// ShowError and shows a stop dialog.
        /// </summary>
        private bool TestWriteRFcalibration(TreeNode node)
        {
            string calfinalpom = calibrationfinal.ToString();
            string Cresponse = function_UCA(UCA_FC.WriteRFCal, calfinalpom);
            string Creq = @"C" + calfinalpom + "\r\nC " + calfinalpom + "\r\n";
            Writelog("Požadovaná odpověď: " + Creq + ", vyčtená odpoveď: " + Cresponse);
            if (Cresponse != Creq)
            {
                Writeprotocol("SET", "Save RF Calibration", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RF calibration write failed");
                FormWhatDoNext dp = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                dp.ShowDialog();
                return false;
            }
            Writeprotocol("SET", "Save RF Calibration: " + calfinalpom, "OK");
            node.BackColor = Color.LightGreen;
            node.Checked = false;
            return true;
        }

        /// <summary>
        /// Checks the modulated transmitter and then the receiver with the analyser. With
        /// modulation on, three bandwidth measurements need both side levels relative to the centre
        /// below -30 dB (1x) or -36 dB (2x and 5x), and emission above 1 GHz below -30 dBm. With
        /// receive on, emission must stay below -57 dBm under 1 GHz and -47 dBm above it. The first
        /// failing check reports, calls ShowError and returns false.
        /// </summary>
        private bool TestRFChannelUsage(TreeNode node)
        {
            float q1 = 0;
            float q2 = 0;
            float q3 = 0;
            float q4 = 0;
            float q5 = 0;
            float q6 = 0;
            float q7 = 0;
            float q8 = 0;

            string Mresponse = function_UCA(UCA_FC.SetRFModulation, "1");
            string Mreq = @"X1" + "\r\nX 1\r\n";
            if (Mresponse != Mreq)
            {
                Writelog("Invalid response on Modulation ON, resp: " + Mresponse);
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Invalid response on Modulation ON");
                return false;
            }

            //TEST 1
            spektrak.SAConfig1chBW();
            spektrak.saGetMax1ChBW(ref q1, ref q2, ref q3, ref q4, ref q5, ref q6);
            Writelog(string.Format(@"chb 1: "));
            Writelog(@"Frequency Max Lo      : " + string.Format(@"{0:N6}", q1 / 1000000) + " MHz");
            Writelog(@"Level Lo              : " + string.Format(@"{0:N1}", q2) + "dBm");
            Writelog(@"Level Lo Rel          : " + string.Format(@"{0:N1}", (q2 - q4)) + "dBm");
            Writelog(@"Frequency Max Center  : " + string.Format(@"{0:N6}", q3 / 1000000) + " MHz");
            Writelog(@"Level Center          : " + string.Format(@"{0:N1}", q4) + "dBm");
            Writelog(@"Frequency Max Hi      : " + string.Format(@"{0:N6}", q5 / 1000000) + " MHz");
            Writelog(@"Level Hi              : " + string.Format(@"{0:N1}", q6) + "dBm");
            Writelog(@"Level Hi Rel          : " + string.Format(@"{0:N1}", (q6 - q4)) + "dBm");
            // Example: centre -10 dBm, low side -45 and high side -42 give -35 and -32, both below
            // -30, so 1x passes; the same figures would fail the -36 limit used for 2x and 5x.
            if ((q6 - q4 < -30) & (q2 - q4 < -30))
                Writeprotocol("CHB", string.Format(@"RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", (q2 - q4), (q6 - q4)), "OK");
            else
            {
                Writeprotocol("CHB", string.Format(@"RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", (q2 - q4), (q6 - q4)), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Channel Usage Error");
                FormWhatDoNext dp = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                dp.ShowDialog();
                return false;
            }

            //TEST 2
            spektrak.SAConfig2chBW();
            spektrak.saGetMax2ChBW(ref q1, ref q2, ref q3, ref q4, ref q5, ref q6);
            Writelog(string.Format(@"chb 2: "));
            Writelog(@"Frequency Max Lo      : " + string.Format(@"{0:N6}", q1 / 1000000) + " MHz");
            Writelog(@"Level Lo              : " + string.Format(@"{0:N1}", q2) + "dBm");
            Writelog(@"Level Lo Rel          : " + string.Format(@"{0:N1}", (q2 - q4)) + "dBm");
            Writelog(@"Frequency Max Center  : " + string.Format(@"{0:N6}", q3 / 1000000) + " MHz");
            Writelog(@"Level Center          : " + string.Format(@"{0:N1}", q4) + "dBm");
            Writelog(@"Frequency Max Hi      : " + string.Format(@"{0:N6}", q5 / 1000000) + " MHz");
            Writelog(@"Level Hi              : " + string.Format(@"{0:N1}", q6) + "dBm");
            Writelog(@"Level Hi Rel          : " + string.Format(@"{0:N1}", (q6 - q4)) + "dBm");
            if ((q6 - q4 < -36) & (q2 - q4 < -36))
                Writeprotocol("CHB", string.Format(@"RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (q2 - q4), (q6 - q4)), "OK");
            else
            {
                Writeprotocol("CHB", string.Format(@"RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", (q2 - q4), (q6 - q4)), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Channel Usage Error");
                FormWhatDoNext dp = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                dp.ShowDialog();
                return false;
            }

            //TEST 5
            spektrak.SAConfig5chBW();
            // This measurement also fills spectrogram by ref, which EndTest uploads unless
            // CreateSpectrogram replaces it.
            spektrak.saGetMax5ChBW(ref q1, ref q2, ref q3, ref q4, ref q5, ref q6, ref spectrogram);
            Writelog(string.Format(@"chb 5: "));
            Writelog(@"Frequency Max Lo      : " + string.Format(@"{0:N6}", q1 / 1000000) + " MHz");
            Writelog(@"Level Lo              : " + string.Format(@"{0:N1}", q2) + "dBm");
            Writelog(@"Level Lo Rel          : " + string.Format(@"{0:N1}", (q2 - q4)) + "dBm");
            Writelog(@"Frequency Max Center  : " + string.Format(@"{0:N6}", q3 / 1000000) + " MHz");
            Writelog(@"Level Center          : " + string.Format(@"{0:N1}", q4) + "dBm");
            Writelog(@"Frequency Max Hi      : " + string.Format(@"{0:N6}", q5 / 1000000) + " MHz");
            Writelog(@"Level Hi              : " + string.Format(@"{0:N1}", q6) + "dBm");
            Writelog(@"Level Hi Rel          : " + string.Format(@"{0:N1}", (q6 - q4)) + "dBm");
            if ((q6 - q4 < -36) & (q2 - q4 < -36))
                Writeprotocol("CHB", string.Format(@"RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (q2 - q4), (q6 - q4)), "OK");
            else
            {
                Writeprotocol("CHB", string.Format(@"RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", (q2 - q4), (q6 - q4)), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Channel Usage Error");
                FormWhatDoNext dp = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                dp.ShowDialog();
                return false;
            }

            //TEST 3
            spektrak.SAConfigEmissionHB();
            spektrak.saGetMaxEmissionHB(ref q1, ref q2);
            Writelog(string.Format(@"emission > 1 GHz: "));
            Writelog(@"Frequency Max         : " + string.Format(@"{0:N6}", q1 / 1000000) + " MHz");
            Writelog(@"Level                 : " + string.Format(@"{0:N1}", q2) + "dBm");
            if (q2 < -30)
                Writeprotocol("TXE", string.Format(@"RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", (q1 / 1000000), q2), "OK");
            else
            {
                Writeprotocol("TXE", string.Format(@"RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", (q1 / 1000000), q2), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Tx Emission Error");
                FormWhatDoNext dp = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při vysílání ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                dp.ShowDialog();
                return false;
            }

            // A wrong reply to modulation off is only logged, and the test goes on to receive
            // mode.
            Mresponse = function_UCA(UCA_FC.SetRFModulation, "0");
            Mreq = @"X0" + "\r\nX 0\r\n";
            if (Mresponse != Mreq)
            {
                Writelog("ERROR command X0");
            }

            Mresponse = function_UCA(UCA_FC.SetRFRx, "1");
            Mreq = @"F1" + "\r\nF 1\r\n";
            if (Mresponse != Mreq)
            {
                Writelog("Invalid response on Rx ON, resp: " + Mresponse);
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Invalid response on Rx ON");
                return false;
            }

            /////test 3
            spektrak.SAConfigEmissionLB();
            spektrak.saGetMaxEmissionLB(ref q1, ref q2);
            Writelog(string.Format(@"emission < 1 GHz: "));
            Writelog(@"Frequency Max         : " + string.Format(@"{0:N6}", q1 / 1000000) + " MHz");
            Writelog(@"Level                 : " + string.Format(@"{0:N1}", q2) + "dBm");
            if (q2 < -57)
                Writeprotocol("RXE", string.Format(@"RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", (q1 / 1000000), q2), "OK");
            else
            {
                Writeprotocol("RXE", string.Format(@"RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", (q1 / 1000000), q2), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Rx Emission Error");
                FormWhatDoNext dp = new FormWhatDoNext("Nevyhovuje emisema pod 1 GHz při příjmu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                dp.ShowDialog();
                return false;
            }

            /////test 5
            spektrak.SAConfigEmissionHB();
            spektrak.saGetMaxEmissionHB(ref q1, ref q2);
            Writelog(string.Format(@"emission > 1 GHz: "));
            Writelog(@"Frequency Max         : " + string.Format(@"{0:N6}", q1 / 1000000) + " MHz");
            Writelog(@"Level                 : " + string.Format(@"{0:N1}", q2) + "dBm");
            if (q2 < -47)
                Writeprotocol("RXE", string.Format(@"RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", (q1 / 1000000), (q2)), "OK");
            else
            {
                Writeprotocol("RXE", string.Format(@"RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", (q1 / 1000000), (q2)), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Rx Emission Error");
                FormWhatDoNext dp = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při příjmu ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                dp.ShowDialog();
                return false;
            }

            // Drains pending text without logging, so the Read_UCA_buffer inside SetRFRx has
            // nothing left to report.
            string dummy = STLinkport.ReadExisting();
            Mresponse = function_UCA(UCA_FC.SetRFRx, "0");
            Mreq = @"F0" + "\r\nF 0\r\n";
            if (Mresponse != Mreq)
            {
                Writelog("ERROR command F0");
            }
            else
            {
                Writelog("Ukončení měření emisí.");
            }

            node.BackColor = Color.LightGreen;
            node.Checked = false;
            return true;
        }

        /// <summary>
        /// Sends the D command and passes when the reply contains "D OK" anywhere; any other text
        /// fails with ShowError and a stop dialog.
        /// </summary>
        private bool TestDALI(TreeNode node)
        {
            string Cresponse = function_UCA(UCA_FC.ReadDALI, "");
            Writelog("Vyčtená odpoveď   : " + Cresponse);
            if (Cresponse.Contains("D OK"))
            {
                Writeprotocol("DALI", "DALI bus", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                Writeprotocol("DALI", "DALI bus", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("DALI bus not worked!");
                FormWhatDoNext dp = new FormWhatDoNext("Nefunkční DALI sběrnice!", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                dp.ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Register numbers here are one-based and are sent as zero-based Modbus addresses, so
        /// register 19 goes out as 18; the value lands in values[0].
        /// </summary>
        private void ModbusReadFunction(modbus MODBUS, byte address, ushort register)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
        }

        /// <summary>
        /// Read-modify-write of one register: new = (old &amp; ~mask) | setvalue, so old 0x1234
        /// with mask 0x000F and setvalue 0x0003 gives 0x1233. With mask 0xFFFF the old value is
        /// fully replaced, so a failed read is logged and the write still goes ahead. With a
        /// narrower mask a failed read aborts, since the kept bits would be unknown.
        /// </summary>
        private void ModbusMaskWriteFunction(modbus MODBUS, byte address, ushort register, ushort mask, ushort setvalue)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            values[0] &= (ushort)~mask;
            values[0] |= setvalue;
            if (MODBUS.readerror) { Writelog(MODBUS.modbusStatus); if (mask != 0xFFFF) return; }
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            if (MODBUS.writeerror) { Writelog(MODBUS.modbusStatus); }
        }

        /// <summary>
        /// Gets an RF address from the server, writes its decimal form to the board with the S
        /// command, then asks the server to pair it with the board. Reply "OK;0x1A2B" gives
        /// RFaddress "1A2B" and x "6699", so the board must echo "S6699" and answer "S 6699". A
        /// board write failure calls ShowError here, while server failures return false and leave
        /// ShowError to Test.
        /// </summary>
        private bool SETRFAddress(TreeNode node)
        {
            bool response = false;

            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_rf-addr&id_vyrobku=" + FormStart.moduleID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            rozdelenaradka = datafromserver[0].Split(';');
            if (rozdelenaradka[0].Contains("OK"))
            {
                RFaddress = rozdelenaradka[1].Replace("0x", "").Replace("0X", "");
                // Convert.ToInt32 with base 16 accepts the 0x prefix, so the server field can be
                // converted as received.
                string x = Convert.ToString(Convert.ToInt32(rozdelenaradka[1], 16), 10);
                Writelog("Get RFaddres : " + RFaddress);

                // Both buffers are discarded so the reply check sees only text that follows this
                // write.
                STLinkport.DiscardInBuffer();
                STLinkport.DiscardOutBuffer();
                string Sresponse = function_UCA(UCA_FC.WriteSN, x);
                string Sreq = "S" + x + "\r\nS " + x;
                Writelog("Požadovaná odpověď: " + Sreq);
                Writelog("Vyčtená odpoveď   : " + Sresponse);
                if (Sresponse.Contains(Sreq))
                {
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_rf-addr&vyrobni_cislo_dps=" + DPSmainserialnumber + "&rf-addr=0x" + RFaddress, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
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
                    Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Nepodařilo se zapsat seriove cislo.");
                    FormWhatDoNext dp = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    dp.ShowDialog();
                    return false;
                }
            }
            else
            {
                Writelog("RFaddres not generated.");
            }
            return response;
        }

        /// <summary>
        /// Each command is sent with CRLF and logged; no reply is read.
        /// </summary>
        private void SendCommandGWInstek(string command)
        {
            GWINSTEKPort.Write(command + "\r\n");
            Writelog("GW Instek command: " + command);
        }

        /// <summary>
        /// Returns whatever the power source has sent so far, with line breaks removed.
        /// </summary>
        private string ReadRequest()
        {
            string response = GWINSTEKPort.ReadExisting();
            response = response.Replace("\r", "").Replace("\n", "");
            return response;
        }

        /// <summary>
        /// Measures a spectrum with the center, span and RBW fields, uploads it with mode "rx", and
        /// passes when the server's answer contains "OK". The answer is logged and used as the
        /// protocol status either way. The node is unchecked before measuring, so it stays
        /// unchecked on every result.
        /// </summary>
        private void CreateSpectrogram(TreeNode node)
        {
            Writelog("Vytváření spektrogramu...");
            node.Checked = false;
            if (spektrak.Spektrum(ref spectrogram, center, span, RBW))
            {
                Writelog("Vytvoření spektrogramu - OK");
                Writelog("Odesílání spektrogramu...");
                string Anwser = SERVER.SENDSPECTROGRAM(DPSmainserialnumber, "spektrogram", string.Join("\n", spectrogram), center, span, RBW, mode);
                if (Anwser.Contains("OK"))
                {
                    Writelog("Vyhodnocení spektrogramu " + Anwser);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", Anwser);
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writelog("Vyhodnocení spektrogramu " + Anwser);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", Anwser);
                    ShowError("Vyhodnocení spektrogramu " + Anwser);
                    node.BackColor = Color.Red;
                }
            }
            else
            {
                Writelog("Vytvoření spektrogramu - ERROR");
                Writeprotocol("SPE", "Vytvoření spektrogramu", "ERROR");
                ShowError("Vytvoření spektrogramu - ERROR");
                node.BackColor = Color.Red;
            }
        }

        private delegate void BarCodeEnd();
    }
}
