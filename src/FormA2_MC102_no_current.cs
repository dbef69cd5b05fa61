/*
 * Runs a production cycle for one board. Start reads the scanned board code, powers the board from
 * a networked lab supply and arms the ReadStart timer. That timer polls Modbus unit 2 register 12
 * bit 0x0001 and then runs Test on the UI thread. Test walks the eight tree nodes in order and
 * runs a step only while its node is checked; ShowError unchecks every node, so the first failure
 * skips all later steps, yet EndTest still uploads the protocol and log. Unit 1 answers as the
 * board under test. All Modbus traffic goes through small wrappers that share one values buffer.
 * After the cycle, ReadEnd waits for the board to go away and offers to start again.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using System.IO.Ports;
using System.ComponentModel;
using System.Drawing;

namespace AutoTester3
{
    public partial class FormA2_MC102_no_current : Form
    {
        private delegate void BarCodeEnd();

        /// <summary>
        /// Set only by ShowError and cleared only in Start. While true it suppresses further error
        /// dialogs, selects the red result in EndTest, keeps ReadEnd in its remove-board branch and
        /// makes Test email the log.
        /// </summary>
        private bool error;
        /// <summary>
        /// Comma-terminated list of firmware ids that UploadChip appends after each successful
        /// upload. Test resets it for every board, and CreateLabel sends it with the trailing comma
        /// trimmed. For example, ids 12 then 15 give 12,15, which is sent as 12,15.
        /// </summary>
        private string FWID;
        private string DPSname;
        private string DPSID;
        /// <summary>
        /// Scanned board code, copied from FormStart.qrcode after the scan dialog in Start. It keys
        /// every server request about this board and is printed on both kinds of label.
        /// </summary>
        private string DPSmainserialnumber;
        /// <summary>
        /// Path handed to the uploader on the latest attempt, set whether or not that attempt
        /// succeeded. CreateLabel prints it on the pass label.
        /// </summary>
        private string uploadedFWfile;
        private string testFW;
        /// <summary>
        /// Address text from the server, or the word default, set by SetAddress and printed on the
        /// pass label.
        /// </summary>
        private string ADDRESSvalue;
        /// <summary>
        /// Shared scratch buffer for server replies split into lines. Each request overwrites it,
        /// so a method must finish reading one reply before it calls the server again.
        /// </summary>
        private string[] datafromserver;
        /// <summary>
        /// Shared buffer for one reply line split on semicolons, reused by FindFWs and SetAddress.
        /// </summary>
        private string[] rozdelenaradka;

        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        private FindSettings findsetting = new FindSettings();
        private SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// One serial Modbus master for the whole form, opened in the constructor and closed in
        /// FormClosed. The wrappers below check its readerror and writeerror flags after each
        /// request.
        /// </summary>
        private Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// One-register buffer filled by ModbusReadFunction and by the read half of
        /// ModbusMaskWriteFunction. Callers test values[0] right after a read, because the next
        /// read or masked write overwrites it.
        /// </summary>
        private ushort[] values = new ushort[1];
        private string modulename = "MC102";
        /// <summary>
        /// Exact value that TestCommunication expects in unit 1 register 1 before the board counts
        /// as answering.
        /// </summary>
        private int moduleid = 802;
        /// <summary>
        /// Starts true and is not reset by Start. Once the operator declines a label in
        /// CreateLabel, no further label prompt appears while this form stays open.
        /// </summary>
        private bool printlabel = true;
        /// <summary>
        /// Address record id sent by CreateLabel; it stays 0 when the server has no address to
        /// assign.
        /// </summary>
        private string ADDRESSid = "0";
        /// <summary>
        /// Connection to the lab supply, opened and configured by StartTestRigol on every Start.
        /// </summary>
        private scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();

        /// <summary>
        /// Opens the serial Modbus master with the port and baud rate from the MasterCOM and
        /// MasterBaudrate settings, 8 data bits, no parity and one stop bit. The port stays open
        /// for the life of the form.
        /// </summary>
        public FormA2_MC102_no_current()
        {

            InitializeComponent();
            MODBUS.Open(findsetting.FindValueOf("MasterCOM"),
                  Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")),
                  8,
                  Parity.None,
                  StopBits.One);
        }

        /// <summary>
        /// Prepares one cycle and runs on form load and again when the operator chooses to test
        /// another board. It resets the protocol, log and step tree, then reads the scanned code
        /// and powers the board. It writes 4 to unit 2 register 9, clears error and enables
        /// ReadStart, which waits for the board before Test runs.
        /// </summary>
        private void Start()
        {
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
            // Every node is checked again and turned grey, so each new board runs every step.
            // FindPeriferie repeats this reset and then decides node 2.
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = true;
                node.BackColor = System.Drawing.Color.LightGray;
            }
            treeView1.SelectedNode = null;
            treeView1.Refresh();
            this.Text = FormStart.moduleNAME;
            FindPeriferie(FormStart.moduleID);

            findpic.FIND("automat", splitContainer3.Panel2, this.Name);
            KillProcess nprog = new KillProcess("qbp");
            // qrcode is cleared before the dialog so that the value read afterwards comes from
            // this scan and not from the previous board.
            FormStart.qrcode = null;
            FormQRCode qrcode = new FormQRCode("Načti DPS");
            qrcode.ShowDialog();
            DPSmainserialnumber = FormStart.qrcode;
            // PadLeft pads only the logged copy; for example, 1234 is shown as 001234.
            // DPSmainserialnumber keeps the scanned text unchanged for the server requests.
            TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Načtena DPS s číslem " + (DPSmainserialnumber ?? "").PadLeft(6, '0') + "\r\n");

            // The supply is set up before the fixture register write and before ReadStart is
            // armed. If its identity check fails, only a message is shown and Start carries on.
            StartTestRigol();

            // A full mask replaces unit 2 register 9 with 4. Test and nahraniNEC write the same 4
            // back after each programming session, and EndTest clears the register to 0.
            ModbusMaskWriteFunction(2, 9, 65535, 4);
            // error is cleared here and not in Test, so a failure stays latched through EndTest
            // and ReadEnd until the next Start. ReadStart then polls every 500 ms.
            error = false;
            ReadStart.Enabled = true;

        }
        /// <summary>
        /// Runs the enabled steps for one board in tree order, each guarded by its node's Checked
        /// flag. Node indices follow the designer order: 0 test firmware, 1 communication, 2
        /// digital I/O, 3 temperature, 4 final firmware, 5 parameter file, 6 address, 7 server
        /// record and label. Reordering the designer nodes changes which step each index runs.
        /// EndTest always runs, ReadEnd is then armed, and after any failure the log text is
        /// emailed.
        /// </summary>
        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            BtInfo.Visible = false;
            // FWID is rebuilt for every board; only successful uploads through UploadChip add to
            // it.
            FWID = "";
            // The setting must be exactly the lowercase text true to clear the bit with value 8 in
            // unit 2 register 9. Any other text, including True, takes the else branch and sets
            // that bit. The other bits of the register are kept in both cases.
            if (findsetting.FindValueOf("ExternalSensor") == "true")
            {
                ModbusMaskWriteFunction(2, 9, 8, 0);
                Writelog("Odpojení externího čidla ve fixtuře");
            }
            else
            {
                ModbusMaskWriteFunction(2, 9, 8, 8);
                Writelog("Připojení externího čidla ve fixtuře");
            }

            //programování testovací FW

            if (treeView1.Nodes[0].Checked)
            {
                //Upload test FW

                datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=69", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // The first reply line holds the test firmware path, and doubled backslashes
                // collapse to single ones, so a\\b becomes a\b. A reply containing the word error
                // sends the branch below to the final firmware instead.
                try
                {
                    testFW = datafromserver[0].Replace("\\\\", "\\");
                    Writelog("vyhledání testovací FW: " + testFW);
                }
                catch
                {
                    testFW = "";
                }
                // With no test firmware configured, the final firmware is programmed here and node
                // 4 is unchecked so it is not programmed twice. The communication, I/O and
                // temperature steps then run against the final firmware.
                if (!testFW.Contains("error"))
                {
                    Writelog("Nahrávám testovací FW: " + testFW);
                    // Writing 20 to unit 2 register 9 with a full mask and waiting one second
                    // comes before programming, and 4 is written back afterwards. nahraniNEC uses
                    // the same pair around the final upload.
                    ModbusMaskWriteFunction(2, 9, 65535, 20);
                    System.Threading.Thread.Sleep(1000);
                    TbLog.AppendText(DateTime.Now.ToString() + ": NEC minicube2 connected...\r\n");
                    // The processor name is a fixed string here, while the final upload finds its
                    // processor through the firmware and processor tables in UploadChip. The
                    // return value is not read; failures reach the cycle through ShowError.
                    UploadTestNEC("78F0503.prm", testFW);
                    ModbusMaskWriteFunction(2, 9, 65535, 4);
                    TbLog.AppendText(DateTime.Now.ToString() + ": NEC minicube2 disconnected...\r\n");
                }
                else
                {
                    Writelog("Nahrávám finální FW.");
                    nahraniNEC(treeView1.Nodes[0]);
                    treeView1.Nodes[4].Checked = false; //vypne se upload FW ve fázi uploadu testovacího FW
                }
            }
            //testovací testy
            if (treeView1.Nodes[1].Checked)
            {
                // DoEvents lets the tree colours and log repaint between blocking steps. ReadStart
                // is already disabled at this point, so its tick cannot start a second Test.
                TestCommunication(treeView1.Nodes[1]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[2].Checked)
            {
                TestDIDO(treeView1.Nodes[2]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[3].Checked)
            {
                TestTemperature(treeView1.Nodes[3]);
            }

            //konec testovacích testů
            //Nahrání finální FW
            if (treeView1.Nodes[4].Checked)
            {
                nahraniNEC(treeView1.Nodes[4]);    //nahrání FW
            }

            //Upload parametrizačního souboru
            if (treeView1.Nodes[5].Checked)
            {
                // Node 5, labelled as the register list in the designer, runs the parameter file
                // upload.
                UploadParametrizace(treeView1.Nodes[5]);
            }
            //přidělení adresy
            if (treeView1.Nodes[6].Checked)
            {
                SetAddress(treeView1.Nodes[6]);
            }

            if (treeView1.Nodes[7].Checked)
            {
                //vytisknout štítek
                CreateLabel(FormStart.moduleID, treeView1.Nodes[7]);   // create label
            }
            // EndTest runs even after a failure, because ShowError only unchecks the step nodes.
            // ReadEnd is armed only after EndTest has cleared unit 2 register 9 and shown the
            // result. The emailed log includes the lines EndTest added.
            EndTest();
            ReadEnd.Enabled = true;
            treeView1.SelectedNode = null;
            if (error) email.SEND(this.Name, TbLog.Text);
        }

        /// <summary>
        /// Programs the board with the firmware that the uploader finds for the given processor
        /// name. It returns 1 on success, or 0 after reporting through ShowError. It is public,
        /// with one string parameter and an int result, because UploadChip calls it by name through
        /// Type.GetMethod, which finds only public methods, and compares the result to 1. Exit code
        /// 1 succeeds, 2 fails at once, and 0, 3 or any other code is retried until three attempts
        /// have been made.
        /// </summary>
        public int UploadNEC(string oznaceniprocesoru)
        {

            // repete counts retries, so the loop gives up when i reaches repete + 1. For example,
            // codes 3, 3, 3 end in ShowError and 0, while codes 3, 1 return 1 on the second
            // attempt.
            int repete = 2;
            int i = 0;
            while (true)
            {
                i++;
                TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading..." + i.ToString() + "#\r\n");
                // A fresh uploader is made for every attempt. FoundFW has to run before Upload,
                // because Upload takes procesortype and lastfirmware from the same object after
                // the lookup.
                NEC NEC_UPLOAD = new NEC();
                NEC_UPLOAD.FoundFW(oznaceniprocesoru);
                NEC_UPLOAD.Upload(NEC_UPLOAD.procesortype, NEC_UPLOAD.lastfirmware);
                uploadedFWfile = NEC_UPLOAD.lastfirmware;
                TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading exit code:" + NEC_UPLOAD.exitcode + "\r\n");
                switch (NEC_UPLOAD.exitcode)
                {
                    case 0:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error!\t\t\t|BAD|\r\n");
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Není připojen procesor!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": Možné příčiny: Neočištěné piny programovacího konektoru\r\n");
                        // Each failed attempt has already written its protocol and log lines, so a
                        // board that succeeds on a retry keeps the earlier failure lines in its
                        // protocol.
                        if (i == (repete + 1))
                        {
                            ShowError("NEC uploading |BAD - Není připojen procesor!|");
                            return 0;
                        }
                        else
                        {
                            continue;
                        }

                    case 1:
                        treeView1.Nodes[0].BackColor = Color.LightGreen;
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading ended! - Modul naprogramován!\t\t\t|OK|\r\n");
                        return 1;

                    case 2:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Nebyl nalezen programovací software!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error! - Nebyl nalezen programovací software! \t\t\t|BAD|\r\n");
                        ShowError("NEC uploading |BAD - Nebyl nalezen programovací software!|");
                        return 0;

                    case 3:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Chyba programátoru!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error! - Chyba programátoru! \t\t\t|BAD|\r\n");
                        if (i == (repete + 1))
                        {
                            ShowError("NEC uploading error! - Chyba programátoru!");
                            return 0;
                        }
                        else
                        {
                            continue;
                        }
                    default:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Chyba scriptu!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error! - Chyba scriptu! \t\t\t|BAD|\r\n");
                        if (i == (repete + 1))
                        {
                            ShowError("NEC uploading error! - Chyba scriptu!");
                            return 0;
                        }
                        else
                        {
                            continue;
                        }

                }
            }
        }
        /// <summary>
        /// Follows the same retry rules and return values as UploadNEC, but the caller supplies the
        /// processor type and firmware path, so no lookup happens. uploadedFWfile records the given
        /// path. It takes two parameters, so it cannot serve as a method name in the processor
        /// table, which UploadChip invokes with one string.
        /// </summary>
        public int UploadTestNEC(string procesortype, string testFW)
        {
            int repete = 2;
            int i = 0;
            while (true)
            {
                i++;
                TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading..." + i.ToString() + "#\r\n");
                NEC NEC_UPLOAD = new NEC();
                NEC_UPLOAD.Upload(procesortype, testFW);
                uploadedFWfile = testFW;
                TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading exit code:" + NEC_UPLOAD.exitcode + "\r\n");
                switch (NEC_UPLOAD.exitcode)
                {
                    case 0:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error!\t\t\t|BAD|\r\n");
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Není připojen procesor!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": Možné příčiny: Neočištěné piny programovacího konektoru\r\n");
                        if (i == (repete + 1))
                        {
                            ShowError("NEC uploading |BAD - Není připojen procesor!|");
                            return 0;
                        }
                        else
                        {
                            continue;
                        }

                    case 1:
                        treeView1.Nodes[0].BackColor = Color.LightGreen;
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading ended! - Modul naprogramován!\t\t\t|OK|\r\n");
                        return 1;

                    case 2:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Nebyl nalezen programovací software!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error! - Nebyl nalezen programovací software! \t\t\t|BAD|\r\n");
                        ShowError("NEC uploading |BAD - Nebyl nalezen programovací software!|");
                        return 0;

                    case 3:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Chyba programátoru!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error! - Chyba programátoru! \t\t\t|BAD|\r\n");
                        if (i == (repete + 1))
                        {
                            ShowError("NEC uploading error! - Chyba programátoru!");
                            return 0;
                        }
                        else
                        {
                            continue;
                        }
                    default:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Chyba scriptu!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error! - Chyba scriptu! \t\t\t|BAD|\r\n");
                        if (i == (repete + 1))
                        {
                            ShowError("NEC uploading error! - Chyba scriptu!");
                            return 0;
                        }
                        else
                        {
                            continue;
                        }

                }
            }
        }

        /// <summary>
        /// Checks one digital input and one digital output of the board, each in both states. First
        /// it expects bit 0x200 of unit 1 register 7 to be clear. It then drives unit 1 registers
        /// 10 and 11, waits five seconds and expects bit 0x2 of unit 2 register 12 to be clear.
        /// Next it sets bit 0x40 of unit 2 register 9, rewrites registers 10 and 11, waits again
        /// and expects both bits set. It ends by restoring the first-phase values.
        /// </summary>
        private void TestDIDO(TreeNode node)
        {
            Writelog("Vyčtení DI:");
            // ModbusReadFunction leaves the register in values[0], which is tested at once because
            // the masked writes below reuse the same buffer.
            ModbusReadFunction(1, 7);

            // Only bit 0x200 is judged. For example, a reading of 0x0201 fails this first check,
            // because 0x0201 & 0x200 gives 0x200.
            if ((values[0] & 0x200) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI OFF\t\t\t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI \t\t\t\t\t\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI OFF\t\t\t\t\t|BAD|\r\n");
                TbProtokol.AppendText("Test DI \t\t\t\t\t\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test DI BAD");
                node.Checked = false;
            }
            Writelog("Nastavení DO:");
            //nastavit DO
            ModbusMaskWriteFunction(1, 10, 0x2, 0x2);
            ModbusMaskWriteFunction(1, 11, 65535, 100);
            System.Threading.Thread.Sleep(5000);

            // The output is read back on unit 2, not on the board. Bit 0x2 of unit 2 register 12
            // must be clear in this phase, while bit 0x1 of the same register is the bit the
            // timers poll for the board.
            ModbusReadFunction(2, 12);
            if ((values[0] & 0x0002) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO OFF\t\t\t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO \t\t\t\t\t\t|OK|\r\n");
                treeView1.Nodes[2].BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO OFF\t\t\t\t\t|BAD|\r\n");
                TbProtokol.AppendText("Test DO \t\t\t\t\t\t|BAD|\r\n");
                treeView1.Nodes[2].BackColor = Color.Red;
                ShowError("Test DO BAD");
            }

            // Second phase: bit 0x40 of unit 2 register 9 is set with the other bits kept, unit 1
            // register 10 is replaced with 2 as a whole, and register 11 is set to 0. After five
            // seconds, both the input bit and the output bit are expected set.
            ModbusMaskWriteFunction(2, 9, 0x0040, 0x0040);
            ModbusMaskWriteFunction(1, 10, 65535, 2);
            ModbusMaskWriteFunction(1, 11, 65535, 0);

            System.Threading.Thread.Sleep(5000);

            ModbusReadFunction(1, 7);
            // The test is > 0 on the masked value, so any reading with bit 0x200 set passes, for
            // example 0x0200 or 0xFFFF.
            if ((values[0] & 0x0200) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI ON\t\t\t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI \t\t\t\t\t\t|OK|\r\n");
                treeView1.Nodes[2].BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI ON\t\t\t\t\t|BAD|\r\n");
                TbProtokol.AppendText("Test DI \t\t\t\t\t\t|BAD|\r\n");
                treeView1.Nodes[2].BackColor = Color.Red;
                ShowError("Test DI BAD");
            }

            ModbusReadFunction(2, 12);
            if ((values[0] & 0x0002) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO ON\t\t\t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO \t\t\t\t\t\t|OK|\r\n");
                treeView1.Nodes[2].BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO ON\t\t\t\t\t|BAD|\r\n");
                TbProtokol.AppendText("Test DO \t\t\t\t\t\t|BAD|\r\n");
                treeView1.Nodes[2].BackColor = Color.Red;
                ShowError("Test DO BAD");
            }

            // Restores the first-phase values: 0x40 is cleared on unit 2, and bit 2 of register 10
            // plus register 11 = 100 are set on unit 1. TestTemperature clears 0x40 again before
            // it measures.
            ModbusMaskWriteFunction(2, 9, 0x0040, 0x0000);
            ModbusMaskWriteFunction(1, 10, 0x2, 0x2);
            ModbusMaskWriteFunction(1, 11, 65535, 100);
        }

        /// <summary>
        /// Reads the board temperature from unit 1 register 21 after clearing bit 0x40 of unit 2
        /// register 9 and waiting three seconds. It passes only strictly between 18 and 35 degrees,
        /// so exactly 18.00 or 35.00 fails.
        /// </summary>
        private void TestTemperature(TreeNode node)
        {
            ModbusMaskWriteFunction(2, 9, 0x0040, 0x0000);
            System.Threading.Thread.Sleep(3000);
            ModbusReadFunction(1, 21);
            Int64 intvalue = 0;
            // The cast to Int16 treats the register as signed before widening, so 0xFF38 becomes
            // -200 instead of 65336.
            intvalue = (Int16)values[0];
            // ~x + 1 is -x in two's complement, and dividing by -100 flips the sign back, so the
            // result is the signed register value divided by 100. For example, 2350 gives 23.50
            // and -200 gives -2.00.
            double temp1 = Convert.ToDouble(~intvalue + 1) / -100;

            // The non-short-circuit & evaluates both comparisons; the outcome is the same as with
            // &&.
            if ((temp1 < 35) & (temp1 > 18))
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test temperature " + string.Format("{0:F2}", temp1) + "°C\t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test temperature \t\t\t\t\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test temperature " + string.Format("{0:F2}", temp1) + "°C\t\t\t|BAD|\r\n");
                TbProtokol.AppendText("Test temperature \t\t\t\t\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test temperature BAD");
                node.Checked = false;
            }
        }

        /// <summary>
        /// Passes only when unit 1 register 1 holds exactly moduleid. Any other value, such as 801,
        /// turns the node red and calls ShowError. Unlike the other tests, it writes only to the
        /// log and not to the protocol.
        /// </summary>
        private bool TestCommunication(TreeNode node)
        {
            ModbusReadFunction(1, 1);
            if (values[0] == moduleid)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MC102 communication  \t\t\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MC102 communication  \t\t\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test communication BAD");
                node.Checked = false;
                return false;
            }

        }

        /// <summary>
        /// Uploads the protocol and log with the error flag, then shows the large OK or ERROR
        /// panel, pulses unit 2 register 11 on a pass and finally clears unit 2 register 9. The
        /// uploads happen first, so the closing remove-board line appears only in the on-screen log
        /// and in the email that Test sends afterwards.
        /// </summary>
        private void EndTest()
        {
            try
            {
                //Protokol a Log
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);

                if (!error)
                {
                    BtInfo.BackColor = System.Drawing.Color.Green;
                    BtInfo.Text = "OK";
                    BtInfo.Visible = true;

                    // On a pass, unit 2 register 11 alternates between 0xF00 and 0 twice with 100
                    // ms gaps and ends at 0. The whole register is replaced each time.
                    ModbusMaskWriteFunction(2, 11, 65535, 0xF00);
                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 11, 65535, 0);
                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 11, 65535, 0xF00);
                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 11, 65535, 0);
                }
                else
                {
                    BtInfo.BackColor = System.Drawing.Color.Red;
                    BtInfo.Text = "ERROR";
                    BtInfo.Visible = true;

                }
                // Unit 2 register 9 is cleared as a whole after either result, undoing the 4
                // written in Start and any bits set during the steps.
                ModbusMaskWriteFunction(2, 9, 65535, 0);
                Writelog("Odeberte desku...");
                TbLog.Refresh();
            }

            catch (InvalidCastException)
            {
                // Both catches only show a message box and leave error untouched, so an upload
                // failure here does not turn a passing board into a failure.
                MessageBox.Show("Resource selected must be a message-based session");
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private void SetRegisterList(TreeNode node)
        {
            ushort adresa = 0;
            ushort hodnota = 0;
            TbLog.AppendText(DateTime.Now.ToString() + ": Set parametr file... \r\n");
            try
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=parametrizacni_soubor&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (datafromserver[0] == "false")
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Žádný parametrizační soubor.\r\n");
                    TbProtokol.AppendText(DateTime.Now.ToString() + " REG: Žádný parametrizační soubor.\r\n");
                    node.BackColor = System.Drawing.Color.LightGray;
                    node.Checked = false;
                }
                else
                {
                    node.BackColor = System.Drawing.Color.LightGreen;
                    node.Checked = false;
                    for (ushort i = 0; i < datafromserver.Length; i++)
                    {
                        string[] radka = datafromserver[i].Replace(" ", "").Split(';');
                        adresa = Convert.ToUInt16(Convert.ToUInt16(radka[0]) + 1); //adresa je posunutá o +j, řádky od 1->2 atd.
                        hodnota = (ushort)new UInt16Converter().ConvertFromString(radka[1]);
                        ModbusWriteFunction(1, adresa, hodnota);
                        if (MODBUS.writeerror)
                        {
                            TbLog.AppendText(DateTime.Now.ToString() + ": Setting register: " + adresa + " : " + radka[1] + " (dec) \t\t|BAD|\r\n");
                            TbProtokol.AppendText(DateTime.Now.ToString() + " REG: CHYBA " + adresa + " : " + radka[1] + " (dec)\r\n");
                            node.BackColor = System.Drawing.Color.Red;
                            treeView1.Refresh();
                            ShowError("Setting register: " + adresa + " : " + radka[1] + " (dec)|BAD|\r\n");
                        }
                        else
                        {
                            TbLog.AppendText(DateTime.Now.ToString() + ": Setting register: " + adresa + " : " + radka[1] + " (dec) \t\t|OK|\r\n");
                            TbProtokol.AppendText(DateTime.Now.ToString() + " REG: OK " + adresa + " : " + radka[1] + " (dec)\r\n");
                        }
                    }
                    //zapsat do eeprom
                    ModbusMaskWriteFunction(1, 3, 1, 1);
                    ModbusWriteFunction(1, adresa, hodnota);
                    TbLog.AppendText(DateTime.Now.ToString() + ": Write to eeprom:  \t\t\t|OK|\r\n");
                    TbProtokol.AppendText(DateTime.Now.ToString() + " EEPROM: Zápis do eeprom - OK\r\n");
                }
            }
            catch
            {
                ShowError("Setting register!register:" + adresa + " hodnota:" + hodnota);
            }
            treeView1.Refresh();
        }

        /// <summary>
        /// Writes the order's parameter file into the board and then stores it. Each reply line is
        /// register;value, with the value in hex after an 0x prefix or else decimal; for example,
        /// 5;0x1F writes 31 to register 6. Writes call MODBUS.WriteFunction directly instead of the
        /// wrappers. Any exception, whether a parse error or exhausted retries, turns the node red
        /// through ShowError. A reply of false means no file: the node turns grey and no error is
        /// raised.
        /// </summary>
        private void UploadParametrizace(TreeNode node)
        {

            datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=parametrizacni_soubor&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            ushort adresa = 0;
            ushort hodnota = 0;
            // Both retry counters are declared once per call, so the three retries of each are
            // shared by the whole file and not granted per line. Two retries used on one line
            // leave one for all later lines.
            int repete1 = 0;
            int repete2 = 0;
            try
            {
                if (datafromserver[0] != "false")
                {

                    Writelog("Počet parametrů: " + datafromserver.Length.ToString());
                    for (ushort i = 0; i < datafromserver.Length; i++)
                    {

                        if (datafromserver[i] == "") continue;
                        string[] radka = datafromserver[i].Split(';');
                        // Tabs are stripped from the value field only.
                        radka[1] = radka[1].Replace("\t", "");
                        // The register text must fit Int16: 0 to 32767 map to 1 to 32768, and
                        // larger text throws OverflowException, which the catch below handles.
                        adresa = Convert.ToUInt16(Convert.ToInt16(radka[0]) + 1); //adresa je posunutá o +j, řádky od 1->2 atd.
                        // Contains, not StartsWith, selects hex. Every 0x is removed and the rest
                        // is parsed in base 16, so 0x00FF gives 255. Decimal text above 65535
                        // throws OverflowException.
                        if (radka[1].Contains("0x"))
                        {
                            hodnota = Convert.ToUInt16(radka[1].Replace("0x", ""), 16);
                        }
                        else
                        {
                            hodnota = Convert.ToUInt16(radka[1], 10);
                        }

                        MODBUS.WriteFunction(1, adresa, hodnota, TbLog);
                        // Each failed write is logged and marked ERROR in the protocol before its
                        // retry, so one line can leave several ERROR lines followed by an OK line.
                        while (MODBUS.writeerror)
                        {
                            Writelog("Parametrizace - REG: " + adresa + " VALUE: " + hodnota + "(0x" + hodnota.ToString("X2") + ") - ERROR");
                            Writeprotocol("PARAM", adresa + " VALUE: " + hodnota + "(0x" + hodnota.ToString("X2") + ")", "ERROR");
                            if (repete1 < 3)
                            {
                                repete1++;
                                MODBUS.WriteFunction(1, adresa, hodnota, TbLog);
                            } else
                            {
                                // The ArgumentException carries modbusStatus as its message and
                                // jumps to the catch below, which ends the whole upload.
                                throw new System.ArgumentException(MODBUS.modbusStatus, "Error");
                            }
                        }
                        Writelog("Parametrizace - REG: " + adresa + " VALUE: " + hodnota + "(0x" + hodnota.ToString("X2") + ") - OK");
                        Writeprotocol("PARAM", adresa + " VALUE: " + hodnota + "(0x" + hodnota.ToString("X2") + ")", "OK");
                    }
                    //zapsat do eeprom
                    while (true)
                    {
                        // To store the file, the bit with value 1 in unit 1 register 3 is set
                        // first, with the other bits kept, and then the last parameter is written
                        // again. adresa and hodnota still hold the final line's values. A failure
                        // at either step uses the shared repete2 budget and restarts from the
                        // masked write.
                        MODBUS.MaskWriteFunction(1, 3, 1, 1, TbLog);
                        if (MODBUS.writeerror)
                        {
                            if (repete2 < 3)
                            {
                                repete2++;
                                continue;
                            }
                            throw new System.ArgumentException(MODBUS.modbusStatus, "Error");
                        }
                        MODBUS.WriteFunction(1, adresa, hodnota, TbLog);
                        if (!MODBUS.writeerror)
                        {
                            break;
                        }
                        if (repete2 < 3)
                        {
                            repete2++;
                        }
                        else
                        {
                            throw new System.ArgumentException(MODBUS.modbusStatus, "Error");
                        }
                    }
                    Writelog("Parametrizace: Nahrán parametrizační soubor.");
                    Writeprotocol("PARAM:", "Nahrán parametrizační soubor.", "OK");

                    node.BackColor = System.Drawing.Color.LightGreen;
                }
                else
                {
                    Writelog("Parametrizace: Nebyl nalezen žádný parametrizační soubor.");
                    Writeprotocol("PARAM:", "Nebyl nalezen žádný parametrizační soubor", "X");
                    node.BackColor = System.Drawing.Color.LightGray;
                }
            }
            catch (Exception e)
            {
                Writeprotocol("PARAM:", "Chyba při nahrávání parametrizačního souboru!", "ERROR");
                ShowError("Chyba při nahrávání parametrizačního souboru!\r\n" + e);
                node.BackColor = System.Drawing.Color.Red;
            }
            // The node is unchecked on every path, including after an error.
            node.Checked = false;
        }

        /// <summary>
        /// Assigns an address to the board. It first asks the server whether the board already
        /// holds one and offers to release it; declining reports an error and stops. It then
        /// requests an address for the order item. A reply of false leaves the board on its default
        /// and ADDRESSid at 0. Otherwise the address is written into unit 1 and kept in ADDRESSid
        /// and ADDRESSvalue for CreateLabel.
        /// </summary>
        private void SetAddress(TreeNode node)
        {
            //nejdříve přečíst jestli už DPS nemá přidělenou adresu
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The second reply line (index 1) carries the board record. Field 4 other than 0 means
            // an address is already assigned, and field 5 is the address shown to the operator.
            rozdelenaradka = datafromserver[1].Split(';');
            if (rozdelenaradka[4] != "0")
            {
                DialogResult dialogResult = MessageBox.Show("DPS již obsahuje přiřazenou adresu: " + rozdelenaradka[5] + "\r\n Uvolnit adresu z DPS?", "Uvolnit adresu z DPS?", MessageBoxButtons.YesNo);
                if (dialogResult == DialogResult.Yes)
                {
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(';');
                    Writelog("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber);
                    Writelog(datafromserver[0]);
                    // The release reply is checked case-insensitively for ok anywhere in its first
                    // field. If the check fails, ShowError is called, but the new address is still
                    // requested and written below.
                    if (rozdelenaradka[0].ToLower().Contains("ok"))
                    {
                        Writelog("Smazání přiřazené adresy: " + rozdelenaradka[0]);
                        node.BackColor = System.Drawing.Color.LightGray;
                    }
                    else
                    {
                        Writelog("Smazání přiřazené adresy neproběhlo. " + rozdelenaradka[0]);
                        ShowError("Smazání přiřazené adresy neproběhlo.\r\n" + rozdelenaradka[0]);
                    }
                }
                else
                {
                    ShowError("DPS již obsahuje přiřazenou adresu!" + rozdelenaradka[5]);
                    node.Checked = false;
                    return;
                }

            }

            datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=adresa&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(';');
            // Only the first field of the first line is compared to false. Otherwise the assigned
            // address sits on the second line as id;value;description.
            if (rozdelenaradka[0] == "false")
            {
                //neni k dipozici adresace
                ADDRESSid = "0";
                ADDRESSvalue = "default";
                Writelog("Set address: default");
                node.BackColor = System.Drawing.Color.LightGray;
            }
            else
            {
                //je k dispozici adresace
                rozdelenaradka = datafromserver[1].Split(';');
                ADDRESSid = rozdelenaradka[0];
                ADDRESSvalue = rozdelenaradka[1];
                // Bit 0x0001 of unit 1 register 3 is set first, the same bit UploadParametrizace
                // sets before storing. After one second, the address goes into the low byte of
                // register 4 and the upper byte is kept; for example, 17 turns 0xAB00 into 0xAB11.
                ModbusMaskWriteFunction(1, 3, 0x0001, 0x0001);
                System.Threading.Thread.Sleep(1000);
                ushort addressvalue = Convert.ToUInt16(ADDRESSvalue);
                ModbusMaskWriteFunction(1, 4, 0x00FF, addressvalue);
                System.Threading.Thread.Sleep(1000);
                Writelog("Now set address: " + ADDRESSvalue + " " + rozdelenaradka[2]);
                Writeprotocol("ADDRESS", "Set address: " + ADDRESSvalue + " " + rozdelenaradka[2], "OK");
                node.BackColor = System.Drawing.Color.LightGreen;
            }
            node.Checked = false;
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // Start runs from Load, so the scan dialog appears as the form opens.
            Start();
        }

        private void BtStart_Click(object sender, EventArgs e)
        {
            ReadStart.Enabled = true;
            TbLog.AppendText(findsetting.FindValueOf("MasterCOM") +
                  Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")) +
                  " 8 None One");
        }

        /// <summary>
        /// Polls every 500 ms for bit 0x0001 of unit 2 register 12. When the bit is set, the timer
        /// stops before the long synchronous Test so later ticks cannot start a second run, and
        /// both text boxes are cleared. Otherwise the log is replaced with one status line, checked
        /// in this order: the serial-port text from modbusStatus, then the error flag, then the
        /// waiting message.
        /// </summary>
        private void ReadStart_Tick(object sender, EventArgs e)
        {
            ModbusReadFunction(2, 12);
            if ((values[0] & 0x0001) > 0)
            {
                ReadStart.Enabled = false;
                TbLog.Clear();
                TbLog.Refresh();
                TbProtokol.Clear();
                TbProtokol.Refresh();
                Test();
            }
            else
            {
                TbLog.Clear();
                TbLog.Refresh();
                if (MODBUS.modbusStatus.Contains("Serial port not open"))
                    TbLog.AppendText(DateTime.Now.ToString() + ": Status: " + MODBUS.modbusStatus + "- check the serial port settings\r\n");
                else if (MODBUS.readerror)
                    TbLog.Text = DateTime.Now.ToString() + ": Master module not connected!... \r\n";
                else
                    TbLog.Text = DateTime.Now.ToString() + ": Waiting for " + modulename + " board... \r\n";

            }

        }

        /// <summary>
        /// Runs every 2 s after a cycle and waits for bit 0x0001 of unit 2 register 12 to clear.
        /// After a failure it shows the remove-bad-board dialog on each tick, with the timer
        /// stopped while the dialog is open, and asks how to continue only once the bit reads
        /// clear. After a pass it asks as soon as the bit clears.
        /// </summary>
        private void ReadEnd_Tick(object sender, EventArgs e)
        {
            if (error)
            {
                ReadEnd.Enabled = false;
                FormRemoveBadPCB fbrd = new FormRemoveBadPCB();
                fbrd.ShowDialog();
                ReadEnd.Enabled = true;
                ModbusReadFunction(2, 12);
                if ((values[0] & 0x0001) == 0)
                {
                    fbrd.Close();
                    ReadEnd.Enabled = false;
                    FormWhatDoNext fwdn = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat",
                        Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                    fwdn.ShowDialog();
                    // returnvalue 1 starts the next board, 2 and 3 close the form, and 4 leaves it
                    // open. ReadEnd is already stopped and only Start enables ReadStart again, so
                    // after choice 4 nothing polls the board.
                    switch (FormStart.returnvalue)
                    {
                        case 1: Start(); break;//naprogramovat další
                        case 2: this.Close(); break;//zavřít okno
                        case 3: this.Close(); break;//zavřít okno
                        case 4: break;//nezavírat

                    }
                }
            }
            else
            {
                ModbusReadFunction(2, 12);
                if ((values[0] & 0x0001) == 0)
                {
                    ReadEnd.Enabled = false;
                    FormWhatDoNext fwdn = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat",
                        Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                    fwdn.ShowDialog();
                    switch (FormStart.returnvalue)
                    {
                        case 1: Start(); break;//naprogramovat další
                        // On a pass, choice 2 also sets FormStart.work to mechanical before
                        // closing; the failure branch closes without it.
                        case 2: FormStart.work = "mechanical"; this.Close(); break;//zavřít okno
                        case 3: this.Close(); break;//zavřít okno
                        case 4: break;//nezavírat

                    }
                }

            }

        }

        private void FormMCIOII_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closes the Modbus serial port opened in the constructor.
            MODBUS.Close();
        }

        /// <summary>
        /// Appends a timestamped line and pumps messages so the log repaints while the UI thread is
        /// blocked in Test. During Test, ReadStart is stopped and ReadEnd is not yet running, so
        /// these DoEvents calls do not re-enter the timer handlers.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }
        /// <summary>
        /// Pads fce: message with spaces to 70 characters so the status column lines up in the
        /// fixed-width protocol box. For example, a 25-character text gets 45 spaces, while a text
        /// longer than 70 gets none and pushes the status to the right.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string zprava = fce + ": " + message;
            int zbyta = 70 - zprava.Length;
            string text_zarovnany = zprava;
            for (int i = 0; i < zbyta; i++)
            {
                text_zarovnany += " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + text_zarovnany + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Connects to the lab supply at the address from settings on TCP port 5555 and sends the
        /// standard SCPI *IDN? query. It continues only if the reply names the expected model. It
        /// then selects channel 1, sets 1 A and 24 V and switches the output on, with 100 ms
        /// between commands. It waits 2 s before returning, so the board is powered by the time
        /// Start continues.
        /// </summary>
        private void StartTestRigol()
        {
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            // Contains accepts any identity reply that includes the expected text, whatever serial
            // and firmware fields follow.
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                Writelog("Power source RigolDP832 connected.");
                RIGOLDP832A.writeLine(":INST CH1"); //channel 1
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 1"); //1A
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 24"); //24V
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH1,ON"); // output on
                System.Threading.Thread.Sleep(100);
                Writelog("Power source mode:CH1,24V,1A,ON");
                System.Threading.Thread.Sleep(2000);
            }
            else
            {
                // On a mismatch only a log line and a message box follow; the output is not
                // switched, and Start continues without the supply set up.
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source RigolDP832 not connected!\r\n");
                MessageBox.Show("Power source RigolDP832 not connected!\r\n");
            }
        }


        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox pb = sender as PictureBox;
            if (pb != null)
            {
                System.Diagnostics.Process.Start(pb.ImageLocation);
            }
        }

        /// <summary>
        /// Loads the product's firmware list into FormStart.FW for UploadChip. The first reply line
        /// is treated as a header and blanked, and the array gets one row per remaining non-empty line. Each
        /// non-empty line fills columns 0 to 3 from fields 4, 3, 2 and 0: board designator,
        /// processor text, path with / turned into \, and firmware id. DPSname and DPSID end up
        /// holding fields 6 and 5 of the last non-empty line. It returns false, after ShowError,
        /// when no line follows the header.
        /// </summary>
        private bool FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" },
                           StringSplitOptions.None);

            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";
                int i = 0;
                // The row count is the number of non-empty lines once the header is blanked.
                // Blank lines are skipped without advancing i, so every row is filled.
                FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 6];
                foreach (string radka in datafromserver)
                {
                    if (radka != "")
                    {
                        rozdelenaradka = radka.Split(';');
                        FormStart.FW[i, 0] = rozdelenaradka[4];     //ozn DPS
                        FormStart.FW[i, 1] = rozdelenaradka[3];
                        FormStart.FW[i, 2] = (rozdelenaradka[2]).Replace("/", "\\");
                        FormStart.FW[i, 3] = rozdelenaradka[0];
                        DPSname = rozdelenaradka[6];
                        DPSID = rozdelenaradka[5];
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


        private bool CheckPCBprogramming()
        {
            if (DPSmainserialnumber != "" & DPSmainserialnumber != null)
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance="
                       + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Je dps volná k programování? " + datafromserver[0] + "\r\n");
                if (datafromserver[0].Contains("error;1"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!",
                        "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;2"))
                {
                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        string[] uvolnitdesku = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance="
                    + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                        TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Uvolnit desku k programování? " + uvolnitdesku[0] + "\r\n");
                        if (uvolnitdesku[0] == "OK;" + DPSmainserialnumber)
                        {
                            return true;
                        }
                        else
                        {
                            MessageBox.Show(uvolnitdesku[0], "Info", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (datafromserver[0].Contains("error;3"))
                {
                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                    if (dialogResult == DialogResult.Yes)
                    {
                        string[] uvolnitdesku = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance="
                    + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                        TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Uvolnit desku k programování? " + datafromserver[0].Replace("error;", "") + "\r\n");
                        if (uvolnitdesku[0] == "OK;" + DPSmainserialnumber)
                        {
                            return true;
                        }
                        else
                        {
                            MessageBox.Show(@"odpoved", @"OK", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (datafromserver[0].Contains("error;4"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!",
                        "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;5"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!",
                        "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", ""), "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Latches the first failure of a cycle; later calls return at once, with no dialog and no
        /// protocol line. The first call offers an error label, writes the message to the protocol,
        /// unchecks every step node so Test skips the remaining steps, and sets error.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (!error)
            {
                FormWhatDoNext fwdn = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "",
                    Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                fwdn.ShowDialog();
                // Only returnvalue 1 prints the error label; 3 or any other value prints nothing.
                switch (FormStart.returnvalue)
                {
                    case 1: //vytisknout štítek zprace
                        {
                            // The message is padded to 130 characters and split into a
                            // 60-character line and a 70-character line. For a 200-character
                            // message the last 70 characters are not printed.
                            chyba = chyba.PadRight(130, ' ');
                            string popis = "ERROR: ";
                            string ozn1 = chyba.Substring(0, 60);
                            string ozn2 = chyba.Substring(60, 70);
                            string vypracoval = FormStart.uzivatelJmeno;
                            string datum = DateTime.Now.ToString();
                            string sn1 = DPSmainserialnumber;
                            string sn2 = DPSmainserialnumber;
                            string ststus = "ERROR";
                            string pocet = "1";
                            string tiskarna = FormStart.printerNAME;
                            PrintLabelviamng PrintLabelviamng = new PrintLabelviamng();
                            PrintLabelviamng.Print(popis, ozn1, ozn2, vypracoval, datum, sn1, sn2, ststus, pocet, tiskarna);
                            break;
                        }
                    case 3: //netisknout štítek
                        {
                            break;
                        }
                }
                TbProtokol.AppendText(DateTime.Now.ToString() + " ERROR: " + chyba + "\r\n");
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }
        }

        /// <summary>
        /// Records on the server that the firmware ids in FWID were loaded into this board,
        /// together with the order item, address id, Kazeta setting and user. Only the exact reply
        /// OK;&lt;serial&gt; is accepted, and it leads to a label offer unless printlabel is
        /// already false. Any other reply shows a warning and goes into the protocol without
        /// calling ShowError.
        /// </summary>
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" +
                ADDRESSid + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWID.TrimEnd(','), "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                TbProtokol.AppendText(DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n");
                if (printlabel)
                {
                    FormWhatDoNext frm = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "",
                        Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                    frm.ShowDialog();
                    // In this dialog 1 declines and 3 prints, the reverse of ShowError's dialog.
                    // Declining, or any value other than 3, sets printlabel to false for the rest
                    // of the form's life.
                    switch (FormStart.returnvalue)
                    {
                        case 1: //netisknout
                            {
                                printlabel = false;
                                break;
                            }
                        case 3: //Vytisknout znovu
                            {
                                string popis = "Otestovano na: " + FormStart.kazetaNAME;
                                string ozn1 = "PN: " + FormStart.moduleID + " ADR: "
                             + ADDRESSvalue;
                                // The second label line joins DPSname from FindFWs with the
                                // uploaded file path after two fixed path parts are removed.
                                // uploadedFWfile holds whatever the latest upload attempt used.
                                string ozn2 = DPSname + " " + uploadedFWfile.Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
                                string vypracoval = FormStart.uzivatelJmeno;
                                string datum = DateTime.Now.ToString();
                                string sn1 = DPSmainserialnumber;
                                string sn2 = "DPSSN: " + DPSmainserialnumber;
                                string ststus = "TESTED";
                                string pocet = "1";
                                string tiskarna = FormStart.printerNAME;
                                PrintLabelviamng PrintLabelviamng = new PrintLabelviamng();
                                PrintLabelviamng.Print(popis, ozn1, ozn2, vypracoval, datum, sn1, sn2, ststus, pocet, tiskarna);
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
                TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0] + "\r\n");
            }

            node.Checked = false;
        }

        /// <summary>
        /// Writes one holding register with function 16. Register numbers here are 1-based and go
        /// out as register - 1, so register 1 is sent as protocol address 0. A local array is used,
        /// so the shared values buffer keeps its last reading.
        /// </summary>
        private void ModbusWriteFunction(byte address, ushort register, ushort setvalue)
        {
            ushort[] values = new ushort[1];
            values[0] = setvalue;
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            if (MODBUS.writeerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address + " Register:" + register + "Value:" + setvalue + " \r\n");
            }
        }

        /// <summary>
        /// Reads one holding register with function 3 into the shared values buffer, again sending
        /// register - 1. Callers read values[0] afterwards.
        /// </summary>
        private void ModbusReadFunction(byte address, ushort register)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            if (MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS READ ERROR! Address:" + address + " Register:" + register + " \r\n");
            }
        }
        private void ModbusReadMultiFunction(byte address, ushort register, ushort length)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), length, ref values);
            if (MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS READ ERROR! Address:" + address + " Register:" + register + " \r\n");
            }
        }

        /// <summary>
        /// Read-modify-write of one register: it reads the register into values, clears the mask
        /// bits, ORs in setvalue and writes the result back. With mask 65535 the register is simply
        /// replaced. With mask 0x0040 and setvalue 0x0040, 0x0102 becomes 0x0142. setvalue is not
        /// limited to the mask, so its bits outside the mask are set as well.
        /// </summary>
        private void ModbusMaskWriteFunction(byte address, ushort register, ushort mask, ushort setvalue)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            // The (ushort) cast is needed because ~ on a ushort yields an int.
            values[0] &= (ushort)~mask;
            values[0] |= setvalue;

            if (MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS READ ERROR! Address:" + address + " Register:" + register + "Value:" + setvalue + " \r\n");
                if (mask != 65535) return;
            }
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            if (MODBUS.writeerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address + " Register:" + register + "Value:" + setvalue + " \r\n");
            }
        }

        /// <summary>
        /// Programs the final firmware. It loads the firmware list, then wraps UploadChip for
        /// designator U2 between the same unit 2 register 9 writes used around the test firmware:
        /// 20 before and 4 after. When FindFWs returns false, nothing is programmed and no register
        /// is written; FindFWs has already called ShowError in that case.
        /// </summary>
        private void nahraniNEC(TreeNode node)
        {

            if (FindFWs(FormStart.moduleID))
            {
                ModbusMaskWriteFunction(2, 9, 65535, 20);
                System.Threading.Thread.Sleep(1000);
                TbLog.AppendText(DateTime.Now.ToString() + ": NEC minicube2 connected...\r\n");
                UploadChip("U2", node);
                ModbusMaskWriteFunction(2, 9, 65535, 4);
                TbLog.AppendText(DateTime.Now.ToString() + ": NEC minicube2 disconnected...\r\n");
                treeView1.Refresh();
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Finds every firmware row whose processor text contains a known processor type and whose
        /// designator contains oznaceninaDPS. For each match it checks with the server that the
        /// board may be programmed, then invokes by name the uploader method listed for that
        /// processor. The method name comes from the second column of FormStart.PROCESORTYPE and
        /// must be a public instance method of this form that takes one string and returns 1 on
        /// success, such as UploadNEC. Each success adds the firmware id to FWID and turns the node
        /// green.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, TreeNode node)
        {
            bool procesorPLC = false;
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int j = 0; j < FormStart.PROCESORTYPE.GetLength(0); j++)
                {
                    // Both checks use Contains, so partial matches count: designator U2 also
                    // matches U21, and one firmware row may match several processor types, each
                    // handled in turn.
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[j, 0]))
                    {
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                        {
                            string uploaderprotype = FormStart.PROCESORTYPE[j, 1];
                            // An empty method name only shows a message; procesorPLC stays false,
                            // so the check below then calls ShowError.
                            if (uploaderprotype == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            }
                            else if (FormStart.qrcode != "" && FormStart.qrcode != null)
                            {
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
                                // Reply codes: error;1, 4, 5 and 6 show a message and upload
                                // nothing. error;2 and 3 offer to release the board and upload
                                // only after a release reply containing OK. Any other error; goes
                                // to ShowError and leaves the inner processor-type loop while the
                                // outer firmware loop continues. A reply without error; uploads at
                                // once.
                                if (datafromserver[0].Contains("error;1"))
                                {
                                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!",
                                        "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                }
                                else if (datafromserver[0].Contains("error;2"))
                                {
                                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dialogResult == DialogResult.Yes)
                                    {
                                        string[] uvolnitdesku = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance="
                                   + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + uvolnitdesku[0] + "\r\n");
                                        if (uvolnitdesku[0].Contains("OK") && uvolnitdesku[0] != null)
                                        {
                                            Type thisType = this.GetType();
                                            // Type.GetMethod(string) looks only at public methods,
                                            // and the single argument array must match the
                                            // method's one string parameter.
                                            MethodInfo theMethod = thisType.GetMethod(uploaderprotype);
                                            if ((int)theMethod.Invoke(this, new object[] { oznaceninaDPS }) == 1)
                                            {
                                                Writeprotocol("FW", FormStart.FW[i, 2].ToString(), "OK");
                                                // Each id is followed by a comma, and CreateLabel
                                                // trims the trailing one when it sends the list.
                                                FWID += (FormStart.FW[i, 3]) + ",";
                                                node.BackColor = Color.LightGreen;
                                                node.Checked = false;
                                                procesorPLC = true;
                                            }
                                            else
                                            {
                                                TbProtokol.AppendText(DateTime.Now.ToString() + " FW: " + FormStart.FW[i, 2].ToString() + " ERROR!\r\n");
                                                node.BackColor = Color.Red;
                                                node.Checked = false;
                                                ShowError("FW pro " + oznaceninaDPS + " nebylo možné nahrát!\r\nZkontrolujte dostupný FW v managementu.");
                                            }

                                        }
                                        else
                                        {
                                            MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + uvolnitdesku[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                        }
                                    }
                                }
                                else if (datafromserver[0].Contains("error;3"))
                                {
                                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dialogResult == DialogResult.Yes)
                                    {
                                        string[] uvolnitdesku = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance="
                                    + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + uvolnitdesku[0] + "\r\n");
                                        if (uvolnitdesku[0].Contains("OK"))
                                        {
                                            Type thisType = this.GetType();
                                            MethodInfo theMethod = thisType.GetMethod(uploaderprotype);
                                            if ((int)theMethod.Invoke(this, new object[] { oznaceninaDPS }) == 1)
                                            {
                                                Writeprotocol("FW", FormStart.FW[i, 2].ToString(), "OK");
                                                FWID += (FormStart.FW[i, 3]) + ",";
                                                node.BackColor = Color.LightGreen;
                                                node.Checked = false;
                                                procesorPLC = true;
                                            }
                                            else
                                            {
                                                TbProtokol.AppendText(DateTime.Now.ToString() + " FW: " + FormStart.FW[i, 2].ToString() + " ERROR!\r\n");
                                                node.BackColor = Color.Red;
                                                node.Checked = false;
                                                ShowError("FW pro " + oznaceninaDPS + " nebylo možné nahrát!\r\nZkontrolujte dostupný FW v managementu.");
                                            }
                                        }
                                        else
                                        {
                                            MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + uvolnitdesku[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                        }
                                    }
                                }
                                else if (datafromserver[0].Contains("error;4"))
                                {
                                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!",
                                        "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                }
                                else if (datafromserver[0].Contains("error;5"))
                                {
                                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!",
                                        "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                }
                                else if (datafromserver[0].Contains("error;6"))
                                {
                                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!",
                                        "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                }
                                else if (datafromserver[0].Contains("error;"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", ""));
                                    break;
                                }
                                else
                                {
                                    Type thisType = this.GetType();
                                    MethodInfo theMethod = thisType.GetMethod(uploaderprotype);
                                    if ((int)theMethod.Invoke(this, new object[] { oznaceninaDPS }) == 1)
                                    {
                                        Writeprotocol("FW", FormStart.FW[i, 2].ToString(), "OK");
                                        FWID += (FormStart.FW[i, 3]) + ",";
                                        node.BackColor = Color.LightGreen;
                                        node.Checked = false;
                                        procesorPLC = true;
                                    }
                                    else
                                    {
                                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: " + FormStart.FW[i, 2].ToString() + " ERROR!\r\n");
                                        node.BackColor = Color.Red;
                                        node.Checked = false;
                                        ShowError("FW pro " + oznaceninaDPS + " nebylo možné nahrát!\r\nZkontrolujte dostupný FW v managementu.");
                                    }
                                }
                            }
                            Writelog("Upload chip end.");
                            // procesorPLC is checked after each matching pair and never reset, so
                            // once an upload in this call has succeeded, later failures add no
                            // ShowError here. ShowError also acts only once per cycle.
                            if (!procesorPLC)
                            {
                                ShowError("FW pro " + oznaceninaDPS + " nebylo možné nahrát!\r\nZkontrolujte dostupný FW v managementu.");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets every step node to checked and grey, then asks the server for product parameter
        /// 61. Node 2, the digital I/O test, is unchecked when the first reply line contains the
        /// character 0 anywhere, so replies of 0 and 10 both disable it.
        /// </summary>
        private void FindPeriferie(string idvyrobku)
        {
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = true;
                node.BackColor = System.Drawing.Color.LightGray;
            }
            treeView1.SelectedNode = null;
            treeView1.Refresh();

            datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=61", "").Split(new[] { "\r\n", "\n" },
                            StringSplitOptions.None);
            if (datafromserver[0].Contains("0"))
            {
                treeView1.Nodes[2].Checked = false;
            }
            else
            {
                treeView1.Nodes[2].Checked = true;
            }
        }
    }
}
