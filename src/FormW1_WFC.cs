/*
 * Runs a production test of one board type from a Windows form. After the form loads, Start loops
 * over boards: it reads a product parameter, scans the board serial, powers the fixture through
 * Modbus registers and calls Test, which runs each checked tree node in order. The steps share
 * state through fields: the board's serial port, the one-word Modbus buffer values, the
 * calibration result, the firmware list and the error flag. ShowError marks the run failed and
 * unchecks every node, so Test skips the remaining steps. EndTest then uploads the log and
 * protocol text and asks how to continue.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using scpioverlan;
using sadev;

using WinSCP;
using System.Diagnostics;
using System.Threading;
using ESG.Drivers.SSCP;
using System.Reflection;
using System.Linq;
using System.Web.Script.Serialization;
using Modbus_Poll_CS;

namespace AutoTester3
{
    public partial class FormW1_WFC : Form
    {

        /// <summary>
        /// Looks up named station settings: the Modbus and board COM ports, the Modbus baud rate,
        /// the power supply's network address and the fixture id sent when the board is registered.
        /// </summary>
        FindSettings findsetting = new FindSettings();
        /// <summary>
        /// ShowError sets this on the first reported failure and Test clears it at the start of
        /// each board. EndTest uses it to choose the OK or ERROR banner, to pass the status with
        /// the uploaded texts and to decide whether to e-mail the log.
        /// </summary>
        private bool error;
        private SendEmail email = new SendEmail();
        private FindPicture findpic = new FindPicture();
        /// <summary>
        /// Serial link to the board under test. The constructor opens it through
        /// OpenCommunicationwithmodule. Test reads the board's start-up text from it after each
        /// power cycle, and every function_UCA command and the DI/DO checks go through it.
        /// </summary>
        private SerialPort STLinkport = new SerialPort();
        private SendDataToServer SERVER = new SendDataToServer();
        public static SerialPort GWINSTEKPort = new SerialPort();
        private scpioverlan.LANSCPI RIGOLDP832A = new LANSCPI();
        private SAdev spektrak = new SAdev();
        private Modbus_Poll_CS.modbus MODBUSMASTER = new Modbus_Poll_CS.modbus();
        /// <summary>
        /// One-word buffer shared by both Modbus helpers. ModbusReadFunction leaves the register
        /// value in values[0], and callers such as the fixture wait in Start and TestOutputs read
        /// it right after the call. Any Modbus call made in between overwrites it, so read it
        /// immediately.
        /// </summary>
        ushort[] values=new ushort[1];

        /// <summary>
        /// Board serial from the scan. It keys the server requests, the labels and the protocol and
        /// log upload, so it must be set before Test runs.
        /// </summary>
        private string DPSmainserialnumber;
        /// <summary>
        /// DPSname and DPSID are taken from the last firmware row parsed by FindFWs. DPSID goes
        /// into the free-for-programming query and DPSname onto the success label.
        /// </summary>
        private string DPSname;
        private string DPSID;
        private string addressID;
        /// <summary>
        /// FWNAME and FWID gain one comma-terminated entry for each successful upload in
        /// UploadChip, and Start clears them for every board. CreateLabel drops the last comma of
        /// FWID before sending it, so "12,34," is sent as "12,34".
        /// </summary>
        private string FWNAME;
        private string FWID;
        /// <summary>
        /// Hex RF address without its 0x prefix, as assigned by the server in SETRFAddress.
        /// CreateLabel prints it with "0x" put back.
        /// </summary>
        private string RFaddress;

        /// <summary>
        /// Scratch arrays reused by each server call. The response is split into lines, and
        /// rozdelenaradka holds one line split on semicolons. The next request overwrites both, so
        /// take fields out before calling again.
        /// </summary>
        private string[] datafromserver;
        private string[] rozdelenaradka;

        /// <summary>
        /// Read-protection level placed into the final upload arguments. Start derives "0", "1" or
        /// "2" from product parameter 143 on every pass.
        /// </summary>
        private string RDP = "";

        /// <summary>
        /// Sweep used by CreateSpectrogram. A center of 2012.5 MHz with a span of 3975 MHz covers
        /// 25 MHz to 4000 MHz (2012.5 ± 1987.5 MHz), at a 100 kHz resolution bandwidth.
        /// </summary>
        private double center = 2012500000;
        private double span = 3975000000;
        private double RBW = 100000;
        /// <summary>
        /// Sent with the spectrogram upload as the measurement mode.
        /// </summary>
        string mode = "rx";
        /// <summary>
        /// Filled by reference from the analyser twice per run: by the 5× channel-bandwidth
        /// measurement in TestRFChannelUsage and again by CreateSpectrogram, whose values are the
        /// ones uploaded.
        /// </summary>
        float[] spectrogram = null;

        /// <summary>
        /// Last raw board reply, kept by several function_UCA helpers before they trim it.
        /// </summary>
        string pom1 = "";
        /// <summary>
        /// Results of TestRFCalibrate, in Hz and dBm. calibrationfinal stays at -1 until a
        /// calibration step is accepted, and TestWriteRFcalibration writes whatever value it holds
        /// at that moment.
        /// </summary>
        float frekvencefinal = 0;
        int calibrationfinal = -1;
        float amplitudefinal = -200.0f;

        private delegate void BarCodeEnd();

        public FormW1_WFC()
        {
            InitializeComponent();

            // The Modbus master opens on the configured COM port and baud rate with 8 data bits,
            // no parity and one stop bit. The board port is opened next, all before the form is
            // shown. SerialPort.Open throws if the board port cannot be opened, so the form is
            // never created in that case.
            MODBUSMASTER.Open(findsetting.FindValueOf("MasterCOM"), Convert.ToInt32(findsetting.FindValueOf("MasterBaudrate")), 8, Parity.None, StopBits.One);

            OpenCommunicationwithmodule();//otevreni komunikace od desky
        }


        /// <summary>
        /// Celý test automatu
        /// </summary>
        private void Start()
        {
            // Counts empty scans. Counting 0→1 and 1→2 each repeat the pass, and the third empty
            // scan closes the form, so the operator gets three tries.
            int repeattest = 0;
            bool repeat;
            do
            {
                // Each pass is a single run by default. It repeats only on an empty scan or when
                // the final dialog returns 1.
                repeat = false;

                BtInfo.Visible = false;

                // Firmware ids and names are cleared so the registration and the label for this
                // board list only its own uploads.
                FWID = "";
                FWNAME = "";
                SERVER.CREATEPROTOCOLANDLOG(TbLog, TbProtokol);
                // Every step is re-enabled and reset to grey for the new board. Steps turn green
                // or red as they finish, and ShowError unchecks the rest.
                foreach (TreeNode tn in treeView1.Nodes)
                {
                    tn.Checked = true;
                    tn.BackColor = Color.LightGray;
                }

                //defaultní označení uzlů stromu a vyčištění pole
                treeView1.SelectedNode = null;
                treeView1.Refresh();
                this.Text = FormStart.moduleNAME;
                //v lewé části se zobrazí obrázek jestli jsou data dobře zadaná nebo se kliknutím otevře identifikace výbobku
                findpic.FIND("automat", splitContainer5.Panel2, this.Name);
                //kontrola dat z nastavení

                datafromserver = SERVER.SEND("skripty/param_vyrobku.php?id=" + FormStart.moduleID + "&id_param=143", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                // The first response line holds the text of product parameter 143. The branch for
                // "proti vyčtení a zápisu" must come before the one for "proti vyčtení", because
                // the longer text contains the shorter; swapping them would map it to "1".
                // Unmatched text also gives "1".
                Writelog("Ochrana procesoru - parametr 143: " + datafromserver[0]);
                if (datafromserver[0].Contains("žádná"))
                {
                    RDP = "0";
                }
                else if (datafromserver[0].Contains("proti vyčtení a zápisu"))
                {
                    RDP = "2";
                }
                else if (datafromserver[0].Contains("proti vyčtení"))
                {
                    RDP = "1";
                }
                else
                {
                    RDP = "1";
                }

                // Connects to the bench supply and sets output 1 with the output left off. If the
                // identity check fails, only a message is shown and the run continues.
                StartTestRigol();

                // Clears the whole of register 10 on fixture unit 2 before the board goes in. With
                // the full 0xFFFF mask the zero word is written even if the preceding read fails.
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 65535, 0x0000);

                // Cleared so a code from an earlier board cannot pass as this scan. The dialog
                // leaves the scan in FormStart.qrcode, which UploadChip later uses for the
                // server's programming check.
                FormStart.qrcode = null;
                FormQRCode FormQRCode = new FormQRCode("Načti DPS");
                FormQRCode.ShowDialog();
                DPSmainserialnumber = FormStart.qrcode;
                // The logged value is padded to six digits, so "123" appears as "000123". The
                // emptiness check below uses the unpadded value, apart from a literal "000000".
                Writeprotocol("AUT", "PCB board number", (DPSmainserialnumber ?? "").PadLeft(6,'0'));
                if (DPSmainserialnumber == "" || DPSmainserialnumber == null || DPSmainserialnumber == "000000")
                {
                    if (repeattest < 2)
                    {
                        repeattest++;
                        repeat = true;
                        continue;
                    }
                    else
                    {
                        this.Close();
                        return;
                    }
                }
                else
                {
                    // Sets the low four bits of register 5 to 0011 and keeps its other bits.
                    ModbusMaskWriteFunction(MODBUSMASTER, 2, 5, 0b1111, 0b0011);

                    // Non-modal notice shown while register 18 is polled every 500 ms until it
                    // reads 100 or less. DoEvents keeps the form responsive during the wait. The
                    // loop has no timeout.
                    FormWhatDoNext otherdevices = new FormWhatDoNext("Vložte DPS do fixtury.", "", "", "", "", System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, "");
                    otherdevices.Show();
                    ModbusReadFunction(MODBUSMASTER, 2, 18);
                    while (values[0] > 100)
                    {
                        ModbusReadFunction(MODBUSMASTER, 2, 18);
                        Application.DoEvents();
                        Thread.Sleep(500);
                    }
                    otherdevices.Close();
                    Test();
                }

                // FormStart.returnvalue holds the button from the last dialog, normally the one in
                // EndTest. 1 tests another board; 2 closes the form and sets work to "mechanical";
                // 3 closes with work cleared; 4 clears work and leaves the form open without
                // repeating.
                if (FormStart.returnvalue == 1) repeat = true;
                else if (FormStart.returnvalue == 2)
                {
                    FormStart.work = "mechanical"; //otevřít formulář FormMechanicalTest
                    this.Close();
                }
                else if (FormStart.returnvalue == 3)
                {
                    FormStart.work = "";
                    this.Close();
                }
                else if (FormStart.returnvalue == 4)
                {
                    FormStart.work = "";
                }
            } while (repeat);
        }

        private void Test()
        {
            SERVER.SERVICECOUNTERADD(FormStart.kazetaNAME);

            treeView1.SelectedNode = null;
            // Steps below run in tree order, and each runs only while its node is checked. After
            // ShowError unchecks every node, later steps are skipped. A step that fails without
            // calling ShowError affects only its own node.
            error = false;


            if (treeView1.Nodes[0].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[0];
                Writelog("Připojení napájení 24VAC");
                // The full mask makes register 10 exactly 0x0040, logged as connecting 24 VAC. The
                // 1 s wait comes before the firmware list is fetched and the board is programmed.
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xFFFF, 0x0040);
                Thread.Sleep(1000);
                // Fills FormStart.FW, which UploadChip needs. The uploads for nodes 1 and 9 reuse
                // the list filled here.
                FindFWs(FormStart.moduleID);
                Writelog("UploadChip FW - bootloader");
                // Programs the firmware row whose designation contains "U1a". The preargs and
                // postargs strings are passed unchanged to the upload method named in the
                // processor table.
                UploadChip("U1a", "-c SWD UR -OB RDP=0 -OB IWDG_SW=1 -ME -P", "", treeView1.Nodes[0]);
                Thread.Sleep(1000);
                Writelog("Odpojení napájení 24VAC");
                // Power off for 2 s and on for 2 s restarts the board. ReadExisting then returns
                // whatever it printed during the wait, and the step passes only if that text
                // contains "RUN".
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xFFFF, 0x0000);
                Thread.Sleep(2000);
                Writelog("Připojení napájení 24VAC");
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xFFFF, 0x0040);
                Thread.Sleep(2000);
                string tempresponse = STLinkport.ReadExisting();
                if (tempresponse.Contains("RUN"))       
                {
                    Writelog("Bootloader RUN - OK");
                }
                else
                {
                    Writelog("Bootloader RUN - ERROR");
                    ShowError("Bootloader RUN - ERROR"); 
                }
            }

            if (treeView1.Nodes[1].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[1];
                Writelog("UploadChip FW - test");
                // The same power cycle follows the test-image upload. A missing "READY" is only
                // logged here; it does not call ShowError or stop later steps.
                UploadChip("U1b", "-c SWD UR -P", "-Rst", treeView1.Nodes[1]);
                Writelog("Odpojení napájení 24VAC");
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xFFFF, 0x0000);
                Thread.Sleep(2000);
                Writelog("Připojení napájení 24VAC");
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xFFFF, 0x0040);
                Thread.Sleep(2000);
                string tempresponse = STLinkport.ReadExisting();
                if (tempresponse.Contains("READY"))
                {
                    Writelog("Test aplication READY - OK");
                }
                else
                {
                    Writelog("Test aplication READY - ERROR");
                }
            }

            if (treeView1.Nodes[2].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[2];

                Writelog("SA44A init");

                // The analyser must both connect and accept its configuration before calibration.
                // Either failure calls ShowError, which also unchecks the remaining RF steps.
                if (spektrak.Connect() == false)
                {
                    ShowError("Not possible configure spectrum analyser!");
                }
                else
                {
                    Writelog("Spectrum analyser found: " + spektrak.DevInfo());

                    if (spektrak.SAConfig() == false)
                    {
                        Writelog("ERROR not possible configure spectrum analyser");
                        ShowError("Not possible configure spectrum analyser!");
                    }
                    else //nastavení zařízení správně proběhlo
                    {
                        // TestRFCalibrate colours its node and calls ShowError itself when it
                        // fails. The second ShowError below therefore only switches the supply
                        // output off again, because error is already true.
                        if (TestRFCalibrate(treeView1.Nodes[2]))
                        {
                            treeView1.Nodes[2].Checked = false;
                            treeView1.Nodes[2].BackColor = Color.LightGreen;
                        }
                        else
                        {
                            treeView1.Nodes[2].Checked = false;
                            treeView1.Nodes[2].BackColor = Color.Red;
                            ShowError("TestWriteRFcalibration - ERROR");
                        }
                    }
                }
            }

            if (treeView1.Nodes[3].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[3];
                // Writes calibrationfinal from the previous step into the board and checks the
                // echo.
                if (TestWriteRFcalibration(treeView1.Nodes[3]))
                {
                    treeView1.Nodes[3].Checked = false;
                    treeView1.Nodes[3].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[3].Checked = false;
                    treeView1.Nodes[3].BackColor = Color.Red;
                    ShowError("TestWriteRFcalibration - ERROR");
                }
            }

            if (treeView1.Nodes[4].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[4];
                // On failure TestRFChannelUsage has already coloured the node red and called
                // ShowError, so only the check mark is cleared here.
                if (TestRFChannelUsage(treeView1.Nodes[4]) == true)
                {
                    treeView1.Nodes[4].Checked = false;
                    treeView1.Nodes[4].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[4].Checked = false;
                }
            }

            if (treeView1.Nodes[5].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[5];

                // CreateSpectrogram unchecks and colours the node and reports its own errors.
                CreateSpectrogram(treeView1.Nodes[5]);
            }

            if (treeView1.Nodes[6].Checked == true) // DO test
            {
                treeView1.SelectedNode = treeView1.Nodes[6];
                TestOutputs(treeView1.Nodes[6]);
            }

            if (treeView1.Nodes[7].Checked == true) // DI test
            {
                treeView1.SelectedNode = treeView1.Nodes[7];
                TestInputs(treeView1.Nodes[7]);
            }

            if (treeView1.Nodes[8].Checked == true)
            {
                treeView1.SelectedNode = treeView1.Nodes[8];
                // SETRFAddress returns false without calling ShowError when the server gives no
                // address or refuses the pairing, so this branch reports those cases. After a
                // failed board write it has already reported.
                if (SETRFAddress(treeView1.Nodes[8]))
                {
                    treeView1.Nodes[8].Checked = false;
                    treeView1.Nodes[8].BackColor = Color.LightGreen;
                }
                else
                {
                    treeView1.Nodes[8].Checked = false;
                    treeView1.Nodes[8].BackColor = Color.Red;
                    ShowError("SET RFaddress - ERROR");
                }
            }

            if (treeView1.Nodes[9].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[9];
                Writelog("UploadChip FW - final");
                // Final image upload. RDP is inserted into the post-arguments, for example "...
                // -OB RDP=2 -Rst" when parameter 143 contains the longer phrase.
                UploadChip("U1c", "-c SWD UR -P", "0x08000000 -OB BOR_LEV=1 -OB IWDG_SW=0 -OB RDP=" + RDP + " -Rst", treeView1.Nodes[9]);
            }

            if (treeView1.Nodes[10].Checked)
            {
                treeView1.SelectedNode = treeView1.Nodes[10];
                // Reached only while no ShowError has unchecked the node. It starts checked in the
                // designer and Start re-checks it for every board.
                CreateLabel(FormStart.moduleID, treeView1.Nodes[10]);
                treeView1.Refresh();
                Application.DoEvents();
            }

            // EndTest always runs, whether the steps passed, failed or were skipped.
            EndTest();
        }

        private void EndTest()
        {
            // Uploads both text boxes under the board serial together with the error flag. Power
            // is then removed by clearing register 10 and switching supply output 1 off, and the
            // analyser is closed.
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "protocol", TbProtokol.Text, error);
            SERVER.SENDPROTOCOLANDLOG(DPSmainserialnumber, "log", TbLog.Text, error);
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0xFFFF, 0x0000);
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            Writelog("Power disconnected.");
            spektrak.Close();
            if (error == false)
            {
                BtInfo.BackColor = System.Drawing.Color.Green;
                BtInfo.Text = "OK";
                BtInfo.Visible = true;
            }
            else
            {
                BtInfo.BackColor = System.Drawing.Color.Red;
                BtInfo.Text = "ERROR";
                BtInfo.Visible = true;
                // On failure the log text is e-mailed under this form's name.
                email.SEND(this.Name, TbLog.Text);
            }

            // Modal. The chosen button is left in FormStart.returnvalue, which Start reads to
            // decide whether to loop or close.
            FormWhatDoNext Next = new FormWhatDoNext("Jak chcete pokračovat?", "Naprogramovat další", "", "Zavřít okno", "Nezavírat", System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, "");
            Next.ShowDialog();


        }


        private void CreateLabel(string idvyrobku, TreeNode node)
        {
            // On success the 0x0F00 bits of register 13 are pulsed twice at 100 ms. ShowError
            // pulses the same bits three times at 200 ms, so the fixture shows the two outcomes
            // differently.
            if (error == false)
            {
                //displej ok
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0b0000111100000000);
                System.Threading.Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0b0000000000000000);
                System.Threading.Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0b0000111100000000);
                System.Threading.Thread.Sleep(100);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0b0000000000000000);
            }

            // Registers the board with order item, addressing, fixture, employee and firmware ids.
            // FWID loses its trailing comma, so "12,34," is sent as "12,34"; an empty FWID is sent
            // empty.
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=nahran_fw_do_dps&vyrobni_cislo_dps=" + DPSmainserialnumber + "&id_polozky_objednavky=" + FormStart.polozkaobjednavkyID
                + "&id_adresace=" + addressID + "&id_fixtury=" + findsetting.FindValueOf("Kazeta") + "&id_zamestnance=" + FormStart.UzivatelID + "&id_firmwaru=" + (FWID.Length > 0 ? FWID.Remove(FWID.Length - 1, 1) : FWID), "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);

            // Success requires the first line to be exactly "OK;" followed by the serial. Any
            // other text, including extra characters, goes to the warning branch.
            if (datafromserver[0] == "OK;" + DPSmainserialnumber)
            {
                Writeprotocol("STA", "The board was successfully programmed, tested and registered", "OK");

                DialogResult dialogResult = MessageBox.Show("Deska byla úspěšně naprogramována, otestována a zaevidována.\r\n Chcete vytisknout označovací štítek?\r\n", "Vytisknout štítek?", MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
                if (dialogResult == DialogResult.Yes)
                {
                    //Příprava dat pro štítek
                    string la1 = "Otestovano na: " + FormStart.kazetaNAME;

                    string la2 = "PN: " + FormStart.moduleID;

                    // Two fixed directory prefixes are removed from the firmware paths, leaving
                    // the rest of each path. The comma-separated list keeps its trailing comma on
                    // the label.
                    string la3 = DPSname + "  SN: " + DPSmainserialnumber + " FW: " + FWNAME.Replace("L:\\WORK-Elektro\\ISO\\FW\\", "").Replace("VYROBA\\", "");

                    string la4 = FormStart.uzivatelJmeno;
                    string la5 = DateTime.Now.ToString();
                    string la6 = DPSmainserialnumber;
                    string la7 = DPSmainserialnumber;
                    string la8 = "0x" + RFaddress;

                    string la9 = "1";
                    string la10 = FormStart.printerNAME;

                    // Ten fields are passed in a fixed order. ShowError's error label uses the
                    // same call with different content in each position.
                    PrintLabelviamng Print = new PrintLabelviamng();
                    Print.Print(la1, la2, la3, la4, la5, la6, la7, la8, la9, la10);

                    node.BackColor = Color.LightGreen;
                }
                else
                {
                    node.BackColor = Color.LightGray;
                }
            }
            else
            {
                MessageBox.Show("Chyba při přiřazení FW k DPS!\r\n" + datafromserver[0], "Pozor",
                MessageBoxButtons.OK, MessageBoxIcon.Warning,
                 MessageBoxDefaultButton.Button1);
                Writeprotocol("FW", "FW assigment \r\n" + datafromserver[0], "ERROR");
            }
            // Unchecked in every branch. The node stays grey if printing was declined or the
            // registration failed.
            node.Checked = false;
        }



        private void ShowError(string chyba)
        {
            // Supply output 1 is switched off on every call. The dialog, fixture pulses and
            // protocol line happen only for the first error of a board; later calls do nothing
            // more.
            RIGOLDP832A.writeLine(":OUTP CH1,OFF");
            if (error == false)
            {

                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0b0000111100000000);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0b0000000000000000);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0b0000111100000000);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0b0000000000000000);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0b0000111100000000);
                System.Threading.Thread.Sleep(200);
                ModbusMaskWriteFunction(MODBUSMASTER, 2, 13, 0xFFFF, 0b0000000000000000);

                // Modal choice. FormStart.returnvalue 1 prints an error label, 3 continues and 4
                // opens the defects list. Whatever is chosen here is replaced later by EndTest's
                // dialog.
                FormWhatDoNext shoerr = new FormWhatDoNext(chyba + "\r\nChcete vytisknout označovací štítek?\r\n", "Vytisknout", "", "Netisknout", "Zobrazit soubor závad", System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, System.Drawing.Color.Salmon, "");
                shoerr.ShowDialog();
                switch (FormStart.returnvalue)
                {
                    case 1:
                        // Padding to 130 characters keeps both Substring calls in range:
                        // characters 0–59 and 60–129 become the two label lines. Any text beyond
                        // 130 characters is cut off.
                        chyba = chyba.PadRight(130);
                        string l_ERROR = "ERROR: ";
                        string l_main_text1 = chyba.Substring(0, 060);
                        string l_main_text2 = chyba.Substring(60, 70);
                        string l_czw1 = FormStart.uzivatelJmeno;
                        string l_czw2 = DateTime.Now.ToString();
                        string l_czw3 = DPSmainserialnumber;
                        string l_czw4 = DPSmainserialnumber;
                        string l_error = "ERROR";
                        string l_copy = "1";
                        string l_printer = FormStart.printerNAME;


                        PrintLabelviamng Print = new PrintLabelviamng();
                        Print.Print(l_ERROR, l_main_text1, l_main_text2, l_czw1, l_czw2, l_czw3, l_czw4, l_error, l_copy, l_printer);
                        break;
                    case 3:  //Pokračovat v testu

                        break;
                    case 4:
                        AT.FormShowDefects filewithdefects = new AT.FormShowDefects();
                        filewithdefects.ShowDialog();
                        break;
                }
                // Unchecking all nodes is what makes Test skip the remaining steps. error = true
                // suppresses further dialogs until Test resets it for the next board.
                Writeprotocol("TEST", " ERROR: " + chyba, "");
                foreach (TreeNode tn in treeView1.Nodes) { tn.Checked = false; }
                error = true;
            }
        }

        private void FindFWs(string moduleid)
        {
            datafromserver = SERVER.SEND("sklad/komponenty_info.php?id_vyrobku=" + moduleid + "&type=fw", "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            // The first response line is blanked so it is neither counted nor parsed. The array is
            // sized to the remaining non-empty lines, so every row index i is filled exactly once.
            datafromserver[0] = "";
            int i = 0;
            FormStart.FW = new string[Array.FindAll(datafromserver, s => s != "").Length, 4];
            foreach (string row in datafromserver)
            {
                if (row != "")
                {
                    rozdelenaradka = row.Split(new char[] { ';' });
                    // Row fields by index: 4 is matched against the board designation and 3
                    // against processor types, 2 is the firmware path with '/' turned into '\',
                    // and 0 is the firmware id. Fields 5 and 6 set the board id and name, so the
                    // last row wins. A row with fewer than seven fields throws here.
                    FormStart.FW[i, 0] = rozdelenaradka[4];
                    FormStart.FW[i, 1] = rozdelenaradka[3];
                    FormStart.FW[i, 2] = rozdelenaradka[2].Replace('/', '\\');
                    FormStart.FW[i, 3] = rozdelenaradka[0];
                    DPSname = rozdelenaradka[6];
                    DPSID = rozdelenaradka[5];
                    Writelog("Nalezený FW #" + i.ToString());
                    i++;
                }

            }
        }

        private void UploadChip(string oznaceninaDPS, string preargs, string postargs, TreeNode node)
        {
            // For each firmware row and processor type, the row is used when field 1 contains the
            // type's name and field 0 contains the designation, such as "U1b". The matching type's
            // second column names the upload method to call.
            for (int i = 0; i < FormStart.FW.GetLength(0); i++)
            {
                for (int j = 0; j < FormStart.PROCESORTYPE.GetLength(0); j++)
                {
                    if (FormStart.FW[i, 1].Contains(FormStart.PROCESORTYPE[j, 0]))
                    {
                        if (FormStart.FW[i, 0].ToString().Contains(oznaceninaDPS))
                        {
                            string fuktion = FormStart.PROCESORTYPE[j, 1];
                            // An empty method name stops with a message box and no upload, without
                            // marking the run failed.
                            if (fuktion == "")
                            {
                                System.Windows.Forms.MessageBox.Show("Nebyla nalezena fce pro programování procesoru.\r\n Doplňte fci do tabulky procesorů nebo naprogramujte desku ručně.", "POZOR",
                                              System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand,
                                              System.Windows.Forms.MessageBoxDefaultButton.Button1);
                                return;
                            }

                            // The server check runs only when a board code was scanned. error;1, 4
                            // and 5 stop with ShowError. error;2 and 3 offer to release the board
                            // and continue only if the release reply contains "OK". Any other
                            // error text is reported and ends the inner loop.
                            if (FormStart.qrcode != "" && FormStart.qrcode != null)
                            {
                                datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=je_dps_volna_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID + "&id_osazene_desky=" + DPSID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");

                                if (datafromserver[0].Contains("error;1"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }

                                else
                                if (datafromserver[0].Contains("error;2"))
                                {
                                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dialogResult == DialogResult.Yes)
                                    {
                                        string[] released = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writelog("Je dps volná k programování ? " + datafromserver[0] + "OK");

                                        if (released[0].Contains("OK") == false)
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + released[0]);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        return;
                                    }

                                }
                                else
                                if (datafromserver[0].Contains("error;3"))
                                {

                                    DialogResult dialogResult = MessageBox.Show(datafromserver[0].Replace("error;", "") + "\r\n Chcete uvolnit desku pro nahrání nového FW?", "Uvolnit desku?", MessageBoxButtons.YesNo);
                                    if (dialogResult == DialogResult.Yes)
                                    {
                                        string[] released = SERVER.SEND("galsavel_vyroba/dps_info.php?type=uvolnit_k_programovani&vyrobni_cislo_dps=" + FormStart.qrcode + "&id_zamestnance=" + FormStart.UzivatelID, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                                        Writeprotocol("DPS", "Uvolnit DPS k programování ? " + datafromserver[0].Replace("error;", ""), "ERROR");
                                        if (released[0].Contains("OK") == false)
                                        {
                                            ShowError("Desku nebylo možné uvolnit k programování!\r\n" + released[0]);
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        ShowError(datafromserver[0].Replace("error;", ""));
                                        return;
                                    }
                                }
                                else
                                if (datafromserver[0].Contains("error;4"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }

                                else
                                if (datafromserver[0].Contains("error;5"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", "") + "\r\n Je nutné opravit v databázi. V tuto chvíli není možné desku použít!");
                                    return;
                                }

                                else
                                if (datafromserver[0].Contains("error;"))
                                {
                                    ShowError(datafromserver[0].Replace("error;", ""));
                                    break;
                                }

                                // The method is looked up by name with GetMethod, which searches
                                // public members only. Upload methods such as UploadSTlink must
                                // therefore be public, take three strings and return an int, with
                                // 1 meaning success.
                                Type thisType = this.GetType();
                                MethodInfo theMethod = thisType.GetMethod(fuktion);
                                int response = (int)theMethod.Invoke(this, new object[] { oznaceninaDPS, preargs, postargs });
                                if (response == 1)
                                {
                                    Writeprotocol("FW ", FormStart.FW[i, 2], "OK");
                                    // Each success appends the firmware id and path with a
                                    // trailing comma and returns at once, so only the first
                                    // matching row is uploaded for a designation.
                                    FWID = FWID + FormStart.FW[i, 3] + ",";
                                    FWNAME = FWNAME + FormStart.FW[i, 2] + ",";
                                    node.BackColor = Color.LightGreen;
                                    node.Checked = false;
                                    return;
                                }
                                else
                                {
                                    // After a failed upload the loops go on to later rows, with
                                    // ShowError already called.
                                    Writeprotocol("FW ", "FW not uploaded to PCB." + DPSmainserialnumber, "ERROR");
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
        }

        public int UploadSTlink(string oznaceniprocesoru, string preargs, string postargs)
        {
            // Resolves the firmware file for the designation and copies it over any existing copy
            // in a local temp directory. The programmer then runs on the copy with the given
            // arguments. Exit code 0 returns 1; anything else returns 0.
            STLINK openocd = new STLINK();
            openocd.FoundFW(oznaceniprocesoru);
            string directory = Path.GetDirectoryName(openocd.lastfirmware);
            File.Copy(openocd.lastfirmware, "C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(openocd.lastfirmware), true);
            Writelog("C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(openocd.lastfirmware) + " " + preargs + " " + postargs);
            openocd.UploadCMD("C:\\Pracovni\\AT\\Tempfiles\\" + Path.GetFileName(openocd.lastfirmware), preargs, postargs);

            if (openocd.exitcode == 0)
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

        private void Form_Load(object sender, EventArgs e)
        {
            // The whole test loop runs inside the Load handler. The form stays responsive only
            // through the DoEvents calls in Writelog, Writeprotocol and the wait loops.
            Start();
        }

        private void StartTestRigol()
        {
            // Connects on port 5555 to the address from settings and checks the reply to the
            // standard SCPI "*IDN?" query. On a match, output 1 is set to 24 V and 1 A with the
            // output left off. Otherwise only a message is shown and the run continues.
            RIGOLDP832A.Connect(findsetting.FindValueOf("RigolDP832AIP"), 5555);
            Thread.Sleep(100);
            RIGOLDP832A.writeLine("*IDN?");
            if (RIGOLDP832A.readLine().Contains("RIGOL TECHNOLOGIES,DP832A"))
            {
                Writelog("Power source RigolDP832 connected.");
                RIGOLDP832A.writeLine(":INST CH1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":CURR 1");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":VOLT 24");
                Thread.Sleep(100);
                RIGOLDP832A.writeLine(":OUTP CH1,OFF");
                Thread.Sleep(100);
                Writelog("Power source mode:CH1,24V,1A,OFF");
                Thread.Sleep(1000);
            }
            else
            {
                TbLog.AppendText(DateTime.Now.ToString() + ": Power source RigolDP832 not connected!\r\n");
                MessageBox.Show("Power source RigolDP832 not connected!\r\n");
            }
        }

        private void Form_Closed(object sender, FormClosedEventArgs e)
        {

            // Closes the Modbus and board ports and the analyser. Current and voltage on supply
            // outputs 1 and 2 are then set to zero, and the supply is returned to local control
            // before its connection closes.
            MODBUSMASTER.Close();
            STLinkport.Close();
            spektrak.Close();
            RIGOLDP832A.writeLine(":INST CH1");
            RIGOLDP832A.writeLine(":CURR 0.0");
            RIGOLDP832A.writeLine(":VOLT 0.0");
            RIGOLDP832A.writeLine(":INST CH2");
            RIGOLDP832A.writeLine(":CURR 0.0");
            RIGOLDP832A.writeLine(":VOLT 0.0");
            RIGOLDP832A.writeLine(":SYST:LOC");
            RIGOLDP832A.Close();
        }

        private void OpenPictures(object sender, EventArgs e)
        {
            // Opens the clicked picture's file with its associated program. Senders other than a
            // PictureBox are ignored.
            var box = sender as PictureBox;
            if (box != null)
            {
                Process.Start(box.ImageLocation);
            }
        }
        /// <summary>
        /// Funkce pro zápis do logu
        /// </summary>
        /// <param name="message">Zpráva</param>
        private void Writelog(string message)
        {
            // Line breaks are replaced with spaces so each entry stays on one timestamped line.
            // DoEvents lets the box repaint while the test blocks the UI thread.
            message = message.Replace("\r", " ");
            message = message.Replace("\n", " ");
            TbLog.Refresh();
            TbLog.AppendText(DateTime.Now.ToString() + ": " + message + "\r\n");
            Application.DoEvents();
            TbLog.Refresh();

        }

        /// <summary>
        /// Funkce pro zápis do protokolu, tato fce převzde zakutí textu a status test OK nebo ERROR
        /// </summary>
        /// <param name="fce">Zápis do protokolu, název procesu</param>
        /// <param name="message">Zpráva pro zápis do protokolu</param>
        /// <param name="Status">Jestli je prvek v pořádku tak zapíše OK, při chybě tak zapíše ERROR</param>
        private void Writeprotocol(string fce, string message, string Status)
        {

            TbLog.Refresh();
            string zprava = fce + ": " + message;
            // Pads "fce: message" to 60 characters so the status column lines up. For example,
            // "DO: Digital outputs" (19 characters) gets 41 spaces. Longer text makes i negative,
            // gets no padding and shifts its status column right.
            int i = 60 - zprava.Length;
            string textprotokolu = zprava;
            for (int j = 0; j < i; j++)
            {
                textprotokolu = textprotokolu + " ";
            }
            TbProtokol.AppendText(DateTime.Now.ToString() + " " + textprotokolu + "|" + Status + "|\r\n");
            Application.DoEvents();
        }



        private void OpenCommunicationwithmodule()
        {
            // Both branches apply the port name from settings, 115200 baud, 8N1 and 250 ms
            // timeouts. An open port is closed first so the settings take effect when it reopens.
            if (STLinkport.IsOpen == false)
            {
                
                STLinkport.PortName = findsetting.FindValueOf("STLinkport");
                STLinkport.BaudRate = 115200;
                STLinkport.DataBits = 8;
                STLinkport.Parity = Parity.None;
                STLinkport.StopBits = StopBits.One;
                STLinkport.ReadTimeout = 250;
                STLinkport.WriteTimeout = 250;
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
                STLinkport.ReadTimeout = 250;
                STLinkport.WriteTimeout = 250;
                STLinkport.Open();            
            }
        }



        private bool TestRFCalibrate(TreeNode node)
        {
            // freqdif holds the smallest frequency error found so far. Its 10 MHz start means the
            // first valid reading is always accepted. The early exits set it to 1 MHz or more, so
            // the final test against 2000 Hz fails for them.
            float fmax = 0;
            float amax = 0;
            float freqdif = 10000000f;
            // Turns the carrier on. The reply must be exactly "N1\r\nN 1\r\n"; otherwise the
            // search is skipped, freqdif stays at 10 MHz and the step fails.
            string resp_nosna = function_UCA(UCA_FC.SetRFNosna, "1");
            
            string str_needed_answer = "N1\r\nN 1\r\n";
            if (resp_nosna != str_needed_answer)
            {
                Writelog("Invalid response on Carrier ON, resp: " + resp_nosna);
            }
            else
            {
                // The search starts at cal 20 and aims at a carrier of 867.95 MHz, with at most 32
                // steps.
                int step = 0;
                int cal = 20;
                float delta_exp = 1000000f;
                float delta_f = 1000000f;
                float carrier_fr = 867950000f;
                calibrationfinal = -1;
                for (step = 0; step < 32; step++)
                {
                    Writelog("");
                    function_UCA(UCA_FC.SetRFCal, cal.ToString());
                    Thread.Sleep(400);
                    // Up to three peak readings are taken until the level reaches -90 dBm. If it
                    // is still below that after three tries, no carrier is reported and the
                    // calibration fails.
                    int count_of_loops = 3;
                    do
                    {
                        if (count_of_loops > 0)
                        {
                            spektrak.saGetMax(ref fmax, ref amax);
                            count_of_loops--;
                        }
                        else break;
                    } while (amax < (-90));
                    if (amax < (-90))
                    {
                        Writelog("No carrier found");
                        freqdif = 1000000f;
                        break;
                    }
                    delta_exp = fmax - carrier_fr;
                    delta_f = delta_exp;
                    if (delta_f < 0) delta_f = -delta_f;
                    Writelog(string.Format("cal: {0}, frequence: {1:N3} MHz  amplitude: {2:N0} dBm, dif: {3:N0}", cal, fmax/1000000, amax, delta_exp));
                    // A step is kept only if it lowers the error. The first step that does not
                    // improve ends the search, keeping the previous best cal, frequency and level.
                    if (delta_f < freqdif)
                    {
                        freqdif = delta_f;
                        calibrationfinal = cal;
                        frekvencefinal = fmax;
                        amplitudefinal = amax;
                    }
                    else
                    {
                        Writelog("Calibration finished");
                        break;
                    }
                    // The next step size is the error divided by 1500 Hz. For example, a peak at
                    // 868.000 MHz gives delta_exp = +50000 Hz, and 50000 / 1500 = 33.3, so cal
                    // goes from 20 to 53. A positive error raises cal and a negative error lowers
                    // it; steps of 2 or less move by exactly 1.
                    delta_f = delta_f / 1500f;
                    if (delta_exp > 0)
                    {
                        if (delta_f > 2)
                        {
                            cal = cal + (int)delta_f;
                        }
                        else
                        {
                            cal = cal + 1;
                        }
                        // cal must stay within 0–63. Leaving that range ends the search with a
                        // failing freqdif.
                        if (cal > 63)
                        {
                            freqdif = 100000000f;
                            Writelog("Calibration not possible, cal > 63");
                            break;
                        }
                    }
                    else
                    {
                        if (delta_f > 2)
                        {
                            cal = cal - (int)delta_f;
                        }
                        else
                        {
                            cal = cal - 1;
                        }
                        if (cal < 0)
                        {
                            freqdif = 10000000f;
                            Writelog("Calibration not possible, cal < 0");
                            break;
                        }
                    }
                }
                // step + 1 is logged, so a search that uses all 32 steps shows 33.
                Writelog("Aproximation steps: -----------" + (step+1) + "-----------");
                Writelog("Frequency  : " + string.Format("{0:N6}", frekvencefinal / 1000000) + " MHz");
                Writelog("Calibration: " + calibrationfinal);
                Writelog("Level      : " + string.Format("{0:N1}", amplitudefinal) + "dBm");
            }
            // The carrier is switched off whatever happened above. A wrong reply is only logged.
            resp_nosna = function_UCA(UCA_FC.SetRFNosna, "0");
            str_needed_answer = "N0\r\nN 0\r\n";
            if (resp_nosna != str_needed_answer)
            {
                Writelog("ERROR command N0");
            }
            // Pass requires the best error to be under 2000 Hz. calibrationfinal, frekvencefinal
            // and amplitudefinal keep the results for TestWriteRFcalibration and the protocol
            // line.
            if (freqdif < 2000)
            {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal/ 1000000, amplitudefinal), "OK");
                node.BackColor = Color.LightGreen;
                node.Checked = false;
                return true;
            }
            else
            {
                Writeprotocol("CAL", string.Format("RF Calibration: {0}, frequency: {1:N6} MHz, level: {2:N1} dBm", calibrationfinal, frekvencefinal / 1000000, amplitudefinal), "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Calibration Error");
                FormWhatDoNext Next = new FormWhatDoNext("Nepodařilo se nalézt RF kalibraci", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, System.Drawing.Color.Salmon, System.Drawing.Color.Salmon, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, "");
                Next.ShowDialog();
                return false;
            }
        }
        /// <summary>
        /// Operation codes for function_UCA. Each code maps to one helper below, or to a fixed
        /// write in the case of LowEnergy.
        /// </summary>
        enum UCA_FC
        {
            Connect,
            Close,
            ReadRegister,
            WriteRegister,
            ReadRFCal,
            WriteRFCal,
            ReadADCal,
            ReadDALI,
            WriteADCal,
            ReadValue,
            SetRFRx,
            SetRFNosna,
            SetRFCal,
            SetECHO,
            ReadSN,
            WriteSN,
            SetLCD,
            ClearLCD,
            Reset,
            Read,
            LowEnergy,
            SetRFModulation
        }
        private string function_UCA(UCA_FC funkce, string data = "")
        {
            // Dispatches each code to its helper. data carries the argument where the helper takes
            // one and is ignored otherwise. LowEnergy writes "P1" and returns the written text
            // without reading a reply.
            switch (funkce)
            {
                case UCA_FC.Connect:
                    return spustMaster(data);
                case UCA_FC.Close:
                    return MasterClose();
                case UCA_FC.ReadRegister:
                    return ReadRegister(data);
                case UCA_FC.WriteRegister:
                    return WriteRegister(data);
                case UCA_FC.ReadRFCal:
                    return ReadRFCal();
                case UCA_FC.WriteRFCal:
                    return WriteRFCal(data);
                case UCA_FC.ReadADCal:
                    return ReadADCal();
                case UCA_FC.ReadDALI:
                    return ReadDALI();
                case UCA_FC.WriteADCal:
                    return WriteADCal(data);
                case UCA_FC.ReadValue:
                    return ReadValue();
                case UCA_FC.SetRFRx:
                    return SetRFRx(data);
                case UCA_FC.SetRFNosna:
                    return SetNosna(data);
                case UCA_FC.SetRFCal:
                    return SetRFCal(data);
                case UCA_FC.SetECHO:
                    return SetECHO(data);
                case UCA_FC.ReadSN:
                    return ReadSN();
                case UCA_FC.WriteSN:
                    return WriteSN(data);
                case UCA_FC.SetLCD:
                    return SetLCD();
                case UCA_FC.ClearLCD:
                    return ClearLCD();
                case UCA_FC.Reset:
                    return Reset();
                case UCA_FC.Read:
                    return Read_UCA();
                case UCA_FC.LowEnergy:
                    return Write_UCA("P1");
                case UCA_FC.SetRFModulation:
                    return SetModulation(data);
                default:
                    return "Error command.";
            }
        }

        private string ReadRegister(string data)
        {
            // Drains stale input, sends "R " with the argument and returns the reply without its
            // first two characters. Replies shorter than two characters are returned whole.
            // WriteRegister, ReadRFCal, ReadValue and ReadSN follow the same pattern.
            Read_UCA_buffer();
            Write_UCA("R " + data);
            // Read right after the write with no delay, so the result holds only what had arrived
            // by then.
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            return pom1.Substring(2);

        }

        private string WriteRegister(string data)
        {
            Read_UCA_buffer();
            Write_UCA("W " + data);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            return pom1.Substring(2);

        }

        private string ReadRFCal()
        {
            Read_UCA_buffer();
            Write_UCA("C");
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            return pom1.Substring(2);
        }

        private string WriteRFCal(string data)
        {
            // Returns the untrimmed reply after 100 ms. TestWriteRFcalibration compares it exactly
            // with "C<n>\r\n".
            Read_UCA_buffer();
            Write_UCA("C" + data);
            Thread.Sleep(100);
            return Read_UCA();
        }

        private string ReadADCal()
        {
            // ReadADCal and ReadDALI wait 50 ms and return the reply as read, without trimming.
            Read_UCA_buffer();
            Write_UCA("M");
            Thread.Sleep(50);
            pom1 = Read_UCA();
            return pom1;
        }
        private string ReadDALI()
        {
            Read_UCA_buffer();
            Write_UCA("D");
            Thread.Sleep(50);
            pom1 = Read_UCA();
            return pom1;
        }
        private string WriteADCal(string data)
        {
            Read_UCA_buffer();
            Write_UCA("M" + data);
            Thread.Sleep(100);
            return Read_UCA();
        }

        private string ReadValue()
        {
            Read_UCA_buffer();
            Write_UCA("A");
            // Waits 1.5 s for the reply, longer than any other helper, before trimming its first
            // two characters.
            Thread.Sleep(1500);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            return pom1.Substring(2);

        }

        private string SetRFRx(string data)
        {
            Read_UCA_buffer();
            // Only "1" and "0" are accepted, sent as "F1" and "F0". Other input returns an error
            // text without writing, after the buffer has already been drained. SetNosna ("N"),
            // SetModulation ("X") and SetECHO ("E 1"/"E 0") work the same way.
            if (data == "1")
            {
                Write_UCA("F1");
            }
            else if (data == "0")
            {
                Write_UCA("F0");
            }
            else
            {
                return "error input value";
            }
            Thread.Sleep(500);
            return Read_UCA();
        }

        private string SetNosna(string data)
        {
            Read_UCA_buffer();
            if (data == "1")
            {
                Write_UCA("N1");
            }
            else if (data == "0")
            {
                Write_UCA("N0");
            }
            else
            {
                return "error input value";
            }
            Thread.Sleep(100);
            return Read_UCA();
        }
        private string SetModulation(string data)
        {
            Read_UCA_buffer();
            if (data == "1")
            {
                Write_UCA("X1");
            }
            else if (data == "0")
            {
                Write_UCA("X0");
            }
            else
            {
                return "error input value";
            }
            Thread.Sleep(100);
            return Read_UCA();
        }

        private string SetRFCal(string data)
        {
            Read_UCA_buffer();
            // Sends "O" directly followed by the value, such as "O20". TestRFCalibrate does not
            // check this reply and measures the carrier after 400 ms instead.
            Write_UCA("O" + data);
            Thread.Sleep(100);
            return Read_UCA();
        }

        private string SetECHO(string data)
        {
            Read_UCA_buffer();
            if (data == "1")
            {
                Write_UCA("E 1");
            }
            else if (data == "0")
            {
                Write_UCA("E 0");
            }
            else
            {
                return "error input value";
            }
            Thread.Sleep(200);
            return Read_UCA();
        }

        private string ReadSN()
        {
            Read_UCA_buffer();
            Write_UCA("S");
            // Waits 200 ms before reading, then trims the first two characters like the other read
            // helpers.
            Thread.Sleep(200);
            pom1 = Read_UCA();
            if (pom1.Length < 2)
            {
                return pom1;
            }
            return pom1.Substring(2);
        }

        private string WriteSN(string data)
        {
            Read_UCA_buffer();
            // Sends "S" followed by decimal digits, such as "S6699". SETRFAddress accepts the
            // reply if it contains "S6699\r\n".
            Write_UCA("S" + data);
            Thread.Sleep(200);
            return Read_UCA();
        }

        private string Reset()
        {
            Read_UCA_buffer();
            // Reset, SetLCD and ClearLCD send without reading a reply and return fixed text.
            Write_UCA("B 1");

            return "Reset sended.";
        }

        private string SetLCD()
        {
            Read_UCA_buffer();
            Write_UCA("L 1");
            return "1";
        }

        private string ClearLCD()
        {
            Read_UCA_buffer();
            Write_UCA("L 0");
            return "0";
        }

        private string Read_UCA_buffer()
        {
            // Text waiting before a command is logged as bad text and discarded, so the read after
            // the next write sees only the reply to that command.
            string response = Read_UCA();
            if (response != "")
            {
                Writelog("Error bad text: \"" + response + "\"");
            }
            else
            {
                response = "";
            }
            return response;
        }

        private string Write_UCA(string data)
        {
            // With the port closed nothing is sent and "" is returned. Otherwise CR LF is appended
            // and the command is logged.
            if (STLinkport.IsOpen == false)
            {
                return "";
            }
            STLinkport.Write(data + "\r\n");
            Writelog("Write: \"" + data + "\"");
            Refresh();
            return data;
        }

        private string Read_UCA()
        {
            if (STLinkport.IsOpen == false)
            {
                return "";
            }
            // ReadExisting returns immediately with whatever is buffered and does not wait for
            // ReadTimeout, which is why callers sleep before reading. The reply is cut at the
            // first " \r\n"; replies such as "N1\r\nN 1\r\n" contain no such sequence and come
            // back whole.
            string response = STLinkport.ReadExisting();
            Writelog("Read: \"" + response + "\"");
            int index = response.IndexOf(" \r\n");
            if (index > -1) response = response.Substring(0, index);
            return response;
        }

        private string spustMaster(string com)
        {
            // The given port name is used only when the port is closed. The port gets a 30000-byte
            // write buffer, cleared buffers and a 10 s read timeout, and the method returns "1" on
            // success and "0" on any exception. An already open port is just closed and reopened
            // with its current settings.
            if (STLinkport.IsOpen == false)
            {
                try
                {
                    STLinkport.PortName = com;
                    STLinkport.BaudRate = 115200;
                    STLinkport.DataBits = 8;
                    STLinkport.Parity = Parity.None;
                    STLinkport.StopBits = StopBits.One;
                    STLinkport.WriteBufferSize = 30000;
                    STLinkport.Close();
                    STLinkport.Open();
                    STLinkport.DiscardOutBuffer();
                    STLinkport.DiscardInBuffer();
                    Writelog("Spusten com pro mastra");
                    STLinkport.ReadTimeout = 10000;
                    STLinkport.ReadExisting();
                    return "1";
                }
                catch
                {
                    Writelog("Nepodarilo se spustit com pro mastra");
                    return "0";
                }
            }
            Writelog("Mastr byl spusten zavrel jsem ho a znovu otevrel");
            STLinkport.Close();
            STLinkport.Open();
            return "1";
        }

        private string MasterClose()
        {
            // Returns "1" after closing and "0" if Close throws.
            try
            {
                STLinkport.Close();
                Writelog("Master Zavren.");
                return "1";
            }
            catch
            {
                Writelog("Nepodarilo se Zavrit com pro mastra");
                return "0";
            }
        }

        private bool TestWriteRFcalibration(TreeNode node)
        {
            // Test reaches this step with calibrationfinal from a passing calibration. If node 2
            // was unchecked but this one was not, the held value is written instead: -1 before any
            // calibration, or the last value found.
            string parametr = calibrationfinal.ToString();
            string equestion = function_UCA(UCA_FC.WriteRFCal, parametr);
            string ecorrect = "C" + parametr + "\r\n";
            Writelog("Požadovaná odpověď: " + ecorrect + ", vyčtená odpoveď: " + equestion);
            // The reply must equal "C<n>\r\n" exactly. Any difference fails the step and calls
            // ShowError.
            if (equestion != ecorrect)
            {
                Writeprotocol("SET", "Save RF Calibration", "ERROR");
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("RF calibration write failed");
                FormWhatDoNext Next = new FormWhatDoNext("Nepodařilo se zapsat RF Kalibraci", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, System.Drawing.Color.Salmon, System.Drawing.Color.Salmon, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, "");
                Next.ShowDialog();
                return false;
            }
            Writeprotocol("SET", "Save RF Calibration: " + calibrationfinal.ToString(), "OK");
            node.BackColor = Color.LightGreen;
            node.Checked = false;
            return true;
        }

     

        private bool TestRFChannelUsage(TreeNode node)
        {
            float lomax = 0;
            float lolvl = 0;
            float cmax = 0;
            float clvl = 0;
            float himax = 0;
            float hilvl = 0;

            // Modulation must answer exactly "X1\r\nX 1\r\n". Otherwise the step fails at once.
            string resp_modulation = function_UCA(UCA_FC.SetRFModulation, "1");
            string str_needed_answer = "X1\r\nX 1\r\n";
            if (resp_modulation != str_needed_answer)
            {
                Writelog("Invalid response on Modulation ON, resp: " + resp_modulation);
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Invalid response on Modulation ON");
                return false;
            }
            else
            {
                //meření 1xChBW
                spektrak.SAConfig1chBW();
                // Side levels are judged relative to the centre level. At 1× channel bandwidth
                // both sides must be more than 30 dB below it; at 2× and 5× the limit is 36 dB.
                // For example, a centre of -10 dBm with a low side at -48 dBm gives -38 dB, which
                // passes all three limits.
                spektrak.saGetMax1ChBW(ref lomax, ref lolvl, ref cmax, ref clvl, ref himax, ref hilvl);

                Writelog(string.Format("chb 1: ", 0));
                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", lomax / 1000000) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", lolvl) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", lolvl - clvl) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", cmax / 1000000) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", clvl) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", himax / 1000000) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", hilvl) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", hilvl - clvl) + "dBm");
                if (hilvl - clvl < (-30) && lolvl - clvl < (-30))
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", lolvl - clvl, hilvl - clvl), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 1xChBW: {0:N1}, {1:N1}, dBm", lolvl - clvl, hilvl - clvl), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext Next = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, System.Drawing.Color.Salmon, System.Drawing.Color.Salmon, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, "");
                    Next.ShowDialog();
                    return false;
                }
                //meření 2xChBW
                spektrak.SAConfig2chBW();
                // Same check at twice the bandwidth with the stricter -36 dB limit. The first
                // failing measurement ends the step.
                spektrak.saGetMax2ChBW(ref lomax, ref lolvl, ref cmax, ref clvl, ref himax, ref hilvl);
                Writelog(string.Format("chb 2: ", 0));
                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", lomax / 1000000) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", lolvl) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", lolvl - clvl) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", cmax / 1000000) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", clvl) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", himax / 1000000) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", hilvl) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", hilvl - clvl) + "dBm");

                if (hilvl - clvl < (-36) && lolvl - clvl < (-36))
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", lolvl - clvl, hilvl - clvl), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 2xChBW: {0:N1}, {1:N1}, dBm", lolvl - clvl, hilvl - clvl), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext Next = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, System.Drawing.Color.Salmon, System.Drawing.Color.Salmon, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, "");
                    Next.ShowDialog();
                    return false;
                }
                //meření 5xChBW
                spektrak.SAConfig5chBW();
                // This measurement also fills spectrogram by reference. CreateSpectrogram replaces
                // it later.
                spektrak.saGetMax5ChBW(ref lomax, ref lolvl, ref cmax, ref clvl, ref himax, ref hilvl, ref spectrogram);
                Writelog(string.Format("chb 5: ", 0));
                Writelog("Frequency Max Lo      : " + string.Format("{0:N6}", lomax / 1000000) + " MHz");
                Writelog("Level Lo              : " + string.Format("{0:N1}", lolvl) + "dBm");
                Writelog("Level Lo Rel          : " + string.Format("{0:N1}", lolvl - clvl) + "dBm");
                Writelog("Frequency Max Center  : " + string.Format("{0:N6}", cmax / 1000000) + " MHz");
                Writelog("Level Center          : " + string.Format("{0:N1}", clvl) + "dBm");
                Writelog("Frequency Max Hi      : " + string.Format("{0:N6}", himax / 1000000) + " MHz");
                Writelog("Level Hi              : " + string.Format("{0:N1}", hilvl) + "dBm");
                Writelog("Level Hi Rel          : " + string.Format("{0:N1}", hilvl - clvl) + "dBm");
                if (hilvl - clvl < (-36) && lolvl - clvl < (-36))
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", lolvl - clvl, hilvl - clvl), "OK");
                }
                else
                {
                    Writeprotocol("CHB", string.Format("RF Channel Usage 5xChBW: {0:N1}, {1:N1}, dBm", lolvl - clvl, hilvl - clvl), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Channel Usage Error");
                    FormWhatDoNext Next = new FormWhatDoNext("Nevyhovuje využitím RF kanálu", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, System.Drawing.Color.Salmon, System.Drawing.Color.Salmon, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, "");
                    Next.ShowDialog();
                    return false;
                }
                //meření emisí nad 1GHz
                spektrak.SAConfigEmissionHB();
                // Absolute limit for transmit: the highest emission above 1 GHz must be below -30
                // dBm.
                float femissionmax = 0;
                float aemissionmax = 0;
                spektrak.saGetMaxEmissionHB(ref femissionmax, ref aemissionmax);
                Writelog(string.Format("emission > 1 GHz: ", 0));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", femissionmax / 1000000) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", aemissionmax) + "dBm");
                if (aemissionmax < (-30))
                {
                    Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", femissionmax / 1000000, aemissionmax), "OK");
                }
                else
                {
                    Writeprotocol("TXE", string.Format("RF Tx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", femissionmax / 1000000, aemissionmax), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Tx Emission Error");
                    FormWhatDoNext Next = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při vysílání ", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, System.Drawing.Color.Salmon, System.Drawing.Color.Salmon, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, "");
                    Next.ShowDialog();
                    return false;
                }
            }
            // After the transmit checks, modulation is switched off and receive is switched on. A
            // wrong receive reply fails the step, while a wrong X0 reply is only logged.
            resp_modulation = function_UCA(UCA_FC.SetRFModulation, "0");
            str_needed_answer = "X0\r\nX 0\r\n";
            if (resp_modulation != str_needed_answer)
            {
                Writelog("ERROR command X0");
            }
            string resp_rx = function_UCA(UCA_FC.SetRFRx, "1");

            if (resp_rx != "F1\r\nF 1\r\n")
            {
                Writelog("Invalid response on Rx ON, resp: " + resp_rx);
                node.BackColor = Color.Red;
                node.Checked = false;
                ShowError("Invalid response on Rx ON");
                return false;

            }
            else
            {
                //meření emisí pod 1GHz
                spektrak.SAConfigEmissionLB();
                // Receive limits are absolute: the highest emission below 1 GHz must be under -57
                // dBm.
                float femissionmax = 0;
                float aemissionmax = 0;
                spektrak.saGetMaxEmissionLB(ref femissionmax, ref aemissionmax);
                Writelog(string.Format("emission < 1 GHz: ", 0));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", femissionmax / 1000000) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", aemissionmax) + "dBm");
                if (aemissionmax < (-57))
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", femissionmax / 1000000, aemissionmax), "OK");
                }
                else
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission < 1GHz: {0:N6} MHz: {1:N1} dBm", femissionmax / 1000000, aemissionmax), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");
                    FormWhatDoNext Next = new FormWhatDoNext("Nevyhovuje emisema pod 1 GHz při příjmu", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, System.Drawing.Color.Salmon, System.Drawing.Color.Salmon, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, "");
                    Next.ShowDialog();
                    return false;
                }
                //meření emisí nad 1GHz
                spektrak.SAConfigEmissionHB();
                // Above 1 GHz in receive mode the limit is -47 dBm, looser than the -57 dBm below
                // 1 GHz.
                spektrak.saGetMaxEmissionHB(ref femissionmax, ref aemissionmax);
                Writelog(string.Format("emission > 1 GHz: ", 0));
                Writelog("Frequency Max         : " + string.Format("{0:N6}", femissionmax / 1000000) + " MHz");
                Writelog("Level                 : " + string.Format("{0:N1}", aemissionmax) + "dBm");
                if (aemissionmax < (-47))
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", femissionmax / 1000000, aemissionmax), "OK");
                }
                else
                {
                    Writeprotocol("RXE", string.Format("RF Rx emission > 1GHz: {0:N6} MHz: {1:N1} dBm", femissionmax / 1000000, aemissionmax), "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Rx Emission Error");
                    FormWhatDoNext Next = new FormWhatDoNext("Nevyhovuje emisema nad 1 GHz při příjmu ", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, System.Drawing.Color.Salmon, System.Drawing.Color.Salmon, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, "");
                    Next.ShowDialog();
                    return false;
                }
            }
            string gobbage = "";
            // Pending serial text is read off before receive is switched off, so the F0 reply is
            // compared on its own.
            gobbage = STLinkport.ReadExisting();
            resp_rx = function_UCA(UCA_FC.SetRFRx, "0");
            str_needed_answer = "F0\r\nF 0\r\n";
            if (resp_rx != str_needed_answer)
            {
                Writelog("ERROR command F0");
            }
            else
            {
                Writelog("Ukončení měření emisí.");
            }
            // Reached only when every limit passed. A wrong F0 reply is logged but does not fail
            // the step.
            node.BackColor = Color.LightGreen;
            node.Checked = false;
            return true;

        }
        
        private void TestInputs(TreeNode node)
        {
            string gobbage = STLinkport.ReadExisting();
            bool test = true;
            Writelog("Probíhá test vstupů...");
            // Only the low two bits of register 10 change, to 01 here and 10 below, so the 0x0040
            // supply bit stays set. After 500 ms the board is sent "J", and its reply must contain
            // "J  0 1" for the first pattern and "J  1 0" for the second, with two spaces after
            // the J.
            ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0b0000000000000011, 0b0000000000000001);
            Thread.Sleep(500);
            STLinkport.WriteLine("J");
            Thread.Sleep(100);
            gobbage = STLinkport.ReadExisting();
            Writelog("Výpis tlačítek: " + gobbage);
            if (gobbage.Contains("J  0 1"))
            {
                Writelog("DI1-ON DI2-OFF OK");
            }
            else
            {
                Writelog("DI1-ON DI2-OFF ERROR");
                test = false;
            }

            ModbusMaskWriteFunction(MODBUSMASTER, 2, 10, 0b0000000000000011, 0b0000000000000010);
            Thread.Sleep(500);
            STLinkport.WriteLine("J");
            Thread.Sleep(100);
            gobbage = STLinkport.ReadExisting();
            Writelog("Výpis tlačítek: " + gobbage);
            if (gobbage.Contains("J  1 0"))
            {
                Writelog("DI1-OFF DI2-ON OK");
            }
            else
            {
                Writelog("DI1-OFF DI2-ON ERROR");
                test = false;
            }

            // Both patterns are always tried, and either mismatch fails the step.
            if (test == true)
            {
                node.BackColor = Color.LightGreen;
                Writeprotocol("DI", "Digital inputs", "OK");
            }

            else
            {
                node.BackColor = Color.Red;
                ShowError("DI ERROR");
            }
            node.Checked = false;
        }

        private void TestOutputs(TreeNode node)
        {
            bool test = true;
            Writelog("Probíhá test výstupů...");
            // Each command from "D0" to "D5" is followed by 2 s and a read of register 17. The
            // value must be 0 after D0 and 1, 2, 4, 8 and 16 after D1 to D5, so output n is bit
            // n-1.
            STLinkport.WriteLine("D0");
            System.Threading.Thread.Sleep(2000);
            ModbusReadFunction(MODBUSMASTER, 2, 17);
            if (values[0] == 0)
            {
                Writelog("Test DO1-DO5 OFF - OK");
            }
            else
            {
                Writelog("Test DO1-DO5 OFF - ERROR");
                test = false;
            }
            STLinkport.WriteLine("D1");
            System.Threading.Thread.Sleep(2000);
            ModbusReadFunction(MODBUSMASTER, 2, 17);
            if (values[0] == 1)
            {
                Writelog("Test DO1 ON - OK");
            }
            else
            {
                Writelog("Test DO1 ON - ERROR");
                test = false;
            }

            STLinkport.WriteLine("D2");
            System.Threading.Thread.Sleep(2000);
            ModbusReadFunction(MODBUSMASTER, 2, 17);
            if (values[0] == 2)
            {
                Writelog("Test DO2 ON - OK");
            }
            else
            {
                Writelog("Test DO2 ON - ERROR");
                test = false;
            }

            STLinkport.WriteLine("D3");
            System.Threading.Thread.Sleep(2000);
            ModbusReadFunction(MODBUSMASTER, 2, 17);
            if (values[0] == 4)
            {
                Writelog("Test DO3 ON - OK");
            }
            else
            {
                Writelog("Test DO3 ON - ERROR");
                test = false;
            }

            STLinkport.WriteLine("D4");
            System.Threading.Thread.Sleep(2000);
            ModbusReadFunction(MODBUSMASTER, 2, 17);
            if (values[0] == 8)
            {
                Writelog("Test DO4 ON - OK");
            }
            else
            {
                Writelog("Test DO4 ON - ERROR");
                test = false;
            }

            STLinkport.WriteLine("D5");
            System.Threading.Thread.Sleep(2000);
            ModbusReadFunction(MODBUSMASTER, 2, 17);
            if (values[0] == 16)
            {
                Writelog("Test DO5 ON - OK");
            }
            else
            {
                Writelog("Test DO5 ON - ERROR");
                test = false;
            }

            // Every output pattern is always checked, and any mismatch fails the step.
            if (test == true)
            {
                Writeprotocol("DO", "Digital outputs", "OK");
                node.BackColor = Color.LightGreen;
            }

            else
            {
                node.BackColor = Color.Red;
                ShowError("Test DO - ERROR");
            }
            node.Checked = false;

        }


        private void ModbusReadFunction(modbus MODBUS, byte address, ushort register)
        {
            // Register numbers here are one-based and are sent zero-based, so register 18 becomes
            // address 17. One word is read into values.
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
        }

        private void ModbusMaskWriteFunction(modbus MODBUS, byte address, ushort register, ushort mask, ushort setvalue)
        {
            // Read-modify-write. Bits in mask are cleared, then setvalue is ORed in. For example,
            // mask 0b1111 and setvalue 0b0011 on 0x00F5 give 0x00F0 and then 0x00F3. setvalue is
            // not masked, so its bits outside mask are set too, and a 0xFFFF mask makes the word
            // exactly setvalue.
            MODBUS.SendFc3(address, (ushort)(register - 1), 1, ref values);
            values[0] &= (ushort)~mask;
            values[0] |= setvalue;
            // After a read error, a partial mask returns without writing, because the kept bits
            // would come from a value that was not read. A full mask replaces the whole word, so
            // the write still goes ahead.
            if (MODBUS.readerror)
            {
                Writelog(MODBUS.modbusStatus);
                if (mask != 0xFFFF) return;
            }
            MODBUS.SendFc16(address, (ushort)(register - 1), 1, values);
            if (MODBUS.writeerror)
            {
                Writelog(MODBUS.modbusStatus);
            }
        }

        private bool SETRFAddress(TreeNode node)
        {
            // Asks the server for an address for this product and board. The first line is
            // expected as "OK;0x…".
            datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=pridelit_rf-addr&id_vyrobku=" + FormStart.moduleID + "&vyrobni_cislo_dps=" + DPSmainserialnumber, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            rozdelenaradka = datafromserver[0].Split(new char[] { ';' });
            if (rozdelenaradka[0].Contains("OK"))
            {
                // For example, "OK;0x1A2B" gives RFaddress "1A2B" and RFDEC "6699".
                // Convert.ToInt32 with base 16 accepts the 0x prefix, and the decimal form is what
                // the board receives.
                RFaddress = rozdelenaradka[1].Replace("0x", "").Replace("0X", "");
                string RFDEC = Convert.ToString(Convert.ToInt32(rozdelenaradka[1], 16), 10);
                Writelog("Get RFaddres : " + RFaddress);

                //Příjem odpovědi
                STLinkport.DiscardInBuffer();
                STLinkport.DiscardOutBuffer();
                // Both serial buffers are cleared first. The reply only needs to contain
                // "S<decimal>\r\n".
                string response = function_UCA(UCA_FC.WriteSN, RFDEC);
                string needresponse = "S" + RFDEC + "\r\n";
                Writelog("Požadovaná odpověď: " + needresponse);
                Writelog("Vyčtená odpoveď   : " + response);
                if (response.Contains(needresponse))
                {
                    // Once the board has accepted the address, it is paired with this board on the
                    // server. Only an OK reply passes.
                    datafromserver = SERVER.SEND("galsavel_vyroba/dps_info.php?type=naparovat_rf-addr&vyrobni_cislo_dps=" + DPSmainserialnumber + "&rf-addr=0x" + RFaddress, "").Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                    rozdelenaradka = datafromserver[0].Split(new char[] { ';' });
                    if (rozdelenaradka[0].Contains("OK"))
                    {
                        Writeprotocol("SET", "Set RFaddress: 0x" + RFaddress, "OK");
                        return true;
                    }
                    else
                    {
                        Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                        Writelog(rozdelenaradka[0]);
                        return false;
                    }
                }
                else
                {
                    Writeprotocol("SET", "Set RFaddress: " + RFaddress, "ERROR");
                    node.BackColor = Color.Red;
                    node.Checked = false;
                    ShowError("Nepodařilo se zapsat seriove cislo.");
                    FormWhatDoNext Next = new FormWhatDoNext("Nepodařilo se zapsat SN do zařízení.", "", "Ukončit", "", "", System.Drawing.Color.LightGreen, System.Drawing.Color.Salmon, System.Drawing.Color.Salmon, System.Drawing.Color.LightGray, System.Drawing.Color.LightGray, "");
                    Next.ShowDialog();
                    return false;
                }
            }
            else
            {
                // No ShowError here; Test reports the failure when this returns false.
                Writelog("RFaddres not generated.");
                return false;
            }
        }

        private void TbLog_Click(object sender, EventArgs e)
        {
            // A click on the log widens its pane to 700 pixels and a click on the protocol narrows
            // the log to 100. A double-click on either restores 370.
            splitContainer6.SplitterDistance = 700;
            Refresh();
        }

        private void TbProtokol_Click(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 100;
            Refresh();
        }

        private void TbProtokol_DoubleClick(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 370;
            Refresh();
        }

        private void TbLog_DoubleClick(object sender, EventArgs e)
        {
            splitContainer6.SplitterDistance = 370;
            Refresh();
        }

        private void CreateSpectrogram(TreeNode node)
        {
            Writelog("Vytváření spektrogramu...");
            // Unchecked first, so the step counts as done however the measurement ends.
            node.Checked = false;

            if (spektrak.Spektrum(ref spectrogram, center, span, RBW))
            {
                Writelog("Vytvoření spektrogramu - OK");
                Writelog("Odesílání spektrogramu...");
                // The values are joined with newlines and sent with the sweep settings and mode.
                // Any reply containing "OK" passes, and the reply text becomes the protocol status
                // either way.
                string resulthandle = SERVER.SENDSPECTROGRAM(DPSmainserialnumber, "spektrogram", string.Join("\n", spectrogram), center, span, RBW, mode);

                if (resulthandle.Contains("OK"))
                {
                    Writelog("Vyhodnocení spektrogramu " + resulthandle);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", resulthandle);
                    node.BackColor = Color.LightGreen;
                }
                else
                {

                    Writelog("Vyhodnocení spektrogramu " + resulthandle);
                    Writeprotocol("SPE", "Vyhodnocení spektrogramu", resulthandle);
                    ShowError("Vyhodnocení spektrogramu " + resulthandle);
                    node.BackColor = Color.Red;
                }
            }
            else
            {
                Writelog("Vytvoření spektrogramu - ERROR");
                Writeprotocol("SPE", "Vytvoření spektrogramu", "ERROR");
                ShowError("Vytvoření spektrogramu - ERROR");
                node.BackColor = Color.Red;
            }




        }
    }
}
