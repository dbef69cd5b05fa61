/*
 * Tests one board at a time inside a Windows Forms window, driving a bench supply, the board
 * through a TCP and UDP protocol client, a Modbus TCP read and a CAN adapter through the IXXAT
 * native library. Start loops per board: it takes two scanned serial codes, Test runs the checked
 * treeView1 steps in tree order, and EndTest uploads the results and asks how to continue. Every
 * step colours and unchecks its node; ShowError sets the shared error flag and unchecks all nodes,
 * so later steps are skipped but Evidence and EndTest still run. Steps reconnect the shared client
 * because PowerRestart logs it out and cuts power.
 */
namespace AutoTester3
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Net.NetworkInformation;
    using System.Drawing;

    using System.IO.Ports;
    using System.Diagnostics;
    using System.Threading;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Globalization;
    using System.Text;
    using System.Runtime.InteropServices;
    using Modbus_Poll_CS;
    using RIGOL;
    using ModbusTCP;

    using ESG.Drivers.SscpClient;
    using ESG.Drivers.SscpParser;
    using System.Linq;
    using System.IO.Compression;

    public partial class FormE1_IFG001 : Form
    {

        // *********************************   Variables  *********************************
        public static int results;
        /// <summary>
        /// Shared failure flag, cleared at the start of Test and set only by ShowError; while it is
        /// true Evidence skips registration and EndTest shows ERROR and mails the log.
        /// </summary>
        bool error = false;
        /// <summary>
        /// Bit 31 of an identifier marks an extended frame and the low 29 bits hold the extended
        /// identifier; SetAcceptance and CanDataSendRaw test and mask with these two constants,
        /// while bit 30 is carried separately as its own flag.
        /// </summary>
        const uint UCAN_MSGID_MASK29 = 0x1FFFFFFF;
        const uint UCAN_MSGID_EXT = 0x80000000;
        /// <summary>
        /// Filled anew by FindConverter on every pass of Start, with one entry per matching
        /// controller; READCAN always uses entry 0, so at least one controller must have been found
        /// or the index throws.
        /// </summary>
        ixxat_descr[] devs;
        /// <summary>
        /// val and msgrec are the outputs of GetReg in READCAN: msgrec collects the text
        /// SendCanData appends, and val the assembled register value.
        /// </summary>
        uint val;
        string msgrec;
        /// <summary>
        /// Power reading in watts, filled by the supply driver in MinPowerTest and tested against
        /// its pass window there.
        /// </summary>
        double power;
        /// <summary>
        /// The two serial codes come from the scan dialogs in Start. DPSname is taken from the last
        /// firmware line in FindFWs, FW holds the path of the runtime image chosen in UploadRT, and
        /// TestProjectFolder holds the file path read from the server in UploadProject, which is
        /// opened as a file.
        /// </summary>
        string DPSmainserialnumber, DPSplcserialnumber, DPSname, FW, TestProjectFolder;
        /// <summary>
        /// Scratch arrays shared by almost every server call; each request overwrites them, so a
        /// method must read datafromserver before calling anything else that queries the server.
        /// </summary>
        string[] datafromserver;
        string[] rozdelenaradka;
        /// <summary>
        /// uploadedFWID is the firmware id that Evidence sends to the server; uploadedFW gathers
        /// ids each followed by a comma, for example "17," after one upload, and Start resets it to
        /// empty.
        /// </summary>
        string uploadedFWID, uploadedFWfile, uploadedFW;

        public enum UPLCInternalBusDriverCommand : byte
        {
            Range = 0x01,
            CalibrateOffset = 0x02,
            CalibrateSpan = 0x03,
            UseRangesFromWeb = 0x04,
            ReadAI = 0x05
        }

        private delegate void BarCodeEnd();

        /// <summary>
        /// Describes one CAN controller on an adapter: descr and id come from enumeration,
        /// ctrlIndex and ctrlType from the device capabilities, and baudrate, canid, canidresp and
        /// canmask are filled before each exchange. It is a struct, so each method that takes it
        /// works on its own copy and changes made inside do not reach devs.
        /// </summary>
        private struct ixxat_descr
        {
            public string descr;
            public long id;
            public ushort ctrlIndex;
            public ushort ctrlType;
            public uint baudrate;
            public uint canid;
            public uint canidresp;
            public uint canmask;
        }

        /// <summary>
        /// One client is shared by every step, created with two 120-second timeouts and no
        /// checksum. Kontrolamac and SetMAC call ChangeTimeouts with 45 seconds on this same
        /// object, and the steps after them keep using it.
        /// </summary>
        SharkTcpClient client = new SharkTcpClient(508,
                                                       TimeSpan.FromSeconds(120),
                                                       TimeSpan.FromSeconds(120),
                                                       ProtocolParser.ChecksumType.None
                                                       );
        FindSettings findsetting = new FindSettings();
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        SendDataToServer SERVER = new SendDataToServer();
        ModbusTCP.modbusTCP MODBUSTCP = new ModbusTCP.modbusTCP();
        RIGOL.RIGOL_DP8xx RIGOL_DP832A = new RIGOL.RIGOL_DP8xx();
        ushort[] TCPvalues = new ushort[1];
        Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// One-element buffer written by ModbusTCPReadFunction and by READCAN; TestTCP485 reads
        /// values[0] right after its Modbus read.
        /// </summary>
        ushort[] values = new ushort[1];
        /// <summary>
        /// DPSADDRESS appears only in the second label line of CreateLabel; addressID is the value
        /// sent as id_adresace by Evidence.
        /// </summary>
        string DPSADDRESS = "";
        string addressID = "0";
        /// <summary>
        /// Starts true and is not reset by Start, so once Evidence sets it false the label question
        /// is not asked again for later boards tested in this window.
        /// </summary>
        bool printlabel = true;
        public string mac = "";
        /// <summary>
        /// Address byte passed to every client call.
        /// </summary>
        byte plcAddr = 1;

        #region iXXAT VCI

        /// <summary>
        /// Native entry points of the adapter library, loaded from a DLL subfolder. Each returns a
        /// status where 0 means success, which is how EnumerateDevices and SendCanData test them;
        /// handles come back through the ref parameters.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "vciInitialize", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint vciInitialize();

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "vciFormatError", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint vciFormatError(uint hrError, byte[] pszText, uint dwLength);

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "vciEnumDeviceOpen", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint vciEnumDeviceOpen(ref uint hEnum);

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "vciEnumDeviceNext", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint vciEnumDeviceNext(uint hEnum, byte[] pInfo);

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "vciEnumDeviceClose", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint vciEnumDeviceClose(uint hEnum);

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "vciDeviceOpen", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint vciDeviceOpen(ref long rVciid, ref uint phDevice);

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "vciDeviceClose", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint vciDeviceClose(uint hDevice);

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "vciDeviceGetCaps", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint vciDeviceGetCaps(uint hDevice, ushort[] pCaps);

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "canControlOpen", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint canControlOpen(uint hDevice, ushort dwCanNo, ref uint phCanCtl);

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "canControlStart", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint canControlStart(uint hCanCtl, bool fStart);

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "canControlInitialize", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint canControlInitialize(uint hCanCtl, byte bMode, byte bBtr0, byte bBtr1);

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "canControlSetAccFilter", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint canControlSetAccFilter(uint hCanCtl, bool fExtend, uint dwCode, uint dwMask);

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "canControlGetStatus", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint canControlGetStatus(uint hCanCtl, byte[] pStatus);

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "canControlClose", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint canControlClose(uint hCanCtl);

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "canChannelOpen", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint canChannelOpen(uint hDevice, uint dwCanNo, bool fExclusive, ref uint phCanChn);

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "canChannelInitialize", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint canChannelInitialize(uint hCanChn, ushort wRxFifoSize, ushort wRxThreshold, ushort wTxFifoSize, ushort wTxThreshold);

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "canChannelActivate", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint canChannelActivate(uint hCanChn, bool fEnable);

        /// <summary>
        /// Post and read share a 20-byte message buffer: identifier at bytes 4 to 7, byte 8 which
        /// must be zero for a read to count, length and flags at byte 10 and up to eight data bytes
        /// from byte 12, as CanDataSendRaw and CanDataReadRaw lay it out.
        /// </summary>
        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "canChannelPostMessage", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint canChannelPostMessage(uint hCanChn, byte[] pCanMsg);

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "canChannelReadMessage", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint canChannelReadMessage(uint hCanChn, uint dwTimeout, byte[] pCanMsg);

        [DllImport("\\DLL\\vcinpl.dll", EntryPoint = "canChannelClose", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern uint canChannelClose(uint hCanChn);

        #endregion

        public FormE1_IFG001()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The whole test loop runs inside the Load handler on the UI thread; the window stays
        /// usable only through the modal dialogs and the Application.DoEvents calls, and Load
        /// returns only when a dialog answer ends the loop in Start.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }

        /// <summary>
        /// Releases the serial Modbus helper; the supply connection is closed separately by EndTest
        /// on each pass.
        /// </summary>
        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUS.Close();
        }

        /// <summary>
        /// Runs boards one after another until the final dialog of EndTest ends the loop; each pass
        /// resets the per-board state, reconnects the supply, enumerates the adapters and takes two
        /// scans before testing.
        /// </summary>
        private void Start()
        {
            // Each pass is one board: continue goes back to scanning, break leaves the loop.
            while (true)
            {
                BtInfo.Visible = false;
                uploadedFW = "";
                mac = "";
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                // Re-checks every node so all steps run for the new board, since steps and
                // ShowError uncheck nodes as they finish; the grey colour clears the last board's
                // green and red.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = true;
                    node.BackColor = Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();
                this.Text = FormStart.moduleNAME;
                findpic.FIND("automat", splitContainer5.Panel2, this.Name);
                // The supply is connected and set up with its output off, and the CAN adapters are
                // enumerated again, so devs reflects what is plugged in now.
                StartTestRigol();
                FindConverter();

                // Cleared before each dialog so that closing it without a scan leaves null instead
                // of the previous board's code, which the check below then rejects.
                FormStart.qrcode = null;
                FormQRCode qrForm = new FormQRCode("Načti základní DPS");
                qrForm.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                // Null is logged as empty and short codes are zero-padded only in the protocol
                // text; a scan of "1234" is logged as "001234" while the stored value stays
                // "1234".
                Writeprotocol("AUT", "Set mainboard serial code: " + (DPSmainserialnumber ?? "").PadLeft(6, '0'), "OK");

                FormStart.qrcode = null;
                qrForm = new FormQRCode("Načti procesorovou DPS");
                qrForm.ShowDialog();
                DPSplcserialnumber = FormStart.qrcode;
                Writeprotocol("AUT", "Set plcboard serial code: " + (DPSplcserialnumber ?? "").PadLeft(6, '0'), "OK");

                // A missing code, the literal "000000" or the same code scanned twice, for example
                // "123456" for both boards, sends the loop back to scanning without a test.
                if (string.IsNullOrEmpty(DPSplcserialnumber) || DPSplcserialnumber == "000000"
                    || string.IsNullOrEmpty(DPSmainserialnumber) || DPSmainserialnumber == "000000"
                    || DPSmainserialnumber == DPSplcserialnumber)
                {
                    continue;
                }

                Test();

                // FormStart.returnvalue here is the answer to the last dialog shown by EndTest: 1
                // scans another board, 2 and 3 close the window (2 also sets work to
                // "mechanical"), 4 clears work and leaves the loop with the window open, and any
                // other value just leaves the loop.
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
                if (FormStart.returnvalue == 4)
                {
                    FormStart.work = "";
                }
                break;
            }
        }

        /// <summary>
        /// Runs the steps against the two scanned boards, each guarded by its node's Checked flag.
        /// The order matters: wiring and power first, firmware and project before any check that
        /// talks to the running board, the MAC write before its read-back, and the factory reset
        /// last.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            // Reset here so a failure on the previous board does not block this one.
            error = false;
            // Both boards are checked against the server before any power is applied; a mismatch
            // raises the error, which skips every guarded step below.
            if (!Vhodnadeska(FormStart.moduleID, DPSmainserialnumber))
            {
                ShowError("Načtena nevhodná základní deska");
            }
            if (!Vhodnadeska(FormStart.moduleID, DPSplcserialnumber))
            {
                ShowError("Načtena nevhodná procesorová deska");
            }
            // Zapojeni blocks until the operator confirms the wiring, and only then does
            // MinPowerTest switch the supply on.
            if (treeView1.Nodes[0].Checked)
            {
                Zapojeni();
                MinPowerTest(treeView1.Nodes[0]);
                Application.DoEvents();
            }
            // FindFWs fills FormStart.FW, which UploadRT reads, so the two must stay in this
            // order.
            if (treeView1.Nodes[1].Checked)
            {
                FindFWs(FormStart.moduleID);
                Application.DoEvents();
                UploadRT(treeView1.Nodes[1]);
                Application.DoEvents();
            }
            // The board is power-cycled before the project upload and again after a five-second
            // pause, so it restarts with the new project before the clock step reconnects.
            if (treeView1.Nodes[2].Checked)
            {
                PowerRestart();
                Application.DoEvents();
                UploadProject(treeView1.Nodes[2]);
                Application.DoEvents();
                Thread.Sleep(5000);
                PowerRestart();
            }
            if (treeView1.Nodes[3].Checked)
            {
                SetRTC(treeView1.Nodes[3]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[4].Checked)
            {
                TestTCP485(treeView1.Nodes[4]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[5].Checked)
            {
                if (TestCAN(treeView1.Nodes[5])) { treeView1.Nodes[5].BackColor = Color.LightGreen; treeView1.Nodes[5].Checked = false; }
                else { treeView1.Nodes[5].BackColor = Color.Red; treeView1.Nodes[5].Checked = false; }
                Application.DoEvents();
            }
            // The address is written first, the power cycle restarts the board, and Kontrolamac
            // then finds it again by network discovery and compares it with the server record.
            if (treeView1.Nodes[6].Checked)
            {
                SetMAC();
                PowerRestart();
                Kontrolamac(treeView1.Nodes[6]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[7].Checked)
            {
                TestLED(treeView1.Nodes[7]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[8].Checked)
            {
                ReadRTC(treeView1.Nodes[8]);
                Application.DoEvents();
            }
            // FinalSetting returns false only when it cannot connect or the reset fails;
            // that result alone decides the node colour here.
            if (treeView1.Nodes[9].Checked)
            {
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
            // These two run whether or not a step failed; Evidence does nothing while error is
            // set.
            Evidence(FormStart.moduleID);
            Application.DoEvents();
            EndTest();
            Application.DoEvents();
        }

        /// <summary>
        /// Switches channel 1 on, waits eight seconds for the draw to settle and reads power once.
        /// The pass window is strictly between 1.3 and 1.6 W; outside it the supply is switched off
        /// before the error dialog.
        /// </summary>
        private void MinPowerTest(TreeNode node)
        {
            RIGOL_DP832A.CH1_Set_ON();
            Thread.Sleep(8000);
            RIGOL_DP832A.CH1_ReadPower(ref power);
            // PadRight to four characters keeps Substring(0, 3) in range for short texts: 1.4567
            // becomes "1.4" and 0.8 becomes "0.8". The decimal separator follows the current
            // culture, so it may appear as a comma.
            string powerText = power.ToString().PadRight(4, '0').Substring(0, 3);
            if (power > 1.3 & power < 1.6)
            {
                Writelog("Min power(24V DC):  " + powerText + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + powerText + "W", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writelog("Min power(24V DC):  " + powerText + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + powerText + "W", "ERROR");
                // Power is cut at once on a failure so the board is not left powered while the
                // error dialog waits.
                RIGOL_DP832A.CH1_Set_OFF();
                Writelog("Zdroj odpojení.");
                ShowError("Min power (24V DC):  " + powerText + "W \t\t|BAD|");
                node.BackColor = Color.Red;
                node.Checked = false;
            }
        }

        /// <summary>
        /// Sends the promazat_mac_adresy request for the main board, logs in, then discovers
        /// devices over UDP on every local IPv4 address and looks for the board at the fixed
        /// network address whose serial contains the MAC the server holds for the processor board.
        /// A match marks the node passed and returns true.
        /// </summary>
        private bool Kontrolamac(TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=promazat_mac_adresy&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Proběhlo smazání všech MAC u MainDPS " + DPSmainserialnumber);
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                Writelog("Proběhlo připojení plc.");
            }
            catch
            {
                Writelog("Nebylo možné se připojit!");
                ShowError("Nebylo možné se připojit!");
                return false;
            }
            // The 45-second timeouts are set on the shared client object, which later steps reuse.
            client.ChangeTimeouts(new TimeSpan(0, 0, 0, 45), new TimeSpan(0, 0, 0, 45));
            client.Login(plcAddr, "admin", "PLC_PASSWORD", "", 10);
            Writelog("Proběhlo přihlášení plc.");

            List<IPAddress> localAddresses = GetLocalAddresses();
            List<PlcBasicInfo> devices = null;
            // Test calls this right after PowerRestart, so the pause gives the board time to come
            // back before discovery starts.
            Thread.Sleep(5000);
            // The list from the previous interface is passed into the next GetDevices call, and
            // only the value returned by the last call is examined below.
            foreach (IPAddress localAddress in localAddresses)
            {
                UdpConnectionParameters parameters = new UdpConnectionParameters("", 8010, localAddress.ToString(), 0);
                SharkUdpClient udpClient = new SharkUdpClient(1500, TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(1000));
                udpClient.Connect(parameters);
                devices = udpClient.GetDevices("admin", "PLC_PASSWORD", devices, default(CancellationToken));
                udpClient.Disconnect();
            }

            string expectedMac = Vycti_mac_ze_systemu(DPSplcserialnumber);
            for (int index = 0; index < devices.Count; index++)
            {
                // The serial is formatted as 16 lower-case hex digits, so 0x1A2B3C4D5E6F becomes
                // "00001a2b3c4d5e6f", which contains the 12-digit MAC "1a2b3c4d5e6f" returned by
                // Vycti_mac_ze_systemu.
                string serial = devices[index].SerialNumber.ToString("x").PadLeft(16, '0');
                Writelog(serial);
                string endPoint = devices[index].EndPoint != null ? devices[index].EndPoint.ToString() : "";
                // Both the endpoint text and the serial must match; the placeholder returned by
                // Vycti_mac_ze_systemu is longer than 16 characters and so never matches a serial.
                if (endPoint.Contains("192.168.1.10") && serial.Contains(expectedMac.ToLower()))
                {
                    Writelog("mac adresa vyčtena z plc na adrese 192.168.1.10 s mac: " + expectedMac);
                    Writeprotocol("MAC", "Adresa " + expectedMac + " nastavena a vyčtena", "OK");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                    return true;
                }
            }
            Writelog("Nepodařilo se nastavit mac adresu " + expectedMac);
            Writeprotocol("MAC", "Adresa nenastavena!", "ERROR");
            ShowError("Nepodařilo se nastavit mac adresu");
            node.BackColor = Color.Red;
            return false;
        }

        /// <summary>
        /// Reads the firmware list for the product and fills FormStart.FW with one row per
        /// non-empty line after the header: column 0 from field 4 (the tag UploadRT compares with
        /// "U1"), column 1 from field 3, column 2 from field 2 with slashes turned into
        /// backslashes, and column 3 from field 0, the firmware id.
        /// </summary>
        private bool FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // A response of one line holds only the header, so no firmware is paired with the
            // product and the error is raised.
            if (datafromserver.Length > 1)
            {
                // The first line is a header and is blanked so the loop skips it.
                datafromserver[0] = "";
                int row = 0;
                // Rows are sized from the raw line count, so a trailing newline leaves the last
                // row null: "header\nrowA\n" splits into three entries and gives two rows, only
                // the first filled.
                FormStart.FW = new string[datafromserver.Length - 1, 4];
                foreach (string line in datafromserver)
                {
                    if (line != "")
                    {
                        // Each data line needs at least seven ';'-separated fields, since field 6
                        // is read for DPSname; a shorter line throws.
                        rozdelenaradka = line.Split(';');
                        FormStart.FW[row, 0] = rozdelenaradka[4];
                        FormStart.FW[row, 1] = rozdelenaradka[3];
                        FormStart.FW[row, 2] = rozdelenaradka[2].Replace("/", "\\");
                        FormStart.FW[row, 3] = rozdelenaradka[0];
                        // Overwritten for every line, so DPSname ends up taken from the last
                        // firmware line.
                        DPSname = rozdelenaradka[6];
                        Writelog("Nalezený FW #" + row.ToString() + ": " + rozdelenaradka[2].Replace(" / ", "\\"));
                        row++;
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
        /// Reconnects with one retry, stops the running application and waits for the stopped
        /// state, reconnects again, then streams the test project file named by the server to the
        /// board and asks it to accept the new image. Only connection failures fail the step; stop
        /// and accept failures are logged and the step still passes.
        /// </summary>
        private bool UploadProject(TreeNode node)
        {
            try
            {
                client.Disconnect();
            }
            catch
            {
            }
            // A failed first connect or login is retried once with the same parameters before the
            // step fails.
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "PLC_PASSWORD", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                try
                {
                    client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                    client.Login(plcAddr, "admin", "PLC_PASSWORD", "", 10);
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
                // WaitForState has no time limit: it returns once the evaluator reports the enum's
                // default value, and an exception from the polling ends the wait through the catch
                // below.
                client.StopPlcApplication(plcAddr);
                Writelog("zastavení chodu RT");
                WaitForState(client, plcAddr, default(EvaluatorState));
            }
            catch
            {
                Writelog("nezastavil se RT");
            }
            try
            {
                client.Disconnect();
            }
            catch
            {
            }
            // The session is rebuilt after stopping the application, before the upload.
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "PLC_PASSWORD", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Writelog("Připojení a přihlášení plc selhalo.");
                ShowError("Připojení a přihlášení plc selhalo.");
                node.BackColor = Color.Red;
                return false;
            }
            // Only the first line of the answer is used, as the path of the project file.
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=73", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            // Doubled backslashes in the answer collapse to single ones, so a path written as
            // X:\\dir\\p becomes X:\dir\p.
            TestProjectFolder = datafromserver[0].Replace("\\\\", "\\");
            using (FileStream projectStream = new FileStream(TestProjectFolder, FileMode.Open))
            {
                // The whole file is sent in one call together with its length and the current UTC
                // time.
                client.SendData(plcAddr, projectStream, "/sys/sexm", (uint)projectStream.Length, DateTime.UtcNow, CancellationToken.None);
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
            }
            Writelog("Proběhlo nahrání testovacího projektu");
            Writeprotocol("PRJ", "Upload test project", "OK");
            node.Checked = false;
            node.BackColor = Color.LightGreen;
            return true;
        }

        /// <summary>
        /// Writes the PC's UTC time to the board, reads it back after a second and passes when the
        /// read-back minute equals, or is one after, the minute at which the method started.
        /// </summary>
        private bool SetRTC(TreeNode node)
        {
            // Taken before connecting, so connection and login time count toward the one-minute
            // allowance.
            DateTime start = DateTime.UtcNow;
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
                client.Login(plcAddr, "admin", "PLC_PASSWORD", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Writelog("Připojení a přihlášení k PLC se nezdařilo!");
                ShowError("Nepodařilo se přihlásit k plc");
                node.BackColor = Color.Red;
                return false;
            }
            DateTime plcTime;
            // The clock before setting is read only for the log; a failure here is ignored.
            try
            {
                DateTime before = client.GetPlcUtcRtc(plcAddr);
                Writelog("Vyčtení RTC před nahráním RTC." + before.ToString());
            }
            catch
            {
            }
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
            // One second between the write and the read-back.
            Thread.Sleep(1000);
            try
            {
                plcTime = client.GetPlcUtcRtc(plcAddr);
                Writelog("Proběhlo vyčtení času UTC." + plcTime.ToString());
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
            // Both times are cut to whole minutes and subtracted: a start at 10:59:50 and a
            // read-back of 11:00:02 give 1 and pass; a read-back of 11:01 gives 2 and fails; a
            // clock behind the start gives a negative value and fails. Full dates are compared, so
            // a midnight rollover counts correctly.
            double driftMinutes = (new DateTime(plcTime.Year, plcTime.Month, plcTime.Day, plcTime.Hour, plcTime.Minute, 0)
                - new DateTime(start.Year, start.Month, start.Day, start.Hour, start.Minute, 0)).TotalMinutes;
            if (driftMinutes != 0 && driftMinutes != 1)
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
        /// Reads the board's clock without setting it and applies the same minute check as SetRTC
        /// against the time this method started, so it shows whether the clock set earlier still
        /// runs after the power cycles between the two steps.
        /// </summary>
        private bool ReadRTC(TreeNode node)
        {
            DateTime start = DateTime.UtcNow;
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
                client.Login(plcAddr, "admin", "PLC_PASSWORD", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch
            {
                Writelog("Nepodařilo se přihlášení do plc.");
                ShowError("Nepodařilo se přihlásit k plc");
                node.BackColor = Color.Red;
                return false;
            }
            DateTime plcTime;
            try
            {
                plcTime = client.GetPlcUtcRtc(plcAddr);
                Writelog("Proběhlo vyčtení času UTC." + plcTime.ToString());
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
            // Same arithmetic as SetRTC: only a difference of 0 or 1 whole minute passes.
            double driftMinutes = (new DateTime(plcTime.Year, plcTime.Month, plcTime.Day, plcTime.Hour, plcTime.Minute, 0)
                - new DateTime(start.Year, start.Month, start.Day, start.Hour, start.Minute, 0)).TotalMinutes;
            if (driftMinutes != 0 && driftMinutes != 1)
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
        /// Reads the same register at subindex 0 from nodes 34, 35 and 36 in turn through READCAN
        /// and stops at the first node that gives no answer, raising an error for it.
        /// </summary>
        private bool TestCAN(TreeNode node)
        {
            if (READCAN(34, 4096, 0))
            {
                Writelog("Test CAN 1 OK.");
            }
            else
            {
                Writelog("Test CAN 1 ERROR.");
                ShowError("Test CAN 1 ERROR.");
                return false;
            }
            if (READCAN(35, 4096, 0))
            {
                Writelog("Test CAN 2 OK.");
            }
            else
            {
                Writelog("Test CAN 2 ERROR.");
                ShowError("Test CAN 2 ERROR.");
                return false;
            }
            if (READCAN(36, 4096, 0))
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
        /// Operator check: the dialog lists what to look at, and only answer 1 passes; any other
        /// answer, including closing the dialog, fails the step.
        /// </summary>
        private int TestLED(TreeNode node)
        {
            string question = "Překontroluj:\r\n\tLED PWR,RUN fungují\r\n\tLED RS485 1 a LED RS485 2 blikají\r\n\tLED CAN A, CAN B, CAN C blikají\r\n\n\r\nVše v pořádku?\r\n";
            FormWhatDoNext whatNext = new FormWhatDoNext(question, "Vše OK", "Ukončit", "", "", Color.LightGreen, Color.Salmon, Color.LightGray, Color.LightGray, Color.LightGreen, "");
            whatNext.ShowDialog();
            if (FormStart.returnvalue == 1)
            {
                Writelog("Potvrzení vše OK.");
                Writelog("Uživatel zařízení otestoval a vše je OK.");
                Writeprotocol("TES", "Test LED", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return 1;
            }
            ShowError("chyba LED, displeje nebo tlačítek");
            Writeprotocol("TES", "Test LED", "ERROR");
            node.BackColor = Color.Red;
            node.Checked = false;
            return 0;
        }

        /// <summary>
        /// Reads register 0 of unit 1 over Modbus TCP; any non-zero value passes and zero fails, so
        /// the check needs the register to hold a non-zero value.
        /// </summary>
        private bool TestTCP485(TreeNode node)
        {
            ModbusTCPReadFunction(1, 0);
            if (values[0] > 0)
            {
                Writelog("RS485 komunikuje hodnota: " + values[0].ToString());
                Writeprotocol("RS485", "Test", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                Writelog("RS485 nekomunikuje hodnota: " + values[0].ToString());
                Writeprotocol("RS485", "Test", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RS485 nekomunikuje hodnota: " + values[0].ToString());
                return false;
            }
        }

        /// <summary>
        /// Asks the server to release the processor board for programming, then takes the first
        /// FormStart.FW row tagged "U1", copies the newest .bin from its RT subfolder to a
        /// temporary folder and streams that copy to the board. uploadedFWID and FW record what was
        /// sent, for Evidence and the label.
        /// </summary>
        private void UploadRT(TreeNode node)
        {
            string[] response = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Uvolnit DPS k programování");
            bool uploaded = false;
            // The release counts as granted when the first answer line contains "OK" anywhere.
            if (response[0].Contains("OK") & response[0] != null)
            {
                Writelog("DPS uvolněna k programování.");
                int count = FormStart.FW.GetLength(0);
                for (int row = 0; row < count; row++)
                {
                    if ("U1".Equals(FormStart.FW[row, 0]))
                    {
                        uploadedFW = uploadedFW + FormStart.FW[row, 3] + ",";
                        // The folder comes from column 2 of the row, as filled by FindFWs.
                        string[] files = Directory.GetFiles(FormStart.FW[row, 2] + "/RT/", "*.bin");
                        // "Newest" means last in invariant string order, not by date:
                        // "rt_1.10.bin" sorts before "rt_1.9.bin", so rt_1.9.bin would be chosen.
                        Array.Sort(files, StringComparer.InvariantCulture);
                        string newest = files[files.Length - 1];
                        Writelog("Nalezen RT v: " + newest);
                        FW = newest;
                        uploadedFWID = FormStart.FW[row, 3];
                        uploadedFWfile = FW;
                        Writeprotocol("RT FW", "Nalezen RT v: " + newest, "OK");
                        // The copy overwrites an earlier one of the same name; EndTest empties the
                        // temporary folder after each board.
                        File.Copy(newest, "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(newest), true);
                        string tempFile = "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(newest);
                        Writelog("RT nakopírován do TempFiles:" + tempFile);
                        Thread.Sleep(1000);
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
                            client.Login(plcAddr, "admin", "PLC_PASSWORD", "", 10);
                            Writelog("Proběhlo připojení a přihlášení plc.");
                        }
                        catch
                        {
                            Writelog("Připojení a přihlášení plc selhalo.");
                            node.BackColor = Color.Red;
                            node.Checked = false;
                            ShowError("Připojení a přihlášení plc selhalo.");
                            break;
                        }
                        // The image is streamed from the temporary copy, followed by a two-second
                        // pause before the connection is used again.
                        using (FileStream rtStream = new FileStream(tempFile, FileMode.Open))
                        {
                            Writelog("Probíhá nahrávání RT...");
                            client.SendData(plcAddr, rtStream, "/sys/rt", (uint)rtStream.Length, DateTime.UtcNow, CancellationToken.None);
                            Thread.Sleep(2000);
                        }
                        uploaded = true;
                        break;
                    }
                }
            }
            else
            {
                MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + response[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + response[0]);
            }
            // uploaded stays false when the release is refused, no row carries the "U1" tag or the
            // board does not connect.
            if (!uploaded)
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
        /// Reconnects and resets the board to factory defaults, waiting eight seconds after a
        /// successful reset. Returns false when it cannot connect or the reset fails.
        /// </summary>
        private bool FinalSetting()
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
                client.Login(plcAddr, "admin", "PLC_PASSWORD", "", 10);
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
        /// Closes out a board: uploads protocol and log with the error flag, switches the supply
        /// off and closes its connection (StartTestRigol reconnects on the next pass), empties the
        /// temporary folder, shows OK or ERROR, mails the log on error and asks how to continue.
        /// Start reads that answer from FormStart.returnvalue.
        /// </summary>
        private bool EndTest()
        {
            try
            {
                // Both texts are sent under the main board's serial.
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                RIGOL_DP832A.CH1_Set_OFF();
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source OFF \r\n");
                Thread.Sleep(1000);
                RIGOL_DP832A.Close();
                // Deletes every file and subfolder, including the runtime copies left by UploadRT.
                DirectoryInfo tempDirectory = new DirectoryInfo("C:\\Pracovni\\AT\\Tempfiles");
                foreach (FileInfo file in tempDirectory.GetFiles())
                {
                    file.Delete();
                }
                foreach (DirectoryInfo directory in tempDirectory.GetDirectories())
                {
                    directory.Delete(true);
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
                    ShowError("Chyba testu");
                    email.SEND(this.Name, TbLog.Text);
                }
                TbLog.AppendText(DateTime.Now.ToString() + ": Remove board... \r\n");
            }
            catch (InvalidCastException)
            {
                MessageBox.Show("Resource selected must be a message-based session");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                try
                {
                    RIGOL_DP832A.CH1_Set_OFF();
                    RIGOL_DP832A.Close();
                }
                catch
                {
                }
            }
            // Asked also when a call above throws, so Start never acts on an earlier dialog's answer.
            FormWhatDoNext whatNext = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            whatNext.ShowDialog();
            return true;
        }

        /// <summary>
        /// Logs in with 45-second timeouts, sends the promazat_mac_adresy request for the main
        /// board when its record has a MAC field filled, then reuses the first MAC recorded for the
        /// processor board or takes one from the server, and writes it to the board. Any failure on
        /// the way, including a malformed server answer, is reported as a connection failure and
        /// returns false.
        /// </summary>
        private bool SetMAC()
        {
            mac = "";
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                Writelog("PLC je připojené.");
                TimeSpan timeout = new TimeSpan(0, 0, 0, 45);
                client.ChangeTimeouts(timeout, timeout);
                client.Login(plcAddr, "admin", "PLC_PASSWORD", "", 10);
                // The board record is on the second answer line; it counts only with exactly eight
                // ';'-separated fields and a non-empty last field.
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                rozdelenaradka = datafromserver[1].Split(';');
                if (rozdelenaradka.Length == 8 && rozdelenaradka[7] != "")
                {
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=promazat_mac_adresy&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    Writelog("Byla smazána MAC v základní desce!");
                }
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSplcserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                rozdelenaradka = datafromserver[1].Split(';');
                if (rozdelenaradka.Length == 8 && rozdelenaradka[7] != "")
                {
                    // Field 7 may hold several MACs separated by '~'; only the first is used.
                    string[] macs = rozdelenaradka[7].Split('~');
                    mac = macs[0];
                    Writelog("DPS: " + DPSplcserialnumber + " Již obsahuje MAC adresu: " + mac);
                }
                else
                {
                    // The whole answer to pridelit_mac_adresu is taken as the MAC text.
                    mac = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_vyrobku=" + FormStart.moduleID, "");
                    Writelog(" Pro DPS: " + DPSplcserialnumber + " byla vygenerována nová mac adresa: " + mac);
                }
                // The MAC text is parsed as plain hex digits, so "001a2b3c4d5e" becomes
                // 0x001A2B3C4D5E; separators or surrounding whitespace make Parse throw into the
                // catch below.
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
        /// Prints a TESTED label when no error is set, the operator agrees and the first line of
        /// the last server answer equals "OK;" plus the main board serial. Two fixed folder
        /// prefixes are cut from FW for the third label line.
        /// </summary>
        private void CreateLabel(string idvyrobku)
        {
            if (!error)
            {
                Writelog("Seznam nahraných FW: " + uploadedFWID);
                if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                {
                    Writeprotocol("AUT", "Tested, registrated", "OK");
                    DialogResult answer = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Chcete vytisknout označovací štítek?\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                    if (answer == DialogResult.Yes)
                    {
                        string line1 = "Otestovano na: " + FormStart.kazetaNAME;
                        string line2 = "PN: " + FormStart.moduleID + " ADR: " + DPSADDRESS;
                        string line3 = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FW.Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
                        string user = FormStart.uzivatelJmeno;
                        string date = DateTime.Now.ToString();
                        string barcode = DPSmainserialnumber;
                        string serial = DPSmainserialnumber;
                        string status = "TESTED";
                        string copies = "1";
                        string printer = FormStart.printerNAME;
                        PrintLabelviamng label = new PrintLabelviamng();
                        label.Print(line1, line2, line3, user, date, barcode, serial, status, copies, printer);
                        printlabel = true;
                    }
                }
                else
                {
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    Writeprotocol("AUT", "Tested, registrated", "ERROR");
                }
            }
        }

        /// <summary>
        /// Registers the upload against the processor board serial, sending the order item,
        /// addressing id, fixture from the settings, operator and firmware id. Registration
        /// succeeds only when the first answer line is exactly "OK;" plus that serial, for example
        /// "OK;123456".
        /// </summary>
        private void Evidence(string idvyrobku)
        {
            if (!error)
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + uploadedFWID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (datafromserver[0] == "OK;" + DPSplcserialnumber)
                {
                    Writeprotocol("AUT", "Tested, registrated", "OK");
                    if (printlabel)
                    {
                        FormWhatDoNext whatNext = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        whatNext.ShowDialog();
                        // Answer 3 prints a TESTED label; answer 1 and every other answer skip
                        // printing and set printlabel false, which stops this question for later
                        // boards.
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                printlabel = false;
                                break;
                            case 3:
                                string line1 = "Otestovano na: " + FormStart.kazetaNAME;
                                string line2 = "PN: " + FormStart.moduleID;
                                string line3 = DPSname + "  SN: " + DPSmainserialnumber;
                                string user = FormStart.uzivatelJmeno;
                                string date = DateTime.Now.ToString();
                                string barcode = DPSmainserialnumber;
                                string serial = DPSmainserialnumber;
                                string status = "TESTED";
                                string copies = "1";
                                string printer = FormStart.printerNAME;
                                PrintLabelviamng label = new PrintLabelviamng();
                                label.Print(line1, line2, line3, user, date, barcode, serial, status, copies, printer);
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
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    Writeprotocol("AUT", "Tested, registered", "ERROR");
                }
            }
        }

        /// <summary>
        /// Returns the first MAC the server records for the given board, lower-cased, when the
        /// record has exactly eight fields and that MAC is 12 characters long; "001A2B3C4D5E~..."
        /// gives "001a2b3c4d5e". Otherwise it logs the reason, raises an error and returns a
        /// placeholder text.
        /// </summary>
        private string Vycti_mac_ze_systemu(string SNdeskaSmac)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SNdeskaSmac, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[1].Split(';');
            if (rozdelenaradka.Length == 8)
            {
                if (rozdelenaradka[7] != "")
                {
                    string[] macs = rozdelenaradka[7].Split('~');
                    string systemMac = macs[0];
                    Writelog("DPS: " + SNdeskaSmac + " Obsahuje MAC adresu: " + systemMac);
                    if (systemMac.Length == 12)
                    {
                        return systemMac.ToLower();
                    }
                    Writelog("DPS: " + SNdeskaSmac + " obsahuje mac adresu ve špatném formátu( " + systemMac.ToLower() + " ) !!!!!");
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
            // The placeholder is longer than the 16-character serial that Kontrolamac compares it
            // with, so no device can match it.
            ShowError("mac adresa nevyctena ze systemu:");
            return "---------------------- mac adresa nevyctena ze systemu  -------------------";
        }

        /// <summary>
        /// Logs out and disconnects the shared client, switches the supply off, deletes the PC's
        /// ARP entries so the board's address is resolved again after restart, waits three seconds
        /// and switches back on with a one-second settle. A logout failure raises an error but the
        /// power cycle still runs; it always returns true.
        /// </summary>
        private bool PowerRestart()
        {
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
                ShowError("Nebylo možné se připojit!");
            }
            RIGOL_DP832A.CH1_Set_OFF();
            Writelog("Zdroj odpojení.");
            // The arp process is started without waiting for it to exit; the three-second pause
            // below covers both its run and the off time.
            Process arpProcess = new Process();
            ProcessStartInfo arpInfo = new ProcessStartInfo();
            arpInfo.WindowStyle = ProcessWindowStyle.Normal;
            arpInfo.FileName = "cmd.exe";
            arpInfo.Arguments = "/C arp -d";
            arpProcess.StartInfo = arpInfo;
            arpProcess.Start();
            Writelog("Vyčištění arp tabulky.");
            Thread.Sleep(3000);
            RIGOL_DP832A.CH1_Set_ON();
            Writelog("Zdroj připojení");
            Thread.Sleep(1000);
            return true;
        }

        /// <summary>
        /// Serial receive handler: after a 10 ms pause it discards whatever arrived and writes back
        /// a fixed seven-byte reply; any exception is swallowed.
        /// </summary>
        private void Testcomkontrola2(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort port = (SerialPort)sender;
                Thread.Sleep(10);
                port.ReadExisting();
                byte[] answer = { 0x01, 0x03, 0x02, 0x00, 0x02, 0x39, 0x85 };
                port.Write(answer, 0, answer.Length);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Works like Testcomkontrola2 but answers with a different fixed reply.
        /// </summary>
        private void Testcomkontrola3(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                SerialPort port = (SerialPort)sender;
                Thread.Sleep(10);
                port.ReadExisting();
                byte[] answer = { 0x01, 0x03, 0x02, 0x00, 0x03, 0xF8, 0x45 };
                port.Write(answer, 0, answer.Length);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Acts only on the first error of a board: later calls return at once, so only the first
        /// message reaches the print dialog and the protocol. It is also handed to the supply
        /// driver as its error callback in StartTestRigol.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (!error)
            {
                FormWhatDoNext whatNext = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                whatNext.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // Padding to 130 characters keeps both Substring calls in range: a
                        // 20-character message gives a second line of that message plus spaces and
                        // an all-space third line, and anything past 130 characters is not
                        // printed.
                        chyba = chyba.PadRight(130, ' ');
                        string line1 = "ERROR: ";
                        string line2 = chyba.Substring(0, 60);
                        string line3 = chyba.Substring(60, 70);
                        string user = FormStart.uzivatelJmeno;
                        string date = DateTime.Now.ToString();
                        string barcode = DPSmainserialnumber;
                        string serial = DPSmainserialnumber;
                        string status = "ERROR";
                        string copies = "1";
                        string printer = FormStart.printerNAME;
                        PrintLabelviamng label = new PrintLabelviamng();
                        label.Print(line1, line2, line3, user, date, barcode, serial, status, copies, printer);
                        break;
                    case 3:
                        break;
                }
                // Written after the padding above, so this protocol line carries trailing spaces
                // when the print answer was 1.
                TbProtokol.AppendText(DateTime.Now.ToString() + " ERROR: " + chyba + "\r\n");
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }
        }

        /// <summary>
        /// Connects to the supply at the address and port from the settings and, when the identity
        /// string matches the expected model, switches channel 1 off and sets it to 24 V with a 1 A
        /// limit. Without a match it only shows a message and the test goes on.
        /// </summary>
        private void StartTestRigol()
        {
            // The port setting goes through Convert.ToInt16, so a value above 32767 throws.
            RIGOL_DP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")), new Action<string>(ShowError));
            Thread.Sleep(100);
            string idn;
            RIGOL_DP832A.GetIDN(out idn);
            if (idn.Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                Writelog("Power source RigolDP832 connected.");
                RIGOL_DP832A.CH1_Set_OFF();
                RIGOL_DP832A.CH1_SetCurrent(1.0);
                RIGOL_DP832A.CH1_SetVoltage(24.0);
            }
            else
            {
                Writelog("Power source RigolDP832 not connected!");
                MessageBox.Show("Power source RigolDP832 not connected!\r\n");
            }
        }

        /// <summary>
        /// Opens the clicked picture box's image file with the shell's default program; other
        /// senders are ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox picture = sender as PictureBox;
            if (picture != null)
            {
                Process.Start(picture.ImageLocation);
            }
        }

        /// <summary>
        /// Polls every 500 ms with no upper limit until the evaluator state equals the one asked
        /// for; an exception from GetPlcStatistics leaves the loop and goes to the caller.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor)
        {
            PlcStatistics statistics;
            do
            {
                client.GetPlcStatistics(plcAddr, out statistics);
                Thread.Sleep(500);
            } while (statistics.EvalState != stateToWaitFor);
        }

        /// <summary>
        /// Same polling, ending when either of the two states is reported.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)
        {
            bool waiting;
            do
            {
                PlcStatistics statistics;
                client.GetPlcStatistics(plcAddr, out statistics);
                Thread.Sleep(500);
                waiting = statistics.EvalState != stateToWaitFor && statistics.EvalState != stateToWaitFor2;
            } while (waiting);
        }

        /// <summary>
        /// All work runs on the UI thread, so DoEvents after each line lets the log repaint during
        /// long blocking steps; it also lets queued clicks run at that point.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Pads "fce: message" to 70 characters so the status column lines up in the fixed-width
        /// protocol box; longer text pushes the status right. "RTC: Setting" gets 58 spaces and
        /// then "|OK|".
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string text = fce + ": " + message;
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + text.PadRight(70) + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Fetches the product's component list, its firmware list and the board's record, blanking
        /// the first line of each as a header. A board is suitable when any component's field 0
        /// equals field 1 of the record line, so a component "4711;..." matches a record
        /// "x;4711;...". Any server or format error returns false.
        /// </summary>
        private bool Vhodnadeska(string idvyrobku, string DPSSerialNumber)
        {
            try
            {
                string[] components = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                components[0] = "";
                string[] firmwares = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                firmwares[0] = "";
                string[] boardInfo = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSSerialNumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                boardInfo[0] = "";
                foreach (string component in components)
                {
                    if (component != "")
                    {
                        if (component.Split(';')[0] == boardInfo[1].Split(';')[1])
                        {
                            Writelog("DPS: " + DPSSerialNumber + " je vhodná pro tento výrobek.");
                            return true;
                        }
                    }
                }
                // When not suitable, each component whose field 1 equals field 6 of the first
                // firmware line is named to the operator as the board to use.
                foreach (string component in components)
                {
                    if (component != "")
                    {
                        if (component.Split(';')[1] == firmwares[1].Split(';')[6])
                        {
                            MessageBox.Show("Musí být použita deska: " + firmwares[1].Split(';')[6]);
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
        /// Collects IPv4 unicast addresses of interfaces that are up; Kontrolamac runs one
        /// discovery per address.
        /// </summary>
        private static System.Collections.Generic.List<System.Net.IPAddress> GetLocalAddresses()
        {
            var result = new System.Collections.Generic.List<System.Net.IPAddress>();
            foreach (var ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up)
                {
                    foreach (var ua in ni.GetIPProperties().UnicastAddresses)
                    {
                        if (ua.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            result.Add(ua.Address);
                        }
                    }
                }
            }
            return result;
        }
        // --------------------------------------------- update plc ------------------------------------------------

        //metoda na vytvoření MemoryStream z FileStreamu, na případnou reupload věcí
        private static MemoryStream CreateStreamToSend(FileStream fs, bool doCompression, ref string sRemoteName)
        {
            // Builds a stream ready to upload from fs: gzip is used only when asked for, the file
            // is not credentials.cfg and the result is smaller, and sRemoteName gains ".gz" only
            // when ValidateFileName accepts it. A 10000-byte page under "/d/web/" compressing to
            // 3000 bytes goes out compressed. The caller owns the returned stream, positioned at
            // 0.
            using (var toSend = new MemoryStream((int)fs.Length)) // compressed version
            {
                if (doCompression)
                {
                    // leaveOpen is true so disposing the compressor flushes the gzip data into
                    // toSend without closing it; fs is read from its current position, so it
                    // should start at 0.
                    using (var compressor = new GZipStream(toSend, CompressionMode.Compress, true))
                        fs.CopyTo(compressor);
                }

                // never compress certificates - does not gain anything and will reduce speed
                bool useGzip = doCompression
                    && !fs.Name.EndsWith("credentials.cfg")
                    && fs.Length > toSend.Length;

                if (useGzip)
                {
                    string s = sRemoteName + ".gz";
                    if (ValidateFileName(s))
                        sRemoteName = s;
                    else
                        useGzip = false; // too long gz name, just send uncompressed
                }

                MemoryStream realToSend;
                // The uncompressed path rewinds fs because the compression above may already have
                // read it to the end.
                if (!useGzip)
                {
                    realToSend = new MemoryStream((int)fs.Length);
                    fs.Position = 0;
                    fs.CopyTo(realToSend);
                }
                else
                {
                    // creating a new memory block to avoid memory block "crossing" the 85KB threshold => => drop the LOH compaction
                    realToSend = new MemoryStream((int)toSend.Length);

                    toSend.Position = 0;
                    toSend.CopyTo(realToSend);
                }

                // Rewound so the caller can send from the start without seeking.
                realToSend.Position = 0;
                return realToSend;
            }
        }

        /// <summary>
        /// A name qualifies only under "/d/web/" and when its length minus 3 is below 31, i.e. at
        /// most 33 characters; "/d/web/index.html.gz" has 20 and passes, and any name elsewhere
        /// fails.
        /// </summary>
        private static bool ValidateFileName(string name)
        {
            return name.StartsWith("/d/web/") && (name.Length - "/d/".Length < 31);
        }

        /// <summary>
        /// Shows the wiring picture for the product and blocks until the operator confirms; a
        /// missing picture only warns before the same dialog.
        /// </summary>
        private void Zapojeni()
        {
            // The product id is rounded down to its thousand for the folder name: 2345 gives 2000.
            // Convert.ToInt16 limits ids to 32767.
            int productGroup = Convert.ToInt16(FormStart.moduleID) / 1000 * 1000;
            string picturePath = "L:\\WORK-Elektro\\ISO\\VYROBKY\\" + productGroup.ToString() + "\\PN" + FormStart.moduleID + "\\automat\\vefixture.jpg";
            Writelog(picturePath);
            if (!File.Exists(picturePath))
            {
                MessageBox.Show("Nebyl nalezen obrázek:\r\n" + picturePath, "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
            }
            FormWhatDoNext whatNext = new FormWhatDoNext("Zapojte dle obrázku ", "Zapojeno", "", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, picturePath);
            whatNext.ShowDialog();
        }

        // -------------------- converter find -------------------------
        private void FindConverter()
        {
            // devs receives the controllers collected up to the point enumeration stopped, even
            // when it stopped on an error; each one is logged.
            List<ixxat_descr> m_descr_list = new List<ixxat_descr>();
            uint err = EnumerateDevices(ref m_descr_list);
            devs = m_descr_list.ToArray();
            foreach (var item in devs)
            {
                Writelog("Nalezen převodník: " + item.descr);
            }
        }



        // -------------------- ModbusTCPReadFunction -------------------------
        private void ModbusTCPReadFunction(byte address, ushort register)
        {
            // Opens a fresh Modbus TCP connection on the standard port 502 for each call, reads
            // one register into values and closes.
            MODBUSTCP.Connect(findsetting.FindValueOf("BoardIP"), 502);
            MODBUSTCP.SendFc3(address, register, 1, ref values);
            MODBUSTCP.Close();
        }
        // -------------------- READCAN -------------------------
        private bool READCAN(uint nodeid, uint register, byte subindex)
        {
            // Reads one register from a CAN node through devs[0] at 250 kbit/s and passes when the
            // text from SendCanData contains "received", which it appends whenever a read returned
            // a frame. GetReg works on its own copy of devs[0] and sets the request and response
            // ids from nodeid.
            msgrec = "";
            devs[0].baudrate = Convert.ToUInt32(250000);
            devs[0].canmask = 0x9FFFFFFF;
            devs[0].canid = 1537;
            GetReg(devs[0], nodeid, register, subindex, ref val, ref msgrec);
            values[0] = (ushort)val;
            Writelog("CAN data: " + msgrec);
            if (msgrec.Contains("received"))
            {
                return true;
            }
            else return false;
        }


        #region kompletní hardware iXXAT

        /// <summary>
        /// Walks the adapter list through the native enumeration, opens each device to read its
        /// capability words and adds one entry per controller whose type has high byte 1. A failing
        /// call stops the walk and returns its status after closing the enumeration; otherwise the
        /// close status is returned.
        /// </summary>
        static uint EnumerateDevices(ref List<ixxat_descr> descr_list)
        {
            uint err = vciInitialize();
            uint hEnum = 0;

            // Receives one device record per enumeration step; its fields are read at fixed
            // offsets below.
            byte[] info = new byte[1024];

            err = vciEnumDeviceOpen(ref hEnum);
            if (err != 0) return err;

            while (vciEnumDeviceNext(hEnum, info) == 0)
            {
                byte[] id = new byte[8];
                byte[] description = new byte[128];

                // Only the first seven bytes form the device id; the eighth stays zero, and
                // BitConverter reads them little-endian into a long.
                Array.Copy(info, 0, id, 0, 7);
                long ixxatId = BitConverter.ToInt64(id, 0);

                // prepare device description
                List<byte> bytes = new List<byte>();
                // The description is read from offset 48 up to the first zero byte, at most
                // through offset 176, and decoded as UTF-8.
                for (int i = 48; i <= 176; i++)
                {
                    if (info[i] != 0) bytes.Add(info[i]);
                    else break;
                }
                string devDescr = Encoding.UTF8.GetString(bytes.ToArray());

                ixxat_descr des = new ixxat_descr();
                des.descr = devDescr;
                des.id = ixxatId;

                uint hDevice = 0;
                err = vciDeviceOpen(ref ixxatId, ref hDevice);

                if (err != 0)
                {
                    break;
                }

                // caps[0] holds the controller count and each following word describes one
                // controller, in controller order.
                var caps = new ushort[33];
                err = vciDeviceGetCaps(hDevice, caps);

                if (err != 0)
                {
                    break;
                }

                var message = new byte[256];
                vciFormatError(err, message, 256);

                err = vciDeviceClose(hDevice);
                if (err != 0) break;

                ushort num = caps[0];
                for (ushort i = 0; i < num; i++)
                {
                    // Example: caps {2, 0x0101, 0x0200} adds controller 0 with type 0x0101 and
                    // skips controller 1. Each Add stores a copy of des, so the entries keep their
                    // own index.
                    if ((caps[i + 1] >> 8 & 0xFF) == 1)
                    {
                        des.ctrlType = caps[i + 1];
                        des.ctrlIndex = i;
                        descr_list.Add(des);
                    }
                }
            }

            if (err != 0)
            {
                vciEnumDeviceClose(hEnum);
                return err;
            }

            err = vciEnumDeviceClose(hEnum);
            return err;
        }

        /// <summary>
        /// Maps the supported bitrates to a register pair and initializes the controller with them;
        /// an unsupported bitrate returns 1 without touching the controller.
        /// </summary>
        static uint SetCanBitrate(uint controlHandle, uint bitrate)
        {
            byte BTR0 = 0;
            byte BTR1 = 0;
            switch (bitrate)
            {
                case 10000:
                    BTR0 = 0x31;
                    BTR1 = 0x1C;
                    break;
                case 20000:
                    BTR0 = 0x18;
                    BTR1 = 0x1C;
                    break;
                case 50000:
                    BTR0 = 0x09;
                    BTR1 = 0x1C;
                    break;
                case 100000:
                    BTR0 = 0x04;
                    BTR1 = 0x1C;
                    break;
                case 125000:
                    BTR0 = 0x03;
                    BTR1 = 0x1C;
                    break;
                case 250000:
                    BTR0 = 0x01;
                    BTR1 = 0x1C;
                    break;
                case 500000:
                    BTR0 = 0x00;
                    BTR1 = 0x1C;
                    break;
                case 800000:
                    BTR0 = 0x00;
                    BTR1 = 0x16;
                    break;
                case 1000000:
                    BTR0 = 0x00;
                    BTR1 = 0x14;
                    break;
                default:
                    return 1;
            }
            return canControlInitialize(controlHandle, 3, BTR0, BTR1);
        }

        /// <summary>
        /// Builds filter code and mask shifted left one bit, with bit 0 taken from bit 30 of id and
        /// of mask. Example: response id 1442 gives code 2884, and mask 0x9FFFFFFF gives 0xFFE
        /// since only its low 11 bits are kept for a standard identifier.
        /// </summary>
        static uint SetAcceptance(uint controlHandle, uint id, uint mask)
        {
            bool ext = false;

            // Whether the filter is extended depends only on bit 31 of id, not of mask.
            if ((id & UCAN_MSGID_EXT) != 0)
                ext = true;

            uint code = 0;
            uint codemask = 0;

            if (ext)
            {
                code = (id & UCAN_MSGID_MASK29) << 1;
                codemask = (mask & UCAN_MSGID_MASK29) << 1;
            }
            else
            {
                code = (id & 0x07FF) << 1;
                codemask = (mask & 0x07FF) << 1;
            }
            if ((id & 0x40000000) != 0)
                code |= 1;
            if ((mask & 0x40000000) != 0)
                codemask |= 1;

            return canControlSetAccFilter(controlHandle, ext, code, codemask);
        }

        /// <summary>
        /// Builds the 20-byte message: identifier little-endian at bytes 4 to 7, length at byte 10
        /// with 0x80 added for bit 31 and 0x40 for bit 30 of canid, data from byte 12. data may
        /// hold at most eight bytes or CopyTo throws.
        /// </summary>
        static uint CanDataSendRaw(uint channelHandle, uint canid, byte[] data, byte len)
        {
            byte[] id = BitConverter.GetBytes(canid);
            byte[] rb = new byte[20];
            id.CopyTo(rb, 4);
            rb[10] = len;
            if ((canid & UCAN_MSGID_EXT) != 0) rb[10] |= 0x80;
            if ((canid & 0x40000000) != 0) rb[10] |= 0x40;
            data.CopyTo(rb, 12);
            return canChannelPostMessage(channelHandle, rb);
        }


        /// <summary>
        /// Reads until a frame with byte 8 equal to zero arrives or touttmp milliseconds pass, each
        /// native wait lasting touttmp/40 ms: 2000 gives 50 ms waits within two seconds, and 1
        /// gives non-blocking reads for about a millisecond. data gets bytes 12 to 19 of the last
        /// buffer, len is set only for an accepted frame, and the last read status is returned.
        /// </summary>
        static uint CanDataReadRaw(uint channelHandle, uint touttmp, ref byte[] data, ref byte len, ref string msg)
        {
            byte[] rb = new byte[20];
            bool msgrec = false;
            long btm = DateTime.Now.Ticks / 10000;
            uint err = 0;
            do
            {
                err = canChannelReadMessage(channelHandle, touttmp / 40, rb);
                if (err == 0)
                {
                    if (rb[8] == 0) msgrec = true;
                }

            } while ((msgrec != true) && (DateTime.Now.Ticks / 10000 - btm < touttmp));

            data = rb.Skip(12).Take(8).ToArray();
            len = 0;
            if (msgrec) len = rb[10];
            return err;
        }


        /// <summary>
        /// Performs one request and answer, opening device, channel and controller for this call
        /// alone: it sets bitrate and answer filter, drains a waiting frame, sends, waits up to two
        /// seconds and closes everything. The bitrate, filter, start and send statuses are not
        /// returned, so callers judge success by lenresp.
        /// </summary>
        static uint SendCanData(ixxat_descr descr, byte[] data, byte len, ref byte[] dataresp, ref byte lenresp, ref string msg)
        {
            uint err = 0;
            uint hDevice = 0;
            uint hCanCtl = 0;
            uint hCanChn = 0;
            uint err1 = 0;
            err1 = vciDeviceOpen(ref descr.id, ref hDevice);

            if (err1 != 0) return err1;


            err1 = canChannelOpen(hDevice, descr.ctrlIndex, false, ref hCanChn);
            if (err1 != 0)
            {
                vciDeviceClose(hDevice);
                return err1;
            }
            err1 = canChannelInitialize(hCanChn, 1, Convert.ToUInt16(128), 1, Convert.ToUInt16(128));



            err1 = canControlOpen(hDevice, descr.ctrlIndex, ref hCanCtl);
            if (err1 != 0)
            {
                canChannelClose(hCanChn);
                vciDeviceClose(hDevice);
                return err1;
            }


            err1 = SetCanBitrate(hCanCtl, descr.baudrate);


            uint rid = descr.canidresp;
            err1 = SetAcceptance(hCanCtl, rid, descr.canmask);


            err1 = canControlStart(hCanCtl, true);

            err1 = canChannelActivate(hCanChn, true);

            // FLUSH
            byte[] rb = new byte[20];
            byte ll = 0;
            // A 1 ms read first drains a frame left from an earlier exchange; if one is found, "
            // received: " is already added to msg here.
            err1 = CanDataReadRaw(hCanChn, 1, ref rb, ref ll, ref msg);
            if (ll > 0) msg = msg + string.Format(" received: ");
            string ret = string.Format("s {0:x},{1:x},{2:x}\n", rb[0], rb[1], rb[2]);
            msg = msg + ret;

            // SEND
            err1 = CanDataSendRaw(hCanChn, descr.canid, data, len);

            // READ
            err1 = CanDataReadRaw(hCanChn, 2000, ref rb, ref ll, ref msg);
            lenresp = ll;
            // The answer buffer reaches the caller only when a frame was accepted; otherwise
            // dataresp keeps what the caller passed.
            if (ll > 0)
            {
                msg = msg + string.Format(" received: ");
                dataresp = rb;
            }
            ret = string.Format("s {0:x},{1:x},{2:x}\n", rb[0], rb[1], rb[2]);
            msg = msg + ret;
            System.Threading.Thread.Sleep(100);
            // Closed in reverse order of opening; a failed close returns its status and skips the
            // rest.
            err1 = canChannelClose(hCanChn);
            if (err1 != 0) return err1;

            err1 = canControlClose(hCanCtl);
            if (err1 != 0) return err1;

            err1 = vciDeviceClose(hDevice);
            if (err1 != 0) return err1;

            return err;
        }


        //CAN register access SET
        static uint SetReg(ixxat_descr descr, uint nodeid, uint reg, byte subindex, uint val, ref string msg)
        {
            // Writes the low 16 bits of val to register reg and subindex on node nodeid, clamped
            // to 127. Requests go to 1536 + nodeid and answers are filtered on 1408 + nodeid, so
            // node 34 sends on 1570 and listens on 1442. Returns 1 when the exchange fails or
            // nothing comes back.
            uint err = 0;
            if (nodeid > 127) nodeid = 127;

            descr.canid = 1536 + nodeid;
            descr.canidresp = 1408 + nodeid;
            descr.canmask = 0x9FFFFFFF;
            // Only the first command byte depends on whether reg is below 24576; the rest of the
            // request has the same layout in both branches.
            if (reg < 24576)
            {
                byte[] req = {0x2F, 0, 0, 0, 0, 0, 0, 0};
                // Register bytes go little-endian: reg 8193 gives 0x01 then 0x20.
                req[1] = (byte)(reg & 0xFF);
                req[2] = (byte)((reg >> 8) & 0xFF);
                req[3] = subindex;
                req[4] = (byte)(val & 0xFF);
                req[5] = (byte)((val >> 8) & 0xFF);

                byte[] reqresp = new byte[8];
                byte ll = 0;
                err = SendCanData(descr, req, 8, ref reqresp, ref ll, ref msg);
                if ((err != 0) || (ll == 0)) return 1;
            }
            else
            {
                byte[] req = {0x2B, 0, 0, 0, 0, 0, 0, 0};
                req[1] = (byte)(reg & 0xFF);
                req[2] = (byte)((reg >> 8) & 0xFF);
                req[3] = subindex;
                req[4] = (byte)(val & 0xFF);
                req[5] = (byte)((val >> 8) & 0xFF);

                byte[] reqresp = new byte[8];
                byte ll = 0;
                err = SendCanData(descr, req, 8, ref reqresp, ref ll, ref msg);
                if ((err != 0) || (ll == 0)) return 1;
            }
            return err;
        }

        //CAN register access SET type 2
        static uint SetRegType2(ixxat_descr descr, uint nodeid, uint reg, byte subindex, uint val, ref string msg)
        {
            // Sends the same request as the first branch of SetReg for any register number.
            uint err = 0;
            if (nodeid > 127) nodeid = 127;

            descr.canid = 1536 + nodeid;
            descr.canidresp = 1408 + nodeid;
            descr.canmask = 0x9FFFFFFF;

            byte[] req = {0x2F, 0, 0, 0, 0, 0, 0, 0};
            req[1] = (byte)(reg & 0xFF);
            req[2] = (byte)((reg >> 8) & 0xFF);
            req[3] = subindex;
            req[4] = (byte)(val & 0xFF);
            req[5] = (byte)((val >> 8) & 0xFF);

            byte[] reqresp = new byte[8];
            byte ll = 0;
            err = SendCanData(descr, req, 8, ref reqresp, ref ll, ref msg);
            if ((err != 0) || (ll == 0)) return 1;
            return err;
        }

        //CAN register acces GET 
        static uint GetReg(ixxat_descr descr, uint nodeid, uint reg, byte subindex, ref uint val, ref string msg)
        {
            // val starts at 0 and stays 0 when no answer comes; otherwise it is assembled
            // little-endian from answer bytes 4 to 7, so bytes 0x34, 0x12, 0, 0 give 0x1234, which
            // is 4660.
            val = 0;
            uint err = 0;
            if (nodeid > 127) nodeid = 127;

            descr.canid = 1536 + nodeid;
            descr.canidresp = 1408 + nodeid;
            descr.canmask = 0x9FFFFFFF;
            byte[] req = {0x40, 0, 0, 0, 0, 0, 0, 0};
            req[1] = (byte)(reg & 0xFF);
            req[2] = (byte)((reg >> 8) & 0xFF);
            req[3] = subindex;

            byte[] reqresp = new byte[8];
            byte ll = 0;
            err = SendCanData(descr, req, 8, ref reqresp, ref ll, ref msg);
            if ((err != 0) || (ll == 0)) return 1;

            val = reqresp[4];
            val = val | ((uint)reqresp[5] << 8);
            val = val | ((uint)reqresp[6] << 16);
            val = val | ((uint)reqresp[7] << 24);

            return err;
        }

        //CAN register access SAVE 
        static uint SaveRegs(ixxat_descr descr, uint nodeid, ref string msg)
        {
            // Sends one fixed request ending in the ASCII text "save" and returns 1 when no answer
            // arrives.
            uint err = 0;
            if (nodeid > 127) nodeid = 127;

            descr.canid = 1536 + nodeid;
            descr.canidresp = 1408 + nodeid;
            descr.canmask = 0x9FFFFFFF;
            byte[] req = {0x23, 0x10, 0x10, 0x01, (byte)'s', (byte)'a', (byte)'v', (byte)'e'};

            byte[] reqresp = new byte[8];
            byte ll = 0;
            err = SendCanData(descr, req, 8, ref reqresp, ref ll, ref msg);
            if ((err != 0) || (ll == 0)) return 1;
            return err;
        }

        //CAN register access DEFAULT
        static uint DefaultRegs(ixxat_descr descr, uint nodeid, ref string msg)
        {
            // Same exchange as SaveRegs with a different fixed request ending in "load".
            uint err = 0;
            if (nodeid > 127) nodeid = 127;

            descr.canid = 1536 + nodeid;
            descr.canidresp = 1408 + nodeid;
            descr.canmask = 0x9FFFFFFF;
            byte[] req = {0x23, 0x11, 0x10, 0x01, (byte)'l', (byte)'o', (byte)'a', (byte)'d'};
            byte[] reqresp = new byte[8];
            byte ll = 0;
            err = SendCanData(descr, req, 8, ref reqresp, ref ll, ref msg);
            if ((err != 0) || (ll == 0)) return 1;
            return err;
        }

        //CAN register GET FW
        static uint GetVersion(ixxat_descr descr, uint nodeid, ref string fw, ref string msg)
        {
            // Two exchanges: a fixed first request, then a read whose answer bytes 4 to 7 become
            // fw, decoded with the system default code page. fw is left unchanged if either
            // exchange gets no answer.
            uint err = 0;
            if (nodeid > 127) nodeid = 127;

            descr.canid = 1536 + nodeid;
            descr.canidresp = 1408 + nodeid;
            descr.canmask = 0x9FFFFFFF;
            byte[] req = {0xA0, 10, 0x10, 0x00, 50, 80, 0, 0};
            byte[] req2 = {0x40, 10, 0x10, 0x00, 0, 0, 0, 0};
            byte[] reqresp = new byte[8];
            byte ll = 0;
            err = SendCanData(descr, req, 8, ref reqresp, ref ll, ref msg);
            if ((err != 0) || (ll == 0)) return 1;

            err = SendCanData(descr, req2, 8, ref reqresp, ref ll, ref msg);
            if ((err != 0) || (ll == 0)) return 1;

            byte[] fwx = new byte[4];
            Array.Copy(reqresp, 4, fwx, 0, 4);
            fw = Encoding.Default.GetString(fwx);

            return err;
        }
        #endregion hotový převodník




        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
