/*
 * Runs a production test of one board per pass, talking to Modbus units over a serial line and to
 * a bench supply over a LAN SCPI link. Form_Load calls Start, which resets the fixture outputs,
 * reads the board's serial from a QR dialog, waits for the board, runs Test and loops on the
 * operator's choice. Test walks the eighteen tree nodes in index order and runs one step for each
 * checked node. The first ShowError of a pass sets error and unchecks every node, so the remaining
 * steps are skipped, and EndTest then uploads the log and protocol text. All Modbus traffic goes
 * through three helpers that share the one-element values buffer.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using WinSCP;
using System.Net.NetworkInformation;

using System.Web.Script.Serialization;


namespace AutoTester3
{
    public partial class FormC4_RXIO : Form
    {
        /// <summary>
        /// Mail sender; EndTest uses it only when a step failed, and sends the form name and the
        /// full log text.
        /// </summary>
        SendEmail email = new SendEmail();
        /// <summary>
        /// Start passes it the key "automat", the panel to the right of the tree and this form's
        /// Name.
        /// </summary>
        FindPicture findpic = new FindPicture();
        /// <summary>
        /// Station settings by key: the COM port and baud rate, the supply's IP, the programming
        /// adapter and the fixture id that CreateLabel sends.
        /// </summary>
        FindSettings findsetting = new FindSettings();

        /// <summary>
        /// Server client. SEND returns the raw reply text, which every caller here splits on CRLF
        /// or LF into lines and on ';' into fields.
        /// </summary>
        SendDataToServer SERVER = new SendDataToServer();

        /// <summary>
        /// SCPI connection to the bench supply. Channel 1 feeds the board at 24 V and is read for
        /// power; channel 2 is the reference source in the 10 V and 20 mA calibrations.
        /// </summary>
        scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
        /// <summary>
        /// Both Modbus objects are opened in the constructor and closed in Form_Closed. Every
        /// transaction in the test goes through MODBUSMASTER: unit 3 drives fixture outputs and
        /// measurements, and unit 1 receives the address, parameter and calibration writes.
        /// </summary>
        Modbus_Poll_CS.modbus MODBUSMASTER = new Modbus_Poll_CS.modbus();
        Modbus_Poll_CS.modbus MODBUSSLAVE = new Modbus_Poll_CS.modbus();

        /// <summary>
        /// One-register buffer shared by all Modbus helpers. ModbusReadFunction fills it, and
        /// ModbusMaskWriteFunction reads into it and then leaves the written value in it. Code that
        /// tests values[0] therefore has to do so before any other helper call, including the mask
        /// writes inside ShowError.
        /// </summary>
        ushort[] values = new ushort[1];

        /// <summary>
        /// Cleared at the start of Test and set by the first ShowError of a pass. While it is true,
        /// later ShowError calls only cut power, and EndTest sends the failure mail and shows the
        /// failed-board prompt.
        /// </summary>
        private bool error = false;

        /// <summary>
        /// Difference of the two channel 1 power readings taken by MinPowerTest, in the supply's
        /// units of watts.
        /// </summary>
        private double finalpower = 0;
        /// <summary>
        /// Channel 1 power that MaxPowertest reads with every output of unit 1 switched on.
        /// </summary>
        private double maxpower = 0;

        /// <summary>
        /// Board serial taken from the QR dialog in Start. It keys every server call about this
        /// board and is sent along with the log and protocol.
        /// </summary>
        private string DPSmainserialnumber = "";
        private string DPSname = "";
        private string DPSID = "";
        private string addressID = "";
        private string DPSADDRESS = "";
        /// <summary>
        /// FWNAME and FWID gather the path and id of each firmware that UploadChip uploads
        /// successfully, each followed by a comma. Start clears both at the start of every pass.
        /// </summary>
        private string FWNAME = "";
        private string FWID = "";
        /// <summary>
        /// Address written by SetAddress, or "default" when the server has none. CreateLabel prints
        /// it on the label.
        /// </summary>
        private string ADDRESSvalue = "";

        /// <summary>
        /// Pass limit for TestAO in raw counts. The display divides counts by 1000 and labels them
        /// volts, so 150 allows 0.150 V either side of the target.
        /// </summary>
        private int AO_mistake = 150;

        /// <summary>
        /// Scratch storage for the last server reply split into lines, and for one of its lines
        /// split into fields. SetAddress, FindFWs, UploadChip and CreateLabel overwrite them in
        /// turn.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;
        /// <summary>
        /// Server id of the address chosen by SetAddress. CreateLabel sends "0" when no address was
        /// assigned.
        /// </summary>
        string ADDRESSid = "0";

        private delegate void BarCodeEnd();

        public FormC4_RXIO()
        {
            InitializeComponent();

            // Both objects open the MasterCOM port at the MasterBaudrate setting with 8 data bits,
            // no parity and one stop bit. A baud setting that is not a number makes
            // Convert.ToInt32 throw here, before the form loads.
            MODBUSMASTER.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8,System.IO.Ports.Parity.None,System.IO.Ports.StopBits.One);
            MODBUSSLAVE.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8,System.IO.Ports.Parity.None,System.IO.Ports.StopBits.One);
                                      
        }
        /// <summary>
        /// Runs the per-board loop inside the Load event. Each pass resets the display and fixture,
        /// reads the serial, waits for the board, runs Test, and then decides from
        /// FormStart.returnvalue whether to loop. Inside the do-while, continue jumps to the while
        /// (repeat) check, so setting repeat first re-enters the loop.
        /// </summary>
        private void Start()
        {
            // Counts rejected serial scans. With the check below, the third empty or all-zero scan
            // closes the form.
            int loadqrtimeout = 0;
            bool repeat;
            do
            {
                repeat = false;

                // Per-pass reset: hide the result button, forget the firmware uploaded for the
                // previous board, and have the server object start a fresh protocol and log in the
                // two text boxes.
                BtInfo.Visible = false;
                FWID = "";
                FWNAME = "";
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

                // Every step is checked again each pass, because the steps and ShowError uncheck
                // nodes as they run. Grey marks a step that has not run yet.
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = true;
                    node.BackColor = Color.LightGray;
                }

                treeView1.SelectedNode = null;
                treeView1.Refresh();

                // The window title shows the module name chosen on the start form.
                this.Text = FormStart.moduleNAME;
                findpic.FIND("automat", splitContainer5.Panel2, this.Name);

                System.Threading.Thread.Sleep(500);
                KillProcess SecureCRT = new KillProcess("qbp");

                // Connects to the supply and, if it identifies as expected, switches channel 1 on
                // at 24 V with a 1 A limit before any board is inserted.
                StartTestRigol();

                //write 1 to index 25 (on bits 8 and 9)  SILAB 1,2 turn on
                //write 0 to register index 25 (on bits 8 and 9) - SILAB 1,2 turn off
                //write 1 to index 25 (on bits 10 to 11) STLINK 1,2 turn on
                //write 0 to register index 25 (on bits 10 to 11)  STLINK 1,2 turn off
                ModbusMaskWriteFunction(MODBUSMASTER, 3, 24, 65535, 0); //reset
                // Full-mask writes to unit 3 registers 24 and 25 clear every fixture output:
                // supply bits, references and programmer supplies. A full mask also lets the write
                // go ahead when the read before it fails.
                ModbusMaskWriteFunction(MODBUSMASTER, 3, 25, 65535, 0);//DO reset
                // The serial is taken from FormStart.qrcode after the modal dialog closes, so it
                // is nulled first; otherwise the previous board's code would be reused.
                FormStart.qrcode = null;
                FormQRCode fQRCode = new FormQRCode("Načti DPS");
                fQRCode.ShowDialog();

                DPSmainserialnumber = FormStart.qrcode;
                // The protocol line pads the serial to six digits with leading zeros, so 1234
                // becomes 001234. A null serial is logged as 000000.
                Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6, '0'));

                // Null, empty and "000000" all count as a failed scan. Trace: scans 1 and 2 fail,
                // loadqrtimeout goes from 0 to 1 to 2 and the pass repeats. Scan 3 fails with
                // loadqrtimeout at 2, so the form closes and Start returns.
                if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber== "000000")
                {
                    if (loadqrtimeout < 2)
                    {
                        loadqrtimeout++;
                        repeat = true;
                        continue;
                    }
                    this.Close();
                    return;
                }
                else
                {
                    // Non-modal prompt that stays up while the loops below poll.
                    // Application.DoEvents keeps it painted and responsive.
                    FormWhatDoNext fwdndtpower = new FormWhatDoNext("Vložte DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow, "");
                    fwdndtpower.Show();
                    // First polls until unit 3 answers at all, then until bit 15 of its register
                    // 37 is set, which this code takes as the board being in place. EndTest waits
                    // for the same bit to clear.
                    ModbusReadFunction(MODBUSMASTER, 3, 37);
                    while (MODBUSMASTER.readerror)
                    {
                        ModbusReadFunction(MODBUSMASTER, 3, 37);
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(500);
                    }

                    // This loop does not test readerror. It relies on the loop above, which exits
                    // only after a read without error has filled values[0].
                    while ((values[0] & 0b_1000_0000_0000_0000) == 0)
                    {
                        ModbusReadFunction(MODBUSMASTER, 3, 37);
                        Application.DoEvents();
                        System.Threading.Thread.Sleep(500);
                    }
                    fwdndtpower.Close();                

                    // Runs every checked step and then EndTest. The checks below read
                    // FormStart.returnvalue after Test returns, and the last dialog Test shows is
                    // the choice prompt at the end of EndTest.
                    Test();
                }
                // 1 repeats the loop for the next board. 2 and 3 set FormStart.work and close the
                // form. 4 clears FormStart.work and ends the loop with the form still open, and
                // any other value also ends the loop without closing it.
                if (FormStart.returnvalue == 1)
                {
                    repeat = true;
                    continue;
                }
                if(FormStart.returnvalue == 2)
                {
                    FormStart.work = "mechanical";
                    this.Close();
                }
                if (FormStart.returnvalue == 3)
                {
                    FormStart.work = "";
                    this.Close();
                }
                if (FormStart.returnvalue == 4)
                {
                    FormStart.work = "";
                }
            }
            while (repeat);
        }
        /// <summary>
        /// Runs the checked steps in node-index order, which is the tree order set in the designer,
        /// and then always calls EndTest. Each step reads node.Checked at the moment it is reached,
        /// so once ShowError unchecks all nodes the remaining steps are skipped.
        /// </summary>
        private void Test()
        {
            //--------- send service couner to server ------------------------------------------
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            //--------------------------------------------------------------------------------
            treeView1.SelectedNode = null;
            // Cleared for each board so that ShowError treats the first failure of this pass as
            // new and shows its prompt.
            error = false;

            if (treeView1.Nodes[0].Checked == true)
            {
                //2) Power test DC
                MinPowerTest(treeView1.Nodes[0]);
                treeView1.Refresh();
            }

            // FormStart.FW, the firmware table that UploadChip searches, is reloaded from the
            // server only when one of the two SILAB uploads is checked.
            if (treeView1.Nodes[1].Checked == true || treeView1.Nodes[2].Checked == true) FindFWs(FormStart.moduleID);
            // Bit 8 of unit 3 register 25 powers the first SILAB target. The 2 s wait lets it come
            // up before the upload, and the bit is cleared afterwards whatever the upload result.
            if (treeView1.Nodes[1].Checked == true)
            {
                //2) Nahrání FW
                ModbusMaskWriteFunction(MODBUSMASTER,3, 25, 0b_1_0000_0000, 0b_1_0000_0000);//DO SILAB 1 VDD  zapnout 
                System.Threading.Thread.Sleep(2000);
                Writelog("SILAB usb debug adapter connected to SILAB IO (R) ...");
                UploadChip("IC31", treeView1.Nodes[1]);
                ModbusMaskWriteFunction(MODBUSMASTER, 3, 25, 0b_1_0000_0000, 0);//DO SILAB 1 VDD vypnout
                Writelog("SILAB usb debug adapter disconnected to SILAB IO (R)...");
                treeView1.Refresh();
                Application.DoEvents();
            }
            // Same sequence for the second SILAB target, on bit 9 and with designator IC32.
            if (treeView1.Nodes[2].Checked == true)
            {
                //2) Nahrání FW
                ModbusMaskWriteFunction(MODBUSMASTER,3, 25, 0b_10_0000_0000, 0b_10_0000_0000);//DO SILAB 2 VDD  zapnout 
                System.Threading.Thread.Sleep(2000);
                Writelog("SILAB usb debug adapter connected to SILAB IO (UNI) ...");
                UploadChip("IC32", treeView1.Nodes[2]);
                ModbusMaskWriteFunction(MODBUSMASTER,3, 25, 0b_10_0000_0000, 0);//DO SILAB 2 VDD vypnout 
                Writelog("SILAB usb debug adapter disconnected to SILAB IO (UNI)...");
                treeView1.Refresh();
                Application.DoEvents();
            }
            // Bit 10 switches the first ST target. UploadChip is called once per designator, U7a
            // then U7b, and the second call does not depend on the first call's result.
            if (treeView1.Nodes[3].Checked == true)
            {
                //2) Nahrání FW
                ModbusMaskWriteFunction(MODBUSMASTER,3, 25, 0b_100_0000_0000, 0b_100_0000_0000);//DO ST 1 zapnout 
                Writelog("ST connected...");
                UploadChip("U7a", treeView1.Nodes[3]);
                UploadChip("U7b", treeView1.Nodes[3]);
                ModbusMaskWriteFunction(MODBUSMASTER,3, 25, 0b_100_0000_0000, 0);//DO ST 1 vypnout
                Writelog("ST disconnected...");
                treeView1.Refresh();
                Application.DoEvents();
            }
            // Bit 11 switches the second ST target, which has a single designator.
            if (treeView1.Nodes[4].Checked == true)
            {
                //2) Nahrání FW
                ModbusMaskWriteFunction(MODBUSMASTER,3, 25, 0b_1000_0000_0000, 0b_1000_0000_0000);//DO ST 2 zapnout 
                Writelog("ST connected...");
                UploadChip("U27", treeView1.Nodes[4]);
                ModbusMaskWriteFunction(MODBUSMASTER,3, 25, 0b_1000_0000_0000, 0);//DO ST 2 vypnout 
                Writelog("ST disconnected...");
                treeView1.Refresh();
                Application.DoEvents();
            }

            // Only the AI1 1600 Ohm step initialises the board and connects its 24 VAC supply and
            // RS485 lines. The later calibration steps do not switch supply or RS485 themselves.
            if (treeView1.Nodes[5].Checked == true)
            {
                //kalibrace AI1-8  1600 Ohm
                Calibration1600OhmAI8(treeView1.Nodes[5]);
                treeView1.Refresh();
                Application.DoEvents();
            }
            if (treeView1.Nodes[6].Checked == true)
            {
                //kalibrace AI1-8  5000 Ohm
                Calibration5000OhmAI8(treeView1.Nodes[6]);
                treeView1.Refresh();
                Application.DoEvents();
            }
            if (treeView1.Nodes[7].Checked == true)
            {
                //kalibrace AI9-16  1600 Ohm
                Calibration1600OhmAI16(treeView1.Nodes[7]);
                treeView1.Refresh();
                Application.DoEvents();
            }
            if (treeView1.Nodes[8].Checked == true)
            {
                //kalibrace AI9-16  5000 Ohm
                Calibration5000OhmAI16(treeView1.Nodes[8]);
                treeView1.Refresh();
                Application.DoEvents();
            }
            if (treeView1.Nodes[9].Checked == true)
            {
                //kalibrace AI9-16  10 V
                Calibration10VAI16(treeView1.Nodes[9]);
                treeView1.Refresh();
                Application.DoEvents();
            }
            if (treeView1.Nodes[10].Checked == true)
            {
                //kalibrace AI9-16  20 mA
                Calibration20mAAI16(treeView1.Nodes[10]);
                treeView1.Refresh();
                Application.DoEvents();
            }
            if (treeView1.Nodes[11].Checked == true)
            {
                //5) AI test
                TestAI(treeView1.Nodes[11]);
                treeView1.Refresh();
                Application.DoEvents();
            }
            if (treeView1.Nodes[12].Checked == true)
            {
                //6) DO-DI test
                TestDIDO(treeView1.Nodes[12]);
                treeView1.Refresh();
                Application.DoEvents();
            }
            if (treeView1.Nodes[13].Checked == true)
            {
                //7) AO test
                TestAO(treeView1.Nodes[13]);
                treeView1.Refresh();
                Application.DoEvents();
            }
            // Switches every digital and analog output of unit 1 to full and does not switch them
            // back. EndTest later cuts the supply through unit 3 register 24.
            if (treeView1.Nodes[14].Checked == true)
            {
                //8) Max power test
                MaxPowertest(treeView1.Nodes[14]);
                treeView1.Refresh();
                Application.DoEvents();
            }

            // The address and parameters are written after all measurements. CreateLabel then
            // reports ADDRESSid and the firmware ids collected earlier to the server.
            if (treeView1.Nodes[15].Checked == true)
            {
                //3) SetAddress
                SetAddress(treeView1.Nodes[15]);
                treeView1.Refresh();
                Application.DoEvents();
            }
            if (treeView1.Nodes[16].Checked == true)
            {
                //3) SetRegisterList
                SetRegisterList(treeView1.Nodes[16]);
                treeView1.Refresh();
                Application.DoEvents();
            }
            if (treeView1.Nodes[17].Checked == true)
            {
                //9) Create label + FW Assigment
                CreateLabel(FormStart.moduleID, treeView1.Nodes[17]);
                treeView1.Refresh();
                Application.DoEvents();
            }
            // Runs after a failure too, so the log and protocol are always uploaded and the wait
            // for board removal always happens.
            EndTest();
        }     
        /// <summary>
        /// Measures the board's added load as the difference of two channel 1 power readings: one
        /// before, and one 3 s after, bits 0 and 2 of unit 3 register 24 are set. Trace: 1.2 W
        /// before and 4.5 W after give finalpower 3.3. That lies inside the exclusive 2.6 to 4.1 W
        /// window, so the step passes.
        /// </summary>
        private void MinPowerTest(TreeNode node)
        {
            double U1 = 0;
            double U2 = 0;

            /*************************************************************************************
             * algoritmus nalezeni efektivni spotreby dps
             * 
             * Zaheřeje se napájení (např 24V DC). Pomocí wattmetru se zaznamenají hodnoty napájecího napětí Uz a proudu Iz. 
             * Zatížit dps na max (testovani všech zdrojů najednou). 
             * Opět zaznamenat hodnoty elektrických veličin Uzz a Izz. Napájení vypněte. 
             * Teď vypočtěte: Uz * IZ = Pz a Uzz * Izz = Pzz. A Pzz-Pz = P.
            ****************************************************************************************/

            RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
            U1 = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));
            
            ModbusMaskWriteFunction(MODBUSMASTER, 3, 24, 0b_101, 0b_101); //connect power + DO1
            System.Threading.Thread.Sleep(3000);

            RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
            U2 = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ",")); 

            finalpower = (U2-U1);

            // The display text is the first three characters after padding with zeros. In a comma
            // culture 3.3 gives "3,3", padded to "3,30" and cut to "3,3"; 3.456 gives "3,4". The
            // pass check uses finalpower, not this text.
            string power1 = finalpower.ToString().PadRight(4, '0').Substring(0, 3);
            if (finalpower > 2.6 && finalpower < 4.1)
            {
                Writelog("Min power(24V DC):  " + power1 + "W Allowed power: 2,6W - 4,1W");
                Writeprotocol("PWR", "Min power (24V DC): " + power1 + "W", "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
            }
            else
            {
                Writelog("Min power(24V DC):  " + power1 + "W Allowed power: 2,6W - 4,1W");
                Writeprotocol("PWR", "Min power (24V DC): " + power1 + "W", "ERROR");
                ShowError("Min power (24V DC):  " + power1 + "W \t\t|BAD|");
                node.BackColor = Color.Red;
                node.Checked = false;
            }
                                                
        }
        /// <summary>
        /// Cuts the fixture outputs for 3 s, reconnects the supply bits, then loads the board
        /// fully. That means all 32 outputs of unit 1 in registers 24 and 25, and AO registers 26
        /// to 33 at 4095, the largest 12-bit value. After 3 s it reads channel 1 power once and
        /// passes on the exclusive 12 to 17 W window.
        /// </summary>
        private void MaxPowertest(TreeNode node)
        {
            ModbusMaskWriteFunction(MODBUSMASTER,3, 24, 0b_1111_1111_1111_1111, 0);//reset DO
            System.Threading.Thread.Sleep(3000); //cekat na vybiti-ztráty napájení
            ModbusMaskWriteFunction(MODBUSMASTER,3, 24, 0b_101, 0b_101); //connect power + DO1

            System.Threading.Thread.Sleep(3000);
            ModbusMaskWriteFunction (MODBUSMASTER,1, 24, 0b_1111_1111_1111_1111, 0b_1111_1111_1111_1111); //Turns on relays from 1 to 16 - DI test
            ModbusMaskWriteFunction (MODBUSMASTER,1, 25, 0b_1111_1111_1111_1111, 0b_1111_1111_1111_1111); //Turns on relays from 17 to 32 - DI test
            ModbusWriteFunction (MODBUSMASTER,1, 26, 4095); //AO1 - AO8 max
            ModbusWriteFunction (MODBUSMASTER,1, 27, 4095);
            ModbusWriteFunction (MODBUSMASTER,1, 28, 4095);
            ModbusWriteFunction (MODBUSMASTER,1, 29, 4095);
            ModbusWriteFunction (MODBUSMASTER,1, 30, 4095);
            ModbusWriteFunction (MODBUSMASTER,1, 31, 4095);
            ModbusWriteFunction (MODBUSMASTER,1, 32, 4095);
            ModbusWriteFunction (MODBUSMASTER,1, 33, 4095);

            System.Threading.Thread.Sleep(3000);
            RIGOLDP832A.writeLine(":MEAS:POWE? CH1");
            maxpower = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));
            // Only the log records this result. A failure also calls ShowError, which writes its
            // own protocol line.
            if ((maxpower >12)&&(maxpower < 17))
            {
                Writelog("Max power(24V DC):  " + maxpower.ToString() + "W Allowed power: 12.0 W - 17.0 W");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Max power(24V DC):  " + maxpower.ToString() + "W Allowed power: 12.0 W - 17.0 W "); 
                ShowError("Max effective power (24V DC):  " + maxpower.ToString() + "W Allowed power: 12.0 W - 17.0 W ");
                node.BackColor = Color.Red;              
            }                 
        }
        /// <summary>
        /// Initialises the board, then calibrates AI8 of unit 1 on its 0 to 1600 Ohm range with a
        /// two-point offset-and-span sequence, and checks it at the 800 Ohm point. The fixture
        /// selects each reference through unit 3 register 25: bits 0 and 12 for offset, bits 0 and
        /// 14 for span, and bits 0 and 13 for the check.
        /// </summary>
        private void Calibration1600OhmAI8(TreeNode node)
        {
            //INITIALIZE -Write 0 into index 24
            ModbusMaskWriteFunction(MODBUSMASTER,3, 24, 0b_1111_1111_1111_1111, 0);
            // Every fixture output stays off for 5 s before initialisation, so the board starts
            // from no supply.
            System.Threading.Thread.Sleep(5000);
            //INIT- Write 1 into index 24, bit 6 - reset ON
            ModbusMaskWriteFunction(MODBUSMASTER,3, 24, 0b_100_0000, 0b_100_0000);
            //TURN ON RS485: Write 1 into index 24, bit 14, then write 1 into index 24, bit 15
            MODBUSMASTER.MaskWriteFunction(3, 24, 0b_100_0000_0000_0000, 0b_100_0000_0000_0000, TbLog); //DO13 - RS485_TERM = 1
            // This call and the one before it use the modbus object's own MaskWriteFunction,
            // passing TbLog, instead of the local helper. They set bits 14 and 15 of unit 3
            // register 24.
            MODBUSMASTER.MaskWriteFunction(3, 24, 0b_1000_0000_0000_0000, 0b_1000_0000_0000_0000, TbLog); //DO14 - RS485_PullUp = 1
            Writelog("RS485 connected.");
            // Mask and value 0b_1010 set bits 1 and 3 together. Bit 6 (INIT), bits 14 and 15 and
            // every other bit keep the value just read.
            ModbusMaskWriteFunction(MODBUSMASTER,3, 24, 0b_1010, 0b_1010); //DO2 - Power 24VAC = 1
            Writelog("Power connect 24VAC.");
            System.Threading.Thread.Sleep(5000);
            // INIT is released 5 s after power-up. The same write is repeated after the EEPROM
            // check below.
            ModbusMaskWriteFunction(MODBUSMASTER,3, 24, 0b_100_0000, 0); //DO3 - INIT = 0
            Writelog("Disconnect INIT.");
            System.Threading.Thread.Sleep(2000);
            // Sets bit 4 of unit 1 register 3, then reads the register back 2 s later. Bit 10 of
            // that read decides whether EEPROM initialisation passed.
            ModbusMaskWriteFunction(MODBUSMASTER,1, 3, 0b_1_0000, 0b_1_0000); //Stav systému - Inf bit
            System.Threading.Thread.Sleep(2000);
            ModbusReadFunction(MODBUSMASTER,1, 3);
            Writelog("Register 3 hodnoty:  " + values[0].ToString());
            if ((values[0] & 0b_100_0000_0000) > 0)
            {
                Writeprotocol("INIT", "EEPROM initialization", "OK");
            }
            else
            {
                Writeprotocol("INIT", "EEPROM initialization", "ERROR");
                ShowError("EEPROM initialization ERROR.");
            }
             // Clearing INIT again leaves the register unchanged when the bit is already clear.
             ModbusMaskWriteFunction(MODBUSMASTER,3, 24, 0b_100_0000, 0); //DO3 - INIT = 0
             Writelog("Disconnect INIT.");
            //--------Turn on AI1 -AI8
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 7, 0b_1111_1111_1111_1111, 0b_0011_0011_0011_0011); //Turns on resistors R3 - R32
            // Together with register 7 just before it, register 8 gets 0b_0011 in every 4-bit
            // group; this method uses that pattern for the 0 to 1600 Ohm range. The 5000 Ohm
            // methods write 0b_0101 instead.
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 8, 0b_1111_1111_1111_1111, 0b_0011_0011_0011_0011); //Turn on AI1 - AI8
            Writelog("RXIO AI1-AI8 range 0-1600 Ohm.");
            // Offset point: unit 3 register 25 gets bits 0 and 12. The 3 s wait lets the reading
            // settle before calibration is triggered.
            ModbusMaskWriteFunction(MODBUSMASTER, 3, 25, 0b_1111_1111_1111_1111, 0b_0001_0000_0000_0001); //Set 0 Ohm on AI8
            Writelog("Set 0 Ohm on AI8.");
            System.Threading.Thread.Sleep(3000);
            // Bit 7 of unit 1 register 5 enables calibration. The next write's mask, 0b_1111_0000,
            // covers bits 4 to 7, so it clears bit 7 again while setting bit 5 for offset. That is
            // why bit 7 is set again before the span command.
            ModbusMaskWriteFunction( MODBUSMASTER, 1, 5, 0b_1000_0000, 0b_1000_0000); //Allow Calibration ON
            Writelog("Allow calibration.");
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 5, 0b_1111_0000, 0b_0010_0000); //Calibration offset Ch1 ON
            Writelog("Calibration offset.");
            System.Threading.Thread.Sleep(2000);
            // Span point: bits 0 and 14 of unit 3 register 25.
            ModbusMaskWriteFunction(MODBUSMASTER,3, 25, 0b_1111_1111_1111_1111, 0b_0100_0000_0000_0001); //Set 1600 Ohm on AI8 - DO4 ON
            Writelog("Set 1600 Ohm on AI8.");
            System.Threading.Thread.Sleep(3000);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 5, 0b_1000_0000, 0b_1000_0000); //Allow Calibration= 1
            // Works like the offset pair but sets bit 6 for span. Starting from the value just
            // written, mask 0b_1111_0000 turns 0b_1000_0000 into 0b_0100_0000.
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 5, 0b_1111_0000, 0b_0100_0000); //Calibration span Ch1 ON
            Writelog("Calibration span.");
            System.Threading.Thread.Sleep(2000);
            // Check point: bits 0 and 13. The code logs it as 800 Ohm and expects the reading
            // below to be 8000.
            ModbusMaskWriteFunction(MODBUSMASTER,3, 25, 0b_1111_1111_1111_1111, 0b_0010_0000_0000_0001); //Set 800 Ohm on AI8 - DO4 ON
            Writelog("Set 800 Ohm on AI8.");
            System.Threading.Thread.Sleep(3000);
            // Register 45 of unit 1 holds the AI8 reading, which the code treats as tenths of an
            // Ohm. Trace: 8012 gives deviation 12, under the limit of 20, and deviation2 1.2,
            // shown with three decimals in the current culture. A readerror on this read also
            // fails the check.
            ModbusReadFunction(MODBUSMASTER,1, 45);
            double deviation = Math.Abs(values[0] - 8000);
            double deviation2 = (values[0] - 8000);
            deviation2 = deviation2 / 10;
            string deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 20)&&(!MODBUSMASTER.readerror))
            {
                node.BackColor = Color.LightGreen;
                Writelog("Test AI8 ( 800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("CALIB", "Test AI8 ( 800 Ohm) dev: " + deviation3 + " Ohm", "OK");
            }
            else
            {
                Writelog("Test AI8 ( 800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("CALIB", "Test AI8 ( 800 Ohm) dev: " + deviation3 + " Ohm", "BAD");
                ShowError("Test AI8 ( 800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
                node.BackColor = Color.Red;                
            }
            node.Checked = false;
            
        }
        /// <summary>
        /// Repeats the AI8 offset-and-span sequence on the 0 to 5000 Ohm range, with bits 0 and 15
        /// as the span reference, and checks AI8 at the 800 Ohm point. It then checks AI1 to AI7 in
        /// unit 1 registers 38 to 44. It switches neither supply nor RS485, so it uses the state
        /// earlier steps left.
        /// </summary>
        private void Calibration5000OhmAI8(TreeNode node)
        {
            // 0b_0101 in each 4-bit group of registers 7 and 8 selects the range this method logs
            // as 0 to 5000 Ohm.
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 7, 0b_1111_1111_1111_1111, 0b_0101_0101_0101_0101); //Turns on resistors R1,R2,R9,R10,R17,R18,R25,R26
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 8, 0b_1111_1111_1111_1111, 0b_0101_0101_0101_0101); //Turn on AI1 - AI8
            Writelog("RXIO AI1-AI8 range 0-5000 Ohm.");

            ModbusMaskWriteFunction(MODBUSMASTER, 3, 25, 0b_1111_1111_1111_1111, 0b_0001_0000_0000_0001); //Set 0 Ohm on AI8 - DO13 ON
            Writelog("Set 0 Ohm on AI8.");
            System.Threading.Thread.Sleep(3000);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 5, 0b_1000_0000, 0b_1000_0000); //Allow Calibration ON
            Writelog("Allow calibration.");
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 5, 0b_1111_0000, 0b_0010_0000); //Calibration offset Ch1 ON
            Writelog("Calibration offset.");
            System.Threading.Thread.Sleep(2000);
            // Span point for this range: bit 15 with bit 0.
            ModbusMaskWriteFunction(MODBUSMASTER, 3, 25, 0b_1111_1111_1111_1111, 0b_1000_0000_0000_0001); //Set 5000 Ohm on AI8 - DO15 ON   
            Writelog("Set 5000 Ohm on AI8.");
            System.Threading.Thread.Sleep(3000);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 5, 0b_1000_0000, 0b_1000_0000); //Allow Calibration= 1
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 5, 0b_1111_0000, 0b_0100_0000); //Calibration span Ch1 ON
            Writelog("Calibration span.");
            System.Threading.Thread.Sleep(2000);
            ModbusMaskWriteFunction(MODBUSMASTER, 3, 25, 0b_1111_1111_1111_1111, 0b_0010_0000_0000_0001); //Set 800 Ohm on AI8 - DO4 ON
            Writelog("Set 800 Ohm on AI8.");
            System.Threading.Thread.Sleep(3000);
            ModbusReadFunction(MODBUSMASTER,1, 45);
            double deviation = Math.Abs(values[0] - 8000);
            double deviation2 = (values[0] - 8000);
            deviation2 = deviation2 / 10;
            string deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 20)&&(!MODBUSMASTER.readerror))
            {
                node.BackColor = Color.LightGreen;
                Writelog("Test AI8 (5000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("CALIB", "Test AI8 (5000 Ohm) dev: " + deviation3 + " Ohm", "OK");


            }
            else
            {
                Writelog("Test AI8 (5000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("CALIB", "Test AI8 (5000 Ohm) dev: " + deviation3 + " Ohm", "BAD");
                ShowError("Test AI8 (5000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
                node.BackColor = Color.Red;                
            }

            // AI1 to AI7 are read without switching the fixture. Each is compared with its own
            // expected count (9890, 9920, 9910, 9940, 9920, 9870, 9930) under a wider limit of 50,
            // and logged as 1000 Ohm. Trace: 9860 in register 38 gives deviation 30, a pass,
            // displayed as -3.000.
            ModbusReadFunction(MODBUSMASTER,1, 38);
            deviation = Math.Abs(values[0] - 9890);
            deviation2 = (values[0] - 9890);
            deviation2 = deviation2 / 10;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 50)&&(!MODBUSMASTER.readerror))
            {
                Writelog("Test AI1 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("Test AI1 (1000 Ohm)", "dev: " + deviation3 + " Ohm","OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI1 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("Test AI1 (1000 Ohm)", "dev: " + deviation3 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI1 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
            }
            ModbusReadFunction(MODBUSMASTER,1, 39);
            deviation = Math.Abs(values[0] - 9920);
            deviation2 = (values[0] - 9920);
            deviation2 = deviation2 / 10;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 50)&&(!MODBUSMASTER.readerror))
            {
                Writelog("Test AI2 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("Test AI2 (1000 Ohm)", "dev: " + deviation3 + " Ohm","OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI2 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("Test AI2 (1000 Ohm)", "dev: " + deviation3 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI2 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
            }
            ModbusReadFunction(MODBUSMASTER,1, 40);
            deviation = Math.Abs(values[0] - 9910);
            deviation2 = (values[0] - 9910);
            deviation2 = deviation2 / 10;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 50)&&(!MODBUSMASTER.readerror))
            {
                Writelog("Test AI3 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("Test AI3 (1000 Ohm)", "dev: " + deviation3 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI3 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("Test AI3 (1000 Ohm)", "dev: " + deviation3 + " Ohm","BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI3 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
            }
            ModbusReadFunction(MODBUSMASTER,1, 41);
            deviation = Math.Abs(values[0] - 9940);
            deviation2 = (values[0] - 9940);
            deviation2 = deviation2 / 10;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 50)&&(!MODBUSMASTER.readerror))
            {
                Writelog("Test AI4 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("Test AI4 (1000 Ohm)", "dev: " + deviation3 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI4 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("Test AI4 (1000 Ohm)", "dev: " + deviation3 + " Ohm","BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI4 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
            }
            ModbusReadFunction(MODBUSMASTER,1, 42);
            deviation = Math.Abs(values[0] - 9920);
            deviation2 = (values[0] - 9920);
            deviation2 = deviation2 / 10;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 50)&&(!MODBUSMASTER.readerror))
            {
                Writelog("Test AI5 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("Test AI5 (1000 Ohm)", "dev: " + deviation3 + " Ohm","OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI5 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("Test AI5 (1000 Ohm)", "dev: " + deviation3 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI5 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
            }
            ModbusReadFunction(MODBUSMASTER,1, 43);
            deviation = Math.Abs(values[0] - 9870);
            deviation2 = (values[0] - 9870);
            deviation2 = deviation2 / 10;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 50)&&(!MODBUSMASTER.readerror))
            {
                Writelog("Test AI6 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("Test AI6 (1000 Ohm)", "dev: " + deviation3 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI6 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("Test AI6 (1000 Ohm)", "dev: " + deviation3 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI6 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
            }
            ModbusReadFunction(MODBUSMASTER,1, 44);
            deviation = Math.Abs(values[0] - 9930);
            deviation2 = (values[0] - 9930);
            deviation2 = deviation2 / 10;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 50)&&(!MODBUSMASTER.readerror))
            {
                Writelog("Test AI7 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("Test AI7 (1000 Ohm)", "dev: " + deviation3 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI7 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("Test AI7 (1000 Ohm)", "dev: " + deviation3 + " Ohm" ,"BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI7 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
            }
            node.Checked = false;
        }
        /// <summary>
        /// Same offset, span and 800 Ohm check as for AI8, applied to AI16. Range bits go to unit 1
        /// registers 9 and 10 and calibration commands to unit 1 register 6, and the reading comes
        /// from register 53. Each fixture reference uses bit 7 of unit 3 register 25 in place of
        /// bit 0. It ends by clearing all of that register.
        /// </summary>
        private void Calibration1600OhmAI16(TreeNode node)
        {
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 9, 0b_1111_1111_1111_1111, 0b_0011_0011_0011_0011);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 10, 0b_1111_1111_1111_1111, 0b_0011_0011_0011_0011);
            Writelog("RXIO AI9-AI16 range 0-1600 Ohm.");
            ModbusMaskWriteFunction(MODBUSMASTER, 3, 25, 0b_1111_1111_1111_1111, 0b_0001_0000_1000_0000);
            Writelog("Set 0 Ohm on AI16.");
            System.Threading.Thread.Sleep(3000);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 6, 0b_1000_0000, 0b_1000_0000);
            Writelog("Allow calibration.");
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 6, 0b_1111_0000, 0b_0010_0000);
            Writelog("Calibration offset.");
            System.Threading.Thread.Sleep(2000);
            ModbusMaskWriteFunction(MODBUSMASTER, 3, 25, 0b_1111_1111_1111_1111, 0b_0100_0000_1000_0000);
            Writelog("Set 1600 Ohm on AI16.");
            System.Threading.Thread.Sleep(3000);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 6, 0b_1000_0000, 0b_1000_0000);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 6, 0b_1111_0000, 0b_0100_0000);
            Writelog("Calibration span.");
            System.Threading.Thread.Sleep(2000);
            ModbusMaskWriteFunction(MODBUSMASTER, 3, 25, 0b_1111_1111_1111_1111, 0b_0010_0000_1000_0000);
            Writelog("Set 800 Ohm on AI16.");
            System.Threading.Thread.Sleep(3000);
            ModbusReadFunction(MODBUSMASTER,1, 53);
            // Same scaling as for AI8, tenths of an Ohm with a limit of 20 counts. Trace: 7985
            // gives deviation 15, a pass, displayed as -1.500.
            double deviation = Math.Abs(values[0] - 8000);
            double deviation2 = (values[0] - 8000);
            deviation2 = deviation2 / 10;
            string deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 20)&&(!MODBUSMASTER.readerror))
            {
                node.BackColor = Color.LightGreen;
                Writelog("Test AI16 ( 800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("CALIB", "Test AI16 ( 800 Ohm) dev: " + deviation3 + " Ohm", "OK");
            }
            else
            {
                Writelog("Test AI16 ( 800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("CALIB", "Test AI16 ( 800 Ohm) dev: " + deviation3 + " Ohm", "BAD");
                ShowError("Test AI16 ( 800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
                node.BackColor = Color.Red;
            }
            node.Checked = false;
            // A full-mask write of 0 switches every reference off before the next step.
            ModbusMaskWriteFunction(MODBUSMASTER,3, 25, 0b_1111_1111_1111_1111,0);
        }
        /// <summary>
        /// AI16 on the 5000 Ohm range. It follows Calibration1600OhmAI16 with 0b_0101 per group and
        /// bits 7 and 15 as the span reference, and checks at the 800 Ohm point.
        /// </summary>
        private void Calibration5000OhmAI16(TreeNode node)
        {
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 9, 0b_1111_1111_1111_1111, 0b_0101_0101_0101_0101);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 10, 0b_1111_1111_1111_1111, 0b_0101_0101_0101_0101);
            Writelog("RXIO AI9-AI16 range 0-5000 Ohm.");
            ModbusMaskWriteFunction(MODBUSMASTER, 3, 25, 0b_1111_1111_1111_1111, 0b_0001_0000_1000_0000);
            Writelog("Set 0 Ohm on AI16.");
            System.Threading.Thread.Sleep(3000);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 6, 0b_1000_0000, 0b_1000_0000);
            Writelog("Allow calibration.");
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 6, 0b_1111_0000, 0b_0010_0000);
            Writelog("Calibration offset.");
            System.Threading.Thread.Sleep(2000);
            ModbusMaskWriteFunction(MODBUSMASTER, 3, 25, 0b_1111_1111_1111_1111, 0b_1000_0000_1000_0000);
            Writelog("Set 5000 Ohm on AI16.");
            System.Threading.Thread.Sleep(3000);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 6, 0b_1000_0000, 0b_1000_0000);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 6, 0b_1111_0000, 0b_0100_0000);
            Writelog("Calibration span.");
            System.Threading.Thread.Sleep(2000);
            ModbusMaskWriteFunction(MODBUSMASTER, 3, 25, 0b_1111_1111_1111_1111, 0b_0010_0000_1000_0000);
            Writelog("Set 800 Ohm on AI16.");
            System.Threading.Thread.Sleep(3000);
            ModbusReadFunction(MODBUSMASTER,1, 53);
            double deviation = Math.Abs(values[0] - 8000);
            double deviation2 = (values[0] - 8000);
            deviation2 = deviation2 / 10;
            string deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 20)&&(!MODBUSMASTER.readerror))
            {
                node.BackColor = Color.LightGreen;
                Writelog("Test AI16 ( 800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("CALIB", "Test AI16 ( 800 Ohm) dev: " + deviation3 + " Ohm", "OK");
            }
            else
            {
                Writelog("Test AI16 ( 800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("CALIB", "Test AI16 ( 800 Ohm) dev: " + deviation3 + " Ohm", "BAD");
                ShowError("Test AI16 ( 800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
                node.BackColor = Color.Red;
            }
            node.Checked = false;
        }
        /// <summary>
        /// Calibrates AI16 on the range selected by 0b_0010 per group, which the code logs as 0 to
        /// 10 V, using supply channel 2. Offset uses the reference bits 7 and 12. Span uses channel
        /// 2 at 10 V, connected through bit 4 of unit 3 register 24, and the check follows with
        /// channel 2 lowered to 5 V.
        /// </summary>
        private void Calibration10VAI16(TreeNode node)
        {
            // 0b_0010 in each 4-bit group of registers 9 and 10 selects the range this method logs
            // as 0 to 10 V.
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 9, 0b_1111_1111_1111_1111, 0b_0010_0010_0010_0010);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 10, 0b_1111_1111_1111_1111, 0b_0010_0010_0010_0010);       
            Writelog("RXIO AI9-AI16 range 0-10V.");
            ModbusMaskWriteFunction(MODBUSMASTER, 3, 25, 0b_1111_1111_1111_1111, 0b_0001_0000_1000_0000);
            Writelog("Set 0 Ohm on AI16.");
            System.Threading.Thread.Sleep(3000);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 6, 0b_1000_0000, 0b_1000_0000);
            Writelog("Allow calibration.");
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 6, 0b_1111_0000, 0b_0010_0000);
            Writelog("Calibration offset.");
            System.Threading.Thread.Sleep(2000);
            // Clears bit 12 and leaves bit 7 alone set in register 25 before the voltage source is
            // brought in.
            ModbusMaskWriteFunction(MODBUSMASTER, 3, 25, 0b_1111_1111_1111_1111, 0b_0000_0000_1000_0000);
            System.Threading.Thread.Sleep(2000);

            // :INST CH2 selects channel 2, so the following :CURR and :VOLT apply to it, and each
            // command gets 100 ms before the next. :OUTP CH2,ON switches only channel 2, so
            // channel 1 keeps feeding the board.
            RIGOLDP832A.writeLine(":INST CH2");
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":CURR 1");
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":VOLT 10");
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":OUTP CH2,ON");
            System.Threading.Thread.Sleep(100);
            // Zapinani CH2 power
            Writelog("Power source mode:CH2,10V,1A,ON");
            System.Threading.Thread.Sleep(2000);
            // Bit 4 of unit 3 register 24 is set after channel 2 has been on for 2 s. It is
            // cleared at the end of the method.
            ModbusMaskWriteFunction(MODBUSMASTER, 3, 24, 0b_1_0000, 0b_1_0000);
            System.Threading.Thread.Sleep(3000);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 6, 0b_1000_0000, 0b_1000_0000);
            Writelog("Allow calibration.");
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 6, 0b_1111_0000, 0b_0100_0000);
            Writelog("Calibration span.");
            System.Threading.Thread.Sleep(2000);

            // Only the voltage changes, to 5 V. The channel stays on with the same 1 A limit, and
            // 3 s pass before the read.
            RIGOLDP832A.writeLine(":INST CH2");
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":CURR 1");
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":VOLT 5");
            System.Threading.Thread.Sleep(100);
            Writelog("Set 5V ");
            System.Threading.Thread.Sleep(3000);
            ModbusReadFunction(MODBUSMASTER,1, 53);
            // Expected count 5000; the deviation is divided by 1000 and shown in volts, so the
            // reading is handled as millivolts. Trace: 5018 gives deviation 18, a pass under 20,
            // shown as 0.018 V, while 5020 fails.
            double deviation = Math.Abs(values[0] - 5000);
            double deviation2 = (values[0] - 5000);
            deviation2 = deviation2 / 1000;
            string deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 20)&&(!MODBUSMASTER.readerror))
            {
                node.BackColor = Color.LightGreen;
                Writelog("Test AI16 (0-10V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|OK|");
                Writeprotocol("CALIB", "Test AI16 (0-10V) dev: " + deviation3 + " V", "OK");
            }
            else
            {
                node.BackColor = Color.Red;
                Writelog("Test AI16 (0-10V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|BAD|");
                Writeprotocol("CALIB", "Test AI16 (0-10V) dev: " + deviation3 + " V", "BAD");
                ShowError("Test AI16 (0-10 V)\t\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V");
            }
            
           
            node.Checked = false;
            // Bit 4 goes off, then a 5 s pause precedes the next step.
            ModbusMaskWriteFunction(MODBUSMASTER,3, 24, 0b_1_0000,0);
            
            System.Threading.Thread.Sleep(5000);
        
        }
        /// <summary>
        /// Same sequence as Calibration10VAI16 for the range selected by 0b_0100 per group, logged
        /// as 0 to 20 mA. Span uses channel 2 at 2.5 V and the check uses 1.25 V with an expected
        /// count of 10000. It ends by clearing bit 4 of unit 3 register 24 and switching channel 2
        /// off.
        /// </summary>
        private void Calibration20mAAI16(TreeNode node)
        {
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 9, 0b_1111_1111_1111_1111, 0b_0100_0100_0100_0100);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 10, 0b_1111_1111_1111_1111, 0b_0100_0100_0100_0100);             
            Writelog("RXIO AI9-AI16 range 0-20mA.");
            ModbusMaskWriteFunction(MODBUSMASTER, 3, 25, 0b_1111_1111_1111_1111, 0b_0001_0000_1000_0000);
            Writelog("Set 0 Ohm on AI16.");
            System.Threading.Thread.Sleep(3000);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 6, 0b_1000_0000, 0b_1000_0000);
            Writelog("Allow calibration.");
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 6, 0b_1111_0000, 0b_0010_0000);
            Writelog("Calibration offset.");
            System.Threading.Thread.Sleep(2000);
            ModbusMaskWriteFunction(MODBUSMASTER, 3, 25, 0b_1111_1111_1111_1111, 0b_0000_0000_1000_0000);
            System.Threading.Thread.Sleep(2000);

           //Zapinani CH2 power
            RIGOLDP832A.writeLine(":INST CH2");
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":CURR 1");
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":VOLT 2.5");
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":OUTP CH2,ON");
            System.Threading.Thread.Sleep(100);
            Writelog("Power source mode:CH2,2.5V,1A,ON");
            System.Threading.Thread.Sleep(2000);
            ModbusMaskWriteFunction(MODBUSMASTER, 3, 24, 0b_1_0000, 0b_1_0000);
            System.Threading.Thread.Sleep(3000);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 6, 0b_1000_0000, 0b_1000_0000);
            Writelog("Allow calibration.");
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 6, 0b_1111_0000, 0b_0100_0000);
            Writelog("Calibration span.");
            System.Threading.Thread.Sleep(2000);

            RIGOLDP832A.writeLine(":INST CH2");
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":CURR 1");
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine(":VOLT 1.25");
            System.Threading.Thread.Sleep(100);
            Writelog("Set 1.25V ");
            System.Threading.Thread.Sleep(3000);
            ModbusReadFunction(MODBUSMASTER,1, 53);
            // Deviation from 10000 counts, divided by 1000 for the display under a V label. Trace:
            // 9990 gives deviation 10, a pass, shown as -0.010.
            double deviation = Math.Abs(values[0] - 10000);
            double deviation2 = (values[0] - 10000);
            deviation2 = deviation2 / 1000;
            string deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 20)&&(!MODBUSMASTER.readerror))
            {
                node.BackColor = Color.LightGreen;
                Writelog("Test AI16 (0-20mA)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|OK|");
                Writeprotocol("CALIB", "Test AI16 (0-20mA) dev: " + deviation3 + " V", "OK");
            }
            else
            {
                node.BackColor = Color.Red;
                Writelog("Test AI16 (0-20mA)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|BAD|");
                Writeprotocol("CALIB", "Test AI16 (0-20mA) dev: " + deviation3 + " V", "BAD");
                ShowError("Test AI16 (0-20mA)\t\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V");
            }
            node.Checked = false;
            ModbusMaskWriteFunction(MODBUSMASTER,3, 24, 0b_1_0000,0);
           
            // Channel 2 is switched off last, after bit 4 has been cleared.
            RIGOLDP832A.writeLine(":OUTP CH2,OFF");
                System.Threading.Thread.Sleep(100);
          
        }
        /// <summary>
        /// Checks AI9 to AI16 of unit 1 on the 1600 Ohm range. AI9, register 46, is compared with
        /// 9910. AI10 to AI16, registers 47 to 53, are each read with bit 13 plus one channel bit
        /// of unit 3 register 25 and compared with 8000. Every check allows fewer than 50 counts
        /// and also fails on readerror.
        /// </summary>
        private void TestAI(TreeNode node)
        {
            //Turn on AI9 to AI16
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 9, 0b_1111_1111_1111_1111, 0b_0011_0011_0011_0011);
            ModbusMaskWriteFunction(MODBUSMASTER, 1, 10, 0b_1111_1111_1111_1111, 0b_0011_0011_0011_0011);
            Writelog("RXIO AI9-AI16 range 0-1600 Ohm.");
            Writelog("Set 1000 Ohm on AI9.");
            System.Threading.Thread.Sleep(3000);

            ModbusReadFunction(MODBUSMASTER,1, 46);
            // Trace: 9940 gives deviation 30, a pass, and deviation2 is 30/1000, shown as 0.030.
            double deviation = Math.Abs(values[0] - 9910);
            double deviation2 = (values[0] - 9910);
            deviation2 = deviation2 / 1000;
            string deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 50)&&(!MODBUSMASTER.readerror))
            {
                Writelog("Test AI9 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("Test AI9 (1000 Ohm)", "dev: " + deviation3 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI9 (1000 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("Test AI9 (1000 Ohm)", "dev: " + deviation3 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI9 (1000 Ohm)\t\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
            }
            // Bit 13 is the reference bit that the calibration check point also uses. Bit 1
            // selects AI10, and each later channel moves the low bit up by one, from bit 2 for
            // AI11 to bit 7 for AI16. The full mask replaces the whole register each time.
            ModbusMaskWriteFunction(MODBUSMASTER,3, 25, 0b_1111_1111_1111_1111, 0b_0010_0000_0000_0010); //Set 800 Ohm on AI10 - DO14 ON   
            Writelog("Set 800 Ohm on AI10.");
            System.Threading.Thread.Sleep(3000);
            ModbusReadFunction(MODBUSMASTER,1, 47);
            deviation = Math.Abs(values[0] - 8000);
            deviation2 = (values[0] - 8000);
            deviation2 = deviation2 / 1000;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 50)&&(!MODBUSMASTER.readerror))
            {
                Writelog("Test AI10 (800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("Test AI10 (800 Ohm)", "dev: " + deviation3 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI10 (800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("Test AI10 (800 Ohm)", "dev: " + deviation3 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI10 (800 Ohm)\t\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
            }
            ModbusMaskWriteFunction(MODBUSMASTER,3, 25, 0b_1111_1111_1111_1111, 0b_0010_0000_0000_0100); //Set 800 Ohm on AI11 - DO15 ON   
            Writelog("Set 800 Ohm on AI11.");
            System.Threading.Thread.Sleep(3000);
            ModbusReadFunction(MODBUSMASTER,1, 48);
            deviation = Math.Abs(values[0] - 8000);
            deviation2 = (values[0] - 8000);
            deviation2 = deviation2 / 1000;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 50)&&(!MODBUSMASTER.readerror))
            {
                Writelog("Test AI11 (800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("Test AI11 (800 Ohm)", "dev: " + deviation3 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI11 (800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("Test AI11 (800 Ohm)", "dev: " + deviation3 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI11 (800 Ohm)\t\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
            }
            ModbusMaskWriteFunction(MODBUSMASTER,3, 25, 0b_1111_1111_1111_1111, 0b_0010_0000_0000_1000); //Set 800 Ohm on AI12 - DO16 ON   
            Writelog("Set 800 Ohm on AI12.");
            System.Threading.Thread.Sleep(3000);
            ModbusReadFunction(MODBUSMASTER,1, 49);
            deviation = Math.Abs(values[0] - 8000);
            deviation2 = (values[0] - 8000);
            deviation2 = deviation2 / 1000;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 50)&&(!MODBUSMASTER.readerror))
            {
                Writelog("Test AI12 (800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("Test AI12 (800 Ohm)", "dev: " + deviation3 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI12 (800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("Test AI12 (800 Ohm)", "dev: " + deviation3 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI12 (800 Ohm)\t\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
            }
            ModbusMaskWriteFunction(MODBUSMASTER,3, 25, 0b_1111_1111_1111_1111, 0b_0010_0000_0001_0000); //Set 800 Ohm on AI13 - DO17 ON   
            Writelog("Set 800 Ohm on AI13.");
            System.Threading.Thread.Sleep(3000);
            ModbusReadFunction(MODBUSMASTER,1, 50);
            deviation = Math.Abs(values[0] - 8000);
            deviation2 = (values[0] - 8000);
            deviation2 = deviation2 / 1000;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 50)&&(!MODBUSMASTER.readerror))
            {
                Writelog("Test AI13 (800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("Test AI13 (800 Ohm)", "dev: " + deviation3 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI13 (800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("Test AI13 (800 Ohm)", "dev: " + deviation3 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI13 (800 Ohm)\t\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
            }
            ModbusMaskWriteFunction(MODBUSMASTER,3, 25, 0b_1111_1111_1111_1111, 0b_0010_0000_0010_0000); //Set 800 Ohm on AI14 - DO18 ON   
            Writelog("Set 800 Ohm on AI14.");
            System.Threading.Thread.Sleep(3000);
            ModbusReadFunction(MODBUSMASTER,1, 51);
            deviation = Math.Abs(values[0] - 8000);
            deviation2 = (values[0] - 8000);
            deviation2 = deviation2 / 1000;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 50)&&(!MODBUSMASTER.readerror))
            {
                Writelog("Test AI14 (800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("Test AI14 (800 Ohm)", "dev: " + deviation3 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI14 (800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("Test AI14 (800 Ohm)", "dev: " + deviation3 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI14 (800 Ohm)\t\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
            }
            ModbusMaskWriteFunction(MODBUSMASTER,3, 25, 0b_1111_1111_1111_1111, 0b_0010_0000_0100_0000); //Set 800 Ohm on AI15
            Writelog("Set 800 Ohm on AI15.");
            System.Threading.Thread.Sleep(3000);
            ModbusReadFunction(MODBUSMASTER,1, 52);
            deviation = Math.Abs(values[0] - 8000);
            deviation2 = (values[0] - 8000);
            deviation2 = deviation2 / 1000;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 50)&&(!MODBUSMASTER.readerror))
            {
                Writelog("Test AI15 (800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("Test AI15 (800 Ohm)", "dev: " + deviation3 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI15 (800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("Test AI15 (800 Ohm)", "dev: " + deviation3 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI15 (800 Ohm)\t\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
            }
            ModbusMaskWriteFunction(MODBUSMASTER,3, 25, 0b_1111_1111_1111_1111, 0b_0010_0000_1000_0000); //Set 800 Ohm on AI16
            Writelog("Set 800 Ohm on AI16.");
            System.Threading.Thread.Sleep(3000);
            ModbusReadFunction(MODBUSMASTER,1, 53);
            deviation = Math.Abs(values[0] - 8000);
            deviation2 = (values[0] - 8000);
            deviation2 = deviation2 / 1000;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < 50)&&(!MODBUSMASTER.readerror))
            {
                Writelog("Test AI16 (800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|OK|");
                Writeprotocol("Test AI16 (800 Ohm)", "dev: " + deviation3 + " Ohm", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("Test AI16 (800 Ohm)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm\t|BAD|");
                Writeprotocol("Test AI16 (800 Ohm)", "dev: " + deviation3 + " Ohm", "BAD");
                node.BackColor = Color.Red;
                ShowError("Test AI16 (800 Ohm)\t\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " Ohm");
            }
            node.Checked = false;

           
        }
        /// <summary>
        /// Writes two complementary output patterns to unit 1 registers 24 and 25 and expects its
        /// inputs to follow bit for bit. First 0x5555 sets the odd-numbered outputs, then 0xAAAA
        /// sets the even ones. After 3 s for each pattern, register 36 is read for DI1 to DI16 and
        /// register 37 for DI17 to DI32.
        /// </summary>
        private void TestDIDO(TreeNode node)
        {
            // Starts green, and any failing bit turns it red.
            node.BackColor = Color.LightGreen;

            //-------DI1-16 test-----------------------
            ModbusMaskWriteFunction(MODBUSMASTER,1, 24, 0b_1111_1111_1111_1111,0b_0101_0101_0101_0101);
            ModbusMaskWriteFunction(MODBUSMASTER,1, 25, 0b_1111_1111_1111_1111, 0b_0101_0101_0101_0101);
            Writelog("Set odd DO-DI.");
            System.Threading.Thread.Sleep(3000);
            // Bit 0 is DI1 and bit 15 is DI16. With 0x5555 written, DI1, DI3 and every odd input
            // need their bit set and the even ones need it clear, so a read of 0x5555 passes all
            // sixteen checks.
            ModbusReadFunction(MODBUSMASTER,1, 36);
            if ((values[0] & 0b_1 ) > 0 )
            {
                Writelog("Test DI1 \t\t\t|OK|");
                Writeprotocol("Test DI1", " ","OK");
            }
            else
            {
                Writelog("Test DI1 \t\t\t|BAD|");
                Writeprotocol("Test DI1", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 1 - BAD"); 
  
            }
            if ((values[0] & 0b_10) == 0)
            {
                Writelog("Test DI2 \t\t\t|OK|");
                Writeprotocol("Test DI2", " ","OK");
            }
            else
            {
                Writelog("Test DI2 \t\t\t|BAD|");
                Writeprotocol("Test DI2", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 2 - BAD");
            }
            if ((values[0] & 0b_100) > 0)
            {
                Writelog("Test DI3 \t\t\t|OK|");
                Writeprotocol("Test DI3", " ","OK");
            }
            else
            {
                Writelog("Test DI3 \t\t\t|BAD|");
                Writeprotocol("Test DI3", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 3 - BAD");
            }
            if ((values[0] & 0b_1000) == 0)
            {
                Writelog("Test DI4 \t\t\t|OK|");
                Writeprotocol("Test DI4", " ","OK");
            }
            else
            {
                Writelog("Test DI4 \t\t\t|BAD|");
                Writeprotocol("Test DI4", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 4 - BAD");
            }
            if ((values[0] & 0b_10000) > 0)
            {
                Writelog("Test DI5 \t\t\t|OK|");
                Writeprotocol("Test DI5", " ","OK");
            }
            else
            {
                Writelog("Test DI5 \t\t\t|BAD|");
                Writeprotocol("Test DI5", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 5 - BAD");
            }
            if ((values[0] & 0b_100000) == 0)
            {
                Writelog("Test DI6 \t\t\t|OK|");
                Writeprotocol("Test DI6", " ","OK");
            }
            else
            {
                Writelog("Test DI6 \t\t\t|BAD|");
                Writeprotocol("Test DI6", " ","BAD");
                node.BackColor = Color.Red ;
                ShowError("TEST DI 6 - BAD");
            }
            if ((values[0] & 0b_1000000) > 0)
            {
                Writelog("Test DI7 \t\t\t|OK|");
                Writeprotocol("Test DI7", " ","OK");
            }
            else
            {
                Writelog("Test DI7 \t\t\t|BAD|");
                Writeprotocol("Test DI7", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 7 - BAD");
            }
            if ((values[0] & 0b_1000_0000) == 0)
            {
                Writelog("Test DI8 \t\t\t|OK|");
                Writeprotocol("Test DI8", " ","OK");
            }
            else
            {
                Writelog("Test DI8 \t\t\t|BAD|");
                Writeprotocol("Test DI8", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 8 - BAD");
            }
            if ((values[0] & 0b_1_0000_0000) > 0)
            {
                Writelog("Test DI9 \t\t\t|OK|");
                Writeprotocol("Test DI9", " ","OK");
            }
            else
            {
                Writelog("Test DI9 \t\t\t|BAD|");
                Writeprotocol("Test DI9", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 9 - BAD");
            }
            if ((values[0] & 0b_10_0000_0000) == 0)
            {
                Writelog("Test DI10 \t\t\t|OK|");
                Writeprotocol("Test DI10", " ","OK");
            }
            else
            {
                Writelog("Test DI10 \t\t\t|BAD|");
                Writeprotocol("Test DI10", " ","BAD");
                 node.BackColor = Color.Red;
                ShowError("TEST DI 10 - BAD");
            }
            if ((values[0] & 0b_100_0000_0000) > 0)
            {
                Writelog("Test DI11 \t\t\t|OK|");
                Writeprotocol("Test DI11", " ","OK");
            }
            else
            {
                Writelog("Test DI11 \t\t\t|BAD|");
                Writeprotocol("Test DI11", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 11 - BAD");
            }
            if ((values[0] & 0b_1000_0000_0000) == 0)
            {
                Writelog("Test DI12 \t\t\t|OK|");
                Writeprotocol("Test DI12", " ","OK");
            }
            else
            {
                Writelog("Test DI12 \t\t\t|BAD|");
                Writeprotocol("Test DI12", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 12 - BAD");
            }
            if ((values[0] & 0b_1_0000_0000_0000) > 0)
            {
                Writelog("Test DI13 \t\t\t|OK|");
                Writeprotocol("Test DI13", " ","OK");
            }
            else
            {
                Writelog("Test DI13 \t\t\t|BAD|");
                Writeprotocol("Test DI13", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 13 - BAD");
            }
            if ((values[0] & 0b_10_0000_0000_0000) == 0)
            {
                Writelog("Test DI14 \t\t\t|OK|");
                Writeprotocol("Test DI14", " ","OK");
            }
            else
            {
                Writelog("Test DI14 \t\t\t|BAD|");
                Writeprotocol("Test DI14", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 14 - BAD");
            }
            if ((values[0] & 0b_100_0000_0000_0000) > 0)
            {
                Writelog("Test DI15 \t\t\t|OK|");
                Writeprotocol("Test DI15", " ","OK");
            }
            else
            {
                Writelog("Test DI15 \t\t\t|BAD|");
                Writeprotocol("Test DI15", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 15 - BAD");
            }
            if ((values[0] & 0b_1000_0000_0000_0000) == 0)
            {
                Writelog("Test DI16 \t\t\t|OK|");
                Writeprotocol("Test DI16", " ","OK");
            }
            else
            {
                Writelog("Test DI16 \t\t\t|BAD|");
                Writeprotocol("Test DI16", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 16 - BAD");
            }

            //-------DI17-32 test-----------------------
            ModbusReadFunction(MODBUSMASTER,1, 37);
            // Register 37 carries DI17 to DI32 in the same bit order, bit 0 for DI17, and the same
            // odd-set, even-clear rule applies.
            if ((values[0] & 0b_1 ) > 0 )
            {
                Writelog("Test DI17 \t\t\t|OK|");
                Writeprotocol("Test DI17", " ","OK");
            }
            else
            {
                Writelog("Test DI17 \t\t\t|BAD|");
                Writeprotocol("Test DI17", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 17 - BAD");
            }
            if ((values[0] & 0b_10) == 0)
            {
                Writelog("Test DI18 \t\t\t|OK|");
                Writeprotocol("Test DI18", " ","OK");
            }
            else
            {
                Writelog("Test DI18 \t\t\t|BAD|");
                Writeprotocol("Test DI18", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 18 - BAD");
            }
            if ((values[0] & 0b_100) > 0)
            {
                Writelog("Test DI19 \t\t\t|OK|");
                Writeprotocol("Test DI19", " ","OK");
            }
            else
            {
                Writelog("Test DI19 \t\t\t|BAD|");
                Writeprotocol("Test DI19", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 19 - BAD");
            }
            if ((values[0] & 0b_1000) == 0)
            {
                Writelog("Test DI20 \t\t\t|OK|");
                Writeprotocol("Test DI20", " ","OK");
            }
            else
            {
                Writelog("Test DI20 \t\t\t|BAD|");
                Writeprotocol("Test DI20", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 20 - BAD");
            }
            if ((values[0] & 0b_10000) > 0)
            {
                Writelog("Test DI21 \t\t\t|OK|");
                Writeprotocol("Test DI21", " ","OK");
            }
            else
            {
                Writelog("Test DI21 \t\t\t|BAD|");
                Writeprotocol("Test DI21", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 21 - BAD");
            }
            // 0b_100_000 is bit 5 (32), the same value as 0b_100000. The underscores only group
            // digits.
            if ((values[0] & 0b_100_000) == 0)
            {
                Writelog("Test DI22 \t\t\t|OK|");
                Writeprotocol("Test DI22", " ","OK");
            }
            else
            {
                Writelog("Test DI22 \t\t\t|BAD|");
                Writeprotocol("Test DI22", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 22 - BAD");
            }
            if ((values[0] & 0b_1000000) > 0)
            {
                Writelog("Test DI23 \t\t\t|OK|");
                Writeprotocol("Test DI23", " ","OK");
            }
            else
            {
                Writelog("Test DI23 \t\t\t|BAD|");
                Writeprotocol("Test DI23", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 23 - BAD");
            }
            if ((values[0] & 0b_1000_0000) == 0)
            {
                Writelog("Test DI24 \t\t\t|OK|");
                Writeprotocol("Test DI24", " ","OK");
            }
            else
            {
                Writelog("Test DI24 \t\t\t|BAD|");
                Writeprotocol("Test DI24", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 24 - BAD");
            }
            if ((values[0] & 0b_1_0000_0000) > 0)
            {
                Writelog("Test DI25 \t\t\t|OK|");
                Writeprotocol("Test DI25", " ","OK");
            }
            else
            {
                Writelog("Test DI25 \t\t|BAD|");
                Writeprotocol("Test DI25", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 25 - BAD");
            }
            if ((values[0] & 0b_10_0000_0000) == 0)
            {
                Writelog("Test DI26 \t\t\t|OK|");
                Writeprotocol("Test DI26", " ","OK");
            }
            else
            {
                Writelog("Test DI26 \t\t\t|BAD|");
                Writeprotocol("Test DI26", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 26 - BAD");
            }
            if ((values[0] & 0b_100_0000_0000) > 0)
            {
                Writelog("Test DI27 \t\t\t|OK|");
                Writeprotocol("Test DI27", " ","OK");
            }
            else
            {
                Writelog("Test DI27 \t\t\t|BAD|");
                Writeprotocol("Test DI27", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 27 - BAD");
            }
            if ((values[0] & 0b_1000_0000_0000) == 0)
            {
                Writelog("Test DI28 \t\t\t|OK|");
                Writeprotocol("Test DI28", " ","OK");
            }
            else
            {
                Writelog("Test DI28 \t\t\t|BAD|");
                Writeprotocol("Test DI28", " ", "BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 28 - BAD");
            }
            if ((values[0] & 0b_1_0000_0000_0000) > 0)
            {
                Writelog("Test DI29 \t\t\t|OK|");
                Writeprotocol("Test DI29", " ", "OK");
            }
            else
            {
                Writelog("Test DI29 \t\t\t|BAD|");
                Writeprotocol("Test DI29", " ", "BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 29 - BAD");
            }
            if ((values[0] & 0b_10_0000_0000_0000) == 0)
            {
                Writelog("Test DI30 \t\t\t|OK|");
                Writeprotocol("Test DI30", " ", "OK");
            }
            else
            {
                Writelog("Test DI30 \t\t\t|BAD|");
                Writeprotocol("Test DI30", " ", "BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 30 - BAD");
            }
            if ((values[0] & 0b_100_0000_0000_0000) > 0)
            {
                Writelog("Test DI31 \t\t\t|OK|");
                Writeprotocol("Test DI31", " ", "OK");
            }
            else
            {
                Writelog("Test DI31 \t\t\t|BAD|");
                Writeprotocol("Test DI31", " ", "BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 31 - BAD");
            }
            if ((values[0] & 0b_1000_0000_0000_0000) == 0)
            {
                Writelog("Test DI32 \t\t\t|OK|");
                Writeprotocol("Test DI32", " ", "OK");
            }
            else
            {
                Writelog("Test DI32 \t\t\t|BAD|");
                Writeprotocol("Test DI32", " ", "BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 32 - BAD");
            }

            // Complementary pattern 0xAAAA: now the even-numbered inputs must be set and the odd
            // ones clear, so each input is seen both on and off across the two passes.
            ModbusMaskWriteFunction(MODBUSMASTER,1, 24, 0b_1111_1111_1111_1111, 0b_1010_1010_1010_1010);
            ModbusMaskWriteFunction(MODBUSMASTER,1, 25, 0b_1111_1111_1111_1111, 0b_1010_1010_1010_1010);
            Writelog("Set even DO-DI.");
            System.Threading.Thread.Sleep(3000);
            //-------DI1-16 test-----------------------

            ModbusReadFunction(MODBUSMASTER,1, 36);
            if ((values[0] & 0b_1 ) == 0 )
            {
                Writelog("Test DI1 \t\t\t|OK|");
                Writeprotocol("Test DI1", " ","OK");
            }
            else
            {
                Writelog("Test DI1 \t\t\t|BAD|");
                Writeprotocol("Test DI1", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 1 - BAD");
            }
            if ((values[0] & 0b_10) > 0)
            {
                Writelog("Test DI2 \t\t\t|OK|");
                Writeprotocol("Test DI2", " ","OK");
            }
            else
            {
                Writelog("Test DI2 \t\t\t|BAD|");
                Writeprotocol("Test DI2", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 2 - BAD");
            }
            if ((values[0] & 0b_100) == 0)
            {
                Writelog("Test DI3 \t\t\t|OK|");
                Writeprotocol("Test DI3", " ","OK");
            }
            else
            {
                Writelog("Test DI3 \t\t\t|BAD|");
                Writeprotocol("Test DI3", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 3 - BAD");
            }
            if ((values[0] & 0b_1000) > 0)
            {
                Writelog("Test DI4 \t\t\t|OK|");
                Writeprotocol("Test DI4", " ","OK");
            }
            else
            {
                Writelog("Test DI4 \t\t\t|BAD|");
                Writeprotocol("Test DI4", " ","BAD");
                node.BackColor = Color.Red ;
                ShowError("TEST DI 4 - BAD");
            }
            if ((values[0] & 0b_10000) == 0)
            {
                Writelog("Test DI5 \t\t\t|OK|");
                Writeprotocol("Test DI5", " ","OK");
            }
            else
            {
                Writelog("Test DI5 \t\t\t|BAD|");
                Writeprotocol("Test DI5", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 5 - BAD");
            }
            if ((values[0] & 0b_100000) > 0)
            {
                Writelog("Test DI6 \t\t\t|OK|");
                Writeprotocol("Test DI6", " ","OK");
            }
            else
            {
                Writelog("Test DI6 \t\t\t|BAD|");
                Writeprotocol("Test DI6", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 6 - BAD");
            }
            if ((values[0] & 0b_1000000) == 0)
            {
                Writelog("Test DI7 \t\t\t|OK|");
                Writeprotocol("Test DI7", " ","OK");
            }
            else
            {
                Writelog("Test DI7 \t\t\t|BAD|");
                Writeprotocol("Test DI7", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 7 - BAD");
            }
            if ((values[0] & 0b_1000_0000) > 0)
            {
                Writelog("Test DI8 \t\t\t|OK|");
                Writeprotocol("Test DI8", " ","OK");
            }
            else
            {
                Writelog("Test DI8 \t\t\t|BAD|");
                Writeprotocol("Test DI8", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 8 - BAD");
            }
            if ((values[0] & 0b_1_0000_0000) == 0)
            {
                Writelog("Test DI9 \t\t\t|OK|");
                Writeprotocol("Test DI9", " ","OK");
            }
            else
            {
                Writelog("Test DI9 \t\t\t|BAD|");
                Writeprotocol("Test DI9", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 9 - BAD");
            }
            if ((values[0] & 0b_10_0000_0000) > 0)
            {
                Writelog("Test DI10 \t\t\t|OK|");
                Writeprotocol("Test DI10", " ","OK");
            }
            else
            {
                Writelog("Test DI10 \t\t\t|BAD|");
                Writeprotocol("Test DI10", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 10 - BAD");
            }
            if ((values[0] & 0b_100_0000_0000) == 0)
            {
                Writelog("Test DI11 \t\t\t|OK|");
                Writeprotocol("Test DI11", " ","OK");
            }
            else
            {
                Writelog("Test DI11 \t\t\t|BAD|");
                Writeprotocol("Test DI11", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 11 - BAD");
            }
            if ((values[0] & 0b_1000_0000_0000) > 0)
            {
                Writelog("Test DI12 \t\t\t|OK|");
                Writeprotocol("Test DI12", " ","OK");
            }
            else
            {
                Writelog("Test DI12 \t\t\t|BAD|");
                Writeprotocol("Test DI12", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 12 - BAD");
            }
            if ((values[0] & 0b_1_0000_0000_0000) == 0)
            {
                Writelog("Test DI13 \t\t\t|OK|");
                Writeprotocol("Test DI13", " ","OK");
            }
            else
            {
                Writelog("Test DI13 \t\t\t|BAD|");
                Writeprotocol("Test DI13", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 13 - BAD");
            }
            if ((values[0] & 0b_10_0000_0000_0000) > 0)
            {
                Writelog("Test DI14 \t\t\t|OK|");
                Writeprotocol("Test DI14", " ","OK");
            }
            else
            {
                Writelog("Test DI14 \t\t\t|BAD|");
                Writeprotocol("Test DI14", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 14 - BAD");
            }
            if ((values[0] & 0b_100_0000_0000_0000) == 0)
            {
                Writelog("Test DI15 \t\t\t|OK|");
                Writeprotocol("Test DI15", " ","OK");
            }
            else
            {
                Writelog("Test DI15 \t\t\t|BAD|");
                Writeprotocol("Test DI15", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 15 - BAD");
            }
            if ((values[0] & 0b_1000_0000_0000_0000) > 0)
            {
                Writelog("Test DI16 \t\t\t|OK|");
                Writeprotocol("Test DI16", " ","OK");
            }
            else
            {
                Writelog("Test DI16 \t\t\t|BAD|");
                Writeprotocol("Test DI16", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 16 - BAD");
            }

            //-------DI17-32 test-----------------------
            ModbusReadFunction(MODBUSMASTER,1, 37);
            if ((values[0] & 0b_1 ) == 0 )
            {
                Writelog("Test DI17 \t\t\t|OK|");
                Writeprotocol("Test DI17", " ","OK");
            }
            else
            {
                Writelog("Test DI17 \t\t\t|BAD|");
                Writeprotocol("Test DI17", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 17 - BAD");
            }
            if ((values[0] & 0b_10) > 0)
            {
                Writelog("Test DI18 \t\t\t|OK|");
                Writeprotocol("Test DI18", " ","OK");
            }
            else
            {
                Writelog("Test DI18 \t\t\t|BAD|");
                Writeprotocol("Test DI18", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 18 - BAD");
            }
            if ((values[0] & 0b_100) == 0)
            {
                Writelog("Test DI19 \t\t\t|OK|");
                Writeprotocol("Test DI19", " ","OK");
            }
            else
            {
                Writelog("Test DI19 \t\t\t|BAD|");
                Writeprotocol("Test DI19", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 19 - BAD");
            }
            if ((values[0] & 0b_1000) > 0)
            {
                Writelog("Test DI20 \t\t\t|OK|");
                Writeprotocol("Test DI20", " ","OK");
            }
            else
            {
                Writelog("Test DI20 \t\t\t|BAD|");
                Writeprotocol("Test DI20", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 20 - BAD");
            }
            if ((values[0] & 0b_10000) == 0)
            {
                Writelog("Test DI21 \t\t\t|OK|");
                Writeprotocol("Test DI21", " ","OK");
            }
            else
            {
                Writelog("Test DI21 \t\t\t|BAD|");
                Writeprotocol("Test DI21", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 21 - BAD");
            }
            if ((values[0] & 0b_100_000) > 0)
            {
                Writelog("Test DI22 \t\t\t|OK|");
                Writeprotocol("Test DI22", " ","OK");
            }
            else
            {
                Writelog("Test DI22 \t\t\t|BAD|");
                Writeprotocol("Test DI22", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 22 - BAD");
            }
            if ((values[0] & 0b_1000000) == 0)
            {
                Writelog("Test DI23 \t\t\t|OK|");
                Writeprotocol("Test DI23", " ","OK");
            }
            else
            {
                Writelog("Test DI23 \t\t\t|BAD|");
                Writeprotocol("Test DI23", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 23 - BAD");
            }
            if ((values[0] & 0b_1000_0000) > 0)
            {
                Writelog("Test DI24 \t\t\t|OK|");
                Writeprotocol("Test DI24", " ","OK");
            }
            else
            {
                Writelog("Test DI24 \t\t\t|BAD|");
                Writeprotocol("Test DI24", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 24 - BAD");
            }
            if ((values[0] & 0b_1_0000_0000) == 0)
            {
                Writelog("Test DI25 \t\t\t|OK|");
                Writeprotocol("Test DI25", " ","OK");
            }
            else
            {
                Writelog("Test DI25 \t\t\t|BAD|");
                Writeprotocol("Test DI25", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 25 - BAD");
            }
            if ((values[0] & 0b_10_0000_0000) > 0)
            {
                Writelog("Test DI26 \t\t\t|OK|");
                Writeprotocol("Test DI26", " ","OK");
            }
            else
            {
                Writelog("Test DI26 \t\t\t|BAD|");
                Writeprotocol("Test DI26", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 26 - BAD");
            }
            if ((values[0] & 0b_100_0000_0000) == 0)
            {
                Writelog("Test DI27 \t\t\t|OK|");
                Writeprotocol("Test DI27", " ","OK");
            }
            else
            {
                Writelog("Test DI27 \t\t|BAD|");
                Writeprotocol("Test DI27", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 27 - BAD");
            }
            if ((values[0] & 0b_1000_0000_0000) > 0)
            {
                Writelog("Test DI28 \t\t\t|OK|");
                Writeprotocol("Test DI28", " ","OK");
            }
            else
            {
                Writelog("Test DI28 \t\t\t|BAD|");
                Writeprotocol("Test DI28", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 28 - BAD");
            }
            if ((values[0] & 0b_1_0000_0000_0000) == 0)
            {
                Writelog("Test DI29 \t\t\t|OK|");
                Writeprotocol("Test DI29", " ","OK");
            }
            else
            {
                Writelog("Test DI29 \t\t\t|BAD|");
                Writeprotocol("Test DI29", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 29 - BAD");
            }
            if ((values[0] & 0b_10_0000_0000_0000) > 0)
            {
                Writelog("Test DI30 \t\t\t|OK|");
                Writeprotocol("Test DI30", " ","OK");
            }
            else
            {
                Writelog("Test DI30 \t\t\t|BAD|");
                Writeprotocol("Test DI30", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 30 - BAD");
            }
            if ((values[0] & 0b_100_0000_0000_0000) == 0)
            {
                Writelog("Test DI31 \t\t\t|OK|");
                Writeprotocol("Test DI31", " ","OK");
            }
            else
            {
                Writelog("Test DI31 \t\t\t|BAD|");
                Writeprotocol("Test DI31", " ","BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 31 - BAD");
            }
            if ((values[0] & 0b_1000_0000_0000_0000) > 0)
            {
                Writelog("Test DI32 \t\t\t|OK|");
                Writeprotocol("Test DI32", " ", "OK");
            }
            else
            {
                Writelog("Test DI32 \t\t\t|BAD|");
                Writeprotocol("Test DI32", " ", "BAD");
                node.BackColor = Color.Red;
                ShowError("TEST DI 32 - BAD");
            }
            node.Checked = false;

            // All 32 outputs go off again before the next step.
            ModbusMaskWriteFunction(MODBUSMASTER,1, 24, 0b_1111_1111_1111_1111,0);
            ModbusMaskWriteFunction(MODBUSMASTER,1, 25, 0b_1111_1111_1111_1111,0);
                  
        }
        /// <summary>
        /// Sets the eight analog outputs of unit 1, registers 26 to 33, alternately to 1636 and
        /// 2454, which the notes call 4 V and 6 V, about 40% and 60% of 4095. Unit 3 registers 9
        /// and 10 get 0b_0010 per group, the pattern Calibration10VAI16 writes to unit 1. After 3 s
        /// unit 3 registers 46 to 53 are compared with 4000 and 6000 within AO_mistake.
        /// </summary>
        private void TestAO(TreeNode node)
        {
            //AO1 4V - Write 1636 (Decimal) or 0x0664 (Hex) 
            //AO1 6V - Write 2454 (Decimal) or 0x0996 (Hex)
            ModbusWriteFunction(MODBUSMASTER,1, 26, 1636);
            ModbusWriteFunction(MODBUSMASTER,1, 27, 2454);
            ModbusWriteFunction(MODBUSMASTER,1, 28, 1636);
            ModbusWriteFunction(MODBUSMASTER,1, 29, 2454);
            ModbusWriteFunction(MODBUSMASTER,1, 30, 1636);
            ModbusWriteFunction(MODBUSMASTER,1, 31, 2454);
            ModbusWriteFunction(MODBUSMASTER,1, 32, 1636);
            ModbusWriteFunction(MODBUSMASTER,1, 33, 2454);
            // These are plain writes, not mask writes: registers 9 and 10 are replaced whole, and
            // a write error goes to ShowError.
            ModbusWriteFunction(MODBUSMASTER,3, 9, 0b_0010_0010_0010_0010);
            ModbusWriteFunction(MODBUSMASTER,3, 10, 0b_0010_0010_0010_0010);
            System.Threading.Thread.Sleep(3000);
            ModbusReadFunction(MODBUSMASTER,3, 46);
            // Trace: 4090 in register 46 gives deviation 90, under 150, shown as 0.090 V; 4150
            // fails.
            double deviation = Math.Abs(values[0] - 4000);
            double deviation2 = (values[0] - 4000);
            deviation2 = deviation2 / 1000;
            string deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < AO_mistake)&&(!MODBUSMASTER.readerror))
            {
                Writelog("AO1 (4V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|OK|");
                Writeprotocol("Test AO1 (4V)", "dev: " + deviation3 + " V", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("AO1 (4V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|BAD|");
                Writeprotocol("Test AO1 (4V)", "dev: " + deviation3 + " V", "BAD");
                node.BackColor = Color.Red;
                ShowError("AO1 (4V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V");
            }
            ModbusReadFunction(MODBUSMASTER,3, 47);
            deviation = Math.Abs(values[0] - 6000);
            deviation2 = (values[0] - 6000);
            deviation2 = deviation2 / 1000;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < AO_mistake)&&(!MODBUSMASTER.readerror))
            {
                Writelog("AO2 (6V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|OK|");
                Writeprotocol("Test AO2 (6V)", "dev: " + deviation3 + " V", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("AO2 (6V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|BAD|");
                Writeprotocol("Test AO2 (6V)", "dev: " + deviation3 + " V", "BAD");
                node.BackColor = Color.Red;
                ShowError("AO2 (6V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V");
            }
            ModbusReadFunction(MODBUSMASTER,3, 48);
            deviation = Math.Abs(values[0] - 4000);
            deviation2 = (values[0] - 4000);
            deviation2 = deviation2 / 1000;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < AO_mistake)&&(!MODBUSMASTER.readerror))
            {
                Writelog("AO3 (4V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|OK|");
                Writeprotocol("Test AO3 (4V)", "dev: " + deviation3 + " V", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("AO3 (4V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|BAD|");
                Writeprotocol("Test AO3 (4V)", "dev: " + deviation3 + " V", "BAD");
                node.BackColor = Color.Red;
                ShowError("AO3 (4V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V");
            }
            ModbusReadFunction(MODBUSMASTER,3, 49);
            deviation = Math.Abs(values[0] - 6000);
            deviation2 = (values[0] - 6000);
            deviation2 = deviation2 / 1000;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < AO_mistake)&&(!MODBUSMASTER.readerror))
            {
                Writelog("AO4 (6V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|OK|");
                Writeprotocol("Test AO4 (6V)", "dev: " + deviation3 + " V", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("AO4 (6V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|BAD|");
                Writeprotocol("Test AO4 (6V)", "dev: " + deviation3 + " V", "BAD");
                node.BackColor = Color.Red;
                ShowError("AO4 (6V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V");
            }
            ModbusReadFunction(MODBUSMASTER,3, 50);
            deviation = Math.Abs(values[0] - 4000);
            deviation2 = (values[0] - 4000);
            deviation2 = deviation2 / 1000;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < AO_mistake)&&(!MODBUSMASTER.readerror))
            {
                Writelog("AO5 (4V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|OK|");
                Writeprotocol("Test AO5 (4V)", "dev: " + deviation3 + " V", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("AO5 (4V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|BAD|");
                Writeprotocol("Test AO5 (4V)", "dev: " + deviation3 + " V", "BAD");
                node.BackColor = Color.Red;
                ShowError("AO5 (4V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V");
            }
            ModbusReadFunction(MODBUSMASTER,3, 51);
            deviation = Math.Abs(values[0] - 6000);
            deviation2 = (values[0] - 6000);
            deviation2 = deviation2 / 1000;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < AO_mistake)&&(!MODBUSMASTER.readerror))
            {
                Writelog("AO6 (6V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|OK|");
                Writeprotocol("Test AO6 (6V)", "dev: " + deviation3 + " V", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("AO6 (6V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|BAD|");
                Writeprotocol("Test AO6 (6V)", "dev: " + deviation3 + " V", "BAD");
                node.BackColor = Color.Red;                
                ShowError("AO6 (6V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V");
            }
            ModbusReadFunction(MODBUSMASTER,3, 52);
            deviation = Math.Abs(values[0] - 4000);
            deviation2 = (values[0] - 4000);
            deviation2 = deviation2 / 1000;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < AO_mistake)&&(!MODBUSMASTER.readerror))
            {
                Writelog("AO7 (4V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|OK|");
                Writeprotocol("Test AO7 (4V)", "dev: " + deviation3 + " V", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("AO7 (4V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|BAD|");
                Writeprotocol("Test AO7 (4V)", "dev: " + deviation3 + " V", "BAD");
                node.BackColor = Color.Red;
                ShowError("AO7 (4V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V");
            }
            ModbusReadFunction(MODBUSMASTER,3, 53);
            deviation = Math.Abs(values[0] - 6000);
            deviation2 = (values[0] - 6000);
            deviation2 = deviation2 / 1000;
            deviation3 = string.Format("{0:F3}", deviation2);
            if ((deviation < AO_mistake)&&(!MODBUSMASTER.readerror))
            {
                Writelog("AO8 (6V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|OK|");
                Writeprotocol("Test AO8 (6V)", "dev: " + deviation3 + " V", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                Writelog("AO8 (6V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V\t|BAD|");
                Writeprotocol("Test AO8 (6V)", "dev: " + deviation3 + " V", "BAD");
                node.BackColor = Color.Red;
                ShowError("AO8 (6V)\tDev. pieces: " + deviation + "\tDevi. range: " + deviation3 + " V");
            }

            node.Checked = false;
        }
        /// <summary>
        /// Checks the board's address record on the server and offers to release an existing
        /// address. It then asks the server for the address of this order item and board, and
        /// writes that address into unit 1. The server id and value are kept for CreateLabel, with
        /// "0" and "default" when the server answers false.
        /// </summary>
        private void SetAddress(TreeNode node)
        {
            // Dle FormStart.polozkaobjednavkyID se dohledá na serveru prislusne cislo adresace v databazi, 
            // Vyvola se funkce v Modbus COM portu pro nahrani adresy

            //uvolneni adresy z DPS 
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=info_o_dps&vyrobni_cislo_dps=" + DPSmainserialnumber,"").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[1].Split(new[] { ';' });
            if (rozdelenaradka[4] !=  "0")
            {
                DialogResult dialogResult = MessageBox.Show("DPS již obsahuje přiřazenou adresu: " + rozdelenaradka[5]  + "\r\n Uvolnit adresu z DPS?", "Uvolnit adresu z DPS?", MessageBoxButtons.YesNo);
                if (dialogResult == DialogResult.Yes)
                {
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(new[] { ';' });
                    Writelog("galsavel_vyroba/dps_info.php?type=uvolni_adresu_z_dps&vyrobni_cislo_dps=" + DPSmainserialnumber);
                    Writelog(datafromserver[0]);
                    // The release counts as done when the first field contains "ok" in any letter
                    // case.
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
                    // Declining keeps the existing address. The step reports through ShowError and
                    // ends without writing an address.
                    ShowError("DPS již obsahuje přiřazenou adresu!" + rozdelenaradka[5]);
                    node.Checked = false;
                    return;

                }
            }
            //nahrání další adresy
            datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=adresa&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(new[] { ';' });
            // A first field of "false" means the server has no address for this item. Nothing is
            // written to the board, and the node stays grey.
            if (rozdelenaradka[0] == "false")
            {
                ADDRESSid = "0";
                ADDRESSvalue = "default";
                Writelog("Set address: default");
                node.BackColor = Color.LightGray;
            }
            else
            {
                rozdelenaradka = datafromserver[1].Split(new[] { ';' });
                ADDRESSid = rozdelenaradka[0];
                ADDRESSvalue = rozdelenaradka[1];
                // Bit 0 of unit 1 register 3 is set 1 s before the address goes into the low byte
                // of register 4. Convert.ToUInt16 throws on a non-numeric value. The helper ORs
                // the value in after masking, so a value above 255 would also set bits above the
                // low byte.
                ModbusMaskWriteFunction(MODBUSMASTER,1, 3, 0b_1, 0b_1);
                System.Threading.Thread.Sleep(1000);
                ushort addressvalue = Convert.ToUInt16(ADDRESSvalue);
                ModbusMaskWriteFunction(MODBUSMASTER,1, 4, 0b_1111_1111, addressvalue);
                System.Threading.Thread.Sleep(1000);
               
                Writelog("Now set address: " + ADDRESSvalue + " " + rozdelenaradka[2]);
                Writeprotocol("ADDRESS", "Set address: " + ADDRESSvalue + " " + rozdelenaradka[2], "OK");
                node.BackColor = Color.LightGreen;

            }
            node.Checked = false;
        }//ok
        /// <summary>
        /// Fetches the parameter file for the order item and writes each line, register;value, to
        /// unit 1. It then sets bit 0 of unit 1 register 3 and writes the last pair once more. Any
        /// exception inside, such as a parse failure on a blank or malformed line, ends the loop in
        /// a single ShowError.
        /// </summary>
        private void SetRegisterList(TreeNode node)
        {
            ushort wreg=0, wvalue=0;
            Writelog("Set parametr file... ");
            try
            {
                datafromserver = SERVER.SEND("galsavel_vyroba/parametrizace_info.php?type=parametrizacni_soubor&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID,"").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

                // The server answers the single word false when the item has no parameters, and
                // that counts as a pass.
                if (datafromserver[0] == "false")
                {
                    Writelog("Parametrization not set."); Writeprotocol("PARAM", "parametrization not set", ""); node.BackColor = Color.LightGreen;
                }
                else
                {
                    node.BackColor = Color.LightGreen;
                    for (ushort i = 0; i < datafromserver.Length; i++){
                        string[] rozdelenaradka = datafromserver[i].Split(new[] { ';' });
                        // The server's register number is 0-based. Adding 1 here cancels the -1 in
                        // ModbusWriteFunction, so line "12;300" writes 300 to Modbus address 12.
                        // The conversions throw for non-numeric text or numbers below -1, and the
                        // catch handles that.
                        wreg = Convert.ToUInt16(Convert.ToInt16(rozdelenaradka[0]) + 1);
                        wvalue = Convert.ToUInt16(rozdelenaradka[1]);
                        ModbusWriteFunction(MODBUSMASTER, 1, wreg, wvalue);
                        // ModbusWriteFunction already calls ShowError on a write error. The call
                        // here therefore comes second, and with error already set it only cuts
                        // power.
                        if (MODBUSMASTER.writeerror) { Writelog("Setting register: " + wreg + " : " + rozdelenaradka[1] + " (dec) \t\t|BAD|"); Writeprotocol("PARAM", "parametrization setting error " + wreg + " : " + rozdelenaradka[1] + " (dec)", "ERROR"); node.BackColor = Color.Red; ShowError("Setting register: " + wreg + " : " + rozdelenaradka[1] + " (dec)|BAD|"); }
                        else{ Writelog("Setting register: " + wreg + " : " + rozdelenaradka[1] + " (dec) \t\t|OK|"); Writeprotocol("PARAM", "parametrization setting error " + wreg + " : " + rozdelenaradka[1] + " (dec)", "OK"); }
                    }
                    // wreg and wvalue still hold the last line's pair when the loop ends, so that
                    // register is written again after bit 0 of register 3 is set.
                    ModbusMaskWriteFunction(MODBUSMASTER,1,3, 0b_1, 0b_1);
                    ModbusWriteFunction(MODBUSMASTER, 1, wreg, wvalue);
                    Writelog("Write to eeprom:  \t\t\t|OK|"); Writeprotocol("EEPROM", "Eeprom setting ", "OK");
                }
            }
            catch
            {
                ShowError("Setting register!");
            }
            treeView1.Refresh();
        }//OK
        
        /// <summary>
        /// Uploads the protocol and log text with the error flag, cuts every fixture output, mails
        /// the log on failure and tells the operator the result. It then waits for bit 15 of unit 3
        /// register 37 to clear, the bit Start waits to see set. Last it shows the modal choice
        /// prompt, after which Start reads FormStart.returnvalue.
        /// </summary>
        private void EndTest()
        {
            /**************************
             * END 
             * *************************/
            //Send protocol and log to server
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);

            // A full-mask 0 on unit 3 register 24 turns every fixture output off, including the
            // supply bits set by the power steps.
            ModbusMaskWriteFunction(MODBUSMASTER,3, 24, 0b_1111_1111_1111_1111,0);
            Writelog("Power disconnected.");
            // Only the mail is guarded here: an exception from SEND shows its message and the
            // sequence carries on.
            try
            {
                // Empty branch: a passing board sends no mail.
                if (error == false)
                {

                }
                else
                {
                    email.SEND(this.Name, TbLog.Text);
                }
                Writelog("Odeberte desku... ");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            FormWhatDoNext fwdnt;
            if (error)
            {
                fwdnt = new FormWhatDoNext("Odeberte špatnou DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Salmon, "");
                fwdnt.Show();
            }
            else
            {
                // On success, bits 8 to 11 of unit 3 register 29 pulse on twice for 100 ms; the
                // inline notes call this the green light. ShowError pulses the same bits three
                // times for 200 ms.
                ModbusMaskWriteFunction(MODBUSMASTER,3, 29, 0b_1111_1111_1111_1111, 0b_1111_0000_0000);//green led on
                System.Threading.Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER,3, 29, 0b_1111_1111_1111_1111, 0b_0000_0000_0000);//green led off
                System.Threading.Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER,3, 29, 0b_1111_1111_1111_1111, 0b_1111_0000_0000);//green led on
                System.Threading.Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER,3, 29, 0b_1111_1111_1111_1111, 0b_0000_0000_0000);//green led off

                
                fwdnt = new FormWhatDoNext("DPS je otestovaná a funkční.\r\nOdeberte otestovanou DPS z fixtury.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.LightGreen, "");
                fwdnt.Show();
            }

            // Polls every 500 ms with DoEvents so the non-modal message stays responsive. There is
            // no timeout, so the loop lasts until the bit clears.
            ModbusReadFunction(MODBUSMASTER,3, 37);

            while ((values[0] & 0b_1000_0000_0000_0000) > 0)
            {
                ModbusReadFunction(MODBUSMASTER,3, 37);
                Application.DoEvents();
                System.Threading.Thread.Sleep(500);
            }
            fwdnt.Close();

            // Modal prompt offering to test another board, close the window or keep it open.
            fwdnt = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            fwdnt.ShowDialog();
        }
        /// <summary>
        /// Reports the finished board to the server with its serial, the order item, ADDRESSid, the
        /// fixture id from the Kazeta setting, the user id and the uploaded firmware ids. If the
        /// reply is exactly "OK;" plus the serial, it offers to print a TESTED label.
        /// </summary>
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            //<-----ZAZNAMENÁNÍ PROGRAMOVÁNÍ NA SERVER------------------------------------------->
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID + "&id_adresace=" + ADDRESSid + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID),"").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // FWID ends in a comma, which is cut before sending: "12,15," goes out as "12,15", and
            // an empty FWID is sent empty. Success needs the first reply line to be exactly "OK;"
            // followed by the serial.
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");

                //vytištění štítku
                DialogResult dialogResult = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Chcete vytisknout označovací štítek?\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2);
                // The print prompt defaults to No (Button2), and answering No leaves the node
                // grey.
                if (dialogResult == DialogResult.Yes)
                {
                    string line1 = "Otestovano na: " + FormStart.kazetaNAME;
                    string line2 = "PN: " + FormStart.moduleID + " ADR: " + ADDRESSvalue;
                    // The firmware names are shortened by removing two fixed path parts, and
                    // FWNAME keeps its trailing comma on the label.
                    string line3 = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FWNAME.Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");
                    string line4 = FormStart.uzivatelJmeno;
                    string gs1 = DPSmainserialnumber;
                    string ktext = DPSmainserialnumber;
                    string status = "TESTED";
                    string vfor = "1";
                    string printerName = FormStart.printerNAME;
                    PrintLabelviamng Print = new PrintLabelviamng();
                    Print.Print(line1, line2, line3, line4, DateTime.Now.ToString(), gs1, ktext, status, vfor, printerName);
                    node.BackColor = Color.LightGreen;
                } else{ node.BackColor = Color.LightGray; }
                //---------------------------------------------------------------------------------    
            }

            else
            {
                // Any other reply is shown and logged as a firmware assignment error. ShowError is
                // not called, so error keeps its value and EndTest reports the earlier result.
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
            }
        }//ok
        /// <summary>
        /// Central failure handler. Every call cuts all fixture outputs through unit 3 register 24.
        /// Only the first call of a pass, while error is false, also flashes the lights, asks about
        /// an error label, writes the protocol line, unchecks every node and sets error.
        /// </summary>
        private void ShowError(string chyba)
        {
            
            ModbusMaskWriteFunction(MODBUSMASTER,3, 24, 0b_1111_1111_1111_1111,0); 
            Writelog("Odpojení napájení 24VDC.");
            if (error == false)
            {
                // Three 200 ms pulses of bits 8 to 11 on unit 3 register 29, which the notes call
                // the red lights.
                ModbusMaskWriteFunction(MODBUSMASTER, 3, 29, 0b_1111_1111_1111_1111, 0b_1111_0000_0000);//switch on red lights
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 3, 29, 0b_1111_1111_1111_1111, 0b_0000_0000_0000);//switch off red lights
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 3, 29, 0b_1111_1111_1111_1111, 0b_1111_0000_0000);//switch on red lights
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 3, 29, 0b_1111_1111_1111_1111,0);//switch off red lights
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 3, 29, 0b_1111_1111_1111_1111, 0b_1111_0000_0000);//switch on red lights
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 3, 29, 0b_1111_1111_1111_1111, 0);//switch off red lights


                FormWhatDoNext FWNDT = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, "");
                FWNDT.ShowDialog();
                // 1 prints an error label, 3 does nothing and 4 opens the defect list. Any other
                // answer falls through to the lines after the switch.
                switch (FormStart.returnvalue)
                {
                    case (1):
                        // Padding to 130 characters keeps both Substring calls in range. A
                        // 40-character message becomes 130 characters; line2 gets characters 0 to
                        // 59 and line3 characters 60 to 129, mostly spaces. Text beyond 130
                        // characters is left off the label.
                        chyba = chyba.PadRight(130, ' ');
                        string line1 = "ERROR: ";
                        string line2 = chyba.Substring(0, 60);
                        string line3 = chyba.Substring(60, 70);
                        string line4 = FormStart.uzivatelJmeno;
                        string gs1 = DPSmainserialnumber;
                        string ktext = DPSmainserialnumber;
                        string status = "ERROR";
                        string vfor = "1";
                        string printerName = FormStart.printerNAME;
                        PrintLabelviamng Print = new PrintLabelviamng();
                        Print.Print(line1, line2, line3, line4, DateTime.Now.ToString(), gs1, ktext, status, vfor, printerName);
                        break;
                    case (3):
                        //nedělej nic 
                        break;
                    case (4):
                        AT.FormShowDefects showDefects = new AT.FormShowDefects();
                        showDefects.ShowDialog();
                        break;
                }
                Writeprotocol("TEST", " ERROR: " + chyba, "");                
                // Unchecking every node ends the remaining steps in Test, while EndTest still
                // runs.
                foreach (TreeNode node in treeView1.Nodes) node.Checked = false;
                error = true;
            }
        }
        /// <summary>
        /// Loads the firmware list for a product into FormStart.FW, one row per non-empty reply
        /// line after the first, which is blanked. Column 0 is field 4, the designator UploadChip
        /// looks for, and column 1 is field 3, matched against processor types. Column 2 is field 2
        /// with slashes turned into backslashes, and column 3 is field 0, the id collected into
        /// FWID. DPSname and DPSID come from the last line read.
        /// </summary>
        private void FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            datafromserver[0] = ""; //vynuluje se nefunkční řádek

            int f = 0;
            // The array has one row per reply line minus the dropped first line. A blank line,
            // such as one left after a trailing newline, still counts, so rows at the end stay
            // null. Example: a header plus two records gives three lines and two rows.
            FormStart.FW = new string[datafromserver.Length - 1, 4];
            foreach (var radek in datafromserver)
            {
                if (radek != "")
                {
                    rozdelenaradka = radek.Split(new[] { ';' });
                    FormStart.FW[f, 0] = rozdelenaradka[4];
                    FormStart.FW[f, 1] = rozdelenaradka[3];
                    FormStart.FW[f, 2] = rozdelenaradka[2].Replace("/", "\\");
                    FormStart.FW[f, 3] = rozdelenaradka[0];
                    DPSname = rozdelenaradka[6];
                    DPSID = rozdelenaradka[5];
                    f++;
                }
            }
        }//OK
        /// <summary>
        /// For one board designator, finds a firmware row whose processor text contains a known
        /// processor type and checks with the server that the board may be programmed. It then
        /// invokes, by reflection, the upload method named in FormStart.PROCESORTYPE. A success
        /// records the firmware and returns; a failure calls ShowError and the search moves on to
        /// the next match.
        /// </summary>
        private void UploadChip(string oznaceninaDPS, TreeNode node)
        {
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int j = 0; j < FormStart.PROCESORTYPE.GetLength(0); j++)
                {
                    // Both tests are substring matches: the processor type must appear in column 1
                    // and the designator in column 0.
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[j, 0]))
                    {
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                        {
                            string temp = FormStart.PROCESORTYPE[j, 1];
                            // An empty method name stops the whole search with a message and
                            // leaves the node as it was.
                            if (temp == "")
                            {
                                MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR", MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1);
                                return;
                            }

                            // Both the server check and the upload sit inside this test. Without a
                            // scanned code nothing is uploaded and the node is not changed.
                            if (FormStart.qrcode != "" && FormStart.qrcode != null)
                            {
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID,"").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                // Reply codes: error;1, error;4 and error;5 are fatal and return.
                                // error;2 and error;3 offer a release and go on to the upload only
                                // if the release reply contains OK. Any other error; text calls
                                // ShowError, and break leaves only the inner loop over processor
                                // types.
                                if (datafromserver[0].Contains("error;1"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }
                                if (datafromserver[0].Contains("error;2"))
                                {
                                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dialogResult == DialogResult.Yes)
                                    {
                                        string[] releaseresult = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");
                                        if (!releaseresult[0].Contains("OK"))
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + releaseresult[0]);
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
                                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dialogResult == DialogResult.Yes)
                                    {

                                        string[] releaseresult = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;", ""), "ERROR");
                                        if (!releaseresult[0].Contains("OK"))
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + releaseresult[0]);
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
                                    ShowError(datafromserver[0].Replace("error;",""));
                                    break;
                                }

                                // GetMethod(string) finds public members only. The table must
                                // therefore name a public method of this form that takes one
                                // string and returns int, such as UploadSILAB or UploadSTlink. A
                                // name with no match gives null, and Invoke then throws.
                                Type t = this.GetType();
                                MethodInfo method = t.GetMethod(temp);
                                if ((int)method.Invoke(this, new object[] { oznaceninaDPS }) == 1)
                                {
                                    Writeprotocol("FW", FormStart.FW[i, 2].ToString(), "OK");
                                    // Ids and paths are appended with a trailing comma, and
                                    // CreateLabel strips the last comma from FWID.
                                    FWID = FWID + FormStart.FW[i, 3] + ",";
                                    FWNAME = FWNAME + FormStart.FW[i, 2] + ",";
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                    return;
                                }
                                else
                                {
                                    // The search continues after a failure, so a later row for the
                                    // same designator can still be uploaded.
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
        }//OK
        /// <summary>
        /// Makes up to three upload attempts. Each finds the latest firmware for the processor
        /// through SILAB, copies it into the local temp folder over any earlier copy, and runs the
        /// upload with the adapter from the SilabUSB setting. Exit code 0 returns 1 at once. After
        /// the last failed attempt, ShowError reports the exit code as readable text and 0 is
        /// returned.
        /// </summary>
        public int UploadSILAB(string oznaceniprocesoru)
        {
            int tries = 2, i = 0;
            SILAB silab;
            do
            {
                i++;
                silab = new SILAB();
                silab.FoundFW(oznaceniprocesoru);
                
                Writelog("lastFW " + silab.lastfirmware);
                // File.Copy throws if lastfirmware is empty or the file is missing, and no handler
                // in this method catches it.
                File.Copy(silab.lastfirmware, "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(silab.lastfirmware), true);
                System.Threading.Thread.Sleep(2000);
                Writelog("Copy - C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(silab.lastfirmware));
                silab.UploadCMD(findsetting.FindValueOf("SilabUSB"), "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(silab.lastfirmware));

                if (silab.exitcode == 0)
                {
                    Writelog("Upload processor " + oznaceniprocesoru + " - Exitcode: " + silab.exitcode + " - OK"); Writeprotocol("FW", "Upload processor: " + oznaceniprocesoru, "OK");
                    return 1;
                }
                // Trace: i is 1, 2 and 3 after the three increments, and the break comes when i
                // reaches 3. So tries = 2 means two retries after the first attempt, with 3 s
                // between attempts.
                if (i >= (tries + 1)) { break; }
                System.Threading.Thread.Sleep(3000);
            }
            while (true);

            Writelog("Nahrání procesoru: " + oznaceniprocesoru +" - Exitcode: " + silab.exitcode + " - ERROR!"); Writeprotocol("FW", "Nahrání procesoru: " + oznaceniprocesoru, "ERROR");

            if (silab.exitcode == 0) ShowError("Chyba programování SILAB: No Errors");
            else if (silab.exitcode == 1) ShowError("Chyba programování SILAB: File name or path Error");
            else if (silab.exitcode == 2) ShowError("Chyba programování SILAB: Com Port Error");
            else if (silab.exitcode == 3) ShowError("Chyba programování SILAB: Download Sequence Error");
            else if (silab.exitcode == 4) ShowError("Chyba programování SILAB: Reset Sequence Error");
            else if (silab.exitcode == 5) ShowError("Chyba programování SILAB: Device Erase Error");
            else if (silab.exitcode == 6) ShowError("Chyba programování SILAB: Set Run Mode Error");
            else if (silab.exitcode == 7) ShowError("Chyba programování SILAB: Error Closing COM Port");
            else if (silab.exitcode == 8) ShowError("Chyba programování SILAB: Invalid command line options");
            else if (silab.exitcode == 9) ShowError("Chyba programování SILAB: Invalid Device Number Error (Multi Device only)");
            else if (silab.exitcode == 10) ShowError("Chyba programování SILAB: Invalid Instruction Register bit Error (Multi Device only)");
            else if (silab.exitcode == 11) ShowError("Chyba programování SILAB: USB Debug Adapter DLL not found");
            else if (silab.exitcode == 12) ShowError("Chyba programování SILAB: USB Debug Adapter Error");
            else if (silab.exitcode == 13) ShowError("Chyba programování SILAB: ConnectUSB Command Failed");
            else if (silab.exitcode == 14) ShowError("Chyba programování SILAB: Connect comand failed");
            else if (silab.exitcode == 15) ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnect");
            else if (silab.exitcode == 16) ShowError("Chyba programování SILAB: Error SetJTAGDeviceAndConnectUSB");
            else if (silab.exitcode == 17) ShowError("Chyba programování SILAB: Error getting number of USB Debug adapter devices");
            else if (silab.exitcode == 18) ShowError("Chyba programování SILAB: USB debug adapter out of range");
            else if (silab.exitcode == 19) ShowError("Chyba programování SILAB: Error getting USB debug adapter device serial number");
            else if (silab.exitcode == 20) ShowError("Chyba programování SILAB: Verification error");
            return 0;
        }//OK --
        /// <summary>
        /// Single attempt: copies the latest firmware found for the processor to the temp folder
        /// and uploads it with the "-P" option. It returns 1 on exit code 0 and 0 otherwise, and
        /// leaves error reporting to UploadChip.
        /// </summary>
        public int UploadSTlink(string oznaceniprocesoru)
        {
            STLINK STlink = new STLINK();
            
            
            STlink.FoundFW(oznaceniprocesoru);
            string cesta = Path.GetDirectoryName(STlink.lastfirmware);
            File.Copy(STlink.lastfirmware, "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(STlink.lastfirmware), true);
            STlink.UploadCMD("C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(STlink.lastfirmware), "-P", "");

            if (STlink.exitcode == 0)
            {
                Writelog("Processor ST upload OK.");
                return 1;
            }
            else
            {
                Writelog("Processor ST upload ERROR.");
                return 0;
            }
        }//OK
        /// <summary>
        /// Writes one holding register with function 16. Registers are given 1-based and sent as
        /// register - 1, so register 26 goes out as address 25. A write error goes through
        /// ShowError, which on the first failure stops the remaining steps.
        /// </summary>
        private void ModbusWriteFunction(Modbus_Poll_CS.modbus MODBUS, byte address , ushort register, ushort setvalue )
        {
            ushort[] values_local = new ushort[1];
            values_local[0] = setvalue;
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values_local);
            if (MODBUS.writeerror)
                ShowError("ModbusWriteFunction: " + MODBUS.ToString() + ",adresa:" + address.ToString() + "reg:" + register.ToString() + "data:" + setvalue.ToString());
        }//OK
        /// <summary>
        /// Reads one holding register with function 3 into values. It does not check readerror;
        /// callers that care test MODBUSMASTER.readerror themselves.
        /// </summary>
        private void ModbusReadFunction(Modbus_Poll_CS.modbus MODBUS, byte address, ushort register )
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);

        }//OK
        /// <summary>
        /// Read-modify-write of one register: the current value is read into values, the mask bits
        /// are cleared, setvalue is ORed in and the result is written back. Trace: a read of 0x00F0
        /// with mask 0x0101 and setvalue 0x0001 gives 0x00F0 &amp; ~0x0101 = 0x00F0, then 0x00F1.
        /// setvalue is not limited to the mask.
        /// </summary>
        private void ModbusMaskWriteFunction(Modbus_Poll_CS.modbus MODBUS, byte address, ushort register, ushort mask, ushort setvalue )
        {
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            // After a failed read the write is skipped unless the mask is 0xFFFF, because a full
            // mask replaces every bit and the old value does not matter. Write errors are only
            // logged here, unlike in ModbusWriteFunction.
            if (MODBUS.readerror) { Writelog(MODBUS.modbusStatus); if (mask != 0xFFFF) return; }
            values[0] = Convert.ToUInt16(values[0] & ~(mask));
            values[0] |= (setvalue);
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            if (MODBUS.writeerror) { Writelog(MODBUS.modbusStatus); }

        }//OK
        //---------------------------------------------------------------------------------------
        //<----Events
        private void Form_Load(object sender, EventArgs e)
        {
          
            // The board loop runs inside the Load event, so this call returns only when the loop
            // ends or the form is closed.
            Start();            
             
        }
        /// <summary>
        /// Closes both Modbus objects opened in the constructor.
        /// </summary>
        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            MODBUSMASTER.Close();
            MODBUSSLAVE.Close();
        }
        /// <summary>
        /// Connects to the supply at the IP setting on TCP port 5555 and sends *IDN?. If the reply
        /// contains the expected identity, it sets channel 1 to 24 V with a 1 A limit, switches it
        /// on and waits 2 s. Otherwise it only logs and shows a message, and later SCPI calls are
        /// still made.
        /// </summary>
        private void StartTestRigol()
        {
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            System.Threading.Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                RIGOLDP832A.writeLine(":INST CH1");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 1");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 24");
                System.Threading.Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");
                System.Threading.Thread.Sleep(2000);
            }
            else { Writelog("Power source RigolDP832 not connected!"); MessageBox.Show("Power source RigolDP832 not connected!"); }
        }//OK
        /// <summary>
        /// Opens a clicked picture's ImageLocation with the shell's default program; senders that
        /// are not PictureBoxes are ignored.
        /// </summary>
        private void OpenPictures(object sender, EventArgs e)
        {
            PictureBox picture = sender as PictureBox;
            if (picture != null)
            {
                Process.Start(picture.ImageLocation);
            }
        }//OK
        /// <summary>
        /// Appends a timestamped line to the log box. DoEvents lets the text appear during the long
        /// blocking sleeps of the test steps.
        /// </summary>
        private void Writelog(string message)
        {
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }//OK
        /// <summary>
        /// Appends one protocol line: a timestamp, "fce: message" padded with spaces to 60
        /// characters, then the status between bars. Trace: "PWR: x" (6 characters) gets 54 spaces.
        /// Text of 60 or more characters gets no padding and is not cut, so its status column
        /// shifts right.
        /// </summary>
        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            string temp1 = fce + ": " + message;
            int pocet = 60 - temp1.Length;
            string temp2 = temp1;
            for (int i = 0; i < pocet; i++)
            {
                temp2 = temp2 + " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + temp2 + "|" + Status + "|" + "\r\n");
            Application.DoEvents();
        }//OK
        /// <summary>
        /// Clicking the log moves the splitter to 700 to widen the log pane; clicking the protocol
        /// moves it to 100 to widen the protocol pane.
        /// </summary>
        private void TbLog_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 700;
            this.Refresh();
        }
        private void TbProtokol_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 100;
            this.Refresh();
        }
       
    }
}
