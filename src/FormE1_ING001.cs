/*
 * Runs end-of-line testing of a base board and a processor board, one pair per pass. Start loops
 * from the form's Load handler: it scans both serial numbers, calls Test, then branches on the
 * operator's last dialog answer. Test walks the checked tree-view steps in a fixed order and
 * finishes with server registration and EndTest. The steps use one shared PLC TCP client, the
 * bench supply driver, a Modbus TCP register read and a CAN request sent through the IXXAT VCI
 * native calls declared near the end of the class. Results go to two text boxes through Writelog
 * and Writeprotocol. The first ShowError in a run sets the shared error flag and unchecks every
 * step, so the remaining steps are skipped.
 */
using System;
using System.IO;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO.Ports;
using System.Net;
using ModbusTCP;
using Modbus_Poll_CS;
using System.Text;
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;
using RIGOL;
using System.Runtime.InteropServices;
using System.Linq;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Collections.Generic;
using System.IO.Compression;

namespace AutoTester3
{
    /// <summary>
    /// Runs entirely on the UI thread. Long waits use Thread.Sleep, and the window keeps painting
    /// only through the Application.DoEvents calls in Writelog, Writeprotocol and after each step
    /// in Test.
    /// </summary>
    public class FormE1_ING001 : Form
    {

        public enum UPLCInternalBusDriverCommand : byte
        {
            Range = 0x01,
            CalibrateOffset = 0x02,
            CalibrateSpan = 0x03,
            UseRangesFromWeb = 0x04,
            ReadAI = 0x05,
        }
        private delegate void BarCodeEnd();
        public static int results;
        /// <summary>
        /// Set only by ShowError and cleared at the start of every Test. While it is true, further
        /// ShowError calls do nothing, Evidence skips registration and EndTest shows the ERROR
        /// banner and mails the log.
        /// </summary>
        private bool error = false;
        /// <summary>
        /// Keeps the low 29 bits of a CAN identifier. Combined with UCAN_MSGID_EXT it gives the
        /// canmask 0x9FFFFFFF used by READCAN and the register helpers.
        /// </summary>
        private const uint UCAN_MSGID_MASK29 = 0x1FFFFFFF;
        /// <summary>
        /// Bit 31 of an identifier marks it as extended. SetAcceptance then builds a 29-bit filter,
        /// and CanDataSendRaw sets 0x80 in the length byte.
        /// </summary>
        private const uint UCAN_MSGID_EXT = 0x80000000;
        /// <summary>
        /// One controller found by EnumerateDevices. descr and id identify the device, ctrlIndex
        /// and ctrlType the controller. canid is the id sent, canidresp the reply id let through
        /// the filter, and canmask the filter mask. Being a struct, every method that receives it
        /// works on its own copy.
        /// </summary>
        struct ixxat_descr { public string descr; public Int64 id; public ushort ctrlIndex; public ushort ctrlType; public uint baudrate; public uint canid; public uint canidresp; public uint canmask; }
        /// <summary>
        /// Rebuilt by FindConverter on every pass of Start, with one entry per matching controller;
        /// READCAN always uses the first entry.
        /// </summary>
        ixxat_descr[] devs;
        /// <summary>
        /// One PLC client shared by all board steps. UploadRT, UploadProject, SetRTC, ReadRTC and
        /// FinalSetting first disconnect it, ignoring errors, then connect and log in again, so
        /// they do not depend on the state a previous step left.
        /// </summary>
        private SharkTcpClient client = new SharkTcpClient( // Specify the TCP socket settings.
                        508,
                        TimeSpan.FromSeconds(120.0),
                        TimeSpan.FromSeconds(120.0),
                        ProtocolParser.ChecksumType.None);
        private FindSettings findsetting = new FindSettings();
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        /// <summary>
        /// All server calls go through SEND with a relative script path and query. Callers split
        /// the reply on CR LF or LF and read ';'-separated fields, usually from the second line.
        /// </summary>
        private SendDataToServer SERVER = new SendDataToServer();
        private ModbusTCP.modbusTCP MODBUSTCP = new ModbusTCP.modbusTCP();
        /// <summary>
        /// Bench supply. Channel 1 powers the board and is what PowerRestart and MinPowerTest
        /// switch; channel 2 is set to 24 V at the end of MinPowerTest and switched off in EndTest.
        /// </summary>
        private RIGOL_DP8xx RIGOL_DP832A = new RIGOL_DP8xx();

        private ushort[] TCPvalues = new ushort[1];
        private Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// One-element buffer shared by ModbusTCPReadFunction (filled by SendFc3) and READCAN
        /// (filled from the CAN register value). It keeps its value between runs of the loop.
        /// </summary>
        private ushort[] values = new ushort[1];
        /// <summary>
        /// Register value written by GetReg through READCAN.
        /// </summary>
        private UInt32 val;
        /// <summary>
        /// Trace text that SendCanData builds; READCAN searches it for the word "received" to
        /// decide the CAN result.
        /// </summary>
        private String msgrec;


        /// <summary>
        /// Channel 1 power in watts, read by MinPowerTest after the settle time.
        /// </summary>
        private double power;
        /// <summary>
        /// Raw scanned serial of the base board. It is used for the wrong-board check, clearing its
        /// MAC record, label text and the protocol upload.
        /// </summary>
        private string DPSmainserialnumber;
        /// <summary>
        /// Raw scanned serial of the processor board. It is used for release to programming, MAC
        /// assignment and verification, firmware registration and the protocol upload.
        /// </summary>
        private string DPSplcserialnumber;
        private string DPSADDRESS = "";
        /// <summary>
        /// Sent as the addressing id when Evidence registers the firmware; nothing in this class
        /// assigns another value.
        /// </summary>
        private string addressID = "0";
        private string DPSname;
        /// <summary>
        /// Decides whether Evidence asks about printing. Choosing not to print sets it false, and
        /// it is never set true again while the form lives, so later runs stop asking.
        /// </summary>
        private bool printlabel = true;
        /// <summary>
        /// Full path of the runtime file chosen by UploadRT; CreateLabel strips its folder prefixes
        /// for the label.
        /// </summary>
        private string FW;
        private string TestProjectFolder;
        /// <summary>
        /// Shared reply buffer that most server calls overwrite. Code reading it must do so right
        /// after its own SEND, because CreateLabel and Evidence check whatever the last call left.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;
        /// <summary>
        /// Firmware id from column 3 of the chosen FW row; Evidence sends it to the server as the
        /// uploaded firmware.
        /// </summary>
        private string uploadedFWID;
        private string uploadedFWfile;
        /// <summary>
        /// Comma-terminated list of firmware ids written to the board in this run; Start clears it
        /// on every pass.
        /// </summary>
        private string uploadedFW;
        /// <summary>
        /// MAC as a hex string, obtained from the server or newly allocated by SetMAC; Start clears
        /// it on every pass.
        /// </summary>
        public string mac = "";
        // Defines the address of Shark PLC controller to be used in demonstration.
        private byte plcAddr = 1;

        private System.ComponentModel.IContainer components = null;

        private TextBox TbLog;
        private TextBox TbProtokol;
        private TreeView treeView1;
        private SplitContainer splitContainer4;
        private SplitContainer splitContainer5;
        private SplitContainer splitContainer6;
        private Button BtInfo;

        public FormE1_ING001()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Start contains the whole test loop, so this Load handler returns only when Start exits.
        /// </summary>
        void FormMain_Load(object sender, EventArgs e)
        {
            this.Start();
        }
        /// <summary>
        /// Releases the serial Modbus object when the window closes.
        /// </summary>
        void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUS.Close();
        }
        /// <summary>
        /// Each pass resets run state, reconnects the supply, enumerates CAN converters, reads both
        /// serials and runs Test. FormStart.returnvalue, as left by the dialogs Test opened, then
        /// decides whether to loop, close or stay. The last of those dialogs is the one at the end
        /// of EndTest.
        /// </summary>
        private void Start()
        {
        // Jumping back here repeats all preparation, including the supply connection that EndTest
        // closed and the CAN converter search.
        Start:
            //Priprava programu
            BtInfo.Visible = false;
            // Per-run firmware list and MAC are cleared so nothing from the previous board carries
            // over.
            uploadedFW = "";
            mac = "";

            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

            // Re-checks and greys every step, because ShowError or the steps themselves unchecked
            // them in the previous run.
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = true;
                node.BackColor = Color.LightGray;
            }
            treeView1.SelectedNode = null;
            treeView1.Refresh();

            // Window title comes from the module name FormStart holds.
            Text = FormStart.moduleNAME;
            findpic.FIND("automat", splitContainer5.Panel2, this.Name);

            //Start querying connected Rigol Device
            StartTestRigol();
            //CAN konvertor
            FindConverter();

            //Nacti DPS.
            FormStart.qrcode = null;
            // FormStart.qrcode is nulled just before each scan dialog so that an old value cannot
            // stand in for a new scan.
            FormQRCode formqrcode = new FormQRCode("Načti základní DPS");
            formqrcode.ShowDialog();
            DPSmainserialnumber = FormStart.qrcode;
            // PadLeft affects only the protocol text; for example "123" is logged as "000123",
            // while the field keeps "123".
            Writeprotocol("AUT", "Set mainboard serial code: " + (DPSmainserialnumber ?? "").PadLeft(6, '0'), "OK");

            FormStart.qrcode = null;
            formqrcode = new FormQRCode("Načti procesorovou DPS");
            formqrcode.ShowDialog();
            DPSplcserialnumber = FormStart.qrcode;
            Writeprotocol("AUT", "Set plcboard serial code: " + (DPSplcserialnumber ?? "").PadLeft(6, '0'), "OK");

            //Nacten QR kod, Test.
            if (DPSplcserialnumber == "" || DPSplcserialnumber == null || DPSplcserialnumber == "000000" || DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000")
            {
                // Any missing or all-zero serial repeats the whole preparation, including the
                // supply and converter setup, before scanning again.
                goto Start;
            }

            // Test always ends with EndTest, whose final dialog sets the answer read below.
            Test();

            //Rozhodnuti dalsiho smeru programu
            if (FormStart.returnvalue == 1)
            {
                // Answer 1 starts a new board.
                goto Start;
            }
            else if (FormStart.returnvalue == 2)
            {
                // Answer 2 records "mechanical" in FormStart.work for the caller before closing.
                FormStart.work = "mechanical";
                Close();
            }
            else if (FormStart.returnvalue == 3)
            {
                // Answer 3 closes the window with an empty work value.
                FormStart.work = "";
                Close();
            }
            else if (FormStart.returnvalue == 4)
            {
                // Answer 4 leaves the window open: Start returns without looping, so the result
                // banner stays visible.
                FormStart.work = "";
            }
        }

        /// <summary>
        /// Runs the steps whose nodes are checked, in the order of the tree. A failing step calls
        /// ShowError, which unchecks every node, so all later step blocks are skipped. Evidence
        /// still runs but does nothing on error, and EndTest always runs.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);

            //Smazani oznaceni jednotlivych krocku
            treeView1.SelectedNode = null;

            //Nastavit: error = false
            error = false;

            //Kontrola zda je použita DPS vhodná pro tento výrobek
            if (!Vhodnadeska(FormStart.moduleID, DPSmainserialnumber))
            {
                // A wrong board does not return here. ShowError unchecks all steps, so only the
                // wiring prompt, Evidence (inactive on error) and EndTest follow.
                ShowError("Načtena nevhodná základní deska");
            }
            if (!Vhodnadeska(FormStart.moduleID, DPSplcserialnumber))
            {
                ShowError("Načtena nevhodná procesorová deska");
            }

            // The wiring prompt comes before any step switches the supply on.
            Zapojeni();

            //Test min power
            if (treeView1.Nodes[0].Checked)
            {
                // Leaves channel 1 on when it passes, which the following steps rely on to reach
                // the board.
                MinPowerTest(treeView1.Nodes[0]);
                Application.DoEvents();
            }
            //Download RT
            if (treeView1.Nodes[1].Checked)
            {
                // FindFWs fills FormStart.FW, which UploadRT reads; its result is not checked
                // here.
                FindFWs(FormStart.moduleID);
                Application.DoEvents();
                UploadRT(treeView1.Nodes[1]);
                Application.DoEvents();
            }
            //Download project
            if (treeView1.Nodes[2].Checked)
            {
                // Restarts the board before the project upload, which stops and reloads the
                // application over the fresh connection.
                PowerRestart();
                Application.DoEvents();
                UploadProject(treeView1.Nodes[2]);
                Application.DoEvents();
                // After the image is accepted, the 5 s wait and second power cycle restart the
                // board.
                Thread.Sleep(5000);
                PowerRestart();
            }
            //Set RTC, Set actual date and time to RTC.
            if (treeView1.Nodes[3].Checked)
            {
                // Writes the PC's UTC time and reads it back within a one-minute window.
                SetRTC(treeView1.Nodes[3]);
                Application.DoEvents();
            }

            //Test RS485
            if (treeView1.Nodes[4].Checked)
            {
                // Reads one Modbus TCP register from the board and passes on any nonzero value.
                TestTCP485(treeView1.Nodes[4]);
                Application.DoEvents();
            }

            //Test CAN 3 - Messages counter of system
            if (treeView1.Nodes[5].Checked)
            {
                // TestCAN returns a bool without touching the node, so the colour and unchecking
                // are done here.
                if (TestCAN(treeView1.Nodes[5]))
                {
                    treeView1.Nodes[5].BackColor = Color.LightGreen;
                    treeView1.Nodes[5].Checked = false;
                }
                else
                {
                    treeView1.Nodes[5].BackColor = Color.Red;
                    treeView1.Nodes[5].Checked = false;
                }
                Application.DoEvents();
            }

            //Nastavit a zkontrolovat MAC
            if (treeView1.Nodes[6].Checked)
            {
                // The MAC is written first, then the board is power-cycled, and Kontrolamac
                // confirms it through network discovery. PowerRestart clears the PC's ARP cache,
                // so the changed hardware address is learned again.
                SetMAC();
                PowerRestart();
                Kontrolamac(treeView1.Nodes[6]);
                Application.DoEvents();
            }
            //Test LED
            if (treeView1.Nodes[7].Checked)
            {
                // Operator judgement only; the LEDs are checked by eye through a dialog.
                TestLED(treeView1.Nodes[7]);
                Application.DoEvents();
            }
            //Precte RTC
            if (treeView1.Nodes[8].Checked)
            {
                // When the MAC step ran, the board was power-cycled after SetRTC, so this second
                // comparison also covers the clock surviving that restart.
                ReadRTC(treeView1.Nodes[8]);
                Application.DoEvents();
            }
            //Finalni nastaveni
            if (treeView1.Nodes[9].Checked)
            {
                // FinalSetting, like TestCAN, leaves node colouring to this block.
                if (FinalSetting())
                {
                    treeView1.Nodes[9].BackColor = Color.LightGreen;
                    treeView1.Nodes[9].Checked = false;
                }
                else
                {
                    treeView1.Nodes[9].BackColor = Color.Red;
                    treeView1.Nodes[9].Checked = false;
                }
                Application.DoEvents();
            }

            //Vlozeni  do systemu
            Evidence(FormStart.moduleID);
            // Evidence above registers the firmware only when no error occurred. Node 10 has no
            // step of its own: EndTest runs unconditionally and uploads the protocol and log.
            Application.DoEvents();

            //Ukonceni testovani
            EndTest();
            Application.DoEvents();
        }

        /// <summary>
        /// Measures the power drawn on channel 1 and accepts 0.7 W &lt; power &lt; 1.5 W. On
        /// failure channel 1 is switched off before ShowError, so later power-dependent steps,
        /// already skipped, do not run on a faulty board.
        /// </summary>
        private void MinPowerTest(TreeNode node)
        {
            //Experimental function connection
            RIGOL_DP832A.CH1_Set_ON();
            // The board is given 8 s to start before the single power reading is taken.
            Thread.Sleep(8000);
            RIGOL_DP832A.CH1_ReadPower(ref power);
            // Shortens the reading for display only; for example 1.234 becomes "1.2". The
            // comparison below uses the full value.
            string bufpower = power.ToString().PadRight(4, '0').Substring(0, 3);
            // Both bounds are strict, so exactly 0.7 W or 1.5 W fails.
            if (power > 0.7 & power < 1.5)
            {
                Writelog("Min power(24V DC):  " + bufpower + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + bufpower + "W", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writelog("Min power(24V DC):  " + bufpower + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + bufpower + "W", "ERROR");
                RIGOL_DP832A.CH1_Set_OFF();
                Writelog("Zdroj odpojení.");
                ShowError("Min power (24V DC):  " + bufpower + "W \t\t|BAD|");
                node.BackColor = Color.Red;
                node.Checked = false;
            }
            // Channel 2 is configured and switched on after the test whatever its outcome.
            RIGOL_DP832A.CH2_SetVoltage(24);
            RIGOL_DP832A.CH2_SetCurrent(0.5);
            RIGOL_DP832A.CH2_Set_ON();
        }
        /// <summary>
        /// Verifies the MAC by discovery. It clears the base board's MAC records on the server,
        /// logs in over TCP and runs a UDP device search from every local IPv4 address. It then
        /// looks for a device at the board's fixed address whose serial number, as hex, contains
        /// the MAC stored on the server for the processor board.
        /// </summary>
        private bool Kontrolamac(TreeNode node)
        {
            //Smazáni umístění mac adresy v databazi 
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=promazat_mac_adresy&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Proběhlo smazání všech MAC u MainDPS " + DPSmainserialnumber);
            try
            {
                // Connects without a prior Disconnect, relying on PowerRestart having just closed
                // the client in Test.
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346));
                Writelog("Proběhlo připojení plc.");
            }
            catch
            {
                Writelog("Nebylo možné se připojit!");
                ShowError("Nebylo možné se připojit!");
                return false;
            }
            // Long 45 s timeouts on the shared client.
            client.ChangeTimeouts(new TimeSpan(0, 0, 0, 45), new TimeSpan(0, 0, 0, 45));

            client.Login(plcAddr, "admin", "rw", "");
            Writelog("Proběhlo přihlášení plc.");

            // Prepare the IP address list.
            List<IPAddress> address_list = GetLocalAddresses();
            List<PlcBasicInfo> plcInfo = null;

            // The 5 s pause before the search gives the board time after the login.
            Thread.Sleep(5000);

            // One discovery pass per local interface address. The list returned by one pass is
            // passed into the next, and plcInfo holds what the last pass returned.
            for (int i = 0; i < address_list.Count; i++)
            {
                // Empty remote host and port 0 with the local address and port 8010 as shown; a
                // new UDP client is created and disconnected for each address.
                var connection = new UdpConnectionParameters("", 8010, address_list[i].ToString(), 0); //Create UDP connection string
                var udpclient = new SharkUdpClient(1500, TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(1000));
                udpclient.Connect(connection);                                              //Connect to PLC
                plcInfo = udpclient.GetDevices("admin", "rw", plcInfo, CancellationToken.None);
                udpclient.Disconnect();     //Disconnect from PLC
            }
            // Vycti_mac_ze_systemu returns the 12-character lowercase MAC or, on any failure, a
            // long dashed text. No hex string contains that text, so the match below then always
            // fails.
            string macplc = Vycti_mac_ze_systemu(DPSplcserialnumber);
            for (int i = 0; i < plcInfo.Count; i++)
            {
                // SerialNumber is formatted as lowercase hex and padded to 16 digits. A 12-digit
                // MAC such as "abcdef012345" matches "0000abcdef012345" as a substring.
                string sn = plcInfo[i].SerialNumber.ToString("x");
                Writelog(plcInfo[i].SerialNumber.ToString("x").PadLeft(16, '0'));
                // Both the endpoint text and the serial must match on the same entry; a device at
                // another address with the right serial does not count.
                if ((plcInfo[i].EndPoint?.ToString() ?? "").Contains("192.168.1.10") && (plcInfo[i].SerialNumber.ToString("x").PadLeft(16, '0') ?? "").Contains(macplc.ToLower()))
                {
                    Writelog("mac adresa vyčtena z plc na adrese 192.168.1.10 s mac: " + macplc);
                    Writeprotocol("MAC", "Adresa " + macplc + " nastavena a vyčtena", "OK");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                    return true;
                }
            }
            // Reached when no discovered device matched; the step is marked red but stays checked,
            // unlike the success path.
            Writelog("Nepodařilo se nastavit mac adresu " + macplc);
            Writeprotocol("MAC", "Adresa nenastavena!", "ERROR");
            ShowError("Nepodařilo se nastavit mac adresu");
            node.BackColor = Color.Red;
            return false;
        }
        private bool FindFWs(string moduleid)
        {
            //Vyhledej FW
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";
                int counter = 0;
                // Rows are sized for every reply line after the first; blank lines, such as a
                // trailing one, leave their rows null at the end. For example, header, two rows
                // and an empty line give a 3×4 array with the last row null.
                FormStart.FW = new string[datafromserver.Length - 1, 4];
                foreach (string dataline in datafromserver)
                {
                    if (dataline != "")
                    {
                        rozdelenaradka = dataline.Split(';');
                        FormStart.FW[counter, 0] = rozdelenaradka[4];
                        FormStart.FW[counter, 1] = rozdelenaradka[3];
                        FormStart.FW[counter, 2] = rozdelenaradka[2].Replace("/", @"\");
                        FormStart.FW[counter, 3] = rozdelenaradka[0];
                        // DPSname ends up holding field 6 of the last non-empty row; CreateLabel
                        // and Evidence print it on the label.
                        DPSname = rozdelenaradka[6];
                        Writelog("Nalezený FW #" + counter + ": " + rozdelenaradka[2].Replace(@" / ", @"\"));
                        counter++;
                    }
                }
                return true;
            }
            else
            {
                ShowError("Nebyl nalezen žádný FW!" + "\r\nZkontrolujte napárování FW k výrobku: " + moduleid);
                return false;
            }
        }
        /// <summary>
        /// Uploads the test project. It reconnects, logging in up to twice, stops the running
        /// application and waits for the Stopped state, then reconnects again. It sends the file
        /// whose path the server gives for the module's parameter 73 to "/sys/sexm" and asks the
        /// board to accept the new image.
        /// </summary>
        private bool UploadProject(TreeNode node)
        {

            //nahrani testovaciho projektu

            //Disconnect the connection when opened
            try
            {
                client.Disconnect();
            }
            catch { }
            //Connecting to PLC
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346));
                client.Login(plcAddr, "admin", "rw", "");
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                // Second connect and login attempt; only if this also fails is the step marked
                // red.
                try
                {
                    client.Connect(new TcpConnectionParameters("192.168.1.10", 12346));
                    client.Login(plcAddr, "admin", "rw", "");
                    Writelog("Proběhlo připojení a přihlášení plc.");
                }
                catch
                {
                    Writelog("Připojení a přihlášení plc selhalo.");
                    ShowError("Připojení a přihlášení plc selhalo.");
                    node.BackColor = Color.Red;
                    return false;
                }
            }

           

            try
            {
                client.StopPlcApplication(plcAddr);
                Writelog("zastavení chodu RT");
                // Blocks until the evaluator reports Stopped, polling every 500 ms; any exception
                // ends up in the catch below and only logs.
                WaitForState(client, plcAddr, EvaluatorState.Stopped);
            }
            catch
            {
                Writelog("nezastavil se RT");
            }
            try
            {
                // The stop is followed by a fresh connection before the upload.
                client.Disconnect();
            }
            catch { }
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346));
                client.Login(plcAddr, "admin", "rw", "");
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Writelog("Připojení a přihlášení plc selhalo.");
                ShowError("Připojení a přihlášení plc selhalo.");
                node.BackColor = Color.Red;
                return false;
            }

            //Cesta k testovacimu projektu
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=73", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The server returns the path with doubled backslashes; they are collapsed, for
            // example "a\\b" becomes "a\b".
            TestProjectFolder = datafromserver[0].Replace(@"\\", @"\");

            //Nahrání projektu
            using (FileStream fs = new FileStream(TestProjectFolder, FileMode.Open))
            {
                // The file length is cast to uint for the transfer size, and the upload timestamp
                // is the current UTC time.
                client.SendData(plcAddr,
                                fs,
                                "/sys/sexm",
                                (uint)fs.Length,
                                DateTime.UtcNow,
                                CancellationToken.None);
                Writelog("Proběhlo nahrání projektu");
            }
            try
            {
                client.AcceptNewImage(plcAddr, false, true);
                Writelog("Projekt akceptován.");
            }
            catch
            {
                Writelog("Projekt neakceptován!");
                Writeprotocol("PRJ", "Upload test project", "ERROR");
                ShowError("Projekt neakceptován!");
                node.BackColor = Color.Red;
                return false;
            }

            //Ukonceni
            Writelog("Proběhlo nahrání testovacího projektu");
            Writeprotocol("PRJ", "Upload test project", "OK");

            node.Checked = false;
            node.BackColor = Color.LightGreen;

            return true;
        }
        /// <summary>
        /// Sets the board's real-time clock to the PC's UTC time and verifies it. The comparison
        /// uses timenow, taken at entry, against the value read back after a 1 s pause, which must
        /// fall in the same minute or the next one, also across an hour or day boundary.
        /// </summary>
        private bool SetRTC(TreeNode node)
        {
            DateTime timenow = DateTime.UtcNow;

            //Disconnect the connection when opened
            try
            {
                client.Disconnect();
            }
            catch { }

            //Connecting to PLC
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346));
                client.Login(plcAddr, "admin", "rw", "");
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Writelog("Připojení a přihlášení k PLC se nezdařilo!");
                ShowError("Nepodařilo se přihlásit k plc");
                node.BackColor = Color.Red;
                return false;
            }
            DateTime utcTime;

            // The read before writing is only logged; failure here is ignored.
            try
            {
                String RTCDesc = "Vyčtení RTC před nahráním RTC.";
                utcTime = client.GetPlcUtcRtc(plcAddr);
                Writelog(RTCDesc + utcTime);

            }
            catch { }

            //Writing and reading time from RTC in UTC format
            try { client.SetPlcUtcRtc(plcAddr, DateTime.UtcNow.ToUniversalTime()); } catch { }

            try
            {
                client.SetPlcUtcRtc(plcAddr, DateTime.UtcNow.ToUniversalTime());
                String RTCDescNew = "Proběhlo zapsání času.";
                Writelog(RTCDescNew + DateTime.UtcNow.ToUniversalTime());

            }
            catch
            {
                Writelog("Nastavení času se nezdařilo!");
                ShowError("Nastavení času se nepodařilo!");
                node.BackColor = Color.Red;

                return false;
            }


            // The 1 s pause lets the clock advance before the read-back.
            Thread.Sleep(1000);

            try
            {
                utcTime = client.GetPlcUtcRtc(plcAddr);
                Writelog("Proběhlo vyčtení času UTC." + utcTime);

                Writelog("aktuální pc  čas UTC." + DateTime.UtcNow.ToUniversalTime());

                node.BackColor = Color.LightGreen;
                Writeprotocol("RTC", "Setting", "OK");
            }
            catch
            {
                Writelog("Přečtení času se nezdařilo!");
                Writeprotocol("RTC", "Read", "ERROR");
                ShowError("Nepodařilo se vyčíst RTC.");
                node.BackColor = Color.Red;
                return false;
            }

            //Comparing time read from RTC with PC time

            long rozdilMinut = utcTime.Ticks / TimeSpan.TicksPerMinute - timenow.Ticks / TimeSpan.TicksPerMinute;
            if (rozdilMinut == 0 || rozdilMinut == 1)//pridana moznost rozdilu 1 minuty
            {

            }
            else
            {
                Writelog("Vyčtený čas neodpovídá nastavenému!");
                Writeprotocol("RTC", "Read", "ERROR");
                ShowError("Vyčtený čas neodpovídá nastavenému.");
                node.BackColor = Color.Red;
                return false;
            }
            // Only the full pass unchecks the node; the failure paths above leave it checked but
            // red.
            node.Checked = false;

            return true;
        }

        /// <summary>
        /// Reads the clock without setting it and applies the same one-minute comparison as SetRTC
        /// to a fresh UTC snapshot. A connection failure is reported through ShowError and colours
        /// the node red.
        /// </summary>
        private bool ReadRTC(TreeNode node)
        {
            DateTime timenow = DateTime.UtcNow;

            //Disconnect the connection when opened
            try
            {
                client.Disconnect();
            }
            catch { }

            //Connecting to PLC
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346));
                client.Login(plcAddr, "admin", "rw", "");
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Writelog("Nepodařilo se přihlášení do plc.");
                ShowError("Nepodařilo se přihlášení do plc.");
                node.BackColor = Color.Red;
                return false;
            }

            DateTime utcTime;
            try
            {
                utcTime = client.GetPlcUtcRtc(plcAddr);
                Writelog("Proběhlo vyčtení času UTC." + utcTime);

                Writelog("aktuální pc  čas UTC." + DateTime.UtcNow.ToUniversalTime());

                node.BackColor = Color.LightGreen;
                Writeprotocol("RTC", "Setting", "OK");
            }
            catch
            {
                Writelog("Přečtení času se nezdařilo!");
                Writeprotocol("RTC", "Read", "ERROR");
                ShowError("Nepodařilo se vyčíst RTC.");
                node.BackColor = Color.Red;
                return false;
            }

            //Comparing time read from RTC with PC time

            long rozdilMinut = utcTime.Ticks / TimeSpan.TicksPerMinute - timenow.Ticks / TimeSpan.TicksPerMinute;
            if (rozdilMinut == 0 || rozdilMinut == 1)//pridana moznost rozdilu 1 minuty
            {

            }
            else
            {
                Writelog("Vyčtený čas neodpovídá nastavenému!");
                Writeprotocol("RTC", "Read", "ERROR");
                ShowError("Vyčtený čas neodpovídá nastavenému.");
                node.BackColor = Color.Red;
                return false;
            }
            node.Checked = false;

            return true;
        }
        /// <summary>
        /// Reads register 0x1000, subindex 0, from CAN node 36. The result depends only on whether
        /// any reply frame was seen.
        /// </summary>
        private bool TestCAN(TreeNode node)
        {
            if (READCAN(36, 0x1000, 00))
            {
                Writelog("Test CAN 3 OK.");
                return true;
            }
            else
            {
                Writelog("Test CAN 3 ERROR.");
                ShowError("Test CAN 3 ERROR.");
                return false;
            }
        }
        /// <summary>
        /// Shows the operator a checklist dialog; answer 1 passes, and any other answer, including
        /// closing the dialog, fails. It returns 1 or 0 instead of a bool; Test ignores the value.
        /// </summary>
        private int TestLED(TreeNode node)
        {
            string x = "";
            x = "Překontroluj:\r\n\tLED PWR,RUN fungují\r\n\tLED na RS485 blikají\r\n\tLED na CAN  blikají\r\n\n\r\nVše v pořádku?\r\n";
            FormWhatDoNext formwhatnext = new FormWhatDoNext(x, "Vše OK", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.LightGreen, "");
            formwhatnext.ShowDialog();
            switch (FormStart.returnvalue)
            {
                case 1:
                    {
                        Writelog("Potvrzení vše OK.");
                        goto IfGood;
                    }
                default:
                    {
                        goto IfBad;
                    }
            }

        IfGood:
            Writelog("Uživatel zařízení otestoval a vše je OK.");
            Writeprotocol("TES", "Test LED", "OK");
            node.BackColor = Color.LightGreen;
            node.Checked = false;
            return 1;

        IfBad:
            ShowError("chyba LED, displeje nebo tlačítek");
            Writeprotocol("TES", "Test LED", "ERROR");
            node.BackColor = Color.Red;
            node.Checked = false;
            return 0;
        }
        /// <summary>
        /// Reads holding register 0 of unit 1 over Modbus TCP and passes when the value is greater
        /// than zero. A zero reply or an unchanged zero buffer fails.
        /// </summary>
        private bool TestTCP485(TreeNode node)
        {
            ModbusTCPReadFunction(1, 0);
            if (values[0] > 0)
            {
                Writelog("RS485 komunikuje hodnota: " + values[0]);
                Writeprotocol("RS485", "Test", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                Writelog("RS485 nekomunikuje hodnota: " + values[0]);
                Writeprotocol("RS485", "Test", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RS485 nekomunikuje hodnota: " + values[0]);
                return false;
            }
        }
        /// <summary>
        /// Releases the processor board for programming on the server, then uploads the newest
        /// runtime of the first firmware row typed "U1". The file is copied to a local temp folder,
        /// which EndTest empties, and sent to "/sys/rt" over a fresh connection.
        /// </summary>
        private void UploadRT(TreeNode node)
        {
            //Uvolnit desku k programovani
            string[] data = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Uvolnit DPS k programování");
            // The release counts as successful when the first reply line contains "OK".
            if ((data[0].Contains("OK")) && (data[0] != null))
            {
                Writelog("DPS uvolněna k programování.");

                //Zjisteni nejnovejsiho sw
                int count = FormStart.FW.GetLength(0);
                for (int i = 0; i < count; i++)
                {
                    // Only the first "U1" row is used, because the goto after its upload leaves
                    // the loop.
                    if ((FormStart.FW[i, 0] == "U1"))
                    {
                        uploadedFW = uploadedFW + FormStart.FW[i, 3] + ",";
                        string[] files = Directory.GetFiles(FormStart.FW[i, 2] + @"/RT/", "*.bin");
                        // The newest file is taken as the greatest name in invariant-culture
                        // order. Names must sort like releases: "v09" sorts before "v10", but "v9"
                        // sorts after "v10".
                        Array.Sort<string>(files, StringComparer.InvariantCulture);
                        Writelog("Nalezen RT v: " + files[files.Length - 1].ToString());
                        FW = files[files.Length - 1].ToString();
                        uploadedFWID = FormStart.FW[i, 3];
                        uploadedFWfile = FW;
                        Writeprotocol("RT FW", "Nalezen RT v: " + files[files.Length - 1].ToString(), "OK");

                        // Copy overwrites any same-named file left in the temp folder.
                        System.IO.File.Copy(files[files.Length - 1], @"C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(files[files.Length - 1]), true);
                        string filepatch = @"C:\Pracovni\AT\Tempfiles\" + System.IO.Path.GetFileName(files[files.Length - 1]);
                        Writelog("RT nakopírován do TempFiles:" +filepatch);
                        Thread.Sleep(1000);

                        try
                        {
                            client.Disconnect();
                        }
                        catch { }
                        //Connecting to PLC
                        try
                        {
                            client.Connect(new TcpConnectionParameters("192.168.1.10", 12346));
                            client.Login(plcAddr, "admin", "rw", "");
                            Writelog("Proběhlo připojení a přihlášení plc.");
                        }
                        catch
                        { 
                            Writelog("Připojení a přihlášení plc selhalo.");
                            node.BackColor = Color.Red;
                            node.Checked = false;
                            break;
                        }

                        //start upload
                        using (FileStream fs = new FileStream(filepatch, FileMode.Open))
                        {
                            Writelog("Probíhá nahrávání RT...");
                            client.SendData(plcAddr, fs, "/sys/rt", (uint)fs.Length, DateTime.UtcNow, CancellationToken.None);
                            Thread.Sleep(2000);
                        }
                        goto data1;
                    }
                }
            }
            else
            {
                MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + data[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + data[0]);
            }
            // Reached when release or connection failed or no row has type "U1". After a failed release
            // ShowError has already set error, so this call shows nothing.
            ShowError("Nebylo možné nahrát RT!");
            node.BackColor = Color.Red;
            node.Checked = false;
            return;
            data1:
            Writelog("Proběhlo nahrání RT");
            node.BackColor = Color.LightGreen;
            node.Checked = false;
        }
        /// <summary>
        /// Restores factory settings over a fresh connection. A true result is followed by an 8 s
        /// wait. An exception or a false result is logged, reported through ShowError and returns
        /// false.
        /// </summary>
        private bool FinalSetting()
        {
            //Resetovani všech hodnot v PLC do továrního nastavení.;
            //Disconnect the connection when opened
            try
            {
                client.Disconnect();
            }
            catch { }
            //Connecting to PLC
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346));
                client.Login(plcAddr, "admin", "rw", "");
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Writelog("Nepodařilo se připojit a přihlásit plc.");
                ShowError("Nepodařilo se připojit k plc");
                return false;
            }

            try
            {
                if (client.ResetToFactoryDefaults(plcAddr))
                {
                    Thread.Sleep(8000);
                    Writelog("Proběhla funkce ResetToFactoryDefaults.");
                }
                else
                {
                    Writelog("Chyba funkce ResetToFactoryDefaults");
                    Writeprotocol("RST", "Reset to factory default", "ERROR");
                    ShowError("Nepodařil se reset dotovárního nastavení.");
                }
            }
            catch
            {
                Writelog("Chyba funkce ResetToFactoryDefaults");
                Writeprotocol("RST", "Reset to factory default", "ERROR");
                ShowError("Nepodařil se reset dotovárního nastavení.");
                return false;
            }
            if (error) return false;
            Writeprotocol("RST", "Reset to factory default", "OK");

            Writelog("Konec testu.");
            return true;
        }

        /// <summary>
        /// Uploads protocol and log for both serial numbers with the error state, switches off both
        /// supply channels and closes the supply connection, which Start reopens. It then empties
        /// the temp folder, shows the OK or ERROR banner and asks how to continue. The answer is
        /// left in FormStart.returnvalue for Start.
        /// </summary>
        private bool EndTest()
        {
            try
            {
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "log", TbLog.Text, error);

                // Both channels are switched off before the board is removed.
                RIGOL_DP832A.CH1_Set_OFF();
                RIGOL_DP832A.CH2_Set_OFF();
                TbLog.AppendText(DateTime.Now.ToString() + ": " + "Power source OFF " + "\r\n");

                Thread.Sleep(1000);
                RIGOL_DP832A.Close();

                //clean the temp file
                DirectoryInfo di = new DirectoryInfo("C:\\Pracovni\\AT\\Tempfiles");

                // Deletes every file and subfolder of the temp folder, including runtime copies
                // from UploadRT.
                foreach (FileInfo file in di.GetFiles())
                {
                    file.Delete();
                }
                foreach (DirectoryInfo subDirectory in di.GetDirectories())
                {
                    subDirectory.Delete(true);
                }

                //kontrola chyba test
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
                    email.SEND(this.Name, TbLog.Text);
                }

                TbLog.AppendText(DateTime.Now.ToString() + ": " + "Remove board... " + "\r\n");
                FormWhatDoNext formwhatnext = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                formwhatnext.ShowDialog();
                return (true);
            }
            catch (InvalidCastException)
            {
                // Any exception in the sequence is shown in a message box, and the method still
                // returns true.
                MessageBox.Show("Resource selected must be a message-based session");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return (true);
        }
        /// <summary>
        /// Assigns a MAC to the processor board. It clears any MAC recorded against the base board,
        /// then reuses the processor board's recorded MAC or asks the server for a new one. The hex
        /// text is parsed and written to the PLC. Any failure, whether connecting, a short server
        /// reply or bad hex, ends in the same catch.
        /// </summary>
        private bool SetMAC()
        {
            mac = "";
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346));
                Writelog("PLC je připojené.");

                //nastaveni dlouheho timeoutu
                TimeSpan timeout = new TimeSpan(0, 0, 0, 45);
                client.ChangeTimeouts(timeout, timeout);

                client.Login(plcAddr, "admin", "rw", "");

                //Generuj a prirad k SN MainDPS mac adresu
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                // The board-info reply holds its record on the second line, with 8 ';' fields when
                // complete; field 7 holds the MAC list.
                rozdelenaradka = datafromserver[1].Split(';');
                if (rozdelenaradka.Length == 8) //overeni delky pole - pokud -1, zarizeni jeste nebylo pridelena zadna mac
                {
                    if (rozdelenaradka[7] != "")
                    {
                        datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=promazat_mac_adresy&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                        Writelog("Byla smazána MAC v základní desce!");
                    }
                }

                //generuj a uloz mac k plc.
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSplcserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                rozdelenaradka = datafromserver[1].Split(';');
                if (rozdelenaradka.Length == 8 && rozdelenaradka[7] != "") //overeni delky pole - pokud -1, zarizeni jeste nebylo pridelena zadna mac
                {
                    // Field 7 may list several MACs separated by '~'; only the first is used.
                    string[] dataline = rozdelenaradka[7].Split('~');
                    mac = dataline[0];
                    Writelog("DPS: " + DPSplcserialnumber + " Již obsahuje MAC adresu: " + mac);
                }
                else
                {
                    mac = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_vyrobku=" + FormStart.moduleID, "");
                    Writelog(" Pro DPS: " + DPSplcserialnumber + " byla vygenerována nová mac adresa: " + mac);
                }        
                // Parsed as hex, for example "1A2B" becomes 0x1A2B = 6699. Text that is not hex
                // throws and lands in the catch.
                client.SetMacAddress(plcAddr, UInt64.Parse(mac, System.Globalization.NumberStyles.AllowHexSpecifier));
                Writelog("Proběhlo nastavení mac adresy: " + mac);
                return true;
            }
            catch
            {
                Writelog("Nepodařilo se připojit k PLC.");
                ShowError("Nebylo možné se připojit!");
                return false;
            }
        }
        /// <summary>
        /// Builds a TESTED label after checking that datafromserver's first line is "OK;" followed
        /// by the base board serial. It reads whatever reply datafromserver holds when it is
        /// called.
        /// </summary>
        private void CreateLabel(string idvyrobku)
        {
            if (error == false)
            {
                Writelog("Seznam nahraných FW: " + uploadedFWID);
                if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                {
                    Writeprotocol("AUT", "Tested, registrated", "OK");
                    DialogResult dialogresultPrinter = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Chcete vytisknout označovací štítek?\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2);
                    if (dialogresultPrinter == DialogResult.Yes)
                    {
                        string name1 = "Otestovano na: " + FormStart.kazetaNAME;
                        string name2 = "PN: " + FormStart.moduleID + " ADR: " + DPSADDRESS;
                        string name3 = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FW.Replace(@"L:\WORK-Elektro\ISO\FW\", "").Replace(@"VYROBA\", "");
                        string name4 = FormStart.uzivatelJmeno;
                        string name5 = System.DateTime.Now.ToString();
                        string name6 = DPSmainserialnumber;
                        string name7 = DPSmainserialnumber;
                        string name8 = "TESTED";
                        string name9 = "1";
                        string name0 = FormStart.printerNAME;
                        PrintLabelviamng cLabel = new PrintLabelviamng();
                        cLabel.Print(name1, name2, name3, name4, name5, name6, name7, name8, name9, name0);
                        printlabel = true;
                    }
                }
                else
                {

                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    Writeprotocol("AUT", "Tested, registrated", "ERROR");
                }
            }
        }
        /// <summary>
        /// Registers the uploaded firmware against the processor board together with order item,
        /// addressing id, fixture, operator and firmware id. It succeeds when the reply's first
        /// line is exactly "OK;" followed by the processor serial, and then may print a TESTED
        /// label.
        /// </summary>
        private void Evidence(string idvyrobku)
        {
            if (error == false)
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + uploadedFWID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (datafromserver[0] == "OK;" + DPSplcserialnumber)
                {
                    Writeprotocol("AUT", "Tested, registrated", "OK");

                    //Zeptej se na tisk stitku
                    if (printlabel == true)
                    {
                        FormWhatDoNext formwhatnext = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        formwhatnext.ShowDialog();

                        // In this dialog button 1 is "do not print" and button 3 is "print". Any
                        // other answer also disables printing, and printlabel stays false for the
                        // rest of the form's life.
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                {
                                    printlabel = false;
                                    break;
                                }
                            case 3:
                                {
                                    string name1 = "Otestovano na: " + FormStart.kazetaNAME;
                                    string name2 = "PN: " + FormStart.moduleID;
                                    string name3 = DPSname + "  SN: " + DPSmainserialnumber;
                                    string name4 = FormStart.uzivatelJmeno;
                                    string name5 = System.DateTime.Now.ToString();
                                    string name6 = DPSmainserialnumber;
                                    string name7 = DPSmainserialnumber;
                                    string name8 = "TESTED";
                                    string name9 = "1";
                                    string name0 = FormStart.printerNAME;
                                    PrintLabelviamng cLabel = new PrintLabelviamng();
                                    cLabel.Print(name1, name2, name3, name4, name5, name6, name7, name8, name9, name0);
                                    printlabel = true;
                                    break;
                                }
                            default:
                                {
                                    printlabel = false;
                                    break;
                                }
                        }
                    }                                              
                }
                else
                {

                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    Writeprotocol("AUT", "Tested, registered", "ERROR");
                }
            }

        }
        /// <summary>
        /// Returns the board's first recorded MAC in lowercase when it has exactly 12 characters,
        /// for example "ABCDEF012345" becomes "abcdef012345". A wrong length, an empty field or a
        /// record without 8 fields is logged, reported through ShowError and answered with a dashed
        /// text that cannot match a hex serial.
        /// </summary>
        private string Vycti_mac_ze_systemu(string SNdeskaSmac)
        {
            string mac = "  -------------------- mac adresa nevyctena ze systemu  ------------------ ";
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SNdeskaSmac, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[1].Split(';');
            if (rozdelenaradka.Length == 8) //overeni delky pole - pokud -1, ustrojí ještě nebylo pridelena zadna mac
            {
                if (rozdelenaradka[7] != "")
                {
                    string[] dataline = rozdelenaradka[7].Split('~');
                    mac = dataline[0];
                    Writelog("DPS: " + SNdeskaSmac + " Obsahuje MAC adresu: " + mac);
                    if (mac.Length == 12)
                    {
                        return mac.ToLower();
                    }
                    else
                    {
                        Writelog("DPS: " + SNdeskaSmac + " obsahuje mac adresu ve špatném formátu( " + mac.ToLower() + " ) !!!!!");
                    }
                }
                else
                {
                    Writelog("DPS: " + SNdeskaSmac + " nemá přiřazenou mac !!!!!");
                }
            }
            else
            {
                Writelog("DPS: " + SNdeskaSmac + " - chybně vyčtený data!!!!!");
            }
            ShowError("mac adresa nevyctena ze systemu:");
            return "---------------------- mac adresa nevyctena ze systemu  -------------------";
        }

        /// <summary>
        /// Power-cycles the board. It logs out and disconnects the shared client, switches channel
        /// 1 off, clears the PC's ARP cache, waits 3 s, switches channel 1 back on and waits 1 s.
        /// It always returns true.
        /// </summary>
        private bool PowerRestart()
        {
            //Power restart
            try
            {
                client.Logout(plcAddr);
                Writelog("PLC odhlášení.");
                client.Disconnect();
                Writelog("PLC odpojení.");
            }
            catch
            {
                Writelog("Nepodařilo se odhlásit.");
                // A failed logout or disconnect goes through ShowError, so it marks the whole run
                // as failed.
                ShowError("Nebylo možné se připojit!");

            }
            RIGOL_DP832A.CH1_Set_OFF();
            Writelog("Zdroj odpojení.");
            Process process2 = new System.Diagnostics.Process();
            ProcessStartInfo startInfo2 = new System.Diagnostics.ProcessStartInfo();
            startInfo2.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
            startInfo2.FileName = "cmd.exe";
            // "arp -d" runs in its own console through cmd and is not waited for; only the 3 s
            // pause separates it from power-on. Clearing the cache means the next connection
            // learns the board's hardware address again, which changes after SetMAC.
            startInfo2.Arguments = "/C arp -d";
            process2.StartInfo = startInfo2;
            process2.Start();
            Writelog("Vyčištění arp tabulky.");
            Thread.Sleep(3000);
            RIGOL_DP832A.CH1_Set_ON();
            Writelog("Zdroj připojení");
            Thread.Sleep(1000);
            return (true);
        }

        /// <summary>
        /// Serial data handler: after 10 ms it discards whatever arrived and answers with the fixed
        /// frame shown in the table, without checking the request. Exceptions are swallowed.
        /// </summary>
        private void Testcomkontrola2(object sender, SerialDataReceivedEventArgs e)/* Test COM1 - MMI COM, onboard*/
        {
            try
            {
                SerialPort serialPort = (SerialPort)sender;
                System.Threading.Thread.Sleep(10);
                serialPort.ReadExisting();
                //+---------------------------------------+-------------+--------------+--------+------+------+------------+----------+------+--------+
                //|               RecvFrame               | RegisterNum | RegisterType | Offset | Fun  | Type | RecvLength | SendFrame | Sent |  CRC   |
                //+---------------------------------------+-------------+--------------+--------+------+------+------------+----------+------+--------+
                //| 01 03 02 00 02 39 85                  |           1 | Holding      |      0 |    3 |   52 |          7 | No       |   No |   TRUE |
                //+---------------------------------------+-------------+--------------+--------+------+------+------------+----------+------+--------+              
                byte[] cislo2 = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x02, 0x39, 0x85 };
                serialPort.Write(cislo2, 0, cislo2.Length);
            }
            catch { }
        }
        /// <summary>
        /// Same pattern as Testcomkontrola2 but answers with the frame in this table.
        /// </summary>
        private void Testcomkontrola3(object sender, SerialDataReceivedEventArgs e)/* Test COM3*/
        {
            try
            {
                SerialPort serialPort = (SerialPort)sender;
                System.Threading.Thread.Sleep(10);
                serialPort.ReadExisting();

                //+---------------------------------------+-------------+--------------+--------+------+------+------------+----------+------+--------+
                //|               RecvFrame               | RegisterNum | RegisterType | Offset | Fun  | Type | RecvLength | SendFrame | Sent |  CRC   |
                //+---------------------------------------+-------------+--------------+--------+------+------+------------+----------+------+--------+
                //| 01 03 02 00 03 F8 45                  |           1 | Holding      |      0 |    3 |   52 |          7 | No       |   No |   TRUE |
                //+---------------------------------------+-------------+--------------+--------+------+------+------------+----------+------+--------+              
                byte[] cislo3 = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x03, 0xF8, 0x45 };
                serialPort.Write(cislo3, 0, cislo3.Length);
            }
            catch { }


        }

        /// <summary>
        /// Only the first call per run has an effect. It offers an error label, writes the message
        /// to the protocol, unchecks every step so Test skips the rest, and sets error. Later calls
        /// return at once, so their messages appear nowhere.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (error == false)
            {
                FormWhatDoNext formwhatnext = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                formwhatnext.ShowDialog();

                switch (FormStart.returnvalue)
                {
                    case 1:
                        {
                            chyba = chyba.PadRight(130, ' ');
                            string name1 = "ERROR: ";
                            string name2 = chyba.Substring(0, 60);
                            string name3 = chyba.Substring(60, 70);
                            string name4 = FormStart.uzivatelJmeno;
                            string name5 = System.DateTime.Now.ToString();
                            string name6 = DPSmainserialnumber;
                            string name7 = DPSmainserialnumber;
                            string name8 = "ERROR";
                            string name9 = "1";
                            string name0 = FormStart.printerNAME;
                            PrintLabelviamng cLabel = new PrintLabelviamng();
                            cLabel.Print(name1, name2, name3, name4, name5, name6, name7, name8, name9, name0);
                            break;
                        }
                    case 3:
                        {
                            break;
                        }
                }

                // The protocol gets the padded text when a label was printed and the original
                // otherwise.
                TbProtokol.AppendText(DateTime.Now.ToString() + " " + "ERROR: " + chyba + "\r\n");

                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }

        }
        /// <summary>
        /// Connects to the supply with the IP and port from settings, passing ShowError as its
        /// error callback. If the identification string names the expected model, channel 1 is
        /// switched off and preset to 1 A and 24 V. Otherwise the operator is told and the run
        /// continues.
        /// </summary>
        private void StartTestRigol()
        {
            RIGOL_DP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")), ShowError);
            Thread.Sleep(100);

            string PowerIDN;
            RIGOL_DP832A.GetIDN(out PowerIDN);

            if (PowerIDN.Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                Writelog("Power source RigolDP832 connected.");
                RIGOL_DP832A.CH1_Set_OFF();
                RIGOL_DP832A.CH1_SetCurrent(1);
                RIGOL_DP832A.CH1_SetVoltage(24);
            }
            else
            {
                Writelog("Power source RigolDP832 not connected!");
                MessageBox.Show("Power source RigolDP832 not connected!\r\n");
            }
        }

        /// <summary>
        /// Opens the clicked picture's file with the program Windows associates with it.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox picturebox = sender as PictureBox;

            if (picturebox != null)
            {
                Process.Start(picturebox.ImageLocation);
            }
        }
        /// <summary>
        /// Polls the evaluator state every 500 ms until it equals stateToWaitFor. It has no time
        /// limit, so it returns only when the state is reached or a call throws.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor)
        {
            PlcStatistics status;
            do
            {
                client.GetPlcStatistics(plcAddr, out status);
                string bufer = Convert.ToString(status.EvalState);
                Thread.Sleep(500);
            } while (!(status.EvalState == stateToWaitFor));
        }
        /// <summary>
        /// Same polling, but either of the two states ends the wait.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)
        {
            PlcStatistics status;
            do
            {
                client.GetPlcStatistics(plcAddr, out status);
                string bufer = Convert.ToString(status.EvalState);

                Thread.Sleep(500);
            } while (!(status.EvalState == stateToWaitFor || status.EvalState == stateToWaitFor2));
        }
        /// <summary>
        /// Appends a timestamped line to the log box and pumps messages so the line appears while
        /// the UI thread is busy.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }
        /// <summary>
        /// Pads "fce: message" with spaces to 70 characters before "|Status|", so statuses line up
        /// in the fixed-width protocol box. "RTC: Setting" (12 characters) gets 58 spaces; text
        /// longer than 70 gets none.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();

            string Writetext = fce + ": " + message;
            int diff = 70 - Writetext.Length;
            string final = Writetext;

            for (int i = 0; i < diff; i++)
            {
                final = final + " ";
            }

            TbProtokol.AppendText(DateTime.Now.ToString() + " " + final + "|" + Status + "|\r\n");

            Application.DoEvents();
        }
        /// <summary>
        /// Checks a scanned board against the product's allowed components. It passes when field 0
        /// of any allowed row equals field 1 of the board's info record. Otherwise it shows the
        /// required board for each allowed row whose field 1 equals field 6 of the product's first
        /// firmware row, and returns false. Any exception, such as a short reply, also returns
        /// false.
        /// </summary>
        private bool Vhodnadeska(string idvyrobku, string DPSSerialNumber)
        {
            try
            {
                string[] weAllowedDPSID = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                weAllowedDPSID[0] = "";
                string[] defaultDPSID = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                defaultDPSID[0] = "";
                string[] dpsinfo = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSSerialNumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                dpsinfo[0] = "";

                foreach (string dataline in weAllowedDPSID)
                {
                    if (dataline != "")
                    {
                        if (dataline.Split(';')[0] == dpsinfo[1].Split(';')[1])
                        {
                            Writelog("DPS: " + DPSSerialNumber + " je vhodná pro tento výrobek.");
                            return true;
                        }
                    }
                }

                foreach (string dataline in weAllowedDPSID)
                {
                    if (dataline != "")
                    {
                        if (dataline.Split(';')[1] == defaultDPSID[1].Split(';')[6])
                        {
                            MessageBox.Show("Musí být použita deska: " + defaultDPSID[1].Split(';')[6]);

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

        /// <summary>
        /// Collects the IPv4 unicast addresses of every interface that is up. IPv6 addresses and
        /// down interfaces are left out.
        /// </summary>
        private static List<IPAddress> GetLocalAddresses()
        {
            List<IPAddress> address_list = new List<IPAddress>();
            // Obtain the addresses.
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up)
                    continue;

                foreach (UnicastIPAddressInformation u_info in nic.GetIPProperties().UnicastAddresses)
                {
                    if (u_info.Address.AddressFamily != AddressFamily.InterNetwork)
                        continue;
                    address_list.Add(u_info.Address);
                }
            }
            return address_list;
        }

        /// <summary>
        /// Returns a rewound copy of the file, gzip-compressed when doCompression is set and
        /// compression pays off. The compressed form is also rejected for names ending
        /// "credentials.cfg" and when the name with ".gz" fails ValidateFileName. When compression
        /// is used, sRemoteName gets ".gz" appended.
        /// </summary>
        static MemoryStream CreateStreamToSend(FileStream fs, bool doCompression, ref string sRemoteName)
        {
            using (MemoryStream ms = new MemoryStream((int)fs.Length))
            {
                if (doCompression)
                {
                    // leaveOpen is true so ms stays usable after the gzip stream is disposed;
                    // disposing it flushes the last compressed bytes into ms before the length
                    // comparison.
                    using (GZipStream gzipStream = new GZipStream(ms, CompressionMode.Compress, true))
                    {
                        fs.CopyTo(gzipStream);
                    }
                }

                bool useCompressionResult = doCompression  // No reason to do extra work if the user didn't want to compress.
                    && !fs.Name.EndsWith("credentials.cfg")  // Critical config files should not be compressed.
                    && fs.Length > ms.Length;  // Don't send the compressed version if it's somehow bigger.

                if (useCompressionResult)
                {
                    string nameWithGzipExtension = sRemoteName + ".gz";
                    if (ValidateFileName(nameWithGzipExtension))
                    {
                        sRemoteName = nameWithGzipExtension;
                    }
                    else
                    {
                        useCompressionResult = false;
                    }
                }

                MemoryStream resultStream;

                if (!useCompressionResult)
                {
                    // Copy the original file.
                    resultStream = new MemoryStream((int)fs.Length);
                    // The compression pass read fs to its end, so it is rewound before the
                    // uncompressed copy.
                    fs.Position = 0;
                    fs.CopyTo(resultStream);
                }
                else
                {
                    // Copy the compressed result.
                    resultStream = new MemoryStream((int)ms.Length);
                    ms.Position = 0;
                    ms.CopyTo(resultStream);
                }

                resultStream.Position = 0;  // Don't forget to rewind.
                return resultStream;
            }
        }

        /// <summary>
        /// Accepts only names starting "/d/web/" whose length, minus the three characters of "/d/",
        /// is under 31. "/d/web/a.bin.gz" has 15 characters, giving 12, which is accepted.
        /// </summary>
        static bool ValidateFileName(string name)
        {
            if (name.StartsWith("/d/web/"))
            {
                return (name.Length - "/d/".Length < 31);
            }

            return false;
        }

        /// <summary>
        /// Shows the wiring picture for the module and waits for confirmation. The picture lives in
        /// a folder named after the module number rounded down to thousands; for example module
        /// 1234 gives folder 1000 and subfolder PN1234. A missing file only warns, and the dialog
        /// still opens with that path.
        /// </summary>
        void Zapojeni()
        {
            int number = (Convert.ToInt16(FormStart.moduleID) / (1000)) * 1000;
            string filepatch = @"L:\WORK-Elektro\ISO\VYROBKY\" + number + @"\PN" + FormStart.moduleID + @"\automat\vefixture.jpg";
            Writelog(filepatch);
            if (File.Exists(filepatch) != true)
            {
                MessageBox.Show("Nebyl nalezen obrázek:\r\n" + filepatch, "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

            }
            FormWhatDoNext formwhatnext = new FormWhatDoNext("Zapojte dle obrázku ", "Zapojeno", "", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, filepatch);
            formwhatnext.ShowDialog();
        }
        /// <summary>
        /// Enumerates the CAN converters and stores them in devs, logging each description. The
        /// enumeration's return code is not used.
        /// </summary>
        private void FindConverter()
        {
            List<ixxat_descr> descr_list = new List<ixxat_descr>();
            UInt32 res = EnumerateDevices(ref descr_list);

            devs = descr_list.ToArray();
            foreach (ixxat_descr descr in devs)
            {
                Writelog("Nalezen převodník: " + descr.descr);
            }
        }

        #region ModbusTCP High level part
        /// <summary>
        /// Opens a new Modbus TCP connection to the board for each read, reads one register with
        /// function 3 into values, and closes it.
        /// </summary>
        private void ModbusTCPReadFunction(byte address, UInt16 register)
        {
            MODBUSTCP.Connect(findsetting.FindValueOf("BoardIP"), 502);
            MODBUSTCP.SendFc3(address, register, 1, ref values);
            MODBUSTCP.Close();
        }
        #endregion ModbusTCP High level part
        #region CAN converter part
        /// <summary>
        /// Sets 250 kbit/s and the mask on the first converter and asks GetReg for the register. It
        /// passes when the SendCanData trace contains "received", which is added whenever a read
        /// returned a frame. GetReg works on its own copy of devs[0] and sets its own ids from the
        /// node number.
        /// </summary>
        private bool READCAN(UInt32 nodeid, UInt32 register, byte subindex)
        {
            msgrec = "";
            if (devs == null || devs.Length == 0)
            {
                Writelog("CAN převodník nenalezen.");
                return false;
            }
            devs[0].baudrate = Convert.ToUInt32(250000);
            devs[0].canmask = UCAN_MSGID_EXT | UCAN_MSGID_MASK29;
            devs[0].canid = 0x601;
            GetReg(devs[0], nodeid, register, subindex, ref val, ref msgrec);
            values[0] = (UInt16)val;
            Writelog("CAN data: " + msgrec);
            if (msgrec.Contains("received"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 vciInitialize();
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 vciFormatError(UInt32 hrError, Byte[] pszText, UInt32 dwLength);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 vciEnumDeviceOpen(ref UInt32 hEnum);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 vciEnumDeviceNext(UInt32 hEnum, Byte[] pInfo);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 vciEnumDeviceClose(UInt32 hEnum);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 vciDeviceOpen(ref Int64 rVciid, ref UInt32 phDevice);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 vciDeviceClose(UInt32 hDevice);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 vciDeviceGetCaps(UInt32 hDevice, UInt16[] pCaps);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 canControlOpen(UInt32 hDevice, UInt16 dwCanNo, ref UInt32 phCanCtl);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 canControlStart(UInt32 hCanCtl, Boolean fStart);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 canControlInitialize(UInt32 hCanCtl,
                                    byte bMode, byte bBtr0, byte bBtr1);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 canControlSetAccFilter(UInt32 hCanCtl,
                                    Boolean fExtend, UInt32 dwCode,
                                    UInt32 dwMask);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 canControlGetStatus(UInt32 hCanCtl, Byte[] pStatus);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 canControlClose(UInt32 hCanCtl);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 canChannelOpen(UInt32 hDevice, UInt32 dwCanNo, Boolean fExclusive, ref UInt32 phCanChn);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 canChannelInitialize(UInt32 hCanChn,
                                    UInt16 wRxFifoSize, UInt16 wRxThreshold,
                                    UInt16 wTxFifoSize, UInt16 wTxThreshold);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 canChannelActivate(UInt32 hCanChn, bool fEnable);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 canChannelPostMessage(UInt32 hCanChn, Byte[] pCanMsg);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 canChannelReadMessage(UInt32 hCanChn, UInt32 dwTimeout, Byte[] pCanMsg);
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 canChannelClose(UInt32 hCanChn);



        /// <summary>
        /// Walks the VCI device enumerator. For each device it takes the first 7 bytes of the
        /// object data as the id and bytes 48 onward, up to the first zero, as a UTF-8 description.
        /// It then reads the device's capabilities and adds one entry per controller whose
        /// capability word has high byte 1. A nonzero result from opening, capability reading or
        /// closing ends the walk and is returned after the enumerator is closed.
        /// </summary>
        static UInt32 EnumerateDevices(ref List<ixxat_descr> descr_list)
        {
            UInt32 res;
            res = vciInitialize();
            UInt32 hEnum = 0;
            Byte[] vciObjectId = new Byte[1024];
            res = vciEnumDeviceOpen(ref hEnum);
            if (res != 0) return res;
            while (vciEnumDeviceNext(hEnum, vciObjectId) == 0)
            {
                Byte[] vciid = new Byte[8];
                Byte[] buf = new Byte[128];

                // Only 7 bytes are copied, so the eighth byte of the Int64 id is always zero.
                Array.Copy(vciObjectId, 0, vciid, 0, 7);
                Int64 id = BitConverter.ToInt64(vciid, 0);

                List<Byte> descrbuf = new List<Byte>();
                for (int i = 48; i <= 176; i++)
                {
                    if (vciObjectId[i] != 0)
                        descrbuf.Add(vciObjectId[i]);
                    else
                        break;
                }
                string descr = Encoding.UTF8.GetString(descrbuf.ToArray());
                ixxat_descr _descr = new ixxat_descr();
                _descr.descr = descr;
                _descr.id = id;

                UInt32 hDevice = 0;
                res = vciDeviceOpen(ref id, ref hDevice);
                if (res != 0)
                    break;
                UInt16[] vciControl = new UInt16[33];
                res = vciDeviceGetCaps(hDevice, vciControl);
                if (res != 0)
                    break;
                Byte[] error = new Byte[256];
                vciFormatError(res, error, 256);
                res = vciDeviceClose(hDevice);
                if (res != 0)
                    break;

                // vciControl[0] holds the controller count, and entries 1..n describe the
                // controllers. Index i becomes ctrlIndex, so a device with two matching
                // controllers yields two entries with the same id.
                UInt16 n = vciControl[0];
                for (UInt16 i = 0; i < n; i++)
                {
                    if (((vciControl[1 + i] >> 8) & 0xff) == 0x1)
                    {
                        _descr.ctrlType = vciControl[1 + i];
                        _descr.ctrlIndex = i;
                        descr_list.Add(_descr);
                    }

                }
            }
            if (res != 0)
            {
                vciEnumDeviceClose(hEnum);
                return res;
            }
            else
            {
                res = vciEnumDeviceClose(hEnum);
                return res;
            }
        }
        /// <summary>
        /// Maps a supported bitrate to its two timing bytes, for example 250000 to 0x01 and 0x1c,
        /// and initialises the controller. Any other bitrate returns 1 without touching the
        /// controller.
        /// </summary>
        static UInt32 SetCanBitrate(UInt32 controlHandle, UInt32 bitrate)
        {
            //										 Timing (Rate, SP%, SJW)
            //										 10  K, 75%, 1
            //										 20  K, 75%, 1
            //										 50  K, 75%, 1
            //										 100 K, 75%, 1
            //										 125 K, 75%, 1
            //										 250 K, 75%, 1
            //										 500 K, 75%, 1
            //										 800 K, 80%, 1
            //										 1   M, 75%, 1

            byte bt0 = 0, bt1 = 0;
            switch (bitrate)
            {
                case 10000://10K
                    bt0 = 0x31;
                    bt1 = 0x1c;
                    break;
                case 20000://20K
                    bt0 = 0x18;
                    bt1 = 0x1c;
                    break;
                case 50000://50K
                    bt0 = 0x09;
                    bt1 = 0x1c;
                    break;
                case 100000://100K
                    bt0 = 0x04;
                    bt1 = 0x1c;
                    break;
                case 125000://125K
                    bt0 = 0x03;
                    bt1 = 0x1c;
                    break;
                case 250000://250K
                    bt0 = 0x01;
                    bt1 = 0x1c;
                    break;
                case 500000://500K
                    bt0 = 0x00;
                    bt1 = 0x1c;
                    break;
                case 800000://800K
                    bt0 = 0x00;
                    bt1 = 0x16;
                    break;
                case 1000000://1M
                    bt0 = 0x00;
                    bt1 = 0x14;
                    break;
                default:
                    return 1;
            }
            return canControlInitialize(controlHandle, 0x03 /*Normal mode + timer style*/, bt0, bt1);
        }
        /// <summary>
        /// Builds the acceptance filter from the reply id and mask. Both are shifted left by one,
        /// and bit 0 carries bit 30 of each. For node 36 the reply id 0x5A4 has no bit 31, so the
        /// standard filter is used: code 0x5A4 &lt;&lt; 1 = 0xB48, and mask 0x9FFFFFFF &amp; 0x7FF
        /// = 0x7FF, shifted to 0xFFE.
        /// </summary>
        static UInt32 SetAcceptance(UInt32 controlHandle, UInt32 id, UInt32 mask)
        {
            bool bExtend = false;
            if ((id & UCAN_MSGID_EXT) != 0)
                bExtend = true;
            UInt32 code = 0;
            UInt32 flags = 0;
            if (bExtend)
            {
                code = (id & UCAN_MSGID_MASK29) << 1;
                flags = (mask & UCAN_MSGID_MASK29) << 1;
            }
            else
            {
                code = (id & 0x7FF) << 1;
                flags = (mask & 0x7FF) << 1;
            }

            /* Bit0 (RTR) is always "don't care" */
            if ((id & 0x40000000) != 0)
                code |= 1;
            if ((mask & 0x40000000) != 0)
                flags |= 1;
            return canControlSetAccFilter(controlHandle, bExtend, code, flags);
        }
        /// <summary>
        /// Packs one message into the 20-byte buffer the VCI expects. The id goes to bytes 4..7 in
        /// machine byte order, the length to byte 10 with 0x80 for an extended id and 0x40 for bit
        /// 30, and the data from byte 12. The data array can therefore be at most 8 bytes long.
        /// </summary>
        static UInt32 CanDataSendRaw(UInt32 channelHandle, UInt32 canid, byte[] data, byte len)
        {
            //20 байт структура CAN сообщения
            //4 байта идентификатор
            //1 длина сообщения, старший бит - признак расширенного сообщения
            //для передающего канала игнорится
            //4 байта метка времени
            //8 байт данные
            //3 байта внутренние не используемые

            byte[] id = BitConverter.GetBytes(canid);
            byte[] msgbuff = new byte[20];

            id.CopyTo(msgbuff, 4);//идентификатор сообщения
            msgbuff[10] = len;
            if ((canid & UCAN_MSGID_EXT) != 0)
                msgbuff[10] |= 0x80;
            if ((canid & 0x40000000) != 0)
                msgbuff[10] |= 0x40;
            data.CopyTo(msgbuff, 12);

            return canChannelPostMessage(channelHandle, msgbuff);
        }
        /// <summary>
        /// Reads until a frame with byte 8 equal to zero arrives or touttmp milliseconds have
        /// passed, with each read waiting touttmp / 40 ms. For 2000 that is 50 ms per read; for 1
        /// it is 0. Data is always bytes 12..19 of the buffer, but len is set only when a frame was
        /// accepted.
        /// </summary>
        static UInt32 CanDataReadRaw(UInt32 channelHandle, UInt32 touttmp, ref byte[] data, ref byte len, ref string msg)
        {
            //20 байт структура CAN сообщения
            //4 байта идентификатор
            //1 длина сообщения, старший бит - признак расширенного сообщения
            //для передающего канала игнорится
            //4 байта метка времени
            //8 байт данные
            //3 байта внутренние не используемые

            byte[] msgbuff = new byte[20]; //буфер для данных
            bool rcvd = false;

            // Ticks count 100 ns, so dividing by 10000 gives milliseconds.
            long starttime = System.DateTime.Now.Ticks / 10000;
            uint result = 0;
            do
            {
                result = canChannelReadMessage(channelHandle, touttmp / 40, msgbuff);
                if ((result == 0) && (msgbuff[8] == 0))
                {
                    rcvd = true;
                    break;
                }
            }
            while (!rcvd && ((System.DateTime.Now.Ticks / 10000) - starttime) < touttmp);

            data = Enumerable.ToArray(Enumerable.Take(Enumerable.Skip(msgbuff, 12), 8));
            len = 0;
            if (rcvd)
                len = msgbuff[10];
            return result;
        }

        /// <summary>
        /// Does one request and reply on a freshly opened device: channel, controller, bitrate,
        /// reply filter, start. It then drains one pending frame with a 1 ms read, sends the
        /// request, waits up to 2000 ms for a reply, and closes everything after 100 ms. The first
        /// three bytes of both reads are traced into msg.
        /// </summary>
        static UInt32 SendCanData(ixxat_descr descr, byte[] data, byte len, ref byte[] dataresp, ref byte lenresp, ref string msg)
        {
            uint Res = 0;
            uint _hDevice = 0;
            uint _CanChannel = 0;
            uint _CanControl = 0;
            Res = vciDeviceOpen(ref descr.id, ref _hDevice);
            if (Res != 0)
                return Res;
            Res = canChannelOpen(_hDevice, descr.ctrlIndex, false, ref _CanChannel);
            if (Res != 0)
            {
                vciDeviceClose(_hDevice);
                return Res;
            }
            Res = canChannelInitialize(_CanChannel, 1, 128, 1, 128);
            Res = canControlOpen(_hDevice, descr.ctrlIndex, ref _CanControl);
            if (Res != 0)
            {
                canChannelClose(_CanChannel);
                vciDeviceClose(_hDevice);
                return Res;
            }
            Res = SetCanBitrate(_CanControl, descr.baudrate);
            UInt32 canidresp = descr.canidresp;
            Res = SetAcceptance(_CanControl, canidresp, descr.canmask);
            canControlStart(_CanControl, true);
            Res = canChannelActivate(_CanChannel, true);
            //перед отсылкой очищаем буфер приема, вычитывая все его содержимое
            byte[] Buffer = new byte[20];
            byte rxlen = 0;
            // Reading once before sending removes a frame already waiting, so a stale message is
            // not mistaken for the reply.
            Res = CanDataReadRaw(_CanChannel, 1, ref Buffer, ref rxlen, ref msg);
            if (rxlen > 0)
                msg += string.Format(" received: ");
            string test = string.Format("s {0:x},{1:x},{2:x}\n", Buffer[0], Buffer[1], Buffer[2]);
            msg += test;

            Res = CanDataSendRaw(_CanChannel, descr.canid, data, len);

            Res = CanDataReadRaw(_CanChannel, 2000, ref Buffer, ref rxlen, ref msg);
            lenresp = rxlen;
            if (rxlen > 0)
            {
                msg += string.Format(" received: ");
                // dataresp is replaced only when a reply arrived; otherwise the caller's array
                // stays as it was.
                dataresp = Buffer;
            }
            test = string.Format("s {0:x},{1:x},{2:x}\n", Buffer[0], Buffer[1], Buffer[2]);
            msg += test;

            System.Threading.Thread.Sleep(100);
            //канал закрыть
            //контроллер закрыть, код если вернем все равно надо закончить
            Res = canChannelClose(_CanChannel);
            // Closing stops at the first error, so the remaining handles are left open in that
            // case.
            if (Res != 0) return Res;
            Res = canControlClose(_CanControl);
            if (Res != 0) return Res;
            Res = vciDeviceClose(_hDevice);
            return Res;
        }

        /// <summary>
        /// Writes a register on a CAN node. The node is clamped to 127, the request goes to 0x600 +
        /// node and replies are filtered on 0x580 + node. Byte 0 is 0x2f below register 0x6000 and
        /// 0x2b from 0x6000 up, bytes 1..2 hold the register low byte first, byte 3 the subindex
        /// and bytes 4..5 the low 16 bits of val. It returns 1 when sending failed or no reply
        /// came.
        /// </summary>
        static UInt32 SetReg(ixxat_descr descr, UInt32 nodeid, UInt32 reg, byte subindex, UInt32 val, ref string msg)
        {
            UInt32 Res = 0;
            if (nodeid > 127)
                nodeid = 127;
            descr.canid = 0x600 + nodeid;
            descr.canidresp = 0x580 + nodeid;
            descr.canmask = UCAN_MSGID_EXT | UCAN_MSGID_MASK29;

            if (reg < 0x6000)
            {
                byte[] data = new byte[8] { 0x2f, 0, 0, 0, 0, 0, 0, 0 };
                data[1] = (byte)(reg & 0xff);
                data[2] = (byte)((reg >> 8) & 0xff);
                data[3] = subindex;
                data[4] = (byte)(val & 0xff);
                data[5] = (byte)((val >> 8) & 0xff);
                byte[] dataresp = new byte[8];
                byte lenresp = 0;
                Res = SendCanData(descr, data, 8, ref dataresp, ref lenresp, ref msg);
                if ((Res != 0) || (lenresp == 0))
                    return 1;
            }
            else
            {
                byte[] data = new byte[8] { 0x2b, 0, 0, 0, 0, 0, 0, 0 };
                data[1] = (byte)(reg & 0xff);
                data[2] = (byte)((reg >> 8) & 0xff);
                data[3] = subindex;
                data[4] = (byte)(val & 0xff);
                data[5] = (byte)((val >> 8) & 0xff);
                byte[] dataresp = new byte[8];
                byte lenresp = 0;
                Res = SendCanData(descr, data, 8, ref dataresp, ref lenresp, ref msg);
                if ((Res != 0) || (lenresp == 0))
                    return 1;


            }

            return Res;
        }
        /// <summary>
        /// Same frame as the lower branch of SetReg, always with byte 0 = 0x2f.
        /// </summary>
        static UInt32 SetRegType2(ixxat_descr descr, UInt32 nodeid, UInt32 reg, byte subindex, UInt32 val, ref string msg)
        {
            UInt32 Res = 0;
            if (nodeid > 127)
                nodeid = 127;
            descr.canid = 0x600 + nodeid;
            descr.canidresp = 0x580 + nodeid;
            descr.canmask = UCAN_MSGID_EXT | UCAN_MSGID_MASK29;

            byte[] data = new byte[8] { 0x2f, 0, 0, 0, 0, 0, 0, 0 };
            data[1] = (byte)(reg & 0xff);
            data[2] = (byte)((reg >> 8) & 0xff);
            data[3] = subindex;
            data[4] = (byte)(val & 0xff);
            data[5] = (byte)((val >> 8) & 0xff);
            byte[] dataresp = new byte[8];
            byte lenresp = 0;
            Res = SendCanData(descr, data, 8, ref dataresp, ref lenresp, ref msg);
            if ((Res != 0) || (lenresp == 0))
                return 1;


            return Res;
        }
        /// <summary>
        /// Reads a register. For node 36 the request goes to 0x624 with byte 0 = 0x40 and register
        /// 0x1000 as bytes 0x00, 0x10. val is rebuilt from reply bytes 4..7, low byte first, so
        /// 0x34, 0x12, 0, 0 gives 0x1234 = 4660. val stays 0 and 1 is returned when no reply came.
        /// </summary>
        static UInt32 GetReg(ixxat_descr descr, UInt32 nodeid, UInt32 reg, byte subindex, ref UInt32 val, ref string msg)
        {
            val = 0;
            UInt32 Res = 0;
            if (nodeid > 127)
                nodeid = 127;
            descr.canid = 0x600 + nodeid;
            descr.canidresp = 0x580 + nodeid;
            descr.canmask = UCAN_MSGID_EXT | UCAN_MSGID_MASK29;
            byte[] data = new byte[8] { 0x40, 0, 0, 0, 0, 0, 0, 0 };
            data[1] = (byte)(reg & 0xff);
            data[2] = (byte)((reg >> 8) & 0xff);
            data[3] = subindex;
            byte[] dataresp = new byte[8];
            byte lenresp = 0;
            Res = SendCanData(descr, data, 8, ref dataresp, ref lenresp, ref msg);
            if ((Res != 0) || (lenresp == 0))
                return 1;
            val = dataresp[4];
            val = val | ((UInt32)dataresp[5] << 8);
            val = val | ((UInt32)dataresp[6] << 16);
            val = val | ((UInt32)dataresp[7] << 24);
            return Res;
        }
        /// <summary>
        /// Sends one fixed 8-byte frame to the node and returns 0 only when a reply arrives.
        /// </summary>
        static UInt32 SaveRegs(ixxat_descr descr, UInt32 nodeid, ref string msg)
        {
            UInt32 Res = 0;
            if (nodeid > 127)
                nodeid = 127;
            descr.canid = 0x600 + nodeid;
            descr.canidresp = 0x580 + nodeid;
            descr.canmask = UCAN_MSGID_EXT | UCAN_MSGID_MASK29;
            byte[] data = new byte[8] { 0x23, 0x10, 0x10, 0x1, 0x73, 0x61, 0x76, 0x65 };
            byte[] dataresp = new byte[8];
            byte lenresp = 0;
            Res = SendCanData(descr, data, 8, ref dataresp, ref lenresp, ref msg);
            if ((Res != 0) || (lenresp == 0))
                return 1;
            return Res;
        }
        /// <summary>
        /// Same pattern as SaveRegs with its own fixed frame.
        /// </summary>
        static UInt32 DefaultRegs(ixxat_descr descr, UInt32 nodeid, ref string msg)
        {
            UInt32 Res = 0;
            if (nodeid > 127)
                nodeid = 127;
            descr.canid = 0x600 + nodeid;
            descr.canidresp = 0x580 + nodeid;
            descr.canmask = UCAN_MSGID_EXT | UCAN_MSGID_MASK29;
            byte[] data = new byte[8] { 0x23, 0x11, 0x10, 0x1, 0x6c, 0x6f, 0x61, 0x64 };
            byte[] dataresp = new byte[8];
            byte lenresp = 0;
            Res = SendCanData(descr, data, 8, ref dataresp, ref lenresp, ref msg);
            if ((Res != 0) || (lenresp == 0))
                return 1;
            return Res;
        }
        /// <summary>
        /// Sends two fixed frames in turn. Reply bytes 4..7 of the second are decoded with the
        /// system's default code page into fw as a 4-character string, and either missing reply
        /// returns 1.
        /// </summary>
        static UInt32 GetVersion(ixxat_descr descr, UInt32 nodeid, ref String fw, ref string msg)
        {
            UInt32 Res = 0;
            if (nodeid > 127)
                nodeid = 127;
            descr.canid = 0x600 + nodeid;
            descr.canidresp = 0x580 + nodeid;
            descr.canmask = UCAN_MSGID_EXT | UCAN_MSGID_MASK29;
            byte[] data = new byte[8] { 0xa0, 0x0a, 0x10, 0x00, 0x32, 0x50, 0x00, 0x00 };
            byte[] data1 = new byte[8] { 0x40, 0x0a, 0x10, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] dataresp = new byte[8];
            byte lenresp = 0;
            Res = SendCanData(descr, data, 8, ref dataresp, ref lenresp, ref msg);
            if ((Res != 0) || (lenresp == 0))
                return 1;

            Res = SendCanData(descr, data1, 8, ref dataresp, ref lenresp, ref msg);
            if ((Res != 0) || (lenresp == 0))
                return 1;

            byte[] res = new byte[4];
            Array.Copy(dataresp, 4, res, 0, 4);
            fw = System.Text.Encoding.Default.GetString(res);

            return Res;
        }

        #endregion CAN converter part


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Min power test");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Upload RT");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Upload Project");
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("RTC set");
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Test RS485");
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Test CAN");
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("Check MAC address");
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("Test LED");
            System.Windows.Forms.TreeNode treeNode9 = new System.Windows.Forms.TreeNode("Test RTC");
            System.Windows.Forms.TreeNode treeNode10 = new System.Windows.Forms.TreeNode("Reset To Factory");
            System.Windows.Forms.TreeNode treeNode11 = new System.Windows.Forms.TreeNode("Save protocol");
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormE1_ING001));
            this.TbLog = new System.Windows.Forms.TextBox();
            this.treeView1 = new System.Windows.Forms.TreeView();
            this.TbProtokol = new System.Windows.Forms.TextBox();
            this.splitContainer4 = new System.Windows.Forms.SplitContainer();
            this.splitContainer5 = new System.Windows.Forms.SplitContainer();
            this.BtInfo = new System.Windows.Forms.Button();
            this.splitContainer6 = new System.Windows.Forms.SplitContainer();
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
            treeNode1.Name = "Node1";
            treeNode1.Text = "Min power test";
            treeNode2.Checked = true;
            treeNode2.Name = "Node2";
            treeNode2.Text = "Upload RT";
            treeNode3.Checked = true;
            treeNode3.Name = "Node0";
            treeNode3.Text = "Upload Project";
            treeNode4.Checked = true;
            treeNode4.Name = "Node2";
            treeNode4.Text = "RTC set";
            treeNode5.Checked = true;
            treeNode5.Name = "Node0";
            treeNode5.Text = "Test RS485";
            treeNode6.Checked = true;
            treeNode6.Name = "Node0";
            treeNode6.Text = "Test CAN";
            treeNode7.Checked = true;
            treeNode7.Name = "Node1";
            treeNode7.Text = "Check MAC address";
            treeNode8.Checked = true;
            treeNode8.Name = "Node2";
            treeNode8.Text = "Test LED";
            treeNode9.Checked = true;
            treeNode9.Name = "Node1";
            treeNode9.Text = "Test RTC";
            treeNode10.Checked = true;
            treeNode10.Name = "Node2";
            treeNode10.Text = "Reset To Factory";
            treeNode11.Checked = true;
            treeNode11.Name = "Node3";
            treeNode11.Text = "Save protocol";
            this.treeView1.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2,
            treeNode3,
            treeNode4,
            treeNode5,
            treeNode6,
            treeNode7,
            treeNode8,
            treeNode9,
            treeNode10,
            treeNode11});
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
            // 
            // splitContainer4.Panel1
            // 
            this.splitContainer4.Panel1.Controls.Add(this.splitContainer5);
            // 
            // splitContainer4.Panel2
            // 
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
            // 
            // splitContainer5.Panel1
            // 
            this.splitContainer5.Panel1.Controls.Add(this.treeView1);
            // 
            // splitContainer5.Panel2
            // 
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
            // 
            // splitContainer6.Panel1
            // 
            this.splitContainer6.Panel1.Controls.Add(this.TbLog);
            // 
            // splitContainer6.Panel2
            // 
            this.splitContainer6.Panel2.Controls.Add(this.TbProtokol);
            this.splitContainer6.Size = new System.Drawing.Size(784, 213);
            this.splitContainer6.SplitterDistance = 366;
            this.splitContainer6.TabIndex = 0;
            // 
            // FormE1_ING001
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(784, 504);
            this.Controls.Add(this.splitContainer4);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormE1_ING001";
            this.Text = "ING001";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_FormClosed);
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

        #endregion Windows Form Designer generated code
    }
}
