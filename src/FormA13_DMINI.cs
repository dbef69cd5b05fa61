/*
 * Runs one board at a time through a fixed production sequence. Start loops: it reads two board
 * serials from QR dialogs, waits on a fixture register over Modbus, then calls Test, which runs
 * each checked tree node in order and ends with EndTest and CreateLabel. Fixture switching goes
 * through read-modify-write of Modbus registers. The bench supply powers and measures the board
 * and gives calibration voltages. The board's PLC is driven over the TCP client. The fields hold
 * the shared state. The first failure goes through ShowError, which unchecks every node, so Test
 * skips all later steps.
 */
using ESG.Drivers.SscpClient;
using ESG.Drivers.SscpParser;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace AutoTester3
{
    public partial class FormA13_DMINI : Form
    {
        /// <summary>
        /// Single PLC client shared by every step. Most steps reconnect and log in again before
        /// use, because resetnapajeni and uploadProject leave it disconnected.
        /// </summary>
        SharkTcpClient client = new SharkTcpClient(508, TimeSpan.FromSeconds(120), TimeSpan.FromSeconds(120), ProtocolParser.ChecksumType.Unsigned8BitSum);
        FindSettings findsetting = new FindSettings();
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Bench supply. Channel 1 feeds the board at 24 V; channel 2 gives the voltages used by
        /// the analog calibrations.
        /// </summary>
        RIGOL.RIGOL_DP8xx RIGOL_DB832A = new RIGOL.RIGOL_DP8xx();

        /// <summary>
        /// Settle time in milliseconds, waited after each change of calibration source or relay
        /// before the PLC is told to calibrate or read.
        /// </summary>
        private int pauza_po_zmene_hodnoty = 8000;
        /// <summary>
        /// Last analog readings, as 16-bit counts. Voltage is in millivolts and current is a
        /// thousandth of the logged mA value. Resistances are in tenths of an ohm, so 8000 means
        /// 800.0 ohm.
        /// </summary>
        private float AI_read1_V, AI_read1_I, AI_read1_1600, AI_read1_5000, AI_read2_1000, AI_read3_1000, AI_read4_1000;
        /// <summary>
        /// Tolerances in the units printed to the log. Each check scales them to counts: voltage
        /// and current by 1000, resistances by 10. For example, 0.01 V becomes ±10 counts around
        /// 5000.
        /// </summary>
        private float odchylka_proud = 0.05F;
        private float odchylka_napětí = 0.01F;
        private float odchylka_1600 = 1.5F;
        private float odchylka_5000 = 1.5F;
        private float odchylka_1000 = 2.5F;
        /// <summary>
        /// Return values of the two file-system formats in FormatFileSystem, stored for later
        /// reading.
        /// </summary>
        private bool FormatFileSystem_system = false;
        private bool FormatFileSystem_user = false;
        /// <summary>
        /// Modbus master on the fixture port. It is opened in the constructor and closed when the
        /// form closes; testKomunikace closes and reopens it around the serial test.
        /// </summary>
        Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// One-register buffer shared by ModbusReadFunction and ModbusMaskWriteFunction. Callers
        /// read values[0] right after a read call, and any later Modbus call overwrites it.
        /// </summary>
        ushort[] values = new ushort[1];
        /// <summary>
        /// Result code of testcom: 1 means the expected frame came in, 2 to 4 mean another frame
        /// pattern, 5 means nothing matched or the read timed out, and 0 means not tested.
        /// </summary>
        int com1 = 0;
        /// <summary>
        /// Set by ShowError on the first failure of a cycle and cleared at the start of Test.
        /// EndTest and CreateLabel branch on it.
        /// </summary>
        bool error;
        /// <summary>
        /// Largest allowed analog-output deviation, in the same counts as the Modbus readback.
        /// TestAO passes only when the deviation is below this value.
        /// </summary>
        int AO_mistake = 150;
        /// <summary>
        /// Reply buffer of the last PLC driver command. Analog reads take the first two bytes as a
        /// big-endian value.
        /// </summary>
        byte[] result;
        /// <summary>
        /// Power reported by the bench supply in MinPowerTest, in watts.
        /// </summary>
        double minpower = 0;
        /// <summary>
        /// Main-board serial from the first QR dialog. It is used for server records, protocol
        /// upload and the label.
        /// </summary>
        string DPSmainserialnumber;
        /// <summary>
        /// Processor-board serial from the second QR dialog. It is used for MAC and runtime records
        /// and for protocol upload.
        /// </summary>
        string DPSplcserialnumber;
        /// <summary>
        /// Sent as the addressing id in every firmware-registration request.
        /// </summary>
        string ADDRESSID = "0";
        /// <summary>
        /// Comma-separated firmware ids appended by UploadChip after each successful upload, such
        /// as "12,15,". CreateLabel drops the trailing comma.
        /// </summary>
        string uploadedFW;
        /// <summary>
        /// Path of the last firmware file UploadSILAB uploaded with success; used for the label
        /// text.
        /// </summary>
        string uploadedFWfile;
        /// <summary>
        /// Scratch arrays for server replies, split into lines and then into ';' fields. Many
        /// methods overwrite them, so no value lasts across calls.
        /// </summary>
        string[] datafromserver;
        string[] rozdelenaradka;
        /// <summary>
        /// Lasts for the life of the form. Once the operator declines a label in CreateLabel, it
        /// stays false and the print dialog is no longer offered.
        /// </summary>
        bool printlabel = true;
        byte plcAddr = 1; // PLC addres, must be known first
        /// <summary>
        /// The Modbus port must be open before Load starts the test loop, because almost every step
        /// switches the fixture through it.
        /// </summary>
        public FormA13_DMINI()
        {
            InitializeComponent();
            // Port name and baud rate come from the settings store. The frame is fixed at 8 data
            // bits, no parity and one stop bit; testKomunikace reopens the port with the same
            // values.
            MODBUS.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One);
        }
        /// <summary>
        /// Start does not return until the operator ends the loop, so this Load handler runs the
        /// whole station session. The UI stays responsive only through the DoEvents calls inside
        /// the steps.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }
        private delegate void BarCodeEnd();
        /// <summary>
        /// Raised when a barcode dialog closes. It marshals BarCodeReadEnd onto the form's UI
        /// thread through Invoke, so the text boxes are updated safely.
        /// </summary>
        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }
        /// <summary>
        /// Releases the fixture Modbus port opened in the constructor.
        /// </summary>
        private void FormMCIOII_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUS.Close();
        }
        /// <summary>
        /// Starts a script from a fixed tool directory through cmd START and does not wait for it.
        /// The redirected streams are never read.
        /// </summary>
        private void BtUploadDriver_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process p3 = new System.Diagnostics.Process();
            p3.StartInfo.FileName = "CMD.exe";
            p3.StartInfo.Arguments = @"/c START bootlpcxpresso hid";
            p3.StartInfo.UseShellExecute = false;
            p3.StartInfo.RedirectStandardOutput = true;
            p3.StartInfo.RedirectStandardInput = true;
            p3.StartInfo.ErrorDialog = false;
            p3.StartInfo.CreateNoWindow = true;
            p3.StartInfo.RedirectStandardError = true;
            p3.StartInfo.WorkingDirectory = @"C:/nxp/LPCXpresso_6.0.2_151/lpcxpresso/bin/Scripts/";
            p3.Start();
        }
        /// <summary>
        /// Takes the scanned barcode from FormStart and puts a header in front of the protocol
        /// text. It then saves the protocol to a per-serial file under the save folder at
        /// FormStart.SAVEDATA[21], newest record first. A null or empty barcode does nothing.
        /// </summary>
        private void BarCodeReadEnd()
        {
            if (FormStart.barcode != "" && FormStart.barcode != null)
            {
                // Only 6-character codes are accepted. Anything else opens a new 6-character
                // barcode dialog whose close event calls this method again, so scanning repeats
                // until the length fits.
                if (FormStart.barcode.Length == 6)
                {
                    Writelog("Serial number: " + FormStart.barcode.ToString());
                    // Keeps the current protocol so the module, serial and date lines end up above
                    // it.
                    string txt = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tMXIO  " + "\r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(txt);
                    try
                    {
                        String path = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StringBuilder sb = new StringBuilder();
                        // Reads the old file so the new protocol and a separator line come before
                        // the earlier records; the whole file is then rewritten.
                        using (StreamReader sr = new StreamReader(path))
                        {
                            sb.AppendLine(TbProtokol.Text);
                            sb.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = " + "\r\n");
                            sb.Append(sr.ReadToEnd());
                            sr.Close();
                        }
                        using (StreamWriter outputFile = new StreamWriter(path))
                        {
                            outputFile.Write(sb.ToString());
                        }
                    }
                    catch
                    {
                        // Reached when the file cannot be read, for example when no file exists
                        // yet for this serial. A new file is then created that holds only the
                        // current protocol.
                        string path1 = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        System.IO.StreamWriter sw = new System.IO.StreamWriter(path1);
                        sw.WriteLine(TbProtokol.Text);
                        sw.Close();
                    }
                }
                else
                {
                    string message = "Rescan barcode! ";
                    string title = "Rescan barcode!";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result = MessageBox.Show(message, title, buttons);
                    // The new dialog is shown without waiting. Its FormClosed handler calls
                    // BarCodeReadEnd again for the rescanned value.
                    FormBarCode form22 = new FormBarCode(6);
                    form22.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);
                    form22.Show();
                }
            }
        }
        /// <summary>
        /// Main station loop. Each pass resets the UI and state, powers up the supply, asks for
        /// both board serials, waits for the fixture and runs Test. The dialog after the test
        /// decides whether to loop again, close the form or return.
        /// </summary>
        private void Start()
        {
            Text = FormStart.moduleNAME;
            findpic.FIND("automat", splitContainer5.Panel2, this.Name);
            // Ends only through the return statements in the switch at the bottom. An invalid or
            // duplicate serial just logs and starts the pass again.
            do
            {
                BtInfo.Visible = false;
                uploadedFW = "";
                // Clears the static MAC so a value from the previous board cannot reach the next
                // one before setMAC runs.
                mac = "";
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

                //Povoleni checkboxy a ohodnoceni
                foreach (TreeNode node in treeView1.Nodes)
                {
                    // Every step is checked again each cycle, because ShowError and each step
                    // uncheck nodes as they finish.
                    node.Checked = true;
                    node.BackColor = Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();

                // ShowError is passed as the supply's error callback, so supply faults go through
                // the same first-error handling as test failures.
                RIGOL_DB832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")), ShowError);
                // Channel 1 is switched off first so that StartTestRigol turns it on with the
                // current limit and voltage set again.
                RIGOL_DB832A.CH1_Set_OFF();
                Thread.Sleep(500);
                StartTestRigol();
                KillProcess pDSL = new KillProcess("qbp");
                FormStart.qrcode = null;
                // Modal QR dialog; it leaves the scanned text in FormStart.qrcode, which is
                // cleared beforehand so a stale value is not reused.
                FormQRCode Form = new FormQRCode("Načti základní DPS");
                Form.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                // The serial is written to the protocol before it is checked, padded to six
                // digits.
                Writeprotocol("AUT", "Set mainboard serial code: " + (DPSmainserialnumber ?? "").PadLeft(6, '0'), "OK");
                // A serial must be non-empty, all digits and not "000000". A rejected one is only
                // logged and the loop starts again from the top.
                if (string.IsNullOrEmpty(DPSmainserialnumber) || DPSmainserialnumber == "000000" || !DPSmainserialnumber.All(char.IsDigit))
                {
                    Writelog("Načtena základní deska: " + DPSmainserialnumber);
                }
                else
                {
                    FormStart.qrcode = null;
                    Form = new FormQRCode("Načti procesorovou DPS");
                    Form.ShowDialog();
                    DPSplcserialnumber = FormStart.qrcode;
                    Writeprotocol("AUT", "Set plcboard serial code: " + (DPSplcserialnumber ?? "").PadLeft(6, '0'), "OK");
                    if (string.IsNullOrEmpty(DPSplcserialnumber) || DPSplcserialnumber == "000000" || !DPSplcserialnumber.All(char.IsDigit))
                    {
                        Writelog("Načtena plc deska: " + DPSplcserialnumber);
                    }
                    else
                    {
                        // The two boards must have different serials, because both are recorded
                        // separately on the server.
                        if (DPSmainserialnumber == DPSplcserialnumber)
                        {
                            Writelog("Načteny stejné výrobní čísla: " + DPSmainserialnumber);
                        }
                        else
                        {
                            // Mask 0xffff with value 0 clears register 10 on Modbus address 2
                            // entirely, dropping every fixture output before the board is
                            // inserted.
                            ModbusMaskWriteFunction(2, 10, 0xffff, 0);
                            FormWhatDoNext form = new FormWhatDoNext("Vložte DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow, "");
                            form.Show();
                            // First polls until a read of register 20 succeeds, then until it
                            // reads 50 or less; only then is the prompt closed and the test
                            // started.
                            ModbusReadFunction(2, 20);
                            while (MODBUS.readerror)
                            {
                                ModbusReadFunction(2, 20);
                                System.Windows.Forms.Application.DoEvents();
                                Thread.Sleep(500);
                            }
                            while (values[0] > 50)
                            {
                                ModbusReadFunction(2, 20);
                                System.Windows.Forms.Application.DoEvents();
                                Thread.Sleep(500);
                            }
                            form.Close();
                            Test();
                            FormWhatDoNext form5 = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                            form5.ShowDialog();
                            // Dialog result: 1 runs another board, 2 and 3 close the form (2 also
                            // sets the next work mode), and 4 or anything else leaves Start
                            // without closing.
                            switch (FormStart.returnvalue)
                            {
                                case 1: break;
                                case 2: FormStart.work = "mechanical"; Close(); return;
                                case 3: FormStart.work = ""; Close(); return;
                                case 4: FormStart.work = ""; return;
                                default: FormStart.work = ""; return;
                            }
                        }
                    }
                }
            } while (true);
        }
        /// <summary>
        /// Runs the checked steps in tree order, each one unchecking its node when done. Any step
        /// that reaches ShowError unchecks all nodes, so the later if blocks are skipped and the
        /// run goes straight to EndTest.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            // Clears the first-error flag so ShowError reacts again for this board.
            error = false;

            if (treeView1.Nodes[0].Checked)
            {
                MinPowerTest(treeView1.Nodes[0]);
                System.Windows.Forms.Application.DoEvents();
            }
            if (treeView1.Nodes[1].Checked)
            {
                NahraniSilabu(treeView1.Nodes[1]);
                System.Windows.Forms.Application.DoEvents();
            }

            // The runtime upload is followed by a power cycle, the test project upload and a
            // second power cycle. These always run when this node is checked, whatever UploadRT's
            // result.
            if (treeView1.Nodes[2].Checked)
            {
                UploadRT(treeView1.Nodes[2]);
                resetnapajeni(); // restat napájení
                uploadProject(); // upload projektu pro nastvaví mac
                resetnapajeni(); // restat napájení
            }

            if (treeView1.Nodes[3].Checked)
            {
                // The new MAC takes effect only after the following power cycle, which also clears
                // the PC's ARP cache.
                setMAC(treeView1.Nodes[3]); // nastavíme mac adresu pro komunikaci po ethernetu
                resetnapajeni(); // restat napájení
            }
            if (treeView1.Nodes[4].Checked)
            {
                testKomunikace(treeView1.Nodes[4]); // testujeme zda odpovíme wx informaci
                System.Windows.Forms.Application.DoEvents();
            }
            if (treeView1.Nodes[5].Checked)
            {
                TestDIDO(treeView1.Nodes[5]);
                System.Windows.Forms.Application.DoEvents();
            }
            if (treeView1.Nodes[6].Checked)
            {
                TestAO(treeView1.Nodes[6]);
                System.Windows.Forms.Application.DoEvents();
            }
            if (treeView1.Nodes[7].Checked)
            {
                nastavitDatumM(treeView1.Nodes[7]);
                System.Windows.Forms.Application.DoEvents();
            }
            // Calibration needs a logged-in session, a halted stop followed by commissioning mode,
            // and the range switch from UseRangesFromWeb. This setup runs only under node 8, so
            // nodes 9 to 11 depend on it having run.
            if (treeView1.Nodes[8].Checked)
            {
                try
                {
                    client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false)); // připojíme se k PLC
                    client.Login(plcAddr, "admin", "rw", "", 10); // provedeme autentifikaci uživatele a získáme "session" pro další komunikaci
                    Writelog("Proběhlo připojení a přihlášení plc.");
                }
                catch { Writelog("Připojení a přihlášení plc selhalo."); }
                try
                {
                    client.StopPlcApplication(plcAddr);
                    Writelog("zastavení chodu RT");
                    // WaitForState has no time limit, so this line blocks until the PLC reports
                    // Halted or the client throws.
                    WaitForState(client, plcAddr, EvaluatorState.Halted);
                }
                catch (Exception z) { Writelog("nezastavil se RT" + z.Message.ToString()); }
                try
                {
                    WaitForState(client, plcAddr, EvaluatorState.Halted);
                    System.Threading.Thread.Sleep(500);
                    client.StartPlcApplication(plcAddr, ESG.Drivers.SscpParser.RunMode.Commissioning, false, false);
                    Writelog("Set commissioning mode.");
                    WaitForState(client, plcAddr, EvaluatorState.Commissioning);
                    Writelog("Commissioning mode run");
                }
                catch { Writelog("Nepodařilo se spustit a nastavit boot projekt."); }
                UseRangesFromWeb();
                CalibraceAI1_U(treeView1.Nodes[8]);
                System.Windows.Forms.Application.DoEvents();
            }
            if (treeView1.Nodes[9].Checked)
            {
                CalibraceAI1_I(treeView1.Nodes[9]);
                System.Windows.Forms.Application.DoEvents();
            }
            if (treeView1.Nodes[10].Checked)
            {
                CalibraceAI1_1600Ohm(treeView1.Nodes[10]);
                System.Windows.Forms.Application.DoEvents();
            }
            if (treeView1.Nodes[11].Checked)
            {
                CalibraceAI1_5000Ohm(treeView1.Nodes[11]);
                System.Windows.Forms.Application.DoEvents();
            }
            // Factory reset runs only together with the final AI test. It erases the project the
            // earlier steps loaded.
            if (treeView1.Nodes[12].Checked)
            {
                TestAI_1000Ohm(treeView1.Nodes[12]);
                System.Windows.Forms.Application.DoEvents();
                FinalniNastaveni();
                System.Windows.Forms.Application.DoEvents();
            }
            // EndTest waits for the board to be removed before CreateLabel registers the firmware
            // and offers the label.
            EndTest();
            System.Windows.Forms.Application.DoEvents();
            CreateLabel(FormStart.moduleID);
            System.Windows.Forms.Application.DoEvents();
        }

        /// <summary>
        /// Finds each firmware row for the given board designator whose target matches a known
        /// processor type. For each one it asks the server whether the board may be programmed,
        /// then calls the programming method named for that processor. It records the result in the
        /// protocol, the node colour and uploadedFW.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, TreeNode node)
        {
            bool fw = false;
            for (int a = 0; a < FormStart.FW.GetLength(0); a++)
            {
                for (int b = 0; b < FormStart.PROCESORTYPE.GetLength(0); b++)
                {
                    // A row matches when its target column contains the processor key and its
                    // designator column contains oznaceninaDPS. One row can match several
                    // processor types, and each match runs separately.
                    if (FormStart.FW[a, 1].Contains(FormStart.PROCESORTYPE[b, 0]))
                    {
                        if (FormStart.FW[a, 0].ToString().Contains(oznaceninaDPS))
                        {
                            string fcname = FormStart.PROCESORTYPE[b, 1];
                            // An empty method name in the processor table means no automated
                            // programmer is known; the operator is told and nothing is uploaded
                            // for this match.
                            if (fcname == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                            }
                            else
                            {
                                if (DPSmainserialnumber != "" && DPSmainserialnumber != null)
                                {
                                    // The first reply line carries the verdict. Codes 2 and 3 let
                                    // the operator release the board and go on; codes 1, 4, 5 and
                                    // 6 block it. Any other "error;" reply calls ShowError and
                                    // leaves the processor-type loop. A reply without "error;"
                                    // allows programming.
                                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + FormStart.FW[a, 5], "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                    Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
                                    bool nahrat = false;
                                    if (datafromserver[0].Contains("error;1")) { MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1); }
                                    else if (datafromserver[0].Contains("error;2"))
                                    {
                                        DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                        if (dialogResult == DialogResult.Yes)
                                        {
                                            string[] uvolneni = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                            TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + uvolneni[0] + "\r\n");
                                            if (uvolneni[0].Contains("OK"))
                                            {
                                                nahrat = true;
                                            }
                                            else
                                            {
                                                MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + uvolneni[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                            }
                                        }
                                    }
                                    else if (datafromserver[0].Contains("error;3"))
                                    {
                                        DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                        if (dialogResult == DialogResult.Yes)
                                        {
                                            string[] uvolneni = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                            TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserver[0].Replace("error;", "") + "\r\n");
                                            if (uvolneni[0].Contains("OK"))
                                            {
                                                nahrat = true;
                                            }
                                            else
                                            {
                                                MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + uvolneni[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                            }
                                        }
                                    }
                                    else if (datafromserver[0].Contains("error;4")) { MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1); }
                                    else if (datafromserver[0].Contains("error;5")) { MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1); }
                                    else if (datafromserver[0].Contains("error;6")) { MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!\r\nDPSID: " + FormStart.FW[a, 5], "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1); }
                                    else if (datafromserver[0].Contains("error;")) { ShowError(datafromserver[0].Replace("error;", "")); break; }
                                    else
                                    {
                                        nahrat = true;
                                    }
                                    if (nahrat)
                                    {
                                        // Type.GetMethod(string) finds only public methods. The
                                        // method named in the processor table must therefore be
                                        // public, take one string and return an int, as
                                        // UploadSILAB does.
                                        Type t = this.GetType();
                                        System.Reflection.MethodInfo mi = t.GetMethod(fcname);

                                        // A result of 1 counts as success; any other value marks
                                        // the node red, without ShowError here.
                                        if (((int)mi.Invoke(this, new object[] { oznaceninaDPS })) == 1)
                                        {
                                            Writeprotocol("FW", FormStart.FW[a, 2].ToString(), "OK");
                                            // Builds the comma-separated firmware id list, sent to
                                            // the server in CreateLabel.
                                            uploadedFW = uploadedFW + FormStart.FW[a, 3] + ",";
                                            node.BackColor = Color.LightGreen;
                                            node.Checked = false;
                                            fw = true;
                                        }
                                        else
                                        {
                                            TbProtokol.AppendText(DateTime.Now.ToString() + " FW: " + FormStart.FW[a, 2].ToString() + " ERROR!\r\n");
                                            node.BackColor = Color.Red;
                                            node.Checked = false;
                                        }
                                    }
                                }
                            }
                            // Runs once for every matching row. The fw flag is never reset inside
                            // the loops, so after one success a later failed match does not call
                            // ShowError.
                            Writelog("Upload chip end.");
                            if (!fw)
                            {
                                ShowError("FW pro " + oznaceninaDPS + " nebylo možné nahrát!\r\nZkontrolujte dostupný FW v managementu.");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the protocol and log under both serials, cuts module power and unlocks the supply.
        /// It shows OK or ERROR, and emails the log on error. It then waits until register 20 on
        /// address 2 reads 50 or more, the opposite of the threshold Start waits for before a test.
        /// </summary>
        private void EndTest()
        {
            FormWhatDoNext form;
            try
            {
                // The error flag goes with each upload, so the server sees whether this board
                // passed.
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSplcserialnumber, "log", TbLog.Text, error);
                // Clears only bit 0x20 of register 10, the bit resetnapajeni sets to connect
                // module power.
                ModbusMaskWriteFunction(2, 10, 0x20, 0);
                System.Threading.Thread.Sleep(1000);
                RIGOL_DB832A.Unlock();
                // On success register 33 is pulsed twice at 100 ms intervals; ShowError pulses the
                // same register three times at 200 ms.
                if (!error)
                {
                    BtInfo.BackColor = Color.Green;
                    BtInfo.Text = "OK";
                    BtInfo.Visible = true;
                    ModbusMaskWriteFunction(2, 33, 65535, 0xF00);
                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 33, 65535, 0x000);
                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 33, 65535, 0xF00);
                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 33, 65535, 0x000);
                }
                else
                {
                    BtInfo.BackColor = Color.Red;
                    BtInfo.Text = "ERROR";
                    BtInfo.Visible = true;
                    email.SEND(Name, TbLog.Text);
                }
            }
            catch (InvalidCastException)
            {
                MessageBox.Show("Resource selected must be a message-based session");
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
            // The prompt stays up without blocking while the loop below polls the fixture. It is
            // closed once the register shows the board has been taken out.
            if (error)
            {
                form = new FormWhatDoNext("Odeberte špatnou DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Salmon, "");
                form.Show();
            }
            else
            {
                form = new FormWhatDoNext("DPS je otestovaná a funkční.\r\nOdeberte otestovanou DPS z fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.LightGreen, "");
                form.Show();
            }
            ModbusReadFunction(2, 20);
            while (values[0] < 50)
            {
                ModbusReadFunction(2, 20);
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(500);
            }
            form.Close();
        }
        /// <summary>
        /// Links a MAC address to the processor board on the server and writes it into the PLC. Any
        /// stored MAC of the main board is cleared first. An existing MAC of the processor board is
        /// reused; otherwise the server assigns a new one. Any exception marks the step failed.
        /// </summary>
        bool setMAC(TreeNode node)
        {

            mac = "";
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false)); // připojíme se k PLC
                Writelog("PLC je připojené.");

                // Raises both client timeouts to 45 seconds for this and later calls, up from the
                // 120 seconds set in the field initializer.
                TimeSpan timeout = new TimeSpan(0, 0, 0, 45);
                client.ChangeTimeouts(timeout, timeout);
                client.Login(plcAddr, "admin", "rw", "", 10); // provedeme autentifikaci uživatele a získáme "session" pro další komunikaci
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                rozdelenaradka = datafromserver[1].Split(new char[] { ';' });
                if (rozdelenaradka.Length == 8)
                {
                    if (rozdelenaradka[7] != "")
                    {
                        datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=promazat_mac_adresy&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                        Writelog("Byla smazána MAC v základní desce!");
                    }
                }
                // The same check for the processor board decides between reusing its MAC and
                // asking for a new one.
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSplcserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                rozdelenaradka = datafromserver[1].Split(new char[] { ';' });
                if (rozdelenaradka.Length == 8 && rozdelenaradka[7] != "")
                {
                    // Field 7 may hold several MACs separated by '~'; only the first is used.
                    string[] ds3 = rozdelenaradka[7].Split(new char[] { '~' });
                    mac = ds3[0];
                    Writelog("DPS: " + DPSplcserialnumber + " Již obsahuje MAC adresu: " + mac);
                }
                else
                {
                    mac = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_mac_adresu&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_vyrobku=" + FormStart.moduleID, "");
                    Writelog(" Pro DPS: " + DPSplcserialnumber + " byla vygenerována nová mac adresa: " + mac);
                }
                // The MAC must be plain hex without separators, for example "0A1B2C3D4E5F" becomes
                // 0x0A1B2C3D4E5F. Any other form throws and falls to the failure path below.
                client.SetMacAddress(plcAddr, ulong.Parse(mac, System.Globalization.NumberStyles.AllowHexSpecifier));
                Writelog("Proběhlo nastavení mac adresy: " + mac);
                node.Checked = false;
                node.BackColor = Color.LightGreen;
                return true;
            }
            catch
            {
                // Every failure in the block ends here, from connection through server lookup to
                // MAC parsing, and each is reported as a connection failure.
                Writelog("Nepodařilo se připojit k PLC.");
                ShowError("Nebylo možné se připojit!");
                node.Checked = false;
                node.BackColor = Color.Red;
                return false;
            }
        }
        /// <summary>
        /// Power-cycles the board through the fixture and reconnects. It disconnects the client,
        /// drops supply bit 0x20 and clears the PC's ARP cache. It then powers up with bit 0x10
        /// held during boot and logs in again. It always returns true; reconnect failures are only
        /// logged.
        /// </summary>
        bool resetnapajeni()
        {
            Writelog("Restart napájení a cekam 5s");
            // The board gets 5 seconds before the client disconnects and power is dropped.
            System.Threading.Thread.Sleep(5000);
            try
            {
                client.Disconnect();
                Writelog("PLC odpojení.");
            }
            catch { Writelog("Nepodařilo se odhlásit."); ShowError("Nebylo možné se připojit!"); }

            ModbusMaskWriteFunction(2, 10, 0x20, 0); //odpojím 
            Writelog("Odpojení napájení k modulu");

            System.Diagnostics.Process proc = new System.Diagnostics.Process();
            System.Diagnostics.ProcessStartInfo process = new System.Diagnostics.ProcessStartInfo();
            process.WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal;
            process.FileName = "cmd.exe";
            // Clearing the ARP cache makes the PC resolve the board's fixed address again after
            // boot; otherwise an entry left from before a MAC change could still be used.
            process.Arguments = "/C arp -d";
            proc.StartInfo = process;
            proc.Start();
            Writelog("Vyčištění arp tabulky.");
            System.Threading.Thread.Sleep(3000);
            // Bit 0x10 is set before power and held through the 20-second boot, then cleared;
            // MinPowerTest switches power on with the same bit held.
            ModbusMaskWriteFunction(2, 10, 0x10, 0x10); // dam INIT
            Writelog("Připojení INIT.");

            ModbusMaskWriteFunction(2, 10, 0x20, 0x20); //connect 
            Writelog("Připojení napájení k modulu");

            System.Threading.Thread.Sleep(20000);
            Writelog("Start up - OK");
            ModbusMaskWriteFunction(2, 10, 0x10, 0); //odpojím INIT
            Writelog("Odpojení INIT.");

            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false)); // připojíme se k PLC
                client.Login(plcAddr, "admin", "rw", "", 10); // provedeme autentifikaci uživatele a získáme "session" pro další komunikaci
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch { Writelog("Připojení a přihlášení plc selhalo."); }
            // Callers cannot learn from the return value whether the reconnect worked.
            return true;
        }
        /// <summary>
        /// Checks that a PLC answering at the fixed address reports the processor board's MAC. It
        /// clears the main board's MACs on the server and logs in. It then runs a UDP discovery on
        /// port 8010 from every local IPv4 address and searches the devices found.
        /// </summary>
        bool kontrolamac(TreeNode node)
        {
            Writelog("tady 1");
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=promazat_mac_adresy&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Proběhlo smazání všech MAC u MainDPS " + DPSmainserialnumber);
            Writelog("tady 2");
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false)); // připojíme se k PLC
                Writelog("Proběhlo připojení plc.");
            }
            catch
            { Writelog("Nebylo možné se připojit!"); ShowError("Nebylo možné se připojit!"); return false; }
            Writelog("tady 3");
            client.ChangeTimeouts(new TimeSpan(0, 0, 0, 45), new TimeSpan(0, 0, 0, 45));
            Writelog("tady 4");
            client.Login(plcAddr, "admin", "rw", "", 10); // provedeme autentifikaci uživatele a získáme "session" pro další komunikaci
            Writelog("Proběhlo přihlášení plc.");
            // One discovery per interface address, so a board is found whichever adapter faces the
            // fixture.
            List<IPAddress> localAddresses = GetLocalAddresses();//,nacitame vsechny realne sitove interface
            List<PlcBasicInfo> plcs = null;// list report
                                           //prochazime realne sitove interface,  broadcast i pro loopback 127.0.0.1 a 127.0.0.2
            System.Threading.Thread.Sleep(5000);
            for (int i = 0; i < localAddresses.Count; i++)
            {
                UdpConnectionParameters connParams = new UdpConnectionParameters("", 8010, localAddresses[i].ToString(), 0);
                SharkUdpClient udpClient = new SharkUdpClient(1500,
                    TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(1000));

                udpClient.Connect(connParams);
                // The list found so far is passed back in, so the results of all interfaces add up
                // into one list.
                plcs = udpClient.GetDevices("admin", "rw", plcs, CancellationToken.None);
                udpClient.Disconnect();
            }
            // The expected MAC comes from the server record and is lowercase 12 hex digits when
            // valid.
            string mac = vycti_mac_ze_systemu(DPSplcserialnumber);
            for (int i = 0; i < plcs.Count; i++)
            {
                // A device's serial number holds the MAC. As lowercase hex padded to 16 digits,
                // 0x0A1B2C3D4E5F gives "00000a1b2c3d4e5f", which contains "0a1b2c3d4e5f".
                string SN = plcs[i].SerialNumber.ToString("x") ?? "";
                string EP = plcs[i].EndPoint?.ToString() ?? "";
                Writelog(plcs[i].SerialNumber.ToString("x").PadLeft(16, '0'));
                // The device must answer from the fixed PLC address and carry the expected MAC;
                // the first such device passes.
                if (EP.Contains("192.168.1.10") && SN.PadLeft(16, '0').Contains(mac.ToLower()))
                {
                    Writelog("mac adresa vyčtena z plc na adrese 192.168.1.10 s mac: " + mac);
                    Writeprotocol("MAC", "Adresa " + mac + " nastavena a vyčtena", "OK");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                    return true;
                }
            }
            Writelog("Nepodařilo se nastavit mac adresu " + mac);
            Writeprotocol("MAC", "Adresa nenastavena!", "ERROR");
            ShowError("Nepodařilo se nastavit mac adresu");
            node.BackColor = Color.Red;
            return false;
        }
        /// <summary>
        /// Uploads the product's test project to the PLC and makes it the boot project. It stops
        /// the runtime, sends the first .exs file from the product folder and accepts the new
        /// image. It then restarts in commissioning mode, creates the boot project and disconnects.
        /// It returns false only when no project file exists or the send fails.
        /// </summary>
        bool uploadProject()
        {
            try
            {
                // Reconnecting from scratch gives a fresh session after the preceding power cycle.
                client.Disconnect();
            }
            catch
            {
            }
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false)); // připojíme se k PLC
                client.Login(plcAddr, "admin", "rw", "", 10); // provedeme autentifikaci uživatele a získáme "session" pro další komunikaci
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch { Writelog("Připojení a přihlášení plc selhalo."); }
            try
            {
                client.StopPlcApplication(plcAddr);
                Writelog("zastavení chodu RT");
                WaitForState(client, plcAddr, EvaluatorState.Halted);
            }
            catch (Exception z) { Writelog("nezastavil se RT" + z.Message.ToString()); }

            // Integer division gives the product's thousand block: moduleID "13250" gives 13000.
            // The id must fit in a 16-bit signed value, or Convert.ToInt16 throws.
            int provozkod = Convert.ToInt16(FormStart.moduleID) / 1000 * 1000;
            string lastdir = @"L:\WORK-Elektro\ISO\VYROBKY\" + provozkod.ToString() + @"\PN" + FormStart.moduleID + @"\automat\testproject\";
            // Only the first .exs file in the folder is used; an empty folder calls ShowError and
            // stops the step.
            string[] filePaths = Directory.GetFiles(lastdir, @"*.exs");
            if (filePaths.Length == 0)
            {
                ShowError("Ve složce " + lastdir + "nebyl nalezen testovací projekt (.exs)");
                return false;
            }
            else
            {
                string pathToProject1 = filePaths[0];
                Writelog("Byl nalezen testovací projekt " + pathToProject1);
                using (FileStream fs = new FileStream(pathToProject1, FileMode.Open))
                {
                    try
                    {
                        Writelog("Nahrávání projektu...");
                        // The project goes to the fixed target path, stamped with the current UTC
                        // time.
                        client.SendData(plcAddr, fs, "/sys/sexm", (UInt32)fs.Length, DateTime.UtcNow, CancellationToken.None);
                        System.Threading.Thread.Sleep(2000);
                        Writelog("Proběhlo nahrání projektu");
                    }
                    catch (Exception x) { Writelog("Neproběhlo nahrání projektu!" + x.Message.ToString()); return false; }
                }

                try
                {
                    // Accepting the new image is logged on failure but does not stop the sequence.
                    client.AcceptNewImage(plcAddr, false, true);
                    Writelog("Byl akceptován nový image");
                }
                catch (Exception x) { Writelog("Nebyl akceptován nový image" + x.Message.ToString()); }
                try
                {
                    WaitForState(client, plcAddr, EvaluatorState.Halted);
                    System.Threading.Thread.Sleep(500);
                    client.StartPlcApplication(plcAddr, RunMode.Commissioning, false, false);
                    Writelog("Set commissioning mode.");
                    WaitForState(client, plcAddr, EvaluatorState.Commissioning);
                    Writelog("Run commissioning mode.");
                    client.CreateBootProject(plcAddr, 0);
                    Writelog("Vytváření boot projektu");
                    // The 45-second wait gives the PLC time to write the boot project before
                    // logout and disconnect.
                    System.Threading.Thread.Sleep(45000);
                    client.Logout(plcAddr);
                    client.Disconnect();
                    Writelog("Odpojení.");
                }
                catch { Writelog("Nepodařilo se spustit a nastavit boot projekt."); }
                // True is returned even if the boot-project block above failed, because that catch
                // only logs.
                return true;
            }
        }
        /// <summary>
        /// Tests the board's serial link through a converter on the fixture. It puts the PLC into
        /// Halted run mode, listens on the slave port for frames with testcom and maps the code to
        /// a message. The node is marked, and ShowError is called on any code but 1.
        /// </summary>
        bool testKomunikace(TreeNode node)
        {
            // Bit 0x02 of register 10 on Modbus address 3 is set only for the time of the serial
            // test and cleared after it.
            ModbusMaskWriteFunction(3, 10, 0x02, 0x02); // povolím prevodník
            // The master port stays closed during the test. It must be open again before the next
            // ModbusMaskWriteFunction, so the reopen comes before the converter bit is cleared.
            MODBUS.Close();
            Writelog("Modbus zavreni");
            try
            {
                // Failures are ignored: the serial test goes ahead whatever the PLC state.
                client.StartPlcApplication(plcAddr, RunMode.Halted, false, false);
            }
            catch { }
            System.Threading.Thread.Sleep(5000);
            // Blocks up to the 12-second read timeout in testcom for each expected byte.
            com1 = 0; com1 = testcom(1, findsetting.FindValueOf("SlaveCOM"));
            Writelog("Modbus otevreni");
            MODBUS.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One);
            ModbusMaskWriteFunction(3, 10, 0x02, 0x00); // zavru převodník
            string myString = "Chyba komunikace:" + "\r\n" + "\n";
            // Codes 2 to 4 all give the same wiring message; code 0 cannot come from testcom here,
            // because testcom never returns it.
            switch (com1)
            {
                case 0: myString += "COM1 - netestován" + "\r\n"; break;
                case 1: myString += "COM1 - OK" + "\r\n"; break;
                case 2: myString += "kabel COM1 je špatně zapojen" + "\r\n"; break;
                case 3: myString += "kabel COM1 je špatně zapojen" + "\r\n"; break;
                case 4: myString += "kabel COM1 je špatně zapojen" + "\r\n"; break;
                case 5: myString += "COM1  NEKOMUNIKUJE" + "\r\n"; break;
            }
            // On failure the PLC client is disconnected; the next step that needs it connects
            // again.
            if (com1 != 1)
            {
                client.Disconnect();
                Writelog(myString);
                Writeprotocol("RS485", "message", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RS485:" + myString);
                return false;
            }
            else
            {
                Writelog("COM1 komunikuje - OK.");
                Writeprotocol("RS485", "komunikuje", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
        }
        /// <summary>
        /// Only the first failure of a cycle is handled. It pulses register 33 three times and
        /// offers an error label. It writes the message to log and protocol, unchecks every test
        /// node and sets the error flag. Later calls in the same cycle do nothing at all.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (!error)
            {
                ModbusMaskWriteFunction(2, 33, 0xffff, 0xF00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(2, 33, 0xffff, 0x000);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(2, 33, 0xffff, 0xF00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(2, 33, 0xffff, 0x000);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(2, 33, 0xffff, 0xF00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(2, 33, 0xffff, 0x000);
                // Result 1 prints the error label; result 3 or any other skips printing.
                FormWhatDoNext form = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                form.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        //PRINT
                        chyba = chyba.PadRight(130, ' ');
                        // The label splits the message into two fields: the message is padded to
                        // 130 characters, characters 0 to 59 go on the first line and 60 to 129 on
                        // the second. Anything beyond 130 characters is dropped from the label.
                        string ds1 = "ERROR: ";
                        string ds2 = chyba.Substring(0, 60);
                        string ds3 = chyba.Substring(60, 70);
                        string ds4 = FormStart.uzivatelJmeno;
                        string ds5 = DateTime.Now.ToString();
                        string ds6 = DPSmainserialnumber;
                        string ds7 = DPSmainserialnumber;
                        string ds8 = "ERROR";
                        string ds9 = "1";
                        string ds10 = FormStart.printerNAME;
                        SERVER.Print(ds1, ds2, ds3, ds4, ds5, ds6, ds7, ds8, ds9, ds10);
                        break;
                    case 3: break;
                }
                Writeprotocol("ERROR", chyba, "ERROR");
                Writelog("ERROR " + chyba);
                foreach (TreeNode node1 in treeView1.Nodes)
                {
                    // Unchecking every node makes Test skip all later steps; only EndTest and
                    // CreateLabel still run.
                    node1.Checked = false;
                }
                error = true;
            }
        }

        /// <summary>
        /// Loads the product's firmware list from the server into FormStart.FW. Each column comes
        /// from a fixed field of a ';' line, which must have at least seven fields. It returns
        /// false and calls ShowError when the reply has no line after the first.
        /// </summary>
        bool FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver.Length > 1)
            {
                // The first reply line is a header; blanking it makes the loop skip it.
                datafromserver[0] = "";
                int FWs = 0;
                // The array has one row per non-blank line after the first; blank lines are
                // skipped.
                FormStart.FW = new string[datafromserver.Count(d => d != ""), 6];
                foreach (string data in datafromserver)
                {
                    if (data != "")
                    {
                        rozdelenaradka = data.Split(new char[] { ';' });
                        FormStart.FW[FWs, 0] = rozdelenaradka[4];//osazeka
                        FormStart.FW[FWs, 1] = rozdelenaradka[3];//cil
                        FormStart.FW[FWs, 2] = rozdelenaradka[2].Replace("/", "\\");//cesta
                        FormStart.FW[FWs, 3] = rozdelenaradka[0];//ID
                        FormStart.FW[FWs, 4] = rozdelenaradka[6];//ceilvyrobek
                        FormStart.FW[FWs, 5] = rozdelenaradka[5];//idosazenedesky
                        Writelog("Nalezený FW #" + FWs.ToString() + ": " + rozdelenaradka[2].Replace(" / ", "\\"));
                        FWs++;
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
        /// Reads one holding register into values[0]. The register number is 1-based and sent as
        /// the 0-based address, so register 20 becomes address 19. A failed read is only logged;
        /// callers check MODBUS.readerror themselves.
        /// </summary>
        void ModbusReadFunction(byte address, ushort register)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            if (MODBUS.readerror)
            {
                Writelog("MODBUS READ ERROR! Address:" + address.ToString() + " Register:" + register.ToString());
            }
        }
        /// <summary>
        /// Read-modify-write of one register: clear the mask bits, then OR in setvalue. Bits of
        /// setvalue outside the mask are set as well, and a full mask of 0xFFFF replaces the whole
        /// register.
        /// </summary>
        void ModbusMaskWriteFunction(byte address, ushort register, ushort mask, ushort setvalue)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            // Example: register 0x0035, mask 0x10, value 0 gives 0x0025; mask 0x10 with value 0x10
            // gives 0x0035 again.
            values[0] = (ushort)(values[0] & ~mask);
            values[0] = (ushort)(values[0] | setvalue);
            if (MODBUS.readerror)
            {
                Writelog("MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString());
                if (mask != 0xFFFF) return;
            }
            // After a failed read the write is sent only with a full mask, where values[0] is
            // set entirely from setvalue.
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            if (MODBUS.writeerror)
            {
                Writelog("MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString());
            }
        }
        /// <summary>
        /// Looks up the MAC stored on the server for a board serial and returns it lowercased when
        /// it is exactly 12 characters. Any other case logs the reason, calls ShowError and returns
        /// a placeholder text that no device serial will contain.
        /// </summary>
        string vycti_mac_ze_systemu(string SNdeskaSmac)
        {
            string mac = "  -------------------- mac adresa nevyctena ze systemu  ------------------ ";
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + SNdeskaSmac, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[1].Split(new char[] { ';' });
            if (rozdelenaradka.Length == 8)
            {
                if (rozdelenaradka[7] != "")
                {
                    string[] ds3 = rozdelenaradka[7].Split(new char[] { '~' });
                    mac = ds3[0];

                    Writelog("DPS: " + SNdeskaSmac + " Obsahuje MAC adresu: " + mac);
                    // Only the first '~'-separated entry is checked, and only its length, not
                    // whether it is hex.
                    if (mac.Length == 12) { return mac.ToLower(); }
                    else
                    {
                        Writelog("DPS: " + SNdeskaSmac + " obsahuje mac adresu ve špatném formátu( " + mac.ToLower() + " ) !!!!!");
                    }
                }
                else { Writelog("DPS: " + SNdeskaSmac + " nemá přiřazenou mac !!!!!"); }
            }
            else { Writelog("DPS: " + SNdeskaSmac + " - chybně vyčtený data!!!!!"); }
            ShowError("mac adresa nevyctena ze systemu:");
            return "---------------------- mac adresa nevyctena ze systemu  -------------------";
        }
        /// <summary>
        /// Reconnects to the supply and checks its identification string. On a match it limits
        /// channel 1 to 1 A, sets 24 V and switches the output on, with short pauses between
        /// commands. Otherwise the operator is warned and the board is left unpowered from this
        /// side.
        /// </summary>
        private void StartTestRigol()
        {
            RIGOL_DB832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), Convert.ToInt16(findsetting.FindValueOf("RigolDP832APort")), ShowError);
            Thread.Sleep(100);
            string RigolID;
            RIGOL_DB832A.GetIDN(out RigolID);
            // The identification string must contain the expected maker and model text; any other
            // instrument is treated as not connected.
            if (RigolID.Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                Writelog("Power source RigolDP832 connected!");
                RIGOL_DB832A.CH1_SetCurrent(1);
                Thread.Sleep(100);
                RIGOL_DB832A.CH1_SetVoltage(24);
                Thread.Sleep(100);
                RIGOL_DB832A.CH1_Set_ON();
                Thread.Sleep(1000);
            }
            else
            {
                Writelog("Power source RigolDP832 not connected!");
                MessageBox.Show("Power source RigolDP832 not connected!");
            }
        }
        /// <summary>
        /// Opens the clicked picture's image file with the shell's default program; other senders
        /// are ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox pic = sender as PictureBox;
            if (pic != null) System.Diagnostics.Process.Start(pic.ImageLocation);
        }

        /// <summary>
        /// Polls the PLC statistics every 500 ms until the evaluator reports the wanted state.
        /// There is no timeout, so a PLC that never reaches it blocks the UI thread; a failing
        /// statistics call throws out of the loop.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor)
        {
            PlcStatistics pp;
            do
            {
                client.GetPlcStatistics(plcAddr, out pp);
                string s = Convert.ToString(pp.EvalState);
                System.Threading.Thread.Sleep(500);
            } while (pp.EvalState != stateToWaitFor);
        }
        /// <summary>
        /// Same polling, ending when either of two states is reached.
        /// </summary>
        public void WaitForState(SharkTcpClient client, byte plcAddr, EvaluatorState stateToWaitFor, EvaluatorState stateToWaitFor2)
        {
            PlcStatistics pp;
            do
            {
                client.GetPlcStatistics(plcAddr, out pp);
                string s = Convert.ToString(pp.EvalState);
                System.Threading.Thread.Sleep(500);
            } while (pp.EvalState != stateToWaitFor && pp.EvalState != stateToWaitFor2);
        }
        /// <summary>
        /// Appends a timestamped line and pumps the message loop, so the log stays visible during
        /// the long blocking steps.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            System.Windows.Forms.Application.DoEvents();
            TbLog.Refresh();
        }
        /// <summary>
        /// Appends one aligned protocol row: timestamp, "fce: message" padded with spaces to 70
        /// characters, then the status between bars.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            string lenght = fce + ": " + message;
            // Example: "PWR: Min power (24V DC): 2.1W" has 29 characters, so 41 spaces follow.
            // Text of 70 or more characters is written without padding and the status column
            // shifts.
            int l = 70 - lenght.Length;
            string ll = lenght;
            for (int ii = 0; ii < l; ii++)
            {
                ll = ll + ' ';
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + ll + "|" + Status + "|\r\n");
            System.Windows.Forms.Application.DoEvents();
        }
        /// <summary>
        /// Collects the IPv4 unicast addresses of every interface that is up, loopback included, in
        /// the order the system lists them.
        /// </summary>
        private static List<IPAddress> GetLocalAddresses()
        {
            List<IPAddress> addrList = new List<IPAddress>();
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface n1 in networkInterfaces)
            {
                if (n1.OperationalStatus == OperationalStatus.Up)
                {
                    UnicastIPAddressInformationCollection uu = n1.GetIPProperties().UnicastAddresses;
                    foreach (UnicastIPAddressInformation s1 in uu)
                    {
                        if (s1.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            addrList.Add(s1.Address);
                        }
                    }
                }
            }
            return addrList;
        }
        /// <summary>
        /// Static and shared by all instances; Start clears it each cycle and setMAC fills it.
        /// </summary>
        public static string mac = "";
        /// <summary>
        /// Makes a stream ready to send, gzip-compressed when that is both requested and
        /// worthwhile. It falls back to the raw bytes otherwise. It updates sRemoteName to a .gz
        /// name only when the compressed form is used.
        /// </summary>
        private static MemoryStream CreateStreamToSend(FileStream fs, bool doCompression, ref string sRemoteName)
        {
            using (MemoryStream memoryStream = new MemoryStream((int)fs.Length))
            {
                if (doCompression)
                {
                    // leaveOpen keeps memoryStream usable after the gzip stream is disposed;
                    // disposing the gzip stream flushes its last block into memoryStream.
                    using (GZipStream zip = new GZipStream(memoryStream, CompressionMode.Compress, true))
                    {
                        fs.CopyTo(zip);
                    }
                }
                // Compression is used only when asked for, when the file is not credentials.cfg,
                // and when the result is smaller than the source.
                bool bSent = doCompression && !fs.Name.EndsWith("credentials.cfg") && fs.Length > memoryStream.Length;

                if (bSent)
                {
                    string sRemoteNameZipped = sRemoteName + ".gz";
                    // A .gz name that ValidateFileName rejects falls back to sending the raw file
                    // under its original name.
                    if (ValidateFileName(sRemoteNameZipped))
                    {
                        sRemoteName = sRemoteNameZipped;
                    }
                    else
                    {
                        bSent = false;
                    }
                }
                if (!bSent)
                {
                    // A new stream is returned because memoryStream is disposed when the using
                    // block ends. The source is rewound because it may already have been read for
                    // compression.
                    MemoryStream memoryStreamUncompressed = new MemoryStream((int)fs.Length);
                    fs.Position = 0;
                    fs.CopyTo(memoryStreamUncompressed);
                    memoryStreamUncompressed.Position = 0;
                    return memoryStreamUncompressed;
                }
                else
                {
                    // Copies the compressed bytes out before memoryStream is disposed; the copy is
                    // rewound to the start for the caller.
                    MemoryStream memoryStreamCompressed = new MemoryStream((int)memoryStream.Length);
                    memoryStream.Position = 0;
                    memoryStream.CopyTo(memoryStreamCompressed);
                    memoryStreamCompressed.Position = 0;
                    return memoryStreamCompressed;
                }
            }
        }
        /// <summary>
        /// Opens the given serial port at 9600 8N1 and collects incoming bytes as two-digit hex
        /// text until one of four fixed frame patterns appears with at least 16 hex characters (8
        /// bytes). It answers with a fixed reply for the pattern found and returns its code. It
        /// returns 5 if a read times out first.
        /// </summary>
        int testcom(int port, String com)
        {
            int tec = 5;
            String porty;
            string prepinac_porty;

            // The port is created here, so it is never open yet and the first branch always runs.
            System.IO.Ports.SerialPort port1 = new System.IO.Ports.SerialPort();
            if (!port1.IsOpen)
            {
                try
                {
                    port1.PortName = com;
                    port1.BaudRate = 9600;
                    port1.DataBits = 8;
                    port1.Parity = System.IO.Ports.Parity.None;
                    port1.StopBits = System.IO.Ports.StopBits.One;
                    port1.WriteBufferSize = 30000;
                    port1.Close();
                    port1.Open();
                    port1.DiscardOutBuffer();
                    port1.DiscardInBuffer();
                    // Each ReadByte waits at most 12 seconds; a timeout throws into the catch in
                    // the loop.
                    port1.ReadTimeout = 12000;
                    Writelog("Pripojen " + com);
                }
                catch
                {
                    Writelog("Nepodarilo se pripojit " + com);
                    return tec;
                }
            }
            else
            {
                port1.Close();
                port1.Open();
            }
            // Drops anything already buffered, so only bytes arriving after this point are
            // matched.
            String os = port1.ReadExisting();
            tec = 5;

            prepinac_porty = "";
            // Example: bytes 01 03 00 0A ... add up to "0103000A..."; the loop ends once that text
            // is present and at least 16 characters long.
            do
            {
                try
                {
                    porty = port1.ReadByte().ToString("X2");
                    prepinac_porty = prepinac_porty + porty;
                }
                catch
                {
                    // Any read exception ends collection with code 5; the pattern checks below
                    // still run on what was collected.
                    tec = 5;
                    break;
                }
            } while ((prepinac_porty.IndexOf("0103000A", 0) < 0 | prepinac_porty.Length < 16) & (prepinac_porty.IndexOf("0103000B", 0) < 0 | prepinac_porty.Length < 16) & (prepinac_porty.IndexOf("0103000C", 0) < 0 | prepinac_porty.Length < 16) & (prepinac_porty.IndexOf("0103000D", 0) < 0 | prepinac_porty.Length < 16));
            // The checks are independent, so when several patterns are present the last match sets
            // the code.
            if (prepinac_porty.IndexOf("0103000A", 0) > -1)
            {
                // Fixed seven-byte reply sent back for this pattern; each pattern has its own
                // reply.
                byte[] buffy = new byte[7] { 0x01, 0x03, 0x02, 0x00, 0x01, 0x79, 0x84 };
                port1.Write(buffy, 0, buffy.Length);
                tec = 1;
            }
            if (prepinac_porty.IndexOf("0103000B", 0) > -1)
            {
                byte[] buffy = new byte[7] { 0x01, 0x03, 0x02, 0x00, 0x02, 0x39, 0x85 };
                port1.Write(buffy, 0, buffy.Length);
                tec = 2;
            }
            if (prepinac_porty.IndexOf("0103000C", 0) > -1)
            {
                byte[] buffy = new byte[7] { 0x01, 0x03, 0x02, 0x00, 0x03, 0xf8, 0x45 };
                port1.Write(buffy, 0, buffy.Length);
                tec = 3;
            }
            if (prepinac_porty.IndexOf("0103000D", 0) > -1)
            {
                byte[] buffy = new byte[7] { 0x01, 0x03, 0x02, 0x00, 0x04, 0xb9, 0x87 };
                port1.Write(buffy, 0, buffy.Length);
                tec = 4;
            }
            Writelog("Odeslána odpověď po RS485: " + tec.ToString());
            port1.Close();
            Writelog("Odpojen " + com);
            return tec;
        }
        /// <summary>
        /// Accepts only names under "/d/web/" whose length, less the three characters of "/d/", is
        /// below 31, so at most 33 characters. Example: "/d/web/index.html.gz" has 20 characters,
        /// giving 17, so it is accepted.
        /// </summary>
        private static bool ValidateFileName(String name)
        {
            if (name.StartsWith(@"/d/web/"))
            {
                return name.Length - "/d/".Length < 31;
            }
            return false;
        }

        /// <summary>
        /// Powers the board through the fixture and checks its power draw. It sets the fixed
        /// starting pattern on both Modbus devices and switches power on with bit 0x10 held. It
        /// then reads the supply's power and requires a value strictly between 1.30 and 4.00 W.
        /// </summary>
        private void MinPowerTest(TreeNode node)
        {
            node.BackColor = Color.LightGreen;
            //ON commissioning spotřebu necháme na vnějším zdroji
            ModbusMaskWriteFunction(2, 10, 0xFFFF, 0x40); //od DPS
            ModbusMaskWriteFunction(3, 10, 0xFFFF, 0x0); //od PC
            // Bit 0x10 is held while power comes on and released two seconds later, the same order
            // resetnapajeni uses.
            ModbusMaskWriteFunction(2, 10, 0x10, 0x10); // dam INIT

            System.Threading.Thread.Sleep(1000);
            ModbusMaskWriteFunction(2, 10, 0x20, 0x20); //od DPS
            System.Threading.Thread.Sleep(2000);
            ModbusMaskWriteFunction(2, 10, 0x10, 0); //od DPS

            RIGOL_DB832A.CH1_ReadPower(ref minpower); //připojí zátěž
            double minpowermin=1.30;
            double minpowermax=4.00;
            // Both limits are exclusive: 2.1 W passes, while 1.30 W or 4.00 W fails and calls
            // ShowError.
            if (minpower > minpowermin & minpower < minpowermax)
            {
                Writelog("Min power(24V DC):  " + minpower + "W, je v rozsahu od " + minpowermin + "W do " + minpowermax + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + minpower + "W", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Min power(24V DC):  " + minpower + "W, není v rozsahu od " + minpowermin + "W do " + minpowermax + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + minpower + "W", "ERROR");
                ShowError("Min power (24V DC):  " + minpower + "W" + "\t\t|BAD|");
                node.BackColor = Color.Red;
            }
            node.Checked = false;
        }
        /// <summary>
        /// Programs the processor chip with the firmware SILAB finds for the given designator. It
        /// copies the file to the local temp folder and runs the upload through the configured
        /// adapter. It tries up to three times with 3-second pauses, returns 1 on exit code 0, and
        /// returns 0 after ShowError.
        /// </summary>
        public int UploadSILAB(String oznaceniprocesoru)
        {
            // With pokusu = 2: attempts 1 and 2 fail with a pause (i < 3), and attempt 3 fails for
            // good, so there are three tries in all.
            int pokusu = 2;
            int i = 0;
            do
            {
                i++;
                SILAB SILAB = new SILAB();
                SILAB.FoundFW(oznaceniprocesoru);
                // A fresh SILAB object each attempt looks up the newest firmware again;
                // overwriting the temp copy keeps a file of the same name from blocking the copy.
                File.Copy(SILAB.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(SILAB.lastfirmware), true);
                System.Threading.Thread.Sleep(2000);
                SILAB.UploadCMD(findsetting.FindValueOf("SilabUSB"), @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(SILAB.lastfirmware));
                // Only exit code 0 counts as success; the message below lists what other codes
                // mean.
                if (SILAB.exitcode == 0)
                {
                    Writelog("Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + SILAB.exitcode.ToString() + " - OK");
                    Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "OK");
                    uploadedFWfile = SILAB.lastfirmware;
                    return 1;
                }
                else if (i < pokusu + 1) { System.Threading.Thread.Sleep(3000); }
                else
                {
                    Writelog("Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + SILAB.exitcode.ToString() + " - ERROR!");
                    Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "ERROR");
                    ShowError("Chyba programování SILAB: " + SILAB.exitcode.ToString() + "\r\n0\tNo Errors\r\n1\tFile name or path Error\r\n2\tCom Port Error\r\n3\tDownload Sequence Error\r\n4\tReset Sequence Error\r\n5\tDevice Erase Error\r\n6\tSet Run Mode Error\r\n7\tError Closing COM Port\r\n8\tInvalid command line options\r\n9\tInvalid Device Number Error (Multi Device only)\r\n10\tInvalid Instruction Register bit Error (Multi Device only)\r\n11 USB Debug Adapter DLL not found\r\n12\tUSB Debug Adapter Error\r\n13\tConnectUSB Command Failed\r\n14\tConnect comand failed\r\n15\tError SetJTAGDeviceAndConnect\r\n16\tError SetJTAGDeviceAndConnectUSB\r\n17\tError getting number of USB Debug adapter devices\r\n18\tUSB debug adapter out of range\r\n19 Error getting USB debug adapter device serial number\r\n20\tVerification error.");
                    return 0;
                }
            } while (true);
        }
        /// <summary>
        /// Sets the PLC clock to the PC's UTC time and reads it back. A match to the same or next
        /// minute passes. It then puts the PLC into commissioning mode and
        /// waits for it.
        /// </summary>
        int nastavitDatumM(TreeNode node)
        {
            DateTime localDate = DateTime.UtcNow;
            Writelog("Lokální čas." + localDate.ToString());
            DateTime cas = new DateTime();
            // This read uses the session left by the previous step, if any; failure is ignored.
            try { cas = client.GetPlcUtcRtc(plcAddr); Writelog("Před nahráním času UTC." + cas.ToString()); } catch { }
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false)); // připojíme se k PLC
                client.Login(plcAddr, "admin", "rw", "", 10); // provedeme autentifikaci uživatele a získáme "session" pro další komunikaci
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch { Writelog("Připojení a přihlášení k PLC se nezdařilo!"); }
            // The first set's failure is ignored; the guarded second set follows.
            try { client.SetPlcUtcRtc(plcAddr, DateTime.UtcNow.ToUniversalTime()); } catch { }
            try { client.SetPlcUtcRtc(plcAddr, DateTime.UtcNow.ToUniversalTime()); Writelog("Proběhlo zapsání času." + DateTime.UtcNow.ToUniversalTime().ToString()); }
            catch { Writelog("Nastavení času se nezdařilo!"); node.BackColor = Color.Red; }
            System.Threading.Thread.Sleep(1000);
            // The first read's failure is ignored; the guarded second read follows.
            try { cas = client.GetPlcUtcRtc(plcAddr); } catch { }
            try
            {
                cas = client.GetPlcUtcRtc(plcAddr);
                Writelog("Proběhlo vyčtení času UTC." + cas.ToString());
                Writelog("aktuální pc  čas UTC." + DateTime.UtcNow.ToUniversalTime().ToString());
                node.BackColor = Color.LightGreen;
                Writeprotocol("RTC", "Nastavení času", "OK");
            }
            catch
            {
                Writelog("Přečtení času se nezdařilo!");
                Writeprotocol("RTC", "Vyčtení času", "ERROR");
                node.BackColor = Color.Red;
            }
            // Both times are UTC, compared to the minute. Example: start 10:59:58, PLC reads 11:00:01,
            // the next minute, and it passes. A mismatch is only logged and written to the protocol,
            // without ShowError.
            long rozdilMinut = cas.Ticks / TimeSpan.TicksPerMinute - localDate.Ticks / TimeSpan.TicksPerMinute;
            if (rozdilMinut == 0 || rozdilMinut == 1) { }
            else { Writelog("Vyčtený čas neodpovídá nastavenému!"); Writeprotocol("RTC", "Nastavení času", "ERROR"); }



            System.Threading.Thread.Sleep(500);
            // Commissioning mode is what the later steps expect; WaitForState blocks until it is
            // reached.
            client.StartPlcApplication(plcAddr, RunMode.Commissioning, false, false);
            WaitForState(client, plcAddr, EvaluatorState.Commissioning);
            node.Checked = false;
            return 130;
        }
        /// <summary>
        /// Releases the processor board for programming on the server and loads the firmware list.
        /// For the first "U1" row it takes the newest runtime file from that firmware's RT folder.
        /// It formats both PLC file systems, sends the runtime and registers it on the server for
        /// this board.
        /// </summary>
        private void UploadRT(TreeNode node)
        {
            // The server reply must contain "OK" in its first line, or nothing is uploaded.
            string[] uvolneni = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            Writelog("Uvolnit DPS k programování?");
            TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + uvolneni[0] + "\r\n");
            if (uvolneni[0].Contains("OK"))
            {
                Writelog("DPS uvolněna k programování.");
                if (FindFWs(FormStart.moduleID))
                {
                    for (int a = 0, c = FormStart.FW.GetLength(0); a < c; a++)
                    {
                        if (FormStart.FW[a, 0].Equals("U1"))
                        {
                            string idprogramovani = FormStart.FW[a, 3];
                            // Sorting by name and taking the last file picks the highest-named
                            // .bin as the newest runtime.
                            string[] RTfiles = Directory.GetFiles(FormStart.FW[a, 2] + "/RT/", "*.bin");
                            Array.Sort(RTfiles, StringComparer.InvariantCulture);
                            Writelog("Nalezen RT v: " + RTfiles[RTfiles.Length - 1].ToString());
                            File.Copy(RTfiles[RTfiles.Length - 1], @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(RTfiles[RTfiles.Length - 1]), true);
                            string rt = @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(RTfiles[RTfiles.Length - 1]);
                            Writelog("RT nakopírován do TempFiles:" + rt);
                            System.Threading.Thread.Sleep(1000);
                            try
                            {
                                client.Disconnect();
                            }
                            catch
                            {
                            }
                            try
                            {
                                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false)); // připojíme se k PLC
                                client.Login(plcAddr, "admin", "rw", "", 10); // provedeme autentifikaci uživatele a získáme "session" pro další komunikaci
                                Writelog("Proběhlo připojení a přihlášení plc.");
                            }
                            catch { Writelog("Připojení a přihlášení plc selhalo."); node.BackColor = Color.Red; node.Checked = false; }
                            // Both file systems are formatted before the runtime is sent. A
                            // failure there goes through ShowError but the send below still runs.
                            FormatFileSystem();
                            using (FileStream fs = new FileStream(rt, FileMode.Open))
                            {
                                // The runtime is written to the fixed runtime path and stamped
                                // with the current UTC time.
                                client.SendData(plcAddr, fs, "/sys/rt", (UInt32)fs.Length, DateTime.UtcNow, CancellationToken.None);
                                System.Threading.Thread.Sleep(2000);
                                Writelog("Proběhlo nahrání RT");
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSplcserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + ADDRESSID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + idprogramovani, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                // The server confirms a registration only with "OK;" followed by
                                // the board serial, for example "OK;123456".
                                if (datafromserver[0] == "OK;" + DPSplcserialnumber)
                                {
                                    Writelog("K DPS " + DPSplcserialnumber + " byl přiřazen nový RT FW ID " + idprogramovani);
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                }
                                else
                                {
                                    MessageBox.Show("Chyba při přiřazení RT k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                                    Writeprotocol("AUT", "Chyba při přiřazení FW k DPS!", "ERROR");
                                    node.BackColor = Color.Red;
                                    node.Checked = false;
                                }
                            }
                            // Only the first "U1" row is used.
                            break;
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + uvolneni[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Desku nebylo možné uvolnit k programování!\r\n" + uvolneni[0]);
            }
        }
        /// <summary>
        /// Formats the user file system, then the system file system, each with one retry. It waits
        /// 25 seconds after the user format and 5 seconds around the system format. If both
        /// attempts of either format fail, it calls ShowError and returns false.
        /// </summary>
        private bool FormatFileSystem()
        {
            Writelog("Začátek mazání FS");
            try
            {
                Writelog("Probíhá mazání uživatelských souborů. 1.pokus");
                FormatFileSystem_user = client.FormatFileSystem(plcAddr, KnownFilesystemId.User);
                System.Threading.Thread.Sleep(25000);
                Writelog("Proběhlo smazání uživatelských souborů. 1.pokus");
            }
            catch
            {
                Writelog("Neproběhlo smazání uživatelských souborů. 1.pokus");
                try
                {
                    Writelog("Probíhá mazání uživatelských souborů. 2.pokus");
                    FormatFileSystem_user = client.FormatFileSystem(plcAddr, KnownFilesystemId.User);
                    System.Threading.Thread.Sleep(25000);
                    Writelog("Proběhlo smazání uživatelských souborů. 2.pokus.");
                }
                catch (Exception a)
                {
                    Writelog("NEPROBEHLO smazani uzivatelskych souboru");
                    ShowError("NEPROBEHLO smazani uzivatelskych souboru\r\n" + a.Message);
                    return false;
                }
            }

            try
            {
                Writelog("Probíhá mazání systémových souborů. 1.pokus");
                FormatFileSystem_system = client.FormatFileSystem(plcAddr, KnownFilesystemId.System);
                System.Threading.Thread.Sleep(5000);
                Writelog("Proběhlo mazání systémových souborů. 1.pokus");
            }
            catch
            {
                Writelog("Neproběhlo mazání systémových souborů. 1.pokus");
                try
                {
                    Writelog("Probíhá mazání systémových souborů. 2.pokus");
                    System.Threading.Thread.Sleep(5000);
                    FormatFileSystem_system = client.FormatFileSystem(plcAddr, KnownFilesystemId.System);
                    Writelog("Proběhlo mazání systémových souborů. 2.pokus");
                }
                catch (Exception a)
                {
                    Writelog("NEPROBEHLO smazani systemovych souboru");
                    ShowError("NEPROBEHLO smazani systemovych souboru\r\n" + a.Message);
                    return false;
                }
            }
            System.Threading.Thread.Sleep(5000);
            return true;
        }
        /// <summary>
        /// Sends the UseRangesFromWeb command with argument 1 to the PLC's "channel" driver; the
        /// 4-second wait before it follows the switch into commissioning mode.
        /// </summary>
        private int UseRangesFromWeb()
        {
            System.Threading.Thread.Sleep(4000);
            // The driver is addressed by the 32-bit FNV-1 hash of its name, and the payload's
            // first byte is the command code from UPLCInternalBusDriverCommand.
            client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.UseRangesFromWeb, 1 }, out result, CancellationToken.None);
            Writelog("nastaven UseRangesFromWeb.");
            System.Threading.Thread.Sleep(500);
            return 0xf1;
        }
        /// <summary>
        /// First payload byte of the "channel" driver commands. Range takes four bytes of range
        /// settings, and ReadAI takes one byte choosing which input is read.
        /// </summary>
        public enum UPLCInternalBusDriverCommand : byte
        {
            Range = 1,
            CalibrateOffset = 2,
            CalibrateSpan = 3,
            UseRangesFromWeb = 4,
            ReadAI = 5
        }
        /// <summary>
        /// Two-point voltage calibration: offset taken at 0 V and span at 10 V from supply channel
        /// 2, each after the settle delay. It then reads the input at 5 V and needs 4990 to 5010
        /// mV. It repeats while reads fail or the result is out of range, as the retry counter
        /// allows.
        /// </summary>
        private bool CalibraceAI1_U(TreeNode node)
        {
            // This local counter hides the form's error flag inside the method and counts both
            // failed reads and failed range checks; the flag is set only through ShowError.
            int error = 0;
            int errormax = 5;
            while (true)
            {
                ModbusMaskWriteFunction(2, 10, 0x80, 0x00); //zakaz kalibracni pin
                ModbusMaskWriteFunction(3, 10, 0x1, 0x1); //pro read
                // The same range setting is sent for all four bytes, and each calibration method
                // sends its own value.
                client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.Range, 0x22, 0x22, 0x22, 0x22 }, out result, CancellationToken.None);
                Writelog("Nastaven Range, 0x22, 0x22, 0x22, 0x22.");
                ModbusMaskWriteFunction(2, 10, 0x80, 0x00); //zakaz kalibracni pin
                RIGOL_DB832A.CH2_SetVoltage(0);
                System.Threading.Thread.Sleep(1000);
                RIGOL_DB832A.CH2_Set_ON();
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                Writelog("Nastaven kalibrátor na 0V");
                // Offset is stored while the source sits at 0 V; the settle delay before it lets
                // the input reach that level.
                client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.CalibrateOffset }, out result, CancellationToken.None);
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                Writelog("nastavena počáteční hodnota rozsahu 0-10V");
                RIGOL_DB832A.CH2_SetVoltage(10);
                System.Threading.Thread.Sleep(1000);
                RIGOL_DB832A.CH2_Set_ON();
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                Writelog("Nastaven kalibrátor na 10V");
                // Span is stored with the source at 10 V, after offset, so the two points define
                // the scale.
                client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.CalibrateSpan }, out result, CancellationToken.None);
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                Writelog("nastavena konečná hodnota rozsahu 0-10V");
                RIGOL_DB832A.CH2_SetVoltage(5);
                RIGOL_DB832A.CH2_Set_ON();
                Writelog("Nastaven kalibrátor na 5V");
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                bool znovu = false;
                // A failed read is retried in place after 2 seconds while the counter is below 5.
                // When it reaches 5, the counter is bumped once more and znovu restarts the whole
                // calibration from the Range command.
                while (true)
                {
                    try
                    {
                        client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.ReadAI, 0x01 }, out result, CancellationToken.None);
                        // The reading is big-endian: bytes 0x13, 0x88 give 19*256 + 136 = 5000 mV,
                        // logged as 5.000 V.
                        AI_read1_V = 256 * result[0] + result[1]; Writelog("Změřena hodnota AI1 : " + (AI_read1_V / 1000F).ToString("####.000") + "V ,požadovaná hodnota 5V +- " + odchylka_napětí.ToString() + "V");
                    }
                    catch (Exception b)
                    {
                        Writelog("Chyba vycteni result" + b.Message.ToString());
                        if (error < errormax) { System.Threading.Thread.Sleep(2000); error++; continue; }
                        else if (error == errormax) { System.Threading.Thread.Sleep(2000); error++; znovu = true; }
                    }
                    break;
                }
                if (znovu) continue;
                RIGOL_DB832A.CH2_Set_OFF();
                // Clears the fixture bits used for the measurement before the result is judged, so
                // outputs are released on pass and on fail.
                ModbusMaskWriteFunction(2, 10, 0x01, 0x00); //zakaz kalibracni pin
                ModbusMaskWriteFunction(2, 10, 0x2000, 0x00); //zakaz kalibracni pin
                ModbusMaskWriteFunction(3, 10, 0x1, 0x00); //pro read
                node.Checked = false;
                // Window is 5000 ± 0.01*1000, so 4990 to 5010 mV. A reading of 5004 passes, and
                // 5012 retries or fails.
                if (AI_read1_V >= (5000 - (odchylka_napětí * 1000)) && AI_read1_V <= (5000 + (odchylka_napětí * 1000)))
                {
                    Writelog("Měření napětí odpovídá požadovanému rozsahu");
                    Writeprotocol("AI4", "Kalibrace 0-10V", "OK");
                    node.BackColor = Color.LightGreen;
                    return true;
                }
                // An out-of-range result reruns the whole calibration until the shared counter
                // reaches 5, then fails through ShowError.
                if (error >= errormax) break;
                error++;
            }
            Writelog("Měření neodpovídá požadovanému rozsahu");
            Writeprotocol("AI4", "Kalibrace 0-10V", "ERROR");
            node.BackColor = Color.Red;
            ShowError("Měření neodpovídá požadovanému rozsahu");
            return false;
        }
        /// <summary>
        /// Current calibration with the same structure and retry counter as the voltage one. Offset
        /// is taken at 0 V and span at 2.5 V from supply channel 2. It then checks at 1.25 V for a
        /// reading within 9950 to 10050, logged as 10 mA ± 0.05.
        /// </summary>
        bool CalibraceAI1_I(TreeNode node)
        {
            int error = 0;
            int errormax = 5;
            while (true)
            {
                client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.Range, 0x44, 0x44, 0x44, 0x44 }, out result, CancellationToken.None);
                Writelog("Nastaven Range, 0x44, 0x44, 0x44, 0x44.");
                ModbusMaskWriteFunction(2, 10, 0x80, 0x00); //zakaz kalibracni pin
                ModbusMaskWriteFunction(3, 10, 0x1, 0x00); //pro read
                RIGOL_DB832A.CH2_SetVoltage(0);
                RIGOL_DB832A.CH2_Set_ON();
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                Writelog("Nastaven kalibrátor na 0V");
                client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.CalibrateOffset }, out result, CancellationToken.None);
                Writelog("Kalibrace 0 mA");
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                RIGOL_DB832A.CH2_SetVoltage(2.500);
                System.Threading.Thread.Sleep(100);
                RIGOL_DB832A.CH2_Set_ON();
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                Writelog("Nastaven kalibrátor na 2.5V");
                client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.CalibrateSpan }, out result, CancellationToken.None);
                Writelog("Kalibrace 20mA");
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                RIGOL_DB832A.CH2_SetVoltage(1.25);
                RIGOL_DB832A.CH2_Set_ON();
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                Writelog("Nastaven kalibrátor na 1.25V");
                bool znovu = false;
                while (true)
                {
                    try
                    {
                        client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.ReadAI, 0x01 }, out result, CancellationToken.None);
                        // A 2-second pause after each read, before the value is decoded.
                        System.Threading.Thread.Sleep(2000);
                        // Counts are logged divided by 1000 as mA, so 10000 is shown as 10.000 mA.
                        AI_read1_I = 256 * result[0] + result[1]; Writelog("Změřena hodnota AI4 : " + (AI_read1_I / 1000F).ToString("####.000") + "mA ,požadovaná hodnota 10mA +- " + odchylka_proud.ToString() + "mA");
                    }
                    catch (Exception a)
                    {
                        Writelog("Chyba vycteni result" + a.Message.ToString());
                        if (error < errormax) { System.Threading.Thread.Sleep(2000); error++; continue; }
                        else if (error == errormax) { System.Threading.Thread.Sleep(2000); error++; znovu = true; }
                    }
                    break;
                }
                if (znovu) continue;
                ModbusMaskWriteFunction(2, 10, 0x80, 0x00); //uvolnit kalibracni pin
                ModbusMaskWriteFunction(3, 10, 0x01, 0x00); //pro read
                RIGOL_DB832A.CH2_Set_OFF();
                node.Checked = false;
                // Window is 10000 ± 0.05*1000, so 9950 to 10050; 10030 passes.
                if (AI_read1_I >= (10000 - (odchylka_proud * 1000)) && AI_read1_I <= (10000 + (odchylka_proud * 1000)))
                {
                    Writelog("Měření 0-20mA odpovídá požadovanému rozsahu");
                    Writeprotocol("AI4", "Kalibrace 0-20mA", "OK");
                    node.BackColor = Color.LightGreen;
                    return true;
                }
                if (error >= errormax) break;
                error++;
            }
            Writelog("Měření 0-20mA neodpovídá požadovanému rozsahu");
            Writeprotocol("AI4", "Kalibrace 0-20mA", "ERROR");
            node.BackColor = Color.Red;
            ShowError("Měření 0-20mA neodpovídá požadovanému rozsahu");
            return false;
        }
        /// <summary>
        /// Resistance calibration using fixture relays instead of the supply. Bit 0x01 of register
        /// 10 gives the offset point and bit 0x04 the span point. Bit 0x02 gives the check point,
        /// which must read 800.0 ± 1.5 ohm. The retry logic matches the voltage calibration.
        /// </summary>
        bool CalibraceAI1_1600Ohm(TreeNode node)
        {
            int error = 0;
            int errormax = 5;
            while (true)
            {
                // Bit 0x80 is set here for the resistance calibrations and cleared in the voltage
                // and current ones.
                ModbusMaskWriteFunction(2, 10, 0x80, 0x80); //puštění kalibračního pinu
                ModbusMaskWriteFunction(3, 10, 0x1, 0x00); //pro read
                client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.Range, 0x33, 0x33, 0x33, 0x33 }, out result, CancellationToken.None);
                Writelog("Nastaven Range, 0x33, 0x33, 0x33, 0x33.");
                // Each relay is switched off before the next is switched on, so only one reference
                // is connected when the driver is told to calibrate.
                ModbusMaskWriteFunction(2, 10, 0x01, 0x01);
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                Writelog("Připojeno 0 Ohm");
                client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.CalibrateOffset }, out result, CancellationToken.None);
                Writelog("Kalibrace 0 Ohm");
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                ModbusMaskWriteFunction(2, 10, 0x01, 0x00);
                Writelog("Odpojeno 0 Ohm");
                ModbusMaskWriteFunction(2, 10, 0x04, 0x04);
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                Writelog("Připojeno 1600 Ohm");
                client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.CalibrateSpan }, out result, CancellationToken.None);
                Writelog("Kalibrace 1600 Ohm");
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                ModbusMaskWriteFunction(2, 10, 0x04, 0x00);
                Writelog("Odpojeno 1600 Ohm");
                ModbusMaskWriteFunction(2, 10, 0x02, 0x02);
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                Writelog("Připojeno 800 Ohm");
                bool znovu = false;
                while (true)
                {
                    try
                    {
                        client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.ReadAI, 0x01 }, out result, CancellationToken.None);
                        // Counts are tenths of an ohm: 8003 is logged as 800.3 ohm.
                        AI_read1_1600 = 256 * result[0] + result[1]; Writelog("Změřena hodnota AI1: " + (AI_read1_1600 / 10F).ToString("####.0") + " ohm požadovaná hodnota 800 ohm +- " + odchylka_1600.ToString("####.0") + " ohm");
                    }
                    catch (Exception a)
                    {
                        Writelog("Chyba vycteni result" + a.Message.ToString());
                        if (error < errormax) { System.Threading.Thread.Sleep(2000); error++; continue; }
                        else if (error == errormax) { System.Threading.Thread.Sleep(2000); error++; znovu = true; }
                    }
                    break;
                }
                if (znovu) continue;
                ModbusMaskWriteFunction(2, 10, 0x02, 0x00); //zakaz kalibracni pin
                ModbusMaskWriteFunction(2, 10, 0x8000, 0x00); //zakaz kalibracni pin
                ModbusMaskWriteFunction(3, 10, 0x1, 0x00); //pro read
                Writelog("Odpojeno 800 Ohm");
                RIGOL_DB832A.CH2_Set_OFF();
                node.Checked = false;
                // Window is 8000 ± 1.5*10, so 7985 to 8015 tenths of an ohm.
                if (AI_read1_1600 >= (8000 - (odchylka_1600 * 10)) && AI_read1_1600 <= (8000 + (odchylka_1600 * 10)))
                {
                    Writelog("Měření 0-1600 Ohm odpovídá požadovanému rozsahu");
                    Writeprotocol("AI4", "Kalibrace 0-1600 Ohm", "OK");
                    node.BackColor = Color.LightGreen;
                    return true;
                }
                if (error >= errormax) break;
                error++;
            }
            Writelog("Měření 0-1600 neodpovídá požadovanému rozsahu");
            Writeprotocol("AI4", "Kalibrace 0-1600 Ohm", "ERROR");
            node.BackColor = Color.Red;
            ShowError("Měření 0-1600 neodpovídá požadovanému rozsahu");
            return false;
        }
        /// <summary>
        /// Same relay sequence as the 1600-ohm calibration, with its own range setting and bit 0x08
        /// for the span point. The check point is the same 800.0 ± 1.5 ohm through bit 0x02.
        /// </summary>
        bool CalibraceAI1_5000Ohm(TreeNode node)
        {
            int error = 0;
            int errormax = 5;
            while (true)
            {
                ModbusMaskWriteFunction(2, 10, 0x80, 0x80); //puštění kalibračního pinu
                ModbusMaskWriteFunction(3, 10, 0x1, 0x00); //pro read
                client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.Range, 0x55, 0x55, 0x55, 0x55 }, out result, CancellationToken.None);
                Writelog("Nastaven Range, 0x55, 0x55, 0x55, 0x55.");
                ModbusMaskWriteFunction(2, 10, 0x01, 0x01);
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                Writelog("Připojeno 0 Ohm");
                client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.CalibrateOffset }, out result, CancellationToken.None);
                Writelog("Kalibrace 0 Ohm");
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                ModbusMaskWriteFunction(2, 10, 0x01, 0x00);
                Writelog("Odpojeno 0 Ohm");
                // Bit 0x08 gives the span point for this range, where the other resistance
                // calibration uses bit 0x04.
                ModbusMaskWriteFunction(2, 10, 0x08, 0x08);
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                Writelog("Připojeno 5000 Ohm");
                client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.CalibrateSpan }, out result, CancellationToken.None);
                Writelog("Kalibrace 5000 Ohm");
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                ModbusMaskWriteFunction(2, 10, 0x08, 0x00);
                Writelog("Odpojeno 5000 Ohm");
                ModbusMaskWriteFunction(2, 10, 0x02, 0x02);
                System.Threading.Thread.Sleep(pauza_po_zmene_hodnoty);
                Writelog("Připojeno 800 Ohm");
                bool znovu = false;
                while (true)
                {
                    try
                    {
                        client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.ReadAI, 0x01 }, out result, CancellationToken.None);
                        AI_read1_5000 = 256 * result[0] + result[1]; Writelog("Změřena hodnota AI1: " + (AI_read1_5000 / 10F).ToString("####.0") + " ohm požadovaná hodnota 800 ohm +- " + odchylka_5000.ToString("####.0") + " ohm");
                    }
                    catch (Exception a)
                    {
                        Writelog("Chyba vycteni result" + a.Message.ToString());
                        if (error < errormax) { System.Threading.Thread.Sleep(2000); error++; continue; }
                        else if (error == errormax) { System.Threading.Thread.Sleep(2000); error++; znovu = true; }
                    }
                    break;
                }
                if (znovu) continue;
                ModbusMaskWriteFunction(2, 10, 0x02, 0x00); //zakaz kalibracni pin
                ModbusMaskWriteFunction(2, 10, 0x8000, 0x00); //zakaz kalibracni pin
                ModbusMaskWriteFunction(3, 10, 0x1, 0x00); //pro read
                Writelog("Odpojeno 800 Ohm");
                RIGOL_DB832A.CH2_Set_OFF();
                node.Checked = false;
                // Same 7985 to 8015 window as the other resistance check, since the same check
                // relay is used.
                if (AI_read1_5000 >= (8000 - (odchylka_5000 * 10)) && AI_read1_5000 <= (8000 + (odchylka_5000 * 10)))
                {
                    Writelog("Měření 0-5000 Ohm odpovídá požadovanému rozsahu");
                    Writeprotocol("AI4", "Kalibrace 0-500Ohm", "OK");
                    node.BackColor = Color.LightGreen;
                    return true;
                }
                if (error >= errormax) break;
                error++;
            }
            Writelog("Měření 0-5000 neodpovídá požadovanému rozsahu");
            Writeprotocol("AI4", "Kalibrace 0-500Ohm", "ERROR");
            node.BackColor = Color.Red;
            ShowError("Měření 0-5000 neodpovídá požadovanému rozsahu");
            return false;
        }
        /// <summary>
        /// Reads three inputs without switching any fixture output first, and checks each against
        /// its own target with ±2.5 ohm. Any failure leads to one more full pass. A second failure
        /// marks the node red and calls ShowError.
        /// </summary>
        private bool TestAI_1000Ohm(TreeNode node)
        {
            bool error = false;
            bool ok;
            // The local error flag allows exactly one repeat: the first failing pass sets it, and
            // the second failing pass breaks out.
            do
            {
                ok = true;
                Writelog("Připojeno 1000 Ohm");
                // The second payload byte chooses the input: 0x02, 0x04 and 0x08 are logged as
                // AI1, AI2 and AI3; the calibrations read with 0x01.
                client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.ReadAI, 0x02 }, out result, CancellationToken.None);
                AI_read2_1000 = 256 * result[0] + result[1];
                Writelog("Změřena hodnota AI1: " + (AI_read2_1000 / 10F).ToString("####.0") + " ohm požadovaná hodnota 991,0 ohm +- " + odchylka_1000.ToString("####.0") + " ohm");
                // Target 9910 ± 2.5*10 gives 9885 to 9935 tenths of an ohm; 9902 is logged as
                // 990.2 ohm and passes.
                if (AI_read2_1000 >= (9910 - (odchylka_1000 * 10)) && AI_read2_1000 <= (9910 + (odchylka_1000 * 10)))
                {
                    Writelog("Test AI1 (1000 Ohm) - OK");
                    Writeprotocol("AI1", "Test 1000 Ohm", "OK");
                }
                else
                {
                    Writelog("Test AI1 (1000 Ohm) - BAD");
                    Writeprotocol("AI1", "Test 1000 Ohm", "ERROR");
                    node.BackColor = Color.Red;
                    ok = false;
                }
                client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.ReadAI, 0x04 }, out result, CancellationToken.None);
                AI_read3_1000 = 256 * result[0] + result[1];
                Writelog("Změřena hodnota AI2: " + (AI_read3_1000 / 10F).ToString("####.0") + " ohm požadovaná hodnota 985,0 ohm +- " + odchylka_1000.ToString("####.0") + " ohm");
                if (AI_read3_1000 >= (9850 - (odchylka_1000 * 10)) && AI_read3_1000 <= (9850 + (odchylka_1000 * 10)))
                {
                    Writelog("Test AI2 (1000 Ohm) - OK");
                    Writeprotocol("AI2", "Test 1000 Ohm", "OK");
                }
                else
                {
                    Writelog("Test AI2 (1000 Ohm) - BAD");
                    Writeprotocol("AI2", "Test 1000 Ohm", "ERROR");
                    node.BackColor = Color.Red;
                    ok = false;
                }
                client.DriverCommand(plcAddr, ProtocolParser.GetStringFNV1Hash32("channel"), new byte[] { (byte)UPLCInternalBusDriverCommand.ReadAI, 0x08 }, out result, CancellationToken.None);
                AI_read4_1000 = 256 * result[0] + result[1];
                Writelog("Změřena hodnota AI3: " + (AI_read4_1000 / 10F).ToString("####.0") + " ohm požadovaná hodnota 990,0 ohm +- " + odchylka_1000.ToString("####.0") + " ohm");
                if (AI_read4_1000 >= (9900 - (odchylka_1000 * 10)) && AI_read4_1000 <= (9900 + (odchylka_1000 * 10)))
                {
                    Writelog("Test AI3 (1000 Ohm) - OK"); Writeprotocol("AI3", "Test 1000 Ohm", "OK");
                }
                else
                {
                    Writelog("Test AI3 (1000 Ohm) - BAD");
                    Writeprotocol("AI3", "Test 1000 Ohm", "ERROR");
                    node.BackColor = Color.Red;
                    ok = false;
                }
                // Registers 24 and 25 are each cleared in one bit after every pass, pass or fail.
                ModbusMaskWriteFunction(2, 24, 0x8000, 0x0000); //zakaz kalibracni pin ai1
                ModbusMaskWriteFunction(2, 25, 0x80, 0x00); //zakaz kalibracni pin ai0
                Writelog("Odpojeno 1000 Ohm");
                if (ok)
                {
                    node.BackColor = Color.LightGreen;
                    break;
                }
                else if (error) { break; }
                else { error = true; }
            } while (!ok);
            if (!ok) { node.BackColor = Color.Red; ShowError("Test AI (1000 Ohm) - BAD"); }
            node.Checked = false;
            return ok;
        }
        /// <summary>
        /// Checks digital outputs by looping them back to inputs through the fixture. It writes two
        /// complementary output patterns to the low byte of register 10 and reads input register 17
        /// after 5 seconds each. Every missing bit goes through ShowError, so only the first
        /// failure shows a dialog.
        /// </summary>
        private bool TestDIDO(TreeNode node)
        {
            node.BackColor = Color.LightGreen;
            // Only the low byte changes; every pattern in this method keeps bit 0x20 set, the bit
            // resetnapajeni sets to connect power.
            ModbusMaskWriteFunction(2, 10, 0xFF, 0x25); // DO1-DO3,DO5 on = 25hex
            System.Threading.Thread.Sleep(5000);
            ModbusReadFunction(2, 17);
            // For this pattern, bits 0x01, 0x04 and 0x10 of register 17 must be set.
            if ((values[0] & 0x1) > 0) { Writelog("DI1 - DO1 Test OK"); Writeprotocol("DI1 - DO1", "Test", "OK"); }
            else { Writelog("DI1 - DO1 Test ERROR"); Writeprotocol("DI1 - DO1", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST DI1 -DO1 - ERROR"); }
            if ((values[0] & 0x4) > 0) { Writelog("DI3 - DO3 Test OK"); Writeprotocol("DI3 - DO3", "Test", "OK"); }
            else { Writelog("DI3 - DO3 Test ERROR"); Writeprotocol("DI3 - DO3", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST DI3 - DO3 - ERROR"); }
            if ((values[0] & 0x10) > 0) { Writelog("DI5 - DO5 Test OK"); Writeprotocol("DI5 - DO5", "Test", "OK"); }
            else { Writelog("DI5 - DO5 Test ERROR"); Writeprotocol("DI5 - DO5", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST DI5 - DO5 - ERROR"); }
            // The second pattern is checked against bits 0x02, 0x08 and 0x20 of register 17.
            ModbusMaskWriteFunction(2, 10, 0xFF, 0x2A); // DO2,DO4,DO6 on = 2a hex
            System.Threading.Thread.Sleep(5000);
            ModbusReadFunction(2, 17);
            if ((values[0] & 0x2) > 0) { Writelog("DI2 - DO2 Test OK"); Writeprotocol("DI2 - DO2", "Test", "OK"); }
            else { Writelog("DI2 - DO2 Test ERROR"); Writeprotocol("DI2 - DO2", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST DI2 - DO2 - ERROR"); }
            if ((values[0] & 0x8) > 0) { Writelog("DI4 - DO4 Test OK"); Writeprotocol("DI4 - DO4", "Test", "OK"); }
            else { Writelog("DI4 - DO4 Test ERROR"); Writeprotocol("DI4 - DO4", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST DI4 - DO4 - ERROR"); }
            if ((values[0] & 0x20) > 0) { Writelog("DI6 - DO6 Test OK"); Writeprotocol("DI6 - DO6", "Test", "OK"); }
            else { Writelog("DI6 - DO6 Test ERROR"); Writeprotocol("DI6 - DO6", "Test", "ERROR"); node.BackColor = Color.Red; ShowError("TEST DI6 - DO6 - ERROR"); }
            ModbusMaskWriteFunction(2, 10, 0xFF, 0x20); //all DO off =0hex
            node.Checked = false;
            // Always returns true; a failure shows only in the node colour and the error flag.
            return true;
        }
        /// <summary>
        /// Checks both analog outputs at three fixture settings and reads them back through
        /// registers 18 and 19. Each reading must differ from the expected count by less than
        /// AO_mistake, and the read must not have failed. The expected pairs are 0/0, 10000/5000
        /// and 5000/10000.
        /// </summary>
        private void TestAO(TreeNode node)
        {
            node.BackColor = Color.LightGreen;
            // Low byte 0x20 is the setting read back as 0 V on both outputs; the 8-second wait
            // lets the outputs settle.
            ModbusMaskWriteFunction(2, 10, 0xff, 0x20); //nastav na 0 V
            System.Threading.Thread.Sleep(8000);
            ModbusReadFunction(2, 18);
            // Deviation at 0 V is the raw reading; the signed value divided by 1000 is logged in
            // volts.
            double chyba1 = Math.Abs((int)values[0]);
            double chyba2 = values[0]; chyba2 = chyba2 / 1000;
            String chyba3 = string.Format("{0:F3}", chyba2);
            // Non-short-circuit & still needs both conditions: deviation below 150 counts and no
            // read error. For example 120 passes, 150 fails.
            if (chyba1 < AO_mistake & !MODBUS.readerror) { Writelog("AO1 (0V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V" + "\t|OK|"); Writeprotocol("AO1", "Test 0V", "OK"); node.BackColor = Color.LightGreen; }
            else { Writelog("AO1 (0V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V" + "\t|BAD|"); Writeprotocol("AO1", "Test 0V", "ERROR"); node.BackColor = Color.Red; ShowError("AO1 (0V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V"); }
            ModbusReadFunction(2, 19);
            chyba1 = Math.Abs((int)values[0]);
            chyba2 = values[0]; chyba2 = chyba2 / 1000;
            chyba3 = string.Format("{0:F3}", chyba2);
            if (chyba1 < AO_mistake & !MODBUS.readerror) { Writelog("AO2 (0V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V" + "\t|OK|"); Writeprotocol("AO2", "Test 0V", "OK"); node.BackColor = Color.LightGreen; }
            else { Writelog("AO2 (0V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V" + "\t|BAD|"); Writeprotocol("AO2", "Test 0V", "ERROR"); node.BackColor = Color.Red; ShowError("AO2 (0V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V"); }
            System.Threading.Thread.Sleep(1000);
            // In this setting the first output reads against 10000 and the second against 5000.
            // Example: 10080 gives deviation 80, logged as 0.080 V, and passes.
            ModbusMaskWriteFunction(2, 10, 0xff, 0x25); //nastav na 10V
            System.Threading.Thread.Sleep(8000);
            ModbusReadFunction(2, 18);
            chyba1 = Math.Abs((int)values[0] - 10000);
            chyba2 = values[0] - 10000; chyba2 = chyba2 / 1000;
            chyba3 = string.Format("{0:F3}", chyba2);
            if (chyba1 < AO_mistake & !MODBUS.readerror) { Writelog("AO1 (10V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V" + "\t|OK|"); Writeprotocol("AO1", "Test 10V", "OK"); node.BackColor = Color.LightGreen; }
            else { Writelog("AO1 (10V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V" + "\t|BAD|"); Writeprotocol("AO1", "Test 10V", "ERROR"); node.BackColor = Color.Red; ShowError("AO1 (10V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V"); }

            ModbusReadFunction(2, 19);
            chyba1 = Math.Abs((int)values[0] - 5000);
            chyba2 = values[0] - 5000; chyba2 = chyba2 / 1000;
            chyba3 = string.Format("{0:F3}", chyba2);
            if (chyba1 < AO_mistake & !MODBUS.readerror) { Writelog("AO2 (5V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V" + "\t|OK|"); Writeprotocol("AO2", "Test 5V", "OK"); node.BackColor = Color.LightGreen; }
            else { Writelog("AO2 (5V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V" + "\t|BAD|"); Writeprotocol("AO2", "Test 5V", "ERROR"); node.BackColor = Color.Red; ShowError("AO2 (5V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V"); }
            System.Threading.Thread.Sleep(1000);
            // This setting swaps the targets: first output 5000, second 10000.
            ModbusMaskWriteFunction(2, 10, 0xff, 0x2a);
            System.Threading.Thread.Sleep(8000);
            ModbusReadFunction(2, 18);
            chyba1 = Math.Abs((int)values[0] - 5000);
            chyba2 = values[0] - 5000; chyba2 = chyba2 / 1000;
            chyba3 = string.Format("{0:F3}", chyba2);
            if (chyba1 < AO_mistake & !MODBUS.readerror) { Writelog("AO1 (5V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V" + "\t|OK|"); Writeprotocol("AO1", "Test 5V", "OK"); node.BackColor = Color.LightGreen; }
            else { Writelog("AO1 (5V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V" + "\t|BAD|"); Writeprotocol("AO1", "Test 5V", "ERROR"); node.BackColor = Color.Red; ShowError("AO1 (5V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V"); }
            ModbusReadFunction(2, 19);
            chyba1 = Math.Abs((int)values[0] - 10000);
            chyba2 = values[0] - 10000; chyba2 = chyba2 / 1000;
            chyba3 = string.Format("{0:F3}", chyba2);
            if (chyba1 < AO_mistake & !MODBUS.readerror) { Writelog("AO2 (10V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V" + "\t|OK|"); Writeprotocol("AO2", "Test 10V", "OK"); node.BackColor = Color.LightGreen; }
            else { Writelog("AO2 (10V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V" + "\t|BAD|"); Writeprotocol("AO2", "Test 10V", "ERROR"); node.BackColor = Color.Red; ShowError("AO2 (10V)" + "\t" + "Dev. pieces: " + chyba1.ToString() + "\tDevi. range: " + chyba3 + " V"); }
            // Back to the 0 V setting, so the board is left with outputs at rest.
            ModbusMaskWriteFunction(2, 10, 0xff, 0x20); //nastav na 0V
            node.Checked = false;
        }

        /// <summary>
        /// Reconnects, stops the PLC runtime and loads the firmware list. It releases the main
        /// board for programming on the server. With bit 0x10 of register 10 held, it programs
        /// designator "U6" through UploadChip. A failed release calls ShowError; a missing firmware
        /// list skips everything silently after FindFWs' own ShowError.
        /// </summary>
        private void NahraniSilabu(TreeNode node)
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
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false)); // připojíme se k PLC
                client.Login(plcAddr, "admin", "rw", "", 10); // provedeme autentifikaci uživatele a získáme "session" pro další komunikaci
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch { Writelog("Připojení a přihlášení plc selhalo."); }
            try
            {
                // A fixed 3-second pause follows the stop instead of waiting for the Halted state.
                client.StopPlcApplication(plcAddr);
                Writelog("zastavení chodu RT");
                System.Threading.Thread.Sleep(3000);
            }
            catch { Writelog("nezastavil se RT"); }
            if (FindFWs(FormStart.moduleID))
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writelog("Uvolnit DPS k programování?");
                TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserver[0] + "\r\n");
                if (datafromserver[0].Contains("OK"))
                {
                    Writelog("DPS uvolněna k programování.");
                    // Bit 0x10 stays set for the whole of UploadChip and is cleared afterwards
                    // whatever the result.
                    ModbusMaskWriteFunction(2, 10, 0x10, 0x10);//uvolním reset silabu pro programování první USB debug adapter
                    Writelog("SILAB usb debug adapter connected to SILAB IO (UNI) ...");
                    UploadChip("U6", node);
                    ModbusMaskWriteFunction(2, 10, 0x10, 0x00); //zrusim reset silabu first USB debug adapter
                    Writelog("SILAB usb debug adapter disconnected to SILAB IO (UNI)...");
                }
                else
                {
                    Writelog("DPS neuvolněna k programování.");
                    ShowError("DPS neuvolněna k programování.");
                }
                treeView1.Refresh();
                System.Windows.Forms.Application.DoEvents();
            }
        }
        /// <summary>
        /// Stops the PLC runtime, waits for Halted and resets the PLC to factory defaults. It logs
        /// out, disconnects and waits 20 seconds. Failures are only logged; any failure before the
        /// reset skips the reset.
        /// </summary>
        private void FinalniNastaveni()
        {
            try
            {
                client.Connect(new TcpConnectionParameters("192.168.1.10", 12346, false)); // připojíme se k PLC
                client.Login(plcAddr, "admin", "rw", "", 10); // provedeme autentifikaci uživatele a získáme "session" pro další komunikaci
                Writelog("Proběhlo připojení a přihlášení plc.");
            }
            catch { Writelog("Nepodařilo se připojit a přihlásit plc."); }
            try
            {
                client.StopPlcApplication(plcAddr);
                Writelog("zastavení chodu RT");
                WaitForState(client, plcAddr, EvaluatorState.Halted);
                Writelog("Mazání projektu.");
                // The factory reset removes the test project and settings loaded by the earlier
                // steps.
                client.ResetToFactoryDefaults(plcAddr);

                try
                {
                    client.Logout(plcAddr);
                    System.Threading.Thread.Sleep(1000);
                }
                catch { Writelog("Neproběhlo odhlášení"); }
                try
                {
                    client.Disconnect();
                    System.Threading.Thread.Sleep(1000);
                }
                catch { Writelog("Neproběhlo odpojení"); }
                // The 20-second pause after disconnect gives the PLC time for the reset before
                // EndTest cuts power.
                System.Threading.Thread.Sleep(20000);
                Writelog("Proběhlo smazání projektu.");
            }
            catch { Writelog("Nepodařilo se smazat projekt."); }
        }
        /// <summary>
        /// Runs only when no error was recorded. It registers every uploaded firmware id for the
        /// main board on the server. On a confirmed "OK;serial" reply it offers a TESTED label. The
        /// label uses the first firmware row's target product and the uploaded file path with fixed
        /// folder prefixes removed.
        /// </summary>
        private void CreateLabel(string idvyrobku)
        {
            if (!error)
            {
                // The trailing comma is removed from the id list: "12,15," becomes "12,15". An
                // empty list throws, because Remove gets index -1.
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + ADDRESSID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + uploadedFW.Remove(uploadedFW.Length - 1, 1), "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                // Registration counts only when the first line is exactly "OK;" followed by the
                // main serial; any other reply is shown and appended to the protocol.
                if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                {
                    TbProtokol.AppendText(DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n");
                    // Result 1 or anything other than 3 turns printlabel off, and later boards
                    // skip this dialog; result 3 prints and keeps it on.
                    if (printlabel)
                    {
                        FormWhatDoNext form5 = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        form5.ShowDialog();
                        switch (FormStart.returnvalue)
                        {
                            case 1: printlabel = false; break;
                            case 3:
                                // print atd.
                                string p2 = "Otestovano na: " + FormStart.kazetaNAME;
                                string p3 = "PN: " + FormStart.moduleID;
                                // The firmware text shows the first row's target product and the
                                // uploaded file path, with the two fixed folder prefixes removed.
                                string p4 = FormStart.FW[0, 4] + " " + uploadedFWfile.Replace(@"L:\WORK-Elektro\ISO\FW\", "").Replace(@"VYROBA\", "");
                                string p5 = FormStart.uzivatelJmeno;
                                string p6 = DateTime.Now.ToString();
                                string p7 = DPSmainserialnumber;
                                string p8 = "DPSSN: " + DPSmainserialnumber;
                                string p9 = "TESTED";
                                string p10 = "1";
                                string p12 = FormStart.printerNAME;
                                PrintLabelviamng Label = new PrintLabelviamng();
                                Label.Print(p2, p3, p4, p5, p6, p7, p8, p9, p10, p12);
                                printlabel = true;
                                break;
                            default: printlabel = false; break;
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0] + "\r\n");
                }
            }
        }
    }
}
