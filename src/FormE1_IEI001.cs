/*
 * Runs a looped, operator-driven test of a board pair. Start asks for two scanned serial codes,
 * then Test walks the ten tree nodes in a fixed order and runs each step whose node is still
 * checked. The steps reach the board through the shared SSCP TCP client, which nearly every step
 * reconnects, a Modbus TCP read, the native CAN driver DLL and the bench power supply, while
 * SERVER calls check the boards, assign MAC addresses and firmware, and record the result. The
 * steps share the error flag and the node check marks: ShowError handles only the first failure,
 * sets error and unchecks every node, so later steps and Evidence are skipped and EndTest reports
 * the failure. Everything runs on the UI thread inside the Load event, kept responsive by
 * Application.DoEvents, and the value left in FormStart.returnvalue by EndTest's dialog decides
 * whether Start loops for the next board.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using WinSCP;
using System.Globalization;
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;


namespace AutoTester3
{
    public partial class FormE1_IEI001 : Form
    {
        #region Atributy
        
        #region canovani
        /// <summary>
        /// Keeps the low 29 bits (0x1FFFFFFF = 2^29 - 1). SetAcceptance uses it to strip the flag
        /// bits from an extended ID, and READCAN and the register helpers OR it with UCAN_MSGID_EXT
        /// to build the filter mask.
        /// </summary>
        private const UInt32 UCAN_MSGID_MASK29 = 0x1FFFFFFF; // maska pro zpravu s priponou        
        /// <summary>
        /// Top bit of a 32-bit ID value. SetAcceptance reads it to choose extended filtering, and
        /// CanDataSendRaw reads it to set 0x80 in the message flag byte. Bit 0x40000000 is tested
        /// separately in both places.
        /// </summary>
        private const UInt32 UCAN_MSGID_EXT = 0x80000000; // ext flag pro msg CAN ID        
        #endregion
         
        #region common
        /// <summary>
        /// A single TCP client instance is shared by every PLC step. Each step disconnects and
        /// reconnects it before use, so a step never relies on the connection state another step
        /// left behind. Kontrolamac and SetMAC call ChangeTimeouts on this same instance.
        /// </summary>
        private ESG.Drivers.SscpClient.SharkTcpClient client = new ESG.Drivers.SscpClient.SharkTcpClient(508, TimeSpan.FromSeconds(120), TimeSpan.FromSeconds(120), default(ESG.Drivers.SscpParser.ProtocolParser.ChecksumType));        //uplc client       

        private FindSettings findsetting = new FindSettings();
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        /// <summary>
        /// Every server query goes through SEND. Callers split the reply text on CRLF or LF and
        /// read fixed line and field positions, so the reply layout is part of each caller's
        /// contract.
        /// </summary>
        private SendDataToServer SERVER = new SendDataToServer();
        private ModbusTCP.modbusTCP MODBUSTCP = new ModbusTCP.modbusTCP();
        /// <summary>
        /// Channel 1 of this supply powers the board under test. StartTestRigol configures it,
        /// MinPowerTest and PowerRestart switch it, and EndTest switches it off and closes the
        /// connection.
        /// </summary>
        private RIGOL.RIGOL_DP8xx RIGOL_DP832A = new RIGOL.RIGOL_DP8xx();
        public static int results = 0;
        /// <summary>
        /// Failure flag for the current board. Test resets it, only ShowError sets it, and EndTest,
        /// Evidence, CreateLabel and ShowError itself read it. Because ShowError acts only while it
        /// is false, only the first failure per board gets the label dialog and the protocol line.
        /// </summary>
        bool error = false;
        ushort[] TCPvalues = new ushort[1];
        /// <summary>
        /// Closed in Form_FormClosed; nothing else in this class uses it.
        /// </summary>
        Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// One-element result buffer. ModbusTCPReadFunction fills it for the RS485 check, and
        /// READCAN also overwrites values[0] with the CAN register value, so its content depends on
        /// which step ran last.
        /// </summary>
        ushort[] values = new ushort[1];
        // Global definitions
        private string DPSADDRESS = "";
        /// <summary>
        /// Sent as id_adresace in the Evidence request; no code here changes it from "0".
        /// </summary>
        private string addressID = "0";
        /// <summary>
        /// Gates the label prompt in Evidence. Declining the print sets it false, and Start never
        /// resets it, so later boards in the same window skip the prompt until a label is printed
        /// again.
        /// </summary>
        private bool printlabel = true;
        /// <summary>
        /// Cleared for each board by Start, then filled by SetMAC with either the MAC already
        /// stored on the server or a newly allocated one.
        /// </summary>
        public string mac = "";
        /// <summary>
        /// SSCP address passed to every client call (Login, StopPlcApplication, SetPlcUtcRtc and
        /// the rest).
        /// </summary>
        private byte plcAddr = 1;
        #endregion

        #region global
        /// <summary>
        /// Converter list rebuilt by FindConverter on each board cycle. READCAN always uses devs[0]
        /// and fails when the array is null or empty.
        /// </summary>
        private ixxat_descr[] devs;
        //vstupni hodnota===============================================================
        uint val;
        /// <summary>
        /// Text built by SendCanData through GetReg. READCAN decides pass or fail by searching it
        /// for "received", so it is cleared before each read.
        /// </summary>
        string msgrec;
        //============================================
        #endregion

        #region datove promenie
        double power;
        /// <summary>
        /// First scanned code. It is used for the protocol and log upload, labels, the MAC clean-up
        /// on the server and the board check in Test.
        /// </summary>
        string DPSmainserialnumber;
        /// <summary>
        /// Second scanned code. It is used for the RT release request, the MAC lookup and
        /// allocation, and the Evidence registration.
        /// </summary>
        string DPSplcserialnumber;        
        /// <summary>
        /// Set from field 6 of each firmware row in FindFWs, so the last non-empty row wins; it is
        /// printed on labels.
        /// </summary>
        string DPSname = "";
        /// <summary>
        /// Path of the RT file UploadRT chose, copied into uploadedFWfile. CreateLabel strips two
        /// fixed folder prefixes from it for the label text.
        /// </summary>
        string FW;
        /// <summary>
        /// lokace ve slozce pro nahrani projektu
        /// </summary>
        string TestProjectFolder = "";      
        /// <summary>
        /// Shared line buffer that most server calls overwrite. Evidence tests its first line right
        /// after its own request, while CreateLabel tests whatever the most recent call left in it.
        /// </summary>
        string[] datafromserver ;        
        /// <summary>
        /// Fields of one semicolon-separated server row; it is overwritten by FindFWs, SetMAC and
        /// Vycti_mac_ze_systemu.
        /// </summary>
        string[] rozdelenaradka;
        /// <summary>
        /// Firmware row ID (field 0) of the uploaded RT; Evidence sends it as id_firmwaru.
        /// </summary>
        string uploadedFWID;
        string uploadedFWfile;
        /// <summary>
        /// Comma-terminated list of firmware IDs appended by UploadRT, for example "17," after one
        /// upload. Start clears it for each board.
        /// </summary>
        string uploadedFW = "";
        #endregion

        #region Dll funkce CAN

        /// <summary>
        /// The return value of every interface function is a UINT32 that specifies the result.
        /// If the function executed successfully, the return value is VCI_OK.
        ///
        /// The return value can be converted to a string by calling the vciFormatError function.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 vciInitialize();

        /// <summary>
        /// This function converts a function return value to a readable string.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 vciFormatError(UInt32 hrError, byte[] pszText, UInt32 dwLength);

        /// <summary>
        /// This function creates a device enumerator object.
        /// The device enumerator object provides methods to find available interface devices.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 vciEnumDeviceOpen(ref UInt32 hEnum);

        /// <summary>
        /// This function advances to the next item in a device enumeration sequence
        /// and optionally retrieves information about the current device.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 vciEnumDeviceNext(UInt32 hEnum, byte[] pInfo);

        /// <summary>
        /// This function closes a device enumerator object.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 vciEnumDeviceClose(UInt32 hEnum);

        /// <summary>
        /// This function opens a VCI device.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 vciDeviceOpen(ref long rVciid, ref UInt32 phDevice);

        /// <summary>
        /// This function closes a VCI device.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 vciDeviceClose(UInt32 hDevice);

        /// <summary>
        /// This function retrieves information about capabilities of the driver of a VCI device.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 vciDeviceGetCaps(UInt32 hDevice, UInt16[] pCaps);

        /// <summary>
        /// This function creates and initializes a CAN port object.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 canControlOpen(UInt32 hDevice, UInt16 dwCanNo, ref UInt32 phCanCtl);

        /// <summary>
        /// This function stops or starts a CAN port controller.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 canControlStart(UInt32 hCanCtl, bool fStart);

        /// <summary>
        /// This function initializes a CAN port controller.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 canControlInitialize(UInt32 hCanCtl, byte bMode, byte bBtr0, byte bBtr1);

        /// <summary>
        /// This function modifies the acceptance filter mask of the CAN controller.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 canControlSetAccFilter(UInt32 hCanCtl, bool fExtend, UInt32 dwCode, UInt32 dwMask);

        /// <summary>
        /// This function retrieves the current status of a CAN port controller.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 canControlGetStatus(UInt32 hCanCtl, byte[] pStatus);

        /// <summary>
        /// This function closes a CAN port controller and destroys the object.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 canControlClose(UInt32 hCanCtl);

        /// <summary>
        /// This function creates and opens a communication channel for CAN messages.
        /// 
        /// hDevice - open device handle
        /// uDeviceCanNo - number of CAN port
        /// fExclusive - exclusive access mode
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 canChannelOpen(UInt32 hDevice, UInt32 dwCanNo, bool fExclusive, ref UInt32 phCanChn);

        /// <summary>
        /// This function initializes a communication channel for CAN messages.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 canChannelInitialize(UInt32 hCanChn, UInt16 wRxFifoSize, UInt16 wRxThreshold, UInt16 wTxFifoSize, UInt16 wTxThreshold);

        /// <summary>
        /// This function activates or deactivates a communication channel.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 canChannelActivate(UInt32 hCanChn, bool fEnable);

        /// <summary>
        /// This function posts a CAN message to the transmission queue of the CAN message.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 canChannelPostMessage(UInt32 hCanChn, byte[] pCanMsg);

        /// <summary>
        /// This function reads a message from the receive FIFO of a CAN message channel.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 canChannelReadMessage(UInt32 hCanChn, UInt32 dwTimeout, byte[] pCanMsg);

        /// <summary>
        /// This function deactivates this communication channel and destroys this object.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", CharSet = CharSet.Ansi)]
        public static extern UInt32 canChannelClose(UInt32 hCanChn);


        #endregion
        
        #endregion

        #region Konstruktor

        /// <summary>
        /// Only builds the designer controls. All test work starts from the Load handler.
        /// </summary>
        public FormE1_IEI001()
        {
            InitializeComponent();
        }

        #endregion

        #region Main

        private delegate void BarCodeEnd();
        /// <summary>
        /// Start runs inside the Load event, so the whole test loop, with all its Thread.Sleep
        /// waits, runs on the UI thread. The window only repaints and responds through the
        /// Application.DoEvents calls scattered through the steps.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }

        #endregion

        /// <summary>
        /// Event, který se spustí po uzavření okna aplikace.
        /// <para>Uzavře Modbus spojení.</para>
        /// </summary>
        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Releases the Modbus RTU object when the window closes, including the Close calls
            // Start makes for return values 2 and 3.
            MODBUS.Close();            
        }

        /// <summary>
        /// One loop pass per board pair. continue rescans both codes or starts the next board, and
        /// break ends the loop for any other outcome.
        /// </summary>
        private void Start()
        {
            while (true)
            {
                // Resets the per-board UI and data before the next scan; the result button from
                // the previous board is hidden again.
                BtInfo.Visible = false;
                uploadedFW = "";
                mac = "";

                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                // Re-enables every step. ShowError unchecks all nodes and each step unchecks its
                // own node, so without this pass a second board would run no steps.
                foreach (TreeNode TestITEM in treeView1.Nodes)
                { TestITEM.Checked = true; TestITEM.BackColor = Color.LightGray; }

                treeView1.SelectedNode = null;
                treeView1.Refresh();
                this.Text = FormStart.moduleNAME;
                // Passes the right-hand panel and the form name to FIND before the dialogs open.
                findpic.FIND("automat", splitContainer5.Panel2, this.Name);

                // Connects the supply and leaves channel 1 set to 24 V, 1 A with output off. The
                // board stays unpowered until MinPowerTest switches it on.
                StartTestRigol();
                // Enumerates CAN converters once per board, before any CAN step needs devs.
                FindConverter();
            
                // Clearing the shared code first means a dialog closed without a scan leaves null,
                // which the check below rejects.
                FormStart.qrcode = null;
                FormQRCode formqrcode = new FormQRCode("Načti základní DPS");
                formqrcode.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                // Padding only affects the protocol text. For example "123" is logged as "000123",
                // but the stored serial stays "123".
                Writeprotocol("AUT", "Set mainboard serial code: " + (DPSmainserialnumber ?? "").PadLeft(6,'0'), "OK");
                FormStart.qrcode = null;
            
                formqrcode = new FormQRCode("Načti procesorovou DPS");
                formqrcode.ShowDialog();
                DPSplcserialnumber = FormStart.qrcode;
                Writeprotocol("AUT", "Set plcboard serial code: " + (DPSplcserialnumber ?? "").PadLeft(6, '0'), "OK");

                // The non-short-circuit | operators evaluate every comparison, which is harmless
                // because == on a null string just returns false. An empty, null or exact "000000"
                // value for either code restarts the loop and asks for both codes again.
                if (DPSplcserialnumber == "" | DPSplcserialnumber == null | DPSplcserialnumber == "000000" | DPSmainserialnumber == "" | DPSmainserialnumber == null | DPSmainserialnumber == "000000")
                { continue; }

                Test();
                // Reads the value left by the last FormWhatDoNext shown during Test, normally
                // EndTest's final dialog. Value 1 loops for another board, 2 and 3 set
                // FormStart.work and close the form, and 4 keeps the window open.
                if (FormStart.returnvalue == 1)
                {
                    continue;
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
                // Any value other than 1, including ones not listed above, leaves the loop, so the
                // window stays idle until the operator closes it.
                break;
            }
        }

        /// <summary>
        /// Steps run strictly in tree-node order, each gated by its Checked mark. A step clears its
        /// own mark, and ShowError clears all marks, so after a failure the remaining steps are
        /// skipped while Evidence and EndTest still run.
        /// </summary>
        private void Test()
        {
            // Counted once per tested board, before any board check can fail.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);

            treeView1.SelectedNode = null;
            error = false;
            // A mismatching board only calls ShowError. That unchecks every node, so no test step
            // runs, but the wiring dialog, Evidence (skipped because error is set) and EndTest
            // still follow.
            if (!Vhodnadeska(FormStart.moduleID, DPSmainserialnumber)) ShowError("Načtena nevhodná základní deska");
            if (!Vhodnadeska(FormStart.moduleID, DPSplcserialnumber)) ShowError("Načtena nevhodná procesorová deska");
            
            // Shown before any power is applied, so the operator wires the fixture while the
            // supply output is off.
            Zapojeni();

            if (treeView1.Nodes[0].Checked)  //  min power test
            {
                // Switches the supply on. Later steps rely on it staying on, and only PowerRestart
                // and the failure branch switch it off.
                MinPowerTest(treeView1.Nodes[0]);
                Application.DoEvents();                
            }

            //---------------------------------------------------------------          
            if (treeView1.Nodes[1].Checked)  //  Project
            {
                // Cycles power and drops the PLC session before UploadProject connects fresh.
                PowerRestart();
                Application.DoEvents();

                UploadProject(treeView1.Nodes[1]);
                Application.DoEvents();

                // Waits 5 s after the upload and cycles power again. SetRTC, the next step, opens
                // its own connection.
                System.Threading.Thread.Sleep(5000);
                PowerRestart();
            }
            //---------------------------------------------------------------
            if (treeView1.Nodes[2].Checked)  //  RTC
            {
                SetRTC(treeView1.Nodes[2]);
                Application.DoEvents();        
            }
            //---------------------------------------------------------------
            if (treeView1.Nodes[3].Checked)  //  RS485
            {
                TestTCP485(treeView1.Nodes[3]);
                Application.DoEvents();           
            }
            //---------------------------------------------------------------
            if (treeView1.Nodes[4].Checked)  //  CAN
            {
                // TestCAN ignores its node argument, so coloring and unchecking for the CAN step
                // happen here instead of inside the step.
                if (TestCAN(treeView1.Nodes[4])) { treeView1.Nodes[4].BackColor = Color.LightGreen; treeView1.Nodes[4].Checked = false; }
                else { treeView1.Nodes[4].BackColor = Color.Red; treeView1.Nodes[4].Checked = false; ; }              
                Application.DoEvents();           
            }                        
            //---------------------------------------------------------------
            if (treeView1.Nodes[5].Checked)  // MAC
            {
                // The MAC is written, then the board is power-cycled (which also clears the PC's
                // ARP cache) before Kontrolamac looks for it on the network.
                SetMAC();
                PowerRestart();
                Kontrolamac(treeView1.Nodes[5]);
                Application.DoEvents();                
            }
                //---------------------------------------------------------------
                if (treeView1.Nodes[6].Checked)  // LED
                {
                    TestLED(treeView1.Nodes[6]);
                    Application.DoEvents();                
                }
                //---------------------------------------------------------------
                if (treeView1.Nodes[7].Checked)  //  BAT
                {
                    // Reads the PLC clock without writing it, comparing it with the PC clock after
                    // the power cycles that happened since SetRTC.
                    ReadRTC(treeView1.Nodes[7]);
                    Application.DoEvents();           
                }
                //---------------------------------------------------------------
            if (treeView1.Nodes[8].Checked)  // Final Settings
            {
                // As with CAN, FinalSetting does not touch the node, so its color is set here.
                if (FinalSetting()) { treeView1.Nodes[8].BackColor = Color.LightGreen; treeView1.Nodes[8].Checked = false; }
                else { treeView1.Nodes[8].BackColor = Color.Red; treeView1.Nodes[8].Checked = false; ; }              
                Application.DoEvents();           
            }
            //---------------------------------------------------------------                           
         
            //---------------------------------------------------------------
            if (treeView1.Nodes[9].Checked)  // Runtime
            {
                // Fills FormStart.FW, which UploadRT reads next. When no firmware is found,
                // ShowError runs and FormStart.FW is not reassigned.
                FindFWs(FormStart.moduleID);
                Application.DoEvents();

                UploadRT(treeView1.Nodes[9]);
                Application.DoEvents();
            }
            //---------------------------------------------------------------

           Evidence(FormStart.moduleID);
                     
            //---------------------------------------------------------------   
            Application.DoEvents();
            EndTest();
            Application.DoEvents();
        }
        #region Jednotlivá nastavení

        /// <summary>
        /// Switches channel 1 on, lets the board settle for 8 s, then reads the supply power. The
        /// test passes only strictly between 1.3 W and 1.8 W.
        /// </summary>
        private void MinPowerTest(TreeNode node)
        {
            RIGOL_DP832A.CH1_Set_ON();
            System.Threading.Thread.Sleep(8000);

            RIGOL_DP832A.CH1_ReadPower(ref power);
            // The display text is cut, not rounded. For example 1.456 gives "1.456", which after
            // PadRight stays "1.456" and Substring(0,3) yields "1.4"; 1.5 becomes "1.50" and then
            // "1.5".
            string stringpower = power.ToString().PadRight(4, '0').Substring(0, 3);

            if (power > 1.3 & power < 1.8)
            {
                Writelog("Min power(24V DC):  " + stringpower + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + stringpower + "W", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writelog("Min power(24V DC):  " + stringpower + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + stringpower + "W", "ERROR");
                // On failure the supply is switched off before ShowError, so no later step gets
                // power unless PowerRestart turns it on again.
                RIGOL_DP832A.CH1_Set_OFF();
                Writelog("Zdroj odpojení.");
                ShowError("Min power (24V DC):  " + stringpower + "W \t\t|BAD|");
                node.BackColor = Color.Red;
                node.Checked = false;
            }
        }

        /// <summary>
        /// Deletes the main board's MAC entries on the server, connects and logs in, then
        /// broadcasts a device search on every local IPv4 interface and looks for the board's
        /// endpoint among the replies. The found serial number must contain the MAC stored on the
        /// server for the PLC board.
        /// </summary>
        private bool Kontrolamac(TreeNode node)
        {
            // The reply is stored but not inspected; only the log line records the deletion.
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=promazat_mac_adresy&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Proběhlo smazání všech MAC u MainDPS " + DPSmainserialnumber);

            try
            {
                client.Connect(new ESG.Drivers.SscpClient.TcpConnectionParameters("192.168.1.10", 12346, false));
                Writelog("Proběhlo připojení plc.");
            }
            catch
            {
                Writelog("Nebylo možné se připojit!");
                ShowError("Nebylo možné se připojit!");
                return false;
            }

            //Set 45 seconds timeouts
            client.ChangeTimeouts(new TimeSpan(0, 0, 0, 45), new TimeSpan(0, 0, 0, 45));
            // Login runs outside the try, so a login failure here throws out of the method instead
            // of being reported.
            client.Login(plcAddr, "admin", "rw", "", 10);
            Writelog("Proběhlo přihlášení plc.");

            //and search in whole network
            List<System.Net.IPAddress> addressList = GetLocalAddresses();
            // Starts as null and is passed into each GetDevices call and replaced by its result,
            // one call per local address.
            List<PlcBasicInfo> foundBeds = null;

            // A 5 s pause after login before the broadcasts start.
            System.Threading.Thread.Sleep(5000);
            for (int i = 0; i < addressList.Count; i++)
            {
                // One UDP client per local address, on port 8010, created, used once and
                // disconnected inside the loop.
                var broadcastConnectionParameters = new UdpConnectionParameters(String.Empty, 8010, addressList[i].ToString(), 0);
                var broadcastUdpClient = new SharkUdpClient(1500, TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(1000));
                broadcastUdpClient.Connect(broadcastConnectionParameters);
                foundBeds = broadcastUdpClient.GetDevices("admin", "rw", foundBeds);
                broadcastUdpClient.Disconnect();
            }

            // Returns either a 12-character lower-case MAC or a placeholder text full of spaces
            // and dashes, which can never be found inside a hexadecimal serial.
            var md = Vycti_mac_ze_systemu(DPSplcserialnumber);

            for (int i = 0; i < foundBeds.Count; i++)
            {
                Writelog((foundBeds[i].SerialNumber.ToString("x").PadLeft(16, '0')));
                // Both conditions must hold: the endpoint text contains the board address, and the
                // 16-digit hex serial contains the MAC. For example serial 0x0011AABBCCDD becomes
                // "00000011aabbccdd", which contains "0011aabbccdd", so it matches.
                if (((foundBeds[i])?.EndPoint?.ToString() ?? "").Contains("192.168.1.10") && ((foundBeds[i]).SerialNumber.ToString("x").PadLeft(16, '0') ?? "").Contains(md.ToLower()))
                {
                    Writelog("mac adresa vyčtena z plc na adrese 192.168.1.10 s mac: " + md);
                    Writeprotocol("MAC", "Adresa " + md + " nastavena a vyčtena", "OK");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                    return true;
                }
            }
            // Reached when no discovered device matches. The node is only colored here, because
            // ShowError unchecks every node anyway.
            Writelog("Nepodařilo se nastavit mac adresu " + md);
            Writeprotocol("MAC", "Adresa nenastavena!", "ERROR");
            ShowError("Nepodařilo se nastavit mac adresu");
            node.BackColor = Color.Red;
            return false;
        }
                 
        /// <summary>
        /// Asks the server for the product's firmware list, blanks the header line and copies
        /// fields of each non-empty row into FormStart.FW. Column 0 of the array gets field 4 (the
        /// type code UploadRT compares with "U1"), column 2 gets the folder with '/' turned into
        /// '\', and column 3 gets the row ID.
        /// </summary>
        private bool FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // At least one line besides the header is needed. The array is sized Length-1 and
            // blank lines are skipped, so a reply ending in a newline leaves its last array row
            // null.
            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";
                int i = 0;
                FormStart.FW = new string[datafromserver.Length-1, 4];
                foreach (string radka in datafromserver)
                {
                    if (radka != "")
                    {
                        rozdelenaradka = radka.Split(';');
                        FormStart.FW[i, 0] = (rozdelenaradka[4]);
                        FormStart.FW[i, 1] = (rozdelenaradka[3]);
                        FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\");
                        FormStart.FW[i, 3] = rozdelenaradka[0];
                        DPSname = rozdelenaradka[6];
                        Writelog("Nalezený FW #" + i + ": " + rozdelenaradka[2].Replace(" / ", "\\"));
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
        /// Disconnects, connects and logs in (with one retry), stops the running application and
        /// waits for the PLC state, reconnects, sends the project file named by server parameter 73
        /// to /sys/sexm, and then calls AcceptNewImage. Only a failed connect or a rejected image
        /// returns false.
        /// </summary>
        private bool UploadProject(TreeNode node)
        {
            try {                                          
                // Disconnect errors are ignored because the client may not be connected at this
                // point.
                client.Disconnect();              
            } catch {  }
           
            try
            {
                client.Connect(new ESG.Drivers.SscpClient.TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                // A single retry of connect and login; a second failure marks the node red and
                // ends the step.
                try             
                    {
                        client.Connect(new ESG.Drivers.SscpClient.TcpConnectionParameters("192.168.1.10", 12346, false));
                        client.Login(plcAddr, "admin", "rw", "", 10);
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
                // Polls every 500 ms until the state equals default(EvaluatorState), the enum
                // value 0. It returns only when that state is reached, and any error in the
                // polling is caught below and only logged.
                WaitForState(client, plcAddr, default(EvaluatorState));
            }
            catch 
                { Writelog("nezastavil se RT"); }

            // Reconnects after stopping the application, so the transfer runs on a fresh session.
            try { client.Disconnect(); } catch { }
            try
            {
                client.Connect(new ESG.Drivers.SscpClient.TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Writelog("Připojení a přihlášení plc selhalo.");
                ShowError("Připojení a přihlášení plc selhalo.");
                node.BackColor = Color.Red;
                return false;
            }

            // Server parameter 73 of the product; the first reply line is taken as the project
            // file path.
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=73", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            TestProjectFolder = datafromserver[0];
            // The C# literal "\\\\" is two backslashes, so a path such as a\\b becomes a\b.
            TestProjectFolder = TestProjectFolder.Replace("\\\\", "\\");
            // Opened outside any try, so a missing or locked file throws out of UploadProject and
            // past Test.
            using (FileStream fs = new FileStream(TestProjectFolder, FileMode.Open))
            {
                client.SendData(plcAddr, fs, "/sys/sexm", (uint)fs.Length, DateTime.UtcNow);
                Writelog("Proběhlo nahrání projektu");
            }

            try
            {
                // The image is only reported as uploaded once this call succeeds; an exception
                // marks the step failed.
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
            Writelog("Proběhlo nahrání testovacího projektu");
            Writeprotocol("PRJ", "Upload test project", "OK");
            node.Checked = false;
            node.BackColor = Color.LightGreen;
            return true;            
        }

        /// <summary>
        /// Captures the PC UTC time first, connects, writes the PLC clock (a first attempt with
        /// errors ignored, then a checked one), waits 1 s, reads it back and compares whole
        /// minutes. The node turns green on a successful read and red again if the minute check
        /// fails.
        /// </summary>
        private bool SetRTC(TreeNode node)
        {
            DateTime t = DateTime.UtcNow;
            try
            {
                client.Disconnect();
            }
            catch
            {
            }
            try
            {
                client.Connect(new ESG.Drivers.SscpClient.TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch 
            {
                Writelog("Připojení a přihlášení k PLC se nezdařilo!");
                ShowError("Nepodařilo se přihlásit k plc");
                node.BackColor = Color.Red;
                return false; 
            }
            try
            { 
               Writelog("Vyčtení RTC před nahráním RTC." + client.GetPlcUtcRtc(plcAddr).ToString()); }
               catch { };
               // DateTime.UtcNow is already of UTC kind, so ToUniversalTime returns the same
               // instant.
               try { client.SetPlcUtcRtc(plcAddr, DateTime.UtcNow.ToUniversalTime()); } catch { }
             try
            {      
               client.SetPlcUtcRtc(plcAddr, DateTime.UtcNow.ToUniversalTime());              
             Writelog("Proběhlo zapsání času." + DateTime.UtcNow.ToUniversalTime().ToString());
            }
            catch
            {            
                Writelog("Nastavení času se nezdařilo!");
                ShowError("Nastavení času se nepodařilo!");
                node.BackColor = Color.Red;
                return false;
            }
            System.Threading.Thread.Sleep(1000);
            DateTime ctime;
            try
            {
                ctime = client.GetPlcUtcRtc(plcAddr);
                Writelog("Proběhlo vyčtení času UTC." + ctime.ToString());
        Writelog("aktuální pc  čas UTC." + DateTime.UtcNow.ToUniversalTime().ToString());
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

            // Compares minute counts, not elapsed time. t = 10:15:59.8 and ctime = 10:16:01 give
            // 16 - 15 = 1, which passes, while a PLC clock at 10:17:00 gives 2 and a clock behind
            // the PC gives -1, and both fail.
            long rozdilMinut = ctime.Ticks / TimeSpan.TicksPerMinute - t.Ticks / TimeSpan.TicksPerMinute;
            if (rozdilMinut != 0 && rozdilMinut != 1)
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
        /// The same connect, read and minute comparison as SetRTC, but without writing the clock,
        /// so it checks that the PLC time still agrees with the PC within the 0 or 1 minute window.
        /// </summary>
        private bool ReadRTC(TreeNode node)
        {
                DateTime t = System.DateTime.UtcNow;
                try
                {
                    client.Disconnect();
                }
                catch
                {
                }
                try
                {
                    client.Connect(new ESG.Drivers.SscpClient.TcpConnectionParameters("192.168.1.10", 12346, false));
                    client.Login(plcAddr, "admin", "rw", "", 10);
                    Writelog("Proběhlo připojení a přihlášení plc.");
                }
                catch            
                {
                    Writelog("Nepodařilo se přihlášení do plc.");
                    ShowError("Nepodařilo se přihlášení do plc.");
                    node.BackColor = Color.Red;
                    return false; 
                }

                DateTime ctime;
                try
                { 
       
                ctime = client.GetPlcUtcRtc(plcAddr);
                Writelog("Proběhlo vyčtení času UTC." + ctime.ToString());
                Writelog("aktuální pc  čas UTC." + DateTime.UtcNow.ToUniversalTime().ToString());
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

            long rozdilMinut = ctime.Ticks / TimeSpan.TicksPerMinute - t.Ticks / TimeSpan.TicksPerMinute;
            if (rozdilMinut != 0 && rozdilMinut != 1)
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
        /// Reads register 0x1000, subindex 0, from CAN nodes 34, 35 and 36 in turn and stops at the
        /// first failure. The node argument is not used; Test colors the node from the returned
        /// value.
        /// </summary>
        private bool TestCAN(TreeNode node)
        {

            if (READCAN(34, 0x1000, 0))  { Writelog("Test CAN 1 OK."); } else  { Writelog("Test CAN 1 ERROR."); ShowError("Test CAN 1 ERROR."); return false; }
            if (READCAN(35, 0x1000, 0))  { Writelog("Test CAN 2 OK."); } else  { Writelog("Test CAN 2 ERROR."); ShowError("Test CAN 2 ERROR."); return false;}
            if (READCAN(36, 0x1000, 0))  { Writelog("Test CAN 3 OK."); return true; } else  { Writelog("Test CAN 3 ERROR."); ShowError("Test CAN 3 ERROR."); return false; }
        }

        /// <summary>
        /// Reads holding register 0 of unit 1 over Modbus TCP. Any value above zero counts as
        /// communication, and 0 fails the step.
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
        /// Asks the server to release the PLC board for programming, picks the first firmware row
        /// typed "U1", takes the last *.bin file in its RT subfolder, copies it to the temp folder,
        /// sends it to /sys/rt, waits 35 s and reconnects. Every failure path ends at the nahrano
        /// check.
        /// </summary>
        private void UploadRT(TreeNode node)
        {
            bool nahrano = false;

            string[] datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Uvolnit DPS k programování");
            // The non-short-circuit & evaluates Contains before the null test. The first reply
            // line must contain "OK" to continue.
            if (datafromserver[0].Contains("OK") & datafromserver[0] != null)
            {
                Writelog("DPS uvolněna k programování.");

                int n = FormStart.FW.GetLength(0);
                for (int i = 0; i < n; i++)
                {
                    if (FormStart.FW[i, 0].Equals("U1")) //runtime
                    {
                        uploadedFW += FormStart.FW[i, 3] + ",";
                        string[] files = Directory.GetFiles(FormStart.FW[i, 2] + "/RT/", "*.bin");
                        // Sorting is textual, not by version: "rt_1.10.bin" sorts before
                        // "rt_1.9.bin" because '1' < '9', so the last element, the one chosen, is
                        // "rt_1.9.bin".
                        Array.Sort(files, StringComparer.InvariantCulture);
                        Writelog("Nalezen RT v: " + files[files.Length - 1].ToString());
                        FW = files[(files.Length - 1)].ToString();
                        uploadedFWID = FormStart.FW[i, 3];
                        uploadedFWfile = FW;
                        Writeprotocol("RT FW", "Nalezen RT v: " + files[files.Length - 1].ToString(), "OK");


                        // Copies with overwrite into the temp folder that EndTest empties, and the
                        // transfer below reads from that copy.
                        File.Copy(files[files.Length - 1], "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(files[files.Length - 1]), true);
                        string lokaceRT = "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(files[files.Length - 1]);
                        Writelog("RT nakopírován do TempFiles:" + lokaceRT);

                        Thread.Sleep(1000);

                        try { client.Disconnect(); } catch { }

                        try
                        {
                            client.Connect(new ESG.Drivers.SscpClient.TcpConnectionParameters("192.168.1.10", 12346, false));
                            client.Login(plcAddr, "admin", "rw", "", 10);
                            Writelog("Proběhlo připojení a přihlášení plc.");
                        }
                        catch
                        {
                            Writelog("Připojení a přihlášení plc selhalo.");
                            ShowError("Připojení a přihlášení plc selhalo.");
                            node.BackColor = Color.Red;
                            node.Checked = false;                     
                            // Leaves the firmware loop with nahrano still false, which leads to
                            // the error branch after the loop.
                            break;
                        }

                        using (FileStream fs = new FileStream(lokaceRT, FileMode.Open))
                        {
                            Writelog("Probíhá nahrávání RT...");
                            client.SendData(plcAddr, fs, "/sys/rt", (uint)fs.Length, DateTime.UtcNow);
                            // Fixed 35 s pause after the transfer before connecting again.
                            Thread.Sleep(35000);
                            try
                            {
                                client.Connect(new ESG.Drivers.SscpClient.TcpConnectionParameters("192.168.1.10", 12346, false));
                                client.Login(plcAddr, "admin", "rw", "", 10);
                                Writelog("Proběhlo připojení a přihlášení plc.");
                            }
                            catch
                            {
                                Writelog("Připojení a přihlášení plc selhalo.");
                                ShowError("Připojení a přihlášení plc selhalo.\r\n Nutné opětovné nahrání procesorové DPS!");
                                node.BackColor = Color.Red;
                            }
                        }
                        nahrano = true;
                        // Only the first "U1" row is used, even when the server lists several.
                        break;
                    }
                }
            }
            else
            {
                MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                node.BackColor = Color.Red;
                node.Checked = false;
                // The nahrano check below calls ShowError again, but that second call does nothing
                // because error is already set.
                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + datafromserver[0]);
            }
            if (!nahrano)
            {
                ShowError("Nebylo možné nahrát RT!");
                node.BackColor = Color.Red;
                node.Checked = false;
                return;
            }
            Writelog("Proběhlo nahrání RT");
            node.BackColor = Color.LightGreen;
            node.Checked = false;
        }

        /// <summary>
        /// Reconnects, calls ResetToFactoryDefaults and waits 28 s when it reports success. A false
        /// result or an exception logs and reports the reset failure and returns false.
        /// </summary>
        private bool FinalSetting()
        {
            try { client.Disconnect(); } catch { }
            try
            {
                client.Connect(new ESG.Drivers.SscpClient.TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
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
                    Writelog("Čekání na reset.");
                     Thread.Sleep(28000);
                    Writelog("Proběhla funkce ResetToFactoryDefaults.");                
                }
                else
                {
                    Writelog("Chyba funkce ResetToFactoryDefaults");
                    Writeprotocol("RST", "Reset to factory default", "ERROR");
                    ShowError("Nepodařil se reset dotovárního nastavení.");                   
                    return false;
                }
            }
            catch 
            {
                Writelog("Chyba funkce ResetToFactoryDefaults");
                Writeprotocol("RST", "Reset to factory default", "ERROR");
                ShowError("Nepodařil se reset dotovárního nastavení.");           
                return false; 
            }              
            Writeprotocol("RST", "Reset to factory default", "OK");
            Writelog("Konec testu.");
            return true;
        }

        /// <summary>
        /// Shows a manual check dialog. FormStart.returnvalue 1 counts as pass and any other value
        /// as fail. Test ignores the returned 1 or 0 because the node is already colored here.
        /// </summary>
        private int TestLED(TreeNode node)
        {
            string good = "";
            good += "Překontroluj:\r\n\tLED PWR,RUN fungují\r\n\tLED RS485 1 a LED RS485 2 blikají\r\n\tLED CAN A, CAN B, CAN C blikají\r\n\n\r\nVše v pořádku?\r\n";                

            FormWhatDoNext goodel = new FormWhatDoNext(good, "Vše OK", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.LightGreen, "");
            goodel.ShowDialog();
            switch (FormStart.returnvalue)
            {
                case 1:
                    {
                        Writelog("Potvrzení vše OK.");
                        Writelog("Uživatel zařízení otestoval a vše je OK.");
                        Writeprotocol("TES", "Test LED", "OK");
                        node.BackColor = Color.LightGreen;
                        node.Checked = false;
                        return 1;
                    }
                default:
                    {
                        ShowError("chyba LED, displeje nebo tlačítek");
                        Writeprotocol("TES", "Test LED", "ERROR");
                        node.BackColor = Color.Red;
                        node.Checked = false;
                        return 0;
                    }
            }
        }

        /// <summary>
        /// Uploads the protocol and log text with the error flag, switches the supply off and
        /// closes it, empties the temp folder, shows the large OK or ERROR button, and finally
        /// opens the dialog whose choice Start reads from FormStart.returnvalue. Every exception in
        /// this sequence is shown in a message box, and the method always returns true.
        /// </summary>
        private bool EndTest()
        {
            try
            {
                // Both uploads are keyed by the main board serial and carry the error flag, so a
                // failed board's protocol and log are uploaded as well.
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                RIGOL_DP832A.CH1_Set_OFF();
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source OFF \r\n");
                Thread.Sleep(1000);
                RIGOL_DP832A.Close();

                DirectoryInfo tempfiles = new DirectoryInfo("C:\\Pracovni\\AT\\Tempfiles");
                // Removes the files and subfolders, including the RT copy from UploadRT, before
                // the next board starts.
                foreach (FileInfo file in tempfiles.GetFiles())
                {
                    file.Delete();
                }
                foreach (DirectoryInfo dir in tempfiles.GetDirectories())
                {
                    dir.Delete(true);
                }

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
                    // error is already true here, so ShowError returns without doing anything.
                    // Only the email with the log text is sent on this path.
                    ShowError("Chyba testu");
                    email.SEND(this.Name, TbLog.Text);
                }
                TbLog.AppendText(DateTime.Now.ToString() + ": Remove board... \r\n");

                // The button chosen here sets FormStart.returnvalue, which Start uses to decide
                // between the next board and closing.
                FormWhatDoNext formwhatdonxt = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                formwhatdonxt.ShowDialog();
            }
            catch (InvalidCastException)
            {
                MessageBox.Show("Resource selected must be a message-based session");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return true;
        }

        /// <summary>
        /// Connects with 45 s timeouts and logs in. It clears the main board's MAC on the server if
        /// one is stored, reuses the PLC board's stored MAC or asks the server to allocate one, and
        /// writes it to the PLC. Any exception, including a missing reply line or a parse error, is
        /// logged as a connection failure and returns false.
        /// </summary>
        private bool SetMAC()
        {
            mac = "";
            try
            {
                client.Connect(new ESG.Drivers.SscpClient.TcpConnectionParameters("192.168.1.10", 12346, false));
                Writelog("PLC je připojené.");
                TimeSpan timeout = new TimeSpan(0, 0, 0, 45);
                client.ChangeTimeouts(timeout, timeout);
                client.Login(plcAddr, "admin", "rw", "", 10);

                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // Reads the second reply line, so a reply with only one line throws
                // IndexOutOfRangeException into the catch below.
                rozdelenaradka = datafromserver[1].Split(';');
                if (rozdelenaradka.Length == 8)
                {
                    if (rozdelenaradka[7] != "")
                    {
                        datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=promazat_mac_adresy&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                        Writelog("Byla smazána MAC v základní desce!");
                    }
                }

                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSplcserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                rozdelenaradka = datafromserver[1].Split(';');
                // Eight fields with a non-empty last field mean a MAC is already assigned. The
                // first '~'-separated item is reused, so "0011AABBCCDD~x" gives "0011AABBCCDD".
                if (rozdelenaradka.Length == 8 && rozdelenaradka[7] != "")
                {
                    string[] m = rozdelenaradka[7].Split('~');
                    mac = m[0];
                    Writelog("DPS: " + DPSplcserialnumber + " Již obsahuje MAC adresu: " + mac);
                }
                else
                {
                    // The raw reply text is taken as the new MAC without splitting into lines.
                    mac = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_vyrobku=" + FormStart.moduleID, "");
                    Writelog(" Pro DPS: " + DPSplcserialnumber + " byla vygenerována nová mac adresa: " + mac);
                }

                // AllowHexSpecifier takes bare hex digits with no "0x" prefix: "0011AABBCCDD"
                // becomes 0x0011AABBCCDD. Separators such as ':' make Parse throw.
                client.SetMacAddress(plcAddr, ulong.Parse(mac, NumberStyles.AllowHexSpecifier));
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
        /// Checks whether datafromserver[0] equals "OK;" plus the main board serial. That buffer
        /// holds whatever the most recent server call left, so the outcome depends on which call
        /// ran before this one. On a match it offers a label with the firmware text.
        /// </summary>
        private void CreateLabel(string idvyrobku)
        {
            if (!error)
            {
                 Writelog("Seznam nahraných FW: " + uploadedFWID);
                // For example, main serial "004512" requires the first line to be exactly
                // "OK;004512".
                if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                {
                    Writeprotocol("AUT", "Tested, registrated", "OK");

                    DialogResult dialogResult = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n \r\n \r\n Je nutné provést ruční dootestování viz výrobní test !!! \r\n \r\n \r\n Chcete vytisknout označovací štítek?\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2);

                    if (dialogResult == DialogResult.Yes)
                    {

                        string msg1 = "Otestovano na: " + FormStart.kazetaNAME;
                        string msg2 = "PN: " + FormStart.moduleID + " ADR: " + DPSADDRESS;
                        string msg3 = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FW.Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
                        string testername = FormStart.uzivatelJmeno;
                        string date = DateTime.Now.ToString();
                        string SERIAL1 = DPSmainserialnumber;
                        string SERIAL2 = DPSmainserialnumber;
                        string result = "TESTED";
                        string copies = "1";
                        string printer = FormStart.printerNAME;

                        PrintLabelviamng print = new PrintLabelviamng();
                        print.Print(msg1, msg2, msg3, testername, date, SERIAL1, SERIAL2, result, copies, printer);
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
        /// Runs only without an error. It registers the firmware upload for the PLC board together
        /// with the order item, addressID, fixture setting "Kazeta", user and firmware ID, then
        /// offers a label if printlabel is still set.
        /// </summary>
        private void Evidence(string idvyrobku)
        {
            if (!error) 
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + uploadedFWID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

              // Success requires the exact reply "OK;" plus the PLC serial, for example
              // "OK;004512" for serial "004512".
              if (datafromserver[0] == "OK;" + DPSplcserialnumber)
                {
                    Writeprotocol("AUT", "Tested, registrated", "OK");

                    
                    if (printlabel)
                    {
                        FormWhatDoNext formwhatdonxt = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        formwhatdonxt.ShowDialog();
                        // Return value 3 prints and keeps printlabel true, while 1 or any other
                        // value sets it false, which suppresses this prompt for later boards in
                        // the same window.
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                printlabel = false;
                                break;
                            case 3:
                                string msg1 = "Otestovano na: " + FormStart.kazetaNAME;
                                string msg2 = "PN: " + FormStart.moduleID ;
                                string msg3 = DPSname + "  SN: " + DPSmainserialnumber;
                                string testername = FormStart.uzivatelJmeno;
                                string date = DateTime.Now.ToString();
                                string SERIAL1 = DPSmainserialnumber;
                                string SERIAL2 = DPSmainserialnumber;
                                string result = "TESTED";
                                string copies = "1";
                                string printer = FormStart.printerNAME;

                                PrintLabelviamng print = new PrintLabelviamng();
                                print.Print(msg1, msg2, msg3, testername, date, SERIAL1, SERIAL2, result, copies, printer);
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
                    Writeprotocol("AUT", "Tested, registered", "ERROR");
                }
            }

        }

        /// <summary>
        /// Looks up the board on the server and returns its first '~'-separated MAC in lower case
        /// when it is exactly 12 characters. Otherwise it logs the reason, calls ShowError and
        /// returns a placeholder text. A reply with fewer than two lines throws out of this method.
        /// </summary>
        private string Vycti_mac_ze_systemu(string SNdeskaSmac)
        {
            var mac = "  -------------------- mac adresa nevyctena ze systemu  ------------------ ";
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SNdeskaSmac, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[1].Split(';');
            if (rozdelenaradka.Length == 8)
            {
                if (rozdelenaradka[7] != "")
                {
                    string[] m;
                    m = rozdelenaradka[7].Split('~');
                    mac = m[0];
                    Writelog("DPS: " + SNdeskaSmac + " Obsahuje MAC adresu: " + mac);
                    // Only 12-character values pass: "0011AABBCCDD" is returned as "0011aabbccdd",
                    // while "00:11:AA:BB:CC:DD" (17 characters) is rejected.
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
        /// Ends the PLC session, switches channel 1 off, starts "arp -d" in a command window to
        /// clear the PC's ARP cache, waits 3 s, switches the supply on and waits 1 s. It returns
        /// true whatever happened.
        /// </summary>
        private bool PowerRestart()
        {
            try
            {
                // If logout or disconnect throws, for example when no session is open, ShowError
                // marks the whole board as failed.
                client.Logout(plcAddr);
                Writelog("PLC odhlášení.");
                client.Disconnect();
                Writelog("PLC odpojení.");
            }
            catch
            {
                Writelog("Nepodařilo se odhlásit.");
                ShowError("Nebylo možné se připojit!");
            }
            RIGOL_DP832A.CH1_Set_OFF();
            Writelog("Zdroj odpojení.");

            System.Diagnostics.Process p = new System.Diagnostics.Process();
            System.Diagnostics.ProcessStartInfo s = new System.Diagnostics.ProcessStartInfo();
            s.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
            s.FileName = "cmd.exe";
            s.Arguments = "/C arp -d";
            p.StartInfo = s;
            // The process is started without waiting for it; the 3 s off period below runs
            // alongside it.
            p.Start();
            Writelog("Vyčištění arp tabulky.");
          
            Thread.Sleep(3000);
            RIGOL_DP832A.CH1_Set_ON();
            Writelog("Zdroj připojení");
            Thread.Sleep(1000);
            return true;
        }

        /// <summary>
        /// Serial DataReceived handler: it waits 10 ms so the request has fully arrived, discards
        /// everything buffered and writes a fixed 7-byte reply. Exceptions are swallowed so the
        /// serial event thread is never interrupted.
        /// </summary>
        private void Testcomkontrola2(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp1 = (SerialPort)sender;
                Thread.Sleep(10);    // Testovací thread.Sleep je vyžadován pro správné načítání dat
                sp1.ReadExisting();       // Clearuje data, abysme užše nenačítali
                byte[] data = new byte[] { 1, 3, 02, 0, 2, 57, 133 };
                sp1.Write(data, 0, data.Length);      // Odpoví na dotaz
            }
            catch 
            {            
            }
        }

        /// <summary>
        /// Same handler shape as Testcomkontrola2; only the fixed reply bytes differ.
        /// </summary>
        private void Testcomkontrola3(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort sp1 = (SerialPort)sender;
                Thread.Sleep(10);    // Testovací thread.Sleep je vyžadován pro správné načítání dat
                sp1.ReadExisting();       // Clearuje data, abysme užše nenačítali
                byte[] data = new byte[] { 1, 3, 02, 0, 3, 248, 69 };
                sp1.Write(data, 0, data.Length);      // Odpoví na dotaz
            }
            catch
            {
            }
        }

        #endregion

        #region Pomocný funkce

        /// <summary>
        /// Acts only on the first error of a board. It offers an error label, appends the message
        /// to the protocol, unchecks every node so later steps are skipped, and sets error last.
        /// StartTestRigol also passes it to the supply driver as its error callback.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (!error)
            {
                FormWhatDoNext tiskstitku = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                tiskstitku.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        {
                            // Padding to 130 keeps both Substring calls in range. A 20-character
                            // message gives msg2 = message plus 40 spaces and msg3 = 70 spaces;
                            // anything beyond 130 characters is dropped from the label.
                            chyba = chyba.PadRight(130, ' ');

                            string msg1 = "ERROR: ";
                            string msg2 = chyba.Substring(0, 60);
                            string msg3 = chyba.Substring(60, 70);
                            string testername = FormStart.uzivatelJmeno; ;
                            string date = DateTime.Now.ToString();
                            string SERIAL1 = DPSmainserialnumber;
                            string SERIAL2 = DPSmainserialnumber;
                            string result = "ERROR";
                            string copies = "1";
                            string printer = FormStart.printerNAME;

                            PrintLabelviamng print = new PrintLabelviamng();
                            print.Print(msg1, msg2, msg3, testername, date, SERIAL1, SERIAL2, result, copies, printer);

                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
                TbProtokol.AppendText(DateTime.Now.ToString() + " ERROR: " + chyba + "\r\n");
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                // Set only after the dialog and printing, so errors raised while the dialog is
                // open still see error as false.
                error = true;
            }
             }

        /// <summary>
        /// Connects the supply using the address and port from the settings, waits 100 ms and
        /// checks the identification reply for the expected model text. On a match it sets channel
        /// 1 to 1 A and 24 V with the output off; otherwise it only logs and shows a message, and
        /// the test continues.
        /// </summary>
        private void StartTestRigol()
        {
            System.Action<string> vystup = ShowError;
            // Convert.ToInt16 throws for a non-numeric port setting or one above 32767.
            RIGOL_DP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")), vystup);

            System.Threading.Thread.Sleep(100);
            string idn;
            RIGOL_DP832A.GetIDN(out idn);
            if (idn.Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                Writelog("Power source RigolDP832 connected.");            
                RIGOL_DP832A.CH1_Set_OFF();
                RIGOL_DP832A.CH1_SetCurrent(1);
                RIGOL_DP832A.CH1_SetVoltage(24);                
            }
            else 
            {
                Writelog("Power source RigolDP832 not connected!");
                System.Windows.Forms.MessageBox.Show("Power source RigolDP832 not connected!" + "\r\n");
            }
        }
               
        private void OpenPictures(object sender, EventArgs e)
        {
            // Opens the clicked picture's file with its default shell program; senders that are
            // not a PictureBox are ignored.
            PictureBox b = sender as PictureBox;
            if (b != null)
            {
                System.Diagnostics.Process.Start(b.ImageLocation);
            }
        }

        /// <summary>
        /// Polls the PLC statistics every 500 ms and returns only once EvalState equals the wanted
        /// state. There is no time limit, so the UI thread stays in this loop until that state is
        /// reached.
        /// </summary>
        public void WaitForState(ESG.Drivers.SscpClient.SharkTcpClient client, byte plcAddr, ESG.Drivers.SscpParser.EvaluatorState stateToWaitFor)
        {
            ESG.Drivers.SscpParser.PlcStatistics pstats;        
            do
            {
                client.GetPlcStatistics(plcAddr, out pstats);
                Thread.Sleep(500);
            } while (pstats.EvalState != stateToWaitFor);
        }

        /// <summary>
        /// Same polling as the overload above, but either of the two states ends the loop.
        /// </summary>
        public void WaitForState(ESG.Drivers.SscpClient.SharkTcpClient client, byte plcAddr, ESG.Drivers.SscpParser.EvaluatorState stateToWaitFor, ESG.Drivers.SscpParser.EvaluatorState stateToWaitFor2)
        {
            ESG.Drivers.SscpParser.PlcStatistics pstats;
            do
            {
                client.GetPlcStatistics(plcAddr, out pstats);
                Thread.Sleep(500);
            } while (pstats.EvalState != stateToWaitFor && pstats.EvalState != stateToWaitFor2);
        }

        /// <summary>
        /// Appends a time-stamped line and pumps the message loop, which is how the log stays
        /// visible while the test blocks the UI thread.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Pads "fce: message" with spaces to 70 characters so the |status| column lines up. "RTC:
        /// Setting" is 12 characters and gets 58 spaces, while text longer than 70 gets none.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string s = fce + ": " + message;
            int l = 70 - s.Length;
            string s1 = s;
            for (int i = 0; i < l; i++)
                s1 += " ";

            TbProtokol.AppendText(DateTime.Now.ToString() + " " + s1 + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Fetches the product's component list, its firmware list and the board's info, then
        /// blanks the first line of each. The board passes when any component row's field 0 equals
        /// field 1 of the board-info row. Any exception, such as too few lines or fields, returns
        /// false.
        /// </summary>
        private bool Vhodnadeska(string idvyrobku, string DPSSerialNumber)
        {
            try
            {
                string[] datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                datafromserver[0] = "";

                string[] DPSDATA = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                DPSDATA[0] = "";

                string[] DPSINFO = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSSerialNumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                DPSINFO[0] = "";

                foreach (string radka in datafromserver)
                {
                    if (radka != "")
                    {
                        string[] rozdelenaradka = radka.Split(';');
                        // For example a board-info line "x;1234;..." matches the component row
                        // "1234;...".
                        if (rozdelenaradka[0] == DPSINFO[1].Split(';')[1])
                        {
                            Writelog("DPS: " + DPSSerialNumber + " je vhodná pro tento výrobek.");
                            return true;
                        }
                    }
                }
                // Runs only after no match was found. It shows a message for every component row
                // whose field 1 equals field 6 of the first firmware row, and the result is still
                // false.
                foreach (string radka in datafromserver)
                {
                    if (radka != "")
                    {
                        string[] rozdelenaradka = radka.Split(';');

                        if (rozdelenaradka[1] == DPSDATA[1].Split(';')[6])
                        {
                            System.Windows.Forms.MessageBox.Show("Musí být použita deska: " + DPSDATA[1].Split(';')[6]);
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

        // helper function for device discovery
        private static List<System.Net.IPAddress> GetLocalAddresses()
        {
            // Collects IPv4 unicast addresses of interfaces that are up. Loopback is not excluded,
            // so it also gets a broadcast search in Kontrolamac.
            List<System.Net.IPAddress> foundAddrs = new List<IPAddress>();

            foreach (var nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                {
                    foreach (var info in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (info.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            foundAddrs.Add(info.Address);
                    }
                }
            }

            return foundAddrs;
        }

        /// <summary>
        /// Compresses the file into a buffer, then returns a fresh stream at position 0 holding
        /// either the gzip data or the original bytes. The caller owns the returned stream, and
        /// sRemoteName gains ".gz" only when gzip is used.
        /// </summary>
        private static MemoryStream CreateStreamToSend(FileStream fs, bool doCompression, ref string sRemoteName)
        {
            using (var ms = new MemoryStream((int)fs.Length))
            {
                if (doCompression)
                {
                    // leaveOpen true keeps ms usable after the gzip stream is disposed, which is
                    // when the compressed data is flushed into it.
                    using (var gzipStream = new System.IO.Compression.GZipStream(ms, System.IO.Compression.CompressionMode.Compress, true))
                    {
                        fs.CopyTo(gzipStream);
                    }
                }

                // gzip is used only when requested, when the file is not credentials.cfg and when
                // the compressed size is strictly smaller. A 10 000-byte file compressing to 3 000
                // bytes qualifies.
                bool useGzip = doCompression && !fs.Name.EndsWith(@"credentials.cfg") && (fs.Length > ms.Length);

                if (useGzip)
                {
                    var sRemoteNameCandidate = sRemoteName + ".gz";
                    // The name with ".gz" added must still pass ValidateFileName; otherwise the
                    // raw file is sent under the unchanged name.
                    if (ValidateFileName(sRemoteNameCandidate))
                    {
                        sRemoteName = sRemoteNameCandidate;
                    }
                    else
                    {
                        useGzip = false;
                    }
                }

                // The data is copied into a new stream because the using block disposes ms on
                // return.
                MemoryStream toSend;
                if (!useGzip)
                {
                    toSend = new MemoryStream((int)fs.Length);
                    fs.Position = 0;
                    fs.CopyTo(toSend);
                }
                else
                {
                    toSend = new MemoryStream((int)ms.Length);
                    ms.Position = 0;
                    ms.CopyTo(toSend);
                }

                toSend.Position = 0;

                return toSend;
            }
        } 

        /// <summary>
        /// Accepts only names under "/d/web/" whose length minus 3 is below 31, so at most 33
        /// characters. "/d/web/index.html.gz" (20 characters) gives 17 and passes; a 34-character
        /// name gives 31 and fails.
        /// </summary>
        private static bool ValidateFileName(string name)
        {
            if (name.StartsWith("/d/web/"))
            {
                return (name.Length - "/d/".Length) < 31;
            }
            else
                return false;
        }

        private void Zapojeni()
        {
            // Groups products into folders by thousands: module ID 2345 gives result 2, so the
            // folder part is "2000" and then "PN2345". Convert.ToInt16 throws for non-numeric IDs
            // or IDs above 32767.
            int result = Math.DivRem(Convert.ToInt16(FormStart.moduleID), 1000, out int rest);
            var path = @"L:\WORK-Elektro\ISO\VYROBKY\" + (result*1000).ToString() + "\\PN" + FormStart.moduleID + "\\automat\\vefixture.jpg";
            Writelog(path);
            if (!File.Exists(path))
            {
                System.Windows.Forms.MessageBox.Show("Nebyl nalezen obrázek:" + "\r\n" + path, "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            }
            // The image path is passed even when the file is missing; the warning above is the
            // only check.
            FormWhatDoNext formwhatdonxt = new FormWhatDoNext("Zapojte dle obrázku ", "Zapojeno", "", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, path);
            formwhatdonxt.ShowDialog();
        }

         public enum UPLCInternalBusDriverCommand : byte
        {
            Range = 0x01,
            CalibrateOffset = 0x02,
            CalibrateSpan = 0x03,
            UseRangesFromWeb = 0x04,
            ReadAI = 0x05,
        };

        #region CAN

        /// <summary>
        /// Rebuilds devs from the driver's device list and logs each entry. The enumeration's
        /// return code is not checked, so a failure just leaves fewer or no entries.
        /// </summary>
        private void FindConverter()
        {
            List<ixxat_descr> devicesl = new List<ixxat_descr>();
            UInt32 retVal = EnumerateDevices(ref devicesl);
            devs = devicesl.ToArray();

            foreach (ixxat_descr desc in devs)
            {
                Writelog("Nalezen převodník: " + desc.descr);
            }
        }
              
        /// <summary>
        /// Opens a new connection to the BoardIP setting on port 502 for every read, reads one
        /// holding register with function 3 into values and closes.
        /// </summary>
        private void ModbusTCPReadFunction(Byte address, UInt16 register)
        {
            MODBUSTCP.Connect(findsetting.FindValueOf("BoardIP"), 502);
            MODBUSTCP.SendFc3(address, register, 1, ref values);
            MODBUSTCP.Close();
        }

        /// <summary>
        /// Configures devs[0] for 250 kbit/s and an extended-flag mask and reads one register.
        /// Success is decided by "received" in the message text, not by GetReg's return code.
        /// </summary>
        private bool READCAN(uint nodeid, uint register, byte subindex )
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
            // devs[0] is a struct passed by value, so the IDs and mask GetReg sets apply only to
            // its own copy; only baudrate set here reaches SetCanBitrate.
            GetReg(devs[0], nodeid, register, subindex, ref val, ref msgrec); 
            // Convert.ToUInt16 is checked, so a register value above 65535 throws
            // OverflowException.
            values[0] = Convert.ToUInt16( val );                          
            Writelog("CAN data: " +  msgrec);
            if(msgrec.Contains("received")) return true; else return false;
         }

        #endregion
        #region CANpromenie
        
        #region ixxat_desc
        /// <summary>
        /// Value type: every pass to a method copies it, so changes made inside SetReg, GetReg and
        /// the other helpers never reach devs.
        /// </summary>
        private struct ixxat_descr
        {
            /// <summary>
            /// Device description read from the enumeration buffer.
            /// </summary>
            public string descr;
            /// <summary>
            /// Device ID passed back to vciDeviceOpen.
            /// </summary>
            public Int64 id;
            /// <summary>
            /// Position of the chosen controller in the device's capability list; used as the CAN
            /// port number.
            /// </summary>
            public ushort ctrlIndex;
            public ushort ctrlType;
            //adresace
            public uint baudrate;
            /// <summary>
            /// Transmit ID; the register helpers set it to 0x600 plus the node ID.
            /// </summary>
            public uint canid;
            /// <summary>
            /// ID the acceptance filter is set to; the register helpers set it to 0x580 plus the
            /// node ID.
            /// </summary>
            public uint canidresp;
            public uint canmask;
        }
        #endregion
        #endregion

        #region vypisy do CAN
        /// <summary>
        /// enumerate available CAN devices available in the system
        /// </summary>
        private static UInt32 EnumerateDevices(ref List<ixxat_descr> descr_list)
        {
            // The vciInitialize result is overwritten before it is checked. The method opens an
            // enumerator and, for each device, reads its ID and description, opens it to fetch
            // capabilities, then adds one list entry per capability word whose high byte is 1. A
            // failing device call ends the loop, and that error is returned after the enumerator
            // is closed.
            UInt32 retVal;

            retVal = vciInitialize();

            uint hEnum = 0;
            byte[] info = new byte[1024];
            retVal = vciEnumDeviceOpen(ref hEnum);
            if (retVal != 0) return retVal;

            while (vciEnumDeviceNext(hEnum, info) == 0)
            {
                byte[] id = new byte[8];
                byte[] strdescr = new byte[128];

                // Copies 7 bytes into an 8-byte buffer, so the eighth byte stays zero and ToInt64
                // reads a little-endian ID from the first 7 bytes.
                Array.Copy(info, 0, id, 0, 7);
                long d_id = BitConverter.ToInt64(id, 0);

                //strings as zero terminated C strings
                List<byte> descr = new List<byte>();
                // Reads the NUL-terminated description from offset 48, stopping at the first zero
                // byte or after 129 bytes.
                for (int i = 48; i <= 48 + 128; i++)
                {
                    if (info[i] != 0x00)
                        descr.Add(info[i]);
                    else
                        break;
                }

                string sdescr = System.Text.Encoding.UTF8.GetString(descr.ToArray());

                ixxat_descr d = new ixxat_descr();
                d.descr = sdescr;
                d.id = d_id;



                UInt32 hDevice = 0;
                retVal = vciDeviceOpen(ref d_id, ref hDevice);
                if (retVal != 0)
                {
                    break;
                }
                UInt16[] pCaps = new ushort[33];
                retVal = vciDeviceGetCaps(hDevice, pCaps);
                if (retVal != 0)
                {
                    break;
                }
                byte[] lpszErrorString = new byte[256];
                vciFormatError(retVal, lpszErrorString, 256);

                retVal = vciDeviceClose(hDevice);
                if (retVal != 0)
                {
                    break;
                }

                // pCaps[0] holds the count, and the entries follow from index 1.
                UInt16 capCount = pCaps[0];

                for (ushort i = 0; i < capCount; i++)
                {
                    // For example, word 0x0102 gives (0x0102 >> 8) & 0xFF = 1, so it is added with
                    // ctrlIndex i. A device with two such words yields two entries that share one
                    // ID.
                    if (((pCaps[1 + i] >> 8) & 0xFF) == 1)
                    {
                        d.ctrlType = pCaps[1 + i];
                        d.ctrlIndex = i;
                        descr_list.Add(d);
                    }
                }
            }

            if (retVal != 0)
            {
                vciEnumDeviceClose(hEnum);
                return retVal;
            }

            retVal = vciEnumDeviceClose(hEnum);
            return retVal;
        }

        /// <summary>
        /// set CAN baudrate
        /// </summary>
        private static UInt32 SetCanBitrate(UInt32 controlHandle, UInt32 bitrate)
        {
            // Maps nine fixed bit rates to two timing bytes, for example 250000 to 0x01, 0x1C. Any
            // other rate returns 1 without initializing the controller.
            byte btr0= 0, btr1= 0;

            switch (bitrate)
            {
                case 10000:
                    btr0 = 0x31;
                    btr1 = 0x1c;
                    break;
                case 20000:
                    btr0 = 0x18;
                    btr1 = 0x1c;
                    break;
                case 50000:
                    btr0 = 0x09;
                    btr1 = 0x1c;
                    break;
                case 100000:
                    btr0 = 0x04;
                    btr1 = 0x1c;
                    break;
                case 125000:
                    btr0 = 0x03;
                    btr1 = 0x1c;
                    break;
                case 250000:
                    btr0 = 0x01;
                    btr1 = 0x1c;
                    break;
                case 500000:
                    btr0 = 0x00;
                    btr1 = 0x1c;
                    break;
                case 800000:
                    btr0 = 0x00;
                    btr1 = 0x16;
                    break;
                case 1000000:
                    btr0 = 0x00;
                    btr1 = 0x14;
                    break;
                default:
                    return 1;
            }

            //set bitrate
            return canControlInitialize(controlHandle, 3, btr0, btr1);
        }

        /// <summary>
        /// set CAN message filter
        /// </summary>
        private static UInt32 SetAcceptance(UInt32 controlHandle, UInt32 id, UInt32 mask)
        {
            // The extended flag in id picks 29-bit or 11-bit filtering. Code and mask are shifted
            // left one bit, and bit 0 is filled from bit 30 of each.
            bool extid = false;
            if ((id & UCAN_MSGID_EXT) != 0) extid = true;

            UInt32 code = 0;
            UInt32 maskv = 0;

            if (extid)
            {
                code = (id & UCAN_MSGID_MASK29) << 1;
                maskv = (mask & UCAN_MSGID_MASK29) << 1;
            }
            else
            {
                // For example id 0x5A2 with mask 0x9FFFFFFF gives code 0x5A2 << 1 = 0xB44 and mask
                // 0x7FF << 1 = 0xFFE. Bit 30 of both is clear, so bit 0 stays 0.
                code = (id & 0x7FFu) << 1;
                maskv = (mask & 0x7FFu) << 1;
            }

            if ((id & 0x40000000) != 0) code |= 0x1;
            if ((mask & 0x40000000) != 0) maskv |= 0x1;

            return canControlSetAccFilter(controlHandle, extid, code, maskv);
        }

        /// <summary>
        /// send CAN message 
        /// </summary>
        private static UInt32 CanDataSendRaw(UInt32 channelHandle, UInt32 canid, byte[] data, byte len)
        {
            // Builds the 20-byte message buffer: ID at bytes 4 to 7 (little-endian on x86), length
            // at byte 10 with 0x80 or 0x40 added for the flag bits, and data from byte 12. For
            // canid 0x622 and length 8, bytes 4 to 7 are 22 06 00 00 and byte 10 is 8.
            byte[] id = BitConverter.GetBytes(canid);

            byte[] canMsg = new byte[20];
            id.CopyTo(canMsg, 4);
            canMsg[10] = len;

            if ((canid & UCAN_MSGID_EXT) != 0)
                canMsg[10] |= 0x80;
            if ((canid & 0x40000000) != 0)
                canMsg[10] |= 0x40;

            // CopyTo throws when data holds more than 8 bytes, because only bytes 12 to 19 remain.
            data.CopyTo(canMsg, 12);

            return canChannelPostMessage(channelHandle, canMsg);
        }

        /// <summary>
        /// receive CAN message
        /// </summary>
        static UInt32 CanDataReadRaw(UInt32 channelHandle, UInt32 touttmp, ref byte[] data, ref byte len, ref string msg)
        {
            // Repeats reads of up to touttmp/40 ms each until a message with byte 8 equal to zero
            // arrives or touttmp ms have passed. With 2000 each read waits up to 50 ms; with 1 the
            // per-read wait is 0. Bytes 12 to 19 are always returned, but len only for an accepted
            // message.
            byte[] msgBuf = new byte[20];
            bool bMsg = false;
            Int64 tStart = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            UInt32 retVal = 0;

            do
            {
                retVal = canChannelReadMessage(channelHandle, touttmp / 40, msgBuf);

                if (retVal == 0)
                {
                    if (msgBuf[8] == 0)
                    {
                        bMsg = true;
                    }
                }
            } while (!bMsg && (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - tStart < touttmp);

            data = msgBuf.Skip(12).Take(8).ToArray();
            len = 0;
            if (bMsg)
                len = msgBuf[10];
            return retVal;
        }

        /// <summary>
        /// send one CAN message and wait for a response
        /// </summary>
        static UInt32 SendCanData(ixxat_descr descr, byte[] data, byte len, ref byte[] dataresp, ref byte lenresp, ref string msg)
        {
            // Opens the device, a shared channel and the controller, sets the bit rate and the
            // filter on canidresp, and starts both. It drains one pending message, sends the
            // request, waits up to 2000 ms for a reply and closes everything. The returned code is
            // the last close result, so errors from the bit rate, filter, start and send steps are
            // not passed back.
            UInt32 hDevice = 0;
            UInt32 hCanChn = 0;
            UInt32 hCanCtl = 0;
            UInt32 retVal;

            retVal = vciDeviceOpen(ref descr.id, ref hDevice);
            if (retVal != 0)
                return retVal;

            retVal = canChannelOpen(hDevice, descr.ctrlIndex, false, ref hCanChn);
            // Closes what was opened so far before returning; later failures release their handles
            // the same way.
            if (retVal != 0)
            {
                vciDeviceClose(hDevice);
                return retVal;
            }

            retVal = canChannelInitialize(hCanChn, 1, 128, 1, 128);

            retVal = canControlOpen(hDevice, descr.ctrlIndex, ref hCanCtl);
            if (retVal != 0)
            {
                canChannelClose(hCanChn);
                vciDeviceClose(hDevice);
                return retVal;
            }

            retVal = SetCanBitrate(hCanCtl, descr.baudrate);

            uint id = descr.canidresp;

            retVal = SetAcceptance(hCanCtl, id, descr.canmask);

            canControlStart(hCanCtl, true);

            retVal = canChannelActivate(hCanChn, true);


            byte[] datain = new byte[20];
            byte lenin = 0;

            // A 1 ms read that takes any message already waiting. If one is found, " received: "
            // is added to msg as well, alongside the reply marker added below.
            retVal = CanDataReadRaw(hCanChn, 1, ref datain, ref lenin, ref msg);
            if (lenin > 0)
                msg = msg + String.Format(" received: ");
            string des = String.Format("s {0:x},{1:x},{2:x}\n", datain[0], datain[1], datain[2]);
            msg = msg + des;


            retVal = CanDataSendRaw(hCanChn, descr.canid, data, len);

            // Reply wait of up to 2000 ms. dataresp is replaced only when a message with a length
            // arrives.
            retVal = CanDataReadRaw(hCanChn, 2000, ref datain, ref lenin, ref msg);

            lenresp = lenin;

            if (lenin > 0)
            {
                msg = msg + String.Format(" received: ");
                dataresp = datain;
            }

            des = String.Format("s {0:x},{1:x},{2:x}\n", datain[0], datain[1], datain[2]);
            msg = msg + des;
            System.Threading.Thread.Sleep(100);

            retVal = canChannelClose(hCanChn);
            // Returning here on a close error leaves the controller and device closes unrun.
            if (retVal != 0)
                return retVal;

            retVal = canControlClose(hCanCtl);
            if (retVal != 0)
                return retVal;


            retVal = vciDeviceClose(hDevice);

            return retVal;
        }

        /// <summary>
        /// write value to variable defined by reg and subindex of node given by nodeid
        /// </summary>
        static UInt32 SetReg(ixxat_descr descr, uint nodeid, uint reg, byte subindex, uint val, ref string msg)
        {
            // Clamps the node ID to 127, sets the transmit and reply IDs, and sends an 8-byte
            // frame with the register in bytes 1 and 2 (low byte first), the subindex in byte 3
            // and the low 16 bits of val in bytes 4 and 5. The first byte depends on whether reg
            // is below 0x6000. It returns 1 when sending fails or no reply arrives.
            UInt32 retVal = 0;
            // For example node 34 gives 0x622 and 0x5A2, while node 200 is clamped to 127 and
            // gives 0x67F and 0x5FF.
            if (nodeid > 127) nodeid = 127;
            descr.canid = 0x600 + nodeid;
            descr.canidresp= 0x580 + nodeid;
            descr.canmask = UCAN_MSGID_EXT | UCAN_MSGID_MASK29;

            if (reg < 0x6000)
            {
                byte[] data = new byte[] { 0x2f, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

                // Register 0x1017 becomes data[1] = 0x17 and data[2] = 0x10.
                data[1] = (byte)(reg & 0xff);
                data[2] = (byte)((reg >> 8) & 0xff);
                data[3] = (byte)subindex;

                data[4] = (byte)(val & 0xff);
                data[5] = (byte)((val >> 8) & 0xff);

                byte[] dataresp = new byte[8];
                byte lenresp = 0;

                retVal = SendCanData(descr, data, 8, ref dataresp, ref lenresp, ref msg);

                if (retVal != 0 || lenresp == 0)
                    return 1;
            }
            else
            {
                byte[] data = new byte[] { 0x2B, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

                data[1] = (byte)(reg & 0xff);
                data[2] = (byte)((reg >> 8) & 0xff);
                data[3] = (byte)subindex;

                data[4] = (byte)(val & 0xff);
                data[5] = (byte)((val >> 8) & 0xff);


                byte[] dataresp = new byte[8];
                byte lenresp = 0;

                retVal = SendCanData(descr, data, 8, ref dataresp, ref lenresp, ref msg);

                if (retVal != 0 || lenresp == 0)
                    return 1;
            }

            return retVal;
        }

        /// <summary>
        /// Same frame as the first branch of SetReg, whatever the register number.
        /// </summary>
        static UInt32 SetRegType2(ixxat_descr descr, uint nodeid, uint reg, byte subindex, uint val, ref string msg)
        {
            UInt32 retVal = 0;
            if (nodeid > 127) nodeid = 127;
            descr.canid = 0x600 + nodeid;
            descr.canidresp= 0x580 + nodeid;
            descr.canmask = UCAN_MSGID_EXT | UCAN_MSGID_MASK29;

            byte[] data = new byte[] { 0x2f, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            data[1] = (byte)(reg & 0xff);
            data[2] = (byte)((reg >> 8) & 0xff);
            data[3] = (byte)subindex;

            data[4] = (byte)(val & 0xff);
            data[5] = (byte)((val >> 8) & 0xff);

            byte[] dataresp = new byte[8];
            byte lenresp = 0;

            retVal = SendCanData(descr, data, 8, ref dataresp, ref lenresp, ref msg);

            if (retVal != 0 || lenresp == 0)
                return 1;
            
            return retVal;
        }
           
        /// <summary>
        /// Sends a read frame with the register and subindex and assembles val from reply bytes 4
        /// to 7, low byte first. A reply of 34 12 00 00 in those bytes gives 0x1234. With no reply
        /// val stays 0 and 1 is returned.
        /// </summary>
        static UInt32 GetReg(ixxat_descr descr, uint nodeid, uint reg, byte subindex, ref uint val, ref string msg)
        {
            val = 0;
            UInt32 retVal = 0;
            if (nodeid > 127) nodeid = 127;
            descr.canid = 0x600 + nodeid;
            descr.canidresp= 0x580 + nodeid;
            descr.canmask = UCAN_MSGID_EXT | UCAN_MSGID_MASK29;

            byte[] data = new byte[] { 0x40, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

            data[1] = (byte)(reg & 0xff);
            data[2] = (byte)((reg >> 8) & 0xff);
            data[3] = (byte)subindex;

            byte[] dataresp = new byte[8];
            byte lenresp = 0;

            retVal = SendCanData(descr, data, 8, ref dataresp, ref lenresp, ref msg);

            if (retVal != 0 || lenresp == 0)
                return 1;
            
                val = dataresp[4];
                val |= (uint)(dataresp[5]) << 8;
                val |= (uint)(dataresp[6]) << 16;
                val |= (uint)(dataresp[7]) << 24;

                return retVal;
        }

        /// <summary>
        /// Sends one fixed 8-byte frame to the node and returns 1 when sending fails or no reply
        /// arrives; the reply content is not checked.
        /// </summary>
        static UInt32 SaveRegs(ixxat_descr descr, uint nodeid, ref string msg)
        {
            UInt32 retVal = 0;
            if (nodeid > 127) nodeid = 127;
            descr.canid = 0x600 + nodeid;
            descr.canidresp= 0x580 + nodeid;
            descr.canmask = UCAN_MSGID_EXT | UCAN_MSGID_MASK29;

            byte[] data = new byte[] { 0x23, 0x10, 0x10, 0x01, 0x73, 0x61, 0x76, 0x65 };

            byte[] dataresp = new byte[8];
            byte lenresp = 0;

            retVal = SendCanData(descr, data, 8, ref dataresp, ref lenresp, ref msg);

            if (retVal != 0 || lenresp == 0)
                return 1;
            
            return retVal;
        }

        /// <summary>
        /// Same pattern as SaveRegs with a different fixed frame; only the presence of a reply is
        /// checked.
        /// </summary>
        static UInt32 DefaultRegs(ixxat_descr descr, uint nodeid, ref string msg)
        {
            UInt32 retVal = 0;
            if (nodeid > 127) nodeid = 127;
            descr.canid = 0x600 + nodeid;
            descr.canidresp= 0x580 + nodeid;
            descr.canmask = UCAN_MSGID_EXT | UCAN_MSGID_MASK29;

            byte[] data = new byte[] { 0x23, 0x11, 0x10, 0x01, 0x6C, 0x6F, 0x61, 0x64 };

            byte[] dataresp = new byte[8];
            byte lenresp = 0;

            retVal = SendCanData(descr, data, 8, ref dataresp, ref lenresp, ref msg);

            if (retVal != 0 || lenresp == 0)
                return 1;

            return retVal;
        }

        /// <summary>
        /// Sends two fixed frames in sequence; either failing returns 1. Bytes 4 to 7 of the second
        /// reply are decoded with the system default encoding into a 4-character fw string.
        /// </summary>
        static UInt32 GetVersion(ixxat_descr descr, uint nodeid, ref string fw, ref string msg)
        {
            UInt32 retVal = 0;
            if (nodeid > 127) nodeid = 127;
            descr.canid = 0x600 + nodeid;
            descr.canidresp= 0x580 + nodeid;
            descr.canmask = UCAN_MSGID_EXT | UCAN_MSGID_MASK29;

            byte[] data = new byte[] { 0xa0, 0x0a, 0x10, 0x00, 0x32, 0x50, 0x00, 0x00 };

            byte[] dataresp = new byte[8];
            byte lenresp = 0;

            retVal = SendCanData(descr, data, 8, ref dataresp, ref lenresp, ref msg);

            if (retVal != 0 || lenresp == 0)
                return 1;

            data = new byte[] { 0x40, 0x0a, 0x10, 0x00, 0x00, 0x00, 0x00, 0x00 };

            retVal = SendCanData(descr, data, 8, ref dataresp, ref lenresp, ref msg);

            if (retVal != 0 || lenresp == 0)
                return 1;

            byte[] datatxt = new byte[4];
            Array.Copy(dataresp, 4, datatxt, 0, 4);

            fw = System.Text.Encoding.Default.GetString(datatxt);

            return retVal;
        }
        #endregion

        #endregion
    }
}
