/*
 * Runs one fixture's production flow for a board: scanning its serial, powering it from a
 * LAN-controlled bench supply, flashing three processor images over ST-LINK, calibrating and
 * checking it over two Modbus serial links, and reporting to a server and a label printer.
 * Form_Load calls Start, which handles one board per loop pass on the UI thread and keeps the
 * window alive with Application.DoEvents during blocking waits. Test walks tree nodes 0–10 in
 * order and runs a step only while its node is checked; each step colours its node and unchecks
 * it. The first failure goes through ShowError, which sets the shared error flag and unchecks
 * every node, so the remaining steps are skipped and CreateLabel does nothing. Steps pass data to
 * each other through fields: the scanned serial, numbers issued by the server and firmware IDs.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace AutoTester3
{
    public partial class FormC5_TORLALOR : Form
    {
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        private FindSettings findsetting = new FindSettings();
        private SendDataToServer SERVER = new SendDataToServer();

        private delegate void BarCodeEnd();

        /// <summary>
        /// SCPI connection to the supply. StartTestRigol connects it for each board, and PowerTest,
        /// BatteryCalibration, ShowError and EndTest drive its channels.
        /// </summary>
        private scpioverlan.LANSCPI RIGOLDP832A = new scpioverlan.LANSCPI();
        /// <summary>
        /// Every call on MODBUSMASTER passes 2 as its first argument and every call on MODBUSSLAVE
        /// passes 1. The constructor opens both and Form_Closed closes them.
        /// </summary>
        private Modbus_Poll_CS.modbus MODBUSMASTER = new Modbus_Poll_CS.modbus();
        private Modbus_Poll_CS.modbus MODBUSSLAVE = new Modbus_Poll_CS.modbus();

        /// <summary>
        /// Single-word buffer shared by every ReadFunction call. Each read overwrites values[0], so
        /// callers copy a value (as the number checks do with lo) before reading again. Several
        /// loops also use it as their exit condition.
        /// </summary>
        private ushort[] values = new ushort[1];

        /// <summary>
        /// Set only by ShowError and cleared at the start of Test. It gates ShowError's dialog,
        /// CreateLabel and EndTest's branch, and is sent along with the uploaded protocol and log.
        /// </summary>
        private bool error = false;
        /// <summary>
        /// Scanned board serial from the QR dialog. It is reused in server requests, on labels and
        /// in CheckPCBnumber.
        /// </summary>
        private string DPSmainserialnumber;
        private string DPSname;
        /// <summary>
        /// printnumber and comapnumber are filled from the server reply in CreateBootHEX, which
        /// acts only when U17a is flashed. FWID is built by FindFWs.
        /// </summary>
        private string printnumber;
        private string comapnumber;
        private string FWID;
        /// <summary>
        /// Split server replies, overwritten in turn by FindFWs, CreateBootHEX and CreateLabel.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;
        /// <summary>
        /// Sent as id_adresace in CreateLabel; nothing in this class changes it from "0".
        /// </summary>
        private string addressID = "0";

        /// <summary>
        /// Cleared when the operator declines printing in CreateLabel and never set back to true,
        /// so later boards handled by the same form skip the print question.
        /// </summary>
        private bool printlabel = true;

        public FormC5_TORLALOR()
        {
            // Both serial ports use 8 data bits, no parity and one stop bit, with port name and
            // baud rate read from settings. A non-numeric baud setting makes Convert.ToInt32 throw
            // here, before the form is shown.
            InitializeComponent();
            MODBUSMASTER.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One);
            MODBUSSLAVE.Open(findsetting.FindValueOf("SlaveCOM"), Convert.ToInt32(findsetting.FindValueOf("SlaveBaudrate")), 8, System.IO.Ports.Parity.None, System.IO.Ports.StopBits.One);
        }

        /// <summary>
        /// Handles one board per iteration. tryingread counts blank scans across iterations: the
        /// first two blanks restart the loop, and the third closes the form.
        /// </summary>
        private void Start()
        {
            int tryingread = 0;
            while (true)
            {
                // Resets the UI for a new board. It hands both text boxes to
                // SERVER.CREATEPROTOCOLANDLOG and re-checks every node so that Test runs all steps
                // again.
                BtInfo.Visible = false;
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);

                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = true;
                    node.BackColor = Color.LightGray;
                }
                treeView1.SelectedNode = null;
                treeView1.Refresh();
                this.Text = FormStart.moduleNAME;

                findpic.FIND("automat", splitContainer5.Panel2, this.Name);
                Thread.Sleep(500);

                // Reconnects the supply and sets both channels to 0 V with outputs on before each
                // board.
                StartTestRigol();

                // qrcode is cleared first so that a dialog closed without a scan leaves null
                // rather than the previous board's serial.
                FormStart.qrcode = null;
                FormQRCode dialogQrCode = new FormQRCode("Načti DPS");
                dialogQrCode.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;

                // The serial is logged padded to six digits before validation: "123" becomes
                // "000123", and null or "" becomes "000000".
                Writeprotocol("AUT", "PCB number", ((DPSmainserialnumber ?? "").PadLeft(6, '0')));
                if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000")
                {
                    if(tryingread < 2)
                    {
                        tryingread++;
                        continue;
                    }
                    else
                    {
                        Close();
                        break;
                    }

                }
                else
                {
                    FormWhatDoNext ee = new FormWhatDoNext("Vložte DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Yellow, "");
                    ee.Show();

                    // Polls register 18 through MODBUSMASTER, first until a read succeeds and then
                    // while the value is above 100. EndTest waits for the opposite crossing, so
                    // these two loops bracket each board's test.
                    MODBUSMASTER.ReadFunction(2, 18, TbLog, ref values);
                    while (MODBUSMASTER.readerror)
                    {
                        MODBUSMASTER.ReadFunction(2, 18, TbLog, ref values);
                        Application.DoEvents();
                        Thread.Sleep(500);
                    }
                    while (values[0] > 100)
                    {
                        MODBUSMASTER.ReadFunction(2, 18, TbLog, ref values);
                        Application.DoEvents();
                        Thread.Sleep(250);
                    }
                    ee.Close();

                    Test();
                }

                // Read after Test's closing dialog. A value of 1 starts the next board, 2 and 3
                // close the form (2 sets FormStart.work to "mechanical"), and 4 clears work but
                // leaves the form open. Any other value just ends the loop.
                if (FormStart.returnvalue == 1)
                {
                    continue;
                }
                else if (FormStart.returnvalue == 2)
                {
                    FormStart.work = "mechanical";
                    Close();
                }
                else if (FormStart.returnvalue == 3)
                {
                    FormStart.work = "";
                    Close();
                }
                else if (FormStart.returnvalue == 4)
                {
                    FormStart.work = "";
                }
                break;
            }
        }

        /// <summary>
        /// Runs the steps in tree order. Index n is the nth node added in InitializeComponent, so
        /// reordering nodes there changes which step each index runs.
        /// </summary>
        private void Test()
        {
            TbLog.Refresh();

            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);
            treeView1.SelectedNode = null;

            // error is cleared for each board. A failure in any step calls ShowError, which
            // unchecks all nodes, so every later check below is skipped.
            error = false;
            if (treeView1.Nodes[0].Checked)
            {
                // Limits are exclusive and in amps: at 8 V the board must draw more than 0.05 A
                // and less than 0.09 A.
                PowerTest(treeView1.Nodes[0], 8, 0.05, 0.09);
                treeView1.Refresh();
            }
            if (treeView1.Nodes[1].Checked)
            {
                PowerTest(treeView1.Nodes[1], 24, 0.02, 0.05);
                treeView1.Refresh();
            }
            if (treeView1.Nodes[2].Checked)
            {
                PowerTest(treeView1.Nodes[2], 36, 0.02, 0.05);
                treeView1.Refresh();
            }
            if (treeView1.Nodes[3].Checked)
            {
                // FindFWs loads the firmware list and fills FormStart.FW, FWID and DPSname, which
                // later steps read.
                FindFWs(FormStart.moduleID);
                // For U17a, UploadSTlink also runs CreateBootHEX, which obtains printnumber and
                // comapnumber from the server before flashing.
                if (UploadSTlink("U17a", "-c SWD UR -OB RDP=0 -ME -P", ""))
                {
                    Writelog("Processor U17a upload OK.");
                    treeView1.Nodes[3].BackColor = Color.LightGreen;
                    treeView1.Nodes[3].Checked = false;
                }
                else
                {
                    Writelog("Processor U17a upload ERROR.");
                    treeView1.Nodes[3].BackColor = Color.Red;
                    treeView1.Nodes[3].Checked = false;
                    ShowError("Processor U17a upload ERROR.");
                }

                treeView1.Refresh();
                Application.DoEvents();
            }
            if (treeView1.Nodes[4].Checked)
            {

                // Only the option strings differ between the three uploads; UploadSTlink passes
                // them unchanged to STLINK.UploadCMD.
                if (UploadSTlink("U17c", "-c SWD UR -P", "-OB IWDG_SW=0 -OB RDP=0 -Rst"))
                {
                    Writelog("Processor U17c upload OK.");
                    treeView1.Nodes[4].BackColor = Color.LightGreen;
                    treeView1.Nodes[4].Checked = false;
                }
                else
                {
                    Writelog("Processor U17c upload ERROR.");
                    treeView1.Nodes[4].BackColor = Color.Red;
                    treeView1.Nodes[4].Checked = false;
                    ShowError("Processor U17c upload ERROR.");
                }

                treeView1.Refresh();
                Application.DoEvents();
            }
            if (treeView1.Nodes[5].Checked)
            {
                BatteryCalibration(treeView1.Nodes[5]);
            }
            if (treeView1.Nodes[6].Checked)
            {
                TestIO(treeView1.Nodes[6]);
            }

            // Fixed 5 s pause before the number checks read the board's registers.
            Thread.Sleep(5000);

            if (treeView1.Nodes[7].Checked)
            {
                CheckPCBnumber(treeView1.Nodes[7]);
            }

            if (treeView1.Nodes[8].Checked)
            {
                CheckCOMAPnumber(treeView1.Nodes[8]);
            }

            if (treeView1.Nodes[9].Checked)
            {
                // The protection option is fixed here, recorded in the protocol, and spliced into
                // the U17b post-arguments as "-OB IWDG_SW=0 -OB RDP=2 -Rst".
                string RDP = "RDP=2";
                Writelog("Protection: " + RDP);

                if (RDP == "RDP=2")
                {
                    Writeprotocol("RDP", RDP, "OK");
                }
                else
                {
                    Writeprotocol("RDP", RDP, "!!!!!!!ERROR!!!!!!");
                    MessageBox.Show("RDP" + RDP + "!!!!!!!ERROR!!!!!!");
                }

                // A failed U17b upload turns the node orange without calling ShowError, so error
                // stays unset and CreateLabel still runs.
                if (UploadSTlink("U17b", "-c SWD UR -P", "-OB IWDG_SW=0 -OB " + RDP + " -Rst"))
                {
                    Writelog("Processor U17b upload OK.");
                    treeView1.Nodes[9].BackColor = Color.LightGreen;
                    treeView1.Nodes[9].Checked = false;
                }
                else
                {
                    Writelog("Processor U17b upload status unknown");
                    treeView1.Nodes[9].BackColor = Color.Orange;
                    treeView1.Nodes[9].Checked = false;
                }
                treeView1.Refresh();
                Application.DoEvents();
            }
            if (treeView1.Nodes[10].Checked)
            {
                CreateLabel(FormStart.moduleID, treeView1.Nodes[10]);
                treeView1.Refresh();
                Application.DoEvents();
            }

            // EndTest runs for every board, failed or not. The answer to the dialog after it is
            // what Start reads from FormStart.returnvalue.
            EndTest();

            FormWhatDoNext ggg = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, Color.LightGray, "");
            ggg.ShowDialog();
        }

        /// <summary>
        /// Sets the total voltage across the supply's two channels and judges the board by CH1
        /// current alone. Above 30 V, CH1 is held at 30 V and CH2 takes the rest, so 36 V gives 30
        /// + 6. At 8 V or 24 V everything goes on CH1 and CH2 is set to 0.
        /// </summary>
        private void PowerTest(TreeNode node, double voltage, double mincurrentlimit, double maxcurrentlimit)
        {
            int tryingpowertest = 0;
            double Mcurrent = 0;
            double voltage_CH1 = 0;
            double voltage_CH2 = 0;
            if (voltage > 30)
            {
                voltage_CH1 = 30;
                voltage_CH2 = voltage - 30;
            }
            else
            {
                voltage_CH1 = voltage;
                voltage_CH2 = 0;
            }

            while (true)
            {
                // tryingpowertest counts attempts. An exception on the first attempt repeats the
                // whole set-and-measure sequence, and one on the second records SET ERROR. A
                // completed measurement, pass or fail, ends the loop at the break.
                try
                {
                    tryingpowertest++;
                    RIGOLDP832A.writeLine(":INST CH1");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":VOLT " + voltage_CH1.ToString());
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":INST CH2");
                    Thread.Sleep(100);
                    RIGOLDP832A.writeLine(":VOLT " + voltage_CH2.ToString());

                    Thread.Sleep(5000);

                    RIGOLDP832A.writeLine(":MEAS:CURR? CH1");
                    Mcurrent = Convert.ToDouble(RIGOLDP832A.readLine().Replace(".", ","));
                    // Display text is zero-padded or cut to five characters: 0.07 shows as "0.070"
                    // and 0.071234 as "0.071", with the decimal separator taken from the culture.
                    string Mcurrent_str = Mcurrent.ToString().PadRight(5, '0').Substring(0, 5);
                    if (Mcurrent > mincurrentlimit && Mcurrent < maxcurrentlimit)
                    {
                        Writelog("Measuring current (" + voltage.ToString() + "V DC):  " + Mcurrent_str + " A");
                        Writeprotocol("CURR", "Measuring current (" + voltage.ToString() + "V DC): " + Mcurrent_str + " A", "OK");
                        node.BackColor = Color.LightGreen;
                        node.Checked = false;
                    }
                    else
                    {
                        Writelog("Measuring current (" + voltage.ToString() + "V DC):  " + Mcurrent_str + " A");
                        Writeprotocol("CURR", "Measuring current (" + voltage.ToString() + "V DC): " + Mcurrent_str + " A", "ERROR");
                        ShowError("Measuring current (" + voltage.ToString() + "V DC): " + Mcurrent_str + " A");
                        node.BackColor = Color.Red;
                        node.Checked = false;
                    }
                }
                catch
                {
                    if(tryingpowertest < 2)
                    {
                        continue;
                    }
                    else
                    {
                        Writelog("Measuring current (" + voltage.ToString() + "V DC): SET ERROR");
                        Writeprotocol("CURR", "Measuring current (" + voltage.ToString() + "V DC): SET ERROR", "ERROR");
                        ShowError("Measuring current (" + voltage.ToString() + "V DC): SET ERROR");
                        node.BackColor = Color.Red;
                        node.Checked = false;
                    }
                }
                break;
            }
        }

        /// <summary>
        /// Uploads the protocol and log together with the error flag, switches both supply outputs
        /// off, and then shows a non-modal prompt until register 18 on MODBUSMASTER reads 100 or
        /// more.
        /// </summary>
        private void EndTest()
        {
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);

            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            RIGOLDP832A.writeLine(":OUTP CH2,OFF");
            Writelog("Power disconnected.");

            FormWhatDoNext ggg;
            // On failure the log text is also emailed through email.SEND, tagged with the form
            // name.
            if (error)
            {
                ggg = new FormWhatDoNext("Odeberte špatnou DPS.", "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.Salmon, "");
                ggg.Show();
                email.SEND(this.Name, TbLog.Text);
            }
            else
            {
                // On success this writes 3840, 0, 3840, 0 to register 13, 100 ms apart. ShowError
                // writes the same pair three times at 200 ms, so the two outcomes produce
                // different sequences.
                MODBUSMASTER.WriteFunction(2, 13, 3840, TbLog);
                Thread.Sleep(100);
                MODBUSMASTER.WriteFunction(2, 13, 0, TbLog);
                Thread.Sleep(100);
                MODBUSMASTER.WriteFunction(2, 13, 3840, TbLog);
                Thread.Sleep(100);
                MODBUSMASTER.WriteFunction(2, 13, 0, TbLog);

                ggg = new FormWhatDoNext(
                    "DPS je otestovaná a funkční.\r\n - Odeberte otestovanou DPS z fixtury.\r\n - Nalepte vytištěný štítek na DPS.",
                    "", "", "", "", Color.LightGray, Color.LightGray, Color.LightGray, Color.Salmon, Color.LightGreen, "");
                ggg.Show();
            }

            // Mirror of Start's wait: it loops while the reading is below 100 and keeps the prompt
            // open until then.
            MODBUSMASTER.ReadFunction(2, 18, TbLog, ref values);
            while (values[0] < 100)
            {
                MODBUSMASTER.ReadFunction(2, 18, TbLog, ref values);
                Application.DoEvents();
                Thread.Sleep(250);
            }
            ggg.Close();
        }

        /// <summary>
        /// Does nothing once error is set. Otherwise it makes two server requests and then may
        /// print the pass label. idvyrobku is the module ID from FormStart.
        /// </summary>
        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            if (!error)
            {
                string answerstring;
                // The first request links the board serial to the module ID (pn_polotovar). The
                // reply passes if it contains "ok" in any letter case. A failure is shown and
                // logged but not routed through ShowError, so processing continues.
                answerstring = SERVER.SEND("galsavel_vyroba/dps_info.php?type=prirad_dps_polotovar&dps_vc=" +
                                      DPSmainserialnumber + "&pn_polotovar=" + idvyrobku, "").ToLower();
                if (answerstring.IndexOf("ok") > -1)
                {
                    Writeprotocol("AUT", "Tested", "OK");
                }
                else
                {
                    MessageBox.Show("Chyba při přiřazení FW k DPS!" + "\r\n" + answerstring, "Pozor", MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    Writeprotocol("AUT", "Tested", "ERROR" + " |" + answerstring);
                }

                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" +
                                             DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID +
                                             "&id_adresace=" + addressID + "&id_fixtury=" +
                                             findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID +
                                             "&id_firmwaru=" + FWID, "").Split(new[]
                {"\r\n", "\n"}, StringSplitOptions.None);

                if (datafromserver[0].Contains("OK"))
                {
                    Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");

                    // The print question is asked only while printlabel is true. Case 1, or any
                    // value other than 3, clears printlabel for the rest of this form's life.
                    if (printlabel)
                    {
                        FormWhatDoNext ggg =
                            new FormWhatDoNext(
                                "Deska byla úspěšně naprogramována a otestována. \r\n Chcete vytisknout označovací štítek?\r\n",
                                "Netisknout", "", "Vytisknout", "", Color.LightGray, Color.LightGray, Color.LightGray,
                                Color.LightGray, Color.LightGreen, "");
                        ggg.ShowDialog();
                        switch (FormStart.returnvalue)
                        {
                            case 1:
                                printlabel = false;
                                break;
                            case 3:
                                // Label fields are the fixture name, PN, board name with both
                                // serials, operator, current time, the print number in both serial
                                // slots, the TESTED flag and a copy count of 1. The label goes to
                                // FormStart.printerNAME, and only a printed label turns the node
                                // green.
                                string ssd = "Otestovano na: " + FormStart.kazetaNAME;
                                string ssd1 = "PN: " + FormStart.moduleID;
                                string ssd2 = DPSname + "  DPS SN: " + DPSmainserialnumber + " SN: " + printnumber;
                                string ssu = FormStart.uzivatelJmeno;
                                string ssdatum = System.DateTime.Now.ToString();
                                string ssdps34_sn = printnumber;
                                string ssdps34reassembled_sn = printnumber;
                                string sspriznaktisku = "TESTED";
                                string sspocet = "1";
                                string printerlocalname = FormStart.printerNAME;
                                PrintLabelviamng print = new PrintLabelviamng();
                                print.Print(ssd, ssd1, ssd2, ssu, ssdatum, ssdps34_sn, ssdps34reassembled_sn, sspriznaktisku, sspocet, printerlocalname);

                                node.BackColor = Color.LightGreen;
                                break;
                            default:
                                printlabel = false;
                                break;
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Chyba při přiřazení polotovaru k DPS!" + "\r\n" + datafromserver[0], "Pozor",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                    Writeprotocol("FW", "FW assigment " + "\r\n" + datafromserver[0], "ERROR");
                }
            }
        }

        /// <summary>
        /// Always switches both supply outputs off. Everything else runs only for a board's first
        /// failure, because the method ends by setting error. That first call writes alternating
        /// 3840/0 to register 13, asks whether to print a fail label, records the message and
        /// unchecks every node so that Test skips the remaining steps.
        /// </summary>
        private void ShowError(string chyba)
        {
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            RIGOLDP832A.writeLine(":OUTP CH2,OFF");
            if (!error)
            {
                MODBUSMASTER.WriteFunction(2, 13, 3840, TbLog);
                Thread.Sleep(200);
                MODBUSMASTER.WriteFunction(2, 13, 0, TbLog);
                Thread.Sleep(200);
                MODBUSMASTER.WriteFunction(2, 13, 3840, TbLog);
                Thread.Sleep(200);
                MODBUSMASTER.WriteFunction(2, 13, 0, TbLog);
                Thread.Sleep(200);
                MODBUSMASTER.WriteFunction(2, 13, 3840, TbLog);
                Thread.Sleep(200);
                MODBUSMASTER.WriteFunction(2, 13, 0, TbLog);
                FormWhatDoNext ggg =
                    new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "",
                        "Netisknout", "Zobrazit soubor závad", Color.LightGray, Color.LightGray, Color.LightGray,
                        Color.LightGray, Color.Salmon, "");
                ggg.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // The message is padded to 130 characters and split into label lines of 60
                        // and 70. A 20-character message gives a first line of 20 characters plus
                        // 40 spaces and a second line of 70 spaces. Text past 130 characters does
                        // not reach the label.
                        chyba = chyba.PadRight(130, ' ');
                        string sserr = "ERROR: ";
                        string ssdps14_sn1 = chyba.Substring(0, 60);
                        string ssdps14_sn2 = chyba.Substring(60, 70);
                        string ssu1 = FormStart.uzivatelJmeno;
                        string ssdatum1 = System.DateTime.Now.ToString();
                        string ssdps14reassembled_sn1 = DPSmainserialnumber;
                        string ssdps34_sn1 = DPSmainserialnumber;
                        string sspriznaktisku1 = "ERROR";
                        string sspocet1 = "1";
                        string printerlocalname1 = FormStart.printerNAME;
                        PrintLabelviamng print1 = new PrintLabelviamng();
                        print1.Print(sserr, ssdps14_sn1, ssdps14_sn2, ssu1, ssdatum1, ssdps34_sn1, ssdps14reassembled_sn1,
                            sspriznaktisku1, sspocet1, printerlocalname1);
                        break;
                    case 3:
                        break;
                    // Case 4 opens the defect list dialog; case 3 and any other value just
                    // continue.
                    case 4:
                        AT.FormShowDefects defects = new AT.FormShowDefects();
                        defects.ShowDialog();
                        break;
                }

                // chyba is the padded 130-character form when a label was printed, and the
                // original text otherwise.
                Writeprotocol("TEST", " ERROR: " + chyba, "");
                foreach (TreeNode node in treeView1.Nodes)
                {
                    node.Checked = false;
                }
                error = true;
            }
        }

        private void FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "")
                .Split(new[] {"\r\n", "\n"}, StringSplitOptions.None);
            datafromserver[0] = "";
            int c = 0;
            FWID = "";
            // The array has a row for every line except the first; rows beyond the non-empty lines
            // stay null.
            FormStart.FW = new string[datafromserver.Length - 1, 4];
            foreach (string radka in datafromserver)
            {
                if (radka != "")
                {
                    rozdelenaradka = radka.Split(new[] {';'});

                    // Column 0 holds the processor designation (field 4), column 1 field 3, column
                    // 2 the path from field 2 with '/' turned into '\', and column 3 the ID from
                    // field 0.
                    FormStart.FW[c, 0] = rozdelenaradka[4];
                    FormStart.FW[c, 1] = rozdelenaradka[3];
                    FormStart.FW[c, 2] = rozdelenaradka[2].Replace("/", "\\");
                    FormStart.FW[c, 3] = rozdelenaradka[0];
                    // DPSname ends up as field 6 of the last non-empty line. IDs from U17a and
                    // U17b rows are appended to FWID, each followed by a comma; rows for other
                    // designations are not added.
                    DPSname = rozdelenaradka[6];
                    if (rozdelenaradka[4].Contains("U17a"))
                    {
                        FWID = FWID + rozdelenaradka[0] + ",";
                    }
                    if (rozdelenaradka[4].Contains("U17b"))
                    {
                        FWID = FWID + rozdelenaradka[0] + ",";
                    }
                    c++;
                }
            }
        }

        /// <summary>
        /// Flashes one processor. After FoundFW, the file named by stlink.lastfirmware is copied
        /// into the local temp folder, overwriting any old copy, and then CreateBootHEX runs.
        /// UploadCMD then flashes that copy with preargs and postargs. Only exit code 0 counts as
        /// success, and an exception from File.Copy propagates out of Test.
        /// </summary>
        private bool UploadSTlink(string oznaceniprocesoru, string preargs, string postargs)
        {
            STLINK stlink = new STLINK();
            stlink.FoundFW(oznaceniprocesoru);
            File.Copy(stlink.lastfirmware, @"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(stlink.lastfirmware), true);
            CreateBootHEX(oznaceniprocesoru);
            stlink.UploadCMD(@"C:\Pracovni\AT\Tempfiles\" + Path.GetFileName(stlink.lastfirmware), preargs, postargs);
            Writelog("Exit code: " + stlink.exitcode);
            if (stlink.exitcode == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Acts only for U17a. It asks the server to allot numbers for this board, then runs a
        /// helper program that writes the local hex file using arguments from the reply.
        /// </summary>
        private void CreateBootHEX(string oznaceniprocesoru)
        {
            if (oznaceniprocesoru == "U17a")
            {
                datafromserver = SERVER.SEND(
                    "vyrobni_cisla/vyrobni_cisla_info.php?type=pridelit_vyrobni_cislo_fentevo&id_vyrobku=" +
                    FormStart.moduleID + "&id_zamestnance=" + FormStart.UzivatelID + "&vc_hlavni_dps=" +
                    DPSmainserialnumber, "").Split(new[] {"\r\n", "\n"}, StringSplitOptions.None);
                // Reply lines are: 0 a status containing "OK", 1 the print number, 2 the helper's
                // arguments, and 3 the number that CheckCOMAPnumber verifies. A non-OK status goes
                // to ShowError, and UploadSTlink still goes on to the upload.
                if (datafromserver[0].Contains("OK"))
                {
                    Writelog(datafromserver[2]);
                    printnumber = datafromserver[1];
                    comapnumber = datafromserver[3];
                    string cmdarguments = datafromserver[2];
                    // The product folder is the module ID rounded down to thousands, so 12345
                    // gives 12000. Convert.ToInt16 throws for IDs outside the Int16 range.
                    int vyrobkypath = (((Convert.ToInt16(FormStart.moduleID)) / 1000) * 1000);
                    string serverprogrampath = @"L:\WORK-Elektro\ISO\VYROBKY\" + vyrobkypath + @"\PN" + FormStart.moduleID +
                                               @"\programming\vyroba\";
                    string serverfilename = serverprogrampath + "fentevo_num_write.exe";
                    string localprogrampath = @"C:\Pracovni\AT\Tempfiles\fentevo_num_write.exe";
                    string localhexfile = @"C:\Pracovni\AT\Tempfiles\cuman_boot.hex";

                    Writelog(serverfilename);
                    Writelog(localprogrampath);
                    Writelog(localhexfile);
                    Writelog(cmdarguments);

                    // The helper is copied from the product's programming folder on each run,
                    // overwriting the previous copy.
                    File.Copy(serverfilename, localprogrampath, true);

                    Process boot = new Process();
                    boot.StartInfo.FileName = localprogrampath;
                    boot.StartInfo.Arguments = localhexfile + " " + cmdarguments;
                    boot.StartInfo.WorkingDirectory = @"C:\Pracovni\AT\Tempfiles\";
                    boot.EnableRaisingEvents = true;
                    Writelog("Creating " + localhexfile + " with parameters " + cmdarguments);
                    boot.Start();
                    // Waits at most 10 s. The helper's exit code is not checked.
                    boot.WaitForExit(10000);
                }
                else
                {
                    ShowError(datafromserver[0]);
                }
            }
        }

        /// <summary>
        /// Powers the board from CH1 alone at 12 V and 1 A, with CH2 left off after the cut. It
        /// then runs the register sequence on MODBUSSLAVE and reads back register 74 in hundredths
        /// of a volt.
        /// </summary>
        private void BatteryCalibration(TreeNode node)
        {
            int retry = 0;
            int tryingreadregister = 0;
            double batteryvoltage;

            Writelog("Calibration battery...");
            TbLog.Refresh();

            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            RIGOLDP832A.writeLine(":OUTP CH2,OFF");
            Thread.Sleep(5000);

            RIGOLDP832A.writeLine(":INST CH1");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":CURR 1");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":VOLT 12");
            Thread.Sleep(100);
            RIGOLDP832A.writeLine(":OUTP CH1,ON");
            Thread.Sleep(3000);

            Thread.Sleep(3000);
            Writelog("Calibration allow");
            // Two values go to register 120 and then 3 to register 143, in this order, after the
            // "Calibration allow" log line.
            MODBUSSLAVE.WriteFunction(1, 120, 4660, TbLog);
            Thread.Sleep(100);
            MODBUSSLAVE.WriteFunction(1, 120, 17185, TbLog);
            Thread.Sleep(100);
            MODBUSSLAVE.WriteFunction(1, 143, 3, TbLog);
            Thread.Sleep(3000);
            // Preset to 1 so the poll reads at least once. The loop exits when a read without
            // readerror returns 0, or after 10 reads with only a log line, and the voltage check
            // runs in either case.
            values[0] = 1;

            while (values[0] != 0 || MODBUSSLAVE.readerror)
            {
                tryingreadregister++;
                if (tryingreadregister > 10)
                {
                    Writelog("Failed to set register 143");
                    break;
                }
                Writelog("Reading register 143...");
                MODBUSSLAVE.ReadFunction(1, 143, TbLog, ref values);
                Thread.Sleep(1000);
            }

            while (true)
            {
                MODBUSSLAVE.ReadFunction(1, 74, TbLog, ref values);
                // Dividing by 100 turns 1200 into 12.00 V, which passes. 1192 (11.92) and 1205
                // (12.05) fail because both limits are exclusive.
                batteryvoltage = Convert.ToDouble(values[0])/100;
                if (batteryvoltage > 11.92 && batteryvoltage < 12.05)
                {
                    Writelog("Calibration battery voltage :" + batteryvoltage.ToString());
                    Writeprotocol("BATT", "Calibration battery voltage :" + batteryvoltage.ToString(), "OK");
                    node.BackColor = Color.LightGreen;
                    break;
                }
                else
                {
                    Writelog("Battery voltage :" + batteryvoltage.ToString());
                    Writeprotocol("BATT", "Calibration battery voltage :" + batteryvoltage.ToString(), "ERROR");
                    // Each failed reading is written to the protocol as ERROR and read again at
                    // once, with no wait and no new calibration. The fourth failure calls
                    // ShowError.
                    retry++;
                    if (retry < 4)
                    {
                        Writelog("Repeat calibration: " + retry.ToString());
                        continue;
                    }
                    ShowError("Calibration battery voltage: " + batteryvoltage.ToString() + " - ERROR");
                    node.BackColor = Color.Red;
                    break;
                }
            }
            node.Checked = false;
        }

        /// <summary>
        /// Works in two phases on MODBUSSLAVE: write 0 to register 92 and expect register 59 to
        /// read 0xFF, then write 65535 and expect 0. Each phase reads register 59 at most 10 times,
        /// 100 ms apart. Running out fails the step through ShowError and skips the second phase.
        /// </summary>
        private void TestIO(TreeNode node)
        {
            int retry = 0;
            bool failed = false;

            MODBUSSLAVE.WriteFunction(1, 92, 0, TbLog);
            while (values[0] != 0xFF)
            {
                if (retry == 10)
                {
                    Writelog("Test I/O " + values[0] + " - ERROR");
                    Writeprotocol("I/O", "Test I/O", "ERROR");
                    ShowError("Test I/O " + values[0] + " - ERROR");
                    node.BackColor = Color.Red;
                    failed = true;
                    break;
                }
                retry++;
                MODBUSSLAVE.ReadFunction(1, 59, TbLog, ref values);
                Thread.Sleep(100);
            }

            if (!failed)
            {
                retry = 0;
                MODBUSSLAVE.WriteFunction(1, 92, 65535, TbLog);
                while (values[0] != 0)
                {
                    if (retry == 10)
                    {
                        Writelog("Test I/O " + values[0] + " - ERROR");
                        Writeprotocol("I/O", "Test I/O", "ERROR");
                        ShowError("Test I/O " + values[0] + " - ERROR");
                        node.BackColor = Color.Red;
                        failed = true;
                        break;
                    }
                    retry++;
                    MODBUSSLAVE.ReadFunction(1, 59, TbLog, ref values);
                    Thread.Sleep(100);
                }
            }

            if (!failed)
            {
                Writelog("Test I/O - OK ");
                Writeprotocol("IO", "Test I/O", "OK");
                node.BackColor = Color.LightGreen;
            }

            node.Checked = false;
        }

        private void CheckPCBnumber(TreeNode node)
        {
            Writelog("Reading register 20...DPS_num Lo");
            MODBUSSLAVE.ReadFunction(1, 20, TbLog, ref values);
            // Builds a 32-bit number from register 20 (low word) and register 48 (high word); for
            // example, lo 2 and hi 1 give 65538. lo is copied first because the second read
            // overwrites values[0].
            ushort lo = values[0];
            Writelog("Reading register 48...DPS_num Hi");
            MODBUSSLAVE.ReadFunction(1, 48, TbLog, ref values);
            long dpsnum = lo + (values[0] << 16);
            Writelog("Read PCB number from modbus table:" + dpsnum.ToString());
            Writelog("Read PCB number from QR reader:" + DPSmainserialnumber.ToString());
            long qrnum;
            // The scanned serial is parsed as a number, so leading zeros do not matter: "000123"
            // matches 123. A non-numeric serial fails the check.
            if (long.TryParse(DPSmainserialnumber, out qrnum) && qrnum == dpsnum)
            {
                Writelog("PCB number is written in the processor - OK.");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                ShowError("PCB number is not written in the processor!");
                node.BackColor = Color.Red;
            }
            node.Checked = false;
        }

        private void CheckCOMAPnumber(TreeNode node)
        {
            Writelog("Reading register 17...FenteVo_num Lo");
            MODBUSSLAVE.ReadFunction(1, 17, TbLog, ref values);
            // Same low/high assembly from registers 17 and 18. The check passes when the decimal
            // value appears anywhere inside comapnumber, so 1234 matches "AB1234".
            ushort lo = values[0];
            Writelog("Reading register 18...FenteVo_num Hi");
            MODBUSSLAVE.ReadFunction(1, 18, TbLog, ref values);
            long comapnum = lo + (values[0] << 16);
            Writelog("Read FENTEVO number from modbus table:" + comapnum);
            Writelog("Read FENTEVO number from management:" + comapnumber);
            if (comapnumber.Contains(comapnum.ToString()))
            {
                Writelog("Fentevo number is written in the processor - OK.");
                Writeprotocol("SN", "Fentevo number is written in the processor", "OK");
                node.BackColor = Color.LightGreen;
            }
            else
            {
                ShowError("Fentevo number is not written in the processor!");
                Writeprotocol("SN", "Fentevo number is not written in the processor!", "ERROR");
                node.BackColor = Color.Red;
            }
            node.Checked = false;
        }

        private void Form_Load(object sender, EventArgs e)
        {
            // Start runs the whole board loop from Load. The window responds only through the
            // Application.DoEvents calls and dialogs inside that loop.
            Start();
        }

        private void Form_Closed(object sender, FormClosedEventArgs e)
        {
            MODBUSMASTER.Close();
            MODBUSSLAVE.Close();
        }

        private void StartTestRigol()
        {
            // Connects on port 5555 to the IP from settings and checks the *IDN? reply. On a match
            // both channels are set to 1 A and 0 V and switched on, so PowerTest only has to
            // change voltages. On a mismatch it only logs and shows a message, and Start carries
            // on with the board.
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                RIGOLDP832A.writeLine(":INST CH1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 0");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH1,ON");

                RIGOLDP832A.writeLine(":INST CH2");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 0");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH2,ON");
                Thread.Sleep(2000);
            }
            else
            {
                Writelog("Power source RigolDP832 not connected!");
                MessageBox.Show("Power source RigolDP832 not connected!");
            }
        }

        private void OpenPictures(object sender, EventArgs e)
        {
            // Opens the clicked PictureBox's ImageLocation through the shell; any other sender is
            // ignored.
            var pb = sender as PictureBox;
            if (pb != null)
            {
                System.Diagnostics.Process.Start(pb.ImageLocation);
            }
        }

        private void Writelog(string message)
        {
            TbLog.Refresh();
            // Each line gets a timestamp from the current culture. DoEvents lets the text show
            // during long blocking steps.
            TbLog.AppendText(System.DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();
        }

        private void Writeprotocol(string fce, string message, string Status)
        {
            TbLog.Refresh();
            // Pads "fce: message" with spaces to 60 characters so the status column lines up in
            // the Courier New protocol box; "AUT: PCB number" (15 characters) gets 45 spaces.
            // Longer text is not cut and pushes the column to the right.
            string fullstirng = (fce + ": " + message);
            int poc = 60 - fullstirng.Length;
            string doplnit = fullstirng;
            for (int i = 0; i < poc; i++)
            {
                doplnit = doplnit + " ";
            }
            TbProtokol.AppendText(System.DateTime.Now.ToString() + " " + doplnit + "|" + Status + "|\r\n");
            Application.DoEvents();
        }

        private void TbLog_Click(object sender, EventArgs e)
        {
            // Clicking the log widens its pane to 700 px, and clicking the protocol narrows the
            // log pane to 100 px.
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
