/*
 * Runs one test pass for a single board from two Windows Forms timers. ReadStart calls Start,
 * which runs the checked steps of the tree view in order. SaveProtocol turns on ReadEnd, which
 * polls the fieldbus until the board is gone and then closes the form. Every bus access goes
 * through the Modbus helper methods, which share one MODBUS connection and the one-element values
 * buffer, so a read result must be used before the next helper call. A failed step calls
 * ShowError, which sets the error flag read by EndTest and ReadEnd_Tick. All work runs on the UI
 * thread, so sleeps, the upload wait and modal dialogs block the screen.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Modbus_Poll_CS;

namespace AutoTester3
{
    public partial class FormP400 : Form
    {
        private delegate void BarCodeEnd();

        /// <summary>
        /// Set by ShowError on any failed step. ReadEnd_Tick reads it to choose the warning path
        /// and clears it only when the board is removed.
        /// </summary>
        private bool error = false;

        private TextBox TbLog;
        private FindSettings findsetting = new FindSettings();
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer2;
        private TextBox TbProtocol;
        private System.Windows.Forms.Timer ReadStart;
        private SplitContainer splitContainer3;
        private TreeView treeView1;
        /// <summary>
        /// Single bus connection shared by every helper below; it is closed in
        /// FormUI010_FormClosed.
        /// </summary>
        private modbus MODBUS = new modbus();
        private Button BtStart;
        /// <summary>
        /// Shared one-register buffer. ModbusReadFunction fills values[0], and
        /// ModbusMaskWriteFunction reads into it and then writes it back, so a caller must test
        /// values[0] right after a read, before another helper call overwrites it.
        /// </summary>
        private ushort[] values = new ushort[1];
        private System.Windows.Forms.Timer ReadEnd;
        /// <summary>
        /// Printed as the Module line at the top of each saved report.
        /// </summary>
        private string modulename = "P400";

        public FormP400()
        {
            InitializeComponent();
            MODBUS.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One);
        }

        /// <summary>
        /// Called on every ReadStart tick, with steps run in tree order. UploadLATTICE can call
        /// ShowError, which unchecks node 1 when StopOnError is set, so a failed upload then skips
        /// SaveProtocol in the same pass.
        /// </summary>
        private void Start()
        {
            treeView1.SelectedNode = null;
            if (treeView1.Nodes[0].Checked)
            {
                UploadLATTICE();
            }
            if (treeView1.Nodes[1].Checked)
            {
                SaveProtocol();
            }
        }

        private void UploadLATTICE()
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": LATTICE uploading...\r\n");
            string filename = FormStart.SAVEDATA[3];
            // Each of the two paths is wrapped in double quotes, so a value containing spaces
            // still reaches the tool as one argument.
            string arg = "\"" + FormStart.SAVEDATA[5] + "\" \"" + FormStart.SAVEDATA[7] + "\"";
            Process p = new Process();
            p.StartInfo.FileName = filename;
            p.StartInfo.Arguments = arg;
            p.StartInfo.WorkingDirectory = FormStart.SAVEDATA[3];
            p.EnableRaisingEvents = true;
            p.Start();
            // Blocks the UI thread, and with it both timers, until the tool exits.
            p.WaitForExit();
            // Exit code 1 counts as success; any other code, such as 0 or a killed tool's, counts
            // as failure.
            if (p.ExitCode != 1)
            {
                treeView1.Nodes[0].BackColor = Color.Red;
                TbLog.AppendText(DateTime.Now.ToString() + ": LATTICE uploading ended!\t\t\t|BAD|\r\n");
                treeView1.Refresh();
                ShowError();
            }
            if (p.ExitCode == 1)
            {
                treeView1.Nodes[0].BackColor = Color.LightGreen;
                TbLog.AppendText(DateTime.Now.ToString() + ": LATTICE uploading ended!\t\t\t|OK|\r\n");
                treeView1.Refresh();
            }
            TbLog.AppendText(DateTime.Now.ToString() + ": LATTICE uploading ended!\r\n");
        }

        private void StartModule()
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": UI Starting...\r\n");
            // Mask 0xFFFF replaces all of register 9 on unit 2, so it becomes 8 (bit 3 alone).
            // ReadEnd_Tick later writes it back to 0.
            ModbusMaskWriteFunction(2, 9, 0xFFFF, 1 << 3);//start module
            // Fixed 9 s pause on the UI thread after the start command.
            Thread.Sleep(9000);
        }

        private void TestDO()
        {
            // Register 7 on unit 1 is set to 1 for one second. Then bit 1 of register 12 on unit 2
            // decides the result, and values[0] still holds that read when it is tested.
            ModbusMaskWriteFunction(1, 7, 0xFFFF, 1);//LAMP ON
            Thread.Sleep(1000);
            ModbusReadFunction(2, 12);
            if ((values[0] & (1 << 1)) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO1 \t\t\t\t\t|OK|\r\n");
                TbProtocol.AppendText("Test DO1 \t\t\t\t\t\t|OK|\r\n");
                treeView1.Nodes[2].BackColor = Color.LightGreen;
                treeView1.Refresh();
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO1 \t\t\t\t\t|BAD|\r\n");
                TbProtocol.AppendText("Test DO1 \t\t\t\t\t\t|BAD|\r\n");
                treeView1.Nodes[2].BackColor = Color.Red;
                treeView1.Refresh();
                ShowError();
            }
            // Reached on both outcomes, so register 7 goes back to 0 after either result.
            ModbusMaskWriteFunction(1, 7, 0xFFFF, 0);//LAMP OFF
        }

        private void TestTemperature()
        {
            ModbusReadFunction(1, 17);
            // Casting to short sign-extends the raw register, so raw values above 0x7FFF become
            // negative temperatures.
            long xlong = (short)values[0];
            // (~x)+1 equals -x, so dividing by -100 gives x/100. A raw 2250 reads as 22.50 °C, and
            // a raw 0xFF9C (-100) reads as -1.00 °C.
            double val = Convert.ToDouble((~xlong) + 1) / -100;
            // Open range, so exactly 18.00 or 30.00 fails.
            if ((val < 30) & (val > 18))
            {

                TbLog.AppendText(DateTime.Now.ToString() + ": Test temperature " + string.Format("{0:F2}", val) + "°C\t\t\t|OK|\r\n");
                TbProtocol.AppendText("Test temperature \t\t\t\t\t|OK|\r\n");
                treeView1.Nodes[1].BackColor = Color.LightGreen;
                treeView1.Refresh();
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test temperature " + string.Format("{0:F2}", val) + "°C\t\t\t|BAD|\r\n");
                TbProtocol.AppendText("Test temperature \t\t\t\t\t|BAD|\r\n");
                treeView1.Nodes[1].BackColor = Color.Red;
                treeView1.Refresh();
            }
        }

        private void SetRegisterList()
        {
            // Register list file with one "address;value" pair per line, in decimal, with the
            // address counted from zero.
            StreamReader sr = new StreamReader(FormStart.SAVEDATA[15]);
            char[] sep = { ';' };
            string[] BusyReady;
            ushort addr = 0;
            ushort val = 0;
            treeView1.Nodes[2].BackColor = Color.LightGreen;
            treeView1.Refresh();

            // At most 500 lines are handled. The end-of-file branch, and with it the save step, is
            // only reached if the file ends within those 500 reads.
            for (ushort i = 0; i < 500; i++)
            {
                // Any parse or bus exception on a line is swallowed and that line is skipped,
                // though it still counts toward the 500.
                try
                {
                    string line = sr.ReadLine();
                    if (line != null)
                    {
                        BusyReady = line.Split(sep);
                        // The +1 turns the file's zero-based address into the one-based number
                        // ModbusWriteFunction expects, which subtracts 1 again: line "99;1500"
                        // writes 1500 to wire address 99. An address below -1 or a negative value
                        // makes a conversion throw, and the line is skipped.
                        addr = Convert.ToUInt16(Convert.ToInt16(BusyReady[0]) + 1);
                        val = Convert.ToUInt16(BusyReady[1]);
                        ModbusWriteFunction(1, addr, val);

                        // The outcome of the line is taken from MODBUS.writeerror after the write.
                        if (MODBUS.writeerror)
                        {
                            TbLog.AppendText(DateTime.Now.ToString() + ": Setting register: " + addr.ToString() + " : " + BusyReady[1] + " (dec) \t\t|BAD|\r\n");
                            TbProtocol.AppendText("Setting register: " + addr.ToString() + " : " + BusyReady[1] + " (dec) \t\t\t|BAD|\r\n");
                            treeView1.Nodes[2].BackColor = Color.Red;
                            treeView1.Refresh();
                            ShowError();
                        }
                        else
                        {
                            TbLog.AppendText(DateTime.Now.ToString() + ": Setting register: " + addr.ToString() + " : " + BusyReady[1] + " (dec) \t\t|OK|\r\n");
                            TbProtocol.AppendText("Setting register: " + addr.ToString() + " : " + BusyReady[1] + " (dec) \t\t\t|OK|\r\n");
                        }

                    }
                    else
                    {
                        // End of file: bit 0 of register 3 on unit 1 is set alone, the last
                        // address/value pair is written once more, and i = 500 ends the loop after
                        // this pass.
                        ModbusMaskWriteFunction(1, 3, 0x0001, 1 << 0);//save to na eeprom
                        ModbusWriteFunction(1, addr, val);
                        TbLog.AppendText(DateTime.Now.ToString() + ": Write to eeprom:  \t\t\t|OK|\r\n");
                        TbProtocol.AppendText("DRL file :\t" + FormStart.SAVEDATA[15] + "\r\n");
                        i = 500;
                    }
                }
                catch
                {
                }
            }
            sr.Close();
        }

        private void SetSettings()
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": Set address and baudrate... \r\n");

            var formSettings = new FormSettings();
            // Modal dialog; the address and baud code are read from FormStart only after it
            // closes.
            formSettings.ShowDialog();

            ModbusMaskWriteFunction(1, 3, 0x0001, 1 << 0);//save to na eeprom
            // The baud code goes in the high byte and the address in the low byte: code 13 with
            // address 5 gives (13 << 8) + 5 = 0x0D05.
            ushort set = (ushort)((FormStart.setbaudrate << 8) + FormStart.setaddress);

            // Mask 0xFFFF replaces all of register 4 with the packed word.
            ModbusMaskWriteFunction(1, 4, 0xFFFF, set);
            TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI address : " + FormStart.setaddress.ToString() + "  \t\t\t|OK|\r\n");
            // Codes 10 to 17 map to 1200 through 115200 baud. Any other code logs no baud line,
            // here or in SaveProtocol.
            if (FormStart.setbaudrate == 10)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI baudrate:1200 \t\t\t|OK|\r\n");
            }
            if (FormStart.setbaudrate == 11)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI baudrate:2400 \t\t\t|OK|\r\n");
            }
            if (FormStart.setbaudrate == 12)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI baudrate:4800 \t\t\t|OK|\r\n");
            }
            if (FormStart.setbaudrate == 13)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI baudrate:9600 \t\t\t|OK|\r\n");
            }
            if (FormStart.setbaudrate == 14)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI baudrate:19200 \t\t\t|OK|\r\n");
            }
            if (FormStart.setbaudrate == 15)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI baudrate:38400 \t\t\t|OK|\r\n");
            }
            if (FormStart.setbaudrate == 16)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI baudrate:57600 \t\t\t|OK|\r\n");
            }
            if (FormStart.setbaudrate == 17)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI baudrate:115200 \t\t\t|OK|\r\n");
            }
            treeView1.Nodes[3].BackColor = Color.LightGreen;
            treeView1.Refresh();
        }

        private void EndTest()
        {
            try
            {

                // Bits 8 to 11 of register 11 on unit 2, (1<<8)+(1<<9)+(1<<10)+(1<<11) = 0x0F00,
                // are switched on and off. A pass gives two 100 ms flashes, and a run with an
                // error gives three 200 ms flashes.
                if (!error)
                {
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, (1 << 8) + (1 << 9) + (1 << 10) + (1 << 11));//green & red
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0);
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, (1 << 8) + (1 << 9) + (1 << 10) + (1 << 11));//green & red
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0);
                }
                else
                {
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, (1 << 8) + (1 << 9) + (1 << 10) + (1 << 11));//green & red
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0);
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, (1 << 8) + (1 << 9) + (1 << 10) + (1 << 11));//green & red
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0);
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, (1 << 8) + (1 << 9) + (1 << 10) + (1 << 11));//green & red
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 11, 0xFFFF, 0);

                }
                TbLog.AppendText(DateTime.Now.ToString() + ": Remove board... \r\n");
                TbLog.Refresh();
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

        private void SaveProtocol()
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": Scan serial number... \r\n");
            // Modal scanner dialog; the serial number is read from FormStart.barcode after it
            // closes.
            var formBarCode = new FormBarCode(6);
            formBarCode.ShowDialog();
            // An empty and a null serial both count as no scan. With the non-short-circuit & both
            // sides run, but comparing null with "" does not throw.
            if ((FormStart.barcode != "") & (FormStart.barcode != null))
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Serial number: " + FormStart.barcode.ToString() + " \r\n");
                // Test lines already in the protocol box are kept and appended again after the new
                // header.
                string temp_prot = TbProtocol.Text;
                TbProtocol.Text = "Module:\t\t" + modulename + " \r\n";
                TbProtocol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                TbProtocol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                TbProtocol.AppendText("Address:\t" + FormStart.setaddress.ToString() + " \r\n");
                if (FormStart.setbaudrate == 10)
                {
                    TbProtocol.AppendText("Baudrate:\t1200  \r\n");
                }
                if (FormStart.setbaudrate == 11)
                {
                    TbProtocol.AppendText("Baudrate:\t2400  \r\n");
                }
                if (FormStart.setbaudrate == 12)
                {
                    TbProtocol.AppendText("Baudrate:\t4800  \r\n");
                }
                if (FormStart.setbaudrate == 13)
                {
                    TbProtocol.AppendText("Baudrate:\t9600  \r\n");
                }
                if (FormStart.setbaudrate == 14)
                {
                    TbProtocol.AppendText("Baudrate:\t19200  \r\n");
                }
                if (FormStart.setbaudrate == 15)
                {
                    TbProtocol.AppendText("Baudrate:\t38400  \r\n");
                }
                if (FormStart.setbaudrate == 16)
                {
                    TbProtocol.AppendText("Baudrate:\t57600  \r\n");
                }
                if (FormStart.setbaudrate == 17)
                {
                    TbProtocol.AppendText("Baudrate:\t115200  \r\n");
                }
                TbProtocol.AppendText(temp_prot);
                try
                {
                    string filePath = FormStart.SAVEDATA[11] + "\\" + FormStart.barcode.ToString() + ".txt";
                    var prot = new StringBuilder();
                    // When a report file already exists, the new report goes on top, followed by a
                    // separator line and then the old text, so the newest run comes first.
                    using (var reader = new StreamReader(filePath))
                    {
                        prot.AppendLine(TbProtocol.Text);
                        prot.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                        prot.Append(reader.ReadToEnd());
                        reader.Close();
                    }
                    using (var writer = new StreamWriter(filePath))
                    {
                        writer.Write(prot.ToString());
                    }
                }
                catch
                {
                    // Reached when the file cannot be read, for example on the first run for a
                    // serial. It writes only the current report, replacing any file at that path.
                    string filePath = FormStart.SAVEDATA[11] + "\\" + FormStart.barcode.ToString() + ".txt";
                    StreamWriter sw = new StreamWriter(filePath);
                    sw.WriteLine(TbProtocol.Text);
                    sw.Close();

                }
                treeView1.Nodes[1].BackColor = Color.LightGreen;
                treeView1.Refresh();
            }
            else
            {
                // No serial: the step is marked red and no file is written.
                treeView1.Nodes[1].BackColor = Color.Red;
                treeView1.Refresh();
            }
            // Runs whether or not a serial was given, and starts the removal poll in ReadEnd_Tick.
            ReadEnd.Enabled = true;
        }

        private void ShowError()
        {
            // With StopOnError set, both steps are unchecked so Start skips them from then on; the
            // error flag is set either way.
            if (FormStart.StopOnError == true)
            {
                treeView1.Nodes[0].Checked = false;
                treeView1.Nodes[1].Checked = false;
            }
            error = true;
        }

        //-- Suport funkcions -----------------------------------------
        private void FormMain_Load(object sender, EventArgs e)
        {
            // Manual mode waits for BtStart to enable ReadStart; otherwise the first tick comes
            // 500 ms after load.
            if (FormStart.manualstart)
            {
                ReadStart.Enabled = false;
                BtStart.Visible = true;
                TbLog.Text = DateTime.Now.ToString() + ": Waiting for button START...  \r\n";
            }
            else
            {
                ReadStart.Enabled = true;
                BtStart.Visible = false;
            }
        }

        private void BtStart_Click(object sender, EventArgs e)
        {
            ReadStart.Enabled = true;
            // Echoes the master port name and baud as FindValueOf returns them, with no timestamp
            // or line break.
            TbLog.AppendText(findsetting.FindValueOf("MasterCOM") + Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")) + " 8 None One");
        }

        private void ModbusWriteFunction(byte address, ushort register, ushort setvalue)
        {
            ushort[] arr = new ushort[1];
            arr[0] = setvalue;
            // Register numbers are one-based here and sent zero-based, so register 1 goes out as
            // 0. Register 0 would wrap to 65535 through the ushort cast.
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, arr);
            if (MODBUS.writeerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address + " Register:" + register + "Value:" + setvalue + " \r\n");
            }
        }

        private void ModbusReadFunction(byte address, ushort register)
        {
            // The result lands in values[0]; a failure also calls ShowError.
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            if (MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS READ ERROR! Address:" + address + " Register:" + register + " \r\n");
                ShowError();
            }
        }
        private void ModbusReadMultiFunction(byte address, ushort register, ushort length)
        {
            // Same as ModbusReadFunction, but asks for length registers into the shared values
            // buffer.
            MODBUS.SendFc3(address, (ushort)(register - 1), length, ref values);
            if (MODBUS.readerror)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS READ ERROR! Address:" + address + " Register:" + register + " \r\n");
                ShowError();
            }
        }

        private void ModbusMaskWriteFunction(byte address, ushort register, ushort mask, ushort setvalue)
        {
            // Read-modify-write: the bits in mask are cleared, then setvalue is ORed in. With
            // register 0x00F2, mask 0x0001 and setvalue 1, the word written is 0x00F3; with mask
            // 0xFFFF the result is just setvalue.
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            values[0] &= (ushort)~mask;
            values[0] |= setvalue;
            // When writeerror is set, or the read failed and the mask is not full (a full mask does
            // not use the read value), the write is skipped, leaving the register unchanged.
            if (MODBUS.writeerror || (MODBUS.readerror && mask != 0xFFFF))
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address + " Register:" + register + "Value:" + setvalue + " \r\n");
                ShowError();
            }
            else
            {
                MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
                if (MODBUS.writeerror)
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address + " Register:" + register + "Value:" + setvalue + " \r\n");
                    ShowError();
                }
            }
        }

        /// <summary>
        /// Fires every 500 ms while ReadStart is enabled.
        /// </summary>
        private void ReadStart_Tick(object sender, System.EventArgs e)
        {
            ReadStart.Enabled = false;
            Start();
        }

        private void ReadEnd_Tick(object sender, EventArgs e)
        {

            // The timer is stopped while the modal warning shows, so ticks do not stack more
            // boxes, and it is restarted before polling.
            if (error)
            {
                ReadEnd.Enabled = false;
                string message = "Check the PCB!";
                string caption = "Check the PCB!";
                MessageBoxButtons buttons = MessageBoxButtons.OK;
                MessageBoxIcon icon = MessageBoxIcon.Hand;
                DialogResult result = MessageBox.Show(message, caption, buttons, icon);
                ReadEnd.Enabled = true;
                // Bit 0 of register 12 on unit 2 reading 0 is taken as the board being removed.
                // Register 9 is then cleared, polling stops, error is reset and the form closes.
                ModbusReadFunction(2, 12);
                if ((values[0] & (1 << 0)) == 0)
                {
                    ModbusMaskWriteFunction(2, 9, 0xFFFF, 0);
                    ReadEnd.Enabled = false;
                    error = false;
                    Close();
                }
            }
            else
            {
                // Pass path: the same removal check every 2 s, without the warning.
                ModbusReadFunction(2, 12);
                if ((values[0] & (1 << 0)) == 0)
                {
                    ModbusMaskWriteFunction(2, 9, 0xFFFF, 0);
                    ReadEnd.Enabled = false;
                    Close();
                }
            }
        }

        private void FormUI010_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Releases the bus connection whenever the form closes, by any path.
            MODBUS.Close();
        }
    }
}
