/*
 * Runs an end-of-line programming and test cycle for a PLC assembled from two or three scanned
 * circuit boards. It uses a bench power supply, a serial console to the board, four test serial
 * ports, a production web server and an SCP upload. Start loops: it resets the step tree, reads
 * product parameters from the server, collects the board serial numbers, runs Test, and then
 * repeats, closes or stays depending on the last dialog's answer. Test walks the checked tree
 * nodes in a fixed order, and the step methods colour and uncheck their node. The console steps
 * rely on the prompts that earlier steps leave behind. A failure reported through ShowError sets
 * the shared error flag and unchecks every node, so the remaining steps are skipped and ReadTo and
 * WriteToConsole do nothing until EndTest uploads the protocol, log and console text and shows the
 * result.
 */
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;

namespace AutoTester3
{
    public partial class FormE1_IMX_5xx : Form
    {
        /// <summary>
        /// Set only by ShowError and cleared at the start of Test. While it is true, ReadTo and
        /// WriteToConsole return at once, Evidence skips registration, ShowError ignores further
        /// calls, and EndTest uploads the texts flagged as failed and shows ERROR.
        /// </summary>
        private bool error = false;
        /// <summary>
        /// Runtime client with fixed 120-second timeouts and a dummy checksum. setTime connects and
        /// logs it in; resetFactory calls it without connecting, so it depends on that earlier
        /// connection.
        /// </summary>
        private readonly SharkTcpClient client = new SharkTcpClient(508, TimeSpan.FromSeconds(120.0), TimeSpan.FromSeconds(120.0), ProtocolParser.ChecksumType.Dummy);
        /// <summary>
        /// Watts read from supply channel 1 by MinPowerTest; MinPower holds the formatted result
        /// line with its OK or BAD marker.
        /// </summary>
        private double minpower;
        private string MinPower;
        /// <summary>
        /// Serial codes scanned in Start. They key the suitability, password and MAC lookups and
        /// the uploads in EndTest.
        /// </summary>
        private string DPSmainserialnumber;
        private string DPSplcserialnumber;
        /// <summary>
        /// Scanned only when LCD_displej is true and not reset between passes, so without a display
        /// board it keeps whatever an earlier pass stored, or null.
        /// </summary>
        private string DPSledserialnumber;
        private readonly SendEmail email = new SendEmail();
        private readonly FindPicture findpic = new FindPicture();
        private readonly FindSettings findsetting = new FindSettings();
        private readonly SendDataToServer SERVER = new SendDataToServer();
        private readonly RIGOL.RIGOL_DP8xx RIGOL_DB832A = new RIGOL.RIGOL_DP8xx();
        /// <summary>
        /// Console text received after the string that the last ReadTo matched. The next ReadTo
        /// starts its search in it, so output that arrives between two waits is still found.
        /// </summary>
        private string buffer = "";
        private readonly Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();
        private ushort[] values = new ushort[1];
        /// <summary>
        /// Password from ziskejheslo, stored with a trailing newline. uploadSCP uses its first 9
        /// characters; the console steps send it followed by one more newline.
        /// </summary>
        private string heslo = "";
        /// <summary>
        /// RS232 and RS485 port counts from product parameters 74 and 75, with 0 meaning none. The
        /// COM1 and COM4 tests run for any count above 0; COM2 and COM3 run only for a count of
        /// exactly 2.
        /// </summary>
        private int komunikaceRS232;
        private int komunikaceRS485;
        private string addressID = "0";
        /// <summary>
        /// Cleared by CreateLabel when the operator declines or closes the label prompt. The field
        /// lives as long as the form, so every later board tested in it gets no prompt.
        /// </summary>
        private bool printlabel = true;
        /// <summary>
        /// True unless parameter 29 mentions no display. It adds the third board scan, the display
        /// questions in TestLED and the third set of uploads in EndTest.
        /// </summary>
        private bool LCD_displej = false;
        /// <summary>
        /// Comma-terminated list of firmware ids built by FindFWs and sent with the registration in
        /// Evidence.
        /// </summary>
        private string FWID = "";
        private string TestovaciProjekt = "";
        /// <summary>
        /// Lower power limit, set to 1 W inside MinPowerTest.
        /// </summary>
        private double minprikon;
        /// <summary>
        /// Nominal power parsed from parameter 12; MinPowerTest's upper limit is this value times
        /// 1.1.
        /// </summary>
        private double prikon;
        private string DPSID;
        private string mac = "";
        /// <summary>
        /// Scratch arrays for split server replies. Many methods overwrite them, so their contents
        /// are only valid right after the call that filled them.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;
        /// <summary>
        /// Colon-separated MAC built in TestRTC from the server's hex string; Test's MAC step waits
        /// for it in the ifconfig output.
        /// </summary>
        private string macstring;
        private string datday;
        private string datmon;
        private string dathou;
        private string datmin;
        private string datsec;
        /// <summary>
        /// Control character sent twice after the boot banner by EraseFlash and TestRTC; the steps
        /// then wait for "&lt;INTERRUPT&gt;" on the console.
        /// </summary>
        private char ctrl_char = '\u0003';
        /// <summary>
        /// Device address passed to every SharkTcpClient call.
        /// </summary>
        private byte plcAddr = 1;
        private string datumCas = "";

        public FormE1_IMX_5xx()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The whole test loop runs inside the Load handler on the UI thread, which is why the
        /// steps call Application.DoEvents to keep the window painting during long waits.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }

        /// <summary>
        /// Only the Modbus helper is closed here; ConsolePort and the supply output are switched
        /// off in Test and EndTest.
        /// </summary>
        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUS.Close();
        }

        /// <summary>
        /// One board per pass of the L0 loop. An empty, null or "000000" scan jumps back to L0,
        /// which clears the console box, creates a new protocol and log, re-reads the parameters
        /// and reconnects the supply before asking for every board again.
        /// </summary>
        private void Start()
        {
        L0:
            BtInfo.Visible = false;
            tBkonzole.Text = "";
            mac = "";
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
            // Rechecks every tree node and sets the port counts, display flag and power limit that
            // the steps read, so it must run before Test.
            FindPeriferie(FormStart.moduleID);
            Text = FormStart.moduleNAME;
            findpic.FIND("automat", splitContainer5.Panel2, Name);
            // The first connection uses the host and port from settings. StartTestRigol then waits
            // for ping replies and connects again on port 5555 before checking the identification.
            RIGOL_DB832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), (int)Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")), new Action<string>(ShowError));
            System.Threading.Thread.Sleep(500);
            StartTestRigol();
            // Channel 1 stays off while boards are scanned, so the board is unpowered until
            // MinPowerTest or EraseFlash switch it on.
            RIGOL_DB832A.CH1_Set_OFF();
            // Cleared before each scan dialog, so a dialog closed without a scan leaves null
            // instead of the previous code.
            FormStart.qrcode = null;
            FormQRCode cs = new FormQRCode("Načti základní DPS");
            cs.ShowDialog();
            DPSmainserialnumber = FormStart.qrcode;
            // The `?? ""` keeps PadLeft from failing on a null scan; "123" is logged as "000123".
            // The line is written as OK before the code is validated.
            Writeprotocol("AUT", "Set mainboard serial code: " + (DPSmainserialnumber ?? "").PadLeft(6, '0'), "OK");

            // A rejected code sends the whole pass back to L0, not just this scan.
            if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000")
            {
                Writelog("Načtena deska: " + DPSmainserialnumber);
                goto L0;
            }

            FormStart.qrcode = null;
            cs = new FormQRCode("Načti procesorovou DPS");
            cs.ShowDialog();
            DPSplcserialnumber = FormStart.qrcode;
            Writeprotocol("AUT", "Set plcboard serial code: " + (DPSplcserialnumber ?? "").PadLeft(6, '0'), "OK");

            if (DPSplcserialnumber == "" || DPSplcserialnumber == null || DPSplcserialnumber == "000000")
            {
                Writelog("Načtena deska: " + DPSplcserialnumber);
                goto L0;
            }

            // The third board is requested only for products that FindPeriferie marked as having a
            // display.
            if (LCD_displej)
            {
                FormStart.qrcode = null;
                cs = new FormQRCode("Načti desku s displejem nebo ledkami.");
                cs.ShowDialog();
                DPSledserialnumber = FormStart.qrcode;
                Writeprotocol("AUT", "Set board with led or display: " + (DPSledserialnumber ?? "").PadLeft(6, '0'), "OK");

                if (DPSledserialnumber == "" || DPSledserialnumber == null || DPSledserialnumber == "000000")
                {
                    Writelog("Načtena deska: " + DPSledserialnumber);
                    goto L0;
                }
            }

            // Test always finishes in EndTest, whose last dialog leaves the operator's choice in
            // FormStart.returnvalue.
            Test();

            // 1 starts the next board; 2 and 3 close the form with FormStart.work set to
            // "mechanical" or empty; 4 clears work and returns with the result still shown. Any
            // other value just returns.
            if (FormStart.returnvalue == 1)
            {
                goto L0;
            }
            else if (FormStart.returnvalue == 2)
            {
                FormStart.work = "mechanical";
                Close();
            }
            else if (FormStart.returnvalue == 3)
            {
                FormStart.work = "";
                Close();
            }
            else if (FormStart.returnvalue == 4)
            {
                FormStart.work = "";
            }
        }

        /// <summary>
        /// Runs the checked steps in tree order. The order matters: EraseFlash powers the board and
        /// opens ConsolePort, which all later console steps use. Each console step waits for
        /// prompts that the previous one leaves. TestRTC builds macstring for the MAC step.
        /// </summary>
        private void Test()
        {
            // ++servicecounter
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            error = false;

            // Any two equal serial codes skip all steps and go straight to EndTest. The
            // non-short-circuit `|` evaluates all three comparisons.
            if (DPSmainserialnumber == DPSplcserialnumber | DPSledserialnumber == DPSplcserialnumber | DPSledserialnumber == DPSmainserialnumber)
            {
                ShowError("Byly načteny stejné DPS !");
            }
            else
            {
                // The processor board must match the product's component list and must not already
                // be built into a product; only then is the wiring picture shown.
                if (Vhodnadeska(FormStart.moduleID, DPSplcserialnumber))
                    Zapojeni();
                else
                {
                    ShowError("Načtena nevhodná procesorová deska nebo nemá MAC.  sn: " + DPSplcserialnumber);
                    // This L0 is Test's own label before EndTest, so an unsuitable board still
                    // gets its texts uploaded and the final dialog.
                    goto L0;
                }

                // The password must exist before the upload, the console password change and the
                // login in TestRTC.
                ziskejheslo();

                // Each node is read just before its step, so a step that ends in ShowError, which
                // unchecks all nodes, makes every later check false.
                if (treeView1.Nodes[0].Checked) // MIN POWER
                {
                    MinPowerTest(treeView1.Nodes[0]);
                    Application.DoEvents();
                }

                // EraseFlash is also where ConsolePort is opened and the board powered; with this
                // node unchecked the later console steps find the port in whatever state the last
                // pass left it.
                if (treeView1.Nodes[1].Checked) // ERASE FLASH
                    EraseFlash(treeView1.Nodes[1]);

                if (treeView1.Nodes[2].Checked) // BOOT FROM SERVER
                    BootFromServer(treeView1.Nodes[2]);

                if (treeView1.Nodes[3].Checked) // CLEAN ARP
                    CleanARP(treeView1.Nodes[3]);

                // FindFWs runs first so FWID and FormStart.FW are filled for Evidence.
                if (treeView1.Nodes[4].Checked) // UPLOAD PROJECT
                {
                    FindFWs(FormStart.moduleID);
                    uploadSCP(treeView1.Nodes[4]);
                }

                if (treeView1.Nodes[5].Checked) // START AND CONFIG PROJECT
                    ConfigStartProject(treeView1.Nodes[5]);

                // Before the COM1 test the console menu restarts the board's Modbus server: "4"
                // stops it, "3" starts it, then a 5-second settle before testcom listens.
                if (treeView1.Nodes[6].Checked) // COM1 232
                {
                    ReadTo(ConsolePort, "Select:", 10);
                    WriteToConsole(ConsolePort, "4");
                    ReadTo(ConsolePort, "Stopping Modbus server", 100);
                    System.Threading.Thread.Sleep(1000);
                    ReadTo(ConsolePort, "Select:", 10);
                    System.Threading.Thread.Sleep(1000);
                    WriteToConsole(ConsolePort, "3");
                    ReadTo(ConsolePort, "Starting Modbus server", 100);
                    System.Threading.Thread.Sleep(5000);
                    Application.DoEvents();
                    testCOMU_232_com1(treeView1.Nodes[6]);
                    Application.DoEvents();
                }

                if (treeView1.Nodes[7].Checked) // COM2 232
                {
                    testCOMU_232_com2(treeView1.Nodes[7]);
                    Application.DoEvents();
                }

                if (treeView1.Nodes[8].Checked) // COM3 485
                {
                    testCOMU_485_com3(treeView1.Nodes[8]);
                    Application.DoEvents();
                }

                if (treeView1.Nodes[9].Checked) // COM4 485
                {
                    testCOMU_485_com4(treeView1.Nodes[9]);
                    Application.DoEvents();
                }

                if (treeView1.Nodes[10].Checked) // TEST LED
                    TestLED(treeView1.Nodes[10]);

                if (treeView1.Nodes[11].Checked) // Config RT
                    ConfigRT(treeView1.Nodes[11]);

                if (treeView1.Nodes[12].Checked) // TEST RTC
                    TestRTC(treeView1.Nodes[12]);

                // Only checks that ifconfig shows the MAC written by TestRTC; a missing match is
                // reported through ReadTo's timeout path.
                if (treeView1.Nodes[13].Checked) // MAC 
                {
                    WriteToConsole(ConsolePort, "ifconfig\n");
                    ReadTo(ConsolePort, macstring, 10);
                    treeView1.Nodes[13].Checked = false;
                    treeView1.Nodes[13].BackColor = Color.LightGreen;
                }

                // The console port and the supply output are off before registration and
                // labelling, which need neither.
                ConsolePort.Close();
                RIGOL_DB832A.CH1_Set_OFF();

                // Evidence does nothing when an error was recorded, so a failed board is not
                // registered.
                if (treeView1.Nodes[14].Checked) // EVIDENCE
                {
                    Evidence(FormStart.moduleID);
                    Application.DoEvents();
                }

                if (treeView1.Nodes[15].Checked) // Label
                {
                    stickLabel();
                    Application.DoEvents();
                }
            }

        // Reached after the steps or directly from the duplicate and unsuitable-board checks;
        // EndTest runs once per Test call.
        L0: EndTest(); // KONEC
            Application.DoEvents();
        }

        /// <summary>
        /// Powers the board at 24 V and 1 A, waits 6 s, reads the power and switches off. A reading
        /// below 1 W asks the operator whether the supply is connected; button 1 accepts the
        /// reading and any other choice measures again. The result passes only strictly between
        /// minprikon and 110% of prikon.
        /// </summary>
        private bool MinPowerTest(TreeNode node)
        {
            while (true)
            {
                RIGOL_DB832A.GetIDN(out string text);
                RIGOL_DB832A.CH1_Set_OFF();
                RIGOL_DB832A.CH1_SetCurrent(1d);
                RIGOL_DB832A.CH1_SetVoltage(24d);
                System.Threading.Thread.Sleep(500);
                RIGOL_DB832A.CH1_Set_ON();
                Writelog("Power source mode:CH1,24V,1A,ON");
                // The 6-second wait lets the board's draw settle before the single power reading.
                System.Threading.Thread.Sleep(6000);
                RIGOL_DB832A.CH1_ReadPower(ref minpower);
                System.Threading.Thread.Sleep(100);
                RIGOL_DB832A.CH1_Set_OFF();
                minprikon = 1d;

                // A reading of at least minprikon leaves the loop. Below it, confirming the supply
                // goes to the evaluation with the low reading, which then fails the lower bound.
                if (minpower >= minprikon)
                    break;

                FormWhatDoNext fwdn = new FormWhatDoNext("Malý příkon zařízení, Je připojen zdroj?", "ANO - plc je napájeno.", "Není - opakovat test.", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                fwdn.ShowDialog();

                switch (FormStart.returnvalue)
                {
                    case 1:
                        Writelog("Uživatel potvrdil ze je pripojen zdroj.");
                        goto L1;
                    default:
                        continue;
                }
            }

        // With prikon 5 W the upper bound is 5.5 W, so 3.2 W passes and 6 W fails. A reading of
        // exactly 1 W leaves the loop above but fails the strict lower bound here, and a prikon of
        // 0 from an empty parameter makes every reading fail.
        L1:

            if (minpower > minprikon & minpower < prikon * 1.1d)
            {
                Writelog("Min power(24V DC):  " + minpower.ToString() + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + minpower.ToString() + "W", "OK");
                MinPower = "Min power (24V DC):  " + minpower.ToString() + "W \t\t\t\t|OK|";
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                RIGOL_DB832A.CH1_Set_OFF();
                System.Threading.Thread.Sleep(1000);
                return true;
            }
            else
            {
                Writelog("Min power(24V DC):  " + minpower.ToString() + "W" + ", není v rozsahu od " + minprikon.ToString() + "W do " + (prikon * 1.1d).ToString() + "W (prikon + 10%)");
                Writeprotocol("PWR", "Min power (24V DC): " + minpower.ToString() + "W", "ERROR");
                MinPower = "Min power (24V DC):  " + minpower.ToString() + "W \t\t\t\t|BAD|";
                // ShowError marks the run failed and unchecks the remaining nodes; the node colour
                // is set after it.
                ShowError("Min power (24V DC):  " + minpower.ToString() + "W" + " \t\t|BAD|");
                node.Checked = false;
                node.BackColor = Color.Red;
                return false;
            }
        }

        /// <summary>
        /// Looks up the board record on the server and returns the MAC stored in it. Without one,
        /// it asks the server to assign a new MAC and returns that raw reply.
        /// </summary>
        private string zjistiMac(string SNdeskaSmac)
        {
            string byte_mac = "";
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SNdeskaSmac, "").Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[1].Split(new char[1] { ';' });

            // Only an 8-field record with a non-empty eighth field counts. Its text up to the
            // first '~' is returned, e.g. "AABBCCDDEEFF~x" gives "AABBCCDDEEFF".
            if (rozdelenaradka.Length == 8)
            {
                if (rozdelenaradka[7] != "")
                {
                    string[] strArray = rozdelenaradka[7].Split(new char[1] { '~' });
                    byte_mac = strArray[0];
                    Writelog("DPS: " + SNdeskaSmac + " Již obsahuje MAC adresu: " + byte_mac);
                    return byte_mac;
                }
            }

            // The assignment reply is returned unchecked; TestRTC treats anything shorter than 12
            // characters as an error.
            if (byte_mac == "")
            {
                byte_mac = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + SNdeskaSmac + "&id_vyrobku=" + FormStart.moduleID, "");
                Writelog(" Pro DPS: " + SNdeskaSmac + " byla vygenerována nová mac adresa: " + byte_mac);
                return byte_mac;
            }

            return "ERROR";
        }

        /// <summary>
        /// Runs only when at least one RS232 port is fitted. testcom returns the number (1 to 4) of
        /// the test request pattern it heard on the PC port, or 5 when the port cannot be opened or
        /// nothing matching arrives. For COM1 only code 1 passes; the other codes are reported as
        /// miswiring or no link, and the operator can retry or give up.
        /// </summary>
        private int testCOMU_232_com1(TreeNode node)
        {
            if (komunikaceRS232 > 0)
            {
                int num1;

                while (true)
                {
                    // The PC-side port name comes from the par_com1 setting.
                    num1 = testcom(1, findsetting.FindValueOf("par_com1"));
                    string str = "Stav komunikace: ";

                    switch (num1)
                    {
                        case 0:
                            str += "\r\n\r\nCOM1 - netestován ";
                            break;
                        case 1:
                            str += "COM1 - OK";
                            break;
                        case 2:
                            str += "\r\n\r\nkabel COM1 je špatně zapojen ";
                            break;
                        case 3:
                            str += "\r\n\r\nkabel COM1 je špatně zapojen ";
                            break;
                        case 4:
                            str += "\r\n\r\nkabel COM1 je špatně zapojen ";
                            break;
                        case 5:
                            str += "\r\n\r\nCOM1 - nemá připojen kabel nebo NEKOMUNIKUJE ";
                            break;
                    }

                    Writelog(str);
                    str += "\r\n\r\n Otestovat Znovu ? ";

                    // A pass jumps to LOK; on any other code the retry dialog follows.
                    if (num1 == 1)
                        goto LOK;

                    FormWhatDoNext fwdn1 = new FormWhatDoNext(str, "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                    fwdn1.ShowDialog();

                    // Button 1 leads back to testcom through the continue below; any other answer
                    // ends in LERROR.
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            while (true)
                            {
                                try
                                {
                                    Writelog("Proběhlo připojení plc.");
                                }
                                catch
                                {
                                    Writelog("Neproběhlo připojení plc.");
                                    fwdn1 = new FormWhatDoNext("error: Nepodařilo se připojit plc.", "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                                    fwdn1.ShowDialog();

                                    switch (FormStart.returnvalue)
                                    {
                                        case 1:
                                            continue;
                                        default:
                                            goto LERROR;
                                    }
                                }

                                break;
                            }

                            while (true)
                            {
                                try
                                {
                                    Writelog("Proběhlo přihlášení plc.");
                                }
                                catch
                                {
                                    Writelog("Neproběhlo přihlášení plc.");
                                    fwdn1 = new FormWhatDoNext("error: Nepodařilo se přihlásit k plc.", "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                                    fwdn1.ShowDialog();

                                    switch (FormStart.returnvalue)
                                    {
                                        case 1:
                                            continue;
                                        default:
                                            goto LERROR;
                                    }
                                }

                                break;
                            }

                            continue;
                        default:
                            goto LERROR;
                    }
                }

            // Failure path: red node, ERROR protocol line and ShowError, which stops the remaining
            // steps.
            LERROR:
                Writelog("Test COM1 - ERROR");
                Writeprotocol("Co1", "COM 1", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("COM1 nefunguje.");
                return 0;
            LOK:
                Writelog("Test COM1 - OK");
                Writeprotocol("Co1", "COM 1", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return 1;
            }
            else
            {
                // Without RS232 ports the step writes "--" and returns 1, the same value as a
                // pass.
                Writelog("Test COM1 - neosazen");
                Writeprotocol("Co1", "COM 1 - ", "--");
                node.Checked = false;
                return 1;
            }
        }

        /// <summary>
        /// Same flow as the COM1 test, run only when two RS232 ports exist. Here testcom must
        /// return 2, so hearing code 1's pattern on this port is reported as miswiring.
        /// </summary>
        private int testCOMU_232_com2(TreeNode node)
        {
            if (komunikaceRS232 == 2)
            {
                int num1;

                while (true)
                {
                    num1 = testcom(2, findsetting.FindValueOf("par_com2"));
                    string str = "Stav komunikace: ";
                    switch (num1)
                    {
                        case 0:
                            str += "\r\nCOM2 - netestován";
                            break;
                        case 1:
                            str += "kabel COM2 je špatně zapojen";
                            break;
                        case 2:
                            str += "COM2 - OK";
                            break;
                        case 3:
                            str += "kabel COM2 je špatně zapojen";
                            break;
                        case 4:
                            str += "kabel COM2 je špatně zapojen";
                            break;
                        case 5:
                            str += "COM2 - nemá připojen kabel nebo NEKOMUNIKUJE";
                            break;
                    }

                    Writelog(str);
                    str += "\r\n\r\n Otestovat Znovu ? ";

                    // Only code 2 passes for COM2.
                    if (num1 == 2)
                        goto LOK;

                    FormWhatDoNext fwdn1 = new FormWhatDoNext(str, "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                    fwdn1.ShowDialog();

                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            while (true)
                            {
                                try
                                {
                                    Writelog("Proběhlo připojení plc.");
                                }
                                catch
                                {
                                    Writelog("Neproběhlo připojení plc.");
                                    fwdn1 = new FormWhatDoNext("error: Nepodařilo se připojit plc.", "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                                    fwdn1.ShowDialog();

                                    switch (FormStart.returnvalue)
                                    {
                                        case 1:
                                            continue;
                                        default:
                                            goto LERROR;
                                    }
                                }

                                break;
                            }

                            while (true)
                            {
                                try
                                {
                                    Writelog("Proběhlo přihlášení plc.");
                                }
                                catch
                                {
                                    Writelog("Neproběhlo přihlášení plc.");
                                    fwdn1 = new FormWhatDoNext("error: Nepodařilo se přihlásit k plc.", "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                                    fwdn1.ShowDialog();

                                    switch (FormStart.returnvalue)
                                    {
                                        case 1:
                                            continue;
                                        default:
                                            goto LERROR;
                                    }
                                }

                                break;
                            }

                            continue;
                        default:
                            goto LERROR;
                    }
                }

            LERROR:
                Writelog("Test COM2 - ERROR");
                Writeprotocol("Co2", "COM 2", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("COM2 nefunguje.");
                return 0;
            LOK:
                Writelog("Test COM2 - OK");
                Writeprotocol("Co2", "COM 2", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return 1;
            }
            else
            {
                Writelog("Test COM2 - neosazen");
                Writeprotocol("Co2", "COM 2 - ", "--");
                node.Checked = false;
                return 1;
            }
        }

        /// <summary>
        /// Runs only when the RS485 count is exactly 2. The pass code is 3, and any other code goes
        /// to the retry dialog.
        /// </summary>
        private int testCOMU_485_com3(TreeNode node)
        {
            if (komunikaceRS485 == 2)
            {
                int num1;

                while (true)
                {
                    num1 = testcom(3, findsetting.FindValueOf("par_com3"));
                    string str = "Stav komunikace: ";
                    switch (num1)
                    {
                        case 0:
                            str += "COM3 - netestován\r\n";
                            break;
                        case 1:
                            str += "kabel COM3 je špatně zapojen";
                            break;
                        case 2:
                            str += "kabel COM3 je špatně zapojen";
                            break;
                        case 3:
                            str += "COM3 - OK\r\n";
                            break;
                        case 4:
                            str += "kabel COM3 je špatně zapojen";
                            break;
                        case 5:
                            str += "COM3 - nemá připojen kabel nebo NEKOMUNIKUJE";
                            break;
                    }

                    Writelog(str);
                    str += "\r\n\n Otestovat Znovu ? ";

                    if (num1 == 3)
                        goto LOK;

                    FormWhatDoNext fwdn1 = new FormWhatDoNext(str, "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                    fwdn1.ShowDialog();

                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            while (true)
                            {
                                try
                                {
                                    Writelog("Proběhlo připojení plc.");
                                }
                                catch
                                {
                                    Writelog("Neproběhlo připojení plc.");
                                    fwdn1 = new FormWhatDoNext("error: Nepodařilo se připojit plc.", "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                                    fwdn1.ShowDialog();

                                    switch (FormStart.returnvalue)
                                    {
                                        case 1:
                                            continue;
                                        default:
                                            goto LERROR;
                                    }
                                }

                                break;
                            }

                            while (true)
                            {
                                try
                                {
                                    Writelog("Proběhlo přihlášení plc.");
                                }
                                catch
                                {
                                    Writelog("Neproběhlo přihlášení plc.");
                                    fwdn1 = new FormWhatDoNext("error: Nepodařilo se přihlásit k plc.", "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                                    fwdn1.ShowDialog();

                                    switch (FormStart.returnvalue)
                                    {
                                        case 1:
                                            continue;
                                        default:
                                            goto LERROR;
                                    }
                                }

                                break;
                            }

                            continue;
                        default:
                            goto LERROR;
                    }
                }

            LERROR:
                Writelog("Test COM3 - ERROR");
                Writeprotocol("Co3", "COM 3", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("COM3 nefunguje.");
                return 0;
            LOK:
                Writelog("Test COM3 - OK");
                Writeprotocol("Co3", "COM 3", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return 1;
            }
            else
            {
                Writelog("Test COM3 - neosazen");
                Writeprotocol("Co3", "COM 3 - ", "--");
                node.Checked = false;
                return 1;
            }
        }

        /// <summary>
        /// Runs for any RS485 count above 0. The pass code is 4, and any other code goes to the
        /// retry dialog.
        /// </summary>
        private int testCOMU_485_com4(TreeNode node)
        {
            if (komunikaceRS485 > 0)
            {
                int num1;

                while (true)
                {
                    num1 = testcom(4, findsetting.FindValueOf("par_com4"));
                    string str = "Stav komunikace: ";
                    switch (num1)
                    {
                        case 0:
                            str += "COM4 - netestován";
                            break;
                        case 1:
                            str += "kabel COM4 je špatně zapojen";
                            break;
                        case 2:
                            str += "kabel COM4 je špatně zapojen";
                            break;
                        case 3:
                            str += "kabel COM4 je špatně zapojen";
                            break;
                        case 4:
                            str += "COM4 - OK";
                            break;
                        case 5:
                            str += "COM4 - nemá připojen kabel nebo NEKOMUNIKUJE";
                            break;
                    }

                    Writelog(str);
                    str += "\r\n\n Otestovat Znovu ? ";

                    if (num1 == 4)
                        goto LOK;

                    FormWhatDoNext fwdn1 = new FormWhatDoNext(str, "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                    fwdn1.ShowDialog();

                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            while (true)
                            {
                                try
                                {
                                    Writelog("Proběhlo připojení plc.");
                                }
                                catch
                                {
                                    Writelog("Neproběhlo připojení plc.");
                                    fwdn1 = new FormWhatDoNext("error: Nepodařilo se připojit plc.", "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                                    fwdn1.ShowDialog();

                                    switch (FormStart.returnvalue)
                                    {
                                        case 1:
                                            continue;
                                        default:
                                            goto LERROR;
                                    }
                                }

                                break;
                            }

                            while (true)
                            {
                                try
                                {
                                    Writelog("Proběhlo přihlášení plc.");
                                }
                                catch
                                {
                                    Writelog("Neproběhlo přihlášení plc.");
                                    fwdn1 = new FormWhatDoNext("error: Nepodařilo se přihlásit k plc.", "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                                    fwdn1.ShowDialog();

                                    switch (FormStart.returnvalue)
                                    {
                                        case 1:
                                            continue;
                                        default:
                                            goto LERROR;
                                    }
                                }

                                break;
                            }

                            continue;
                        default:
                            goto LERROR;
                    }
                }

                LERROR:
                Writelog("Test COM4 - ERROR");
                Writeprotocol("Co4", "COM 4", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("COM4 nefunguje.");
                return 0;
                LOK:
                Writelog("Test COM4 - OK");
                Writeprotocol("Co4", "COM 4", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return 1;
            }
            else
            {
                Writelog("Test COM4 - neosazen");
                Writeprotocol("Co4", "COM 4 - ", "--");
                node.Checked = false;
                return 1;
            }
        }

        /// <summary>
        /// Opens the four test ports at 9600 baud, 8N1, and gives each a DataReceived handler that
        /// answers incoming data, so every link stays in traffic while the operator checks the LEDs
        /// and, with a display, the display and buttons. Button 1 passes and any other answer
        /// fails; all four ports are closed on both paths.
        /// </summary>
        private int TestLED(TreeNode node)
        {
            Writelog("Spouští se uživatelský test blikání LED");
            SerialPort com1 = new SerialPort();

            if (com1.IsOpen == false)
            {
                com1.PortName = findsetting.FindValueOf("par_com1");
                com1.BaudRate = 9600;
                com1.DataBits = 8;
                com1.Parity = Parity.None;
                com1.StopBits = StopBits.One;
                com1.WriteBufferSize = 30000;
                com1.Close();
                com1.Open();
                com1.DiscardOutBuffer();
                com1.DiscardInBuffer();
                com1.ReadTimeout = 50;
            }
            else
            {
                com1.Close();
                com1.Open();
            }

            // DataReceived handlers run on a SerialPort worker thread, not the UI thread; they
            // touch only their own port.
            com1.DataReceived += testkontrola1;
            SerialPort com2 = new SerialPort();

            if (com2.IsOpen == false)
            {
                com2.PortName = findsetting.FindValueOf("par_com2");
                com2.BaudRate = 9600;
                com2.DataBits = 8;
                com2.Parity = Parity.None;
                com2.StopBits = StopBits.One;
                com2.WriteBufferSize = 30000;
                com2.Close();
                try
                {
                    // If COM2 cannot open, COM1 is closed and the exception goes on to the caller;
                    // COM3 and COM4 do the same for the ports opened before them.
                    com2.Open();
                }
                catch
                {
                    com1.Close();
                    throw;
                }
                com2.DiscardOutBuffer();
                com2.DiscardInBuffer();
                com2.ReadTimeout = 50;
            }
            else
            {
                com2.Close();
                com2.Open();
            }

            com2.DataReceived += testkontrola2;
            SerialPort com3 = new SerialPort();

            if (com3.IsOpen == false)
            {
                com3.PortName = findsetting.FindValueOf("par_com3");
                com3.BaudRate = 9600;
                com3.DataBits = 8;
                com3.Parity = Parity.None;
                com3.StopBits = StopBits.One;
                com3.WriteBufferSize = 30000;
                com3.Close();
                try
                {
                    com3.Open();
                }
                catch
                {
                    com1.Close();
                    com2.Close();
                    throw;
                }
                com3.DiscardOutBuffer();
                com3.DiscardInBuffer();
                com3.ReadTimeout = 50;
            }
            else
            {
                com3.Close();
                com3.Open();
            }

            com3.DataReceived += testkontrola3;
            SerialPort com4 = new SerialPort();

            if (com4.IsOpen == false)
            {
                com4.PortName = findsetting.FindValueOf("par_com4");
                com4.BaudRate = 9600;
                com4.DataBits = 8;
                com4.Parity = Parity.None;
                com4.StopBits = StopBits.One;
                com4.WriteBufferSize = 30000;
                com4.Close();
                try
                {
                    com4.Open();
                }
                catch
                {
                    com1.Close();
                    com2.Close();
                    com3.Close();
                    throw;
                }
                com4.DiscardOutBuffer();
                com4.DiscardInBuffer();
                com4.ReadTimeout = 50;
            }
            else
            {
                com4.Close();
                com4.Open();
            }

            com4.DataReceived += testkontrola4;
            string str1 = "";
            string str2 = "";

            // The display checks are put in front of the question only for products with a
            // display.
            if (LCD_displej)
                str1 = "Display má modré podsvícení\r\n\tDisplay funguje\r\n\tTlačítka fungují\r\n\t";

            str2 = "Překontroluj:\r\n\tFunguje PWR LED,\r\n\tLED com3 a com4 blikají\r\n\n\r\nVše v pořádku?\r\n";
            FormWhatDoNext fwdn = new FormWhatDoNext(str1 + "\r\n" + str2, "Vše OK", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.LightGreen, "");
            fwdn.ShowDialog();
            RIGOL_DB832A.Beep();

            // Only button 1 counts as OK; closing the dialog any other way fails the test.
            switch (FormStart.returnvalue)
            {
                case 1:
                    Writelog("Potvrzení vše OK.");
                    break;
                default:
                    goto LTESTNOK;
            }

            Writelog("zavření vyskakovacího okna");
            com1.Close();
            com2.Close();
            com3.Close();
            com4.Close();
            Writelog("Uživatel zařízení otestoval a vše je OK.");
            Writeprotocol("TES", "Test LED", "OK");
            node.BackColor = Color.LightGreen;
            node.Checked = false;
            return 1;
        LTESTNOK:
            com1.Close();
            com2.Close();
            com3.Close();
            com4.Close();
            ShowError("chyba LED, displeje nebo tlačítek");
            Writeprotocol("TES", "Test LED", "ERROR");
            node.BackColor = Color.Red;
            node.Checked = false;
            Writelog("Uživatel zjistil že je plc chybne.");
            return 0;
        }

        /// <summary>
        /// Finds the board on the network, sets its clock to the PC's UTC time over the runtime
        /// client, waits 1 s and reads it back. A failed connect, set or read, or a read-back
        /// outside the tolerance, marks the node red and calls ShowError. Success writes only the
        /// protocol line and leaves the node as it was.
        /// </summary>
        private int setTime(TreeNode node)
        {
            List<IPAddress> localAddresses = GetLocalAddresses();
            List<PlcBasicInfo> plcBasicInfoList = null;
            int attempts = 20;
            bool found = false;

            while (!found)
            {
                System.Threading.Thread.Sleep(1000);

                // Every round queries all local IPv4 interfaces in turn, passing the list returned
                // by one GetDevices call into the next.
                for (int index = 0; index < localAddresses.Count; ++index)
                {
                    UdpConnectionParameters connectionParameters = new UdpConnectionParameters("", 8010, localAddresses[index].ToString(), 0);
                    SharkUdpClient sharkUdpClient = new SharkUdpClient(1500, TimeSpan.FromMilliseconds(1000.0), TimeSpan.FromMilliseconds(1000.0));
                    sharkUdpClient.Connect(connectionParameters);
                    plcBasicInfoList = sharkUdpClient.GetDevices("admin", "rw", plcBasicInfoList, new System.Threading.CancellationToken());
                    sharkUdpClient.Disconnect();
                }

                for (int index = 0; index < plcBasicInfoList.Count; ++index)
                {
                    // A device without an endpoint gives an empty string and cannot match.
                    string address = plcBasicInfoList[index].EndPoint?.ToString() ?? "";

                    if (address.Contains("192.168.1.10"))
                    {
                        Writelog("Runtime version:" + plcBasicInfoList[index].RuntimeVersion.ToString());
                        found = true;
                        break;
                    }
                }

                // The counter is tested before it is decremented, so discovery gives up after 21
                // unsuccessful rounds; the clock is set even when the board was not found.
                if (!found && attempts-- <= 0)
                {
                    Writelog("Nepodařilo se vyčíst verzi RT.");
                    break;
                }
            }

            // Taken once and used for both the write and the comparison.
            DateTime time_to_set = DateTime.UtcNow;

            try
            {
                // Connects and logs in here; resetFactory uses this connection afterwards.
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false)); client.Login(plcAddr, "admin", "rw", "", 10);
                client.SetPlcUtcRtc(plcAddr, time_to_set);
                Writelog("Proběhlo zapsání času.");
            }
            catch
            {
                FormWhatDoNext fwdn = new FormWhatDoNext("error: Nepodařilo se nastavit čas", "Ukončit", "", "", "", Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                fwdn.ShowDialog();
                goto error;
            }

            System.Threading.Thread.Sleep(1000);

            try
            {
                DateTime plcUtcRtc = client.GetPlcUtcRtc(plcAddr);
                Writelog("Proběhlo vyčtení času.");

                // Accepts a read-back equal to the hour, with the minute equal or one higher. Set
                // 10:15:59 and read 10:16:00 passes; set 10:59:59 and read 11:00:00 fails on the
                // hour.
                if (plcUtcRtc.Year == time_to_set.Year && plcUtcRtc.Month == time_to_set.Month && plcUtcRtc.Day == time_to_set.Day && plcUtcRtc.Hour == time_to_set.Hour && (plcUtcRtc.Minute == time_to_set.Minute || plcUtcRtc.Minute == time_to_set.Minute + 1))
                {
                    Writeprotocol("SET", "Set Time", "OK");
                    return 1;
                }
            }
            catch
            {
                FormWhatDoNext fwdn = new FormWhatDoNext("error: Nepodařilo se přečíst čas", "Ukončit", "", "", "", Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                fwdn.ShowDialog();
                goto error;
            }

            // Reached from either catch and also when the comparison above fails.
            error:
            Writeprotocol("SET", "Set Time", "ERROR");
            node.BackColor = Color.Red;
            node.Checked = false;
            ShowError("Nepodařilo se nastavit čas.");
            return 0;
        }

        /// <summary>
        /// Resets the board to factory defaults over the already open runtime connection, then logs
        /// out and disconnects with 1-second pauses. Logout and disconnect failures are only
        /// logged; only a failed reset marks the node red and calls ShowError.
        /// </summary>
        private int resetFactory(TreeNode node)
        {
            try
            {
                client.ResetToFactoryDefaults(plcAddr);

                // Each follow-up call has its own try so its failure cannot turn a successful
                // reset into an error.
                try
                {
                    client.Logout(plcAddr);
                    System.Threading.Thread.Sleep(1000);
                }
                catch
                {
                    Writelog("Neproběhlo odhlášení");
                }

                try
                {
                    client.Disconnect();
                    System.Threading.Thread.Sleep(1000);
                }
                catch
                {
                    Writelog("Neproběhlo odpojení");
                }

                Writelog("Proběhlo smazání projektu.");
            }
            catch
            {
                Writelog("Nepodařilo se smazat projekt.");
                Writeprotocol("set", "Set to Default", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Nepodařilo se smazat projekt.");
                return 0;
            }

            Writeprotocol("set", "Set to Default", "OK");
            node.BackColor = Color.LightGreen;
            node.Checked = false;
            return 1;
        }

        /// <summary>
        /// The whole test is opening a TCP connection to BoardIP on port 80: a constructor that
        /// returns counts as reachable, and any exception fails the step.
        /// </summary>
        private int Testweb(TreeNode node)
        {
            try
            {
                TcpClient tcpClient = new TcpClient(findsetting.FindValueOf("BoardIP"), 80);
                Writelog("host: 192.168.1.10:80");
            }
            catch
            {
                Writelog("Error ping host: 192.168.1.10:80");
                Writeprotocol("TES", "Test web", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Nepodařil se ping na 192.168.1.10:80.");
                return 0;
            }

            Writeprotocol("Tes", "Test web", "OK");
            node.BackColor = Color.LightGreen;
            node.Checked = false;
            return 1;
        }

        /// <summary>
        /// Switches the supply off, ignoring any error, and shows the label picture for the
        /// operator to confirm. Always returns 0.
        /// </summary>
        private int stickLabel()
        {
            try
            {
                RIGOL_DB832A.CH1_Set_OFF();
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source OFF \r\n");
            }
            catch
            {
            }

            FormWhatDoNext fwdn = new FormWhatDoNext("Nalep mac adresu! ", "OK", "", "", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.LightGreen, "\\automat\\xmac_label.jpg");
            fwdn.ShowDialog();
            return 0;
        }

        /// <summary>
        /// Uploads the protocol, log and console texts, powers down, empties the temp folder, shows
        /// OK or ERROR, and asks how to continue. Its answer stays in FormStart.returnvalue for
        /// Start. Exceptions are shown in a message box and true is still returned, so Start acts
        /// on whatever returnvalue holds then.
        /// </summary>
        private bool EndTest()
        {
            try
            {
                // Each text goes under every scanned board's serial with the shared error flag;
                // the display board's copies go only when LCD_displej is true.
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "console", tBkonzole.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "log", TbLog.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "console", tBkonzole.Text, error);

                if (LCD_displej)
                {
                    SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "protocol", TbProtokol.Text, error);
                    SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "log", TbLog.Text, error);
                    SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "console", tBkonzole.Text, error);
                }

                RIGOL_DB832A.CH1_Set_OFF();
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source OFF \r\n");
                System.Threading.Thread.Sleep(1000);
                // The supply is unlocked only after the output is off and has had a second to
                // settle.
                RIGOL_DB832A.Unlock();

                // Every file and subfolder of the fixed temp folder is deleted after each board.
                DirectoryInfo directoryInfo = new DirectoryInfo("C:\\Pracovni\\AT\\Tempfiles");

                foreach (FileInfo file in directoryInfo.GetFiles())
                    file.Delete();

                foreach (DirectoryInfo directory in directoryInfo.GetDirectories())
                    directory.Delete(true);

                // BtInfo starts hidden and becomes the big OK or ERROR indicator.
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
                    ShowError("Chyba testu");
                    // On error the log text is also emailed, tagged with the form's Name.
                    email.SEND(Name, TbLog.Text);
                }

                TbLog.AppendText(DateTime.Now.ToString() + ": Remove board... \r\n");
                // Buttons 1, 3 and 4 map to Start's next board, close window and keep window
                // choices.
                FormWhatDoNext fwdn5 = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                fwdn5.ShowDialog();
                return true;
            }
            catch (InvalidCastException)
            {
                // Shown for an InvalidCastException from any call above; other exceptions show
                // their own message.
                MessageBox.Show("Resource selected must be a message-based session");
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return true;
            }
        }

        /// <summary>
        /// Runs only when no error was recorded. It registers the processor board with the order,
        /// address, fixture, operator and firmware ids, then offers a label when the server
        /// confirms.
        /// </summary>
        private void Evidence(string idvyrobku)
        {
            if (!error)
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + FormStart.kazetaNAME + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWID, "").Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.None);

                // The first reply line must be exactly "OK;" plus the processor serial, e.g.
                // "OK;123456"; anything else shows the reply and writes ERROR.
                if (datafromserver[0] == "OK;" + DPSplcserialnumber)
                {
                    Writeprotocol("AUT", "Tested, registrated", "OK");
                    CreateLabel();
                }
                else
                {
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    Writeprotocol("AUT", "Tested, registered", "ERROR");
                }
            }
        }

        /// <summary>
        /// Opens the static ConsolePort at 115200 baud, 8N1, with a 50 000-byte read buffer and a
        /// 10-second read timeout. If it is already open, it is closed and reopened with the same
        /// settings. Returns 1 on success; only the first branch catches an open failure and
        /// returns 0.
        /// </summary>
        private int Spustkonzoli()
        {
            if (!ConsolePort.IsOpen)
            {
                try
                {
                    ConsolePort.PortName = findsetting.FindValueOf("ConsoleCOM");
                    ConsolePort.BaudRate = 115200;
                    ConsolePort.DataBits = 8;
                    ConsolePort.Parity = Parity.None;
                    ConsolePort.StopBits = StopBits.One;
                    ConsolePort.WriteBufferSize = 30000;
                    ConsolePort.ReadBufferSize = 50000;
                    ConsolePort.Open();
                    ConsolePort.ReadTimeout = 10000;
                    // Pending input is read and both buffers discarded, so old output cannot
                    // satisfy a later ReadTo; the text kept in the buffer field is left as it is.
                    ConsolePort.ReadExisting();
                    ConsolePort.DiscardOutBuffer();
                    ConsolePort.DiscardInBuffer();
                    Writelog("Spustena konzole.");
                    return 1;
                }
                catch
                {
                    Writelog("Nepodarilo se spustit " + findsetting.FindValueOf("ConsoleCOM") + " pro konzoli");
                    ShowError("Nepodarilo se spustit konzoli.");
                    return 0;
                }
            }
            else
            {
                // Reopening in this branch is not guarded, so an open failure here propagates to
                // the caller.
                Writelog("COM pro konzoli byl spusten zavrel jsem ho a znovu otevrel");
                ConsolePort.Close();
                ConsolePort.PortName = findsetting.FindValueOf("ConsoleCOM");
                ConsolePort.BaudRate = 115200;
                ConsolePort.DataBits = 8;
                ConsolePort.Parity = Parity.None;
                ConsolePort.StopBits = StopBits.One;
                ConsolePort.WriteBufferSize = 30000;
                ConsolePort.ReadBufferSize = 50000;
                ConsolePort.Open();
                ConsolePort.ReadTimeout = 10000;
                ConsolePort.ReadExisting();
                ConsolePort.DiscardOutBuffer();
                ConsolePort.DiscardInBuffer();
                Writelog("Spustena konzole.");
                return 1;
            }
        }

        /// <summary>
        /// Waits 40 ms so the rest of the incoming data can arrive, throws it away, and answers
        /// with a fixed 7-byte reply. Any error is swallowed so the worker thread never throws.
        /// </summary>
        private void testkontrola1(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort serialPort = (SerialPort)sender;
                System.Threading.Thread.Sleep(40);
                serialPort.ReadExisting();
                // The same bytes that testcom sends back for code 1; each of the four handlers
                // replies with the bytes of its own port number.
                byte[] buffer = new byte[7] { 1, 3, 2, 0, 1, 121, 132 };
                serialPort.Write(buffer, 0, buffer.Length);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same as testkontrola1, with the reply that testcom uses for code 2.
        /// </summary>
        private void testkontrola2(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort serialPort = (SerialPort)sender;
                System.Threading.Thread.Sleep(40);
                serialPort.ReadExisting();
                byte[] buffer = new byte[7] { 1, 3, 2, 0, 2, 57, 133 };
                serialPort.Write(buffer, 0, buffer.Length);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same as testkontrola1, with the reply that testcom uses for code 3.
        /// </summary>
        private void testkontrola3(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort serialPort = (SerialPort)sender;
                System.Threading.Thread.Sleep(40);
                serialPort.ReadExisting();
                byte[] buffer = new byte[7] { 1, 3, 2, 0, 3, 248, 69 };
                serialPort.Write(buffer, 0, buffer.Length);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same as testkontrola1, with the reply that testcom uses for code 4.
        /// </summary>
        private void testkontrola4(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort serialPort = (SerialPort)sender;
                System.Threading.Thread.Sleep(40);
                serialPort.ReadExisting();
                byte[] buffer = new byte[7] { 1, 3, 2, 0, 4, 185, 135 };
                serialPort.Write(buffer, 0, buffer.Length);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Acts only on the first error of a run. It offers an error label, writes an ERROR
        /// protocol line, unchecks every tree node and sets error. Later calls do nothing, so only
        /// the first message is shown and logged.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (!error)
            {
                Writelog("...");

                if (MessageBox.Show(chyba + "\r\nVytisknout označovací štítek?", "Chyba", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // Padded to 91 characters before it goes into the label's id text.
                    chyba = chyba.PadRight(91, ' ');
                    string code = "ERROR";
                    string name = "na fixture PN: " + FormStart.moduleID;
                    string id = "DPS SN: " + DPSmainserialnumber + " " + chyba;
                    string otherInfo = FormStart.uzivatelJmeno;
                    string datum = DateTime.Now.ToString();
                    string kontrola2 = "ERROR";
                    string kontrola3 = "ERROR";
                    string kontrola4 = "ERROR";
                    string kopii = "1";
                    string labelname = FormStart.printerNAME;
                    new PrintLabelviamng().Print(code, name, id, otherInfo, datum, kontrola2, kontrola3, kontrola4, kopii, labelname);
                }

                Writeprotocol("AUT", "ERROR - " + chyba, "ERROR");

                // Unchecking every node is what makes Test skip all remaining steps.
                foreach (TreeNode node in treeView1.Nodes)
                    node.Checked = false;

                error = true;
            }
        }

        /// <summary>
        /// Polls the port once a second, echoing each chunk to the console box and adding it to the
        /// leftover buffer, until the text appears or the poll limit passes. A match returns a
        /// non-empty string; a timeout, or an already failed run, returns "".
        /// </summary>
        private string ReadTo(SerialPort port, string text, int maxreadtime)
        {
            // After an error every call returns "" at once, so the callers' checks for "" also
            // read as failure.
            if (!error)
            {
                bool flag = true;
                string str2;
                // The search starts with the text left over from the previous match.
                string str3 = buffer;
                // maxreadtime counts one-second polls. The wait gives up on the poll where the
                // counter passes it, so 10 means about 10 seconds of waiting.
                int num = maxreadtime;
                int num2 = 0;
                Writelog("Cekani na text: '" + text + "' (max " + maxreadtime.ToString() + "s)");

                do
                {
                    // ReadExisting does not block, so an empty read just waits for the next poll.
                    str2 = port.ReadExisting();

                    if (str2 != "")
                        tBkonzole.AppendText(str2 + "\r\n");

                    num2++;

                    // On timeout the console port is closed and reopened, dropping unread data,
                    // and ShowError ends the run.
                    if (num2 > num)
                    {
                        Writelog("Nenalezen text(vypršel čas hledáni):" + text);
                        ConsolePort.Close();
                        Writelog("Ukončení konzole");
                        ConsolePort.Open();
                        Writelog("Otevření konzole");
                        flag = false;
                        ShowError("Nenalezen text(vypršel čas hledáni):" + text);
                        break;
                    }

                    if (str2.Length > 0)
                        str3 += str2;

                    Application.DoEvents();
                    System.Threading.Thread.Sleep(1000);
                }
                while (str3.IndexOf(text, 0) < 0);

                if (flag)
                {
                    Writelog("Nalezen text: \"" + text + "\"");
                    // The text after the match stays in buffer for the next call. With buffer
                    // "abc" and new data "Select:xyz", a search for "Select:" leaves "xyz".
                    buffer = str3.Substring(str3.IndexOf(text, 0) + text.Length, str3.Length - str3.IndexOf(text, 0) - text.Length);
                    // Returns "Nalezen text: " followed by everything collected up to and past the
                    // match; TestRTC compares against this whole string.
                    return "Nalezen text: " + str3;
                }
                else
                    return "";
            }
            else
                return "";
        }

        /// <summary>
        /// Waits 100 ms, then writes the text unchanged. The log copy has newlines turned into
        /// spaces and carriage returns removed, so "ifconfig\n" logs as "ifconfig ".
        /// </summary>
        private void WriteToConsole(SerialPort port, string text)
        {
            if (!error)
            {
                System.Threading.Thread.Sleep(100);
                port.Write(text);

                // The Replace calls remove every occurrence in one pass, so the loop ends after
                // its first iteration.
                while (text.IndexOf("\n", 0) > -1 || text.IndexOf("\r", 0) > -1)
                {
                    if (text.IndexOf("\n", 0) > -1)
                        text = text.Replace("\n", " ");

                    if (text.IndexOf("\r", 0) > -1)
                        text = text.Replace("\r", "");
                }

                Writelog("Zapis do portu text: \"" + text + "\"");
                Refresh();
            }
        }

        /// <summary>
        /// Opens the named port, then reads bytes as two-digit hex until one of four request
        /// patterns is present and at least 16 hex characters (8 bytes) are collected, or a read
        /// times out after 30 s. It answers each pattern found with its fixed 7-byte reply and
        /// returns 1 to 4 by pattern, or 5 on an open failure or no match.
        /// </summary>
        public int testcom(int port, string com)
        {
            int num1;
            int num2;
            string empty;
            SerialPort com1 = new SerialPort();

            if (com1.IsOpen == false)
            {
                try
                {
                    com1.PortName = com;
                    com1.BaudRate = 9600;
                    com1.DataBits = 8;
                    com1.Parity = Parity.None;
                    com1.StopBits = StopBits.One;
                    com1.WriteBufferSize = 30000;
                    com1.Close();
                    com1.Open();
                    com1.DiscardOutBuffer();
                    com1.DiscardInBuffer();
                    // The 30-second read timeout ends the loop below through the catch when the
                    // device sends nothing.
                    com1.ReadTimeout = 30000;
                    Writelog("Pripojen " + com);
                }
                catch
                {
                    Writelog("Nepodarilo se pripojit " + com);
                    return 5;
                }
            }
            else
            {
                com1.Close();
                com1.Open();
            }

            // Bytes already waiting are dropped, so only data that arrives after the port opens
            // counts.
            com1.ReadExisting();
            num1 = 5;
            string str = "";

            do
            {
                try
                {
                    num2 = com1.ReadByte();
                    // Each byte becomes two uppercase hex digits; bytes 0x01, 0x03 append "01"
                    // then "03".
                    empty = string.Format("{0:X2}", num2);
                    str = str + empty;
                }
                catch
                {
                    break;
                }
            }
            while ((str.IndexOf("0103000A", 0) <= -1 || str.Length < 16) && (str.IndexOf("0103000B", 0) <= -1 || str.Length < 16) && (str.IndexOf("0103000C", 0) <= -1 || str.Length < 16) && (str.IndexOf("0103000D", 0) <= -1 || str.Length < 16));

            // The checks run in order and do not exclude each other, so if several patterns
            // arrived each gets its reply and the last one found sets the code.
            if (str.IndexOf("0103000A", 0) > -1)
            {
                byte[] buffer = new byte[7] { 1, 3, 2, 0, 1, 121, 132 };
                com1.Write(buffer, 0, buffer.Length);
                num1 = 1;
            }

            if (str.IndexOf("0103000B", 0) > -1)
            {
                byte[] buffer = new byte[7] { 1, 3, 2, 0, 2, 57, 133 };
                com1.Write(buffer, 0, buffer.Length);
                num1 = 2;
            }

            if (str.IndexOf("0103000C", 0) > -1)
            {
                byte[] buffer = new byte[7] { 1, 3, 2, 0, 3, 248, 69 };
                com1.Write(buffer, 0, buffer.Length);
                num1 = 3;
            }

            if (str.IndexOf("0103000D", 0) > -1)
            {
                byte[] buffer = new byte[7] { 1, 3, 2, 0, 4, 185, 135 };
                com1.Write(buffer, 0, buffer.Length);
                num1 = 4;
            }

            // Closed on every path after a successful open; a failed open returns 5 before
            // reading.
            com1.Close();
            Writelog("Odpojen " + com);
            return num1;
        }

        /// <summary>
        /// Pings the supply's configured address until it answers, showing a message after each
        /// failed ping, then connects on port 5555 and checks the identification string. On a match
        /// channel 1 is preset to 24 V and 1 A; otherwise the operator is only warned and the run
        /// continues.
        /// </summary>
        private void StartTestRigol()
        {
            string rigolDP832Aip = findsetting.FindValueOf("RigolDP832AIP");
            while (true)
            {
                Ping ping = new Ping();
                // Ping.Send with no timeout argument waits up to its default timeout per attempt.
                PingReply pingReply = ping.Send(rigolDP832Aip);
                if (pingReply.Status == IPStatus.Success)
                    break;
                MessageBox.Show("Nekomunikuje RIGOL - překontroluj zapnutí a zapojení\r\n");
            }
            RIGOL_DB832A.Connect(rigolDP832Aip, 5555, new Action<string>(ShowError));
            System.Threading.Thread.Sleep(100);
            RIGOL_DB832A.GetIDN(out string text);
            // Any identification text without the expected model name, including an empty one,
            // takes the warning branch.
            if (text.Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                Writelog("Power source RigolDP832 connected.");
                RIGOL_DB832A.CH1_SetCurrent(1.0);
                RIGOL_DB832A.CH1_SetVoltage(24.0);
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source RigolDP832 not connected!\r\n");
                MessageBox.Show("Power source RigolDP832 not connected!\r\n");
            }
        }

        /// <summary>
        /// Opens the clicked picture's file through the shell with its default program.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            if (sender is PictureBox pictureBox2 && pictureBox2 != null)
                System.Diagnostics.Process.Start(pictureBox2.ImageLocation);
        }

        /// <summary>
        /// Polls the runtime statistics once a second, up to 30 times, and returns when EvalState
        /// equals the wanted state. After 30 polls it returns the same way, so a caller cannot tell
        /// a timeout from success.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor)
        {
            Writelog("Čekám na stav plc: " + stateToWaitFor.ToString());
            int num = 0;

            for (; num < 30; ++num)
            {
                client.GetPlcStatistics(plcAddr, out PlcStatistics stat);
                string str = Convert.ToString(stat.EvalState);
                Writelog("stav plc: " + str);
                System.Threading.Thread.Sleep(1000);

                if (stat.EvalState == stateToWaitFor)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// As the single-state overload, but returns when either state appears.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)
        {
            Writelog("Čekám na stav plc: " + stateToWaitFor.ToString() + " nebo " + stateToWaitFor2.ToString());
            int index = 0;

            for (; index < 30; ++index)
            {
                client.GetPlcStatistics(plcAddr, out PlcStatistics stat);
                string str = Convert.ToString(stat.EvalState);
                Writelog("stav plc: " + str);
                System.Threading.Thread.Sleep(1000);

                if (stat.EvalState == stateToWaitFor)
                {
                    return;
                }

                if (stat.EvalState == stateToWaitFor2)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Appends a timestamped line and pumps messages, because the test runs on the UI thread
        /// and the box would otherwise not repaint during long waits.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Writes one protocol line: the function code in upper case, the message with its first
        /// letter upper-cased, padding to 70 characters, then "|Status|". ("Co1", "COM 1", "OK")
        /// gives "CO1: COM 1", 60 spaces and "|OK|".
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            // message must not be empty, because message[0] is read.
            string str1 = fce.ToUpper() + ": " + char.ToUpper(message[0]).ToString() + message.Substring(1);
            // Lines of 70 characters or more get no padding, since the loop count is then zero or
            // negative.
            int num = 70 - str1.Length;
            string str2 = str1;

            for (int index = 0; index < num; ++index)
                str2 += " ";

            TbProtokol.AppendText(DateTime.Now.ToString() + " " + str2 + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Reads the board record, takes its second ';' field as a product id, and checks parameter
        /// 77 of that product. "1" or "2" gives true; any other reply or any exception gives false.
        /// </summary>
        private bool HaveMAC(string SerialNumber)
        {
            try
            {
                string[] strArray1 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SerialNumber, "").Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.None);
                strArray1[0] = "";
                int num1 = strArray1[1].IndexOf(";");
                string str1 = strArray1[1].Substring(num1 + 1);
                int num2 = str1.IndexOf(";");
                int int32 = Convert.ToInt32(str1.Substring(0, num2));
                string[] strArray2 = SERVER.SEND("skripty/param_vyrobku.php?id=" + ((int32).ToString() ?? "") + "&id_param=77", "").Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.None);

                // Only the first reply line is compared.
                if (strArray2[0] == "1" | strArray2[0] == "2")
                    return true;

                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Checks the processor board against the product: its record's type id must appear as the
        /// first field of one of the product's component lines, and its final-product field must be
        /// empty. Server or parsing failures return false.
        /// </summary>
        private bool Vhodnadeska(string idvyrobku, string SerialNumber)
        {
            bool flag = false;

            try
            {
                string[] strArray1 = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.None);
                strArray1[0] = "";
                string[] strArray2 = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.None);
                strArray2[0] = "";
                // The serial is padded to at least 5 digits, e.g. "42" becomes "00042"; six-digit
                // codes are unchanged.
                string[] strArray4 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SerialNumber.PadLeft(5, '0'), "").Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.None);
                strArray4[0] = "";

                foreach (string str2 in strArray1)
                {
                    // The second field of the board record is compared with the first field of
                    // each component line; DPSID keeps the matching type id.
                    if (str2 != "" && str2.Split(new char[1] { ';' })[0] == strArray4[1].Split(new char[1] { ';' })[1])
                    {
                        DPSID = strArray4[1].Split(new char[1] { ';' })[1];
                        Writelog("DPS: " + SerialNumber + " je vhodná pro tento výrobek.ID DPS je " + DPSID);
                        flag = true;
                    }
                }

                if (!flag)
                {
                    Writelog("DPS: " + SerialNumber + " neni vhodná pro tento výrobek.");
                    return false;
                }

                // The seventh field holds the serial of the final product the board is built into.
                // A record with fewer than seven fields lands in the inner catch and is rejected
                // with the raw record shown.
                try
                {
                    if (strArray4[1].Split(new char[1] { ';' })[6] == "")
                    {
                        Writelog("DPS: " + SerialNumber + " není použita ve finálním výrobku.");
                    }
                    else
                    {
                        Writelog("DPS: " + SerialNumber + " je použita ve finálním výrobku (sn: " + strArray4[1].Split(new char[1] { ';' })[6] + ").");
                        MessageBox.Show("DPS: " + SerialNumber + " je použita ve finálním výrobku (sn: " + strArray4[1].Split(new char[1] { ';' })[6] + ").");
                        return false;
                    }
                }
                catch
                {
                    MessageBox.Show("DPS: " + SerialNumber + "má špatný formát informace. " + strArray4[1]);
                    return false;
                }
            }
            catch
            {
                // Any exception before that point, such as a short reply, rejects the board with
                // only a log line.
                Writelog("DPS: " + SerialNumber + " chyba při zjišťování vhodnosti desky.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resets all nodes to checked and grey, then reads product parameters: 74 and 75 for the
        /// port counts, 29 for the display, 73 for the test project path and 12 for the nominal
        /// power. Node 9 (COM4) and node 10 (LED) are then rechecked or unchecked from the RS485
        /// and display parameters.
        /// </summary>
        private void FindPeriferie(string idvyrobku)
        {
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = true;
                node.BackColor = Color.LightGray;
            }

            treeView1.SelectedNode = null;
            treeView1.Refresh();
            // Only the first line of each parameter reply is used.
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=74", "").Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Počet RS232 - parametr 74: " + datafromserver[0]);

            // A count is taken only if the text contains '1' or '2', and TryParse then sets it.
            // "2" gives 2, while "1 x" leaves 0 because parsing fails.
            if (datafromserver[0].Contains("1") | datafromserver[0].Contains("2"))
                int.TryParse(datafromserver[0], out komunikaceRS232);
            else
                komunikaceRS232 = 0;

            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=75", "").Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Počet RS485 - parametr 75: " + datafromserver[0]);

            if (datafromserver[0].Contains("1") | datafromserver[0].Contains("2"))
            {
                // The COM4 node follows RS485 presence, whereas COM1 to COM3 stay checked and skip
                // themselves inside their tests.
                treeView1.Nodes[9].Checked = true;
                int.TryParse(datafromserver[0], out komunikaceRS485);
            }
            else
            {
                treeView1.Nodes[9].Checked = false;
                komunikaceRS485 = 0;
            }

            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=29", "").Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("LCD - parametr 29: " + datafromserver[0]);

            // Any text without "bez displeje" counts as a display, including an empty reply.
            if (datafromserver[0].IndexOf("bez displeje") < 0)
            {
                treeView1.Nodes[10].Checked = true;
                LCD_displej = true;
            }
            else
            {
                treeView1.Nodes[10].Checked = false;
                LCD_displej = false;
            }

            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=73", "").Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Testovací Projekt - parametr 73: " + datafromserver[0]);
            // Doubled backslashes in the stored path are collapsed to single ones.
            TestovaciProjekt = datafromserver[0].Replace("\\\\", "\\");
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=12", "").Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Příkon - parametr 12: " + datafromserver[0]);
            string str1 = datafromserver[0];

            if (datafromserver[0] != "")
            {
                // Keeps only digits, commas and dots, so units and spaces are dropped.
                char[] chArray = new char[12] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', ',', '.' };
                char[] charArray = str1.ToCharArray();
                str1 = string.Empty;

                foreach (char ch in charArray)
                {
                    if (((IEnumerable<char>)chArray).Contains(ch))
                        str1 += ch.ToString();
                }

                // Dots become commas and the value is converted with the current culture. "4.5 W"
                // becomes "4,5", which is 4.5 when the culture uses a comma decimal separator.
                string str2 = str1.Replace('.', ',');
                prikon = Convert.ToDouble(str2);
            }
            else
                prikon = 0.0;
        }

        /// <summary>
        /// Asks the server to assign a password for the processor board. The first reply line must
        /// be "ok;" followed by exactly 9 characters; anything else calls ShowError and leaves
        /// heslo unchanged.
        /// </summary>
        private void ziskejheslo()
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=prirad_heslo&pn_finalniho_vyrobku=" + FormStart.moduleID + "&vyrobni_cislo_dps=" + DPSplcserialnumber, "").Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(new char[1] { ';' });

            // The status field is compared case-sensitively with "ok".
            if (rozdelenaradka[0] == "ok")
            {
                // The 9-character length is what lets uploadSCP take Substring(0, 9) safely.
                if (rozdelenaradka[1].Length == 9)
                {
                    heslo = rozdelenaradka[1] + "\n";
                    Writelog("DPS: " + DPSplcserialnumber + " heslo přiděleno.");
                    Writeprotocol("PASS", heslo, "OK");
                }
                else
                    ShowError("Chyba při vyčtení hesla." + rozdelenaradka[0] + ";" + rozdelenaradka[1] + "špatná délka");
            }
            else
                ShowError("Chyba při vyčtené hesla." + string.Join(";", rozdelenaradka.Take(2)));
        }

        /// <summary>
        /// Collects the IPv4 unicast addresses of interfaces that are up; setTime queries the
        /// network from each of them.
        /// </summary>
        private static List<IPAddress> GetLocalAddresses()
        {
            List<IPAddress> ipAddressList = new List<IPAddress>();

            foreach (System.Net.NetworkInformation.NetworkInterface networkInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                {
                    foreach (System.Net.NetworkInformation.UnicastIPAddressInformation unicastAddress in networkInterface.GetIPProperties().UnicastAddresses)
                    {
                        if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                            ipAddressList.Add(unicastAddress.Address);
                    }
                }
            }

            return ipAddressList;
        }

        /// <summary>
        /// Shows the wiring picture for the product and waits for the operator to confirm. A
        /// missing picture only gives a warning before the same dialog.
        /// </summary>
        private void Zapojeni()
        {
            // The folder groups products by thousands, e.g. moduleID "2345" gives 2345 / 1000 *
            // 1000 = 2000. moduleID must fit Int16, or Convert throws.
            int num = Convert.ToInt16(FormStart.moduleID) / 1000 * 1000;
            string path = "L:\\WORK-Elektro\\ISO\\VYROBKY\\" + num.ToString() + "\\PN" + FormStart.moduleID + "\\automat\\vefixture.jpg";
            Writelog(path);

            // The dialog is shown even when the picture is missing.
            if (!File.Exists(path))
                MessageBox.Show("Nebyl nalezen obrázek:\r\n" + path, "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);

            FormWhatDoNext fwdn = new FormWhatDoNext("Zapojte dle obrázku ", "Zapojeno", "", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, path);
            fwdn.ShowDialog();
        }

        /// <summary>
        /// Uploads every file in the product's test project folder to the board's projects
        /// directory over SCP as root, with the first 9 characters of heslo. Any exception,
        /// including a failed transfer reported by Check, opens a dialog: button 1 repeats
        /// everything from the parameter lookup, and any other answer marks the step failed.
        /// </summary>
        private bool uploadSCP(TreeNode node)
        {
            while (true)
            {
                Writelog("začátek nahrávání SCP");

                try
                {
                    datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=73", "").Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.None);
                    // The path is fetched again from parameter 73 on each attempt, and "\*"
                    // selects all files in that folder.
                    string path = datafromserver[0] + "\\*";
                    WinSCP.SessionOptions sessionOptions = new WinSCP.SessionOptions
                    {
                        Protocol = WinSCP.Protocol.Scp,
                        HostName = findsetting.FindValueOf("BoardIP"),
                        PortNumber = 22
                    };

                    sessionOptions.UserName = "root";
                    // If heslo is shorter than 9 characters, Substring throws inside the try and
                    // the retry dialog appears.
                    sessionOptions.Password = heslo.Substring(0, 9);
                    sessionOptions.GiveUpSecurityAndAcceptAnySshHostKey = true;

                    using (WinSCP.Session session = new WinSCP.Session())
                    {
                        session.Open(sessionOptions);
                        WinSCP.TransferOptions winscpTransferOptions = new WinSCP.TransferOptions();
                        winscpTransferOptions.TransferMode = WinSCP.TransferMode.Binary;
                        System.Threading.Thread.Sleep(5000);
                        // The final false keeps the local files after upload; binary mode sends
                        // them byte for byte.
                        WinSCP.TransferOperationResult transferOperationResult = session.PutFiles(path, "/var/SoftPLCProjects/", false, winscpTransferOptions);
                        System.Threading.Thread.Sleep(5000);
                        // Check throws when any transfer failed, which sends control to the catch
                        // and its retry dialog.
                        transferOperationResult.Check();
                        System.Threading.Thread.Sleep(5000);

                        foreach (WinSCP.TransferEventArgs transfer in transferOperationResult.Transfers)
                            Writelog("Upload of " + transfer.FileName + " succeeded\r\n");
                    }
                }
                catch (Exception ex)
                {
                    FormWhatDoNext fwdn = new FormWhatDoNext("error: Nepodařilo se nakopírovat projekt:\r\n" + ex, "opakovat", "", "ukončit", "", Color.Salmon, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                    fwdn.ShowDialog();

                    // The answer is read from FormStart.returnvalue after the dialog closes.
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            continue;
                        default:
                            goto uploadFailed;
                    }
                }

                break;
            }

            Writelog("Proběhlo nahrání projektu.");
            Writeprotocol("SCP", "Upload SCP", "OK");
            node.BackColor = Color.LightGreen;
            node.Checked = false;
            return true;

        uploadFailed:
            Writeprotocol("SCP", "Upload SCP", "ERROR");
            node.BackColor = Color.Red;
            node.Checked = false;
            ShowError("Nepodařilo se nahrát projekt.");
            return false;
        }

        /// <summary>
        /// Reads the product's firmware list, whose first line is a header. It fills one
        /// FormStart.FW row per remaining line and collects the ids of rows whose field 4 is "U1"
        /// into FWID. A reply without data lines calls ShowError.
        /// </summary>
        private bool FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[2] { "\r\n", "\n" }, StringSplitOptions.None);

            // Length 1 means only the header, or an empty reply, came back.
            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";
                FWID = "";
                int index1 = 0;
                // Rows are sized to the lines after the header; a blank line is skipped but still
                // counted, so its row stays null.
                FormStart.FW = new string[datafromserver.Length - 1, 6];

                foreach (string str in datafromserver)
                {
                    if (str != "")
                    {
                        rozdelenaradka = str.Split(new char[1] { ';' });
                        FormStart.FW[index1, 0] = rozdelenaradka[4];
                        FormStart.FW[index1, 1] = rozdelenaradka[3];
                        FormStart.FW[index1, 2] = rozdelenaradka[2].Replace("/", "\\");
                        FormStart.FW[index1, 3] = rozdelenaradka[0];
                        FormStart.FW[index1, 4] = rozdelenaradka[6];
                        FormStart.FW[index1, 5] = rozdelenaradka[5];

                        // Two "U1" rows with ids 17 and 23 give FWID "17,23,".
                        if (rozdelenaradka[4].Equals("U1"))
                            FWID = FWID + rozdelenaradka[0] + ",";

                        Writelog("Nalezený FW #" + index1.ToString() + ": " + rozdelenaradka[2].Replace(" / ", "\\"));
                        ++index1;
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
        /// Powers the board and opens the console, waits up to 480 s for the boot banner, then
        /// interrupts the boot and erases the flash range from the boot-loader prompt. The node
        /// turns green only when the erase confirmation is seen.
        /// </summary>
        private void EraseFlash(TreeNode node)
        {
            // The supply must be on before the boot banner can appear.
            RIGOL_DB832A.CH1_Set_ON();
            Spustkonzoli();
            // The 480 000 ms read timeout equals the 480 polls that ReadTo waits for the banner.
            ConsolePort.ReadTimeout = 480000;
            ReadTo(ConsolePort, "Normal Boot", 480);
            // Sent twice, 500 ms apart, right after the banner, before the boot continues past the
            // point where it can be interrupted.
            WriteToConsole(ConsolePort, ctrl_char.ToString());
            System.Threading.Thread.Sleep(500);
            WriteToConsole(ConsolePort, ctrl_char.ToString());
            ReadTo(ConsolePort, "<INTERRUPT>", 10);
            WriteToConsole(ConsolePort, "sf probe\n");
            ReadTo(ConsolePort, "SF:", 10);
            // The erase can take minutes, hence the 300-poll wait below.
            WriteToConsole(ConsolePort, "sf erase 0x80000 0x7F80000\n");

            // ReadTo returns "" on timeout or after an earlier error, so either case turns the
            // node red.
            if (ReadTo(ConsolePort, "Erased: OK", 300) != "")
                node.BackColor = Color.LightGreen;
            else
                node.BackColor = Color.Red;

            node.Checked = false;
        }

        /// <summary>
        /// Continues at the boot-loader prompt left by EraseFlash. It sets the network variables,
        /// loads the root filesystem image from the server, writes it into a UBI volume, saves the
        /// device-tree and boot-delay settings, then power-cycles for 3 s and waits up to 150 s for
        /// the login prompt.
        /// </summary>
        private void BootFromServer(TreeNode node)
        {
            WriteToConsole(ConsolePort, "sf probe\n");
            ReadTo(ConsolePort, "SF:", 10);
            WriteToConsole(ConsolePort, "setenv serverip 192.168.150.244\n");
            WriteToConsole(ConsolePort, "setenv ipaddr 192.168.1.159\n");
            WriteToConsole(ConsolePort, "setenv netmask 255.255.254.0\n");
            WriteToConsole(ConsolePort, "setenv gatewayip 192.168.1.1\n");
            WriteToConsole(ConsolePort, "setenv ethaddr_array '0x00,0x30,0x56,0x00,0xde,0xe2'\n");
            WriteToConsole(ConsolePort, "setenv ethaddr '00:30:56:00:de:e2'\n");
            System.Threading.Thread.Sleep(500);
            // The downloaded image's address and size are left in the fileaddr and filesize
            // variables used by the ubi write below.
            WriteToConsole(ConsolePort, "dhcp ${serverip}:rootfs-sc145_softplc.ubifs\n");
            ReadTo(ConsolePort, "Bytes transferred", 120);
            WriteToConsole(ConsolePort, "ubi part filesystem\n");
            ReadTo(ConsolePort, "=>", 10);
            WriteToConsole(ConsolePort, "ubi create rootfs\n");
            ReadTo(ConsolePort, "Creating dynamic volume rootfs of size", 20);
            // The write needs the volume created just before; the waits between commands keep each
            // command from being sent before the previous prompt.
            WriteToConsole(ConsolePort, "ubi write ${fileaddr} rootfs ${filesize}\n");
            ReadTo(ConsolePort, "bytes written", 80);

            if (komunikaceRS232 == 0)
            {
                WriteToConsole(ConsolePort, "setenv fdtfile caldelio-imx-320.dtb\n");
                WriteToConsole(ConsolePort, "setenv bootdelay 2\n");
                WriteToConsole(ConsolePort, "save\n");
                ReadTo(ConsolePort, "SPI flash...done", 600);
            }
            else
            {
                WriteToConsole(ConsolePort, "setenv fdtfile caldelio-imx-320.dtb\n");
                WriteToConsole(ConsolePort, "setenv bootdelay 2\n");
                WriteToConsole(ConsolePort, "save\n");
                ReadTo(ConsolePort, "SPI flash...done", 600);
            }

            // The 3-second power-off makes the board boot from the freshly written flash.
            RIGOL_DB832A.CH1_Set_OFF();
            System.Threading.Thread.Sleep(3000);
            RIGOL_DB832A.CH1_Set_ON();

            if (ReadTo(ConsolePort, "localhost login:", 150) != "")
                node.BackColor = Color.LightGreen;
            else
                node.BackColor = Color.Red;

            node.Checked = false;
        }

        /// <summary>
        /// Starts cmd to clear the PC's ARP cache and does not wait for it; the node turns green
        /// whatever the command's outcome.
        /// </summary>
        private void CleanARP(TreeNode node)
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            System.Diagnostics.ProcessStartInfo processStartInfo = new System.Diagnostics.ProcessStartInfo();
            processStartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
            processStartInfo.FileName = "cmd.exe";
            processStartInfo.Arguments = "/C arp -d";
            process.StartInfo = processStartInfo;
            // The process object is not kept, so its exit is never checked.
            process.Start();
            node.Checked = false;
            node.BackColor = Color.LightGreen;
        }

        /// <summary>
        /// Logs in as root on the console and walks the board's text menus: option 1 sets the new
        /// password twice, then the runtime configuration is answered prompt by prompt and the LCD
        /// menu is enabled with backlight and contrast values. Each answer goes out after ReadTo
        /// has found the preceding prompt; after an error nothing is sent.
        /// </summary>
        private void ConfigStartProject(TreeNode node)
        {
            // Right after BootFromServer the console is at the login prompt, so "root" is the user
            // name.
            WriteToConsole(ConsolePort, "root\n");
            ReadTo(ConsolePort, "Select:", 10);
            WriteToConsole(ConsolePort, "1");
            ReadTo(ConsolePort, "?", 60);
            WriteToConsole(ConsolePort, "1");
            WriteToConsole(ConsolePort, "a");
            WriteToConsole(ConsolePort, "a");
            WriteToConsole(ConsolePort, "\n");
            // The password is typed twice, at the new and retype prompts.
            ReadTo(ConsolePort, "New password", 10);
            WriteToConsole(ConsolePort, heslo + "\n");
            ReadTo(ConsolePort, "Retype password", 10);
            WriteToConsole(ConsolePort, heslo + "\n");
            ReadTo(ConsolePort, "Select:", 10);
            WriteToConsole(ConsolePort, "2");
            ReadTo(ConsolePort, "Autostart SoftPLC RT", 10);
            WriteToConsole(ConsolePort, "n");
            ReadTo(ConsolePort, "Edit soft_plc.config", 10);
            WriteToConsole(ConsolePort, "a");
            ReadTo(ConsolePort, "lista", 10);
            WriteToConsole(ConsolePort, "lista\n");
            ReadTo(ConsolePort, "Change RT connection details", 10);
            WriteToConsole(ConsolePort, "n");
            ReadTo(ConsolePort, "Change RT performance values", 10);
            WriteToConsole(ConsolePort, "n");
            ReadTo(ConsolePort, "Change RT Proxy settings", 10);
            WriteToConsole(ConsolePort, "n");
            ReadTo(ConsolePort, "Change RT RcWare DB settings", 10);
            WriteToConsole(ConsolePort, "n");
            ReadTo(ConsolePort, "Make additional changes to soft_plc.config by hand", 10);
            WriteToConsole(ConsolePort, "n");
            ReadTo(ConsolePort, "Configure LCD menu", 10);
            WriteToConsole(ConsolePort, "a");
            ReadTo(ConsolePort, "Enable LCD menu", 10);
            WriteToConsole(ConsolePort, "a");
            ReadTo(ConsolePort, "Edit lcd_menu.config", 10);
            WriteToConsole(ConsolePort, "a");
            ReadTo(ConsolePort, "vyr_test", 10);
            WriteToConsole(ConsolePort, "vyr_test\n");
            ReadTo(ConsolePort, "Backlight timeout in seconds", 10);
            WriteToConsole(ConsolePort, "10\n");
            ReadTo(ConsolePort, "Entered value", 10);
            WriteToConsole(ConsolePort, "a");
            ReadTo(ConsolePort, "Contrast (0-63)", 10);
            WriteToConsole(ConsolePort, "13\n");
            ReadTo(ConsolePort, "Entered value", 10);
            WriteToConsole(ConsolePort, "a");
            ReadTo(ConsolePort, "lcd_menu.config by hand", 10);
            WriteToConsole(ConsolePort, "n");
            node.Checked = false;
            node.BackColor = Color.LightGreen;
        }

        /// <summary>
        /// Asks the operator to start the beeper test, stops the board's Modbus server from the
        /// console menu and asks whether the beeper works. Only the second dialog's answer is read:
        /// 1 passes, 2 fails through ShowError, and any other value leaves the node unchanged.
        /// </summary>
        private void TestBeep(TreeNode node)
        {
            FormWhatDoNext fwdn1 = new FormWhatDoNext("Test pípáku", "Spustit", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.LightGreen, "");
            fwdn1.ShowDialog();
            WriteToConsole(ConsolePort, "4");
            ReadTo(ConsolePort, "Stopping Modbus server", 100);
            FormWhatDoNext fwdn2 = new FormWhatDoNext("Pípák funguje?", "OK", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.LightGreen, "");
            fwdn2.ShowDialog();
            Application.DoEvents();

            // The first dialog's answer is overwritten by the second before this switch.
            switch (FormStart.returnvalue)
            {
                case 1:
                    Writelog("Potvrzení vše OK.");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                    break;
                case 2:
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    ShowError("Nefunkční pípák.");
                    break;
            }
        }

        /// <summary>
        /// Sets the board's system and hardware clock from the PC's local time, reboots, removes
        /// power for 8 s, and reboots again into the boot loader to write the MAC. After the reset
        /// it logs in with the new password and reads the date back. The node passes when the year,
        /// day and hour match the PC's time at the moment of the check.
        /// </summary>
        private void TestRTC(TreeNode node)
        {
            // Each field is zero-padded to two digits, e.g. day 5 becomes "05".
            if (DateTime.Now.Day < 10)
                datday = "0" + DateTime.Now.Day.ToString();
            else
                datday = DateTime.Now.Day.ToString() ?? "";

            if (DateTime.Now.Month < 10)
                datmon = "0" + DateTime.Now.Month.ToString();
            else
                datmon = DateTime.Now.Month.ToString() ?? "";

            if (DateTime.Now.Hour < 10)
                dathou = "0" + DateTime.Now.Hour.ToString();
            else
                dathou = DateTime.Now.Hour.ToString() ?? "";

            if (DateTime.Now.Minute < 10)
                datmin = "0" + DateTime.Now.Minute.ToString();
            else
                datmin = DateTime.Now.Minute.ToString() ?? "";

            if (DateTime.Now.Second < 10)
                datsec = "0" + DateTime.Now.Second.ToString();
            else
                datsec = DateTime.Now.Second.ToString() ?? "";

            // Builds date -s 'YYYY-MM-DD hh:mm:ss'; for 5 March 2024 at 09:07:03 that is date -s
            // '2024-03-05 09:07:03'.
            datumCas = "date -s '" + DateTime.Now.Year.ToString() + "-" + datmon + "-" + datday + " " + dathou + ":" + datmin + ":" + datsec + "'";
            Writelog("Zapisuji datum a čas: " + datumCas);
            WriteToConsole(ConsolePort, datumCas + "\r\n");
            ReadTo(ConsolePort, "localhost", 10);
            // hwclock --systohc copies the system time into the hardware clock, the one that must
            // survive the power cut below.
            WriteToConsole(ConsolePort, "hwclock --systohc\n");
            ReadTo(ConsolePort, "localhost", 10);
            WriteToConsole(ConsolePort, "reboot\n");
            // After reboot the board is caught at its boot banner before power is removed.
            ReadTo(ConsolePort, "Normal Boot", 20);
            // With 8 s without power, only the hardware clock can keep the time for the final
            // comparison.
            RIGOL_DB832A.CH1_Set_OFF();
            System.Threading.Thread.Sleep(8000);
            RIGOL_DB832A.CH1_Set_ON();
            ReadTo(ConsolePort, "Normal Boot", 10);
            WriteToConsole(ConsolePort, ctrl_char.ToString());
            System.Threading.Thread.Sleep(500);
            WriteToConsole(ConsolePort, ctrl_char.ToString());
            ReadTo(ConsolePort, "<INTERRUPT>", 10);
            // Reached at the boot-loader prompt after the interrupt; the MAC comes from the board
            // record or is newly assigned.
            mac = zjistiMac(DPSplcserialnumber);
            // A reply shorter than 12 characters calls ShowError, so the console writes below
            // become no-ops. Otherwise "AABBCCDDEEFF" becomes "AA:BB:CC:DD:EE:FF".
            if (mac.Length < 12)
                ShowError("Chyba při získání MAC adresy: " + mac);
            else
                macstring = mac.Substring(0, 2) + ":" + mac.Substring(2, 2) + ":" + mac.Substring(4, 2) + ":" + mac.Substring(6, 2) + ":" + mac.Substring(8, 2) + ":" + mac.Substring(10, 2);
            // The MAC is stored in the boot-loader environment and saved before the reset.
            WriteToConsole(ConsolePort, "setenv ethaddr '" + macstring + "'\n");
            WriteToConsole(ConsolePort, "save\n");
            System.Threading.Thread.Sleep(2000);
            WriteToConsole(ConsolePort, "reset\n");
            System.Threading.Thread.Sleep(10000);
            // Waits up to 150 polls for the login prompt after the reset.
            ReadTo(ConsolePort, "localhost login:", 150);
            System.Threading.Thread.Sleep(2000);
            WriteToConsole(ConsolePort, "root\n");
            ReadTo(ConsolePort, "Password:", 10);
            System.Threading.Thread.Sleep(2000);
            WriteToConsole(ConsolePort, heslo + "\n");
            Writelog("Přihlášení pomocí nového hesla.");
            ReadTo(ConsolePort, "Select:", 10);
            WriteToConsole(ConsolePort, "q");
            ReadTo(ConsolePort, "localhost", 10);
            WriteToConsole(ConsolePort, "date\n");
            // The date output is read up to "CE". ReadTo returns "Nalezen text: " plus everything
            // collected, and that whole string is what gets compared.
            string str1 = ReadTo(ConsolePort, "CE", 10);
            Writelog("Vyčteno RTC: " + str1);

            if (DateTime.Now.Day < 10)
                datday = "0" + DateTime.Now.Day.ToString();
            else
                datday = DateTime.Now.Day.ToString() ?? "";

            if (DateTime.Now.Month < 10)
                datmon = "0" + DateTime.Now.Month.ToString();
            else
                datmon = DateTime.Now.Month.ToString() ?? "";

            if (DateTime.Now.Hour < 10)
                dathou = "0" + DateTime.Now.Hour.ToString();
            else
                dathou = DateTime.Now.Hour.ToString() ?? "";

            if (DateTime.Now.Minute < 10)
                datmin = "0" + DateTime.Now.Minute.ToString();
            else
                datmin = DateTime.Now.Minute.ToString() ?? "";

            if (DateTime.Now.Second < 10)
                datsec = "0" + DateTime.Now.Second.ToString();
            else
                datsec = DateTime.Now.Second.ToString() ?? "";

            // Rebuilt only for the log line that follows.
            datumCas = DateTime.Now.Year.ToString() + "-" + datmon + "-" + datday + " " + dathou + ":" + datmin + ":" + datsec + "'";
            Writelog("Aktuální datum a čas: " + datumCas);

            // The output must contain the year, the day with or without its leading zero between
            // spaces, and the hour followed by ':'. On the 5th at 09 h, " 5 " or " 05 " and " 09:"
            // must appear, so a run that crosses an hour boundary after the read fails.
            if (str1.Contains(DateTime.Now.Year.ToString()) & (str1.Contains(" " + DateTime.Now.Day.ToString() + " ") | str1.Contains(" " + datday + " ")) & str1.Contains(" " + dathou + ":"))
            {
                node.Checked = false;
                node.BackColor = Color.LightGreen;
            }
            else
            {
                node.Checked = false;
                node.BackColor = Color.Red;
                ShowError("RTC error!");
            }
        }

        /// <summary>
        /// Answers the console menu for runtime settings: autostart and config editing are declined
        /// and the LCD menu is configured but not enabled. It then quits to the shell and deletes
        /// and recreates the projects directory that uploadSCP wrote into. The node is addressed by
        /// index 11 directly.
        /// </summary>
        private void ConfigRT(TreeNode node)
        {
            ReadTo(ConsolePort, "Select:", 100);
            WriteToConsole(ConsolePort, "2");
            ReadTo(ConsolePort, "Autostart SoftPLC RT", 10);
            WriteToConsole(ConsolePort, "n");
            ReadTo(ConsolePort, "Edit soft_plc.config", 10);
            WriteToConsole(ConsolePort, "n");
            ReadTo(ConsolePort, "Configure LCD menu", 10);
            // "y" configures the LCD menu and the next prompt's "n" leaves it disabled.
            WriteToConsole(ConsolePort, "y");
            ReadTo(ConsolePort, "Enable LCD menu", 10);
            WriteToConsole(ConsolePort, "n");
            ReadTo(ConsolePort, "Select:", 10);
            WriteToConsole(ConsolePort, "q");
            ReadTo(ConsolePort, "localhost", 10);
            // The delete and mkdir are sent back to back; the 5-second pause that follows lets
            // both commands finish before the next step.
            WriteToConsole(ConsolePort, "rm -rf /var/SoftPLCProjects\n");
            WriteToConsole(ConsolePort, "mkdir /var/SoftPLCProjects\n");
            System.Threading.Thread.Sleep(5000);
            treeView1.Nodes[11].Checked = false;
            treeView1.Nodes[11].BackColor = Color.LightGreen;
        }

        /// <summary>
        /// Offers a success label while printlabel is true. Button 1, or any answer other than 3,
        /// clears printlabel so later boards in this form are not asked again. Button 3 prints with
        /// the product number, password, serials and MAC.
        /// </summary>
        private void CreateLabel()
        {
            if (printlabel)
            {
                FormWhatDoNext fwdn = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                fwdn.ShowDialog();

                // The answer is read from FormStart.returnvalue after the dialog closes.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        printlabel = false;
                        break;
                    case 3:
                        string code = "Otestováno";
                        string name = "PN:" + FormStart.moduleID + "Heslo:" + heslo;
                        string id = "DPS SN:" + DPSmainserialnumber + "PLC SN:" + DPSplcserialnumber + "Display SN:" + DPSledserialnumber;
                        string otherInfo = FormStart.uzivatelJmeno;
                        string datum = DateTime.Now.ToString();
                        // mac must be at least 12 characters here or Substring throws.
                        // "AABBCCDDEEFF" gives "DDEEFF", the last six hex digits.
                        string kontrola2 = mac.Substring(6, 6).ToUpper();
                        string kontrola3 = "MAC " + mac.ToUpper();
                        string kontrola4 = "Tested";
                        string kopii = "1";
                        string labelname = FormStart.printerNAME;
                        new PrintLabelviamng().Print(code, name, id, otherInfo, datum, kontrola2, kontrola3, kontrola4, kopii, labelname);
                        printlabel = true;
                        break;
                    default:
                        printlabel = false;
                        break;
                }
            }
        }
    }
}
