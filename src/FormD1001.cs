/*
 * Runs one board through the test station from a single form. On load it powers the board from the
 * bench supply, and a 500 ms timer then polls a start bit on bus station 2 and calls Start, which
 * runs the steps ticked in the tree view in a fixed order. Every bus access goes through the read,
 * write and mask-write helpers, which share the one-element values buffer with their callers.
 * Failures pass through ShowError, which latches the shared error flag that EndTest, the e-mail
 * step and the 2 s removal timer act on later.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using Modbus_Poll_CS;
using System.Net.Mail;
using System.IO;
using System.Text;
using System.Drawing;
namespace AutoTester3
{
    public partial class FormD1001 : Form
    {
        /// <summary>
        /// Settings lookup, read for the bus port name and baud rate in the constructor and in
        /// BtStart_Click.
        /// </summary>
        FindSettings findsetting = new FindSettings();
        /// <summary>
        /// Shared receive buffer: ModbusReadFunction and ModbusMaskWriteFunction both overwrite
        /// values[0], and callers test it right after the call, so no other bus call may come
        /// between a read and its check.
        /// </summary>
        ushort[] values = new ushort[1];

        /// <summary>
        /// MODBUS 
        /// </summary>
        Modbus_Poll_CS.modbus MODBUS = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// Latched by ShowError and cleared only in the failure path of ReadEnd_Tick; it picks the
        /// blink pattern in EndTest, triggers the e-mail in Start and picks the branch in
        /// ReadEnd_Tick.
        /// </summary>
        bool error = false;
        /// <summary>
        /// Written into the report header and into the waiting message of the start poll.
        /// </summary>
        string modulename = "MC102";
        /// <summary>
        /// Value that register 1 of station 1 must return before any test step runs.
        /// </summary>
        int moduleid = 802;

        /// <summary>
        /// BCD words that SetRTC writes to registers 77 to 80, kept so TestRTC can compare the
        /// readback with exactly what was sent.
        /// </summary>
        long RTCvalue1;
        long RTCvalue2;
        long RTCvalue3;
        long RTCvalue4;
        /// <summary>
        /// INIT
        /// </summary>
        public FormD1001()
        {
            InitializeComponent();
            // The bus port is opened once with 8 data bits, no parity and one stop bit, and stays
            // open until FormMCIOII_FormClosed closes it.
            MODBUS.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);
        }
        #region TEST

        /// <summary>
        /// Node indexes 0 to 6 must match the node order built in InitializeComponent; reordering
        /// the nodes there changes which step each check box controls.
        /// </summary>
        private void Start()
        {
            treeView1.SelectedNode = null;

            if (treeView1.Nodes[0].Checked == true)
            {
                UploadNEC();

                // Repaints so the upload colours show before the following blocking bus calls.
                Refresh();
            }

            // Only bit 3 of register 9 on station 2 is set or cleared from this saved option; for
            // example, a read of 0x0014 becomes 0x001C when the bit is set and stays 0x0014 when
            // it is cleared.
            if (FormStart.SAVEDATA[17] == "true")
            {
                ModbusMaskWriteFunction(2, 9, 0b00001000, 0);
            }
            else
            {
                ModbusMaskWriteFunction(2, 9, 0b00001000, 0b00001000);
            }

            // Identity check on register 1 of station 1; on a mismatch ShowError latches the error
            // flag and every test step is skipped.
            ModbusReadFunction(1, 1);
            if (values[0] == moduleid)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MC102 communication  \t\t\t|OK|" + "\r\n");
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MC102 communication  \t\t\t|BAD|" + "\r\n");
                ShowError();
                // The jump still runs EndTest, the optional report save and the e-mail, so a board
                // that does not answer still gets a logged BAD result.
                goto stop;
            }


            // When StopOnError is on, ShowError may have unchecked these nodes during an earlier
            // step, so the later steps are skipped.
            if (treeView1.Nodes[1].Checked == true)
            {
                TestDI();
            }

            if (treeView1.Nodes[2].Checked == true)
            {
                TestDO();
            }

            if (treeView1.Nodes[3].Checked == true)
            {
                TestTemperature();
            }

            if (treeView1.Nodes[4].Checked == true)
            {
                SetRegisterList();
            }


            if (treeView1.Nodes[5].Checked == true)
            {
                SetSettings();
            }

            stop:

        
            EndTest();
            if (treeView1.Nodes[6].Checked == true)
            {
                SaveProtocol();
            }

            // Starts the 2 s poll in ReadEnd_Tick, which closes the form once the board has been
            // removed.
            ReadEnd.Enabled = true;
            if (error == true)
            {
                // The subject is the form's Name and the body is the whole log text.
                SendEmail(this.Name, TbLog.Text);
            }
        }

        /// <summary>
        /// Flashes firmware by running an external script with the newest hex file and waiting for
        /// its exit code. Register 9 on station 2 is overwritten as a whole, with 0x14 while
        /// flashing and 0x04 afterwards, so any bits set in it before the upload are replaced.
        /// </summary>
        private void UploadNEC()
        {
            ModbusMaskWriteFunction(2, 9, 0b1111111111111111, 0b00010100);

            TbLog.AppendText(DateTime.Now.ToString() + ": NEC minicube2 connected...\r\n");

            TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading...\r\n");

            // get the files in the directory and test last file which is the newest version
            string[] fileList = Directory.GetFiles(FormStart.SAVEDATA[9], "*.hex");
            // Needs at least one .hex file in the SAVEDATA[9] folder, because the last element is
            // taken next. Culture-invariant ordering makes the last entry the greatest name, for
            // example "fw_0102.hex" after "fw_0101.hex", so the newest version is picked only if
            // names sort in version order.
            Array.Sort(fileList, StringComparer.InvariantCulture);

            //use last file
            string file = fileList[fileList.Length - 1];

            // The chosen file path is recorded in the report.
            TbProtocol.AppendText("NEC Firmware:\t" + file + "\r\n");
            //Run script
            string exe = FormStart.SAVEDATA[3]; //cesta k ESA210scriptu


            // Each argument is wrapped in double quotes so that paths containing spaces reach the
            // script as single arguments.
            string command = "\"" + FormStart.SAVEDATA[5] + "\" \"" + FormStart.SAVEDATA[7] + "\" \"" + file + "\"";//cesta k UTB a k HEXu 


            Process p = new Process();

            p.StartInfo.FileName = exe;//EXE
            p.StartInfo.Arguments = command;//PŘÍKAZY
            p.StartInfo.WorkingDirectory = FormStart.SAVEDATA[3]; //SPUŠTĚNÍ W ADRESÁŘI
            p.EnableRaisingEvents = true;
            p.Start();
            // WaitForExit returns after at most 25000 ms, and the exit code is read after that.
            p.WaitForExit(25000);


            KillProcess killprogram = new KillProcess("qbp");
            KillProcess killprogram2 = new KillProcess("Script_NEC_universal");

                // valodace kontrola data


                if (p.ExitCode != 1 && p.ExitCode != 2)
                {
                    treeView1.Nodes[0].BackColor = Color.Red;//ERROR
                    TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error!\t\t\t|BAD|" + "\r\n");
                    treeView1.Refresh();

                    ShowError();
                }

                if (p.ExitCode == 2)
                {
                    treeView1.Nodes[0].BackColor = Color.Red;
                    // Exit code 2 is logged as missing programmer software and counts as a
                    // failure.
                    TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading error! - Programmer software not founded! \t\t\t|BAD|" + "\r\n");
                    treeView1.Refresh();
                    ShowError();
                }
                else if (p.ExitCode == 1)
                {
                    // Exit code 1 is the only value that marks the upload as passed.
                    treeView1.Nodes[0].BackColor = Color.LightGreen;
                    TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading ended!\t\t\t|OK|" + "\r\n");
                    treeView1.Refresh();
                }


            p.Dispose();

            // END
            ModbusMaskWriteFunction(2, 9, 0b1111111111111111, 0b00000100);
            TbLog.AppendText(DateTime.Now.ToString() + ": NEC minicube2 disconnected...\r\n");

            TbLog.AppendText(DateTime.Now.ToString() + ": NEC uploading ended!\r\n");
        }

        /// <summary>
        /// Sends the log over SMTP at MailHost:MailPort without TLS, with a 10 s timeout. SendAsync returns
        /// at once, so Start goes on while the message is sent.
        /// </summary>
        private void SendEmail(string subject, string body)
        {
            MailAddress from = new MailAddress(FormStart.kazetaNAME + "@alrator.example", FormStart.kazetaNAME);
            // The recipient's display name is the form's Text caption.
            MailAddress to = new MailAddress("tester@alrator.example", Text);

            SmtpClient sc = new SmtpClient();
            sc.Host = new FindSettings().FindValueOf("MailHost");
            sc.Port = Convert.ToInt32(new FindSettings().FindValueOf("MailPort"));
            sc.EnableSsl = false;
            sc.Timeout = 10000;

            MailMessage m = new MailMessage(from, to);
            m.Subject = subject;
            m.Body = body;

            sc.SendAsync(m, null);
        }

        /// <summary>
        /// Power-cycles the board through register 9 on station 2: it clears the whole register,
        /// waits 9 s, writes 0x08, then waits 15 s before returning, blocking the UI thread for
        /// about 24 s.
        /// </summary>
        private void Restart()
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": MC102 restarting...\r\n");
            ModbusMaskWriteFunction(2, 9, 0b1111111111111111, 0); //master OFF 
            Thread.Sleep(9000);
            ModbusMaskWriteFunction(2, 9, 0b1111111111111111, 0b00001000); //master ON 
            Thread.Sleep(15000);
        }

        /// <summary>
        /// Checks the input and output in three phases using stations 1 and 2. With the stimulus
        /// off, the input bit and the output echo must both read 0. With the stimulus on, both must
        /// read 1. The stimulus registers are then restored. The method also colours node 2 and
        /// writes the DO lines of the report.
        /// </summary>
        private void TestDI()
        {

            //BOARD OFF
            ModbusReadFunction(1, 7);
            // 0b00001000000000 is bit 9 (value 512) of register 7 on station 1, and it must be
            // clear in the off phase.
            if ( (values[0] & 0b00001000000000) == 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI OFF\t\t\t\t\t|OK|" + "\r\n");
                TbProtocol.AppendText("Test DI \t\t\t\t\t\t|OK|" + "\r\n");
                treeView1.Nodes[1].BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI OFF\t\t\t\t\t|BAD|" + "\r\n");
                TbProtocol.AppendText("Test DI \t\t\t\t\t\t|BAD|" + "\r\n");
                treeView1.Nodes[1].BackColor = Color.Red;//ERROR
                ShowError();
            }

            //BOARD OFF TEST
            ModbusMaskWriteFunction(1, 10, 0b10, 0b00010);
            // Bit 1 of register 10 was set just above, and register 11 is set to 100. After 5 s,
            // bit 1 of register 12 on station 2 must read 0.
            ModbusMaskWriteFunction(1, 11, 0b1111111111111111, 100);
            Thread.Sleep(5000);
            ModbusReadFunction(2, 12);
            if ((values[0] & 0b00010)==0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO OFF\t\t\t\t\t|OK|" + "\r\n");
                TbProtocol.AppendText("Test DO \t\t\t\t\t\t|OK|" + "\r\n");
                treeView1.Nodes[2].BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO OFF\t\t\t\t\t|BAD|" + "\r\n");
                TbProtocol.AppendText("Test DO \t\t\t\t\t\t|BAD|" + "\r\n");
                treeView1.Nodes[2].BackColor = Color.Red;//ERROR
                ShowError();
            }

            //BOARD ON
            ModbusMaskWriteFunction(2, 9, 0b01000000, 0b01000000);
            // Bit 6 of register 9 on station 2 is now set. Register 10 of station 1 is overwritten
            // with 0x0002 and register 11 with 0. After 5 s, bit 9 of register 7 and bit 1 of
            // register 12 on station 2 must both read 1.
            ModbusMaskWriteFunction(1, 10, 0b1111111111111111, 0b00000010);
            ModbusMaskWriteFunction(1, 11, 0b1111111111111111, 0b0000000000000000);
            Thread.Sleep(5000);
             ModbusReadFunction(1, 7);
            if ((values[0] & 0b00001000000000) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI ON\t\t\t\t\t|OK|" + "\r\n");
                TbProtocol.AppendText("Test DI \t\t\t\t\t\t|OK|" + "\r\n");
                treeView1.Nodes[1].BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DI ON\t\t\t\t\t|BAD|" + "\r\n");
                TbProtocol.AppendText("Test DI \t\t\t\t\t\t|BAD|" + "\r\n");
                treeView1.Nodes[1].BackColor = Color.Red;//ERROR
                ShowError();
            }

            // Register 12 is read again here because the previous read replaced values[0] with
            // register 7.
            ModbusReadFunction(2, 12);
            if ((values[0] & 0b00010) > 0)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO ON\t\t\t\t\t|OK|" + "\r\n");
                TbProtocol.AppendText("Test DO \t\t\t\t\t\t|OK|" + "\r\n");
                treeView1.Nodes[2].BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test DO ON\t\t\t\t\t|BAD|" + "\r\n");
                TbProtocol.AppendText("Test DO \t\t\t\t\t\t|BAD|" + "\r\n");
                treeView1.Nodes[2].BackColor = Color.Red;//ERROR
                ShowError();
            }

            // Puts the three stimulus registers back to their off-phase values.
            ModbusMaskWriteFunction(2, 9, 0b01000000, 0);
            ModbusMaskWriteFunction(1, 10, 0b10, 0b00010);
            ModbusMaskWriteFunction(1, 11, 0b1111111111111111, 100);

        }
        private void TestDO()
        {
        }


        /// <summary>
        /// Only readings strictly between 18 and 35 degrees pass; the value is logged with two
        /// decimals.
        /// </summary>
        private void TestTemperature()
        {
            ModbusReadFunction(1, 21);
            // Casting to Int16 first keeps negative readings, so a raw 0xFF38 becomes -200. Then
            // ~temp + 1 equals -temp, and dividing by -100 yields temp / 100: a raw 2345 gives
            // 23.45, which passes.
            long temp = (long)(Int16)values[0];

            double temp2 = Convert.ToDouble(~temp + 1) / -100;

            if (temp2 < 35 & temp2 > 18)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test temperature " + string.Format("{0:F2}", temp2) + "°C\t\t\t|OK|" + "\r\n");
                TbProtocol.AppendText("Test temperature \t\t\t\t\t|OK|" + "\r\n");
                treeView1.Nodes[3].BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test temperature " + string.Format("{0:F2}", temp2) + "°C\t\t\t|BAD|" + "\r\n");
                TbProtocol.AppendText("Test temperature \t\t\t\t\t|BAD|" + "\r\n");
                treeView1.Nodes[3].BackColor = Color.Red;//ERROR
                ShowError();
            }
        }

        /// <summary>
        /// Writes the PC clock as packed BCD to registers 77 to 80 on station 1. Each write is
        /// preceded by the same bit-0 write to register 3 and followed by a 300 ms pause. Weekdays
        /// are numbered 1 for Monday through 7 for Sunday. For example, minute 37 and second 42
        /// give (3&lt;&lt;12)|(7&lt;&lt;8)|(4&lt;&lt;4)|(2+1) = 0x3743, so the seconds units digit
        /// is stored one higher, and a second ending in 9 puts 0xA in that nibble. Hour 14 on a
        /// Wednesday gives 0x0314.
        /// </summary>
        private void SetRTC()
        {

            int day = 1; //monday = 1

            if (DateTime.Now.DayOfWeek.ToString() == "Monday")
            {
                day = 1;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Tuesday")
            {
                day = 2;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Wednesday")
            {
                day = 3;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Thursday")
            {
                day = 4;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Friday")
            {
                day = 5;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Saturday")
            {
                day = 6;
            }
            else if (DateTime.Now.DayOfWeek.ToString() == "Sunday")
            {
                day = 7;
            }
            else
            {
                day = 1;
            }


            RTCvalue1 = (((DateTime.Now.Minute / 10) << 12) | ((DateTime.Now.Minute % 10) << 8) | ((DateTime.Now.Second / 10) << 4) | (DateTime.Now.Second % 10 + 1));
            ModbusMaskWriteFunction(1, 3, 1, 1);
            ModbusMaskWriteFunction(1, 77, 0b1111111111111111, (ushort)RTCvalue1);
            Thread.Sleep(300);

            RTCvalue2 = (day << 8 | ((DateTime.Now.Hour / 10) << 4 | (DateTime.Now.Hour % 10)));
            ModbusMaskWriteFunction(1, 3, 1, 1);
            ModbusMaskWriteFunction(1, 78, 0b1111111111111111, (ushort)RTCvalue2);
            Thread.Sleep(300);

            RTCvalue3 = (((DateTime.Now.Month / 10) << 12) | ((DateTime.Now.Month % 10) << 8) | ((DateTime.Now.Day / 10 << 4) | (DateTime.Now.Day % 10)));
            ModbusMaskWriteFunction(1, 3, 1, 1);
            ModbusMaskWriteFunction(1, 79, 0b1111111111111111, (ushort)RTCvalue3);
            Thread.Sleep(300);

            // The year is stored as the two BCD digits of the years after 2000, and register 79
            // holds month and day as 0xMMDD.
            RTCvalue4 = (((DateTime.Now.Year - 2000) / 10 << 4) | ((DateTime.Now.Year - 2000) % 10));
            ModbusMaskWriteFunction(1, 3, 1, 1);
            ModbusMaskWriteFunction(1, 80, 0b1111111111111111, (ushort)RTCvalue4);
            Thread.Sleep(300);


            TbLog.AppendText(DateTime.Now.ToString() + ": Set RTC "+ RTCvalue4.ToString()+ " " + RTCvalue3.ToString() + " "+ RTCvalue2.ToString() + " " + RTCvalue1.ToString() + " \t\t\t|OK|" + "\r\n");
            treeView1.Nodes[1].BackColor = Color.LightGreen;
        }

        /// <summary>
        /// Reads registers 77 to 80 back and compares each with the value SetRTC stored. Only
        /// register 78 (weekday and hour) logs an OK line; the other three log only on a mismatch.
        /// It must run after SetRTC on the same form, because the RTC fields start at 0.
        /// </summary>
        private void TestRTC()
        {
            ModbusReadFunction(1, 77);
            if ((long)values[0] != RTCvalue1)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test RTC " + values[0].ToString() + "\t\t|BAD|" + "\r\n");
                TbProtocol.AppendText("Test RTC \t\t\t\t\t\t|BAD|" + "\r\n");
                treeView1.Nodes[5].BackColor = Color.Red;//ERROR
                ShowError();
            }

            ModbusReadFunction(1, 78);
            if ((long)values[0] == RTCvalue2)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test RTC " + values[0].ToString() + "\t\t|OK|" + "\r\n");
                TbProtocol.AppendText("Test RTC \t\t\t\t\t\t|OK|" + "\r\n");
                treeView1.Nodes[5].BackColor = Color.LightGreen;
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test RTC " + values[0].ToString() + "\t\t|BAD|" + "\r\n");
                TbProtocol.AppendText("Test RTC \t\t\t\t\t\t|BAD|" + "\r\n");
                treeView1.Nodes[5].BackColor = Color.Red;//ERROR
                ShowError();
            }

            ModbusReadFunction(1, 79);
            if ((long)values[0] != RTCvalue3)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test RTC " + values[0].ToString() + "\t\t|BAD|" + "\r\n");
                TbProtocol.AppendText("Test RTC \t\t\t\t\t\t|BAD|" + "\r\n");
                treeView1.Nodes[5].BackColor = Color.Red;//ERROR
                ShowError();
            }

            ModbusReadFunction(1, 80);
            if ((long)values[0] != RTCvalue4)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Test RTC " + values[0].ToString() + "\t\t|BAD|" + "\r\n");
                TbProtocol.AppendText("Test RTC \t\t\t\t\t\t|BAD|" + "\r\n");
                treeView1.Nodes[5].BackColor = Color.Red;//ERROR
                ShowError();
            }
        }

        /// <summary>
        /// Shows the result and blinks by writing 0xF00 (0b11110000 &lt;&lt; 4) and then 0 to
        /// register 11 on station 2: two 100 ms pulses on a pass, three 200 ms pulses on a failure.
        /// Any exception is caught and shown in a message box, so Start still goes on to the report
        /// step.
        /// </summary>
        private void EndTest()
        {
            try
            {
                if (error == false)
                {
                    BtInfo.BackColor = Color.Green;
                    BtInfo.Text = "OK";
                    BtInfo.Visible = true;
                    ModbusMaskWriteFunction(2, 11, 0b1111111111111111, 0b11110000 << 4); /// LED 2 BLINK
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 11, 0b1111111111111111, 0); /// LED 2 BLINK
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 11, 0b1111111111111111, 0b11110000 << 4); /// LED 2 BLINK
                    Thread.Sleep(100);
                    ModbusMaskWriteFunction(2, 11, 0b1111111111111111, 0); /// LED 2 BLINK
                }
                else
                {
                    BtInfo.BackColor = Color.Red;
                    BtInfo.Text = "ERROR";
                    BtInfo.Visible = true;
                    ModbusMaskWriteFunction(2, 11, 0b1111111111111111, 0b11110000<<4); /// LED 2 BLINK
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 11, 0b1111111111111111, 0); /// LED 2 BLINK
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 11, 0b1111111111111111, 0b11110000 << 4); /// LED 2 BLINK
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 11, 0b1111111111111111, 0); /// LED 2 BLINK
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 11, 0b1111111111111111, 0b11110000 << 4); /// LED 2 BLINK
                    Thread.Sleep(200);
                    ModbusMaskWriteFunction(2, 11, 0b1111111111111111, 0); /// LED 2 BLINK
                    Thread.Sleep(200);
                }

                TbLog.AppendText(DateTime.Now.ToString() + ": Remove board... \r\n");
                TbLog.Refresh();


            }
            catch (InvalidCastException)
            {
                MessageBox.Show("Resource selected must be a message-based session");
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        private delegate void BarCodeEnd();

        /// <summary>
        /// Asks for the serial number through a modal barcode form that leaves the result in
        /// FormStart.barcode. A null or empty result turns node 6 red, and nothing is saved.
        /// </summary>
        private void SaveProtocol()
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": Scan serial number... \r\n");
            FormBarCode BARCODE = new FormBarCode(6);
            BARCODE.ShowDialog();
            //SERIAL NUMBER



            // IF FORM CLOSE
            if (FormStart.barcode != "" && FormStart.barcode != null)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Serial number: " + FormStart.barcode.ToString() + " \r\n");

                // The step lines gathered so far are kept so the header can be placed in front of
                // them.
                string textNoHeader = TbProtocol.Text;

                TbProtocol.Text = "Module:\t\t" + modulename + " \r\n";
                TbProtocol.AppendText("Serial number:\t" + FormStart.barcode.ToString() + " \r\n");
                TbProtocol.AppendText("Date:\t\t" + DateTime.Now.ToString() + " \r\n");
                TbProtocol.AppendText("Address:\t" + FormStart.setaddress.ToString() + " \r\n");

                // Baud codes 10 to 17 map to 1200 through 115200, and any other code writes no
                // baud line.
                if (FormStart.setbaudrate == 10)
                {
                    TbProtocol.AppendText("Baudrate:\t1200  \r\n");
                }
                else if (FormStart.setbaudrate == 11)
                {
                    TbProtocol.AppendText("Baudrate:\t2400  \r\n");
                }
                else if (FormStart.setbaudrate == 12)
                {
                    TbProtocol.AppendText("Baudrate:\t4800  \r\n");
                }
                else if (FormStart.setbaudrate == 13)
                {
                    TbProtocol.AppendText("Baudrate:\t9600  \r\n");
                }
                else if (FormStart.setbaudrate == 14)
                {
                    TbProtocol.AppendText("Baudrate:\t19200  \r\n");
                }
                else if (FormStart.setbaudrate == 15)
                {
                    TbProtocol.AppendText("Baudrate:\t38400  \r\n");
                }
                else if (FormStart.setbaudrate == 16)
                {
                    TbProtocol.AppendText("Baudrate:\t57600  \r\n");
                }
                else if (FormStart.setbaudrate == 17)
                {
                    TbProtocol.AppendText("Baudrate:\t115200  \r\n");
                }



                TbProtocol.AppendText(textNoHeader);

                try
                {
                    // There is one file per serial number in the SAVEDATA[11] folder. The newest
                    // report goes on top, followed by a separator and the earlier content. On a
                    // board's first test the file does not exist, so opening the reader throws and
                    // the catch block creates the file with the new report alone.
                    string filePath = FormStart.SAVEDATA[11] + "\\" + FormStart.barcode.ToString() + ".txt";
                    var filedata = new StringBuilder();

                    //Read old file
                    using (StreamReader sr = new StreamReader(filePath))
                    {
                        filedata.AppendLine(TbProtocol.Text);
                        filedata.AppendLine("= = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = = \r\n");
                        filedata.Append(sr.ReadToEnd());
                        sr.Close();
                    }
                    // create new file with new data
                    using (StreamWriter sw = new StreamWriter(filePath))
                    {
                        // This runs only after the reader's using block has closed the file, so
                        // the same path can be reopened and overwritten.
                        sw.Write(filedata.ToString());
                    }
                }
                catch
                {
                    string path = FormStart.SAVEDATA[11] + "\\" + FormStart.barcode.ToString() + ".txt";
                    StreamWriter sw = new StreamWriter(path);

                    sw.WriteLine(TbProtocol.Text);
                    sw.Close();
                }
                treeView1.Nodes[6].BackColor = Color.LightGreen;
                treeView1.Refresh();
            }
            else
            {
                treeView1.Nodes[6].BackColor = Color.Red;
                treeView1.Refresh();
            }
        }

        /// <summary>
        /// Latches the failure. With StopOnError on, it also unchecks nodes 0 to 5 so Start skips
        /// every later step, while node 6 stays checked so the report is still saved. The calling
        /// step itself runs to its end.
        /// </summary>
        private void ShowError()
        {
            if (FormStart.StopOnError == true)
            {
                treeView1.Nodes[0].Checked = false;
                treeView1.Nodes[1].Checked = false;
                treeView1.Nodes[2].Checked = false;
                treeView1.Nodes[3].Checked = false;
                treeView1.Nodes[4].Checked = false;
                treeView1.Nodes[5].Checked = false;
            }
            error = true;
        }

        /// <summary>
        /// Writes register values from the semicolon-separated file named in SAVEDATA[15], one
        /// "register;value" pair per line, for up to 500 lines. Node 4 starts green and turns red
        /// on the first failed write.
        /// </summary>
        private void SetRegisterList()
        {

            StreamReader sr = new StreamReader(FormStart.SAVEDATA[15]);
            char[] charD = new char[] { ';' };
            string[] strN;
            ushort register = 0;
            ushort setvalue = 0;

            treeView1.Nodes[4].BackColor = Color.LightGreen;
            TbProtocol.AppendText("DRL file :\t" + FormStart.SAVEDATA[15] + "\r\n");
            treeView1.Refresh();
            for (ushort i = 0; i < 500; i++)
            {
                // Any exception on a line, such as a missing field or a bad number, is swallowed,
                // and that line is skipped without a log entry.
                try
                {
                    string line = sr.ReadLine();

                    if (line != null)
                    {
                        strN = line.Split(charD);
                        // Register numbers in the file are zero-based. For example, "10;500"
                        // becomes register 11, which ModbusWriteFunction turns back into protocol
                        // address 10 with value 500.
                        register = Convert.ToUInt16(Convert.ToInt16(strN[0]) + 1);
                        setvalue = Convert.ToUInt16(strN[1]);
                        ModbusWriteFunction(1, register, setvalue);
                        // writeerror reflects the write just made by the bus object.
                        if (MODBUS.writeerror == true)
                        {
                            TbLog.AppendText(DateTime.Now.ToString() + ": Setting register: " + register + " : " + strN[1] + " (dec) \t\t|BAD|" + "\r\n");
                            TbProtocol.AppendText("Setting register: " + register + " : " + strN[1] + " (dec) \t\t\t|BAD|" + "\r\n");
                            treeView1.Nodes[4].BackColor = Color.Red;//ERROR
                            treeView1.Refresh();
                            ShowError();
                        }
                        else
                        {
                            TbLog.AppendText(DateTime.Now.ToString() + ": Setting register: " + register + " : " + strN[1] + " (dec) \t\t|OK|" + "\r\n");
                            TbProtocol.AppendText("Setting register: " + register + " : " + strN[1] + " (dec) \t\t\t|OK|" + "\r\n");
                        }
                    }
                    else
                    {
                        // At end of file, the bit-0 write to register 3 is made, the last pair is
                        // written again, and i = 500 ends the loop.
                        ModbusMaskWriteFunction(1, 3, 1, 1);
                        ModbusWriteFunction(1, register, setvalue);
                        if (MODBUS.writeerror == false)
                        {
                            TbLog.AppendText(DateTime.Now.ToString() + ": Write to eeprom:  \t\t\t\t|OK|" + "\r\n");
                        }
                        else
                        {
                            TbLog.AppendText(DateTime.Now.ToString() + ": Write to eeprom:  \t\t\t\t|BAD|" + "\r\n");
                            treeView1.Nodes[4].BackColor = Color.Red;//ERROR
                            treeView1.Refresh();
                            ShowError();
                        }
                        i = 500;
                    }
                }

                catch
                {
                    
                }
            }
            sr.Close();
        }
        #region setaddress
        /// <summary>
        /// Shows the settings form, which leaves the chosen address and baud code in FormStart. The
        /// bit-0 write to register 3 comes first, as in the other stores.
        /// </summary>
        private void SetSettings()
        {
            TbLog.AppendText(DateTime.Now.ToString() + ": Set address and baudrate... \r\n");
            FormSettings setting = new FormSettings();
            setting.ShowDialog();
            ModbusMaskWriteFunction(1, 3, 1, 1);
            // The baud code goes in the high byte and the address in the low byte: code 13 with
            // address 5 gives 0x0D05 = 3333, written to register 4 of station 1.
            ushort setvalue = (ushort)((FormStart.setbaudrate << 8) + FormStart.setaddress);
            ModbusMaskWriteFunction(1, 4, 0b1111111111111111, setvalue);

            TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI address : " + FormStart.setaddress + "  \t\t\t|OK|" + "\r\n");
            // The log line is chosen from the same 10-to-17 code table as the report header.
            if (FormStart.setbaudrate == 10)
            {
            TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI address : Baudrate:1200 \t\t|OK|" + "\r\n");
            }
            else if (FormStart.setbaudrate == 11)
            {
            TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI address : Baudrate:2400 \t\t|OK|" + "\r\n");
            }
            else if (FormStart.setbaudrate == 12)
            {
            TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI address : Baudrate:4800 \t\t|OK|" + "\r\n");
            }
            else if (FormStart.setbaudrate == 13)
            {
            TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI address : Baudrate:9600 \t\t|OK|" + "\r\n");
            }
            else if (FormStart.setbaudrate == 14)
            {
            TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI address : Baudrate:19200 \t\t|OK|" + "\r\n");
            }
            else if (FormStart.setbaudrate == 15)
            {
            TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI address : Baudrate:38400 \t\t|OK|" + "\r\n");
            }
            else if (FormStart.setbaudrate == 16)
            {
            TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI address : Baudrate:57600 \t\t|OK|" + "\r\n");
            }
            else if (FormStart.setbaudrate == 17)
            {
            TbLog.AppendText(DateTime.Now.ToString() + ": Setting UI address : Baudrate:115200 \t\t|OK|" + "\r\n");
            }
            treeView1.Nodes[5].BackColor = Color.LightGreen;
            treeView1.Refresh();
        }
        #endregion
        #endregion

        #region FORM -- INIT ETC...
        /// <summary>
        /// Blocks until the bench supply on COM6 answers, then writes 4 to register 9 of station 2.
        /// The register-list and settings check boxes are set from the saved options, where the
        /// string "false" in SAVEDATA[15] means there is no register file.
        /// </summary>
        private void FormMain_Load(object sender, EventArgs e)
        {
         
            this.ConnectRigolDP832A("COM6");
            KillProcess killprogram = new KillProcess("qbp");
          
            ModbusMaskWriteFunction(2, 9, 0b1111111111111111, 4); //master ON 
            if (FormStart.SAVEDATA[13] == "true")
            {
                treeView1.Nodes[5].Checked = true;
            }
            else
            {
               treeView1.Nodes[5].Checked = false;
            }
            if (FormStart.SAVEDATA[15] != "false")
            {
                treeView1.Nodes[4].Checked = true;
            }
            else
            {
                treeView1.Nodes[4].Checked = false;
            }
        

            // In manual mode the start poll waits for the Start button; otherwise it begins at
            // once.
            if (FormStart.manualstart == true)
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

        /// <summary>
        /// Starts the start poll and logs the port name, baud rate and frame format run together on
        /// one line.
        /// </summary>
        private void BtStart_Click(object sender, EventArgs e)
        {
            ReadStart.Enabled = true;
            TbLog.AppendText(findsetting.FindValueOf("MasterCOM") + findsetting.FindValueOf("MasterBaudrate") + "8NoneOne");
        }

        /// <summary>
        /// Writes one holding register with function 16. Register numbers here are one-based, so
        /// the protocol address is register - 1. A local array is used, so the shared values buffer
        /// keeps its contents.
        /// </summary>
        private void ModbusWriteFunction(byte address, ushort register, ushort setvalue)
        {
            ushort[] values = new ushort[1];
            values[0] = setvalue;
            // poll master write
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);

            if (MODBUS.writeerror == true)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address + " Register:" + register + "Value:" + setvalue + " \r\n");
            }
        }

        /// <summary>
        /// Reads one holding register with function 3 into the shared values buffer, at protocol
        /// address register - 1. A read error only adds a log line.
        /// </summary>
        private void ModbusReadFunction(byte address, ushort register)
        {
            // poll master read
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);

            if (MODBUS.readerror == true)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS READ ERROR! Address:" + address + " Register:" + register + " \r\n");
            }
        }

        /// <summary>
        /// Same as ModbusReadFunction but requests length consecutive registers, which land in the
        /// shared values buffer.
        /// </summary>
        private void ModbusReadMultiFunction(byte address, ushort register, ushort length)
        {
            // poll master read
            MODBUS.SendFc3(address, (ushort)(register - 1), length, ref values);

            if (MODBUS.readerror == true)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS READ ERROR! Address:" + address + " Register:" + register + " \r\n");
            }
        }

        /// <summary>
        /// Read-modify-write of one register: bits in mask are cleared, setvalue is ORed in, and
        /// the whole word is written back. For example, a read of 0x0014 with mask 0x0008 and
        /// setvalue 0x0008 gives 0x001C. Bits of setvalue outside the mask are set too, and the
        /// full mask 0xFFFF writes setvalue unchanged. Afterwards values[0] holds the written word.
        /// When the read fails, only the full mask is still written.
        /// </summary>
        private void ModbusMaskWriteFunction(byte address, ushort register, ushort mask, ushort setvalue)
        {
            // poll master READ
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);

            //apply the mask values register
            values[0] = (ushort)(values[0] & (~mask));
            values[0] = (ushort)(values[0] | setvalue);

            if (MODBUS.readerror == true)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address + " Register:" + register + "Value:" + setvalue + " \r\n");
                if (mask != 0xFFFF) return;
            }

            // poll master WRITE
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);

            if (MODBUS.writeerror == true)
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": MODBUS WRITE ERROR! Address:" + address + " Register:" + register + "Value:" + setvalue + " \r\n");
            }
        }
        #endregion
        #region TIMERS
        /// <summary>
        /// Runs every 500 ms until bit 0 of register 12 on station 2 reads 1. It then stops itself
        /// before calling Start, since Start holds the UI thread for the whole test and must not be
        /// entered again. Otherwise it rewrites the log with the port status, a not-connected
        /// message when the bus object reports a write error, or the waiting message.
        /// </summary>
        private void ReadStart_Tick(object sender, EventArgs e)
        {
           ModbusReadFunction(2, 12);
            if ((values[0] & 0b0001) > 0)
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

                if (MODBUS.modbusStatus.Contains("Serial port not open") == true)
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Status: " + MODBUS.modbusStatus + "- check the serial port settings" + "\r\n");
                }
                else
                {
                    if (MODBUS.writeerror == true)
                    {
                        TbLog.Text = DateTime.Now.ToString() + ": Master module not connected!... \r\n";
                    }
                    else
                    {
                        TbLog.Text = DateTime.Now.ToString() + ": Waiting for " + modulename + " board... \r\n";
                    }
                }
            }
        }

        /// <summary>
        /// Runs every 2 s after the test. On a pass, it waits for bit 0 of register 12 to drop,
        /// clears register 9 of station 2 and closes the form.
        /// </summary>
        private void ReadEnd_Tick(object sender, EventArgs e)
        {
            if (error == false)
            {
                ModbusReadFunction(2,12);
                if ((values[0] & 0b0001) == 0)
                {
                    ModbusMaskWriteFunction(2, 9, 0b1111111111111111, 0); //master OFF 
                    ReadEnd.Enabled = false;
                    this.Close();
                }
                else
                {
                    TbLog.Text = DateTime.Now.ToString() + ": TEST OK ! Remove the PCB...  \r\n";
                }
            }
            else
            {
                // The timer is paused while the modal dialog pumps messages, so its ticks cannot
                // re-enter this handler. The same removal check then runs, and the error flag is
                // cleared before closing.
                ReadEnd.Enabled = false;          
                FormRemoveBadPCB removebcList = new FormRemoveBadPCB();
                removebcList.ShowDialog();
                ReadEnd.Enabled = true;
                ModbusReadFunction(2, 12);
                if ((values[0] & 0b0001) == 0)
                {
                    ModbusMaskWriteFunction(2, 9, 0b1111111111111111, 0); //master OFF 
                    ReadEnd.Enabled = false;
                    error = false;
                    this.Close();
                }
                else
                {
                    TbLog.Text = DateTime.Now.ToString() + ": TEST BAD ! Remove the PCB...  \r\n";
                }
            }
        }

        /// <summary>
        /// Releases the bus port opened in the constructor.
        /// </summary>
        private void FormMCIOII_FormClosed(object sender, FormClosedEventArgs e)
        {
            MODBUS.Close();
        }
        #endregion
        #region RIGOL DP832A
        /// <summary>
        /// Loops until the supply answers the SCPI identity query with the expected model string.
        /// Once it is identified, channel 1 gets a 1 A limit and 24 V, its output is switched on,
        /// and the unit is returned to local control.
        /// </summary>
        private void ConnectRigolDP832A(string port)
        {
            ////Connect RIGOL DP832A
            //power supply
            while (true)
            {
                try
                {
                    // The shared port may already be open, so it is closed and reopened at 9600
                    // baud, 8N1, on every attempt.
                    if (FormStart.RIGOLDP832ASerialPort.IsOpen)
                    {
                        FormStart.RIGOLDP832ASerialPort.Close();
                        Thread.Sleep(100);
                    }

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

                    // ReadLine gives up after the 500 ms timeout and throws. Like a wrong reply,
                    // this leads to a 1 s wait, a DoEvents call to keep the window painting, and
                    // another attempt, so loading cannot finish without the supply.
                    string tes = FormStart.RIGOLDP832ASerialPort.ReadLine();

                    if (tes.Contains("RIGOL TECHNOLOGIES,DP832A") == true)
                    {
                        TbLog.Text = DateTime.Now.ToString() + ": RIGOL TECHNOLOGIES,DP832A  \r\n";

                        Thread.Sleep(100);
                        //set CH1
                        FormStart.RIGOLDP832ASerialPort.Write(":INST CH1\r\n");
                        Thread.Sleep(100);

                        //limit current
                        FormStart.RIGOLDP832ASerialPort.Write(":CURR 1\r\n");
                        Thread.Sleep(100);
                        // Each setting command is followed by a 100 ms pause before the next one
                        // is sent.
                        FormStart.RIGOLDP832ASerialPort.Write(":VOLT " + 24 + "\r\n");
                        Thread.Sleep(100);
                        FormStart.RIGOLDP832ASerialPort.Write(":OUTP CH1,ON\r\n");
                        Thread.Sleep(100);
                        FormStart.RIGOLDP832ASerialPort.Write(":SYST:LOC\r\n");
                    }
                    else
                    {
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
        #endregion
    }
}
