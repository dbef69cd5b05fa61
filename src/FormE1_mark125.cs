/*
 * Runs one production test cycle per board inside a WinForms window. It scans two board serial
 * codes, powers the board from a bench supply, then runs the checked steps of the tree view in
 * fixed order; each step colours its node green or red and unchecks it. Results go as timestamped
 * lines into the log text box and as column-aligned lines into the protocol text box, and EndTest
 * uploads both under each serial code. The first failure goes through ShowError, which sets the
 * shared error flag and unchecks every node so later steps are skipped; Evidence registers the
 * board only while that flag is still false. PLC steps disconnect, reconnect and log in each time,
 * because PowerRestart and earlier steps drop the session.
 */
namespace AutoTester3 {
    using System;
    using System.Linq;
    using System.Net;
    using Microsoft.Win32;
    using System.Drawing;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Windows.Forms;
    using System.IO;
    using System.IO.Compression;
    using System.IO.Ports;
    using ESG.Drivers.SscpClient;
    using ESG.Drivers.SscpParser;
    using System.Threading;
    using RIGOL;
    using System.Globalization;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Web.Script.Serialization;

    public partial class FormE1_mark125 : Form {
        /// <summary>
        /// Shared TCP session to the board's PLC, used by every PLC step. It is built with
        /// 120-second timeouts; SetMAC and ReadMAC lower both to 60 seconds through ChangeTimeouts,
        /// and nothing in this class raises them again.
        /// </summary>
        private SharkTcpClient client = new SharkTcpClient(508, TimeSpan.FromSeconds(120), TimeSpan.FromSeconds(120), ProtocolParser.ChecksumType.Default);
        /// <summary>
        /// Looks up named configuration values: supply address and port, COM port names, the
        /// board's web host and the fixture id.
        /// </summary>
        private FindSettings findsetting = new FindSettings();
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        private SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Bench supply driver. Channel 1 powers the board under test and is switched by
        /// MinPowerTest, PowerRestart, the serial tests and EndTest.
        /// </summary>
        private RIGOL.RIGOL_DP8xx RIGOL_DB832A = new RIGOL.RIGOL_DP8xx();
        private Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// One-element register buffer shared by the Modbus helpers; SendFc3 fills it by ref and
        /// the masked write sends it back.
        /// </summary>
        private ushort[] values = new ushort[1];
        /// <summary>
        /// Failure flag for the current board. Test clears it and only ShowError sets it. It
        /// decides whether ShowError acts at all, whether Evidence registers the board, and whether
        /// EndTest shows OK or ERROR.
        /// </summary>
        private bool error;
        /// <summary>
        /// PLC address passed to every client call.
        /// </summary>
        private byte plcAddr = 1;
        /// <summary>
        /// Filled by reference when the supply reports the measured power.
        /// </summary>
        private double minpower;
        private string MinPower;
        /// <summary>
        /// Printed as the ADR field in CreateLabel.
        /// </summary>
        private string DPSADDRESS = "";
        /// <summary>
        /// Serial codes of the two scanned boards. Start overwrites them for every board, and
        /// addressID is sent unchanged as the addressing id in Evidence.
        /// </summary>
        private string DPSmainserialnumber, DPSplcserialnumber, addressID = "0";
        /// <summary>
        /// printlabel starts true and Start does not reset it, so declining a label in Evidence
        /// stops the label prompt for the rest of this window's boards. komunikaceRS485 is set by
        /// FindPeriferie and extends the TestLED prompt.
        /// </summary>
        private bool printlabel = true, komunikaceRS485;
        public static int results;
        /// <summary>
        /// Taken from the last non-empty firmware row in FindFWs; DPSname appears on printed
        /// labels.
        /// </summary>
        private string DPSname, DPSID;
        /// <summary>
        /// Full path of the RT binary chosen by UploadRT, later trimmed for the label text in
        /// CreateLabel.
        /// </summary>
        private string FW;
        private string TestFW;
        /// <summary>
        /// MAC as a hex string fetched in SetMAC and compared in ReadMAC. Start clears it for every
        /// board, so an earlier board's MAC cannot leak through.
        /// </summary>
        public string mac = "";
        public enum UPLCInternalBusDriverCommand : byte { Range = 1, CalibrateOffset = 2, CalibrateSpan = 3, UseRangesFromWeb = 4, ReadAI = 5 }
        /// <summary>
        /// Shared reply buffers that many methods overwrite. Any reader, CreateLabel for one, sees
        /// whatever server call ran last.
        /// </summary>
        private string[] datafromserver, rozdelenaradka;
        /// <summary>
        /// uploadedFWID is the firmware id that Evidence sends to the server. uploadedFW collects
        /// ids followed by commas, and Start clears it for every board.
        /// </summary>
        private string uploadedFWID, uploadedFWfile, uploadedFW;

        /// <summary>
        /// Only builds the designer layout; the test loop starts from the Load event.
        /// </summary>
        public FormE1_mark125() {
            InitializeComponent();
        }
        /// <summary>
        /// Start runs synchronously inside the Load handler, so the handler does not return until
        /// the loop ends. The UI updates only through DoEvents calls and modal dialogs.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e) {
            Start();
        }
        /// <summary>
        /// Releases the Modbus connection when the window closes.
        /// </summary>
        private void Form_FormClosed(object sender, FormClosedEventArgs e) {
            MODBUS.Close();
        }

        /// <summary>
        /// Runs one pass per board. It resets per-board state, creates a fresh protocol and log,
        /// enables tree steps from product parameters, connects the supply and asks for two QR
        /// scans before calling Test. Afterwards FormStart.returnvalue, left by the last dialog,
        /// picks the next action: 1 starts another board, 2 and 3 close the window with different
        /// work values, and any other value leaves the loop with the window open.
        /// </summary>
        private void Start() {
            while (true) {
                BtInfo.Visible = false;
                uploadedFW = "";
                mac = "";
                // Recreated on every pass so each board gets its own protocol and log.
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                // Checks every tree node, then unchecks the serial and LCD steps the product does
                // not have.
                FindPeriferie(FormStart.moduleID);
                Text = FormStart.moduleNAME;
                findpic.FIND("automat", this.splitContainer5.Panel2, this.Name);
                // ShowError is passed as the driver's error callback. StartTestRigol connects
                // again below and also checks the instrument identity.
                RIGOL_DB832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")), ShowError);
                System.Threading.Thread.Sleep(500);
                KillProcess key = new KillProcess("qbp");
                StartTestRigol();
                // Cleared before each scan dialog so a cancelled scan yields null rather than the
                // previous board's code; null then fails the check before Test.
                FormStart.qrcode = null;
                FormQRCode formq = new FormQRCode("Načti základní DPS");
                formq.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                // Padding applies only to the protocol text; the stored serial stays as scanned,
                // so "123" is logged as "000123" but sent to the server as "123".
                Writeprotocol("AUT", "Set mainboard serial code: " + (DPSmainserialnumber ?? "").PadLeft(6, '0'), "OK");
                FormStart.qrcode = null;
                formq = new FormQRCode("Načti procesorovou DPS");
                formq.ShowDialog();
                DPSplcserialnumber = FormStart.qrcode;
                Writeprotocol("AUT", "Set plcboard serial code: " + (DPSplcserialnumber ?? "").PadLeft(6, '0'), "OK");
                // A missing, empty or all-zero code for either board restarts the pass without
                // testing or changing the counter.
                if (DPSplcserialnumber == "" || DPSplcserialnumber == null || DPSplcserialnumber == "000000" || DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000") continue;
                Test();
                // The value comes from the final dialog in EndTest, or from an earlier dialog when
                // EndTest skipped it.
                if (FormStart.returnvalue == 1) continue;
                if (FormStart.returnvalue == 2) {
                    FormStart.work = "mechanical";
                    Close();
                }
                if (FormStart.returnvalue == 3) {
                    FormStart.work = "";
                    Close();
                }
                // Clears the work value and falls through to the break, leaving the window open.
                if (FormStart.returnvalue == 4) FormStart.work = "";
                break;
            }
        }

        /// <summary>
        /// Runs the steps in tree-node index order 0 to 11, so the designer's node order is coupled
        /// to these indices. A step runs only while its node is still checked, and ShowError
        /// unchecks all nodes, so after the first failure only FinalSetting, Evidence and EndTest
        /// run. Nodes 12 and 13 are never read here; FinalSetting always runs. DoEvents after each
        /// step repaints the tree colours and logs.
        /// </summary>
        private void Test() {
            // Adds to the server's usage counter for this fixture before any step.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            // Clears the flag so ShowError prompts again for this board.
            error = false;
            // An unsuitable board goes through ShowError, which unchecks every step, so only the
            // final steps run.
            if (!Vhodnadeska(FormStart.moduleID, DPSmainserialnumber)) ShowError("Načtena nevhodná základní deska");
            if (!Vhodnadeska(FormStart.moduleID, DPSplcserialnumber)) ShowError("Načtena nevhodná procesorová deska");
            // Blocks until the operator confirms the board is wired as shown in the picture.
            Zapojeni();
            if (treeView1.Nodes[0].Checked) {
                MinPowerTest(treeView1.Nodes[0]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[1].Checked) {
                // The MAC is written, the board is power-cycled so it starts with the new address,
                // then ReadMAC confirms it through network discovery.
                SetMAC();
                Application.DoEvents();
                //restart
                PowerRestart();
                Application.DoEvents();
                ReadMAC(treeView1.Nodes[1]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[2].Checked) {
                // Fills FormStart.FW, the firmware table that UploadRT, UploadProject and
                // UploadWEB read to find the U1 directories.
                FindFWs(FormStart.moduleID);
                Application.DoEvents();
                UploadRT(treeView1.Nodes[2]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[3].Checked) {
                // Power-cycles so the project upload starts against the freshly loaded runtime.
                PowerRestart();
                Application.DoEvents();
                //re-connect
                UploadProject(treeView1.Nodes[3]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[4].Checked) {
                UploadWEB(treeView1.Nodes[4]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[5].Checked) {
                SetRTC(treeView1.Nodes[5]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[6].Checked) {
                // Each hardware check below begins with its own power cycle so it starts from a
                // clean boot.
                PowerRestart();
                Application.DoEvents();
                TestRS232(treeView1.Nodes[6]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[7].Checked) {
                PowerRestart();
                Application.DoEvents();
                TestRS485(treeView1.Nodes[7]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[8].Checked) {
                PowerRestart();
                Application.DoEvents();
                TestLCDBUTTON(treeView1.Nodes[8]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[9].Checked) {
                PowerRestart();
                Application.DoEvents();
                TestLED(treeView1.Nodes[9]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[10].Checked) {
                // The RTC test node reuses SetRTC, which sets the clock and then reads it back
                // within a minute.
                SetRTC(treeView1.Nodes[10]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[11].Checked) {
                ReadWEB(treeView1.Nodes[11]);
                Application.DoEvents();
            }
            // Runs whatever the outcome of the checked steps was.
            FinalSetting();
            Application.DoEvents();
            // Registers the board only if no step called ShowError.
            Evidence(FormStart.moduleID);
            Application.DoEvents();
            EndTest();
            Application.DoEvents();
        }

        /// <summary>
        /// Switches channel 1 to 24 V with a 1 A limit, waits six seconds and reads the power. The
        /// test passes only when the power is strictly between 1.0 W and 2.5 W: 1.8 W passes, while
        /// exactly 2.5 W or 0.9 W fails. The node is unchecked in both cases, and the failure path
        /// also calls ShowError.
        /// </summary>
        private bool MinPowerTest(TreeNode node) {
            node.BackColor = System.Drawing.Color.LightGreen;
            // The output goes off first, the limits are set, and after 500 ms it turns back on, so
            // the measurement starts from a fresh power-up.
            RIGOL_DB832A.CH1_Set_OFF();
            RIGOL_DB832A.CH1_SetCurrent(1.0);
            RIGOL_DB832A.CH1_SetVoltage(24);
            System.Threading.Thread.Sleep(500);
            RIGOL_DB832A.CH1_Set_ON();
            Writelog("Power source mode:CH1,24V,1A,ON");
            // Gives the board six seconds to finish booting before the single power reading.
            System.Threading.Thread.Sleep(6000);
            RIGOL_DB832A.CH1_ReadPower(ref minpower);

            if (minpower > 1.0 && minpower < 2.5) {
                Writelog("Min power(24V DC):  " + minpower + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + minpower + "W", "OK");
                MinPower = "Min power (24V DC):  " + minpower + "W \t\t\t\t|OK|";
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            } else {
                Writelog("Min power(24V DC):  " + minpower + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + minpower + "W", "ERROR");
                MinPower = "Min power (24V DC):  " + minpower + "W \t\t\t\t|BAD|";
                ShowError("Min power (24V DC):  " + minpower + "W \t\t|BAD|");
                node.Checked = false;
                node.BackColor = Color.Red;
                return false;
            }
        }

        /// <summary>
        /// Connects with up to three attempts; if the third fails, ShowError is called but the
        /// method carries on. A failed login is only logged. It then fetches the PLC board's server
        /// record and writes field 7 to the PLC as a hex MAC. Returns false when the record,
        /// parsing or the write fails.
        /// </summary>
        private bool SetMAC() {
            // Both communication timeouts go down to 60 seconds for the MAC steps; ReadMAC sets
            // the same value.
            TimeSpan komunikacni_timeout = new TimeSpan(0, 0, 0, 60);
            client.ChangeTimeouts(komunikacni_timeout, komunikacni_timeout);
            try {
                // Errors are ignored because the client may not be connected yet.
                client.Disconnect();
            } catch { }
            try {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                Writelog("PLC je připojené.");
            } catch {
                try {
                    client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                    Writelog("PLC je připojené.");
                } catch {
                    try {
                        client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                        Writelog("PLC je připojené.");
                    } catch (Exception ex) {
                        Writelog("Nebylo možné se připojit!");
                        this.ShowError("Nebylo možné se připojit! " + ex.Message);
                    }
                }
            }
            try {
                client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo přihlášení do PLC");
            } catch (Exception loginError) {
                Writelog("Neroběhlo přihlášení do PLC" + loginError.Message);
            }
            try {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSplcserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                rozdelenaradka = datafromserver[1].Split(';');
                // The row must have exactly eight fields. Otherwise mac keeps the empty value set
                // in Start and the empty check below reports it.
                if (rozdelenaradka.Length == 8) {//musi byt 
                    if (rozdelenaradka[7] != "") {
                        mac = rozdelenaradka[7];
                        Writelog("DPS: " + DPSplcserialnumber + " Již obsahuje MAC adresu: " + mac);
                    } else {
                        mac = "";
                    }
                }
                // ShowError does not stop the method; parsing the empty string then throws, and
                // the catch's second ShowError call has no effect because error is already true.
                if (mac == "") {
                    Writelog("Pro DPS: " + DPSplcserialnumber + " není přiřazená mac adresa ! ");
                    ShowError("Pro DPS: " + DPSplcserialnumber + " není přiřazená mac adresa !");
                }


                // Parsed as plain hex without a 0x prefix: "0A1B2C3D4E5F" becomes 0x0A1B2C3D4E5F.
                client.SetMacAddress(plcAddr, UInt64.Parse(mac, NumberStyles.AllowHexSpecifier));
                Writelog("Proběhlo nastavení mac adresy: " + mac);

                return true;
            } catch (Exception e) {
                Writelog("Nepodařilo se přiřadit MAC.");
                ShowError("Nepodařilo se přiřadit MAC." + e.Message);
                return false;
            }
        }
        /// <summary>
        /// First asks the server to clear the MAC entries of the main board, then reconnects (three
        /// attempts) and logs in. It then runs discovery rounds one second apart and succeeds when
        /// a device at the PLC's host reports the MAC stored for the PLC board. The do-while with
        /// cykly = 20 runs the body 21 times: once unconditionally, then while 20 down to 1 pass
        /// the test.
        /// </summary>
        private bool ReadMAC(TreeNode node) {

            Writelog("Zahájení kontroly MAC");

            // Only the side effect on the server matters; the reply is kept in the shared buffer
            // and overwritten below.
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=promazat_mac_adresy&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Proběhlo smazání všech MAC u MainDPS " + DPSmainserialnumber);

            client.ChangeTimeouts(new TimeSpan(0, 0, 0, 60), new TimeSpan(0, 0, 0, 60));
            client.Disconnect();
            Writelog("Pokusy o připojení");
            try {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                Writelog("Proběhlo připojení plc.");
            } catch {
                try {
                    client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                    Writelog("Proběhlo připojení plc.");
                } catch {
                    try {
                        client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                        Writelog("Proběhlo připojení plc.");
                    } catch {
                        Writelog("Nebylo možné se připojit k plc!");
                        ShowError("Nebylo možné se připojit k plc!");
                        node.BackColor = System.Drawing.Color.Red;
                        return false;
                    }
                }
            }
            // Unlike the connect attempts, this login is not guarded, so a failure propagates out
            // of ReadMAC and Test.
            client.Login(plcAddr, "admin", "rw", "", 10);
            Writelog("Proběhlo přihlášení plc.");
            // Discovery is repeated from each local IPv4 address so the board is found whichever
            // network card it sits on.
            List<IPAddress> addresses = GetLocalAddresses();
            List<PlcBasicInfo> basicDevInfoCollection = null;

            int cykly = 20;
            string mac_vyctene;
            do {
                Thread.Sleep(1000);

                for (int i = 0; i < addresses.Count; i++) {
                    UdpConnectionParameters udpParams = new UdpConnectionParameters("", 8010, addresses[i].ToString(), 0);
                    // Each round uses a new UDP client with one-second timeouts, disconnected
                    // right after its query. The collection from the previous query is passed back
                    // into GetDevices.
                    SharkUdpClient plcClient = new SharkUdpClient(1500, TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(1000));
                    plcClient.Connect(udpParams);
                    basicDevInfoCollection = plcClient.GetDevices("admin", "rw", basicDevInfoCollection, CancellationToken.None);
                    plcClient.Disconnect();
                }
                // The expected MAC is fetched from the server every round. A mismatch with the
                // value written in SetMAC goes through ShowError, which acts only on the first
                // failure.
                mac_vyctene = vycti_mac_ze_systemu(DPSplcserialnumber);
                if (mac.ToLower() != mac_vyctene.ToLower()) {
                    ShowError("Zapsaná mac (" + mac.ToLower() + ") a mac vyčtená z managementu jsou rozdílné (" + mac_vyctene.ToLower() + ")");
                }

                for (int i = 0; i < basicDevInfoCollection.Count; i++) {
                    string s1 = basicDevInfoCollection[i].SerialNumber.ToString("x") ?? "";
                    // Logged as 12 uppercase hex digits; the match below uses lowercase.
                    Writelog("Found device with MAC: " + basicDevInfoCollection[i].SerialNumber.ToString("x").PadLeft(12, '0').ToUpper());
                    // The serial is rendered as 16 lowercase hex digits and searched for the
                    // expected MAC. Serial 0x0A1B2C3D4E5F becomes "00000a1b2c3d4e5f", which
                    // contains "0a1b2c3d4e5f". The dashed placeholder returned on lookup failure
                    // never matches, so all rounds run out.
                    if ((basicDevInfoCollection[i].EndPoint?.ToString() ?? "").Contains("192.168.1.10"))
                        if ((basicDevInfoCollection[i].SerialNumber.ToString("x").PadLeft(16, '0') ?? "").Contains(mac_vyctene.ToLower())) {

                            Writelog("MAC adresa vyčtena z plc na adrese 192.168.1.10 s mac: " + mac_vyctene);
                            Writeprotocol("MAC", mac_vyctene + " set and test", "OK");

                            node.Checked = false;
                            node.BackColor = System.Drawing.Color.LightGreen;
                            return (true);
                        }
                }
            } while (cykly-- > 0);
            // Reached only after all 21 rounds pass without a matching device.
            Writelog("Nepodařilo se nastavit mac adresu " + mac_vyctene);
            Writeprotocol("MAC", "Adresa nenastavena!", "ERROR");
            ShowError("Nepodařilo se nastavit mac adresu!");
            node.BackColor = System.Drawing.Color.Red;
            return false;
        }
        private bool FindFWs(string moduleid) {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            // A reply holding only the status line means no firmware is paired with the product.
            if (datafromserver.Length > 1) {
                datafromserver[0] = "";
                int i = 0;
                FormStart.FW = new string[datafromserver.Length - 1, 4];
                foreach (string radka in datafromserver) {
                    if (radka != "") {
                        rozdelenaradka = radka.Split(';');
                        FormStart.FW[i, 0] = rozdelenaradka[4];
                        FormStart.FW[i, 1] = rozdelenaradka[3];
                        FormStart.FW[i, 2] = rozdelenaradka[2].Replace(@"/", @"\");
                        FormStart.FW[i, 3] = rozdelenaradka[0];
                        // Overwritten for each row, so the last non-empty row wins.
                        DPSname = rozdelenaradka[6];
                        DPSID = rozdelenaradka[5];
                        Writelog("Nalezený FW #" + i + ": " + rozdelenaradka[2].Replace(@" / ", @"\"));
                        i++;
                    }
                }
                return true;
            } else {
                ShowError("Nebyl nalezen žádný FW!" + "\r\n" + "Zkontrolujte napárování FW k výrobku: " + moduleid);
                return false;
            }
        }

        /// <summary>
        /// Powers the board and reconnects with two attempts. It stops the PLC application and
        /// waits for the evaluator to reach the listed state, then reconnects once more. It copies
        /// a test project file from the last U1 row's TEST_PRJ folder to the temp folder and sends
        /// it to the PLC. A failed AcceptNewImage is only logged, and the node is still marked as
        /// passed.
        /// </summary>
        private bool UploadProject(TreeNode node) {

            RIGOL_DB832A.CH1_Set_ON();

            try {
                client.Disconnect();
            } catch { }
            try {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            } catch {
                try {
                    client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                    client.Login(plcAddr, "admin", "rw", "", 10);
                    Writelog("Proběhlo připojení a přihlášení plc.");
                } catch {
                    Writelog("Připojení a přihlášení plc selhalo.");
                    ShowError("Připojení a přihlášení plc selhalo.");
                    node.BackColor = System.Drawing.Color.Red;
                    return false;
                }
            }
            try {
                // WaitForState polls without a limit, so the call blocks until the PLC reports
                // that state; the catch only handles errors the client raises.
                client.StopPlcApplication(plcAddr);
                Writelog("zastavení chodu RT");
                this.WaitForState(this.client, plcAddr, EvaluatorState.NotLoadedPausedFlowchartErrors);
            } catch {
                Writelog("nezastavil se RT");
            }
            try {
                client.Disconnect();
            } catch { }
            try {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            } catch {
                Writelog("Připojení a přihlášení plc selhalo.");
                ShowError("Připojení a přihlášení plc selhalo.");
                node.BackColor = System.Drawing.Color.Red;
                return false;
            }

            // Later U1 rows overwrite earlier ones. With no U1 row the directory stays null and
            // Directory.GetFiles throws, which nothing in this method catches.
            string directory2send = null;
            int Pocet_FW = FormStart.FW.GetLength(0);
            for (int cislo_FW = 0; cislo_FW < Pocet_FW; cislo_FW++) {
                if (FormStart.FW[cislo_FW, 0].Equals("U1")) {
                    directory2send = FormStart.FW[cislo_FW, 2] + "TEST_PRJ\\";
                    Writelog("Nahrát testovací projekt z: " + directory2send);
                }
            }
            string[] files = Directory.GetFiles(directory2send, "*.exs", SearchOption.TopDirectoryOnly);
            // Takes the last entry in the order the file system returns; this list, unlike the RT
            // list in UploadRT, is not sorted.
            string filename = Path.GetFileName(files[files.Length - 1]);//načtení jména souboru
            string source_to_upload = directory2send + filename;
            string dest_to_upload = @"C:\Pracovni\AT\Tempfiles\" + filename;
            File.Copy(source_to_upload, dest_to_upload, true);
            Writelog("Testovací projekt nakopírován do TempFiles:" + dest_to_upload);
            using (FileStream fs = new FileStream(dest_to_upload, FileMode.Open)) {
                // The stream stays open for the whole transfer, and its length is passed as a
                // uint.
                client.SendData(plcAddr, fs, @"/sys/sexm", (uint)fs.Length, DateTime.UtcNow, CancellationToken.None);
                Writelog("Proběhlo nahrání projektu");
            }
            try {
                client.AcceptNewImage(plcAddr, false, true);
                Writelog("Projekt akceptován.");

            } catch {
                Writelog("Projekt neakceptován!");


            }
            Writelog("Proběhlo nahrání testovacího projektu");
            Writeprotocol("PRJ", "Upload test project", "OK");

            node.Checked = false;
            node.BackColor = System.Drawing.Color.LightGreen;
            return true;
        }

        /// <summary>
        /// The inner loop repeats connect and login until they succeed or the operator gives up.
        /// The outer loop repeats the whole upload when the operator asks for a retry after an
        /// exception. A successful pass copies the U1 WEB folder tree to a temp folder, clears the
        /// PLC's web directory, sends every non-hidden file uncompressed, then starts the PLC
        /// application and waits until it runs.
        /// </summary>
        private bool UploadWEB(TreeNode node) {
            while (true) {
                while (true) {
                    RIGOL_DB832A.CH1_Set_ON();
                    Writelog("Začátek nahrávání webu");
                    try {
                        client.Disconnect();
                    } catch { }
                    try {
                        client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                        client.LoginExtended(plcAddr, "admin", "rw", "");
                        Writelog("Proběhlo připojení a přihlášení plc.");
                        break;
                    } catch {
                        FormWhatDoNext formw = new FormWhatDoNext("Nepodařilo se připojit a přihlásit plc.", "Opakovat", "", "Ukončit", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Salmon, "");
                        formw.ShowDialog();

                        // After a connect failure: 1 leaves the switch and loops to reconnect; 2
                        // marks the step failed through ShowError; 3 closes the window; any other
                        // value clears work and returns false without ShowError.
                        switch (FormStart.returnvalue) {
                            case 1:
                                Writelog("Nepodařilo se připojit a přihlásit plc.!");
                                break;
                            case 2:
                                Writelog("Nepodařilo se připojit a přihlásit plc.!");
                                Writeprotocol("WEB", "Uploading", "ERROR");
                                ShowError("Nedpodařilo se nahrát web do plc");
                                node.BackColor = System.Drawing.Color.Red;
                                return false;
                            case 3:
                                FormStart.work = "";
                                Close();
                                return false;
                            case 4:
                                FormStart.work = "";
                                return false;
                            default:
                                FormStart.work = "";
                                return false;
                        }

                    }
                }
                // Compression is off, so CreateStreamToSend sends every file as a plain copy under
                // its own name.
                bool doCompression = false;
                try {
                    string directory2send = null;
                    int Pocet_FW = FormStart.FW.GetLength(0);
                    for (int cislo_FW = 0; cislo_FW < Pocet_FW; cislo_FW++) {
                        if (FormStart.FW[cislo_FW, 0].Equals("U1")) {
                            directory2send = FormStart.FW[cislo_FW, 2] + "WEB" + @"\";
                            Writelog("Nahrát WEB z: " + directory2send);
                        }
                    }

                    string[] files = Directory.GetFiles(directory2send, "*.*", SearchOption.TopDirectoryOnly);
                    string srcPath = directory2send;
                    string destPath = @"C:\Pracovni\AT\Tempfiles\WEB\";
                    Directory.CreateDirectory(destPath);

                    // pro každý podadresář uvnitř zdrojového adresáře
                    foreach (string dirPath in Directory.GetDirectories(srcPath, "*", SearchOption.AllDirectories))
                        // vytvoří stejný podadresář v cílovém adresáři
                        Directory.CreateDirectory(dirPath.Replace(srcPath, destPath));

                    // pro každý soubor ve zdrojovém adresáři, včetně podadresářů
                    foreach (string newPath in Directory.GetFiles(srcPath, "*.*", SearchOption.AllDirectories))
                        // vytvoří kompletní cestu souboru v cílovém adresáři
                        File.Copy(newPath, newPath.Replace(srcPath, destPath), true);


                    // A second login just before the transfer, followed by a fixed five-second
                    // pause.
                    client.LoginExtended(plcAddr, "admin", "rw", "");
                    Thread.Sleep(5000);
                    // Removing the trailing separator makes every relative path start with a
                    // backslash: temp WEB\css\a.css gives "\css\a.css", which becomes
                    // "/d/web/css/a.css" below.
                    if (destPath.EndsWith("\\") || destPath.EndsWith("/")) destPath = destPath.Substring(0, destPath.Length - 1);

                    // Store path prefix length for use in file name
                    var pathPrefixLen = string.IsNullOrEmpty(destPath) ? 0 : destPath.Length;

                    // Determine all files from the path
                    var filesToUpload = Directory.GetFiles(destPath, "*", SearchOption.AllDirectories)
                        .Where(i =>
                        {
                            // Skips any file whose relative path has a segment starting with a
                            // dot, such as "\.git\config" or "\.htaccess".
                            var relativePath = i.Remove(0, pathPrefixLen);
                            return !(relativePath.Contains(@"\.") || relativePath.Contains(@"/."));
                        })
                        .ToArray();

                    Writelog("Smazání původního webu.");
                    // The old site is removed before any file is sent, so an exception mid-upload
                    // leaves a partial site on the PLC until a retry completes.
                    client.ClearWebDirectory(plcAddr);
                    Writelog("Zahájení nahrávání webu");

                    for (int i = 0; i < filesToUpload.Length; i++) {
                        var relativePath = filesToUpload[i].Substring(destPath.Length);
                        var remotePath = "/d/web" + relativePath.Replace('\\', '/');

                        using (var file = File.Open(filesToUpload[i], FileMode.Open)) {
                            // Passed by ref because with compression on the remote name can gain a
                            // ".gz" suffix.
                            using (var stream = CreateStreamToSend(file, doCompression, ref remotePath)) {

                                client.SendData(plcAddr, stream, remotePath, (uint)stream.Length, DateTime.UtcNow, CancellationToken.None);
                            }
                        }
                    }

                    client.StartPlcApplication(plcAddr);
                    // Blocks until the PLC reports the running state, with no time limit.
                    WaitForState(client, plcAddr, EvaluatorState.PlcRunning);
                    Writelog("Proběhlo připojení a přihlášení plc.");
                    Writelog("proběhlo nahrání webu.");
                    Writeprotocol("WEB", "Uploading", "OK");

                    node.BackColor = Color.LightGreen;
                    node.Checked = false;
                    return true;
                } catch (Exception ex) {
                    Writelog("nepodařilo se nahrát web." + ex);
                    FormWhatDoNext form = new FormWhatDoNext("Nepodařilo se nahrát web", "Opakovat", "", "Ukončit", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Salmon, "");
                    form.ShowDialog();

                    // 1 jumps to the next pass of the outer loop and redoes connect and upload; 3
                    // marks the node red without ShowError; every other value falls through to
                    // ShowError and returns false.
                    switch (FormStart.returnvalue) {
                        case 1:
                            Writelog("Nepodařilo se nahrát web.");
                            Writeprotocol("upload WEB", "nepodařilo se nahrát web", "ERROR");
                            continue;
                        case 2:
                            break;
                        case 3:
                            Writelog("Nepodařilo se nahrát web,");
                            Writeprotocol("upload WEB", "nepodařilo se nahrát web", "ERROR");
                            node.BackColor = System.Drawing.Color.Red;
                            return false;
                        case 4:
                            FormStart.work = "";
                            break;
                        default:
                            FormStart.work = "";
                            break;
                    }
                    ShowError("Nepodařilo se nahrát web");
                    return false;
                }
            }
        }

        /// <summary>
        /// Captures the PC's UTC time before connecting, sets the PLC clock to the current UTC
        /// time, waits one second and reads it back. Both the set and the read are tried twice,
        /// with errors from the first try ignored. The test passes when the PLC's minute count is
        /// the same as or one more than the minute captured at the start. The node turns green
        /// before the comparison and red if the comparison fails.
        /// </summary>
        private bool SetRTC(TreeNode node) {
            DateTime datum_pc = DateTime.UtcNow;
            try {
                client.Disconnect();
            } catch { }
            try {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            } catch {
                Writelog("Připojení a přihlášení k PLC se nezdařilo!");
                ShowError("Nepodařilo se přihlásit k plc");
                node.BackColor = System.Drawing.Color.Red;
                return false;
            }
            DateTime plc_RTC_a;
            DateTime plc_RTC_p;
            try {
                plc_RTC_p = client.GetPlcUtcRtc(plcAddr);
                // This first reading is only logged; a failure to read is ignored.
                Writelog("Vyčtení RTC před nahráním RTC." + plc_RTC_p);
            } catch { }
            try { client.SetPlcUtcRtc(plcAddr, DateTime.UtcNow); } catch { }
            try {
                client.SetPlcUtcRtc(plcAddr, DateTime.UtcNow);
                Writelog("Proběhlo zapsání času." + DateTime.UtcNow.ToUniversalTime());
            } catch {
                Writelog("Nastavení času se nezdařilo!");
                ShowError("Nastavení času se nepodařilo!");
                node.BackColor = System.Drawing.Color.Red;
                return false;
            }
            System.Threading.Thread.Sleep(1000);
            try { plc_RTC_a = client.GetPlcUtcRtc(plcAddr); } catch { }
            try {
                plc_RTC_a = client.GetPlcUtcRtc(plcAddr);
                Writelog("Proběhlo vyčtení času UTC." + plc_RTC_a);
                Writelog("aktuální pc  čas UTC." + DateTime.UtcNow.ToUniversalTime());
                node.BackColor = System.Drawing.Color.LightGreen;
                Writeprotocol("RTC", "Setting", "OK");
            } catch {
                Writelog("Přečtení času se nezdařilo!");
                Writeprotocol("RTC", "Read", "ERROR");
                ShowError("Nepodařilo se vyčíst RTC.");
                node.BackColor = System.Drawing.Color.Red;
                return false;
            }

            // Integer division reduces both times to whole minutes since year one. PC 10:15:59.8
            // and PLC 10:16:01 give a difference of 1 and pass; a difference of 2, or a PLC clock
            // behind the PC, fails.
            long rozdilMinut = plc_RTC_a.Ticks / TimeSpan.TicksPerMinute - datum_pc.Ticks / TimeSpan.TicksPerMinute;
            if (rozdilMinut == 0 || rozdilMinut == 1) { }
            else {
                Writelog("Vyčtený čas neodpovídá nastavenému!");
                Writeprotocol("RTC", "Read", "ERROR");
                ShowError("Vyčtený čas neodpovídá nastavenému.");
                node.BackColor = System.Drawing.Color.Red;
                return false;
            }

            node.Checked = false;
            return true;

        }

        /// <summary>
        /// Powers the board and runs TestSerial on the COM port named by par_com2; only result code
        /// 2 counts as a pass. On failure a dialog offers a retry. FormStart.returnvalue 1 repeats
        /// the test; 2 or 3 record the error and call ShowError; any other value clears work and
        /// returns false without marking the node.
        /// </summary>
        private bool TestRS232(TreeNode node) {
            //Otestování RS
            string message = "";
            while (true) {
                RIGOL_DB832A.CH1_Set_ON();
                Writelog("Zdroj připojení");
                int returnvalue2;

                returnvalue2 = TestSerial(2, findsetting.FindValueOf("par_com2"));
                string error;
                error = "Chyba komunikace:\r\n\n";
                // Turns TestSerial's result code into operator text. Code 0 is listed here but
                // TestSerial never returns it.
                switch (returnvalue2) {
                    case 0:
                        error = error + "COM2 - netestován" + "\r\n";
                        break;
                    case 1:
                        error = error + "kabel COM2 je špatně zapojen" + "\r\n";
                        break;
                    case 2:
                        error = error + "COM2 - OK" + "\r\n";
                        break;
                    case 3:
                        error = error + "kabel COM2 je špatně zapojen" + "\r\n";
                        break;
                    case 4:
                        error = error + "kabel COM2 je špatně zapojen" + "\r\n";
                        break;
                    case 5:
                        error = error + "COM2 - nemá připojen kabel nebo NEKOMUNIKUJE" + "\r\n";
                        break;
                }

                error = error + " Otestovat Znovu ? ";
                if (returnvalue2 == 2) {
                    Writelog("Test RS232 - OK");
                    Writeprotocol("COM", "Test RS232", "OK");
                    node.BackColor = System.Drawing.Color.LightGreen;
                    node.Checked = false;
                    return true;
                }
                FormWhatDoNext form = new FormWhatDoNext("error:" + error, "Opakovat", "", "Ukončit", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Salmon, "");
                form.ShowDialog();
                switch (FormStart.returnvalue) {
                    case 1:
                        break;
                    case 2:
                    case 3:
                        if (returnvalue2 == 2)
                            message += "COM2 - ok" + "\r\n";
                        else if (returnvalue2 == 5)
                            message += "COM2 - error" + "\r\n";
                        else message += "COM2 - špatně zapojen" + "\r\n";
                        Writeprotocol("error:" + error, "message", "ERROR");
                        node.BackColor = System.Drawing.Color.Red;
                        node.Checked = false;
                        ShowError("Error: " + message);
                        return false;
                    case 4:
                        FormStart.work = "";
                        return false;
                    default:
                        FormStart.work = "";
                        return false;
                }
            }
        }
        /// <summary>
        /// Same flow as TestRS232 on the port named by par_com3, but result code 3 is the pass.
        /// Here FormStart.returnvalue 2 returns false without ShowError, 3 records the error, and
        /// any other value returns false.
        /// </summary>
        private bool TestRS485(TreeNode node) {
            //Otestování RS
            string message = "";
            while (true) {
                RIGOL_DB832A.CH1_Set_ON();
                Writelog("Zdroj připojení");
                int returnvalue3;

                returnvalue3 = TestSerial(3, findsetting.FindValueOf("par_com3"));
                string error;
                error = "Chyba komunikace:\r\n\n";
                switch (returnvalue3) {
                    case 0:
                        error = error + "COM3 - netestován" + "\r\n";
                        break;
                    case 1:
                        error = error + "kabel COM3 je špatně zapojen" + "\r\n";
                        break;
                    case 2:
                        error = error + "kabel COM3 je špatně zapojen" + "\r\n";
                        break;
                    case 3:
                        error = error + "COM3 - OK" + "\r\n";
                        break;
                    case 4:
                        error = error + "kabel COM3 je špatně zapojen" + "\r\n";
                        break;
                    case 5:
                        error = error + "COM3 - nemá připojen kabel nebo NEKOMUNIKUJE" + "\r\n";
                        break;
                }

                error = error + " Otestovat Znovu ? ";
                if (returnvalue3 == 3) {
                    Writelog("Test RS485 - OK");
                    Writeprotocol("COM", "Test RS485", "OK");
                    node.BackColor = System.Drawing.Color.LightGreen;
                    node.Checked = false;
                    return true;
                }
                FormWhatDoNext form = new FormWhatDoNext("error:" + error, "Opakovat", "", "Ukončit", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Salmon, "");
                form.ShowDialog();
                switch (FormStart.returnvalue) {
                    case 1:
                        break;
                    case 2:
                        return false;
                    case 3:
                        if (returnvalue3 == 3)
                            message += "COM3 - ok" + "\r\n";
                        else if (returnvalue3 == 5)
                            message += "COM3 - error" + "\r\n";
                        else message += "COM3 - špatně zapojen" + "\r\n";
                        Writeprotocol("error:" + error, "message", "ERROR");
                        node.BackColor = System.Drawing.Color.Red;
                        node.Checked = false;
                        ShowError("Error: " + message);
                        return false;
                    case 4:
                        return false;
                    default:
                        return false;
                }
            }
        }


        /// <summary>
        /// DataReceived handler that TestLED attaches to COM2. It runs on the serial port's event
        /// thread, waits 10 ms so the rest of the frame arrives, discards what was received and
        /// answers with the same fixed reply TestSerial sends for code 2. Exceptions, such as a
        /// port already closed, are swallowed.
        /// </summary>
        private void Testcomkontrola2(object sender, SerialDataReceivedEventArgs e) {
            try {
                SerialPort sp = (SerialPort)sender;
                Thread.Sleep(10);
                sp.ReadExisting();
                byte[] txBuffer2 = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x02, 0x39, 0x85 };
                sp.Write(txBuffer2, 0, txBuffer2.Length);

            } catch { }
        }
        /// <summary>
        /// The COM3 counterpart; it answers with the reply TestSerial sends for code 3.
        /// </summary>
        private void Testcomkontrola3(object sender, SerialDataReceivedEventArgs e) {
            try {
                SerialPort sp = (SerialPort)sender;
                Thread.Sleep(10);
                sp.ReadExisting();
                byte[] txBuffer3 = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x03, 0xF8, 0x45 };
                sp.Write(txBuffer3, 0, txBuffer3.Length);

            } catch { }
        }

        /// <summary>
        /// Opens both COM ports and attaches the automatic responders, so the board's serial
        /// traffic keeps getting answers while the operator watches the LEDs. If COM3 fails to
        /// open, COM2 is closed and the exception is rethrown out of Test. Both ports close as soon
        /// as the dialog returns. FormStart.returnvalue 1 passes; 3 disconnects the PLC and calls
        /// ShowError; 2 returns true without touching the node.
        /// </summary>
        private bool TestLED(TreeNode node) {
            //Otestování LD

            SerialPort comport2 = new SerialPort();//COM2
            if (!comport2.IsOpen) {
                comport2.PortName = findsetting.FindValueOf("par_com2");
                comport2.BaudRate = 9600;
                comport2.DataBits = 8;
                comport2.Parity = Parity.None;
                comport2.StopBits = StopBits.One;
                comport2.WriteBufferSize = 30000;
                comport2.Close();
                comport2.Open();                                            // Otevři port
                comport2.DiscardOutBuffer();                            // Smaž výstupní buffer
                comport2.DiscardInBuffer();                             // Smaž vstupní buffer
                comport2.ReadTimeout = 50;                              // Nastav time-out na vstupním bufferu
            } else {
                comport2.Close();
                comport2.Open();
            }
            // Attached after the port opens; from then on each burst of incoming data triggers a
            // reply until Close.
            comport2.DataReceived += new SerialDataReceivedEventHandler(Testcomkontrola2);

            SerialPort comport3 = new SerialPort();//COM3
            if (!comport3.IsOpen) {
                comport3.PortName = findsetting.FindValueOf("par_com3");
                comport3.BaudRate = 9600;
                comport3.DataBits = 8;
                comport3.Parity = Parity.None;
                comport3.StopBits = StopBits.One;
                comport3.WriteBufferSize = 30000;
                comport3.Close();
                try {
                    comport3.Open();                                        // Otevři port
                } catch {
                    comport2.Close();
                    throw;
                }
                comport3.DiscardOutBuffer();                            // Smaž výstupní buffer
                comport3.DiscardInBuffer();                             // Smaž vstupní buffer
                comport3.ReadTimeout = 50;                              // Nastav time-out na vstupním bufferu
            } else {
                comport3.Close();
                comport3.Open();
            }
            comport3.DataReceived += new SerialDataReceivedEventHandler(Testcomkontrola3);

            string error;
            error = "Překontroluj: svítí LED PWR + bliká RUN";
            // The extra RxD/TxD check is requested only for products whose RS485 parameter was set
            // in FindPeriferie.
            if (komunikaceRS485) {
                error = error + "\r\n" + "Bliká RxD, TxD";
            }

            FormWhatDoNext form = new FormWhatDoNext(error, "Vše OK", "", "Ukončit", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Yellow, "");
            form.ShowDialog();
            comport2.Close();
            comport3.Close();
            switch (FormStart.returnvalue) {
                case 1:
                    Writelog("Uživatel zařízení otestoval a vše je OK.");
                    Writeprotocol("LED", "Test", "OK");


                    node.BackColor = System.Drawing.Color.LightGreen;
                    node.Checked = false;
                    return true;
                case 2:
                    break;
                case 3:
                    client.Disconnect();
                    Writelog("Uživatel zjistil že je plc chybné.");
                    Writeprotocol("LED", "Test", "ERROR");
                    node.BackColor = System.Drawing.Color.Red;
                    node.Checked = false;
                    ShowError("Chyba LED");
                    return false;
                default:
                    return false;
            }
            // Reached only for return value 2; the node stays checked and uncoloured.
            return true;
        }

        /// <summary>
        /// Relies on the operator confirming the display and buttons. The mapping matches TestLED:
        /// 1 passes, 3 disconnects the PLC and records the failure, and 2 returns true without
        /// changing the node.
        /// </summary>
        private bool TestLCDBUTTON(TreeNode node) {
            //Otestování LCD/BUTTON
            FormWhatDoNext form = new FormWhatDoNext("Překontroluj: Displej svítí zobrazují se hodnoty, tlačítka reagují.", "Vše OK", "", "Ukončit", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Yellow, "");
            form.ShowDialog();
            switch (FormStart.returnvalue) {
                case 1:
                    Writelog("Uživatel zařízení otestoval a vše je OK.");
                    Writeprotocol("LCD", "Test", "OK");
                    Writeprotocol("BUT", "Test", "OK");

                    node.BackColor = System.Drawing.Color.LightGreen;
                    node.Checked = false;
                    return true;
                case 2:
                    break;
                case 3:
                    client.Disconnect();
                    Writelog("Uživatel zjistil že je plc chybné.");
                    Writeprotocol("LCD", "Test", "ERROR");

                    node.BackColor = System.Drawing.Color.Red;
                    node.Checked = false;
                    ShowError("Chyba LCD BUTTON");
                    return false;
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Waits for the board to send one of four known request frames and answers it. It opens
        /// the port at 9600 baud, 8 data bits, no parity, one stop bit, with a 12-second read
        /// timeout, and returns 5 if opening fails. Each byte is appended as two uppercase hex
        /// digits until the text contains one of the four prefixes and holds at least 16 digits (8
        /// bytes). The matching fixed reply is written and code 1 to 4 returned; a timeout gives 5.
        /// </summary>
        private int TestSerial(int port, string com) {
            int cislo = 5; // Inicializace pomocných proměných
            int nPacket;                                            // Pomocná proměná pro ukládání přečtených bytů
            string nPacketHex;                                      // Pomocná proměná pro hex kód
            SerialPort sp = new SerialPort();
            if (!sp.IsOpen) {
                try {
                    sp.PortName = com;
                    sp.BaudRate = 9600;
                    sp.DataBits = 8;
                    sp.Parity = Parity.None;
                    sp.StopBits = StopBits.One;
                    sp.WriteBufferSize = 30000;
                    sp.Close();
                    sp.Open();                                            // Otevři port
                    sp.DiscardOutBuffer();                            // Smaž výstupní buffer
                    sp.DiscardInBuffer();                             // Smaž vstupní buffer
                    sp.ReadTimeout = 12000;                             // Nastav time-out na vstupním bufferu

                    Writelog("Pripojen " + com);
                } catch { Writelog("Nepodarilo se pripojit " + com); return cislo; }
            } else {
                sp.Close();
                sp.Open();
            }

            // Drops anything already buffered so only frames sent after opening are parsed.
            string serialmessage = sp.ReadExisting();
            cislo = 5;
            string message = "";
            do {
                try {
                    // Blocks up to the 12-second ReadTimeout; the resulting TimeoutException ends
                    // the loop with code 5.
                    nPacket = sp.ReadByte();                        // Přečti vstup z portu
                    nPacketHex = string.Format("{0:X2}", nPacket);          // Převod z decimálního čísla na hex hodnotu
                    message += nPacketHex;
                } catch {
                    cislo = 5;  // Pokud do ReadByte nepřijde žádná odpověď, chyba na COM portu
                    break;
                }
            } while (!(message.IndexOf("0103000A", 0) > -1 && message.Length >= 16 //PROTOKOL
                || message.IndexOf("0103000B", 0) > -1 && message.Length >= 16 //RS485
                || message.IndexOf("0103000C", 0) > -1 && message.Length >= 16 //RS232
                || message.IndexOf("0103000D", 0) > -1 && message.Length >= 16));//PŘIPOJEN KABEL
            // These checks look only for the prefix, so a read that timed out after a prefix
            // arrived still sends that reply and returns its code. If several prefixes are
            // present, the last matching block sets the code.
            if (message.IndexOf("0103000A", 0) > -1) {
                // Odesílání odpovědi zpět do testeru
                byte[] txBuffer = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x01, 0x79, 0x84 };
                sp.Write(txBuffer, 0, txBuffer.Length);
                cislo = 1;
            }

            if (message.IndexOf("0103000B", 0) > -1) {
                // Odesílání odpovědi zpět do testeru
                byte[] txBuffer = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x02, 0x39, 0x85 }; cislo = 2;
                sp.Write(txBuffer, 0, txBuffer.Length);
                cislo = 2;
            }

            if (message.IndexOf("0103000C", 0) > -1) {
                // Odesílání odpovědi zpět do testeru
                byte[] txBuffer = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x03, 0xF8, 0x45 }; cislo = 3;
                sp.Write(txBuffer, 0, txBuffer.Length);
                cislo = 3;
            }
            if (message.IndexOf("0103000D", 0) > -1) {
                // Odesílání odpovědi zpět do testeru
                byte[] txBuffer = new byte[] { 0x01, 0x03, 0x02, 0x00, 0x04, 0xB9, 0x87 }; cislo = 4;
                sp.Write(txBuffer, 0, txBuffer.Length);
                cislo = 4;
            }
            Writelog("Odeslána odpověď: " + cislo);
            sp.Close();
            Writelog("Odpojen " + com);
            return cislo;
        }

        /// <summary>
        /// Copies the last binary from the U1 TEST_RT folder into the temp folder and sends it to
        /// the PLC's /sys/rt path after reconnecting. Every firmware row is logged first.
        /// </summary>
        private bool UploadRTtest(TreeNode node) {
            string directory2send = null;
            string source_to_upload = null;
            int Pocet_FW = FormStart.FW.GetLength(0);
            for (int cislo_FW = 0; cislo_FW < Pocet_FW; cislo_FW++) {
                Writelog("Procesor: " + FormStart.FW[cislo_FW, 0].ToString() + "         " + FormStart.FW[cislo_FW, 1].ToString() + "         " + FormStart.FW[cislo_FW, 2].ToString() + "         " + FormStart.FW[cislo_FW, 3].ToString());
                if (FormStart.FW[cislo_FW, 0].Equals("U1")) {
                    directory2send = FormStart.FW[cislo_FW, 2] + "TEST_RT\\";
                    Writelog("Nahrát testovací RT z: " + directory2send);
                } else Writelog("....");
            }
            try {
                string[] files = Directory.GetFiles(directory2send, "*.bin", SearchOption.TopDirectoryOnly);
                string filename = Path.GetFileName(files[files.Length - 1]);//načtení jména souboru
                TestFW = directory2send + filename;
                source_to_upload = @"C:\Pracovni\AT\Tempfiles\" + filename;
                File.Copy(TestFW, source_to_upload, true);
                Writelog("RT nakopírován do TempFiles:" + source_to_upload);
            } catch {
                ShowError("Nebyl nalezen: " + directory2send);
            }
            try {
                client.Disconnect();
            } catch { }
            try {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            } catch {
                Writelog("Připojení a přihlášení plc selhalo.");
                ShowError("Vyčtený čas neodpovídá nastavenému.");
                node.BackColor = System.Drawing.Color.Red;
                node.Checked = false;
                ShowError("selhalo připojení k plc");
                return false;
            }
            using (FileStream fs = new FileStream(source_to_upload, FileMode.Open)) {
                Writelog("nahrávání testovacího RT");
                client.SendData(plcAddr, fs, @"/sys/rt", (uint)fs.Length, DateTime.UtcNow, CancellationToken.None);
            }
            node.BackColor = System.Drawing.Color.LightGreen;
            node.Checked = false;
            return true;
        }

        /// <summary>
        /// Asks the server to release the PLC board for programming under the current user. It goes
        /// on only when the reply's status line contains "OK". For the first U1 row it records the
        /// firmware id and file, copies the newest-named RT binary to the temp folder, reconnects
        /// and sends it to /sys/rt, then waits two seconds. A refused release or a failed reconnect
        /// leaves nahrano false, and the node is marked failed through ShowError.
        /// </summary>
        private void UploadRT(TreeNode node) {
            string[] uvolneni = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Uvolnit DPS k programování");
            bool nahrano = false;
            if (uvolneni[0].Contains("OK") & uvolneni[0] != null) {
                Writelog("DPS uvolněna k programování.");
                int Pocet_FW = FormStart.FW.GetLength(0);
                for (int cislo_FW = 0; cislo_FW < Pocet_FW; cislo_FW++) {
                    if (FormStart.FW[cislo_FW, 0].Equals("U1")) {
                        uploadedFW = uploadedFW + FormStart.FW[cislo_FW, 3] + ",";
                        string[] files = Directory.GetFiles(FormStart.FW[cislo_FW, 2] + "/RT/", "*.bin");
                        // Sorting is by characters, not numeric value, so "rt_9.bin" sorts after
                        // "rt_10.bin" and would be the one chosen.
                        Array.Sort(files, StringComparer.InvariantCulture);
                        Writelog("Nalezen RT v: " + files[files.Length - 1].ToString());
                        // Kept for the label text and for the firmware id that Evidence sends.
                        FW = files[files.Length - 1].ToString();
                        uploadedFWID = FormStart.FW[cislo_FW, 3];
                        uploadedFWfile = FW;
                        Writeprotocol("RT FW", "Nalezen RT v: " + files[files.Length - 1].ToString(), "OK");
                        File.Copy(files[files.Length - 1], (@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(files[files.Length - 1])), true);
                        String source_to_upload = @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(files[files.Length - 1]);
                        Writelog("RT nakopírován do TempFiles:" + source_to_upload);
                        System.Threading.Thread.Sleep(1000);
                        try {
                            client.Disconnect();
                        } catch { }
                        try {
                            client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                            client.Login(plcAddr, "admin", "rw", "", 10);
                            Writelog("Proběhlo připojení a přihlášení plc.");
                        } catch {
                            Writelog("Připojení a přihlášení plc selhalo.");
                            node.BackColor = System.Drawing.Color.Red;
                            node.Checked = false;
                            // Leaves the loop with nahrano still false, so the failure branch
                            // below runs.
                            break;
                        }
                        using (FileStream fs = new FileStream(source_to_upload, FileMode.Open)) {
                            client.SendData(plcAddr, fs, @"/sys/rt", (uint)fs.Length, DateTime.UtcNow, CancellationToken.None);
                            Thread.Sleep(2000);
                        }
                        nahrano = true;
                        // Only the first U1 row is uploaded.
                        break;
                    }
                }
            } else {
                // The operator sees both a message box and the ShowError dialog with the server's
                // status line.
                MessageBox.Show("Desku nebylo možné uvolnit k programování!" + "\r\n" + uvolneni[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                node.BackColor = System.Drawing.Color.Red;
                node.Checked = false;
                ShowError("Desku nebylo možné uvolnit k programování!" + "\r\n" + uvolneni[0]);
            }
            if (!nahrano) {
                ShowError("Nebylo možné nahrát RT!");
                node.BackColor = System.Drawing.Color.Red;
                node.Checked = false;
                return;
            }

            Writelog("Proběhlo nahrání RT");
            node.BackColor = System.Drawing.Color.LightGreen;
            node.Checked = false;
        }
        /// <summary>
        /// Runs for every board, passed or failed. It reconnects, logs in and resets the PLC to
        /// factory defaults, then waits eight seconds. A connect or reset failure goes through
        /// ShowError, which has no effect when an earlier step already failed.
        /// </summary>
        private bool FinalSetting() {
            try {
                client.Disconnect();
            } catch { }
            try {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false));
                client.Login(plcAddr, "admin", "rw", "", 10);
                Writelog("Proběhlo připojení a přihlášení plc.");
            } catch {
                Writelog("Nepodařilo se připojit a přihlásit plc.");
                ShowError("Nepodařilo se připojit k plc");
                return false;
            }


            try {
                client.ResetToFactoryDefaults(plcAddr);
                Thread.Sleep(8000);
                Writelog("Proběhla funkce ResetToFactoryDefaults.");
            } catch {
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
        /// Waits 25 seconds for the board's web server to come up, then fetches /a/index.html from
        /// the host set as BoardIP, accepting gzip or deflate. The page passes only if all four
        /// marker strings occur after position 0, so a page that starts with one of them fails. Any
        /// network or HTTP error counts as a failed upload.
        /// </summary>
        private bool ReadWEB(TreeNode node) {
            Thread.Sleep(25000);
            var httpWebRequest = (HttpWebRequest)WebRequest.Create("http://" + findsetting.FindValueOf("BoardIP") + "/a/index.html");
            httpWebRequest.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip,deflate");
            httpWebRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            String function = "";
            try {
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (StreamReader sr = new StreamReader(httpWebResponse.GetResponseStream())) {
                    function = sr.ReadToEnd();
                }
            } catch {
                Writeprotocol("WEB", "Test", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                node.Checked = false;
                ShowError("Nepodařilo se nahrát web");
                return false;
            }
            if (function.IndexOf("loginTemplate.html", 0) > 0 && function.IndexOf("User name:", 0) > 0 && function.IndexOf("Password:", 0) > 0 && function.IndexOf("RcWareAdminGenerator", 0) > 0) {
                Writelog("Webové stránky jsou nahrány správně.");
                Writeprotocol("WEB", "Test", "OK");
                node.BackColor = System.Drawing.Color.LightGreen;
                node.Checked = false;
                return true;
            } else {
                Writeprotocol("Check web page", "otestováno", "ERROR");
                node.BackColor = System.Drawing.Color.Red;
                node.Checked = false;
                ShowError("Chybne nahraný web");
                return false;
            }
        }
        /// <summary>
        /// Uploads protocol and log under both serial codes together with the error flag. It then
        /// switches the supply off, releases the instrument and empties the temp folder, including
        /// subfolders. On success it shows OK and the "what next" dialog whose result Start reads.
        /// On failure it shows ERROR and mails the log, skipping that dialog, so Start sees the
        /// return value of the last earlier dialog. Exceptions are shown in a message box and still
        /// return true.
        /// </summary>
        private bool EndTest() {
            try {
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "log", TbLog.Text, error);
                RIGOL_DB832A.CH1_Set_OFF();
                TbLog.AppendText(DateTime.Now + ": Power source OFF \r\n");
                Thread.Sleep(1000);
                // The supply is switched off before it is released.
                RIGOL_DB832A.Unlock();
                var di = new DirectoryInfo(@"C:\Pracovni\AT\Tempfiles");
                foreach (var file in di.GetFiles()) {
                    file.Delete();
                }
                foreach (var dir in di.GetDirectories()) {
                    dir.Delete(true);
                }

                if (error == false) {
                    BtInfo.BackColor = Color.Green;
                    BtInfo.Text = "OK";
                    BtInfo.Visible = true;
                } else {
                    BtInfo.BackColor = Color.Red;
                    BtInfo.Text = "ERROR";
                    BtInfo.Visible = true;
                    // Has no effect here, because this branch runs only when error is already
                    // true.
                    ShowError("Chyba testu");
                    email.SEND(this.Name, TbLog.Text);
                    return false;
                }
                TbLog.AppendText(DateTime.Now + ": Remove board... \r\n");

                //konec test
                FormWhatDoNext form = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                form.ShowDialog();
                return true;
            } catch (System.InvalidCastException) {
                MessageBox.Show("Resource selected must be a message-based session");
                return true;
            } catch (Exception exp) {
                MessageBox.Show(exp.Message);
                return true;
            }
        }

        private delegate void BarCodeEnd();
        //Vytištění štítku
        private void CreateLabel(string idvyrobku) {
            PrintLabelviamng vyrobek = new PrintLabelviamng();
            // Prints a label only when the shared reply buffer's status line reads "OK;" plus the
            // main board serial, which depends on the last server call that filled it. The
            // firmware path in the label has two fixed folder prefixes removed.
            if (error == false) {
                Writelog("Seznam nahraných FW: " + uploadedFWID);
                if (datafromserver[0] == ("OK;" + DPSmainserialnumber)) {
                    Writeprotocol("AUT", "Tested, registrated", "OK");

                    DialogResult dialogResult = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována." + "\r\n" + " Chcete vytisknout označovací štítek?" + "\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                    if (dialogResult == DialogResult.Yes) {
                        string priloha    = "Otestovano na: " + FormStart.kazetaNAME;
                        string PN         = "PN: " + FormStart.moduleID + " ADR: " + DPSADDRESS;
                        string Hodnota    = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FW.Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
                        string Username   = FormStart.uzivatelJmeno;
                        string Date       = System.DateTime.Now.ToString();
                        string PackPoNo   = DPSmainserialnumber;
                        string StartSN    = DPSmainserialnumber;
                        string Result     = "TESTED";
                        string Quantity   = "1";
                        string PrinterName = FormStart.printerNAME; 

                        vyrobek.Print(priloha, PN, Hodnota, Username, Date, PackPoNo, StartSN, Result, Quantity, PrinterName);
                        printlabel = true;
                    }
                } else {
                    MessageBox.Show("Chyba při přiřazení FW k DPS!" + "\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    Writeprotocol("AUT", "Tested, registrated", "ERROR");
                }
            }
        }

        //Evidence v databazi
        private void Evidence(string idvyrobku) {
            // Registers the PLC board with the server: order item, addressing id, fixture id from
            // the settings, user and uploaded firmware id. The server must answer exactly "OK;"
            // plus the PLC serial, for example "OK;000123" for serial "000123". A label is then
            // offered; choosing 3 prints it, and any other value turns printlabel off for later
            // boards in this window.
            if (error == false) {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + uploadedFWID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (datafromserver[0] == "OK;"+DPSplcserialnumber)
                {
                    Writeprotocol("AUT", "Tested, registrated", "OK");
                    if (printlabel) {
                        FormWhatDoNext form = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        form.ShowDialog();
                        switch (FormStart.returnvalue) {
                            case 1:
                                printlabel = false;
                                break;
                            case 3:
                                string priloha  = "Otestovano na: " + FormStart.kazetaNAME;
                                string PN       = "PN: " + FormStart.moduleID;
                                string Hodnota  = DPSname + "  SN: " + DPSmainserialnumber;
                                string Username = FormStart.uzivatelJmeno;
                                string Date     = System.DateTime.Now.ToString();
                                string PackPoNo = DPSmainserialnumber;
                                string StartSN  = DPSmainserialnumber;
                                string Result   = "TESTED";
                                string Quantity = "1";
                                string PrinterName = FormStart.printerNAME;

                                PrintLabelviamng vyrobek = new PrintLabelviamng();
                                vyrobek.Print(priloha, PN, Hodnota, Username, Date, PackPoNo, StartSN, Result, Quantity, PrinterName); printlabel = true;
                                break;

                            default:
                                printlabel = false;
                                break;
                        }
                    }
                } else {
                    MessageBox.Show("Chyba při přiřazení FW k DPS!" + "\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    Writeprotocol("AUT", "Tested, registered", "ERROR");
                }
            }
        }

        /// <summary>
        /// Fetches the board's record and takes field 7 of the eight-field row up to the first '~'.
        /// It returns that piece lowercased when it is exactly 12 characters, so "0A1B2C3D4E5F~x"
        /// gives "0a1b2c3d4e5f". In every other case it logs the reason, calls ShowError and
        /// returns a dashed placeholder text that no discovered serial can contain.
        /// </summary>
        private string vycti_mac_ze_systemu(string SNdeskaSmac) {
            string mac_rozdelena = "  -------------------- mac adresa nevyctena ze systemu  ------------------ ";

            // Stažení informací o DPS obsahující mac adresu

            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SNdeskaSmac, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[1].Split(';');
            if (rozdelenaradka.Length == 8) {//musi byt 
                if (rozdelenaradka[7] != "") {
                    string[] macForFile = rozdelenaradka[7].Split('~');
                    mac_rozdelena = macForFile[0];
                    Writelog("DPS: " + SNdeskaSmac + " Obsahuje MAC adresu: " + mac_rozdelena);
                    if (mac_rozdelena.Length == 12) return (mac_rozdelena.ToLower()); else Writelog("DPS: " + SNdeskaSmac + " obsahuje mac adresu ve špatném formátu( " + mac_rozdelena.ToLower() + " ) !!!!!");
                } else Writelog("DPS: " + SNdeskaSmac + " nemá přiřazenou mac !!!!!");
            } else Writelog("DPS: " + SNdeskaSmac + " - chybně vyčtený data!!!!!");
            ShowError("mac adresa nevyctena ze systemu:");
            return ("---------------------- mac adresa nevyctena ze systemu  -------------------");
        }

        /// <summary>
        /// Logs out and disconnects (a failure there goes through ShowError and fails the board).
        /// It then switches channel 1 off, clears the PC's ARP cache, waits three seconds, switches
        /// back on and waits one second. Clearing the cache makes the PC look up the board's
        /// hardware address again, which matters after SetMAC changes it. The arp process is
        /// started without waiting for it to finish. Always returns true.
        /// </summary>
        private bool PowerRestart() {
            //Power Restart
            try {
                client.Logout(plcAddr);
                Writelog("PLC odhlášení.");
                client.Disconnect();
                Writelog("PLC odpojení.");
            } catch {
                Writelog("Nepodařilo se odhlásit.");
                ShowError("Nebylo možné se připojit!");
            }
            RIGOL_DB832A.CH1_Set_OFF();
            Writelog("Zdroj odpojení.");
            Process Proc = new Process();
            ProcessStartInfo StartInfo = new ProcessStartInfo();
            StartInfo.WindowStyle = ProcessWindowStyle.Normal;
            StartInfo.FileName = "cmd.exe";
            StartInfo.Arguments = "/C arp -d";
            Proc.StartInfo = StartInfo;
            Proc.Start();
            Proc.Dispose();
            Writelog("Vyčištění arp tabulky.");
            System.Threading.Thread.Sleep(3000);
            RIGOL_DB832A.CH1_Set_ON();
            Writelog("Zdroj připojení");
            System.Threading.Thread.Sleep(1000);
            return (true);
        }

        /// <summary>
        /// Acts only on the first failure of a board; later calls return at once because error is
        /// already true. It offers an error label, then appends the message to the protocol,
        /// unchecks every tree node so Test skips the remaining steps, and sets error.
        /// </summary>
        private void ShowError(string chyba) {
            if (error == false) {
                FormWhatDoNext formw = new FormWhatDoNext(chyba + "\r\n" + "Chcete vytisknout označovací štítek?" + "\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                formw.ShowDialog();

                switch (FormStart.returnvalue) {
                    case 1:
                        // Padding to 130 characters makes both Substring calls valid. A
                        // 20-character message gives line two as those 20 characters plus 40
                        // spaces and line three as 70 spaces. Beyond 130 characters, everything
                        // after position 129 is dropped.
                        chyba = chyba.PadRight(130, ' ');
                        string text1 = "ERROR: ";
                        string text2 = chyba.Substring(0, 60);
                        string text3 = chyba.Substring(60, 70);

                        string Username = FormStart.uzivatelJmeno;
                        string Date = System.DateTime.Now.ToString();
                        string PackPoNo = DPSmainserialnumber;
                        string StartSN = DPSmainserialnumber;
                        string Result = "ERROR";
                        string Quantity = "1";
                        string PrinterName = FormStart.printerNAME;

                        PrintLabelviamng script = new PrintLabelviamng();
                        script.Print(text1, text2, text3, Username, Date, PackPoNo, StartSN, Result, Quantity, PrinterName);
                        break;
                    case 3:
                        break;
                }
                TbProtokol.AppendText(DateTime.Now + " ERROR: " + chyba + "\r\n");
                foreach (TreeNode node in treeView1.Nodes) {
                    node.Checked = false;
                }
                error = true;
            }
        }

        //--------------------------------------------------
        //-------------------- MODBUS ----------------------
        private void ModbusReadFunction(byte address, ushort register) {
            // Register numbers are 1-based and the request is 0-based, so register 24 is read at
            // offset 23. The value lands in values[0].
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            if (MODBUS.readerror) {
                TbLog.AppendText(DateTime.Now + ": MODBUS READ ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + " \r\n");
            }
        }

        /// <summary>
        /// Read-modify-write of one register: the mask bits are cleared, then setvalue is ORed in.
        /// Value 0x1234 with mask 0x00FF and setvalue 0x0056 becomes 0x1256. Bits of setvalue
        /// outside the mask are set too. A failed read is logged, but the write still sends
        /// whatever values[0] holds.
        /// </summary>
        private void ModbusMaskWriteFunction(byte address, ushort register, ushort mask, ushort setvalue) {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            values[0] &= (ushort)(~mask);
            values[0] |= setvalue;
            if (MODBUS.readerror) {
                TbLog.AppendText(DateTime.Now + ": MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " \r\n");
            }
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            if (MODBUS.writeerror) {
                TbLog.AppendText(DateTime.Now + ": MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " \r\n");
            }
        }

        //Vlastní funkce na MODBUS
        private void ReadSettings() {
            // With the full mask both registers end up as zero whatever they held before.
            ModbusMaskWriteFunction(2, 24, 0xffff, 0x0000);
            ModbusMaskWriteFunction(2, 25, 0xffff, 0x0000);
        }

        /// <summary>
        /// Connects to the supply and checks that its identity string contains the expected model.
        /// On a match it switches channel 1 off and presets 1 A and 24 V for the later power tests.
        /// On no match it only logs and shows a message, and the cycle continues.
        /// </summary>
        private void StartTestRigol() {

            RIGOL_DB832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")), ShowError);
            System.Threading.Thread.Sleep(100);
            string stringIDN;
            RIGOL_DB832A.GetIDN(out stringIDN);
            if (stringIDN.Contains("RIGOL TECHNOLOGIES,DP832A")) {
                Writelog("Power source RigolDP832 connected.");
                RIGOL_DB832A.CH1_Set_OFF();
                RIGOL_DB832A.CH1_SetCurrent(1.0);
                RIGOL_DB832A.CH1_SetVoltage(24);

            } else {
                TbLog.AppendText(DateTime.Now + ": Power source RigolDP832 not connected!\r\n");
                MessageBox.Show("Power source RigolDP832 not connected!\r\n");
            }
        }


        private void OpenPictures(object sender, EventArgs e) {

            var picbox = sender as PictureBox;
            // Opens the picture's file with the shell's default program; senders that are not
            // picture boxes are ignored.
            if (picbox != null) Process.Start(picbox.ImageLocation);
        }

        /// <summary>
        /// Simple waiter to wait for any state
        /// </summary>
        /// <param name="client">Communication client.</param>
        /// <param name="plcAddr">PLC Address.</param>
        /// <param name="stateToWaitFor">State to wait for.</param>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor) {
            // Polls the PLC statistics every 500 ms until the evaluator state equals the target.
            // There is no limit on the number of polls, and an exception from GetPlcStatistics
            // ends the wait by propagating to the caller.
            PlcStatistics stats;
            do {
                client.GetPlcStatistics(plcAddr, out stats);
                var state = Convert.ToString(stats.EvalState);
                Thread.Sleep(500);
            }
            while (stats.EvalState != stateToWaitFor);
        }


        /// <summary>
        /// Same polling loop, ending when either of the two states is reported.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2) {
            PlcStatistics stats;
            do {
                client.GetPlcStatistics(plcAddr, out stats);
                var state = Convert.ToString(stats.EvalState);
                Thread.Sleep(500);
            }
            while (stats.EvalState != stateToWaitFor && stats.EvalState != stateToWaitFor2);
        }

        /// <summary>
        /// DoEvents and the refresh calls let the log repaint during long blocking steps. The
        /// timestamp uses the current culture's default format.
        /// </summary>
        private void Writelog(string message) {
            this.TbLog.Refresh();
            TbLog.AppendText(DateTime.Now + ": " + message + "\r\n");
            Application.DoEvents();

            this.TbLog.Refresh();
        }

        /// <summary>
        /// Pads "function: message" with spaces to 70 characters so the status column lines up.
        /// "PWR: Min power (24V DC): 1.8W" gets spaces up to column 70 before "|OK|", and text of
        /// 70 or more characters gets no padding.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status) {
            this.TbLog.Refresh();
            string fce_message = fce + ": " + message;
            int value = 70 - fce_message.Length;
            string Novy = fce_message;
            for (int i = 0; i < value; i++) {
                Novy = Novy + " ";
            }

            TbProtokol.AppendText(DateTime.Now + " " + Novy + "|" + Status + "|" + "\r\n");
            Application.DoEvents();
        }

        //Kontrola vhodnosti databoard
        private bool Vhodnadeska(string idvyrobku, string DPSSerialNumber) {
            //idvyrobku      napr.: 3531
            //DPSSerialNumber napr.: 000001
            try {
                string[] komponenty = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                komponenty[0] = "";// Delete 0
                string[] fw_d = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                fw_d[0] = "";// Delete 0
                string[] rdp_a = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSSerialNumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                rdp_a[0] = "";// Delete 0

                foreach (string radka in komponenty) {
                    if (radka != "") {
                        if ((radka.Split(';')[0]) == rdp_a[1].Split(';')[1]) {//není vždycky stejně řazena tabulka musí se vše porovnat
                            Writelog("DPS: " + DPSSerialNumber + " je vhodná pro tento výrobek.");
                            return true;
                        }
                    }
                }
                foreach (string radka in komponenty) {
                    if (radka != "") {
                        if ((radka.Split(';')[1]) == fw_d[1].Split(';')[6]) {
                            MessageBox.Show("Musí být použita deska: " + fw_d[1].Split(';')[6]);
                        }

                    }
                }
                return false;
            } catch {
                return false;
            }
        }

        //Find periferie
        private void FindPeriferie(string idvyrobku) {
            //Zaškrtnutí všech checkboxů
            foreach (TreeNode node in treeView1.Nodes) {
                node.Checked = true;
                node.BackColor = System.Drawing.Color.LightGray; ;
            }
            treeView1.SelectedNode = null;
            treeView1.Refresh();
            //Načtení param_vyrobku
            //RS232
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=" + "74", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Počet RS232 - parametr 74: " + datafromserver[0]);
            if (datafromserver[0].Contains("1") | datafromserver[0].Contains("2")) treeView1.Nodes[6].Checked = true;
            else treeView1.Nodes[6].Checked = false;

            //RS485
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=" + "75", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Počet RS485 - parametr 75: " + datafromserver[0]);
            if (datafromserver[0].Contains("1") | datafromserver[0].Contains("2")) {
                treeView1.Nodes[7].Checked = true;
                komunikaceRS485 = true;
            } else {
                treeView1.Nodes[7].Checked = false;
                komunikaceRS485 = false;
            }

            //LCD
            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=" + "29", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("LCD - parametr 29: " + datafromserver[0]);
            if (datafromserver[0].Contains("bez ovladače")) treeView1.Nodes[8].Checked = false;
            else treeView1.Nodes[8].Checked = true;
        }

        //MAC 
        private static List<IPAddress> GetLocalAddresses() {
            // Collects the IPv4 unicast addresses of every interface that is up, loopback
            // included, for per-interface discovery in ReadMAC.
            List<IPAddress> addresses = new List<IPAddress>();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces()) {
                if (ni.OperationalStatus == OperationalStatus.Up) {
                    foreach (UnicastIPAddressInformation uip in ni.GetIPProperties().UnicastAddresses) {
                        if (uip.Address.AddressFamily == AddressFamily.InterNetwork)
                            addresses.Add(uip.Address);
                    }
                }
            }
            return addresses;
        }

        /// <summary>
        /// Returns an in-memory copy of the file, positioned at 0. With compression on, the file is
        /// gzipped into m. The flag named failed being true means the gzip bytes are sent: the file
        /// is not credentials.cfg, compression made it smaller and the ".gz" name passes
        /// ValidateFileName. For example, a 10,000-byte "/d/web/app.js" that compresses to 3,000
        /// bytes is sent as "/d/web/app.js.gz". In every other case the plain file is copied.
        /// </summary>
        private static MemoryStream CreateStreamToSend(FileStream fs, bool doCompression, ref string sRemoteName) {
            using (var m = new MemoryStream((int)fs.Length)) {
                if (doCompression) {
                    // leaveOpen is true so m survives the disposal that flushes the gzip data into
                    // it.
                    using (var gz = new GZipStream(m, CompressionMode.Compress, true)) {
                        fs.CopyTo(gz);
                    }
                }
                bool failed = doCompression && !fs.Name.EndsWith("credentials.cfg") && fs.Length > m.Length;
                if (failed) {
                    var newName = sRemoteName + ".gz";
                    if (ValidateFileName(newName))
                        sRemoteName = newName;
                    else
                        failed = false;
                }
                MemoryStream ms;
                if (!failed) {
                    ms = new MemoryStream((int)fs.Length);
                    // Rewinds the file because the compression copy may have read it to the end.
                    fs.Position = 0;
                    fs.CopyTo(ms);
                } else // it is GZipped
                  {
                    ms = new MemoryStream((int)m.Length);
                    m.Position = 0;
                    m.CopyTo(ms);
                }
                ms.Position = 0;
                return ms;
            }
        }
        /// <summary>
        /// Accepts only names under /d/web/ whose length without the leading "/d/" is below 31, so
        /// at most 33 characters. "/d/web/app.js.gz" has 16 characters, leaving 13, and passes; a
        /// 34-character name leaves 31 and fails.
        /// </summary>
        private static bool ValidateFileName(string name) {
            if (name.StartsWith(@"/d/web/")) {
                return name.Length - "/d/".Length < 31;
            }
            return false;
        }

        //dle obrázků otevře obrázek, kde je zobrazeno jak zapojit zařízení
        private void Zapojeni() {
            // The product id must parse as a 16-bit integer, otherwise Convert throws. Integer
            // division groups pictures by thousand: id 3531 gives folder 3000.
            int ModuleIDint = Convert.ToInt16(FormStart.moduleID);
            int PathID = (ModuleIDint / 1000) * 1000;

            string cestaProObrazek = @"L:\WORK-Elektro\ISO\VYROBKY\" + PathID + "\\PN" + FormStart.moduleID + @"\automat\vefixture.jpg";
            Writelog(cestaProObrazek);
            // A missing picture only raises a warning; the wiring dialog still opens with the
            // path.
            if (!File.Exists(cestaProObrazek))
                MessageBox.Show("Nebyl nalezen obrázek:" + "\r\n" + cestaProObrazek, "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
            FormWhatDoNext form = new FormWhatDoNext("Zapojte dle obrázku ", "Zapojeno", "", "", "", Color.LightGreen, Color.Salmon, Color.Salmon, Color.LightGray, Color.LightGray, cestaProObrazek);
            form.ShowDialog();
        }
    }
}
