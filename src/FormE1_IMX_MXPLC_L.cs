/*
 * Runs a production test of one PLC board set at a time. Start loops: it loads product parameters
 * from the server, connects the RIGOL power supply, scans the board serial numbers and calls Test,
 * which runs each step whose tree node is still checked, in the fixed node order. Most steps drive
 * the board's serial console on the static MasterPort through write_com_log and readto; they share
 * the static results gate and the buffer field, so one missed prompt turns every later console
 * write and wait into a no-op. ShowError records the first failure, sets error and unchecks every
 * node, so the remaining steps are skipped. EndTest always uploads the protocol, log and console
 * text and asks the operator how to continue.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;
using Modbus_Poll_CS;
using RIGOL;
using System.Linq;
using WinSCP;

namespace AutoTester3
{
    public partial class FormE1_IMX_MXPLC_L : Form
    {
        /// <summary>
        /// Set to true only by ShowError, which then ignores all later calls. Test resets it for
        /// each board. EndTest uses it to choose OK or ERROR and passes it along with every upload.
        /// Evidence registers firmware only while it is false.
        /// </summary>
        private bool error;
        /// <summary>
        /// Filled through ref by CH1_ReadPower in MinPowerTest, in watts, then compared against
        /// minprikon and prikon * 1.1.
        /// </summary>
        private double minpower;
        /// <summary>
        /// Holds the last min-power result line with an OK or BAD tag; MinPowerTest rewrites it on
        /// each run.
        /// </summary>
        private string MinPower;

        /// <summary>
        /// Serial number from the first QR dialog. The loop restarts when it is null, empty or
        /// "000000", and it is the first key EndTest uploads under.
        /// </summary>
        private string DPSmainserialnumber;
        private string DPSplcserialnumber;
        /// <summary>
        /// Asked for only when LCD_displej is true and never cleared otherwise, so on a board
        /// without a display it keeps the previous loop's value, or null on the first pass.
        /// </summary>
        private string DPSledserialnumber;

        /// <summary>
        /// Number of RS232 ports from product parameter 74, or 0. COM1 is tested when it is above 0
        /// and COM2 only when it equals 2; BootFromServer also picks its device tree file by
        /// whether it is 0.
        /// </summary>
        private int komunikaceRS232;
        /// <summary>
        /// Number of RS485 ports from parameter 75, or 0. COM4 is tested when it is above 0 and
        /// COM3 only when it equals 2, so a count of 1 tests COM4 alone.
        /// </summary>
        private int komunikaceRS485;
        /// <summary>
        /// True unless parameter 29 contains "bez displeje". It decides whether a third board is
        /// scanned, whether node 10 starts checked, and whether EndTest uploads under a third
        /// serial number.
        /// </summary>
        private bool LCD_displej;

        /// <summary>
        /// Parameter 73 with doubled backslashes collapsed to single ones. uploadSCP reads
        /// parameter 73 from the server again instead of using this field.
        /// </summary>
        private string TestovaciProjekt;
        /// <summary>
        /// Lower power bound in watts. MinPowerTest sets it to 3 on every pass before comparing.
        /// </summary>
        private double minprikon;
        /// <summary>
        /// Nominal power parsed from parameter 12. MinPowerTest accepts readings below prikon *
        /// 1.1, so with 0 (an empty parameter) no reading can pass.
        /// </summary>
        private double prikon;
        /// <summary>
        /// Board type ID that Vhodnadeska copies from the second field of the board info line once
        /// a match is found.
        /// </summary>
        private string DPSID;


        /// <summary>
        /// Shared scratch array of server response lines split on CRLF or LF. Many methods
        /// overwrite it, so its contents are valid only directly after the call that filled it.
        /// </summary>
        private string[] datafromserver;
        /// <summary>
        /// Shared scratch array of the fields of one semicolon-separated server line.
        /// </summary>
        private string[] rozdelenaradka;
        /// <summary>
        /// MAC in colon-separated pairs, built by TestRTC; the node 13 step waits for this exact
        /// text in the ifconfig output.
        /// </summary>
        private string macstring;
        /// <summary>
        /// Two-digit, zero-padded date and time parts that TestRTC rebuilds twice, once for the
        /// date -s command and once for the readback check.
        /// </summary>
        private string datday;
        private string datmon;
        private string dathou;
        private string datmin;
        private string datsec;

        /// <summary>
        /// TCP client for the PLC protocol, built with the shown numeric argument and two
        /// 120-second timeouts. setTime, resetFactory and WaitForState share it, so its connection
        /// and login state carry over between those calls.
        /// </summary>
        private SharkTcpClient client = new SharkTcpClient(508, TimeSpan.FromSeconds(120), TimeSpan.FromSeconds(120), default(ESG.Drivers.SscpParser.ProtocolParser.ChecksumType));
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        private FindSettings findsetting = new FindSettings();
        private SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Text that arrived after the last match in readto. The next readto or readTo2 starts its
        /// search from it, so a prompt that came in the same chunk as an earlier match is still
        /// found.
        /// </summary>
        private string buffer = "";
        /// <summary>
        /// Every character ever read from a port by readto and readTo2 in this form, never trimmed
        /// here. readTo2 writes it to the log on a timeout.
        /// </summary>
        private string Mainbuffer = "";
        /// <summary>
        /// Full text that the last readto call searched, whether or not it found its target.
        /// </summary>
        private string lastbalik = "";
        private RIGOL_DP8xx RIGOL_DB832A = new RIGOL_DP8xx();
        private Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();
        private ushort[] values = new ushort[1];
        /// <summary>
        /// Board password from ziskejheslo: nine characters with "\n" appended. uploadSCP takes
        /// only the first nine, and console steps send it as typed input.
        /// </summary>
        private string heslo = "";
        /// <summary>
        /// Sent as id_adresace when Evidence registers the firmware; nothing in this class changes
        /// it from "0".
        /// </summary>
        private string addressID = "0";

        /// <summary>
        /// Stays false once the operator declines the label prompt in Evidence, so the prompt is
        /// skipped for every later board handled by this form instance. Only choosing to print
        /// keeps it true.
        /// </summary>
        private bool printlabel = true;
        /// <summary>
        /// Static console port to the board under test, shared by all instances of this form.
        /// spustMaster opens it, readto and readTo2 close and reopen it after a timeout, and Test
        /// closes it before Evidence.
        /// </summary>
        public static SerialPort MasterPort = new SerialPort();
        /// <summary>
        /// Static gate for console I/O. readto, readTo2 and write_com_log do nothing while it is 0.
        /// A readto or readTo2 timeout sets it to 0, and Test resets it to 1 for each board, so
        /// after the first missed prompt every later console step of that run is skipped.
        /// </summary>
        public static int results = 1;

        /// <summary>
        /// Firmware ID from FindFWID for label "U1", set after a successful upload and sent by
        /// Evidence.
        /// </summary>
        private string uploadedFWID = "";
        /// <summary>
        /// Twelve hex characters from zjistiMac, cleared at the top of each loop. Evidence needs at
        /// least twelve characters here to build the label.
        /// </summary>
        private string mac = "";

        /// <summary>
        /// Ctrl+C character (code 3). It is sent twice, 500 ms apart, after the boot banner to stop
        /// autoboot and reach the bootloader prompt.
        /// </summary>
        private char ctrl_char = (char)3;
        /// <summary>
        /// PLC address passed to every SharkTcpClient call in this class.
        /// </summary>
        private byte plcAddr = 1;
        private string datumCas = "";

        private delegate void BarCodeEnd();

        public enum UPLCInternalBusDriverCommand : byte
        {
            Range = 1,
            CalibrateOffset = 2,
            CalibrateSpan = 3,
            UseRangesFromWeb = 4,
            ReadAI = 5
        }



        /// <summary>
        /// Only builds the controls; the test loop starts from the Load handler, not here.
        /// </summary>
        public FormE1_IMX_MXPLC_L()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Start runs its whole loop synchronously inside Load, so the window stays responsive only
        /// through the Application.DoEvents calls in Writelog, Writeprotocol and readto.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {            
            Start();
        }

        /// <summary>
        /// Releases the Modbus helper when the window closes; MasterPort is static and is not
        /// closed here.
        /// </summary>
        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            
            MODBUS.Close();
        }                

        /// <summary>
        /// One loop pass per board set. It scans the boards, runs Test and then acts on the button
        /// chosen in EndTest's final dialog. Bad scans restart the pass from the top, which reloads
        /// parameters and reconnects the supply.
        /// </summary>
        private void Start()
        {
            while (true)
            {
                // Hides the previous OK/ERROR result and clears the console view and the MAC for
                // the next board.
                BtInfo.Visible = false;
                tBkonzole.Text = "";
                mac = "";
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                // Must run before the scans: it resets every node to checked and grey and sets
                // LCD_displej, which decides whether the third board is requested.
                FindPeriferie(FormStart.moduleID);
                Text = FormStart.moduleNAME;
                findpic.FIND("automat", splitContainer5.Panel2, Name);
                if (FormStart.reclamationmode)
                    MessageBox.Show("Modul musí být testován na poslední aktivní PN včetně polotovaru!");
                // Connects with the IP and port from settings; StartTestRigol then pings the same
                // IP until it answers and connects again on port 5555.
                RIGOL_DB832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")), ShowError);
                Thread.Sleep(500);
                StartTestRigol();
                // Leaves the supply output off while the operator handles the boards.
                RIGOL_DB832A.CH1_Set_OFF();

                // Cleared first so that closing the dialog without a scan leaves null, which the
                // check below rejects.
                FormStart.qrcode = null;
                var f = new FormQRCode("Načti základní DPS");
                f.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                // The padding affects only the protocol text; for example "123" is logged as
                // "000123", while the check below uses the raw scan.
                Writeprotocol("AUT", "Set mainboard serial code: " + (DPSmainserialnumber ?? "").PadLeft(6, '0'), "OK");
                // An empty, null or "000000" scan restarts the loop from the top; null is compared
                // by reference, so no exception occurs.
                if ((DPSmainserialnumber == "") | (DPSmainserialnumber == null) | (DPSmainserialnumber == "000000"))
                {
                    Writelog("Načtena deska: " + DPSmainserialnumber);
                    continue;
                }

                FormStart.qrcode = null;
                f = new FormQRCode("Načti procesorovou DPS");
                f.ShowDialog();
                DPSplcserialnumber = FormStart.qrcode;
                Writeprotocol("AUT", "Set plcboard serial code: " + (DPSplcserialnumber ?? "").PadLeft(6, '0'), "OK");
                if ((DPSplcserialnumber == "") | (DPSplcserialnumber == null) | (DPSplcserialnumber == "000000"))
                {
                    Writelog("Načtena deska: " + DPSplcserialnumber);
                    continue;
                }

                // The display board is scanned and checked only for products that have a display.
                if (LCD_displej == true)
                {
                    FormStart.qrcode = null;
                    f = new FormQRCode("Načti desku s displejem nebo ledkami.");
                    f.ShowDialog();
                    DPSledserialnumber = FormStart.qrcode;
                    Writeprotocol("AUT", "Set board with led or display: " + (DPSledserialnumber ?? "").PadLeft(6, '0'), "OK");
                    if ((DPSledserialnumber == "") | (DPSledserialnumber == null) | (DPSledserialnumber == "000000"))
                    {
                        Writelog("Načtena deska: " + DPSledserialnumber);
                        continue;
                    }
                }
                Test();

                // FormStart.returnvalue comes from the last dialog shown, normally EndTest's final
                // one. Only 1 starts another pass; every other value, including after Close(),
                // leaves the loop through the break.
                if (FormStart.returnvalue == 1) continue;//ret 1= opakovat
                if (FormStart.returnvalue == 2) { FormStart.work = "mechanical"; Close(); }//ret 2= zmačkáno ukončit a pustí se další okno
                if (FormStart.returnvalue == 3) { FormStart.work = ""; Close(); }//ret 3= zmačkáno ukončit okno
                if (FormStart.returnvalue == 4) FormStart.work = "";//ret 4= zmačkáno nic, neěám zmu pokraČOVAT.
                break;
            }
        }

        /// <summary>
        /// Runs the steps for one board set in tree order. Each step is guarded by its node's
        /// Checked flag, and ShowError unchecks all nodes, so the first error skips everything
        /// after it, including Evidence and stickLabel. EndTest runs in every case.
        /// </summary>
        private void Test()
        {
                        
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            // Clears the previous board's failure so that ShowError reacts again and console I/O
            // works again.
            error = false;
            results = 1;

            // Rejects the run when any two serials match; the operator | evaluates all three
            // comparisons. When no display board is scanned, DPSledserialnumber may still hold an
            // earlier board's value.
            if (DPSmainserialnumber == DPSplcserialnumber | DPSledserialnumber == DPSplcserialnumber | DPSledserialnumber == DPSmainserialnumber)
            {
                ShowError("Byly načteny stejné DPS !");
            }
            else if (!Vhodnadeska(FormStart.moduleID, DPSplcserialnumber))//kontroluji zda je deska procesorová vhodná pro to, co jí načetli
            {
                ShowError("Načtena nevhodná procesorová deska nebo nemá MAC.  sn: " + DPSplcserialnumber);
            }
            else
            {
                Zapojeni();

                // Must run before the upload, console configuration and RTC steps, which all send
                // heslo to the board.
                ziskejheslo();

                // Node indices follow the designer order: 0 min power, 1 erase, 2 boot, 3 ARP, 4
                // upload, 5 configure, 6–9 COM1–COM4, 10 LED, 11 RT, 12 RTC, 13 MAC, 14 protocol,
                // 15 label.
                if (treeView1.Nodes[0].Checked == true)
                {
                    MinPowerTest(treeView1.Nodes[0]);//1.
                    Application.DoEvents();

                }

                if (treeView1.Nodes[1].Checked == true)
                {
                    // Switches the supply on and opens MasterPort; every later console step
                    // depends on that port being open.
                    EraseFlash(treeView1.Nodes[1]);//2.

                }

                if (treeView1.Nodes[2].Checked == true)
                {
                    // Continues at the bootloader prompt that EraseFlash left.
                    BootFromServer(treeView1.Nodes[2]);//3.
                    
                }

                

               if (treeView1.Nodes[3].Checked == true)
                {
                    CleanARP(treeView1.Nodes[3]);//4. done
                }

                if (treeView1.Nodes[4].Checked == true)
                {
                    uploadSCP(treeView1.Nodes[4]); //5.
                    
                }

                if (treeView1.Nodes[5].Checked == true)
                {
                    ConfigStartProject(treeView1.Nodes[5]);//6
                }

                if (treeView1.Nodes[6].Checked == true)
                {
                    // Before the COM1 test, waits for the menu prompt, sends "4" and waits for the
                    // Modbus server stop message, then sends "3" and waits for the start message,
                    // with pauses between. If any of these waits times out, the following console
                    // steps are skipped by the results gate.
                    readto(MasterPort, "Select:", 10);//7
                    Thread.Sleep(1000);
                    write_com_log(MasterPort, "4");
                    readto(MasterPort, "Stopping Modbus server", 100);
                    Thread.Sleep(1000);
                    readto(MasterPort, "Select:", 10);
                    Thread.Sleep(1000);
                    write_com_log(MasterPort, "3");
                    readto(MasterPort, "Starting Modbus server", 100);
                    // Five seconds pass after the start message before the COM1 exchange begins.
                    Thread.Sleep(5000);
                    Application.DoEvents();
                    testCOMU_232_com1(treeView1.Nodes[6]);
                    Application.DoEvents();
                }

                if (treeView1.Nodes[7].Checked == true)
                {
                    testCOMU_232_com2(treeView1.Nodes[7]);
                    Application.DoEvents();
                }

                if (treeView1.Nodes[8].Checked == true)
                {
                    testCOMU_485_com3(treeView1.Nodes[8]);
                    Application.DoEvents();
                }

                if (treeView1.Nodes[9].Checked == true)
                {
                    testCOMU_485_com4(treeView1.Nodes[9]);
                    Application.DoEvents();
                }

                if (treeView1.Nodes[10].Checked == true)
                {
                    TestLED(treeView1.Nodes[10]);
                }

                if (treeView1.Nodes[11].Checked == true)
                {
                    ConfigRT(treeView1.Nodes[11]);
                }

                if (treeView1.Nodes[12].Checked == true)
                {
                    TestRTC(treeView1.Nodes[12]);
                }

                if (treeView1.Nodes[13].Checked == true)
                {
                    // Checks the MAC written in TestRTC by waiting up to about 10 s for its colon
                    // form in the ifconfig output. The node turns green whatever readto returns; a
                    // timeout shows up through ShowError inside readto.
                    write_com_log(MasterPort, "ifconfig\n");                    
                    readto(MasterPort, macstring, 10);
                    treeView1.Nodes[13].Checked = false;
                    treeView1.Nodes[13].BackColor = Color.LightGreen;
                }

                
                // The console port closes and the supply turns off before the server registration
                // and label steps.
                MasterPort.Close();
                RIGOL_DB832A.CH1_Set_OFF();// zkousim jestli zlobi rs232

                if (treeView1.Nodes[14].Checked == true)
                {
                    Evidence(FormStart.moduleID);
                    Application.DoEvents();
                }

                if (treeView1.Nodes[15].Checked == true)
                {
                    stickLabel();
                    Application.DoEvents();
                }
            }
            // Runs on every path, including rejected scans, so protocol and log are always
            // uploaded.
            EndTest();

            Application.DoEvents();
        }
      
        /// <summary>
        /// Powers the board at 24 V with a 1 A limit, waits 6 s and reads the power on channel 1. A
        /// reading below 3 W asks the operator whether the supply is connected: button 1 accepts
        /// the reading, anything else repeats the measurement. Only a reading strictly between 3 W
        /// and prikon * 1.1 passes.
        /// </summary>
        private bool MinPowerTest(TreeNode node)
        {
            while (true)
            {
                string idn;
                // The identification string is read but not used.
                RIGOL_DB832A.GetIDN(out idn);
                RIGOL_DB832A.CH1_Set_OFF();

                RIGOL_DB832A.CH1_SetCurrent(1);
                RIGOL_DB832A.CH1_SetVoltage(24);

                Thread.Sleep(500);
                RIGOL_DB832A.CH1_Set_ON();
                Writelog("Power source mode:CH1,24V,1A,ON");

                // Six seconds elapse after switching on before the power reading.
                Thread.Sleep(6000);
                RIGOL_DB832A.CH1_ReadPower(ref minpower);

                Thread.Sleep(100);
                RIGOL_DB832A.CH1_Set_OFF();
                minprikon = 3;

                // Only readings below the lower bound trigger the dialog; a reading of exactly 3
                // goes straight to the range check and fails there.
                if (minpower < minprikon)
                {
                    FormWhatDoNext f = new FormWhatDoNext("Malý příkon zařízení, Je připojen zdroj?", "ANO - plc je napájeno.", "Není - opakovat test.", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                    f.ShowDialog();
                    switch (FormStart.returnvalue)//1-ano, kladna odpoved, jinak opakovat test
                    {
                        case 1:
                            Writelog("Uživatel potvrdil ze je pripojen zdroj.");
                            break;

                        default:
                            continue;
                    }
                }
                break;
            }

            // Example: prikon 5 gives an upper bound of 5.5, so 4.2 W passes while 5.6 W and 3.0 W
            // fail. A reading the operator accepted in the dialog still fails here, because it is
            // below 3. The operator & evaluates both sides.
            if ((minpower > minprikon) & (minpower < (prikon * 1.1)))
            {

                Writelog("Min power(24V DC):  " + minpower + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + minpower + "W", "OK");

                MinPower = "Min power (24V DC):  " + minpower + "W \t\t\t\t|OK|";
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                RIGOL_DB832A.CH1_Set_OFF();
                Thread.Sleep(1000);
                return true;
            }
            else
            {
                Writelog("Min power(24V DC):  " + minpower + "W, není v rozsahu od " + minprikon + "W do " + (prikon * 1.1) + "W (prikon + 10%)");
                Writeprotocol("PWR", "Min power (24V DC): " + minpower + "W", "ERROR");
                MinPower = "Min power (24V DC):  " + minpower + "W \t\t\t\t|BAD|";
                // ShowError comes before the red colour; it unchecks every node, so Test skips the
                // remaining steps.
                ShowError("Min power (24V DC):  " + minpower + "W \t\t|BAD|");
                node.Checked = false;
                node.BackColor = Color.Red;
                return false;
            }
        }

        /// <summary>
        /// Returns the board's MAC as the server stores it. The info query's second line holds the
        /// board's semicolon fields; when there are exactly eight and the eighth is non-empty, the
        /// text before the first '~' is taken. Example: "…;a1b2c3d4e5f6~x" gives "a1b2c3d4e5f6".
        /// Otherwise the server is asked to allocate one, and its raw reply is returned.
        /// </summary>
        private string zjistiMac(string SNdeskaSmac)
        { 
            string[] komp; string retez1 = "";

            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SNdeskaSmac, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[1].Split(new[] { ';' });

            if(rozdelenaradka.Length == 8)
            {
                if(rozdelenaradka[7] != "")
                {
                    komp = rozdelenaradka[7].Split(new[] { '~' });
                    retez1 = komp[0];
                    Writelog("DPS: " + SNdeskaSmac + " Již obsahuje MAC adresu: " + retez1);
                    return retez1;
                }
            }

            if(retez1 == "")
            {
                string adr = "galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + SNdeskaSmac + "&id_vyrobku=" + FormStart.moduleID;
                // The reply is returned unchecked; TestRTC rejects anything shorter than twelve
                // characters.
                retez1 = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + SNdeskaSmac + "&id_vyrobku=" + FormStart.moduleID, "");
                Writelog(" Pro DPS: " + SNdeskaSmac + " byla vygenerována nová mac adresa: " + retez1);
                return retez1;
            }           
            return "ERROR";
        }

        /// <summary>
        /// COM1 passes only when testcom returns 1. Each port's exchange has its own reply code, so
        /// a cable plugged into another port returns that port's number and is reported as
        /// miswired; for example, 2 here means the COM1 lead reached COM2. Failed attempts repeat
        /// while the operator chooses button 1.
        /// </summary>
        private int testCOMU_232_com1(TreeNode node)
        {
            if (komunikaceRS232 > 0)
            {
                int i = 0;
                bool ok = false;
                while (true)
                {
                    // testcom opens the PC port named by setting par_com1 and returns 1–4 for the
                    // signature it saw, or 5 for no answer or a failed open.
                    i = testcom(1, findsetting.FindValueOf("par_com1"));
                    string vtext = "Stav komunikace: ";

                    switch (i)
                    {
                        case 0:
                            vtext = vtext + "\r\n\r\nCOM1 - netestován ";
                            break;

                        case 1:
                            vtext = vtext + "COM1 - OK";
                            break;

                        case 2:
                            vtext = vtext + "\r\n\r\nkabel COM1 je špatně zapojen ";
                            break;

                        case 3:
                            vtext = vtext + "\r\n\r\nkabel COM1 je špatně zapojen ";
                            break;

                        case 4:
                            vtext = vtext + "\r\n\r\nkabel COM1 je špatně zapojen ";
                            break;

                        case 5:
                            vtext = vtext + "\r\n\r\nCOM1 - nemá připojen kabel nebo NEKOMUNIKUJE ";
                            break;
                        default:
                            break;
                    }

                    Writelog(vtext);
                    vtext = vtext + "\r\n\r\n Otestovat Znovu ? ";

                    // A pass leaves the loop before the dialog, so the operator is asked only
                    // after a failure.
                    if (i == 1) { ok = true; break; }

                    FormWhatDoNext formnakopilplc = new FormWhatDoNext(vtext, "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                    formnakopilplc.ShowDialog();
                    if (FormStart.returnvalue != 1) break;
                }

                if (!ok)
                {
                    Writelog("Test COM1 - ERROR");
                    Writeprotocol("Co1", "COM 1", "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("COM1 nefunguje.");
                    return 0;//výsledrk 0 je chybný formát
                }

                Writelog("Test COM1 - OK");
                Writeprotocol("Co1", "COM 1", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return 1;//výsledek 1 je spravný data
            }
            else
            {
                Writelog("Test COM1 - neosazen");
                Writeprotocol("Co1", "COM 1 - ", "--");
                node.Checked = false;
                return 1;
            }
        }

        /// <summary>
        /// Same scheme as COM1, but it runs only when the product has two RS232 ports, and it
        /// passes only on code 2.
        /// </summary>
        private int testCOMU_232_com2(TreeNode node)
        {
            
            if (komunikaceRS232 == 2)
            {
                int i = 0;
                bool ok = false;
                bool opakovat = true;
                while (opakovat)
                {
                    i = testcom(2, findsetting.FindValueOf("par_com2"));
                    string vtext = "Stav komunikace: ";

                    switch (i)
                    {
                        case 0:
                            vtext = vtext + "\r\nCOM2 - netestován";
                            break;

                        case 1:
                            vtext = vtext + "kabel COM2 je špatně zapojen";
                            break;
                           
                        case 2:
                            vtext = vtext + "COM2 - OK";
                            break;

                        case 3:
                            vtext = vtext + "kabel COM2 je špatně zapojen";
                            break;
                            
                        case 4:
                            vtext = vtext + "kabel COM2 je špatně zapojen";
                            break;

                        case 5:
                            vtext = vtext + "COM2 - nemá připojen kabel nebo NEKOMUNIKUJE";
                            break;
                        default:
                            break;
                    }

                    Writelog(vtext);
                    vtext = vtext + "\r\n\r\n Otestovat Znovu ? ";

                    // Only code 2 counts for this port.
                    if (i == 2) { ok = true; break; }

                    FormWhatDoNext formnakopilplc = new FormWhatDoNext(vtext, "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                    formnakopilplc.ShowDialog();
                    if (FormStart.returnvalue != 1) break;

                    // After a retry, these two loops write their connection and login log lines
                    // before testcom runs again.
                    while (true)
                    {
                        try
                        {
                            Writelog("Proběhlo připojení plc.");
                            break;
                        }
                        catch
                        {
                            Writelog("Neproběhlo připojení plc.");
                            formnakopilplc = new FormWhatDoNext("error: Nepodařilo se připojit plc.", "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                            formnakopilplc.ShowDialog();
                            if (FormStart.returnvalue != 1) { opakovat = false; break; }
                        }
                    }
                    while (opakovat)
                    {
                        try
                        {
                            Writelog("Proběhlo přihlášení plc.");
                            break;
                        }
                        catch
                        {
                            Writelog("Neproběhlo přihlášení plc.");
                            formnakopilplc = new FormWhatDoNext("error: Nepodařilo se přihlásit k plc.", "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                            formnakopilplc.ShowDialog();
                            if (FormStart.returnvalue != 1) { opakovat = false; break; }
                        }
                    }
                }

                if (!ok)
                {
                    Writelog("Test COM2 - ERROR");
                    Writeprotocol("Co2", "COM 2", "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("COM2 nefunguje.");
                    return 0;//výsledrk 0 je chybný formát
                }

                Writelog("Test COM2 - OK");
                Writeprotocol("Co2", "COM 2", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return 1;//výsledek 1 je spravný data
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
        /// Runs only with two RS485 ports and passes only on code 3; a single RS485 port is covered
        /// by the COM4 test alone.
        /// </summary>
        private int testCOMU_485_com3(TreeNode node)
        {
            if (komunikaceRS485 == 2)
            {
                int i = 0;
                bool ok = false;
                bool opakovat = true;
                while (opakovat)
                {
                    i = testcom(3, findsetting.FindValueOf("par_com3"));
                    string vtext = "Stav komunikace: ";

                    switch (i)
                    {
                        case 0:
                            vtext = vtext + "COM3 - netestován\r\n";
                            break;

                        case 1:
                            vtext = vtext + "kabel COM3 je špatně zapojen";
                            break;

                        case 2:
                            vtext = vtext + "kabel COM3 je špatně zapojen";
                            break;

                        case 3:
                            vtext = vtext + "COM3 - OK\r\n";
                            break;

                        case 4:
                            vtext = vtext + "kabel COM3 je špatně zapojen";
                            break;

                        case 5:
                            vtext = vtext + "COM3 - nemá připojen kabel nebo NEKOMUNIKUJE";
                            break;

                    }

                    Writelog(vtext);
                    vtext = vtext + "\r\n\n Otestovat Znovu ? ";

                    // Only code 3 counts for this port.
                    if (i == 3) { ok = true; break; }

                    FormWhatDoNext formnakopilplc = new FormWhatDoNext(vtext, "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                    formnakopilplc.ShowDialog();
                    if (FormStart.returnvalue != 1) break;

                    while (true)
                    {
                        try
                        {
                            Writelog("Proběhlo připojení plc.");
                            break;
                        }
                        catch
                        {
                            Writelog("Neproběhlo připojení plc.");
                            formnakopilplc = new FormWhatDoNext("error: Nepodařilo se připojit plc.", "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                            formnakopilplc.ShowDialog();
                            if (FormStart.returnvalue != 1) { opakovat = false; break; }
                        }
                    }
                    while (opakovat)
                    {
                        try
                        {
                            Writelog("Proběhlo přihlášení plc.");
                            break;
                        }
                        catch
                        {
                            Writelog("Neproběhlo přihlášení plc.");
                            formnakopilplc = new FormWhatDoNext("error: Nepodařilo se přihlásit k plc.", "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                            formnakopilplc.ShowDialog();
                            if (FormStart.returnvalue != 1) { opakovat = false; break; }
                        }
                    }
                }

                if (!ok)
                {
                    Writelog("Test COM3 - ERROR");
                    Writeprotocol("Co3", "COM 3", "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("COM3 nefunguje.");
                    return 0;//výsledek 0 je chybný formát
                }

                Writelog("Test COM3 - OK");
                Writeprotocol("Co3", "COM 3", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return 1;//výsledek 1 je spravný data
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
        /// Runs whenever the product has any RS485 port and passes only on code 4.
        /// </summary>
        private int testCOMU_485_com4(TreeNode node)
        {

            if (komunikaceRS485 > 0)
            {
                int i = 0;
                bool ok = false;
                bool opakovat = true;
                while (opakovat)
                {
                    i = testcom(4, findsetting.FindValueOf("par_com4"));
                    string vtext = "Stav komunikace: ";

                    switch (i)
                    {
                        case 0:
                            vtext = vtext + "COM4 - netestován";
                            break;

                        case 1:
                            vtext = vtext + "kabel COM4 je špatně zapojen";
                            break;

                        case 2:
                            vtext = vtext + "kabel COM4 je špatně zapojen";
                            break;

                        case 3:
                            vtext = vtext + "kabel COM4 je špatně zapojen";
                            break;

                        case 4:
                            vtext = vtext + "COM4 - OK";
                            break;

                        case 5:
                            vtext = vtext + "COM4 - nemá připojen kabel nebo NEKOMUNIKUJE";
                            break;

                    }

                    Writelog(vtext);
                    vtext = vtext + "\r\n\n Otestovat Znovu ? ";

                    // Only code 4 counts for this port.
                    if (i == 4) { ok = true; break; }

                    FormWhatDoNext formnakopilplc = new FormWhatDoNext(vtext, "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                    formnakopilplc.ShowDialog();
                    if (FormStart.returnvalue != 1) break;

                    while (true)
                    {
                        try
                        {
                            Writelog("Proběhlo připojení plc.");
                            break;
                        }
                        catch
                        {
                            Writelog("Neproběhlo připojení plc.");
                            formnakopilplc = new FormWhatDoNext("error: Nepodařilo se připojit plc.", "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                            formnakopilplc.ShowDialog();
                            if (FormStart.returnvalue != 1) { opakovat = false; break; }
                        }
                    }
                    while (opakovat)
                    {
                        try
                        {
                            Writelog("Proběhlo přihlášení plc.");
                            break;
                        }
                        catch
                        {
                            Writelog("Neproběhlo přihlášení plc.");
                            formnakopilplc = new FormWhatDoNext("error: Nepodařilo se přihlásit k plc.", "Opakovat", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                            formnakopilplc.ShowDialog();
                            if (FormStart.returnvalue != 1) { opakovat = false; break; }
                        }
                    }
                }

                if (!ok)
                {
                    Writelog("Test COM4 - ERROR");
                    Writeprotocol("Co4", "COM 4", "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("COM4 nefunguje.");
                    return 0;//výsledek 0 je chybný formát
                }

                Writelog("Test COM4 - OK");
                Writeprotocol("Co4", "COM 4", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return 1;//výsledek 1 je spravný data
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
        /// The operator checks the power and run LEDs. The supply beeps after the dialog closes,
        /// button 1 passes, and any other choice records an error.
        /// </summary>
        private int TestLED(TreeNode node)
        {
            string vtext = "Překontroluj:\r\n\tFunguje PWR LED,\r\n\tRUN IO bliká\r\n\n\r\nVše v pořádku?\r\n" ;

            FormWhatDoNext freepromtozatez = new FormWhatDoNext(vtext, "Vše OK", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.LightGreen, "");
            freepromtozatez.ShowDialog();
            RIGOL_DB832A.Beep();
            switch (FormStart.returnvalue)
            {
                case 1:
                    Writelog("Potvrzení vše OK.");
                    Writelog("zavření vyskakovacího okna");


                    Writelog("Uživatel zařízení otestoval a vše je OK.");

                    Writeprotocol("TES", "Test LED", "OK");
                    node.BackColor = Color.LightGreen;
                    node.Checked = false;

                    return 1;//vše probehloo ok
            }

            ShowError("chyba LED, ledek");
            Writeprotocol("TES", "Test LED", "ERROR");
            node.BackColor = Color.Red;
            node.Checked = false;
            Writelog("Uživatel zjistil že je plc chybne.");
            return 0;//nelze pokracovat
        }

        /// <summary>
        /// Looks for the board on each local IPv4 interface with a UDP device scan on port 8010,
        /// checking the endpoint for the fixed board address. Up to 21 one-second rounds are made:
        /// the counter starts at 20 and a new round runs while its value before the decrement is
        /// above 0. It then writes the PC's UTC time over TCP and reads it back.
        /// </summary>
        private int setTime(TreeNode node)
        {

            List<IPAddress> adressList = GetLocalAddresses();
            List<PlcBasicInfo> plcList = null;
            int nepokouseni = 20;
            bool nalezeno = false;
            while (true)
            {
                Thread.Sleep(1000);
                for (int i = 0; i < adressList.Count; i++)
                {
                    // A fresh UDP client is built for each interface per round, and plcList is
                    // passed back into each GetDevices call.
                    var parameters = new UdpConnectionParameters("", 8010, adressList[i].ToString(), 0);
                    var udpClient = new SharkUdpClient(1500, TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(1000));
                    udpClient.Connect(parameters);
                    plcList = udpClient.GetDevices("admin", "rw", plcList);
                    udpClient.Disconnect();
                }

                // Throws when plcList is still null, which happens when no local IPv4 address is
                // up.
                for (int i = 0; i < plcList.Count; i++)
                {
                    string sn = plcList[i].SerialNumber.ToString("x") ?? "";
                    string nazev_zarizeni = (plcList[i].EndPoint?.ToString() ?? "");
                    if (nazev_zarizeni.Contains("192.168.1.10"))
                    {
                        Writelog("Runtime version:" + plcList[i].RuntimeVersion);
                        nalezeno = true;
                        break;
                    }
                }
                if (nalezeno) break;
                if (nepokouseni-- > 0) continue; else break;
            }
            // A board not found in the scan is only logged; the time is still written.
            if (!nalezeno)
                Writelog("Nepodařilo se vyčíst verzi RT.");

            DateTime dt = DateTime.UtcNow;
            DateTime pirectenicas = DateTime.MinValue;
            bool chyba = false;
            try
            {
                // Connects to the fixed board address on TCP port 12346 and logs in with plcAddr
                // before setting the clock; both calls are covered by the same catch.
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false)); client.Login(plcAddr, "admin", "rw", "", 10);
                client.SetPlcUtcRtc(plcAddr, (dt));
                Writelog("Proběhlo zapsání času.");

            }
            catch
            {

                var formnakopilplc = new FormWhatDoNext("error: Nepodařilo se nastavit čas", "Ukončit", "", "", "", Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                formnakopilplc.ShowDialog();
                chyba = true;
            }

            if (!chyba)
            {
                Thread.Sleep(1000);

                try
                {
                    pirectenicas = client.GetPlcUtcRtc(plcAddr);
                    Writelog("Proběhlo vyčtení času.");

                }
                catch
                {
                    var formnakopilplc = new FormWhatDoNext("error: Nepodařilo se přečíst čas", "Ukončit", "", "", "", Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, Color.Salmon, "");
                    formnakopilplc.ShowDialog();
                    chyba = true;
                }
            }


            // The readback passes when year, month, day and hour match and the minute is equal or
            // one higher. Example: written at 10:59:50 and read at 11:00:01 fails, because the
            // hour differs.
            if (!chyba && (((pirectenicas.Year == dt.Year) && (pirectenicas.Month == dt.Month) && (pirectenicas.Day == dt.Day) && (pirectenicas.Hour == dt.Hour)) && ((pirectenicas.Minute == dt.Minute) || (pirectenicas.Minute == dt.Minute + 1))))
            {
                Writeprotocol("SET", "Set Time", "OK");


                // On success the node is neither coloured nor unchecked.
                return 1;
            }
            Writeprotocol("SET", "Set Time", "ERROR");
            node.BackColor = Color.Red;
            node.Checked = false;
            ShowError("Nepodařilo se nastavit čas.");

            return 0;
        }

        /// <summary>
        /// Asks the already connected and logged-in client to reset the PLC to factory defaults,
        /// then logs out and disconnects with a one-second pause after each. A failed logout or
        /// disconnect is only logged; only a failure of the reset itself marks the step as failed.
        /// </summary>
        private int resetFactory(TreeNode node)
        {						
            try
            {
                client.ResetToFactoryDefaults(plcAddr);
                try
                {
                    client.Logout(plcAddr);
                    Thread.Sleep(1000);
                }
                catch
                {
                    Writelog("Neproběhlo odhlášení");
                }

                try
                {
                    client.Disconnect();
                    Thread.Sleep(1000);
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

                return 0;//chyba
            }
            Writeprotocol("set", "Set to Default", "OK");
            node.BackColor = Color.LightGreen;
            node.Checked = false;

            return 1;//ok
        }

        /// <summary>
        /// Passes when a TCP connection to the BoardIP setting on port 80 opens without throwing;
        /// no HTTP request is sent.
        /// </summary>
        private int Testweb(TreeNode node)
        {
            
            try
            {
                TcpClient tClient = new TcpClient(findsetting.FindValueOf("BoardIP"), 80);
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
        /// Turns the supply off, ignoring any error, and shows the MAC label picture until OK is
        /// pressed. It always returns 0 and does not change the node.
        /// </summary>
        private int stickLabel()
        {
            try
            {
                RIGOL_DB832A.CH1_Set_OFF();
                TbLog.AppendText(DateTime.Now + ": Power source OFF \r\n");
            }
            catch
            {
            }

            FormWhatDoNext freepromtozatez = new FormWhatDoNext("Nalep mac adresu! ", "OK", "", "", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.LightGreen, "\\automat\\xmac_label.jpg");
            freepromtozatez.ShowDialog();
            return 0;
        }
        /// <summary>
        /// Uploads the protocol, log and console text under the main board and processor board
        /// serials, and under the display board too when there is one. It then switches off and
        /// unlocks the supply, empties the temp folder, shows the OK/ERROR result and, on error,
        /// emails the log. The closing dialog sets FormStart.returnvalue for Start's decision.
        /// </summary>
        private bool EndTest()
        {
            try
            {
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "console", tBkonzole.Text, error);

                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "log", TbLog.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "console", tBkonzole.Text, error);
                if (LCD_displej == true)
                {

                    SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "protocol", TbProtokol.Text, error);
                    SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "log", TbLog.Text, error);
                    SERVER.SENDPROTOCOLANDLOG(DPSledserialnumber, "console", tBkonzole.Text, error);
                }

                RIGOL_DB832A.CH1_Set_OFF();
                TbLog.AppendText(DateTime.Now + ": Power source OFF \r\n");
                Thread.Sleep(1000);
                RIGOL_DB832A.Unlock();

                // Deletes every file and subfolder, but not the folder itself; a missing folder
                // throws into the catch below.
                DirectoryInfo di = new DirectoryInfo(@"C:\Pracovni\AT\Tempfiles");

                foreach (FileInfo fil in di.GetFiles())
                {
                    fil.Delete();
                }
                foreach (DirectoryInfo subdi in di.GetDirectories())
                {
                    subdi.Delete(true);
                }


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
                    ShowError("Chyba testu");

                    // The mail body is the whole log text, labelled with the form's Name.
                    email.SEND(Name, TbLog.Text);
                }

                TbLog.AppendText(DateTime.Now + ": Remove board... \r\n");
                // Buttons map to return values 1, 3 and 4; Start starts the next board on 1.
                FormWhatDoNext freepromtozatez = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                freepromtozatez.ShowDialog();

            }
            catch (InvalidCastException)
            {
                MessageBox.Show("Resource selected must be a message-based session");
                return true;
            }

            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
                return true;
            }
            return true;
        }

        /// <summary>
        /// Registers the uploaded firmware against the processor board, but only when no error
        /// occurred. The server must answer with first line exactly "OK;" plus that serial. While
        /// printlabel is set, the operator may then print a label: button 1 turns the prompt off
        /// for later boards, button 3 prints, and any other choice also turns it off.
        /// </summary>
        private void Evidence(string idvyrobku)
        {
            if (error == false)
            {
                // Sends the order item, addressing, fixture, employee and firmware IDs;
                // uploadedFWID is empty when the upload step did not succeed.
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSplcserialnumber
                                                                                            + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID
                                                                                            + "&id_adresace=" + addressID
                                                                                            + "&id_fixtury=" + findsetting.FindValueOf("Kazeta")
                                                                                            + "&id_zamestnance=" + FormStart.UzivatelID
                                                                                            + "&id_firmwaru=" + uploadedFWID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                if (datafromserver[0] == "OK;" + DPSplcserialnumber)
                {
                    Writeprotocol("AUT", "Tested, registrated", "OK");
                    
                    if (printlabel)
                    {
                        var freepromtozatez = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        freepromtozatez.ShowDialog();

                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                printlabel = false;
                                break;

                            case 3:
                                //PRINT!
                                var S1 = "Otestováno";
                                var S2 = "PN:" + FormStart.moduleID + "Heslo:" + heslo;
                                var S3 = "DPS SN:" + DPSmainserialnumber + "PLC SN:" + DPSplcserialnumber + "Display SN:" + DPSledserialnumber;
                                var S4 = FormStart.uzivatelJmeno;
                                var S5 = (DateTime.Now).ToString();
                                // Needs mac to have at least twelve characters. Example:
                                // "a1b2c3d4e5f6" gives "D4E5F6" here and "MAC A1B2C3D4E5F6" below.
                                var S6 = mac.Substring(6, 6).ToUpper();
                                var S7 = "MAC " + mac.ToUpper();
                                var S8 = "Tested";
                                var S9 = "1";

                                var S10 = FormStart.printerNAME;

                                PrintLabelviamng MNGprint = new PrintLabelviamng();
                                MNGprint.Print(S1, S2, S3, S4, S5, S6, S7, S8, S9, S10);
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
                    // Any other reply, including a mismatched serial, only warns and writes ERROR
                    // to the protocol; error itself is not set.
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    Writeprotocol("AUT", "Tested, registered", "ERROR");
                }
            }
        }

        /// <summary>
        /// Opens MasterPort on the MasterCOM setting at 115200 baud, 8 data bits, no parity and one
        /// stop bit, clears both buffers and sets a 10 s read timeout. If the port is already open,
        /// it is only closed and reopened, keeping its settings. It returns 1 or 0; EraseFlash
        /// ignores the result.
        /// </summary>
        private int spustMaster()
        {

            if (MasterPort.IsOpen == false)
            {
                try
                {
                    MasterPort.PortName = findsetting.FindValueOf("MasterCOM");//win10 může závisnout na tlačíku nahoru dole       
                    MasterPort.BaudRate = 115200;
                    MasterPort.DataBits = 8;
                    MasterPort.Parity = Parity.None;
                    MasterPort.StopBits = StopBits.One;
                    MasterPort.WriteBufferSize = 30000;
                    MasterPort.Close();
                    MasterPort.Open();
                    MasterPort.DiscardOutBuffer();
                    MasterPort.DiscardInBuffer();
                    Writelog("Spusten com pro mastra");
                    MasterPort.ReadTimeout = 10000;
                    // Drops anything already waiting so that the first readto sees only new
                    // output.
                    MasterPort.ReadExisting();
                    return 1; //vše proběhlo ok
                }
                catch
                {
                    Writelog("Nepodarilo se spustit com pro mastra");
                    return 0; // nastala nějaká chyba
                }
            }
            else
            {
                Writelog("Mastr byl spusten zavrel jsem ho a znovu otevrel");
                MasterPort.Close();
                MasterPort.Open();
                return 1;
            }
        }

        //----------------------------------------------------

        private void testkontrola1(object sender, SerialDataReceivedEventArgs e)
        {
            // DataReceived handler: waits 40 ms, discards whatever arrived and answers with its
            // fixed 7-byte frame. The four handlers differ only in the frame, and each matches the
            // reply testcom sends for the same code.
            try
            {
                SerialPort sp = (SerialPort)sender;
                Thread.Sleep(40);
                sp.ReadExisting();
                byte[] request = { 1, 0x03, 2, 0x00, 0x01, 0x79, 0x84 };//791    
                sp.Write(request, 0, 7);

            }
            catch
            {

            }
        }
        /// <summary>
        /// Same pattern as testkontrola1 with the second frame.
        /// </summary>
        private void testkontrola2(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = (SerialPort)sender;
                Thread.Sleep(40);
                sp.ReadExisting();
                byte[] request = { 1, 0x03, 2, 0x00, 0x02, 0x39, 0x85 };//7f9    
                sp.Write(request, 0, 7);
            }
            catch
            {

            }
        }
        /// <summary>
        /// Same pattern as testkontrola1 with the third frame.
        /// </summary>
        private void testkontrola3(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = (SerialPort)sender;
                Thread.Sleep(40);
                sp.ReadExisting();
                byte[] request = { 1, 0x03, 2, 0x00, 0x03, 248, 69 };//698    
                sp.Write(request, 0, 7);

            }
            catch
            {

            }
        }
        /// <summary>
        /// Same pattern as testkontrola1 with the fourth frame.
        /// </summary>
        private void testkontrola4(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp = (SerialPort)sender;
                Thread.Sleep(40);
                sp.ReadExisting();
                byte[] request = { 1, 0x03, 2, 0x00, 0x04, 185, 135 };//7b8    
                sp.Write(request, 0, 7);
            }
            catch
            {

            }
        }

        //----------------------------------------------------

        private void ShowError(string chyba)
        {
            // Only the first error of a run has any effect. It offers to print an error label,
            // writes an ERROR protocol line and unchecks every node, which makes Test skip all
            // remaining steps; then it sets error. Later calls return without logging anything. It
            // is also passed to the supply's Connect as the error callback.
            if ((error == false))
            {
                Writelog("...");
                DialogResult result = MessageBox.Show(chyba + "\r\nVytisknout označovací štítek?", "Chyba", (MessageBoxButtons.YesNo));
                if ((result == DialogResult.Yes))
                {
                    // Padding happens only when a label is printed, and the padded text is also
                    // what the protocol line below receives. Example: "RTC error!" (10 characters)
                    // gets 81 trailing spaces.
                    chyba = chyba.PadRight(91, ' ');


                    //Print testes
                    var S1 = "ERROR";
                    var S2 = ("na fixture PN: " + FormStart.moduleID);
                    var S3 = ("DPS SN: " + this.DPSmainserialnumber + " " + chyba);
                    var S4 = FormStart.uzivatelJmeno;
                    var S5 = (DateTime.Now).ToString();
                    var S6 = "ERROR";
                    var S7 = "ERROR";
                    var S8 = "ERROR";
                    var S9 = "1";

                    var S10 = FormStart.printerNAME;

                    PrintLabelviamng MNGprint = new PrintLabelviamng();
                    MNGprint.Print(S1, S2, S3, S4, S5, S6, S7, S8, S9, S10);


                }
                Writeprotocol("AUT", "ERROR - " + chyba, "ERROR");                
                foreach (TreeNode nod in treeView1.Nodes) { nod.Checked = false; }
                error = true;
            }
        }

        /// <summary>
        /// Polls the port until text appears, starting from the leftover buffer. Each pass reads
        /// what is available, echoes it to the console box, appends it to Mainbuffer and sleeps one
        /// second, so maxreadtime is about that many seconds. A match stores the text after the
        /// first occurrence in buffer and returns "Nalezen text: " plus everything searched;
        /// callers test for a non-empty result and TestRTC parses it.
        /// </summary>
        private string readto(SerialPort port, string text, int maxreadtime)
        {
            // Once an earlier wait has timed out, this returns "" at once without reading, so
            // following steps fail fast instead of waiting.
            if (results != 0)
            {
                bool result = true;
                string vstup = ""; string prectene = "";
                vstup = buffer; // pokud balik je delsi nez je test pro uspesny prvni precteni tak nestiham cist. proto si zalohuji. ne vzdy se to mohlo precist vsechno a byt v bufferu. pak se v ten okamzik nemuzu ptat jen na buffer a port
                int maxCas = maxreadtime; int citacCtení = 0;
                Writelog("Cekani na text: '" + text + "' (max " + maxreadtime.ToString() + "s)");
                do
                {
                    prectene = port.ReadExisting();
                    if (prectene != "") { tBkonzole.AppendText(prectene + "\r\n"); }
                    Mainbuffer += prectene;
                    citacCtení++;
                    // Example: maxreadtime 10 gives up on the eleventh pass, about ten seconds in,
                    // before that pass's chunk is added. The port is reopened, results becomes 0
                    // and ShowError records the missing text.
                    if (citacCtení > maxCas)
                    {
                        Writelog("Nenalezen text(vypršel čas hledáni):" + text);
                        MasterPort.Close(); MasterPort.Open(); results = 0; result = false;
                        ShowError("Nenalezen text(vypršel čas hledáni):" + text);
                        break;
                    };
                    if (prectene.Length > 0)
                    {
                        vstup += prectene;
                    }
                    Application.DoEvents();
                    Thread.Sleep(1000);
                } while (((vstup.IndexOf(text, 0)) < 0));
                lastbalik = vstup;
                if (result)
                {
                    Writelog("Nalezen text: \"" + text + "\"");
                    // Example: searched text "xx=> ls" with target "=>" leaves " ls" in buffer for
                    // the next wait.
                    buffer = vstup.Substring(vstup.IndexOf(text, 0) + text.Length, vstup.Length - vstup.IndexOf(text, 0) - text.Length);
                    results = 1;
                    return ("Nalezen text: " + vstup);
                }
                else
                { return ""; }
            }
            else { return ""; }
        }

        /// <summary>
        /// Waits until any of several texts appears and returns its 1-based index, or 0 on timeout
        /// or when results is already 0. Texts are tried in array order, not stream order: with
        /// {"A","B"} and output "B…A", it returns 1. Unlike readto, it stores the whole searched
        /// text in buffer and does not call ShowError.
        /// </summary>
        private int readTo2(SerialPort port, string[] text)
        {
            if (results != 0)
            {
                string result = ""; string prectene = "";
                bool vysledek = true;
                result = buffer;
                // The pass limit is ReadTimeout / 100 with 50 ms sleeps, so a 10 000 ms timeout
                // allows 100 passes, about five seconds plus read time.
                int maxCas = port.ReadTimeout / 100; int citacCtení = 0;
                int pocetRet = text.Length;
                int vracenaHodnota = 0;
                Writelog("čekání na texty:"); foreach (string cte in text) { Writelog("\t\t" + cte); }
                do
                {
                    prectene = port.ReadExisting();
                    Mainbuffer += prectene;
                    if (prectene != "") { tBkonzole.AppendText(prectene + "\r\n"); }
                    citacCtení++;
                    if (citacCtení > maxCas)
                    {
                        Writelog("NEnalezen text v dannem rozsahu:"); Writelog(Mainbuffer); Writelog("Hledany texty:"); 
                        results = 0;
                        foreach (string cte in text) { Writelog(cte); }
                        MasterPort.Close(); MasterPort.Open();
                        break;
                    };
                    if (prectene.Length > 0)
                    {
                        result += prectene;
                    }
                    Thread.Sleep(50);
                    for (int i = 0; i < pocetRet; i++)
                    {
                        if ((result.IndexOf(text[i], 0)) > -1)
                        {
                            Writelog("Nalezen text: \"" + text[i] + "\"");
                            vysledek = false; vracenaHodnota = i + 1;
                            results = 1;
                            break;
                        }
                    }
                } while (vysledek);
                buffer = result;
                if (vysledek == false) { return vracenaHodnota; } else return 0;
            }
            else { return 0; }
        }//ok bez problemu

        /// <summary>
        /// Pauses 200 ms, then writes the text unchanged. The log copy shows newlines as spaces and
        /// drops carriage returns. Nothing is written while results is 0.
        /// </summary>
        private void write_com_log(SerialPort port, string text)
        {
            System.Threading.Thread.Sleep(200);
            if (results != 0)
            {
                port.Write(text);
                while ((text.IndexOf("\n", 0) > -1) || (text.IndexOf("\r", 0) > -1))
                {
                    if ((text.IndexOf("\n", 0) > -1))
                    {
                        text = text.Replace("\n", " ");
                    }
                    if ((text.IndexOf("\r", 0) > -1))
                    {
                        text = text.Replace("\r", "");
                    }
                }
                string vysledek = "Zapis do portu text: \"" + text + "\"";
                Writelog(vysledek);
                this.Refresh();
            }
        }

        /// <summary>
        /// Opens the PC port com at 9600 baud, 8N1, reads bytes one by one as two-digit uppercase
        /// hex and stops once one of four hex signatures is present and at least 16 hex characters
        /// (8 bytes) have arrived. It then writes the matching 7-byte reply and returns 1–4. A 20 s
        /// read timeout or a failed open returns 5.
        /// </summary>
        public int testcom(int port, string com)
        {
            int result = 5;
            SerialPort Port = new SerialPort();
            if (Port.IsOpen == false)
            {
                try
                {
                    Port.PortName = com;//win10 může závisnout na tlačíku nahoru dole       
                    Port.BaudRate = 9600;
                    Port.DataBits = 8;
                    Port.Parity = Parity.None;
                    Port.StopBits = StopBits.One;
                    Port.WriteBufferSize = 30000;
                    Port.Close();
                    Port.Open();
                    Port.DiscardOutBuffer();
                    Port.DiscardInBuffer();
                    Port.ReadTimeout = 20000;
                    Writelog("Pripojen " + com);
                }
                catch
                {
                    Writelog("Nepodarilo se pripojit " + com);
                    return result;
                }
            }
            else
            {
                Port.Close();
                Port.Open();
            }

            string val = Port.ReadExisting();
            result = 5;
            string balik = "";
            do
            {
                try
                {
                    int a = Port.ReadByte();

                    // Example: byte 10 becomes "0A", so balik holds two characters per byte.
                    string v = string.Format("{0:X2}", a);
                    balik = balik + v;
                }
                catch
                {
                    result = 5;
                    break;
                }
            } while (!((balik.IndexOf("0103000A", 0) > -1 && balik.Length >= 16) || (balik.IndexOf("0103000B", 0) > -1 && balik.Length >= 16) || (balik.IndexOf("0103000C", 0) > -1 && balik.Length >= 16) || (balik.IndexOf("0103000D", 0) > -1 && balik.Length >= 16)));

            // The signature checks are not exclusive; if several are in balik, each writes its
            // reply and the last match sets result.
            if (balik.IndexOf("0103000A", 0) > -1)
            {
                byte[] request = new byte[7] { 0x01, 0x03, 0x02, 0x00, 0x01, 0x79, 0x84 };
                Port.Write(request, 0, 7);
                result = 1;
            }

            if (balik.IndexOf("0103000B", 0) > -1)
            {
                byte[] request = new byte[7] { 0x01, 0x03, 0x02, 0x00, 0x02, 0x39, 0x85 };
                Port.Write(request, 0, 7);
                result = 2;
            }

            if (balik.IndexOf("0103000C", 0) > -1)
            {
                byte[] request = new byte[7] { 0x01, 0x03, 0x02, 0x00, 0x03, 248, 0x45 };
                Port.Write(request, 0, 7);
                result = 3;
            }

            if (balik.IndexOf("0103000D", 0) > -1)
            {
                byte[] request = new byte[7] { 0x01, 0x03, 0x02, 0x00, 0x04, 185, 135 };
                Port.Write(request, 0, 7);
                result = 4;
            }

            Port.Close();
            Writelog("Odpojen " + com);
            return result;
        }

        /// <summary>
        /// Pings the supply's IP from settings and shows a message after each failed ping until one
        /// succeeds, so the test waits here until the supply answers. It then connects on port 5555
        /// and presets channel 1 to 24 V and 1 A only if the identification names the expected
        /// model; otherwise it warns and continues.
        /// </summary>
        private void StartTestRigol()
        {
            string ip = findsetting.FindValueOf("RigolDP832AIP");
            while (true)
            {
                Ping test = new Ping();
                PingReply reply = test.Send(ip);

                if (reply.Status == IPStatus.Success)
                {
                    break;

                }
                else
                {
                    MessageBox.Show("Nekomunikuje RIGOL - překontroluj zapnutí a zapojení\r\n");
                }
            }
            RIGOL_DB832A.Connect(ip, 5555, ShowError);
            Thread.Sleep(100);
            
                string idn;
                RIGOL_DB832A.GetIDN(out idn);
                if (idn.Contains("RIGOL TECHNOLOGIES,DP832A"))
                { 
                Writelog("Power source RigolDP832 connected.");
                RIGOL_DB832A.CH1_SetCurrent(1);
                RIGOL_DB832A.CH1_SetVoltage(24);
            }
                else
                {
                    TbLog.AppendText(DateTime.Now + ": Power source RigolDP832 not connected!\r\n");
                    MessageBox.Show("Power source RigolDP832 not connected!\r\n");
                }
            
        }

        /// <summary>
        /// When the sender is a PictureBox, opens its ImageLocation with the shell's default
        /// program.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox pic = sender as PictureBox;
            if (pic != null)
            {
                Process.Start(pic.ImageLocation);
            }
        }

        /// <summary>
        /// Polls the PLC state once a second, at most 30 times, and returns on the first match.
        /// After 30 misses it returns silently, so callers cannot tell a timeout from success.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor)
        {
            Writelog("Čekám na stav plc: " + stateToWaitFor);
            for (int cyklus = 0; cyklus < 30; cyklus++)
            {
                PlcStatistics plcStat;
                client.GetPlcStatistics(plcAddr, out plcStat);
                string s = Convert.ToString(plcStat.EvalState);
                Writelog("stav plc: " + s);
                System.Threading.Thread.Sleep(1000);
                if (plcStat.EvalState == stateToWaitFor) return;
            }
        }

        /// <summary>
        /// Same polling as the single-state overload, but returns when either of the two states is
        /// reached.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)
        {
            Writelog("Čekám na stav plc: " + stateToWaitFor+" nebo "+ stateToWaitFor2);
            for (int cyklus = 0; cyklus < 30; cyklus++)
            {
                PlcStatistics plcStat;
                client.GetPlcStatistics(plcAddr, out plcStat);
                string s = Convert.ToString(plcStat.EvalState);
                Writelog("stav plc: " + s);
                System.Threading.Thread.Sleep(1000);
                if (plcStat.EvalState == stateToWaitFor) { cyklus = 30; return; }
                if (plcStat.EvalState == stateToWaitFor2) { cyklus = 30;  return; }
            }
        }

        /// <summary>
        /// Appends a timestamped line to the log box; DoEvents keeps the window repainting during
        /// the long synchronous test loop.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Writes one protocol line: fce uppercased, message with its first letter capitalised,
        /// padded to 70 characters, then "|Status|". Example: "pwr", "min power" gives "PWR: Min
        /// power" (14 characters) plus 56 spaces. message must be non-empty, because message[0]
        /// throws otherwise.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
           
                TbLog.Refresh();
                string temp2 = (fce.ToUpper() + ": " + char.ToUpper(message[0]) + message.Substring(1));
                int poc = 70 - temp2.Length;
                string temp = temp2;
                for (int i = 0; i < poc; i++)
                {
                    temp += " ";
                }

                TbProtokol.AppendText(DateTime.Now + " " + temp + "|" + Status + "|\r\n");
                Application.DoEvents();
            
        }

        /// <summary>
        /// Returns true when the board's product group has parameter 77 equal to "1" or "2". The
        /// group ID is the second semicolon field of the info line: "123;45;…" gives 45. Any
        /// failure, such as a short reply or a non-numeric ID, returns false.
        /// </summary>
        private bool HaveMAC(string SerialNumber)
        {
            try
            {
                string[] data;
                data = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SerialNumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                data[0] = "";
                int znak = data[1].IndexOf(";"); string id = data[1].Substring(znak + 1);
                znak = id.IndexOf(";");
                Int32 skupinazbozi = Convert.ToInt32(id.Substring(0, znak));
                string[] dataparamdps = SERVER.SEND("skripty/param_vyrobku.php?id=" + skupinazbozi + "&id_param=77", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                if (((dataparamdps[0] == "1") | (dataparamdps[0] == "2")))
                { return true; }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            

        }

        /// <summary>
        /// Accepts the board only when the second field of its info line equals the first field of
        /// any component line for this product, and when its seventh field, the final product
        /// serial, is empty. The serial is left-padded to five digits for the query, so "42" is
        /// sent as "00042". Any exception rejects the board.
        /// </summary>
        private bool Vhodnadeska(string idvyrobku, string SerialNumber)
        {

            bool zmein = false;

            try
            {
                string[] datafromserver;
                datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                datafromserver[0] = "";
                string[] datafromserver2;
                datafromserver2 = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                datafromserver2[0] = "";

                string SerialNumberFULL = SerialNumber.PadLeft(5, '0');
                string[] DPSnaloadovana = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SerialNumber.PadLeft(5, '0'), "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                DPSnaloadovana[0] = "";

                foreach (string radka in datafromserver)
                {
                    if (radka != "")
                    {
                        if (radka.Split(new char[] { ';' })[0] == DPSnaloadovana[1].Split(new char[] { ';' })[1])
                        {
                            DPSID = DPSnaloadovana[1].Split(new char[] { ';' })[1];
                            Writelog("DPS: " + SerialNumber + " je vhodná pro tento výrobek.ID DPS je " + DPSID);
                            zmein = true;
                        }
                    }
                }
                if (zmein == false)
                {
                    Writelog("DPS: " + SerialNumber + " neni vhodná pro tento výrobek.");
                    return false;
                }

                try
                {
                    // A board already recorded in a final product is rejected with a message box;
                    // a line with fewer than seven fields lands in the inner catch and is rejected
                    // as badly formatted.
                    if (DPSnaloadovana[1].Split(new char[] { ';' })[6] == "")//fulldps
                    {
                        Writelog("DPS: " + SerialNumber + " není použita ve finálním výrobku.");
                    }
                    else
                    {
                        Writelog("DPS: " + SerialNumber + " je použita ve finálním výrobku (sn: " + DPSnaloadovana[1].Split(new char[] { ';' })[6] + ").");
                        MessageBox.Show("DPS: " + SerialNumber + " je použita ve finálním výrobku (sn: " + DPSnaloadovana[1].Split(new char[] { ';' })[6] + ").");
                        return false;
                    }
                }
                catch
                {
                    MessageBox.Show("DPS: " + SerialNumber + "má špatný formát informace. " + DPSnaloadovana[1]);
                    return false;
                }
            }
            catch
            {
                Writelog("DPS: " + SerialNumber + " chyba při zjišťování vhodnosti desky.");
                return false;
            }

            return true; //vse proběhlo ok
        }

        /// <summary>
        /// Resets every node to checked and grey, then reads product parameters 74, 75, 29, 73 and
        /// 12 from the server into the fields that decide which steps run and the power limits.
        /// Each parameter is taken from the first line of its reply.
        /// </summary>
        private void FindPeriferie(string idvyrobku)
        {
            foreach (TreeNode nod in treeView1.Nodes) { nod.Checked = true; nod.BackColor = Color.LightGray; };
            treeView1.SelectedNode = null;
            treeView1.Refresh();

            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=74", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Počet RS232 - parametr 74: " + datafromserver[0]);
            // A value is parsed only if it contains '1' or '2'; TryParse writes 0 when parsing
            // fails. Examples: "2" gives 2, "12" gives 12, " 1x" gives 0, "3" gives 0.
            if ((datafromserver[0].Contains("1")) | (datafromserver[0].Contains("2")))
            {
                int.TryParse((datafromserver[0]), out komunikaceRS232);
            }
            else
            {
                komunikaceRS232 = 0;
            }

            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=75", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Počet RS485 - parametr 75: " + datafromserver[0]);
            if ((datafromserver[0].Contains("1")) | (datafromserver[0].Contains("2")))
            {
                // Unlike parameter 74, this result also sets the COM3 and COM4 nodes directly.
                treeView1.Nodes[8].Checked = true;
                treeView1.Nodes[9].Checked = true;
                int.TryParse((datafromserver[0]), out komunikaceRS485);
            }
            else
            {
                treeView1.Nodes[8].Checked = false;
                treeView1.Nodes[9].Checked = false;
                komunikaceRS485 = 0;
            }

            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=29", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("LCD - parametr 29: " + datafromserver[0]);
            if ((datafromserver[0].IndexOf("bez displeje")) < 0)
            {
                treeView1.Nodes[10].Checked = true;
                LCD_displej = true;
            }
            else
            {
                treeView1.Nodes[10].Checked = false;
                LCD_displej = false;
            }

            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=73", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Testovací Projekt - parametr 73: " + datafromserver[0]);
            TestovaciProjekt = datafromserver[0].Replace(@"\\", @"\");

            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=12", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Příkon - parametr 12: " + datafromserver[0]);
            string x = datafromserver[0];
            if (datafromserver[0] != "")
            {
                char[] charsToTrim = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', ',', '.' };

                char[] charArray = x.ToCharArray();
                x = string.Empty;
                foreach (char h in charArray)
                {
                    if (charsToTrim.Contains(h))
                    {
                        x += h.ToString();
                    }
                }
                x = x.Replace('.', ',');
                prikon = Convert.ToDouble(x);
            }
            else
            {
                prikon = 0;
            }
        }

        /// <summary>
        /// Asks the server to assign a password for this product and processor board. A first line
        /// of "ok;" followed by exactly nine characters is accepted, for example "ok;abcdefghi"
        /// gives heslo "abcdefghi\n". A wrong length or any other status calls ShowError and leaves
        /// heslo as before.
        /// </summary>
        private void ziskejheslo()
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=prirad_heslo&pn_finalniho_vyrobku=" + FormStart.moduleID + "&vyrobni_cislo_dps=" + DPSplcserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(new[] { ';' });
            if (rozdelenaradka[0] == "ok")
            {
                if (rozdelenaradka[1].Length == 9)
                {
                    heslo = rozdelenaradka[1] + "\n";
                    Writelog("DPS: " + DPSplcserialnumber + " heslo přiřazeno.");
                    Writeprotocol("PASS", heslo, "OK");

                }
                else
                {
                    ShowError("Chyba při vyčtení hesla." + rozdelenaradka[0] + ";" + rozdelenaradka[1] + "špatná délka");
                }

            }
            else
            {
                // Take(2) keeps the message safe when the reply has no ';'.
                ShowError("Chyba při vyčtené hesla." + string.Join(";", rozdelenaradka.Take(2)));
            }
        }

        /// <summary>
        /// Collects the IPv4 unicast addresses of every interface that is up; setTime uses them to
        /// scan each local network for the board.
        /// </summary>
        static List<IPAddress> GetLocalAddresses()
        {
            List<IPAddress> addressList = new List<IPAddress>();
            foreach (var item in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (item.OperationalStatus == OperationalStatus.Up)
                {
                    foreach (var address in item.GetIPProperties().UnicastAddresses)
                    {
                        if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            addressList.Add(address.Address);
                        }
                    }
                }
            }

            return addressList;
        }

        private void Zapojeni()
        {
            // Integer division groups products by thousands, so module "12345" gives folder 12000.
            // Convert.ToInt16 throws OverflowException for IDs above 32767.
            int i = Convert.ToInt16(FormStart.moduleID) / 1000 * 1000;
            var directoryPath = @"L:\WORK-Elektro\ISO\VYROBKY\" + i + @"\PN" + FormStart.moduleID + @"\automat\vefixture.jpg";
            Writelog(directoryPath);
            // A missing wiring picture only triggers a warning; the wiring dialog still opens.
            if (!File.Exists(directoryPath)) MessageBox.Show("Nebyl nalezen obrázek:\r\n" + directoryPath, "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            var freepromtozatez = new FormWhatDoNext("Zapojte dle obrázku ", "Zapojeno", "", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, directoryPath);
            freepromtozatez.ShowDialog();
        }

        /// <summary>
        /// Copies every file from the local folder in parameter 73 to the board's project directory
        /// over SCP, as root with the first nine characters of heslo and any host key accepted. On
        /// a failure, button 1 retries and anything else records the error. After success it looks
        /// up the firmware ID for label "U1" for Evidence.
        /// </summary>
        private bool uploadSCP(TreeNode node)
        {
            while (true)
            {
                Writelog("začátek nahrávání SCP");
                try
                {
                    //Winscp takes directories
                    string[] datafromserver;
                    datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=73", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                    string soubor = datafromserver[0] + @"\*";

                    SessionOptions agent = new SessionOptions
                    {
                        Protocol = Protocol.Scp,
                        HostName = findsetting.FindValueOf("BoardIP"),
                        PortNumber = 22,
                        UserName = "root",
                        Password = heslo.Substring(0, 9),
                        GiveUpSecurityAndAcceptAnySshHostKey = true
                    };

                    using (Session sessions = new Session())
                    {
                        sessions.Open(agent);
                        TransferOptions copyoption = new TransferOptions();
                        copyoption.TransferMode = TransferMode.Binary;
                        Thread.Sleep(5000);
                        TransferOperationResult transferResult;
                        transferResult = sessions.PutFiles(soubor, "/var/SoftPLCProjects/", false, copyoption);
                        Thread.Sleep(5000);
                        // Check throws when any transfer failed, which sends control to the retry
                        // dialog.
                        transferResult.Check();
                        Thread.Sleep(5000);

                        // Print results
                        foreach (TransferEventArgs transfer in transferResult.Transfers)
                        {
                            Writelog("Upload of " + transfer.FileName + " succeeded\r\n");
                        }
                    }
                }

                catch (Exception e)
                {
                    FormWhatDoNext formnakopilplc = new FormWhatDoNext("error: Nepodařilo se nakopírovat projekt:\r\n" + e, "opakovat", "", "ukončit", "", Color.Salmon,Color.LightGray,Color.LightGray,
                        Color.LightGray, Color.Salmon, "");
                    formnakopilplc.ShowDialog();
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            continue;
                    }

                    Writeprotocol("SCP", "Upload SCP", "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Nepodařilo se nahrát projekt.");        
                    return false;//nastala chyba
                }
                break;
            }
            uploadedFWID = FindFWID(FormStart.moduleID, "U1");
            Writelog("Proběhlo vyhledání FW");

            Writelog("Proběhlo nahrání projektu.");
            Writeprotocol("SCP", "Upload SCP", "OK");

            node.BackColor = Color.LightGreen;
            node.Checked = false;
            return true;//vše proběhlo ok
        }

        /// <summary>
        /// Fills FormStart.FW with one row per non-empty line of the firmware list, reordering the
        /// fields: row columns 0–5 take fields 4, 3, 2 (slashes turned into backslashes), 0, 6 and
        /// 5. The array has one row per reply line minus the header, so a trailing empty line
        /// leaves a null row. An empty list calls ShowError.
        /// </summary>
        private bool FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";
                int i = 0;
                FormStart.FW = new string[datafromserver.Length - 1, 6];
                foreach (string line in datafromserver)
                {
                    if (line != "")
                    {
                        rozdelenaradka = line.Split(new char[] { ';' });

                        FormStart.FW[i, 0] = rozdelenaradka[4];
                        FormStart.FW[i, 1] = rozdelenaradka[3];
                        FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\");
                        FormStart.FW[i, 3] = rozdelenaradka[0];
                        FormStart.FW[i, 4] = rozdelenaradka[6];
                        FormStart.FW[i, 5] = rozdelenaradka[5];
                        Writelog("Nalezený FW #" + i + ": " + rozdelenaradka[2].Replace(" / ", "\\"));
                        i += 1;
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
        /// Returns field 0 of the first firmware line whose field 4 equals oznaceni, or "" when
        /// none matches.
        /// </summary>
        private string FindFWID(string moduleid, string oznaceni)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver.Length > 1)
            {

                datafromserver[0] = "";

                foreach (string line in datafromserver)
                {
                    if (line != "")
                    {
                        rozdelenaradka = line.Split(new char[] { ';' });

                        if (rozdelenaradka[4] == oznaceni)
                        {

                            return rozdelenaradka[0];
                        }

                    }
                }

            }
            return "";
        }

        /// <summary>
        /// Powers the board, opens the console and waits up to 480 s for the boot banner, then
        /// interrupts autoboot with two Ctrl+C characters. It probes the SPI flash and erases the
        /// shown range; the node turns green only if "Erased: OK" appears within 300 s. After any
        /// earlier timeout, readto returns "" at once and the node turns red.
        /// </summary>
        private void EraseFlash(TreeNode node)
        {
            RIGOL_DB832A.CH1_Set_ON();
            spustMaster();
            // Only ReadTimeout-based waits are affected; readto paces itself by maxreadtime, and
            // readTo2 would allow 4800 passes.
            MasterPort.ReadTimeout = 2000*240;
            readto(MasterPort, "Normal Boot", 480);
            write_com_log(MasterPort, ctrl_char.ToString());
            Thread.Sleep(500);
            write_com_log(MasterPort, ctrl_char.ToString());
            readto(MasterPort, "<INTERRUPT>", 10);
            write_com_log(MasterPort, "sf probe\n");
            readto(MasterPort, "SF:", 10);
            write_com_log(MasterPort, "sf erase 0x80000 0x7F80000\n");
            if (readto(MasterPort, "Erased: OK", 300) != "")
            {
                node.BackColor = Color.LightGreen;
            }
            else
            {
                node.BackColor = Color.Red;
            }
            node.Checked = false;

        }

        /// <summary>
        /// At the bootloader prompt, sets fixed network variables and a fixed ethaddr that TestRTC
        /// later replaces with the board's own MAC. It loads the root filesystem image from
        /// serverip and writes it into a new UBI volume, using the address and size the load left
        /// in fileaddr and filesize. It then chooses the device tree by RS232 presence, saves,
        /// power-cycles and waits for the login prompt.
        /// </summary>
        private void BootFromServer(TreeNode node)
        {
            //ip a parametry pro stahovani
       
                write_com_log(MasterPort, "sf probe\n");

            readto(MasterPort, "SF:", 10);
            // These setenv writes do not wait for a prompt; each relies only on the 200 ms pause
            // inside write_com_log.
            write_com_log(MasterPort, "setenv serverip 192.168.150.244\n");
            write_com_log(MasterPort, "setenv ipaddr 192.168.1.159\n");
            write_com_log(MasterPort, "setenv netmask 255.255.254.0\n");
            write_com_log(MasterPort, "setenv gatewayip 192.168.1.1\n");

            write_com_log(MasterPort, "setenv ethaddr_array '0x00,0x30,0x56,0x00,0xde,0xe2'\n");
            write_com_log(MasterPort, "setenv ethaddr '00:30:56:00:de:e2'\n");

            Thread.Sleep(500);
            write_com_log(MasterPort, "dhcp ${serverip}:rootfs-sc145_softplc.ubifs\n");
            readto(MasterPort, "Bytes transferred", 120);

            //mount new file system
            write_com_log(MasterPort, "ubi part filesystem\n");
            readto(MasterPort, "=>", 10);
            write_com_log(MasterPort, "ubi create rootfs\n");
            readto(MasterPort, "Creating dynamic volume rootfs of size", 20);
            write_com_log(MasterPort, "ubi write ${fileaddr} rootfs ${filesize}\n");
            readto(MasterPort, "bytes written", 80);
            // Products without RS232 get one device tree file and the rest get the other; both
            // branches set a 2 s boot delay and wait up to 600 s for the save to finish.
            if (komunikaceRS232 == 0)
            {
                write_com_log(MasterPort, "setenv fdtfile caldelio-imx-220.dtb\n");
                write_com_log(MasterPort, "setenv bootdelay 2\n");
                write_com_log(MasterPort, "save\n");
                readto(MasterPort, "SPI flash...done", 600);
            }
            else
            {
                write_com_log(MasterPort, "setenv fdtfile caldelio-imx-mx.dtb\n");
                write_com_log(MasterPort, "setenv bootdelay 2\n");
                write_com_log(MasterPort, "save\n");
                readto(MasterPort, "SPI flash...done", 600);
            }
            // Three seconds off before power returns; the node turns green only when the login
            // prompt appears within 150 s.
            RIGOL_DB832A.CH1_Set_OFF();
            Thread.Sleep(3000);
            RIGOL_DB832A.CH1_Set_ON();
            if (readto(MasterPort, "localhost login:", 150) != "")
            {
                node.BackColor = Color.LightGreen;

            }
            else
            {
                node.BackColor = Color.Red;
            }
            node.Checked = false;
        }

        /// <summary>
        /// Starts "arp -d" in a console window and returns without waiting for it. The node turns
        /// green whatever the command does.
        /// </summary>
        private void CleanARP(TreeNode node)
        {
            var proc1 = new Process();
          
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.WindowStyle = ProcessWindowStyle.Normal;
            startInfo.FileName = "cmd.exe";
            startInfo.Arguments = "/C arp -d";
            proc1.StartInfo = startInfo;
            proc1.Start();
            node.Checked = false;
            node.BackColor = Color.LightGreen;
        }

        /// <summary>
        /// Logs in as root on the console, works through the first menu and sets the new password
        /// twice, then opens the configuration editor and answers each of its prompts in turn.
        /// Every answer follows a readto for the next prompt, so one missed prompt makes all
        /// following writes no-ops through the results gate.
        /// </summary>
        private void ConfigStartProject(TreeNode node)
        {
            write_com_log(MasterPort, "root\n");
            readto(MasterPort, "Select:", 10);
            write_com_log(MasterPort, "1");
            readto(MasterPort, "?", 60);
            // These writes follow each other without waiting for a prompt between them.
            write_com_log(MasterPort, "1");
            write_com_log(MasterPort, "a");
            write_com_log(MasterPort, "a");

            write_com_log(MasterPort, "\n");
            readto(MasterPort, "New password", 10);
            // heslo already ends in "\n", so the password is followed by two newlines.
            write_com_log(MasterPort, heslo + "\n");
            readto(MasterPort, "Retype password", 10);
            write_com_log(MasterPort, heslo + "\n");//heslo

            readto(MasterPort, "Select:", 10);
            write_com_log(MasterPort, "2");//edit config
            readto(MasterPort, "Autostart SoftPLC RT", 10);
            write_com_log(MasterPort, "n");
            readto(MasterPort, "Edit soft_plc.config", 10);
            write_com_log(MasterPort, "a");
            readto(MasterPort, "lista", 10);
            write_com_log(MasterPort, "lista\n");//potrvdit zmenu
            readto(MasterPort, "Change RT connection details", 10);
            write_com_log(MasterPort, "n");//jestli chce zmenit IP komunikace
            readto(MasterPort, "Change RT performance values", 10);
            write_com_log(MasterPort, "n");
            readto(MasterPort, "Change RT Proxy settings", 10);
            write_com_log(MasterPort, "n");
            readto(MasterPort, "Change RT RcWare DB settings", 10);
            write_com_log(MasterPort, "n");
            readto(MasterPort, "Make additional changes to soft_plc.config by hand", 10);
            write_com_log(MasterPort, "n");
            node.Checked = false;
            node.BackColor = Color.LightGreen;
        }

        /// <summary>
        /// Shows a start dialog, sends "4" and waits for the Modbus server stop message, then asks
        /// whether the beeper worked. Button 1 passes and 2 fails; any other choice leaves the node
        /// as it was.
        /// </summary>
        private void TestBeep(TreeNode node)
        {
            FormWhatDoNext freepromtozatez = new FormWhatDoNext("Test pípáku", "Spustit", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.LightGreen, "");
            freepromtozatez.ShowDialog();
            write_com_log(MasterPort, "4");
            readto(MasterPort, "Stopping Modbus server", 100);
            freepromtozatez = new FormWhatDoNext("Pípák funguje?", "OK", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.LightGreen, "");
            freepromtozatez.ShowDialog();
            Application.DoEvents();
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
        /// Sets the board's system clock from PC local time with date -s, copies it to the hardware
        /// clock and reboots with an 8 s power cut. It then interrupts boot to write the board's
        /// MAC into ethaddr, resets, logs in with the new password, runs date and passes when the
        /// output contains the current year, day and hour.
        /// </summary>
        private void TestRTC(TreeNode node)
        {
            // Each if/else pair zero-pads a part to two digits, for example 7 becomes "07". Every
            // part reads DateTime.Now separately, so a rollover between reads can mix values.
            if (System.DateTime.Now.Day < 10)
            {
                datday = "0"+System.DateTime.Now.Day.ToString();
            }
            else
            {
                datday = System.DateTime.Now.Day.ToString();
            }
            if (System.DateTime.Now.Month < 10)
            {
                datmon = "0"+System.DateTime.Now.Month.ToString();
            }
            else
            {
                datmon = System.DateTime.Now.Month.ToString();
            }
            if (System.DateTime.Now.Hour < 10)
            {
                dathou = "0"+System.DateTime.Now.Hour.ToString();
            }
            else
            {
                dathou = System.DateTime.Now.Hour.ToString();
            }
            if (System.DateTime.Now.Minute < 10)
            {
                datmin = "0"+System.DateTime.Now.Minute.ToString();
            }
            else
            {
                datmin = System.DateTime.Now.Minute.ToString();
            }
            if (System.DateTime.Now.Second < 10)
            {
                datsec = "0"+System.DateTime.Now.Second.ToString();
            }
            else
            {
                datsec = System.DateTime.Now.Second.ToString();
            }
            datumCas = "date -s '" + System.DateTime.Now.Year.ToString() + "-" +  datmon + "-" + datday + " " + dathou + ":" + datmin + ":" + datsec + "'";

            Writelog("Zapisuji datum a čas: " + datumCas);
            write_com_log(MasterPort, datumCas + "\r\n");

            // Each wait for "localhost" is the shell prompt returning after the command.
            readto(MasterPort, "localhost", 10);
            write_com_log(MasterPort, "hwclock --systohc\n");
            readto(MasterPort, "localhost", 10);
            write_com_log(MasterPort, "reboot\n");
            readto(MasterPort, "Normal Boot", 20);
            RIGOL_DB832A.CH1_Set_OFF();
            Thread.Sleep(8000);
            RIGOL_DB832A.CH1_Set_ON();
            readto(MasterPort, "Normal Boot", 10);
            write_com_log(MasterPort, ctrl_char.ToString());
            Thread.Sleep(500);
            write_com_log(MasterPort, ctrl_char.ToString());
            readto(MasterPort, "<INTERRUPT>", 10);
            mac = zjistiMac(DPSplcserialnumber);
            // A server reply shorter than twelve characters aborts here; ShowError unchecks every
            // node, so the MAC check in Test is skipped as well.
            if (mac.Length < 12)
            {
                ShowError("Chyba při získání MAC adresy: " + mac);
                return;
            }
            // Splits the twelve characters into colon-separated pairs: "a1b2c3d4e5f6" becomes
            // "a1:b2:c3:d4:e5:f6".
            macstring = mac.Substring(0, 2) + ":" + mac.Substring(2, 2) + ":" + mac.Substring(4, 2) + ":" + mac.Substring(6, 2) + ":" + mac.Substring(8, 2) + ":" + mac.Substring(10, 2);
            write_com_log(MasterPort, "setenv ethaddr '" + macstring + "'\n");
            write_com_log(MasterPort, "save\n");
            Thread.Sleep(2000);
            write_com_log(MasterPort, "reset\n");
            Thread.Sleep(10000);
            readto(MasterPort, "localhost login:", 150);
            Thread.Sleep(2000);
            write_com_log(MasterPort, "root\n");
            readto(MasterPort, "Password:", 10);
            Thread.Sleep(2000);
            write_com_log(MasterPort, heslo + "\n");
            Writelog("Přihlášení pomocí nového hesla.");
            readto(MasterPort, "Select:", 10);
            write_com_log(MasterPort, "q");
            readto(MasterPort, "localhost", 10);
            write_com_log(MasterPort, "date\n");
            // Reads until "CE" appears; the returned text, prefixed by readto, is what the check
            // below searches.
            var datecheck = readto(MasterPort, "CE", 10);
            Writelog("Vyčteno RTC: " + datecheck);
            if (System.DateTime.Now.Day < 10)
            {
                datday = "0"+System.DateTime.Now.Day.ToString();
            }
            else
            {
                datday = System.DateTime.Now.Day.ToString();
            }
            if (System.DateTime.Now.Month < 10)
            {
                datmon = "0"+System.DateTime.Now.Month.ToString();
            }
            else
            {
                datmon = System.DateTime.Now.Month.ToString();
            }
            if (System.DateTime.Now.Hour < 10)
            {
                dathou = "0"+System.DateTime.Now.Hour.ToString();
            }
            else
            {
                dathou = System.DateTime.Now.Hour.ToString();
            }
            if (System.DateTime.Now.Minute < 10)
            {
                datmin = "0"+System.DateTime.Now.Minute.ToString();
            }
            else
            {
                datmin = System.DateTime.Now.Minute.ToString();
            }
            if (System.DateTime.Now.Second < 10)
            {
                datsec = "0"+System.DateTime.Now.Second.ToString();
            }
            else
            {
                datsec = System.DateTime.Now.Second.ToString();
            }

            datumCas = System.DateTime.Now.Year.ToString() + "-" +  datmon + "-" + datday + " " + dathou + ":" + datmin + ":" + datsec + "'";
            Writelog("Aktuální datum a čas: " + datumCas);
            // Accepts the day with or without padding between spaces and the hour followed by a
            // colon. Example: at 09:05 on the 7th, " 7 " or " 07 " and " 09:" must appear with the
            // year. Minutes are not compared.
            if (datecheck.Contains(System.DateTime.Now.Year.ToString()) & ((datecheck.Contains(" " + System.DateTime.Now.Day.ToString() + " ") | datecheck.Contains(" " + datday + " ")) & (datecheck.Contains(" " + dathou + ":"))))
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
        /// From the menu, enters the configuration editor but answers "n" to both of its questions,
        /// leaves the menu, then deletes and recreates the project directory that uploadSCP filled.
        /// The node is marked green without checking any output.
        /// </summary>
        private void ConfigRT(TreeNode node)
        {
            readto(MasterPort, "Select:", 100);
            write_com_log(MasterPort, "2");//edit config
            readto(MasterPort, "Autostart SoftPLC RT", 10);
            write_com_log(MasterPort, "n");
            readto(MasterPort, "Edit soft_plc.config", 10);
            write_com_log(MasterPort, "n");
            readto(MasterPort, "Select:", 10);
            write_com_log(MasterPort, "q");
            readto(MasterPort, "localhost", 10);
            write_com_log(MasterPort, "rm -rf /var/SoftPLCProjects\n");
            write_com_log(MasterPort, "mkdir /var/SoftPLCProjects\n");
            Thread.Sleep(5000);
            treeView1.Nodes[11].Checked = false;
            treeView1.Nodes[11].BackColor = Color.LightGreen;
        }

    }
}
