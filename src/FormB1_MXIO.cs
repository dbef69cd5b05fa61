/*
 * Drives one production run of an MXIO board on a test fixture. It polls a control module over
 * Modbus until a board is present, then runs the steps ticked in treeView1 in a fixed order: power
 * checks, firmware uploads, analog calibrations, I/O tests, address and register setup, and
 * finally a server report and a label. Two Modbus slaves are used throughout: address 2 is the
 * fixture's control module (its register 25 switches the programmers, per the inline comments) and
 * address 1 is the board under test. Every read lands in the shared values buffer, so each check
 * must use values[0] before the next Modbus call. The first failure passed to ShowError sets the
 * run-wide error flag and unchecks every remaining step, and the ReadStart and ReadEnd timers
 * bracket each run by waiting for a board to appear and then to be removed.
 */
using Modbus_Poll_CS;
using scpioverlan;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;


namespace AutoTester3
{
    public partial class FormB1_MXIO : Form
    {

        /// <summary>
        /// Reads named settings (serial port, baud rate, supply address, fixture id, programmer
        /// adapter id) by key; it is queried again on each use rather than cached in fields.
        /// </summary>
        FindSettings findsetting = new FindSettings();
        SendEmail email = new SendEmail();
        /// <summary>
        /// Used only by Start to place a picture in the panel beside the step tree.
        /// </summary>
        FindPicture findpic = new FindPicture();

        /// <summary>
        /// Run-wide failure flag: cleared at the start of Test, set only inside ShowError, and read
        /// by SetAddress, EndTest (sent to the server and shown on BtInfo) and ReadEnd_Tick, which
        /// picks the removal dialog from it.
        /// </summary>
        bool error;
        /// <summary>
        /// Last readings in watts from the supply's power query; MinPowerTest and MaxPowertest
        /// compare them against exclusive limits.
        /// </summary>
        double minpower;
        double maxpower;

        /// <summary>
        /// Summary lines built by the power tests and placed at the top of TbProtokol by EndTest.
        /// Start does not reset them, so a skipped power test leaves the previous run's line, or
        /// nothing on the first run.
        /// </summary>
        string MinPower;
        string MaxPower;

        /// <summary>
        /// Set in Start from the scanned code; it is the key under which the protocol and log are
        /// sent, and the serial number the server must echo back in CreateLabel.
        /// </summary>
        string DPSmainserialnumber;//Serial Number DPS
        string DPSname;//DPS name
        string DPSID;//DPS ID

        /// <summary>
        /// Both are set by SetAddress: addressID goes to the server in CreateLabel and DPSADDRESS
        /// is printed on the label. If SetAddress is skipped they keep their previous values, null
        /// on the first run, which string concatenation turns into empty text.
        /// </summary>
        string addressID;//Address ID file
        string DPSADDRESS;//DPS ADDRESS

        /// <summary>
        /// Set by UploadNEC to the file it uploaded; CreateLabel strips folder prefixes from it for
        /// the label text.
        /// </summary>
        string FW; //FW name

        /// <summary>
        /// Server client; every SEND result here is split into lines on CRLF or LF before use, and
        /// the first line usually decides the outcome.
        /// </summary>
        private SendDataToServer SERVER = new SendDataToServer();
        /// <summary>
        /// Bench power supply driven by text commands: writeLine sends one command and readLine
        /// collects a reply, and each query in this class is followed at once by readLine.
        /// </summary>
        private scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
        /// <summary>
        /// Scratch buffers shared by all server calls: datafromserver holds response lines and
        /// rozdelenaradka the semicolon-separated fields of one line. Each call overwrites them, so
        /// values are copied out before the next request.
        /// </summary>
        string[] datafromserver;
        string[] rozdelenaradka;

        /// <summary>
        /// Serial Modbus master opened in the constructor and closed when the form closes; its
        /// readerror and writeerror flags are checked right after each call.
        /// </summary>
        Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// One-register buffer filled by every read and by ModbusMaskWriteFunction; callers use
        /// values[0] immediately after the call that filled it, because the next Modbus call
        /// overwrites it.
        /// </summary>
        ushort[] values = new ushort[1];

        /// <summary>
        /// Comma-terminated list of firmware ids uploaded in this run, such as "12,15,"; Start
        /// resets it and CreateLabel drops the final comma before sending it.
        /// </summary>
        string uploadedFW;


        /// <summary>
        /// Tolerance in raw counts for TestAO; readings are scaled by 1000 to volts, so 150 counts
        /// is 0.150 V either side of the 4 V or 6 V target.
        /// </summary>
        private int AO_mistake = 150;

        public FormB1_MXIO()
        {
            InitializeComponent();
            // Opens the Modbus serial line with the port and baud rate from settings and fixed
            // framing of 8 data bits, no parity and one stop bit; the port stays open for the life
            // of the form.
            MODBUS.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One);
        }

        /// <summary>
        /// Runs one full sequence on the board just detected. Checked steps run in a fixed order:
        /// minimum power, firmware uploads, a restart with EEPROM init, the indexed calibrations
        /// and tests, end-of-test reporting and then the label. Steps are chosen by node position,
        /// so reordering treeView1's nodes in the designer changes which code runs for which
        /// caption. Because ShowError unchecks every node, the first failure skips all later steps,
        /// while EndTest still runs and ReadEnd is still started.
        /// </summary>
        private void Test()
        {
            // Called once per run with the fixture name, before any hardware step touches the
            // board.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            // Cleared here so that ShowError reacts to this run's first failure with its dialog.
            error = false;
            if (treeView1.Nodes[0].Checked == true)
            {
                MinPowerTest(treeView1.Nodes[0]);
                treeView1.Refresh();
            }
            // The firmware table is fetched only when at least one upload step is ticked;
            // UploadChip reads it back from FormStart.FW.
            if (treeView1.Nodes[1].Checked == true || treeView1.Nodes[2].Checked == true || treeView1.Nodes[3].Checked == true)
            {
                FindFWs(FormStart.moduleID);
            }
            if (treeView1.Nodes[1].Checked == true)//SILB IO
            {
                // Bit 0x2000 of fixture register 25 connects the first debug adapter connection;
                // the mask touches only that bit, leaving the other fixture outputs as they are.
                // The 2 s pause lets the connection settle before programming starts.
                ModbusMaskWriteFunction(2, 25, 8192, 8192);//SILAB IO (R)
                Thread.Sleep(2000);
                Writelog("SILAB usb debug adapter connected to SILAB IO (R)");
                // "IC31" is matched by substring against column 0 of each firmware row, so any
                // designation containing it qualifies.
                UploadChip("IC31", treeView1.Nodes[1]);

                // The bit is cleared afterwards whether or not the upload succeeded, so the next
                // chip is connected on its own.
                ModbusMaskWriteFunction(2, 25, 8192, 0);//SILAB IO (R)
                TbLog.AppendText(DateTime.Now.ToString() + ": SILAB usb debug adapter disconnected to SILAB IO (R)...\r\n");
                treeView1.Refresh();
                // DoEvents lets the window repaint node colours between long blocking steps, since
                // the whole sequence runs on the UI thread.
                Application.DoEvents();
            }
            if (treeView1.Nodes[2].Checked == true)//SILB MxIO UNI
            {

                // Bit 0x1000 selects the connection used for the part marked IC32; the same 2 s
                // settle follows.
                ModbusMaskWriteFunction(2, 25, 4096, 4096);//SILAB (UNI)
                Thread.Sleep(2000);
                TbLog.AppendText(DateTime.Now.ToString() + ": SILAB usb debug adapter connected to SILAB IO (UNI) ...\r\n");
                UploadChip("IC32", treeView1.Nodes[2]);

                ModbusMaskWriteFunction(2, 25, 4096, 0);//SILAB (UNI)
                TbLog.AppendText(DateTime.Now.ToString() + ": SILAB usb debug adapter disconnected to SILAB IO (UNI)...\r\n");
                treeView1.Refresh();
                Application.DoEvents();
            }
            if (treeView1.Nodes[3].Checked == true)//NEC - IC48
            {
                // Bit 0x0800 connects the NEC programmer; unlike the two SILAB branches there is
                // no settle delay before UploadChip.
                ModbusMaskWriteFunction(2, 25, 2048, 2048);//NEC
                TbLog.AppendText(DateTime.Now.ToString() + ": NEC minicube2 connected...\r\n");
                UploadChip("IC48", treeView1.Nodes[3]);
                ModbusMaskWriteFunction(2, 25, 2048, 0);//NEC
                TbLog.AppendText(DateTime.Now.ToString() + ": NEC minicube2 disconnected...\r\n");
                treeView1.Refresh();
                Application.DoEvents();
            }
            // Runs even when no upload was ticked, so every later step starts from a freshly
            // restarted board with its EEPROM initialised.
            Restartwithinitandreset();

            // Nodes 4 to 16 are dispatched by Index inside one loop, so they run in tree order; a
            // node unchecked by ShowError is skipped, which stops the rest of the sequence after a
            // failure.
            foreach (TreeNode nodeCheck in treeView1.Nodes)
            {
                if (nodeCheck.Checked == true)
                {
                    if (nodeCheck.Index == 4)
                    {
                        Calibration1600OhmAI1(nodeCheck);
                        treeView1.Refresh();
                        Application.DoEvents();
                    }
                    if (nodeCheck.Index == 5)
                    {
                        Calibration5000OhmAI1(nodeCheck);
                        treeView1.Refresh();
                        Application.DoEvents();
                    }
                    if (nodeCheck.Index == 6)
                    {
                        Calibration1600OhmAI9(nodeCheck);
                        treeView1.Refresh();
                        Application.DoEvents();
                    }
                    if (nodeCheck.Index == 7)
                    {
                        Calibration5000OhmAI9(nodeCheck);
                        treeView1.Refresh();
                        Application.DoEvents();
                    }
                    if (nodeCheck.Index == 8)
                    {
                        Calibration10VAI9(nodeCheck);
                        treeView1.Refresh();
                        Application.DoEvents();
                    }
                    if (nodeCheck.Index == 9)
                    {
                        Calibration20mAAI9(nodeCheck);
                        treeView1.Refresh();
                        Application.DoEvents();
                    }
                    if (nodeCheck.Index == 10)
                    {
                        TestAI(nodeCheck);
                        treeView1.Refresh();
                        Application.DoEvents();
                    }
                    if (nodeCheck.Index == 11)
                    {
                        TestDI(nodeCheck);
                        treeView1.Refresh();
                        Application.DoEvents();
                    }
                    if (nodeCheck.Index == 12)
                    {
                        TestDO(nodeCheck);
                        treeView1.Refresh();
                        Application.DoEvents();
                    }
                    if (nodeCheck.Index == 13)
                    {
                        TestAO(nodeCheck);
                        treeView1.Refresh();
                        Application.DoEvents();
                    }
                    if (nodeCheck.Index == 14)
                    {
                        MaxPowertest(nodeCheck);
                        treeView1.Refresh();
                        Application.DoEvents();
                    }
                    if (nodeCheck.Index == 15)
                    {
                        SetAddress(nodeCheck);
                        treeView1.Refresh();
                        Application.DoEvents();
                    }
                    if (nodeCheck.Index == 16)
                    {
                        SetRegisterList(nodeCheck);
                        treeView1.Refresh();
                        Application.DoEvents();
                    }
                    
                }
            }
            // Runs unconditionally: it sends the results, switches the supply's channel 1 off and
            // shows OK or ERROR on BtInfo.
            EndTest();
            // The label step (node 17) runs only after EndTest has sent the protocol and powered
            // the board down, and only if no failure unchecked it.
            foreach (TreeNode nodeCheck in treeView1.Nodes)
            {
                if (nodeCheck.Checked == true)
                {
                    if (nodeCheck.Index == 17)
                    {
                        CreateLabel(FormStart.moduleID, nodeCheck);
                        treeView1.Refresh();
                        Application.DoEvents();
                    }
                }
            }
            // ReadEnd now polls for the board being removed; ReadStart was stopped before Test was
            // entered, so the two timers do not run together.
            ReadEnd.Enabled = true;
        }
        /// <summary>
        /// Powers the board from channel 1 at 24 V with a 1 A limit and checks that the drawn power
        /// lies strictly between 1 W and 4 W. The result line is kept in MinPower for the protocol
        /// header that EndTest builds.
        /// </summary>
        private void MinPowerTest(TreeNode node)
        {
            node.BackColor = Color.LightGreen;
            

            // Mask 65535 replaces the whole register, so register 25 ends up exactly 0x8000 and
            // register 24 exactly 0, putting every fixture output in a known state before power is
            // applied.
            ModbusMaskWriteFunction(2, 25, 65535, 32768);//zapanou RS485, Napájení LED, OUT 24V, Spínací kontakt, Diody PWR na testovací modul
            ModbusMaskWriteFunction(2, 24, 65535, 0);

            Thread.Sleep(1000);

            // Channel selection, current limit and voltage are sent before OUTP, so the output is
            // switched on with these values; each command gets a 100 ms gap.
            RIGOLDP832A.writeLine(":INST CH1");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":CURR 1");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":VOLT 24");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":OUTP CH1,ON");
            Thread.Sleep(100);
            // Writelog pumps messages, so this line appears before the two-second wait.
            Writelog("Power source mode:CH1,24V,1A,ON");

            // Two seconds for the board to start up before the power is sampled.
            Thread.Sleep(2000);
            RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
            minpower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));

            // Both limits are exclusive: exactly 1.0 W or exactly 4.0 W counts as a failure.
            if (minpower > 1 && minpower < 4)
            {
                // minpower.ToString() also uses the current culture, so the logged decimal
                // separator follows the machine's settings.
                TbLog.AppendText(DateTime.Now.ToString() + ": Min power (24V DC):  " + minpower.ToString() + "W Allowed power: 1,0W - 4,0W \t\t|OK|\r\n");
                MinPower = "Min power (24V DC):  " + minpower.ToString() + "W \t\t\t\t|OK|";
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Min power (24V DC):  " + minpower.ToString() + "W Allowed power: 1,0W - 4,0W \t\t|BAD|\r\n");
                MinPower = "Min power (24V DC):  " + minpower.ToString() + "W \t\t\t\t|BAD|";
                // On the first failure of a run ShowError blocks on a dialog; the node is coloured
                // red only after the operator answers.
                ShowError("Min power (24V DC):  " + minpower.ToString() + "W Allowed power: 1,0W - 4,0W \t\t|BAD|");
                node.BackColor = Color.Red;
            }
        }
        /// <summary>
        /// Drives the board to its heaviest load and checks that power on channel 1 lies strictly
        /// between 11 W and 13.5 W. It relies on the supply state left by MinPowerTest and sets no
        /// supply values of its own.
        /// </summary>
        private void MaxPowertest(TreeNode node)
        {
            // Bits 0x30 of fixture register 25 are both set; the other bits keep their state.
            ModbusMaskWriteFunction(2, 25, 48, 48);//buzeni 24V DC, OUT 24V DC

            // Mask and value 65535 set every bit of board registers 24 and 25, and registers 26 to
            // 33 each get 4095; the 1 s pause lets the load settle before measuring.
            ModbusMaskWriteFunction(1, 24, 65535, 65535);
            ModbusMaskWriteFunction(1, 25, 65535, 65535);

            ModbusWriteFunction(1, 26, 4095);
            ModbusWriteFunction(1, 27, 4095);
            ModbusWriteFunction(1, 28, 4095);
            ModbusWriteFunction(1, 29, 4095);
            ModbusWriteFunction(1, 30, 4095);
            ModbusWriteFunction(1, 31, 4095);
            ModbusWriteFunction(1, 32, 4095);
            ModbusWriteFunction(1, 33, 4095);

            Thread.Sleep(1000);

            RIGOLDP832A.writeLine(":MEAS:POWE? CH1" + "\r\n");
            // Parsed as in MinPowerTest, with the dot swapped for a comma before the
            // culture-dependent conversion.
            maxpower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));


            // Example: 12.4 W passes; 11.0 W and 13.5 W themselves fail because both comparisons
            // are strict.
            if (maxpower > 11 && maxpower < 13.5)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Max effective power (24V DC):  " + maxpower.ToString() + "W Allowed power: 11,0W - 13,5W \t\t|OK|\r\n");
                MaxPower = "Max power (24V DC):  " + maxpower.ToString() + "W \t\t\t\t|OK|";
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Max effective power (24V DC):  " + maxpower.ToString() + "W Allowed power: 11,0W - 13,5W \t\t|BAD|\r\n");
                MaxPower = "Max power (24V DC):  " + maxpower.ToString() + "W \t\t\t\t|BAD|";
                // ShowError acts only if no earlier step has failed in this run; otherwise only
                // the log line and the red node record this result.
                ShowError("Max effective power (24V DC):  " + maxpower.ToString() + "W Allowed power: 11,0W - 13,5W");
                node.BackColor = Color.Red;
            }
        }
        /// <summary>
        /// Finds the firmware rows for the board part named by oznaceninaDPS and programs it with
        /// the upload method named in the processor table. A row matches when its processor name
        /// (column 1) contains a processor-type name and its part designation (column 0) contains
        /// oznaceninaDPS. When a board code was scanned, the server is first asked whether this
        /// board may be programmed, and several refusals end the method. The upload is called by
        /// reflection and must return 1; the first success records the firmware id and returns.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, TreeNode node)
        {
            // FW comes from FindFWs with columns part designation, processor name, file path and
            // firmware id; PROCESORTYPE pairs a processor name with the name of its upload method.
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int a = 0; a < FormStart.PROCESORTYPE.GetLength(0); a++)//cyklus najde kterym uploadem nahrát
                {
                    // Containment rather than equality: a type name that is part of another
                    // processor's name matches both.
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[a, 0]))//pokud se nazev z dps shoduje s nazvem z procesortype
                    {
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))//pokud se označení DPS z FW, shoduje s oznacenim DPS
                        {
                            // Resolved by reflection below, so it must name a public method of
                            // this form that takes one string and returns int.
                            string fceprouploadchipu = FormStart.PROCESORTYPE[a, 1];
                            // An empty method name means no way to program this processor; the
                            // operator is told and the node is left untouched.
                            if (fceprouploadchipu == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                return;
                            }
                            
                            //////////////////////////////////////////////////////////////////////////////////////////////////
                            //////////////////////////////////////////////////////////////////////////////////////////////////
                            //////////////////////////////////////////////////////////////////////////////////////////////////
                            if (FormStart.qrcode != "" && FormStart.qrcode != null)
                            {
                                // The check runs once per matching row and only when Start
                                // obtained a code; without a code the upload goes ahead with no
                                // server check. Only the first response line is inspected.
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&"
                                + "vyrobni_cislo_dps=" + FormStart.qrcode
                                + "&id_zamestnance=" + FormStart.UzivatelID
                                + "&id_osazene_desky=" + DPSID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                                // The server's first line is copied into the protocol, prefixed
                                // "MAN:", whatever it says.
                                TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Je dps volná k programování? " + datafromserver[0] + "\r\n");

                                // ERROR - chyba v technologii - pak již není možné DPS uvádět do stavu volná k programování
                                if (datafromserver[0].Contains("error;1"))
                                {
                                    // Error codes are recognised by substring and the "error;"
                                    // prefix is removed from what the operator sees; codes 1, 4
                                    // and 5 end the method with a message asking for a database
                                    // correction.
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                // ERROR - bylo provedeno testování - je možné desku uvolnit k programování a tím ji odblokovat
                                if (datafromserver[0].Contains("error;2"))
                                {
                                    // Codes 2 and 3 let the operator release the board: Yes sends
                                    // a release request and continues only if its reply contains
                                    // "OK"; No, or a release that fails, reports the error and
                                    // ends the method.
                                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dialogResult == DialogResult.Yes)
                                    {
                                        // The release request identifies the board by the scanned
                                        // code and the operator by FormStart.UzivatelID.
                                        string[] datafromserveruvolnit = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&"
                                        + "vyrobni_cislo_dps=" + FormStart.qrcode
                                        + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                                        TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserveruvolnit[0] + "\r\n");
                                        // The empty branch is the success path: falling through
                                        // continues to the upload below.
                                        if (datafromserveruvolnit[0].Contains("OK") && datafromserveruvolnit[0] != null)
                                        {
                                        }
                                        else
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + datafromserveruvolnit[0]);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        return;
                                    }
                                }
                                // ERROR - narazili jsme na desku, která přišla do programování po porušení časového limitu k programování a je potřeba desku nejprve projít mechanickým programováním
                                else if (datafromserver[0].Contains("error;3"))
                                {
                                    // Same release dialog and request as for code 2.
                                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dialogResult == DialogResult.Yes)
                                    {
                                        string[] datafromserveruvolnit = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&"
                                        + "vyrobni_cislo_dps=" + FormStart.qrcode
                                        + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                                        TbProtokol.AppendText(DateTime.Now.ToString() + " MAN: Uvolnit desku k programování? " + datafromserveruvolnit[0] + "\r\n");
                                        // As above, a reply containing "OK" continues to the
                                        // upload.
                                        if (datafromserveruvolnit[0].Contains("OK")) 
                                        {
                                        }
                                        else
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + datafromserveruvolnit[0]);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        return;
                                    }
                                }
                                // ERROR - technologie i pro mechanicke programovani jde pouzit ke kternekoli operaci
                                else if (datafromserver[0].Contains("error;4"))
                                {
                                    // Codes 4 and 5 are handled exactly like code 1.
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                // ERROR - technologie neumoznuje dane procedure (stroju)  - spatna technologie
                                else if (datafromserver[0].Contains("error;5"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                else if (datafromserver[0].Contains("error;"))
                                {
                                    // Any other error code is reported and break leaves only the
                                    // processor-type loop, so the scan goes on with the next
                                    // firmware row, which runs through the server check again.
                                    ShowError(datafromserver[0].Replace("error;", ""));
                                    break;
                                }
                                // An "OK;" reply echoing the scanned code needs no action; a reply
                                // that is neither an error nor this also reaches the upload.
                                if (datafromserver[0] == "OK;" + FormStart.qrcode)
                                {
                                    // OK deska byla uvolněna k programování, pokračujeme v procesu s programováním
                                }
                                //////////////////////////////////////////////////////////////////////////////////////////////////
                                //////////////////////////////////////////////////////////////////////////////////////////////////
                                //////////////////////////////////////////////////////////////////////////////////////////////////
                                Type thisType = this.GetType();
                                // GetMethod with only a name finds public methods, and UploadSILAB
                                // and UploadNEC are declared public for this lookup; an unknown
                                // name returns null and the Invoke below then throws.
                                MethodInfo theMethod = thisType.GetMethod(fceprouploadchipu);
                                // The part designation is passed as the single argument; the boxed
                                // result is cast to int below, so any other return type makes the
                                // cast throw.
                                var dataaa = theMethod.Invoke(this, new object[] { oznaceninaDPS });
                                // Any value other than 1 counts as a failed upload.
                                if ((int)dataaa == 1)
                                {
                                    TbProtokol.AppendText(DateTime.Now.ToString() + " FW: " + FormStart.FW[i, 2].ToString() + " úspěšně nahrán.\r\n");
                                    // The id is appended with a trailing comma, e.g. "" becomes
                                    // "12," and then "12,15,"; CreateLabel trims the last comma.
                                    uploadedFW = uploadedFW + FormStart.FW[i, 3] + ",";
                                    node.BackColor = Color.LightGreen;
                                    // Unchecking the node marks this upload as done; Test does not
                                    // dispatch indices 1 to 3 in its later loops.
                                    node.Checked = false;
                                    return;
                                }
                                else
                                {
                                    TbProtokol.AppendText(DateTime.Now.ToString() + " FW: " + FormStart.FW[i, 2].ToString() + " ERROR!\r\n");
                                    // On failure the node turns red and the search continues, so
                                    // another matching row or processor type can still be tried
                                    // and can still turn it green.
                                    node.BackColor = Color.Red;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Restarts the board through the fixture and asks it to initialise its EEPROM, logging the
        /// result only; a failed init writes |BAD| to TbLog but does not call ShowError, so the run
        /// continues.
        /// </summary>
        private void Restartwithinitandreset()
        {
            // Clearing bit 0x8000 of register 25 and setting it again 3 s later, with bits 0xAA00
            // (43520) of register 24 set in between, turns RUN off and back on as the inline
            // comments state; each 3 s wait gives the board time to stop and start.
            ModbusMaskWriteFunction(2, 25, 32768, 0);//zapnou RS485 DPS, Vypínám RUN na testovacím modulu

            ModbusMaskWriteFunction(2, 24, 43520, 43520);
            Thread.Sleep(3000);

            ModbusMaskWriteFunction(2, 25, 32768, 32768);//zapnou RS485 DPS, Zapínám RUN na testovacím modulu
            Thread.Sleep(3000);

            // Clears bit 0x0800 of register 24 and waits 500 ms before the board is addressed.
            ModbusMaskWriteFunction(2, 24, 2048, 0);// Diody PWR / RUN na testovacím modulu
            Thread.Sleep(500);

            // Bit 0x10 of board register 3 requests the reset and init; bit 0x0400 of the same
            // register is then read back as the success flag.
            ModbusMaskWriteFunction(1, 3, 16, 16);//Eeprom Reset /Init
            // This read overwrites values, which the mask write above also used as its buffer.
            ModbusReadFunction(1, 3);
            if ((values[0] & 0x0400) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Eeprom initialization  |OK| \r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Eeprom initialization  |BAD| \r\n");
            }
        }
        /// <summary>
        /// Calibrates inputs AI1 to AI8 for the 0–1600 Ohm range and checks AI1 at a midpoint.
        /// Range registers 7 and 8 both get 0x3333, which the log reports as that range. The
        /// fixture's register 25 low 12 bits then select three references in turn, logged as 0,
        /// 1600 and 800 Ohm: offset is calibrated on the first, span on the second, and the third
        /// is read back from register 38 and compared with 8000 counts.
        /// </summary>
        private void Calibration1600OhmAI1(TreeNode node)
        {
            ModbusMaskWriteFunction(1, 7, 65535, 0x3333);
            ModbusMaskWriteFunction(1, 8, 65535, 0x3333);

            TbLog.AppendText(DateTime.Now.ToString() + ": MXIO AI1-AI8 range 0-1600 Ohm \r\n");
            // Mask 0xFFF replaces only the low 12 bits of register 25, keeping the top four bits,
            // including 0x8000 set by the restart. Example: 0x8045 becomes 0x804A.
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x04A);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 0 Ohm \r\n");
            // Bit 0x80 of register 5 is set first, then the command is written with mask 0xF0,
            // which covers bits 4 to 7, so bit 0x80 is cleared again: 0x0085 becomes 0x0025 for
            // offset here, and 0x0045 for span below.
            ModbusMaskWriteFunction(1, 5, 0x0080, 0x0080);
            ModbusMaskWriteFunction(1, 5, 0xF0, 0x0020);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating offset\r\n");
            // The 2 s wait lets the board finish the offset step before the reference changes.
            Thread.Sleep(2000);
            // The three patterns 0x04A, 0x10A and 0x20A share 0x00A and differ only in bits 6, 8
            // and 9; the log names them 0, 1600 and 800 Ohm.
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x10A);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 1600 Ohm \r\n");
            ModbusMaskWriteFunction(1, 5, 0x0080, 0x0080);
            ModbusMaskWriteFunction(1, 5, 0xF0, 0x0040);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating span\r\n");
            Thread.Sleep(2000);
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x20A);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 800 Ohm \r\n");
            // Three seconds for the reading to settle at the third reference before register 38 is
            // read.
            Thread.Sleep(3000);
            ModbusReadFunction(1, 38);
            // The reading is in tenths of an ohm, so 800 Ohm is 8000 counts. values[0] is ushort
            // and subtracting an int promotes to int, so a low reading gives a negative deviation
            // rather than wrapping. Example: 8012 gives mistake 12, a pass, and dev_error 1.2,
            // shown as "1.200 Ohm".
            double mistake = Math.Abs(values[0] - 8000);
            double dev_error = values[0] - 8000;
            dev_error = dev_error / 10;
            string devision_error = string.Format("{0:F3}", dev_error);
            // Both conditions must hold, so a failed read fails the check whatever value values[0]
            // still holds.
            if ((mistake < 20) && !MODBUS.readerror)
            {
                TbProtokol.AppendText("NEC uploading status:\t\t\t\t\t|OK| \r\n");
                node.BackColor = Color.LightGreen;
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI1 ( 800 Ohm)\tDev. pieces: " + mistake.ToString() + "\tDevi. range: " + devision_error + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI1 ( 800 Ohm)\t\tdev: " + devision_error + " Ohm\t|OK|\r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI1 ( 800 Ohm)\tDev. pieces: " + mistake.ToString() + "\tDevi. range: " + devision_error + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI1 ( 800 Ohm)\t\tdev: " + devision_error + " Ohm\t|BAD|\r\n");
                // The ShowError text repeats the log line without timestamp and status.
                ShowError("Test AI1 ( 800 Ohm)\tDev. pieces: " + mistake.ToString() + "\tDevi. range: " + devision_error + " Ohm");
                node.BackColor = Color.Red;
            }
        }
        /// <summary>
        /// Same offset and span procedure as the 1600 Ohm routine with range code 0x5555, after
        /// which registers 38 to 45 are each compared with an expected count of their own. AI1 at
        /// register 38 is expected at 16007 within 20 counts; the other seven, which the log labels
        /// AI2 to AI8 at 1000 Ohm, use 50 counts and expected values between 9929 and 9961.
        /// </summary>
        private void Calibration5000OhmAI1(TreeNode node)
        {

            ModbusMaskWriteFunction(1, 7, 65535, 0x5555);
            ModbusMaskWriteFunction(1, 8, 65535, 0x5555);

            TbLog.AppendText(DateTime.Now.ToString() + ": MXIO AI1-AI8 range 0-5000 Ohm \r\n");
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x04A);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 0 Ohm \r\n");
            ModbusMaskWriteFunction(1, 5, 0x0080, 0x0080);
            ModbusMaskWriteFunction(1, 5, 0xF0, 0x0020);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating offset\r\n");
            Thread.Sleep(2000);
            // Pattern 0x08A is logged as the 5000 Ohm span reference; the check then uses 0x10A,
            // logged as 1600 Ohm.
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x08A);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 5000 Ohm \r\n");
            ModbusMaskWriteFunction(1, 5, 0x0080, 0x0080);
            ModbusMaskWriteFunction(1, 5, 0xF0, 0x0040);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating span\r\n");
            Thread.Sleep(2000);
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x10A);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 1600 Ohm \r\n");
            Thread.Sleep(4000);
            ModbusReadFunction(1, 38);
            // Example: 16020 gives mistake 13 and "1.300 Ohm", a pass; 15980 gives 27 and fails.
            double mistake1600OhmAI1 = Math.Abs(values[0] - 16007);
            double dev_error1600OhmAI1 = values[0] - 16007;
            dev_error1600OhmAI1 = dev_error1600OhmAI1 / 10;
            string devision_error1600OhmAI1 = string.Format("{0:F3}", dev_error1600OhmAI1);
            if ((mistake1600OhmAI1 < 20) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI1 (1600 Ohm)\tDev. pieces: " + mistake1600OhmAI1.ToString() + "\tDevi. range: " + devision_error1600OhmAI1 + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI1 (1600 Ohm)\t\tdev: " + devision_error1600OhmAI1 + " Ohm\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI1 (1600 Ohm)\tDev. pieces: " + mistake1600OhmAI1.ToString() + "\tDevi. range: " + devision_error1600OhmAI1 + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI1 (1600 Ohm)\t\tdev: " + devision_error1600OhmAI1 + " Ohm\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI1 (1600 Ohm)\tDev. pieces: " + mistake1600OhmAI1.ToString() + "\tDevi. range: " + devision_error1600OhmAI1 + " Ohm");
            }
            // Every channel is checked even after one fails; ShowError acts only on the first
            // failure of the run, later ones are only logged and turn the node red.
            ModbusReadFunction(1, 39);
            // Register 39 is the channel the log calls AI2; each expected count such as 9935 is a
            // fixed value for that one channel.
            double mistake5000OhmAI1 = Math.Abs(values[0] - 9935);
            double dev_error5000OhmAI1 = values[0] - 9935;
            dev_error5000OhmAI1 = dev_error5000OhmAI1 / 10;
            string devision_error5000OhmAI1 = string.Format("{0:F3}", dev_error5000OhmAI1);
            // The looser limit of 50 counts is 5 Ohm either side, against 2 Ohm for AI1 above.
            if ((mistake5000OhmAI1 < 50) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI2 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI1.ToString() + "\tDevi. range: " + devision_error5000OhmAI1 + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI2 (1000 Ohm)\t\tdev: " + devision_error5000OhmAI1 + " Ohm\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI2 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI1.ToString() + "\tDevi. range: " + devision_error5000OhmAI1 + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI2 (1000 Ohm)\t\tdev: " + devision_error5000OhmAI1 + " Ohm\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI2 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI1.ToString() + "\tDevi. range: " + devision_error5000OhmAI1 + " Ohm");
            }
            ModbusReadFunction(1, 40);
            double mistake5000OhmAI2 = Math.Abs(values[0] - 9959);
            double dev_error5000OhmAI2 = values[0] - 9959;
            dev_error5000OhmAI2 = dev_error5000OhmAI2 / 10;
            string devision_error5000OhmAI2 = string.Format("{0:F3}", dev_error5000OhmAI2);
            if ((mistake5000OhmAI2 < 50) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI3 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI2.ToString() + "\tDevi. range: " + devision_error5000OhmAI2 + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI3 (1000 Ohm)\t\tdev: " + devision_error5000OhmAI2 + " Ohm\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI3 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI2.ToString() + "\tDevi. range: " + devision_error5000OhmAI2 + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI3 (1000 Ohm)\t\tdev: " + devision_error5000OhmAI2 + " Ohm\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI3 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI2.ToString() + "\tDevi. range: " + devision_error5000OhmAI2 + " Ohm");
            }
            ModbusReadFunction(1, 41);
            double mistake5000OhmAI3 = Math.Abs(values[0] - 9950);
            double dev_error5000OhmAI3 = values[0] - 9950;
            dev_error5000OhmAI3 = dev_error5000OhmAI3 / 10;
            string devision_error5000OhmAI3 = string.Format("{0:F3}", dev_error5000OhmAI3);
            if ((mistake5000OhmAI3 < 50) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI4 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI3.ToString() + "\tDevi. range: " + devision_error5000OhmAI3 + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI4 (1000 Ohm)\t\tdev: " + devision_error5000OhmAI3 + " Ohm\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI4 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI3.ToString() + "\tDevi. range: " + devision_error5000OhmAI3 + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI4 (1000 Ohm)\t\tdev: " + devision_error5000OhmAI3 + " Ohm\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI4 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI3.ToString() + "\tDevi. range: " + devision_error5000OhmAI3 + " Ohm");
            }
            ModbusReadFunction(1, 42);
            double mistake5000OhmAI4 = Math.Abs(values[0] - 9966);
            double dev_error5000OhmAI4 = values[0] - 9966;
            dev_error5000OhmAI4 = dev_error5000OhmAI4 / 10;
            string devision_error5000OhmAI4 = string.Format("{0:F3}", dev_error5000OhmAI4);
            if ((mistake5000OhmAI4 < 50) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI5 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI4.ToString() + "\tDevi. range: " + devision_error5000OhmAI4 + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI5 (1000 Ohm)\t\tdev: " + devision_error5000OhmAI4 + " Ohm\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI5 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI4.ToString() + "\tDevi. range: " + devision_error5000OhmAI4 + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI5 (1000 Ohm)\t\tdev: " + devision_error5000OhmAI4 + " Ohm\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI5 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI4.ToString() + "\tDevi. range: " + devision_error5000OhmAI4 + " Ohm");
            }
            ModbusReadFunction(1, 43);
            double mistake5000OhmAI5 = Math.Abs(values[0] - 9929);
            double dev_error5000OhmAI5 = values[0] - 9929;
            dev_error5000OhmAI5 = dev_error5000OhmAI5 / 10;
            string devision_error5000OhmAI5 = string.Format("{0:F3}", dev_error5000OhmAI5);
            if ((mistake5000OhmAI5 < 50) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI6 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI5.ToString() + "\tDevi. range: " + devision_error5000OhmAI5 + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI6 (1000 Ohm)\t\tdev: " + devision_error5000OhmAI5 + " Ohm\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI6 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI5.ToString() + "\tDevi. range: " + devision_error5000OhmAI5 + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI6 (1000 Ohm)\t\tdev: " + devision_error5000OhmAI5 + " Ohm\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI6 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI5.ToString() + "\tDevi. range: " + devision_error5000OhmAI5 + " Ohm");
            }
            ModbusReadFunction(1, 44);
            double mistake5000OhmAI6 = Math.Abs(values[0] - 9961);
            double dev_error5000OhmAI6 = values[0] - 9961;
            dev_error5000OhmAI6 = dev_error5000OhmAI6 / 10;
            string devision_error5000OhmAI6 = string.Format("{0:F3}", dev_error5000OhmAI6);
            if ((mistake5000OhmAI6 < 50) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI7 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI6.ToString() + "\tDevi. range: " + devision_error5000OhmAI6 + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI7 (1000 Ohm)\t\tdev: " + devision_error5000OhmAI6 + " Ohm\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI7 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI6.ToString() + "\tDevi. range: " + devision_error5000OhmAI6 + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI7 (1000 Ohm)\t\tdev: " + devision_error5000OhmAI6 + " Ohm\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI7 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI6.ToString() + "\tDevi. range: " + devision_error5000OhmAI6 + " Ohm");
            }
            ModbusReadFunction(1, 45);
            double mistake5000OhmAI7 = Math.Abs(values[0] - 9937);
            double dev_error5000OhmAI7 = values[0] - 9937;
            dev_error5000OhmAI7 = dev_error5000OhmAI7 / 10;
            string devision_error5000OhmAI7 = string.Format("{0:F3}", dev_error5000OhmAI7);
            if ((mistake5000OhmAI7 < 50) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI8 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI7.ToString() + "\tDevi. range: " + devision_error5000OhmAI7 + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI8 (1000 Ohm)\t\tdev: " + devision_error5000OhmAI7 + " Ohm\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI8 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI7.ToString() + "\tDevi. range: " + devision_error5000OhmAI7 + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI8 (1000 Ohm)\t\tdev: " + devision_error5000OhmAI7 + " Ohm\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI8 (1000 Ohm)\tDev. pieces: " + mistake5000OhmAI7.ToString() + "\tDevi. range: " + devision_error5000OhmAI7 + " Ohm");
            }
        }
        /// <summary>
        /// Same sequence as Calibration1600OhmAI1 for the second bank: range registers 9 and 10,
        /// calibration command register 6, fixture patterns ending in 9 instead of A, and a check
        /// of AI9 on register 46 against 8005 counts within 20.
        /// </summary>
        private void Calibration1600OhmAI9(TreeNode node)
        {
            ModbusMaskWriteFunction(1, 9, 65535, 0x3333);
            ModbusMaskWriteFunction(1, 10, 65535, 0x3333);

            TbLog.AppendText(DateTime.Now.ToString() + ": MXIO AI9-AI16 range 0-1600 Ohm \r\n");
            // Patterns 0x049, 0x109 and 0x209 are the second-bank counterparts of 0x04A, 0x10A and
            // 0x20A and are logged as 0, 1600 and 800 Ohm.
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x049);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 0 Ohm \r\n");
            ModbusMaskWriteFunction(1, 6, 0x0080, 0x0080);
            ModbusMaskWriteFunction(1, 6, 0xF0, 0x0020);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating offset\r\n");
            Thread.Sleep(2000);
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x109);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 1600 Ohm \r\n");
            ModbusMaskWriteFunction(1, 6, 0x0080, 0x0080);
            ModbusMaskWriteFunction(1, 6, 0xF0, 0x0040);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating span\r\n");
            Thread.Sleep(2000);
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x209);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 800 Ohm \r\n");
            Thread.Sleep(4000);
            ModbusReadFunction(1, 46);
            // Example: 8015 gives mistake 10 and "1.000 Ohm", a pass.
            double mistake = Math.Abs(values[0] - 8005);
            double dev_error = values[0] - 8005;
            dev_error = dev_error / 10;
            string devision_error = string.Format("{0:F3}", dev_error);
            if ((mistake < 20) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI9 ( 800 Ohm)\tDev. pieces: " + mistake.ToString() + "\tDevi. range: " + devision_error + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI9 ( 800 Ohm)\t\tdev: " + devision_error + " Ohm\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI9 ( 800 Ohm)\tDev. pieces: " + mistake.ToString() + "\tDevi. range: " + devision_error + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI9 ( 800 Ohm)\t\tdev: " + devision_error + " Ohm\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI9 ( 800 Ohm)\tDev. pieces: " + mistake.ToString() + "\tDevi. range: " + devision_error + " Ohm");
            }
        }
        /// <summary>
        /// Same as Calibration5000OhmAI1 for the second bank, but only AI9 is checked, against
        /// 16005 counts within 20 on register 46.
        /// </summary>
        private void Calibration5000OhmAI9(TreeNode node)
        {
            ModbusMaskWriteFunction(1, 9, 65535, 0x5555);
            ModbusMaskWriteFunction(1, 10, 65535, 0x5555);

            TbLog.AppendText(DateTime.Now.ToString() + ": MXIO AI9-AI16 range 0-5000 Ohm \r\n");
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x049);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 0 Ohm \r\n");
            ModbusMaskWriteFunction(1, 6, 0x0080, 0x0080);
            ModbusMaskWriteFunction(1, 6, 0xF0, 0x0020);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating offset\r\n");
            Thread.Sleep(2000);
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x089);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 5000 Ohm \r\n");
            ModbusMaskWriteFunction(1, 6, 0x0080, 0x0080);
            ModbusMaskWriteFunction(1, 6, 0xF0, 0x0040);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating span\r\n");
            Thread.Sleep(2000);
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x109);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 1600 Ohm \r\n");
            Thread.Sleep(4000);
            ModbusReadFunction(1, 46);
            // Example: 16012 gives mistake 7 and "0.700 Ohm", a pass.
            double mistake = Math.Abs(values[0] - 16005);
            double dev_error = values[0] - 16005;
            dev_error = dev_error / 10;
            string devision_error = string.Format("{0:F3}", dev_error);
            if ((mistake < 20) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI9 (1600 Ohm)\tDev. pieces: " + mistake.ToString() + "\tDevi. range: " + devision_error + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI9 (1600 Ohm)\t\tdev: " + devision_error + " Ohm\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI9 (1600 Ohm)\tDev. pieces: " + mistake.ToString() + "\tDevi. range: " + devision_error + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI9 (1600 Ohm)\t\tdev: " + devision_error + " Ohm\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI9 (1600 Ohm)\tDev. pieces: " + mistake.ToString() + "\tDevi. range: " + devision_error + " Ohm");
            }
        }
        /// <summary>
        /// Calibrates AI9 to AI16 for range code 0x2222, logged as 0–10V, with the supply's channel
        /// 2 as the source. Offset is taken on the fixture's zero pattern, span with channel 2 at
        /// 10 V, and the check reads AI9 at 5 V, expecting 5000 counts within 20. Along the way it
        /// only logs a range register that reads back wrong, a clear "calibration allowed" bit, or
        /// register 1000 below 5. At the end the fixture pattern is cleared and channel 2 switched
        /// off.
        /// </summary>
        private void Calibration10VAI9(TreeNode node)
        {
            ModbusMaskWriteFunction(1, 9, 65535, 0x2222);
            ModbusMaskWriteFunction(1, 10, 65535, 0x2222);

            TbLog.AppendText(DateTime.Now.ToString() + ": MXIO AI9-AI16 range 0-10V \r\n");
            ModbusReadFunction(1, 9);
            // A range that did not take is logged but the calibration carries on.
            if (values[0] != 0x2222)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Range (0x2222) is not set!  |BAD| \r\n");
            }
            ModbusReadFunction(1, 10);
            if (values[0] != 0x2222)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Range (0x2222) is not set!  |BAD| \r\n");
            }
            // Register 1000 below 5 is logged as "RESET" with the value in seconds; it is a
            // diagnostic only and never ends the routine.
            ModbusReadFunction(1, 1000);
            if (values[0] < 5)
            {
                TbLog.AppendText(DateTime.Now.ToString() + "RESET - " + values[0].ToString() + " s\r\n");
            }
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x049);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 0 Ohm = 0V \r\n");
            // Here bit 0x80 is set and read back through register 6 before the offset command,
            // with a 2 s wait between; the resistance routines write both without a read-back.
            ModbusMaskWriteFunction(1, 6, 0x0080, 0x0080);
            ModbusReadFunction(1, 1000);
            if (values[0] < 5)
            {
                TbLog.AppendText(DateTime.Now.ToString() + "RESET - " + values[0].ToString() + " s\r\n");
            }
            ModbusReadFunction(1, 6);
            // Bit 0x0800 of register 6 is only logged; a clear bit does not stop the calibration.
            if ((values[0] & 0x0800) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Calibration allowed  |OK| \r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Calibration not allowed  |BAD| \r\n");
            }
            Thread.Sleep(2000);
            // Offset command, then 5 s for the board to finish it.
            ModbusMaskWriteFunction(1, 6, 0xF0, 0x0020);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating offset\r\n");
            Thread.Sleep(5000);
            // The fixture pattern is cleared and bit 0x01 of register 24 set before channel 2 is
            // configured.
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x000);
            Thread.Sleep(2000);
            ModbusMaskWriteFunction(2, 24, 0x01, 0x01);
            // Channel 2 is set up as channel 1 is in MinPowerTest: select, 1 A limit, voltage,
            // output on.
            RIGOLDP832A.writeLine(":INST CH2" + "\r\n");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":CURR 1" + "\r\n");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":VOLT 10" + "\r\n");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":OUTP CH2,ON" + "\r\n");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:CH2,10V,1A,ON\r\n");
            Thread.Sleep(2000);
            ModbusReadFunction(1, 1000);
            if (values[0] < 5)
            {
                TbLog.AppendText(DateTime.Now.ToString() + "RESET - " + values[0].ToString() + " s\r\n");
            }
            // Pattern 0x005 is the one logged as "Set 10V", applied after channel 2 reached 10 V.
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x005);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 10V \r\n");
            ModbusMaskWriteFunction(1, 6, 0x0080, 0x0080);
            ModbusReadFunction(1, 1000);
            if (values[0] < 5)
            {
                TbLog.AppendText(DateTime.Now.ToString() + "RESET - " + values[0].ToString() + " s\r\n");
            }
            ModbusReadFunction(1, 6);
            if ((values[0] & 0x0800) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Calibration allowed  |OK| \r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Calibration not allowed  |BAD| \r\n");
            }
            // Span command, then 3 s before the voltage is lowered.
            ModbusMaskWriteFunction(1, 6, 0xF0, 0x0040);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating span\r\n");
            Thread.Sleep(3000);
            ModbusReadFunction(1, 1000);
            if (values[0] < 5)
            {
                TbLog.AppendText(DateTime.Now.ToString() + "RESET - " + values[0].ToString() + " s\r\n");
            }
            RIGOLDP832A.writeLine(":INST CH2" + "\r\n");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":CURR 1" + "\r\n");
            Thread.Sleep(100);
            // Channel 2 drops to 5 V while its output stays on; the 4 s wait below lets the
            // reading settle before register 46 is read.
            RIGOLDP832A.writeLine(":VOLT 5" + "\r\n");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 5V \r\n");

            ModbusReadFunction(1, 9);
            if (values[0] != 0x2222)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Range (0x2222) is not set!  |BAD| \r\n");
            }
            ModbusReadFunction(1, 10);
            if (values[0] != 0x2222)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Range (0x2222) is not set!  |BAD| \r\n");
            }
            ModbusReadFunction(1, 1000);
            if (values[0] < 5)
            {
                TbLog.AppendText(DateTime.Now.ToString() + "RESET - " + values[0].ToString() + " s\r\n");
            }
            Thread.Sleep(4000);
            ModbusReadFunction(1, 46);
            double mistake = Math.Abs(values[0] - 5000);
            double dev_error = values[0] - 5000;
            // Dividing by 1000 reports the deviation in volts, one count being 1 mV. Example: 5012
            // gives mistake 12 and "0.012 V", a pass.
            dev_error = dev_error / 1000;
            string devision_error = string.Format("{0:F3}", dev_error);
            if ((mistake < 20) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI9 (10 V)\t\tDev. pieces: " + mistake.ToString() + "\tDevi. range: " + devision_error + " V\t|OK|\r\n");
                TbProtokol.AppendText("Test AI9 (10 V)\t\t\tdev: " + devision_error + " V\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI9 (10 V)\tDev. pieces: " + mistake.ToString() + "\tDevi. range: " + devision_error + " V\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI9 (10 V)\t\t\tdev: " + devision_error + " V\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI9 (10 V)\t\tDev. pieces: " + mistake.ToString() + "\tDevi. range: " + devision_error + " V");
            }
            // Leaves the fixture pattern cleared and channel 2 off, so the next step starts
            // without the voltage source.
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x000);
            RIGOLDP832A.writeLine(":OUTP CH2,OFF" + "\r\n");
            Thread.Sleep(100);
        }
        /// <summary>
        /// Calibrates AI9 to AI16 for range code 0x4444, logged as 0–20mA, following the offset and
        /// span pattern of the 10 V routine with the supply's channel 2 at 2.5 V for span and 1.25
        /// V for the check. AI9 is expected at 10000 counts on register 46, shown in mA by dividing
        /// by 1000, within a wider 25 counts. Range read-backs, the calibration-allowed bit and
        /// register 1000 are only logged.
        /// </summary>
        private void Calibration20mAAI9(TreeNode node)
        {
            // Short pauses around the range write give the board time to apply it before it is
            // read back.
            Thread.Sleep(500);
            ModbusMaskWriteFunction(1, 9, 65535, 0x4444);
            ModbusMaskWriteFunction(1, 10, 65535, 0x4444);
            Thread.Sleep(500);
            ModbusReadFunction(1, 1000);
            if (values[0] < 5)
            {
                TbLog.AppendText(DateTime.Now.ToString() + "RESET - " + values[0].ToString() + " s\r\n");
            }
            ModbusReadFunction(1, 9);
            if (values[0] != 0x4444)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Range (0x4444) is not set!  |BAD| \r\n");
            }
            ModbusReadFunction(1, 10);
            if (values[0] != 0x4444)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Range (0x4444) is not set!  |BAD| \r\n");
            }
            TbLog.AppendText(DateTime.Now.ToString() + ": MXIO AI9-AI16 range 0-20mA \r\n");
            // Pattern 0x049 is logged here as 0 mA; 3 s pass before the calibration bit is set.
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x049);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 0 Ohm = 0mA \r\n");
            Thread.Sleep(3000);
            ModbusMaskWriteFunction(1, 6, 0x0080, 0x0080);
            ModbusReadFunction(1, 1000);
            if (values[0] < 5)
            {
                TbLog.AppendText(DateTime.Now.ToString() + "RESET - " + values[0].ToString() + " s\r\n");
            }
            ModbusReadFunction(1, 6);
            if ((values[0] & 0x0800) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Calibration allowed  |OK| \r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Calibration not allowed  |BAD| \r\n");
            }
            Thread.Sleep(2000);
            ModbusMaskWriteFunction(1, 6, 0xF0, 0x0020);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating offset\r\n");
            Thread.Sleep(5000);
            ModbusReadFunction(1, 1000);
            if (values[0] < 5)
            {
                TbLog.AppendText(DateTime.Now.ToString() + "RESET - " + values[0].ToString() + " s\r\n");
            }
            // The fixture pattern is cleared before channel 2 is configured, as in the 10 V
            // routine.
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x000);
            RIGOLDP832A.writeLine(":INST CH2" + "\r\n");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":CURR 1" + "\r\n");
            Thread.Sleep(100);
            // Channel 2 at 2.5 V with pattern 0x005 is the span point; the output is switched on 1
            // s before the pattern is applied.
            RIGOLDP832A.writeLine(":VOLT 2.5" + "\r\n");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":OUTP CH2,ON" + "\r\n");
            Thread.Sleep(1000);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:CH2,2.5V,1A,ON\r\n");
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x005);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 2.5V \r\n");
            Thread.Sleep(2000);
            ModbusReadFunction(1, 1000);
            if (values[0] < 5)
            {
                TbLog.AppendText(DateTime.Now.ToString() + "RESET - " + values[0].ToString() + " s\r\n");
            }
            ModbusMaskWriteFunction(1, 6, 0x0080, 0x0080);
            ModbusReadFunction(1, 1000);
            if (values[0] < 5)
            {
                TbLog.AppendText(DateTime.Now.ToString() + "RESET - " + values[0].ToString() + " s\r\n");
            }
            ModbusReadFunction(1, 6);
            if ((values[0] & 0x0800) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Calibration allowed  |OK| \r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Calibration not allowed  |BAD| \r\n");
            }
            // Span command, then 4 s before the source is lowered.
            ModbusMaskWriteFunction(1, 6, 0xF0, 0x0040);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating span\r\n");
            Thread.Sleep(4000);
            RIGOLDP832A.writeLine(":INST CH2" + "\r\n");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":CURR 1" + "\r\n");
            Thread.Sleep(100);
            // For the check channel 2 drops to 1.25 V, half the span voltage, and AI9 is expected
            // at 10000 counts.
            RIGOLDP832A.writeLine(":VOLT 1.25" + "\r\n");
            Thread.Sleep(100);
            ModbusReadFunction(1, 1000);
            if (values[0] < 5)
            {
                TbLog.AppendText(DateTime.Now.ToString() + "RESET - " + values[0].ToString() + " s\r\n");
            }
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 1.25V \r\n");
            ModbusReadFunction(1, 9);
            if (values[0] != 0x4444)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Range (0x4444) is not set!  |BAD| \r\n");
            }
            ModbusReadFunction(1, 10);
            if (values[0] != 0x4444)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Range (0x4444) is not set!  |BAD| \r\n");
            }
            Thread.Sleep(4000);
            ModbusReadFunction(1, 46);
            // Example: 10024 gives mistake 24 and "0.024 mA", still a pass; 10025 fails.
            double mistake = Math.Abs(values[0] - 10000);
            double dev_error = values[0] - 10000;
            dev_error = dev_error / 1000;
            string devision_error = string.Format("{0:F3}", dev_error);
            if ((mistake < 25) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI9 (10 mA)\t\tDev. pieces: " + mistake.ToString() + "\tDevi. range: " + devision_error + " mA\t|OK|\r\n");
                TbProtokol.AppendText("Test AI9 (10 mA)\t\t\tdev: " + devision_error + " mA\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI9 (10 mA)\t\tDev. pieces: " + mistake.ToString() + "\tDevi. range: " + devision_error + " mA\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI9 (10 mA)\t\t\tdev: " + devision_error + " mA\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI9 (10 mA)\t\tDev. pieces: " + mistake.ToString() + "\tDevi. range: " + devision_error + " mA");
            }
            // The fixture pattern is cleared 1 s before channel 2 is turned off.
            ModbusMaskWriteFunction(2, 25, 0xFFF, 0x000);
            Thread.Sleep(1000);
            RIGOLDP832A.writeLine(":OUTP CH2,OFF" + "\r\n");

            ModbusReadFunction(1, 1000);
            if (values[0] < 5)
            {
                TbLog.AppendText(DateTime.Now.ToString() + "RESET - " + values[0].ToString() + " s\r\n");
            }
        }
        /// <summary>
        /// Checks AI10 to AI16 twice: first as voltage inputs fed by the fixture, then as
        /// resistance inputs against a fixture resistance. In the voltage part fixture registers 26
        /// to 32 get alternating 409 and 819 and board registers 47 to 53 must read 1000 or 2000
        /// counts (1 mV each) within 50. In the resistance part each channel has its own expected
        /// count near 9970, in tenths of an ohm, within 20. AI9 is not read here.
        /// </summary>
        private void TestAI(TreeNode node)
        {
            // Bit 0x04 of fixture register 24 is set here and cleared at the end of the voltage
            // part, before bit 0x08 is set for the resistance part.
            ModbusMaskWriteFunction(2, 24, 0x04, 0x04);
            TbLog.AppendText(DateTime.Now.ToString() + ": Connecting control voltage (AI9-AI16)\r\n");

            // Plain writes set the range registers outright instead of masking them as the
            // calibrations do.
            ModbusWriteFunction(1, 9, 0x2222);
            ModbusWriteFunction(1, 10, 0x2222);

            Thread.Sleep(4000);


            // The alternation of 409 and 819 over registers 26 to 32 matches the expected 1000 and
            // 2000 counts on AI10 to AI16.
            ModbusWriteFunction(2, 26, 409);
            ModbusWriteFunction(2, 27, 819);
            ModbusWriteFunction(2, 28, 409);
            ModbusWriteFunction(2, 29, 819);
            ModbusWriteFunction(2, 30, 409);
            ModbusWriteFunction(2, 31, 819);
            ModbusWriteFunction(2, 32, 409);
            Thread.Sleep(3000);

            ModbusReadFunction(1, 47);

            // Example: 1030 counts gives mistake 30 and "0.030 V", a pass.
            double mistakeAI10 = Math.Abs(values[0] - 1000);

            double dev_errorAI10 = values[0] - 1000;
            dev_errorAI10 = dev_errorAI10 / 1000;
            string devision_errorAI10 = string.Format("{0:F3}", dev_errorAI10);
            if ((mistakeAI10 < 50) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI10 (1 V)\t\tDev. pieces: " + mistakeAI10.ToString() + "\tDevi. range: " + devision_errorAI10 + " V\t|OK|\r\n");
                TbProtokol.AppendText("Test AI10 (1 V)\t\t\tdev: " + devision_errorAI10 + " V\t|OK|\r\n");
                // Only this first check can turn the node green; the later ones only turn it red.
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI10 (1 V)\tDev. pieces: " + mistakeAI10.ToString() + "\tDevi. range: " + devision_errorAI10 + " V\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI10 (1 V)\t\t\tdev: " + devision_errorAI10 + " V\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI10 (1 V)\t\tDev. pieces: " + mistakeAI10.ToString() + "\tDevi. range: " + devision_errorAI10 + " V");
            }

            ModbusReadFunction(1, 48);
            double mistakeAI11 = Math.Abs(values[0] - 2000);

            double dev_errorAI11 = values[0] - 2000;
            dev_errorAI11 = dev_errorAI11 / 1000;
            string devision_errorAI11 = string.Format("{0:F3}", dev_errorAI11);
            if ((mistakeAI11 < 50) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI11 (2 V)\t\tDev. pieces: " + mistakeAI11.ToString() + "\tDevi. range: " + devision_errorAI11 + " V\t|OK|\r\n");
                TbProtokol.AppendText("Test AI11 (2 V)\t\t\tdev: " + devision_errorAI11 + " V\t|OK|\r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI11 (2 V)\t\tDev. pieces: " + mistakeAI11.ToString() + "\tDevi. range: " + devision_errorAI11 + " V\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI11 (2 V)\t\t\tdev: " + devision_errorAI11 + " V\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI11 (2 V)\tDev. pieces: " + mistakeAI11.ToString() + "\tDevi. range: " + devision_errorAI11 + " V");
            }

            ModbusReadFunction(1, 49);
            double mistakeAI12 = Math.Abs(values[0] - 1000);

            double dev_errorAI12 = values[0] - 1000;
            dev_errorAI12 = dev_errorAI12 / 1000;
            string devision_errorAI12 = string.Format("{0:F3}", dev_errorAI12);
            if ((mistakeAI12 < 50) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI12 (1 V)\tDev. pieces: " + mistakeAI12.ToString() + "\tDevi. range: " + devision_errorAI12 + " V\t|OK|\r\n");
                TbProtokol.AppendText("Test AI12 (1 V)\t\t\tdev: " + devision_errorAI12 + " V\t|OK|\r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI12 (1 V)\tDev. pieces: " + mistakeAI12.ToString() + "\tDevi. range: " + devision_errorAI12 + " V\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI12 (1 V)\t\t\tdev: " + devision_errorAI12 + " V\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI12 (1 V)\tDev. pieces: " + mistakeAI12.ToString() + "\tDevi. range: " + devision_errorAI12 + " V");
            }

            ModbusReadFunction(1, 50);
            double mistakeAI13 = Math.Abs(values[0] - 2000);

            double dev_errorAI13 = values[0] - 2000;
            dev_errorAI13 = dev_errorAI13 / 1000;
            string devision_errorAI13 = string.Format("{0:F3}", dev_errorAI13);
            if ((mistakeAI13 < 50) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI13 (2 V)\tDev. pieces: " + mistakeAI13.ToString() + "\tDevi. range: " + devision_errorAI13 + " V\t|OK|\r\n");
                TbProtokol.AppendText("Test AI13 (2 V)\t\t\tdev: " + devision_errorAI13 + " V\t|OK|\r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI13 (2 V)\tDev. pieces: " + mistakeAI13.ToString() + "\tDevi. range: " + devision_errorAI13 + " V\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI13 (2 V)\t\t\tdev: " + devision_errorAI13 + " V\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI13 (2 V)\tDev. pieces: " + mistakeAI13.ToString() + "\tDevi. range: " + devision_errorAI13 + " V");
            }

            ModbusReadFunction(1, 51);
            double mistakeAI14 = Math.Abs(values[0] - 1000);

            double dev_errorAI14 = values[0] - 1000;
            dev_errorAI14 = dev_errorAI14 / 1000;
            string devision_errorAI14 = string.Format("{0:F3}", dev_errorAI14);
            if ((mistakeAI14 < 50) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI14 (1 V)\tDev. pieces: " + mistakeAI14.ToString() + "\tDevi. range: " + devision_errorAI14 + " V\t|OK|\r\n");
                TbProtokol.AppendText("Test AI14 (1 V)\t\t\tdev: " + devision_errorAI14 + " V\t|OK|\r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI14 (1 V)\tDev. pieces: " + mistakeAI14.ToString() + "\tDevi. range: " + devision_errorAI14 + " V\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI14 (1 V)\t\t\tdev: " + devision_errorAI14 + " V\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI14 (1 V)\tDev. pieces: " + mistakeAI14.ToString() + "\tDevi. range: " + devision_errorAI14 + " V");
            }

            ModbusReadFunction(1, 52);
            double mistakeAI15 = Math.Abs(values[0] - 2000);

            double dev_errorAI15 = values[0] - 2000;
            dev_errorAI15 = dev_errorAI15 / 1000;
            string devision_errorAI15 = string.Format("{0:F3}", dev_errorAI15);
            if ((mistakeAI15 < 50) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI15 (2 V)\tDev. pieces: " + mistakeAI15.ToString() + "\tDevi. range: " + devision_errorAI15 + " V\t|OK|\r\n");
                TbProtokol.AppendText("Test AI15 (2 V)\t\t\tdev: " + devision_errorAI15 + " V\t|OK|\r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI15 (2 V)\tDev. pieces: " + mistakeAI15.ToString() + "\tDevi. range: " + devision_errorAI15 + " V\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI15 (2 V)\t\t\tdev: " + devision_errorAI15 + " V\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI15 (2 V)\tDev. pieces: " + mistakeAI15.ToString() + "\tDevi. range: " + devision_errorAI15 + " V");
            }

            ModbusReadFunction(1, 53);
            double mistakeAI16 = Math.Abs(values[0] - 1000);

            double dev_errorAI16 = values[0] - 1000;
            dev_errorAI16 = dev_errorAI16 / 1000;
            string devision_errorAI16 = string.Format("{0:F3}", dev_errorAI16);
            if ((mistakeAI16 < 50) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI16 (1 V)\tDev. pieces: " + mistakeAI16.ToString() + "\tDevi. range: " + devision_errorAI16 + " V\t|OK|\r\n");
                TbProtokol.AppendText("Test AI16 (1 V)\t\t\tdev: " + devision_errorAI16 + " V\t|OK|\r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI16 (1 V)\tDev. pieces: " + mistakeAI16.ToString() + "\tDevi. range: " + devision_errorAI16 + " V\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI16 (1 V)\t\t\tdev: " + devision_errorAI16 + " V\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI16 (1 V)\tDev. pieces: " + mistakeAI16.ToString() + "\tDevi. range: " + devision_errorAI16 + " V");
            }


            // The fixture's output registers are zeroed before its source is disconnected.
            ModbusWriteFunction(2, 26, 0);
            ModbusWriteFunction(2, 27, 0);
            ModbusWriteFunction(2, 28, 0);
            ModbusWriteFunction(2, 29, 0);
            ModbusWriteFunction(2, 30, 0);
            ModbusWriteFunction(2, 31, 0);
            ModbusWriteFunction(2, 32, 0);
            ModbusMaskWriteFunction(2, 24, 0x04, 0x0);
            TbLog.AppendText(DateTime.Now.ToString() + ": Disconnecting control voltage (AI9-AI16)\r\n");
            Thread.Sleep(500);


            ModbusMaskWriteFunction(2, 24, 0x08, 0x08);
            TbLog.AppendText(DateTime.Now.ToString() + ": Connecting control resistance (AI9-AI16)\r\n");
            // Range code 0x3333, logged as 0–1600 Ohm in the calibration, is written outright; 4 s
            // let the inputs settle after the switch.
            ModbusWriteFunction(1, 9, 0x3333);
            ModbusWriteFunction(1, 10, 0x3333);
            Thread.Sleep(4000);


            ModbusReadFunction(1, 47);

            // Example: 9990 against 9975 gives mistake 15 and "1.500 Ohm", a pass.
            double mistakeAI10Ohm = Math.Abs(values[0] - 9975);

            double dev_errorAI10Ohm = values[0] - 9975;
            dev_errorAI10Ohm = dev_errorAI10Ohm / 10;
            string devision_errorAI10Ohm = string.Format("{0:F3}", dev_errorAI10Ohm);
            if ((mistakeAI10Ohm < 20) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI10 (1000 Ohm)\tDev. pieces: " + mistakeAI10Ohm.ToString() + "\tDevi. range: " + devision_errorAI10Ohm + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI10 (1000 Ohm)\t\tdev: " + devision_errorAI10Ohm + " Ohm\t|OK|\r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI10 (1000 Ohm)\tDev. pieces: " + mistakeAI10Ohm.ToString() + "\tDevi. range: " + devision_errorAI10Ohm + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI10 (1000 Ohm)\t\tdev: " + devision_errorAI10Ohm + " Ohm\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI10 (1000 Ohm)\tDev. pieces: " + mistakeAI10Ohm.ToString() + "\tDevi. range: " + devision_errorAI10Ohm + " Ohm");
            }

            ModbusReadFunction(1, 48);
            double mistakeAI11Ohm = Math.Abs(values[0] - 9975);

            double dev_errorAI11Ohm = values[0] - 9975;
            dev_errorAI11Ohm = dev_errorAI11Ohm / 10;
            string devision_errorAI11Ohm = string.Format("{0:F3}", dev_errorAI11Ohm);
            if ((mistakeAI11Ohm < 20) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI11 (1000 Ohm)\tDev. pieces: " + mistakeAI11Ohm.ToString() + "\tDevi. range: " + devision_errorAI11Ohm + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI11 (1000 Ohm)\t\tdev: " + devision_errorAI11Ohm + " Ohm\t|OK|\r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI11 (1000 Ohm)\tDev. pieces: " + mistakeAI11Ohm.ToString() + "\tDevi. range: " + devision_errorAI11Ohm + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI11 (1000 Ohm)\t\tdev: " + devision_errorAI11Ohm + " Ohm\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI11 (1000 Ohm)\tDev. pieces: " + mistakeAI11Ohm.ToString() + "\tDevi. range: " + devision_errorAI11Ohm + " Ohm");
            }

            ModbusReadFunction(1, 49);
            double mistakeAI12Ohm = Math.Abs(values[0] - 9973);

            double dev_errorAI12Ohm = values[0] - 9973;
            dev_errorAI12Ohm = dev_errorAI12Ohm / 10;
            string devision_errorAI12Ohm = string.Format("{0:F3}", dev_errorAI12Ohm);
            if ((mistakeAI12Ohm < 20) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI12 (1000 Ohm)\tDev. pieces: " + mistakeAI12Ohm.ToString() + "\tDevi. range: " + devision_errorAI12Ohm + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI12 (1000 Ohm)\t\tdev: " + devision_errorAI12Ohm + " Ohm\t|OK|\r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI12 (1000 Ohm)\tDev. pieces: " + mistakeAI12Ohm.ToString() + "\tDevi. range: " + devision_errorAI12Ohm + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI12 (1000 Ohm)\t\tdev: " + devision_errorAI12Ohm + " Ohm\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI12 (1000 Ohm)\tDev. pieces: " + mistakeAI12Ohm.ToString() + "\tDevi. range: " + devision_errorAI12Ohm + " Ohm");
            }

            ModbusReadFunction(1, 50);
            double mistakeAI13Ohm = Math.Abs(values[0] - 9976);

            double dev_errorAI13Ohm = values[0] - 9976;
            dev_errorAI13Ohm = dev_errorAI13Ohm / 10;
            string devision_errorAI13Ohm = string.Format("{0:F3}", dev_errorAI13Ohm);
            if ((mistakeAI13Ohm < 20) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI13 (1000 Ohm)\tDev. pieces: " + mistakeAI13Ohm.ToString() + "\tDevi. range: " + devision_errorAI13Ohm + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI13 (1000 Ohm)\t\tdev: " + devision_errorAI13Ohm + " Ohm\t|OK|\r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI13 (1000 Ohm)\tDev. pieces: " + mistakeAI13Ohm.ToString() + "\tDevi. range: " + devision_errorAI13Ohm + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI13 (1000 Ohm)\t\tdev: " + devision_errorAI13Ohm + " Ohm\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI13 (1000 Ohm)\tDev. pieces: " + mistakeAI13Ohm.ToString() + "\tDevi. range: " + devision_errorAI13Ohm + " Ohm");
            }

            ModbusReadFunction(1, 51);
            double mistakeAI14Ohm = Math.Abs(values[0] - 9972);

            double dev_errorAI14Ohm = values[0] - 9972;
            dev_errorAI14Ohm = dev_errorAI14Ohm / 10;
            string devision_errorAI14Ohm = string.Format("{0:F3}", dev_errorAI14Ohm);
            if ((mistakeAI14Ohm < 20) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI14 (1000 Ohm)\tDev. pieces: " + mistakeAI14Ohm.ToString() + "\tDevi. range: " + devision_errorAI14Ohm + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI14 (1000 Ohm)\t\tdev: " + devision_errorAI14Ohm + " Ohm\t|OK|\r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI14 (1000 Ohm)\tDev. pieces: " + mistakeAI14Ohm.ToString() + "\tDevi. range: " + devision_errorAI14Ohm + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI14 (1000 Ohm)\t\tdev: " + devision_errorAI14Ohm + " Ohm\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI14 (1000 Ohm)\tDev. pieces: " + mistakeAI14Ohm.ToString() + "\tDevi. range: " + devision_errorAI14Ohm + " Ohm");
            }

            ModbusReadFunction(1, 52);
            double mistakeAI15Ohm = Math.Abs(values[0] - 9967);

            double dev_errorAI15Ohm = values[0] - 9967;
            dev_errorAI15Ohm = dev_errorAI15Ohm / 10;
            string devision_errorAI15Ohm = string.Format("{0:F3}", dev_errorAI15Ohm);
            if ((mistakeAI15Ohm < 20) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI15 (1000 Ohm)\tDev. pieces: " + mistakeAI15Ohm.ToString() + "\tDevi. range: " + devision_errorAI15Ohm + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI15 (1000 Ohm)\t\tdev: " + devision_errorAI15Ohm + " Ohm\t|OK|\r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI15 (1000 Ohm)\tDev. pieces: " + mistakeAI15Ohm.ToString() + "\tDevi. range: " + devision_errorAI15Ohm + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI15 (1000 Ohm)\t\tdev: " + devision_errorAI15Ohm + " Ohm\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI15 (1000 Ohm)\tDev. pieces: " + mistakeAI15Ohm.ToString() + "\tDevi. range: " + devision_errorAI15Ohm + " Ohm");
            }

            ModbusReadFunction(1, 53);
            double mistakeAI16Ohm = Math.Abs(values[0] - 9965);

            double dev_errorAI16Ohm = values[0] - 9965;
            dev_errorAI16Ohm = dev_errorAI16Ohm / 10;
            string devision_errorAI16Ohm = string.Format("{0:F3}", dev_errorAI16Ohm);
            if ((mistakeAI16Ohm < 20) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI16 (1000 Ohm)\tDev. pieces: " + mistakeAI16Ohm.ToString() + "\tDevi. range: " + devision_errorAI16Ohm + " Ohm\t|OK|\r\n");
                TbProtokol.AppendText("Test AI16 (1000 Ohm)\t\tdev: " + devision_errorAI16Ohm + " Ohm\t|OK|\r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test AI16 (1000 Ohm)\tDev. pieces: " + mistakeAI16Ohm.ToString() + "\tDevi. range: " + devision_errorAI16Ohm + " Ohm\t|BAD|\r\n");
                TbProtokol.AppendText("Test AI16 (1000 Ohm)\t\tdev: " + devision_errorAI16Ohm + " Ohm\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("Test AI16 (1000 Ohm)\tDev. pieces: " + mistakeAI16Ohm.ToString() + "\tDevi. range: " + devision_errorAI16Ohm + " Ohm");
            }


            // Clearing bit 0x08 disconnects the resistance, with 500 ms before the next step.
            ModbusMaskWriteFunction(2, 24, 0x08, 0x00);
            TbLog.AppendText(DateTime.Now.ToString() + ": Disconnecting control resistance (AI9-AI16)\r\n");
            Thread.Sleep(500);
        }
        /// <summary>
        /// Tests all 32 digital inputs with the fixture driving them in two complementary patterns.
        /// With bits 0x30 of fixture register 25 set to 0x20, board registers 36 (DI1–16) and 37
        /// (DI17–32) must show odd-numbered inputs on and even ones off; with 0x10 the expectation
        /// is reversed. Each input is checked in both states, so one stuck on or off fails one of
        /// the passes. The node starts green and can only turn red.
        /// </summary>
        private void TestDI(TreeNode node)
        {
            node.BackColor = Color.LightGreen;
            // Mask 0x30 covers bits 4 and 5; 0x20 sets bit 5 and clears bit 4, leaving the rest of
            // register 25 alone. Three seconds let the inputs settle.
            ModbusMaskWriteFunction(2, 25, 0x30, 0x20);
            Thread.Sleep(3000);
            ModbusReadFunction(1, 36);


            // Bit n−1 of register 36 is DIn: 0x0001 is DI1 and 0x8000 is DI16; in this pass odd
            // inputs must be set.
            if ((values[0] & 0x0001) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI1 \t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI1 \t\t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI1 \t\t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI1 \t\t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 1 - BAD"); }


            // Even inputs must read 0 in this pass; bit 0x0002 is DI2.
            if ((values[0] & 0x0002) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI2 \t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI2 \t\t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI2 \t\t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI2 \t\t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 2 - BAD"); }


            if ((values[0] & 0x0004) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI3 \t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI3 \t\t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI3 \t\t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI3 \t\t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 3 - BAD"); }


            if ((values[0] & 0x0008) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI4 \t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI4 \t\t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI4 \t\t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI4 \t\t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 4 - BAD"); }


            if ((values[0] & 0x0010) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI5 \t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI5 \t\t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI5 \t\t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI5 \t\t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 5 - BAD"); }


            if ((values[0] & 0x0020) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI6 \t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI6 \t\t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI6 \t\t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI6 \t\t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 6 - BAD"); }


            if ((values[0] & 0x0040) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI7 \t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI7 \t\t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI7 \t\t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI7 \t\t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 7 - BAD"); }


            if ((values[0] & 0x0080) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI8 \t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI8 \t\t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI8 \t\t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI8 \t\t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 8 - BAD"); }


            if ((values[0] & 0x0100) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI9 \t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI9 \t\t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI9 \t\t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI9 \t\t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 9 - BAD"); }


            if ((values[0] & 0x0200) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI10 \t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI10 \t\t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI10 \t\t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI10 \t\t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 10 - BAD"); }

            if ((values[0] & 0x0400) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI11 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI11 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI11 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI11 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 11 - BAD"); }


            if ((values[0] & 0x0800) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI12 \t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI12 \t\t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI12 \t\t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI12 \t\t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 12 - BAD"); }


            if ((values[0] & 0x1000) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI13 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI13 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI13 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI13 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 13 - BAD"); }


            if ((values[0] & 0x2000) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI14 \t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI14 \t\t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI14 \t\t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI14 \t\t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 14 - BAD"); }


            if ((values[0] & 0x4000) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI15 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI15 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI15 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI15 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 15 - BAD"); }


            if ((values[0] & 0x8000) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI16 \t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI16 \t\t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI16 \t\t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI16 \t\t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 16 - BAD"); }

            // Register 37 carries DI17 to DI32 in the same bit order, 0x0001 being DI17.
            ModbusReadFunction(1, 37);

            if ((values[0] & 0x0001) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI17 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI17 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI17 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI17 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 17 - BAD"); }


            if ((values[0] & 0x0002) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI18 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI18 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI18 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI18 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 18 - BAD"); }


            if ((values[0] & 0x0004) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI19 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI19 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI19 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI19 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 19 - BAD"); }


            if ((values[0] & 0x0008) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI20 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI20 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI20 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI20 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 20 - BAD"); }


            if ((values[0] & 0x0010) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI21 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI21 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI21 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI21 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 21 - BAD"); }


            if ((values[0] & 0x0020) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI22 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI22 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI22 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI22 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 22 - BAD"); }


            if ((values[0] & 0x0040) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI23 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI23 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI23 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI23 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 23 - BAD"); }


            if ((values[0] & 0x0080) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI24 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI24 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI24 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI24 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 24 - BAD"); }


            if ((values[0] & 0x0100) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI25 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI25 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI25 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI25 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 25 - BAD"); }


            if ((values[0] & 0x0200) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI26 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI26 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI26 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI26 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 26 - BAD"); }


            if ((values[0] & 0x0400) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI27 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI27 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI27 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI27 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 27 - BAD"); }


            if ((values[0] & 0x0800) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI28 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI28 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI28 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI28 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 28 - BAD"); }


            if ((values[0] & 0x1000) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI29 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI29 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI29 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI29 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 29 - BAD"); }


            if ((values[0] & 0x2000) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI30 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI30 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI30 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI30 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 30 - BAD"); }


            if ((values[0] & 0x4000) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI31 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI31 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI31 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI31 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 31 - BAD"); }


            if ((values[0] & 0x8000) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI32 \t\t|OK|\r\n"); TbProtokol.AppendText("Test DI32 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI32 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI32 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 32 - BAD"); }





            // Second pass: bit 4 set and bit 5 cleared, so every expectation flips.
            ModbusMaskWriteFunction(2, 25, 0x30, 0x10);
            Thread.Sleep(3000);
            ModbusReadFunction(1, 36);


            // Odd inputs must now read 0 and even ones 1.
            if ((values[0] & 0x0001) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI1 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI1 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI1 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI1 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 1 - BAD"); }


            if ((values[0] & 0x0002) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI2 \t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI2 \t\t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI2 \t\t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI2 \t\t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 2 - BAD"); }


            if ((values[0] & 0x0004) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI3 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI3 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI3 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI3 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 3 - BAD"); }


            if ((values[0] & 0x0008) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI4 \t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI4 \t\t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI4 \t\t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI4 \t\t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 4 - BAD"); }

            if ((values[0] & 0x0010) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI5 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI5 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI5 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI5 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 5 - BAD"); }


            if ((values[0] & 0x0020) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI6 \t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI6 \t\t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI6 \t\t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI6 \t\t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 6 - BAD"); }


            if ((values[0] & 0x0040) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI7 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI7 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI7 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI7 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 7 - BAD"); }


            if ((values[0] & 0x0080) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI8 \t\t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI8 \t\t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI8 \t\t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI8 \t\t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 8 - BAD"); }


            if ((values[0] & 0x0100) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI9 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI9 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI9 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI9 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 9 - BAD"); }


            if ((values[0] & 0x0200) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI10 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI10 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI10 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI10 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 10 - BAD"); }


            if ((values[0] & 0x0400) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI11 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI11 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI11 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI11 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 11 - BAD"); }


            if ((values[0] & 0x0800) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI12 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI12 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI12 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI12 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 12 - BAD"); }


            if ((values[0] & 0x1000) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI13 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI13 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI13 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI13 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 13 - BAD"); }


            if ((values[0] & 0x2000) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI14 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI14 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI14 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI14 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 14 - BAD"); }


            if ((values[0] & 0x4000) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI15 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI15 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI15 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI15 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 15 - BAD"); }


            if ((values[0] & 0x8000) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI16 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI16 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI16 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI16 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 16 - BAD"); }

            ModbusReadFunction(1, 37);

            if ((values[0] & 0x0001) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI17 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI17 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI17 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI17 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 17 - BAD"); }


            if ((values[0] & 0x0002) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI18 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI18 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI18 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI18 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 18 - BAD"); }


            if ((values[0] & 0x0004) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI19 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI19 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI19 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI19 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 19 - BAD"); }


            if ((values[0] & 0x0008) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI20 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI20 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI20 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI20 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 20 - BAD"); }


            if ((values[0] & 0x0010) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI21 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI21 \t\t\t\t\t|OK|\r\n");

            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI21 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI21 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 21 - BAD"); }


            if ((values[0] & 0x0020) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI22 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI22 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI22 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI22 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 22 - BAD"); }


            if ((values[0] & 0x0040) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI23 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI23 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI23 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI23 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 23 - BAD"); }


            if ((values[0] & 0x0080) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI24 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI24 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI24 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI24 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 24 - BAD"); }


            if ((values[0] & 0x0100) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI25 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI25 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI25 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI25 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 25 - BAD"); }


            if ((values[0] & 0x0200) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI26 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI26 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI26 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI26 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 26 - BAD"); }


            if ((values[0] & 0x0400) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI27 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI27 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI27 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI27 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 27 - BAD"); }


            if ((values[0] & 0x0800) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI28 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI28 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI28 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI28 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 28 - BAD"); }


            if ((values[0] & 0x1000) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI29 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI29 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI29 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI29 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 29 - BAD"); }


            if ((values[0] & 0x2000) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI30 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI30 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI30 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI30 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 30 - BAD"); }


            if ((values[0] & 0x4000) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI31 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI31 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI31 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI31 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 31 - BAD"); }


            if ((values[0] & 0x8000) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI32 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DI32 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI32 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DI32 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST DI 32 - BAD"); }


            // Clears both pattern bits so the fixture stops driving the inputs.
            ModbusMaskWriteFunction(2, 25, 0x30, 0x0);

        }
        /// <summary>
        /// Tests the board's 32 digital outputs by reading them back through the fixture's inputs.
        /// Board registers 24 and 25 are first set to 0x5555, and fixture registers 36 and 37 must
        /// show the same bits, logged as DO1, DO3 and so on; then 0xAAAA is checked against the
        /// even-numbered outputs. In each pass only the outputs expected on are checked.
        /// </summary>
        private void TestDO(TreeNode node)
        {
            // Mask 65535 writes 0x5555 outright to both output registers.
            ModbusMaskWriteFunction(1, 24, 65535, 0x5555);
            ModbusMaskWriteFunction(1, 25, 65535, 0x5555);
            Thread.Sleep(3000);
            // The fixture at address 2 is read here, not the board; in register 36 bit 0x0001 is
            // DO1 and 0x4000 is DO15.
            ModbusReadFunction(2, 36);


            if ((values[0] & 0x0001) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO1 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO1 \t\t\t\t\t|OK|\r\n");
                // The node goes green on the first OK and only red afterwards.
                node.BackColor = Color.LightGreen;
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO1 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO1 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 1 - BAD"); }


            if ((values[0] & 0x0004) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO3 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO3 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO3 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO3 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 3 - BAD"); }


            if ((values[0] & 0x0010) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO5 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO5 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO5 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO5 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 5 - BAD"); }


            if ((values[0] & 0x0040) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO7 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO7 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO7 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO7 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 7 - BAD"); }


            if ((values[0] & 0x0100) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO9 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO9 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO9 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO9 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 9 - BAD"); }

            if ((values[0] & 0x0400) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO11 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO11 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO11 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO11 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 11 - BAD"); }


            if ((values[0] & 0x1000) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO13 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO13 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO13 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO13 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 13 - BAD"); }


            if ((values[0] & 0x4000) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO15 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO15 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO15 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO15 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 15 - BAD"); }

            // Fixture register 37 reflects DO17 to DO32 in the same bit order.
            ModbusReadFunction(2, 37);

            if ((values[0] & 0x0001) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO17 \t\t|OK|\r\n"); TbProtokol.AppendText("Test DO17 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO17 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO17 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 17 - BAD"); }


            if ((values[0] & 0x0004) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO19 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO19 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO19 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO19 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 19 - BAD"); }


            if ((values[0] & 0x0010) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO21 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO21 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO21 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO21 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 21 - BAD"); }


            if ((values[0] & 0x0040) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO23 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO23 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO23 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO23 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 23 - BAD"); }


            if ((values[0] & 0x0100) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO25 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO25 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO25 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO25 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 25 - BAD"); }

            if ((values[0] & 0x0400) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO27 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO27 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO27 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO27 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 27 - BAD"); }


            if ((values[0] & 0x1000) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO29 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO29 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO29 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO29 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 29 - BAD"); }


            if ((values[0] & 0x4000) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO31 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO31 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO31 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO31 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 31 - BAD"); }


            // Writing 0xAAAA outright also clears the odd bits set in the first pass.
            ModbusMaskWriteFunction(1, 24, 65535, 0xAAAA);
            ModbusMaskWriteFunction(1, 25, 65535, 0xAAAA);
            Thread.Sleep(3000);
            ModbusReadFunction(2, 36);


            // Second pass checks the even bits: 0x0002 is DO2 and 0x8000 is DO16.
            if ((values[0] & 0x0002) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO2 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO2 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO2 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO2 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 2 - BAD"); }


            if ((values[0] & 0x0008) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO4 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO4 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO4 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO4 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 4 - BAD"); }


            if ((values[0] & 0x0020) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO6 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO6 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO6 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO6 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 6 - BAD"); }


            if ((values[0] & 0x0080) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO8 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO8 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO8 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO8 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 8 - BAD"); }


            if ((values[0] & 0x0200) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO10 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO10 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO10 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO10 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 10 - BAD"); }

            if ((values[0] & 0x0800) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO12 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO12 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO12 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO12 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 12 - BAD"); }


            if ((values[0] & 0x2000) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO14 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO14 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO14 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO14 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 14 - BAD"); }


            if ((values[0] & 0x8000) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO16 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO16 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO16 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO16 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 16 - BAD"); }

            ModbusReadFunction(2, 37);

            if ((values[0] & 0x0002) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO18 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO18 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO18 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO18 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 18 - BAD"); }


            if ((values[0] & 0x0008) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO20 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO20 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO20 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO20 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 20 - BAD"); }


            if ((values[0] & 0x0020) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO22 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO22 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO22 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO22 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 22 - BAD"); }


            if ((values[0] & 0x0080) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO24 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO24 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO24 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO24 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 24 - BAD"); }

            if ((values[0] & 0x0200) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO26 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO26 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO26 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO26 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 26 - BAD"); }

            if ((values[0] & 0x0800) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO28 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO28 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO28 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO28 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 28 - BAD"); }


            if ((values[0] & 0x2000) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO30 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO30 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO30 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO30 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 30 - BAD"); }


            if ((values[0] & 0x8000) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO32 \t\t|OK|\r\n");
                TbProtokol.AppendText("Test DO32 \t\t\t\t\t|OK|\r\n");
            }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO32 \t\t|BAD|\r\n"); TbProtokol.AppendText("Test DO32 \t\t\t\t\t|BAD|\r\n"); node.BackColor = Color.Red; ShowError("TEST D0 32 - BAD"); }
        }
        /// <summary>
        /// Sets the board's eight analog outputs, registers 26 to 33, alternately to 1636 and 2454
        /// and measures them on fixture inputs 46 to 53 switched to range code 0x2222. Each reading
        /// must lie within AO_mistake counts of 4000 or 6000, reported in volts by dividing by
        /// 1000.
        /// </summary>
        private void TestAO(TreeNode node)
        {
            ModbusWriteFunction(1, 26, 1636);
            ModbusWriteFunction(1, 27, 2454);
            ModbusWriteFunction(1, 28, 1636);
            ModbusWriteFunction(1, 29, 2454);
            ModbusWriteFunction(1, 30, 1636);
            ModbusWriteFunction(1, 31, 2454);
            ModbusWriteFunction(1, 32, 1636);
            ModbusWriteFunction(1, 33, 2454);

            // The fixture's input ranges are written outright; 3 s let outputs and inputs settle
            // before the first read.
            ModbusWriteFunction(2, 9, 0x2222);
            ModbusWriteFunction(2, 10, 0x2222);
            Thread.Sleep(3000);
            ModbusReadFunction(2, 46);

            // Example: 4100 gives mistake 100 and "0.100 V", a pass; 4150 fails because the
            // comparison is strict.
            double mistakeAO1 = Math.Abs(values[0] - 4000);

            double dev_errorAO1 = values[0] - 4000;
            dev_errorAO1 = dev_errorAO1 / 1000;
            string devision_errorAO1 = string.Format("{0:F3}", dev_errorAO1);
            if ((mistakeAO1 < AO_mistake) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": AO1 (4V)\tDev. pieces: " + mistakeAO1.ToString() + "\tDevi. range: " + devision_errorAO1 + " V\t|OK|\r\n");
                TbProtokol.AppendText("Test AO1 (4V)\t\t\tdev: " + devision_errorAO1 + " V\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": AO1 (4V)\tDev. pieces: " + mistakeAO1.ToString() + "\tDevi. range: " + devision_errorAO1 + " V\t|BAD|\r\n");
                TbProtokol.AppendText("Test AO1 (4V)\t\t\tdev: " + devision_errorAO1 + " V\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("AO1 (4V)\tDev. pieces: " + mistakeAO1.ToString() + "\tDevi. range: " + devision_errorAO1 + " V");
            }

            // Registers 46 to 53 follow the output order: odd-numbered outputs expect 4000 and
            // even-numbered 6000.
            ModbusReadFunction(2, 47);
            double mistakeAO2 = Math.Abs(values[0] - 6000);

            double dev_errorAO2 = values[0] - 6000;
            dev_errorAO2 = dev_errorAO2 / 1000;
            string devision_errorAO2 = string.Format("{0:F3}", dev_errorAO2);
            if ((mistakeAO2 < AO_mistake) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": AO2 (6V)\tDev. pieces: " + mistakeAO2.ToString() + "\tDevi. range: " + devision_errorAO2 + " V\t|OK|\r\n");
                TbProtokol.AppendText("Test AO2 (6V)\t\t\tdev: " + devision_errorAO2 + " V\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": AO2 (6V)\tDev. pieces: " + mistakeAO2.ToString() + "\tDevi. range: " + devision_errorAO2 + " V\t|BAD|\r\n");
                TbProtokol.AppendText("Test AO2 (6V)\t\t\tdev: " + devision_errorAO2 + " V\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("AO2 (6V)\tDev. pieces: " + mistakeAO2.ToString() + "\tDevi. range: " + devision_errorAO2 + " V");
            }

            ModbusReadFunction(2, 48);
            double mistakeAO3 = Math.Abs(values[0] - 4000);

            double dev_errorAO3 = values[0] - 4000;
            dev_errorAO3 = dev_errorAO3 / 1000;
            string devision_errorAO3 = string.Format("{0:F3}", dev_errorAO3);
            if ((mistakeAO3 < AO_mistake) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": AO3 (4V)\tDev. pieces: " + mistakeAO3.ToString() + "\tDevi. range: " + devision_errorAO3 + " V\t|OK|\r\n");
                TbProtokol.AppendText("Test AO3 (4V)\t\t\tdev: " + devision_errorAO3 + " V\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": AO3 (4V)\tDev. pieces: " + mistakeAO3.ToString() + "\tDevi. range: " + devision_errorAO3 + " V\t|BAD|\r\n");
                TbProtokol.AppendText("Test AO3 (4V)\t\t\tdev: " + devision_errorAO3 + " V\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("AO3 (4V)\tDev. pieces: " + mistakeAO3.ToString() + "\tDevi. range: " + devision_errorAO3 + " V");
            }

            ModbusReadFunction(2, 49);
            double mistakeAO4 = Math.Abs(values[0] - 6000);

            double dev_errorAO4 = values[0] - 6000;
            dev_errorAO4 = dev_errorAO4 / 1000;
            string devision_errorAO4 = string.Format("{0:F3}", dev_errorAO4);
            if ((mistakeAO4 < AO_mistake) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": AO4 (6V)\tDev. pieces: " + mistakeAO4.ToString() + "\tDevi. range: " + devision_errorAO4 + " V\t|OK|\r\n");
                TbProtokol.AppendText("Test AO4 (6V)\t\t\tdev: " + devision_errorAO4 + " V\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": AO4 (6V)\tDev. pieces: " + mistakeAO4.ToString() + "\tDevi. range: " + devision_errorAO4 + " V\t|BAD|\r\n");
                TbProtokol.AppendText("Test AO4 (6V)\t\t\tdev: " + devision_errorAO4 + " V\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("AO4 (6V)\tDev. pieces: " + mistakeAO4.ToString() + "\tDevi. range: " + devision_errorAO4 + " V");
            }


            ModbusReadFunction(2, 50);
            double mistakeAO5 = Math.Abs(values[0] - 4000);

            double dev_errorAO5 = values[0] - 4000;
            dev_errorAO5 = dev_errorAO5 / 1000;
            string devision_errorAO5 = string.Format("{0:F3}", dev_errorAO5);
            if ((mistakeAO5 < AO_mistake) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": AO5 (4V)\tDev. pieces: " + mistakeAO5.ToString() + "\tDevi. range: " + devision_errorAO5 + " V\t|OK|\r\n");
                TbProtokol.AppendText("Test AO5 (4V)\t\t\tdev: " + devision_errorAO5 + " V\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": AO5 (4V)\tDev. pieces: " + mistakeAO5.ToString() + "\tDevi. range: " + devision_errorAO5 + " V\t|BAD|\r\n");
                TbProtokol.AppendText("Test AO5 (4V)\t\t\tdev: " + devision_errorAO5 + " V\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("AO5 (4V)\tDev. pieces: " + mistakeAO5.ToString() + "\tDevi. range: " + devision_errorAO5 + " V");
            }

            ModbusReadFunction(2, 51);
            double mistakeAO6 = Math.Abs(values[0] - 6000);

            double dev_errorAO6 = values[0] - 6000;
            dev_errorAO6 = dev_errorAO6 / 1000;
            string devision_errorAO6 = string.Format("{0:F3}", dev_errorAO6);
            if ((mistakeAO6 < AO_mistake) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": AO6 (6V)\tDev. pieces: " + mistakeAO6.ToString() + "\tDevi. range: " + devision_errorAO6 + " V\t|OK|\r\n");
                TbProtokol.AppendText("Test AO6 (6V)\t\t\tdev: " + devision_errorAO6 + " V\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": AO6 (6V)\tDev. pieces: " + mistakeAO6.ToString() + "\tDevi. range: " + devision_errorAO6 + " V\t|BAD|\r\n");
                TbProtokol.AppendText("Test AO6 (6V)\t\t\tdev: " + devision_errorAO6 + " V\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("AO6 (6V)\tDev. pieces: " + mistakeAO6.ToString() + "\tDevi. range: " + devision_errorAO6 + " V");
            }

            ModbusReadFunction(2, 52);
            double mistakeAO7 = Math.Abs(values[0] - 4000);

            double dev_errorAO7 = values[0] - 4000;
            dev_errorAO7 = dev_errorAO7 / 1000;
            string devision_errorAO7 = string.Format("{0:F3}", dev_errorAO7);
            if ((mistakeAO7 < AO_mistake) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": AO7 (4V)\tDev. pieces: " + mistakeAO7.ToString() + "\tDevi. range: " + devision_errorAO7 + " V\t|OK|\r\n");
                TbProtokol.AppendText("Test AO7 (4V)\t\t\tdev: " + devision_errorAO7 + " V\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": AO7 (4V)\tDev. pieces: " + mistakeAO7.ToString() + "\tDevi. range: " + devision_errorAO7 + " V\t|BAD|\r\n");
                TbProtokol.AppendText("Test AO7 (4V)\t\t\tdev: " + devision_errorAO7 + " V\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("AO7 (4V)\tDev. pieces: " + mistakeAO7.ToString() + "\tDevi. range: " + devision_errorAO7 + " V");
            }

            ModbusReadFunction(2, 53);
            double mistakeAO8 = Math.Abs(values[0] - 6000);

            double dev_errorAO8 = values[0] - 6000;
            dev_errorAO8 = dev_errorAO8 / 1000;
            string devision_errorAO8 = string.Format("{0:F3}", dev_errorAO8);
            if ((mistakeAO8 < AO_mistake) && !MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": AO8 (6V)\tDev. pieces: " + mistakeAO8.ToString() + "\tDevi. range: " + devision_errorAO8 + " V\t|OK|\r\n");
                TbProtokol.AppendText("Test AO8 (6V)\t\t\tdev: " + devision_errorAO8 + " V\t|OK|\r\n");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": AO8 (6V)\tDev. pieces: " + mistakeAO8.ToString() + "\tDevi. range: " + devision_errorAO8 + " V\t|BAD|\r\n");
                TbProtokol.AppendText("Test AO8 (6V)\t\t\tdev: " + devision_errorAO8 + " V\t|BAD|\r\n");
                node.BackColor = Color.Red;
                ShowError("AO8 (6V)\tDev. pieces: " + mistakeAO8.ToString() + "\tDevi. range: " + devision_errorAO8 + " V");
            }
        }
        /// <summary>
        /// Gets the Modbus address assigned to this order item from the server and writes it into
        /// the board. A first field "false" keeps the default, with addressID "0" and DPSADDRESS
        /// "(1) default". Otherwise the second response line holds "id;value", and the value goes
        /// into the low byte of board register 4 after bit 0 of register 3 is set. Any exception,
        /// such as a missing line or non-numeric field, turns the node red through ShowError.
        /// </summary>
        private void SetAddress(TreeNode node)
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": Set address... \r\n");
            try
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=adresa&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // The first field of the first line decides which case applies.
                rozdelenaradka = datafromserver[0].Split(';');
                if (rozdelenaradka[0] == "false")
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Zůstává defaultní adresa.\r\n");
                    TbProtokol.AppendText(DateTime.Now.ToString() + " ADR: 1 (Zůstává defaultní adresa.)\r\n");
                    addressID = "0";
                    DPSADDRESS = "(1) default";
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    // The data sits on the second line, so a response with only one line throws
                    // here and lands in the catch.
                    rozdelenaradka = datafromserver[1].Split(';');
                    addressID = rozdelenaradka[0];
                    // Convert.ToInt16 accepts only -32768 to 32767 before the value is cast to
                    // ushort for the write.
                    int valueadress = Convert.ToInt16(rozdelenaradka[1]);
                    DPSADDRESS = valueadress.ToString();
                    ModbusMaskWriteFunction(1, 3, 1, 1);//povolení modbusu
                    ushort valueset = (ushort)(valueadress);
                    // The mask clears only the low byte and the whole value is then ORed in: 5
                    // written over 0x1203 gives 0x1205.
                    ModbusMaskWriteFunction(1, 4, 0xFF, valueset);//adresa
                    // The run-wide flag decides the outcome: when it is set, the server is told
                    // the address failed and its reply tells whether the address was queued for
                    // assignment again.
                    if (error)
                    {
                        datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=adresa_chyba&id_fronty_adres=" + addressID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                        // "false" means the server could not requeue the address; in both branches
                        // the operator is told and the node turns red.
                        if (datafromserver[0] == "false")
                        {
                            MessageBox.Show("Adresu nebylo možné nastavit!\r\nDošlo k nějaké chybě, nenašel jsem daný záznam ve frontě, nebo už bylo přiděleno výrobní číslo - v tom případě nejde adresu znovu zařadit k přidělení\r\nAdresa hodnota: " + valueadress.ToString() + "\r\nAdresa id: " + addressID);
                            node.BackColor = Color.Red;
                            TbLog.AppendText(DateTime.Now.ToString() + ": Nebyla nastavena adresa" + valueadress.ToString() + "\r\n");
                            TbProtokol.AppendText(DateTime.Now.ToString() + " ADR: Adresa nebyla nastavena! - CHYBA!\r\n");
                        }
                        else
                        {
                            MessageBox.Show("Adresu nebylo možné nastavit!\r\nAdresa byla znovu zařazena k přidělení\r\nAdresa hodnota: " + valueadress.ToString() + "\r\nAdresa id: " + addressID);
                            node.BackColor = Color.Red;
                            TbLog.AppendText(DateTime.Now.ToString() + ": Nebyla nastavena adresa" + valueadress.ToString() + "\r\n");
                            TbProtokol.AppendText(DateTime.Now.ToString() + " ADR: Adresa nebyla nastavena! - CHYBA!\r\n");
                        }
                    }
                    else
                    {
                        TbLog.AppendText(DateTime.Now.ToString() + ": Byla nastavena adresa" + valueadress.ToString() + "\r\n");
                        TbProtokol.AppendText(DateTime.Now.ToString() + " ADR: Byla nastavena adresa" + valueadress.ToString() + "\r\n");
                        node.BackColor = Color.LightGreen;
                    }
                }
            }
            catch
            {
                // Server, parsing and Modbus exceptions all end here with the same short message.
                node.BackColor = Color.Red;
                ShowError("Set address!");
            }

            treeView1.Refresh();
        }
        /// <summary>
        /// Writes the order item's parameter file into the board, one "register;value" line per
        /// register. A first line "false" means there is none. A failed write is logged and
        /// reported, but the loop goes on with the next line. Any exception, including a malformed
        /// line, ends the method through ShowError without the catch changing the node colour.
        /// </summary>
        private void SetRegisterList(TreeNode node)
        {
            ushort valueregister = 0;
            ushort valueregisterdata = 0;
            TbLog.AppendText(DateTime.Now.ToString() + ": Set parametr file... \r\n");
            try
            {
                // Response lines are used as they come, every one of them passed to the loop
                // below.
                datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=parametrizacni_soubor&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                if (datafromserver[0] == "false")
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Žádný parametrizační soubor.\r\n");
                    TbProtokol.AppendText(DateTime.Now.ToString() + " REG: Žádný parametrizační soubor.\r\n");
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    node.BackColor = Color.LightGreen;
                    for (ushort i = 0; i < datafromserver.Length; i++)
                    {
                        rozdelenaradka = datafromserver[i].Split(';');
                        // The server's register number is raised by one because
                        // ModbusWriteFunction subtracts one: "100;5" becomes register 101 here and
                        // protocol address 100 on the wire.
                        valueregister = Convert.ToUInt16(Convert.ToInt16(rozdelenaradka[0]) + 1);
                        valueregisterdata = Convert.ToUInt16(rozdelenaradka[1]);
                        ModbusWriteFunction(1, valueregister, valueregisterdata);
                        // A failed write turns the node red and goes to ShowError, which acts only
                        // on the run's first failure.
                        if (MODBUS.writeerror)
                        {
                            TbLog.AppendText(DateTime.Now.ToString() + ": Setting register: " + valueregister.ToString() + " : " + rozdelenaradka[1] + " (dec)" + " \t\t|BAD|\r\n");
                            TbProtokol.AppendText(DateTime.Now.ToString() + " REG: CHYBA " + valueregister.ToString() + " : " + rozdelenaradka[1] + " (dec)\r\n");
                            node.BackColor = Color.Red;
                            ShowError("Setting register: " + valueregister.ToString() + " : " + rozdelenaradka[1] + " (dec)" + "|BAD|\r\n");
                        }
                        else
                        {
                            TbLog.AppendText(DateTime.Now.ToString() + ": Setting register: " + valueregister.ToString() + " : " + rozdelenaradka[1] + " (dec)" + " \t\t|OK|\r\n");
                            TbProtokol.AppendText(DateTime.Now.ToString() + " REG: OK " + valueregister.ToString() + " : " + rozdelenaradka[1] + " (dec)\r\n");
                        }
                    }
                    // After the list, bit 0 of register 3 is set and the last register and value
                    // are written once more; the log then reports the EEPROM write.
                    ModbusMaskWriteFunction(1, 3, 1, 1);//povolení modbusu
                    ModbusWriteFunction(1, valueregister, valueregisterdata);
                    TbLog.AppendText(DateTime.Now.ToString() + ": Write to eeprom:  \t\t\t|OK|\r\n");
                    TbProtokol.AppendText(DateTime.Now.ToString() + " EEPROM: Zápis do eeprom - OK\r\n");
                }
            }
            catch
            {
                ShowError("Setting register!");
            }

            treeView1.Refresh();
        }
        /// <summary>
        /// Sends this run's protocol and log to the server under the scanned serial number together
        /// with the error flag, turns channel 1 off and releases the supply, then shows OK or ERROR
        /// on BtInfo. On success it pulses fixture register 33 twice. Finally it rebuilds
        /// TbProtokol with the two power lines on top; the copy already sent does not include them.
        /// </summary>
        private void EndTest()
        {
            try
            {
                // Sending happens before the supply is switched off and before the protocol is
                // reordered below.
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
                SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
                // Only channel 1 is switched off here; the calibrations turn channel 2 off
                // themselves.
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source OFF \r\n");
                Thread.Sleep(1000);
                // Requests local (front-panel) control of the supply after one second with the
                // output off.
                RIGOLDP832A.writeLine(":SYST:LOC\r\n");
                if (!error)
                {
                    BtInfo.BackColor = Color.Green;
                    BtInfo.Text = "OK";
                    BtInfo.Visible = true;
                    // Mask 0xFFFF writes the register outright: 0x0F00, 0, 0x0F00, 0 with 100 ms
                    // between, ending at 0.
                    ModbusMaskWriteFunction(2, 33, 0xFFFF, 0x0F00);//funkční test je OK
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 33, 0xFFFF, 0x0000);
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 33, 0xFFFF, 0x0F00);
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 33, 0xFFFF, 0x0000);
                }
                else
                {
                    // On failure fixture register 33 is left untouched.
                    BtInfo.BackColor = Color.Red;
                    BtInfo.Text = "ERROR";
                    BtInfo.Visible = true;
                }
                // Only a prompt; ReadEnd_Tick detects the actual removal.
                TbLog.AppendText(DateTime.Now.ToString() + ": Remove board... \r\n");
                // The power lines go first, each followed by a space and CRLF, then the original
                // text; a power test that did not run contributes an empty or earlier line.
                string orginalprotocol = TbProtokol.Text;
                TbProtokol.Text = MinPower + " \r\n";
                TbProtokol.AppendText(MaxPower + " \r\n");
                TbProtokol.AppendText(orginalprotocol);
            }
            catch (InvalidCastException)
            {
                // Either exception stops the rest of EndTest, but Test still goes on to the label
                // step and starts ReadEnd.
                MessageBox.Show("Resource selected must be a message-based session");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Přidělení FW do databáze + print štítek
        /// </summary>
        /// <param name="idvyrobku"></param>
        /// <param name="node"></param>
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            // Registers the programmed board on the server with its serial number, order item,
            // address id, fixture id, operator and uploaded firmware ids. uploadedFW's trailing
            // comma is dropped, so "12,15," is sent as "12,15" and an empty list as "".
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps="
                            + DPSmainserialnumber + "&id_polozky_objednavky="
                            + FormStart.polozkaobjednavkyID + "&id_adresace="
                            + addressID + "&id_fixtury="
                            + findsetting.FindValueOf("Kazeta") + "&id_zamestnance="
                            + FormStart.UzivatelID + "&id_firmwaru="
                            + (uploadedFW.Length > 0 ? uploadedFW.Remove(uploadedFW.Length - 1, 1) : ""), "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // Success only when the reply echoes "OK;" plus the serial number; anything else is
            // shown and written to the protocol without changing the node colour.
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                TbProtokol.AppendText(DateTime.Now.ToString() + " STA: Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n");
                // The default button is No, so Enter skips printing; Yes prints one label and
                // turns the node green, No leaves it light grey.
                DialogResult dialogResultahoj = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Chcete vytisknout označovací štítek?\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                if (dialogResultahoj == DialogResult.Yes)
                {
                    string log = "Otestovano na: " + FormStart.kazetaNAME;
                    string msg = "PN: " + FormStart.moduleID + " ADR: " + DPSADDRESS;
                    // FW may be null if no NEC upload ran yet; ?? turns that into an empty
                    // firmware name, and the known folder prefixes are stripped from a path.
                    string sw = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + (FW ?? "").Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
                    string operatorname = FormStart.uzivatelJmeno;
                    string jobnumber = DateTime.Now.ToString(); ;
                    string sn = DPSmainserialnumber;
                    string cislodesky = DPSmainserialnumber;
                    string protocol = "TESTED";
                    string numberoflabels = "1";
                    string printername = FormStart.printerNAME;
                    // Print takes ten strings in a fixed order, the last two being the label count
                    // and the printer name.
                    PrintLabelviamng print = new PrintLabelviamng();
                    print.Print(log, msg, sw, operatorname, jobnumber, sn, cislodesky, protocol, numberoflabels, printername);
                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    node.BackColor = Color.LightGray;
                }
            }
            else
            {
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0] + "\r\n");
            }
        }
        /// <summary>
        /// Handles the first failure of a run: it asks the operator what to do, writes the message
        /// to the protocol, unchecks every step node and sets error. Once error is set, later calls
        /// do nothing, so only the first failure is reported, printed or written to the protocol;
        /// later failures reach only TbLog and node colours.
        /// </summary>
        private void ShowError(string chyba)
        {
            if (!error)
            {
                // The dialog is modal, so the test sequence waits here until the operator picks a
                // button.
                FormWhatDoNext namestekShow = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                namestekShow.ShowDialog();
                // FormWhatDoNext reports the chosen button through FormStart.returnvalue: 1 prints
                // an error label, 4 opens the defect list, 2 and 3 do nothing here.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // Padding to 130 characters makes both Substring calls safe for short
                        // messages. Example: a 40-character message gains 90 spaces, Text2 is
                        // characters 0 to 59 and Text3 characters 60 to 129; anything beyond 130
                        // characters is not printed.
                        chyba = chyba.PadRight(130, ' ');
                        string Text1 = "ERROR: ";
                        string Text2 = chyba.Substring(0, 60);
                        string Text3 = chyba.Substring(60, 70);
                        string operatorname = FormStart.uzivatelJmeno;
                        string jobnumber = DateTime.Now.ToString(); ;
                        string legendtext1 = DPSmainserialnumber;
                        string legendtext2 = DPSmainserialnumber;
                        string protocol = "ERROR";
                        string numberoflabels = "1";
                        string printername = FormStart.printerNAME;
                        PrintLabelviamng print = new PrintLabelviamng();
                        print.Print(Text1, Text2, Text3, operatorname, jobnumber, legendtext1, legendtext2, protocol, numberoflabels, printername);
                        break;
                    case 2:
                        //nic se neprovede
                        break;
                    case 3:
                        break;
                    case 4:
                        // The defect list opens modally after the error dialog has closed.
                        AT.FormShowDefects showdef = new AT.FormShowDefects();
                        showdef.ShowDialog();
                        break;
                }
                // The protocol gets the padded message when button 1 was chosen, the original text
                // otherwise.
                TbProtokol.AppendText(DateTime.Now.ToString() + " ERROR: " + chyba + "\r\n");
                // Unchecking every node makes Test skip all later steps, including the label step.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }
        }

        /// <summary>
        /// Each run, including the first, starts through Start; ReadEnd_Tick calls it again for the
        /// next board.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
            Start();
        }

        /// <summary>
        /// Loads the firmware list for moduleid into FormStart.FW, one row per non-empty response
        /// line with four columns taken from its semicolon fields. The array is sized by counting
        /// non-empty lines first, so it has no blank rows. DPSname and DPSID come from the last
        /// non-empty line.
        /// </summary>
        private void FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The first response line is blanked so it is neither counted nor parsed.
            datafromserver[0] = "";
            int j = 0;
            // Example: a first line, two data lines and a trailing empty line give a 2×4 array.
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];
            foreach (string nahranost in datafromserver)
            {
                if (nahranost != "")
                {
                    // Fields 0, 2, 3 and 4 fill the four columns and fields 5 and 6 are read too,
                    // so each line needs at least seven fields or the indexing throws.
                    rozdelenaradka = nahranost.Split(';');
                    FormStart.FW[j, 0] = rozdelenaradka[4];//SN DPS (oznaceni DPS)
                    FormStart.FW[j, 1] = rozdelenaradka[3];//Name processor
                    FormStart.FW[j, 2] = rozdelenaradka[2].Replace("/", "\\");//path address firmwaru
                    FormStart.FW[j, 3] = rozdelenaradka[0];//id firmwaru
                    DPSname = rozdelenaradka[6];//DPS name
                    DPSID = rozdelenaradka[5];//DPS ID
                    j++;
                }
            }
        }
        /// <summary>
        /// Funkce přiřadí pro každý procesor samostatně FW
        /// </summary>
        /// <param name="oznaceniprocesoru">Oznaceni procesoru</param>
        /// <returns></returns>
        public int UploadSILAB(string oznaceniprocesoru)
        {
            // Allows three attempts in all: licznik counts 1, 2, 3 and an attempt is retried while
            // licznik is below pocetpokusu + 1. Each attempt looks up the newest firmware for the
            // part, copies it to a local temp folder and runs the command-line programmer. Exit
            // code 0 returns 1; a third nonzero code goes to ShowError with a table of code
            // meanings and returns 0.
            int pocetpokusu = 2;
            int licznik = 0;
            while (true)
            {
                licznik++;
                // A new SILAB object per attempt, so no lookup state carries over between
                // attempts.
                SILAB FindTheLastSILABSIN = new SILAB();
                FindTheLastSILABSIN.FoundFW(oznaceniprocesoru);
                // The third argument lets the copy overwrite a file left by an earlier attempt or
                // run.
                System.IO.File.Copy(FindTheLastSILABSIN.lastfirmware, "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(FindTheLastSILABSIN.lastfirmware), true);
                // The programmer gets the adapter id from the "SilabUSB" setting and the local
                // copy instead of the original path.
                FindTheLastSILABSIN.UploadCMD(findsetting.FindValueOf("SilabUSB"), "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(FindTheLastSILABSIN.lastfirmware));//nahrává se FW do procesoru
                if (FindTheLastSILABSIN.exitcode != 0)
                {
                    // Example with pocetpokusu 2: attempts 1 and 2 fail and continue, attempt 3
                    // fails and reports.
                    if (licznik < (pocetpokusu + 1))
                    {
                        continue;
                    }
                    ShowError("Chyba programování SILAB: " + FindTheLastSILABSIN.exitcode.ToString() +
                    "\r\n0\tNo Errors" +
                    "\r\n1\tFile name or path Error" +
                    "\r\n2\tCom Port Error" +
                    "\r\n3\tDownload Sequence Error" +
                    "\r\n4\tReset Sequence Error" +
                    "\r\n5\tDevice Erase Error" +
                    "\r\n6\tSet Run Mode Error" +
                    "\r\n7\tError Closing COM Port" +
                    "\r\n8\tInvalid command line options" +
                    "\r\n9\tInvalid Device Number Error (Multi Device only)" +
                    "\r\n10\tInvalid Instruction Register bit Error (Multi Device only)" +
                    "\r\n11 USB Debug Adapter DLL not found" +
                    "\r\n12\tUSB Debug Adapter Error" +
                    "\r\n13\tConnectUSB Command Failed" +
                    "\r\n14\tConnect comand failed" +
                    "\r\n15\tError SetJTAGDeviceAndConnect" +
                    "\r\n16\tError SetJTAGDeviceAndConnectUSB" +
                    "\r\n17\tError getting number of USB Debug adapter devices" +
                    "\r\n18\tUSB debug adapter out of range" +
                    "\r\n19 Error getting USB debug adapter device serial number" +
                    "\r\n20\tVerification error.");
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
        }
        /// <summary>
        /// Programs the part with the NEC tool and maps its exit code: 1 is success, 2 fails at
        /// once, and 0, 3 and any other code are retried up to three attempts in all, as in
        /// UploadSILAB. FW is set to the firmware used on every attempt, so CreateLabel sees the
        /// last one. Each outcome is logged, and a final failure goes to ShowError and returns 0.
        /// </summary>
        public int UploadNEC(string oznaceniprocesoru)
        {
            int pocetpokusu = 2;
            int licznik = 0;
            while (true)
            {
                licznik++;
                // The attempt number is logged, e.g. "NEC uploading...2#".
                TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading..." + licznik.ToString() + "#\r\n");
                NEC FindTheLastNECSIN = new NEC();
                FindTheLastNECSIN.FoundFW(oznaceniprocesoru);
                // Processor type and firmware path both come from the NEC object's own lookup for
                // this part.
                FindTheLastNECSIN.Upload(FindTheLastNECSIN.procesortype, FindTheLastNECSIN.lastfirmware);
                FW = FindTheLastNECSIN.lastfirmware;
                TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading exit code:" + FindTheLastNECSIN.exitcode.ToString() + "\r\n");
                switch (FindTheLastNECSIN.exitcode)
                {
                    case 0:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        //Upload Error
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error!\t\t\t|BAD|\r\n");
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Není připojen procesor!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": Možné příčiny: Neočištěné piny programovacího konektoru\r\n");
                        if (licznik < (pocetpokusu + 1))
                        {
                            continue;
                        }
                        ShowError("NEC uploading |BAD - Není připojen procesor!|");
                        return 0;
                    case 1:
                        treeView1.Nodes[0].BackColor = Color.LightGreen;
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading ended! - Modul naprogramován!\t\t\t|OK|\r\n");
                        return 1;

                    // Exit code 2 is not retried, unlike codes 0 and 3.
                    case 2:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        //Nebyl nalezen programovací software
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Nebyl nalezen programovací software!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error! - Nebyl nalezen programovací software! \t\t\t|BAD|\r\n");
                        ShowError("NEC uploading |BAD - Nebyl nalezen programovací software!|");
                        return 0;

                    case 3:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Chyba programátoru!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error! - Chyba programátoru! \t\t\t|BAD|\r\n");
                        if (licznik < (pocetpokusu + 1))
                        {
                            continue;
                        }
                        ShowError("NEC uploading error! - Chyba programátoru!");
                        return 0;
                    default:
                        treeView1.Nodes[0].BackColor = Color.Red;
                        //Chybný script pro upload, nenalezen utulity file
                        TbProtokol.AppendText(DateTime.Now.ToString() + " FW: Chyba scriptu!\r\n");
                        TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error! - Chyba scriptu! \t\t\t|BAD|\r\n");
                        if (licznik < (pocetpokusu + 1))
                        {
                            continue;
                        }
                        ShowError("NEC uploading error! - Chyba scriptu!");
                        return 0;
                }
            }
        }
        /// <summary>
        /// Starts polling for a board when Start left ReadStart off in manual-start mode; the log
        /// line shows the serial settings in use.
        /// </summary>
        private void BtStart_Click(object sender, EventArgs e)
        {
            ReadStart.Enabled = true;
            TbLog.AppendText(findsetting.FindValueOf("MasterCOM") + Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")).ToString() + " 8" + " None" + " One");
        }
        /// <summary>
        /// Writes one register with Modbus function 16. Register numbers in this class are
        /// one-based and converted here, so register 25 goes out as address 24. A failure is only
        /// logged; callers that care check MODBUS.writeerror themselves.
        /// </summary>
        private void ModbusWriteFunction(byte address, ushort register, ushort setvalue)
        {
            ushort[] data = new ushort[1];
            data[0] = setvalue;
            // Count 1 with a one-element array writes just this register.
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, data);
            if (MODBUS.writeerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " \r\n");
            }
        }
        /// <summary>
        /// Reads one holding register with Modbus function 3 into values, using the same one-based
        /// numbering; a failure is logged, and the checks test MODBUS.readerror alongside
        /// values[0].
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
        /// Reads length consecutive registers from the same one-based start into values.
        /// </summary>
        private void ModbusReadMultiFunction(byte address, ushort register, ushort length)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), length, ref values);
            if (MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS READ ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + " \r\n");
            }
        }
        /// <summary>
        /// Read-modify-write of one register: bits in mask are cleared and setvalue is ORed in,
        /// other bits keep what was read. Example: 0x8045 with mask 0x0FFF and value 0x10A becomes
        /// 0x810A. On a read error a partial mask returns without writing, since the merge would
        /// rest on a bad read; a full 65535 mask writes setvalue anyway, as nothing read survives.
        /// Errors on address 2 also go to ShowError.
        /// </summary>
        private void ModbusMaskWriteFunction(byte address, ushort register, ushort mask, ushort setvalue)
        {
            // The read fills the shared values array, which is then changed in place and written
            // back.
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);

            values[0] &= (ushort)~mask;
            // setvalue is not limited by mask, so any of its bits outside the mask are set as
            // well.
            values[0] |= (setvalue);
            if (MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " \r\n");
                if(address==2)
                    ShowError("Ovládací modul nekomunikuje. Zkontrolujte zda je testovací modul na adrese 1!");
                // With mask 65535 the write below still goes out, carrying exactly setvalue.
                if (mask != 65535) return;
            }
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            if (MODBUS.writeerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address.ToString() + " Register:" + register.ToString() + "Value:" + setvalue.ToString() + " \r\n");
                if(address==2)
                    ShowError("Ovládací modul nekomunikuje. Zkontrolujte zda je testovací modul na adrese 1!");
            }

        }
        /// <summary>
        /// Runs every 500 ms while waiting for a board. Fixture register 45 below 50 counts as a
        /// board being present; the timer is stopped before Test so no tick fires while Test pumps
        /// messages through DoEvents. A failed read only reports that the master module is not
        /// responding, and polling continues.
        /// </summary>
        private void ReadStart_Tick(object sender, EventArgs e)
        {
            ModbusReadFunction(2, 45);//kontrola přítomnosti testovanéh modulu
            if (!MODBUS.readerror)
            {
                if (values[0] < 50)//test na přítomnost desky (čekání na desku)
                {
                    ReadStart.Enabled = false;
                    TbLog.Clear();
                    TbLog.Refresh();
                    Test();
                }
                else
                {
                    TbLog.Clear();
                    TbLog.Refresh();
                    // Text is replaced rather than appended, so the log shows only the latest
                    // waiting reading.
                    TbLog.Text = DateTime.Now.ToString() + ": Waiting for MXIO Board... (" + values[0].ToString() + ") \r\n";
                }
            }
            else
            {
                TbLog.Text = DateTime.Now.ToString() + ": Master module not communicate! \r\n";
            }
        }
        /// <summary>
        /// Writes 0 outright to both fixture control registers 24 and 25.
        /// </summary>
        private void ReadSettings()
        {
            ModbusMaskWriteFunction(2, 24, 65535, 0);
            ModbusMaskWriteFunction(2, 25, 65535, 0);
        }
        /// <summary>
        /// Polls every 2 s after a run for the board's removal, taken as register 45 above 5. After
        /// a failed run the removal dialog comes first, with the timer stopped so no tick fires
        /// during it. Once removed, the operator chooses: 1 starts the next board through Start, 2
        /// and 3 close the form (2 after a good run also sets FormStart.work to "mechanical"), and
        /// 4 keeps the form open with both timers stopped.
        /// </summary>
        private void ReadEnd_Tick(object sender, EventArgs e)
        {
            if (error)
            {
                ReadEnd.Enabled = false;
                FormRemoveBadPCB remove = new FormRemoveBadPCB();
                remove.ShowDialog();
                // The timer restarts after the dialog; if the board is still present, later ticks
                // show the dialog again.
                ReadEnd.Enabled = true;
                ModbusReadFunction(2, 45);
                if (values[0] > 5)
                {
                    remove.Close();
                    ReadEnd.Enabled = false;
                    // Both branches offer the same four choices.
                    FormWhatDoNext startagain = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                    startagain.ShowDialog();
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            Start();
                            break;
                        case 2:
                            Close();
                            break;
                        case 3:
                            Close();
                            break;
                        case 4:
                            break;
                    }
                }
            }
            else//remuve board withbout error
            {
                ModbusReadFunction(2, 45);
                if (values[0] > 5)
                {
                    ReadEnd.Enabled = false;
                    FormWhatDoNext startagain = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
                    startagain.ShowDialog();
                    switch (FormStart.returnvalue)
                    {
                        case 1:
                            Start();
                            break;
                        case 2:
                            FormStart.work = "mechanical";
                            Close();
                            break;
                        case 3:
                            Close();
                            break;
                        case 4:
                            break;
                    }
                }
            }
        }
        private void FormMCIOII_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Releases the serial port opened in the constructor.
            MODBUS.Close();
        }

        /// <summary>
        /// Starts a command shell that launches a helper script from a fixed tool folder; the
        /// method returns right after starting it.
        /// </summary>
        private void BtUploadDriver_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo.FileName = "CMD.exe";
            process.StartInfo.Arguments = "/c START bootlpcxpresso hid";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.ErrorDialog = false;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.WorkingDirectory = "C:/nxp/LPCXpresso_6.0.2_151/lpcxpresso/bin/Scripts/";
            process.Start();
        }
        /// <summary>
        /// Prepares for a new board: resets per-run state, checks and greys every step node,
        /// readies the supply, asks for the board's code and then either waits for the start button
        /// or starts polling. It is called on load and again from ReadEnd_Tick.
        /// </summary>
        private void Start()
        {
            BtInfo.Visible = false;
            // uploadedFW is reset here, while error is reset only when Test begins.
            uploadedFW = "";
            // Both text boxes are handed to the server object before anything is logged for this
            // run.
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
            foreach (TreeNode node in treeView1.Nodes)
            {
                node.Checked = true;
                // Every node is checked, so each run starts with all steps selected.
                node.BackColor = Color.LightGray;
            }
            treeView1.SelectedNode = null;
            treeView1.Refresh();
            Text = FormStart.moduleNAME;
            // The form's Name, set in the designer, is passed with "automat" as the lookup for the
            // picture.
            findpic.FIND("automat", splitContainer5.Panel2, Name);
            Thread.Sleep(500);
            KillProcess programator = new KillProcess("qbp");
            // Writes 0 over fixture register 9 outright; the inline comment says this turns RUN
            // off on the source.
            ModbusMaskWriteFunction(2, 9, 65535, 0);//vypnu RUN na zdroj
            StartTestRigol();
            // Clearing qrcode first means a dialog closed without a scan leaves it null; the
            // protocol then shows "000000", and UploadChip skips its server check.
            FormStart.qrcode = null;
            FormQRCode panelSIN = new FormQRCode("Načti DPS");
            panelSIN.ShowDialog();
            DPSmainserialnumber = FormStart.qrcode;
            // Example: code "4521" is logged as "004521".
            TbProtokol.AppendText(DateTime.Now.ToString() + " AUT: Načtena DPS s číslem " + (DPSmainserialnumber ?? "").PadLeft(6, '0') + "\r\n");
            // In manual mode ReadStart stays off until BtStart_Click enables it.
            if (FormStart.manualstart)
            {
                ReadStart.Enabled = false;
                TbLog.Text = DateTime.Now.ToString() + ": Waiting for button START...  \r\n";
            }
            else
            {
                ReadStart.Enabled = true;
            }
        }
        /// <summary>
        /// Connects to the supply on port 5555 at the configured address and checks the
        /// identification reply for its model string. On a match it preselects channel 1 at 1 A and
        /// 24 V without enabling the output; otherwise it warns and Start carries on regardless.
        /// </summary>
        private void StartTestRigol()
        {
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            Thread.Sleep(100);
            // *IDN? is the standard identification query; its reply is read at once for the check
            // below.
            RIGOLDP832A.writeLine("*IDN?");
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                Writelog("Power source RigolDP832 connected.");

                // Only preselects; MinPowerTest sends the same values again and then switches the
                // output on.
                RIGOLDP832A.writeLine(":INST CH1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 24");
                Thread.Sleep(100);
            }
            else
            {
                // No ShowError here, so the code scan and polling follow even without the supply.
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source RigolDP832 not connected!\r\n");
                MessageBox.Show("Power source RigolDP832 not connected!\r\n");
            }
        }
        private void OpenPictures(Object sender, EventArgs e)
        {
            // Senders other than a PictureBox are ignored; for a picture the file at ImageLocation
            // is opened through the shell.
            PictureBox pictures = sender as PictureBox;
            if (pictures != null)
            {
                Process.Start(pictures.ImageLocation);
            }
        }
        /// <summary>
        /// Appends a timestamped line and pumps messages so it appears during the blocking waits of
        /// a test.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }
        /// <summary>
        /// Formats a protocol line as "FCE: Message" padded with spaces to 70 characters, then the
        /// status between bars. Example: "fw", "upload ok", "OK" gives "FW: Upload ok" (13
        /// characters) plus 57 spaces and "|OK|". A line already 70 or longer gets no padding, and
        /// message needs at least one character for message[0].
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string text1 = fce.ToUpper() + ": " + char.ToUpper(message[0]) + message.Substring(1);
            int x = 70 - text1.Length;
            string text2 = text1;
            for (int i = 0; i < x; i++)
            {
                text2 = text2 + " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + text2 + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        private delegate void BarCodeEnd();
    }
}
