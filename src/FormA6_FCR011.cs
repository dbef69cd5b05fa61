/*
 * Runs a production test station: it powers the fixture from a bench supply over LAN, opens a
 * serial Modbus master, has the operator scan and insert a board, and then runs the steps checked
 * in the tree. Those steps are firmware upload, digital input and output checks, clock,
 * temperature read, an LED check by eye, parameter upload and address assignment. Start loops over
 * boards and Test runs the steps in tree order; each step colours its node and writes through
 * Writelog and Writeprotocol. All register traffic goes through ModbusReadFunction and
 * ModbusMaskWriteFunction, which share the one-word values buffer that the steps then inspect. The
 * first failure goes through ShowError, which sets the shared error flag and unchecks every node
 * so the remaining steps are skipped. Evidence records the board with the server only while error
 * is false, and EndTest uploads protocol and log, signals the result and waits for the board to be
 * removed.
 */
using System;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Drawing.Printing;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.IO;
using scpioverlan;
using System.IO.Ports;
using Modbus_Poll_CS;

namespace AutoTester3
{
    public partial class FormA6_FCR011 : Form
    {
        /// <summary>
        /// Helpers used across the session: email sends the log after a failed pass, findpic fills
        /// a panel with pictures, findsetting supplies station settings such as "MasterCOM",
        /// "MasterBaudrate", "RigolDP832AIP" and "Kazeta", and SERVER carries every query and
        /// upload to the production server.
        /// </summary>
        SendEmail email = new SendEmail();
        FindPicture findpic = new FindPicture();
        FindSettings findsetting = new FindSettings();
        /// <summary>
        /// SCPI connection to the bench supply over TCP; StartTestRigol connects and configures it,
        /// and Start then switches channel 1 on.
        /// </summary>
        LANSCPI RIGOLDP832A = new LANSCPI();
        /// <summary>
        /// Serial Modbus master opened by Start and closed in Form_FormClosed; its readerror and
        /// writeerror flags describe the last transaction and are checked after each call.
        /// </summary>
        modbus MODBUS = new modbus();
        SendDataToServer SERVER = new SendDataToServer();

        /// <summary>
        /// Set by ShowError on the first failure of a pass and cleared only at the start of Test;
        /// it gates ShowError itself, Evidence and the result pattern in EndTest.
        /// </summary>
        private bool error;

        /// <summary>
        /// Packed BCD words that SetRTC writes to registers 49 to 52; TestRTC compares the
        /// read-back registers against these values.
        /// </summary>
        private long RTCvalue1;
        private long RTCvalue2;
        private long RTCvalue3;
        private long RTCvalue4;

        /// <summary>
        /// Signature used to run BarCodeReadEnd on the form's own thread through Invoke.
        /// </summary>
        private delegate void BarCodeEnd();
        /// <summary>
        /// Serial number taken from the QR scan in Start; it keys the server requests about the
        /// board and the printed labels.
        /// </summary>
        private string DPSmainserialnumber;
        private string DPSname;
        /// <summary>
        /// Taken from field 5 of the last firmware row parsed by FindFWs and sent with the "free
        /// for programming" server query.
        /// </summary>
        private string DPSID;
        private string ADDRESSvalue;

        private string FWfile;
        /// <summary>
        /// Id from column 3 of the first firmware row, set during final programming and reported to
        /// the server by Evidence.
        /// </summary>
        private string FWid;
        /// <summary>
        /// Scratch arrays reused by several methods for server reply lines and their
        /// semicolon-separated fields; each request overwrites them, so nothing in them survives
        /// from one step to the next.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;
        /// <summary>
        /// Comma-terminated list of firmware ids uploaded through UploadChip, for example "12,15,";
        /// Start empties it on every restart.
        /// </summary>
        private string uploadedFW;

        /// <summary>
        /// Address record id reported by Evidence; it stays "0" when SetAddress does not run or the
        /// server assigns no address.
        /// </summary>
        private string ADDRESSid = "0";

        /// <summary>
        /// Whether Evidence offers the label dialog; declining to print after a successful pass
        /// turns the offer off for the rest of this form's life.
        /// </summary>
        private bool printlabel = true;

        /// <summary>
        /// One-word buffer shared by every Modbus read and write: ModbusReadFunction leaves the
        /// register value in values[0], ModbusMaskWriteFunction leaves the word it wrote there, and
        /// each test step reads values[0] right after the call that filled it.
        /// </summary>
        private ushort[] values = new ushort[1];
        /// <summary>
        /// Name passed to the e1 helper's FoundFW to pick the firmware for programming.
        /// </summary>
        private string PROCname = "U1";

        public FormA6_FCR011()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The whole station session runs inside Start, called from the Load handler; the
        /// Application.DoEvents calls throughout keep the window responsive while it blocks.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }

        /// <summary>
        /// Called when the barcode scanner form closes; Invoke runs BarCodeReadEnd on the thread
        /// that owns this form, so it can touch the text boxes.
        /// </summary>
        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }

        /// <summary>
        /// Releases the serial Modbus port when the form closes.
        /// </summary>
        private void Form_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUS.Close();
        }

        /// <summary>
        /// Accepts a scanned barcode of exactly six characters by putting a header with that serial
        /// number and the time in front of the current protocol text. It then prepends the result
        /// to the per-serial text file in the folder from FormStart.SAVEDATA[21], so the newest run
        /// appears first. A null or empty barcode does nothing; any other length asks for a rescan
        /// and opens a new scanner form wired back to this handler, so scanning repeats until six
        /// characters arrive.
        /// </summary>
        void BarCodeReadEnd()
        {
            if (FormStart.barcode != "" && FormStart.barcode != null)
            {
                if (FormStart.barcode.Length == 6)
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Serial number: " + FormStart.barcode.ToString() + " \r\n");
                    // The old protocol is saved first because assigning Text replaces it; it is
                    // appended again below the new header.
                    string stared = TbProtokol.Text;
                    TbProtokol.Text = "Module:\t\tFC010  \r\n";
                    TbProtokol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    TbProtokol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                    TbProtokol.AppendText(stared);
                    try
                    {
                        // The builder gets the new protocol, a separator line and then the whole
                        // existing file, and the file is rewritten with that combined text.
                        string filename = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        using (StreamReader sr = new StreamReader(filename))
                        {
                            sb.AppendLine(TbProtokol.Text);
                            sb.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            sb.Append(sr.ReadToEnd());
                            sr.Close();
                        }
                        using (StreamWriter outfile = new StreamWriter(filename))
                        {
                            outfile.Write(sb.ToString());
                        }
                    }
                    catch
                    {
                        // Reached when the file cannot be read or written, for example when no
                        // file exists yet for this serial number; a fresh file is created holding
                        // only the current protocol.
                        string filename = FormStart.SAVEDATA[21] + "\\" + FormStart.barcode.ToString() + ".txt";
                        StreamWriter outfile = new StreamWriter(filename);
                        outfile.WriteLine(TbProtokol.Text);
                        outfile.Close();
                    }
                }
                else
                {
                    string message = "Rescan barcode! ";
                    string caption = "Rescan barcode!";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result = MessageBox.Show(message, caption, buttons);
                    // A new scanner limited to six characters; closing it calls this method again
                    // through frmBarCode_FormClosed.
                    FormBarCode scan = new FormBarCode(6);
                    scan.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);
                    scan.Show();
                }
            }
        }

        /// <summary>
        /// Runs one test pass on the inserted board. Steps run in the fixed order of the tree nodes
        /// and only while their node is checked. ShowError unchecks all nodes, so after the first
        /// failure the remaining steps are skipped, but Evidence and EndTest always run. The node
        /// indices used here must match the node order built in InitializeComponent.
        /// </summary>
        private void Test()
        {
            // Called with the fixture name on every pass, whatever the outcome of the steps.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            // Clears the failure flag from the previous pass so that ShowError can act again.
            error = false;

            // A mismatch goes through ShowError; if Vhodnadeska has already reported its own
            // error, this second call does nothing because error is already set.
            if (!Vhodnadeska(FormStart.moduleID))
            {
                ShowError("Načtena nevhodná deska");
            }

            // Node 0 runs the same programming routine as node 6; when it returns true, node 6 is
            // unchecked and marked green, so the board is not programmed a second time.
            if (treeView1.Nodes[0].Checked)
            {
                if (nahraniFinalE1(treeView1.Nodes[0]))
                {
                    treeView1.Nodes[6].Checked = false;
                    treeView1.Nodes[6].BackColor = Color.LightGreen;
                }
                else
                {
                    ShowError("Nahrání finálního FW se nezdařilo");
                }
                Application.DoEvents();
            }
            if (treeView1.Nodes[1].Checked)
            {
                TestDI(treeView1.Nodes[1]);
                Application.DoEvents();

            }
            if (treeView1.Nodes[2].Checked)
            {
                TestDO(treeView1.Nodes[2]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[3].Checked)
            {
                // SetRTC writes the clock and then writes 0 to register 9 of address 2, which the
                // log reports as disconnecting external 230 V, for 5 seconds; TestRTC writes 0x8
                // back and checks that the clock kept running.
                SetRTC();
                TestRTC(treeView1.Nodes[3]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[4].Checked)
            {
                TestUC(treeView1.Nodes[4]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[5].Checked)
            {
                TestLED(treeView1.Nodes[5]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[6].Checked)
            {
                // Reached only while node 6 is still checked, that is when node 0 did not run or
                // did not return true and no error has occurred.
                if (!nahraniFinalE1(treeView1.Nodes[6]))
                {
                    ShowError("Nahrání finálního FW se nezdařilo");
                }
                Application.DoEvents();
            }
            if (treeView1.Nodes[7].Checked)
            {
                UploadParametrizace(treeView1.Nodes[7]);
                Application.DoEvents();
            }
            if (treeView1.Nodes[8].Checked)
            {
                SetAddress(treeView1.Nodes[8]);
                Application.DoEvents();
            }
            // Evidence returns at once when a step failed, so only error-free passes are recorded.
            Evidence(FormStart.moduleID);
            Application.DoEvents();
            // EndTest blocks until the board is removed and leaves the operator's choice of what
            // to do next in FormStart.returnvalue for Start.
            EndTest();
            Application.DoEvents();
        }

        /// <summary>
        /// Programs the board through a processor-specific method looked up by name. For each
        /// firmware row whose column 1 contains a processor type and whose column 0 contains
        /// oznaceninaDPS, it takes the method name from column 1 of FormStart.PROCESORTYPE and asks
        /// the server whether the board may be programmed. It then invokes that method with
        /// oznaceninaDPS, and a return of 1 counts as success. Rows that reach EndWrite call
        /// ShowError unless some earlier row succeeded, because done is never reset.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, TreeNode node)
        {
            bool done = false;
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int x = 0; x < FormStart.PROCESORTYPE.GetLength(0); x++)
                {
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[x, 0]))
                    {
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                        {
                            string function = FormStart.PROCESORTYPE[x, 1];

                            Writelog("Programovací funkce: " + function);

                            // An empty function name only warns here; control then reaches
                            // EndWrite and, with nothing uploaded yet, ShowError.
                            if (function == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                            }

                            else if (DPSmainserialnumber != "" && DPSmainserialnumber != null)
                            {
                                // The reply is split into lines and only the first line is
                                // inspected. Codes are matched by substring, so the specific
                                // "error;1" to "error;6" checks must stay ahead of the generic
                                // "error;" check.
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
                                if (datafromserver[0].Contains("error;1"))
                                {
                                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                    goto EndWrite;
                                }
                                else if (datafromserver[0].Contains("error;2"))
                                {
                                    // Pulses register 11 of address 2 to 0xF00 for 200 ms and back
                                    // to 0 before asking the operator; ShowError and TestLED use
                                    // the same pulse.
                                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0xF00);
                                    //Pauza pro blinknuti LED.
                                    System.Threading.Thread.Sleep(200);

                                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0x0);

                                    FormWhatDoNext what = new FormWhatDoNext(datafromserver[0].Replace("error;", "") + "\r\n Chcete přeprogramovat tuto desku?", "Přeprogramovat", "", "Ne", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Yellow, "");
                                    what.ShowDialog();
                                    // Only choice 1 continues, and only when the release request
                                    // answers with a line containing OK; every other choice jumps
                                    // to EndWrite.
                                    switch (FormStart.returnvalue)
                                    {
                                        case 1:
                                            {
                                                // The release request is keyed by FormStart.qrcode
                                                // while the check above used DPSmainserialnumber;
                                                // Start sets both from the same scan.
                                                string[] datafromserverODE = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                                TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserverODE[0] + "\r\n");
                                                if (!(datafromserverODE[0].Contains("OK") && datafromserverODE[0] != null))
                                                {
                                                    MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserverODE[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                                    goto EndWrite;
                                                }
                                                break;
                                            }
                                        default:
                                            {
                                                goto EndWrite;
                                            }
                                    }
                                }
                                else if (datafromserver[0].Contains("error;3"))
                                {
                                    FormWhatDoNext what = new FormWhatDoNext(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", "", "Ne", "", Color.LightGray, Color.LightGray, Color.Salmon, Color.LightGray, Color.LightGray, "");
                                    what.ShowDialog();
                                    switch (FormStart.returnvalue)
                                    {
                                        case 1:
                                            {
                                                string[] datafromserverODE = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                                TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserverODE[0] + "\r\n");
                                                if (!(datafromserverODE[0].Contains("OK") && datafromserverODE[0] != null))
                                                {
                                                    MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserverODE[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                                    goto EndWrite;
                                                }
                                                break;
                                            }
                                        default:
                                            {
                                                goto EndWrite;
                                            }
                                    }
                                }
                                else if (datafromserver[0].Contains("error;4"))
                                {
                                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                    goto EndWrite;
                                }
                                else if (datafromserver[0].Contains("error;5"))
                                {
                                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                    goto EndWrite;
                                }
                                else if (datafromserver[0].Contains("error;6"))
                                {
                                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                    goto EndWrite;
                                }
                                else if (datafromserver[0].Contains("error;"))
                                {
                                    // An unlisted error code reports through ShowError and breaks
                                    // out of the processor loop, so EndWrite is skipped for this
                                    // row.
                                    ShowError(datafromserver[0].Replace("error;", ""));
                                    break;
                                }

                                // GetMethod with only a name finds public methods only. The named
                                // method must take one string and return an int, because its
                                // result is unboxed as int.
                                Type thisType = this.GetType();
                                System.Reflection.MethodInfo theMethod = thisType.GetMethod(function);

                                Writelog("Programovací funkce spuštěna: " + function);
                                if ((int)theMethod.Invoke(this, new object[] { oznaceninaDPS}) == 1)
                                {
                                    Writeprotocol("FW", FormStart.FW[i, 2].ToString(), "OK");
                                    // Adds the firmware id from column 3, followed by a comma.
                                    uploadedFW = uploadedFW + FormStart.FW[i, 3] + ",";
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                    done = true;
                                }
                                else
                                {
                                    TbProtokol.AppendText(DateTime.Now.ToString() + " FW: " + FormStart.FW[i, 2].ToString() + " ERROR!\r\n");
                                    node.BackColor = Color.Red;
                                    node.Checked = false;
                                }
                            }
                        // Common exit for this row, reached by falling through after an upload
                        // attempt and by goto from the refusal branches.
                        EndWrite:;
                            Writelog("Upload chip end.");
                            if (!done)
                            {
                                ShowError("FW pro " + oznaceninaDPS + " nebylo možné nahrát!\r\nZkontrolujte dostupný FW v managementu.");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes a pass by uploading the protocol and log with the error flag and writing 0 to
        /// register 9 of address 2. The result is then signalled on register 11: two 100 ms pulses
        /// for success, or three 200 ms pulses plus an email of the log for failure. It shows a
        /// non-modal prompt, polls bit 0x8 of register 12 every 500 ms until it clears, and finally
        /// asks modally how to continue.
        /// </summary>
        private void EndTest()
        {
            try
            {
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);

                ModbusMaskWriteFunction(2, 9, 0xFFFF, 0x0);
                Writelog("Odpojeno externí napájení 230V!");

                if (!error)
                {
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0xF00);
                    
                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0x0);

                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0xF00);

                    System.Threading.Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0x0);
                }
                else
                {
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0xF00);
                    System.Threading.Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0x0);
                    System.Threading.Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0xF00);
                    System.Threading.Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0x0);
                    System.Threading.Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0xF00);
                    System.Threading.Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0x0);
                    email.SEND(this.Name, TbLog.Text);

                }
                // ODEBRANI KAZETY
                Writelog("Odeberte desku...");
            }
            catch (Exception e)
            {
                // Exceptions from the server, Modbus or email only show a message; the removal
                // wait below still runs.
                MessageBox.Show(e.Message);
            }
            // Shown non-modally so that the polling loop below can run while it is visible.
            FormWhatDoNext pristrojven;

            if (error)
            {
                pristrojven = new FormWhatDoNext("Odeberte špatnou DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Salmon, "");
                pristrojven.Show();
            }
            else
            {
                pristrojven = new FormWhatDoNext("DPS je otestovaná a funkční.\r\nOdeberte otestovanou DPS z fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.LightGreen, "");
                pristrojven.Show();
            }
            // Waits for bit 0x8 of register 12 to clear; Start waits for the same bit to be set
            // before testing, so the two loops bracket one board in the fixture.
            ModbusReadFunction(2, 12);
            while ((values[0] & 0x8) > 0)
            {
                ModbusReadFunction(2, 12);
                Application.DoEvents();
                System.Threading.Thread.Sleep(500);
            }
            // The dialog's answer stays in FormStart.returnvalue for Start: 1 restarts, 2 and 3
            // close the form, and 4 leaves it open.
            pristrojven.Close();
            FormWhatDoNext dalsi = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            dalsi.ShowDialog();
        }

        /// <summary>
        /// Reports the first failure of a pass and ignores later calls until Test clears error. It
        /// pulses register 11 and offers an error label (return value 1 prints, 3 skips). It then
        /// writes the message to the protocol and log, unchecks every node so Test skips the
        /// remaining steps, and sets error.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (!error)
            {
                ModbusMaskWriteFunction(2, 11, 0xFFFF, 0xF00);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(2, 11, 0xFFFF, 0x0);

                FormWhatDoNext print = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                print.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // Pads to 130 characters so both Substring calls stay in range: characters
                        // 0 to 59 form the first label line and 60 to 129 the second, and anything
                        // past 130 is left off the label. A 20-character message gives a first
                        // line ending in 40 spaces and a second line of spaces only.
                        chyba = chyba.PadRight(130, ' ');
                        string title = "ERROR: ";
                        string text1 = chyba.Substring(0, 60);
                        string text2 = chyba.Substring(60, 70);
                        string userName = FormStart.uzivatelJmeno;
                        string date = DateTime.Now.ToString();
                        string serialNumber = DPSmainserialnumber;
                        string barcodeText = DPSmainserialnumber;
                        string status = "ERROR";
                        string copies = "1";
                        string printer = FormStart.printerNAME;
                        PrintLabelviamng labelPrinter = new PrintLabelviamng();
                        labelPrinter.Print(title, text1, text2, userName, date, serialNumber, barcodeText, status, copies, printer);
                        break;
                    case 3:

                        break;
                }
                // The padded text is logged, so these protocol and log lines carry trailing spaces
                // up to 130 characters.
                Writeprotocol("ERROR", chyba, "ERROR");
                Writelog("ERROR " + chyba);
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }
        }

        /// <summary>
        /// Loads the firmware list for a product id into FormStart.FW. The first reply line counts
        /// as a header and is blanked. Each other non-empty line is split on ';' and stored as row
        /// i, with columns 0 to 3 taken from fields 4, 3, 2 (slashes turned into backslashes) and
        /// 0. DPSname and DPSID come from fields 6 and 5, so the last row parsed wins. A reply of
        /// one line or less counts as no firmware and goes through ShowError.
        /// </summary>
        private bool FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            if (datafromserver.Length > 1)
            {
                datafromserver[0] = "";

                int i = 0;
                // Sized for every line after the header; rows are filled in order, and empty lines
                // are skipped without using a row.
                FormStart.FW = new string[datafromserver.Length - 1, 4];

                foreach (string rawdata in datafromserver)
                {
                    if (rawdata != "")
                    {
                        rozdelenaradka = rawdata.Split(new char[] { ';' });
                        FormStart.FW[i, 0] = rozdelenaradka[4];
                        FormStart.FW[i, 1] = rozdelenaradka[3];
                        FormStart.FW[i, 2] = rozdelenaradka[2].Replace("/", "\\");
                        FormStart.FW[i, 3] = rozdelenaradka[0];

                        DPSname = rozdelenaradka[6];
                        DPSID = rozdelenaradka[5];

                        Writelog("Nalezený FW #" + i.ToString() + ": " + rozdelenaradka[2].Replace(" / ", "\\"));
                        i++;
                    }
                }
                return true;
            }
            else
            {
                ShowError("Nebyl nalezen žádný FW!\r\nZkontrolujte napárování FW k výrobku: " + moduleid );
                return false;
            }
        }

        /// <summary>
        /// Writes 0 to registers 24 and 25 of address 2 with full masks, so neither write depends
        /// on the preceding read succeeding.
        /// </summary>
        private void ReadSettings()
        {
            // vynuluji vysledek testu
            ModbusMaskWriteFunction(2, 24, 0xFFFF, 0x0);

            // vynuluji chybu
            ModbusMaskWriteFunction(2, 25, 0xFFFF, 0x0);
        }

        /// <summary>
        /// Runs station sessions until the operator closes the form. Each pass through restart
        /// resets the protocol, log, tree and uploaded list, creates a KillProcess for "qbp", and
        /// connects and configures the supply. It then opens the Modbus port, asks for the board's
        /// QR code, waits for the board to be inserted and calls Test. The answer that EndTest
        /// leaves in FormStart.returnvalue decides whether to loop. Any exception logs its full
        /// text, reports through ShowError and runs EndTest.
        /// </summary>
        private void Start()
        {
            // Shared by both retry points and never reset by restart, so supply failures and empty
            // scans together allow at most two retries over the form's life; the third failure
            // closes it.
            int errorcounter = 0;

            try
            {
                this.Text = FormStart.moduleNAME;

                // Fills the right-hand panel of splitContainer5 with pictures, once and outside
                // the restart loop.
                findpic.FIND("automat", splitContainer5.Panel2, this.Name);
            restart:;

                uploadedFW = "";

                // prazdne cteni
                FormStart.work = "";

                // vytvorim protokol
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                foreach (TreeNode node in treeView1.Nodes)
                {
                    // Every step starts checked and grey for each new board.
                    node.Checked = true; node.BackColor = System.Drawing.Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();
                KillProcess kill = new KillProcess("qbp");

                if (!StartTestRigol())
                {

                    if (errorcounter < 2)
                    {
                        errorcounter += 1;
                        goto restart;
                    }
                    else
                    {
                        Close();
                        return;
                    }
                }
                // StartTestRigol has already set channel 1 to 24 V and 1 A; the 500 ms pause after
                // switching the output on comes before the Modbus port is opened.
                RIGOLDP832A.writeLine(":OUTP CH1,ON");

                Thread.Sleep(500);

                // Port name and baud rate come from station settings; framing is fixed at 8 data
                // bits, no parity and one stop bit.
                MODBUS.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
                // Clears register 10 of address 2; TestDI later clears bits 1 and 2 of the same
                // register.
                ModbusMaskWriteFunction(2, 10, 0xFFFF, 0x0);

                // Cleared before the dialog, so a dialog closed without a scan leaves null, which
                // the check below treats as no scan.
                FormStart.qrcode = null;
                FormQRCode frmqr = new FormQRCode("Načti DPS");
                frmqr.ShowDialog();

                DPSmainserialnumber = FormStart.qrcode;
                // The padding affects only this protocol line; the stored serial keeps its scanned
                // form, so "000000" is rejected below only when six zeros were actually scanned.
                TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Načtena základní DPS s číslem " + (DPSmainserialnumber ?? "").PadLeft(6, '0') + "\r\n");

                if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000")
                {
                    if (errorcounter < 2)
                    {
                        errorcounter += 1;
                        goto restart;
                    }
                    else
                    {
                        Close();
                        return;
                    }
                }
                else
                {
                    // Non-modal prompt, so the loops below can poll while the operator inserts the
                    // board.
                    FormWhatDoNext pristrojven = new FormWhatDoNext("Vložte DPS.", "", "", "", "Přerušit", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow, "");
                    pristrojven.Show();

                    ModbusReadFunction(2, 12);
                    // First waits, without a limit, until register 12 can be read at all, trying
                    // every 500 ms.
                    while (MODBUS.readerror)
                    {
                        ModbusReadFunction(2, 12);
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(500);
                    }

                    // Then waits for bit 0x8 of register 12 to be set; a FormStart.returnvalue of
                    // 4 seen during the wait abandons this board and starts over.
                    while ((values[0] & 0x8) == 0)
                    {
                        ModbusReadFunction(2, 12);
                        Application.DoEvents();
                        if (FormStart.returnvalue == 4)
                        {
                            goto restart;
                        }
                        System.Threading.Thread.Sleep(500);
                    }
                    pristrojven.Close();
                    Test();
                }
                // RESTART
                if (FormStart.returnvalue == 1)
                {
                    // Return value 1 from EndTest's dialog starts the next board; 2 closes with
                    // FormStart.work set to "mechanical", 3 closes with it empty, and 4 leaves the
                    // form open without another session.
                    goto restart;
                }

                // Zavri
                if (FormStart.returnvalue == 2)
                {
                    FormStart.work = "mechanical";
                    Close();
                }

                // Zavri
                if (FormStart.returnvalue == 3)
                {
                    FormStart.work = "";
                    Close();
                }

                // Nic
                if (FormStart.returnvalue == 4)
                {
                    FormStart.work = "";
                }
            }
            catch (Exception e)
            {
                // The full exception text goes to the log and only the message to ShowError;
                // EndTest then still uploads the record and waits for the board to be removed.
                Writelog(e.ToString());
                ShowError(e.Message);
                EndTest();
            }
        }

        /// <summary>
        /// Connects to the supply at the configured IP on TCP port 5555, sends the standard SCPI
        /// identification query and accepts only a reply containing the expected model string. On
        /// success it selects channel 1 and sets 1 A and 24 V, pausing 100 ms after each command;
        /// Start switches the output on. Any other reply or any exception is logged and shown, and
        /// the method returns false.
        /// </summary>
        private bool StartTestRigol()
        {
            try
            {
                RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
                Thread.Sleep(100);
                RIGOLDP832A.writeLine("*IDN?");
                string rec = RIGOLDP832A.readLine();

                if (rec.Contains("RIGOL TECHNOLOGIES,DP832A"))
                {
                    Writelog("Power source RigolDP832 connected.");
                    RIGOLDP832A.writeLine(":INST CH1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":CURR 1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":VOLT 24");
                    Thread.Sleep(100);
                    return true;
                }
                else
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Power source RigolDP832 not connected!\r\n");
                    MessageBox.Show("Power source RigolDP832 not connected!\r\nRigol message: " + rec);
                    return false;
                }

            }
            catch (Exception e)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source RigolDP832 not connected!\r\n");
                MessageBox.Show("Power source RigolDP832 not connected!\r\nException: " + e.Message);
                return false;
            }

        }

        /// <summary>
        /// Opens the clicked picture's file with the shell's default handler; senders that are not
        /// a PictureBox are ignored.
        /// </summary>
        private void OpenPictures(Object sender, EventArgs e)
        {
            PictureBox picture = sender as PictureBox;
            if (picture != null)
            {
                Process.Start(picture.ImageLocation);
            }
        }

        /// <summary>
        /// Timestamps the message and pumps the message loop so that the log repaints during the
        /// long blocking sequences of a test.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        /// <summary>
        /// Appends one timestamped protocol line: fce and message padded with spaces to 70
        /// characters, then the status between bars. For fce "DI1 ON" and message "Test" the text
        /// "DI1 ON: Test" is 12 characters long, so 58 spaces follow before "|OK|". Text longer
        /// than 70 characters gets no padding because fill is negative.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            int messageCount = (fce + ": " + message).Length;
            int longest = 70;
            int fill = longest - messageCount;

            string FWUPLOAD = fce + ": " + message;
            for (int x = 0; x < fill; x++)
            {
                FWUPLOAD = FWUPLOAD + " ";

            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + FWUPLOAD + "|" + Status + "|" + "\r\n");
            Application.DoEvents();
        }

        /// <summary>
        /// Programs the final firmware and power-cycles the board. It loads the firmware list and
        /// asks the server whether this board may be programmed, using the same reply codes as
        /// UploadChip. It then sets the low byte of register 9 on address 2 to 0x1C, copies the
        /// firmware to a temp folder, finds the first .rpj project file under the firmware's folder
        /// and runs the upload. It returns false only when no firmware is found or the server check
        /// stops it; after an upload attempt it returns true, and a failed upload is reported
        /// through ShowError and a red node.
        /// </summary>
        private bool nahraniFinalE1(TreeNode node)
        {
            if (FindFWs(FormStart.moduleID))
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky="+DPSID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                Writeprotocol("FW", "Je dps volná k programování?", datafromserver[0]);
                if (datafromserver[0].Contains("error;1"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;2"))
                {
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0xF00);
                    System.Threading.Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0x0);

                    FormWhatDoNext what = new FormWhatDoNext(datafromserver[0].Replace("error;", "") + "\r\n Chcete přeprogramovat tuto desku?", "Přeprogramovat", "", "Ne", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Yellow, "");
                    what.ShowDialog();
                    // Only 1 and 3 are handled here; any other return value leaves the switch, and
                    // programming goes ahead.
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            {
                                string[] datafromserverODE = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserverODE[0] + "\r\n");
                                if (!(datafromserverODE[0].Contains("OK") && datafromserverODE[0] != null))
                                {
                                    MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserverODE[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                    return false;
                                }
                                break;
                            }
                        case 3:
                            {
                                return false;
                            }
                    }
                }
                else if (datafromserver[0].Contains("error;3"))
                {
                    FormWhatDoNext what = new FormWhatDoNext(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", "", "Ne", "", Color.LightGray, Color.LightGray, Color.Salmon, Color.LightGray, Color.LightGray, "");
                    what.ShowDialog();
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            {
                                string[] datafromserverODE = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                                TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserverODE[0] + "\r\n");
                                if (!(datafromserverODE[0].Contains("OK") && datafromserverODE[0] != null))
                                {
                                    MessageBox.Show("Desku nebylo možné uvolnit k programování!\r\n" + datafromserverODE[0], "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                    return false;
                                }
                                break;
                            }
                        case 3:
                            {
                                return false;
                            }
                    }
                }
                else if (datafromserver[0].Contains("error;4"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;5"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;6"))
                {
                    MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                    return false;
                }
                else if (datafromserver[0].Contains("error;"))
                {
                    ShowError(datafromserver[0].Replace("error;", ""));
                    return false;
                }
                // Mask 0xFF keeps the high byte and sets the low byte to 0x1C: if the register
                // reads 0x0108, the word written is 0x011C.
                ModbusMaskWriteFunction(2, 9, 0xFF, 0x1C);

                System.Threading.Thread.Sleep(5000);
                TbLog.AppendText(DateTime.Now.ToString() + ": Renesas E1 connected...\r\n");
                Writelog("Final FW: programming...");
                Application.DoEvents();
                RenesasE1 e1 = new RenesasE1();
                e1.FoundFW(PROCname);
                // Firmware id from the first row of the list that FindFWs has just built; Evidence
                // reports it to the server.
                FWid = FormStart.FW[0, 3];
                FWfile = e1.lastfirmware;
                Writelog("Final FW: " + e1.lastfirmware);
                Writelog("Final FW ID: " + FWid);

                // ZKoperuji FW do tempu
                File.Copy(e1.lastfirmware, "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(e1.lastfirmware), true);
                Writelog("Copy FW to temp. OK ");

                // Najdu RPJ settings
                string path = Path.GetDirectoryName(e1.lastfirmware);
                // Searches the firmware's folder and all its subfolders and takes the first .rpj
                // found; when none exists the index throws, and Start's handler catches it.
                string[] filesRPL = Directory.GetFiles(path, "*.rpj", SearchOption.AllDirectories);
                string pathRPL = filesRPL[0];
                Writelog("RPJ file: " + pathRPL);

                // Nahraji FW do desky
                e1.UploadCMD("C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(e1.lastfirmware), pathRPL, e1.procesortype);
                KillProcess killwf = new KillProcess("WerFault");
                killwf = new KillProcess("RFP");
                // The upload's log is appended to the protocol, and success is decided by
                // searching the whole protocol text for the PASS line; exitcode is overwritten
                // with 0 or 1 from that search.
                TbProtokol.AppendText(DateTime.Now.ToString() + " E1: " + e1.GetLog() + "\r\n");
                if (TbProtokol.Text.Contains("Autoprocedure(E.P) PASS"))
                {
                    e1.exitcode = 0;
                }
                else
                {
                    e1.exitcode = 1;
                }
                if (e1.exitcode == 0)
                {
                    Writeprotocol("FINAL FW", "Nahrán finální FW: " + e1.lastfirmware, "OK");
                    node.Checked = false;
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    Writeprotocol("FINAL FW", "Nenahrán finální FW: " + e1.lastfirmware, "ERROR");
                    node.Checked = false;
                    node.BackColor = Color.Red;
                    ShowError("Upload final FW - ERROR");
                }

                // Sets the low byte to 0x0C, waits 2 s, then writes 0x0C to the whole register,
                // which also clears the high byte. For example, 0x011C becomes 0x010C and then
                // 0x000C.
                ModbusMaskWriteFunction(2, 9, 0xFF, 0x0C);
                Writelog("Renesas E1 disconnected...");
                TbLog.AppendText(DateTime.Now.ToString() + ": Power disconnected...\r\n");
                System.Threading.Thread.Sleep(2000);
                ModbusMaskWriteFunction(2, 9, 0xFFFF, 0x0C);
                TbLog.AppendText(DateTime.Now.ToString() + ": Power connected...\r\n");
                TbLog.AppendText(DateTime.Now.ToString() + ": RS485 connected...\r\n");

                Application.DoEvents();

                // A 13 s wait for the module to restart before the next step talks to it over
                // Modbus.
                System.Threading.Thread.Sleep(13000);
                TbLog.AppendText(DateTime.Now.ToString() + ": Module restarted...\r\n");
                treeView1.Refresh();

                Application.DoEvents();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks two inputs under two stimulus patterns. Register 9 of address 2 is set to 0x8
        /// (logged as connecting external 230 V) and then bit 1 is added; bits 8 and 9 of register
        /// 7 on address 1 must then read 1 and 0. Bit 1 is then cleared and bit 2 set, and the two
        /// bits must read 0 and 1. Each mismatch turns the node red and calls ShowError, and the
        /// method returns true in every case.
        /// </summary>
        private bool TestDI(TreeNode node)
        {
            node.BackColor = Color.LightGreen;
            ModbusMaskWriteFunction(2, 9, 0xFFFF, 0x8);
            Writelog("Připojeno externí napájení 230V!");
            Thread.Sleep(3000);
            // Mask 0x2 with value 0x2 changes only bit 1, so the 0x8 written above stays and the
            // register becomes 0xA.
            ModbusMaskWriteFunction(2, 9, 0x2, 0x2);
            Thread.Sleep(2000);
            ModbusReadFunction(1, 7);

            if ((values[0] & 0x100) > 0)
            {
                Writelog("DI1 ON - Test OK");
                Writeprotocol("DI1 ON", "Test", "OK");
            }
            else
            {
                Writelog("DI1 ON - Test ERROR");
                Writeprotocol("DI1 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI1 ON ERROR");
            }

            if ((values[0] & 0x200) == 0)
            {
                Writelog("DI2 OFF - Test OK");
                Writeprotocol("DI2 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DI2 OFF - Test ERROR");
                Writeprotocol("DI2 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI2 OFF ERROR");
            }

            // Mask 0x6 with value 0x4 clears bit 1 and sets bit 2, turning 0xA into 0xC.
            ModbusMaskWriteFunction(2, 9, 0x6, 0x4);
            Thread.Sleep(2000);

            ModbusReadFunction(1, 7);

            if ((values[0] & 0x100) == 0)
            {
                Writelog("DI1 OFF - Test OK");
                Writeprotocol("DI1 OFF", "Test", "OK");
            }
            else
            {
                Writelog("DI1 OFF - Test ERROR");
                Writeprotocol("DI1 OFF", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI1 OFF ERROR");
            }

            if ((values[0] & 0x200) > 0)
            {
                Writelog("DI2 ON - Test OK");
                Writeprotocol("DI2 ON", "Test", "OK");
            }
            else
            {
                Writelog("DI2 ON - Test ERROR");
                Writeprotocol("DI2 ON", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST DI2 ON ERROR");
            }

            // Clears bits 1 and 2 of register 10 on address 2; register 9 keeps 0xC until a later
            // step writes it.
            ModbusMaskWriteFunction(2, 10, 0x6, 0x0);
            System.Threading.Thread.Sleep(2000);
            node.Checked = false;
            return true;
        }

        /// <summary>
        /// Drives outputs on address 1 and checks them through registers of address 2. The low
        /// nibble of register 10 is set to 7, then bits 8 to 11 are set to 1, 2 and 3 in turn, each
        /// followed by 3 s and a read of register 16, 15 or 14 that must be below 20. Register 11
        /// is then written with 100 and with 25600: bits 0x2 and 0x4 of register 12 must be set and
        /// clear after the first value, and the reverse after the second. Failures turn the node
        /// red and call ShowError, and the result is always true.
        /// </summary>
        private bool TestDO(TreeNode node)
        {
            node.BackColor = Color.LightGreen;

            ModbusMaskWriteFunction(1, 10, 0xF, 0x7);

            System.Threading.Thread.Sleep(1000);
            // 0xF << 8 is 0xF00 and 0x01 << 8 is 0x100, so only bits 8 to 11 change and the low
            // nibble set above stays 7.
            ModbusMaskWriteFunction(1, 10, 0xF << 8, 0x01 << 8);

            System.Threading.Thread.Sleep(3000);
            ModbusReadFunction(2, 16);
            // The reading must be below 20 in the register's raw units after a 3 s settle.
            if (values[0] < 20)
            {
                Writelog("D0 FAN1 - Test OK");
                Writeprotocol("D0 FAN1", "Test", "OK");
            }
            else
            {
                Writelog("D0 FAN1 - Test ERROR");
                Writeprotocol("D0 FAN1", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST D0 FAN1 ERROR");
            }

            ModbusMaskWriteFunction(1, 10, 0xF << 8, 0x02 << 8);

            System.Threading.Thread.Sleep(3000);
            ModbusReadFunction(2, 15);
            if (values[0] < 20)
            {
                Writelog("D0 FAN2 - Test OK");
                Writeprotocol("D0 FAN2", "Test", "OK");
            }
            else
            {
                Writelog("D0 FAN2 - Test ERROR");
                Writeprotocol("D0 FAN2", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST D0 FAN2 ERROR");
            }

            ModbusMaskWriteFunction(1, 10, 0xF << 8, 0x03 << 8);

            System.Threading.Thread.Sleep(3000);
            ModbusReadFunction(2, 14);
            if (values[0] < 20)
            {
                Writelog("D0 FAN3 - Test OK");
                Writeprotocol("D0 FAN3", "Test", "OK");
            }
            else
            {
                Writelog("D0 FAN3 - Test ERROR");
                Writeprotocol("D0 FAN3", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST D0 FAN3 ERROR");
            }

            // 100 is 0x0064 and the 25600 below is 0x6400: the same byte value, first in the low
            // byte and then in the high byte of register 11.
            ModbusMaskWriteFunction(1, 11, 0xFFFF, 100);

            System.Threading.Thread.Sleep(4000);
            ModbusReadFunction(2, 12);
            // With 100 written, bit 0x2 of register 12 must be set and bit 0x4 clear; the checks
            // after 25600 expect the reverse.
            if ((values[0] & 0x02) > 0)
            {
                Writelog("D0 HEAT- Test OK");
                Writeprotocol("DO HEAT", "Test", "OK");
            }
            else
            {
                Writelog("D0 HEAT - Test ERROR");
                Writeprotocol("D0 HEAT", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST D0 HEAT ERROR");
            }
            if ((values[0] & 0x04) > 0)
            {
                Writelog("D0 COOL - Test ERROR");
                Writeprotocol("D0 COOL", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST D0 COOL ERROR");
            }
            else
            {
                Writelog("D0 COOL- Test OK");
                Writeprotocol("DO COOL", "Test", "OK");
            }

            ModbusMaskWriteFunction(1, 11, 0xFFFF, 25600);

            System.Threading.Thread.Sleep(4000);
            ModbusReadFunction(2, 12);
            if ((values[0] & 0x02) > 0)
            {
                Writelog("D0 HEAT - Test ERROR");
                Writeprotocol("D0 HEAT", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST D0 HEAT ERROR");
            }
            else
            {
                Writelog("D0 HEAT- Test OK");
                Writeprotocol("DO HEAT", "Test", "OK");
            }
            if ((values[0] & 0x04) > 0)
            {
                Writelog("D0 COOL- Test OK");
                Writeprotocol("DO COOL", "Test", "OK");
            }
            else
            {
                Writelog("D0 COOL - Test ERROR");
                Writeprotocol("D0 COOL", "Test", "ERROR");
                node.BackColor = Color.Red;
                ShowError("TEST D0 COOL ERROR");
            }
            node.Checked = false;
            return true;
        }

        /// <summary>
        /// Reads register 21 of address 1 and divides it by 100: a raw 2350 gives 23.50, which
        /// passes because the result must lie strictly between 18 and 30. Communication is judged
        /// by the read's error flag, and the range check runs on values[0] in either case.
        /// </summary>
        private void TestUC(TreeNode node)
        {
            ModbusReadFunction(1, 21);
            double temperature = values[0];
            double temperature1 = temperature / 100;
            if (MODBUS.readerror == false)
            {
                Writelog("Test UC - communication - OK");
                Writeprotocol("UC", "UC - communication", "OK");
                // A later range failure overrides the green set here, and a range pass sets green
                // even after a communication failure; ShowError has already recorded the first
                // failure.
                node.BackColor = Color.LightGreen;
            }
            else
            {

                Writelog("Test UC - communication - ERROR");
                Writeprotocol("UC", "UC - communication", "ERROR");
                node.BackColor = Color.Red;
                ShowError("Test UC - communication - ERROR");

            }

            if (temperature1 > 18 && temperature1 < 30)
            {
                Writelog("Test UC - temperature: " + temperature1.ToString("00.00") + " - OK");
                Writeprotocol("UC", "UC - temperature: " + temperature1.ToString("00.00"), "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test UC - temperature: " + temperature1.ToString("00.00") + " - ERROR");
                Writeprotocol("UC", "UC - temperature: " + temperature1.ToString("00.00"), "ERROR");
                node.BackColor = Color.Red;
                ShowError("Test UC - temperature: " + temperature1.ToString("00.00") + " - ERROR");
            }

            node.Checked = false;
        }

        /// <summary>
        /// Asks the operator to judge the LEDs. FormStart.returnvalue is zeroed, register 11 is
        /// pulsed and a non-modal form is shown. The loop then pumps messages every 500 ms until
        /// the form sets a nonzero value. 1 passes, 3 fails through ShowError, and any other value
        /// only unchecks the node.
        /// </summary>
        private void TestLED(TreeNode node)
        {
            FormStart.returnvalue = 0;


            ModbusMaskWriteFunction(2, 11, 0xFFFF, 0xF00);
            System.Threading.Thread.Sleep(200);
            ModbusMaskWriteFunction(2, 11, 0xFFFF, 0x0);

            FormWhatDoNext vysledeknatestLED = new FormWhatDoNext("Zkontrolujte 3x LED. \r\n Zelená - svítí\r\n Červená - bliká \r\nČervená - bliká \r\n", "LED - OK", "", "LED - ERROR", "", Color.LightGreen, Color.LightGray, Color.Salmon, Color.LightGray, Color.Yellow, "");
            vysledeknatestLED.Show();
            while (FormStart.returnvalue == 0)
            {
                // The register 21 value read here is not used by this method.
                ModbusReadFunction(1, 21);
                System.Threading.Thread.Sleep(500);
                Application.DoEvents();
            }

            switch (FormStart.returnvalue)
            {
                case 1:
                    Writelog("TestLED - OK");
                    Writeprotocol("LED", "TestLED", "OK");
                    node.BackColor = Color.LightGreen;
                    break;
                case 3:
                    Writelog("TestLED - ERROR");
                    Writeprotocol("LED", "TestLED", "ERROR");
                    node.BackColor = Color.Red;
                    ShowError("TestLED - ERROR");
                    break;
            }

            node.Checked = false;
        }

        /// <summary>
        /// Logs that the battery is not tested and leaves its node grey.
        /// </summary>
        private void TestBattery(TreeNode node)
        {
            Writelog("Baterie se netestuje.");
            node.BackColor = Color.LightGray;
        }

        /// <summary>
        /// Writes the current local time to the module's clock as packed BCD in registers 49 to 52
        /// of address 1. Each write is preceded by setting bit 0 of register 3, with 300 ms pauses.
        /// The words are kept in RTCvalue1 to RTCvalue4 for TestRTC. The registers are then read
        /// back for a log line, and register 9 of address 2 is set to 0 with a 5 s wait before
        /// TestRTC.
        /// </summary>
        private void SetRTC()
        {
            int DAYOFW = 1;
            // Maps the day to 1 for Monday through 7 for Sunday by name, because DayOfWeek itself
            // numbers Sunday as 0.
            if (DateTime.Now.DayOfWeek.ToString() == "Monday") { DAYOFW = 1; }
            else if (DateTime.Now.DayOfWeek.ToString() == "Tuesday") { DAYOFW = 2; }
            else if (DateTime.Now.DayOfWeek.ToString() == "Wednesday") { DAYOFW = 3; }
            else if (DateTime.Now.DayOfWeek.ToString() == "Thursday") { DAYOFW = 4; }
            else if (DateTime.Now.DayOfWeek.ToString() == "Friday") { DAYOFW = 5; }
            else if (DateTime.Now.DayOfWeek.ToString() == "Saturday") { DAYOFW = 6; }
            else if (DateTime.Now.DayOfWeek.ToString() == "Sunday") { DAYOFW = 7; }

            // Minute tens go in bits 12 to 15 and units in bits 8 to 11, with a low byte of 0:
            // minute 37 gives (3 << 12) + (7 << 8) = 0x3700.
            RTCvalue1 = ((DateTime.Now.Minute / 10) << 12) + (DateTime.Now.Minute % 10 << 8);
            ModbusMaskWriteFunction(1, 3, 1, 1);
            System.Threading.Thread.Sleep(300);
            ModbusMaskWriteFunction(1, 49, 0xFFFF, (ushort)RTCvalue1);
            System.Threading.Thread.Sleep(300);

            // Day of week in the high byte and hour as BCD in the low byte: Wednesday (3) at hour
            // 14 gives 0x0300 + 0x14 = 0x0314.
            RTCvalue2 = (ushort)(DAYOFW << 8) + (ushort)((DateTime.Now.Hour / 10 << 4) + (DateTime.Now.Hour % 10));
            ModbusMaskWriteFunction(1, 3, 1, 1);
            System.Threading.Thread.Sleep(300);
            ModbusMaskWriteFunction(1, 50, 0xFFFF, (ushort)RTCvalue2);
            System.Threading.Thread.Sleep(300);

            // Month BCD in the high byte and day BCD in the low byte: month 9 and day 21 give
            // 0x0900 + 0x21 = 0x0921.
            RTCvalue3 = (ushort)((DateTime.Now.Month / 10 << 12) + (DateTime.Now.Month % 10 << 8) + ((DateTime.Now.Day / 10 << 4) + (DateTime.Now.Day % 10)));
            ModbusMaskWriteFunction(1, 3, 1, 1);
            System.Threading.Thread.Sleep(300);
            ModbusMaskWriteFunction(1, 51, 0xFFFF, (ushort)RTCvalue3);
            System.Threading.Thread.Sleep(300);

            // Two-digit year after 2000 as BCD in the low byte, with tens in bits 4 to 7 and units
            // in bits 0 to 3.
            RTCvalue4 = (ushort)(((DateTime.Now.Year - 2000) / 10 << 4) + ((DateTime.Now.Year - 2000) % 10));
            ModbusMaskWriteFunction(1, 3, 1, 1);
            System.Threading.Thread.Sleep(300);
            ModbusMaskWriteFunction(1, 52, 0xFFFF, (ushort)RTCvalue4);
            System.Threading.Thread.Sleep(300);

            treeView1.Nodes[3].BackColor = Color.LightGreen;
            treeView1.Refresh();

            string min = "";
            string hour = "";
            string Day = "";
            string DayofW = "";

            // The read-back decodes each register as two BCD bytes. Register 49's low byte is
            // shown as minutes and its high byte as hours, and the others follow the same pattern,
            // for the log line only.
            ModbusReadFunction(1, 49);
            double min1 = (values[0] & 0xF) + ((values[0] & 0xF0) >> 4) * 10;
            min = min1.ToString().PadLeft(2, '0');
            double hour1 = ((values[0] & 0xF00) >> 8) + ((values[0] & 0xF000) >> 12) * 10;
            hour = hour1.ToString().PadLeft(2, '0');

            ModbusReadFunction(1, 50);
            double Day1 = (values[0] & 0xF) + ((values[0] & 0xF0) >> 4) * 10;
            Day = Day1.ToString().PadLeft(2, '0');
            double DayofW1 = ((values[0] & 0xF00) >> 8) + ((values[0] & 0xF000) >> 12) * 10;

            ModbusReadFunction(1, 51);
            double Month = (values[0] & 0xF) + ((values[0] & 0xF0) >> 4) * 10;
            double Year = ((values[0] & 0xF00) >> 8) + ((values[0] & 0xF000) >> 12) * 10;

            ModbusReadFunction(1, 52);
            double Year1 = (values[0] & 0xF) + ((values[0] & 0xF0) >> 4) * 10;

            if (DayofW1 == 1) { DayofW = "Monday"; }
            else if (DayofW1 == 2) { DayofW = "Tuesday"; }
            else if (DayofW1 == 3) { DayofW = "Wednesday"; }
            else if (DayofW1 == 4) { DayofW = "Thursday"; }
            else if (DayofW1 == 5) { DayofW = "Friday"; }
            else if (DayofW1 == 6) { DayofW = "Saturday"; }
            else if (DayofW1 == 7) { DayofW = "Sunday"; }
            TbLog.AppendText(DateTime.Now.ToString() + ": Set RTC " + Day + ":" + hour + ":" + min + " " + DayofW + " " + Convert.ToString(Month.ToString() + "." + Year.ToString() + ".") + Convert.ToString(2000 + Year1) + "\r\n");


            ModbusMaskWriteFunction(2, 9, 0xFFFF, 0x0);
            Writelog("Odpojeno externí napájení 230V!");
            Thread.Sleep(5000);

        }

        /// <summary>
        /// Writes 0x8 to register 9 of address 2 (logged as connecting external 230 V), waits 4 s
        /// and reads registers 49 to 52 of address 1 into min, hour, Day and DayofW in that order.
        /// The check passes when register 49's high byte matches what SetRTC wrote, registers 50 to
        /// 52 equal RTCvalue2 to RTCvalue4 exactly, and the BCD value in register 49's low byte
        /// lies strictly between 7 and 18.
        /// </summary>
        private void TestRTC(TreeNode node)
        {
            ModbusMaskWriteFunction(2, 9, 0xFFFF, 0x8);
            Writelog("Připojeno externí napájení 230V!");
            Thread.Sleep(4000);
            ModbusReadFunction(1, 49);
            ushort min = values[0];

            ModbusReadFunction(1, 50);
            ushort hour = values[0];

            ModbusReadFunction(1, 51);
            ushort Day = values[0];

            ModbusReadFunction(1, 52);
            ushort DayofW = values[0];

            string min1 = "";
            string hour1 = "";
            string Day1 = "";
            string DayofW1 = "";
            double min2 = (min & 0xF) + ((min & 0xF0) >> 4) * 10;
            min1 = min2.ToString().PadLeft(2, '0');
            double hour2 = ((min & 0xF00) >> 8) + ((min & 0xF000) >> 12) * 10;
            hour1 = (hour2).ToString().PadLeft(2, '0');

            double Day2 = (hour & 0xF) + ((hour & 0xF0) >> 4) * 10;
            Day1 = (Day2).ToString().PadLeft(2, '0');
            double DayofW2 = ((hour & 0xF00) >> 8) + ((hour & 0xF000) >> 12) * 10;

            double Month = (Day & 0xF) + ((Day & 0xF0) >> 4) * 10;
            double Year = ((Day & 0xF00) >> 8) + ((Day & 0xF000) >> 12) * 10;

            double Year1 = (DayofW & 0xF) + ((DayofW & 0xF0) >> 4) * 10;
            if (DayofW2 == 1) { DayofW1 = "Monday"; }
            else if (DayofW2 == 2) { DayofW1 = "Tuesday"; }
            else if (DayofW2 == 3) { DayofW1 = "Wednesday"; }
            else if (DayofW2 == 4) { DayofW1 = "Thursday"; }
            else if (DayofW2 == 5) { DayofW1 = "Friday"; }
            else if (DayofW2 == 6) { DayofW1 = "Saturday"; }
            else if (DayofW2 == 7) { DayofW1 = "Sunday"; }

            // RTCvalue1's low byte is 0 as SetRTC builds it, so the difference equals the decoded
            // low byte: a register 49 value of 0x3712 gives 12, which falls inside the 8 to 17
            // window.
            int difftimemin = (int)(min2 - (RTCvalue1 & 0xff));

            if (difftimemin > 7 && difftimemin < 18 && ((min & 0xff00) == (RTCvalue1 & 0xff00)) && hour == RTCvalue2 && Day == RTCvalue3 && DayofW == RTCvalue4)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test RTC " + Convert.ToString(Day1 + ":" + hour1 + ":" + min1 + " " + DayofW1 + " ") + Convert.ToString(Month.ToString() + "." + Year.ToString() + ".") + Convert.ToString(2000 + Year1) + "\t|OK|" + "\r\n");
                node.BackColor = Color.LightGreen;
                treeView1.Refresh();
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test RTC " + Convert.ToString(Day1 + ":" + hour1 + ":" + min1 + " " + DayofW1 + " ") + Convert.ToString(Month.ToString() + "." + Year.ToString() + ".") + Convert.ToString(2000 + Year1) + "\t|BAD|" + "\r\n");
                node.BackColor = Color.Red;
                treeView1.Refresh();
                ShowError("Test RTC - BAD");
            }
            node.Checked = false;
        }

        private void SetAddress(TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[1].Split(new char[] { ';' });
            if (rozdelenaradka[4] != "0")
            {
                DialogResult dialogResult = MessageBox.Show("DPS již obsahuje přiřazenou adresu: " + rozdelenaradka[5] + "\r\n Uvolnit adresu z DPS?", "Uvolnit adresu z DPS?", MessageBoxButtons.YesNo);
                if (dialogResult == DialogResult.Yes)
                {
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(new char[] { ';' });
                    Writelog("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber);
                    Writelog(datafromserver[0]);
                    // The release counts as done when field 0 contains "ok" in any letter case; in
                    // either case the address request below still runs.
                    if (rozdelenaradka[0].ToLower().Contains("ok"))
                    {
                        Writelog("Smazání přiřazené adresy: " + rozdelenaradka[0]);
                        node.BackColor = Color.LightGray;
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
                    goto next;
                }
            }
            datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=adresa&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(new char[] { ';' });
            if (rozdelenaradka[0] == "false")
            {
                ADDRESSid = "0";
                ADDRESSvalue = "default";
                Writelog("Set address: default");
                node.BackColor = Color.LightGray;
            }
            else
            {
                rozdelenaradka = datafromserver[1].Split(new char[] { ';' });
                ADDRESSid = rozdelenaradka[0];
                ADDRESSvalue = rozdelenaradka[1];
                // The same bit 0 write to register 3 that comes before the clock and parameter
                // writes, followed by a 1 s pause.
                ModbusMaskWriteFunction(1, 3, 1, 1);
                Thread.Sleep(1000);
                // Convert.ToUInt16 throws on text that is not a whole number from 0 to 65535, and
                // the exception reaches Start's handler.
                ushort address = Convert.ToUInt16(ADDRESSvalue);
                // Mask 0xFF clears only the low byte of register 4 before the address is ORed in.
                ModbusMaskWriteFunction(1, 4, 0xFF, address);
                Thread.Sleep(1000);
                Writelog("Now set address: " + ADDRESSvalue + " " + rozdelenaradka[2]);
                Writeprotocol("ADDRESS", "Set address: " + ADDRESSvalue + " " + rozdelenaradka[2], "OK");
                node.BackColor = Color.LightGreen;
            }

        next:;
            node.Checked = false;
        }

        /// <summary>
        /// Writes the order item's parameter file to the module. Each reply line is
        /// "register;value": tabs are removed from the value, a value containing "0x" is read as
        /// hex and any other as decimal, and the whole register is written. The register is passed
        /// plus one because ModbusMaskWriteFunction subtracts one, so the line "40;0x1F" writes 31
        /// at protocol address 40. Afterwards bit 0 of register 3 is set and the last pair is
        /// written again. A reply of "false" marks the step as not applicable, and any exception
        /// reports an error.
        /// </summary>
        private void UploadParametrizace(TreeNode node)
        {
            datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=parametrizacni_soubor&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);

            ushort value1=0;
            ushort value2=0;
            // Retry counters cover the whole file, not each line: restarted allows three retries
            // across all registers, and restarted2 three across both closing writes together.
            int restarted =0;
            int restarted2=0;
            ushort i = 0;

            try
            {
                if (datafromserver[0] != "false")
                {
                    for (i = 0; i < datafromserver.Length; i++)
                    {
                        string[] valuereg = datafromserver[i].Split(new char[] { ';' });
                        valuereg[1] = valuereg[1].Replace("\t", "");

                        // Convert.ToInt16 and Convert.ToUInt16 throw on malformed or out-of-range
                        // text, which ends the step through the catch below.
                        value1 = Convert.ToUInt16(Convert.ToInt16(valuereg[0]) + 1);

                        if (valuereg[1].Contains("0x"))
                        {
                            value2 = Convert.ToUInt16(valuereg[1].Replace("0x", ""), 16);
                        }
                        else
                        {
                            value2 = Convert.ToUInt16(valuereg[1], 10);
                        }

                        // A failed write logs an ERROR line and tries the same register again from
                        // here.
                        again:;
                        ModbusMaskWriteFunction(1, value1, 0xFFFF, value2);
                        if (MODBUS.writeerror == true)
                        {
                            Writelog("Parametrizace - REG: " + value1.ToString() + " VALUE: " + value2.ToString() + "(0x" + value2.ToString("X2") + ") - ERROR");
                            Writeprotocol("PARAM", value1.ToString() + " VALUE: " + value2.ToString() + "(0x" + value2.ToString("X2") + ")", "ERROR");

                            if (restarted < 3)
                            {
                                restarted += 1;
                                goto again;
                            }
                            else
                            {
                                // Thrown when the retries are used up; the catch below turns it
                                // into the ERROR protocol line and a ShowError call.
                                throw new ArgumentException(MODBUS.modbusStatus, "Error");
                            }
                        }
                        Writelog("Parametrizace - REG: " + value1.ToString() + " VALUE: " + value2.ToString() + "(0x" + value2.ToString("X2") + ") - OK");
                        Writeprotocol("PARAM", value1.ToString() + " VALUE: " + value2.ToString() + "(0x" + value2.ToString("X2") + ")", "OK");

                    }
                    // A failure of either closing write jumps back here, so the bit 0 write to
                    // register 3 is repeated as well.
                    tryagain:;

                    ModbusMaskWriteFunction(1, 3, 1, 1);
                    if (MODBUS.writeerror == true)
                    {
                        if (restarted2 < 3)
                        {
                            restarted2 += 1;
                            goto tryagain;

                        }
                        else
                        {
                            throw new ArgumentException(MODBUS.modbusStatus, "Error");
                        }
                    }

                    // value1 and value2 still hold the register and value from the last line of
                    // the file.
                    ModbusMaskWriteFunction(1, value1, 0xFFFF, value2);

                    if (MODBUS.writeerror == true)
                    {
                        if (restarted2 < 3)
                        {
                            restarted2 += 1;
                            goto tryagain;

                        }
                        else
                        {
                            throw new ArgumentException(MODBUS.modbusStatus, "Error");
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
                ShowError("Chyba při nahrávání parametrizačního souboru!\r\n" + e.ToString());
                node.BackColor = System.Drawing.Color.Red;
            }
            node.Checked = false;
        }

        /// <summary>
        /// Records a successful pass with the server, sending the serial number, order item,
        /// address id, fixture id from the "Kazeta" setting, user and firmware id. The reply must
        /// equal "OK;" followed by the serial number exactly; anything else shows a warning and is
        /// added to the protocol. Does nothing when error is set.
        /// </summary>
        private void Evidence(string idvyrobku)
        {
            if (!error)
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + ADDRESSid + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + FWid, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (datafromserver[0] == "OK;" + DPSmainserialnumber)
                {
                    TbProtokol.AppendText(DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n");
                    if (printlabel)
                    {
                        FormWhatDoNext print = new FormWhatDoNext("Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n", "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGreen, "");
                        print.ShowDialog();
                        // 1 means do not print and turns the offer off for later boards, 3 prints
                        // a TESTED label with product id and address, and any other value also
                        // turns the offer off.
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                printlabel = false;
                                break;
                            case 3:
                                string title = "Otestovano na: " + FormStart.kazetaNAME;
                                string text1 = "PN: " + FormStart.moduleID + " ADR: " + ADDRESSvalue;
                                string text2 = "";
                                string userName = FormStart.uzivatelJmeno;
                                string date = DateTime.Now.ToString();
                                string serialNumber = DPSmainserialnumber;
                                string barcodeText = "DPSSN: " + DPSmainserialnumber;
                                string status = "TESTED";
                                string copies = "1";
                                string printer = FormStart.printerNAME;
                                PrintLabelviamng labelPrinter = new PrintLabelviamng();
                                labelPrinter.Print(title, text1, text2, userName, date, serialNumber, barcodeText, status, copies, printer);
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
                    TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0] + "\r\n");
                }
            }
        }

        private bool Vhodnadeska(string idvyrobku)
        {
            try
            {
                string[] rozdelenaradkanahrazdeske = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=komponenty", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                rozdelenaradkanahrazdeske[0] = "";
                string[] fwnadesce = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + idvyrobku + "&type=fw", "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                fwnadesce[0] = "";
                string[] dpsnactene = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + FormStart.qrcode, "").Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
                dpsnactene[0] = "";
                foreach (string dpsnazdesce in rozdelenaradkanahrazdeske)
                {
                    if (dpsnazdesce != "")
                    {
                        if (dpsnazdesce.Split(new char[] { ';' })[0] == dpsnactene[1].Split(new char[] { ';' })[1])
                        {
                            Writelog("Načtena vhodná DPS: SN " + FormStart.qrcode);
                            return true;
                        }
                    }
                }
                foreach (string dpsnazdesce in rozdelenaradkanahrazdeske)
                {
                    if (dpsnazdesce != "")
                    {
                        if (dpsnazdesce.Split(new char[] { ';' })[1] == fwnadesce[1].Split(new char[] { ';' })[6])
                        {
                            ShowError("Načtena nevhodná deska\r\nMusí být použita deska: " + fwnadesce[1].Split(new char[] { ';' })[6]);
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
        /// Reads one holding register with Modbus function 3 into values[0]. Register numbers are
        /// one-based here and sent zero-based, so register 12 goes out as address 11. A failure is
        /// only logged; callers either check MODBUS.readerror or use values[0] as it is.
        /// </summary>
        private void ModbusReadFunction(byte address, ushort register)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);

            if (MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS READ ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + " \r\n");
            }
        }

        /// <summary>
        /// Read-modify-write of one register: the bits set in mask are cleared, setvalue is ORed
        /// in, and the word is written with function 16. For example, a read of 0x1234 with mask
        /// 0xFF and setvalue 0x1C gives 0x1200 | 0x1C = 0x121C. setvalue is not masked, so any bits
        /// it has outside mask are added too. Reads and writes are each tried up to four times, and
        /// the word written stays in values[0].
        /// </summary>
        private void ModbusMaskWriteFunction(byte address, ushort register, ushort mask, ushort setvalue)
        {
            int errorcounter = 0;
       // The masking runs before the error check, so each retry recomputes the word from a fresh
       // read.
       retry: // Zpet pokud to prvni paket ve 3 pokusech nepujde.

            // Read
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);

            // Vynuluji bity podle masky
            values[0] &= (ushort)~mask;

            // Zapisu vybrane bity
            values[0] |= (ushort)setvalue;

            if (MODBUS.readerror == true)
            {
                // retry
                if (errorcounter < 3)
                {
                    errorcounter += 1;
                    goto retry;
                }
                else
                {
                    Writelog("MODBUS READ ERROR!Address:" + address.ToString() + " Register: " + register.ToString());
                    // With a full mask the old contents do not affect the result, so the write
                    // still goes ahead after a failed read; with a partial mask the method returns
                    // without writing.
                    if (mask != 0xFFFF) return;
                }
            }

            // Write
            errorcounter = 0;
        retry1: // Zpet pokud to prvni paket ve 3 pokusech nepujde.

            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            // A write that still fails after the retries is only logged; callers that need to know
            // check MODBUS.writeerror, as UploadParametrizace does.
            if (MODBUS.writeerror == true)
            {
                // retry
                if (errorcounter < 3)
                {
                    errorcounter += 1;
                    goto retry1;
                }
                else
                {
                    Writelog("MODBUS WRITE ERROR!Address:" + address.ToString() + " Register: " + register.ToString());
                }
            }

        }

    }
}
