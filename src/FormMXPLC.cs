/*
 * Runs the whole production test of one board from a single form. The ReadStart timer polls
 * register 45 on MODBUSMASTER, and a low reading starts Start. Start runs on the UI thread and
 * calls, in the fixed node order of treeView1, every step whose node is checked, blocking with
 * Thread.Sleep between hardware actions. Each step uses the two Modbus links and the shared
 * calibrator serial port, writes to TbLog and TbProtocol, colours its node, and calls ShowError on
 * failure, which sets the shared error flag. EndTest shows OK or ERROR, SaveProtocol asks for a
 * six-character serial number, and BarCodeReadEnd stores the protocol and arms ReadEnd, which
 * closes the form once register 45 reads above 10000.
 */
using Modbus_Poll_CS;
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace AutoTester3
{
    public partial class FormMXPLC : Form
    {
        /// <summary>
        /// Delegate type that frmBarCode_FormClosed uses to run BarCodeReadEnd through Invoke on
        /// the form's thread.
        /// </summary>
        private delegate void BarCodeEnd();
        /// <summary>
        /// Settings lookup; the constructor and BtStart_Click read the MasterBaudrate and MasterCOM
        /// entries through it.
        /// </summary>
        FindSettings findsetting = new FindSettings();
        /// <summary>
        /// Set by ShowError and never cleared during a run. EndTest reads it to choose the OK or
        /// ERROR display and blink pattern, Start reads it to decide whether to mail the log, and
        /// ReadEnd_Tick reads it to demand removal of a failed board. Only ReadEnd_Tick resets it,
        /// just before the form closes.
        /// </summary>
        bool error = false;

        /// <summary>
        /// Last power readings in watts, parsed from the supply's replies. When a reply cannot be
        /// parsed, minpower keeps its previous value, which is 0 on a first run.
        /// </summary>
        double minpower;
        double maxpower;

        /// <summary>
        /// Protocol lines built by MinPowerTest and MaxPowertest and placed at the top of the
        /// protocol by EndTest. If a power step was skipped, its string is still null, and the
        /// string concatenation in EndTest then gives just the line break.
        /// </summary>
        string MinPower;
        string MaxPower;
        #region Modbus
        /// <summary>
        /// Two Modbus links, both addressing unit 2. The writes whose log lines set test
        /// resistances, voltages and fixture switches go through MODBUSMASTER, which also polls
        /// register 45. Most board range, calibration and analog-input reads go through
        /// MODBUSSLAVE. The link a call uses decides which device it reaches, so each call must
        /// stay on its link.
        /// </summary>
        Modbus_Poll_CS.modbus MODBUSMASTER = new Modbus_Poll_CS.modbus();
        Modbus_Poll_CS.modbus MODBUSSLAVE = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// One-element buffer filled by ModbusReadFunction and ModbusMaskWriteFunction. Every check
        /// reads values[0] straight after its read, so any Modbus call placed between a read and
        /// its check replaces the value being tested. ModbusWriteFunction uses its own local array
        /// and leaves this one untouched.
        /// </summary>
        UInt16[] values = new ushort[1];
        #endregion

        public FormMXPLC()
        {

            // The links are opened in the constructor, before FormMain_Load, so ReadSettings can
            // already write to registers 24 and 25 when the form loads.
            InitializeComponent();

            //port , baudrate , databits , parity, stopbits
            MODBUSMASTER.Open(FormStart.SAVEDATA[5], Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
            // Both links open with the same port name and baud rate, 8 data bits, no parity and
            // one stop bit. A non-numeric baud setting throws FormatException.
            MODBUSSLAVE.Open(FormStart.SAVEDATA[5], Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
        }

        /// <summary>
        /// Runs when a serial-number dialog closes, both the one opened by SaveProtocol and the
        /// re-scan dialog. The work itself is done in BarCodeReadEnd through Invoke.
        /// </summary>
        private void frmBarCode_FormClosed(object sender, EventArgs e)
        {
            this.Invoke(new BarCodeEnd(BarCodeReadEnd));
        }
        /// <summary>
        /// Puts a header with the scanned serial number above the protocol, stores the protocol
        /// under that number with the newest run first, and then arms ReadEnd so the form can wait
        /// for the board to be removed. A scan of any length other than six reopens the scanner and
        /// returns without arming ReadEnd. An empty or null value skips saving and arms ReadEnd
        /// directly.
        /// </summary>
        private void BarCodeReadEnd()
        {
            
            if (FormStart.barcode != "" && FormStart.barcode != null)
            {
                if (FormStart.barcode.Length == 6)
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Serial number: " + FormStart.barcode.ToString() + " \r\n");
                    // Setting Text replaces the whole box, so the existing protocol is kept in
                    // PROTOCOL first. The final order is the header, then the power lines EndTest
                    // put on top, then the step results.
                    String PROTOCOL = TbProtocol.Text;
                    this.TbProtocol.Text = "Module:\t\tMXIO  \r\n";
                    this.TbProtocol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                    this.TbProtocol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");

                    this.TbProtocol.AppendText(PROTOCOL);
                    try
                    {
                        // The old file is read first, and header, separator and old content are
                        // written back, so earlier runs of the same serial number stay below the
                        // new one. Example: a board tested twice gets a file with the second run
                        // on top, a line of '= ' marks, and then the first run.
                        string filepath = FormStart.SAVEDATA[23] + "\\" + FormStart.barcode.ToString() + ".txt";
                        var sb = new StringBuilder();

                        // StreamReader throws when the file does not exist yet, which sends the
                        // first run for a serial number to the catch block.
                        using (var sr = new StreamReader(filepath))
                        {
                            sb.AppendLine(this.TbProtocol.Text);
                            sb.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                            sb.Append(sr.ReadToEnd());
                            sr.Close();
                        }

                        // Runs only after the using block above has disposed the reader, so the
                        // file is no longer held open when it is overwritten.
                        using (var sw = new StreamWriter(filepath))
                        {
                            sw.Write(sb.ToString());
                        }
                    }
                    catch
                    {
                        // Any failure in the read-merge-write path lands here, not only a missing
                        // file. This branch writes a file that holds only the current protocol and
                        // replaces whatever the file held before.
                        string filepath = FormStart.SAVEDATA[23] + "\\" + FormStart.barcode.ToString() + ".txt";
                        // save log to file
                        StreamWriter file = new StreamWriter(filepath);
                        file.WriteLine(this.TbProtocol.Text);
                        file.Close();
                    }

                }
                else
                {
                    // Re-scan path: the message box is modal. A new scanner dialog is then opened
                    // non-modally with this same handler, so BarCodeReadEnd runs again when that
                    // dialog closes.
                    string message = "Rescan barcode! ";
                    string title = "Rescan barcode!";
                    MessageBoxButtons buttons = MessageBoxButtons.OK;
                    DialogResult result = MessageBox.Show(message, title, buttons);
                    FormBarCode frm = new FormBarCode(6);
                    frm.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);
                    frm.Show();
                    // Returning here keeps ReadEnd disabled until a scan of valid length arrives.
                    return;
                }
            }
            // ReadEnd is first armed here, so the removal check in ReadEnd_Tick starts only after
            // the serial-number step has finished.
            ReadEnd.Enabled = true;
        }

        #region Test

        /// <summary>
        /// Runs one full test sequence synchronously on the UI thread. Each step runs only if its
        /// node is checked at the moment it is reached. ShowError with StopOnError unchecks nodes 0
        /// to 14, so all later steps skip, while EndTest and SaveProtocol still run. The Refresh
        /// calls repaint the tree and text boxes at once, because the message loop cannot paint
        /// until Start returns.
        /// </summary>
        private void Start()
        {
            treeView1.SelectedNode = null;
            #region Start
            // StartTest only checks the supply connection. A failure there flags the error but
            // stops the following steps only when StopOnError is set.
            StartTest();
            #endregion
            #region Testing

            // MinPowerTest is the step that programs channel 1 and switches it on. If it is
            // skipped, channel 1 stays as it was, and MaxPowertest later measures that channel
            // without setting it.
            if (treeView1.Nodes[0].Checked) { MinPowerTest(); this.Refresh(); }
            if (treeView1.Nodes[1].Checked) { UploadSILAB1(); this.Refresh(); Thread.Sleep(1000); }
            if (treeView1.Nodes[2].Checked) { UploadSILAB2(); this.Refresh(); Thread.Sleep(1000); }
            if (treeView1.Nodes[3].Checked) { UploadNEC(); this.Refresh(); Thread.Sleep(1000); }
            // Runs whichever nodes are checked, so the board is always restarted before
            // calibration and testing, also when every upload is skipped.
            Restartwithinitandreset();
            // The node indices must match the order in which InitializeComponent adds the nodes.
            // Inserting a node there shifts every index used by Start, ShowError and the step
            // methods.
            if (treeView1.Nodes[4].Checked) { Calibration1600OhmAI1(); treeView1.Refresh(); }
            if (treeView1.Nodes[5].Checked) { Calibration5000OhmAI1(); treeView1.Refresh(); }
            if (treeView1.Nodes[6].Checked) { Calibration1600OhmAI9(); treeView1.Refresh(); }
            if (treeView1.Nodes[7].Checked) { Calibration5000OhmAI9(); treeView1.Refresh(); }
            if (treeView1.Nodes[8].Checked) { Calibration10VAI9(); treeView1.Refresh(); }
            if (treeView1.Nodes[9].Checked) { Calibration20mAAI9(); treeView1.Refresh(); }

            // The tests run after all calibrations. TestAI then overwrites the AI9–AI16 range
            // patterns that the calibrations left in board registers 9 and 10.
            if (treeView1.Nodes[10].Checked) { TestAI(); treeView1.Refresh(); }
            if (treeView1.Nodes[11].Checked) { TestDI(); treeView1.Refresh(); }
            if (treeView1.Nodes[12].Checked) { TestDO(); treeView1.Refresh(); }
            if (treeView1.Nodes[13].Checked) { TestAO(); treeView1.Refresh(); }

            // MaxPowertest runs after TestDO and TestAO, which leave the outputs at their last
            // test values, and then sets all outputs itself.
            if (treeView1.Nodes[14].Checked) { MaxPowertest(); treeView1.Refresh(); }

            #endregion
            #region End
            // EndTest runs before SaveProtocol, so the power lines it moves to the top are already
            // in place when BarCodeReadEnd adds the serial-number header.
            EndTest();

            // SaveProtocol only opens the scanner dialog and returns at once. The file is written
            // later in BarCodeReadEnd, after the Modbus links below have been closed.
            if (treeView1.Nodes[15].Checked) { SaveProtocol(); treeView1.Refresh(); }
            // Mail goes out when any step called ShowError. The body is the full log and the
            // subject is the form's Name property.
            if(error)
            {
                SendEmail(Name, TbLog.Text);
            }
            // Close errors are swallowed so that one failing link does not keep the other from
            // being closed.
            try
            {
                MODBUSSLAVE.Close();
            }
            catch
            {

            }
            try
            {
                MODBUSMASTER.Close();
            }
            catch
            {

            }
            #endregion
        }
        /// <summary>
        /// Sends a plain-text message through the SMTP server at MailHost:MailPort without SSL. The
        /// sender display name comes from FormStart.kazetaNAME and the recipient display name from
        /// the form title. SendAsync returns at once, so Start goes on to close the Modbus links
        /// without waiting for delivery.
        /// </summary>
        private void SendEmail(string subject, string body)
        {
            MailAddress from = new MailAddress(FormStart.kazetaNAME + "@alrator.cz", FormStart.kazetaNAME);
            MailAddress to = new MailAddress("at@alrator.cz", this.Text);
            SmtpClient smtp = new SmtpClient();
            smtp.Host = new FindSettings().FindValueOf("MailHost");
            smtp.Port = Convert.ToInt32(new FindSettings().FindValueOf("MailPort"));
            smtp.EnableSsl = false;
            smtp.Timeout = 10000;
            MailMessage message = new MailMessage(from, to);
            message.Subject = subject;
            message.Body = body;
            smtp.SendAsync(message, null);
        }
        /// <summary>
        /// Opens the calibrator serial port and sends the standard identification query. The reply
        /// line must contain the expected model string. A different reply, or a ReadLine that times
        /// out, logs the supply as not connected and calls ShowError.
        /// </summary>
        private void StartTest()
        {
            #region Calibration

            // This 1000 ms timeout bounds every later ReadLine on the same port object, including
            // the power queries in MinPowerTest and MaxPowertest.
            FormStart.CalibratorPort.ReadTimeout = 1000;
            if (FormStart.CalibratorPort.IsOpen) { FormStart.CalibratorPort.Close(); }
            FormStart.CalibratorPort.PortName = FormStart.SAVEDATA[1];
            if (!FormStart.CalibratorPort.IsOpen) { FormStart.CalibratorPort.Open(); }
            else { FormStart.CalibratorPort.Close(); FormStart.CalibratorPort.Open(); }
            FormStart.CalibratorPort.Write("*IDN?\r\n");

            try
            {
                if (FormStart.CalibratorPort.ReadLine().Contains("DP832A")) { TbLog.AppendText(DateTime.Now.ToString() + ": Power source RIGOL DP832A connected!\r\n"); }
                else { TbLog.AppendText(DateTime.Now.ToString() + ": Power source RIGOL DP832A not connected!\r\n"); ShowError(); }
            }
            catch { TbLog.AppendText(DateTime.Now.ToString() + ": Power source RIGOL DP832A not connected!\r\n"); ShowError(); }
            #endregion
        }
        #region Start End
        /// <summary>
        /// Measures idle power draw. It switches fixture bits over MODBUSMASTER, programs supply
        /// channel 1 to 24 V with a 1 A limit, switches the output on, waits two seconds and
        /// queries the channel's power. The reading passes only strictly between 2 and 4 W: 3.1
        /// passes, while 2.0 and 4.0 fail. The node is unchecked and set green at entry, and only
        /// the failure branch turns it red.
        /// </summary>
        private void MinPowerTest()
        {
            treeView1.Nodes[0].Checked = false;
            treeView1.Nodes[0].BackColor = Color.LightGreen;
            // Register 25 bit 0x8000 is set and register 24 bit 0x0800 is cleared before the
            // supply output is switched on. Restartwithinitandreset later toggles the same 0x8000
            // bit.
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x8000, 0x8000);
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 24, 0x0800, 0);
            Thread.Sleep(1000);
            
            // Supply commands are sent one at a time with 100 ms gaps. No acknowledgement is read,
            // so these pauses are the only spacing between commands.
            FormStart.CalibratorPort.Write(":INST CH1\r\n");
            Thread.Sleep(100);
            FormStart.CalibratorPort.Write(":CURR 1\r\n");
            Thread.Sleep(100);
            FormStart.CalibratorPort.Write(":VOLT 24\r\n");
            Thread.Sleep(100);
            FormStart.CalibratorPort.Write(":OUTP CH1,ON\r\n");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:CH1,24V,1A,ON\r\n");

            Thread.Sleep(2000);
            FormStart.CalibratorPort.Write(":MEAS:POWE? CH1\r\n");
            try
            {
                minpower = Convert.ToDouble(FormStart.CalibratorPort.ReadLine().Replace(".", ","));
            }
            catch
            {

            }
            if (minpower > 2 && minpower < 4)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Min power (24V DC):  " + minpower.ToString() + "W " + "\t\t|OK|" + "\r\n");
                MinPower = "Min power (24V DC):  " + minpower.ToString() + "W " + "\t\t\t\t|OK|";
                treeView1.Nodes[0].BackColor = Color.LightGreen;
                treeView1.Nodes[0].Checked = false;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Min power (24V DC):  " + minpower.ToString() + "W " + "\t\t|BAD|" + "\r\n");
                MinPower = "Min power (24V DC):  " + minpower.ToString() + "W " + "\t\t\t\t|BAD|";
                ShowError();
                treeView1.Nodes[0].BackColor = Color.Red;
                treeView1.Nodes[0].Checked = false;
            }
        }
        /// <summary>
        /// Loads the board fully: sets bits 0x0030 of fixture register 25, sets every bit of board
        /// registers 24 and 25, and writes 4095 into registers 26 to 33. One second later it reads
        /// channel 1 power, which passes strictly between 11 and 13.5 W. The supply is not
        /// programmed here. The ReadLine and parse are not wrapped in try, so a timeout or
        /// unparsable reply throws out through Start.
        /// </summary>
        private void MaxPowertest()
        {
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0030, 0x0030);
            // Every bit of board registers 24 and 25 is set. TestDO drives the same registers with
            // the 0x5555 and 0xAAAA patterns.
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 24, 0xFFFF, 0xFFFF);
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 25, 0xFFFF, 0xFFFF);

            // 4095 goes into each of registers 26 to 33. TestAO writes 1636 and 2454 into the same
            // registers.
            ModbusWriteFunction(MODBUSSLAVE, 2, 26, 4095);
            ModbusWriteFunction(MODBUSSLAVE, 2, 27, 4095);
            ModbusWriteFunction(MODBUSSLAVE, 2, 28, 4095);
            ModbusWriteFunction(MODBUSSLAVE, 2, 29, 4095);
            ModbusWriteFunction(MODBUSSLAVE, 2, 30, 4095);
            ModbusWriteFunction(MODBUSSLAVE, 2, 31, 4095);
            ModbusWriteFunction(MODBUSSLAVE, 2, 32, 4095);
            ModbusWriteFunction(MODBUSSLAVE, 2, 33, 4095);

            Thread.Sleep(1000);
            FormStart.CalibratorPort.Write(":MEAS:POWE? CH1\r\n");
            maxpower = Convert.ToDouble(FormStart.CalibratorPort.ReadLine().Replace(".", ","));
            if (maxpower > 11 && maxpower < 13.5)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Max effective power (24V DC):  " + maxpower.ToString() + "W " + "\t\t|OK|" + "\r\n");
                MaxPower = "Max power (24V DC):  " + maxpower.ToString() + "W " + "\t\t\t\t|OK|";
                treeView1.Nodes[14].BackColor = Color.LightGreen;
                treeView1.Nodes[14].Checked = false;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Max effective power (24V DC):  " + maxpower.ToString() + "W " + "\t\t|BAD|" + "\r\n");
                MaxPower = "Max power (24V DC):  " + maxpower.ToString() + "W " + "\t\t\t\t|BAD|";
                ShowError();
                treeView1.Nodes[14].BackColor = Color.Red;
                treeView1.Nodes[14].Checked = false;
            }

        }

        /// <summary>
        /// Programs the first processor with an external programmer. It switches fixture bit 0x2000
        /// of register 25 on, runs the program named by FormStart.SAVEDATA[15] with the quoted
        /// SAVEDATA[17] value and the firmware path as arguments, waits for it to exit, and
        /// switches the bit off again. Exit code 1 gets exactly one retry, and a second exit code 1
        /// reports BAD and calls ShowError. Any other exit code counts as success.
        /// </summary>
        private void UploadSILAB1()
        {
            int attempt = 1;
            while (true)
            {
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x2000, 0x2000);

                TbLog.AppendText(DateTime.Now.ToString() + ": SILAB usb debug adapter connected to SILAB IO (R) ...\r\n");
                TbLog.AppendText(DateTime.Now.ToString() + ": SILAB procesor 1 uploading (attempt: " + attempt.ToString() + ")...\r\n");

                // The firmware is the .hex file in the SAVEDATA[19] folder whose full path sorts
                // last with the invariant-culture comparer. Example: fw_09.hex and fw_10.hex give
                // fw_10.hex, but fw_9.hex sorts after fw_10.hex, because the digits are compared
                // one by one. An empty folder makes the index -1, and the lookup throws.
                string[] files = Directory.GetFiles(FormStart.SAVEDATA[19], "*.hex");
                Array.Sort(files, StringComparer.InvariantCulture);

                string file = files[files.Length - 1];
                // The full path, not just the file name, goes into the protocol, and it is added
                // again on a retry.
                TbProtocol.AppendText("SILAB R Firmware:\t" + file + "\r\n");

                string programmer = FormStart.SAVEDATA[15];
                string arguments = "\"" + FormStart.SAVEDATA[17] + "\" \"" + file + "\"";
                System.Diagnostics.Process UPLOAD = new System.Diagnostics.Process();
                UPLOAD.StartInfo.FileName = programmer;
                UPLOAD.StartInfo.Arguments = arguments;
                UPLOAD.EnableRaisingEvents = true;
                UPLOAD.Start();
                // WaitForExit has no timeout, so Start, and with it the UI thread, stays blocked
                // until the programmer exits.
                UPLOAD.WaitForExit();
                int exitcode = Convert.ToInt32(UPLOAD.ExitCode);

                // The fixture bit is cleared after every attempt, before the exit code is judged,
                // and the next attempt sets it again at the top of the loop.
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x2000, 0x0000);
                TbLog.AppendText(DateTime.Now.ToString() + ": SILAB usb debug adapter disconnected to SILAB IO (R)...\r\n");

                if (exitcode == 1) // silab not program non volatile memory
                {
                    if (attempt == 2)
                    {
                        TbLog.AppendText(DateTime.Now.ToString() + ": SILAB uploading ended!" + "\r\n");
                        TbProtocol.AppendText("SILAB uploading status:\t\t\t\t\t|BAD| \r\n");

                        treeView1.Nodes[1].BackColor = Color.Red;
                        treeView1.Refresh();
                        ShowError();
                        break;
                    }
                    else
                    {
                        attempt++;
                    }
                }
                else
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": SILAB uploading ended!" + "\r\n");
                    TbProtocol.AppendText("SILAB uploading status:\t\t\t\t\t|OK| \r\n");
                    treeView1.Nodes[1].BackColor = Color.LightGreen;
                    treeView1.Refresh();
                    break;
                }
            }

        }
        /// <summary>
        /// Same procedure as UploadSILAB1 for the second processor. It uses fixture bit 0x1000,
        /// firmware from the SAVEDATA[21] folder, the same programmer and first argument, and node
        /// 2 for the result.
        /// </summary>
        private void UploadSILAB2()
        {
            int attempt = 1;
            while (true)
            {
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x1000, 0x1000);

                TbLog.AppendText(DateTime.Now.ToString() + ": SILAB usb debug adapter connected to SILAB IO (UNI) ...\r\n");
                TbLog.AppendText(DateTime.Now.ToString() + ": SILAB procesor 2 uploading (attempt: " + attempt.ToString() + ")...\r\n");

                // Same last-after-sorting selection as UploadSILAB1; only the folder differs.
                string[] files = Directory.GetFiles(FormStart.SAVEDATA[21], "*.hex");
                Array.Sort(files, StringComparer.InvariantCulture);

                string file = files[files.Length - 1];
                TbProtocol.AppendText("SILAB UNI Firmware:\t" + file + "\r\n");

                string programmer = FormStart.SAVEDATA[15];
                string arguments = "\"" + FormStart.SAVEDATA[17] + "\" \"" + file + "\"";
                System.Diagnostics.Process UPLOAD = new System.Diagnostics.Process();
                UPLOAD.StartInfo.FileName = programmer;
                UPLOAD.StartInfo.Arguments = arguments;
                UPLOAD.EnableRaisingEvents = true;
                UPLOAD.Start();
                UPLOAD.WaitForExit();
                int exitcode = Convert.ToInt32(UPLOAD.ExitCode);

                ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x1000, 0x0000);
                TbLog.AppendText(DateTime.Now.ToString() + ": SILAB usb debug adapter disconnected to SILAB IO (UNI)...\r\n");

                // The protocol status line reads the same as the one from UploadSILAB1. Only the
                // firmware line written before it tells the two processors apart.
                if (exitcode == 1) // silab not program non volatile memory
                {
                    if (attempt == 2)
                    {
                        TbLog.AppendText(DateTime.Now.ToString() + ": SILAB uploading ended!" + "\r\n");
                        TbProtocol.AppendText("SILAB uploading status:\t\t\t\t\t|BAD| \r\n");

                        treeView1.Nodes[2].BackColor = Color.Red;
                        treeView1.Refresh();
                        ShowError();
                        break;
                    }
                    else
                    {
                        attempt++;
                    }
                }
                else
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": SILAB uploading ended!" + "\r\n");
                    TbProtocol.AppendText("SILAB uploading status:\t\t\t\t\t|OK| \r\n");
                    treeView1.Nodes[2].BackColor = Color.LightGreen;
                    treeView1.Refresh();
                    break;
                }
            }

        }
        /// <summary>
        /// Programs the third processor in a single attempt. It sets fixture bit 0x0800 of register
        /// 25, runs the program named by SAVEDATA[7] with the quoted SAVEDATA[9], SAVEDATA[11] and
        /// firmware path, and clears the bit afterwards. Exit code 1 turns node 3 green, and any
        /// other exit code turns it red and calls ShowError. No status line is written to the protocol
        /// here; Calibration1600OhmAI1 writes it.
        /// </summary>
        private void UploadNEC()
        {
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0800, 0x0800);
            TbLog.AppendText(DateTime.Now.ToString() + ": NEC minicube2 connected...\r\n");
            TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading...\r\n");

            // Firmware comes from the SAVEDATA[13] folder, chosen by the same last-after-sorting
            // rule as the other uploads.
            string[] files = Directory.GetFiles(FormStart.SAVEDATA[13], "*.hex");
            Array.Sort(files, StringComparer.InvariantCulture);
            string file = files[files.Length - 1];
            TbProtocol.AppendText("NEC Firmware:\t" + file + "\r\n");
            string programmer = FormStart.SAVEDATA[7];
            string arguments = "\"" + FormStart.SAVEDATA[9] + "\" \"" + FormStart.SAVEDATA[11] + "\" \"" + file + "\"";
            System.Diagnostics.Process UPLOAD = new System.Diagnostics.Process();
            UPLOAD.StartInfo.FileName = programmer;
            UPLOAD.StartInfo.Arguments = arguments;
            UPLOAD.EnableRaisingEvents = true;
            UPLOAD.Start();
            UPLOAD.WaitForExit();

            if (UPLOAD.ExitCode != 1 && UPLOAD.ExitCode != 2)
            {
                treeView1.Nodes[3].BackColor = Color.Red;
                TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error!" + "\t\t\t|BAD|" + "\r\n");
                treeView1.Refresh();
                ShowError();
            }
            if(UPLOAD.ExitCode == 2)
            {
                treeView1.Nodes[3].BackColor = Color.Red;
                TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error! - Programmer software not founded! " + "\t\t\t|BAD|" + "\r\n");
                treeView1.Refresh();
                ShowError();
            }
            else if (UPLOAD.ExitCode == 1)
            {
                treeView1.Nodes[3].BackColor = Color.LightGreen;
                TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading ended!" + "\t\t\t|OK|" + "\r\n");
                treeView1.Refresh();
            }
            // The bit is cleared whatever the exit code was.
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0800, 0x0000);
            TbLog.AppendText(DateTime.Now.ToString() + ": NEC minicube2 disconnected...\r\n");
        }
        /// <summary>
        /// Always called by Start after the upload steps. It clears register 25 bit 0x8000 and sets
        /// the 0xAA00 bits of register 24, waits 3 s, sets bit 0x8000 again and waits 3 s. It then
        /// clears register 24 bit 0x0800, sets bit 0x0080, and after 500 ms sets bit 0x0010 of
        /// board register 3. Bit 0x0400 of the read-back decides only the log line: a BAD result
        /// neither calls ShowError nor marks a node.
        /// </summary>
        private void Restartwithinitandreset()
        {
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x8000, 0x0000);
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 24, 0xAA00, 0xAA00);
            Thread.Sleep(3000);
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x8000, 0x8000);
            Thread.Sleep(3000);
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 24, 0x0800, 0);
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 24, 0x0080, 0x0080);
            Thread.Sleep(500);
            // The bit is set by read-modify-write, and the same register is then read again, so
            // the check sees what the board reports after the write rather than the value just
            // sent.
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 3, 0x0010, 0x0010);
            ModbusReadFunction(MODBUSSLAVE, 2, 3);
            if ((values[0] & 0x0400) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Eeprom initialization  |OK| \r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Eeprom initialization  |BAD| \r\n"); }
        }

        #endregion

        #region Calibration
        /// <summary>
        /// Selects a 0–1600 Ω range for AI1–AI8 by writing 0x3333 into board registers 7 and 8,
        /// then runs the board's two-point calibration. Offset is requested with the fixture at the
        /// step the log calls 0 Ω, and span at the 1600 Ω step; AI1 is then checked at 800 Ω. The
        /// first write also checks communication: if it fails, a message is shown, the error is
        /// flagged and the rest is skipped.
        /// </summary>
        private void Calibration1600OhmAI1()
        {
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 7, 0xFFFF, 0x3333);
            if (MODBUSSLAVE.writeerror)
            {
                string message = "Module not communicate!";
                string title = "Module not communicate!";
                MessageBoxButtons buttons = MessageBoxButtons.OK;
                DialogResult result = MessageBox.Show(message, title, buttons);
                ShowError();
            }
            else
            {
                ModbusMaskWriteFunction(MODBUSSLAVE, 2, 8, 0xFFFF, 0x3333);
                TbLog.AppendText(DateTime.Now.ToString() + ": MXPLC AI1-AI8 range 0-1600 Ohm \r\n");
                // Setting 74 goes into the low twelve bits of register 25 through mask 0x0FFF,
                // which keeps higher bits such as 0x8000 intact. The next log line names the step.
                // The AI9 calibrations use 73, 265 and 521 for the matching steps.
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0FFF, 74);
                TbLog.AppendText(DateTime.Now.ToString() + ": Set 0 Ohm \r\n");
                // Each calibration request is two masked writes to board register 5: bit 0x0080 is
                // set first, then the field under mask 0x00F0 gets 0x0020 for offset or 0x0040 for
                // span. The fixture is not changed again until two seconds after the request.
                ModbusMaskWriteFunction(MODBUSSLAVE, 2, 5, 0x0080, 0x0080);
                ModbusMaskWriteFunction(MODBUSSLAVE, 2, 5, 0x00F0, 0x0020);
                TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating offset\r\n");
                Thread.Sleep(2000);

                ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0FFF, 266);
                TbLog.AppendText(DateTime.Now.ToString() + ": Set 1600 Ohm \r\n");
                ModbusMaskWriteFunction(MODBUSSLAVE, 2, 5, 0x0080, 0x0080);
                ModbusMaskWriteFunction(MODBUSSLAVE, 2, 5, 0x00F0, 0x0040);
                TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating span\r\n");
                Thread.Sleep(2000);

                ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0FFF, 522);
                TbLog.AppendText(DateTime.Now.ToString() + ": Set 800 Ohm \r\n");
                // AI1 is read from board register 38 after five seconds at the 800 Ω setting.
                Thread.Sleep(5000);
                ModbusReadFunction(MODBUSSLAVE, 2, 38);

                // The reading is compared with the fixed count 8006. dev, the absolute difference,
                // decides pass or fail; devI, the signed difference divided by 10, is shown in
                // ohms with three decimals. Example: 8015 gives dev 9, a pass under 20, shown as
                // 0.900. 7990 gives dev 16, shown as -1.600, because values[0] is promoted to int
                // before the subtraction.
                double dev = Math.Abs(values[0] - 8006);

                double devI = (values[0] - 8006);
                devI = devI / 10;
                string dev_I = string.Format("{0:F3}", devI);

                // A pass here also stands for the processor loaded by UploadNEC: it writes that
                // upload's OK status line into the protocol and turns node 3 green. A failure
                // records that status as UNKNOWN.
                if (dev < 20 && !MODBUSMASTER.readerror)
                { TbProtocol.AppendText("NEC uploading status:\t\t\t\t\t|OK| \r\n"); treeView1.Nodes[3].BackColor = Color.LightGreen; treeView1.Nodes[4].BackColor = Color.LightGreen; TbLog.AppendText(DateTime.Now.ToString() + ": Test AI1 (800 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI1 (800 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); }
                else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI1 (800 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI1 (800 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); TbProtocol.AppendText("NEC uploading status:\t\t\t\t\t|UNKNOWN| \r\n"); treeView1.Nodes[4].BackColor = Color.Red; ShowError(); }
            }
        }

        /// <summary>
        /// Same two-point calibration as Calibration1600OhmAI1 for the 0–5000 Ω range, with pattern
        /// 0x5555 in registers 7 and 8 and fixture settings 74, 138 and 266. AI1 is then checked
        /// against 16007 counts within 20. AI2 to AI8, read from registers 39 to 45, are each
        /// checked against their own fixed count within 50. All results are shown in ohms, as
        /// counts divided by 10.
        /// </summary>
        private void Calibration5000OhmAI1()
        {
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 7, 0xFFFF, 0x5555);
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 8, 0xFFFF, 0x5555);
            TbLog.AppendText(DateTime.Now.ToString() + ": MXPLC AI1-AI8 range 0-5000 Ohm \r\n");
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0FFF, 74);

            TbLog.AppendText(DateTime.Now.ToString() + ": Set 0 Ohm \r\n");
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 5, 0x0080, 0x0080);
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 5, 0x00F0, 0x0020);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating offset\r\n");
            Thread.Sleep(2000);

            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0FFF, 138);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 5000 Ohm \r\n");
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 5, 0x0080, 0x0080);
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 5, 0x00F0, 0x0040);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating span\r\n");
            Thread.Sleep(2000);

            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0FFF, 266);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 1600 Ohm \r\n");
            Thread.Sleep(5000);
            // Registers are read one at a time, and each result is checked before the next
            // ModbusReadFunction call overwrites values[0].
            ModbusReadFunction(MODBUSSLAVE, 2, 38);

            // Example: a reading of 16012 gives dev 5, a pass, and 0.500 Ω in the protocol.
            double dev = Math.Abs(values[0] - 16007);

            double devI = (values[0] - 16007);
            devI = devI / 10;
            string dev_I = string.Format("{0:F3}", devI);

            if (dev < 20 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI1 (1600 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI1 (1600 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); treeView1.Nodes[5].BackColor = Color.LightGreen; }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI1 (1600 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI1 (1600 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); treeView1.Nodes[5].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 39);
            // AI2 to AI8 use the wider limit of 50 counts, which is 5 Ω at ten counts per ohm, and
            // each has its own expected count, such as 9935 for AI2.
            dev = Math.Abs(values[0] - 9935);

            devI = (values[0] - 9935);
            devI = devI / 10;
            dev_I = string.Format("{0:F3}", devI);

            if (dev < 50 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI2 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI2 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); treeView1.Nodes[5].BackColor = Color.LightGreen; }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI2 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI2 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); treeView1.Nodes[5].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 40);
            dev = Math.Abs(values[0] - 9959);
            devI = (values[0] - 9959);
            devI = devI / 10;
            dev_I = string.Format("{0:F3}", devI);

            if (dev < 50 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI3 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI3 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); treeView1.Nodes[5].BackColor = Color.LightGreen; }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI3 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI3 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); treeView1.Nodes[5].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 41);
            dev = Math.Abs(values[0] - 9950);
            devI = (values[0] - 9950);
            devI = devI / 10;
            dev_I = string.Format("{0:F3}", devI);

            if (dev < 50 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI4 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI4 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); treeView1.Nodes[5].BackColor = Color.LightGreen; }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI4 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI4 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); treeView1.Nodes[5].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 42);
            dev = Math.Abs(values[0] - 9966);
            devI = (values[0] - 9966);
            devI = devI / 10;
            dev_I = string.Format("{0:F3}", devI);

            if (dev < 50 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI5 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI5 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); treeView1.Nodes[5].BackColor = Color.LightGreen; }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI5 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI5 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); treeView1.Nodes[5].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 43);
            dev = Math.Abs(values[0] - 9929);
            devI = (values[0] - 9929);
            devI = devI / 10;
            dev_I = string.Format("{0:F3}", devI);

            if (dev < 50 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI6 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI6 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); treeView1.Nodes[5].BackColor = Color.LightGreen; }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI6 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI6 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); treeView1.Nodes[5].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 44);
            dev = Math.Abs(values[0] - 9961);
            devI = (values[0] - 9961);
            devI = devI / 10;
            dev_I = string.Format("{0:F3}", devI);

            if (dev < 50 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI7 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI7 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); treeView1.Nodes[5].BackColor = Color.LightGreen; }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI7 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI7 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); treeView1.Nodes[5].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 45);
            dev = Math.Abs(values[0] - 9937);
            devI = (values[0] - 9937);
            devI = devI / 10;
            dev_I = string.Format("{0:F3}", devI);

            if (dev < 50 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI8 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI8 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); treeView1.Nodes[5].BackColor = Color.LightGreen; }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI8 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI8 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); treeView1.Nodes[5].BackColor = Color.Red; ShowError(); }
        }

        /// <summary>
        /// Repeats the 0–1600 Ω calibration for AI9–AI16. It writes pattern 0x3333 into board
        /// registers 9 and 10, sends the calibration requests to register 6 instead of 5, and uses
        /// fixture settings 73, 265 and 521. After a four-second wait, AI9 in register 46 is
        /// checked against 8005 counts within 20.
        /// </summary>
        private void Calibration1600OhmAI9()
        {
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 9, 0xFFFF, 0x3333);
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 10, 0xFFFF, 0x3333);
            TbLog.AppendText(DateTime.Now.ToString() + ": MXPLC AI9-AI16 range 0-1600 Ohm \r\n");
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0FFF, 73);

            TbLog.AppendText(DateTime.Now.ToString() + ": Set 0 Ohm \r\n");
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 6, 0x0080, 0x0080);
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 6, 0x00F0, 0x0020);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating offset\r\n");
            Thread.Sleep(2000);

            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0FFF, 265);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 1600 Ohm \r\n");
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 6, 0x0080, 0x0080);
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 6, 0x00F0, 0x0040);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating span\r\n");
            Thread.Sleep(2000);

            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0FFF, 521);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 800 Ohm \r\n");
            Thread.Sleep(4000);
            ModbusReadFunction(MODBUSSLAVE, 2, 46);

            // Example: a reading of 8020 gives dev 15, a pass, shown as 1.500 Ω.
            double dev = Math.Abs(values[0] - 8005);
            double devI = (values[0] - 8005);
            devI = devI / 10;
            string dev_I = string.Format("{0:F3}", devI);
            if (dev < 20 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI9 (800 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI9 (800 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); treeView1.Nodes[6].BackColor = Color.LightGreen; }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI9 (800 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI9 (800 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); treeView1.Nodes[6].BackColor = Color.Red; ShowError(); }

        }

        /// <summary>
        /// 0–5000 Ω calibration for AI9–AI16 with pattern 0x5555 and fixture settings 73, 137 and
        /// 265. AI9 is then checked in register 46 against 16005 counts within 20.
        /// </summary>
        private void Calibration5000OhmAI9()
        {
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 8, 0xFFFF, 0x5555);
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 9, 0xFFFF, 0x5555);
            TbLog.AppendText(DateTime.Now.ToString() + ": MXPLC AI9-AI16 range 0-5000 Ohm \r\n");
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0FFF, 73);

            TbLog.AppendText(DateTime.Now.ToString() + ": Set 0 Ohm \r\n");
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 6, 0x0080, 0x0080);
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 6, 0x00F0, 0x0020);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating offset\r\n");
            Thread.Sleep(2000);

            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0FFF, 137);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 5000 Ohm \r\n");
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 6, 0x0080, 0x0080);
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 6, 0x00F0, 0x0040);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating span\r\n");
            Thread.Sleep(2000);

            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0FFF, 265);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 1600 Ohm \r\n");
            Thread.Sleep(4000);
            ModbusReadFunction(MODBUSSLAVE, 2, 46);

            // Example: 15990 gives dev 15, a pass, shown as -1.500 Ω.
            double dev = Math.Abs(values[0] - 16005);
            double devI = (values[0] - 16005);
            devI = devI / 10;
            string dev_I = string.Format("{0:F3}", devI);

            if (dev < 20 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI9 (1600 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI9 (1600 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); treeView1.Nodes[7].BackColor = Color.LightGreen; }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI9 (1600 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI9 (1600 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); treeView1.Nodes[7].BackColor = Color.Red; ShowError(); }

        }
        /// <summary>
        /// Calibrates AI9–AI16 for 0–10 V, with pattern 0x2222 in registers 9 and 10, using supply
        /// channel 2 as the source. Offset is requested at fixture setting 73, which the log calls
        /// 0 V. Span is requested with channel 2 at 10 V and fixture setting 5. The check then
        /// lowers channel 2 to 5 V and expects 5000 counts on AI9 within 20, and channel 2 is
        /// switched off at the end.
        /// </summary>
        private void Calibration10VAI9()
        {
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 9, 0xFFFF, 0x2222);
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 10, 0xFFFF, 0x2222);
            TbLog.AppendText(DateTime.Now.ToString() + ": MXPLC AI9-AI16 range 0-10V \r\n");
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0FFF, 73);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 0 Ohm = 0V \r\n");
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 6, 0x0080, 0x0080);
            // Bit 0x0800 of register 6, read right after bit 0x0080 was set, decides only the log
            // line. The calibration request is sent either way, and no error is flagged.
            ModbusReadFunction(MODBUSSLAVE, 2, 6);
            if ((values[0] & 0x0800) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Calibration allowed  |OK| \r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Calibration not allowed  |BAD| \r\n"); }
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 6, 0x00F0, 0x0020);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating offset\r\n");
            Thread.Sleep(3000);

            // Channel 2 is programmed and switched on only after the offset request has been sent
            // and given three seconds.
            FormStart.CalibratorPort.Write(":INST CH2\r\n");
            Thread.Sleep(100);
            FormStart.CalibratorPort.Write(":CURR 1\r\n");
            Thread.Sleep(100);
            FormStart.CalibratorPort.Write(":VOLT 10\r\n");
            Thread.Sleep(100);
            FormStart.CalibratorPort.Write(":OUTP CH2,ON\r\n");
            Thread.Sleep(100);
            TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:CH2,10V,1A,ON\r\n");
            Thread.Sleep(2000);

            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0FFF, 5);
            TbLog.AppendText(DateTime.Now.ToString() + ": Set 10V \r\n");
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 6, 0x0080, 0x0080);
            ModbusReadFunction(MODBUSSLAVE, 2, 6);
            if ((values[0] & 0x0800) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Calibration allowed  |OK| \r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Calibration not allowed  |BAD| \r\n"); }
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 6, 0x00F0, 0x0040);
            TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating span\r\n");
            Thread.Sleep(3000);

            FormStart.CalibratorPort.Write(":INST CH2\r\n");
            Thread.Sleep(100);
            FormStart.CalibratorPort.Write(":CURR 1\r\n");
            Thread.Sleep(100);
            FormStart.CalibratorPort.Write(":VOLT 5\r\n");
            Thread.Sleep(100);

            TbLog.AppendText(DateTime.Now.ToString() + ": Set 5V \r\n");
            Thread.Sleep(4000);
            ModbusReadFunction(MODBUSSLAVE, 2, 46);

            // Readings here are in thousandths of a volt, so devI divides by 1000. Example: 5012
            // counts give dev 12, a pass, shown as 0.012 V.
            double dev = Math.Abs(values[0] - 5000);
            double devI = (values[0] - 5000);
            devI = devI / 1000;
            string dev_I = string.Format("{0:F3}", devI);
            if (dev < 20 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI9 (10 V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI9 (10 V)\t\tdev: " + dev_I + " V" + "\t|OK|" + "\r\n"); treeView1.Nodes[8].BackColor = Color.LightGreen; }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI9 (10 V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI9 (10 V)\t\tdev: " + dev_I + " V" + "\t|BAD|" + "\r\n"); treeView1.Nodes[8].BackColor = Color.Red; ShowError(); }
            // Channel 2 ends switched off, and Calibration20mAAI9 sets its own level and switches
            // it on again.
            FormStart.CalibratorPort.Write(":OUTP CH2,OFF\r\n");
            Thread.Sleep(100);
        }

        /// <summary>
        /// Calibrates AI9–AI16 for 0–20 mA, with pattern 0x4444 in registers 9 and 10. Offset is
        /// requested at fixture setting 73, span with channel 2 at 2.5 V and setting 5, and channel
        /// 2 is then set to 1.25 V. The whole sequence repeats until board register 9 reads back
        /// 0x4444, with no attempt limit. Afterwards AI9 is expected at 10000 counts within 100,
        /// shown in mA as counts divided by 1000.
        /// </summary>
        private void Calibration20mAAI9()
        {
            do
            {
                Thread.Sleep(500);
                ModbusMaskWriteFunction(MODBUSSLAVE, 2, 9, 0xFFFF, 0x4444);
                ModbusMaskWriteFunction(MODBUSSLAVE, 2, 10, 0xFFFF, 0x4444);
                Thread.Sleep(500);
                TbLog.AppendText(DateTime.Now.ToString() + ": MXPLC AI9-AI16 range 0-20mA \r\n");
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0FFF, 73);
                TbLog.AppendText(DateTime.Now.ToString() + ": Set 0 Ohm = 0mA \r\n");
                Thread.Sleep(3000);
                ModbusMaskWriteFunction(MODBUSSLAVE, 2, 6, 0x0080, 0x0080);
                ModbusReadFunction(MODBUSSLAVE, 2, 6);
                if ((values[0] & 0x0800) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Calibration allowed  |OK| \r\n"); }
                else { TbLog.AppendText(DateTime.Now.ToString() + ": Calibration not allowed  |BAD| \r\n"); }
                ModbusMaskWriteFunction(MODBUSSLAVE, 2, 6, 0x00F0, 0x0020);
                TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating offset\r\n");
                Thread.Sleep(4000);

                FormStart.CalibratorPort.Write(":INST CH2\r\n");
                Thread.Sleep(100);
                FormStart.CalibratorPort.Write(":CURR 1\r\n");
                Thread.Sleep(100);
                FormStart.CalibratorPort.Write(":VOLT 2.5\r\n");
                Thread.Sleep(100);
                FormStart.CalibratorPort.Write(":OUTP CH2,ON\r\n");
                Thread.Sleep(100);
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source mode:CH2,2.5V,1A,ON\r\n");

                ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0FFF, 5);
                TbLog.AppendText(DateTime.Now.ToString() + ": Set 2.5V \r\n");
                Thread.Sleep(2000);
                ModbusMaskWriteFunction(MODBUSSLAVE, 2, 6, 0x0080, 0x0080);
                ModbusReadFunction(MODBUSSLAVE, 2, 6);
                if ((values[0] & 0x0800) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Calibration allowed  |OK| \r\n"); }
                else { TbLog.AppendText(DateTime.Now.ToString() + ": Calibration not allowed  |BAD| \r\n"); }
                ModbusMaskWriteFunction(MODBUSSLAVE, 2, 6, 0x00F0, 0x0040);
                TbLog.AppendText(DateTime.Now.ToString() + ": Calibrating span\r\n");
                Thread.Sleep(4000);

                FormStart.CalibratorPort.Write(":INST CH2\r\n");
                Thread.Sleep(100);
                FormStart.CalibratorPort.Write(":CURR 1\r\n");
                Thread.Sleep(100);
                FormStart.CalibratorPort.Write(":VOLT 1.25\r\n");
                Thread.Sleep(100);
                TbLog.AppendText(DateTime.Now.ToString() + ": Set 1.25V \r\n");
                // The loop condition tests this read-back, taken after 1.25 V is set. Any other
                // value runs the full offset and span sequence again.
                ModbusReadFunction(MODBUSSLAVE, 2, 9);
            }
            while (values[0] != 0x4444);
            Thread.Sleep(4000);
            ModbusReadFunction(MODBUSSLAVE, 2, 46);

            // Example: 10050 counts give dev 50, within the limit of 100, shown as 0.050 mA.
            double dev = Math.Abs(values[0] - 10000);
            double devI = (values[0] - 10000);
            devI = devI / 1000;
            string dev_I = string.Format("{0:F3}", devI);
            if (dev < 100 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI9 (10 mA)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " mA" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI9 (10 mA)\t\tdev: " + dev_I + " mA" + "\t|OK|" + "\r\n"); treeView1.Nodes[9].BackColor = Color.LightGreen; }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI9 (10 mA)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " mA" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI9 (10 mA)\t\tdev: " + dev_I + " mA" + "\t|BAD|" + "\r\n"); treeView1.Nodes[9].BackColor = Color.Red; ShowError(); }
            // Clears the fixture setting field under mask 0x0FFF and switches channel 2 off before
            // the tests begin.
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0FFF, 0x0000);
            FormStart.CalibratorPort.Write(":OUTP CH2,OFF\r\n");
        }

        #endregion

        #region Test functions
        /// <summary>
        /// Checks AI10–AI16 twice. First, with register 24 bit 0x0004 set and the board on the
        /// 0x2222 pattern that Calibration10VAI9 uses for 0–10 V, it writes 0x199 and 0x333
        /// alternately into fixture registers 26 to 32. It then expects 1000 and 2000 counts, 1 V
        /// and 2 V, in board registers 47 to 53 within 50. Second, with bit 0x0008 and the 0x3333
        /// pattern, it expects per-channel counts near 9970 within 50. AI9 is not checked.
        /// </summary>
        private void TestAI()
        {
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 24, 0x0004, 0x0004);
            TbLog.AppendText(DateTime.Now.ToString() + ": Connecting control voltage (AI9-AI16)\r\n");
            // ModbusWriteFunction replaces the whole register, so unlike the masked writes in the
            // calibrations, no other bits of registers 9 and 10 survive.
            ModbusWriteFunction(MODBUSSLAVE, 2, 9, 0x2222);
            ModbusWriteFunction(MODBUSSLAVE, 2, 10, 0x2222);

            Thread.Sleep(4000);
            #region AI1-AI8

            // 0x333 (819) is one more than twice 0x199 (409), matching the doubled expected
            // reading on the alternating channels.
            ModbusWriteFunction(MODBUSMASTER, 2, 26, 0x199);
            ModbusWriteFunction(MODBUSMASTER, 2, 27, 0x333);
            ModbusWriteFunction(MODBUSMASTER, 2, 28, 0x199);
            ModbusWriteFunction(MODBUSMASTER, 2, 29, 0x333);
            ModbusWriteFunction(MODBUSMASTER, 2, 30, 0x199);
            ModbusWriteFunction(MODBUSMASTER, 2, 31, 0x333);
            ModbusWriteFunction(MODBUSMASTER, 2, 32, 0x199);

            Thread.Sleep(3000);
            ModbusReadFunction(MODBUSSLAVE, 2, 47);

            // Only the first channel's pass turns node 10 green. Every later check can only turn
            // it red, so one failure anywhere keeps the node red.
            double dev = Math.Abs(values[0] - 1000);

            double devI = (values[0] - 1000);
            devI = devI / 1000;
            string dev_I = string.Format("{0:F3}", devI);
            if (dev < 50 && !MODBUSMASTER.readerror) { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI10 (1 V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI10 (1 V)\t\tdev: " + dev_I + " V" + "\t|OK|" + "\r\n"); treeView1.Nodes[10].BackColor = Color.LightGreen; }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI10 (1 V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI10 (1 V)\t\tdev: " + dev_I + " V" + "\t|BAD|" + "\r\n"); treeView1.Nodes[10].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 48);
            dev = Math.Abs(values[0] - 2000);

            devI = (values[0] - 2000);
            devI = devI / 1000;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 50 && !MODBUSMASTER.readerror) { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI11 (2 V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI11 (2 V)\t\tdev: " + dev_I + " V" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI11 (2 V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI11 (2 V)\t\tdev: " + dev_I + " V" + "\t|BAD|" + "\r\n"); treeView1.Nodes[10].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 49);
            dev = Math.Abs(values[0] - 1000);

            devI = (values[0] - 1000);
            devI = devI / 1000;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 50 && !MODBUSMASTER.readerror) { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI12 (1 V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI12 (1 V)\t\tdev: " + dev_I + " V" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI12 (1 V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI12 (1 V)\t\tdev: " + dev_I + " V" + "\t|BAD|" + "\r\n"); treeView1.Nodes[10].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 50);
            dev = Math.Abs(values[0] - 2000);

            devI = (values[0] - 2000);
            devI = devI / 1000;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 50 && !MODBUSMASTER.readerror) { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI13 (2 V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI13 (2 V)\t\tdev: " + dev_I + " V" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI13 (2 V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI13 (2 V)\t\tdev: " + dev_I + " V" + "\t|BAD|" + "\r\n"); treeView1.Nodes[10].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 51);
            dev = Math.Abs(values[0] - 1000);

            devI = (values[0] - 1000);
            devI = devI / 1000;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 50 && !MODBUSMASTER.readerror) { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI14 (1 V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI14 (1 V)\t\tdev: " + dev_I + " V" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI14 (1 V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI14 (1 V)\t\tdev: " + dev_I + " V" + "\t|BAD|" + "\r\n"); treeView1.Nodes[10].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 52);
            dev = Math.Abs(values[0] - 2000);

            devI = (values[0] - 2000);
            devI = devI / 1000;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 50 && !MODBUSMASTER.readerror) { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI15 (2 V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI15 (2 V)\t\tdev: " + dev_I + " V" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI15 (2 V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI15 (2 V)\t\tdev: " + dev_I + " V" + "\t|BAD|" + "\r\n"); treeView1.Nodes[10].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 53);
            dev = Math.Abs(values[0] - 1000);

            devI = (values[0] - 1000);
            devI = devI / 1000;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 50 && !MODBUSMASTER.readerror) { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI16 (1 V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI16 (1 V)\t\tdev: " + dev_I + " V" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI16 (1 V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI16 (1 V)\t\tdev: " + dev_I + " V" + "\t|BAD|" + "\r\n"); treeView1.Nodes[10].BackColor = Color.Red; ShowError(); }

            // The seven fixture outputs go back to 0 and the control voltage is disconnected
            // before the resistance half starts.
            ModbusWriteFunction(MODBUSMASTER, 2, 26, 0x0);
            ModbusWriteFunction(MODBUSMASTER, 2, 27, 0x0);
            ModbusWriteFunction(MODBUSMASTER, 2, 28, 0x0);
            ModbusWriteFunction(MODBUSMASTER, 2, 29, 0x0);
            ModbusWriteFunction(MODBUSMASTER, 2, 30, 0x0);
            ModbusWriteFunction(MODBUSMASTER, 2, 31, 0x0);
            ModbusWriteFunction(MODBUSMASTER, 2, 32, 0x0);

            ModbusMaskWriteFunction(MODBUSMASTER, 2, 24, 0x0004, 0x0000);
            TbLog.AppendText(DateTime.Now.ToString() + ": Disconnecting control voltage (AI9-AI16)\r\n");
            Thread.Sleep(500);




            #endregion
            #region AI9-AI16 Ohm
            // Second half: the same registers 47 to 53 are read again, now in tenths of an ohm.
            // Example: 9980 against an expected 9975 gives dev 5 and 0.500 Ω.
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 24, 0x0008, 0x0008);
            TbLog.AppendText(DateTime.Now.ToString() + ": Connecting control resistance (AI9-AI16)\r\n");
            ModbusWriteFunction(MODBUSSLAVE, 2, 9, 0x3333);
            ModbusWriteFunction(MODBUSSLAVE, 2, 10, 0x3333);
            Thread.Sleep(4000);

            ModbusReadFunction(MODBUSSLAVE, 2, 47);
            dev = Math.Abs(values[0] - 9975);
            devI = (values[0] - 9975);
            devI = devI / 10;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 50 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI10 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI10 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI10 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI10 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); treeView1.Nodes[10].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 48);
            dev = Math.Abs(values[0] - 9975);
            devI = (values[0] - 9975);
            devI = devI / 10;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 50 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI11 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI11 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI11 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI11 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); treeView1.Nodes[10].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 49);
            dev = Math.Abs(values[0] - 9973);
            devI = (values[0] - 9973);
            devI = devI / 10;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 50 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI12 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI12 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI12 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI12 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); treeView1.Nodes[10].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 50);
            dev = Math.Abs(values[0] - 9976);
            devI = (values[0] - 9976);
            devI = devI / 10;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 50 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI13 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI13 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI13 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI13 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); treeView1.Nodes[10].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 51);
            dev = Math.Abs(values[0] - 9972);
            devI = (values[0] - 9972);
            devI = devI / 10;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 50 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI14 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI14 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI14 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI14 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); treeView1.Nodes[10].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 52);
            dev = Math.Abs(values[0] - 9967);
            devI = (values[0] - 9967);
            devI = devI / 10;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 50 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI15 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI15 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI15 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI15 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); treeView1.Nodes[10].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 53);
            dev = Math.Abs(values[0] - 9965);
            devI = (values[0] - 9965);
            devI = devI / 10;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 50 && !MODBUSMASTER.readerror)
            { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI16 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI16 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test AI16 (1000 Ohm)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " Ohm" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test\t\tAI16 (1000 Ohm)\t\tdev: " + dev_I + " Ohm" + "\t|BAD|" + "\r\n"); treeView1.Nodes[10].BackColor = Color.Red; ShowError(); }

            // Clears register 24 bit 0x0008, so TestDI starts with neither control source
            // connected.
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 24, 0x0008, 0x0000);
            TbLog.AppendText(DateTime.Now.ToString() + ": Disconnecting control resistance (AI9-AI16)\r\n");
            Thread.Sleep(500);
            #endregion
        }
        /// <summary>
        /// Checks all 32 digital inputs in two passes set by bits 0x0030 of fixture register 25.
        /// With 0x0020 the odd inputs must read on, and with 0x0010 the even ones. Input n is bit
        /// n−1 of board register 36, or bit n−17 of register 37; for example, DI5 is 0x0010 and
        /// DI18 is 0x0002. Only a set bit is checked. The node starts green, and any failure turns
        /// it red.
        /// </summary>
        private void TestDI()
        {
            // The inputs are read three seconds after the switching.
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0030, 0x0020);
            Thread.Sleep(3000);
            treeView1.Nodes[11].BackColor = Color.LightGreen;
            #region 0-16
            ModbusReadFunction(MODBUSSLAVE, 2, 36);

            if ((values[0] & 0x0001) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI1" + " \t\t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI1" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI1" + " \t\t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI1" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0004) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI3" + " \t\t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI3" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI3" + " \t\t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI3" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0010) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI5" + " \t\t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI5" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI5" + " \t\t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI5" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0040) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI7" + " \t\t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI7" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI7" + " \t\t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI7" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0100) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI9" + " \t\t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI9" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI9" + " \t\t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI9" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0400) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI11" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI11" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI11" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI11" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x1000) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI13" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI13" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI13" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI13" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x4000) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI15" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI15" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI15" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI15" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            // Register 37 holds DI17–DI32. Reading it replaces values[0], so all checks on
            // register 36 must stay before this read.
            ModbusReadFunction(MODBUSSLAVE, 2, 37);
            if ((values[0] & 0x0001) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI17" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI17" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI17" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI17" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0004) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI19" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI19" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI19" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI19" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0010) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI21" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI21" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI21" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI21" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0040) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI23" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI23" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI23" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI23" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0100) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI25" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI25" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI25" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI25" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0400) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI27" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI27" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI27" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI27" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x1000) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI29" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI29" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI29" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI29" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x4000) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI31" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI31" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI31" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI31" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            #endregion
            #region 1-15
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0030, 0x0010);
            Thread.Sleep(3000);

            ModbusReadFunction(MODBUSSLAVE, 2, 36);

            if ((values[0] & 0x0002) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI2" + " \t\t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI2" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI2" + " \t\t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI2" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0008) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI4" + " \t\t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI4" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI4" + " \t\t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI4" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0020) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI6" + " \t\t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI6" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI6" + " \t\t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI6" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0080) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI8" + " \t\t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI8" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI8" + " \t\t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI8" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0200) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI10" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI10" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI10" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI10" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0800) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI12" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI12" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI12" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI12" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x2000) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI14" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI14" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI14" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI14" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x8000) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI16" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI16" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI16" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI16" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSSLAVE, 2, 37);
            if ((values[0] & 0x0002) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI18" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI18" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI18" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI18" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0008) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI20" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI20" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI20" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI20" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0020) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI22" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI22" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI22" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI22" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0080) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI24" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI24" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI24" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI24" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0200) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI26" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI26" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI26" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI26" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0800) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI28" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI28" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI28" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI28" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x2000) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI30" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI30" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI30" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI30" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x8000) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI32" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI32" + " \t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DI32" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test " + "\t\tDI32" + " \t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[11].BackColor = Color.Red; ShowError(); }

            // Clears both bits of the 0x0030 field before returning.
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0x0030, 0x0000);
            #endregion
            Refresh();
        }

        /// <summary>
        /// Checks all 32 digital outputs: the board drives them and the fixture reads them back.
        /// 0x5555 in board registers 24 and 25 sets the even bit positions, so DO1–DO15 and
        /// DO17–DO31 must read on in fixture registers 36 and 37. 0xAAAA does the same for the
        /// even-numbered outputs. The bit mapping matches TestDI, and the outputs stay at 0xAAAA
        /// when the method returns.
        /// </summary>
        private void TestDO()
        {
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 24, 0xFFFF, 0x5555);
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 25, 0xFFFF, 0x5555);
            Thread.Sleep(3000);

            #region 0-16
            ModbusReadFunction(MODBUSMASTER, 2, 36);

            // Only a DO1 pass turns node 12 green, and every later failure turns it red.
            if ((values[0] & 0x0001) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO1" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO1" + " \t\t\t\t\t\t|OK|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.LightGreen; }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO1" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO1" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0004) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO3" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO3" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO3" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO3" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0010) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO5" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO5" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO5" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO5" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0040) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO7" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO7" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO7" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO7" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0100) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO9" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO9" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO9" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO9" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0400) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO11" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO11" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO11" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO11" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x1000) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO13" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO13" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO13" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO13" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x4000) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO15" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO15" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO15" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO15" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSMASTER, 2, 37);
            if ((values[0] & 0x0001) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO17" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO17" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO17" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO17" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0004) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO19" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO19" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO19" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO19" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0010) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO21" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO21" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO21" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO21" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0040) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO23" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO23" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO23" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO23" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0100) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO25" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO25" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO25" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO25" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }


            if ((values[0] & 0x0400) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO27" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO27" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO27" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO27" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x1000) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO29" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO29" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO29" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO29" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x4000) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO31" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO31" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO31" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO31" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }
            #endregion
            #region 1-15
            // The full-mask writes replace both registers, so the 0x5555 pattern is gone before
            // the even outputs are read.
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 24, 0xFFFF, 0xAAAA);
            ModbusMaskWriteFunction(MODBUSSLAVE, 2, 25, 0xFFFF, 0xAAAA);
            Thread.Sleep(3000);

            ModbusReadFunction(MODBUSMASTER, 2, 36);
            if ((values[0] & 0x0002) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO2" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO2" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO2" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO2" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0008) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO4" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO4" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO4" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO4" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0020) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO6" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO6" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO6" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO6" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0080) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO8" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO8" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO8" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO8" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0200) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO10" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO10" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO10" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO10" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0800) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO12" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO12" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO12" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO12" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x2000) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO14" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO14" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO14" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO14" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x8000) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO16" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO16" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO16" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO16" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            ModbusReadFunction(MODBUSMASTER, 2, 37);
            if ((values[0] & 0x0002) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO18" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO18" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO18" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO18" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0008) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO20" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO20" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO20" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO20" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0020) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO22" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO22" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO22" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO22" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0080) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO24" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO24" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO24" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO24" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0200) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO26" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO26" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO26" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO26" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x0800) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO28" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO28" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO28" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO28" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x2000) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO30" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO30" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO30" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO30" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }

            if ((values[0] & 0x8000) > 0) { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO32" + " \t\t|OK|" + "\r\n"); TbProtocol.AppendText("Test DO32" + " \t\t\t\t\t\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": Test DO32" + " \t\t|BAD|" + "\r\n"); TbProtocol.AppendText("Test DO32" + " \t\t\t\t\t\t|BAD|" + "\r\n"); treeView1.Nodes[12].BackColor = Color.Red; ShowError(); }


            #endregion
            Refresh();
        }
        /// <summary>
        /// Checks AO1–AO8. It writes 1636 and 2454 alternately into board registers 26 to 33, sets
        /// fixture registers 9 and 10 to 0x2222 (the pattern Calibration10VAI9 writes to the board
        /// for 0–10 V), waits three seconds and reads fixture registers 46 to 53. The expected
        /// readings alternate between 4000 and 6000, that is 4 V and 6 V in millivolts, within 150.
        /// The outputs keep these values afterwards.
        /// </summary>
        private void TestAO()
        {
            ModbusWriteFunction(MODBUSSLAVE, 2, 26, 1636);
            ModbusWriteFunction(MODBUSSLAVE, 2, 27, 2454);
            ModbusWriteFunction(MODBUSSLAVE, 2, 28, 1636);
            ModbusWriteFunction(MODBUSSLAVE, 2, 29, 2454);
            ModbusWriteFunction(MODBUSSLAVE, 2, 30, 1636);
            ModbusWriteFunction(MODBUSSLAVE, 2, 31, 2454);
            ModbusWriteFunction(MODBUSSLAVE, 2, 32, 1636);
            ModbusWriteFunction(MODBUSSLAVE, 2, 33, 2454);

            ModbusWriteFunction(MODBUSMASTER, 2, 9, 0x2222);
            ModbusWriteFunction(MODBUSMASTER, 2, 10, 0x2222);

            Thread.Sleep(3000);
            #region AO1-AO8

            ModbusReadFunction(MODBUSMASTER, 2, 46);

            // Example: 4100 counts give dev 100, under 150, shown as 0.100 V. 3840 gives dev 160
            // and fails, shown as -0.160 V.
            double dev = Math.Abs(values[0] - 4000);

            double devI = (values[0] - 4000);
            devI = devI / 1000;
            string dev_I = string.Format("{0:F3}", devI);

            // The node is set green before the first check, and only failures change it
            // afterwards.
            treeView1.Nodes[13].BackColor = Color.LightGreen;

            if (dev < 150 && !MODBUSMASTER.readerror) { TbLog.AppendText(DateTime.Now.ToString() + ": AO1 (4V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test AO1 (4V)" + "\t\t\t\tdev: " + dev_I + " V" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": AO1 (4V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test AO1 (4V)" + "\t\t\t\tdev: " + dev_I + " V" + "\t|BAD|" + "\r\n"); treeView1.Nodes[13].BackColor = Color.Red; ShowError(); }


            ModbusReadFunction(MODBUSMASTER, 2, 47);
            dev = Math.Abs(values[0] - 6000);

            devI = (values[0] - 6000);
            devI = devI / 1000;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 150 && !MODBUSMASTER.readerror) { TbLog.AppendText(DateTime.Now.ToString() + ": AO2 (6V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test AO2 (6V)" + "\t\t\t\tdev: " + dev_I + " V" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": AO2 (6V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test AO2 (6V)" + "\t\t\t\tdev: " + dev_I + " V" + "\t|BAD|" + "\r\n"); treeView1.Nodes[13].BackColor = Color.Red; ShowError(); }


            ModbusReadFunction(MODBUSMASTER, 2, 48);
            dev = Math.Abs(values[0] - 4000);

            devI = (values[0] - 4000);
            devI = devI / 1000;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 150 && !MODBUSMASTER.readerror) { TbLog.AppendText(DateTime.Now.ToString() + ": AO3 (4V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test AO3 (4V)" + "\t\t\t\tdev: " + dev_I + " V" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": AO3 (4V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test AO3 (4V)" + "\t\t\t\tdev: " + dev_I + " V" + "\t|BAD|" + "\r\n"); treeView1.Nodes[13].BackColor = Color.Red; ShowError(); }


            ModbusReadFunction(MODBUSMASTER, 2, 49);
            dev = Math.Abs(values[0] - 6000);

            devI = (values[0] - 6000);
            devI = devI / 1000;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 150 && !MODBUSMASTER.readerror) { TbLog.AppendText(DateTime.Now.ToString() + ": AO4 (6V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test AO4 (6V)" + "\t\t\t\tdev: " + dev_I + " V" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": AO4 (6V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test AO4 (6V)" + "\t\t\t\tdev: " + dev_I + " V" + "\t|BAD|" + "\r\n"); treeView1.Nodes[13].BackColor = Color.Red; ShowError(); }


            ModbusReadFunction(MODBUSMASTER, 2, 50);
            dev = Math.Abs(values[0] - 4000);

            devI = (values[0] - 4000);
            devI = devI / 1000;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 150 && !MODBUSMASTER.readerror) { TbLog.AppendText(DateTime.Now.ToString() + ": AO5 (4V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test AO5 (4V)" + "\t\t\t\tdev: " + dev_I + " V" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": AO5 (4V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test AO5 (4V)" + "\t\t\t\tdev: " + dev_I + " V" + "\t|BAD|" + "\r\n"); treeView1.Nodes[13].BackColor = Color.Red; ShowError(); }


            ModbusReadFunction(MODBUSMASTER, 2, 51);
            dev = Math.Abs(values[0] - 6000);

            devI = (values[0] - 6000);
            devI = devI / 1000;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 150 && !MODBUSMASTER.readerror) { TbLog.AppendText(DateTime.Now.ToString() + ": AO6 (6V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test AO6 (6V)" + "\t\t\t\tdev: " + dev_I + " V" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": AO6 (6V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test AO6 (6V)" + "\t\t\t\tdev: " + dev_I + " V" + "\t|BAD|" + "\r\n"); treeView1.Nodes[13].BackColor = Color.Red; ShowError(); }


            ModbusReadFunction(MODBUSMASTER, 2, 52);
            dev = Math.Abs(values[0] - 4000);

            devI = (values[0] - 4000);
            devI = devI / 1000;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 150 && !MODBUSMASTER.readerror) { TbLog.AppendText(DateTime.Now.ToString() + ": AO7 (4V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test AO7 (4V)" + "\t\t\t\tdev: " + dev_I + " V" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": AO7 (4V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test AO7 (4V)" + "\t\t\t\tdev: " + dev_I + " V" + "\t|BAD|" + "\r\n"); treeView1.Nodes[13].BackColor = Color.Red; ShowError(); }



            ModbusReadFunction(MODBUSMASTER, 2, 53);
            dev = Math.Abs(values[0] - 6000);

            devI = (values[0] - 6000);
            devI = devI / 1000;
            dev_I = string.Format("{0:F3}", devI);
            if (dev < 150 && !MODBUSMASTER.readerror) { TbLog.AppendText(DateTime.Now.ToString() + ": AO8 (6V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|OK|" + "\r\n"); TbProtocol.AppendText("Test AO8 (6V)" + "\t\t\t\tdev: " + dev_I + " V" + "\t|OK|" + "\r\n"); }
            else { TbLog.AppendText(DateTime.Now.ToString() + ": AO8 (6V)\t" + "Dev. pieces: " + dev.ToString() + "\t" + "Devi. range: " + dev_I + " V" + "\t" + "|BAD|" + "\r\n"); TbProtocol.AppendText("Test AO8 (6V)" + "\t\t\t\tdev: " + dev_I + " V" + "\t|BAD|" + "\r\n"); treeView1.Nodes[13].BackColor = Color.Red; ShowError(); }
            #endregion
            Refresh();
        }

        /// <summary>
        /// Ends the run. It switches channel 1 off, waits three seconds, returns the supply to
        /// local control with the SCPI local command, and then shows the verdict. A run without
        /// errors blinks register 33 with 0x0F00 twice at 100 ms and shows a green OK. A run with
        /// errors blinks three times at 200 ms and shows a red ERROR. Any exception is shown in a
        /// message box, and the rest of the method is skipped.
        /// </summary>
        private void EndTest()
        {
            try
            {
                FormStart.CalibratorPort.Write(":OUTP CH1,OFF\r\n");
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source OFF \r\n");
                Thread.Sleep(3000);

                FormStart.CalibratorPort.Write(":SYST:LOC\r\n");

                ModbusMaskWriteFunction(MODBUSMASTER, 2, 24, 0x0080, 0x0000);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 24, 0x0004, 0x0004);
                if (error == false)
                {

                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 33, 0xFFFF, 0x0F00);
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 33, 0xFFFF, 0x0000);
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 33, 0xFFFF, 0x0F00);
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 33, 0xFFFF, 0x0000);
                    BIGINFO.ForeColor = Color.Green; BIGINFO.Text = "OK";
                }
                else
                {
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 33, 0xFFFF, 0x0F00);
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 33, 0xFFFF, 0x0000);
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 33, 0xFFFF, 0x0F00);
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 33, 0xFFFF, 0x0000);
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 33, 0xFFFF, 0x0F00);
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 33, 0xFFFF, 0x0000);
                    BIGINFO.ForeColor = Color.Red; BIGINFO.Text = "ERROR!";
                }

                // Bit 0x0004 of register 24 stays set only while the verdict blinks, and is
                // cleared before removal is requested.
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 24, 0x0004, 0x0000);
                TbLog.AppendText(DateTime.Now.ToString() + ": Remove board... \r\n");
                // The power lines go above the step results, and BarCodeReadEnd later adds the
                // header above them.
                String PROTOCOL = TbProtocol.Text;
                this.TbProtocol.Text = MinPower + " \r\n";
                this.TbProtocol.AppendText(MaxPower + " \r\n");
                this.TbProtocol.AppendText(PROTOCOL);
            }
            catch (InvalidCastException)
            {
                MessageBox.Show("Resource selected must be a message-based session");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Marks the save step done and opens the scanner dialog non-modally, so Start continues at
        /// once. The protocol is written when the dialog closes, in BarCodeReadEnd.
        /// </summary>
        private void SaveProtocol()
        {
            treeView1.Nodes[15].Checked = false;
            treeView1.Nodes[15].BackColor = Color.LightGreen;
            TbLog.AppendText(DateTime.Now.ToString() + ": Scan serial number... \r\n");
            FormBarCode frm = new FormBarCode(6);
            frm.FormClosed += new FormClosedEventHandler(frmBarCode_FormClosed);
            frm.Show();
        }

        /// <summary>
        /// Records a failure. With FormStart.StopOnError set, it also unchecks nodes 0 to 14, so
        /// every remaining step in Start is skipped. Node 15 is left alone, so the protocol is
        /// still saved. Without StopOnError all later steps run, and only the error flag keeps the
        /// failure.
        /// </summary>
        private void ShowError()
        {
            if (FormStart.StopOnError)
            {
                treeView1.Nodes[0].Checked = false;
                treeView1.Nodes[1].Checked = false;
                treeView1.Nodes[2].Checked = false;
                treeView1.Nodes[3].Checked = false;
                treeView1.Nodes[4].Checked = false;
                treeView1.Nodes[5].Checked = false;
                treeView1.Nodes[6].Checked = false;
                treeView1.Nodes[7].Checked = false;
                treeView1.Nodes[8].Checked = false;
                treeView1.Nodes[9].Checked = false;
                treeView1.Nodes[10].Checked = false;
                treeView1.Nodes[11].Checked = false;
                treeView1.Nodes[12].Checked = false;
                treeView1.Nodes[13].Checked = false;
                treeView1.Nodes[14].Checked = false;
            }
            error = true;
        }
        #endregion
        #endregion

        /// <summary>
        /// Clears fixture registers 24 and 25 through ReadSettings. It then either waits for the
        /// Start button (manual start) or starts polling at once with the ReadStart timer.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {

            ReadSettings();

            if (FormStart.manualstart) { ReadStart.Enabled = false; BtStart.Visible = true; }
            else { ReadStart.Enabled = true; BtStart.Visible = false; }
            TbLog.Text = DateTime.Now.ToString() + ": Waiting for MXPLC Board... \r\n";

        }

        /// <summary>
        /// Starts polling for a board. The log line shows the port and baud settings with fixed
        /// framing text, and the conversion throws for the same bad baud values as in the
        /// constructor.
        /// </summary>
        private void BtStart_Click(object sender, EventArgs e)
        {
            ReadStart.Enabled = true;
            TbLog.AppendText(findsetting.FindValueOf("MasterCOM") + Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")) + " 8 None One");
        }

        #region Modbus function

        /// <summary>
        /// Writes one holding register with function 16. register is one-based, so SendFc16 gets
        /// register − 1: register 26 goes to address 25. The local values array keeps this write
        /// from disturbing the shared values field that reads rely on.
        /// </summary>
        private  void ModbusWriteFunction(Modbus_Poll_CS.modbus MODBUS, byte address, ushort register, ushort setvalue)
        {
            UInt16[] values = new ushort[1];
            values[0] = setvalue;
            MODBUS.SendFc16(address, (ushort)(register-1), 1, values);
            if (MODBUS.writeerror) 
            {
                ShowError();
            }
        }
        /// <summary>
        /// Reads one holding register with function 3 into the shared values field, and callers
        /// take the result from values[0]. The address is register − 1, as in the writes.
        /// </summary>
        private void ModbusReadFunction(Modbus_Poll_CS.modbus MODBUS, byte address, ushort register)
        {
            MODBUS.SendFc3(address, (ushort)(register-1), 1, ref values);
        }
        private void ModbusReadMultiFunction(Modbus_Poll_CS.modbus MODBUS, byte address, ushort register, ushort length)
        {
            MODBUS.SendFc3(address, (ushort)(register-1), length, ref values);
        }
        /// <summary>
        /// Read-modify-write of one register: reads it, clears the bits in mask, ORs in setvalue
        /// and writes it back. setvalue is not limited to mask, so any bit it carries outside mask
        /// is set too. Example: 0x8123 with mask 0x0FFF and setvalue 74 (0x004A) becomes 0x804A. A
        /// failed read or write is only logged with the link's status text; after a failed read
        /// only the full mask 0xFFFF is still written.
        /// </summary>
        private void ModbusMaskWriteFunction(Modbus_Poll_CS.modbus MODBUS, byte address, ushort register, ushort mask, ushort setvalue)
        {
            MODBUS.SendFc3(address, (ushort)(register-1), 1, ref values);
            values[0] &= (ushort)~mask;
            values[0] |= setvalue;
            if (MODBUS.readerror) { TbLog.AppendText(DateTime.Now.ToString() + "(" + MODBUS.modbusStatus + ") \r\n"); if (mask != 0xFFFF) return; }
            MODBUS.SendFc16(address, (ushort)( register-1), 1, values);
            if (MODBUS.writeerror) { TbLog.AppendText(DateTime.Now.ToString() + "(" + MODBUS.modbusStatus + ") \r\n"); }
        }
        #endregion

        /// <summary>
        /// Polls register 45 of MODBUSMASTER every 500 ms. A reading below 50, such as 12, stops
        /// the timer, clears both text boxes and runs the whole test inside this tick. Any other
        /// reading, such as 4000, only rewrites the waiting line with the value. The timer is not
        /// enabled again here after Start returns.
        /// </summary>
        private void ReadStart_Tick(object sender, EventArgs e)
        {
            ModbusReadFunction(MODBUSMASTER, 2, 45);
            if (values[0] < 50)
            {
                ReadStart.Enabled = false;
                TbLog.Clear();
                TbLog.Refresh();
                TbProtocol.Clear();
                TbProtocol.Refresh();
                Start();
            }
            else
            {
                TbLog.Clear();
                TbLog.Refresh();
                TbLog.Text = DateTime.Now.ToString() + ": Waiting for MXPLC Board... (" + values[0].ToString() + ") \r\n";
            }
        }

        /// <summary>
        /// Reads no settings: it clears every bit of fixture registers 24 and 25, with a full mask
        /// and value 0.
        /// </summary>
        private void ReadSettings()
        {
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 24, 0xFFFF, 0x0000);
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 25, 0xFFFF, 0x0000);
        }

        /// <summary>
        /// Waits for the board to be removed; a register 45 reading above 10000 closes the form.
        /// After a failed run it first shows FormRemoveBadPCB modally, with the timer paused so
        /// ticks do not pile up behind the dialog. The dialog returns on every tick until the
        /// reading exceeds 10000, and only then is the error flag cleared. Readings from 50 to
        /// 10000 neither start nor end a run.
        /// </summary>
        private void ReadEnd_Tick(object sender, EventArgs e)
        {
            if(error == true)
            {
                ReadEnd.Enabled = false;
                FormRemoveBadPCB frm = new FormRemoveBadPCB();
                frm.ShowDialog();
                ReadEnd.Enabled = true;
                ModbusReadFunction(MODBUSMASTER, 2, 45);
                if (values[0] > 10000) { ReadEnd.Enabled = false; error = false; Close(); }
            }
            else
            {
                ModbusReadFunction(MODBUSMASTER, 2, 45);
                if (values[0] > 10000) { ReadEnd.Enabled = false; Close(); }
            }
        }

        /// <summary>
        /// Closes both Modbus links when the form closes.
        /// </summary>
        private void FormMCIOII_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUSMASTER.Close();
            MODBUSSLAVE.Close();
        }

        /// <summary>
        /// Starts a command shell that launches a script from a fixed working directory as a
        /// separate process, and returns without waiting. The button is created hidden, so this
        /// runs only if the button is made visible.
        /// </summary>
        private void BtUploadDriver_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process UPLOAD = new System.Diagnostics.Process();
            UPLOAD.StartInfo.FileName = "CMD.exe";
            UPLOAD.StartInfo.Arguments = "/c START bootlpcxpresso hid";
            UPLOAD.StartInfo.UseShellExecute = false;
            UPLOAD.StartInfo.RedirectStandardOutput = true;
            UPLOAD.StartInfo.RedirectStandardInput = true;
            UPLOAD.StartInfo.ErrorDialog = false;
            UPLOAD.StartInfo.CreateNoWindow = true;
            UPLOAD.StartInfo.RedirectStandardError = true;
            //lpcxpresso 6.0.2_151
            UPLOAD.StartInfo.WorkingDirectory = "C:/nxp/LPCXpresso_6.0.2_151/lpcxpresso/bin/Scripts/";
            UPLOAD.Start();
        }

        private void ConnectRigolDP832A(string port)
        {
            while (true)
            {
                try
                {
                    if (FormStart.RIGOLDP832ASerialPort.IsOpen) { FormStart.RIGOLDP832ASerialPort.Close(); Thread.Sleep(100); }
                    FormStart.RIGOLDP832ASerialPort.PortName = port;
                    FormStart.RIGOLDP832ASerialPort.BaudRate = 9600;
                    FormStart.RIGOLDP832ASerialPort.Parity = Parity.None;
                    FormStart.RIGOLDP832ASerialPort.DataBits = 8;
                    FormStart.RIGOLDP832ASerialPort.StopBits = StopBits.One;
                    FormStart.RIGOLDP832ASerialPort.ReadTimeout = 500;
                    FormStart.RIGOLDP832ASerialPort.Open();
                    FormStart.RIGOLDP832ASerialPort.DiscardInBuffer();
                    FormStart.RIGOLDP832ASerialPort.DiscardOutBuffer();
                    Thread.Sleep(100);
                    FormStart.RIGOLDP832ASerialPort.Write("*IDN?\r\n");
                    Thread.Sleep(100);

                    string answer = FormStart.RIGOLDP832ASerialPort.ReadLine();

                    if (answer.Contains("RIGOL TECHNOLOGIES,DP832A"))
                    {
                        TbLog.Text = DateTime.Now.ToString() + ": RIGOL TECHNOLOGIES,DP832A  \r\n";
                        Thread.Sleep(100);
                        FormStart.RIGOLDP832ASerialPort.Write(":INST CH1\r\n");
                        Thread.Sleep(100);
                        FormStart.RIGOLDP832ASerialPort.Write(":CURR 1\r\n");
                        Thread.Sleep(100);
                        FormStart.RIGOLDP832ASerialPort.Write(":VOLT " + 24.ToString() + "\r\n");
                        Thread.Sleep(100);
                        FormStart.RIGOLDP832ASerialPort.Write(":OUTP CH1,ON\r\n");
                        Thread.Sleep(100);
                        FormStart.RIGOLDP832ASerialPort.Write(":SYST:LOC\r\n");
                    }
                    else {
                        TbLog.Text = DateTime.Now.ToString() + ": Waiting for connecting RIGOL DP832A...  \r\n";
                        TbLog.Refresh();
                        Thread.Sleep(1000);
                        Application.DoEvents();
                        continue;
                    }

                }
                catch
                {
                    TbLog.Text = DateTime.Now.ToString() + ": Waiting for connecting RIGOL DP832A...  \r\n";
                    TbLog.Refresh();
                    Thread.Sleep(1000);
                    Application.DoEvents();
                    continue;
                }
                break;
            }
        }
    }
}
