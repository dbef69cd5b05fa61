/*
 * Runs a board test station as one long loop inside the form's Load handler. Each pass scans a
 * board serial, moves the fixture over Modbus and then walks the checked tree nodes in index
 * order: it flashes firmware through an upload method chosen by name, calibrates and measures the
 * radio with the spectrum analyser, assigns radio and bus addresses through server scripts, and
 * prints a label. Text commands reach the board over STLinkport through function_UCA and the
 * Write_UCA/Read_UCA pair. Steps share the error flag, the values register buffer and the
 * datafromserver reply buffer. ShowError unchecks every node, so steps after the first failure are
 * skipped, and EndTest always uploads the protocol and log.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.IO.Ports;
using System.IO;
using WinSCP;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

namespace AutoTester3
{
    public partial class FormW2_WCOM : Form
    {
        /// <summary>
        /// Static, so every instance of this form shares one power source port. It is opened in
        /// StartTestGWinstek and closed in Form_Closed, and every SendCommandGWInstek call writes
        /// to it.
        /// </summary>
        public static SerialPort GWINSTEKPort = new SerialPort();
        /// <summary>
        /// Cleared at the start of Test and set by ShowError on a board's first failure. While it
        /// is true, further ShowError calls only switch the source output off. EndTest and
        /// CreateLabel read it to choose between OK and ERROR handling.
        /// </summary>
        private bool error = false;
        private FindSettings findsetting = new FindSettings();
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        private SendDataToServer SERVER = new SendDataToServer();
        private SerialPort STLinkport = new SerialPort();
        private sadev.SAdev spektrak = new sadev.SAdev();
        /// <summary>
        /// Both objects end up on the same configured COM name. SetAddress closes MODBUSMASTER
        /// before opening MODBUSSLAVE and reopens the master afterwards, so only one of them holds
        /// the port at a time.
        /// </summary>
        private Modbus_Poll_CS.modbus MODBUSMASTER = new Modbus_Poll_CS.modbus();
        private Modbus_Poll_CS.modbus MODBUSSLAVE = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// Single-register buffer shared by every Modbus read and masked write, master and slave
        /// alike. After any call it holds the last value read or written, and the fixture wait loop
        /// in Start tests it directly.
        /// </summary>
        private ushort[] values = new ushort[1];
        /// <summary>
        /// Starts true and turns false once the operator declines printing. From then on, for the
        /// rest of this form's life, CreateLabel no longer asks.
        /// </summary>
        private bool printlabel = true;
        /// <summary>
        /// Addressing record id sent to the server when the firmware is registered to the board.
        /// SetAddress resets it to 0 and replaces it only when the server supplies an address for
        /// the order.
        /// </summary>
        private string ADDRESSid = "0";
        private string DPSmainserialnumber;
        private string DPSname;
        private string DPSID;
        private string ADDRESSvalue;
        /// <summary>
        /// Comma-separated list of uploaded firmware paths built by UploadChip. CreateLabel prints
        /// it on the label after removing a fixed folder prefix.
        /// </summary>
        private string FWNAME;
        /// <summary>
        /// UploadChip appends each uploaded firmware id followed by a comma, and Start clears this
        /// list for every board. CreateLabel drops the final comma before sending the list to the
        /// server.
        /// </summary>
        private string FWID;
        /// <summary>
        /// Hex radio address without its prefix, set by SETRFAddress. It is printed on the label
        /// with 0x in front.
        /// </summary>
        private string RFaddress;
        /// <summary>
        /// Option-byte value appended to the final upload arguments. Start sets it to 0 or 1 from
        /// product parameter 143 before each board.
        /// </summary>
        private string RDP = "";
        /// <summary>
        /// Shared reply buffer: nearly every server call overwrites it with the reply split into
        /// lines. A value needed later must be copied out before the next call.
        /// </summary>
        private string[] datafromserver;
        /// <summary>
        /// Shared buffer for one reply line split on ';'. FindFWs and the address steps all reuse
        /// it.
        /// </summary>
        private string[] rozdelenaradka;
        /// <summary>
        /// Filled by the five channel bandwidth measurement in TestRFChannelUsage.
        /// CreateSpectrogram passes it by reference to Spektrum, and the array left after that call
        /// is the one uploaded.
        /// </summary>
        private float[] spectrogram = null;
        /// <summary>
        /// Sweep settings in hertz that CreateSpectrogram passes to Spektrum. It also sends them
        /// with the data, so the server evaluates the sweep against the same values.
        /// </summary>
        private double center = 2012500000; // Hz
        private double span = 3975000000; // Hz
        private double RBW = 100000; // Hz
        /// <summary>
        /// Mode text sent with the spectrogram upload; nothing in the class changes it.
        /// </summary>
        private string mode = "rx";
        /// <summary>
        /// Scratch reply holder shared by the UCA helper methods. Each helper overwrites it before
        /// reading it.
        /// </summary>
        private string pom1 = "";
        /// <summary>
        /// Best result of the last calibration search, kept across boards. TestRFCalibrate sets
        /// calibrationfinal to -1 when a search starts, and TestWriteRFcalibration writes whatever
        /// calibrationfinal holds at that moment.
        /// </summary>
        private float frekvencefinal = 0;
        private int calibrationfinal = -1;
        private float amplitudefinal = -200;

        /// <summary>
        /// Opens the Modbus master with the configured port and baud rate, then the board serial
        /// port. Both happen before Load, so Start can drive the fixture and read board output at
        /// once. An exception from opening the board port is not caught here.
        /// </summary>
        public FormW2_WCOM()
        {
            InitializeComponent();
            //otevri COM port pro modbus komunikaci
            MODBUSMASTER.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
            // otevreni komunikace se zdrojem
            OpenCommunicationwithmodule();
        }


        // Metoda na spusteni programu -----------------------------------------
        private void Start()
        {
            // Counts scans that gave no usable serial. It is never reset inside the loop, so the
            // third such scan in a session closes the form.
            int neuspesnychpokusu = 0;

            // Zapnout zdroj --------------------------------------------------------
            MessageBox.Show("Zapněte zdroj GW INSTEK!", "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

            // One pass per board. A pass resets the tree and protocol, scans a serial, runs Test
            // and then acts on FormStart.returnvalue as left by the last dialog: 1 starts another
            // pass, and any other value ends the loop.
            while (true)
            {
                BtInfo.Visible = false;

                FWID = "";
                FWNAME = "";
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

                // Vyckat na vlozeni desky Ean--------------------------------------------------------
                //naplneni daty z formstart startu
                foreach (TreeNode node in treeView1.Nodes)
                {
                    // Every step is checked again for each board, because ShowError and the steps
                    // themselves uncheck nodes as they finish. Gray marks a step that has not run
                    // yet.
                    node.Checked = true;
                    node.BackColor = Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();
                Text = FormStart.moduleNAME;
                findpic.FIND("automat", splitContainer5.Panel2, Name);

                //obnovit informace o parametrech
                datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=143", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("Ochrana procesoru - parametr 143: " + datafromserver[0]);
                // Product parameter 143 decides the RDP option for the final upload. Only a reply
                // whose first line contains the text for none gives 0; the read-out protection
                // text and any other reply, including an error, give 1.
                if (datafromserver[0].Contains("žádná"))
                {
                    RDP = "0";
                }
                else if (datafromserver[0].Contains("proti vyčtení"))
                {
                    RDP = "1";
                }
                else
                {
                    RDP = "1";
                }


                // reset Jinak to nejde.
                StartTestGWinstek();
                //set power source voltage            
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 65535, 0); //set enable source zero to allow servo stop


                // Cleared before the scan dialog, so a dialog that sets nothing reads as null
                // rather than the previous board's serial.
                FormStart.qrcode = null;
                FormQRCode f1 = new FormQRCode("Načti DPS");
                f1.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                // Zapis log
                Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, '0'));

                // Null, empty and 000000 all count as no serial. The protocol line above has
                // already logged the value padded to six digits, for example 123 as 000123 and
                // null as 000000.
                if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000")
                {
                    // The first two bad scans retry the pass, and the third one closes the form.
                    if (neuspesnychpokusu < 2)
                    {
                        neuspesnychpokusu++;
                        continue;
                    }
                    else
                    {
                        Close();
                        return;
                    }
                }
                else
                {
                    // Zapsat - desce prisvacit vstupni motor
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 5, 15, 3); // prejet na posledni stranu fixtury
                    // Shown modelessly, so the loop below can poll the fixture while the message
                    // stays on screen.
                    FormWhatDoNext f3 = new FormWhatDoNext("Vložte DPS do fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray);
                    f3.Show();
                    // Polls register 18 of Modbus unit 2 every half second until it reads 100 or
                    // less, with DoEvents keeping the screen alive.
                    ModbusReadFunction(MODBUSMASTER, 2, 18);
                    while (values[0] > 100)
                    {
                        ModbusReadFunction(MODBUSMASTER, 2, 18);//cekeni az se presune 
                        Application.DoEvents();
                        Thread.Sleep(500);
                    }

                    f3.Close();

                    // Runs the checked steps. Afterwards FormStart.returnvalue holds the choice
                    // made in the dialog that EndTest shows.
                    Test();
                }

                // Pokracovani ze StartForm
                if (FormStart.returnvalue == 1)
                {
                    continue;
                }
                // Values 2 and 3 both close the form and differ only in the FormStart.work text
                // left for the caller. Value 4 clears that text and keeps the form open, and, like
                // any value other than 1, it ends the loop.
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
                if (FormStart.returnvalue == 4)
                {
                    FormStart.work = "";
                }
                break;
            }

        }

        /// <summary>
        /// Runs the eleven steps in tree index order, each only if its node is still checked, and
        /// each step marks its node green, red or gray. Because ShowError unchecks every node, the
        /// first failure skips all later steps and control goes straight to EndTest.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);

            treeView1.SelectedNode = null;
            // Cleared so that ShowError handles this board's first failure fully.
            error = false;

            // Navrat na RUN
            if (treeView1.Nodes[0].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[0];
                // A full-mask write, so register 10 becomes exactly 128 whatever it held before.
                // The source output is switched on right after it.
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 65535, 128); // povolit proudovy obvod bez cidel
                SendCommandGWInstek("OUTP ON"); // povolit proudovy obvod bez cidel
                Thread.Sleep(1000);
                //delay pred cekanim
                datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=147", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("Přerušení výrobního testu - parametr 147: " + datafromserver[0]);
                // Parameter 147 is a wait in whole seconds; for example, a reply of 5 sleeps 5000
                // ms. A reply containing error skips the wait, while any other non-numeric text
                // makes Convert.ToInt32 throw.
                if (!datafromserver[0].Contains("error"))
                {
                    Writelog("Přerušení výrobního testu na " + datafromserver[0] + "s");
                    Thread.Sleep(Convert.ToInt32(datafromserver[0]) * 1000);
                }

                // FindFWs is called only in this step, so the later uploads rely on the
                // FormStart.FW table filled here. With node 0 unchecked, they use whatever table
                // is already there.
                FindFWs(FormStart.moduleID);
                Writelog("UploadChip FW - bootloader");
                // U1a selects the firmware row whose designation contains that text. The two
                // argument strings are passed unchanged to the upload method named in the
                // processor table.
                UploadChip("U1a", "-c SWD UR -OB RDP=0 -OB IWDG_SW=1 -ME -P", "", treeView1.Nodes[0]);
                Thread.Sleep(1000);
                // Power cycle so the board restarts. STLinkport is then read without waiting, and
                // RUN in the collected text is only logged; it never fails the step.
                SendCommandGWInstek("OUTP OFF");
                Thread.Sleep(2000);
                SendCommandGWInstek("OUTP ON");
                Thread.Sleep(2000);
                string pom = STLinkport.ReadExisting();
                if (pom.Contains("RUN"))
                {
                    Writelog("Bootloader RUN - OK");
                }
                else
                {
                    Writelog("Bootloader RUN - ERROR " + pom);
                }
            }

            // Upload SCPP FW ST
            if (treeView1.Nodes[1].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[1];
                Writelog("UploadChip FW - test");
                // Test firmware for U1b, with -Rst as the post arguments. As with the bootloader,
                // READY in the board output is only logged.
                UploadChip("U1b", "-c SWD UR -P", "-Rst", treeView1.Nodes[1]);
                SendCommandGWInstek("OUTP OFF");
                Thread.Sleep(2000);
                SendCommandGWInstek("OUTP ON");
                Thread.Sleep(2000);
                string pom = STLinkport.ReadExisting();
                if (pom.Contains("READY"))
                {
                    Writelog("Test aplication READY - OK");
                }
                else
                {
                    Writelog("Test aplication READY - ERROR " + pom);
                }
            }

            // FindingRFCalibration
            if (treeView1.Nodes[2].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[2];
                Writelog("SA44A init");
                // Connect and SAConfig must both succeed before calibration runs. If either fails,
                // ShowError ends the board, which also unchecks this node.
                if (!spektrak.Connect())
                {
                    ShowError("Not possible configure spectrum analyser!");
                }
                else
                {
                    Writelog("Spectrum analyser found: " + spektrak.DevInfo());
                    if (!spektrak.SAConfig())
                    {
                        Writelog("ERROR not possible configure spectrum analyser");
                        ShowError("Not possible configure spectrum analyser!");
                    }
                    else if (TestRFCalibrate(treeView1.Nodes[2]))
                    {
                        //ok
                        treeView1.Nodes[2].Checked = false;
                        treeView1.Nodes[2].BackColor = Color.LightGreen;
                    }
                    else
                    {
                        //ERROR
                        treeView1.Nodes[2].Checked = false;
                        treeView1.Nodes[2].BackColor = Color.Red;
                        // TestRFCalibrate has already called ShowError on failure. This call
                        // therefore only switches the output off again, and its message is not
                        // shown.
                        ShowError("TestWriteRFcalibration - ERROR");
                    }
                }
            }


            // WriteRFCalibration
            if (treeView1.Nodes[3].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[3];
                // Writes the calibrationfinal value found in the previous step into the board.
                if (TestWriteRFcalibration(treeView1.Nodes[3]))
                {
                    //ok
                    treeView1.Nodes[3].Checked = false;
                    treeView1.Nodes[3].BackColor = Color.LightGreen;
                }
                else
                {
                    //ERROR
                    treeView1.Nodes[3].Checked = false;
                    treeView1.Nodes[3].BackColor = Color.Red;
                    // The failing path inside TestWriteRFcalibration has already called ShowError,
                    // so this call only switches the output off.
                    ShowError("TestWriteRFcalibration - ERROR");
                }
            }

            // ChannelUsage
            if (treeView1.Nodes[4].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[4];
                if (TestRFChannelUsage(treeView1.Nodes[4]))
                {
                    //ok
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.LightGreen;
                }
                else
                {
                    //ERROR
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.Red;
                    // Every failing limit inside TestRFChannelUsage calls ShowError first, so there this
                    // call adds nothing but another output-off command; an unconfirmed modulation or Rx
                    // on is shown here alone.
                    ShowError("TestRFChannelUsage - ERROR");
                }
            }
            // povolit RXL
            if (treeView1.Nodes[5].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[5];
                if (SETRFAddress(treeView1.Nodes[5]))
                {
                    //ok
                    treeView1.Nodes[5].Checked = false;
                    treeView1.Nodes[5].BackColor = Color.LightGreen;
                }
                else
                {
                    //ERROR
                    treeView1.Nodes[5].Checked = false;
                    treeView1.Nodes[5].BackColor = Color.Red;
                    // Server-side failures in SETRFAddress return false without calling ShowError,
                    // so for those cases this is where the board is marked failed.
                    ShowError("SET RFaddress - ERROR");
                }
            }

            if (treeView1.Nodes[6].Checked == true)
            {
                // Uploads a spectrum sweep for evaluation by the server. CreateSpectrogram sets
                // the node colour itself.
                treeView1.SelectedNode = treeView1.Nodes[6];
                //odeslat spektrum
                CreateSpectrogram(treeView1.Nodes[6]);
            }
            // Parametrization sector
            if (treeView1.Nodes[7].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[7];
                Writelog("Parametrization sector");
                // UploadParametrization colours the node itself and returns 0 on a failed upload.
                if (UploadParametrization("-c SWD UR -P", "", treeView1.Nodes[7]) == 0)
                {
                    ShowError("Parametrization upload ERROR");
                }

            }

            // Upload SCPP FW ST
            if (treeView1.Nodes[8].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[8];
                Writelog("UploadChip FW - final");
                // Final firmware for U1c. The post arguments add option bytes including the RDP
                // value from parameter 143, for example RDP=1 when the product asks for read-out
                // protection.
                UploadChip("U1c", "-c SWD UR -P", "0x08000000 -OB BOR_LEV=1 -OB IWDG_SW=0 -OB RDP=" + RDP + " -Rst", treeView1.Nodes[8]);
            }


            //ResetToDefaultAddress
            if (treeView1.Nodes[9].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[9];
                // This step may power cycle the board and hand the Modbus port to MODBUSSLAVE and
                // back before it returns.
                SetAddress(treeView1.Nodes[9]);
            }

            //create label
            if (treeView1.Nodes[10].Checked == true)
            {
                //odpojit napajeci zdroj -:- all outputs OFF
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 65535, 64); // povolit proudovy obvod bez cidel
                // Power goes off and the analyser is closed before the label dialog; EndTest
                // repeats both.
                SendCommandGWInstek("OUTP OFF"); // povolit proudovy obvod bez cidel
                Writelog("Power disconnected.");
                spektrak.Close();
                treeView1.SelectedNode = treeView1.Nodes[10];
                CreateLabel(FormStart.moduleID, treeView1.Nodes[10]);
                treeView1.Refresh();
                Application.DoEvents();
            }



            // Runs whether or not a step failed, so the protocol and log are always sent.
            EndTest();

        }

        /// <summary>
        /// Uploads the protocol and log with the error flag, powers down and shows OK or ERROR on
        /// the large button, calling email.SEND with the log on error. The closing dialog leaves
        /// the operator's choice in FormStart.returnvalue for Start.
        /// </summary>
        private void EndTest()
        {
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
            //the result of test == END
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 65535, 64); // povolit proudovy obvod bez cidel
            SendCommandGWInstek("OUTP OFF"); // povolit proudovy obvod bez cidel
            Writelog("Power disconnected.");
            spektrak.Close();

            // Show log info on the button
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
                email.SEND(Name, TbLog.Text);
            }

            //Formular - naprogramovat další?
            FormWhatDoNext fd = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray);
            fd.ShowDialog();
        }

        /// <summary>
        /// On a clean run, blinks register 13 twice. It then registers the board serial on the
        /// server with the uploaded firmware ids, addressing id, fixture and operator. Only a
        /// matching reply leads to the print offer.
        /// </summary>
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            if (!error)
            {
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 3840); // zelena
                Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 0); // nesviti nic
                Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 3840); // zelena
                Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 0); // nesviti nic
            }

            // FWID.Remove drops the trailing comma that UploadChip leaves, so 12,15, is sent as
            // 12,15.
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&"
                + "vyrobni_cislo_dps=" + DPSmainserialnumber + "&"
                + "id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&"
                + "id_adresace=" + ADDRESSid + "&"
                + "id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&"
                + "id_zamestnance=" + FormStart.UzivatelID + "&"
                + "id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID), "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            // Exact match required, for example OK;000123 for serial 000123. Any other reply is
            // shown to the operator and written to the protocol, but it does not set the error
            // flag.
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");
                // Ptat se na potvrzeni vytisteni stitku --------------------------------
                if (printlabel)
                {
                    FormWhatDoNext fs = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n"
                    + " Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen);
                    fs.ShowDialog();
                    // Case 1 turns printing off for this and later boards, and case 3 prints and
                    // keeps asking next time. Any other value also turns printing off.
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            printlabel = false;
                            break;
                        case 3:
                            string pom1 = "Otestovano na: " + FormStart.kazetaNAME;
                            string pom2 = "PN: " + FormStart.moduleID;
                            // The label takes FWNAME with a fixed folder prefix removed, which
                            // keeps the printed firmware name short.
                            string pom3 = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FWNAME.Replace(@"L:\WORK-Elektro\ISO\FW\", "").Replace(@"VYROBA\", "");
                            string pom4 = FormStart.uzivatelJmeno;
                            string pom5 = DateTime.Now.ToString();
                            string pom6 = DPSmainserialnumber;
                            string pom7 = DPSmainserialnumber;
                            // RFaddress is stored without its prefix, so 0x is added back for the
                            // label.
                            string pom8 = "0x" + RFaddress;
                            string pom9 = "1";
                            string pom10 = FormStart.printerNAME;
                            PrintLabelviamng PrintNow = new PrintLabelviamng();
                            PrintNow.Print(pom1, pom2, pom3, pom4, pom5, pom6, pom7, pom8, pom9, pom10);
                            node.BackColor = Color.LightGreen;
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
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
            }
            node.Checked = false;

        }

        /// <summary>
        /// Always turns the source output off. On a board's first failure it also blinks register
        /// 13, offers an error label, records the message in the protocol, unchecks every node and
        /// sets error. Later calls on the same board do nothing more than switch the output off.
        /// </summary>
        private void ShowError(string chyba)
        {
            SendCommandGWInstek("OUTP OFF"); // vypnout na chybu
            if (!error)
            {
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 3840); // zelena
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 0); // nesviti nic
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 3840); // zelena
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 0); // nesviti nic
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 3840); // zelena
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 65535, 0); // nesviti nic

                FormWhatDoNext fwn = new FormWhatDoNext(chyba + "\r\n"
                + "Chcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon);
                fwn.ShowDialog();

                switch (FormStart.returnvalue)
                {
                    case 1:
                        // Padding to 130 lets two fixed Substring calls split the message into
                        // label lines of 60 and 70 characters. A 20-character message fills the
                        // first line with 40 trailing spaces and leaves the second blank; text
                        // beyond 130 characters is not printed.
                        chyba = chyba.PadRight(130, ' ');
                        string pom1 = "ERROR: ";
                        string pom2 = chyba.Substring(0, 60);
                        string pom3 = chyba.Substring(60, 70);
                        string pom4 = FormStart.uzivatelJmeno;
                        string pom5 = DateTime.Now.ToString();
                        string pom6 = DPSmainserialnumber;
                        string pom7 = DPSmainserialnumber;
                        string pom8 = "ERROR";
                        string pom9 = "1";
                        string pom10 = FormStart.printerNAME;
                        PrintLabelviamng PrintNow = new PrintLabelviamng();
                        PrintNow.Print(pom1, pom2, pom3, pom4, pom5, pom6, pom7, pom8, pom9, pom10);
                        break;
                    case 3:

                        break;
                    case 4:
                        AT.FormShowDefects fsd = new AT.FormShowDefects();
                        fsd.ShowDialog();
                        break;
                }
                Writeprotocol("TEST", " ERROR: " + chyba, "");

                //uncheck all checked items in nodetree
                foreach (TreeNode node in treeView1.Nodes)
                {
                    // Unchecking all nodes is what makes Test skip every later step of this board.
                    node.Checked = false;
                }
                error = true;
            }
        }

        /// <summary>
        /// Asks the server for the product's firmware list and fills FormStart.FW with one row per
        /// non-empty line. Each row holds the designation, processor type, path with slashes turned
        /// into backslashes, and the firmware id.
        /// </summary>
        private void FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            datafromserver[0] = "";
            int i = 0;
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];

            foreach (string n in datafromserver)
            {
                if (n != "")
                {
                    rozdelenaradka = n.Split(';');
                    FormStart.FW[i, 0] = rozdelenaradka[4]; //oznaceni
                    FormStart.FW[i, 1] = rozdelenaradka[3]; //typ procesoru
                    FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", @"\"); //cesta k FW
                    FormStart.FW[i, 3] = rozdelenaradka[0]; //id loadfirmware
                    // Board name and id come from the last non-empty row, overwriting earlier
                    // rows. UploadChip sends DPSID to the server, and the label prints DPSname.
                    DPSname = rozdelenaradka[6];
                    DPSID = rozdelenaradka[5];
                    Writelog("Nalezený FW #" + i);
                    i++;
                }
            }
        }

        /// <summary>
        /// Searches FormStart.FW for a row whose processor type contains a PROCESORTYPE entry and
        /// whose designation contains oznaceninaDPS. After the server confirms the scanned board
        /// may be programmed, it invokes, by name, the upload method stored beside that processor
        /// type. The first upload returning 1 records the firmware and ends the search; a failed
        /// upload calls ShowError and the search continues with later rows.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, string preargs, string postargs, TreeNode node)
        {
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int j = 0; j < FormStart.PROCESORTYPE.GetLength(0); j++)
                {
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[j, 0]))
                    {
                        if (Convert.ToString(FormStart.FW[i, 0]).Contains(oznaceninaDPS))
                        {
                            string function = FormStart.PROCESORTYPE[j, 1];
                            // test jestli neni prazdna
                            if (function == "")
                            {
                                // An empty method name stops this upload with a message box only.
                                // ShowError is not called, so the node keeps its colour.
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                return;
                            }
                            //zaznamenat do databaze, ze je zacato programovat novy fw
                            //pokud je zvoleno qrcode desky, tak je nutne overit jeslti je dps volna a ...
                            if (FormStart.qrcode != "" && FormStart.qrcode != null)
                            {
                                // Server check of whether the board may be programmed. Every
                                // branch after it, including the upload itself, sits inside the
                                // qrcode test, so with no scanned serial nothing is uploaded.
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&"
                                  + "vyrobni_cislo_dps=" + FormStart.qrcode + "&"
                                  + "id_zamestnance=" + FormStart.UzivatelID + "&"
                                  + "id_osazene_desky=" + DPSID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                // Replies error;1, error;4 and error;5 stop this upload through
                                // ShowError. error;2 and error;3 offer to release the board and
                                // carry on only if the release reply contains OK. Any other error;
                                // reply goes through ShowError, and the break abandons this
                                // processor type and moves on to the next firmware row.
                                if (datafromserver[0].Contains("error;1"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                if (datafromserver[0].Contains("error;2"))
                                {
                                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dialogResult == DialogResult.Yes)
                                    {
                                        string[] datafromserver2 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&"
                                          + "vyrobni_cislo_dps=" + FormStart.qrcode + "&"
                                          + "id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                        if (!datafromserver2[0].Contains("OK"))
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver2[0]);
                                            return;
                                        }
                                    }
                                    else { ShowError(datafromserver[0].Replace("error;", "")); return; }

                                }
                                else if (datafromserver[0].Contains("error;3"))
                                {
                                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dialogResult == DialogResult.Yes)
                                    {
                                        string[] datafromserver2 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&"
                                          + "vyrobni_cislo_dps=" + FormStart.qrcode + "&"
                                          + "id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);


                                        Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;", ""), "ERROR");
                                        if (!datafromserver2[0].Contains("OK"))
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver2[0]);
                                            return;
                                        }
                                    }
                                    else { ShowError(datafromserver[0].Replace("error;", "")); return; }

                                }
                                else if (datafromserver[0].Contains("error;4"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                else if (datafromserver[0].Contains("error;5"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                else if (datafromserver[0].Contains("error;"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", ""));
                                    break;
                                }
                                // Type.GetMethod with only a name finds public methods. The method
                                // named in the processor table must therefore be public, take
                                // three strings and return an int, as UploadSTlink does, and 1
                                // means success.
                                Type sM = this.GetType();
                                System.Reflection.MethodInfo dynamicFunction = sM.GetMethod(function);
                                if ((int)dynamicFunction.Invoke(this, new object[] { oznaceninaDPS, preargs, postargs }) != 1)
                                {
                                    Writeprotocol("FW ", "FW not uploaded to PCB." + DPSmainserialnumber, "ERROR");
                                    node.BackColor = Color.Red;
                                    node.Checked = false;
                                    ShowError("FW nelze nahrát do DPS" + DPSmainserialnumber);
                                }
                                else
                                {
                                    Writeprotocol("FW ", Convert.ToString(FormStart.FW[i, 2]), "OK");
                                    // Both lists gain a trailing comma after each entry; for
                                    // example, after two uploads FWID reads 12,15, which
                                    // CreateLabel trims.
                                    FWID = FWID + FormStart.FW[i, 3] + ",";
                                    FWNAME = FWNAME + FormStart.FW[i, 2] + ",";
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                    return;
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
        /// UploadChip passes the board designation, such as U1a, as the first argument. An STLINK
        /// object locates the firmware for it, and the file is copied into a fixed local temp
        /// folder, overwriting any older copy, before the upload runs on that copy. Exit code 0
        /// maps to 1 and anything else to 0, matching what UploadChip checks.
        /// </summary>
        public int UploadSTlink(string oznaceniprocesoru, string preargs, string postargs) //ST UPLOAD
        {
            STLINK st = new STLINK();
            st.FoundFW(oznaceniprocesoru);
            string pom2 = Path.GetDirectoryName(st.lastfirmware);
            File.Copy(st.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(st.lastfirmware), true); //kopirovat guard do temp
            Writelog(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(st.lastfirmware) + " " + preargs + " " + postargs);
            st.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(st.lastfirmware), preargs, postargs);
            if (st.exitcode == 0)
            {
                Writelog("Processor ST upload OK.");
                return 1;
            }
            else
            {
                Writelog("Processor ST upload ERROR.Exit code: " + st.exitcode);
                return 0;
            }


        }
        /// <summary>
        /// Takes the parametrization file path from product parameter 144, copies the file to the
        /// temp folder and uploads it with the given arguments. A reply containing error means the
        /// product has no such file; the node is then marked gray and the method returns 1 as a
        /// success.
        /// </summary>
        public int UploadParametrization(string preargs, string postargs, TreeNode node) //ST UPLOAD
        {
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=144", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Parametrizační sektor - parametr 144: " + datafromserver[0]);
            if (!datafromserver[0].Contains("error"))
            {
                STLINK st = new STLINK();


                string pom2 = Path.GetDirectoryName(datafromserver[0]);
                string filename = Path.GetFileName(datafromserver[0]);
                File.Copy(datafromserver[0], @"C:\Pracovni\AT\Tempfiles\" + filename, true); //kopirovat guard do temp
                Writelog(@"C:\Pracovni\AT\Tempfiles\" + filename + " " + preargs + " " + postargs);
                st.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + filename, preargs, postargs);
                if (st.exitcode == 0)
                {
                    Writelog("Parametrization upload OK.");
                    node.BackColor = Color.LightGreen;
                    node.Checked = false;
                    return 1;
                }
                else
                {
                    Writelog("Parametrization upload ERROR.Exit code: " + st.exitcode);
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    return 0;
                }
            }
            else
            {
                Writelog("Parametrization not exist.");
                node.BackColor = Color.LightGray;
                node.Checked = false;
                return 1;
            }


        }

        /// <summary>
        /// The whole station session runs inside the Load handler, and dialogs and DoEvents keep
        /// the window responding. Load finishes only when Start returns.
        /// </summary>
        private void Form_Load(object sender, EventArgs e)
        {
            Start();
        }
        /// <summary>
        /// Releases the master bus, the board port and the analyser. It then sends the output-off
        /// command before closing the source port, because that command needs the port still open.
        /// </summary>
        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            // zavrit komunikcni port

            MODBUSMASTER.Close();
            STLinkport.Close();
            spektrak.Close();
            SendCommandGWInstek("OUTP OFF");
            GWINSTEKPort.Close();

        }

        /// <summary>
        /// Replaces the protocol box text with a heading and then adds the operator name line.
        /// </summary>
        private void CreateProtokol()
        {
            TbProtokol.Text = "----------------------FUNCTION TEST----------\r\n";
            Writeprotocol("USER", FormStart.uzivatelJmeno, "");
        }

        /// <summary>
        /// Opens the source port named in the settings unless it is open, and sends mode, range, a
        /// 1 A current limit, zero offset and the 100 V level, then waits one second. Any exception ends the sequence
        /// at the point where it occurred, logs one line and lets the board run continue.
        /// </summary>
        private void StartTestGWinstek()
        {
            try
            {
                if (!GWINSTEKPort.IsOpen) { GWINSTEKPort.PortName = findsetting.FindValueOf("GWInstekPort"); GWINSTEKPort.Open(); }
                SendCommandGWInstek("MODE ACDC-INT");
                Writelog("Power source mode: MODE ACDC-INT");
                SendCommandGWInstek("VOLT:RANG 200");
                Writelog("Power source range: 200V");
                SendCommandGWInstek("CURR:LIM:AVE 1");
                Writelog("Power source current max: 1 A");
                SendCommandGWInstek("VOLT:OFFS 0");
                SendCommandGWInstek("VOLT 100");
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source level: 100V AC\r\n");
                Thread.Sleep(1000);
            }
            catch
            {
                Writelog("GW Instek power source error!");
            }

        }

        private void OpenPictures(object sender, EventArgs e)
        {
            // Opens the image that a clicked picture box points to with the shell's default
            // program. Senders that are not picture boxes are ignored.
            PictureBox p = sender as PictureBox;
            if (p != null)
            {
                Process.Start(p.ImageLocation);
            }
        }

        /// <summary>
        /// CR and LF are turned into spaces, so each entry becomes one timestamped line. DoEvents
        /// lets the box repaint during the long blocking steps that call this method.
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
        /// Pads the fce: message text with spaces to 60 characters, so the status columns line up
        /// in the monospaced box. For example, AUT: PCB board number is 21 characters and gets 39
        /// spaces before |OK|. Longer text is not cut; it just pushes the status to the right.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string pomocny = fce + ": " + message;
            int nasobit = 60 - pomocny.Length;
            string pomocny2 = pomocny;
            for (int i = 0; i < nasobit; i++)
            {
                pomocny2 += " ";
            }

            TbProtokol.AppendText(DateTime.Now.ToString() + " " + pomocny2 + "|" + Status + "|" + "\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Clicking the log moves the splitter to 700 pixels, widening the log. Clicking the
        /// protocol moves it to 100 pixels, giving the protocol the room.
        /// </summary>
        private void TbLog_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 700;
            Refresh();
        }

        private void TbProtokol_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 100;
            Refresh();
        }

        /// <summary>
        /// Opens STLinkport with the configured name at 115200 baud, 8 data bits, no parity, one
        /// stop bit. An open port is closed first, because PortName cannot be changed on an open
        /// SerialPort. ReadExisting, used for all board replies, ignores the 250 ms read timeout
        /// and returns at once, so the Sleep calls decide how long replies may take.
        /// </summary>
        private void OpenCommunicationwithmodule()
        {
            if (!STLinkport.IsOpen)
            {
                STLinkport.PortName = findsetting.FindValueOf("STLinkport");
                STLinkport.BaudRate = 115200;
                STLinkport.DataBits = 8;
                STLinkport.Parity = Parity.None;
                STLinkport.StopBits = StopBits.One;
                STLinkport.ReadTimeout = 250; // nastaven command timeout 250ms
                STLinkport.WriteTimeout = 250;
                STLinkport.Open();
            }
            else
            {
                STLinkport.Close();
                STLinkport.PortName = findsetting.FindValueOf("STLinkport");
                STLinkport.BaudRate = 115200;
                STLinkport.DataBits = 8;
                STLinkport.Parity = Parity.None;
                STLinkport.StopBits = StopBits.One;
                STLinkport.ReadTimeout = 250; // nastaven command timeout 250ms
                STLinkport.WriteTimeout = 250;
                STLinkport.Open();
            }


        }

        /// <summary>
        /// Searches for the calibration value that puts the board's carrier closest to 867950000
        /// Hz. With the carrier on, it sets a value, reads the analyser peak, keeps the value with
        /// the smallest absolute offset and steps toward the target. It stops when the offset no
        /// longer shrinks, no carrier is seen, the value leaves 0 to 63, or 32 steps have run. A
        /// best offset under 2000 Hz passes.
        /// </summary>
        private bool TestRFCalibrate(TreeNode node) //das komend je ve SSCP 18.02.2020  
        {
            float frekvencedif = 0;
            float Amplitudeakt = 0;
            // Holds the smallest absolute offset found so far, in Hz. Failure branches overwrite
            // it with a large value so the final under-2000 test fails, and it keeps this start
            // value if the carrier never comes on.
            float neco = 10000000; // pocater odchylka od kterou se meri rozdil

            // zapnout nosnou
            string res = function_UCA(UCA_FC.SetRFNosna, "1");
            // The exact reply text is required. On a mismatch the search is skipped and the step
            // fails.
            if (res != "N1\r\nN 1\r\n")
            {
                Writelog("Invalid response on Carrier ON, resp: " + res);
            }
            else
            {
                int j = 0;
                // Starts at 20 rather than 0; the note says the reading near 0 reacts very little.
                int cal = 20;// pocatecni hodnota kalibrace, prvni test na 0 je velice necitlivy
                float frekvenceakt = 1000000;
                float frekvencedifdif = 1000000;
                float frekvenceRxL = 867950000; // zmena ze nastaveno na 868000000
                calibrationfinal = -1;
                // ChannelUsage
                for (j = 0; j < 32; j++) // 32 kroku + pripadny nalez kalibrace je max
                {

                    Writelog("");
                    function_UCA(UCA_FC.SetRFCal, cal.ToString());
                    // Allows 400 ms for the carrier to settle at the new value before it is read.
                    Thread.Sleep(400); // vyckat na vykrmitu nosne

                    //na krajich je spatny odecet
                    for (int i = 3; i > 0; i--)
                    {
                        // Up to three peak reads, stopping at the first one at -90 dBm or more. If
                        // all three stay below that, the search ends as no carrier.
                        spektrak.saGetMax(ref frekvenceakt, ref Amplitudeakt);
                        if (Amplitudeakt < -90)
                        {
                            //frekvence neocita pokud nic nenajde
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (Amplitudeakt < -90)
                    {
                        Writelog("No carrier found");
                        neco = 1000000; // nastavit nekonecno a konec
                        break;
                    }
                    // Signed offset from the target: a positive value means the carrier is above
                    // it.
                    frekvencedif = frekvenceakt - frekvenceRxL;
                    frekvencedifdif = frekvencedif;

                    if (frekvencedifdif < 0) { frekvencedifdif = -frekvencedifdif; }//v tomto miste nepitchuju absolutni hodnotu
                    Writelog($"cal: {cal}, frequence: {(frekvenceakt / 1000000):N3} MHz  amplitude: {Amplitudeakt:N0} dBm, dif: {frekvencedif:N0}");


                    // Stops as soon as a step fails to beat the best offset, keeping the earlier
                    // best value and its frequency and level.
                    if (frekvencedifdif < neco)
                    {
                        neco = frekvencedifdif;
                        calibrationfinal = cal;
                        frekvencefinal = frekvenceakt;
                        amplitudefinal = Amplitudeakt;
                    }
                    else
                    {
                        Writelog("Calibration finished");
                        break;
                    }

                    // The step is the absolute offset divided by 1500, used as a whole number
                    // above 2 and as 1 otherwise. Example: cal 20 reading 867980000 Hz gives
                    // +30000, so the step is 20 and cal becomes 40. Reading 867949000 Hz there
                    // gives -1000, a step of 1, so cal becomes 39. If 39 then reads 867948000 Hz,
                    // 2000 Hz off, the search ends with cal 40 at 1000 Hz, which passes.
                    frekvencedifdif /= 1500; // /1500 9.0.6.53

                    // A carrier above the target raises cal; a carrier below it lowers cal.
                    if (frekvencedif > 0)
                    {
                        if (frekvencedifdif > 2)
                        {
                            cal += (int)(frekvencedifdif);
                        }
                        else cal += 1;

                        // Values above 63 or below 0 end the search as failed.
                        if (cal > 63)
                        {
                            neco = 100000000;
                            Writelog("Calibration not possible, cal > 63");
                            break;
                        }
                    }
                    else
                    {
                        if (frekvencedifdif > 2)
                        {
                            cal -= (int)(frekvencedifdif);
                        }
                        else cal -= 1;
                        if (cal < 0)
                        {
                            neco = 10000000;
                            Writelog("Calibration not possible, cal < 0");
                            break;
                        }
                    }
                }
                Writelog("Aproximation steps: -----------" + (j + 1) + "-----------");
                Writelog("Frequency  : " + $"{frekvencefinal / 1000000:N6}" + " MHz");
                Writelog("Calibration: " + calibrationfinal);
                Writelog("Level      : " + $"{amplitudefinal:N1}" + "dBm");
            }
            //vypnout nosnou
            res = function_UCA(UCA_FC.SetRFNosna, "0");
            // The carrier-off command runs on every path, even after a failed carrier-on reply,
            // and its reply is only logged.
            string vzor = "N0\r\nN 0\r\n";
            if (res != vzor)
            {
                Writelog("ERROR command N0");
            }

            // A best offset under 2000 Hz passes. On failure, ShowError runs before the extra
            // dialog, so the board is already marked failed when the operator sees it.
            if (neco < 2000)
            {
                Writeprotocol("CAL", string.Format($"RF Calibration: {calibrationfinal}, frequency: {(frekvencefinal / 1000000):N6} MHz, level: {amplitudefinal:N1} dBm"), "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                Writeprotocol("CAL", string.Format($"RF Calibration: {calibrationfinal}, frequency: {(frekvencefinal / 1000000):N6} MHz, level: {amplitudefinal:N1} dBm"), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Calibration Error");
                FormWhatDoNext f91 = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray);
                f91.ShowDialog();
                return false;
            }
        }

        /// <summary>
        /// Dispatches a board command by its UCA_FC value to the matching helper and returns that
        /// helper's reply text. Only values outside the enum reach the default text.
        /// </summary>
        private string function_UCA(UCA_FC funkce, string data = "")
        {
            switch (funkce)
            {
                case UCA_FC.Connect: //2
                    return spustMaster(data);
                case UCA_FC.Close: //2
                    return MasterClose();
                case UCA_FC.ReadRegister: //2
                    return ReadRegister(data);
                case UCA_FC.WriteRegister: //2
                    return WriteRegister(data);
                case UCA_FC.ReadRFCal: //2
                    return ReadRFCal();
                case UCA_FC.WriteRFCal: //2
                    return WriteRFCal(data);
                case UCA_FC.ReadADCal: //2
                    return ReadADCal();
                case UCA_FC.ReadDALI: //2
                    return ReadDALI();
                case UCA_FC.WriteADCal: //2
                    return WriteADCal(data);
                case UCA_FC.ReadValue: //2
                    return ReadValue();
                case UCA_FC.SetRFRx: //2
                    return SetRFRx(data);
                case UCA_FC.SetRFNosna:
                    return SetNosna(data);
                case UCA_FC.SetRFCal:
                    return SetRFCal(data);
                case UCA_FC.SetECHO: //2
                    return SetECHO(data);
                case UCA_FC.ReadSN: //2
                    return ReadSN();
                case UCA_FC.WriteSN: //2
                    return WriteSN(data);
                case UCA_FC.SetLCD: //2
                    return SetLCD();
                case UCA_FC.ClearLCD: //2
                    return ClearLCD();
                case UCA_FC.Reset: //2
                    return Reset();

                // Pouze UCA
                case UCA_FC.Read: //2
                    return Read_UCA();
                case UCA_FC.LowEnergy:
                    return Write_UCA("P1");

                case UCA_FC.SetRFModulation:
                    return SetModulation(data);

                default:
                    return "Error command.";
            }
        }

        /// <summary>
        /// Drains stale input, sends the command line and returns the reply with its first two
        /// characters cut. Replies shorter than two characters come back whole; for example, R 0012
        /// would return 0012.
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
            else return pom1.Substring(2);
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
            else return pom1.Substring(2);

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
            else return pom1.Substring(2);
        }

        /// <summary>
        /// Returns the whole reply after 200 ms. TestWriteRFcalibration passes the value with a
        /// leading space, so the board receives C 40 and the reply must contain C 40 followed by
        /// CRLF.
        /// </summary>
        private string WriteRFCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("C" + data);
            Thread.Sleep(200);
            return Read_UCA();
        }

        private string ReadADCal()
        {
            Read_UCA_buffer();
            Write_UCA("M");
            Thread.Sleep(50);
            pom1 = Read_UCA();
            return pom1;

        }

        private string ReadDALI()
        {
            Read_UCA_buffer();
            Write_UCA("D");
            Thread.Sleep(50);
            pom1 = Read_UCA();

            return pom1;
        }

        private string WriteADCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("M" + data);
            Thread.Sleep(100);
            return Read_UCA();
        }

        /// <summary>
        /// Waits 1.5 s before reading, the longest wait among these helpers, then cuts the first
        /// two characters as ReadRegister does.
        /// </summary>
        private string ReadValue()
        {
            Read_UCA_buffer();
            Write_UCA("A");
            Thread.Sleep(1500);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            else return pom1.Substring(2);

        }

        /// <summary>
        /// Only 1 and 0 are accepted; any other text returns an error string without sending
        /// anything. SetNosna, SetModulation and SetECHO follow the same pattern with their own
        /// letters and waits.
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
            Thread.Sleep(500);
            return Read_UCA();
        }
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
            Thread.Sleep(100);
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
            Thread.Sleep(100);
            return Read_UCA();
        }
        /// <summary>
        /// Sends O followed by the number, for example O20, and returns the whole reply after 100
        /// ms. TestRFCalibrate does not check this reply.
        /// </summary>
        private string SetRFCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("O" + data);
            Thread.Sleep(100);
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
            Thread.Sleep(200);
            return Read_UCA();
        }

        private string ReadSN()
        {
            Read_UCA_buffer();
            Write_UCA("S");
            Thread.Sleep(200);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            else return pom1.Substring(2);

        }

        private string WriteSN(string data)
        {
            Read_UCA_buffer();
            Write_UCA("S" + data);
            Thread.Sleep(200);
            return Read_UCA();
        }

        /// <summary>
        /// This method, SetLCD and ClearLCD send their command and return fixed text without
        /// reading any reply.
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
        /// Drains anything already waiting on the board port and logs it as unexpected, so the next
        /// command's reply is not mixed with old text. Returns the drained text, or an empty
        /// string.
        /// </summary>
        private string Read_UCA_buffer()
        {
            string text = Read_UCA();
            if (text != "")
            {
                Writelog("Error bad text: \"" + text + "\"");
            }
            else
            {
                text = "";
            }
            return text;
        }

        /// <summary>
        /// Appends CRLF and returns the sent text. On a closed port nothing is sent and an empty
        /// string is returned.
        /// </summary>
        private string Write_UCA(string data)
        {
            if (!STLinkport.IsOpen) //pokud neni otevren port
            {
                return "";
            }
            else
            {
                STLinkport.Write(data + "\r\n");
                Writelog("Write: \"" + data + "\"");

                Refresh();
                return data;
            }
        }

        /// <summary>
        /// Returns whatever has arrived, without waiting, cut before the first space followed by
        /// CRLF. For example, C 20 \r\nOK becomes C 20, while text with no space before CRLF comes
        /// back whole, which the exact reply comparisons elsewhere rely on.
        /// </summary>
        private string Read_UCA()
        {
            if (!STLinkport.IsOpen) //pokud neni otevren port
            {
                return "";
            }
            else
            {
                string text = STLinkport.ReadExisting();
                Writelog("Read: \"" + text + "\"");
                int start = text.IndexOf(" \r\n");
                if (start > -1) text = text.Substring(0, start);
                return text;
            }
        }

        /// <summary>
        /// Opens STLinkport on the given name at 115200 baud, 8 data bits, no parity and one stop
        /// bit. It clears both buffers, raises the read timeout to 10 s and returns 1, or 0 on any
        /// exception. An already open port is just closed and reopened with its current settings.
        /// </summary>
        private string spustMaster(string com)
        {
            if (!STLinkport.IsOpen)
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
            else
            {
                Writelog("Mastr byl spusten zavrel jsem ho a znovu otevrel");
                STLinkport.Close();
                STLinkport.Open();
                return "1";
            }
        }

        /// <summary>
        /// Returns 1 after closing, or 0 if Close throws.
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
        /// Writes calibrationfinal to the board and passes only if the reply contains C, a space,
        /// the value and CRLF; for example, 40 expects C 40 followed by CRLF. The 2 s pause and
        /// buffer discards clear late output before later steps talk to the board.
        /// </summary>
        private bool TestWriteRFcalibration(TreeNode node) //das komend je ve SSCP 18.02.2020
        {

            string data = calibrationfinal.ToString();
            string res = function_UCA(UCA_FC.WriteRFCal, " " + data);
            string pom = "C " + data + "\r\n";
            Writelog("Požadovaná odpověď: " + pom + ", vyčtená odpoveď: " + res);
            Thread.Sleep(2000);
            STLinkport.DiscardInBuffer();
            STLinkport.DiscardOutBuffer();
            Read_UCA_buffer();

            if (!res.Contains(pom))
            {
                Writeprotocol("SET", "Save RF Calibration", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RF calibration write failed");
                FormWhatDoNext f92 = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray);
                f92.ShowDialog();
                return false;
            }
            else
            {
                Writeprotocol("SET", "Save RF Calibration: " + calibrationfinal, "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
        }

        /// <summary>
        /// With modulation on, measures how far the levels just below and above the channel fall
        /// under the centre at 1, 2 and 5 channel bandwidths, then the emission above 1 GHz. With
        /// receive on, it measures emissions below and above 1 GHz. Any missed limit marks the node
        /// red, calls ShowError and returns false at once, so the later switch-off commands for
        /// that mode are not sent.
        /// </summary>
        private bool TestRFChannelUsage(TreeNode node) //das komend je ve SSCP 18.02.2020  
        {
            float freqMaxLo = 0;
            float freqMaxCent = 0;
            float freqMaxHi = 0;
            float AmplMaxLo = 0;
            float AmplMaxCent = 0;
            float AmplMaxHi = 0;
            float AmplMaxTxEmissionHB = 0;
            float freqMaxTxEmissionHB = 0;
            float AmplMaxRxEmissionLB = 0;
            float freqMaxRxEmissionLB = 0;
            float AmplMaxRxEmissionHB = 0;
            float freqMaxRxEmissionHB = 0;

            // přepnout do modulace vysílání nad pásmo
            string res = function_UCA(UCA_FC.SetRFModulation, "1");
            if (res != "X1\r\nX 1\r\n")
            {
                Writelog("Invalid response on Modulation ON, resp: " + res);
                return false;
            }
            else
            {
                spektrak.SAConfig1chBW();
                spektrak.saGetMax1ChBW(ref freqMaxLo, ref AmplMaxLo, ref freqMaxCent, ref AmplMaxCent, ref freqMaxHi, ref AmplMaxHi);
                Writelog(String.Format($"chb 1: "));
                Writelog("Frequency Max Lo      : " + $"{freqMaxLo / 1000000:N6}" + " MHz");
                Writelog("Level Lo              : " + $"{AmplMaxLo:N1}" + "dBm");
                Writelog("Level Lo Rel          : " + $"{AmplMaxLo-AmplMaxCent:N1}" + "dBm");
                Writelog("Frequency Max Center  : " + $"{freqMaxCent / 1000000:N6}" + " MHz");
                Writelog("Level Center          : " + $"{AmplMaxCent:N1}" + "dBm");
                Writelog("Frequency Max Hi      : " + $"{freqMaxHi / 1000000:N6}" + " MHz");
                Writelog("Level Hi              : " + $"{AmplMaxHi:N1}" + "dBm");
                Writelog("Level Hi Rel          : " + $"{AmplMaxHi-AmplMaxCent:N1}" + "dBm");
                // Both side levels must be more than 30 dB under the centre. For example, a centre
                // at -10 dBm and sides at -45 dBm give -35, which passes here but would fail the
                // -36 limit of the wider checks.
                if ((AmplMaxHi - AmplMaxCent) < -30 && (AmplMaxLo - AmplMaxCent) < -30)
                {
                    Writeprotocol("CHB", String.Format($"RF Channel Usage 1xChBW: {AmplMaxLo-AmplMaxCent:N1}, {AmplMaxHi-AmplMaxCent:N1}, dBm"), "OK");
                }
                else
                {
                    Writeprotocol("CHB", String.Format($"RF Channel Usage 1xChBW: {AmplMaxLo-AmplMaxCent:N1}, {AmplMaxHi-AmplMaxCent:N1}, dBm"), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext f93 = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray);
                    f93.ShowDialog();
                    return false;
                }

                spektrak.SAConfig2chBW();
                spektrak.saGetMax2ChBW(ref freqMaxLo, ref AmplMaxLo, ref freqMaxCent, ref AmplMaxCent, ref freqMaxHi, ref AmplMaxHi);
                Writelog(String.Format($"chb 2: "));
                Writelog("Frequency Max Lo      : " + $"{freqMaxLo / 1000000:N6}" + " MHz");
                Writelog("Level Lo              : " + $"{AmplMaxLo:N1}" + "dBm");
                Writelog("Level Lo Rel          : " + $"{AmplMaxLo - AmplMaxCent:N1}" + "dBm");
                Writelog("Frequency Max Center  : " + $"{freqMaxCent / 1000000:N6}" + " MHz");
                Writelog("Level Center          : " + $"{AmplMaxCent:N1}" + "dBm");
                Writelog("Frequency Max Hi      : " + $"{freqMaxHi / 1000000:N6}" + " MHz");
                Writelog("Level Hi              : " + $"{AmplMaxHi:N1}" + "dBm");
                Writelog("Level Hi Rel          : " + $"{AmplMaxHi - AmplMaxCent:N1}" + "dBm");

                if ((AmplMaxHi - AmplMaxCent) < -36 && (AmplMaxLo - AmplMaxCent) < -36)
                {
                    Writeprotocol("CHB", String.Format($"RF Channel Usage 2xChBW: {AmplMaxLo - AmplMaxCent:N1}, {AmplMaxHi - AmplMaxCent:N1}, dBm"), "OK");
                }
                else
                {
                    Writeprotocol("CHB", String.Format($"RF Channel Usage 2xChBW: {AmplMaxLo - AmplMaxCent:N1}, {AmplMaxHi - AmplMaxCent:N1}, dBm"), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext f931 = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray);
                    f931.ShowDialog();
                    return false;
                }

                spektrak.SAConfig5chBW();
                // Besides the three peaks, this call also fills the spectrogram field.
                spektrak.saGetMax5ChBW(ref freqMaxLo, ref AmplMaxLo, ref freqMaxCent, ref AmplMaxCent, ref freqMaxHi, ref AmplMaxHi, ref spectrogram);
                Writelog(String.Format($"chb 5: "));
                Writelog("Frequency Max Lo      : " + $"{freqMaxLo / 1000000:N6}" + " MHz");
                Writelog("Level Lo              : " + $"{AmplMaxLo:N1}" + "dBm");
                Writelog("Level Lo Rel          : " + $"{AmplMaxLo - AmplMaxCent:N1}" + "dBm");
                Writelog("Frequency Max Center  : " + $"{freqMaxCent / 1000000:N6}" + " MHz");
                Writelog("Level Center          : " + $"{AmplMaxCent:N1}" + "dBm");
                Writelog("Frequency Max Hi      : " + $"{freqMaxHi / 1000000:N6}" + " MHz");
                Writelog("Level Hi              : " + $"{AmplMaxHi:N1}" + "dBm");
                Writelog("Level Hi Rel          : " + $"{AmplMaxHi - AmplMaxCent:N1}" + "dBm");
                if ((AmplMaxHi - AmplMaxCent) < -36 && (AmplMaxLo - AmplMaxCent) < -36)
                {
                    Writeprotocol("CHB", String.Format($"RF Channel Usage 5xChBW: {AmplMaxLo - AmplMaxCent:N1}, {AmplMaxHi - AmplMaxCent:N1}, dBm"), "OK");
                }
                else
                {
                    Writeprotocol("CHB", String.Format($"RF Channel Usage 5xChBW: {AmplMaxLo - AmplMaxCent:N1}, {AmplMaxHi - AmplMaxCent:N1}, dBm"), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext f94 = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray);
                    f94.ShowDialog();
                    return false;
                }

                // přímé měření vysílání nad pásmem
                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref freqMaxTxEmissionHB, ref AmplMaxTxEmissionHB);
                Writelog(String.Format($"emission > 1 GHz: "));
                Writelog("Frequency Max         : " + $"{freqMaxTxEmissionHB / 1000000:N6}" + " MHz");
                Writelog("Level                 : " + $"{AmplMaxTxEmissionHB:N1}" + "dBm");
                // These limits are absolute levels in dBm: below -30 for transmit above 1 GHz,
                // while the receive checks further down use -57 below and -47 above 1 GHz.
                if (AmplMaxTxEmissionHB < -30) // byl problém nastavit -100 ale bez přístroje doladím sám
                {
                    Writeprotocol("TXE", String.Format($"RF Tx emission > 1GHz: {freqMaxTxEmissionHB/1000000:N6} MHz: {AmplMaxTxEmissionHB:N1} dBm"), "OK");
                }
                else
                {
                    Writeprotocol("TXE", String.Format($"RF Tx emission > 1GHz: {freqMaxTxEmissionHB/1000000:N6} MHz: {AmplMaxTxEmissionHB:N1} dBm"), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Tx Emission Error");
                    FormWhatDoNext f95 = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při vysílání ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray);
                    f95.ShowDialog();
                    return false;
                }
            }

            // vypnout / vyprázdnit interní buffer
            res = function_UCA(UCA_FC.SetRFModulation, "0");
            // The reply must match exactly; a mismatch is only logged and the receive checks still
            // follow.
            string vzor = "X0\r\nX 0\r\n";
            if (res != vzor)
            {
                Writelog("ERROR command X0");
            }



            // RxLo emission
            res = function_UCA(UCA_FC.SetRFRx, "1");
            if (res != "F1\r\nF 1\r\n")
            {
                Writelog("Invalid response on Rx ON, resp: " + res);
                return false;
            }
            else
            {// measure Rx emissiom
                spektrak.SAConfigEmissionLB();
                spektrak.saGetMaxEmissionLB(ref freqMaxRxEmissionLB, ref AmplMaxRxEmissionLB);
                Writelog(String.Format($"emission < 1 GHz: "));
                Writelog("Frequency Max         : " + $"{freqMaxRxEmissionLB / 1000000:N6}" + " MHz");
                Writelog("Level                 : " + $"{AmplMaxRxEmissionLB:N1}" + "dBm");
                if (AmplMaxRxEmissionLB < -57)
                {
                    Writeprotocol("RXE", String.Format($"RF Rx emission < 1GHz: {freqMaxRxEmissionLB/1000000:N6} MHz: {AmplMaxRxEmissionLB:N1} dBm"), "OK");
                }
                else
                {
                    Writeprotocol("RXE", String.Format($"RF Rx emission < 1GHz: {freqMaxRxEmissionLB/1000000:N6} MHz: {AmplMaxRxEmissionLB:N1} dBm"), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");
                    FormWhatDoNext f96 = new FormWhatDoNext("Nevyhovuje emisema pod 1 GHz při příjmu", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray);
                    f96.ShowDialog();
                    return false;
                }
                spektrak.SAConfigEmissionHB();
                spektrak.saGetMaxEmissionHB(ref freqMaxRxEmissionHB, ref AmplMaxRxEmissionHB);
                Writelog(String.Format($"emission > 1 GHz: "));
                Writelog("Frequency Max         : " + $"{freqMaxRxEmissionHB / 1000000:N6}" + " MHz");
                Writelog("Level                 : " + $"{AmplMaxRxEmissionHB:N1}" + "dBm");
                if (AmplMaxRxEmissionHB < -47) // byla to chyba v prikazech. Oprava v dps_info.php a test uproscen z 5 cteni na 1 cteni. Od 7.4.2020
                {
                    Writeprotocol("RXE", String.Format($"RF Rx emission > 1GHz: {freqMaxRxEmissionHB/1000000:N6} MHz: {AmplMaxRxEmissionHB:N1} dBm"), "OK");
                }
                else
                {
                    Writeprotocol("RXE", String.Format($"RF Rx emission > 1GHz: {freqMaxRxEmissionHB/1000000:N6} MHz: {AmplMaxRxEmissionHB:N1} dBm"), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");
                    FormWhatDoNext f97 = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při příjmu ", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray);
                    f97.ShowDialog();
                    return false;
                }
            }
            //vyprazdnit buffer typu do pudu
            string poma = STLinkport.ReadExisting();
            // vypnout RxLo emission
            res = function_UCA(UCA_FC.SetRFRx, "0");
            // The ReadExisting call just before drains leftover board output, so only the new
            // reply is compared with this text.
            vzor = "F0\r\nF 0\r\n";
            if (res != vzor)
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
        /// Register numbers are 1-based here and sent 0-based; for example, register 18 goes out as
        /// address 17. The result lands in values[0].
        /// </summary>
        private void ModbusReadFunction(Modbus_Poll_CS.modbus MODBUS, byte address, ushort register)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);

        }

        /// <summary>
        /// Read-modify-write of one holding register: bits set in mask are cleared and setvalue is
        /// ORed in. For example, reading 0x00F5 with mask 15 and value 3 gives 0x00F3, and with
        /// mask 65535 the register simply becomes setvalue. A read error is logged, and the write
        /// then goes out only with mask 65535.
        /// </summary>
        private void ModbusMaskWriteFunction(Modbus_Poll_CS.modbus MODBUS, byte address, ushort register, ushort mask, ushort setvalue)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            values[0] &= (ushort)~mask;
            values[0] |= setvalue;
            if (MODBUS.readerror) { Writelog(MODBUS.modbusStatus); if (mask != 65535) return; }
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            if (MODBUS.writeerror) { Writelog(MODBUS.modbusStatus); }

        }

        /// <summary>
        /// Gets a hex radio address for the board from the server and writes its decimal form to
        /// the board as a serial number. After checking the reply, it asks the server to pair the
        /// address with the board. Server failures return false without calling ShowError, leaving
        /// that to Test.
        /// </summary>
        private bool SETRFAddress(TreeNode node)
        {
            //ziskam adresu z databaze
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_rf-addr&"
                    + "id_vyrobku=" + FormStart.moduleID + "&"
                    + "vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(';');
            if (rozdelenaradka[0].Contains("OK"))
            {
                RFaddress = rozdelenaradka[1].Replace("0x", "").Replace("0X", "");
                // Convert.ToInt32 with base 16 accepts the 0x prefix; for example, 0x1A2B gives
                // 6699. That value is sent as S6699, and the reply must contain S6699 followed by
                // CRLF.
                string convert = Convert.ToString(Convert.ToInt32(rozdelenaradka[1], 16), 10);
                Writelog("Get RFaddres : " + RFaddress);
                STLinkport.DiscardInBuffer();
                STLinkport.DiscardOutBuffer();
                Read_UCA_buffer();
                string res = function_UCA(UCA_FC.WriteSN, convert);
                string pom = "S" + convert + "\r\n";
                Writelog("Požadovaná odpověď: " + pom);
                Writelog("Vyčtená odpoveď   : " + res);
                if (res.Contains(pom))
                {
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_rf-addr&"
                    + "vyrobni_cislo_dps=" + DPSmainserialnumber + "&"
                    + "rf-addr=0x" + RFaddress, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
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
                    FormWhatDoNext f98 = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray);
                    f98.ShowDialog();
                    return false;
                }
            }
            else
            {
                Writelog("RFaddres not generated."); 
                return false; // docasne tato informace vetsinou muze zustat nastavena 
            }


        }

        /// <summary>
        /// Sets the board's bus address when the order asks for one. It first checks whether the
        /// board already holds an address and offers to release it, then asks the server which
        /// address to use. If one is given, it power cycles the board, talks to it through
        /// MODBUSSLAVE at the product's baud rate, writes the address and confirms it after a
        /// further power cycle, then hands the port back to MODBUSMASTER.
        /// </summary>
        private void SetAddress(TreeNode node)
        {
            //pomoci SPI kompatibilniho serveru
            // 0. preskocit, pokud na desce neni adresa + nabidnout uvolneni adresy
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&"
                    + "vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The board record is on the second reply line. Field 4 other than 0 means an address
            // is already assigned, and field 5 is the text shown to the operator.
            rozdelenaradka = datafromserver[1].Split(';');
            Writelog("Info o dps číslo: " + DPSmainserialnumber + " = " + datafromserver[1]);
            if (rozdelenaradka[4] != "0")
            {
                DialogResult dialogResult = MessageBox.Show("DPS již obsahuje přiřazenou adresu: " + rozdelenaradka[5] + "\r\n Uvolnit adresu z DPS?", "Uvolnit adresu z DPS?", MessageBoxButtons.YesNo);
                if (dialogResult == DialogResult.Yes)
                {
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&"
                        + "vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(';');
                    Writelog("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&" + "vyrobni_cislo_dps=" + DPSmainserialnumber);
                    Writelog(datafromserver[0]);
                    if (rozdelenaradka[0].ToLower().Contains("ok"))
                    {
                        Writelog("Smazání přiřazené adresy: " + rozdelenaradka[0]);
                        node.BackColor = Color.LightGray;
                    }
                    else
                    {
                        Writelog("Smazání přiřazené adresy neproběhlo. " + rozdelenaradka[0]);
                        ShowError("Smazání přiřazené adresy neproběhlo.\r\n" + rozdelenaradka[0]); // pokracovat bez adresy nemuze
                    }
                }
                else
                {
                    ShowError("DPS již obsahuje přiřazenou adresu!" + rozdelenaradka[5]);
                    //invalidni hodnoty - adresa zustat nahrana.
                    node.Checked = false;
                    // Declining the release ends the step with ShowError, so the board fails.
                    return;
                }


            }

            // adresy se pridelovat nemuzou takze se predpokladame jednu standardni adresu.
            ADDRESSid = "0";
            // Defaults that CreateLabel reports when the order needs no address or the lookup
            // fails.
            ADDRESSvalue = "0";

            // 1. test jestli je nutné adresovat
            datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=adresa&"
                               + "id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&"
                               + "vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            rozdelenaradka = datafromserver[0].Split(';');

            // false means no address is needed, and a reply containing error shows the reply's
            // second field through ShowError. Anything else takes the id, value and description
            // from the second reply line.
            if (rozdelenaradka[0] == "false") //jestli neni nutne parametrovat
            {
                ADDRESSid = "0";
                ADDRESSvalue = "default";
                Writelog("Set address: default"); // im a drop moze byt nastaveno ze neni nutne nastavit default modbus, ale stale muze byt adresa nastavena
                node.BackColor = Color.LightGray;
            }
            else if (rozdelenaradka[0].Contains("error"))
            {
                ShowError(rozdelenaradka[1]);
                node.BackColor = Color.Red;
            }
            else
            {
                rozdelenaradka = datafromserver[1].Split(';');
                ADDRESSid = rozdelenaradka[0]; //ulozit id adresace #0 kvuli obsazeni v db
                ADDRESSvalue = rozdelenaradka[1]; // ulozit hodnotu pouze first adresy na desku

                //2. seridit adresu
                Writelog("ADDRESSid " + $"{ADDRESSid:N0}");
                Writelog("ADDRESSvalue " + $"{ADDRESSvalue:N0}");

                Writelog("Ukončení komunikace MODBUSMASTER");
                // MODBUSSLAVE opens the same configured COM name, so the master must release the
                // port first.
                MODBUSMASTER.Close();

                //odpojit napajeci zdroj -:- all outputs OFF
                SendCommandGWInstek("OUTP OFF");
                Thread.Sleep(2000);
                SendCommandGWInstek("OUTP ON");
                Thread.Sleep(2000);


                datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=160", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("RS485 baudrate - parametr 160: " + datafromserver[0]);
                // Parameter 160 is the board's bus baud rate; a non-numeric reply makes
                // Convert.ToInt32 throw.
                int baudrate = Convert.ToInt32(datafromserver[0]);
                //otevri COM port pro modbus komunikaci
                Writelog("Otevření komunikace MODBUSSLAVE");
                MODBUSSLAVE.Open(findsetting.FindValueOf("MasterCOM"), baudrate, 8, Parity.None, StopBits.One);
                // Reads register 4 from unit 1 and keeps its low byte, which is logged as the
                // address before the change.
                MODBUSSLAVE.ReadFunction(1, 4, TbLog, ref values);
                ushort pom = Convert.ToUInt16(values[0] & 255);
                Writelog("Vyčtená hodnota adresy z modulu před změnou adresy " + pom);

                //uschovat adresu do hodnot
                ushort address1 = Convert.ToUInt16(ADDRESSvalue);
                // The same address is kept as a 16-bit value for the register write and as a byte
                // for the unit id of the later calls. A value above 255 makes Convert.ToByte
                // throw.
                byte address2 = Convert.ToByte(ADDRESSvalue);

                // Writes to register 4 of unit 1 with mask 0xFF and the new address. The next
                // write already goes to the new unit id, register 3, with 256, and the pauses give
                // the board time between steps.
                MODBUSSLAVE.MaskWriteFunction(1, 4, 0xFF, address1, TbLog); //zapsat adresu 
                Thread.Sleep(1000);
                MODBUSSLAVE.MaskWriteFunction(address2, 3, 256, 256, TbLog);

                Thread.Sleep(2000);
                // The power cycle shows whether the address survives a restart. The read after it
                // goes to the new unit id, and the low byte of register 4 must equal the address.
                Writelog("Odpojení napájení - kontrola uložení adresy");
                //odpojit napajeci zdroj -:- all outputs OFF
                SendCommandGWInstek("OUTP OFF");
                Thread.Sleep(3000);
                SendCommandGWInstek("OUTP ON");
                Thread.Sleep(2000);

                MODBUSSLAVE.ReadFunction(address2, 4, TbLog, ref values);
                ushort pom2 = Convert.ToUInt16(values[0] & 255);
                Writelog("Vyčtená hodnota adresy z modulu po změně adresy " + pom2);


                if (address2 == pom2)
                {
                    Writelog("Set address: " + pom2 + " " + rozdelenaradka[2]);
                    Writeprotocol("ADDRESS", "Set address: " + pom2 + " " + rozdelenaradka[2], "OK");
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writelog("Set address: " + pom2 + " " + rozdelenaradka[2]);
                    Writeprotocol("ADDRESS", "Set address: " + pom2 + " " + rozdelenaradka[2], "ERROR");
                    ShowError("Set address: " + pom2 + " " + rozdelenaradka[2]);
                    node.BackColor = Color.Red;
                }

                node.Checked = false;

                //vypnout / vyprázdnit interní buffer
                Writelog("Ukončení komunikace MODBUSSLAVE");
                MODBUSSLAVE.Close();
                Thread.Sleep(2000);
                Writelog("Obnovení komunikace MODBUSMASTER");
                // Reopens the master with the station settings, so the fixture writes in later
                // steps work again.
                MODBUSMASTER.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);

            }

            //uncheck the nodetree
            node.Checked = false;
        }

        /// <summary>
        /// Sends one line to the source and logs it, without waiting for any answer.
        /// </summary>
        private void SendCommandGWInstek(string command)
        {
            GWINSTEKPort.Write(command + "\r\n");
            Writelog("GW Instek command: " + command);

        }

        /// <summary>
        /// Returns everything waiting on the source port with CR and LF removed.
        /// </summary>
        private string ReadRequest() //GW Instek zdroj cte specialni dlouhy prikaz. Nepodarilo se navazat spolecne s jinymi prikazy.
        {
            string text = GWINSTEKPort.ReadExisting();  
            text = text.Replace("\r", "").Replace("\n", "");
            return text;
        }

        private void TbLog_TextChanged(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Has Spektrum sweep using the center, span and RBW fields. The values are joined with
        /// newlines and posted together with those settings and the mode. A reply containing OK
        /// passes, and the reply text becomes the status written to the protocol.
        /// </summary>
        private void CreateSpectrogram(TreeNode node)
        {
            Writelog("Vytváření spektrogramu...");
            // The node is unchecked before the sweep, so the sweep is not repeated for this board
            // even if it fails.
            node.Checked = false;

            if (spektrak.Spektrum(ref spectrogram, center, span, RBW))
            {
                //OK
                Writelog("Vytvoření spektrogramu - OK");

                //Odeslat na server
                Writelog("Odesílání spektrogramu...");
                string res = SERVER.SENDSPECTROGRAM(
                       DPSmainserialnumber,
                       "spektrogram",
                       string.Join("\n", spectrogram), // data k odeslani
                       center, span, RBW, mode);

                if (res.Contains("OK"))
                {
                    Writelog("Vyhodnocení spektrogramu " + res);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", res);
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writelog("Vyhodnocení spektrogramu " + res);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", res);
                    ShowError("Vyhodnocení spektrogramu " + res);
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

        /// <summary>
        /// One member per board command handled by function_UCA; every member has its own case
        /// there, each mapped to one helper.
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
            ReadDALI,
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

    }
}
