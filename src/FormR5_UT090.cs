/*
 * Runs a complete test of one board in a fixture. It powers the board from a bench supply,
 * measures its idle power draw and uploads firmware. It then calibrates the temperature and CO2
 * outputs by sending serial service commands and checking the voltages read back over Modbus,
 * reads the sensors, and finally registers the board with a server and prints a label. Start runs
 * inside Form_Load on the UI thread and loops with goto, while Test runs the checked tree nodes in
 * fixed order and each step colors and unchecks its own node. State shared across methods includes
 * the error flag latched by ShowError, the one-element values buffer used by the Modbus helpers,
 * and FWID/FWNAME, which UploadChip fills and CreateLabel reads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using System.Drawing.Printing;
using System.IO.Ports;
using Modbus_Poll_CS;
using scpioverlan;
using System.Data.OleDb;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace AutoTester3
{
    public partial class FormR5_UT090: Form
    {
        /// <summary>
        /// Latched by the first ShowError call and cleared only at the start of Test. While it is
        /// true, ShowError does nothing, CreateLabel emails the log instead of registering the
        /// board, and EndTest passes it to the server.
        /// </summary>
        bool error = false;
        /// <summary>
        /// Supplies the port names, baud rate, IP address and fixture ID that are read by key
        /// throughout the form.
        /// </summary>
        private FindSettings findsetting = new FindSettings();
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        /// <summary>
        /// Server client used for protocol/log creation and upload, the usage counter, firmware
        /// lookup, board availability checks and registration.
        /// </summary>
        private SendDataToServer SERVER = new SendDataToServer();

        /// <summary>
        /// Board power draw in watts from MinPowerTest: the supply reading after switching minus
        /// the reading before.
        /// </summary>
        double finalpower = 0;
        //
        SerialPort STLinkport = new SerialPort();
        /// <summary>
        /// Bench supply reached over LAN with SCPI text commands. It is connected in StartTestRigol
        /// and queried in MinPowerTest.
        /// </summary>
        LANSCPI RIGOLDP832A = new LANSCPI();
        /// <summary>
        /// Modbus master on a serial port. It drives fixture register 9 (power and connection bits)
        /// and register 10 (beeper bits), and it reads the measured voltages from registers 13 and
        /// 14.
        /// </summary>
        modbus MODBUSMASTER = new modbus();
        /// <summary>
        /// One-register buffer shared by ModbusReadFunction and ModbusMaskWriteFunction. A read
        /// leaves its result in values[0], so a caller must use it before the next mask write
        /// overwrites it.
        /// </summary>
        ushort[] values = new ushort[1];
        //
        string DPSmainserialnumber = "";
        /// <summary>
        /// Board name and board ID, taken from the last non-empty row that FindFWs parses. DPSID is
        /// sent in the availability query.
        /// </summary>
        string DPSname = "";
        string DPSID = "";
        /// <summary>
        /// Never assigned in this file, so it is sent empty in the registration query.
        /// </summary>
        string addressID = "";
        string serialdata;
        //
        string FWNAME = "";
        /// <summary>
        /// Comma-terminated list of the uploaded firmware IDs, for example "12,". CreateLabel
        /// strips the final comma before sending it.
        /// </summary>
        string FWID = "";
        /// <summary>
        /// Lines of the most recent server reply. Each caller reads only the entries it expects.
        /// </summary>
        string[] datafromserver;
        string[] rozdelenaradka;
        //

        private delegate void BarCodeEnd();

        /// <summary>
        /// InitializeComponent also hooks Load to Form_Load, so the whole test sequence starts once
        /// the form is shown, not in this constructor.
        /// </summary>
        public FormR5_UT090()
        {
            InitializeComponent();
        }

        //##########################################################################
        /////////////////INICIALIZACE NA STARTU TESTU //////////////////////////////
        void Start()
        {
            //DEFINICE PROMENNYCH, OTEVRENI PORTU OVLADANI .....
            int connect = 0;
            // A failed Modbus open is only logged. The test continues, and every later Modbus call
            // depends on this port.
            if (MODBUSMASTER.Open(findsetting.FindValueOf("MasterCOM"),Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")),8,Parity.None,StopBits.One) == false)
            {
                Writelog("Zkontrolujte připojení USB převodníku M080 poté zrestartujte AT");
            }
            // Opens, or reopens, the serial link to the board's firmware, which TestSensor and the
            // calibration steps use.
            OpenCommunicationwithmodule();

        // Every new board re-enters here. The connect counter is not reset, so the Rigol failures
        // and empty serial numbers share its three attempts (connect 0, 1, 2) before the form
        // closes.
        start:
        //RESET TEST
            BtInfo.Visible = false;
            // The firmware lists are cleared here because UploadChip only appends to them and
            // CreateLabel sends them for this board alone.
            FWID = "";
            FWNAME = "";
            //############### PREDBEZNE NASTAVENI ZARIZENI ######################
            SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
            //treeview smazat nova
            foreach (TreeNode node in treeView1.Nodes)
            {
                // All steps are re-armed for the new board: checked nodes run in Test and gray
                // marks them as not yet run.
                node.Checked = true;
                node.BackColor = Color.LightGray;
            }
            treeView1.SelectedNode = null;
            treeView1.Refresh();
            // The window title shows the module name held on FormStart rather than the designer
            // text.
            this.Text = FormStart.moduleNAME;
            // Hands over the right-hand panel of splitContainer5, the one that holds the hidden
            // BtInfo button.
            findpic.FIND("automat", splitContainer5.Panel2, this.Name);     
            //###########################################################################
            ///KONEC INICIALIZACE ZARIZENI
            Thread.Sleep(1000);
        //ZDROJ
            if (StartTestRigol() == false)
            {
                // Passes with connect at 0 and 1 retry; at 2 the form closes without testing.
                if (connect < 2)
                {
                    connect++;
                    goto start;
                }
                else
                {
                    this.Close();
                    return;
                }
            }
            //ZAVRIT DVEREJE OTECRI KAZETU
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 9, 0xFFFF, 0);
            // Cleared before the scan dialog so that a code from the previous board cannot carry
            // over. The serial number is whatever FormQRCode leaves in FormStart.qrcode.
            FormStart.qrcode = null;
            FormQRCode frm2 = new FormQRCode("Načti DPS");
            frm2.ShowDialog();        
            DPSmainserialnumber = FormStart.qrcode;
            // The protocol records the number padded to six digits, for example "123" becomes
            // "000123". The empty check below tests the unpadded value.
            Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, '0'));
            if (DPSmainserialnumber == "" | DPSmainserialnumber == null | DPSmainserialnumber == "000000")
            {
                if (connect < 2)
                {
                    connect++;
                    goto start;
                }
                else
                {
                    Close();
                    return;
                }
            }
            else
            {               
                // Rounds the module ID down to its thousand. For example, ID "2345" gives
                // 2345/1000 = 2 and 2*1000 = 2000, which forms the folder level above PN2345 in
                // the picture path.
                int modulefolder = (Convert.ToInt16(FormStart.moduleID) / 1000) * 1000;
                string pic1=@"L:\WORK-Elektro\ISO\VYROBKY\" + modulefolder.ToString() + @"\PN" + FormStart.moduleID + @"\automat\02_dip_switch_2_on.jpg";
                FormWhatDoNext frm = new FormWhatDoNext("Přepněte DIPSWITCH 2 na ON a vložte do fixtury.", "", "", "DPS vložena", "Zavřít", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, pic1);
                frm.ShowDialog();
                // The choice is read from FormStart.returnvalue after the modal dialog. Values 1
                // to 3 start the test and 4 closes the form without testing.
                switch (FormStart.returnvalue)
                {
                    case 1:
                    case 2:
                    case 3:
                        {
                            Test();
                            break;
                        }
                    case 4:
                        {
                            FormStart.work = "";
                            this.Close();
                            break;
                        }
                }
            }
            // Evaluated again after Test, when FormStart.returnvalue holds the answer to the last
            // dialog shown, normally the EndTest choice. 1 tests another board, 2 closes with work
            // set to "mechanical", 3 closes, and 4 keeps the form open.
            switch (FormStart.returnvalue)
            {
                case 1:
                    {
                        goto start;
                    }
                case 2:
                    {
                        FormStart.work = "mechanical";
                        this.Close();
                        break;
                    }
                case 3:
                    {
                        FormStart.work = "";
                        this.Close();
                        break;
                    }
                case 4:
                    {
                        FormStart.work = "";
                        break;
                    }
            }      
        }
        //#######################################################################
        //########################KONEC INICIALIZACE NA STARTU TESTU##############
        //#######TEST DPS###############
        void Test()
        {
            // Increments the usage counter for the fixture named on FormStart, once per tested
            // board, even if every step fails.
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;
            // Resets the latch so this board's first failure beeps and prompts again.
            error = false;
        //Min power test
            if (treeView1.Nodes[0].Checked)
            {
                // Each step first checks its node. A ShowError in an earlier step unchecks every
                // node, so all later steps are skipped; only FindFWs and CreateLabel/EndTest still
                // run.
                MinPowerTest(treeView1.Nodes[0]);
                treeView1.Refresh();
            }
        //STLINK UPLOAD FW
            if (treeView1.Nodes[1].Checked)
            {
                //najdi FWs
                FindFWs(FormStart.moduleID);
                //zavri dvere
                ModbusMaskWriteFunction(MODBUSMASTER, 1, 9, 0x0010, 0x0010);
                // Register 9 bit 4 (0x0010) was just set before the upload, and it is cleared
                // again afterwards together with the other low eight bits.
                Writelog("ST connected...");
                UploadChip("U3", treeView1.Nodes[1]);
                //otevri dervere
                ModbusMaskWriteFunction(MODBUSMASTER, 1, 9, 0x00FF, 0x0000);
                Writelog("ST disconnected...");
                Thread.Sleep(2000);
                // Stale serial input is discarded before bit 0 of register 9 is set again. The two
                // seconds that follow let the board print its start-up text, which is then
                // checked.
                STLinkport.DiscardInBuffer();
                ModbusMaskWriteFunction(MODBUSMASTER, 1, 9, 0x0001, 0x0001);
                Thread.Sleep(2000);
                serialdata = STLinkport.ReadExisting();
                Writelog(serialdata);
                // A start-up message containing "SHT" or lacking "CO2 FOUND" fails the step. If
                // both conditions apply, only the first ShowError acts because of the latch.
                if (serialdata.Contains("SHT"))
                {
                    ShowError(serialdata);
                }
                if (!serialdata.Contains("CO2 FOUND"))
                {
                    ShowError(serialdata);
                }
                serialdata = "";
            }

        //Calibration temperature
            if (treeView1.Nodes[2].Checked)
            {
                CalibrationTemperature(treeView1.Nodes[2]);
                treeView1.Refresh();
                // Pumps UI messages so the node color shows before the long CO2 calibration
                // starts.
                Application.DoEvents();
            }
        //CO_2
            if (treeView1.Nodes[3].Checked)
            {
                CalibrationCO2(treeView1.Nodes[3]);
            }

        //Test sensors
            if (treeView1.Nodes[4].Checked)
            {
                TestSensor(treeView1.Nodes[4]);
            }
            // Runs even after an error. In that case it only emails the log, so no registration or
            // label happens for a failed board.
            CreateLabel(FormStart.moduleID);
            EndTest();
            treeView1.Refresh();
            Application.DoEvents();
        }

       
        //TEST SENSOR
        void TestSensor(TreeNode node)
        {            
            // Command "A" makes the board report its readings, which are read back after 500 ms as
            // one block.
            STLinkport.WriteLine("A");
            System.Threading.Thread.Sleep(500);
            string serialdata = STLinkport.ReadExisting();
            string data = serialdata;
            Writelog("Vyčtená odpoveď   : " + data);
            // The fields are taken at fixed positions: 5 characters from index 6 (temperature), 5
            // from index 17 (humidity) and 4 from index 28 (CO2, with any 'p' removed). A reply
            // shorter than 32 characters throws, and no catch exists here.
            string teplotasensoru = data.Substring(6,5);
            string vlhkostsensoru = data.Substring(17, 5);
            string co2sensoru = data.Substring(28, 4).Replace("p","");
            Writelog("Teplota sensoru: " + teplotasensoru);
            Writelog("Vlhkost sensoru: " + vlhkostsensoru);
            Writelog("CO2 sensoru: " + co2sensoru);
            double teplota = Convert.ToDouble(teplotasensoru.Replace(".", ","));
            double vlhkost= Convert.ToDouble(vlhkostsensoru.Replace(".", ","));
            double co2 = Convert.ToDouble(co2sensoru);
            // All bounds are exclusive: temperature 20 to 35, humidity 20 to 95 and CO2 300 to
            // 1500. For example, a temperature of exactly 35 fails.
            if(teplota>20 & teplota<35 & vlhkost>20 & vlhkost<95 & co2>300 & co2<1500)
            {
                Writelog("Měření sensorů OK.");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Měření sensoru ERROR.");
                ShowError("Měření sensoru ERROR.");
                node.BackColor = Color.Red;
            }
            // Unchecked whatever the result, so a repeat run inside the same Test does not happen.
            node.Checked = false;
        }
        //##############MIN POWER TEST###################
        void MinPowerTest(TreeNode node)
        {
            double power, powersend = 0;
            // Measures channel 1 power before the board is switched in, to get a baseline that is
            // subtracted below.
            RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
            power = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));
            // Sets bit 0 of register 9 and leaves the other bits unchanged. The three-second wait
            // lets the supply reading settle before the second measurement.
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 9, 0x0001, 0x0001);           
            Thread.Sleep(3000);
            RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
            powersend = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));
            finalpower =powersend - power;
            // The text is padded and cut to three characters for display, for example 1.5 W prints
            // "1,50" and then "1,5" under a comma culture. The range test uses the full double.
            string finalpowerstr = finalpower.ToString().PadRight(4, '0').Substring(0, 3);
            // The accepted draw lies strictly between 0.3 W and 2.7 W.
            if (finalpower > 0.3 & finalpower < 2.7)
            {
                Writelog("Min power(24V DC):  " + finalpowerstr + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + finalpowerstr + "W", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writelog("Min power(24V DC):  " + finalpowerstr + "W");
                Writeprotocol("PWR", "Min power (24V DC): " + finalpowerstr + "W", "ERROR");
                ShowError("Min power (24V DC):  " + finalpowerstr + "W \t\t|BAD|");
                node.BackColor = Color.Red;
                node.Checked = false;
            }
        }

        void CalibrationTemperature(TreeNode node)
        {
            try {
                string serialdata;
                // The names say 2 and 48, but these hold the measured voltages at the two
                // temperature setpoints, and the const values hold the board's B and C constants.
                double actualtemp2, actualtemp48, consta, constc, niver, novac, dev2, dev48 = 0;
                // Counts passes through the loop. Five passes are allowed: measure, and if out of
                // tolerance correct the constants and measure again.
                int opakovani = 0;
                while (true)
                {
                    opakovani = opakovani + 1;
                    // Enters the board's service mode. Only a reply containing "SERVICE ON" lets
                    // calibration proceed; otherwise the step fails after one attempt.
                    STLinkport.WriteLine("s 12345");
                    System.Threading.Thread.Sleep(500);
                    serialdata = STLinkport.ReadExisting();
                    if (serialdata.Contains("SERVICE ON"))
                    {
                        //KALIBRACE TEPLOTY
                        //KALIBRACNI BOD 1
                        STLinkport.WriteLine("t 2");
                        // The board is set to the 2 °C point, and the code waits five seconds for
                        // the output to settle before reading register 13.
                        System.Threading.Thread.Sleep(5000);
                        serialdata = STLinkport.ReadExisting();
                        Writelog(serialdata);
                        if (serialdata.Contains("ERROR"))
                        {
                            ShowError(serialdata);
                        }
                        else
                        {
                            serialdata = "";
                        }
                        ModbusReadFunction(MODBUSMASTER,1, 13);
                        // Register 13 is divided by 1000 to give volts, for example a reading of
                        // 412 gives 0.412 V, a deviation of 0.012 from the 0.4 V target.
                        double tempup =Convert.ToDouble(values[0]);
                        actualtemp2 = tempup / 1000;
                        dev2 = Math.Abs(0.4 - actualtemp2);
                        Writelog("Calibration temperature 2°C : 0,4V =>" + String.Format("{0:F3}", actualtemp2) + " dev=" + String.Format("{0:F6}", dev2) + "V");
                        //KALIBRACNI BOD 2
                        STLinkport.WriteLine("t 48");
                        System.Threading.Thread.Sleep(5000);
                        serialdata = STLinkport.ReadExisting();
                        Writelog(serialdata);
                        if (serialdata.Contains("ERROR"))
                        {
                            ShowError(serialdata);
                        }
                        else
                        {
                            serialdata = "";
                        }
                        ModbusReadFunction(MODBUSMASTER,1, 13);
                        tempup = Convert.ToDouble(values[0]);
                        actualtemp48 = tempup / 1000;
                        dev48 = Math.Abs(9.6 - actualtemp48);
                        Writelog("Calibration temperature 48°C : 9,6V =>" + String.Format("{0:F3}", actualtemp48) + " dev=" + String.Format("{0:F6}", dev48) + "V");
                        //ODECET/PRICITANI ADC Coversion constant
                        //ZJISTENI KONSTANT
                        if (dev2 < 0.01 & dev48 < 0.01)
                        {
                            Writeprotocol("CAL", "Calibration temperature 2°C : 0,4V =>" + String.Format("{0:F3}", actualtemp2) + " dev=" + String.Format("{0:F6}", dev2) + "V", "OK");
                            Writeprotocol("CAL", "Calibration temperature 48°C : 9,6V =>" + String.Format("{0:F3}", actualtemp48) + " dev=" + String.Format("{0:F6}", dev48) + "V", "OK");
                            node.BackColor = Color.LightGreen;
                        }
                        else
                        {
                            STLinkport.WriteLine("b");
                            // Two lines are read after each query. The second must be "B <value>",
                            // and a reply that does not parse or a read timeout drops into the
                            // catch and fails the step.
                            serialdata = STLinkport.ReadLine();
                            serialdata = STLinkport.ReadLine();
                            string konstantb = serialdata.Replace("B ", "").Replace(".", ",").Replace("\r", "");
                            consta = Convert.ToDouble(konstantb);
                            Writelog("Old constant B0: " + consta);
                            STLinkport.WriteLine("c");
                            serialdata = STLinkport.ReadLine();
                            serialdata = STLinkport.ReadLine();
                            string konstantc = serialdata.Replace("C ", "").Replace(".", ",").Replace("\r", "");
                            constc = Convert.ToDouble(konstantc);                         
                            Writelog("Old constant C0: " + constc);
                            // Scales B by the expected span over the measured span: 9.2 V is 9.6
                            // minus 0.4. For example, with B = 10, V2 = 0.45 and V48 = 9.55, the
                            // span is 9.1 and the new B is 10 × 9.2 / 9.1 = 10.110.
                            niver = consta * 9.2 / (actualtemp48 - actualtemp2);
                            // Formatted to three decimals and converted back to a dot decimal
                            // point, the form in which the command is sent to the board.
                            string niverr = String.Format("{0:F3}", niver).Replace(",", ".");
                            Writelog("Changing constant B0: " + niverr);
                            STLinkport.WriteLine("b " + niverr);
                            Thread.Sleep(500);
                            serialdata = STLinkport.ReadExisting();
                            // The new C value uses the 46 °C span (48 − 2) over the measured volt
                            // span, minus the 2 °C offset, and is sent negated. For example, C =
                            // 0, V2 = 0.45 and a span of 9.1 give 0.45 × 46 / 9.1 − 2 = 0.275,
                            // sent as "c -0.275".
                            novac = (constc + actualtemp2*(46/(actualtemp48 - actualtemp2)))-2;
                            string novaacc = String.Format("{0:F3}", novac).Replace(",", ".");
                            Writelog("Changing constant C0: -" + novaacc);
                            STLinkport.WriteLine("c -" + novaacc);
                            Thread.Sleep(500);
                            serialdata = STLinkport.ReadExisting();
                        //reset konstant Temperature
                            STLinkport.WriteLine("t");
                            STLinkport.WriteLine("s");
                            System.Threading.Thread.Sleep(500);
                            serialdata = STLinkport.ReadExisting();
                            // Passes 1 to 4 loop back and measure again with the new constants. On
                            // pass 5 the last measurements are logged as errors and the step
                            // fails.
                            if (opakovani < 5)
                            {
                                continue;
                                
                            }
                            else
                            {                               
                                Writeprotocol("CAL", "Calibration temperature 2°C : 0,4V =>" + String.Format("{0:F3}", actualtemp2) + " dev=" + String.Format("{0:F6}", dev2) + "V", "ERROR");
                                Writeprotocol("CAL", "Calibration temperature 48°C : 9,6V =>" + String.Format("{0:F3}", actualtemp48) + " dev=" + String.Format("{0:F6}", dev48) + "V", "ERROR");
                                ShowError("Calibration temperature ERROR!");
                                node.BackColor = Color.Red;
                            }
                        }
                    }
                    else
                    {
                        ShowError("SERVICE ON - ERROR");
                    }
                    // Reached after success, the final failed pass, or a missing service reply, so
                    // the loop ends in every case except the continue above.
                    break;
                }              
            }
            catch
            {
                ShowError("Calibration temperature ERROR!");
                node.BackColor = Color.Red;
            }
            node.Checked = false;
        }
              

        void CalibrationCO2(TreeNode node)
        {
            try {
                string serialdata;
                // Same layout as the temperature calibration: the two values hold the voltages at
                // 100 ppm and 1900 ppm, and the const values hold the board's F and G constants.
                double actualtemp2, actualtemp48, consta, constc, niver, novac, dev2, dev48 = 0;
                int opakovani = 0;
                while (true)
                {
                    opakovani = opakovani + 1;
                    STLinkport.WriteLine("s 12345");
                    System.Threading.Thread.Sleep(500);
                    serialdata = STLinkport.ReadExisting();
                    if (serialdata.Contains("SERVICE ON"))
                    {
                    //KALIBRACE CO2
                    //KALIBRACNI BOD 1 co2
                        STLinkport.WriteLine("o 100");
                        System.Threading.Thread.Sleep(5000);
                        serialdata = STLinkport.ReadExisting();
                        Writelog(serialdata);
                        if (serialdata.Contains("ERROR"))
                        {
                            ShowError(serialdata);
                        }
                        else
                        {
                            serialdata = "";
                        }
                        ModbusReadFunction(MODBUSMASTER,1, 14);
                        double tempup = Convert.ToDouble(values[0]);
                        actualtemp2 = tempup / 1000;
                        // The targets are 0.5 V at 100 ppm and 9.5 V at 1900 ppm, each with a 0.01
                        // V tolerance.
                        dev2 = Math.Abs(0.5 - actualtemp2);
                        Writelog("Calibration CO2 100ppm: 0,5V =>" + String.Format("{0:F3}", actualtemp2) + " dev=" + String.Format("{0:F6}", dev2) + "V");
                        //KALIBRACNI BOD 2
                        STLinkport.WriteLine("o 1900");
                        System.Threading.Thread.Sleep(5000);
                        serialdata = STLinkport.ReadExisting();
                        Writelog(serialdata);
                        if (serialdata.Contains("ERROR"))
                        {
                            ShowError(serialdata);
                        }
                        else
                        {
                            serialdata = "";
                        }
                        ModbusReadFunction(MODBUSMASTER,1, 14);
                        tempup = Convert.ToDouble(values[0]);
                        actualtemp48 = tempup / 1000;
                        dev48 = Math.Abs(9.5 - actualtemp48);
                        Writelog("Calibration CO2 1900ppm : 9,5V =>" + String.Format("{0:F3}", actualtemp48) + " dev=" + String.Format("{0:F6}", dev48) + "V");
                        //ODECET/PRICITANI ADC Coversion constant
                        //ZJISTENI KONSTANT
                        if (dev2 < 0.01 & dev48 < 0.01)
                        {
                            Writeprotocol("CAL", "Calibration CO2 100ppm : 0,5V =>" + String.Format("{0:F3}", actualtemp2) + " dev=" + String.Format("{0:F6}", dev2) + "V", "OK");
                            Writeprotocol("CAL", "Calibration CO2 1900ppm : 9,5V =>" + String.Format("{0:F3}", actualtemp48) + " dev=" + String.Format("{0:F6}", dev48) + "V", "OK");
                            node.BackColor = Color.LightGreen;
                        }
                        else
                        {
                            STLinkport.WriteLine("f");
                            serialdata = STLinkport.ReadLine();
                            serialdata = STLinkport.ReadLine();
                            string konstantb = serialdata.Replace("F ", "").Replace(".", ",").Replace("\r", "");
                            consta = Convert.ToDouble(konstantb);
                            Writelog("Old constant F0: " + consta);
                            STLinkport.WriteLine("g");
                            serialdata = STLinkport.ReadLine();
                            serialdata = STLinkport.ReadLine();
                            string konstantc = serialdata.Replace("G ", "").Replace(".", ",").Replace("\r", "");
                            constc = Convert.ToDouble(konstantc);
                            Writelog("Old constant G0: " + constc);
                            // Scales F by the 9 V expected span over the measured span. For
                            // example, F = 1, V100 = 0.6 and V1900 = 9.4 give 1 × 9 / 8.8 = 1.023.
                            niver = consta * 9 / (actualtemp48 - actualtemp2);
                            string niverr = String.Format("{0:F3}", niver).Replace(",", ".");
                            Writelog("Changing constant F0: " + niverr);
                            STLinkport.WriteLine("f " + niverr);
                            Thread.Sleep(500);
                            serialdata = STLinkport.ReadExisting();
                            // Uses the 1800 ppm span (1900 − 100) per measured volt and subtracts
                            // the 100 ppm offset, then sends the result negated as "g -<value>".
                            novac = (constc + actualtemp2 * (1800 / (actualtemp48 - actualtemp2)))-100;
                            string novaacc = String.Format("{0:F3}", novac).Replace(",", ".");
                            Writelog("Changing constant G0: -" + novaacc);
                            STLinkport.WriteLine("g -" + novaacc);
                            Thread.Sleep(500);
                            serialdata = STLinkport.ReadExisting();
                        //reset konstant Temperature
                            STLinkport.WriteLine("t");
                            STLinkport.WriteLine("s");
                            System.Threading.Thread.Sleep(500);
                            serialdata = STLinkport.ReadExisting();
                            // Allows up to five measure-and-correct passes, the same as the
                            // temperature step.
                            if (opakovani < 5)
                            {
                                continue;
                            }
                            else
                            {
                                Writeprotocol("CAL", "Calibration CO2 100ppm : 0,5V =>" + String.Format("{0:F3}", actualtemp2) + " dev=" + String.Format("{0:F6}", dev2) + "V", "ERROR");
                                Writeprotocol("CAL", "Calibration CO2 1900ppm : 9,5V =>" + String.Format("{0:F3}", actualtemp48) + " dev=" + String.Format("{0:F6}", dev48) + "V", "ERROR");
                                ShowError("Calibration CO2 ERROR!");
                                node.BackColor = Color.Red;
                            }
                        }
                    }
                    else
                    {
                        ShowError("SERVICE ON - ERROR");
                    }
                    break;
                }
            }
            catch
            {
                ShowError("Calibration CO2 ERROR!");
                node.BackColor = Color.Red;
            }
            node.Checked = false;
        }
        //############### TEST KONEC ################
       
        void EndTest()
        {
            // The protocol and the log are both uploaded under the board serial number, with the
            // error flag marking a failed board.
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
            //Otevri dvere
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 9, 0xFFFF,0x0000);
            Writelog("Power disconnected.");
            // The answer is left in FormStart.returnvalue, which the second switch in Start reads
            // to decide whether to loop, close or stay.
            FormWhatDoNext frm_choose = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            frm_choose.ShowDialog();
        }

        void CreateLabel(string idvyrobku)
        {
            // A failed board is only reported by email with the whole log; it is not registered
            // with the server and gets no label here.
            if (error == true)
            {
                email.SEND(this.Name, TbLog.Text);
            }
            else
            {       
                //pisk OK
                ModbusMaskWriteFunction(MODBUSMASTER, 1, 10, 0xFFFF, 0x0F00);
                Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 1, 10, 0xFFFF, 0x0000);
                Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 1, 10, 0xFFFF, 0x0F00);
                Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 1, 10, 0xFFFF, 0x0000);
                //VLOZIT SEND FW SERIALNUMBER AND FW
                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID), "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // Registration succeeded only if the first reply line is exactly "OK;" followed by
                // the serial number. Any other reply is shown and written to the protocol as an
                // error.
                if (datafromserver[0].ToString() == "OK;" + DPSmainserialnumber)
                {
                    Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");
                    DialogResult dr = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Chcete vytisknout označovací štítek?\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                    if (dr == DialogResult.Yes)
                    {
                        //vytisknout stitek deska OK
                        string label1 = "Otestovano na: " + FormStart.kazetaNAME;
                        string label2 = "PN: " + FormStart.moduleID;
                        // The firmware text strips the network folder prefix and the production
                        // subfolder from the comma-separated paths gathered in FWNAME.
                        string label3 = DPSname + "  SN: " + DPSmainserialnumber+ " FW: " + FWNAME.Replace(@"L:\WORK-Elektro\ISO\FW\", "").Replace(@"VYROBA\" ,"");
                        string label4 = FormStart.uzivatelJmeno;
                        string label5 = DateTime.Now.ToString();
                        string label6 = DPSmainserialnumber;
                        string label7 = DPSmainserialnumber;
                        string label8 = "TESTED";
                        string label9 = "1";
                        string label10 = FormStart.printerNAME;
                        PrintLabelviamng print_on_label = new PrintLabelviamng();
                        print_on_label.Print(label1, label2, label3, label4, label5, label6, label7, label8, label9, label10);
                    }                    
                }
                else
                {
                    MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
                }
            }
        }

        /// <summary>
        /// Acts on the first failure only: a beep, a dialog with print and defect-list options, a
        /// protocol entry, then unchecking every node so Test skips the remaining steps. Later
        /// calls return at once because of the latch.
        /// </summary>
        void ShowError(string chyba)
        {
            if (error == false)
            {
                //pisk ERROR                      
                ModbusMaskWriteFunction(MODBUSMASTER, 1, 10, 0xFFFF, 0x0F00);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 1, 10, 0xFFFF, 0x0000);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 1, 10, 0xFFFF, 0x0F00);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 1, 10, 0xFFFF, 0x0000);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 1, 10, 0xFFFF, 0x0F00);
                Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 1, 10, 0xFFFF, 0x0000);

                FormWhatDoNext frm = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                frm.ShowDialog();
                // The dialog's choice is read from FormStart.returnvalue. 1 prints an error label,
                // 4 opens the defect list, and 2 and 3 do nothing more.
                switch (FormStart.returnvalue)
                {
                    case 1:
                        {
                            //hodit na protokol
                            chyba = chyba.PadRight(130, ' ');
                            string label1 = "ERROR: ";
                            string label2 = chyba.Substring(0, 60);
                            string label3 = chyba.Substring(60, 70);
                            string label4 = FormStart.uzivatelJmeno;
                            string label5 = DateTime.Now.ToString();
                            string label6 = DPSmainserialnumber;
                            string label7 = DPSmainserialnumber;
                            string label8 = "ERROR";
                            string label9 = "1";
                            string label10 = FormStart.printerNAME;
                            PrintLabelviamng print_on_label = new PrintLabelviamng();
                            print_on_label.Print(label1, label2, label3, label4, label5, label6, label7, label8, label9, label10);
                            break;
                        }
                    case 2:
                        {
                            break;
                        }
                    case 3:
                        {
                            break;
                        }
                    case 4:
                        {
                            AT.FormShowDefects frm1 = new AT.FormShowDefects();
                            frm1.ShowDialog();
                            break;
                        }
                }
              
                // Written after the dialog, so with choice 1 the protocol line carries the padded
                // text.
                Writeprotocol("TEST"," ERROR: " + chyba, "");
                foreach (TreeNode node1 in treeView1.Nodes)
                {
                    node1.Checked = false;
                }
                // Set last, so the beep and dialog above run for this first error and are
                // suppressed afterwards.
                error = true;
            }
        }

        //HLEDANI FW
        void FindFWs(string moduleid)
        {
            // The reply is split into lines, and the first line is blanked so it is neither
            // counted nor parsed as a firmware row.
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            datafromserver[0] = "";
            //vem radek
            int j = 0;
            // Sized from the count of non-empty lines, so each row parsed below has a slot in the
            // four-column table.
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];
            foreach (string datum in datafromserver)
            {
                if (datum != "")
                {
                    //rozdel na vice
                    rozdelenaradka = datum.Split(';');
                    // Column 0 holds field 4 (the board designation matched against "U3"), column
                    // 1 field 3 (matched against processor types), column 2 the path in field 2
                    // with backslashes, and column 3 field 0 (the ID). A row with fewer than seven
                    // fields throws.
                    FormStart.FW[j, 0] = rozdelenaradka[4];
                    FormStart.FW[j, 1] = rozdelenaradka[3];
                    FormStart.FW[j, 2] = rozdelenaradka[2].Replace("/", "\\");
                    FormStart.FW[j, 3] = rozdelenaradka[0];
                    // Overwritten for every row, so the last non-empty row supplies the board name
                    // and ID.
                    DPSname = rozdelenaradka[6];
                    DPSID = rozdelenaradka[5];
                    j++;
                }
            }
        }
        //upload chip
        void UploadChip(string oznaceninaDPS, TreeNode node)
        {
            // Tries every firmware row against every processor type. A row qualifies when its type
            // column contains the type name and its designation column contains oznaceninaDPS. A
            // successful upload returns at once.
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int j = 0; j < FormStart.PROCESORTYPE.GetLength(0); j++)
                {
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[j, 0]))
                    {
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                        {
                            // The processor table names a public method of this form, UploadSILAB
                            // or UploadSTlink, that is invoked below by reflection. An empty name
                            // stops with a message box.
                            string fce = FormStart.PROCESORTYPE[j, 1];
                            if (fce == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1);
                                return;
                            }
                            // Without a scanned serial number, the availability check and the
                            // upload are skipped for this row.
                            if (FormStart.qrcode != "" & FormStart.qrcode != null)
                            {
                                // Asks the server whether the board may be programmed. The first
                                // line of the reply carries codes such as "error;1" to "error;5",
                                // and any other content lets the upload proceed.
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                // Codes 1, 4 and 5 fail the board outright. Codes 2 and 3 offer to
                                // release it first, and if the release reply contains "OK", the
                                // upload continues.
                                if (datafromserver[0].Contains("error;1"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                else if (datafromserver[0].Contains("error;2"))
                                {
                                    DialogResult dr = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dr == DialogResult.Yes)
                                    {
                                        string[] datfromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                        if (datfromserver[0].Contains("OK"))
                                        { }
                                        else
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + datfromserver[0]);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        return;
                                    }
                                }
                                else if (datafromserver[0].Contains("error;3"))
                                {
                                    DialogResult dr = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dr == DialogResult.Yes)
                                    {
                                        string[] datfromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;", ""), "ERROR");
                                        if (datfromserver[0].Contains("OK"))
                                        { }
                                        else
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + datfromserver[0]);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        return;
                                    }
                                }
                                else if (datafromserver[0].Contains("error;4"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                else if (datafromserver[0].Contains("error;5"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                else if (datafromserver[0].Contains("error;"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", ""));
                                    // Leaves only the processor-type loop, so later firmware rows
                                    // are still tried.
                                    break;
                                }
                                Type objectType = this.GetType();
                                // Type.GetMethod(string) finds public members only. The method
                                // must take one string and return int, because the result is cast
                                // directly.
                                MethodInfo methodToInvoke = objectType.GetMethod(fce);
                                int returnval = (int)methodToInvoke.Invoke(this, new object[] { oznaceninaDPS });

                                // A return of 1 means the upload succeeded: the firmware ID and
                                // path are appended, comma-terminated, for CreateLabel, and the
                                // step ends.
                                if (returnval == 1)
                                {
                                    Writeprotocol("FW", FormStart.FW[i, 2].ToString(), "OK");
                                    FWID = FWID + FormStart.FW[i, 3] + ",";
                                    FWNAME = FWNAME + FormStart.FW[i, 2] + ",";
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                    return;
                                }
                                else
                                {
                                    Writeprotocol("FW", "FW not uploaded to PCB." + DPSmainserialnumber, "ERROR");
                                    node.BackColor = Color.Red;
                                    node.Checked = false;
                                    ShowError("FW nelze nahrát do DPS" + DPSmainserialnumber);
                                }
                            }
                        }
                    }
                }
            }
            // Reached when no upload succeeded; a board not failed yet had no row for the designation
            // and a known processor type, so nothing was uploaded.
            ShowError("Nebyl nalezen FW " + oznaceninaDPS + " pro výrobek " + FormStart.moduleID);
            return;
        }
        //UPLOAD SILAB
        public int UploadSILAB(string oznaceniprocesoru)
        {
            // The loop breaks once trynumber reaches maxtry + 1, which allows three upload
            // attempts with three seconds between them.
            int maxtry = 2;
            int trynumber = 0;
            SILAB silab;
            while (true)
        {
                trynumber++;
                // A fresh programmer object is made on each attempt, so the firmware is looked up
                // again and the exit code belongs to this attempt alone.
                silab = new SILAB();
                silab.FoundFW(oznaceniprocesoru);
                Writelog("lastFW " + silab.lastfirmware);
                // The firmware is copied into a local temp folder, overwriting any earlier copy,
                // and the programmer is given the copy rather than the original path.
                File.Copy(silab.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(silab.lastfirmware), true);
                Thread.Sleep(2000);
                Writelog(@"Copy - C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(silab.lastfirmware));
                // The debug adapter is chosen by the "SilabUSB" setting, and an exit code of 0
                // counts as success.
                silab.UploadCMD(findsetting.FindValueOf("SilabUSB"), @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(silab.lastfirmware));
                if (silab.exitcode == 0)
                {
                    Writelog("Upload processor " + oznaceniprocesoru + " - Exitcode: " + silab.exitcode + " - OK");
                    Writeprotocol("FW", "Upload processor: " + oznaceniprocesoru, "OK");
                    return 1;
                }
                if (trynumber >= maxtry + 1)
                {
                    break;
                }
                Thread.Sleep(3000);
            }
            Writelog("Nahrání procesoru: " + oznaceniprocesoru + " - Exitcode: " + silab.exitcode + " - ERROR!");
            Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "ERROR");
            // Translates the last exit code into a message for ShowError. A code outside 0 to 20
            // produces no message, but the method still returns 0.
            if (silab.exitcode == 0)
            {
                ShowError("Chyba programování SILAB: No Errors");
            }
            else if (silab.exitcode == 1)
            {
                ShowError("Chyba programování SILAB: File name or path Error");
            }
            else if (silab.exitcode == 2)
            {
                ShowError("Chyba programování SILAB: Com Port Error");
            }
            else if (silab.exitcode == 3)
            {
                ShowError("Chyba programování SILAB: Download Sequence Error");
            }
            else if (silab.exitcode == 4)
            {
                ShowError("Chyba programování SILAB: Reset Sequence Error");
            }
            else if (silab.exitcode == 5)
            {
                ShowError("Chyba programování SILAB: Device Erase Error");
            }
            else if (silab.exitcode == 6)
            {
                ShowError("Chyba programování SILAB: Set Run Mode Error");
            }
            else if (silab.exitcode == 7)
            {
                ShowError("Chyba programování SILAB: Error Closing COM Port");
            }
            else if (silab.exitcode == 8)
            {
                ShowError("Chyba programování SILAB: Invalid command line options");
            }
            else if (silab.exitcode == 9)
            {
                ShowError("Chyba programování SILAB: Invalid Device Number Error (Multi Device only)");
            }
            else if (silab.exitcode == 10)
            {
                ShowError("Chyba programování SILAB: Invalid Instruction Register bit Error (Multi Device only)");
            }
            else if (silab.exitcode == 11)
            {
                ShowError("Chyba programování SILAB: USB Debug Adapter DLL not found");
            }
            else if (silab.exitcode == 12)
            {
                ShowError("Chyba programování SILAB: USB Debug Adapter Error");
            }
            else if (silab.exitcode == 13)
            {
                ShowError("Chyba programování SILAB: ConnectUSB Command Failed");
            }
            else if (silab.exitcode == 14)
            {
                ShowError("Chyba programování SILAB: Connect comand failed");
            }
            else if (silab.exitcode == 15)
            {
                ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnect");
            }
            else if (silab.exitcode == 16)
            {
                ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnectUSB");
            }
            else if (silab.exitcode == 17)
            {
                ShowError("Chyba programování SILAB: Error getting number of USB Debug adapter devices");
            }
            else if (silab.exitcode == 18)
            {
                ShowError("Chyba programování SILAB: USB debug adapter out of range");
            }
            else if (silab.exitcode == 19)
            {
                ShowError("Chyba programování SILAB: Error getting USB debug adapter device serial number");
            }
            else if (silab.exitcode == 20)
            {
                ShowError("Chyba programování SILAB: Verification error");
            }

            return 0;
        }
        //UPLOAD STLINK
        public int UploadSTlink(string oznaceniprocesoru)
        {
            // Makes a single attempt with no retry: it finds the latest firmware for the
            // designation, copies it locally and programs it over SWD at 0x08000000 with the given
            // option-byte arguments.
            STLINK STLINK = new STLINK();
            STLINK.FoundFW(oznaceniprocesoru);
            String workfolder= System.IO.Path.GetDirectoryName(STLINK.lastfirmware);
            File.Copy(STLINK.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(STLINK.lastfirmware), true);
            STLINK.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(STLINK.lastfirmware), "-c SWD UR -P", "0x08000000 -OB IWDG_SW=0 -OB RDP=1");
            // Only exit code 0 maps to the 1 that UploadChip treats as success. Failure is just
            // logged here, and UploadChip raises the error.
            if (STLINK.exitcode == 0)
            {
                Writelog("Processor ST upload OK.");
                return 1;
            }
            else
            {
                Writelog("Processor ST upload ERROR.");
                return 0;
            }
        }

        //##############MODBUS FUNCTION###################
        void ModbusWriteFunction(modbus MODBUS,byte address, ushort register, ushort setvalue)
        {
            // A local buffer that hides the shared values field, so a plain write does not disturb
            // a value read earlier.
            ushort[] values = new ushort[1];
            values[0] = setvalue;
            // Register numbers are 1-based here and converted to 0-based Modbus addresses, so
            // register 9 is sent as address 8.
            MODBUS.SendFc16(address, (ushort)(register - 1),1, values);
            if (MODBUS.writeerror == true)
            {
                ShowError("ModbusWriteFunction: " +MODBUS.ToString()+ ",adresa:" + address + "reg:" + register + "data:" + setvalue);
            }
        }

        void ModbusReadFunction(modbus MODBUS, byte address, ushort register)
        {
            // The result is left in the shared values[0], which the calibration steps read
            // straight after this call.
            MODBUS.SendFc3(address, (ushort)(register -1), 1, ref values);
        }

        /// <summary>
        /// Read-modify-write of one register: bits set in mask take their value from setvalue, and
        /// the others keep their current value. For example, 0x1203 with mask 0x00FF and setvalue 0
        /// becomes 0x1200.
        /// </summary>
        void ModbusMaskWriteFunction(modbus MODBUS, byte address, ushort register,ushort mask, ushort setvalue)
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            //AND operation with the bitwise complement of Mask (~mask)
            values[0] &= (ushort)~mask;
            //OR operation
            values[0] |= setvalue;
            // If the read failed, a partial mask would merge with stale data, so the write is
            // skipped. A full 0xFFFF mask ignores the old value, so that write still goes out.
            if (MODBUS.readerror == true)
            {
                Writelog(MODBUS.modbusStatus);
                if (mask != 0xFFFF) return;
            }
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            if (MODBUS.writeerror == true)
            {
                Writelog(MODBUS.modbusStatus);
            }
        }
        //#################  FORM AT  #####################

        private void Form_Load(object sender, EventArgs e)
        {
            // The whole test, including its modal dialogs and sleeps, runs inside this handler on
            // the UI thread, which is why the log writers pump messages.
            Start();
        }

        void Form_Closed(object sender, FormClosedEventArgs e)
        {
            // Releases the Modbus port and the board's serial port when the form closes, including
            // closes from within Start.
            MODBUSMASTER.Close();
            STLinkport.Close();

        }

        //PLACEMENT PRO RIGOL DP832
        bool StartTestRigol()
        {
            try
            {
                // Connects to TCP port 5555 at the address from the "RigolDP832AIP" setting. Any
                // exception during setup counts as not connected.
                RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
                Thread.Sleep(1000);
                RIGOLDP832A.writeLine("*IDN?");
                // The *IDN? reply must contain the DP832A identity. Channel 1 is then set to a 1 A
                // limit and 24 V, and its output is turned on, with short pauses between commands.
                if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A") == true)
                {
                    Writelog("Power source RigolDP832 connected.");
                    RIGOLDP832A.writeLine(":INST CH1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":CURR 1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":VOLT 24");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":OUTP CH1,ON");
                    Thread.Sleep(500);
                    return true;
                }
                else
                {
                    TbLog.AppendText(DateTime.Now.ToString() + ": Power source RigolDP832 not connected!" + "\r\n");
                    MessageBox.Show("Power source RigolDP832 not connected!" + "\r\n");
                    return false;
                }
            }
            catch
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source RigolDP832 not connected!" + "\r\n");
                MessageBox.Show("Power source RigolDP832 not connected!" + "\r\n");
                return false;
            }
        }

       
        //OTEVRE OBRAZEK GUIDE
        void OpenPictures(object sender, EventArgs e)
        {
            // Opens the picture's file with the shell program registered for it. Any sender that
            // is not a PictureBox is ignored.
            PictureBox pb = sender as PictureBox;
            if (pb != null)
                Process.Start(pb.ImageLocation);
        }

        //SEPISOVANI LOGU
        void Writelog(string message)
        {
            // Line breaks are turned into spaces so each call gives one timestamped line, even for
            // multi-line serial replies.
            message = message.Replace("\r", " ").Replace("\n", " ");
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            // Pumps messages so the log updates while the test blocks the UI thread.
            Application.DoEvents();
            TbLog.Refresh();
        }

        //SEPISOVANI PROTOKOLU
        void Writeprotocol(String fce, String message, String Status)
        {
            TbLog.Refresh();
            string fcemessage = fce + ": " + message;
            // Pads "fce: message" with spaces to 60 characters so the status column lines up. For
            // example, "CAL: x" (6 characters) gets 54 spaces; longer text is not cut and the
            // column shifts.
            int numspace = 60 - fcemessage.Length;
            string numspaces = fcemessage;
            for (int i = 0; i < numspace; i++)
            {
                numspaces = numspaces + " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + numspaces + "|" + Status + "|" + "\r\n");
            Application.DoEvents();
        }

        private void TbLog_Click(object sender, EventArgs e)
        {
            // Clicking the log widens its pane to 700 pixels, and clicking the protocol narrows
            // the log to 100, so each text box can be enlarged.
            splitContainer6.SplitterDistance = 700;
            this.Refresh();
        }

        private void TbProtokol_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 100;
            this.Refresh();
        }


        void OpenCommunicationwithmodule()
        {
            // A closed port is configured at 115200 baud 8N1 with one-second read and write
            // timeouts; those timeouts bound the ReadLine calls in calibration. An open port is
            // closed and reopened so the port name from the settings is applied again.
            if (STLinkport.IsOpen == false)
            {
                STLinkport.PortName = findsetting.FindValueOf("STLinkport");
                STLinkport.BaudRate = 115200;
                STLinkport.DataBits = 8;
                STLinkport.Parity = Parity.None;
                STLinkport.StopBits = StopBits.One;
                STLinkport.ReadTimeout = 1000;
                STLinkport.WriteTimeout = 1000;
                STLinkport.Open();
            }
            else
            {
                STLinkport.Close();
                STLinkport.PortName = findsetting.FindValueOf("STLinkport");
                STLinkport.BaudRate = 115200;
                STLinkport.DataBits = 8;
                STLinkport.Parity = Parity.None;
                STLinkport.StopBits = StopBits.One;
                STLinkport.Open();
            }
        }
    }
}
